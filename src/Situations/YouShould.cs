/*
 * Party interaction in which the actor tells another Sim to run a social on a third Sim picked
 * from the same lot. The Definition picks the candidates by testing the pushed social from the
 * told Sim against each Sim there. It feeds them to a pie-menu picker and gates the menu with
 * party, posture, greeting and celebrity checks. Run first plays the "You Should" social itself.
 * Only if that succeeds with a Friendly target effect does it build the pushed interaction and
 * queue it as a continuation on the told Sim. DanceWithDefintion swaps the social for a dance
 * definition taken from a danceable object in the picked Sim's room.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI.GameEntry;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Situations
{
	/// <summary>
	/// At a Party, you can tell a Sim what to do.  That Sim can then do anything that a "Chat" interaction can do.
	/// </summary>
	public sealed class YouShould : SocialInteractionA
	{
		/// <summary>
		/// One instance exists per pushed social. The actor's own social is always keyed "You
		/// Should", while mPushedSocialActionKey names the social the told Sim will run.
		/// </summary>
		[DoesntRequireTuning]
		public class Definition : SocialInteractionA.Definition, IPieMenuPickerBasedOnTarget
		{
			protected const string kYouShouldActionKey = "You Should";

			private string mPushedSocialActionKey;
			public string PushedSocialActionKey { get { return mPushedSocialActionKey; } }

			private string mInteractionNameLocalizationKey;

			/// <summary>
			/// Copied onto every pushed SocialInteractionA.Definition built from this one. It
			/// starts as SkipAll, and only the "Fight!" key narrows it to SkipTraits.
			/// </summary>
			private ActionData.ChecksToSkip mChecksToSkip = ActionData.ChecksToSkip.SkipAll;

			private Definition()
			{
			}

			/// <summary>
			/// Ignores all its arguments and passes the fixed "You Should" key. The pushed action
			/// key and name key stay null, so subclasses using this constructor must override
			/// GetInteractionName and GetPushDefintion.
			/// </summary>
			protected Definition(string name, string[] path, ActiveTopic topic, bool initialGreet)
				: base(kYouShouldActionKey, new string[0], null, false)
			{
			}

			public Definition(string pushedSocialActionKey, string interactionNameLocalizationKey)
				: base(kYouShouldActionKey, new string[0], null, false)
			{
				mPushedSocialActionKey = pushedSocialActionKey;
				mInteractionNameLocalizationKey = interactionNameLocalizationKey;
				if (mPushedSocialActionKey == "Fight!")
				{
					mChecksToSkip = ActionData.ChecksToSkip.SkipTraits;
				}
			}

 			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				SocialInteractionA result = new YouShould();
				result.Init(ref parameters);
				return result;
			}

			/// <summary>
            /// Used to get the interaction path (i.e. PieMenu sub-menus).
			/// </summary>
			/// <param name="isFemale">Whether the localized text is for a female Sim.</param>
			/// <returns>The localized path.</returns>
			public override string[] GetPath(bool isFemale)
			{
				// A one-level path, so every You Should definition appears under the same parent
				// sub-menu.
				return new string[] { GetLocalizedYouShouldPieMenuName() };
			}

			protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
			{
				// The pushed social's localized name fills the sub-menu text, for example the Chat
				// row's name key gives the Chat entry under the parent menu.
				string behaviorName = Localization.LocalizeString(mInteractionNameLocalizationKey);
				return YouShould.LocalizeString("YouShouldSubMenu", behaviorName) + Localization.Ellipsis;
			}

			/// <summary>
			/// Pop up the Object Picker
			/// </summary>
			/// <param name="parameters">Interaction parameters.</param>
			/// <param name="listObjs">List of TabInfo populated with the Sims that can be picked.</param>
			/// <param name="headers">List containing HeaderInfo.</param>
			/// <param name="NumSelectableRows">Always 1, because only one Sim may be picked from this list.</param>
			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
			{
				listObjs = null;
				headers = null;
				NumSelectableRows = 1;

				// The pie-menu target is the Sim being told. The candidates are recomputed here
				// rather than reused from Test, and with no candidates listObjs and headers stay
				// null.
				Sim target = (Sim)parameters.Target;
				List<Sim> simsToFightWith = GetYouShouldTargets(parameters.Actor as Sim, target);
				if (simsToFightWith.Count > 0)
				{
					PopulateSimPicker(target, ref parameters, out listObjs, out headers, simsToFightWith, false, false);
				}
			}

			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The base social test runs first. The extra checks below run only when it passes;
				// any other result is returned unchanged.
				InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);

				// Tooltips cause this interaction's menu text to show up grey, and actually hurt discoverability, so if we're going to fail this test when the AI wants to fight, suppress the tooltip. 
				if (result == InteractionTestResult.Social_TargetInteractionPreventsSocialization
					|| result == InteractionTestResult.Social_ImaginaryFriendProhibitedSocialization)
				{
					greyedOutTooltipCallback = null;
				}
				else if (InteractionDefinitionUtilities.IsPass(result))
				{
					Sim actor = (Sim)parameters.Actor;
					Sim target = (Sim)parameters.Target;

					// The checks run in this order, so the first failing one decides the returned
					// code: party rules, postures allowing normal socials, pool, strangers or
					// ungreeted target, celebrity rules, then the candidate list.
					if (!Party.IsPartyInteractionAllowed(actor, target))
					{
						return InteractionTestResult.Def_TestFailed;
					}

					if (!actor.Posture.AllowsNormalSocials() || !target.Posture.AllowsNormalSocials())
					{
						return InteractionTestResult.GenericFail;
					}

					if (actor.Posture is SwimmingInPool || target.Posture is SwimmingInPool)
					{
						return InteractionTestResult.Social_TargetInPool;
					}

					if (Relationship.AreStrangers(actor, target) || target.NeedsToBeGreeted(actor))
					{
						return InteractionTestResult.Social_TargetIsUngreetedOnCurrentLot;
					}

					if (!CelebrityManager.CanSocialize(actor, target))
					{
						return InteractionTestResult.Social_TargetCannotBeSocializedWith;
					}

					// Menu text comes out grey with an "unavailable" tooltip when no Sim on the
					// lot passes the pushed social test.
					List<Sim> simsToFightWith = GetYouShouldTargets(actor, target);
					if (simsToFightWith.Count == 0)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(YouShould.LocalizeString("InteractionUnavailable"));
						return InteractionTestResult.GenericFail;
					}
				}
				return result;
			}

			public static string GetLocalizedYouShouldPieMenuName()
			{
				return YouShould.LocalizeString("YouShouldParentMenu") + Localization.Ellipsis;
			}

			/// <summary>
			/// Uses the told Sim's current lot. It skips the actor, the told Sim and any Sim with
			/// an active role, and keeps those for which the pushed social, run by the told Sim,
			/// passes its full test.
			/// </summary>
			protected virtual List<Sim> GetYouShouldTargets(Sim thisActor, Sim pushedSocialActor)
			{
				List<Sim> pushedSocialTargets = new List<Sim>();
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				GreyedOutTooltipCallback tooltipCallback = null;

				// A fresh definition with the stored key and ChecksToSkip, so the candidate test
				// matches what GetPushDefintion later pushes.
				SocialInteractionA.Definition pushedSocialDefinition = new SocialInteractionA.Definition(mPushedSocialActionKey, new string[] { }, null, false);
				pushedSocialDefinition.ChecksToSkip = mChecksToSkip;

				List<Sim> simList = pushedSocialActor.LotCurrent.GetSims();
				foreach (Sim pushedSocialTarget in simList)
				{
					if (pushedSocialTarget != thisActor && pushedSocialTarget != pushedSocialActor && !pushedSocialTarget.SimDescription.HasActiveRole)
					{
						if (PushedSocialTest(pushedSocialActor, pushedSocialTarget, pushedSocialDefinition, priority, tooltipCallback))
						{
							pushedSocialTargets.Add(pushedSocialTarget);
						}
					}
				}

				return pushedSocialTargets;
			}

			protected bool PushedSocialTest(Sim pushedSocialActor, Sim pushedSocialTarget, InteractionDefinition pushedSocialDefinition, InteractionPriority priority,
				GreyedOutTooltipCallback tooltipCallback)
			{
				InteractionObjectPair interaction = new InteractionObjectPair(pushedSocialDefinition, pushedSocialTarget);

				// Tested as a non-autonomous, cancellable interaction at the priority passed in.
				// Only an exact Pass counts, not the wider IsPass used in Test.
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(interaction, pushedSocialActor, priority, false, true);
				InteractionTestResult result = interaction.InteractionDefinition.Test(ref parameters, ref tooltipCallback);
				return result == InteractionTestResult.Pass;
			}

			/// <summary>
			/// Builds the same definition that GetYouShouldTargets tested. Actor, target and
			/// priority are unused here but let the dance subclass choose per target.
			/// </summary>
			public virtual InteractionDefinition GetPushDefintion(Sim actor, Sim target, InteractionPriority priority)
			{
				return new SocialInteractionA.Definition(this.PushedSocialActionKey, new string[] { }, null, false) { ChecksToSkip = mChecksToSkip };
			}
		}

		[DoesntRequireTuning]
		public class DanceWithDefintion : Definition
		{
			/// <summary>
			/// Shared instance for this definition, built through the argument-ignoring
			/// constructor, so its PushedSocialActionKey is null.
			/// </summary>
			public static InteractionDefinition Singleton = new DanceWithDefintion();
			public DanceWithDefintion() : base("You Should", new string[] { }, null, false) { }
			protected override string GetInteractionName(Sim s, Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
			{
				string behaviorName = Localization.LocalizeString("Gameplay/Actors/Sim/DanceTogetherA:InteractionName");
				return YouShould.LocalizeString("YouShouldSubMenu", behaviorName) + Localization.Ellipsis;
			}
			/// <summary>
			/// Only the actor and the told Sim are left out. A Sim counts as a candidate when
			/// GetPushDefintion finds a dance for the told Sim to run with them.
			/// </summary>
			protected override List<Sim> GetYouShouldTargets(Sim thisActor, Sim pushedSocialActor)
			{
				List<Sim> pushedSocialTargets = new List<Sim>();
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.UserDirected);

				List<Sim> simList = pushedSocialActor.LotCurrent.GetSims();
				foreach (Sim pushedSocialTarget in simList)
				{
					if (pushedSocialTarget != thisActor && pushedSocialTarget != pushedSocialActor)
					{
						InteractionDefinition pushedSocialDefinition = GetPushDefintion(pushedSocialActor, pushedSocialTarget, priority);
						if (pushedSocialDefinition != null)
						{
							pushedSocialTargets.Add(pushedSocialTarget);
						}
					}
				}

				return pushedSocialTargets;
			}

			public override InteractionDefinition GetPushDefintion(Sim actor, Sim target, InteractionPriority priority)
			{
				// Looks in the candidate's own room. Objects return their dance definition or
				// null, and the first one that passes PushedSocialTest is used. The rest are not
				// tried.
				List<IDanceable> danceables = target.LotCurrent.GetObjectsInRoom<IDanceable>(target.RoomId);

				GreyedOutTooltipCallback tooltipCallback = null;
				foreach (IDanceable danceable in danceables)
				{
					InteractionDefinition pushedSocialDefinition = danceable.GetYouShouldDanceDefinition();
					if (pushedSocialDefinition != null)
					{
						if (PushedSocialTest(actor, target, pushedSocialDefinition, priority, tooltipCallback))
						{
							return pushedSocialDefinition;
						}
					}
				}

				return null;
			} 
		}
 
		/// <summary>
		/// Each row pairs a pushed social action key with its name localization key, in the order
		/// the public Definition constructor takes them. The "Fight!" row is the one that gets
		/// SkipTraits.
		/// </summary>
		public static string[,] kYouShouldSocials = new string[7, 2]
		    {
			    {"Chat", "Gameplay/Excel/Socializing/Action:Chat"}, 
			    {"Tell Joke", "Gameplay/Excel/Socializing/Action:TellJoke"}, 
			    {"Flirt", "Gameplay/Excel/Socializing/Action:Flirt"}, 
			    {"Fight!", "Gameplay/Excel/Socializing/Action:Fight"}, 
			    {"Kiss", "Gameplay/Excel/Socializing/Action:Kiss"}, 
			    {"Make Out", "Gameplay/Excel/Socializing/Action:MakeOut"}, 
			    {"Insult", "Gameplay/Excel/Socializing/Action:Insult"}, 
            };

		private const string sLocalizationKey = "Gameplay/Situations/YouShould";

		/// <summary>
		/// Hides the inherited helper and prefixes this class's key, so "InteractionUnavailable"
		/// becomes "Gameplay/Situations/YouShould:InteractionUnavailable".
		/// </summary>
		private new static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

        #region Changes
		/// <summary>
		/// The balloon is built around the Sim picked in the menu, not the Sim being told. It falls
		/// back to the normal target when nothing was picked.
		/// </summary>
		protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
		{
			var doTarget = GetSelectedObject() as Sim;
			if (doTarget == null)
				return base.CreateSpeechBalloon (actionKey, actor, target, topic);

			return base.CreateSpeechBalloon(actionKey, actor, doTarget, topic);
		}
        #endregion 
		public override string GetInteractionName()
		{
			return Definition.GetLocalizedYouShouldPieMenuName();
		}

		protected override bool Run()
		{
			// The picker choice is the Sim the pushed social will target. Without one, nothing
			// runs.
			Sim target = GetSelectedObject() as Sim;
			if (target == null)
			{
				return false;
			}

			Tutorialette.TriggerLesson(Lessons.YouShould, Actor);
			// Plays the "You Should" social between actor and told Sim. Its result code, not the
			// return value of base.Run, decides whether anything is pushed.
			base.Run();
			bool flag = mResultCode == SocialInteraction.SocialResultCode.Succeeded;
			if (!flag)
			{
				return false;
			}
			CommodityTypes undefined = CommodityTypes.Undefined;
			// The told Sim must have reacted with a Friendly effect. A missing effect or any other
			// commodity ends the interaction without pushing.
			SocialRule targetEffect = mTargetEffect;
			if (targetEffect != null)
			{
				undefined = targetEffect.RHS.STEffectCommodity;
				if (undefined != CommodityTypes.Friendly)
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			Definition definition = InteractionDefinition as Definition;
			InteractionPriority priority = GetPriority();
			// Target is the told Sim acting in the pushed social, and target is the picked Sim it
			// is aimed at.
			InteractionDefinition pushDefintion = definition.GetPushDefintion(Target, target, priority);
			if (pushDefintion != null)
			{
				// The instance has the told Sim as actor and the picked Sim as target, with the
				// same priority as this interaction. It is pushed as a continuation on the told
				// Sim's queue, and events fire only if that push is accepted.
				InteractionInstance instance = pushDefintion.CreateInstance(target, Target, priority, false, true);
				if (Target.InteractionQueue.PushAsContinuation(instance, true))
				{
					// Only the Kiss and Tell Joke keys send an event. The dance definition has a
					// null key, so its event is chosen by type below instead.
					switch (definition.PushedSocialActionKey)
					{
						case "Kiss":
							EventTracker.SendEvent(EventTypeId.kPartyYouShouldKiss, this.Actor, this.Target);
							break;

						case "Tell Joke":
							EventTracker.SendEvent(EventTypeId.kPartyYouShouldJoke, this.Actor, this.Target);
							break;
					}
					if (definition is DanceWithDefintion)
						EventTracker.SendEvent(EventTypeId.kPartyYouShouldDance, this.Actor, this.Target);

					return true;
				}
			}
			return false;
		}

		public YouShould()
		{
		}
	}
}
