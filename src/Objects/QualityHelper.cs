/*
 * Maps the Quality enum to tooltip colours, localized names, comparisons and numeric forms.
 * GetQualityValue and GetQuality convert between a quality and a 0–1 float; GetBoostedQuality
 * shifts a quality while staying within 1–11. GetQualityAsUlong and GetQualityFromUlong round-trip
 * a quality through a ulong and keep Any distinct with a sentinel. The only shared state is the
 * colour table, filled once by the static constructor.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public static class QualityHelper
	{
		private const string sLocalizationKey = "Gameplay/Objects/Quality";

		/// <summary>
		/// Only the eleven graded qualities have entries, so indexing with Any or any other value
		/// throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<Quality, Color> sQualityToTooltipColorHash;

		static QualityHelper()
		{
			QualityHelper.sQualityToTooltipColorHash = new Dictionary<Quality, Color>();
			QualityHelper.sQualityToTooltipColorHash[Quality.Horrifying] = new Color(102, 51, 0);
			QualityHelper.sQualityToTooltipColorHash[Quality.Putrid] = new Color(153, 102, 51);
			QualityHelper.sQualityToTooltipColorHash[Quality.Foul] = new Color(102, 102, 51);
			QualityHelper.sQualityToTooltipColorHash[Quality.Bad] = new Color(128, 128, 0);
			QualityHelper.sQualityToTooltipColorHash[Quality.Neutral] = new Color(0, 0, 0);
			QualityHelper.sQualityToTooltipColorHash[Quality.Nice] = new Color(15, 179, 19);
			QualityHelper.sQualityToTooltipColorHash[Quality.VeryNice] = new Color(0, 175, 165);
			QualityHelper.sQualityToTooltipColorHash[Quality.Great] = new Color(0, 135, 191);
			QualityHelper.sQualityToTooltipColorHash[Quality.Excellent] = new Color(0, 42, 255);
			QualityHelper.sQualityToTooltipColorHash[Quality.Outstanding] = new Color(102, 0, 204);
			QualityHelper.sQualityToTooltipColorHash[Quality.Perfect] = new Color(204, 0, 204);
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			// The full key is built from a literal prefix joined to the entry name with a colon.
			return Localization.LocalizeString("Gameplay/Objects/Quality:" + name, parameters);
		}

		public static string GetQualityLocalizedString(Quality quality)
		{
			switch (quality)
			{
			case Quality.Horrifying:
				return QualityHelper.LocalizeString("QualityHorrifying", new object[0]);
			case Quality.Putrid:
				return QualityHelper.LocalizeString("QualityPutrid", new object[0]);
			case Quality.Foul:
				return QualityHelper.LocalizeString("QualityFoul", new object[0]);
			case Quality.Bad:
				return QualityHelper.LocalizeString("QualityBad", new object[0]);
			case Quality.Neutral:
				return QualityHelper.LocalizeString("QualityNeutral", new object[0]);
			case Quality.Nice:
				return QualityHelper.LocalizeString("QualityNice", new object[0]);
			case Quality.VeryNice:
				return QualityHelper.LocalizeString("QualityVeryNice", new object[0]);
			case Quality.Great:
				return QualityHelper.LocalizeString("QualityGreat", new object[0]);
			case Quality.Excellent:
				return QualityHelper.LocalizeString("QualityExcellent", new object[0]);
			case Quality.Outstanding:
				return QualityHelper.LocalizeString("QualityOutstanding", new object[0]);
			case Quality.Perfect:
				return QualityHelper.LocalizeString("QualityPerfect", new object[0]);
			}
			// Any value without a case, such as Any, falls through to this marker text.
			return "**** Unlocalized Quality ****";
		}

		public static bool ComparesTo(this Quality x, Quality y, QualityComparison comp)
		{
			// Enum CompareTo compares underlying values, so a higher numeric quality counts as
			// better; an unlisted comparison returns false.
			switch (comp)
			{
			case QualityComparison.Equal:
				return x.CompareTo(y) == 0;
			case QualityComparison.EqualOrBetter:
				return x.CompareTo(y) >= 0;
			case QualityComparison.EqualOrWorse:
				return x.CompareTo(y) <= 0;
			case QualityComparison.Worse:
				return x.CompareTo(y) < 0;
			case QualityComparison.Better:
				return x.CompareTo(y) > 0;
			default:
				return false;
			}
		}

		public static int GetQualityIndex(Quality quality)
		{
			return (int)quality - 1;
		}

		public static float GetQualityValue(Quality quality)
		{
			// Rescales the underlying value onto 0–1 in tenths: a value of 6 gives (6 − 1) / 10 =
			// 0.5.
			return ((float)quality - 1f) / 10f;
		}

		public static Quality GetQuality(float value)
		{
			// The input is clamped to 0–1 and mapped linearly so 0 gives 1 and 1 gives 11; the
			// float-to-enum cast truncates, so 0.95 gives 10.5 and then 10.
			return (Quality)MathHelpers.LinearInterpolate(0f, 1f, 1f, 11f, MathUtils.Clamp(value, 0f, 1f));
		}

		public static Quality GetBoostedQuality(Quality quality, int boost)
		{
			// Adds the boost to the underlying value and clamps to 1–11, so 9 boosted by 5 gives
			// 11, and 3 boosted by −4 gives 1.
			return (Quality)MathUtils.Clamp((int)(quality + boost), 1, 11);
		}

		public static ulong GetQualityAsUlong(Quality toConvert)
		{
			if (toConvert == Quality.Any)
			{
				return ulong.MaxValue;
			}
			// Other values are widened through long, so a negative underlying value wraps to a
			// very large ulong.
			return (ulong)((long)toConvert);
		}

		public static Quality GetQualityFromUlong(ulong toConvert)
		{
			// ulong.MaxValue is the sentinel GetQualityAsUlong writes for Any.
			if (toConvert == ulong.MaxValue)
			{
				return Quality.Any;
			}
			return (Quality)((long)toConvert);
		}
	}
}
