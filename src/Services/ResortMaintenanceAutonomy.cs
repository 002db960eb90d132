/*
 * Lets a resort maintenance worker sweep on its own: the interaction drops an invisible jig at a
 * random spot on the worker's current lot, routes to the jig's slot, and plays the sweep animation
 * in a timed loop. Run creates and places the jig first, and Cleanup destroys any jig the
 * interaction still holds.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Services
{
    public partial class ResortMaintenance : Service
    {
        #region Resort Maintenance Autonomous Sweep
        public class AutonomousSweep : Interaction<Sim, Sim>
        {
            public static ISoloInteractionDefinition Singleton = new Definition();

            private class Definition : SoloSimInteractionDefinition<AutonomousSweep>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to sims whose Service is a ResortMaintenance; no other
                    // condition is checked.
                    if (!(a.Service is ResortMaintenance))
                        return false;

                    return true;
                }
            }

            //sweeping time
            [Tunable, TunableComment("Num Sim Mins it takes to sweep")]
            private static int kSweepTime = 5;

            /// <summary>
            /// Owned by this interaction: TryCreateJig sets it and DestroyJig clears it.
            /// </summary>
            private Jig mJig = null;

            protected override bool Run()
            {
                if (!CreateAndPlaceJig())
                    return false;

                // If routing fails, the run ends with the jig still held, and Cleanup destroys it.
                if (!Actor.RouteToSlot(mJig, Slot.RoutingSlot_0, false, mJig.ObjectId))
                    return false;

                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "resortworkersweepidle");

                SetActor("x", Actor);

                bool succeeded = false;
                // Commodity updates cover the whole animation, and EndCommodityUpdates is told
                // whether the timed loop finished.
                BeginCommodityUpdates();
                mCurrentStateMachine.EnterState("x", "Enter");
                AnimateSim("Loop Sweep");
                // Loops the sweep for kSweepTime sim minutes; the Exit animation plays even when
                // the loop is cut short.
                succeeded = DoTimedLoop(kSweepTime);
                AnimateSim("Exit");
                EndCommodityUpdates(succeeded);

                return succeeded;
            }


            public override void Cleanup()
            {
                if (mJig != null)
                    DestroyJig();
                base.Cleanup();
            }

            #region Jig control
            private bool CreateAndPlaceJig()
            {
                if (!TryCreateJig())
                    return false;

                if (!TryPlaceJig())
                {
                    // A jig that was created but could not be placed is destroyed here, so nothing
                    // is left in the world.
                    DestroyJig();
                    return false;
                }

                return true;
            }

            private bool TryCreateJig()
            {
                // The jig is created out of the world and set to zero opacity, so it stays
                // invisible while it is added and moved.
                mJig = GlobalFunctions.CreateObject("sweep_jig", ProductVersion.EP10, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as Jig;
                if (mJig == null)
                    return false;

                mJig.SetOpacity(0, 0);
                mJig.AddToWorld();

                return true;
            }

            private bool TryPlaceJig()
            {
                Lot lot = Actor.LotCurrent;

                // First, make sure we can put the jig on the lot.

                bool sameFloor = true;
                bool nearWalls = true;
                TerrainType terrainSuitability = TerrainType.Default;
                Vector3 pos, forward;
                World.FindGoodLocationParams param;

                // Takes a random position on the actor's current lot, on the same floor and near
                // walls; FindGoodLocation then adjusts it for the jig or reports failure.
                pos = lot.GetRandomPosition(sameFloor, nearWalls, terrainSuitability, new sbyte[] { 0 });
                param = new World.FindGoodLocationParams(pos);
                if (!GlobalFunctions.FindGoodLocation(mJig, param, out pos, out forward))
                    return false;

                mJig.SetPosition(pos);
                mJig.SetForward(forward);

                return true;
            }

            private void DestroyJig()
            {
                mJig.Destroy();
                mJig = null;
            }
            #endregion
        }
        #endregion
    }
}
