/*
 * Tracks a sim's liking for a large bird as a value clamped to -100..100 that starts at zero. Each
 * boost notifies the HUD. Decay lowers only positive liking, at a tunable rate per elapsed sim
 * day, and stops at zero instead of going negative. When liking is zero or below, the decay step
 * just moves the timestamp forward.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Socializing
{
	public class BirdRelationship : GameObjectRelationship
	{
		private BirdRelationship()
		{
		}

		public BirdRelationship(SimDescription simDesc, ILargeBird bird)
			: base(simDesc, bird)
		{
		}

		protected override GameObjectDescription GetNewDescription(IGameObject gameObject)
		{
			if (gameObject is ILargeBird)
			{
				return new BirdDescription(gameObject as ILargeBird);
			}
			else
			{
				return null;
			}
		}

		protected override void InitializeLiking(IGameObject IGameObject)
		{
			mLiking = 0;
		}

		public override void BoostLtr(float ltrDelta)
		{
			mLiking += ltrDelta;
			mLiking = MathUtils.Clamp(mLiking, -100, 100);
			HudModel hudModel = Responder.Instance.HudModel as HudModel;
			hudModel.OnRelationshipChanged();
		}

		protected override void UpdateLtrDecay()
		{
			// Liking at or below zero does not decay. The timestamp is still refreshed, so time
			// spent here is not charged later once liking turns positive again.
			if (mLiking <= 0)
			{
				mLastUpdate = SimClock.CurrentTime();
				return;
			}

			float elapsedDays = SimClock.ElapsedTime(TimeUnit.Days, mLastUpdate);
			// Checks under 0.01 days leave mLastUpdate untouched, so short intervals add up until
			// they cross the threshold.
			if (elapsedDays > 0.01f)
			{
				float ltrDecayPerDay = kLtrDecayPerDay;
				float ltrDeltaChange = elapsedDays * ltrDecayPerDay;

				float oldValue = mLiking;

				BoostLtr(-ltrDeltaChange);

				// For example, liking 3 and one elapsed day at 5 per day gives BoostLtr(-5), which
				// makes -2. That is reset to 0 and the HUD is notified a second time.
				if (oldValue > 0 && mLiking < 0)
				{
					mLiking = 0;
					HudModel hudModel = Responder.Instance.HudModel as HudModel;
					hudModel.OnRelationshipChanged();
				}

				mLastUpdate = SimClock.CurrentTime();
			}
		}

		[Tunable, TunableComment("Range:  Positive float.  Description:  Ltr decay with birds per day of sim time.")]
		public static float kLtrDecayPerDay = 5.0f;
	}

}
