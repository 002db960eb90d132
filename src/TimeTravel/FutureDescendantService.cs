/*
 * Builds and keeps records of future descendant households for the active household's sims. It
 * stores them in static persisted data that every method shares, and in the future world it turns
 * them into real households on lots that match their wealth. BuildDescendantHouseholdSpecs walks
 * genealogy to create records, links housemates as ancestors, and scores wealth and size from
 * household money and progenitor traits. Listeners registered at startup move records to an
 * invalid list when a progenitor dies, marries, breaks up or gains a child.
 * PostFutureWorldLoadProcess instantiates or resizes households, assigns lots, relationships,
 * alarms, occults and map tags, then destroys invalid households.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.TimeTravel
{

	/// <summary>
	/// The service object is handed to the simulator, but its records live in the static
	/// sPersistableData rather than in instance fields. They therefore outlive DestroyInstance
	/// until ClearStaticMembers or CleanUpFutureDescendantService(true) drops them.
	/// </summary>
	[Persistable]
	public class FutureDescendantService : ScriptObject
	{
		#region Tunable Properties

		/// <summary>
		/// CalculateWealthType compares a wealth score against entries 1, 2 and 3 using strict
		/// greater-than. With these defaults a score above 300000 is rich, above 150000 middle,
		/// above 50000 poor, and anything else, including exactly 50000, is ultra poor.
		/// </summary>
		[Tunable, TunableComment("Range: Array 3 of Integers "
		    + " Description:  The household value mappings that "
		    + "determine the lot a household lives at.")]
		private static int[] kHouseholdWorthLotThresholds = new int[] { 10000, 50000, 150000, 300000 };

		/// <summary>
		/// GetWealthTypeString turns a score into the highest index whose entry is below it.
		/// BuildAvailableLotLists uses the entries picked out by kHouseholdWorthUiIndices as lot
		/// cost bounds.
		/// </summary>
		[Tunable, TunableComment("Range: Array 10 of Integers "
		    + " Description:  The household value mappings that "
		    + "determine the text string shown in the UI for household worth.")]
		private static int[] kHouseholdWorthUiThresholds = new int[] { 5000, 10000, 20000, 40000, 80000, 160000, 320000, 640000,
					1280000, 2360000 };

		/// <summary>
		/// BuildAvailableLotLists reads entries 1, 2 and 3 of this array as indices into
		/// kHouseholdWorthUiThresholds. With the defaults they give 40000, 160000 and 2360000, so a
		/// lot under 40000 is ultra poor, under 160000 poor, under 2360000 middle, and any dearer
		/// lot rich.
		/// </summary>
		[Tunable, TunableComment("Range: Array 4 of Integers "
		    + " Description: " 
		    + " Which indicesof (kHouseholdWorthUiThresholds) go into which category.. "
		    + "eg. 2, 3, 5, 9: <2 = ultrapoor, 3 = poor, 5 = average, 9 = rich ")]
		private static int[] kHouseholdWorthUiIndices = new int[] { 2, 3, 5, 9 };

		/// <summary>
		/// CalculateDesiredHouseholdSize returns the highest index whose entry is strictly below
		/// the trait score. With nine entries the largest possible size is 8, and any score at or
		/// below -2000 gives 0 because index 0 is the fallback and is never tested.
		/// </summary>
		[Tunable, TunableComment("Range: Array of Integers "
		+ " Description: "
		+ " If HouseholdTraitScore is less than first element, then household size is zero. "
		+ " If HouseholdTraitScore is greater than or equal first element and less than second element, then household size is one. "
		+ " If HouseholdTraitScore is greater than or equal second element and less than third element, then household size is two. "
		+ " Etc.")]
		private static int[] kTraitsScoreToHouseholdSizeMapping = new int[] { -3000, -2000, -1000, -500, 0, 500, 1000, 1500, 2000 };

		/// <summary>
		/// Rolled once in Instantiate after the first descendant is made. On success no spouse is
		/// created, and the remaining slots all go to younger members.
		/// </summary>
		[Tunable, TunableComment("Chance of single parent household, in percent")]
		private static float kPercentChanceOfSingleParentHousehold = 25f;

		/// <summary>
		/// When this roll succeeds in Instantiate the spouse gets the first descendant's gender;
		/// otherwise the spouse gets the opposite one.
		/// </summary>
		[Tunable, TunableComment("Chance of same sex household, in percent")]
		private static float kPercentChanceOfSameSexHousehold = 15f;

		/// <summary>
		/// Instantiate rolls this for every household it creates. On success the first descendant
		/// is an Elder instead of a young adult or adult, which also lets later members be young
		/// adults.
		/// </summary>
		[Tunable, TunableComment("Chance of elderly household if childless, in percent")]
		private static float kPercentChanceOfElderlyHousehold = 25f;

		/// <summary>
		/// Chooses between CalculateTotalWorth and FamilyFunds as the base wealth in
		/// CalculateHouseholdScores and OnFundsChanged. Both paths then add the value of all real
		/// estate properties.
		/// </summary>
		[Tunable, TunableComment("Should we use the home lot value in calculating decendant worth? -QRT")]
		private static bool kUseActiveHouseholdHomeLotValue = false;

		/// <summary>
		/// Each accessor hands out the tuning array itself, not a copy, so writing through it
		/// changes every calculation in this class.
		/// </summary>
		public static int[] HouseholdWorthLotThresholds
		{
			get { return kHouseholdWorthLotThresholds; }
		}

		public static int[] HouseholdWorthUiThresholds
		{
			get { return kHouseholdWorthUiThresholds; }
		}

		public static int[] HouseholdWorthUiIndices
		{
			get { return kHouseholdWorthUiIndices; }
		}

		public static int[] TraitsScoreToHouseholdSizeMapping
		{
			get { return kTraitsScoreToHouseholdSizeMapping; }
		}

		#endregion

		#region Private Variables

		/// <summary>
		/// Set by CreateInstance and cleared by DestroyInstance; GetInstance returns null outside
		/// that span.
		/// </summary>
		private static FutureDescendantService sInstance = null;

		/// <summary>
		/// Lots free for descendant households, bucketed by cost. BuildAvailableLotLists fills
		/// them, UpdateHouseholdHomeLot takes lots out of them, and CleanupdAvailableLotLists sets
		/// them back to null, all within PostFutureWorldLoadProcess.
		/// </summary>
		private List<Lot> mAvailableUltraPoorLots;
		private List<Lot> mAvailablePoorLots;
		private List<Lot> mAvailableMiddleLots;
		private List<Lot> mAvailableRichLots;

		#endregion	

		#region Persistable Data

		/// <summary>
		/// Shared state for all handlers and queries. Most methods dereference it without a null
		/// check, so InitializeFutureDescendantService must have run before any event or query
		/// reaches them.
		/// </summary>
		[PersistableStatic(true)]
		private static FutureDescendantServicePersistableData sPersistableData;

		/// <summary>
		/// A record moves from ActiveDescendantHouseholdsInfo to InvalidDescendantHouseholdsInfo
		/// when it is invalidated. RemoveInactiveDescendantHouseholds empties the invalid list
		/// after destroying those households.
		/// </summary>
		[Persistable]
		protected class FutureDescendantServicePersistableData
		{
			// Households that are currently valid.
			public List<FutureDescendantHouseholdInfo> ActiveDescendantHouseholdsInfo = new List<FutureDescendantHouseholdInfo>();

			// Households that are no longer valid and will be removed.
			public List<FutureDescendantHouseholdInfo> InvalidDescendantHouseholdsInfo = new List<FutureDescendantHouseholdInfo>();

			/// <summary>
			/// Keyed by the SimDescriptionId of an active household sim; each list holds the
			/// records GenerateAncestorMap linked to that sim. One record can appear under several
			/// keys, so every removal walks all lists.
			/// </summary>
			public Dictionary<ulong, List<FutureDescendantHouseholdInfo>> DescendantHouseholdsMap = new Dictionary<ulong, List<FutureDescendantHouseholdInfo>>();
		}

		/// <summary>
		/// One future household seeded by a progenitor and, when present, that sim's spouse. Its
		/// scores decide how many members it gets and what lot it lives on, and mHouseholdMembers
		/// keeps the ids of the sims generated for it.
		/// </summary>
		[Persistable]
		public class FutureDescendantHouseholdInfo
		{

			// Sim IDs of the ancestors of the decendant household
			public List<UInt64> mAncestorsSimIds;

			// Sim IDs of the parents of the decendant household.
			public List<UInt64> mProgenitorSimIds;

			// SimDescriptionID list of household members.
			public List<UInt64> mHouseholdMembers;

			// Desired household size.
			public int mCurrentDesiredHouseholdSize;

			// Last desired household size.
			public int mPreviousDesiredHouseholdSize;

			// Desired household wealth value of household.
			public int mCurrentHouseholdWealthScore;

			// Last household wealth value of household.
			public int mPreviousHouseholdWealthScore;

			// Last shown household wealth value of household.
			public int mPreviousHouseholdWealthScoreOnTNS;

			// The ID of the household.
			public ulong mHouseholdId;

			/// <summary>
			/// Resolves the household by id only in the future world; everywhere else it is null.
			/// The methods below that need it therefore return early or do nothing outside that
			/// world.
			/// </summary>
			public Household DescendantHousehold
			{
				get
				{
					if (GameUtils.IsFutureWorld())
						return Household.Find(mHouseholdId);
					else
						return null;
				}
			}

			// Household name
			public string mHouseholdName;

			/// <summary>
			/// Starts true so FixupOccults handles a new record once. OnOccultChanged sets it again
			/// when a progenitor gains or loses an occult.
			/// </summary>
			public bool mFutureDescendantHouseholdInfoDirty = true;
			
			public FutureDescendantHouseholdInfo()
			{
				mAncestorsSimIds = new List<UInt64>();
				mProgenitorSimIds = new List<UInt64>();
				mHouseholdMembers = new List<UInt64>();
			}

			
			/// <summary>
			/// Zeroing the id detaches the record from its household. RemoveDescendantHousehold
			/// calls this after the members are killed.
			/// </summary>
			public void CleanUp()
			{
				mHouseholdId = 0u;
			}

			public bool IsSimAnAncestor(UInt64 simId)
			{
				if (mAncestorsSimIds == null)
					return false;
				return mAncestorsSimIds.Contains(simId);
			}

			/// <summary>
			/// Ignores duplicates, so GenerateAncestorMap can call it on every rebuild without
			/// growing the list.
			/// </summary>
			public void AddAncestorSim(UInt64 simId)
			{
				if (!mAncestorsSimIds.Contains(simId))
					mAncestorsSimIds.Add(simId);
			}

			public bool IsSimAProgenitor(UInt64 simId)
			{
				if (mProgenitorSimIds == null)
					return false;
				return mProgenitorSimIds.Contains(simId);
			}

			public void AddProgenitorSim(UInt64 simId)
			{
				if (!mProgenitorSimIds.Contains(simId))
					mProgenitorSimIds.Add(simId);
			}

			/// <summary>
			/// True when any current member of the given household is listed as an ancestor.
			/// BuildDescendantHouseholdSpecs keeps a record only if this holds for the active
			/// household.
			/// </summary>
			public bool HasAncestorFromHousehold(Household household)
			{
				List<SimDescription> housematesSimDesc = household.SimDescriptions;

				foreach (SimDescription simDesc in housematesSimDesc)
				{
					if (IsSimAnAncestor(simDesc.SimDescriptionId))
						return true;
				}

				return false;
			}

			public bool IsSimAFamilyMember(UInt64 simId)
			{
				if (mHouseholdMembers == null)
					return false;
				return mHouseholdMembers.Contains(simId);
			}

			/// <summary>
			/// Copying current into previous first is what lets DoesHouseholdLotRequireUpdate see
			/// whether the wealth category moved since the last rebuild.
			/// </summary>
			public void CalculateHouseholdScores()
			{
				//Store previous wealth and family scores first thing
				mPreviousDesiredHouseholdSize = mCurrentDesiredHouseholdSize;
				mPreviousHouseholdWealthScore = mCurrentHouseholdWealthScore;

				int familyWealthScore = 0;

				// Without an active household the base is 0, so the score is 0 and the category is
				// ultra poor.
				if (Household.ActiveHousehold != null)
				{
					if (FutureDescendantService.kUseActiveHouseholdHomeLotValue)
					{
						familyWealthScore = Household.ActiveHousehold.CalculateTotalWorth();
					}
					else
					{
						familyWealthScore = Household.ActiveHousehold.FamilyFunds;
					}

					familyWealthScore += Household.ActiveHousehold.RealEstateManager.GetValueOfAllProperties();
				}

				mCurrentHouseholdWealthScore = CalculateHouseholdWealthScore(familyWealthScore);
				// Resets the baseline that OnFundsChanged compares against, so a funds notice
				// fires only for a category change after this rebuild.
				mPreviousHouseholdWealthScoreOnTNS = mCurrentHouseholdWealthScore;

				mCurrentDesiredHouseholdSize = CalculateHouseholdFamilyScore();
			}

			/// <summary>
			/// This method will takes the value of the given household,
			/// sums up the wealth trait descendant value modifiers on the progenitors
			/// and return back an illustrative value of the calculated household wealth.
			/// 
			/// Example:
			/// householdValue = 100,000
			/// 
			/// Progenitors have total of 20% wealth modifier
			/// returns back 120,000
			/// 
			/// Progenitors have total of -30% wealth modifier
			/// returns back 70,000
			/// 
			/// Progenitors have total of 0% wealth modifier
			/// returns back 100,000 (no change)
			/// 
			/// </summary>
			/// <param name="householdWealthValue"></param>
			/// <returns></returns>
			public int CalculateHouseholdWealthScore(int householdWealthValue)
			{
				int adjustedHouseholdWealthValue = householdWealthValue;

				// The descendant value modifier is relative (base of 1.0)
				// so we should not just assume it is intially zero.
				float totalValueModifier = 1f;

				// A progenitor found as a full description contributes its live trait list, and a
				// mini one contributes each stored trait name looked up in the trait dictionary. A
				// progenitor found as neither adds nothing.
				foreach (UInt64 simid in mProgenitorSimIds)
				{
					IMiniSimDescription imsd = SimDescription.GetIMiniSimDescription(simid);
					MiniSimDescription mini = imsd as MiniSimDescription;
					SimDescription sim = imsd as SimDescription;

					if (sim != null)
					{
						foreach (Trait trait in sim.TraitManager.List)
						{
							totalValueModifier += trait.DescendantFamilyValueModifier;
						}
					}
					else if (mini != null)
					{
						foreach (TraitNames traitname in mini.Traits)
						{
							Trait trait = TraitManager.GetTraitFromDictionary(traitname);
							totalValueModifier += trait.DescendantFamilyValueModifier;
						}
					}
				}

				// Negative totals are clamped so wealth never goes below zero: modifiers summing
				// to -1.5 give 1 - 1.5 = -0.5, clamped to 0, so any household scores 0. The cast
				// truncates, so a total of 1.25 on 10003 gives 12503.75, stored as 12503.
				totalValueModifier = Math.Max(totalValueModifier, 0);
				adjustedHouseholdWealthValue = (int)(adjustedHouseholdWealthValue * totalValueModifier);

				return adjustedHouseholdWealthValue;
			}

			/// <summary>
			/// Sums DescendantFamilySizeModifier over the same progenitor traits as the wealth
			/// score, but starts from 0 rather than 1. The sum is then mapped through
			/// CalculateDesiredHouseholdSize, so traits adding up to 700 give size 5 with the
			/// default table.
			/// </summary>
			public int CalculateHouseholdFamilyScore()
			{
				int householdTraitScore = 0;

				foreach (UInt64 simid in mProgenitorSimIds)
				{
					IMiniSimDescription imsd = SimDescription.GetIMiniSimDescription(simid);
					MiniSimDescription mini = imsd as MiniSimDescription;
					SimDescription sim = imsd as SimDescription;

					if (sim != null)
					{
						foreach (Trait trait in sim.TraitManager.List)
						{
							householdTraitScore += trait.DescendantFamilySizeModifier;
						}
					}
					else if (mini != null)
					{
						foreach (TraitNames traitname in mini.Traits)
						{
							Trait trait = TraitManager.GetTraitFromDictionary(traitname);
							householdTraitScore += trait.DescendantFamilySizeModifier;
						}
					}
				}

				return FutureDescendantService.CalculateDesiredHouseholdSize(householdTraitScore);
			}

			/// <summary>
			/// False when the household cannot be found. True when it has no home lot, which covers
			/// every household Instantiate just made. Otherwise true only if the previous and
			/// current wealth scores fall into different categories.
			/// </summary>
			public bool DoesHouseholdLotRequireUpdate()
			{
				if (DescendantHousehold == null)
					return false;

				if (DescendantHousehold.LotHome == null)
					return true;

				return (FutureDescendantService.CalculateWealthType(mPreviousHouseholdWealthScore) != FutureDescendantService.CalculateWealthType(mCurrentHouseholdWealthScore));
			}

			/// <summary>
			/// Needs at least one progenitor id. A progenitor that exists only as a mini
			/// description is unpacked into the tourist household so it can serve as a genetic
			/// parent, then packed back at the end. progenitor2 stays null for a single-progenitor
			/// record.
			/// </summary>
			public Household Instantiate()
			{
				SimDescription progenitor1 = SimDescription.Find(mProgenitorSimIds[0]);

				bool instantiatedProgenitor1 = false;
				if (progenitor1 == null)
				{
					MiniSimDescription progenitor1Mini = MiniSimDescription.Find(mProgenitorSimIds[0]);
					progenitor1 = progenitor1Mini.UnpackSimAndUpdateRel();
					Household.CreateTouristHousehold();
					Household.TouristHousehold.AddTemporary(progenitor1);
					progenitor1Mini.Instantiated = true;
					progenitor1.AgingState.MergeTravelInformation(progenitor1Mini);
					Simulator.Sleep(0);
					instantiatedProgenitor1 = true;
				}

				SimDescription progenitor2 = null;
				bool instantiatedProgenitor2 = false;
				if (mProgenitorSimIds.Count == 2)
				{
					progenitor2 = SimDescription.Find(mProgenitorSimIds[1]);

					if (progenitor2 == null)
					{
						MiniSimDescription progenitor2Mini = MiniSimDescription.Find(mProgenitorSimIds[1]);
						progenitor2 = progenitor2Mini.UnpackSimAndUpdateRel();
						Household.CreateTouristHousehold();
						Household.TouristHousehold.AddTemporary(progenitor2);
						progenitor2Mini.Instantiated = true;
						progenitor2.AgingState.MergeTravelInformation(progenitor2Mini);
						Simulator.Sleep(0);
						instantiatedProgenitor2 = true;
					}
				}

				Household newHousehold = null;
				// A desired size of 0 creates nothing: the method returns null and mHouseholdId
				// keeps its old value. For size 3 with no single-parent roll, the members are the
				// first descendant, a spouse, then one younger member.
				int remainingMembers = mCurrentDesiredHouseholdSize;
				if (remainingMembers > 0)
				{
					// create the household to put the sims ind, instead of using the API since it resets sim LTRs (called RefreshRelationships).
					newHousehold = Household.Create();

					// Create the first sim
					string name = null;

					CASAgeGenderFlags age = CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult;
					if (RandomUtil.RandomChance(kPercentChanceOfElderlyHousehold))
						age = CASAgeGenderFlags.Elder;

					List<SimDescription> descendants = new List<SimDescription>();

					SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();
					spec.Age = age;
					spec.Normalize();

					// The first member is the progenitors' genetic child; later members descend
					// only from members made here.
					SimDescription childGen1 = spec.Instantiate(progenitor1, progenitor2, false, WorldName.FutureWorld);

					// Every generated member carries this hidden trait.
					// InvalidateHouseholdsForSimDesc strips it in the future world when the record
					// is dropped.
					childGen1.TraitManager.AddHiddenElement(TraitNames.DescendantHiddenTrait);
					newHousehold.Add(childGen1);
					descendants.Add(childGen1);
					mHouseholdMembers.Add(childGen1.SimDescriptionId);

					remainingMembers--;
					// This last name becomes the family name passed to InitializeRomance and
					// UpdateHouseholdLTR, and it fills the localized household name.
					name = childGen1.LastName;

					// Stop if CPF it will be single parent
					if (!RandomUtil.RandomChance(FutureDescendantService.kPercentChanceOfSingleParentHousehold) && remainingMembers > 0)
					{
						// create spouse
						SimUtils.SimCreationSpec spouseSpec = new SimUtils.SimCreationSpec();

						// The spouse is generated without parents, at the first descendant's age.
						spouseSpec.Age = childGen1.Age;

						// Some chance to be gay
						if (!RandomUtil.RandomChance(FutureDescendantService.kPercentChanceOfSameSexHousehold))
						{
							spouseSpec.Gender = ((childGen1.Gender == CASAgeGenderFlags.Male) ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);
						}
						else
						{
							spouseSpec.Gender = childGen1.Gender;
						}

						spouseSpec.Normalize();

						SimDescription spouse = spouseSpec.Instantiate(WorldName.FutureWorld, uint.MaxValue);
						spouse.TraitManager.AddHiddenElement(TraitNames.DescendantHiddenTrait);
						newHousehold.Add(spouse);
						descendants.Add(spouse);
						mHouseholdMembers.Add(spouse.SimDescriptionId);
						remainingMembers--;

						SimUtils.HouseholdCreationSpec.InitializeRomance(childGen1, spouse, null, name);
					}


					// rest have to have an (YA or older) adult
					age = CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen;
					// Later members may be children or teens, and young adults are allowed only
					// when the first descendant is an adult or elder. A young-adult head therefore
					// gets only children and teens.
					if (childGen1.AdultOrAbove)
						age |= CASAgeGenderFlags.YoungAdult;

					// Now create the rest of the household
					while (remainingMembers > 0)
					{
						spec = new SimUtils.SimCreationSpec();

						spec.Age = age;
						spec.Normalize();

						SimDescription parent2;
						SimDescription parent1;
						// Parents are drawn from descendants, the young adults and older made so
						// far, and either out value may be null. The last name comes from
						// whichever parent exists, and a full pair also gets a romance link to the
						// new sim.
						SimDescription d = spec.Instantiate(descendants, out parent2, out parent1);

						d.TraitManager.AddHiddenElement(TraitNames.DescendantHiddenTrait);
						newHousehold.Add(d);
						mHouseholdMembers.Add(d.SimDescriptionId);

						if (parent1 != null && parent2 != null)
						{
							SimUtils.HouseholdCreationSpec.InitializeRomance(parent1, parent2, d, name);
						}
						else if (parent1 != null)
						{
							d.LastName = parent1.LastName;
						}
						else if (parent2 != null)
						{
							d.LastName = parent2.LastName;
						}

						remainingMembers--;

						// Only young adults or older join descendants, so a new child never
						// becomes a parent of later members.
						if (d.YoungAdultOrAbove)
						{
							descendants.Add(d);
						}
					}

					// Runs once, after every member has been added, and passes the household by
					// reference.
					SimUtils.HouseholdCreationSpec.UpdateHouseholdLTR(ref newHousehold, name, false);

					mHouseholdName = FutureDescendantService.LocalizeString(false, "DescendantHouseholdId", name);
					newHousehold.Name = mHouseholdName;
					// Storing the id is what makes DescendantHousehold resolve from now on.
					mHouseholdId = newHousehold.HouseholdId;
				}

				// Progenitors unpacked above are packed back into mini descriptions; ones that
				// were already full descriptions are left alone.
				if (instantiatedProgenitor2 && progenitor2 != null)
					progenitor2.PackUpToMiniSimDescription();

				if (instantiatedProgenitor1 && progenitor1 != null)
					progenitor1.PackUpToMiniSimDescription();

				return newHousehold;
			}

			public void PostWorldLoadFixUp()
			{
				
			}

			/// <summary>
			/// Adds one member; ProcessDescendantHouseholds uses it to grow a household to its
			/// desired size. Age flags are toddler, child and teen, plus young adult when any
			/// member is adult or elder. Parents come from members who are young adults or older,
			/// and the household's name is passed to InitializeRomance.
			/// </summary>
			public void CreateAndAddDescendant()
			{
				Household descendantHousehold = this.DescendantHousehold;

				if (descendantHousehold != null)
				{
					CASAgeGenderFlags age = CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen;

					List<SimDescription> familyMembers = new List<SimDescription>();

					foreach (SimDescription famMemSimDesc in descendantHousehold.SimDescriptions)
					{
						if (famMemSimDesc.YoungAdultOrAbove)
							familyMembers.Add(famMemSimDesc);
					
						if (famMemSimDesc.AdultOrAbove)
							age |= CASAgeGenderFlags.YoungAdult;
					}

					SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();
					spec.Age = age;

					spec.Normalize();

					SimDescription parent1, parent2;
					SimDescription childDescription = spec.Instantiate(familyMembers, out parent2, out parent1);

					childDescription.TraitManager.AddHiddenElement(TraitNames.DescendantHiddenTrait);
					descendantHousehold.Add(childDescription);
					mHouseholdMembers.Add(childDescription.SimDescriptionId);

					if (parent1 != null && parent2 != null)
					{
						SimUtils.HouseholdCreationSpec.InitializeRomance(parent1, parent2, childDescription, descendantHousehold.Name);
					}
					else if (parent1 != null)
					{
						childDescription.LastName = parent1.LastName;
					}
					else if (parent2 != null)
					{
						childDescription.LastName = parent2.LastName;
					}

					SimUtils.HouseholdCreationSpec.UpdateHouseholdLTR(ref descendantHousehold, descendantHousehold.Name, false);
				}
			}

			/// <summary>
			/// Picks the member to fade and removes them. Returns true without removing anyone when
			/// there is no household or no member was chosen.
			/// </summary>
			public bool RemoveDescendant()
			{
				SimDescription descendantToFade = ChooseSimToFadeFromTimeLine();
				return RemoveADescendant(descendantToFade);
			}

			/// <summary>
			/// Order matters. The sim leaves the household without dissolving it, and its id leaves
			/// mHouseholdMembers. It then goes into the NPC household so KillDescendant finds a
			/// household to finalize the death in. The remaining members drop their direct
			/// genealogy links before the kill. The result is KillDescendant's, which is false when
			/// no mausoleum exists even though the sim is gone.
			/// </summary>
			public bool RemoveADescendant(SimDescription simDesc)
			{
				if (DescendantHousehold == null)
					return true;

				if (simDesc == null)
					return true;

				bool success = true;

				// Removing this way will clear their LTRs, which is good for most deaths,
				// but the ancestor needs to maintain some LTR with their dead descendant.
				DescendantHousehold.RemoveSimKeepHousehold(simDesc);
				mHouseholdMembers.Remove(simDesc.SimDescriptionId);
				
				Household.NpcHousehold.Add(simDesc);

				// Remove direct relationship from remaining household members
				foreach (SimDescription familyMemberSimDesc in DescendantHousehold.SimDescriptions)
				{
					familyMemberSimDesc.Genealogy.RemoveDirectRelation(simDesc.Genealogy);
				}

				success = KillDescendant(simDesc);

				return success;
			}

			/// <summary>
			/// Sorts a copy so the household's own list keeps its order. When the first
			/// progenitor's mini description is found, the first sim after sorting is chosen:
			/// lowest age value, then weakest relationship to that progenitor. Without it a random
			/// member is picked, and without a household nothing is.
			/// </summary>
			private SimDescription ChooseSimToFadeFromTimeLine()
			{
				// Find the progenitor and figure out this guy's relationship with them
				// Fade the youngest sim with the weakest relationship to the progenitor.
				MiniSimDescription progenitor = MiniSimDescription.Find(mProgenitorSimIds[0]);
				Household household = this.DescendantHousehold;
				if (progenitor != null && household != null)
				{
					List<SimDescription> houseListCopy = new List<SimDescription>(household.SimDescriptions);

					houseListCopy.Sort(this.SortSimDescByAgeAndLTRComparison);

					return houseListCopy[0];
				}
				else if (household != null)
					return RandomUtil.GetRandomObjectFromList<SimDescription>(household.SimDescriptions);
				else
					return null;
			}

			/// <summary>
			/// Sorting function for Sim Description, by the relationship with our progenitor
			/// </summary>
			/// <param name="x">sim description x</param>
			/// <param name="y">sim description y</param>
			/// <returns>the comparison value</returns>
			private int SortSimDescByAgeAndLTRComparison(SimDescription x, SimDescription y)
			{
				// Age flags compare by numeric value with the smaller first; only sims tied on age
				// reach the relationship test.
				if (x == y) return 0;

				// Sort by age first (youngest to oldest)
				if (x.Age > y.Age) return 1;
				else if (x.Age < y.Age) return -1;

				// Then relationship with the ancestor (least to most)
				MiniSimDescription progenitor = MiniSimDescription.Find(mProgenitorSimIds[0]);
				// In rare cases, we end up with no progenitor at the chose of descendant deletion.
				IMiniRelationship xRelMini = x.GetMiniRelationship(progenitor);
				IMiniRelationship yRelMini = y.GetMiniRelationship(progenitor);

				// A sim with no relationship to the progenitor sorts ahead of one that has a
				// relationship. Lower long-term relationship values also sort first, so that sim
				// is the one faded.
				if (xRelMini == null)
					return -1;
				if (yRelMini == null)
					return 1;

				if (xRelMini.CurrentLTR > yRelMini.CurrentLTR) return 1;
				else if (xRelMini.CurrentLTR < yRelMini.CurrentLTR) return -1;

				return 0;
			}

			/// <summary>
			/// Returns false when the household or target is missing, or when no mausoleum exists
			/// (the description is then disposed). It also returns false when the mausoleum
			/// inventory refuses the grave, which is then destroyed. A target still in a household
			/// has its death finalized there, its live sim destroyed, and is removed from that
			/// household before any grave is made.
			/// </summary>
			public bool KillDescendant(SimDescription target)
			{
				if (DescendantHousehold == null)
					return false;

				if (target == null)
					return false;

				target.SetDeathStyle(SimDescription.DeathType.Causality, false);
				Household household = target.Household;
				if (household != null)
				{
					Urnstone.FinalizeSimDeath(target, household);

					if (target.CreatedSim != null)
					{
						target.CreatedSim.Destroy();
						target.CreatedSim = null;
						Simulator.Sleep(0u);
					}

					household.Remove(target);
				}

				// Mausoleums are gathered from the whole world, and one is chosen at random to
				// hold the grave.
				List<IMausoleum> availableMausoleum = new List<IMausoleum>(Queries.GetObjects<IMausoleum>());

				// No mausoleum to entomb them in.
				if (availableMausoleum.Count == 0)
				{
					target.Dispose(true, false, true);
					return false;
				}

				// Entomb them.
				IMausoleum RandomMasoelumObject = RandomUtil.GetRandomObjectFromList<IMausoleum>(availableMausoleum);
				if (RandomMasoelumObject != null)
				{
					Urnstone urnstone = Urnstone.CreateGrave(target, false, true);

					if (urnstone != null)
					{
						if (target.CreatedSim != null)
						{
							Simulator.Sleep(0u);
						}

						if (!RandomMasoelumObject.Inventory.TryToAdd(urnstone))
						{
							urnstone.Destroy();
							return false;
						}
					}
				}

				return true;
			}

			/// <summary>
			/// Only ancestors with a full description in this world are handled. Each one requests
			/// a relationship with every current member of the household; mini-only ancestors are
			/// skipped.
			/// </summary>
			public void UpdateHouseholdRelationship()
			{
				if (DescendantHousehold == null)
					return;

				// Setup the initial relationships
				foreach (UInt64 ancestorSimId in mAncestorsSimIds)
				{
					SimDescription ancestorSimDesc = SimDescription.Find(ancestorSimId);
                    if (ancestorSimDesc != null)
                    {
                        foreach (SimDescription descendantSimDesc in DescendantHousehold.SimDescriptions)
                        {
                            ancestorSimDesc.GetRelationship(descendantSimDesc, true);
                        }
                    }
				}
			}

			/// <summary>
			/// Schedules DisplayDescendantsInformationTns one minute ahead, persisted and owned by
			/// the travel household. PostFutureWorldLoadProcess calls this once per record that
			/// kept or got its lot.
			/// </summary>
			public void SetupDescendantAlarm()
			{
				Household travelHousehold = GameStates.TravelHousehold;

				AlarmManager.Global.AddAlarm(1f, TimeUnit.Minutes,
						new AlarmTimerCallback(this.DisplayDescendantsInformationTns),
						"DisplayDescendantsInformationTns",
						AlarmType.AlwaysPersisted, travelHousehold);
			}

			private void DisplayDescendantsInformationTns()
			{
				// Notifies only ancestors that have a live sim in the current world.
				foreach (UInt64 ancestorSimId in mAncestorsSimIds)
				{
					SimDescription ancestorSimDesc = SimDescription.Find(ancestorSimId);
					if (ancestorSimDesc != null && ancestorSimDesc.CreatedSim != null)
						DisplayDescendantInformationTns(ancestorSimDesc.CreatedSim);
				}
			}

			private void DisplayDescendantInformationTns(Sim tnsReceiver)
			{
				// Sims flagged IsEP11Bot get no notification and do not trigger the lesson.
				if (tnsReceiver.SimDescription.IsEP11Bot)
				{
					return;
				}

				Household household = this.DescendantHousehold;

				// The located message needs a home lot and at least one member; otherwise the
				// none-located message is shown.
				if (household != null && household.LotHome != null && household.SimDescriptions.Count > 0)
				{
					tnsReceiver.ShowTNSIfSelectable(
						FutureDescendantService.LocalizeString(tnsReceiver.IsFemale, "DescendantsLocated",
							new object[] { tnsReceiver, household.LotHome.Address }),
						StyledNotification.NotificationStyle.kGameMessageNegative,
						ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
				}
				else
				{
					tnsReceiver.ShowTNSIfSelectable(
						FutureDescendantService.LocalizeString(tnsReceiver.IsFemale, "NoDescendantsLocated"),
						StyledNotification.NotificationStyle.kSystemMessage,
						ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
				}

				Tutorialette.TriggerLesson(Lessons.Descendants, null);
			}

			public bool ExportHouseholdToBin()
			{
				return true;
			}

			public bool MergeHouseholdFromBin()
			{
				return true;
			}
		}

		#endregion

		#region Protected Static Methods

		/// <summary>
		/// Determines how big a newly created household should be,
		/// based on the specified household trait score.
		/// </summary>
		/// <param name="householdSizeTraitScore">The value of the uber-trait</param>
		/// <returns></returns>
		protected static int CalculateDesiredHouseholdSize(int householdSizeTraitScore)
		{
			// Scans from the last entry down and stops at the first one strictly below the score;
			// index 0 is never tested, so it is the fallback. With defaults, 700 skips 2000, 1500
			// and 1000, stops at 500 (index 5) and returns 5. Exactly 500 stops at 0 (index 4) and
			// returns 4.
			int desiredHouseholdSize = 0;

			desiredHouseholdSize = kTraitsScoreToHouseholdSizeMapping.Length - 1;

			for (; desiredHouseholdSize > 0; --desiredHouseholdSize)
			{
				if (kTraitsScoreToHouseholdSizeMapping[desiredHouseholdSize] < householdSizeTraitScore)
					break;
			}

			return desiredHouseholdSize;
		}

		protected enum ServiceStates
		{
			eIdle,
			eClear,
			eCreate,
			eUpdate
		};
		/// <summary>
		/// CalculateWealthType never produces eNone; FindNextAvailableLotWealth returns it when
		/// every lot list is empty.
		/// </summary>
		public enum WealthTypes
		{
			eNone = -1,
			eUltraPoor,
			ePoor,
			eMiddle,
			eRich
		}
		/// <summary>
		/// With defaults, 200000 is above 150000 but not above 300000, so it is middle. Exactly
		/// 300000 is middle too, while 50000 and any negative score are ultra poor.
		/// </summary>
		protected static WealthTypes CalculateWealthType(int value)
		{
			WealthTypes wealthType = WealthTypes.eNone;
			if (value > FutureDescendantService.kHouseholdWorthLotThresholds[3])
			{
				wealthType = WealthTypes.eRich;
			}
			else if (value <= FutureDescendantService.kHouseholdWorthLotThresholds[3] && value > FutureDescendantService.kHouseholdWorthLotThresholds[2])
			{
				wealthType = WealthTypes.eMiddle;
			}
			else if (value <= FutureDescendantService.kHouseholdWorthLotThresholds[2] && value > FutureDescendantService.kHouseholdWorthLotThresholds[1])
			{
				wealthType = WealthTypes.ePoor;
			}
			else
			{
				wealthType = WealthTypes.eUltraPoor;
			}

			return wealthType;
		}

		/// <summary>
		/// Indices 9 down to 1 are tested and the first entry below the score wins. So 25000 gives
		/// index 2 (20000), any score up to 10000 gives index 0, and the index names the
		/// localization key.
		/// </summary>
		protected static string GetWealthTypeString(int householdWealthScore)
		{
			int wealthTypeIndex = 0;

			wealthTypeIndex = kHouseholdWorthUiThresholds.Length - 1;

			for (; wealthTypeIndex > 0; --wealthTypeIndex)
			{
				if (kHouseholdWorthUiThresholds[wealthTypeIndex] < householdWealthScore)
					break;
			}

			string name = string.Format("HouseholdWealth{0}", wealthTypeIndex);
			return LocalizeString(name);
		}

		/// <summary>
		/// The member count is embedded directly in the key name, so 3 members gives
		/// HouseholdSize3.
		/// </summary>
		protected static string GetHouseholdSizeString(int numberOfMembers)
		{
			string name = string.Format("HouseholdSize{0}", numberOfMembers);
			return LocalizeString(name);
		}
		#endregion

		#region Localization Methods

		/// <summary>
		/// Every key is looked up as this path, a colon, then the name.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Objects/TimeTravel/FutureDescendants";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		#endregion
		
		/// <summary>
		/// The single notification key used by every descendant-change notice in this class.
		/// </summary>
		protected const string sGeneralDescendantChangeTnsKey = "GeneralDescendantChange";

		#region Instance Creation

		/// <summary>
		/// OnStartup runs before the object is added to the simulator, so persisted data and
		/// listeners exist as soon as the instance is visible.
		/// </summary>
		public static void CreateInstance()
		{
			sInstance = new FutureDescendantService();
			sInstance.OnStartup();
			Simulator.AddObject(sInstance);
		}

		/// <summary>
		/// Needs an existing instance. Listeners are removed, but the persisted records are kept.
		/// </summary>
		public static void DestroyInstance()
		{
			sInstance.OnShutdown();
			Simulator.DestroyObject(sInstance.ObjectId);
			sInstance = null;
		}

		public static FutureDescendantService GetInstance() { return sInstance; }

		#endregion

		#region Constructors
		public FutureDescendantService() : base() { }

		#endregion


		/// <summary>
		/// Resets all static members. This method is important for the
		///  default game and WB which do not clean up their static
		/// variables during core simulation.
		/// </summary>
		public static void ClearStaticMembers()
		{
			// Only the records are dropped; the instance and its listeners stay. A later
			// InitializeFutureDescendantService creates fresh empty data.
			sPersistableData = null;
		}

		#region Static Methods

		#region Event Handling
		/// <summary>
		/// Holds every listener that AddEventListener registered, so CleanUpEventListeners can
		/// remove them together.
		/// </summary>
		private List<EventListener> mEventListeners = new List<EventListener>();

		private void OnStartup()
		{
			InitializeFutureDescendantService();
		}
		private void OnShutdown()
		{
			CleanUpFutureDescendantService(false);
		}

		/// <summary>
		/// Existing data, such as records restored with the static field, is kept; only a null
		/// field gets a new empty container.
		/// </summary>
		public void InitializeFutureDescendantService()
		{
			if (sPersistableData == null)
			{
				sPersistableData = new FutureDescendantServicePersistableData();
			}

			InitializeHouseholdEventListeners();
		}

		public void CleanUpFutureDescendantService(bool cleanPersistableData)
		{
			CleanUpEventListeners();
			if (cleanPersistableData)
				sPersistableData = null;
		}


		/// <summary>
		/// Asks for threaded execution. Simulate, Stop and OnReset do nothing, so the object mainly
		/// carries the listeners.
		/// </summary>
		public override ScriptExecuteType Init(bool postLoad)
		{
			base.Init(postLoad);
			return ScriptExecuteType.Threaded;
		}


		public override void Simulate()
		{

		}

		public override void Stop()
		{

		}

		public override void Dispose()
		{
			base.Dispose();
		}


		public override void OnReset()
		{

		}

		/// <summary>
		/// The merge, split, selection and move events go to a handler that only keeps listening.
		/// The others can notify the player or invalidate records.
		/// </summary>
		private void InitializeHouseholdEventListeners()
		{
			this.AddEventListener(EventTypeId.kHouseholdMerged, this.OnHouseholdUpdateEvent);
			this.AddEventListener(EventTypeId.kHouseholdSplit, this.OnHouseholdUpdateEvent);
			this.AddEventListener(EventTypeId.kHouseholdSelected, this.OnHouseholdUpdateEvent);
			this.AddEventListener(EventTypeId.kMovedHousehold, this.OnHouseholdUpdateEvent);

			this.AddEventListener(EventTypeId.kTraitGained, this.OnTraitGained);

			this.AddEventListener(EventTypeId.kSimDied, this.OnSimDiedEvent);

			this.AddEventListener(EventTypeId.kNewBaby, this.OnSimBornEvent);
			this.AddEventListener(EventTypeId.kAdoptedChild, this.OnSimBornEvent);
			this.AddEventListener(EventTypeId.kMarriage, this.OnSimMarriedEvent);
			this.AddEventListener(EventTypeId.kBreakUp, this.OnSimBrokeUpEvent);

			this.AddEventListener(EventTypeId.kFamilyFundsChanged, this.OnFundsChanged);

			this.AddEventListener(EventTypeId.kBecameOccult, this.OnOccultChanged);
			this.AddEventListener(EventTypeId.kLostOccult, this.OnOccultChanged);

		}

		/// <summary>
		/// Registers with EventTracker and remembers the returned listener so it can be removed at
		/// shutdown.
		/// </summary>
		private void AddEventListener(EventTypeId eventId, ProcessEventDelegate eventDelegate)
		{
			EventListener listener = EventTracker.AddListener(eventId, eventDelegate);
			mEventListeners.Add(listener);
		}

		/// <summary>
		/// Clearing after removal lets a later InitializeHouseholdEventListeners start from an
		/// empty list.
		/// </summary>
		private void CleanUpEventListeners()
		{
			foreach (EventListener listener in mEventListeners)
			{
				EventTracker.RemoveListener(listener);
			}
			mEventListeners.Clear();
		}

		/// <summary>
		/// Ignored while travelling or while characters are imported at load. Otherwise it shows
		/// one notice for a sim who is a progenitor of any active record, without recomputing or
		/// invalidating anything.
		/// </summary>
		private ListenerAction OnTraitGained( Event e )
		{
			if (!GameStates.IsTravelling && !CharacterImportOnGameLoad.InProgress)
			{
				Sim sim = e.Actor as Sim;
				if (sim != null)
				{
					foreach (FutureDescendantHouseholdInfo descendantHouseholdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
					{
						if (descendantHouseholdInfo.IsSimAProgenitor(sim.SimDescription.SimDescriptionId))
						{
							this.ShowDescendantsChangedTns(sim.SimDescription, sGeneralDescendantChangeTnsKey);
							break;
						}
					}
				}
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnHouseholdUpdateEvent(Event e)
		{
			return ListenerAction.Keep;
		}
		
		/// <summary>
		/// Invalidates every active record the dead sim seeded and requests a notice when any was.
		/// It then drops the sim's own key from the ancestor map; records linked under other keys
		/// stay.
		/// </summary>
		private ListenerAction OnSimDiedEvent(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				// AncestorDied
				SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;

				if (simDescEvent != null && simDescEvent.SimDescription != null && simDescEvent.SimDescription.Genealogy != null)
				{
					if (this.InvalidateHouseholdsForSimDesc(simDescEvent.SimDescription))
						this.ShowDescendantsChangedTns(simDescEvent.SimDescription, sGeneralDescendantChangeTnsKey, true);

					//Remove sim description from Mapping
					PurgeSimDescFromDescendantMap(simDescEvent.SimDescription);
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// A birth invalidates the records of each parent, but only when the baby is in the active
		/// household. An adoption invalidates the records of the adopting actor when that actor is
		/// selectable.
		/// </summary>
		private ListenerAction OnSimBornEvent(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;

				// Sim born from mother, which means active sim is the product of the woman being pregnant
				if (simDescEvent != null && e.Id == EventTypeId.kNewBaby &&
					simDescEvent.SimDescription.Genealogy != null && simDescEvent.SimDescription.Household != null &&
					simDescEvent.SimDescription.Household.IsActive)
				{
					// Parents are ancestors of this household
					foreach (Genealogy ancentor in simDescEvent.SimDescription.Genealogy.Parents)
					{
						if (this.InvalidateHouseholdsForSimDesc(ancentor.IMiniSimDescription.SimDescriptionId))
							this.ShowDescendantsChangedTns(ancentor.IMiniSimDescription, sGeneralDescendantChangeTnsKey, true);
					}
				}

				// Sim adopted child, which means that active sim adopted the child prior, so the child would be the simulated object

				if (e.Id == EventTypeId.kAdoptedChild && e.Actor != null && e.Actor.IsSelectable)
				{
					if (this.InvalidateHouseholdsForSimDesc(e.Actor.SimDescription.SimDescriptionId))
						this.ShowDescendantsChangedTns(e.Actor.SimDescription, sGeneralDescendantChangeTnsKey, true);
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Each spouse's records are invalidated on their own, so either or both can trigger a
		/// notice.
		/// </summary>
		private ListenerAction OnSimMarriedEvent(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;

				if (simDescEvent != null)
				{
					SimDescription simDesc1 = simDescEvent.SimDescription;
					SimDescription simDesc2 = simDescEvent.TargetObject as SimDescription;

					if (simDesc1 != null && this.InvalidateHouseholdsForSimDesc(simDesc1.SimDescriptionId))
						this.ShowDescendantsChangedTns(simDesc1, sGeneralDescendantChangeTnsKey, true);

					if (simDesc2 != null && this.InvalidateHouseholdsForSimDesc(simDesc2.SimDescriptionId))
						this.ShowDescendantsChangedTns(simDesc2, sGeneralDescendantChangeTnsKey, true);
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Both sims of the breakup are checked the same way, each needing a live Sim to be read.
		/// </summary>
		private ListenerAction OnSimBrokeUpEvent(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				Sim sim1 = e.Actor as Sim;
				Sim sim2 = e.TargetObject as Sim;
					
				if (sim1 != null && this.InvalidateHouseholdsForSimDesc(sim1.SimDescription.SimDescriptionId))
					this.ShowDescendantsChangedTns(sim1.SimDescription, sGeneralDescendantChangeTnsKey, true);

				if (sim2 != null && this.InvalidateHouseholdsForSimDesc(sim2.SimDescription.SimDescriptionId))
					this.ShowDescendantsChangedTns(sim2.SimDescription, sGeneralDescendantChangeTnsKey, true);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Recomputes a wealth score for each active record whose progenitor is the acting sim,
		/// without storing it as the current score. A notice appears only when the category differs
		/// from the one last notified: for example, 140000 (poor) last time and 160000 (middle) now
		/// with a neutral modifier. There is no break, so several records can each notify.
		/// </summary>
		private ListenerAction OnFundsChanged(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				FamilyFundsChangedEvent fundsChangedEvent = e as FamilyFundsChangedEvent;
				Sim selectedSim = e.Actor as Sim;

				if (fundsChangedEvent != null && selectedSim != null)
				{
					foreach (FutureDescendantHouseholdInfo descendantHouseholdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
					{
						if (descendantHouseholdInfo.IsSimAProgenitor(selectedSim.SimDescription.SimDescriptionId))
						{
							{
								int householdWealthScore = 0;
								if (Household.ActiveHousehold != null)
								{
									int familyWealthScore = FutureDescendantService.kUseActiveHouseholdHomeLotValue ? Household.ActiveHousehold.CalculateTotalWorth() : Household.ActiveHousehold.FamilyFunds;
									householdWealthScore = descendantHouseholdInfo.CalculateHouseholdWealthScore(familyWealthScore + Household.ActiveHousehold.RealEstateManager.GetValueOfAllProperties());
								}

								if (CalculateWealthType(descendantHouseholdInfo.mPreviousHouseholdWealthScoreOnTNS) != CalculateWealthType(householdWealthScore))
								{
									descendantHouseholdInfo.mPreviousHouseholdWealthScoreOnTNS = householdWealthScore;
									this.ShowDescendantsChangedTns(selectedSim.SimDescription, sGeneralDescendantChangeTnsKey); 
								}

							}
						}
					}
				}
			}

			return ListenerAction.Keep;
		}
		/// <summary>
		/// Only the first matching record is marked dirty, because the loop stops there after its
		/// single notice.
		/// </summary>
		private ListenerAction OnOccultChanged(Event e)
		{
			if (!GameStates.IsTravelling)
			{
				Sim selectedSim = e.Actor as Sim;

				if (selectedSim != null)
				{
					foreach (FutureDescendantHouseholdInfo descendantHouseholdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
					{
						if (descendantHouseholdInfo.IsSimAProgenitor(selectedSim.SimDescription.SimDescriptionId))
						{
							descendantHouseholdInfo.mFutureDescendantHouseholdInfoDirty = true;
							this.ShowDescendantsChangedTns(selectedSim.SimDescription, sGeneralDescendantChangeTnsKey);
							break; // Jump out...we don't want to show TNS once per calc
						}
					}
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Updates the descendant household UI data.
		/// Call this when an event is generated that could impact the 
		/// descenedant households.
		/// Examples of events: Member gets married, has a child, dies, moves out.
		/// </summary>
		/// <param name="memberSimDesc">The sim who was removed</param>
		public void HouseholdSimRemoved(SimDescription memberSimDesc)
		{
			// Invalidates the records the sim seeded, removes its id from the members of the
			// remaining active records, then drops its map key. Expects a non-null description.
			if (!GameStates.IsTravelling)
			{
				//Invalidate all households this sim desc was used in.
				this.InvalidateHouseholdsForSimDesc(memberSimDesc);

				//Remove descendanthouseholdinfo reference associated with this sim.
				this.CleanSimDescDescendantHouseholdInfo(memberSimDesc);

				//Remove sim description from Mapping
				PurgeSimDescFromDescendantMap(memberSimDesc);
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Called after the future world has been loaded.
		/// </summary>
		public void PostFutureWorldLoadProcess()
		{
			// Households are built or resized before the lot lists exist, then lots are assigned,
			// and the lists are dropped at the end. Any exception silently stops the remaining
			// steps.
			try
			{
				PostWorldLoadFixupOfHouseholds();

				ProcessDescendantHouseholds();

				this.BuildAvailableLotLists();

				// Clears old descendant tags on travelling sims before UpdateHouseholdMapTags adds
				// the current ones below.
				foreach (SimDescription simDesc in GameStates.TravelHousehold.SimDescriptions)
				{
					this.RemoveDescendantMapTags(simDesc.SimDescriptionId);
				}

				List<FutureDescendantHouseholdInfo> invalidHouseholds = new List<FutureDescendantHouseholdInfo>();

				// Loop through all the descendant households, and instantiate or populate with 
				// add remove family members. Nothing should fail unless a new world is needed.
				for (int i = 0; i < FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo.Count; ++i)
				{
					// by default the household update is a success
					bool updateHouseholdSuccess = true;

					FutureDescendantHouseholdInfo householdInfo = FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo[i];

					// True for every freshly instantiated household, since it has no home lot yet,
					// and for existing ones whose wealth category changed.
					if (householdInfo.DoesHouseholdLotRequireUpdate())
					{
						// A false result means no lot in any bracket or no household. The record
						// is collected and removed after the loop so the indexed loop stays valid.
						updateHouseholdSuccess = UpdateHouseholdHomeLot(ref householdInfo);

						if (!updateHouseholdSuccess)
						{
							invalidHouseholds.Add(householdInfo);
						}
					}

					// if the household has been created/ or the lot's worth hasn't changed
					if (updateHouseholdSuccess)
					{
						// Reached when no lot change was needed or the move succeeded.
						householdInfo.UpdateHouseholdRelationship();
						householdInfo.SetupDescendantAlarm();
						this.FixupOccults(householdInfo);

						UpdateHouseholdMapTags(householdInfo.mAncestorsSimIds, householdInfo.DescendantHousehold);
					}
				}

				// Remove and clean out any households that failed a progenitors aging.
				foreach (FutureDescendantHouseholdInfo invalidHousehold in invalidHouseholds)
				{
					// The record is dropped from active data and from every ancestor list, then
					// queued so RemoveInactiveDescendantHouseholds kills its members.
					FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo.Remove(invalidHousehold);

					// This will clear it out of the boarding ancestor map
					foreach (List<FutureDescendantHouseholdInfo> infoList in FutureDescendantService.sPersistableData.DescendantHouseholdsMap.Values)
					{
						if (infoList.Contains(invalidHousehold))
						{
							infoList.Remove(invalidHousehold);
						}
					}

					FutureDescendantService.sPersistableData.InvalidDescendantHouseholdsInfo.Add(invalidHousehold);
				}

				this.CleanupdAvailableLotLists();
				// Destroys the households of every invalid record, including ones invalidated by
				// events before this load.
				this.RemoveInactiveDescendantHouseholds();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// There is a occult life time chance that a progenitor sim will have 
		/// child with the same occult type for all the DescendantHouseholdinfo
		/// </summary>
		/// <param name="descendantHouseholdInfo"></param>
		private void FixupOccults(FutureDescendantService.FutureDescendantHouseholdInfo descendantHouseholdInfo)
		{
			// Runs only for dirty records with a resolvable household, and clears the flag first,
			// so a failure partway is not retried unless an occult change marks the record dirty
			// again. Each progenitor with a full description and an occult adds its
			// SupernaturalData type, duplicates allowed. It is also sorted into the female or male
			// list for wing inheritance.
			if (descendantHouseholdInfo == null || descendantHouseholdInfo.mFutureDescendantHouseholdInfoDirty == false)
				return;

			if (descendantHouseholdInfo.DescendantHousehold == null)
				return;

			descendantHouseholdInfo.mFutureDescendantHouseholdInfoDirty = false;

			List<SimDescription> femaleProgenitors = new List<SimDescription>();
			List<SimDescription> maleProgenitors = new List<SimDescription>();
			List<OccultTypes> progenitorOccults = new List<OccultTypes>();

			foreach (UInt64 progenitorsimid in descendantHouseholdInfo.mProgenitorSimIds)
			{
				SimDescription simDesc = SimDescription.Find(progenitorsimid);
				if (simDesc == null || simDesc.OccultManager == null || !simDesc.OccultManager.HasAnyOccultType())
					continue;

				CASSupernaturalData occult = simDesc.SupernaturalData;

				if (occult != null)
				{
					progenitorOccults.Add(occult.OccultType);

					if (simDesc.IsFemale)
						femaleProgenitors.Add(simDesc);
					else
						maleProgenitors.Add(simDesc);
				}
			}

			// Chance to have an occult favors how many occult there are so 
			// 1 occult:  25% chance
			// 2 occult: 50 % chance
			// 3 occult: 75% chance
			// 4+ occult: 100 % chance

			// this is currently per household!
			float chanceToGainOccult = progenitorOccults.Count * 25f;

			// Each member rolls separately against the count times 25: two occult progenitors give
			// 50 percent, four or more give 100 percent, and none gives 0. A winning roll picks a
			// random collected type, and nothing happens when that type fails
			// DoesOccultTransferToOffspring.
			foreach (UInt64 childid in descendantHouseholdInfo.mHouseholdMembers)
			{
				SimDescription child = SimDescription.Find(childid);
				OccultTypes newOccult = OccultTypes.None;

				if(RandomUtil.RandomChance(chanceToGainOccult))
				{
					newOccult = RandomUtil.GetRandomObjectFromList(progenitorOccults);

					SimDescription femalePro = null;
					if (femaleProgenitors.Count > 0)
						femalePro = RandomUtil.GetRandomObjectFromList(femaleProgenitors);

					SimDescription malePro = null;
					if (maleProgenitors.Count > 0)
						malePro = RandomUtil.GetRandomObjectFromList(maleProgenitors);

					if (OccultManager.DoesOccultTransferToOffspring(newOccult))
					{
						// A fairy gets fresh fairy data, with wings inherited from a random female
						// and a random male progenitor, either of which may be null.
						if (newOccult == OccultTypes.Fairy)
						{
							child.RemoveSupernaturalData();
							child.AddSupernaturalData(OccultTypes.Fairy);

							CASFairyData fairyOccult = child.SupernaturalData as CASFairyData;

							if (fairyOccult != null)
							{
								Vector3 wingColor;
								WingTypes wingType;
								Genetics.InheritWings(child, femalePro, malePro, RandomGen.NewRandom(), 
									out wingColor, out wingType);

								fairyOccult.WingType = wingType;
								fairyOccult.WingColor = wingColor;
							}
						}
						if ( newOccult != OccultTypes.None)
						{
							// Alien DNA is zeroed before the occult type is added to the member.
							child.SetAlienDNAPercentage(0f);
							child.OccultManager.AddOccultType(newOccult, false, false, false);
						}
					}
				}			
			}
		}

		/// <summary>
		/// Makes three passes over the active household. ProcessSim creates records, and
		/// GenerateAncestorMap links each housemate to matching records. Each record is then
		/// rescored if it still has an ancestor at home, or queued as invalid. Exceptions are
		/// swallowed, so callers still get whatever was built.
		/// </summary>
		public void BuildDescendantHouseholdSpecs()
		{
			try
			{
				if (Household.ActiveHousehold != null)
				{
					List<SimDescription> housematesSimDesc = Household.ActiveHousehold.SimDescriptions;

					foreach (SimDescription simDesc in housematesSimDesc)
					{
						ProcessSim(simDesc);
					}

					foreach (SimDescription simDesc in housematesSimDesc)
					{
						GenerateAncestorMap(simDesc);
					}

					foreach (FutureDescendantService.FutureDescendantHouseholdInfo descendantHouseholdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
					{
						if (descendantHouseholdInfo.HasAncestorFromHousehold(Household.ActiveHousehold))
						{
							descendantHouseholdInfo.CalculateHouseholdScores();
						}
						else
						{
							sPersistableData.InvalidDescendantHouseholdsInfo.Add(descendantHouseholdInfo);
						}
					}

					// Cleanup remove all invalid household
					for (int i = 0; i < sPersistableData.InvalidDescendantHouseholdsInfo.Count; ++i)
					{
						FutureDescendantService.FutureDescendantHouseholdInfo householdInfo = sPersistableData.InvalidDescendantHouseholdsInfo[i];
						// Removal happens after the foreach because removing inside it would break
						// enumeration. The invalid list itself is emptied only by
						// RemoveInactiveDescendantHouseholds.
						sPersistableData.ActiveDescendantHouseholdsInfo.Remove(householdInfo);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Read-only view of one ancestor's descendants for the almanac UI; worth and size are
		/// strings already localized by the service.
		/// </summary>
		protected class DescendantHouseholdUiData : IDescendantHouseholdUiData
		{
			public ulong mAncestorSimId;
			public string mHouseholdName;
			public string mHouseholdWorth;
			public string mHouseholdSize;

			public List<IMiniSimDescription> mHouseholdMembers;

			public ObjectGuid mHouseholdObjectId;

			#region Constructor

			public DescendantHouseholdUiData()
			{
				mHouseholdMembers = new List<IMiniSimDescription>();
			}

			public DescendantHouseholdUiData(ulong ancestorSimId, string householdName, string householdWorth, 
				string householdSize, List<IMiniSimDescription> householdMembers, ObjectGuid householdObjectId)
			{
				mAncestorSimId = ancestorSimId;
				mHouseholdName = householdName;
				mHouseholdWorth = householdWorth;
				mHouseholdSize = householdSize;

				mHouseholdMembers = householdMembers;
				mHouseholdObjectId = householdObjectId;
			}

			#endregion

			#region Methods

			#region IDescendantHouseholdUiData

			/// <summary>
			/// Looks the ancestor up on each call instead of storing the description.
			/// </summary>
			public IMiniSimDescription GetAncestorSim()
			{
				IMiniSimDescription desc = SimDescription.GetIMiniSimDescription(mAncestorSimId);

				return desc;
			}

			public string GetHouseholdName()
			{
				return mHouseholdName;
			}

			public string GetHouseholdWorth()
			{
				return mHouseholdWorth;
			}

			public string GetHouseholdSize()
			{
				return mHouseholdSize;
			}

			public List<IMiniSimDescription> GetHouseholdMembers()
			{
				return mHouseholdMembers;
			}

			public ObjectGuid GetHouseholdLotObjectGuid()
			{
				return mHouseholdObjectId;
			}

			#endregion

			#endregion
		}

		/// <summary>
		/// This return a Display data structure with all descendant households
		/// that has been discovered within the game world.
		/// </summary>
		/// <returns></returns>
		public List<IDescendantHouseholdUiData> GetTimeAlmanacDescendantHouseholdData()
		{
			// Rebuilds records first, then emits one entry per ancestor map key. Members are
			// merged without duplicates, and worth and size are integer averages across that key's
			// records. Worth 100000 and 50001 average to 75000 (HouseholdWealth3), and sizes 3 and
			// 4 average to 3. A key with no records still yields an entry with size 0 and the
			// lowest wealth string.
			BuildDescendantHouseholdSpecs();
			List<IDescendantHouseholdUiData> outList = new List<IDescendantHouseholdUiData>();

			foreach (UInt64 ancestorSimId in sPersistableData.DescendantHouseholdsMap.Keys)
			{
				DescendantHouseholdUiData newData = new DescendantHouseholdUiData();

				newData.mAncestorSimId = ancestorSimId;

				int totalSize = 0;
				int totalWorth = 0;

				foreach (FutureDescendantHouseholdInfo info in sPersistableData.DescendantHouseholdsMap[ancestorSimId])
				{
					foreach ( UInt64 descendantSimId in info.mHouseholdMembers)
					{
						IMiniSimDescription desc = SimDescription.GetIMiniSimDescription(descendantSimId);
						if (desc != null && !newData.mHouseholdMembers.Contains(desc))
						{
							newData.mHouseholdMembers.Add(desc);
						}
					}

					totalWorth += info.mCurrentHouseholdWealthScore;
					totalSize += info.mCurrentDesiredHouseholdSize;
				}

				totalWorth = totalWorth / Math.Max(1, sPersistableData.DescendantHouseholdsMap[ancestorSimId].Count);
				totalSize = totalSize / Math.Max(1, sPersistableData.DescendantHouseholdsMap[ancestorSimId].Count);

				newData.mHouseholdWorth = GetWealthTypeString(totalWorth);
				newData.mHouseholdSize = GetHouseholdSizeString(totalSize);

				if (newData != null)
					outList.Add(newData);
			}

			return outList;
		}

		/// <summary>
		/// Returns the wealth string of the first record under the actor's key that lists the
		/// target as a member, or an empty string.
		/// </summary>
		public String GetDescendantHouseholdWealthStringFromAncestor( ulong actorSimID, ulong targetSimID )
		{
			if (sPersistableData.DescendantHouseholdsMap.ContainsKey(actorSimID))
			{
				foreach (FutureDescendantHouseholdInfo info in sPersistableData.DescendantHouseholdsMap[actorSimID])
				{
					if (info.IsSimAFamilyMember(targetSimID))
						return GetWealthTypeString(info.mCurrentHouseholdWealthScore);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Same search as the wealth lookup, returning the desired-size string instead.
		/// </summary>
		public String GetDescendantHouseholdSizeStringFromAncestor(ulong actorSimID, ulong targetSimID)
		{
			if (sPersistableData.DescendantHouseholdsMap.ContainsKey(actorSimID))
			{
				foreach (FutureDescendantHouseholdInfo info in sPersistableData.DescendantHouseholdsMap[actorSimID])
				{
					if (info.IsSimAFamilyMember(targetSimID))
						return GetHouseholdSizeString(info.mCurrentDesiredHouseholdSize);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// This provides all descendant households lived at from 
		/// the progenitor on a successful fade.
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public List<Household> getDescendantHouseHolds(SimDescription self)
		{
			// Households resolve only in the future world; elsewhere the list comes back empty
			// because DescendantHousehold is null.
			List<Household> outList = new List<Household>();

			if (sPersistableData != null)
			{
				foreach (FutureDescendantHouseholdInfo infoItem in sPersistableData.ActiveDescendantHouseholdsInfo)
				{
					if (infoItem.IsSimAnAncestor(self.SimDescriptionId) && infoItem.DescendantHousehold != null)
						outList.Add(infoItem.DescendantHousehold);
				}
			}

			return outList;
		}

		/// <summary>
		/// Finds if a potential Ancestor is the ancestor of the provided self.
		/// </summary>
		/// <param name="potentialAncestor">The potential ancestor.</param>
		/// <param name="self">The sim that we're comparing it to.</param>
		/// <returns>true if it is the parent, false otherwise.</returns>
		public static bool IsAncestorOf(SimDescription potentialAncestor, SimDescription self)
		{
			// Membership is read from the stored member ids, not from the current household, and
			// only active records are searched.
			if (sPersistableData != null)
			{
				foreach (FutureDescendantHouseholdInfo infoItem in sPersistableData.ActiveDescendantHouseholdsInfo)
				{
					if (infoItem.mHouseholdMembers.Contains(self.SimDescriptionId)
						&& infoItem.IsSimAnAncestor(potentialAncestor.SimDescriptionId))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds if a potential Ancestor is the ancestor of the provided sim's household
		/// No guarantee that the sim is currently within the houseHold
		/// </summary>
		/// <param name="potentialAncestor">SimDescription of potential ancestor</param>
		/// <param name="houseHold">potential descendanthousehold</param>
		/// <returns>True is provided ancestor inherit membership</returns>
		public static bool IsAncestorOfHousehold(SimDescription potentialAncestor, Household houseHold)
		{
			// The first active record with this household id decides; a household with no record
			// gives false.
			if (sPersistableData != null)
			{
				foreach (FutureDescendantHouseholdInfo infoItem in sPersistableData.ActiveDescendantHouseholdsInfo)
				{
					if (infoItem.mHouseholdId == houseHold.HouseholdId)
						return infoItem.IsSimAnAncestor(potentialAncestor.SimDescriptionId);
				}
			}

			return false;
		}

		/// <summary>
		/// Finds if a potential descendant is the descendant of the provided self.
		/// </summary>
		/// <param name="potentialDescendant">The potential ancestor.</param>
		/// <param name="self">The sim that we're comparing it to.</param>
		/// <returns>true if it is the parent, false otherwise.</returns>
		public static bool IsDescendantOf(SimDescription potentialDescendant, SimDescription self)
		{
			// Swaps the arguments of IsAncestorOf.
			return IsAncestorOf(self, potentialDescendant);
		}

		/// <summary>
		/// Checks to see if a Household is a future decendant household previously generated
		/// </summary>
		public static bool IsDescendantHousehold(ulong householdId)
		{
			// False outside the future world even when records exist.
			if (sPersistableData != null && GameUtils.IsFutureWorld())
			{
				foreach (FutureDescendantHouseholdInfo infoItem in sPersistableData.ActiveDescendantHouseholdsInfo)
				{
					if (infoItem.mHouseholdId == householdId) return true;
				}
			}

			return false;
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Walks both active and invalid records, skipping null entries.
		/// </summary>
		private void PostWorldLoadFixupOfHouseholds()
		{
			for (int i = 0; i < FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo.Count; ++i)
			{
				FutureDescendantService.FutureDescendantHouseholdInfo householdInfo = FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo[i];

				if (householdInfo != null)
				{
					householdInfo.PostWorldLoadFixUp();
				}
			}

			for (int i = 0; i < FutureDescendantService.sPersistableData.InvalidDescendantHouseholdsInfo.Count; ++i)
			{
				FutureDescendantService.FutureDescendantHouseholdInfo householdInfo = FutureDescendantService.sPersistableData.InvalidDescendantHouseholdsInfo[i];

				if (householdInfo != null)
				{
					householdInfo.PostWorldLoadFixUp();
				}
			}
		}
        
        /// <summary>
        /// Walks down the genealogy so only the youngest generation in the active household seeds a
        /// record. Children are processed first, and a sim gets no record of its own when any child
        /// returned true. Sims outside the active household, NPC roommates, robots and sims without
        /// genealogy return false, so a parent whose children all live elsewhere counts as
        /// childless. A sim already listed as progenitor or ancestor of an active record returns
        /// true without a new record.
        /// </summary>
        private bool ProcessSim(SimDescription simDesc)
        {
            try
            {
                if (sPersistableData == null)
                {
                    return false;
                }

                if (simDesc == null)
                {
                    return false;
                }

                //Process all the sims within the player households.
                if (!Household.ActiveHousehold.SimDescriptions.Contains(simDesc))
                {
                    return false;
                }

				if (Household.RoommateManager != null && Household.RoommateManager.IsNPCRoommate(simDesc))
				{
					return false;
				}

                // -- Robot is not a descendant. He was already invalidated for --
                // -- children even though he might not be physically aging --
                if (simDesc.IsRobot)
                {
                    return false;
                }
				 
                List<Genealogy> children;
				
                //Do a recursive call over all the sib
                if (simDesc.Genealogy != null)
                {
                    children = simDesc.Genealogy.Children;
                    bool success = false;
                    if (children != null && children.Count > 0)
                    {
                        // Ordering doesn't matter
                        foreach (Genealogy child in children)
                        {
                            success |= ProcessSim(child.SimDescription);
                        }
                    }

                    if (success)
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }

                foreach (FutureDescendantHouseholdInfo householdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
                {
                    if (householdInfo.IsSimAProgenitor(simDesc.SimDescriptionId) ||
                       householdInfo.IsSimAnAncestor(simDesc.SimDescriptionId))
                    {
                        return true;
                    }
                }

                // Take a grandparent G in the household with a childless child P. ProcessSim(G)
                // recurses into P, P gets a record holding P and P's spouse, and G gets none. When
                // the housemate loop later reaches P, the progenitor check prevents a duplicate.
                FutureDescendantHouseholdInfo newInfo = new FutureDescendantHouseholdInfo();
                newInfo.AddProgenitorSim(simDesc.SimDescriptionId);

                // add spouse as a progenitor if present
                if (simDesc.Genealogy.Spouse != null)
                {
                    newInfo.AddProgenitorSim(simDesc.Genealogy.Spouse.SimDescription.SimDescriptionId);
                }

				sPersistableData.ActiveDescendantHouseholdsInfo.Add(newInfo);
                return true;
            }
            catch (Exception)
            {
                // An error with one ancestor should not abort the whole calculation.
                return false;
            }
        }

        /// <summary>
        /// Creates a key for the sim even if no record matches. A record joins the sim's list, and
        /// the sim joins that record's ancestors, when a progenitor is the sim itself or the
        /// progenitor's genealogy reports IsAncestor against the sim's. Progenitors without a
        /// Genealogy are skipped, and Contains keeps the link from being added twice.
        /// </summary>
        private void GenerateAncestorMap(SimDescription otherSimDesc)
        {
            UInt64 otherSimDescriptionId = otherSimDesc.SimDescriptionId;
            List<FutureDescendantHouseholdInfo> otherSimDescDescendantHouseholds;

            if (!sPersistableData.DescendantHouseholdsMap.ContainsKey(otherSimDescriptionId))
            {
                otherSimDescDescendantHouseholds = new List<FutureDescendantHouseholdInfo>();
                sPersistableData.DescendantHouseholdsMap.Add(otherSimDesc.SimDescriptionId, otherSimDescDescendantHouseholds);
            }
            
            foreach (FutureDescendantHouseholdInfo householdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
            {
                for (int i = 0; i < householdInfo.mProgenitorSimIds.Count; ++i)
                {
                    UInt64 progenitorSimId = householdInfo.mProgenitorSimIds[i];
                    IMiniSimDescription progenitorIMSD = SimDescription.GetIMiniSimDescription(progenitorSimId);

                    if (progenitorIMSD != null)
                    {
                        Genealogy progenitorGenealogy = progenitorIMSD.CASGenealogy as Genealogy;

                        if (progenitorGenealogy != null)
                        {
                            if (progenitorGenealogy.IsAncestor(otherSimDesc.Genealogy) ||
                                progenitorSimId == otherSimDescriptionId)
                            {
                                if (!sPersistableData.DescendantHouseholdsMap[otherSimDescriptionId].Contains(householdInfo))
                                {
                                    sPersistableData.DescendantHouseholdsMap[otherSimDescriptionId].Add(householdInfo);
                                    householdInfo.AddAncestorSim(otherSimDescriptionId);
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Acts only for ancestors with a live sim and when the household's first member is
		/// instantiated. That member's home lot gets the tag, removed first so it is not added
		/// twice. Outside the future world the household is null and nothing happens.
		/// </summary>
		private void UpdateHouseholdMapTags(List<ulong> ancestorIDs, Household descendantHousehold)
		{
			foreach (UInt64 ancestorid in ancestorIDs)
			{
				SimDescription ancestorSD = SimDescription.Find(ancestorid);

				if (ancestorSD != null && ancestorSD.CreatedSim != null && 
					descendantHousehold != null && 
					descendantHousehold.SimDescriptions.Count > 0 &&
					descendantHousehold.SimDescriptions[0].CreatedSim != null)
				{
					MapTagManager tagManager = ancestorSD.CreatedSim.MapTagManager;

					if (tagManager != null)
					{
						// Note that if the tag no longer exists, it does no harm
						tagManager.RemoveTag(descendantHousehold.SimDescriptions[0].CreatedSim.LotHome);

						tagManager.AddTag(descendantHousehold.SimDescriptions[0].CreatedSim.LotHome);
					}
				}
			}
		}

		/// <summary>
		/// Clears every future-descendant tag on that sim's map, not just the tags for one
		/// household.
		/// </summary>
		private void RemoveDescendantMapTags(UInt64 simId)
		{
			SimDescription ancestorSD = SimDescription.Find(simId);

			if (ancestorSD != null && ancestorSD.CreatedSim != null)
			{
				MapTagManager tagManager = ancestorSD.CreatedSim.MapTagManager;

				if (tagManager != null)
				{
					tagManager.RemoveMapTagsOfType(MapTagType.FutureDescendants);
				}
			}
		}

        /// <summary>
        /// Instantiates Descendants and populates over the wealth/size difference.
        /// </summary>
        /// <returns></returns>
        private bool ProcessDescendantHouseholds()
        {
            // Missing households are instantiated. Existing ones lose members through
            // RemoveDescendant or gain them through CreateAndAddDescendant until the count matches
            // the desired size. Progenitors whose name changed pass their last name to every
            // member, and the dirty-name list is cleared once after all records.
            for (int i = 0; i < FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo.Count; ++i)
            {
                FutureDescendantService.FutureDescendantHouseholdInfo householdInfo = FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo[i];

                // If there is no household instantialized, then instantiate it and
                // populate the family to the desiered size. 
                Household descendantHousehold = householdInfo.DescendantHousehold;
                if (descendantHousehold == null)
                {
                    householdInfo.Instantiate();
                }
                else
                {
                    // remove members if there are too many. 
                    while (descendantHousehold.NumMembers > householdInfo.mCurrentDesiredHouseholdSize)
                    {
                        householdInfo.RemoveDescendant();
                    }

                    // add members if there are too little
                    while (descendantHousehold.NumMembers < householdInfo.mCurrentDesiredHouseholdSize)
                    {
                        householdInfo.CreateAndAddDescendant();
                    }
				}

				// Rename the family members, if any progenitors of this transitional family have had their name's change.
				foreach (UInt64 dirtySimId in Household.mDirtyNameSimIds)
				{
					if (householdInfo.IsSimAProgenitor(dirtySimId))
					{
						SimDescription progenitor = SimDescription.Find(dirtySimId);

						foreach (SimDescription child in householdInfo.DescendantHousehold.SimDescriptions)
						{
							child.LastName = progenitor.LastName;
						}
					}
				}
            } 
			Household.ClearDirtyNameSimIDs();
            return false;
        }

		#region Invalidation Methods

		/// <summary>
		/// when a progenitor or person in the same household gets deleted/married, the household is no longer
		/// of interest, since it is no longer valid.
		/// </summary>
		/// <param name="SimDesc"></param>
        private bool InvalidateHouseholdsForSimDesc(SimDescription SimDesc)
		{
			return InvalidateHouseholdsForSimDesc(SimDesc.SimDescriptionId);
		}

		/// <summary>
		/// Collects the records the sim seeded, strips the hidden trait in the future world, and
		/// clears that sim's map tags. Each record then moves from active to invalid and out of
		/// every ancestor list. The households themselves survive until
		/// RemoveInactiveDescendantHouseholds, and the return value tells callers whether to
		/// notify.
		/// </summary>
		private bool InvalidateHouseholdsForSimDesc(UInt64 simDescriptionId)
        {
			bool householdInvalidated = false;

			// A list of households that need to be invalidated, becuase a new household will
			// be created and its useless to leave these ones in dead reference land.
			List<FutureDescendantHouseholdInfo> householdsToInvalidate = new List<FutureDescendantHouseholdInfo>();

            //Invalidate the available households
            foreach (FutureDescendantHouseholdInfo householdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
            {
                if (householdInfo.IsSimAProgenitor(simDescriptionId) && !householdsToInvalidate.Contains(householdInfo))
                {
					householdsToInvalidate.Add(householdInfo);

					if (GameUtils.IsFutureWorld())
					{
						foreach (SimDescription simDesc in householdInfo.DescendantHousehold.SimDescriptions)
						{
							simDesc.TraitManager.RemoveElement(TraitNames.DescendantHiddenTrait);
						}
					}

					this.RemoveDescendantMapTags(simDescriptionId);

					householdInvalidated = true;
                }
            }

			// Move all the invalid households to the right list and clean things up
			foreach (FutureDescendantService.FutureDescendantHouseholdInfo invalidHousehold in householdsToInvalidate)
			{
				sPersistableData.ActiveDescendantHouseholdsInfo.Remove(invalidHousehold);

				// this should clear in in the ancestor map
				foreach (List<FutureDescendantHouseholdInfo> infoList in sPersistableData.DescendantHouseholdsMap.Values)
				{
					if (infoList.Contains(invalidHousehold))
					{
						infoList.Remove(invalidHousehold);
					}
				}

				sPersistableData.InvalidDescendantHouseholdsInfo.Add(invalidHousehold);

				//Update the map for all the people that this person shared a household with
				UpdateHouseholdMapTags(invalidHousehold.mAncestorsSimIds, invalidHousehold.DescendantHousehold);
			}
            
			return householdInvalidated;
        }
        
        private void CleanSimDescDescendantHouseholdInfo(SimDescription simDesc)
        {
            CleanSimDescDescendantHouseholdInfo(simDesc.SimDescriptionId);
        }

        /// <summary>
        /// Removes the id only from active records' member lists; invalid records keep it.
        /// </summary>
        private void CleanSimDescDescendantHouseholdInfo(UInt64 simDescriptionId)
        {
            //Remove the person ID
            foreach (FutureDescendantHouseholdInfo householdInfo in sPersistableData.ActiveDescendantHouseholdsInfo)
            {
                if (householdInfo.IsSimAFamilyMember(simDescriptionId))
                {
                    householdInfo.mHouseholdMembers.Remove(simDescriptionId);
                }
            }
        }
		#endregion

		#region Purging Methods

		private void PurgeSimDescFromDescendantMap(SimDescription simDesc)
		{
			PurgeSimDescFromDescendantMap(simDesc.SimDescriptionId);
		}

		/// <summary>
		/// Drops only the map key; the records under it remain in the active or invalid lists.
		/// </summary>
		private void PurgeSimDescFromDescendantMap(UInt64 simDescId)
		{
			if (sPersistableData.DescendantHouseholdsMap.ContainsKey(simDescId))
			{
				sPersistableData.DescendantHouseholdsMap.Remove(simDescId);
			}
		}

		/// <summary>
		/// For each invalid record, clears the map tags of its ancestors if the record is still
		/// linked in any list, and unlinks it. It then kills all its members and detaches the
		/// record. The list is emptied afterwards, so those records leave persisted data.
		/// </summary>
		private void RemoveInactiveDescendantHouseholds()
		{
			for (int i = 0; i < sPersistableData.InvalidDescendantHouseholdsInfo.Count; ++i)
			{
				FutureDescendantHouseholdInfo invalidHouseholdInfo = sPersistableData.InvalidDescendantHouseholdsInfo[i];

				//Remove it from the map now...
				foreach (List<FutureDescendantHouseholdInfo> descHouseholdList in sPersistableData.DescendantHouseholdsMap.Values)
				{
					if (descHouseholdList.Contains(invalidHouseholdInfo))
					{
						foreach (UInt64 ancestorid in invalidHouseholdInfo.mAncestorsSimIds)
						{
							this.RemoveDescendantMapTags(ancestorid);
						}

						descHouseholdList.Remove(invalidHouseholdInfo);
					}
				}

				// The ref parameter is set to null inside, which only clears this loop's local;
				// the list entry goes away with the Clear below.
				RemoveDescendantHousehold(ref invalidHouseholdInfo);
			}

			sPersistableData.InvalidDescendantHouseholdsInfo.Clear();
		}
		#endregion

		#region Household Killing

		private void BlinkHouseholdMembersOutOfExistence(FutureDescendantHouseholdInfo descendantHouseholdinfo)
		{
			Household descendantHousehold = descendantHouseholdinfo.DescendantHousehold;
			if (descendantHousehold != null)
			{
				//All members of the household need to be destroyed as well.
				List<SimDescription> memberList = new List<SimDescription>(descendantHousehold.SimDescriptions);

				foreach (SimDescription sd in memberList)
				{
					if (sd.CreatedSim != null)
					{
						sd.CreatedSim.InteractionQueue.CancelAllInteractions();
						sd.CreatedSim.InteractionQueue.AddNext(BuffDoIEvenExist.DeathFromTravelSickness.Singleton.CreateInstance(sd.CreatedSim, sd.CreatedSim, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false));
					}
					else
					{
						descendantHouseholdinfo.KillDescendant(sd);
					}
				}
			}
		}

		/// <summary>
		/// Iterates over a copy because KillDescendant removes each sim from the household while
		/// the loop runs.
		/// </summary>
		private void RemoveDescendantHousehold(ref FutureDescendantHouseholdInfo descendantHouseholdinfo)
		{
			Household descendantHousehold = descendantHouseholdinfo.DescendantHousehold;
			if (descendantHousehold != null)
			{
				//All members of the household need to be destroyed as well.
				List<SimDescription> memberList = new List<SimDescription>(descendantHousehold.SimDescriptions);

				foreach (SimDescription sd in memberList)
				{
					descendantHouseholdinfo.KillDescendant(sd);
				}
			}

			descendantHouseholdinfo.CleanUp();
			descendantHouseholdinfo = null;
		}

		#endregion

		private void ShowDescendantsChangedTns(UInt64 ancestorSimId, string localizeKey)
        {
            ShowDescendantsChangedTns(ancestorSimId, localizeKey, false);
        }

		private void ShowDescendantsChangedTns(IMiniSimDescription ancestorSim, string localizeKey)
		{
			ShowDescendantsChangedTns(ancestorSim, localizeKey, false);
		}

		/// <summary>
		/// Looks the sim up only as a full description, so an id known only as a mini description
		/// shows nothing.
		/// </summary>
		private void ShowDescendantsChangedTns(UInt64 ancestorSimId, string localizeKey, bool skipDescendantTest)
		{
			IMiniSimDescription sim = SimDescription.Find(ancestorSimId);
			ShowDescendantsChangedTns(sim, localizeKey, skipDescendantTest);
		}

		/// <summary>
		/// Shows nothing in the future world or when the ancestor has no live sim. With
		/// skipDescendantTest, one notice names the ancestor. Otherwise each member of the
		/// ancestor's household listed as an ancestor of any record under the ancestor's key gets
		/// one notice naming them. Each notice is paired with a kDescendantsChanged event.
		/// </summary>
		private void ShowDescendantsChangedTns(IMiniSimDescription ancestorSim, string localizeKey, bool skipDescendantTest)
        {
            if (!GameUtils.IsFutureWorld() && ancestorSim != null)
            {
                Sim ancestor = SimDescription.GetCreatedSim(ancestorSim.SimDescriptionId);

                if (ancestor != null)
                {
                    if (skipDescendantTest)
                    {
                        StyledNotification.Format format = new StyledNotification.Format(LocalizeString(localizeKey, ancestor.SimDescription.FullName),
                                    ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid,
                                    StyledNotification.NotificationStyle.kGameMessagePositive);

                        StyledNotification.Show(format);
                        EventTracker.SendEvent(EventTypeId.kDescendantsChanged, ancestor.SimDescription.CreatedSim);
                    }
                    else
                    {
                        foreach (SimDescription const_simDesc in ancestor.Household.SimDescriptions)
                        {
                            if (sPersistableData.DescendantHouseholdsMap.ContainsKey(ancestorSim.SimDescriptionId))
                            {
                                foreach (FutureDescendantHouseholdInfo householdInfo in sPersistableData.DescendantHouseholdsMap[ancestorSim.SimDescriptionId])
                                {
                                    if (householdInfo.IsSimAnAncestor(const_simDesc.SimDescriptionId))
                                    {
                                        StyledNotification.Format format = new StyledNotification.Format(LocalizeString(localizeKey, const_simDesc.FullName),
                                        ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid,
                                        StyledNotification.NotificationStyle.kGameMessagePositive);

                                        StyledNotification.Show(format);
                                        EventTracker.SendEvent(EventTypeId.kDescendantsChanged, const_simDesc.CreatedSim);

                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
		#endregion

		#region Home Lot Selection

		/// <summary>
		/// Candidates are residential lots with a valid id that are not empty, not held by a
		/// descendant household and have no residential subtype. Lots with ordinary residents stay
		/// in, and UpdateHouseholdHomeLot moves those residents out. Cost is refreshed before
		/// bucketing.
		/// </summary>
		private void BuildAvailableLotLists()
		{
			mAvailableUltraPoorLots = new List<Lot>();
			mAvailablePoorLots = new List<Lot>();
			mAvailableMiddleLots = new List<Lot>();
			mAvailableRichLots = new List<Lot>();

			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.LotType == LotType.Residential && lot.LotId != ulong.MaxValue)
				{
					bool isUnavailable = World.LotIsEmpty(lot.LotId)
						|| (lot.Household != null && lot.Household.IsFutureDescendantHousehold)
						|| lot.ResidentialLotSubType != ResidentialLotSubType.kResidentialUndefined;

					if (!isUnavailable)
					{
						lot.UpdateCachedCost();
						int lotCost = lot.Cost;

						if (lotCost < kHouseholdWorthUiThresholds[kHouseholdWorthUiIndices[1]])
						{
							mAvailableUltraPoorLots.Add(lot);
						}
						else if (lotCost >= kHouseholdWorthUiThresholds[kHouseholdWorthUiIndices[1]] && lotCost < kHouseholdWorthUiThresholds[kHouseholdWorthUiIndices[2]])
						{
							mAvailablePoorLots.Add(lot);
						}
						else if (lotCost >= kHouseholdWorthUiThresholds[kHouseholdWorthUiIndices[2]] && lotCost < kHouseholdWorthUiThresholds[kHouseholdWorthUiIndices[3]])
						{
							mAvailableMiddleLots.Add(lot);
						}
						else
						{
							mAvailableRichLots.Add(lot);
						}
					}
				}
			}
		}

		/// <summary>
		/// Nulling the lists ends their use until the next BuildAvailableLotLists.
		/// </summary>
		private void CleanupdAvailableLotLists()
		{
			if (mAvailableUltraPoorLots != null)
			{
				mAvailableUltraPoorLots.Clear();
				mAvailableUltraPoorLots = null;
			}

			if (mAvailablePoorLots != null)
			{
				mAvailablePoorLots.Clear();
				mAvailablePoorLots = null;
			}

			if (mAvailableMiddleLots != null)
			{
				mAvailableMiddleLots.Clear();
				mAvailableMiddleLots = null;
			}

			if (mAvailableRichLots != null)
			{
				mAvailableRichLots.Clear();
				mAvailableRichLots = null;
			}
		}

		/// <summary>
		/// Steps down in wealth until a lot is available, then back up again.
		/// Returns eNone if no lot is available at all.
		/// </summary>
		private WealthTypes FindNextAvailableLotWealth(WealthTypes wealthType)
		{
			// Starting at rich with rich and middle empty but poor stocked gives poor. Starting at
			// poor with poor, ultra poor and middle empty steps down to ultra poor, back up
			// through poor and middle, and ends at rich if rich has lots.
			if (wealthType == WealthTypes.eRich && mAvailableRichLots.Count == 0)
				wealthType = WealthTypes.eMiddle;

			if (wealthType == WealthTypes.eMiddle && mAvailableMiddleLots.Count == 0)
				wealthType = WealthTypes.ePoor;

			if (wealthType == WealthTypes.ePoor && mAvailablePoorLots.Count == 0)
				wealthType = WealthTypes.eUltraPoor;

			if (wealthType == WealthTypes.eUltraPoor && mAvailableUltraPoorLots.Count == 0)
				wealthType = WealthTypes.ePoor;

			if (wealthType == WealthTypes.ePoor && mAvailablePoorLots.Count == 0)
				wealthType = WealthTypes.eMiddle;

			if (wealthType == WealthTypes.eMiddle && mAvailableMiddleLots.Count == 0)
				wealthType = WealthTypes.eRich;

			if (wealthType == WealthTypes.eRich && mAvailableRichLots.Count == 0)
				wealthType = WealthTypes.eNone;

			return wealthType;
		}

		/// <summary>
		/// Chooses a bracket from the current wealth score, falling back through
		/// FindNextAvailableLotWealth, and takes a random lot out of that list so no two records
		/// share it. Returns false when no lot exists or the household does not resolve.
		/// </summary>
		private bool UpdateHouseholdHomeLot(ref FutureDescendantHouseholdInfo household)
		{
			Lot newHomeLot = null;

			WealthTypes wealthType = CalculateWealthType(household.mCurrentHouseholdWealthScore);
			wealthType = FindNextAvailableLotWealth(wealthType);

			if (wealthType == WealthTypes.eNone)
				return false;

			switch (wealthType)
			{
				case WealthTypes.eRich:
					newHomeLot = mAvailableRichLots[RandomUtil.GetInt(mAvailableRichLots.Count - 1)];
					mAvailableRichLots.Remove(newHomeLot);
					break;
				case WealthTypes.eMiddle:
					newHomeLot = mAvailableMiddleLots[RandomUtil.GetInt(mAvailableMiddleLots.Count - 1)];
					mAvailableMiddleLots.Remove(newHomeLot);
					break;
				case WealthTypes.ePoor:
					newHomeLot = mAvailablePoorLots[RandomUtil.GetInt(mAvailablePoorLots.Count - 1)];
					mAvailablePoorLots.Remove(newHomeLot);
					break;
				case WealthTypes.eUltraPoor:
					newHomeLot = mAvailableUltraPoorLots[RandomUtil.GetInt(mAvailableUltraPoorLots.Count - 1)];
					mAvailableUltraPoorLots.Remove(newHomeLot);
					break;
			}

			// Move out the current residents and send them to a community lot
			if (newHomeLot.Household != null)
			{
				// The sim list is read before MoveOut, while the lot still holds that household.
				List<Sim> displacedSims = newHomeLot.Household.Sims;
				newHomeLot.Household.MoveOut();

				// Displaced sims are each sent to a random plaza, park or hangout lot; a sim is
				// left alone when no destination comes back.
				CommercialLotSubType[] destinationTypes = new CommercialLotSubType[] { CommercialLotSubType.kEP11_Plaza, CommercialLotSubType.kEP11_Park, CommercialLotSubType.kEP11_Hangout };
				List<Lot> destinationLots = LotManager.GetCommercialLots(new List<CommercialLotSubType>(destinationTypes));

				foreach (Sim displacedSim in displacedSims)
				{
					Lot destination = RandomUtil.GetRandomObjectFromList<Lot>(destinationLots);
					if (destination != null)
					{
						displacedSim.InteractionQueue.CancelAllInteractions();
						InteractionInstance visit = VisitCommunityLot.Singleton.CreateInstance(destination, displacedSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
						displacedSim.InteractionQueue.AddAfterCheckingForDuplicates(visit);
					}
				}
			}

			Household descendantHousehold = household.DescendantHousehold;
			if (descendantHousehold != null)
			{
				// Each member is sent home, and its mini description records the new lot id.
				newHomeLot.MoveIn(descendantHousehold);

				foreach (SimDescription simDesc in descendantHousehold.AllSimDescriptions)
				{
					simDesc.SendSimHome();

					MiniSimDescription miniSimDesc = simDesc.GetMiniSimDescription();
					if (miniSimDesc != null)
					{
						miniSimDesc.LotHomeId = newHomeLot.LotId;
					}
				}

				return true;
			}

			return false;
		}

		#endregion

		#region Debug Interactions

		/// <summary>
		/// Debug interaction that queues a high-priority go-home for every instantiated member of
		/// the actor's descendant households.
		/// </summary>
		public sealed class Debug_BringDescendantsHome : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				List<Household> descendantHouseholds = FutureDescendantService.GetInstance().getDescendantHouseHolds(Actor.SimDescription);

				foreach (Household descendantHousehold in descendantHouseholds)
				{
					foreach (Sim descendant in descendantHousehold.AllActors)
					{
						InteractionInstance goHome = GoHome.Singleton.CreateInstance(descendant.LotHome, descendant, new InteractionPriority(InteractionPriorityLevel.High), true, true);
						descendant.InteractionQueue.AddNext(goHome);
					}
				}

				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, Debug_BringDescendantsHome>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair interaction)
				{
					return "Debug: Bring Descendants Home";
				}

				/// <summary>
				/// Offered only while the service exists and at least one active record is stored.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					FutureDescendantService service = FutureDescendantService.GetInstance();
					if (service != null && FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo != null && FutureDescendantService.sPersistableData.ActiveDescendantHouseholdsInfo.Count > 0)
					{
						return true;
					}

					return false;
				}
			}
		}

		#endregion
    }
}
