/*
 * Static social callbacks, each taking the actor, target, interaction name, topic and running
 * interaction, carry out the results of fairy tricks and gifts, celebrity rumour and impress
 * handling, hang-out and date invitations, band membership, bar orders and brawls, and bouncer
 * entry checks. They keep no state of their own: each one reads and changes the sims' buff
 * managers, skill managers and relationships, then sends EventTracker events so other systems can
 * react. Some callbacks depend on one running first. PreInnerBeauty adds the transformation buff
 * and marks it to wait before OnBestowInnerBeauty waits for the outfit and applies it.
 * BouncerAskToGetInFlipActors adjusts ActorWinsFight, which the Success and Failure handlers then
 * read to decide who is the bouncer.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Controllers;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        public static void OnBestowGoldenToadAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only a fairy actor bestows the toad. For any other actor the callback does nothing,
            // so no buffs are added and no events are sent.
            if (actor.SimDescription.IsFairy)
            {
                // The target gets both the GoldenToad effect and the TrickedByAFairy buff. Then
                // four events tell listeners about the prank from each side: prankster, gift
                // receiver, tricked sim and tricking fairy.
                target.BuffManager.AddElement(BuffNames.GoldenToad, Origin.FromFairy);
                target.BuffManager.AddElement(BuffNames.TrickedByAFairy, Origin.FromFairy);
                EventTracker.SendEvent(EventTypeId.kPrankedASim, actor, target);
                EventTracker.SendEvent(EventTypeId.kGotAFairyGift, target);
                EventTracker.SendEvent(EventTypeId.kTrickedByFairy, target);
                EventTracker.SendEvent(EventTypeId.kFairyTrickedSim, actor);
            }
        }

        public static void OnBestowInnerBeauty(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The InnerBeauty buff instance is expected to be on the target already, added by
            // PreInnerBeauty. If it is missing or of another type, the cast yields null and
            // nothing below runs.
            InnerBeauty.BuffInstanceInnerBeauty innerBeauty = target.BuffManager.GetElement(BuffNames.InnerBeauty) as InnerBeauty.BuffInstanceInnerBeauty;
            if (actor.SimDescription.IsFairy && innerBeauty != null)
            {
                actor.ShowTNSIfSelectable(Localization.LocalizeString(new bool[] {
                    actor.IsFemale, target.IsFemale }, "Gameplay/Excel/Notifications/Notifications:InnerBeautyTNS",
                    actor.Name,
                    target.Name),
                    StyledNotification.NotificationStyle.kGameMessagePositive);
                // Unlike the golden toad path, no InnerBeauty buff is added here, because
                // PreInnerBeauty already applied it as a transformation element.
                target.BuffManager.AddElement(BuffNames.TrickedByAFairy, Origin.FromFairy);
                EventTracker.SendEvent(EventTypeId.kPrankedASim, actor, target);
                EventTracker.SendEvent(EventTypeId.kGotAFairyGift, target);
                EventTracker.SendEvent(EventTypeId.kMagicMakeovers, actor, target);
                EventTracker.SendEvent(EventTypeId.kTrickedByFairy, target);
                EventTracker.SendEvent(EventTypeId.kFairyTrickedSim, actor);

                // This is a bounded wait for the transformed outfit: at most 1000 sleeps of 10
                // each, with the thread yielding to the simulator between checks.
                int loopCount = 0;
                while (!innerBeauty.OutfitIsReady && loopCount < 1000)
                {
                    loopCount++;
                    Simulator.Sleep(10);
                }
                // The swap is applied after the loop whether the outfit became ready or the
                // 1000-iteration limit ran out.
                innerBeauty.ApplyTransformedOutfitSwap();
            }
        }

        public static void PreFairyInteractionCall(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (actor.SimDescription.IsFairy)
            {
                // The aura power multiplier is adjusted for fairy actors only. Other actors leave
                // the interaction unchanged.
                OccultFairy.AdjustAuraPowerMultiplier(actor, i);
            }
        }

        public static void PreInnerBeauty(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The InnerBeauty buff is added as a transformation element before the social plays
            // out. WaitToApplyUniform holds back the outfit change until OnBestowInnerBeauty polls
            // OutfitIsReady and applies the swap.
            target.BuffManager.AddTransformationElement(BuffNames.InnerBeauty, Origin.FromFairy);
            InnerBeauty.BuffInstanceInnerBeauty innerBeauty = target.BuffManager.GetElement(BuffNames.InnerBeauty) as InnerBeauty.BuffInstanceInnerBeauty;
            if (innerBeauty != null)
            {
                innerBeauty.WaitToApplyUniform = true;
            }
            // The shared fairy pre-step runs last, so inner beauty also gets the aura multiplier
            // adjustment when the actor is a fairy.
            PreFairyInteractionCall(actor, target, interaction, topic, i);
        }

        public static void OnAskForFairyGiftSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Here the target is the fairy being asked. A non-fairy target grants nothing, and no
            // events are sent.
            if (!target.SimDescription.IsFairy)
            {
                return;
            }
            // The code below indexes exactly three weights (FlightOfFelicity, GoldenToad,
            // InnerBeauty). Any other array length ends the callback early.
            if (OccultFairy.kRequestGiftWeights.Length != 3)
            {
                return;
            }
            // The tunable array is cloned so that zeroing locked gifts for this one fairy does not
            // change the shared weights.
            float[] weights = (float[])OccultFairy.kRequestGiftWeights.Clone();
            // Each gift is turned off when the fairy's FairyMagic skill is below that gift's
            // required level. For example, with clone {w0, w1, w2} and a skill that only meets the
            // FlightOfFelicity requirement, the weights become {w0, 0, 0}, so index 0 is the only
            // one that can be drawn.
            if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForFlightOfFelicity)
            {
                weights[0] = 0f;
            }
            if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad)
            {
                weights[1] = 0f;
            }
            // InnerBeauty is also ruled out when the target's occult state forbids clothes
            // changes. This is the same condition OnAskForFairyGiftDemandFailure checks.
            if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty ||
                (target.OccultManager != null && target.OccultManager.DisallowClothesChange()))
            {
                weights[2] = 0f;
            }

            // The weighted draw picks a gift index. The switch has no default, so an index outside
            // 0 to 2 adds no buff.
            int index = RandomUtil.GetWeightedIndex(weights);
            switch (index)
            {
                case 0:
                    // The gift buff goes on the actor, the sim who asked, not on the fairy.
                    actor.BuffManager.AddElement(BuffNames.FlightOfFelicity, Origin.FromFairy);
                    break;
                case 1:
                    actor.BuffManager.AddElement(BuffNames.GoldenToad, Origin.FromFairy);
                    break;
                case 2:
                    actor.BuffManager.AddElement(BuffNames.InnerBeauty, Origin.FromFairy);
                    break;
            }
            // Both events are sent after the switch, even if no gift buff was added.
            EventTracker.SendEvent(EventTypeId.kGotAFairyGift, actor);
            EventTracker.SendEvent(EventTypeId.kRequestedAFairyGift, actor, target);
        }

        public static void OnAskForFairyGiftDemandFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if (!target.SimDescription.IsFairy)
            {
                return;
            }
            // The demand path indexes exactly two weights, in the order InnerBeauty then
            // GoldenToad. Any other length skips the whole callback.
            if (OccultFairy.kDemandGiftWeights.Length != 2)
            {
                return;
            }
            // The callback continues only when the InnerBeauty level requirement is at least the
            // GoldenToad requirement. If InnerBeauty is the lower one, nothing is bestowed.
            if (OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad)
            {
                return;
            }
            // Even a valid failed demand only sometimes results in a bestowed trick. This roll
            // against kChanceThatADemandWillBeBestowed decides, and when it misses, the callback
            // ends with no buff and no events.
            if (RandomUtil.RandomChance01(OccultFairy.kChanceThatADemandWillBeBestowed))
            {
                // The cloned weights are zeroed per gift the same way as in
                // OnAskForFairyGiftSuccess. Note that index 0 here is InnerBeauty and index 1 is
                // GoldenToad, which is the reverse of the request ordering.
                float[] weights = (float[])OccultFairy.kDemandGiftWeights.Clone();
                if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty ||
                    (target.OccultManager != null && target.OccultManager.DisallowClothesChange()))
                {
                    weights[0] = 0f;
                }
                if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad)
                {
                    weights[1] = 0f;
                }

                int index = RandomUtil.GetWeightedIndex(weights);
                switch (index)
                {
                    case 0:
                        // The trick lands on the demanding actor. Unlike the request path, no gift
                        // events are sent afterward.
                        actor.BuffManager.AddElement(BuffNames.InnerBeauty, Origin.FromFairy);
                        break;
                    case 1:
                        actor.BuffManager.AddElement(BuffNames.GoldenToad, Origin.FromFairy);
                        break;
                }
            }
        }

        private static void ShowRejectedTrait(Sim actor, Sim target, Trait trait)
        {
            // Passing true creates the relationship if none exists, so the actor always has
            // somewhere to record what it learned about the target.
            Relationship relationship = Relationship.Get(actor, target, true);
            InformationLearnedAboutSim infoLearned = relationship.InformationAbout(target);
            // The actor learns the given trait of the target, and the trait becomes known
            // information in their relationship.
            infoLearned.LearnTrait(trait.Guid, actor.SimDescription, target.SimDescription);
        }

        private static void UpdateCelebrityImpressProgress(Sim actor, Sim target, float impressPoints, CelebrityManager.CelebrityImpressType impressType, ulong impressValue)
        {
            bool displayNotification = true;
            // Passing false does not create a relationship. When none exists, points are skipped
            // and the impress attempt below keeps its own notification.
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                // The float points are truncated toward zero by the uint cast, so 12.7 becomes 12.
                relationship.AddImpressCelebrityPoints((uint)impressPoints, actor);
                // If adding these points set the CelebrityImpressed bit, the dedicated TNS is
                // shown here. displayNotification is then cleared so that AddImpressAttempt does
                // not show a second notice.
                if (relationship.HasInteractionBitSet(LongTermRelationship.InteractionBits.CelebrityImpressed))
                {
                    NotificationSystem.Format tnsFormat = new NotificationSystem.Format();
                    tnsFormat.mActor = null;
                    tnsFormat.mTarget = target;
                    tnsFormat.mIsTextFemale = new[] { actor.IsFemale, target.IsFemale };
                    actor.ShowTNSIfSelectable(tnsFormat, TNSNames.CelebrityImpressed, actor, target);
                    displayNotification = false;
                }
            }
            // The attempt is recorded on the celebrity's manager whether or not a relationship
            // existed. It carries the impress type and value.
            target.CelebrityManager.AddImpressAttempt(actor.SimDescription, displayNotification, impressType, impressValue);

            Sim.SocializingPosture posture = target.Posture as Sim.SocializingPosture;
            // The target is expected to be in a socializing posture, so its progress meter can
            // show the actor's updated impress progress.
            posture.UpdateCelebrityImpressProgressMeter(actor);
        }

        public static void OnDispelRumor(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only an actor who is currently PubliclyDisgraced can dispel a rumour. Otherwise no
            // buff change, timestamp or notification happens.
            BuffInstance bi = actor.BuffManager.GetElement(BuffNames.PubliclyDisgraced);
            if (bi != null)
            {
                // The buff's remaining time is reduced by a fixed decrement and clamped at zero.
                // For example, 30 remaining with a decrement of 60 gives max(0, -30) = 0.
                float ct = Math.Max(0.0f, bi.mTimeoutCount - CelebrityManager.kDispelRumorsSimMinutesBuffDecrement);
                if (ct == 0.0f)
                {
                    // When the time reaches zero, the disgrace is ended through ClearName rather
                    // than by setting the timeout count.
                    actor.CelebrityManager.ClearName();
                }
                else
                {
                    bi.mTimeoutCount = ct;
                    Relationship rel = Relationship.Get(actor, target, true);
                    // The attempt time is stored on the actor/target relationship only when the
                    // buff survives the decrement.
                    rel.WhenLastTriedToDispelRumor = SimClock.CurrentTime();
                }
                // The success notification is shown in both branches.
                actor.ShowTNSIfSelectable(TNSNames.DispelRumorsSuccess, target, actor, actor, target);
            }
        }

        public static void OnLetsHangOutAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // false starts a plain hang-out grouping. The date handler passes true for the same
            // call.
            GroupingSituation situation = GroupingSituation.StartGroupingSituation(actor, target, false);
            if (situation != null)
            {
                // The join notification appears only if a grouping situation was actually created.
                situation.ShowJoinTns(actor, target);
            }
        }

        public static void OnLetsHangOutSoftReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            GroupingSituation.SoftReject(actor, target);
        }

        public static void OnLetsHangOutHardReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            GroupingSituation.HardReject(actor, target);
        }

        public static void OnLetsGoOnDateAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            GroupingSituation situation = GroupingSituation.StartGroupingSituation(actor, target, true);

            // The accepted AskOnDateEvent is sent even when StartGroupingSituation returned null.
            EventTracker.SendEvent(new AskOnDateEvent(actor, target, true));

            if (situation != null)
            {
                situation.ShowJoinTns(actor, target);
            }
        }

        public static void OnLetsGoOnDateSoftReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Both reject paths send AskOnDateEvent with false before the matching
            // GroupingSituation reject runs.
            EventTracker.SendEvent(new AskOnDateEvent(actor, target, false));

            GroupingSituation.SoftReject(actor, target);
        }

        public static void OnLetsGoOnDateHardReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(new AskOnDateEvent(actor, target, false));

            GroupingSituation.HardReject(actor, target);
        }

        public static void OnAskToFormBand(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // If the user cancelled either sim, the band is not formed and neither sim's band
            // state changes.
            if (actor.HasExitReason(ExitReason.UserCanceled) || target.HasExitReason(ExitReason.UserCanceled))
            {
                return;
            }

            // A target already in a band must confirm leaving it first. Declining aborts the whole
            // formation and leaves both sims unchanged.
            RockBand targetBandSkill = target.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
            if (targetBandSkill != null)
            {
                if (targetBandSkill.ConfirmLeaveGroup())
                {
                    targetBandSkill.RemoveOwnerFromBand();
                }
                else
                {
                    return;
                }
            }

            SkillManager skillManager = actor.SkillManager;
            RockBand bandSkill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
            // The actor becomes the band owner. The RockBand skill is added automatically if the
            // actor does not have one, so bandSkill is set from here on.
            if (bandSkill == null)
            {
                skillManager.AddAutomaticSkill(SkillNames.RockBand);
                bandSkill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
            }

            bandSkill.AddBandMember(target.SimDescription);
            // Band info is renamed after the first member joins.
            bandSkill.RenameBandInfo();
            Tutorialette.TriggerLesson(Lessons.RockBandStarted, actor);

            // kFormBand is sent once from each sim's point of view, so that listeners on either
            // sim see the formation.
            EventTracker.SendEvent(EventTypeId.kFormBand, actor, target);
            EventTracker.SendEvent(EventTypeId.kFormBand, target, actor);
            actor.ShowTNSAndPlayStingIfSelectable("sting_band_form", TNSNames.FormBandAccepted, target);
        }

        public static void OnAskToJoinBand(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Joining needs the actor to already have a band. Without the RockBand skill, the
            // request does nothing.
            RockBand bandSkill = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
            if (bandSkill != null)
            {
                RockBand targetBandSkill = target.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                if (targetBandSkill != null)
                {
                    // As in OnAskToFormBand, the target has to leave any current band first.
                    // Declining ends the request.
                    if (targetBandSkill.ConfirmLeaveGroup())
                    {
                        targetBandSkill.RemoveOwnerFromBand();
                    }
                    else
                    {
                        return;
                    }
                }

                if (!bandSkill.IsBandFull())
                {
                    SimDescription bandCreator = actor.SimDescription;
                    SimDescription newBandMember = target.SimDescription;

                    Relationship relationship;
                    // Every existing member except the actor is introduced to the newcomer.
                    // Members who are still strangers become acquaintances before the newcomer is
                    // added.
                    foreach (SimDescription member in bandSkill.GetBandMembers())
                    {
                        if (member == bandCreator)
                        {
                            continue;
                        }
                        else
                        {
                            relationship = Relationship.Get(member, newBandMember, true);
                            if (relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
                            {
                                relationship.MakeAcquaintances();
                            }
                        }
                    }

                    // The new member is added only after those introductions. When IsBandFull is
                    // true, nothing past the leave-band step happens.
                    bandSkill.AddBandMember(newBandMember);

                    EventTracker.SendEvent(EventTypeId.kFormBand, actor, target);
                    EventTracker.SendEvent(EventTypeId.kFormBand, target, actor);
                    actor.ShowTNSAndPlayStingIfSelectable("sting_band_form", TNSNames.FormBandAccepted, target);
                }
            }
        }

        public static void OnAskToFormBandFail(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // This compares the enum levels as integers. For example, actor level 4 against target
            // level 1 gives 3. If that meets kCelebrityLevelToFormBand, the FailToFormBandFromRel
            // message is chosen; otherwise the generic failure message is shown.
            int celebrityLevelDifference = (int)actor.CelebrityManager.Level - (int)target.CelebrityManager.Level;
            if (celebrityLevelDifference >= RockBand.kCelebrityLevelToFormBand)
            {
                actor.ShowTNSIfSelectable(TNSNames.FailToFormBandFromRel, target);
            }
            else
            {
                actor.ShowTNSIfSelectable(TNSNames.BandAskToFormFail, target);
            }
        }

        public static void OnQuitBand(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The quitting sim is the actor. A sim with no RockBand skill quits nothing and sends
            // no event.
            RockBand bandSkill = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
            if (bandSkill != null)
            {
                bandSkill.RemoveOwnerFromBand();
                EventTracker.SendEvent(EventTypeId.kQuitBand, actor, target);
            }
        }

        public static void OnKickOutBandMember(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Here the target is the one removed from the band. The kQuitBand event names the
            // target first and the kicker second.
            RockBand bandSkill = target.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
            if (bandSkill != null)
            {
                bandSkill.RemoveOwnerFromBand();
                EventTracker.SendEvent(EventTypeId.kQuitBand, target, actor);
            }
            // The kick can start a fight if the target has any trait listed in
            // RockBand.kTraitsToStartFight. The break means that at most one fight is queued, even
            // if several traits match.
            foreach (TraitNames name in RockBand.kTraitsToStartFight)
            {
                if (target.HasTrait(name))
                {
                    Relationship relationship = Relationship.Get(actor, target, false);
                    float relValue = relationship.CurrentLTRLiking;
                    if (relValue >= SocialComponent.kFightLikingValue)
                    {
                        // When liking is at or above kFightLikingValue, the update is computed as
                        // the gap down to one below that threshold. For example, liking 40 with
                        // threshold 20 gives 20 - 40 - 1 = -21.
                        float newValue = SocialComponent.kFightLikingValue - relValue - 1f;
                        relationship.LTR.UpdateLiking(newValue);
                    }
                    SituationSocial.Definition definition = new SituationSocial.Definition("Fight!", new string[0], null, false);
                    // The original interaction's priority is read before i is reassigned to the
                    // new fight instance. MustRun makes sure the fight is not dropped from the
                    // queue.
                    i = definition.CreateInstance(actor, target, i.GetPriority(), false, false);
                    i.MustRun = true;
                    // AddNext places the fight at the front of the target's queue, so the kicked
                    // sim starts it next.
                    target.InteractionQueue.AddNext(i);
                    break;
                }
            }
        }

        public static void OnNameDrinkAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Bartending bartendingSkill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
            // The actor's Bartending skill handles naming a drink after the target.
            bartendingSkill.OnNamedDrinkAfter(target);
        }

        public static void OnOrderedADrinkFor(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Bartending.DrinkDescription desc = null;
            IBarAdvanced bar = null;
            // If the interaction is a bar social, its definition supplies both the bar and the
            // drink description. Any other interaction leaves both null.
            Bartending.BarSocialInteraction barInteraction = i as Bartending.BarSocialInteraction;
            if (barInteraction != null)
            {
                Bartending.BarSocialInteraction.Definition barIDef = (Bartending.BarSocialInteraction.Definition)barInteraction.InteractionDefinition;
                bar = barIDef.Bar;
                desc = barIDef.Description;
            }
            if (bar == null)
            {
                // Without a bar from the definition, the closest advanced bar on the actor's
                // current lot is used. In that case the description stays null.
                bar = GlobalFunctions.GetClosestObject<IBarAdvanced>(actor.LotCurrent.GetObjects<IBarAdvanced>(), actor);
            }
            if (bar != null)
            {
                // No drink is ordered if no bar was found.
                bar.PushOrderDrinkForInteraction(actor, target, desc);
            }
        }

        public static void OnStartBarBrawl(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The brawl situation takes on the social's priority, autonomy and cancellability.
            BarBrawlSituation.Create(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
        }

        public static void BouncerAskToGetInSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim bouncer;
            Sim otherSim;
            // ActorWinsFight decides the roles: when it is true the actor is treated as the
            // bouncer, otherwise the target is. BouncerAskToGetInFlipActors sets this flag to
            // false when the target is an active bouncer.
            if ((i as SocialInteractionA).ActorWinsFight)
            {
                bouncer = actor;
                otherSim = target;
            }
            else
            {
                bouncer = target;
                otherSim = actor;
            }

            Role bouncerRole = bouncer.SimDescription.AssignedRole;
            // The callback acts only when the chosen bouncer holds an active Bouncer role.
            // Otherwise the sim asking gets no notice and is not sent through.
            if (bouncerRole != null && bouncerRole.Type == Role.RoleType.Bouncer && bouncerRole.IsActive)
            {
                IVelvetRopes velvetRope = bouncerRole.RoleGivingObject as IVelvetRopes;
                // Access is checked before the sim is added to the temporary list. Sims who could
                // already enter are not added again and get the "has access" message instead.
                bool simAlreadyHasAccess = velvetRope.CanSimEnter(otherSim.SimDescription, false);
                if (velvetRope != null && !simAlreadyHasAccess)
                {
                    velvetRope.AddSimToTempList(otherSim.SimDescription.SimDescriptionId);
                }

                string simHasAccess = (simAlreadyHasAccess ? "Gameplay/Objects/Miscellaneous/VelvetRopes:AskToGetInHasAccess" : "Gameplay/Objects/Miscellaneous/VelvetRopes:AskToGetInSuccess");

                otherSim.ShowTNSIfSelectable(Localization.LocalizeString(simHasAccess, otherSim), StyledNotification.NotificationStyle.kSystemMessage, bouncerRole.SimInRole.ObjectId, otherSim.ObjectId);
                // Whether or not the sim already had access, it is pushed to walk through the
                // ropes at user-directed priority.
                velvetRope.PushGoThroughRopes(otherSim, new InteractionPriority(InteractionPriorityLevel.UserDirected));
            }
        }

        public static void BouncerAskToGetInFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim bouncer;
            Sim otherSim;
            // The bouncer and the asking sim are chosen the same way as in
            // BouncerAskToGetInSuccess.
            if ((i as SocialInteractionA).ActorWinsFight)
            {
                bouncer = actor;
                otherSim = target;
            }
            else
            {
                bouncer = target;
                otherSim = actor;
            }

            Role bouncerRole = bouncer.SimDescription.AssignedRole;
            if (bouncerRole != null && bouncerRole.Type == Role.RoleType.Bouncer && bouncerRole.IsActive)
            {
                // A PubliclyDisgraced sim gets a disgrace-specific rejection message. Other sims
                // get the generic failure string.
                if (otherSim.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
                {
                    otherSim.ShowTNSIfSelectable(TNSNames.DisgraceBouncerRejected, bouncer, otherSim);
                }
                else
                {
                    otherSim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Miscellaneous/VelvetRopes:AskToGetInFailure", otherSim),
                        StyledNotification.NotificationStyle.kSystemMessage, bouncerRole.SimInRole.ObjectId, otherSim.ObjectId);
                }
            }
            // The denial event and the go-home step run even when the role check above fails.
            EventTracker.SendEvent(EventTypeId.kBouncerDeniedAccess, otherSim, bouncer);
            // Only sims the player cannot control are sent home. Selectable sims stay where they
            // are.
            if (!otherSim.IsSelectable)
            {
                Sim.MakeSimGoHome(otherSim, false, new InteractionPriority(InteractionPriorityLevel.UserDirected));
            }
        }

        public static void BouncerAskToGetInFlipActors(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // When the target is a sim with an active Bouncer role, the flag is set so the later
            // handlers treat the target as the bouncer.
            if (target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.Type == Role.RoleType.Bouncer)
            {
                (i as SocialInteractionA).ActorWinsFight = false;
            }
        }
    }
}
