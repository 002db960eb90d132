/*
 * Spawner map tag for an adventure collectible that shows the target's localized name on hover and
 * updates only while the opportunity test still accepts that target.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.MapTags {
	public class AdventureCollectibleMapTag : SpawnerMapTag {
		protected AdventureCollectibleMapTag() {
		}
		public AdventureCollectibleMapTag(GameObject target, Sim owner) : base(target, owner) {
		}
		public override string HoverText {
			get {
				return this.Target.GetLocalizedName();
			}
		}
		public override bool Update(float simHoursPassed) {
			// If the target fails the test, the base spawner update is skipped entirely and false
			// is returned.
			if (!Opportunity.GeneralAdventureCollectibleMaptagTest(this.Target)) {
				return false;
			}
			return base.Update(simHoursPassed);
		}
	}
}
