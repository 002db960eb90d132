/*
 * Tracks, for one Sim, which body parts the running interaction animation holds and which overlay
 * reactions hold, and plays reactions only on parts both leave free. CreateOverlayTable loads the
 * static reaction table from the Awareness XML data and builds the name cache that every
 * PlayReaction call checks first; GetOverlayData then makes a weighted pick for a given Sim. State
 * machine events reach InteractionPartLevelCallback and ClearInteractionPartLevelCallback, which
 * keep per-priority level records, rebuild mInteractionPartsUsedFlags and stop weaker overlays
 * when parts are taken. RequestOverlay locks parts in mAwarenessPartsUsedFlags and plays the
 * instance, which stays tracked until OnOverlayCompleteCallback removes it and raises
 * OverlaysEnded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// Component attached to a Sim's game object; all body-part bookkeeping is per instance, while
    /// the overlay table and name cache are static and shared.
    /// </summary>
    [Version(1)]
    public class OverlayComponent : StaticObjectComponent
    {
        /// <summary>
        /// Signature of OverlaysEnded, raised with no arguments once no tracked overlay instance
        /// remains.
        /// </summary>
        public delegate void OverlaysEndedDelegate();

        /// <summary>
        /// Maps every ReactionTypes value to its enum name. It is built by CreateOverlayTable, and
        /// each PlayReaction overload calls ContainsKey on it, so it must exist before any reaction
        /// is played.
        /// </summary>
        public static Dictionary<ReactionTypes, string> sReactionEnumToStringCache;
        /// <summary>
        /// Raised by StopOverlaysAbovePriority and OnOverlayCompleteCallback when the active list
        /// is empty or has been set to null by Dispose.
        /// </summary>
        public OverlaysEndedDelegate OverlaysEnded;

        /// <summary>
        /// Static table shared by all Sims: each reaction maps to one entry per table row and per
        /// required posture, filled by CreateOverlayTable.
        /// </summary>
        private static Dictionary<ReactionTypes, List<CustomOverlayData>> sCustomOverlayData = new Dictionary<ReactionTypes, List<CustomOverlayData>>();

        /// <summary>
        /// Remembers the awareness level last reported by the state machine running at one
        /// animation priority. The list holds at most one record per priority because
        /// InteractionPartLevelCallback removes the old record before adding the new one.
        /// </summary>
        private struct OverlayLevelRecord : IComparable<OverlayLevelRecord>
        {
            public AnimationPriority mPriority;
            public AwarenessLevel mOverlayLevel;

            public int CompareTo(OverlayLevelRecord other)
            {
                // Subtracting this from other sorts in descending priority, so after Sort the
                // strongest priority sits at index 0, which is the record
                // UpdateInteractionFreeParts checks.
                return other.mPriority - mPriority;
            }
        }

        /// <summary>
        /// Carries a priority into the predicate passed to List.RemoveAll and FindAll, matching
        /// every record at that priority.
        /// </summary>
        private class OverlayLevelRecordRemoveHelper
        {
            // Methods
            public bool Predicate(OverlayLevelRecord test)
            {
                return (test.mPriority == this.mPriority);
            }

            // Fields
            private AnimationPriority mPriority;

            // Constructors
            public OverlayLevelRecordRemoveHelper(AnimationPriority inPri)
            {
                this.mPriority = inPri;
            }
        }

        /// <summary>
        /// One bit per body part. None is bit 1, not zero, and lies outside All (0x1fe), so a mask
        /// holding only None has every body-part bit clear; Unset is the empty mask. The composites
        /// include Face: BothArmsAndHead is 480 = 0x20+0x40+0x80+0x100, and Default is Head plus
        /// Face.
        /// </summary>
        [Flags]
        private enum OverlayLevels
        {
            None = 1,
            Root = 2,
            Spine0 = 4,
            Spine1 = 8,
            Spine2 = 0x10,
            RArm = 0x20,
            LArm = 0x40,
            Head = 0x80,
            Face = 0x100,
            BothArms = 0x60,
            RArmAndHead = 0x1a0,
            LArmAndHead = 0x1c0,
            BothArmsAndHead = 480,
            AllWithoutFace = 0xfe,
            All = 0x1fe,
            Default = 0x180,
            Unset = 0
        }

		[Obsolete]
        private enum UpperBodyParts
        {
            kAll = 127,
            kBothArms = 48,
            kBothArmsAndHead = 112,
            kHead = 64,
            kLArm = 32,
            kLArmAndHead = 96,
            kNone = 0,
            kRArm = 16,
            kRArmAndHead = 80,
            kRoot = 1,
            kSpine0 = 2,
            kSpine1 = 4,
            kSpine2 = 8
        }

        /// <summary>
        /// Overlay instances started and not yet completed. Dispose sets it to null, and every
        /// method treats null as a disposed component.
        /// </summary>
        private List<OverlayInstance> mActiveOverlayInstances = new List<OverlayInstance>();
        private Sim mOwner;
        /// <summary>
        /// Parts the interaction animation holds, rebuilt from the state machine's level events; a
        /// set bit means the part is in use.
        /// </summary>
        private OverlayLevels mInteractionPartsUsedFlags;
        /// <summary>
        /// Parts held by overlays started through RequestOverlay; set when they are locked there
        /// and cleared only through FreeOverlayParts.
        /// </summary>
        private OverlayLevels mAwarenessPartsUsedFlags;
        /// <summary>
        /// Per-priority levels reported by state machines, kept sorted strongest first.
        /// </summary>
        private List<OverlayLevelRecord> mOverlayLevelRecords = new List<OverlayLevelRecord>();

        private OverlayComponent()
        {
        }

        /// <summary>
        /// The game object must be a Sim, since Posture is read at once through mOwner. Both masks
        /// start at None, whose bit lies outside All, so every part counts as free.
        /// </summary>
        public OverlayComponent(GameObject o)
        {
            this.mOwner = o as Sim;
            this.mInteractionPartsUsedFlags = OverlayLevels.None;
            this.mAwarenessPartsUsedFlags = OverlayLevels.None;
            // The handlers are registered only on the state machine the posture has at
            // construction, and only if both exist.
            if ((this.mOwner.Posture != null) && (this.mOwner.Posture.CurrentStateMachine != null))
            {
                this.mOwner.Posture.CurrentStateMachine.AddPersistentSacsEventHandler(SacsEventSubTypes.kSacsOverlayLevel, new SacsEventHandler(this.InteractionPartLevelCallback));
                this.mOwner.Posture.CurrentStateMachine.AddPersistentSacsEventHandler(SacsEventSubTypes.kSacsNotUsingLevel, new SacsEventHandler(this.ClearInteractionPartLevelCallback));
            }
        }

        /// <summary>
        /// Disposes each tracked instance and nulls the list. Afterwards RequestOverlay returns
        /// false, and the stop and completion paths skip the list.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.mActiveOverlayInstances != null)
            {
                for (int i = 0; i < this.mActiveOverlayInstances.Count; i++)
                {
                    this.mActiveOverlayInstances[i].Dispose();
                }
                this.mActiveOverlayInstances = null;
            }
        }

        public override Type BaseType
        {
            get
            {
                return typeof(OverlayComponent);
            }
        }

        /// <summary>
        /// Reports whether any table entry for this reaction has age/species flags that overlap the
        /// actor's. Unlike GetOverlayData it ignores the posture requirement. An unknown reaction
        /// or an empty list yields false.
        /// </summary>
        public static bool HasValidOverlayForActor(ReactionTypes reactionName, Sim actor)
        {
            List<CustomOverlayData> data;

            if (sCustomOverlayData.TryGetValue(reactionName, out data))
            {
                if (data.Count <= 0)
                {
                    return false;
                }

                CASAGSAvailabilityFlags availability = actor.SimDescription.GetCASAGSAvailabilityFlags();

                foreach (CustomOverlayData overlay in data)
                {
                    if ((overlay.SpeciesAvailability & availability) != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Makes a weighted random pick among entries that match the actor's age/species and
        /// current posture. When the reaction has no table entry, it returns a fresh OverlayData
        /// with an empty event list instead of null.
        /// </summary>
        public static OverlayData GetOverlayData(ReactionTypes reactionName, Sim actor)
        {
            List<CustomOverlayData> overlayList;
            if (sCustomOverlayData.TryGetValue(reactionName, out overlayList))
            {
                int totalFrequency = 0;
                List<CustomOverlayData> appropriateOverlayList = new List<CustomOverlayData>();
                CASAGSAvailabilityFlags actorAvailability = actor.SimDescription.GetCASAGSAvailabilityFlags();
                foreach (CustomOverlayData data in overlayList)
                {
                    if ((data.SpeciesAvailability & actorAvailability) != 0)
                    {
                        // PostureNone means the row had no posture requirement.
                        if (data.Posture == CommodityKind.PostureNone || actor.Posture.Satisfies(data.Posture, actor))
                        {
                            appropriateOverlayList.Add(data);
                            totalFrequency += data.Frequency;
                        }
                    }
                }

                // If age/species or posture filtered out every entry, nothing is drawn and the
                // method returns null.
                if (appropriateOverlayList.Count > 0)
                {
                    // Example: frequencies 3 and 1 give a total of 4. A draw of 0, 1 or 2 falls
                    // under the running sum of 3 and picks the first entry; a draw of 3 picks the
                    // second.
                    int rand = RandomUtil.GetInt(0, totalFrequency - 1);
                    int tempFrequency = 0;
                    foreach (CustomOverlayData data in appropriateOverlayList)
                    {
                        tempFrequency += data.Frequency;
                        if (rand < tempFrequency)
                        {
                            return data;
                        }
                    }
                }
                return null;
            }
            else
            {
                return new OverlayData(reactionName, new List<int>());
            }
        }

        /// <summary>
        /// A part is free only if neither the interaction mask nor the overlay mask holds any of
        /// its bits; a composite such as All needs every one of its bits free.
        /// </summary>
        private bool PartAvailable(OverlayLevels part)
        {
            return ((part & (mInteractionPartsUsedFlags | mAwarenessPartsUsedFlags)) == 0);
        }

        /// <summary>A reaction aimed at nothing in particular (e.g. a facial expression).</summary>
        public bool PlayReaction(ReactionTypes reaction)
        {
            return PlayReaction(reaction, null);
        }

        /// <summary>
        /// Checks the cache, then plays without yielding.
        /// </summary>
        public bool PlayReaction(ReactionTypes reaction, IGameObject target)
        {
            if (!sReactionEnumToStringCache.ContainsKey(reaction))
            {
                return false;
            }
            return PlayReaction(reaction, target, false);
        }

        public bool PlayReaction(ReactionTypes reaction, IGameObject target, bool yield)
        {
            return PlayReaction(reaction, target, yield, null);
        }

        /// <summary>
        /// Wraps the reaction in an Overlay on the target, which is null when the target is not a
        /// GameObject, passes the value 50, and lets RequestOverlay choose parts at Auto level.
        /// </summary>
        public bool PlayReaction(ReactionTypes reaction, IGameObject target, bool yield, SacsEventHandler eventCallback)
        {
            if (!sReactionEnumToStringCache.ContainsKey(reaction))
            {
                return false;
            }
            OverlayInstance oi = new OverlayInstance(new Overlay(reaction, target as GameObject, 50), this.mOwner, eventCallback);
            return RequestOverlay(oi, yield);
        }

        /// <summary>
        /// Same path, but the instance also gets a jazz state name and animation time; a non-empty
        /// name on the instance makes RequestOverlay demand the whole body.
        /// </summary>
        public bool PlayReaction(ReactionTypes reaction, IGameObject target, bool yield, string jazzStateName, float animationTime)
        {
            if (!sReactionEnumToStringCache.ContainsKey(reaction))
            {
                return false;
            }
            OverlayInstance oi = new OverlayInstance(new Overlay(reaction, target as GameObject, 50), this.mOwner, jazzStateName, animationTime);
            return RequestOverlay(oi, yield);
        }

        public bool RequestOverlay(OverlayInstance oi)
        {
            return RequestOverlay(oi, false);
        }

        public bool RequestOverlay(OverlayInstance oi, bool yield)
        {
            return RequestOverlay(oi, yield, AwarenessLevel.Auto);
        }

        /// <summary>
        /// Refuses when disposed, when the posture disallows overlays, or for ReactionTypes.None.
        /// When the level is neither Auto nor implied by a jazz state, no parts are locked and no
        /// look-at starts; the overlay still plays at the given level, and the call returns false.
        /// </summary>
        public bool RequestOverlay(OverlayInstance oi, bool yield, AwarenessLevel level)
        {
            if (mActiveOverlayInstances == null)
            {
                return false;
            }

            if (!this.mOwner.Posture.AllowsOverlays())
            {
                return false;
            }

            bool success = false;

            if (oi != null)
            {
                if (oi.Overlay.ReactionName == ReactionTypes.None)
                {
                    return false;
                }
                // A jazz state needs every part free. It locks all of them and plays at FullBody;
                // otherwise nothing plays.
                if (oi.JazzStateName != string.Empty)
                {
                    if (PartAvailable(OverlayLevels.All))
                    {   
                        LockPartAndChildren(ref mAwarenessPartsUsedFlags, OverlayLevels.All);
                        level = GetLevelFromParts(OverlayLevels.All);
                        success = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (level == AwarenessLevel.Auto)
                {
                    // Auto tries regions from largest to smallest: whole body, arms with head and
                    // face, head, then face alone. The first free region is locked in the overlay
                    // mask and decides both the play level and the look-at joint filter.
                    OverlayLevels levels;
                    LookAtJointFilter lookAtFilter;

                    if (PartAvailable(OverlayLevels.All))
                    {
                        LockPartAndChildren(ref mAwarenessPartsUsedFlags, OverlayLevels.All);
                        lookAtFilter = LookAtJointFilter.All;
                        levels = OverlayLevels.All;
                        success = true;
                    }
                    else if (PartAvailable(OverlayLevels.BothArmsAndHead))
                    {
                        LockPartAndChildren(ref mAwarenessPartsUsedFlags, OverlayLevels.BothArmsAndHead);
                        lookAtFilter = LookAtJointFilter.Head;
                        levels = OverlayLevels.BothArmsAndHead;
                        success = true;
                    }
                    else if (PartAvailable(OverlayLevels.Head))
                    {
                        LockPartAndChildren(ref mAwarenessPartsUsedFlags, OverlayLevels.Head);
                        lookAtFilter = LookAtJointFilter.Head;
                        // GroupTalk locks the head but plays at PartialLow, the face level.
                        if (oi.Overlay.ReactionName == ReactionTypes.GroupTalk)
                        { 
                            levels = OverlayLevels.Face; 
                        }
                        else
                        {
                            levels = OverlayLevels.Head; 
                        }
                    }
                    else if (PartAvailable(OverlayLevels.Face))
                    {
                        LockPartAndChildren(ref mAwarenessPartsUsedFlags, OverlayLevels.Face);
                        lookAtFilter = LookAtJointFilter.Eyes;
                        levels = OverlayLevels.Face;
                    }
                    else
                    {
                        // With no region free, nothing is locked and the overlay plays at
                        // AwarenessLevel.None, because None's bit matches no region in
                        // GetLevelFromParts.
                        lookAtFilter = LookAtJointFilter.Eyes;
                        levels = OverlayLevels.None;
                    }

                    level = GetLevelFromParts(levels);
                    // A reaction with a look-at target also asks the look-at manager to consider
                    // that target, limited to the joints the chosen region allows.
                    if (oi.Overlay != null && oi.Overlay.LookAtTarget != null)
                    {
                        this.mOwner.LookAtManager.ConsiderReactionLookAt(oi.Overlay.LookAtTarget, oi.Overlay.LookAtPriority, lookAtFilter);
                    }
                }

                // The instance is tracked and subscribed before playback starts, so the completion
                // callback finds it in the list and removes it.
                mActiveOverlayInstances.Add(oi);
                oi.OnOverlayCompleteEvent += OnOverlayCompleteCallback;
                oi.PlayOverlay(level, yield);
            }

            return success;
        }

        /// <summary>
        /// Using kAPNone as the floor stops every overlay without audio whose priority is above it.
        /// </summary>
        public void StopAllOverlays()
        {
            StopOverlaysAbovePriority(AnimationPriority.kAPNone);
        }

        /// <summary>
        /// Stops tracked overlays whose priority is strictly above the given one and leaves any
        /// that have audio playing.
        /// </summary>
        public void StopOverlaysAbovePriority(AnimationPriority priority)
        {
            if (mActiveOverlayInstances != null)
            {
                // Iterates over a copy, so instances that leave the live list during the loop do
                // not break enumeration.
                List<OverlayInstance> loopList = new List<OverlayInstance>(mActiveOverlayInstances);
                foreach (OverlayInstance oi in loopList)
                {
                    if ((int)oi.Overlay.AnimPriority > (int)priority)
                    {
                        if (!oi.HasAudio)
                        {
                            oi.StopOverlay();
                        }
                    }
                }
            }
            // OverlaysEnded fires only if the list is now empty or gone, so any audio overlay left
            // running keeps it from firing.
            if (OverlaysEnded != null)
            {
                if (mActiveOverlayInstances == null || mActiveOverlayInstances.Count == 0)
                {
                    this.OverlaysEnded();
                }
            }
        }

        /// <summary>
        /// SeatedOverlay instances are neither disposed nor unsubscribed here, so they stay tracked
        /// across completions and keep OverlaysEnded from firing. Any other instance is disposed,
        /// dropped from the list and unsubscribed.
        /// </summary>
        public void OnOverlayCompleteCallback(OverlayInstance oi)
        {
            if (oi.Overlay.ReactionName != ReactionTypes.SeatedOverlay)
            {
                if (mActiveOverlayInstances != null)
                {
                    oi.Dispose();
                    mActiveOverlayInstances.Remove(oi);
                }
                oi.OnOverlayCompleteEvent -= OnOverlayCompleteCallback;
            }

            // After disposal the list is null, and the handler is still invoked if it is set.
            if (mActiveOverlayInstances == null || 
                (mActiveOverlayInstances.Count == 0 && OverlaysEnded != null))
            {
                if (OverlaysEnded != null)
                {
                    this.OverlaysEnded();
                }
            }
        }

        /// <summary>
        /// Converts the level into the set of parts the interaction leaves free.
        /// </summary>
        public void UpdateInteractionFreeParts(AwarenessLevel level)
        {
            UpdateInteractionFreeParts(GetPartsFromLevel(level));
        }

        public void UpdateInteractionFreeParts(AwarenessLevel level, AnimationPriority priority)
        {
            UpdateInteractionFreeParts(GetPartsFromLevel(level), priority); 
        }

        /// <summary>
        /// Rebuilds the interaction mask from the complement of the held parts plus Face, so the
        /// face joins the held parts. Example: with Root through LArm held (0x7e), the complement's
        /// only body bit is Head, so only Head is freed and the mask becomes 0x17e.
        /// </summary>
        public void LockFaceParts()
        {
            UpdateInteractionFreeParts((OverlayLevels)~(int)(mInteractionPartsUsedFlags | OverlayLevels.Face));
        }

        /// <summary>
        /// The argument lists free parts: the mask is reset to All and their expansion is cleared.
        /// Example: Partial maps to Default (Head plus Face), leaving 0x7e held. Look-ats are
        /// hidden whenever the head stays held.
        /// </summary>
        private void UpdateInteractionFreeParts(OverlayLevels parts)
        {
            // Start from scratch
            mInteractionPartsUsedFlags = OverlayLevels.All;                              

            FreePartAndChildren(ref mInteractionPartsUsedFlags, parts);

            if (this.mOwner != null)
            {
                if ((mInteractionPartsUsedFlags & OverlayLevels.Head) == 0)
                {
                    Animation.SetLookAtsHidden(this.mOwner.ObjectId, false);
                }
                else
                {
                    Animation.SetLookAtsHidden(this.mOwner.ObjectId, true);
                }
            }
        }

        /// <summary>
        /// The mask is rebuilt only when at most one record exists or this priority is the
        /// strongest on record, so a weaker state machine cannot free parts a stronger one holds.
        /// Look-at visibility is refreshed either way.
        /// </summary>
        private void UpdateInteractionFreeParts(OverlayLevels parts, AnimationPriority priority)
        {
            // Start from scratch
            if (mOverlayLevelRecords.Count <= 1 || mOverlayLevelRecords[0].mPriority == priority)
            {
                mInteractionPartsUsedFlags = OverlayLevels.All;
                FreePartAndChildren(ref mInteractionPartsUsedFlags, parts);
            }

            if (this.mOwner != null)
            {
                if ((mInteractionPartsUsedFlags & OverlayLevels.Head) == 0)
                {
                    Animation.SetLookAtsHidden(this.mOwner.ObjectId, false);
                }
                else
                {
                    Animation.SetLookAtsHidden(this.mOwner.ObjectId, true);
                }
            }
        }

        /// <summary>
        /// Clears the overlay mask bits for the level's parts and their children, so the next
        /// RequestOverlay can use them.
        /// </summary>
        public void FreeOverlayParts(AwarenessLevel level)
        {
            FreeOverlayParts(GetPartsFromLevel(level));
        }

        private void FreeOverlayParts(OverlayLevels parts)
        {
            FreePartAndChildren(ref mAwarenessPartsUsedFlags, parts);
        }

        /// <summary>
        /// Maps an awareness level to the parts it covers. Unknown levels give None, whose
        /// expansion clears no body-part bit.
        /// </summary>
        private static OverlayLevels GetPartsFromLevel(AwarenessLevel level)
        {
            switch (level)
            {
                case AwarenessLevel.FullBody:
                    return OverlayLevels.All;
                case AwarenessLevel.BothArms:
                    return OverlayLevels.BothArmsAndHead;
                case AwarenessLevel.Partial:
                    return OverlayLevels.Default;
                case AwarenessLevel.PartialLow:

                    return OverlayLevels.Face;
                case AwarenessLevel.None:
                case AwarenessLevel.Unset:
                    return OverlayLevels.None;
                default:
                    return OverlayLevels.None;
            }
        }

        /// <summary>
        /// Tests from the largest region down, and a mask must contain every bit of a region to
        /// match it. Head alone reads as Partial, even though GetPartsFromLevel maps Partial back
        /// to Head plus Face.
        /// </summary>
        private static AwarenessLevel GetLevelFromParts(OverlayLevels parts)
        {
            if ((parts & OverlayLevels.All) == OverlayLevels.All)
            {
                return AwarenessLevel.FullBody;
            }
            else if ((parts & OverlayLevels.BothArmsAndHead) == OverlayLevels.BothArmsAndHead)
            {
                return AwarenessLevel.BothArms;
            }
            else if ((parts & OverlayLevels.Head) == OverlayLevels.Head)
            {
                return AwarenessLevel.Partial;
            }
            else if ((parts & OverlayLevels.Face) == OverlayLevels.Face)
            {
                return AwarenessLevel.PartialLow;
            }
            else {
                return AwarenessLevel.None;
            }
        }

        /// <summary>
        /// Handles the overlay level event. The event id is the level, and the sender's default
        /// priority keys the record that replaces any earlier one at that priority.
        /// </summary>
        public void InteractionPartLevelCallback(StateMachineClient sender, IEvent evt)
        {
            AwarenessLevel level = AwarenessLevel.Unset;
            AnimationPriority priority = sender.DefaultPriority;
            level = (AwarenessLevel)evt.EventId;

            mOverlayLevelRecords.RemoveAll(new OverlayLevelRecordRemoveHelper(priority).Predicate);

            OverlayLevelRecord record;

            record = new OverlayLevelRecord();

            record.mPriority = priority;
            record.mOverlayLevel = level;
            mOverlayLevelRecords.Add(record);
            mOverlayLevelRecords.Sort();

            // Keeps the mask from before the update for the comparison below.
            OverlayLevels newParts = mInteractionPartsUsedFlags;
            UpdateInteractionFreeParts(GetPartsFromLevel(level), priority);
            // The masks are compared as integers: overlays above this priority stop only when the
            // new mask exceeds both None and the old mask. Example: when this is the strongest
            // record, moving from Partial (0x7e held) to level None (0x1fe held) stops them.
            if (mInteractionPartsUsedFlags > OverlayLevels.None)
            {
                if (mInteractionPartsUsedFlags > newParts)
                {
                    StopOverlaysAbovePriority(priority);
                }
            }
        }

        /// <summary>
        /// Handles the not-using-level event. It intersects the interaction mask with the parts of
        /// each record at the sender's priority and then drops those records, so only bits common
        /// to those levels stay held.
        /// </summary>
        public void ClearInteractionPartLevelCallback(StateMachineClient sender, IEvent evt)
        {
            List<OverlayLevelRecord> records = mOverlayLevelRecords.FindAll(new OverlayLevelRecordRemoveHelper(sender.DefaultPriority).Predicate);
            if (records != null)
            {
                foreach (OverlayLevelRecord record in records)
                {
                    OverlayLevels tempParts = GetPartsFromLevel(record.mOverlayLevel);
                    mInteractionPartsUsedFlags &= tempParts;
                }
            }

            mOverlayLevelRecords.RemoveAll(new OverlayLevelRecordRemoveHelper(sender.DefaultPriority).Predicate);
        }

        /// <summary>
        /// Clears the part together with the parts that hang off it, as expanded by
        /// PartToChildAndParentFlags.
        /// </summary>
        private void FreePartAndChildren(ref OverlayLevels flag, OverlayLevels part)
        {
            flag &= ~PartToChildAndParentFlags(part);
        }

        /// <summary>
        /// Sets the part and its dependent parts in the given mask.
        /// </summary>
        private void LockPartAndChildren(ref OverlayLevels flag, OverlayLevels part)
        {
            flag |= PartToChildAndParentFlags(part);
        }

        /// <summary>
        /// Expands a mask along the body chain. Root covers everything, and each spine joint covers
        /// itself, the joints above it, and the arms, head and face. Only the bit nearest the root
        /// counts: Spine1 gives 0x1f8. When no root or spine bit is set, the arm, head and face
        /// bits are copied one by one, and Head does not bring Face. None and All map to
        /// themselves.
        /// </summary>
        private OverlayLevels PartToChildAndParentFlags(OverlayLevels parts)
        {
            OverlayLevels levels = OverlayLevels.Unset;
            if (parts == OverlayLevels.None)
            {
                levels = OverlayLevels.None;
            }
            else if (parts == OverlayLevels.All)
            {
                levels = OverlayLevels.All;
            }
            else if ((parts & OverlayLevels.Root) > 0)
            {
                levels |= OverlayLevels.All;
            }
            else if ((parts & OverlayLevels.Spine0) > 0)
            {
                levels |= OverlayLevels.Spine0 |OverlayLevels.Spine1 | OverlayLevels.Spine2 | OverlayLevels.RArm | OverlayLevels.LArm | OverlayLevels.Head | OverlayLevels.Face;
            }
            else if ((parts & OverlayLevels.Spine1) > 0)
            {
                levels |= OverlayLevels.Spine1 | OverlayLevels.Spine2 | OverlayLevels.RArm | OverlayLevels.LArm | OverlayLevels.Head | OverlayLevels.Face;
            }
            else if ((parts & OverlayLevels.Spine2) > 0)
            {
                levels |= OverlayLevels.Spine2 | OverlayLevels.RArm | OverlayLevels.LArm | OverlayLevels.Head | OverlayLevels.Face;
            }
            else
            {
                if ((parts & OverlayLevels.RArm) > 0)
                {
                    levels |= OverlayLevels.RArm;
                }
                if ((parts & OverlayLevels.LArm) > 0)
                {
                    levels |= OverlayLevels.LArm; 
                }
                if ((parts & OverlayLevels.Head) > 0)
                {
                    levels |= OverlayLevels.Head;
                }
                if ((parts & OverlayLevels.Face) > 0)
                {
                    levels |= OverlayLevels.Face;
                }
            }

            return levels;
        }

        /// <summary>
        /// Must run before any PlayReaction, because it also builds the name cache. Each row of the
        /// Overlay table adds entries under its reaction, and rows whose Overlay name does not
        /// parse are skipped.
        /// </summary>
        public static void CreateOverlayTable()
        {
            CreateReactionEnumToStringCache();
            XmlDbData data = XmlDbData.ReadData("Awareness");
            XmlDbTable table = data.Tables["Overlay"];
            foreach (XmlDbRow row in table.Rows)
            {
                object value;
                if (ParserFunctions.TryParseEnumType(typeof(ReactionTypes), row.GetString("Overlay"), out value, true))
                {
                    ReactionTypes reaction = (ReactionTypes)value;
                    int frequency = row.GetInt("Frequency");
                    string animName = row.GetString("AnimName");
                    ProductVersion productVersion;
                    // BaseGame is passed as the fallback product version.
                    row.TryGetEnum<ProductVersion>("ProductVersion", out productVersion, ProductVersion.BaseGame);
                    string jazzGraph = row.GetString("JazzGraph");
                    int[] loopCounts = null;
                    string loopCountString = row.GetString("LoopCounts");
                    // LoopCounts stays null when the column is empty or does not parse as
                    // comma-separated integers.
                    if (!string.IsNullOrEmpty(loopCountString))
                    {
                        List<int> parsedValues;
                        if (ParserFunctions.ParseCommaSeperatedInt(loopCountString, out parsedValues))
                        {
                            loopCounts = parsedValues.ToArray();
                        }
                    }
                    string enterState = row.GetString("EnterState");
                    string faceStateName = row.GetString("OverlayFace");
                    string headStateName = row.GetString("OverlayHead");
                    string armsAndHeadStateName = row.GetString("OverlayArmsAndHead");
                    string torsoStateName = row.GetString("OverlayTorso");
                    string exitState = row.GetString("ExitState");
                    bool hasAudio = row.GetBool("HasAudio");
                    bool facialIdle = row.GetBool("FacialIdle");
                    bool allowLookAt = row.GetBool("AllowLookAt");

                    CommodityKind[] reqPostures = null;
                    string[] postureStrings = null;

                    // A comma list of postures becomes one entry per posture below, with
                    // PostureNone passed as the fallback for names that fail to parse.
                    ParserFunctions.ParseCommaSeparatedString(row.GetString("RequiredPosture"), out postureStrings);
                    if (postureStrings != null)
                    {
                        reqPostures = new CommodityKind[postureStrings.Length];
                        for (int i = 0; i < postureStrings.Length; i++)
                        {
                            ParserFunctions.TryParseEnum<CommodityKind>(postureStrings[i], out reqPostures[i], CommodityKind.PostureNone);
                        }
                    }

                    CASAGSAvailabilityFlags availability = ParserFunctions.ParseAllowableAgeSpecies(row.GetString("AgeSpeciesAvailability"));

                    List<int> xEvents;
                    ParserFunctions.ParseCommaSeperatedInt(row.GetString("Xevents"), out xEvents);

                    if (!sCustomOverlayData.ContainsKey(reaction))
                    {
                        sCustomOverlayData.Add(reaction, new List<CustomOverlayData>());
                    }
                    // One copy per required posture lets GetOverlayData match any of them. Each
                    // copy carries the row's full frequency, so a Sim whose posture satisfies two
                    // listed postures weighs that row twice.
                    if (reqPostures != null)
                    {
                        for (int i = 0; i < reqPostures.Length; i++)
                        {
                            sCustomOverlayData[reaction].Add(new CustomOverlayData(reaction,
                                                                             null,
                                                                             AnimationPriority.kAPSpecial,
                                                                             frequency,
                                                                             animName,
                                                                             jazzGraph,
                                                                             loopCounts,
                                                                             enterState,
                                                                             faceStateName,
                                                                             headStateName,
                                                                             armsAndHeadStateName,
                                                                             torsoStateName,
                                                                             exitState,
                                                                             hasAudio,
                                                                             facialIdle,
                                                                             allowLookAt,
                                                                             xEvents,
                                                                             productVersion,
                                                                             availability,
                                                                             reqPostures[i]));
                        }
                    }
                    else
                    {
                        // A row without postures gets a single entry with PostureNone, which
                        // matches any posture.
                        sCustomOverlayData[reaction].Add(new CustomOverlayData(reaction,
                                                                         null,
                                                                         AnimationPriority.kAPSpecial,
                                                                         frequency,
                                                                         animName,
                                                                         jazzGraph,
                                                                         loopCounts,
                                                                         enterState,
                                                                         faceStateName,
                                                                         headStateName,
                                                                         armsAndHeadStateName,
                                                                         torsoStateName,
                                                                         exitState,
                                                                         hasAudio,
                                                                         facialIdle,
                                                                         allowLookAt,
                                                                         xEvents,
                                                                         productVersion,
                                                                         availability,
                                                                         CommodityKind.PostureNone));
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each enum value with its name by index, since Enum.GetValues and Enum.GetNames
        /// return them in the same order.
        /// </summary>
        private static void CreateReactionEnumToStringCache()
        {
            Array enumValues = Enum.GetValues(typeof(ReactionTypes));
            string[] enumNames = Enum.GetNames(typeof(ReactionTypes));

            int count = enumValues.Length;
            sReactionEnumToStringCache = new Dictionary<ReactionTypes, string>(count);
            for (int i = 0; i < count; i++)
            {
                sReactionEnumToStringCache.Add((ReactionTypes)enumValues.GetValue(i), enumNames[i]);
            }
        }
    }
}
