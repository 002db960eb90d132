/*
 * Nested data holders for telemetry: per-age pet timers, a level and points pair, a snapshot of
 * vacation details, a party's type and guest count, and enums for the current game mode and camera
 * zoom. Apart from PartyTelemetryInfo's constructor, which copies values from a party, these types
 * only hold values.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

using Sims3.UI;

using Sims3.Gameplay.Actors;

using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.DreamsAndPromises;

using Sims3.Gameplay.Academics;
using Vector3 = Sims3.SimIFace.Vector3;
using Vector2 = Sims3.SimIFace.Vector2;
using HashCode = System.Int32;
using CASAgeGenderFlags = Sims3.SimIFace.CAS.CASAgeGenderFlags;
namespace Sims3.Gameplay.Telemetry
{
    public partial class TelemetryStats
    {
        #region Nested Classes

        /// <summary>
        /// Used to track pet game time for all pets.
        /// </summary>
        partial class PetTimer
        {
            /// <summary>
            /// One timer per pet life stage, each created along with the holder, so none of them
            /// starts null.
            /// </summary>
            public Timer mTimeControllingChild = new Timer();
            public Timer mTimeControllingAdult = new Timer();
            public Timer mTimeControllingElder = new Timer();
        }

        class LevelPointPair
        {
            public int mLevel;
            public float mPoints;

            /// <summary>
            /// Leaves level and points at 0.
            /// </summary>
            public LevelPointPair()
            { }

            public LevelPointPair(int level, float points)
            {
                mLevel = level;
                mPoints = points;
            }
        }

        public class VacationTelemetryInfo
        {
            public bool LeavingHomeWorld;
            public WorldName WorldId;
            public int NumberOfSimsInHoushold;
            public int NumberOfSimsAbleToTravel;
            public int NumberOfSimsThatDidTravel;
            public PairedListDictionary<ulong, int> VisaLevels;
            public DateAndTime TravelDateAndTime;
        }

        class PartyTelemetryInfo
        {
            public Party.PartyType Type;
            public int Guests;

            /// <summary>
            /// Copies the party's type and guest count once, at construction, so later changes to
            /// the party are not reflected. A null guest list counts as 0 guests.
            /// </summary>
            public PartyTelemetryInfo(Party party)
            {
                Type = party.TypeOfParty;
                Guests = (party.Guests == null) ? 0 : party.Guests.Count;
            }
        }
        /// <summary>
        /// Enum of the game's modes.
        /// </summary>
        enum GameModes : int
        {
            /// <summary>
            /// Unknown comes first, so it has the value 0, which is the default for an unset field.
            /// </summary>
            Unknown,
            Live,
            Build,
            Buy,
            CAS,
            EditTown
        }
        /// <summary>
        /// Class for describing the zoom level of game
        /// </summary>
        enum CameraZoomLevel : int
        {
            /// <summary>
            /// Explicit values keep Unknown at 0 and number the levels 1 to 3 from nearest to
            /// farthest.
            /// </summary>
            Unknown = 0,
            Near = 1,
            Middle = 2,
            Far = 3,
        }

        #endregion
    }
}
