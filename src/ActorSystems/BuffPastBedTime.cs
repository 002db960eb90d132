/*
 * Sends the past-bed-time event for the Sim when the buff is added and does nothing else; base
 * OnAddition is not called.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPastBedTime : Buff
    {
        public BuffPastBedTime(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            EventTracker.SendEvent(EventTypeId.kPastBedTime, bm.Actor); //for BuffTime_Past 
        }
    }
}
