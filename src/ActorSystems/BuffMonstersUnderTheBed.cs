/*
 * Decides when the monsters-under-the-bed buff may be added, and gives each instance a slot for
 * the bed object that caused it; Clone copies that slot. The buff is blocked only when the Sim has
 * Someone To Watch Over Me and another Sim on the same lot has Promise To Protect.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMonstersUnderTheBed : Buff
    {
        public class BuffInstanceMonstersUnderTheBed : BuffInstance
        {
            private IGameObject mBedThatGaveBuff;

            public IGameObject BedThatGaveBuff
            {
                get { return mBedThatGaveBuff; }
                set { mBedThatGaveBuff = value; }
            }

            public BuffInstanceMonstersUnderTheBed()
            {
            }

            public BuffInstanceMonstersUnderTheBed(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                BuffInstanceMonstersUnderTheBed result = new BuffInstanceMonstersUnderTheBed(this.mBuff,
                    this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
                // Copies the reference, so the original and the clone point at the same bed
                // object.
                result.BedThatGaveBuff = BedThatGaveBuff;

                return result;
            }

        }

        public BuffMonstersUnderTheBed(Buff.BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe))
            {
                // Only Sims on the actor's current lot are checked, and the actor itself is
                // skipped, so its own Promise To Protect does not count.
                foreach (Sim sim in bm.Actor.LotCurrent.GetSims())
                {
                    if (sim != bm.Actor && sim.BuffManager.HasElement(BuffNames.PromiseToProtect))
                    {
                        return false;
                    }
                }
            }

            // Returns true without calling base.ShouldAdd, so only the check above can block the
            // buff.
            return true;
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceMonstersUnderTheBed(this, this.mBuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }
    }
}
