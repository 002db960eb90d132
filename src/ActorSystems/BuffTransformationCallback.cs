/*
 * Static callbacks for buffs that transform a Sim, each taking the Sim and the buff instance, with
 * the instance never read. Adding or removing the toad buff plays the same one-shot effect at the
 * pelvis and adds or removes a conversation topic, and adding it also raises an event. Adding the
 * zombie buff only raises an event, while removing it sends the Sim home at autonomous priority.
 * The remaining methods only fire effects: one generic effect, six colored mood-lamp effects and a
 * robot glow spread over nine body joints.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Holds no state; every member is static.
	/// </summary>
	public class BuffTransformationCallback
	{
		public static void OnAdditionOfToadified(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7BuffToadConceal_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
			// The topic key must match the string passed to RemoveTopicFromSim on removal, or the
			// topic stays on the Sim.
			ActiveTopic.AddToSim(actor, "Toad Topic");
			// The effect and topic are applied before the event is sent, so listeners see the Sim
			// with its topic already added.
			EventTracker.SendEvent(EventTypeId.kTodified, actor);
		}

		public static void OnRemovalOfToadified(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7BuffToadConceal_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
			ActiveTopic.RemoveTopicFromSim(actor, "Toad Topic");
		}

		public static void OnAdditionOfZombification(Sim actor, BuffInstance buffInst)
		{
			// Only raises the event; nothing else about the Sim changes here.
			EventTracker.SendEvent(EventTypeId.kBecameZombie, actor);
		}

		public static void OnRemovalOfZombification(Sim actor, BuffInstance buffInst)
		{
			// Sends the Sim home through an interaction queued at autonomous rather than user
			// priority.
			Sim.MakeSimGoHome(actor, false,
				new InteractionPriority(InteractionPriorityLevel.Autonomous));
		}

		/// <summary>
		/// Same effect as the toad callbacks, without any topic or event change.
		/// </summary>
		public static void PlayGenericCloudVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7BuffToadConceal_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingRedVfx(Sim actor, BuffInstance buffInst)
		{
			// Each colored callback differs only in the effect name; all attach at the pelvis with
			// a soft transition.
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactRed_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingBlueVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactBlue_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingGreenVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactGreen_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingPinkVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactPink_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingPurpleVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactPurple_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayFeelingYellowVfx(Sim actor, BuffInstance buffInst)
		{
			VisualEffect.FireOneShotEffect("ep7MoodLampImpactYellow_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
		}

		public static void PlayRobotTransition(Sim actor, BuffInstance buffInst)
		{
			// The large glow goes on the head, Spine2, both thighs and the pelvis, and the small
			// glow on the upper arms and calves, all fired one after another with no delay.
			VisualEffect.FireOneShotEffect("ep11RobotFanGlowLrg_main", actor, Sim.FXJoints.Head, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlowLrg_main", actor, Sim.FXJoints.Spine2, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlowLrg_main", actor, Sim.FXJoints.LeftThigh, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlowLrg_main", actor, Sim.FXJoints.RightThigh, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlowLrg_main", actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);

			VisualEffect.FireOneShotEffect("ep11RobotFanGlow_main", actor, Sim.FXJoints.LeftUpperArm, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlow_main", actor, Sim.FXJoints.RightUpperArm, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlow_main", actor, Sim.FXJoints.LeftCalf, VisualEffect.TransitionType.SoftTransition);
			VisualEffect.FireOneShotEffect("ep11RobotFanGlow_main", actor, Sim.FXJoints.RightCalf, VisualEffect.TransitionType.SoftTransition);
		}
	}
}
