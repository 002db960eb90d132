/*
 * Backs a dialog that splits or merges two households. It takes a snapshot of the source
 * household's name, bio, funds and members, lets a target lot be chosen (or none, for a new
 * household), and tracks each side's members in two dictionaries keyed by sim description.
 * GetHouseholdFunds previews each side's balance from the change in headcount, and IsLotValid
 * checks one side's make-up. Apply moves sims, wardrobes, inventories and funds between the
 * households, then refreshes thumbnails and bins. SetTargetLot calls Reset, so member edits made
 * before a target is chosen are rebuilt; Apply clears both lists and sets the source household to
 * null.
 */
using System;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay
{
	public class GameEntryMovingModel : IMovingModel
	{
		/// <summary>
		/// Signature of the static event that Apply raises once for each direction in which
		/// instantiated sims move.
		/// </summary>
		public delegate void SplitMergeHouseholdsCallback(Household sourceHousehold, Household targetHousehold, List<Sim> simsMovingToTargetHousehold, bool familyInventoriesWillMerge);

		/// <summary>
		/// Share of the paying household's funds moved for each net member who changes sides.
		/// GetHouseholdFunds caps it at 1 / household size, so a 4-member household uses min(0.1,
		/// 0.25) = 0.1 and a 20-member one uses 0.05.
		/// </summary>
		[Tunable]
		[TunableComment("Percentage of household funds to transfer per person")]
		public static float kMovePerPersonPrecentage = 0.1f;

		/// <summary>
		/// Floor on a transfer, itself lowered to the payer's whole balance: a payer holding 600
		/// always pays 600, however small the computed share.
		/// </summary>
		[Tunable]
		[TunableComment("Minimum funds to transfer")]
		public static int kMinMoneyTransferred = 1000;

		/// <summary>
		/// Cap applied before the floor, so when the floor is larger the floor wins.
		/// </summary>
		[Tunable]
		[TunableComment("Maximum funds to transfer")]
		private static int kMaxMoneyTransferred = 1000000;

		/// <summary>
		/// Working copies of the names and bios; the dialog edits these and Apply writes them back
		/// to the real households.
		/// </summary>
		protected string mSourceHouseholdName;

		protected string mTargetHouseholdName;

		protected string mSourceHouseholdDescription;

		protected string mTargetHouseholdDescription;

		/// <summary>
		/// Balances taken when the model was built or the target was chosen. GetHouseholdFunds
		/// derives its previews from them, and Apply writes those derived values rather than these.
		/// </summary>
		protected int mSourceHouseholdFunds;

		protected int mTargetHouseholdFunds;

		/// <summary>
		/// Proposed members of each side. Their keys and counts drive the fund previews, the
		/// validity checks and Apply.
		/// </summary>
		protected Dictionary<ISimDescription, bool> mSourceSimList;

		protected Dictionary<ISimDescription, bool> mTargetSimList;

		protected bool mSellHome;

		/// <summary>
		/// When true, a side that gives up every member is credited with the lot's unfurnished cost
		/// instead of its full cost.
		/// </summary>
		protected bool mPackFurniture;

		protected bool mMoveOut;

		protected bool mAutoMove;

		/// <summary>
		/// Set through SetTargetActiveHousehold; it is separate from whether the source is the
		/// game's active household.
		/// </summary>
		protected bool mSourceHouseholdActive;

		/// <summary>
		/// Null when the target is a new household, which Apply creates only if some sims go to the
		/// target side.
		/// </summary>
		protected Lot mTargetLot;

		protected Household mSourceHousehold;

		/// <summary>
		/// When not None, GetTargetLotCost prices the target from the houseboat info for this size
		/// instead of from the lot.
		/// </summary>
		protected HouseboatSize mHouseboatSize;

		/// <summary>
		/// Backing delegates for the two static events below.
		/// </summary>
		private static SplitMergeHouseholdsCallback sSplitMergeHouseholds;

		private static VoidEventHandler sSplitMergeHouseholdsComplete;

		/// <summary>
		/// Leaves every field at its default, so a subclass using it has to set the lists and the
		/// source household before GetHouseholdFunds, IsLotValid or Apply can run.
		/// </summary>
		protected GameEntryMovingModel()
		{
		}

		public GameEntryMovingModel(Household household)
		{
			mSourceHousehold = household;
			mSourceHouseholdName = mSourceHousehold.Name;
			mTargetHouseholdName = null;
			mSourceHouseholdDescription = mSourceHousehold.BioText;
			mTargetHouseholdDescription = null;
			mSourceHouseholdFunds = mSourceHousehold.FamilyFunds;
			mTargetHouseholdFunds = 0;
			mSourceSimList = new Dictionary<ISimDescription, bool>();
			mTargetSimList = new Dictionary<ISimDescription, bool>();
			foreach (SimDescription simDescription in mSourceHousehold.AllSimDescriptions)
			{
				bool include = true;
				// A sim with a nonzero death style that is not a ghost is still added, but with
				// false.
				if (simDescription.DeathStyle != 0 && !simDescription.IsGhost)
				{
					include = false;
				}
				mSourceSimList.Add(simDescription, include);
			}
			mSellHome = false;
			mPackFurniture = false;
			mMoveOut = false;
			mAutoMove = false;
			mTargetLot = null;
			mHouseboatSize = HouseboatSize.None;
		}

		/// <summary>
		/// Empties the target side and puts every source member back on the source side with true,
		/// whatever their death style. The source name, bio, funds and houseboat size are kept.
		/// </summary>
		public virtual void Reset()
		{
			mTargetHouseholdName = null;
			mTargetHouseholdDescription = null;
			mTargetHouseholdFunds = 0;
			mSourceSimList = new Dictionary<ISimDescription, bool>();
			mTargetSimList = new Dictionary<ISimDescription, bool>();
			foreach (SimDescription simDescription in mSourceHousehold.AllSimDescriptions)
			{
				mSourceSimList.Add(simDescription, value: true);
			}
			mTargetLot = null;
		}

		public virtual string GetHouseholdName(bool isSource)
		{
			if (isSource)
			{
				return mSourceHouseholdName;
			}
			return mTargetHouseholdName;
		}

		public virtual void SetHouseholdName(bool isSource, string newName)
		{
			if (isSource)
			{
				mSourceHouseholdName = newName;
			}
			else
			{
				mTargetHouseholdName = newName;
			}
		}

		public virtual string GetHouseholdDescription(bool isSource)
		{
			if (isSource)
			{
				return mSourceHouseholdDescription;
			}
			return mTargetHouseholdDescription;
		}

		public virtual void SetHouseholdDescription(bool isSource, string newName)
		{
			if (isSource)
			{
				mSourceHouseholdDescription = newName;
			}
			else
			{
				mTargetHouseholdDescription = newName;
			}
		}

		/// <summary>
		/// Previews one side's balance after the move. With no target lot and a non-empty source,
		/// the source keeps its balance and the new household gets CAS starting funds for its
		/// members. Otherwise the side's net change in members sets a transfer; a pregnant member
		/// counts as two.
		/// </summary>
		public virtual int GetHouseholdFunds(bool isSource)
		{
			if (mTargetLot == null && mSourceSimList.Count > 0)
			{
				if (isSource)
				{
					return mSourceHouseholdFunds;
				}
				if (mTargetSimList.Count > 0)
				{
					// CASLogic takes a list, so the keys are copied out of the dictionary.
					List<ISimDescription> targetSims = new List<ISimDescription>();
					foreach (KeyValuePair<ISimDescription, bool> pair in mTargetSimList)
					{
						targetSims.Add(pair.Key);
					}
					return CASLogic.GetHouseholdStartingFunds(targetSims);
				}
				return 0;
			}
			if (isSource)
			{
				if (mSourceSimList.Count == 0)
				{
					return 0;
				}
				int targetCount = 0;
				if (mTargetLot != null && mTargetLot.Household != null)
				{
					// The household's current size, compared below with the proposed size of the
					// target side.
					mTargetLot.Household.GetNumberOfSimsAndPets(humansOnly: true, out int targetSimCount, out int targetPetCount);
					targetCount = targetSimCount + targetPetCount;
				}
				int newTargetCount = CountSimsIncludingPregnancy(mTargetSimList);
				float movePerPersonPrecentage = kMovePerPersonPrecentage;
				if (mSourceHousehold != null)
				{
					mSourceHousehold.GetNumberOfSimsAndPets(humansOnly: true, out int sourceSimCount, out int sourcePetCount);
					// A household of 0 gives 1f / 0 = infinity, so the tunable rate is used
					// unchanged.
					movePerPersonPrecentage = Math.Min(kMovePerPersonPrecentage, 1f / (float)(sourceSimCount + sourcePetCount));
				}
				// The target keeps no one, so the source absorbs both balances plus the target
				// lot's value.
				if (newTargetCount == 0)
				{
					if (mTargetLot != null)
					{
						if (mPackFurniture)
						{
							return mSourceHouseholdFunds + mTargetHouseholdFunds + mTargetLot.GetUnfurnishedCost();
						}
						// GetTargetLotCost uses the houseboat price when a size is set.
						return mSourceHouseholdFunds + mTargetHouseholdFunds + GetTargetLotCost() + 0;
					}
					return mSourceHouseholdFunds + mTargetHouseholdFunds;
				}
				int sourceTransfer = 0;
				if (newTargetCount == targetCount)
				{
					return mSourceHouseholdFunds;
				}
				if (newTargetCount > targetCount)
				{
					// Target grows, so the source pays. Example: source funds 20000 with 4
					// members, rate 0.1, target gains 2: 2 × 0.1 × 20000 = 4000, which lies
					// between 1000 and 1000000, so the source is left with 16000.
					sourceTransfer = (int)((float)(newTargetCount - targetCount) * movePerPersonPrecentage * (float)mSourceHousehold.FamilyFunds);
					sourceTransfer = Math.Min(sourceTransfer, kMaxMoneyTransferred);
					// Example: with funds of 500 and a computed 50, the result is max(50,
					// min(1000, 500)) = 500, leaving the source with 0.
					sourceTransfer = Math.Max(sourceTransfer, Math.Min(kMinMoneyTransferred, mSourceHousehold.FamilyFunds));
					return mSourceHouseholdFunds - sourceTransfer;
				}
				// Target shrinks, so the source receives a share of the target's funds, clamped in
				// the same way.
				sourceTransfer = (int)((float)(targetCount - newTargetCount) * movePerPersonPrecentage * (float)mTargetHouseholdFunds);
				sourceTransfer = Math.Min(sourceTransfer, kMaxMoneyTransferred);
				sourceTransfer = Math.Max(sourceTransfer, Math.Min(kMinMoneyTransferred, mTargetHouseholdFunds));
				return mSourceHouseholdFunds + sourceTransfer;
			}
			// Target side: the mirror of the source case, with the rate capped by the target
			// household's size.
			if (mTargetSimList.Count == 0)
			{
				return 0;
			}
			mSourceHousehold.GetNumberOfSimsAndPets(humansOnly: true, out int numSims, out int numPets);
			int sourceCount = numSims + numPets;
			int newSourceCount = CountSimsIncludingPregnancy(mSourceSimList);
			float movePercentage = kMovePerPersonPrecentage;
			if (mTargetLot != null && mTargetLot.Household != null)
			{
				mTargetLot.Household.GetNumberOfSimsAndPets(humansOnly: true, out numSims, out numPets);
				movePercentage = Math.Min(kMovePerPersonPrecentage, 1f / (float)(numSims + numPets));
			}
			// The source keeps no one, so the target absorbs both balances plus the source home's
			// value (unfurnished if packing).
			if (newSourceCount == 0)
			{
				if (mSourceHousehold.LotHome != null)
				{
					if (mPackFurniture)
					{
						return mSourceHouseholdFunds + mTargetHouseholdFunds + mSourceHousehold.LotHome.GetUnfurnishedCost();
					}
					return mSourceHouseholdFunds + mTargetHouseholdFunds + mSourceHousehold.LotHome.Cost + 0;
				}
				return mSourceHouseholdFunds + mTargetHouseholdFunds + 0;
			}
			int targetTransfer = 0;
			// No net change on the source side leaves the target's balance as it is.
			if (newSourceCount == sourceCount)
			{
				return mTargetHouseholdFunds;
			}
			if (newSourceCount > sourceCount)
			{
				// The source side grows, so the target pays; the clamping matches the source case.
				targetTransfer = (int)((float)(newSourceCount - sourceCount) * movePercentage * (float)mTargetHouseholdFunds);
				targetTransfer = Math.Min(targetTransfer, kMaxMoneyTransferred);
				targetTransfer = Math.Max(targetTransfer, Math.Min(kMinMoneyTransferred, mTargetHouseholdFunds));
				return mTargetHouseholdFunds - targetTransfer;
			}
			targetTransfer = (int)((float)(sourceCount - newSourceCount) * movePercentage * (float)mSourceHouseholdFunds);
			targetTransfer = Math.Min(targetTransfer, kMaxMoneyTransferred);
			targetTransfer = Math.Max(targetTransfer, Math.Min(kMinMoneyTransferred, mSourceHouseholdFunds));
			return mTargetHouseholdFunds + targetTransfer;
		}

		/// <summary>
		/// Same as GetHouseholdFunds here; subclasses may override it.
		/// </summary>
		public virtual int GetHouseholdBuyingPowerFunds(bool isSource)
		{
			return GetHouseholdFunds(isSource);
		}

		/// <summary>
		/// Returns the live dictionaries, not copies, so the dialog's edits change what
		/// GetHouseholdFunds, IsLotValid and Apply see.
		/// </summary>
		public virtual Dictionary<ISimDescription, bool> GetSims(bool isSource)
		{
			if (isSource)
			{
				return mSourceSimList;
			}
			return mTargetSimList;
		}

		public bool HouseholdIsSource(ulong householdId)
		{
			if (mSourceHousehold == null)
			{
				return false;
			}
			return mSourceHousehold.HouseholdId == householdId;
		}

		/// <summary>
		/// 0 with no target lot.
		/// </summary>
		protected int GetTargetLotCost()
		{
			if (mTargetLot != null)
			{
				if (mHouseboatSize != HouseboatSize.None)
				{
					return (int)HouseboatUtils.GetInfo(mHouseboatSize).Price;
				}
				return mTargetLot.Cost;
			}
			return 0;
		}

		public void SetHouseboatSize(HouseboatSize size)
		{
			mHouseboatSize = size;
		}

		/// <summary>
		/// Resets first, so earlier member edits are lost. An ID of 0 or ulong.MaxValue, or a lot
		/// that GetLot does not find, leaves the target null and so selects a new household. A lot
		/// without a household keeps the target empty, and Apply then returns without moving
		/// anyone.
		/// </summary>
		public virtual void SetTargetLot(ulong lotId)
		{
			Reset();
			if (lotId != 0L && lotId != ulong.MaxValue)
			{
				mTargetLot = LotManager.GetLot(lotId);
				if (mTargetLot != null && mTargetLot.Household != null)
				{
					mTargetHouseholdDescription = mTargetLot.Household.BioText;
					mTargetHouseholdName = mTargetLot.Household.Name;
					mTargetHouseholdFunds = mTargetLot.Household.FamilyFunds;
					foreach (SimDescription simDescription in mTargetLot.Household.AllSimDescriptions)
					{
						bool include = true;
						if (simDescription.DeathStyle != 0 && !simDescription.IsGhost)
						{
							include = false;
						}
						mTargetSimList.Add(simDescription, include);
					}
				}
			}
		}

		public bool SourceIsActiveHousehold()
		{
			return mSourceHousehold == Household.ActiveHousehold;
		}

		public bool TargetIsActiveHousehold()
		{
			if (mTargetLot == null)
			{
				return false;
			}
			return mTargetLot.Household == Household.ActiveHousehold;
		}

		public bool SourceIsSelectedHousehold()
		{
			return mSourceHouseholdActive;
		}

		/// <summary>
		/// For a source on an apartment lot, a side can be active only if at least one member is
		/// not an NPC roommate; any other side needs just one member.
		/// </summary>
		public bool CanSideBeActive(bool isSource)
		{
			Dictionary<ISimDescription, bool> sims = (isSource ? mSourceSimList : mTargetSimList);
			if (isSource && mSourceHousehold.LotHome != null && mSourceHousehold.LotHome.IsApartmentLot)
			{
				foreach (ISimDescription sim in mSourceSimList.Keys)
				{
					if (!Household.RoommateManager.IsNPCRoommate(sim.SimDescriptionId))
					{
						return true;
					}
				}
				return false;
			}
			return sims.Count > 0;
		}

		public bool IsRoommate(ISimDescription sim)
		{
			// Descriptions that are not SimDescription count as non-roommates.
			SimDescription simDescription = sim as SimDescription;
			if (simDescription != null)
			{
				return Household.RoommateManager.IsNPCRoommate(simDescription);
			}
			return false;
		}

		public virtual string GetLotName(bool isSource)
		{
			if (isSource)
			{
				if (mSourceHousehold.LotHome != null)
				{
					return mSourceHousehold.LotHome.Address;
				}
				return null;
			}
			if (mTargetLot == null)
			{
				return null;
			}
			return mTargetLot.Address;
		}

		/// <summary>
		/// Returns -1 when the side has no lot; otherwise the home cost, or for the target the
		/// houseboat or lot price.
		/// </summary>
		public virtual int GetLotWorth(bool isSource)
		{
			int result = 0;
			if (isSource)
			{
				if (mSourceHousehold.LotHome != null)
				{
					result = mSourceHousehold.LotHome.Cost;
				}
				else
				{
					result = -1;
				}
			}
			else
			{
				if (mTargetLot == null)
				{
					return -1;
				}
				result = GetTargetLotCost();
			}
			return result;
		}

		/// <summary>
		/// Returns an empty default key when the side has no lot.
		/// </summary>
		public virtual ThumbnailKey GetLotImage(bool isSource)
		{
			if (isSource)
			{
				if (mSourceHousehold.LotHome != null)
				{
					return new ThumbnailKey(new ResourceKey(mSourceHousehold.LotHome.LotId, 1131408972u, 0u), ThumbnailSize.Large);
				}
				return default(ThumbnailKey);
			}
			if (mTargetLot == null)
			{
				return default(ThumbnailKey);
			}
			return new ThumbnailKey(new ResourceKey(mTargetLot.LotId, 1131408972u, 0u), ThumbnailSize.Large);
		}

		public virtual bool AllowCancel()
		{
			return true;
		}

		public virtual bool AllowKickOut()
		{
			return true;
		}

		public virtual bool AlwaysShowActiveButton()
		{
			return false;
		}

		/// <summary>
		/// Checks run in order and the first failure sets reason. The household check comes first,
		/// then the vacation or university rule, then the composition rules, then the name. An
		/// empty side that passes these checks is valid.
		/// </summary>
		public virtual MoveValidity IsLotValid(bool isSource, ref string reason)
		{
			bool hasChild = false;
			bool hasPet = false;
			bool hasAdult = false;
			Dictionary<ISimDescription, bool> sims;
			if (isSource)
			{
				sims = mSourceSimList;
			}
			else
			{
				sims = mTargetSimList;
			}
			if (!Household.IsValidHousehold(sims.Keys, out reason))
			{
				return MoveValidity.InvalidPermanentFailure;
			}
			if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld())
			{
				// Abroad or in the university world, an active source household cannot give up
				// every member.
				if (isSource && sims.Count < 1 && mSourceHousehold.IsActive)
				{
					reason = Localization.LocalizeString("Ui/Caption/MovingDialog/EP01:CantSplitEveryone");
					return MoveValidity.InvalidPermanentFailure;
				}
			}
			foreach (KeyValuePair<ISimDescription, bool> pair in sims)
			{
				CASAgeGenderFlags age = pair.Key.Age;
				if (!pair.Key.IsHuman)
				{
					hasPet = true;
				}
				else if (age <= CASAgeGenderFlags.Teen)
				{
					hasChild = true;
				}
				else
				{
					hasAdult = true;
				}
			}
			if (hasPet && hasChild && !hasAdult)
			{
				reason = Localization.LocalizeString("Ui/Caption/MovingDialog:AdultRequiredPetAndChild");
				return MoveValidity.InvalidPermanentFailure;
			}
			if (hasPet && !hasAdult)
			{
				reason = Localization.LocalizeString("Ui/Caption/MovingDialog:AdultRequiredPet");
				return MoveValidity.InvalidPermanentFailure;
			}
			if (hasChild && !hasAdult)
			{
				reason = Localization.LocalizeString("Ui/Caption/MovingDialog:AdultRequired");
				return MoveValidity.InvalidPermanentFailure;
			}
			// A name is required only when the side has members.
			if (sims.Count >= 1 && string.IsNullOrEmpty(GetHouseholdName(isSource)))
			{
				reason = Localization.LocalizeString("Ui/Caption/MovingDialog:MustHaveHouseholdName");
				return MoveValidity.InvalidPermanentFailure;
			}
			return MoveValidity.Valid;
		}

		public virtual void SetSellHome(bool sellIt)
		{
			mSellHome = sellIt;
		}

		public virtual void SetFurnitureHandling(bool packIt)
		{
			mPackFurniture = packIt;
		}

		/// <summary>
		/// Always 0 here; subclasses may override it.
		/// </summary>
		public virtual int GetHandlingFundsModifier()
		{
			return 0;
		}

		public virtual void SetMoveAway(bool moveOut)
		{
			mMoveOut = moveOut;
		}

		public virtual void SetAutoMoveDestination(bool Automatic)
		{
			mAutoMove = Automatic;
		}

		public virtual void SetTargetActiveHousehold(bool isSource)
		{
			mSourceHouseholdActive = isSource;
		}

		public virtual ThumbnailKey ActiveHouseholdThumb
		{
			get
			{
				return new ThumbnailKey(new ResourceKey(mSourceHousehold.HouseholdId, 188367198u, 0u), ThumbnailSize.Large);
			}
		}

		public virtual int TargetHouseholdFunds => mTargetHouseholdFunds;

		/// <summary>
		/// The synchronized accessors serialize changes to the subscription list.
		/// </summary>
		public static event SplitMergeHouseholdsCallback SplitMergeHouseholds
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sSplitMergeHouseholds += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sSplitMergeHouseholds -= value;
			}
		}

		public static event VoidEventHandler SplitMergeHouseholdsComplete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sSplitMergeHouseholdsComplete += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sSplitMergeHouseholdsComplete -= value;
			}
		}

		/// <summary>
		/// Callers check CreatedSim first. This moves the sim's home lot from its current
		/// household's home to newLot and resets the object; Sleep(0) then yields to the simulator.
		/// </summary>
		private void ResetSim(SimDescription simDesc, Lot newLot)
		{
			simDesc.CreatedSim.OnHomeLotChanged(simDesc.Household.LotHome, newLot);
			simDesc.CreatedSim.SetObjectToReset();
			Simulator.Sleep(0u);
		}

		protected static void TriggerSplitMergeHouseholdsCallback(Household sourceHousehold, Household targetHousehold, List<Sim> simsMovingToTargetHousehold, bool familyInventoriesWillMerge)
		{
			if (sSplitMergeHouseholds != null)
			{
				sSplitMergeHouseholds(sourceHousehold, targetHousehold, simsMovingToTargetHousehold, familyInventoriesWillMerge);
			}
		}

		protected static void TriggerSplitMergeHouseholdsCompleteCallback()
		{
			if (sSplitMergeHouseholdsComplete != null)
			{
				sSplitMergeHouseholdsComplete();
			}
		}

		public virtual void OnDialogCancelled()
		{
		}

		/// <summary>
		/// Resizes a houseboat target through its gangway. A nonzero result is a new lot ID, and
		/// SetTargetLot then rebuilds both sides from the source household and that lot.
		/// </summary>
		protected void UpdateTargetLotForHouseboat()
		{
			if (mTargetLot != null && mTargetLot.CommercialLotSubType == CommercialLotSubType.kEP14_Houseboat && mHouseboatSize != HouseboatSize.None)
			{
				Gangway gangway = mTargetLot.GetGangway();
				if (gangway != null)
				{
					ulong newLotId = gangway.ChangeHouseboatSize(mHouseboatSize);
					if (newLotId != 0)
					{
						SetTargetLot(newLotId);
					}
				}
			}
		}

		public virtual void Apply()
		{
			try
			{
				// Remembers the selected sim and its household so the selection can be restored
				// after the move.
				Household selectedHousehold = null;
				SimDescription selectedSim = null;
				if (PlumbBob.SelectedActor != null)
				{
					selectedSim = PlumbBob.SelectedActor.SimDescription;
				}
				if (selectedSim != null)
				{
					selectedHousehold = PlumbBob.SelectedActor.Household;
					if (GameUtils.IsInstalled(ProductVersion.EP9))
					{
						OccultImaginaryFriend.ForceHouseholdImaginaryFriendsBackToInventory(selectedHousehold);
					}
				}
				// Funds are computed before any sim moves, because GetHouseholdFunds reads current
				// household sizes and balances that the moves would change.
				int sourceFunds = GetHouseholdFunds(isSource: true);
				int targetFunds = GetHouseholdFunds(isSource: false);
				Household targetHousehold;
				// Returning here still runs the finally block, so the completion event fires even
				// when nothing moves.
				if (mTargetLot == null)
				{
					if (mTargetSimList.Count <= 0)
					{
						return;
					}
					targetHousehold = Household.Create();
				}
				else
				{
					if (mTargetLot.Household == null)
					{
						return;
					}
					targetHousehold = mTargetLot.Household;
				}
				// Brings back any absent parents before the source household changes.
				ParentsLeavingTownSituation parentsLeavingTownSituation = ParentsLeavingTownSituation.FindParentsGoneSituationForHousehold(mSourceHousehold);
				if (parentsLeavingTownSituation != null)
				{
					parentsLeavingTownSituation.BringParentsBack();
				}
				Vector3 position = default(Vector3);
				// Clears the selection while members change households.
				PlumbBob.ForceSelectActor(null);
				List<Sim> simsMovingToTarget = new List<Sim>();
				List<Sim> simsMovingToSource = new List<Sim>();
				bool sourceGainsSims = false;
				bool targetGainsSims = false;
				// First pass: a source-side sim from another household is a newcomer. If it has
				// been instantiated, it is reset to the new home and kept for the callback.
				foreach (KeyValuePair<ISimDescription, bool> pair in mSourceSimList)
				{
					SimDescription simDesc = pair.Key as SimDescription;
					if (simDesc.Household != mSourceHousehold)
					{
						sourceGainsSims = true;
						if (simDesc.CreatedSim != null)
						{
							simsMovingToSource.Add(simDesc.CreatedSim);
							ResetSim(simDesc, mSourceHousehold.LotHome);
						}
					}
				}
				foreach (KeyValuePair<ISimDescription, bool> pair in mTargetSimList)
				{
					SimDescription simDesc = pair.Key as SimDescription;
					if (simDesc.Household != targetHousehold)
					{
						targetGainsSims = true;
						if (simDesc.CreatedSim != null)
						{
							simsMovingToTarget.Add(simDesc.CreatedSim);
							ResetSim(simDesc, targetHousehold.LotHome);
						}
					}
				}
				// Each side that gains sims receives copies of the other's wardrobe and service
				// uniforms.
				if (targetGainsSims)
				{
					targetHousehold.AddWardrobeToWardrobe(mSourceHousehold.Wardrobe);
					targetHousehold.AddServiceUniforms(mSourceHousehold.ServiceUniforms);
				}
				if (sourceGainsSims)
				{
					mSourceHousehold.AddWardrobeToWardrobe(targetHousehold.Wardrobe);
					mSourceHousehold.AddServiceUniforms(targetHousehold.ServiceUniforms);
				}
				if (simsMovingToTarget.Count > 0)
				{
					// The last argument is true when the giving side ends with no members.
					TriggerSplitMergeHouseholdsCallback(mSourceHousehold, targetHousehold, simsMovingToTarget, mSourceSimList.Count == 0);
				}
				if (simsMovingToSource.Count > 0)
				{
					TriggerSplitMergeHouseholdsCallback(targetHousehold, mSourceHousehold, simsMovingToSource, mTargetSimList.Count == 0);
				}
				// A side left empty hands its inventory to the other; an empty target is checked
				// first.
				if (mTargetSimList.Count == 0)
				{
					BinCommon.MoveInventoryInto(targetHousehold, mSourceHousehold);
				}
				else if (mSourceSimList.Count == 0)
				{
					BinCommon.MoveInventoryInto(mSourceHousehold, targetHousehold);
				}
				List<Sim> simsToPlace = new List<Sim>();
				// Target members move first. Those already instantiated change household, and
				// newcomers are queued to be placed on a home lot. The others are instantiated in
				// their everyday outfit, get an inventory from the source household and are
				// re-added to the target.
				foreach (KeyValuePair<ISimDescription, bool> pair in mTargetSimList)
				{
					SimDescription simDesc = pair.Key as SimDescription;
					if (simDesc.IsEnrolledInBoardingSchool())
					{
						BoardingSchool.Remove(null, simDesc, BoardingSchool.RemovalReasons.Removed);
					}
					if (simDesc.CreatedSim != null)
					{
						if (mSourceSimList.Count > 0)
						{
							mSourceHousehold.RemoveSimKeepHousehold(simDesc);
						}
						bool isNewMember = simDesc.Household != targetHousehold;
						targetHousehold.AddSim(simDesc.CreatedSim);
						if (isNewMember && targetHousehold.LotHome != null)
						{
							simsToPlace.Add(simDesc.CreatedSim);
						}
						continue;
					}
					if (targetHousehold.LotHome != null)
					{
						SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
						Sim sim = simDesc.Instantiate(position, outfit.Key);
						if (sim != null)
						{
							simsToPlace.Add(sim);
						}
					}
					else
					{
						SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
						simDesc.Instantiate(position, outfit.Key);
					}
					Bin.Singleton.CreateSimInventoryFromHousehold(simDesc, mSourceHousehold);
					if (mSourceSimList.Count > 0)
					{
						mSourceHousehold.RemoveSimKeepHousehold(simDesc);
					}
					else
					{
						// With no one left on the source side, the sim is removed from the source
						// household outright instead of only detached.
						mSourceHousehold.Remove(simDesc);
					}
					targetHousehold.RemoveSimKeepHousehold(simDesc);
					targetHousehold.Add(simDesc);
					Household.AddServobotToHouseholdFixup(simDesc.CreatedSim);
				}
				if (simsToPlace.Count > 0)
				{
					// Puts the newly instantiated or arriving sims on the target's home lot.
					BinCommon.PlaceSims(simsToPlace, targetHousehold.LotHome);
					simsToPlace.Clear();
				}
				// Source members follow the same steps in reverse, except for boarding-school
				// students. Those already in the source are skipped; newcomers are moved by
				// description only and never placed on the lot.
				foreach (KeyValuePair<ISimDescription, bool> pair in mSourceSimList)
				{
					SimDescription simDesc = pair.Key as SimDescription;
					bool atBoardingSchool = simDesc.IsEnrolledInBoardingSchool();
					if (atBoardingSchool || simDesc.CreatedSim != null)
					{
						if (mTargetSimList.Count > 0)
						{
							targetHousehold.RemoveSimKeepHousehold(simDesc);
						}
						bool isNewMember = simDesc.Household != mSourceHousehold;
						if (atBoardingSchool)
						{
							if (!isNewMember)
							{
								continue;
							}
							if (simDesc.Household != null)
							{
								simDesc.Household.Remove(simDesc);
							}
							mSourceHousehold.Add(simDesc);
							Household.AddServobotToHouseholdFixup(simDesc.CreatedSim);
						}
						else
						{
							mSourceHousehold.AddSim(simDesc.CreatedSim);
							Household.AddServobotToHouseholdFixup(simDesc.CreatedSim);
							if (isNewMember && mSourceHousehold.LotHome != null)
							{
								simsToPlace.Add(simDesc.CreatedSim);
							}
						}
						continue;
					}
					if (mSourceHousehold.LotHome != null)
					{
						SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
						Sim sim = simDesc.Instantiate(position, outfit.Key);
						if (sim != null)
						{
							simsToPlace.Add(sim);
						}
					}
					else
					{
						SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
						simDesc.Instantiate(position, outfit.Key);
					}
					Bin.Singleton.CreateSimInventoryFromHousehold(simDesc, mSourceHousehold);
					if (mTargetSimList.Count > 0)
					{
						targetHousehold.RemoveSimKeepHousehold(simDesc);
					}
					else
					{
						targetHousehold.Remove(simDesc);
					}
					mSourceHousehold.RemoveSimKeepHousehold(simDesc);
					mSourceHousehold.Add(simDesc);
					Household.AddServobotToHouseholdFixup(simDesc.CreatedSim);
				}
				if (simsToPlace.Count > 0)
				{
					BinCommon.PlaceSims(simsToPlace, mSourceHousehold.LotHome);
					simsToPlace.Clear();
				}
				// Keeps the previous selection if that sim stayed in its household. Otherwise it
				// picks a random non-roommate from the old household's side if that side kept
				// members, then from a target lot with members, then from a source with a home.
				if (selectedSim != null)
				{
					if (selectedSim.Household == selectedHousehold)
					{
						PlumbBob.ForceSelectActor(selectedSim.CreatedSim);
					}
					else if (selectedHousehold == mSourceHousehold && mSourceSimList.Count > 0)
					{
						PlumbBob.ForceSelectActor(mSourceHousehold.GetRandomNonRoommateSim());
					}
					else if (selectedHousehold == targetHousehold && mTargetSimList.Count > 0)
					{
						PlumbBob.ForceSelectActor(targetHousehold.GetRandomNonRoommateSim());
					}
					else if (mTargetSimList.Count > 0 && mTargetLot != null)
					{
						PlumbBob.ForceSelectActor(targetHousehold.GetRandomNonRoommateSim());
					}
					else if (mSourceHousehold.LotHome != null)
					{
						PlumbBob.ForceSelectActor(mSourceHousehold.GetRandomNonRoommateSim());
					}
					// When the previously selected household was active, every actor of the other
					// household is made unselectable.
					if (selectedHousehold != null && selectedHousehold == Household.ActiveHousehold)
					{
						Household otherHousehold = targetHousehold;
						if (selectedHousehold == targetHousehold)
						{
							otherHousehold = mSourceHousehold;
						}
						if (otherHousehold != null)
						{
							foreach (Sim actor in otherHousehold.AllActors)
							{
								actor.OnBecameUnselectable();
							}
						}
					}
				}
				// Balances, bios and names are written only after all moves, using the values
				// computed at the start.
				mSourceHousehold.SetFamilyFunds(sourceFunds);
				mSourceHousehold.BioText = mSourceHouseholdDescription;
				mSourceHousehold.Name = mSourceHouseholdName;
				mSourceHousehold.MarkSimsAsProtected();
				targetHousehold.SetFamilyFunds(targetFunds);
				targetHousehold.BioText = mTargetHouseholdDescription;
				targetHousehold.Name = mTargetHouseholdName;
				targetHousehold.MarkSimsAsProtected();
				// A target with members gets new thumbnails, and a new household is stored in the
				// bin. An empty target is dropped from the in-world bin.
				if (mTargetSimList.Count > 0)
				{
					ThumbnailManager.GenerateHouseholdThumbnail(targetHousehold.HouseholdId, targetHousehold.HouseholdId, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);
					if (mTargetLot == null)
					{
						Bin.Singleton.StoreHousehold(targetHousehold);
					}
				}
				else
				{
					Responder.Instance.EditTownModel.RemoveHouseholdFromInWorldBin(targetHousehold.HouseholdId);
					if (mTargetLot == null)
					{
						Bin.Singleton.RemoveHouseholdFromGameBin(targetHousehold);
					}
				}
				// A source with members gets new thumbnails and, if it has no home, is updated as
				// an out-of-world household. An empty source is removed from the bins.
				if (mSourceSimList.Count > 0)
				{
					ThumbnailManager.GenerateHouseholdThumbnail(mSourceHousehold.HouseholdId, mSourceHousehold.HouseholdId, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);
					if (mSourceHousehold.LotHome == null)
					{
						Bin.Singleton.UpdateOutOfWorldHousehold(mSourceHousehold);
					}
				}
				else
				{
					Responder.Instance.EditTownModel.RemoveHouseholdFromInWorldBin(mSourceHousehold.HouseholdId);
					if (mSourceHousehold.LotHome == null)
					{
						Bin.Singleton.RemoveHouseholdFromGameBin(mSourceHousehold);
					}
				}
				EditTownModel editTownModel = Responder.Instance.EditTownModel as EditTownModel;
				editTownModel.DirtyWorldBins();
				Bin.Singleton.FireContentsChanged();
				// The lists are emptied and the source household is set to null once the move is
				// done.
				mSourceSimList.Clear();
				mTargetSimList.Clear();
				mSourceHousehold = null;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs after a normal finish, an early return or a caught exception, so completion
				// subscribers are always notified.
				TriggerSplitMergeHouseholdsCompleteCallback();
			}
		}

		public virtual void OnCanceled()
		{
		}

		/// <summary>
		/// Counts pets as well as humans.
		/// </summary>
		protected static int CountSimsIncludingPregnancy(Dictionary<ISimDescription, bool> simSet)
		{
			return CountSimsIncludingPregnancy(simSet, humansOnly: false);
		}

		/// <summary>
		/// A pregnant member counts as two, so a pregnant adult plus one child gives 3. With
		/// humansOnly set, non-humans are skipped.
		/// </summary>
		protected static int CountSimsIncludingPregnancy(Dictionary<ISimDescription, bool> simSet, bool humansOnly)
		{
			int count = 0;
			foreach (KeyValuePair<ISimDescription, bool> pair in simSet)
			{
				if (pair.Key.IsHuman || !humansOnly)
				{
					if (pair.Key.IsPregnant)
					{
						count += 2;
					}
					else
					{
						count++;
					}
				}
			}
			return count;
		}
	}
}
