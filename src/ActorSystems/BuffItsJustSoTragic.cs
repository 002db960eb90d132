/*
 * A mood buff that toddlers and younger Sims never receive, and neither do Sims with the Stone
 * Hearted trait; for all other Sims, the base ShouldAdd decides. Each instance can hold a
 * reference to a Sim through the ClownSim property.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffItsJustSoTragic : Buff
	{
		public class BuffInstanceItsJustSoTragic : BuffInstance
        {
            /// <summary>
            /// Clone does not copy this field, so a cloned instance starts with no clown Sim.
            /// </summary>
            private Sim mClownSim;

			public Sim ClownSim
			{
				get
				{
					return mClownSim;
				}
				set
				{
					mClownSim = value;
				}
			}

			public BuffInstanceItsJustSoTragic()
            {
            }

			public BuffInstanceItsJustSoTragic(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffItsJustSoTragic.BuffInstanceItsJustSoTragic(this.mBuff, this.mBuffGuid, 
                    this.mEffectValue, this.mTimeoutCount);
            }
        }

        public BuffItsJustSoTragic(Buff.BuffData info)
			: base(info)
		{
		}

        /// <summary>
        /// Age is checked before the trait, and either check returns false before base.ShouldAdd is
        /// reached.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.ToddlerOrBelow)
            {
                return false;
            }

            //Check to see if they had Stone Hearted (you can't feel such negative emotion
            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override BuffInstance CreateBuffInstance()
        {
            // ClownSim stays null on the new instance until something sets it.
            return new BuffItsJustSoTragic.BuffInstanceItsJustSoTragic(this, this.mBuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }
	}
}
