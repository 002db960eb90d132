/*
 * Keeps deep-snow visual effects on a puppy, kitten or baby Sim in step with the weather, the
 * Sim's room and its walking. Only the Sim's description id is stored, and OwnerSim looks up the
 * live Sim on each use, so every path tolerates a missing Sim. OnStartup registers the listeners,
 * and those handlers then call PlayDeepSnowEffect or StopAllDeepSnowEffects. A three-value state
 * records which of the two effects (standing or walking) is on. Dispose unregisters everything and
 * hard-stops the effects.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
	// Used to track when and how to play the puppies deep snow effects for newly aged up puppies, 
	// overstayed puppies loading in a new zone, and moved out puppies that installing/uninstalling 
	// EP 8 while in a world.
	[Persistable]
	public class DeepSnowEffectManager
	{
		#region Serialization and construction
		/// <summary>
		/// Parameterless constructor used by persistence; it leaves the id at 0.
		/// </summary>
		private DeepSnowEffectManager()
		{ }

		/// <summary>
		/// Stores only the id; no listeners exist until OnStartup is called.
		/// </summary>
		public DeepSnowEffectManager(Sim sim)
		{
			mSimDescriptionId = sim.SimDescription.SimDescriptionId;
		}
        #endregion
		
		/// <summary>
		/// Returns null when the Sim is not instantiated, so every caller checks the result.
		/// </summary>
		public Sim OwnerSim()
		{
			return SimDescription.GetCreatedSim(mSimDescriptionId);
		}

		/// <summary>
		/// Listeners are removed first, then effects are stopped with a hard transition and the
		/// balloon alarm is cancelled.
		/// </summary>
		public void Dispose()
		{
			RemoveDeepSnowListeners();
			StopAllDeepSnowEffects(true);
		}

		public void OnStartup()
		{
			Sim sim = OwnerSim();
			if (null != sim)
			{
				AddDeepSnowListeners();
				// if we are already on snow on start up, that means we had an ongoing snow storm
				if (ShouldPlayDeepSnowEffectsNow(sim))
				{
					// Forcing is needed because the NoEffectsPlaying state ignores unforced calls;
					// IsRouting chooses the walking or standing effect.
					PlayDeepSnowEffect(sim.IsRouting, true);
				}
			}
		}

 		public void DoReset() 
		{
			// Stopping first resets the state to NoEffectsPlaying, so the forced call that follows
			// always restarts with the standing effect.
			StopAllDeepSnowEffects(false);
			Sim sim = OwnerSim();
			if (null != sim && ShouldPlayDeepSnowEffectsNow(sim))
			{
				PlayDeepSnowEffect(false, true);
			}
		}

		/// <summary>
		/// This age gate is shared by the listener setup, ShouldPlayDeepSnowEffectsNow and every
		/// event handler.
		/// </summary>
		public static bool IsAgeAppropriateForDeepSnowEffects(SimDescription owner)
		{
			return (owner.IsPuppy || owner.IsKitten || owner.Baby);
		}

		private void AddDeepSnowListeners()
		{
			Sim ownerSim = OwnerSim();
			// When the expansion is missing, the Sim is absent or its age no longer qualifies, the
			// else branch tears down listeners and effects instead.
			if (GameUtils.IsInstalled(ProductVersion.EP8) 
				&& null != ownerSim 
				&& IsAgeAppropriateForDeepSnowEffects(ownerSim.SimDescription))
			{		
				// track weather terrain changes
				if (null == mWeatherTerrainChangedListener)
				{
					mWeatherTerrainChangedListener = EventTracker.AddListener(EventTypeId.kWeatherTerrainTypeChanged, 
						new ProcessEventDelegate(OnWeatherTerrainTypeChanged));
				}
				else
				{
					EventTracker.AddListener(mWeatherTerrainChangedListener);
				}

				// track transition to indoors
				if (null == mRoomChangedListener)
				{
					// This listener is registered with ownerSim as its target, unlike the weather
					// and age listeners.
					mRoomChangedListener = EventTracker.AddListener(EventTypeId.kRoomChanged, 
						new ProcessEventDelegate(OnRoomChanged), ownerSim);
				}
				else
				{
					EventTracker.AddListener(mRoomChangedListener);
				}
				if (null == mAgedUpEventListener)
				{
					mAgedUpEventListener = EventTracker.AddListener(EventTypeId.kSimAgeTransition,
						new ProcessEventDelegate(OnAgedUp));
				}
				else
				{
					EventTracker.AddListener(mAgedUpEventListener);
				}

				// The handler is unsubscribed before it is subscribed, so repeated calls leave
				// exactly one route-finished handler.
				if (null != ownerSim.SimRoutingComponent)
				{
					// track when done walking
					ownerSim.SimRoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnRouteActionsFinished);
					ownerSim.SimRoutingComponent.OnRouteActionsFinished += new RoutingComponent.RouteActionsFinishedDelegate(OnRouteActionsFinished);
				}
			}
			else
			{
				RemoveDeepSnowListeners();
				StopAllDeepSnowEffects(true);
			}
		}

		private void RemoveDeepSnowListeners()
		{
			EventTracker.RemoveListener(mWeatherTerrainChangedListener);
			EventTracker.RemoveListener(mRoomChangedListener);
			EventTracker.RemoveListener(mAgedUpEventListener);
			Sim ownerSim = OwnerSim();
			if (null != ownerSim && null != ownerSim.SimRoutingComponent)
			{
				ownerSim.SimRoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnRouteActionsFinished);
			}
		}

		/// <summary>
		/// Each check can veto the effect. For example, snow terrain with the Sim indoors or
		/// sheltered returns false, and so does a Sim that has a Parent, such as one being carried.
		/// </summary>
		public static bool ShouldPlayDeepSnowEffectsNow(Sim sim)
		{
			if (null == sim) 
			{
				return false;
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP8))
			{
				return false;
			}
			if (null == sim.DeepSnowEffectManager)
			{
				return false;
			}
			if (sim.HasBeenDestroyed)
			{
				return false;
			}
			if (!IsAgeAppropriateForDeepSnowEffects(sim.SimDescription))
			{
				return false;
			}
			if (!SeasonsManager.Enabled || SeasonsManager.CurrentWeatherTerrainType != WeatherTerrainType.Snow)
			{
				return false;
			}
			if (SeasonsManager.IsShelteredFromPrecipitation(sim) || null != sim.Parent)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called with locomoting false and no forcing: the walking effect is swapped for the
		/// standing one, and nothing starts from NoEffectsPlaying.
		/// </summary>
		private void OnRouteActionsFinished(GameObject routingObject, bool routeSuccess)
		{
			PlayDeepSnowEffect(false, false);
		}

		/// <summary>
		/// Transitions: from NoEffectsPlaying an effect starts only when forceStartEffects is true;
		/// otherwise it switches only when locomoting differs from the current effect, and a call
		/// matching the current mode does nothing. Effects are created on first need and reused
		/// until StopAllDeepSnowEffects disposes them.
		/// </summary>
		public void PlayDeepSnowEffect(bool locomoting, bool  forceStartEffects)
		{
			Sim sim = OwnerSim();
			if (null == sim)
			{
				return;
			}

			switch (mDeepSnowEffectState)
			{
				case DeepSnowEffectState.NoEffectsPlaying:
					if (!forceStartEffects)
						return;
					if (locomoting) 
					{
						if (null == mLocomotingSnowDeepEffect)
						{
							mLocomotingSnowDeepEffect = VisualEffect.Create("ep8PuppyTrail");
							mLocomotingSnowDeepEffect.ParentTo(sim, Sim.FXJoints.Spine0);
						}
						mLocomotingSnowDeepEffect.Start();
						mDeepSnowEffectState = DeepSnowEffectState.LocomotionEffectOn;
					}
					else 
					{
						if (null == mNoLocomotionSnowDeepEffect)
						{
							if (sim.IsHuman)
							{
								mNoLocomotionSnowDeepEffect = VisualEffect.Create("ep8BabyNoLoco");
								mNoLocomotionSnowDeepEffect.ParentTo(sim, Sim.ContainmentSlots.RightCarry);

								// Schedule baby thought balloon alarm.
								if (mBabyStressBalloonAlarm == AlarmHandle.kInvalidHandle)
								{
									// Repeating alarm firing at 0 minutes and then every
									// kBabyThoughtBalloonFrequency minutes (10 by default). It is
									// scheduled only on this path, from NoEffectsPlaying, and is
									// deleted on reset.
									mBabyStressBalloonAlarm = AlarmManager.Global.AddAlarmRepeating(0, TimeUnit.Minutes, 
										ShowBabyThoughtBalloon, kBabyThoughtBalloonFrequency, TimeUnit.Minutes, 
										"Show Baby deep snow thought balloon for " + sim.FullName, AlarmType.DeleteOnReset, sim);
								}
							}
							else
							{
								mNoLocomotionSnowDeepEffect = VisualEffect.Create("ep8PuppyNoLoco");
								mNoLocomotionSnowDeepEffect.ParentTo(sim, Sim.FXJoints.Spine0);
							}

						}
						mNoLocomotionSnowDeepEffect.Start();
						mDeepSnowEffectState = DeepSnowEffectState.NoneLocomotingEffectOn;
					}
					break;
				case DeepSnowEffectState.LocomotionEffectOn:
					if (!locomoting) 
					{
						if (null != mLocomotingSnowDeepEffect)
						{
							mLocomotingSnowDeepEffect.Stop();
						}
						if (null == mNoLocomotionSnowDeepEffect)
						{
							if (sim.IsHuman)
							{
								mNoLocomotionSnowDeepEffect = VisualEffect.Create("ep8BabyNoLoco");
								mNoLocomotionSnowDeepEffect.ParentTo(sim, Sim.ContainmentSlots.RightCarry);

							}
							else
							{
								mNoLocomotionSnowDeepEffect = VisualEffect.Create("ep8PuppyNoLoco");
								mNoLocomotionSnowDeepEffect.ParentTo(sim, Sim.FXJoints.Spine0);
							}

						}
						mNoLocomotionSnowDeepEffect.Start();
						mDeepSnowEffectState = DeepSnowEffectState.NoneLocomotingEffectOn;

					}
					break;
				case DeepSnowEffectState.NoneLocomotingEffectOn:
					if (locomoting) 
					{
						if (null != mNoLocomotionSnowDeepEffect)
						{
							mNoLocomotionSnowDeepEffect.Stop();
						}
						if (null == mLocomotingSnowDeepEffect)
						{
							// For a human Sim the walking slot holds the same effect name and
							// carry slot that the standing path uses for babies.
							mLocomotingSnowDeepEffect = VisualEffect.Create(
								sim.IsHuman ? "ep8BabyNoLoco" : "ep8PuppyTrail");
							mLocomotingSnowDeepEffect.ParentTo(sim, 
								sim.IsHuman ? Sim.ContainmentSlots.RightCarry : Sim.FXJoints.Spine0);
						}
						mLocomotingSnowDeepEffect.Start();
						mDeepSnowEffectState = DeepSnowEffectState.LocomotionEffectOn;
					}
					break;
				default:
					break;
			}
		}

		private void ShowBabyThoughtBalloon()
		{
			Sim sim = OwnerSim();
			if (null != sim)
			{
				VisualEffect.FireOneShotEffect("ep8BabyScreamBalloonFx", sim, Sim.ContainmentSlots.RightCarry, VisualEffect.TransitionType.SoftTransition);
			}
		}

		/// <summary>
		/// fromDispose picks a hard rather than soft stop. Both effects are disposed and nulled so
		/// the next play recreates them, the alarm is cancelled, and the state returns to
		/// NoEffectsPlaying.
		/// </summary>
		public void StopAllDeepSnowEffects(bool fromDispose)
		{
			if (mNoLocomotionSnowDeepEffect != null)
			{
				mNoLocomotionSnowDeepEffect.Stop(fromDispose ? VisualEffect.TransitionType.HardTransition : VisualEffect.TransitionType.SoftTransition);
				mNoLocomotionSnowDeepEffect.Dispose();
				mNoLocomotionSnowDeepEffect = null;
			}
			if (mLocomotingSnowDeepEffect != null)
			{
				mLocomotingSnowDeepEffect.Stop(fromDispose ? VisualEffect.TransitionType.HardTransition : VisualEffect.TransitionType.SoftTransition);
				mLocomotingSnowDeepEffect.Dispose();
				mLocomotingSnowDeepEffect = null;
			}

			if (mBabyStressBalloonAlarm != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(mBabyStressBalloonAlarm);
				mBabyStressBalloonAlarm = AlarmHandle.kInvalidHandle;
			}

			mDeepSnowEffectState = DeepSnowEffectState.NoEffectsPlaying;
		}

		private ListenerAction OnRoomChanged(Event e)
		{
			Sim ownerSim = OwnerSim();
			if (!GameUtils.IsInstalled(ProductVersion.EP8)
				|| null == ownerSim
				|| !IsAgeAppropriateForDeepSnowEffects(ownerSim.SimDescription))
			{
				StopAllDeepSnowEffects(false);
				// Returning Remove unregisters only this room listener; the other listeners stay
				// registered.
				return ListenerAction.Remove;
			}
			// Re-evaluates all conditions on each room change, so walking outdoors in snow
			// restarts the effect and moving indoors stops it.
			if (ShouldPlayDeepSnowEffectsNow(ownerSim))
			{
				PlayDeepSnowEffect(ownerSim.IsRouting, true);
			}
			else
			{
				StopAllDeepSnowEffects(false);
			}
			return ListenerAction.Keep;
		}

		private ListenerAction OnAgedUp(Event e)
		{
			SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;
			if (null == simDescEvent)
			{
				return ListenerAction.Keep;
			}

			SimDescription simDesc = simDescEvent.SimDescription;
			// The age listener hears every Sim's age transition, so events for other Sims are
			// ignored but the listener is kept.
			if (simDesc.SimDescriptionId != mSimDescriptionId)
			{
				return ListenerAction.Keep;
			}

			// Aging out of the eligible ages stops effects and unregisters all listeners,
			// including the route handler.
			if (!IsAgeAppropriateForDeepSnowEffects(simDesc))
			{
				StopAllDeepSnowEffects(false);
				RemoveDeepSnowListeners();
				return ListenerAction.Remove;
			}
			return ListenerAction.Keep;
		}

		private ListenerAction OnWeatherTerrainTypeChanged(Event e)
		{
			Sim sim = OwnerSim();
			if (!GameUtils.IsInstalled(ProductVersion.EP8) 
				|| null == sim
				|| !IsAgeAppropriateForDeepSnowEffects(sim.SimDescription))
			{
				StopAllDeepSnowEffects(false);
				return ListenerAction.Remove;
			}
			// This path uses the terrain type carried by the event plus IsOutside and Parent
			// rather than ShouldPlayDeepSnowEffectsNow; an event of another type keeps the
			// listener and changes nothing.
			WeatherTerrainTypeChangedEvent wttChangeEvent = e as WeatherTerrainTypeChangedEvent;
			if (null != wttChangeEvent)
			{
				if (wttChangeEvent.WeatherTerrainType == WeatherTerrainType.Snow 
					&& sim.IsOutside && null == sim.Parent)
				{
					PlayDeepSnowEffect(sim.IsRouting, true);
				}
				else
				{
					StopAllDeepSnowEffects(false);
				}
			}
			return ListenerAction.Keep;
		}

		// close enough to the naming convention used by Sim
		private enum DeepSnowEffectState : int
		{
			/// <summary>
			/// The serialized state matches whichever effect was last started; 0 means neither is
			/// on.
			/// </summary>
			NoEffectsPlaying = 0,
			NoneLocomotingEffectOn = 1,
			LocomotionEffectOn = 2
		}

		#region Tunables

		[TunableComment("Range: positive floats in sim minutes. Number of minutes between showing baby thought balloons in deep snow")]
		[Tunable]
		private static float kBabyThoughtBalloonFrequency = 10.0f;

		#endregion

		#region serialized data

		// Serialized data
		DeepSnowEffectState mDeepSnowEffectState = DeepSnowEffectState.NoEffectsPlaying;
		/// <summary>
		/// Stays 0 only for the persistence constructor; the public constructor sets it.
		/// </summary>
		ulong mSimDescriptionId = 0;
		/// <summary>
		/// kInvalidHandle marks that no balloon alarm is scheduled; PlayDeepSnowEffect checks it
		/// before scheduling.
		/// </summary>
		AlarmHandle mBabyStressBalloonAlarm = AlarmHandle.kInvalidHandle;
		EventListener mWeatherTerrainChangedListener = null;
		EventListener mRoomChangedListener = null;
		EventListener mAgedUpEventListener = null;
		VisualEffect mNoLocomotionSnowDeepEffect = null;
		VisualEffect mLocomotingSnowDeepEffect = null;
		#endregion
	}
}
