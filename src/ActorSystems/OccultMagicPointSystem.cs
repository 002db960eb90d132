using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Manages the computation of Magic Points used, out of a finite pool lifetime value. Once used up, points are restored over time.
    /// 
    /// Sample use of OccultMagicPointSystem:
    /// 
    /// class myBuff : Buff:
    /// {
    ///     public const int kMyBuffPowerShortageValue =  100;
    ///     public const int kMyBuffMaxMagicPointValue = 300;
    ///     public const float kRestorePointsMinutes = 2880f;
    ///    OccultMagicPointSystem mMyBuffPointSystem;
    ///    
    ///    myBuff(  )
    ///    {
    ///        mMyBuffPointSystem = new OccultMagicPointSystem(kMyBuffMaxMagicPointValue, kMyBuffPowerShortageValue,
    ///             kRestorePointsMinutes, BuffNames.PowerShortage, BuffNames.PowerFailure, Actor);
    ///    }
    /// 
    /// or
    /// 
    /// class myBuff : Buff:
    /// {
    ///     public const int kMyBuffPowerShortageValue =  100;
    ///     public const int kMyBuffMaxMagicPointValue = 300;
    ///     public const float kRestorePointsMinutes = 2880f;
    /// 
    ///     OccultMagicPointSystem mMyBuffPointSystem = new OccultMagicPointSystem(kMyBuffMaxMagicPointValue,
    ///          kMyBuffPowerShortageValue, kRestorePointsMinutes, BuffNames.PowerShortage, BuffNames.PowerFailure, Actor);
    /// 

    /// </summary>

    [Persistable]
    public class OccultMagicPointSystem
    {
        private int mCurrentMagicPointValue;
        private int mMaxMagicPoints;
        private int mPowerShortageValue;
        private float mTimeoutToRestorePoints;

        private BuffNames mPowerShortageBuff;
        private BuffNames mPowerFailureBuff;

        private Sim mMagicSim;
        private AlarmHandle mMagicPointsUsedAlarm;

        /// <summary>
        /// Parameterless form leaves max at zero and no Sim, so UsePoints returns early and
        /// HasPoints stays false until fields are set.
        /// </summary>
        public OccultMagicPointSystem(  )
        {
            mCurrentMagicPointValue = mMaxMagicPoints = 0;
            mPowerShortageValue = 0;
            mTimeoutToRestorePoints = 0f;
            mPowerShortageBuff = BuffNames.PowerShortage;
            mPowerFailureBuff = BuffNames.PowerFailure;
            mMagicSim = null;
            mMagicPointsUsedAlarm = AlarmHandle.kInvalidHandle;
        }

        public OccultMagicPointSystem( int maxMagicPoints, int powerShortageValue, float timeoutToRestorePoints,
            BuffNames powerShortageBuff, BuffNames powerFailureBuff, Sim magicSim )
        {
            mCurrentMagicPointValue = mMaxMagicPoints = maxMagicPoints;
            mPowerShortageValue = powerShortageValue;
            mTimeoutToRestorePoints = timeoutToRestorePoints;
            mPowerShortageBuff = powerShortageBuff;
            mPowerFailureBuff = powerFailureBuff;
            mMagicSim = magicSim;
            mMagicPointsUsedAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// True only for a strictly positive pool; zero or negative counts as empty.
        /// </summary>
        public bool HasPoints(  )
        {
            return mCurrentMagicPointValue > 0;
        }

        public void UsePoints( int magicPoints )
        {
            // Zero is ignored so that a free action neither resets the restore alarm nor re-checks
            // the buffs.
            if ( magicPoints == 0 )
            {
                return;
            }

            if( mMagicSim == null )
            {
                return;
            }

            BuffManager theBuffManager = mMagicSim.BuffManager;
            // No lower bound is kept, so the pool can go negative; a later call with a negative
            // amount adds points back without touching the buffs.
            mCurrentMagicPointValue -= magicPoints;

            // if the Sim uses magic the magic recovery timer always gets reset
            mMagicSim.AddOrResetAlarm( ref mMagicPointsUsedAlarm, mTimeoutToRestorePoints, TimeUnit.Minutes, RestorePoints,
                "Magic Points Used Alarm", AlarmType.AlwaysPersisted );

            // Zero or below swaps shortage for failure, so the two buffs are never both present
            // after this branch.
            if ( mCurrentMagicPointValue <= 0 )
            {
                if ( theBuffManager.HasElement( mPowerShortageBuff ) )
                {
                    theBuffManager.RemoveElement( mPowerShortageBuff );
                }

                if ( !theBuffManager.HasElement( mPowerFailureBuff ) )
                {
                    theBuffManager.AddElement( mPowerFailureBuff, Origin.None );
                }
            }
            else if ( mCurrentMagicPointValue <= mPowerShortageValue && !theBuffManager.HasElement( mPowerShortageBuff ) )
            {
                theBuffManager.AddElement( mPowerShortageBuff, Origin.None );
            }
        }

        public void RestorePoints(  )
        {
            // The pool refills even with no Sim attached, so a system built by the parameterless
            // constructor can still be restored.
            mCurrentMagicPointValue = mMaxMagicPoints;

            if ( mMagicSim == null )
            {
                return;
            }

            mMagicSim.BuffManager.RemoveElement( mPowerShortageBuff );
            mMagicSim.BuffManager.RemoveElement( mPowerFailureBuff );

            // Called as the alarm callback too, so the handle is cleared here to keep a stale
            // handle from being removed again later.
            DestroyUsedMagicPointsAlarm(  );
        }

        private void DestroyUsedMagicPointsAlarm(  )
        {
            if ( mMagicSim == null )
            {
                return;
            }

            if ( mMagicPointsUsedAlarm != AlarmHandle.kInvalidHandle )
            {
                mMagicSim.RemoveAlarm( mMagicPointsUsedAlarm );
                mMagicPointsUsedAlarm = AlarmHandle.kInvalidHandle;
            }
        }
    }
}
