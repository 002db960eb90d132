/*
 * Implements the Promise To Protect buff, which clears the Awkward, Embarrassed and Upset buffs
 * from a Sim when it is added. The nested instance records the owning Sim for the buff's lifetime.
 * On removal, the reference is cleared and the instance disposed before the base removal runs.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPromiseToProtect : Sims3.Gameplay.ActorSystems.Buff
    {
        // -- fairy specific code for posed protection buff
        public class BuffInstancePromiseToProtect : BuffInstance
        {
            public Sim mOwner;

            public BuffInstancePromiseToProtect() : base () {}
            public BuffInstancePromiseToProtect(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            public override BuffInstance Clone()
            {
                return new BuffInstancePromiseToProtect(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            
            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }
        }

        public BuffPromiseToProtect(Buff.BuffData info) : base(info) {}

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstancePromiseToProtect(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstancePromiseToProtect ptpbi = bi as BuffInstancePromiseToProtect;
            // The owner is stored before the other buffs are stripped, so the instance names its
            // Sim from the start of the addition.
            ptpbi.mOwner = bm.Actor;

            // Runs once at addition, so these buffs are cleared only if present then; ones gained
            // later while the promise lasts are not touched here.
            bm.Actor.BuffManager.RemoveElement(BuffNames.Awkward);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Embarrassed);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Upset);

            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstancePromiseToProtect ptpbi = bi as BuffInstancePromiseToProtect;
            // The owner is cleared and the instance disposed before base.OnRemoval runs; the
            // instance's Dispose only forwards to the base.
            ptpbi.mOwner = null;
            ptpbi.Dispose(bm);

            base.OnRemoval(bm, bi);
        }
    }
}
