/*
 * Records which kind of fun object a punished Sim is banned from, together with a description
 * specific to this instance. The caller sets both through SetBuffDescriptionAndBannedObjectType
 * after the instance is created, and other code reads the ban back through BannedFunObjectType.
 * Clone copies both values so a copied instance keeps the same ban.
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
using static Sims3.Gameplay.ChildAndTeenUpdates.Punishment;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPrivilegeRevoked : Buff
    {
        public class BuffInstancePrivilegeRevoked : BuffInstance
        {
            private BannedFunObjectType mBannedObjectType;

            public BuffInstancePrivilegeRevoked()
            {
            }

            public BuffInstancePrivilegeRevoked(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The constructor takes only the buff, guid, effect value and timeout. Without the
                // two lines below, a clone would lose the custom description and the banned type.
                BuffInstancePrivilegeRevoked copyBuffInst = new BuffInstancePrivilegeRevoked(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                copyBuffInst.mDescription = this.mDescription;
                copyBuffInst.mBannedObjectType = this.mBannedObjectType;

                return copyBuffInst;
            }

            public BannedFunObjectType BannedFunObjectType
            {
                get
                {
                    return mBannedObjectType;
                }
            }

            public void SetBuffDescriptionAndBannedObjectType(string description, BannedFunObjectType bannedObjectType)
            {
                // Replaces the instance's description with the given text and stores the ban type
                // alongside it.
                this.mDescription = description;
                this.mBannedObjectType = bannedObjectType;
            }
        }

        public BuffPrivilegeRevoked(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstancePrivilegeRevoked(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
