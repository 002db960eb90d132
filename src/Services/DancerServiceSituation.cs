/*
 * Runs a hired dancer's visit to a lot, from arrival through performance to leaving. A first
 * dancer gets a random style by gender, routes to the bachelor party host, puts down a stereo it
 * carries and turns it on, then dances solo under a spotlight while other sims react and watch.
 * Helper dancers share the first dancer's style and wait for that situation's stereo to be placed
 * and playing before dancing to it. While a dancer performs, its situation flags the lot so other
 * stereos on that lot are refused and some stations are blocked through the static checks. The
 * performance ends on a timed alarm, on cancellation or on failure, and the dancer's own stereo is
 * then faded out once nobody is using it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Services
{
	public class DancerServiceSituation : ServiceSituation
	{
		[Tunable]
		[TunableComment("Range:  FavoriteMusicType  Description:  The stereo channel that dancers will turn on by default")]
		public static FavoriteMusicType kStereoStationDefault = FavoriteMusicType.Mixed;

		/// <summary>
		/// Read only by IsStereoStationAllowed, and only while some dancer situation on the
		/// stereo's lot has stereos disallowed; station names are compared with exact string
		/// equality.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  Stereo Station Array  Description:  A list of stations that are unavailable while dancers are on duty")]
		private static string[] kStereoStationsDisallowed = new string[]
		{
			"Classical",
			"Kids"
		};

		private const string kLocalizationKey = "Gameplay/Services/DancerServiceSituation";

		/// <summary>
		/// Passed to the WaitToRoute state that every dancer situation starts in.
		/// </summary>
		[Tunable]
		[TunableComment("Hang Around Before Leaving tuning")]
		private static ServiceSituation.Tuning kGeneralTuning = new ServiceSituation.Tuning();

		/// <summary>
		/// Together with kDurationMaximum, this sets the Gaussian draw for the first dancer's
		/// finish alarm, so each performance runs between about 45 and 60 Sim minutes.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0+  Description:  The minimum duration, in Sim minutes, of the dancer's performance")]
		private static float kDurationMinimum = 45f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The maximum duration, in Sim minutes, of the dancer's performance")]
		private static float kDurationMaximum = 60f;

		[Tunable]
		[TunableComment("Reaction broadcaster parameters")]
		private static ReactionBroadcasterParams kReactionBroadcasterParameters = new ReactionBroadcasterParams();

		/// <summary>
		/// Shared by WatchDancer and by the reaction broadcaster, so onlookers and watchers pick
		/// from the same random set.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  ReactionTypes[]  Description:  Reactions that the onlooker can play")]
		private static ReactionTypes[] kDancerReactions = new ReactionTypes[]
		{
			ReactionTypes.PumpFist,
			ReactionTypes.Cheer,
			ReactionTypes.ViewLove
		};

		/// <summary>
		/// CreateFirstSituation picks one entry at random from this list or the female one; helpers
		/// copy the first dancer's pick instead of drawing their own.
		/// </summary>
		[TunableComment("Range:  DancerServiceType[]  Description:  Styles available for male dancers")]
		[Tunable]
		private static DancerServiceSituation.DancerServiceType[] kDancerServiceTypeMale = new DancerServiceSituation.DancerServiceType[]
		{
			DancerServiceSituation.DancerServiceType.Police,
			DancerServiceSituation.DancerServiceType.Firefighter,
			DancerServiceSituation.DancerServiceType.Military,
			DancerServiceSituation.DancerServiceType.Cowboy,
			DancerServiceSituation.DancerServiceType.Biker,
			DancerServiceSituation.DancerServiceType.Lifeguard
		};

		[Tunable]
		[TunableComment("Range:  DancerServiceType[]  Description:  Styles available for female dancers")]
		private static DancerServiceSituation.DancerServiceType[] kDancerServiceTypeFemale = new DancerServiceSituation.DancerServiceType[]
		{
			DancerServiceSituation.DancerServiceType.Maid,
			DancerServiceSituation.DancerServiceType.Cheerleader,
			DancerServiceSituation.DancerServiceType.Police,
			DancerServiceSituation.DancerServiceType.Classy,
			DancerServiceSituation.DancerServiceType.Tuxedo,
			DancerServiceSituation.DancerServiceType.Military
		};

		[Tunable]
		[TunableComment("Range:  0+  Description:  The distance the dancer will try to route relative to the party's host")]
		private static float kDancerRoutingDistance = 2f;

		/// <summary>
		/// Measured from the moment WaitForStereo starts; when it runs out, the helper gives up and
		/// takes the turn-on failure path.
		/// </summary>
		[TunableComment("Range:  0+  Description:  The maximum time, in Sim minutes, that the extra dancer will wait for the first dancer to put the stereo down")]
		[Tunable]
		private static float kExtraDancerWaitForStereoTimeout = 60f;

		/// <summary>
		/// Selects the localization keys, the outfit name and the car; it is set once in the
		/// constructor.
		/// </summary>
		private DancerServiceSituation.DancerServiceType mDancerServiceType;

		/// <summary>
		/// Set when this dancer's stereo turns on and cleared in CleanUp;
		/// IsStereoAllowedToBeTurnedOn reads it for every dancer situation on a lot.
		/// </summary>
		private bool mDisallowOtherStereos;

		/// <summary>
		/// True only for the situation made by CreateFirstSituation; only that dancer creates and
		/// places a stereo, and only it shows the can't-reach notification.
		/// </summary>
		private bool mIsFirstDancer;

		/// <summary>
		/// Null for the first dancer; each helper points at the first dancer's situation so it can
		/// borrow that situation's stereo.
		/// </summary>
		private DancerServiceSituation mMainSituation;

		/// <summary>
		/// Lets another sim send the dancer away: it adds a Canceled exit reason to the target
		/// dancer, which ends the dancer's current interaction.
		/// </summary>
		private sealed class AskToStop : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DancerServiceSituation.AskToStop>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return DancerServiceSituation.LocalizeString(target.IsFemale, "AskToStop", new object[0]);
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new DancerServiceSituation.AskToStop.Definition();

			public AskToStop()
			{
			}

			/// <summary>
			/// The interaction is immediate, so it only posts the exit reason and always reports
			/// success.
			/// </summary>
			protected override bool Run()
			{
				base.Target.AddExitReason(ExitReason.Canceled);
				return true;
			}
		}

		/// <summary>
		/// Moves the dancer near the host of a bachelor party on the target lot. It is the first
		/// step forced by PerformingChildSituation.Init.
		/// </summary>
		private sealed class RouteCloseToHost : Interaction<Sim, Lot>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Lot, DancerServiceSituation.RouteCloseToHost>
			{
				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new DancerServiceSituation.RouteCloseToHost.Definition();

			public RouteCloseToHost()
			{
			}

			protected override bool Run()
			{
				// Parties are tried in turn, and a failed route moves on to the next one. The
				// method returns false when no party on this lot has a host that can be reached,
				// and the caller then exits the situation.
				foreach (BachelorParty current in Situation.GetSituations<BachelorParty>())
				{
					if (current.Lot == base.Target && current.Host != null && base.Actor.RouteToDynamicObjectRadius(current.Host, DancerServiceSituation.kDancerRoutingDistance, null, null))
					{
						// Only the party's own dancer situation worker triggers the welcome
						// notification, so helpers arrive silently. The key is "TnsWelcome" plus
						// the style name, for example "TnsWelcomePolice".
						if (current.DancerServiceSituation.Worker == base.Actor)
						{
							current.Host.ShowTNSIfSelectable(DancerServiceSituation.LocalizeString(base.Actor.IsFemale, "TnsWelcome" + current.DancerServiceSituation.GetServiceTypeName(), new object[]
							{
								base.Actor,
								current.Host
							}), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, current.Host.ObjectId);
						}
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Holds a helper dancer idle until the main dancer's stereo has been put down and turned
		/// on.
		/// </summary>
		private sealed class WaitForStereo : Interaction<Sim, Lot>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Lot, DancerServiceSituation.WaitForStereo>
			{
				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new DancerServiceSituation.WaitForStereo.Definition();

			public WaitForStereo()
			{
			}

			protected override bool Run()
			{
				// The actor's dancer situation must currently be in its performing child;
				// otherwise the interaction fails at once.
				DancerServiceSituation.PerformingChildSituation performingChildSituation = base.Actor.GetSituationOfType<DancerServiceSituation>().GetLeaf() as DancerServiceSituation.PerformingChildSituation;
				if (performingChildSituation != null)
				{
					base.StandardEntry();
					base.BeginCommodityUpdates();
					bool done = true;
					// Each pass idles for one frame and then retries. Leaving because of an exit
					// reason or the timeout sets done to false, which routes the helper to
					// OnStereoTurnOnFailure.
					while (!performingChildSituation.TryToGetStereoFromParent())
					{
						base.Actor.LoopIdle();
						Simulator.Sleep(0u);
						if (base.Actor.HasExitReason() || SimClock.ElapsedTime(TimeUnit.Minutes, this.InteractionStartedAt) >= DancerServiceSituation.kExtraDancerWaitForStereoTimeout)
						{
							done = false;
							break;
						}
					}
					base.EndCommodityUpdates(done);
					base.StandardExit();
					return done;
				}
				return false;
			}
		}

		/// <summary>
		/// Offered on the dancer while it performs. The watching sim routes into a ring around the
		/// dancer, reacts once, then watches for a random time.
		/// </summary>
		private sealed class WatchDancer : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, DancerServiceSituation.WatchDancer>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Any sim working as a Dancer is excluded, so dancers never watch each other.
					return !(a.Service is Dancer);
				}
			}

			[TunableComment("Range:  0+  Description:  The minimum routing distance")]
			[Tunable]
			private static float kRoutingDistanceMinimum = 2f;

			[TunableComment("Range:  0+  Description:  The maximum routing distance")]
			[Tunable]
			private static float kRoutingDistanceMaximum = 4f;

			[Tunable]
			[TunableComment("Range:  0+  Description:  The minimum time, in Sim minutes, to watch")]
			private static float kDurationMinimum = 10f;

			[Tunable]
			[TunableComment("Range:  0+  Description:  The maximum time, in Sim minutes, to watch")]
			private static float kDurationMaximum = 30f;

			public static readonly InteractionDefinition Singleton = new DancerServiceSituation.WatchDancer.Definition();

			public WatchDancer()
			{
			}

			protected override bool Run()
			{
				if (!base.Actor.RouteToObjectRadialRange(base.Target, DancerServiceSituation.WatchDancer.kRoutingDistanceMinimum, DancerServiceSituation.WatchDancer.kRoutingDistanceMaximum))
				{
					return false;
				}
				base.Actor.RouteTurnToFace(base.Target.Position);
				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(DancerServiceSituation.kDancerReactions), base.Target, ReactionSpeed.ImmediateWithoutOverlay);
				// The Gaussian draw runs between 10 and 30 Sim minutes; DoTimedLoop's result also
				// reports whether the watch ran to its end.
				float duration = RandomUtil.RandomFloatGaussianDistribution(DancerServiceSituation.WatchDancer.kDurationMinimum, DancerServiceSituation.WatchDancer.kDurationMaximum);
				bool done = base.DoTimedLoop(duration);
				base.EndCommodityUpdates(done);
				base.StandardExit();
				return done;
			}
		}

		/// <summary>
		/// The performing state of a dancer situation. It owns the stereo when it made one, the
		/// finish alarm, the reaction broadcaster and the spotlight effect, and it chains forced
		/// interactions through success and failure callbacks.
		/// </summary>
		private class PerformingChildSituation : ChildSituation<DancerServiceSituation>
		{
			/// <summary>
			/// For a helper this is the first dancer's stereo, borrowed by
			/// TryToGetStereoFromParent.
			/// </summary>
			private IStereo mStereo;

			private AlarmHandle mFinishedAlarm;

			/// <summary>
			/// When true, the stereo is never destroyed here. That holds for helpers and for a
			/// first dancer that fell back to a stereo already on the lot.
			/// </summary>
			private bool mIsUsingHostsStereo;

			/// <summary>
			/// Non-null while a teardown of the stereo is queued; it guards against queuing a
			/// second one.
			/// </summary>
			private OneShotFunction mDestroyStereoOneShot;

			private ReactionBroadcaster mReactionBroadcaster;

			private VisualEffect mVisualEffect;

			private PerformingChildSituation()
			{
			}

			public PerformingChildSituation(DancerServiceSituation parent)
				: base(parent)
			{
				// Helpers mark the stereo as not theirs from the start, so ShouldDestroyStereo
				// stays false for them.
				if (!parent.mIsFirstDancer)
				{
					this.mIsUsingHostsStereo = true;
				}
			}

			/// <summary>
			/// Undoes everything OnStereoTurnOnSuccess and Init set up: the motive, the
			/// interactions offered on the dancer, the lot stereo flag, the broadcaster, the effect
			/// and the alarm. The stereo itself is only queued for teardown here.
			/// </summary>
			protected override void CleanUp()
			{
				this.DestroyStereo();
				base.Parent.Worker.Motives.RemoveMotive(CommodityKind.BeDancer);
				base.Parent.Worker.WorkMotive = CommodityKind.None;
				base.Parent.Worker.RemoveInteractionByType(DancerServiceSituation.WatchDancer.Singleton);
				base.Parent.Worker.RemoveInteractionByType(DancerServiceSituation.AskToStop.Singleton);
				base.Parent.AllowOtherStereos();
				if (this.mReactionBroadcaster != null)
				{
					this.mReactionBroadcaster.Dispose();
					this.mReactionBroadcaster = null;
				}
				if (this.mVisualEffect != null)
				{
					this.mVisualEffect.Stop();
					this.mVisualEffect.Dispose();
					this.mVisualEffect = null;
				}
				AlarmManager.RemoveAlarm(this.mFinishedAlarm);
				base.CleanUp();
			}

			/// <summary>
			/// If the stereo still needs removing when the situation is disposed, it is destroyed
			/// directly, and any queued one-shot is removed before it can run.
			/// </summary>
			public override void Dispose()
			{
				if (this.ShouldDestroyStereo())
				{
					this.mStereo.Destroy();
					this.mStereo = null;
				}
				if (this.mDestroyStereoOneShot != null)
				{
					Simulator.DestroyObject(this.mDestroyStereoOneShot.ObjectId);
					this.mDestroyStereoOneShot.Dispose();
					this.mDestroyStereoOneShot = null;
				}
				base.Dispose();
			}

			/// <summary>
			/// Gives the worker the BeDancer motive as its work motive, then starts the chain by
			/// routing to the host.
			/// </summary>
			public override void Init(DancerServiceSituation parent)
			{
				parent.Worker.Motives.CreateMotive(CommodityKind.BeDancer);
				parent.Worker.WorkMotive = CommodityKind.BeDancer;
				base.ForceSituationSpecificInteraction(this.Lot, parent.Worker, DancerServiceSituation.RouteCloseToHost.Singleton, null, new Callback(this.OnRouteToHostSuccess), new Callback(this.OnRouteToHostFailure));
			}

			private bool ShouldDestroyStereo()
			{
				return !this.mIsUsingHostsStereo && this.mStereo != null;
			}

			/// <summary>
			/// Teardown is deferred to a one-shot so it can sleep while sims stop using the stereo.
			/// The null check means repeated calls from OnFinished and CleanUp queue it only once.
			/// </summary>
			private void DestroyStereo()
			{
				if (this.ShouldDestroyStereo() && this.mDestroyStereoOneShot == null)
				{
					this.mDestroyStereoOneShot = new OneShotFunction(new Function(this.DestroyStereoOneShot));
					Simulator.AddObject(this.mDestroyStereoOneShot);
				}
			}

			/// <summary>
			/// The steps run in order: stop the music, re-enable community stereos, block new use,
			/// tell current users to finish, wait until the use count reaches zero, then fade the
			/// stereo out. Skipping the wait could fade it while a sim is still using it.
			/// </summary>
			private void DestroyStereoOneShot()
			{
				if (this.mStereo != null)
				{
					this.mStereo.TurnOff();
					this.mStereo.ToggleCommunityStereos(true);
					this.mStereo.DisableInteractions();
					foreach (Sim current in ((GameObject)this.mStereo).ActorsUsingMe)
					{
						current.AddExitReason(ExitReason.Finished);
					}
					while (this.mStereo.UseCount > 0)
					{
						Simulator.Sleep(0u);
					}
					((GameObject)this.mStereo).FadeOut(true, true);
					this.mStereo = null;
				}
				// Clears the guard so Dispose does not try to destroy an already finished
				// one-shot.
				this.mDestroyStereoOneShot.Dispose();
				this.mDestroyStereoOneShot = null;
			}

			/// <summary>
			/// The first dancer creates a stereo out of the world and carries it in inventory; if
			/// the inventory refuses it, the situation exits. Helpers skip to WaitForStereo, whose
			/// success goes straight to OnStereoTurnOnSuccess with the borrowed stereo.
			/// </summary>
			private void OnRouteToHostSuccess(Sim actor, float x)
			{
				if (base.Parent.mIsFirstDancer)
				{
					if (this.mStereo == null)
					{
						this.mStereo = (GlobalFunctions.CreateObjectOutOfWorld("StereoCheapContemporary", "Sims3.Gameplay.Objects.Electronics.StereoCheapDancer", null) as IStereo);
						if (!base.Parent.Worker.TryAddObjectToInventory(this.mStereo))
						{
							this.Exit();
							return;
						}
					}
					// The finish alarm starts before the stereo is placed, so the performance time
					// also covers putting down and turning on.
					float time = RandomUtil.RandomFloatGaussianDistribution(DancerServiceSituation.kDurationMinimum, DancerServiceSituation.kDurationMaximum);
					this.mFinishedAlarm = AlarmManager.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(this.OnFinishedPerforming), "Dancer - Finished", AlarmType.AlwaysPersisted, this);
					base.ForceSituationSpecificInteraction(this.mStereo, base.Parent.Worker, PutDown.Singleton, null, new Callback(this.OnStereoPutDownSuccess), new Callback(this.OnStereoPutDownFailure));
					return;
				}
				base.ForceSituationSpecificInteraction(this.Lot, base.Parent.Worker, DancerServiceSituation.WaitForStereo.Singleton, null, new Callback(this.OnStereoTurnOnSuccess), new Callback(this.OnStereoTurnOnFailure));
			}

			private void OnRouteToHostFailure(Sim actor, float x)
			{
				this.Exit();
			}

			/// <summary>
			/// Turns the stereo on at the default station; the second argument is passed as true.
			/// </summary>
			private void OnStereoFound(Sim actor)
			{
				InteractionDefinition turnOnDefinition = this.mStereo.GetTurnOnDefinition(DancerServiceSituation.kStereoStationDefault, true);
				base.ForceSituationSpecificInteraction(this.mStereo, actor, turnOnDefinition, null, new Callback(this.OnStereoTurnOnSuccess), new Callback(this.OnStereoTurnOnFailure));
			}

			private void OnStereoPutDownSuccess(Sim actor, float x)
			{
				// Clears the stereo's owner lot right after placement, before it is turned on.
				this.mStereo.SetOwnerLot(null);
				this.OnStereoFound(actor);
			}

			/// <summary>
			/// If the carried stereo can't be put down, the nearest stereo on the dancer's current
			/// lot is used instead. It is marked as the host's, so it will never be destroyed. With
			/// no stereo on the lot, the turn-on failure path runs.
			/// </summary>
			private void OnStereoPutDownFailure(Sim actor, float x)
			{
				this.mStereo = GlobalFunctions.GetClosestObject<IStereo>(actor.LotCurrent.GetObjects<IStereo>(), actor);
				if (this.mStereo != null)
				{
					this.mIsUsingHostsStereo = true;
					this.OnStereoFound(actor);
					return;
				}
				this.OnStereoTurnOnFailure(actor, x);
			}

			/// <summary>
			/// Once music plays, this dancer's lot refuses other stereos and community stereos are
			/// switched off. The solo dance ends through OnDanceFinished or OnDanceCancelled, and
			/// WatchDancer and AskToStop become available on the dancer.
			/// </summary>
			private void OnStereoTurnOnSuccess(Sim actor, float x)
			{
				base.Parent.DisallowOtherStereos();
				this.mReactionBroadcaster = new ReactionBroadcaster(actor, DancerServiceSituation.kReactionBroadcasterParameters, new ReactionBroadcaster.BroadcastCallback(this.OnReactToDancer));
				base.ForceSituationSpecificInteraction(this.mStereo, actor, this.mStereo.GetDanceSoloDefinition(), null, new Callback(this.OnDanceFinished), new Callback(this.OnDanceCancelled));
				this.mStereo.ToggleCommunityStereos(false);
				actor.AddInteraction(DancerServiceSituation.WatchDancer.Singleton, true);
				actor.AddInteraction(DancerServiceSituation.AskToStop.Singleton, true);
				this.mVisualEffect = VisualEffect.Create("ep4DancerSpotlight");
				this.mVisualEffect.ParentTo(actor, Sim.FXJoints.Pelvis);
				this.mVisualEffect.Start();
			}

			/// <summary>
			/// Only the first dancer shows the can't-reach message; a helper that timed out ends
			/// quietly.
			/// </summary>
			private void OnStereoTurnOnFailure(Sim actor, float x)
			{
				if (base.Parent.mIsFirstDancer)
				{
					StyledNotification.Format text = new StyledNotification.Format(DancerServiceSituation.LocalizeString(actor.IsFemale, "CantReachObject", new object[0]), actor.ObjectId, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(text);
				}
				this.OnFinished();
			}

			/// <summary>
			/// Alarm callback for the end of the performance; its key is "TnsFinished" plus the
			/// style name.
			/// </summary>
			private void OnFinishedPerforming()
			{
				StyledNotification.Format text = new StyledNotification.Format(DancerServiceSituation.LocalizeString(base.Parent.Worker.IsFemale, "TnsFinished" + base.Parent.GetServiceTypeName(), new object[0]), base.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(text);
				this.OnFinished();
			}

			/// <summary>
			/// Removes the alarm when it is still valid so the finished notification can't fire
			/// after a cancel, then ends the performance and runs the same wrap-up as a normal
			/// finish.
			/// </summary>
			private void OnDanceCancelled(Sim actor, float x)
			{
				if (this.mFinishedAlarm != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.RemoveAlarm(this.mFinishedAlarm);
				}
				this.OnFinished();
				this.OnDanceFinished(actor, x);
			}

			/// <summary>
			/// Withdraws the watch and stop interactions and returns the dancer to socializing,
			/// both as a service worker and as a visitor.
			/// </summary>
			private void OnDanceFinished(Sim actor, float x)
			{
				base.Parent.Worker.RemoveInteractionByType(DancerServiceSituation.WatchDancer.Singleton);
				base.Parent.Worker.RemoveInteractionByType(DancerServiceSituation.AskToStop.Singleton);
				ServiceSituation.SetToSocializingState(actor);
				VisitSituation.SetVisitToSocializing(actor);
			}

			/// <summary>
			/// Queues stereo teardown and ends every WatchDancer that currently targets the dancer;
			/// other uses of the dancer are left running.
			/// </summary>
			private void OnFinished()
			{
				this.DestroyStereo();
				foreach (Sim current in base.Parent.Worker.ActorsUsingMe)
				{
					if (current.CurrentInteraction is DancerServiceSituation.WatchDancer)
					{
						current.AddExitReason(ExitReason.Finished);
					}
				}
			}

			/// <summary>
			/// Sims with any Service are ignored. Selectable sims get the lower
			/// NonCriticalNPCBehavior priority and others get High, so a player's own queue is less
			/// disrupted. Pets play a neutral pet reaction instead of one from kDancerReactions.
			/// </summary>
			private void OnReactToDancer(Sim actor, ReactionBroadcaster broadcaster)
			{
				if (actor.Service == null)
				{
					InteractionPriorityLevel level = InteractionPriorityLevel.High;
					if (actor.IsSelectable)
					{
						level = InteractionPriorityLevel.NonCriticalNPCBehavior;
					}
					if (!actor.IsPet)
					{
						actor.PlayReaction(RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.ActorSystems.ReactionTypes>(DancerServiceSituation.kDancerReactions), new InteractionPriority(level), base.Parent.Worker, ReactionSpeed.CriticalWithRoute);
						return;
					}
					actor.InteractionQueue.Add(PetReactions.ReactNeutralPet.Singleton.CreateInstance(broadcaster.BroadcastingObject as GameObject, actor, new InteractionPriority(level), true, false));
				}
			}

			/// <summary>
			/// Re-adds the two interactions offered on the dancer after a load;
			/// OnStereoTurnOnSuccess adds the same pair during play.
			/// </summary>
			public override void PostLoad()
			{
				base.PostLoad();
				base.Parent.Worker.AddInteraction(DancerServiceSituation.WatchDancer.Singleton, true);
				base.Parent.Worker.AddInteraction(DancerServiceSituation.AskToStop.Singleton, true);
			}

			/// <summary>
			/// Copies the main dancer's stereo whenever that situation is performing, and reports
			/// not ready while it is still in inventory or turned off. If the main situation has
			/// left its performing state, the result depends on whether a stereo was copied on an
			/// earlier call.
			/// </summary>
			public bool TryToGetStereoFromParent()
			{
				DancerServiceSituation.PerformingChildSituation performingChildSituation = base.Parent.mMainSituation.GetLeaf() as DancerServiceSituation.PerformingChildSituation;
				if (performingChildSituation != null)
				{
					this.mStereo = performingChildSituation.mStereo;
					if (this.mStereo != null && (this.mStereo.InInventory || !this.mStereo.IsTurnedOn()))
					{
						return false;
					}
				}
				return !(this.mStereo == null);
			}
		}

		/// <summary>
		/// Each value maps to a name in GetServiceTypeName; that name is used in localization keys,
		/// in the outfit name and, for Police and Firefighter, in the choice of car.
		/// </summary>
		private enum DancerServiceType
		{
			Police,
			Firefighter,
			Military,
			Cowboy,
			Biker,
			Lifeguard,
			Maid,
			Cheerleader,
			Classy,
			Tuxedo
		}

		/// <summary>
		/// Prefixes the name with the class key and a colon, so "AskToStop" becomes
		/// "Gameplay/Services/DancerServiceSituation:AskToStop", and passes the gender for gendered
		/// text.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Services/DancerServiceSituation:" + name, parameters);
		}

		private DancerServiceSituation()
		{
		}

		/// <summary>
		/// Shared by the first dancer and helpers: it stores the role data, schedules the outfit
		/// change, assigns the role and starts in WaitToRoute, which leads to
		/// PerformingChildSituation.
		/// </summary>
		private DancerServiceSituation(Service service, Lot lot, Sim worker, bool isFirstDancer, DancerServiceSituation.DancerServiceType dancerServiceType, DancerServiceSituation mainSituation)
			: base(service, lot, worker, 0)
		{
			this.mIsFirstDancer = isFirstDancer;
			this.mMainSituation = mainSituation;
			this.mDancerServiceType = dancerServiceType;
			base.ScheduleSwitchWorkerToServiceOutfit();
			worker.AssignRole(this);
			base.SetState(new ServiceSituation.WaitToRoute<DancerServiceSituation, DancerServiceSituation.PerformingChildSituation>(this, DancerServiceSituation.kGeneralTuning));
		}

		/// <summary>
		/// The style list is chosen by the worker's gender, so a female worker can draw Maid but
		/// never Cowboy.
		/// </summary>
		public static DancerServiceSituation CreateFirstSituation(Service service, Lot lot, Sim worker)
		{
			DancerServiceSituation.DancerServiceType[] options = DancerServiceSituation.kDancerServiceTypeMale;
			if (worker.IsFemale)
			{
				options = DancerServiceSituation.kDancerServiceTypeFemale;
			}
			return new DancerServiceSituation(service, lot, worker, true, RandomUtil.GetRandomObjectFromList<DancerServiceSituation.DancerServiceType>(options), null);
		}

		/// <summary>
		/// A helper copies this situation's service, lot and style and records this situation as
		/// its main one.
		/// </summary>
		public DancerServiceSituation CreateHelperSituation(Sim worker)
		{
			return new DancerServiceSituation(this.Service, base.Lot, worker, false, this.mDancerServiceType, this);
		}

		/// <summary>
		/// Restores motives and detaches the worker from the service before exiting; the flag is
		/// cleared first so it is already false while the exit runs.
		/// </summary>
		public override void EndService()
		{
			base.RestoreMotives();
			base.Worker.Service = null;
			this.mDestroyWorkerOnExit = false;
			this.Exit();
		}

		public override void SetToLeave()
		{
			base.SetState(new ServiceSituation.LeaveLot<DancerServiceSituation>(this));
		}

		/// <summary>
		/// Some spellings differ from the enum value: Cheerleader gives "CheerLeader" and
		/// Firefighter gives "FireFighter", and the keys built from them must match. A value with
		/// no case gives the empty string.
		/// </summary>
		public string GetServiceTypeName()
		{
			switch (this.mDancerServiceType)
			{
			case DancerServiceSituation.DancerServiceType.Biker:
				return "Biker";
			case DancerServiceSituation.DancerServiceType.Cheerleader:
				return "CheerLeader";
			case DancerServiceSituation.DancerServiceType.Classy:
				return "Classy";
			case DancerServiceSituation.DancerServiceType.Cowboy:
				return "Cowboy";
			case DancerServiceSituation.DancerServiceType.Firefighter:
				return "FireFighter";
			case DancerServiceSituation.DancerServiceType.Lifeguard:
				return "Lifeguard";
			case DancerServiceSituation.DancerServiceType.Maid:
				return "Maid";
			case DancerServiceSituation.DancerServiceType.Military:
				return "Military";
			case DancerServiceSituation.DancerServiceType.Police:
				return "Police";
			case DancerServiceSituation.DancerServiceType.Tuxedo:
				return "Tuxedo";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Police and Firefighter styles arrive in the matching service car; every other style
		/// arrives in a limousine, which is pink for female workers.
		/// </summary>
		protected override CarService CreateServiceCar()
		{
			switch (this.mDancerServiceType)
			{
			case DancerServiceSituation.DancerServiceType.Police:
				return CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
			case DancerServiceSituation.DancerServiceType.Firefighter:
				return CarNpcManager.Singleton.CreateServiceCar(ServiceType.Firefighter);
			default:
			{
				CarNpcManager.NpcCars type = CarNpcManager.NpcCars.Limo;
				if (base.Worker.IsFemale)
				{
					type = CarNpcManager.NpcCars.CarLimoPink;
				}
				ResourceKey carProdKey = GlobalFunctions.CreateProductKey((ulong)type);
				return GlobalFunctions.CreateObjectOutOfWorld(carProdKey, typeof(CarServiceLimo).FullName, null) as CarService;
			}
			}
		}

		/// <summary>
		/// Builds age prefix, gender prefix, "Dancer" and the style name, so a Police style ends in
		/// "DancerPolice".
		/// </summary>
		private string GetOutiftName()
		{
			int gender = (int)base.Worker.SimDescription.Gender;
			return string.Format("{0}{1}Dancer{2}", OutfitUtils.GetAgePrefix(base.Worker.SimDescription.Age, true), OutfitUtils.GetGenderPrefix((CASAgeGenderFlags)gender), this.GetServiceTypeName());
		}

		/// <summary>
		/// The dancer uniform is laid over the first Everyday outfit and stored as the Service
		/// outfit only when that succeeds; the base switch runs in either case.
		/// </summary>
		public override void SwitchWorkerToServiceOutfit()
		{
			SimDescription simDescription = base.Worker.SimDescription;
			SimOutfit everydayOutfit = simDescription.GetOutfit(OutfitCategories.Everyday, 0);
			SimOutfit overrideOutfit = new SimOutfit(ResourceKey.CreateOutfitKeyFromProductVersion(this.GetOutiftName(), ProductVersion.EP4));
			SimOutfit simOutfit = default(SimOutfit);
			if (OutfitUtils.TryApplyUniformToOutfit(everydayOutfit, overrideOutfit, simDescription, "Dancer.SwitchWorkerToServiceOutfit", out simOutfit))
			{
				simDescription.AddOutfit(simOutfit, OutfitCategories.Service, true);
			}
			base.SwitchWorkerToServiceOutfit();
		}

		public void AllowOtherStereos()
		{
			this.mDisallowOtherStereos = false;
		}

		public void DisallowOtherStereos()
		{
			this.mDisallowOtherStereos = true;
		}

		/// <summary>
		/// Any dancer situation on the stereo's lot with the flag set blocks the stereo, even when
		/// other dancers on that lot have none.
		/// </summary>
		public static bool IsStereoAllowedToBeTurnedOn(IGameObject stereo)
		{
			using (List<DancerServiceSituation>.Enumerator enumerator = Situation.GetSituations<DancerServiceSituation>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DancerServiceSituation current = enumerator.Current;
					if (current.Lot == stereo.LotCurrent && current.mDisallowOtherStereos)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Stations are checked only while a dancer blocks stereos on that lot; otherwise every
		/// station is allowed.
		/// </summary>
		public static bool IsStereoStationAllowed(IGameObject stereo, string station)
		{
			if (!DancerServiceSituation.IsStereoAllowedToBeTurnedOn(stereo))
			{
				string[] array = DancerServiceSituation.kStereoStationsDisallowed;
				for (int i = 0; i < array.Length; i++)
				{
					string value = array[i];
					if (station == value)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
