/*
 * Measures progress toward a Sim gaining or losing one buff, as the distance between the Sim's
 * current motive value and the nearest value at which that motive's buff trigger would add or
 * remove the buff. The inherited stage logic turns this distance into completion, a progress
 * fraction and time estimates. Because CurrentDelta reads the commodity, buff and wanted state,
 * those must be set before ComputeInitialDelta runs.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
    public class BuffStage : DeltaStage
    {
        private CommodityKind mCommodity;
        protected BuffNames mBuff;
        protected bool mbHasBuff;

        public BuffStage(string name, CommodityKind commodity, BuffNames buff, Direction direction, 
            bool bHasBuff, Sim actor, float expectedRateOfChange, bool showCompletionTime, bool selectable)
            : base(name, actor, expectedRateOfChange, direction, showCompletionTime, selectable, true)
        {
            mCommodity = commodity;
            mBuff = buff;
            mbHasBuff = bHasBuff;
            // Runs only after the three fields above are assigned, because CurrentDelta reads them
            // to fix the baseline distance.
            ComputeInitialDelta(actor);
        }

        protected BuffStage()
        {
        }

        protected override float CurrentDelta(Sim actor)
        {
            // Once the buff's presence already matches the wanted state, a zero distance completes
            // the stage; a motive with no matching trigger also yields zero below.
            if (mbHasBuff == actor.BuffManager.HasElement(mBuff) )
            {
                return 0.0f;
            }
            MotiveTuning mmtuning = actor.GetMotiveTuning(mCommodity);
            float currentMotive = actor.Motives.GetValue(mCommodity);

            float delta = 0.0f;
            foreach (MotiveTuning.MotiveBuffTrigger trigger in mmtuning.BuffTriggers)
            {
                if ( (mbHasBuff && trigger.mAddBuff == mBuff ) ||
                    ( !mbHasBuff && trigger.mRemoveBuff.Contains(mBuff) ) )
                {
                    float triggerValue;
                    // Picks whichever end of the trigger range is nearer. With motive 20, start 50
                    // and end 100, 30 is less than 80, so the target is 50 and the delta is 30.
                    if (Math.Abs(trigger.mTriggerValueStart - currentMotive) < Math.Abs(trigger.mTriggerValueEnd - currentMotive))
                    {
                        triggerValue = trigger.mTriggerValueStart;
                    }
                    else
                    {
                        triggerValue = trigger.mTriggerValueEnd;
                    }
                    delta = triggerValue - currentMotive;
                    break;
                }
            }

            return delta;
        }

        override public ResourceKey GetIconKey()
        {
            return BuffManager.BuffDictionary[(ulong)mBuff].ThumbKey;
        }
    }
}
