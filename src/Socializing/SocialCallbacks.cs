/*
 * Static social callbacks for pet interactions that the social system calls around a social
 * interaction. "Before" callbacks run first and often only install a setup or run-loop delegate on
 * the SocialInteractionA, which later configures the animation state machine once it exists.
 * "After" callbacks apply the results: motive changes, buffs, follow-up interactions, or stray
 * adoption. Commodity updates that a before callback begins on both the actor's interaction and
 * its linked target interaction are ended by the matching after callback, so the pairs must stay
 * in step. Cat-hiss reactions are picked from trait-weighted lists, written into state machine
 * parameters, and read back from those parameters when the social ends.
 */
namespace Sims3.Gameplay.Socializing
{
	using System;
	using System.Collections.Generic;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Objects;
	using Sims3.Gameplay.PetSystems;
	using Sims3.Gameplay.RealEstate;
	using Sims3.Gameplay.Skills;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.ThoughtBalloons;
	using Sims3.Gameplay.UI;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.UI;
	using Sims3.UI.CAS;
	using Sims3.UI.Controller;
	using Sims3.UI.Hud;
	using Sims3.SimIFace.CAS;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;

	public partial class SocialCallback
	{
		/// <summary>
		/// Defers the "isMean" parameter to PounceMeanSetJazzParams, then starts the pounce
		/// commodity updates. The updates run only when the interaction is a SocialInteractionA
		/// with a linked target instance. Both sides get fun and energy updates, and a
		/// young-adult-or-older actor also gets the hunting-skill update. OnAfterPounceMean ends
		/// exactly this set, using the same age test.
		/// </summary>
		public static void OnBeforePounceMean(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			(i as SocialInteractionA).PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(PounceMeanSetJazzParams);
			SocialInteractionA actorInteractionToModify = i as SocialInteractionA;
			if (actorInteractionToModify != null)
			{
				InteractionInstance targetInteractionToModify = i.LinkedInteractionInstance;
				if (targetInteractionToModify != null)
				{
					if (actor.SimDescription.YoungAdultOrAbove)
					{
						SkillManager manager = actor.SkillManager;
						// The HasElement check keeps the CatHunting skill element from being added
						// a second time on repeated pounces.
						if (!manager.HasElement(SkillNames.CatHunting))
						{
							manager.AddElement(SkillNames.CatHunting);
						}
						actorInteractionToModify.BeginCommodityUpdate(PetSocialTunables.kPounceMeanHuntingSkillCommodityUpdate, 1f);
					}
					actor.Motives.SetDecay(CommodityKind.Fun, true);
					target.Motives.SetDecay(CommodityKind.Fun, true);
					actorInteractionToModify.BeginCommodityUpdate(PetSocialTunables.kPounceMeanFunCommodityUpdate, 1f);
					actorInteractionToModify.BeginCommodityUpdate(PetSocialTunables.kPounceMeanEnergyCommodityUpdate, 1f);
					targetInteractionToModify.BeginCommodityUpdate(PetSocialTunables.kPounceMeanFunCommodityUpdate, 1f);
					targetInteractionToModify.BeginCommodityUpdate(PetSocialTunables.kPounceMeanEnergyCommodityUpdate, 1f);
				}
			}
		}

		/// <summary>
		/// Runs as the PostGetStateMachineCallback, once mCurrentStateMachine has been obtained.
		/// For that reason the parameter is set here and not directly in OnBeforePounceMean.
		/// </summary>
		public static void PounceMeanSetJazzParams(SocialInteractionA i)
		{
			StateMachineClient smc = i.mCurrentStateMachine;
			smc.SetParameter("isMean", true);
		}

		/// <summary>
		/// Ends the play-pounce updates in the same shape as the mean variant. The hunting-skill
		/// update is ended only for a young-adult-or-older actor, and the linked target side only
		/// has fun and energy ended.
		/// </summary>
		public static void OnAfterPouncePlay(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			i.EndCommodityUpdate(PetSocialTunables.kPouncePlayFunCommodityUpdate, true);
			i.EndCommodityUpdate(PetSocialTunables.kPouncePlayEnergyCommodityUpdate, true);
			if (actor.SimDescription.YoungAdultOrAbove)
			{
				i.EndCommodityUpdate(PetSocialTunables.kPouncePlayHuntingSkillCommodityUpdate, true);
			}
			InteractionInstance targetInteractionToModify = i.LinkedInteractionInstance;
			if (targetInteractionToModify != null)
			{
				targetInteractionToModify.EndCommodityUpdate(PetSocialTunables.kPouncePlayFunCommodityUpdate, true);
				targetInteractionToModify.EndCommodityUpdate(PetSocialTunables.kPouncePlayEnergyCommodityUpdate, true);
			}
		}

