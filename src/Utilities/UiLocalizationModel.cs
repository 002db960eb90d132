/*
 * Implements ILocalizationModel by forwarding each call to the static Localization class or
 * SimClockUtils, with no state of its own. Only two methods add logic. LocalizeRelativeTime wraps
 * the minutes in a RelativeTimeShort or RelativeTime object, which it passes as the sole token
 * parameter. FillInTokens maps its bool to LocGenderType.
 */
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
	public class UiLocalizationModel : ILocalizationModel
	{
		public string LocalizeString(bool[] isFemaleString, string entryKey, params object[] parameters)
		{
			return Localization.LocalizeString(isFemaleString, entryKey, parameters);
		}

		public string LocalizeString(bool isFemaleString, string entryKey, params object[] parameters)
		{
			return Localization.LocalizeString(isFemaleString, entryKey, parameters);
		}

		public string LocalizeString(ulong stringKey)
		{
			return Localization.LocalizeString(stringKey);
		}

		public string LocalizeString(string entryKey, params object[] parameters)
		{
			return Localization.LocalizeString(entryKey, parameters);
		}

		public string LocalizeRelativeTime(string entryKey, float relativeTimeInMinutes, bool shortVersion)
		{
			if (shortVersion) {
				// For example, 90 minutes with shortVersion true is passed as
				// RelativeTimeShort(90).
				return Localization.LocalizeString(entryKey, new object[]{new RelativeTimeShort(relativeTimeInMinutes)});
			}
			
			return Localization.LocalizeString(entryKey, new object[]{new RelativeTime(relativeTimeInMinutes)});
		}

		public string GetLocalizedTimeText(int hour, int min)
		{
			return SimClockUtils.GetText(hour, min);
		}

		public bool HasLocalizationString(string entryKey)
		{
			return Localization.HasLocalizationString(entryKey);
		}

		public bool HasLocalizationString(ulong entryKey)
		{
			return Localization.HasLocalizationString(entryKey);
		}

		public string FillInTokens(bool isFemale, string inString, params object[] parameters)
		{
			// true maps to Female and false to Male; the second argument is always passed as null.
			return Localization.FillInTokens(isFemale ? LocGenderType.Female : LocGenderType.Male, null, inString, parameters);
		}
	}
}
