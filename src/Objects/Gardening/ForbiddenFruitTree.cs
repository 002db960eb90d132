/*
 * Gives a forbidden fruit tree a single harvest interaction that yields either a plant Sim baby or
 * a normal fruit harvest. OnStartup registers HarvestPlantSim, whose Definition only offers it on
 * a live, fertile tree in the Harvest state. Run routes the Sim, re-checks the harvest test,
 * cancels the harvest timeout alarm and then takes one of two branches. The baby branch builds the
 * child through GetNewBorn, and the fruit branch delegates to DoHarvest. Both play their animation
 * through a state machine whose dummy IK object is kept in mDummyIk so Cleanup can destroy it.
 * After either branch the tree destroys itself.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.UI;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class ForbiddenFruitTree : HarvestPlant
    {
        #region Plant
        /// <summary>
        /// Called when the object is loaded from a gameor placed via BuildBuy.
        /// </summary>
        public override void OnStartup()
        {
            // The base startup runs first so the harvest interaction is added on top of whatever
            // the base plant registers.
            base.OnStartup();

            AddInteraction(HarvestPlantSim.Singleton);
        }
        #endregion Plant

        /// <summary>
        /// Adds nothing of its own; post-harvest handling is entirely the base plant's.
        /// </summary>
        public override void PostHarvest()
        {
            base.PostHarvest();
        }

        /// <summary>
        /// The one fruit containment slot this tree checks; the cast value is the slot's hash.
        /// </summary>
        private static Slot kForbiddenFruitSlot = (Slot)2820733094u;

        /// <summary>
        /// Reports the fruit slot as empty when nothing is attached to it. Once it holds an object,
        /// the decision passes to the base plant's own slot logic.
        /// </summary>
        protected override void GetEmptyContainmentSlots(ref List<Slot> emptyContainmentSlots)
        {
            // Only add check one kind of fruit slot
            // Assume no other containment slots exist on this class.
            IGameObject content = GetContainedObject(kForbiddenFruitSlot);

            if (content == null)
            {
                emptyContainmentSlots.Add(kForbiddenFruitSlot);
            }
            else
            {
                base.GetEmptyContainmentSlots(ref emptyContainmentSlots);
            }
        }

        /// <summary>
        /// Harvest forbidden fruit.
        /// </summary>
        public sealed class HarvestPlantSim : Interaction<Sim, HarvestPlant>
        {
            private const string sLocalizationKey = "Gameplay/Objects/Gardening/HarvestPlant/HarvestPlantSim";

            /// <summary>
            /// Kept as a field rather than a local so Cleanup can destroy the dummy IK soil even
            /// when Run stops early or is cancelled.
            /// </summary>
            private Soil mDummyIk;

            [Tunable, TunableComment("Chance to have a Plant Sim baby")]
            private static float kChanceToHavePlantSimBaby = 1.0f;

            /// <summary>
            /// One shared definition instance, registered by OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Debug Localization
            /// <summary>
            /// Returns a localized string.
            /// This function is just a wrapper for Localization.LocalizeString(string, params object[])
            /// </summary>
            /// <param name="name">name of the string within this interaction's localization key</param>
            /// <param name="parameters"></param>
            /// <returns></returns>
            private static string LocalizeString(string name, params object[] parameters)
            {
                // Prefixes the name with this interaction's key, e.g. "AdoptPlantSimNamePrompt"
                // becomes ".../HarvestPlantSim:AdoptPlantSimNamePrompt".
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            #endregion Debug Localization

            /// <summary>
            /// Called when interaction has be abandoned or completed.
            /// </summary>
            public override void Cleanup()
            {
                // Destroys the dummy IK created by either branch of Run and clears the reference
                // so a second Cleanup does nothing.
                if (mDummyIk != null)
                {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }

                base.Cleanup();
            }

            #region Baby spawning
            /// <summary>
            /// Trait pool for high-quality trees. GetNewBorn draws two different entries, so each
            /// pool needs at least two distinct traits.
            /// </summary>
            [Tunable]
            [TunableComment("Good Traits")]
            public static TraitNames[] kGoodTraits = new TraitNames [] {TraitNames.GreenThumb, TraitNames.LovesTheOutdoors, TraitNames.Athletic};

            [Tunable]
            [TunableComment("Normal Traits")]
            public static TraitNames[] kNormalTraits = new TraitNames [] { TraitNames.CouchPotato, TraitNames.Brave, TraitNames.Friendly };

            [Tunable]
            [TunableComment("Evil Traits")]
            public static TraitNames[] kEvilTraits = new TraitNames [] { TraitNames.Evil, TraitNames.DislikesChildren, TraitNames.Grumpy };

            private Sim GetNewBorn()
            {
                Sim newBorn = null;
                // Saving stays blocked until EnableSave at the end, while the baby is only partly
                // built and not yet hidden.
                Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");

                SimDescription resultBaby;

                CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                // The acting Sim is the only parent passed in; the gender comes from a coin flip.
                resultBaby = Genetics.MakePlantSimBaby(Actor.SimDescription, gender, 100f, new System.Random());

                // The baby takes the harvester's last name; the first name comes from a dialog.
                resultBaby.LastName = Actor.LastName;
                string pName = string.Empty;
                if (gender == CASAgeGenderFlags.Male)
                {
                    pName = StringInputDialog.Show(LocalizeString("AdoptPlantSimBoyNameTitle", new object[0]),
                        LocalizeString("AdoptPlantSimNamePrompt", new object[] { Actor }), string.Empty,  Sims3.UI.CAS.CASBasics.GetMaxNameLength(),
                        (StringInputDialog.Validation)4);
                }
                else
                {
                    pName = StringInputDialog.Show(LocalizeString("AdoptPlantSimGirlNameTitle", new object[0]),
                        LocalizeString("AdoptPlantSimNamePrompt", new object[] { Actor }), string.Empty, Sims3.UI.CAS.CASBasics.GetMaxNameLength(),
                        (StringInputDialog.Validation)4);
                }
                // If the player leaves the dialog empty or cancels it, a random given name for the
                // household's home world is used instead.
                if (!string.IsNullOrEmpty(pName))
                {
                    resultBaby.FirstName = pName;
                }
                else
                {
                    resultBaby.FirstName = SimUtils.GetRandomGivenName(resultBaby.IsMale, Actor.Household.GetHomeWorld());
                }

                // Two random visible traits are dropped here so the two quality-based traits added
                // below take their place.
                Trait resultTrait = resultBaby.TraitManager.GetRandomVisibleElement();
                resultBaby.TraitManager.RemoveElement(resultTrait.Guid); 

                resultTrait = resultBaby.TraitManager.GetRandomVisibleElement();
                resultBaby.TraitManager.RemoveElement(resultTrait.Guid);

                List<TraitNames> possibleTraits;
                // The tree's quality picks the pool: 8 or more gives good traits, 4 or less gives
                // evil traits, and 5 to 7 gives normal traits. For example, a quality of 6 draws
                // from kNormalTraits.
                Quality quality = Plant.GetQuality(Target.QualityLevel);
                if ((int)quality >= 8)
                {
                    possibleTraits = new List<TraitNames>(ForbiddenFruitTree.HarvestPlantSim.kGoodTraits);
                }
                else if ((int)quality <= 4)
                {
                    possibleTraits = new List<TraitNames>(ForbiddenFruitTree.HarvestPlantSim.kEvilTraits);
                }
                else
                {
                    possibleTraits = new List<TraitNames>(ForbiddenFruitTree.HarvestPlantSim.kNormalTraits);
                }

                TraitNames resultTraitName = RandomUtil.GetRandomObjectFromList(possibleTraits);
                resultBaby.TraitManager.AddElement(resultTraitName);
                // Removing the first pick from the local copy guarantees the second trait differs
                // from it; the tunable array itself is untouched.
                possibleTraits.Remove(resultTraitName);

                resultTraitName = RandomUtil.GetRandomObjectFromList(possibleTraits);
                resultBaby.TraitManager.AddElement(resultTraitName);

                // The baby is linked as the harvester's child and added to the household before it
                // is instantiated.
                Actor.Genealogy.AddChild(resultBaby.Genealogy);
                Actor.Household.Add(resultBaby);
                newBorn = resultBaby.Instantiate(Vector3.Empty);
                newBorn.GreetSimOnLot(Actor.LotCurrent);
                Vector3 newPos = Actor.Position;
                // The new Sim is placed 100 units below the harvester and fully hidden, so it
                // stays unseen until Run calls MakeBabyVisible during the animation.
                newPos.y -= 100f;
                newBorn.SetPosition(newPos);
                Pregnancy.TotallyHideBaby(newBorn);
                newBorn.OccultManager.AddOccultType(OccultTypes.PlantSim, false, false, false);

                Gameflow.Singleton.EnableSave(this);
                return newBorn;
            }
            #endregion
            protected override bool Run()
            {
                // Routing and the in-use check come first; if either fails, Run falls through to
                // return false.
                if (Target.RouteSimToMeAndCheckInUse(Actor))
                {
                    // Re-runs the harvest test after routing, since the plant may have changed
                    // while the Sim walked over.
                    if (HarvestPlant.HarvestTest(Target, Actor))
                    {
                        // cancel harvest timer
                        Target.RemoveHarvestStateTimeoutAlarm();

                        StandardEntry();
                        // standard entry ensures this isn't null
                        BeginCommodityUpdates();

                        Soil dummyIK = null;
                        StateMachineClient dummyStateMachine = null;

                        // The baby branch needs a user-directed interaction, a young adult or
                        // older Sim, fewer than 8 household members counting pregnancies, and a
                        // passed random roll. For example, a household of 7 can still gain a baby,
                        // but a household of 8 always takes the fruit branch.
                        if (!Autonomous && Actor.SimDescription.YoungAdultOrAbove &&
                            Actor.Household.NumActorMembersCountingPregnancy < 8 &&
                            RandomUtil.RandomChance01(kChanceToHavePlantSimBaby))
                        {
                            // create dummy IK and object for animations
                            dummyStateMachine = Target.CreateStateMachine(Actor, out dummyIK);
                            // check if we've got a dummyIK for the plant
                            mDummyIk = dummyIK;

                            Sim newBorn = GetNewBorn();

                            // The harvester and the baby start with a forced Friend long-term
                            // relationship.
                            Relationship relation = Relationship.Get(Actor, newBorn, true);
                            relation.LTR.ForceChangeState(LongTermRelationshipTypes.Friend);

                            // Any pending bridge origin request is fired once and then dropped.
                            if (newBorn.BridgeOrigin != null)
                            {
                                newBorn.BridgeOrigin.MakeRequest();
                                // Stop tracking it.
                                newBorn.BridgeOrigin = null;
                            }

                            // The animation plays only if a state machine was created; the baby is
                            // still created, related and carried without it.
                            if (dummyStateMachine != null)
                            {
                                // The harvestable object here serves only as an animation actor
                                // and is removed and destroyed after the exit state.
                                IGameObject fruitObject = GlobalFunctions.CreateObjectOutOfWorld("plantSimHarvestable",
                                    ProductVersion.EP9, "Sims3.Gameplay.Core.Null");

                                dummyStateMachine.SetActor("harvestable", fruitObject);
                                dummyStateMachine.SetActor("y", newBorn);

                                dummyStateMachine.EnterState("x", "Enter Standing");

                                // It has to be planted so the plant sim baby animation works correctly.
                                Target.SetGrowthState(PlantGrowthState.Planted);

                                dummyStateMachine.RequestState("x", "HaveAPlantSimBaby");

                                // The baby becomes visible between the birth and exit animation
                                // states, so it appears as the animation reveals it.
                                Pregnancy.MakeBabyVisible(newBorn);
                                dummyStateMachine.RequestState("x", "Exit Standing");

                                fruitObject.RemoveFromWorld();
                                fruitObject.Destroy();
                            }
                            // Only a selectable harvester triggers the doll delivery to the
                            // household. The baby is carried in either case.
                            if (Actor.IsSelectable)
                            {
                                OccultImaginaryFriend.DeliverDollToHousehold(new List<Sim>(new Sim[] { newBorn }));
                            }
                            ChildUtils.CarryChild(Actor, newBorn, true);

                            EventTracker.SendEvent(EventTypeId.kBornFromTheSoil, newBorn);
                        }
                        else
                        {
                            // create dummy IK and object for animations
                            dummyStateMachine = Target.CreateStateMachine(Actor, out dummyIK);
                            // check if we've got a dummyIK for the plant
                            mDummyIk = dummyIK;

                            // The flag starts true and stays true for Sims outside the active
                            // household. In the active household it is true only if some member's
                            // gardening skill reports a harvest; for example, a household where
                            // nobody has harvested passes false to DoHarvest.
                            bool firstHarvest = true;
                            if (Actor.IsInActiveHousehold)
                            {
                                firstHarvest = false;
                                // check if anyone has had a successful harvest
                                foreach (SimDescription sim in Actor.Household.SimDescriptions)
                                {
                                    Sims3.Gameplay.Skills.Gardening gardenSkill = sim.SkillManager.GetSkill<Sims3.Gameplay.Skills.Gardening>(SkillNames.Gardening);
                                    if (gardenSkill != null && gardenSkill.HasHarvested())
                                    {
                                        firstHarvest = true;
                                        break;
                                    }
                                }
                            }

                            // Use the create object to just visualize the fruit in
                            //  the animation.  We'll never add it to the world
                            //  because we deliver items immediately.
                            IGameObject fruitObject;
                            fruitObject = GlobalFunctions.CreateObjectOutOfWorld("plantForbiddenFruit",
                                ProductVersion.EP9, "Sims3.Gameplay.Core.Null");

                            // Without a state machine the fruit animation is skipped, but the
                            // harvest itself still happens.
                            if (dummyStateMachine != null)
                            {
                                dummyStateMachine.SetActor("harvestable", fruitObject);

                                dummyStateMachine.EnterState("x", "Enter Standing");

                                dummyStateMachine.RequestState("x", "HaveAFruit");
                            }

                            // DoHarvest delivers the items; setting the Planted state afterwards
                            // comes before the exit animation state.
                            Target.DoHarvest(Actor, firstHarvest, null);
                            Target.SetGrowthState(PlantGrowthState.Planted);

                            if (dummyStateMachine != null)
                            {
                                dummyStateMachine.RequestState("x", "Exit Standing");
                            }

                            fruitObject.RemoveFromWorld();
                            fruitObject.Destroy();
                        }

                        EndCommodityUpdates(true);
                        StandardExit();

                        // Every completed harvest, baby or fruit, removes and destroys the tree,
                        // so each tree can be harvested only once.
                        Target.RemoveFromWorld();
                        Target.Destroy();

                        return true;
                    }
                }
                // Reached only when routing or the harvest test fails; nothing has been entered or
                // changed by then.
                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, HarvestPlant, HarvestPlantSim>
            {
                /// <summary>
                /// Zombies are refused outright. The definition is typed on HarvestPlant, so it
                /// also checks that the target really is a ForbiddenFruitTree that is in the
                /// Harvest state, alive and not barren.
                /// </summary>
                protected override bool Test(Sim a, HarvestPlant target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsZombie)
                    {
                        return false;
                    }
                    else
                    {
                        // ensure our target is of the right type
                        return (target is ForbiddenFruitTree &&
                            HarvestPlant.HarvestTest(target, a) &&
                            target.GrowthState == PlantGrowthState.Harvest && target.Alive && !target.Barren);
                    }
                }
            }
        }
    }
}
