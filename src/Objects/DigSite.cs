/*
 * A dig site holds a count of remaining treasures, a site type and a treasure info key, and offers
 * a real and a fake excavate interaction. CreateDigSite packs these values into init parameters
 * and creates the object out of world. OnCreation reads the parameters back, and OnStartup adds a
 * TreasureComponent, picks the model and registers the interactions. Both interactions share
 * ExcavateBase.Run, which routes the sim, places an animation jig and loops. Excavate's loop fires
 * an animation event that calls ExcavateSomething, which spends one treasure and hands items to
 * the sim. When the count reaches zero the site fades, and Cleanup destroys it once no one is
 * using it.
 */
namespace Sims3.Gameplay.Objects {

    using global::System.Collections.Generic;
    using Sims3.UI;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.Utilities;

    public class DigSite : GameObject, IDataDrivenObject
    {
        const string digsiteLocKey = "Gameplay/Excel/Treasures/TreasureComponent:";

        #region Prefab Values
        /// <summary>
        /// Example: "Sims3.Gameplay.Objects".Substring(6) drops "Sims3." to give
        /// "Gameplay.Objects", which becomes "Gameplay/Objects/DigSite".
        /// </summary>
        static readonly string   sLocalizationKey   = "Sims3.Gameplay.Objects".Substring(6).Replace('.', '/') + "/" + nameof(DigSite);
        /// <summary>
        /// Indexed by the integer value of the site type in OnStartup; wasteland sites never index
        /// it.
        /// </summary>
        public static string[]  sDigSiteModels      = new string[] { "digSiteRegular", "digSiteOld", "digSiteAncient" };

        /// <summary>
        /// Used for the non-world-lot route radius, the jig offset in front of the sim, and the
        /// base radius of the location search.
        /// </summary>
        [Tunable]
        [TunableComment("Distance to route to dig site for interactions.")]
        public static float kRouteDistance = 0.85f;

        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        #region ExcavateBase
        /// <summary>
        /// Shared flow for real and fake excavation, where subclasses supply only the per-loop
        /// callback. Both jigs are created here and destroyed in Cleanup.
        /// </summary>
        private abstract class ExcavateBase : Interaction<Sim, DigSite>
        {
            public const string kInteractionIconName = "hud_interactions_excavate";

            IGameObject mDigSiteJig;
            IGameObject mSimJig;

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey(kInteractionIconName, 0u), ThumbnailSize.Medium);
            }

            protected abstract void ExcavateLoopCallback(StateMachineClient smc, InteractionInstance.LoopData loopData);

