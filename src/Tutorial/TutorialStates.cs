/*
 * Bit flags stored in a uint, one bit per tutorial step. CameraPanned takes bit 24 (16777216),
 * above End at bit 23, so numeric order differs from declaration order.
 */
using System;

namespace Sims3.Gameplay.Tutorial
{
	[Flags]
	public enum TutorialStates : uint
	{
		/// <summary>
		/// None is zero, so it cannot be tested with HasFlag; every call would return true.
		/// </summary>
		None = 0u,
		Intro = 1u,
		CameraPanned = 16777216u,
		CameraRotated = 2u,
		SimViewClicked = 4u,
		CameraPitched = 8u,
		CameraZoomed = 16u,
		FloorChanged = 32u,
		WallsChanged = 64u,
		UnPaused = 128u,
		FirstWishPromised = 256u,
		MouseOverToDoList = 512u,
		BuyModeEntered = 1024u,
		ConditionalTimer = 2048u,
		CouchSelected = 4096u,
		CouchPlaced = 8192u,
		CouchMoved = 16384u,
		CouchRotated = 32768u,
		ReturnedToLiveMode = 65536u,
		SecondWishPromised = 131072u,
		SatOnCouch = 262144u,
		ActionCancelled = 524288u,
		MouseOverMoodlet = 1048576u,
		MouseOverMoodBar = 2097152u,
		SavedGameOrClosedOptions = 4194304u,
		End = 8388608u
	}
}
