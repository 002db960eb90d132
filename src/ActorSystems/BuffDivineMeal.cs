/*
 * Defines the divine-meal buff. When added, it replaces any ordinary Meal buff and can take a
 * one-time bonus from an active GoodNectar buff. Its instance type carries a HasStacked flag that
 * is written out and read back with the instance, so the flag survives save and load.
 * CreateBuffInstance makes that instance type, and OnAddition adjusts its effect value before the
 * base addition runs.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDivineMeal : Buff
    {
        public class BuffInstanceDivineMeal : BuffInstance
        {
            /// <summary>
            /// Property key for HasStacked. ExportContent and ImportContentSpecial must both use
            /// this same key.
            /// </summary>
            private const uint kHashHasStacked = 0x88EDA50;

            /// <summary>
            /// Set once the nectar bonus has been added to this instance's effect value.
            /// </summary>
            public bool HasStacked;

            public BuffInstanceDivineMeal()
            { }

            public BuffInstanceDivineMeal(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                // The clone copies the buff, guid, effect value and timeout. HasStacked starts at
                // false on the copy.
                return (new BuffInstanceDivineMeal(mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount));
            }

            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }

            public override bool ExportContent(
                ResKeyTable resKeyTable,
                ObjectIdTable objIdTable, IPropertyStreamWriter writer)
            {
                bool ret = base.ExportContent(resKeyTable, objIdTable, writer);
                
                // The write result is combined with the base result, so the export reports failure
                // if either step fails.
                ret &= writer.WriteBool(kHashHasStacked, HasStacked);

                return ret;
            }

            public override void ImportContentSpecial(
                ResKeyTable resKeyTable,
                ObjectIdTable objIdTable, IPropertyStreamReader reader)
            {
                base.ImportContentSpecial(resKeyTable, objIdTable, reader);

                // Reads HasStacked back, using false when the key is absent.
                reader.ReadBool(kHashHasStacked, out HasStacked, false);
            }
        }

        public BuffDivineMeal(Buff.BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
                // Removes an existing Meal buff so the two do not coexist. BuffMeal.ShouldAdd
                // refuses Meal while this buff is present.
                if (bm.HasElement(BuffNames.Meal))
                {
                    bm.RemoveElement(BuffNames.Meal);
                }

                BuffDivineMeal.BuffInstanceDivineMeal biMeal =
                    bi as BuffDivineMeal.BuffInstanceDivineMeal;

                BuffGoodNectar.BuffInstanceGoodNectar goodNectar =
                    bm.GetElement(BuffNames.GoodNectar) as BuffGoodNectar.BuffInstanceGoodNectar;
                if (goodNectar != null)
                {
                    // Example: an effect value of 30 on a fresh instance becomes 30 plus
                    // kFoodNectarBonus. The flag set here stops a second addition of the bonus.
                    if ((biMeal != null) && (!biMeal.HasStacked))
                    {
                        // Set this to true so that we don't do this again
                        biMeal.HasStacked = true;
                        biMeal.mEffectValue += BuffGoodNectar.kFoodNectarBonus;                        
                    }

                    // Gated by the nectar's own flag, so each nectar buff adds this bonus only
                    // once, and only to instances without their own flag.
                    if ((biMeal == null) && (!goodNectar.HasStacked))
                    {
                        // Set this to true so that we don't do this again
                        goodNectar.HasStacked = true;

                        bi.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
                    }
                }

            // The base addition runs last, after the effect value has been adjusted.
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override BuffInstance CreateBuffInstance()
        {
            // Builds the subclass instance, so the cast to BuffInstanceDivineMeal in OnAddition
            // succeeds for instances this buff creates.
            return new BuffDivineMeal.BuffInstanceDivineMeal(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
