/*
 * Defines the shared behavior of collectible rock, gem and metal objects. Each instance looks up
 * its static RockGemMetalData by guid, derives a weight-based price and tracks whether a Sim has
 * collected it. Pickup, transmuting, buying, treasure spawners and suction feed into
 * RegisterCollected, which records the item in the Collecting skill only on its first call and can
 * show a find notification. Nested interactions gather items, transmute them into more value or a
 * pricier item of the same type, mail them off for a fee with a chance of a gnome refund, and
 * spawn them for debugging. Static helpers create instances from sData, pick random gems or
 * metals, and group items taken from a mailbox into one notification, while state persists through
 * the export and import property streams.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using static Sims3.SimIFace.World;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base for every rock, gem and metal object; subclasses supply Tuning and may override
    /// TypeName, which is empty here.
    /// </summary>
    public abstract class RockGemMetalBase : GameObject, IViewable, IAmPutInMailbox, GameObject.IDoNotDuplicateOnClone,
                                             ITreasureSpawnableObject, IDataDrivenObject, IPlaySpecialAcquisitionBehavior, ISuctionable, IHasPostBuyBehavior, IExportableContent
    {
        /// <summary>
        /// Set by RegisterCollected, or by Make when asked. It gates viewing, hand pickup, packing
        /// for moving and the full tooltip, and once set it makes RegisterCollected return early.
        /// </summary>
        protected bool mCollected;

        /// <summary>
        /// Key into sData; it is set from init parameters in OnCreation or from the property stream
        /// in ImportContent.
        /// </summary>
        protected RockGemMetal mGuid;
        /// <summary>
        /// Shared record for mGuid. It is null when the guid has no entry: Cost then returns 0,
        /// GetLookAtInterestingness destroys the object and OnLoad schedules deletion.
        /// </summary>
        protected RockGemMetalData mData;

        /// <summary>
        /// Rounded to two decimals at creation; Cost turns it into a price through the data's
        /// PriceWeightSlope.
        /// </summary>
        protected float mWeight;

        // Objects spawned on a treasure spawner should not be pickupable..
        private bool mIsOnSpawner;

        /// <summary>
        /// Counts successful alien transmutes. The transmute test greys the action out once this
        /// reaches kMaxTransmutes, and an upgraded replacement inherits the count.
        /// </summary>
        private int mTimesTranmuted;

        /// <summary>
        /// Table of every known rock, gem and metal definition keyed by guid. Make, the random
        /// pickers, the price-range search, transmute upgrades and the debug menu all read from it.
        /// </summary>
        public static Dictionary<RockGemMetal, RockGemMetalData> sData = new Dictionary<RockGemMetal, RockGemMetalData>();

        /// <summary>
        /// Cut definitions, searched only by CutName in GetGemCutData.
        /// </summary>
        public static List<RockGemMetalBase.CutData> sCutData = new List<RockGemMetalBase.CutData>();

        /// <summary>
        /// Guid pools for the random gem and metal pickers and the price-range helpers. The
        /// filtered helpers skip any guid that has no sData entry.
        /// </summary>
        public static List<RockGemMetal> sGems;
        public static List<RockGemMetal> sMetals;

        protected RockGemMetalBase()
        { }

        /// <summary>
        /// Per-subclass tuning for environment score, view distances and routing radius.
        /// </summary>
        protected abstract RgmTuning Tuning
        {
            get;
        }

        /// <summary>
        /// Write-only price override. Transmute uses it to raise a value or set an upgrade's price,
        /// and Cost returns the stored value until it is reset to -1.
        /// </summary>
        public int StoredCost
        {
            set { mStoredCost = value; }
        }

        /// <summary>
        /// Reads mData without a null check, so it needs valid data.
        /// </summary>
        public CollectedRgmType CollectedType
        {
            get { return mData.Type; }
        }

        public RockGemMetal Guid
        {
            get
            {
                return mGuid;
            }
        }

        public virtual string TypeName
        {
            get { return ""; }
        }

        public bool Collected
        {
            get { return mCollected; }
        }

        public string CollectorName
        {
            get { return mCollectorName; }
            set { mCollectorName = value; }
        }

        /// <summary>
        /// -1 marks the price as not yet computed, and Cost fills it in lazily. The value is
        /// exported, so a changed price survives a reload.
        /// </summary>
        protected int mStoredCost = -1;

        /// <summary>
        /// An empty name means no collector is recorded, and OnView then uses the plain
        /// notification.
        /// </summary>
        private string mCollectorName = string.Empty;

        // Used for serialization.
        private const uint kRgmGuid = 122118205u;
        private const uint kCollected = 122118214u;
        private const uint kWeight = 122118217u;
        private const uint kExportGuidIsOnSpawner = 148569630u; // bool
        private const uint kStoredCost = 148569631u; // int32
        private const uint kCollectorName = 148569646u; //string8
        private const uint kTimesTransmuted = 224088981u; // int

        /// <summary>
        /// Items taken out of a mailbox build up here until OnTransferComplete calls MailRecieved,
        /// which shows one grouped notification and clears the list.
        /// </summary>
        private static List<RockGemMetalBase> sRgmsRecieved = new List<RockGemMetalBase>();

        [Tunable, TunableComment("(0-1) Chance that, on mailing off an RGM, it will actually turn out to be a Magic Gnome.")]
        private static float kChanceRGMIsMagicGnome = 0.01f;

        [Tunable, TunableComment("(skill level) Minimum level of collecting skill such that on mailing out an RGM, it will actually turn out to be a Magic Gnome.")]
        private static int kRGMIsMagicGnomeMinLevel = 7;

        [Persistable]
        public class CutData
        {
            public string Name;
            public string CutName;
            public float Multiplier;
            public int NumberOfCuts;
            public int CostToCut;

            public CutData()
            { }
        }

        /// <summary>
        /// Default tuning values. The environment score is Value times kEnvironmentPerValue, capped
        /// at kMaxEnvironment, so with these numbers a Value of 500 scores 5 and anything from 1000
        /// up scores the cap of 10.
        /// </summary>
        protected class RgmTuning
        {
            public float kEnvironmentPerValue = 0.01f;
            public float kMaxEnvironment = 10f;

            public float kMinViewDistance = 2f;
            public float kMaxViewDistance = 3f;

            /// <summary>
            /// Radius used when routing to the object to collect, transmute or mail it. Collect and
            /// transmute replace it with 1.3 when the object sits on a sculpting station.
            /// </summary>
            public float kRouteDistance = 0.7f;
        }

        /// <summary>
        /// Direct pick-up that moves a loose object into the Sim's inventory and marks it collected
        /// with the find notification.
        /// </summary>
        public class Collect : Interaction<Sim, RockGemMetalBase>
        {
            protected override bool Run()
            {
                float range = Target.Tuning.kRouteDistance;
                // Objects parented to a sculpting station use a fixed 1.3 radius instead of the
                // tuned one.
                if (Target.Parent is ISculptingStation) range = 1.3f;

                // Routes into a ring from range to twice range. With the default 0.7 that is 0.7
                // to 1.4, or 1.3 to 2.6 on a station.
                if (!Actor.RouteToObjectRadialRange(Target, range, range * 2.0f))
                {
                    return false;
                }

                StandardEntry();

                // Makes sure the Sim has the Collecting skill before the item is registered.
                Actor.SkillManager.AddElement(SkillNames.Collecting);

                BeginCommodityUpdates();

                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                // Fades out before the inventory attempt. SetOpacity afterwards restores full
                // opacity whether or not the add worked, so a failed pickup leaves the object
                // visible where it was.
                Target.FadeOut(true);
                bool success = Actor.Inventory.TryToAdd(Target);
                if (success)
                {
                    // Registration runs with the find notification. The object leaves the world
                    // only after it is safely in the inventory.
                    Target.RegisterCollected(Actor, true);
                    Target.RemoveFromWorld();
                }
                Target.SetOpacity(1f, 0f);

                EndCommodityUpdates(success);

                StandardExit();
                return success;
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, RockGemMetalBase, Collect>
            {

                /// <summary>
                /// Hidden once the item is collected and while it is flagged as sitting on a
                /// treasure spawner.
                /// </summary>
                protected override bool Test(Sim a, RockGemMetalBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCollected)
                    {
                        return false;
                    }

                    ITreasureSpawnableObject treasureItem = target as ITreasureSpawnableObject;
                    if (treasureItem != null && treasureItem.IsOnSpawner)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Lets an evolved alien Sim try to raise an item's value or turn it into the next pricier
        /// item of the same type. From the world it first picks the item up, and from the inventory
        /// it runs directly.
        /// </summary>
        private sealed class AlienTransmute : Interaction<Sim, RockGemMetalBase>
        {
            [Tunable, TunableComment("The number of times an object can be transmuted.")]
            private static int kMaxTransmutes = 5;

            [Tunable, TunableComment("The minimum amount of Brain Power required for interaction availability.")]
            private static int kRequiredBrainPower = -75;

            [Tunable, TunableComment("An objects whose value is <= to this will be considered low-end.")]
            private static int kValueLowEnd = 500;
            [Tunable, TunableComment("An objects whose value is >= to this will be considered high-end.")]
            private static int kValueHighEnd = 2500;

            [Tunable, TunableComment("Transmute failure chance given the object's value.  First value is for low-end, second for average and third high-end.")]
            private static float[] kValueFailureChance = new float[] { 0.05f, 0.15f, 0.30f };

            [Tunable, TunableComment("Range: 0.0 - 1.0.  Will linear interpolate a value based off of the Sim's current mood value.  First number represents the chance at -100 mood, second at +100 mood.")]
            private static float[] kMoodFailureChance = new float[] { 0.10f, 1.00f };

            [Tunable, TunableComment("Transmute base interaction length given the object's value.  First value is for low-end, second for average and third high-end.")]
            private static float[] kInteractionLength = new float[] { 5f, 10f, 15f };

            [Tunable, TunableComment("If the object's value is less than its max value, a successful transmute will result in its value increasing by a random amount within this range.")]
            private static float[] kPercentOfValue = new float[] { 1.15f, 1.35f };

            [Tunable, TunableComment("If an object upgraded (ie Iron -> Copper) and the original object's value is more than the upgrade's, the upgrade's value will become this percentage of the original's.")]
            private static float kUpgradeCostMod = 1.05f;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Set when a successful transmute produced a replacement object; Cleanup then destroys
            /// the original Target.
            /// </summary>
            private RockGemMetalBase mUpgrade;

            protected override bool Run()
            {
                float range = Target.Tuning.kRouteDistance;
                if (Target.Parent is ISculptingStation) range = 1.3f;

                // Uses a single radius here, unlike the radial range in Collect.
                if (!Actor.RouteToObjectRadius(Target, range))
                {
                    return false;
                }

                StandardEntry();

                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                Target.FadeOut(true);
                bool success = Actor.Inventory.TryToAdd(Target);
                if (success)
                {
                    Target.RemoveFromWorld();
                }
                Target.SetOpacity(1f, 0f);

                // If we've successfully added ourselves to the inventory, just run as an inventory
                // interaction.  Dont' duplicate effort now.
                if (success)
                {
                    StandardExit(false);
                    // Continues in RunFromInventory, which calls StandardEntry only when the Actor
                    // is not already in Target.ActorsUsingMe.
                    return RunFromInventory();
                }

                StandardExit();
                return false;
            }

            protected override bool RunFromInventory()
            {
                // Transmuting counts as acquiring the item: it is registered silently, with no
                // notification or sting.
                Target.RegisterCollected(Actor, false);
                if (!Target.ActorsUsingMe.Contains(Actor))
                {
                    StandardEntry();
                }

                // Interpolates the tuned pair across mood -100 to 100. With the defaults, mood 0
                // gives 0.55 and mood 100 gives 1.00; a value-tier amount is then subtracted, and
                // the tier also picks the loop length.
                float failureChance = MathHelpers.LinearInterpolate(-100f, 100f, kMoodFailureChance[0], kMoodFailureChance[1], Actor.MoodManager.MoodValue);
                float inLength = 0f;
                // Cost up to 500 is low-end, 2500 or more is high-end and anything between is
                // average. For example, mood 0 and Cost 300 give 0.55 - 0.05 = 0.50 and a loop
                // length of 5.
                if (Target.Cost <= kValueLowEnd)
                {
                    failureChance -= kValueFailureChance[0];
                    inLength = kInteractionLength[0];
                }
                else if (Target.Cost >= kValueHighEnd)
                {
                    failureChance -= kValueFailureChance[2];
                    inLength = kInteractionLength[2];
                }
                else
                {
                    failureChance -= kValueFailureChance[1];
                    inLength = kInteractionLength[1];
                }

                // outcome is true with the computed probability. A true outcome that also
                // completes the timed loop takes the success branch below; anything else plays the
                // failure exit.
                bool outcome = RandomUtil.RandomChance01(failureChance);

                Actor.LookAtManager.DisableLookAts();
                EnterStateMachine("Transmute", "Enter", "x");
                SetActor("gem", Target);
                BeginCommodityUpdates();

                AnimateSim("TransmuteLoop");

                // DoTimedLoop runs only when outcome is true, so a decided failure skips the loop.
                if (outcome && DoTimedLoop(inLength))
                {
                    AnimateSim("ExitSuccess");
                    Target.mTimesTranmuted++;

                    int cost = Target.Cost;
                    // Items at or below their data's MaxPrice just gain value. Items above it try
                    // to upgrade, and fall back to a value gain when no pricier item of the same
                    // type exists.
                    if (cost <= Target.mData.MaxPrice)
                    {
                        ImproveValue();
                    }
                    else
                    {
                        mUpgrade = UpgradeRGM();
                        if (mUpgrade == null)
                        {
                            ImproveValue();
                        }
                    }

                    // Built with the raised Cost first, then replaced with the upgrade message
                    // when an upgrade was made.
                    string tns = Localization.LocalizeString(Actor.IsFemale, "Gameplay/ActorSystems/Alien:TransmuteTNSIncreasedValue", Actor, Target.GetLocalizedName(), Target.Cost);
                    if (mUpgrade != null)
                    {
                        mUpgrade.mTimesTranmuted = Target.mTimesTranmuted;
                        // The upgrade never ends up cheaper than the item it replaces. For
                        // example, an original Cost of 1000 and an upgrade Cost of 800 set the
                        // upgrade to 1050 with the default 1.05.
                        if (mUpgrade.Cost <= Target.Cost)
                        {
                            mUpgrade.StoredCost = (int)(Target.Cost * kUpgradeCostMod);
                        }
                        // The upgrade goes into the Sim's inventory; the original is destroyed in
                        // Cleanup because mUpgrade is set.
                        Actor.Inventory.TryToAdd(mUpgrade);
                        tns = Localization.LocalizeString(Actor.IsFemale, "Gameplay/ActorSystems/Alien:TransmuteTNSUpgrade", Actor, Target.GetLocalizedName(), mUpgrade.GetLocalizedName(), mUpgrade.Cost);
                    }

                    Actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }
                else
                {
                    AnimateSim("ExitFailure");
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/ActorSystems/Alien:TransmuteTNSFailure", Actor, Target.GetLocalizedName()), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }

                EndCommodityUpdates(outcome);
                StandardExit();

                // Detaches the item from any parent at the end, whether the transmute worked or
                // not.
                Target.UnParent();

                return outcome;
            }

            /// <summary>
            /// Look-ats are re-enabled only when StandardEntry ran; RunFromInventory disabled them
            /// after entry.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Actor.LookAtManager.EnableLookAts();
                }
                if (mUpgrade != null)
                {
                    DestroyObject(Target);
                }
                base.Cleanup();
            }

            /// <summary>
            /// Multiplies the current Cost by a random factor from kPercentOfValue and truncates
            /// it. With the defaults, a Cost of 400 becomes a value between 460 and 540.
            /// </summary>
            private void ImproveValue()
            {
                float percent = RandomUtil.GetFloat(kPercentOfValue[0], kPercentOfValue[1]);
                Target.StoredCost = (int)(Target.Cost * percent);
            }

            /// <summary>
            /// Picks the sData entry of the same type with the smallest MaxPrice still above the
            /// current item's. For example, current 100 with candidates 150 and 300 picks 150. It
            /// returns null when no such entry exists, and the new item is created already
            /// collected.
            /// </summary>
            private RockGemMetalBase UpgradeRGM()
            {
                RockGemMetalData data = Target.mData;

                // Placeholder guid, used only once bestUpgradeMaxPrice has become nonzero.
                RockGemMetal bestUpgradeGuid = RockGemMetal.Iron;
                int bestUpgradeMaxPrice = 0;

                foreach (KeyValuePair<RockGemMetal, RockGemMetalData> pair in RockGemMetalBase.sData)
                {
                    RockGemMetalData upgradeData = pair.Value;
                    if (data.Type == upgradeData.Type
                        && data.MaxPrice < upgradeData.MaxPrice)
                    {
                        if (bestUpgradeMaxPrice == 0 || bestUpgradeMaxPrice > upgradeData.MaxPrice)
                        {
                            bestUpgradeMaxPrice = upgradeData.MaxPrice;
                            bestUpgradeGuid = pair.Key;
                        }
                    }
                }

                if (bestUpgradeMaxPrice != 0)
                {
                    return RockGemMetalBase.Make(bestUpgradeGuid, true) as RockGemMetalBase;
                }

                return null;
            }

            private sealed class Definition : InteractionDefinition<Sim, RockGemMetalBase, AlienTransmute>
            {
                /// <summary>
                /// Only evolved aliens see this, and never for rocks or cut gems. The max-transmute
                /// and brain-power checks also set a tooltip that explains the refusal.
                /// </summary>
                protected override bool Test(Sim a, RockGemMetalBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.SimDescription.IsAlienEvolved || target.mData.Type == CollectedRgmType.Rock)
                    {
                        return false;
                    }

                    IGem gem = target as IGem;
                    if (gem != null && gem.IsCut())
                    {
                        return false;
                    }

                    if (target.mTimesTranmuted >= kMaxTransmutes)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/Alien:TransmuteMaxTransmutesReached", new object[] { }));
                        return false;
                    }

                    // Brain power must be strictly above kRequiredBrainPower, which is -75 by
                    // default.
                    if (a.Motives.GetValue(CommodityKind.AlienBrainPower) <= kRequiredBrainPower)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/Alien:NotEnoughBrainPowerTooltip", new object[] { a }));
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Reads back the guid and weight that Make passes through RgmInitParameters; without those
        /// parameters the fields keep their defaults.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            RgmInitParameters initParam = Simulator.GetObjectInitParameters(ObjectId) as RgmInitParameters;
            if (initParam != null)
            {
                mGuid = initParam.Guid;
                sData.TryGetValue(mGuid, out mData);

                mWeight = initParam.Weight;
                // float.MinValue means no weight was supplied, so one is drawn from a Gaussian
                // between the data's MinWeight and MaxWeight. The result is then rounded to two
                // decimals, e.g. 3.14159 becomes 3.14.
                if (mWeight == float.MinValue)
                {
                    mWeight = RandomUtil.RandomFloatGaussianDistribution(mData.MinWeight, mData.MaxWeight);
                }
                mWeight = (float)Math.Round(mWeight, 2);
            }
        }

        /// <summary>
        /// Re-links the shared data after loading. When the guid has no sData entry, the object is
        /// queued for deletion after the world load.
        /// </summary>
        public override void OnLoad()
        {
            sData.TryGetValue(mGuid, out mData);
            if (mData == null || !sData.ContainsKey(mGuid))
            {
                RegisterForDeletePostWorldLoad(this);
            }
        }

        /// <summary>
        /// Registers the interactions. Imaginary-friend mailing, wand conversion and science
        /// analysis are added only when GameUtils reports EP4, EP7 or EP9 installed.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);

            AddInteraction(ViewObjects.Singleton);
            AddInteraction(Collect.Singleton);
            AddInteraction(AlienTransmute.Singleton);
            // Transmute is offered both on the world object and from the inventory.
            AddInventoryInteraction(AlienTransmute.Singleton);

            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
                AddInventoryInteraction(MailImaginaryFriendRgm.Singleton);
            }

            // Anything in an inventory is no longer treated as on a spawner, which lifts the block
            // in HandToolAllowUserPickup.
            if (InInventory)
            {
                mIsOnSpawner = false;
            }

            AddInteraction(Sim.FreakOutAtObject.Singleton);

            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                AddInteraction(MagicWand.CastConvert.Singleton);
                AddInventoryInteraction(MagicWand.CastConvert.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                AddInteraction(ScienceSkill.ScienceAnalyze.Singleton);
                AddInventoryInteraction(ScienceSkill.ScienceAnalyze.Singleton);
            }


        }

        /// <summary>
        /// Data-driven validity check paired with GetObjectToDeleteOnInvalidData, which names this
        /// object itself for deletion.
        /// </summary>
        public bool IsDataValid()
        {
            return (mData != null) && mGuid != RockGemMetal.Undefined;
        }

        public GameObject GetObjectToDeleteOnInvalidData()
        {
            return this;
        }

        /// <summary>
        /// Computed once from weight and cached in mStoredCost as (weight - MinWeight) *
        /// PriceWeightSlope + MinPrice, truncated to int. For example, MinWeight 1, weight 3, slope
        /// 10 and MinPrice 50 give 70. A price set through StoredCost or import takes its place.
        /// </summary>
        public override int Cost
        {
            get
            {
                if (mData == null)
                {
                    return 0;
                }
                if (mStoredCost == -1)
                {
                    mStoredCost = (int)((mWeight - mData.MinWeight) * mData.PriceWeightSlope + mData.MinPrice);
                }
                return mStoredCost;
            }
        }

        /// <summary>
        /// Collected items show the full tooltip with type, description, weight and value.
        /// Uncollected items in an inventory show only the name, and everything else uses the base
        /// tooltip.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            if (mCollected)
            {
                return new RgmTooltip(GetThumbnailKey(), GetLocalizedName(), TypeName, mData.Description, mWeight, Value);
            }

            if (InInventory && mData != null)
            {
                return new SimpleTextTooltip(GetLocalizedName());
            }

            return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
        }

        /// <summary>
        /// Capped environment score; see RgmTuning for a worked example with the default numbers.
        /// </summary>
        public override float GetEnvironmentScore(Sim mSim)
        {
            float score = Value * Tuning.kEnvironmentPerValue;
            return Math.Min(score, Tuning.kMaxEnvironment);
        }

        public override bool CanBeLookedAt
        {
            get { return true; }
        }

        /// <summary>
        /// Missing data makes the object destroy itself here and report no interest.
        /// </summary>
        public override int GetLookAtInterestingness(Sim watcher)
        {
            if (mData == null)
            {
                Destroy();
                return 0;
            }
            return mData.LookAtInterestValue;
        }

        public override void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            Tutorialette.TriggerLesson(Lessons.Collecting, null);
            base.OnPick(eventArgs, gameObjectHit);
        }

        /// <summary>
        /// Tells a display case it lost this item before the base unparent runs.
        /// </summary>
        public override void OnUnParent(IGameObject parent)
        {
            IMetalMineralPotionDisplayCase displayCase = parent as IMetalMineralPotionDisplayCase;
            if (displayCase != null)
            {
                displayCase.OnObjectRemovedFromShelf(this);
            }

            base.OnUnParent(parent);
        }

        /// <summary>
        /// Spawner items can never be picked up by hand; otherwise only collected items or items
        /// already in an inventory can.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            // Objects spawned on a treasure spawner should not be pickupable..
            if (mIsOnSpawner) return false;

            return mCollected || InInventory;
        }

        public override string GetLocalizedName()
        {
            if (mData != null)
            {
                return mData.Name;
            }

            return base.GetLocalizedName();
        }

        /// <summary>
        /// Empty body without a base call, so no daily appreciation or depreciation is applied.
        /// </summary>
        public override void AppreciateDepreciateDailyUpdate()
        {
        }

        /// <summary>
        /// Only raises a paid event for the active Sim; no funds change here.
        /// </summary>
        public override void SoldFor(int value)
        {
            if (Sim.ActiveActor != null)
            {
                EventTracker.SendEvent(new GotPaidEvent(Sim.ActiveActor, value, GotPaidEvent.PayType.kSoldRockGem));
            }
        }

        public override bool PackForMovingOverride()
        {
            // Make sure that the Rock, Gem or Metal is collected before you put the lot on the market.  This is so you can't 
            // put it in the lot cart and then sell it for like 7000 funds.
            return mCollected;
        }

        public override string CatalogName
        {
            get
            {
                // Falls back to the base catalog name when the data or guid is missing.
                return (IsDataValid()) ? GetLocalizedName() : base.CatalogName;
            }
        }

        #region ISpecialAcquisitionBehavior

        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        #endregion

        #region IViewable

        public string GetViewInteractionName(Sim actor)
        {
            return ViewObjects.DefaultInteractionName;
        }

        public float MinDistanceFromObjectToView
        {
            get
            {
                return Tuning.kMinViewDistance;
            }
        }

        public float MaxDistanceFromObjectToView
        {
            get
            {
                return Tuning.kMaxViewDistance;
            }
        }

        /// <summary>
        /// Only collected items can be viewed.
        /// </summary>
        public bool IsViewable(Sim viewingSim)
        {
            return mCollected;
        }

        public void OnView(Sim viewingSim)
        {
            // The notification goes only to a selectable Sim acting on a direct command, and it
            // includes the collector's name when one is recorded.
            if (viewingSim.IsSelectable && !viewingSim.IsInAutonomousInteraction())
            {
                string tns;
                if (mCollectorName != string.Empty)
                {
                    tns = Localization.LocalizeString("Gameplay/Abstracts/RockMetalBase:ViewTNSCollector", GetLocalizedName(), Value, mCollectorName);
                }
                else
                {
                    tns = Localization.LocalizeString("Gameplay/Abstracts/RockMetalBase:ViewTNS", GetLocalizedName(), Value);
                }
                viewingSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
            }
        }

        public GameObject GetViewRouteTarget()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// Play an aquisition behavior and register the sim as collected.
        /// </summary>
        /// <param name="actor">Sim that collected (or bought) the RockGemMetal</param>
        public void PlayAcquisitionBehavior(Sim actor)
        {
            // Buying through this path plays the find notification, while OnPostBuy below
            // registers silently.
            RegisterCollected(actor, true);
        }

        #region Transfer/Mail/Pool

        public void OnPostBuy(Sim buyer)
        {
            RegisterCollected(buyer, false);
        }

        #endregion

        /// <summary>
        /// Shared collection path, idempotent through mCollected. Its order matters: the skill
        /// records the item before mCollected is set, and the notification and sting come last and
        /// depend on playCollectionBehavior.
        /// </summary>
        private void RegisterCollected(Sim s, bool playCollectionBehavior)
        {
            // We've already been collected
            if (mCollected)
            {
                return;
            }

            // Creates the Collecting skill if it is missing, so skill.Collected can record the
            // item.
            Collecting skill = s.SkillManager.AddElement(SkillNames.Collecting) as Collecting;

            IFallenRock rock = this as IFallenRock;
            if (rock != null)
            {
                // Fallen rocks get their own callback on collection.
                rock.RockCollected();
            }

            // Show alien abduction progress
            if (mData.Type == CollectedRgmType.Rock && AlienUtils.sAlienAbductionHelper != null)
            {
                // Any collected rock raises the abduction helper's space-rock count when that
                // helper exists.
                AlienUtils.sAlienAbductionHelper.SpaceRocksFound++;
            }


            // Mark both the skill and this RockGemMetal as collected.
            bool brandNew;
            // brandNew from the skill decides whether the sting plays below.
            skill.Collected(this, out brandNew);
            mCollected = true;

            if (playCollectionBehavior)
            {
                string tns = null;
                // Gems use a different message when they are already cut. Gem, Metal and Rock each
                // have a case here.
                switch (CollectedType)
                {
                    case CollectedRgmType.Gem:
                        string localizationKey = ((IGem)this).IsCut() ? "Gameplay/Objects/Spawners/Gem:FoundCutGemTNS" : "Gameplay/Objects/Spawners/Gem:TNS";
                        tns = Localization.LocalizeString(localizationKey, s, mData.Name, Value);
                        break;
                    case CollectedRgmType.Metal:
                        tns = Localization.LocalizeString("Gameplay/Objects/Spawners/Metal:TNS", s, mData.Name, Value);
                        break;
                    case CollectedRgmType.Rock:
                        tns = Localization.LocalizeString("Gameplay/Objects/Spawners/Rock:TNS", s, mData.Name, Value);
                        break;
                }
                s.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, s.ObjectId);

                // The collection sting plays only when the skill reports the item as not brand
                // new.
                if (!brandNew)
                {
                    s.Play3dStingIfSelectable("sting_collect_collection");
                }
            }
        }

        /// <summary>
        /// Returns null for guids without sData. Otherwise it creates the object out of the world
        /// from the data's MedatorName and passes the guid through init parameters for OnCreation;
        /// the caller must place it and add it to the world. setCollected only sets the flag,
        /// without touching the skill or showing messages.
        /// </summary>
        public static IGameObject Make(RockGemMetal guid, bool setCollected)
        {
            RockGemMetalData data;
            if (sData.TryGetValue(guid, out data) == false)
            {
                return null;
            }

            RgmInitParameters initParams = new RgmInitParameters(guid);

            RockGemMetalBase rgmb = GlobalFunctions.CreateObjectOutOfWorld(data.MedatorName, null, initParams) as RockGemMetalBase;
            if (setCollected)
            {
                rgmb.mCollected = true;
            }
            return rgmb;
        }

        /// <summary>
        /// Collects candidates by exact Rarity string match over sGems; guids missing from sData
        /// are left out.
        /// </summary>
        public static RockGemMetal GetRandomGemOfRarity(string rarity)
        {
            List<RockGemMetal> gems = new List<RockGemMetal>();
            foreach (RockGemMetal guid in sGems)
            {
                RockGemMetalData data;
                if (sData.TryGetValue(guid, out data) == true && rarity == data.Rarity)
                {
                    gems.Add(guid);
                }
            }
            return RandomUtil.GetRandomObjectFromList(gems);
        }

        public static RockGemMetal GetRandomGem()
        {
            return RandomUtil.GetRandomObjectFromList(sGems);
        }

        public static RockGemMetal GetRandomMetalOfRarity(string rarity)
        {
            List<RockGemMetal> metals = new List<RockGemMetal>();
            foreach (RockGemMetal guid in sMetals)
            {
                RockGemMetalData data;
                if (sData.TryGetValue(guid, out data) == true && rarity == data.Rarity)
                {
                    metals.Add(guid);
                }
            }
            return RandomUtil.GetRandomObjectFromList(metals);
        }

        public static RockGemMetal GetRandomMetal()
        {
            return RandomUtil.GetRandomObjectFromList(sMetals);
        }


        /// <summary>
        /// Gets all gems of the specified type in the world.
        /// </summary>
        public static List<IGem> GetAllGemsInWorldOfType(RockGemMetal gemGuid)
        {
            // Returns null rather than an empty list when no gem matches, since the list is
            // created on the first match.
            List<IGem> gems = null;
            IGem[] Gems = Queries.GetObjects<IGem>();
            foreach (IGem gem in Gems)
            {
                if (gem.Guid == gemGuid)
                {
                    Lazy.Allocate<List<IGem>>(ref gems);
                    gems.Add(gem);
                }
            }
            return gems;
        }

        /// <summary>
        /// Gets all the metals of a specified type in the world.
        /// </summary>
        public static List<IMetal> GetAllMetalsInWorldOfType(RockGemMetal metalGuid)
        {
            List<IMetal> metals = null;
            IMetal[] Metals = Queries.GetObjects<IMetal>();
            foreach (IMetal metal in Metals)
            {
                if (metal.Guid == metalGuid)
                {
                    Lazy.Allocate<List<IMetal>>(ref metals);
                    metals.Add(metal);
                }
            }
            return metals;
        }

        public static RockGemMetalBase MakeRandomRockGemOrMetal()
        {
            return MakeRandomRockGemOrMetal(null);
        }

        /// <summary>
        /// Picks the entry at a random position by walking sData.Keys in enumeration order. With an
        /// Actor, the item is created collected and recorded in that Sim's Collecting skill with no
        /// notification; without one, it stays uncollected.
        /// </summary>
        public static RockGemMetalBase MakeRandomRockGemOrMetal(Sim Actor)
        {
            RockGemMetalBase rgm = null;
            int i = 0;
            // The random position is drawn with Count - 1 as the bound, and the loop stops at the
            // first key whose position equals it.
            int ran = RandomUtil.GetInt(sData.Keys.Count - 1);
            // Only set collected if a sim was passed in
            bool setColected = (Actor != null);
            foreach (RockGemMetal guid in sData.Keys)
            {
                if (i == ran)
                {
                    rgm = Make(guid, setColected) as RockGemMetalBase;
                    break;
                }
                i++;
            }

            if (setColected)
            {
                Collecting skill = Actor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;

                // Mark both the skill and this RockGemMetal as collected.
                bool brandNew;
                skill.Collected(rgm, out brandNew);
            }

            return rgm;
        }

        /// <summary>
        /// Keeps the guids whose average price, the price at the midpoint weight, lies within
        /// minimum and maximum inclusive, then makes a random one. For example, slope 10, weights 1
        /// to 5 and MinPrice 50 give (40 + 100) / 2 = 70. It returns null when none qualify.
        /// </summary>
        public static IGameObject GetGemMetalInPriceRange(float minimum, float maximum, bool setCollected, ref List<RockGemMetal> objList)
        {
            List<RockGemMetal> rgmList = new List<RockGemMetal>();

            // objList is passed by ref but only read here.
            foreach (RockGemMetal guid in objList)
            {
                RockGemMetalData rgmData;
                if (sData.TryGetValue(guid, out rgmData))
                {
                    float priceRange = rgmData.PriceWeightSlope * (rgmData.MaxWeight - rgmData.MinWeight);
                    float avgPrice = (priceRange + 2f * rgmData.MinPrice) / 2f;

                    if (minimum <= avgPrice && avgPrice <= maximum)
                    {
                        rgmList.Add(guid);
                    }
                }
            }

            if (rgmList.Count > 0)
            {
                RockGemMetal rgm = RandomUtil.GetRandomObjectFromList(rgmList);
                return Make(rgm, setCollected);
            }

            return null;
        }

        public static IGameObject GetGemInPriceRange(float minimum, float maximum, bool setCollected)
        {
            return GetGemMetalInPriceRange(minimum, maximum, setCollected, ref sGems);
        }

        public static IGameObject GetMetalInPriceRange(float minimum, float maximum, bool setCollected)
        {
            return GetGemMetalInPriceRange(minimum, maximum, setCollected, ref sMetals);
        }

        /// <summary>
        /// Parses the name to the enum with Undefined as the fallback, then looks it up in sData;
        /// it returns null when either step fails.
        /// </summary>
        public static RockGemMetalData GetRockGemMetalData(string name)
        {
            RockGemMetal rockGemMetal;
            if (ParserFunctions.TryParseEnum<RockGemMetal>(name, out rockGemMetal, RockGemMetal.Undefined))
            {
                RockGemMetalData rockGemMetalData;
                if (sData.TryGetValue(rockGemMetal, out rockGemMetalData))
                {
                    return rockGemMetalData;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first cut whose CutName equals name, or null.
        /// </summary>
        public static RockGemMetalBase.CutData GetGemCutData(string name)
        {
            foreach (RockGemMetalBase.CutData cutData in sCutData)
            {
                if (cutData.CutName == name)
                {
                    return cutData;
                }
            }

            return null;
        }

        /// <summary>
        /// Groups the pending received items by localized name into separate gem and metal counts,
        /// shows at most one notification for each, then clears the pending list. Rocks are not
        /// counted, as the switch has no Rock case.
        /// </summary>
        public static void MailRecieved(Sim sim)
        {
            Dictionary<string, int> gemRgms = null;
            Dictionary<string, int> metalRgms = null;
            foreach (RockGemMetalBase rgm in sRgmsRecieved)
            {
                switch (rgm.CollectedType)
                {
                    case CollectedRgmType.Gem:
                        BuildTnsDictionary(rgm, ref gemRgms);
                        break;
                    case CollectedRgmType.Metal:
                        BuildTnsDictionary(rgm, ref metalRgms);
                        break;
                }
            }

            if (gemRgms != null)
            {
                ShowCollectingTns(sim, gemRgms, "Gameplay/Abstracts/RockGemMetalBase:GemSingleTNS", "Gameplay/Abstracts/RockGemMetalBase:GemMultipleTNS");
            }
            if (metalRgms != null)
            {
                ShowCollectingTns(sim, metalRgms, "Gameplay/Abstracts/RockGemMetalBase:MetalSingleTNS", "Gameplay/Abstracts/RockGemMetalBase:MetalMultipleTNS");
            }

            sRgmsRecieved.Clear();
        }

        /// <summary>
        /// A single name received once uses the single-item text. Otherwise every name gets a line,
        /// with " X count" when it arrived more than once; for example, two Ruby and one Opal give
        /// the lines "Ruby X 2" and "Opal" inside the multi-item text.
        /// </summary>
        private static void ShowCollectingTns(Sim sim, Dictionary<string, int> tnsText, string singleKey, string multiKey)
        {
            if (tnsText.Count == 1)
            {
                foreach (KeyValuePair<string, int> pair in tnsText)
                {
                    if (pair.Value == 1)
                    {
                        sim.ShowTNSIfSelectable(Localization.LocalizeString(singleKey, pair.Key, sim), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                        return;
                    }
                }
            }

            string finalTns = "";
            foreach (KeyValuePair<string, int> pair in tnsText)
            {
                if (pair.Value == 1)
                {
                    finalTns += pair.Key + '\n';
                }
                else
                {
                    finalTns += pair.Key + " X " + pair.Value + '\n';
                }
            }

            finalTns = Localization.LocalizeString(multiKey, finalTns, sim);
            sim.ShowTNSIfSelectable(finalTns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
        }

        /// <summary>
        /// Counts items by localized name and creates the dictionary on first use, so MailRecieved
        /// can tell from null whether any item of that type arrived.
        /// </summary>
        private static void BuildTnsDictionary(RockGemMetalBase rgmb, ref Dictionary<string, int> tnsText)
        {
            if (tnsText == null)
                tnsText = new Dictionary<string, int>();

            string name = rgmb.GetLocalizedName();
            int stackAmt;
            if (tnsText.TryGetValue(name, out stackAmt))
            {
                tnsText[name] = tnsText[name] + 1;
            }
            else
            {
                tnsText.Add(name, 1);
            }
        }

        public enum HowMuchWooHoo
        {
            MoreWoohoo,
            LessWoohoo
        }

        /// <summary>
        /// Looks at rocks, gems and metals in the same room of the woohoo object's current lot, and
        /// brightens or dims the glow of Woohooium ones that implement IMetal. It does nothing when
        /// the object is not on a lot.
        /// </summary>
        public static void HandleNearbyWoohoo(GameObject woohooObject, RockGemMetalBase.HowMuchWooHoo howMuchWooHoo)
        {
            if (woohooObject.LotCurrent != null)
            {
                List<RockGemMetalBase> rgmBases = woohooObject.LotCurrent.GetObjectsInRoom<RockGemMetalBase>(woohooObject.RoomId);
                foreach (RockGemMetalBase rgm in rgmBases)
                {
                    if (rgm.Guid == RockGemMetal.Woohooium)
                    {
                        IMetal woohooiumObject = rgm as IMetal;
                        if (woohooiumObject != null)
                        {
                            if (howMuchWooHoo == RockGemMetalBase.HowMuchWooHoo.MoreWoohoo)
                            {
                                woohooiumObject.IncrementWoohooiumGlow();
                            }
                            else if (howMuchWooHoo == RockGemMetalBase.HowMuchWooHoo.LessWoohoo)
                            {
                                woohooiumObject.DecrementWoohooiumGlow();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base for mailing items away for a fee. Subclasses set mToMail, supply Cost for the whole
        /// batch and react in MailedSuccesfully to each item actually sent.
        /// </summary>
        public abstract class MailRockGemMetal<T> : Interaction<Sim, T>, IRouteFromInventoryOrSelfWithoutCarrying where T : RockGemMetalBase
        {
            /// <summary>
            /// These flags and references record what RunFromInventory claimed, so Cleanup releases
            /// only those.
            /// </summary>
            private bool mTargetSetInUse;
            private bool mMailboxSetInUse;
            private IGameObject mPackage;
            private Mailbox mMailboxToUse;

            protected List<IGameObject> mToMail;
            protected abstract int Cost
            {
                get;
            }

            protected abstract void MailedSuccesfully(Mailbox box, IGameObject mailedObject);

            /// <summary>
            /// Picks the target up into the inventory first; if that fails, it restores opacity and
            /// exits as failed to start.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, Target.Tuning.kRouteDistance))
                {
                    return false;
                }
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                Target.FadeOut(true);
                bool success = Actor.Inventory.TryToAdd(Target);
                if (!success)
                {
                    Target.SetOpacity(1f, 0f);
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                // Clears the ObjectStateChanged exit reason before the inventory path runs.
                Actor.RemoveExitReason(ExitReason.ObjectStateChanged);

                return RunFromInventory();
            }

            /// <summary>
            /// Releases the mailbox, frees every item in mToMail if they were marked in use, and
            /// destroys the temporary package prop. Each step checks its flag or reference, so
            /// Cleanup can follow a run that stopped at any point.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                RemoveActorFromMailboxUseList();

                if (mTargetSetInUse && Actor.Inventory != null)
                {
                    foreach (IGameObject go in mToMail)
                    {
                        Actor.Inventory.SetNotInUse(go);
                    }
                }

                if (mPackage != null)
                {
                    mPackage.Destroy();
                    mPackage = null;
                }
            }

            private void RemoveActorFromMailboxUseList()
            {
                if (mMailboxSetInUse && mMailboxToUse != null)
                {
                    mMailboxToUse.RemoveFromUseList(Actor);
                    mMailboxSetInUse = false;
                }
            }

            /// <summary>
            /// Uses the first mailbox on the Actor's home lot. mToMail must be non-empty, since the
            /// fee is split by its count.
            /// </summary>
            protected override bool RunFromInventory()
            {
                Mailbox[] boxes = Queries.GetObjects<Mailbox>(Actor.LotHome);
                if (boxes.Length < 1)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                mMailboxToUse = boxes[0];

                // Marks each item in use while the Sim walks to the mailbox; Cleanup clears this
                // if the run stops early.
                foreach (IGameObject go in mToMail)
                {
                    Actor.Inventory.SetInUse(go);
                }

                mTargetSetInUse = true;

                MailboxDoor doorToUse = mMailboxToUse.GetDoorOfSim(Actor);
                if (doorToUse == null || !Actor.RouteToSlotAndCheckInUse(mMailboxToUse, doorToUse.Slot) || Actor.HasExitReason(ExitReason.Canceled))
                {
                    return false;
                }

                int cost = Cost;
                // Integer split of the total fee: for example, 100 for three items charges 33 per
                // item, 99 in all.
                int individualItemCost = cost / mToMail.Count;
                // Funds are checked here and again after the mailing animation.
                if (cost > Actor.FamilyFunds)
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                    return false;
                }

                bool success = true;

                StandardEntry();
                mMailboxToUse.AddToUseList(Actor);
                mMailboxSetInUse = true;

                BeginCommodityUpdates();

                mPackage = GlobalFunctions.CreateObjectOutOfWorld("Package");

                EnterStateMachine("mailbox", "Enter", "x");
                SetActor("mailbox", mMailboxToUse);
                SetActor("wallMailboxes", mMailboxToUse);
                SetActor("bills", mPackage);
                SetParameter("IsFlagAlreadyUp", mMailboxToUse.FlagUp);
                SetParameter("IsWallMailbox", mMailboxToUse.IsWallMailboxVariant);

                doorToUse.SetAnimParams(mCurrentStateMachine);

                doorToUse.SetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Mail Something s1");
                doorToUse.UnsetProductVersionForDoorAnim(mCurrentStateMachine);

                AnimateSim("Mail Something");

                if (cost > Actor.FamilyFunds)
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                    success = false;
                }
                else
                {
                    foreach (IGameObject go in mToMail)
                    {
                        Actor.Inventory.SetNotInUse(go);
                        // success ends up reflecting the last item's removal. An item that cannot
                        // be removed is neither charged nor mailed.
                        success = Actor.Inventory.TryToRemove(go);
                        if (success)
                        {
                            Actor.ModifyFunds(-individualItemCost);
                            // At kChanceRGMIsMagicGnome (0.01 by default), and with a Collecting
                            // level above kRGMIsMagicGnomeMinLevel, the item is destroyed. A
                            // world-specific magic gnome carrying a refund equal to the per-item
                            // fee goes into the mailbox instead, and MailedSuccesfully is not
                            // called.
                            if (RandomUtil.RandomChance01(RockGemMetalBase.kChanceRGMIsMagicGnome))
                            {
                                Collecting collectiongLevel = Actor.SkillManager.GetSkill<Collecting>(SkillNames.Collecting);
                                if (collectiongLevel.SkillLevel > RockGemMetalBase.kRGMIsMagicGnomeMinLevel)
                                {
                                    string gnomeObjectName = TravelUtil.GetWorldSpecificGnomeName();
                                    IMagicGnome magicGnome = GlobalFunctions.CreateObjectOutOfWorld(gnomeObjectName) as IMagicGnome;
                                    magicGnome.SetRefund(individualItemCost);
                                    magicGnome.SetTns(Localization.LocalizeString("Gameplay/Objects/Environment/MagicGnome:Refund", go.GetLocalizedName()));
                                    mMailboxToUse.AddMail(magicGnome, false);
                                    go.Destroy();
                                }
                                else
                                {
                                    mMailboxToUse.AddMail(go, false);
                                    MailedSuccesfully(mMailboxToUse, go);
                                }
                            }
                            else
                            {
                                mMailboxToUse.AddMail(go, false);

                                MailedSuccesfully(mMailboxToUse, go);
                            }
                        }
                    }
                }

                EndCommodityUpdates(success);
                AnimateSim("Exit");

                RemoveActorFromMailboxUseList();
                StandardExit();

                return success;
            }

            public abstract class MailRockGemMetalInteractionDefinition<TInteraction> : InteractionDefinition<Sim, T, TInteraction>
                where TInteraction : MailRockGemMetal<T>, new()
            {
                public List<IGameObject> mToMail;

                public MailRockGemMetalInteractionDefinition()
                { }

                public MailRockGemMetalInteractionDefinition(List<IGameObject> toMail)
                {
                    mToMail = toMail;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }

                    // A definition built with a list of items passes only when an inventory stack
                    // was picked.
                    if (mToMail != null && !parameters.WasInventoryStackOfObjectsPicked)
                    {
                        return InteractionDefinitionUtilities.FromBool(false);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Debug terrain action that creates five random uncollected items and adds each one that
        /// can be placed near the clicked point.
        /// </summary>
        public sealed class DEBUG_SpawnRockGemMetals : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, DEBUG_SpawnRockGemMetals>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return "Spawn Random Selection";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Terrain.kCreateName, "Rock/Gem/Metal..." };
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Spawn 5
                for (int i = 0; i < 5; i++)
                {
                    IGameObject obj = RockGemMetalBase.MakeRandomRockGemOrMetal(null);
                    if (GlobalFunctions.PlaceAtGoodLocation(obj, new FindGoodLocationParams(Hit.mPoint), true))
                    {
                        obj.AddToWorld();
                    }
                }

                return true;
            }


        }

        /// <summary>
        /// Debug menu with one entry per sData guid, grouped under a submenu named after its type.
        /// </summary>
        public class Debug_CreateRockGemMetal : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, Debug_CreateRockGemMetal>
            {
                private string[] mMenuPath;
                private string mName;
                public RockGemMetal mSpawnType;

                public Definition()
                { }

                private Definition(RockGemMetal spawnType, string[] path, string name)
                {
                    mMenuPath = path;
                    mName = name;
                    mSpawnType = spawnType;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return mName;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Each generated Definition carries its guid, menu path and display name; Run
                /// reads the guid back from the picked definition.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    foreach (RockGemMetal guid in RockGemMetalBase.sData.Keys)
                    {
                        RockGemMetalData data = RockGemMetalBase.sData[guid];
                        string typeName = data.Type.ToString();
                        string[] path = new string[] { Terrain.kCreateName, "Rock/Gem/Metal...", typeName + "..." };
                        Definition definition = new Definition(guid, path, data.Name);
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                // Created uncollected and set exactly at the click point, with no location search.
                IGameObject obj = RockGemMetalBase.Make(definition.mSpawnType, false);
                obj.SetPosition(Hit.mPoint);
                obj.AddToWorld();

                return true;
            }
        }

        /// <summary>
        /// Mails the item required by the imaginary-friend opportunity. On removal it is destroyed,
        /// and an event carries the opportunity's target object.
        /// </summary>
        private sealed class MailImaginaryFriendRgm : Interaction<Sim, RockGemMetalBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private IGameObject mPackage;

            protected override bool RunFromInventory()
            {
                Mailbox[] boxes = Queries.GetObjects<Mailbox>(Actor.LotHome);
                if (boxes.Length < 1)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                var mailbox = boxes[0];

                MailboxDoor doorToUse = mailbox.GetDoorOfSim(Actor);
                if (doorToUse == null || !Actor.RouteToSlotAndCheckInUse(mailbox, doorToUse.Slot) || Actor.HasExitReason(ExitReason.Canceled))
                {
                    return false;
                }

                bool success = true;

                StandardEntry();
                mailbox.AddToUseList(Actor);

                BeginCommodityUpdates();

                mPackage = GlobalFunctions.CreateObjectOutOfWorld("Package");

                EnterStateMachine("mailbox", "Enter", "x");
                SetActor("mailbox", mailbox);
                SetActor("wallMailboxes", mailbox);
                SetActor("bills", mPackage);
                SetParameter("IsFlagAlreadyUp", mailbox.FlagUp);
                SetParameter("IsWallMailbox", mailbox.IsWallMailboxVariant);

                doorToUse.SetAnimParams(mCurrentStateMachine);

                doorToUse.SetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Mail Something s1");
                doorToUse.UnsetProductVersionForDoorAnim(mCurrentStateMachine);

                AnimateSim("Mail Something");

                Actor.Inventory.SetNotInUse(Target);
                // If the item can't be removed from the inventory, it goes into the mailbox's mail
                // instead and the run reports failure.
                if (Actor.Inventory.TryToRemove(Target))
                {
                    Target.Destroy();

                    Opportunity oppo = Actor.OpportunityManager.GetOpportunity(OpportunityNames.EP4_Occult_ImaginaryFriendPotion1);
                    GameObject targetObject = oppo == null ? null : oppo.TargetObject;
                    EventTracker.SendEvent(EventTypeId.kMailedImaginaryFriendRgm, Actor, targetObject);
                    // -- Opportunity is now completed via Event tracker.
                }
                else
                {
                    mailbox.AddMail(Target, false);
                    success = false;
                }

                EndCommodityUpdates(success);
                AnimateSim("Exit");

                mailbox.RemoveFromUseList(Actor);
                StandardExit();
                return success;
            }

            public override void Cleanup()
            {
                if (mPackage != null)
                {
                    mPackage.Destroy();
                    mPackage = null;
                }
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, RockGemMetalBase, MailImaginaryFriendRgm>, IOverridesVisualType
            {
                /// <summary>
                /// Offered only while the Sim has that opportunity, and only for the guid it
                /// requires.
                /// </summary>
                protected override bool Test(Sim a, RockGemMetalBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OpportunityManager oppoManager = a.OpportunityManager;
                    if (oppoManager == null)
                    {
                        return false;
                    }

                    if (!oppoManager.HasOpportunity(OpportunityNames.EP4_Occult_ImaginaryFriendPotion1))
                    {
                        return false;
                    }

                    if (target.Guid != OccultImaginaryFriend.kRequiredRgmForPotion)
                    {
                        return false;
                    }

                    return true;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Opportunity;
                    }
                }
            }
        }
        public bool CanTransferToVisibleList()
        {
            return true;
        }

        public void OnEnteringMailbox()
        {
        }

        /// <summary>
        /// Queues this item for the grouped arrival notification, recreating the list if it is
        /// null.
        /// </summary>
        public void OnRemovalFromMailbox(Sim actor)
        {
            if (sRgmsRecieved == null)
                sRgmsRecieved = new List<RockGemMetalBase>();

            sRgmsRecieved.Add(this);
        }

        /// <summary>
        /// Shows the notification once per transfer, and only when something was queued.
        /// </summary>
        public void OnTransferComplete(Sim actor)
        {
            if (sRgmsRecieved != null && sRgmsRecieved.Count > 0)
            {
                RockGemMetalBase.MailRecieved(actor);
            }
        }

        /// <summary>
        /// Writes each field under its own key; ImportContent reads the same keys back.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool form = base.ExportContent(resKeyTable, objIdTable, writer);

            writer.WriteUint64(kRgmGuid, (ulong)mGuid);

            writer.WriteBool(kCollected, mCollected);
            writer.WriteFloat(kWeight, mWeight);
            writer.WriteBool(kExportGuidIsOnSpawner, mIsOnSpawner);
            writer.WriteInt32(kStoredCost, mStoredCost);
            writer.WriteString(kCollectorName, mCollectorName);
            writer.WriteInt32(kTimesTransmuted, mTimesTranmuted);

            return form;
        }

        /// <summary>
        /// Rejects the object when the guid is zero, is not a defined RockGemMetal value or is
        /// missing from sData. Missing fields fall back: weight to MinWeight, stored cost to -1 so
        /// Cost recomputes it, the transmute count to 0 and the flags to false.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool form = base.ImportContent(resKeyTable, objIdTable, reader);

            // If we are not properly persisted, destroy ourselves.
            ulong guid;
            reader.ReadUint64(kRgmGuid, out guid, 0);
            if (guid == 0 || !Enum.IsDefined(typeof(RockGemMetal), guid))
            {
                return false;
            }
            mGuid = (RockGemMetal)guid;

            // Fill in mData
            if (!sData.TryGetValue(mGuid, out mData))
            {
                return false;
            }

            reader.ReadBool(kCollected, out mCollected, false);
            reader.ReadFloat(kWeight, out mWeight, mData.MinWeight);

            reader.ReadBool(kExportGuidIsOnSpawner, out mIsOnSpawner, false);
            reader.ReadInt32(kStoredCost, out mStoredCost, -1);
            reader.ReadString(kCollectorName, out mCollectorName, string.Empty);
            reader.ReadInt32(kTimesTransmuted, out mTimesTranmuted, 0);

            return form;

        }

        #region ITreasureSpawnable Implementation

        /// <summary>
        /// Treasure spawners register collection through the shared path.
        /// </summary>
        public void OnTreasureCollected(Sim s, bool playCollectionBehavior)
        {
            RegisterCollected(s, playCollectionBehavior);
        }

        public bool HasBeenCollected
        {
            get { return mCollected; }
        }

        /// <summary>
        /// Set by spawners; it blocks hand pickup and the Collect interaction.
        /// </summary>
        public bool IsOnSpawner
        {
            get { return mIsOnSpawner; }
            set { mIsOnSpawner = value; }
        }
        #endregion

        #region ISuctionable Members

        /// <summary>
        /// Called when the metal/gem/rock is suctioned. When that happens we
        /// mark it as collected and we return true for destroying it.
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="isOutOfControl"></param>
        /// <returns></returns>
        public bool OnSuctioned(Sim actor, bool isOutOfControl)
        {
            RegisterCollected(actor, true);
            
            return true;
        }

        #endregion
    }
}
