/*
 * Static social-interaction callbacks, each called with the actor, the target, the interaction
 * name, the topic and the running instance once a social starts, is accepted, is rejected or
 * finishes. Most hand off to a feature class, push a follow-up interaction onto one sim's queue as
 * a continuation, or send an EventTracker event. Several before-callbacks cannot touch the
 * animation state machine yet, so they set PostGetStateMachineCallback on the SocialInteractionA
 * and a second method binds props or parameters once the machine exists. Flower giving keeps its
 * state on the Sim.GiveFlowers instance (ChosenColor, FlowerObject, FlowerPropGuid), which the
 * before, state-machine and accept callbacks read and write in that order.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.PetObjects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Environment;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        public static void ImaginaryFriendTalkAboutProcBefore(Sim actor, Sim target,
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Builds the candidates for one speech balloon: the doll's thumbnail only if the actor
            // has an imaginary doll, the live-form sim's thumbnail only if the doll returns one,
            // then three fixed icons.
            List<ThoughtBalloonManager.BalloonData> balloons = new List<ThoughtBalloonManager.BalloonData>();

            IImaginaryDoll doll = OccultImaginaryFriend.GetDollForSim(actor);
            if (doll != null)
            {
                balloons.Add(new ThoughtBalloonManager.BalloonData(((IGameObject) doll).GetThumbnailKey()));

                Sim creatorSim = doll.GetLiveFormSim();
                if (creatorSim != null)
                {
                    balloons.Add(new ThoughtBalloonManager.BalloonData(creatorSim.GetThumbnailKey()));
                }
            }

            // The three fixed icons are always added, so the list holds three to five entries;
            // with a doll and a live-form sim, one of five is picked.
            balloons.Add(new ThoughtBalloonManager.BalloonData("ep4_balloon_hearts"));
            balloons.Add(
                new ThoughtBalloonManager.BalloonData("ep4_balloon_imaginaryfriend"));
            balloons.Add(
                new ThoughtBalloonManager.BalloonData("ep4_balloon_smileyfaces"));

            if (balloons.Count > 0)
            {
                ThoughtBalloonManager.BalloonData data =
                    RandomUtil.GetRandomObjectFromList(balloons);
                // Overrides the style of whichever entry was picked, so every candidate shows as a
                // short speech balloon.
                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                data.Duration = ThoughtBalloonDuration.Short;
                actor.ThoughtBalloonManager.ShowBalloon(data);
            }
        }

        public static void ImaginaryFriendTalkAboutProcAfter(Sim actor, Sim target,
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kTalkAboutImaginaryFriend, actor);
        }

        public static void OnPunishmentScolded(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            // Passes target first and actor second, the reverse of this callback's own parameter
            // order.
            Punishment.ApplyPunishmentToSim(target, actor);
        }

        public static void OnAskToMakeAToastAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            // Same reversal as the rejected variant below: target first, actor second.
            BachelorParty.OnAskToMakeAToastAccepted(target, actor);
        }

        public static void OnAskToMakeAToastRejected(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            BachelorParty.OnAskToMakeAToastRejected(target, actor);
        }

        public static void BeforeHarassWithCane(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            // The state machine does not exist yet here, so binding the cane is deferred to
            // HarassWithCaneStateMachineSetup through PostGetStateMachineCallback.
            SocialInteractionA ii = i as SocialInteractionA;

            ii.PostGetStateMachineCallback = HarassWithCaneStateMachineSetup;
        }

        public static void HarassWithCaneStateMachineSetup(SocialInteractionA ii)
        {
            Sim actor = ii.Actor;

            // Prefers the cane the actor is using; otherwise any cane in the inventory. With no
            // cane at all, it returns and the "cane" actor is never set on the state machine.
            Cane cane = actor.GetActiveCane();
            if (cane == null)
            {
                cane = actor.Inventory.Find<Cane>();
                if (cane == null) { return; }
            }

            // Creates the prop, parents it to the actor's left hand and fades it in before it is
            // registered as the "cane" actor, so the animation drives a visible prop.
            cane.CreatePropCane();

            cane.PropCane.ParentToSlot(ii.Actor, Sim.ContainmentSlots.LeftHand);
            cane.PropCane.FadeIn();

            ii.mCurrentStateMachine.SetActor("cane", cane.PropCane);
        }

        public static void AfterHarassWithCane(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kHarassWithCane, actor, target);

            // Destroys the prop cane of every cane found in the inventory, not only the one set up
            // before the animation.
            foreach (Cane cane in actor.Inventory.FindAll<Cane>(false))
            {
                cane.DestroyPropCane();
            }
        }

        public static void TeachToDriveAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // The target is the learner: LearnToDrive goes on the target's queue with the actor as
            // its target, at user-directed priority.
            InteractionInstance result = target.InteractionQueue.PushAsContinuation(
                LearnToDriveSkill.LearnToDrive.Singleton, actor, true, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false);

            // PushAsContinuation can return an instance that never entered the queue;
            // HasInteraction tells a refused push from a scheduled one.
            if (!target.InteractionQueue.HasInteraction(result)) // means it was not scheduled, lets tell user why
            {
                Vehicle carForGain;
                GreyedOutTooltipCallback failureReason = null;
                // Car lookup is rerun only to explain the refusal; a notification appears only
                // when no car is found, and any other reason stays silent.
                if (!LearnToDriveSkill.TryGetCarForLearnToDrive(actor, target, false, out carForGain, ref failureReason))
                {
                    NotificationSystem.ShowWithAutomaticGender(TNSNames.LearnToDriveNoCarAvailable, actor, target);
                }
            }
        }

        public static void LearnToDriveAccept(Sim actor, Sim target, string interaction,
           ActiveTopic topic, InteractionInstance i)
        {
            // Mirror of TeachToDriveAccept: here the actor learns from the target, so the queue
            // used and the notification's sim order are swapped.
            InteractionInstance result = actor.InteractionQueue.PushAsContinuation(
                LearnToDriveSkill.LearnToDrive.Singleton, target, true, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false);

            if (!actor.InteractionQueue.HasInteraction(result)) // means it was not scheduled, lets tell user why
            {
                Vehicle carForGain;
                GreyedOutTooltipCallback failureReason = null;
                if (!LearnToDriveSkill.TryGetCarForLearnToDrive(actor, target, false, out carForGain, ref failureReason))
                {
                    NotificationSystem.ShowWithAutomaticGender(TNSNames.LearnToDriveNoCarAvailable, target, actor);
                }
            }
        }

        public static void ReadToSleepAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // The actor picks the book and reads to the target, continuing interaction i.
            actor.InteractionQueue.PushAsContinuation(i, Sim.Sim_ReadToSleep_PickBook.Singleton, target, true, true);
        }

        public static void ReadToSleepMotiveReject(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(TNSNames.ReadToSleepRejectMotivesTNS, target, null);
        }

        public static void AskForBedtimeStoryAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Reversed roles: the sim who was asked (target) picks the book and reads to the
            // actor.
            target.InteractionQueue.PushAsContinuation(i, Sim.Sim_ReadToSleep_PickBook.Singleton, actor, true, true);
        }

        public static void OnTalkAboutProblemsDaycareChild(Sim actor, Sim target,
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Daycare.TalkAboutProblems.OnTalkAboutProblems(actor, target);
        }

        public static void OnHavePillowFightAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Built on the target's queue role with the actor as its target, copying priority,
            // autonomy and cancellability from the accepted social.
            Sim.PillowFight pillowFight = Sim.PillowFight.Singleton.CreateInstance(target, actor,
                i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Sim.PillowFight;

            // Marks the new interaction as already accepted before it is pushed onto the actor's
            // queue.
            pillowFight.PreviouslyAccepted = true;

            actor.InteractionQueue.PushAsContinuation(pillowFight, true);
        }

        public static void OnHaveSnowballFightAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            StartSnowWaterFight(actor, target, i, SnowWaterFight.BallFightType.Snowball);
        }

        public static void OnHaveWaterBalloonFightAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            StartSnowWaterFight(actor, target, i, SnowWaterFight.BallFightType.Waterballoon);
        }

        private static void StartSnowWaterFight(Sim actor, Sim target, InteractionInstance i,
            SnowWaterFight.BallFightType fightType)
        {
            // Places the fight area at the actor's position; a null result ends the callback with
            // nothing pushed.
            SnowWaterFight fight = SnowWaterFight.CreateAndPlaceFightArea(actor.Position, fightType);

            if (fight != null)
            {
                SnowWaterFight.SnowWaterFightWait actorInteraction = SnowWaterFight.SnowWaterFightWait.JoinSingleton.
                    CreateInstance(fight, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer)
                    as SnowWaterFight.SnowWaterFightWait;

                // Despite its name, shouldCancel holds whether the latest push succeeded; the
                // target is only tried after the actor's push worked.
                bool shouldCancel = actor.InteractionQueue.TryPushAsContinuation(i, actorInteraction);
                if (shouldCancel)
                {
                    SnowWaterFight.SnowWaterFightWait targetInteraction = SnowWaterFight.SnowWaterFightWait.
                        JoinSingleton.CreateInstance(fight, target, i.GetPriority(), i.Autonomous,
                        i.CancellableByPlayer) as SnowWaterFight.SnowWaterFightWait;

                    shouldCancel = target.InteractionQueue.TryPushAsContinuation(i, targetInteraction);
                    if (!shouldCancel)
                    {
                        // If the target could not join, the actor's queued wait is cancelled so
                        // the actor does not wait for a fight that will not happen.
                        actor.InteractionQueue.CancelInteraction(actorInteraction, false);
                    }
                }

                // The area is destroyed whenever either push failed; after two successful pushes
                // it is left for the two wait interactions.
                if (!shouldCancel) { fight.Destroy(); }
            }
        }


        public static void SnowballBeforeCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null)
            {
                // Snowball and water balloon share one animation; the isSnowball parameter, set
                // once the state machine exists, tells them apart.
                ii.PostGetStateMachineCallback = SnowballJazzInit;
            }
        }

        public static void SnowballJazzInit(SocialInteractionA ii)
        {
            if (ii != null)
            {
                ii.mCurrentStateMachine.SetParameter("isSnowball", true);
            }
        }

        public static void WaterBalloonBeforeCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null)
            {
                ii.PostGetStateMachineCallback = WaterBalloonJazzInit;
            }
        }

        public static void WaterBalloonJazzInit(SocialInteractionA ii)
        {
            if (ii != null)
            {
                // Same parameter as SnowballJazzInit, set false to pick the water-balloon variant.
                ii.mCurrentStateMachine.SetParameter("isSnowball", false);
            }
        }
        
        public static void OnSprayedWithFizzyNectar(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            BachelorParty.OnSprayedWithFizzyNectar(target);
        }
        
        public static void BegForForgivenessSuccess(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            Punishment.BegForForgivenessSuccess(actor, target);
        }

        public static void BegForForgivenessFailure(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            Punishment.BegForForgivenessFailure(actor, target);
        }

        public static void OnPunishmentForgive(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            Punishment.OnPunishmentForgive(actor, target);
        }
        
        public static void OnAskToRemoveCostume(Sim actor, Sim target, string interaction, ActiveTopic topic,
                                      InteractionInstance i)
        {
            target.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
        }

        public static void GiveFlowersBeforeCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null)
            {
                // The bouquet prop is created later in GiveFlowersJazzInit; this callback only
                // prepares the inventory object.
                ii.PostGetStateMachineCallback = GiveFlowersJazzInit;
            }

            Sim.GiveFlowers giveFlowers = i as Sim.GiveFlowers;
            if (giveFlowers != null)
            {
                // Looks first for a bouquet of the chosen color already in the actor's inventory,
                // passing ChosenColor as the predicate's customData.
                IFlowers flowers = actor.Inventory.Find<IFlowers>(IsFlowerCorrectColor, giveFlowers.ChosenColor, true);
                if (flowers == null)
                {
                    if (i.Autonomous)
                    {
                        // Only when no matching bouquet exists and the social is autonomous, a
                        // random color replaces the chosen one; the new bouquet and the later prop
                        // both use it.
                        giveFlowers.ChosenColor = (Sim.GiveFlowers.FlowerColor)(short)RandomUtil.GetInt(Sim.GiveFlowers.kNumFlowerColors-1);
                    }

                    flowers = Sim.GiveFlowers.CreateFlowers(giveFlowers.ChosenColor);
                    if (flowers != null)
                    {
                        // The actor is charged kFlowerCostSocial only when the new bouquet fits in
                        // the inventory; otherwise it is destroyed without cost.
                        if (actor.Inventory.TryToAdd(flowers))
                        {
                            actor.ModifyFunds(-Sim.GiveFlowers.kFlowerCostSocial);
                        }
                        else
                        {
                            flowers.Destroy();
                            flowers = null;
                        }
                    }
                }

                if (flowers != null)
                {
                    // Stored on the interaction and marked in use so the accept callback can find
                    // and move it; without a bouquet FlowerObject stays unset.
                    giveFlowers.FlowerObject = flowers;
                    actor.Inventory.SetInUse(flowers);
                }
            }
        }

        public static void GiveFlowersJazzInit(SocialInteractionA ii)
        {
            Sim.GiveFlowers.FlowerColor chosenColor = Sim.GiveFlowers.FlowerColor.Pink;
            Sim.GiveFlowers giveFlowers = ii as Sim.GiveFlowers;
            if (giveFlowers != null)
            {
                chosenColor = giveFlowers.ChosenColor;
                // Creates the rose prop out of the world; its material is named after the color
                // enum's name, so each enum name must match a material on the prop.
                giveFlowers.FlowerPropGuid = GlobalFunctions.CreateProp("accessoryBouquetRoses", ProductVersion.EP4,
                    Vector3.OutOfWorld, 0, Vector3.UnitZ);

                ObjectGuid objId = giveFlowers.FlowerPropGuid;
                // With an invalid guid no prop actor is bound, though FlowerPropGuid still holds
                // the returned value.
                if (objId != ObjectGuid.InvalidObjectGuid)
                {
                    World.ObjectSetMaterial(objId, chosenColor.ToString(), 0, true);
                    giveFlowers.mCurrentStateMachine.SetPropActor("flowers", giveFlowers.FlowerPropGuid);
                }
            }
        }

        public static void GiveFlowersAcceptAfterCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            Sim.GiveFlowers giveFlowers = i as Sim.GiveFlowers;
            IFlowers flowers;
            if (giveFlowers != null)
            {
                flowers = giveFlowers.FlowerObject;
                if (flowers != null)
                {
                    // Releases the in-use mark before moving the bouquet; if it cannot be removed
                    // from the actor, the callback returns early and the buff and relationship
                    // update below are skipped too.
                    actor.Inventory.SetNotInUse(flowers);
                    if (!actor.Inventory.TryToRemove(flowers))
                    {
                        return;
                    }

                    // Only a selectable target keeps the bouquet, tagged with the giver's
                    // description id; if the target's inventory refuses it, it goes back to the
                    // actor, and failing that it is destroyed.
                    if (target.IsSelectable)
                    {
                        flowers.FlowerGiver = actor.SimDescription.SimDescriptionId;

                        if (!target.Inventory.TryToAdd(flowers))
                        {
                            if (!actor.Inventory.TryToAdd(flowers))
                            {
                                flowers.Destroy();
                                flowers = null;
                            }
                        }
                    }
                    else
                    {
                        flowers.Destroy();
                        flowers = null;
                    }
                }
            } 
            
            // Runs even when i is not a GiveFlowers or no bouquet was set, so the buff and
            // betrayal repair do not depend on a real object changing hands.
            target.BuffManager.AddElement(BuffNames.ReceivedFlowers, Origin.FromReceivingFlowers);
            Relationship rel = Relationship.Get(actor, target, false);
            if (rel != null)
            {
                rel.UpdateBetrayedBuffIfNecessary(WaysToFixBetrayedBuff.GiveGiftsOrFlowers);
            }
        }

        public static bool IsFlowerCorrectColor(IGameObject obj, object customData)
        {
            IFlowers flowers = obj as IFlowers;
            // customData is expected to be a boxed FlowerColor, as GiveFlowersBeforeCallback
            // passes ChosenColor; any non-flower object fails the test.
            return flowers != null && flowers.FlowerColor
                == (Sim.GiveFlowers.FlowerColor)customData;
        }

        public static void RevealPrankAfterCallbackAccept(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Only when the actor is selectable: the actor is sent home, the target is greeted on
            // the actor's home lot and a GoToLot to that lot is queued next for the target.
            if (actor.IsSelectable)
            {
                Sim.MakeSimGoHome(actor, false);

                Core.Lot lotHome = actor.LotHome;
                target.GreetSimOnLot(lotHome);

                Core.GoToLot goTo = Core.GoToLot.Singleton.CreateInstance(lotHome, target,
                            i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Core.GoToLot;
                target.InteractionQueue.AddNext(goTo);
            }
        }

        public static void RevealPrankAfterCallbackReject(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // On rejection the target, not the actor, is sent home.
            Sim.MakeSimGoHome(target, false);
        }

        public static void AskToMakeSnowmanAcceptCallback(Sim actor, Sim target, string interaction,
             ActiveTopic topic, InteractionInstance i)
        {
            Snowman.PushMakeSnowmanOnSims(actor, target, i);
        }

        public static void ChallengeToHotdogEatingContestAcceptCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Searches only the actor's current lot and takes the first in-world stand with room
            // for two; with none found, no event is sent and nothing is pushed.
            IHotdogEatingContestStand[] hotdogStands = actor.LotCurrent.GetObjects<IHotdogEatingContestStand>();
            IHotdogEatingContestStand availableStand = null;
            foreach (IHotdogEatingContestStand s in hotdogStands)
            {
                if (s.InWorld && s.HasRoomForSpecifiedNumberOfSims(2))
                {
                    availableStand = s;
                    break;
                }
            }
            if (availableStand != null)
            {
                EventTracker.SendEvent(EventTypeId.kChallengeSimToHotdogContest, actor, target);

                availableStand.PushParticipateOnSims(actor, target, i);
            }
        }
        public static void ChallengeToPieEatingContestAcceptCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Same first-fit search as the hotdog contest, on pie stands.
            IPieEatingContestStand[] pieStands = actor.LotCurrent.GetObjects<IPieEatingContestStand>();
            IPieEatingContestStand availableStand = null;

            foreach (IPieEatingContestStand s in pieStands)
            {
                if (s.InWorld && s.HasRoomForSpecifiedNumberOfSims(2))
                {
                    availableStand = s;
                    break;
                }
            }
            if (availableStand != null)
            {
                EventTracker.SendEvent(EventTypeId.kChallengeSimToPieContest, actor, target);

                availableStand.PushParticipateOnSims(actor, target, i);
            }
        }
        public static void ChallengeToAppleBobbingContestAcceptCallback(Sim actor, Sim target, string interaction,
            ActiveTopic topic, InteractionInstance i)
        {
            // Same first-fit search, on apple-bobbing stands.
            IAppleBobbingContestStand[] appleStands = actor.LotCurrent.GetObjects<IAppleBobbingContestStand>();
            IAppleBobbingContestStand availableStand = null;
            foreach (IAppleBobbingContestStand s in appleStands)
            {
                if (s.InWorld && s.HasRoomForSpecifiedNumberOfSims(2))
                {
                    availableStand = s;
                    break;
                }
            }
            if (availableStand != null)
            {
                EventTracker.SendEvent(EventTypeId.kChallengeSimToAppleBobbing, actor, target);

                availableStand.PushParticipateOnSims(actor, target, i);
            }
        }

        public static void ChallengeToHotdogEatingContestSpecialRejectCallback(Sim actor, Sim target, 
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Vegetarian is checked first, so a stuffed vegetarian target gets the vegetarian
            // notice rather than the stuffed one.
            if (target.HasTrait(TraitNames.Vegetarian))
            {
                actor.ShowTNSIfSelectable(TNSNames.EatingContestVegetarianTNS, target, actor);
            }
            else if (target.BuffManager.HasAnyElement(new BuffNames[] {BuffNames.Stuffed, BuffNames.Nauseous}))
            {
                actor.ShowTNSIfSelectable(TNSNames.EatingContestStuffedTNS, target, actor);
            }
        }

        public static void ChallengeToPieEatingContestSpecialRejectCallback(Sim actor, Sim target,
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only stuffed or nauseous targets get a notice; any other rejection shows nothing.
            if (target.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Stuffed, BuffNames.Nauseous }))
            {
                // The actor and target arguments are in the same order as the hotdog version
                // of this notice.
                actor.ShowTNSIfSelectable(TNSNames.EatingContestStuffedTNS, target, actor);
            }
        }
        public static void TalkAboutWeatherEP8Callback(Sim actor, Sim target,
            string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Sent twice with the roles swapped so each sim is recorded as having talked about the
            // weather with the other.
            EventTracker.SendEvent(EventTypeId.kTalkAboutWeatherWithSim, actor, target);
            EventTracker.SendEvent(EventTypeId.kTalkAboutWeatherWithSim, target, actor);
        }

        /// <summary>
        /// PlayFetch social interactions callbacks
        /// </summary>
        public static void OnPlayFetchAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Does nothing if the social was cancelled or rejected by the time it was accepted.
            if (i.Cancelled || i.IsRejected)
                return;

            PlayFetchJig jig = PlayFetchJig.CreateInstance();
            if (jig == null)
                return;

            jig.RegisterParticipants(actor, target);

            // Tries the long-distance footprint first and falls back to the short one;
            // IsLongDistance records which layout was placed.
            jig.UpdateFootPrint(true);
            if (!jig.PlaceJig(actor, target))
            {
                jig.UpdateFootPrint(false);
                if (!jig.PlaceJig(actor, target))
                {
                    // Both layouts failed: the actor's player sees a not-enough-space message and
                    // no interaction is pushed.
                    actor.ShowTNSIfSelectable(Localization.LocalizeString("Sims3/Gameplay/PetObjects/PlayFetch:NotEnoughSpace"), StyledNotification.NotificationStyle.kGameMessagePositive, actor.ObjectId);
                    return;
                }
                else
                    jig.IsLongDistance = false;
            }
            else
                jig.IsLongDistance = true;

            // Only the actor's fetch interaction is created here, targeting the jig, not
            // autonomous and cancellable, at the actor's inherited priority.
            InteractionInstance actorInteraction = PlayFetchJig.PlayFetchHumanInteraction.Singleton.CreateInstance(jig,
                actor, actor.InheritedPriority(), false, true);

            // If the interaction cannot be queued next, the jig is destroyed so no placed jig is
            // left without a user.
            if (!actor.InteractionQueue.AddNext(actorInteraction))
            {
                jig.Destroy();
                jig = null;
            }
        }
    }
}
