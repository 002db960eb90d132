/*
 * Defines a buff whose instances keep an imaginary friend's SimDescription as the buff's target
 * sim. The friend is assigned with SetImaginaryFriend after CreateBuffInstance builds the
 * instance.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Rewards;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffImaginaryFriendTurnedLive : Buff
	{
		public class BuffInstanceImaginaryFriendTurnedLive : BuffInstance
		{
			/// <summary>
			/// Null until SetImaginaryFriend is called; TargetSim returns it unchanged.
			/// </summary>
			private SimDescription mImaginaryFriendDesc;
			public BuffInstanceImaginaryFriendTurnedLive()
			{
			}
			public BuffInstanceImaginaryFriendTurnedLive(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override SimDescription TargetSim
			{
				get
				{
					return mImaginaryFriendDesc;
				}
			}
			public override BuffInstance Clone()
			{
				// Without this initializer the copy would lose its target, because the constructor
				// receives only buff data.
				return new BuffInstanceImaginaryFriendTurnedLive(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
				{
					mImaginaryFriendDesc = mImaginaryFriendDesc
				};
			}
			public void SetImaginaryFriend(Sim imaginaryFriend)
			{
				mImaginaryFriendDesc = imaginaryFriend.SimDescription;
			}
		}
		public BuffImaginaryFriendTurnedLive(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceImaginaryFriendTurnedLive(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
	}
}
