/*
 * Static callbacks that social interactions run once an outcome is chosen; each takes the actor,
 * the target, the interaction name, the active topic and the running interaction instance. They
 * cover selling test answers, teaching recipes, sending guests home, celebrity, flyer, vaccination
 * and clinic sessions, medical follow-ups, moving in, gossip and secrets, asking about someone's
 * day, apologies, training and WooHoo. Several session callbacks first look up a situation run by
 * the actor and, only if one exists, bump its counter, add the target to its ignore list and often
 * bring more sims in. FindNearestBed serves both OnWooHoo and OnJuicedWooHoo, and EveryoneGoHome
 * filters sims through IsSimValidForLeaving before handing each to TargetAskedToLeave.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// On success the target gets the StolenTestAnswers buff in exchange for the kiss; unlike
        /// SellTestAnswersSuccess, no funds move.
        /// </summary>
        public static void OfferTestAnswersForKissSuccess   (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersForKissSuccess, actor, target, actor, target);
            target.BuffManager.AddElement(BuffNames.StolenTestAnswers, Origin.FromSocialization);
        }

        /// <summary>
        /// The neutral and fail outcomes only show the actor a notification when selectable; they
        /// change no buffs or funds.
        /// </summary>
        public static void OfferTestAnswersForKissNeutral   (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i) { actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersForKissNeutral, actor, target, actor, target); }
        public static void OfferTestAnswersForKissFail      (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i) { actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersForKissFail, actor, target, actor, target); }

        /// <summary>
        /// Moves kTestAnswersPrice from the target to the actor, grants the target the
        /// StolenTestAnswers buff, and reports the earnings to the event tracker.
        /// </summary>
        public static void SellTestAnswersSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Both sides use the same price, so the transfer nets to zero across the two; if
            // kTestAnswersPrice were 100, the actor gains 100 and the target loses 100.
            actor.ModifyFunds(kTestAnswersPrice);
            target.ModifyFunds(-kTestAnswersPrice);

            actor.ShowTNSIfSelectable(TNSNames.SellTestAnswersSuccess, actor, target, actor, kTestAnswersPrice);
            target.BuffManager.AddElement(BuffNames.StolenTestAnswers, Origin.FromSocialization);
            // The incremental event carries the price as the amount earned, so listeners on
            // kEarnFromSellingAnswers see the actor's income from this sale.
            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnFromSellingAnswers, actor, target, kTestAnswersPrice));
        }


        public static void SellTestAnswersNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(TNSNames.SellTestAnswersNeutral, actor, target, actor, kTestAnswersPrice);
        }

        public static void SellTestAnswersFail(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(TNSNames.SellTestAnswersFail, actor, target, actor, kTestAnswersPrice);
        }
        /// <summary>
        /// Builds the list of recipe keys the learner could be taught: recipes that are not snacks,
        /// are learnable, are not yet known to the learner, and need no more cooking skill than the
        /// learner has. Both sims must have a Cooking skill element, otherwise the list comes back
        /// empty; beyond that null check the teacher's skill plays no part in the filter.
        /// </summary>
        public static List<string> GetAvailableRecipesForSimToLearn(Sim learner, Sim teacher)
        {
            List<string> unknownRecipes = new List<string>();

            Cooking learnerSkill = learner.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
            Cooking teacherSkill = teacher.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
            if (learnerSkill != null && teacherSkill != null)
            {
                foreach (Recipe rec in Recipe.Recipes)
                {
                    if (!rec.IsSnack && rec.Learnable && !learnerSkill.KnownRecipes.Contains(rec.Key))
                    {
                        // Example: a learner at cooking level 3 gets a recipe that requires level
                        // 2 or 3, but not one that requires level 5.
                        if (rec.CookingSkillLevelRequired <= learnerSkill.SkillLevel)
                        {
                            unknownRecipes.Add(rec.Key);
                        }
                    }
                }
            }

            return unknownRecipes;
        }

        /// <summary>
        /// Calls GetAvailableRecipesForSimToLearn with the actor as learner and the target as
        /// teacher, then adds one randomly picked recipe to the actor's own Cooking skill, despite
        /// the variable name teacherSkill.
        /// </summary>
        public static void LearnRecipe(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            List<string> unknownRecipes = GetAvailableRecipesForSimToLearn(actor, target);
            if (unknownRecipes.Count > 0)
            {
                // A non-empty list means the actor's Cooking element was found by the helper, so
                // this cast yields a non-null skill here.
                Cooking teacherSkill = actor.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
                string teachRecipeName = RandomUtil.GetRandomObjectFromList(unknownRecipes);
                Recipe recipe = Recipe.NameToRecipeHash[teachRecipeName];
                // The notification shows only when AddRecipe reports that the recipe was actually
                // added.
                if (teacherSkill.AddRecipe(recipe))
                {
                    actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Socializing/Learn:Recipe", actor, target), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
                }
            }
        }

        /// <summary>
        /// Returns early for a destroyed target. Service workers are dismissed through
        /// OnServiceWorkerDismissed; any other target has its visit situation, if present, marked
        /// as AskedToLeave before being sent home.
        /// </summary>
        public static void TargetAskedToLeave(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (target.HasBeenDestroyed)
            {
                return;
            }
            if (target.Service != null)
            {
                OnServiceWorkerDismissed(actor, target, interaction, topic, i);
            }
            else
            {
                Situations.VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(target);
                if (situation != null)
                {
                    // The reason is recorded on the visit situation before TargetGoHome runs.
                    situation.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
                }
                TargetGoHome(actor, target, interaction, topic, i);
            }
            // Runs after both branches, so service workers and guests alike leave any grouping
            // situation with the AskToLeave reason.
            GroupingSituation.RemoveSimFromGroupSituation(target, GroupingSituation.LeavingReasons.AskToLeave);
        }

        public static void TargetGoHome(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.MakeSimGoHome(target, false);
        }

        /// <summary>
        /// Asks every sim currently on the actor's home lot to leave, skipping those that
        /// IsSimValidForLeaving rejects.
        /// </summary>
        public static void EveryoneGoHome(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            foreach (Sim sim in actor.LotHome.GetSims())
            {
                if (IsSimValidForLeaving(sim))
                {
                    TargetAskedToLeave(actor, sim, interaction, topic, i);
                }
            }
        }

        /// <summary>
        /// Rejects imaginary friends that are not real, children in a daycare situation, and time
        /// travelers while the opportunity portal exists and is broken. Any remaining sim qualifies
        /// only if it is not at home, is not a service worker and is not paparazzi. Because of that
        /// service check, EveryoneGoHome never reaches the service-worker branch of
        /// TargetAskedToLeave.
        /// </summary>
        public static bool IsSimValidForLeaving(Sim sim)
        {
            OccultImaginaryFriend ifriend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(sim, out ifriend) && !ifriend.IsReal)
            {
                return false;
            }
            if (ActiveCareer.ActiveCareers.DaycareSituation.GetDaycareSituationForChild(sim) != null)
            {
                return false;
            }
            // OccultManager and OpportunityPortal are null-checked first so sims or worlds without
            // them pass this test.
            if (sim.OccultManager != null && sim.OccultManager.HasOccultType(OccultTypes.TimeTraveler) && CauseEffectService.OpportunityPortal != null && CauseEffectService.OpportunityPortal.IsBroken)
            {
                return false;
            }

            return (!sim.IsAtHome && sim.Service == null && !RolePaparazzi.IsSimPaparazzi(sim));
        }

        /// <summary>
        /// Delegates straight to LearnTargetOccupation with the same arguments.
        /// </summary>
        public static void LearnCareer(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            LearnTargetOccupation(actor, target, interaction, topic, i);
        }
        public static void OnTeenLectured(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The curfew buff is added only when the lecture happens during curfew, between
            // TeenBreakCurfewHour and TeenEndCurfewHour. The teen is sent back inside the
            // home lot either way.
            if (SimClock.IsTimeBetweenTimes(Sim.TeenBreakCurfewHour, Sim.TeenEndCurfewHour))
            {
                target.BuffManager.AddElement(BuffNames.CaughtAfterCurfew, Origin.FromBeingLectured);
            }
            // A GoInsideLot interaction aimed at the teen's home lot is queued for the teen at
            // user-directed priority.
            InteractionInstance interaction2 = Gameplay.Core.GoInsideLot.Singleton.CreateInstance(target.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            target.InteractionQueue.Add(interaction2);
        }

        /// <summary>
        /// Has an empty body, so a social wired to it gets no effect before tutoring.
        /// </summary>
        public static void BeforeTutoredSimInSkill(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// The topic is added to the target and carries the actor's description as its parameter,
        /// naming who did the tutoring.
        /// </summary>
        public static void OnTutoredSimInSkill(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Add a thank you for learning
            ActiveTopic.AddToSim(target, "Thank For Tutoring", actor.SimDescription);
        }

        public static void OnTalkAboutCelestialObject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// During an autograph session run by the actor, the signed count goes up, the target joins
        /// the session's ignore list, and one more random fan is brought to the session.
        /// </summary>
        public static void BeforeSignAutograph(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            AutographSessionSituation autographSession = AutographSessionSituation.GetAutographSessionSituation(actor);
            if (autographSession != null)
            {
                autographSession.NumAutographsSigned++;
                autographSession.AddToIgnoreList(target);
                autographSession.BringRandomFansToSession(1);
            }
        }
        /// <summary>
        /// Notifies that the actor reacted to the target as a celebrity.
        /// </summary>
        public static void AfterSignAutograph(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.NotifySimReactedToCelebrity(target, true);
        }
        /// <summary>
        /// While the actor runs a movie promotion, counts a successful handout and adds the target
        /// to the ignore list; unlike the autograph and vaccination sessions, no new sims are
        /// brought in.
        /// </summary>
        public static void BeforeHandoutFlyer(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            PromoteMovieSituation promoteMovie = PromoteMovieSituation.GetPromoteMovieSituation(actor);
            if (promoteMovie != null)
            {
                promoteMovie.NumSucessfulInteractions += 1;
                promoteMovie.AddToIgnoreList(target);
            }
        }

        public static void OnHoldAudition(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The audition is created with the target as the object and the actor as the actor,
            // copying priority, autonomy and cancellability from the current interaction.
            InteractionInstance interaction2 = Careers.Film.HoldAudition.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
            if (interaction2 != null)
            {
                // Pushed as a continuation so the audition follows directly from the social that
                // triggered it; a null instance is skipped.
                actor.InteractionQueue.PushAsContinuation(interaction2, true);
            }
        }
        /// <summary>
        /// Only inside the actor's vaccination session: counts a vaccination, adds the target to
        /// the ignore list, brings one more random sim, and vaccinates the target when it has a
        /// health manager.
        /// </summary>
        public static void BeforeVaccinate(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            VaccinationSessionSituation situation = VaccinationSessionSituation.GetVaccinationSessionSituation(actor);
            if (situation != null)
            {
                situation.NumVaccinations++;
                situation.AddToIgnoreList(target);
                situation.BringRandomSimsToSession(1);
                HealthManager healthManager = target.SimDescription.HealthManager;
                if (healthManager != null)
                {
                    healthManager.Vaccinate();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as BeforeVaccinate against the actor's free clinic session,
        /// including counting under NumVaccinations and calling Vaccinate on the target's health
        /// manager.
        /// </summary>
        public static void BeforeDiagnose(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            FreeClinicSessionSituation situation = FreeClinicSessionSituation.GetFreeClinicSessionSituation(actor);
            if (situation != null)
            {
                situation.NumVaccinations++;
                situation.AddToIgnoreList(target);
                situation.BringRandomSimsToSession(1);
                HealthManager healthManager = target.SimDescription.HealthManager;
                if (healthManager != null)
                {
                    healthManager.Vaccinate();
                }
            }
        }

        public static void AfterDiagnose(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The diagnosis notification plays its sting and passes both sims' gender flags, with
            // the target used for gendered text.
            actor.ShowTNSAndPlayStingIfSelectable(string.Empty, TNSNames.DiagnoseResult, actor, target, null, null, new bool[] { actor.IsFemale, target.IsFemale }, target.IsFemale, target);
       }

        /// <summary>
        /// Both follow-up outcomes call PerformedFollowUp with false for an actor in the Medical
        /// occupation; any other actor only sees the notification.
        /// </summary>
        public static void AfterFollowUpOk(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSAndPlayStingIfSelectable(string.Empty, TNSNames.FollowUpExamOk, actor, target, null, null, new bool[] { actor.IsFemale, target.IsFemale }, target.IsFemale, target);
            Medical occupation = actor.Occupation as Medical;
            if (occupation != null)
            {
                occupation.PerformedFollowUp(false);
            }
        }
        public static void AfterFollowUpIll(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(TNSNames.FollowUpExamIll, actor, target, null, target.IsFemale, target.IsFemale, new object[] { target, actor });
            Medical occupation = actor.Occupation as Medical;
            if (occupation != null)
            {
                occupation.PerformedFollowUp(false);
            }
        }

        /// <summary>
        /// Lets the Medical occupation pick and apply a random experimental drug result, then
        /// applies the returned value as a liking change between actor and target. A zero result
        /// leaves the relationship untouched.
        /// </summary>
        public static void AfterGiveExperimentalSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Medical occupation = actor.Occupation as Medical;
            if (occupation != null)
            {
                float earn = occupation.ChooseAndDoRandomExperimentalDrugResult(actor, target);
                if (earn != 0f)
                {
                    Relationship relation = Relationship.Get(actor, target, true);
                    if (relation != null)
                    {
                        // The long-term relationship state is read before and after UpdateLiking
                        // so the feedback for both sims can show any change of state. For example,
                        // a result of -10 lowers liking by 10 and sends negative feedback, since
                        // earn > 0 is false.
                        LongTermRelationshipTypes oldLTR = relation.LTR.CurrentLTR;
                        relation.LTR.UpdateLiking(earn);
                        LongTermRelationshipTypes newLTR = relation.LTR.CurrentLTR;

                        SocialComponent.SetSocialFeedback(CommodityTypes.Undefined, actor, earn > 0f, 0, oldLTR, newLTR);
                        SocialComponent.SetSocialFeedback(CommodityTypes.Undefined, target, earn > 0f, 0, oldLTR, newLTR);
                    }
                }
            }
        }

        /// <summary>
        /// If the actor has a medical emergency situation, records the actor as the successful
        /// doctor before finishing and exiting that situation.
        /// </summary>
        public static void AfterMedicalAttention(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Situations.MedicalEmergencySituation situation = Situations.MedicalEmergencySituation.GetMedicalEmergencySituation(actor);
            if (situation != null)
            {
                situation.SuccessfulDoctor = actor;
                situation.Finish();
                situation.Exit();
            }
        }
        public static void OnAskToMoveInAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The moving dialog opens only when no move is in progress; the model is built from
            // the target and the actor's household.
            if (!MovingSituation.MovingInProgress)
            {
                GameplayMovingModel movingModel = new GameplayMovingModel(target, actor.Household);
                MovingDialog.Show(movingModel);
            }
        }
        /// <summary>
        /// Only teen-to-teen chats involving an active sim can reveal a teen hangout, with chance
        /// kChanceToLearnTeenHangoutWhenChatting. The notification is about the other teen: if the
        /// target is active the actor's description is passed, otherwise the target's; when both
        /// are active the actor's is used.
        /// </summary>
        public static void Chatted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.SimDescription.Teen && target.SimDescription.Teen &&
                (target.IsActiveSim || actor.IsActiveSim))
            {
                if (RandomUtil.RandomChance(LotManager.kChanceToLearnTeenHangoutWhenChatting))
                {
                    LotManager.ShowTeenHangoutTNS(target.IsActiveSim ? actor.SimDescription : target.SimDescription);
                }
            }
        }

        /// <summary>
        /// Both sims gain the Pregnant topic, each parameterized with the actor's description as
        /// the announcer.
        /// </summary>
        public static void OnAnnouncePregnancy(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            ActiveTopic.AddToSim(actor as Sim, "Pregnant", actor.SimDescription);
            ActiveTopic.AddToSim(target as Sim, "Pregnant", actor.SimDescription);
        }

        /// <summary>
        /// Only for user-directed gossip, and only when one side is active. An active actor gets
        /// the target's best gossip text shown as the actor talking; otherwise an active target
        /// gets the actor's text shown as the target talking. When both are active only the first
        /// branch runs.
        /// </summary>
        public static void OnGossip(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!i.Autonomous)
            {
                if (actor.IsActiveSim)
                {
                    string text = Gossip.GetBestGossipTextFor(target, actor as Sim);
                    if (text != null)
                    {
                        StyledNotification.Format format = new StyledNotification.Format(text, actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                        StyledNotification.Show(format);
                    }
                }
                else if (target.IsActiveSim)
                {
                    string text = Gossip.GetBestGossipTextFor(actor, target as Sim);
                    if (text != null)
                    {
                        StyledNotification.Format format = new StyledNotification.Format(text, target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                        StyledNotification.Show(format);
                    }
                }
            }
        }
        /// <summary>
        /// The topic parameter is the sim being gossiped about. If that sim is instantiated and the
        /// actor has a relationship with it and has learned some of its traits, the first such
        /// trait the target does not know is taught to the target and the method returns, so no
        /// gossip text is shown. At most one trait passes per call.
        /// </summary>
        public static void OnGossipAboutOther(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Relationship r = Relationship.Get(actor.SimDescription, topic.Parameter, false);
            if ((topic.Parameter.CreatedSim != null) && (r != null))
            {
                InformationLearnedAboutSim info = r.InformationAbout(topic.Parameter);
                if (info.HasLearnedTrait)
                {
                    // Passing true here is relied on to give a relationship, since
                    // toldRelationship is used without a null check.
                    Relationship toldRelationship = Relationship.Get(target.SimDescription, topic.Parameter, true);
                    InformationLearnedAboutSim toldInfo = toldRelationship.InformationAbout(topic.Parameter);
                    foreach (TraitNames trait in info.Traits)
                    {
                        if (!toldInfo.KnowsTrait(trait))
                        {
                            toldInfo.LearnTrait(trait, target.SimDescription, topic.Parameter);
                            return;
                        }
                    }
                }
            }
            // Reached when no trait was passed on, including when the gossiped-about sim is not
            // instantiated.
            string text = Gossip.GetGossipAbout(actor, target, topic.Parameter.CreatedSim);
            StyledNotification.Format format;
            if (text != null)
            {
                format = new StyledNotification.Format(text, actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// Only user-directed shares show text; the notification always speaks from the actor,
        /// whichever sim is active.
        /// </summary>
        public static void OnShareGoodSecret(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!i.Autonomous)
            {
                string text = Secrets.GetBestGoodSecretTextFor(actor, target as Sim);
                if (text != null)
                {
                    StyledNotification.Format format = new StyledNotification.Format(text, actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                    StyledNotification.Show(format);
                }
            }
        }

        /// <summary>
        /// Mirrors OnShareGoodSecret but draws from the bad-secret texts.
        /// </summary>
        public static void OnShareBadSecret(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!i.Autonomous)
            {
                string text = Secrets.GetBestBadSecretTextFor(actor, target as Sim);
                if (text != null)
                {
                    StyledNotification.Format format = new StyledNotification.Format(text, actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                    StyledNotification.Show(format);
                }
            }
        }

        /// <summary>
        /// When the actor is active, the target shows a speech balloon built from a random buff's
        /// thumbnail, or a generic Random balloon when it has no buff or the thumbnail is null or
        /// "placeholder". A target in a negative mood also shows the actor a HavingABadDay
        /// notification.
        /// </summary>
        public static void OnAskAboutDay(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.IsActiveSim)
            {
                BuffInstance bi = target.BuffManager.GetRandomBuff();
                if (bi != null)
                {
                    string thumb = bi.ThumbString;
                    if ((thumb != null) && (thumb != "placeholder"))
                    {
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(thumb);
                        data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                        target.ThoughtBalloonManager.ShowBalloon(data);
                    }
                    else
                    {
                        target.CreateSpeechBalloon("Random");
                    }
                }
                else
                {
                    target.CreateSpeechBalloon("Random");
                }
                if (target.MoodManager.IsInNegativeMood)
                {
                    actor.ShowTNSIfSelectable(LocalizeString("HavingABadDay", target), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, target.ObjectId);
                }
            }
            // Runs for any actor, active or not, so a target in a bad mood always gains the Having
            // A Bad Day topic.
            if (target.MoodManager.IsInNegativeMood)
            {
                ActiveTopic.AddToSim(target, "Having A Bad Day");
            }
        }

        /// <summary>
        /// The relationship is used without a null check, relying on Get with true. The short-term
        /// context updates first, then the betrayed buff is checked for repair by apology.
        /// </summary>
        public static void OnApologize(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Relationship r = Relationship.Get(actor, target, true);
            r.STC.UpdateOnApologize(actor.SimDescription, target.SimDescription);
            r.UpdateBetrayedBuffIfNecessary(WaysToFixBetrayedBuff.Apologize);
        }

        public static void OnSnubApologize(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Ends the target's snub of the actor.
            SnubManager.StopSnubbing(target as Sim, actor.SimDescription);
        }

        /// <summary>
        /// Picks the athletic object nearest the actor on the actor's current lot that is not in
        /// use and can train a sim, then queues a QueueUpTrainSim for the target as the actor's
        /// next interaction. With a strict less-than, ties keep the first object found, and nothing
        /// is queued if no object qualifies.
        /// </summary>
        public static void OnTrainingAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            AthleticGameObject[] objs = actor.LotCurrent.GetObjects<AthleticGameObject>();

            float distanceToTrainer = float.MaxValue;
            AthleticGameObject chosenTrainer = null;
            foreach (AthleticGameObject obj in objs)
            {
                if (!obj.InUse)
                {
                    if (obj.CanObjectTrainSim())
                    {
                        GameObject go = obj;
                        float d = go.GetDistanceToObject(actor);
                        if (d < distanceToTrainer)
                        {
                            distanceToTrainer = d;
                            chosenTrainer = obj;
                        }
                    }
                }
            }
            if (chosenTrainer != null)
            {
                AthleticGameObject.QueueUpTrainSim.Definition tempDef = new AthleticGameObject.QueueUpTrainSim.Definition(target);
                actor.InteractionQueue.AddNext(tempDef.CreateInstance(chosenTrainer, actor, actor.InheritedPriority(), false, true));
            }
        }

        /// <summary>
        /// Returns the double bed on the actor's current lot nearest the actor that has at least
        /// two spots, is not in use, and is unowned or owned by either sim; null when none
        /// qualifies. Ties keep the earlier bed.
        /// </summary>
        public static IBed FindNearestBed(Sim actor, Sim target)
        {
            IBedDouble[] objs = actor.LotCurrent.GetObjects<IBedDouble>();

            float distanceToBed = float.MaxValue;
            IBed chosenBed = null;
            foreach (IBed bed in objs)
            {
                if (bed.NumberOfSpots() >= 2)
                {
                    List<Sim> owners = bed.BedOwners();
                    // A null or empty owner list lets anyone use the bed; otherwise one of the two
                    // sims must be among the owners.
                    if (((owners == null) || (owners.Count == 0)) || (owners.Contains(actor) || owners.Contains(target)))
                    {
                        if (!bed.IsBeingUsed)
                        {
                            GameObject go = bed as GameObject;
                            float d = go.GetDistanceToObject(actor);
                            if (d < distanceToBed)
                            {
                                distanceToBed = d;
                                chosenBed = bed;
                            }
                        }
                    }
                }
            }
            return chosenBed;
        }
        /// <summary>
        /// An interaction implementing IWooHooSocialInteraction pushes the WooHoo itself; otherwise
        /// the sims use the nearest suitable bed, and nothing happens if FindNearestBed finds none.
        /// </summary>
        public static void OnWooHoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            IWooHooSocialInteraction woohooInteraction = i as IWooHooSocialInteraction;
            if (woohooInteraction != null)
            {
                woohooInteraction.PushWooHoo(actor, target);
            }
            else
            {
                IBed chosenBed = FindNearestBed(actor as Sim, target as Sim);
                if (chosenBed != null)
                {
                    chosenBed.MakeSimsWooHooOnMe(actor as Sim, target as Sim);
                }
            }
        }
        public static void OnSpicyWooHoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The target gets the HerbCinnamon buff before the regular WooHoo runs.
            target.BuffManager.AddElement(BuffNames.HerbCinnamon, Origin.FromSocialization);
            OnWooHoo(actor, target, interaction, topic, i);
        }

        /// <summary>
        /// Repeats the OnWooHoo steps, then for a male witch actor shows a rare notification only
        /// when RandomUtil.GetInt(1000) returns exactly 200.
        /// </summary>
        public static void OnJuicedWooHoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            IWooHooSocialInteraction woohooInteraction = i as IWooHooSocialInteraction;
            if (woohooInteraction != null)
            {
                woohooInteraction.PushWooHoo(actor, target);
            }
            else
            {
                IBed chosenBed = FindNearestBed(actor as Sim, target as Sim);
                if (chosenBed != null)
                {
                    chosenBed.MakeSimsWooHooOnMe(actor as Sim, target as Sim);
                }
            }
            if (actor.IsMale && actor.SimDescription.IsWitch && (RandomUtil.GetInt(1000) == 200))
            {
                // Because IsMale is already required, the IsFemale argument here is false.
                actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "JuicedManwitchTNS", actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
        }

        /// <summary>
        /// Sends kWooHooed twice with the roles swapped so listeners for either sim see an event
        /// where it is the actor, then runs RunPostWooHooInternal.
        /// </summary>
        public static void RunPostWoohoo(Sim actor, Sim target, IBed bed)
        {
            EventTracker.SendEvent(new WooHooEvent(EventTypeId.kWooHooed, actor, target, bed));
            EventTracker.SendEvent(new WooHooEvent(EventTypeId.kWooHooed, target, actor, bed));
            RunPostWooHooInternal(actor, target);
        }
    }
}
