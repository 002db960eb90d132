/*
 * Tracks one overlay reaction on a sim at a given awareness level. PlayOverlay records the level
 * and then runs PlayOverlayCallback either inline or as a one-shot simulator task. The callback
 * looks up the overlay data, checks species availability and plays it, suspending look-ats if the
 * data forbids them. It then frees the overlay parts and raises the completion event. StopOverlay
 * sets a flag the callback checks and aborts any current state machine, while Dispose frees parts
 * and destroys any pending task.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class OverlayInstance
	{
		[PersistableAttribute(false)]
		public delegate void OnOverlayComplete(OverlayInstance oi);

		private Overlay mOverlay;

		private OverlayData mOverlayData;

		public Sim Actor;

		/// <summary>
		/// None means idle; PlayOverlay starts only from None and the callback resets it when
		/// finished.
		/// </summary>
		private AwarenessLevel mLevel = AwarenessLevel.None;

		/// <summary>
		/// Handle of the one-shot task scheduled by a non-yielding PlayOverlay; set back to invalid
		/// when the callback ends or Dispose destroys the task.
		/// </summary>
		private ObjectGuid mPlayOverlayTaskHandle = ObjectGuid.InvalidObjectGuid;

		private OverlayInstance.OnOverlayComplete mOnComplete;

		public StateMachineClient CurrentStateMachine;

		private bool mOverlayStopRequested;

		private string mJazzStateName = string.Empty;

		private float mAnimationTime = float.MinValue;

		public Overlay Overlay
		{
			get
			{
				return mOverlay;
			}
		}
		public bool HasAudio
		{
			get
			{
				CustomOverlayData customOverlayData = mOverlayData as CustomOverlayData;
				return customOverlayData != null && customOverlayData.HasAudio;
			}
		}
		public string JazzStateName
		{
			get
			{
				return mJazzStateName;
			}
		}
		public float AnimationTime
		{
			get
			{
				return mAnimationTime;
			}
		}
		private SacsEventHandler mEventCallback;
		public event OnOverlayComplete OnOverlayCompleteEvent
		{
			add
			{
				mOnComplete += value;
			}
			remove
			{
				mOnComplete -= value;
			}
		}
		public OverlayInstance()
		{
		}
		public OverlayInstance(Overlay overlay, Sim actor, SacsEventHandler eventCallback)
		{
			mOverlay = overlay;
			Actor = actor;
			mEventCallback = eventCallback;
		}
		public OverlayInstance(Overlay overlay, Sim actor) : this(overlay, actor, null)
		{
		}
		public OverlayInstance(Overlay overlay, Sim actor, string jazzStateName, float animationTime) : this(overlay, actor)
		{
			mAnimationTime = animationTime;
			mJazzStateName = jazzStateName;
		}
		public void Dispose()
		{
			// Parts are freed for the level still held, before it is reset to None.
			Actor.OverlayComponent.FreeOverlayParts(mLevel);
			mLevel = AwarenessLevel.None;
			mOverlay = null;
			mOverlayData = null;
			Actor = null;
			StopOverlay();
			if (mPlayOverlayTaskHandle != ObjectGuid.InvalidObjectGuid)
			{
				Simulator.DestroyObject(mPlayOverlayTaskHandle);
				mPlayOverlayTaskHandle = ObjectGuid.InvalidObjectGuid;
			}
			mOnComplete = null;
		}
		public void PlayOverlay(AwarenessLevel level, bool yield)
		{
			if (!Actor.Posture.AllowsOverlays())
			{
				return;
			}
			// A second call while a play is pending or running is ignored, because mLevel is no
			// longer None.
			if (mOverlay != null && mLevel == AwarenessLevel.None)
			{
				mLevel = level;
				if (yield)
				{
					PlayOverlayCallback();
					return;
				}
				// Without yield the work is deferred to a simulator task instead of running on the
				// caller.
				mPlayOverlayTaskHandle = Simulator.AddObject(new OneShotFunction(PlayOverlayCallback));
			}
		}
		private void PlayOverlayCallback()
		{
			// Skips all work, including the completion event, if the level was already cleared.
			if (mLevel == AwarenessLevel.None)
			{
				return;
			}
			if (!Actor.HasBeenDestroyed)
			{
				if (!mOverlayStopRequested)
				{
					mOverlayData = OverlayComponent.GetOverlayData(mOverlay.ReactionName, Actor);
					CustomOverlayData customOverlayData = mOverlayData as CustomOverlayData;
					bool canPlay = true;
					bool disableLookAts = false;
					if (customOverlayData != null)
					{
						if (!customOverlayData.AllowLookAt && Actor.LookAtManager != null && Actor.LookAtManager.IsEnabled)
						{
							disableLookAts = true;
						}
						CASAGSAvailabilityFlags availabilityFlags = Actor.SimDescription.GetCASAGSAvailabilityFlags();
						// The overlay plays only if the sim's species flags share at least one bit
						// with the overlay's mask; data that is not custom always passes.
						canPlay = ((customOverlayData.SpeciesAvailability & availabilityFlags) != 0);
					}
					if (canPlay)
					{
						if (disableLookAts && Actor.LookAtManager != null)
						{
							Actor.LookAtManager.DisableLookAts();
						}
						if (mOverlayData != null)
						{
							mOverlayData.PlayOverlay(this, Actor, mLevel, mJazzStateName, mAnimationTime, mEventCallback);
						}
						// Look-ats are re-enabled only if this call disabled them and the sim
						// survived playback.
						if (disableLookAts && Actor.LookAtManager != null && !Actor.HasBeenDestroyed && Actor.LookAtManager != null)
						{
							Actor.LookAtManager.EnableLookAts();
						}
					}
				}
				if (!Actor.HasBeenDestroyed)
				{
					Actor.OverlayComponent.FreeOverlayParts(mLevel);
				}
			}
			// Runs even after a stop request or a destroyed actor, so listeners still hear of
			// completion for each play that reached this point.
			mLevel = AwarenessLevel.None;
			if (mOnComplete != null)
			{
				mOnComplete(this);
			}
			mPlayOverlayTaskHandle = ObjectGuid.InvalidObjectGuid;
		}
		public void StopOverlay()
		{
			if (CurrentStateMachine != null)
			{
				CurrentStateMachine.AbortRequested = true;
			}
			mOverlayStopRequested = true;
		}
	}
}
