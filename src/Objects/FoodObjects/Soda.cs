/*
 * Defines a soda can object that a Sim can drink from the world or from an inventory, along with
 * the helpers that create, randomize, stack, thumbnail and serialize it. Creation passes a
 * SodaInitParameters carrying the SodaType, and OnCreation reads it back. Every step that changes
 * mSodaType is followed by UpdateMaterialState, which indexes sMaterialStates by the enum value so
 * the can's look matches its type. Drinking goes through DrinkSoda: the world path walks to the
 * can and pulls it out of the world, then both paths share DrinkAction, which rolls for an
 * explosion and applies per-type effects. The can is destroyed in Cleanup once StandardEntry has
 * been called.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Metadata;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// Carries the chosen SodaType from CreateSoda into OnCreation. The protected parameterless
    /// constructor leaves the type at AllFizz.
    /// </summary>
    public class SodaInitParameters : Simulator.ObjectInitParameters
    {
        public Sims3.Gameplay.Objects.FoodObjects.Soda.SodaType SodaType
        {
            get
            {
                return this.mSodaType;
            }
        }
        protected SodaInitParameters()
        {
        }
        public SodaInitParameters(Soda.SodaType sodaType)
        {
            this.mSodaType = sodaType;
        }
        protected Soda.SodaType mSodaType = Soda.SodaType.AllFizz;
    }

    /// <summary>
    /// The soda type is the object's only state of its own. It drives the catalog text, material,
    /// thumbnail, stacking, export data and drink outcome.
    /// </summary>
    public class Soda : GameObject, Sims3.Gameplay.Interfaces.INotHauntable, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        public override string CatalogName
        {
            get
            {
                // Builds a key from the type name, so AllFizz looks up
                // "Gameplay/Objects/FoodObjects/Soda:AllFizzSodaName". The description below
                // reuses the same key.
                return Soda.LocalizeString(string.Format("{0}SodaName", this.mSodaType), new object[0]);
            }
        }

        public override string CatalogDescription
        {
            get
            {
                return Soda.LocalizeString(string.Format("{0}SodaName", this.mSodaType), new object[0]);
            }
        }

        public Sims3.Gameplay.Objects.FoodObjects.Soda.SodaType Type
        {
            get
            {
                return this.mSodaType;
            }
        }

        /// <summary>
        /// Stays DietGlunkaCola when an object is created without SodaInitParameters.
        /// </summary>
        protected Soda.SodaType mSodaType = Soda.SodaType.DietGlunkaCola;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Soda.LocalizeString(false, name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Soda.sLocalizationKey + ":" + name, parameters);
        }

        public Soda()
        {
        }

        /// <summary>
        /// The type has to be taken from the init parameters before UpdateMaterialState runs;
        /// otherwise the material would show the default type.
        /// </summary>
        public override void OnCreation()
        {
            // Check if we are supposed a specific type of soda.
            SodaInitParameters parameters = Sims3.SimIFace.Simulator.GetObjectInitParameters(ObjectId) as SodaInitParameters;
            if (parameters != null)
            {
                this.mSodaType = parameters.SodaType;
            }

            this.UpdateMaterialState();

            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Adds an ItemComponent that is given the Sim type.
            base.AddComponent<Sims3.Gameplay.ObjectComponents.ItemComponent>(new List<Type>(new Type[]
			{
				typeof(Sim)
			}));

            // Applies the material again at startup, because OnCreation is not the only way an
            // object reaches this point.
            this.UpdateMaterialState();

            SetGeometryState("foodSurface");

            // The same definition is added to the world and the inventory menus. The world case
            // runs Run, and the inventory case runs RunFromInventory.
            AddInteraction(DrinkSoda.Singleton);
            AddInventoryInteraction(DrinkSoda.Singleton);
        }

        protected override void AddDebugInteractions(List<Sims3.Gameplay.Interactions.InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_ChangeSodaType.Singleton);

            base.AddDebugInteractions(debugInteractions);
        }

        public static Soda CreateSoda(Soda.SodaType sodaType)
        {
            SodaInitParameters initParameters = new SodaInitParameters(sodaType);

            // The object is created out of the world, and the type travels in initParameters so
            // that OnCreation can apply it.
            IGameObject soda = GlobalFunctions.CreateObjectOutOfWorld(Soda.kMedatorInstanceName, null, initParameters);

            Soda sodaGameObject = soda as Soda;

            // Returns null when creation fails or produces some other object type. In the second
            // case that object is destroyed first, so nothing is left behind.
            if (sodaGameObject != null)
            {
                // Set the type again just in case the first time didn't work
                sodaGameObject.mSodaType = sodaType;
                sodaGameObject.UpdateMaterialState();
            }
            else if (soda != null)
            {
                // Something was wrong with the medator instance name, the object is a different type 
                soda.Destroy();
            }

            return sodaGameObject;
        }

        public static Soda CreateSodaAndAddToInventory(Sim owner, Soda.SodaType type)
        {
            // Returns null when there is no owner or inventory, when creation fails, or when the
            // inventory refuses the can. kReceiveSoda is sent only on a successful add.
            if (owner != null && owner.Inventory != null)
            {
                Soda soda = Soda.CreateSoda(type);

                if (soda != null)
                {
                    if (owner.Inventory.TryToAdd(soda))
                    {
                        EventTracker.SendEvent(EventTypeId.kReceiveSoda, owner, soda);

                        return soda;
                    }
                    else
                    {
                        // Inventory was full, not much we can do with this soda so destroy it.
                        soda.Destroy();
                    }
                }
            }

            return null;
        }

        public static Soda.SodaType GetRandomSodaType()
        {
            // GetWeightedIndex gives 0–7 over the eight weights, and adding 1 skips None. For
            // example, index 6 maps to 7, GoldenCanSoda, whose weight of 2 out of a total of 82
            // gives about a 2.4% chance.
            SodaType randomSoda = (SodaType)(RandomUtil.GetWeightedIndex(Soda.kSodaWeights) + 1);

            return randomSoda;
        }

        public static ThumbnailKey GetThumbnailKey(Soda.SodaType type)
        {
            ResourceKey resourceKey = UIUtils.GetModelResourceKey(Soda.kMedatorInstanceName);
            // The thumbnail's state group is the 32-bit hash of the material state name for the
            // type, so every type gets its own thumbnail of the same model.
            uint stateGroupId = ResourceUtils.HashString32(Soda.sMaterialStates[(int)type]);

            return new ThumbnailKey(resourceKey, ThumbnailSize.Medium, 0u, stateGroupId);
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return Soda.GetThumbnailKey(this.mSodaType);
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        public override bool StacksWith(IGameObject other)
        {
            Soda otherSoda = other as Soda;

            // Only cans of exactly the same type share a stack; any non-Soda object never stacks.
            return otherSoda != null && otherSoda.mSodaType == this.mSodaType;
        }
        
        public void UpdateMaterialState()
        {
            // Looks up by the enum's integer value, so this is only defined for None through
            // CitrusOxide.
            this.SetMaterial(Soda.sMaterialStates[(int)this.mSodaType]);            
        }

        /// <summary>
        /// Position must match the SodaType order: index 0 belongs to None, and 1–8 belong to
        /// DietGlunkaCola through CitrusOxide. Invalid has no entry.
        /// </summary>
        protected static string[] sMaterialStates = new string[]{
            "Unused",
            "DietGlunka",
            "NewGlunka",
            "Glunka",
            "MountainRunoff",
            "DietMountainRunoff",
            "AllFizz",
            "GoldenCanSoda",
            "CitrusOxide",
        };

		#region Testing
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            // The type is stored as one byte under kExportGuidSodaType. ImportContent reads it
            // back under the same key.
            writer.WriteByte(kExportGuidSodaType, (byte)this.mSodaType);

            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            byte sodaType;
            // Get the soda type, defaulting to None if it's not present.
            reader.ReadByte(kExportGuidSodaType, out sodaType, (byte)0);
            this.mSodaType = (Soda.SodaType)sodaType;

            UpdateMaterialState();

            return success;
        }

        private const uint kExportGuidSodaType = 0x0E951132; 
		#endregion

        /// <summary>
        /// Substring(6) removes "Sims3.", and the dots become slashes, giving
        /// "Gameplay/Objects/FoodObjects/Soda".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.FoodObjects".Substring(6).Replace('.', '/') + "/Soda";

        private sealed class DrinkSoda : Interaction<Sim, Soda>
        {
            public static readonly InteractionDefinition Singleton = new Soda.DrinkSoda.Definition();

            protected override bool Run()
            {
                // Fails without side effects if the Sim can't get within 0.5 of the can.
                if (!Actor.RouteToObjectRadius(Target, 0.5f))
                {
                    return false;
                }

                StandardEntry();
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                // Fades the can out and removes it from the world, then resets opacity to 1 so the
                // object isn't left invisible.
                Target.FadeOut(true);
                Target.RemoveFromWorld();
                Target.SetOpacity(1f, 0f);
                EndCommodityUpdates(true);
                StandardExit(false);

                // The drink itself happens after the world handling, along the same path as an
                // inventory drink.
                return DrinkAction();
            }

            protected override bool RunFromInventory()
            {
                return DrinkAction();
            }

            private bool DrinkAction()
            {
                // Guards against a second StandardEntry when the actor is still listed among the
                // can's users.
                if (!Target.ActorsUsingMe.Contains(Actor))
                {
                    this.StandardEntry();
                }

                // Enters the "soda" state machine with the can as its "soda" actor, and passes the
                // Sim's age so the animations match it.
                EnterStateMachine("soda", "Enter", "x", "soda");
                mCurrentStateMachine.SetActor("soda", Target);
                mCurrentStateMachine.SetParameter("age", Actor.SimDescription.Age);

                Target.SetGeometryState("foodHarvest");

                BeginCommodityUpdates();

                // The base chance is 0.05. All Fizz adds 0.1, so with default tuning it explodes
                // 15% of the time and every other type 5%.
                float explosionChance = kSodaExplosionFailChance;

                // All Fizz has a higher chance of exploding.
                if (Target.mSodaType == SodaType.AllFizz)
                {
                    explosionChance += kAllFizzAdditionalExplosionChance;
                }

                // Soda explodes when opened.
                bool didDrinkingSucceed = !RandomUtil.RandomChance01(explosionChance);

                // Drinking mishap.
                // Drinking success should only return true if we are able ato force a Sim to finish their action,
                // because the action ended.
                bool didDrinkingForceSuccess = false;

                // An explosion plays its own exit and skips every drinking effect, but the can is
                // still destroyed in Cleanup.
                if (!didDrinkingSucceed)
                {
                    AnimateSim("ExplosionExit");
                }
                else
                {
                    AnimateSim("Drink");

                    // The New Glunka always plays the disgusted exit and shows a notice. It adds
                    // Nauseous with chance kNewGlunkaNauseousChance, 20% by default.
                    if (Target.mSodaType == SodaType.TheNewGlunka)
                    {
                        AnimateSim("DisgustingExit");

                        if (RandomUtil.RandomChance01(kNewGlunkaNauseousChance))
                        {
                            Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromDisgustingSoda);
                        }

                        Actor.ShowTNSIfSelectable(Soda.LocalizeString(Actor.IsFemale, "NewGlunkaDisgustingTNS", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                    }
                    else if (Target.mSodaType == SodaType.GoldenCanSoda)
                    {
                        AnimateSim("GoldenExit");

                        // Pays kGoldenCanSimoleonReward, 25000 by default, to the drinking Sim.
                        Actor.ModifyFunds(kGoldenCanSimoleonReward);

                        Actor.ShowTNSIfSelectable(Soda.LocalizeString(Actor.IsFemale, "GoldenCanRewardTNS", new object[] { Actor, Soda.kGoldenCanSimoleonReward }), StyledNotification.NotificationStyle.kSocialPositive, Actor.ObjectId, Target.ObjectId);
                    }
                    else
                    {
                        AnimateSim("NormalExit");
                    }

                    // Every successful drink, whatever the type, sends kDrinkSoda, adds SugarRush
                    // and raises Hunger by kHungerFillAmount.
                    EventTracker.SendEvent(EventTypeId.kDrinkSoda, Actor, Target);
                    Actor.BuffManager.AddElement(BuffNames.SugarRush, Origin.FromVendingMachineSoda);
                    Actor.Motives.ChangeValue(CommodityKind.Hunger, Soda.kHungerFillAmount);
                    didDrinkingForceSuccess = true;
                }

                EndCommodityUpdates(didDrinkingForceSuccess);

                StandardExit();

                // Returns false after an explosion, so only a completed drink counts as a success.
                return didDrinkingForceSuccess;
            }

            public override void Cleanup()
            {
                // A can is destroyed only once StandardEntry has run. If routing fails in Run, the
                // can survives.
                if (StandardEntryCalled)
                {
                    DestroyObject(Target);
                }

                base.Cleanup();
            }

            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sim, Soda, Soda.DrinkSoda>
            {
                /// <summary>
                /// Always available, with no conditions on the Sim or the can.
                /// </summary>
                protected override bool Test(Sim a, Soda target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        private sealed class DEBUG_ChangeSodaType : ImmediateInteraction<IActor, Soda>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Takes the type from the Definition that produced this menu entry. Each entry
                // carries one type.
                Target.mSodaType = (InteractionObjectPair.InteractionDefinition as Definition).SodaType;
                Target.UpdateMaterialState();

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Soda, DEBUG_ChangeSodaType>
            {
                /// <summary>
                /// The Singleton's Definition keeps the default None; only the entries built in
                /// AddInteractions hold a real type.
                /// </summary>
                private SodaType mSodaType;

                public SodaType SodaType
                {
                    get
                    {
                        return mSodaType;
                    }
                }

                public Definition()
                {
                }

                public Definition(SodaType sodaType)
                {
                    mSodaType = sodaType;
                }

                protected override string GetInteractionName(IActor a, Soda target, InteractionObjectPair interaction)
                {
                    return Soda.LocalizeString(string.Format("{0}SodaName", mSodaType));
                }

                public override string[] GetPath(bool isFemale)
                {
                    // Groups all the entries under one "Change Soda Type..." submenu.
                    return new string[] { "Change Soda Type" + Localization.Ellipsis };
                }

                protected override bool Test(IActor a, Soda target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden while the can is in use, so a Sim mid-drink doesn't see the type
                    // change under it.
                    return !target.InUse;
                }

                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, Soda target, List<InteractionObjectPair> results)
                {
                    // Expands the one debug interaction into eight entries, one for each drinkable
                    // type. None and Invalid are left out.
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.AllFizz), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.CitrusOxide), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.DietGlunkaCola), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.DietMountainRunoff), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.GlunkaClassic), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.TheNewGlunka), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.MountainRunoff), target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new DEBUG_ChangeSodaType.Definition(SodaType.GoldenCanSoda), target));
                }
            }
        }

        /// <summary>
        /// The model instance used both to create cans and to build their thumbnail keys.
        /// </summary>
        protected const string kMedatorInstanceName = "foodVendDrink";

        /// <summary>
        /// The numeric order matters: it indexes sMaterialStates and kSodaWeights (offset by 1),
        /// and it is what gets exported as a byte.
        /// </summary>
        public enum SodaType
        {
            None,
            DietGlunkaCola,
            TheNewGlunka,
            GlunkaClassic,
            MountainRunoff,
            DietMountainRunoff,
            AllFizz,
            GoldenCanSoda,
            CitrusOxide,
            Invalid
        }

        [TunableComment("Range:  0 - 1  Description:  This is the chance that the soda will explode upon opening")]
        [Tunable]
        private static float kSodaExplosionFailChance = .05f;

        [TunableComment("Range:  0 - 1  Description:  The additional chance that an All Fizz soda has to explode")]
        [Tunable]
        private static float kAllFizzAdditionalExplosionChance = .1f;

        [TunableComment("Range:  0 - 100  Description:  The amount of Hunger that Soda satisfies")]
        [Tunable]
        private static float kHungerFillAmount = 5f;

        [TunableComment("Range:  0 - 1  Description:  This is the chance that New Glunka will give the sim the Nauseous buff")]
        [Tunable]
        private static float kNewGlunkaNauseousChance = .2f;

        [TunableComment("Range:  0 - 1  Description:  This is the number of simoleons that the Golden Can awards the sim")]
        [Tunable]
        private static int kGoldenCanSimoleonReward = 25000;

        [Tunable]
        [TunableComment("List of floats representing the random weight of each soda type.  DietGlunkaCola, TheNewGlunka, GlunkaClassic, MountainRunoff DietMountainRunoff, AllFizz, GoldenCanSoda, CitrusOxide")]
        private static float[] kSodaWeights = new float[]{10f, 15f, 10f, 10f, 10f, 15f, 2f, 10f};
    }
}
