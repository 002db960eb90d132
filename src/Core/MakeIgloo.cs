/*
 * Lets a Sim build an igloo on terrain, either by starting a new one or by joining one already
 * under way. Run creates a hidden igloo when the target is not one already, routes the Sim to an
 * adult or child slot, and only then shows it and enters the "Igloo" state machine. While the
 * build loop runs, LoopDel adds progress into mTempProgress. Each animation event 777 moves that
 * progress into the igloo through EventCallbackUpdateState, and events 110 and 111 hide and show
 * the snow brick. Cleanup removes the Sim from the igloo's use list and destroys the brick when
 * Run did not get that far.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public partial class MakeIgloo : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// At 2.5 and by the same reckoning as the tuning note, a full build takes 40 Sim
            /// minutes for one builder.
            /// </summary>
            [Tunable, TunableComment("The percentage of work that is completed per a Sim minute.  If set to '2', the igloo would take 50 minutes to build.")]
            static float kPercentagePerMinute = 2.5f;

            /// <summary>
            /// An All Weather Champion builds at 2.5 × 2 = 5 per minute, so a solo build takes 20
            /// minutes.
            /// </summary>
            [Tunable, TunableComment("The percentage per minute multiplier for All Weather Champion Sims..")]
            static float kAllWeatherChampPPMMultiplier = 2f;

            /// <summary>
            /// LoopDel grants this only while more than one Sim is on the igloo's use list.
            /// </summary>
            [Tunable, TunableComment("The amount of social a Sim will gain per minute when two Sims are building an igloo together.")]
            static float kSocialPerMinute = 1.5f;

            /// <summary>
            /// The carried brick prop, created fresh on each Run and destroyed in Cleanup.
            /// </summary>
            private GameObject mBrick;
            /// <summary>
            /// Holds either the targeted igloo or the one CreateAndPlaceIgloo made;
            /// CreateAndPlaceIgloo sets it back to null when placement fails.
            /// </summary>
            private IIgloo mIgloo;
            /// <summary>
            /// Progress gathered by LoopDel since the last 777 event, which hands it to the igloo
            /// and resets it to zero.
            /// </summary>
            private float mTempProgress;
            new public static readonly InteractionDefinition Singleton = new Definition();

            [TunableComment("int > 0: After this many Igloos are on the lot sims will " +
                "stop autonomously choosing to make them until one melts bringing the number back below this tunable.")]
            [Tunable]
            public static int kNumIgloosToDisallowAutonomy = 5;

            /// <summary>
            /// Targets an existing igloo at its own position; for a plain terrain click the base
            /// hit position is used.
            /// </summary>
            public override Vector3 GetTargetPosition()
            {
                IIgloo igloo = Target as IIgloo;
                if (igloo != null)
                    return igloo.Position;
                return base.GetTargetPosition();
            }

            /// <summary>
            /// For an existing igloo the base lookup is used; otherwise the lot is found from the
            /// clicked point.
            /// </summary>
            public override Lot GetTargetLot()
            {
                IIgloo igloo = Target as IIgloo;
                if (igloo != null)
                    return base.GetTargetLot();
                return LotManager.GetLotAtPoint(Hit.mPoint);
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_igloo", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Medium);
            }

            /// <summary>
            /// RouteToSlotList reports which slot it reached, and that index (0 to 2) is passed to
            /// the animation as "routingSlotIndex".
            /// </summary>
            private static Slot[] kAdultRoutingSlots = { Slot.Routing18Score0, Slot.Routing18Score1, Slot.Routing18Score2 };
            /// <summary>
            /// Children use these igloo-specific slots in place of the adult routing slots.
            /// </summary>
            private static Slot[] kChildRoutingSlots = { Slot.IglooRoutingSlotZeroAdults, Slot.IglooRoutingSlotOneAdult, Slot.IglooRoutingSlotTwoOrMoreAdults };

            /// <summary>
            /// Order matters: create and route first, then show the igloo, claim it, and set up the
            /// state machine before looping. Teardown runs in reverse order.
            /// </summary>
            protected override bool Run()
            {
                bool buildingNewIgloo = false;
                mIgloo = Target as IIgloo;
                if (mIgloo == null)
                {
                    // If target isn't an existing igloo, then create a new one
                    if (!CreateAndPlaceIgloo())
                    {
                        // Reached when no igloo object could be made or no spot with a positive
                        // score was found nearby.
                        Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Beds/Igloo:NoRoomToBuildTNS"), StyledNotification.NotificationStyle.kGameMessageNegative);
                        return false;
                    }

                    buildingNewIgloo = true;
                }

                int routingSlotIndex;
                // A child Sim routes to kChildRoutingSlots and every other Sim to
                // kAdultRoutingSlots.
                if (!Actor.RouteToSlotList(mIgloo, Actor.SimDescription.Child ? kChildRoutingSlots : kAdultRoutingSlots, out routingSlotIndex))
                {
                    if (buildingNewIgloo)
                    {
                        // A failed route destroys the igloo this run created, so no hidden,
                        // unbuilt object is left behind.
                        DestroyObject(mIgloo);
                    }
                    return false;
                }

                // This is checked only after routing, so an igloo that was finished or melted
                // while the Sim walked over ends the interaction.
                if (mIgloo.IsComplete || mIgloo.IsMelted)
                {
                    return false;
                }

                if (buildingNewIgloo)
                {
                    // Only make it visible after routing has succeeded
                    mIgloo.SetHiddenFlags(HiddenFlags.Nothing);
                }

                ((IGameObject)mIgloo).AddToUseList(Actor);

                // Look-ats are turned back on at the end of Run or, on an early exit, in Cleanup.
                Actor.LookAtManager.DisableLookAts();

                // Set state machine to be built from igloo
                EnterStateMachine("Igloo", "Enter", "x");
                // All three events go to one handler that switches on the id: 777 applies
                // progress, and 110 and 111 hide and show the brick.
                AddPersistentScriptEventHandler(777u, new SacsEventHandler(EventCallbackUpdateState));
                AddPersistentScriptEventHandler(110u, new SacsEventHandler(EventCallbackUpdateState));
                AddPersistentScriptEventHandler(111u, new SacsEventHandler(EventCallbackUpdateState));

                // Create a brick and shove that in the actor slot
                mBrick = GlobalFunctions.CreateObjectOutOfWorld("accessoryBrickSnow", ProductVersion.EP8) as GameObject;
                // The brick is optional; the animation runs without it if creation fails.
                if (mBrick != null)
                {
                    SetActor("accessoryBrickSnow", mBrick);
                }

                SetActor("igloo", mIgloo);

                // Set build height
                SetParameter("BuildHeight", mIgloo.UseLowBuildAnims ? UpgradeHeight.Low : UpgradeHeight.Normal);
                // The slot index is converted to a Number so the state machine parameter can take
                // it.
                Number numRoutingSlots = (Number)routingSlotIndex;
                SetParameter("routingSlotIndex", numRoutingSlots);

                // Ended by EndCommodityUpdates, which receives the loop's success flag.
                BeginCommodityUpdates();

                // Whilst building, progress is accumulated in the loop delegate method
                AnimateSim("Build");

                // Loop until the igloo has been completed, or he gets cancelled.
                bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine);

                AnimateSim("Exit");

                // Refreshes the igloo's look after the final progress update.
                mIgloo.UpdateIglooState();

                EndCommodityUpdates(success);
                ((IGameObject)mIgloo).RemoveFromUseList(Actor);
                Actor.LookAtManager.EnableLookAts();
                return success;
            }

            /// <summary>
            /// The use-list removal and look-at restore happen only if Run left the Sim on the use
            /// list, as on a cancel partway through.
            /// </summary>
            public override void Cleanup()
            {
                GameObject igloo = mIgloo as GameObject;
                // The Contains check avoids a double removal, since Run already removes the actor
                // and re-enables look-ats on a normal exit.
                if (igloo != null && igloo.ActorsUsingMe.Contains(Actor))
                {
                    igloo.RemoveFromUseList(Actor);

                    Actor.LookAtManager.EnableLookAts();
                }

                // Remove the brick
                if (mBrick != null)
                {
                    // Cleared after destroying so the brick cannot be destroyed a second time.
                    mBrick.Destroy();
                    mBrick = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Returns false, with mIgloo left null, if the igloo cannot be created or placed; on
            /// success the igloo is in the world but not fully visible yet.
            /// </summary>
            private bool CreateAndPlaceIgloo()
            {
                // Create the igloo out of the world and keep it hidden until the sim has routed to it
                mIgloo = GlobalFunctions.CreateObject("igloo", ProductVersion.EP8, Vector3.OutOfWorld) as IIgloo;

                if (mIgloo == null)
                {
                    return false;
                }

                // Autonomous builds search around the Sim, while user-directed builds search
                // around the clicked point.
                Vector3 position = Autonomous ? Actor.Position : Hit.mPoint;
                Vector3 forward = Actor.ForwardVector;
                FindGoodLocationBooleans restrictions = FindGoodLocationBooleans.LocationMustScorePositive;
                // FindGoodLocationNearby may move position and forward through ref, and only spots
                // that score positive are accepted.
                if (!GlobalFunctions.FindGoodLocationNearby(mIgloo, ref position, ref forward, 0.0f, GlobalFunctions.FindGoodLocationStrategies.All, restrictions))
                {
                    // We couldn't find a good location, delete the igloo and return false
                    mIgloo.Destroy();
                    mIgloo = null;
                    return false;
                }

                mIgloo.SetPosition(position);
                ((IGameObject)mIgloo).SetForward(forward);
                // Only temporarily visible until Run clears the hidden flags after routing
                // succeeds.
                mIgloo.SetHiddenFlags(HiddenFlags.TestingTemporarilyVisible);
                mIgloo.AddToWorld();
                return true;
            }

            /// <summary>
            /// Called from the state machine on events 777, 110 and 111 registered in Run.
            /// </summary>
            private void EventCallbackUpdateState(StateMachineClient sender, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 777:
                        // Add the temp progress that we have been accumulating during this time
                        GameObject target = mIgloo as GameObject;

                        // UpdateCompletion takes the pending progress and reports whether the
                        // igloo is now complete.
                        bool markAsComplete = mIgloo.UpdateCompletion(mTempProgress);
                        mTempProgress = 0;

                        // Every builder adds its own progress, but only the first Sim on the use
                        // list finishes the build or refreshes the igloo state. For example, with
                        // two builders only the first sends kBuiltIgloo and ends both
                        // interactions.
                        if (target.ActorsUsingMe[0] == Actor)
                        {
                            if (markAsComplete)
                            {
                                Actor.AddExitReason(ExitReason.Finished);
                                EventTracker.SendEvent(EventTypeId.kBuiltIgloo, Actor);

                                if (target.ActorsUsingMe.Count > 1)
                                {
                                    foreach (Sim buildingHelper in target.ActorsUsingMe)
                                    {
                                        if (buildingHelper != Actor)
                                        {
                                            // Each helper gets its own kBuiltIgloo event, with the
                                            // lead builder as the first argument, and is told to
                                            // finish.
                                            EventTracker.SendEvent(EventTypeId.kBuiltIgloo, Actor, buildingHelper);
                                            buildingHelper.AddExitReason(ExitReason.Finished);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                mIgloo.UpdateIglooState();
                            }
                        }

                        // Reset build height
                        SetParameter("BuildHeight", mIgloo.UseLowBuildAnims ? UpgradeHeight.Low : UpgradeHeight.Normal);
                        break;
                    // Hides the brick at once, since the fade duration is 0.
                    case 110:
                        // Hide brick
                        mBrick.SetOpacity(0.0f, 0.0f);
                        break;
                    // Shows the brick again at once.
                    case 111:
                        // Show brick
                        mBrick.SetOpacity(1.0f, 0.0f);
                        break;
                }
            }

            /// <summary>
            /// Called on every loop tick. Progress is the per-minute rate times the tick's delta
            /// time, so with a delta of 0.5 minutes a normal Sim adds 1.25 and an All Weather
            /// Champion adds 2.5.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                GameObject target = mIgloo as GameObject;
                // Progress grows by the per-minute rate scaled by loop delta time, so build speed
                // follows Sim minutes rather than the loop rate.
                mTempProgress += (this.Actor.HasTrait(TraitNames.AllWeatherChampion) ? kPercentagePerMinute * kAllWeatherChampPPMMultiplier : kPercentagePerMinute) * loopData.mDeltaTime;
                // The count includes this Sim, so Social rises only when someone else is building
                // too.
                if (target.ActorsUsingMe.Count > 1)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Social, kSocialPerMinute * loopData.mDeltaTime);
                }
            }
        }
    }
}
