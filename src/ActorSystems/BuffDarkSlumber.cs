/*
 * Drains the Sim's energy by a tunable amount, clamped to the energy motive's tuned range when
 * tuning exists. It then pushes a user-directed pass-out interaction as a continuation, with its
 * IgnoreExhaustedBuff flag set. When the buff is removed, the Sim receives the Nauseous buff.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Skills;
using Sims3.Metadata;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDarkSlumber : Buff
    {
        public BuffDarkSlumber(Buff.BuffData info)
            : base(info)
        { }

        [Tunable, TunableComment("Range: 0 - 200. Description: Energy loss when getting this de-buff")]
        private static float kEnergyLoss = 50.0f;

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // If the energy motive has no tuning, the current value is written back unchanged,
            // because the loss is applied only in the clamp branch.
            float defaultEnergyValue = bm.Actor.Motives.GetValue(CommodityKind.Energy);
            MotiveTuning energyTuning = bm.Actor.GetMotiveTuning(CommodityKind.Energy);
            if (energyTuning != null)
            {
                // With the default loss of 50, an energy of 30 becomes -20 and is then raised to
                // the tuned minimum if that minimum is higher.
                defaultEnergyValue = MathUtils.Clamp(defaultEnergyValue - kEnergyLoss, energyTuning.Min, 
                    energyTuning.Max);
            }

            bm.Actor.Motives.SetValue(CommodityKind.Energy, defaultEnergyValue);

            BuffExhausted.PassOut passOut = BuffExhausted.PassOut.Singleton.CreateInstance(bm.Actor, bm.Actor,
                new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as BuffExhausted.PassOut;
            passOut.IgnoreExhaustedBuff = true;
            bm.Actor.InteractionQueue.PushAsContinuation(passOut, true);

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromEatingAnApple);

            base.OnRemoval(bm, bi);
        }
    }
}
