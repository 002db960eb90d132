/*
 * Forms the persistable base for reaction overlays, holding the reaction name and a list of event
 * ids to bind to a callback. A static constructor builds two lookups: awareness level to generic
 * overlay state name, and ScriptPosture to its lowercase enum name. The base PlayOverlay does
 * nothing, so subclasses call PlayFacialIdle or PlayGenericClip. PlayGenericClip plays each clip
 * name an IdleInstance yields. Each clip goes to PlayCustomJazzState when a jazz state name is
 * given, and otherwise to PlayOverlayClip, which tries clip names for the level and the current
 * posture before falling back to the name it was given. GetGenericStateMachine is a public static
 * helper that acquires and prepares the state machine both paths use.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Miscellaneous;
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
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable()]
	public class OverlayData
	{
		private static readonly Dictionary<AwarenessLevel, string> AwarenessJazzStatesDictionary;

		private static readonly Dictionary<ScriptPosture, string> ScriptPostureToStringLowerCaseDictionary;

		public readonly ReactionTypes ReactionName;

		/// <summary>
		/// Each id is cast to uint and registered as a persistent script event handler for the
		/// callback passed to the play methods.
		/// </summary>
		protected readonly List<int> mXEvents;

		static OverlayData()
		{
			AwarenessJazzStatesDictionary = new Dictionary<AwarenessLevel, string>(3);
			AwarenessJazzStatesDictionary[AwarenessLevel.Face] = "OverlayFace";
			AwarenessJazzStatesDictionary[AwarenessLevel.Head] = "OverlayHead";
			AwarenessJazzStatesDictionary[AwarenessLevel.ArmsAndHead] = "OverlayArmsAndHead";
			AwarenessJazzStatesDictionary[AwarenessLevel.UpperBody] = "OverlayUpperBody";
			// Enum.GetValues and Enum.GetNames return entries in the same order, sorted by value,
			// so index i pairs each posture with its own name. The lowercase names are later put
			// into clip names in PlayOverlayClip.
			Array scriptPostures = Enum.GetValues(typeof(ScriptPosture));
			string[] scriptPostureStrings = Enum.GetNames(typeof(ScriptPosture));
			int scriptPosturesLength = scriptPostures.Length;
			ScriptPostureToStringLowerCaseDictionary = new Dictionary<ScriptPosture, string>(scriptPosturesLength);
			for (int i = 0; i < scriptPosturesLength; i++)
			{
				ScriptPostureToStringLowerCaseDictionary.Add((ScriptPosture)scriptPostures.GetValue(i), scriptPostureStrings[i].ToLower());
			}
		}

		protected OverlayData()
		{

		}

		public OverlayData(ReactionTypes reactionName, List<int> xEvents)
		{
			ReactionName = reactionName;
			mXEvents = xEvents;
		}

		/// <summary>
		/// The base version plays nothing, so subclasses must override it.
		/// </summary>
		public virtual void PlayOverlay(OverlayInstance oi, Sim actor, AwarenessLevel level, string jazzStateName, float animationTime, SacsEventHandler eventCallback)
		{

		}

		/// <summary>
		/// Does nothing if the Sim has been destroyed, has no facial idle state machine client, or
		/// is a toddler or younger.
		/// </summary>
		protected void PlayFacialIdle(Sim actor, string jazzStateName)
		{
			// Set the facial idle state.
			if ((actor.HasBeenDestroyed || (actor.IdleManager.FacialIdleStateMachineClient == null) || actor.SimDescription.ToddlerOrBelow))
			{
				return;
			}

			// "FacialAutoSelect" stands for "let the idle manager pick", so it is replaced by the
			// facial idle that ChooseFacialMoodIdle chooses for the Sim's mood.
			if (jazzStateName == "FacialAutoSelect")
			{
				jazzStateName = actor.IdleManager.ChooseFacialMoodIdle();
			}

			actor.IdleManager.RequestFacialIdleState(jazzStateName);
		}

		protected void PlayGenericClip(OverlayInstance oi, Sim actor, AwarenessLevel level, string baseClipName, int nLoops, ProductVersion productVersion, string jazzStateName, float animationTime, SacsEventHandler eventCallback)
		{
			// The state name is looked up before the actor check, but it is only used if the actor
			// passes that check.
			string overlayStateToPlay = GetGenericStateName(level);

			// Simple weld out for client code
			if ((actor == null) || !Sims3.SimIFace.Objects.IsValid(actor.ObjectId))
			{
				return;
			}

			// nLoops goes to IdleInstance, which yields clip names until it returns null or an
			// empty string, so the loop below plays each yielded clip in turn.
			IdleInstance idleInstance = new IdleInstance(baseClipName, productVersion, nLoops);

			string clipToPlay = idleInstance.GetNextAnimationName();
			while (!string.IsNullOrEmpty(clipToPlay))
			{
				PlayClipInternal(oi, actor, level, clipToPlay, productVersion, overlayStateToPlay, jazzStateName, animationTime, eventCallback);
				clipToPlay = idleInstance.GetNextAnimationName();
			}
		}

		private void PlayClipInternal(OverlayInstance oi, Sim actor, AwarenessLevel level, string baseClipName, ProductVersion productVersion, string overlayStateToPlay, string jazzStateName, float animationTime, SacsEventHandler eventCallback)
		{
			// JazzState found for idle, use that instead of the generic
		        if (!string.IsNullOrEmpty(jazzStateName))
		        {
		       		PlayCustomJazzState(oi, actor, baseClipName, productVersion, jazzStateName, animationTime, eventCallback);
		       	}
		        else
		        {
				PlayOverlayClip(oi, actor, level, baseClipName, productVersion, overlayStateToPlay, eventCallback);
			}
		}

		private void PlayCustomJazzState(OverlayInstance oi, Sim actor, string baseClipName, ProductVersion productVersion, string jazzStateName, float animationTime, SacsEventHandler eventCallback)
		{
			// Special tract, custom jazz state.  Most likely it's not going to be used to play an animation,
			// merely select a dynamic idle.  So there is no need to check for all of the posture stuff.
			StateMachineClient stateMachine = GetGenericStateMachine(actor, false, false, true, false);
			if (eventCallback != null)
			{
				for (int i = 0; i < mXEvents.Count; i++)
				{
					stateMachine.AddPersistentScriptEventHandler((uint)mXEvents[i], eventCallback);
				}
			}

			stateMachine.SetProductVersion(productVersion);
			stateMachine.SetParameter("AnimClipName", baseClipName);
			stateMachine.RequestState("x", jazzStateName);            

			// Allow the reaction published amount of time before exit
			if (animationTime > 0)
			{
				actor.WaitForExitReason(animationTime , ExitReason.Default);
			}
			
			stateMachine.RequestState("x", "Exit");
		}

		private void PlayOverlayClip(OverlayInstance oi, Sim actor, AwarenessLevel level, string baseClipName, ProductVersion productVersion, string overlayStateToPlay, SacsEventHandler eventCallback)
		{
			// isOverlay is true here, so the machine gets kAPOverlayReaction priority and does not
			// use actor bridge origins.
			StateMachineClient stateMachine = GetGenericStateMachine(actor, false, false, true, true);
			oi.CurrentStateMachine = stateMachine;

			string clipHead = baseClipName;
			// Every name is made to end in "_standing_x". For example, "a_react_x" becomes
			// "a_react_standing_x", and "a_react" also becomes "a_react_standing_x".
			if (!clipHead.EndsWith("_standing_x"))
			{
				if (clipHead.EndsWith("_x"))
				{
					clipHead = clipHead.Remove(clipHead.Length - 2);
				}

				clipHead += "_standing_x";
			}

			bool found = false;
			string foundClipName = null;

			// At Face level it tries the name with "face" in place of "standing", for example
			// "a_react_face_x". Replace changes every "standing" in the name.
			if (level == AwarenessLevel.Face)
			{
				string faceHead = clipHead.Replace("standing", "face");
				TryFindClip(ref found, ref foundClipName, faceHead, productVersion);
			}

			if (level == AwarenessLevel.Head)
			{
				string headHead = clipHead.Replace("standing", "head");
				TryFindClip(ref found, ref foundClipName, headHead, productVersion);
			}

			if (!found)
			{
				// A Sim that is not standing tries the clip named after its posture's lowercase
				// ScriptPosture name. IsAnimatedForPosture records whether that clip was found.
				if (!actor.Posture.Satisfies(CommodityKind.Standing, null))
				{
					ScriptPosture currentPosture = actor.Posture.GetSacsPostureParameter();

					string postureOverlayHead = clipHead.Replace("standing", ScriptPostureToStringLowerCaseDictionary[currentPosture]);
					TryFindClip(ref found, ref foundClipName, postureOverlayHead, productVersion);

					// For drawing animated prop in posture transition
					stateMachine.SetParameter("IsAnimatedForPosture", found);
				}
			}

			if (!found)
			{
				// The ArmsAndHead and UpperBody levels fall back to the name with "overlay" in
				// place of "standing".
				if ((level == AwarenessLevel.ArmsAndHead) || (level == AwarenessLevel.UpperBody))
				{
					string armsAndHeadHead = clipHead.Replace("standing", "overlay");
					TryFindClip(ref found, ref foundClipName, armsAndHeadHead, productVersion);
				}
			}

			if (!found)
			{
				// The final fallback is the name exactly as passed in, not the "_standing_x" form
				// built above.
				foundClipName = baseClipName;
				found = true;
			}

			// Handlers are added before any state is requested, so events from the clip reach the
			// callback.
			if (eventCallback != null)
			{
				for (int i = 0; i < mXEvents.Count; i++)
				{
					stateMachine.AddPersistentScriptEventHandler((uint)mXEvents[i], eventCallback);
				}
			}

			stateMachine.SetProductVersion(productVersion);
			stateMachine.SetParameter("AnimClipName", foundClipName);
			// The overlay state and then Exit are requested one after the other, and nothing waits
			// in between.
			stateMachine.RequestState("x", overlayStateToPlay);
			stateMachine.RequestState("x", "Exit");
		}

		/// <summary>
		/// Sets found and foundName only when the clip exists. It never sets found back to false.
		/// </summary>
		private static void TryFindClip(ref bool found, ref string foundName, string clipHead, ProductVersion productVersion)
		{
			if (Animation.ClipExists(clipHead, productVersion))
			{
				found = true;
				foundName = clipHead;
			}
		}

		/// <summary>
		/// Levels with no entry fall back to the "OverlayHead" state.
		/// </summary>
		protected string GetGenericStateName(AwarenessLevel level)
		{
			string stateName;
			if (AwarenessJazzStatesDictionary.TryGetValue(level, out stateName))
			{
				return stateName;
			}
			else
			{
				return AwarenessJazzStatesDictionary[AwarenessLevel.Head];
			}
		}

		/// <summary>
		/// Picks the "seated_idle" graph, then the "facial_idle" graph (which always uses
		/// kAPFacial_Idle), and otherwise the "react_generic" graph with interest in ScriptPosture.
		/// Mirrored is set from a PetSurfacePosture, or false for any other posture. Actor bridge
		/// origins are used only when isOverlay is false. The two overlay component callbacks are
		/// removed, and then "Enter" is entered.
		/// </summary>
		public static StateMachineClient GetGenericStateMachine(Sim actor, bool isSeatedIdle, bool isFacialIdle, bool allowYield, bool isOverlay)
		{
			StateMachineClient stateMachine = null;

			AnimationPriority priority = isOverlay ? AnimationPriority.kAPOverlayReaction : AnimationPriority.kAPInteraction;
			if (actor != null)
			{
				if (isSeatedIdle)
				{
					stateMachine = StateMachineClient.Acquire(actor.ObjectId, "seated_idle", priority, allowYield);
				}
				else if (isFacialIdle)
				{
					stateMachine = StateMachineClient.Acquire(actor.ObjectId, "facial_idle", AnimationPriority.kAPFacial_Idle, allowYield);
				}
				else
				{
					stateMachine = StateMachineClient.Acquire(actor.ObjectId, "react_generic", priority, allowYield);
					stateMachine.AddInterest<ScriptPosture>();

				}

				if (stateMachine != null)
				{
					// Clear out the handlers in the state machine cache.
					bool mirrored = false;

					PetSurfacePosture petSurface = actor.Posture as PetSurfacePosture;

					if (petSurface != null)
					{
						mirrored = petSurface.IsMirrored;
					}

					stateMachine.SetParameter("Mirrored", mirrored);

					stateMachine.UseActorBridgeOrigins = !isOverlay;
					stateMachine.SetActor("x", actor);
					stateMachine.RemoveEventHandler(new SacsEventHandler(actor.OverlayComponent.InteractionPartLevelCallback));
					stateMachine.RemoveEventHandler(new SacsEventHandler(actor.OverlayComponent.ClearInteractionPartLevelCallback));

					stateMachine.EnterState("x", "Enter");
				}

				if (isSeatedIdle)
				{
					// For seated idles, ChooseSeatedIdle runs each time the "DynamicIdle" state is
					// entered.
					stateMachine.AddPersistentStateEnteredEventHandler("DynamicIdle", new SacsEventHandler(actor.ChooseSeatedIdle));
				}
			}

			return stateMachine;
		}
	}
}
