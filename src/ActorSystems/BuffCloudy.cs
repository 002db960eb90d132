/*
 * Shows a rain-cloud effect over a Sim's head for as long as the buff lasts. Adding it first
 * strips the lightning magnet, giddy and not-so-healthy-glow buffs, so it does not sit alongside
 * the other weather-style buffs. OnAddition creates the effect and stores it on the custom
 * instance. Removal or timeout stops the effect abruptly and disposes it, and the instance's own
 * Dispose does the same.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Queries=Sims3.Gameplay.Queries;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffCloudy : Buff
    {
        public BuffCloudy(BuffData info) : 
            base(info)
        {
        }

        /// <summary>
        /// Returns the subclass instance so that OnAddition and OnTimeout have somewhere to keep
        /// the effect handle.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCloudy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Adding any one of the cloudy, giddy or lightning magnet buffs removes the other two,
            // so adding one displaces the others.
            bm.RemoveElement(BuffNames.LightningMagnet);
            bm.RemoveElement(BuffNames.Giddy);
            bm.RemoveElement(BuffNames.NotSoHealthyGlow);

            BuffInstanceCloudy biCloudy = bi as BuffInstanceCloudy;
            biCloudy.CloudsVfx = VisualEffect.Create("ep11BuffRainCloud_main");
            // The effect is parented to the head joint so the cloud follows the Sim as it moves.
            biCloudy.CloudsVfx.ParentTo(bm.Actor, Sim.FXJoints.Head);
            biCloudy.CloudsVfx.Start();
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Removal reuses the timeout cleanup, so both paths end the effect the same way.
            OnTimeout(bm, bi, Buff.OnTimeoutReasons.kBuffTimedOut);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            BuffInstanceCloudy biCloudy = bi as BuffInstanceCloudy;
            biCloudy.CloudsVfx.Stop(VisualEffect.TransitionType.HardTransition);
            biCloudy.CloudsVfx.Dispose();
        }

        public class BuffInstanceCloudy : BuffInstance
        {
            public VisualEffect CloudsVfx;
            public BuffInstanceCloudy() { }
            public BuffInstanceCloudy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceCloudy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                CloudsVfx.Stop(VisualEffect.TransitionType.HardTransition);
                CloudsVfx.Dispose();
            }
        }
    }
}
