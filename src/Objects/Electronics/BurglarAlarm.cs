/*
 * Runs a burglar alarm that, once armed, checks its lot every sim minute for a burglar. The alarm
 * trips when the burglar is in the alarm's room, or when both are outdoors and within the outdoor
 * trigger distance. Tripping latches mbTripped, turns the light red and stops the check alarm. It
 * also starts a noise reaction broadcaster and an effect, calls the police if none is active on
 * the lot, makes the burglar react and startles pets. Disarm undoes each of these steps, and
 * Dispose calls it. FreakOutAboutAlarm is the burglar's reaction: run near the alarm and panic
 * until the time limit passes with no police on the lot.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;
using Sims3.UI.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Objects.Electronics
{
	public class BurglarAlarm : GameObject, IDisturbingSoundObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Geometry state names that SetVisualState chooses between: green while idle, red once
		/// tripped.
		/// </summary>
		const string kGreenLightOn = "greenLightOn";
		const string kRedLightOn = "redLightOn";

		[Tunable, TunableComment("Broadcaster for burglar alarm reactions for non-burglar sims.")]
		static ReactionBroadcasterParams kBurglarAlarmReactionOthersParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Handle of the repeating check; kInvalidHandle means there is no check alarm for Disarm
		/// to remove.
		/// </summary>
		AlarmHandle mAlarm = AlarmHandle.kInvalidHandle;
		ReactionBroadcaster mBurglarAlarmNoiseBroadcaster;
		VisualEffect mEffectHandle;
		/// <summary>
		/// Latch that BurglarAlarmHandler checks first so a tripped alarm does no further scanning;
		/// only Disarm clears it.
		/// </summary>
		bool mbTripped = false;
		[Tunable, TunableComment("The distance a burglar will trigger the alarm when the alarm is placed outside.")]
		static float kDistanceToTriggerOutside = 15f;

		public static float DistanceToTriggerOutside
		{ get { return kDistanceToTriggerOutside; } }
		[Tunable, TunableComment("The max length in sim minutes the burglar will freak out in front of the alarm for.")]
		static float kMaxFreakoutLength = 40f;

		public static float MaxFreakoutLength
		{ get { return kMaxFreakoutLength; } }

		public override void OnStartup()
		{
			// Sets the light from mbTripped each time the object starts up.
			SetVisualState();
		}

		public override void Dispose()
		{
			this.Disarm();
			base.Dispose();
		}

		public bool ShouldDisturbSim(Sim sim)
		{
			// Sims carrying any service role are not disturbed by the noise; only sims with no
			// service react.
			return sim.Service == null;
		}

		public Origin BuffOrigin()
		{
			return Origin.FromBurglarAlarm;
		}

		[Tunable, TunableComment("Distance sims will route around burglar alarm to react after being woken up. Please talk to Robin Vale before changing.")]
		public static float kDisturbRouteRadius = 5f;

		public float RouteRadius
		{
			get { return kDisturbRouteRadius; }
		}

		private void SetVisualState()
		{
			// Skips the geometry change while the object has no valid id in the simulator.
			if (!Sims3.SimIFace.Objects.IsValid(base.ObjectId))
			{
				return;
			}
			if (mbTripped)
			{
				SetGeometryState(kRedLightOn);
			}
			else
			{
				SetGeometryState(kGreenLightOn);
			}
		}

		public void Arm()
		{
			// First check fires after one sim minute and then repeats every minute; the alarm is
			// always persisted.
			mAlarm = AddAlarmRepeating(1f, TimeUnit.Minutes, BurglarAlarmHandler, 1f, TimeUnit.Minutes, "Burglar alarm...alarm", AlarmType.AlwaysPersisted);
		}

		public void Disarm()
		{
			// Each resource is checked before release, so calling Disarm on an alarm that never
			// tripped only removes the check alarm and sets the light to green.
			mbTripped = false;
			SetVisualState();
			if (mAlarm != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mAlarm);
				mAlarm = AlarmHandle.kInvalidHandle;
			}
			if (mBurglarAlarmNoiseBroadcaster != null)
			{
				mBurglarAlarmNoiseBroadcaster.Dispose();
				mBurglarAlarmNoiseBroadcaster = null;
			}
			if (mEffectHandle != null)
			{
				mEffectHandle.Stop();
				mEffectHandle.Dispose();
				mEffectHandle = null;
			}
		}

		private void Trip(Sim burglar)
		{
			mbTripped = true;
			SetVisualState();
			// Stops the per-minute checks once tripped; the latched flag would also make later
			// checks return early.
			RemoveAlarm(mAlarm);
			mBurglarAlarmNoiseBroadcaster = new ReactionBroadcaster(this, kBurglarAlarmReactionOthersParams, ReactToDisturbance.NoiseBroadcastCallback);
			Police police = Police.Instance;
			// A police request is made only when no police sim is already active on this lot.
			if (police != null && !police.IsAnySimActiveOnLot(LotCurrent))
			{
				police.MakeServiceRequest(LotCurrent, true, ObjectGuid.InvalidObjectGuid);
			}
			// Skips the alarm reaction if the burglar already has a freak-out interaction queued.
			if (!burglar.InteractionQueue.HasInteractionOfType(FreakOutAboutAlarm.Singleton))
			{
				BurglarSituation.SetToReactToAlarmState(burglar, this);
			}
			// Reuses the running effect if one exists, so repeated trips never stack effects.
			if (mEffectHandle == null)
			{
				mEffectHandle = VisualEffect.Create("burglarAlarm");
				mEffectHandle.ParentTo(this, (Slot)831137836u);
				mEffectHandle.Start();
			}
			PetStartleBehavior.CheckForStartle(this, StartleType.BurglarAlarm);
		}

		private void BurglarAlarmHandler()
		{
			if (mbTripped)
			{
				return;
			}
			Sim burglarOnLot = LotCurrent.GetBurglarOnLot();
			if (burglarOnLot != null)
			{
				// Room 0 is treated as outdoors; when both are outside, distance decides, e.g. a
				// burglar 12 units away trips the default 15 while one 20 away does not. If only
				// one of them is outdoors, the rooms differ and nothing trips.
				if (RoomId == 0 && burglarOnLot.RoomId == 0)
				{
					if (GetDistanceToObject(burglarOnLot) <= kDistanceToTriggerOutside)
					{
						mbTripped = true;
					}
				}
				else if (RoomId == burglarOnLot.RoomId)
				{
					mbTripped = true;
				}
				// Either branch above may have set the flag; Trip also sets it and performs all
				// the side effects.
				if (mbTripped)
				{
					Trip(burglarOnLot);
				}
			}
		}
	}

	/// <summary>
	/// Burglar reaction to a tripped alarm; Trip puts the burglar into this state unless the
	/// burglar already has this interaction queued.
	/// </summary>
	public class FreakOutAboutAlarm : Interaction<Sim, BurglarAlarm>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		private sealed class Definition : InteractionDefinition<Sim, BurglarAlarm, FreakOutAboutAlarm>
		{
			protected override bool Test(Sim a, BurglarAlarm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Only sims whose service is the burglar service can run this reaction.
				return a.Service is Burglar;
			}
		}

		protected override bool Run()
		{
			RequestWalkStyle(Sim.WalkStyle.Run);
			Route route = Actor.CreateRoute();
			// Plans a point 2 to 4 units from the alarm within a 90 degree cone around its forward
			// vector, in the alarm's room, preferring the far end and facing the object.
			route.PlanToPointRadialRange(Target.Position, 2f, 4f, Target.ForwardVector, 90f, RouteDistancePreference.PreferFurthestFromRouteDestination, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
			Actor.DoRoute(route);
			Actor.RouteTurnToFace(Target.Position);
			EnterStateMachine("ReactToFire", "Enter", "x");
			AnimateSim("Panic");
			// Start time in sim minutes; the loop callback below measures the freak-out against
			// it.
			float start = SimClock.ElapsedTime(TimeUnit.Minutes);
			bool flag = DoLoop(ExitReason.Default, delegate(StateMachineClient smc, LoopData ld)
			{
				// After MaxFreakoutLength minutes, police on the lot reset the timer so the panic
				// continues; otherwise the loop ends. With the default of 40 and a start at minute
				// 100, a check at 141 with police present moves start to 141, and the earliest end
				// becomes after 181.
				if (SimClock.ElapsedTime(TimeUnit.Minutes) - start > BurglarAlarm.MaxFreakoutLength)
				{
					if (Actor.LotCurrent.GetPoliceOnLot() != null)
					{
						start = SimClock.ElapsedTime(TimeUnit.Minutes);
					}
					else
					{
						Actor.AddExitReason(ExitReason.Finished);
					}
				}
			}, mCurrentStateMachine);
			// The exit animation plays however the loop ended; the loop's result is what Run
			// returns.
			AnimateSim("Exit");
			return flag;
		}
	}
}
