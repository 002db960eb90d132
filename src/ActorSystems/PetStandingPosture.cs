/*
 * Extends the ordinary standing posture so that dogs and cats aged teen or older eventually sit
 * down on their own. A PostureSwitcher built in the constructor watches the posture and raises
 * OnSwitchPosture, and SwitchPosture answers by queueing a hidden sit-on-ground interaction. Idle
 * and OnReset rearm the monitor, while OnExitPosture stops it. All other actors get no switcher,
 * so each use of it is guarded by a null check.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class PetStandingPosture : Sim.StandingPosture
    {
        /// <summary>
        /// One static tuning object is shared by every pet's switcher, so changing it affects all
        /// of them at once.
        /// </summary>
        [Tunable]
        [TunableComment("Pets will switch back to the sitting on ground posture based on these tunable values.")]
        private static PostureSwitcherTuning kPostureSwitcherTuning = new PostureSwitcherTuning();

        /// <summary>
        /// Stays null unless the constructor's species and age test passes.
        /// </summary>
        private PostureSwitcher mPostureSwitcher;

        private PetStandingPosture()
        {
        }

        public PetStandingPosture(Sim actor)
            : base(actor)
        {
            // Dogs (any dog species) and cats qualify only from teen up, so puppies, kittens and
            // other species stand without being pushed to sit.
            if ((actor.SimDescription.IsADogSpecies || actor.SimDescription.IsCat) && actor.SimDescription.TeenOrAbove)
            {
                mPostureSwitcher = new PostureSwitcher(mActor, this, kPostureSwitcherTuning);
                // From here on, the switcher calls SwitchPosture whenever it decides the pet
                // should sit.
                mPostureSwitcher.OnSwitchPosture += SwitchPosture;
            }
        }

        public override BridgeOrigin Idle()
        {
            if (mPostureSwitcher != null)
            {
                mPostureSwitcher.ResetMonitor();
            }
            return base.Idle();
        }

        private void SwitchPosture()
        {
            // Queued as a hidden, autonomous interaction at the actor's inherited priority that
            // the player cannot cancel, so the posture change does not show in the queue UI.
            InteractionInstance interactionInstance = PetSittingOnGroundPosture.PetSitOnGround.Singleton.CreateInstance(mActor, mActor, mActor.InheritedPriority(), true, false);
            interactionInstance.Hidden = true;
            mActor.InteractionQueue.Add(interactionInstance);
        }

        public override void OnExitPosture()
        {
            if (mPostureSwitcher != null)
            {
                mPostureSwitcher.StopMonitoring();
            }
            base.OnExitPosture();
        }

        public override Posture OnReset(Interfaces.IGameObject objectBeingReset)
        {
            // The sitting-on-ground state is reset for every actor in this posture, even those
            // without a switcher.
            mActor.PetSittingOnGround.DoReset();
            if (mPostureSwitcher != null)
            {
                // If the actor's object id is no longer valid, monitoring is stopped instead of
                // rearmed.
                if (Sims3.SimIFace.Objects.IsValid(mActor.ObjectId))
                {
                    mPostureSwitcher.ResetMonitor();
                }
                else
                {
                    mPostureSwitcher.StopMonitoring();
                }
            }
            return base.OnReset(objectBeingReset);
        }
    }
}
