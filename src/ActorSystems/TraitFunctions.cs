/*
 * Implements trait-driven Sim behaviour: static helpers choose and play reactions from a Sim's
 * traits, schedule neurotic anxiety alarms, load and sample loser-trait text, and steal catalog
 * items into a household inventory. The nested Interaction classes carry out trait-only actions,
 * and each pairs a Run method with a private Definition whose Test decides who may use it.
 * SwipeSomething, StolenObject and ReturnToOwner share theft state: SetStealActors records thief
 * and victim on the object, and an alarm on a swiped original later calls
 * StolenObject.ReplenishObject. Per-Sim daily steal counters on the Sim, the PrivateEye or the
 * ActiveFireFighter are written by SwipeSomething.Run and read by its Definition.Test.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.UI;


namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Has no instance members; everything shared lives in static fields, and the nested
    /// interaction classes are registered through their static Singleton definitions.
    /// </summary>
    public class TraitFunctions
    {
        #region TraitFunctions Members

        /// <summary>
        /// Chooses which AlarmTimerCallback CheckForNeuroticAnxiety schedules; a value outside
        /// these three falls into the switch default and schedules nothing.
        /// </summary>
        public enum NeuroticTraitAnxietyType
        {
            Sink = 0,
            Stove = 1,
            Fireplace = 2
        }

        /// <summary>
        /// Radius in meters around the endangered Sim that TraitReactionToDanger searches for
        /// bystanders; bystanders must also share the endangered Sim's room.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The range, in meters, in which Sims will react to other Sims in danger")]
        private static float kReactToOtherSimInDangerRange = 8f;

        /// <summary>
        /// Collects one candidate reaction per qualifying trait and plays one at random. HotHeaded
        /// adds Angry and Loser adds Cry unconditionally, Neurotic adds FreakOut only after a tuned
        /// chance roll, and Diva adds DivaHmph only for a bad conversation. For example, a
        /// HotHeaded Loser picks Angry or Cry with even odds.
        /// </summary>
        static public void TraitReactionOnFailure(Sim actor, ReactionSpeed speed, Origin origin)
        {
            // Built fresh on every call, so no state carries over between failures.
            List<ReactionTypes> listOfReactionOptions = new List<ReactionTypes>();
            if (actor.TraitManager.HasElement(TraitNames.HotHeaded))
            {
                listOfReactionOptions.Add(ReactionTypes.Angry);
            }
            if (actor.TraitManager.HasElement(TraitNames.Loser))
            {
                listOfReactionOptions.Add(ReactionTypes.Cry);
            }
            if (actor.TraitManager.HasElement(TraitNames.Neurotic))
            {
                // The roll happens before the pick, so a Neurotic Sim with other qualifying traits
                // freaks out only with this chance times one over the list size.
                if (RandomUtil.RandomChance01(TraitTuning.NeuroticTraitFreakOutChance))
                {
                    listOfReactionOptions.Add(ReactionTypes.FreakOut);
                }
            }
            if (actor.TraitManager.HasElement(TraitNames.Diva))
            {
                // Only TraitReactionToFinishingConversationNegatively passes this origin from this
                // code; route failures and other origins never let a Diva hmph.
                if (origin == Origin.FromBadConversation)
                {
                    listOfReactionOptions.Add(ReactionTypes.DivaHmph);
                }
            }

            // With no qualifying trait the list is empty and the Sim plays no reaction at all,
            // rather than a default one.
            if (listOfReactionOptions.Count > 0)
            {
                actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(listOfReactionOptions), speed);
            }

        }

        /// <summary>
        /// Gates the whole trait reaction behind one tuned chance, so most route failures produce
        /// nothing even for qualifying Sims.
        /// </summary>
        static public void TraitReactionOnRouteFailure(Sim actor, ReactionSpeed speed)
        {
            if (RandomUtil.RandomChance01(TraitTuning.ChanceToReactOnRouteFailure))
            {
                TraitReactionOnFailure(actor, speed, Origin.FromRouteFailure);
            }
        }

        /// <summary>
        /// Runs both steps on every debuff: the actor's own trait reaction first, then a search for
        /// nearby Evil Sims who enjoy the suffering.
        /// </summary>
        static public void TraitReactionOnDebuff(Sim actor, ReactionSpeed speed, Origin origin)
        {
            TraitReactionOnFailure(actor, speed, origin);
            SearchForEvilSimToTriggerLaugh(actor);
        }

        /// <summary>
        /// Passes Origin.FromBadConversation, which is the only origin that lets the Diva option
        /// into the candidate list.
        /// </summary>
        static public void TraitReactionToFinishingConversationNegatively(Sim actor, ReactionSpeed speed)
        {
            TraitReactionOnFailure(actor, speed, Origin.FromBadConversation);
        }

        /// <summary>
        /// Has two independent parts. The Sim's own reaction is skipped for Daredevil or Brave Sims
        /// or while the Blizzard buff is active. The bystander loop below still runs in those
        /// cases, so onlookers can react to a fearless Sim.
        /// </summary>
        static public void TraitReactionToDanger(Sim actor, ReactionSpeed speed)
        {
            if (!actor.TraitManager.HasAnyElement(TraitNames.Daredevil, TraitNames.Brave) && !actor.BuffManager.HasElement(BuffNames.Blizzard))
            {// their own reaction to the danger
                // A HotHeaded Sim whose roll fails falls through to the normal roll, so they can
                // still freak out. With chances of 0.5 and 0.3, that Sim is angry 50% of the time
                // and freaks out 15% of the time.
                if (actor.HasTrait(TraitNames.HotHeaded) && RandomUtil.RandomChance01(TraitTuning.kHotHeadedReactToDangerChance))
                {
                    actor.PlayReaction(ReactionTypes.Angry, speed);
                }
                else if (RandomUtil.RandomChance01(TraitTuning.kNormalReactToDangerChance))
                {
                    actor.PlayReaction(ReactionTypes.FreakOut, speed);
                }
            }

            // Returns every Sim in the radius, including the actor, so the loop must exclude them.
            Sim[] sims = Queries.GetObjects<Sim>(actor.Position, kReactToOtherSimInDangerRange);
            foreach (Sim other in sims)
            {
                // The room test stops Sims behind walls from reacting. The call swaps roles: the
                // bystander becomes the reacting actor and the endangered Sim becomes the
                // reaction's target.
                if (other != actor && Lot.AreInSameRoom(actor, other))
                {
                    TraitReactionToOtherSimInDanger(other, actor, speed);
                }
            }
        }

        /// <summary>
        /// Each bystander rolls on its own. MeanSpirited Sims may point and laugh, and every other
        /// Sim may freak out using the same normal danger chance as the endangered Sim.
        /// </summary>
        static private void TraitReactionToOtherSimInDanger(Sim actor, Sim target, ReactionSpeed speed)
        {
            if (actor.HasTrait(TraitNames.MeanSpirited))
            {
                // mean spirited sims poking fun at other sims who appear to be afraid or in trouble
                if (RandomUtil.RandomChance01(TraitTuning.kMeanSpiritedReactToDangerChance))
                {
                    actor.PlayReaction(ReactionTypes.PointLaugh, target, speed);
                }
            }
            else
            {
                if (RandomUtil.RandomChance01(TraitTuning.kNormalReactToDangerChance))
                {
                    actor.PlayReaction(ReactionTypes.FreakOut, target, speed);
                }
            }
        }

        /// <summary>
        /// Every Evil Sim within the tuned distance and in the victim's room plays an evil laugh at
        /// the victim after its current interaction and gains FiendishlyDelighted. Unlike
        /// SearchForUnrelatedEvilSimToTriggerLaugh, relationships are not checked, so friends and
        /// family laugh too.
        /// </summary>
        static public void SearchForEvilSimToTriggerLaugh(Sim victim)
        {
            // Trigger Reaction for Evil Sim
            Sim[] interestingSims = Queries.GetObjects<Sim>(victim.Position, TraitTuning.EvilTraitDistanceToGainFiendishlyDelighted);
            // An empty query result skips the loop entirely.
            if (interestingSims.Length == 0)
            {
                return;
            }
            foreach (Sim SimInRoom in interestingSims)
            {
                if (SimInRoom.TraitManager.HasElement(TraitNames.Evil))
                {
                    // Room ids are compared directly here, unlike the Lot.AreInSameRoom call used
                    // for danger bystanders.
                    if (SimInRoom != victim && (SimInRoom.RoomId == victim.RoomId))
                    {
                        // play evil laugh now
                        SimInRoom.PlayReaction(ReactionTypes.EvilLaugh, victim, ReactionSpeed.AfterInteraction);
                        // give them a mood
                        SimInRoom.BuffManager.AddElement(BuffNames.FiendishlyDelighted, Origin.FromWatchingSimSuffer);
                    }
                }
            }
        }

        /// <summary>
        /// A stricter variant of SearchForEvilSimToTriggerLaugh. The Evil Sim must also have a
        /// relationship with the victim, must not be friends with them, must not be close enough
        /// kin to rule out romance, and must not be romantically involved with them.
        /// </summary>
        static public void SearchForUnrelatedEvilSimToTriggerLaugh(Sim victim)
        {
            // Trigger Reaction for Evil Sim
            Sim[] interestingSims = Queries.GetObjects<Sim>(victim.Position, TraitTuning.EvilTraitDistanceToGainFiendishlyDelighted);
            if (interestingSims.Length == 0)
            {
                return;
            }
            Relationship rel;
            foreach (Sim SimInRoom in interestingSims)
            {
                if (SimInRoom.TraitManager.HasElement(TraitNames.Evil))
                {
                    if (SimInRoom != victim && (SimInRoom.RoomId == victim.RoomId))
                    {
                        // A null result means no relationship exists, and that Evil Sim is
                        // skipped, so strangers with no relationship never laugh here.
                        rel = Relationship.Get(SimInRoom, victim, false);
                        if (rel != null && !rel.AreFriends())
                        {
                            // IsSufficientlyRelatedToRuleOutRomance returns true for close kin, so
                            // this negation excludes relatives; the romance test then excludes
                            // partners.
                            if (!SimInRoom.Genealogy.IsSufficientlyRelatedToRuleOutRomance(victim.Genealogy) && !rel.AreRomantic())
                            {//in addition, the unrelated sim cannot be unlikely to be involved in a romance with victim

                                // play evil laugh now
                                SimInRoom.PlayReaction(ReactionTypes.EvilLaugh, victim, ReactionSpeed.AfterInteraction);
                                // give them a mood
                                SimInRoom.BuffManager.AddElement(BuffNames.FiendishlyDelighted, Origin.FromWatchingSimSuffer);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Neurotic Sims are affected, and at most one anxiety alarm is pending per Sim. While
        /// NeuroticCheckHandle holds a valid handle, new requests are dropped without rolling.
        /// Otherwise a tuned chance decides whether an alarm fires after the tuned number of game
        /// hours and runs the matching Sim callback.
        /// </summary>
        static public void CheckForNeuroticAnxiety(Sim Actor, NeuroticTraitAnxietyType type)
        {
            if (Actor.HasTrait(TraitNames.Neurotic))
            {
                // The handle doubles as the "already anxious" flag; the check works only if the
                // handle goes back to kInvalidHandle once the alarm is spent.
                if (Actor.NeuroticCheckHandle == AlarmHandle.kInvalidHandle)
                {
                    if (RandomUtil.RandomChance01(TraitTuning.NeuroticTraitAnxiousChance))
                    {
                        switch (type)
                        {
                            case NeuroticTraitAnxietyType.Sink:
                                // AlarmType.DeleteOnReset removes the alarm when the Sim resets,
                                // so a reset cancels the pending anxiety.
                                Actor.NeuroticCheckHandle = Actor.AddAlarm(TraitTuning.NeuroticTraitAnxiousDelay, TimeUnit.Hours, new AlarmTimerCallback(Actor.AddSinkAnxiety), "Neurotic: Anxious about Sink", AlarmType.DeleteOnReset);
                                break;
                            case NeuroticTraitAnxietyType.Fireplace:
                                Actor.NeuroticCheckHandle = Actor.AddAlarm(TraitTuning.NeuroticTraitAnxiousDelay, TimeUnit.Hours, new AlarmTimerCallback(Actor.AddFireplaceAnxiety), "Neurotic: Anxious about Fireplace", AlarmType.DeleteOnReset);
                                break;
                            case NeuroticTraitAnxietyType.Stove:
                                Actor.NeuroticCheckHandle = Actor.AddAlarm(TraitTuning.NeuroticTraitAnxiousDelay, TimeUnit.Hours, new AlarmTimerCallback(Actor.AddStoveAnxiety), "Neurotic: Anxious about Stove", AlarmType.DeleteOnReset);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for a reaction broadcaster owned by a daredevil Sim. Each Sim entering range
        /// cheers, after its own interaction, only when the daredevil's current interaction
        /// satisfies DaredevilOnDare and the daredevil is not walking. The as-cast assumes the
        /// broadcasting object is a Sim.
        /// </summary>
        static public void DaredevilReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim daredevil = rb.BroadcastingObject as Sim;

            if (daredevil.CurrentInteraction != null)
            {
                if (daredevil.CurrentInteraction.SatisfiesCommodity(CommodityKind.DaredevilOnDare))
                {
                    if (!daredevil.IsRouting)
                    {
                        s.PlayReaction(ReactionTypes.Cheer, daredevil, ReactionSpeed.AfterInteraction);
                    }
                }
            }
        }

        /// <summary>
        /// Only a sleeping LightSleeper is checked. Other Sims in the same room on the actor's
        /// current lot are scanned, and the first one found to be socializing or doing an
        /// IWakesLightSleeper interaction triggers one disturbance broadcast, then the scan stops.
        /// </summary>
        static public void CheckLightSleeperDisturbed(Sim actor)
        {
            if (actor.IsSleeping && actor.TraitManager.HasElement(TraitNames.LightSleeper))
            {
                foreach (Sim other in actor.LotCurrent.GetSims())
                {
                    if (other != actor && (other.RoomId == actor.RoomId))
                    {
                        // Socializing is tested first and reported as a loud conversation;
                        // anything else counts as plain noise.
                        if (other.IsSocializing)
                        {
                            ReactToDisturbance.NoiseBroadcastCallback(actor, other, true, Origin.FromLoudConversation, false);
                            break;
                        }
                        else
                        {
                            if (other.CurrentInteraction != null)
                            {
                                if (other.CurrentInteraction.InteractionDefinition is IWakesLightSleeper)
                                {
                                    // Skips a Sim still routing toward an interaction whose
                                    // StandardEntry has not yet run, so walking toward a noisy
                                    // activity does not wake the sleeper.
                                    if (!(other.IsRouting && !other.CurrentInteraction.StandardEntryCalled))
                                    {
                                        ReactToDisturbance.NoiseBroadcastCallback(actor, other, true, Origin.FromNoise, false);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NapSoundTime is caller-owned state passed by reference, with float.MinValue meaning
        /// nothing is scheduled yet. The first call only schedules, and later calls play a snore
        /// once loopTime reaches the stored time, then schedule the next one. Example: at loopTime
        /// 10 a gap of 3 is drawn, giving 13; a call at 12 does nothing, and a call at 13 snores
        /// and reschedules.
        /// </summary>
        static public void BedSnore(Sim Actor, float loopTime, ref float NapSoundTime)
        {
            if (NapSoundTime != float.MinValue)
            {
                if (loopTime >= NapSoundTime)
                {
                    // Child Sims use a different snore sound from every other age.
                    string sound = Actor.SimDescription.Child ? "vo_snoreC" : "vo_snoreA";
                    Audio.StartObjectSound(Actor.ObjectId, sound, false);
                }
            }

            // Runs on the first call, when the sentinel is still set, and right after each snore,
            // so exactly one future snore is always pending.
            if ((NapSoundTime == float.MinValue) || (loopTime >= NapSoundTime))
            {
                float napSoundStart = TraitTuning.kNormalSimNapTimeStart;
                float napSoundEnd = TraitTuning.kNormalSimNapTimeEnd;

                // HeavySleeper is tested first, so a Sim with both sleep traits gets the
                // heavy-sleeper interval.
                if (Actor.HasTrait(TraitNames.HeavySleeper))
                {
                    napSoundStart = TraitTuning.kHeavySleeperSimNapTimeStart;
                    napSoundEnd = TraitTuning.kHeavySleeperSimNapTimeEnd;
                }
                else if (Actor.HasTrait(TraitNames.LightSleeper))
                {
                    napSoundStart = TraitTuning.kLightSleeperSimNapTimeStart;
                    napSoundEnd = TraitTuning.kLightSleeperSimNapTimeEnd;
                }

                // The gap is drawn from a Gaussian between the start and end tuning values and
                // added to the current loop time, not to the previous scheduled time.
                NapSoundTime = loopTime + RandomUtil.RandomFloatGaussianDistribution(napSoundStart, napSoundEnd);
            }
        }

        #region Loser Trait Functions

        /// <summary>
        /// Each table entry is a key suffix; this prefix is prepended before the key is localized.
        /// </summary>
        private const string sLoserTraitPrefix = "Gameplay/Excel/LoserTrait/TNS:";

        /// <summary>
        /// Filled only by ParseLoserData and read by LoserTraitRandomCareerTNS. Entries are
        /// appended, never cleared, so each parse adds to what is already there.
        /// </summary>
        static public List<string> sWorkText = new List<string>();
        static public List<string> sSchoolText = new List<string>();

        /// <summary>
        /// Reads the XML resource named LoserTrait and hands it to ParseLoserData.
        /// </summary>
        public static void ParseLoserTrait()
        {
            XmlDbData loserData = XmlDbData.ReadData("LoserTrait");
            ParseLoserData(loserData);
        }

        /// <summary>
        /// Reads the TNS table. For each row, the SchoolTNS and WorkTNS columns are handled
        /// independently and empty cells are skipped, so the two lists can end up with different
        /// lengths.
        /// </summary>
        public static void ParseLoserData(XmlDbData loserData)
        {
            XmlDbTable loserTable = null;
            loserData.Tables.TryGetValue("TNS", out loserTable);

            foreach (XmlDbRow row in loserTable.Rows)
            {
                string schoolTNS = row.GetString("SchoolTNS");
                if (!string.IsNullOrEmpty(schoolTNS))
                {
                    sSchoolText.Add(schoolTNS);
                }

                string workTNS = row.GetString("WorkTNS");
                if (!string.IsNullOrEmpty(workTNS))
                {
                    sWorkText.Add(workTNS);
                }
            }
        }

        /// <summary>
        /// Uses the school list only when the Sim has a school and is attending it right now; every
        /// other case, including no career at all, draws from the work list. The SimDescription is
        /// passed as the localization parameter, and the Sim's gender selects the gendered text.
        /// </summary>
        public static string LoserTraitRandomCareerTNS(SimDescription s)
        {
            if (s.CareerManager.School != null && s.CareerManager.School.IsAtWork)
            {
                return Localization.LocalizeString(s.IsFemale, sLoserTraitPrefix + RandomUtil.GetRandomObjectFromList(sSchoolText), s);
            }
            else
            {
                return Localization.LocalizeString(s.IsFemale, sLoserTraitPrefix + RandomUtil.GetRandomObjectFromList(sWorkText), s);
            }
        }

        #endregion

        /// <summary>
        /// Returns zero for Sims without MeanSpirited. Otherwise it counts every relationship
        /// flagged as enemies and scales the count by the tuned per-enemy penalty; for example, 3
        /// enemies at a tuned penalty of 5 give 15.
        /// </summary>
        public static float MeanTraitMoodPenaltyForEnemies(Sim sim)
        {
            float num = 0f;
            if (sim.HasTrait(TraitNames.MeanSpirited))
            {
                foreach (Relationship relationship in Relationship.GetRelationships(sim))
                {
                    if (relationship.AreEnemies())
                    {
                        num += 1f;
                    }
                }
            }
            return (num * TraitTuning.MeanTraitMoodPenaltyPerEnemy);
        }

        /// <summary>
        /// Combines two filtered catalog queries into one pool. It then draws at random without
        /// replacement until a product costs no more than the school price cap, is shown in the
        /// catalog and is stealable. If the pool runs out, product stays null and AddToInventory
        /// does nothing.
        /// </summary>
        public static void TraitKleptomaniacStealItemFromSchool(Sim actor)
        {
            List<object> targetedObjectsToCheck = UserToolUtils.GetObjectProductListFiltered(0xffffffffu, 0xcfffffffu, 0x0004000000000000UL, 0xffffffffffffffffL, 0xffffffffffffffffL, 0L, 0xffffffffu, 0u, 0u);
            targetedObjectsToCheck.AddRange(UserToolUtils.GetObjectProductListFiltered(0x80u, 0xcfffffffu, 0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffffffffffffffL, 0L, 0xffffffffu, 0u, 0u));
            BuildBuyProduct product = null;
            while ((product == null) && (targetedObjectsToCheck.Count > 0))
            {
                // A pool entry that is not a BuildBuyProduct becomes null here and is treated as a
                // rejected draw.
                product = RandomUtil.GetRandomObjectFromList(targetedObjectsToCheck) as BuildBuyProduct;
                targetedObjectsToCheck.Remove(product);
                if (product != null)
                {
                    if ((product.Price > TraitTuning.KleptomaniacTraitMaxValueOfObjectStolenAtSchool) || !product.ShowInCatalog || !product.IsStealable)
                    {
                        product = null;
                    }
                }
            }
            AddToInventory(actor, product, false);
        }

        /// <summary>
        /// Same draw-without-replacement loop as the school version, but the price cap scales with
        /// career level. Example: career level 4 at 50 simoleons per level allows items priced up
        /// to 200. A Sim with no occupation gets no price cap, only the catalog and stealable
        /// checks.
        /// </summary>
        public static void TraitKleptomaniacStealItemFromWork(Sim actor)
        {
            List<object> targetedObjectsToCheck = UserToolUtils.GetObjectProductListFiltered(4u, 0xcfffffffu, 0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffffffffffffffL, 0L, 0xffffffffu, 0u, 0u);
            targetedObjectsToCheck.AddRange(UserToolUtils.GetObjectProductListFiltered(0x80u, 0xcfffffffu, 0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffffffffffffffL, 0L, 0xffffffffu, 0u, 0u));
            BuildBuyProduct product = null;
            while ((product == null) && (targetedObjectsToCheck.Count > 0))
            {
                product = RandomUtil.GetRandomObjectFromList(targetedObjectsToCheck) as BuildBuyProduct;
                targetedObjectsToCheck.Remove(product);
                if (product != null)
                {
                    if (((actor.Occupation != null) && (product.Price > (actor.Occupation.CareerLevel * TraitTuning.KleptomaniacTraitSimoleonsPerCareerLevel))) || (!product.ShowInCatalog || !product.IsStealable))
                    {
                        product = null;
                    }
                }
            }
            AddToInventory(actor, product, true);
        }

        /// <summary>
        /// Creates the product out of world and adds it to the shared family inventory, destroying
        /// it if creation yields a FailureObject or the inventory refuses it. Only an item that
        /// made it into the inventory gets steal actors: for work thefts, the owner of the career
        /// location, or none without an occupation; for school thefts, a Sim the thief recently
        /// related to.
        /// </summary>
        private static void AddToInventory(Sim actor, BuildBuyProduct productChosen, bool stolenFromWork)
        {
            if (productChosen != null)
            {
                GameObject item;
                // Any exception from creation is swallowed and treated like a failed creation, so
                // a bad product key never propagates out of the steal helpers.
                try 
                {
                    item = GlobalFunctions.CreateObjectOutOfWorld(productChosen.ProductResourceKey, null, null) as GameObject;
                }
                catch 
                {
                    item = null;
                }
                if (item is FailureObject)
                {
                    item.Destroy();
                    item = null;
                }
                else if ((item != null) && !actor.Household.SharedFamilyInventory.Inventory.TryToAdd(item as IGameObject))
                {
                    item.Destroy();
                    item = null;
                }

                if (item != null)
                {
                    if (stolenFromWork)
                    {
                        if (actor.Occupation != null)
                        {
                            item.SetStealActors(actor, actor.Occupation.CareerLoc.Owner);
                        }
                        else
                        {
                            item.SetStealActors(actor, null);
                        }
                    }
                    else
                    {
                        Sim target = actor.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Recent);
                        item.SetStealActors(actor, target);
                    }
                }
            }
        }

        /// <summary>
        /// Only a Kleptomaniac passing a tuned chance steals. stealCup forces a coffee cup,
        /// otherwise a coin flip picks a bowl or a plate. The restaurant is recorded as the victim
        /// before the inventory add, and an item the inventory rejects is destroyed.
        /// </summary>
        public static void TraitKleptomaniacStealFromRestaurant(Sim sim, RabbitHole restaurant, bool stealCup)
        {
            if (sim.HasTrait(TraitNames.Kleptomaniac) && RandomUtil.RandomChance01(TraitTuning.KleptomaniacTraitChanceToStealFromRestaurant))
            {
                GameObject item;
                if (stealCup)
                {
                    item = GlobalFunctions.CreateObjectOutOfWorld("CoffeeCup") as GameObject;
                }
                else if (RandomUtil.CoinFlip())
                {
                    item = GlobalFunctions.CreateObjectOutOfWorld("Bowl") as GameObject;
                }
                else
                {
                    item = GlobalFunctions.CreateObjectOutOfWorld("Plate") as GameObject;
                }
                if (item is FailureObject)
                {// cleaning there were errors, this should ensure no clutter is created
                    item.Destroy();
                    return;
                }
                item.SetStealActors(sim, restaurant);

                if (!sim.Household.SharedFamilyInventory.Inventory.TryToAdd(item as IGameObject))
                {
                    item.Destroy();
                }
            }
        }

        /// <summary>
        /// Gives every Sim in the household the StuffTaken buff with the supplied origin; a null or
        /// empty household is ignored.
        /// </summary>
        static public void ItemStolenCallback(Household household, Origin origin)
        {
            if ((household != null) && (household.Sims.Count > 0))
            {
                foreach (Sim sim in household.Sims)
                {
                    sim.BuffManager.AddElement(BuffNames.StuffTaken, origin);
                }
            }
        }

        /// <summary>
        /// Convenience overload that runs away at the Sim's inherited priority.
        /// </summary>
        static public void CowardTraitPushRunAwayInteraction(Sim Actor, GameObject ScaryObject)
        {
            CowardTraitPushRunAwayInteraction(Actor, ScaryObject, Actor.InheritedPriority());
        }

        /// <summary>
        /// At most one run-away is queued at a time; AddNext places a new one ahead of other queued
        /// interactions but behind the current one.
        /// </summary>
        static public void CowardTraitPushRunAwayInteraction(Sim Actor, GameObject ScaryObject, InteractionPriority priority)
        {
            if (!Actor.InteractionQueue.HasInteractionOfType(CowardTraitRunAway.Singleton))
            {
                CowardTraitRunAway runAway = CowardTraitCreateRunAwayInteraction(Actor, ScaryObject, priority);
                Actor.InteractionQueue.AddNext(runAway);
            }
        }

        /// <summary>
        /// Raises the priority value by one within the same level, so the run-away outranks
        /// interactions that carry the original priority. ScaryObject is set after creation because
        /// Run reads it to choose how to flee.
        /// </summary>
        static public CowardTraitRunAway CowardTraitCreateRunAwayInteraction(Sim Actor, GameObject ScaryObject, InteractionPriority priority)
        {
            InteractionPriority override1 = new InteractionPriority(priority.Level, priority.Value + 1);
            CowardTraitRunAway runAway = CowardTraitRunAway.Singleton.CreateInstance(Actor, Actor, override1, false, false) as CowardTraitRunAway;
            runAway.ScaryObject = ScaryObject;
            return runAway;
        }

        /// <summary>
        /// Applies only to Neat Sims. An existing Fun commodity update on the interaction is first
        /// restarted at a rate of zero, and then the tuned NeatCleaningFun delta is added, so
        /// cleaning's fun comes from the trait value.
        /// </summary>
        public static void SetFunMotive(Sim actor, InteractionInstance interaction)
        {
            if (actor.HasTrait(TraitNames.Neat))
            {
                if (interaction.HasCommodityUpdate(CommodityKind.Fun))
                {
                    interaction.BeginCommodityUpdate(CommodityKind.Fun, 0.0f);
                }

                interaction.AddMotiveDelta(CommodityKind.Fun, TraitTuning.NeatCleaningFun);
            }
        }

        /// <summary>
        /// Only a Vegetarian eating a non-vegetarian recipe reacts. The meal is forgiven only when
        /// the recipe has a vegetarian alternative and a vegetarian cooked it. Otherwise the Sim
        /// retches after the interaction, always gains Disgusted, and gains Nauseous on a tuned
        /// chance.
        /// </summary>
        public static void VegetarianTraitEatingMeatCallback(Sim sim, bool preparedByVegetarian, Recipe Recipe)
        {
            if (sim.HasTrait(TraitNames.Vegetarian) && (Recipe != null) && !Recipe.IsVegetarian)
            {
                if (!Recipe.HasVegetarianAlternative || !preparedByVegetarian)
                {
                    sim.PlayReaction(ReactionTypes.Retch, ReactionSpeed.AfterInteraction);
                    sim.BuffManager.AddElement(BuffNames.Disgusted, Origin.FromEatingMeat);
                    if (RandomUtil.RandomChance01(TraitTuning.VegetarianTraitChanceToGetNauseousWhenEatingMeat))
                    {
                        sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromEatingMeat);
                    }
                }
            }
        }
        #endregion

        #region FreakOut Interaction

        /// <summary>
        /// Solo interaction for Neurotic Sims: plays the freak-out animation, alerts nearby Sims
        /// through a broadcaster for its duration, and leaves the Sim Tranquil, which the
        /// Definition test uses to block another freak-out.
        /// </summary>
        public class FreakOut : Interaction<Sim, Sim>
        {
            [Tunable]
            [TunableComment("Reaction broadcaster for nearby Sims when a Neurotic Sim does the 'Freak Out' interaction")]
            static ReactionBroadcasterParams kFreakOutBroadcasterParams = new ReactionBroadcasterParams();

            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/FreakOut";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ActorSystems/TraitFunctions/FreakOut:" + name, parameters);
            }

            /// <summary>
            /// Exists only while Run is animating; Cleanup disposes it too in case Run ends early.
            /// </summary>
            private ReactionBroadcaster freakOutBroadcast;

            protected override bool Run()
            {
                StandardEntry(false);

                // Enters the FreakOut state machine with the actor bound to the "x" slot before
                // the exit check, so an early exit still leaves through StandardExit.
                EnterStateMachine("FreakOut", "Enter", "x");

                // A default exit reason raised during entry aborts before any commodity updates,
                // buff or event, so a cancelled freak-out grants no Tranquil.
                if (Actor.HasExitReason(ExitReason.Default))
                {
                    StandardExit(false, false);
                    return false;
                }

                BeginCommodityUpdates();
                AnimateSim("FreakOut");

                // Created after the freak-out animation has played; Sims entering range during the
                // rest of Run get OnWitnessFreakOut.
                freakOutBroadcast = new ReactionBroadcaster(Actor, kFreakOutBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(OnWitnessFreakOut));

                // Tranquil is added on every completed run; while it lasts, the Definition test
                // hides the interaction.
                Actor.BuffManager.AddElement(BuffNames.Tranquil, Origin.FromFreakingOut);

                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kFreakedOut, Actor);

                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit(false, false);

                // Disposed after StandardExit. The null guard in DisposeBroadcaster makes the
                // later call from Cleanup harmless.
                DisposeBroadcaster();

                return true;
            }

            public override void Cleanup()
            {
                DisposeBroadcaster();
                base.Cleanup();
            }

            private void DisposeBroadcaster()
            {
                if(freakOutBroadcast != null)
                {
                    freakOutBroadcast.Dispose();
                    freakOutBroadcast = null;
                }
            }

            /// <summary>
            /// Ignores the freaking-out Sim itself. Pets get a neutral pet reaction queued at
            /// non-critical NPC priority, and every other Sim plays Shocked at the broadcaster
            /// either now or later.
            /// </summary>
            static void OnWitnessFreakOut(Sim s, ReactionBroadcaster rb)
            {
                if (s != rb.BroadcastingObject)
                {
                    if (s.IsPet)
                    {
                        s.InteractionQueue.Add(PetSystems.PetReactions.ReactNeutralPet.Singleton.CreateInstance(rb.BroadcastingObject as GameObject, s, new 
                            InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, false));
                    }
                    else
                    {
                        s.PlayReaction(ReactionTypes.Shocked, rb.BroadcastingObject as GameObject, ReactionSpeed.NowOrLater); 
                    }
                }
            }


            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<FreakOut>
            {
                /// <summary>
                /// Requires Neurotic, no Tranquil buff, and teen age or older, so children and
                /// recently calmed Sims cannot freak out this way.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.TraitManager.HasElement(TraitNames.Neurotic) && !a.BuffManager.HasElement(BuffNames.Tranquil) && a.SimDescription.TeenOrAbove;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return LocalizeString("InteractionName");
                }
            }
            #endregion

        }

        #endregion

        #region Return To Owner
        /// <summary>
        /// Allows a Klepto to return a stolen object to its owner.
        /// </summary>
        public class ReturnToOwner : Interaction<Sim, GameObject>
        {
            /// <summary>
            /// Definition instance used to register and create this interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/ReturnToOwner";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/TraitFunctions/ReturnToOwner:" + name, parameters);
            }

            /// <summary>
            /// If the object was stolen from a Sim who is on the actor's lot or in the actor's
            /// household, a "Return Stolen Object" social with that Sim is pushed as a continuation
            /// and this method returns at once. Otherwise the actor routes to the home mailbox,
            /// mails the object, destroys it, gains ReturnedStolenObject, and clears StuffTaken
            /// from the owner Sim if there is one.
            /// </summary>
            protected override bool RunFromInventory()
            {
                // GameObjectStolenFrom can be a lot or a restaurant rather than a Sim; those cases
                // skip the social path and go by mail.
                Sim Owner = Target.GameObjectStolenFrom as Sim;
                if (Owner != null)
                {
                    if ((Owner.LotCurrent == Actor.LotCurrent) || Actor.Household.Contains(Owner.SimDescription))
                    {
                        SocialInteractionA.Definition socialReturnPropDefinition = new SocialInteractionA.Definition("Return Stolen Object", new string[0], null, false);

                        // Owner is the target and Actor the actor of the social; the social's own
                        // handling takes over from here.
                        InteractionInstance returnInteractionInstance = socialReturnPropDefinition.CreateInstance(Owner, Actor, Actor.InheritedPriority(), false, true);

                        Actor.InteractionQueue.PushAsContinuation(returnInteractionInstance, false);
                        return true;
                    }
                }

                bool success = true;
                Mailbox mailboxToUse = null;
                // RouteToMailboxOnHomeLot fills mailboxToUse by reference; either routing failure
                // or a missing door marks FailedToStart and leaves the object in inventory.
                if (!Mailbox.RouteToMailboxOnHomeLot(Actor, ref mailboxToUse))
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                MailboxDoor door = mailboxToUse.GetDoorOfSim(Actor);
                if (door == null)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                StandardEntry();
                // Entered into the mailbox's use list before animating and removed again after the
                // Exit state.
                mailboxToUse.AddToUseList(Actor);

                BeginCommodityUpdates();
                StateMachineClient client = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "mailbox");
                client.SetActor("x", Actor);
                client.SetActor("mailbox", mailboxToUse);
                client.EnterState("x", "Enter");
                client.EnterState("mailbox", "Enter");
                // The animation is told whether the flag is already up and whether this is a wall
                // mailbox, so it can choose the matching clip.
                bool isFlagAtCorrectSetting = mailboxToUse.FlagUp;
                client.SetParameter("IsFlagAlreadyUp", isFlagAtCorrectSetting);
                client.SetParameter("IsWallMailbox", mailboxToUse.IsWallMailboxVariant);
                door.SetAnimParams(client);
                // The door's product version is set only around the first put-mail state and unset
                // before the second.
                door.SetProductVersionForDoorAnim(client);
                client.RequestState("x", "Put Mail s1");
                door.UnsetProductVersionForDoorAnim(client);
                client.RequestState("x", "Put Mail");
                // Sent while Target still exists, before the object is removed and destroyed.
                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kReturnedStolenObject, this.Actor, this.Target);
                client.RequestState("x", "Exit");
                EndCommodityUpdates(success);
                mailboxToUse.RemoveFromUseList(Actor);
                StandardExit();

                // Removed by force before Destroy so the inventory holds no reference to the
                // destroyed object.
                Actor.Inventory.RemoveByForce(Target);
                Target.Destroy();

                Actor.BuffManager.AddElement(BuffNames.ReturnedStolenObject, Origin.FromReturningStolenObject);
                if (Owner != null)
                {
                    Owner.BuffManager.RemoveElement(BuffNames.StuffTaken);
                }
                return success;
            }

            #region InteractionDefinition
            private sealed class Definition : InteractionDefinition<Sim, GameObject, ReturnToOwner>
            {

                /// <summary>
                /// Only the recorded thief is offered the return.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Thief == a;
                }

                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "InteractionName");
                }
            }
            #endregion

        }
        #endregion

        #region Swipe Something
        /// <summary>
        /// This interaction allows a sim with the kleptomaniac trait to steal an object.
        /// </summary>
        public class SwipeSomething : InteractionGameObjectHit<Sim, Terrain>
        {
            /// <summary>
            /// Key prefix for this interaction's names, tooltips and notifications.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/SwipeSomething";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/TraitFunctions/SwipeSomething:" + name, parameters);
            }

            /// <summary>
            /// Point clicked on the terrain, copied from the pick hit in Init; Run uses it for the
            /// first route and the lot location lookup.
            /// </summary>
            protected Vector3 Destination;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                Destination = parameters.Hit.mPoint;
            }

            /// <summary>
            /// Containment slot the original occupied on its parent, handed to StolenObject so a
            /// respawn can reattach it.
            /// </summary>
            private Slot mContainedSlot;

            /// <summary>
            /// Parent of the original before it was unparented; null when the object sat free.
            /// </summary>
            private GameObject mObjectParent;

            /// <summary>
            /// The in-world object chosen from the candidates; it is always removed from the world.
            /// </summary>
            private GameObject mObjectToSteal;

            /// <summary>
            /// What goes into the inventory: the original on the active household's lot, otherwise
            /// a clone unless the object opts out of duplication.
            /// </summary>
            private GameObject mFinalStolenObject;

            /// <summary>
            /// True when the object belongs to the active household's home and is not in a public
            /// room of a residential lot with virtual slots.
            /// </summary>
            private bool mOnPlayerLot;

            /// <summary>
            /// True only during FadeOut; Cleanup uses it to finish a theft interrupted mid-fade.
            /// </summary>
            private bool mStartedFadeOutNotFinished;

            /// <summary>
            /// Variant of the swipe carried by each Definition; the values double as indexes when
            /// AddInteractions enumerates them.
            /// </summary>
            private enum SwipeType
            {
                Kleptomaniac = 0,
                PrivateEye = 1,
                Firefighter = 2
            }

            /// <summary>
            /// Validates, picks an object, routes to it, takes it, updates daily counters, arranges
            /// a respawn, then applies penalties from witnesses. Any Sim outside a rabbit hole in
            /// the target room aborts it before the steal.
            /// </summary>
            protected override bool Run()
            {
                LotLocation locationOfLastStolenItem;
                locationOfLastStolenItem = new LotLocation();
                // Fills the location's room and level and returns the lot id for the clicked
                // point.
                ulong id = World.GetLotLocation(Destination, ref locationOfLastStolenItem);

                #region Visual Check
                // User-directed swipes first walk to within 0.3 to 2 meters of the clicked point,
                // restricted to the clicked room.
                if (!Autonomous)
                {
                    Route route = Actor.CreateRoute();
                    route.PlanToPointRadialRange(Destination, 0.3f, 2f, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.NoPreference, id, new int[] { locationOfLastStolenItem.mRoom });
                    if (!Actor.DoRoute(route))
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }
                }
                #endregion

                #region Room Locking
                // this IEnumerable variable will hold all sims on this lot.
                IEnumerable<Sim> sims = Actor.LotCurrent.GetSims();
                // Returns false without an exit reason when a witness is present; Sims inside
                // rabbit holes do not count.
                foreach (Sim otherSim in sims)
                {
                    if (otherSim != Actor)
                    {
                        if (otherSim.RoomId == locationOfLastStolenItem.mRoom)
                        {
                            if (otherSim.RabbitHoleCurrent == null)
                            {
                                return false;
                            }

                        }
                    }
                }
                #endregion

                List<GameObject> choices = new List<GameObject>();

                // Get nearby objects that can be stolen.
                GameObject[] targetedObjectsToCheck = Queries.GetObjects<GameObject>(Actor.Position, TraitTuning.KleptomaniacTraitSwipeDistance);
                foreach (GameObject obj in targetedObjectsToCheck)
                {
                    if (CanStealObject(obj, locationOfLastStolenItem, Actor))
                    {
                        choices.Add(obj);
                    }
                }
                if (choices.Count == 0)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }

                #region Steal
                mObjectToSteal = RandomUtil.GetRandomObjectFromList(choices);
                if (mObjectToSteal != null)
                {
                    Route route = Actor.CreateRoute();
                    // Routes to 1 to 2 meters from the chosen object, facing it, within the
                    // object's lot and room.
                    route.PlanToPointRadialRange(mObjectToSteal.Position, 1f, 2f, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject, mObjectToSteal.LotCurrent.LotId, new int[] { mObjectToSteal.RoomId });
                    if (!Actor.DoRoute(route))
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }

                    #region PostRouteRoomLocking
                    // Re-checks for witnesses after the second route, since Sims may have entered;
                    // this time a dislike thought balloon showing the witness appears before
                    // aborting.
                    sims = Actor.LotCurrent.GetSims();
                    foreach (Sim otherSim in sims)
                    {
                        if (otherSim != Actor)
                        {
                            if (otherSim.RoomId == locationOfLastStolenItem.mRoom)
                            {
                                if (otherSim.RabbitHoleCurrent == null)
                                {
                                    ThoughtBalloonManager.BalloonData idea4 = new ThoughtBalloonManager.BalloonData(otherSim.GetThoughtBalloonThumbnailKey());
                                    idea4.Duration = ThoughtBalloonDuration.Medium;
                                    idea4.LowAxis = ThoughtBalloonAxis.kDislike;
                                    Actor.ThoughtBalloonManager.ShowBalloon(idea4);

                                    return false;
                                }
                            }
                        }
                    }
                    #endregion

                    Vector3 position = mObjectToSteal.Position;
                    Vector3 forwardVector = mObjectToSteal.ForwardVector;
                    mObjectToSteal.AddToUseList(Actor);
                    Actor.RouteTurnToFace(mObjectToSteal.Position);
                    BeginCommodityUpdates();
                    Actor.PlaySoloAnimation("a_trait_kleptomaniac_x", true);
                    // Marks the theft as on the player's own lot, unless the object sits in a
                    // public room of a lot with virtual residential slots.
                    if ((Household.ActiveHousehold != null) && (mObjectToSteal.LotCurrent == Household.ActiveHousehold.LotHome))
                    {
                        mOnPlayerLot = true;
                    }
                    if (mObjectToSteal.LotCurrent.HasVirtualResidentialSlots && mObjectToSteal.IsInPublicResidentialRoom)
                    {
                        mOnPlayerLot = false;
                    }
                    // Falls back to the actor's current lot when the object has no owner lot, so
                    // that lot's household becomes the victim.
                    Lot ownerLot = mObjectToSteal.GetOwnerLot() ?? Actor.LotCurrent;
                    mFinalStolenObject = mObjectToSteal;
                    // Off the player's lot a clone goes to the inventory so the original can later
                    // respawn; objects marked IDoNotDuplicateOnClone are always taken themselves.
                    if (!mOnPlayerLot && !(mObjectToSteal is GameObject.IDoNotDuplicateOnClone))
                    {
                        mFinalStolenObject = mObjectToSteal.Clone() as GameObject;
                    }
                    Urnstone urnstone = mFinalStolenObject as Urnstone;
                    if (urnstone != null)
                    {
                        // A stolen urnstone is made player-movable so it can be handled once it is
                        // in the inventory.
                        urnstone.PlayerMoveable = true;
                    }
                    // Default slot value kept when no containment slot of the parent holds the
                    // object.
                    mContainedSlot = (Slot)0x4be763d3u;
                    mObjectParent = mObjectToSteal.Parent as GameObject;
                    if (mObjectToSteal.Parent != null)
                    {
                        // Finds the exact slot holding the object before unparenting, so
                        // StolenObject can put the original back into the same slot.
                        foreach (Slot slot in mObjectToSteal.Parent.GetContainmentSlots())
                        {
                            if (mObjectToSteal.Parent.GetContainedObject(slot) == mObjectToSteal)
                            {
                                mContainedSlot = slot;
                                break;
                            }
                        }
                        mObjectToSteal.UnParent();
                    }
                    // A victim household with members gets StuffTaken on every Sim, and one random
                    // member is recorded as the owner for ReturnToOwner; otherwise only the thief
                    // is recorded.
                    Household household = ownerLot.Household;
                    if ((household != null) && (household.Sims.Count > 0))
                    {
                        ItemStolenCallback(household, Origin.FromTheft);
                        Sim simToReceiveStolenObject = RandomUtil.GetRandomObjectFromList(household.Sims);
                        mFinalStolenObject.SetStealActors(Actor, simToReceiveStolenObject);
                    }
                    else
                    {
                        mFinalStolenObject.SetStealActors(Actor, null);
                    }

                    // Reads the variant from the Definition this instance was created with; any
                    // other definition type is treated as Kleptomaniac.
                    Definition definition = InteractionDefinition as Definition;
                    SwipeType type = SwipeType.Kleptomaniac;
                    if (definition != null)
                    {
                        type = definition.CurrentSwipeType;
                    }
                    PrivateEye privateEye = Actor.Occupation as PrivateEye;
                    ActiveFireFighter fireFighter = Actor.Occupation as ActiveFireFighter;
                    #region TraitHandling
                    // Updates the daily counter for the variant. A theft on the recorded day
                    // increments it, and any other day restarts it at 1. Example: 2 thefts on day
                    // 5, another on day 5 gives 3, and one on day 6 resets it to 1.
                    // Definition.Test compares these against per-day limits.
                    switch (type)
                    {
                        case SwipeType.Kleptomaniac:
                            if (SimClock.ElapsedCalendarDays() == Actor.KleptomaniacLastObjectStolenDay)
                            {
                                Actor.KleptomaniacObjectsStolenToday++;
                            }
                            else
                            {
                                Actor.KleptomaniacLastObjectStolenDay = SimClock.ElapsedCalendarDays();
                                Actor.KleptomaniacObjectsStolenToday = 1;
                            }
                            break;
                        case SwipeType.PrivateEye:
                            if ((privateEye != null) && (SimClock.ElapsedCalendarDays() == privateEye.PrivateEyeLastObjectStolenDay))
                            {
                                privateEye.PrivateEyeObjectsStolenToday++;
                            }
                            else
                            {
                                privateEye.PrivateEyeLastObjectStolenDay = SimClock.ElapsedCalendarDays();
                                privateEye.PrivateEyeObjectsStolenToday = 1;
                            }
                            break;
                        case SwipeType.Firefighter:
                            if ((fireFighter != null) && (SimClock.ElapsedCalendarDays() == fireFighter.FirefighterLastObjectStolenDay))
                            {
                                fireFighter.FirefighterObjectsStolenToday++;
                            }
                            else
                            {
                                fireFighter.FirefighterLastObjectStolenDay = SimClock.ElapsedCalendarDays();
                                fireFighter.FirefighterObjectsStolenToday = 1;
                            }
                            break;
                        default:
                            Actor.KleptomaniacLastObjectStolenDay = SimClock.ElapsedCalendarDays();
                            Actor.KleptomaniacObjectsStolenToday = 1;
                            break;
                    }
                    #endregion

                    // The flag covers FadeOut, so an interaction torn down during the fade still
                    // completes the theft in Cleanup.
                    mStartedFadeOutNotFinished = true;
                    mObjectToSteal.FadeOut(true);
                    mStartedFadeOutNotFinished = false;
                    EndCommodityUpdates(true);
                    mObjectToSteal.RemoveFromUseList(Actor);
                    // The original leaves the world but is kept as an object, since the respawn
                    // alarm below lives on it.
                    mObjectToSteal.RemoveFromWorld();
                    // If the inventory refuses the stolen object, Run fails here with the original
                    // already out of the world and no respawn alarm set.
                    if (!Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(mFinalStolenObject))
                    {
                        return false;
                    }
                    if (type == SwipeType.Kleptomaniac)
                    {
                        TraitTipsManager.ShowTraitTip(13271263770231522320ul, Actor, TraitTipsManager.TraitTipCounterIndex.Kleptomaniac, TraitTipsManager.kKleptomaniacCountOfStolenObjects);
                    }
                    if (mOnPlayerLot)
                    {
                        SimpleMessageDialog.Show(LocalizeString(Actor.IsFemale, "StolenObjectTitle"), LocalizeString(Actor.IsFemale, "StolenObjectText", Actor, mObjectToSteal));
                        if (!(mObjectToSteal is GameObject.IDoNotDuplicateOnClone))
                        {
                            mObjectToSteal.Dispose();
                        }
                    }
                    else if (!(mObjectToSteal is GameObject.IDoNotDuplicateOnClone))
                    {
                        // Off the player's lot, the respawn alarm fires after the hours
                        // SimClock.HoursUntil reports for the tuned reset time, plus the object's
                        // respawn days times 24. Example: 5 hours until the reset time and 1
                        // respawn day give 29 hours.
                        StolenObject stolenObjectInstance = new StolenObject(mObjectParent, mObjectToSteal, mContainedSlot, SimClock.CurrentTime());
                        mObjectToSteal.AddAlarm((SimClock.HoursUntil(TraitTuning.KleptomaniacTraitResetObjectTime) + (mObjectToSteal.KleptoRespawnTimeDays * 24f)), TimeUnit.Hours, new AlarmTimerCallback(stolenObjectInstance.ReplenishObject), "Kleptomaniac Trait: Replace Object", AlarmType.DeleteOnReset);
                    }

                    switch (type)
                    {
                        case SwipeType.Kleptomaniac:
                            #region TNS Notifications
                            // Each variant shows its notification only for the first theft of the
                            // day, using the counter updated above.
                            if (Actor.KleptomaniacObjectsStolenToday == 1)
                            {
                                string kleptomaniacString = LocalizeString(Actor.IsFemale, "FirstStealTNS", Actor, mFinalStolenObject.GetLocalizedName());
                                Actor.ShowTNSIfSelectable(kleptomaniacString, StyledNotification.NotificationStyle.kSystemMessage, mFinalStolenObject.ObjectId, Actor.ObjectId);
                            }
                            #endregion
                            break;
                        case SwipeType.PrivateEye:
                            #region TNS Notification
                            if (privateEye.PrivateEyeObjectsStolenToday == 1)
                            {
                                string privateEyeString = LocalizeString(Actor.IsFemale, "FirstPISwipeTNS", Actor, mFinalStolenObject.GetLocalizedName());
                                Actor.ShowTNSIfSelectable(privateEyeString, StyledNotification.NotificationStyle.kSystemMessage, mFinalStolenObject.ObjectId, Actor.ObjectId);
                            }
                            #endregion
                            break;
                        case SwipeType.Firefighter:
                            #region TNS Notification
                            if (fireFighter.FirefighterObjectsStolenToday == 1)
                            {
                                string ffString = LocalizeString(Actor.IsFemale, "FirstFFSwipeTNS", Actor, mFinalStolenObject.GetLocalizedName());
                                Actor.ShowTNSIfSelectable(ffString, StyledNotification.NotificationStyle.kSystemMessage, mFinalStolenObject.ObjectId, Actor.ObjectId);
                            }
                            #endregion
                            break;
                        default:
                            break;
                    }

                    #region Social Hit
                    // this IEnumerable variable will hold all sims on this lot.
                    sims = Actor.LotCurrent.GetSims();
                    // Only reached when a Sim entered the room during the animation, because
                    // earlier witnesses abort the steal. The first such witness found lowers its
                    // liking of the thief, learns the Kleptomaniac trait for that variant, and
                    // flags the guest's visit situations; Run then returns, so later witnesses are
                    // not processed.
                    foreach (Sim otherSim in sims)
                    {
                        if (otherSim != Actor)
                        {
                            if (otherSim.RoomId == locationOfLastStolenItem.mRoom)
                            {
                                if (otherSim.RabbitHoleCurrent == null)
                                {
                                    // Passing true lets this call produce a relationship even when
                                    // the two Sims had none, so the liking penalty always has a
                                    // record to apply to.
                                    Relationship sSRelationship = Relationship.Get(Actor, otherSim, true);
                                    // apply a demerit no matter what type of steal.
                                    sSRelationship.LTR.UpdateLiking(TraitTuning.KleptomaniacLTRPenalty);

                                    if (type == SwipeType.Kleptomaniac)
                                    {
                                        // let other sims learn that I'm a kleptomaniac
                                        sSRelationship.InformationAbout(Actor).LearnTrait(TraitNames.Kleptomaniac, otherSim.SimDescription, Actor.SimDescription);
                                    }

                                    #region Situation Offense
                                    foreach (Situation situation in Actor.Autonomy.SituationComponent.Situations)
                                    {
                                        VisitSituation visitSituation = situation as VisitSituation;
                                        if (visitSituation != null)
                                        {
                                            visitSituation.GuestStartingInappropriateAction(Actor, TraitTuning.KleptomaniacStealingInnapropriateness);
                                        }
                                    }
                                    #endregion

                                    return true;
                                }
                            }
                        }
                    }
                    #endregion

                }
                #endregion

                return true;
            }

            /// <summary>
            /// Shared by Run and Definition.Test. The object must be in the given room and level,
            /// or in the klepto's own room and level when the location is LotLocation.Invalid. It
            /// must also be stealable, in the world, on a real lot, empty of contained objects, not
            /// owned by the klepto's home, free of tomb data, not in a hidden residential room,
            /// without inventory or harvestable components, and not a Sim or Plant.
            /// </summary>
            public static bool CanStealObject(GameObject obj, LotLocation location, Sim klepto)
            {
                // Only selectable Sims may take urnstones; autonomous NPC kleptos never do.
                if (!klepto.IsSelectable && (obj is Urnstone))
                {
                    return false;
                }
                else if (obj.LotCurrent.LotId == ulong.MaxValue)
                {
                    return false;
                }
                else
                {
                    int actorRoom = klepto.RoomId;
                    int actorLevel = klepto.Level;
                    if (location != LotLocation.Invalid)
                    {
                        actorRoom = location.mRoom;
                        actorLevel = location.mLevel;
                    }
                    if (((obj.RoomId != actorRoom) || (obj.Level != actorLevel)) || (!obj.IsStealable() || !obj.InWorld))
                    {
                        return false;
                    }
                    // An object with anything in its containment slots is rejected, so whole
                    // stacks are never taken together.
                    if (obj.GetContainedObjectList<IGameObject>(obj.GetContainmentSlots()).Count > 0)
                    {
                        return false;
                    }
                    if (obj.GetOwnerLot() == klepto.LotHome)
                    {
                        return false;
                    }
                    // The object passes only when ComponentIsMissing reports no tomb data
                    // component on it.
                    if (!TombObjectData.ComponentIsMissing(obj))
                    {
                        return false;
                    }
                    return (!obj.IsInHiddenResidentialRoom && (obj.InventoryComp == null) && (obj.HarvestableComponent == null) && !(obj is Sim)) && !(obj is Plant);
                }
            }

            /// <summary>
            /// Runs the same completion steps as Run when the fade was interrupted: remove the
            /// original, put the stolen object into the inventory, and either dispose or schedule
            /// the respawn.
            /// </summary>
            public override void Cleanup()
            {
                if (mStartedFadeOutNotFinished)
                {
                    mObjectToSteal.RemoveFromUseList(Actor);
                    mObjectToSteal.RemoveFromWorld();
                    Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(mFinalStolenObject);
                    if (mOnPlayerLot)
                    {
                        if (!(mObjectToSteal is GameObject.IDoNotDuplicateOnClone))
                        {
                            mObjectToSteal.Dispose();
                        }
                    }
                    else if (!(mObjectToSteal is GameObject.IDoNotDuplicateOnClone))
                    {
                        StolenObject stolenObjectInstance = new StolenObject(mObjectParent, mObjectToSteal, mContainedSlot, SimClock.CurrentTime());
                        mObjectToSteal.AddAlarm((SimClock.HoursUntil(TraitTuning.KleptomaniacTraitResetObjectTime) + (mObjectToSteal.KleptoRespawnTimeDays * 24f)), TimeUnit.Hours, new AlarmTimerCallback(stolenObjectInstance.ReplenishObject), "Kleptomaniac Trait: Replace Object", AlarmType.DeleteOnReset);
                    }
                }
                base.Cleanup();
            }

            public override ThumbnailKey GetIconKey()
            {
                // Icon comes from the hashed "hud_interactions_steal" name with a fixed resource
                // type and group 0.
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_steal");

            #region Checks

            /// <summary>
            /// True only for an ActiveFireFighter without the Good trait who is currently working a
            /// job on the target lot.
            /// </summary>
            public static bool DoFirefighterChecks(Sim actor, ulong targetId)
            {
                if (actor.Occupation is ActiveFireFighter && !actor.HasTrait(TraitNames.Good))
                {
                    if (Occupation.SimIsWorkingAtJobOnLot(actor, LotManager.GetLot(targetId)))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// True only for a PrivateEye without the Good trait whose opportunities allow breaking
            /// into the target lot.
            /// </summary>
            public static bool DoPrivateEyeChecks(Sim actor, ulong targetId)
            {
                if ((actor.Occupation is PrivateEye) && !actor.HasTrait(TraitNames.Good))
                {
                    return PrivateEyeInteractions.BreakIntoHouse.CheckOpportunitiesForLot(actor, targetId);
                }
                return false;
            }

            #endregion // Checks

        #region InteractionDefinition
            /// <summary>
            /// Parameterless Definition, so its variant is the enum default, Kleptomaniac;
            /// AddInteractions creates the per-variant definitions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            
            private sealed class Definition : InteractionDefinition<Sim, Terrain, SwipeSomething>
            {
                /// <summary>
                /// Variant chosen for this menu entry; read by Test, GetInteractionName and Run.
                /// </summary>
                public SwipeType CurrentSwipeType;

                public Definition()
                {
                    // required because I don't have any args in my InteractionDefinition
                }

                /// <summary>
                /// Constructor used by AddInteractions to create one menu entry per variant.
                /// </summary>
                public Definition(SwipeType swipeType)
                {
                    CurrentSwipeType = swipeType;
                }

                /// <summary>
                /// Picks the menu label from the variant; any unlisted value reuses the
                /// Kleptomaniac label.
                /// </summary>
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    switch (CurrentSwipeType)
                    {
                        case SwipeType.Kleptomaniac:
                            return LocalizeString(a.IsFemale, "InteractionName");
                        case SwipeType.PrivateEye:
                            return LocalizeString(a.IsFemale, "TakeForEvidence");
                        case SwipeType.Firefighter:
                            return LocalizeString(a.IsFemale, "FirefighterSteal");
                        default:
                            return LocalizeString(a.IsFemale, "InteractionName");
                    }
                }

                /// <summary>
                /// Requires a passing base test, a selectable actor, a point outside tombs and
                /// hidden rooms, and greeting on the target lot for indoor points. The theft checks
                /// run only for a user click on a lot other than home, or an autonomous request
                /// away from home; every other case fails.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(ref parameters, ref greyedOutTooltipCallback) != InteractionTestResult.Pass)
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    Sim actor = parameters.Actor as Sim;
                    if (!actor.IsSelectable)
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    if (TombRoomManager.IsPointInATombOrHiddenRoom(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.Common_DisallowedInRoom;
                    }

                    LotLocation locationOfLastStolenItem;
                    locationOfLastStolenItem = new LotLocation();
                    ulong id = World.GetLotLocation(parameters.Hit.mPoint, ref locationOfLastStolenItem);
                    // Outdoor rooms skip the greeting requirement; indoor ones need the actor
                    // greeted on the clicked lot.
                    if (!LotManager.RoomIdIsOutside(locationOfLastStolenItem.mRoom) && !actor.IsGreetedOnLot(LotManager.GetLot(id)))
                    {
                        return InteractionTestResult.Social_ActorIsUngreetedOnTargetLot;
                    }
                    #region Steal Checks
                    if ((((!parameters.Autonomous && (id != actor.LotHome.LotId))) || 
                        ((parameters.Autonomous && (actor.LotCurrent != actor.LotHome)))))
                    {
                        bool stolenTooMuch = false;
                        switch (CurrentSwipeType)
                        {
                            case SwipeType.Kleptomaniac:
                                if (!actor.HasTrait(TraitNames.Kleptomaniac))
                                {
                                    return InteractionTestResult.GenericFail;
                                }
                                // Kleptomaniac swipes are only offered within the tuned hours of
                                // the day.
                                if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, TraitTuning.KleptomaniacTraitSwipeStartTime, TraitTuning.KleptomaniacTraitSwipeEndTime))
                                {
                                    return InteractionTestResult.GenericFail;
                                }
                                // The limit applies only when the counter belongs to today.
                                // Example: a limit of 2 with 2 thefts recorded yesterday still
                                // passes, because Run will reset the counter to 1.
                                if ((actor.KleptomaniacObjectsStolenToday >= TraitTuning.KleptomaniacTraitObjectsStealPerDay) && (actor.KleptomaniacLastObjectStolenDay == SimClock.ElapsedCalendarDays()))
                                {
                                    stolenTooMuch = true;
                                }
                                break;
                            case SwipeType.PrivateEye:
                                if (!DoPrivateEyeChecks(actor, id))
                                {
                                    return InteractionTestResult.GenericFail;
                                }
                                else
                                {
                                    PrivateEye privateEye = actor.Occupation as PrivateEye;
                                    if ((privateEye != null) && (privateEye.PrivateEyeObjectsStolenToday >= PrivateEye.kPrivateEyeTraitObjectsStealPerDay) && (privateEye.PrivateEyeLastObjectStolenDay == SimClock.ElapsedCalendarDays()))
                                    {
                                        stolenTooMuch = true;
                                    }
                                }
                                break;
                            case SwipeType.Firefighter:
                                if (parameters.Autonomous)
                                { // this interaction is user driven only
                                    return InteractionTestResult.GenericFail;
                                }
                                if (!DoFirefighterChecks(actor, id))
                                {
                                    return InteractionTestResult.GenericFail;
                                }
                                else
                                {
                                    ActiveFireFighter fireFighter = actor.Occupation as ActiveFireFighter;
                                    if ((fireFighter != null) && (fireFighter.FirefighterObjectsStolenToday >= ActiveFireFighter.kFireFighterTraitObjectsStealPerDay) && (fireFighter.FirefighterLastObjectStolenDay == SimClock.ElapsedCalendarDays()))
                                    {
                                        stolenTooMuch = true;
                                    }
                                }
                                break;                                
                            default:
                                return InteractionTestResult.GenericFail;
                        }

                        // Shows a gendered "stolen too much today" tooltip instead of silently
                        // hiding the option.
                        if (stolenTooMuch)
                        {
                            if (actor.IsFemale)
                            {
                                greyedOutTooltipCallback = StolenTooMuchTodayFemale;
                            }
                            else
                            {
                                greyedOutTooltipCallback = StolenTooMuchTodayMale;
                            }
                            return InteractionTestResult.GenericFail;
                        }

                        // Witnesses are checked here only when the click is on the actor's current
                        // lot, or for autonomous use; Run re-checks after routing in every case.
                        if ((id == actor.LotCurrent.LotId) || parameters.Autonomous)
                        {
                            // this IEnumerable variable will hold all sims on this lot.
                            IEnumerable<Sim> sims = actor.LotCurrent.GetSims();
                            foreach (Sim otherSim in sims)
                            {
                                if (otherSim != actor)
                                {
                                    if (otherSim.RoomId == locationOfLastStolenItem.mRoom)
                                    {
                                        if (otherSim.RabbitHoleCurrent == null)
                                        {
                                            // The tooltip's gender follows the witness, not the
                                            // actor.
                                            if (otherSim.IsFemale)
                                            {
                                                greyedOutTooltipCallback = OtherSimsInRoomFemale;
                                            }
                                            else
                                            {
                                                greyedOutTooltipCallback = OtherSimsInRoomMale;
                                            }
                                            
                                            return InteractionTestResult.GenericFail;
                                        }

                                    }
                                }

                            }
                        }


                        // Passes as soon as any object near the clicked point is stealable for
                        // that room and level; Run later searches around the actor instead.
                        GameObject[] targetedObjectsToCheck = Queries.GetObjects<GameObject>(parameters.Hit.mPoint, TraitTuning.KleptomaniacTraitSwipeDistance);
                        foreach (GameObject obj in targetedObjectsToCheck)
                        {
                            if (CanStealObject(obj, locationOfLastStolenItem, actor))
                            {
                                return InteractionTestResult.Pass;
                            }
                        }
                        return InteractionTestResult.GenericFail;
                    }
                    #endregion
                    return InteractionTestResult.GenericFail;
                }

                private string OtherSimsInRoomMale()
                {
                    return LocalizeString(false, "GreyedOutTooltip");
                }

                private string OtherSimsInRoomFemale()
                {
                    return LocalizeString(true, "GreyedOutTooltip");
                }

                private string StolenTooMuchTodayMale()
                {
                    return LocalizeString(false, "StealGreyedOutTooltip"); ;
                }

                private string StolenTooMuchTodayFemale()
                {
                    return LocalizeString(true, "StealGreyedOutTooltip"); ;
                }

                /// <summary>
                /// Always true; the gating lives in the parameters-based Test overload above.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Offers one entry per SwipeType value, and each runs its own Test, so a Sim may
                /// see several swipe options at once, such as a Kleptomaniac PrivateEye.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    foreach (SwipeType type in Enum.GetValues(typeof(SwipeType)))
                    {
                        results.Add(new InteractionObjectPair(new Definition(type), target));
                    }
                }
            }
            #endregion // InteractionDefinition
        
        }
        #endregion //Swipe Something

        #region Stolen Object
        /// <summary>
        /// Persistable record of where a swiped original belongs; the empty constructor is used
        /// when loading saved state.
        /// </summary>
        [Persistable]
        public class StolenObject
        {
            public StolenObject()
            {
            }

            /// <summary>
            /// Captures the parent, slot and theft time that ReplenishObject needs later.
            /// </summary>
            public StolenObject(GameObject parent, GameObject child, Slot slot, DateAndTime timeStolen)
            {
                mParent = parent;
                mChild = child;
                mSlot = slot;
                mTimeStolen = timeStolen;
            }

            /// <summary>
            /// Gives up if the lot had build/buy changes after the theft. On an inactive lot it
            /// reattaches the original to its parent's slot when the parent is in the world, or
            /// places a free-standing original back at its old position when placement there
            /// passes. Anything else retries every 24 hours while fewer than the tuned number of
            /// days have passed; for example, a tuning of 3 allows retries on day 1 and day 2.
            /// </summary>
            public void ReplenishObject()
            {
                // Build/buy changes after the theft may have moved things, so the original is left
                // out of the world for good.
                if (mChild.LotCurrent.TimeOfLastBuildBuy > mTimeStolen)
                {
                    return;
                }
                if (!mChild.LotCurrent.IsActive && (mParent != null))
                {
                    if (mParent.InWorld)
                    {
                        // A failed slot reattachment destroys the original with no further
                        // retries.
                        if (!mChild.ParentToSlot(mParent, mSlot))
                        {
                            mChild.Destroy();
                            return;
                        }
                        mChild.FadeIn();
                        return;
                    }
                }
                else if (!mChild.LotCurrent.IsActive && World.TestObjectPlacement(mChild.ObjectId, TestObjectPlacementBooleans.ShouldApplyFootprintPenalty, mChild.Position, mChild.ForwardVector))
                {
                    mChild.AddToWorld();
                    mChild.FadeIn();
                    return;
                }
                if (SimClock.ElapsedTime(TimeUnit.Days, mTimeStolen) < TraitTuning.KleptomaniacTraitDaysToTryReplaceObject)
                {
                    // The retry alarm is placed on the original itself and calls this same method
                    // again.
                    mChild.AddAlarm(24f, TimeUnit.Hours, new AlarmTimerCallback(ReplenishObject), "Kleptomaniac Trait: Reset Objects", AlarmType.DeleteOnReset);
                }
            }

            private GameObject mParent;

            private GameObject mChild;

            private Slot mSlot;

            private DateAndTime mTimeStolen;
        }

        #endregion //StolenObject Class

        #region TalkToSelf
        /// <summary>
        /// Allows insane sims to talk to themselves.
        /// </summary>
        public class TalkToSelf : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Length of the timed stage in game minutes, which drives the interaction's progress
            /// display.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Sim minutes.  Description:  Amount of time that an Insane Sim will talk to him/herself.")]
            private static float kInteractionLength = 30f;

            /// <summary>
            /// Builds the single timed stage that StartStages in Run begins.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(), kInteractionLength, false, false, false);
                Stages = new List<Sims3.Gameplay.Interactions.Stage>(new Sims3.Gameplay.Interactions.Stage[] { stage });
            }

            /// <summary>
            /// Loops in the TraitInsane state machine until a default exit reason arrives, then
            /// sends the talked-to-self event before the exit animation.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                StartStages();
                BeginCommodityUpdates();
                EnterStateMachine("TraitInsane", "Enter", "x");
                AnimateSim("TalkLoop");
                bool success = DoLoop(ExitReason.Default);
                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kTalkedToSelf, Actor);
                AnimateSim("Exit");
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Marking the definition IWakesLightSleeper makes CheckLightSleeperDisturbed treat
            /// this interaction as noise.
            /// </summary>
            private sealed class Definition : SoloSimInteractionDefinition<TalkToSelf>, IWakesLightSleeper
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only Insane Sims may talk to themselves.
                    return a.HasTrait(TraitNames.Insane);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/TalkToSelf:InteractionName");
                }
            }
            #endregion

        }
        #endregion

        #region DislikesChildren

        public class DislikesChildrenTraitShoo : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Definition instance used to register and create this interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Creates a TurnToFaceAndAskToLeave with the child as target, sets the shoo animation
            /// and the leave-room destination on that instance's definition, and pushes it as a
            /// continuation; this interaction does nothing else.
            /// </summary>
            protected override bool Run()
            {
                InteractionInstance shooKids = Sim.TurnToFaceAndAskToLeave.Singleton.CreateInstance(Target, Actor, Actor.InheritedPriority(), false, false);
                Sim.TurnToFaceAndAskToLeave.Definition shooKidsParams = shooKids.InteractionDefinition as Sim.TurnToFaceAndAskToLeave.Definition;

                shooKidsParams.AnimationName = "a_neutral_shoo_x";
                shooKidsParams.GoingWhere = Sim.TurnToFaceAndAskToLeave.Definition.GoWhere.LeaveRoom;

                Actor.InteractionQueue.PushAsContinuation(shooKids, true);
                return true;
            }

            sealed private class Definition : InteractionDefinition<Sim, Sim, DislikesChildrenTraitShoo>
            {
                /// <summary>
                /// Requires a different Sim, the DislikesChildren trait on the actor, and a human
                /// child target who is not part of a firefighter emergency. User-directed use then
                /// passes. Autonomous use needs a target who is not the active Sim, on the same lot
                /// and in the same room, closer than the tuned distance. Squared lengths are
                /// compared, so a max of 3 gives 9, and a distance of 2.5 gives 6.25 and passes.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a != target && (a.HasTrait(TraitNames.DislikesChildren) && target.IsHuman && target.SimDescription.Child && (FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(target) == null)))
                    {
                        if (isAutonomous)
                        {
                            float maxDist = TraitTuning.DislikesChildrenTraitDistanceFromChildForAutonomousShoo;

                            if (!target.IsActiveSim)
                            {
                                //If you are on the same lot, you have to be close.
                                if (a.LotCurrent == target.LotCurrent && a.RoomId == target.RoomId)
                                {
                                    if ((a.Position - target.Position).LengthSqr() < maxDist * maxDist)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return false;
                }

            }
        }

        #endregion

        #region Cowards
        public class CowardTraitFaint : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Faint length in game minutes when no fire burns on the Sim's lot; during a fire the
            /// faint lasts until the fire is out.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  Sim minutes.  Description:  Number of minutes that a Coward Trait Sim faints when seeing the grim reaper, ghost, burglar, fire.")]
            private static float kPassOutMinutes = 30;

            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_faint");

            /// <summary>
            /// Sleeping jig created in Run and destroyed in Run or Cleanup.
            /// </summary>
            private SocialJigOnePerson mJig;

            /// <summary>
            /// Exposes the tuned minutes to other code without making the field writable.
            /// </summary>
            public static float PassOutMinutes
            {
                get
                {
                    return kPassOutMinutes;
                }
            }

            /// <summary>
            /// Instance-level test, broader than the Definition test: it also accepts the
            /// PlasmaticPlatitudes buff.
            /// </summary>
            public override bool Test()
            {
                return Actor.HasTrait(TraitNames.Coward) || Actor.BuffManager.HasElement(BuffNames.Terrified) || Actor.BuffManager.HasElement(BuffNames.PlasmaticPlatitudes);
            }

            /// <summary>
            /// Creates and places a sleeping jig just behind the Sim, routes onto it and plays the
            /// pass-out loop with the Sim flagged as sleeping. Every early return before
            /// StandardEntry leaves the jig for Cleanup to destroy.
            /// </summary>
            protected override bool Run()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SleepingJig") as SocialJigOnePerson;
                if (mJig == null)
                {
                    return false;
                }
                // The jig footprint follows age: teens and older use the adult shape, younger Sims
                // the child shape.
                if (Actor.SimDescription.TeenOrAbove)
                {
                    mJig.EnableFootprint("adultShape");
                    mJig.DisableFootprint("childShape");
                }
                else
                {
                    mJig.DisableFootprint("adultShape");
                    mJig.EnableFootprint("childShape");
                }
                mJig.RegisterParticipants(Actor, null);
                mJig.AddToWorld();
                mJig.SetOpacity(0f, 0f);
                // Starts 0.3 meters behind the Sim, facing the same way; FindGoodLocationNearby
                // may move it, and if it finds nothing the faint is abandoned.
                Vector3 position = Actor.Position - (Actor.ForwardVector * 0.3f);
                Vector3 forwardVector = Actor.ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                {
                    mJig.SetPosition(position);
                    mJig.SetForward(forwardVector);
                }
                else
                {
                    return false;
                }
                Route route = Actor.CreateRoute();
                // The route ignores both the jig and the Sim itself, so neither blocks the path
                // onto the jig's routing slot.
                route.DoRouteFail = false;
                route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                route.AddObjectToIgnoreForRoute(Actor.ObjectId);
                route.PlanToSlot(mJig, mJig.GetRoutingSlots());
                if (!Actor.DoRoute(route))
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                Actor.SetIsSleeping(true);
                EnterStateMachine("TraitCoward", "Enter", "x");
                AnimateSim("PassOut");
                AnimateSim("SleepLoop");
                bool flag = false;
                // Without a fire the loop is timed and ends only on the listed exit reasons or
                // timeout. With a fire it loops until FaintLoop posts Finished once the fire is
                // gone.
                if (Actor.LotCurrent.FireManager.NoFire)
                {
                    flag = DoTimedLoop(kPassOutMinutes, ((ExitReason.MoodFailure | ExitReason.MaxSimsReached | ExitReason.CancelledByScript)));
                }
                else
                {
                    flag = DoLoop((ExitReason.Finished | ExitReason.Canceled | ExitReason.Threshold | ExitReason.NoProgress | ExitReason.MoodFailure | ExitReason.MaxSimsReached | ExitReason.CancelledByScript), new InsideLoopFunction(FaintLoop));
                }
                AnimateSim("Exit");
                EndCommodityUpdates(flag);
                mJig.Destroy();
                Actor.SetIsSleeping(false);
                StandardExit();
                return flag;
            }

            /// <summary>
            /// Called on each loop tick during a fire; it ends the faint as soon as the lot has no
            /// fire.
            /// </summary>
            public void FaintLoop(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.LotCurrent.FireManager.NoFire)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Clears the sleeping flag and destroys the jig even when Run never reached its own
            /// cleanup steps.
            /// </summary>
            public override void Cleanup()
            {
                Actor.SetIsSleeping(false);
                base.Cleanup();
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }


            #region InteractionDefinition
            /// <summary>
            /// IUsableDuringFire lets the faint be queued while the lot burns; the test also blocks
            /// a second queued faint and any Sim already asleep.
            /// </summary>
            sealed private class Definition : InteractionDefinition<Sim, Sim, CowardTraitFaint>, IUsableDuringFire
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (a.HasTrait(TraitNames.Coward) || a.BuffManager.HasElement(BuffNames.Terrified)) && (!a.InteractionQueue.HasInteractionOfType(Singleton) && !a.IsSleeping);
                }
            }
            #endregion // InteractionDefinition

        }

        public class CowardTraitRunAway : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_runaway");

            /// <summary>
            /// Set by CowardTraitCreateRunAwayInteraction before Run; it picks the flee path and
            /// the shocked reaction's target.
            /// </summary>
            public GameObject ScaryObject;

            /// <summary>
            /// Shows a burglar balloon when the scary object is a Criminal Sim, plays Shocked, and
            /// switches to the OnFire walk style. It then flees: from a Fire, to an outside door 2
            /// to 5 meters away; from anything else, by wandering 5 to 15 meters with a list of
            /// room ids. Success is the route result.
            /// </summary>
            protected override bool Run()
            {
                BeginCommodityUpdates();
                Sim simSource = ScaryObject as Sim;
                if ((simSource != null) && (simSource.Occupation is Criminal))
                {
                    ThoughtBalloonManager.BalloonData money = new ThoughtBalloonManager.DoubleBalloonData(simSource.GetThumbnailKey(), "balloon_burglar");
                    money.Duration = ThoughtBalloonDuration.Medium;
                    Actor.ThoughtBalloonManager.ShowBalloon(money);
                }
                Actor.PlayReaction(ReactionTypes.Shocked, ScaryObject, ReactionSpeed.ImmediateWithoutOverlay);
                bool success = false;
                RequestWalkStyle(Sim.WalkStyle.OnFire);
                if (ScaryObject is Fire)
                {
                    Door target = null;
                    Route routeToUse = null;
                    success = Actor.LotCurrent.RouteToOutsideDoor(Actor, 2f, 5f, ref target, true, ref routeToUse, true);
                }
                else
                {
                    // Collects the current room when outdoors, or the rooms joined through each
                    // door enclosing the Sim when indoors, and passes them to Wander.
                    List<int> scaryRooms = new List<int>();
                    if (Actor.IsOutside)
                    {
                        scaryRooms.Add(Actor.RoomId);
                    }
                    else
                    {
                        List<Door> doors = Door.GetDoorsEnclosingObject(Actor);
                        foreach (Door door in doors)
                        {
                            int adjoiningRoom = door.GetAdjoiningRoom(Actor.RoomId);
                            scaryRooms.Add(adjoiningRoom);
                        }
                    }
                    success = Actor.Wander(5f, 15f, RouteDistancePreference.NoPreference, scaryRooms.ToArray(), true);
                }
                EndCommodityUpdates(success);
                return success;
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }


            #region InteractionDefinition
            /// <summary>
            /// Usable during fires and while on fire, so panic can start in either case.
            /// </summary>
            sealed private class Definition : InteractionDefinition<Sim, Sim, CowardTraitRunAway>, IUsableDuringFire, IUsableWhileOnFire
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Non-Cowards qualify when they carry any trait listed as a run-away trait in
                    // the criminal aura parameters.
                    if (!a.HasTrait(TraitNames.Coward))
                    {
                        return a.TraitManager.HasAnyElement(Criminal.kAuraOfEvilParams.RunAwayTraits);
                    }
                    return true;
                }

            }

            #endregion // InteractionDefinition

        }
        #endregion

        #region NeatTraitCleanHouse
        public class NeatTraitCleanHouse : TerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_cleaninghouse");

            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/NeatTraitCleanHouse";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/TraitFunctions/NeatTraitCleanHouse:" + name, parameters);
            }

            /// <summary>
            /// Counts how often each object was offered for cleaning. The same dictionary is handed
            /// to every chained instance and passed to FindNearestObjectToClean.
            /// </summary>
            private Dictionary<GameObject, int> mBlockCounts;

            /// <summary>
            /// False for the first instance in a chain and true for chained ones, so only
            /// continuing rounds can stop on stress or fun.
            /// </summary>
            private bool mCheckStressFunExits;

            /// <summary>
            /// Requires Neat and something on the home lot to clean: a dirty object, an unmade bed,
            /// or puddles and burnt tiles.
            /// </summary>
            public override bool Test()
            {
                if (!Actor.HasTrait(TraitNames.Neat))
                {
                    return false;
                }
                Lot residentialLot = Actor.LotHome;
                if ((residentialLot.FindObjectToClean() == null) && !residentialLot.HasUnmadeBed() && !residentialLot.HasCleanAllAblePuddlesOrBurntTiles())
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Runs as a chain, one round per object. Each round finds the nearest cleanable
            /// target, bumps its count, and if the cleaning instance passes Test, pushes it as a
            /// continuation and queues a fresh NeatTraitCleanHouse sharing the counts. A failing
            /// instance makes it search again; false is returned when nothing is left.
            /// </summary>
            protected override bool Run()
            {
                if (mCheckStressFunExits && ExitDueToStressOrFunExit())
                {
                    return false;
                }
                if (mBlockCounts == null)
                {
                    mBlockCounts = new Dictionary<GameObject, int>();
                }
                InteractionInstance instance = Actor.LotHome.FindNearestObjectToClean(Actor, Autonomous, false, mBlockCounts);
                while (instance != null)
                {
                    int num;
                    if (!mBlockCounts.TryGetValue(instance.Target as GameObject, out num))
                    {
                        num = 0;
                    }
                    // Example: the first time a chair is found its count becomes 1, and if its
                    // instance fails Test the next search sees 1 for it.
                    mBlockCounts[instance.Target as GameObject] = num + 1;
                    if (instance.Test())
                    {
                        Actor.InteractionQueue.PushAsContinuation(instance, true);
                        // The chained instance copies target, priority, autonomy and
                        // cancellability, so the chain keeps the original's settings.
                        NeatTraitCleanHouse interaction = Singleton.CreateInstance(Target, Actor, mPriority, Autonomous, CancellableByPlayer) as NeatTraitCleanHouse;
                        if (interaction != null)
                        {
                            interaction.mBlockCounts = mBlockCounts;
                            interaction.mCheckStressFunExits = true;
                            Actor.InteractionQueue.AddNext(interaction);
                        }
                        return true;
                    }
                    instance = Actor.LotHome.FindNearestObjectToClean(Actor, Autonomous, false, mBlockCounts);
                }
                return false;
            }

            /// <summary>
            /// Drops only this instance's reference; a chained instance still holds the same
            /// dictionary.
            /// </summary>
            public override void Cleanup()
            {
                mBlockCounts = null;
                base.Cleanup();
            }

            /// <summary>
            /// Consults the interaction's tuning tradeoff. A stress exit adds MoodFailure. A fun
            /// exit adds FunExitNonWhim when the interaction does not provide Fun as a satiable
            /// motive, and FunExitWhim when it does.
            /// </summary>
            private bool ExitDueToStressOrFunExit()
            {
                Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;
                if (tradeoff.StressExit && Actor.Motives.StressExitCheck())
                {
                    Actor.AddExitReason(ExitReason.MoodFailure);
                    return true;
                }
                if (tradeoff.FunExit)
                {
                    bool percentageChange = !IsInteractionProvidingSatiableMotive(CommodityKind.Fun);
                    if (Actor.Motives.FunExitCheck(this, percentageChange, Autonomous))
                    {
                        ExitReason reason = percentageChange ? ExitReason.FunExitNonWhim : ExitReason.FunExitWhim;
                        Actor.AddExitReason(reason);
                        return true;
                    }
                }
                return false;
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }


            #region InteractionDefinition
            /// <summary>
            /// Implements the cleaning-definition interfaces so the cleaning system treats it as a
            /// cleaning interaction usable while objects are dirty; SetFunMotive applies the Neat
            /// fun tuning.
            /// </summary>
            sealed private class Definition : InteractionDefinition<Sim, Terrain, NeatTraitCleanHouse>, ObjectComponents.CleanableComponent.ICleaningInteractionDefinition, ObjectComponents.CleanableComponent.INeatUsableWhileObjectIsDirty
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "InteractionName");
                }

                // stolen from CleanableComponent so that I can call my own interaction definition.
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only user-directed use by a Neat Sim. The hit must be on nothing, the 2D
                    // world or terrain, and must pass the base test.
                    Sim actor = parameters.Actor as Sim;
                    if ((actor == null) || parameters.Autonomous)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (!actor.HasTrait(TraitNames.Neat))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if ((parameters.Hit.mType != GameObjectHitType.None) && (parameters.Hit.mType != GameObjectHitType.World2D) && (parameters.Hit.mType != GameObjectHitType.GameTerrain))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (base.Test(ref parameters, ref greyedOutTooltipCallback) != InteractionTestResult.Pass)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    LotLocation location = new LotLocation();
                    Vector3 point = parameters.Hit.mPoint;
                    // A zero hit point falls back to the actor's position for the room and lot
                    // lookup.
                    if (point == Vector3.Zero)
                    {
                        point = actor.Position;
                    }
                    ulong lotLocation = World.GetLotLocation(point, ref location);
                    // Room 0 fails the test, so the click must resolve to a numbered room.
                    if (location.mRoom == 0)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    Lot residentialLot = actor.LotHome;
                    // The clicked point must be on the actor's home lot, which also supplies the
                    // cleaning checks.
                    if (lotLocation != residentialLot.LotId)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if ((residentialLot.FindObjectToClean() == null) && !residentialLot.HasUnmadeBed() && !residentialLot.HasCleanAllAblePuddlesOrBurntTiles())
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return InteractionTestResult.Pass;
                }

                /// <summary>
                /// Always true; the gating is in the parameters-based Test above.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Delegates to the static SetFunMotive so Neat Sims get the tuned cleaning fun.
                /// </summary>
                public void SetFunMotive(Sim actor, InteractionInstance interaction)
                {
                    TraitFunctions.SetFunMotive(actor, interaction);
                }
            }
            #endregion
        }

        #endregion

        #region Pyromaniac
        public class PyromaniacBurnSomethingNearby : Interaction<Sim, Sim>
        {
            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/PyromaniacBurnSomethingNearby";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/TraitFunctions/PyromaniacBurnSomethingNearby:" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Picks a random burnable object around the actor that is not in use, not a Sim, and
            /// not held by a Sim, then routes within 1 meter and checks it again. It adds a fire at
            /// the object's floor position and plays a liking reaction. It then looks up the fire
            /// on that tile and extinguishes it if found, so nothing is left burning when Run
            /// returns.
            /// </summary>
            protected override bool Run()
            {
                // Choose Object
                GameObject[] targetedObjectsToCheck = Queries.GetObjects<GameObject>(Actor.Position, TraitTuning.PyromaniacTraitBurnRadius);
                GameObject objToBurn = null;
                List<GameObject> choices = new List<GameObject>();
                foreach (GameObject obj in targetedObjectsToCheck)
                {
                    // GetFireType returning 0 means the object cannot burn, so it is excluded.
                    if ((obj.GetFireType() != 0) && !obj.InUse)
                    {
                        if (!(obj is Sim))
                        {
                            if ((obj.Parent == null) || !(obj.Parent is Sim))
                            {
                                choices.Add(obj);
                            }
                        }
                    }
                }

                if (choices.Count == 0)
                {
                    return false;
                }

                // Attempt Route
                objToBurn = RandomUtil.GetRandomObjectFromList(choices);
                if (!Actor.RouteToObjectRadius(objToBurn, 1f))
                {
                    return false;
                }

                // Verify burnablity at end of route
                bool validly = false;
                {
                    // Repeats the selection filter after routing, since the object may have been
                    // taken into use or picked up while the Sim walked.
                    if ((objToBurn.GetFireType() != 0) && !objToBurn.InUse)
                    {
                        if (!(objToBurn is Sim))
                        {
                            if ((objToBurn.Parent == null)||!(objToBurn.Parent is Sim))
                            {
                                validly = true;
                            }
                        }
                    }
                }

                if (!validly)
                {
                    return false;
                }

                // start actual interaction
                if (objToBurn != null)
                {
                    objToBurn.AddToUseList(Actor);
                    BeginCommodityUpdates();
                    FireManager.AddFire(objToBurn.PositionOnFloor);
                    Actor.PlayReaction(ReactionTypes.ViewLike, ReactionSpeed.ImmediateWithoutOverlay);
                    LotLocation inLLoc = LotLocation.Invalid;
                    World.GetLotLocation(objToBurn.PositionOnFloor, ref inLLoc);
                    Fire fire = objToBurn.LotCurrent.FireManager.GetFire(inLLoc);
                    if(fire != null)
                        fire.ExtinguishFire();
                    EndCommodityUpdates(true);
                    objToBurn.RemoveFromUseList(Actor);
                    return true;
                }
                return false;
            }

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Sim, PyromaniacBurnSomethingNearby>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "InteractionName");
                }

                /// <summary>
                /// Requires user direction, the Sim targeting itself, the Pyromaniac trait, being
                /// on the home lot, and at least one object nearby passing the same filter Run
                /// uses.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // check for user directed
                    // Sim on own lot
                    // Sim Pyromaniac
                    if (!isAutonomous && (a == target))
                        if (a.HasTrait(TraitNames.Pyromaniac))
                            if (a.LotCurrent == a.LotHome)
                            {
                                // has item available for start fire
                                GameObject[] targetedObjectsToCheck = Queries.GetObjects<GameObject>(a.Position, TraitTuning.PyromaniacTraitBurnRadius);
                                foreach (GameObject obj in targetedObjectsToCheck)
                                {
                                    if ((obj.GetFireType() != 0) && !obj.InUse)
                                    {
                                        if (!(obj is Sim))
                                        {
                                            if ((obj.Parent == null) || !(obj.Parent is Sim))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }

                            }
                    return false;
                }
            }
            #endregion

        }
        #endregion

        #region PyromaniacTransmogrifyFlame
        public class PyromaniacTransmogrifyFruit : Interaction<Sim, Ingredient>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Picks the fruit up from the world and then shares the transmogrify logic with the
            /// inventory path.
            /// </summary>
            protected override bool Run()
            {
                if (!CarrySystem.PickUp(Actor, Target))
                {
                    return false;
                }

                return Transmogrify();
            }

            /// <summary>
            /// Picks the fruit from the Sim's inventory instead, then runs the same logic.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
                {
                    return false;
                }

                return Transmogrify();
            }

            /// <summary>
            /// Proceeds only if the fruit ended up in the right hand. On a tuned chance it fades
            /// the fruit out, fades in a new Flame Fruit in the same hand and puts it into
            /// inventory. Otherwise it plays singed smoke, fades the fruit out and exits carry. The
            /// original is destroyed and true returned in both cases.
            /// </summary>
            private bool Transmogrify()
            {
                StandardEntry(false);
                if (Actor.GetObjectInRightHand() != Target)
                {
                    StandardExit();
                    return false;
                }
                BeginCommodityUpdates();
                if (RandomUtil.RandomChance01(TraitTuning.PyromaniacTraitChanceToTransmogrifyFlameFruit))
                {
                    // The new fruit starts invisible and is slotted into the right hand before
                    // fading in, so the swap reads as a transformation.
                    Ingredient newFruit = Ingredient.Create(IngredientData.NameToDataMap["Flame Fruit"]);
                    newFruit.SetOpacity(0f, 0f);
                    Target.UnParent();
                    Target.FadeOut(false);
                    newFruit.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand);
                    newFruit.FadeIn();
                    DoTimedLoop(2f);
                    Target.RemoveFromWorld();
                    CarrySystem.EnterWhileHolding(Actor, newFruit);
                    CarrySystem.PutInSimInventory(Actor);
                    EndCommodityUpdates(true);
                    StandardExit();
                    Target.Destroy();

                }
                else
                {
                    VisualEffect vfx = VisualEffect.Create("singedSmoke");
                    vfx.ParentTo(Actor, Sim.FXJoints.RightHand);
                    vfx.Start();
                    Target.FadeOut(false);
                    DoTimedLoop(2f);
                    Target.UnParent();
                    Target.RemoveFromWorld();
                    CarrySystem.ExitCarry(Actor);
                    vfx.Stop();
                    vfx.Dispose();
                    EndCommodityUpdates(true);
                    StandardExit();
                    Target.Destroy();
                }
                return true;
            }

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Ingredient, PyromaniacTransmogrifyFruit>
            {
                /// <summary>
                /// User-directed only, for Pyromaniacs, on any item of type Fruit that is not
                /// already a Flame Fruit.
                /// </summary>
                protected override bool Test(Sim a, Ingredient target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!isAutonomous)
                        if (a.HasTrait(TraitNames.Pyromaniac))
                            if (ItemTypes.IsOfType(target.Key, "Fruit"))
                                if (target.Key != "Flame Fruit")
                                {
                                    return true;
                                }
                    return false;
                }
            }
            #endregion

        }
        #endregion

        #region Eye Candy
        /// <summary>
        /// Not an interaction: a helper owned by one Sim. The constructor starts a visual effect on
        /// the spine and a reaction broadcaster, and Dispose stops both.
        /// </summary>
        public class EyeCandy
        {
            /// <summary>
            /// Reaction broadcaster tuning for the eye candy aura.
            /// </summary>
            [Tunable]
            private static ReactionBroadcasterParams kBroadcasterParams = new ReactionBroadcasterParams();

            const string kVFXName = "ep1EyeCandy";

            Sim mOwner = null;
            ReactionBroadcaster mReactionBroadcaster = null;
            VisualEffect mVFX = null;

            public EyeCandy(Sim owner)
            {
                mOwner = owner;
                StartVFX();
                StartBroadcaster();
            }

            /// <summary>
            /// Safe to call more than once; each resource is nulled after disposal.
            /// </summary>
            public void Dispose()
            {
                if(mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }

                StopVFX();
            }

            /// <summary>
            /// Creates and starts the effect only if none exists, so repeated calls do not stack
            /// effects.
            /// </summary>
            void StartVFX()
            {
                if (mVFX == null)
                {
                    mVFX = VisualEffect.Create(kVFXName);

                    mVFX.ParentTo(mOwner, Sim.FXJoints.Spine1);

                    mVFX.Start();

                }
            }

            void StopVFX()
            {
                if (mVFX != null)
                {
                    mVFX.Dispose();
                    mVFX = null;
                }
            }

            void StartBroadcaster()
            {
                this.mReactionBroadcaster = new ReactionBroadcaster(mOwner, kBroadcasterParams, OnEntered);
            }

            /// <summary>
            /// Skips the owner and pets; every other Sim entering range gets the EyeCandy buff.
            /// </summary>
            private void OnEntered(Sim actor, ReactionBroadcaster broadcaster)
            {
                if (actor == mOwner)
                    return;

                if (!actor.IsPet)
                    actor.BuffManager.AddElement(BuffNames.EyeCandy, Origin.FromEyeCandy);
            }

        }
        #endregion

        #region Dramatic Passout
        public class DramaticPassout : Interaction<Sim, Sim>
        {
            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/DramaticPassout";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ActorSystems/TraitFunctions/DramaticPassout:" + name, parameters);
            }

            /// <summary>
            /// Creates a BuffExhausted.PassOut on the actor itself, flags it to ignore the
            /// exhausted buff and run as dramatic, and sets its length to a random value between
            /// the tuned minimum and maximum. It then queues it next and returns whether the queue
            /// accepted it.
            /// </summary>
            protected override bool Run()
            {
                BuffExhausted.PassOut laDramatics = BuffExhausted.PassOut.Singleton.CreateInstance(Actor, Actor, GetPriority(), false, true) as BuffExhausted.PassOut;

                laDramatics.IgnoreExhaustedBuff = true;
                laDramatics.BeingDramatic = true;
                laDramatics.PassOutMinutesOverride = RandomUtil.GetFloat(TraitTuning.DramaticMinFakePassout, TraitTuning.DramaticMaxFakePassout);

                return Actor.InteractionQueue.AddNext(laDramatics);
            }

            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Marks the definition as needing no tuning entry.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<DramaticPassout>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.HasTrait(TraitNames.Dramatic);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("DramaticPassoutName");
                }

            }
            #endregion

        }
        #endregion

        #region ComplimentSelf
        public class ComplimentSelf : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Length of the timed stage in game minutes, used by the progress display.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Sim minutes.  Description:  Amount of time that the Sim will compliment him/herself.")]
            private static float kInteractionLength = 30f;

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_compliment_self");

            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(), kInteractionLength, false, false, false);
                Stages = new List<Sims3.Gameplay.Interactions.Stage>(new Sims3.Gameplay.Interactions.Stage[] { stage });
            }

            /// <summary>
            /// The icon's group id comes from ProductVersion.EP6 via ProductVersionToGroupId.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ResourceKey key = new ResourceKey(kIconNameHash, 0x2f7d0004u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6));
                return new ThumbnailKey(key, ThumbnailSize.Medium);
            }

            /// <summary>
            /// Same flow as TalkToSelf, except the compliment event is sent before the loop, so it
            /// fires even when the loop ends early.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                StartStages();
                BeginCommodityUpdates();
                EnterStateMachine("TraitDiva", "Enter", "x");
                AnimateSim("TalkLoop");
                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kComplimentSelf, Actor);
                bool success = DoLoop(ExitReason.Default);
                AnimateSim("Exit");
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// IWakesLightSleeper lets CheckLightSleeperDisturbed count self-compliments as noise.
            /// </summary>
            private sealed class Definition : SoloSimInteractionDefinition<ComplimentSelf>, IWakesLightSleeper
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.HasTrait(TraitNames.Diva);
                }
            }
            #endregion
        }
        #endregion

        #region Tada
        public class Tada : Interaction<Sim, Sim>
        {
            [Tunable]
            [TunableComment("Broadcaster for Cheer for TaDa Interaction")]
            private static ReactionBroadcasterParams kReactionBroadcasterParams = new ReactionBroadcasterParams();

            [Tunable]
            [TunableComment("Range:  ReactionType[]  Description:  Appropriate reactions when another Sim performs Tada! Interaction")]
            private static ReactionTypes[] kReactions = new ReactionTypes[] { ReactionTypes.Cheer, ReactionTypes.PumpFist };

            /// <summary>
            /// Per-catcher buff minutes: with a tuning of 60, three cheering Sims give a 180-minute
            /// BornToDoThis.
            /// </summary>
            [Tunable]
            [TunableComment("Duration in Sim Minutes of how long will be added to the BornToDoThis buff per receiving sim. e.g. If 2 sims cheer for me (kBaseBornToDoThisLength * 2 = duration of buff)")]
            private static float kBaseBornToDoThisLength = 60;

            [Tunable]
            [TunableComment("Mood Change For BornToDoThis Buff. Range: 0-100")]
            private static int kBornToDoThisMoodModifier = 0;

            [Tunable]
            [TunableComment("Duration in Sim Minutes of how long DrawnIn will be.")]
            private static float kDrawnInLength = 60;

            [Tunable]
            [TunableComment("Mood Change For DrawnIn Buff. Range: 0-100")]
            private static int kDrawnInMoodModifier = 10;

            /// <summary>
            /// Number of Sims counted by CelebrateTada during the pulse; reset to zero before each
            /// pulse.
            /// </summary>
            private float mBroadcastCatchers;

            private SocialJigTwoPerson mJig;

            /// <summary>
            /// Places a performer jig at a free spot near the target, routes the actor to the jig's
            /// A position and plays the performer animation. It then fires one pulse and, if anyone
            /// was counted, grants BornToDoThis scaled by that count. The count is read immediately
            /// after the pulse call.
            /// </summary>
            protected override bool Run()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("kitPerformer_solicit_jig", ProductVersion.EP6) as SocialJigTwoPerson;
                mJig.SetOpacity(0f, 0f);
                Vector3 position = Target.Position;
                Vector3 forwardVector = Target.ForwardVector;
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                {
                    return false;
                }
                mJig.SetPosition(position);
                mJig.SetForward(forwardVector);
                mJig.AddToWorld();
                bool success = Actor.DoRoute(mJig.RouteToJigA(Actor));
                if (!success)
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                Actor.PlaySoloAnimation("a_trait_naturalBornPerformer_x", true, ProductVersion.EP6);
                mBroadcastCatchers = 0;
                // A one-shot pulse reaches the Sims in range once, rather than tracking arrivals
                // over time.
                ReactionBroadcaster.CreateOneShotPulse(Actor, kReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(CelebrateTada));
                if (mBroadcastCatchers > 0)
                {
                    Actor.BuffManager.AddElement(BuffNames.BornToDoThis, kBornToDoThisMoodModifier, (kBaseBornToDoThisLength * mBroadcastCatchers), Origin.FromTada);
                }
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            /// <summary>
            /// Counts every Sim other than the actor with no assigned role; among those,
            /// EasilyImpressed Sims also get DrawnIn, and each plays a random reaction from
            /// kReactions toward the performer.
            /// </summary>
            protected void CelebrateTada(Sim s, ReactionBroadcaster rb)
            {
                if ((s != Actor) && (s.SimDescription.AssignedRole == null))
                {
                    mBroadcastCatchers++;
                    if (s.TraitManager.HasElement(TraitNames.EasilyImpressed))
                    {
                        s.BuffManager.AddElement(BuffNames.DrawnIn, kDrawnInMoodModifier, kDrawnInLength, Origin.FromTada);
                    }
                    ReactionTypes randomReaction = RandomUtil.GetRandomObjectFromList(kReactions);
                    s.PlayReaction(randomReaction, Actor, ReactionSpeed.CriticalWithRoute);
                }
            }

            /// <summary>
            /// Destroys the jig whether or not Run completed.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<Tada>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // An active BornToDoThis buff greys the option out with a "too recent"
                    // tooltip, so the buff's length is the cooldown.
                    if (a.BuffManager.HasElement(BuffNames.BornToDoThis))
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(mLocKey + "TooRecent"));
                        return false;
                    }
                    if (a.HasTrait(TraitNames.NaturalBornPerformer))
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(mLocKey + "Tada");
                }

                /// <summary>
                /// Shared key prefix for this definition's name and tooltip.
                /// </summary>
                private string mLocKey = "Gameplay/Actors/Sim/NaturalBornPerformer:";
            }
            #endregion

        }
        #endregion

        #region Occult Witch - Conjure Apple
        /// <summary>
        /// Allows a witch to create a toxic apple and add it to their inventory.
        /// </summary>
        public sealed class ConjureApple : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Solo definition instance used to register and create the interaction.
            /// </summary>
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/ActorSystems/OccultWitch";

            /// <summary>
            /// Upper bound for the clamped Spellcasting level; the per-level tuning arrays hold 11
            /// entries for levels 0 through 10.
            /// </summary>
            private const int kMaxCasterSkillLevel = 10;

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultWitch:" + name, parameters);
            }

            #region Mandrake Recipe Constants

            //This should be modified by Tunable settings of failure and critical failure for the conjure apple
            [Tunable]
            [TunableComment("Chance to fail at conjuring an apple based on level 0 - 10")]
            private static float[] kChanceToFailConjuring = { 0.55f, 0.50f, 0.45f, 0.40f, 0.35f, 0.30f, 0.25f, 0.20f, 0.15f, 0.10f, 0.05f };

            //This should be modified by Tunable settings of failure and critical failure for the conjure apple
            [Tunable]
            [TunableComment("If failed this is the chance to critically fail at conjuring an apple based on level 0 - 10")]
            private static float[] kChanceToCriticalFailConjuring = { 0.33f, 0.10f, .90f, .80f, .70f, .60f, .50f, .40f, .30f, .20f, .10f };

            #endregion

            #region Apple Quality Weights
            // big number for not very likely - small number is more likely
            [Tunable]
            [TunableComment("Description:  Weight for conjuring a particular quality Apple {Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding, Perfect}. Does not have to equal 100 percent.")]
            public static int[] kAppleQuality = { 200, 100, 90, 80, 70, 60, 50, 40, 30, 20, 10 };

            /// <summary>
            /// Inclusive index range into kAppleQuality drawn from on success; here indexes 4 to
            /// 10.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  Quality Range for conjuring success - 0 Based for kAppleQuality above (inclusive)")]
            public static int[] kQualitySuccessRange = { 4, 10 };

            /// <summary>
            /// Inclusive index range drawn from on failure; here indexes 1 to 3.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  Quality Range for conjuring failure - 0 Based for kAppleQuality above (inclusive)")]
            public static int[] kQualityFailRange = { 1, 3 };
            #endregion

            // positive increase of skill
            [Tunable]
            [TunableComment("Positive number that will be added to Spellcasting skill while conjure apple interaction is active")]
            static float kCasterSkillIncrease = 2f;

            /// <summary>
            /// Added to the drawn index by Spellcasting level; for example, level 6 adds 2.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  Quality modifiers for conjuring a particular quality Apple based on level 0 - 10")]
            public static int[] kAppleModifiers = { 0, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2 };

            #region InteractionDefinition
            sealed private class Definition : SoloSimInteractionDefinition<ConjureApple>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Only the Sim itself as target, not while swimming in a pool, and only with the
                /// hidden witch trait.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a != target)
                    {
                        return false;
                    }

                    if (a.Posture is SwimmingInPool)
                    {
                        return false;
                    }

                    if (a.TraitManager.HasElement(TraitNames.WitchHiddenTrait))
                    {
                        return true;
                    }

                    return false;
                }

                /// <summary>
                /// Evil witches see the poisoned-apple label; others see the plain one.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (actor.TraitManager.HasElement(TraitNames.Evil))
                    {
                        return LocalizeString(actor.IsFemale, "ConjurePoisonedApple");
                    }
                    else
                    {
                        return LocalizeString(actor.IsFemale, "ConjureApple");
                    }
                }

                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    // Unfortunatly this returns the same thing as spell maker but the trait does not currently have an icon
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion

            #region Handle Result Weights
            /// <summary>
            /// Sums the weights across the inclusive index range, draws a random integer up to that
            /// sum, and walks cumulative totals until the draw fits. It then adds the skill
            /// modifier and clamps to 1 through Perfect. Example: range 4 to 10 has weights 70, 60,
            /// 50, 40, 30, 20, 10 (sum 280); a draw of 100 stops at cumulative 130, index 5; level
            /// 6 adds 2, giving 7.
            /// </summary>
            private Sims3.Gameplay.Objects.Quality GetQualityFromWeights()
            {
                int wieghtSum = 0;

                // setup wieght for range
                int index;
                for (index = mLowQualityIndex; index <= mHighQualityIndex; index++)
                {
                    wieghtSum += kAppleQuality[index];
                }

                // randomly pick
                int randomInt = RandomUtil.GetInt(0, wieghtSum);

                // figure out position on things
                int dieReadTotals = mLowQualityIndex;
                wieghtSum = 0;
                for (index = mLowQualityIndex; index <= mHighQualityIndex; index++)
                {
                    wieghtSum += kAppleQuality[index];
                    if (randomInt <= wieghtSum)
                    {
                        break;
                    }
                    else
                    {
                        dieReadTotals++;
                    }
                }

                // handle modifiers for skill level
                int casterSkillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                // The skill level is clamped to 0 through 10 before indexing, so higher levels use
                // the last modifier.
                casterSkillLevel = MathUtils.Clamp(casterSkillLevel, 0, kMaxCasterSkillLevel);
                if ((casterSkillLevel >= 0) && (casterSkillLevel <= kMaxCasterSkillLevel))
                {
                    dieReadTotals += kAppleModifiers[casterSkillLevel];
                }

                // fall through
                dieReadTotals = MathUtils.Clamp(dieReadTotals, 1, (int)(Sims3.Gameplay.Objects.Quality.Perfect));
                if ((dieReadTotals < 1) || (dieReadTotals > (int)(Sims3.Gameplay.Objects.Quality.Perfect)))
                {
                    dieReadTotals = (int)(Sims3.Gameplay.Objects.Quality.Neutral);
                }

                // The resulting number is cast directly to Quality.
                return (Sims3.Gameplay.Objects.Quality)dieReadTotals;
            }

            /// <summary>
            /// Creates the animation prop out of world and sets its material to poisoned or plain;
            /// on an invalid GUID no material is set, and Run skips the animation.
            /// </summary>
            private void ConjureAppleProp(bool isPoisoned)
            {
                mApplePropGUID = GlobalFunctions.CreateProp(mPoisonAppleMedatorName, ProductVersion.EP7, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                if (mApplePropGUID != ObjectGuid.InvalidObjectGuid)
                {
                    if (isPoisoned)
                    {
                        World.ObjectSetMaterial(mApplePropGUID, "poisoned", 0f, true);
                    }
                    else
                    {
                        World.ObjectSetMaterial(mApplePropGUID, "apple", 0f, true);
                    }
                }
            }

            /// <summary>
            /// A non-poisoned apple becomes an Ingredient of the drawn quality when "Apple"
            /// ingredient data exists; otherwise a poisoned-apple object is created, and the
            /// quality is not applied.
            /// </summary>
            private IGameObject CreateAppleForInventory(bool isPoisoned, Sims3.Gameplay.Objects.Quality q)
            {
                if (!isPoisoned && IngredientData.NameToDataMap.ContainsKey(mAppleMedatorName))
                {
                    IngredientData apples = IngredientData.NameToDataMap[mAppleMedatorName];
                    Ingredient apple = Ingredient.Create(apples, q, false, PlayerDisclosure.Exposed);
                    return apple;
                }
                else
                {
                    return GlobalFunctions.CreateObjectOutOfWorld(mPoisonAppleMedatorName, ProductVersion.EP7, null, null);
                }
            }

            /// <summary>
            /// Adds to the actor's own inventory, not the family inventory; a refused apple is
            /// removed from the world and destroyed, and false is returned.
            /// </summary>
            private bool AddAppleToInventory(IGameObject collectedObj)
            {
                if (collectedObj != null)
                {
                    bool success = Actor.Inventory.TryToAdd(collectedObj);
                    if (!success)
                    {
                        collectedObj.RemoveFromWorld();
                        collectedObj.Destroy();
                    }
                    return success;
                }
                return false;
            }

            /// <summary>
            /// Decides poison from failure state and the Evil trait. A critical failure poisons
            /// non-Evil witches but not Evil ones. An ordinary failure never poisons. A success
            /// poisons only for Evil witches.
            /// </summary>
            private bool IsAPoisonedApple(bool failedConjure, bool criticalFail)
            {
                if (criticalFail)
                {
                    if (!Actor.TraitManager.HasElement(TraitNames.Evil))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!failedConjure)
                    {
                        if (Actor.TraitManager.HasElement(TraitNames.Evil))
                        {
                            return true;
                        }
                        return false;
                    }
                }
                return false;
            }
            #endregion

            #region Conjure Vars
            /// <summary>
            /// Set in Run before GetQualityFromWeights and IsAPoisonedApple read them;
            /// mCriticalFailure stays false unless a failure roll happened.
            /// </summary>
            bool mConjureFailure;
            bool mCriticalFailure;
            int mLowQualityIndex;
            int mHighQualityIndex;
            #endregion

            #region ConjureAppleCreation
            /// <summary>
            /// Invalid GUID means no prop exists; Cleanup destroys any valid prop and resets this.
            /// </summary>
            private ObjectGuid mApplePropGUID = ObjectGuid.InvalidObjectGuid;

            string mAppleMedatorName = "Apple";
            string mPoisonAppleMedatorName = "applePoisoned";

            /// <summary>
            /// Ensures the Spellcasting skill exists, clamps its level, and rolls failure and, on
            /// failure, critical failure from the per-level arrays. It then picks the quality
            /// range, draws the quality, builds the prop and plays the conjure animation with skill
            /// gain active. The apple is added only if not cancelled, and success stays false when
            /// the state machine or prop is missing.
            /// </summary>
            protected override bool Run()
            {
                bool success = false;

                // handle caster level
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                float chanceToFail = 0f;
                int casterSkillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                casterSkillLevel = MathUtils.Clamp(casterSkillLevel, 0, kMaxCasterSkillLevel);
                if ((casterSkillLevel >= 0) && (casterSkillLevel <= kMaxCasterSkillLevel))
                {
                    chanceToFail = kChanceToFailConjuring[casterSkillLevel];
                    mConjureFailure = RandomUtil.RandomChance01(chanceToFail);

                    if (mConjureFailure)
                    {
                        float critChanceToFail = kChanceToCriticalFailConjuring[casterSkillLevel];
                        mCriticalFailure = RandomUtil.RandomChance01(critChanceToFail);
                        mLowQualityIndex = kQualityFailRange[0];
                        mHighQualityIndex = kQualityFailRange[1];
                    }
                    else
                    {
                        mLowQualityIndex = kQualitySuccessRange[0];
                        mHighQualityIndex = kQualitySuccessRange[1];

                    }

                    Objects.Quality applesQuality = GetQualityFromWeights();

                    ConjureAppleProp(IsAPoisonedApple(mConjureFailure, mCriticalFailure));

                    // Acquired before StandardEntry; if acquisition or the prop failed, Run
                    // returns false without entering.
                    mCurrentStateMachine = StateMachineClient.Acquire(Actor, "conjureapple", AnimationPriority.kAPDefault);
                    if ((mCurrentStateMachine != null) && (mApplePropGUID != ObjectGuid.InvalidObjectGuid))
                    {
                        StandardEntry();
                        BeginCommodityUpdates();

                        // Skill gain runs only between Start and Stop around the animation.
                        Actor.SkillManager.StartSkillGain(SkillNames.Spellcasting, kCasterSkillIncrease);

                        mCurrentStateMachine.SetActor("x", Actor);
                        mCurrentStateMachine.SetPropActor("apple", mApplePropGUID);
                        mCurrentStateMachine.EnterState("x", "Enter");
                        mCurrentStateMachine.RequestState("x", "Exit");

                        Actor.SkillManager.StopSkillGain(SkillNames.Spellcasting);

                        EndCommodityUpdates(true);
                        StandardExit();

                        if (!Cancelled)
                        {
                            // The poison decision is made again with the same inputs, so the
                            // inventory apple matches the prop's material.
                            AddAppleToInventory(CreateAppleForInventory(IsAPoisonedApple(mConjureFailure, mCriticalFailure), applesQuality));
                            success = true;
                        }


                    }
                }
                return success;
            }

            /// <summary>
            /// The prop only serves the animation, so it is destroyed on every exit path.
            /// </summary>
            public override void Cleanup()
            {
                if (mApplePropGUID != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mApplePropGUID);
                    mApplePropGUID = ObjectGuid.InvalidObjectGuid;
                }

                base.Cleanup();
            }
            #endregion
        }
        #endregion

        #region Critique Art Interaction

        public sealed class CritiqueArt : Interaction<Sim, IGameObject>
        {
            /// <summary>
            /// Percent scale, 0 to 100, because RandomChance is used rather than RandomChance01.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Percent of the time an avant garde critique turns out negative.")]
            static float kPercentNegativeReactionAvantGardeCritique = 30f;

            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Percent of the time an avant garde sim gets feeling important buff while doing a critique.")]
            static float kPercentOfTimeToGetFeelingImportantDuringAvantGardeCritique = 30f;

            private const string sLocalizationKey = "Gameplay/ActorSystems/TraitFunctions/CritiqueArt";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ActorSystems/TraitFunctions/CritiqueArt:" + name, parameters);
            }

            /// <summary>
            /// Routes to between 0 and 1.5 meters of the target, may grant FeelingImportant, then
            /// plays Hate or Like on separate percent rolls and sends the critique event; success
            /// is always true once routing worked.
            /// </summary>
            protected override bool Run()
            {
                if (!ViewObjects.RouteToObject(Actor, Target, 0f, 1.5f))
                {
                    return false;
                }

                StandardEntry();

                BeginCommodityUpdates();

                if (RandomUtil.RandomChance(kPercentOfTimeToGetFeelingImportantDuringAvantGardeCritique))
                {
                    Actor.BuffManager.AddElement(BuffNames.FeelingImportant, Origin.FromBeingTraitAvantGarde);
                }

                bool success = true;

                EnterStateMachine("Trait_AvantGarde", "Enter", "x");

                if (RandomUtil.RandomChance(kPercentNegativeReactionAvantGardeCritique))
                {
                    AnimateSim("Hate");
                }
                else
                {
                    AnimateSim("Like");
                }

                AnimateSim("Exit");

                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kCritiqueArtwork, Actor);

                EndCommodityUpdates(success);

                StandardExit();
                return success;
            }

            #region Definition
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed private class Definition : InteractionDefinition<Sim, IGameObject, CritiqueArt>
            {
                /// <summary>
                /// Requires AvantGarde. Targets without IViewable pass, and viewable ones must
                /// report themselves viewable by the actor.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.HasTrait(TraitNames.AvantGarde))
                    {
                        return false;
                    }

                    IViewable viewableObject = target as IViewable;
                    return ((viewableObject == null) || (viewableObject.IsViewable(a)));
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return LocalizeString("InteractionName");
                }
            }
            #endregion
        }

        #endregion

        #region FearOfHuman Chip Faint/PassOut
        public class FearOfHumansFaint : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Faint length in game minutes when no fire burns on the lot.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  Sim minutes.  Description:  Number of minutes that a Servobot Sim faints when seeing a human.")]
            private static float kPassOutMinutes = 30;

            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_faint");

            private SocialJigOnePerson mJig;

            public static float PassOutMinutes
            {
                get
                {
                    return kPassOutMinutes;
                }
            }

            /// <summary>
            /// Instance test: only the FearOfHumansChip trait qualifies.
            /// </summary>
            public override bool Test()
            {
                return Actor.HasTrait(TraitNames.FearOfHumansChip);
            }

            /// <summary>
            /// Follows CowardTraitFaint's jig placement, routing and loop exactly. The robot occult
            /// is also shut down after the pass-out animation and switched back on once the loop
            /// ends.
            /// </summary>
            protected override bool Run()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SleepingJig") as SocialJigOnePerson;
                if (mJig == null)
                {
                    return false;
                }
                if (Actor.SimDescription.TeenOrAbove)
                {
                    mJig.EnableFootprint("adultShape");
                    mJig.DisableFootprint("childShape");
                }
                else
                {
                    mJig.DisableFootprint("adultShape");
                    mJig.EnableFootprint("childShape");
                }
                mJig.RegisterParticipants(Actor, null);
                mJig.AddToWorld();
                mJig.SetOpacity(0f, 0f);
                Vector3 position = Actor.Position - (Actor.ForwardVector * 0.3f);
                Vector3 forwardVector = Actor.ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                {
                    mJig.SetPosition(position);
                    mJig.SetForward(forwardVector);
                }
                else
                {
                    return false;
                }
                Route route = Actor.CreateRoute();
                route.DoRouteFail = false;
                route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                route.AddObjectToIgnoreForRoute(Actor.ObjectId);
                route.PlanToSlot(mJig, mJig.GetRoutingSlots());
                if (!Actor.DoRoute(route))
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                Actor.SetIsSleeping(true);
                EnterStateMachine("TraitCoward", "Enter", "x");
                AnimateSim("PassOut");

                // Servobot specific faint motive changes
                OccultRobot servoBot = Actor.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Robot) as OccultRobot;
                servoBot.SetShutDown(true);

                AnimateSim("SleepLoop");
                bool flag = false;
                if (Actor.LotCurrent.FireManager.NoFire)
                {
                    flag = DoTimedLoop(kPassOutMinutes, ((ExitReason.MoodFailure | ExitReason.MaxSimsReached | ExitReason.CancelledByScript)));
                }
                else
                {
                    flag = DoLoop((ExitReason.Finished | ExitReason.Canceled | ExitReason.Threshold | ExitReason.NoProgress | ExitReason.MoodFailure | ExitReason.MaxSimsReached | ExitReason.CancelledByScript), new InsideLoopFunction(FaintLoop));
                }

                servoBot.SetShutDown(false);

                AnimateSim("Exit");
                EndCommodityUpdates(flag);
                mJig.Destroy();
                Actor.SetIsSleeping(false);
                StandardExit();
                return flag;
            }

            /// <summary>
            /// Called on each loop tick during a fire; it ends the faint once the lot has no fire.
            /// </summary>
            public void FaintLoop(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.LotCurrent.FireManager.NoFire)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Clears the sleeping flag and destroys the jig on every exit path.
            /// </summary>
            public override void Cleanup()
            {
                Actor.SetIsSleeping(false);
                base.Cleanup();
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }


            #region InteractionDefinition
            /// <summary>
            /// Usable during fires; requires the chip trait and no faint of this type already
            /// queued.
            /// </summary>
            sealed private class Definition : InteractionDefinition<Sim, Sim, FearOfHumansFaint>, IUsableDuringFire
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (a.HasTrait(TraitNames.FearOfHumansChip) && !a.InteractionQueue.HasInteractionOfType(Singleton));
                }
            }
            #endregion // InteractionDefinition

        }
        #endregion // FearOfHuman Chip Faint/PassOut
    }
}
