/*
 * Implements a garden plant that grows harvestables in its containment slots, lets sims pick them,
 * and lets pets eat the produce or the plant itself. Each growth evaluation updates a running
 * performance average. When the plant is in the Harvest state, CreateHarvestables fills empty
 * slots with copies of the seed, sets their quality from the plant's current growth performance,
 * and arms a timeout alarm that later calls DeleteHarvestables. Picking runs from Harvest.Run
 * through the interaction's DoHarvest into HarvestPlant.DoHarvest and HarvestHarvestable for each
 * slot. PostHarvest then returns the plant to a growing state, or marks it barren and dead once
 * its lifetime yield is used up. The running average, first-performance flag, lifetime count and
 * barren flag are saved to and restored from custom content under fixed keys.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using System;
using System.Collections.Generic;
using System.Text;
using ThoughtBalloonManager = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager;

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>
    /// Adds a lifetime yield limit, a barren flag and a harvest-state timeout alarm to the base
    /// Plant, along with the harvest, pet-eating and debug interactions registered in OnStartup.
    /// </summary>
    public class HarvestPlant : Plant, ISuctionable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, CustomContent.IExportableContent
    {
        #region Fields
        #region Custom Content Key Ids
        // These Ids are unique to HarvestPlant and are used to store and retrieve its custom content data.
        private const uint kPerfomanceRunningAverageKey = 0x060d03e0;
        /// <summary>
        /// ImportContent reads each of these keys with its own default, so content that lacks one
        /// of them still loads with a fixed starting value.
        /// </summary>
        private const uint kFirstPerformanceKey = 0x060d03e1;
        private const uint kLifetimeYieldKey = 0x060d03e2;
        private const uint kBarrenKey = 0x060d03e3;
        #endregion
        #endregion
        #region Interaction Definitions

        /// <summary>
        /// Harvest plant.
        /// </summary>
        public sealed class Harvest : ChainableGardeningInteraction<HarvestPlant>, BurglarSituation.IStealInteraction
        {
            #region Fields
            /// <summary>
            /// Singleton definition.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The burglar situation that this interaction is linked to.
            /// </summary>
            private BurglarSituation mBurglarSituation;

            /// <summary>
            /// Soil object returned by GetStateMachine in DoHarvest; it is kept in a field so
            /// Cleanup can destroy it however the interaction ends.
            /// </summary>
            private Soil mDummyIk;
            #endregion
            #region Methods
            /// <summary>
            /// Configure the interaction.
            /// </summary>
            public override void ConfigureInteraction()
            {
                // Add the timed stage.
                float duration = this.Target.GetHarvestDuration(Actor);
                // The stage lasts the plant's harvest duration for this actor; the wait loop in
                // DoHarvest ends the interaction once this stage reports that it is complete.
                TimedStage stage = new TimedStage(this.GetInteractionName(), duration, false, true, true);
                // Replaces the stage list with this single timed stage; Run calls this only after
                // routing and the harvest test have passed.
                this.Stages = new List<Stage>(new Stage[]{stage});
            }
            /// <summary>
            /// Destroys the soil object taken in DoHarvest and clears the field before base cleanup
            /// runs, so a second Cleanup call skips it.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mDummyIk != null)
                {
                    this.mDummyIk.Destroy();
                    this.mDummyIk = null;
                }

                base.Cleanup();
            }
            /// <summary>
            /// Run the interaction.
            /// </summary>
            protected override bool Run()
            {
                // Stays false when routing fails, the plant is in use or nothing is slotted; the
                // same flag is both the return value and the input to the chaining decision below.
                bool gardeningComplete = false;

                // Is this plant free.
                if (this.Target.RouteSimToMeAndCheckInUse(this.Actor) == true && HarvestPlant.HarvestTest(this.Target, this.Actor) == true)
                {
                    // Builds the timed stage only now, after the actor has reached the plant.
                    this.ConfigureInteraction();

                    // Try to configure the plant to reflect time spent harvesting.
                    Plant.TryConfigureTendGardenInteraction(this.Actor.CurrentInteraction);

                    // Harvest the plant.
                    gardeningComplete = this.DoHarvest();
                }

                // Can we chain.
                if (this.IsChainingPermitted(gardeningComplete) == true)
                {
                    // Remember this plant for future chained interactions to ignore.
					IgnorePlants.Add(Target);

                    // Push the next interaction in the chain.
                    if (this.Target.LotCurrent != null && this.Target.LotCurrent.IsWorldLot == true)
                    {
                        // On a world lot the chained test is HarvestTestWorldLot, which also
                        // requires the next plant to be within kMaxChainHarvestDistanceSqr (16,
                        // that is 4 meters squared) of the sim, so a chain only reaches nearby
                        // plants.
                        this.PushNextInteractionInChain(HarvestPlant.Harvest.Singleton, new GardeningInteractionTest(HarvestPlant.HarvestTestWorldLot), this.Target.LotCurrent);
                    }
                    else
                    {
                        // On other lots, any plant with a slotted harvestable qualifies for the
                        // next link of the chain, whatever its distance.
                        this.PushNextInteractionInChain(HarvestPlant.Harvest.Singleton, new GardeningInteractionTest(HarvestPlant.HarvestTest), this.Target.LotCurrent);
                    }
                }

                // True only when the timed stage completed, so a cancelled harvest neither counts
                // as success nor chains.
                return gardeningComplete;
            }

            /// <summary>
            /// Harvest the plant.
            /// </summary>
            private bool DoHarvest()
            {
                // Remove any timeout alarms associated with the plant, as sims are harvesting the plant.
                Target.RemoveHarvestStateTimeoutAlarm();
                // StandardEntry and BeginCommodityUpdates are paired with EndCommodityUpdates and
                // StandardExit near the end of this method; both run whether or not the harvest
                // completes.
                this.StandardEntry();
                this.BeginCommodityUpdates();

				Soil dummyIk;
				// Returns the animation client for the harvest and hands back a soil object
				// through the out parameter; either may be null, and the RequestState calls below
				// check the client first.
				StateMachineClient dummyIkClient = Target.GetStateMachine(Actor, out dummyIk);

				this.mDummyIk = dummyIk;

                // Starts true, so sims outside the active household never get the first-harvest
                // notice. For the active household it becomes true only when some member's
                // gardening skill reports an earlier harvest. For example, if no member has
                // harvested yet, it stays false and DoHarvest shows the notice.
                bool hasHarvested = true;    
                if (Actor.IsInActiveHousehold)
                {
                    hasHarvested = false;

                    foreach(SimDescription subSim in Actor.Household.SimDescriptions)
                    {
                        Skills.Gardening gardeningSkill = subSim.SkillManager.GetSkill<Skills.Gardening>(SkillNames.Gardening);
                        if (gardeningSkill != null)
                        {
                            if (gardeningSkill.HasHarvested() == true)
                            {
                                hasHarvested = true;
                                break;
                            }
                        }
                    }
                }

                if (dummyIkClient != null)
                {
                    // Puts the actor in the looping harvest animation while the timed stage runs.
                    dummyIkClient.RequestState("x", "Loop Harvest");
                }

                // Starts the timed stages; the loop below only polls them.
                Plant.StartStagesForTendableInteraction(this);

                // Polls until any exit reason is set. The only reason this loop sets itself is
                // StageComplete, once the timed stage finishes, so a cancellation ends the loop
                // without it.
                while(this.Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Default) == false)
                {
                    if (this.ActiveStage != null)
                    {
                        if (this.ActiveStage.IsComplete(this) == true)
                        {
                            Actor.AddExitReason(ExitReason.StageComplete);
                        }
                    }
                }

				// Pauses the tend-garden stage whether the harvest finished or was cancelled.
				Plant.PauseTendGardenInteractionStage(Actor.CurrentInteraction);

                // Only harvest the plant if the sim has exited with the specific success event.
                if (Actor.HasExitReason(ExitReason.StageComplete) == true)
				{
					// The plant's DoHarvest moves the slotted harvestables into the actor's
					// inventory, or into the burglar's loot when SetBurglarSituation linked a
					// situation to this interaction.
					Target.DoHarvest(Actor, hasHarvested, this.mBurglarSituation);
				}

                if (dummyIkClient != null)
                {
                    // Plays the exit animation on both the success and the cancel path.
                    dummyIkClient.RequestState("x", "Exit Standing");
                }

                this.EndCommodityUpdates(true);
                this.StandardExit();

                // Records the time spent harvesting on the tend-garden interaction through
                // SetHarvestTimeSpent.
                Plant.UpdateTendGardenTimeSpent(this, new UpdateTendGardenTimeSpentDelegate(SetHarvestTimeSpent));

                // If the interaction completed and gardening has occurred its successful.
                bool success = Actor.HasExitReason(ExitReason.StageComplete);
                // Checks the exit reason again instead of using the plant's DoHarvest result, so a
                // completed stage counts as success even if nothing ended up being picked.
                return success;
            }
            /// <summary>
            /// A concrete impementation of the UpdateTendGardenTimeSpent delegate.
            /// </summary>
            /// <param name="tendGardenInteraction">The interaction instance.</param>
            /// <param name="timeSpent">The time spent in gardening.</param>
            public static void SetHarvestTimeSpent(Plant.ITendGarden tendGardenInteraction, float timeSpent)
            {
                // Matches the UpdateTendGardenTimeSpentDelegate signature and writes only the
                // harvest share of the time spent.
                tendGardenInteraction.HarvestTimeSpent = timeSpent;
            }
            #endregion
            #region IStealInteraction Members

            /// <summary>
            /// Set the burglar situation that this interaction is linked too.
            /// </summary>
            /// <param name="parent">The burglar situation.</param>
            public void SetBurglarSituation(BurglarSituation parent)
            {
                // Once set, DoHarvest passes this situation on, and the harvestables go into its
                // stolen-object list instead of the actor's inventory.
                this.mBurglarSituation = parent;
            }
            #endregion
            #region Definitions

            /// <summary>
            /// Definition for the interaction.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, HarvestPlant, Harvest>
            {
                #region Methods
                /// <summary>
                /// Forbidden fruit trees always fail this test; every other plant passes only when
                /// HarvestTest finds a slotted harvestable.
                /// </summary>
                protected override bool Test(Sim a, HarvestPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Fast-path out if we're a forbidden fruit tree.
                    ForbiddenFruitTree tree = target as ForbiddenFruitTree;
                    if (tree != null)
                        return false;
                    return HarvestPlant.HarvestTest(target, a);
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Lets a pet eat either the ingredient slotted on a harvest-state plant or, for horses and
        /// deer, a low or medium plant itself. When the pet is being ridden, the rider gets a
        /// linked slave interaction and both animate together. FinishEating records what was eaten,
        /// and Cleanup then deletes the harvestables or the whole plant.
        /// </summary>
        private sealed class EatFromHarvestPlantPet : Interaction<Sim, HarvestPlant>, IOverrideGetSlaveInteractionName
        {
            /// <summary>
            /// Animation event that calls FinishEating; Run registers it as a one-shot handler, so
            /// it takes effect at most once per run.
            /// </summary>
            private const uint kFinishEatingEvtId = 201;
            /// <summary>
            /// Ids are read in pairs by pet size index from Run: entries 2*i and 2*i+1 belong to
            /// index i (0 horse, 1 full-size dog, 2 little dog), and both ids of a pair start the
            /// ground effect.
            /// </summary>
            private static readonly uint[] kStartGroundVfxIds = 
            {
                119,
                123,
                125,
                129,
                131,
                135
            };
            /// <summary>
            /// Same pair layout as kStartGroundVfxIds; both ids in a pair stop the ground effect.
            /// </summary>
            private static readonly uint[] kStopGroundVfxIds =
            {
                120,
                124,
                126,
                130,
                132,
                136
            };
            /// <summary>
            /// One id for each pet size index, in the same order as the ground arrays.
            /// </summary>
            private static readonly uint[] kStartFallVfxIds =
            {
                121,
                127,
                133
            };
            /// <summary>
            /// One stop id for each pet size index, matching kStartFallVfxIds position by position.
            /// </summary>
            private static readonly uint[] kStopFallVfxIds =
            {
                122,
                128,
                134
            };
            /// <summary>
            /// StartEatingVfx picks one of these names by species and by whether the effect is the
            /// ground one or the falling one.
            /// </summary>
            private const string kHorseGroundVfxName = "ep5HarvestBitsGroundEat";
            private const string kHorseFallVfxName = "ep5HarvestBitsFallEat";
            private const string kDogGroundVfxName = "ep5HarvestBitsGroundEatDeer";
            private const string kDogFallEatVfxName = "ep5HarvestBitsFallEatDeer";
            private const string kLittleDogGroundVfxName = "ep5HarvestBitsGroundEatSmallDog";
            private const string kLittleDogFallVfxName = "ep5HarvestBitsFallEatSmallDog";
            /// <summary>
            /// Added to the chosen name for pets with the PiggyPet trait, e.g. kHorseGroundVfxName
            /// becomes "ep5HarvestBitsGroundEatPiggy".
            /// </summary>
            private const string kPiggyVfxNameSuffix = "Piggy";

#region EP5 Tuning
            [Tunable]
            [TunableComment("How many sim minutes it takes to eat a plant.")]
            private static int kEatTime = 10;
            [TunableComment("Range: 0.0-inf Description: Distance in meters under which a scarecrow may startle a pet trying to eat a harvestable.")]
            [Tunable]
            private static float kScarecrowStartleDistance = 12f;
#endregion
            /// <summary>
            /// Registered on every HarvestPlant in OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Set only in FinishEating; Cleanup deletes nothing unless the finish event actually
            /// fired.
            /// </summary>
            private bool mAtePlant;
            /// <summary>
            /// Set in Run from CanEatPlantHarvestables; null means the pet eats the plant itself
            /// rather than a slotted ingredient.
            /// </summary>
            private Ingredient mIngredientToEat;
            /// <summary>
            /// Kept in fields so the stop handlers and Cleanup can end each effect; a non-null
            /// field also stops a second start from creating a duplicate effect.
            /// </summary>
            private VisualEffect mEatGroundVfx;
            private VisualEffect mEatFallVfx;

            [ScoringFunction]
            public static float EatFromHarvestPlantPetScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
            {
                // Non-horse actors, and horses without a slotted carrot, score 1; a horse facing a
                // slotted carrot gets Ingredient.kEatingCarrotScoringMod instead.
                float multiplier = 1;
                if (actor.IsHorse)
                {
                    Ingredient detectedIng = HarvestPlant.FindSlottedHarvestable(interactionObjectPair.Target as HarvestPlant) as Ingredient;
                    if ((detectedIng != null) && (detectedIng.IsCarrot()))
                    {
                        multiplier = Ingredient.kEatingCarrotScoringMod;
                    }
                }
                return multiplier;
            }

            private sealed class Definition : InteractionDefinition<Sim, HarvestPlant, EatFromHarvestPlantPet>
            {
                protected override string GetInteractionName(Sim actor, HarvestPlant target, InteractionObjectPair iop)
                {
                    // The actor is the first format argument and the food's name is the second;
                    // both branches use the same string key.
                    List<object> dummyParams = new List<object>();
                    dummyParams.Add(actor);
					Ingredient detectedIng;
					if (EatFromHarvestPlantPet.CanEatPlantHarvestables(actor, target, out detectedIng))
					{
						// An edible slotted ingredient is named, e.g. a carrot on the plant.
						dummyParams.Add(detectedIng.GetLocalizedName());
                        return Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestPlant/EatFromHarvestPlantPet:InteractionName", dummyParams.ToArray());
					}
					else
					{
                        // Otherwise the plant's own name is used, matching the plant-eating case
                        // in Test.
                        dummyParams.Add(target.GetLocalizedName());
                        return Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestPlant/EatFromHarvestPlantPet:InteractionName", dummyParams.ToArray());
					}
                }
                /// <summary>
                /// Autonomous neat pets never eat. A pet passes if the slotted ingredient is edible
                /// for it. Otherwise only horses and deer pass, and only when no ingredient was
                /// found at all and the plant itself is edible; a found ingredient that this pet
                /// may not eat makes the test fail.
                /// </summary>
                protected override bool Test(Sim a, HarvestPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && a.HasTrait(TraitNames.NeatPet))
                    {
                        return false;
                    }
                    Ingredient ing;
                    if (EatFromHarvestPlantPet.CanEatPlantHarvestables(a, target, out ing))
                    {
                        return true;
                    }
                    if (ing == null && EatFromHarvestPlantPet.CanEatPlant(target) && (a.IsHorse || a.IsDeer))
                    {
                        return true;
                    }
                    return false;
                }
            }

            private static bool CanEatPlant(HarvestPlant plant)
            {
                // Dead or wilted plants are never eaten.
                if (!plant.Alive || plant.GetHealth() == PlantHealth.Wilted)
                {
                    return false;
                }
                switch (plant.GrowthState)
                {
                    // Planted, Sprout and Harvest plants cannot be eaten whole; in the Harvest
                    // state the pet goes for the slotted ingredient instead.
                    case PlantGrowthState.Planted:
                    case PlantGrowthState.Sprout:
                    case PlantGrowthState.Harvest:
                        return false;
                    case PlantGrowthState.Mycelium:
                    case PlantGrowthState.Growing:
                    case PlantGrowthState.Mature:
                    // Mycelium, Growing, Mature and every other state fall through to the height
                    // check.
                    default:
                        {
                            return VerifyReachablePlantHeight(plant);
                        }
                }
            }

            private static bool VerifyReachablePlantHeight(HarvestPlant plant)
            {
                PlantHeight plantHeight;
                // A plant whose definition gives no height counts as out of reach.
                if (plant.PlantDef.GetPlantHeight(out plantHeight) == false)
                {
                    return false;
                }
                switch (plantHeight)
                {
                    // Only low and medium plants are within reach; every other height fails.
                    case PlantHeight.Low:
                    case PlantHeight.Medium:
                        return true;
                    default:
                        return false;
                }
            }

            private static bool CanEatPlantHarvestables(Sim eater, HarvestPlant plant, out Ingredient harvestable)
            {
            	// Cleared first so callers can tell that no ingredient was found (null) from a
            	// found ingredient that this pet may not eat (non-null with a false return), as
            	// Test does.
            	harvestable = null;
            	
                if (plant.GrowthState != PlantGrowthState.Harvest)
                {
                    return false;
                }
                if (!VerifyReachablePlantHeight(plant))
                {
                	return false;
                }
                // Takes the first slotted object; anything that is not an Ingredient counts as no
                // harvestable.
                harvestable = HarvestPlant.FindSlottedHarvestable(plant) as Ingredient;
                if (harvestable == null)
                {
                    return false;
                }
                // Edibility depends on the eater's CAS availability flags, so the same ingredient
                // can be allowed for one species and refused for another.
                return harvestable.Data.CanBeEatenOffPlantBySim(eater.SimDescription.GetCASAGSAvailabilityFlags());
            }
            /// <summary>
            /// Animation event handlers registered in Run; the event arguments are ignored and only
            /// the ground/fall choice is passed on.
            /// </summary>
            public void StartEatingGroundVfx(StateMachineClient smc, IEvent evt)
            {
                StartEatingVfx(true);
            }
            public void StartEatingFallVfx(StateMachineClient smc, IEvent evt)
            {
                StartEatingVfx(false);
            }
            public void StopEatingGroundVfx(StateMachineClient smc, IEvent evt)
            {
                StopEatingVfx(true);
            }
            public void StopEatingFallVfx(StateMachineClient smc, IEvent evt)
            {
                StopEatingVfx(false);
            }
            private void StartEatingVfx(bool onGround)
            {
                // A running effect of the same kind means nothing is done, so repeated start
                // events do not stack effects.
                VisualEffect effect = (onGround ? mEatGroundVfx : mEatFallVfx);
                string vfxName = "";
                if (effect == null)
                {
                    if (Actor.IsHorse)
                    {
                        vfxName = (onGround ? kHorseGroundVfxName : kHorseFallVfxName);
                    }
                    else if (Actor.IsFullSizeDog)
                    {
                        vfxName = (onGround ? kDogGroundVfxName : kDogFallEatVfxName);
                    }
                    else if (Actor.IsLittleDog)
                    {
                        vfxName = (onGround ? kLittleDogGroundVfxName : kLittleDogFallVfxName);
                    }
                    // Applied after the species choice, for any species.
                    if (Actor.TraitManager.HasElement(TraitNames.PiggyPet))
                    {
                        vfxName += kPiggyVfxNameSuffix;
                    }
                    effect = VisualEffect.Create(vfxName);
                    if (effect != null)
                    {
                        // Attached to the actor's mouth joint, so the effect moves with the head
                        // while eating.
                        effect.ParentTo(Actor, Sim.FXJoints.Mouth);
                        effect.Start();
                        // Stored only if creation succeeded; otherwise the field stays null and
                        // the next start event tries again.
                        if (onGround)
                        {
                            mEatGroundVfx = effect;
                        }
                        else
                        {
                            mEatFallVfx = effect;
                        }
                    }
                }
            }
            private void StopEatingVfx(bool onGround)
            {
                // Does nothing when no effect of that kind is running, so Cleanup can call it for
                // both kinds unconditionally.
                VisualEffect effect = (onGround ? mEatGroundVfx : mEatFallVfx);
                if (effect != null)
                {
                    // Stops with a soft transition, disposes the effect and clears the field, so a
                    // later start creates a new effect.
                    effect.Stop(VisualEffect.TransitionType.SoftTransition);
                    effect.Dispose();
                    if (onGround)
                    {
                        mEatGroundVfx = null;
                    }
                    else
                    {
                        mEatFallVfx = null;
                    }
                }
            }
            public void FinishEating(StateMachineClient smc, IEvent evt)
            {
                // Only the finish event id counts; the handler is registered once for that id.
                if (evt.EventId == kFinishEatingEvtId)
                {
                    // No ingredient was chosen in Run, so the plant itself is eaten: it fades out
                    // and a HarvestableShreds object is created at its position and level with a
                    // random facing.
                    if (mIngredientToEat == null)
                    {
                        EventTracker.SendEvent(EventTypeId.kAteHarvestPlant, Actor, Target);
                        Target.FadeOut(false);
                        HarvestableShreds shreds = GlobalFunctions.CreateObject("HarvestableShreds", ProductVersion.EP5, Target.Position, Target.Level, RandomUtil.GetRandomDirXZ()) as HarvestableShreds;
                        shreds.SetNames(Actor.SimDescription.SimDescriptionId, Target);
                        // Starts the shreds fully transparent and fades them in while the plant
                        // fades out.
                        shreds.SetOpacity(0f, 0f);
                        shreds.FadeIn(false);
                    }
                    else
                    {
                        EventTracker.SendEvent(EventTypeId.kAteHarvestableFromPlant, Actor, Target);
                        // Fades the ingredient and lets it react to being eaten by this pet;
                        // removal from the plant happens later in Cleanup through
                        // DeleteHarvestables.
                        mIngredientToEat.FadeOut(false);
                        mIngredientToEat.OnEatenByPet(Actor);
                        EventTracker.SendEvent(EventTypeId.kAteHarvestable, Actor, mIngredientToEat);
                    }
                    // Cleanup uses this flag to decide whether to delete anything.
                    mAtePlant = true;
                }
            }
            /// <summary>
            /// The minimum approach radius depends on species: 1.5 for horses, 0.75 for dogs, 1 for
            /// deer and any other actor. The route must end in the plant's room and faces the
            /// plant, and it succeeds only if routing works and nobody else is using the plant on
            /// arrival.
            /// </summary>
            private bool PetRouteToPlantAndCheckInUse()
            {

                float radius = 1f;
                if (Actor.IsHorse)
                {
                    radius = 1.5f;
                }
                else if (Actor.IsDeer)
                {
                    radius = 1f;
                }
                else if (Actor.IsADogSpecies)
                {
                    radius = 0.75f;
                }
                Route route = Actor.CreateRoute();
                RadialRangeDestination dest = new RadialRangeDestination
                {
                    mTargetObject = Target,
                    mCenterPoint = Target.Position,
                    mfMinRadius = radius,
                    mfMaxRadius = -1f,
                    mfPreferredSpacing = 0.03f
                };
                dest.ScoreFunctionWeights[0] = 1f;
                dest.mFacingPreference = RouteOrientationPreference.TowardsObject;
                // Limits the destination to the room the plant stands in on its current lot.
                route.SetValidRooms(Target.LotCurrent.LotId, new int[] { Target.RoomId });
                route.SetOption(Route.RouteOption.DoLOSCheck, false);
                route.AddDestination(dest);
                route.Plan();
                // Checked after routing, so a plant that became busy while the pet walked still
                // fails the run.
                return (Actor.DoRoute(route) && !Target.InUse);
            }

            /// <summary>
            /// Builds the rider's interaction name from the rider, the pet's name, and either the
            /// edible ingredient's name or the plant's name, using the same rule as
            /// GetInteractionName.
            /// </summary>
            public string GetSlaveInteractionName()
            {
                bool isMounted = Actor.IsInBeingRiddenPosture;
                Sim ridingSim = Actor.BeingRiddenPosture.Rider;
                
                Ingredient ingredient;
                if (CanEatPlantHarvestables(Actor, Target, out ingredient))
                {
                    return Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestPlant/EatFromHarvestPlantPet:MountedSlaveInteractionName", (new object[] { ridingSim, Actor.GetLocalizedName(), ingredient.GetLocalizedName() }));
                }
                else
                {
                    return Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestPlant/EatFromHarvestPlantPet:MountedSlaveInteractionName", (new object[] { ridingSim, Actor.GetLocalizedName(), Target.GetLocalizedName() }));
                }
            }

            protected override bool Run()
            {
                // Look-ats stay disabled until Cleanup turns them back on, including on the
                // early-return paths below.
                Actor.LookAtManager.DisableLookAts();
                bool isMountSync = Actor.IsInBeingRiddenPosture;
                Sim rider = null;
                if (isMountSync)
                {
                    rider = Actor.BeingRiddenPosture.Rider;
                    // The rider's slave interaction is linked back to this one and queued next; if
                    // it cannot be queued, the pet does not eat.
                    InteractionInstance slaveInteraction = Sim.MountedSlaveInteraction.Singleton.CreateInstance(Actor, rider, GetPriority(), Autonomous, CancellableByPlayer);
                    slaveInteraction.LinkedInteractionInstance = this;
                    if (!rider.InteractionQueue.AddNext(slaveInteraction))
                    {
                        return false;
                    }
                    // Any pending bridge request on the rider is sent and then detached from the
                    // rider before syncing starts.
                    BridgeOrigin bridge = rider.BridgeOrigin;
                    if (bridge != null)
                    {
                        bridge.MakeRequest();
                        rider.BridgeOrigin = null;
                    }
                    // Both the sync check and the sync start must succeed before the mounted pet
                    // routes.
                    if (!SafeToSync())
                    {
                        return false;
                    }
                    if(!StartSync(true))
                    {
                        return false;
                    }
                }
                // The return value is ignored here; only the out value matters, and null selects
                // eating the plant itself in FinishEating and Cleanup.
                CanEatPlantHarvestables(Actor, Target, out mIngredientToEat);
                if (!PetRouteToPlantAndCheckInUse())
                {
                	return false;
                }
                // Looks for the scarecrow closest to the plant; one within
                // kScarecrowStartleDistance makes the pet turn toward it, show a dislike balloon,
                // get startled and give up without eating.
                GameObject scarecrow = GlobalFunctions.GetClosestObject<IScarecrow>(Target, false, true, null, null) as GameObject;
                if (scarecrow != null && Target.GetDistanceToObjectSquared(scarecrow) <= kScarecrowStartleDistance * kScarecrowStartleDistance)
                {
                    Actor.RouteTurnToFace(scarecrow.Position);
                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(scarecrow.GetThumbnailKey());
                    balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                    Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                    // Dogs and cats flush up; every other species uses the clomp reaction.
                    PetStartleReactionType startleReaction = ((Actor.IsADogSpecies || Actor.IsCat) ? PetStartleReactionType.FlushUp : PetStartleReactionType.Clomp);
                    PetStartleBehavior.StartlePet(Actor, StartleType.Scarecrow, scarecrow, true, startleReaction);
                	return false;
                }
                StandardEntry();
                // The pet plays actor "x"; the ground-eating parameter is set to false before any
                // animation runs.
                EnterStateMachine("eatharvestablepet", "Enter", "x");
                SetParameter("IsEatingOnGround", false);
                // Registered before the animation starts, so the finish event cannot be missed.
                mCurrentStateMachine.AddOneShotScriptEventHandler(kFinishEatingEvtId, FinishEating);
                // Selects the event ids for this pet size. For example, a little dog gets index 2,
                // so its ground start ids are entries 4 and 5 of kStartGroundVfxIds and its fall
                // start id is entry 2 of kStartFallVfxIds. Deer and any other species keep index
                // 0.
                int petSizeIndex = 0; // Horse
                if (Actor.IsHorse)
                {
                    petSizeIndex = 0;
                }
                else if (Actor.IsFullSizeDog)
                {
                    petSizeIndex = 1;
                }
                else if (Actor.IsLittleDog)
                {
                    petSizeIndex = 2;
                }
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStartGroundVfxIds[(2*petSizeIndex)], StartEatingGroundVfx);
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStartGroundVfxIds[(2*petSizeIndex) + 1], StartEatingGroundVfx);
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStopGroundVfxIds[(2*petSizeIndex)], StopEatingGroundVfx);
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStopGroundVfxIds[(2*petSizeIndex) + 1], StopEatingGroundVfx);
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStartFallVfxIds[petSizeIndex], StartEatingFallVfx);
                mCurrentStateMachine.AddPersistentScriptEventHandler(kStopFallVfxIds[petSizeIndex], StopEatingFallVfx);
                // A horse eating a carrot gets the carrot hunger modifier on top of the normal
                // commodity updates.
                if (Actor.IsHorse && mIngredientToEat != null && mIngredientToEat.IsCarrot())
                {
                    BeginCommodityUpdate(CommodityKind.Hunger, Ingredient.kEatingCarrotMod);
                }
                BeginCommodityUpdates();
                // When mounted, the rider joins the state machine as actor "y" and both sims play
                // the eating animation together.
                if (isMountSync)
                {
                    SetActor("y", rider);
                    EnterState("y", "Enter");
                    AnimateJoinSims("EatHarvestable");
                }
                else
                {
                    AnimateSim("EatHarvestable");
                }
                // Runs for kEatTime minutes; the result decides the return value and is also
                // passed to EndCommodityUpdates.
                bool commandResult = DoTimedLoop(kEatTime);
                AnimateSim("Exit");
                EndCommodityUpdates(commandResult);
                StandardExit();
                if (isMountSync)
                {
                    // Ends the rider's linked interaction, copies this interaction's exit reason
                    // to it and waits for the sync to finish, so both sims leave together.
                    FinishLinkedInteraction(true);
                    CopyExitReasonToLinkedInteraction();
                    WaitForSyncComplete();
                }
                return commandResult;
            }
            /// <summary>
            /// Always restores look-ats and stops both effects. Deletion happens only if
            /// FinishEating fired: the slotted harvestables are removed when an ingredient was
            /// eaten, and the whole plant is destroyed otherwise.
            /// </summary>
            public override void Cleanup()
            {
                Actor.LookAtManager.EnableLookAts();
                StopEatingVfx(true);
                StopEatingVfx(false);
                if (mAtePlant)
                {
                    if (mIngredientToEat != null)
                    {
                        Target.DeleteHarvestables();
                    }
                    else
                    {
                        DestroyObject(Target);
                    }
                }
                base.Cleanup();
            }
        }
        /// <summary>
        /// Debug interaction that clears the slotted harvestables, which moves the plant out of the
        /// Harvest state as the normal timeout does.
        /// </summary>
        private sealed class DEBUG_GrowthStateHarvestToNext : Interaction<Sim, HarvestPlant>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, HarvestPlant, DEBUG_GrowthStateHarvestToNext>
            {
                protected override string GetInteractionName(Sim a, HarvestPlant target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Next Growth State";
                }
                protected override bool Test(Sim a, HarvestPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while the plant is in the Harvest state, not already deleting,
                    // and not barren.
                    return (target.mGrowthState == PlantGrowthState.Harvest)
                        && (!target.mDeletionInProgress)
                        && (!target.mBarren);
                }
            }
            protected override bool Run()
            {
                // DeleteHarvestables fades the harvestables and advances the growth state once the
                // fade alarm fires.
                Target.DeleteHarvestables();
                return true;
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }
#endregion

#region Variables
        /// <summary>
        /// Squared so it can be compared directly with GetDistanceToObjectSquared; 4 meters gives
        /// 16.
        /// </summary>
        private static float kMaxChainHarvestDistanceSqr = 4f*4f;
        /// <summary>
        /// Running average of growth performance, updated on each growth evaluation and saved with
        /// custom content.
        /// </summary>
        private float mPerfomanceRunningAverage;
        /// <summary>
        /// True until the first evaluation, which seeds the average with the raw performance
        /// instead of blending it.
        /// </summary>
        private bool mFirstPerformance = true;
        /// <summary>
        /// Counts harvestables created over the plant's life; CanProduceMoreHarvestables compares
        /// it to the definition's limit, and it is not increased on auto-grow lots.
        /// </summary>
        private int mLifetimeHarvestablesYielded;
        /// <summary>
        /// Set while DeleteHarvestables is fading harvestables out; it blocks re-entry, and
        /// FindSlottedHarvestable returns null while it is set.
        /// </summary>
        private bool mDeletionInProgress=false;
        /// <summary>
        /// Set once the lifetime yield is used up, right before the plant is set dead; it also
        /// stops SetDead from being called twice.
        /// </summary>
        private bool mBarren=false;
        /// <summary>
        /// Holds the one pending harvest-state timeout; kInvalidHandle means none is pending.
        /// </summary>
        private AlarmHandle mHarvestStateTimeoutAlarm = AlarmHandle.kInvalidHandle;
#endregion
        #region Tunables
        /// <summary>
        /// Indexed by the GrowthPerformanceRegion cast to int, in the order given by the comment,
        /// and added to the plant's quality for each new harvestable.
        /// </summary>
        [Tunable]
        [TunableComment("Harvestable quality boost by growth performance.  Format: (Average growth performance, Good growth performance, Great growth performance).")]
        private static float[] kHarvestableQualityBoost = { 0.0f, 0.05f, 0.1f };
        /// <summary>
        /// Total width of the random quality band around the target quality; 0.2 means the target
        /// plus or minus 0.1.
        /// </summary>
        [Tunable]
        private static float kHarvestableQualityRandomDistributionRange = 0.2f;
        /// <summary>
        /// Supplies the harvest duration through GetHarvestDuration.
        /// </summary>
        [Tunable]
        private static Plant.GardeningInteractionTuning kHarvestInteractionTuning = new Plant.GardeningInteractionTuning();
        /// <summary>
        /// Eleven entries, one for each quality level named in the comment.
        /// </summary>
        [Tunable]
        [TunableComment("Cost multiplier for harvestables.  Format: (Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding, Perfect).")]
        private static float[] kCostMultiplierForPlantables = { 1f, 1f, 1f, 1f, 1f, 1.2f, 1.4f, 1.6f, 1.8f, 2f, 2.5f }; 
        #endregion

		public static float[] CostMultiplierForPlantables
		{
			// Returns the tunable array itself, not a copy, so changes made by a caller change the
			// tuning.
			get { return kCostMultiplierForPlantables; }
		}

        public bool Barren
        {
            get 
            {
                return mBarren;
            }
        }
        public bool HarvestableDeletionInProgress
        {
            get
            {
                return mDeletionInProgress;
            }
        }
		#region Methods
        /// <summary>
        /// Adds the harvest, pet-eating, unicorn bless and curse, and science analyze interactions
        /// on top of those added by the base startup.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            this.AddInteraction(HarvestPlant.Harvest.Singleton);
			this.AddInteraction(HarvestPlant.EatFromHarvestPlantPet.Singleton);
			
			this.AddInteraction(Sims3.Gameplay.ActorSystems.OccultUnicorn.UnicornBlessPlant.Singleton);
			this.AddInteraction(Sims3.Gameplay.ActorSystems.OccultUnicorn.UnicornCursePlant.Singleton);

            this.AddInteraction(Sims3.Gameplay.Skills.ScienceSkill.ScienceAnalyzePlant.Singleton);
        }
        public override void Dispose()
        {
            // Removes the timeout alarm before base disposal, so a pending timeout cannot call
            // DeleteHarvestables on a disposed plant.
            this.RemoveHarvestStateTimeoutAlarm();
            base.Dispose();
        }
        protected override void AddTendGardenInteraction()
        {
            // Registers the tend-garden interaction typed for HarvestPlant.
            AddInteraction(Plant.TendGarden<HarvestPlant>.Singleton);
        }
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            // Adds the debug interaction that advances a harvest-state plant.
            debugInteractions.Add(HarvestPlant.DEBUG_GrowthStateHarvestToNext.Singleton);
        }
        #region Custom Content

        /// <summary>
        /// Export component data.
        /// </summary>
        /// <param name="resKeyTable">Resource key table.</param>
        /// <param name="objIdTable">Object Id table.</param>
        /// <param name="writer">The custom content file writer.</param>
        /// <returns>True if exported ok, false otherwise.</returns>
        public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The base data is written first and this class's four values after it; the result
            // reflects only the base export.
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);

            writer.WriteFloat(HarvestPlant.kPerfomanceRunningAverageKey, this.mPerfomanceRunningAverage);
            writer.WriteBool(HarvestPlant.kFirstPerformanceKey, this.mFirstPerformance);
            writer.WriteInt32(HarvestPlant.kLifetimeYieldKey, this.mLifetimeHarvestablesYielded);
            writer.WriteBool(HarvestPlant.kBarrenKey, this.mBarren);

            return result;
        }

        /// <summary>
        ///  Import component data.
        /// </summary>
        /// <param name="resKeyTable">Resource key table.</param>
        /// <param name="objIdTable">Object Id table.</param>
        /// <param name="reader">The custom content file reader.</param>
        /// <returns>True if imported ok, false otherwise.</returns>
        public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Reads this class's values before the base data; missing keys give 0, false, 0 and
            // false.
            reader.ReadFloat(HarvestPlant.kPerfomanceRunningAverageKey, out this.mPerfomanceRunningAverage, 0.0f);
            reader.ReadBool(HarvestPlant.kFirstPerformanceKey, out this.mFirstPerformance, false);
            reader.ReadInt32(HarvestPlant.kLifetimeYieldKey, out this.mLifetimeHarvestablesYielded, 0);
            reader.ReadBool(HarvestPlant.kBarrenKey, out this.mBarren, false);

            bool result = base.ImportContent(resKeyTable, objIdTable, reader);

            return result;
        }
        #endregion
        public bool CanProduceMoreHarvestables()
        {
            // A plant with no definition is treated as having no limit. For example, with a limit
            // of 10 and 10 already yielded this returns false.
            bool canProduceMoreHarvestables = ((this.PlantDef == null) || (this.mLifetimeHarvestablesYielded < this.PlantDef.NumLifetimeHarvestables));
            return canProduceMoreHarvestables;
        }
		/// <summary>
		/// Blends each new performance with the previous average at equal weight. For example, an
		/// average of 0.4 and a new reading of 0.8 give 0.6. New harvestables are created only when
		/// this evaluation reports growth while the plant is in the Harvest state.
		/// </summary>
		public override void PostGrowthEvaluation(bool grew)
		{
            if (this.mFirstPerformance == true)
            {
                // Set the initial value to the current performance since there is no history.
                this.mPerfomanceRunningAverage = CalculateGrowthPerformance();
                this.mFirstPerformance = false;
            }
            else
            {
                // Update the average with a 50% note of the current paradigm.
                this.mPerfomanceRunningAverage = 0.5f * (this.CalculateGrowthPerformance() + this.mPerfomanceRunningAverage);
            }

            // Update harvestable state.
            if (this.mGrowthState == PlantGrowthState.Harvest)
            {
                // If the plant has grown harvest (again).
                if (grew == true)
                {
                    // We're at the harvest state, add harvestable children
                    this.CreateHarvestables();
                }
            }
		}
        public virtual void DeleteHarvestables()
        {
            // Does nothing outside the Harvest state or while a deletion is already running.
            if (this.mGrowthState == PlantGrowthState.Harvest)
            {
                if (this.mDeletionInProgress == true)
                    return;
                this.mDeletionInProgress = true;
                // The timeout alarm is removed first so it cannot start a second deletion.
                this.RemoveHarvestStateTimeoutAlarm();

                bool fadeOutScheduled = false;
                Slot[] harvestableSlots = this.GetContainmentSlots();
                foreach (Slot slot in harvestableSlots)
                {
                    IGameObject harvestable = this.GetContainedObject(slot);
                    if (harvestable != null)
                    {
                        harvestable.FadeOut();
                        fadeOutScheduled = true;
                    }
                }
                if (fadeOutScheduled == true)
                {
                    // Waits one global fade time, in minutes, so the harvestables finish fading
                    // before DeleteHarvestablesEnd destroys them; the alarm is persisted with the
                    // save.
                    AddAlarm(GameObject.kGlobalObjectFadeTime, TimeUnit.Minutes, new AlarmTimerCallback(DeleteHarvestablesEnd), "DeleteHarvestablesAndSetToMatureStateAlarm: " + this.ToString(), AlarmType.AlwaysPersisted);
                }
                else
                {
                    // With nothing to fade, the slots are cleared and the state advanced at once.
                    this.DeleteHarvestablesEnd();
                }
            }
        }
        /// <summary>
        /// Destroys whatever is still in the slots and advances the growth state only if the plant
        /// is still in the Harvest state and alive. The deletion flag is cleared in every case,
        /// even when the state changed during the fade.
        /// </summary>
        private void DeleteHarvestablesEnd()
        {
            if (this.mGrowthState == PlantGrowthState.Harvest)
            {
                Slot[] harvestableSlots = this.GetContainmentSlots();
                foreach (Slot slot in harvestableSlots)
                {
                    IGameObject harvestable = this.GetContainedObject(slot);
                    if (harvestable != null)
                    {
                        harvestable.UnParent();
                        harvestable.RemoveFromWorld();
                        harvestable.Destroy();
                    }
                }
                if (this.Alive == true)
                {
                    // A dead plant keeps its state here; PostDead relies on this so a dead plant
                    // is not moved back to growing.
                    this.SetGrowthStateFromHarvestToNext();
                }
            }
            this.mDeletionInProgress = false;
        }
        /// <summary>
        /// Moves to the next growth state, or to barren and dead once no more harvestables can be
        /// produced.
        /// </summary>
        public virtual void PostHarvest()
        {
            this.SetGrowthStateFromHarvestToNext();
        }
        public override void PostDead()
        {
            // Removes the harvestables; because the plant is no longer alive,
            // DeleteHarvestablesEnd leaves the growth state as it is.
            if (this.mGrowthState == PlantGrowthState.Harvest)
            {
                this.DeleteHarvestables();
            }
        }
        public override void PostReviveSuccess()
        {
            // A revived plant leaves the Harvest state at once instead of keeping old
            // harvestables.
            if (this.mGrowthState == PlantGrowthState.Harvest)
            {
                this.SetGrowthStateFromHarvestToNext();
            }
        }
        /// <summary>
        /// Collects every slotted harvestable that HarvestHarvestable accepts, then may add extra
        /// seed copies for gatherers and scientists. It returns false without skill gain, notices
        /// or state change when the list is empty. Otherwise it applies quality boosts, skill
        /// points, the journal, the first-harvest notice and collecting, and finally PostHarvest.
        /// </summary>
        public bool DoHarvest(Sim actor, bool hasHarvested, BurglarSituation burglarSituation)
        {
			// Gather the harvestables..
            List<GameObject> objectsHarvested = new List<GameObject>();
            Slot[] harvestableSlots = this.GetContainmentSlots();

            foreach (Slot slot in harvestableSlots)
            {
                GameObject harvestable = this.GetContainedObject(slot) as GameObject;
                if (harvestable != null)
                {
                    if (this.HarvestHarvestable(harvestable, actor, burglarSituation) == true)
                    {
                        objectsHarvested.Add(harvestable);
                    }
                }
            }

            // Light fingered gatherer can bag up some extra harvestables..
		    if (actor.TraitManager.HasElement(TraitNames.GathererTrait))
			{
				// A single roll decides whether the gatherer gets extras; on success the full
				// tuned number of seed copies is added.
				if (RandomUtil.RandomChance01(TraitTuning.GathererTraitExtraHarvestablesChance))
				{
					int gathererExtraHarvestables = TraitTuning.GathererTraitNumberOfExtraHarvestables;

					for (int j = 0; j < gathererExtraHarvestables; j++)
					{
						IGameObject thisHarvestable = this.Seed.Copy(false);

						if (thisHarvestable is GameObject)
							objectsHarvested.Add(thisHarvestable as GameObject);
					}
				}
			}

			// Scientists can bag up some extra harvestables..
			ScienceSkill scienceSkill = actor.SkillManager.GetElement(SkillNames.Science) as ScienceSkill;
			// Both the chance and the count are indexed by the actor's science skill level.
			if ((scienceSkill != null) && (RandomUtil.RandomChance01(ScienceSkill.kSuccessRateBonusesGardening[scienceSkill.SkillLevel])))
			{
				int numExtraHarvestables = ScienceSkill.kNumExtraHarvestables[scienceSkill.SkillLevel];

				for (int j = 0; j < numExtraHarvestables; j++)
				{
					IGameObject thisHarvestable = this.Seed.Copy(false);

					if (thisHarvestable is GameObject)
						objectsHarvested.Add(thisHarvestable as GameObject);
				}
			}
			
			// Did we add anything?
			if (objectsHarvested.Count <= 0)
				return false;

			// Manipulate the found plants..
            foreach (GameObject thisHarvestable in objectsHarvested)
            {
                // Runs on the slotted harvestables and the extra copies alike.
                this.ManipulateHarvestable(actor, thisHarvestable);
			}

			// Anything else..
		    Skills.Gardening gardeningSkill = actor.SkillManager.GetSkill<Skills.Gardening>(SkillNames.Gardening);
		    Collecting collectingSkill = actor.SkillManager.GetSkill<Collecting>(SkillNames.Collecting);

			// Skill points are granted only while the actor's gardening level is at or below this
			// difficulty.
			int harvestSkillDifficulty = this.PlantDef.GetSkillDifficulty();

			if (gardeningSkill != null)
			{
				// For example, at gardening level 5 and difficulty 4 no points are added, but the
				// journal is still updated.
				if (gardeningSkill.SkillLevel <= harvestSkillDifficulty)
				{
					if ((actor.SimDescription.IsFairy) && gardeningSkill.IsFairySkill())
					{
						// Fairies with a fairy gardening skill get the harvest points multiplied
						// by the fairy bump.
						gardeningSkill.AddPoints(PlantDef.SkillPointsHarvest * Skill.SkillLevelBumpMultiplierForFairies);
					}
					else
					{
						gardeningSkill.AddPoints(PlantDef.SkillPointsHarvest);
					}
				}

				this.UpdateGardeningSkillJournal(gardeningSkill, this.PlantDef, objectsHarvested);
			}
	
			// Shown only when the caller found no earlier harvest in the household; sims outside
			// the active household always arrive with true.
			if (hasHarvested == false)
			{
				actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Gardening/HarvestPlant/Harvest:FirstHarvest", new object[] { actor, this.PlantDef.Name }), StyledNotification.NotificationStyle.kGameMessagePositive, this.ObjectId, actor.ObjectId);
			}
			
			if (collectingSkill == null)
			{
			    // Adds the collecting skill if the actor lacks it, so CollectedFromHarvest below
			    // always has a skill to record on.
			    collectingSkill = actor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
			}
			
			collectingSkill.CollectedFromHarvest(objectsHarvested);

			// Called only after something was harvested, so a failed pick leaves the plant in the
			// Harvest state.
			this.PostHarvest();
			return true;
		}
        /// <summary>
        /// Runs for each harvestable that was picked: picked flame fruit starts its benefits
        /// timeout, actors with the EfficientChip trait raise the quality by one step, and the
        /// gardening and harvest events are sent.
        /// </summary>
        private void PostHarvestHarvestable(Sim actor, GameObject harvestable)
        {
            // Flame fruit starts its benefits timeout once it has been picked.
            FlameFruit flameFruit = harvestable as FlameFruit;
            if (flameFruit != null)
            {
                flameFruit.AddBenefitsTimeoutAlarm();
            }

			if (actor.TraitManager.HasElement(TraitNames.EfficientChip))
			{
				HarvestPlant newPlant = harvestable as HarvestPlant;
				// A harvestable that is itself a HarvestPlant has its quality level raised by one.
				if (newPlant != null) newPlant.QualityLevel += 1f;

				// Not sure if this ever executes, since an ingredient only happens if 
				// it's the harvest plant's seed.. but just in case.
				Ingredient newIngredient = harvestable as Ingredient;
				if ((newIngredient != null) && (newIngredient.GetQuality() != Quality.Perfect))
				{
					// Ingredients go up one quality step, unless they are already Perfect.
					newIngredient.SetQuality(newIngredient.GetQuality() + 1);
				}
			}

            EventTracker.SendEvent(EventTypeId.kGardened, actor);
            // The harvest event carries both the plant and the harvestable, for listeners that
            // need either.
            EventTracker.SendEvent(new HarvestEvent(EventTypeId.kHarvestedHarvestable, actor, this, harvestable));
        }
        private bool HarvestHarvestable(GameObject harvestable, Sim actor, BurglarSituation burglarSituation)
        {
            if (harvestable == null)
            {
                return false;
            }

            // Ownership and removal from the plant happen before the destination is known, so a
            // harvestable that is not kept is already out of the world when it is destroyed.
            harvestable.SetOwnerLot(actor.LotHome);
            harvestable.UnParent();
            harvestable.RemoveFromWorld();

            bool harvested = false;

            // Without a burglar, the harvestable goes to the actor's inventory if it fits; with
            // one, it is always added to the stolen objects and its value is added to the haul.
            if (burglarSituation == null)
            {
                if (actor.Inventory.TryToAdd(harvestable))
                {
                    harvested = true;
                }
            }
            else
            {
                burglarSituation.StolenObjects.Add(harvestable);
                burglarSituation.CurrentValue += harvestable.Value;
                harvested = true;
            }

            if (harvested == true)
            {
                // Mark the harvestable as harvested so it is no longer treated as growing on a plant.
				harvestable.AddFlags(GameObject.FlagField.WasHarvested);
                // Removing the component means the object is no longer treated as growing on a
                // plant.
                harvestable.RemoveComponent<HarvestableComponent>();
                this.PostHarvestHarvestable(actor, harvestable);
            }
            else
            {
                // A harvestable that does not fit in the inventory is destroyed and not counted as
                // harvested.
                harvestable.Destroy();
            }

            return harvested;
        }
        /// <summary>
        /// Does nothing unless GameUtils reports ProductVersion.EP9 as installed. A harvested
        /// HarvestPlant whose quality level is at least 1 and below 11 may gain one level, with a
        /// chance taken from the actor's science skill level; for example, quality 4 becomes 5 on
        /// success.
        /// </summary>
        private void ManipulateHarvestable(Sim actor, GameObject harvestable)
        {
            // Science systems biology can skew the inventions "quality boost"..
            if (GameUtils.IsInstalled(ProductVersion.EP9) == false)
                return;
            else
            {
                HarvestPlant newPlant = harvestable as HarvestPlant;

                // We will need this data later..
                bool canBoostQuality = (newPlant != null) && newPlant.QualityLevel >= 1 && newPlant.QualityLevel < 11;

                // Sci/bio skillz.. making the plants Perfecter..!.
                ScienceSkill scienceSkill = actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                if (scienceSkill != null)
                {
                    if (canBoostQuality)
                    {
                        float successChance = ScienceSkill.kQualityBoostRateGardening[scienceSkill.SkillLevel];

                        // well, the plant is harvestable so everything should have been checked by now..
                        if (RandomUtil.RandomChance01(successChance))
                        {
                            // better quality = more moneys..
                            newPlant.QualityLevel += 1f;
                        }
                    }
                }
            }
        }
		/// <summary>
		/// Uses the same household check as the harvest interaction to decide on the first-harvest
		/// notice, harvests straight into the actor's inventory with no burglar, and sends the
		/// suction event only if something was harvested. It returns false in every case.
		/// </summary>
		public bool OnSuctioned(Sim actor, bool isOutOfControl)
		{
            // Whether anyone in the household has harvested before.
            bool canContinue = true;

            if (actor.IsInActiveHousehold)
            {
                // Only skip the first-harvest notice if some household member has already harvested.
                canContinue = false;
                foreach (SimDescription subSim in actor.Household.SimDescriptions)
                {
                    Skills.Gardening gardeningSkill = subSim.SkillManager.GetSkill<Skills.Gardening>(SkillNames.Gardening);
                    if (gardeningSkill != null)
                    {
                        if (gardeningSkill.HasHarvested() == true)
                        {
                            canContinue = true;
                            break;
                        }
                    }
                }
            }

			// PostHarvest runs inside DoHarvest, so a successful suction also advances the growth
			// state.
			if (DoHarvest(actor, canContinue, null))
			{
				EventTracker.SendEvent(EventTypeId.kSuctionedObject, actor, this);
			}

			return false;
		}
        /// <summary>
        /// The sim argument is not used; only the plant's type and whether it has a slotted
        /// harvestable matter.
        /// </summary>
        public static bool HarvestTest(Plant plant, Sim sim)
        {
            HarvestPlant hp = plant as HarvestPlant;
            if (hp == null)
            {
                return false;
            }
            IGameObject harvestable = HarvestPlant.FindSlottedHarvestable(hp);
            return harvestable != null;
        }
        public static bool HarvestTestWorldLot(Plant plant, Sim sim)
        {
            // Sims farther than 4 meters from the plant fail before the slot check.
            if (sim.GetDistanceToObjectSquared(plant) > HarvestPlant.kMaxChainHarvestDistanceSqr)
            {
                return false;
            }
            return HarvestPlant.HarvestTest(plant, sim);
        }
		public static IGameObject FindSlottedHarvestable(HarvestPlant plant)
		{
			// Dead plants and plants whose harvestables are being deleted report nothing slotted,
			// so harvest and pet tests fail during the fade.
			if (plant.Alive == true && plant.HarvestableDeletionInProgress == false)
				return plant.FindSlotted(typeof(IGameObject));

			return null;
		}
        public virtual IGameObject CreateHarvestableAndParentToSelf(Slot slotToParentTo)
        {
            // Each harvestable is a copy of the plant's seed, parented to the given containment
            // slot.
            IGameObject newObject = this.Seed.Copy(false);
            newObject.ParentToSlot(this, slotToParentTo);
            return newObject;
        }
        /// <summary>
        /// Uses the current growth performance, not the running average. For example, with
        /// thresholds of 0.3 and 0.7 a performance of 0.5 gives Good, and 0.7 gives Great. A plant
        /// with no definition is Average.
        /// </summary>
        private GrowthPerformanceRegion GetGrowthPerformanceRegion()
        {
            GrowthPerformanceRegion growthPerformanceRegion = GrowthPerformanceRegion.Average;
            if (this.PlantDef != null)
            {
                float performance = this.CalculateGrowthPerformance();
                // Below threshold index 0 gives Average, below index 1 gives Good, and at or
                // above index 1 gives Great.
                if (performance < this.PlantDef.PerformanceThresholds[0])
                    growthPerformanceRegion = GrowthPerformanceRegion.Average;
                else if (performance < this.PlantDef.PerformanceThresholds[1])
                    growthPerformanceRegion = GrowthPerformanceRegion.Good;
                else
                    growthPerformanceRegion = GrowthPerformanceRegion.Great;
            }
            return growthPerformanceRegion;
        }
        /// <summary>
        /// Puts the new harvestable in its on-plant geometry state and, if it is plantable, sets
        /// its quality to a Gaussian value around the plant's quality plus the performance boost
        /// and any green-thumb bonus. For example, quality 5 with a Good boost of 0.05 and no bonus
        /// gives a target of 5.05, drawn between 4.95 and 5.15.
        /// </summary>
        private void PostCreateHarvestable(IGameObject newHarvestable)
        {
            newHarvestable.SetGeometryState("plantHarvest");
            if (newHarvestable.Plantable != null)
            {
                GrowthPerformanceRegion growthPerformanceRegion = this.GetGrowthPerformanceRegion();
                float performanceQualityBoost = kHarvestableQualityBoost[(int)growthPerformanceRegion];
                float greenThumbQualityBoost = (this.PlantedByGreenThumbSim ? Plant.GreenThumbPlantOffspringQualityBonus : 0f);
                float newQuality = this.QualityLevel + performanceQualityBoost + greenThumbQualityBoost;
                newHarvestable.Plantable.QualityLevel = RandomUtil.RandomFloatGaussianDistribution(newQuality - (kHarvestableQualityRandomDistributionRange / 2f), newQuality + (kHarvestableQualityRandomDistributionRange / 2f));
            }
            // Everlasting flameflower fix.
            FlameFruit disabledFlameflower = newHarvestable as FlameFruit;
            if (disabledFlameflower != null)
            {
                // Disable benefits until its picked.
                disabledFlameflower.RemoveBenefitsTimeoutAlarm();
            }
            else
            {
                LifeFruit lifeFruit = newHarvestable as LifeFruit;
                if (lifeFruit != null)
                {
                    // Life fruit starts its pulsing effect as soon as it grows.
                    lifeFruit.StartVfxPulsing();
                }
            }

            // No fridge freshness for produce that is not fap or doesn't go in the fridge.
            if (newHarvestable is Ingredient)
            {
                // A fish counts as fresh only if a fishing sim is recorded on it; every other
                // ingredient starts fresh.
                if (newHarvestable is Fish)
                {
                    ((Fish)newHarvestable).IsFresh = (((Fish)newHarvestable).FishingSim != null);
                }
                else
                {
                    ((Ingredient)newHarvestable).IsFresh = true;
                }
            }

            // Set the harvestable items ownership to be the same as the plant.
            newHarvestable.SetOwnerLot(this.GetOwnerLot());
        }
        /// <summary>
        /// Returns 0 outside the Harvest state or once the lifetime limit is reached. Otherwise it
        /// draws a rounded Gaussian between the definition's minimum and maximum and caps it at the
        /// remaining lifetime yield. For example, a draw of 3 with a limit of 10 and 8 already
        /// yielded gives 2.
        /// </summary>
        protected int GetYield()
        {
            // Calculate yield.
            int yield = 0;
            if ((this.mGrowthState == PlantGrowthState.Harvest) && (this.CanProduceMoreHarvestables() == true))
            {
                yield = (int)Math.Round(RandomUtil.RandomFloatGaussianDistribution(this.PlantDef.NumHarvestablesMin, this.PlantDef.NumHarvestablesMax));
                // Check to see if harvestable yield pushes over the lifetime yield for the plant.
                if ((this.mLifetimeHarvestablesYielded + yield) > this.PlantDef.NumLifetimeHarvestables)
                {
                    // Only allow the number of harvestables to create that will keep us under the lifetime yield.
                    yield = (this.PlantDef.NumLifetimeHarvestables - this.mLifetimeHarvestablesYielded);
                }
            }
            return yield;
        }
        /// <summary>
        /// Appends to the list passed in rather than replacing it, so callers pass an empty list.
        /// </summary>
        protected virtual void GetEmptyContainmentSlots(ref List<Slot> emptyContainmentSlots)
        {
            Slot[] slots = this.GetContainmentSlots();
            foreach (Slot slot in slots)
            {
                if (this.GetContainedObject(slot) == null)
                {
                    emptyContainmentSlots.Add(slot);
                }
            }
        }
        /// <summary>
        /// Creates up to yield harvestables in empty slots, stopping when slots or yield run out;
        /// for example, a yield of 5 with 3 empty slots creates 3. Mushrooms fill slots in list
        /// order, other plants in random order. The timeout alarm is armed only if at least one
        /// harvestable was created.
        /// </summary>
        protected void CreateHarvestablesLoop(int yield, ref List<Slot> emptyContainmentSlots)
        {
            int j = 0;

            // Every plant must have enough mushrooms to tile around the base.
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                // When GameUtils reports ProductVersion.EP7 installed, a mushroom's yield is
                // replaced by its per-plant count, or by 3 when that count is 0, ignoring the
                // value from GetYield.
                if (Plant.IsMushroom(this.Seed))
                {
                    if (mNumberOfShroomsPerPlant == 0)
                    {
                        yield = 3;
                    }
                    else
                    {
                        yield = mNumberOfShroomsPerPlant;
                    }
                }
            }

            bool addTimeout = false;
            while (emptyContainmentSlots.Count > 0 && yield > 0)
            {
                Slot harvestSlot;

                if (Plant.IsMushroom(this.Seed))
                {
                    // Mushrooms take slots in order from the front of the list. Each pick is
                    // removed from the list, so the front entry is always the next free slot.
                    harvestSlot = emptyContainmentSlots[j];
                }
                else
                {
                    harvestSlot = RandomUtil.GetRandomObjectFromList<Slot>(emptyContainmentSlots);
                }

                // Any failure to create a harvestable ends the loop, leaving the remaining slots
                // empty.
                GameObject newObject = this.CreateHarvestableAndParentToSelf(harvestSlot) as GameObject;
                // No harvests if the widget immediately kills it.
                if (newObject == null)
                {
                    break;
                }
                // Marks the object as growing on the plant; HarvestHarvestable removes this again
                // when it is picked.
                newObject.AddComponent<HarvestableComponent>();
                this.PostCreateHarvestable(newObject);
                // Add event that this plant has grown a harvestable for eval.
                foreach (SimDescription simDescription in this.mSimsWhoHelpedGrow)
                {
                    Sim actor = simDescription.CreatedSim;
                    if (actor != null)
                    {
                        // Every sim who helped grow the plant and currently exists in the world
                        // gets the grew-harvestable event for each new object.
                        EventTracker.SendEvent(EventTypeId.kGrewHarvestable, actor, newObject);
                    }
                }
                addTimeout = true;
                // Removing the used slot means a slot is never filled twice.
                emptyContainmentSlots.Remove(harvestSlot);
                yield--;
                // Harvestables on auto-grow lots do not count toward the lifetime limit, so such
                // plants never become barren that way.
                if (PlantHelper.IsLotAutoPlantGrow(this.LotCurrent) == false)
                {
                    this.mLifetimeHarvestablesYielded++;
                }
            }
            if (addTimeout == true)
            {
                // The timeout is a uniform random number of days between the definition's minimum
                // and maximum; when it fires, DeleteHarvestables clears the plant.
                float harvestStateTimeoutInDays = RandomUtil.GetFloat(this.PlantDef.HarvestStateDurationMin, this.PlantDef.HarvestStateDurationMax);
                this.AddHarvestStateTimeoutAlarm(harvestStateTimeoutInDays, TimeUnit.Days);
            }
        }
        /// <summary>
        /// Leafless or dormant plants and a yield of 0 create nothing; otherwise the empty slots
        /// are gathered, filled, and the plant's effects are started.
        /// </summary>
        public virtual void CreateHarvestables()
        {
            if ((this.mLeaflessState == true) || (this.mDormant == true))
            {
                return;
            }
            int yield = this.GetYield();
            if (yield <= 0)
            {
                return;
            }
            List<Slot> emptyContainmentSlots = new List<Slot>();
            this.GetEmptyContainmentSlots(ref emptyContainmentSlots);
            this.CreateHarvestablesLoop(yield, ref emptyContainmentSlots);
            this.StartVFX();
        }
		/// <summary>
		/// Only acts in the Harvest state. While the lifetime limit allows more, mushrooms go back
		/// to Mycelium and other plants to Mature. Once it is used up, the plant becomes barren and
		/// dead, and the barren flag keeps this from happening twice.
		/// </summary>
		private void SetGrowthStateFromHarvestToNext()
		{
			if (this.mGrowthState == PlantGrowthState.Harvest)
			{
				if (this.CanProduceMoreHarvestables() == true)
				{
					if (HarvestPlant.IsMushroom(this.Seed))
					{
						this.SetGrowthState(PlantGrowthState.Mycelium);
					}
					else
					{
						this.SetGrowthState(PlantGrowthState.Mature);
					}
				}
				else if (this.mBarren == false)
				{
                    this.mBarren = true;
                    this.SetDead();
				}
			}
		}
        /// <summary>
        /// Replaces any pending timeout, so a plant never has more than one; the new alarm calls
        /// DeleteHarvestables and is persisted with the save.
        /// </summary>
        private void AddHarvestStateTimeoutAlarm(float duration, TimeUnit unit)
        {
            if (this.mHarvestStateTimeoutAlarm != AlarmHandle.kInvalidHandle)
            {
                this.RemoveAlarm(this.mHarvestStateTimeoutAlarm);
            }
            this.mHarvestStateTimeoutAlarm = this.AddAlarm(duration, unit, new AlarmTimerCallback(this.DeleteHarvestables), "FadeOutHarvestablesAlarm: " + ToString(), AlarmType.AlwaysPersisted);
        }
        public void RemoveHarvestStateTimeoutAlarm()
        {
            // Resets the handle to kInvalidHandle so AddHarvestStateTimeoutAlarm sees no pending
            // alarm.
            RemoveAlarm(this.mHarvestStateTimeoutAlarm);
            mHarvestStateTimeoutAlarm = AlarmHandle.kInvalidHandle;
        }
        protected bool HasHarvestables()
        {
            // True only for a living, non-barren plant in the Harvest state; it does not check
            // whether any slot is actually filled.
            bool hasHarvestables = ((this.GrowthState == PlantGrowthState.Harvest) && (this.Alive == true) && (this.Barren == false));
            return hasHarvestables;
        }
        public virtual float GetHarvestDuration(Sim sim)
        {
            // Derived from kHarvestInteractionTuning for this sim, with 1 as the second argument;
            // subclasses may override it.
            return kHarvestInteractionTuning.GetDuration(sim, 1f);
        }
        protected virtual void UpdateGardeningSkillJournal(Skills.Gardening gardeningSkill, PlantDefinition harvestPlantDef, List<GameObject> objectsHarvested)
        {
            // Records one harvest per object with its quality bucket; each object is expected to
            // have a Plantable part. For mushroom plants, the selected actor's collecting skill
            // also records each object.
            foreach (GameObject gameObj in objectsHarvested)
            {
                gardeningSkill.Harvested(Plant.GetQuality(gameObj.Plantable.QualityLevel), harvestPlantDef);
				if (Plant.IsMushroom(Seed))
				{
					Collecting collectingSkill = PlumbBob.SelectedActor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
					if (collectingSkill != null)
					{
						bool qualityChanged;
						collectingSkill.Collected(gameObj as Ingredient, out qualityChanged);
					}
				}
            }
        }
        #region DebugText
        private string DebugAssertText()
        {
            // Builds a multi-line description of the plant's identity, position and state; the lot
            // lines are added only when the plant is on a lot.
            StringBuilder debugText = new StringBuilder();
            debugText.Append("\n Plant: " + this);
            debugText.Append("\n Plant Name: " + this.PlantDef.Name);
            debugText.Append("\n Position: " + this.Position);
            debugText.Append("\n GrowthState: " + this.mGrowthState);
            debugText.Append("\n HasBeenDestroyed: " + this.HasBeenDestroyed);
            debugText.Append("\n Alive: " + this.Alive);
            if (this.LotCurrent != null)
            {
                debugText.Append("\n Lot: " + this.LotCurrent);
                debugText.Append("\n Lot Name: " + this.LotCurrent.Name);
                debugText.Append("\n Lot Address: " + this.LotCurrent.Address);
            }
            return debugText.ToString();
        }
		#endregion
		#endregion
    }
}
