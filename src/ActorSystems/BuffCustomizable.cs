/*
 * Provides a buff whose instances can each override their name and description fields. Callers
 * create an instance through CreateBuffInstance and then set the two texts by key.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffCustomizable : Buff
    {
        public BuffCustomizable(BuffData info) : 
            base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCustomizable(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public class BuffInstanceCustomizable : BuffInstance
        {
            private BuffInstanceCustomizable() { }
            public BuffInstanceCustomizable(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount) { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceCustomizable(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public void SetCustomBuffInstanceName(string buffName)
            {
                // Prefixes the buff list table path to the given key, so "Foo" becomes
                // "Gameplay/Excel/buffs/BuffList:Foo". Pass a bare key, not finished text.
                mBuffName = "Gameplay/Excel/buffs/BuffList:" + buffName;
            }

            public void SetCustomBuffInstanceDescription(string buffDesc)
            {
                mDescription = "Gameplay/Excel/buffs/BuffList:" + buffDesc;
            }
        }
    }
}
