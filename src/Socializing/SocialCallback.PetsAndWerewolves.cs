/*
 * Social outcome callbacks for pet, performance-career, DJ, occult-forsake and werewolf
 * interactions, all sharing one signature (actor, target, interaction name, topic, running
 * interaction) so they can be called as social result handlers. Most apply buffs, motive or
 * relationship changes and fire EventTracker events on the two sims. Several queue a follow-up
 * interaction on one sim's queue, reusing the priority and flags of the interaction that triggered
 * them. A few pick outcomes at random or by trait, and BitSim and OnArgue depend on checking state
 * before changing it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		/// <summary>
		/// The hugged target gains LovedPet and the actor loses SoCold. The Haunted element is cast
		/// to BuffInstanceHaunted, so the ghost is despawned only when that buff is present in that
		/// form.
		/// </summary>
		public static void HugPetAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromHug);
			actor.BuffManager.RemoveElement(BuffNames.SoCold);
			BuffHaunted.BuffInstanceHaunted buffInstanceHaunted = actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
			if (buffInstanceHaunted != null)
			{
				buffInstanceHaunted.DeSpawnGhost();
			}
		}

		public static void OnPeedOn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PuddleManager.AddPuddle(target.PositionOnFloor);
			// Setting the actor's bladder to its maximum fully satisfies that motive.
			actor.Motives.SetMax(CommodityKind.Bladder);
			// The tunable is negated, so a positive tuning value lowers the target's hygiene by
			// that amount.
			target.Motives.ChangeValue(CommodityKind.Hygiene, -PetSocialTunables.kPeeOnSimHygieneLoss);
			target.BuffManager.AddElement(BuffNames.Soaked, Origin.FromBeingPeedOn);
		}

		public static void OnAfterMarkSim(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Here the relationship is fetched with true and used without a null check, unlike
			// OnArgue, which passes false to Relationship.Get and checks for null.
			Relationship relationship = actor.GetRelationship(target, true);
			relationship.LTR.UpdateLiking(PetSocialTunables.kMarkSimLTRLikingDelta);
			target.BuffManager.AddElement(BuffNames.Marked, Origin.FromCatLove);
		}

		public static void OnAfterAttackShred(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only aggressive pets get a fun change from shredding; every attacked target still
			// gets ShreddedDignity.
			if (actor.TraitManager.HasElement(TraitNames.AggressivePet))
			{
				actor.Motives.SetDecay(CommodityKind.Fun, true);
                // Fun is raised by adding the tunable to the current value, e.g. 20 plus a tunable
                // of 30 sets it to 50.
                actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + PetSocialTunables.kAttackShredFunUpdate);
			}
			target.BuffManager.AddElement(BuffNames.ShreddedDignity, Origin.FromCatAttack);
		}

		/// <summary>
		/// Collects newspapers on the actor's home lot that are loose: no parent, not in an
		/// inventory and not in use. They are split into old ones (list) and fresh ones (list2).
		/// </summary>
		public static void OnAskedToBringInNewspaper(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Lot lotHome = actor.LotHome;
			INewspaper[] objects = lotHome.GetObjects<INewspaper>();
			List<INewspaper> list = new List<INewspaper>();
			List<INewspaper> list2 = new List<INewspaper>();
			INewspaper[] array = objects;
			for (int j = 0; j < array.Length; j++)
			{
				INewspaper newspaper = array[j];
				if (newspaper.Parent == null && !newspaper.InInventory && !newspaper.InUse)
				{
					if (newspaper.IsOld)
					{
						list.Add(newspaper);
					}
					else
					{
						list2.Add(newspaper);
					}
				}
			}
			INewspaper newspaper2 = null;
			// When fresh papers exist, num is the chance that the dog skips them. Clueless pets
			// use their own chance and genius pets use 0, so a genius pet always takes a fresh
			// paper when one exists.
			if (list2.Count > 0)
			{
				float num = SocialCallback.kChanceDogBringOldNewspaperWhenAsked;
				if (target.HasTrait(TraitNames.CluelessPet))
				{
					num = SocialCallback.kChanceCluelessDogBringOldNewspaperWhenAsked;
				}
				else if (target.HasTrait(TraitNames.GeniusPet))
				{
					num = 0f;
				}
				if (!RandomUtil.RandomChance(num))
				{
					newspaper2 = RandomUtil.GetRandomObjectFromList<INewspaper>(list2);
				}
			}
			// Old papers are the fallback when no fresh paper was chosen, either because none
			// exist or because the chance roll succeeded. If there are no old papers in that case,
			// nothing is fetched.
			if (newspaper2 == null && list.Count > 0)
			{
				newspaper2 = RandomUtil.GetRandomObjectFromList<INewspaper>(list);
			}
			if (newspaper2 != null)
			{
				// The target, the pet, is pushed to bring the paper to the actor. The push reuses
				// the priority, autonomy and cancel flags of the triggering interaction.
				newspaper2.PushBringInNewspaper(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			}
		}

		public static void OnPetAskedToLeave(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The leave reason is recorded only if the target is a guest in a visit situation; a
			// non-guest is still sent home and removed from any group situation.
			VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(target);
			if (visitSituation != null)
			{
				visitSituation.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
			}
			SocialCallback.TargetGoHome(actor, target, interaction, topic, i);
			GroupingSituation.RemoveSimFromGroupSituation(target, GroupingSituation.LeavingReasons.AskToLeave);
		}

		public static void OnAfterPetBegForFood(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Lot lotCurrent = actor.LotCurrent;
			IPetBowl[] objects = lotCurrent.GetObjects<IPetBowl>();
			// Each pet bowl on the actor's current lot gets a chance to handle the begging. The
			// first one that returns true ends the callback.
			for (int j = 0; j < objects.Length; j++)
			{
				IPetBowl petBowl = objects[j];
				if (petBowl.OnAfterPetBegForFood(actor, target, interaction, topic, i))
				{
					return;
				}
			}
			// This runs only if no bowl handled the begging. CreateInstance takes the
			// interaction's target first and its performer second, so the target is queued to feed
			// a treat to the begging actor, not autonomously and cancellable by the player.
			SocialInteractionA.Definition definition = new Sim.FeedTreat.FeedTreatDefinition(true);
            InteractionInstance interaction2 = definition.CreateInstance(actor, target, i.GetPriority(), false, true);
            target.InteractionQueue.AddNext(interaction2);
		}

		public static void SmoochBigDogSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromSmoochie);
		}

		public static void OnRequestCompliment(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The target is made to run the named social back at the actor at high priority.
			Sim.ForceSocial(target, actor, "Compliment Diva", InteractionPriorityLevel.High, false);
		}

		/// <summary>
		/// A refused compliment request has no effect.
		/// </summary>
		public static void OnRequestComplimentFail(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
		}

		/// <summary>
		/// Only arguments involving a Diva in a romantic relationship have an effect. If both sims
		/// are divas, the actor is treated as the diva.
		/// </summary>
		public static void OnArgue(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim sim = null;
			Sim sim2 = null;
			if (actor.HasTrait(TraitNames.Diva))
			{
				sim = actor;
				sim2 = target;
			}
			else if (target.HasTrait(TraitNames.Diva))
			{
				sim = target;
				sim2 = actor;
			}
			if (sim != null && sim2 != null)
			{
				Relationship relationship = Relationship.Get(sim, sim2, false);
				if (relationship != null && relationship.AreRomantic())
				{
					float divaArgumentLTRPenalty = TraitTuning.DivaArgumentLTRPenalty;
					// The LTR type is read before and after the liking change so that the romance
					// feedback shown to both sims can compare the old and new relationship states.
					LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
					relationship.LTR.UpdateLiking(divaArgumentLTRPenalty);
					LongTermRelationshipTypes currentLTR2 = relationship.LTR.CurrentLTR;
					// The positive flag is true only when the tuned penalty is above zero; a
					// negative penalty reports the change as negative.
					SocialComponent.SetSocialFeedback(CommodityTypes.GetRomanceFeedback, sim, (double)divaArgumentLTRPenalty > 0.0, 0, currentLTR, currentLTR2);
					SocialComponent.SetSocialFeedback(CommodityTypes.GetRomanceFeedback, sim2, (double)divaArgumentLTRPenalty > 0.0, 0, currentLTR, currentLTR2);
					// A breakup is forced only if the relationship has not already fallen to
					// Enemies. It happens with the tuned 0 to 1 probability, and the diva
					// initiates it.
					if (relationship.LTR.CurrentLTR != LongTermRelationshipTypes.Enemies)
					{
						if (RandomUtil.RandomChance01(TraitTuning.DivaTraitSimChanceOfBreakingUpAfterArgument))
						{
							Sim.ForceSocial(sim, sim2, "Break Up", InteractionPriorityLevel.High, false);
						}
					}
				}
			}
		}

		public static void OnChaseMean(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Both chase variants share OnChaseCommon, so mean and playful chases have the same
			// result.
			SocialCallback.OnChaseCommon(actor, target, interaction, topic, i);
		}

		public static void OnChasePlay(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.OnChaseCommon(actor, target, interaction, topic, i);
		}

		private static void OnChaseCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only chasing a sim whose service is a mail carrier fires the chase-mailman event;
			// chasing anyone else fires nothing.
			if (target.Service is IMailCarrier)
			{
				EventTracker.SendEvent(EventTypeId.kChaseMailman, actor);
			}
		}

		public static void OnSellAlbumAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A sale pays the tuned album price, adds career XP and fires the sold-album event
			// with both sims.
			actor.ModifyFunds(ActiveCareer.ActiveCareers.SingerCareer.kSellAlbumPrice);
			actor.OccupationAsActiveCareer.UpdateXp(ActiveCareer.ActiveCareers.SingerCareer.kXPforSellingAlbum);
			EventTracker.SendEvent(EventTypeId.kSoldSingerAlbum, actor, target);
		}

		public static void OnSellAlbumReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A rejected sale still grants the smaller failure XP.
			actor.OccupationAsActiveCareer.UpdateXp(ActiveCareer.ActiveCareers.SingerCareer.kXPforSellingAlbumFail);
		}

		public static void OnGiveTrackMixAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The thank-you notification is shown for the target's object.
			string content = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:ThanksForCD", new object[0]);
			StyledNotification.Format text = new StyledNotification.Format(content, target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(text);
			actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.DJTurntable, Sim.GiveTrackMix.kGiveTrackMixDJSkill);
			EventTracker.SendEvent(EventTypeId.kGiveSimATrackMix, actor, target);
		}

		public static void OnSellRemixAlbumAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			int num = 0;
			// Cash comes from the interaction only when it is a SellRemixAlbum. Otherwise num
			// stays 0, no funds change, but the skill gain and both events still fire, and the
			// count event reports 0.
			Sim.SellRemixAlbum sellRemixAlbum = i as Sim.SellRemixAlbum;
			if (sellRemixAlbum != null)
			{
				num = sellRemixAlbum.GetCashForAlbum(actor);
				actor.ModifyFunds(num);
			}
			actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.DJTurntable, Sim.SellRemixAlbum.kSellRemixAlbumDJSkill);
			EventTracker.SendEvent(EventTypeId.kSellRemixAlbum, actor);
			EventTracker.SendEvent(new SellRemixAlbumEvent(EventTypeId.kMakeXSellingRemixAlbums, actor, num));
		}

		public static void OnTalkAboutDJSkillAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.DJTurntable, Sim.TalkAboutDJSkill.kTalkAboutDJSkillDJSkill);
			EventTracker.SendEvent(EventTypeId.kTalkAboutDJSkills, actor, target);
		}

		public static void CancelSteadyGig(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.OccupationAsPerformanceCareer.CancelSteadyGigOwnedBySim(target);
		}

		public static void GigAcceptTNS(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The actor is passed as the notification's format argument; the notification appears
			// only if the actor is selectable.
			actor.ShowTNSIfSelectable(TNSNames.GigTonightAcceptTNS, target, actor, new object[]
			{
				actor
			});
		}

		public static void GigRejectTNS(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.GigTonightRejectTNS, target, actor, new object[]
			{
				actor
			});
		}

		public static void OnRequestToJoinPerformanceCareerFinish(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OccupationNames occupationNames = OccupationNames.Undefined;
			// The occupation is chosen by an exact, case-sensitive match on the interaction name.
			// Any other name leaves it Undefined, which is still passed to CanAddActiveCareer.
			if (interaction.Equals("Ask To Join Magician Career"))
			{
				occupationNames = OccupationNames.MagicianCareer;
			}
			else if (interaction.Equals("Ask To Join PerformanceArtist Career"))
			{
				occupationNames = OccupationNames.PerformanceArtistCareer;
			}
			else if (interaction.Equals("Ask To Join Singer Career"))
			{
				occupationNames = OccupationNames.SingerCareer;
			}
			if (ActiveCareer.ActiveCareer.CanAddActiveCareer(actor.SimDescription, occupationNames))
			{
				// The occupation is acquired only if CanAddActiveCareer allows it for the actor's
				// description.
				AcquireOccupationParameters aop = new AcquireOccupationParameters(occupationNames, true, true);
				actor.AcquireOccupation(aop);
			}
		}

		public static void AskHowYouKickTheBucket(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ReactionTypes[] itemsAlreadyInList = new ReactionTypes[]
			{
				ReactionTypes.Shocked,
				ReactionTypes.ViewLike,
				ReactionTypes.ViewDistressed
			};
			List<ReactionTypes> list = new List<ReactionTypes>(itemsAlreadyInList);
			// One of the three reactions is picked at random and played toward the target, now or
			// later.
			ReactionTypes randomObjectFromList = RandomUtil.GetRandomObjectFromList<ReactionTypes>(list);
			InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
			bool[] gender = new bool[]
			{
				actor.IsFemale,
				target.IsFemale
			};
			actor.PlayReaction(randomObjectFromList, priority, target, ReactionSpeed.NowOrLater);
			// The death type text is looked up by the name of the target's DeathStyle enum value.
			// The genders of both sims select the localized message.
			actor.ShowTNSIfSelectable(LocalizeString(gender, "SimIsDiedFrom", new object[]
			{
				actor,
				target,
				Localization.LocalizeString(target.IsFemale, "Gameplay/DeathType:" + target.SimDescription.DeathStyle.ToString(), new object[0])
			}), StyledNotification.NotificationStyle.kSystemMessage, actor.ObjectId, target.ObjectId);
		}

		/// <summary>
		/// The forsake-fairy opportunity is cleared and then added again, so the target starts it
		/// fresh even if it was already active. Nothing happens if the target has no opportunity
		/// manager. The vampire, werewolf and witch callbacks below follow the same steps.
		/// </summary>
		public static void OnAskToForsakeFairyAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.OpportunityManager != null)
			{
				target.OpportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP7_ForsakeFairy);
				target.OpportunityManager.AddOpportunityNow(OpportunityNames.EP7_ForsakeFairy, true, false);
			}
		}

		public static void OnAskToForsakeVampireAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.OpportunityManager != null)
			{
				target.OpportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP7_ForsakeVampire);
				target.OpportunityManager.AddOpportunityNow(OpportunityNames.EP7_ForsakeVampire, true, false);
			}
		}

		public static void OnAskToForsakeWerewolfAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.OpportunityManager != null)
			{
				target.OpportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP7_ForsakeWerewolf);
				target.OpportunityManager.AddOpportunityNow(OpportunityNames.EP7_ForsakeWerewolf, true, false);
			}
		}

		public static void OnAskToForsakeWitchAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.OpportunityManager != null)
			{
				target.OpportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP7_ForsakeWitch);
				target.OpportunityManager.AddOpportunityNow(OpportunityNames.EP7_ForsakeWitch, true, false);
			}
		}

		public static void BitSim(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim sim = null;
			Sim sim2 = null;
			// A werewolf actor is the biter, so the target is the bitten sim; otherwise the actor
			// was bitten by the target. In this code sim is always the bitten sim and sim2 the
			// biter.
			if (actor.TraitManager.HasElement(TraitNames.LycanthropyWerewolf))
			{
				sim = target;
				sim2 = actor;
			}
			else
			{
				sim = actor;
				sim2 = target;
			}
			if (sim != null && sim2 != null)
			{
				// The biter and the bitten each see their own notification, naming both sims.
				sim2.ShowTNSIfSelectable(TNSNames.BitSimTNS, sim2, sim, new object[]
				{
					sim2,
					sim
				});
				sim.ShowTNSIfSelectable(TNSNames.BittenTNS, sim, sim2, new object[]
				{
					sim,
					sim2
				});
				EventTracker.SendEvent(EventTypeId.kGiveSimWerewolfCurse, sim2, sim);
				EventTracker.SendEvent(EventTypeId.kBitten, sim);
				EventTracker.SendEvent(EventTypeId.kAskForWerewolfCurse, sim);
				// The werewolf life event fires only if the bitten sim is not yet a werewolf and
				// does not already have OnceBittenTwiceShy. The buff is added after this check, so
				// a repeat bite while it lasts fires no life event.
				if (!sim.BuffManager.HasElement(BuffNames.OnceBittenTwiceShy) && !sim.OccultManager.HasOccultType(OccultTypes.Werewolf))
				{
					EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kWerewolfLifeEvent, sim2, sim, 0f));
				}
				sim.BuffManager.AddElement(BuffNames.OnceBittenTwiceShy, Origin.FromWerewolfBite);
			}
		}

		public static void AskForWerewolfCurse(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Asking for the curse only fires the event; no curse is given here.
			EventTracker.SendEvent(EventTypeId.kAskForWerewolfCurse, actor);
		}

		public static void OnWerewolfPlayFetchAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The fetch game is set up only when the social was neither cancelled nor rejected.
			if (!i.Cancelled && !i.IsRejected)
			{
				WerewolfPlayFetchJig werewolfPlayFetchJig = WerewolfPlayFetchJig.CreateInstance();
				if (werewolfPlayFetchJig != null)
				{
					werewolfPlayFetchJig.RegisterParticipants(actor, target);
					if (werewolfPlayFetchJig.PlaceJig(actor, target))
					{
                        // The jig is the target of the human fetch interaction and the actor
                        // performs it, with the actor's inherited priority.
                        InteractionInstance interaction2 = WerewolfPlayFetchJig.PlayFetchHumanInteraction.Singleton.CreateInstance(werewolfPlayFetchJig, actor, actor.InheritedPriority(), false, true);
						// If the interaction cannot be queued, the placed jig is destroyed so it
						// does not stay in the world without a user.
						if (!actor.InteractionQueue.AddNext(interaction2))
						{
							werewolfPlayFetchJig.Destroy();
							werewolfPlayFetchJig = null;
						}
					}
				}
			}
		}

		public static void OnWerewolfPlayFetchWithWandAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (!i.Cancelled && !i.IsRejected)
			{
				WerewolfPlayFetchJig werewolfPlayFetchJig = WerewolfPlayFetchJig.CreateInstance();
				if (werewolfPlayFetchJig != null)
				{
					werewolfPlayFetchJig.RegisterParticipants(actor, target);
					if (werewolfPlayFetchJig.PlaceJig(actor, target))
					{
						WerewolfPlayFetchJig.PlayFetchHumanInteraction interaction2 = WerewolfPlayFetchJig.PlayFetchHumanInteraction.Singleton.CreateInstance(werewolfPlayFetchJig, actor, actor.InheritedPriority(), false, true) as WerewolfPlayFetchJig.PlayFetchHumanInteraction;
                        // The wand is chosen with the actor's spellcasting skill, if the actor has
                        // one, and set as the thrown object.
                        MagicWand magicWand = MagicWand.GetWandToUse(actor, actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill);
						interaction2.ThrowingObject = magicWand;
						// If no wand is found or queueing fails, the jig is destroyed and no fetch
						// takes place.
						if (magicWand == null || !actor.InteractionQueue.AddNext(interaction2))
						{
							werewolfPlayFetchJig.Destroy();
							werewolfPlayFetchJig = null;
						}
					}
				}
			}
		}

		public static void OnWerewolfPlayFetchReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Unless the social was cancelled, a rejected fetch makes the target growl at the
			// actor. The growl is built from its social name and queued next on the target with
			// the original priority.
			if (!i.Cancelled)
			{
				SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Werewolf Growl At", new string[0], null, false);
				InteractionInstance interaction2 = definition.CreateInstance(actor, target, i.GetPriority(), false, true);
				target.InteractionQueue.AddNext(interaction2);
			}
		}
	}
}
