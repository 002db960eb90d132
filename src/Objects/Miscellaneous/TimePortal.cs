using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
	/// <summary>
	/// The time portal: the household's way to the future world (WorldName.FutureWorld) and, from the future, back home,
	/// where the travellers step out of the portal they left by. It opens while a sim goes through and is deactivated
	/// after; a time traveller arriving through it is summoned once. Live mode may spawn one on the home lot
	/// (Responder.TrySpawnTimePortal); it then is the portal of the time traveller's opportunities.
	/// </summary>
	public class TimePortal : GameObject, ITimePortal
	{
		private const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/TimePortal";

		[Tunable, TunableComment("Range: days.  Description: How long a trip to the future lasts.")]
		public static int kFutureTripLength = 3;

		[Tunable, TunableComment("Range: meters.  Description: Sims this near the portal step back and react when it opens.")]
		public static float kReactRadius = 5f;

		[Tunable, TunableComment("The opportunities tied to the portal, which no sim takes through it.")]
		public static OpportunityNames[] kBannedOpportunities = new OpportunityNames[] { OpportunityNames.EP11_TimePortal_Inspect, OpportunityNames.EP11_HelpingTheTimeTraveler01, OpportunityNames.EP11_HelpingTheTimeTraveler02 };

		// The future the portals show, as the cause and effect service last gave it; reloaded by RestartPortal.
		private static CauseEffectWorldState sBackWorldState;

		private bool mIsBroken;
		private bool mTimeTravelerSummoned;
		private bool mActive;

		public static void ClearStatics()
		{
			sBackWorldState = default(CauseEffectWorldState);
		}

		// Live mode's spawn: with the time travel pack, one portal to a town, on the active household's home lot.
		public static void TrySpawnTimePortal()
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP11) || GameUtils.IsFutureWorld() || Queries.CountObjects<TimePortal>() > 0)
			{
				return;
			}
			Lot lot = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			if (lot == null)
			{
				return;
			}
			TimePortal portal = GlobalFunctions.CreateObject("TimePortal", lot.Position) as TimePortal;
			if (portal != null)
			{
				CauseEffectService.OpportunityPortal = portal;
			}
		}

		internal static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		public override void OnStartup()
		{
			base.OnStartup();
			RestartPortal();
			AddInteraction(TravelToFuture.Singleton);
			AddInteraction(TravelHome.Singleton);
			// A portal that comes after the household's map tags were made gets its tag on each member's map. While another
			// world loads, the household's sims are still those of the world left (gone with it, and back with their maps on
			// the return): they take no tag of this world's portal.
			Household household = Household.ActiveHousehold;
			if (household != null)
			{
				foreach (Sim sim in household.AllActors)
				{
					MapTagManager manager = sim.MapTagManager;
					if (manager != null && !sim.HasBeenDestroyed && !manager.HasTag(this))
					{
						manager.AddTag(this);
					}
				}
			}
		}

		public bool ShowMapTag
		{
			get { return true; }
		}

		public bool IsBroken
		{
			get { return mIsBroken; }
			set { mIsBroken = value; }
		}

		public bool IsActive
		{
			get { return mActive; }
		}

		public MapTag CreateMapTag(Sim simOwner)
		{
			return new TimePortalMapTag(this, simOwner);
		}

		public bool HasTimeTravelerBeenSummoned()
		{
			return mTimeTravelerSummoned;
		}

		public void SetTimeTravelerSummoned()
		{
			mTimeTravelerSummoned = true;
		}

		public bool PushArriveInteraction(List<SimDescription> travelers)
		{
			List<Sim> sims = new List<Sim>();
			foreach (SimDescription description in travelers)
			{
				if (description.CreatedSim != null)
				{
					sims.Add(description.CreatedSim);
				}
			}
			return PushArriveInteraction(sims);
		}

		// Each traveller steps out of the portal, the last one closing it behind them.
		public bool PushArriveInteraction(List<Sim> travelers)
		{
			if (travelers == null || travelers.Count == 0)
			{
				return false;
			}
			bool pushed = true;
			foreach (Sim sim in travelers)
			{
				ArriveThroughPortal arrive = ArriveThroughPortal.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as ArriveThroughPortal;
				arrive.mTravelers = travelers;
				pushed &= sim.InteractionQueue.AddNext(arrive);
			}
			return pushed;
		}

		public void PushDeactivatePortal(IGameObject target, Sim actor)
		{
			actor.InteractionQueue.AddNext(DeactivatePortal.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.High), false, false));
		}

		public void OpenPortalIfNotActive(IGameObject target, Sim actor)
		{
			if (mActive)
			{
				return;
			}
			mActive = true;
			ShakeCamera();
			SignalSimsToStepBack();
			MakeNearbySimsReact(new List<Sim>(new Sim[] { actor }));
		}

		public void ShakeCamera()
		{
			CameraController.Shake();
		}

		// The sims near the portal step out of its way.
		public void SignalSimsToStepBack()
		{
			foreach (Sim sim in Queries.GetObjects<Sim>(Position, kReactRadius))
			{
				if (sim.LotCurrent == LotCurrent && sim.InteractionQueue.Count == 0)
				{
					sim.RouteAway(kReactRadius, kReactRadius * 2f, false, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, false, true, RouteDistancePreference.PreferFurthestFromRouteOrigin);
				}
			}
		}

		public void MakeNearbySimsReact(List<Sim> simsThatShouldNotReact)
		{
			foreach (Sim sim in Queries.GetObjects<Sim>(Position, kReactRadius))
			{
				if (simsThatShouldNotReact == null || !simsThatShouldNotReact.Contains(sim))
				{
					sim.PlayReaction(ReactionTypes.Surprise, this, ReactionSpeed.NowOrLater);
				}
			}
		}

		public void RemoveBannedOpportunities(List<Sim> sims)
		{
			foreach (Sim sim in sims)
			{
				if (sim.OpportunityManager == null)
				{
					continue;
				}
				foreach (OpportunityNames opportunity in kBannedOpportunities)
				{
					if (sim.OpportunityManager.HasOpportunity(opportunity))
					{
						sim.OpportunityManager.CancelOpportunity(opportunity);
					}
				}
			}
		}

		// The portal shows the future as it now stands, closed until a sim goes through.
		public void RestartPortal()
		{
			CauseEffectService service = CauseEffectService.GetInstance();
			if (service != null)
			{
				sBackWorldState = service.GetCurrentCauseEffectWorldState();
			}
			mActive = false;
		}

		/// <summary>
		/// Travel to the future: the sim takes the household members who can travel through the portal; the portal is
		/// kept as the one they come back by.
		/// </summary>
		public class TravelToFuture : Interaction<Sim, TimePortal>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				if (!AcceptCancelDialog.Show(Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:ConfirmWarningTravelWith")))
				{
					return false;
				}
				List<Sim> travelers = new List<Sim>();
				List<ulong> travelerIds = new List<ulong>();
				foreach (Sim sim in Actor.Household.AllActors)
				{
					if (sim == Actor || TravelUtil.FinalBoardingCall(Actor.Household, new List<Sim>(new Sim[] { sim }), WorldName.FutureWorld, false))
					{
						travelers.Add(sim);
						travelerIds.Add(sim.SimDescription.SimDescriptionId);
					}
				}
				if (!TravelUtil.FinalBoardingCall(Actor.Household, travelers, WorldName.FutureWorld, false))
				{
					return false;
				}
				StandardEntry();
				Target.OpenPortalIfNotActive(Target, Actor);
				Target.RemoveBannedOpportunities(travelers);
				CauseEffectService.GetInstance().SetDepartureTimePortal(Target.ObjectId);
				Actor.FadeOut();
				StandardExit();
				GameStates.TravelToVacationWorld(WorldName.FutureWorld, travelerIds, kFutureTripLength, -1);
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, TimePortal, TravelToFuture>
			{
				protected override string GetInteractionName(Sim actor, TimePortal target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "TravelToFuture");
				}

				protected override bool Test(Sim a, TimePortal target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous || target.IsBroken || GameUtils.IsFutureWorld() || a.Household == null)
					{
						return false;
					}
					return TravelUtil.CanSimTriggerTravelToFutureWorld(a, ref greyedOutTooltipCallback);
				}
			}
		}

		/// <summary>
		/// From the future, the household goes back home through the portal.
		/// </summary>
		public class TravelHome : Interaction<Sim, TimePortal>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				StandardEntry();
				Target.OpenPortalIfNotActive(Target, Actor);
				Actor.FadeOut();
				StandardExit();
				TravelUtil.TriggerTravelToHomeWorld(Actor, true, null);
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, TimePortal, TravelHome>
			{
				protected override string GetInteractionName(Sim actor, TimePortal target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "TravelHome");
				}

				protected override bool Test(Sim a, TimePortal target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && !target.IsBroken && GameUtils.IsFutureWorld() && a.Household == Household.ActiveHousehold;
				}
			}
		}

		/// <summary>
		/// A traveller steps out of the opened portal; the last one out deactivates it.
		/// </summary>
		public class ArriveThroughPortal : Interaction<Sim, TimePortal>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			internal List<Sim> mTravelers;

			protected override bool Run()
			{
				Actor.SetPosition(Target.Position);
				StandardEntry();
				Target.OpenPortalIfNotActive(Target, Actor);
				Target.MakeNearbySimsReact(mTravelers);
				Actor.FadeIn();
				StandardExit();
				if (mTravelers == null || mTravelers[mTravelers.Count - 1] == Actor)
				{
					Target.PushDeactivatePortal(Target, Actor);
				}
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, TimePortal, ArriveThroughPortal>
			{
				protected override string GetInteractionName(Sim actor, TimePortal target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "ArriveThroughPortal");
				}

				protected override bool Test(Sim a, TimePortal target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public class DeactivatePortal : Interaction<Sim, TimePortal>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.RestartPortal();
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, TimePortal, DeactivatePortal>
			{
				protected override string GetInteractionName(Sim actor, TimePortal target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "DeactivatePortal");
				}

				protected override bool Test(Sim a, TimePortal target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
	}
}
