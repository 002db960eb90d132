/*
 * Defines general object value sets (dig-site kinds, quality levels and comparisons, scripted
 * reaction ids and spirit kinds) and contracts for modular buy-mode objects, skatable objects and
 * collectible treasure. IModularBuyModeObject is generic over the implementing type itself, so its
 * suite, swap and section members work with the concrete unit class. ISkatableObject spells out a
 * skating visit as separate calls: routing up to and inside the location, lane assignment, spins,
 * queuing to exit and routing out.
 */
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Pools;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using System.Collections.Generic;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Insect;

namespace Sims3.Gameplay.Objects
{
	public enum DigSiteType : uint
	{
		Regular = 0,
		Old = 1,
		Ancient = 2,
		Wasteland = 3,
	}

	/// <summary>
	/// The constraint UnitType : class, IModularBuyModeObject&lt;UnitType&gt; makes each
	/// implementer name itself as UnitType. As a result, BuyModeSuite&lt;UnitType&gt; and
	/// CompleteSwap(UnitType oldUnit) take the concrete class without casts.
	/// </summary>
	[Persistable()]
	public interface IModularBuyModeObject<UnitType> : IDeletedIfOutOfWorldOnLoad, IBuildBuyListener, IInteriorDesignerAwareObject, ICantBeDetonated, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent where UnitType : class, IModularBuyModeObject<UnitType>
	{
		BuyModeSuite<UnitType> BuyModeSuite
		{
			get;
			set;
		}
		int Section
		{
			get;
			set;
		}
		bool BuyModeIgnore
		{
			get;
		}

		void BuyModeHide();
		void BuyModeShow();
		string GetSectionModelName(int section);
		string GetSuiteInstanceName();
		void EnableFootprint();
		void DisableFootprint();
		bool HandToolAllowPlacement(ref string errorStr);
		void OnHandToolMovement(bool cascadeUpdate, bool forceUpdate);
		IEnumerable<SlotObjectPair> GetSlottedObjects();
		/// <summary>
		/// Takes a slot together with its source and target section numbers and returns a Slot for
		/// the target section.
		/// </summary>
		Slot MapSlot(Slot slot, int fromSection, int toSection);
		bool CanSwap(int newSection);
		void CompleteSwap(UnitType oldUnit);
		void CacheModularPartners();
		string OnForceRefresh();
		void OnWorldLoad();
		void OnSaveLoad();
	}

	[Persistable()]
	public interface ISkatableObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The chosen entrance comes back through the out parameter, and RouteInsideSkatingLocation
		/// takes an int of the same name. A caller therefore routes up first and passes that value
		/// on.
		/// </summary>
		bool RouteUpToSkatingLocation(Sim s, SkatingRink.Skate interaction, out int entranceUsed);
		bool RouteInsideSkatingLocation(Sim sim, SkatingRink.Skate interaction, int entranceUsed);
		bool RouteOutOfSkatingLocation(Sim sim, int exitUsed);
		void FinishedWaitingAtEntrance(int entrance, Sim s);
		void FinishedWaitingAtExit(int exit, Sim s, SkatingRink.Skate interaction);
		bool RegisterSkater(Sim s);
		void UnregisterSkater(Sim s);
		/// <summary>
		/// Maps a ulong sim id to that skater's lane. GetLaneForSkater, SetLaneForSkater and
		/// GetSimsAssignedToLane also key skaters by the same ulong id.
		/// </summary>
		Dictionary<ulong, SkatingRink.Lane> Skaters
		{
			get;
		}

		SkatingRink.Lane GetLaneForSkater(ulong simId);
		
		bool IsLaneFull(SkatingRink.Lane lane);
		bool IsIceRink
		{
			get;
		}
		Sim.WalkStyle SlowSkate
		{
			get;
		}

		Sim.WalkStyle SlowSkatePostStumble
		{
			get;
		}

		Sim.WalkStyle SlowSkatePostStumble2
		{
			get;
		}

		Sim.WalkStyle FastSkate
		{
			get;
		}

		Sim.WalkStyle BackwardSkate
		{
			get;
		}
		int GetTotalNumberOfSkaters();
		int MaxSkatersTotal
		{
			get;
		}

		bool SetLaneForSkater(ulong simId, SkatingRink.Lane lane);
		List<Vector3> GetAllRouteVerts(SkatingRink.Lane lane);
		List<ulong> GetSimsAssignedToLane(SkatingRink.Lane lane);
		Vector3[] GetSpinSlotPositions();
		
		List<Vector3> GetSpinRouteVerts(Vector3 spinSlotPos, bool isSingleSpin, bool isMaster, CouplesSpinJig spinJig, SkatingRink.Corner ignoreCorner, out SkatingRink.Corner cornerUsed);
		bool CanSimExitNow(int exit, Sim s);
		List<Vector3> GetExitRouteVerts(Sim sim, int exitIndex);
		SkatingRink.Corner GetCornerForSim(ulong simId);
		/// <summary>
		/// exitUsed is passed by ref, so the method can both read the exit the caller holds and
		/// write back a different one.
		/// </summary>
		bool JoinExitQueue(Sim s, ref int exitUsed);
		bool IsRinkOccupiedBySim(Sim sim);
		bool AnimateGetIntoAndOutOfSkates
		{
			get;
		}
		bool CustomCanSkateOnRinkTest(ref GreyedOutTooltipCallback callback);

		string SingleSpinJigName
		{
			get;
		}

		string CoupleSpinJigName
		{
			get;
		}

		bool RouteToBestWatchPosition(Sim sim);
		bool HasRoomForAnotherSkaterToJoin();
		IEnumerable<Sim> GetSimsForAskToJoinList(Sim actor);
		ISkatableObject GetSkatableObjectForAskToJoin(Sim simJoining);
	}

	[Persistable()]
	public interface ITreasureSpawnableObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void OnTreasureCollected(Sim s, bool playCollectionBehavior);

		// Properties
		bool HasBeenCollected { get; }

		bool IsOnSpawner { get; set; }
	}

	/// <summary>
	/// Horrifying to Perfect run 1 to 11 in declared order, so a larger value is the better
	/// quality. Any at -1 and None at 0 sit below them numerically, and Terrible is an alias of
	/// Horrifying.
	/// </summary>
	public enum Quality : int
	{
		Any = -1,
		Horrifying = 1,
		Putrid = 2,
		Foul = 3,
		Bad = 4,
		Neutral = 5,
		Nice = 6,
		VeryNice = 7,
		Great = 8,
		Excellent = 9,
		Outstanding = 10,
		Perfect = 11,
		None = 0,
		Terrible = Horrifying
	}

	public enum QualityComparison : int
	{
		Equal = 0,
		EqualOrBetter = 1,
		EqualOrWorse = 2,
		Worse = 3,
		Better = 4,
	}

	/// <summary>
	/// Stored as ulong. Undefined at 0 is the default value of a field of this type.
	/// </summary>
	public enum ScriptedReactionNames : ulong
	{
		Undefined = 0,
		SmashDollhouse = 10086937403922236736,
	}

	public enum SpiritType : uint
	{
		Lost = 0,
		Evil = 1,
		Jealous = 2,
		Wrathful = 3,
		Kind = 4,
		Friendly = 5,
		Frightened = 6,
	}
}
