/*
 * Repair component for Umbrella objects that switches the umbrella's geometry between normal and
 * broken states, choosing the held or ground variant by whether it is being held. On breaking, it
 * also restarts the drip effect of the actor's holding posture when one is already running, then
 * runs the base break handling; handymen can't repair it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects {
    public class UmbrellaBreakable : RepairableComponent {
        private UmbrellaBreakable() {
        }

        public UmbrellaBreakable(Umbrella umbrella, RepairableComponent.RepairableType type, RepairableComponent.Tuning tuning)
            : base(umbrella, type, tuning) {
        }

        protected override void OnBroken(Sim actor, bool startFx) {
            Umbrella script = base.mScriptObject as Umbrella;
            // If the script object isn't an Umbrella, the geometry change is skipped but the rest
            // still runs.
            if (script != null) {
                base.mScriptObject.SetGeometryState(script.BeingHeld ? "Broken" : "BrokenGround");
            }

            if (actor != null) {
                Umbrella.HoldingUmbrella search = Umbrella.SearchForHoldingUmbrellaPosture(actor);
                if (search != null) {
                    // Stopping then starting restarts a running drip effect; none is started if it
                    // wasn't running.
                    if (search.AlreadyHasEffect) {
                        search.StopDripFx();
                        search.StartDripFx();
                    }
                }
            }

            base.OnBroken(actor, startFx);
        }

        /// <summary>
        /// Unlike OnBroken, the base handler isn't called here and drip effects are left alone.
        /// </summary>
        protected override void OnRepaired(IActor actor) {
            Umbrella script = base.mScriptObject as Umbrella;

            if (script != null) {
                base.mScriptObject.SetGeometryState(script.BeingHeld ? "Normal" : "NormalGround");
            }
        }

        public override bool CanBeRepairedByHandyman() {
            return false;
        }
    }
}
