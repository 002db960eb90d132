/*
 * Handles a harvest plant whose crop is money bags, with payouts set by the tree's quality.
 * CreateHarvestables sets per-cycle counters, one for the bag count and one for the total payout.
 * CreateHarvestableAndParentToSelf then draws those down bag by bag, and the counters are cleared
 * once the batch is done. After each harvest cycle, PostHarvest raises the quality. The first
 * cycle at Perfect spawns a seed, tracked by a flag that is saved with the tree. On death, the
 * tree fades out and is destroyed by an alarm, and mMoneyTreeDeletionInProgress blocks export and
 * deletion of harvestables in the meantime. Outside the base world, death also scatters bills.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class MoneyTree : HarvestPlant, ICantBeStruckByLightning
    {
        /// <summary>
        /// Returned by GetHealthyMaterialStateName.
        /// </summary>
        public const string kHealthyMaterialStateName = "LeavesMoney";
        public const uint kHealthyMaterialStateNameHash = 0x211a4c63;

        /// <summary>
        /// These are the two ends of the lerp in GetAggregatePayoutThisHarvestCycle: a tree at the
        /// lower bound of Neutral gets 100, and one at the upper bound of Perfect gets 2500, before
        /// the random multiplier.
        /// </summary>
        [Tunable, TunableComment("Aggregate value of all money bags per *harvest cycle* (for Money Trees with Neutral or better quality).  Actual value used is a linear interpolation of this.  Format: (Aggregate value of all Money Bags for Money Trees at the lower bound of the Neutral quality level, Aggregate value of all Money Bags for Money Trees at the upper bound of the Perfect quality level).")]
        private static int[] kAggregateMoneyBagValuePerHarvestCycle = new int[] { 100, 2500 };

        [Tunable, TunableComment("Variance multiplier of aggregate Money Bag payout per *harvest cycle* (for Money Trees with Neutral or better quality).  Total payout for a harvest cycle is the aggregate value multiplied by a random value within this range.  Format: (Min multiplier, Max multiplier).")]
        private static float[] kVarianceMultiplierAggregateMoneyBagValue = new float[] { 0.9f, 1.1f };

        [Tunable, TunableComment("Payout per *money bag* for Money Trees with quality level below Neutral.  Actual value is a random number in this range.  Format: (Min money bag value, Max money bag value).")]
        public static int[] kMoneyBagValueForSubNeutralMoneyTree = new int[] { 1, 10 };

        /// <summary>
        /// PostHarvest indexes this with (int)quality - 1, so the eleven entries follow the quality
        /// order listed in the comment.
        /// </summary>
        [Tunable, TunableComment("Quality increase of Money Tree after each harvest cycle.  This array specifies the quality increments based on what the *current* Quality level of the Money Tree.  Format: (Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding, Perfect).")]
        private static float[] kQualityIncrease = new float[] { 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f, 0.091f };
        /// <summary>
        /// A fixed per-item spread used by GetItemMoney for both money bags and death bills; it is
        /// not tunable.
        /// </summary>
        private static readonly float[] kVarianceMultiplierPerItem = new float[] { 0.9f, 1.1f };

        [Tunable, TunableComment("Number of Bills to leave on the ground when the Money Tree dies.  A random number of bills in this range is chosen.  Note:  The *aggregate amount* of the bills is divided amongst however many bills are specified here.  Format: (min number of bills, max number of bills).")]
        private static int[] kNumBillsOnDeath = new int[] { 3, 7 };

        /// <summary>
        /// PostDead indexes this the same way, with (int)quality - 1.
        /// </summary>
        [Tunable, TunableComment("Aggregate value of all bills when Money Tree dies (for each Quality level of the Money Tree). Format: (Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding, Perfect).")]
        private static int[] kAggregateBillValueOnDeath = new int[] { 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 };

        [Tunable, TunableComment("Variance multiplier of aggregate Bill value when Money Tree dies.  Total payout for Bills is the aggregate value multiplied by a random value within this range.  Format: (Min multiplier, Max multiplier).")]
        private static float[] kVarianceMultiplierAggregateBillValue = new float[] { 0.9f, 1.1f };

        [Tunable, TunableComment("Number of Sim minutes that the Burglar takes to perform the 'Harvest' interaction (i.e. 'stealing' the money bags).")]
        private static float kBurglarHarvestTime = 5.0f;

        /// <summary>
        /// Serves as both the fade length and the alarm delay, in minutes, before DeleteSelfEnd
        /// destroys the tree.
        /// </summary>
        private const float kDeathFadeOutTime = 2.0f;

        // Store key IDs
        private const uint kSpawnedSeedKey = 0x07B24527;

        // Persisted properties
        private bool mSpawnedSeed;

        // non-Persisted properties
        private int mNumMoneyBagsThisHarvestCycle;
        /// <summary>
        /// Holds the payout still unspent in the current batch, alongside
        /// mNumMoneyBagsThisHarvestCycle. Both are nonzero only while CreateHarvestables is running
        /// its loop.
        /// </summary>
        private int mAggregatePayoutThisHarvestCycle;
        private VisualEffect mDeathVfx;
        /// <summary>
        /// Set by DeleteSelf and cleared by DeleteSelfEnd; while it is set, ExportContent returns
        /// false and DeleteHarvestables does nothing.
        /// </summary>
        private bool mMoneyTreeDeletionInProgress;


        /// <summary>
        /// While bags hang on the tree, its cost is the sum of the contained objects' Value, and
        /// empty slots are skipped; a bare tree falls back to the base cost.
        /// </summary>
        public override int Cost
        {
            get
            {
                if (HasHarvestables())
                {
                    int retVal = 0;
                    Slot[] childrenSlots = GetContainmentSlots();
                    foreach (Slot slot in childrenSlots)
                    {
                        IGameObject childObject = GetContainedObject(slot);
                        if (childObject != null)
                        {
                            retVal += childObject.Value;
                        }
                    }

                    return retVal;
                }
                else
                {
                    return base.Cost;
                }
            }
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // A tree that is fading out to be deleted is not exported.
            if (mMoneyTreeDeletionInProgress)
            {
                return false;
            }

            bool ret = base.ExportContent(resKeyTable, objIdTable, writer);

            // Scalars
            writer.WriteBool(kSpawnedSeedKey, mSpawnedSeed);

            return ret;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }

            // If the key is missing, the flag reads as false, so such a tree can still spawn its
            // seed.
            reader.ReadBool(kSpawnedSeedKey, out mSpawnedSeed, false);

            return true;
        }

        /// <summary>
        /// The tree can be stolen only while bags hang on it; a thief uses the Harvest interaction.
        /// </summary>
        public override bool IsStealable()
        {
            return HasHarvestables();
        }

        public override InteractionDefinition GetStealInteraction()
        {
            return Harvest.Singleton;
        }

        public override string GetHealthyMaterialStateName()
        {
            return kHealthyMaterialStateName;
        }

        public override void CreateHarvestables()
        {
            // A yield of zero or less returns before the counters are touched, so no bags are
            // made.
            int yield = GetYield();
            if (yield <= 0)
            {
                return;
            }

            List<Sims3.SimIFace.Slot> openContainmentSlots = new List<Sims3.SimIFace.Slot>();
            GetEmptyContainmentSlots(ref openContainmentSlots);

            // The counters must be set before the loop, because each bag created inside it draws
            // from them.
            mNumMoneyBagsThisHarvestCycle = yield;
            mAggregatePayoutThisHarvestCycle = GetAggregatePayoutThisHarvestCycle();

            CreateHarvestablesLoop(yield, ref openContainmentSlots);

            // Clearing the counters once the loop ends stops leftover amounts from carrying into
            // the next cycle.
            mNumMoneyBagsThisHarvestCycle = 0;
            mAggregatePayoutThisHarvestCycle = 0;

            Quality qualityLevel = GetQuality(QualityLevel);
            // A seed is spawned only when the tree is exactly Perfect and none has been spawned
            // yet. The flag is set only if the seed is placed, so a failed placement tries again
            // next cycle.
            if (!mSpawnedSeed && QualityHelper.ComparesTo(qualityLevel, Quality.Perfect, QualityComparison.Equal))
            {
                SpawnMoneyTreeSeed();
            }
        }

        /// <summary>
        /// While the tree is being deleted, the base removal of bags is skipped.
        /// </summary>
        public override void DeleteHarvestables()
        {
            if (mMoneyTreeDeletionInProgress)
            {
                return;
            }
            base.DeleteHarvestables();
        }

        public override IGameObject CreateHarvestableAndParentToSelf(Slot slotToParentTo)
        {
            int moneyBagPayout = 0;
            Quality qualityLevel = GetQuality(QualityLevel);

            // Below Neutral, each bag gets a flat random value between 1 and 10, and the per-cycle
            // counters are ignored.
            if (!QualityHelper.ComparesTo(qualityLevel, Quality.Neutral, QualityComparison.EqualOrBetter))
            {
                moneyBagPayout = RandomUtil.GetInt(kMoneyBagValueForSubNeutralMoneyTree[0], kMoneyBagValueForSubNeutralMoneyTree[1]);
            }
            else
            {
                // For example, with 4 bags and 1000 left, the first bag gets about 250 times 0.9
                // to 1.1, say 230, leaving 3 bags and 770. The last bag takes exactly what
                // remains, so the bags add up to the cycle total.
                moneyBagPayout = GetItemMoney(mNumMoneyBagsThisHarvestCycle, mAggregatePayoutThisHarvestCycle);

                // Decrement values.
                mNumMoneyBagsThisHarvestCycle--;
                mAggregatePayoutThisHarvestCycle -= moneyBagPayout;
            }

            HarvestMoneyBagInitParameters moneyBagInitParams = new HarvestMoneyBagInitParameters(moneyBagPayout, true);
            IGameObject moneyBag = GlobalFunctions.CreateObjectParentedToSlot("HarvestMoneyBag", this, slotToParentTo, null, moneyBagInitParams);
            // If creation fails, the method returns null, but the counters have already been drawn
            // down for this bag.
            if (moneyBag is FailureObject)
            {
                return null;
            }

            return moneyBag;
        }

        public override void PostHarvest()
        {
            // Quality rises once per cycle, after the base harvest, and only for a mature tree
            // that is not barren. For example, each cycle adds 0.091 to QualityLevel at every
            // quality.
            base.PostHarvest();
            // Increment quality only after 'each' harvest cycle.  Don't do it after every bag, since we want rapid quality increase
            // for rare qualities.
            if (mGrowthState == PlantGrowthState.Mature && !Barren)
            {
                Quality qualityLevel = GetQuality(QualityLevel);
                QualityLevel += kQualityIncrease[(int)qualityLevel - 1];
            }
        }

        /// <summary>
        /// The tree has no dead look; PostDead removes it instead.
        /// </summary>
        protected override bool HasDeadVisualState()
        {
            return false;
        }

        public override void PostDead()
        {
            // DeleteSelf starts the fade and schedules destruction; in the base world nothing else
            // happens, and no bills are dropped.
            DeleteSelf();

            if (GameUtils.GetCurrentWorldType() == WorldType.Base)
            {
                return;
            }

            Quality qualityLevel = GetQuality(QualityLevel);

            int amount = kAggregateBillValueOnDeath[(int)qualityLevel - 1];
            float multiplier = RandomUtil.GetFloat(kVarianceMultiplierAggregateBillValue[0], kVarianceMultiplierAggregateBillValue[1]);
            // For example, at Neutral, 100 times a multiplier of 1.05 gives 105.
            amount = (int)(amount * multiplier);

            // Counting numBillsLeft down to 1 lets GetItemMoney give the last bill whatever is
            // left of the total.
            int numBillsLeft = RandomUtil.GetInt(kNumBillsOnDeath[0], kNumBillsOnDeath[1]);
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Position);
            for (; numBillsLeft > 0; numBillsLeft--)
            {
                Bill bill = GlobalFunctions.CreateObjectOutOfWorld("Bill") as Bill;
                int amountInCents = GetItemMoney(numBillsLeft, amount);
                bill.Amount = (uint)amountInCents;
                bill.OriginatingHousehold = LotCurrent.Household;
                bill.AddToWorld();
                bill.FadeIn();

                // Place the bill; if successful, deduct payout
                if (GlobalFunctions.PlaceAtGoodLocation(bill, fglParams, true))
                {
                    // Only a placed bill reduces the total, so a bill that fails to place passes
                    // its share on to the remaining bills. For example, with 105 across 3 bills,
                    // if the first roll of 35 fails, the next two still split 105.
                    amount -= amountInCents;
                }
                else
                {
                    bill.Destroy();
                }
            }
        }

        public override float GetHarvestDuration(Sim sim)
        {
            // A burglar takes a fixed kBurglarHarvestTime; every other Sim uses the base duration.
            if (sim.Service is Burglar)
            {
                return kBurglarHarvestTime;
            }
            else
            {
                return base.GetHarvestDuration(sim);
            }
        }

        protected override void UpdateGardeningSkillJournal(Sims3.Gameplay.Skills.Gardening gardeningSkill, PlantDefinition harvestPlantDef, List<GameObject> objectsHarvested)
        {
            HarvestMoneyBag moneyBag;
            foreach (GameObject harvestedObject in objectsHarvested)
            {
                moneyBag = harvestedObject as HarvestMoneyBag;
                // Each harvested object is reported to the gardening skill with its Value as a
                // money bag.
                gardeningSkill.MoneyBagHarvested(moneyBag.Value, harvestPlantDef);
            }
        }

        /// <summary>
        /// Splits moneyRemaining evenly over the items still to make and varies each share by 0.9
        /// to 1.1, truncating to int. For example, 1000 over 4 items gives 250, times 1.1 gives
        /// 275. With one item or fewer left, it returns moneyRemaining exactly.
        /// </summary>
        private int GetItemMoney(int numItemsRemainingIncludingThisOne, int moneyRemaining)
        {
            int returnValue = 0;
            if (numItemsRemainingIncludingThisOne > 1)
            {
                float payoutPerItem = ((float)moneyRemaining / (float)numItemsRemainingIncludingThisOne);
                float randomMultiplier = RandomUtil.GetFloat(kVarianceMultiplierPerItem[0], kVarianceMultiplierPerItem[1]);
                returnValue = (int)(payoutPerItem * randomMultiplier);
            }
            else
            {
                returnValue = moneyRemaining;
            }

            return returnValue;
        }

        private void DeleteSelf()
        {
            // The flag is set first, so export and harvestable deletion are blocked for the whole
            // fade.
            mMoneyTreeDeletionInProgress = true;

            // The harvest timeout alarm is removed so it cannot fire on a tree that is being
            // removed.
            RemoveHarvestStateTimeoutAlarm();
            PlayDeathVfx();
            Plant.FadeOut(this, kDeathFadeOutTime);
            // After kDeathFadeOutTime minutes, the alarm calls DeleteSelfEnd, which removes the
            // tree from the world and destroys it.
            AddAlarm(kDeathFadeOutTime, TimeUnit.Minutes, DeleteSelfEnd, "DeleteMoneyTreeAlarm: " + ToString(), AlarmType.AlwaysPersisted);
        }

        private void DeleteSelfEnd()
        {
            Plant.RemoveFromWorld(this);
            Destroy();
            mMoneyTreeDeletionInProgress = false;
        }

        private void SpawnMoneyTreeSeed()
        {
            PlantableNonIngredientData moneyTreeSeedData;
            // If no seed data is found under that name, nothing is created and mSpawnedSeed stays
            // false.
            if (PlantableNonIngredientData.NameToDataMap.TryGetValue("Money Tree Seed", out moneyTreeSeedData))
            {
                IGameObject seed = PlantableNonIngredient.Create(moneyTreeSeedData);
                if (GlobalFunctions.PlaceAtGoodLocation(seed, new World.FindGoodLocationParams(Position), true))
                {
                    seed.AddToWorld();
                    mSpawnedSeed = true;
                }
                else
                {
                    seed.Destroy();
                }
            }
        }

        private int GetAggregatePayoutThisHarvestCycle()
        {
            // Maps QualityLevel linearly from the Neutral lower bound to the Perfect upper bound.
            // For example, halfway between them gives 0.5, so 100 + 0.5 * 2400 = 1300, then times
            // 0.9 to 1.1 gives 1170 to 1430. The value is not clamped, and below Neutral the
            // result goes unused by the bags.
            float maxQualityLevel = GetQualityLevelUpperBound(Quality.Perfect);
            float minQualityLevel = GetQualityLevelLowerBound(Quality.Neutral);
            float percentageOfValue = (QualityLevel - minQualityLevel) / (maxQualityLevel - minQualityLevel);
            float lerpedValue = kAggregateMoneyBagValuePerHarvestCycle[0] + percentageOfValue * (kAggregateMoneyBagValuePerHarvestCycle[1] - kAggregateMoneyBagValuePerHarvestCycle[0]);
            float randomMultiplier = RandomUtil.GetFloat(kVarianceMultiplierAggregateMoneyBagValue[0], kVarianceMultiplierAggregateMoneyBagValue[1]);
            int retVal = (int)(lerpedValue * randomMultiplier);

            return retVal;
        }

        private void PlayDeathVfx()
        {
            mDeathVfx = VisualEffect.Create("moneyTreeDeath");

            // The effect takes the position, forward and up of one containment slot.
            mDeathVfx.SetPosAndOrient(GetPositionOfSlot((Slot)0x318A282C), GetForwardOfSlot((Slot)0x318A282C), GetUpOfSlot((Slot)0x318A282C));
            mDeathVfx.Start();
        }
    }
}