		public static void OnAfterPounceMean(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			i.EndCommodityUpdate(PetSocialTunables.kPounceMeanFunCommodityUpdate, true);
			i.EndCommodityUpdate(PetSocialTunables.kPounceMeanEnergyCommodityUpdate, true);
			if (actor.SimDescription.YoungAdultOrAbove)
			{
				i.EndCommodityUpdate(PetSocialTunables.kPounceMeanHuntingSkillCommodityUpdate, true);
			}
			InteractionInstance targetInteractionToModify = i.LinkedInteractionInstance;
			if (targetInteractionToModify != null)
			{
				targetInteractionToModify.EndCommodityUpdate(PetSocialTunables.kPounceMeanFunCommodityUpdate, true);
				targetInteractionToModify.EndCommodityUpdate(PetSocialTunables.kPounceMeanEnergyCommodityUpdate, true);
			}
			// Every mean pounce ends by putting a FightPet between the same two sims on the
			// actor's queue. It uses High priority and copies the original's autonomous flag.
			Sim.FightPet fightPet = Sim.FightPet.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.High), i.Autonomous, true) as Sim.FightPet;
			actor.InteractionQueue.AddNextIfPossible(fightPet);
		}

		/// <summary>
		/// Only installs RubBellyJazzInit; a non-SocialInteractionA instance gets no jazz setup.
		/// </summary>
		public static void RubBellyBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialInteractionA actorInteractionToModify = i as SocialInteractionA;
			if (actorInteractionToModify != null)
			{
				actorInteractionToModify.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(RubBellyJazzInit);
			}
		}

		/// <summary>
		/// Either side can start a belly rub, so the dog-species sim is found first. If the actor
		/// is a dog species, "StartedByDog" is true and the actor's traits are read. Otherwise the
		/// target's traits are read. Example: a human actor and a dog target give StartedByDog
		/// false, and IsLazy/IsHyper come from the dog target. IsLazy is true for either LazyPet or
		/// LazyHorse.
		/// </summary>
		public static void RubBellyJazzInit(SocialInteractionA ii)
		{
			bool standingPetStarted = ii.Actor.IsADogSpecies;
			TraitManager lazyManager = standingPetStarted ? ii.Actor.TraitManager : ii.Target.TraitManager;
			ii.mCurrentStateMachine.SetParameter("StartedByDog", standingPetStarted);
			ii.mCurrentStateMachine.SetParameter("IsLazy", lazyManager.HasAnyElement(new TraitNames[] { TraitNames.LazyPet, TraitNames.LazyHorse }));
			ii.mCurrentStateMachine.SetParameter("IsHyper", lazyManager.HasElement(TraitNames.HyperPet));
		}

		public static void RubBellyAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Uses the same choice as RubBellyJazzInit: the actor if it is a dog species, else the
			// target. That sim gets the LovedPet buff and a random chance to stretch after the
			// interaction.
			Sim loveMultiplierSim = actor.IsADogSpecies ? actor : target;
			loveMultiplierSim.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromBellyRub);
			if (RandomUtil.RandomChance(kRubBellyChanceStretch))
			{
				loveMultiplierSim.PlayReaction(ReactionTypes.Stretch, ReactionSpeed.AfterInteraction);
			}
		}

		/// <summary>
		/// Gives the actor's menu label. A dog-species actor is the one being rubbed, so it sees
		/// "HaveBellyRubbed"; any other actor sees "RubBelly". The actor's gender selects the
		/// localized form.
		/// </summary>
		public static string RubBellyTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			if (actor.IsADogSpecies)
			{
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:HaveBellyRubbed", new object[0x0]);
			}
			return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:RubBelly", new object[0x0]);
		}

		/// <summary>
		/// The passive counterpart of RubBellyTextFunction. The species test and gender come from
		/// the target instead of the actor.
		/// </summary>
		public static string RubBellyPassiveTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			if (target.IsADogSpecies)
			{
				return Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/Socializing/Action:HaveBellyRubbed", new object[0x0]);
			}
			return Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/Socializing/Action:RubBelly", new object[0x0]);
		}

		/// <summary>
		/// Only dog species get the puppies wording; every other actor, not only cats, gets the
		/// kittens wording.
		/// </summary>
		public static string PetWoohooTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			if (actor.IsADogSpecies)
			{
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:TryForPuppies", new object[0x0]);
			}
			return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:TryForKittens", new object[0x0]);
		}

		public static void LickSimBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialInteractionA actorInteractionToModify = i as SocialInteractionA;
			if (actorInteractionToModify != null)
			{
				actorInteractionToModify.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(LickSimJazzInit);
			}
		}

		/// <summary>
		/// Hooks sound and slobber effects to script events in the state machine. Persistent
		/// handlers stay registered for the whole run instead of firing once. The two slobber
		/// handlers are added only when the actor has the PiggyPet trait.
		/// </summary>
		public static void LickSimJazzInit(SocialInteractionA ii)
		{
			ii.mCurrentStateMachine.AddPersistentScriptEventHandler(0x3e9, new SacsEventHandler(ii.Actor.OnPlayLickSimSoundFX));
			if (ii.Actor.HasTrait(TraitNames.PiggyPet))
			{
				ii.mCurrentStateMachine.AddPersistentScriptEventHandler(0x65, new SacsEventHandler(ii.Actor.OnPlayLickSimSlobberFX1));
				ii.mCurrentStateMachine.AddPersistentScriptEventHandler(0x66, new SacsEventHandler(ii.Actor.OnPlayLickSimSlobberFX2));
			}
		}

		/// <summary>
		/// Raises the actor's Fun by kLickSimFunGain and the target's Hygiene by
		/// kLickSimHygieneGain. Each new value is computed as the current value plus the tunable.
		/// </summary>
		public static void LickSimAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Fun decay is switched on before the value is written and switched off right after.
			// Hygiene on the target is written without touching decay.
			actor.Motives.SetDecay(CommodityKind.Fun, true);
			actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + kLickSimFunGain);
			actor.Motives.SetDecay(CommodityKind.Fun, false);
			target.Motives.SetValue(CommodityKind.Hygiene, target.Motives.GetValue(CommodityKind.Hygiene) + kLickSimHygieneGain);
		}

		/// <summary>
		/// Installs BrushPetJazzInit, then handles a horse target before brushing starts. The mount
		/// side is read from a SocialJigTwoPersonMountHorse jig when one is in use, so the unsaddle
		/// animation matches the side the actor stands on. Without that jig the left side defaults
		/// to false.
		/// </summary>
		public static void BrushPetBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialInteractionA actorInteractionToModify = i as SocialInteractionA;
			if (actorInteractionToModify != null)
			{
				actorInteractionToModify.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(BrushPetJazzInit);
			}
			bool isLeftSide = false;
			SocialJigTwoPersonMountHorse mountHorse = actorInteractionToModify.SocialJig as SocialJigTwoPersonMountHorse;
			if (mountHorse != null)
			{
				isLeftSide = mountHorse.UsingLeftSide;
			}
			// A horse in any outfit category other than Everyday goes through
			// Saddle.AnimateAndUnsaddleHorse before being brushed.
			if ((target.IsHorse) && (target.CurrentOutfitCategory != OutfitCategories.Everyday))
			{
				Saddle.AnimateAndUnsaddleHorse(actor, target, isLeftSide);
			}
		}

		/// <summary>
		/// Creates the brush prop: the horse brush for horses and the small-pet brush otherwise.
		/// The prop is created out of the world and kept in PropActor.
		/// </summary>
		public static void BrushPetJazzInit(SocialInteractionA ii)
		{
			string propName = (!ii.Target.IsHorse) ? "accessoryPetBrushSmallPets" : "accessoryPetBrushHorse";
			ii.PropActor = GlobalFunctions.CreateProp(propName, ProductVersion.EP5, Vector3.OutOfWorld, 0x0, Vector3.UnitZ);
			ObjectGuid propActor = ii.PropActor;
			// The prop is bound to the "brush" actor slot only when creation returned a valid
			// guid. With an invalid guid the animation runs without a brush prop.
			if (propActor != ObjectGuid.InvalidObjectGuid)
			{
				ii.mCurrentStateMachine.SetPropActor("brush", propActor);
			}
			if (ii.Target.IsHorse)
			{
				// For horses the mirroring flag comes from the horse jig, so the animation matches
				// the side chosen when the jig was set up.
				ii.mCurrentStateMachine.SetParameter("IsMirrored", (ii.SocialJig as SocialJigTwoPersonMountHorse).IsMirrored);
			}
		}

		/// <summary>
		/// Raises the target's hygiene by kBrushPetHygieneGain and adds both the LovedPet and
		/// Brushed buffs. Cats also have their hairball count changed by
		/// kBrushPetHairballCountDelta.
		/// </summary>
		public static void BrushPetAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.Motives.ChangeValue(CommodityKind.Hygiene, (float)kBrushPetHygieneGain);
			target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromBeingBrushed);
			target.BuffManager.AddElement(BuffNames.Brushed, Origin.FromBeingBrushed);
			if (target.IsCat)
			{
				target.SimDescription.CatManager.ChangeHairballCount(kBrushPetHairballCountDelta);
			}
		}

		/// <summary>
		/// Looks for the closest box stall that SocialTest reports as available for the pair. With
		/// no stall the callback quietly does nothing. Otherwise both horses are handed to the
		/// stall with the original interaction's priority, autonomy and cancellability.
		/// </summary>
		public static void OnHorseWooHoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			IBoxStall boxStall = SocialTest.GetClosestAvailableBoxStallForWooHoo(actor, target);
			if (boxStall == null)
			{
				return;
			}
			boxStall.PushHorsesToWooHooInside(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
		}

		/// <summary>
		/// Defers reaction selection to CatHissSetJazzParams, which needs the live state machine.
		/// </summary>
		public static void OnBeforeCatHiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			(i as SocialInteractionA).PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(CatHissSetJazzParams);
		}

		/// <summary>
		/// Picks how the target reacts to the hiss and exposes the choice as one true boolean among
		/// the species' reaction parameters. Species are tested in order: cat, dog species, horse,
		/// human. A target matching none of these gets no parameters set. Only the cat and dog
		/// branches can set "IsFightReaction". All four branches can set "IsChaseReaction", which
		/// OnAfterCatHiss reads back.
		/// </summary>
		public static void CatHissSetJazzParams(SocialInteractionA i)
		{
			StateMachineClient smc = i.mCurrentStateMachine;
			Sim target = i.Target;
			TraitManager traitMgr = target.TraitManager;
			List<float> reactionWeights = new List<float>();
			int reactionChoiceIndex = -0x1;
			if (target.IsCat)
			{
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kCatHissOverrideTraits, PetSocialTunables.kCatHissOverrideWeights, PetSocialTunables.kCatHissBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kCatIgnoreOverrideTraits, PetSocialTunables.kCatIgnoreOverrideWeights, PetSocialTunables.kCatIgnoreBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kCatCowerOverrideTraits, PetSocialTunables.kCatCowerOverrideWeights, PetSocialTunables.kCatCowerBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kCatFightOverrideTraits, PetSocialTunables.kCatFightOverrideWeights, PetSocialTunables.kCatFightBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kCatChaseOverrideTraits, PetSocialTunables.kCatChaseOverrideWeights, PetSocialTunables.kCatChaseBaseWeight));
				// Each weight's position in the list is the index compared below. Reordering the
				// Add calls without reordering the SetParameter lines would map reactions to the
				// wrong parameters.
				reactionChoiceIndex = RandomUtil.GetWeightedIndex(reactionWeights.ToArray());
				smc.SetParameter("IsHissReaction", reactionChoiceIndex == 0x0);
				smc.SetParameter("IsIgnoreReaction", reactionChoiceIndex == 0x1);
				smc.SetParameter("IsCowerReaction", reactionChoiceIndex == 0x2);
				smc.SetParameter("IsFightReaction", reactionChoiceIndex == 0x3);
				smc.SetParameter("IsChaseReaction", reactionChoiceIndex == 0x4);
			}
			else if (target.IsADogSpecies)
			{
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogGrowlOverrideTraits, PetSocialTunables.kDogGrowlOverrideWeights, PetSocialTunables.kDogGrowlBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogBarkOverrideTraits, PetSocialTunables.kDogBarkOverrideWeights, PetSocialTunables.kDogBarkBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogIgnoreOverrideTraits, PetSocialTunables.kDogIgnoreOverrideWeights, PetSocialTunables.kDogIgnoreBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogCowerOverrideTraits, PetSocialTunables.kDogCowerOverrideWeights, PetSocialTunables.kDogCowerBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogFightOverrideTraits, PetSocialTunables.kDogFightOverrideWeights, PetSocialTunables.kDogFightBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kDogChaseOverrideTraits, PetSocialTunables.kDogChaseOverrideWeights, PetSocialTunables.kDogChaseBaseWeight));
				reactionChoiceIndex = RandomUtil.GetWeightedIndex(reactionWeights.ToArray());
				smc.SetParameter("IsGrowlReaction", reactionChoiceIndex == 0x0);
				smc.SetParameter("IsBarkReaction", reactionChoiceIndex == 0x1);
				smc.SetParameter("IsIgnoreReaction", reactionChoiceIndex == 0x2);
				smc.SetParameter("IsCowerReaction", reactionChoiceIndex == 0x3);
				smc.SetParameter("IsFightReaction", reactionChoiceIndex == 0x4);
				smc.SetParameter("IsChaseReaction", reactionChoiceIndex == 0x5);
			}
			else if (target.IsHorse)
			{
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHorseFlickTailOverrideTraits, PetSocialTunables.kHorseFlickTailOverrideWeights, PetSocialTunables.kHorseFlickTailBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHorseSnortStompOverrideTraits, PetSocialTunables.kHorseSnortStompOverrideWeights, PetSocialTunables.kHorseSnortStompBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHorseChaseOverrideTraits, PetSocialTunables.kHorseChaseOverrideWeights, PetSocialTunables.kHorseChaseBaseWeight));
				reactionChoiceIndex = RandomUtil.GetWeightedIndex(reactionWeights.ToArray());
				smc.SetParameter("IsFlickTailReaction", reactionChoiceIndex == 0x0);
				smc.SetParameter("IsSnortStompReaction", reactionChoiceIndex == 0x1);
				smc.SetParameter("IsChaseReaction", reactionChoiceIndex == 0x2);
			}
			else if (target.IsHuman)
			{
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanIgnoreOverrideTraits, PetSocialTunables.kHumanIgnoreOverrideWeights, PetSocialTunables.kHumanIgnoreBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanRecoilOverrideTraits, PetSocialTunables.kHumanRecoilOverrideWeights, PetSocialTunables.kHumanRecoilBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanLaughOverrideTraits, PetSocialTunables.kHumanLaughOverrideWeights, PetSocialTunables.kHumanLaughBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanShooOverrideTraits, PetSocialTunables.kHumanShooOverrideWeights, PetSocialTunables.kHumanShooBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanScoldOverrideTraits, PetSocialTunables.kHumanScoldOverrideWeights, PetSocialTunables.kHumanScoldBaseWeight));
				reactionWeights.Add(GetCatHissReactionWeight(traitMgr, PetSocialTunables.kHumanChaseOverrideTraits, PetSocialTunables.kHumanChaseOverrideWeights, PetSocialTunables.kHumanChaseBaseWeight));
				reactionChoiceIndex = RandomUtil.GetWeightedIndex(reactionWeights.ToArray());
				smc.SetParameter("IsIgnoreReaction", reactionChoiceIndex == 0x0);
				smc.SetParameter("IsRecoilReaction", reactionChoiceIndex == 0x1);
				smc.SetParameter("IsLaughReaction", reactionChoiceIndex == 0x2);
				smc.SetParameter("IsShooReaction", reactionChoiceIndex == 0x3);
				smc.SetParameter("IsScoldReaction", reactionChoiceIndex == 0x4);
				smc.SetParameter("IsChaseReaction", reactionChoiceIndex == 0x5);
			}
		}

		/// <summary>
		/// Returns the highest override weight among the traits the sim has, or baseWeight if none
		/// apply. traits and weights are indexed in step, so weights must be at least as long as
		/// traits. Example: traits [A, B], weights [3, 5], base 1, sim has only A. At i=0, 3 &gt; 0
		/// and A is held, so max becomes 3. At i=1, 5 &gt; 3 but B is missing, so it is skipped.
		/// The result is 3. A sim with neither trait returns 1.
		/// </summary>
		private static float GetCatHissReactionWeight(TraitManager traitManager, TraitNames[] traits, float[] weights, float baseWeight)
		{
			float maxWeight = 0f;
			bool foundTrait = false;
			for (int i = 0; i < traits.Length; i++)
			{
				// The weight test runs first, so HasElement is queried only for weights that would
				// raise the maximum. An override weight of zero or below can never apply, and its
				// trait falls back to the base weight.
				if (weights[i] > maxWeight && traitManager.HasElement(traits[i]))
				{
					maxWeight = weights[i];
					foundTrait = true;
				}
			}
			if (!foundTrait)
			{
				return baseWeight;
			}
			return maxWeight;
		}

		/// <summary>
		/// Always sends the kHissAt event first. A deer target is startled through DeerManager
		/// instead of using state machine results. For any other target the reaction chosen in
		/// CatHissSetJazzParams is read back from the state machine parameters. If no state machine
		/// is present, the callback stops after the event.
		/// </summary>
		public static void OnAfterCatHiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kHissAt, actor, target);
			if (target.IsDeer)
			{
				DeerManager.PushStartleBehavior(target, actor);
			}
			else
			{
				StateMachineClient smc = i.mCurrentStateMachine;
				if (smc == null)
				{
					return;
				}
				bool isChaseReaction = smc.GetParameterBool("IsChaseReaction");
				bool isFightReaction = smc.GetParameterBool("IsFightReaction");
				if (isChaseReaction)
				{
					// Chase wins over fight when both are read. Chase is queued for every species
					// that can set the parameter. It copies the original interaction's priority,
					// autonomy and cancellability.
					Sim.ChaseMean chaseMean = Sim.ChaseMean.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Sim.ChaseMean;
					actor.InteractionQueue.AddNextIfPossible(chaseMean);
				}
				else if (isFightReaction)
				{
					// Fight is only queued for dog-species or cat targets, matching the branches
					// that can set IsFightReaction.
					if (target.IsADogSpecies || target.IsCat)
					{
						Sim.FightPet fightPet = Sim.FightPet.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Sim.FightPet;
						actor.InteractionQueue.AddNextIfPossible(fightPet);
					}
				}
			}
		}

		/// <summary>
		/// Adoption runs only if the household accepts the stray's species; otherwise nothing
		/// happens and no message is shown. After the player confirms, a selectable actor is asked
		/// to rename the pet, and the pet takes the actor's last name. The stray buff, adoption
		/// state and stray pool entry are then cleared before the pet joins the household.
		/// </summary>
		public static void OnStrayPetAdopted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Household household = actor.Household;
			if (household.CanAddSpeciesToHousehold(target.SimDescription.Species))
			{
				if (TwoButtonDialog.Show(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptionConfirmation", new object[] {
									actor,
									target
								}), LocalizationHelper.Yes, LocalizationHelper.No))
				{
					if (actor.IsSelectable)
					{
						string title = Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptStrayNameTitle", new object[0x0]);
						string msg = Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptStrayNameDescription", new object[0x0]);
						// The name prompt offers the current first name as its default and
						// enforces CAS's maximum name length and Sim-name validation.
						target.SimDescription.FirstName = StringInputDialog.Show(title, msg, target.SimDescription.FirstName, CASBasics.GetMaxNameLength(), StringInputDialog.Validation.SimNameText);
					}
					target.SimDescription.LastName = actor.SimDescription.LastName;
					actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString("Gameplay/Actors/Sim/StrayPets:AdoptionAcceptedTNS", new object[] {
									target,
									actor.Household.Name
								}), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, target.ObjectId, "sting_pet_adopt");
					target.BuffManager.RemoveElement(BuffNames.StrayPet);
					Relationship.CheckAddHumanParentFlagOnAdoption(actor, target);
					PetAdoption.PetAdoptionEnd(target, actor, true);
					// The pool is chosen by species: cats leave the StrayCat pool and any other
					// target leaves the StrayDog pool.
					PetPoolManager.RemovePet(target.IsCat ? PetPoolType.StrayCat : PetPoolType.StrayDog, target.SimDescription, true);
					// Joining the household comes last, after the stray buff is removed and the
					// pet has left the stray pool.
					household.AddSim(target);
				}
				else
				{
					// Declining only shows a negative notification; the stray keeps its buff and
					// stays in its pool.
					actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Actors/Sim/StrayPets:AdoptionDeclinedTNS", new object[] {
									target,
									actor.Household.Name
								}), Sims3.UI.StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, target.ObjectId);
				}
			}
		}

		/// <summary>
		/// Shows a dislike balloon with the actor's thumbnail over the shooed target. A target with
		/// the StrayPet buff has that buff's mTimeoutCount set to zero. A target without it is sent
		/// home directly.
		/// </summary>
		public static void OnStrayPetShooed(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData shooedBalloonData = new ThoughtBalloonManager.BalloonData(actor.GetThumbnailKey());
			shooedBalloonData.LowAxis = ThoughtBalloonAxis.kDislike;
			shooedBalloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
			target.ThoughtBalloonManager.ShowBalloon(shooedBalloonData);
			BuffInstance strayPetBuffInstance = target.BuffManager.GetElement(BuffNames.StrayPet);
			if (strayPetBuffInstance != null)
			{
				strayPetBuffInstance.mTimeoutCount = 0f;
			}
			else
			{
				Sim.MakeSimGoHome(target, false);
			}
		}

		public static void OnBeforePetGroom(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			(i as SocialInteractionA).RunLoopCallback = new SocialInteractionA.SocialInteractionRunLoopCallback(PetGroomRunLoopCallback);
		}

		/// <summary>
		/// Runs on each loop tick of a pet groom. Returning false is the stop result this callback
		/// produces; true keeps grooming. A cat target also charges the actor's hairball count in
		/// fixed time steps.
		/// </summary>
		public static bool PetGroomRunLoopCallback(SocialInteractionA i)
		{
			Sim target = i.Target;
			Sim.PetGroom petGroomInteraction = i as Sim.PetGroom;
			// The while loop catches up on elapsed time in fixed steps instead of once per tick.
			// Example: frequency 30 and 75 minutes elapsed. The first pass moves the timestamp to
			// 30 (45 remain, 45 > 30), and the second moves it to 60 (15 remain, stop). The count
			// changes twice.
			while (target.IsCat && SimClock.ElapsedTime(TimeUnit.Minutes, petGroomInteraction.LastHairballIncreaseTime) > PetSocialTunables.kPetGroomHairballIncreaseFrequencySimMinutes)
			{
				petGroomInteraction.LastHairballIncreaseTime = SimClock.Add(petGroomInteraction.LastHairballIncreaseTime, TimeUnit.Minutes, PetSocialTunables.kPetGroomHairballIncreaseFrequencySimMinutes);
				i.Actor.SimDescription.CatManager.ChangeHairballCount(PetSocialTunables.kPetGroomHairballDelta);
			}
			// An adult-or-older target gains hygiene every tick and stops once the minimum
			// duration has passed with hygiene at maximum. Younger targets gain no hygiene and
			// stop after the larger of the minimum and child durations. Example: 10 and 20 stop a
			// young target after more than 20 minutes.
			if (target.SimDescription.AdultOrAbove)
			{
				Motives targetMotives = target.Motives;
				targetMotives.ChangeValue(CommodityKind.Hygiene, PetSocialTunables.kPetGroomHygieneDelta);
				if (SimClock.ElapsedTime(TimeUnit.Minutes, petGroomInteraction.mLoopStartTime) > PetSocialTunables.kPetGroomMinimumDurationSimMinutes && targetMotives.IsMax(CommodityKind.Hygiene))
				{
					return false;
				}
			}
			else if (SimClock.ElapsedTime(TimeUnit.Minutes, petGroomInteraction.mLoopStartTime) > Math.Max(PetSocialTunables.kPetGroomMinimumDurationSimMinutes, PetSocialTunables.kPetGroomChildPetGroomDurationSimMinutes))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The roll is made once per hug. On success, each sim shows a balloon with the other's
		/// thumbnail; on failure, neither does.
		/// </summary>
		public static void PreHugHorse(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (!RandomUtil.RandomChance01(PetSocialTunables.kHugHorseChanceOfThoughtBalloons))
			{
				return;
			}
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(target.GetThumbnailKey());
			actor.ThoughtBalloonManager.ShowBalloon(balloonData);
			ThoughtBalloonManager.BalloonData balloonData2 = new ThoughtBalloonManager.BalloonData(actor.GetThumbnailKey());
			target.ThoughtBalloonManager.ShowBalloon(balloonData2);
		}
	}
}
