/*
 * Grants the well-rested buff only to Sims who are currently sleeping and are not mummies, and
 * lets the bed they sleep in adjust the new instance. For vampires, OnAddition swaps the name,
 * description and icon for a slept-like-the-dead variant. The instance's overridden name and
 * description also switch whenever its target Sim is a vampire.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffWellRested : Buff
	{
        /// <summary>
        /// Used instead of the normal Well Rested buff when a vampire sleeps.
        /// The vampire doesn't really sleep so kSleptLikeTheDeadBuffName 
        /// and kSleptLikeTheDeadBuffDescription are subsitutes.
        /// </summary>
        public const string kSleptLikeTheDeadBuffName = "Gameplay/ActorSystems/OccultVampire/Buffs:SleptLikeTheDead";
        public const string kSleptLikeTheDeadBuffDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:SleptLikeTheDeadDescription";

		public class BuffInstanceBuffWellRested : BuffInstance
		{
			/// <summary>
			/// Set through SetTargetSim. It drives the vampire name and description switch, and
			/// Clone does not copy it.
			/// </summary>
			SimDescription mTargetSim;

			public BuffInstanceBuffWellRested()
				: base()
			{
			}

			public BuffInstanceBuffWellRested(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			//Clone
			public override BuffInstance Clone()
			{
				return new BuffInstanceBuffWellRested(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSim = targetSim;
			}

			public override SimDescription TargetSim
			{
				get
				{
					return mTargetSim;
				}
			}
            /// <summary>
            /// Checks the target Sim, not the buff owner. With no target set, it falls back to the
            /// base name.
            /// </summary>
            public override string BuffName
            {
                get
                {
                    if (TargetSim != null && TargetSim.IsVampire)
                    {
                        return BuffWellRested.kSleptLikeTheDeadBuffName;
                    }
                    else
                    {
                        return base.BuffName;
                    }
                }
            }
            public override string Description
            {
                get
                {
                    if (TargetSim != null && TargetSim.IsVampire)
                    {
                        return BuffWellRested.kSleptLikeTheDeadBuffDescription;
                    }
                    else
                    {
                        return base.Description;
                    }
                }
            }
        }

		public BuffWellRested(Buff.BuffData info)
			: base(info)
		{
		}
		/// <summary>
		/// Requires a sleeping interaction, so the buff never appears while the Sim is awake.
		/// Mummies are refused even while sleeping.
		/// </summary>
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
            if (!(bm.Actor.CurrentInteraction is ISleeping) || bm.Actor.SimDescription.IsMummy)
            {
                return false;
            }
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public override BuffInstance CreateBuffInstance()
		{
			BuffInstanceBuffWellRested bi = new BuffInstanceBuffWellRested(this, BuffGuid, EffectValue, TimeoutSimMinutes);

			return bi;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Only a bed target (IBed) can update the instance. Sleeping on any other object
			// leaves the base values in place.
			if (bm.Actor.CurrentInteraction is ISleeping)
			{
				IBed bed = bm.Actor.CurrentInteraction.Target as IBed;
				if (bed != null)
				{
					bed.UpdateWellRestedBuffBase(bm.Actor, bi);
				}
			}
            // Writes the fields directly on the instance, separately from the name and description
            // overrides that depend on TargetSim.
            if (bm.Actor.SimDescription.IsVampire)
            {
                bi.mBuffName = kSleptLikeTheDeadBuffName;
                bi.mDescription = kSleptLikeTheDeadBuffDescription;
                bi.mThumbKey = ResourceKey.CreatePNGKey("moodlet_sleptlikethedead", 0u);
            }
            // The base call runs last, after the bed and vampire changes are already on the
            // instance.
            base.OnAddition(bm, bi, travelReaddition);
		}
	}
}
