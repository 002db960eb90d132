/*
 * Holds the static social callbacks for pet, horse and deer interactions, all with the shared
 * actor, target, interaction name, topic and instance signature. Before-callbacks mostly attach a
 * later hook to a SocialInteractionA: either a PostGetStateMachineCallback that sets animation
 * parameters or script-event handlers once the state machine exists, or a PostLoopCallback that
 * closes work started earlier. After, accept, failure and reject callbacks then apply motive, buff
 * and relationship changes, send events, show notifications or push follow-up interactions. The
 * tug-of-war and pounce-play paths begin commodity updates on both the instance and its linked
 * instance, which the two participants share.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
        #region Bath
        /// <summary>
        /// Runs only when the instance is a PushBathOnLargeDog. It uses the tub already on the
        /// interaction, or else searches for the closest bathtub to the target (not the actor) that
        /// passes VerifyBathtubForPet. If no tub is found, it returns and no bath is pushed. Once a
        /// tub is known, the bath is queued through the tub itself, with the interaction passed
        /// along.
        /// </summary>
        public static void OnBatheLargeAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.PushBathOnLargeDog interaction2 = i as Sim.PushBathOnLargeDog;
            if (interaction2 != null)
            {
                if (interaction2.Tub == null)
                {
                    Lot lot = actor.LotCurrent;
                    // The found tub is stored back on the interaction, so later code sees the same
                    // tub.
                    interaction2.Tub = GlobalFunctions.GetClosestObject<IBathtub>(target, true, true, null, new GlobalFunctions.FindObjectValidityTest(SocialCallback.VerifyBathtubForPet));
                    if (interaction2.Tub == null)
                    {
                        return;
                    }
                }
                interaction2.Tub.PushBathInteraction(actor, target, interaction2);
            }
        }

        /// <summary>
        /// When the bath is refused, the target routes away using the first two entries of the
        /// tunable radius array, and takes the priority, autonomy and cancel setting of the refused
        /// interaction.
        /// </summary>
        public static void OnBatheLargeFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            float[] kRejectBathRunAwayRadii = Sim.PushBathOnLargeDog.kRejectBathRunAwayRadius;
            target.RouteAway(kRejectBathRunAwayRadii[0], kRejectBathRunAwayRadii[1], true, i.GetPriority(), i.Autonomous, i.CancellableByPlayer, true, RouteDistancePreference.PreferNearestToRouteOrigin);
        }

        /// <summary>
        /// Validity test used by the tub search. It rejects a null object and any object whose
        /// Repairable part reports Broken, and accepts everything else. The ref score is never
        /// changed, so this test does not rank the tubs that pass.
        /// </summary>
        public static bool VerifyBathtubForPet(IGameObject tubToCheck, ref float score)
        {
            if (tubToCheck == null || (tubToCheck.Repairable != null && tubToCheck.Repairable.Broken))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Play With Cat Toy
        /// <summary>
        /// Hands the accepted social straight to the toy on the interaction, which pushes the play
        /// interaction for actor and target.
        /// </summary>
        public static void OnPlayWithCatToyWallDancerAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.PlayWithCatToyWallDancer interaction2 = i as Sim.PlayWithCatToyWallDancer;
            interaction2.Toy.PushPlayWithInteraction(actor, target, interaction2);
        }
        #endregion

        #region Tug
        /// <summary>
        /// Acts only when the instance is a SocialInteractionA with ActionData and a linked
        /// instance, meaning the other participant's side. It registers TugOfWarPostLoopCallback
        /// and starts the tug-of-war energy update at rate 1 on the linked instance. The post-loop
        /// callback ends that same update, so both must stay paired.
        /// </summary>
        public static void TugOfWarBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA siA = i as SocialInteractionA;
            if (siA != null)
            {
                ActionData ad = siA.ActionData;
                if (ad != null)
                {
                    InteractionInstance linkedInter = i.LinkedInteractionInstance;
                    if (linkedInter != null)
                    {
                        siA.PostLoopCallback = TugOfWarPostLoopCallback;
                        linkedInter.BeginCommodityUpdate(kTugOfWarEnergyCommodityUpdate, 1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// If there is no linked instance, nothing here runs, and neither the energy update nor the
        /// fun rewards are applied.
        /// </summary>
        public static void TugOfWarPostLoopCallback(InteractionInstance i)
        {
            InteractionInstance linkedInter = i.LinkedInteractionInstance;
            if (linkedInter != null)
            {
                // Ends the energy update that TugOfWarBeforeCallback started on the linked
                // instance.
                linkedInter.EndCommodityUpdate(kTugOfWarEnergyCommodityUpdate, true);

                Sim actor = (i.InstanceActor as Sim);
                if (actor != null)
                {
                    // Fun decay is switched on before the one-off gain and switched off after it.
                    // The same bracket is used for the target below.
                    actor.Motives.SetDecay(CommodityKind.Fun, true);
                    // Adds a flat amount to the current value, so with Fun at 20 and a gain of 10
                    // the new value is 30. The Sim actor and the pet target each use their own
                    // tunable.
                    actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + PetSocialTunables.kSimFunGainFromPlayingTugOfWar);
                    actor.Motives.SetDecay(CommodityKind.Fun, false);
                }

                Sim targetSim = (i.Target as Sim);
                if (targetSim != null)
                {
                    targetSim.Motives.SetDecay(CommodityKind.Fun, true);
                    targetSim.Motives.SetValue(CommodityKind.Fun, targetSim.Motives.GetValue(CommodityKind.Fun) + PetSocialTunables.kPetFunGainFromPlayingTugOfWar);
                    targetSim.Motives.SetDecay(CommodityKind.Fun, false);
                }
            }
        }
        #endregion

        #region Nuzzle
        /// <summary>
        /// Defers the work until the social's state machine exists, where NuzzleJazzInit can attach
        /// event handlers.
        /// </summary>
        public static void NuzzleBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA siA = i as SocialInteractionA;
            if (siA != null)
            {
                siA.PostGetStateMachineCallback = NuzzleJazzInit;
            }
        }

        /// <summary>
        /// For each participant with the PiggyPet trait, it hooks two persistent script events to
        /// that Sim's drool and spit-up effects. Events 101 and 102 go to the actor's handlers and
        /// 103 and 104 to the target's, so when both have the trait, all four are registered.
        /// </summary>
        public static void NuzzleJazzInit(SocialInteractionA ii)
        {
            if (ii.Actor.HasTrait(TraitNames.PiggyPet))
            {
                ii.mCurrentStateMachine.AddPersistentScriptEventHandler(
                    101u, ii.Actor.OnPlayNuzzleSlobberFXDrool);
                ii.mCurrentStateMachine.AddPersistentScriptEventHandler(
                    102u, ii.Actor.OnPlayNuzzleSlobberFXSpitUp);
            }
            if (ii.Target.HasTrait(TraitNames.PiggyPet))
            {
                ii.mCurrentStateMachine.AddPersistentScriptEventHandler(
                    103u, ii.Target.OnPlayNuzzleSlobberFXDrool);
                ii.mCurrentStateMachine.AddPersistentScriptEventHandler(
                    104u, ii.Target.OnPlayNuzzleSlobberFXSpitUp);
            }
        }
        #endregion

        #region PraiseScold
        /// <summary>
        /// Acts only for a PraiseScoldPetFor instance whose target has a PetManager with a
        /// reinforcement manager; otherwise it returns before any effect. After reinforcing the
        /// trait, the tutorial lesson and a condition buff are always applied. The actor learns the
        /// trait only when this call makes the pet gain it.
        /// </summary>
        public static void OnPraiseScold(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.PraiseScoldPetFor interaction2 = i as Sim.PraiseScoldPetFor;
            if (interaction2 != null)
            {
                PetManager petManager = target.SimDescription.PetManager;
                if (petManager == null || !petManager.HasReinforcementManager)
                {
                    return;
                }
                // Must be read before ReinforceTrait runs. Comparing it with the state afterwards
                // is what detects a trait newly gained from this reinforcement.
                bool wasReinforced = target.HasTrait(interaction2.ReinforceTrait);
                PetReinforcementManager reinforceManager = petManager.GetPetReinforcementManager();
                reinforceManager.ReinforceTrait(actor, interaction2.ReinforceTrait, interaction2.IsPraise, true);
                if (!wasReinforced && target.HasTrait(interaction2.ReinforceTrait))
                {
                    // The learning step is skipped if there is no relationship, no info record
                    // about the target, or no Trait entry for the reinforced trait name.
                    Relationship relationship = Relationship.Get(actor, target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim learned = relationship.InformationAbout(target);
                        if (learned != null)
                        {
                            Trait t = TraitManager.GetTraitFromDictionary(interaction2.ReinforceTrait);
                            if (t != null)
                            {
                                learned.LearnTrait(t, actor.SimDescription, target.SimDescription, false, false);
                            }
                        }
                    }
                }
                Tutorialette.TriggerLesson(Lessons.ReinforcePet, actor);
                // Praise adds PetCondPositive and scold adds PetCondNegative. The reinforced
                // trait's value is cast to the Origin, so the buff carries which trait was
                // reinforced.
                target.BuffManager.AddElement((interaction2.IsPraise ? BuffNames.PetCondPositive : BuffNames.PetCondNegative), (Origin)interaction2.ReinforceTrait);
            }
        }
        #region Scold
        /// <summary>
        /// Registers ScoldJazzInitCallback to pick the animation pair once the state machine is
        /// available.
        /// </summary>
        public static void ScoldPetBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA siA = i as SocialInteractionA;
            if (siA != null)
            {
                siA.PostGetStateMachineCallback = ScoldJazzInitCallback;
            }
        }

        /// <summary>
        /// Picks the AnimX and AnimY clip pair from the actor's traits. The low-scold trait list is
        /// checked first, so an actor with traits from both lists gets the low clips. Within each
        /// branch, the mounted clips are used when the actor is riding the target.
        /// </summary>
        public static void ScoldJazzInitCallback(SocialInteractionA ii)
        {
            if (ii != null)
            {
                Sim actor = ii.Actor;
                Sim sim = ii.Target;
                string text = null;
                string text2 = null;
                if (actor.TraitManager.HasAnyElement(PetReinforcementManager.kTraitsForLowScold))
                {
                    if (actor.IsRiding(sim))
                    {
                        text = "a2a_soc_neutral_scoldLowMounted_neutral_neutral_x";
                        text2 = "a2a_soc_neutral_scoldLowMounted_neutral_neutral_y";
                    }
                    else
                    {
                        text = "a2a_soc_neutral_scoldLow_neutral_neutral_x";
                        text2 = "a2a_soc_neutral_scoldLow_neutral_neutral_y";
                    }
                }
                else if (actor.TraitManager.HasAnyElement(PetReinforcementManager.kTraitsForHighScold))
                {
                    if (actor.IsRiding(sim))
                    {
                        text = "a2a_soc_neutral_scoldHighMounted_neutral_neutral_x";
                        text2 = "a2a_soc_neutral_scoldHighMounted_neutral_neutral_y";
                    }
                    else
                    {
                        text = "a2a_soc_neutral_scoldHigh_neutral_neutral_x";
                        text2 = "a2a_soc_neutral_scoldHigh_neutral_neutral_y";
                    }
                }
                // An actor with neither trait list leaves both names null, so no parameter is set
                // and the state machine keeps its own values.
                if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
                {
                    ii.mCurrentStateMachine.SetParameter("AnimX", text);
                    ii.mCurrentStateMachine.SetParameter("AnimY", text2);
                }
            }
        }
        #endregion
        #endregion

        #region FeedTreat
        /// <summary>
        /// Defers to Sim.FeedTreat.FeedTreatJazzInit once the social's state machine has been
        /// obtained.
        /// </summary>
        public static void FeedTreatBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA siA = i as SocialInteractionA;
            if (siA != null)
            {
                siA.PostGetStateMachineCallback = Sim.FeedTreat.FeedTreatJazzInit;
            }
        }
        

        /// <summary>
        /// The actor gains Fun and the target gains Hunger, each by a flat tunable added to the
        /// current value. Fun decay is switched on and off for both, even though only the actor's
        /// Fun is changed.
        /// </summary>
        public static void FeedTreatAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.Motives.SetDecay(CommodityKind.Fun, true);
            target.Motives.SetDecay(CommodityKind.Fun, true);
            actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + SocialCallback.kFeedTreatFunGain);
            target.Motives.SetValue(CommodityKind.Hunger, target.Motives.GetValue(CommodityKind.Hunger) + SocialCallback.kFeedTreatHungerGain);
            actor.Motives.SetDecay(CommodityKind.Fun, false);
            target.Motives.SetDecay(CommodityKind.Fun, false);
            // Only cats and dogs with PiggyPet can be made nauseous. The base chance is scaled by
            // a multiplier that PetManager derives from the feeding actor.
            if (target.HasTrait(TraitNames.PiggyPet) && (target.IsCat || target.IsADogSpecies))
            {
                if (RandomUtil.RandomChance(SocialCallback.kFeedTreatChanceHack * PetManager.GetSkittishPetNausousMultiplier(actor)))
                {
                    target.BuffManager.AddElement(BuffNames.NauseousPet, Origin.FromEatingTooFast);
                    target.PlayReaction(ReactionTypes.Hack, ReactionSpeed.AfterInteraction);
                }
            }
            // The ICanHaz buff is removed on every successful feeding, whether or not nausea was
            // rolled.
            target.BuffManager.RemoveElement(BuffNames.ICanHaz);
        }

        /// <summary>
        /// Only shows a notification explaining the refusal; it has no other effect. The skittish
        /// check comes first and uses its own hunger threshold. A skittish pet at or below that
        /// threshold falls through to the general not-hungry check. If neither threshold is
        /// exceeded, no message is shown.
        /// </summary>
        public static void FeedTreatRejectCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            float hungerLevel = target.Motives.GetValue(CommodityKind.Hunger);
            if (target.HasTrait(TraitNames.SkittishPet) && hungerLevel > PetSocialTunables.kFeedTreatHungerLevelCanRejectSkittish)
            {
                actor.ShowTNSIfSelectable(TNSNames.FeedTreatSkittishPetRejectTNS, null, target, new object[] { target });
            }
            else if (hungerLevel > PetSocialTunables.kFeedTreatHungerLevelCanRejectIfFull)
            {
                actor.ShowTNSIfSelectable(TNSNames.FeedTreatNotHungryPetRejectTNS, null, target, new object[] { target });
            }
        }
        #endregion

        #region Stamp
        /// <summary>
        /// Attaches StampAtJazz to run once the stamp social's state machine is available.
        /// </summary>
        public static void OnBeforeStampAt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            var inst = (i as SocialInteractionA);
            inst.PostGetStateMachineCallback = StampAtJazz;
        }

        /// <summary>
        /// A deer target is startled instead, and the method returns before any motive change. For
        /// other targets, the HorseStamp motive is created on the stamping actor first, so the
        /// following SetValue to 100 has a motive to write to.
        /// </summary>
        public static void OnAfterStampAt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (target.IsDeer)
            {
                DeerManager.PushStartleBehavior(target, actor);
                return;
            }            
            Motives perpMotives = actor.Motives;
            perpMotives.CreateMotive(CommodityKind.HorseStamp);
            perpMotives.SetValue(CommodityKind.HorseStamp, 100f);
        }

        /// <summary>
        /// Sets the IsAggressive and IsCoward animation parameters from the target's traits. Humans
        /// use Brave or Equestrian for aggressive and Coward for coward. Other species use
        /// AggressivePet for aggressive and FriendlyPet for coward. Each flag is set on its own, so
        /// both may be true.
        /// </summary>
        public static void StampAtJazz(SocialInteractionA i)
        {
            var state = i.mCurrentStateMachine;
            var trMgr = i.Target.TraitManager;

            if (i.Target.IsHuman)
            {
                state.SetParameter("IsAggressive", trMgr.HasAnyElement(new TraitNames[] { TraitNames.Brave, TraitNames.Equestrian }));
                state.SetParameter("IsCoward", trMgr.HasElement(TraitNames.Coward));
            }
            else
            {
                state.SetParameter("IsAggressive", trMgr.HasElement(TraitNames.AggressivePet));
                state.SetParameter("IsCoward", trMgr.HasElement(TraitNames.FriendlyPet));
            }
        }
        #endregion
        #region BiteAt

        /// <summary>
        /// A human target with Coward or HatesOutdoors plays one random reaction from the tunable
        /// list, chosen by an index from 0 to Length - 1, and then returns, so no startle roll
        /// follows. Every other target falls through to the FriendlyPet or NervousPet check.
        /// </summary>
        public static void BiteAtProcAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (target.IsHuman)
            {
                if (target.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Coward, TraitNames.HatesOutdoors }))
                {
                    target.PlayReaction(
                        PetSocialTunables.kBiteAtReactions[
                            RandomUtil.GetInt(0, PetSocialTunables.kBiteAtReactions.Length - 1)],
                        ReactionSpeed.AfterInteraction);
                    return;
                }
            }
            if (target.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.FriendlyPet, TraitNames.NervousPet }))
            {
                // A successful roll startles the pet into a fight-type startle, with the actor as
                // its cause.
                if (RandomUtil.RandomChance01(PetSocialTunables.kBiteAtStartleChance))
                {
                    PetStartleBehavior.StartlePet(target, StartleType.Fight, Origin.FromFight, actor, false, PetStartleReactionType.NoChance);
                }
            }

        }
        #endregion

        #region LetSniffHand

        /// <summary>
        /// Chooses a follow-up social name that the target pet then forces on the actor, so the
        /// roles are reversed. The choice depends on the target's Liking of the actor and its
        /// traits. An empty name means no follow-up happens.
        /// </summary>
        public static void LetSniffHandProcAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {

            string s = String.Empty;

            // check for negative reaction from aggressive pet
            Relationship r = Relationship.Get(actor, target, true);
            float liking = r.LTR.Liking;

            // An aggressive pet first checks for low liking and a hostile roll. If that condition
            // fails, including a failed roll, it then checks for high liking and a sniff roll.
            if (target.HasTrait(TraitNames.AggressivePet))
            {
                if (liking <= PetSocialTunables.kLetSniffHandAggroNegativeSocLTR &&
                    RandomUtil.RandomChance01(PetSocialTunables.kLetSniffHandAggroNegativeSocChance))
                {
                    
                    // Only cats, dogs and horses have a hostile social here. Any other species
                    // leaves the name empty.
                    switch (target.SimDescription.Species)
                    {
                        case CASAgeGenderFlags.Cat:
                            s = "Cat Hiss";
                            break;
                        case CASAgeGenderFlags.Dog:
                            s = "Growl At";
                            break;
                        case CASAgeGenderFlags.Horse:
                            s = "Stamp At";
                            break;
                    }
                }
                    
                else if (liking >= PetSocialTunables.kLetSniffHandSniffLTRAggressive &&
                    RandomUtil.RandomChance01(PetSocialTunables.kLetSniffHandSniffChanceAggressive))
                {
                    s = "Sniff";
                }
            }
            else
            {
                // A friendly pet uses its own liking threshold and chance for the sniff response;
                // all other non-aggressive pets use the default pair.
                float ltr = target.HasTrait(TraitNames.FriendlyPet) ?
                    PetSocialTunables.kLetSniffHandSniffLTRFriendly : PetSocialTunables.kLetSniffHandSniffLTR;
                float chance = target.HasTrait(TraitNames.FriendlyPet)?
                    PetSocialTunables.kLetSniffHandSniffChanceFriendly : PetSocialTunables.kLetSniffHandSniffChance;

                if (liking >= ltr && RandomUtil.RandomChance01(chance))
                {
                    s = "Sniff";

                }

            }
            if (!String.IsNullOrEmpty(s))
            {
                // The target becomes the initiator and the actor the recipient, using the original
                // interaction's priority level and cancel setting.
                Sim.ForceSocial(target, actor, s, i.GetPriority().Level, i.CancellableByPlayer);
            }
        }

        #endregion

        #region BegForHarvestable

        /// <summary>
        /// Shows a short Like-axis thought balloon over the actor, with a string picked at random
        /// from the horse balloon list.
        /// </summary>
        public static void BegForHarvestableProcBefore(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            string thoughtBalloon = RandomUtil.GetRandomStringFromList(
                Sim.BegForHarvestable.kHorseThoughtBalloons);
            var balloonInfo = new ThoughtBalloonManager.BalloonData(thoughtBalloon);
            balloonInfo.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
            balloonInfo.LowAxis = ThoughtBalloonAxis.kLike;
            balloonInfo.Duration = ThoughtBalloonDuration.Short;
            actor.ThoughtBalloonManager.ShowBalloon(balloonInfo);
        }

        #endregion

        #region BarkAt

        /// <summary>
        /// On a successful roll, a human target is made to run the "Have Fun" social toward the
        /// actor. For a pet target, a pet-to-pet play instance on the target is pushed onto the
        /// actor's queue as a continuation of this interaction. The bark event is sent in every
        /// case, whether or not the roll succeeds.
        /// </summary>
        public static void OnAfterPositiveBarkAt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (RandomUtil.RandomChance01(DogManager.kBarkAtPositiveReactionPlayWithChance))
            {
                if (target.IsHuman)
                {
                    Sim.ForceSocial(target, actor, "Have Fun", i.GetPriority().Level, true);
                }
                else
                {
                    InteractionInstance interaction2 = Sim.PlayPetToPet.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, true);
                    actor.InteractionQueue.TryPushAsContinuation(i, interaction2);
                }
            }
            EventTracker.SendEvent(EventTypeId.kBarkAt, actor, target);
        }
        /// <summary>
        /// Sends the bark event first, so it is recorded for deer and non-deer targets alike. Then
        /// a deer target is startled away from the actor.
        /// </summary>
        public static void OnAfterNegativeBarkAt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        { 
            EventTracker.SendEvent(EventTypeId.kBarkAt, actor, target);
            if (target.IsDeer)
            {
                DeerManager.PushStartleBehavior(target, actor);
            }
        }
        #endregion

        #region GrowlAt

        /// <summary>
        /// A deer is startled and a human gets no reaction; both return early. For any other
        /// target, a roll may queue a high-priority pet fight on the target, added next on the
        /// actor's queue.
        /// </summary>
        public static void OnAfterGrowlAtPositive(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (target.IsDeer)
            {
                DeerManager.PushStartleBehavior(target, actor);
                return;
            }
            if (target.IsHuman)
            {
                return;
            }
            if (RandomUtil.RandomChance01(DogManager.kGrowlAtAngryReactionFightChance))
            {
                InteractionInstance interaction2 = Sim.FightPet.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.High), i.Autonomous, true);
                actor.InteractionQueue.AddNextIfPossible(interaction2);
            }
        }

        /// <summary>
        /// Delegates to ChaseMean, which decides by its own roll whether a mean chase is pushed.
        /// </summary>
        public static void OnAfterGrowlAtNegative(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.ChaseMean.RollDiceToPushMeanChase(actor, target, i.Autonomous);
        }
        #endregion

        #region HorseKicks

        /// <summary>
        /// The kicked target has its Fun changed by the Sim kick delta and gets the Kicked buff. A
        /// kicking horse with MeanPet also has its own Fun changed. Every kick then adjusts the
        /// actor's Liking toward the target and sends kWasKicked, with the target as the event's
        /// first Sim.
        /// </summary>
        public static void OnAfterHorseKick(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Motives motives1 = target.Motives;
            motives1.SetDecay(CommodityKind.Fun, true);
            motives1.ChangeValue(CommodityKind.Fun, HorseManager.kKickFunDeltaSim);
            target.BuffManager.AddElement(BuffNames.Kicked, Origin.FromBeingKicked);
            if (actor.TraitManager.HasElement(TraitNames.MeanPet))
            {
                Motives motives = actor.Motives;
                motives.SetDecay(CommodityKind.Fun, true);
                motives.ChangeValue(CommodityKind.Fun, HorseManager.kKickFunDeltaOrneryHorse);
            }
            
            Relationship relationship = actor.GetRelationship(target, true);
            relationship.LTR.UpdateLiking(HorseManager.kKickLTRLikingDelta);
            EventTracker.SendEvent(EventTypeId.kWasKicked, target, actor);
        }
        #endregion

        #region PetSniff

        /// <summary>
        /// Attaches PetSniffSetJazzParams so the sniff animation can be chosen from the
        /// relationship once the state machine exists.
        /// </summary>
        public static void OnBeforePetSniff(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            var siA = (i as SocialInteractionA);
            siA.PostGetStateMachineCallback = PetSniffSetJazzParams;
        }

        public static void PetSniffSetJazzParams(SocialInteractionA i)
        {
            var state = i.mCurrentStateMachine;
            Sim actor = i.Actor;
            Sim target = i.Target;

            // set animation variation based off relationship
            Relationship r = actor.GetRelationship(target, true);
            // Liking equal to the threshold already counts as high.
            bool isHighLTR = (r.LTR.Liking >= PetManager.kSniffHighLikingThreshold);

            state.SetParameter("isPetToPetHighLTRSocial", isHighLTR);

        }

        #endregion
        
        #region CleanHooves
        /// <summary>
        /// Attaches CleanHoovesSetAnims to run after the state machine is obtained.
        /// </summary>
        public static void OnBeforeCleanHooves(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            var siA = (i as SocialInteractionA);
            siA.PostGetStateMachineCallback = CleanHoovesSetAnims;
        }

        public static void CleanHoovesSetAnims(SocialInteractionA i)
        {
            var state = i.mCurrentStateMachine;

            // Reads the mirroring from the social jig, which is cast to the two-person mount-horse
            // jig, so that the animation matches the side the Sim stands on.
            state.SetParameter("IsMirrored", (i.SocialJig as SocialJigTwoPersonMountHorse).IsMirrored);
        }
        
        /// <summary>
        /// The cleaned horse gets the HygenicHooves buff and a Hygiene change of the tunable delta.
        /// </summary>
        public static void OnAfterCleanHooves(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.HygenicHooves, Origin.FromSimCleanHooves);
            target.Motives.ChangeValue(CommodityKind.Hygiene, PetSocialTunables.kCleanHoovesHygieneDelta);      
        }
        #endregion

        #region HorseCalming
        /// <summary>
        /// Calming clears both the Panicked and Spooked buffs from the target. Removing a buff the
        /// horse does not have is part of the same two calls.
        /// </summary>
        public static void OnAfterCalmDownHorse(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            BuffManager bm = target.BuffManager;
            bm.RemoveElement(BuffNames.Panicked);
            bm.RemoveElement(BuffNames.Spooked);
        }
        #endregion

        #region PouncePlay

        /// <summary>
        /// Needs a SocialInteractionA with a linked instance; otherwise nothing is started. The
        /// CatHunting skill is added if missing before its commodity update begins, so the update
        /// acts on a skill the actor holds. Only a young-adult-or-older actor gets the hunting
        /// skill update.
        /// </summary>
        public static void OnBeforePouncePlay(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA siA = i as SocialInteractionA;
            if (siA != null)
            {
                
                InteractionInstance linkedInter = i.LinkedInteractionInstance;
                if (linkedInter != null)
                {
                    // Pet has a hunting skill that levels up
                    if (actor.SimDescription.YoungAdultOrAbove)
                    {
                        SkillManager skillMgr = actor.SkillManager;

                        if (!skillMgr.HasElement(SkillNames.CatHunting))
                        {
                            skillMgr.AddElement(SkillNames.CatHunting);
                        }
                        siA.BeginCommodityUpdate(PetSocialTunables.kPouncePlayHuntingSkillCommodityUpdate, 1f);
                    }
                                    
                    // Fun gain over the lifetime of the interaction
                    actor.Motives.SetDecay(CommodityKind.Fun, true);
                    // Fun decay is turned on for both participants, while the fun and energy
                    // updates start at rate 1 on both this instance and the linked one.
                    target.Motives.SetDecay(CommodityKind.Fun, true);
                    siA.BeginCommodityUpdate(PetSocialTunables.kPouncePlayFunCommodityUpdate, 1f);
                    siA.BeginCommodityUpdate(PetSocialTunables.kPouncePlayEnergyCommodityUpdate, 1f);
                    linkedInter.BeginCommodityUpdate(PetSocialTunables.kPouncePlayFunCommodityUpdate, 1f);
                    linkedInter.BeginCommodityUpdate(PetSocialTunables.kPouncePlayEnergyCommodityUpdate, 1f);
                }

            }
        }
        #endregion

    }
}
