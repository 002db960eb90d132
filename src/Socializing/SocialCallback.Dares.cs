/*
 * Holds the social callbacks for psychic readings, vampire and alien socials, seasonal socials,
 * online dating chat and dares. Each callback receives the actor, the target and the interaction
 * that fired it, then applies buffs, motive changes, funds or events, or queues a follow-up
 * interaction. Most dare callbacks share one flow: GetDareCandidates filters the sims on the
 * actor's lot by the dare's name, then either the player picks one sim in a phone picker or, for
 * autonomous interactions, one is chosen at random. The chosen sim then becomes the other party of
 * a social that is queued on the target. The text functions choose a localized action label from
 * the actor's traits and gender.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using static Sims3.Gameplay.Objects.Alchemy.MagicWand;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Queries = Sims3.Gameplay.Queries;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Resolves an accepted private reading by the actor, whose occupation is read as the
        /// fortune teller career. The outcome quality sets the target's buff, a base fee and a
        /// notification. On the Mystic branch the fee is then scaled, and finally the career is
        /// told that the reading is done.
        /// </summary>
        public static void OnPrivateReadingAccept(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            // Stays 0 when the target lives in the actor's household, so household readings never
            // pay anything, even after the Mystic scaling.
            float val = 0f;
            FortuneTellerCareer occupation = actor.Occupation as FortuneTellerCareer;
            // The branch name decides both the chance table used for the quality roll and whether
            // the Mystic multiplier is applied later.
            bool isMystic = occupation.CurLevelBranchName == "Mystic";
            int eventLevel = occupation.Level;
            FortuneTellerCareer.FortuneTellerEventQuality psychicReadingEventMultiplier;
            // A supernatural skeptic always gets a Terrible reading, whatever the actor's branch
            // or level.
            if (target.HasTrait(TraitNames.SupernaturalSkeptic))
            {
                psychicReadingEventMultiplier = FortuneTellerCareer.FortuneTellerEventQuality.Terrible;
            }
            else if (isMystic)
            {
                // The career level selects a row of weights, and the weighted index is cast
                // straight to the quality enum, so the order of the weights in each row must match
                // the order of the enum's values.
                psychicReadingEventMultiplier =
                    (FortuneTellerCareer.FortuneTellerEventQuality)
                    (byte)
                    RandomUtil.GetWeightedIndex(FortuneTellerCareer.sMysticPsychicReadingChances[eventLevel]);
            }
            else
            {
                psychicReadingEventMultiplier =
                    (FortuneTellerCareer.FortuneTellerEventQuality)
                    (byte)
                    RandomUtil.GetWeightedIndex(FortuneTellerCareer.sScamArtistPsychicReadingChances[eventLevel]);
            }
            // Each case below adds one buff to the target, sets the matching base fee for a target
            // outside the household, and shows the same style of notification with a key that
            // names the quality.
            FortuneTellerCareer.FortuneTellerEventQuality eventQuality = psychicReadingEventMultiplier;
            switch (eventQuality)
            {
                case FortuneTellerCareer.FortuneTellerEventQuality.Terrible:
                    target.BuffManager.AddElement(BuffNames.CompleteNonsense, Origin.FromPrivateReading);
                    if (!actor.Household.Contains(target.SimDescription))
                    {
                        val = FortuneTellerCareer.TerribleReadingBaseSimoleons;
                    }
                    // The notification text is gendered for both sims and gets the actor and the
                    // target as its arguments.
                    actor.ShowTNSIfSelectable(
                        SocialCallback.LocalizeString(new bool[] { actor.IsFemale, target.IsFemale }, "TerribleReading",
                            new object[] { actor, target }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    break;

                case FortuneTellerCareer.FortuneTellerEventQuality.Passible:
                    target.BuffManager.AddElement(BuffNames.TakingPrecautions, Origin.FromPrivateReading);
                    if (!actor.Household.Contains(target.SimDescription))
                    {
                        val = FortuneTellerCareer.PassibleReadingBaseSimoleons;
                    }
                    actor.ShowTNSIfSelectable(
                        SocialCallback.LocalizeString(new bool[] { actor.IsFemale, target.IsFemale }, "PassibleReading",
                            new object[] { actor, target }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    break;

                case FortuneTellerCareer.FortuneTellerEventQuality.Good:
                    target.BuffManager.AddElement(BuffNames.ItMayComeTrue, Origin.FromPrivateReading);
                    if (!actor.Household.Contains(target.SimDescription))
                    {
                        val = FortuneTellerCareer.GoodReadingBaseSimoleons;
                    }
                    actor.ShowTNSIfSelectable(
                        SocialCallback.LocalizeString(new bool[] { actor.IsFemale, target.IsFemale }, "GoodReading",
                            new object[] { actor, target }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    break;

                case FortuneTellerCareer.FortuneTellerEventQuality.Great:
                    target.BuffManager.AddElement(BuffNames.TotalBeliever, Origin.FromPrivateReading);
                    if (!actor.Household.Contains(target.SimDescription))
                    {
                        val = FortuneTellerCareer.GreatReadingBaseSimoleons;
                    }
                    actor.ShowTNSIfSelectable(
                        SocialCallback.LocalizeString(new bool[] { actor.IsFemale, target.IsFemale }, "GreatReading",
                            new object[] { actor, target }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    break;
            }
            // The multiplier table is indexed from level 6. For example, a level 7 Mystic uses
            // entry 1, so a base fee of 100 times that entry becomes the payout.
            if (isMystic)
            {
                val *= FortuneTellerCareer.kMysticCareerPrivateReadingMultipliers[(eventLevel - 6)];
            }
            // This is skipped when there is no fee, for example for a household member, so zero is
            // never paid out. The cast to int drops any fraction left by the multiplier.
            if (val > 0f)
            {
                actor.ModifyFunds((int)val);
            }
            // Runs for every outcome, including Terrible and unpaid household readings.
            occupation.OnPrivateReadingCompleted(actor, target);
        }

        /// <summary>
        /// A rejected private reading has no effect: no buff, no fee and no career progress.
        /// </summary>
        public static void OnPrivateReadingReject(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
        }

        /// <summary>
        /// The social is aimed at the actor and queued on the target, so the target confesses to
        /// the actor. It takes the priority of the interaction that fired the callback.
        /// </summary>
        public static void PushVampireConfess(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            InteractionDefinition interaction2 = new SocialInteractionA.Definition("Confess to Being a Vampire",
                new string[0], null, false);
            InteractionInstance instance = interaction2.CreateInstance(actor, target, i.GetPriority(), false, true);
            target.InteractionQueue.Add(instance);
        }

        /// <summary>
        /// Mirrors PushVampireConfess with the denial social: the target denies to the actor at the
        /// firing interaction's priority.
        /// </summary>
        public static void PushVampireDeny(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            InteractionDefinition interaction2 = new SocialInteractionA.Definition("Deny Being A Vampire",
                new string[0], null, false);
            InteractionInstance instance = interaction2.CreateInstance(actor, target, i.GetPriority(), false, true);
            target.InteractionQueue.Add(instance);
        }

        /// <summary>
        /// The actor always gains fun first. After that, exactly one outcome applies, checked in
        /// this order: a vampire target may intimidate back, an enemy may start a fight, a target
        /// with a listed trait becomes Terrified, and any other target becomes Scared.
        /// </summary>
        public static void OnIntimidateAccept(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            actor.Motives.ChangeValue(CommodityKind.Fun, kIntimidateFunGain);
            // Passing false means no relationship is made here, so the result can be null. That is
            // why the enemy check tests it before use.
            Relationship relationship = actor.GetRelationship(target, false);
            // When this roll succeeds, the vampire target queues its own intimidate at the actor
            // and gets no fear buff.
            if (target.SimDescription.IsVampire && RandomUtil.RandomChance(kIntimidateVampireIntimidateBackChance))
            {
                InteractionDefinition interaction2 = new SocialInteractionA.Definition("Vampire Intimidate",
                    new string[0], null, false);
                InteractionInstance instance = interaction2.CreateInstance(actor, target, i.GetPriority(), false, true);
                target.InteractionQueue.Add(instance);
                return;
            }
            // The fight is queued on the target against the actor. Like the vampire branch, it
            // returns before any fear buff is added.
            if (relationship != null && relationship.AreEnemies() && RandomUtil.RandomChance(kIntimidateEnemyFightChance))
            {
                InteractionDefinition interaction2 = new SituationSocial.Definition("Fight!", new string[0], null,
                    false);
                InteractionInstance instance = interaction2.CreateInstance(actor, target, i.GetPriority(), false, false);
                target.InteractionQueue.Add(instance);
                return;
            }
            if (target.TraitManager.HasAnyElement(kIntimidateTerrifyTraits))
            {
                target.BuffManager.AddElement(BuffNames.Terrified, Origin.FromVampire);
                return;
            }
            target.BuffManager.AddElement(BuffNames.Scared, Origin.FromVampire);
        }

        /// <summary>
        /// Reverses the accept reward: the actor loses the same amount of fun it would have gained,
        /// and the target gains it.
        /// </summary>
        public static void OnIntimidateReject(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            actor.Motives.ChangeValue(CommodityKind.Fun, -kIntimidateFunGain);
            target.Motives.ChangeValue(CommodityKind.Fun, kIntimidateFunGain);
        }

        /// <summary>
        /// The romantic response only gives the actor the same fun gain, with no buff and no
        /// follow-up.
        /// </summary>
        public static void OnIntimidateRomantic(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            actor.Motives.ChangeValue(CommodityKind.Fun, kIntimidateFunGain);
        }

        /// <summary>
        /// Dazes the target and shows a notification gendered by the target, with the target and
        /// then the actor as its arguments.
        /// </summary>
        public static void OnHypnoticGazeSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.Dazed, Origin.FromVampire);
            actor.ShowTNSIfSelectable(
                SocialCallback.LocalizeString(target.IsFemale, "HypnotizedTNS", new object[] { target, actor }),
                StyledNotification.NotificationStyle.kSimTalking);
        }

        /// <summary>
        /// On failure the gaze may turn back on the actor, dazing it with the same buff a success
        /// would give the target.
        /// </summary>
        public static void OnHypnoticGazeFailure(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            if (RandomUtil.RandomChance(OccultVampire.kHypnoticGazeBackfireChance))
            {
                actor.BuffManager.AddElement(BuffNames.Dazed, Origin.FromVampire);
            }
        }

        /// <summary>
        /// The duel is aimed at the target and pushed as a continuation on the actor's own queue.
        /// It always runs at user-directed priority, whatever the firing interaction's priority
        /// was.
        /// </summary>
        public static void PushSpellcastingDuel(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            InteractionInstance interactionToQueue =
                SpellcastingDuel.Singleton.CreateInstance((target as IGameObject), actor,
                    new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
            actor.InteractionQueue.PushAsContinuation(interactionToQueue, true);
        }

        /// <summary>
        /// Gives the target a trick-or-treat item, then reports the trick-or-treat event for the
        /// target whether or not an item was handed out.
        /// </summary>
        public static void OnTrickOrTreatAccept(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            IGameObject theItem = TrickOrTreatSituation.GetTrickOrTreatItem();
            if (theItem != null)
            {
                // An item that doesn't fit in the target's inventory is destroyed so it isn't left
                // over, and then no notification is shown.
                if (!target.Inventory.TryToAdd(theItem))
                {
                    theItem.Destroy();
                }
                else if (!(theItem is Candy))
                {
                    target.ShowTNSIfSelectable(
                        Localization.LocalizeString(target.IsFemale,
                            "Gameplay/Situation/TrickorTreat:SpecialObjectTNS", new object[] { theItem }),
                        StyledNotification.NotificationStyle.kGameMessagePositive, target.ObjectId,
                        theItem.ObjectId);
                    // Magic gnome items also send the seasonal gnome event on top of the
                    // notification.
                    if (theItem is IMagicGnomeFall)
                    {
                        EventTracker.SendEvent(EventTypeId.kReceivedSeasonalGnome);
                    }
                }
            }
            EventTracker.SendEvent(EventTypeId.kWentTrickOrTreating, target);
        }

        /// <summary>
        /// An accepted mind control adds the Servitude buff to the target; the actor is unchanged.
        /// </summary>
        public static void OnMindControlAccept(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.Servitude, Origin.FromAlienBrainWaves);
        }

        /// <summary>
        /// Chooses the action label for starting a snowball fight. Daredevil is checked before
        /// Evil, so an actor with both traits gets the Daredevil text. Only the actor's traits and
        /// gender select the string.
        /// </summary>
        public static string InititateSnowballFightTextFunction(string key, Sim actor, Sim target,
            SimDescription parameter)
        {
            // The trait-specific part is appended to this shared table prefix to form the full
            // localization key.
            string stringkey = "Gameplay/Excel/Socializing/Action:";
            string partKey = string.Empty;
            if (actor.HasTrait(TraitNames.Daredevil))
            {
                partKey = "InitiateSnowballFightDaredevil";
            }
            else if (actor.HasTrait(TraitNames.Evil))
            {
                partKey = "InitiateSnowballFightEvil";
            }
            else
            {
                partKey = "InitiateSnowballFight";
            }
            return Localization.LocalizeString(actor.IsFemale, stringkey + partKey, new object[0]);
        }

        /// <summary>
        /// Uses the same Daredevil-then-Evil order as the initiate label, but with the keys for
        /// being asked to a snowball fight.
        /// </summary>
        public static string BeAskedToSnowballFightTextFunction(string key, Sim actor, Sim target,
            SimDescription parameter)
        {
            string stringkey = "Gameplay/Excel/Socializing/Action:";
            string partKey = string.Empty;
            if (actor.HasTrait(TraitNames.Daredevil))
            {
                partKey = "BeAskedToSnowballFightDaredevil";
            }
            else if (actor.HasTrait(TraitNames.Evil))
            {
                partKey = "BeAskedToSnowballFightEvil";
            }
            else
            {
                partKey = "BeAskedToSnowballFight";
            }
            return Localization.LocalizeString(actor.IsFemale, stringkey + partKey, new object[0]);
        }

        /// <summary>
        /// Water balloon version of the initiate label: Daredevil wins over Evil, and otherwise the
        /// plain key is used.
        /// </summary>
        public static string InititateWaterBalloonFightTextFunction(string key, Sim actor, Sim target,
            SimDescription parameter)
        {
            string stringkey = "Gameplay/Excel/Socializing/Action:";
            string partKey = string.Empty;
            if (actor.HasTrait(TraitNames.Daredevil))
            {
                partKey = "InitiateWaterBalloonFightDaredevil";
            }
            else if (actor.HasTrait(TraitNames.Evil))
            {
                partKey = "InitiateWaterBalloonFightEvil";
            }
            else
            {
                partKey = "InitiateWaterBalloonFight";
            }
            return Localization.LocalizeString(actor.IsFemale, stringkey + partKey, new object[0]);
        }

        /// <summary>
        /// Water balloon version of the being-asked label, with the same trait order and the same
        /// gendering by the actor.
        /// </summary>
        public static string BeAskedToWaterBalloonFightTextFunction(string key, Sim actor, Sim target,
            SimDescription parameter)
        {
            string stringkey = "Gameplay/Excel/Socializing/Action:";
            string partKey = string.Empty;
            if (actor.HasTrait(TraitNames.Daredevil))
            {
                partKey = "BeAskedToWaterBalloonFightDaredevil";
            }
            else if (actor.HasTrait(TraitNames.Evil))
            {
                partKey = "BeAskedToWaterBalloonFightEvil";
            }
            else
            {
                partKey = "BeAskedToWaterBalloonFight";
            }
            return Localization.LocalizeString(actor.IsFemale, stringkey + partKey, new object[0]);
        }

        /// <summary>
        /// Hands the successful chat straight to the online dating manager for this pair of sims.
        /// </summary>
        public static void OnlineDatingChatSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            OnlineDatingManager.ChatSuccess(actor, target);
        }

        /// <summary>
        /// Hands the failed chat straight to the online dating manager for this pair of sims.
        /// </summary>
        public static void OnlineDatingChatFailure(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            OnlineDatingManager.ChatFailure(actor, target);
        }

        /// <summary>
        /// Builds the picker entries for a dare from the sims on the actor's current lot. The dare
        /// name must exactly equal one of the literal names below for its extra age and family
        /// rules to apply; any other name gets only the shared rules. Each entry describes the
        /// candidate's relationship with the target, not with the actor.
        /// </summary>
        public static List<PhoneSimPicker.SimPickerInfo> GetDareCandidates(Sim actor, Sim target, string interactionName)
        {
            Lot currentLot = actor.LotCurrent;
            Sim[] sims = currentLot.GetSims().ToArray();
            List<PhoneSimPicker.SimPickerInfo> list = new List<PhoneSimPicker.SimPickerInfo>();
            foreach (Sim sim in sims)
            {
                SimDescription simDescription = sim.SimDescription;
                // These sims are never offered for any dare.
                if (simDescription.HasActiveRole || simDescription.IsZombie || simDescription.Baby)
                {
                    continue;
                }
                // For romantic dares the candidate must suit the target. Children never qualify, a
                // teen target only gets teens, and an adult target gets no teens or younger. For
                // example, a teen target with a young adult candidate is skipped by the second
                // test.
                if (interactionName == "Dare To Kiss" || interactionName == "Dare To Lets Go On A Date")
                {
                    if (simDescription.ChildOrBelow ||
                        (target.SimDescription.Teen && !simDescription.Teen) ||
                        (target.SimDescription.YoungAdultOrAbove && simDescription.TeenOrBelow))
                    {
                        continue;
                    }
                    Genealogy genealogy = target.Genealogy;
                    Genealogy genealogy2 = simDescription.Genealogy;
                    // Relatives close enough to rule out romance with the target are dropped as
                    // well.
                    bool flag = genealogy.IsSufficientlyRelatedToRuleOutRomance(genealogy2);
                    if (flag)
                    {
                        continue;
                    }
                }
                if (interactionName == "Dare To Watch A Gross Video" && simDescription.ChildOrBelow)
                {
                    continue;
                }
                // The keg stand dare drops only the target and anyone teen or younger, so the
                // actor can still be picked. Every other dare drops both the actor and the target.
                if (interactionName == "Dare To Do A Keg Stand")
                {
                    if (simDescription.TeenOrBelow || sim == target)
                    {
                        continue;
                    }
                }
                else if (sim == actor || sim == target)
                {
                    continue;
                }
                if (interactionName == "Dare To Ask For Test Answers" && simDescription.TeenOrBelow)
                {
                    continue;
                }
                PhoneSimPicker.SimPickerInfo item = default(PhoneSimPicker.SimPickerInfo);
                item.SimDescription = simDescription;
                item.FirstName = simDescription.FirstName;
                item.LastName = simDescription.LastName;
                item.Thumbnail = simDescription.GetThumbnailKey(ThumbnailSize.Medium, 0);
                // The relationship is read between the candidate and the target without creating
                // one, so candidates unknown to the target fall to the else branch.
                Relationship relationship = Relationship.Get(sim, target, false);
                if (relationship != null)
                {
                    LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
                    string name = lTRData.GetName(target.SimDescription, (IMiniSimDescription)sim.SimDescription);
                    item.RelationShip = (float)relationship.LTR.Liking;
                    item.RelationshipText = name;
                    item.LtrType = relationship.LTR.CurrentLTR;
                    item.IsPetToPetRel = relationship.IsPetToPetRelationship;
                    // Always false here; this list does not mark coworkers.
                    item.CoWorker = false;
                    item.Friend = relationship.AreFriends();
                    item.RelationshipWithFirstName = target.FirstName;
                }
                else
                {
                    // Candidates with no relationship to the target are shown as acquaintances
                    // with a liking of 0.
                    LTRData lTRData2 = LTRData.Get(LongTermRelationshipTypes.Acquaintance);
                    item.RelationshipText = lTRData2.GetName(target.SimDescription, simDescription);
                    item.LtrType = LongTermRelationshipTypes.Acquaintance;
                    item.RelationShip = 0f;
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Runs the shared dare flow: collect candidates, get one of them, and queue the llama
        /// insult on the target aimed at that sim. Nothing happens when there are no candidates,
        /// when the picker closes without exactly one choice, or when the chosen sim isn't
        /// instantiated.
        /// </summary>
        public static void OnImplyLlamaFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            List<PhoneSimPicker.SimPickerInfo> list = null;
            list = GetDareCandidates(actor, target, interaction);
            if (list.Count != 0)
            {
                List<object> list2;
                // Player-directed dares open a picker that pauses the game and allows one choice.
                // Autonomous dares skip the dialog and take a random candidate.
                if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                {
                    list2 = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PauseSimulator, list,
                        LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]),
                        LocalizeString("Cancel", new object[0]), 1);
                }
                else
                {
                    list2 = new List<object>();
                    list2.Add(list[RandomUtil.GetInt(list.Count - 1)].SimDescription);
                }
                if (list2 != null && list2.Count == 1)
                {
                    // The picker returns SimDescription objects, and one may have no created sim
                    // in the world, so both null checks are needed before queuing.
                    SimDescription simDescription = list2[0] as SimDescription;
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        InteractionDefinition interaction2 = new SocialInteractionA.Definition("Imply Mother is a Llama",
                            new string[0], null, false);
                        InteractionInstance instance =
                            interaction2.CreateInstance(simDescription.CreatedSim, target, i.GetPriority(), false, true);
                        // AddNext places the insult ahead of the target's other queued
                        // interactions.
                        target.InteractionQueue.AddNext(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the target to dive into a randomly chosen dumpster on the target's own lot, queued
        /// next at the target's inherited priority. On a lot with no dumpster, nothing is queued.
        /// </summary>
        public static void OnDumpsterDiveFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            IDumpster[] objects = Queries.GetObjects<IDumpster>(target.LotCurrent);
            if (objects.Length > 0)
            {
                IDumpster dumpster = objects[RandomUtil.GetInt(objects.Length - 1)];
                InteractionInstance instance = dumpster.DumpsterDiveInteraction.CreateInstance((dumpster as IGameObject),
                    target, target.InheritedPriority(), false, true);
                target.InteractionQueue.AddNext(instance);
            }
        }

        /// <summary>
        /// Queues the streak on the target, aimed at itself, at its inherited priority, ahead of
        /// its other queued interactions. No candidate is involved.
        /// </summary>
        public static void OnStreakFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            InteractionInstance instance = Sim.Streak.Singleton.CreateInstance((target as IGameObject),
                target, target.InheritedPriority(), false, true);
            target.InteractionQueue.AddNext(instance);
        }

        /// <summary>
        /// Same flow as the llama dare, but the target is queued to kiss the chosen sim, and the
        /// kiss is placed next in the target's queue. The candidates have already passed the age
        /// and family checks for romantic dares.
        /// </summary>
        public static void OnDareToKissFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            List<PhoneSimPicker.SimPickerInfo> list = null;
            list = GetDareCandidates(actor, target, interaction);
            if (list.Count != 0)
            {
                List<object> list2;
                if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                {
                    list2 = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PauseSimulator, list,
                        LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]),
                        LocalizeString("Cancel", new object[0]), 1);
                }
                else
                {
                    list2 = new List<object>();
                    list2.Add(list[RandomUtil.GetInt(list.Count - 1)].SimDescription);
                }
                if (list2 != null && list2.Count == 1)
                {
                    SimDescription simDescription = list2[0] as SimDescription;
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        InteractionDefinition interaction2 = new SocialInteractionA.Definition("Heat Of The Moment Kiss",
                            new string[0], null, false);
                        InteractionInstance instance =
                            interaction2.CreateInstance(simDescription.CreatedSim, target, i.GetPriority(), false, true);
                        target.InteractionQueue.AddNext(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow, but the request for test answers is appended to the end of the target's queue
        /// instead of being placed next. The candidates exclude anyone teen or younger.
        /// </summary>
        public static void OnDareTestAnswersFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            List<PhoneSimPicker.SimPickerInfo> list = null;
            list = GetDareCandidates(actor, target, interaction);
            if (list.Count != 0)
            {
                List<object> list2;
                if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                {
                    list2 = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PauseSimulator, list,
                        LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]),
                        LocalizeString("Cancel", new object[0]), 1);
                }
                else
                {
                    list2 = new List<object>();
                    list2.Add(list[RandomUtil.GetInt(list.Count - 1)].SimDescription);
                }
                if (list2 != null && list2.Count == 1)
                {
                    SimDescription simDescription = list2[0] as SimDescription;
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        InteractionDefinition interaction2 = new SocialInteractionA.Definition("Ask for Test Answers",
                            new string[0], null, false);
                        InteractionInstance instance =
                            interaction2.CreateInstance(simDescription.CreatedSim, target, i.GetPriority(), false, true);
                        target.InteractionQueue.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow, with the date proposal to the chosen sim appended to the target's queue. The
        /// candidates pass the same age and family checks as the kiss dare.
        /// </summary>
        public static void OnDareGoOnDateFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            List<PhoneSimPicker.SimPickerInfo> list = null;
            list = GetDareCandidates(actor, target, interaction);
            if (list.Count != 0)
            {
                List<object> list2;
                if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                {
                    list2 = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PauseSimulator, list,
                        LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]),
                        LocalizeString("Cancel", new object[0]), 1);
                }
                else
                {
                    list2 = new List<object>();
                    list2.Add(list[RandomUtil.GetInt(list.Count - 1)].SimDescription);
                }
                if (list2 != null && list2.Count == 1)
                {
                    SimDescription simDescription = list2[0] as SimDescription;
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        InteractionDefinition interaction2 = new SocialInteractionA.Definition("Lets Go On Date",
                            new string[0], null, false);
                        InteractionInstance instance =
                            interaction2.CreateInstance(simDescription.CreatedSim, target, i.GetPriority(), false, true);
                        target.InteractionQueue.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Accepting this dare runs no follow-up; no candidate is picked and nothing is queued.
        /// </summary>
        public static void OnRantAboutDeathFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
        }

        /// <summary>
        /// Same flow, but it uses the show-videos interaction aimed at the chosen sim, placed next
        /// on the target's queue. Only children and younger are removed beyond the shared rules.
        /// </summary>
        public static void OnWatchAGrossVideoFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic,
            InteractionInstance i)
        {
            List<PhoneSimPicker.SimPickerInfo> list = null;
            list = GetDareCandidates(actor, target, interaction);
            if (list.Count != 0)
            {
                List<object> list2;
                if (i.GetPriority().Level != InteractionPriorityLevel.Autonomous)
                {
                    list2 = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PauseSimulator, list,
                        LocalizeString("SourceSim", new object[0]), LocalizeString("Confirm", new object[0]),
                        LocalizeString("Cancel", new object[0]), 1);
                }
                else
                {
                    list2 = new List<object>();
                    list2.Add(list[RandomUtil.GetInt(list.Count - 1)].SimDescription);
                }
                if (list2 != null && list2.Count == 1)
                {
                    SimDescription simDescription = list2[0] as SimDescription;
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        InteractionDefinition actionDefinition = new Sim.ShowVideos.ShowVideosDefinition();
                        InteractionInstance instance = actionDefinition.CreateInstance(simDescription.CreatedSim, target,
                            i.GetPriority(), false, true);
                        target.InteractionQueue.AddNext(instance);
                    }
                }
            }
        }
    }
}
