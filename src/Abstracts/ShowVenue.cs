/*
 * Sells tickets to scheduled shows at a rabbit-hole venue and runs the career events that can be
 * staged there. Concrete venues supply the schedule, price and start/end hooks through the
 * abstract members. Everything else is shared here: pricing in CalculateShowPrice, pie-menu naming
 * with daily random titles, and the attend interactions. AttendShow charges the actor, waits out a
 * timed stage, and then lets PostAttendShow raise events and grant a buff. The group variant
 * charges for the whole household and queues a follower interaction on each companion.
 * PerformConcert and the two convention interactions wrap their timed loop between the venue's
 * start and end hooks and pay the actor on completion.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;
using StringTable = Sims3.Gameplay.Utilities.Localization;
using AutonomyRestrictionLevel = Sims3.Gameplay.Autonomy.AutonomyLevel;



namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base class for venues that sell show tickets. A subclass decides when shows run and what
    /// they are. This class turns that state into prices, menu entries, tests and post-show
    /// rewards.
    /// </summary>
    public abstract class ShowVenue : RabbitHole, IRabbitHoleSellsGoodsOrServices
    {
        #region Abstract Members
        /// <summary>
        /// Base ticket price before any discount. CalculateShowPrice reads it once per call and may
        /// lower it to zero, so callers should always go through that method rather than this
        /// property.
        /// </summary>
        protected abstract int ShowPrice { get; }
        /// <summary>
        /// The show currently on, or kNoShow. It picks the branch in every naming switch, in
        /// PostAttendShow's buff switch and in AddInteractions, where kMovie expands into a submenu
        /// of titles. Any attend test fails on kNoShow.
        /// </summary>
        protected abstract ShowTypes ShowType { get; }
        /// <summary>
        /// Must be true for any attend test to pass. When it is false, ShowInProgress decides the
        /// greyed-out text: "DoorsClosed" while a show runs, otherwise the venue's NoShowTooltip.
        /// </summary>
        protected abstract bool DoorsOpen { get; }
        /// <summary>
        /// Consulted only to choose tooltip text when DoorsOpen is false. It does not by itself
        /// block or allow attendance.
        /// </summary>
        protected abstract bool ShowInProgress { get; }
        /// <summary>
        /// Duration passed to the single TimedStage built in AttendShow.ConfigureInteraction, so it
        /// sets how long attendees stay inside.
        /// </summary>
        protected abstract float ShowLength { get; }
        /// <summary>
        /// Duration of the TimedStage built in PerformConcert.ConfigureInteraction for a player
        /// Sim's concert.
        /// </summary>
        protected abstract float PlayerConcertLength { get; }
        /// <summary>
        /// Amount paid by PerformConcert after a completed concert, but only when the performer's
        /// Music level reaches Music.LevelToGetPaidForConcerts.
        /// </summary>
        protected abstract int ConcertPayAmount { get; }
        /// <summary>
        /// Used as the interaction name whenever ShowType has no dedicated case in
        /// GetInteractionNameBase or GetInteractionNameShared, for example kStadiumGame or
        /// kHoloAdventure.
        /// </summary>
        protected abstract string ShowTimeText();
        /// <summary>
        /// PerformConcert calls this before StartStages. It calls EndPlayerConcert after DoLoop
        /// whether or not the concert completed, so the two always run as a pair once the
        /// interaction gets inside.
        /// </summary>
        protected abstract void StartPlayerConcert();
        protected abstract void EndPlayerConcert();
        /// <summary>
        /// Called with kPsychicConvention or kGameConvention by the convention interactions.
        /// EndPlayerConvention follows after the loop regardless of completion, in the same way the
        /// concert hooks are paired.
        /// </summary>
        protected abstract void StartPlayerConvention(ShowTypes showType);
        protected abstract void EndPlayerConvention();
        #endregion

        /// <summary>
        /// Passes the rabbit hole type straight to RabbitHole and adds no state of its own.
        /// </summary>
        public ShowVenue(RabbitHoleType type)
            : base(type)
        {
        }

        #region ITunable
        /// <summary>
        /// Range:  Sim hour.  Description: Hour of the day at which the Perform Concert interaction is avaiable to Music career sims
        /// </summary>
        [Tunable, TunableComment("Range:  Sim hour.  Description: Hour of the day at which the Perform Concert interaction is avaiable to Music career sims")]
        private static float kPerformConcertAvailableStartingAtHour = 11f;
        /// <summary>
        /// Range:  Sim hour.  Description: Hour of the day at which the Perform Concert interaction is no longer available to Music career sims
        /// </summary>
        [Tunable, TunableComment("Range:  Sim hour.  Description: Hour of the day at which the Perform Concert interaction is no longer available to Music career sims")]
        private static float kPerformConcertAvailableEndingAtHour = 23f;
        /// <summary>
        /// Range:  Sim minutes.  Description:  Duration in minutes of a concert performed by a user Music career sim
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Duration in minutes of a concert performed by a user Music career sim")]
        private static float kPerformedConcertDurationMinutes = 120f;

        /// <summary>
        /// Hour of day to start an evening show (Monday through Sunday)
        /// </summary>
        [Tunable, TunableComment("Hour of day to start an evening show (Monday through Sunday)")]
        private static float kEveningShowStartHour = 18f;
        /// <summary>
        /// Duration in hours for the evening show to last
        /// </summary>
        [Tunable, TunableComment("Duration in hours for the evening show to last")]
        private static float kEveningShowDurationHours = 6f;
        /// <summary>
        /// Simoleon cost for an evening show
        /// </summary>
        [Tunable, TunableComment("Simoleon cost for an evening show")]
        private static int kEveningShowPrice = 40;

        /// <summary>
        /// Hour of day to start a matinee show (Saturday and Sunday)
        /// </summary>
        [Tunable, TunableComment("Hour of day to start a matinee show (Saturday and Sunday)")]
        private static float kMatineeStartHour = 12f;
        /// <summary>
        /// Duration in hours for the matinee show to last
        /// </summary>
        [Tunable, TunableComment("Duration in hours for the matinee show to last")]
        private static float kMatineeDurationHours = 5f;
        /// <summary>
        /// Simoleon cost for a matinee show
        /// </summary>
        [Tunable, TunableComment("Simoleon cost for a matinee show")]
        private static int kMatineePrice = 30;

        /// <summary>
        /// How long in minutes should a sim need to watch a show to get the full benefit and buff?
        /// </summary>
        [Tunable, TunableComment("How long in minutes should a sim need to watch a show to get the full benefit and buff?")]
        private static float kAttendInteractionDurationMinutes = 120f;

        /// <summary>
        /// Read-only static accessors for the private tunables below, so code outside this class
        /// can read the show schedule, prices and durations without assigning to them.
        /// </summary>
        public static float PerformedConcertDurationMinutes
        {
            get { return kPerformedConcertDurationMinutes; }
        }

        public static float EveningShowStartHour
        {
            get { return kEveningShowStartHour; }
        }

        public static float EveningShowDurationHours
        {
            get { return kEveningShowDurationHours; }
        }

        public static int EveningShowPrice
        {
            get { return kEveningShowPrice; }
        }

        public static float MatineeStartHour
        {
            get { return kMatineeStartHour; }
        }

        public static float MatineeDurationHours
        {
            get { return kMatineeDurationHours; }
        }

        public static int MatineePrice
        {
            get { return kMatineePrice; }
        }

        public static float AttendInteractionDurationMinutes
        {
            get { return kAttendInteractionDurationMinutes; }
        }
        #endregion

        #region Movie Names
        /// <summary>
        /// Indices into the matching name arrays, shared by every venue. A value of -1 means
        /// SetUpRandomNames has not rolled yet. Once rolled, all venues show the same title for a
        /// genre until the calendar day changes.
        /// </summary>
        private static int sRandomActionMovie = -1;
        private static int sRandomThrillerMovie = -1;
        private static int sRandomSciencefictionMovie = -1;
        private static int sRandomBromanceMovie = -1;
        private static int sRandomChickflickMovie = -1;
        private static int sRandomComedyMovie = -1;
        private static int sRandomForeignMovie = -1;
        private static int sRandomIndieMovie = -1;
        private static int sRandomPlay = -1;
        private static int sRandomSymphony = -1;
        /// <summary>
        /// Value of SimClock.ElapsedCalendarDays() at the last roll. SetUpRandomNames compares
        /// against it so the titles change once per in-game day rather than on every menu open.
        /// </summary>
        private static int sCalenderDayOfRandomNameSetup = -1;

        /// <summary>
        /// Each entry is a key localized through AttendShow's key prefix. The matching sRandom
        /// index picks one entry per day. The arrays must stay non-empty, because the index is used
        /// without a bounds check.
        /// </summary>
        [Tunable, TunableComment("Strings.  HAL id for names of Action movies")]
        private static string[] kActionMovieNames = new string[]
        {
            "ActionMovie1",
            "ActionMovie2",
            "ActionMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Thriller movies")]
        private static string[] kThrillerMovieNames = new string[]
        {
            "ThrillerMovie1",
            "ThrillerMovie2",
            "ThrillerMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Sciencefiction movies")]
        private static string[] kSciencefictionMovieNames = new string[]
        {
            "SciencefictionMovie1",
            "SciencefictionMovie2",
            "SciencefictionMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Bromance movies")]
        private static string[] kBromanceMovieNames = new string[]
        {
            "BromanceMovie1",
            "BromanceMovie2",
            "BromanceMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Chickflick movies")]
        private static string[] kChickflickMovieNames = new string[]
        {
            "ChickflickMovie1",
            "ChickflickMovie2",
            "ChickflickMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Comedy movies")]
        private static string[] kComedyMovieNames = new string[]
        {
            "ComedyMovie1",
            "ComedyMovie2",
            "ComedyMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Foreign movies")]
        private static string[] kForeignMovieNames = new string[]
        {
            "ForeignMovie1",
            "ForeignMovie2",
            "ForeignMovie3",
        };

        [Tunable, TunableComment("Strings.  HAL id for names of Indie movies")]
        private static string[] kIndieMovieNames = new string[]
        {
            "IndieMovie1",
            "IndieMovie2",
            "IndieMovie3",
        };

        /// <summary>
        /// Base percent chance, out of 100, that ApplyMovieBuff grants the terrible-movie buff
        /// instead of the great one.
        /// </summary>
        [Tunable, TunableComment("Float(0-100) Chance of seeing a terrible movie")]
        private static float kChanceOfSeeingATerribleMovie = 10f;

        /// <summary>
        /// Added once to the base chance when the actor has any trait in kTraitsForTerribleMovie.
        /// With the defaults an AntiTV Sim rolls against 10 + 10 = 20 percent.
        /// </summary>
        [Tunable, TunableComment("Float(0-100) Percentage increase of seeing a terrible movie because of negative trait")]
        private static float kNegativeTraitTerribleMovieIncrease = 10f;

        /// <summary>
        /// Checked in order by ApplyMovieBuff, which stops at the first match. Listing several
        /// traits never adds the increase more than once.
        /// </summary>
        [Tunable, TunableComment("TraitNames[]  Triats that increase chance of seeing a terrible movie")]
        private static TraitNames[] kTraitsForTerribleMovie = new TraitNames[]
        {
            TraitNames.AntiTV,
        };

        /// <summary>
        /// Play title keys. GetInteractionNameBase and GetInteractionNameShared insert the
        /// localized title chosen by sRandomPlay into the play menu text.
        /// </summary>
        [Tunable, TunableComment("Strings.  HAL id for names of plays")]
        private static string[] kPlayNames = new string[]
        {
            "Play1",
            "Play2",
            "Play3",
        };

        /// <summary>
        /// Symphony title keys, picked through sRandomSymphony and inserted into the symphony menu
        /// text just as play titles are.
        /// </summary>
        [Tunable, TunableComment("Strings.  HAL id for names of symphonies")]
        private static string[] kSymphonyNames = new string[]
        {
            "Symphony1",
            "Symphony2",
            "Symphony3",
        };
        #endregion

        #region Misc Tunables
        /// <summary>
        /// A related Sim appears in the group picker only when the relationship's CurrentLTRLiking
        /// is at least this value, 40 by default, and their household can also afford the ticket.
        /// </summary>
        [Tunable, TunableComment("Float: The Min amount of LTR needed for a sim to be available in the sim picker for shows")]
        private static float kMinLTRForShowGrouping = 40f;
        #endregion
        #region ShowVenue Types

        /// <summary>
        /// Grants one movie buff after a movie. Genre None, used for every non-movie show, does
        /// nothing. Otherwise it rolls the terrible-versus-great chance. AttendShow calls it after
        /// the loop whether or not the show completed, so a Sim who leaves early can still get a
        /// genre buff.
        /// </summary>
        public static void ApplyMovieBuff(MovieGenres genre, Sim actor)
        {
            if (genre != MovieGenres.None)
            {
                // Starts from the tunable percent. An actor with no listed trait rolls against 10
                // with the defaults.
                float badMovieChance = kChanceOfSeeingATerribleMovie;
                // The break after the first matching trait keeps the increase from stacking across
                // several listed traits.
                foreach (TraitNames trait in kTraitsForTerribleMovie)
                {
                    if (actor.HasTrait(trait))
                    {
                        // This trait has a negaitve affect on watching movies, increase badMovieChance
                        badMovieChance += kNegativeTraitTerribleMovieIncrease;
                        break;
                    }
                }

                // A win on this roll gives SawATerribleGenreMovie, a loss gives
                // SawAGreatGenreMovie. At 20 percent, roughly one showing in five is terrible.
                if (RandomUtil.RandomChance(badMovieChance))
                {
                    actor.BuffManager.AddElement(BuffNames.SawATerribleGenreMovie, Origin.FromShowAtTheatre);
                }
                else
                {
                    actor.BuffManager.AddElement(BuffNames.SawAGreatGenreMovie, Origin.FromShowAtTheatre);
                }
            }
        }

        /// <summary>
        /// Key for the "no show right now" tooltip, localized through AttendShow's prefix. A
        /// subclass can override it with a venue-specific key.
        /// </summary>
        protected virtual string NoShowTooltip
        {
            get
            {
                return "NoShowUntilLater";
            }
        }

        /// <summary>
        /// Map tag text showing the next show hour. Before the matinee hour it names the matinee
        /// start. From then on it always names the evening start, even after the evening show has
        /// begun. At 10:00 it shows 12; at 15:00 or 23:00 it shows 18.
        /// </summary>
        public override string RabbitHoleMapTagDescriptionText
        {
            get
            {
                float hour;
                if (SimClock.Hours24 < kMatineeStartHour)
                {
                    hour = kMatineeStartHour;
                }
                else
                {
                    hour = kEveningShowStartHour;
                }
                return Localization.LocalizeString("Gameplay/MapTags/MapTag:ShowTime", new object[] { hour });
            }
        }

        /// <summary>
        /// Ticket price for one actor. It starts from ShowPrice and drops to zero in three cases.
        /// The first is the ComplimentaryEntertainment trait. The second is a Music career on the
        /// Symphonic branch at or above Music.FreeTheatreShowLevel. The third is any household
        /// member currently inside this venue performing a concert. Partial discounts are applied
        /// elsewhere, by CelebrityManager at payment time.
        /// </summary>
        public int CalculateShowPrice(Sim actor)
        {
            int currentPrice = ShowPrice;
            // Later checks only ever set the price to zero, so order does not matter. A Sim
            // matching several rules still pays nothing, not a negative amount.
            if (actor.HasTrait(TraitNames.ComplimentaryEntertainment))
            {
                currentPrice = 0; //free!
            }
            // Null and type are checked before the casts, so a Sim with no occupation or a
            // non-music occupation falls through untouched.
            if ((actor.Occupation != null) && (actor.Occupation is Music)
                && ((actor.Occupation as Music).CurLevelBranchName == "Symphonic")
                && ((actor.Occupation as Music).CurLevel.Level >= Music.FreeTheatreShowLevel))
            {
                currentPrice = 0; //free!
            }

            // Walks the actor's household. A member counts only if they are in ActorsUsingMe for
            // this venue and their current interaction uses PerformConcert.Singleton, so family
            // get in free to a family member's concert here.
            foreach (Sim otherSim in actor.Household.Sims)
            {
                if (ActorsUsingMe.Contains(otherSim) && (otherSim.CurrentInteraction != null)
                    && (otherSim.CurrentInteraction.InteractionDefinition == PerformConcert.Singleton))
                {
                    currentPrice = 0; // Free!
                    break; 
                }
            }

            return currentPrice;
        }
        
        //post attending shows, buffs and events
        public void PostAttendShow(Sim s)
        {
            // The typed AttendedShowEvent and the generic rabbit-hole treatment event are sent for
            // every show type, before the buff choice and even when no buff results.
            EventTracker.SendEvent(new AttendedShowEvent(ShowType, s));
            EventTracker.SendEvent(EventTypeId.kReceivedRabbitHoleTreatment, s,  this);
            // Undefined is the "no buff" marker. Show types without a case below keep it, as does
            // an equestrian race for a Sim without the trait.
            BuffNames buffToAdd = BuffNames.Undefined;
            switch (this.ShowType)
            {
                case ShowTypes.kMovie:
                    {
                        // Movie buffs come from the venue's own weighted list. A movie venue that
                        // does not implement IMovieSet leaves the buff Undefined. The out index is
                        // not used.
                        IMovieSet theater = this as IMovieSet;
                        if (theater != null)
                        {
                            int randomWeightIndex;
                            buffToAdd = RandomUtil.GetWeightedRandomObjectFromList(theater.GetWatchMovieBuffWeightList(), theater.GetWatchMovieBuffList(), out randomWeightIndex);
                        }
                    }
                    break;
                case ShowTypes.kPlay:
                    buffToAdd = BuffNames.SawGreatPlay;
                    break;
                case ShowTypes.kSymphony:
                    buffToAdd = BuffNames.SawGreatSymphony;
                    break;
                case ShowTypes.kConcert:
                case ShowTypes.kPlayerConcert:
                    buffToAdd = BuffNames.SawGreatConcert;
                    break;
                case ShowTypes.kEquestrianCenterRace:
                    // Only Sims with the Equestrian trait get a buff from a race; others just
                    // receive the events above.
                    if (s.HasTrait(TraitNames.Equestrian))
                    {
                        buffToAdd = BuffNames.HorsePlaytime;
                    }
                    break;
                case ShowTypes.kPlanetariumShow:
                    buffToAdd = BuffNames.Planeterrific;
                    break;
                case ShowTypes.kBotCompetition:
                    // Bot competitions grant no buff here. They raise this extra event instead.
                    EventTracker.SendEvent(EventTypeId.kSawServoCompetition, s);
                    break;
            }

            // When a buff was chosen, it is given to the attendee and to any children watching
            // with them through ChildUtils.
            if (buffToAdd != BuffNames.Undefined)
            {
                //Add buff to show attendee and their children who are watching too
                if (this is IStadium)
                {
                    // The interface checks run in a fixed order and the first match supplies the
                    // buff origin. A venue implementing several of them is treated as the earliest
                    // one. A venue implementing none gets no buff, even though one was picked.
                    ChildUtils.AddBuffToParentAndChild(s, buffToAdd, Origin.FromShowAtStadium);
                }
                else if (this is IStellarObservatory)
                {
                    ChildUtils.AddBuffToParentAndChild(s, buffToAdd, Origin.FromStellarObservatory);
                }
                else if (this is ITheatre)
                {
                    ChildUtils.AddBuffToParentAndChild(s, buffToAdd, Origin.FromShowAtTheatre);
                }
                else if (this is IMovieSet)
                {
                    ChildUtils.AddBuffToParentAndChild(s, buffToAdd, Origin.FromWatchingFilmAtMovieSet);
                }
                else if (this is IEquestrianCenter)
                {
                    ChildUtils.AddBuffToParentAndChild(s, buffToAdd, Origin.FromWatchingEquestrianCompetition);
                }
            }
        }

        /// <summary>
        /// Subclass veto for the Perform Concert interaction; the default allows it. It is
        /// consulted both in the test and again in BeforeEnteringRabbitHole, so a conflict that
        /// appears after queuing still stops the concert. An override may set the tooltip callback.
        /// </summary>
        protected virtual bool PerformConcertAllowed(ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        /// <summary>
        /// Same veto hook for HoldPsychicConvention, checked at test time and again just before
        /// entering.
        /// </summary>
        protected virtual bool PsychicConventionAllowed(ref GreyedOutTooltipCallback GreyedOutTooltipCallback) 
        {
            return true;
        }

        /// <summary>
        /// Same veto hook for HoldGameConvention, checked at test time and again just before
        /// entering.
        /// </summary>
        protected virtual bool GameConventionAllowed(ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        /// <summary>
        /// Rolls new random title indices at most once per calendar day. The -1 check on the action
        /// index covers the first call after load. AddInteractions calls this before building
        /// menus, so the indices read there and in the naming methods are already set.
        /// </summary>
        public static void SetUpRandomNames()
        {
            // Only sRandomActionMovie is tested for the unset state. All indices are assigned
            // together below, so that one stands for the rest.
            if ((sRandomActionMovie == -1) || (SimClock.ElapsedCalendarDays() != sCalenderDayOfRandomNameSetup))
            {
                sCalenderDayOfRandomNameSetup = SimClock.ElapsedCalendarDays();
                // Each array's length minus one is passed as the argument to RandomUtil.GetInt.
                // The result is stored and later used directly as an array index.
                sRandomActionMovie = RandomUtil.GetInt(kActionMovieNames.Length - 1);
                sRandomThrillerMovie = RandomUtil.GetInt(kThrillerMovieNames.Length - 1);
                sRandomSciencefictionMovie = RandomUtil.GetInt(kSciencefictionMovieNames.Length - 1);
                sRandomBromanceMovie = RandomUtil.GetInt(kBromanceMovieNames.Length - 1);
                sRandomChickflickMovie = RandomUtil.GetInt(kChickflickMovieNames.Length - 1);
                sRandomComedyMovie = RandomUtil.GetInt(kComedyMovieNames.Length - 1);
                sRandomForeignMovie = RandomUtil.GetInt(kForeignMovieNames.Length - 1);
                sRandomIndieMovie = RandomUtil.GetInt(kIndieMovieNames.Length - 1);
                sRandomPlay = RandomUtil.GetInt(kPlayNames.Length - 1);
                sRandomSymphony = RandomUtil.GetInt(kSymphonyNames.Length - 1);
            }
        }

        /// <summary>
        /// Hook for genre-specific music; it does nothing by default. AttendShow.InRabbitHole calls
        /// it only when the actor is selectable, so NPC attendance never triggers it.
        /// </summary>
        protected virtual void PlayMovieGenreMusic(MovieGenres genre)
        {
        }
        #endregion
        #region Attend Show
        /// <summary>
        /// Standard solo attend interaction. Its definition builds the menu entries and tests
        /// affordability and opening. The run pays, waits out a timed stage of ShowLength, then
        /// rewards. The group and follower variants derive from it and override SetMovieGenre and
        /// InRabbitholePreLoop.
        /// </summary>
        public class AttendShow : RabbitHoleInteraction<Sim, ShowVenue>
        {
            /// <summary>
            /// Prefix for every string this class localizes. For example, "InsufficientFunds"
            /// becomes "Gameplay/Objects/RabbitHoles/ShowVenue/AttendShow:InsufficientFunds".
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Objects/RabbitHoles/ShowVenue/AttendShow";

            /// <summary>
            /// Genre for this run, copied from the definition by SetMovieGenre at the start of
            /// InRabbitHole. None means a non-movie show and makes ApplyMovieBuff do nothing.
            /// </summary>
            protected MovieGenres mMovieGenre = MovieGenres.None;

            /// <summary>
            /// One instance per menu entry. The parameterless Singleton offers the top-level entry.
            /// Movie showings produce per-title instances carrying a parent path, a display name
            /// and a genre.
            /// </summary>
            public sealed class Definition : MetaInteractionDefinition<Sim, ShowVenue, AttendShow>
            {
                public string[] Path = null;
                public string Name = string.Empty;
                public MovieGenres MovieGenre = MovieGenres.None;
                
                /// <summary>
                /// Used by Singleton. Path stays null, Name stays empty and genre stays None, so
                /// naming falls back to GetInteractionNameBase.
                /// </summary>
                public Definition() { }
                
                /// <summary>
                /// Builds a movie-title entry. The parent string becomes a one-level submenu path
                /// and the child becomes the displayed name.
                /// </summary>
                public Definition(string parent, string child, MovieGenres genre)
                {
                    Name = child;
                    Path = new string[] { parent };
                    MovieGenre = genre;
                }
                /// <summary>
                /// A null Path yields an empty array, which places the entry at the top level.
                /// Movie titles return their one-element path and appear under the parent name.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (Path != null)
                    {
                        return Path;
                    }
                    return new string[] { };
                }

                /// <summary>
                /// Title entries carry a fixed Name. The plain Singleton computes its name from
                /// price, journalism and show type on each call.
                /// </summary>
                protected override string GetInteractionName(Sim a, ShowVenue target,
                    InteractionObjectPair interaction)
                {
                    if (Name != string.Empty)
                    {
                        return Name;
                    }
                    return GetInteractionNameBase(a, target);
                }

                /// <summary>
                /// For movies, it replaces the default single entry with eight title entries, one
                /// per genre, nested under the price-aware parent name. Every other show type adds
                /// the ordinary entry through the base implementation.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor,
                    ShowVenue target, List<InteractionObjectPair> results)
                {
                    // Must run before reading any sRandom index below or in
                    // GetInteractionNameBase. Otherwise a first menu open would index the arrays
                    // with -1.
                    SetUpRandomNames();
                    if (target.ShowType == ShowTypes.kMovie)
                    {
                        // Computed once and shared as the submenu header for all eight titles, so
                        // every title entry shows the same price or review wording.
                        string parent = GetInteractionNameBase(actor, target);
                        // Each title is localized for the actor's gender from the day's chosen
                        // key, and the entry remembers its genre so InRabbitHole can hand it to
                        // ApplyMovieBuff.
                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kActionMovieNames[ShowVenue.sRandomActionMovie]), MovieGenres.Action),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kThrillerMovieNames[ShowVenue.sRandomThrillerMovie]), MovieGenres.Thriller),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kSciencefictionMovieNames[ShowVenue.sRandomSciencefictionMovie]), MovieGenres.Sciencefiction),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kBromanceMovieNames[ShowVenue.sRandomBromanceMovie]), MovieGenres.Bromance),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kChickflickMovieNames[ShowVenue.sRandomChickflickMovie]), MovieGenres.Chickflick),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kComedyMovieNames[ShowVenue.sRandomComedyMovie]), MovieGenres.Comedy),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kForeignMovieNames[ShowVenue.sRandomForeignMovie]), MovieGenres.Foreign),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShow.Definition(parent, LocalizeString(actor.IsFemale, ShowVenue.kIndieMovieNames[ShowVenue.sRandomIndieMovie]), MovieGenres.Indie),
                            iop.Target));
                    }
                    else
                    {
                        // Non-movie shows get the single default entry, named through
                        // GetInteractionName and so through GetInteractionNameBase.
                        base.AddInteractions(iop, actor, target, results);
                    }
                }

                /// <summary>
                /// Public wrapper so code outside the definition can run the protected Test with
                /// the same rules.
                /// </summary>
                public bool TestExternal(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Allows attendance when a real show is on, the doors are open, the household can
                /// pay this actor's ticket, and the actor is not a journalist barred by a bad
                /// review. Autonomy for selectable Sims and membership in a group are filtered
                /// first, without a tooltip.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A selectable Sim acting autonomously is blocked unless the autonomy
                    // restriction level is at least High. Player-controlled Sims therefore only
                    // wander to shows on their own at that setting.
                    if (isAutonomous
                        && a.IsSelectable
                        && AutonomyRestrictions.GetLevel() < AutonomyRestrictionLevel.High)
                    {
                        return false;
                    }
                    // Must not be a child of a group
                    if (a.IsInGroupingSituation())
                    {
                        return false;
                    }
                    // check if the target has a performance going at the time (and thus a price)
                    int showPrice = target.CalculateShowPrice(a);
                    // The price is computed per actor, so a free-ticket Sim passes with zero
                    // funds. For example, an actor with 30 funds fails against a 40 evening ticket
                    // but passes for a 30 matinee.
                    if (((target.ShowType == ShowTypes.kNoShow) || !target.DoorsOpen || (a.FamilyFunds < showPrice))
                        // Used by the Journalism career to block the interaction after a bad review
                        || ((a.Occupation is Journalism) && (a.Occupation as Journalism).BadReviewWrittenOnRabbitHole(target)))
                    {
                        // The tooltip is worked out again when the callback runs, in this
                        // priority. A bad review comes first. Then, with a show on and doors open,
                        // the only remaining cause is funds. With doors shut it shows
                        // "DoorsClosed" during a show or the venue's no-show text before one. With
                        // no show at all it also shows the no-show text.
                        greyedOutTooltipCallback = delegate
                        {
                            bool blockedByBadReview = ((a.Occupation is Journalism) && (a.Occupation as Journalism).BadReviewWrittenOnRabbitHole(target));

                            return (blockedByBadReview)
                            ? LocalizeString("NotWelcomeFromBadReview")
                            : (target.ShowType != ShowTypes.kNoShow)
                            ? (target.DoorsOpen)
                            ? LocalizeString("InsufficientFunds")
                            : (!target.ShowInProgress) 
                            ? LocalizeString(target.NoShowTooltip)
                            : LocalizeString("DoorsClosed")
                            : LocalizeString(target.NoShowTooltip);
                        };
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// Top-level definition, with no path, no fixed name and genre None. The static
            /// TestExternal below also relies on it.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new AttendShow.Definition();

            /// <summary>
            /// Both overloads prepend the class prefix. The gendered form passes isFemale through
            /// so the localized text can agree with the actor.
            /// </summary>
            protected static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Builds the solo menu name. Types without a case fall to ShowTimeText. Movies, plays,
            /// symphonies and concerts check a reviewing journalist first, then a zero price, then
            /// the paid wording with the price inserted. Equestrian, bot and planetarium shows skip
            /// the review check.
            /// </summary>
            public static string GetInteractionNameBase(Sim a, ShowVenue target)
            {
                // This is the same per-actor price the test uses. A Symphonic musician at the free
                // level therefore sees "free" wording, and a paying Sim sees their own amount.
                int showPrice = target.CalculateShowPrice(a);
                bool freeShow = (showPrice == 0);

                switch (target.ShowType)
                {
                    // Any show type without a case below, including kNoShow, is named by the
                    // venue's ShowTimeText.
                    default:
                        return target.ShowTimeText();

                    case ShowTypes.kMovie:
                        // A journalist who can review this venue gets review wording instead of
                        // price wording, even when the ticket would also be free.
                        if (a.Occupation is Journalism && (a.Occupation as Journalism).CanReviewRabbitHole(target))
                        {
                            return LocalizeString(a.IsFemale, "ReviewMovie") + Localization.Ellipsis;
                        }
                        else if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreeMovie") + Localization.Ellipsis;
                        }
                        else
                        {
                            return LocalizeString("AttendMovie", showPrice) + Localization.Ellipsis;
                        }
                    case ShowTypes.kPlay:
                        if (a.Occupation is Journalism && (a.Occupation as Journalism).CanReviewRabbitHole(target))
                        {
                            // The play name embeds the localized title at sRandomPlay. That index
                            // must already be rolled, which AddInteractions guarantees by calling
                            // SetUpRandomNames first.
                            return LocalizeString("ReviewPlayRandom", LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]));
                        }
                        else if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreePlayRandom", LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]));
                        }
                        else
                        {
                            return LocalizeString(a.IsFemale, "AttendPlayRandom", LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }
                    case ShowTypes.kSymphony:
                        if (a.Occupation is Journalism && (a.Occupation as Journalism).CanReviewRabbitHole(target))
                        {
                            return LocalizeString(a.IsFemale, "ReviewSymphonyRandom", LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]));
                        }
                        else if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreeSymphonyRandom", LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]));
                        }
                        else
                        {
                            return LocalizeString(a.IsFemale, "AttendSymphonyRandom", LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }
                    case ShowTypes.kConcert:
                    case ShowTypes.kPlayerConcert:
                        if (a.Occupation is Journalism && (a.Occupation as Journalism).CanReviewRabbitHole(target))
                        {
                            return LocalizeString(a.IsFemale, "ReviewConcert");
                        }
                        else if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreeConcert");
                        }
                        else
                        {
                            return LocalizeString(a.IsFemale, "AttendConcert", showPrice);
                        }
                    case ShowTypes.kEquestrianCenterRace:
                        {
                            if (freeShow)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeEquestrianCompetition");
                            }
                            return LocalizeString(a.IsFemale, "AttendEquestrianCompetition", showPrice);
                        }
                    
                    case ShowTypes.kBotCompetition:
                    {
                        if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreeBotCompetition");
                        }
                        return LocalizeString(a.IsFemale, "AttendBotCompetition", showPrice);
                    }
                    case ShowTypes.kPlanetariumShow:
                        if (freeShow)
                        {
                            return LocalizeString(a.IsFemale, "AttendFreePlanetariumShow");
                        }
                        return LocalizeString(a.IsFemale, "AttendPlanetariumShow", showPrice);
                    
                }
            }

            /// <summary>
            /// Static entry point for other classes. It casts Singleton back to its Definition and
            /// returns false if that cast fails.
            /// </summary>
            public static bool TestExternal(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                AttendShow.Definition definition = Singleton as AttendShow.Definition;
                return ((definition != null) && definition.TestExternal(a, target, isAutonomous, ref greyedOutTooltipCallback));
            }

            /// <summary>
            /// The whole attendance is one timed stage of the venue's ShowLength, labelled with the
            /// interaction name. DoLoop in InRabbitHole runs until that stage finishes or the Sim
            /// is pulled out.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(),
                    Target.ShowLength, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Order matters here. The genre is set first so music and the movie buff see it.
            /// Payment happens in InRabbitholePreLoop before stages start, and a failure there
            /// returns before anything else runs. PostAttendShow and the review record follow only
            /// a completed loop, while ApplyMovieBuff runs in both cases.
            /// </summary>
            protected override bool InRabbitHole()
            {
                // Virtual so the group and follower variants can read the genre from their own
                // definition types.
                SetMovieGenre();
                if (Actor.IsSelectable)
                {
                    Target.PlayMovieGenreMusic(mMovieGenre);
                }

                // Reviewing is decided once here and passed to the pre-loop, where it waives
                // payment. After completion it adds this venue and show type to the journalist's
                // reviewed list.
                Journalism actorJournalism = Actor.Occupation as Journalism;
                bool isReviewing = false;
                if (actorJournalism != null)
                {
                    isReviewing = actorJournalism.CanReviewRabbitHole(Target);
                }

                // A false result means the actor could not pay. The interaction ends without
                // stages, commodity updates or rewards.
                if (!InRabbitholePreLoop(isReviewing))
                {
                    return false;
                }

                // Stages start before commodity updates begin, and EndCommodityUpdates receives
                // the loop result so partial attendance is reported as incomplete.
                StartStages();

                BeginCommodityUpdates();
                bool completed = DoLoop(ExitReason.Default);
                EndCommodityUpdates(completed);
                // Events and buffs from PostAttendShow are earned only by staying to the end of
                // the stage.
                if (completed)
                {
                    Target.PostAttendShow(Actor);
                    if (isReviewing)
                    {
                        // The entry records the show type with the venue, so the same venue can be
                        // reviewed again later for a different kind of show.
                        actorJournalism.RabbitHolesReviewed.Add(new Journalism.ReviewedRabbitHole(Target, Target.ShowType));
                    }
                }

                // Runs even when the loop was interrupted. For non-movie shows the genre is None
                // and nothing happens.
                ApplyMovieBuff(mMovieGenre, Actor);

                return completed;
            }

            /// <summary>
            /// Reads the genre from a plain AttendShow definition. Title entries carry a genre;
            /// Singleton and non-movie entries carry None.
            /// </summary>
            protected virtual void SetMovieGenre()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition != null)
                {
                    mMovieGenre = definition.MovieGenre;
                }
            }

            /// <summary>
            /// Charges the ticket unless the actor is reviewing. A zero price only shows a "free
            /// show" notice. A non-zero price is deducted through CelebrityManager, which may apply
            /// a celebrity discount. If that deduction fails, an insufficient-funds notice is shown
            /// and the attendance is refused.
            /// </summary>
            protected virtual bool InRabbitholePreLoop(bool isReviewing)
            {
                int actorShowPrice = Target.CalculateShowPrice(Actor);

                if (!isReviewing)
                {
                    if (actorShowPrice == 0)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FreeShow"), 
                            StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                    else if (!CelebrityManager.TryModifyFundsWithCelebrityDiscount(Actor, Target, actorShowPrice, true))
                    {
                        // This notice uses the debug-alert style and goes only to selectable Sims.
                        // NPCs fail silently.
                        Actor.ShowTNSIfSelectable(LocalizeString("InsufficientFunds"),
                            StyledNotification.NotificationStyle.kDebugAlert, ObjectGuid.InvalidObjectGuid);
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns the enum name of the current genre, for example "Comedy", or "None" for
            /// non-movie shows.
            /// </summary>
            public string GetGenreName()
            {
                return mMovieGenre.ToString();
            }
        }
        #endregion
        #region AttendShow With Group
        /// <summary>
        /// Attend variant for a group. The leader's definition has two flavours, keyed by
        /// BuildGroup. Run forms or joins the grouping situation. BeforeEnteringRabbitHole queues
        /// an AttendShowWith on each follower. InRabbitholePreLoop charges the leader for every
        /// same-household member.
        /// </summary>
        public class AttendShowWithGroup : AttendShow, IGroupAllowedRabbitholeInteraction
        {
            /// <summary>
            /// Mirrors AttendShow.Definition with an extra BuildGroup flag that splits "pick
            /// companions" entries from "bring my current group" entries.
            /// </summary>
            public sealed class AttendShowWithGroupDefinition : MetaInteractionDefinition<Sim, ShowVenue, AttendShowWithGroup>
            {
                public string[] Path = null;
                public string Name = string.Empty;
                public MovieGenres MovieGenre = MovieGenres.None;
                /// <summary>
                /// True for entries that create a new group via the Sim picker; false for entries
                /// used by a Sim already in a grouping situation.
                /// </summary>
                public bool BuildGroup = false;
                
                public AttendShowWithGroupDefinition() { }
                
                public AttendShowWithGroupDefinition(bool buildGroup)
                {
                    BuildGroup = buildGroup;
                }
                public AttendShowWithGroupDefinition(string parent, string child, MovieGenres genre, bool buildGroup)
                {
                    Name = child;
                    Path = new string[] { parent };
                    MovieGenre = genre;
                    BuildGroup = buildGroup;
                }

                public override string[] GetPath(bool isFemale)
                {
                    if (Path != null)
                    {
                        return Path;
                    }
                    return new string[] { };
                }
                /// <summary>
                /// Applies the same autonomy gate as AttendShow and then requires group state to
                /// match BuildGroup. New-group entries need at least one eligible companion and an
                /// affordable ticket for the actor. Existing-group entries need no barred
                /// journalist among the participants and enough household funds for the combined
                /// price.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous
                        && a.IsSelectable
                        && AutonomyRestrictions.GetLevel() < AutonomyRestrictionLevel.High)
                    {
                        return false;
                    }

                    GroupingSituation existingGroupingSituation = a.GetSituationOfType<GroupingSituation>();
                    // The two singletons are mutually exclusive. NewGroupSingleton (true) passes
                    // only with no group, and GroupSingleton (false) only inside one. Each menu
                    // therefore shows at most one of them.
                    if (BuildGroup != (existingGroupingSituation == null))
                    {
                        return false;
                    }

                    // The no-show and closed-doors checks come before any price work, so those
                    // tooltips win over funds problems.
                    if (target.ShowType == ShowTypes.kNoShow)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(target.NoShowTooltip));
                        return false;
                    }
                    if (!target.DoorsOpen)
                    {
                        greyedOutTooltipCallback = (target.ShowInProgress)
                            ? CreateTooltipCallback(LocalizeString("DoorsClosed"))
                            : CreateTooltipCallback(LocalizeString(target.NoShowTooltip));
                        return false;
                    }

                    // An empty companion list hides the new-group entry without a tooltip, because
                    // there would be nobody to pick.
                    if (BuildGroup)
                    {
                        // If there are no eligible sims then we block the interaction
                        List<Sim> validSims = AttendShowWithGroup.getFriendsForPossibleGroup(a, target);
                        if (validSims.Count < 1)
                        {
                            return false;
                        }

                        // Only the actor's own ticket is checked here. Companions' affordability
                        // was already filtered into the candidate list by
                        // getFriendsForPossibleGroup.
                        if ((a.FamilyFunds < target.CalculateShowPrice(a))
                            // Used by the Journalism career to block the interaction after a bad review
                            || ((a.Occupation is Journalism) && (a.Occupation as Journalism).BadReviewWrittenOnRabbitHole(target)))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Sums the actor's own ticket price once per participant in the actor's
                        // household. Three such participants at a 40 ticket need 120 in funds.
                        // Participants from other households add nothing.
                        int price = 0;
                        foreach (Sim s in existingGroupingSituation.Participants)
                        {
                            // Used by the Journalism career to block the interaction after a bad review
                            if (s.Occupation is Journalism && (s.Occupation as Journalism).BadReviewWrittenOnRabbitHole(target))
                            {
                                greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("NotWelcomeFromBadReviewGroup"));
                                return false;
                            }

                            if (a.Household == s.Household)
                            {
                                price += target.CalculateShowPrice(a);
                            }
                        }
                        if (a.FamilyFunds < price)
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("InsufficientFunds"));
                            return false;
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Fixed names come from title entries. Otherwise the shared group naming is used,
                /// which also serves the follower interaction.
                /// </summary>
                protected override string GetInteractionName(Sim a, ShowVenue target,
                    InteractionObjectPair interaction)
                {
                    if (Name != string.Empty)
                    {
                        return Name;
                    }
                    return GetInteractionNameShared(a, target, interaction);
                }

                /// <summary>
                /// Same title expansion as AttendShow for movies. Each child entry copies this
                /// definition's BuildGroup, so titles under the new-group entry still open the
                /// picker.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ShowVenue target, List<InteractionObjectPair> results)
                {
                    SetUpRandomNames();
                    if (target.ShowType == ShowTypes.kMovie)
                    {
                        // The parent header comes from GetInteractionNameShared with no
                        // interaction pair. The header therefore reflects date, pack or new-group
                        // wording and the combined price.
                        string parent = GetInteractionNameShared(actor, target, null);
                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kActionMovieNames[ShowVenue.sRandomActionMovie]), MovieGenres.Action, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kThrillerMovieNames[ShowVenue.sRandomThrillerMovie]), MovieGenres.Thriller, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kSciencefictionMovieNames[ShowVenue.sRandomSciencefictionMovie]), MovieGenres.Sciencefiction, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kBromanceMovieNames[ShowVenue.sRandomBromanceMovie]), MovieGenres.Bromance, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kChickflickMovieNames[ShowVenue.sRandomChickflickMovie]), MovieGenres.Chickflick, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kComedyMovieNames[ShowVenue.sRandomComedyMovie]), MovieGenres.Comedy, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kForeignMovieNames[ShowVenue.sRandomForeignMovie]), MovieGenres.Foreign, BuildGroup),
                            iop.Target));

                        results.Add(new InteractionObjectPair(
                            new AttendShowWithGroup.AttendShowWithGroupDefinition(parent, LocalizeString(actor.IsFemale, ShowVenue.kIndieMovieNames[ShowVenue.sRandomIndieMovie]), MovieGenres.Indie, BuildGroup),
                            iop.Target));
                    }
                    else
                    {
                        base.AddInteractions(iop, actor, target, results);
                    }
                }

                /// <summary>
                /// Drives the Sim picker for companions. With no group it lists friends who
                /// qualify; with a group already formed it supplies no picker data at all.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
                    out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers,
                    out int NumSelectableRows)
                {
                    GroupingSituation existingGroupingSituation = ((Sim)parameters.Actor).GetSituationOfType<GroupingSituation>();

                    // If there's an existing group we'll treat that group as the picker result.
                    if (existingGroupingSituation == null)
                    {
                        // Passed with the list built from getFriendsForPossibleGroup, the same
                        // filter Test used, so anyone shown can afford to come.
                        NumSelectableRows = -1;

                        List<Sim> validSims = getFriendsForPossibleGroup((Sim)parameters.Actor, (ShowVenue)parameters.Target);

                        PopulateSimPicker(ref parameters, out listObjs, out headers, validSims, true);
                    }
                    else
                    {
                        // Zero rows and null lists here mean no picker. Run then takes followers
                        // from SelectedObjects and leaves the existing group as it is.
                        NumSelectableRows = 0;
                        listObjs = null;
                        headers = null;
                    }
                }
            }
            /// <summary>
            /// GroupSingleton has BuildGroup false and serves Sims already grouped.
            /// NewGroupSingleton has BuildGroup true and serves Sims forming a new group.
            /// </summary>
            public static readonly InteractionDefinition GroupSingleton = new AttendShowWithGroup.AttendShowWithGroupDefinition();
            public static readonly InteractionDefinition NewGroupSingleton = new AttendShowWithGroup.AttendShowWithGroupDefinition(true);

            /// <summary>
            /// Collects relationship partners who are instantiated, whose household can pay their
            /// own ticket, and whose liking toward the actor meets kMinLTRForShowGrouping. Partners
            /// with no Sim instance are skipped.
            /// </summary>
            public static List<Sim> getFriendsForPossibleGroup(Sim actor, ShowVenue target)
            {
                List<Sim> validSims = new List<Sim>();
                foreach (Relationship relationship in Relationship.Get(actor))
                {
                    Sim otherSim = relationship.GetOtherSim(actor);
                    if (otherSim != null)
                    {
                        // Each candidate is priced with their own CalculateShowPrice and checked
                        // against their own household's funds, so free-ticket friends always pass
                        // the money check.
                        if ((otherSim.Household.FamilyFunds >= target.CalculateShowPrice(otherSim)) &&
                            (relationship.CurrentLTRLiking >= kMinLTRForShowGrouping))
                        {
                            validSims.Add(otherSim);
                        }
                    }
                }

                return validSims;
            }

            /// <summary>
            /// Group menu text used by the leader's entries and by followers' AttendShowWith. A new
            /// group uses the actor's own price and never review wording. An existing group sums
            /// the actor's ticket per same-household participant and switches to review wording if
            /// any participant can review the venue.
            /// </summary>
            public static string GetInteractionNameShared(Sim a, ShowVenue target, InteractionObjectPair interaction)
            {
                bool isReviewing = false;
                int showPrice = 0;
                GroupingSituation existingGroupingSituation = a.GetSituationOfType<GroupingSituation>();
                bool isRomanticDate = false;
                bool isPack = false;
                // Having no grouping situation is taken to mean the actor is about to form a
                // group, which selects the "NewGroup" string variants below.
                bool isNewGroup = (existingGroupingSituation == null);
                if (isNewGroup)
                {
                    showPrice = target.CalculateShowPrice(a);
                }
                else
                {
                    // Only the out flag is kept. It tells whether the group is a pack, which
                    // selects the "Pack" wording.
                    a.IsInGroupOrPackSituation(out isPack);

                    isRomanticDate = existingGroupingSituation.RomanticGrouping;

                    foreach (Sim existingSim in existingGroupingSituation.Participants)
                    {
                        if (a.Household == existingSim.Household)
                        {
                            // Each same-household participant adds the actor's price, not their
                            // own. A household of two at a 30 matinee shows 60 even if the second
                            // Sim would get in free.
                            showPrice += target.CalculateShowPrice(a);
                        }

                        Journalism journalism = existingSim.Occupation as Journalism;
                        if (journalism != null)
                        {
                            // The |= keeps the flag true once any participant can review, so one
                            // journalist in the group turns the whole label into review wording.
                            isReviewing |= journalism.CanReviewRabbitHole(target);
                        }
                    }
                }
                bool freeShow = (showPrice == 0);

                // Within each show type, review wording beats free wording, which beats paid.
                // Inside each of those, a romantic date beats pack, then new group, then existing
                // group. A free romantic movie date therefore reads "AttendFreeMovieDate".
                switch (target.ShowType)
                {
                    default:
                        // Types without a case, kNoShow included, fall back to the venue's
                        // ShowTimeText, as in the solo naming.
                        return target.ShowTimeText();
                    
                    case ShowTypes.kMovie:
                        if (isReviewing)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "ReviewMovieDate", showPrice) + Localization.Ellipsis;
                            }
                            else if (isPack)
                            {
                                 return LocalizeString(a.IsFemale, "ReviewMoviePack", showPrice) + Localization.Ellipsis;
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "ReviewMovieNewGroup", showPrice) + Localization.Ellipsis;
                            }
                            return LocalizeString(a.IsFemale, "ReviewMovieGroup", showPrice) + Localization.Ellipsis;
                        }
                        else if (freeShow)
                        {
                            
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeMovieDate", showPrice) + Localization.Ellipsis;
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeMoviePack", showPrice) + Localization.Ellipsis;
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeMovieNewGroup", showPrice) + Localization.Ellipsis;
                            }
                            return LocalizeString(a.IsFemale, "AttendFreeMovieGroup", showPrice) + Localization.Ellipsis;
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendMovieDate", showPrice) + Localization.Ellipsis;
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendMoviePack", showPrice) + Localization.Ellipsis;
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendMovieNewGroup", showPrice) + Localization.Ellipsis;
                        }

                        return LocalizeString(a.IsFemale, "AttendMovieGroup", showPrice) + Localization.Ellipsis;
                    // Play labels insert the day's localized play title before the price,
                    // following the same date, pack, new-group, group order as movies.
                    case ShowTypes.kPlay:
                        if (isReviewing)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "ReviewPlayDateRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "ReviewPlayPackRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "ReviewPlayNewGroupRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            return LocalizeString(a.IsFemale, "ReviewPlayGroupRandom",
                                LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }
                        else if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlayDateRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlayPackRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlayNewGroupRandom", 
                                    LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                            }
                            return LocalizeString(a.IsFemale,
                                "AttendFreePlayGroupRandom",
                                LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlayDateRandom", 
                                LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlayPackRandom", 
                                LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlayNewGroupRandom",
                                LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);
                        }

                        return LocalizeString(a.IsFemale, "AttendPlayGroupRandom",
                            LocalizeString(ShowVenue.kPlayNames[ShowVenue.sRandomPlay]), showPrice);

                    // Symphony labels follow the play pattern with the day's symphony title in
                    // place of the play title.
                    case ShowTypes.kSymphony:
                        if (isReviewing)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "ReviewSymphonyDateRandom", 
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "ReviewSymphonyPackRandom", 
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "ReviewSymphonyNewGroupRandom",
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            return LocalizeString(a.IsFemale, "ReviewSymphonyGroupRandom",
                                LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }
                        else if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeSymphonyDateRandom", 
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeSymphonyPackRandom", 
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeSymphonyNewGroupRandom", 
                                    LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                            }
                            return LocalizeString(a.IsFemale, "AttendFreeSymphonyGroupRandom", 
                                LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendSymphonyDateRandom", 
                                LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendSymphonyPackRandom", 
                                LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendSymphonyNewGroupRandom", 
                                LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);
                        }

                        return LocalizeString(a.IsFemale, "AttendSymphonyGroupRandom", 
                            LocalizeString(ShowVenue.kSymphonyNames[ShowVenue.sRandomSymphony]), showPrice);

                    // Holo and player concerts share one label set. Unlike movies, the ellipsis is
                    // not appended to these strings.
                    case ShowTypes.kConcert:
                    case ShowTypes.kPlayerConcert:
                        if (isReviewing)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "ReviewConcertDate", showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "ReviewConcertPack", showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "ReviewConcertNewGroup", showPrice);
                            }
                            return LocalizeString(a.IsFemale, "ReviewConcertGroup", showPrice);
                        }
                        else if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeConcertDate", showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeConcertPack", showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeConcertNewGroup", showPrice);
                            }
                            return LocalizeString(a.IsFemale, "AttendFreeConcertGroup", showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendConcertDate", showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendConcertPack", showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendConcertNewGroup", showPrice);
                        }
                        return LocalizeString(a.IsFemale, "AttendConcertGroup", showPrice);


                    // Equestrian, bot and planetarium shows have no review wording. A journalist
                    // group sees free or paid text here.
                    case ShowTypes.kEquestrianCenterRace:
                        if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeEquestrianCompetitionDate", showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeEquestrianCompetitionPack", showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeEquestrianCompetitionNewGroup", showPrice);
                            }
                            return LocalizeString(a.IsFemale, "AttendFreeEquestrianCompetitionGroup", showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendEquestrianCompetitionDate", showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendEquestrianCompetitionPack", showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendEquestrianCompetitionNewGroup", showPrice);
                        }
                        return LocalizeString(a.IsFemale, "AttendEquestrianCompetitionGroup", showPrice);
                    case ShowTypes.kBotCompetition:
                    {
                        if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeBotCompetitionDate", showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeBotCompetitionPack", showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreeBotCompetitionNewGroup", showPrice);
                            }
                            return LocalizeString(a.IsFemale, "AttendFreeBotCompetitionGroup", showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendBotCompetitionDate", showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendBotCompetitionPack", showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendBotCompetitionNewGroup", showPrice);
                        }
                        return LocalizeString(a.IsFemale, "AttendBotCompetitionGroup", showPrice);
                    }
                    case ShowTypes.kPlanetariumShow:
                    {
                        if (freeShow)
                        {
                            if (isRomanticDate)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlanetariumShowDate", showPrice);
                            }
                            else if (isPack)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlanetariumShowPack", showPrice);
                            }
                            else if (isNewGroup)
                            {
                                return LocalizeString(a.IsFemale, "AttendFreePlanetariumShowNewGroup", showPrice);
                            }
                            return LocalizeString(a.IsFemale, "AttendFreePlanetariumShowGroup", showPrice);
                        }
                        if (isRomanticDate)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlanetariumShowDate", showPrice);
                        }
                        else if (isPack)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlanetariumShowPack", showPrice);
                        }
                        else if (isNewGroup)
                        {
                            return LocalizeString(a.IsFemale, "AttendPlanetariumShowNewGroup", showPrice);
                        }
                        return LocalizeString(a.IsFemale, "AttendPlanetariumShowGroup", showPrice);
                    }
                }
            }
            
            /// <summary>
            /// Gathers followers from the picker selection. It starts a grouping situation only if
            /// the actor is not already in one, registers each follower, and then runs the normal
            /// rabbit-hole flow.
            /// </summary>
            protected override bool Run()
            {
                // With an existing group the picker was skipped, so this list comes from whatever
                // SelectedObjects holds for that entry.
                List<Sim> followers = Terrain.GoHereWith.GetFollowersFromSelectedObjects(Actor, SelectedObjects);

                GroupingSituation groupSituation = Actor.GetSituationOfType<GroupingSituation>();
                // Starting the situation here, before base.Run, means the group exists by the time
                // InRabbitholePreLoop looks it up to charge the household.
                if (groupSituation == null)
                {
                    GroupingSituation.StartGroupingSitatuationWithFollowers(Actor, followers);
                }

                foreach (Sim follower in followers)
                {
                    // AddFollower fills SimFollowers, which BeforeEnteringRabbitHole walks to
                    // queue each companion's own interaction.
                    AddFollower(follower);
                }

                return base.Run();
            }

            /// <summary>
            /// Each follower gets a fresh AttendShowWith instance at the leader's priority and
            /// autonomy flag. AddNext puts it next in their queue so they go in with the leader.
            /// Followers' own pre-loop charges nothing.
            /// </summary>
            protected override bool BeforeEnteringRabbitHole()
            {
                foreach (Sim i in SimFollowers)
                {
                    // A new definition object is created per follower. Setting its genre below
                    // therefore affects only that follower's instance.
                    InteractionInstance followerAttendShowInteraction = 
                        new AttendShowWith.AttendShowWithDefinition().CreateInstance(
                        Target, i, GetPriority(), Autonomous, true);

                    AttendShow followerAttendShow = followerAttendShowInteraction as AttendShow;
                    if (followerAttendShow != null)
                    {
                        AttendShowWith.AttendShowWithDefinition followerDefinition =
                            followerAttendShow.InteractionDefinition as AttendShowWith.AttendShowWithDefinition;
                        AttendShowWithGroup.AttendShowWithGroupDefinition parentDefinition =
                            this.InteractionDefinition as AttendShowWithGroup.AttendShowWithGroupDefinition;

                        // The genre is copied only when both definitions have the expected types.
                        // Otherwise the follower keeps None and gets no movie buff.
                        if ((followerDefinition != null) && (parentDefinition != null))
                        {
                            followerDefinition.MovieGenre = parentDefinition.MovieGenre;
                        }
                    }

                    i.InteractionQueue.AddNext(followerAttendShowInteraction);
                }
                return base.BeforeEnteringRabbitHole();
            }

            /// <summary>
            /// Reads the genre from the group definition type; the base version would not recognise
            /// it.
            /// </summary>
            protected override void SetMovieGenre()
            {
                AttendShowWithGroup.AttendShowWithGroupDefinition definition = InteractionDefinition as AttendShowWithGroup.AttendShowWithGroupDefinition;
                if (definition != null)
                {
                    mMovieGenre = definition.MovieGenre;
                }
            }

            /// <summary>
            /// Charges the leader once for the group. Without a grouping situation it refuses
            /// outright. It then adds the leader's ticket for each participant in the leader's
            /// household who is not an NPC roommate. Payment is waived when reviewing, and a zero
            /// total only shows the free-show notice.
            /// </summary>
            protected override bool InRabbitholePreLoop(bool isReviewing)
            {
                int price = 0;

                GroupingSituation existingGroupingSituation = Actor.GetSituationOfType<GroupingSituation>();
                // Run normally creates the group first. A missing group here stops the interaction
                // before any stage starts.
                if (existingGroupingSituation == null)
                {
                    return false;
                }

                Household actorsHousehold = Actor.Household;
                foreach (Sim s in existingGroupingSituation.Participants)
                {
                    // For example, a leader with a spouse and one NPC roommate in the group, at a
                    // 40 ticket, pays 80. Non-household participants pay nothing here.
                    if ((actorsHousehold == s.Household) && (!Household.RoommateManager.IsNPCRoommate(s)))
                    {
                        price += Target.CalculateShowPrice(Actor);
                    }
                }

                // Reviewing comes from the leader's own journalism check in InRabbitHole, not from
                // other participants, so only a reviewing leader waives the group's charge.
                if (!isReviewing)
                {
                    if (price == 0)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FreeShow"),
                            StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                    else if (!CelebrityManager.TryModifyFundsWithCelebrityDiscount(Actor, Target, price, true))
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString("InsufficientFunds"),
                            StyledNotification.NotificationStyle.kDebugAlert, ObjectGuid.InvalidObjectGuid);
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion
        #region AttendShow With
        /// <summary>
        /// Follower side of a group outing, created only by
        /// AttendShowWithGroup.BeforeEnteringRabbitHole. It always passes its test, takes its genre
        /// from its own definition, and skips payment because the leader already paid.
        /// </summary>
        private sealed class AttendShowWith : AttendShow, IGroupAllowedRabbitholeInteraction
        {
            [DoesntRequireTuning]
            public sealed class AttendShowWithDefinition : InteractionDefinition<Sim, ShowVenue, AttendShowWith>
            {
                public MovieGenres MovieGenre = MovieGenres.None;

                /// <summary>
                /// Always true, because this definition is only ever instantiated directly for
                /// followers after the leader's own test has passed.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Followers use the shared group label, so their queue text matches the group's
                /// date, pack or group wording and total.
                /// </summary>
                protected override string GetInteractionName(Sim a, ShowVenue target,
                    InteractionObjectPair interaction)
                {
                    return AttendShowWithGroup.GetInteractionNameShared(a, target, interaction);
                }
            }
            public static readonly InteractionDefinition AttendShowWithSingleton = new AttendShowWith.AttendShowWithDefinition();

            protected override void SetMovieGenre()
            {
                AttendShowWith.AttendShowWithDefinition definition = InteractionDefinition as AttendShowWith.AttendShowWithDefinition;
                if (definition != null)
                {
                    mMovieGenre = definition.MovieGenre;
                }
            }

            /// <summary>
            /// No charge and no funds check: the leader's InRabbitholePreLoop covered
            /// same-household tickets, and other households are never charged.
            /// </summary>
            protected override bool InRabbitholePreLoop(bool isReviewing)
            {
                return true;
            }
        }
        #endregion
        #region Autonomous AttendShow
        /// <summary>
        /// Meta interaction through which autonomy picks this venue. The scored-by-venue base
        /// supplies the scoring, and this class only adds the test.
        /// </summary>
        public class AutonomouslyAttendShow : MetaRabbitHoleInteraction<Sim, ShowVenue>
        {
            public static readonly InteractionDefinition Singleton = new AutonomouslyAttendShow.Definition();

            /// <summary>
            /// Applies the same autonomy-level gate as AttendShow. It also refuses Sims flagged
            /// IsNeighborOfPlayerWhoIsLastOneAtHome.
            /// </summary>
            protected class Definition : MetaInteractionScoredByVenue<Sim, ShowVenue, AutonomouslyAttendShow>, IMetaRabbitHoleInteraction
            {
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous
                        && a.IsSelectable
                        && AutonomyRestrictions.GetLevel() < AutonomyRestrictionLevel.High)
                    {
                        return false;
                    }

                    if (a.IsNeighborOfPlayerWhoIsLastOneAtHome)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        #endregion
        #region Perform Concert
        /// <summary>
        /// Lets an ElectricRock musician play a concert here. The venue's StartPlayerConcert and
        /// EndPlayerConcert bracket the timed loop. On completion the concert is counted and, at a
        /// high enough level, paid.
        /// </summary>
        public class PerformConcert : RabbitHoleInteraction<Sim, ShowVenue>
        {
            private sealed class Definition : InteractionDefinition<Sim, ShowVenue, PerformConcert>
            {
                protected override string GetInteractionName(Sim a, ShowVenue target, InteractionObjectPair interaction)
                {
                    return LocalizeString("InteractionName");
                }

                /// <summary>
                /// Only a Music occupation on the ElectricRock branch qualifies. The venue may veto
                /// with its own tooltip. The hour must then fall in the half-open window from the
                /// start hour up to, but not including, the end hour.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.Occupation is Music)
                    {
                        // Other Music branches and other occupations fall to the final false with
                        // no tooltip, so the entry is simply absent for them.
                        if (a.Occupation.CurLevelBranchName == "ElectricRock")
                        {
                            if (!target.PerformConcertAllowed(ref greyedOutTooltipCallback))
                            {
                                return false;
                            }

                            // With defaults of 11 and 23, 22:59 passes and 23:00 fails.
                            if ((SimClock.Hours24 >= kPerformConcertAvailableStartingAtHour) && (SimClock.Hours24 < kPerformConcertAvailableEndingAtHour))
                            {
                                return true;
                            }
                            // Outside the window the entry shows greyed with both bound hours
                            // formatted as clock text.
                            greyedOutTooltipCallback = delegate
                            {
                                return LocalizeString("CannotPerformConcert",
                                    SimClockUtils.GetText(kPerformConcertAvailableStartingAtHour),
                                    SimClockUtils.GetText(kPerformConcertAvailableEndingAtHour));
                            };
                        }

                    }
                    // Reached when the occupation or branch does not match, or after the
                    // out-of-window tooltip was set.
                    return false;
                }
            }
            public static readonly InteractionDefinition Singleton = new PerformConcert.Definition();

            private const string sLocalizationKey = "Gameplay/Objects/RabbitHoles/ShowVenue/PerformConcert";

            /// <summary>
            /// Prefixes keys with this class's own localization path, separate from AttendShow's.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(PerformConcert.sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// The venue check runs again at entry time, since an event may have been booked after
            /// the interaction was queued. On conflict the actor gets the shared conflicting-event
            /// notice and does not enter.
            /// </summary>
            protected override bool BeforeEnteringRabbitHole()
            {
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                if (!Target.PerformConcertAllowed(ref greyedOutTooltipCallback))
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/AttendClassInRabbitHole:ConflictingEventTNS"),
                        StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                    return false;
                }
                return base.BeforeEnteringRabbitHole();
            }

            /// <summary>
            /// One timed stage lasting the venue's PlayerConcertLength.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(),
                    Target.PlayerConcertLength, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Always returns true, so an interrupted concert still ends the interaction normally,
            /// just without the count or pay.
            /// </summary>
            protected override bool InRabbitHole()
            {
                BeginCommodityUpdates();
                // The venue is put into concert mode after commodity updates begin and before
                // stages start. While the performer is inside, household members get free tickets
                // through CalculateShowPrice.
                Target.StartPlayerConcert();

                StartStages();

                bool completed = DoLoop(ExitReason.Default);

                // Called unconditionally after the loop, so the venue leaves concert mode even
                // when the performer is pulled out early.
                Target.EndPlayerConcert();

                EndCommodityUpdates(completed);

                // The cast to Music relies on the test having required a Music occupation for this
                // actor.
                if (completed)
                {
                    EventTracker.SendEvent(EventTypeId.kPerformedConcert, Actor);
                    (Actor.Occupation as Music).ConcertsPerformed++;

                    // At or above the paid level, ConcertPayAmount goes to the actor with a notice
                    // naming the amount. Below it, only the occupation's own "concert performed"
                    // notice is shown.
                    if ((Actor.Occupation as Music).CurLevel.Level >= Music.LevelToGetPaidForConcerts)
                    {
                        int payment = Target.ConcertPayAmount;
                        Actor.ModifyFunds(payment);
                        Actor.ShowTNSIfSelectable(
                            LocalizeString("ConcertPay", Actor, payment),
                            StyledNotification.NotificationStyle.kSystemMessage,
                            ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    }
                    else
                    {
                        Actor.Occupation.ShowOccupationTNS(
                            StringTable.LocalizeString(Actor.IsFemale,
                            "Gameplay/Careers/Music/PerformTone:ConcertPerformed", Actor));
                    }
                }
                return true;
            }
        }
        #endregion
        #region Hold Psychic Convention
        /// <summary>
        /// Lets a top-level ScamArtist fortune teller host a convention here. The convention runs a
        /// timed stage of the career's fixed duration between the venue's convention hooks, then
        /// pays a random quality-based amount with a small variation.
        /// </summary>
        public class HoldPsychicConvention : RabbitHoleInteraction<Sim, ShowVenue>
        {
            private sealed class Definition : InteractionDefinition<Sim, ShowVenue, HoldPsychicConvention>
            {
                protected override string GetInteractionName(Sim a, ShowVenue target,
                    InteractionObjectPair interaction)
                {
                    return LocalizeString("InteractionName");
                }

                /// <summary>
                /// Requires a FortuneTellerCareer on the ScamArtist branch at its highest level.
                /// Then the venue veto applies, and finally the career's cooldown, which shows its
                /// own tooltip. Any other Sim gets a plain false.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    FortuneTellerCareer fortuneTellerCareer = a.OccupationAsCareer as FortuneTellerCareer;
                    if (fortuneTellerCareer != null)
                    {
                        if (fortuneTellerCareer.CurLevelBranchName == "ScamArtist")
                        {
                            if (fortuneTellerCareer.Level == fortuneTellerCareer.HighestLevel)
                            {
                                if (!target.PsychicConventionAllowed(ref greyedOutTooltipCallback))
                                {
                                    return false;
                                }

                                if (fortuneTellerCareer.PsychicConventionOnCooldown)
                                {
                                    greyedOutTooltipCallback = delegate
                                    {
                                        return LocalizeString("ConventionOnCooldown");
                                    };
                                    return false;
                                }
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
            public static readonly InteractionDefinition Singleton = new HoldPsychicConvention.Definition();

            private const string sLocalizationKey = "Gameplay/Objects/RabbitHoles/ShowVenue/HoldPsychicConvention";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString
                    (HoldPsychicConvention.sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Rechecks the venue veto, with the conflicting-event notice, and the cooldown just
            /// before entry. A cooldown that started after queuing stops the interaction without a
            /// notice.
            /// </summary>
            protected override bool BeforeEnteringRabbitHole()
            {
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                FortuneTellerCareer fortuneTellerCareer = Actor.OccupationAsCareer as FortuneTellerCareer;
                if (!Target.PsychicConventionAllowed(ref greyedOutTooltipCallback))
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/AttendClassInRabbitHole:ConflictingEventTNS"),
                        StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                    return false;
                }
                if ((fortuneTellerCareer != null) && (fortuneTellerCareer.PsychicConventionOnCooldown))
                {
                    return false;
                }
                return base.BeforeEnteringRabbitHole();
            }

            /// <summary>
            /// The stage length comes from the career class, not the venue, so every venue runs
            /// psychic conventions for the same time.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(),
                    FortuneTellerCareer.PsychicConventionDuration, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Marks the career as hosting while the loop runs and clears the mark afterwards on
            /// both paths. It always returns true, so an interrupted convention just skips the
            /// outcome and pay.
            /// </summary>
            protected override bool InRabbitHole()
            {
                FortuneTellerCareer career = Actor.OccupationAsCareer as FortuneTellerCareer;
                BeginCommodityUpdates();
                Target.StartPlayerConvention(ShowVenue.ShowTypes.kPsychicConvention);
                StartStages();

                // Set after the stages start and reset below whether or not the loop completed.
                career.IsHostingConvention = true;
                bool completed = DoLoop(ExitReason.Default);

                Target.EndPlayerConvention();

                EndCommodityUpdates(completed);

                if (completed)
                {
                    // A random quality picks the outcome notice and indexes the career's payout
                    // table. The same quality is then handed to OnConventionCompleted along with
                    // the final amount.
                    FortuneTellerCareer.FortuneTellerEventQuality quality = (FortuneTellerCareer.FortuneTellerEventQuality)RandomUtil.GetInt(3);
                    int payment = FortuneTellerCareer.PsychicConventionPayouts[(int)quality];
                    switch (quality)
                    {
                        case FortuneTellerCareer.FortuneTellerEventQuality.Terrible:
                            Actor.ShowTNSIfSelectable(LocalizeString("TerribleOutcome"),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case FortuneTellerCareer.FortuneTellerEventQuality.Passible:
                            Actor.ShowTNSIfSelectable(LocalizeString("PassibleOutcome"),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case FortuneTellerCareer.FortuneTellerEventQuality.Good:
                            Actor.ShowTNSIfSelectable(LocalizeString("GoodOutcome"),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case FortuneTellerCareer.FortuneTellerEventQuality.Great:
                            Actor.ShowTNSIfSelectable(LocalizeString("GreatOutcome"),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                    }
                    // Varies the payout around its table value. A draw of 0.15 gives a factor of
                    // +0.05, so 1000 becomes 1050. A draw of 0.05 gives -0.05, so 1000 becomes
                    // 950. The cast truncates any fraction.
                    payment = (int)(payment + (payment * (RandomUtil.GetFloat(0.2f) - 0.1f)));
                    Actor.ModifyFunds(payment);
                    career.OnConventionCompleted(quality, payment);
                }
                // Cleared on both paths so the career never stays marked as hosting after the
                // interaction leaves the venue.
                career.IsHostingConvention = false;
                return true;
            }

        }
        #endregion
        #region Hold Game Convention
        /// <summary>
        /// Lets a game developer at the top career level host a game convention. It mirrors the
        /// psychic convention, but the outcome notice names the final pay and the host also
        /// receives one random piece of swag.
        /// </summary>
        public class HoldGameConvention : RabbitHoleInteraction<Sim, ShowVenue>
        {
            /// <summary>
            /// Swag kinds handed out by RewardRandomSwags. NumSwagTypes is a count marker, not a
            /// real kind, and is used to size the random draw.
            /// </summary>
            private enum SwagTypes
            {
                ComicBook = 0,
                FlyingDisk = 1,
                KickyBag = 2,
                CandyBar = 3,
                SodaCan = 4,
                NumSwagTypes = 5
            }

            private sealed class Definition : InteractionDefinition<Sim, ShowVenue, HoldGameConvention>
            {

                protected override string GetInteractionName(Sim a, ShowVenue target, InteractionObjectPair interaction)
                {
                    return LocalizeString("InteractionName");
                }

                /// <summary>
                /// Requires a GameDeveloperCareer at its highest level, then passes the venue veto
                /// and a cooldown that carries its own tooltip.
                /// </summary>
                protected override bool Test(Sim a, ShowVenue target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GameDeveloperCareer gameDevCareer = a.OccupationAsCareer as GameDeveloperCareer;
                    if (gameDevCareer != null)
                    {
                        if (gameDevCareer.Level == gameDevCareer.HighestLevel)
                        {
                            if (!target.GameConventionAllowed(ref greyedOutTooltipCallback))
                            {
                                return false;
                            }

                            if (gameDevCareer.GameConventionOnCooldown)
                            {
                                greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("ConventionOnCooldown"));
                                return false;
                            }

                            return true;
                            
                        }
                    }
                    return false;
                }
            }
            public static readonly InteractionDefinition Singleton = new HoldGameConvention.Definition();

            private const string sLocalizationKey = "Gameplay/Objects/RabbitHoles/ShowVenue/HoldGameConvention";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(HoldGameConvention.sLocalizationKey + ":" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, HoldGameConvention.sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Entry-time recheck of the venue veto and cooldown, the same as the psychic
            /// convention.
            /// </summary>
            protected override bool BeforeEnteringRabbitHole()
            {
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                GameDeveloperCareer gameDevCareer = Actor.OccupationAsCareer as GameDeveloperCareer;
                if (!Target.GameConventionAllowed(ref greyedOutTooltipCallback)) 
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/AttendClassInRabbitHole:ConflictingEventTNS"),
                        StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                    return false;
                }
                if ((gameDevCareer != null) && (gameDevCareer.GameConventionOnCooldown))
                {
                    return false;
                }
                return base.BeforeEnteringRabbitHole();
            }


            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(),
                    GameDeveloperCareer.GameConventionDuration, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Same bracket as the psychic convention: hosting flag, convention hooks and the loop.
            /// On completion it varies the pay before the notice so the text shows the exact amount
            /// credited, then grants swag.
            /// </summary>
            protected override bool InRabbitHole()
            {
                GameDeveloperCareer career = Actor.OccupationAsCareer as GameDeveloperCareer;
                BeginCommodityUpdates();
                Target.StartPlayerConvention(ShowVenue.ShowTypes.kGameConvention);
                StartStages();

                career.IsHostingConvention = true;
                bool completed = DoLoop(ExitReason.Default);
                
                Target.EndPlayerConvention();

                EndCommodityUpdates(completed);

                if(completed)
                {
                    // Quality picks both the payout table entry and the outcome notice.
                    // OnConventionCompleted receives the same quality and the final, varied
                    // amount.
                    GameDeveloperCareer.GameEventQuality quality = (GameDeveloperCareer.GameEventQuality)RandomUtil.GetInt(3);
                    int payment = GameDeveloperCareer.GameConventionPayouts[(int)quality];
                    payment = (int)(payment + payment * (RandomUtil.GetFloat(.2f) - .1f)); // make sure we have some variation in the pay

                    // Each outcome notice receives the actor and the varied payment as parameters,
                    // so the amount shown matches what ModifyFunds adds next.
                    switch(quality)
                    {
                        case GameDeveloperCareer.GameEventQuality.Terrible:
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "TerribleOutcome", Actor, payment),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case GameDeveloperCareer.GameEventQuality.Passible:
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "PassibleOutcome", Actor, payment),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case GameDeveloperCareer.GameEventQuality.Good:
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GoodOutcome", Actor, payment),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                        case GameDeveloperCareer.GameEventQuality.Great:
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GreatOutcome", Actor, payment),
                                StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);
                            break;
                    }

                    Actor.ModifyFunds(payment);
                    career.OnConventionCompleted(quality, payment);

                    // One swag item per completed convention.
                    RewardRandomSwags(1);
                }
                career.IsHostingConvention = false;
                return true;
            }

            /// <summary>
            /// Draws a swag kind per item and creates it out of the world for the actor's
            /// inventory. If the inventory refuses an item it is destroyed, so nothing is left
            /// stranded. A missing comic data entry yields no swag for that draw.
            /// </summary>
            private void RewardRandomSwags(int numSwags)
            {
                for (int count = 0; count < numSwags; count++)
                {
                    // The draw's upper argument is NumSwagTypes minus one, and the result is cast
                    // straight to SwagTypes.
                    SwagTypes swag = (SwagTypes)RandomUtil.GetInt((int)SwagTypes.NumSwagTypes - 1);
                    switch (swag)
                    {
                        case SwagTypes.ComicBook:
                            {
                                // A random comic from the shared book data. A null result breaks
                                // out of the switch, so this draw gives nothing.
                                BookComicData data = RandomUtil.GetRandomObjectFromDictionary(BookData.BookComicDataList);
                                if (data == null)
                                {
                                    break;
                                }

                                BookComic comicBook = BookComic.CreateOutOfWorld(data);
                                // The null check covers a failed creation, and the destroy covers
                                // a full or refusing inventory.
                                if ((comicBook != null) &&
                                    (!Actor.Inventory.TryToAdd(comicBook)))
                                {
                                    comicBook.Destroy();
                                }
                            }
                            break;
                        case SwagTypes.FlyingDisk:
                            {
                                IGameObject disk = GlobalFunctions.CreateObjectOutOfWorld("flyingDisc", ProductVersion.EP9);
                                if ((disk != null) && 
                                    (!Actor.Inventory.TryToAdd(disk)))
                                {
                                    disk.Destroy();
                                }
                            }
                            break;
                        case SwagTypes.KickyBag:
                            {
                                IGameObject bag = null;
                                // A coin flip chooses between two kicky-bag models with equal odds
                                // before the same create-or-destroy handling.
                                if (RandomUtil.CoinFlip())
                                {
                                    bag = GlobalFunctions.CreateObjectOutOfWorld("kickyBagCollege", ProductVersion.EP9);
                                }
                                else
                                {
                                    bag = GlobalFunctions.CreateObjectOutOfWorld("kickyBagSoccer", ProductVersion.EP9);
                                }
                                if ((bag != null) &&
                                    (!Actor.Inventory.TryToAdd(bag)))
                                {
                                    bag.Destroy();
                                }
                            }
                            break;
                        case SwagTypes.CandyBar:
                            // Candy and soda use their own helpers, which create a random variety
                            // and place it in the actor's inventory.
                            CandyBar.CreateCandyBarAndAddToInventory(Actor, CandyBar.GetRandomCandyBarType());
                            break;
                        case SwagTypes.SodaCan:
                            Soda.CreateSodaAndAddToInventory(Actor, Soda.GetRandomSodaType());
                            break;
                    }
                }
            }
        }
        #endregion

        #region Holo Adventure
        /// <summary>
        /// Genres for holo adventure shows. None comes first, so the default value of this enum is
        /// None.
        /// </summary>
        public enum HoloAdventureGenres
        {
            None,
            Prehistoric,
            Wildlife,
            MedievalKingdoms,
            MusicalHorror,
            Persian,
            InternationalSpy,
            SuperHeroes,
            MartialArts,
        }
        #endregion

        #region Types
        /// <summary>
        /// Movie genres used for menu titles and movie buffs. None is last, so default(MovieGenres)
        /// is Action. That is why every field that must start empty is initialised to None
        /// explicitly.
        /// </summary>
        public enum MovieGenres
        {
            Action,
            Thriller,
            Sciencefiction,
            Bromance,
            Chickflick,
            Comedy,
            Foreign,
            Indie,
            None
        }

        /// <summary>
        /// Kinds of show a venue can report through ShowType. Naming, buff and menu-layout switches
        /// branch on it. Types without a case there fall back to ShowTimeText for names and grant
        /// no buff.
        /// </summary>
        public enum ShowTypes
        {
            kNoShow,            // Used by theater/stadiums that don't have an event for the evening
            kMovie,
            kPlay,
            kSymphony,
            kConcert,           // Holo score concert
            kPlayerConcert,     // Performed by a player's Sim
            kHoloAdventure,
            kStadiumGame,
            kEquestrianCenterRace,
            kPsychicConvention,
            kGameConvention,
            kBotCompetition,
            kPlanetariumShow,
        }
        #endregion
    }
}
