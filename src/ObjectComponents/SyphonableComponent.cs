/*
 * Lets a robot Sim draw power from an object. OnStartup attaches SyphonPowerComp to the owner. Its
 * definition lets only EP11 bots use it, greys it out while the object is in use, and allows
 * autonomous use only when the Sim has a low or depleted battery buff. Run routes the Sim near the
 * front of the object, plays the SyphonPower animation and loops. CheckForFinish ends the loop
 * after kMaxTimeToRun seconds or once battery power is full.
 */
using System;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;


namespace Sims3.Gameplay.ObjectComponents
{
     public class SyphonableComponent : StaticObjectComponent
    {
        #region Fields
        #endregion


        #region Properties

        public override System.Type BaseType
        {
            get { return typeof(SyphonableComponent); }
        }
        #endregion

        #region Constructors
        public SyphonableComponent() : base()
        { }
        public SyphonableComponent(GameObject o) : base(o)
        { }
        #endregion

        #region Methods

        public override void OnStartup()
        {
            // The interaction is added at startup, so every owner with this component offers it.
            this.Owner.AddInteraction(SyphonPowerComp.Singleton);
        }

        #region Interactions


        public sealed class SyphonPowerComp : Interaction<Sim, IGameObject>
        {
            /// <summary>
            /// Compared against the loop's lifetime in CheckForFinish; at 10 the loop ends on the
            /// first check after more than ten seconds.
            /// </summary>
            [TunableCommentAttribute("Range:  0 - 100  Description:  Seconds that the interaction should run.")]
            [TunableAttribute]
            private static float kMaxTimeToRun = 10.0f;

            /// <summary>
            /// Used as the inner radius of the ring the Sim routes into, for both route attempts.
            /// </summary>
            [TunableCommentAttribute("Range:  0 - 50  Description:  How close should we try to get to syphon.")]
            [TunableAttribute]
            private static float kMinRouteDistance = 1.0f;

            /// <summary>
            /// Outer radius for the first route attempt; Run doubles it for the second, so 2.0
            /// gives a retry out to 4.0.
            /// </summary>
            [TunableCommentAttribute("Range:  0 - 50  Description:  How far should we try to get to syphon.")]
            [TunableAttribute]
            private static float kMaxRouteDistance = 2.0f;

            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, SyphonPowerComp>
            {               

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Non-bots fail with no tooltip, so they are not offered the interaction at
                    // all.
                    if (!a.SimDescription.IsEP11Bot)
                    {
                        return false;
                    }                    
                    // This is the only failure that sets a tooltip, so a bot sees it greyed out
                    // while someone else is using the object.
                    if (target.InUse || target.UseCount >= 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/SyphonPower:NotWhileInUse", new object[0]));
                        return false;
                    }
                    // Autonomous use needs BatteriesRunningLow or BatteriesDepleted; a
                    // player-directed choice skips this check.
                    if (isAutonomous && (!a.BuffManager.HasElement(BuffNames.BatteriesRunningLow) && !a.BuffManager.HasElement(BuffNames.BatteriesDepleted)))
                    {
                        return false;
                    }

                    return true;
                }


                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                     return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Repair:SyphonPower", new object[0]);
                }
            }


            protected override bool Run()
            {

                // If the nearer ring cannot be reached, a second, wider route is tried before
                // giving up.
                if (!RouteToSyphon(Actor, Target, kMaxRouteDistance))
                {
                    if (!RouteToSyphon(Actor, Target, kMaxRouteDistance * 2.0f))
                    {
                        return false;
                    }
                }

                // Checked again after routing, because the object may have become busy while the
                // Sim walked.
                if (Target.InUse)
                {
                    return false;
                }


                StandardEntry();
                EnterStateMachine("SyphonPower", "Enter", "x");

                CASRobotData robotData = Actor.SimDescription.SupernaturalData as CASRobotData;

                if(robotData != null )
                {
                    // Only set when the Sim has robot data; isHover is true when the robot's form
                    // is Hover.
                    SetParameter("isHover", robotData.Form == RobotForms.Hover);
                }


                BeginCommodityUpdates();
                AnimateSim("Loop");
                // CheckForFinish runs on each pass of the loop; the loop's result is passed on to
                // EndCommodityUpdates and returned by Run.
                bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(CheckForFinish), mCurrentStateMachine);
                EndCommodityUpdates(success);
                AnimateSim("Exit");

                StandardExit();
                return success;
             }


            /// <summary>
            /// Plans a route into a ring around the target, from kMinRouteDistance out to
            /// maxDistance, with the Sim facing the target, and returns whether the Sim completed
            /// the route.
            /// </summary>
            public bool RouteToSyphon(Sim watcher, IGameObject target, float maxDistance)
            {
                Route route = watcher.CreateRoute();

                RadialRangeDestination radial = new RadialRangeDestination();

                // The cone of π/2 (90 degrees) is centred on the target's forward vector, so the
                // Sim stands in front of the object, not behind it.
                radial.mConeVector = target.ForwardVector;
                radial.mfPreferredSpacing = 0.5f;
                radial.mFacingPreference = RouteOrientationPreference.ToDestObject;
                radial.mCenterPoint = target.Position;
                radial.mfMinRadius = SyphonableComponent.SyphonPowerComp.kMinRouteDistance;
                radial.mfMaxRadius = maxDistance;
                radial.mfConeAngle = (float)Math.PI / 2f;
                radial.mTargetObject = target;
                route.AddDestination(radial);

                route.SetOption(Route.RouteOption.TerrainOnly, true);
                route.SetOption(Route.RouteOption.MustPassThroughFence, true);
                route.Plan();

                if (!watcher.DoRoute(route))
                {
                    return false;
                }

                return true;
            }


            private void CheckForFinish(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // Either condition adds the Finished exit reason, which ends DoLoop in Run.
                if (ld.mLifeTime > kMaxTimeToRun || Actor.Motives.IsMax(Autonomy.CommodityKind.BatteryPower))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

            }
        }

        #endregion

        #endregion
    }
}
