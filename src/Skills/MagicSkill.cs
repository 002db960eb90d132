/*
 * Defines the magic performer skill, giving it a fixed skill hash and helpers that look up strings
 * under its localization key.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Skills
{
	public class MagicSkill : PerformerSkills
	{
		public const string sLocalizationKey = "Gameplay/Skills/Magic";

		private const uint kHashMagicianSkill = 3016853068u;

		/// <summary>
		/// Prefixes the entry name with the key and a colon, so "Name" resolves as
		/// "Gameplay/Skills/Magic:Name".
		/// </summary>
		public static string LocalizeString (string name, params object[] parameters)
		{
			return Localization.LocalizeString ("Gameplay/Skills/Magic:" + name, parameters);
		}

		/// <summary>
		/// Same lookup, with the gendered form of the string chosen through isFemale.
		/// </summary>
		public static string LocalizeString (bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString (isFemale, "Gameplay/Skills/Magic:" + name, parameters);
		}

		public MagicSkill (SkillNames guid) : base(guid)
		{
		}

		private MagicSkill ()
		{
		}

		public override void OnSkillAddition (bool suppressTNS)
		{
			base.OnSkillAddition (suppressTNS);
		}

		public override uint GetSkillHash ()
		{
			return kHashMagicianSkill;
		}
	}
}
