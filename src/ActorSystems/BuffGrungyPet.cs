/*
 * Defines the pet version of the Grungy buff with its own instance type. The instance gives dogs
 * and horses no mood effect. ShouldAdd keeps unicorns out entirely, topping up their hygiene
 * instead, and stops a second copy from being added.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGrungyPet : Sims3.Gameplay.ActorSystems.Buff
    {
        public class BuffInstanceGrungyPet : BuffInstance
        {
            public BuffInstanceGrungyPet()
            {
            }

            public BuffInstanceGrungyPet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceGrungyPet(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Dogs and horses get an effect value of 0, so the buff does not change their mood;
            /// other species use the base value.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if ((actor.IsADogSpecies) || (actor.IsHorse))
                {
                    return 0;
                }
                return base.EffectValueForSim(actor);
            }
        }

        public BuffGrungyPet(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGrungyPet(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// The base rules are asked first. A unicorn never gets the buff; if its hygiene is below
        /// OccultUnicorn.MinHygiene it is set to exactly that minimum.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            Sim actor = bm.Actor;
            if (actor.IsUnicorn)
            {
                if (actor.Motives.GetValue(CommodityKind.Hygiene) < OccultUnicorn.MinHygiene)
                {
                    actor.Motives.SetValue(CommodityKind.Hygiene, OccultUnicorn.MinHygiene);
                }
                return false;
            }
            // Refused when the Sim already has this buff.
            return !bm.HasElement(BuffNames.GrungyPet);
        }
    }
}
