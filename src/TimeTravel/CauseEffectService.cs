/*
 * Tracks which future world state (Normal, Dystopia or Utopia) is current, and keeps it with other
 * time-travel progress in one static persistable record that is created on first use. A singleton
 * made by CreateInstance registers a world-change listener in PostWorldInit. That handler stores
 * the requested state, sends a future-world-changed event, may push a chat with the time traveler,
 * and restarts every time portal. Hooks that run before and after a future-world load refresh
 * statue records, enable the almanac button, respawn spawner contents after a state change, reset
 * meteor and sky effects, and rebuild statues. The class also manages the time traveler Sim and
 * answers almanac UI queries through a nested data class.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Seasons;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
	/// <summary>
	/// Many instance members read sPersistableData directly instead of through PersistableData, so
	/// they expect the record to exist already. CreateInstance, GetInstance or any use of
	/// PersistableData allocates it.
	/// </summary>
	[Persistable]
	public class CauseEffectService
	{
		/// <summary>
		/// Both LocalizeString overloads build keys of the form
		/// "Gameplay/TimeTravel/CauseEffect:name" by adding a colon and the entry name to this
		/// prefix.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/TimeTravel/CauseEffect";
		/// <summary>
		/// Set by CreateInstance and cleared by DestroyInstance. Unlike the two fields marked
		/// PersistableStatic, it has no persistence attribute, so it has to be created again for
		/// each session.
		/// </summary>
		private static CauseEffectService sInstance = null;
		/// <summary>
		/// Holds all saved cause-and-effect state. It stays null until
		/// IfNecessaryAllocatePersistableData runs, and ClearStaticMembers sets it back to null.
		/// </summary>
		[PersistableStatic(true)]
		private static CauseEffectServicePersistableData sPersistableData;

		private static string LocalizeString(string name, params object[] parameters)
		{ return Localization.LocalizeString( "Gameplay/TimeTravel/CauseEffect" + ":" + name, parameters ); }

		/// <summary>
		/// Passes the gender flag through so the localization lookup can pick gendered text;
		/// CreateTimeTravelerSim calls it with false for its male Sim.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{ return Localization.LocalizeString( isFemale, "Gameplay/TimeTravel/CauseEffect" + ":" + name, parameters ); }

		/// <summary>
		/// Allocates on demand, so the static helpers that use this property work even before any
		/// instance exists.
		/// </summary>
		private static CauseEffectServicePersistableData PersistableData
		{
			get
			{
				IfNecessaryAllocatePersistableData();
				return sPersistableData;
			}
		}
		// Creation
		// ----------------------------------------------------------------------
		public static void CreateInstance()
		{
			sInstance = new CauseEffectService();
			sInstance.OnStartup();
		}

		/// <summary>
		/// Listeners are removed before the reference is dropped. CreateInstance has to come first:
		/// if sInstance is null, the call on it throws.
		/// </summary>
		public static void DestroyInstance()
		{
			sInstance.OnShutdown();
			sInstance = null;
		}

		[Persistable]
		protected class CauseEffectServicePersistableData
		{
			/// <summary>
			/// Current and previous start equal. After that, only SetCurrentCauseEffectWorldState
			/// writes them, always as a pair.
			/// </summary>
			public CauseEffectWorldState CurrentCauseEffectWorldState = CauseEffectWorldState.Normal;
			public CauseEffectWorldState PreviousCauseEffectWorldState = CauseEffectWorldState.Normal;
			/// <summary>
			/// A bit set of world states, using each enum value cast to uint. Values are added with
			/// OR and tested with AND.
			/// </summary>
			public uint ExperiencedCauseEffectWorldStates;
			/// <summary>
			/// Starts with every bit set, so IsCauseEffectEventTypeDiscovered returns true for
			/// every state from the start, and the OR in SetCurrentCauseEffectWorldState leaves it
			/// all ones.
			/// </summary>
			public uint DiscoveredCauseEffectWorldStates = uint.MaxValue;
			/// <summary>
			/// Keyed by SimDescriptionId. Each value is the OR of every state that Sim has
			/// triggered, and HasSimTriggeredAllFutures reads it.
			/// </summary>
			public Dictionary<ulong, uint> TriggeredCauseEffectWorldStates;
			/// <summary>
			/// Holds one record per statue type, filled in the constructor. Lookups through the
			/// indexer throw for any type that was not added here.
			/// </summary>
			public Dictionary<TimeStatueType, TimeStatueRecordData> CurrentStatueRecords;
			public bool IsTimeAlmanacButtonEnabled;
			public int TimesTraveledToFuture;
			public ulong TimeTravelerSimID;
			/// <summary>
			/// Set when the world state changes, and cleared by PostFutureWorldLoadProcess once
			/// spawners, meteors and lots have been updated for the new state.
			/// </summary>
			public bool WorldStateDirty;
			/// <summary>
			/// InvalidObjectGuid means no departure portal is recorded; GetDepartureTimePortal
			/// returns null in that case.
			/// </summary>
			public ObjectGuid DepartureTimePortalID = ObjectGuid.InvalidObjectGuid;

			/// <summary>
			/// Fills both dictionaries up front, so InitializeEventListeners and the statue lookups
			/// find all five records in a new record.
			/// </summary>
			public CauseEffectServicePersistableData()
			{
				TriggeredCauseEffectWorldStates = new Dictionary<ulong, uint>();
				CurrentStatueRecords = new Dictionary<TimeStatueType, TimeStatueRecordData>();
				CurrentStatueRecords.Add( TimeStatueType.TimeKeeper, new TimeKeeperRecordData() );
				CurrentStatueRecords.Add( TimeStatueType.ParentOfRobotics, new ParentOfRoboticsRecordData() );
				CurrentStatueRecords.Add( TimeStatueType.Entertainer, new EntertainerRecordData() );
				CurrentStatueRecords.Add( TimeStatueType.Philanthropist, new PhilanthropistRecordData() );
				CurrentStatueRecords.Add( TimeStatueType.Trendsetter, new TrendsetterRecordData() );
			}
		}

		/// <summary>
		/// Saved alongside the data record and read or written only through OpportunityPortal in
		/// this class.
		/// </summary>
		[PersistableStatic( true )]
		private static Sims3.Gameplay.Interfaces.ITimePortal sOpportunityPortal = null;		
		public static Sims3.Gameplay.Interfaces.ITimePortal OpportunityPortal
		{
			get{return sOpportunityPortal;}
			set{sOpportunityPortal=value;}
		}

		/// <summary>
		/// After this, the PersistableData property creates a fresh default record on its next use.
		/// Members that read sPersistableData directly need an allocation before that.
		/// </summary>
		public static void ClearStaticMembers()
		{ 
			sPersistableData = null;
			sOpportunityPortal = null;
		}

		private static void IfNecessaryAllocatePersistableData()
		{
			if (sPersistableData == null)
			{
				sPersistableData = new CauseEffectServicePersistableData();
			}
		}

		/// <summary>
		/// Makes sure the saved record exists, but returns null if CreateInstance has not run.
		/// Callers that chain a call onto the result, such as ApplyCauseAndEffectModsToSim, depend
		/// on an instance existing.
		/// </summary>
		public static CauseEffectService GetInstance()
		{
			IfNecessaryAllocatePersistableData();
			return sInstance;
		}

		// ----------------------------------------------------------------------

		[TunableAttribute, TunableComment("When an Event is active, non-playable Sims in the Future World have this percent chance of having a special buff. Range:0-100")]
		public static float kEventBuffChance = 100f;

		/// <summary>
		/// Read only by PostWorldInit, and used only when seasons are installed and enabled.
		/// </summary>
		[TunableAttribute]
		[TunableComment("The Amount of hours that there will be sunny weather upon arriving in the future.")]
		private static float kSunnyForHoursInFuture = 48f;

		/// <summary>
		/// Icon and image names come in pairs for each almanac event, and each pair shares the same
		/// default image name.
		/// </summary>
		[TunableAttribute]
		public static string kDumpsterIconPngName = "Time_Almanac_Event01";
		[TunableAttribute]
		public static string kDumpsterImagePngName = "Time_Almanac_Event01";
		[TunableAttribute]
		public static string kMeteorIconPngName = "Time_Almanac_Event02";
		[TunableAttribute]
		public static string kMeteorImagePngName = "Time_Almanac_Event02";
		[TunableAttribute]
		public static string kSterileIconPngName = "Time_Almanac_Event03";
		[TunableAttribute]
		public static string kSterileImagePngName = "Time_Almanac_Event03";
		[TunableAttribute]
		public static string kRainbowIconPngName = "Time_Almanac_Event04";
		[TunableAttribute]
		public static string kRainbowImagePngName = "Time_Almanac_Event04";

		/// <summary>
		/// Holds the listeners this service added, so CleanUpEventListeners can remove exactly
		/// those. Statue records manage their own listeners.
		/// </summary>
		private List<EventListener> mEventListeners = new List<EventListener>();

		public CauseEffectService()
		{
		}

		private void OnStartup()
		{
			IfNecessaryAllocatePersistableData();
		}

		/// <summary>
		/// Removes this service's listeners and those of every statue record, so it also needs the
		/// saved record to exist.
		/// </summary>
		private void OnShutdown()
		{
			CleanUpEventListeners();
		}

		/// <summary>
		/// Does nothing without an instance. Listeners are re-registered on every world init. Only
		/// in the future world does it force sunny weather and reapply the state's buffs and topics
		/// to every Sim found.
		/// </summary>
		public static void PostWorldInit()
		{
			if(sInstance != null)
			{
				sInstance.InitializeEventListeners();

				// Apply mod states to Sims in the future for the correct experienced Future World.
				if(GameUtils.IsFutureWorld() == true)
				{
					if((GameUtils.IsInstalled(ProductVersion.EP8) == true) && (SeasonsManager.Enabled == true))
					{
						SeasonsManager.ForceRequestWeather( Weather.Sunny, kSunnyForHoursInFuture );
					}

					Sim[] sims = Sims3.Gameplay.Queries.GetObjects<Sim>();
					foreach(Sim sim in sims)
					{
						ApplyCauseAndEffectModsToSim( sim );
					}
				}
			}
		}

		/// <summary>
		/// Strips old effects first and then adds new ones. The four buffs are removed only from
		/// Sims outside the travel household, but both topics are removed from every Sim. Normal
		/// matches no case, so switching back to Normal leaves Sims without these effects.
		/// </summary>
		public static void ApplyCauseAndEffectModsToSim( Sim sim )
		{
			if(sim.Household != GameStates.TravelHousehold)
			{
				sim.BuffManager.RemoveElement( BuffNames.FutureStinky );
				sim.BuffManager.RemoveElement( BuffNames.ItsTheEndOfTheWorld );
				sim.BuffManager.RemoveElement( BuffNames.Wonderland );
				sim.BuffManager.RemoveElement( BuffNames.ActLikeARobot );
			}
			ActiveTopic.RemoveTopicFromSim( sim, "Dumpster Land" );
			ActiveTopic.RemoveTopicFromSim( sim, "Rainbow Land" );

			// True only for Sims in neither the travel household nor the previous traveler
			// household. Only these Sims can roll for a buff; other Sims still get the topic.
			bool restorePreviousTraveler = !sim.Household.IsTravelHousehold && !sim.Household.IsPreviousTravelerHousehold;
			// kEventBuffChance is a percentage from 0 to 100. For example, at 100 every eligible
			// Sim gets the state's buff.
			bool applyRandomBuff = restorePreviousTraveler && RandomUtil.RandomChance(kEventBuffChance);
			// Goes through GetInstance, so this needs the singleton. Outside PostWorldInit,
			// callers must make sure CreateInstance has run.
			switch(CauseEffectService.GetInstance().GetCurrentCauseEffectWorldState())
			{
				case CauseEffectWorldState.Dystopia:
				{
					if(applyRandomBuff)
					{
						sim.BuffManager.AddElement( BuffNames.FutureStinky, Origin.FromTimeTravelFuture );
					}
					ActiveTopic.AddToSim( sim, "Dumpster Land" );
					break;
				}

				case CauseEffectWorldState.Utopia:
				{
					if(applyRandomBuff)
					{
						sim.BuffManager.AddElement( BuffNames.Wonderland, Origin.FromTimeTravelFuture );
					}
					ActiveTopic.AddToSim( sim, "Rainbow Land" );
					break;
				}
			}
		}

		/// <summary>
		/// Cleans up first, so calling this again, as each PostWorldInit does, never registers the
		/// same listeners twice.
		/// </summary>
		void InitializeEventListeners()
		{
			//Clean any events that were there before
			CleanUpEventListeners();

			AddEventListener( EventTypeId.kTriggeredCauseEffectWorldChange,     new ProcessEventDelegate( this.OnWorldChangeRequest ) );

			foreach(TimeStatueRecordData data in sPersistableData.CurrentStatueRecords.Values)
			{
				data.AddEventListeners();
			}
		}

		private void AddEventListener( EventTypeId eventId, ProcessEventDelegate eventDelegate )
		{
			EventListener eventListener = EventTracker.AddListener( eventId, eventDelegate );
			mEventListeners.Add( eventListener );
		}

		void CleanUpEventListeners()
		{
			foreach(EventListener eventListener in mEventListeners)
			{
				EventTracker.RemoveListener( eventListener );
			}

			mEventListeners.Clear();

			// Pairs with the statue loop in InitializeEventListeners, so each record's listeners
			// are removed whenever this service's listeners are.
			foreach(TimeStatueRecordData data in sPersistableData.CurrentStatueRecords.Values)
			{
				data.RemoveEventListeners();
			}
		}

		/// <summary>
		/// Events that are not CauseEffectEvent are ignored, but the listener is kept anyway.
		/// </summary>
		private ListenerAction OnWorldChangeRequest(Sims3.Gameplay.EventSystem.Event e)
		{
			CauseEffectEvent eventData = e as CauseEffectEvent;
			if(eventData != null)
			{
				// The state is stored before kFutureWorldChanged is sent, so receivers already see
				// the new state. If the actor is not a Sim, no per-Sim triggered entry is
				// recorded.
				SetCurrentCauseEffectWorldState(eventData.RequestedCauseEffectWorldState, e.Actor as Sim);
				EventTracker.SendEvent(EventTypeId.kFutureWorldChanged, e.Actor);

				// First tries the holographic traveler. If that fails, it forces the chat only
				// when the traveler is requested for or assigned to the actor's home lot, is
				// instantiated, and is in a TimeTravelerSituation.
				if(eventData.ShouldPushSocial == true)
				{
					bool sent = TimeTravelerSituation.SendHolographicTimeTravelerToSim( e.Actor as Sim, "Cause Effect Chat", TimeStatueType.Undefined );
					if(sent == false)
					{
						// Uses e.Actor without a null check, so a request that asks for the social
						// must come with an actor.
						if((TimeTraveler.Instance.IsServiceRequested( e.Actor.LotHome ) == true) || (TimeTraveler.Instance.IsAnySimAssignedToLot( e.Actor.LotHome ) == true))
						{
							// The Time Traveler is here.
							ulong timeTravelerSimId = GetInstance().GetTimeTravelerSimID();
							SimDescription timeTravelerSimDesc = SimDescription.Find(timeTravelerSimId);
							if(timeTravelerSimDesc != null)
							{
								Sim timeTravelerSim = timeTravelerSimDesc.CreatedSim;
								if(timeTravelerSim != null)
								{
									TimeTravelerSituation timeTravelerSituation = ServiceSituation.FindServiceSituationInvolving( timeTravelerSim ) as TimeTravelerSituation;
									if(timeTravelerSituation != null)
									{
										Sim.ForceSocial( e.Actor as Sim, timeTravelerSim, "Cause Effect Chat", InteractionPriorityLevel.High, false, false, true );
									}
								}
							}
						}
					}
				}

				// Tell all existing portals to reload the back world, as the world state may have changed.
				Interfaces.ITimePortal[] TimePortals = Sims3.Gameplay.Queries.GetObjects<Interfaces.ITimePortal>();
				// Runs after every handled request, even when SetCurrentCauseEffectWorldState
				// found the state unchanged.
				foreach(Interfaces.ITimePortal TimePortal in TimePortals)
				{
					TimePortal.RestartPortal();
				}
			}

			// Keep leaves the listener registered for later change requests.
			return ListenerAction.Keep;
		}

		#region World State Info

		/// <summary>
		/// Returns false outside the future world even if the stored state is Dystopia. It reads
		/// through PersistableData, so it needs no instance.
		/// </summary>
		public static bool IsDystopiaWorld
		{
			get
			{
				if(GameUtils.IsFutureWorld() == false)
				{
					return false;
				}
				return PersistableData.CurrentCauseEffectWorldState == CauseEffectWorldState.Dystopia ? true : false;
			}
		}

		public static bool IsUtopiaWorld
		{
			get
			{
				if(GameUtils.IsFutureWorld() == false)
				{
					return false;
				}
				return PersistableData.CurrentCauseEffectWorldState == CauseEffectWorldState.Utopia ? true : false;
			}
		}

		/// <summary>
		/// Tests whether the Utopia bit is set in the experienced set, which
		/// AddExperiencedCauseEffectWorld fills.
		/// </summary>
		public static bool IsUtopiaWorldExperienced
		{
			get{return ((PersistableData.ExperiencedCauseEffectWorldStates & (uint)CauseEffectWorldState.Utopia) == 0 ? false : true);}
		}

		public static bool IsDystopiaWorldExperienced
		{
			get{return ((PersistableData.ExperiencedCauseEffectWorldStates & (uint)CauseEffectWorldState.Dystopia) == 0 ? false : true);}
		}

		/// <summary>
		/// Reads through sInstance, so it throws without an instance. Unlike IsDystopiaWorld, it
		/// does not check which world is loaded.
		/// </summary>
		public static CauseEffectWorldState CurrentFutureWorldState 
		{
			get
			{
				return sInstance.GetCurrentCauseEffectWorldState();
			}
		}

		public static CauseEffectWorldState PreviousFutureWorldState 
		{
			get
			{
				return sInstance.GetPreviousCauseEffectWorldState();
			}
		}
		#endregion

		#region Time Traveler Sim

		/// <summary>
		/// Builds an adult male with localized given and family names for the future world. It
		/// yields once with Sleep(0) before adding the TimeTraveler occult, so the new description
		/// can finish initializing first.
		/// </summary>
		protected SimDescription CreateTimeTravelerSim()
		{
			// Create Specification
			SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();
			spec.Gender = CASAgeGenderFlags.Male;
			spec.Age = CASAgeGenderFlags.Adult;
			WorldName world = WorldName.FutureWorld;
			spec.GivenName = LocalizeString( false, "TimeTravelerGivenName" );
			spec.FamilyName = LocalizeString( false, "TimeTravelerFamilyName" );
			spec.Normalize();

			uint UnusedSeed = 0x00000002;
			SimDescription simDesc = spec.Instantiate( world, UnusedSeed );

			// Allow for the simDesc to initialize fully.
			Simulator.Sleep( 0 );

			simDesc.OccultManager.AddOccultType( OccultTypes.TimeTraveler, true, false, false );

			return simDesc;
		}

		/// <summary>
		/// Takes one of three paths. A stored ID that is found as a full description is used as is.
		/// One found only as a mini description is unpacked and its occult restored. An ID of 0
		/// creates a new Sim and stores its ID. A nonzero ID that matches neither kind of
		/// description returns null.
		/// </summary>
		public SimDescription RequestTimeTravelerSimDesc(Household timeTravelerHousehold)
		{
			ulong timeTravelerSimID = GetTimeTravelerSimID();
			SimDescription timeTravelerSimDesc = null;
			MiniSimDescription timeTravelerMini = null;

			// If we don't have a Time Traveler Sim, create one and store it in a special household
			// so that we don't lose it.
			if(timeTravelerSimID != 0)
			{
				timeTravelerSimDesc = SimDescription.Find( timeTravelerSimID );
				if(timeTravelerSimDesc == null)
				{
					// Unpack the time traveler sim description from the mini sim description.
					timeTravelerMini = MiniSimDescription.Find( timeTravelerSimID );
					if(timeTravelerMini != null)
					{
						// The unpacked description comes from the mini record, and the steps below
						// marked by timeTravelerMini != null finish setting it up.
						timeTravelerSimDesc = timeTravelerMini.UnpackSimAndUpdateRel( false );
						timeTravelerSimDesc.OccultManager.RestoreOccultIfNecessary();
					}
				}
			}
			else
			{
				timeTravelerSimDesc = CreateTimeTravelerSim();
				// Store the recorded sim desc's ID in a persistable variable for later use.
				SetTimeTravelerSimID( timeTravelerSimDesc.SimDescriptionId );
			}

			// The traveler is added as a temporary member, and only if the household does not
			// already contain it, so repeated requests do not add it twice.
			if(timeTravelerSimDesc != null)
			{
				// Add the traveler to the travel household.
				if(timeTravelerHousehold != null)
				{
					if(timeTravelerHousehold.Contains( timeTravelerSimDesc ) == false)
					{
						timeTravelerHousehold.AddTemporary( timeTravelerSimDesc );
					}
				}

				// Only on the unpack path: the mini is marked as instantiated, and its travel
				// aging data is merged into the full description.
				if(timeTravelerMini != null)
				{
					// Indicate that we have just instantiated this mini sim.
					timeTravelerMini.Instantiated = true;

					// Fix up the sim's aging state.
					if(timeTravelerSimDesc.AgingState != null)
					{
						timeTravelerSimDesc.AgingState.MergeTravelInformation( timeTravelerMini );
					}
				}
			}
			return timeTravelerSimDesc;
		}

		/// <summary>
		/// 0 means no traveler has been created yet; RequestTimeTravelerSimDesc relies on this.
		/// </summary>
		public ulong GetTimeTravelerSimID()
		{
			return sPersistableData.TimeTravelerSimID;
		}

		protected void SetTimeTravelerSimID(ulong id)
		{
			sPersistableData.TimeTravelerSimID = id;
		}

		/// <summary>
		/// Returns null when the description is missing or the Sim is not instantiated in the
		/// world.
		/// </summary>
		public Sim GetTimeTraveler()
		{
			SimDescription timeTraveler = SimDescription.Find(sPersistableData.TimeTravelerSimID);
			if(timeTraveler != null)
			{
				if(timeTraveler.CreatedSim != null)
				{
					return timeTraveler.CreatedSim;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts as in use only when the traveler is instantiated and standing on a lot other than
		/// the world lot.
		/// </summary>
		public bool IsTimeTravelerInUse()
		{
			SimDescription timeTraveler = SimDescription.Find(sPersistableData.TimeTravelerSimID);
			if(timeTraveler != null)
			{
				if(timeTraveler.CreatedSim != null
					&& timeTraveler.CreatedSim.LotCurrent != null
					&& timeTraveler.CreatedSim.LotCurrent.IsWorldLot == false)
				{
					return true;
				}
			}
			return false;
		}
		
		#endregion

		public CauseEffectWorldState GetCurrentCauseEffectWorldState()
		{
			return sPersistableData.CurrentCauseEffectWorldState;
		}

		/// <summary>
		/// Does nothing when the state is unchanged, so the dirty flag, previous state and Sim
		/// entries are left alone. For example, going from Normal to Dystopia with an actor whose
		/// entry holds the Utopia bit sets previous to Normal, marks the record dirty, and makes
		/// the entry Utopia|Dystopia.
		/// </summary>
		public void SetCurrentCauseEffectWorldState(CauseEffectWorldState newWorldState, Sim actor)
		{
			if(sPersistableData.CurrentCauseEffectWorldState != newWorldState)
			{
				sPersistableData.WorldStateDirty = true;

				sPersistableData.PreviousCauseEffectWorldState = sPersistableData.CurrentCauseEffectWorldState;
				sPersistableData.CurrentCauseEffectWorldState = newWorldState;
				sPersistableData.DiscoveredCauseEffectWorldStates |= (uint)newWorldState;

				if(actor != null)
				{
					uint worldStateList;
					// Dictionary entries are keyed by SimDescriptionId, so the same Sim is tracked
					// across worlds.
					if(sPersistableData.TriggeredCauseEffectWorldStates.TryGetValue(actor.SimDescription.SimDescriptionId, out worldStateList))
					{
						// The Sim already has an entry; add this world state to it.
						worldStateList |= (uint)newWorldState;
						sPersistableData.TriggeredCauseEffectWorldStates[actor.SimDescription.SimDescriptionId] = worldStateList;
					}
					else
					{
						// This is the first time this Sim has been to this world state. Add
						// the Sim and the entry to the dictionary.
						worldStateList = (uint)newWorldState;
						sPersistableData.TriggeredCauseEffectWorldStates.Add( actor.SimDescription.SimDescriptionId, worldStateList );
					}
				}
			}
		}

		public CauseEffectWorldState GetPreviousCauseEffectWorldState()
		{
			return sPersistableData.PreviousCauseEffectWorldState;
		}

		/// <summary>
		/// Runs before the future world loads: statue record holders are refreshed and the almanac
		/// button becomes visible from then on.
		/// </summary>
		public void PreFutureWorldLoadProcess()
		{
			CheckForTimeStatueUpdates();
			EnableTimeAlmanacButton();
		}

		public void CheckForTimeStatueUpdates()
		{
			foreach(TimeStatueRecordData data in sPersistableData.CurrentStatueRecords.Values)
			{
				// The returned description is not used here; the loop only calls each record's
				// lookup.
				data.GetCurrentRecordHolderDescription();
			}
		}


		/// <summary>
		/// Increments the travel counter on every call. It then grants future objects, removes
		/// Singed from every Sim, applies state-change updates when dirty, replaces the sky effects
		/// holder and rebuilds statues.
		/// </summary>
		public void PostFutureWorldLoadProcess()
		{
			sPersistableData.TimesTraveledToFuture++;
			Sim[] sims = Sims3.Gameplay.Queries.GetObjects<Sim>();
			foreach(Sim sim in sims)
			{
				// Future descendant households are skipped for object grants, but they still have
				// Singed removed.
				if(sim.Household.IsFutureDescendantHousehold == false)
				{
					sim.GrantFutureObjects( false );
				}

				// Removing the singed activity because when World World Changes are happening it can cause
				// singed sims to infinitly loop towards a fire. This says sorry to those that got burned by traveling
				// through too much fire.
				if(sim.BuffManager != null)
				{
					sim.BuffManager.RemoveElement(BuffNames.Singed);
				}
			}

			// Update sim lists and trash to match the current cause and effect world.
			if(sPersistableData.WorldStateDirty == true)
			{
				// The flag is cleared first, so these updates run once per state change rather
				// than on every arrival.
				sPersistableData.WorldStateDirty = false;
				ICauseEffectSpawner[] spawners = Sims3.Gameplay.Queries.GetObjects<ICauseEffectSpawner>();
				foreach(ICauseEffectSpawner spawner in spawners)
				{
					// Spawners are emptied and refilled for the new state, and every spawner's
					// alarm is updated either way.
					if(sPersistableData.PreviousCauseEffectWorldState != sPersistableData.CurrentCauseEffectWorldState)
					{
						spawner.ClearSpawnedObjects();
						spawner.PopulateSpawnerWithObjects();
					}
					spawner.DoUpdateSpawnAlarm();
				}

				// The random meteor timer runs only in Dystopia. Any other state disposes both the
				// timer and any meteor rocks left over.
				if(sPersistableData.CurrentCauseEffectWorldState == CauseEffectWorldState.Dystopia)
				{
					MeteorShower.InitRandomMeteorShowerTimer();
				}
				else
				{
					MeteorShower.DisposeRandomMeteorShowerTimer();
					MeteorShower.DisposeMeteorShowerRocks();
				}

				foreach(Lot lot in LotManager.AllLots)
				{
					lot.CleanUpForMoving();
				}
			}

			// Update the sky VFX.
			SkyVFXholder[] Holders = Sims3.Gameplay.Queries.GetObjects<SkyVFXholder>();
			// Every existing holder is removed, stopped and destroyed before a new one is made, so
			// repeated arrivals do not pile up sky effects.
			if(Holders != null && Holders.Length > 0)
			{
				foreach(SkyVFXholder Holder in Holders)
				{
					Holder.RemoveFromWorld();
					Holder.StopVFX();
					Holder.Destroy();
				}
			}

			// Creates a new SkyVFXholder on a generic helper model at a fixed world position.
			Interfaces.IGameObject helper = GlobalFunctions.CreateObject("genericHelper", new Vector3(668f, 44.5f, 701f), 0, Vector3.UnitX, "Sims3.Gameplay.TimeTravel.SkyVFXholder", (Simulator.ObjectInitParameters)null);
			// Made fully transparent before being added to the world, so only its effects are
			// seen.
			helper.SetOpacity( 0f, 0.0f );
			helper.AddToWorld();

			// Runs last, after Sims have been updated, so the record holders' honor buffs are
			// added on top.
			BuildTimeStatues();
		}

		#region Time Almanac / Time Kiosk

		/// <summary>
		/// Returns the single UI data object made together with this instance.
		/// </summary>
		public ICauseEffectUiData GetTimeAlmanacCauseEffectData()
		{
			return mCauseEffectUiData;
		}

		private ICauseEffectUiData mCauseEffectUiData = new CauseEffectUiData();

		/// <summary>
		/// Every state query goes through sInstance and returns false when there is no instance.
		/// </summary>
		protected class CauseEffectUiData : ICauseEffectUiData
		{
			/// <summary>
			/// The trait chip a bot must have before CanSimAlterFuture checks its skill.
			/// </summary>
			private const ulong kSentienceTraitChipId = 11;

			/// <summary>
			/// Each opportunity list is used by one in-progress check, where holding any single
			/// listed opportunity is enough.
			/// </summary>
			[TunableComment("Opportunities that indicate the Sim is currently working on Causing a Dystopia Future.")]
			[TunableAttribute]
			private static OpportunityNames[] kDystopiaOpportunities = new OpportunityNames[] {
				OpportunityNames.EP11_Trigger_DystopiaFuture,
				OpportunityNames.EP11_Trigger_DystopiaFuture2,
			};

			[TunableAttribute]
			[TunableComment("Opportunities that indicate the Sim is currently working on Causing a Utopia Future.")]
			private static OpportunityNames[] kUtopiaOpportunities = new OpportunityNames[] {
				OpportunityNames.EP11_Trigger_UtopiaFuture,
				OpportunityNames.EP11_Trigger_UtopiaFuture2,
			};

			[TunableComment("Opportunities that indicate the Sim is currently working on Undoing a future type.")]
			[TunableAttribute]
			private static OpportunityNames[] kUndoOpportunities = new OpportunityNames[] {
				OpportunityNames.EP11_Undo_DystopiaFuture,
				OpportunityNames.EP11_Undo_UtopiaFuture,
			};

			public bool IsDystopiaWorldActive()
			{
				if(sInstance != null)
				{
					if(CauseEffectWorldState.Dystopia == sInstance.GetCurrentCauseEffectWorldState())
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Because the discovered set starts with every bit set, this returns true whenever an
			/// instance exists.
			/// </summary>
			public bool IsDystopiaWorldDiscovered()
			{
				if(sInstance != null)
				{
					return sInstance.IsCauseEffectEventTypeDiscovered(CauseEffectWorldState.Dystopia);
				}
				return false;
			}

			public bool IsUtopiaWorldActive()
			{
				if(sInstance != null)
				{
					if(CauseEffectWorldState.Utopia == sInstance.GetCurrentCauseEffectWorldState())
					{
						return true;
					}
				}
				return false;
			}

			public bool IsUtopiaWorldDiscovered()
			{
				if(sInstance != null)
				{
					return sInstance.IsCauseEffectEventTypeDiscovered(CauseEffectWorldState.Utopia);
				}
				return false;
			}

			/// <summary>
			/// Returns false when the Guid does not resolve to a Sim.
			/// </summary>
			public bool IsDystopiaWorldOppInProgress(Sims3.SimIFace.ObjectGuid simId)
			{
				Sim sim = GameObject.GetObject<Sim>(simId);
				if(sim != null)
				{
					OpportunityManager opManager = sim.OpportunityManager;

					foreach(OpportunityNames OppName in kDystopiaOpportunities)
					{
						if(opManager.HasOpportunity( OppName ) == true)
						{
							return true;
						}
					}
				}
				return false;
			}

			public bool IsUtopiaWorldOppInProgress(Sims3.SimIFace.ObjectGuid simId)
			{
				Sim sim = GameObject.GetObject<Sim>(simId);
				if(sim != null)
				{
					OpportunityManager opManager = sim.OpportunityManager;

					foreach(OpportunityNames OppName in kUtopiaOpportunities)
					{
						if(opManager.HasOpportunity( OppName ) == true)
						{
							return true;
						}
					}
				}
				return false;
			}

			public bool IsReturnNormalOppInProgress(ObjectGuid simId)
			{
				Sim sim = GameObject.GetObject<Sim>( simId );
				if(sim != null)
				{
					OpportunityManager opManager = sim.OpportunityManager;

					foreach(OpportunityNames OppName in kUndoOpportunities)
					{
						if(opManager.HasOpportunity( OppName ) == true)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Checks in a fixed order: the loaded world, whether a matching quest is already
			/// running, age, the bot's chip, then Future skill. The tooltip out value is a key
			/// name, and is set even on success. For example, an adult with Future skill 1 gets
			/// true together with "NeedSkillToTrigger". A Sim that cannot be found gets true with
			/// an empty string.
			/// </summary>
			public bool CanSimAlterFuture(ObjectGuid simId, CauseEffectWorldState state, out string tooltipString)
			{
				if((GameUtils.IsFutureWorld() == true) || (GameUtils.IsOnVacation() == true) || (GameUtils.IsUniversityWorld() == true))
				{
					tooltipString = "CantModifyFutureInFuture";
					return false;
				}

				// States other than these three skip the quest check.
				switch (state)
				{
					case CauseEffectWorldState.Utopia:
					{
						if(IsUtopiaWorldOppInProgress(simId) == true)
						{
							tooltipString = "AlreadyOnThisQuest";
							return false;
						}
						break;
					}
					case CauseEffectWorldState.Dystopia:
					{
						if(IsDystopiaWorldOppInProgress(simId) == true)
						{
							tooltipString = "AlreadyOnThisQuest";
							return false;
						}
						break;
					}
					case CauseEffectWorldState.Normal:
					{
						if(IsReturnNormalOppInProgress(simId) == true)
						{
							tooltipString = "AlreadyOnThisQuest";
							return false;
						}
						break;
					}
				}

				Sim sim = GameObject.GetObject<Sim>(simId);
				if(sim != null)
				{
					if(sim.SimDescription.ChildOrBelow == true)
					{
						tooltipString = "TooYoungToTrigger";
						return false;
					}

					if(sim.SimDescription.IsEP11Bot == true)
					{
						// Bots need a sentience chip for any skill interations to show.
						if(sim.SimDescription.TraitChipManager != null && sim.SimDescription.TraitChipManager.HasElement(kSentienceTraitChipId) == true)
						{
							tooltipString = "NeedSkillToTrigger";
							// Needs at least level 1 in the Future skill; level 0 returns false
							// with the same tooltip key.
							return sim.SkillManager.GetSkillLevel( Sims3.Gameplay.Skills.SkillNames.Future ) >= 1;
						}
						else
						{
							tooltipString = "BotsNeedSentienceChip";
							return false;
						}
					}
					else
					{
						tooltipString = "NeedSkillToTrigger";
						return sim.SkillManager.GetSkillLevel( Sims3.Gameplay.Skills.SkillNames.Future ) >= 1;
					}
				}

				tooltipString = string.Empty;
				return true;
			}
		}

		/// <summary>
		/// Returns a new list of the records that implement ITimeStatueUiData, in dictionary order.
		/// It returns null only when the dictionary itself is null.
		/// </summary>
		public List<ITimeStatueUiData> GetTimeAlmanacTimeStatueData()
		{
			if(sPersistableData.CurrentStatueRecords != null)
			{
				List<ITimeStatueUiData> statueData = new List<ITimeStatueUiData>();
				foreach(TimeStatueRecordData data in sPersistableData.CurrentStatueRecords.Values)
				{
					ITimeStatueUiData curData = data as ITimeStatueUiData;
					if(curData != null)
					{
						statueData.Add( data );
					}
				}
				return statueData;
			}
			return null;
		}

		/// <summary>
		/// Every bit of the state's value has to be present in the discovered set.
		/// </summary>
		public bool IsCauseEffectEventTypeDiscovered(CauseEffectWorldState causeEffectWorldState)
		{
			return ((sPersistableData.DiscoveredCauseEffectWorldStates & (uint)causeEffectWorldState) == (uint)causeEffectWorldState);
		}

		/// <summary>
		/// Goes through PersistableData, so it can be called before any instance exists.
		/// </summary>
		public static void AddExperiencedCauseEffectWorld(CauseEffectWorldState causeEffectWorldState)
		{
			PersistableData.ExperiencedCauseEffectWorldStates |= (uint)causeEffectWorldState;
		}

		public static bool IsCauseEffectEventTypeExperienced(CauseEffectWorldState causeEffectWorldState)
		{
			return ((PersistableData.ExperiencedCauseEffectWorldStates & (uint)causeEffectWorldState) == (uint)causeEffectWorldState);
		}

		/// <summary>
		/// Needs an exact match. An entry holding only Utopia and Dystopia, or holding any extra
		/// bits, returns false, and a Sim with no entry returns false as well.
		/// </summary>
		public static bool HasSimTriggeredAllFutures(ulong simId)
		{
			uint worldStateList;
			if(PersistableData.TriggeredCauseEffectWorldStates.TryGetValue(simId, out worldStateList))
			{
				if(worldStateList == ((uint)CauseEffectWorldState.Utopia | (uint)CauseEffectWorldState.Dystopia | (uint)CauseEffectWorldState.Normal))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks all five record types against the Sim's SimDescriptionId.
		/// </summary>
		public static bool DoesSimHoldAnyRecord(Sim sim)
		{
			foreach(TimeStatueRecordData data in PersistableData.CurrentStatueRecords.Values)
			{
				if(data.GetCurrentRecordHolderId() == sim.SimDescription.SimDescriptionId)
				{
					return true;
				}
			}
			return false;
		}

		public static List<TimeStatueType> TimeStatueRecordTypesHeld(Sim sim)
		{
			List<TimeStatueType> types = new List<TimeStatueType>();
			foreach(KeyValuePair<TimeStatueType, TimeStatueRecordData> pair in PersistableData.CurrentStatueRecords)
			{
				if(pair.Value.GetCurrentRecordHolderId() == sim.SimDescription.SimDescriptionId)
				{
					types.Add( pair.Key );
				}
			}
			return types;
		}

		/// <summary>
		/// A statue whose holder has neither a full nor a mini description is skipped. A holder
		/// found only as a mini description is unpacked for the statue build and disposed of
		/// afterwards. The honor buff goes only to holders who are instantiated.
		/// </summary>
		public void BuildTimeStatues()
		{
			// Find all statue objects, build them to look like the best traveler, and give the
			// best traveler a special buff.
			ITimeStatue[] allStatues = Sims3.Gameplay.Queries.GetObjects<ITimeStatue>();
			foreach(ITimeStatue statue in allStatues)
			{
				TimeStatueType statueType = statue.GetTimeStatueType();
				// The indexer throws if a statue reports a type that has no record.
				TimeStatueRecordData record = sPersistableData.CurrentStatueRecords[statueType];
				ulong SimID = record.GetCurrentRecordHolderId();

				MiniSimDescription mini = null;
				SimDescription sim = SimDescription.Find(SimID);
				if(sim == null)
				{
					mini = MiniSimDescription.Find(SimID);
					if(mini == null)
					{
						continue;
					}
					// This temporary full description exists only for building the statue; the
					// code below disposes of it.
					sim = mini.UnpackSim(false);
				}
				#region Switch Statement
				statue.BuildStatue( sim );

				Sim createdSim = sim.CreatedSim;
				if(createdSim != null)
				{
					switch (statueType)
					{
						case TimeStatueType.TimeKeeper:
						{
							createdSim.BuffManager.AddElement( BuffNames.HonoredTimeKeeper, Origin.FromTimeStatue );
							break;
						}

						case TimeStatueType.ParentOfRobotics:
						{
							createdSim.BuffManager.AddElement( BuffNames.HonoredRoboticist, Origin.FromTimeStatue );
							break;
						}
						case TimeStatueType.Entertainer:
						{
							createdSim.BuffManager.AddElement( BuffNames.HonoredEntertainer, Origin.FromTimeStatue );
							break;
						}
						case TimeStatueType.Philanthropist:
						{
							createdSim.BuffManager.AddElement( BuffNames.HonoredPhilanthropist, Origin.FromTimeStatue );
							break;
						}
						case TimeStatueType.Trendsetter:
						{
							createdSim.BuffManager.AddElement( BuffNames.Trendsetter, Origin.FromTimeStatue );
							break;
						}
					}
				}
				#endregion

				if(mini != null)
				{
					// We need to dispose of the main description.
					sim.Dispose();
					mini = null;
				}
			}
		}

		/// <summary>
		/// Throws for any type that has no record, such as one outside the five added by the
		/// constructor.
		/// </summary>
		public static TimeStatueRecordData GetTimeStatueData(TimeStatueType type)
		{
			return PersistableData.CurrentStatueRecords[type];
		}

		public static bool IsSimRecordHolder(ulong simDescriptionId, TimeStatueType type)
		{
			return PersistableData.CurrentStatueRecords[type].GetCurrentRecordHolderId() == simDescriptionId;
		}

		#endregion

		/// <summary>
		/// Turned on by PreFutureWorldLoadProcess and stays on until DisableTimeAlmanacButton is
		/// called.
		/// </summary>
		public bool ShouldShowTimeAlmanacButton()
		{
			return sPersistableData.IsTimeAlmanacButtonEnabled;
		}

		public void EnableTimeAlmanacButton()
		{
			sPersistableData.IsTimeAlmanacButtonEnabled = true;
		}

		public void DisableTimeAlmanacButton()
		{
			sPersistableData.IsTimeAlmanacButtonEnabled = false;
		}

		/// <summary>
		/// One of the few instance readers that checks for a missing record; it reports 0 in that
		/// case.
		/// </summary>
		public int GetTimesTraveledToFuture()
		{
			if(sPersistableData != null)
			{
				return sPersistableData.TimesTraveledToFuture;
			}
			return 0;
		}

		public void SetDepartureTimePortal(ObjectGuid portal)
		{
			sPersistableData.DepartureTimePortalID = portal;
		}

		/// <summary>
		/// Returns null in the future world and when no portal is recorded. Otherwise it looks up
		/// the object by its stored Guid.
		/// </summary>
		public GameObject GetDepartureTimePortal()
		{
			if(GameUtils.IsFutureWorld() == true)
			{
				return null;
			}

			if(sPersistableData == null || sPersistableData.DepartureTimePortalID == ObjectGuid.InvalidObjectGuid)
			{
				return null;
			}

			return GameObject.GetObject( sPersistableData.DepartureTimePortalID );
		}
	}
}
