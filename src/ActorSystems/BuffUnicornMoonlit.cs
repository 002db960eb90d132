/*
 * Shows a moon-beam visual effect on a unicorn for as long as this buff lasts. ShouldAdd limits
 * the buff to non-selectable unicorns that aren't already moonlit. OnAddition creates the effect
 * and stores it on the instance, and OnRemoval disposes the instance, which stops and releases the
 * effect.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffUnicornMoonlit : Buff
	{
		public class BuffInstanceMoonlitUnicorn : BuffInstance
		{
			/// <summary>
			/// Owned by this instance; Dispose stops it and nulls the field, so a second Dispose
			/// leaves the effect alone.
			/// </summary>
			public VisualEffect mMoonlightEffect;
			public BuffInstanceMoonlitUnicorn()
			{
			}
			public BuffInstanceMoonlitUnicorn(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceMoonlitUnicorn(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			public override void Dispose(BuffManager bm)
			{
				if (mMoonlightEffect != null)
				{
					mMoonlightEffect.Stop();
					mMoonlightEffect.Dispose();
					mMoonlightEffect = null;
				}
				base.Dispose(bm);
			}
		}
		public BuffUnicornMoonlit(Buff.BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceMoonlitUnicorn(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Refuses a second MoonlitUnicorn, so at most one moon-beam effect is started per sim
			// through this path.
			if (bm.HasAnyElement(new BuffNames[]
			{
				BuffNames.MoonlitUnicorn
			}))
			{
				return false;
			}
			// Player-selectable sims never get this buff.
			if (bm.Actor.IsSelectable)
			{
				return false;
			}
			if (!bm.Actor.SimDescription.IsUnicorn)
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			BuffInstanceMoonlitUnicorn buffInstanceMoonlitUnicorn = bi as BuffInstanceMoonlitUnicorn;
			// Expects bi to be the instance made by CreateBuffInstance; the effect is parented to
			// Spine2 before it starts.
			buffInstanceMoonlitUnicorn.mMoonlightEffect = VisualEffect.Create("ep5UnicornMoonBeams");
			buffInstanceMoonlitUnicorn.mMoonlightEffect.ParentTo(actor, Sim.FXJoints.Spine2);
			buffInstanceMoonlitUnicorn.mMoonlightEffect.Start();
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}
	}
}
