/*
 * Desire ties a commodity to a desire curve taken from motive tuning and registers itself with an
 * InteractionScorer. The value and range members all read that curve, so they need a curve to have
 * been set by tuning or SetCurve.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class Desire
	{
		private CommodityKind mCommodity;
		private DesireCurve mCurve;
		private InteractionScorer mInteractionScorer;
		private bool mIsEnabled = true;

		public Desire()
		{
		}

		/// <summary>
		/// The commodity is set before UpdateTuning so the tuning lookup uses it. The desire is
		/// added to the scorer before mInteractionScorer is stored.
		/// </summary>
		public Desire(InteractionScorer d, CommodityKind c)
		{
			mCommodity = c;
			UpdateTuning(d.Actor);
			d.AddDesire(this);
			mInteractionScorer = d;
		}

		/// <summary>
		/// Uses the actor's own motive tuning, or the general tuning for the commodity when actor
		/// is null. If no tuning is found, the current curve is kept.
		/// </summary>
		public void UpdateTuning(Sim actor)
		{
            MotiveTuning motiveTuning = null;
            if (actor == null)
            {
                motiveTuning = MotiveTuning.GetTuning(mCommodity);
            }
            else
            {
                motiveTuning = actor.GetMotiveTuning(mCommodity);
            }

            if (motiveTuning != null)
            {
                mCurve = motiveTuning.Curve;
            }
		}

		public float GetYFromX(float x)
		{
			return mCurve.GetYFromX(x);
		}

		public float GetDYFromDX(float x, float dx)
		{
			float dyfromdx = mCurve.GetDYFromDX(x, dx);
			return dyfromdx;
		}

		/// <summary>
		/// Unlike UpdateTuning, this also sets the static InteractionScorer.mUseValuesDirty flag.
		/// </summary>
		public void SetCurve(DesireCurve curve)
		{
			mCurve = curve;
			InteractionScorer.mUseValuesDirty = true;
		}

		public override string ToString()
		{
			return mCommodity.ToString();
		}

		public float MinY
		{
			get
			{
				return mCurve.MinY;
			}
		}

		public float MaxY
		{
			get
			{
				return mCurve.MaxY;
			}
		}

		public DesireCurve Curve
		{
			get
			{
				return mCurve;
			}
		}

		public CommodityKind Commodity
		{
			get
			{
				return mCommodity;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return mIsEnabled;
			}
			set
			{
				mIsEnabled = value;
			}
		}

		public InteractionScorer InteractionScorer
		{
			get
			{
				return mInteractionScorer;
			}
		}
	}
}
