/*
 * Callbacks that social interactions run on their outcome, each taking the actor, the target, the
 * interaction name, the topic and the running instance. They cover dares, science tests, roommate
 * requests and influence skill gains. Dare callbacks choose their result by switching on the
 * interaction name string, so a name must match a case label exactly to have any effect. The
 * Before* callbacks only attach a PostGetStateMachineCallback to a SocialInteractionA; that setup
 * callback later sets animation parameters or registers one-shot handlers on an InstanceData that
 * carries the actor and target. Influence callbacks scale base constants by each sim's gain
 * modifier and pass them to ModulateInfluence, which skips bots that lack the learning chip.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Friendly dare outcome: queues a keg stand for the target and aims it at a third sim. It
        /// does nothing unless a juice keg is on the target's current lot, a dare candidate exists,
        /// one sim is chosen and that sim is instantiated (CreatedSim not null).
        /// </summary>
        public static void OnDoKegStandFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Kegs are searched on the target's current lot, not the actor's, because the target
            // is the one who performs the stand.
            IJuiceKeg[] list = Queries.GetObjects<IJuiceKeg>(target.LotCurrent);
            if (list.Length > 0)
            {
                List<PhoneSimPicker.SimPickerInfo> candidates = null;
                candidates = GetDareCandidates(actor, target, interaction);
                // An empty candidate list ends the callback with no effect.
                if (candidates.Count != 0)
                {
                    List<object> results;
                    // Any priority other than Autonomous counts as player-driven and opens the sim
                    // picker, which allows one selection. An autonomous dare picks a candidate at
                    // random instead.
                    if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                    {
                        results = PhoneSimPicker.Show(true, ModalDialog.PauseMode.SubDialog, candidates, LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]), LocalizeString("Cancel", new object[0]), 1);
                    }
                    else
                    {
                        results = new List<object>();
                        results.Add(candidates[RandomUtil.GetInt(candidates.Count - 1)].SimDescription);
                    }
                    // A picker result that is null or holds anything other than exactly one entry
                    // stops here.
                    if ((results != null) && (results.Count == 1))
                    {
                        SimDescription desc = results[0] as SimDescription;
                        if ((desc != null) && (desc.CreatedSim != null))
                        {
                            // When several kegs are found, one is picked at random.
                            IJuiceKeg random = list[RandomUtil.GetInt(list.Length - 1)];
                            InteractionInstance instance = random.KegStandInteraction.CreateInstance(random, target, target.InheritedPriority(), false, true);
                            // instance.Target is the keg passed to CreateInstance, cast back so
                            // the chosen sim's description id can be recorded on it before the
                            // instance runs.
                            IJuiceKeg other = instance.Target as IJuiceKeg;
                            other.SetTargetSim(desc.SimDescriptionId);
                            // The keg stand runs at the target's inherited priority and is added
                            // next on the target's own queue.
                            target.InteractionQueue.AddNext(instance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebel influence is applied first. The target then gets the cinnamon herb buff, tagged as
        /// coming from a dare.
        /// </summary>
        public static void EatCinnamonFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialCallback.AddRebelInfluence(actor, target, interaction, topic, i);
            target.BuffManager.AddElement(BuffNames.HerbCinnamon, Origin.FromADare);
        }

        public static void DivideByZeroFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The friendly outcome of this dare sets the OnFire buff on the target, with a dare
            // origin.
            target.BuffManager.AddElement(BuffNames.OnFire, Origin.FromADare);
        }

        /// <summary>
        /// Insulting dare outcome. A talking notification is shown only when the actor is the
        /// active sim. After that, the actor always shows a high-priority speech balloon chosen by
        /// dare name, with no cooldown.
        /// </summary>
        public static void OnDareInsulting(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.IsActiveSim)
            {
                StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/Dares:ChattyInsulting", new object[] { actor }), target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
            }
            // flag becomes "target" only for the date dare. resourceKey selects the speech balloon
            // image.
            string flag = "";
            string resourceKey = "";
            switch (interaction)
            {
                case "Dare To Ask For Test Answers":
                    resourceKey = "ep9_balloon_ask_for_test_answers";
                    flag = "";
                    break;
                case "Dare To Divide By Zero":
                    resourceKey = "ep9_balloon_divide_by_zero";
                    flag = "";
                    break;
                case "Dare To Do A Keg Stand":
                    resourceKey = "ep9_balloon_keg_stand";
                    flag = "";
                    break;
                case "Dare To Dumpster Dive":
                    resourceKey = "ep9_balloon_dumpster";
                    flag = "";
                    break;
                case "Dare To Eat Cinnamon":
                    resourceKey = "ep9_balloon_eat_cinnamon";
                    flag = "";
                    break;
                case "Dare To Imply Mother Is A Llama":
                    resourceKey = "ep9_balloon_llama_mother";
                    flag = "";
                    break;
                case "Dare To Kiss":
                    resourceKey = "balloon_moodlet_firstKiss";
                    flag = "";
                    break;
                case "Dare To Lets Go On A Date":
                    resourceKey = "balloon_date";
                    flag = "target";
                    break;
                case "Dare To Streak":
                    resourceKey = "ep9_balloon_streak";
                    flag = "";
                    break;
                case "Dare To Watch A Gross Video":
                    resourceKey = "ep9_balloon_dare_to_watch_gross_video";
                    flag = "";
                    break;
                // Names without a case here, such as "Dare To Rant About Death", leave both
                // strings at their initial values. The balloon is still built and shown with that
                // key.
                default:
                    break;
            }
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(resourceKey);
            balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
            balloonData.mPriority = ThoughtBalloonPriority.High;
            balloonData.mCoolDown = ThoughtBalloonCooldown.None;
            actor.ThoughtBalloonManager.ShowBalloon(balloonData);
            // Example: for "Dare To Lets Go On A Date" the actor first says the date balloon. A
            // second, thought-style balloon then shows the target's thumbnail, so the actor
            // appears to think of the target.
            if (flag == "target")
            {
                balloonData = new ThoughtBalloonManager.BalloonData(target.GetThoughtBalloonThumbnailKey());
                balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                balloonData.mPriority = ThoughtBalloonPriority.High;
                balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                actor.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
        }

        /// <summary>
        /// Neutral dare outcome: turns the dare into the matching opportunity for the actor. Actors
        /// without an opportunity manager are skipped. This mapping also covers "Dare To Rant About
        /// Death", which has no case in the insulting balloon switch.
        /// </summary>
        public static void OnDareNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.OpportunityManager != null)
            {
                OpportunityNames def = OpportunityNames.Undefined;
                switch (interaction)
                {
                    case "Dare To Ask For Test Answers":
                        def = OpportunityNames.EP9_DareToAskForTestAnswers;
                        break;
                    case "Dare To Divide By Zero":
                        def = OpportunityNames.EP9_DareToDivideByZero;
                        break;
                    case "Dare To Do A Keg Stand":
                        def = OpportunityNames.EP9_DareToDoAKegStand;
                        break;
                    case "Dare To Dumpster Dive":
                        def = OpportunityNames.EP9_DareToDumpsterDive;
                        break;
                    case "Dare To Eat Cinnamon":
                        def = OpportunityNames.EP9_DareToEatCinnamon;
                        break;
                    case "Dare To Imply Mother Is A Llama":
                        def = OpportunityNames.EP9_DareToImplyMotherIsALlama;
                        break;
                    case "Dare To Kiss":
                        def = OpportunityNames.EP9_DareToKissSim;
                        break;
                    case "Dare To Lets Go On A Date":
                        def = OpportunityNames.EP9_DareToAsmSimOut;
                        break;
                    case "Dare To Rant About Death":
                        def = OpportunityNames.EP9_DareToRantAboutDeath;
                        break;
                    case "Dare To Streak":
                        def = OpportunityNames.EP9_DareToStreak;
                        break;
                    case "Dare To Watch A Gross Video":
                        def = OpportunityNames.EP9_DareToWatchGrossVideo;
                        break;
                    default:
                        break;
                }
                // The opportunity is added only when the name matched a case and the manager
                // reports it as available. An unmatched name leaves def as Undefined and does
                // nothing.
                if ((def != OpportunityNames.Undefined) && (actor.OpportunityManager.IsOpportunityAvailable(def)))
                {
                    actor.OpportunityManager.AddOpportunityNow(def, true, false);
                }
            }
        }

        public static void SendImplyMotherIsLlammaEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Raises the event with actor and target, so listeners such as opportunity or wish
            // tracking can react.
            EventTracker.SendEvent(EventTypeId.kImpliedMotherIsLlama, actor, target);
        }

        public static void SendGrossVideoEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kShowedGrossVideo, actor, target);
        }
        /// <summary>
        /// Combines the gross-video event with AddHighestInfluence, in that order, for interactions
        /// that need both.
        /// </summary>
        public static void GrossVideoEventAndHighestInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialCallback.SendGrossVideoEvent(actor, target, interaction, topic, i);
            AddHighestInfluence(actor, target, interaction, topic, i);
        }

        /// <summary>
        /// Accepted roommate chore request: reads the chore type from the interaction's definition
        /// and pushes the matching interaction onto the target's queue as a continuation. The chore
        /// runs on the target's home lot at UserDirected priority. A definition of another type, or
        /// an unknown chore type, does nothing.
        /// </summary>
        public static void OnAskRoommateToAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            RoommateManager.AskRoommateTo.Definition def = i.InteractionDefinition as RoommateManager.AskRoommateTo.Definition;
            if (def != null)
            {
                switch (def.mChoreType)
                {
                    case RoommateManager.AskRoommateTo.Definition.ChoreTypes.CleanUp:
                        {
                            // CleanUpLot and FixObjectsOnLot take the whole home lot as their
                            // target. Only a non-null instance is pushed.
                            InteractionInstance instance = RoommateManager.CleanUpLot.Singleton.CreateInstance(target.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
                            if (instance != null)
                            {
                                target.InteractionQueue.PushAsContinuation(instance, true);
                            }
                            break;
                        }
                    case RoommateManager.AskRoommateTo.Definition.ChoreTypes.FixBrokenThings:
                        {
                            InteractionInstance fixInstance = RoommateManager.FixObjectsOnLot.Singleton.CreateInstance(target.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
                            if (fixInstance != null)
                            {
                                target.InteractionQueue.PushAsContinuation(fixInstance, true);
                            }
                            break;
                        }
                    case RoommateManager.AskRoommateTo.Definition.ChoreTypes.MakeMeal:
                        {
                            // Only the first food-prep object found is used. The meal is a group
                            // serving, set out on a surface with a call to meal. A home lot
                            // without one skips the chore.
                            IFoodPrepObject[] foodPrepObjects = target.LotHome.GetObjects<IFoodPrepObject>();
                            if (foodPrepObjects.Length > 0)
                            {
                                InteractionInstance mealInstance = foodPrepObjects[0].CreatePrepareFoodInteraction(target, null, false, Recipe.MealQuantity.Group, Recipe.MealDestination.SurfaceAndCallToMeal);
                                if (mealInstance != null)
                                {
                                    target.InteractionQueue.PushAsContinuation(mealInstance, true);
                                }
                            }
                            break;
                        }
                    case RoommateManager.AskRoommateTo.Definition.ChoreTypes.TendToPlants:
                        {
                            // The first plant found becomes the TendGarden target. A lot with no
                            // plants skips the chore.
                            Plant[] plants = target.LotHome.GetObjects<Plant>();
                            if (plants.Length > 0)
                            {
                                InteractionInstance tendInstance = Plant.TendGarden<Plant>.Singleton.CreateInstance(plants[0], target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
                                if (tendInstance != null)
                                {
                                    target.InteractionQueue.PushAsContinuation(tendInstance, true);
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// AddElement makes sure the Mooch skill exists before points are added. The actor then
        /// receives a random amount of money drawn between the roommate mooch minimum and maximum
        /// constants.
        /// </summary>
        public static void MoochFromRoommate(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.SkillManager.AddElement(SkillNames.Mooch);
            actor.SkillManager.AddSkillPoints(SkillNames.Mooch, RoommateManager.kRoommateMoochSkillGain);
            actor.ModifyFunds(RandomUtil.GetInt(RoommateManager.kRoommateMoochMinMoney, RoommateManager.kRoommateMoochMaxMoney));
        }

        /// <summary>
        /// Only a SocialInteractionA can carry the setup callback; other instance types skip the
        /// setup without error. AddPostulationoneShots runs once the interaction has its state
        /// machine.
        /// </summary>
        public static void BeforePostulation(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA inst = i as SocialInteractionA;
            if (inst != null)
            {
                inst.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(AddPostulationoneShots);
            }
        }

        /// <summary>
        /// Registers one-shot handlers for entering the "insulting" and "friendly" states of the
        /// postulation's state machine. Whichever state the animation reaches fires the matching
        /// handler once. The InstanceData also keeps the interaction itself for those handlers.
        /// </summary>
        public static void AddPostulationoneShots(SocialInteractionA ii)
        {
            InstanceData running = new InstanceData(); //setup event handlers here so we can pass in some data
            running.Actor = ii.Actor;
            running.Target = ii.Target;
            running.Interaction = ii;
            ii.mCurrentStateMachine.AddOneShotStateEnteredEventHandler("insulting", running.OnInsultingPostulation);
            ii.mCurrentStateMachine.AddOneShotStateEnteredEventHandler("friendly", running.OnFriendlyPostulation);
        }

        /// <summary>
        /// Same deferral pattern as BeforePostulation: the reaction can only be chosen once the
        /// state machine exists, so the work happens in BeforeStimulusTestCallback.
        /// </summary>
        public static void BeforeStimulusTest(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA inst = i as SocialInteractionA;
            if (inst != null)
            {
                inst.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(BeforeStimulusTestCallback);
            }
        }

        /// <summary>
        /// Chooses the target's reaction animation by weighted random draw, then registers one-shot
        /// script event handlers for the three outcomes. Weights start at 1 each, and the target's
        /// Athletic and Logic skills raise the weights of "catch" and "flinch".
        /// </summary>
        public static void BeforeStimulusTestCallback(SocialInteractionA ii)
        {
            Athletic athletic = (Athletic)ii.Target.SkillManager.GetElement(SkillNames.Athletic);
            LogicSkill logic = (LogicSkill)ii.Target.SkillManager.GetElement(SkillNames.Logic);
            // Example: Athletic level 5 and no Logic skill, with weight factor f, gives weights
            // {1, 1 + 5f, 1}. Higher skills make "getHit" relatively less likely, because its
            // weight never grows.
            float[] values = new float[] { 1f, 1f, 1f };
            if (athletic != null)
            {
                values[1] += ScienceSkill.StimulusResponseTest.RelevantSkillWeightFactor * athletic.SkillLevel;
            }
            if (logic != null)
            {
                values[2] += ScienceSkill.StimulusResponseTest.RelevantSkillWeightFactor * logic.SkillLevel;
            }
            switch (RandomUtil.GetWeightedIndex(values))
            {
                case 0:
                    ii.SetParameter("reactionType", "getHit");
                    break;
                case 1:
                    ii.SetParameter("reactionType", "catch");
                    break;
                case 2:
                    ii.SetParameter("reactionType", "flinch");
                    break;
            }
            // This InstanceData carries only actor and target. Each handler is bound to one of
            // script events 101, 102 and 103, and the animation decides which one fires.
            InstanceData data = new InstanceData();
            data.Actor = ii.Actor;
            data.Target = ii.Target;
            ii.AddOneShotScriptEventHandler(103, new SacsEventHandler(data.OnStimulusCatch));
            ii.AddOneShotScriptEventHandler(102, new SacsEventHandler(data.OnStimulusFlinch));
            ii.AddOneShotScriptEventHandler(101, new SacsEventHandler(data.OnStimulusGetHit));
        }

        /// <summary>
        /// Runs after the stimulus test. If the actor has the Science skill, it records one more
        /// tested sim and adds the fixed science points. It then clears the state machine's event
        /// handlers and gives both sims the ForScience buff.
        /// </summary>
        public static void AfterStimulusTest(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            ScienceSkill science = (ScienceSkill)actor.SkillManager.GetElement(SkillNames.Science);
            if ((science != null) && (science.SkillLevel <= science.MaxSkillLevel))
            {
                science.AddSimTested();
                science.AddPoints((float)ScienceSkill.StimulusResponseTest.SkillPointsScience);
            }
            // Clears every event handler on the interaction's state machine once the test is over.
            i.mCurrentStateMachine.RemoveAllEventHandlers();
            actor.BuffManager.AddElement(BuffNames.ForScience, Origin.FromStimulusResponseTest);
            target.BuffManager.AddElement(BuffNames.ForScience, Origin.FromStimulusResponseTest);
        }

        /// <summary>
        /// Accepted ink blot test: cancels the actor's queued interactions that are linked to the
        /// target, except the current one. It then queues the ink blot test next, with the target
        /// as the test's object, and raises the performed event.
        /// </summary>
        public static void OnInkBlotTestAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Matches are collected first and cancelled in a second loop, so InteractionList is
            // not changed while it is being enumerated.
            List<InteractionInstance> list = new List<InteractionInstance>();
            foreach (InteractionInstance instance in actor.InteractionQueue.InteractionList)
            {
                if (((instance != actor.CurrentInteraction) && (instance.LinkedInteractionInstance != null)) && (instance.LinkedInteractionInstance.InstanceActor == target))
                {
                    list.Add(instance);
                }
            }
            foreach (InteractionInstance toCancel in list)
            {
                actor.InteractionQueue.CancelInteraction(toCancel, false);
            }
            actor.InteractionQueue.AddNext(ScienceSkill.InkBlotTest.Singleton.CreateInstance(target, actor, actor.InheritedPriority(), false, true));
            EventTracker.SendEvent(EventTypeId.kPerformedInkBlotTest, actor, target);
        }

        public static void AfterPoisonKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The target gets the Poisoned buff, tagged as coming from the poison kiss.
            target.BuffManager.AddElement(BuffNames.Poisoned, Origin.FromPoisonKiss);
        }

        public static void AfterFlowerKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kFlowerKiss, actor, target);
        }

        /// <summary>
        /// Defers to BeforeDnaTestCallback, which needs the state machine to set the accept
        /// animation.
        /// </summary>
        public static void BeforeDnaTest(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA inst = i as SocialInteractionA;
            if (inst != null)
            {
                inst.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(BeforeDnaTestCallback);
            }
        }

        /// <summary>
        /// Decides whether the sample succeeds before the animation plays. The chance is the base
        /// success rate plus the actor's Science level times the per-level bonus, passed to
        /// RandomChance01 as a 0-1 probability.
        /// </summary>
        public static void BeforeDnaTestCallback(SocialInteractionA ii)
        {
            Sim actor = ii.Actor;
            ScienceSkill skill = (ScienceSkill)actor.SkillManager.GetElement(SkillNames.Science);
            bool flag = false;
            if (skill != null)
            {
                // Example: with a base rate of 0.5 and a bonus of 0.05, Science level 4 gives 0.5
                // + 4 × 0.05 = 0.7, a 70% success chance.
                float successChance = ScienceSkill.TakeDnaSample.TestSuccessRate + (skill.SkillLevel * ScienceSkill.TakeDnaSample.SuccessRateSkillBonusPerLevel);
                flag = RandomUtil.RandomChance01(successChance);
            }
            // An actor without the Science skill always fails. Failure plays the "fail" accept
            // animation and sets loopTwice to yes.
            if (flag)
            {
                ii.SetParameter("acceptAnim", "success");
            }
            else
            {
                ii.SetParameter("loopTwice", YesOrNo.yes);
                ii.SetParameter("acceptAnim", "fail");
            }
        }

        /// <summary>
        /// Records a DNA analysis of the target only when the actor has the Science skill. Science
        /// points are added through the skill manager in either case, after which the sample event
        /// is raised and both sims get the ForScience buff.
        /// </summary>
        public static void OnAcceptDnaTest(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            ScienceSkill skill = actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
            if (skill != null)
            {
                ScientificSample.DnaSampleSubject analyzedObject = new ScientificSample.DnaSampleSubject(target.SimDescription);
                skill.AddAnalysis(ScienceSkill.AnalysisType.Dna, analyzedObject);
            }
            actor.SkillManager.AddSkillPoints(SkillNames.Science, ScienceSkill.TakeDnaSample.ScienceSkillPointsOnSuccess);
            EventTracker.SendEvent(EventTypeId.kTookDNASample, actor, target);
            actor.BuffManager.AddElement(BuffNames.ForScience, Origin.FromDnaExtraction);
            target.BuffManager.AddElement(BuffNames.ForScience, Origin.FromDnaExtraction);
        }
        public static void BeforeDnaTestReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA inst = i as SocialInteractionA;
            if (inst != null)
            {
                inst.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(BeforeDnaRejectCallback);
            }
        }

        /// <summary>
        /// Registers the rejection handler for script event 101 only. The InstanceData passes the
        /// actor and target through to OnDnaTestRejection.
        /// </summary>
        public static void BeforeDnaRejectCallback(SocialInteractionA ii)
        {
            InstanceData running = new InstanceData(); //setup event handlers here so we can pass in some data
            running.Actor = ii.Actor;
            running.Target = ii.Target;
            ii.AddOneShotScriptEventHandler(101, running.OnDnaTestRejection);
        }

        /// <summary>
        /// Accepted roommate request: roommate acceptance is started for the actor's household,
        /// with argument 1, only if it is not already on, so an existing setting is kept. The
        /// target is then added as a roommate of that household.
        /// </summary>
        public static void OnAskToBeRoommateAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!Household.RoommateManager.AcceptingRoommates)
            {
                Household.RoommateManager.StartAcceptingRoommates(1, actor.Household);
            }
            Household.RoommateManager.AddRoommate(target.SimDescription, actor.Household);
        }

        /// <summary>
        /// Awards influence skill experience to actor and target separately. An EP11 bot that has a
        /// trait chip manager earns only if it has the AbilityToLearn chip. Non-bots, and bots
        /// without a chip manager, always earn. This overload takes a separate amount for each sim.
        /// </summary>
        public static void ModulateInfluence(Sim actor, Sim target, SkillNames skill, float amountActor, float amountTarget)
        {
            bool flag = true;
            if (actor.IsEP11Bot && actor.SimDescription.TraitChipManager != null)
            {
                flag = actor.SimDescription.TraitChipManager.HasElement((ulong)TraitChipName.AbilityToLearn);
            }
            if (flag)
            {
                InfluenceSkill.RewardInfluenceSkillExp(actor, skill, amountActor);
            }
            flag = true;
            if (target.IsEP11Bot && target.SimDescription.TraitChipManager != null)
            {
                flag = target.SimDescription.TraitChipManager.HasElement((ulong)TraitChipName.AbilityToLearn);
            }
            if (flag)
            {
                InfluenceSkill.RewardInfluenceSkillExp(target, skill, amountTarget);
            }
        }

        /// <summary>
        /// Same per-sim bot check as the overload above, but both sims receive the same amount.
        /// </summary>
        public static void ModulateInfluence(Sim actor, Sim target, SkillNames skill, float amount)
        {
            bool flag = true;
            if (actor.IsEP11Bot && actor.SimDescription.TraitChipManager != null)
            {
                flag = actor.SimDescription.TraitChipManager.HasElement((ulong)TraitChipName.AbilityToLearn);
            }
            if (flag)
            {
                InfluenceSkill.RewardInfluenceSkillExp(actor, skill, amount);
            }
            flag = true;
            if (target.IsEP11Bot && target.SimDescription.TraitChipManager != null)
            {
                flag = target.SimDescription.TraitChipManager.HasElement((ulong)TraitChipName.AbilityToLearn);
            }
            if (flag)
            {
                InfluenceSkill.RewardInfluenceSkillExp(target, skill, amount);
            }
        }

        /// <summary>
        /// Applies only when EP9 is installed. Each sim's Nerd gain modifier is floored at 1, so a
        /// modifier below 1 never lowers the increase. Example: modifier 1.5 gives 1.5 × the base
        /// increase, while 0.8 gives the base increase unchanged.
        /// </summary>
        public static void AddNerdInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                float amountActor = (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) > 1f) ? actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) : 1f;
                float amountTarget = (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) > 1f) ? target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) : 1f;
                ModulateInfluence(actor, target, SkillNames.InfluenceNerd, SocialCallback.kNerdSocialInfluenceIncrease * amountActor, SocialCallback.kNerdSocialInfluenceIncrease * amountTarget);
            }
        }

        /// <summary>
        /// The decrease is the same constant for both sims and is not scaled by gain modifiers.
        /// </summary>
        public static void SubtractNerdInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                ModulateInfluence(actor, target, SkillNames.InfluenceNerd, SocialCallback.kNerdSocialInfluenceDecrease);
            }
        }

        /// <summary>
        /// Socialite counterpart of AddNerdInfluence, with the same EP9 check and the same flooring
        /// of each modifier at 1.
        /// </summary>
        public static void AddSocialiteInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                float amountActor = (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) > 1f) ? actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) : 1f;
                float amountTarget = (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) > 1f) ? target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) : 1f;
                ModulateInfluence(actor, target, SkillNames.InfluenceSocialite, SocialCallback.kSocialiteSocialInfluenceIncrease * amountActor, SocialCallback.kSocialiteSocialInfluenceIncrease * amountTarget);
            }
        }

        /// <summary>
        /// Socialite counterpart of SubtractNerdInfluence: both sims receive the same unscaled
        /// decrease constant.
        /// </summary>
        public static void SubtractSocialiteInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                ModulateInfluence(actor, target, SkillNames.InfluenceSocialite, SocialCallback.kSocialiteSocialInfluenceDecrease);
            }
        }
    }
}
