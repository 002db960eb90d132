/*
 * Manages snubbing between sims. A repeating global alarm may pick, for each selectable teen in
 * the active household, one NPC teen who dislikes them enough and start that NPC snubbing them.
 * Each snubbing sim owns a SnubManager whose reaction broadcaster gives nearby targets the
 * BeingIgnored buff while the snub start time stored on their shared Relationship is recent
 * enough. StartSnubbing and StopSnubbing keep four things in step: the list of target ids, those
 * start times, the broadcaster and the "IsSnubbing" topic. Age transitions and an NPC timeout
 * alarm end snubs, and InterruptSocial turns positive socials aimed at a snubber into a forced
 * "Snub Response".
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    [Persistable]
    public class SnubManager
    {
        [Tunable, TunableComment("Reaction broadcast tuning for giving, updating, and removing snub buff.")]
        public static readonly ReactionBroadcasterParams kSnubEffectBroadcastParams = new ReactionBroadcasterParams();

        [Tunable, TunableComment("Number of hours a sim will be snubbed for.")]
        public static readonly int kSnubDurationHours = 12*4;

        [Tunable, TunableComment("Positive float.  The number of hours between each time the snub alarm goes off.  The first alarm of the day is set to midnight.")]
        public static readonly float kSnubAlarmFrequencyInHours = 4;

        [Tunable, TunableComment("Positive int.  The maximum number of NPCs that are allowed to snub a selectable sim at the same time.")]
        public static readonly int kMaximumNumberOfNPCSnubbers = 5;

        [Tunable, TunableComment("The chance that selectable sim will be randomly snubbed by an NPC. (0 to 100)")]
        public static readonly int kChanceOfSnub = 20;

        [Tunable, TunableComment("Liking threshold for mean sims to snub. (-100 to 100)")]
        public static readonly float kMeanSnubberLikingThreshold = 50.0f;

        [Tunable, TunableComment("Liking threshold for neutral sims to snub. (-100 to 100)")]
        public static readonly float kNeutralSnubberLikingThreshold = 0.0f;

        [Tunable, TunableComment("Liking threshold for friendly sims to snub. (-100 to 100)")]
        public static readonly float kFriendlySnubberLikingThreshold = -50.0f;

        [Tunable, TunableComment("Traits of mean sims.")]
        public static TraitNames[] kMeanTraits = { TraitNames.MeanSpirited, TraitNames.Childish, TraitNames.Evil, TraitNames.OverEmotional, TraitNames.Snob, TraitNames.Diva};

        [Tunable, TunableComment("Traits of friendly sims.")]
        public static TraitNames[] kFriendlyTraits = { TraitNames.Carefree, TraitNames.Friendly, TraitNames.Good };

        [Tunable, TunableComment("If a sim you are snubbing is near an object then you don't want to interact with that object.  This is the distance (squared) that is considered \"near\" the object.")]
        public static readonly int kAutonomousInteractionLimiterDistanceSqr = 9;

        [Tunable, TunableComment("Multiplier for the likelihood that a sim will interact with an object near a sim they are snubbing.")]
        public static readonly float kAutonomousInteractionLimiterMultiplier = .5f;

        [Tunable, TunableComment("The chance apologizing when snubbed will be successful. (0 to 100)")]
        public static readonly int kChanceOfSnubApologySuccess = 50;

        /// <summary>
        /// Non-null while this sim is actively snubbing. The rest of the class uses it as the guard
        /// for starting, stopping and counting snubbers.
        /// </summary>
        public ReactionBroadcaster mSnubEffectBroadcaster = null;
        private Sim mOwner;

        /// <summary>
        /// Shared by every manager and registered as NeverPersisted, so the alarm exists only after
        /// DailyAlarmStartup has run in the current session.
        /// </summary>
        private static AlarmHandle mNPCDailySnubAlarmHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Holds SimDescriptionIds rather than Sim references. It is null, not empty, when there
        /// are no targets, and IsSnubbing reads it instead of the broadcaster.
        /// </summary>
        private List<ulong> mListOfSnubTargets;
        public List<ulong> ListOfSnubTargets { get { return mListOfSnubTargets; } set { mListOfSnubTargets = value; } }
        private DateAndTime mBroadcasterStartTime = new DateAndTime(0);
        protected AlarmHandle mNPCSnubTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;

        private SnubManager()
        { }
        public SnubManager(Sim sim)
        {
            this.mOwner = sim;
            // The listener fires for every sim's age transition, not only the owner's.
            // OnSimAgeTransition tells the two cases apart.
            EventTracker.AddListener(EventTypeId.kSimAgeTransition, this.OnSimAgeTransition);
        }

        public static void DailyAlarmStartup()
        {
            // The first firing is requested at a 0-hour delay, and later ones repeat every
            // kSnubAlarmFrequencyInHours (4 hours by default).
            mNPCDailySnubAlarmHandle = AlarmManager.Global.AddAlarmRepeating(0, TimeUnit.Hours, OnDailyAlarm, kSnubAlarmFrequencyInHours, TimeUnit.Hours, "Snub - Daily Alarm", AlarmType.NeverPersisted, null);
        }
        public static void DailyAlarmShutdown()
        {
            AlarmManager.Global.RemoveAlarm(mNPCDailySnubAlarmHandle);
            mNPCDailySnubAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        public static void OnDailyAlarm()
        {
            Household house = Household.ActiveHousehold;
            if (house == null)
            {
                return;
            }
            foreach (Sim sim in house.Sims)
            {
                // Starts at 101, above the -100 to 100 liking range, so the first qualifying
                // relationship always becomes the current pick.
                float minLiking = 101;
                Sim worstNPC = null;
                int currentSnubberCount = 0;
                // A teen who fails the 20% roll is skipped for this tick entirely: no snubber
                // count, no candidate.
                if (sim.IsSelectable && sim.SimDescription.Teen && RandomUtil.RandomChance(kChanceOfSnub))
                {
                    foreach (Relationship r in Relationship.GetRelationships(sim))
                    {
                        Sim otherSim = r.GetOtherSim(sim);
                        if (otherSim != null && !otherSim.IsSelectable)
                        {
                            // An NPC that already has a broadcaster is never a new candidate. It
                            // only counts toward the cap if this teen is in its target list.
                            if (otherSim.mSnubManager != null && otherSim.mSnubManager.mSnubEffectBroadcaster != null)
                            {
                                if (otherSim.mSnubManager.ListOfSnubTargets.Contains(sim.SimDescription.SimDescriptionId))
                                {
                                    ++currentSnubberCount;
                                }
                            }
                            else if (otherSim.SimDescription.Teen)
                            {
                                OccultImaginaryFriend occultIf;
                                // Imaginary friends are excluded unless they have become real.
                                if (!OccultImaginaryFriend.TryGetOccultFromSim(otherSim, out occultIf) || occultIf.IsReal)
                                {
                                    bool isMean = otherSim.TraitManager.HasAnyElement(kMeanTraits);
                                    bool isFriendly = otherSim.TraitManager.HasAnyElement(kFriendlyTraits);

                                    // if they're balanced OR they're not balanced and don't have any of the traits
                                    if (isMean && isFriendly || !isMean && !isFriendly) // Neutral sims who have both friendly and mean traits or sims who don't have any
                                    {
                                        if (r.LTR.Liking <= kNeutralSnubberLikingThreshold && r.LTR.Liking < minLiking)
                                        {
                                            minLiking = r.LTR.Liking;
                                            worstNPC = otherSim;
                                        }
                                    }
                                    else if (isMean) // mean sims
                                    {
                                        if (r.LTR.Liking <= kMeanSnubberLikingThreshold && r.LTR.Liking < minLiking)
                                        {
                                            minLiking = r.LTR.Liking;
                                            worstNPC = otherSim;
                                        }
                                    }
                                    else if (isFriendly) // friendly sims
                                    {
                                        if (r.LTR.Liking <= kFriendlySnubberLikingThreshold && r.LTR.Liking < minLiking)
                                        {
                                            minLiking = r.LTR.Liking;
                                            worstNPC = otherSim;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // At most one new snubber is started per teen per tick. That is the NPC with
                    // the lowest qualifying liking.
                    if (worstNPC != null && currentSnubberCount < kMaximumNumberOfNPCSnubbers)
                    {
                        SnubManager.StartSnubbing(worstNPC, sim);
                    }
                }
            }
        }
        /// <summary>
        /// Called by the NPC timeout alarm. It only tears down the broadcaster and the alarm,
        /// leaving the target list and relationship start times as they are.
        /// </summary>
        public void OnSnubTimeout()
        {
            this.StopSnubBroadcaster();
        }
        private static void EnterSnubBuffCallback(Sim target, ReactionBroadcaster rb)
        {
            Sim actor = rb.BroadcastingObject as Sim;
            Relationship rel = Relationship.Get(actor, target, false);
            if (rel != null)
            {
                DateAndTime snubStartTime;
                // Slot 0 holds the snub start time when the snubber is SimDescriptionA of the
                // relationship, and slot 1 otherwise. Every method here indexes it the same way.
                if (rel.SimDescriptionA == actor.SimDescription)
                {
                    snubStartTime = rel.mSnubStartTime[0];
                }
                else
                {
                    snubStartTime = rel.mSnubStartTime[1];
                }
                // Zero ticks means no active snub from this actor. Example: a snub started 10
                // hours ago is under 48 hours, so the buff is added, tagged with the snubber's id.
                if (snubStartTime.Ticks > 0)
                {
                    if ((SimClock.CurrentTime() - snubStartTime).Ticks >= SimClock.ConvertToTicks(kSnubDurationHours, TimeUnit.Hours))
                    {
                        snubStartTime.Ticks = 0;
                    }
                    else
                    {
                        target.BuffManager.AddElement(BuffNames.BeingIgnored, Origin.FromBeingSnubbed, actor.SimDescription.SimDescriptionId);
                    }
                }
            }
        }
        private static void ExitSnubBuffCallback(Sim target, ReactionBroadcaster rb)
        {
            Sim Actor = rb.BroadcastingObject as Sim;
            if (Actor != null)
            {
                // The removal is keyed by the snubber's id, so BeingIgnored buffs from other
                // snubbers on the same target are left alone.
                target.BuffManager.RemoveElement(BuffNames.BeingIgnored, Actor.SimDescription.SimDescriptionId);
            }
        }

        private ListenerAction OnSimAgeTransition(Event e)
        {
            if (!(e is SimDescriptionEvent))
            {
                return ListenerAction.Keep;
            }
            SimDescriptionEvent simDesc = e as SimDescriptionEvent;
            // If the owner aged, all of its snub start times are zeroed and its broadcaster stops.
            // If another sim aged, the owner stops snubbing that sim, if it was.
            if (simDesc.SimDescription == this.mOwner.SimDescription)
            {
                // null out snub start times so we don't hit the timeout
                foreach (Relationship r in Relationship.GetRelationships(this.mOwner))
                {
                    if (r.SimDescriptionA == this.mOwner.SimDescription)
                    {
                        r.mSnubStartTime[0].Ticks = 0;
                    }
                    else
                    {
                        r.mSnubStartTime[1].Ticks = 0;
                    }
                }
                this.mOwner.mSnubManager.StopSnubBroadcaster();
            }
            else
            {
                SnubManager.StopSnubbing(this.mOwner, simDesc.SimDescription);
            }
            // Always keeps the listener, so the manager keeps reacting to later age transitions.
            return ListenerAction.Keep;
        }

        public static bool StartSnubbing(Sim Actor, Sim Target)
        {
            if (Actor.mSnubManager == null)
            {
                // The manager is created lazily on the first snub, so sims that never snub carry
                // none.
                Actor.mSnubManager = new SnubManager(Actor);
            }
            // Passing true creates the relationship if the two sims have none, so a start time
            // always has somewhere to go.
            Relationship rel = Relationship.Get(Actor, Target, true);
            if (Actor.SimDescription == rel.SimDescriptionA)
            {
                // Restarting a snub overwrites the start time, which restarts the 48-hour buff
                // window.
                rel.mSnubStartTime[0] = SimClock.CurrentTime();
            }
            else
            {
                rel.mSnubStartTime[1] = SimClock.CurrentTime();
            }

            if (Actor.mSnubManager.mSnubEffectBroadcaster == null)
            {
                Actor.mSnubManager.StartSnubBroadcaster();
            }

            if (Actor.mSnubManager.mListOfSnubTargets == null)
            {
                // The topic is added only when the list is first created, mirroring its removal in
                // StopSnubbing when the list empties.
                ActiveTopic.AddToSim(Actor, "IsSnubbing");
                Actor.mSnubManager.mListOfSnubTargets = new List<ulong>();
            }
            // The id is added only once, so a single StopSnubbing fully removes the target.
            if (!Actor.mSnubManager.mListOfSnubTargets.Contains(Target.SimDescription.SimDescriptionId))
            {
                Actor.mSnubManager.mListOfSnubTargets.Add(Target.SimDescription.SimDescriptionId);
            }

            // Passing true also cancels the interaction at the head of the actor's queue if it is
            // a social aimed at the target.
            CancelInteractionsBetweenSnubberAndSnubbee(Actor, Target, true);
            
            if (Actor.IsNPC)
            {
                // Add-or-reset means each new snub by an NPC pushes the shared timeout back to a
                // full kSnubDurationHours.
                Actor.AddOrResetAlarm(ref Actor.mSnubManager.mNPCSnubTimeoutAlarmHandle, kSnubDurationHours, TimeUnit.Hours, Actor.mSnubManager.OnSnubTimeout, "Snub - Timeout", AlarmType.AlwaysPersisted);
            }

            if (Target.IsSelectable)
            {
                // The first notice goes through the actor and appears only if the target is
                // selectable. The FirstSnubTNS notice goes through the target.
                Actor.ShowTNSIfSelectable(TNSNames.SimHasBegunSnubbing, Actor, Target, Actor, Target);
            }
            Target.ShowTNSIfSelectable(TNSNames.FirstSnubTNS, Actor, Target, Actor, Target);
            EventTracker.SendEvent(EventTypeId.kSnubStarted, Actor, Target);
            return true;
        }

        public void StartSnubBroadcaster()
        {
            // Guarded so a second call cannot replace, and orphan, a live broadcaster.
            if (mSnubEffectBroadcaster == null)
            {
                mSnubEffectBroadcaster = new ReactionBroadcaster(mOwner, kSnubEffectBroadcastParams, new ReactionBroadcaster.BroadcastCallback(EnterSnubBuffCallback), new ReactionBroadcaster.BroadcastCallback(ExitSnubBuffCallback));                
            }
        }
        public static bool StopSnubbing(Sim Actor, SimDescription TargetDescription)
        {
            // May be null when the target is not instantiated. Then only the relationship state is
            // changed.
            Sim Target = TargetDescription.CreatedSim;
            if (Actor.mSnubManager == null)
            {
                return false;
            }
            Relationship rel = Relationship.Get(Actor.SimDescription, TargetDescription, false);
            if (rel == null)
            {
                return false;
            }
            if (Target != null)
            {
                Target.BuffManager.RemoveElement(BuffNames.BeingIgnored, Actor.SimDescription.SimDescriptionId);
            }
            // The start time is cleared before the broadcaster check, so it is reset even on the
            // false return below.
            if (Actor.SimDescription == rel.SimDescriptionA)
            {
                rel.mSnubStartTime[0].Ticks = 0;
            }
            else
            {
                rel.mSnubStartTime[1].Ticks = 0;
            }

            // Returns false without touching the target list when the broadcaster is already gone,
            // for example after the NPC timeout.
            if (Actor.mSnubManager.mSnubEffectBroadcaster == null)
            {
                return false;
            }
            Actor.mSnubManager.mListOfSnubTargets.Remove(TargetDescription.SimDescriptionId);

            // When the last target goes, the list is nulled, the broadcaster and its alarm are
            // torn down, and the topic is removed, all together.
            if (Actor.mSnubManager.mListOfSnubTargets.Count == 0)
            {
                Actor.mSnubManager.mListOfSnubTargets = null;
                Actor.mSnubManager.StopSnubBroadcaster();
                ActiveTopic.RemoveTopicFromSim(Actor, "IsSnubbing");
            }
            
            return true;
        }

        public void StopSnubBroadcaster()
        {
            if (mSnubEffectBroadcaster != null)
            {
                mSnubEffectBroadcaster.Dispose();
                mSnubEffectBroadcaster = null;
                // The timeout alarm is removed along with the broadcaster, so a later
                // OnSnubTimeout cannot fire for a snub that already ended.
                mOwner.RemoveAlarm(mNPCSnubTimeoutAlarmHandle);
                mNPCSnubTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }
        public static bool IsSnubbing(Sim Actor, SimDescription TargetDescription)
        {
            // Any missing manager, null list or absent id counts as not snubbing.
            if (Actor.mSnubManager == null || Actor.mSnubManager.mListOfSnubTargets == null || !Actor.mSnubManager.mListOfSnubTargets.Contains(TargetDescription.SimDescriptionId))
            {
                return false;
            }
            return true;
        }

        public static bool InterruptSocial(SocialInteractionA socialInteractionA)
        {
            Sim actor = socialInteractionA.Actor;
            Sim target = socialInteractionA.Target;
            // Sims performing a service are never interrupted, in either role.
            if (!actor.IsPerformingAService && !target.IsPerformingAService)
            {
                CommodityData commodityData = CommodityData.Get(ActionData.IntendedCommodity(socialInteractionA.ActionData.Key));
                // Only socials whose intended commodity is positive trigger this, and only when
                // the target is snubbing the actor, not the reverse.
                if ((commodityData != null) && commodityData.mIsPositive && SnubManager.IsSnubbing(target, actor.SimDescription))
                {
                    // Passing false spares the actor's first queued interaction. Every later
                    // queued social toward the snubber is cancelled before the forced response.
                    SnubManager.CancelInteractionsBetweenSnubberAndSnubbee(actor, target, false);
                    // The forced response uses the priority level of the interrupted social.
                    Sim.ForceSocial(actor, target, "Snub Response", socialInteractionA.GetPriority().Level, false, true, true);
                    return true;
                }
            }
            return false;
        }

        private static void CancelInteractionsBetweenSnubberAndSnubbee(Sim Actor, Sim Target, bool testIncludesFirstInteraction)
        {
            // Indices are collected first because cancelling while enumerating would change the
            // queue being iterated.
            List<int> indiciesToRemove = new List<int>();
            int interactionIndex = 0;
            foreach (InteractionInstance ii in Actor.InteractionQueue.InteractionList)
            {
                if (testIncludesFirstInteraction || interactionIndex != 0)
                {
                    SocialInteraction si = ii as SocialInteraction;
                    if (si != null && si.Target == Target)
                    {
                        indiciesToRemove.Add(interactionIndex);
                    }
                }
                ++interactionIndex;
            }
            // Cancels from the highest index down, so earlier removals don't shift later ones.
            // With matches at 1 and 3, index 3 goes first and then 1.
            for (int i = indiciesToRemove.Count - 1; i >= 0; --i)
            {
                Actor.InteractionQueue.CancelNthInteraction(indiciesToRemove[i]);
            }
        }
    }
}
