/*
 * Configures the bass guitar band skill by supplying the base BandSkill with its composition
 * lists, file prefix, NPC instrument instance and instrument interface type. It also picks the
 * opportunity track by audio clip, localizes its strings by the owner's gender, and starts two
 * looping sounds for the rabbit hole skill class.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using static Sims3.Gameplay.Skills.Guitar;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Skills
{
	public class BassGuitarSkill : BandSkill
	{
		public const string sLocalizationKey = "Gameplay/Skills/BassGuitar";

		public const string kOpportunityAudioClip = "bass_masterd";

		/// <summary>
		/// Shared static lists that the overrides below hand to the base class. They start empty
		/// and are filled elsewhere.
		/// </summary>
		public static List<Composition> BassGuitarCompositions = new List<Composition>();

		public static List<Composition> BassGuitarMasterCompositions = new List<Composition>();

		protected override List<Composition> MasterTracks => BassGuitarMasterCompositions;

		protected override List<Composition> Tracks => BassGuitarCompositions;

		protected override string CompositionPrefix => "bass";

		protected override string MedatorInstanceNameForNpcObject => "bassUprightTraditional";

		protected override ProductVersion MedatorInstanceProductVersionForNpcObject => ProductVersion.EP3;

        public override global::System.Type TypeOfInstrument => typeof(IBassGuitar);

        private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Skills/BassGuitar:" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Skills/BassGuitar:" + name, parameters);
		}

		/// <summary>
		/// Matches the clip against the same literal as kOpportunityAudioClip, so changing one
		/// without the other stops opportunity tracks being recognized.
		/// </summary>
		protected override bool IsOpportunityTrack(Composition comp)
		{
			if (comp.AudioClip == "bass_masterd")
			{
				return true;
			}
			return false;
		}

		public BassGuitarSkill(SkillNames guid)
			: base(guid)
		{
		}

		private BassGuitarSkill()
		{
		}
		/// <summary>
		/// Uses the gendered overload so localized text can differ by the skill owner's sex.
		/// </summary>
		protected override string LocalizeSkillString(string name, params object[] parameters)
		{
			return LocalizeString(SkillOwner.IsFemale, name, parameters);
		}

        /// <summary>
        /// Both sounds are created and looped here and handed back by ref, so the caller holds them
        /// and must stop them. The second one loops too, despite its oneshot name.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
			classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_school_bass_class_oneshot");
			classSound2.StartLoop();
		}
    }
}
