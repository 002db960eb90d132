/*
 * Defines the Unfinished Room buff. It publishes the share of a room that must lack wall and floor
 * covering, with a separate value for Future World, and gaining it removes the decorated buffs.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffUnfinishedRoom : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Given as a fraction, so 0.05 means 5 percent of the room.
        /// </summary>
        [TunableComment("Range:  Percentage.  Description:  Percentage of a room that needs to have missing wall and floor covering to trigger the 'unfinished room' buff."), TunableAttribute]

        private static float kPercentMissingForBuff = 0.05f;

        [TunableAttribute, TunableComment("Range:  Percentage.  Description:  Same as kPercentMissingForBuff, except this percentage is used while in Future World.")]

        private static float kPercentMissingForBuffFuture = 0.05f;

        public static float PercentMissingForBuff
        {
            get
            {
                // The Future World value is used whenever the game is in that world; both values
                // default to 0.05.
                if (Sims3.SimIFace.GameUtils.IsFutureWorld())
                {
                    return Sims3.Gameplay.ActorSystems.BuffUnfinishedRoom.kPercentMissingForBuffFuture;
                }
                return Sims3.Gameplay.ActorSystems.BuffUnfinishedRoom.kPercentMissingForBuff;
            }
        }

        public BuffUnfinishedRoom(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // After the base handling, all three levels of decorated buffs are removed.
            base.OnAddition(bm, bi, travelReaddition);
            bm.RemoveElement(BuffNames.Decorated);
            bm.RemoveElement(BuffNames.NicelyDecorated);
            bm.RemoveElement(BuffNames.BeautifullyDecorated);
        }
    }
}
