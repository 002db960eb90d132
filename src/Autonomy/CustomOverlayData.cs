/*
 * Describes a reaction overlay that carries its own clip, per-level overlay strings, an optional
 * custom state machine graph and an audio flag, and plays that overlay on a Sim. PlayOverlay first
 * rejects Sims whose species and age flags do not match. It then lowers the awareness level past
 * any level whose string is "X". It skips the "SeatedOverlay" clip and lets only one audio overlay
 * play per Sim at a time. When JazzGraph is empty, it plays a facial idle or a generic clip
 * through the base class helpers. Otherwise it drives a state machine built from JazzGraph, and it
 * disposes that machine if a SacsAbortException is raised.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.Autonomy
{
	public class CustomOverlayData : OverlayData
	{
		public readonly string AnimClipName;

		public readonly ProductVersion ProductVersion;

		public readonly int Frequency;

		public readonly int[] LoopCounts;

		public readonly string JazzGraph;

		public readonly string EnterState;

		/// <summary>
		/// The constructor fills the Face, Head, ArmsAndHead and UpperBody entries. Any other level
		/// falls back to the Head entry. The field is not readonly, so the dictionary itself can be
		/// replaced.
		/// </summary>
		public Dictionary<AwarenessLevel, string> OverlayStrings = new Dictionary<AwarenessLevel, string>();

		public readonly string OverlayHeadString;

		public readonly string OverlayArmsAndHeadString;

		public readonly string OverlayUpperBodyString;

		public readonly string ExitState;

		public readonly bool HasAudio;

		public readonly bool IsFacialIdle;

		public readonly bool AllowLookAt;

		public readonly CommodityKind Posture;

		public readonly CASAGSAvailabilityFlags SpeciesAvailability;

		private CustomOverlayData()
		{

		}

		public CustomOverlayData(ReactionTypes reactionName, Tradeoff tradeoff, AnimationPriority animPriority, int frequency, string animClipName, string jazzGraph, int[] loopCounts, string enterState, string overlayFaceAnimOrStateName, string overlayHeadAnimOrStateName, string overlayArmsAndHeadAnimOrStateName, string overlayUpperBodyAnimOrStateName, string exitState, bool hasAudio, bool isFacialIdle, bool allowLookAt, List<int> xEvents, ProductVersion productVersion, CASAGSAvailabilityFlags speciesAvailability, CommodityKind posture)
			:
			base(reactionName, xEvents)
		{
			AnimClipName = animClipName;
			ProductVersion = productVersion;
			Frequency = frequency;
			JazzGraph = jazzGraph;
			LoopCounts = loopCounts;
			EnterState = enterState;
			OverlayStrings[AwarenessLevel.Face] = overlayFaceAnimOrStateName;
			OverlayStrings[AwarenessLevel.Head] = overlayHeadAnimOrStateName;
			OverlayStrings[AwarenessLevel.ArmsAndHead] = overlayArmsAndHeadAnimOrStateName;
			OverlayStrings[AwarenessLevel.UpperBody] = overlayUpperBodyAnimOrStateName;
			ExitState = exitState;
			HasAudio = hasAudio;
			IsFacialIdle = isFacialIdle;
			AllowLookAt = allowLookAt;
			SpeciesAvailability = speciesAvailability;
			Posture = posture;
		}

		public override void PlayOverlay(OverlayInstance oi, Sim actor, AwarenessLevel level, string jazzStateName, float animationTime, SacsEventHandler eventCallback)
		{
			// Check to see if this overlay is allowed for this sims species
			CASAGSAvailabilityFlags age = actor.SimDescription.GetCASAGSAvailabilityFlags();
			// The flags are ANDed together. If the overlay and the Sim have no species or age flag
			// in common, the result is 0 and nothing plays.
			if ((this.SpeciesAvailability & age) == 0)
			{
				return;
			}

			// If every level from the requested one downward is marked "X", the level reaches None
			// and nothing plays.
			AwarenessLevel currentLevel = AdjustLevel(level);
			if (currentLevel == AwarenessLevel.None)
			{
				return;
			}

			// Quick weld out, this one is handled in client code
			if (AnimClipName == "SeatedOverlay")
			{
				return;
			}

			// IsPlayingAudio works as a per-Sim flag: if another audio overlay already holds it,
			// this one is skipped. It is set here and cleared after the try block.
			if (HasAudio)
			{
				if (actor.IsPlayingAudio)
				{
					return;
				}

				actor.IsPlayingAudio = true;
			}

			try
			{
				string customLevelString = GetCustomLevelString(currentLevel);

				if (string.IsNullOrEmpty(JazzGraph))
				{
					string clipName;
					// A non-empty level string replaces AnimClipName as the clip to play.
					if (string.IsNullOrEmpty(customLevelString))
					{
						clipName = AnimClipName;
					}
					else
					{
						clipName = customLevelString;
					}

					if (IsFacialIdle)
					{
						// Facial idles always use AnimClipName, never the level string.
						PlayFacialIdle(actor, AnimClipName);
					}
					else
					{
						// IdleInstance.GetLoopCount picks the loop count from the LoopCounts
						// array.
						int loopCount = IdleInstance.GetLoopCount(LoopCounts);
						PlayGenericClip(oi, actor, currentLevel, clipName, loopCount, ProductVersion, jazzStateName, animationTime, eventCallback);
					}
				}
				else
				{
					// The machine is stored on oi so that the catch block can find it and dispose
					// it.
					oi.CurrentStateMachine = GetCustomStateMachine(actor);

					if (oi.CurrentStateMachine != null)
					{
						// The level string is used as the state name. ExitState, when present, is
						// requested straight after it.
						oi.CurrentStateMachine.RequestState("x", customLevelString);

						if (!string.IsNullOrEmpty(ExitState))
						{
							oi.CurrentStateMachine.RequestState("x", ExitState);
						}
					}
				}
			}
			catch (SacsAbortException)
			{
				// The aborted machine is disposed and the reference cleared so oi does not keep
				// holding it.
				if (oi.CurrentStateMachine != null)
				{
					oi.CurrentStateMachine.Dispose();
					oi.CurrentStateMachine = null;
				}
			}

			if (HasAudio)
			{
				actor.IsPlayingAudio = false;
			}
		}

		/// <summary>
		/// A level whose string is "X" (compared without case) steps down to the enum value one
		/// lower, and this repeats. For example, if UpperBody is "X" and ArmsAndHead is not, the
		/// result is ArmsAndHead. None is returned unchanged, which ends the recursion.
		/// </summary>
		public AwarenessLevel AdjustLevel(AwarenessLevel level)
		{
			if (level == AwarenessLevel.None)
			{
				return level;
			}

			string customLevelString = GetCustomLevelString(level);
			if (string.Compare(customLevelString, "X", true) == 0)
			{
				int levelNumber = (int)level - 1;
				return AdjustLevel((AwarenessLevel)levelNumber);
			}
			return level;
		}

		/// <summary>
		/// Levels with no entry fall back to the Head string.
		/// </summary>
		protected string GetCustomLevelString(AwarenessLevel level)
		{
			string overlayString;
			if (OverlayStrings.TryGetValue(level, out overlayString))
			{
				return overlayString;
			}
			else
			{
				return OverlayStrings[AwarenessLevel.Head];
			}
		}

		/// <summary>
		/// Acquires the graph named by JazzGraph for the actor, sets the actor as "x", and removes
		/// the overlay component's two interaction part level callbacks. It then enters EnterState.
		/// It returns null if the actor is null or the acquire fails.
		/// </summary>
		protected StateMachineClient GetCustomStateMachine(Sim actor)
		{
			StateMachineClient stateMachine = null;

			if (actor != null)
			{
				stateMachine = StateMachineClient.Acquire(actor, JazzGraph);

				if (stateMachine != null)
				{
					// Clear out the handlers in the state machine cache.
					stateMachine.UseActorBridgeOrigins = false;
					stateMachine.SetActor("x", actor);
					stateMachine.RemoveEventHandler(new SacsEventHandler(actor.OverlayComponent.InteractionPartLevelCallback));
					stateMachine.RemoveEventHandler(new SacsEventHandler(actor.OverlayComponent.ClearInteractionPartLevelCallback));

					stateMachine.EnterState("x", EnterState);
				}
			}

			return stateMachine;
		}
	}
}
