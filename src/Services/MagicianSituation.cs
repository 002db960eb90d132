/*
 * Drives a magician NPC's show on a lot as nested situations, where each child state forces one
 * interaction on the worker and picks the next state when it completes. MagicianSituation owns the
 * worker, whose motives are maxed and frozen, and it starts in a WaitToRoute state parameterized
 * with MagicShowSituation. MagicShowSituation creates a two-person social jig and forces
 * StartMagicShow, which places the jig and routes the worker to it; on arrival StartShow adds the
 * Watch interaction and a reaction broadcaster to the worker and sets an alarm that fills
 * NextState. DoTrickSituation and TellFunnyStorySituation then alternate until a child sees
 * NextState set and hands it to the top situation. The shared Watchers list links the storyteller
 * to the Watch interactions, whose pending reaction fields it writes and whose Loop plays them;
 * EndShow dismantles all of this.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;
using Sims3.Metadata;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
    public class MagicianSituation : ServiceSituation
    {
        /// <summary>
        /// Incremented on each pass through DoTrickSituation.DoSomething and reset to zero when a
        /// funny story finishes, so it holds the number of trick rounds since the last story and is
        /// compared with kTricksInARowCap.
        /// </summary>
        private int TrickCount;
        /// <summary>
        /// Handle of the show-length alarm set in StartShow; when it fires it calls TimeToGo.
        /// </summary>
        private AlarmHandle FinishedAlarm;
        /// <summary>
        /// Created in StartShow and disposed and set to null in EndShow, so a second EndShow call
        /// skips the dispose.
        /// </summary>
        private ReactionBroadcaster Broadcaster;
        /// <summary>
        /// Stays null while the show runs; the trick and story child states read it after each
        /// interaction and, once it is set, switch the top situation to it instead of starting
        /// another act.
        /// </summary>
        private ChildSituation<MagicianSituation> NextState;
        /// <summary>
        /// Created by MagicShowSituation.Init, positioned by StartMagicShow.Run, and destroyed and
        /// set to null in EndShow.
        /// </summary>
        private SocialJigTwoPerson Jig;
        /// <summary>
        /// Sims currently watching; TellFunnyStory loops over it and casts each member's current
        /// interaction to Watch.
        /// </summary>
        private List<Sim> Watchers = new List<Sim>();

        public MagicianSituation()
        { }
        /// <summary>
        /// Maxes the worker's motives and freezes decay with no exceptions listed, and turns off
        /// meta autonomy so needs and self-driven choices don't pull the magician away. It then
        /// enters the first routing state and schedules the switch to the service outfit.
        /// </summary>
        public MagicianSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            worker.AssignRole(this);
            Worker.Autonomy.Motives.MaxEverything();
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            SetState(new WaitToRoute<MagicianSituation, MagicShowSituation>(this, SituationTuning));
            this.ScheduleSwitchWorkerToServiceOutfit();
        }

        /// <summary>
        /// Sends the dismissed message before switching to LeaveLot.
        /// </summary>
        public override void SetToLeave()
        {
            NPCLeavingMessage(LeavingReason.NPCDismissed);
            SetState(new LeaveLot<MagicianSituation>(this));

        }
        /// <summary>
        /// Sends the fired message before entering NPCIsFired with the sim who did the firing.
        /// </summary>
        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            NPCLeavingMessage(LeavingReason.NPCFired);
            SetState(new NPCIsFired<MagicianSituation>(firer, this));
        }

        /// <summary>
        /// RestoreMotives runs while Worker is still set; then the service link is cleared and
        /// mDestroyWorkerOnExit is turned off before Exit runs.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            this.mDestroyWorkerOnExit = false;
            Exit();

        }

        /// <summary>
        /// Returns a localization key, not display text.
        /// </summary>
        public override string NotEnoughFundsMessage()
        {
            return "Gameplay/Services/Magician:NotEnoughFunds";
        }

        /// <summary>
        /// EndShow can also run from MagicShowSituation.CleanUp; the null checks on Broadcaster and
        /// Jig keep a second pass from disposing them again, but the leaving message and exit
        /// reasons are issued on every call.
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();

            EndShow();
        }

        /// <summary>
        /// Picks residential or community tuning from the current lot, so the same situation
        /// behaves differently depending on where the show happens.
        /// </summary>
        public Tuning SituationTuning
        {
            get
            {
                return Lot.IsResidentialLot ? Magician.kResidentialLotSituationTuning : Magician.kCommunityLotSituationTuning;
            }
        }

        /// <summary>
        /// List.Add keeps duplicates, so a sim added twice appears twice in TellFunnyStory's loops.
        /// </summary>
        internal void AddWatcher(Sim Actor)
        {
            Watchers.Add(Actor);
        }
        /// <summary>
        /// List.Remove drops only the first match; a sim added twice needs two removals.
        /// </summary>
        internal void RemoveWatcher(Sim Actor)
        {
            Watchers.Remove(Actor);
        }

        /// <summary>
        /// Runs from FinishedAlarm and changes no state itself: the act in progress finishes, and
        /// its completion handler sees NextState and switches to it.
        /// </summary>
        internal void TimeToGo()
        {
            NextState = new HangAroundBeforeLeaving<MagicianSituation>(this, SituationTuning);
        }


        /// <summary>
        /// Must run after the worker is at the jig, because MagicShowSituation.Arrived calls it
        /// before the first trick state.
        /// </summary>
        private void StartShow()
        {
            AddRelationshipWithEverySimInHousehold();

            // Show length in sim minutes, Gaussian between the two tuning bounds; the alarm below
            // ends the show by calling TimeToGo.
            float length = RandomUtil.RandomFloatGaussianDistribution(Magician.kShowLengthMinInMinutes, Magician.kShowLengthMaxInMinutes);
            this.FinishedAlarm = AlarmManager.Global.AddAlarm(length, TimeUnit.Minutes, this.TimeToGo, "Magic Show Ends", AlarmType.DeleteOnReset, this);
            // Adding Watch to the worker is what gives other sims a Watch interaction aimed at the
            // magician, and the broadcaster is built from the same Watch singleton.
            Worker.AddInteraction(Watch.Singleton);
            Worker.DisableSocialsOnSim();
            this.Broadcaster = new ReactionBroadcaster(Worker, Magician.kWatchMagicShowBroadcaster, Watch.Singleton);
        }

        /// <summary>
        /// Reverses StartShow: it releases the broadcaster and jig, removes Watch from the worker,
        /// re-enables socials and gives every current watcher an exit reason.
        /// </summary>
        private void EndShow()
        {
            if (Broadcaster != null)
            {
                Broadcaster.Dispose();
                Broadcaster = null;
            }

            if (Jig != null)
            {
                Jig.Destroy();
                Jig = null;
            }

            NPCLeavingMessage(LeavingReason.NPCJobDone);
            Worker.RemoveInteractionByType(Watch.Singleton);
            Worker.EnableSocialsOnSim();


            // ExitReason.Finished makes each watcher's Watch DoLoop end, which in turn runs
            // Watch.Cleanup.
            foreach (Sim Actor in Watchers)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }

        }

        /// <summary>
        /// Self-targeted, autonomous-only trigger that lets a magician already on a community lot
        /// start a free show with no hirer.
        /// </summary>
        public class AutonomouslyDecideToStartMagicShow : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // The result is not stored because the constructor assigns the role to the actor
                // and sets the first state itself; cost is zero.
                new MagicianSituation(Magician.Instance, this.Actor.LotCurrent, this.Actor, 0);
                DoCommodityUpdates();
                return true;
            }

            /// <summary>
            /// Weights the choice by crowd size: with five sims returned by GetSims the multiplier
            /// is 3 + 5 = 8.
            /// </summary>
            [ScoringFunction]
            public static float MagicianScoringMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair)
            {
                return 3 + Actor.LotCurrent.GetSims().Count();
            }


            private class Definition : InteractionDefinition<Sim, Sim, AutonomouslyDecideToStartMagicShow>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "NeverAppears: AutonomouslyDecideToStartMagicShow";
                }

                /// <summary>
                /// Every condition must hold: the sim targets itself, was created by the magician
                /// service, has no magician situation yet, stands on a community lot, and the lot
                /// holds at least the tuned minimum number of sims.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target && a.SimDescription.CreatedByService == Magician.Instance
                        && Magician.GetSituation(a) == null
                        && a.LotCurrent.IsCommunityLot
                        && a.LotCurrent.GetSims().Count() >= Magician.kMinimumNumberOfSimsOnLotToAutonomouslyStartMagicShow)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public class DoTrick : Interaction<Sim, IGameObject>
        {
            MagicianSituation mSituation;
            /// <summary>
            /// Assigning a new object first removes the old one from the actor's use list and
            /// destroys it; assigning the same object returns early so it isn't destroyed and
            /// re-added. A new object gets its drop shadow disabled and is put in the actor's use
            /// list.
            /// </summary>
            private IGameObject TrickObject
            {
                get
                {
                    return this.mTrickObject;
                }
                set
                {
                    if (this.mTrickObject == value)
                    {
                        return;
                    }
                    if (mTrickObject != null)
                    {
                        mTrickObject.RemoveFromUseList(this.Actor);
                        mTrickObject.Destroy();
                    }

                    mTrickObject = value;

                    if (mTrickObject != null)
                    {
                        Sims3.SimIFace.Objects.EnableDropShadow(mTrickObject.ObjectId, false);
                        mTrickObject.AddToUseList(this.Actor);
                    }
                }
            }
            /// <summary>
            /// Setting TrickObject to null here destroys any conjured object when the interaction
            /// ends, whether or not the animation reached the hide event.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                TrickObject = null;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            private IGameObject mTrickObject;

            [DoesntRequireTuning]
            private class Definition : InteractionDefinition<Sim, IGameObject, DoTrick>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "NeverShown: DoTrick";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Plays one trick through the "Magician" state machine; the butterfly or object trick
            /// is chosen before animating, and script event 201 triggers bystander reactions.
            /// </summary>
            protected override bool Run()
            {
                mSituation = Magician.GetSituation(this.Actor);
                this.EnterStateMachine("Magician", "Enter", "x");
                // One-shot handler, so bystanders react once per trick when the animation raises
                // event 201.
                this.AddOneShotScriptEventHandler(201u, this.React);
                this.StandardEntry();
                this.BeginCommodityUpdates();
                // With no objects tuned to conjure, every trick is the butterfly trick.
                if (RandomUtil.RandomChance01(Magician.kButterflyChance) || Magician.kObjectsToMakeAppearInMagicTricks.Length == 0)
                {
                    AnimateSim("ButterflyTrick");
                }
                else
                {
                    SetupTrickObject();
                    AnimateSim("ObjectTrick");
                }
                EndCommodityUpdates(true);

                StandardExit();
                return true;
            }

            /// <summary>
            /// The three tuning arrays are parallel and read at one weighted index, so they need
            /// equal lengths and matching order.
            /// </summary>
            private void SetupTrickObject()
            {
                // The weights array decides the index; the names and big-flag arrays must be at
                // least as long as it.
                int index = RandomUtil.GetWeightedIndex(Magician.kObjectsToMakeAppearInMagicTrickWeights);

                string CatalogName = Magician.kObjectsToMakeAppearInMagicTricks[index];
                bool TrickalweBigEvent = Magician.kObjectsToMakeAppearInMagicTrickIsBig[index];
                this.TrickObject = GlobalFunctions.CreateObjectOutOfWorld(CatalogName, (string)null, new Magician.TrickObjectInitParameters()) as IGameObject;

                this.TrickObject.DisableInteractions();

                SetActor("conjureditem", TrickObject);


                this.MagicianAwareObject = this.TrickObject as Magician.ITrickObject;

                uint ShowEventID = 202;
                // Event 202 marks the reveal; big objects are hidden on event 301 and small ones
                // on 302. For example, a big item registers HideTrickObject on 301.
                uint HideEventID = (uint)(TrickalweBigEvent ? 301 : 302);
                this.AddOneShotScriptEventHandler(HideEventID, this.HideTrickObject);
                // The show and hide hooks on the object are only registered when it implements
                // ITrickObject, so OnShowTrickObject and OnHideTrickObject never run with
                // MagicianAwareObject null.
                if (this.MagicianAwareObject != null)
                {
                    this.AddOneShotScriptEventHandler(ShowEventID, this.OnShowTrickObject);
                    this.AddOneShotScriptEventHandler(HideEventID, this.OnHideTrickObject);
                }
            }
            /// <summary>
            /// Zero opacity, all hidden flags and removal from the world make the item vanish on
            /// the animation cue; the object is destroyed later, when Cleanup sets TrickObject to
            /// null.
            /// </summary>
            private void HideTrickObject(StateMachineClient smc, IEvent evt)
            {
                if (this.TrickObject != null)
                {
                    this.TrickObject.SetOpacity(0f, 0f);
                    this.TrickObject.SetHiddenFlags(HiddenFlags.All);
                    this.TrickObject.RemoveFromWorld();
                }
            }

            /// <summary>
            /// Set in SetupTrickObject only when the conjured item implements ITrickObject;
            /// otherwise null.
            /// </summary>
            Magician.ITrickObject MagicianAwareObject;
            private void OnShowTrickObject(StateMachineClient smc, IEvent evt)
            {
                this.MagicianAwareObject.OnShowTrickObject();
            }
            private void OnHideTrickObject(StateMachineClient smc, IEvent evt)
            {
                this.MagicianAwareObject.OnHideTrickObject();
            }

            /// <summary>
            /// Scans sims within the bystander broadcaster's pulse radius, decides whether each can
            /// see the magician, and gives the ones who can either a staggered reaction or a
            /// thought balloon.
            /// </summary>
            private void React(StateMachineClient smc, IEvent evt)
            {

                if (ReactionBroadcaster.sDebugDraw)
                {
                    DebugDraw.DrawCircleTimed(
                        this.Actor.Position + (Vector3.UnitY * 0.2f),
                        Magician.kBystanderReactToTrickBroadcaster.PulseRadius,
                        Color.Plum, 15f);
                }

                foreach (Sim Bystander in Queries.GetObjects<Sim>(this.Actor.Position, Magician.kBystanderReactToTrickBroadcaster.PulseRadius))
                {
                    if (Bystander == this.Actor)
                    {
                        continue;
                    }
                    // Drops any pending periodic reaction on a watcher so it doesn't play on top
                    // of the trick reaction.
                    Watch WatchInteraction = Bystander.CurrentInteraction as Watch;
                    if (WatchInteraction != null)
                    {
                        WatchInteraction.ClearReactions();
                    }
                    bool CanSeeActor = false;
                    // Same-room sims get a line-of-sight test from a point 2.5 units above the
                    // bystander's position; sims in other rooms fall back to Sim.CanSeeObject.
                    if (this.Actor.RoomId == Bystander.RoomId)
                    {
                        Vector3 TargetPoint = (Bystander.Position + (Vector3.UnitY * 2.5f));
                        CanSeeActor = World.CanSeeObject(TargetPoint, this.Actor.ObjectId, true);
                        if (ReactionBroadcaster.sDebugDraw)
                        {
                            DebugDraw.DrawLineTimed(Bystander.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), TargetPoint, CanSeeActor ? Color.Preset.Green : Color.Preset.Red, 8f);
                            DebugDraw.DrawLineTimed(TargetPoint, Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), CanSeeActor ? Color.Preset.Green : Color.Preset.Red, 8f);
                        }
                    }
                    else if (Bystander.CanSeeObject(this.Actor))
                    {
                        CanSeeActor = true;

                        if (ReactionBroadcaster.sDebugDraw)
                        {
                            DebugDraw.DrawLineTimed(Bystander.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), Color.Preset.Green, 8f);
                        }
                    }
                    else if (ReactionBroadcaster.sDebugDraw)
                    {
                        DebugDraw.DrawLineTimed(Bystander.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), Color.SandyBrown, 8f);
                    }

                    // Seeing the magician is not enough: a reaction needs the magician's glasses
                    // slot inside the bystander's vision cone; otherwise the bystander only shows
                    // a high-priority, no-cooldown balloon with the magician's thumbnail.
                    if (CanSeeActor)
                    {
                        // Reactor.React delays the reaction by a random stagger, so a crowd
                        // doesn't respond on the same frame.
                        if (Bystander.PointIsInVisionCone(this.Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses)))
                        {
                            Reactor.React(Bystander, this.Actor, RandomUtil.GetRandomObjectFromList<ReactionTypes>(Magician.kTrickReactions));
                        }
                        else
                        {
                            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Actor.GetThoughtBalloonThumbnailKey());
                            balloonData.mPriority = ThoughtBalloonPriority.High;
                            balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                            Bystander.ThoughtBalloonManager.ShowBalloon(balloonData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on audience sims with the magician as target; FullBody and Overlay are a one-slot
        /// mailbox written by TellFunnyStory and emptied by ClearReactions or by Loop after
        /// playing.
        /// </summary>
        public class Watch : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Gaussian time in sim minutes drawn per watcher; Loop ends the watch once the loop
            /// lifetime exceeds it.
            /// </summary>
            float mAttentionSpan;
            public ReactionTypes FullBody = ReactionTypes.None;
            public ReactionTypes Overlay = ReactionTypes.None;


            public static readonly InteractionDefinition Singleton = new Definition();
            private class Definition : InteractionDefinition<Sim, Sim, Watch>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// StopWatching runs on every cleanup, including after a failed route, when
            /// StartWatching was never reached.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();

                Magician.StopWatching(this.Target, this.Actor);
            }

            /// <summary>
            /// GotThere is true when the watcher must route. A watcher already strictly between
            /// kWatchMinRadius and kWatchMaxRadius who could see the magician only turns to face
            /// it; for example, with radii 2 and 6, one at distance 3 with clear sight turns, and
            /// one at 7 routes.
            /// </summary>
            protected override bool Run()
            {
                // First, go to a location that has le clear sight - if at all possible:
                bool GotThere = true;
                float Distance = (this.Actor.Position - this.Target.Position).Length();
                // The bounds are exclusive, so a watcher exactly at either radius always routes.
                if (Distance > Magician.kWatchMinRadius && Distance < Magician.kWatchMaxRadius)
                {
                    GotThere = !this.Actor.CouldSeeObject(this.Target, this.Actor.Position);
                }

                // The route lands in a ring around the magician, within kWatchConeAngle of the
                // magician's forward vector, facing the target, and restricted to the target's lot
                // and room.
                if (GotThere)
                {
                    Route route = this.Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.PerformFootprintPathfindZoneChecks, true);
                    route.PlanToPointRadialRange(this.Target, this.Target.Position, Magician.kWatchMinRadius, Magician.kWatchMaxRadius, this.Target.ForwardVector, Magician.kWatchConeAngle, RouteDistancePreference.NoPreference
                            , RouteOrientationPreference.TowardsObject, this.Target.LotCurrent.LotId, new int[] { this.Target.RoomId });

                    if (!this.Actor.DoRoute(route))
                    {
                        return false;
                    }
                }
                else
                {
                    Actor.RouteTurnToFace(Target.Position);
                }


                // Registration with the magician happens only after the watcher has reached a
                // viewing spot; a failed route returns before this.
                mAttentionSpan = RandomUtil.RandomFloatGaussianDistribution(Magician.kWatcherAttentionSpanMinInMinutes, Magician.kWatcherAttentionSpanMaxInMinutes);
                Magician.StartWatching(Target, Actor);

                Actor.LoopIdle();
                this.StandardEntry();
                this.BeginCommodityUpdates();
                // Group talk is registered only for the duration of the loop and unregistered
                // right after it.
                Actor.RegisterGroupTalk();

                bool Success = this.DoLoop(ExitReason.Default, Loop, null);

                Actor.UnregisterGroupTalk();

                this.EndCommodityUpdates(Success);

                this.StandardExit();
                return Success;
            }

            /// <summary>
            /// Full-body reactions take precedence; if both are set, the overlay waits for a later
            /// tick. Each field is reset after playing, so a reaction plays once, and the reaction
            /// still plays on the tick the exit reason is added.
            /// </summary>
            private void Loop(StateMachineClient smc, LoopData data)
            {
                if (data.mLifeTime > mAttentionSpan)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                Actor.TryGroupTalk();
                if (this.FullBody != ReactionTypes.None)
                {
                    this.Actor.PlayReaction(this.FullBody, Target, ReactionSpeed.ImmediateWithoutOverlay);
                    this.FullBody = ReactionTypes.None;
                }
                else if (this.Overlay != ReactionTypes.None)
                {
                    Actor.PlayReaction(this.Overlay, Target, ReactionSpeed.Immediate);
                    this.Overlay = ReactionTypes.None;
                }
            }

            internal void ClearReactions()
            {
                this.FullBody = ReactionTypes.None;
                this.Overlay = ReactionTypes.None;
            }
        }

        /// <summary>
        /// Holds the sim, target and reaction until a delayed alarm fires, so each call produces
        /// one reaction after its own random delay.
        /// </summary>
        private class Reactor
        {
            Sim Sim;
            Sim Target;
            ReactionTypes Reaction;

            public static void React(Sim sim, Sim target, ReactionTypes reaction)
            {
                Reactor react = new Reactor();
                react.Sim = sim;
                react.Target = target;
                react.Reaction = reaction;

                // The delay is RandomUtil.GetFloat of kReactionStaggerTimeInSimSeconds, in sim
                // seconds; the alarm is never persisted and is owned by the reacting sim.
                AlarmManager.Global.AddAlarm(RandomUtil.GetFloat((float)Magician.kReactionStaggerTimeInSimSeconds), TimeUnit.Seconds, react.Callback, "Reactor Callback", AlarmType.NeverPersisted, sim);
            }

            void Callback()
            {
                // Plays Cheer together with the chosen reaction toward the magician.
                Sim.PlayReaction(Target, ReactionTypes.Cheer, Reaction);
            }
        }

        public class DoTrickSituation : ChildSituation<MagicShowSituation>
        {
            AlarmHandle mDelayHandle;
            private DoTrickSituation()
            { }
            public DoTrickSituation(MagicShowSituation parent)
                : base(parent)
            { }


            private MagicianSituation MagicianSituation
            {
                get
                {
                    return this.Parent.Parent;
                }
            }

            /// <summary>
            /// Success and failure share the InteractionDone callback, so the next act is chosen
            /// whether or not the trick completed.
            /// </summary>
            public override void Init(MagicShowSituation parent)
            {
                InteractionInstance Situationspecific = this.CreateSituationSpecificInteraction(this.MagicianSituation.Worker, this.MagicianSituation.Worker, DoTrick.Singleton, Magician.InteractionPriority, null, InteractionDone, InteractionDone);
                ForceSituationSpecificInteraction(this.MagicianSituation.Worker, Situationspecific);
            }

            private void InteractionDone(Sim s, float x)
            {
                DoSomething();
            }

            /// <summary>
            /// Chooses what follows a trick: the top-level NextState if set; otherwise a
            /// five-minute retry while the worker has an equal or higher-priority interaction
            /// queued; otherwise a relocation, another trick, or a story.
            /// </summary>
            private void DoSomething()
            {
                this.MagicianSituation.TrickCount++;
                if (this.MagicianSituation.NextState == null)
                {
                    // Any queued interaction at or above Magician.InteractionPriority postpones
                    // the decision; each retry runs DoSomething again, so TrickCount also rises on
                    // every retry.
                    foreach (Interactions.InteractionInstance Instance in this.MagicianSituation.Worker.InteractionQueue.InteractionList)
                    {
                        if (Instance.GetPriority().CompareTo(Magician.InteractionPriority) >= 0)
                        {
                            mDelayHandle = AlarmManager.Global.AddAlarm(5, TimeUnit.Minutes, this.DoSomething, "Magician Pause", AlarmType.DeleteOnReset, this.MagicianSituation.Worker);
                            return;
                        }
                    }

                    // Watchers are first counted as sims referring to the worker whose current
                    // interaction is Watch.
                    int numWatchers = 0;
                    foreach (Sim Actor in this.MagicianSituation.Worker.GetReferrersUsersAndContainedActors())
                    {
                        if (Actor.CurrentInteraction is Watch)
                        {
                            numWatchers++;
                        }
                    }

                    // With no active watchers, nearby awake sims in the worker's room within
                    // kWatchMaxRadius count as potential audience.
                    if (numWatchers == 0)
                    {
                        foreach (Sim Bystander in Queries.GetObjects<Sim>(this.MagicianSituation.Worker.Position, Magician.kWatchMaxRadius))
                        {
                            if (Bystander.IsSleeping)
                            {
                                continue;
                            }

                            if (Bystander == this.MagicianSituation.Worker)
                            {
                                continue;
                            }

                            if (Bystander.RoomId != this.MagicianSituation.Worker.RoomId)
                            {
                                continue;
                            }

                            numWatchers++;
                        }
                    }

                    // With no audience at all, StartMagicShow is forced again to reposition, and
                    // its completion reruns DoSomething. Otherwise another trick happens while
                    // TrickCount is below the cap and the chance roll succeeds; for example, with
                    // a cap of 3, the third trick leaves TrickCount at 3 and forces a story.
                    if (numWatchers == 0)
                    {
                        InteractionInstance Last = this.CreateSituationSpecificInteraction(this.MagicianSituation.Worker, this.MagicianSituation.Worker, StartMagicShow.Singleton, Magician.InteractionPriority, null, InteractionDone, InteractionDone);
                        ForceSituationSpecificInteraction(this.MagicianSituation.Worker, Last);
                    }
                    else if (this.MagicianSituation.TrickCount < Magician.kTricksInARowCap && RandomUtil.RandomChance01(Magician.kTrickChance))
                    {
                        this.Parent.SetState(new DoTrickSituation(this.Parent));
                    }
                    else
                    {
                        this.Parent.SetState(new TellFunnyStorySituation(this.Parent));
                    }
                }
                else
                {
                    this.MagicianSituation.SetState(this.MagicianSituation.NextState);
                }
            }

            /// <summary>
            /// Removes the pending pause alarm so DoSomething can't fire after this state has been
            /// replaced.
            /// </summary>
            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mDelayHandle);
                mDelayHandle = AlarmHandle.kInvalidHandle;
                base.CleanUp();
            }
            /// <summary>
            /// True in every child state of the show, so fake meta autonomy is paused while tricks
            /// and stories run.
            /// </summary>
            public override bool ShouldPauseFakeMetaAutonomy
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Owns the performance phase: Init prepares the jig and moves the worker; Arrived starts
        /// the show and the first trick; Failed exits; CleanUp ends the show when this state is
        /// left.
        /// </summary>
        public class MagicShowSituation : ChildSituation<MagicianSituation>
        {
            private MagicShowSituation()
            {}
            public MagicShowSituation(MagicianSituation parent) : base(parent)
            {}

            public override void Init(MagicianSituation parent)
            {
                // The jig is created before StartMagicShow is forced because StartMagicShow.Run
                // reads it back through Magician.GetSituation(Actor).Jig; only the worker is
                // registered, leaving the second slot empty.
                Parent.Jig = GlobalFunctions.CreateObjectOutOfWorld(SocialJig.SocialJigMedatorNames.SocialJigTwoPerson.ToString()) as SocialJigTwoPerson;
                Parent.Jig.RegisterParticipants(Parent.Worker, null);
                ForceSituationSpecificInteraction(Parent.Worker, Parent.Worker, StartMagicShow.Singleton, null, this.Arrived, this.Failed);
            }

            /// <summary>
            /// Arrival is the only path into StartShow and the first DoTrickSituation.
            /// </summary>
            private void Arrived(Sim s, float x)
            {
                Parent.StartShow();
                SetState(new DoTrickSituation(this));
            }

            private void Failed(Sim s, float x)
            {
                Exit();
            }

            /// <summary>
            /// Leaving this state ends the show, including when a child switches the top situation
            /// to NextState.
            /// </summary>
            protected override void CleanUp()
            {
                Parent.EndShow();
            }
            public override bool ShouldPauseFakeMetaAutonomy
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Places the jig near the chosen show position and walks the worker to the jig's A spot;
        /// the Test rejects world lots.
        /// </summary>
        public class StartMagicShow : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private class Definition : InteractionDefinition<Sim, IGameObject, StartMagicShow>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "NeverShown: StartMagicShow";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.LotCurrent.IsWorldLot;
                }
            }

            protected override bool Run()
            {
                Vector3 TargetLocation = Magician.GetPositionForMagicShow(this.Actor, this.Actor.LotCurrent);

                SocialJigTwoPerson jig = Magician.GetSituation(Actor).Jig;
                SimIFace.World.FindGoodLocationParams fglParams = new SimIFace.World.FindGoodLocationParams(TargetLocation);
                // The jig is made fully transparent before placement so it never shows in the
                // world.
                jig.SetOpacity(0f, 0f);
                if (!GlobalFunctions.PlaceAtGoodLocation(jig, fglParams, false))
                {
                    return false;
                }
                jig.AddToWorld();
                Route r = Actor.CreateRoute();
                // PlanRouteToJigA builds on the route created from the actor; if either placement
                // or routing fails, the interaction returns false.
                r = jig.PlanRouteToJigA(r, Actor);

                if (!Actor.DoRoute(r))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Follows a trick run with one story, then returns to tricks unless NextState has been
        /// set.
        /// </summary>
        public class TellFunnyStorySituation : ChildSituation<MagicShowSituation>
        {
            private TellFunnyStorySituation()
            { }
            public TellFunnyStorySituation(MagicShowSituation parent)
                : base(parent)
            { }
            private MagicianSituation MagicianSituation
            {
                get
                {
                    return this.Parent.Parent;
                }
            }

            public override void Init(MagicShowSituation parent)
            {
                InteractionInstance Situationspecific = this.CreateSituationSpecificInteraction(this.MagicianSituation.Worker, this.MagicianSituation.Worker, TellFunnyStory.Singleton, Magician.InteractionPriority, null, InteractionDone, InteractionDone);
                ForceSituationSpecificInteraction(this.MagicianSituation.Worker, Situationspecific);
            }

            /// <summary>
            /// Resetting TrickCount here lets the next run of tricks reach the cap again before
            /// another story is forced.
            /// </summary>
            private void InteractionDone(Sim s, float x)
            {
                this.MagicianSituation.TrickCount = 0;
                if (this.MagicianSituation.NextState == null)
                {
                    this.Parent.SetState(new DoTrickSituation(this.Parent));
                }
                else
                {
                    this.MagicianSituation.SetState(this.MagicianSituation.NextState);
                }
            }
            public override bool ShouldPauseFakeMetaAutonomy
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Plays a story animation for a Gaussian length, raising periodic audience reactions and
        /// timed punchlines; mLastReaction and mLastPunchline pace the two.
        /// </summary>
        public class TellFunnyStory : Interaction<Sim, IGameObject>
        {
            float mStoryLength;
            DateAndTime mLastReaction;
            DateAndTime mLastPunchline;
            MagicianSituation mSituation;
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private class Definition : InteractionDefinition<Sim, IGameObject, TellFunnyStory>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "NeverShown: TellFunnyStory";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                mSituation = Magician.GetSituation(this.Actor);
                mStoryLength = RandomUtil.RandomFloatGaussianDistribution(Magician.kStoryLengthMinInMinutes, Magician.kStoryLengthMaxInMinutes);
                this.EnterStateMachine("Magician", "Enter", "x");
                this.StandardEntry();
                AnimateSim("TellStory");
                mLastReaction = SimClock.CurrentTime();
                mLastPunchline = SimClock.CurrentTime();
                this.BeginCommodityUpdates();
                bool Success = this.DoLoop(ExitReason.Default, Loop, null);
                this.EndCommodityUpdates(Success);
                AnimateSim("Exit");
                this.StandardExit();
                return Success;
            }

            /// <summary>
            /// Runs each loop tick. A punchline fires when more than 10 sim minutes have passed
            /// since the last one and resets both timers; otherwise periodic reactions fire after
            /// more than 5 minutes. For example, starting at 0, periodic reactions come just after
            /// 5 and a punchline just after 10.
            /// </summary>
            private void Loop(StateMachineClient smc, LoopData data)
            {
                if (data.mLifeTime > mStoryLength)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Punchline reactions go straight through Reactor with a stagger, not through the
                // Watch mailbox.
                if (SimClock.ElapsedTime(TimeUnit.Minutes, mLastPunchline) > 10f)
                {
                    AnimateSim("Punchline");
                    // Each watcher draws a reaction that is then removed from the pool, so
                    // watchers get different reactions until the pool runs out; for example, with
                    // 3 reactions and 5 watchers, the pool refills for the fourth.
                    List<ReactionTypes> Reactions = new List<ReactionTypes>();
                    foreach (Sim Actor in mSituation.Watchers)
                    {
                        if (Reactions.Count == 0)
                        {
                            Reactions.AddRange(Magician.kWatchMagicShowPunchlineReactionsOverlay);
                        }
                        (Actor.CurrentInteraction as Watch).ClearReactions();
                        ReactionTypes reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(Reactions);
                        Reactions.Remove(reaction);
                        Reactor.React(Actor, this.Actor, reaction);
                    }
                    mLastReaction = SimClock.CurrentTime();
                    mLastPunchline = SimClock.CurrentTime();
                }
                else if (SimClock.ElapsedTime(TimeUnit.Minutes, mLastReaction) > 5f)
                {
                    // Periodic reactions only fill each watcher's Watch fields by chance;
                    // Watch.Loop plays them on its next tick, and each cast expects the watcher's
                    // current interaction to be Watch.
                    foreach (Sim Actor in mSituation.Watchers)
                    {
                        if (RandomUtil.RandomChance01(Magician.kWatchMagicShowPeriodicReactionsFullBodyChance))
                        {
                            (Actor.CurrentInteraction as Watch).FullBody = RandomUtil.GetRandomObjectFromList<ReactionTypes>(Magician.kWatchMagicShowPeriodicReactionsFullBody);
                        }
                        if (RandomUtil.RandomChance01(Magician.kWatchMagicShowPeriodicReactionsOverlayChance))
                        {
                            (Actor.CurrentInteraction as Watch).Overlay = RandomUtil.GetRandomObjectFromList<ReactionTypes>(Magician.kWatchMagicShowPeriodicReactionsOverlay);
                        }
                    }
                    mLastReaction = SimClock.CurrentTime();
                }
            }
        }
    }
}
