/*
 * Season and weather event types: a moon phase, a signed freeze or melt amount, a terrain type
 * change, a snow level, a weather value, and a season transition. Every type except WeatherEvent
 * fixes its own event id, and only that one takes the id from the caller. Values are set once in a
 * constructor and exposed through getters, except the moon phase, which is a public field.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.EventSystem
{
    public class MoonRiseEvent : Event
    {
        /// <summary>
        /// The raw phase number as given, public and writable.
        /// </summary>
        public UInt32 mMoonPhase;

        protected MoonRiseEvent()
        {
        }

        public MoonRiseEvent(UInt32 moonPhase)
            : base(EventTypeId.kMoonChangeEvent)
		{
            mMoonPhase = moonPhase;
        }
    }

    /// <summary>
    /// One signed amount: a positive value means melting and a negative value means freezing.
    /// </summary>
    public class WorldFreezingOrMeltingEvent : Event
    {
        /// <summary>
        /// Read-only after construction, so the derived properties stay consistent with it.
        /// </summary>
        readonly float mAmount;
  
        protected WorldFreezingOrMeltingEvent()
        {    
        }

		public WorldFreezingOrMeltingEvent(float amount)
            : base(EventTypeId.kWorldFreezingOrMelting)
        {
            mAmount = amount;
        }

        public float Amount
        {
            get
            {
                return mAmount;
        }
        }

        public float MeltAmount
        {
            get
            {
                // Gives the melt part only: 0.3 yields 0.3, while -0.2 yields 0.
                return mAmount > 0 ? mAmount : 0;
            }
        }

        public float FreezeAmount
        {
            get
            {
                // Gives the freeze part as a positive size: -0.2 yields 0.2, while 0.3 yields 0.
                return mAmount < 0 ? -mAmount : 0;
            }
        }

        public bool IsMelting
        {
            get
            {
                // At an amount of exactly 0, IsMelting and IsFreezing are both false, and both
                // amounts are 0.
                return mAmount > 0;
        }
        }

        public bool IsFreezing
        {
            get
            {
                return mAmount < 0;
            }
        }
    }

    public class WeatherTerrainTypeChangedEvent : Event
    {
        readonly WeatherTerrainType mWeatherTerrainType;

        private WeatherTerrainTypeChangedEvent()
        {
        }

        public WeatherTerrainTypeChangedEvent(WeatherTerrainType weatherTerrainType)
            : base(EventTypeId.kWeatherTerrainTypeChanged)
        {
            mWeatherTerrainType = weatherTerrainType;
        }

        public WeatherTerrainType WeatherTerrainType
        {
            get
            {
                return mWeatherTerrainType;
            }
        }
    }

    public class SnowLevelChangeEvent : Event
    {
        readonly SnowLevel mSnowLevel;

        private SnowLevelChangeEvent()
        {
        }

        public SnowLevelChangeEvent(SnowLevel snowLevel)
            : base(EventTypeId.kSnowLevelChanged)
        {
            mSnowLevel = snowLevel;
        }

        public SnowLevel SnowLevel
        {
            get
            {
                return mSnowLevel;
            }
        }
    }

    /// <summary>
    /// Unlike the other types here, the caller chooses the event id.
    /// </summary>
    public class WeatherEvent : Event
    {
        private Weather mWeather;

        protected WeatherEvent()
        {
        }

        public WeatherEvent(EventTypeId id, Weather weather)
            : base(id)
        {
            mWeather = weather;
        }

        public Weather Weather
        {
            get
            {
                return mWeather;
            }
        }
    }

    public class SeasonTransitionEvent : Event
    {
        private Season mCurrentSeason;
        private Season mPreviousSeason;

        protected SeasonTransitionEvent()
        {
        }

        /// <summary>
        /// The current season comes first and the previous one second, which is the reverse of
        /// their order in time.
        /// </summary>
        public SeasonTransitionEvent(Season currentSeason, Season previousSeason)
            : base(EventTypeId.kSeasonTransition)
        {
            mCurrentSeason = currentSeason;
            mPreviousSeason = previousSeason;
        }

        public Season CurrentSeason
        {
            get
            {
                return mCurrentSeason;
            }
        }

        public Season PreviousSeason
        {
            get
            {
                return mPreviousSeason;
            }
        }
    }

}
