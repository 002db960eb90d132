/*
 * A fire whose spread frequency, environment tuning and spread chances come from its own tunables.
 * A spread attempt is refused when the fire manager disallows spreading, and otherwise succeeds at
 * random with the tile's chance from Fire.SpreadChanceForTile. SpreadChance works out a chance
 * from whether the tile holds a burnable object, raised by a multiplier when any stove on the lot
 * has a gas leak.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public class EmergencyFireObject : Fire
    {
        [Tunable]
		[TunableComment("Length in minutes of time between spread testing.")]
        private static float kSpreadFrequency = 5f;

        private static Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive kEnvironmentTuning = new Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive();

        [Tunable]
        [TunableComment("0-100, Chance of fire spreading to a tile with no objects.")]
        private static float kFloorSpreadChance = 60f;

        [Tunable]
        [TunableComment("0-100, Chance of fire spreading to a tile with an object on it.")]
        private static float kObjectSpreadChance = 70f;

        [Tunable]
        [TunableComment("1.N, Multiplier applied to fire spread chance if the lot has a stove with a gas leak.")]
        private static float kFireSpreakMultiplier = 1.200f;

        public override float SpreadFrequency => EmergencyFireObject.kSpreadFrequency;

        public override GameObject.EnvironmentMotive EnvironmentTuning => EmergencyFireObject.kEnvironmentTuning;

        /// <summary>
        /// Left empty, so this fire runs no going-out test of its own.
        /// </summary>
        protected override void TestGoingOut()
        {
        }

        protected override bool TryFireChance(FireManager firemanager, Sims3.SimIFace.LotLocation location)
        {
            if (!firemanager.AllowFiresToSpread)
            {
                return false;
            }
            return RandomUtil.RandomChance(Fire.SpreadChanceForTile(this.mLotId, location));
        }

        /// <summary>
        /// Example: on a lot with a leaking stove, a tile with a burnable object gets 70 * 1.2 = 84
        /// and an empty tile 60 * 1.2 = 72; with a null lot or no leak the multiplier stays 1.
        /// </summary>
        internal static float SpreadChance(bool tileHasBurnableObject, Lot lot)
        {
            float fireSpreadMultiplier = 1f;
            if (lot != null)
            {
                IStove[] objects = Queries.GetObjects<IStove>(lot);
                foreach (IStove stove in objects)
                {
                    // One leaking stove is enough; the multiplier is applied once, not once per
                    // stove.
                    if (stove.HasGasLeak)
                    {
                        fireSpreadMultiplier = EmergencyFireObject.kFireSpreakMultiplier;
                        break;
                    }
                }
            }
            if (tileHasBurnableObject)
            {
                return EmergencyFireObject.kObjectSpreadChance * fireSpreadMultiplier;
            }
            return EmergencyFireObject.kFloorSpreadChance * fireSpreadMultiplier;
        }
    }
}
