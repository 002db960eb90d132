/*
 * Defines the neurotic anxiety buff, whose instance can be relabelled for the object that worries
 * the Sim. After an instance is created through CreateBuffInstance, a caller passes a
 * TraitFunctions.NeuroticTraitAnxietyType to SetAnxietyType. That method records the type and
 * swaps the name and description keys to the stove, sink or fireplace pair.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingAnxious : Buff
    {
        #region Constants
        /// <summary>
        /// Name and description key pairs, one per anxiety source handled in SetAnxietyType.
        /// </summary>
        public const string kStoveName = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousStove";

        public const string kStoveDescription = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousStoveDescription";

        public const string kSinkName = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousSink";

        public const string kSinkDescription = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousSinkDescription";

        public const string kFireplaceName = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousFireplace";

        public const string kFireplaceDescription = "Gameplay/Excel/buffs/BuffList:FeelingAnxiousFireplaceDescription";
        #endregion

        #region Buff Instances
        public class BuffInstanceFeelingAnxious : BuffInstance
        {
            /// <summary>
            /// Holds the last value passed to SetAnxietyType. Clone builds from base values only,
            /// so a cloned instance keeps neither this field nor the swapped text.
            /// </summary>
            public TraitFunctions.NeuroticTraitAnxietyType AnxietyType;
            
            public BuffInstanceFeelingAnxious()
            {
            }

            public BuffInstanceFeelingAnxious(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceFeelingAnxious(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// The type is stored before the switch, so any value is recorded. A value without a
            /// case leaves mBuffName and mDescription unchanged.
            /// </summary>
            public void SetAnxietyType(TraitFunctions.NeuroticTraitAnxietyType type)
            {
                AnxietyType = type;

                switch (type)
                {
                    case TraitFunctions.NeuroticTraitAnxietyType.Sink:
                        mBuffName = kSinkName;
                        mDescription = kSinkDescription;
                        break;

                    case TraitFunctions.NeuroticTraitAnxietyType.Stove:
                        mBuffName = kStoveName;
                        mDescription = kStoveDescription;
                        break;

                    case TraitFunctions.NeuroticTraitAnxietyType.Fireplace:
                        mBuffName = kFireplaceName;
                        mDescription = kFireplaceDescription;
                        break;
                }
            }
        }
        #endregion

        #region Construction
        public BuffFeelingAnxious(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        /// <summary>
        /// Returns the anxious instance type, so callers can cast the result and call
        /// SetAnxietyType on it.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFeelingAnxious(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
