/*
 * Decides how pets react to startling events and queues the matching startle interaction.
 * LoadAndParsePetStartleBehaviorData fills the shared static table from the "PetStartleBehavior"
 * XML data, one entry per StartleType, and every other entry point returns without effect until it
 * has run. CheckForStartle scans the animals on the startling object's lot, filters them by
 * species, room, posture, a random chance and distance, and then calls StartlePet for each
 * survivor. StartlePet applies the cooldown and picks a reaction from trait-weighted odds in
 * DetermineReactionType. It then adds buffs, may have a ridden horse throw its rider, and queues
 * Sim.PetStartle at the front of the pet's queue.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.CAS;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Decorations;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Settings for one StartleType. The reach is kept as a squared distance so it can be compared
    /// with GetDistanceToObjectSquared without a square root.
    /// </summary>
    public class PetStartleBehaviorData
    {
        public readonly CASAGSAvailabilityFlags SpeciesToStartle;
        public readonly float DistanceSquared;
        public readonly float ChanceToStartle;
        public readonly Origin BuffOrigin;
        public PetStartleBehaviorData(CASAGSAvailabilityFlags speciesToStartle, float distanceSquared, float chanceToStartle, Origin buffOrigin)
        {
            this.SpeciesToStartle = speciesToStartle;
            this.DistanceSquared = distanceSquared;
            this.ChanceToStartle = chanceToStartle;
            this.BuffOrigin = buffOrigin;
        }
    }
    /// <summary>
    /// The tunable weight arrays are added to a base of {1, 1, 1} in DetermineReactionType. Index i
    /// of each weight array lines up with index i of kHorseReactionTypes or kCatDogReactionTypes.
    /// </summary>
    public static class PetStartleBehavior
    {
        #region Callback tuning
        [Tunable]
        [TunableComment("Weighting for this trait for [Calm, Spooked, Panic] reactions.")]
        private static float[] kHorseBraveTraitWeights = new float[] {  1f, 0f, -0.5f };

        [Tunable]
        [TunableComment("Weighting for this trait for [Calm, Spooked, Panic] reactions.")]
        private static float[] kHorseNervousTraitWeights = new float[] {  -0.5f, 0f, 1f };

        [Tunable]
        [TunableComment("Weighting for this trait for [Aggressive, Coward, Curious] reactions.")]
        private static float[] kCatDogAggressiveTraitWeights = new float[] {  1f, 0f, 0f };

        [Tunable]
        [TunableComment("Weighting for this trait for [Aggressive, Coward, Curious] reactions.")]
        private static float[] kCatDogAdventurousTraitWeights = new float[] {  0f, 0f, 1f };

        [Tunable]
        [TunableComment("Weighting for this trait for [Aggressive, Coward, Curious] reactions.")]
        private static float[] kCatDogShyTraitWeights = new float[] {  0f, 1f, -0.5f };
        [Tunable]
        [TunableComment("Weighting for this trait for [Aggressive, Coward, Curious] reactions.")]
        private static float[] kCatDogSkittishTraitWeights = new float[] {  -0.5f, 1f, 0f };

        /// <summary>
        /// The order must match the horse weight arrays, because the weighted index is used
        /// directly to pick from this array.
        /// </summary>
        private static PetStartleReactionType[] kHorseReactionTypes = { PetStartleReactionType.Calm, PetStartleReactionType.Spooked, PetStartleReactionType.Panic };
        /// <summary>
        /// The order must match the cat/dog weight arrays: Aggressive, Coward, Curious.
        /// </summary>
        private static PetStartleReactionType[] kCatDogReactionTypes = { PetStartleReactionType.Aggressive, PetStartleReactionType.Coward, PetStartleReactionType.Curious };

        [Tunable]
        [TunableComment("Cooldown time in sim minutes between startles.")]
        private static float kStartleCooldownTimeNormal = 30.0f;

        [Tunable]
        [TunableComment("Cooldown time in sim minutes between startles with this trait.")]
        private static float kStartleCooldownTimeAdventurousTrait = 60.0f;

        [Tunable]
        [TunableComment("Cooldown time in sim minutes between startles with this trait.")]
        private static float kStartleCooldownTimeSkittishTrait = 15.0f;

        [Tunable]
        [TunableComment("Cooldown time in sim minutes between startles with this trait.")]
        private static float kStartleCooldownTimeBraveTrait = 60.0f;

        [Tunable]
        [TunableComment("Cooldown time in sim minutes between startles with this trait.")]
        private static float kStartleCooldownTimeNervousTrait = 15.0f;

        [Tunable]
        [TunableComment("Range: Float [-100,100] Description: LTR Threshold below which a Skittish Trait pet has a chance to run the coward/panicked startled behavior at the beginning of a social.")]
        public static float kSkittishPetSocialStartleLTRThreshold = -20f;

        [Tunable]
        [TunableComment("Range: Float 0-100. Description: Chance for a Skittish Trait pet to run the coward/panicked startled behavior at the beginning of a social, if below the LTR Threshold set with kSkittishPetSocialStartleLTRThreshold.")]
        public static float kSkittishPetSocialStartleRandomChance = 30f;

        [Tunable]
        [TunableComment("Range: Float 0-100. Description: Amount of LTR liking lost between a Skittish Trait pet and a human that has startled them via a failed social.")]
        public static float kSkittishPetSocialStartleLTRLoss = -2f;

        #endregion

        /// <summary>
        /// Keyed by StartleType and null until the loader runs, which the startle methods check
        /// before any lookup. The loader rebuilds it from scratch on each call.
        /// </summary>
        public static PairedListDictionary<StartleType, PetStartleBehaviorData> sPetStartleBehaviorData;

        public static void LoadAndParsePetStartleBehaviorData()
        {
            // The table is replaced before the data is read, so if the data or the table is
            // missing it stays empty. Every later lookup then fails and startles do nothing.
            sPetStartleBehaviorData = new PairedListDictionary<StartleType, PetStartleBehaviorData>();

            XmlDbData petStartleBehaviorData = XmlDbData.ReadData("PetStartleBehavior");

            if (petStartleBehaviorData == null)
            {
                return;
            }

            XmlDbTable table = null;

            petStartleBehaviorData.Tables.TryGetValue("StartleTypes", out table);

            if (table == null)
            {
                return;
            }

            foreach (XmlDbRow row in table.Rows)
            {
                StartleType startleType;
                Origin buffOrigin;

                // Rows whose StartleType or Origin does not parse are skipped, without stopping
                // the loop.
                if (ParserFunctions.TryParseEnum<StartleType>(row["StartleType"], out startleType, StartleType.Invalid, true) &&
                    ParserFunctions.TryParseEnum<Origin>(row["Origin"], out buffOrigin, Origin.None, true))
                {
                    CASAGSAvailabilityFlags speciesToStartle = ParserFunctions.ParseAllowableAgeSpecies(row, "SpeciesToStartle");
                    float distance = row.GetFloat("Distance", 1.0f);
                    // Example: a Distance of 3 is stored as 9. A Distance of 0 gives 0, which
                    // CheckForStartle treats as having no range limit.
                    float distanceSquared = distance * distance;
                    // Default chance when the row has no ChanceToStartle value.
                    float chanceToStartle = row.GetFloat("ChanceToStartle", 50.0f);

                    PetStartleBehaviorData psbd = new PetStartleBehaviorData(speciesToStartle, distanceSquared, chanceToStartle, buffOrigin);
                    sPetStartleBehaviorData.Add(new KeyValuePair<StartleType, PetStartleBehaviorData>(startleType, psbd));
                }
            }
        }

        /// <summary>
        /// Runs the same per-animal filters against one StartleType entry. Types not in the table,
        /// and objects that are not on a lot, startle nothing.
        /// </summary>
        public static void CheckForStartle(GameObject objThatIsStartling, StartleType startleType)
        {
            if (sPetStartleBehaviorData == null)
            {
                return;
            }

            PetStartleBehaviorData psbd;

            if (!sPetStartleBehaviorData.TryGetValue(startleType, out psbd))
            {
                return;
            }

            Lot lot = objThatIsStartling.LotCurrent;

            if (lot == null)
            {
                return;
            }

            // Only used when the startler is not a Lot: pets must then share its room.
            int roomId = objThatIsStartling.RoomId;

            List<Sim> animalsToStartle = new List<Sim>();

            Sim objThatIsStartlingAsSim = objThatIsStartling as Sim;
            Sim simToNotStartleDuringInteractionPushing = null;

            // When the startler is a Sim, the target of its current head interaction is left out.
            // A Sim acting on a pet therefore does not startle that same pet.
            if (objThatIsStartlingAsSim != null)
            {
                InteractionInstance ii = objThatIsStartlingAsSim.InteractionQueue.GetHeadInteraction();

                if (ii != null)
                {
                    simToNotStartleDuringInteractionPushing = ii.Target as Sim;
                }
            }

            // Only a Lot startler skips the same-room test below; any other GameObject or Sim
            // requires a matching RoomId.
            bool objThatIsStartlingIsObject = objThatIsStartling is Lot;

            foreach (Sim animal in lot.GetAnimalsOfType(psbd.SpeciesToStartle))
            {
                if (animal == objThatIsStartling) continue;

                if (!objThatIsStartlingIsObject && animal.RoomId != roomId) continue;

                if (animal == simToNotStartleDuringInteractionPushing) continue;

                // Pets sitting in a boat are never startled by this scan.
                if (animal.Posture is SittingInBoat)
                {
                    continue;
                }

                // Skittish pets get TraitTuning.SkittishPetObjectStartleModifier added to the
                // row's chance before the roll.
                float rndTraitStartleBonus = (animal.HasTrait(TraitNames.SkittishPet)) ? TraitTuning.SkittishPetObjectStartleModifier : 0f;

                if(!RandomUtil.RandomChance(psbd.ChanceToStartle + rndTraitStartleBonus))
                {
                    continue;
                }

                // The random roll happens before the distance test, so an out-of-range pet still
                // uses up a random draw.
                float distSquared = psbd.DistanceSquared;
                if (distSquared > 0f)
                {
                    float distToObject = animal.GetDistanceToObjectSquared(objThatIsStartling);

                    if (distToObject > distSquared)
                    {
                        continue;
                    }
                }

                animalsToStartle.Add(animal);
            }

            // Pets are startled only after the whole scan, so every pet's eligibility is judged
            // before any startle interaction is queued. Each one uses the row's buff origin, keeps
            // the normal cooldown and lets DetermineReactionType choose the reaction.
            foreach (Sim animalToStartle in animalsToStartle)
            {
                StartlePet(animalToStartle, startleType, psbd.BuffOrigin, objThatIsStartling, false, PetStartleReactionType.Invalid);
            }
        }

        /// <summary>
        /// Looks up the buff origin for startleType in the table. It does nothing when the table is
        /// not loaded or has no entry for that type, and otherwise queues at High priority.
        /// </summary>
        public static void StartlePet(Sim s, StartleType startleType, GameObject objThatIsStartling, bool ignoreCooldown, PetStartleReactionType forcedSpecificReactionType)
        {
            if (sPetStartleBehaviorData == null)
            {
                return;
            }

            PetStartleBehaviorData psbd;

            if (!sPetStartleBehaviorData.TryGetValue(startleType, out psbd))
            {
                return;
            }

            StartlePet(s, startleType, psbd.BuffOrigin, objThatIsStartling, ignoreCooldown, forcedSpecificReactionType, new InteractionPriority(InteractionPriorityLevel.High));
        }

        /// <summary>
        /// Uses the caller's origin directly with no table lookup, so it works even before the data
        /// has been loaded.
        /// </summary>
        public static void StartlePet(Sim s, StartleType startleType, Origin origin, GameObject objThatIsStartling, bool ignoreCooldown, PetStartleReactionType forcedSpecificReactionType)
        {
            StartlePet(s, startleType, origin, objThatIsStartling, ignoreCooldown, forcedSpecificReactionType, new InteractionPriority(InteractionPriorityLevel.High));
        }
        
        /// <summary>
        /// The main routine. The cooldown is stamped only when an interaction is actually queued,
        /// so a rejected startle does not reset the pet's timer.
        /// </summary>
        public static void StartlePet(Sim s, StartleType startleType, Origin origin, GameObject objThatIsStartling, bool ignoreCooldown, PetStartleReactionType forcedSpecificReactionType, InteractionPriority interactionPriority)
        {
            InteractionQueue q = s.InteractionQueue;
            DateAndTime lastStartleTime = s.SimDescription.PetManager.LastStartleTime;

            float startleCooldownTime = GetStartleCooldownTime(s);

            bool forceQuadrupedAnimation = false;

            InteractionInstance currentII = q.GetHeadInteraction();

            // A sleeping or napping pet is only woken: its sleep interactions are cancelled and
            // the method returns without a reaction or a cooldown stamp.
            if (currentII is SleepAndNapOnObject)
            {
                q.CancelAllInteractionsByType(SleepAndNapOnObject.Singleton);
                return;
            }
            // Electrocution and GrimReaperAppear always bypass the cooldown, even when the caller
            // passed false.
            if (startleType == StartleType.Electrocution || startleType == StartleType.GrimReaperAppear)
            {
                ignoreCooldown = true;
            }

            // Zero ticks means the pet has never been startled. Example: with the normal 30-minute
            // cooldown, a pet startled 20 minutes ago is skipped unless the cooldown is ignored.
            if ((lastStartleTime.Ticks == 0) || ignoreCooldown || (SimClock.ElapsedTime(TimeUnit.Minutes, lastStartleTime) > startleCooldownTime))
            {
                // A pet that already has a PetStartle queued is not given a second one.
                if (!q.HasInteractionOfType(Sim.PetStartle.Singleton))
                {
                    PetStartleReactionType reactionType = ((forcedSpecificReactionType != PetStartleReactionType.Invalid) ? forcedSpecificReactionType : DetermineReactionType(s, startleType));

                    // Buffs are applied from the reaction chosen here, before the Panic downgrade
                    // below. A pet downgraded to Spooked therefore still has the Panicked buff.
                    CheckForBuffs(s, reactionType, origin);

                    if (reactionType == PetStartleReactionType.Panic)
                    {
                        // Without two-story animations, Panic is played as Spooked and forced to
                        // the quadruped animation.
                        if (!Sim.AllowedToDoTwoStoryAnimations(s))
                        {
                            forceQuadrupedAnimation = true;

                            reactionType = PetStartleReactionType.Spooked;
                        }
                        else
                        {
                            BeingRiddenPosture beingRiddenPosture = s.BeingRiddenPosture;

                            if (beingRiddenPosture != null)
                            {
                                Sim rider = beingRiddenPosture.Rider;

                                if (rider != null)
                                {
                                    SkillManager riderSkillManager = rider.SkillManager;

                                    if (riderSkillManager != null && riderSkillManager.HasElement(SkillNames.Riding))
                                    {
                                        int riderRidingLevel = riderSkillManager.GetSkillLevel(SkillNames.Riding);

                                        // A higher Riding level makes the throw less likely: the
                                        // rider is thrown only when the random roll reaches the
                                        // rider's level.
                                        if (RandomUtil.GetInt(10) >= riderRidingLevel)
                                        {
                                            Sim.ThrowRider.Definition throwRiderDefinition = new Sim.ThrowRider.Definition(true);
                                            // ThrowRider is run by the rider against the horse at
                                            // Fire priority. Once it is queued the cooldown is
                                            // stamped and no startle interaction follows.
                                            InteractionInstance ii = throwRiderDefinition.CreateInstance(rider, s, new InteractionPriority(InteractionPriorityLevel.Fire), true, false);

                                            if (s.InteractionQueue.AddNext(ii))
                                            {
                                                s.SimDescription.PetManager.LastStartleTime = SimClock.CurrentTime();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Coward and Panic always use the quadruped animation, and deer use it for
                    // every reaction.
                    switch (reactionType)
                    {
                        case PetStartleReactionType.Coward:
                        case PetStartleReactionType.Panic:
                            forceQuadrupedAnimation = true;
                            break;
                        default:
                            if (s.IsDeer)
                            {
                                forceQuadrupedAnimation = true;
                            }
                            break;
                    }

                    bool bSkipToSpecificResponse = reactionType == PetStartleReactionType.Calm;

                    // A Calm reaction is queued only when the pet has nothing else queued or the
                    // reaction was forced by the caller. Every other reaction is always queued.
                    if ((!bSkipToSpecificResponse) || (bSkipToSpecificResponse && (q.IsInteractionQueueEmpty() || (forcedSpecificReactionType != PetStartleReactionType.Invalid))))
                    {
                        // The last argument marks startles of type RandomObject.
                        Sim.PetStartle.Definition petStartle = new Sim.PetStartle.Definition(reactionType, forceQuadrupedAnimation, startleType == StartleType.RandomObject);

                        // The startling object becomes the interaction's target and the pet is the
                        // actor.
                        InteractionInstance result = petStartle.CreateInstance(objThatIsStartling, s, interactionPriority, true, false);

                        if (s.InteractionQueue.AddNext(result))
                        {
                            s.SimDescription.PetManager.LastStartleTime = SimClock.CurrentTime();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deer always panic, horses always panic at fire or meteors, and cats and dogs always
        /// cower at electrocution or the Grim Reaper. In every other case the trait weights decide.
        /// </summary>
        public static PetStartleReactionType DetermineReactionType(Sim startledPet, StartleType startleType)
        {
            if (startledPet.IsDeer)
            {
                return PetStartleReactionType.Panic;
            }

            PetStartleReactionType resultType = PetStartleReactionType.Invalid;

            TraitManager tm = startledPet.TraitManager;

            // A fresh base array on each call, so trait additions never build up across calls.
            float[] finalWeights = new float[] { 1f, 1f, 1f }; 
            
            if (startledPet.IsHorse)
            {
                if (startleType == StartleType.Fire || startleType == StartleType.Meteor)
                {
                    resultType = PetStartleReactionType.Panic;
                    return resultType;
                }

                if (tm.HasElement(TraitNames.BravePet))
                {
                    for (int i = 0; i < kHorseBraveTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kHorseBraveTraitWeights[i];
                    }
                }

                if (tm.HasElement(TraitNames.NervousPet))
                {
                    for (int i = 0; i < kHorseNervousTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kHorseNervousTraitWeights[i];
                    }
                }

                // GetWeightedIndex returns a position in finalWeights, which maps through
                // kHorseReactionTypes in the same order.
                resultType = kHorseReactionTypes[RandomUtil.GetWeightedIndex(finalWeights)];
            }
            else
            {
                if (startleType == StartleType.Electrocution || startleType == StartleType.GrimReaperAppear)
                {
                    resultType = PetStartleReactionType.Coward;
                    return resultType;
                }

                if (tm.HasElement(TraitNames.AggressivePet))
                {
                    for (int i = 0; i < kCatDogAggressiveTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kCatDogAggressiveTraitWeights[i];
                    }
                }

                if (tm.HasElement(TraitNames.AdventurousPet))
                {
                    for (int i = 0; i < kCatDogAdventurousTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kCatDogAdventurousTraitWeights[i];
                    }
                }

                if (tm.HasElement(TraitNames.ShyPet))
                {
                    for (int i = 0; i < kCatDogShyTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kCatDogShyTraitWeights[i];
                    }
                }
                if (tm.HasElement(TraitNames.SkittishPet))
                {
                    for (int i = 0; i < kCatDogSkittishTraitWeights.Length; ++i)
                    {
                        finalWeights[i] += kCatDogSkittishTraitWeights[i];
                    }
                }

                resultType = kCatDogReactionTypes[RandomUtil.GetWeightedIndex(finalWeights)];
            }

            return resultType;
        }

        /// <summary>
        /// Spooked and Panic each add their matching buff. A Skittish cat reacting as Coward also
        /// gets Spooked, which dogs and horses do not.
        /// </summary>
        private static void CheckForBuffs(Sim startledPet, PetStartleReactionType reactionType, Origin buffOrigin)
        {
            if (reactionType == PetStartleReactionType.Spooked)
            {
                startledPet.BuffManager.AddElement(BuffNames.Spooked, buffOrigin);
            }
            else if (reactionType == PetStartleReactionType.Panic)
            {
                startledPet.BuffManager.AddElement(BuffNames.Panicked, buffOrigin);
            }

            if (startledPet.IsCat)
            {
                if (startledPet.TraitManager.HasElement(TraitNames.SkittishPet))
                {
                    if (reactionType == PetStartleReactionType.Coward)
                    {
                        startledPet.BuffManager.AddElement(BuffNames.Spooked, buffOrigin);
                    }
                }
            }
        }

        /// <summary>
        /// The first matching trait wins in the order Adventurous, Skittish, Brave, Nervous. A pet
        /// that is both Adventurous and Skittish therefore gets 60 minutes rather than 15.
        /// </summary>
        public static float GetStartleCooldownTime(Sim startledPet)
        {
            TraitManager tm = startledPet.TraitManager;

            if (tm.HasElement(TraitNames.AdventurousPet)) return PetStartleBehavior.kStartleCooldownTimeAdventurousTrait;
            if (tm.HasElement(TraitNames.SkittishPet)) return PetStartleBehavior.kStartleCooldownTimeSkittishTrait;

            if (tm.HasElement(TraitNames.BravePet)) return PetStartleBehavior.kStartleCooldownTimeBraveTrait;
            if (tm.HasElement(TraitNames.NervousPet)) return PetStartleBehavior.kStartleCooldownTimeNervousTrait;

            return PetStartleBehavior.kStartleCooldownTimeNormal;
        }
    }
}
