/*
 * Supplies the laser harp's data to the shared band-skill logic. This covers its composition
 * lists, how an opportunity track is recognized, its composition prefix, the name and product
 * version used for the NPC instrument object, its instrument interface type, and gendered
 * localization. It also sets up looping class sounds for rabbit holes, and it can report whether
 * any sheet music for this skill is still unlearned.
 */
using System;
using Sims3.Gameplay.Utilities;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using static Sims3.Gameplay.Skills.Guitar;

namespace Sims3.Gameplay.Skills
{
    public class LaserHarpSkill : BandSkill
    {
        /// <summary>
        /// These lists are static, so every instance of this skill shares the same tracks.
        /// </summary>
        public static List<Composition> LaserHarpCompositions = new List<Composition>();
        public static List<Composition> LaserHarpMasterCompositions = new List<Composition>();

        public const string sLocalizationKey = "Gameplay/Skills/LaserHarp";
        public const string kOpportunityAudioClip = "laserharp_masterd";

        #region Localization
        /// <summary>
        /// Prefixes the key with the skill's localization path. For example, "Name" becomes
        /// "Gameplay/Skills/LaserHarp:Name".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same prefixing, but using the gendered form of the string.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion
        public LaserHarpSkill(SkillNames guid)
            : base(guid)
        {
        }

        private LaserHarpSkill()
        {
        }

        protected override List<Composition> MasterTracks
        {
            get
            {
                return LaserHarpMasterCompositions;
            }
        }

        protected override List<Composition> Tracks
        {
            get
            {
                return LaserHarpCompositions;
            }
        }

        /// <summary>
        /// Recognizes the opportunity track by its audio clip name alone.
        /// </summary>
        protected override bool IsOpportunityTrack(Composition comp)
        {
            return comp.AudioClip == kOpportunityAudioClip;
        }

        /// <summary>
        /// The prefix is "theremin", not a laser harp name, so compositions are matched under that
        /// prefix.
        /// </summary>
        protected override String CompositionPrefix
        {
            get
            {
                return "theremin";
            }
        }

        protected override String MedatorInstanceNameForNpcObject
        {
            get
            {
                return "harpLaser";
            }
        }

        /// <summary>
        /// Paired with the instance name above to identify the NPC's instrument object.
        /// </summary>
        protected override ProductVersion MedatorInstanceProductVersionForNpcObject
        {
            get
            {
                return ProductVersion.EP11;
            }
        }

        /// <summary>
        /// Picks the gendered text from the skill owner's sex.
        /// </summary>
        protected override string LocalizeSkillString(string name, params object[] parameters)
        {
            return LocalizeString(this.SkillOwner.IsFemale, name, parameters);
        }

        public override System.Type TypeOfInstrument
        {
            get
            {
                return typeof(ILaserHarp);
            }
        }

        /// <summary>
        /// Starts both class sounds as loops on the target object. The caller owns them through the
        /// ref parameters and has to stop them.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
            classSound1.StartLoop();

            classSound2 = new ObjectSound(targetGuid, "rhole_theater_future_lharp_class_oneshot");
            classSound2.StartLoop();
        }

        /// <summary>
        /// Scans all sheet music entries for one that belongs to this skill and whose composition
        /// is not yet in KnownCompositions. Returns false when the list is empty.
        /// </summary>
        public bool UnknownSheetMusicExists()
        {
            foreach (SheetMusicData data in BookData.SheetMusicDataList.Values)
            {
                if (data.SkillName == this.mSkillGuid && !this.KnownCompositions.Contains(data.Composition))
                {
                    return true;
                }
            }
            return false;
        }
    }

}
