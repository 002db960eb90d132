/*
 * Contract for a spa to pick random interactions, optionally discounted by a coupon, and to map
 * interactions to and from an index and level.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Abstracts
{
    public interface IDaySpa
    {
        InteractionDefinition GetRandomInteraction();

        InteractionDefinition GetRandomDiscountedInteraction(Coupon coupon);

        void GetExportData(InteractionDefinition def, out int index, out int level);

        InteractionDefinition GetImportInteraction(int index, int level);
    }
}
