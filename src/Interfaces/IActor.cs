/*
 * Persistable contract for an acting Sim. It exposes per-actor managers and the interaction queue,
 * household, home lot and funds, and an exit-reason set with add, remove, clear and test methods
 * plus WaitForExitReason. It also declares routing calls that each return bool, and two Route
 * factories. Only Posture, RabbitHoleEnvironmentScore and CarryStateMachine can be set.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using CelebrityManager = Sims3.Gameplay.CelebritySystem.CelebrityManager;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IActor : IHasBridgeOrigin, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ISacsAware
	{
		/// <summary>
		/// Qualified as Autonomy.Autonomy because a bare Autonomy here resolves to the
		/// Sims3.Gameplay.Autonomy namespace.
		/// </summary>
		Autonomy.Autonomy Autonomy
		{
			get;
		}

		CareerManager CareerManager
		{
			get;
		}

		CelebrityManager CelebrityManager
		{
			get;
		}

		Motives Motives
		{
			get;
		}

		MoodManager MoodManager
		{
			get;
		}

		BuffManager BuffManager
		{
			get;
		}

		LifeEventManager LifeEventManager
		{
			get;
		}

		TraitManager TraitManager
		{
			get;
		}

		SkillManager SkillManager
		{
			get;
		}

		InteractionQueue InteractionQueue
		{
			get;
		}

		SimDescription SimDescription
		{
			get;
		}

		Household Household
		{
			get;
		}

		InteractionInstance CurrentInteraction
		{
			get;
		}

		Posture Posture
		{
			get;
			set;
		}

		string Name
		{
			get;
		}

		CommodityKind WorkMotive
		{
			get;
		}

		bool IsSelectable { get; }
		bool IsFemale { get; }
		bool IsSimBot { get; }

		SocialComponent SocialComponent
		{
			get;
		}

		/// <summary>
		/// HasExitReason comes in two overloads, one testing a given reason and one with no
		/// argument, and OnlyHasExitReason takes a single reason.
		/// </summary>
		bool HasExitReason(ExitReason reason);
        bool HasExitReason();
		bool OnlyHasExitReason(ExitReason reason);
		void ClearExitReasons();
		void AddExitReason(ExitReason reason);
		void RemoveExitReason(ExitReason reason);

        float RabbitHoleEnvironmentScore { get; set; }

		ExitReason ExitReason
		{
			get;
		}

		/// <summary>
		/// Get-only here; ModifyFunds is the only funds-changing member this interface declares.
		/// </summary>
		int FamilyFunds
		{
			get;
		}

		Lot LotHome
		{
			get;
		}

		OccultTypes CurrentOccultType { get; }

		void AddSelfObjectInteractions(IGameObject target, List<InteractionObjectPair> results);

		void FinishInteractionsOnLot(Lot lot);

		bool DoRoute(Route r);

		bool RouteToPoint(Vector3 v);

		bool RouteToObjectRadius(IGameObject destObj, float radius);

		/// <summary>
		/// The two overloads take either one radius or a minimum and maximum radius; the params
		/// RouteOption array may be left empty.
		/// </summary>
		bool RouteToDynamicObjectRadius(IGameObject destObj, float radius, RouteCallback callback, params Route.RouteOption[] initRouteOptions);

		bool RouteToDynamicObjectRadius(IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, params Route.RouteOption[] initRouteOptions);

		bool RouteToPointRadius(Vector3 point, float radius);

		bool RouteToPointRadialRange(Vector3 point, float minRadius, float maxRadius);

		bool RouteToSlot(IGameObject destObj, Slot slotName);

		/// <summary>
		/// RouteToSlot takes a single slot, or several slots with the chosen index returned through
		/// out, optionally with a preferred slot.
		/// </summary>
		bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex);

		bool RouteToSlot(IGameObject destObj, Slot[] slotNames, out int chosenSlot);

		bool RouteTurnToFace(Vector3 point);

		Route CreateRoute();

		Route CreateRouteTurnToFace(Vector3 point);

		/// <summary>
		/// Takes a duration in sim minutes and the ExitReason to watch for.
		/// </summary>
		bool WaitForExitReason(float simMinutes, ExitReason notifyField);

		StateMachineClient CarryStateMachine
		{
			get;
			set;
		}

		/// <summary>
		/// delta is a signed int, so it may be negative.
		/// </summary>
		void ModifyFunds(int delta);
	}
}
