/*
 * Marks an undiscovered island lot with a fog effect and a hidden model, and hands the lot to a
 * household when it is discovered. Discovery comes from a debug interaction, from a type-based or
 * lot-based static call, or from a repeating proximity alarm for Explorer's Reward markers. On
 * discovery the lot is given or bought, the camera pans to it, the lot and its type are appended
 * to a persisted static list, and the fog fades out step by step before the marker is destroyed.
 * Once no marker still holds a discovery type, every marker is destroyed. Build/buy mode hooks and
 * world-builder data switch the effect, the camera repulsion and the model visibility.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.GameEntry;

using DiscoveryType = Sims3.Gameplay.Objects.Island.UnchartedIslandMarker.DiscoveryType;

namespace Sims3.Gameplay.Objects.Island
{
	/// <summary>
	/// Each instance keeps its own fog effect, alarm handles and camera-repulsion lot ID. All
	/// instances share sDiscoveredLots, which records discoveries after their markers are gone.
	/// </summary>
	public class UnchartedIslandMarker : GameObject, IHasWorldBuilderData, IBuildBuyListener
	{
        #region Static Fields

        /// <summary>
        /// Property key for the effect name in ExportContent and ImportContent, also listed in
        /// kWorldBuilderDataKeyRemap.
        /// </summary>
        private const uint kEffectName = 0xF211B20u;
        /// <summary>
        /// Property key for the discovery type, stored as a uint.
        /// </summary>
        private const uint kDiscoveryType = 0xF211B30u;

        private const string kWorldBuilderDataName = "UnchartedIslandMarker";

        private static readonly string sLocalizationKey = "Gameplay/Objects/Island/UnchartedIslandMarker:";

		/// <summary>
		/// Holds one (lot ID, discovery type) pair per successful Discover call, with no duplicate
		/// check. It stays null until the first discovery and is reset by ClearStatics.
		/// </summary>
		[PersistableStatic]
		private static List<Pair<ulong, DiscoveryType>> sDiscoveredLots = null;
		
		/// <summary>
		/// Parallel to kEffectRadiuses by index. Its entries are also the choices offered by the
		/// "Set Effect..." menu.
		/// </summary>
		[TunableComment("List of fog effect names.")]
		[Tunable]
		private static string[] kEffectNames = new string[0];
		
		/// <summary>
		/// A missing entry makes GetRadiusForEffect fall back to 100.
		/// </summary>
		[TunableComment("Effect radiuses. Keep in sync with kEffectNames's length")]
		[Tunable]
		private static float[] kEffectRadiuses = new float[0];
		
		[TunableComment("Time it takes to lerp to the island being discovered.")]
		[Tunable]
		private static float kCameraLerpTime = 2f;

        [TunableComment("Time interval between checking for Sims discovering Explorer's Reward, in Sim minutes.")]
        [Tunable]
        private static float kExplorersRewardTimeInterval = 15;

        [TunableComment("Discovery radius for Explorer's Reward.")]
        [Tunable]
        private static float kExplorersRewardRadius = 60;

        [Tunable]
        [TunableComment("Amount of fade per increment")]
        private static float kFadeIncrement = .1f;

        [Tunable]
        [TunableComment("Time of fade in minutes")]
        private static float kFadeDuration = 5f;

        #endregion

        #region Private Attributes

        string mEffectName = string.Empty;
        private VisualEffect mEffect = null;
        private DiscoveryType mDiscoveryType = DiscoveryType.None;
        /// <summary>
        /// Lot whose camera repulsion this marker set. Zero means none is set, which lets
        /// DisableCameraRepulsion run more than once.
        /// </summary>
        private ulong mLotId = 0;

        /// <summary>
        /// Not saved, so the Explorer's Reward alarm has to be set up again through
        /// InitExplorersReward, as OnStartup does.
        /// </summary>
        [Persistable(false)]
        private AlarmHandle mExplorersRewardAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Starts at 1 and is lowered by IncrementFade until it reaches 0 or less.
        /// </summary>
        float mCurrentOpacity = 1f;

        #endregion

        #region Methods

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

		/// <summary>
		/// Merges lots recorded in sDiscoveredLots that LotManager can still resolve with the lot
		/// of every existing marker, including markers whose type is None. Contains checks keep
		/// each lot once, even when a lot was recorded twice.
		/// </summary>
		public static List<Lot> GetDiscoveredAndUnchartedLots()
		{
			List<Lot> lots = new List<Lot>();
			if (sDiscoveredLots != null)
			{
				foreach (Pair<ulong, DiscoveryType> lotTypePair in sDiscoveredLots)
				{
					Lot lot = LotManager.GetLot(lotTypePair.First);
					if (lot != null && !lots.Contains(lot))
					{
						lots.Add(lot);
					}
				}
			}
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (!lots.Contains(marker.LotCurrent))
				{
					lots.Add(marker.LotCurrent);
				}
			}
			return lots;
		}
		
		/// <summary>
		/// Only the first marker on the lot is checked. A lot without markers, or whose first
		/// marker has another type, returns false with nothing changed.
		/// </summary>
		public static bool DiscoverLot(Sim sim, Lot lot, DiscoveryType type)
        {
			UnchartedIslandMarker[] markers = lot.GetObjects<UnchartedIslandMarker>();
			if (markers.Length == 0)
			{
				return false;
			}
			if (markers[0].mDiscoveryType != type)
			{
				return false;
			}
			if (markers[0].Discover(sim))
			{
				// Discover has already set the marker's type to None when it has a fog effect, so
				// this check can treat the just-discovered marker as done.
				CheckIfAllMarkersDiscovered();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Counts existing markers of the type. A fading marker has already been set to None and is
		/// not counted.
		/// </summary>
		public static uint GetRemainingMarkerCount(DiscoveryType type)
		{
			uint count = 0;
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType == type)
				{
					count++;
				}
			}
			return count;
		}
		
		public static bool DoesMarkerOfTypeExist(DiscoveryType type)
		{
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType == type)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Counts every existing marker whose type is not None, whatever the type.
		/// </summary>
		public static uint GetRemainingMarkerCount()
		{
			uint count = 0;
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType != DiscoveryType.None)
				{
					count++;
				}
			}
			return count;
		}
		
		/// <summary>
		/// A marker on the lot with a type other than None takes precedence. Otherwise the first
		/// matching record in sDiscoveredLots supplies the type. On false, dType stays None.
		/// </summary>
		public static bool TryToGetDiscoverTypeForLot(Lot lot, out DiscoveryType dType)
		{
			bool found = false;
			dType = DiscoveryType.None;
			foreach (UnchartedIslandMarker marker in lot.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType != DiscoveryType.None)
				{
					found = true;
					dType = marker.mDiscoveryType;
					break;
				}
			}
			if (!found && sDiscoveredLots != null)
			{
				foreach (Pair<ulong, DiscoveryType> lotType in sDiscoveredLots)
				{
					if (lotType.First == lot.LotId)
					{
						found = true;
						dType = lotType.Second;
						break;
					}
				}
			}
			return found;
		}
		
		/// <summary>
		/// Reads only the persisted record, so markers that still exist do not count.
		/// </summary>
		public static bool HasDiscoveredAnyLotOfDiscoveryType(DiscoveryType discoveryType)
		{
			bool found = false;
			if (sDiscoveredLots != null)
			{
				foreach (Pair<ulong, DiscoveryType> lotType in sDiscoveredLots)
				{
					if (lotType.Second == discoveryType)
					{
						found = true;
						break;
					}
				}
			}
			return found;
		}
		
		/// <summary>
		/// validMarkers is null when no marker matched, and that is reported as null. Otherwise one
		/// matching marker is picked at random.
		/// </summary>
		public static UnchartedIslandMarker GetRandomMarkerWithDiscoveryType(DiscoveryType type)
		{
			List<UnchartedIslandMarker> validMarkers = null;
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType == type)
				{
					Lazy.Add<List<UnchartedIslandMarker>, UnchartedIslandMarker>(ref validMarkers, marker);
				}
			}
			if (validMarkers == null)
			{
				return null;
			}
			return RandomUtil.GetRandomObjectFromList<UnchartedIslandMarker>(validMarkers);
		}
		
		public static Lot GetRandomLotWithDiscoveryType(DiscoveryType type)
		{
			UnchartedIslandMarker marker = GetRandomMarkerWithDiscoveryType(type);
			if (marker == null)
			{
				return null;
			}
			return marker.LotCurrent;
		}
		
		/// <summary>
		/// Picks a random marker of the type and discovers it for the sim, which also sends the
		/// discovery event, unlike the household overload below.
		/// </summary>
		public static bool DiscoverByType(Sim sim, DiscoveryType type)
		{
			UnchartedIslandMarker marker = GetRandomMarkerWithDiscoveryType(type);
			if (marker == null)
			{
				return false;
			}
			if (marker.Discover(sim))
			{
				CheckIfAllMarkersDiscovered();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Same as the sim overload, but no discovery event is sent because no sim is involved.
		/// </summary>
		public static bool DiscoverByType(Household household, DiscoveryType type)
		{
			UnchartedIslandMarker marker = GetRandomMarkerWithDiscoveryType(type);
			if (marker == null)
			{
				return false;
			}
			if (marker.Discover(household))
			{
				CheckIfAllMarkersDiscovered();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Does nothing without a selected Sim. Every typed marker is discovered for that Sim.
		/// Failures are ignored, and the all-discovered check runs once at the end.
		/// </summary>
		public static void DiscoverAllUnchartedIslands()
		{
			Sim selectedActor = PlumbBob.SelectedActor;
			if (selectedActor == null)
			{
				return;
			}
			foreach (UnchartedIslandMarker marker in Queries.GetObjects<UnchartedIslandMarker>())
			{
				if (marker.mDiscoveryType != DiscoveryType.None)
				{
					marker.Discover(selectedActor);
				}
			}
			CheckIfAllMarkersDiscovered();
		}

        /// <summary>
        /// Returns at the first marker that still has a type. If none has one, every marker is
        /// destroyed, including any still fading out.
        /// </summary>
        private static void CheckIfAllMarkersDiscovered()
        {
            UnchartedIslandMarker[] markers = Queries.GetObjects<UnchartedIslandMarker>();
            foreach (UnchartedIslandMarker marker in markers)
            {
                if (marker.mDiscoveryType != DiscoveryType.None)
                {
                    return;
                }
            }
            foreach (UnchartedIslandMarker marker2 in markers)
            {
                marker2.Destroy();
            }
        }
		
		/// <summary>
		/// World lots never count as holding a marker.
		/// </summary>
		public static bool DoesLotHaveUnchartedIslandMarker(Lot lot)
		{
			if (lot == null || lot.IsWorldLot)
			{
				return false;
			}
			return lot.CountObjects<UnchartedIslandMarker>() != 0u;
		}
		
		/// <summary>
		/// True for a lot that still holds a marker or whose ID appears in the discovered record.
		/// </summary>
		public static bool IsUnchartedIsland(Lot lot)
		{
			if (DoesLotHaveUnchartedIslandMarker(lot))
			{
				return true;
			}
			if (sDiscoveredLots == null)
			{
				return false;
			}
			ulong lotId = lot.LotId;
			foreach (Pair<ulong, DiscoveryType> pair in sDiscoveredLots)
			{
				if (pair.First == lotId)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Drops the whole discovery record.
		/// </summary>
		public static void ClearStatics()
		{
			sDiscoveredLots = null;
		}

		/// <summary>
		/// Returns the shared list itself, which may be null, so changes made by callers change the
		/// record.
		/// </summary>
		public static List<Pair<ulong, DiscoveryType>> DiscoveredLotAndTypePairs
		{
			get
			{
				return sDiscoveredLots;
			}
		}

        /// <summary>
        /// Order: create the fog and start the Explorer's Reward alarm, then hide the model unless
        /// a build/buy-like state is active.
        /// </summary>
        public override void OnStartup()
        {
            CreateEffect();
            InitExplorersReward();
            RefreshModelVisibility();
        }

        /// <summary>
        /// The alarm and the effect are released before the base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            ShutdownExplorersReward();
            DestroyEffect();
            base.Dispose();
        }

        /// <summary>
        /// The type is cleared before the base destroy, so the remaining-marker queries stop
        /// counting this marker.
        /// </summary>
        public override void Destroy()
        {
            mDiscoveryType = DiscoveryType.None;
            base.Destroy();
        }
        #endregion

        #region Interactions

        /// <summary>
        /// Discovers the marker for the acting Sim, without running the all-markers-discovered
        /// check that the static entry points perform.
        /// </summary>
        private sealed class DEBUG_Discover : ImmediateInteraction<Sim, UnchartedIslandMarker>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, UnchartedIslandMarker, DEBUG_Discover>
			{
				protected override bool Test(Sim actor, UnchartedIslandMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, UnchartedIslandMarker target, InteractionObjectPair iop)
				{
					return "Debug - Discover";
				}
			}

			protected override bool Run()
			{
				return Target.Discover(Actor);
			}

            public static readonly InteractionDefinition Singleton = new Definition();
		}

		/// <summary>
		/// Sets the fog parameter to 0.5. DEBUG_UnFade sets it back to 1.0.
		/// </summary>
		private sealed class DEBUG_Fade : ImmediateInteraction<Sim, UnchartedIslandMarker>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, UnchartedIslandMarker, DEBUG_Fade>
			{
				protected override bool Test(Sim actor, UnchartedIslandMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, UnchartedIslandMarker target, InteractionObjectPair iop)
				{
					return "Debug - Fade";
				}
			}

			protected override bool Run()
			{
				Target.SetEffectFade(0.5f);
				return true;
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}

		private sealed class DEBUG_UnFade : ImmediateInteraction<Sim, UnchartedIslandMarker>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, UnchartedIslandMarker, DEBUG_UnFade>
			{
				protected override bool Test(Sim actor, UnchartedIslandMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, UnchartedIslandMarker target, InteractionObjectPair iop)
				{
					return "Debug - DEBUG_UnFade";
				}
			}

			protected override bool Run()
			{
				Target.SetEffectFade(1.0f);
				return true;
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}

		/// <summary>
		/// Offered in debug and build/buy menus under "Set Effect...", with one entry per name in
		/// kEffectNames.
		/// </summary>
		private class WB_SetEffect : ImmediateInteraction<Sim, UnchartedIslandMarker>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, UnchartedIslandMarker, WB_SetEffect>
			{
				public string mEffectName = string.Empty;

				protected override bool Test(Sim actor, UnchartedIslandMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The effect already in use is shown greyed out rather than offered again.
					if (target.mEffectName == mEffectName)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Currently selected");
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { "Set Effect..." };
				}

				protected override string GetInteractionName(Sim actor, UnchartedIslandMarker target, InteractionObjectPair iop)
				{
					return mEffectName;
				}

				/// <summary>
				/// Builds a new Definition for each tunable effect name. The Singleton itself has
				/// an empty name and only acts as the menu root.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, UnchartedIslandMarker target, List<InteractionObjectPair> results)
				{
					Definition singletonDefinition;
					foreach (string effectName in kEffectNames)
					{
						singletonDefinition = new Definition();
						singletonDefinition.mEffectName = effectName;
						results.Add(new InteractionObjectPair(singletonDefinition, target));
					}
				}
			}

			protected override bool Run()
			{
				// The chosen definition carries the effect name, so the cast recovers which menu
				// entry was clicked.
				Definition singletonDefinition = InteractionDefinition as Definition;
				Target.SetEffect(singletonDefinition.mEffectName);
				return true;
			}

            public static readonly InteractionDefinition Singleton = new Definition();
		}

		/// <summary>
		/// Offers every DiscoveryType value, None included, under "Set Discovery Type...". The
		/// current value is greyed out.
		/// </summary>
		private class WB_SetDiscoveryType : ImmediateInteraction<Sim, UnchartedIslandMarker>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, UnchartedIslandMarker, WB_SetDiscoveryType>
			{
				public DiscoveryType mType;

				protected override bool Test(Sim actor, UnchartedIslandMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.mDiscoveryType == mType)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Currently selected");
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { "Set Discovery Type..." };
				}

				protected override string GetInteractionName(Sim actor, UnchartedIslandMarker target, InteractionObjectPair iop)
				{
					return mType.ToString();
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, UnchartedIslandMarker target, List<InteractionObjectPair> results)
				{
					Definition singletonDefinition;
					// Enum.GetValues yields each declared member, so any member added to
					// DiscoveryType shows up here without other changes.
					foreach (DiscoveryType deviceType in Enum.GetValues(typeof(DiscoveryType)))
					{
						singletonDefinition = new Definition();
						singletonDefinition.mType = deviceType;
						results.Add(new InteractionObjectPair(singletonDefinition, target));
					}
				}
			}

			protected override bool Run()
			{
				Definition singletonDefinition = InteractionDefinition as Definition;
				Target.SetDiscoveryType(singletonDefinition.mType);
				return true;
			}

            public static readonly InteractionDefinition Singleton = new Definition();
		}

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
			debugInteractions.Add(DEBUG_Discover.Singleton);
			debugInteractions.Add(DEBUG_Fade.Singleton);
			debugInteractions.Add(DEBUG_UnFade.Singleton);
			debugInteractions.Add(WB_SetEffect.Singleton);
			debugInteractions.Add(WB_SetDiscoveryType.Singleton);
        }

		/// <summary>
		/// Build/buy mode gets only the two world-builder setters, not the debug discover and fade
		/// actions.
		/// </summary>
		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(WB_SetEffect.Singleton);
			buildBuyInteractions.Add(WB_SetDiscoveryType.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		public override void OnHandToolPlacement()
		{
			base.OnHandToolPlacement();
			CreateEffect();
		}

		/// <summary>
		/// In live mode the default object tooltip is replaced by a fixed localized greyed-out
		/// message.
		/// </summary>
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			if (GameStates.IsLiveState)
			{
				return new SimpleTextTooltip(Localization.LocalizeString("Gameplay/FOGFX:GreyedoutToolTip"));
			}
			return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
		}

		#endregion

		#region FOGFX

		/// <summary>
		/// Creates marker' fog effect
		/// </summary>
		private void CreateEffect()
		{
			// Creates the effect only when none exists and a name is set. SetEffect therefore
			// destroys the old effect first. The pick overrider ties clicks on the fog to this
			// object.
			if (mEffect == null && !string.IsNullOrEmpty(mEffectName))
			{
				mEffect = VisualEffect.Create(mEffectName);
				mEffect.SetPosAndOrient(Position, ForwardVector, Vector3.UnitY);
				mEffect.SetPickOverriderId(ObjectId);
				mEffect.Start();
			}

			// Repulsion is still requested when no effect exists. An empty name then gives a
			// radius of 0.
			if (!GameStates.IsBuildBuyLikeState)
			{
				EnableCameraRepulsion();
			}
		}

		/// <summary>
		/// Destroys marker' fog effect.
		/// </summary>
		private void DestroyEffect()
		{
			if (mEffect != null)
			{
				// A soft transition is used when the environment supports switching to
				// edit-in-game mode, and a hard stop otherwise.
				VisualEffect.TransitionType transitionType = Sims3.SimIFace.Environment.HasEditInGameModeSwitch ? VisualEffect.TransitionType.SoftTransition : VisualEffect.TransitionType.HardTransition;
				mEffect.Stop(transitionType);
				mEffect.Dispose();
				mEffect = null;
			}
			DisableCameraRepulsion();
		}

        /// <summary>
        /// Fades out until destroyed
        /// </summary>
        private void FadeDestroy()
        {
            // Without an effect there is nothing to fade, so the marker is destroyed at once.
            if (mEffect != null)
            {
                // Step interval = kFadeDuration / (1 / kFadeIncrement). With the defaults that is
                // 5 / 10 = 0.5 minutes per step, so the fade takes about five minutes.
                AlarmManager.Global.AddAlarm(kFadeDuration/(1 / kFadeIncrement), TimeUnit.Minutes, new AlarmTimerCallback(IncrementFade), "Fade Out Callback", AlarmType.AlwaysPersisted, this);
                // The type is cleared right away so the marker no longer counts as undiscovered
                // while it fades.
                mDiscoveryType = DiscoveryType.None;
                DisableCameraRepulsion();
                ShutdownExplorersReward();
            }
            else
            {
                Destroy();
            }
        }

        /// <summary>
        /// Runs once per alarm. Each call lowers the opacity and schedules the next step until the
        /// opacity reaches 0, then destroys the marker. From 1.0 with a 0.1 step, that takes about
        /// ten calls.
        /// </summary>
        private void IncrementFade()
        {
            if (mEffect != null)
            {
                mCurrentOpacity -= kFadeIncrement;
                if (mCurrentOpacity <= 0)
                {
                    Destroy();
                    return;
                }

                SetEffectFade(mCurrentOpacity);
                AlarmManager.Global.AddAlarm(kFadeDuration/(1 / kFadeIncrement), TimeUnit.Minutes, new AlarmTimerCallback(IncrementFade), "Fade Out Callback", AlarmType.AlwaysPersisted, this);
            }
            else
            {
                Destroy();
            }
        }

		/// <summary>
		/// Sets marker's fog effect.
		/// </summary>
		private void SetEffect(string effectName)
		{
			DestroyEffect();
			mEffectName = effectName;
			CreateEffect();
		}

		/// <summary>
		/// Passes the value as the effect's float parameter at index 5. It does nothing when no
		/// effect exists.
		/// </summary>
		public void SetEffectFade(float fade)
		{
			if (mEffect != null)
			{
				mEffect.SetFloatParams(5, new float[1] { fade });
			}
		}

		/// <summary>
		/// Pans the camera to the lot.
		/// </summary>
		private void PullCameraToMarker()
		{
			// LotCurrent must be non-null here. The camera moves over kCameraLerpTime before the
			// discovery sting plays.
			Camera.FocusOnLot(LotCurrent.LotId, kCameraLerpTime);

			Audio.StartSound("sting_island_discover");
		}
		
		#endregion

		#region Discovery
		
		/// <summary>
		/// The type is read before Discover(household) runs, because FadeDestroy inside it can set
		/// mDiscoveryType to None, and the event must carry the original type.
		/// </summary>
		private bool Discover(Sim sim)
		{
			Household household = sim.Household;
			DiscoveryType type = mDiscoveryType;
			bool result = Discover(household);
			if (result)
			{
				EventTracker.SendEvent(new GuidEvent<DiscoveryType>(EventTypeId.kDiscoveredUnchartedIsland, sim, type));
			}
			return result;
		}
		
		/// <summary>
		/// Fails only when the household has no real-estate manager. Otherwise it always returns
		/// true after transferring the lot and recording it.
		/// </summary>
		private bool Discover(Household household)
		{
			Lot lot = LotCurrent;
			DiscoveryType type = mDiscoveryType;
			RealEstateManager realEstateManager = household.RealEstateManager;
			if (realEstateManager == null)
			{
				return false;
			}
			// A residential lot is given as a private lot. Any other lot is bought as a venue.
			if (lot.IsResidentialLot)
			{
				realEstateManager.GivePrivateLot(lot);
			}
			else
			{
				realEstateManager.PurchaseVenue(lot, true);
			}

			DisableCameraRepulsion();
			PullCameraToMarker();

			// Records the type captured above, since FadeDestroy changes mDiscoveryType next.
			Lazy.Add<List<Pair<ulong, DiscoveryType>>, Pair<ulong, DiscoveryType>>(ref sDiscoveredLots, new Pair<ulong, DiscoveryType>(lot.LotId, type));
			FadeDestroy();
			return true;
		}
		
		/// <summary>
		/// Also starts or stops the proximity alarm, because only Explorer's Reward markers poll
		/// for nearby Sims.
		/// </summary>
		private void SetDiscoveryType(DiscoveryType type)
		{
			mDiscoveryType = type;
			if (mDiscoveryType == DiscoveryType.ExplorersReward)
			{
				InitExplorersReward();
			}
			else
			{
				ShutdownExplorersReward();
			}
		}

		#endregion

		#region Repulsion

		/// <summary>
		/// Returns the fog effect's radius, 0 if the fog effect name is empty,
		/// or 100 if the effect has no known radius.
		/// </summary>
		private static float GetRadiusForEffect(string effectName)
		{
			if (string.IsNullOrEmpty(effectName))
			{
				return 0f;
			}
			int effectIndex = -1;
			for (int i = 0; i < kEffectNames.Length; i++)
			{
				if (kEffectNames[i] == effectName)
				{
					effectIndex = i;
					break;
				}
			}
			if (effectIndex < kEffectRadiuses.Length && effectIndex >= 0)
			{
				return kEffectRadiuses[effectIndex];
			}
			return 100f;
		}
		
		/// <summary>
		/// Skipped when the game is in edit-in-game mode from world builder, and for world lots.
		/// The lot ID is kept so DisableCameraRepulsion can clear the same lot later.
		/// </summary>
		private void EnableCameraRepulsion()
		{
			if (World.IsEditInGameFromWBMode())
			{
				return;
			}
			if (LotCurrent != null && !LotCurrent.IsWorldLot)
			{
				mLotId = LotCurrent.LotId;
				float radiusForEffect = GetRadiusForEffect(mEffectName);
				World.SetUnchartedLot(mLotId, radiusForEffect);
			}
		}
		
		private void DisableCameraRepulsion()
		{
			// A radius of 0 removes the lot's repulsion. Resetting mLotId makes repeat calls do
			// nothing.
			if (mLotId != 0)
			{
				World.SetUnchartedLot(mLotId, 0f);
				mLotId = 0uL;
			}
		}

		#endregion

        #region ExplorersReward

        /// <summary>
        /// Schedules the alarm only for Explorer's Reward markers, outside build/buy-like states,
        /// and only if no alarm is already held. This stops duplicate alarms when both OnStartup
        /// and LoadWorldBuilderData call it.
        /// </summary>
        private void InitExplorersReward()
        {
            if (mDiscoveryType != DiscoveryType.ExplorersReward || GameStates.IsBuildBuyLikeState || mExplorersRewardAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                return;
            }
            mExplorersRewardAlarmHandle = AddAlarmRepeating(kExplorersRewardTimeInterval, TimeUnit.Minutes, ExplorersRewardCallback, "Explorer's Reward", AlarmType.NeverPersisted);
        }

        private void ShutdownExplorersReward()
        {
            if (mExplorersRewardAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mExplorersRewardAlarmHandle);
                mExplorersRewardAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Looks for an active-household Sim, child or older, within kExplorersRewardRadius of the
        /// marker. It then looks at Sims aboard houseboats in that radius. The notification is
        /// shown only when DiscoverLot succeeds.
        /// </summary>
        private void ExplorersRewardCallback()
        {
            Vector3 markerPos = Position;
            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold == null)
            {
                return;
            }
            Sim sim = null;
            foreach (Sim simInRange in Queries.GetObjects<Sim>(markerPos, kExplorersRewardRadius))
            {
                if (simInRange.Household == activeHousehold && simInRange.SimDescription.ChildOrAbove)
                {
                    sim = simInRange;
                    break;
                }
            }
            if (sim == null)
            {
                foreach (Houseboat boat in Queries.GetObjects<Houseboat>(markerPos, kExplorersRewardRadius))
                {
                    Lot houseboatLot = boat.GetHouseboatLot();
                    if (houseboatLot != null)
                    {
                        foreach (Sim simOnHouseboat in houseboatLot.GetSims())
                        {
                            if (simOnHouseboat.Household == activeHousehold && simOnHouseboat.SimDescription.ChildOrAbove)
                            {
                                sim = simOnHouseboat;
                                break;
                            }
                        }
                    }
                }
            }
            if (sim != null && DiscoverLot(sim, LotCurrent, DiscoveryType.ExplorersReward))
            {
                sim.ShowTNSIfSelectable(LocalizeString(sim.IsFemale, "ExploreresRewardTns", sim), StyledNotification.NotificationStyle.kSystemMessage, sim.ObjectId, ObjectGuid.InvalidObjectGuid);
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Writes the effect name and the discovery type under their numeric keys before the base
        /// data.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kEffectName, mEffectName);
            writer.WriteUint32(kDiscoveryType, (uint)(int)mDiscoveryType);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// Values are applied through SetEffect and SetDiscoveryType, so the fog is rebuilt and the
        /// alarm started or stopped. A missing type reads as 0, which is None.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            string effect;
            reader.ReadString(kEffectName, out effect, string.Empty);
            SetEffect(effect);

            uint type = 0;
            reader.ReadUint32(kDiscoveryType, out type, 0);
            SetDiscoveryType((DiscoveryType)type);

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        #endregion

        #region Build/Buy - Visibility & WorldEditor Data

        /// <summary>
        /// Pairs the decimal text of each numeric property key with the named key that
        /// SaveWorldBuilderData and LoadWorldBuilderData use.
        /// </summary>
        private static readonly string[] kWorldBuilderDataKeyRemap = new string[4] { kEffectName.ToString(), "EffectName", kDiscoveryType.ToString(), "DiscoveryType" };

        /// <summary>
        /// The model is visible only in build/buy-like states. In live mode only the fog shows.
        /// </summary>
        private void RefreshModelVisibility()
        {
            SetModelVisibility(GameStates.IsBuildBuyLikeState);
        }

        private void SetModelVisibility(bool visible)
        {
            if (visible)
            {
                SetOpacity(1f, 0f);
            }
            else
            {
                SetOpacity(0f, 0f);
            }
        }

        public void SaveWorldBuilderData()
        {
            // The 0u and null arguments are passed along with the stored values.
            WorldBuilderData.Set(kWorldBuilderDataName, ObjectId, "EffectName", mEffectName, null);
            WorldBuilderData.Set(kWorldBuilderDataName, ObjectId, "DiscoveryType", (uint)mDiscoveryType, 0u);
        }

        /// <summary>
        /// Unlike ImportContent, the fields are set directly. CreateEffect therefore keeps an
        /// existing effect and does not swap it for the newly read name.
        /// </summary>
        public void LoadWorldBuilderData()
        {
            uint num = 0u;
            WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
            WorldBuilderData.Get(kWorldBuilderDataName, ObjectId, "EffectName", ref mEffectName);
            WorldBuilderData.Get(kWorldBuilderDataName, ObjectId, "DiscoveryType", ref num);
            mDiscoveryType = (DiscoveryType)(int)num;
            CreateEffect();
            InitExplorersReward();
        }

        /// <summary>
        /// In build/buy the fog and repulsion are removed and the model is shown so the marker can
        /// be selected and placed.
        /// </summary>
        public void OnEnterBuildBuyMode()
        {
            DestroyEffect();
            DisableCameraRepulsion();
            SetModelVisibility(true);
        }

        /// <summary>
        /// Restores the fog, requests repulsion explicitly and hides the model again.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            CreateEffect();
            EnableCameraRepulsion();
            SetModelVisibility(false);
        }

        #endregion

        #region Enums

        /// <summary>
        /// None marks a marker that is not, or is no longer, waiting to be discovered. The queries
        /// and CheckIfAllMarkersDiscovered treat it as done.
        /// </summary>
        public enum DiscoveryType
        {
            None,
            ExplorersReward,
            TreasureHunt,
            ScubaSurprise,
            MermaidsSecret,
            LocalsRefuge,
            PlumbobIsland,
            ResortMogul,
            CayToTheCity
        }

        #endregion
    }
}
