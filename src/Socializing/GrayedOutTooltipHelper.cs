/*
 * Stores a gender flag, a localization key and one optional parameter so a greyed-out tooltip can
 * be built later. GetTooltip hands them to SocialInteractionA.LocalizeString and wraps the
 * parameter in a one-element array, even when it is null.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
	[Persistable]
	public class GrayedOutTooltipHelper
	{
		public readonly bool IsFemale;
		public readonly string Key;
		public readonly object Parameter;
		public GrayedOutTooltipHelper()
		{
		}
		public GrayedOutTooltipHelper(bool isFemale, string key, object parameter = null)
		{
			IsFemale = isFemale;
			Key = key;
			Parameter = parameter;
		}

		public string GetTooltip()
		{
			return SocialInteractionA.LocalizeString(IsFemale, Key, new object[] { Parameter });
		}
	}
}
