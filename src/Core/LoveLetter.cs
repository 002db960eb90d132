/*
 * Models a love letter as a mailbox item that holds two Sim ids. ActorSimID is the Sim whose home
 * mailbox gets the letter, and TargetSimID is the other Sim. TryCreateLoveLetterForHousehold makes
 * a seasonal daily roll, picks one household member with an attracted or romantic eligible
 * relationship, and mails them a spontaneous letter. Response letters also carry a creation time
 * and a random delay in days, which CanTransferToVisibleList compares against.
 * OnRemovalFromMailbox then either decides acceptance for a response and adjusts liking, or shows
 * a romance-state notification for a spontaneous letter.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Core {
    public class LoveLetter : GameObject, IAmPutInMailbox
    {
        /// <summary>
        /// This is the starting point of the liking threshold used when either Sim is not
        /// instantiated. Each modifier below is added to it, and the letter is accepted when
        /// current liking is at least the total.
        /// </summary>
        [TunableComment("Range -100 - 100: Base LTR threshold for recipient to accept love letter")]
        [Tunable]
        private static float kBaseLTRToAccept = 20f;

        [TunableComment("Floats < 0: LTR threshold modifier if sims are romantically involved")]
        [Tunable]
        private static float kLTRModIfRomanticallyInvolved = -10f;

        [Tunable]
        [TunableComment("Floats < 0: LTR threshold modifier if sims are attracted")]
        private static float kLTRModIfAttracted = -10f;

        [TunableComment("Floats > 0: LTR threshold modifier if Target of love letter already has a partner")]
        [Tunable]
        private static float kLTRModIfTargetHasPartner = 10f;

        /// <summary>
        /// This array is paired by index with kActorTraitModifierAmounts. The amounts array must be
        /// at least as long as this one, because the loop indexes it with this array's indices.
        /// </summary>
        [Tunable]
        [TunableComment("If Actor has trait, LTR accept Threshold is modified by matching amount in tuable kActorTraitModifierAmounts")]
        private static TraitNames[] kActorTraitModifiers = new TraitNames[] { TraitNames.MasterOfSeduction, TraitNames.Charismatic, TraitNames.Inappropriate };

        [Tunable]
        [TunableComment("Floats: LTR threshold modifiers applied if Actor has matching trait in tunable kActorTraitModifiers")]
        private static float[] kActorTraitModifierAmounts = new float[]{-10f, -5f, 5f };

        /// <summary>
        /// This array is paired by index with kTargetTraitModifierAmounts under the same length
        /// rule as the actor arrays.
        /// </summary>
        [Tunable]
        [TunableComment("If Target has trait, LTR accept Threshold is modified by matching amount in tuable kTargetTraitModifierAmounts")]
        private static TraitNames[] kTargetTraitModifiers = new TraitNames[] { TraitNames.HopelessRomantic, TraitNames.Loner };

        [Tunable]
        [TunableComment("Floats: LTR threshold modifiers applied if Target has matching trait in tunable kTargetTraitModifiers")]
        private static float[] kTargetTraitModifierAmounts = new float[] { -10f, 10f };

        /// <summary>
        /// Index 0 is the lower bound and index 1 the upper bound passed to RandomUtil.GetInt for a
        /// response's TimeToDelivery. Both are in Sim days.
        /// </summary>
        [Tunable]
        [TunableComment("[min, max] int > 0: min/max number of sim days after love letter is sent that sim will get a response.  Actual time is randomly chosen between the 2")]
        public static int[] kMinMaxTimeForResponse = new int[]{1, 2 };

        /// <summary>
        /// These are percentages for RandomUtil.RandomChance. The spring-holiday value wins over
        /// the spring-season value, which wins over the normal value.
        /// </summary>
        [TunableComment("0-100: Daily chance of a sim in the household getting a love letter if its possible for them to get one on a normal day.")]
        [Tunable]
        public static int kChanceOfLoveLetterNormal = 20;

        [TunableComment("0-100: Spring Daily chance of a sim in the household getting a love letter if its possible for them to get one during a spring day.")]
        [Tunable]
        public static int kChanceOfLoveLetterInSpring = 30;

        [TunableComment("0-100: Chance of a sim in the household getting a love letter if its possible for them to get one if its a spring holiday.")]
        [Tunable]
        public static int kChanceOfLoveLetterOnSpringHoliday = 50;

        /// <summary>
        /// A spontaneous letter uses the high-romance notification only when the pair is romantic
        /// and liking is at or above this value.
        /// </summary>
        [TunableComment("Float: For spontaneous letters, If sims are romantically involved and their LTR is above this they get High Romance version of TNS")]
        [Tunable]
        private static float kLTRForHighRomanceTNS = 80f;

        [TunableComment("float > 0: amount to modify sims's LTR if sent love letter is accepted")]
        [Tunable]
        private static float kLTRLikingModForAccept = 10f;

        [Tunable]
        [TunableComment("float < 0: amount to modify sims's LTR if sent love letter is rejected")]
        private static float kLTRLikingModForReject = -10f;

        /// <summary>
        /// This holds the id of the Sim whose mailbox receives the letter.
        /// </summary>
        public ulong ActorSimID;

        /// <summary>
        /// This holds the id of the other Sim in the letter.
        /// </summary>
        public ulong TargetSimID;

        public bool IsResponse;

        /// <summary>
        /// This is the delay in whole Sim days before a response becomes visible. It stays 0 for
        /// spontaneous letters.
        /// </summary>
        public int TimeToDelivery;

        /// <summary>
        /// This is set only for responses. A spontaneous letter keeps DateAndTime.Invalid here.
        /// </summary>
        public DateAndTime CreationTimeStamp = DateAndTime.Invalid;
        public LoveLetter()
        {
        }

        public override void OnStartup()
        {
            // The item component lets the letter sit in Sim and mailbox inventories. Each letter
            // carries its own ids, so it is marked as not stacking.
            AddComponent<ItemComponent>((object)ItemComponent.SimAndMailboxInventoryItem);
            AddFlags(FlagField.DoesNotStack);
        }

        /// <summary>
        /// At most one letter is created per call. Every current member is scanned for an eligible
        /// pairing, then one member and their picked partner are chosen at random from those found.
        /// </summary>
        public static void TryCreateLoveLetterForHousehold(Household household)
        {
            int chanceOfLoveLetter = kChanceOfLoveLetterNormal;
            // The holiday check comes first, so on a spring holiday the holiday chance applies
            // even though the season is also spring.
            if (HolidayManager.Instance != null && HolidayManager.Instance.IsSpringHoliday)
            {
                chanceOfLoveLetter = kChanceOfLoveLetterOnSpringHoliday;
            }
            else if (SeasonsManager.CurrentSeason == Season.Spring)
            {
                chanceOfLoveLetter = kChanceOfLoveLetterInSpring;
            }
            if (RandomUtil.RandomChance(chanceOfLoveLetter))
            {
                // The dictionary stays null until the first member yields a partner. If it is
                // still null after the loop, no member qualified and no letter is sent.
                PairedListDictionary<Sim, IMiniSimDescription> possibleSenders = null;
                foreach (Sim sim in household.CurrentMembers.SimList)
                {
                    IMiniSimDescription sender = TryPickLoveLetterSender(sim);
                    if (sender != null)
                    {
                        Lazy.Set<PairedListDictionary<Sim, IMiniSimDescription>, Sim, IMiniSimDescription>(ref possibleSenders, sim, sender);
                    }
                }
                if (possibleSenders != null)
                {
                    KeyValuePair<Sim, IMiniSimDescription> kvp = RandomUtil.GetRandomKeyValuePairFromPairedListDictionary<Sim, IMiniSimDescription>(possibleSenders);
                    // The household member becomes the letter's ActorSimID and the chosen partner
                    // becomes TargetSimID. Passing false makes this a spontaneous letter with no
                    // delivery delay.
                    CreateLetterAndPlaceInMailbox(kvp.Key, kvp.Value.SimDescriptionId, false);
                }
            }
        }

        /// <summary>
        /// This walks every relationship of the actor, in and out of the world. It keeps each other
        /// Sim that can be written to and is attracted to or romantic with the actor, and returns
        /// one of them at random, or null when none qualify.
        /// </summary>
        private static IMiniSimDescription TryPickLoveLetterSender(Sim actor)
        {
            List<IMiniSimDescription> possibleTargets = null;
            SimDescription simDescription = actor.SimDescription;
            foreach (IMiniRelationship miniRelationship in Relationship.GetAllInAndOutOfWorld(simDescription))
            {
                IMiniSimDescription target = SimDescription.GetIMiniSimDescription(miniRelationship.GetOtherSimDescriptionId(simDescription));
                if (target != null && Mailbox.WriteLoveLetterMailboxInteraction.Definition.CanWriteLetterTo(simDescription, target))
                {
                    if (miniRelationship.AreAttracted || miniRelationship.AreRomantic())
                    {
                        Lazy.Add<List<IMiniSimDescription>, IMiniSimDescription>(ref possibleTargets, target);
                    }
                }
            }
            if (possibleTargets != null)
            {
                return RandomUtil.GetRandomObjectFromList<IMiniSimDescription>(possibleTargets);
            }
            return null;
        }

        public static void CreateLetterAndPlaceInMailbox(Sim receiver, ulong targetSimID, bool isResponse)
        {
            // When object creation fails, or the object does not cast to LoveLetter, nothing is
            // mailed.
            LoveLetter loveLetter = GlobalFunctions.CreateObjectOutOfWorld("LoveLetter", ProductVersion.EP8) as LoveLetter;
            if (loveLetter != null)
            {
                // The receiver's own id goes into ActorSimID, so the Sim who opens the letter is
                // always its actor.
                loveLetter.ActorSimID = receiver.SimDescription.SimDescriptionId;
                loveLetter.TargetSimID = targetSimID;
                // Only responses get a timestamp and delay. Spontaneous letters keep
                // TimeToDelivery 0 and pass true as the second AddMail argument, while responses
                // pass false.
                if (isResponse)
                {
                    loveLetter.IsResponse = true;
                    loveLetter.CreationTimeStamp = SimClock.CurrentTime();
                    loveLetter.TimeToDelivery = RandomUtil.GetInt(kMinMaxTimeForResponse[0], kMinMaxTimeForResponse[1]);
                }
                // The mailbox is looked up on the receiver's home lot.
                Mailbox mailbox = receiver.LotHome.FindMailbox();
                mailbox.AddMail(loveLetter, !isResponse);
            }
        }

        /// <summary>
        /// When both Sims are instantiated, a social rule for "Write Love Letter" decides
        /// acceptance, and a missing rule counts as rejection. Otherwise an additive liking
        /// threshold decides it. Both out parameters are assigned on every path before any early
        /// return.
        /// </summary>
        private bool DecideAcceptReject(out IMiniSimDescription actorMSD, out IMiniSimDescription targetMSD)
        {
            bool accepted = false;
            SimDescription actorDesc = SimDescription.Find(ActorSimID);
            SimDescription targetDesc = SimDescription.Find(TargetSimID);
            Sim actor = actorDesc != null ? actorDesc.CreatedSim : null;
            Sim target = targetDesc != null ? targetDesc.CreatedSim : null;
            if (actor != null && target != null)
            {
                actorMSD = actorDesc;
                targetMSD = targetDesc;
                // The target is passed as both target and recipient of the rule lookup.
                SocialRuleLHS rule = Conversation.FindMostSuitableRule(actor, target, target, "Write Love Letter", (ActiveTopic)null);
                if (rule == null)
                {
                    return false;
                }
                accepted = rule.IsSocialAccepted();
            }
            else
            {
                // For example, the base is 20. Being romantic adds -10, being attracted adds -10,
                // the target having a partner adds +10, a Charismatic actor adds -5 and a Loner
                // target adds +10. That gives a threshold of 15, so a liking of 18 is accepted and
                // 14 is rejected.
                float threshhold = kBaseLTRToAccept;
                actorMSD = SimDescription.GetIMiniSimDescription(ActorSimID);
                targetMSD = SimDescription.GetIMiniSimDescription(TargetSimID);
                // A missing description or relationship rejects the letter, and the out values
                // found so far are still returned.
                if (actorMSD == null)
                {
                    return false;
                }
                if (targetMSD == null)
                {
                    return false;
                }
                IMiniRelationship actorMiniRelationship = actorMSD.GetMiniRelationship(targetMSD);
                if (actorMiniRelationship == null)
                {
                    return false;
                }
                if (actorMiniRelationship.AreRomantic())
                {
                    threshhold += kLTRModIfRomanticallyInvolved;
                }
                if (actorMiniRelationship.AreAttracted)
                {
                    threshhold += kLTRModIfAttracted;
                }
                if (targetMSD.PartnerId > 0L)
                {
                    threshhold += kLTRModIfTargetHasPartner;
                }
                for (int index = 0; index < kActorTraitModifiers.Length; index++)
                {
                    if (actorMSD.HasTrait((ulong)kActorTraitModifiers[index]))
                    {
                        threshhold += kActorTraitModifierAmounts[index];
                    }
                }
                for (int index = 0; index < kTargetTraitModifiers.Length; index++)
                {
                    if (targetMSD.HasTrait((ulong)kTargetTraitModifiers[index]))
                    {
                        threshhold += kTargetTraitModifierAmounts[index];
                    }
                }
                // The comparison is inclusive, so liking exactly equal to the threshold is
                // accepted.
                accepted = (actorMiniRelationship.CurrentLTRLiking >= threshhold);
            }
            return accepted;
        }

        /// <summary>
        /// This moves the pair's liking by the accept or reject amount. Romance visibility is
        /// updated only when the Sim checking the mail is not the letter's actor.
        /// </summary>
        private void UpdateLTRAndRomanceVisibilityIfNeeded(Sim actorCheckingMail, bool accepted)
        {
            float ltrMod = accepted ? kLTRLikingModForAccept : kLTRLikingModForReject;
            bool flag = actorCheckingMail.SimDescription.SimDescriptionId != ActorSimID;
            SimDescription actorDesc = SimDescription.Find(ActorSimID);
            if (actorDesc != null)
            {
                SimDescription targetDesc = SimDescription.Find(TargetSimID);
                if (targetDesc != null)
                {
                    // When both Sims have full descriptions, the relationship is fetched, with the
                    // true argument passed, and its LTR liking is updated directly.
                    Relationship relationship = actorDesc.GetRelationship(targetDesc, true);
                    relationship.LTR.UpdateLiking(ltrMod);
                    if (flag)
                    {
                        RomanceVisibilityState rvs = relationship.RomanceVisibilityState;
                        if (rvs != null)
                        {
                            rvs.UpdateRomanceVisibilityForLoveLetter();
                        }
                    }
                }
                else
                {
                    // When the target exists only as a mini description, mini relationships are
                    // used instead.
                    MiniSimDescription targetMiniDesc = MiniSimDescription.Find(TargetSimID);
                    if (targetMiniDesc != null)
                    {
                        if (flag)
                        {
                            RomanceVisibilityState.UpdateVisibilityPoints(null, actorDesc, targetMiniDesc, RomanceVisibilityState.kRomanceVisibilityPointsForLoveLetter, false);
                        }
                        MiniRelationship actorToTarget = actorDesc.GetMiniRelationship(targetMiniDesc) as MiniRelationship;
                        MiniRelationship targetToActor = targetMiniDesc.GetMiniRelationship(actorDesc) as MiniRelationship;
                        if (actorToTarget != null && targetToActor != null)
                        {
                            // The actor-to-target value is shifted and copied into the reverse
                            // direction, so both sides end equal. For example, 30 with an accept
                            // gives 40 in each direction. Each side's LTR is then refreshed from
                            // its value.
                            actorToTarget.Value += ltrMod;
                            targetToActor.Value = actorToTarget.Value;
                            actorToTarget.UpdateLTR(targetMiniDesc);
                            targetToActor.UpdateLTR(MiniSimDescription.Find(ActorSimID));
                            Sim createdActor = actorDesc.CreatedSim;
                            if (createdActor != null)
                            {
                                // Only an instantiated actor has a socializing UI to refresh.
                                createdActor.SocialComponent.UpdateSocializingUI();
                            }
                        }
                    }
                }
            }
        }

        public void OnEnteringMailbox()
        {
        }

        /// <summary>
        /// The letter object is destroyed once its transfer completes.
        /// </summary>
        public void OnTransferComplete(Sim actor)
        {
            Destroy();
        }

        /// <summary>
        /// Response letters go through DecideAcceptReject, which plays a sting on the mail-checking
        /// Sim and applies the liking change even when a lookup failed. Spontaneous letters only
        /// show a notification chosen by romance state and raise an event.
        /// </summary>
        public void OnRemovalFromMailbox(Sim actor)
        {
            IMiniSimDescription actorMSD;
            IMiniSimDescription targetMSD;
            TNSNames tnsId;
            bool accepted;
            string sfxName;
            if (IsResponse)
            {
                accepted = DecideAcceptReject(out actorMSD, out targetMSD);
                tnsId = accepted ? TNSNames.LoveLetterResponseAccepted : TNSNames.LoveLetterResponseRejected;
                sfxName = accepted ? "sting_loveletter_accept" : "sting_loveletter_reject";
                // The sting plays on the Sim who took the letter out, whether or not a
                // notification can be shown.
                Audio.StartObjectSound(actor.ObjectId, sfxName, false);
                // The notification needs both descriptions for thumbnails, genders and text, so it
                // is skipped when either is missing.
                if (actorMSD != null && targetMSD != null)
                {
                    NotificationSystem.Show(tnsId, actorMSD.GetThumbnailKey(ThumbnailSize.Medium, 0), targetMSD.GetThumbnailKey(ThumbnailSize.Medium, 0), null, null, new bool[] { actorMSD.IsFemale, targetMSD.IsFemale }, false, null, new object[]
                    {
                        actorMSD,
                        targetMSD
                    });
                }
                UpdateLTRAndRomanceVisibilityIfNeeded(actor, accepted);
            }
            else
            {
                actorMSD = SimDescription.GetIMiniSimDescription(ActorSimID);
                targetMSD = SimDescription.GetIMiniSimDescription(TargetSimID);
                // Without both descriptions and a relationship between them, no notification is
                // shown for a spontaneous letter.
                IMiniRelationship miniRelationship = (actorMSD != null && targetMSD != null) ? actorMSD.GetMiniRelationship(targetMSD) : null;
                if (miniRelationship != null)
                {
                    if (miniRelationship.AreRomantic())
                    {
                        // For a romantic pair with liking 85, the high-romance notification is
                        // shown. With liking 60 the ordinary romantic one is shown.
                        tnsId = miniRelationship.CurrentLTRLiking >= kLTRForHighRomanceTNS ? TNSNames.LoveLetterSpontaneousHighRomanticState : TNSNames.LoveLetterSpontaneousRomanticState;
                    }
                    else
                    {
                        tnsId = TNSNames.LoveLetterSpontaneousNoRomanticState;
                    }
                    NotificationSystem.Show(tnsId, actorMSD.GetThumbnailKey(ThumbnailSize.Medium, 0), targetMSD.GetThumbnailKey(ThumbnailSize.Medium, 0), null, null, new bool[] { actorMSD.IsFemale, targetMSD.IsFemale }, false, null, new object[]
                    {
                        actorMSD,
                        targetMSD
                    });
                }
                // The event is raised only when the actor has a full description with an
                // instantiated Sim.
                SimDescription actorDesc = actorMSD as SimDescription;
                if (actorDesc != null)
                {
                    Sim actor2 = actorDesc.CreatedSim;
                    if (actor2 != null)
                    {
                        EventTracker.SendEvent(new MiniSimDescriptionTargetEvent(EventTypeId.kGetLoveLetterFromSim, actor2, targetMSD));
                    }
                }
            }
        }

        /// <summary>
        /// Responses stay hidden until at least TimeToDelivery Sim days have passed since
        /// CreationTimeStamp.
        /// </summary>
        public bool CanTransferToVisibleList()
        {
            return SimClock.ElapsedTime(TimeUnit.Days, CreationTimeStamp) >= TimeToDelivery;
        }
    }
}
