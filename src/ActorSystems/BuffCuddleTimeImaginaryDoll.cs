/*
 * Tracks an imaginary doll on the buff instance so the buff description can show the doll's
 * localized name. The buff creates its own instance subclass, and callers set the doll through
 * SetDoll before the description is read. Clone carries the doll reference over to the copy. The
 * buff also blocks one other buff, identified by a fixed numeric guid.
 */
using System;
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
    public class BuffCuddleTimeImaginaryDoll : Buff
    {
        public class BuffInstanceCuddleTimeImaginaryDoll : BuffInstance
        {
            /// <summary>
            /// Stays null until SetDoll is called on this instance.
            /// </summary>
            private IImaginaryDoll mDoll;

            public BuffInstanceCuddleTimeImaginaryDoll()
            {
            }

            public BuffInstanceCuddleTimeImaginaryDoll(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override object DescriptionParameter3
            {
                get
                {
                    // mDoll is read with no null check, so SetDoll must have been called before
                    // the description is shown.
                    return this.mDoll.GetLocalizedName();
                }
            }

            public override BuffInstance Clone()
            {
                BuffInstanceCuddleTimeImaginaryDoll copyBuffInst = new BuffInstanceCuddleTimeImaginaryDoll(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
                // The copy points at the same doll object, so both instances show the same name.
                copyBuffInst.mDoll = this.mDoll;

                return copyBuffInst;
            }

            public void SetDoll(IImaginaryDoll doll)
            {
                this.mDoll = doll;
            }
        }

        public BuffCuddleTimeImaginaryDoll(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCuddleTimeImaginaryDoll(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Returns true only for the one buff whose guid matches this constant, so every other buff
        /// is allowed alongside this one.
        /// </summary>
        public override bool ShouldBlock(Buff b)
        {
            return (b.Guid == 344525470628757968ul);
        }
    }
}
