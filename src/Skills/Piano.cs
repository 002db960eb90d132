/*
 * Piano instrument skill built on BandSkill. It supplies the piano's composition lists, the clip
 * that marks an opportunity track, its prefix and names, and the localization key. ParseSkillData
 * fills the lists from skill data rows and splits them into master and normal tracks. Each row
 * also stores the venue types where the piece can be played. The rabbit-hole class sounds are set
 * up here too.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Skills
{
	public class Piano : BandSkill
	{
		#region Custom-made Functions & Properties
		#region Localizations
		private const string sLocalizationKey = "Gameplay/Skills/Piano";
		private new static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}
		#endregion
		#region Variables
		/// <summary>
		/// Static, so shared by every Piano instance. The MasterTracks and Tracks overrides return
		/// these lists, and parsing adds to them.
		/// </summary>
		public static List<Guitar.Composition> PianoCompositions = new List<Guitar.Composition>();
		public static List<Guitar.Composition> PianoMasterCompositions = new List<Guitar.Composition>();
		public const string kOpportunityAudioClip = "piano_masterd";
		#endregion
		#region Functions
		protected override List<Guitar.Composition> MasterTracks { get { return PianoMasterCompositions; } }
		protected override List<Guitar.Composition> Tracks { get { return PianoCompositions; } }
		/// <summary>
		/// A composition is the opportunity track when its audio clip equals kOpportunityAudioClip.
		/// </summary>
		protected override bool IsOpportunityTrack(Guitar.Composition comp)
		{
			return comp.AudioClip == kOpportunityAudioClip;
		}
		protected override string CompositionPrefix { get { return "piano"; } }
		protected override string MedatorInstanceNameForNpcObject { get { return "pianoKeyboard"; } }
		protected override ProductVersion MedatorInstanceProductVersionForNpcObject { get { return ProductVersion.EP3; } }
		/// <summary>
		/// Uses the female or male form of the text, depending on the skill owner.
		/// </summary>
		protected override string LocalizeSkillString(string name, params object[] parameters)
		{
			return Piano.LocalizeString(SkillOwner.IsFemale, name, parameters);
		}
		public override Type TypeOfInstrument
		{
			get { return typeof(IPiano); }
		}
		public override bool ParseSkillData(XmlDbTable skillData)
		{
			// A null table returns false and leaves the lists as they are. Otherwise every row
			// becomes one composition and the result is true, even when there are no rows.
			if (skillData != null)
			{
				foreach (XmlDbRow row in skillData.Rows)
				{
					string venuesString = row["AvailableVenues"];
					List<Lot.MetaAutonomyType> venuesList;
					// Reads the row's comma-separated AvailableVenues into Lot.MetaAutonomyType
					// values, passing None as the default value.
					ParserFunctions.TryParseCommaSeparatedList<Lot.MetaAutonomyType>(venuesString, out venuesList, Lot.MetaAutonomyType.None);

					// The table name serves as the instrument skill name key. The IsMaster flag
					// decides which of the two lists receives the composition.
					PianoComposition newComposition = new PianoComposition(skillData.Name, row["CompositionName"],
							row["AudioClipName"],
							ParserFunctions.ParseBool(row["IsMaster"]),
							venuesList);
					if (newComposition.IsMasterTrack)
					{
						MasterTracks.Add(newComposition);
					}
					else
					{
						Tracks.Add(newComposition);
					}
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// A guitar composition that also records the venue types where the piece is offered.
		/// </summary>
		public class PianoComposition : Guitar.Composition
		{
			public List<Lot.MetaAutonomyType> AvailableVenues = new List<Lot.MetaAutonomyType>();
			protected PianoComposition()
			{

			}
			public PianoComposition(string instrumentSkillNameKey, string nameKey, string audioClip, bool isMasterTrack, List<Lot.MetaAutonomyType> availableVenues) : base(instrumentSkillNameKey, nameKey, audioClip, isMasterTrack)
			{
				// Copies the parsed venue list into its own list rather than keeping the caller's.
				AvailableVenues.AddRange(availableVenues);
			}
		}
		#endregion
		#endregion

		public Piano(SkillNames guid)
			: base(guid)
		{
		}

		private Piano()
		{
		}

		/// <summary>
		/// Starts both sounds looping on the target object and hands them back through the ref
		/// parameters, so the caller holds the running sounds.
		/// </summary>
		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_school_piano_class_oneshot");
			classSound2.StartLoop();
		}
	}
}
