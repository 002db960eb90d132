/*
 * Defines a robot-form transformation buff that, while present, gives the sim a TraitRobotMode
 * motive and a hidden robot-mode trait. OnAddition creates both before base.OnAddition, and
 * OnRemoval removes both before base.OnRemoval, so the pair is added and taken away together. The
 * instance keeps the transformed walk and run cycles for teens and older only.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffRobotForm : BuffTransformation {
        public BuffRobotForm(BuffData info)
            : base(info) {
        }

        public override BuffInstance CreateBuffInstance() {
            return new BuffInstanceRobotForm(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition) {
            bm.Actor.Motives.CreateMotive(CommodityKind.TraitRobotMode);
            bm.Actor.TraitManager.AddHiddenElement(TraitNames.RobotModeOnHiddenTrait);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi) {
            bm.Actor.Motives.RemoveMotive(CommodityKind.TraitRobotMode);
            bm.Actor.TraitManager.RemoveElement(TraitNames.RobotModeOnHiddenTrait);
            base.OnRemoval(bm, bi);
        }

        public class BuffInstanceRobotForm : BuffTransformationInstance {
            /// <summary>
            /// Private, so only this class can build an instance without arguments.
            /// </summary>
            private BuffInstanceRobotForm() {
            }

            public BuffInstanceRobotForm(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
            }

            public override BuffInstance Clone() {
                return new BuffInstanceRobotForm(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override Sim.WalkStyle GetWalkCycle() {
                // Teens and older take the base transformation walk cycle; younger sims get
                // AutoSelect.
                if (TargetSim.TeenOrAbove) {
                    return base.GetWalkCycle();
                }
                return Sim.WalkStyle.AutoSelect;
            }

            public override Sim.WalkStyle GetRunCycle() {
                // Same age rule as GetWalkCycle, applied to running.
                if (TargetSim.TeenOrAbove) {
                    return base.GetRunCycle();
                }
                return Sim.WalkStyle.AutoSelect;
            }
        }
    }
}
