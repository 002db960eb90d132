/*
 * Adds wedding-gift mail on top of the same partner STC bump and alarm cleanup used by the romance
 * buff. With EP4 installed, each buff gets a BuffInstanceJustMarried that tracks a target Sim ID,
 * the IDs of Sims who have already given gifts, and whether it owns the gift alarm.
 * CreateGiftAlarm marks the instance as owner and schedules a daily alarm. Each time the alarm
 * fires while the household is on vacation, it adds one to an owed-gift count in GameStates.
 * Otherwise it picks the highest-liking eligible friends of the couple and mails them a
 * WeddingGift. Saving and loading keep the target, the owner flag and, for owners only, the gifter
 * list, and a travel re-addition rebuilds the alarm only for the owner.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.Metadata;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffJustMarried : global::Sims3.Gameplay.ActorSystems.Buff
	{
		public class BuffInstanceJustMarried : global::Sims3.Gameplay.ActorSystems.BuffInstance
		{
			/// <summary>
			/// Property-stream keys that tag each saved field; ImportContentSpecial must read with
			/// exactly the keys ExportContent writes.
			/// </summary>
			private const uint kExportGuidTargetSimID = 185913680u;
			private const uint kExportGuidSimIDs = 185914203u;
			private const uint kExportGuidIsAlarmOwner = 185915670u;

			/// <summary>
			/// SimDescriptionId of the Sim passed to SetTargetSim, used to look up the gift
			/// recipient and to key the owed-gift count.
			/// </summary>
			private ulong mTargetSimID;
			/// <summary>
			/// Created lazily. Every Sim chosen as a gifter is appended, so nobody is picked twice,
			/// and the list is saved only when this instance owns the alarm.
			/// </summary>
			private List<ulong> mSimsWhoHaveGivenGifts;
			/// <summary>
			/// Set only by CreateGiftAlarm; it gates saving the gifter list and recreating the
			/// alarm after travel.
			/// </summary>
			private bool mIsAlarmOwner;

			/// <summary>
			/// kInvalidHandle means no gift alarm is scheduled for this instance.
			/// </summary>
			public AlarmHandle SendGiftsAlarmHandle = AlarmHandle.kInvalidHandle;

			public BuffInstanceJustMarried()
			{
			}

			public BuffInstanceJustMarried(global::Sims3.Gameplay.ActorSystems.Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			/// <summary>
			/// Only the base fields are copied, so the clone starts with no target ID, gifter list,
			/// owner flag or alarm.
			/// </summary>
			public override global::Sims3.Gameplay.ActorSystems.BuffInstance Clone()
			{
				BuffInstanceJustMarried instance = new BuffInstanceJustMarried(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				return instance;
			}

			/// <summary>
			/// targetSim is dereferenced, so a null argument throws here.
			/// </summary>
			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSimID = targetSim.SimDescriptionId;
			}

			public override void Dispose(BuffManager bm)
			{
				if (SendGiftsAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(SendGiftsAlarmHandle);
					SendGiftsAlarmHandle = AlarmHandle.kInvalidHandle;
				}

				base.Dispose(bm);
			}


			/// <summary>
			/// Each write is ANDed into result, so one failure makes the result false while the
			/// later writes still run.
			/// </summary>
			public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				bool result = base.ExportContent(resKeyTable, objIdTable, writer);
				result &= writer.WriteUint64(kExportGuidTargetSimID, mTargetSimID);
				result &= writer.WriteBool(kExportGuidIsAlarmOwner, mIsAlarmOwner);

				if (mIsAlarmOwner)
				{
					result &= ExportSimsWhoHaveGivenGifts(writer);
				}

				return result;
			}

			/// <summary>
			/// Missing keys fall back to 0 and false, and with a false owner flag the gifter list
			/// is not read, matching what export writes.
			/// </summary>
			public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				base.ImportContentSpecial(resKeyTable, objIdTable, reader);

				reader.ReadUint64(kExportGuidTargetSimID, out mTargetSimID, 0);
				reader.ReadBool(kExportGuidIsAlarmOwner, out mIsAlarmOwner, false);

				if (mIsAlarmOwner)
				{
					ImportSimsWhoHaveGivenGifts(reader);
				}
			}

			/// <summary>
			/// A null or empty list writes nothing under kExportGuidSimIDs and still reports
			/// success.
			/// </summary>
			private bool ExportSimsWhoHaveGivenGifts(IPropertyStreamWriter writer)
			{
				if (mSimsWhoHaveGivenGifts == null || mSimsWhoHaveGivenGifts.Count == 0)
				{
					return true;
				}

				ulong[] simsWhoHaveGivenGifts = new ulong[mSimsWhoHaveGivenGifts.Count];

				int i = 0;
				foreach (ulong simID in mSimsWhoHaveGivenGifts)
				{
					simsWhoHaveGivenGifts[i] = mSimsWhoHaveGivenGifts[i];
					i++;
				}

				return writer.WriteUint64(kExportGuidSimIDs, simsWhoHaveGivenGifts);
			}

			/// <summary>
			/// Loaded IDs are appended to any list that already exists rather than replacing it,
			/// and the method returns true whether or not the key was found.
			/// </summary>
			private bool ImportSimsWhoHaveGivenGifts(IPropertyStreamReader reader)
			{
				ulong[] simsWhoHaveGivenGifts;
				if (reader.ReadUint64(kExportGuidSimIDs, out simsWhoHaveGivenGifts))
				{
					if (mSimsWhoHaveGivenGifts == null)
					{
						mSimsWhoHaveGivenGifts = new List<ulong>();
					}

					foreach (ulong simID in simsWhoHaveGivenGifts)
					{
						mSimsWhoHaveGivenGifts.Add(simID);
					}
				}

				return true;
			}

			/// <summary>
			/// Only the owning instance recreates the alarm after travel; any other instance stays
			/// without one.
			/// </summary>
			public void OnTravelReAddition(BuffManager bm)
			{
				if (mIsAlarmOwner)
				{
					CreateGiftAlarm(bm);
				}
			}

			/// <summary>
			/// Ownership is set even when an alarm already exists, while the handle check keeps a
			/// second alarm from being added.
			/// </summary>
			public void CreateGiftAlarm(BuffManager bm)
			{
				mIsAlarmOwner = true;

				// create the daily gift sending alarm
				if (SendGiftsAlarmHandle == AlarmHandle.kInvalidHandle)
				{
					// Fires at time of day 4 on every day of the week, calling
					// OnSendWeddingGiftAlarmCallback.
					SendGiftsAlarmHandle = bm.Actor.AddAlarmDay(4f, DaysOfTheWeek.All, OnSendWeddingGiftAlarmCallback, "JustMarriedGiveGiftAlarm", AlarmType.AlwaysPersisted);
				}
			}

			/// <summary>
			/// On vacation, each callback adds 1 to the entry for mTargetSimID, so three vacation
			/// days leave a count of 3. CreateGiftsMissedDuringVacation can later replay such a
			/// count. If the target Sim cannot be found, that day is not recorded.
			/// </summary>
			public void OnSendWeddingGiftAlarmCallback()
			{
				// if the target sim is vacationing, these callbacks will be failing
				// for good gameplay, we want the player to receive all the gifts that their sim should have gotten
				// remember which sims aren't receiving gifts while the family is vacationing
				if (GameUtils.IsOnVacation())
				{
					SimDescription targetSim = SimDescription.Find(mTargetSimID);
					if (targetSim != null)
					{
						if (GameStates.SimsToOwedWeddingGifts == null)
						{
							GameStates.SimsToOwedWeddingGifts = new PairedListDictionary<ulong, int>();
						}

						PairedListDictionary<ulong, int> simsToOwedWeddingGifts = GameStates.SimsToOwedWeddingGifts;

						if (simsToOwedWeddingGifts.ContainsKey(mTargetSimID))
						{
							simsToOwedWeddingGifts[mTargetSimID] = simsToOwedWeddingGifts[mTargetSimID] + 1;
						}
						else
						{
							simsToOwedWeddingGifts.Add(mTargetSimID, 1);
						}
					}
				}
				else
				{
					CreateWeddingGiftAndPutInMailbox();
				}
			}

			/// <summary>
			/// Each iteration picks fresh gifters, so later iterations may find no one left and
			/// create no gift.
			/// </summary>
			public void CreateGiftsMissedDuringVacation(int numDays)
			{
				for (int i = 0; i < numDays; i++)
				{
					CreateWeddingGiftAndPutInMailbox();
				}
			}

			/// <summary>
			/// No gift is made when there are no new gifters or the target is missing. The chosen
			/// gifters are already recorded in mSimsWhoHaveGivenGifts, even if the gift is
			/// destroyed because SetGiftParametersAndPutInMailbox failed.
			/// </summary>
			public void CreateWeddingGiftAndPutInMailbox()
			{
				List<ulong> simsToPickFrom = PickSimsToGiveGifts();
				if (simsToPickFrom != null && simsToPickFrom.Count > 0)
				{
					SimDescription targetSim = SimDescription.Find(mTargetSimID);
					if (targetSim != null)
					{
						WeddingGift newGift = GlobalFunctions.CreateObjectOutOfWorld("Package", "Sims3.Gameplay.Objects.Misc.WeddingGift", null) as WeddingGift;

						if (!newGift.SetGiftParametersAndPutInMailbox(targetSim, simsToPickFrom))
						{
							newGift.Destroy();
						}
					}
				}
			}

			/// <summary>
			/// Candidates come from both the target's and the partner's relationships, excluding
			/// the couple themselves.
			/// </summary>
			private List<ulong> PickSimsToGiveGifts()
			{
				// when called, chooses the friends of the couple that should give wedding gifts
				// not the partner, and not anyone who has already given a gift
				SimDescription actorSim = SimDescription.Find(mTargetSimID);
				if (actorSim == null)
				{
					return null;
				}

				List<Relationship> candidateRelationships = new List<Relationship>();

				SimDescription actorsPartner = actorSim.Partner;

				if (mSimsWhoHaveGivenGifts == null)
				{
					mSimsWhoHaveGivenGifts = new List<ulong>();
				}

				// A candidate must be a young adult or older, human, have liking of at least
				// WeddingGift.kMinLTRToGiveGift, and not have given a gift yet.
				foreach (Relationship r in Relationship.Get(actorSim))
				{
					SimDescription otherSim = r.GetOtherSimDescription(actorSim);
					if (otherSim == actorsPartner)
					{
						continue;
					}
					else if (otherSim.YoungAdultOrAbove && otherSim.IsHuman && r.CurrentLTRLiking >= WeddingGift.kMinLTRToGiveGift && !mSimsWhoHaveGivenGifts.Contains(otherSim.SimDescriptionId))
					{
						candidateRelationships.Add(r);
					}
				}

				// Mirrors the loop above from the partner's side, so a friend of both can appear
				// as two separate relationships.
				foreach (Relationship r in Relationship.Get(actorsPartner))
				{
					SimDescription otherSim = r.GetOtherSimDescription(actorsPartner);
					if (otherSim == actorSim)
					{
						continue;
					}
					else if (otherSim.YoungAdultOrAbove && otherSim.IsHuman && r.CurrentLTRLiking >= WeddingGift.kMinLTRToGiveGift && !mSimsWhoHaveGivenGifts.Contains(otherSim.SimDescriptionId))
					{
						candidateRelationships.Add(r);
					}
				}

				// sort, remember who gave a gift, and pick up to the daily maximum of gifters
				candidateRelationships.Sort(RelationshipCompareFunction);

				List<ulong> gifters = new List<ulong>();
				SimDescription otherSimDesc;
				foreach (Relationship r in candidateRelationships)
				{
					// Whichever side of the relationship is not the target or the partner is the
					// gifter.
					if (r.SimDescriptionA == actorSim || r.SimDescriptionA == actorsPartner)
					{
						otherSimDesc = r.SimDescriptionB;
					}
					else
					{
						otherSimDesc = r.SimDescriptionA;
					}

					// Keeps a shared friend from counting twice. For example, liking 80 with the
					// target and 60 with the partner sorts the 80 entry first and skips the 60
					// one.
					if (!gifters.Contains(otherSimDesc.SimDescriptionId))
					{
						gifters.Add(otherSimDesc.SimDescriptionId);
						mSimsWhoHaveGivenGifts.Add(otherSimDesc.SimDescriptionId);

						// Stops at the daily cap. If the cap were 3 and five candidates qualified,
						// the top three give today and the other two remain eligible next time.
						if (gifters.Count == WeddingGift.kMaxNumberOfGiftsPerDay)
						{
							break;
						}
					}
				}

				return gifters;
			}

			/// <summary>
			/// Comparing r2 to r1 reverses the usual order, so higher liking sorts first.
			/// </summary>
			private int RelationshipCompareFunction(Relationship r1, Relationship r2)
			{
				// sort high LTR weight to low LTR weight
				return r2.CurrentLTRLiking.CompareTo(r1.CurrentLTRLiking);
			}

			/// <summary>
			/// Same alarm teardown as Dispose; called from OnRemoval so the daily gift alarm ends
			/// with the buff.
			/// </summary>
			public void CleanupInstance(BuffManager bm)
			{
				if (SendGiftsAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(SendGiftsAlarmHandle);
					SendGiftsAlarmHandle = AlarmHandle.kInvalidHandle;
				}
			}
		}

		[Tunable]
		[TunableComment("Range: 0 to 200 (or maximum commodity value of Romantic).  Description:  When a Sim with the Just Married buff initiates a conversation with his or her partner Sim also with the Just Married buff (the two must be 'romance', 'fiancee', or 'spouse') then the STC receives a Romance bonus to help them start in a Romantic context.")]
		private static int kBonusToRomanticSTC = 200;

		[Tunable]
		[TunableComment("Range: Sim minutes.  Description:  How frequently the two Sims in love will refresh their STC to flirty or higher when they are not in conversation with each other.")]
		private static int kTimeToRefreshContext = 60;

		[Tunable]
		[TunableComment("Range: Float values above 1.0f.  Description:  If either Sim in a conversation has the 'Just Married' buff, the positive outcome of the flirty or romantic social will have a greater effect on the LTR between the two sims (increases the liking value more).")]
		private static float kJustMarriedBuffMultiplierForRomance = 2.0f;

		public BuffJustMarried(global::Sims3.Gameplay.ActorSystems.Buff.BuffData info) : base(info)
		{
		}

		// Statics

		public static int BonusToRomanticSTC
		{
			get { return kBonusToRomanticSTC; }
		}

		public static int TimeToRefreshContext
		{
			get { return kTimeToRefreshContext; }
		}

		public static float JustMarriedBuffMultiplierForRomance
		{
			get { return kJustMarriedBuffMultiplierForRomance; }
		}

		// Methods

		private void UpdateSTC(BuffManager bm)
		{
			// If the each other's partner.  Bump their STC to 'flirty' level if they currently they aren't in a conversation with each other
			Sim spouse = bm.Actor.Partner == null ? null : bm.Actor.Partner.CreatedSim;
			// Requires the instantiated partner to hold JustMarried as well.
			if (spouse != null && spouse.BuffManager.HasElement(BuffNames.JustMarried))
			{
				if (spouse.Conversation == null || !spouse.Conversation.ContainsSim(bm.Actor))
				{
					Relationship rel = Relationship.Get(bm.Actor, spouse, true);
					if ((rel != null) && (rel.STC.CurrentCommodity != CommodityTypes.Amorous))
					{
						rel.STC.Update(bm.Actor, spouse, CommodityTypes.Amorous, kBonusToRomanticSTC);
					}
				}
			}
		}

		/// <summary>
		/// Without EP4 a plain BuffInstance is returned, so the casts in OnAddition and OnRemoval
		/// give null and all the gift logic is skipped.
		/// </summary>
		public override BuffInstance CreateBuffInstance()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP4))
			{
				return new BuffInstanceJustMarried(this, BuffGuid, EffectValue, TimeoutSimMinutes);
			}

			return base.CreateBuffInstance();
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// We don't want to update the STC for this new context twice if we are just
			// restoring the buff from loading a persisted Sim.
			if (!travelReaddition)
			{
				// Do the initial STC bump.
				UpdateSTC(bm);
			}
			else
			{
				// On travel re-addition, the only step is restoring the gift alarm when this
				// instance owns it.
				BuffInstanceJustMarried newBi = bi as BuffInstanceJustMarried;
				if (newBi != null)
				{
					newBi.OnTravelReAddition(bm);
				}
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// We're done with the frequent Romance STC bumps, so remove alarms.
			bm.Actor.RemoveAlarm(bm.Actor.RomanticBuffSTCReset);
			bm.Actor.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;

			if(bm.Actor.Partner != null && bm.Actor.Partner.CreatedSim != null)
			{
				bm.Actor.Partner.CreatedSim.RemoveAlarm(bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset);
				bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;
			}
			
			// Runs after the romantic-alarm cleanup so that the gift alarm is also removed.
			BuffInstanceJustMarried newBi = bi as BuffInstanceJustMarried;
			if (newBi != null)
			{
				newBi.CleanupInstance(bm);
			}
		}
	}
}
