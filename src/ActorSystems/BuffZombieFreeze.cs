/*
 * On timeout, rolls whether a teen-or-older Sim who is not already PermaZombie turns. Without
 * Zombie, a kPercentChanceZombified roll adds Zombie. With it, a kPercentChancePermaZombified roll
 * swaps Zombie for PermaZombie. Both additions record Origin.FromEatingBrainFreeze.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffZombieFreeze : Buff
    {
        public BuffZombieFreeze(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Percentages on a 0-100 scale, passed to RandomChance, so the default 50 is an even
        /// chance.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0-100  Description:  Percent chance of recieving the Zombified! buff on timeout.")]
        public static float kPercentChanceZombified = 50.0f;

        [Tunable]
        [TunableComment("Range:  0-100  Description:  Percent chance of recieving the Perma-Zombified! buff, if the sim has the Zombified! buff already on timeout.")]
        public static float kPercentChancePermaZombified = 50.0f;

        [Tunable]
        [TunableComment("Zombie Commodity change rate per hour when eating Brain Freeze")]
        public static float kZombieCommodityChangeRate = 50.0f;

        [Tunable]
        [TunableComment("Broadcaster params for adding the CreepedOut moodlet to sims around someone eating Brain Freeze")]
        public static ReactionBroadcasterParams kBrainFreezeCreepedOutBroadcasterParams = new ReactionBroadcasterParams();

        [Tunable]
        [TunableComment("Chance that a sim getting close to another sim eating the brainfreeze ala mode will get creeped out.")]
        public static float kBrainFreezeCreepedOutChance = 50.0f;

        /// <summary>
        /// Children and younger, and Sims already PermaZombie, get no roll at all.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            if (bm.Actor.SimDescription.TeenOrAbove && !bm.HasElement(BuffNames.PermaZombie))
            {
                if (bm.HasElement(BuffNames.Zombie))
                {
                    if (RandomUtil.RandomChance(kPercentChancePermaZombified))
                    {
                        // Zombie is removed before PermaZombie is added, so the Sim does not hold
                        // both.
                        bm.RemoveElement(BuffNames.Zombie);
                        bm.AddElement(BuffNames.PermaZombie, Origin.FromEatingBrainFreeze);
                    }
                }
                else if (RandomUtil.RandomChance(kPercentChanceZombified))
                {
                    bm.AddElement(BuffNames.Zombie, Origin.FromEatingBrainFreeze);
                }
            }
        }
    }
}
