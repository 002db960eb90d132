/*
 * Most paths end by putting an interaction on the sim's interaction queue or by driving a SACS
 * state machine. Every reaction overload funnels into one PlayReaction, which builds a
 * ReactionInteraction and either appends it or adds it next, depending on the speed flags. Solo
 * clips run through a state machine acquired and disposed per call. Two sims acting together share
 * the level, target and role fields here; each one polls its partner's level until it reaches a
 * step. Sleeping toggles look-ats and sends fall-asleep and woke-up events. Kill queues the death
 * interaction next.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Actors
{
    // What the sim does on its own: reactions, solo animations, balloons, the interactions
    // it offers to others, synchronisation with another sim, sleeping and dying.
    public partial class Sim
    {
        /// <summary>
        /// Timeout handed to reactions through ReactionDefaultTimeout. Each ReactionInteraction
        /// gets it together with the current sim clock time as its start.
        /// </summary>
        public static float kReactionTimeout = 30f;
        public static int LookAtPriorityForSocializingSim = 5;
        public static int LookAtInterestingnessOfTargetWhenRunningTransition = 1;
        public static float AutonomyThoughtBalloonPercentageChance = 10f;

        // The engine's sound system asks this for each sound a sim makes: the sim's age, voice pitch and gender.
        public static void AudioEventModifier(ulong objectId, ref string name, out float age, out float voicePitchModifier, out uint flags)
        {
            Sim sim = new ObjectGuid(objectId).ObjectFromId<Sim>();
            // These defaults hold when the id resolves to no Sim, or to one without a description:
            // age 0, pitch 0.5 and flags 0.
            age = 0f;
            voicePitchModifier = 0.5f;
            flags = 0u;
            if (sim != null && sim.SimDescription != null)
            {
                // The age enum is cast through uint to float, so the engine gets its numeric
                // value. The flags carry the gender enum's number in the same way.
                age = (float)(uint)sim.SimDescription.Age;
                voicePitchModifier = sim.SimDescription.VoicePitchModifier;
                flags = (uint)sim.SimDescription.Gender;
            }
        }

        // Skill sounds get the sim's best skill level as a suffix, as object sounds get their quality.
        public static void AudioEventSkillModifier(ulong objectId, ref string name, out int skillLevel)
        {
            Sim sim = new ObjectGuid(objectId).ObjectFromId<Sim>();
            skillLevel = 0;
            if (sim != null && sim.SkillManager != null)
            {
                // This is the highest level across all of the sim's skills. It stays 0 when the
                // sim or its skill manager is missing, or when the sim has no skills.
                foreach (Skill skill in sim.SkillManager.List)
                {
                    skillLevel = Math.Max(skillLevel, skill.SkillLevel);
                }
            }
            // The suffix is always appended: a best level of 7 turns name into name_7, and a sim
            // with no skills gives name_0.
            name += "_" + skillLevel;
        }

        /// <summary>
        /// The interactions offered when the sim targets itself. AddSoloInteraction keeps at most
        /// one pair per definition.
        /// </summary>
        private List<InteractionObjectPair> mSoloInteractions = new List<InteractionObjectPair>();
        /// <summary>
        /// Extra interactions this sim offers as a target, kept per actor. Each actor's list only
        /// grows until RemoveSituationSpecificInteractions drops the whole list.
        /// </summary>
        private Dictionary<Sim, List<InteractionObjectPair>> mSituationSpecificInteractions = new Dictionary<Sim, List<InteractionObjectPair>>();
        /// <summary>
        /// The partner sim reads the level in WaitForSynchronizationLevelWithSim.
        /// ClearSynchronizationData resets all three fields together.
        /// </summary>
        private SyncLevel mSynchronizationLevel = SyncLevel.NotStarted;
        private Sim mSynchronizationTarget;
        private SyncRole mSynchronizationRole;
        private bool mIsSleeping;
        /// <summary>
        /// Elapsed hour at which the sim last fell asleep; waking subtracts it to get the length of
        /// the sleep.
        /// </summary>
        private float mSleepStartHours;
        private bool mSocialsDisabled;
        private bool mAutonomousInteractionsDisabled;

        public float ReactionDefaultTimeout
        {
            get { return kReactionTimeout; }
        }

        // A sim reacts when it is awake, free to overlay a reaction, and the autonomy
        // setting for its kind is at least the level the reaction asks for.
        public bool CanReact(AutonomyLevel level)
        {
            if (!CanIndividualSimReact || IsSleeping || HasBeenDestroyed || Posture == null || !Posture.AllowsReactionOverlay())
            {
                return false;
            }
            // AutonomyRestrictions gives separate settings for humans and for other sims.
            // Selectable sims stop reacting at OffForSelectableSims, and every sim stops at
            // OffForAllSims.
            AutonomyLevel current = AutonomyRestrictions.GetLevel(IsHuman);
            if (IsSelectable && current == AutonomyLevel.OffForSelectableSims)
            {
                return false;
            }
            // This relies on the enum's order: a reaction that asks for a level above the current
            // setting is refused.
            return current != AutonomyLevel.OffForAllSims && current >= level;
        }

        public bool PlayReaction(ReactionTypes reaction, ReactionSpeed speed)
        {
            // The short overloads fill in High priority, no look-at target, no balloon or icon, a
            // neutral axis, no callbacks, no routing and ReactionDefaultTimeout.
            return PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), null, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, speed, null, null, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, ReactionSpeed speed, PlayReactionCallback beforeCallback, PlayReactionCallback afterCallback)
        {
            return PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), null, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, speed, beforeCallback, afterCallback, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, GameObject lookAtTarget, ReactionSpeed speed)
        {
            return PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), lookAtTarget, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, speed, null, null, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, GameObject lookAtTarget, ThoughtBalloonAxis axis, ReactionSpeed speed)
        {
            return PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), lookAtTarget, string.Empty, ResourceKey.kInvalidResourceKey, axis, speed, null, null, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, string thoughtBalloon, ThoughtBalloonAxis axis, ReactionSpeed speed)
        {
            return PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), null, thoughtBalloon, ResourceKey.kInvalidResourceKey, axis, speed, null, null, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, InteractionPriority priority, GameObject lookAtTarget, ReactionSpeed speed)
        {
            return PlayReaction(reaction, priority, lookAtTarget, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, speed, null, null, false, ReactionDefaultTimeout);
        }

        public bool PlayReaction(ReactionTypes reaction, InteractionPriority priority, GameObject lookAtTarget, ThoughtBalloonAxis axis, ReactionSpeed speed)
        {
            return PlayReaction(reaction, priority, lookAtTarget, string.Empty, ResourceKey.kInvalidResourceKey, axis, speed, null, null, false, ReactionDefaultTimeout);
        }

        // Reactions run as a ReactionInteraction: right away when asked to be immediate, else
        // queued after what the sim is doing.
        public bool PlayReaction(ReactionTypes reaction, InteractionPriority priority, GameObject lookAtTarget, string thoughtBalloon, ResourceKey iconKey, ThoughtBalloonAxis axis, ReactionSpeed speed, PlayReactionCallback beforeCallback, PlayReactionCallback afterCallback, bool routeToTarget, float timeout, bool useIconKey, bool watch)
        {
            // iconKey is passed through only when useIconKey is set; otherwise the invalid key is
            // used.
            bool played = PlayReaction(reaction, priority, lookAtTarget, thoughtBalloon, useIconKey ? iconKey : ResourceKey.kInvalidResourceKey, axis, speed, beforeCallback, afterCallback, routeToTarget, timeout);
            // The watch flag goes only to a ReactionInteraction found at the head of the queue
            // after a successful add. If something else heads the queue, no flag is set.
            ReactionInteraction queued = played ? mInteractionQueue.GetHeadInteraction() as ReactionInteraction : null;
            if (queued != null)
            {
                queued.SetWatch(watch);
            }
            return played;
        }

        // Two reactions in a row at the same target, the first one right away.
        public void PlayReaction(GameObject lookAtTarget, ReactionTypes first, ReactionTypes second)
        {
            PlayReaction(first, lookAtTarget, ReactionSpeed.Immediate);
            PlayReaction(second, lookAtTarget, ReactionSpeed.AfterInteraction);
        }

        public bool PlayReaction(ReactionTypes reaction, InteractionPriority priority, GameObject lookAtTarget, string thoughtBalloon, ResourceKey iconKey, ThoughtBalloonAxis axis, ReactionSpeed speed, PlayReactionCallback beforeCallback, PlayReactionCallback afterCallback, bool routeToTarget, float timeout)
        {
            // On a destroyed sim, a missing queue or ReactionTypes.None, the after-callback still
            // runs, with false as its last argument. A failed CreateInstance returns false without
            // calling it.
            if (HasBeenDestroyed || mInteractionQueue == null || reaction == ReactionTypes.None)
            {
                if (afterCallback != null)
                {
                    afterCallback(this, lookAtTarget, reaction, speed, false);
                }
                return false;
            }
            ReactionInteraction instance = ReactionInteraction.Singleton.CreateInstance(this, this, priority, true, true) as ReactionInteraction;
            if (instance == null)
            {
                return false;
            }
            instance.SetReactionType(reaction);
            instance.SetLookAtTarget(lookAtTarget);
            instance.SetRoute(routeToTarget);
            instance.SetThoughtBalloon(thoughtBalloon);
            instance.SetThoughtBalloonAxis(axis);
            instance.SetResourceKey(iconKey);
            instance.SetReactionBeforeCallback(beforeCallback);
            instance.SetReactionCallback(afterCallback);
            instance.SetTimeout(timeout, SimClock.CurrentTime());
            // Speed is tested as a flag set. Any speed with the AfterInteraction bit is appended
            // with Add; any other speed goes in with AddNext.
            if ((speed & ReactionSpeed.AfterInteraction) != 0)
            {
                return mInteractionQueue.Add(instance);
            }
            return mInteractionQueue.AddNext(instance);
        }

        public bool PlayWitnessReaction(ReactionTypes reaction, InteractionPriority priority, GameObject witnessed, ReactionSpeed speed)
        {
            // A witness reaction is an ordinary reaction that looks at the witnessed object, with
            // no balloon and a neutral axis.
            return PlayReaction(reaction, priority, witnessed, ThoughtBalloonAxis.kNeutral, speed);
        }

        public void PlaySoloAnimation(string animName)
        {
            PlaySoloAnimation(animName, false);
        }

        public void PlaySoloAnimation(string animName, bool loop)
        {
            // The overloads default to no looping and to BaseGame clips.
            PlaySoloAnimation(animName, loop, ProductVersion.BaseGame);
        }

        public void PlaySoloAnimation(string animName, ProductVersion version)
        {
            PlaySoloAnimation(animName, false, version);
        }

        public void PlaySoloAnimation(string animName, bool loopOutcome, ProductVersion version = ProductVersion.BaseGame)
        {
            PlaySoloAnimation(animName, loopOutcome, version, true);
        }

        // A one-actor clip through a throwaway state machine.
        public void PlaySoloAnimation(string animName, bool loop, ProductVersion version, bool yieldToInterrupts)
        {
            // The state machine is acquired for this one clip and disposed once Exit has been
            // requested.
            StateMachineClient smc = StateMachineClient.Acquire(ObjectId, "single_animation", AnimationPriority.kAPDefault, false);
            smc.SetActor("x", this);
            smc.EnterState("x", "Enter");
            // The clip name goes into the machine's AnimationClip parameter, tagged with the given
            // product version.
            smc.SetParameter("AnimationClip", animName, version);
            // loop picks the Loop state over Animate; Exit is requested after either one.
            smc.RequestState("x", loop ? "Loop" : "Animate");
            smc.RequestState("x", "Exit");
            smc.Dispose();
        }

        public void LoopIdle()
        {
            if (Posture != null)
            {
                Posture.Idle();
            }
        }

        public void StartDefaultPose()
        {
            StandingPosture standing = mStanding;
            if (standing != null)
            {
                standing.SetDefaultIdleAnim();
            }
        }

        public ResourceKey GetDefaultPoseResourceKey(Posture context)
        {
            // Children and younger use the child idle, other humans the adult idle, and every
            // non-human sim the pet idle.
            string pose = mSimDescription.ChildOrBelow ? "c_idle_stand_x" : (IsHuman ? "a_idle_stand_x" : "pet_idle_stand_x");
            return ResourceKey.CreateClipKey(pose, 0u);
        }

        public void ResetAllAnimation()
        {
            if (Posture != null && Posture.CurrentStateMachine != null)
            {
                // Disposing the machine and clearing the reference leaves CurrentStateMachine null
                // for later callers.
                Posture.CurrentStateMachine.Dispose();
                Posture.CurrentStateMachine = null;
            }
        }

        public void PlayFacialIdle(StateMachineClient smc, IEvent evt)
        {
            if (mMoodManager != null && smc != null)
            {
                // Pushes the current mood value to the machine when both the machine and a mood
                // manager exist.
                smc.SetParameter("MoodValue", mMoodManager.MoodValue);
            }
        }

        public void SetSacsDefaultParameters(StateMachineClient smc, string actorName)
        {
            if (smc == null)
            {
                return;
            }
            // Every machine passed in gets the sim's age and unmirrored playback. It also gets the
            // mood value when a mood manager exists.
            smc.SetParameter("Age", mSimDescription.Age);
            smc.SetParameter("IsMirrored", false);
            if (mMoodManager != null)
            {
                smc.SetParameter("MoodValue", mMoodManager.MoodValue);
            }
        }

        public void ResetSacsDefaultParameters()
        {
            if (Posture != null && Posture.CurrentStateMachine != null)
            {
                // Reapplies the defaults to the posture's current machine under actor name x;
                // nothing happens when there is no posture or machine.
                SetSacsDefaultParameters(Posture.CurrentStateMachine, "x");
            }
        }

        // Traits and buffs that change how animations play are kept as named SACS flags.
        private Dictionary<ulong, YesOrNo> mSacsTraitOrBuffParameters = new Dictionary<ulong, YesOrNo>();

        public void UpdateSacsParametersForTraitOrBuff(Type namesType, ulong guid, YesOrNo value)
        {
            // Keyed by guid, so a later update for the same trait or buff replaces the earlier
            // value.
            mSacsTraitOrBuffParameters[guid] = value;
        }

        private Dictionary<string, bool> mJazzParameters = new Dictionary<string, bool>();

        public void UpdateJazzParameter(string name, bool value)
        {
            // Stored by name, replacing any earlier value. It is also set at once on the posture's
            // current machine when one exists.
            mJazzParameters[name] = value;
            if (Posture != null && Posture.CurrentStateMachine != null)
            {
                Posture.CurrentStateMachine.SetParameter(name, value);
            }
        }

        public void ParentHeadlineFx(VisualEffect effect)
        {
            // Defaults to the HatGrip joint and a zero offset.
            ParentHeadlineFx(effect, FXJoints.HatGrip);
        }

        public void ParentHeadlineFx(VisualEffect effect, Slot joint)
        {
            ParentHeadlineFx(effect, joint, Vector3.Zero);
        }

        public void ParentHeadlineFx(VisualEffect effect, Slot joint, Vector3 offset)
        {
            if (effect != null)
            {
                effect.ParentTo(this, joint);
                // Placed at the offset from the joint, with a fixed UnitX and UnitZ orientation
                // whatever the offset is.
                effect.SetPosAndOrient(offset, Vector3.UnitX, Vector3.UnitZ);
            }
        }

        public ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string icon)
        {
            // The data is returned even when the sim has no balloon manager; in that case nothing
            // is shown.
            ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(icon);
            data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
            if (mThoughtBalloonManager != null)
            {
                mThoughtBalloonManager.ShowBalloon(data);
            }
            return data;
        }

        public ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim target, ActiveTopic topic, ThoughtBalloonDuration duration, ThoughtBalloonCooldown cooldown, ThoughtBalloonAxis axis, bool isQuestion)
        {
            // Tuned balloon data for the action key is used when it is found; otherwise a plain
            // balloon named by the key is made. Either way it becomes a speech balloon with the
            // given timing and axis.
            ThoughtBalloonManager.BalloonData data = ThoughtBalloonManager.GetBalloonData(actionKey, this);
            if (data == null)
            {
                data = new ThoughtBalloonManager.BalloonData(actionKey);
            }
            data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
            // A question gets the double balloon, and everything else the single balloon.
            data.mNumBubbles = isQuestion ? ThoughtBallonNumBubbles.kDoubleBalloon : ThoughtBallonNumBubbles.kSingleBalloon;
            data.Duration = duration;
            data.mCoolDown = cooldown;
            data.LowAxis = axis;
            if (mThoughtBalloonManager != null)
            {
                mThoughtBalloonManager.ShowBalloon(data);
            }
            return data;
        }

        // The thought is a balloon icon name or a thumbnail key.
        public void DisplayIdleThoughtBalloon(object thought, ThoughtBalloonAxis axis, ThoughtBalloonPriority priority, bool showIfSleeping)
        {
            if (mThoughtBalloonManager == null || thought == null)
            {
                return;
            }
            // Any thought that is not a ThumbnailKey is shown by its ToString(), so a string
            // passes straight through as the icon name.
            ThoughtBalloonManager.BalloonData data = thought is ThumbnailKey ? new ThoughtBalloonManager.BalloonData((ThumbnailKey)thought) : new ThoughtBalloonManager.BalloonData(thought.ToString());
            if (showIfSleeping)
            {
                // The flags are assigned, not combined, so ShowIfSleeping is the only flag this
                // balloon gets.
                data.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
            }
            data.LowAxis = axis;
            data.mPriority = priority;
            mThoughtBalloonManager.ShowBalloon(data);
        }

        // A balloon showing what the sim needs: the motive's icon, or the object it is after.
        public void ShowBalloonForMotive(ThoughtBalloonTypes type, ThoughtBalloonPriority priority, ThoughtBalloonDuration duration, ThoughtBalloonCooldown cooldown, ThoughtBalloonAxis axis, CommodityKind motive, IGameObject target)
        {
            if (mThoughtBalloonManager == null)
            {
                return;
            }
            GameObject targetObject = target as GameObject;
            // Another object as the target shows that object's thumbnail. No target, a
            // non-GameObject target or the sim itself shows the motive icon instead: CommodityKind
            // Energy gives balloon_moodlet_energy.
            ThoughtBalloonManager.BalloonData data = targetObject != null && targetObject != this
                ? new ThoughtBalloonManager.BalloonData(targetObject.GetThoughtBalloonThumbnailKey())
                : new ThoughtBalloonManager.BalloonData("balloon_moodlet_" + motive.ToString().ToLowerInvariant());
            data.LowAxis = axis;
            data.mPriority = priority;
            data.Duration = duration;
            data.mCoolDown = cooldown;
            data.BalloonType = type;
            mThoughtBalloonManager.ShowBalloon(data);
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            // Sim thumbnails come from the description, large here and medium for balloons.
            // Without a description, the base object's key is used.
            return mSimDescription != null ? mSimDescription.GetThumbnailKey(ThumbnailSize.Large, 0) : base.GetThumbnailKey();
        }

        public override ThumbnailKey GetThoughtBalloonThumbnailKey()
        {
            return mSimDescription != null ? mSimDescription.GetThumbnailKey(ThumbnailSize.Medium, 0) : base.GetThoughtBalloonThumbnailKey();
        }

        public List<InteractionObjectPair> SoloInteractions
        {
            get { return mSoloInteractions; }
        }

        public void AddSoloInteraction(ISoloInteractionDefinition definition)
        {
            InteractionDefinition interaction = definition as InteractionDefinition;
            // Duplicates are detected by definition reference. A definition that is not an
            // InteractionDefinition is ignored.
            if (interaction != null && !mSoloInteractions.Exists(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition == interaction; }))
            {
                mSoloInteractions.Add(new InteractionObjectPair(interaction, this));
            }
        }

        public void RemoveSoloInteraction(ISoloInteractionDefinition definition)
        {
            // Removes every pair with that definition. A non-InteractionDefinition casts to null
            // and then matches only pairs with a null definition, which AddSoloInteraction never
            // adds.
            mSoloInteractions.RemoveAll(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition == definition as InteractionDefinition; });
        }

        // Interactions the sim offers on any target: its solo ones when it picks itself.
        public void AddSelfObjectInteractions(IGameObject target, List<InteractionObjectPair> results)
        {
            // Solo interactions are added only when the sim targets itself. For any sim target,
            // itself included, that target's situation-specific list for this actor is also added.
            if (target == this)
            {
                results.AddRange(mSoloInteractions);
            }
            Sim targetSim = target as Sim;
            if (targetSim != null)
            {
                // The lookup is on the target, which keeps per actor what it offers that actor.
                List<InteractionObjectPair> specific = targetSim.GetSituationSpecificInteractionsForActor(this);
                if (specific != null)
                {
                    results.AddRange(specific);
                }
            }
        }

        public void AddSituationSpecificInteraction(Sim actor, InteractionObjectPair iop)
        {
            List<InteractionObjectPair> list;
            // The actor's list is created on first use. The same pair can be added twice, since
            // nothing compares pairs.
            if (!mSituationSpecificInteractions.TryGetValue(actor, out list))
            {
                list = new List<InteractionObjectPair>();
                mSituationSpecificInteractions[actor] = list;
            }
            list.Add(iop);
        }

        public List<InteractionObjectPair> GetSituationSpecificInteractionsForActor(Sim actor)
        {
            List<InteractionObjectPair> list;
            // Returns the stored list itself, or null when the actor has none.
            return mSituationSpecificInteractions.TryGetValue(actor, out list) ? list : null;
        }

        public void RemoveSituationSpecificInteractions(Sim actor)
        {
            mSituationSpecificInteractions.Remove(actor);
        }

        // Interactions on another lot are cancelled when the sim leaves it.
        public void FinishInteractionsOnLot(Lot lot)
        {
            if (mInteractionQueue == null)
            {
                return;
            }
            // Iterates a copy because removals change the queue's list. The current interaction,
            // interactions on the sim itself and targetless ones are kept.
            foreach (InteractionInstance ii in new List<InteractionInstance>(mInteractionQueue.InteractionList))
            {
                if (ii.Target != null && ii.Target != this && ii.Target.LotCurrent == lot && ii != CurrentInteraction)
                {
                    mInteractionQueue.RemoveInteractionByRef(ii);
                }
            }
        }

        public void OnInteractionEnded(bool succeeded)
        {
            if (mSimRoutingComponent != null)
            {
                // The routing component, when the sim has one, is told whether each ended
                // interaction succeeded.
                mSimRoutingComponent.OnInteractionEnded(succeeded);
            }
        }

        public void InterruptWithNewInteraction(InteractionInstance interaction)
        {
            // Flags the running interaction with HigherPriorityNext before placing the new one
            // next in the queue.
            AddExitReason(ExitReason.HigherPriorityNext);
            mInteractionQueue.AddNext(interaction);
        }

        public void DisableAutonomousInteractions()
        {
            mAutonomousInteractionsDisabled = true;
        }

        public void EnableAutonomousInteractions()
        {
            mAutonomousInteractionsDisabled = false;
        }

        public bool AutonomousInteractionsDisabled
        {
            get { return mAutonomousInteractionsDisabled; }
        }

        public bool DisablePieMenuOnSim { get; set; }

        public void DisableSocialsOnSim()
        {
            mSocialsDisabled = true;
            // Both the sim's own flag and the description's ShowSocialsOnSim change.
            // CanBeSocializedWith needs both enabled and the sim not destroyed.
            mSimDescription.ShowSocialsOnSim = false;
        }

        public void EnableSocialsOnSim()
        {
            mSocialsDisabled = false;
            mSimDescription.ShowSocialsOnSim = true;
        }

        public bool CanBeSocializedWith
        {
            get { return !mSocialsDisabled && mSimDescription.ShowSocialsOnSim && !HasBeenDestroyed; }
        }

        public SyncLevel SynchronizationLevel
        {
            get { return mSynchronizationLevel; }
            set { mSynchronizationLevel = value; }
        }

        public Sim SynchronizationTarget
        {
            get { return mSynchronizationTarget; }
            set { mSynchronizationTarget = value; }
        }

        public SyncRole SynchronizationRole
        {
            get { return mSynchronizationRole; }
            set { mSynchronizationRole = value; }
        }

        public void ClearSynchronizationData()
        {
            mSynchronizationLevel = SyncLevel.NotStarted;
            mSynchronizationTarget = null;
            // The role goes back to Initiator, not to an empty value.
            mSynchronizationRole = SyncRole.Initiator;
        }

        // Without exit reasons of its own, the wait ends on any of the sim's (one its partner copied when it gave up).
        public bool WaitForSynchronizationLevelWithSim(Sim other, SyncLevel level, float timeoutMinutes)
        {
            return WaitForSynchronizationLevelWithSim(other, level, ExitReason.Default, timeoutMinutes);
        }

        public bool WaitForSynchronizationLevelWithSim(Sim other, SyncLevel level, ExitReason exitReasons, float timeoutMinutes)
        {
            // Runs with no loop callback, no notify interval and no socialize-with test.
            return WaitForSynchronizationLevelWithSim(other, level, exitReasons, timeoutMinutes, null, 0f, false);
        }

        // Two sims doing one thing together wait for each other to reach a step. Each tick the
        // other sim's level is checked; a loop callback may run meanwhile; with the socialize-with test, the other sim's
        // current interaction may refuse us (IPreventSocialization), as StartSync asks before the wait.
        public bool WaitForSynchronizationLevelWithSim(Sim other, SyncLevel level, ExitReason exitReasons, float timeoutMinutes, SyncLoopCallbackFunction loopCallback, float notifySimMinutes, bool performSocializeWithTest)
        {
            if (other == null || other.HasBeenDestroyed)
            {
                return false;
            }
            // Timing uses elapsed sim minutes: with timeoutMinutes at 10, the wait gives up once
            // 10 sim minutes have passed since it began.
            float start = SimClock.ElapsedTime(TimeUnit.Minutes);
            float lastNotify = start;
            while (true)
            {
                // The wait ends if the partner is destroyed or is now synchronizing with a third
                // sim. A partner with no target yet is still waited on.
                if (other.HasBeenDestroyed || other.SynchronizationTarget != this && other.SynchronizationTarget != null)
                {
                    return false;
                }
                // Success needs only the partner's level to be at or past the asked level, so a
                // partner already past it returns true at once.
                if (other.mSynchronizationLevel >= level)
                {
                    return true;
                }
                // ExitReason.None turns this check off. Otherwise any matching exit reason on this
                // sim ends the wait with false.
                if (exitReasons != ExitReason.None && HasExitReason(exitReasons))
                {
                    return false;
                }
                float now = SimClock.ElapsedTime(TimeUnit.Minutes);
                if (now - start >= timeoutMinutes)
                {
                    return false;
                }
                // The callback runs only when notifySimMinutes is above zero, at most once per
                // interval. With 5, it runs at about minutes 5, 10 and 15 of the wait, and
                // returning false ends it.
                if (loopCallback != null && notifySimMinutes > 0f && now - lastNotify >= notifySimMinutes)
                {
                    lastNotify = now;
                    if (!loopCallback())
                    {
                        return false;
                    }
                }
                // Only the partner's head interaction is asked. If it refuses this sim, the wait
                // fails.
                if (performSocializeWithTest && other.InteractionQueue.GetHeadInteraction() is IPreventSocialization prevent && !prevent.SocializationAllowed(this, other))
                {
                    return false;
                }
                // Sleeps one simulator tick between polls, so the partner's level is rechecked on
                // the next tick.
                Simulator.Sleep(1u);
            }
        }

        public bool IsSleeping
        {
            get { return mIsSleeping; }
        }

        public void SetIsSleeping(bool sleeping)
        {
            SetIsSleeping(sleeping, true);
        }

        public void SetIsSleeping(bool sleeping, bool updateFootprint)
        {
            // Repeat calls with the same value do nothing. That means no duplicate events, and the
            // sleep start time is kept.
            if (mIsSleeping == sleeping)
            {
                return;
            }
            mIsSleeping = sleeping;
            if (mLookAtManager != null)
            {
                if (sleeping)
                {
                    // Look-ats are off while asleep and come back on waking, whenever a look-at
                    // manager exists.
                    mLookAtManager.DisableLookAts();
                }
                else
                {
                    mLookAtManager.EnableLookAts();
                }
            }
            if (sleeping)
            {
                // Elapsed hours, not clock time, so a sleep across midnight still gives a positive
                // length: asleep at elapsed 22.0 and awake at 30.5 reports 8.5.
                mSleepStartHours = SimClock.ElapsedTime(TimeUnit.Hours);
                EventTracker.SendEvent(EventTypeId.kSimFellAsleep, this);
            }
            else
            {
                EventTracker.SendEvent(new WokeUpEvent(this, SimClock.ElapsedTime(TimeUnit.Hours) - mSleepStartHours));
            }
        }

        /// <summary>
        /// The hour of day to wake when the sim has no job or school.
        /// </summary>
        public static float DefaultWakeupTime = 7f;
        public static float NapLengthInMinutes = 60f;

        public float HoursUntilWakeupTime
        {
            get
            {
                float wake = DefaultWakeupTime;
                Occupation occupation = OccupationOrSchool;
                if (occupation != null)
                {
                    // Wakes an hour before the job or school starts, wrapping past midnight: a
                    // start of 0.5 gives -0.5, which becomes 23.5.
                    wake = occupation.StartTime - 1f;
                    if (wake < 0f)
                    {
                        wake += 24f;
                    }
                }
                return SimClock.HoursUntil(wake);
            }
        }

        public bool IsTimeForBed
        {
            // It is bedtime once wake-up is nine hours or less away: at 8.5 hours it is, at 9.5 it
            // is not.
            get { return HoursUntilWakeupTime <= 9f; }
        }

        public bool AbleToNap(bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, IGameObject target)
        {
            if (Motives == null)
            {
                return false;
            }
            // Autonomous naps need Energy at 50 or below; a directed nap skips that test. In both
            // cases an Energized or EnergizedByMoonlight buff blocks the nap.
            if (isAutonomous && Motives.GetValue(CommodityKind.Energy) > 50f)
            {
                return false;
            }
            return !HasBuffsToPreventSleepiness();
        }

        public bool HasBuffsToPreventSleepiness()
        {
            return mBuffManager != null && (mBuffManager.HasElement(BuffNames.Energized) || mBuffManager.HasElement(BuffNames.EnergizedByMoonlight));
        }

        public IBed Bed
        {
            get
            {
                // A sim with no home (a townie, a visitor) has no bed.
                if (LotHome == null)
                {
                    return null;
                }
                // Returns the first bed on the home lot that lists this sim among its owners, or
                // null when none does.
                foreach (IBed bed in Queries.GetObjects<IBed>(LotHome))
                {
                    if (bed.BedOwners().Contains(this))
                    {
                        return bed;
                    }
                }
                return null;
            }
        }

        public bool IsDying()
        {
            InteractionInstance current = CurrentInteraction;
            // A sim counts as dying while running KillSim right now. It also counts when it is a
            // ghost with a death style set while IsGhostOrHasGhostBuff is still false.
            return current is Urnstone.KillSim || (mSimDescription.IsGhost && mSimDescription.DeathStyle != SimDescription.DeathType.None && !IsGhostOrHasGhostBuff);
        }

        public bool CanBeKilled()
        {
            // CanBeKilledOnJob is part of every kill check made through Kill, not only deaths at
            // work.
            return !HasBeenDestroyed && !mSimDescription.IsGhost && !IsDying() && mSimDescription.CanBeKilledOnJob;
        }

        public bool Kill(SimDescription.DeathType deathType)
        {
            // Defaults to no killing object and a played death animation.
            return Kill(deathType, null, true);
        }

        public bool Kill(SimDescription.DeathType deathType, GameObject objectKiller)
        {
            return Kill(deathType, objectKiller, true);
        }

        // Dying runs as the KillSim interaction, which turns the sim into a ghost or an urn.
        public bool Kill(SimDescription.DeathType deathType, GameObject objectKiller, bool playDeathAnim)
        {
            // A death already queued behind the current interaction is not queued again.
            if (!CanBeKilled() || mInteractionQueue.HasInteractionOfType(Urnstone.KillSim.Singleton))
            {
                return false;
            }
            // Made at MaxDeath priority and placed next in the queue with AddNext, not at its end.
            InteractionInstance kill = Urnstone.KillSim.Singleton.CreateInstance(this, this, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
            Urnstone.KillSim killSim = kill as Urnstone.KillSim;
            if (killSim == null)
            {
                return false;
            }
            // The death type and animation choice are set before queueing, so KillSim has them
            // when it runs.
            killSim.simDeathType = deathType;
            killSim.PlayDeathAnimation = playDeathAnim;
            return mInteractionQueue.AddNext(killSim);
        }

        public void LogDebugOutput(string simName, string category, string subCategory, string message, string tag)
        {
            // Shared by all sims. Each entry reads [name] category/subCategory: message tag.
            DebugLog.Add(string.Format("[{0}] {1}/{2}: {3} {4}", simName, category, subCategory, message, tag));
            // One oldest entry is dropped once the log is past kMaxDebugLogEntries, so with the
            // default it stays at 200 entries.
            if (DebugLog.Count > kMaxDebugLogEntries)
            {
                DebugLog.RemoveAt(0);
            }
        }

        /// <summary>
        /// The cap on DebugLog entries, read by LogDebugOutput after every add.
        /// </summary>
        public static int kMaxDebugLogEntries = 200;

        public static List<string> DebugLog = new List<string>();
    }
}
