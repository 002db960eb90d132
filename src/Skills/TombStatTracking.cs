/*
 * Keeps one Sim's running tomb-adventure counters, shows them in the adventure journal, and saves
 * and loads them. Gameplay code calls the Increment methods, KeyUsed and AddExploredTomb, which
 * change private fields. The increments for rubble piles, dive wells and disarmed traps also call
 * TestForNewLifetimeOpp once the new count is in place. InitForUI builds a row object for each
 * counter and one object for each of three lifetime opportunities. Each of these keeps a reference
 * to this tracker and reads its fields when queried, so the journal shows current values without
 * being rebuilt. ExportContent and ImportContent write and read each stored field under its own
 * fixed key.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using System;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Marks the tracker for the game's persistence system. It also implements IExportableContent,
    /// so its counters travel through the keyed export and import methods further down.
    /// </summary>
    [Persistable]
    public class TombStatTracking : StatTracker, IExportableContent
    {


        /// <summary>
        /// Number of cleared rubble piles that completes the excavator lifetime opportunity.
        /// IsRubbleExcavator tests mNumRubblePilesCleared &gt;= this, so with the default of 10 the
        /// tenth pile completes it and the ninth does not. It is also the first argument of both
        /// excavator description strings.
        /// </summary>
        [Tunable, TunableComment("Description:  Number of rubble piles you need to excavate to become a rubble excavator")]
        static int kRubbleExcavationRequierementForLifetimeOpp = 10;
        /// <summary>
        /// In this class it only fills the excavator texts, multiplied by 100 so that the default
        /// .25 is shown as 25. No counter or test here reads it.
        /// </summary>
        [TunableComment("RDescription:  After you get the excavator reward you excavate rubble piles this much faster"), Tunable]
        public static float kRubbleExcavatorRewardSpeedUpMultiplier = .25f;
        /// <summary>
        /// Threshold that IsWellSpelunker compares against mDiveWellsExplored with &gt;=. With the
        /// default of 10, the tenth explored well completes the spelunker opportunity.
        /// </summary>
        [Tunable, TunableComment("Description:  Number of Wells you need to explore to get the well spelunker lifetime opp")]
        static int kWellExploredRequirementForLifetimeOpp = 10;
        /// <summary>
        /// Used here only in the spelunker texts, multiplied by 100, so the default .8 is shown as
        /// 80.
        /// </summary>
        [TunableComment("Range: Percentage (0-1 type)  Description:  Diving in wells rate inrease, takes the base time and multiplies it by this factor"), Tunable]
        public static float kWellSpelunkerSpeedUpMultiplier = .8f;
        /// <summary>
        /// Threshold that IsHazmatSim compares against mNumTrapsDisarmed with &gt;=. The default of
        /// 10 means the tenth disarmed trap completes the hazmat opportunity.
        /// </summary>
        [Tunable, TunableComment("Description:  Number of traps the sim needs to disarm before they get the hazmat lifetime opp")]
        static int kDisarmRequirementForHazmatLifetimeOpp = 10;
        /// <summary>
        /// Used here only in the hazmat texts, scaled by 100, so .8 is shown as 80.
        /// </summary>
        [TunableComment("Range: Percentage (0-1 type)    Description: percent chance of setting of a trap takes the base vaule and multiplies it by this"), Tunable]
        public static float kHazmatSimSetOffTrapMultiplier = .8f;


        /// <summary>
        /// Shared base for the journal rows. Each subclass returns one fixed localized description
        /// and formats a single counter of the owning tracker through the common NumberAsString
        /// string. The counter is read on every Value call, so a row never holds a stale copy.
        /// </summary>
        public abstract class BaseTombAdventureJournalTrackedStat : AdventureJournalDialog.IAdventureTrackedStat
        {
            /// <summary>
            /// The tracker whose fields the row reads. Inside the nested row classes this mStats is
            /// a single tracker. Inside TombStatTracking itself, the mStats used by InitForUI is
            /// the inherited collection of rows.
            /// </summary>
            protected TombStatTracking mStats;


            /// <summary>
            /// The Value getters dereference stats without a null check, so callers must pass a
            /// live tracker. InitForUI always passes this.
            /// </summary>
            public BaseTombAdventureJournalTrackedStat(TombStatTracking stats)
            {
                mStats = stats;
            }


            #region IAdventureTrackedStat
            /// <summary>
            /// Label text for the row. Value supplies the formatted number beside it.
            /// </summary>
            public abstract string Description { get; }

            public abstract string Value { get; }
            #endregion
        }

        /// <summary>
        /// Row for mNumTreasuresOpened. Only IncrementTreasuresOpened raises it, one step per call.
        /// </summary>
        public class NumTreasureChestsOpenedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumTreasureChestsOpenedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumTreasureChestsOpenedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    // The int is handed straight to the shared number format. Every plain counter
                    // row below repeats this pattern with its own field.
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumTreasuresOpened);
                }
            }
            #endregion
        }
         
        /// <summary>
        /// Row for mNumTrapsDisarmed. The same count decides HazmatSimLifetimeOpp.Completed through
        /// IsHazmatSim, so the row and the opportunity always agree.
        /// </summary>
        public class NumTrapsDisarmedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumTrapsDisarmedStat(TombStatTracking stats)
                : base(stats)
            { }

            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumTrapsDisarmedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumTrapsDisarmed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Crescent uses are counted by KeyUsed only when wasSkeletonKey is false, so a skeleton
        /// key cut in a crescent shape does not show up here.
        /// </summary>
        public class NumCrescentKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumCrescentKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumCrescentKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumCrescentKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Heart-shaped key uses. Like the other shape rows, this excludes skeleton keys.
        /// </summary>
        public class NumHeartKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumHeartKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumHeartKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumHeartKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Named-shape key uses, raised only by the Named case in KeyUsed.
        /// </summary>
        public class NumNamedKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumNamedKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get

                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumNamedKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumNamedKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Star-shaped key uses, raised only by the Star case in KeyUsed.
        /// </summary>
        public class NumStarKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumStarKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumStarKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumStarKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Skeleton key uses. KeyUsed counts these whatever shape is passed, because it checks the
        /// skeleton flag before the shape.
        /// </summary>
        public class NumSkeletonKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumSkeletonKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/NumSkeletonKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumSkeletonKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Total of all key rows. It reads the computed mNumAllKeysUsed, which has no field of its
        /// own. For example, 2 crescent, 1 heart and 3 skeleton uses show as 6.
        /// </summary>
        public class NumAllKeysUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumAllKeysUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumAllKeysUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumAllKeysUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Times torched, raised one step per IncrementTimesTorched call.
        /// </summary>
        public class NumTimesTorchedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumTimesTorchedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumTimesTorchedStat:Desccription");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumTimesTorched);
                }
            }
            #endregion
        }

        /// <summary>
        /// Times soaked, raised by IncrementTimesSoaked.
        /// </summary>
        public class NumTimesSoakedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumTimesSoakedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumTimesSoakedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumTimesSoaked);
                }
            }
            #endregion
        }

        /// <summary>
        /// Times cursed, raised by IncrementTimesCursed.
        /// </summary>
        public class NumTimesCursedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumTimesCursedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumTimesCursedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumTimesCursed);
                }
            }
            #endregion
        }


        /// <summary>
        /// Fear row. Unlike the other rows, its value combines stored time with time from a Fear
        /// buff that is still running, so the journal counts an ongoing fear before it ends.
        /// </summary>
        public class FearTimeStat : BaseTombAdventureJournalTrackedStat
        {
            public FearTimeStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/FearTimeStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    // Starts from the stored total. The buff time added below goes into this local
                    // only and is never written back, so repeated reads do not inflate mFearTime.
                    float time = mStats.mFearTime;
                    // With no instantiated Sim there is no buff manager to ask, so only the stored
                    // total is shown.
                    if (mStats.mOwner.CreatedSim != null)
                    {
                        BuffInstance buff = mStats.mOwner.CreatedSim.BuffManager.GetElement(BuffNames.Fear);
                        // When the Sim has no Fear buff, GetElement's result is null and the
                        // stored value stands. Example: a stored 3.5 plus a buff active for 1.25
                        // hours gives 4.75.
                        if (buff != null)
                        {
                            time += buff.HoursActive;
                        }
                    }
                    // This is the one row that passes a float rather than an int to the number
                    // format.
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", time);

                }
            }
            #endregion
        }

        /// <summary>
        /// Mummy snacks eaten, raised by IncrementMummySnacksEaten.
        /// </summary>
        public class NumMummySnacksEatenStat : BaseTombAdventureJournalTrackedStat
        {
            public NumMummySnacksEatenStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumMummySnacksEatenStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mMummySnacksEaten);
                }
            }
            #endregion
        }

        /// <summary>
        /// Showers-in-a-can used, raised by IncrementNumberShowersInACanUsed.
        /// </summary>
        public class NumShowersInACanUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumShowersInACanUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumShowersInACanUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumShowersInACanUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Ancient coins collected. The field grows by the delta given to
        /// IncrementAncientCoinsCollected rather than by one.
        /// </summary>
        public class AncientCoinsCollectedStat : BaseTombAdventureJournalTrackedStat
        {
            public AncientCoinsCollectedStat(TombStatTracking stats)
                : base(stats)
            { }



            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/AncientCoinsCollectedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mAncientCoinsCollected);
                }
            }
            #endregion
        }

        /// <summary>
        /// Escape dust uses, raised by IncrementNumEscapeDustUsed.
        /// </summary>
        public class NumEscapeDustUsedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumEscapeDustUsedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumEscapeDustUsedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumEscapeDustUsed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Rubble piles cleared. The same field decides IsRubbleExcavator, so this row and
        /// RubbleExcavatorLifetimeOpp read one shared count.
        /// </summary>
        public class NumRubblePilesClearedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumRubblePilesClearedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumRubblePilesClearedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumRubblePilesCleared);
                }
            }
            #endregion
        }

        /// <summary>
        /// Holes inspected. It reads mNumHolesInspected, which IncrementHolesInspected raises.
        /// </summary>
        public class NumHolesInspctedStat : BaseTombAdventureJournalTrackedStat
        {
            public NumHolesInspctedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/NumHolesInspctedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mNumHolesInspected);
                }
            }
            #endregion
        }

        /// <summary>
        /// Mummies defeated, raised by IncrementMummysDefeated.
        /// </summary>
        public class MummysDefeatedeStat : BaseTombAdventureJournalTrackedStat
        {
            public MummysDefeatedeStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/MummysDefeatedeStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mMummysDefeated);
                }
            }
            #endregion
        }

        /// <summary>
        /// Switches stood upon, raised by IncrementSwitchesStoodUpon.
        /// </summary>
        public class SwitchesStoodUponStat : BaseTombAdventureJournalTrackedStat
        {
            public SwitchesStoodUponStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/SwitchesStoodUponStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mSwitchesStoodUpon);
                }
            }
            #endregion
        }

        /// <summary>
        /// Dive wells explored. The same count decides WellSpelunkerLifetimeOpp through
        /// IsWellSpelunker.
        /// </summary>
        public class DiveWellsExploredStat : BaseTombAdventureJournalTrackedStat
        {
            public DiveWellsExploredStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/DiveWellsExploredStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mDiveWellsExplored);
                }
            }
            #endregion
        }

        /// <summary>
        /// Dried food consumed, raised by IncrementDriedFoodConsumed.
        /// </summary>
        public class DriedFoodConsumedStat : BaseTombAdventureJournalTrackedStat
        {
            public DriedFoodConsumedStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/DriedFoodConsumedStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mDriedFoodConsumed);
                }
            }
            #endregion
        }

        /// <summary>
        /// Tomb rooms explored, raised by IncrementTombRoomsExplored.
        /// </summary>
        public class TombRoomsExploredStat : BaseTombAdventureJournalTrackedStat
        {
            public TombRoomsExploredStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/TombRoomsExploredStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mTombRoomsExplored);
                }
            }
            #endregion
        }

        /// <summary>
        /// Tombs explored while the current world is China. AddExploredTomb chooses this counter
        /// from GameUtils.GetCurrentWorld.
        /// </summary>
        public class TombsExploredInChinaStat : BaseTombAdventureJournalTrackedStat
        {
            public TombsExploredInChinaStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/TombsExploredInChinaStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mTombsExploredInChina);
                }
            }
            #endregion
        }

        /// <summary>
        /// Tombs explored while the current world is Egypt.
        /// </summary>
        public class TombsExploredInEgyptStat : BaseTombAdventureJournalTrackedStat
        {
            public TombsExploredInEgyptStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/TombsExploredInEgyptStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mTombsExploredInEgypt);
                }
            }
            #endregion
        }

        /// <summary>
        /// Tombs explored while the current world is France.
        /// </summary>
        public class TombsExploredInFranceStat : BaseTombAdventureJournalTrackedStat
        {
            public TombsExploredInFranceStat(TombStatTracking stats)
                : base(stats)
            { }


            #region IAdventureTrackedStat
            public override string Description
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/TombsExploredInFranceStat:Description");
                }
            }

            public override string Value
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:NumberAsString", mStats.mTombsExploredInFrance);
                }
            }
            #endregion
        }

        #region Lifetime Opoortunities
        /// <summary>
        /// Lifetime opportunity for clearing rubble. Completed is not stored. It is worked out from
        /// the live count against the tunable threshold on every read. Only the IsNew flag lives in
        /// the tracker, so that flag is saved with the other fields.
        /// </summary>
        public class RubbleExcavatorLifetimeOpp : ILifetimeOpportunity
        {
            protected TombStatTracking mStats;


            public RubbleExcavatorLifetimeOpp(TombStatTracking stats)
            {
                mStats = stats;
            }


            #region ILifetimeOpportunity
            public string Title
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/RubbleExcavatorLifetimeOpp:Title");
                }
            }

            public bool Completed
            {
                get
                {
                    // Delegates to IsRubbleExcavator, so raising the threshold tunable can turn a
                    // completed opportunity back to incomplete.
                    return mStats.IsRubbleExcavator;
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Format arguments are the pile threshold, the speed-up as a percentage, and
                    // the owner. With the defaults that is 10 and 25.
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/RubbleExcavatorLifetimeOpp:RewardDescription", kRubbleExcavationRequierementForLifetimeOpp, kRubbleExcavatorRewardSpeedUpMultiplier*100.0f, mStats.mOwner);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    // Takes the same three arguments as RewardDescription, so both texts always
                    // quote matching numbers.
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/RubbleExcavatorLifetimeOpp:AchievedDescription", kRubbleExcavationRequierementForLifetimeOpp, kRubbleExcavatorRewardSpeedUpMultiplier * 100.0f, mStats.mOwner);
                }
            }

            /// <summary>
            /// The setter writes through to mRubbleExcavatorIsNew on the tracker rather than to
            /// this object. Because this wrapper is rebuilt by InitForUI, only the tracker's field
            /// survives export and import.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mStats.mRubbleExcavatorIsNew;
                }
                set
                {
                    mStats.mRubbleExcavatorIsNew = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Lifetime opportunity for exploring dive wells. Completed is computed from
        /// mDiveWellsExplored at read time, and the IsNew flag is stored on the tracker.
        /// </summary>
        public class WellSpelunkerLifetimeOpp : ILifetimeOpportunity
        {
            protected TombStatTracking mStats;


            public WellSpelunkerLifetimeOpp(TombStatTracking stats)
            {
                mStats = stats;
            }


            #region ILifetimeOpportunity
            public string Title
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/WellSpelunkerLifetimeOpp:Title");
                }
            }

            public bool Completed
            {
                get
                {
                    return mStats.IsWellSpelunker;
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Format arguments are the well threshold and the multiplier as a percentage,
                    // 10 and 80 by default, plus the owner.
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/WellSpelunkerLifetimeOpp:RewardDescription", kWellExploredRequirementForLifetimeOpp, kWellSpelunkerSpeedUpMultiplier * 100.0f, mStats.mOwner);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/WellSpelunkerLifetimeOpp:AchievedDescription", kWellExploredRequirementForLifetimeOpp, kWellSpelunkerSpeedUpMultiplier * 100.0f, mStats.mOwner);
                }
            }

            /// <summary>
            /// Backed by mWellExplorerIsNew, which is exported under kWellExplorerIsNewExportKey.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mStats.mWellExplorerIsNew;
                }
                set
                {
                    mStats.mWellExplorerIsNew = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Lifetime opportunity for disarming traps. Completed follows IsHazmatSim and reads
        /// mNumTrapsDisarmed live.
        /// </summary>
        public class HazmatSimLifetimeOpp : ILifetimeOpportunity
        {
            protected TombStatTracking mStats;


            public HazmatSimLifetimeOpp(TombStatTracking stats)
            {
                mStats = stats;
            }


            #region ILifetimeOpportunity
            public string Title
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/HazmatSimLifetimeOpp:Title");
                }
            }

            public bool Completed
            {
                get
                {
                    return mStats.IsHazmatSim;
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Format arguments are the disarm threshold and the trap multiplier as a
                    // percentage, 10 and 80 by default, plus the owner.
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/HazmatSimLifetimeOpp:RewardDescription", kDisarmRequirementForHazmatLifetimeOpp, kHazmatSimSetOffTrapMultiplier * 100.0f, mStats.mOwner);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/TombStatTracking/AdventureJournalTombStatsPageInfoClass/HazmatSimLifetimeOpp:AchievedDescription", kDisarmRequirementForHazmatLifetimeOpp, kHazmatSimSetOffTrapMultiplier * 100.0f, mStats.mOwner);
                }
            }

            /// <summary>
            /// Backed by mHazmatSimIsNew. It starts true and is read back as true when the import
            /// stream lacks its key.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mStats.mHazmatSimIsNew;
                }
                set
                {
                    mStats.mHazmatSimIsNew = value;
                }
            }
            #endregion
        }
        #endregion

        #region Export constants

        /// <summary>
        /// Each stored field has its own key here. ExportContent and ImportContent must use the
        /// same constant for a field, and the keys must stay distinct so that each read finds its
        /// own field's value. Changing a key would make data written under the old one load as the
        /// default.
        /// </summary>
        const uint kNumTreasuresOpenedExportKey = 144864227u;
        const uint kNumTrapsDisarmedExportKey = 144864228u;
        const uint kNumCrescentKeysUsedExportKey = 144864229u;
        const uint kNumHeartKeysUsedExportKey = 144864230u;
        const uint kNumStarKeysUsedExportKey = 144864231u;
        const uint kNumNamedKeysUsedExportKey = 144864232u;
        const uint kNumSkeletonKeysUsedExportKey = 144864233u;

        /// <summary>
        /// Keys for the torched, soaked and cursed counters, each paired with a matching write and
        /// read below.
        /// </summary>
        const uint kNumTimesTorchedExportKey = 144865819u;
        const uint kNumTimesSoakedExportKey = 144865820u;
        const uint kNumTimesCursedExportKey = 144865822u;

        /// <summary>
        /// The fear key is written and read with the float calls. Every other counter key uses the
        /// Int32 calls.
        /// </summary>
        const uint kFearTimeExportKey = 144881815u;
        const uint kNumRubblePilesClearedExportKey = 144881816u;
        const uint kMummySnacksEatenExportKey = 144881817u;
        const uint kNumShowersInACanUsedExportKey = 144881818u;
        const uint kAncientCoinsCollectedExportKey = 144881819u;
        const uint kNumEscapeDustUsedExportKey = 144881820u;

        const uint kNumHolesInspectedExportKey = 144931331u;
        const uint kMummysDefeatedExportKey = 144932820u;
        const uint kSwitchesStoodUponExportKey = 144933381u;
        const uint kDiveWellsExploredExportKey = 144933382u;
        const uint kDriedFoodConsumedExportKey = 144933383u;
        const uint kTombRoomsExploredExportKey = 144933384u;

        /// <summary>
        /// Keys for the three per-world tomb counters filled by AddExploredTomb.
        /// </summary>
        const uint kTombsExploredInChinaExportKey = 3830011993u;
        const uint kTombsExploredInEgyptExportKey = 3586409317u;
        const uint kTombsExploredInFranceExportKey = 3710773153u;

        /// <summary>
        /// Keys for the three IsNew flags. These are the only bool entries in the stream.
        /// </summary>
        const uint kRubbleExcavatorIsNewExportKey = 144940185u;
        const uint kWellExplorerIsNewExportKey = 144940186u;
        const uint kHazmatSimIsNewExportKey = 144940187u;
        #endregion

        #region is new/opp test
        /// <summary>
        /// Sum of the five key counters, recomputed on each read with no field behind it. For that
        /// reason it has no export key, and importing the five parts restores it.
        /// </summary>
        int mNumAllKeysUsed
        {
            get
            {
                return (mNumCrescentKeysUsed +
                        mNumHeartKeysUsed +
                        mNumStarKeysUsed +
                        mNumNamedKeysUsed +
                        mNumSkeletonKeysUsed);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only views for outside code. These counters change only through the increment
        /// methods in this class and through ImportContent.
        /// </summary>
        public int NumberOfRubblePilesCleared
        {
            get
            {
                return mNumRubblePilesCleared;
            }
        }

        public int TombsExploredInChina
        {
            get
            {
                return mTombsExploredInChina;
            }
        }

        public int TombsExploredInEgypt
        {
            get
            {
                return mTombsExploredInEgypt;
            }
        }

        public int TombsExploredInFrance
        {
            get
            {
                return mTombsExploredInFrance;
            }
        }


        #endregion

        #region Data
        /// <summary>
        /// Every counter starts at zero on construction. ImportContent falls back to zero for any
        /// key missing from the stream, so fresh and imported trackers begin alike.
        /// </summary>
        int mNumTreasuresOpened = 0;
        int mNumTrapsDisarmed = 0;
        int mNumCrescentKeysUsed = 0;
        int mNumHeartKeysUsed = 0;
        int mNumStarKeysUsed = 0;
        int mNumNamedKeysUsed = 0;
        int mNumSkeletonKeysUsed = 0;
        int mNumTimesTorched = 0;
        int mNumTimesSoaked = 0;
        int mNumTimesCursed = 0;
        /// <summary>
        /// Accumulated fear hours, as passed to IncrementFearTime. The journal row adds any running
        /// Fear buff time on top when it is displayed.
        /// </summary>
        float mFearTime = 0;
        int mMummySnacksEaten = 0;
        int mNumShowersInACanUsed = 0;
        int mAncientCoinsCollected = 0;
        int mNumEscapeDustUsed = 0;
        int mNumRubblePilesCleared = 0;
        int mNumHolesInspected = 0;
        int mMummysDefeated = 0;
        int mSwitchesStoodUpon = 0;
        int mDiveWellsExplored = 0;
        int mDriedFoodConsumed = 0;
        int mTombRoomsExplored = 0;
        int mTombsExploredInChina = 0;
        int mTombsExploredInEgypt = 0;
        int mTombsExploredInFrance = 0;

        /// <summary>
        /// The flags start true, and ImportContent uses true as the fallback, so a tracker without
        /// saved flags treats all three opportunities as new.
        /// </summary>
        bool mRubbleExcavatorIsNew = true;
        bool mWellExplorerIsNew = true;
        bool mHazmatSimIsNew = true;
        #endregion

        #region construction
        /// <summary>
        /// Parameterless form. It is protected, so outside code creates trackers through the
        /// SimDescription overload.
        /// </summary>
        protected TombStatTracking()
        {}


        /// <summary>
        /// Passes the owner to the base class. The inherited mOwner read by FearTimeStat and by the
        /// opportunity descriptions comes from there.
        /// </summary>
        public TombStatTracking(SimDescription s)
            : base(s)
        {}


        /// <summary>
        /// Runs the base setup, then appends one row object per counter and three opportunity
        /// objects to the inherited collections, in the order written. Each object is given this
        /// tracker and reads its fields later, so no values are copied at this point.
        /// </summary>
        public override void InitForUI()
        {
            base.InitForUI();
            mStats.Add(new NumTreasureChestsOpenedStat(this));
            mStats.Add(new NumTrapsDisarmedStat(this));
            mStats.Add(new NumCrescentKeysUsedStat(this));
            mStats.Add(new NumHeartKeysUsedStat(this));
            mStats.Add(new NumNamedKeysUsedStat(this));
            mStats.Add(new NumStarKeysUsedStat(this));
            mStats.Add(new NumSkeletonKeysUsedStat(this));
            mStats.Add(new NumAllKeysUsedStat(this));

            mStats.Add(new NumTimesTorchedStat(this));
            mStats.Add(new NumTimesSoakedStat(this));
            mStats.Add(new NumTimesCursedStat(this));

            mStats.Add(new FearTimeStat(this));
            mStats.Add(new NumShowersInACanUsedStat(this));
            mStats.Add(new NumMummySnacksEatenStat(this));
            mStats.Add(new AncientCoinsCollectedStat(this));
            mStats.Add(new NumEscapeDustUsedStat(this));
            mStats.Add(new NumRubblePilesClearedStat(this));

            mStats.Add(new NumHolesInspctedStat(this));
            mStats.Add(new MummysDefeatedeStat(this));
            mStats.Add(new SwitchesStoodUponStat(this));
            mStats.Add(new DiveWellsExploredStat(this));
            mStats.Add(new DriedFoodConsumedStat(this));
            mStats.Add(new TombRoomsExploredStat(this));

            mStats.Add(new TombsExploredInChinaStat(this));
            mStats.Add(new TombsExploredInEgyptStat(this));
            mStats.Add(new TombsExploredInFranceStat(this));

            //lifetimeopps
            mLifetimeOppportunities.Add(new RubbleExcavatorLifetimeOpp(this));
            mLifetimeOppportunities.Add(new WellSpelunkerLifetimeOpp(this));
            // The three opportunity objects match the three Is properties, each paired with its
            // own IsNew flag.
            mLifetimeOppportunities.Add(new HazmatSimLifetimeOpp(this));
        }
        #endregion

        #region test lifepoints
        /// <summary>
        /// True once the cleared-pile count reaches the threshold. With the default of 10, 9 piles
        /// gives false and 10 gives true. The tunable is read on each call, not cached.
        /// </summary>
        public bool IsRubbleExcavator
        {
            get
            {
                return mNumRubblePilesCleared >= kRubbleExcavationRequierementForLifetimeOpp;
            }
        }


        /// <summary>
        /// True once explored wells reach kWellExploredRequirementForLifetimeOpp.
        /// </summary>
        public bool IsWellSpelunker
        {
            get
            {
                return mDiveWellsExplored >= kWellExploredRequirementForLifetimeOpp;
            }
        }


        /// <summary>
        /// True once disarmed traps reach kDisarmRequirementForHazmatLifetimeOpp.
        /// </summary>
        public bool IsHazmatSim
        {
            get
            {
                return mNumTrapsDisarmed >= kDisarmRequirementForHazmatLifetimeOpp;
            }      
        }

        #endregion

        #region increment counters

        #region conditional
        /// <summary>
        /// Most increment methods raise their counter by one and nothing else. Only the well, trap
        /// and rubble methods go on to call TestForNewLifetimeOpp.
        /// </summary>
        public void IncrementSwitchesStoodUpon()
        {
            mSwitchesStoodUpon++;
        }

        /// <summary>
        /// The increment comes before TestForNewLifetimeOpp, so the test sees the new count.
        /// Reversing the order would let the tenth well pass without the test noticing the
        /// threshold until the next call.
        /// </summary>
        public void IncrementDiveWellsExplored()
        {
            mDiveWellsExplored++;
            TestForNewLifetimeOpp();
        }

        public void IncrementDriedFoodConsumed()
        {
            mDriedFoodConsumed++;
        }
        public void IncrementTombRoomsExplored()
        {
            mTombRoomsExplored++;
        }

        public void IncrementMummysDefeated()
        {
            mMummysDefeated++;
        }
        public void IncrementHolesInspected()
        {
            mNumHolesInspected++;
        }

        public void IncrementTreasuresOpened()
        {
            mNumTreasuresOpened++;
        }

        /// <summary>
        /// Increments before testing, for the same reason as the well counter. The tenth disarm is
        /// the one that meets the default hazmat threshold.
        /// </summary>
        public void IncrementTrapsDisarmed()
        {
            mNumTrapsDisarmed++;
            TestForNewLifetimeOpp();
        }

        public void IncrementTimesTorched()
        {
            mNumTimesTorched++;
        }

        public void IncrementTimesSoaked()
        {
            mNumTimesSoaked++;
        }

        public void IncrementTimesCursed()
        {
            mNumTimesCursed++;
        }

        /// <summary>
        /// Adds p exactly as given, with no check on its sign or size. Callers pass the amount of
        /// fear time to bank.
        /// </summary>
        public void IncrementFearTime(float p)
        {
            mFearTime += p;
        }

        public void IncrementMummySnacksEaten()
        {
            mMummySnacksEaten++;
        }

        public void IncrementNumberShowersInACanUsed()
        {
            mNumShowersInACanUsed++;
        }

        /// <summary>
        /// Adds delta as given rather than one, so a single pickup of several coins is recorded in
        /// one call.
        /// </summary>
        public void IncrementAncientCoinsCollected(int delta)
        {
            mAncientCoinsCollected += delta;
        }
        public void IncrementNumEscapeDustUsed()
        {
            mNumEscapeDustUsed++;
        }

        /// <summary>
        /// Increments before testing, so the tenth pile meets the default excavator threshold
        /// during this same call.
        /// </summary>
        public void IncrementNumRubblePilesCleared()
        {
            mNumRubblePilesCleared++;
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// The skeleton flag is checked first and overrides the shape. For example, Heart with
        /// wasSkeletonKey true raises only the skeleton count. A non-skeleton shape with no case
        /// below changes no counter at all.
        /// </summary>
        public void KeyUsed(Sims3.Gameplay.Objects.KeystoneMaker.Shape shape, bool wasSkeletonKey)
        {
            if (wasSkeletonKey)
                mNumSkeletonKeysUsed++;
            else
            {
                switch (shape)
                {
                    case Sims3.Gameplay.Objects.KeystoneMaker.Shape.Crescent:
                        mNumCrescentKeysUsed++;
                        break;
                    case Sims3.Gameplay.Objects.KeystoneMaker.Shape.Heart:
                        mNumHeartKeysUsed++;
                        break;
                    case Sims3.Gameplay.Objects.KeystoneMaker.Shape.Named:
                        mNumNamedKeysUsed++;
                        break;
                    case Sims3.Gameplay.Objects.KeystoneMaker.Shape.Star:
                        mNumStarKeysUsed++;
                        break;
                }
            }
        }

        /// <summary>
        /// The counter is chosen by the world the game is in when this is called, not by any
        /// argument. In any world other than the three listed, no counter changes.
        /// </summary>
        public void AddExploredTomb()
        {
            switch (GameUtils.GetCurrentWorld())
            {
                case WorldName.China:
                    mTombsExploredInChina++;
                    break;
                case WorldName.Egypt:
                    mTombsExploredInEgypt++;
                    break;
                case WorldName.France:
                    mTombsExploredInFrance++;
                    break;
            }
        }
        #endregion
        #endregion

        #region IExportableContent
        /// <summary>
        /// Writes each stored field under its key, then defers to the base class and returns its
        /// result. mNumAllKeysUsed is not written because it is rebuilt from the five key counters.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kNumTreasuresOpenedExportKey, this.mNumTreasuresOpened);
            writer.WriteInt32(kNumTrapsDisarmedExportKey, this.mNumTrapsDisarmed);
            writer.WriteInt32(kNumCrescentKeysUsedExportKey, this.mNumCrescentKeysUsed);
            writer.WriteInt32(kNumHeartKeysUsedExportKey, this.mNumHeartKeysUsed);
            writer.WriteInt32(kNumStarKeysUsedExportKey, this.mNumStarKeysUsed);
            writer.WriteInt32(kNumNamedKeysUsedExportKey, this.mNumNamedKeysUsed);
            writer.WriteInt32(kNumSkeletonKeysUsedExportKey, this.mNumSkeletonKeysUsed);
            writer.WriteInt32(kNumTimesTorchedExportKey, this.mNumTimesTorched);
            writer.WriteInt32(kNumTimesSoakedExportKey, this.mNumTimesSoaked);
            writer.WriteInt32(kNumTimesCursedExportKey, this.mNumTimesCursed);
            // Only the stored fear total is written. Time from a Fear buff still active is added
            // at display time and is not part of this value.
            writer.WriteFloat(kFearTimeExportKey, this.mFearTime);
            writer.WriteInt32(kMummySnacksEatenExportKey, this.mMummySnacksEaten);
            writer.WriteInt32(kNumShowersInACanUsedExportKey, this.mNumShowersInACanUsed);
            writer.WriteInt32(kAncientCoinsCollectedExportKey, this.mAncientCoinsCollected);
            writer.WriteInt32(kNumEscapeDustUsedExportKey, this.mNumEscapeDustUsed);
            writer.WriteInt32(kNumRubblePilesClearedExportKey, this.mNumRubblePilesCleared);
            writer.WriteInt32(kNumHolesInspectedExportKey, this.mNumHolesInspected);
            writer.WriteInt32(kMummysDefeatedExportKey, this.mMummysDefeated);
            writer.WriteInt32(kSwitchesStoodUponExportKey, this.mSwitchesStoodUpon);
            writer.WriteInt32(kDiveWellsExploredExportKey, this.mDiveWellsExplored);
            writer.WriteInt32(kDriedFoodConsumedExportKey, this.mDriedFoodConsumed);
            writer.WriteInt32(kTombRoomsExploredExportKey, this.mTombRoomsExplored);
            // The IsNew flags are saved so that an opportunity already seen stays marked as seen
            // after a reload.
            writer.WriteBool(kRubbleExcavatorIsNewExportKey, this.mRubbleExcavatorIsNew);
            writer.WriteBool(kWellExplorerIsNewExportKey, this.mWellExplorerIsNew);
            writer.WriteBool(kHazmatSimIsNewExportKey, this.mHazmatSimIsNew);
            writer.WriteInt32(kTombsExploredInChinaExportKey, this.mTombsExploredInChina);
            writer.WriteInt32(kTombsExploredInEgyptExportKey, this.mTombsExploredInEgypt);
            writer.WriteInt32(kTombsExploredInFranceExportKey, this.mTombsExploredInFrance);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// Each read gives a fallback used when its key is absent: zero for counters and true for
        /// the IsNew flags, matching the field initializers. Nothing here calls
        /// TestForNewLifetimeOpp, but Completed is computed from the restored counts whenever it is
        /// read.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadInt32(kNumTreasuresOpenedExportKey, out this.mNumTreasuresOpened, 0);
            reader.ReadInt32(kNumTrapsDisarmedExportKey, out this.mNumTrapsDisarmed, 0);
            reader.ReadInt32(kNumCrescentKeysUsedExportKey, out this.mNumCrescentKeysUsed, 0);
            reader.ReadInt32(kNumHeartKeysUsedExportKey, out this.mNumHeartKeysUsed, 0);
            reader.ReadInt32(kNumStarKeysUsedExportKey, out this.mNumStarKeysUsed, 0);
            reader.ReadInt32(kNumNamedKeysUsedExportKey, out this.mNumNamedKeysUsed, 0);
            reader.ReadInt32(kNumSkeletonKeysUsedExportKey, out this.mNumSkeletonKeysUsed, 0);
            reader.ReadInt32(kNumTimesTorchedExportKey, out this.mNumTimesTorched, 0);
            reader.ReadInt32(kNumTimesSoakedExportKey, out this.mNumTimesSoaked, 0);
            reader.ReadInt32(kNumTimesCursedExportKey, out this.mNumTimesCursed, 0);
            // Read as a float to match the WriteFloat used for this key on export.
            reader.ReadFloat(kFearTimeExportKey, out this.mFearTime, 0);
            reader.ReadInt32(kMummySnacksEatenExportKey, out this.mMummySnacksEaten, 0);
            reader.ReadInt32(kNumShowersInACanUsedExportKey, out this.mNumShowersInACanUsed, 0);
            reader.ReadInt32(kAncientCoinsCollectedExportKey, out this.mAncientCoinsCollected, 0);
            reader.ReadInt32(kNumEscapeDustUsedExportKey, out this.mNumEscapeDustUsed, 0);
            reader.ReadInt32(kNumRubblePilesClearedExportKey, out this.mNumRubblePilesCleared, 0);
            reader.ReadInt32(kNumHolesInspectedExportKey, out this.mNumHolesInspected, 0);
            reader.ReadInt32(kMummysDefeatedExportKey, out this.mMummysDefeated, 0);
            reader.ReadInt32(kSwitchesStoodUponExportKey, out this.mSwitchesStoodUpon, 0);
            reader.ReadInt32(kDiveWellsExploredExportKey, out this.mDiveWellsExplored, 0);
            reader.ReadInt32(kDriedFoodConsumedExportKey, out this.mDriedFoodConsumed, 0);
            reader.ReadInt32(kTombRoomsExploredExportKey, out this.mTombRoomsExplored, 0);
            // A true fallback means an opportunity whose flag is missing from the stream is shown
            // as new.
            reader.ReadBool(kRubbleExcavatorIsNewExportKey, out this.mRubbleExcavatorIsNew, true);
            reader.ReadBool(kWellExplorerIsNewExportKey, out this.mWellExplorerIsNew, true);
            reader.ReadBool(kHazmatSimIsNewExportKey, out this.mHazmatSimIsNew, true);
            reader.ReadInt32(kTombsExploredInChinaExportKey, out this.mTombsExploredInChina, 0);
            reader.ReadInt32(kTombsExploredInEgyptExportKey, out this.mTombsExploredInEgypt, 0);
            reader.ReadInt32(kTombsExploredInFranceExportKey, out this.mTombsExploredInFrance, 0);

            // Base import runs after this class's fields are restored, and its result is returned
            // unchanged.
            return base.ImportContent(resKeyTable, objIdTable, reader);
        }
        #endregion

        #region UI
        /// <summary>
        /// Journal page for tomb statistics. It takes a Sim, reaches its SimDescription.TombStats,
        /// and passes that tracker to the shared StatTrackerUIPage base, so s and its
        /// SimDescription must not be null.
        /// </summary>
        public class AdventureJournalTombStatsPageInfoClass : StatTrackerUIPage, AdventureJournalDialog.IAdventureJournalTombStatsPageInfo
        {
            public AdventureJournalTombStatsPageInfoClass(Actors.Sim s)
                : base(s.SimDescription.TombStats)
            { }
        }
        #endregion
    }
}
