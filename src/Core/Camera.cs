/*
 * Manages the in-game camera for the world. It pushes tuning for the main, target, fly and
 * edit-in-game cameras into CameraController, runs as a simulator task that keeps LotManager's
 * active lot and focus lot in step with the camera, and offers static helpers to focus on, follow
 * or lock onto sims, rabbit holes, lots, positions and objects. It also switches views and map
 * view, shows notifications whose button moves the camera, and saves and restores the camera
 * position. Setup runs in order: PreWorldStartUp creates sCameraFollow, then StartUp adds the task
 * and subscribes the handlers. ShutDown undoes that work and PreWorldShutDown clears
 * sCameraFollow. Static fields carry state between the task loop and the helpers: the active-lot
 * override, the map-view flag, the smart-follow flag and the focused greeted lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Telemetry;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Core
{
	/// <summary>All of the methods to play around with the Camera in the sim world.</summary>
	public class Camera : Task
	{
		#region Option Controlled Arguments

		/// <summary>
		/// Zoom and pitch for the Sim view. FocusOnSim(actor) and FocusOnSim(actor, duration) use
		/// them as defaults, as do LockToSim in map view and SetView's SimViewMode when the sim is
		/// not in a rabbit hole.
		/// </summary>
		[Tunable] private static float kSimViewZoom = 6.0f;
		[Tunable] private static float kSimViewPitch = -10.0f;

		/// <summary>
		/// Used only by SetView's LotViewMode, both for the FocusOnLot call and for the final
		/// zoom/rotation lerp.
		/// </summary>
		[Tunable, TunableComment("This is for the active viewable lot's view. This need not be the active household's lot.")]
		private static float kLotViewZoom = 20.0f;

		[Tunable, TunableComment("This is for the active viewable lot's view. This need not be the active household's lot.")]
		private static float kLotViewPitch = -30.0f;

		/// <summary>
		/// Used only by SetView's HouseViewMode. When the home lot has no front door, they are also
		/// passed to FocusOnLot.
		/// </summary>
		[Tunable, TunableComment("This is for the active household's view.")]
		private static float kHouseViewZoom = 20.0f;

		[Tunable, TunableComment("This is for the active household's view.")]
		private static float kHouseViewPitch = -30.0f;

		/// <summary>
		/// These follow flags matter only when SetView is called with alsoFollowSelectedSim set.
		/// SetView then calls FollowSelectedSim if the chosen view's flag is true.
		/// </summary>
		[Tunable, TunableComment(
			 "Determines whether the Sim view button in the HUD should follow the currently selected sim (irrespective of where the sim is in a rabbithole or regular lot.")
		]
		private static bool kSimViewButtonFollowsSim = true;

		[Tunable, TunableComment("Determines whether the lot view mode should follow the currently selected sim")]
		private static bool kLotViewButtonFollowsSim = false;

		[Tunable, TunableComment("Determines whether the house view button in the HUD should follow the currently selected sim")]
		private static bool kHouseViewButtonFollowsSim = false;

		/// <summary>
		/// Zoom after the player exits from Map View.
		/// </summary>
		[Tunable, TunableComment("Zoom after the player exits from Map View.")]
		private static float kZoomAfterExitFromMapView = 30.0f;

		/// <summary>
		/// Pitch after the player exits from Map View.
		/// </summary>
		[Tunable, TunableComment("Pitch after the player exits from Map View.")]
		private static float kPitchAfterExitFromMapView = -30.0f;

		/// <summary>
		/// Default duration supplied to our lerps. Positive float. Initial GPE default: 1f.
		/// </summary>
		[Tunable, TunableComment("Default duration supplied to our lerps. Positive float. Initial GPE default: 1f.")]
		public static float kDefaultLerpDuration = 1.0f;

		/// <summary>
		/// Lot boundary tolerance to use when focusing on a lot for build/buy.
		/// </summary>
		[Tunable, TunableComment("Lot boundary tolerance to use when focusing on a lot for build/buy.")]
		public static float kLotBoundaryTolerance = 5.0f;

		/// <summary>
		/// The move, zoom, pitch and yaw speed tunables below are copied, in declaration order,
		/// into slots 0 to 39 of the main camera's tuning array in LoadCameraVars. Reordering that
		/// initializer shifts every later slot.
		/// </summary>
		[Tunable, TunableComment("The scrolling speed for the keyboard")]
		private static float kMainKeyboardMoveDefaultSpeed = 5.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainKeyboardMoveBoostSpeed = 10.0f;

		[Tunable, TunableComment("The scrolling speed for the mouse")]
		private static float kMainMouseMoveDefaultSpeed = 0.025f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainMouseMoveBoostSpeed = 0.05f;

		[Tunable, TunableComment("The scrolling speed for the controller")]
		private static float kMainControllerMoveDefaultSpeed = 2.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainControllerMoveBoostSpeed = 5.0f;

		[Tunable, TunableComment("The scrolling speed for the UI")]
		private static float kMainUIMoveDefaultSpeed = 2.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainUIMoveBoostSpeed = 5.0f;

		[Tunable, TunableComment("The zoom in speed for the keyboard")]
		private static float kMainKeyboardZoomInDefaultSpeed = 3.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainKeyboardZoomInBoostSpeed = 8.0f;

		[Tunable, TunableComment("The zoom in speed for the mouse")]
		private static float kMainMouseZoomInDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainMouseZoomInBoostSpeed = 4.0f;

		[Tunable, TunableComment("The zoom in speed for the controller")]
		private static float kMainControllerZoomInDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainControllerZoomInBoostSpeed = 4.0f;

		[Tunable, TunableComment("The zoom in speed for the UI")]
		private static float kMainUIZoomInDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainUIZoomInBoostSpeed = 4.0f;

		[Tunable, TunableComment("The zoom out speed for the keyboard")]
		private static float kMainKeyboardZoomOutDefaultSpeed = 3.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainKeyboardZoomOutBoostSpeed = 8.0f;

		[Tunable, TunableComment("The zoom out speed for the mouse")]
		private static float kMainMouseZoomOutDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainMouseZoomOutBoostSpeed = 4.0f;

		[Tunable, TunableComment("The zoom out speed for the controller")]
		private static float kMainControllerZoomOutDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainControllerZoomOutBoostSpeed = 4.0f;

		[Tunable, TunableComment("The zoom out speed for the UI")]
		private static float kMainUIZoomOutDefaultSpeed = 1.5f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainUIZoomOutBoostSpeed = 4.0f;

		/// <summary>
		/// Pitch and yaw speeds are written here in degrees and converted to radians in
		/// LoadCameraVars. Keyboard pitch of 6 degrees becomes about 0.105 radians.
		/// </summary>
		[Tunable, TunableComment("How fast the camera rotates up and down using keyboard")]
		private static float kMainKeyboardPitchDefaultSpeed = 6.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainKeyboardPitchBoostSpeed = 20.0f;

		[Tunable, TunableComment("How fast the camera rotates up and down using mouse")]
		private static float kMainMousePitchDefaultSpeed = 0.03f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainMousePitchBoostSpeed = 0.1f;

		[Tunable, TunableComment("How fast the camera rotates up and down using controller")]
		private static float kMainControllerPitchDefaultSpeed = 3.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainControllerPitchBoostSpeed = 10.0f;

		[Tunable, TunableComment("How fast the camera rotates up and down using UI")]
		private static float kMainUIPitchDefaultSpeed = 3.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainUIPitchBoostSpeed = 10.0f;

		[Tunable, TunableComment("How fast the camera rotates side to side using keyboard")]
		private static float kMainKeyboardYawDefaultSpeed = 10.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainKeyboardYawBoostSpeed = 40.0f;

		[Tunable, TunableComment("How fast the camera rotates side to side using mouse")]
		private static float kMainMouseYawDefaultSpeed = 0.05f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainMouseYawBoostSpeed = 0.2f;

		[Tunable, TunableComment("How fast the camera rotates side to side using controller")]
		private static float kMainControllerYawDefaultSpeed = 5.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainControllerYawBoostSpeed = 20.0f;

		[Tunable, TunableComment("How fast the camera rotates side to side using UI")]
		private static float kMainUIYawDefaultSpeed = 5.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kMainUIYawBoostSpeed = 20.0f;

		/// <summary>
		/// The three decay values go into slots 40 to 42 of the main tuning array.
		/// </summary>
		[Tunable, TunableComment(
			 "This value controls the exponential decay applied to movement velocity after user input stops.  It should be between 0 and 1.  For example a value of 0.2 means that after one second, the speed will be at 20% of its starting value."
			 )]
		private static float kMainDecayTrans = 0.02f;

		[Tunable, TunableComment(
			 "This value controls the exponential decay applied to rotation velocity after user input stops.  It should be between 0 and 1.  For example a value of 0.2 means that after one second, the speed will be at 20% of its starting value."
			 )]
		private static float kMainDecayRot = 0.01f;

		[Tunable, TunableComment(
			 "This value controls the exponential decay applied to zoom velocity after user input stops.  It should be between 0 and 1.  For example a value of 0.2 means that after one second, the speed will be at 20% of its starting value."
			 )]
		private static float kMainDecayZoom = 0.01f;

		/// <summary>
		/// Velocity scales fill slots 43 and 44.
		/// </summary>
		[Tunable, TunableComment(
			 "The movement velocity is multiplied by this amount when at the farthest zoom level"
		)]
		private static float kMainVelTransScale = 50.0f;

		[Tunable, TunableComment("The zoom velocity is multiplied by this amount when at the farthest zoom level")]
		private static float kMainVelZoomScale = 100.0f;

		/// <summary>
		/// Slots 45 to 48 hold the target height, the minimum position height, the sky-lerp
		/// duration and the field of view. The field of view is passed in degrees, without the
		/// radian conversion the speeds get.
		/// </summary>
		[Tunable]
		private static float kMainTargetHeight = 1.75f;

		[Tunable]
		private static float kMainMinPosHeight = 0.5f;

		/// <summary>
		/// Sent as the boolean argument of CameraController.LoadTuning for both the main and the
		/// edit-in-game cameras.
		/// </summary>
		[Tunable]
		private static bool kMainAllowLookAtSky = true;

		[Tunable, TunableComment(
			 "This value controls the length of the lerp from the sky target back to the ground target when the user zooms while looking at the sky"
		)]
		private static float kMainLerpFromSkyDuration = 0.8f;

		[Tunable]
		private static float kMainFOVDegrees = 45.0f;

		/// <summary>
		/// Default zoom ladder for any world without its own set, written to slots 49 to 52.
		/// LoadCameraVars picks exactly one world's four values from GameUtils.GetCurrentWorld.
		/// </summary>
		[Tunable, TunableComment("SunsetValley: This defines the minimum zoom distance")]
		private static float kMainZoom1 = 2.5f;

		[Tunable]
		private static float kMainZoom2 = 7.0f;

		[Tunable, TunableComment("This defines be the maximum zoom distance before going to map view")]
		private static float kMainZoom3 = 30.0f;

		[Tunable, TunableComment("This defines be the map view zoom distance")]
		private static float kMainZoom4 = 350.0f;

		/// <summary>
		/// China zoom ladder, used when the current world is ChinaWorld.
		/// </summary>
		[Tunable, TunableComment("China: This defines the minimum zoom distance")]
		private static float kMainZoom1China = 2.5f;

		[Tunable]
		private static float kMainZoom2China = 7.0f;

		[Tunable, TunableComment("China: This defines be the maximum zoom distance before going to map view")]
		private static float kMainZoom3China = 30.0f;

		[Tunable, TunableComment("China: This defines be the map view zoom distance")]
		private static float kMainZoom4China = 350.0f;

		/// <summary>
		/// Egypt zoom ladder, used when the current world is EgyptWorld.
		/// </summary>
		[Tunable, TunableComment("Egypt: This defines the minimum zoom distance")]
		private static float kMainZoom1Egypt = 2.5f;

		[Tunable]
		private static float kMainZoom2Egypt = 7.0f;

		[Tunable, TunableComment("Egypt: This defines be the maximum zoom distance before going to map view")]
		private static float kMainZoom3Egypt = 30.0f;

		[Tunable, TunableComment("Egypt: This defines be the map view zoom distance")]
		private static float kMainZoom4Egypt = 350.0f;

		/// <summary>
		/// France zoom ladder, used when the current world is FranceWorld.
		/// </summary>
		[Tunable, TunableComment("France: This defines the minimum zoom distance")]
		private static float kMainZoom1France = 2.5f;

		[Tunable]
		private static float kMainZoom2France = 7.0f;

		[Tunable, TunableComment("France: This defines be the maximum zoom distance before going to map view")]
		private static float kMainZoom3France = 30.0f;

		[Tunable, TunableComment("France: This defines be the map view zoom distance")]
		private static float kMainZoom4France = 350.0f;

		/// <summary>
		/// Island zoom ladder, used for DesertIslandWorld. Its last two steps, 100 and 700, are
		/// larger than the other worlds' 30 and 350.
		/// </summary>
		[Tunable, TunableComment("Island: This defines the minimum zoom distance")]
		private static float kMainZoom1Island = 2.5f;

		[Tunable]
		private static float kMainZoom2Island = 7.0f;

		[Tunable, TunableComment("Island: This defines be the maximum zoom distance before going to map view")]
		private static float kMainZoom3Island = 100.0f;

		[Tunable, TunableComment("Island: This defines be the map view zoom distance")]
		private static float kMainZoom4Island = 700.0f;

		/// <summary>
		/// The four pitch limits fill slots 53 to 56 and are passed in degrees.
		/// </summary>
		[Tunable, TunableComment(
			 "This is the maximum allowable pitch (how far up the camera is looking) before switching to look at sky mode at the minimum zoom distance"
		)]
		private static float kMainPitch1 = 0.0f;

		[Tunable]
		private static float kMainPitch2 = -10.0f;

		[Tunable, TunableComment(
			 "This is the maximum allowable pitch (how far up the camera is looking) before switching to look at sky mode at the maximum regular zoom distance"
		)]
		private static float kMainPitch3 = -30.0f;

		[Tunable, TunableComment(
			 "This is the maximum allowable pitch (how far up the camera is looking) before switching to look at sky mode at the map view zoom distance"
		)]
		private static float kMainPitch4 = -50.0f;

		/// <summary>
		/// The up-angle limits fill slots 57 to 60, in degrees.
		/// </summary>
		[Tunable, TunableComment(
			 "This defines how far up the camera can look at the minimum zoom distance"
		)]
		private static float kMainMaxAngleUp1 = 85.0f;

		[Tunable]
		private static float kMainMaxAngleUp2 = 55.0f;

		[Tunable, TunableComment(
			 "This defines how far up the camera can look at the maximum regular zoom distance"
		)]
		private static float kMainMaxAngleUp3 = 15.0f;

		[Tunable, TunableComment("This defines how far up the camera can look at the map view zoom distance")]
		private static float kMainMaxAngleUp4 = 10.0f;

		/// <summary>
		/// The down-angle limits fill slots 61 to 64, in degrees.
		/// </summary>
		[Tunable, TunableComment(
			 "This defines how far down the camera can look at the minimum zoom distance"
		)]
		private static float kMainMaxAngleDown1 = -85.0f;

		[Tunable]
		private static float kMainMaxAngleDown2 = -85.0f;

		[Tunable, TunableComment(
			 "This defines how far down the camera can look at the maximum regular zoom distance"
		)]
		private static float kMainMaxAngleDown3 = -85.0f;

		[Tunable, TunableComment("This defines how far down the camera can look at the map view zoom distance")]
		private static float kMainMaxAngleDown4 = -85.0f;

		/// <summary>
		/// The tether distances fill slots 65 to 68: sim minimum and maximum, then lot minimum and
		/// maximum.
		/// </summary>
		[Tunable, TunableComment(
			 "The tether distance for sims at the min zoom level"
		)]
		private static float kMainMinTetherDistanceSim = 5.0f;

		[Tunable, TunableComment(
			 "The tether distance for sims at the max zoom level"
		)]
		private static float kMainMaxTetherDistanceSim = 50.0f;

		[Tunable, TunableComment(
			 "The tether distance for lots at the min zoom level"
		)]
		private static float kMainMinTetherDistanceLot = 5.0f;

		[Tunable, TunableComment(
			 "The tether distance for lots at the max zoom level"
		)]
		private static float kMainMaxTetherDistanceLot = 50.0f;

		/// <summary>
		/// The slow-down distances fill slots 69 and 70.
		/// </summary>
		[Tunable, TunableComment(
			 "How far from the tether distance does the camera start slowing down (when tethered to sim)"
		)]
		private static float kMainTetherSlowDownDistanceSim = 2.0f;

		[Tunable, TunableComment(
			 "How far from the tether distance does the camera start slowing down (when tethered to lot)"
		)]
		private static float kMainTetherSlowDownDistanceLot = 2.0f;

		/// <summary>
		/// The spring and damping pairs fill slots 71 to 74, with the normal pair first and the
		/// follow-mode pair after it.
		/// </summary>
		[Tunable, TunableComment(
			 "Spring constant for the spring used to smooth out camera's vertical motion"
		)]
		private static float kMainHeightSpringConstant = 30.0f;

		[Tunable, TunableComment(
			 "Damping constant for the spring used to smooth out camera's vertical motion"
		)]
		private static float kMainHeightDampingConstant = 10.0f;

		[Tunable, TunableComment(
			 "Spring constant for the spring used to smooth out camera's vertical motion when in follow mode"
		)]
		private static float kMainHeightSpringConstantFollow = 40.0f;

		[Tunable, TunableComment(
			 "Damping constant for the spring used to smooth out camera's vertical motion when in follow mode"
		)]
		private static float kMainHeightDampingConstantFollow = 10.0f;

		/// <summary>
		/// The zoom stop distances fill slots 75 and 76.
		/// </summary>
		[Tunable, TunableComment(
			 "How far from the min zoom limit does the zoom speed start slowing to a stop"
		)]
		private static float kMainMinZoomStopDistance = 1.5f;

		[Tunable, TunableComment(
			 "How far from the max zoom limit does the zoom speed start slowing to a stop"
		)]
		private static float kMainMaxZoomStopDistance = 150.0f;

		/// <summary>
		/// Fills slot 77.
		/// </summary>
		[Tunable, TunableComment(
			 "Controls the amount of time the camera takes to stop at the edge of the routable region"
		)]
		private static float kMainRoutableEdgeStopTime = 0.25f;

		/// <summary>
		/// Not part of the tuning array. Simulate reads it directly: when map-view active-lot mode
		/// is off and the camera's height above the terrain at its target reaches this value, the
		/// active and focus lots are set to null.
		/// </summary>
		[Tunable, TunableComment(
			 "Threshold for distance between the camera position and the terrain height at camera target. Once this is crossed, the visibility updates stop. Positive float."
		)]
		private static float kMainHeightAtWhichVisibilityUpdatesStop = 200.0f;

		/// <summary>
		/// Lerp duration that OnSelectedSimChanged passes to FocusOnSim when selection moves to a
		/// sim of another household.
		/// </summary>
		[Tunable, TunableComment(
			 "Duration for camera lerping to the Active household (whenever we change the active household). Small, positive float value."
		)]
		private static float kMainLerpDurationToActiveHousehold = 5.0f;

		/// <summary>
		/// Exposed only through LerpDurationWhenBuildBuySwitchesVisibleLot and never sent to the
		/// controller here.
		/// </summary>
		[Tunable, TunableComment(
			 "Duration for camera lerping to the new Active Lot (i.e. the new visible lot) when someone enters the build/buy mode. Small, positive float value."
		)]
		private static float kMainLerpDurationForBuildBuyLotVisibility = 2.0f;

		/// <summary>
		/// Sent both in slot 91 of the tuning array and directly by OnEnterBuildBuy.
		/// </summary>
		[Tunable, TunableComment(
			 "Default zoom level when entering build/buy mode."
		)]
		private static float kMainDefaultBuildBuyZoom = 30.0f;

		/// <summary>
		/// Sent in slot 92 and by OnEnterBuildBuy, still in degrees.
		/// </summary>
		[Tunable, TunableComment(
			 "Default pitch when entering build/buy mode."
		)]
		private static float kMainDefaultBuildBuyPitchDegrees = -45.0f;

		

		/// <summary>
		/// The ten long-distance lerp tunables fill slots 78 to 87 in declaration order.
		/// </summary>
		[Tunable, TunableComment(
			 "The minimum lerp distance needed to activate the long distance lerp."
		)]
		private static float kMainLongDistanceLerpMinDistance = 50.0f;

		[Tunable, TunableComment(
			 "Duration (in seconds) of a long distance lerp covering minDistance."
		)]
		private static float kMainLongDistanceLerpTimeAtMinDistance = 1.0f;

		[Tunable, TunableComment(
			 "Seconds by which the long distance lerp duration increases for each meter beyond minDistance."
		)]
		private static float kMainLongDistanceLerpTimeIncreasePerMeter = 0.001f;

		[Tunable, TunableComment(
			 "Height reached by a long distance lerp covering minDistance."
		)]
		private static float kMainLongDistanceHeightAtMinDistance = 100.0f;

		[Tunable, TunableComment(
			 "Meters by which the long distance lerp height increases for each meter beyond minDistance."
		)]
		private static float kMainLongDistanceLerpHeightIncreasePerMeter = 1.0f;

		[Tunable, TunableComment(
			 "Maximum height that can be achieved during long distance lerp."
		)]
		private static float kMainLongDistanceLerpMaxHeight = 300.0f;

		[Tunable, TunableComment(
			 "Vertical velocity (m/s) of long distance lerp during ascent."
		)]
		private static float kMainLongDistanceLerpVelocityUp = 200.0f;

		[Tunable, TunableComment(
			 "Vertical velocity (m/s) of long distance lerp during descent."
		)]
		private static float kMainLongDistanceLerpVelocityDown = 100.0f;

		[Tunable, TunableComment(
			 "Controls the ease-in/out of the height during the period of ascent.  > 1: ease-out (camera ascends rapidly then flattens out); = 1: linear; < 1: ease-in (camera ascends gradually, then picks up speed)"
		)]
		private static float kMainLongDistanceLerpEaseInExponentUp = 1.5f;

		[Tunable, TunableComment(
			 "Controls the ease-in/out of the height during the period of descent.  > 1: ease-out (camera descends rapidly then flattens out); = 1: linear; < 1: ease-in (camera descends gradually, then picks up speed)"
		)]
		private static float kMainLongDistanceLerpEaseInExponentDown = 1.0f;

		/// <summary>
		/// The two height ratios fill slots 88 and 89.
		/// </summary>
		[Tunable, TunableComment(@"Ratio used for taking the weighted average between the camera target and position height, when the position is over world terrain.  If this average height is less than the terrain height
underneath the camera position, the position and target are shifted up by the difference.  Must be between 0 and 1.  If 0, this is the old behavior
where the target's height is unaffected by the terrain under the position.  If 1, the target's height can never be less than the terrain height under
the position."
		)]
		private static float kMainTargetToPositionHeightRatioTerrain = 0.6f;

		[Tunable, TunableComment(@"Ratio used for taking the weighted average between the camera target and position height, when the position is over a lot.  If this average height is less than the terrain height
underneath the camera position, the position and target are shifted up by the difference.  Must be between 0 and 1.  If 0, this is the old behavior
where the target's height is unaffected by the terrain under the position.  If 1, the target's height can never be less than the terrain height under
the position."
		)]
		private static float kMainTargetToPositionHeightRatioLot = 1.0f;

		/// <summary>
		/// Fills slot 90.
		/// </summary>
		[Tunable, TunableComment(
		"Minimum velocity clamp for vertical ascent/descent (m/s).  Used to limit slow vertical creep of the camera when it nears its target."
		)]
		private static float kMainHeightSpringMinClamp = 0.3f;
		#endregion

		#region Option Controlled Arguments for Target Camera

		/// <summary>
		/// The target camera has its own 15-slot array, built in LoadCameraVars in this declaration
		/// order. The turn speeds, the pitch-in-place speed, the altitudes and the pitch-in-place
		/// angle are converted from degrees to radians there.
		/// </summary>
		[Tunable]
		private static float kTargetMoveDefaultSpeed = 2.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
		)]
		private static float kTargetMoveBoostSpeed = 25.0f;

		[Tunable]
		private static float kTargetZoomDefaultSpeed = 30.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kTargetZoomBoostSpeed = 60.0f;

		[Tunable]
		private static float kTargetTurnDefaultSpeed = 45.0f;

		[Tunable, TunableComment(
			 "This value is added to default when shift is held down to get the speed when shift is held down"
			 )]
		private static float kTargetTurnBoostSpeed = 90.0f;

		[Tunable]
		private static float kTargetPitchInPlaceSpeed = 40.0f;

		/// <summary>
		/// Passed as the boolean argument of LoadTuning for the target camera.
		/// </summary>
		[Tunable]
		private static bool kTargetDoZoomPitching = false;

		[Tunable]
		private static float kTargetMinZoom = 2.0f;

		[Tunable]
		private static float kTargetMaxZoom = 192.0f;

		[Tunable]
		private static float kTargetMinAltitude = -85.0f;

		[Tunable]
		private static float kTargetMaxAltitude = 85.0f;

		[Tunable]
		private static float kTargetTargetHeight = 1.75f;

		[Tunable]
		private static float kTargetMinPosHeight = 0.5f;

		/// <summary>
		/// Fills slot 13 of the target camera array and is passed unconverted.
		/// </summary>
		[Tunable]
		private static float kTargetZoomRadiusAtZeroPitch = -1.0f;

		[Tunable]
		private static float kTargetPitchInPlaceAngle = 0.0f;

		#endregion

		#region Option Controlled Arguments for Fly Camera

		/// <summary>
		/// The fly camera array has eight slots in this order. The two turn speeds are converted to
		/// radians.
		/// </summary>
		[Tunable]
		private static float kFlyMoveDefaultSpeed = 30.0f;

		[Tunable]
		private static float kFlyMoveBoostSpeed = 60.0f;

		[Tunable]
		private static float kFlyZoomDefaultSpeed = 30.0f;

		[Tunable]
		private static float kFlyZoomBoostSpeed = 60.0f;

		[Tunable]
		private static float kFlyTurnDefaultSpeed = 45.0f;

		[Tunable]
		private static float kFlyTurnBoostSpeed = 90.0f;

		[Tunable]
		private static float kFlyMinZoom = 0.0f;

		[Tunable]
		private static float kFlyMaxZoom = 192.0f;

		/// <summary>
		/// Passed as the boolean argument of LoadTuning for the fly camera.
		/// </summary>
		[Tunable]
		private static bool kFlyConstantHeight = false;

		#endregion

		#region Option Controlled Arguments for Edit In Game Camera

		/// <summary>
		/// The edit-in-game camera shares the main camera's 95-slot layout. These four values
		/// overwrite slots 49 to 52 after the world-specific zooms have been written, so they win
		/// in every world.
		/// </summary>
		[Tunable, TunableComment("Edit in game: This defines the minimum zoom distance")]
		private static float kEditInGameZoom1 = 2.5f;

		[Tunable]
		private static float kEditInGameZoom2 = 7.0f;

		[Tunable, TunableComment("This defines be the maximum zoom distance before going to map view for edit in game")]
		private static float kEditInGameZoom3 = 900.0f;

		[Tunable, TunableComment("This defines be the map view zoom distance for edit in game")]
		private static float kEditInGameZoom4 = 950.0f;

		#endregion

		#region Option Controlled Arguments for Cameras Tethered to SIMs, Lots, etc.

		/// <summary>
		/// Time in simulation ticks after which we re-evaluate the active lot even if nothing changed
		/// </summary>
		[Tunable, TunableComment(
			 "Time in simulation ticks after which we re-evaluate the active lot even if nothing changed"
			 )]
		private static long kActiveLotEvaluationPeriod = 60L;

		#endregion

		#region Active Lot Evaluation State

		/// <summary>
		/// Tick count at the last active-lot evaluation. Simulate re-evaluates once more than
		/// kActiveLotEvaluationPeriod ticks have passed, even if nothing moved.
		/// </summary>
		private long mLastEvaluationTime;

		/// <summary>
		/// Camera position seen at the last evaluation. Starting at Invalid makes the first
		/// Simulate pass evaluate at once.
		/// </summary>
		private Vector3 mPreviousPosition = Vector3.Invalid;

		/// <summary>
		/// LOD interest position seen at the last evaluation, compared each pass to detect camera
		/// target movement.
		/// </summary>
		private Vector3 mPreviousTarget = Vector3.Invalid;

		/// <summary>
		/// Id of the active actor at the last evaluation. A change of active sim forces a
		/// re-evaluation.
		/// </summary>
		private ObjectGuid mPreviousActiveActorId = ObjectGuid.InvalidObjectGuid;

		/// <summary>
		/// Last position sent to World.SetWallCutawayFocusPos. It is updated only when the active
		/// actor has moved far enough from it.
		/// </summary>
		private Vector3 mLastCutawayFocusPos = Vector3.Zero;

		/// <summary>
		/// Handle of the Camera task added in StartUp. ShutDown uses it to destroy the task.
		/// </summary>
		private static ObjectGuid mCameraUpdateGuid;

		/// <summary>
		/// Listener for sim selection events, registered in StartUp and removed in ShutDown.
		/// </summary>
		private static EventListener mSimSelectedListener;

		#endregion

		#region Smart Camera Follow Controlled Arguments

		/// <summary>
		/// Set by FollowSim(actor, true). While it is true, further FollowSim calls are ignored. It
		/// is cleared when the followed sim's route ends or when ResetCameraFollowCallbacks drops
		/// that sim.
		/// </summary>
		private static bool sbSmartFollowEnabled = false;

		#endregion

		#region Active Lot Override

		/// <summary>
		/// When non-null, Simulate assigns this lot as LotManager.ActiveLot on every pass and skips
		/// all other lot evaluation and the cutaway update.
		/// </summary>
		private static Lot sActiveLotOverride;

		#endregion

		#region OnLotFocusChanged EventHandler

		/// <summary>
		/// Raised by GetClosestVisibleLot whenever the focused greeted lot changes, including a
		/// change back to the world lot.
		/// </summary>
		public static event VoidEventHandler LotFocusChanged;

		#endregion

		#region Map View and Active Lot

		/// <summary>
		/// Controls whether in Map View, the close lot can be the active lot or not.
		/// </summary>
		private static bool sbMapViewActive = false;

		#endregion

		#region MetaData for setting focus and display level

		/// <summary>
		/// The Lerp params type for the camera movement to specified target position.
		/// </summary>
		public class LerpParams
		{
			/// <summary>
			/// Time in seconds the camera movement should take.
			/// </summary>
			[TunableComment("Time in seconds the camera movement should take.")]
			public float                    Time;

			/// <summary>
			/// Distance in meters from the target point the camera should float.
			/// </summary>
			[TunableComment("Distance in meters from the target point the camera should float.")]
			public float                    Zoom;

			/// <summary>
			/// Angle from the horizon the camera should point down from.  Negative values are
			/// the camera above the horizon, looking down.
			/// </summary>
			[TunableComment(
				 "Angle from the horizon the camera should point down from.  Negative values are the camera above the horizon, looking down."
				 )]
			public float                    Pitch;

			/// <summary>
			/// Angle about the target the camera should point from. Positive values are clockwise
			/// around the target (to the right-hand side) from the target's point of view.
			/// Valid range: [-90, 90]
			/// </summary>
			[TunableComment(
				 "Angle about the target the camera should point from. Positive values are clockwise around the target (to the right-hand side) from the target\'s point of view.  Valid range: [-90, 90]"
				 )]
			public float                    Yaw;

			/// <summary>
			/// Determines whether the camera should swing down to look at the ground if currently in
			/// look at sky mode.  Valid range: [0, 360)
			/// </summary>
			[TunableComment(
				 "Determines whether the camera should swing down to look at the ground if currently in look at sky mode.  Valid range: [0, 360)"
				 )]
			public bool                     Swing;

			/// <summary>
			/// Fields are stored as given. The shorter constructors fill unspecified angles and
			/// zoom with -100, which this class treats as "leave unchanged". FocusOnGivenPosition
			/// sets Zoom to -100 to keep the current zoom, and YawFromForwardVectorAndOffset skips
			/// an offset of -100.
			/// </summary>
			public LerpParams(float time, float zoom, float pitch, float yaw, bool swing)
			{
				Time  = time;
				Zoom  = zoom;
				Pitch = pitch;
				Yaw   = yaw;
				Swing = swing;
			}

			/// <summary>
			/// Leaves yaw at -100 and turns swing on.
			/// </summary>
			public LerpParams(float time, float zoom, float pitch) : this(time, zoom, pitch, true)
			{
			}

			/// <summary>
			/// Only yaw is left at -100.
			/// </summary>
			public LerpParams(float time, float zoom, float pitch, bool swing) : this(time, zoom, pitch, -100.0f, swing)
			{
			}

			/// <summary>
			/// Only the duration is set. Zoom, pitch and yaw all stay at -100 and swing is on.
			/// </summary>
			public LerpParams(float time) : this(time, -100.0f, -100.0f, -100.0f, true)
			{
			}
		}
		/// <summary>
		/// Snapshot of one sim's current lot, whether it is indoors, and whether it is off level
		/// zero. GetClosestVisibleLot builds it to decide which community and apartment lots count
		/// as visitable.
		/// </summary>
		private class SimLotInfo
		{
			public Lot                      mLot;
			public bool                     mIsInside;
			public bool        mNotLevelZero;

		}
		#endregion

		#region CameraFollow
		/// <summary>
		/// Tracks at most one followed sim and the two callbacks bound to it. It is marked not
		/// persistable, so it is rebuilt by PreWorldStartUp rather than loaded from a save.
		/// </summary>
		[Persistable(false)]
		public class CameraFollow
		{
			#region Tethered SIM

			/// <summary>
			/// The sim currently tracked, or null. Every notification method compares the incoming
			/// sim to this before acting.
			/// </summary>
			private Sim mActorBeingFollowed = null;

			#endregion

			#region OnLevelChanged Delegate

			private delegate void OnLevelChanged(Sim actor);

			/// <summary>
			/// Backing delegate for OnLevelChangedEvent. RequestLevelChangeDelegate invokes it.
			/// </summary>
			private OnLevelChanged mOnLevelChangedDelegate;

			/// <summary>
			/// Checks to see if the specified sim is the sim being followed.
			/// </summary>
			/// <param name="actor">The specified sim</param>
			/// <returns>True if the specified sim is the sim being followed.</returns>
			public bool IsSimBeingFollowed(Sim actor)
			{
				// The null check rejects a null actor when no sim is followed, which plain
				// reference equality would accept.
				return mActorBeingFollowed != null && mActorBeingFollowed == actor;
			}

			private event OnLevelChanged OnLevelChangedEvent
			{
				add => mOnLevelChangedDelegate += value;
				remove => mOnLevelChangedDelegate -= value;
			}

			/// <summary>
			/// A notification that the specified sim has changed their level.  The first thing to do in this
			/// function should be to see if this is the sim being followed (<see cref="IsSimBeingFollowed"/>).
			/// This is a public function used outside of this nested class definition so the callback is decoupled
			/// properly.
			/// </summary>
			/// <param name="actor">The specified sim</param>
			public void OnSimChangedLevel(Sim actor)
			{
				// Reacts only when the sim is the one being followed, by letting LotManager choose
				// the display level that shows that sim.
				if (actor == mActorBeingFollowed)
				{
					LotManager.SetBestDisplayLevelForSim(actor);
				}
			}

			#endregion

			#region OnRouteEnded Delegate

			private delegate void OnRouteEnded(Sim actor);

			/// <summary>
			/// Backing delegate for OnRouteEndedEvent. RequestRouteEndedDelegate invokes it.
			/// </summary>
			private OnRouteEnded mOnRouteEndedDelegate;

			private event OnRouteEnded OnRouteEndedEvent
			{
				add => mOnRouteEndedDelegate += value;
				remove => mOnRouteEndedDelegate -= value;
			}

			/// <summary>
			/// Ends smart follow once the followed sim stops routing. The flag is cleared before
			/// DisableObjectFollow, so a later FollowSim call is accepted again.
			/// </summary>
			private void OnSimsRouteEnd(Sim actor)
			{
				if (sbSmartFollowEnabled && actor == mActorBeingFollowed)
				{
					sbSmartFollowEnabled = false;
					CameraController.DisableObjectFollow();
				}
			}

			#endregion

			#region Tethered Camera to SIMs Callbacks

			/// <summary>
			/// This function sets the OnRouting callback and the OnLevelChanged callback if the specified 
			/// sim is the sim being followed. This is a public function used outside of this nested class
			/// defintion so the callback is decoupled properly.
			/// </summary>
			/// <param name="actor">The specified sim.</param>
			public void SetCameraFollowCallbacks(Sim actor)
			{
				// Any current follow is dropped first. ResetCameraFollowCallbacks clears
				// sbSmartFollowEnabled, so its value is saved and restored around the call. After
				// the reset the field is null, so the branch below always subscribes the new sim.
				if (mActorBeingFollowed != null)
				{
					bool smartFollowEnabled = sbSmartFollowEnabled;
					ResetCameraFollowCallbacks(mActorBeingFollowed);
					sbSmartFollowEnabled = smartFollowEnabled;
				}

				if (mActorBeingFollowed == null)
				{
					mActorBeingFollowed =  actor;

					OnLevelChangedEvent += OnSimChangedLevel;

					// The route-end handler is attached only when smart follow is on at this
					// moment. Enabling it later does not add the handler.
					if (sbSmartFollowEnabled)
					{
						OnRouteEndedEvent += OnSimsRouteEnd;
					}
				}
			}

			/// <summary>
			/// This function resets the OnRouting callback and the OnLevelChanged callback if the specified 
			/// actor is the sim being followed.  This is a public function used outside of this nested class
			/// definition so the callbacks are decoupled properly.
			/// </summary>
			/// <param name="actor">The specified sim.</param>
			public void ResetCameraFollowCallbacks(Sim actor)
			{
				// Does nothing for a sim that is not being followed. Removing both handlers is
				// harmless even if the route handler was never added, because delegate removal of
				// an absent handler leaves the delegate unchanged.
				if (mActorBeingFollowed == actor)
				{
					mActorBeingFollowed = null;

					OnLevelChangedEvent -= OnSimChangedLevel;

					OnRouteEndedEvent -= OnSimsRouteEnd;

					sbSmartFollowEnabled = false;
				}
			}

			#endregion

			/// <summary>
			/// Used to notify the subscribers to the mOnLevelChangedDelegate delegate.  This is public
			/// to decouple things properly from other modules access to our camera internals.
			/// </summary>
			/// <param name="actor">The sim passed to the delegate subscribers.</param>
			public void RequestLevelChangeDelegate(Sim actor)
			{
				// Forwards only for the followed sim and only when a handler is attached, which
				// SetCameraFollowCallbacks provides.
				if (actor == mActorBeingFollowed && mOnLevelChangedDelegate != null)
				{
					mOnLevelChangedDelegate(actor);
				}
			}

			/// <summary>
			/// Used to notify the subscribers to the mOnRouteEndedDelegate delegate.  This is public
			/// to decouple things properly from other modules access to our camera internals.
			/// </summary>
			/// <param name="actor">The sim passed to the delegate subscribers.</param>
			public void RequestRouteEndedDelegate(Sim actor)
			{
				// Fires the route-ended handler only when smart follow attached it for the
				// followed sim.
				if (actor == mActorBeingFollowed && mOnRouteEndedDelegate != null)
				{
					mOnRouteEndedDelegate(actor);
				}
			}
		}

		/// <summary>
		/// Follow the camera behind either the active actor or the actor that is being followed by the camera.
		/// This object controls the getting of the correct actor that the camera should follow and handles
		/// some callback scene graph events.
		/// </summary>
		public static CameraFollow sCameraFollow = null;
		#endregion

		#region Get Hit from Map View

		#region IGetHitFromMapViewData
		/// <summary>
		/// Receives the hit chosen in map view. GetHitFromMapView installs an instance on the
		/// camera model and polls IsValid until OnHitFromMapView sets it.
		/// </summary>
		private class GetHitFromMapViewData : IGetHitFromMapViewData
		{
			public GameObjectHit Hit;
			public bool IsValid;

			public void OnHitFromMapView(GameObjectHit hit)
			{
				Hit     = hit;
				IsValid = true;
			}
		}
		#endregion

		/// <summary>
		/// Lot that the camera target last sat over among the selected household's candidate lots,
		/// or the world lot when it is over none. It is written only by GetClosestVisibleLot.
		/// </summary>
		private static Lot sCurrentFocusedGreetedLot = null;

		public static Lot CurrentFocusedGreetedLot
		{
			get { return sCurrentFocusedGreetedLot; }
		}

		/// <summary>
		/// This is the enum for which camera quadrant the current camera is in (relative 
		/// to the last selected lot).
		/// </summary>
		private enum NineQuadrants : uint
		{
			/// <summary>
			/// Bits 0 to 2 give the row and bits 3 to 5 the column. ComputeQuadrantForLot sets
			/// exactly one row bit and one column bit, so its result is one of the nine
			/// combinations below, or Zero when the lot or its corners are null.
			/// </summary>
			Zero   = 0,

			Top    = 1,
			Middle = 1 << 1,
			Bottom = 1 << 2,

			Left   = 1 << 3,
			Center = 1 << 4,
			Right  = 1 << 5,

			TopLeft      = Top    | Left,
			TopCenter    = Top    | Center,
			TopRight     = Top    | Right,
			MiddleLeft   = Middle | Left,
			MiddleCenter = Middle | Center,
			MiddleRight  = Middle | Right,
			BottomLeft   = Bottom | Left,
			BottomCenter = Bottom | Center,
			BottomRight  = Bottom | Right
		}
		#endregion

		#region Build/Buy Controller Members
		/// <summary>
		/// Duration used for the fast lerp which the camera uses when entering Build/Buy to focus on the new visible
		/// lot (which overlaps the existing visible lot(s)).
		/// </summary>
		public static float LerpDurationWhenBuildBuySwitchesVisibleLot
		{
			// Build/buy code reads this tunable through the property.
			get { return kMainLerpDurationForBuildBuyLotVisibility; }
		}
		#endregion

		#region View Zooms
		public static float SimViewZoom
		{
			get { return kSimViewZoom; }
		}

		public static float LotViewZoom
		{
			get { return kLotViewZoom; }
		}

		public static float HouseViewZoom
		{
			get { return kHouseViewZoom; }
		}
		#endregion


		#region Start, Stop, and Save

		/// <summary>
		/// Just before the world is loaded (this is the first of the two Camera initializations).
		/// </summary>
		public static void PreWorldStartUp()
		{
			// Must run before StartUp and before any follow callbacks are set, since other code
			// reaches CameraFollow through this field.
			sCameraFollow = new CameraFollow();
		}

		/// <summary>
		/// Just before the world is destroyed (this is the first of the two Camera destructions).
		/// </summary>
		public static void PreWorldShutDown()
		{
			sCameraFollow = null;
		}

		/// <summary>
        /// Just after the world is loaded (this is the second of the two Camera initializations).
        /// </summary>
        public static void StartUp()
        {
            // The task created here runs Simulate every tick until ShutDown destroys it through
            // the stored guid.
            mCameraUpdateGuid = Simulator.AddObject(new Camera());

			// At startup, roofs are raised on every non-community lot.
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot != null && !lot.IsCommunityLot)
				{
					lot.RoofUp();
				}
			}

			// Each subscription here has a matching removal in ShutDown. Adding one here without
			// removing it there would leave a handler attached after shutdown.
			LoadSaveManager.ObjectGroupSaving += OnObjectGroupSaving;
            CameraController.OnCameraFollowEnabledCallback += OnCameraFollowEnabledEvent;
            CameraController.OnCameraFlyThroughFinishedCallback += OnCameraFlyThroughFinishedEvent;
            CameraController.OnCameraMapViewEnabledCallback += OnCameraMapViewEnabledEvent;

            mSimSelectedListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, OnSelectedSimChanged);
        }

		/// <summary>
        /// Just before the world is destroyed (this is the second of the two Camera destructions).
        /// </summary>
        public static void ShutDown()
        {
            // The task is destroyed first, so Simulate stops before the handlers it relies on are
            // removed.
            Simulator.DestroyObject(mCameraUpdateGuid);

			EventTracker.RemoveListener(mSimSelectedListener);

			LoadSaveManager.ObjectGroupSaving -= OnObjectGroupSaving;
            CameraController.OnCameraFollowEnabledCallback -= OnCameraFollowEnabledEvent;
            CameraController.OnCameraFlyThroughFinishedCallback -= OnCameraFlyThroughFinishedEvent;
            CameraController.OnCameraMapViewEnabledCallback -= OnCameraMapViewEnabledEvent;
		}

        // A task used to evaluate finding the active lot.
        public Camera()
        {
        }

        // This task re-evaluates the active lot and the focus lot from the camera's position and target.
        public override void Simulate()
        {
            // The loop never exits on its own. It ends when the task is reset or destroyed, and
            // the ResetException catch absorbs that.
            try
            {
                while (true)
                {
					// Camera zoom stats are recorded on every pass while a telemetry session
					// exists.
					if (TelemetryStats.Session != null) 
					{
						TelemetryStats.Session.GatherCameraStats(CameraController.GetZoom());
					}

					// In build/buy or edit-in-game mode the loop only yields, so the lots those
					// modes set are not overwritten.
					if (LotManager.sIsBuildBuyModeOn || Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
					{
						Simulator.Sleep(0U);
						continue;
					}

					// The override short-circuits everything below, including the wall cutaway
					// update.
					if (sActiveLotOverride != null)
					{
						LotManager.ActiveLot = sActiveLotOverride;

						Simulator.Sleep(0U);
						continue;
					}

					// The LOD interest position is used as the target here, not
					// CameraController.GetTarget.
					Vector3 cameraTargetAsVector3 = CameraController.GetLODInterestPosition();
					Vector3 cameraPosAsVector3 = CameraController.GetPosition();

					Sim activeActor = Sim.ActiveActor;

					ObjectGuid actorId = activeActor != null ? activeActor.ObjectId : ObjectGuid.InvalidObjectGuid;

					long ticks = SimClock.CurrentTicks;
					// Elapsed ticks are compared to the evaluation period. With a still camera and
					// an unchanged actor, a re-evaluation happens only once more than 60 ticks
					// have passed.
					long elapsedTicks = ticks - mLastEvaluationTime;

					if (mPreviousPosition != cameraPosAsVector3 ||
						mPreviousTarget != cameraTargetAsVector3 ||
						mPreviousActiveActorId != actorId ||
						elapsedTicks > kActiveLotEvaluationPeriod)
					{
						// The snapshot is stored before evaluating, so the next pass skips the
						// work unless something changes again.
						mPreviousPosition = cameraPosAsVector3;
						mPreviousTarget = cameraTargetAsVector3;
						mPreviousActiveActorId = actorId;
						mLastEvaluationTime = ticks;

						// Terrain height is sampled under the target, not under the camera. For
						// example, a camera at y 250 over terrain at 40 is 210 above it, which
						// meets the default threshold of 200 and clears both lots.
						float terrainHeight = World.GetTerrainHeight(cameraTargetAsVector3.x,
						  cameraTargetAsVector3.z);

						if (!sbMapViewActive &&
							cameraPosAsVector3.y - terrainHeight >= kMainHeightAtWhichVisibilityUpdatesStop)
						{
							LotManager.ActiveLot = null;
							LotManager.FocusLot = null;
						}
						else
						{
							Lot homeLot = activeActor != null ? activeActor.LotHome : null;
							// The target is passed by ref, but GetClosestVisibleLot hands copies
							// further down, so the houseboat position conversion does not reach
							// the GetLotAtPoint call below.
							Lot closestLot = GetClosestVisibleLot(homeLot, ref cameraTargetAsVector3);
							Lot focusLot = LotManager.GetLotAtPoint(cameraTargetAsVector3);

							// Houseboat and diving lots may replace both results before they are
							// assigned.
							FilterActiveAndFocusLots(cameraPosAsVector3, ref closestLot, ref focusLot);

							// ActiveLot may be set to null. FocusLot keeps its old value when the
							// target is off every lot or over the world lot.
							LotManager.ActiveLot = closestLot;
							if (focusLot != null && !focusLot.IsWorldLot)
							{
								LotManager.FocusLot = focusLot;
							}
						}
					}

					// Wall cutaway follows the active actor and is independent of whether the lots
					// were re-evaluated.
					if (activeActor != null)
					{
						Vector3 currentActorPos = activeActor.Position;
						Vector3 cutawayVec = currentActorPos - mLastCutawayFocusPos;

						// The squared-length check avoids a square root. The cutaway moves once
						// the actor is more than about 1.41 m, the square root of 2, from the last
						// focus point.
						if (cutawayVec.LengthSqr() > 2.0f)
						{
							mLastCutawayFocusPos = currentActorPos;

							World.SetWallCutawayFocusPos(mLastCutawayFocusPos);
						}
					}

					// Yields for one tick before the next pass.
					Simulator.Sleep(0U);
				}
            }
            catch (ResetException)
            {
            }
        }

		/// <summary>
		/// Adjusts the results only when the closest lot is a houseboat lot. If that houseboat's
		/// current lot is a diving lot and the camera is below sea level, the diving lot becomes
		/// the active lot. A non-null focus lot is then replaced by that same lot.
		/// </summary>
		private static void FilterActiveAndFocusLots(Vector3 cameraPosition, ref Lot closestLot, ref Lot focusLot)
		{
			if (closestLot != null)
			{
				if (closestLot.IsHouseboatLot())
				{
					Houseboat houseboat = closestLot.GetHouseboat();
					if (houseboat != null)
					{
						Lot lotCurrent = houseboat.LotCurrent;
						if (lotCurrent.IsDivingLot && cameraPosition.y < World.GetSeaLevel())
						{
							closestLot = lotCurrent;
						}
					}

					if (focusLot != null)
					{
						focusLot = closestLot;
					}
				}
			}
		}

		/// <summary>
		/// Given the Lot of a given sim (if non-null), filter through all of the lots in an active
		/// household (if there is one), and their respective realestate lots, to find the close lot
		/// based off of the camera's target.  The priority is to return any lot the camera's target
		/// is on, but failing that, to see which of the 8 slices of the "9 boxes" the camera's target
		/// lies.  Given that slice, the closest lot is decided by figuring out which lot is closest
		/// to the edge of the 1/9 box on which the camera's target lies.
		/// </summary>
		/// <param name="homeLot">The Lot of a given sim (could be null).</param>
		/// <param name="cameraTargetAsVec3">3-D version of the location of the camera's target.</param>
		/// <returns></returns>
		/// <remarks>
		/// <para>closestLot and homeLot can be null.</para>
		/// <para>Return Type: Lot A Lot which is either homeLot, or lot from household's GreetedLot or from
		/// household's realestate's private lots.</para>
		/// </remarks>
		private Lot GetClosestVisibleLot(Lot homeLot, ref Vector3 cameraTargetAsVec3)
		{
			// Stays null when there is no selected household or no candidate lot, which clears
			// ActiveLot in Simulate.
			Lot closestLot = null;
			// The focused greeted lot falls back to the world lot unless the target is inside one
			// of the candidates.
			Lot greetedLot = LotManager.GetWorldLot();

			IActor actor = PlumbBob.SelectedActor;

			Household household = actor != null ? actor.Household : null;

			// Candidate lots are gathered first: greeted lots, real-estate move-to lots, the
			// peeped lot, the home lot, and lots chosen by the AllLots rules below. Only homeLot
			// is checked for duplicates, and a repeated lot simply gives the same result when
			// evaluated again.
			if (household != null)
			{
				List<Lot> greetedLotsSimCanVisit = new List<Lot>();
				greetedLotsSimCanVisit.AddRange(household.GreetedLots);

				if (household.RealEstateManager != null)
				{
					greetedLotsSimCanVisit.AddRange(household.RealEstateManager.GetPrivateLotMoveToLots());
				}

				// Household is non-null only when actor is non-null, so actor is safe to
				// dereference here.
				Sims3.Gameplay.Abstracts.Windows.LookInWindow lookInWindow =
					actor.CurrentInteraction as Sims3.Gameplay.Abstracts.Windows.LookInWindow;
				if (lookInWindow != null && lookInWindow.IsPeeping)
				{
					IGameObject currentLot = actor;

					greetedLotsSimCanVisit.Add(currentLot.LotCurrent);
				}

				if (homeLot != null && !greetedLotsSimCanVisit.Contains(homeLot))
				{
					greetedLotsSimCanVisit.Add(homeLot);
				}

				// The hour of day decides whether a community venue counts as open.
				float currentHourOfDay = SimClock.HoursPassedOfDay;

				List<SimLotInfo> simLots = new List<SimLotInfo>();
				// Where each household member is, recorded once so the lot loop below does not
				// query every sim for every lot.
				foreach (Sim sim in household.AllActors)
				{
					SimLotInfo simLotInfo = new SimLotInfo();

					simLotInfo.mLot           = sim.LotCurrent;
					simLotInfo.mIsInside      = !sim.IsOutside;
					simLotInfo.mNotLevelZero  = sim.Level != 0;

					simLots.Add(simLotInfo);
				}

				// A hosted sim from Passport is also counted, so lots it occupies can become
				// candidates.
				Sim hostedSim = Passport.Passport.Instance.GetHostedSim();

				if (hostedSim != null)
				{
					SimLotInfo simLotInfo = new SimLotInfo();

					simLotInfo.mLot          = hostedSim.LotCurrent;
					simLotInfo.mIsInside     = !hostedSim.IsOutside;
					simLotInfo.mNotLevelZero = hostedSim.Level != 0;

					simLots.Add(simLotInfo);
				}

				foreach (Lot lot in LotManager.AllLots)
				{
					if (lot.IsCommunityLot)
					{
						// Open venues and hospitals without buildable shells are always
						// candidates. Those with shells qualify only when a tracked sim on them is
						// indoors or off level zero, or when the lot is already the active lot.
						if (lot.IsOpenVenue(currentHourOfDay) || 
							lot.CommercialLotSubType == CommercialLotSubType.kEP10_HospitalLot)
						{
							if (lot.BuildableShells.Length == 0)
							{
								// This is a venue which allows public access at this hour.
								greetedLotsSimCanVisit.Add(lot);
							}
							else
							{
								foreach (SimLotInfo simLotInfo in simLots)
								{
									if (simLotInfo.mLot == lot)
									{
										if (simLotInfo.mIsInside || simLotInfo.mNotLevelZero ||
											LotManager.ActiveLot == lot)
										{
											// A sim is inside multi-storied community lot.
											greetedLotsSimCanVisit.Add(lot);

											// Move on to the next community lot.
											break;
										}
									}
								}
							}
						}
						else
						{
							// A closed community lot qualifies only if a tracked sim is indoors on
							// it.
							foreach (SimLotInfo simLotInfo in simLots)
							{
								if (simLotInfo.mLot == lot && simLotInfo.mIsInside)
								{
									// A sim is inside this community lot.
									greetedLotsSimCanVisit.Add(lot);

									// Move on to the next community lot.
									break;
								}
							}
						}
					}
					else
					{
						// Lots with virtual residential slots use the same inside, upper-level or
						// already-active test. Other residential lots qualify only when owned.
						if (lot.HasVirtualResidentialSlots)
						{
							foreach (SimLotInfo simLotInfo in simLots)
							{
								if (simLotInfo.mLot == lot)
								{
									if (simLotInfo.mIsInside || simLotInfo.mNotLevelZero || LotManager.ActiveLot == lot)
									{
										// A sim is inside multi-storied apartment lot.
										greetedLotsSimCanVisit.Add(lot);

										// Move on to the next lot.
										break;
									}
								}
							}
						}
						else if (lot.IsOwned)
						{
							// Owned residential lot.
							greetedLotsSimCanVisit.Add(lot);
						}
					}
				}

				// Holds the best squared distance found so far. Zero means the target is inside a
				// candidate lot.
				float closestLotPointOffset = float.MaxValue;

				foreach (Lot lot in greetedLotsSimCanVisit)
				{
					if (lot == null)
					{
						continue;
					}

					float distanceFromLot = float.MaxValue;
					NineQuadrants quadrant =
						ComputeQuadrantAndDistanceFromLot(lot, cameraTargetAsVec3, out distanceFromLot);

					// When the target lies inside several candidates, the first one wins unless a
					// later one is a houseboat lot, which replaces it even at offset zero. Only
					// these inside hits update greetedLot.
					if (quadrant == NineQuadrants.MiddleCenter)
					{
						if (closestLotPointOffset > 0.0f || lot.IsHouseboatLot())
						{
							// The camera target is over one of the greeted lots.
							closestLotPointOffset = 0.0f;

							closestLot = lot;
							greetedLot = lot;
						}
					}
					else if (distanceFromLot < closestLotPointOffset)
					{
						// Camera target is not exactly over one of the greeted lots but still closest.
						closestLotPointOffset = distanceFromLot;

						// Distances are squared and must be strictly smaller to win, so once an
						// inside hit sets the offset to zero, no outside lot can replace it.
						closestLot = lot;
					}
				}
			}

			// Notify listeners that the focused greeted lot has changed.
			if (greetedLot != sCurrentFocusedGreetedLot)
			{
				// The field is updated before handlers run, so they see the new value through
				// CurrentFocusedGreetedLot.
				sCurrentFocusedGreetedLot = greetedLot;

				if (LotFocusChanged != null)
				{
					LotFocusChanged();
				}
			}

			return closestLot;
		}

		/// <summary>
		/// Converts the world representation of the Vector3 representation of the camera's
		/// target to lot representaion.  Once the Vector3 is converted, the method figures
		/// out which of the 8 slices of the bounding box (i.e. the 9-box method) the point
		/// lies on and computes the closest distance of the point from the lot.
		/// </summary>
		/// <param name="lot">A given lot for which we need distance.</param>
		/// <param name="cameraTargetAsVec3">Vector3 representation of the camera's target.</param>
		/// <param name="distanceFromLot">Closest distance of the point from the lot.</param>
		/// <returns>The 9-box from which the closest distance is figured out.</returns>
		private static NineQuadrants ComputeQuadrantAndDistanceFromLot(Lot lot, Vector3 cameraTargetAsVec3, out float distanceFromLot)
		{
			// This method's copy of the target is passed by ref to ComputeQuadrantForLot, which
			// may replace it with the houseboat world position. The corner distances below then
			// use that converted point.
			Vector3 transformedOriginVector3;
			Vector3 transformedExtentVector3;
			Vector3 transformedCameraTarget;

			NineQuadrants quadrant = ComputeQuadrantForLot(lot, ref cameraTargetAsVec3, out transformedOriginVector3,
				out transformedExtentVector3, out transformedCameraTarget);

			// Axis gaps from the target to the lot's origin and extent, measured in lot space. The
			// side boxes use them directly.
			float deltaXOriginTarget = Math.Abs(transformedOriginVector3.x - transformedCameraTarget.x);
			float deltaZOriginTarget = Math.Abs(transformedOriginVector3.z - transformedCameraTarget.z);
			float deltaXExtentTarget = Math.Abs(transformedExtentVector3.x - transformedCameraTarget.x);
			float deltaZExtentTarget = Math.Abs(transformedExtentVector3.z - transformedCameraTarget.z);

			// Inside the lot the distance is zero without any further work.
			distanceFromLot = 0;

			if (quadrant != NineQuadrants.MiddleCenter)
			{
				distanceFromLot = ComputeCameraTargetsDistanceFromLot(lot.Corners, quadrant, cameraTargetAsVec3,
					deltaXOriginTarget, deltaZOriginTarget, deltaXExtentTarget, deltaZExtentTarget);
			}

			return quadrant;
		}

		/// <summary>
		/// Transforms the lot's origin, extent and the camera's target into lot space and works out
		/// which of the nine boxes around the lot the camera's target lies in.
		/// </summary>
		private static NineQuadrants ComputeQuadrantForLot(Lot lot, ref Vector3 cameraTargetAsVec3,
			out Vector3 transformedOriginVector3, out Vector3 transformedExtentVector3, out Vector3 transformedCameraTarget)
		{
			// Zero is returned, with all three outputs Invalid, when there is no lot or no
			// corners.
			NineQuadrants quadrant = NineQuadrants.Zero;
			Corners lotCorners = lot != null ? lot.Corners : null;

			if (lot == null || lotCorners == null)
			{
				transformedOriginVector3 = Vector3.Invalid;
				transformedExtentVector3 = Vector3.Invalid;
				transformedCameraTarget = Vector3.Invalid;
				return quadrant;
			}

			// Houseboat lots get a 10 m margin on every side unless the houseboat's current lot is
			// a diving lot. For example, with a lot spanning x 0 to 20 in lot space and a target
			// at x 25, a normal lot gives Right, while a houseboat lot gives Center.
			float tolerance = 0.0f;
			Vector3 houseboatWorldPosition;

			// When the conversion succeeds, the caller's target is overwritten through the ref
			// parameter.
			if (lot.IsHouseboatLot() &&
				World.GetHouseboatDisplayToWorldPosition(lot.LotId, cameraTargetAsVec3, out houseboatWorldPosition))
			{
				cameraTargetAsVec3 = houseboatWorldPosition;
				tolerance = 10.0f;

				Houseboat houseboat = lot.GetHouseboat();
				if (houseboat != null && houseboat.LotCurrent.IsDivingLot)
				{
					tolerance = 0.0f;
				}
			}

			// All three points are projected with y set to zero, so only x and z decide the box.
			Matrix44 worldToLot = lot.WorldToLotTransform;

			Vector3 corner = lotCorners[Corner.Origin];
			transformedOriginVector3 = worldToLot * new Vector3(corner.x, 0.0f, corner.z);

			corner = lotCorners[Corner.Extent];
			transformedExtentVector3 = worldToLot * new Vector3(corner.x, 0.0f, corner.z);

			transformedCameraTarget = worldToLot * new Vector3(cameraTargetAsVec3.x, 0.0f, cameraTargetAsVec3.z);

			// Origin is treated as the low corner and extent as the high corner on both axes. A
			// target within the margin of either edge counts as Center.
			if (transformedCameraTarget.x < transformedOriginVector3.x - tolerance)
			{
				quadrant |= NineQuadrants.Left;
			}
			else if (transformedCameraTarget.x > transformedExtentVector3.x + tolerance)
			{
				quadrant |= NineQuadrants.Right;
			}
			else
			{
				quadrant |= NineQuadrants.Center;
			}

			// A z beyond the extent gives Top, and a z below the origin gives Bottom.
			if (transformedCameraTarget.z > transformedExtentVector3.z + tolerance)
			{
				quadrant |= NineQuadrants.Top;
			}
			else if (transformedCameraTarget.z < transformedOriginVector3.z - tolerance)
			{
				quadrant |= NineQuadrants.Bottom;
			}
			else
			{
				quadrant |= NineQuadrants.Middle;
			}

			return quadrant;
		}

		/// <summary>
		/// Computes the squared distance of the camera's target from the lot, given the box it lies in.
		/// </summary>
		private static float ComputeCameraTargetsDistanceFromLot(Corners lotCorners, NineQuadrants quadrant,
			Vector3 cameraTargetAsVec3, float deltaXOriginTarget, float deltaZOriginTarget,
			float deltaXExtentTarget, float deltaZExtentTarget)
		{
			// Side boxes use the squared lot-space gap to the nearest edge. Corner boxes use the
			// squared x/z distance to the matching world-space corner. For example, a target 3 m
			// left of the origin in MiddleLeft gives 9.
			float distance = float.MaxValue;
			Vector2 cameraTargetAsVec2 = new Vector2(cameraTargetAsVec3.x, cameraTargetAsVec3.z);

			switch (quadrant)
			{
				// TopLeft pairs with the YAxis corner, TopRight with Extent, BottomLeft with
				// Origin and BottomRight with XAxis.
				case NineQuadrants.TopLeft:
					distance = ComputeDistanceSquare(cameraTargetAsVec2, lotCorners[Corner.YAxis]);
					break;
				case NineQuadrants.TopCenter:
					distance = deltaZExtentTarget * deltaZExtentTarget;
					break;
				case NineQuadrants.TopRight:
					distance = ComputeDistanceSquare(cameraTargetAsVec2, lotCorners[Corner.Extent]);
					break;
				case NineQuadrants.MiddleLeft:
					distance = deltaXOriginTarget * deltaXOriginTarget;
					break;
				case NineQuadrants.MiddleCenter:
					distance = 0.0f;
					break;
				case NineQuadrants.MiddleRight:
					distance = deltaXExtentTarget * deltaXExtentTarget;
					break;
				case NineQuadrants.BottomLeft:
					distance = ComputeDistanceSquare(cameraTargetAsVec2, lotCorners[Corner.Origin]);
					break;
				case NineQuadrants.BottomCenter:
					distance = deltaZOriginTarget * deltaZOriginTarget;
					break;
				case NineQuadrants.BottomRight:
					distance = ComputeDistanceSquare(cameraTargetAsVec2, lotCorners[Corner.XAxis]);
					break;
				// Any value outside the nine named boxes returns zero.
				default:
					distance = 0.0f;
					break;
			}

			return distance;
		}
		#endregion

		/// <summary>
		/// Pushes all four camera tunings into the controller. RestorePersistedState calls this
		/// before it looks at saved data.
		/// </summary>
		public static void LoadTuningValues()
		{
			LoadCameraVars(CameraType.kMainCamera);
			LoadCameraVars(CameraType.kTargetCamera);
			LoadCameraVars(CameraType.kFlyCamera);
			LoadCameraVars(CameraType.kEditInGameCamera);
		}

		#region Persisted State
		/// <summary>
		/// Camera position and target saved with the global object group.
		/// </summary>
		[Persistable]
		private class PersistedData
		{
			public Vector3 mPosition;
			public Vector3 mTarget;

		}

		/// <summary>
		/// Other groups are ignored. The data object is attached once and refreshed on each later
		/// save.
		/// </summary>
		private static void OnObjectGroupSaving(IScriptObjectGroup group)
        {
			if (group == LoadSaveManager.GetGlobalObjectGroup())
			{
				PersistedData persistedData = group.FindAttachedObject(typeof(PersistedData)) as PersistedData;
				if (persistedData == null)
				{
					persistedData = new PersistedData();
					group.AttachObject(persistedData);
				}

				persistedData.mPosition = CameraController.GetPosition();
				persistedData.mTarget = CameraController.GetTarget();
			}
        }

        //Load the state from the save game.  If save game already restored this info, this function will return true.
        public static bool RestorePersistedState()
		{
			// Tuning is loaded even when false is returned, so callers get the tuned camera either
			// way.
			LoadTuningValues();

			IScriptObjectGroup group = LoadSaveManager.GetGlobalObjectGroup();

			PersistedData persistedData = group.FindAttachedObject(typeof(PersistedData)) as PersistedData;
			if (persistedData == null)
			{
				return false;
			}

			// A campos or camtarget command-line switch overrides the saved pose. Returning false
			// leaves placement to the caller.
			if (CommandLine.FindSwitch("campos") != null || CommandLine.FindSwitch("camtarget") != null)
			{
				return false;
			}

            CameraController.SetPositionAndTarget(persistedData.mPosition, persistedData.mTarget);

			return true;
		}
		#endregion

		#region Camera Controller Map
        #region Lock and Follow
        public static void FocusOnSelectedSimLotCurrent()
        {
            IActor actor = PlumbBob.SelectedActor;
            if (actor != null && actor.LotCurrent != null)
            {
                // With zoom and pitch at -100 the controller keeps the current zoom and pitch and
                // only moves to the lot, over kDefaultLerpDuration.
                CameraController.FocusOnLot(actor.LotCurrent.LotId, -100.0f,
					-100.0f, kDefaultLerpDuration);
            }
        }

		public static void FocusOnSelectedSim()
		{
			FocusOnSim(PlumbBob.SelectedActor);
		}

		public static void FocusOnSim(Sim actor)
		{
			FocusOnSim(actor, kDefaultLerpDuration);
		}

		/// <summary>
		/// This overload passes disallowZoom as true, so the camera only moves to the sim and keeps
		/// its zoom. The marina rule below can still change the zoom.
		/// </summary>
		public static void FocusOnSim(Sim actor, float customDuration)
		{
			FocusOnSim(actor, kSimViewZoom, kSimViewPitch, customDuration, false, true);
		}

		/// <summary>
		/// Zoom and pitch are applied here, with the default duration and no waiting.
		/// </summary>
		public static void FocusOnSim(Sim actor, float customZoom, float customPitch)
		{
			FocusOnSim(actor, customZoom, customPitch, kDefaultLerpDuration, false, false);
		}

		public static void FocusOnSim(Sim actor, float customZoom, float customPitch, 
			float customDuration, bool waitForLerpToComplete = false, bool disallowZoom = false)
		{
			// A null sim, or one at an Invalid or zero position, leaves the camera untouched.
			if (actor == null)
			{
				return;
			}

			// Don't move Cam if sim position is Invalid or Zero
			if (actor.Position == Vector3.Invalid || actor.Position == Vector3.Zero)
			{
				return;
			}

			RabbitHole rabbitHole = actor.RabbitHoleCurrent;

			if (rabbitHole == null)
			{
				float zoom = customZoom;
				
                // On the lowest level of a marina lot, zoom is capped at one metre less than the
                // sim's distance from sea level, with a floor of 6, and zooming is forced on. For
                // example, with a request of 20, sea level 10 and a sim at y 12, the cap is 1,
                // which rises to 6. With the sim at y 30, the zoom becomes 19.
                if (actor != null && actor.LotCurrent != null &&
                    actor.Level < 1 && 
                    actor.LotCurrent.LotType == LotType.Commercial &&
                    actor.LotCurrent.CommercialLotSubType == CommercialLotSubType.kEP11_Marina)
                {
                    zoom = Math.Min(customZoom, 
                    Math.Abs(World.GetSeaLevel() - actor.Position.y) - 1);
                    zoom = Math.Max(zoom, 6.0f);
                    disallowZoom = false;
                }


				Lot lot = actor.LotCurrent;
				if (lot != null)
				{
					// The display level is set before the lerp so the sim's floor is shown when
					// the camera arrives.
					LotManager.SetBestDisplayLevelForSim(actor);
				}

				// The target lerp and the zoom and rotation lerp both use customDuration.
				CameraController.RequestLerpToTarget(actor.DisplayPosition, customDuration, true);

				if (!disallowZoom)
				{
					CameraController.RequestLerpToZoomAndRotation(zoom, customPitch, -100.0f,
						customDuration);
				}
			}
			else
			{
				// For a sim in a rabbit hole, the rabbit hole's own tuning and
				// kDefaultLerpDuration replace the zoom, pitch and duration given here.
				FocusOnRabbitHole(rabbitHole, disallowZoom);
			}

			if (waitForLerpToComplete)
			{
				// Converts seconds into 30-per-second ticks, and the uint cast drops any fraction.
				// A 2-second lerp sleeps about 60 ticks. The wait uses customDuration even for the
				// rabbit-hole path.
				Simulator.Sleep((uint)(customDuration / 0.033333335f));
			}
		}

		public static void FocusOnRabbitHole(RabbitHole rabbitHole)
		{
			FocusOnRabbitHole(rabbitHole, false);
		}

		public static void FocusOnRabbitHole(RabbitHole rabbitHole, bool disallowZoom)
		{
			// Nothing moves for a rabbit hole without tuning, since zoom and pitch come from that
			// tuning.
			if (rabbitHole == null || rabbitHole.RabbitHoleTuning == null)
			{
				return;
			}

			CameraController.RequestLerpToTarget(rabbitHole.DisplayPosition, kDefaultLerpDuration, true);

			if (!disallowZoom)
			{
				CameraController.RequestLerpToZoomAndRotation(rabbitHole.RabbitHoleTuning.CameraZoomOnRabbithole,
						rabbitHole.RabbitHoleTuning.CameraPitchOnRabbithole, -100.0f, kDefaultLerpDuration);
			}
		}

		public static void FocusOnGivenPosition(Vector3 targetPostition, float lerpTime)
		{
			CameraController.RequestLerpToTarget(targetPostition, lerpTime, true);
		}

		public static void FocusOnGivenPosition(Vector3 targetPostition, LerpParams p, bool allowZoomIn)
		{
			// With allowZoomIn false, a requested zoom closer than the current one becomes -100,
			// which keeps the current zoom. This writes into the caller's LerpParams object. For
			// example, at current zoom 30 a request for 10 is dropped, while at 5 it zooms out to
			// 10.
			if (!allowZoomIn)
			{
				float zoom = CameraController.GetZoom();
				if (zoom > p.Zoom)
				{
					p.Zoom = -100.0f;
				}
			}

			CameraController.RequestLerpToTarget(targetPostition, p.Time, p.Swing);
			CameraController.RequestLerpToZoomAndRotation(p.Zoom, p.Pitch, p.Yaw, p.Time);
		}

		public static void FocusOnGivenPosition(Vector3 targetPostition, Vector3 targetForward, LerpParams p)
		{
			// p.Yaw acts as an offset from the target's facing here, not as an absolute yaw.
			float yaw = YawFromForwardVectorAndOffset(targetForward, p.Yaw);

			CameraController.RequestLerpToTarget(targetPostition, p.Time, p.Swing);
			CameraController.RequestLerpToZoomAndRotation(p.Zoom, p.Pitch, yaw, p.Time);
		}

		public static void FocusOnLot(ulong lotId, float lerpTime)
		{
			// Moves to the lot over lerpTime while keeping the current zoom and pitch.
			CameraController.FocusOnLot(lotId, -100.0f, -100.0f,
				lerpTime);
		}

		public static void LockToSim(Sim actor)
		{
			// In map view the zoom-allowing overload is used so the camera comes down from map
			// height. Otherwise FocusOnSim(actor) keeps the current zoom. Object follow is then
			// enabled on the sim either way.
			if (CameraController.IsMapViewModeEnabled())
			{
				FocusOnSim(actor, kSimViewZoom, kSimViewPitch, kDefaultLerpDuration, false, false);
			}
			else
			{
				FocusOnSim(actor);
			}

			CameraController.EnableObjectFollow(actor.ObjectId.Value, Vector3.Empty);
		}

		public static void FollowSelectedSim()
		{
			FollowSim(PlumbBob.SelectedActor);
		}

		public static void FollowSim(Sim actor)
		{
			FollowSim(actor, false);
		}

		public static void FollowSim(Sim actor, bool enableSmartFollow)
		{
			// Ignored for a null sim and while smart follow is already active. The smart flag is
			// stored before follow is enabled.
			if (actor != null && !sbSmartFollowEnabled)
			{
				sbSmartFollowEnabled = enableSmartFollow;
				CameraController.EnableObjectFollow(actor.ObjectId.Value, Vector3.Zero);
			}
		}

		public static void UnlockFromSim()
		{
			CameraController.DisableObjectFollow();
		}
		#endregion

		public static void SetOnStairs(bool onStairs)
		{
			CameraController.SetOnStairs(onStairs);
		}

        /// <summary>
        /// Builds one float array per camera type and hands it to CameraController.LoadTuning with
        /// the type's numeric value. The slot order is the contract with the controller.
        /// </summary>
        public static void LoadCameraVars(CameraType type)
        {
            bool useConstantHeight;
            float[] args;

            WorldName currentWorld = GameUtils.GetCurrentWorld();

            switch (type)
            {
                case CameraType.kMainCamera:
                case CameraType.kEditInGameCamera:
                    {
                        useConstantHeight = kMainAllowLookAtSky;
                        // The initializer fills slots 0 to 48: 24 move and zoom speeds, 16 pitch
                        // and yaw speeds in radians, 3 decays, 2 velocity scales, then target
                        // height, minimum height, sky-lerp duration and field of view.
                        args = new float[] {
                            kMainKeyboardMoveDefaultSpeed,
                            kMainKeyboardMoveBoostSpeed,
                            kMainMouseMoveDefaultSpeed,
                            kMainMouseMoveBoostSpeed,
                            kMainControllerMoveDefaultSpeed,
                            kMainControllerMoveBoostSpeed,
                            kMainUIMoveDefaultSpeed,
                            kMainUIMoveBoostSpeed,
                            kMainKeyboardZoomInDefaultSpeed,
                            kMainKeyboardZoomInBoostSpeed,
                            kMainMouseZoomInDefaultSpeed,
                            kMainMouseZoomInBoostSpeed,
                            kMainControllerZoomInDefaultSpeed,
                            kMainControllerZoomInBoostSpeed,
                            kMainUIZoomInDefaultSpeed,
                            kMainUIZoomInBoostSpeed,
                            kMainKeyboardZoomOutDefaultSpeed,
                            kMainKeyboardZoomOutBoostSpeed,
                            kMainMouseZoomOutDefaultSpeed,
                            kMainMouseZoomOutBoostSpeed,
                            kMainControllerZoomOutDefaultSpeed,
                            kMainControllerZoomOutBoostSpeed,
                            kMainUIZoomOutDefaultSpeed,
                            kMainUIZoomOutBoostSpeed,
                            kMainKeyboardPitchDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainKeyboardPitchBoostSpeed * (float)(Math.PI / 180.0),
                            kMainMousePitchDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainMousePitchBoostSpeed * (float)(Math.PI / 180.0),
                            kMainControllerPitchDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainControllerPitchBoostSpeed * (float)(Math.PI / 180.0),
                            kMainUIPitchDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainUIPitchBoostSpeed * (float)(Math.PI / 180.0),
                            kMainKeyboardYawDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainKeyboardYawBoostSpeed * (float)(Math.PI / 180.0),
                            kMainMouseYawDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainMouseYawBoostSpeed * (float)(Math.PI / 180.0),
                            kMainControllerYawDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainControllerYawBoostSpeed * (float)(Math.PI / 180.0),
                            kMainUIYawDefaultSpeed * (float)(Math.PI / 180.0),
                            kMainUIYawBoostSpeed * (float)(Math.PI / 180.0),
                            kMainDecayTrans,
                            kMainDecayRot,
                            kMainDecayZoom,
                            kMainVelTransScale,
                            kMainVelZoomScale,
                            kMainTargetHeight,
                            kMainMinPosHeight,
                            kMainLerpFromSkyDuration,
                            kMainFOVDegrees,
                        };
                        // Grows the array to slots 0 to 94. Every new slot from 49 to 94 is
                        // assigned below.
                        Array.Resize(ref args, 95);

                        // Only one world's zoom ladder is written into slots 49 to 52.
                        switch (currentWorld)
                        {
                            case WorldName.ChinaWorld:
                                args[49] = kMainZoom1China;
                                args[50] = kMainZoom2China;
                                args[51] = kMainZoom3China;
                                args[52] = kMainZoom4China;
                                break;
                            case WorldName.EgyptWorld:
                                args[49] = kMainZoom1Egypt;
                                args[50] = kMainZoom2Egypt;
                                args[51] = kMainZoom3Egypt;
                                args[52] = kMainZoom4Egypt;
                                break;
                            case WorldName.FranceWorld:
                                args[49] = kMainZoom1France;
                                args[50] = kMainZoom2France;
                                args[51] = kMainZoom3France;
                                args[52] = kMainZoom4France;
                                break;
                            case WorldName.DesertIslandWorld:
                                args[49] = kMainZoom1Island;
                                args[50] = kMainZoom2Island;
                                args[51] = kMainZoom3Island;
                                args[52] = kMainZoom4Island;
                                break;
                            default:
                                args[49] = kMainZoom1;
                                args[50] = kMainZoom2;
                                args[51] = kMainZoom3;
                                args[52] = kMainZoom4;
                                break;
                        }

						args[53] = kMainPitch1;
						args[54] = kMainPitch2;
						args[55] = kMainPitch3;
						args[56] = kMainPitch4;

						args[57] = kMainMaxAngleUp1;
						args[58] = kMainMaxAngleUp2;
						args[59] = kMainMaxAngleUp3;
						args[60] = kMainMaxAngleUp4;


						args[61] = kMainMaxAngleDown1;
						args[62] = kMainMaxAngleDown2;
						args[63] = kMainMaxAngleDown3;
						args[64] = kMainMaxAngleDown4;

						args[65] = kMainMinTetherDistanceSim;
						args[66] = kMainMaxTetherDistanceSim;

						args[67] = kMainMinTetherDistanceLot;
						args[68] = kMainMaxTetherDistanceLot;

						args[69] = kMainTetherSlowDownDistanceSim;
						args[70] = kMainTetherSlowDownDistanceLot;

						args[71] = kMainHeightSpringConstant;
						args[72] = kMainHeightDampingConstant;

						args[73] = kMainHeightSpringConstantFollow;
						args[74] = kMainHeightDampingConstantFollow;

						args[75] = kMainMinZoomStopDistance;
						args[76] = kMainMaxZoomStopDistance;

						args[77] = kMainRoutableEdgeStopTime;

						args[78] = kMainLongDistanceLerpMinDistance;
						args[79] = kMainLongDistanceLerpTimeAtMinDistance;
						args[80] = kMainLongDistanceLerpTimeIncreasePerMeter;
						args[81] = kMainLongDistanceHeightAtMinDistance;
						args[82] = kMainLongDistanceLerpHeightIncreasePerMeter;
						args[83] = kMainLongDistanceLerpMaxHeight;
						args[84] = kMainLongDistanceLerpVelocityUp;
						args[85] = kMainLongDistanceLerpVelocityDown;
						args[86] = kMainLongDistanceLerpEaseInExponentUp;
						args[87] = kMainLongDistanceLerpEaseInExponentDown;
						args[88] = kMainTargetToPositionHeightRatioTerrain;
						args[89] = kMainTargetToPositionHeightRatioLot;
						args[90] = kMainHeightSpringMinClamp;

						args[91] = kMainDefaultBuildBuyZoom;
						args[92] = kMainDefaultBuildBuyPitchDegrees;
						args[93] = kDefaultLerpDuration;
						args[94] = kLotBoundaryTolerance;

						// Edit-in-game replaces the world ladder with its own, after the switch
						// above.
						if (type == CameraType.kEditInGameCamera)
						{
							args[49] = kEditInGameZoom1;
							args[50] = kEditInGameZoom2;
							args[51] = kEditInGameZoom3;
							args[52] = kEditInGameZoom4;
						}

						break;
					}

				case CameraType.kTargetCamera:
				{
					// The target camera's array has 15 slots.
					useConstantHeight = kTargetDoZoomPitching;
					args = new float[]
					{
						kTargetMoveDefaultSpeed,
						kTargetMoveBoostSpeed,
						kTargetZoomDefaultSpeed,
						kTargetZoomBoostSpeed,
						kTargetTurnDefaultSpeed * (float)(Math.PI / 180.0),
						kTargetTurnBoostSpeed * (float)(Math.PI / 180.0),
						kTargetPitchInPlaceSpeed * (float)(Math.PI / 180.0),
						kTargetMinZoom,
						kTargetMaxZoom,
						kTargetMinAltitude * (float)(Math.PI / 180.0),
						kTargetMaxAltitude * (float)(Math.PI / 180.0),
						kTargetTargetHeight,
						kTargetMinPosHeight,
						kTargetZoomRadiusAtZeroPitch,
						kTargetPitchInPlaceAngle * (float)(Math.PI / 180.0),
					};
					break;
				}

				// The fly camera's array has 8 slots.
				case CameraType.kFlyCamera:
				{
					useConstantHeight = kFlyConstantHeight;
					args = new float[]
					{
						kFlyMoveDefaultSpeed,
						kFlyMoveBoostSpeed,
						kFlyZoomDefaultSpeed,
						kFlyZoomBoostSpeed,
						kFlyTurnDefaultSpeed * (float)(Math.PI / 180.0),
						kFlyTurnBoostSpeed * (float)(Math.PI / 180.0),
						kFlyMinZoom,
						kFlyMaxZoom,
					};
					break;
				}

				default:
				{
					// Unknown camera types return here without calling LoadTuning.
					return;
				}
			}

			CameraController.LoadTuning((uint)type, args, useConstantHeight);
		}

		/// <summary>
		/// Squared distance in the x/z plane. The corner's y is dropped.
		/// </summary>
		private static float ComputeDistanceSquare(Vector2 cameraTargetAsVec2, Vector3 lotCorner)
		{
			Vector2 lotCornerAsVector2 = new Vector2(lotCorner.x, lotCorner.z);

			return (lotCornerAsVector2 - cameraTargetAsVec2).LengthSqr();
		}

		/// <summary>
		/// Tests CameraController.GetTarget rather than the LOD interest position. The houseboat
		/// margin applies. A null lot yields Zero and therefore false.
		/// </summary>
		public static bool CameraTargetWithInLot(Lot lot)
		{
			Vector3 transformedOriginVector3;
			Vector3 transformedExtentVector3;
			Vector3 transformedCameraTarget;

			Vector3 cameraTargetAsVec3 = CameraController.GetTarget();

			NineQuadrants quadrant = ComputeQuadrantForLot(lot, ref cameraTargetAsVec3, out transformedOriginVector3,
				out transformedExtentVector3, out transformedCameraTarget);

			return quadrant == NineQuadrants.MiddleCenter;
		}

		private static ListenerAction OnSelectedSimChanged(Event e)
		{
			// Edit-town state is ignored. Otherwise the camera lerps over
			// kMainLerpDurationToActiveHousehold to a sim with a home lot and household, when the
			// event's target actor belongs to a different household.
			if (!GameStates.IsEditTownState)
			{
				Sim actor = e.Actor as Sim;

				if (actor != null && actor.LotHome != null && actor.Household != null)
				{
					IActor targetObject = e.TargetObject as IActor;

					if (targetObject != null && actor.Household != targetObject.Household)
					{
						Camera.FocusOnSim(actor, kMainLerpDurationToActiveHousehold);
					}
				}
			}

			// Keep leaves the listener registered until ShutDown removes it.
			return ListenerAction.Keep;
		}

		private static float YawFromForwardVectorAndOffset(Vector3 forward, float yawOffset)
		{
			// A forward of (0,0,1) gives atan2 90 minus 90, which is 0. A forward of (1,0,0) gives
			// -90, which the loop below wraps to 270. With an offset of 30, that case becomes 300.
			float yaw = (float)(Math.Atan2(forward.z, forward.x) * (180.0 / Math.PI)) - 90.0f;

			// If yawOffset isn't reset already, add it
			if (yawOffset != -100.0f)
			{
				yaw += yawOffset;
			}

			// Make sure yaw is >= 0 degrees
			while (yaw < 0)
			{
				yaw += 360;
			}

			// Make sure yaw is < 360 degrees
			while (yaw >= 360)
			{
				yaw -= 360;
			}

			return yaw;
		}


		#region Lock On Object
		public static void LockOnObject(ObjectGuid objectId, Vector3 offset, LerpParams p, bool orientToObject)
		{
			// Without orientToObject, or when the object is not found, p.Yaw is passed unchanged,
			// so -100 keeps the current yaw.
			float yaw = p.Yaw;

			if (orientToObject)
			{
				GameObject targetObject = GameObject.GetObject(objectId);
				if (targetObject != null)
				{
					yaw = YawFromForwardVectorAndOffset(targetObject.ForwardVector, p.Yaw);
				}
			}

			CameraController.Lock(objectId, offset, p.Zoom, p.Pitch, yaw, p.Time);
		}
		#endregion

		public static void OnEnterBuildBuy(ulong lotId)
		{
			// Moves the camera to the lot with the build/buy zoom and pitch and the lot boundary
			// tolerance, then tethers it there. OnExitBuildBuy removes the tether.
			CameraController.FocusOnLotForBuildBuy(lotId, kMainDefaultBuildBuyZoom, kMainDefaultBuildBuyPitchDegrees, kDefaultLerpDuration, kLotBoundaryTolerance);
			CameraController.TetherToLot(lotId);
		}

		public static void OnExitBuildBuy()
		{
			CameraController.Untether();
		}
		#endregion

		#region Motion Control

		#region Notification
		/// <summary>
		/// Each instance remembers what to focus and the notification it belongs to. Its button
		/// handler moves the camera, records a display level in the shared static, and closes the
		/// notification.
		/// </summary>
		public class CameraNotification
		{
			/// <summary>
			/// Keys are formed as this path plus ":" plus the entry name, for example FocusOnLot.
			/// </summary>
			private const string sLocalizationKey = "Gameplay/Core/Camera/CameraNotification";

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			private Lot mLotToFocus;
			private Sim mSimToFocus;
			private Vector3 mPositionToFocus = Vector3.Invalid;
			private LerpParams mLerpParams;
			/// <summary>
			/// int.MaxValue means no level was given. FocusOnLot then works out a level itself.
			/// </summary>
			private int mLevelToDisplay = int.MaxValue;

			/// <summary>
			/// Shared by all notifications and readable through CameraNotificationLevel.
			/// int.MaxValue means no level is pending, and ResetCameraNotificationLevel restores
			/// it.
			/// </summary>
			private static int mCameraNotificationLevel = int.MaxValue;
			public static int CameraNotificationLevel
			{
				get
				{
					return mCameraNotificationLevel;
				}
			}
			public static void ResetCameraNotificationLevel()
			{
				mCameraNotificationLevel = int.MaxValue;
			}

			private CameraNotification(StyledNotification.Format notificationFormat, LerpParams lerpParams, Lot lot, int level)
			{
				mNotificationFormat = notificationFormat;
				mLerpParams = lerpParams;
				mLotToFocus = lot;
				mLevelToDisplay = level;
			}

			/// <summary>
			/// The sim form leaves mLerpParams null. FocusOnSim does not use it.
			/// </summary>
			private CameraNotification(StyledNotification.Format notificationFormat, Sim actor)
			{
				mNotificationFormat = notificationFormat;
				mSimToFocus = actor;
			}

			private CameraNotification(StyledNotification.Format notificationFormat, LerpParams lerpParams,
				Vector3 position, int level)
			{
				mNotificationFormat = notificationFormat;
				mLerpParams = lerpParams;
				mPositionToFocus = position;
				mLevelToDisplay = level;
			}

			/// <summary>
			/// For a null lot the button does nothing and the notification stays open.
			/// </summary>
			public void FocusOnLot()
			{
				if (mLotToFocus != null)
				{
					CameraController.FocusOnLot(mLotToFocus.LotId, mLerpParams.Zoom, mLerpParams.Pitch, mLerpParams.Time);
					if (mLevelToDisplay != int.MaxValue)
					{
						mCameraNotificationLevel = mLevelToDisplay;
					}
					else
					{
						Door door = mLotToFocus.FindFrontDoor();
						// The level comes from the front door when there is one with a set level,
						// and otherwise from the lot's initial display level.
						mCameraNotificationLevel = (door != null && door.Level != int.MaxValue) ? door.Level : mLotToFocus.InitialLotDisplayLevel;
					}

					CloseNotification();
				}
			}

			public void FocusOnSim()
			{
				// The sim must be on a lot and at a valid position. Otherwise the button leaves
				// the notification open.
				if (mSimToFocus != null && mSimToFocus.LotCurrent != null && mSimToFocus.Position != Vector3.Invalid)
                {
					Camera.FocusOnSim(mSimToFocus);
					mCameraNotificationLevel = mSimToFocus.Level;

					CloseNotification();
				}
			}

			public void FocusOnPosition()
			{
				if (mPositionToFocus != Vector3.Invalid)
				{
					// Zooming in is allowed here. A missing level stores int.MaxValue, which reads
					// as no pending level.
					Camera.FocusOnGivenPosition(mPositionToFocus, mLerpParams, true);
					mCameraNotificationLevel = mLevelToDisplay;

					CloseNotification();
				}
			}

			private void CloseNotification()
			{
				// The field is cleared after closing, so a second press does not close again.
				if (mNotification != null)
				{
					mNotification.CloseNow();
					mNotification = null;
				}
			}

			private StyledNotification mNotification;
			private StyledNotification.Format mNotificationFormat;

			private static StyledNotification.Format GenerateStyledNotificationFormat(ObjectGuid objectGuid, string messageText, string buttonText)
			{
				// With an invalid object id the message is not tied to any object.
				StyledNotification.Format notificationFormat;

				// invalid object ID given, do not associate message with object
				if (objectGuid == ObjectGuid.InvalidObjectGuid)
				{
					notificationFormat = new StyledNotification.Format(messageText, buttonText, StyledNotification.NotificationStyle.kSystemMessage);
				}
				else
				{
					notificationFormat = new StyledNotification.Format(messageText, ObjectGuid.InvalidObjectGuid, objectGuid, buttonText, StyledNotification.NotificationStyle.kSystemMessage);
				}
				
				return notificationFormat;
			}

			public static void ShowNotificationAndFocusOnLot(ObjectGuid objectGuid, string messageText, Lot lot, LerpParams lerpParams)
			{
				ShowNotificationAndFocusOnLot(objectGuid, messageText, lot, lerpParams, int.MaxValue);
			}

			public static void ShowNotificationAndFocusOnLot(ObjectGuid objectGuid, string messageText, Lot lot,
				LerpParams lerpParams, int levelToDisplay)
			{
				StyledNotification.Format notificationFormat = GenerateStyledNotificationFormat(objectGuid, messageText, LocalizeString("FocusOnLot"));

				CameraNotification cn = new CameraNotification(notificationFormat, lerpParams, lot, levelToDisplay);
				// The handler is bound to this instance before Show, so the delegate keeps the
				// instance alive for the button press.
				cn.mNotificationFormat.mButtonPressed = cn.FocusOnLot;

				// The shown notification is stored so CloseNotification can dismiss it after the
				// focus.
				cn.mNotification = StyledNotification.Show(cn.mNotificationFormat);
			}

			public static void ShowNotificationAndFocusOnSim(ObjectGuid objectGuid, string messageText, Sim actor)
			{
				StyledNotification.Format notificationFormat = GenerateStyledNotificationFormat(objectGuid, messageText, LocalizeString("FocusOnSim"));

				CameraNotification cn = new CameraNotification(notificationFormat, actor);
				cn.mNotificationFormat.mButtonPressed = cn.FocusOnSim;

				cn.mNotification = StyledNotification.Show(cn.mNotificationFormat);
			}

			public static void ShowNotificationAndFocusToPoint(ObjectGuid objectGuid, string messageText,
				Vector3 position, LerpParams lerpparams)
			{
				ShowNotificationAndFocusToPoint(objectGuid, messageText, position, lerpparams, int.MaxValue);
			}

			public static void ShowNotificationAndFocusToPoint(ObjectGuid objectGuid, string messageText,
				Vector3 position, LerpParams lerpparams, int levelToDisplay)
			{
				StyledNotification.Format notificationFormat = GenerateStyledNotificationFormat(objectGuid, messageText, LocalizeString("FocusOnPosition"));

				CameraNotification cn = new CameraNotification(notificationFormat, lerpparams, position, levelToDisplay);
				cn.mNotificationFormat.mButtonPressed = cn.FocusOnPosition;

				cn.mNotification = StyledNotification.Show(cn.mNotificationFormat);
			}
		}
		#endregion
		
		public static void SetMotion(MotionFlags flags, bool bSet)
		{
			// The flags travel to the controller as their raw uint value.
			CameraController.SetMotion((uint)flags, bSet);
		}


		public static void SetRotating(bool bSet)
		{
			CameraController.SetRotating(bSet);
		}


		public static void SetView(CameraView view, bool alsoFollowSelectedSim, bool useLerp)
		{
			// Start at -100 so an unhandled view, such as None, sends a lerp that changes nothing.
			float zoom = -100.0f;
			float pitch = -100.0f;
			float yaw = -100.0f;
			bool followSim = false;

			switch (view)
			{
				case CameraView.SimViewMode:
				{
					// Without a selected sim at a real position the method returns before any
					// camera change.
					Sim actor = PlumbBob.SelectedActor;
					if (actor == null || actor.Position == Vector3.Zero || actor.Position == Vector3.Invalid)
					{
						return;
					}

					IntroTutorial.SimViewClicked();
					Tutorialette.TriggerLesson(Lessons.FindingYourSim, null);

					CameraController.DisableMapViewMode();

					followSim = kSimViewButtonFollowsSim;

					RabbitHole rabbitHole = actor.RabbitHoleCurrent;
					// This branch sets only zoom and pitch. Moving onto the sim happens through
					// FollowSelectedSim below, and only when both alsoFollowSelectedSim and
					// kSimViewButtonFollowsSim are true.
					if (rabbitHole != null)
					{
						zoom = rabbitHole.RabbitHoleTuning.CameraZoomOnRabbithole;
						pitch = rabbitHole.RabbitHoleTuning.CameraPitchOnRabbithole;
					}
					else
					{
						zoom = kSimViewZoom;
						pitch = kSimViewPitch;
					}

					break;
				}

				case CameraView.LotViewMode:
				{
					CameraController.DisableMapViewMode();

					zoom = kLotViewZoom;
					pitch = kLotViewPitch;
					followSim = kLotViewButtonFollowsSim;

					// Without an active lot only the zoom and pitch lerp at the end runs.
					if (LotManager.ActiveLot != null)
					{
						CameraController.FocusOnLot(LotManager.ActiveLot.LotId, zoom, pitch,
							useLerp ? kDefaultLerpDuration : 0.0f);
					}

					break;
				}

				case CameraView.HouseViewMode:
				{
					CameraController.DisableMapViewMode();

					zoom = kHouseViewZoom;
					pitch = kHouseViewPitch;
					followSim = kHouseViewButtonFollowsSim;

					Household household = Household.ActiveHousehold;

					if (household != null && household.LotHome != null)
					{
						// The camera moves to the home lot's front door, or to the lot as a whole
						// when there is none. Houseboat follow is then enabled for that lot.
						Door door = household.LotHome.FindFrontDoor();

						if (door != null)
						{
							CameraController.RequestLerpToTarget(door.DisplayPosition, (useLerp ? kDefaultLerpDuration : 0.0f),
								true);
						}
						else
						{
							CameraController.FocusOnLot(household.LotId, zoom, pitch,
								(useLerp ? kDefaultLerpDuration : 0.0f));
						}

						CameraController.EnableHouseboatFollow(household.LotId);
					}

					break;
				}

				case CameraView.MapViewMode:
				{
					// Map and plop views return early, so they skip following and the final lerp.
					CameraController.DisableNHoodPlopMode();
					CameraController.EnableMapViewMode();

					return;
				}

				case CameraView.NHoodPlopMode:
				{
					CameraController.EnableNHoodPlopMode();
					
					return;
				}
			}

			// Follow applies only when the caller asks for it and the chosen view's tunable allows
			// it.
			if (alsoFollowSelectedSim && view != CameraView.None)
			{
				if (followSim)
				{
					FollowSelectedSim();
				}
			}

			// Runs for the sim, lot, house and unhandled views. A zero duration when useLerp is
			// false makes the change immediate.
			CameraController.RequestLerpToZoomAndRotation(zoom, pitch, yaw, (useLerp ? kDefaultLerpDuration : 0.0f));
		}

		public static void ToggleMapView()
		{
			if (IntroTutorial.IsRunning)
			{
				// While the intro tutorial runs, the tutorial is exited and this method is passed
				// to run again after that.
				IntroTutorial.ExitTutorial(new Function(ToggleMapView));
				return;
			}

			bool mapViewModeEnabled = CameraController.IsMapViewModeEnabled();

			GameStates.GetInWorldSubState();
			InWorldState.SubState nextInWorldStateId = GameStates.NextInWorldStateId;

			// Toggling happens only in live mode and only when no switch to build or buy mode is
			// pending.
			if (GameStates.GetInWorldSubState() is LiveModeState &&
				nextInWorldStateId != InWorldState.SubState.BuildMode &&
				nextInWorldStateId != InWorldState.SubState.BuyMode)
			{
				if (mapViewModeEnabled)
				{
					// Leaving map view uses the dedicated exit zoom and pitch.
					CameraController.DisableMapViewMode(kZoomAfterExitFromMapView,
						kPitchAfterExitFromMapView);
					Audio.StartSound("ui_button_preset_zoom_in");
				}
				else
				{
					Tutorialette.TriggerLesson(Lessons.MapView, null);
					Camera.SetView(CameraView.MapViewMode, true, true);
					Audio.StartSound("ui_button_preset_zoom_out");
				}
			}
		}

		public static void SetActiveLotOverride(ulong lotId)
		{
			// The lot looked up for this id drives Simulate's override from the next pass.
			sActiveLotOverride = LotManager.GetLot(lotId);
		}

		public static void SetMapViewActiveLotMode(bool allowActive)
		{
			// When true, Simulate skips the height cut-off, so lots keep being evaluated from map
			// height. The flag is passed on to World as well.
			sbMapViewActive = allowActive;
			World.SetMapViewActiveLotMode(allowActive);
		}

		public static void OnCameraFollowEnabledEvent(object sender, EventArgs args)
		{
			CameraController.CameraFollowEnabledEventArgs cameraFollowEnabledEventArgs =
				args as CameraController.CameraFollowEnabledEventArgs;

			if (cameraFollowEnabledEventArgs != null)
			{
				// The follow change is forwarded to the game object, if it still exists.
				IGameObject gO = GameObject.GetObject(cameraFollowEnabledEventArgs.ObjectId);
				if (gO != null)
				{
					bool enabled = cameraFollowEnabledEventArgs.Enabled;

					gO.InternalOnCameraFollowEnabled(enabled);
				}
			}
		}

		/// <summary>
		/// Registered in StartUp. The body takes no action.
		/// </summary>
		public static void OnCameraFlyThroughFinishedEvent(uint pathIndex)
		{
		}

		public static void OnCameraMapViewEnabledEvent(bool enabled)
		{
		}

		public static bool IsSafeToGetHitFromMapView()
		{
			// Returns false while a map-view hit request is already active, which keeps
			// GetHitFromMapView to one request at a time.
			if (Sims3.UI.Responder.Instance.CameraModel.IsGetHitFromMapViewModeEnabled)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blocks the calling simulator task. It opens map view and polls every 10 ticks until the
		/// UI delivers a hit, map view closes, or the actor gains an exit reason.
		/// </summary>
		public static bool GetHitFromMapView(Sim actor, out GameObjectHit hit)
		{
			if (!IsSafeToGetHitFromMapView())
			{
				hit = GameObjectHit.NoHit;
				return false;
			}

			GetHitFromMapViewData myData = new GetHitFromMapViewData();

			try
			{
				// The finally block always detaches the data, so a later request starts clean even
				// if the wait throws.
				Sims3.UI.Responder.Instance.CameraModel.GetHitFromMapViewModeData = myData;

				SetView(CameraView.MapViewMode, false, false);

				while (!myData.IsValid && CameraController.IsMapViewModeEnabled() && !actor.HasExitReason())
				{
					Simulator.Sleep(10U);
				}
			}
			finally
			{
				Sims3.UI.Responder.Instance.CameraModel.GetHitFromMapViewModeData = null;
			}

			// Only a hit actually delivered counts. Leaving map view or an exit reason returns
			// NoHit and false.
			if (myData.IsValid)
			{
				hit = myData.Hit;
				return true;
			}

			hit = GameObjectHit.NoHit;
			return false;
		}
		#endregion
	}
}