            /// <summary>
            /// Stops early if routing fails or the site was destroyed or emptied on the way.
            /// Otherwise it enters the state machine, places the jig, loops until an exit reason is
            /// set, and fades an emptied site.
            /// </summary>
            protected override bool Run()
            {
                Vector3 fwd;
                Route route = PlanRoute();

                if (!DoRoute(route, out fwd) || Target.HasBeenDestroyed || Target.NumTreasuresRemaining == 0)
                {
                    // The failure animation plays only when there is no exit reason or the reason
                    // is RouteFailed, so a cancelled sim does not play it. The sim faces the first
                    // current user if there is one.
                    if (!Actor.HasExitReason() || Actor.HasExitReason(ExitReason.RouteFailed))
                    {
                        if (Target.ActorsUsingMe.Count > 0)
                        {
                            Actor.PlayRouteFailure(Target.ActorsUsingMe[0]);
                        }
                        else
                        {
                            Actor.PlayRouteFailure();
                        }
                    }
                    return false;
                }

                StandardEntry();
                EnterStateMachine("DigSite", "Enter", "x");
                // Check the wasteland EP version
                ProductVersion wastelandDigsiteVersion = ProductVersion.EP1;
                bool bActorStateValue         = false;
                if (Target.SiteType == DigSiteType.Wasteland)
                {
                    wastelandDigsiteVersion = ProductVersion.EP11;
                    bActorStateValue         = true;
                }

                SetParameter("WastelandDigsite", bActorStateValue);
                mCurrentStateMachine.SetProductVersion(wastelandDigsiteVersion);
                // The forward from DoRoute is replaced by the sim's own forward, flattened so the
                // jig lies level.
                fwd         = Actor.ForwardVector;
                fwd.y       = 0.0f;
                fwd.Normalize();

                // A copy of the site is placed kRouteDistance ahead of the sim and bound as the
                // "digSite" actor, so the animation plays against it rather than the site.
                mDigSiteJig = GlobalFunctions.CreateJigFromObject(Target);
                mDigSiteJig.SetPosition(Actor.Position + fwd * kRouteDistance);
                mDigSiteJig.SetForward(fwd);
                mDigSiteJig.AddToWorld();
                SetActor("digSite", mDigSiteJig);

                AnimateSim("Loop Excavate");
                BeginCommodityUpdates();

                bool done = DoLoop(ExitReason.Default, new InsideLoopFunction(ExcavateLoopCallback), mCurrentStateMachine);

                EndCommodityUpdates(done);

                // The site only fades here; Cleanup destroys it.
                if (Target.NumTreasuresRemaining <= 0) Target.FadeOut();

                AnimateSim("Exit");

                StandardExit();

                return done;
            }

            /// <summary>
            /// On a world lot the route targets a ring 1 to 3 units from the site, facing it and
            /// limited to its room. Elsewhere it targets kRouteDistance to kRouteDistance + 1 (0.85
            /// to 1.85 by default), as close as possible. Both cases allow direct routes only.
            /// </summary>
            private Route PlanRoute()
            {
                Route r = Actor.CreateRoute();
                r.SetOption(Route.RouteOption.DirectRouteOnly, true);

                if (Target.LotCurrent.IsWorldLot)
                {
                    RouteDestinations.RadialRangeDestination dest = new RouteDestinations.RadialRangeDestination();
                    dest.mCenterPoint = Target.Position;
                    dest.mFacingPreference = RouteOrientationPreference.YesTowardsObject;
                    dest.mfMinRadius = 1.0f;
                    dest.mfMaxRadius = 3.0f;
                    dest.mfPreferredSpacing = 0.2f;
                    dest.mTargetObject = Target;
                    dest.ScoreFunctionWeights[0x02] = 1.0f;
                    dest.ScoreFunctionWeights[0x06] = 1.0f;
                    r.AddDestination(dest);
                    r.SetOption(Route.RouteOption.UseRoutingSlots, false);
                    r.SetValidRooms(Target.LotCurrent.LotId, new int[] { Target.RoomId });
                    r.Plan();
                }
                else
                {
                    r.PlanToPointRadialRange(Target, Target.Position, kRouteDistance, kRouteDistance + 1.0f,
                                             RouteDistancePreference.AsCloseAsPossible,
                                             RouteOrientationPreference.YesTowardsObject, Target.LotCurrent.LotId,
                                             new int[] { Target.RoomId });
                }

                return r;
            }

