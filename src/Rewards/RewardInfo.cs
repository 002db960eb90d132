/*
 * Holds reward and modifier data. RewardInfo is a persistable record of a reward's type, amount,
 * guid, three data strings and an optional variable-money delegate. RewardInitData wraps one
 * RewardInfo as simulator object-creation parameters. ModifierInfo pairs a modifier type with an
 * amount and guid.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Rewards
{
    [Persistable]
    public class RewardInfo
    {
        public RewardType mType;
        public int mAmount;
        public ulong mGuid;
        public string mData;
        public string mData2;
        public string mData3;
        public VariableMoneyRewardDelgate mVariableDelegate;
    }

    public class RewardInitData : Simulator.ObjectInitParameters
    {
        public RewardInfo mRewardInfo;
        /// <summary>
        /// Reads through mRewardInfo, so it needs the public constructor to have set that field;
        /// the private constructor leaves it null.
        /// </summary>
        public string InitData
        {
            get
            {
                return mRewardInfo.mData2;
            }
        }

        private RewardInitData() { }
        public RewardInitData(RewardInfo rewardInfo)
        {
            mRewardInfo = rewardInfo;
        }
    }

    public class ModifierInfo
    {
        public ModifierType mType;
        public int mAmount;
        public ulong mGuid;
    }

}
