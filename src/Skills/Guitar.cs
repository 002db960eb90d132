/*
 * Defines the guitar skill as a BandSkill subclass that supplies guitar-specific data to the
 * shared band logic: localization under its own key, the song lists, the instrument interface
 * type, name prefixes and rabbit-hole class sounds. Compositions are stored as persistable records
 * whose display name is localized at read time from their instrument and name key. The two static
 * lists are what the Tracks and MasterTracks overrides return, so every Guitar instance shares the
 * same song data.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Skills
{
    public class Guitar : BandSkill
    {
        #region Localization Hooks
        public const string sLocalizationKey = "Gameplay/Skills/Guitar";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Guitar.sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Guitar.sLocalizationKey + ":" + name, parameters);
        }

        protected override string LocalizeSkillString(string name, params object[] parameters)
        {
            // Passes the owning Sim's gender so the gendered form of the localized string is
            // chosen.
            return LocalizeString(SkillOwner.IsFemale, name, parameters);
        }

        #endregion

        #region Band Properties and Methods
        /// <summary>
        /// A song record carrying its instrument, localization name key, audio clip and whether it
        /// is a master track.
        /// </summary>
        [Persistable]
        public class Composition
        {
            string NameKey;

            public SkillNames InstrumentSkillNameKey;
            public string AudioClip;
            public Boolean IsMasterTrack;

            protected Composition()
            {
            }

            public Composition(String instrumentSkillNameKey, String nameKey, String audioClip, Boolean isMasterTrack)
            {
                // The instrument arrives as text and is converted to a SkillNames value here, so
                // the Name property can pick a prefix later.
                InstrumentSkillNameKey = SkillManager.sSkillEnumValues.ParseEnumValue(instrumentSkillNameKey);
                NameKey = nameKey;
                AudioClip = audioClip;
                IsMasterTrack = isMasterTrack;
            }

            public String Name
            {
                get
                {
                    string prefix;

                    // None shares the Guitar prefix; any other instrument falls to "INVALID", so a
                    // record for such an instrument localizes "INVALID" plus its name key.
                    switch (this.InstrumentSkillNameKey)
                    {
                        case SkillNames.None:
                        case SkillNames.Guitar:
                            prefix = "Gameplay/Excel/Skills/Guitar:";
                            break;
                        case SkillNames.BassGuitar:
                            prefix = "Gameplay/Excel/Skills/BassGuitar:";
                            break;
                        case SkillNames.Drums:
                            prefix = "Gameplay/Excel/Skills/Drums:";
                            break;
                        case SkillNames.Piano:
                            prefix = "Gameplay/Excel/Skills/Piano:";
                            break;
                        case SkillNames.LaserHarp:
                            prefix = "Gameplay/Excel/Skills/LaserHarp:";
                            break;
                        default:
                            prefix = "INVALID";
                            break;
                    }

                    // The key is built fresh on each read, so the name follows the current
                    // localization tables.
                    return Localization.LocalizeString(prefix + this.NameKey);
                }
            }
        }
        #endregion

        #region Song Data
        public const string kOpportunityAudioClip = "guitar_masterd";

        /// <summary>
        /// Both lists start empty and are static, so anything added to them is seen by every Guitar
        /// skill instance.
        /// </summary>
        public static List<Composition> GuitarCompositions = new List<Composition>();
        public static List<Composition> GuitarMasterCompositions = new List<Composition>();

        protected override List<Composition> MasterTracks
        {
            get
            {
                return GuitarMasterCompositions;
            }
        }

        protected override List<Composition> Tracks
        {
            get
            {
                return GuitarCompositions;
            }
        }

        protected override bool IsOpportunityTrack(Composition comp)
        {
            // Opportunity tracks are recognized only by an exact match of the audio clip string,
            // not by name or by the master flag.
            return (comp.AudioClip == kOpportunityAudioClip);
        }
        #endregion

        #region Constructors
        public Guitar(SkillNames guid)
            : base(guid)
        {
        }

        private Guitar()
            : base()
        {
        }
        #endregion

        #region Skill Methods
        public override Type TypeOfInstrument
        {
            get
            {
                return typeof(Sims3.Gameplay.Interfaces.IGuitar);
            }
        }

        protected override string CompositionPrefix
        {
            get { return "guitar"; }
        }

        protected override string MedatorInstanceNameForNpcObject
        {
            get { return "musicalInstrumentGuitar"; }
        }


        /// <summary>
        /// The two sounds are created and started here and handed back through the ref parameters,
        /// so the caller holds them afterwards.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
            classSound1.StartLoop();

            classSound2 = new ObjectSound(targetGuid, "rhole_school_guitar_class_oneshot");
            classSound2.StartLoop();
        }
        #endregion
    }
}
