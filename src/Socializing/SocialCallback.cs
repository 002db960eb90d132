/*
 * Supplies the callbacks that social interactions use, in two shapes. Name functions take a key,
 * actor, target and optional SimDescription and return the localized text for a social's menu or
 * passive wording, picking the key from traits, buffs, skills, situations or relationships. Event
 * callbacks take the actor, target, interaction name, topic and instance and apply the outcome,
 * such as queuing a follow-up interaction on one Sim, updating relationship knowledge and liking,
 * returning stolen items or moving a Sim's situation to a new state. Many accept-callbacks first
 * call the target's OnRequestAccepted and then queue the follow-up at user-directed priority.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		/// <summary>
		/// Matches the prefix that the LocalizeString helpers below put before a colon and the
		/// entry name.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Socializing/SocialCallback";

		/// <summary>
		/// Builds the full key by joining the prefix and the entry name with a colon, so
		/// "MakeFunOf" becomes "Gameplay/Socializing/SocialCallback:MakeFunOf", and passes any
		/// format arguments through.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Socializing/SocialCallback:" + name, parameters);

		}

		/// <summary>
		/// Same key building as above, but the flag lets the localizer choose the female or male
		/// form of the text.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Socializing/SocialCallback:" + name, parameters);
		}

		/// <summary>
		/// Variant that passes an array of gender flags through to the localizer with the same
		/// prefixed key.
		/// </summary>
		private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Socializing/SocialCallback:" + name, parameters);
		}

		/// <summary>
		/// Checks run in a fixed order, so a holographic projection always gets the turn-off
		/// wording even if it is also in a group. For example, a target in the actor's romantic
		/// grouping gets "AskToLeaveDate", and a target in no group gets the generic ask-to-leave
		/// text.
		/// </summary>
		public static string TestAskToLeaveActionName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			HolographicProjectionSituation holographProjectSituation = HolographicProjectionSituation.TryGetHolographicProjectionSituation(target);
			if (holographProjectSituation != null)
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:TurnOffHolograph", new object[0]);

			GroupingSituation situation = actor.GetSituationOfType<GroupingSituation>();
			// Only a grouping that contains the target changes the wording; being in an unrelated
			// group falls through to the default.
			if (situation != null && situation.IsSimInGroup(target))
			{
				if(situation.RomanticGrouping)
					return GroupingSituation.LocalizeString(actor.IsFemale, "AskToLeaveDate");
				else
					return GroupingSituation.LocalizeString(actor.IsFemale, "AskToLeaveGroup");
			}

			return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:AskToLeave", new object[0]);
		}

		public static string TalkAboutCelestialObjectFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// The wording comes from the actor's Logic skill object rather than from this class's
			// localization table.
			LogicSkill logicSkill = actor.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
			return logicSkill.GetLocalizedTalkAboutObjectString();
		}

		public static string TalkAboutSimInRoomFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// One of these seven entries is chosen at random on each call, and the optional
			// SimDescription is passed as the format argument.
			string[] names = new string[7]{ "TalkAboutSimInRoomIQ", "TalkAboutSimInRoomClothes", "TalkAboutSimInRoomFace", "TalkAboutSimInRoomJob", "TalkAboutSimInRoomParents", "TalkAboutSimInRoomProblems", "TalkAboutSimInRoomFamily" };
			string name = RandomUtil.GetRandomStringFromList(names);
			return LocalizeString(name, parameter);
		}

		public static string CriticizeHisFamilyFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:Criticize$ppFamily");
		}

		public static string CriticizeHisFamilyPassiveFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:ListenToCriticism");
		}

		public static string AskToBreakUpWithName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			if (target.Partner != null)
			{
				// A live partner Sim is available, so it is passed straight in as the format
				// argument.
				return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:AskToBreakUpWith", target.Partner);
			}
			else
			{
				// With no partner Sim present, the partner is looked up through the target's mini
				// description and its PartnerId instead.
				MiniSimDescription msd = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
				MiniSimDescription partner = MiniSimDescription.Find(msd.PartnerId);
				// Like the passive form below, this branch picks the wording by the target's
				// gender.
				return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:AskToBreakUpWith", partner);
			}
		}

		/// <summary>
		/// Mirrors AskToBreakUpWithName with the passive key, using the same two routes to the
		/// partner.
		/// </summary>
		public static string BeAskedToBreakUpWithName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			if (target.Partner != null)
			{
				return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:BeAskedToBreakUpWith", target.Partner);
			}
			else
			{
				MiniSimDescription msd = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
				MiniSimDescription partner = MiniSimDescription.Find(msd.PartnerId);
				return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:BeAskedToBreakUpWith", partner);
			}
		}

		public static string MakeFunOfFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			return LocalizeString( "MakeFunOf", parameter);
		}

		public static string PartyAnimalFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Both conditions are needed for the special wording: the Party Animal trait or the
			// Blizzard buff, and being involved in some party. A Party Animal who is not at a
			// party still gets "MakeOut".
			if (actor.HasTrait(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
			{
				if (Party.IsInvolvedInAnyTypeOfParty(actor))
				{
					return LocalizeString( "AwesomeMakeOut" );
				}
			}

			return LocalizeString( "MakeOut" );
		}

		public static string PraiseWrittenBookFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// The book title is read from the parameter Sim's Writing skill, not from the actor;
			// with no skill or no finished writing the default praise is used.
			Writing writing = parameter.SkillManager.GetSkill<Writing>(SkillNames.Writing);
			if ((writing != null) && (writing.LastCompletedWriting != null))
			{
				return LocalizeString( "PraiseBookActor", writing.LastCompletedWriting.Title );
			}
			else
			{
				return LocalizeString( "PraiseBookDefault" );
			}
		}

		public static string PraiseWrittenBookPassiveFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Passive side of PraiseWrittenBookFunction, using the same Writing lookup and
			// fallback.
			Writing writing = parameter.SkillManager.GetSkill<Writing>(SkillNames.Writing);
			if ((writing != null) && (writing.LastCompletedWriting != null))
			{
				return LocalizeString( "ReceivePraiseBook", writing.LastCompletedWriting.Title );
			}
			else
			{
				return LocalizeString( "ReceivePraiseDefault" );
			}
		}

		public static string TrainSimFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:TrainSim");
		}

		public static string TrainSimPassiveFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Unlike TrainSimFunction, the gender here comes from the actor.
			return Localization.LocalizeString( actor.IsFemale, "Gameplay/Excel/Socializing/Action:AskedToBeTrained");
		}

		public static string AskToJoinBandName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Stays empty when the actor has no RockBand skill, so the text is then formatted with
			// an empty band name.
			string bandName = string.Empty;
			RockBand actorBand = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
			if (actorBand != null)
			{
                bandName = actorBand.BandName();
			}

			return Localization.LocalizeString( target.IsFemale, "Gameplay/Excel/Socializing/Action:AskToJoinBand", new object[] { bandName });
		}

		public static string QuitBandName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Without a RockBand skill a separate key without a name is used instead of formatting
			// an empty one.
			RockBand actorBand = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
			if (actorBand != null)
			{
                return RockBand.LocalizeString( actor.IsFemale, "QuitBand", new object[] { actorBand.BandName() });
			}

			return RockBand.LocalizeString( actor.IsFemale, "QuitBandNoName" );
		}

		public static string FormGroupActionName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			// Group wording is used when the actor is already in a grouping, or when a selectable
			// target is; otherwise a new hang-out or pack is proposed.
			if ((actor.IsInGroupingSituation()) || (target.IsSelectable && target.IsInGroupingSituation()))
			{
				// BuffManager is checked for null on both Sims before asking for the Werewolf
				// buff; only when both are werewolves does the pack wording win.
				if (actor.BuffManager != null && target.BuffManager != null
					&& actor.BuffManager.HasElement(BuffNames.Werewolf)
					&& target.BuffManager.HasElement(BuffNames.Werewolf))
				{
					return GroupingSituation.LocalizeString(actor.IsFemale, "AskToJoinPack");
				}

				return GroupingSituation.LocalizeString( actor.IsFemale, "AskToJoinGroup");
			}

			if (actor.BuffManager != null && target.BuffManager != null
				&& actor.BuffManager.HasElement(BuffNames.Werewolf) 
				&& target.BuffManager.HasElement(BuffNames.Werewolf))
			{
				return Localization.LocalizeString( actor.IsFemale, "Gameplay/Excel/Socializing/Action:FormPack");
			}

			return Localization.LocalizeString( actor.IsFemale, "Gameplay/Excel/Socializing/Action:LetsHangOut");
		}

		public static string GetMeASnackActionName(string key, Sim actor, Sim target, SimDescription parameter)
		{
			return Localization.LocalizeString( actor.IsFemale, "Gameplay/ActorSystems/OccultImaginaryFriend:GetMeASnack");
		}

		/// <summary>
		/// Returns an entry name rather than localized text: clumsy actors get "FumblePropose",
		/// everyone else "NormalPropose".
		/// </summary>
		public static string ProceduralPropose(Sim actor, Sim target)
		{
			if (actor.HasTrait(TraitNames.Clumsy))
			{
				return "FumblePropose";
			}
			else
			{
				return "NormalPropose";
			}
		}

		public static void OnAskForFoodAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{

			target.SocialComponent.OnRequestAccepted();

			// if there's food prep items around, help target to prepare that food
			List<IFoodPrepObject> foodprepObjs = new List<IFoodPrepObject>(target.LotCurrent.GetObjects<IFoodPrepObject>());
			IFoodPrepObject obj = GlobalFunctions.GetClosestObject<IFoodPrepObject>(foodprepObjs,target);

			if (obj != null)
			{
				// Prepares a group-sized meal placed only on a surface, and the queued interaction
				// is raised to user-directed priority.
				InteractionInstance prepFoodInteraction = obj.CreatePrepareFoodInteraction(target, null, true, Recipe.MealQuantity.Group, Recipe.MealDestination.SurfaceOnly);
				if (prepFoodInteraction != null)
				{
					prepFoodInteraction.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected));
					target.InteractionQueue.Add(prepFoodInteraction);
				}
			}
		}

		public static void OnBlackmailSucceeded(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only a private-eye actor has the blackmail opportunity removed; the payment and
			// notification below happen either way.
			PrivateEye pi = actor.Occupation as PrivateEye;
			if (pi != null)
			{
				pi.RemoveSpecificBlackmailOpportunity(target);
			}

			// give small amount of cash
			actor.ModifyFunds((int)RandomUtil.GetFloat(PrivateEye.kBlackmailMinAmount, PrivateEye.kBlackmailMaxAmount));

			actor.ShowTNSIfSelectable( TNSNames.PrivateEyeBlackmailSuccess, actor, target, null, actor.IsFemale, actor.IsFemale);
		}

		public static void OnBlackmailFailed(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PrivateEye pi = actor.Occupation as PrivateEye;
			if (pi != null)
			{
				pi.RemoveSpecificBlackmailOpportunity(target);
			}

			actor.ShowTNSIfSelectable( TNSNames.PrivateEyeBlackmailFail, actor, target, null, actor.IsFemale, actor.IsFemale);
		}

		public static void OnInterviewAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Interview, question and renovation-discussion acceptances all share OnInterview.
			OnInterview(actor, target);
		}

		public static void OnQuestionAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnInterview(actor, target);
		}

		public static void OnDiscussRenovationAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnInterview(actor, target);
		}

		private static void OnInterview(Sim actor, Sim target)
		{
			// Remove all outstanding interview SI
			List<InteractionInstance> interactionsToCancel = new List<InteractionInstance>();
			foreach (InteractionInstance instance in actor.InteractionQueue.InteractionList)
			{
				// The actor's current interaction is skipped so the social that is running is not
				// cancelled; only queued ones linked to an instance whose actor is the target are
				// collected.
				if (instance != actor.CurrentInteraction && instance.LinkedInteractionInstance != null 
					&& instance.LinkedInteractionInstance.InstanceActor == target)
				{
					interactionsToCancel.Add(instance);
				}
			}

			// Cancelling is done in a second pass, after enumeration of the queue has finished.
			foreach (InteractionInstance instance in interactionsToCancel)
			{
				actor.InteractionQueue.CancelInteraction(instance, false);
			}

			// Then do another interview with this topic
			actor.InteractionQueue.AddNext(Sim.Interview.Singleton.CreateInstance(target, actor, actor.InheritedPriority(), false, true));
		}

		public static void OnCleanUpAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.SocialComponent.OnRequestAccepted();
			// The clean-up interaction is queued on the target's own queue at user-directed
			// priority.
			InteractionInstance instance = Sim.CleanSomething.Singleton.CreateInstance(actor, target, 
				new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
			target.InteractionQueue.Add(instance);
		}

		public static void OnDoYourHomeworkAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.SocialComponent.OnRequestAccepted();
			// The homework used is the one owned by the target's school, and AddNext puts it ahead
			// of the target's other queued work.
			InteractionInstance instance = Homework.GetHomework.SingletonDoHomework.CreateInstance(target.School.OwnersHomework, target, 
				new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
			target.InteractionQueue.AddNext(instance);
		}

		public static void OnDoYourHomeworkRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Tell the situation that its kid has rejected homework
			DaycareWorkdaySituation situation = DaycareSituation.GetDaycareSituationForSim(target) as DaycareWorkdaySituation;
			if (situation != null)
			{
				situation.OnDoYourHomeworkRejected(actor, target);
			}
		}

		public static void OnRequestFeelTummyAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A fresh social definition named "Feel Tummy" is built each time, and the new
			// instance reuses the priority of the instance passed in.
			InteractionDefinition definition = new SocialInteractionA.Definition("Feel Tummy", new string[0], null, false);
			InteractionInstance instance = definition.CreateInstance(actor, target, i.GetPriority(), false, true);
			target.InteractionQueue.Add(instance);
		}

		public static void OnGoToBedAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.SocialComponent.OnRequestAccepted();
			// Autonomy searches for the best action serving the Energy commodity; if it finds
			// none, nothing is queued after the acceptance.
			InteractionInstance help = target.Autonomy.FindBestActionForCommodity( CommodityKind.Energy, AutonomySearchType.Relationships);
			if (help != null)
			{
				help.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected));
				target.InteractionQueue.Add(help);
			}
		}

		public static void OnPracticeYourSkillsAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.SocialComponent.OnRequestAccepted();
			// Skills are tried in list order, and those with no commodity are skipped. The first
			// skill for which autonomy finds an action gets it queued and the method returns, so
			// at most one practice action is added.
			foreach (Skill skill in target.SkillManager.List)
			{
				CommodityKind kind = skill.Commodity;
				if (kind != CommodityKind.None)
				{
					InteractionInstance practiceSkill = target.Autonomy.FindBestActionForCommodity(kind, AutonomySearchType.Relationships);
					if (practiceSkill != null)
					{
						practiceSkill.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected));
						target.InteractionQueue.Add(practiceSkill);
						return;
					}
				}
			}
		}

		public static void RemoveStolenObjects(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Return the objects.
			List<GameObject> stolenObjects = actor.Inventory.FindAll<GameObject>(true);
			foreach (GameObject item in stolenObjects)
			{
				// Only items stolen from this target by this actor are handed back; anything else
				// in the inventory stays put.
				if (item.GameObjectStolenFrom == target && item.Thief == actor)
				{
					actor.Inventory.TryToRemove(item);
					target.Inventory.TryToAdd(item);
					// Clearing both steal actors makes the item no longer count as stolen once it
					// is back with the target.
					item.SetStealActors(null, null);
					EventTracker.SendEvent(EventTypeId.kReturnedStolenObject, actor, item);
				}
			}

			// The buff and the buff removal below run even when no item matched.
			actor.BuffManager.AddElement(BuffNames.ReturnedStolenObject, Origin.FromReturningStolenObject);
			// Get rid of StuffTaken buff.
			target.BuffManager.RemoveElement(BuffNames.StuffTaken);
		}

		// Say thanks!
		public static void OnSetBurglarFree(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Order matters here: the thanks notification and a friendly context change toward the
			// burglar come first, then the burglar service and situation are told, then the police
			// side is handled.
			StyledNotification.Format notif = new StyledNotification.Format(BurglarSituation.LocalizeString("BurglarThanks"), target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(notif);

			ShortTermContext stc = Relationship.GetSTC(actor, target);
			if (stc != null)
			{
				CommodityTypes affected;
				// The delta needed to push the context toward Friendly is computed and then
				// applied to the commodity reported back.
				float delta = stc.GetDeltaForDesiredSTC(target.SimDescription, ShortTermContextTypes.Friendly, out affected);
				stc.Update(actor, target, affected, delta);
			}

			// Let burglar know that the burglars are free.
			Burglar burglar = Burglar.Instance;
			if (burglar != null)
			{
				burglar.SimSetBurglarFree(actor, target);
			}

			BurglarSituation.SetToLeavingUnsuccessfulState(target);

			Police p = Police.Instance;
			if (p != null)
			{
				// The officer is looked up on the actor's home lot, not on the lot where the actor
				// currently stands; with no officer there the police steps are skipped.
				Sim officer = p.GetSimActiveOnLot(actor.LotHome);
				if (officer != null)
				{
					PoliceSituation.SimSetBurglarFree(officer);

					ShortTermContext stc2 = Relationship.GetSTC(actor, officer);
					if (stc2 != null)
					{
						CommodityTypes affected;
						// For the officer the context is pushed toward Steamed instead of
						// Friendly.
						float delta2 = stc2.GetDeltaForDesiredSTC(officer.SimDescription, ShortTermContextTypes.Steamed, out affected);
						// The update is applied between actor and officer, the pair the context
						// comes from.
						stc2.Update(actor, officer, affected, delta2);
					}

					// The officer's situation is moved to a new state only after the relationship
					// change.
					PoliceSituation.SetToDontSetBurglarFreeState(officer);
				}
			}
		}

		public static void OnStopAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.SocialComponent.OnRequestAccepted();
			// The count check avoids cancelling on an empty queue; otherwise the first entry of
			// the target's queue is cancelled.
			if (target.InteractionQueue.Count > 0)
			{
				target.InteractionQueue.CancelNthInteraction(0);
			}
		}

		public static void OnAskAboutWork(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The occupation is always marked as known first; the career topic is added only when
			// the target has a career whose topic is neither null nor "".
			LearnTargetOccupation(actor, target, interaction, topic, i);

			if (target.CareerManager != null)
			{
				Career career = target.CareerManager.OccupationAsCareer;
				if (career != null)
				{
					string t = career.Topic;
					if ((t != null) && (t != ""))
					{
						ActiveTopic.AddToSim(actor, t);
					}
				}
			}
		}

		public static void LearnTargetOccupation(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// learn something
			Relationship rel = Relationship.Get(actor, target, true);
			rel.InformationAbout(target).CareerKnown = true;
		}

		public static void LearnTargetPartner(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// learn something
			Relationship rel = Relationship.Get(actor, target, true);
			rel.InformationAbout(target).PartnerKnown = true;
		}

		public static void LearnTargetSign(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// learn something
			Relationship rel = Relationship.Get(actor, target, true);

			if (rel != null)
			{
				rel.InformationAbout(target).SignKnown = true;
			}

			// have the target tell their sign
			ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("sign_" + target.SimDescription.Zodiac.ToString());
			bd.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(bd);

			// if compatible, have bonding interaction
			if (actor.SimDescription.HasCompatibleSign(target.SimDescription))
			{
				if (rel != null)
				{
					rel.LTR.UpdateLiking(SocialComponent.kLikingIncreaseForCompatibleSigns);
				}

				actor.InteractionQueue.AddNext(new SocialInteractionA.Definition("Sign Bonding", null, null, false).CreateInstance(target, actor, 
					new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
			}
		}

		public static void LearnTargetAlmaMater(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// learn something
			Relationship rel = Relationship.Get(actor, target, true);

			if (rel != null)
			{
				rel.InformationAbout(target).AlmaMaterKnown = true;

				// increase liking for shared alma mater
				if (actor.SimDescription.AlmaMaterName == target.SimDescription.AlmaMaterName)
				{
					rel.LTR.UpdateLiking(SocialComponent.kLikingIncreaseForSharedAlmaMater);
				}
			}
		}

		public static void OnAskedToHangOut(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Both the service and the visit situation of the target are moved to socializing, so
			// either kind of visitor starts to hang out.
			ServiceSituation.SetToSocializingState(target);
			VisitSituation.SetVisitToSocializing(target);
		}

		public static void OnServiceWorkerDismissed(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Without a Service on the target nothing happens; otherwise the worker is dismissed
			// before the situation switches to leaving.
			if (target.Service != null)
			{
				target.Service.DismissWorker();
				ServiceSituation.SetToLeavingState(target);
			}

		}

		public static void OnFire(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ServiceSituation.Fire(target, actor);
		}

		public static void JobPromotion(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A Sim in career clothes changes into everyday wear with a spin before the promotion
			// flag is set on its career.
			if (actor.CurrentOutfitCategory == OutfitCategories.Career)
			{
				actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
			}
			actor.OccupationAsCareer.ShouldPromote = true;
		}

		public static void BeforeFirstKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The first-kiss sting plays at the actor's position.
			Audio.StartSound("sting_first_kiss", actor.Position);
		}
	}
}