            /// <summary>
            /// fwd starts as the direction from the site to the planned destination. A world lot
            /// just follows the route. Elsewhere a spot is found by hand and reached through a
            /// two-person social jig.
            /// </summary>
            private bool DoRoute(Route r, out Vector3 fwd)
            {
                Vector3 pos = Target.Position;
                fwd = (r.GetDestPoint() - Target.Position).Normalize();

                if (Target.LotCurrent.IsWorldLot)
                {
                    if (!Actor.DoRoute(r)) return false;
                }
                else
                {
                    // A hidden footprint object at the site pushes the site's users and
                    // referencing sims out of the way, then it is destroyed.
                    Actor.LoopIdle();

                    if (Target.SiteType == DigSiteType.Wasteland)
                    {
                        mSimJig = GlobalFunctions.CreateObject("moonBounce_jig", ProductVersion.EP11, Target.Position,
                                                               Target.Level, Target.ForwardVector);
                    }
                    else
                    {
                        mSimJig = GlobalFunctions.CreateObject("GiantBoulderDark", Target.Position, Target.Level,
                                                               Target.ForwardVector);
                    }

                    mSimJig.SetOpacity(0.0f, 0.0f);

                    List<Sim> lActorsToPush = new List<Sim>();
                    lActorsToPush.AddRange(Target.ActorsUsingMe);
                    lActorsToPush.AddRange(Target.ReferenceList);
                    (mSimJig as Sims3.Gameplay.Abstracts.GameObject).PushSimsFromFootprint(((mSimJig as Sims3.Gameplay.Abstracts.GameObject).GetFootprintNameHashes())[0], Actor,
                                                                                           lActorsToPush, true);
                    mSimJig.Destroy();

                    mSimJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");
                    (mSimJig as SocialJig).RegisterParticipants(Actor, null);

                    bool result = false;

                    // Searches at three radii, kRouteDistance, +0.5 and +1.0 (0.85, 1.35 and 1.85
                    // by default). The || makes each try run only if the earlier ones failed, and
                    // pos, passed by ref, is reset to the site before the next try.
                    result = result ||
                             GlobalFunctions.FindGoodLocationNearby(mSimJig, ref pos, ref fwd, kRouteDistance + 0.0f,
                                                                    GlobalFunctions.FindGoodLocationStrategies.SamePosition,
                                                                    FindGoodLocationBooleans.UseCollisions |
                                                                    FindGoodLocationBooleans.AssertInBuildBuyMode);
                    if (!result) pos = Target.Position;

                    result = result ||
                             GlobalFunctions.FindGoodLocationNearby(mSimJig, ref pos, ref fwd, kRouteDistance + 0.5f,
                                                                    GlobalFunctions.FindGoodLocationStrategies.SamePosition,
                                                                    FindGoodLocationBooleans.UseCollisions |
                                                                    FindGoodLocationBooleans.AssertInBuildBuyMode);
                    if (!result) pos = Target.Position;

                    result = result ||
                             GlobalFunctions.FindGoodLocationNearby(mSimJig, ref pos, ref fwd, kRouteDistance + 1.0f,
                                                                    GlobalFunctions.FindGoodLocationStrategies.SamePosition,
                                                                    FindGoodLocationBooleans.UseCollisions |
                                                                    FindGoodLocationBooleans.AssertInBuildBuyMode);

                    // If no radius finds a spot, the route fails and the method returns false.
                    if (!result) return false;

                    mSimJig.Destroy();

                    // The jig is placed at the found spot facing back along fwd, and the sim
                    // routes to its A side.
                    mSimJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson");
                    (mSimJig as SocialJig).RegisterParticipants(Actor, null);
                    mSimJig.SetPosition(pos);
                    mSimJig.SetForward(-fwd);
                    mSimJig.SetOpacity(0.0f, 0.0f);
                    mSimJig.AddToWorld();

                    return Actor.DoRoute((mSimJig as SocialJig).RouteToJigA(Actor));
                }

                return true;
            }

