using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;
using Sims3.Metadata;
using Sims3.UI;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>
    /// Garden flower that gathers dew on a random timer and offers Shake and Collect Dew. Dew is
    /// present exactly when mDewDropVFX is non-null.
    /// </summary>
    public class DroopingFlower : GameObject, INotHauntable, IHasFutureWorldTogglePathFootprint
    {

        #region Private Variables
        /// <summary>
        /// Sparkle effect shown while the flower holds dew.
        /// </summary>
        private const string kDewDropVFXName = "ep11DroopingFlowerTwinkle_main";

        /// <summary>
        /// The instance name of the animatable flower.
        /// </summary>
        private const string kAnimatableFlowerInstanceName = "droopingFlower";
        #endregion

        #region Public Variables
        /// <summary>
        /// Localization key.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Objects/Gardening/DroopingFlower";

        /// <summary>
        /// Read as [min,max] by AddDewAlarm. Both values feed RandomUtil.GetInt, so the array must
        /// hold at least two entries.
        /// </summary>
        [Tunable, TunableComment("Range: Minutes.  Description: Time range [min,max] that plant will produce a dew drop.")]
        private static int[] kTimeRangeToMakeDew = new[] { 60, 120 };

        /// <summary>
        /// Index-aligned with kFlowerMaterialNames and kFlowerDewTypes. Adding a flower means
        /// adding to all three arrays in the same position.
        /// </summary>
        private static string[] kFlowerInstanceNames = new[] { "droopingFlowerPloppablePink", "droopingFlowerPloppableRed", "droopingFlowerPloppableOrange", "droopingFlowerPloppableYellow", "droopingFlowerPloppableBlue" };

        /// <summary>
        /// Indexed by mFlowerInstanceIndex, so its order must match kFlowerInstanceNames. For
        /// example, index 4 is "blue".
        /// </summary>
        private static string[] kFlowerMaterialNames = new[] { "pink", "red", "orange", "yellow", "blue" };

        /// <summary>
        /// Each flower corresponds to a different dew type.
        /// </summary>
        private static DewTypes[] kFlowerDewTypes = new[] { DewTypes.PinkDew, DewTypes.RedDew, DewTypes.OrangeDew, DewTypes.YellowDew, DewTypes.BlueDew };
        #endregion

        #region Private Methods
        /// <summary>
        /// Prefixes the name with this object's key. For example, "Shake" becomes
        /// "Gameplay/Objects/Gardening/DroopingFlower:Shake".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Check if flower has dew.
        /// </summary>
        public bool HasDewDrop
        {
            get
            {
                // The dew state lives only in the effect handle, so any path that removes the
                // effect must also null the field.
                return mDewDropVFX != null;
            }
        }
        #endregion

        #region Bindings
        /// <summary>
        /// Holds kInvalidHandle whenever no dew alarm is pending. ClearDewAlarm relies on this.
        /// </summary>
        private AlarmHandle mDewAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Determines which flower this instance is.
        /// </summary>
        private int mFlowerInstanceIndex = 1;

        private IGameObject mAnimatableFlower;
        private VisualEffect mDewDropVFX;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DroopingFlower()
        {
        }

        /// <summary>
        /// Called when the object is created.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            //Determine the index of this object of the instance names.
            uint i = 0;
            // If no name matches, mFlowerInstanceIndex keeps its default of 1, which is red.
            foreach (string instanceName in kFlowerInstanceNames)
            {
                if (instanceName == ObjectInstanceName)
                {
                    mFlowerInstanceIndex = (int)i;
                    break;
                }
                i++;
            }

            // Starts the first dew timer for a newly created flower.
            AddDewAlarm();
        }

        /// <summary>
        /// Called when the object is loaded from a game or placed via BuildBuy.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(Shake.Singleton);
            AddInteraction(CollectDew.Singleton);

            // InUse restores the footprint to match whether someone is currently using the flower.
            SetPathingToggleFootprint(InUse);
        }

        /// <summary>
        /// Called when the object has been reset.
        /// </summary>
        /// <param name="resetInformation">Information about the object's reset states</param>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            SetPathingToggleFootprint(InUse);

            // A reset drops any current dew and restarts the timer, so the flower never keeps dew
            // alongside a pending alarm.
            RemoveDew();
            AddDewAlarm();
        }

        #region States

        /// <summary>
        /// The Sim selects "Shake" to shake off rain from flower for either a rain shower of larger rain drops.
        /// </summary>
        public class Shake : Interaction<Sim, DroopingFlower>
        {
            [Tunable, TunableComment("Range: Positive Float.  Description: Hygiene bump the Sim will receive when Light Rain outcome occurs.")]
            private static float kHygieneBumpFromRain = 10.0f;

            /// <summary>
            /// The four weights map to switch cases 0 to 3. The array length must stay at four or
            /// extra indices fall into the default case.
            /// </summary>
            [Tunable, TunableComment("Range: 0-100 (must add up to 100).  Description: Weighted chance of outcomes [Make Dew,Rain Shower, Large Droplet, Nothing]")]
            private static float[] kOutcomeChances = new[] { 25.0f, 25.0f, 25.0f, 25.0f };

            /// <summary>
            /// Interaction definition.
            /// </summary>
            // ReSharper disable once StaticFieldInGenericType
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Interaction definition class.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, DroopingFlower, Shake>
            {
                protected override bool Test(Sim actor, DroopingFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, DroopingFlower target, InteractionObjectPair iop)
                {
                    return LocalizeString("Shake");
                }
            }

            /// <summary>
            /// Run interaction.
            /// </summary>
            /// <returns>True on success, else false.</returns>
            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                if (Actor.HasExitReason())
                {
                    return false;
                }

                StandardEntry();

                // Turns on the footprint before pushing, so nearby Sims are routed off it while
                // the animation plays.
                Target.SetPathingToggleFootprint(true);
                if (!Target.PushSimsFromPathingFootprintAndWait(Actor))
                {
                    StandardExit(false);
                    return false;
                }

                // If the swap fails, the flower is left unchanged. StandardExit then releases the
                // interaction, and Cleanup still runs SwapBack.
                if (!Target.SwapToAnimatableFlower())
                {
                    StandardExit(false);
                    return false;
                }

                BeginCommodityUpdates();

                EnterStateMachine("droopingflower", "Enter", "x");
                SetActor(kAnimatableFlowerInstanceName, Target.mAnimatableFlower);
                AnimateSim("Shake");

                // Clones the weights so that zeroing the dew outcome never changes the shared
                // tunable array.
                float[] weights = kOutcomeChances.Clone() as float[];
                if (Target.HasDewDrop)
                {
                    // A flower that already has dew cannot roll "make dew". The other three
                    // outcomes keep their weights. With the defaults, each then has a 1/3 chance.
                    weights[0] = 0.0f;
                }
                int outcome = RandomUtil.GetWeightedIndex(weights);
                switch (outcome)
                {
                    case 0: //MAKE DEW!
                        // Cancels the pending timer because the dew is made now. OnDewAlarm would
                        // otherwise fire later with nothing to do.
                        Target.ClearDewAlarm();
                        Target.AddDew();
                        break;
                    case 1: //Light rain
                        AnimateSim("Rain");
                        Actor.Motives.ChangeValue(CommodityKind.Hygiene, kHygieneBumpFromRain);
                        break;
                    case 2: //Large raindrop
                        AnimateSim("Big Drop");
                        Actor.BuffManager.AddElement(BuffNames.Soaked, Origin.FromDroopingFlower);
                        break;
                    default:
                        break;
                }
                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit(false);

                return true;
            }

            /// <summary>
            /// Runs on both success and cancellation. The IsActorUsingMe guard keeps a Sim who
            /// never entered from swapping or clearing the footprint.
            /// </summary>
            public override void Cleanup()
            {
                if (Target.IsActorUsingMe(Actor))
                {
                    Target.SetPathingToggleFootprint(false);
                    Target.SwapBack();

                    Target.RemoveFromUseList(Actor);
                }

                base.Cleanup();
            }
        }

        /// <summary>
        /// The Sim collecting dew produced from the percipitation.
        /// </summary>
        public class CollectDew : Interaction<Sim, DroopingFlower>
        {
            [Tunable, TunableComment("Range: Ints.  Description: Range [min,max] of rewarded Curious Dew objects.")]
            private static int[] kRangeOfRewardedCuriousDew = new[] { 1, 3 };

            [Tunable, TunableComment("Range: 0-100.  Description: Percentage chance the Curious Dew reward is the same color as the parent flower.")]
            private static int kChanceOfPickingSameColor = 25;

            /// <summary>
            /// Indexed by DewTypes values, so its 11 entries must follow the enum order Pink
            /// through Rainbow. With the defaults, Black, Clear and Rainbow are each 14%.
            /// </summary>
            [Tunable, TunableComment("Range: 0-100 (must add up to 100).  Description: Color selection weights [Pink,Red,Orange,Yellow,Green,Blue,Purple,Light Blue,Black,Clear,Rainbow].")]
            private static float[] kColorSelectionWeights = new[] { 8.0f, 7.0f, 7.0f, 7.0f, 7.0f, 7.0f, 7.0f, 8.0f, 14.0f, 14.0f, 14.0f };

            /// <summary>
            /// Interaction definition.
            /// </summary>
            // ReSharper disable once StaticFieldInGenericType
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Interaction definition class.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, DroopingFlower, CollectDew>
            {
                protected override bool Test(Sim actor, DroopingFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.HasDewDrop)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, DroopingFlower target, InteractionObjectPair iop)
                {
                    return LocalizeString("CollectDew");
                }
            }

            /// <summary>
            /// Run interaction.
            /// </summary>
            /// <returns>True on success, else false.</returns>
            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                if (Actor.HasExitReason())
                {
                    return false;
                }

                // Rechecks after routing, because the dew may have been collected or removed while
                // the Sim walked over.
                if (!Target.HasDewDrop)
                {
                    return false;
                }

                StandardEntry();

                Target.SetPathingToggleFootprint(true);
                if (!Target.PushSimsFromPathingFootprintAndWait(Actor))
                {
                    StandardExit(false);
                    return false;
                }

                if (!Target.SwapToAnimatableFlower())
                {
                    StandardExit(false);
                    return false;
                }

                BeginCommodityUpdates();

                EnterStateMachine("droopingflower", "Enter", "x");
                SetActor(kAnimatableFlowerInstanceName, Target.mAnimatableFlower);
                AnimateSim("Collect Dew");

                // Removes the dew and re-arms the timer before the rewards are rolled, so the
                // flower starts regrowing dew right away.
                Target.RemoveDew();
                Target.AddDewAlarm();

                // Both bounds are passed to GetInt. With the defaults, this yields 1 to 3 dews.
                int numDewsToCreate = RandomUtil.GetInt(kRangeOfRewardedCuriousDew[0], kRangeOfRewardedCuriousDew[1]);
                for (int i = 0; i < numDewsToCreate; i++)
                {
                    DewTypes typeToMake;

                    //See if we need to create the dew of the same color or a random color.
                    if (RandomUtil.RandomChance(kChanceOfPickingSameColor))
                    {
                        // The flower's dew type comes from the five-entry kFlowerDewTypes. The
                        // weighted branch can also produce the non-flower colours.
                        typeToMake = kFlowerDewTypes[Target.mFlowerInstanceIndex];
                    }
                    else
                    {
                        //Weighted random color since some flowers are special/rarer.
                        typeToMake = (DewTypes)RandomUtil.GetWeightedIndex(kColorSelectionWeights);
                    }

                    AlchemyRecipe recipe;
                    // Each recipe is looked up by the enum name, for example "BlueDew". A missing
                    // recipe or a null potion just skips that item.
                    if (AlchemyRecipe.NameToRecipeMap.TryGetValue(typeToMake.ToString(), out recipe))
                    {
                        AlchemyPotion potion = AlchemyPotion.CreatePotion(recipe, false, Actor.SimDescription.SimDescriptionId);
                        if (potion != null)
                        {
                            Actor.Inventory.TryToAdd(potion);
                        }
                    }
                }

                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit(false);

                // Reports the number rolled, even if some potions were skipped or not added to the
                // inventory.
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kCollectedDew, Actor, Target, numDewsToCreate));

                return true;
            }

            public override void Cleanup()
            {
                if (Target.IsActorUsingMe(Actor))
                {
                    Target.SetPathingToggleFootprint(false);
                    Target.SwapBack();

                    Target.RemoveFromUseList(Actor);
                }

                base.Cleanup();
            }
        }
        #endregion

        #region Nested Classes

        /// <summary>
        /// Order matters. kColorSelectionWeights is indexed by these values, and the weighted index
        /// is cast straight to this enum.
        /// </summary>
        public enum DewTypes
        {
            PinkDew,
            RedDew,
            OrangeDew,
            YellowDew,
            GreenDew,
            BlueDew,
            PurpleDew,
            LightBlueDew,
            BlackDew,
            ClearDew,
            RainbowDew
        }
        #endregion


        private static readonly uint kFootprintHash = ResourceUtils.HashString32("droopingFlower_ftp_pathingToggleShape");

        /// <summary>
        /// Enable's this object's pathing toggle FGL. Enabled FGLs are pushed away by the game if they intersect other Sims/objects.
        /// </summary>
        private void SetPathingToggleFootprint(bool enable)
        {
            // Both variables are read from the current flags. initFlags may get the Footprint bit
            // added, while finalFlags keeps the original value.
            HiddenFlags initFlags = (HiddenFlags)World.ObjectGetHiddenFlags(Proxy.ObjectId);
            HiddenFlags finalFlags = (HiddenFlags)World.ObjectGetHiddenFlags(Proxy.ObjectId);

            //Toggles path footprint.
            if (enable)
            {
                EnableFootprint(kFootprintHash);

                //Forces Sims to route around this flower in world.
                if (LotCurrent != null && LotCurrent.IsWorldLot)
                {
                    // rebuild both pathgrids
                    // ensure the footprint flag so routing can handle the objects
                    if ((HiddenFlags.Footprint & initFlags) == 0)
                    {
                        initFlags = (finalFlags | HiddenFlags.Footprint);
                    }

                    // Setting the flags with Footprint forced on, then back to the original, makes
                    // world-lot routing rebuild against the changed footprint.
                    World.ObjectSetHiddenFlagsWithWorldFootprint(Proxy.ObjectId, (uint)initFlags);
                    World.ObjectSetHiddenFlagsWithWorldFootprint(Proxy.ObjectId, (uint)finalFlags);
                }
            }
            else
            {
                DisableFootprint(kFootprintHash);

                //Allow Sims to route through this flower as normal.
                if (LotCurrent != null && LotCurrent.IsWorldLot)
                {
                    // rebuild both pathgrids
                    // ensure the footprint flag so routing can handle the objects
                    if ((HiddenFlags.Footprint & initFlags) == 0)
                    {
                        initFlags = (finalFlags | HiddenFlags.Footprint);
                    }

                    World.ObjectSetHiddenFlagsWithWorldFootprint(Proxy.ObjectId, (uint)initFlags);
                    World.ObjectSetHiddenFlagsWithWorldFootprint(Proxy.ObjectId, (uint)finalFlags);
                }
            }
        }

        /// <summary>
        /// Pushes away Sims from footprint and waits for them to move.
        /// </summary>
        /// <param name="actor">Reference to sim doing interaction.</param>
        /// <returns>True if sims were pushed away, else false.</returns>
        public bool PushSimsFromPathingFootprintAndWait(Sim actor)
        {
            List<Sim> actorsToPush = new List<Sim>();
            actorsToPush.Add(actor);

            // The actor is passed in the push list along with itself as the initiator.
            if (!PushSimsFromFootprint(kFootprintHash, actor, actorsToPush, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disable's the pathing toggle's footprint.
        /// </summary>
        public void DisableTogglePathingFootprint()
        {
            SetPathingToggleFootprint(false);
        }

        /// <summary>
        /// Called when dew alarm has triggered.
        /// </summary>
        public void OnDewAlarm()
        {
            AddDew();
            // Cleared after AddDew so that ClearDewAlarm won't try to remove an alarm that has
            // already fired.
            mDewAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        private void AddDew()
        {
            // Idempotent: a second call while dew is present keeps the existing effect instead of
            // stacking another.
            if (mDewDropVFX != null)
            {
                return;
            }

            mDewDropVFX = VisualEffect.Create(kDewDropVFXName);
            mDewDropVFX.ParentTo(this, (Slot)831137837u);
            mDewDropVFX.Start();
        }

        private void RemoveDew()
        {
            if (mDewDropVFX != null)
            {
                mDewDropVFX.Stop();
                mDewDropVFX.Dispose();
                mDewDropVFX = null;
            }
        }

        /// <summary>
        /// Creates object with material matching this flower and swap with instance objects material state.
        /// </summary>
        /// <returns>True on success, else false.</returns>
        private bool SwapToAnimatableFlower()
        {
            mAnimatableFlower = GlobalFunctions.CreateObjectOutOfWorld(kAnimatableFlowerInstanceName, ProductVersion.EP11);
            if (mAnimatableFlower == null)
            {
                return false;
            }

            mAnimatableFlower.SetPosition(Position);
            mAnimatableFlower.SetForward(ForwardVector);
            mAnimatableFlower.SetMaterial(kFlowerMaterialNames[mFlowerInstanceIndex]);

            mAnimatableFlower.AddToWorld();
            mAnimatableFlower.SetOpacity(1, 0);

            Simulator.Sleep(1);

            SetOpacity(0, 0);
            return true;
        }

        private void SwapBack()
        {
            SetOpacity(1, 0);

            if (mAnimatableFlower != null)
            {
                mAnimatableFlower.Destroy();
                mAnimatableFlower = null;
            }
        }

        /// <summary>
        /// Called when object has been destroyed.
        /// </summary>
        public override void Dispose()
        {
            RemoveDew();

            ClearDewAlarm();
            base.Dispose();
        }

        /// <summary>
        /// Called when instance has becomed charred or uncharred.
        /// </summary>
        /// <param name="charred">True if now charred, else false.</param>
        protected override void OnCharredChanged(bool charred)
        {
            // A charred flower has no dew and no timer. Uncharring only starts the timer, and dew
            // appears later.
            if (charred)
            {
                RemoveDew();
                ClearDewAlarm();
            }
            else
            {
                AddDewAlarm();
            }
            base.OnCharredChanged(charred);
        }

        /// <summary>
        /// Create alarm to generate dew on an interval.
        /// </summary>
        public void AddDewAlarm()
        {
            // Clears first, so repeated calls never leave more than one dew alarm.
            ClearDewAlarm();

            //Pick a random amount of minutes to wait before generating dew.
            int numMinutesToWaitBeforeDewing = RandomUtil.GetInt(kTimeRangeToMakeDew[0], kTimeRangeToMakeDew[1]);

            // The alarm is persisted, but ImportContent also re-arms it with a freshly rolled
            // delay.
            AddOrResetAlarm(ref mDewAlarmHandle, numMinutesToWaitBeforeDewing, TimeUnit.Minutes, OnDewAlarm, "Drooping Flower - Make Dew", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Clear's the alarm used to drop the dew every X time.
        /// </summary>
        public void ClearDewAlarm()
        {
            if (mDewAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mDewAlarmHandle);
                mDewAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Create the object using loaded localDBPF file.
        /// </summary>
        /// <param name="resKeyTable"></param>
        /// <param name="objIdTable"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
            IPropertyStreamReader reader)
        {
            // important
            // always call the base
            bool imported = base.ImportContent(resKeyTable, objIdTable, reader);

            AddDewAlarm();

            return imported;
        }
    }
}
