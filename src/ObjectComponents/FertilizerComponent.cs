/*
 * An object component that stores a fertilizer's base value and duration in days, and rates
 * fertilizers into effectiveness bands. The rated value is the stored value times a quality
 * multiplier from Plant, bucketed against the tunable threshold array. Objects without this
 * component rate as Invalid or as zero. FertilizerValue and FertilizerDays are exported and
 * imported as one child property block under a fixed key.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.ObjectComponents
{
    public class FertilizerComponent : StaticObjectComponent
    {
        private const string sLocalizationKey = "Gameplay/ObjectComponents/FertilizerComponent";

        /// <summary>
        /// Entry i is the exclusive upper bound of band i. With the defaults, below 0 is Deadly, 0
        /// to under 5 is Neutral, and 20 or more is Outstanding. The array needs at least five
        /// entries.
        /// </summary>
        [Tunable]
        [TunableComment("The boundaries of Fertilizer Effectiveness. Units of measure = (Fertilizer Value as defined in spreadsheets) x (Ingredient Quality multiplier).  Format: (boundaryNeutralToNice, boundaryNiceToGreat, boundaryGreatToExcellent, boundaryExcellentToOutstanding).")]
        private static float[] kFertilizerEffectivenessThresholds = new float[] { 0, 5, 10, 15, 20 };
        /// <summary>
        /// The numeric values double as band indices because the rating loop casts its index to
        /// this enum, so their order must follow the thresholds.
        /// </summary>
        public enum FertilizerEffectiveness
        {
            Invalid = -1,
            Deadly = 0,
            Neutral = 1,
            Nice = 2,
            Great = 3,
            Excellent = 4,
            Outstanding = 5,
        }

        /// <summary>
        /// Export and import both locate the child block and its two values by these keys, so
        /// changing one side breaks reading saved content.
        /// </summary>
        const uint kFertilizerComponentKey = 0x06078A38;
        const uint kValueKey = 0x06078A39;
        const uint kDaysKey = 0x06078A3A;

        public float FertilizerValue;
        /// <summary>
        /// The day count is stored and persisted here, but the effectiveness rating does not use
        /// it.
        /// </summary>
        public int FertilizerDays;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public override Type BaseType { get { return typeof(FertilizerComponent); } }
        
        public FertilizerComponent()
        {
        }
               
        public FertilizerComponent(GameObject o, float fertilizerValue, int fertilizerDays)
            : base(o)
        {
            FertilizerValue = fertilizerValue;
            FertilizerDays = fertilizerDays;
        }

        public static string GetLocalizedFertilizerEffectiveness(FertilizerComponent.FertilizerEffectiveness effectiveness)
        {
            switch (effectiveness)
            {
                case FertilizerComponent.FertilizerEffectiveness.Deadly:
                    return LocalizeString("FertilizerEffectivenessDeadly");
                case FertilizerComponent.FertilizerEffectiveness.Neutral:
                    return LocalizeString("FertilizerEffectivenessNeutral");
                case FertilizerComponent.FertilizerEffectiveness.Nice:
                    return LocalizeString("FertilizerEffectivenessNice");
                case FertilizerComponent.FertilizerEffectiveness.Great:
                    return LocalizeString("FertilizerEffectivenessGreat");
                case FertilizerComponent.FertilizerEffectiveness.Excellent:
                    return LocalizeString("FertilizerEffectivenessExcellent");
                case FertilizerComponent.FertilizerEffectiveness.Outstanding:
                    return LocalizeString("FertilizerEffectivenessOutstanding");
                default:
                    // Invalid and any unnamed value fall through to a fixed unlocalized marker
                    // string.
                    return "**** Unlocalized Fertilizer Effectiveness ****";
            }
        }

        public static FertilizerComponent.FertilizerEffectiveness GetFertilizerEffectiveness(float fertilizerEffectiveness)
        {
            // For example, 12 fails the checks against 0, 5 and 10, then is below 15 at index 3,
            // so it rates Great.
            for (int i = 0; i < (int)FertilizerComponent.FertilizerEffectiveness.Outstanding; ++i)
            {
                if (fertilizerEffectiveness < kFertilizerEffectivenessThresholds[i])
                {
                    return (FertilizerComponent.FertilizerEffectiveness) i;
                }
            }
            // Values at or above the threshold at index 4 (20 by default) end up here. NaN also
            // does, since none of its comparisons succeed.
            return FertilizerComponent.FertilizerEffectiveness.Outstanding;
        }

        /// <summary>
        /// Get the Fertilizer Effectiveness Rating of the fertilizer object
        /// </summary>
        private static bool TryGetFertilizerEffectivenessValueCommon(GameObject fertilizerObject, out float fertilizerValue)
        {
            // The out value is zeroed first, so callers get 0 when the object lacks the component.
            fertilizerValue = 0;

            FertilizerComponent component = fertilizerObject.FertilizerComp;
            if (component == null)
            {
                return false;
            }

            float fertilizerQualityMultiplier;
            int fertilizerAdditionalDays;
            // Only the quality multiplier is used here. The additional days output is discarded.
            Plant.GetFertilizerQualityMultiplierAndAdditionalDays(fertilizerObject, out fertilizerQualityMultiplier, out fertilizerAdditionalDays);

            // For example, a stored value of 8 with a multiplier of 1.5 gives 12, which rates
            // Great.
            fertilizerValue = fertilizerQualityMultiplier * component.FertilizerValue;

            return true;
        }

        /// <summary>
        /// Get the Fertilizer Effectiveness Rating of the fertilizer object
        /// </summary>
        public static FertilizerComponent.FertilizerEffectiveness GetFertilizerEffectiveness(GameObject fertilizerObject)
        {
            float fertilizerValue;
            if (!TryGetFertilizerEffectivenessValueCommon(fertilizerObject, out fertilizerValue))
            {
                // Invalid separates a missing component from a real rating. A value of 0 would
                // instead rate Neutral.
                return FertilizerComponent.FertilizerEffectiveness.Invalid;
            }
            FertilizerComponent.FertilizerEffectiveness effectiveness = GetFertilizerEffectiveness(fertilizerValue);
            return effectiveness;
        }

        /// <summary>
        /// Get the Fertilizer Effectiveness Value of the fertilizer object
        /// </summary>
        public static float GetFertilizerEffectivenessValue(GameObject fertilizerObject)
        {
            float fertilizerValue;
            if (!TryGetFertilizerEffectivenessValueCommon(fertilizerObject, out fertilizerValue))
            {
                // The 0 returned for an object without the component cannot be told apart from a
                // real computed value of 0.
                return 0;
            }

            return fertilizerValue;
        }

        #region Content
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            IPropertyStreamWriter child = writer.CreateChild(kFertilizerComponentKey);

            child.WriteFloat(kValueKey, this.FertilizerValue);
            child.WriteInt32(kDaysKey, this.FertilizerDays);

            // Both values go into the child writer, which is committed only after they are
            // written.
            writer.CommitChild();
            return true;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader child = reader.GetChild(kFertilizerComponentKey);

            // When the child block is missing, both fields keep their current values and the
            // method still reports success.
            if (child != null)
            {
                child.ReadFloat(kValueKey, out this.FertilizerValue, 0);

                child.ReadInt32(kDaysKey, out this.FertilizerDays, 0);
            }

            return true;
        }
        #endregion
    }
}
