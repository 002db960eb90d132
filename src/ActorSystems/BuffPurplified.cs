/*
 * Defines a transformation buff that adds nothing beyond the base transformation classes; it only
 * creates and clones its own instance type.
 */
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
	public class BuffPurplified : BuffTransformation {
		public BuffPurplified(BuffData info)
			: base(info) {
		}

		public override BuffInstance CreateBuffInstance() {
			// The new instance starts with no outfit-ready callback and counts down from the
			// buff's timeout in sim minutes.
			return new BuffInstancePurplified(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public class BuffInstancePurplified : BuffTransformationInstance {
			public BuffInstancePurplified() {
			}

			public BuffInstancePurplified(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
			}

			public override BuffInstance Clone() {
				// The copy keeps the callback, buff, guid, effect value and remaining timeout
				// count of the original.
				return new BuffInstancePurplified(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
		}
	}
}
