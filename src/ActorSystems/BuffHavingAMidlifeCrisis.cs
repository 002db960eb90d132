/*
 * Takes the buff's displayed text and timer from the midlife crisis manager rather than from the
 * instance's own fields. Every value is looked up for the currently selected Sim
 * (PlumbBob.SelectedActor), not for the Sim the buff belongs to. When no Sim is selected, each
 * value falls back to null or zero.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHavingAMidlifeCrisis : Buff
    {
        public class BuffInstanceHavingAMidlifeCrisis : BuffInstance
        {
            public BuffInstanceHavingAMidlifeCrisis()
            {
            }

            public BuffInstanceHavingAMidlifeCrisis(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy needs only the base fields, because every displayed value is computed
                // on demand.
                return new BuffInstanceHavingAMidlifeCrisis(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override object DescriptionParameter3
            {
                get
                {
                    Sim selectedActor = PlumbBob.SelectedActor;
                    if (selectedActor != null)
                    {
                        // Supplies the number of fulfilled wishes as the third description
                        // parameter.
                        return MidlifeCrisisManager.GetWishesFulfilled(selectedActor.SimDescription);
                    }
                    return null;
                }
            }

            public override string InstanceDescription
            {
                get
                {
                    Sim selectedActor = PlumbBob.SelectedActor;
                    // With exactly one wish fulfilled, the description key gets a "Singular"
                    // suffix, so a key K becomes KSingular. Counts of 0, 2 or more use K
                    // unchanged.
                    if ((selectedActor != null) && (MidlifeCrisisManager.GetWishesFulfilled(selectedActor.SimDescription) == 1))
                    {
                        return (base.InstanceDescription + "Singular");
                    }
                    return base.InstanceDescription;
                }
            }

            public override float UITimeoutCount
            {
                get
                {
                    Sim selectedActor = PlumbBob.SelectedActor;
                    if (selectedActor != null)
                    {
                        // The UI countdown shows the manager's remaining minutes instead of the
                        // instance's own timeout count.
                        return MidlifeCrisisManager.GetMinutesLeft(selectedActor.SimDescription);
                    }
                    return 0f;
                }
            }
        }

        public BuffHavingAMidlifeCrisis(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceHavingAMidlifeCrisis(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
