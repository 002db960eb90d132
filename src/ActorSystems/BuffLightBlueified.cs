/*
 * Defines a transformation buff that adds nothing beyond the base transformation classes; it only
 * creates and clones its own instance type.
 */
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
	public class BuffLightBlueified : BuffTransformation {
		public BuffLightBlueified(BuffData info)
			: base(info) {
		}

		public override BuffInstance CreateBuffInstance() {
			// The new instance starts with no outfit-ready callback and counts down from the
			// buff's timeout in sim minutes.
			return new BuffInstanceLightBlueified(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public class BuffInstanceLightBlueified : BuffTransformationInstance {
			public BuffInstanceLightBlueified() {
			}

			public BuffInstanceLightBlueified(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
			}

			public override BuffInstance Clone() {
				// The copy keeps the callback, buff, guid, effect value and remaining timeout
				// count of the original.
				return new BuffInstanceLightBlueified(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
		}
	}
}
