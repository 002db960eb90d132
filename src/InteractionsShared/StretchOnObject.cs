/*
 * A hidden, autonomous-only interaction in which a pet plays a "Stretch" animation on its current
 * pet surface posture. The test passes only when the actor's posture satisfies Sitting on the
 * target and energy is below kEnergyThresholdForStretch. SleepAndNapOnObject reads the same
 * threshold to decide on post-sleep stretches. The scoring function returns a multiplier
 * interpolated across a low energy band and returns 1 outside it.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;


namespace Sims3.Gameplay.InteractionsShared
{
    public sealed class StretchOnObject : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, StretchOnObject>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The isAutonomous check keeps the player from queueing the stretch directly.
                // Energy must be strictly below the threshold.
                return ((a.Posture != null) && a.Posture.Satisfies(CommodityKind.Sitting, target) && (isAutonomous != false) && (a.Motives.GetValue(CommodityKind.Energy) < StretchOnObject.kEnergyThresholdForStretch));
            }
        }

        [ScoringFunction]
        public static float StretchOnObjectScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            float energy = Actor.Motives.GetValue(CommodityKind.Energy);
            // Outside [-60, -40] the multiplier is 1. Inside the band, -60 gives 2, -50 gives 3
            // and -40 gives 4.
            if (energy < kEnergyRange[0] || energy > kEnergyRange[1])
                return 1f;

            float mul = MathHelpers.LinearInterpolate( kEnergyRange[0], kEnergyRange[1], kScoreMultiplyRange[0], kScoreMultiplyRange[1], energy );

            return mul;
        }

        [Tunable]
        [TunableComment("Range: -100 to 100.  Description:  Energy level at which Cat can start autonomously choosing to do stretch.")]
        public static int kEnergyThresholdForStretch = 60;

        /// <summary>
        /// Paired index by index with kScoreMultiplyRange in the scoring function. Both arrays must
        /// keep two elements.
        /// </summary>
        [TunableComment("Range: -100 to 100, Energy level range to linearly interpolate between matching tuned score multiplier values. Note multiplier will be 1 outside this range")]
        private static float[] kEnergyRange = new float[2] { -60, -40 };

        [TunableComment("Range: 1 - any pos #, Mood levels to linearly interpolate between to pick chance of nightmare.")]
        private static float[] kScoreMultiplyRange = new float[2] { 2f, 4f };

        public override void  ConfigureInteraction()
        {
 	        base.ConfigureInteraction();
            // Hidden is set after the base configuration, so the interaction never shows to the
            // player.
            this.Hidden = true;
        }

        protected override bool Run()
        {
            // Both the posture and the target's pet surface cast must succeed before
            // StandardEntry. Otherwise the run fails with nothing started.
            PetSurfacePosture sleepPosture = Actor.Posture as PetSurfacePosture;
            if (sleepPosture == null)
            {
                return false;
            }
            IPetSurface surface = PetSurfaceHelpers.CastToPetSurface(Target);
            if (surface == null)
            {
                return false;
            }
            StandardEntry();
            // Reuses the posture's state machine so the "Stretch" state plays on the machine that
            // is already running.
            mCurrentStateMachine = sleepPosture.CurrentStateMachine;

            BeginCommodityUpdates();

            AnimateSim("Stretch");

            EndCommodityUpdates(true);
            StandardExit();
            return true;
        }
    }
}
