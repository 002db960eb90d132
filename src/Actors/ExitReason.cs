/*
 * Defines exit reasons as a 64-bit flag set where each reason holds one bit, so several can be
 * combined in one value and tested with bitwise AND. After the single-bit reasons come aliases and
 * composite masks built from them.
 */
using System;

namespace Sims3.Gameplay.Actors
{
	[Flags]
	public enum ExitReason : long
	{
		None							= 0,
		TimedOut						= 1 << 0,
		FailedToStart					= 1 << 1,
		RouteFailed						= 1 << 2,
		MoodFailure						= 1 << 3,
		HigherPriorityNext				= 1 << 4,
		UserCanceled					= 1 << 5,
		Finished						= 1 << 6,
		ObjectInUse						= 1 << 7,
		PriorityOverride				= 1 << 8,
		CanceledByScript				= 1 << 9,
		FailedToRemoveFromInventory		= 1 << 10,
		CancelledByPosture				= 1 << 11,
		InterruptionRequested			= 1 << 12,
		StageComplete					= 1 << 13,
		MaxSkillPointsReached			= 1 << 14,
		BuffFailureState				= 1 << 15,
		NullValueFound					= 1 << 16,
		PlayIdle						= 1 << 17,
		ObjectStateChanged				= 1 << 18,
		SuspensionRequested				= 1 << 19,
		MidRoutePushRequested			= 1 << 20,
		SynchronizationFailed			= 1 << 21,
		Replan							= 1 << 22, 
		/// <summary>
		/// From here the shifts use 1L, because an int 1 &lt;&lt; 31 is negative and widening it to
		/// long would set every upper bit.
		/// </summary>
		ExitOnNotify = 1L << 23,
		MyOtherPartyLeft = 1L << 24,
		MaxSimsReached = 1L << 25,
		PlanPathFailure = 1L << 26,
		Threshold = 1L << 27,
		NoProgress = 1L << 28,
		ActorRequestsToStopInteraction = 1L << 29,
		AnimationSpeedIsZero = 1L << 30,
		DoubleSimoleonJumpQuit = 1L << 31,
		ForceExitInstantly = 1L << 32,
		ForceMovementToGoThroughThis = 1L << 33,
		ForcedByUI = 1L << 34,
		FullCleanup = 1L << 35,
		FunExitBad = 1L << 36,
		FunExitGood = 1L << 37,
		FunExitNonWhim = 1L << 38,
		FunExitWhim = 1L << 39,
		FunFailure = 1L << 40,
		FunSuccess = 1L << 41,
		MidRoutingAction = 1L << 42,
		OutOfRetryAttempts = 1L << 43,
		PropNotFound = 1L << 44,
		ReservationFailed = 1L << 45,
		ReservationReleaseTimeLimit = 1L << 46,
		ResetCommandSent = 1L << 47,
		Sim1Destroyed = 1L << 48,
		Sim1Driving = 1L << 49,
		Sim1LinkAddedFail = 1L << 50,
		Sim1PlexerDestroyed = 1L << 51,
		Sim1RouteFailure = 1L << 52,
		Sim1Sat = 1L << 53,
		SimLinkRemoved = 1L << 54,
		/// <summary>
		/// Count is itself a single flag bit, 1L &lt;&lt; 55, not the number of reasons.
		/// </summary>
		Count = 1L << 55,
		CancelledByScript = CanceledByScript,
		MaxSkillPointsAchieved = MaxSkillPointsReached,
		
		/// <summary>
		/// Default sets all 64 bits except these five, including the sign bit, so its value is
		/// negative.
		/// </summary>
		Default					= ~(MaxSkillPointsReached | PlayIdle | ObjectStateChanged | MidRoutePushRequested | Replan),

		SocializingFailed		= Default & ~(MoodFailure | Finished),
		/// <summary>
		/// Canceled gathers three cancellation bits: 32 + 512 + 2048 = 2592.
		/// </summary>
		Canceled				= UserCanceled | CanceledByScript | CancelledByPosture,

		/// <summary>
		/// Because CancelExternal includes Canceled, it holds every cancellation bit as well as the
		/// priority, interruption, buff and synchronization bits.
		/// </summary>
		CancelExternal			= HigherPriorityNext | PriorityOverride | Canceled | InterruptionRequested | BuffFailureState | SynchronizationFailed,

		CausesBlocking			= TimedOut | FailedToStart | RouteFailed | ObjectInUse | CanceledByScript | FailedToRemoveFromInventory | NullValueFound
	}// End of enum ExitReason
}// End of namespace Sims3.Gameplay.Actors
