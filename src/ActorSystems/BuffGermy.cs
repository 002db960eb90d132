/*
 * Germy buff that turns the carrying Sim into a source of proximity contagion. On addition a
 * ReactionBroadcaster is placed on the owning Sim. For each Sim that broadcaster reports,
 * GermyContagionCallback asks that Sim's HealthManager to roll a possible contagion, and on
 * removal the broadcaster is disposed. The instance remembers its owning Sim, shortens its timeout
 * indoors and lets callers lengthen it up to a tuned cap. Sims immune to allergies and sickness
 * never receive it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffGermy : Buff
	{
		public class BuffInstanceGermy : BuffInstance
		{
			private bool mIsIndoors;
			public ReactionBroadcaster GermyContagionBroadcaster;
			private float mCurrentTotalDurationIncrease;
			private SimDescription mOwningSim;

			public bool IsIndoors
			{
				set
				{
					if (mIsIndoors != value)
					{
						mIsIndoors = value;
						// The timeout is rescaled only on a change: 100 minutes becomes 70 indoors
						// and returns to 100 outdoors.
						if (value)
						{
							mTimeoutCount = TimeoutCount * BuffGermy.kIndoorDurationMutliplier;
							return;
						}
						mTimeoutCount = TimeoutCount / BuffGermy.kIndoorDurationMutliplier;
					}
				}
			}

			public BuffInstanceGermy()
			{
			}
			public BuffInstanceGermy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffGermy.BuffInstanceGermy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
				{
					mIsIndoors = this.mIsIndoors
				};
			}
			public override void SetTargetSim(SimDescription targetSim)
			{
				mOwningSim = targetSim;
			}
			/// <summary>
			/// Extends the remaining timeout by delta, scaled by the indoor multiplier, while
			/// keeping the total of all extensions at or under kMaxDurationIncrease. With the cap
			/// at 1440, suppose 1400 has already been added and an outdoor delta of 100 arrives:
			/// 1500 is over the cap, so only 40 is added and the total is pinned at 1440. Indoors
			/// the same delta counts as 70.
			/// </summary>
			public void ModifyDuration(float delta)
			{
				if (mIsIndoors)
				{
					delta *= BuffGermy.kIndoorDurationMutliplier;
				}
				if (mCurrentTotalDurationIncrease + delta < BuffGermy.kMaxDurationIncrease)
				{
					mTimeoutCount += delta;
					mCurrentTotalDurationIncrease += delta;
					return;
				}
				mTimeoutCount += BuffGermy.kMaxDurationIncrease - mCurrentTotalDurationIncrease;
				mCurrentTotalDurationIncrease = BuffGermy.kMaxDurationIncrease;
			}

            public override SimDescription TargetSim
            {
                get
                {
                    return mOwningSim;
                }
            }
        }

		[Tunable, TunableComment("duration modifer when sim is indoors")]
		private static float kIndoorDurationMutliplier = 0.7f;
		[Tunable, TunableComment("Broadcaster that is on the sim who is sick")]
		private static ReactionBroadcasterParams kSickBroadcastParams = new ReactionBroadcasterParams();
		[Tunable, TunableComment("max possible duration increase")]
		private static float kMaxDurationIncrease = 1440f;

		public BuffGermy(Buff.BuffData info) : base(info)
		{
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			return !bm.Actor.SimDescription.IsImmuneToAllergiesAndSickness() && base.ShouldAdd(bm, axisEffected, moodValue);
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffGermy.BuffInstanceGermy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffGermy.BuffInstanceGermy buffInstanceGermy = bi as BuffGermy.BuffInstanceGermy;
			// bi.TargetSim reads mOwningSim, so SetTargetSim must have run on this instance before
			// it is added.
			buffInstanceGermy.GermyContagionBroadcaster = new ReactionBroadcaster(bi.TargetSim.CreatedSim, BuffGermy.kSickBroadcastParams, new ReactionBroadcaster.BroadcastCallback(GermyContagionCallback));
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffGermy.BuffInstanceGermy buffInstanceGermy = bi as BuffGermy.BuffInstanceGermy;
			// The null check lets removal run on an instance whose broadcaster was never created
			// or was already cleared.
			if (buffInstanceGermy.GermyContagionBroadcaster != null)
			{
				buffInstanceGermy.GermyContagionBroadcaster.Dispose();
				buffInstanceGermy.GermyContagionBroadcaster = null;
			}
			base.OnRemoval(bm, bi);
		}
		private void GermyContagionCallback(Sim s, ReactionBroadcaster rb)
		{
			HealthManager healthManager = s.SimDescription.HealthManager;
			if (healthManager != null)
			{
				healthManager.PossibleProximityContagion();
			}
		}
	}
}
