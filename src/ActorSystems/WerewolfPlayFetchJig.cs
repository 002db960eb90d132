/*
 * Runs a game of fetch between a human Sim (the jig's SimA) and a werewolf (SimB). The human
 * interaction drives everything: it queues the werewolf's linked interaction next, routes both
 * Sims to their jig slots, synchronizes them, and sets up a state machine with either a newly
 * created stick or a wand passed in through ThrowingObject. It then loops throws until a time cap
 * or a couch-potato quit ends it. The werewolf interaction only routes, syncs and idles until the
 * human side finishes it. The human side's Cleanup destroys the jig and either returns the wand to
 * inventory or destroys the stick.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
	public class WerewolfPlayFetchJig : SocialJigTwoPerson
	{
        /// <summary>
        /// Human half of the pair; it owns the jig's lifetime and the throwing object.
        /// </summary>
        public class PlayFetchHumanInteraction : Interaction<Sim, WerewolfPlayFetchJig>
        {
            #region Tuning

            /// <summary>
            /// Chance passed to RandomUtil.RandomChance once per throw, and only when the werewolf
            /// has the CouchPotato trait.
            /// </summary>
            [Tunable, TunableComment("The chance to quit after one throw for lazy dogs")]
            private static float kQuitAfterOneThrow = 80f;

            /// <summary>
            /// Added to liking on every loop pass, so fake throws raise it as much as real ones.
            /// </summary>
            [Tunable, TunableComment("The LTR increase for each throw")]
            private static float kLTRIncrease = 5f;

            /// <summary>
            /// Rolled once per pass to choose the FakeOut animation over Throw.
            /// </summary>
            [Tunable, TunableComment("The chance to make a fake throw")]
            private static float kFakeThrowChance = 80f;

            /// <summary>
            /// Compared at the end of each pass with the sim minutes elapsed since mEnteryTime, so
            /// the pass that crosses the limit still plays in full.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  The max amount of time [in Sim Min] that the sims will play fetch with each other.")]
            private static float kMaxTimeToPlayFetch = 240f;

            #endregion

            #region Definition of Interaction

            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, WerewolfPlayFetchJig, PlayFetchHumanInteraction>
            {
                /// <summary>
                /// Only the jig's SimA may run the human half.
                /// </summary>
                protected override bool Test(Sim a, WerewolfPlayFetchJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a == target.SimPlayer;
                }
            }

            #endregion

            #region Fields

            /// <summary>
            /// Fetched with creation allowed, and only after both Sims are synced.
            /// </summary>
            Relationship mRelationship = null;
            /// <summary>
            /// Either set through ThrowingObject before Run (the wand path) or created by
            /// SetupStick when still null.
            /// </summary>
            IGameObject mThrowingObject = null;
            /// <summary>
            /// Only created when a wand was actually removed from the actor's inventory.
            /// </summary>
            VisualEffect mStickGlowEffect = null;
            /// <summary>
            /// Marks the start of throwing, not the start of the interaction, so routing and sync
            /// time don't count against kMaxTimeToPlayFetch.
            /// </summary>
            DateAndTime mEnteryTime;

            /// <summary>
            /// Any non-null value sends Run down the wand path. A non-wand object passes through
            /// SetupWand unchanged and is later destroyed like the stick.
            /// </summary>
            public IGameObject ThrowingObject
            {
                set { mThrowingObject = value; }
            }
            #endregion

            public override string GetInteractionName()
            {
                return Localization.LocalizeString(kInteractionLocKey);
            }

            public override ThumbnailKey GetIconKey()
            {
                // Use Werewolf's thumbnail for the parent pie menu.

                if (Target.WerewolfPlayer != null)
                    return Target.WerewolfPlayer.GetThumbnailKey();

                return base.GetIconKey();
            }

            protected override bool Run()
            {
                // Builds the werewolf half on the same jig with the same priority and autonomy,
                // links it back to this instance, and puts it at the front of the werewolf's
                // queue. If the queue refuses it, Run fails before anyone routes.
                WerewolfPlayFetchJig.PlayFetchWerewolfInteraction linkedInteraction = PlayFetchWerewolfInteraction.Singleton.CreateInstance(Target, Target.WerewolfPlayer, GetPriority(), Autonomous, CancellableByPlayer) as WerewolfPlayFetchJig.PlayFetchWerewolfInteraction;
                linkedInteraction.LinkedInteractionInstance = this;
                bool active = Target.WerewolfPlayer.InteractionQueue.AddNext(linkedInteraction);
                if(!active)
                    return false;

                // The human goes to jig slot A. Failure shows the not-enough-space notice and ends
                // before StandardEntry, so there is no StandardExit to pair.
                if (!Target.RouteSim(Actor))
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultWerewolf:NotEnoughSpace"), StyledNotification.NotificationStyle.kSystemMessage, Actor.ObjectId);
                    return false;
                }

                StandardEntry();
                // Each failure after StandardEntry must call StandardExit before returning.
                if(!SafeToSync())
                {
                    StandardExit();
                    return false;
                }

                Actor.LoopIdle();

                // The human starts sync as the leader; the werewolf half calls StartSync(false).
                if(!StartSync(true))
                {
                    StandardExit();
                    return false;
                }

                // The human is actor "x", the werewolf "y", the jig "fetchJig". The throwing
                // object is bound as "stick" below, even when it is a wand.
                EnterStateMachine("WerewolfPlayFetch", "Enter", "x");
                SetActor("y", Target.WerewolfPlayer);
                SetActor("fetchJig", Target);
                if (null == mThrowingObject)
                {
                    SetupStick();
                }
                else
                {
                    SetupWand();
                }
                
                if(mThrowingObject == null)
                {
                    StandardExit();
                    return false;
                }

                mCurrentStateMachine.SetActor("stick", mThrowingObject);
                mCurrentStateMachine.EnterState("y", "Enter");

                // Waits for the werewolf half to set its level to Routed. On timeout,
                // FinishLinkedInteraction lets the werewolf's idle loop end too.
                if (!Actor.WaitForSynchronizationLevelWithSim(Target.WerewolfPlayer, Sim.SyncLevel.Routed, 40f))
                {
                    FinishLinkedInteraction(true);
                    WaitForSyncComplete();
                    StandardExit();
                    
                    return false;
                }

                BeginCommodityUpdates();
                mRelationship = Relationship.Get(Actor, Target.WerewolfPlayer, true);
                // The object enters the world only here. Earlier failures leave it out of world
                // for Cleanup to remove or return.
                mThrowingObject.AddToWorld();
                AnimateJoinSims("Ready");
                mEnteryTime = SimClock.CurrentTime();
                // Calls ThrowLoop each pass until an exit reason such as Finished is added.
                DoLoop(ExitReason.Default, ThrowLoop, mCurrentStateMachine);
                AnimateSim("Exit");
                EndCommodityUpdates(true);

                // Ends the werewolf's DoLoop; WaitForSyncComplete then lets both sides exit
                // together.
                FinishLinkedInteraction(true);
                WaitForSyncComplete();
                StandardExit();

                return true;
            }

            /// <summary>
            /// Each pass plays one animation, raises liking, then checks the two stop conditions.
            /// Example: with the default 240, the first pass ending 240 or more sim minutes after
            /// mEnteryTime adds Finished and the loop stops.
            /// </summary>
            private void ThrowLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                bool fakeOut = RandomUtil.RandomChance(kFakeThrowChance);
                if (true == fakeOut)
                    AnimateSim("FakeOut");
                else
                    AnimateSim("Throw");

                mRelationship.LTR.UpdateLiking(kLTRIncrease);

                // Only a couch-potato werewolf can quit early, rolled again after every throw.
                if(Target.WerewolfPlayer.HasTrait(TraitNames.CouchPotato))
                    if(RandomUtil.RandomChance(kQuitAfterOneThrow))
                        Actor.AddExitReason(ExitReason.Finished);

                if (SimClock.ElapsedTime(TimeUnit.Minutes, mEnteryTime) >= kMaxTimeToPlayFetch)
					Actor.AddExitReason(ExitReason.Finished);
            }

            /// <summary>
            /// Only a MagicWand is handled. It is taken from the actor's inventory, switched to
            /// geometry state "pillowOff", and given a glow on its FXRoot slot. If removal fails,
            /// the wand is still thrown but gets no glow and no use-list entry.
            /// </summary>
            private void SetupWand()
            {
                MagicWand wand = mThrowingObject as MagicWand;
                if(wand == null)
                    return;

                if (Actor.Inventory.TryToRemove(wand))
                {
                    wand.SetGeometryState("pillowOff");
                    mStickGlowEffect = VisualEffect.Create(wand.GlowVfxName);
                    mStickGlowEffect.ParentTo(wand, Slot.FXRoot);
                    mStickGlowEffect.Start();
                    mThrowingObject.AddToUseList(Actor);
                }
            }

            /// <summary>
            /// Reverses SetupWand: stops the glow, moves the wand out of world, restores "pillowOn"
            /// and puts it back in the actor's inventory. Clearing the field makes a second call
            /// skip the object.
            /// </summary>
            private void CleanupWand()
            {
                if (mStickGlowEffect != null)
                {
                    mStickGlowEffect.Stop();
                    mStickGlowEffect.Dispose();
                }
                
                if(mThrowingObject != null)
                {
                    mThrowingObject.UnParent();
                    mThrowingObject.RemoveFromUseList(Actor);
                    mThrowingObject.SetPosition(Vector3.OutOfWorld);
                    mThrowingObject.ResetBindPoseWithRotation();
                    mThrowingObject.SetGeometryState("pillowOn");
                    Actor.Inventory.TryToAdd(mThrowingObject);
                    mThrowingObject = null;
                }
            }

            private void SetupStick()
            {
                // Created out of world; Run adds it to the world only after sync succeeds.
                mThrowingObject = GlobalFunctions.CreateObjectOutOfWorld("accessoryWerewolfFetchStick", ProductVersion.EP7);
                mThrowingObject.AddToUseList(Actor);
            }

            /// <summary>
            /// Destroys whatever non-wand object is held and clears the field, so repeated calls
            /// are harmless.
            /// </summary>
            private void DestroyStick()
            {
                if (mThrowingObject != null)
                {
                    mThrowingObject.UnParent();
                    mThrowingObject.RemoveFromUseList(Actor);
                    mThrowingObject.Destroy();
                    mThrowingObject = null;
                }
            }

            /// <summary>
            /// The jig is destroyed here, never in Run, so every exit path of Run relies on this
            /// method to remove it. The field is type-tested before either helper clears it.
            /// </summary>
            public override void Cleanup()
            {
                if (Target != null)
                {
                    Target.Destroy();
                    Target = null;
                }

                if (mThrowingObject is MagicWand)
                    CleanupWand();
                else
                    DestroyStick();

                base.Cleanup();
            }

            public override Sim GetSyncTarget()
            {
                return Target.WerewolfPlayer;
            }
        }

        /// <summary>
        /// Werewolf half; it never creates or cleans up anything and just follows the human half.
        /// </summary>
        public class PlayFetchWerewolfInteraction : Interaction<Sim, WerewolfPlayFetchJig>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, WerewolfPlayFetchJig, PlayFetchWerewolfInteraction>
            {
                protected override bool Test(Sim a, WerewolfPlayFetchJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the jig's SimB may run the werewolf half.
                    return a == target.WerewolfPlayer;
                }
            }

            public override string GetInteractionName()
            {
                return Localization.LocalizeString(kInteractionLocKey);
            }

            public override ThumbnailKey GetIconKey()
            {
                // Use the human Sim's thumbnail for the parent pie menu.

                if (Target.SimPlayer != null)
                    return Target.SimPlayer.GetThumbnailKey();

                return base.GetIconKey();
            }

            protected override bool Run()
            {
                // Refuses to run unless the human half linked itself, as its Run does when queuing
                // this one.
                if(LinkedInteractionInstance == null)
                    return false;

                if (!Target.RouteWerewolf(Actor))
                    return false;

                StandardEntry(false);
                if (!StartSync(false))
                {
                    StandardExit(false,false);
                    return false;
                }
                    
                // This is the level the human half waits for before throwing starts.
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                BeginCommodityUpdates();
                // With no callback, the loop just idles until the human half finishes the link.
                // Its result feeds EndCommodityUpdates and the return value.
                bool flag = DoLoop(ExitReason.Default);
                FinishLinkedInteraction(false);
                WaitForSyncComplete();
                EndCommodityUpdates(flag);
                StandardExit(false);
                return flag;
            } 

            public override Sim GetSyncTarget()
            {
                return Target.SimPlayer;
            }
        }

        public const string kInteractionLocKey = "Gameplay/Excel/Socializing/Action:PlayFetch";
        /// <summary>
        /// Same key as the literal used for the human half's routing-failure notice.
        /// </summary>
        public const string kTNSNotEnoughSpaceKey = "Gameplay/ActorSystems/OccultWerewolf:NotEnoughSpace";

        public bool IsLongDistance = true;
        /// <summary>
        /// SimA is always the thrower and SimB the werewolf; both Definition tests and both
        /// GetSyncTarget overrides rely on this mapping.
        /// </summary>
        public Sim SimPlayer
        {
            get{return base.SimA;}
        }

        public Sim WerewolfPlayer
        {
            get{return base.SimB;}
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public static WerewolfPlayFetchJig CreateInstance()
        {
			// Created out of world; PlaceJig puts it in the world.
			return GlobalFunctions.CreateObjectOutOfWorld("playFetchWerewolf_jig", ProductVersion.EP7) as WerewolfPlayFetchJig;
        }

        public bool RouteSim(Sim sim)
        {
            Route route = RouteToJigA(sim);
            return sim.DoRoute(route);
        }

        public bool RouteWerewolf(Sim wolf)
        {
            Route route = RouteToJigB(wolf);
            return wolf.DoRoute(route);
        }

        //overrides below
        protected override void OnRegisterParticipants(Sim simA, Sim simB)
        {
        }

        /// <summary>
        /// If either Sim is outside, base placement is used. If both are inside, a random spot on
        /// the human's current lot is snapped to the floor and adjusted to a nearby free spot, and
        /// the placement is rejected if that spot is indoors. Example: two Sims in a house get the
        /// jig placed outdoors on the same lot, or no jig at all.
        /// </summary>
        public override bool PlaceJig(Sim actorA, Sim actorB)
        {
            if (actorA.IsOutside || actorB.IsOutside)
        	{
                return base.PlaceJig (actorA, actorB);
            }

            Lot lotCurrent = actorA.LotCurrent;
            if (lotCurrent == null)
            {
                return false;
            }
            
            Vector3 position = lotCurrent.GetRandomPosition(false, true);
            Vector3 forward = RandomUtil.GetRandomDirXZ();
            position = World.SnapToFloor(position);
            if (!GlobalFunctions.FindGoodLocationNearby(this, ref position, ref forward))
            {
                return false;
            }
            if (GlobalFunctions.IsInside(position.x, position.y, position.z, 0f))
            {
                return false;
            }
            SetPosition(position);
            SetForward(forward);
            // Made fully transparent before entering the world so the jig itself never shows.
            SetOpacity(0f, 0f);
            AddToWorld();
            return true;
        }
    }
}
