/*
 * Tracks, for a Sim who feels betrayed, every Sim who betrayed them, each with its own countdown,
 * and settles each betrayal when its countdown ends. AddBuff creates or reuses the one Betrayed
 * buff instance and picks a timeout from the former relationship type. It then registers the
 * betrayer through AddBetrayingSim, or breaks up at once if that Sim is already on the list. The
 * instance keeps its own timer equal to the entry at index 0 of mAllBetrayers, and
 * OnTimeOutUpdated shifts all entries by the same elapsed time. When the timer goes negative the
 * head entry is resolved: enough recovered liking saves the relationship, otherwise the pair break
 * up.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBetrayed : Sims3.Gameplay.ActorSystems.Buff
    {
        public class BuffInstanceBetrayed : BuffInstance
        {
            /// <summary>
            /// One betrayer entry: who betrayed, the time left before the betrayal is resolved, the
            /// victim's long-term liking when it happened, and whether an apology was made. Each
            /// entry is written to and read from its own property stream under the four key
            /// constants below.
            /// </summary>
            [PersistableAttribute]
            private class BetrayingSim : IComparable<BetrayingSim>, IExportableContent
            {
                /// <summary>
                /// Property keys for the four saved fields; ImportContent must read with the same
                /// keys that ExportContent writes.
                /// </summary>
                private const uint kHashSimId = 143553904u;

                private const uint kHashTimeout = 143553905u;

                private const uint kHashInitialLtrLiking = 143553906u;

                private const uint kHashBetrayalApologized = 143553907u;

                public ulong SimDescriptionId;
                /// <summary>
                /// Remaining time for this betrayer; it is the sort key and is moved in step with
                /// the buff's own timer.
                /// </summary>
                public float TimeoutCount;
                /// <summary>
                /// Victim's long-term liking for the betrayer at the moment of betrayal, used as
                /// the baseline when the countdown ends.
                /// </summary>
                public float InitialLtrLiking;
                public bool BetrayalHasBeenApologizedFor;
                /// <summary>
                /// Parameterless constructor used when reading an entry back from a save; the
                /// fields are then filled by ImportContent.
                /// </summary>
                public BetrayingSim()
                {
                }

                public BetrayingSim(ulong simId, float timeout, float ltrLiking, bool betrayalHasBeenApologizedFor)
                {
                    SimDescriptionId = simId;
                    TimeoutCount = timeout;
                    InitialLtrLiking = ltrLiking;
                    BetrayalHasBeenApologizedFor = betrayalHasBeenApologizedFor;

                }

                /// <summary>
                /// Orders entries by TimeoutCount, so the entry with the least time left compares
                /// lowest; the instance reads index 0 of its list as the next entry to resolve.
                /// </summary>
                public int CompareTo(BetrayingSim other)
                {
                    return TimeoutCount.CompareTo(other.TimeoutCount);

                }

                public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
                {
                    writer.WriteUint64(kHashSimId, this.SimDescriptionId);
                    writer.WriteFloat(kHashTimeout, this.TimeoutCount);

                    writer.WriteFloat(kHashInitialLtrLiking, this.InitialLtrLiking);
                    writer.WriteBool(kHashBetrayalApologized, this.BetrayalHasBeenApologizedFor);
                    return true;
                }

                /// <summary>
                /// Missing keys fall back to 0, 0, 0 and false; the return value is always true, so
                /// every child stream found on load becomes an entry.
                /// </summary>
                public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
                {
                    reader.ReadUint64(kHashSimId, out this.SimDescriptionId, 0uL);
                    reader.ReadFloat(kHashTimeout, out this.TimeoutCount, 0f);

                    reader.ReadFloat(kHashInitialLtrLiking, out this.InitialLtrLiking, 0f);
                    reader.ReadBool(kHashBetrayalApologized, out this.BetrayalHasBeenApologizedFor, false);
                    return true;
                }
            }

            private const uint kHashVictimSimDescriptionId = 143553893u;

            private const uint kHashBetrayerCollectionCount = 143553894u;

            /// <summary>
            /// The Sim who feels betrayed; AddBuff sets it on each call, and on load it is looked
            /// up from the saved id, trying full descriptions before mini ones.
            /// </summary>
            public IMiniSimDescription VictimDescription;

            /// <summary>
            /// All current betrayers; the buff's own timer is kept equal to the TimeoutCount of the
            /// entry at index 0.
            /// </summary>
            private ListSorted<BetrayingSim> mAllBetrayers = new ListSorted<BetrayingSim>();

            /// <summary>
            /// Buff timer value at the last sync, used to work out how far the timer moved since.
            /// Zero means no baseline yet, and the value is not saved, so after a load the first
            /// update only records a baseline.
            /// </summary>
            private float mLastUpdatedTime;

            public BuffInstanceBetrayed()
            {
            }

            public BuffInstanceBetrayed(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }


            /// <summary>
            /// The copy gets the buff, id, effect value and timer only; VictimDescription and the
            /// betrayer list start empty in it.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBetrayed(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Called when the buff's timer changes. With no betrayers it returns early, without
            /// even the base call.
            /// </summary>
            public override void OnTimeOutUpdated()
            {
                if (mAllBetrayers.Count == 0)
                {
                    return;
                }
                // A negative timer means the head betrayer's time has run out, so that betrayal is
                // resolved now.
                if (base.mTimeoutCount < 0f)
                {
                    BetrayingSim item = mAllBetrayers[0];
                    // Looks the betrayer up as a full SimDescription first, then as a
                    // MiniSimDescription; if neither is found the entry is still dropped below,
                    // with no notice or break-up.
                    IMiniSimDescription sim = (IMiniSimDescription)SimDescription.Find(item.SimDescriptionId) ?? MiniSimDescription.Find(item.SimDescriptionId);
                    if (sim != null)
                    {
                        IMiniRelationship miniRelationship = sim.GetMiniRelationship(VictimDescription);
                        // Current liking from the betrayer's side of the relationship, 0 when
                        // there is no relationship.
                        float num = (miniRelationship != null) ? miniRelationship.CurrentLTRLiking : 0f;
                        string text;
                        // Saved if liking rose by at least the tunable delta since the betrayal.
                        // Example: a baseline of 20 and a current liking of 45 give a rise of 25,
                        // which saves the relationship if the tunable is 20 or less; a rise of 10
                        // would fail and lead to a break-up.
                        if (RomanceVisibilityState.kLtrLikingDeltaToFixBetrayedRelationship <= num - item.InitialLtrLiking)
                        {
                            // Gender flags for betrayer and victim, in that order, pick the
                            // localized text variant.
                            bool[] isFemale = new bool[2]
                            {
                                sim.IsFemale,
                                VictimDescription.IsFemale
                            };
                            text = RomanceVisibilityState.LocalizeReputationKey(isFemale, "BetrayalSaved", sim, VictimDescription);
                        }
                        else
                        {
                            bool[] isFemale = new bool[2]
                            {
                                sim.IsFemale,
                                VictimDescription.IsFemale
                            };
                            text = RomanceVisibilityState.LocalizeReputationKey(isFemale, "BetrayalFail", sim, VictimDescription);
                            // Breaks up and removes this entry from mAllBetrayers; if no betrayers
                            // are left this also sets the buff timer to 0.
                            BreakUpWithBetrayer(sim, useInteraction: true);
                        }
                        SimDescription simDescription = sim as SimDescription;
                        Sim sim2 = (simDescription != null) ? simDescription.CreatedSim : null;
                        SimDescription simDescription2 = VictimDescription as SimDescription;
                        Sim sim3 = (simDescription2 != null) ? simDescription2.CreatedSim : null;
                        // The notice is shown only when at least one of the two Sims is
                        // instantiated and selectable.
                        if ((sim2 != null && sim2.IsSelectable) || (sim3 != null && sim3.IsSelectable))
                        {
                            StyledNotification.Format notification = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessageNegative);
                            StyledNotification.Show(notification);
                        }
                        // Clears the betrayer's knowledge of the other Sim cheating, but only when
                        // the betrayer has a full description.
                        if (simDescription != null)
                        {
                            RomanceVisibilityState romanceVisibilityState = RomanceVisibilityState.GetRomanceVisibilityState(simDescription, simDescription2);
                            if (romanceVisibilityState != null)
                            {
                                romanceVisibilityState.ResetKnowsAboutOtherSimCheating();
                            }
                        }
                        // Drops the short-term urge to socialize with the betrayer that
                        // AddBetrayingSim set up, when both Sims are in the world.
                        if (sim2 != null && sim3 != null)
                        {
                            sim3.SocialComponent.RemoveShortTermDesireToSocializeWith(sim2);
                        }
                    }
                    // Removing the resolved entry lets the next one become the head.
                    mAllBetrayers.Remove(item);
                    // If others remain, the buff timer restarts from the new head's own remaining
                    // time and the sync baseline moves with it.
                    if (0 < mAllBetrayers.Count)
                    {
                        base.mTimeoutCount = mAllBetrayers[0].TimeoutCount;
                        mLastUpdatedTime = base.mTimeoutCount;
                    }
                }
                else
                {
                    // Timer still running: shift every betrayer's countdown by the same change.
                    // Example: last sync at 120 and the timer now at 100 gives -20, so an entry at
                    // 300 becomes 280.
                    if (mLastUpdatedTime != 0f)
                    {
                        float num2 = base.mTimeoutCount - mLastUpdatedTime;
                        foreach (BetrayingSim allBetrayer in mAllBetrayers)
                        {
                            allBetrayer.TimeoutCount += num2;
                        }
                    }
                    // Records the current value so the next update applies only the change made
                    // after now.
                    mLastUpdatedTime = base.mTimeoutCount;
                }
                base.OnTimeOutUpdated();
            }

            /// <summary>
            /// True only if the first entry with this betrayer's id is marked as apologized; false
            /// when the Sim is not a betrayer.
            /// </summary>
            public bool HasSimApoligizedOnce(SimDescription betrayer)
            {
                ulong simDescriptionId = betrayer.SimDescriptionId;
                foreach (BetrayingSim allBetrayer in mAllBetrayers)
                {
                    if (allBetrayer.SimDescriptionId == simDescriptionId)
                    {
                        return allBetrayer.BetrayalHasBeenApologizedFor;
                    }
                }
                return false;
            }

            /// <summary>
            /// Subtracts the tunable amount from this betrayer's remaining time, so 300 minus 60
            /// leaves 240; returns false if the Sim is not on the list.
            /// </summary>
            public bool UpdateBetrayerTimeOut(SimDescription betrayer, float tunable)
            {
                ulong simDescriptionId = betrayer.SimDescriptionId;
                BetrayingSim betrayingSim = null;
                foreach (BetrayingSim allBetrayer in mAllBetrayers)
                {
                    if (allBetrayer.SimDescriptionId == simDescriptionId)
                    {
                        allBetrayer.TimeoutCount -= tunable;
                        betrayingSim = allBetrayer;
                        break;
                    }
                }
                if (betrayingSim != null)
                {
                    // The entry is removed and re-added so its changed TimeoutCount takes its new
                    // place in the order; the buff timer and baseline then follow the new head.
                    mAllBetrayers.Remove(betrayingSim);
                    mAllBetrayers.Add(betrayingSim);
                    base.mTimeoutCount = mAllBetrayers[0].TimeoutCount;
                    mLastUpdatedTime = base.mTimeoutCount;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Marks only the first matching entry; a Sim who is not on the list is ignored.
            /// </summary>
            public void SetSimHasApologizedOnce(SimDescription betrayer)
            {
                ulong simDescriptionId = betrayer.SimDescriptionId;
                foreach (BetrayingSim allBetrayer in mAllBetrayers)
                {
                    if (allBetrayer.SimDescriptionId == simDescriptionId)
                    {
                        allBetrayer.BetrayalHasBeenApologizedFor = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// Registers a new betrayer with the given time. AddBuff checks IsBeingBetrayedBy
            /// first, so that path does not add the same Sim twice.
            /// </summary>
            public void AddBetrayingSim(SimDescription betrayer, float time)
            {
                // The victim's current liking becomes the baseline that OnTimeOutUpdated compares
                // against later.
                IMiniRelationship miniRelationship = VictimDescription.GetMiniRelationship(betrayer);
                float ltrLiking = (miniRelationship != null) ? miniRelationship.CurrentLTRLiking : 0f;
                BetrayingSim item = new BetrayingSim(betrayer.SimDescriptionId, time, ltrLiking, betrayalHasBeenApologizedFor: false);
                mAllBetrayers.Add(item);
                // The new entry may now be the head, so the buff timer and baseline are reset from
                // index 0.
                base.mTimeoutCount = mAllBetrayers[0].TimeoutCount;
                mLastUpdatedTime = base.mTimeoutCount;
                // The betrayer's count of romantic betrayals goes up only for these two origins.
                if (base.mBuffOrigin == Origin.FromBreakingUp || base.mBuffOrigin == Origin.FromRomanticBetrayal)
                {
                    betrayer.IncrementNumberOfRomanticBetrayals();
                }
                SimDescription simDescription = VictimDescription as SimDescription;
                Sim sim = (simDescription != null) ? simDescription.CreatedSim : null;
                Sim createdSim = betrayer.CreatedSim;
                // Both Sims must be in the world before the victim gains a short-term desire to
                // socialize with the betrayer.
                if (sim != null && createdSim != null)
                {
                    sim.SocialComponent.AddShortTermDesireToSocializeWith(createdSim, SocialComponent.DesireToSocializeWithBetrayer);
                }
            }

            /// <summary>
            /// Removes the first entry with the betrayer's id and, when the victim is a full
            /// SimDescription, runs the break-up. Afterwards the buff timer follows the new head,
            /// or is set to 0 when no betrayers remain.
            /// </summary>
            public void BreakUpWithBetrayer(IMiniSimDescription betrayer, bool useInteraction)
            {
                ulong simDescriptionId = betrayer.SimDescriptionId;
                foreach (BetrayingSim allBetrayer in mAllBetrayers)
                {
                    if (allBetrayer.SimDescriptionId == simDescriptionId)
                    {
                        // The loop exits right after this removal, so the list is not enumerated
                        // again after the change.
                        mAllBetrayers.Remove(allBetrayer);
                        SimDescription romanceSim;
                        if ((romanceSim = (VictimDescription as SimDescription)) != null)
                        {
                            RomanceVisibilityState.BreakUpFromBetrayal(romanceSim, betrayer, useInteraction);
                        }
                        break;
                    }
                }
                if (0 < mAllBetrayers.Count)
                {
                    base.mTimeoutCount = mAllBetrayers[0].TimeoutCount;
                    mLastUpdatedTime = base.mTimeoutCount;
                }
                else
                {
                    base.mTimeoutCount = 0f;
                }
            }

            public bool IsBeingBetrayedBy(IMiniSimDescription newbetrayer)
            {
                ulong simDescriptionId = newbetrayer.SimDescriptionId;
                foreach (BetrayingSim allBetrayer in mAllBetrayers)
                {
                    if (allBetrayer.SimDescriptionId == simDescriptionId)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Picks a random index and looks that betrayer up as a full SimDescription, which
            /// gives null if only a mini description exists; it also returns null when the list is
            /// empty.
            /// </summary>
            public SimDescription GetBetrayingSim()
            {
                if (0 < mAllBetrayers.Count)
                {
                    int index = RandomUtil.GetInt(mAllBetrayers.Count - 1);
                    return SimDescription.Find(mAllBetrayers[index].SimDescriptionId);
                }
                return null;
            }

            /// <summary>
            /// Used when a Sim betrays the same victim again while still on the list. It shows the
            /// failure notice if either Sim is selectable, then breaks up at once.
            /// </summary>
            public void ShowTNSAndBreakUp(Sim victimSim, SimDescription naughtySimDesc)
            {
                Sim createdSim = naughtySimDesc.CreatedSim;
                if ((createdSim != null && createdSim.IsSelectable) || victimSim.IsSelectable)
                {
                    bool[] isFemale = new bool[2]
                    {
                        naughtySimDesc.IsFemale,
                        victimSim.IsFemale
                    };
                    string text = RomanceVisibilityState.LocalizeReputationKey(isFemale, "BetrayalFail", naughtySimDesc, victimSim.SimDescription);
                    StyledNotification.Format notification = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessageNegative);
                    StyledNotification.Show(notification);
                }
                BreakUpWithBetrayer(naughtySimDesc, useInteraction: true);
            }

            /// <summary>
            /// Writes the base data first and adds its own only if that succeeded. The betrayer
            /// count is written, then each entry goes into a child stream keyed by the count
            /// constant plus i plus 1, so the first two entries use the constant plus 1 and plus 2.
            /// </summary>
            public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
            {
                bool num = base.ExportContent(resKeyTable, objIdTable, writer);
                if (num)
                {
                    // The victim id is written only when it is set; on load a missing id reads as
                    // 0.
                    if (VictimDescription != null)
                    {
                        writer.WriteUint64(kHashVictimSimDescriptionId, VictimDescription.SimDescriptionId);
                    }
                    if (mAllBetrayers != null)
                    {
                        writer.WriteInt32(kHashBetrayerCollectionCount, mAllBetrayers.Count);
                        for (int i = 0; i < mAllBetrayers.Count; i++)
                        {
                            uint objKey = (uint)(kHashBetrayerCollectionCount + i + 1);
                            IPropertyStreamWriter iPSWriter = writer.CreateChild(objKey);
                            if (mAllBetrayers[i].ExportContent(resKeyTable, objIdTable, iPSWriter))
                            {
                                writer.CommitChild();
                            }
                        }
                    }
                }
                return num;
            }

            /// <summary>
            /// Reads back what ExportContent wrote, using the same child keys, and skips children
            /// that are missing. Entries are added through the list so they take their order again,
            /// while mLastUpdatedTime stays 0 until the next timer update.
            /// </summary>
            public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
            {
                base.ImportContentSpecial(resKeyTable, objIdTable, reader);
                ulong value;
                reader.ReadUint64(kHashVictimSimDescriptionId, out value, 0uL);
                VictimDescription = SimDescription.Find(value);
                if (VictimDescription == null)
                {
                    VictimDescription = MiniSimDescription.Find(value);
                }
                int value2;
                reader.ReadInt32(kHashBetrayerCollectionCount, out value2, 0);
                for (int num3 = 0; num3 < value2; num3++)
                {
                    IPropertyStreamReader child;
                    if ((child = reader.GetChild((uint)(kHashBetrayerCollectionCount + num3 + 1))) != null)
                    {
                        BetrayingSim betrayingSim = new BetrayingSim();
                        if (betrayingSim.ImportContent(resKeyTable, objIdTable, child))
                        {
                            mAllBetrayers.Add(betrayingSim);
                        }
                    }
                }
            }
        }

        public BuffBetrayed(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Every Betrayed buff gets this subclass instance, which AddBuff and DoesSimFeelBetrayed
        /// cast to.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBetrayed(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// Stone-hearted Sims never get this buff; for everyone else the base rules decide.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// True only when the victim has the Betrayed buff and the betrayer is on its list. The out
        /// instance is still set whenever the buff exists, even if this betrayer is not on it.
        /// </summary>
        public static bool DoesSimFeelBetrayed(Sim victim, SimDescription betrayer, out BuffInstanceBetrayed instance)
        {
            instance = null;
            if (victim == null || betrayer == null)
            {
                return false;
            }
            instance = (victim.BuffManager.GetElement(BuffNames.Betrayed) as BuffInstanceBetrayed);
            if (instance == null)
            {
                return false;
            }
            return instance.IsBeingBetrayedBy(betrayer);
        }

        /// <summary>
        /// Adds the buff only when it is absent, so one instance collects all betrayers of this
        /// victim. A Sim already on the list triggers an immediate failure notice and break-up
        /// instead of a second entry.
        /// </summary>
        public static void AddBuff(Sim victim, SimDescription naughty, LongTermRelationshipTypes previousLTR, Origin origin)
        {
           
            if (victim == null || naughty == null)
            {
                return;
            }
            if (!victim.BuffManager.HasElement(BuffNames.Betrayed))
            {
                victim.BuffManager.AddElement(BuffNames.Betrayed, origin);
            }
            BuffInstanceBetrayed buffInstanceBetrayed = victim.BuffManager.GetElement(BuffNames.Betrayed) as BuffInstanceBetrayed;
            if (buffInstanceBetrayed != null)
            {
                buffInstanceBetrayed.VictimDescription = victim.SimDescription;
                if (buffInstanceBetrayed.IsBeingBetrayedBy(naughty))
                {
                    buffInstanceBetrayed.ShowTNSAndBreakUp(victim, naughty);
                    return;
                }
                // Time left depends on the former relationship: spouse uses entry 2 of the tunable
                // array, fiancee entry 1, partner or romantic interest entry 0. Each is multiplied
                // by 60, so an entry of 24 gives 1440, and every other relationship type keeps 0.
                float num = 0f;
                switch (previousLTR)
                {
                    case LongTermRelationshipTypes.Spouse:
                        num = RomanceVisibilityState.kBetrayedBuffTimeOutPerLtr[2] * 60f;
                        break;
                    case LongTermRelationshipTypes.Fiancee:
                        num = RomanceVisibilityState.kBetrayedBuffTimeOutPerLtr[1] * 60f;
                        break;
                    case LongTermRelationshipTypes.Partner:
                    case LongTermRelationshipTypes.RomanticInterest:
                        num = RomanceVisibilityState.kBetrayedBuffTimeOutPerLtr[0] * 60f;
                        break;
                }
                buffInstanceBetrayed.AddBetrayingSim(naughty, num);
            }
        }
    }
}
