/*
 * Adds the cat hunting interactions to prey objects: minor pets, beetle jigs, fish and failure
 * trinkets. The component stores the state shared by those interactions for one object: its
 * PreyData, the catcher's id and name, and whether it has been caught and presented. StalkForPrey
 * wanders and sniffs, spawns prey near the cat and pushes CatchPrey as a continuation. CatchPrey
 * hides a jig over the prey, stalks, then ends by eating it, keeping it in the cat's inventory
 * with the catcher recorded, or a failure outcome; a kept catch may be followed by a pushed
 * PresentTo. GoCatchPrey lets a Sim send a cat hunting, and LocatePrey marks matching prey on the
 * map.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.Objects.Gardening;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Implements IViewableBase so that other Sims can view an object once a cat has caught it, and
    /// holds the nested interactions that act on objects carrying this component.
    /// </summary>
    public class CatHuntingComponent : StaticObjectComponent, IViewableBase
    {
        #region localization helper
        /// <summary>
        /// Prefix for every key this file localizes through LocalizeString, which appends the short
        /// name; for example "PresentTo" becomes this prefix followed by "PresentTo".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/ObjectComponents/CatHuntingComponent:";
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }
        #endregion

        #region Tunables
        /// <summary>
        /// Index 0 is read as the minimum viewing distance and index 1 as the maximum by the
        /// IViewable properties below, so the array must keep at least two entries in that order.
        /// </summary>
        [Tunable, TunableComment("Min/Max Distance at which the Sim will view the hunted prey. Positive float.")]
        public static float[] kMinMaxDistanceToView = new float[] {2f, 3f};

        [Tunable, TunableComment("Number of sim minutes prey maptags stay visible after cat does Locate Prey Interaction.")]
        public static int kMinsUntilMaptagsFade = 60;

        /// <summary>
        /// Object names handed to GlobalFunctions.CreateObject by DoFailureObjectOutcome; one entry
        /// is picked at random each time a hunt ends with a failure object instead of prey.
        /// </summary>
        public static readonly string[] kFailureObjects = new string[] { "catHuntColorfulFeather", "catHuntSnakeSkinPiece", "catHuntMapleLeaf", "catHuntWorthlessChipBag" };

        #endregion

        #region PreyData
        /// <summary>
        /// Prey tuning row extended with the prey type and rarity that the catch and spawn rolls
        /// branch on. The three public parse entry points turn minor pet, insect and fish rows into
        /// one PreyType and one MinorPetRarity scale, then share the private overload that stores
        /// them.
        /// </summary>
        public class PreyData : HuntingObjectData
        {
            private CatHuntingSkill.PreyType mPreyType;
            private MinorPetRarity mRarity;

            public CatHuntingSkill.PreyType PreyType { get { return mPreyType; } }
            public MinorPetRarity Rarity { get { return mRarity; } }

            /// <summary>
            /// Maps the minor pet family to a prey type; Bird, Lizard, Snake and Turtle map
            /// directly, and every other family, including rodents, falls to Rodent.
            /// </summary>
            public void ParseRow(XmlDbRow dr, MinorPetRarity rarity, MinorPetTypes minorPetType)
            {
                CatHuntingSkill.PreyType preyType;
                switch (minorPetType)
                {
                    case MinorPetTypes.Bird:
                        preyType = CatHuntingSkill.PreyType.Bird;
                        break;
                    case MinorPetTypes.Lizard:
                        preyType = CatHuntingSkill.PreyType.Lizard;
                        break;
                    case MinorPetTypes.Snake:
                        preyType = CatHuntingSkill.PreyType.Snake;
                        break;
                    case MinorPetTypes.Turtle:
                        preyType = CatHuntingSkill.PreyType.Turtle;
                        break;
                    default:
                        preyType = CatHuntingSkill.PreyType.Rodent;
                        break;
                }

                ParseRow(dr, rarity, preyType);
            }

            /// <summary>
            /// Insect rows are always treated as beetles. The insect rarity is translated to the
            /// minor pet scale so the catch roll compares a single enum: ExtraRare becomes
            /// ExtraordinarilyUnusual, while Common and any unlisted value become Common.
            /// </summary>
            public void ParseRow(XmlDbRow dr, InsectRarity insectRarity)
            {
                MinorPetRarity rarity;
                switch (insectRarity)
                {
                    case InsectRarity.Uncommon:
                        rarity = MinorPetRarity.Uncommon;
                        break;
                    case InsectRarity.Rare:
                        rarity = MinorPetRarity.Rare;
                        break;
                    case InsectRarity.ExtraRare:
                        rarity = MinorPetRarity.ExtraordinarilyUnusual;
                        break;
                    case InsectRarity.Common:
                    default:
                        rarity = MinorPetRarity.Common;
                        break;
                }
                ParseRow(dr, rarity, CatHuntingSkill.PreyType.Beetle);
            }

            /// <summary>
            /// Reads the "Rarity" column of a fish row; when it is missing or does not parse,
            /// TryParseEnum leaves the Common default that is passed in.
            /// </summary>
            public void ParseFishRow(XmlDbRow dr)
            {
                MinorPetRarity rarity;
                ParserFunctions.TryParseEnum<MinorPetRarity>(dr["Rarity"], out rarity, MinorPetRarity.Common);
                ParseRow(dr, rarity, CatHuntingSkill.PreyType.Fish);
            }

            /// <summary>
            /// The inherited ParseRow(dr) runs first to fill the skill range and weight fields,
            /// then the derived type and rarity are stored on top.
            /// </summary>
            private void ParseRow(XmlDbRow dr, MinorPetRarity rarity, CatHuntingSkill.PreyType preyType)
            {
                ParseRow(dr);
                mPreyType = preyType;
                mRarity = rarity;
            }
        }
        #endregion

        #region CatHuntingModelState enum
        /// <summary>
        /// Visual state passed to UpdateVisualState on the prey as it moves between a cat's mouth,
        /// an inventory and the world. It is backed by a byte, so the values must stay within 0 to
        /// 255.
        /// </summary>
        public enum CatHuntingModelState : byte
        {
            Carried = 0,
            InInventory = 1,
            InWorld = 2,
            Hunting = 3,
            Bitten = 4,
            Unconscious = 5,
            Full = 6,
            Opaque = 7
        }
        #endregion

        public override Type BaseType
        {
            get { return typeof (CatHuntingComponent); }
        }

        /// <summary>
        /// SimDescriptionId of the Sim that caught this object. It stays zero until SetCatcher
        /// runs, and IsViewable treats zero as "nobody caught it".
        /// </summary>
        private ulong mCatcherId;
        /// <summary>
        /// First name of the catcher, passed as the parameter of the view notification in OnView.
        /// </summary>
        private string mCatcherName = string.Empty;
        /// <summary>
        /// Set once a PresentTo run reaches its reaction step. PresentTo's test refuses a second
        /// presentation while it is true, and the debug interaction clears it.
        /// </summary>
        private bool mHasBeenPresented = false;

        /// <summary>
        /// Type, rarity and skill range of this prey. The one-argument constructor leaves it null,
        /// and CatchPrey's test rejects targets without it.
        /// </summary>
        public CatHuntingComponent.PreyData mPreyData;
        public bool IsUnconscious;
        /// <summary>
        /// Set by SetCatcher. PresentTo requires it before the object can be presented, and
        /// CatchPrey refuses to hunt objects that already have it.
        /// </summary>
        public bool HasBeenCaught;

        #region CTOR

        private CatHuntingComponent()
        {

        }

        public CatHuntingComponent(GameObject o)
            : base(o)
        {
            mHasBeenPresented = false;
        }

        /// <summary>
        /// Used when the prey data is known at creation; the other public constructor leaves
        /// mPreyData null, so such an owner cannot be the target of a normal CatchPrey.
        /// </summary>
        public CatHuntingComponent(GameObject o, PreyData preyData)
            : base(o)
        {
            mPreyData = preyData;
            mHasBeenPresented = false;
        }
        #endregion

        #region StaticObjectComponent Overrides

        /// <summary>
        /// Registers the world interactions on the owner. Failure trinkets (CatHuntFailureObject)
        /// get no eat interaction. PresentTo and DropSomewhere are added as inventory interactions
        /// only when the owner has an item component, which is what lets them run from a cat's
        /// inventory.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            Owner.AddInteraction(PresentTo.Singleton);
            Owner.AddInteraction(CatchPrey.Singleton);
            Owner.AddInteraction(ViewObjects.Singleton);
            Owner.AddInteraction(PetPutInInventory.Singleton);

            if (!(Owner is CatHuntFailureObject))
            {
                Owner.AddInteraction(PetEatPrey.Singleton);
            }

            if (Owner.ItemComp != null)
            {
                Owner.AddInventoryInteraction(PresentTo.Singleton);
                Owner.AddInventoryInteraction(DropSomewhere.Singleton);
            }
        }

        /// <summary>
        /// Undoes OnStartup by interaction type, repeating the failure-object check so that the eat
        /// interaction is removed only from owners that received it.
        /// </summary>
        public override void Dispose()
        {
            Owner.RemoveInteractionByType(PresentTo.Singleton);
            Owner.RemoveInteractionByType(DropSomewhere.Singleton);
            Owner.RemoveInteractionByType(CatchPrey.Singleton);
            Owner.RemoveInteractionByType(ViewObjects.Singleton);

            Owner.RemoveInteractionByType(PetPutInInventory.Singleton);

            if (!(Owner is CatHuntFailureObject))
            {
                Owner.RemoveInteractionByType(PetEatPrey.Singleton);
            }

            base.Dispose();
        }

        /// <summary>
        /// Exposes the debug interaction that clears the presented flag, so PresentTo can be tested
        /// again on the same object.
        /// </summary>
        public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);

            debugInteractions.Add(DEBUG_SetAsNotPresented.Singleton);
        }

        #endregion

        #region IViewable interface

        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        public string GetViewInteractionName(Sim actor)
        {
            return ViewObjects.DefaultInteractionName;
        }

        /// <summary>
        /// Sims viewing a caught object route to the owner itself.
        /// </summary>
        public GameObject GetViewRouteTarget()
        {
            return mScriptObject;
        }

        public float MinDistanceFromObjectToView
        {
            get { return kMinMaxDistanceToView[0]; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return kMinMaxDistanceToView[1]; }
        }

        /// <summary>
        /// Only an object with a recorded catcher can be viewed; before SetCatcher runs, mCatcherId
        /// is zero and viewing is refused.
        /// </summary>
        public bool IsViewable(Actors.Sim viewingSim)
        {
            return mCatcherId != 0;
        }

        public void OnView(Sim viewingSim)
        {
            // Shows the view notification only for a selectable viewer, naming the catcher through
            // mCatcherName.
            viewingSim.ShowTNSIfSelectable(TNSNames.ViewCaughtPrey, null, mScriptObject, new object[] { mCatcherName });
        }

        #endregion

        #region CatHuntingComponent Overrides
        /// <summary>
        /// Gate shared by PresentTo and DropSomewhere. Autonomous requests need the object to be in
        /// an inventory. Any parented object fails, so an object in a mouth or in a slot is
        /// refused. Otherwise the result is the object's unconscious state. Example: an autonomous
        /// request for prey lying on the floor returns false at the first check, even if the prey
        /// is unconscious.
        /// </summary>
        private static bool SharedPresentTest(Sim actor, ICatPrey target, bool isAutonomous)
        {
            CatHuntingComponent catHuntingComponent = target.CatHuntingComponent;
            if (catHuntingComponent == null)
            {
                return false;
            }

            //We only do the in world and carried check for non-prey types, but assume the 
            //behavior that we do for the cat hunt jigs.  Prey objects are handled in a different
            //path and we should do a InWorld/Carried check.
            if (isAutonomous && !target.InInventory)
            {
                return false;
            }

            //Added this check mostly for the Catch any interaction in the autonomous push.  
            //It's possible that we've placed the cat jig in an inventory and then picked up the fail prey.
            if (target.Parent != null) 
            {
                return false;
            }

            return target.IsUnconscious;
        }
        #endregion

        #region Public helpers
        /// <summary>
        /// Records who caught the object. PresentTo later compares mCatcherId with the presenting
        /// cat, and OnView names the catcher. A minor pet owner is also flagged as captured.
        /// </summary>
        public void SetCatcher(Sim s)
        {
            SimDescription sd = s.SimDescription;
            mCatcherId = sd.SimDescriptionId;
            mCatcherName = sd.FirstName;
            HasBeenCaught = true;

            MinorPet mp = Owner as MinorPet;
            if (mp != null)
            {
                mp.Captured = true;

            }
        }

        /// <summary>
        /// Creates a terrarium for the insect type outside the world; the caller must position it
        /// and call AddToWorld. It returns null when creation fails or the object is not an
        /// ICatPrey.
        /// </summary>
        private static ICatPrey CreateTerrarium(Objects.Insect.InsectType insectType)
        {
            Objects.Insect.InsectInitParameters initObj = new Objects.Insect.InsectInitParameters(insectType);
            ICatPrey prey = GlobalFunctions.CreateObjectOutOfWorld("TerrariumInsect", null, initObj) as ICatPrey;
            return prey;
        }

        /// <summary>
        /// Same as CreateTerrarium but creates the huntable insect jig that StalkForPrey spawns for
        /// beetle prey; it is placed later by PlacePrey.
        /// </summary>
        private static ICatPrey CreateInsectJig(Objects.Insect.InsectType insectType)
        {
            Objects.Insect.InsectInitParameters initObj = new Objects.Insect.InsectInitParameters(insectType);
            ICatPrey prey = GlobalFunctions.CreateObjectOutOfWorld("InsectJig", null, initObj) as ICatPrey;
            return prey;
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Scales every entry of a tuned chance pair by the AlphaPet multiplier, or by 1 without
        /// that trait, and returns a new array so the tunable itself is untouched. For example,
        /// {20, 80} with a multiplier of 1.25 becomes {25, 100}. The result is not capped here.
        /// </summary>
        private static float[] GetTraitAdjustedChance(Sim actor, int[] chanceInput)
        {
            float[] output = new float[chanceInput.Length];
            float multiplier = 1.0f;
            if (actor.TraitManager.HasElement(TraitNames.AlphaPet))
            {
                multiplier = TraitTuning.AlphaPetTraitHuntingSkillMultiplier;
            }

            for (int i = 0; i < chanceInput.Length; i++)
            {
                output[i] = chanceInput[i]*multiplier;
            }

            return output;
        }
        #endregion

        #region PresentTo Interaction

        /// <summary>
        /// The cat carries a caught object to a chosen Sim, drops it within reach, and the
        /// recipient reacts well or badly, which changes their relationship. From the world, Run
        /// picks the object up itself. From an inventory, RunFromInventory first settles the
        /// recipient and takes the object out, then hands over to Run.
        /// </summary>
        private sealed class PresentTo : Interaction<Sim, ICatPrey>
        {
            [TunableComment("The distance the cat should get to the Sim before dropping the object on the ground."), Tunable]
            private static float kDistanceFromSimToPresent = 1f;

            /// <summary>
            /// Compared in squared form in Run; with the default of 10, a recipient more than 10
            /// units away after the drop gives no reaction.
            /// </summary>
            [TunableComment("The maximum distance from the prey the target needs to be in order to react. Should be greater than kDistanceFromSimToPresent"), Tunable]
            private static float kMaxDistanceForSimToReact = 10f;

            /// <summary>
            /// Used only by autonomous RunFromInventory: with probability 0.7 the highest-liking
            /// candidate keeps the gift, otherwise another candidate is picked at random.
            /// </summary>
            [TunableComment("The chance of autonomy choosing the highest LTR Sim to present to. 0.0 - 1.0"), Tunable]
            private static float kChanceOfAutonomyChooseHighestLTR = 0.7f;

            [TunableComment("The LTR gain for a positive reaction from a cat."), Tunable]
            private static float kLtrGainForPositiveReactionFromCat = 20.0f;

            [TunableComment("The LTR loss for a negative reaction from a cat."), Tunable]
            private static float kLtrLossForNegativeReactionFromCat = 10.0f;

            [Tunable, TunableComment("The LTR gain for a positive reaction from a human.")]
            private static float kLtrGainForPositiveReactionFromHuman = 20.0f;

            [TunableComment("The LTR loss for a negative reaction from a human."), Tunable]
            private static float kLtrLossForNegativeReactionFromHuman = 10.0f;

            [Tunable, TunableComment("The radius around the cat to look for valid sims.")]
            private static float kRadiusForValidSims = 10.0f;

            [TunableComment("The base chance for a human sim to pet the cat after being presented something."), Tunable]
            private static float kHumanBaseChanceToPetCat = 0.5f;

            /// <summary>
            /// Parallel to kHumanTraitModifiers: entry i applies when the recipient has trait i. A
            /// modifier array shorter than this one would make ShouldSimDoPositiveReaction index
            /// out of range.
            /// </summary>
            [TunableComment("The human traits that will get a modifier on the base chance to pet a cat"), Tunable]
            private static TraitNames[] kHumanTraits = new TraitNames[]{TraitNames.Slob , TraitNames.Snob, TraitNames.Neat};

            [Tunable, TunableComment("The modifiers that correspond to the human traits in the kHumanTraits tunable.  Must be in the same order.  -1.0 - 1.0 for each trait")]
            private static float[] kHumanTraitModifiers = new float[] {0.2f, -0.2f, -0.3f};
        
            [TunableComment("The required relationship for a sim to qualify for the high relationship modifier. -100.0 - 100.0"),Tunable]
            private static float kHumanRequiredRelationshipToQualifyForModifier = 30.0f;

            [Tunable,TunableComment("The modifier applied to the base chance, if the relationship is higher than the kHumanRequiredRelationshipToQualifyForModifier")]
            private static float kHumanRelationshipModifier = 0.3f;

            [TunableComment("The base chance for a cat sim to nuzzle the cat after being presented something."), Tunable]
            private static float kCatBaseChanceToNuzzleCat = 0.5f;

            /// <summary>
            /// Parallel to kCatTraitModifiers in the same way as the human pair; the two arrays
            /// must keep matching lengths and order.
            /// </summary>
            [Tunable, TunableComment("The cat traits that will get a modifier on the base chance to nuzzle a cat")]
            private static TraitNames[] kCatTraits = new TraitNames[]{TraitNames.FriendlyPet, TraitNames.AggressivePet};

            [Tunable, TunableComment("The modifiers that correspond to the pet traits in the kCatTraits tunable. Must be in the same order. -1.0 - 1.0 for each trait")]
            private static float[] kCatTraitModifiers = new float[] {0.2f, -0.2f};
        
            [TunableComment("The required relationship for a cat to qualify for the high relationship modifier. -100.0 - 100.0"),Tunable]
            private static float kCatRequiredRelationshipToQualifyForModifier = 30.0f;

            [Tunable,TunableComment("The modifier applied to the base chance, if the relationship is higher than the kCatRequiredRelationshipToQualifyForModifier")]
            private static float kCatRelationshipModifier = 0.3f;

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// The recipient. CatchPrey.TryPushPresentTo may set it before the interaction starts;
            /// otherwise it comes from the picker or from autonomous selection in RunFromInventory.
            /// </summary>
            public Sim mSimToPresent;

            /// <summary>
            /// Collects Sims that are acquainted or better with the cat and are toddlers or older.
            /// The first pass covers every actor on the given lot unless it is the world lot. The
            /// second pass adds any Sim within kRadiusForValidSims of the cat that was not already
            /// listed. The list is allocated only on the first add, so null means nobody qualified,
            /// which Test turns into the "NoSimsNearby" tooltip.
            /// </summary>
            private static List<Sim> GetValidSims(Sim actor, Lot lot)
            {
                List<Sim> validSims = null;

                #region Get Proper In Lot Sims
                if (!lot.IsWorldLot)
                {
                    foreach (Sim sim in lot.GetAllActors())
                    {
                        if (sim == actor)
                        {
                            continue;
                        }

                        if (Relationship.AreAcquaintedOrBetter(actor, sim) &&
                            sim.SimDescription.ToddlerOrAbove)
                        {
                            Lazy.Add<List<Sim>, Sim>(ref validSims, sim);
                        }
                    }
                }
                #endregion

                #region Get Proper Off Lot Sims
                foreach (Sim sim in Queries.GetObjects<Sim>(actor.Position, kRadiusForValidSims))
                {
                    if (Lazy.Contains<List<Sim>, Sim>(validSims, sim))
                    {
                        continue;
                    }

                    if (Relationship.AreAcquaintedOrBetter(actor, sim) &&
                        sim.SimDescription.ToddlerOrAbove)
                    {
                        Lazy.Add<List<Sim>, Sim>(ref validSims, sim);
                    }
                }
                #endregion

                return validSims;
            }

            /// <summary>
            /// Adds up the recipient's chance to react well. The base chance depends on whether the
            /// recipient is human or a cat, each matching trait adds its modifier, and liking at or
            /// above the threshold adds the relationship modifier. Example: a Slob human with
            /// liking 40 gets 0.5 + 0.2 + 0.3 = 1.0; a Snob human with liking 10 gets 0.5 - 0.2 =
            /// 0.3.
            /// </summary>
            bool ShouldSimDoPositiveReaction(Sim simToPresentTo)
            {
                #region Determine Base chances
                float baseChance = 0f;
                TraitNames[] traits;
                float[] traitModifiers;
                float relationshipRequired;
                float relationshipModifier;
                if(simToPresentTo.IsHuman)
                {
                    baseChance = kHumanBaseChanceToPetCat;
                    traits = kHumanTraits;
                    traitModifiers = kHumanTraitModifiers;
                    relationshipRequired = kHumanRequiredRelationshipToQualifyForModifier;
                    relationshipModifier = kHumanRelationshipModifier;
                }
                else
                {
                    baseChance = kCatBaseChanceToNuzzleCat;                    
                    traits = kCatTraits;
                    traitModifiers = kCatTraitModifiers;
                    relationshipRequired = kCatRequiredRelationshipToQualifyForModifier;
                    relationshipModifier = kCatRelationshipModifier;
                }
                #endregion

                #region Modify base chances from Traits
                for(int i = 0; i < traits.Length; ++i)
                {
                    if(simToPresentTo.HasTrait(traits[i]))
                    {
                        baseChance += traitModifiers[i];
                    }
                }
                #endregion

                #region Modify base chances from Relationship
                // The lookup does not create a relationship, so a recipient with no relationship
                // to the cat never gets the relationship bonus.
                Relationship rel = Actor.GetRelationship(simToPresentTo, false);
                if (rel != null && rel.CurrentLTRLiking >= relationshipRequired)
                {
                    baseChance += relationshipModifier;
                }
                #endregion

                #region Clamp The Final Chance
               MathUtils.Clamp(baseChance, 0f, 1f);
                #endregion
                // The summed value is used as a 0 to 1 probability for the roll.
                return RandomUtil.RandomChance01(baseChance);               
            }

            /// <summary>
            /// Applies the tuned liking change for the recipient's species, negating the loss value
            /// for a bad reaction. The relationship is created if it is missing. The social
            /// feedback counts as positive whenever liking did not fall; for example, a gain
            /// applied to liking that is already at its cap still reports as positive.
            /// </summary>
            private void DoLtrAdjustment(bool goodReaction)
            {
                float ltrUpdateAmount = 0.0f;

                bool isPresentingToHuman = mSimToPresent.IsHuman;
                if (goodReaction)
                {
                    ltrUpdateAmount = (isPresentingToHuman) ? kLtrGainForPositiveReactionFromHuman : kLtrGainForPositiveReactionFromCat;
                }
                else
                {
                    ltrUpdateAmount = -((isPresentingToHuman) ? kLtrLossForNegativeReactionFromHuman : kLtrLossForNegativeReactionFromCat);
                }

                Relationship rel = Relationship.Get(Actor, mSimToPresent, true);
                LongTermRelationshipTypes oldLTR = rel.CurrentLTR;
                float oldLiking = rel.CurrentLTRLiking;

                rel.LTR.UpdateLiking(ltrUpdateAmount);

                LongTermRelationshipTypes newLTR = rel.CurrentLTR;
                float newLiking = rel.CurrentLTRLiking;

                bool changeWasPositive = (newLiking >= oldLiking);

                SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, Actor, mSimToPresent, changeWasPositive, 0, oldLTR, newLTR);
            }

            /// <summary>
            /// World path. When no recipient is set yet, the picker choice becomes the recipient
            /// and the cat picks the object up. When RunFromInventory calls in, the recipient is
            /// already set and the object is already carried, so the pickup is skipped.
            /// </summary>
            protected override bool Run()
            {
                if (mSimToPresent == null)
                {
                    mSimToPresent = GetSelectedObject() as Sim;
                    if (mSimToPresent == null)
                    {
                        return false;
                    }

                    if (!PetCarrySystem.PickUp(Actor, Target))
                    {
                        return false;
                    }

                    Target.UpdateVisualState(CatHuntingModelState.Carried);
                }
                if (mSimToPresent != null && !mSimToPresent.HasBeenDestroyed)
                {
                    // Two-stage route. The first plan uses PlanForLargeInterval to cover a long
                    // distance. After arriving, the route is replanned from the cat's new position
                    // without that option to settle the final spot near the recipient.
                    Route r = Actor.CreateRoute();
                    r.DoRouteFail = true;
                    r.SetOption(Route.RouteOption.PlanForLargeInterval, true);
                    // The destination ring lies exactly kDistanceFromSimToPresent from the
                    // recipient, restricted to the recipient's current lot and room, with the cat
                    // facing them.
                    r.PlanToPointRadialRange(mSimToPresent, mSimToPresent.Position, kDistanceFromSimToPresent,
                                             kDistanceFromSimToPresent, Vector3.UnitZ, 360f, RouteDistancePreference.PreferNearestToRouteOrigin,
                                             RouteOrientationPreference.TowardsObject, mSimToPresent.LotCurrent.LotId,
                                             new int[1] {mSimToPresent.RoomId});
                    if (Actor.DoRoute(r))
                    {
                        r.SetOption(Route.RouteOption.PlanForLargeInterval, false);
                        r.PlanToPointRadialRange(mSimToPresent, mSimToPresent.Position, kDistanceFromSimToPresent,
                                             kDistanceFromSimToPresent, Vector3.UnitZ, 360f, RouteDistancePreference.PreferNearestToRouteOrigin,
                                             RouteOrientationPreference.TowardsObject, mSimToPresent.LotCurrent.LotId,
                                             new int[1] {mSimToPresent.RoomId});
                        Actor.DoRoute(r);
                    }
                }
                // The object is put down and returned to its in-world look even when routing
                // failed, so it never stays in the cat's mouth after this point.
                PetCarrySystem.PutDownOnFloor(Actor);

                Target.UpdateVisualState(CatHuntingModelState.InWorld);

                #region Abort or Reset Weights
                // An exit reason aborts before commodity updates start and before the object
                // counts as presented, so a cancelled run can be retried.
                if (Actor.HasExitReason())
                {
                    return false;
                }

                BeginCommodityUpdates();
                // The object is marked presented here, before the distance check, so a recipient
                // who has walked out of range still uses up the single presentation.
                Target.CatHuntingComponent.mHasBeenPresented = true;
                #endregion

                #region Get the Sim's Reaction    
                
                //If the target is too far away, just exit without showing a balloon or doing the interaction to react.
                if (Actor.GetDistanceToObjectSquared(mSimToPresent) > kMaxDistanceForSimToReact * kMaxDistanceForSimToReact)
                {
                    EndCommodityUpdates(true);
                    return true;
                }

                EventTracker.SendEvent(EventTypeId.kCatPresentGift, Actor, mSimToPresent);
                if (ShouldSimDoPositiveReaction(mSimToPresent))
                {
                    bool succeeded = false;

                    // A human recipient gets the auto-accepted petting social queued on the human,
                    // with the cat as actor. A cat recipient drives a nuzzle with the recipient as
                    // actor, queued on the presenting cat. In both cases liking changes only when
                    // the queue accepts the push.
                    if (mSimToPresent.IsHuman)
                    {
                        SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Pet On Floor Auto Accept", new string[0], null, false);
                        InteractionInstance giveTreatInstance = definition.CreateInstance(Actor, mSimToPresent, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous,
                                                                                          CancellableByPlayer);

                        succeeded = mSimToPresent.InteractionQueue.AddNextIfPossible(giveTreatInstance);
                    }
                    else
                    {
                        SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Nuzzle Auto Accept", new string[0], null, false);
                        InteractionInstance giveTreatInstance = definition.CreateInstance(mSimToPresent, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected),
                                                                                          Autonomous, CancellableByPlayer);
                        succeeded = Actor.InteractionQueue.AddNextIfPossible(giveTreatInstance);
                    }

                    if(succeeded)
                    {
                        DoLtrAdjustment(true);
                    }

                }
                else //negative reaction
                {
                    // On a bad reaction the recipient reacts to the object itself rather than to
                    // the cat; liking drops only when that reaction is queued.
                    InteractionInstance giveTreatInstance = Sim.ReactToPresentedObject.Singleton.CreateInstance(Target, mSimToPresent, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous,
                                                                                          CancellableByPlayer);

                    bool succeeded = mSimToPresent.InteractionQueue.AddNextIfPossible(giveTreatInstance);
                    if(succeeded)
                    {
                        DoLtrAdjustment(false);
                    }                    
                }
                #endregion

                EndCommodityUpdates(true);

                return true;
            }
            /// <summary>
            /// Inventory path. It settles the recipient, lifts the object out of the cat's
            /// inventory into its mouth, then reuses Run for the walk, the drop and the reaction.
            /// </summary>
            protected override bool RunFromInventory()
            {
                #region Get Sim to present to if Autonomous or was forced into the cat by pushing PresentTo
                // Autonomous choice among every human or cat on the cat's home lot, excluding the
                // cat. Every such Sim is a candidate, but only those with an existing relationship
                // can become the highest-liking pick. Example: with three candidates, the top one
                // is removed from the list, and with probability 0.3 one of the other two is
                // chosen uniformly.
                if (Autonomous && mSimToPresent == null)
                {
                    float highestLiking = float.MinValue;
                    List<Sim> candidates = null;
                    foreach (Sim sim in Actor.LotHome.GetAllActors())
                    {
                        if (sim == Actor)
                        {
                            continue;
                        }

                        if (sim.IsHuman || sim.IsCat)
                        {
                            Lazy.Allocate<List<Sim>>(ref candidates);
                            candidates.Add(sim);

                            Relationship rel = Actor.GetRelationship(sim, false);
                            if (rel != null)
                            {
                                float liking = rel.CurrentLTRLiking;
                                if (mSimToPresent == null || liking > highestLiking)
                                {
                                    mSimToPresent = sim;
                                    highestLiking = liking;
                                }
                            }
                        }
                    }

                    // When no candidate has a relationship with the cat, nobody is picked and the
                    // interaction fails before the object leaves the inventory.
                    if (mSimToPresent == null)
                    {
                        return false;
                    }

                    if (candidates.Count > 1)
                    {
                        candidates.Remove(mSimToPresent);
                        if (!RandomUtil.RandomChance01(kChanceOfAutonomyChooseHighestLTR))
                        {
                            mSimToPresent = RandomUtil.GetRandomObjectFromList<Sim>(candidates);
                        }
                    }
                }
                else if (mSimToPresent == null)
                {
                    mSimToPresent = GetSelectedObject() as Sim;
                    if (mSimToPresent == null)
                    {
                        return false;
                    }
                }
                #endregion

                // The carried look is set before the pickup attempt and put back to InInventory if
                // the pickup fails, so the object is not left looking carried while it stays
                // stored.
                Target.UpdateVisualState(CatHuntingModelState.Carried);
                if( !PetCarrySystem.PickUpFromSimInventory(Actor, Target, true))
                {                    
                    Target.UpdateVisualState(CatHuntingModelState.InInventory);
                    return false;
                }

                // Because mSimToPresent is now set, Run skips its own picker lookup and pickup.
                return Run();               
            }

            /// <summary>
            /// Cleans up the animation after the cat is done presenting.
            /// </summary>
            public override void Cleanup()
            {
                // Restores the resting look that matches where the object ended up, covering runs
                // that exit early after the object was shown as carried.
                if (Target.InInventory)
                {
                    Target.UpdateVisualState(CatHuntingModelState.InInventory);
                }
                else
                {
                    Target.UpdateVisualState(CatHuntingModelState.InWorld);
                }
                base.Cleanup();
            }
            #region Instance

            private sealed class Definition : InteractionDefinition<Sim, ICatPrey, PresentTo>
            {
                protected override string GetInteractionName(Sim actor, ICatPrey target, InteractionObjectPair iop)
                {
                    return CatHuntingComponent.LocalizeString(actor.IsFemale, "PresentTo") + Localization.Ellipsis;
                }

                /// <summary>
                /// Checks run in this order: component present, already caught, shared present
                /// test, someone to present to, not presented yet, and the cat is the catcher. Only
                /// the last three set a greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    CatHuntingComponent catHuntComponent = target.CatHuntingComponent;
                    if (catHuntComponent == null)
                    {
                        return false;
                    }

                    if(!catHuntComponent.HasBeenCaught)
                    {
                        return false;
                    }

                    if (!SharedPresentTest(a, target, isAutonomous))
                    {
                        return false;
                    }

                    // For an object in an inventory the cat's current lot is searched; otherwise
                    // the object's own lot is used.
                    List<Sim> sims = GetValidSims(a, target.InInventory ? a.LotCurrent : target.LotCurrent);
                    if ( sims == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback( CatHuntingComponent.LocalizeString(a.IsFemale,"NoSimsNearby"));
                        return false;
                    }

                    if (catHuntComponent.mHasBeenPresented)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback( CatHuntingComponent.LocalizeString(a.IsFemale, "AlreadyPresented"));
                        return false;
                    }

                    if (catHuntComponent.mCatcherId != a.SimDescription.SimDescriptionId)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CatHuntingComponent.LocalizeString(a.IsFemale, "NotCaughtBySim"));
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Fills the picker with the same Sims that Test accepted and allows a single
                /// choice, which Run reads back through GetSelectedObject.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                       {
                    Sim actor = parameters.Actor as Sim;
                    ICatPrey target = parameters.Target as ICatPrey;

                    NumSelectableRows = 1;
                    PopulateSimPicker(ref parameters, out listObjs, out headers, GetValidSims(actor,(target.InInventory) ? actor.LotCurrent: target.LotCurrent), false);
                }

                public Definition()
                {
                }
            }
            #endregion
        }
        #endregion

        #region DropSomewhere Interaction
        /// <summary>
        /// Takes an object out of the cat's inventory and drops it somewhere on the current lot: on
        /// the home lot possibly by the cat's bed, otherwise possibly by a random plant, otherwise
        /// at random routable spots.
        /// </summary>
        private sealed class DropSomewhere : Interaction<Sim, ICatPrey>
        {
            [TunableComment("The distance the cat should get to the object before dropping the prey on the ground."), Tunable]
            private static float kDistanceFromObjectToDrop = 1f;

            [TunableComment("The chance of a cat picking a bed to drop prey off. 0.0 - 1.0"), Tunable]
            private static float kChanceToDropAtBed = 0.4f;

            [Tunable, TunableComment("The chance of a cat picking a plant to drop prey off. 0.0 - 1.0")]
            private static float kChanceToDropAtPlant = 0.4f;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Only an inventory path is defined, so the location is settled first; the object is
            /// picked up only after a spot has been found.
            /// </summary>
            protected override bool RunFromInventory()
            {
                Vector3 location = Actor.Position;
                float distanceToObject = 0f;
                Lot lot = Actor.LotCurrent;
                bool foundLocation = false;

                #region Cat Has To Be in Home Lot to Drop Off At Bed
                // The bed requires the cat to be on its home lot and to have a bed. The plant roll
                // happens only when the bed was not chosen, so with the defaults an eligible cat
                // drops at a plant with chance (1 - 0.4) x 0.4 = 0.24.
                if (lot == Actor.LotHome && Actor.Bed != null && RandomUtil.RandomChance01(kChanceToDropAtBed))
                {                    
                    location = Actor.Bed.Position;
                    distanceToObject = kDistanceFromObjectToDrop;
                    foundLocation = true;
                }
                #endregion

                #region Choose Between Drop Off At Plant Or Just Some Random Spot
                if(!foundLocation && RandomUtil.RandomChance01(kChanceToDropAtPlant))
                {
                    Plant[] plants = lot.GetObjects<Plant>();
                    if (plants.Length > 0)
                    {
                        Plant plant = RandomUtil.GetRandomObjectFromList<Plant>(plants);
                        location = plant.Position;
                        distanceToObject = kDistanceFromObjectToDrop;
                        foundLocation = true;                        
                    }
                }

                // Up to ten random lot positions are tested for routability. distanceToObject
                // stays 0 here, so the route later goes straight to the point rather than stopping
                // short of an object.
                if(!foundLocation)
                {
                    int tries = 10;
                    while (tries-- > 0)
                    {
                        location = lot.GetRandomPosition(true, false);
                        if (World.IsSimRoutable(location.x, location.z))
                        {
                            foundLocation = true;
                            break;
                        }
                    }
                }
                #endregion

                #region Fall Back To Any Random Position On The Lot
                // A second batch of up to ten tries uses a different GetRandomPosition flag pair
                // when the first batch found nothing routable.
                if (!foundLocation)
                {
                    int tries = 10;
                    while (tries-- > 0)
                    {
                        location = lot.GetRandomPosition(false, true);
                        if (World.IsSimRoutable(location.x, location.z))
                        {
                            foundLocation = true;
                            break;
                        }
                    }
                }

                // After twenty failed tries nothing happens and the object stays in the inventory.
                if(!foundLocation)
                {
                    return false;
                }
                #endregion

                #region Pick Up Object
                //Do this check, as we dont' want to call PickUp if we're already holding it, it just bugs the animation.
                if (Target.Parent != Actor) 
                {
                    // The carried look is set just before the inventory pickup, matching the order
                    // used by PresentTo.
                    Target.UpdateVisualState(CatHuntingModelState.Carried);
                    PetCarrySystem.PickUpFromSimInventory(Actor, Target, true);
                }
                #endregion

                #region Move To Object
                // When the route fails and the player did not cancel, a cat that is off its home
                // lot or outdoors puts the object back into its inventory and fails. In every
                // other case, such as indoors at home or a player cancel, execution falls through
                // and the object is dropped where the cat stands.
                if(!Actor.RouteToPointRadius(location, distanceToObject))
                {
                    if (!Actor.HasExitReason(ExitReason.UserCanceled) && (Actor.LotCurrent != Actor.LotHome || Actor.IsOutside))
                    {
                        PetCarrySystem.AnimateIntoSimInventory(Actor);

                        if (Actor.Inventory.TryToAdd(Target))
                        {
                            Target.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.InInventory);
                        }
                        return false; 
                    }
                }
                #endregion

                PetCarrySystem.PutDownOnFloor(Actor);

                Target.UpdateVisualState(CatHuntingModelState.InWorld);
                return true;
            }

            #region Instance

            private sealed class Definition : InteractionDefinition<Sim, ICatPrey, DropSomewhere>
            {
                /// <summary>
                /// Requires the object to be in an inventory or held by this cat, refuses the world
                /// lot, limits autonomous drops to the home lot, then applies the shared present
                /// test.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.InInventory && target.Parent != a)
                    {
                        return false;
                    }

                    if(a.LotCurrent.IsWorldLot)
                    {
                        return false;                        
                    }

                    if (isAutonomous && a.LotCurrent != a.LotHome)
                    {
                        return false;
                    }

                    return SharedPresentTest(a, target, isAutonomous);
                }
            }
            #endregion
        }
        #endregion

        #region CatchPrey Interaction
        /// <summary>
        /// The hunt itself: the cat routes near the prey, hides an invisible jig over it, pounces
        /// into place, plays a timed stalk loop and then resolves the outcome. A forced or rolled
        /// success either eats the prey or keeps it; otherwise a weighted failure plays. Cleanup
        /// removes the jig, any temporary terrarium and, when flagged, the prey.
        /// </summary>
        private sealed class CatchPrey : Interaction<Sim, ICatPrey>
        {
            [TunableComment("Distance cat should route to prey before cat hunkers down and starts stalking prey."), Tunable]
            private static float kInitialRouteDistance = 8f;

            [Tunable, TunableComment("Num sim minutes fight loop lasts.")]
            private static float kFightLength = 5f;

            /// <summary>
            /// Compared against the cat's Hunger motive; below -50, a successful catch with no
            /// recipient is eaten instead of kept.
            /// </summary>
            [TunableComment("If cats hunger is below this value and they successfully cat the prey they will eat it."), Tunable]
            private static int kHungerThreshold = -50;

            /// <summary>
            /// Example: prey tuned for skill 2 to 6 and a cat at level 4, with the default {20,
            /// 80}, gives a 50 percent catch chance before trait scaling and beetle bonuses.
            /// </summary>
            [Tunable, TunableComment("Range 0-100, Min/Max chance of cat catching prey. The actual chance is linearly interpolated between these 2 values based on sim's skill level and coresponding skill level tuning of the prey")]
            private static int[] kMinMaxChanceCatchPrey = new int[2] { 20, 80 };

            /// <summary>
            /// Percent points added to the catch chance for rare and extra rare beetles, with the
            /// sum capped at 100.
            /// </summary>
            [Tunable, TunableComment("Range 0-100, [Rare,Extra Rare] additional chances of catching rare and extra rare beetles if pet has Skill Lifetime opp Creeping and Crawling")]
            private static int[] kIncreasedCatchChanceCreepyCrawling = new int[2] { 10, 20 };

            /// <summary>
            /// Index 0 is Scared, 1 PreyGone and 2 FailureObject, matching the FailureTypes order;
            /// RollDiceForFailureType copies only the first three entries.
            /// </summary>
            [Tunable, TunableComment("Base Weighting for failure outcomes [Scared, PreyGone, FailureObject], any of these weights can be overriden on a trait basis by the coresponding tunables.")]
            private static float[] kFailureOutcomeWeights = new float[4] { 1f, 1f, 1f, 1f };

            /// <summary>
            /// Parallel to kScaredOutcomeOverrideWeights. A matching trait replaces the base weight
            /// rather than adding to it, and when several traits match, the last one in the array
            /// wins.
            /// </summary>
            [Tunable, TunableComment("Trait overrides for Scared outcome.")]
            private static TraitNames[] kScaredOutcomeOverrideTraits = new TraitNames[] { TraitNames.AdventurousPet, TraitNames.SkittishPet };

            /// <summary>
            /// Example: a SkittishPet with no other overrides has weights {3, 1, 1}, so Scared is
            /// chosen 3 / 5 = 60 percent of the time; an AdventurousPet gets 0 and can never be
            /// Scared.
            /// </summary>
            [TunableComment("Weighting override for Scared outcome for coresponding tuned traits."), Tunable]
            private static float[] kScaredOutcomeOverrideWeights = new float[] { 0f, 3f };

            [TunableComment("Trait overrides for PreyGone outcome."), Tunable]
            private static TraitNames[] kPreyGoneOutcomeOverrideTraits = new TraitNames[] { TraitNames.CluelessPet };

            [Tunable, TunableComment("Weighting override for PreyGone outcome for coresponding tuned traits.")]
            private static float[] kPreyGoneOutcomeOverrideWeights = new float[] { 5f };

            [TunableComment("Trait overrides for catch Failure Object outcome."), Tunable]
            private static TraitNames[] kFailureObjectOutcomeOverrideTraits = new TraitNames[] { TraitNames.AggressivePet };

            [Tunable, TunableComment("Weighting override for catch Failure Object outcome for coresponding tuned traits.")]
            private static float[] kFailureObjectOutcomeOverrideWeights = new float[] { 5f };

            /// <summary>
            /// Added straight to the Hunger motive value when the prey is eaten.
            /// </summary>
            [TunableComment("Hunger Gain from Eating prey"), Tunable]
            private static int kEatPreyHungerGain = 25;

            public enum FailureTypes
            {
                Scared,
                PreyGone,
                FailureObject
            }

            /// <summary>
            /// The hidden placement object the cat pounces onto; it is created in TryPlaceJigOnPrey
            /// and always destroyed in Cleanup.
            /// </summary>
            private CatHuntingJig mJig;
            private CatHuntingSkill mHuntingSkill;
           
            /// <summary>
            /// When true, Cleanup destroys Target. StalkForPrey presets it to true, and the outcome
            /// methods set it to match whether the caught object is kept.
            /// </summary>
            public bool DestroyPrey = false;
            /// <summary>
            /// Skips the catch roll. StalkForPrey sets it when its own find roll already decided
            /// that the hunt succeeds.
            /// </summary>
            public bool ForceCatchPrey = false;
            /// <summary>
            /// Set by PetEatPrey when a cat goes after distant fish: the initial route is skipped
            /// because the cat has already run close, and a success always leads to eating.
            /// </summary>
            public bool FromEatPreyInteraction = false;
            /// <summary>
            /// A terrarium created only to be shown in the mouth during the eat animation; Cleanup
            /// destroys it.
            /// </summary>
            private ICatPrey mTempPreyObj;
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Definition whose runs stalk as usual but always end in DoFailureObjectOutcome; its
            /// test always passes, so StalkForPrey can push it onto freshly spawned prey.
            /// </summary>
            public static readonly InteractionDefinition FailureObjectSingleton = new FailurePreyDefinition();

            /// <summary>
            /// SimDescriptionId of the Sim the catch is meant for. Nonzero blocks eating out of
            /// hunger, applies the CatPerson skill boost and triggers TryPushPresentTo after a kept
            /// catch.
            /// </summary>
            public ulong SimToPresentToID = 0;

            #region Interaction overrides

            /// <summary>
            /// Steps in order: route close, check the prey is free, enter, ensure the hunting
            /// skill, place the jig, pounce onto it, run the stalk loop, then resolve the outcome.
            /// The early exits release the posture they pushed, so the cat is not left crouched.
            /// </summary>
            protected override bool Run()
            {
                #region Move To Prey
                if (!FromEatPreyInteraction && !Actor.RouteToObjectRadius(Target, kInitialRouteDistance))
                {
                    return false;
                }

                // Checked after routing, because another Sim may have claimed the prey while the
                // cat walked.
                if (Target.InUse)
                {
                    return false;
                }
                #endregion

                #region Do Pounce Posture, Build Skill
                StandardEntry();

                // Returns the cat's hunting skill, cast to CatHuntingSkill; it is used later for
                // the rolls and for registering the caught prey.
                mHuntingSkill = Actor.SkillManager.AddElement(SkillNames.CatHunting) as CatHuntingSkill;

                #region Place Jig Over Target
                // A failed jig placement exits before any posture is pushed, so only StandardExit
                // is needed.
                if (!TryPlaceJigOnPrey())
                {
                    StandardExit();
                    return false;
                }
                #endregion

                // RouteToJig pushes the pounce posture before routing, so a failed route must pop
                // it again.
                if (!RouteToJig())
                {
                    if (Actor.Posture is PouncePosture)
                    {
                        Actor.PopPosture();
                    }

                    StandardExit();
                    return false;
                }

                #endregion

                #region Do Stalk loop
                // The prey is bound as the "prey" actor so the hunt animations move it along with
                // the cat.
                EnterStateMachine("CatHunt", "Enter", "x");
                SetActor("prey", Target);

                // The one-shot handler fires on event 200 during the loop, when OnAnimationEvent
                // fades the real prey out.
                AddOneShotScriptEventHandler(200u, OnAnimationEvent);
                AnimateSim("Loop");

                Target.UpdateVisualState(CatHuntingModelState.Carried);

                if (Actor.HasTrait(TraitNames.IndependentPet))
                {
                    BeginCommodityUpdate(CommodityKind.Fun, TraitTuning.IndependentPetTraitFunMultiplier);                    
                }

                BeginCommodityUpdates();


                // A recipient with the CatPerson trait boosts skill gain for this hunt, matching
                // the boost StalkForPrey applies.
                if (SimToPresentToID != 0)
                {
                    SimDescription personToPresetTo = SimDescription.Find(SimToPresentToID);
                    if (personToPresetTo != null && personToPresetTo.TraitManager.HasElement(TraitNames.CatPerson))
                    {
                        ModifyCommodityUpdate(CommodityKind.SkillCatHunting, TraitTuning.kPreferredPetSkillGainBoost);
                    }
                }

                DoTimedLoop(kFightLength, ExitReason.Default);

                EndCommodityUpdates(true);
                if (Actor.Posture is PouncePosture)
                {
                    Actor.PopPosture();
                }

                EventTracker.SendEvent(EventTypeId.kGoHuntingCat, Actor);
                #endregion

                #region Do Success or Failure outcome

                /**
                 *  Here we decide whether to do the success or failure behavior.
                 *  If this was forced into a catch prey interaction, in which case
                 *  don't roll a dice and just do the success part. Otherwise, we use
                 *  the kMinMax tuned chances between 0% and 100% depending on the pets
                 *  skill level.
                 */
                if (InteractionDefinition is FailurePreyDefinition)
                {
                    // The failure definition skips every roll, and DoFailureObjectOutcome decides
                    // everything itself.
                    DoFailureObjectOutcome();
                }
                else if ( FromEatPreyInteraction || ForceCatchPrey || RollDiceForCatchingPrey())
                {
                    this.mHuntingSkill.RegisterCaughtPrey(Target);
                    // The && binds tighter than ||, so eating happens when this run came from the
                    // eat interaction, or when there is no recipient and Hunger is below
                    // kHungerThreshold. Example: a starving cat with a recipient still keeps the
                    // prey for presenting.
                    if (FromEatPreyInteraction || SimToPresentToID == 0 && Actor.Motives.GetValue(CommodityKind.Hunger) < kHungerThreshold)
                    {
                        DoEatPreyOutcome();
                    }
                    else
                    {
                        DoExitWithPreyOutcome();
                    }
                }
                else
                {                    
                    RunFailureBehavior();
                }
                #endregion

                StandardExit(Target.IsActorUsingMe(Actor));
                return true;
            }

            /// <summary>
            /// The jig and any temporary terrarium are destroyed on every path, including early
            /// failures; Target is destroyed only when an outcome or the pushing StalkForPrey
            /// flagged it.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mTempPreyObj != null)
                {
                    mTempPreyObj.Destroy();
                    mTempPreyObj = null;
                }

                if (DestroyPrey)
                {
                    Target.Destroy();
                }

                base.Cleanup();
            }
            #endregion

            #region Helpers
            /// <summary>
            /// Creates the jig outside the world, links it to the prey and the cat, and asks for a
            /// spot at the prey's exact position (SamePosition, zero search distance). On success
            /// it is made fully transparent before being added, so the player never sees it. On
            /// failure mJig stays set, so Cleanup still destroys it.
            /// </summary>
            private bool TryPlaceJigOnPrey()
            {
                mJig = (CatHuntingJig)GlobalFunctions.CreateObjectOutOfWorld("catHuntJig", ProductVersion.EP5);

                if (mJig != null)
                {
                    mJig.mPrey = Target;
                    mJig.mSim = Actor;

                    Vector3 position = Target.Position;
                    Vector3 forward = Target.ForwardVector;
                    FindGoodLocationBooleans flags = FindGoodLocationBooleans.CheckPets;
                    if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward, 0f, GlobalFunctions.FindGoodLocationStrategies.SamePosition, flags))
                    {
                        mJig.SetPosition(position);
                        mJig.SetForward(forward);
                        mJig.SetOpacity(0f, 0f);

                        mJig.AddToWorld();

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Pushes the pounce posture and stalking walk, then routes to a fixed slot on the jig
            /// while ignoring the jig and the cat themselves as obstacles. The walk style is
            /// released whatever the route result, but the posture is left for the caller to pop.
            /// </summary>
            private bool RouteToJig()
            {
                PouncePosture pounce = PouncePosture.Create(Actor);
                pounce.EnterPounce();
                Actor.Posture = pounce;

                RequestWalkStyle(Sim.WalkStyle.CatStalk);

                Route route = Actor.CreateRoute();
                route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                route.AddObjectToIgnoreForRoute(Actor.ObjectId);
                route.PlanToSlot(mJig, (Slot)824351308u);

                bool success = Actor.DoRoute(route);

                UnrequestWalkStyle(Sim.WalkStyle.CatStalk);
                return success;
            }

            #endregion

            #region Outcome Rolls

            /// <summary>
            /// Any Lizard, Snake or Turtle is caught automatically once the SlitherStalker
            /// opportunity is complete. Otherwise the trait-scaled chance pair is interpolated
            /// across the prey's skill range at the cat's level, and rare beetles get the Creeping
            /// and Crawling bonus. Example: range 0 to 10, level 5 and {20, 80} give 50; a rare
            /// beetle with the opportunity done reaches 60. The result is a percent passed to
            /// RandomChance.
            /// </summary>
            private bool RollDiceForCatchingPrey()
            {
                CatHuntingComponent.PreyData prey = Target.CatHuntingComponent.mPreyData;

                if (this.mHuntingSkill.OppSlitherStalkerCompleted && (prey.PreyType == CatHuntingSkill.PreyType.Lizard || prey.PreyType == CatHuntingSkill.PreyType.Snake || prey.PreyType == CatHuntingSkill.PreyType.Turtle))
                {
                    return true;
                }

                float[] chance = GetTraitAdjustedChance(Actor, kMinMaxChanceCatchPrey);


                float catchChance = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(prey.MinSkillLevel, prey.MaxSkillLevel, chance[0], chance[1], this.mHuntingSkill.SkillLevel);

                if (this.mHuntingSkill.OppCreepingAndCrawlingCompleted && prey.PreyType == CatHuntingSkill.PreyType.Beetle)
                {
                    if (prey.Rarity == MinorPetRarity.Rare)
                    {
                        catchChance = Math.Min(catchChance + kIncreasedCatchChanceCreepyCrawling[0], 100.0f);
                    }
                    else if (prey.Rarity == MinorPetRarity.ExtraordinarilyUnusual)
                    {
                        catchChance = Math.Min(catchChance + kIncreasedCatchChanceCreepyCrawling[1], 100.0f);
                    }
                }

                return RandomUtil.RandomChance(catchChance);
            }

            /// <summary>
            /// Eats the prey. A beetle jig is swapped for a visible terrarium for the animation,
            /// while other prey is simply made opaque again. Target is flagged for destruction and
            /// Hunger rises by kEatPreyHungerGain. The meal buff's strength follows rarity, birds
            /// also give TastesLikeChicken, and fish reached through the eat interaction gives
            /// Tasty instead of a meal buff. Self-grooming is pushed as a continuation.
            /// </summary>
            private void DoEatPreyOutcome()
            {
                IInsectJig insectJig = Target as IInsectJig;

                if (insectJig != null)
                {
                    mTempPreyObj = CreateTerrarium(insectJig.InsectType);

                    if (mTempPreyObj != null)
                    {
                        mTempPreyObj.SetPosition(Target.Position);
                        mTempPreyObj.SetForward(Target.ForwardVector);
                        mTempPreyObj.SetOpacity(1f, 0f);
                        mTempPreyObj.AddToWorld();
                        mTempPreyObj.UpdateVisualState(CatHuntingModelState.Carried);

                        SetActor("prey", mTempPreyObj);
                    }
                }
                else
                {
                    Target.SetOpacity(1f, 0f);
                }

                AnimateSim("Exit Eat");
                Actor.ShowTNSIfSelectable(CatHuntingComponent.LocalizeString(Actor.IsFemale, "CatchPreyEat", new object[]{Actor, Target.GetLocalizedName()}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);

                DestroyPrey = true;

                //Give hunger gain
                Actor.Motives.SetValue(CommodityKind.Hunger, Actor.Motives.GetValue(CommodityKind.Hunger) + kEatPreyHungerGain);

                int threshold;
                float length;

                PreyData prey = Target.CatHuntingComponent.mPreyData;
                switch (prey.Rarity)
                {
                    case MinorPetRarity.ExtraordinarilyUnusual:
                        threshold = Skills.Cooking.AmazingMealBuffTuning.kBuffThreshold;               
                        length = Skills.Cooking.AmazingMealBuffTuning.kBuffDuration;
                        break;
                    case MinorPetRarity.Rare:
                        threshold = Skills.Cooking.GreatMealBuffTuning.kBuffThreshold;
                        length = Skills.Cooking.GreatMealBuffTuning.kBuffDuration;
                        break;
                    default:
                        threshold = Skills.Cooking.GoodMealBuffTuning.kBuffThreshold;
                        length = Skills.Cooking.GoodMealBuffTuning.kBuffDuration;
                        break;
                }

                BuffManager buffMan = Actor.BuffManager;
                switch (prey.PreyType)
                {
                    case CatHuntingSkill.PreyType.Bird:

                        buffMan.AddElement(BuffNames.Meal, threshold, length, Origin.FromEatingPrey);
                        buffMan.AddElement(BuffNames.TastesLikeChicken, Origin.FromEatingBird);
                        break;
                    case CatHuntingSkill.PreyType.Fish:
                        if (FromEatPreyInteraction)
                        {
                            buffMan.AddElement(BuffNames.Tasty, Origin.FromEatingFish);
                        }
                        else
                        {
                            buffMan.AddElement(BuffNames.Meal, threshold, length, Origin.FromEatingPrey);
                        }
                        break;
                    default:
                        buffMan.AddElement(BuffNames.Meal, threshold, length, Origin.FromEatingPrey);
                        break;
                }

                Sim.CatGroomSelf.Definition definition = new Sim.CatGroomSelf.Definition(true);
                InteractionInstance groomSelfPush = definition.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.High), true, true);
                Actor.InteractionQueue.TryPushAsContinuation(this, groomSelfPush);
            }

            /// <summary>
            /// Keeps the catch. A beetle jig is replaced by a terrarium that becomes the kept
            /// object while the jig itself is destroyed; any other prey is kept as is. The kept
            /// object records the catcher, goes into the cat's inventory, notifies the player,
            /// sends the ark builder event for each household member and may push PresentTo. If the
            /// terrarium cannot be created, the prey-gone outcome plays instead.
            /// </summary>
            private void DoExitWithPreyOutcome()
            {
                ICatPrey jig = Target;

                IInsectJig insectJig = Target as IInsectJig;

                if (insectJig != null)
                {
                    DestroyPrey = true;
                    jig = CatHuntingComponent.CreateTerrarium(insectJig.InsectType);
                    if (jig != null)
                    {
                        jig.SetPosition(Target.Position);
                        jig.SetForward(Target.ForwardVector);
                        jig.AddToWorld();

                        jig.UpdateVisualState(CatHuntingModelState.Carried);
                        SetActor("prey", jig);
                    }
                }
                else
                {
                    DestroyPrey = false; //We want to save the fish we caught, whether or not the owner takes it.
                }

                if (jig != null)
                {
                    // The kept object was faded out by the stalk loop event, so it is made opaque
                    // again before the exit animation shows it in the mouth.
                    jig.SetOpacity(1f, 0f);

                    AnimateSim("Exit With Prey");

                    //You also need to tell the jig who caught it for view object
                    if (jig.CatHuntingComponent != null)
                    {
                        jig.CatHuntingComponent.SetCatcher(Actor);
                    }

                    //Remove the jig from the Sim's hand and store it.
                    if (Actor.Inventory.TryToAdd(jig))
                    {
                        jig.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.InInventory);
                        Actor.ShowTNSIfSelectable(CatHuntingComponent.LocalizeString(Actor.IsFemale, "CatchPreySuccess", new object[]{Actor, Target.GetLocalizedName()}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);

                        // Send Ark Builder Event
                        foreach (Sim sim in Actor.Household.Sims)
                        {
                            EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.Event(EventTypeId.kArkBuilder, sim, Target));
                        }

                        TryPushPresentTo(jig);
                        return;
                    }
                    else //Prey was found, but doesn't fit in inventory
                    {
                        // When the inventory is full, a created terrarium is destroyed here, and
                        // setting DestroyPrey removes the original Target in Cleanup, so nothing
                        // is left behind.
                        if (insectJig != null)
                        {
                            jig.Destroy();
                        }

                        DestroyPrey = true;
                    }
                }
                else
                {
                    DoPreyGoneOutcome();
                    return;
                }
            }

            /// <summary>
            /// The prey escapes: it is destroyed in Cleanup and the player gets a negative
            /// notification.
            /// </summary>
            private  void DoScaredOutcome()
            {
                AnimateSim("Exit Fail Jump");
                this.DestroyPrey = true;
                Actor.ShowTNSIfSelectable(CatHuntingComponent.LocalizeString(Actor.IsFemale, "CatchPreyScared", new object[]{Actor, Target.GetLocalizedName()}), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
            }          

            /// <summary>
            /// The prey is gone. The handler for event 101 snaps the cat onto the jig's position
            /// and facing during the exit animation, and the prey is destroyed in Cleanup.
            /// </summary>
            private void DoPreyGoneOutcome()
            {
                this.AddOneShotScriptEventHandler(101u, OnAnimationEvent);
                this.AnimateSim("Exit Fail No Prey");
                this.DestroyPrey = true;
                Actor.ShowTNSIfSelectable(CatHuntingComponent.LocalizeString(Actor.IsFemale, "CatchPreyGone", new object[]{Actor, Target.GetLocalizedName()}), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);

            }

            /// <summary>
            /// Produces a random trinket from kFailureObjects instead of prey. The trinket records
            /// the catcher, is placed at the jig and animated out in the cat's mouth, then goes
            /// into the inventory or is destroyed if it does not fit. The real prey is destroyed in
            /// both cases. If the trinket cannot be created, the prey-gone outcome plays instead.
            /// </summary>
            private void DoFailureObjectOutcome()
            {
                string failureObject = RandomUtil.GetRandomStringFromList(kFailureObjects);
                ICatPrey fail = GlobalFunctions.CreateObject(failureObject, ProductVersion.EP5, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as ICatPrey;

                if (fail != null)
                {
                    if (fail.CatHuntingComponent != null)
                    {
                        fail.CatHuntingComponent.SetCatcher(Actor);
                    }

                    fail.SetPosition(mJig.Position);
                    fail.SetForward(mJig.ForwardVector);

                    SetActor("prey", fail);
                    AnimateSim("Exit With Prey");

                    if (Actor.Inventory.TryToAdd(fail))
                    {
                        fail.UpdateVisualState(CatHuntingModelState.InInventory);
                        Actor.ShowTNSIfSelectable(CatHuntingComponent.LocalizeString(Actor.IsFemale, "CatchPreyFailure", new object[]{Actor, fail.GetLocalizedName() }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
                    }
                    else
                    {
                        fail.Destroy();
                    }

                    DestroyPrey = true;
                    return;
                }
                else
                {
                    DoPreyGoneOutcome();
                    return;
                }
            }
            #endregion

            #region Helpers

            /// <summary>
            /// This has the pet familiar go Present the Object immediately after catching something.
            /// </summary>
            private void TryPushPresentTo(ICatPrey prey)
            {
                // Does nothing unless a recipient id is set and that Sim is currently
                // instantiated. Presetting mSimToPresent means the pushed PresentTo neither shows
                // the picker nor chooses autonomously.
                if (SimToPresentToID != 0)
                {
                    SimDescription sd = SimDescription.Find(SimToPresentToID);

                    if (sd != null)
                    {
                        Sim simToPresentTo = sd.CreatedSim;
                        if (simToPresentTo != null)
                        {
                            PresentTo push = PresentTo.Singleton.CreateInstance(prey, this.Actor, this.Actor.InheritedPriority(), this.Autonomous, true) as PresentTo;

                            if (push != null)
                            {
                                push.mSimToPresent = simToPresentTo;
                                Actor.InteractionQueue.TryPushAsContinuation(this, push);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Dispatches the weighted failure roll to its outcome; each FailureTypes value has
            /// exactly one case.
            /// </summary>
            private void RunFailureBehavior()
            {
                FailureTypes randFailOutcome = this.RollDiceForFailureType();

                switch (randFailOutcome)
                {
                    case FailureTypes.Scared:
                        DoScaredOutcome();                        
                        break;
                    case FailureTypes.PreyGone:
                        DoPreyGoneOutcome();
                        break;
                    case FailureTypes.FailureObject:
                        DoFailureObjectOutcome();
                        break;
                }
            }

            /// <summary>
            /// Starts from the base weights, lets trait overrides replace single entries, then
            /// draws a weighted index that is cast straight to FailureTypes, so the weight order
            /// must match the enum order.
            /// </summary>
            private FailureTypes RollDiceForFailureType()
            {
                FailureTypes failType = FailureTypes.Scared;

                float[] typeWeights = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    typeWeights[i] = kFailureOutcomeWeights[i];
                }


                for (int i = 0; i < kScaredOutcomeOverrideTraits.Length; i++)
                {
                    if (this.Actor.HasTrait(kScaredOutcomeOverrideTraits[i]))
                    {
                        typeWeights[0] = kScaredOutcomeOverrideWeights[i];
                    }
                }


                for (int i = 0; i < kPreyGoneOutcomeOverrideTraits.Length; i++)
                {
                    if (this.Actor.HasTrait(kPreyGoneOutcomeOverrideTraits[i]))
                    {
                        typeWeights[1] = kPreyGoneOutcomeOverrideWeights[i];
                    }
                }

                for (int i = 0; i < kFailureObjectOutcomeOverrideTraits.Length; i++)
                {
                    if (this.Actor.HasTrait(kFailureObjectOutcomeOverrideTraits[i]))
                    {
                        typeWeights[2] = kFailureObjectOutcomeOverrideWeights[i];
                    }
                }

                failType = (FailureTypes)RandomUtil.GetWeightedIndex(typeWeights);

                return failType;
            }
            #endregion

            #region Event Handlers
            /// <summary>
            /// Event 101, used by the prey-gone exit, moves the cat onto the jig's position and
            /// facing; event 200, used by the stalk loop, fades the prey to transparent over 0.1.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt.EventId == 101u)
                {
                    Vector3 position = mJig.Position;
                    Actor.SetPosition(position);
                    Actor.SetForward(mJig.ForwardVector);
                }
                else if (evt.EventId == 200u)
                {
                    Target.SetOpacity(0f, 0.1f);
                }
            }
            #endregion

            #region Instance
            private class Definition : InteractionDefinition<Sim, ICatPrey, CatchPrey>
            {
                // Methods
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires prey data and refuses objects that were already caught, then
                    // applies the pet skill fatigue check.
                    if (target.CatHuntingComponent == null || target.CatHuntingComponent.mPreyData == null)
                    {
                        return false;
                    }

                    if (target.CatHuntingComponent.HasBeenCaught)
                    {
                        return false;
                    }
                    return PetManager.PetSkillFatigueTest(a, PetManager.PetSkillFatigeGreyedOutTooltipType.CatHunting, ref greyedOutTooltipCallback);
                }
            }

            private class FailurePreyDefinition : Definition
            {
                /// <summary>
                /// Passes unconditionally so StalkForPrey can push a failure hunt onto any spawned
                /// prey, bypassing the caught and fatigue checks of the base definition.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
        }
        #endregion

        #region StalkForPrey Interaction
        /// <summary>
        /// This is the interaction that causes the cat to go after some prey. The PickAnyPrey variable
        /// tells the pet to go out and find specific prey, or any prey.
        /// </summary>
        public class StalkForPrey : InteractionGameObjectHit<Sim, GameObject>
        {
            #region Tunables

            /// <summary>
            /// Ring radii around the search center used by RouteToRandomLocation, which serves
            /// autonomous runs, GoCatchPrey pushes and clicks on plain terrain.
            /// </summary>
            [Tunable, TunableComment("Min/Max Distance to route to and do Stalk for prey if done autonomously.")]
            private static float[] kMinMaxAutonomousDist = new float[2] { 10f, 15f };

            /// <summary>
            /// Length in sim minutes of the wander and sniff loop, drawn as an integer between the
            /// two values; the HomingWhiskers pair below replaces it once that opportunity is done.
            /// </summary>
            [Tunable, TunableComment("Min/Max amount of time in sim mins to have cat wander around and sniff at random locations before rolling dice for success/failure.")]
            private static int[] kMinMaxWanderAndSniffTime = new int[2] { 15, 20 };

            [Tunable, TunableComment("If Cat has HomingWhiskers skill lifetime opp, these values are used instead of kMinMaxWanderAndSniffTime")]
            private static int[] kMinMaxWanderAndSniffTimeIfHomingWhiskers = new int[2] { 10, 15 };

            [Tunable, TunableComment("Min/Max Distance to route each time cat wanders during wander/sniff behavior.")]
            private static float[] kMinMaxWanderDist = new float[2] { 2f, 4f };

            /// <summary>
            /// Example: a cat at level 5 of a maximum of 10, with {20, 80}, finds real prey 50
            /// percent of the time; a miss turns the hunt into a failure object hunt.
            /// </summary>
            [Tunable, TunableComment("Range 0-100, Min/Max chance of cat succesfully finding prey linearly interpolated based on cat's hunting skill level.")]
            private static int[] kMinMaxChanceFindPrey = new int[2] { 20, 80 };

            /// <summary>
            /// Added to a rare or extra rare beetle's spawn weight once Creeping and Crawling is
            /// complete, on the same scale as the prey's MinWeight and MaxWeight.
            /// </summary>
            [Tunable, TunableComment("[Rare, Extra Rare] Additional prey weighting applied to rare and extra rare beetles if cat has Creeping & Crawling skill lifetime opp.")]
            private static int[] kAddedBeetleWeightCreepyCrawling = new int[2] { 10, 5 };
            #endregion

            #region PreyWeightedData Sub-class

            /// <summary>
            /// One spawn candidate. PreyID holds either a MinorPetSpecies or an InsectType value
            /// cast to ulong, and IsMinorPet says which; TrySpawnAndPlacePrey casts it back.
            /// </summary>
            public class PreyWeightedData : IWeightable
            {
                public float SpawnWeight = 0.0f;
                public bool IsMinorPet = false;
                public ulong PreyID = 0;

                public float Weight { get { return this.SpawnWeight; } }
            }
            #endregion

            /// <summary>
            /// Route options used for every wander step of the stalk loop.
            /// </summary>
            private static readonly List<Route.RouteOption> kRouteOptions = new List<Route.RouteOption>(new Route.RouteOption[] { Route.RouteOption.IgnoreGoalHeights, Route.RouteOption.IgnoreOtherMultitileObjects });
            public static readonly InteractionDefinition Singleton = new Definition();

            private int mWanderTime;
            private CatHuntingSkill mCatHuntingSkill;
            /// <summary>
            /// Prey type used only when a GoCatchPrey push sets PickAnyPrey to false.
            /// </summary>
            public CatHuntingSkill.PreyType ChosenPreyType;
            public bool PushedByGoCatch;
            /// <summary>
            /// SimDescriptionId of the Sim who asked for the hunt; it is copied into
            /// CatchPrey.SimToPresentToID and drives the CatPerson boost.
            /// </summary>
            public ulong PresentToID;
            /// <summary>
            /// Set by GoCatchPrey when the cat misunderstood and no other prey type fits; it skips
            /// the find roll so the hunt ends with a failure object.
            /// </summary>
            public bool ForceCatchFailureObject;

            public bool PickAnyPrey = true;
            /// <summary>
            /// Shows the hunting cat's own thumbnail at medium size as the queue icon.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey thumb = this.Actor.GetThumbnailKey();
                thumb.mSize = ThumbnailSize.Medium;
                return thumb;
            }


            #region Instance Configuration
            public class Definition : InteractionDefinition<Sim, GameObject, StalkForPrey>
            {
                public Definition()
                {
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The target may be the cat itself or a non-Sim hit object; targeting any
                    // other Sim is refused.
                    Sim sim = target as Sim;
                    if (sim != null && a != sim)
                    {
                        return false;
                    }

                    return PetManager.PetSkillFatigueTest(a, PetManager.PetSkillFatigeGreyedOutTooltipType.CatHunting, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Clicks on plain terrain or ground go straight to the base test. Any other hit is
                /// refused for downhill, sand, pool or lake surfaces, unroutable points, indoor
                /// points and tiles with a pool, each with its own result code.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GameObjectHitType mType = parameters.Hit.mType;
                    if (mType != GameObjectHitType.kHitTerrain && mType != GameObjectHitType.kGround)
                    {
                        switch (mType)
                        {
                            case GameObjectHitType.kHitTerrainDownhill:
                            case GameObjectHitType.kHitSand:
                            case GameObjectHitType.kHitPoolwaterArea:
                            case GameObjectHitType.ContourLake:
                            case GameObjectHitType.ContourLakeside:
                            case GameObjectHitType.kHitPoolwaterPlane:
                            case GameObjectHitType.kHitPoolEdge:
                                {
                                    return InteractionTestResult.Gen_BadTerrainType;
                                }
                        }

                        Route route = parameters.Actor.CreateRoute();

                        if(!route.IsPointRoutable(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }

                        if(!World.IsPositionOutside(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.Common_DisallowedInRoom;
                        }

                        LotLocation loc = LotLocation.Invalid;
                        ulong lotId = World.GetLotLocationAtFloor(parameters.Hit.mPoint, ref loc);
                        if(World.HasPool(lotId,loc))
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }
            #endregion

            #region Instance Logic

            protected override bool Run()
            {
                // A player click on a specific non-terrain spot routes there. Autonomous runs,
                // GoCatchPrey pushes and plain terrain clicks route to a random ring location
                // instead.
                if (!this.Autonomous && !PushedByGoCatch && Hit.mType != GameObjectHitType.kHitTerrain && Hit.mType != GameObjectHitType.kGround)
                {
                    if (!Actor.RouteToPoint(Hit.mPoint))
                    {
                        return false;
                    }
                }
                else if (!RouteToRandomLocation())
                {
                    return false;
                }

                this.mCatHuntingSkill = Actor.SkillManager.AddElement(SkillNames.CatHunting) as CatHuntingSkill;

                // Checked after AddElement, so the skill exists; the shorter HomingWhiskers range
                // makes the sniffing phase end sooner.
                if (this.mCatHuntingSkill.OppHomingWhiskersCompleted)
                {
                    this.mWanderTime = RandomUtil.GetInt(kMinMaxWanderAndSniffTimeIfHomingWhiskers[0], kMinMaxWanderAndSniffTimeIfHomingWhiskers[1]);
                }
                else
                {
                    this.mWanderTime = RandomUtil.GetInt(kMinMaxWanderAndSniffTime[0], kMinMaxWanderAndSniffTime[1]);
                }

                BeginCommodityUpdates();

                if (PresentToID != 0)
                {
                    SimDescription personToPresetTo = SimDescription.Find(PresentToID);
                    if (personToPresetTo != null && personToPresetTo.TraitManager.HasElement(TraitNames.CatPerson))
                    {
                        ModifyCommodityUpdate(CommodityKind.SkillCatHunting, TraitTuning.kPreferredPetSkillGainBoost);                        
                    }
                }

                // StalkLoop keeps running until an exit reason is set; success reflects how the
                // loop ended and gates both the skill commodity result and the spawn.
                bool success = DoLoop(ExitReason.Default, StalkLoop, mCurrentStateMachine);

                EndCommodityUpdates(success);

                #region Route, Spawn Prey, Exit
                if (success)
                {
                    EventTracker.SendEvent(EventTypeId.kGoHuntingCat, Actor);

                    ICatPrey prey = null;

                    #region Pick Prey Type
                    // Only a GoCatchPrey push for a specific prey type uses ChosenPreyType; every
                    // other run picks from all prey available at the cat's level.
                    if (PushedByGoCatch && !PickAnyPrey)
                    {
                        prey = SpawnAndPlacePreyOfType(ChosenPreyType);
                    }
                    else 
                    {
                        prey = SpawnAndPlacePrey();
                    }
                    #endregion

                    #region Spawn Prey Interaction
                    if (prey != null)
                    {
                        float[] chance = GetTraitAdjustedChance(Actor, kMinMaxChanceFindPrey);

                        CatchPrey result = null;
                        // The find roll, not CatchPrey's own roll, decides the hunt: a success
                        // pushes a normal CatchPrey with ForceCatchPrey set, while a miss or a
                        // forced failure pushes the failure definition against the same spawned
                        // prey.
                        if (!this.ForceCatchFailureObject && RandomUtil.InterpolatedChance(0f, mCatHuntingSkill.MaxSkillLevel, chance[0], chance[1],mCatHuntingSkill.SkillLevel))
                        {
                            result = InteractionUtil.CreateInstance(this, CatchPrey.Singleton, prey) as CatchPrey;
                            result.ForceCatchPrey = true;
                        }                        
                        else
                        {
                            result = InteractionUtil.CreateInstance(this, CatchPrey.FailureObjectSingleton, prey) as CatchPrey;
                            result.ForceCatchPrey = false;
                        }

                        // Spawned prey is flagged for destruction by default;
                        // DoExitWithPreyOutcome clears the flag when it keeps a non-insect prey.
                        result.DestroyPrey = true;
                        result.SimToPresentToID = PresentToID;

                        // If the continuation cannot be queued, the freshly spawned prey is
                        // destroyed so no hunt object is left in the world.
                        if (!Actor.InteractionQueue.TryPushAsContinuation(this, result))
                        {
                            prey.Destroy();
                        }
                    }
                    #endregion
                }
                #endregion

                return success;
            }

            /// <summary>
            /// Each pass plays one air sniff and one short wander. Once the loop has run longer
            /// than mWanderTime it sets Finished, but the current pass still completes its wander
            /// before the loop ends.
            /// </summary>
            private void StalkLoop(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                this.Actor.PlaySoloAnimation("ac_hunting_locatePrey_sniffAir_x", ProductVersion.EP5);

                if (data.mLifeTime > mWanderTime)
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                this.Actor.Wander(kMinMaxWanderDist[0], kMinMaxWanderDist[1], false, RouteDistancePreference.NoPreference, false,kRouteOptions);
            }

            /// <summary>
            /// Searches a ring kMinMaxAutonomousDist around the cat. A cat that is indoors uses a
            /// random position on its lot as the center instead, so the route leads outside it.
            /// Goal heights and other multitile objects are ignored while routing.
            /// </summary>
            private bool RouteToRandomLocation()
            {
                Vector3 center = Actor.Position;
                if(!Actor.IsOutside)
                {
                    center = Actor.LotCurrent.GetRandomPosition(false, true, (TerrainType)49, new sbyte[0]);
                }
                
                RadialRangeDestination destination = new RadialRangeDestination();
                destination.mCenterPoint = center;
                destination.mfMinRadius = kMinMaxAutonomousDist[0];
                destination.mfMaxRadius = kMinMaxAutonomousDist[1];
                destination.ScoreFunctionWeights[6] = 1.0f;
              
                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.IgnoreOtherMultitileObjects, true);
                route.SetOption(Route.RouteOption.IgnoreGoalHeights, true);
                route.AddDestination(destination);
                route.Plan();

                bool success = Actor.DoRoute(route);

                return success;
            }
                
            /// <summary>
            /// Builds weighted candidates from every minor pet and beetle whose skill range
            /// includes the cat's level, with weight interpolated across that range. Example: range
            /// 2 to 8, weights 10 to 40, level 4 gives 20. One candidate is drawn by weight and
            /// placed; null means no candidate exists or placement failed. Fish are not among the
            /// candidates.
            /// </summary>
            private ICatPrey SpawnAndPlacePrey()
            {
                int skillLevel = this.mCatHuntingSkill.SkillLevel;
                List<PreyWeightedData> possiblePrey = new List<PreyWeightedData>();


                #region Check Minor Pets For Versions Which Spawn At Users Hunting Level
                foreach (KeyValuePair<MinorPetSpecies, MinorPetData> dataPair in MinorPet.sData)
                {
                    PreyData preyData = dataPair.Value.PreyData;

                    if (preyData == null)
                    {
                        continue;
                    }

                    if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                    {
                        continue;
                    }

                    PreyWeightedData pwd = new PreyWeightedData();
                    pwd.SpawnWeight = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(preyData.MinSkillLevel, preyData.MaxSkillLevel, preyData.MinWeight, preyData.MaxWeight, skillLevel);
                    pwd.PreyID = (ulong)dataPair.Key;
                    pwd.IsMinorPet = true;
                    possiblePrey.Add(pwd);
                }
                #endregion

                #region Check Beetle Data For Versions Which Spawn At Users Hunting Level

                foreach (KeyValuePair<InsectType, InsectData> dataPair in InsectData.sData)
                {
                    BeetleData data = dataPair.Value as BeetleData;

                    if (data != null)
                    {
                        PreyData preyData = data.PreyData;

                        if (preyData == null)
                        {
                            continue;
                        }

                        if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                        {
                            continue;
                        }

                        PreyWeightedData pwd = new PreyWeightedData();
                        pwd.SpawnWeight = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(preyData.MinSkillLevel, preyData.MaxSkillLevel, preyData.MinWeight, preyData.MaxWeight, skillLevel);

                        if(this.mCatHuntingSkill.OppCreepingAndCrawlingCompleted)
                        {
                            if(preyData.Rarity == MinorPetRarity.Rare)
                            {
                                pwd.SpawnWeight += kAddedBeetleWeightCreepyCrawling[0];
                            }
                            else if (preyData.Rarity == MinorPetRarity.ExtraordinarilyUnusual)
                            {
                                pwd.SpawnWeight += kAddedBeetleWeightCreepyCrawling[1];
                            }
                        }

                        pwd.PreyID = (ulong)dataPair.Key;
                        pwd.IsMinorPet = false;
                        possiblePrey.Add(pwd);
                    }
                }
                #endregion

                if (possiblePrey.Count > 0)
                {          
                    return TrySpawnAndPlacePrey(RandomUtil.GetWeightedRandomObjectFromList<PreyWeightedData>(possiblePrey));
                }

                return null;
            }

            /// <summary>
            /// Same weighting as SpawnAndPlacePrey, limited to one prey type. Fish has no case
            /// here, so it produces no candidates and the method returns null.
            /// </summary>
            private ICatPrey SpawnAndPlacePreyOfType(CatHuntingSkill.PreyType preyType)
            {
                int skillLevel = this.mCatHuntingSkill.SkillLevel;
                List<PreyWeightedData> possiblePrey = new List<PreyWeightedData>();

                #region Check Minor Pets For Versions that Spawn At Users Hunting Level
                switch (preyType)
                {
                    case CatHuntingSkill.PreyType.Bird:
                    case CatHuntingSkill.PreyType.Snake:
                    case CatHuntingSkill.PreyType.Rodent:
                        case CatHuntingSkill.PreyType.Lizard:
                        case CatHuntingSkill.PreyType.Turtle:
                        {
                            foreach (KeyValuePair<MinorPetSpecies, MinorPetData> dataPair in MinorPet.sData)
                            {
                                PreyData preyData = dataPair.Value.PreyData;

                                if (preyData == null)
                                {
                                    continue;
                                }
                                if (preyData.PreyType != preyType)
                                {
                                    continue;
                                }

                                if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                                {
                                    continue;
                                }

                                PreyWeightedData pwd = new PreyWeightedData();
                                pwd.SpawnWeight = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(preyData.MinSkillLevel, preyData.MaxSkillLevel, preyData.MinWeight, preyData.MaxWeight, skillLevel);
                                pwd.PreyID = (ulong)dataPair.Key;
                                pwd.IsMinorPet = true;
                                possiblePrey.Add(pwd);
                            }
                            break;
                        }
                        #endregion

                        #region Check Beetle Data For Versions That Spawn At Users Hunting Level
                    case CatHuntingSkill.PreyType.Beetle:
                        {
                            foreach (KeyValuePair<InsectType, InsectData> dataPair in InsectData.sData)
                            {
                                BeetleData data = dataPair.Value as BeetleData;

                                if (data != null)
                                {
                                    PreyData preyData = data.PreyData;
                                    if (preyData == null)
                                    {
                                        continue;
                                    }

                                    if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                                    {
                                        continue;
                                    }

                                    PreyWeightedData pwd = new PreyWeightedData();
                                    pwd.SpawnWeight = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(preyData.MinSkillLevel, preyData.MaxSkillLevel, preyData.MinWeight, preyData.MaxWeight, skillLevel);

                                    if (this.mCatHuntingSkill.OppCreepingAndCrawlingCompleted)
                                    {
                                        if (preyData.Rarity == MinorPetRarity.Rare)
                                        {
                                            pwd.SpawnWeight += kAddedBeetleWeightCreepyCrawling[0];
                                        }
                                        else if (preyData.Rarity == MinorPetRarity.ExtraordinarilyUnusual)
                                        {
                                            pwd.SpawnWeight += kAddedBeetleWeightCreepyCrawling[1];
                                        }
                                    }

                                    pwd.PreyID = (ulong)dataPair.Key;
                                    pwd.IsMinorPet = false;
                                    possiblePrey.Add(pwd);
                                }
                            }
                            break;
                        }
                        #endregion
                }

                if (possiblePrey.Count > 0)
                {                    
                    return TrySpawnAndPlacePrey(RandomUtil.GetWeightedRandomObjectFromList<PreyWeightedData>(possiblePrey));
                }

                return null;
            }

            /// <summary>
            /// Creates the chosen minor pet or insect jig and places it; null means creation failed
            /// or placement failed, and PlacePrey has already destroyed the object in the latter
            /// case.
            /// </summary>
            private ICatPrey TrySpawnAndPlacePrey(PreyWeightedData pwd)
            {
                ICatPrey prey = null;
                if (pwd.IsMinorPet)
                {
                    prey = MinorPet.Make((MinorPetSpecies)pwd.PreyID, false, true) as ICatPrey;
                }
                else
                {
                    prey = CatHuntingComponent.CreateInsectJig((InsectType)pwd.PreyID);
                }

                if (prey != null)
                {
                    if (!PlacePrey(prey))
                    {
                        prey = null;
                    }
                }

                return prey;
            }

            /// <summary>
            /// Looks for a spot within 3 units of the cat, checking for pets. The prey is added
            /// fully transparent and then faded in. When no spot is found the prey is destroyed, so
            /// callers only ever receive a placed object or null.
            /// </summary>
            private bool PlacePrey(ICatPrey prey)
            {
                Vector3 position = Actor.Position;
                Vector3 forward = Actor.ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(prey, ref position, ref forward, 3f, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.CheckPets))
                {
                    prey.SetPosition(position);
                    prey.SetForward(forward);
                    prey.SetOpacity(0f, 0f);
                    prey.AddToWorld();
                    prey.FadeIn(false);

                    return true;
                }
                else
                {
                    prey.Destroy();
                    return false;
                }
            }
            #endregion            
        }
        #endregion        
    
        #region PetEatPrey Interaction
        /// <summary>
        /// A cat, dog or raccoon eats an unconscious prey off the floor. A cat far from fish runs
        /// closer and turns the meal into a CatchPrey hunt; a dog far away runs closer and sniffs
        /// before eating. The prey is destroyed in Cleanup once the eating loop has run.
        /// </summary>
        public class PetEatPrey : Interaction<Sim, ICatPrey>
        {
            [Tunable, TunableComment("The amount of time it should take a cat to finish a Prey, in minutes. 0.0+")]
            private static float kSimMinutesForCatToEatPrey = 10f;

            [TunableComment("The distance for a cat to get to a Prey for eating. 0.0+"), Tunable]
            private static float kCatEatingDistance = 1f;

            [Tunable,TunableComment("The distance for a kitten to get to a Prey for eating. 0.0+")]
            private static float kKittenEatingDistance = 1f;

            /// <summary>
            /// Compared squared in CatBehavior; only fish farther than this trigger the
            /// run-and-hunt path.
            /// </summary>
            [Tunable,TunableComment("The distance between the Prey and the cat for the cat to run the hunting behavior. 0.0+")]
            private static float kDistanceForCatHuntingBehavior = 16f;

            [Tunable, TunableComment("The distance away from the Prey the cat will run before starting the hunting behavior. Should be less than kDistanceForCatHuntingBehavior. 0.0+")]
            private static float kDistanceFromPreyForCatToHunting = 8f;

            [Tunable, TunableComment("The amount of time it should take a dog to finish a Prey, in minutes. 0.0+")]
            public static float kSimMinutesForDogToEatPrey = 5f;

            [Tunable, TunableComment("The distance for a dog to get to a Prey for eating. 0.0+")]
            public static float kDogEatingDistance = 1f;

            [Tunable, TunableComment("The distance for a puppy to get to a Prey for eating. 0.0+")]
            public static float kPuppyEatingDistance = 1f;

            /// <summary>
            /// Little dogs and little puppies stop 0.2 units from the prey instead of the 1 unit
            /// used by the larger animals.
            /// </summary>
            [Tunable, TunableComment("The distance for a little dog to get to a Prey for eating. 0.0+")]
            public static float kLittleDogEatingDistance = 0.2f;

            [Tunable, TunableComment("The distance for a little puppy to get to a Prey for eating. 0.0+")]
            public static float kLittlePuppyEatingDistance = 0.2f;

            /// <summary>
            /// Compared squared in DogBehavior: with the default of 15, a dog more than 15 units
            /// away runs to kDistanceFromPreyForDogToSniffAir and sniffs first.
            /// </summary>
            [Tunable,TunableComment("The distance between the Prey and the dog for the dog to run the sniffing behavior. 0.0+")]
            private static float kDistanceForDogSniffingBehavior = 15f;

            [TunableComment("The distance from the Prey the dog will run if it's going to sniff the air. Should be less than kDistanceForDogSniffingBehavior. 0.0+"), Tunable]
            private static float kDistanceFromPreyForDogToSniffAir = 7f;
            /// <summary>
            /// Set once the eating loop has run; Cleanup then destroys the prey through
            /// DestroyObject.
            /// </summary>
            private bool mDestroyPrey = false;
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The distance is measured before entry and passed on in squared form. Disabling the
            /// target's interactions keeps other Sims from using it during the meal. Raccoons reuse
            /// the cat tunables, and any other species fails.
            /// </summary>
            protected override bool Run()
            {
                bool success = false;
                float distance = Actor.GetDistanceToObjectSquared(Target);

                StandardEntry();
                Target.DisableInteractions();
                switch (Actor.SimDescription.Species)
                {
                    case CASAgeGenderFlags.Cat:
                        success = CatBehavior(distance);
                        break;
                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                        success = DogBehavior(distance);
                        break;
                    case CASAgeGenderFlags.Raccoon:
                        success = SharedNearDistanceBehavior(kCatEatingDistance, kSimMinutesForCatToEatPrey);
                        break;
                    default:
                        {
                            success = false;
                            break;
                        }
                }
                StandardExit();                
                return success;
            }

            public override void Cleanup()
            {
                if (mDestroyPrey)
                {
                    base.DestroyObject(base.Target);
                }

                base.Cleanup();
            }

            /// <summary>
            /// Runs with the pet run walk style to within the given radius; the walk style is
            /// released whatever the route result.
            /// </summary>
            private bool SharedFarDistanceBehavior(float routingDistance)
            {
                RequestWalkStyle(Sim.WalkStyle.PetRun);
                bool success = Actor.RouteToObjectRadius(Target, routingDistance);
                UnrequestWalkStyle(Sim.WalkStyle.PetRun);

                return success;
            }

            /// <summary>
            /// Routes within eating distance, plays the eat-off-floor loop and flags the prey for
            /// destruction even when the loop was interrupted. Cats get TastesLikeChicken for birds
            /// or Tasty for fish whatever the loop result, while the ate-fish event is sent only on
            /// success.
            /// </summary>
            private bool SharedNearDistanceBehavior(float routingDistance, float loopTime)
            {
                if (!Actor.RouteToObjectRadius(Target, routingDistance))
                {
                    return false;
                }

                CatHuntingSkill.PreyType preyType = Target.CatHuntingComponent.mPreyData.PreyType;

                EnterStateMachine("eatofffloor", "Enter", "x");

                SetParameter("isFish", preyType == CatHuntingSkill.PreyType.Fish);

                BeginCommodityUpdates();
                AnimateSim("EatOffFloorLoop");

                bool success = DoTimedLoop(loopTime, ExitReason.Default);

                EndCommodityUpdates(success);


                mDestroyPrey = true;

                AnimateSim("Exit");

                if (Actor.IsCat)
                {
                    switch (preyType)
                    {
                        case CatHuntingSkill.PreyType.Bird:
                            Actor.BuffManager.AddElement(BuffNames.TastesLikeChicken, Origin.FromEatingBird);
                            break;
                        case CatHuntingSkill.PreyType.Fish:
                            Actor.BuffManager.AddElement(BuffNames.Tasty, Origin.FromEatingFish);
                            break;
                    }
                }

                if (success && preyType == CatHuntingSkill.PreyType.Fish)
                {
                    EventTracker.SendEvent(EventTypeId.kAteFish, Actor, Target);
                }

                return success;
            }

            /// <summary>
            /// Example: a dog 20 units away has a squared distance of 400, above 225, so it runs to
            /// 7 units, plays a sniff reaction and then eats within its size and age distance. A
            /// dog within 15 units goes straight to eating.
            /// </summary>
            private bool DogBehavior(float distanceSquared)
            {
                bool isLittleDog = Actor.SimDescription.Species == CASAgeGenderFlags.LittleDog;

                if (distanceSquared > kDistanceForDogSniffingBehavior * kDistanceForDogSniffingBehavior)
                {
                    if (!SharedFarDistanceBehavior(kDistanceFromPreyForDogToSniffAir))
                    {
                        return false;
                    }

                    Actor.PlayReaction(ReactionTypes.Sniff, ReactionSpeed.ImmediateWithoutOverlay);
                }

                float routeToRadius = 0.0f;

                if (isLittleDog)
                {
                    routeToRadius = Actor.IsPuppy ? kLittlePuppyEatingDistance : kLittleDogEatingDistance;
                }
                else
                {
                    routeToRadius = Actor.IsPuppy ? kPuppyEatingDistance : kDogEatingDistance;
                }

                return SharedNearDistanceBehavior(routeToRadius, kSimMinutesForDogToEatPrey);
            }

            /// <summary>
            /// Only fish beyond kDistanceForCatHuntingBehavior trigger the hunt. The cat runs to 8
            /// units and queues CatchPrey with FromEatPreyInteraction, which leaves the fish for
            /// that hunt. If the push is refused, the cat falls through and eats normally.
            /// </summary>
            private bool CatBehavior(float distanceSquared)
            {
                if (Target.CatHuntingComponent.mPreyData.PreyType == CatHuntingSkill.PreyType.Fish
                    && distanceSquared > kDistanceForCatHuntingBehavior * kDistanceForCatHuntingBehavior )
                {
                    if (!SharedFarDistanceBehavior(kDistanceFromPreyForCatToHunting))
                    {
                        return false;
                    }

                    CatchPrey push = CatchPrey.Singleton.CreateInstance(Target, Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer) as CatchPrey;
                    push.FromEatPreyInteraction = true;
                    if (Actor.InteractionQueue.TryPushAsContinuation(this, push))
                    {
                        return true;
                    }
                }

                return SharedNearDistanceBehavior(Actor.IsKitten ? kKittenEatingDistance : kCatEatingDistance, kSimMinutesForCatToEatPrey);
            }
            #region Instance

            private sealed class Definition : InteractionDefinition<Sim, ICatPrey, PetEatPrey>
            {
                /// <summary>
                /// Requires the component, an unconscious prey and no parent, so prey in a mouth or
                /// in a slot cannot be eaten.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.CatHuntingComponent == null)
                    {
                        return false;
                    }

                    if (!target.IsUnconscious)
                    {
                        return false;
                    }

                    if (target.Parent != null)
                    {
                        return false;
                    }

                    return true;
                }
            }
            #endregion
        }
        #endregion        

        #region PetPutInInventory
        /// <summary>
        /// Stores an unconscious prey in the actor's inventory. A pet picks it up with the carry
        /// system and tucks it away, while a human routes close, swipes it and fades it out. On
        /// both paths the prey is destroyed if the inventory refuses it.
        /// </summary>
        public sealed class PetPutInInventory : Interaction<Sim, ICatPrey>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Actor.IsPet)
                {
                    // OnPickup is registered for event 101 of the pickup animation to switch the
                    // prey to its carried look.
                    if (!PetCarrySystem.PickUp(Actor, Target, 0.2f, OnPickup, 101u, false,false, null))
                    {
                        return false;
                    }

                    if (CarryUtils.PutInSimInventory(Actor))
                    {
                        Target.UpdateVisualState(CatHuntingModelState.InInventory);
                        return true;
                    }
                    else
                    {
                        Target.Destroy();
                        return false;
                    }
                }
                else
                {
                    if (!Actor.RouteToObjectRadius(Target, 0.5f))
                    {
                        return false;
                    }
                    Actor.RouteTurnToFace(Target.Position);

                    if (Target.InUse)
                    {
                        return false;
                    }

                    Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                    Target.FadeOut(true);

                    if (!Actor.Inventory.TryToAdd(Target))
                    {
                        Target.Destroy();
                        return false;
                    }

                    return true;
                }
            }

            public void OnPickup(StateMachineClient sender, IEvent evt)
            {
                Target.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Carried);
            }

            #region Instance
            private sealed class Definition : InteractionDefinition<Sim, ICatPrey, PetPutInInventory>
            {  
                
                #region InteractionDefinition overrides
                /// <summary>
                /// Pets cannot take a parented object, while humans skip that check; in both cases
                /// the prey must be unconscious.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.CatHuntingComponent == null)
                    {
                        return false;
                    }

                    if (a.IsPet && target.Parent != null)
                    {
                        return false;
                    }
                    return target.IsUnconscious;
                }

                /// <summary>
                /// Humans see the generic put-in-inventory name; other actors use the base name.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ICatPrey target, InteractionObjectPair iop)
                {
                    if (actor.IsHuman)
                    {
                        return Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/ScriptObject/PutInInventory:InteractionName");
                    }

                    return base.GetInteractionName(actor, target, iop);
                }
                #endregion

            }
            #endregion
        }
        #endregion
       
        #region GoCatchPrey
        /// <summary>
        /// A social in which the asking Sim (Actor) sends the cat (Target) hunting. Script events
        /// 101 and 102 of the transition animation show the balloons, roll whether a specific
        /// request is understood, and push StalkForPrey or fishing onto the cat as a continuation
        /// of its current interaction.
        /// </summary>
        public class GoCatchPrey : SocialInteractionA
        {
            /// <summary>
            /// Example: a cat at level 5 of a maximum of 10, with {5, 80}, understands 42.5 percent
            /// of the time before trait changes.
            /// </summary>
            [TunableComment("Range 0-100, Min/Max chance of cat understanding what Sim asked them to go hunt for linearly interpolated based on cat's hunting skill level."), Tunable]
            private static int[] kMinMaxChanceUnderstand = new int[2] { 5, 80 };

            [TunableComment("Range 0-100.  This value will be added to the ouctome of kMinMaxChanceUnderstand if the pet has the Genius trait."), Tunable]
            private static int kChanceUnderstandModGenius = 10;

            [Tunable, TunableComment("Range 0-100.  This value will be added to the ouctome of kMinMaxChanceUnderstand if the pet has the Clueless trait.")]
            private static int kChanceUnderstandModClueless = -10;
            
            /// <summary>
            /// Compared with the cat's skill level in GoCatchAnyPreyDefinition's test; the specific
            /// version below needs a higher level.
            /// </summary>
            [Tunable, TunableComment("Range 0-10.  The cat's hunting skill must be >= than this for catch anything version of the interaction to be available.")]
            private static int kCatchAnythingRequiredHuntingSkill = 4;

            [Tunable, TunableComment("Range 0-10.  The cat's hunting skill must be >= than this for catch specific prey version of the interaction to be available.")]
            private static int kCatchSpecificRequiredHuntingSkill = 5;

            #region definitions
            public static readonly string kCatchSpecificSocKey = "Go Catch Specific Prey";
            public static readonly string kCatchAnySocKey = "Go Catch Any Prey";
            #endregion

            #region GoCatchPresDefinition Sub-Class
            /// <summary>
            /// One menu entry per prey type. Constructing the Fish variant scans every lot for
            /// fishing points, which the test and the push read later.
            /// </summary>
            public class GoCatchPreyDefinition : Definition
            {
                public CatHuntingSkill.PreyType ChosenPreyType;
                /// <summary>
                /// Lot and hit pairs for each usable pond point found by PopulateFishingPoints.
                /// </summary>
                public List<Utilities.Pair<Lot, GameObjectHit>> FishingPoints = new List<Utilities.Pair<Lot, GameObjectHit>>();
                public GoCatchPreyDefinition()
                    : base(CatHuntingComponent.GoCatchPrey.kCatchSpecificSocKey, null, null, false)
                {
                }

                public GoCatchPreyDefinition(CatHuntingSkill.PreyType preyType)
                    : base(CatHuntingComponent.GoCatchPrey.kCatchSpecificSocKey, null, null, false)
                {
                    ChosenPreyType = preyType;

                    if (ChosenPreyType == CatHuntingSkill.PreyType.Fish)
                    {
                        PopulateFishingPoints();
                    }
                }

                /// <summary>
                /// Copies the chosen prey type onto the new instance before Init, so the script
                /// event handlers know what was asked for.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    GoCatchPrey gcp = new GoCatchPrey();
                    gcp.ChosenPreyType = this.ChosenPreyType;
                    gcp.Init(ref parameters);
                    return gcp;
                }

                /// <summary>
                /// Expands the single registered definition into one entry per PreyType value;
                /// creating the Fish entry triggers a lot scan each time the menu is built.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    foreach (CatHuntingSkill.PreyType value in System.Enum.GetValues(typeof(CatHuntingSkill.PreyType)))
                    {
                        results.Add(new InteractionObjectPair(new GoCatchPreyDefinition(value), target));
                    }
                }

                protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
                {
                    return CatHuntingComponent.LocalizeString(s.IsFemale, "PreyType"+ChosenPreyType);
                }

                public override string[] GetPath(bool isFemale)
                {
                    string owner = CatHuntingComponent.LocalizeString(isFemale, "HuntingPieMenu");
                    string hunt = CatHuntingComponent.LocalizeString(isFemale, "GoCatchA");
                    return new string[] { owner, hunt };
                }

                /// <summary>
                /// Reads the target cat's skill. It needs level kCatchSpecificRequiredHuntingSkill,
                /// the ability to catch this type and, for fish, a usable fishing point, then the
                /// fatigue check. Only the point and prey-type failures set a tooltip; a missing
                /// skill or too low a level simply hides the entry.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    CatHuntingSkill catHuntingSkill = target.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);

                    if (catHuntingSkill != null)
                    {
                        if (catHuntingSkill.SkillLevel >= kCatchSpecificRequiredHuntingSkill)
                        {
                            if (catHuntingSkill.CanCatchPreyOfType(ChosenPreyType))
                            {
                                if (ChosenPreyType == CatHuntingSkill.PreyType.Fish && !this.AreAnyFishingPointsValid(target))
                                {
                                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback( CatHuntingComponent.LocalizeString(a.IsFemale,"NoFishingSpotsTooltip"));                                    
                                    return false;
                                }

                                return PetManager.PetSkillFatigueTest(target, PetManager.PetSkillFatigeGreyedOutTooltipType.CatHunting, ref greyedOutTooltipCallback);
                            }
                            else
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CatHuntingComponent.LocalizeString(a.IsFemale,"NoPreyAtSkillLevelTooltip"));
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Adds a point for every representative pond position on each lot: lakeside hits
                /// always count, lake hits only while ponds are liquid.
                /// </summary>
                public void PopulateFishingPoints()
                {
                    foreach (Lot lot in LotManager.AllLotsWithoutCommonExceptions)
                    {
                        Vector3[] spawnPoints;
                        if (World.FindPondRepresentativePositions(lot.LotId, out spawnPoints) && spawnPoints.Length != 0)
                        {
                            foreach (Vector3 spawnPoint in spawnPoints)
                            {
                                GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(spawnPoint);

                                if (hit.mType == GameObjectHitType.ContourLakeside || (hit.mType == GameObjectHitType.ContourLake && PondManager.ArePondsLiquid()))
                                {
                                    FishingPoints.Add(new Utilities.Pair<Lot, GameObjectHit>(lot, hit));
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// A point counts when it lies on a community lot or on the cat's home lot.
                /// </summary>
                public bool AreAnyFishingPointsValid(Sim fishingCat)
                {
                    foreach (Utilities.Pair<Lot, GameObjectHit> data in this.FishingPoints)
                    {
                        if (data.First.IsCommunityLot || data.First == fishingCat.LotHome)
                        {
                            return true;
                        }                       
                    }

                    return false;
                }
             
            }
            #endregion            

            #region GoCatchAnyPreyDefinition Sub-Class

            /// <summary>
            /// Catch-anything entry: it needs level kCatchAnythingRequiredHuntingSkill and
            /// CanCatchAnything, then the fatigue check.
            /// </summary>
            public class GoCatchAnyPreyDefinition : Definition
            {
                public GoCatchAnyPreyDefinition()
                    : base(CatHuntingComponent.GoCatchPrey.kCatchAnySocKey, null, null, false)
                {
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    CatHuntingSkill catHuntingSkill = target.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);

                    if (catHuntingSkill != null)
                    {
                        if (catHuntingSkill.SkillLevel >= kCatchAnythingRequiredHuntingSkill)
                        {
                            if (catHuntingSkill.CanCatchAnything())
                            {
                                return PetManager.PetSkillFatigueTest(target, PetManager.PetSkillFatigeGreyedOutTooltipType.CatHunting, ref greyedOutTooltipCallback);
                            }
                        }
                    }

                    return false;
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    GoCatchPrey instance = new GoCatchPrey();
                    instance.Init(ref parameters);
                    return instance;
                }

                protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
                {
                    return CatHuntingComponent.LocalizeString(s.IsFemale, "GoCatchSomething");
                }

                public override string[] GetPath(bool isFemale)
                {
                    string owner = CatHuntingComponent.LocalizeString(isFemale, "HuntingPieMenu");
                    return new string[] { owner };
                }
            }
            #endregion

            /// <summary>
            /// The registered specific definition, built with no prey type; its AddInteractions
            /// generates the per-type entries.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new GoCatchPreyDefinition();
            public static readonly InteractionDefinition CatchAnySingleton = new GoCatchAnyPreyDefinition();
            public CatHuntingSkill.PreyType ChosenPreyType;

            /// <summary>
            /// Rolled on event 101 and read on event 102 of the same animation, so event 101 must
            /// fire first.
            /// </summary>
            private bool mCatUnderstands;

            #region SocialInteractionA Overrides
            /// <summary>
            /// Returning null suppresses the default speech balloons, because the script event
            /// handlers show their own.
            /// </summary>
            protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
            {
                return null;
            }

            protected override ThoughtBalloonManager.BalloonData CreateListenerSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
            {
                return null;
            }
            #endregion

            #region PlayOptionalTransitionAnimation Event Handlers
            /// <summary>
            /// Event 101 shows the hunting balloon over the asking Sim, and event 102 shows it over
            /// the cat and pushes the catch-anything stalk.
            /// </summary>
            public void OnGoCatchSomethingScriptEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt.EventId == 101u)
                {
                    ShowHuntingTopicBalloon(Actor);
                }
                else if (evt.EventId == 102u)
                {
                    ShowHuntingTopicBalloon(Target);
                    PushStalkForAnyPrey();
                }
            }

            /// <summary>
            /// Event 101 shows the requested prey over the asking Sim and rolls understanding. On
            /// event 102, an understanding cat repeats the balloon and hunts the requested type. A
            /// confused cat shows and hunts a random other type, or shows a question balloon and is
            /// forced into a failure hunt when no other type fits.
            /// </summary>
            public void OnGoCatchSpecificScriptEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt.EventId == 101u)
                {
                    ShowThoughtBalloonOfType(Actor, ChosenPreyType);
                    this.mCatUnderstands = RollDiceForCatUnderstands();
                }
                else if (evt.EventId == 102u)
                {
                    if (mCatUnderstands)
                    {
                        ShowThoughtBalloonOfType(Target, ChosenPreyType);
                        PushStalkForPrey(ChosenPreyType, false);

                    }
                    else
                    {
                        CatHuntingSkill.PreyType randomType;
                        bool foundTypeToGoHunt = TryFindOtherPreyType(out randomType);

                        if (foundTypeToGoHunt)
                        {
                            ShowThoughtBalloonOfType(Target, randomType);
                        }
                        else
                        {
                            ShowFailureObjectBalloon(Target);
                        }

                        // When no type was found, randomType keeps its Beetle default, but
                        // forceFailureObj is set, so the resulting stalk ends with a failure
                        // object.
                        PushStalkForPrey(randomType, !foundTypeToGoHunt);
                    }
                }
            }

            #endregion

            #region Helpers
            /// <summary>
            /// Interpolates the trait-scaled chance pair across 0 to the skill's maximum at the
            /// cat's level, then adds the Genius or Clueless modifier; the two are exclusive
            /// because of the else-if. Example: 42.5 for a Genius pet becomes 52.5. A cat without
            /// the skill never understands.
            /// </summary>
            private bool RollDiceForCatUnderstands()
            {
                CatHuntingSkill skill = Target.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);

                if (skill != null)
                {
                    float[] chance = GetTraitAdjustedChance(Actor, kMinMaxChanceUnderstand);
                    float actorChance = Sims3.Gameplay.Core.MathHelpers.LinearInterpolate(0, skill.MaxSkillLevel, chance[0], chance[1], skill.SkillLevel);

                    if (Target.HasTrait(TraitNames.GeniusPet))
                    {
                        actorChance += kChanceUnderstandModGenius;
                    }
                    else if (Target.HasTrait(TraitNames.CluelessPet))
                    {
                        actorChance += kChanceUnderstandModClueless;
                    }

                    return RandomUtil.RandomChance(actorChance);
                }

                return false;
            }

            /// <summary>
            /// Fish that is not forced to fail sends the cat to fish at a random usable point; with
            /// no usable point nothing is pushed. Every other request queues a StalkForPrey for
            /// that type, with the asking Sim as recipient and the failure flag passed through.
            /// </summary>
            private void PushStalkForPrey(CatHuntingSkill.PreyType preyType, bool forceFailureObj)
            {
                if (!forceFailureObj && preyType == CatHuntingSkill.PreyType.Fish)
                {
                    GoCatchPreyDefinition goCatchDefinition = this.InteractionDefinition as GoCatchPreyDefinition;

                    List<GameObjectHit> validFishingPoints = new List<GameObjectHit>();
                    foreach (Utilities.Pair<Lot, GameObjectHit> pair in goCatchDefinition.FishingPoints)
                    {
                        if (pair.First.IsCommunityLot || pair.First == this.Target.LotHome)
                        {
                            validFishingPoints.Add(pair.Second);
                        }
                    }


                    if (validFishingPoints.Count == 0)
                    {
                        return;
                    }

                    GameObjectHit randomPoint = RandomUtil.GetRandomObjectFromList<GameObjectHit>(validFishingPoints);

                    Terrain.CatFishHere push = Terrain.CatFishHere.Singleton.CreateInstance(Terrain.Singleton, this.Target, Target.InheritedPriority(), this.Autonomous, true) as Terrain.CatFishHere;

                    if (push != null)
                    {
                        push.Hit = randomPoint;
                        Target.InteractionQueue.TryPushAsContinuation(this.Target.CurrentInteraction, push);
                    }
                }
                else
                {
                    StalkForPrey stalkForPrey = StalkForPrey.Singleton.CreateInstance(this.Target, this.Target, this.Target.InheritedPriority(), this.Autonomous, true) as StalkForPrey;

                    if (stalkForPrey != null)
                    {
                        stalkForPrey.PushedByGoCatch = true;
                        stalkForPrey.ChosenPreyType = preyType;
                        stalkForPrey.PickAnyPrey = false;
                        stalkForPrey.PresentToID = this.Actor.SimDescription.SimDescriptionId;
                        stalkForPrey.ForceCatchFailureObject = forceFailureObj;

                        Target.InteractionQueue.TryPushAsContinuation(this.Target.CurrentInteraction, stalkForPrey);
                    }
                }
            }

            /// <summary>
            /// Queues a StalkForPrey that picks from all prey at the cat's level, with the asking
            /// Sim as recipient.
            /// </summary>
            private void PushStalkForAnyPrey()
            {
                StalkForPrey stalkForPrey = StalkForPrey.Singleton.CreateInstance(this.Target, this.Target, this.Target.InheritedPriority(), this.Autonomous, true) as StalkForPrey;

                if (stalkForPrey != null)
                {
                    stalkForPrey.PushedByGoCatch = true;
                    stalkForPrey.PickAnyPrey = true;
                    stalkForPrey.PresentToID = this.Actor.SimDescription.SimDescriptionId;
                    stalkForPrey.ForceCatchFailureObject = false;

                    Target.InteractionQueue.TryPushAsContinuation(this.Target.CurrentInteraction, stalkForPrey);
                }
            }

            /// <summary>
            /// A question-mark speech balloon, shown when a confused cat finds nothing else to
            /// hunt.
            /// </summary>
            private void ShowFailureObjectBalloon(Sim sim)
            {
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("balloon_question");
                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                data.mPriority = ThoughtBalloonPriority.High;
                data.mCoolDown = ThoughtBalloonCooldown.None;
                sim.ThoughtBalloonManager.ShowBalloon(data);
            }

            /// <summary>
            /// Picks the balloon art for a prey type; any unlisted type falls back to the turtle
            /// balloon.
            /// </summary>
            private void ShowThoughtBalloonOfType(Sim sim, CatHuntingSkill.PreyType preyType)
            {
                string topic;
                switch (preyType)
                {
                    case CatHuntingSkill.PreyType.Bird:
                        topic = "ep5_balloon_bird";
                        break;
                    case CatHuntingSkill.PreyType.Snake:
                        topic = "ep5_balloon_snake";
                        break;
                    case CatHuntingSkill.PreyType.Rodent:
                        topic = "ep5_balloon_rodent";
                        break;
                    case CatHuntingSkill.PreyType.Beetle:
                        topic = "balloon_beetles";
                        break;
                    case CatHuntingSkill.PreyType.Fish:
                        topic = "balloon_fish";
                        break;
                    case CatHuntingSkill.PreyType.Lizard:
                        topic = "ep5_balloon_lizard";
                        break;
                    case CatHuntingSkill.PreyType.Turtle:
                        topic = "ep5_balloon_turtle";
                        break;
                    default:
                        topic = "ep5_balloon_turtle";
                        break;
                }
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(topic);
                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                data.mPriority = ThoughtBalloonPriority.High;
                data.mCoolDown = ThoughtBalloonCooldown.None;
                sim.ThoughtBalloonManager.ShowBalloon(data);
            }

            private void ShowHuntingTopicBalloon(Sim sim)
            {
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("skillobjecthuntingcat");
                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                data.mPriority = ThoughtBalloonPriority.High;
                data.mCoolDown = ThoughtBalloonCooldown.None;
                sim.ThoughtBalloonManager.ShowBalloon(data);
            }

            /// <summary>
            /// Builds the set of other prey types available at the cat's level: minor pet types in
            /// range, Beetle if any beetle is in range, and Fish if a usable point exists and any
            /// fish is in range. The chosen type is excluded throughout. One type is picked
            /// uniformly, so a type with many species counts no more than one with a single
            /// species.
            /// </summary>
            private bool TryFindOtherPreyType(out CatHuntingSkill.PreyType preyType)
            {
                preyType = CatHuntingSkill.PreyType.Beetle;
                CatHuntingSkill skill = Target.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);

                if (skill == null)
                {
                    return false;
                }

                int skillLevel = skill.SkillLevel;

                Dictionary<CatHuntingSkill.PreyType, bool> typesToUse = new Dictionary<CatHuntingSkill.PreyType, bool>();
                #region Remove types from valid types
                foreach (KeyValuePair<MinorPetSpecies, MinorPetData> dataPair in MinorPet.sData)
                {
                    PreyData preyData = dataPair.Value.PreyData;

                    if (preyData == null)
                    {
                        continue;
                    }

                    if (preyData.PreyType == this.ChosenPreyType)
                    {
                        continue;
                    }

                    if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                    {
                        continue;
                    }

                    if (typesToUse.ContainsKey(preyData.PreyType))
                    {
                        continue;
                    }

                    typesToUse.Add(preyData.PreyType, true);
                }

                if (this.ChosenPreyType != CatHuntingSkill.PreyType.Beetle)
                {
                    foreach (KeyValuePair<InsectType, InsectData> dataPair in InsectData.sData)
                    {
                        BeetleData data = dataPair.Value as BeetleData;

                        if (data != null)
                        {
                            PreyData preyData = data.PreyData;

                            if (preyData == null)
                            {
                                continue;
                            }

                            if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                            {
                                continue;
                            }

                            typesToUse.Add(CatHuntingSkill.PreyType.Beetle, true);
                            break;
                        }
                    }
                }

                if (this.ChosenPreyType != CatHuntingSkill.PreyType.Fish)
                {
                    GoCatchPreyDefinition def = this.InteractionDefinition as GoCatchPreyDefinition;

                    if (def != null)
                    {
                        // Refills the definition's fishing points, because only the Fish variant
                        // scanned them at construction.
                        def.PopulateFishingPoints();

                        if (def.AreAnyFishingPointsValid(Target))
                        {
                            foreach (KeyValuePair<Sims3.Gameplay.Objects.Fishing.FishType, Sims3.Gameplay.Objects.Fishing.FishData> dataPair in Sims3.Gameplay.Objects.Fishing.Fish.sFishData)
                            {
                                PreyData preyData = dataPair.Value.PreyData;

                                if (preyData == null)
                                {
                                    continue;
                                }

                                if (!(skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel))
                                {
                                    continue;
                                }

                                typesToUse.Add(CatHuntingSkill.PreyType.Fish, true);
                                break;
                            }
                        }
                    }
                }

                if (typesToUse.Count == 0)
                {
                    return false;
                }

                preyType = RandomUtil.GetRandomObjectFromList(new List<CatHuntingSkill.PreyType>(typesToUse.Keys));
                #endregion
                return true;
            }
            #endregion
        }
        #endregion

        #region LocatePrey Interaction
        /// <summary>
        /// The cat sniffs the air and then marks every world object of the chosen prey type on the
        /// map, or every fishing spot when fish was chosen. If anything was marked, the skill's map
        /// tag alarm starts and the active Sim opens map view; otherwise a no-prey notification
        /// appears.
        /// </summary>
        public class LocatePrey : InteractionGameObjectHit<Sim, GameObject>
        {


            /// <summary>
            /// One definition per prey type, generated by AddInteractions and named after that
            /// type.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, GameObject, LocatePrey>
            {
                public CatHuntingSkill.PreyType ChosenPreyType;
                public Definition()
                {
                }

                public Definition(CatHuntingSkill.PreyType preyType)
                {
                    ChosenPreyType = preyType;
                }

                /// <summary>
                /// Only the cat itself or a non-Sim object can be the target. It needs the hunting
                /// skill and the ability to catch this type, then the fatigue check; a type the cat
                /// cannot catch gets a tooltip.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    Sim sim = target as Sim;
                    if (sim != null && a != sim)
                    {
                        return false;
                    }

                    CatHuntingSkill catHuntingSkill = a.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);

                    if (catHuntingSkill != null)
                    {
                        if (catHuntingSkill.CanCatchPreyOfType(this.ChosenPreyType))
                        {
                            return PetManager.PetSkillFatigueTest(a, PetManager.PetSkillFatigeGreyedOutTooltipType.CatHunting, ref greyedOutTooltipCallback);
                        }
                        else
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback( CatHuntingComponent.LocalizeString(a.IsFemale,"NoPreyAtSkillLevelTooltip"));
                        }
                    }

                    return false;
                }

                /// <summary>
                /// The base test runs first. For player clicks, water, sand and downhill hits are
                /// refused, and any other hit, plain terrain included, must be routable and free of
                /// a pool. Autonomous requests skip the hit checks.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult baseTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);

                    if(!IUtil.IsPass(baseTestResult))
                    {
                        return baseTestResult;
                    }

                    if (!parameters.Autonomous)
                    {
                        GameObjectHitType mType = parameters.Hit.mType;
                        Route route;
                        switch (mType)
                        {
                            case GameObjectHitType.kHitTerrainDownhill:
                            case GameObjectHitType.kHitSand:
                            case GameObjectHitType.kHitPoolwaterArea:
                            case GameObjectHitType.ContourLake:
                            case GameObjectHitType.ContourLakeside:
                            case GameObjectHitType.kHitPoolwaterPlane:
                            case GameObjectHitType.kHitPoolEdge:
                                {
                                    return InteractionTestResult.Gen_BadTerrainType;
                                }
                            default:
                                {
                                    route = parameters.Actor.CreateRoute();

                                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                                    {
                                        return InteractionTestResult.Gen_BadTerrainType;
                                    }

                                    LotLocation loc = LotLocation.Invalid;
                                    ulong lotId = World.GetLotLocationAtFloor(parameters.Hit.mPoint, ref loc);
                                    if (World.HasPool(lotId, loc))
                                    {
                                        return InteractionTestResult.Gen_BadTerrainType;
                                    }
                                    break;
                                }
                        }

                    }

                    return InteractionTestResult.Pass;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    foreach (CatHuntingSkill.PreyType value in System.Enum.GetValues(typeof(CatHuntingSkill.PreyType)))
                    {
                        results.Add(new InteractionObjectPair(new Definition(value), target));
                    }
                }

                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return CatHuntingComponent.LocalizeString(actor.IsFemale, "PreyType"+ChosenPreyType);
                }

                public override string[] GetPath(bool isFemale)
                {
                    string owner = CatHuntingComponent.LocalizeString(isFemale, "HuntingPieMenu");
                    string hunt = CatHuntingComponent.LocalizeString(isFemale, "LocatePrey");
                    return new string[] { owner, hunt };
                }
            }
            #region Instance

            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion

            #region Overrides

            public override ThumbnailKey GetIconKey()
            {
                ResourceKey key = ResourceKey.CreatePNGKey("w_hunting_cat_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                return new ThumbnailKey(key, ThumbnailSize.Small);
            }

            /// <summary>
            /// Inserts the localized prey type name into the running interaction's display name.
            /// </summary>
            public override string GetInteractionName()
            {

                Definition def = InteractionDefinition as Definition;
                string preyType = CatHuntingComponent.LocalizeString(Actor.IsFemale, "PreyType" + def.ChosenPreyType);

                return CatHuntingComponent.LocalizeString(Actor.IsFemale, "LocatePreyInteractionName", preyType);
            }

            protected override bool Run()
            {

                #region Move to the Ground Position Of The Target
                // Terrain clicks and indoor points do not route to the hit point; a cat that is
                // indoors only walks out near the front door or mailbox. Any other outdoor point
                // is routed to directly.
                if (Hit.mType == GameObjectHitType.kHitTerrain || Hit.mType == GameObjectHitType.kGround || !World.IsPositionOutside(Hit.mPoint))
                {
                    if (!Actor.IsOutside)
                    {

                        Abstracts.Door door = null;
                        if (!Actor.LotCurrent.RouteToFrontDoorOrMailbox(Actor, Sim.MinDistanceFromDoorWhenGoingIntoYard, Sim.MaxDistanceFromDoorWhenGoingIntoYard, ref door, true))
                        {
                            return false;
                        }
                    }
                }
                else if (!Actor.RouteToPoint(Hit.mPoint))
                {
                    return false;
                }
                StandardEntry();

                BeginCommodityUpdates();

                Actor.PlaySoloAnimation("ac_hunting_locatePrey_sniffAir_x", ProductVersion.EP5);

                CatHuntingSkill.PreyType chosenPrey = (InteractionDefinition as Definition).ChosenPreyType;
                // Old cat hunting tags are cleared first so that only this search's results remain
                // on the map.
                this.Actor.MapTagManager.RemoveMapTagsOfType(Sims3.UI.MapTagType.CatHunting);

                bool shouldTurnOnMapTag = false;
                if (chosenPrey == CatHuntingSkill.PreyType.Fish)
                {
                    FishingSpot[] fishingSpots = Queries.GetObjects<FishingSpot>();

                    if (fishingSpots.Length > 0)
                    {
                        shouldTurnOnMapTag = true;
                        foreach (FishingSpot spot in fishingSpots)
                        {
                            CatHuntingMapTag cht = new CatHuntingMapTag(spot, this.Actor,CatHuntingSkill.PreyType.Fish);
                            this.Actor.MapTagManager.AddTag(cht);
                        }
                    }
                }
                else
                {
                    // Every world object implementing ICatPrey is scanned; objects without a
                    // component or prey data are skipped.
                    ICatPrey[] preys = Queries.GetObjects<ICatPrey>();
                    if (preys.Length > 0)
                    {
                        foreach (ICatPrey prey in preys)
                        {
                            CatHuntingComponent cht = prey.CatHuntingComponent;
                            if (cht != null)
                            {
                                PreyData data = cht.mPreyData;
                                if (data != null)
                                {
                                    if (data.PreyType == chosenPrey)
                                    {
                                        shouldTurnOnMapTag = true;
                                        CatHuntingMapTag chmt = new CatHuntingMapTag(prey as GameObject, this.Actor, data.PreyType);
                                        this.Actor.MapTagManager.AddTag(chmt);
                                    }
                                }

                            }
                        }
                    }
                }

                if (shouldTurnOnMapTag)
                {
                    // The skill is expected to exist because the definition's test required it.
                    CatHuntingSkill skill = this.Actor.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);
                    skill.StartMapTagAlarm();

                    if (!CameraController.IsMapViewModeEnabled() && Actor.IsActiveSim)
                    {
                        Sims3.Gameplay.Core.Camera.ToggleMapView();
                    }
                }
                else
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Core/Terrain:NoPreyFound",Actor), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
                }
                
                EndCommodityUpdates(true);
                StandardExit();

                return true;
                #endregion
            }
            #endregion
        }
        #endregion

        #region DEBUG_SetAsNotPresented
        /// <summary>
        /// Debug interaction that clears the presented flag so PresentTo can run again on the same
        /// object; its test lists it only when the flag is set.
        /// </summary>
        private sealed class DEBUG_SetAsNotPresented : ImmediateInteraction<Sim, ICatPrey>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.CatHuntingComponent.mHasBeenPresented = false;

                return true;
            }
            #region Instance Configuration
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, ICatPrey, DEBUG_SetAsNotPresented>
            {
               #region ActorlassInteractionDefinition Overrides
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    CatHuntingComponent catHuntingComponent = target.CatHuntingComponent;
                    if (catHuntingComponent == null)
                    {
                        return false;
                    }

                    return catHuntingComponent.mHasBeenPresented;
                }

                protected override string GetInteractionName(Sim actor, ICatPrey target, InteractionObjectPair iop)
                {
                    return CatHuntingComponent.LocalizeString(actor.IsFemale,"SetAsNotPresented");
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
