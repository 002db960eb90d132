/*
 * Static callbacks that social interactions call, all with the same actor, target, interaction
 * name, topic and interaction-instance signature, to apply a social's outcome: buffs, mood
 * changes, relationship-dependent effects, follow-up interactions, events and notifications.
 * Several "Before" callbacks do not act directly. Instead they install a
 * PostGetStateMachineCallback on a SocialInteractionA, so a matching Init or Callback method later
 * sets animation parameters or script event handlers on that interaction's state machine. Some
 * callbacks only run other callbacks in sequence. The cheating-related callbacks share a private
 * lookup that finds the victim's betrayer and their romance visibility state.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Gives the actor back a job only if one of the actor's quit careers had the target as
        /// boss and has the same Guid as the target's current occupation. A target with no
        /// occupation does nothing. The loop stops at the first match, so at most one occupation is
        /// acquired.
        /// </summary>
        public static void BeggedForJobBack(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Occupation occupation = target.CareerManager.Occupation;
            if (occupation != null)
            {
                foreach (Career career in actor.CareerManager.QuitCareers.Values)
                {
                    // CareerLoc has to be non-null because it is the location handed to the
                    // acquire parameters, so the actor rejoins at the target's workplace.
                    if ((career.Boss != null) && (career.Boss == target.SimDescription) && (career.Guid == occupation.Guid) && (occupation.CareerLoc != null))
                    {
                        AcquireOccupationParameters parameters = new AcquireOccupationParameters(occupation.CareerLoc, true, true);
                        actor.AcquireOccupation(parameters);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The definition takes the target as its parameter, but the instance is created with the
        /// actor as both actor and target. It copies the social's priority, autonomy and
        /// player-cancellability, then is queued as a continuation on the actor's interaction
        /// queue.
        /// </summary>
        public static void OnTellGhostStory(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.TellGhostStory.Definition interactionDefinition = new Sim.TellGhostStory.Definition(target);
            InteractionInstance instance = interactionDefinition.CreateInstance(actor, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
            actor.InteractionQueue.PushAsContinuation(instance, true);
        }

        public static void RoutePairToStereo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// Plays the sad sting for the actor, and tries the target only when the actor is not
        /// selectable, so only one of the two is ever attempted. Heartbreak is applied to the
        /// target only for a positive romantic long-term relationship. The shocked reaction below
        /// runs for every relationship type.
        /// </summary>
        public static void AddHeartBroken(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.Play3dStingIfSelectable("sting_sad_things");
            if (!actor.IsSelectable)
            {
                target.Play3dStingIfSelectable("sting_sad_things");
            }
            Relationship relationship = Relationship.Get(actor, target, true);
            switch (relationship.LTR.CurrentLTR)
            {
                case LongTermRelationshipTypes.RomanticInterest:
                case LongTermRelationshipTypes.Partner:
                case LongTermRelationshipTypes.Fiancee:
                case LongTermRelationshipTypes.Spouse:
                    // A negative romantic relationship skips the buff entirely and falls through
                    // to the shared reaction code.
                    if (relationship.LTR.IsPositive)
                    {
                        target.BuffManager.AddElement(BuffNames.HeartBroken, Origin.FromBreakingUp);
                        // The cast fails, giving null, if no HeartBroken element of that instance
                        // type is present, and then the missed sim and broadcaster are not set.
                        BuffHeartBroken.BuffInstanceHeartBroken broken1 = target.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
                        if (broken1 != null)
                        {
                            broken1.MissedSim = actor.SimDescription;
                            // The broadcaster is centred on the target, the heartbroken sim, so
                            // nearby sims can react to the heartbreak.
                            broken1.HeartBrokenBroadcaster = new ReactionBroadcaster(target, BuffHeartBroken.HeartBrokenParams, new ReactionBroadcaster.BroadcastCallback(BuffHeartBroken.HeartBrokenReaction));
                            break;
                        }
                    }
                    break;

                default:
                    break;
            }
            // Both participants go into the list passed to the one-shot reaction, which is started
            // from the target.
            List<Sim> actors = new List<Sim>();
            actors.Add(actor);
            actors.Add(target);
            ReactionInteraction.OneShotReaction(target, 10f, ReactionTypes.Shocked, ReactionSpeed.Immediate, true, actors);
        }

        public static void ShowMessageMergedHouseholdTooBig(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The header takes no format arguments, while the description is formatted with the
            // target's name. The dialog is shown without pausing the game.
            string a = LocalizeString("MergeHouseholdTooBigHeader", new object[0]);
            string str = LocalizeString("MergeHouseholdTooBigDesc", new object[] { target.Name });
            SimpleMessageDialog.Show(a, str, ModalDialog.PauseMode.NoPause);
        }

        /// <summary>
        /// Adds a Fun motive delta of kMassageDestressAmountPerHour to whatever interaction the
        /// target is currently running. If the target has no current interaction, nothing is added.
        /// </summary>
        public static void AddMassageDestress(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (target.CurrentInteraction != null)
            {
                target.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, kMassageDestressAmountPerHour, true, false);
            }
        }

        /// <summary>
        /// Only a Partner relationship gives the actor RejectedProposal. Fiancee, Spouse and every
        /// other state add nothing.
        /// </summary>
        public static void AddRejectedProposal(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Relationship relationship = Relationship.Get(actor, target, true);
            if (relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Partner)
            {
                actor.BuffManager.AddElement(BuffNames.RejectedProposal, Origin.FromSocialization);
            }
        }

        /// <summary>
        /// Only Ex and ExSpouse relationships give the actor RejectedByEx. Every other state falls
        /// out of the switch with no effect.
        /// </summary>
        public static void AddRejectedByEx(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Relationship relationship = Relationship.Get(actor, target, true);
            switch (relationship.LTR.CurrentLTR)
            {
                case LongTermRelationshipTypes.Ex:
                case LongTermRelationshipTypes.ExSpouse:
                    actor.BuffManager.AddElement(BuffNames.RejectedByEx, Origin.FromSocialization);
                    break;
            }
        }

        /// <summary>
        /// The per-lot counter goes up on every failed flirt. Downtrodden is added once the count
        /// reaches the tuned threshold and social is below its tuned level. For example, with a
        /// threshold of 3, the third failure with low social adds it, and later failures add it
        /// again while social stays low.
        /// </summary>
        public static void AddFailedFlirt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.FailedFlirtsOnLot++;
            if ((actor.FailedFlirtsOnLot >= BuffDowntrodden.NumFailedFlirtsNeededForBuff) && (actor.Motives.GetValue(CommodityKind.Social) < BuffDowntrodden.GainBuffFromSlapOrFailedFlirtsSocialThreshold))
            {
                actor.BuffManager.AddElement(BuffNames.Downtrodden, Origin.None);
            }
        }

        /// <summary>
        /// Runs the ex-rejection check first and then the failed-flirt count, the same sequence as
        /// the variant below.
        /// </summary>
        public static void AddRejectedByExAndFailedFlirtElectrified(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            AddRejectedByEx(actor, target, interaction, topic, i);
            AddFailedFlirt(actor, target, interaction, topic, i);
        }

        public static void AddRejectedByExAndFailedFlirt(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            AddRejectedByEx(actor, target, interaction, topic, i);
            AddFailedFlirt(actor, target, interaction, topic, i);
        }

        /// <summary>
        /// Softens HeartBroken and Mourning on the target independently, each at most once, because
        /// HasBeenConsoled is set before the mood change. The change is the buff's adjusted effect
        /// value times the console multiplier, truncated toward zero. For example, -45 times 0.5
        /// gives -22.
        /// </summary>
        public static void AfterConsoled(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            BuffHeartBroken.BuffInstanceHeartBroken element = target.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
            if ((element != null) && !element.HasBeenConsoled)
            {
                element.HasBeenConsoled = true;
                target.BuffManager.ChangeMoodValue(BuffNames.HeartBroken, (int)(element.mAdjustedEffectValue * BuffHeartBroken.ConsoleSocialEffectMultiplier));
            }
            BuffMourning.BuffInstanceMourning mourning = target.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
            if ((mourning != null) && !mourning.HasBeenConsoled)
            {
                mourning.HasBeenConsoled = true;
                target.BuffManager.ChangeMoodValue(BuffNames.Mourning, (int)(mourning.mAdjustedEffectValue * BuffMourning.ConsoleSocialEffectMultiplier));
            }
        }

        public static void BeforePlayTag(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// Start the tag situation
        /// </summary>
        public static void AfterPlayTag(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The situation uses the actor's current lot, and the actor's inherited priority is
            // passed for both priority arguments.
            PlayTagSituation.Create(actor, target, actor.LotCurrent, actor.InheritedPriority(), actor.InheritedPriority());
        }

        /// <summary>
        /// Does nothing if the social was cancelled or rejected. It prefers the ball held by a
        /// PlayCatchSocialInteraction and otherwise falls back to a play-catch object found in the
        /// actor's inventory. If neither exists, no catch interactions are pushed.
        /// </summary>
        public static void AfterPlayCatch(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!i.Cancelled && !i.IsRejected)
            {
                PlayCatchSocialInteraction interaction2 = i as PlayCatchSocialInteraction;
                if ((interaction2 != null) && (interaction2.Ball != null))
                {
                    interaction2.Ball.PushCatchInteractions(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
                }
                else
                {
                    IPlayCatchObject obj2 = actor.Inventory.Find<IPlayCatchObject>();
                    if (obj2 != null)
                    {
                        obj2.PushCatchInteractions(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
                    }
                }
            }
        }

        /// <summary>
        /// The target gets AwesomeParty every time, but the actor's woo list counts each target
        /// only once. Life of the party is checked only when a new sim is added: with a tuning of
        /// 5, the fifth distinct sim grants it, and repeat woos of the same sim never re-trigger
        /// it.
        /// </summary>
        public static void AddAwesomeParty(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElementPaused(BuffNames.AwesomeParty, Origin.FromPartyAnimal);
            if (!actor.PartyAnimalWooList.Contains(target))
            {
                actor.PartyAnimalWooList.Add(target);
                if (actor.PartyAnimalWooList.Count >= TraitTuning.PartyAnimalTraitWooToGainLifeOfParty)
                {
                    actor.BuffManager.AddElementPaused(BuffNames.TheLifeOfTheParty, Origin.FromPartyCheer);
                }
            }
        }

        public static void PregnancyMedicalAdvice(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only an actor with a Medical occupation gives advice. Its value comes from that
            // occupation and is passed to the target's pregnancy.
            if (actor.Occupation is Medical)
            {
                target.SimDescription.Pregnancy.AdviceGiven((actor.Occupation as Medical).GetValueOfMedicalAdvice());
            }
        }

        public static void FailDeliverOpportunity(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The text variant is picked by the actor's sex and formatted with the target. It is
            // shown only if the actor is selectable.
            string s = LocalizeString(actor.IsFemale, "FailDeliverOpportunityTNS", new object[] { target });
            actor.ShowTNSIfSelectable(s, StyledNotification.NotificationStyle.kGameMessageNegative);
        }

        public static void FinishDeliverOpportunity(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kDeliveredToSim, actor, target);
        }

        public static void DetermineGenderOfBaby(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Here the target is passed first. AskDetermineGenderOfBaby passes the same two sims
            // in the opposite order.
            Pregnancy.DiscoverBabyGender(target, actor);
        }

        public static void AskDetermineGenderOfBaby(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Pregnancy.DiscoverBabyGender(actor, target);
        }

        public static void CampaignDonation(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Political.MakeCampaignDonation(actor, target);
        }

        public static void BeInspirational(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Political.BeInspirational(actor);
        }

        public static void BeIntrigueing(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Education.BeIntrigueing(actor);
        }

        public static void CharmingIntroduction(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Charisma.CharmingIntroduction(actor, target);
            EventTracker.SendEvent(EventTypeId.kDidCharmingIntroduction, actor, target);
        }

        /// <summary>
        /// Installs a hook that runs after the interaction obtains its state machine. That timing
        /// lets ComplainToUnicornInit set the animation parameter before the social plays.
        /// Interactions that are not SocialInteractionA get no hook.
        /// </summary>
        public static void BeforeComplainToUnicorn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA interaction2 = i as SocialInteractionA;
            if (interaction2 != null)
            {
                interaction2.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.ComplainToUnicornInit);
            }
        }

        public static void ComplainToUnicornInit(SocialInteractionA ii)
        {
            ii.SetParameter("y:PetTalks", true);
        }

        /// <summary>
        /// Each socially awkward variant adds a buff only for actors with the SociallyAwkward
        /// trait. Each style maps to its own mishap buff, and other actors are unaffected.
        /// </summary>
        public static void BeforeSociallyAwkwardFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.TraitManager.HasElement(TraitNames.SociallyAwkward))
            {
                actor.BuffManager.AddElement(BuffNames.FootInMouth, Origin.FromSociallyAwkwardTrait);
            }
        }

        public static void BeforeSociallyAwkwardFunny(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.TraitManager.HasElement(TraitNames.SociallyAwkward))
            {
                actor.BuffManager.AddElement(BuffNames.MessedUpThePunchline, Origin.FromSociallyAwkwardTrait);
            }
        }

        public static void BeforeSociallyAwkwardMean(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.TraitManager.HasElement(TraitNames.SociallyAwkward))
            {
                actor.BuffManager.AddElement(BuffNames.AccidentalCompliment, Origin.FromSociallyAwkwardTrait);
            }
        }

        public static void BeforeSociallyAwkwardRomantic(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.TraitManager.HasElement(TraitNames.SociallyAwkward))
            {
                actor.BuffManager.AddElement(BuffNames.MissedTheOpportuneMoment, Origin.FromSociallyAwkwardTrait);
            }
        }

        /// <summary>
        /// Gives the same buff as the plain romantic variant. It also installs a state machine hook
        /// so the electrified kiss handler can be attached.
        /// </summary>
        public static void BeforeSociallyAwkwardRomanticElectrified(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.TraitManager.HasElement(TraitNames.SociallyAwkward))
            {
                actor.BuffManager.AddElement(BuffNames.MissedTheOpportuneMoment, Origin.FromSociallyAwkwardTrait);
            }
            SocialInteractionA interaction2 = i as SocialInteractionA;
            if (interaction2 != null)
            {
                interaction2.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.SingeSimCallback);
            }
        }

        public static void SingeSimCallback(SocialInteractionA ii)
        {
            // Registered as a one-shot handler, so the target's electrified-kiss method runs at
            // most once per interaction, when the animation raises that script event.
            ii.AddOneShotScriptEventHandler(0x65, new SacsEventHandler(ii.Target.SingeSimElectrifiedKiss));
        }

        public static void BeforeProperIntroduction(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA interaction2 = i as SocialInteractionA;
            if (interaction2 != null)
            {
                interaction2.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.ProperIntroductionInit);
            }
        }

        /// <summary>
        /// KissHand is true only when the target has the Proper trait and the two sims differ in
        /// sex. A female actor needs to be young adult or older, or the target a teen. A male actor
        /// needs to be a teen, or the target young adult or older. For example, a young adult male
        /// actor and a Proper young adult female target give true, while two children give false.
        /// </summary>
        public static void ProperIntroductionInit(SocialInteractionA ii)
        {
            bool value = false;
            if (ii.Target.HasTrait(TraitNames.Proper) && (ii.Actor.IsFemale != ii.Target.IsFemale))
            {
                if (ii.Actor.IsFemale)
                {
                    value = ii.Actor.SimDescription.YoungAdultOrAbove || ii.Target.SimDescription.Teen;
                }
                else
                {
                    value = ii.Actor.SimDescription.Teen || ii.Target.SimDescription.YoungAdultOrAbove;
                }
            }
            ii.SetParameter("KissHand", value);
        }

        public static void AfterProperIntroduction(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// The WhatFor hook is installed before the winner is decided, but it runs only when the
        /// state machine is fetched. It reads ActorWinsFight at that later point.
        /// </summary>
        public static void DecideWinnerOfWhatFor(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA interaction2 = i as SocialInteractionA;
            if (interaction2 != null)
            {
                interaction2.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.WhatForInit);
            }
            DecideWinnerOfFightGeneral(actor, target, interaction, topic, i, false);
        }

        public static void WhatForInit(SocialInteractionA ii)
        {
            // GiveWhatFor is set only when the fight's winner has the Proper trait. Otherwise the
            // parameter is left at whatever the state machine already holds.
            if ((ii.ActorWinsFight && ii.Actor.TraitManager.HasElement(TraitNames.Proper)) || (!ii.ActorWinsFight && ii.Target.TraitManager.HasElement(TraitNames.Proper)))
            {
                ii.SetParameter("GiveWhatFor", true);
            }
        }

        public static void GetToKnowFamilyHistory(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Unlike GetToKnow below, this variant applies the charisma get-to-know effect with no
            // trait or buff condition.
            Charisma.GetToKnow(actor, target);
            EventTracker.SendEvent(EventTypeId.kDidGetToKnow, actor, target);
        }

        public static void GetToKnow(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The charisma effect needs either the Charismatic trait or the CheeryCherry buff, but
            // the event is sent in every case.
            if (actor.TraitManager.HasElement(TraitNames.Charismatic) || actor.BuffManager.HasElement(BuffNames.CheeryCherry)) 
            {
                Charisma.GetToKnow(actor, target);
            }
            
            EventTracker.SendEvent(EventTypeId.kDidGetToKnow, actor, target);
        }

        public static void OnExpressSympathyForVictim(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The topic passed in must be non-null, since its parameter fills both slots of the
            // jealousy topic added to the target.
            ActiveTopic.AddToSim(target, "Jealousy(Observer, ThirdPerson)", topic.Parameter, topic.Parameter);
        }

        public static void SmoothRecovery(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Charisma.SmoothRecovery(actor, target);
            EventTracker.SendEvent(EventTypeId.kDidSmoothRecovery, actor, target);
        }

        /// <summary>
        /// The target accuses their own partner, not the actor. Nothing happens if the target has
        /// no partner or the partner has no instantiated sim in the world.
        /// </summary>
        public static void TargetLearnsUnfaithfulness(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SimDescription partner = target.Partner;
            if (partner != null)
            {
                Sim spouseSim = partner.CreatedSim;
                if (spouseSim != null)
                {
                    RomanceVisibilityState.PushAccuseSimOfBetrayal(target, spouseSim);
                }
            }
        }

        public static void OnAccuseOfCheating(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The actor is the victim here and the target is the cheater, at high jealousy.
            // OnConfessCheating reverses the roles and uses medium jealousy.
            SimDescription cheater = target.SimDescription;
            SocialComponent.OnIWasCheatedOn(actor, cheater, null, JealousyLevel.High);
            RomanceVisibilityState.UpdateSimReputation(cheater, true);
        }

        public static void OnConfessCheating(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Target is cheating victim
            SimDescription cheater = actor.SimDescription;
            SocialComponent.OnIWasCheatedOn(target, cheater, null, JealousyLevel.Medium);
            RomanceVisibilityState.UpdateSimReputation(cheater, true);
        }

        public static void OnWhatDoTheySayAboutMe(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Invalid marks "no text", so any reputation not listed below shows no notification.
            TNSNames choice = TNSNames.Invalid; 
            Reputation reputation = actor.SimDescription.Reputation; 
            switch (reputation) 
            { 
                case Reputation.Faithful: 
                    choice = TNSNames.TnsTextForReputationFaithful; 
                    break; 
                
                case Reputation.EternallyFaithful: 
                    choice = TNSNames.TnsTextForReputationEternallyFaithful; 
                    break; 
                
                case Reputation.Cheater:
                    choice = TNSNames.TnsTextForReputationCheater; 
                    break; 
                
                case Reputation.Dirtbag: 
                    choice = TNSNames.TnsTextForReputationDirtbag; 
                    break; 
                
                case Reputation.Slimeball: 
                    choice = TNSNames.TnsTextForReputationSlimeball; 
                    break; 
                
                case Reputation.Naughty: 
                    choice = TNSNames.TnsTextForReputationNaughty;
                    break; 
                
                case Reputation.Manipulator: 
                    choice = TNSNames.TnsTextForReputationManipulator; 
                    break; 
                
                case Reputation.Casanova: 
                    choice = TNSNames.TnsTextForReputationCasanova;
                    break; 
                
                case Reputation.ExploringTheirOptions: 
                    choice = TNSNames.TnsTextForReputationExploringTheirOptions; 
                    break; 
                
                case Reputation.Player: 
                    choice = TNSNames.TnsTextForReputationPlayer;
                    break; 
                
                case Reputation.DonJuan: 
                    choice = TNSNames.TnsTextForReputationDonJuan;
                    break;
            }
            if (choice != TNSNames.Invalid)
            {
                actor.ShowTNSIfSelectable(choice, target, actor, actor);
            }
        }

        public static void OnTellAboutBetrayersOtherRelationshipSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Target is victim
            RomanceVisibilityState betrayerRomance;
            // On success, the romance is marked as knowing about the cheating and an accusation
            // from the victim is set to be pushed automatically. The failure callback below only
            // marks the knowledge.
            if (TryGetBetrayingRomance(target, out betrayerRomance))
            {
                betrayerRomance.SetKnowsAboutOtherSimCheating();
                betrayerRomance.SetAutoPushAccuseOfCheating(target.SimDescription);
            }
        }

        public static void OnTellAboutBetrayersOtherRelationshipFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            RomanceVisibilityState betrayerRomance;
            if (TryGetBetrayingRomance(target, out betrayerRomance))
            {
                betrayerRomance.SetKnowsAboutOtherSimCheating();
            }
        }

        /// <summary>
        /// Returns true only when a betrayer is found and a romance visibility state exists between
        /// the victim and that betrayer. In every other case the out value is null.
        /// </summary>
        private static bool TryGetBetrayingRomance(Sim victim, out RomanceVisibilityState romance)
        {
            romance = null;

            SimDescription cheater;
            if (RomanceVisibilityState.TryGetBetrayer(victim, out cheater))
            {
                romance = RomanceVisibilityState.GetRomanceVisibilityState(victim.SimDescription, cheater);
                return (romance != null);
            }

            return false;
        }

        private static void SetBestLevelToDisplayForSim(Sim sim)
        {
            Lot lotCurrent = sim.LotCurrent;
            if ((lotCurrent != null) && !lotCurrent.IsActive)
            {
                lotCurrent.LastDisplayedLevel = LotManager.GetBestLevelToDisplayForSim(sim, lotCurrent);
            }
        }

        public static void Greet(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Greeting does nothing of its own. It forwards all of its arguments unchanged to
            // InviteIn.
            SocialCallback.InviteIn(actor, target, interaction, topic, i);
        }
    }
}
