/*
 * Tracks one sim's visa for one world: a level from 0 to kMaxVisaLevel and a cumulative point
 * total, saved with the game and exportable. The thresholds, level-up text keys, icon and effect
 * name live in shared non-persistent data that OnLoadFixup restores. UpdatePoints adds points,
 * raises the level past as many thresholds as the new total crosses, and calls LevelUpText for
 * each step. LevelUpText notifies a selectable sim, plays a sting and may attach a one-shot
 * effect. OnEffectFinishedEventHandler then lifts the thought balloon blocker that LevelUpText
 * set.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Visa
{
    #region Visa
    [Persistable]
    public class Visa : IHasGuid<WorldName>, IExportableContent
    {
        #region VisaTeleportData
        [Persistable]
        public class VisaTeleportData
        {
            public VisaDestinationPoint mDestinationPoint;

            public VisaTeleportData(VisaDestinationPoint destPoint)
            {
                mDestinationPoint = destPoint;
            }
        }
        #endregion

        #region Data

        /// <summary>
        /// World this visa belongs to; it also serves as the Guid key and the lookup key for the
        /// shared static data.
        /// </summary>
        protected WorldName mWorldName;

        protected SimDescription mVisaOwner;

        public int VisaLevel;
        public float VisaPoints;

        /// <summary>
        /// Shared per-world settings that are not saved; Clone and OnLoadFixup both hand out the
        /// same instance rather than a copy.
        /// </summary>
        protected NonPersistableVisaData mNonPersistableData;

        /// <summary>
        /// Effect currently shown for a level-up; it is matched against finished effects and
        /// cleared when it ends.
        /// </summary>
        Sims3.SimIFace.VisualEffect mGainEffect; 
        const string kVisaLevelUpSting = "sting_visa_level_up";
        const string kVisaLevelUpFinalSting = "sting_visa_level_up_final";
        public const int kMaxVisaLevel = 3;
        #endregion

        #region Localization

        private static readonly string sLocalizationKey = "Gameplay/Visa/Visa";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Visa.sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Visa.sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        public WorldName Guid
        {
            get { return mWorldName; }
            set { mWorldName = value; }
        }

        public SimDescription VisaOwner
        {
            get { return mVisaOwner; }
            set { mVisaOwner = value; }
        }

        public NonPersistableVisaData NonPersistableData
        {
            get { return mNonPersistableData; }
            set { mNonPersistableData = value; }
        }

        public int[] PointsForNextLevel
        {
            get { return mNonPersistableData.PointsForNextLevel; }
        }

        public string[] LevelUpStrings
        {
            get { return mNonPersistableData.LevelUpStrings; }
        }

        public string Icon
        {
            get { return mNonPersistableData.Icon; }
        }

        #region Const
        protected Visa()
        {
        }

        public Visa(WorldName guid)
        {
            mWorldName = guid;

            VisaLevel = 0;
            VisaPoints = 0;
        }
        #endregion
        #region Fixup
        /// <summary>
        /// The thresholds and strings are not saved, so this must run after loading and before
        /// points or progress are read. It returns false when VisaManager has no static entry for
        /// the world.
        /// </summary>
        public virtual bool OnLoadFixup()
        {
            Visa visa = VisaManager.GetStaticVisaData(mWorldName);

            if (visa != null)
            {
                mNonPersistableData = visa.mNonPersistableData;

                return true;
            }

            return false;
        }
        #endregion

        public Visa Clone(SimDescription simDesc)
        {
            // MemberwiseClone copies the level, points and world name and shares the
            // non-persistent data; only the owner is replaced.
            Visa visa = MemberwiseClone() as Visa;
            visa.VisaOwner = simDesc;
            return visa;
        }

        public bool UpdatePoints(float visaPoints)
        {
            bool leveledUp = false;

            // At the maximum level, no points are added and no tutorial lesson fires.
            if (VisaLevel >= kMaxVisaLevel)
            {
                return leveledUp;
            }

            // Adventurous sims get the tuning multiplier applied before the points are stored.
            if (VisaOwner.TraitManager.HasElement(TraitNames.Adventurous))
            {
                visaPoints *= TraitTuning.AdventurousVisaPointMultiplier;
            }

            VisaPoints += visaPoints;

            // Thresholds are cumulative totals indexed by the current level. With example
            // thresholds 100, 300 and 600, a sim at level 0 with 50 points who gains 300 reaches
            // 350 and climbs to level 2 in one call, seeing two level-up messages.
            while ((VisaLevel < kMaxVisaLevel) && (VisaPoints >= mNonPersistableData.PointsForNextLevel[VisaLevel]))
            {
                VisaLevel++;
                LevelUpText();
                leveledUp = true;
            }

            // The lesson is triggered on every call below the maximum, whether or not the level
            // changed.
            Tutorialette.TriggerLesson(Lessons.VisaLevel, mVisaOwner.CreatedSim);

            return leveledUp;
        }

        public float Progress
        {
            get
            {
                // Progress is the filled share of the current level's span. With example
                // thresholds 100 and 300, level 1 and 200 points give (200-100)/(300-100) = 0.5.
                // At level 0, the span starts from zero.
                if (VisaLevel != kMaxVisaLevel)
                {
                    int nextLevel = mNonPersistableData.PointsForNextLevel[VisaLevel];

                    if (VisaLevel > 0)
                    {
                        int lastLevel = mNonPersistableData.PointsForNextLevel[VisaLevel - 1];

                        return (float)(VisaPoints - lastLevel) / (float)(nextLevel - lastLevel);
                    }

                    return (float)VisaPoints / (float)nextLevel;
                }
                return 1f;
            }
        }

        private void LevelUpText()
        {
            // Called after VisaLevel has been raised, so level 1 reads LevelUpStrings[0].
            int level = VisaLevel - 1;

            string levelUpString = mNonPersistableData.LevelUpStrings[level];
            string unlocksText;

            // When the level has an unlock string, its localized text is added under the generic
            // level-up message after a blank line. Otherwise, only the generic message is shown.
            if (levelUpString != string.Empty)
            {
                string text = LocalizeString(mVisaOwner.IsFemale, "VisaLevelIncreasedDialogText", new object[]
                {
                    mVisaOwner,
                    VisaLevel
                });

                unlocksText = text + "\n\n" + Localization.LocalizeString(mVisaOwner.IsFemale, levelUpString, new object[]
                {
                    mVisaOwner
                });
            }
            else
            {
                unlocksText = LocalizeString(mVisaOwner.IsFemale, "VisaLevelIncreasedDialogText", new object[]
                {
                    mVisaOwner,
                    VisaLevel
                });
            }

            Sim sim = mVisaOwner.CreatedSim;

            // The notification, sting and effect happen only for an instantiated, selectable sim;
            // the level rises either way.
            if (sim != null && sim.IsSelectable)
            {
                string sting;
                if (VisaLevel == kMaxVisaLevel)
                {
                    sting = kVisaLevelUpFinalSting;
                }
                else
                {
                    sting = kVisaLevelUpSting;
                }


                StyledNotification.Format format = new StyledNotification.Format(unlocksText, ObjectGuid.InvalidObjectGuid, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);

                StyledNotification.Show(format, Icon);

                Audio.StartObjectSound(sim.ObjectId, sting, false);

                if (!string.IsNullOrEmpty(mNonPersistableData.BaseEffectName))
                {
                    // For a base name B at level 2, this gives B2Fx.
                    string effectName = mNonPersistableData.BaseEffectName + VisaLevel + "Fx";

                    // The balloon blocker stays until OnEffectFinishedEventHandler sees this
                    // effect end.
                    sim.ThoughtBalloonManager.AddBlocker(sim);
                    mGainEffect = Sims3.SimIFace.VisualEffect.Create(effectName);
                    // Removing before adding keeps a single subscription for this visa, even if it
                    // levels up again before the last effect finishes.
                    VisualEffect.OnEffectFinishedEventHandler -= new EventHandler(OnEffectFinishedEventHandler);
                    VisualEffect.OnEffectFinishedEventHandler += new EventHandler(OnEffectFinishedEventHandler);

                    mGainEffect.ParentTo(sim, Sim.FXJoints.HatGrip);
                    mGainEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition, true);
                }
            }
        }

        private void OnEffectFinishedEventHandler(object sender, EventArgs e)
        {
            VisualEffect.EffectFinishedEventArgs args = e as VisualEffect.EffectFinishedEventArgs;

            // The event fires for every finished effect, so only the one this visa started is
            // handled.
            if (mGainEffect.ObjectId == args.ObjectId)
            {
                Sim sim = VisaOwner.CreatedSim;

                if (sim != null)
                {
                    sim.ThoughtBalloonManager.RemoveBlocker(sim);
                }

                VisualEffect.OnEffectFinishedEventHandler -= new EventHandler(OnEffectFinishedEventHandler);
                mGainEffect = null;
            }
        }

        #region Interface IExportableContent

        const uint kHashVisaLevel = 0x8742A73;
        const uint kHashVisaPoints = 0x8742A7A;

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
        {
            // Only the level and points are written, each under its own fixed property key.
            writer.WriteInt32(kHashVisaLevel, VisaLevel);
            writer.WriteFloat(kHashVisaPoints, VisaPoints);
            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
        {
            // Missing keys read as level 0 and 0 points.
            reader.ReadInt32(kHashVisaLevel, out VisaLevel, 0);
            reader.ReadFloat(kHashVisaPoints, out VisaPoints, 0f);
            return true;
        }
        #endregion
    }
    #endregion
}
