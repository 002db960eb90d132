/*
 * Stops the Sim's hygiene from decaying while the buff is active, and returns hygiene to normal
 * decay when the buff is removed.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPristine : Buff
    {
        // Constructor
		public BuffPristine(BuffData info) 
            : base(info)
        {
        }

        // Public Methods
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Hygiene decay is frozen on addition, and OnRemoval's RestoreDecay is the only undo.
            bm.Actor.Motives.FreezeDecay(CommodityKind.Hygiene, true);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.Motives.RestoreDecay(CommodityKind.Hygiene);
        }
    }
}