            /// <summary>
            /// The site is destroyed only when it is empty and nobody else is using it. Both jigs
            /// are removed whether Run finished or stopped partway.
            /// </summary>
            public override void Cleanup()
            {
                if (Target.NumTreasuresRemaining <= 0 && !Target.InUse)
                {
                    Target.Destroy();
                }

                if (mSimJig != null)
                {
                    mSimJig.Destroy();
                    mSimJig = null;
                }

                if (mDigSiteJig != null)
                {
                    mDigSiteJig.Destroy();
                    mDigSiteJig = null;
                }

                base.Cleanup();
            }
        }
        #endregion ExcavateBase
        #region Excavate
        private sealed class Excavate : ExcavateBase
        {
            /// <summary>
            /// Both arrays are indexed by the integer value of the site type and have four entries;
            /// for example, value 1 gives a find every 10 to 30 minutes.
            /// </summary>
            [Tunable]
            [TunableComment("Minimum amount of time in Sim Mins that should pass before the Sim finds something.")]
            private static float[] kMinTimeToFindSomethingPerDigSiteType = new float[] { 5, 10, 15, 15 };

            [Tunable]
            [TunableComment("Maximum amount of time in Sim Mins that should pass before the Sim finds something.")]
            private static float[] kMaxTimeToFindSomethingPerDigSiteType = new float[] { 15, 30, 45, 45 };

            /// <summary>
            /// Counts down by each loop's delta time; when it reaches zero a find is triggered and
            /// the timer is rolled again.
            /// </summary>
            float mMinsUntilFindSomething;
            /// <summary>
            /// Set by the event callback when that find took the last treasure, and used to credit
            /// the dig-site stat.
            /// </summary>
            bool mFoundLast;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, DigSite, Excavate>
            {
                protected override bool Test(Sim a, DigSite target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.NumTreasuresRemaining > 0)
                    {
                        return true;
                    }

                    return false;
                }
            }

            protected override bool Run()
            {
                // The timer must be rolled before base.Run starts the loop that counts it down.
                SetTimeToFindSomething();

                return base.Run();
            }

            /// <summary>
            /// Example: with a timer of 12 and deltas of 5, it goes 7, 2, -3, then the find plays.
            /// The one-shot handler for event 100 is registered before AnimateSim so the event is
            /// caught during that animation.
            /// </summary>
            protected override void ExcavateLoopCallback(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                mMinsUntilFindSomething -= loopData.mDeltaTime;

                if (mMinsUntilFindSomething <= 0)
                {
                    AddOneShotScriptEventHandler(100, EventCallbackExcavate);
                    AnimateSim("Found Something");

                    SetTimeToFindSomething();
                }

                // The sim exits once the site is empty, and the stat counts only if this sim's own
                // find emptied it.
                if (Target.NumTreasuresRemaining <= 0)
                {
                    if (mFoundLast)
                    {
                        Actor.SimDescription.RelicStats.IncrementDigSitesExcavated();
                    }
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            public void EventCallbackExcavate(StateMachineClient sender, IEvent evt)
            {
                // Checked before ExcavateSomething decrements the count, so a count of 1 means
                // this find takes the last treasure.
                mFoundLast = Target.NumTreasuresRemaining == 1;
                Target.ExcavateSomething(this);
            }

            private void SetTimeToFindSomething()
            {
                float minTime = kMinTimeToFindSomethingPerDigSiteType[(int)Target.SiteType];
                float maxTime = kMaxTimeToFindSomethingPerDigSiteType[(int)Target.SiteType];

                mMinsUntilFindSomething = RandomUtil.GetFloat(minTime, maxTime);
            }
        }
        #endregion Excavate
        #region FakeExcavate
        /// <summary>
        /// Only plays the find animation and never calls ExcavateSomething, so the treasure count
        /// never changes.
        /// </summary>
        private sealed class FakeExcavate : ExcavateBase
        {
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Minimum number of minutes to excavate for")]
            private static float kMinExcavateTime = 5;

            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Maximum number of minutes the sim will excavate for")]
            private static float kMaxExcavateTime = 20;

            /// <summary>
            /// Passed to RandomUtil.RandomChance on every loop iteration.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  Percent chance the sim will find a relic (not actually finding one just play the find animation)  This is per animation looop")]
            private static float kFindChance = 1.0f;

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, DigSite, FakeExcavate>
            {
                protected override bool Test(Sim a, DigSite target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only autonomously, only to non-selectable sims, and only while
                    // treasures remain.
                    return isAutonomous && !a.IsSelectable && target.NumTreasuresRemaining > 0;
                }
            }

            float mInteractionTime;

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                // The duration is rolled once per interaction, between 5 and 20 by default.
                mInteractionTime = RandomUtil.GetFloat(kMinExcavateTime, kMaxExcavateTime);
            }

            protected override void ExcavateLoopCallback(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (RandomUtil.RandomChance(kFindChance))
                {
                    AnimateSim("Found Something");
                }

                // The sim stops once the loop's lifetime passes the rolled duration.
                if (loopData.mLifeTime > mInteractionTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }
        #endregion FakeExcavate
        #endregion Prefab Values

        /// <summary>
        /// This default of 5 holds only when there are no init parameters; OnCreation otherwise
        /// takes NumTreasures.
        /// </summary>
        int   mNumTreasuresRemaining = 5;

        public int NumTreasuresRemaining
        {
            get { return mNumTreasuresRemaining; }
        }

        DigSiteType mSiteType;

        public DigSiteType SiteType
        {
            get { return mSiteType; }
        }
        /// <summary>
        /// Empty until OnCreation sets it. It keys the TreasureComponent and the catalog name, and
        /// while empty IsDataValid returns false.
        /// </summary>
        string mTreasureInfoKey = "";

        public DigSite()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();

            // The parameters come from CreateDigSite; without them, type, key and count keep their
            // defaults.
            DigSiteInitParameters initParams = Simulator.GetObjectInitParameters(ObjectId) as DigSiteInitParameters;
            if (initParams != null)
            {
                mSiteType = initParams.SiteType;
                mTreasureInfoKey = initParams.TreasureInfoKey;
                mNumTreasuresRemaining = initParams.NumTreasures;
            }
        }

        /// <summary>
        /// Wasteland sites keep the model of their own resource; other types switch to the model
        /// for their type.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<TreasureComponent>(mTreasureInfoKey);

            if (mSiteType != DigSiteType.Wasteland)
            {
                SetModel(sDigSiteModels[(int)mSiteType]);
            }

            AddInteraction(Excavate.Singleton);
            AddInteraction(FakeExcavate.Singleton);
        }

        public override string CatalogName
        {
            get { return Localization.LocalizeString(digsiteLocKey + mTreasureInfoKey); }
        }

        /// <summary>
        /// Wasteland sites are created from the EP11 "digSiteEP11" resource and all others from
        /// "digSiteRegular", in both cases out of world.
        /// </summary>
        public static DigSite CreateDigSite(DigSiteType type, string treasureKey, int numTreasures)
        {
            DigSiteInitParameters initParams = new DigSiteInitParameters(type, treasureKey, numTreasures);

            if (type == DigSiteType.Wasteland)
            {
                return GlobalFunctions.CreateObjectOutOfWorld("digSiteEP11", ProductVersion.EP11, null, initParams) as DigSite;
            }
            else
            {
                return GlobalFunctions.CreateObjectOutOfWorld("digSiteRegular", null, initParams) as DigSite;
            }
        }

        /// <summary>
        /// The site counts as valid only with a non-empty treasure key;
        /// GetObjectToDeleteOnInvalidData names the site itself.
        /// </summary>
        public bool IsDataValid()
        {
            return !string.IsNullOrEmpty(mTreasureInfoKey);
        }

        public GameObject GetObjectToDeleteOnInvalidData()
        {
            return this;
        }
        /// <summary>
        /// Gets the standard treasure list for the actor, lowers the remaining count by one per
        /// call regardless of how many items the list holds, and gives those items to the sim.
        /// </summary>
        public void ExcavateSomething(InteractionInstance inst)
        {
            Sim actor = inst.InstanceActor;
            List<IGameObject> treasures = TreasureComponent.GetStandardTreasure(actor);

            if (treasures.Count >= 0)
            {
                mNumTreasuresRemaining--;

                TreasureComponent.GiveTreasuresToSim(treasures, actor, true);
            }
        }
    }
}
