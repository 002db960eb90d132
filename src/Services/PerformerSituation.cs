/*
 * Runs a visiting performer's show on a lot as a service situation. The constructor pins the
 * worker's motives and starts at WaitToRoute, whose follow-up state is ShowSituation.
 * ShowSituation builds two social jigs and forces StartShow, which places one jig and routes the
 * worker to its slot. On arrival PrepareShow starts the show alarm and offers Watch, whose
 * watchers loop until they lose interest or CleanUpShow finishes them. The child and parent share
 * the jigs, broadcaster and watcher list through the parent. AutonomouslyDecideToStartShow lets a
 * performer create this situation by itself on a busy community lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    public class PerformerSituation : ServiceSituation
    {
        /// <summary>
        /// Filled by AddWatcher and emptied by RemoveWatcher. A List accepts the same sim twice and
        /// Remove drops only one entry. CleanUpShow gives every sim still listed
        /// ExitReason.Finished.
        /// </summary>
        public List<Sim> Watchers = new List<Sim>();
        public int TrickCount;
        /// <summary>
        /// Set in PrepareShow to call TimeToGo once the drawn show length has passed. It is owned
        /// by this situation and deleted on reset.
        /// </summary>
        AlarmHandle FinishedAlarm;

        /// <summary>
        /// Created in PrepareShow around the Watch interaction and disposed in CleanUpShow.
        /// </summary>
        ReactionBroadcaster Broadcaster;

        /// <summary>
        /// TimeToGo stores HangAroundBeforeLeaving here instead of switching to it directly.
        /// </summary>
        public ChildSituation<PerformerSituation> NextState;

        /// <summary>
        /// Two-person jig with the worker registered. StartShow falls back to it when LargeJig
        /// cannot be placed.
        /// </summary>
        SocialJig Jig;

        /// <summary>
        /// Built from mLargeJigName and tried first by StartShow.
        /// </summary>
        SocialJig LargeJig;

        string mLargeJigName;
        Slot mTargetRoutingSlot;

        public PerformerSituation() { }

        public PerformerSituation(Service service, Lot lot, Sim worker, int cost, string largeJigName, Slot targetRoutingSlot)
            : base(service, lot, worker, cost)
        {
            // Motives are maxed and their decay frozen for the whole visit, and meta autonomy is
            // turned off. EndService calls RestoreMotives to undo this.
            worker.AssignRole(this);
            (Worker as Sim).Autonomy.Motives.MaxEverything();
            (Worker as Sim).Autonomy.Motives.FreezeDecayEverythingExcept();
            (Worker as Sim).Autonomy.AllowedToRunMetaAutonomy = false;
            // SituationTuning picks residential or community settings from the lot at the time of
            // this call.
            SetState(new WaitToRoute<PerformerSituation, ShowSituation>(this, SituationTuning));
            ScheduleSwitchWorkerToServiceOutfit();

            // ShowSituation.Init reads mLargeJigName and StartShow reads mTargetRoutingSlot, so
            // both must be set before that state is entered.
            mLargeJigName = largeJigName;
            mTargetRoutingSlot = targetRoutingSlot;
        }
        public override void SetToLeave()
        {
            NPCLeavingMessage(LeavingReason.NPCDismissed);
            SetState(new LeaveLot<PerformerSituation>(this));
        }
        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            base.SetToFire(serviceSim, firer);
            NPCLeavingMessage(LeavingReason.NPCFired);
            SetState(new NPCIsFired<PerformerSituation>(firer, this));
        }
        public override void EndService()
        {
            // Motives are restored and the service link is cleared before Exit. Clearing
            // mDestroyWorkerOnExit tells Exit to keep the worker sim.
            RestoreMotives();
            Worker.Service = null;
            mDestroyWorkerOnExit = false;
            Exit();
        }
        protected override void CleanUp()
        {
            // ShowSituation.CleanUp may already have run CleanUpShow. Its null checks skip the
            // released jigs and broadcaster on this second pass.
            base.CleanUp();
            CleanUpShow();
        }

        public Tuning SituationTuning
        {
            get
            {
                if ( Lot.IsResidentialLot)
                {
                    return PerformerBase.kResidentialLotSituationTuning;
                }
                else
                {
                    return PerformerBase.kCommunityLotSituationTuning;
                }
            }
        }

        internal void AddWatcher(Sim Actor)
        {
            Watchers.Add(Actor);
        }

        internal void RemoveWatcher(Sim Actor)
        {
            Watchers.Remove(Actor);
        }

        internal void TimeToGo()
        {
            // Alarm callback: it only records the next state.
            NextState = new HangAroundBeforeLeaving<PerformerSituation>(this, SituationTuning);
        }

        void PrepareShow()
        {
            AddRelationshipWithEverySimInHousehold();
            // The show length in minutes is drawn from a Gaussian bounded by the tuning minimum
            // and maximum.
            float showLength = RandomUtil.RandomFloatGaussianDistribution(PerformerBase.kShowLengthMinInMinutes,
                                                                          PerformerBase.kShowLengthMaxInMinutes);
            FinishedAlarm = AlarmManager.Global.AddAlarm(showLength, TimeUnit.Minutes, new AlarmTimerCallback(TimeToGo), "Show Ends", AlarmType.DeleteOnReset, this);
            // Watch is added as an interaction on the worker, and socials with the worker are
            // disabled. The broadcaster then offers Watch to sims reached by
            // kWatchShowBroadcaster.
            Worker.AddInteraction(Watch.Singleton);
            Worker.DisableSocialsOnSim();
            Broadcaster = new ReactionBroadcaster(Worker, PerformerBase.kWatchShowBroadcaster, Watch.Singleton);
        }

        void CleanUpShow()
        {
            // Each resource is nulled after release, so a repeated call skips it.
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
            if (LargeJig != null)
            {
                LargeJig.Destroy();
                LargeJig = null;
            }
            NPCLeavingMessage(LeavingReason.NPCJobDone);
            Worker.RemoveInteractionByType(Watch.Singleton);
            Worker.EnableSocialsOnSim();
            // ExitReason.Finished ends each watcher's DoLoop in Watch.Run. Watch.Cleanup then
            // calls StopWatching.
            foreach (Sim watcher in Watchers)
            {
                watcher.AddExitReason(ExitReason.Finished);
            }
        }

        public class ShowSituation : ChildSituation<PerformerSituation>
        {
            private ShowSituation(){}
            public ShowSituation(PerformerSituation parent) : base(parent) { }

            public override void Init(PerformerSituation parent)
            {
                // Both jigs are created out of the world; StartShow decides which one is placed.
                // The large jig's name comes from the constructor argument.
                Parent.Jig = GlobalFunctions.CreateObjectOutOfWorld( SocialJig.SocialJigMedatorNames.SocialJigTwoPerson.ToString() ) as SocialJig;
                Parent.Jig.RegisterParticipants(Parent.Worker, null);

                Parent.LargeJig = GlobalFunctions.CreateObjectOutOfWorld(Parent.mLargeJigName, ProductVersion.EP6) as SocialJig;
                
                // The worker is forced to run StartShow on itself. Arrived or Failed runs
                // depending on the outcome.
                ForceSituationSpecificInteraction(Parent.Worker,
                    Parent.Worker,
                    StartShow.Singleton,
                    null,
                    new Callback(Arrived),
                    new Callback(Failed));
            }
            void Arrived(Sim s, float x)
            {
                // PrepareShow runs before the trick state is entered, so the alarm, broadcaster
                // and Watch exist while tricks play.
                Parent.PrepareShow();
                // This changes only this child's state, while Failed replaces the parent's whole
                // state with LeaveLot.
                SetState((Parent.Service as PerformerBase).GetTrickSituation(this));
            }
            void Failed(Sim s, float x)
            {
                Parent.SetState(
                    new LeaveLot<PerformerSituation>(Parent)
                    );
            }

            protected override void CleanUp()
            {
                // Ending this child state ends the show even if the parent situation continues.
                Parent.CleanUpShow();
            }

            public override bool ShouldPauseFakeMetaAutonomy
            {
                get
                {
                    return true;
                }
            }
        }

        public class AutonomouslyDecideToStartShow : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Interaction Overrides

            protected override bool Run()
            {
                // Constructing the situation is enough, because its constructor assigns the role
                // and sets the first state; the new object is not kept. Cost is 0. Run returns
                // true even when the creating service is not a PerformerBase.
                PerformerBase service = Actor.SimDescription.CreatedByService as PerformerBase;
                if (service != null)
                {
                    new PerformerSituation(
                        Actor.SimDescription.CreatedByService,
                        Actor.LotCurrent,
                        Actor,
                        0,
                        service.JigName,
                        service.TargetRoutingSlot);

                    DoCommodityUpdates();
                }
                return true;
            }

            #endregion
            #region InteractionDefinition methods

            class Definition
                : InteractionDefinition<Sim, Sim, AutonomouslyDecideToStartShow>
            {
                protected override String GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "NeverAppears: AutonomouslyDecideToStartShow";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes only for a sim targeting itself, created by a PerformerBase, not
                    // already in a performer situation, on a community lot holding at least
                    // kMinimumNumberOfSimsOnLotToAutonomouslyStartShow sims.
                    if ((a == target)
                        && (a.SimDescription.CreatedByService is PerformerBase)
                        && PerformerBase.GetSituation(a) == null
                        && a.LotCurrent.IsCommunityLot
                        && a.LotCurrent.GetSimsCount() >= PerformerBase.kMinimumNumberOfSimsOnLotToAutonomouslyStartShow)
                    {
                        return true;
                    }
                    return false;
                }
            }
            #endregion
            // Generally, the scoring multipler should be higher given the number of sims on the lot so that 
            // people are more likely to decide to perform when there are a lot of folks watching
            [ScoringFunction]
            public static float PerformerScoringMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair)
            {
                // For example, 10 sims on the lot gives a multiplier of 13, and an empty lot still
                // gives 3.
                return 3 + Actor.LotCurrent.GetSimsCount();
            }
        }

        public class StartShow : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Interaction Overrides

            protected override bool Run()
            {
                // A DJ succeeds at once without placing any jig or routing.
                if (Actor.Service is DJ)
                {
                    return true;
                }
                // The large jig is hidden and placed near the ideal show position first. If no
                // spot is found, the two-person jig is tried at the same spot, and when both fail
                // StartShow returns false.
                Vector3 idealPosition = PerformerBase.GetPositionForShow(Actor , Actor.LotCurrent);
                SocialJig socialJig = PerformerBase.GetSituation(Actor).LargeJig;
                World.FindGoodLocationParams searchParameters = new World.FindGoodLocationParams(idealPosition);
                socialJig.SetOpacity(0.0f, 0.0f);
                if (!GlobalFunctions.PlaceAtGoodLocation(socialJig, searchParameters, false))
                {
                    socialJig = PerformerBase.GetSituation(Actor).Jig;
                    socialJig.SetOpacity(0f, 0f);
                    if (!GlobalFunctions.PlaceAtGoodLocation(socialJig, searchParameters, false))
                    {
                        return false;
                    }
                }
                Vector3 position = socialJig.Position;
                socialJig.SetPosition(position);
                socialJig.SetOpacity( 0f, 0f );
                socialJig.AddToWorld();
                Route r = Actor.CreateRoute();
                // The jig's own footprint is ignored so the route can end at a slot inside it.
                r.AddObjectToIgnoreForRoute(socialJig.ObjectId);
                if (!r.PlanToSlot(socialJig, PerformerBase.GetSituation(Actor).mTargetRoutingSlot).Succeeded())
                {
                    // On a failed plan the worker turns to the jig and plays the route-failure
                    // animation before giving up.
                    Actor.RouteTurnToFace(socialJig.Position);
                    Actor.PlayRouteFailure();
                    return false;
                }
                if (!Actor.DoRoute(r))
                {
                    return false;
                }
                return true;
            }

            [DoesntRequireTuning]
            class Definition : InteractionDefinition<Sim, IGameObject, StartShow>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "NeverShown: StartShow";
                }
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered anywhere except on the world lot.
                    return !a.LotCurrent.IsWorldLot;
                }
            }
            #endregion
        }

        public class Watch : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Public so a reaction can be queued from outside. Loop plays and clears these queued
            /// values.
            /// </summary>
            public ReactionTypes FullBody = ReactionTypes.None;
            public ReactionTypes Overlay = ReactionTypes.None;
            float mAttentionSpan;

            public override void Cleanup()
            {
                base.Cleanup();
                // Paired with StartWatching in Run. It runs on every exit, including a failed
                // route before StartWatching was reached.
                PerformerBase.StopWatching(Target, Actor);
            }

            #region Interaction Overrides

            protected override bool Run()
            {
                bool route = true;
                // The watcher only turns in place when it already stands inside the ring between
                // min and max radius and can see the performer. For example, with radii 2 and 6, a
                // visible performer 4 away gives a turn, while one 8 away gives a route.
                float targetDistance = (Actor.Position - Target.Position).Length();
                if (targetDistance > PerformerBase.kWatchMinRadius && targetDistance < PerformerBase.kWatchMaxRadius)
                {
                    route = !Actor.CouldSeeObject(Target, Actor.Position);
                }
                if (route)
                {
                    Route r = Actor.CreateRoute();
                    r.SetOption(Route.RouteOption.UseRoutingFootprint, true);
                    // The route goes to a point within the radius range, inside the cone in front
                    // of the performer, in the performer's room, facing the performer.
                    r.PlanToPointRadialRange(Target, Target.Position, PerformerBase.kWatchMinRadius, PerformerBase.kWatchMaxRadius, Target.ForwardVector, PerformerBase.kWatchConeAngle,
                                 RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[]{ Target.RoomId } );
                    if (!Actor.DoRoute(r))
                    {
                        return false;
                    }
                }
                else
                {
                    Actor.RouteTurnToFace(Target.Position);
                }

                // Each watcher draws its own attention span, so watchers leave at different times.
                mAttentionSpan = RandomUtil.RandomFloatGaussianDistribution(PerformerBase.kWatcherAttentionSpanMinInMinutes,
                                                                            PerformerBase.kWatcherAttentionSpanMaxInMinutes);
                PerformerBase.StartWatching(Target, Actor);
                Actor.LoopIdle();
                StandardEntry();
                BeginCommodityUpdates();
                Actor.RegisterGroupTalk();
                // DoLoop runs until an exit reason is added, either by Loop when attention runs
                // out or by CleanUpShow when the show ends.
                bool result = DoLoop(ExitReason.Default, Loop, null);
                Actor.UnregisterGroupTalk();
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            void Loop(StateMachineClient smc, LoopData data)
            {
                // Once the loop's lifetime passes the span drawn in Run, Finished is added and the
                // loop ends.
                if (data.mLifeTime > mAttentionSpan)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
                Actor.TryGroupTalk();
                // FullBody wins: it plays without overlay and the tick returns, so a queued
                // Overlay waits for the next tick.
                if (FullBody != ReactionTypes.None)
                {
                    Actor.PlayReaction(FullBody, Target, ReactionSpeed.ImmediateWithoutOverlay);
                    FullBody = ReactionTypes.None;
                    return;
                }
                if (Overlay != ReactionTypes.None)
                {
                    Actor.PlayReaction(Overlay, Target, ReactionSpeed.Immediate);
                    Overlay = ReactionTypes.None;
                }   
            }
           
            /// <summary>
            /// Drops both queued reactions without playing them.
            /// </summary>
            internal void ClearReactions()
            {
                FullBody = ReactionTypes.None;
                Overlay = ReactionTypes.None;
            }

            #endregion
            #region InteractionDefinition methods

            class Definition
                : InteractionDefinition<Sim, Sim, Watch>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override String GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The localized name is chosen by the target's gender.
                    return Localization.LocalizeString(target.IsFemale, "Gameplay/Services/PerformerSituation/Watch:Watch");
                }
            }

            #endregion
        }
    }
}
