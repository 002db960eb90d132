/*
 * Loads tutorial lesson definitions from an XML table, decides whether a lesson's tip notification
 * may be shown, and records when it was. Whether a lesson is still needed is saved through
 * DeviceConfig as "lesson" plus the enum name (1 means needed, 0 means cleared). Cooldown times
 * live only in memory. ParseLessons must run first, because the reset and trigger paths read the
 * dictionaries it builds.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using TutorialetteData = Sims3.UI.TutorialetteDialog.TutorialetteData;
using TutorialettePage = Sims3.UI.TutorialetteDialog.TutorialettePage;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Tutorial
{
	/// <summary>
	/// Pairs a lesson's notification localization key with the product version its table row was
	/// valid for.
	/// </summary>
	public struct LessonTNSData
	{
		public string LessonTnsKey;
		public ProductVersion ProdVersion;

		public LessonTNSData(string lessonTnsKey, ProductVersion prodVersion)
		{
			this.LessonTnsKey = lessonTnsKey;
			this.ProdVersion = prodVersion;
		}
	}

	public static class Tutorialette
	{
		private const string kLocKeyPrefix = "Gameplay/Excel/Tutorial/Tutorialettes:";

		public static List<TutorialetteData> Tutorialettes;
		private static Dictionary<Lessons, LessonTNSData> sLessonTnsKeys;
		private static DateAndTime sGlobalCoolDownTime;
		private static Dictionary<Lessons, bool> sIgnoreGlobalCooldown;

		/// <summary>
		/// Marks every lesson except None as needed again and clears both cooldowns, so any lesson
		/// can fire at once.
		/// </summary>
		public static void ResetAllTutorialTipStatus()
		{
			string[] names = Enum.GetNames(typeof(Lessons));
			for (int i = 0; i < names.Length; i++)
			{
				string text = names[i];
				if (!(text == "None"))
				{
					DeviceConfig.SetProperty("lesson" + text, 1);
				}
			}
			DeviceConfig.SaveOptions();
			sLessonCoolDownTable.Clear();
			sGlobalCoolDownTime.Ticks = 0;
		}

		/// <summary>
		/// Lessons with a parsed entry are reset only when their version matches, and only those
		/// lose their cooldown. Lessons without an entry are reset whatever their version.
		/// </summary>
		public static void ResetTutorialTipStatus(ProductVersion version)
		{
			if (version == ProductVersion.BaseGame)
			{
				ResetAllTutorialTipStatus();
				return;
			}
			foreach (Lessons value in Enum.GetValues(typeof(Lessons)))
			{
				if (value != Lessons.None)
				{
					if (sLessonTnsKeys.ContainsKey(value))
					{
						if (sLessonTnsKeys[value].ProdVersion == version)
						{
							DeviceConfig.SetProperty("lesson" + value.ToString(), 1);
							sLessonCoolDownTable.Remove(value);
						}
					}
					else
					{
						DeviceConfig.SetProperty("lesson" + value.ToString(), 1);
					}
				}
			}
			DeviceConfig.SaveOptions();
			sGlobalCoolDownTime.Ticks = 0;
		}

		/// <summary>
		/// The "tutorial" command-line switch ("on" or "off", case-insensitive) overrides the
		/// EnableTutorial option. When neither is set, tips are enabled.
		/// </summary>
		public static bool AreTutorialTipsEnabled()
		{
			string text = CommandLine.FindSwitch("tutorial");
			if (String.Compare(text, "off", true) == 0)
			{
				return false;
			}
			if (String.Compare(text, "on", true) == 0)
			{
				return true;
			}
			uint num;
			if (OptionsModel.GetOptionSetting("EnableTutorial", out num))
			{
				return num != 0;
			}
			return true;
		}

		public static void ResetTutorialetteCoolDownTimer()
		{
			sGlobalCoolDownTime.Ticks = 0;
		}

		/// <summary>
		/// A row whose LessonKey parses starts a new lesson with a fresh page list. Later rows
		/// append pages to that most recent list. Page rows before the first lesson are dropped
		/// because pages is still null. A repeated LessonKey makes Dictionary.Add throw.
		/// </summary>
		public static void ParseLessons(XmlDbData data)
		{
			bool isMac = DeviceConfig.IsMac();
			XmlDbTable table;
			data.Tables.TryGetValue("Tutorialettes", out table);
			Tutorialettes = new List<TutorialetteData>();
			sIgnoreGlobalCooldown = new Dictionary<Lessons, bool>();
			List<TutorialettePage> pages = null;
			sLessonTnsKeys = new Dictionary<Lessons, LessonTNSData>();
			foreach (XmlDbRow row in table.Rows)
			{
				ProductVersion version2;
				row.TryGetEnum<ProductVersion>("EPValid", out version2, ProductVersion.BaseGame);
				if (GameUtils.IsInstalled(version2))
				{
					Lessons lesson2;
					if (!string.IsNullOrEmpty(row["LessonKey"]) && row.TryGetEnum<Lessons>("LessonKey", out lesson2, Lessons.None))
					{
						string key = kLocKeyPrefix + row["TnsKey"];
						LessonTNSData data2 = new LessonTNSData(key, version2);
						sLessonTnsKeys.Add(lesson2, data2);
						pages = new List<TutorialettePage>();
						Tutorialettes.Add(new TutorialetteData(kLocKeyPrefix + row["LessonName"], pages, (int)lesson2, (ulong)version2));
						sIgnoreGlobalCooldown.Add(lesson2, ParserFunctions.ParseBool(row["IgnoreGlobalCooldown"]));
					}
					if (pages != null)
					{
						string pageText;
						// On Mac, a non-empty PageTextMac replaces PageText for that page.
						if (isMac)
						{
							pageText = row["PageTextMac"];
							if (string.IsNullOrEmpty(pageText))
							{
								pageText = row["PageText"];
							}
						}
						else
						{
							pageText = row["PageText"];
						}
						pages.Add(new TutorialettePage(kLocKeyPrefix + pageText, row["PageImage"]));
					}
				}
			}
		}

		/// <summary>
		/// Nothing is shown during the intro tutorial, in edit-in-game mode, or in the "Play Flow"
		/// substate. IsValidLesson runs last because it stamps the cooldowns as a side effect.
		/// </summary>
		public static void TriggerLesson(Lessons lesson, Sim sim)
		{
			if (!IntroTutorial.IsRunning && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch && AreTutorialTipsEnabled())
			{
				InWorldSubState inWorldSubState = GameStates.GetInWorldSubState();
				if (inWorldSubState != null)
				{
					string stateName = inWorldSubState.StateName;
					if (!(stateName == "Play Flow"))
					{
						if (IsValidLesson(lesson, sim))
						{
							TutorialetteNotification.Show(sLessonTnsKeys[lesson].LessonTnsKey, (int)lesson);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the lesson as an int and stores 0, so IsLessonNeeded returns false until a reset.
		/// </summary>
		public static void ClearLesson(int tutorial)
		{
			Lessons value = (Lessons)tutorial;
			DeviceConfig.SetProperty("lesson" + value.ToString(), 0);
			DeviceConfig.SaveOptions();
		}

		public static bool IsLessonNeeded(Lessons lesson)
		{
			return DeviceConfig.GetProperty("lesson" + lesson.ToString(), 1) == 1;
		}

		/// <summary>
		/// A null sim passes the household check. Otherwise the sim must share the selected actor's
		/// household. Lessons missing from sLessonTnsKeys never pass. Returning true stamps the
		/// current time as both the global and that lesson's cooldown.
		/// </summary>
		private static bool IsValidLesson(Lessons lesson, Sim sim)
		{
			bool flag = false;
			if (sim != null)
			{
				Sim selectedActor = PlumbBob.SelectedActor;
				if (selectedActor != null && selectedActor.Household != null)
				{
					flag = selectedActor.Household == sim.Household;
				}
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				if (lesson == Lessons.InGameStore && DeviceConfig.IsMac())
				{
					return false;
				}
				bool flag2 = DeviceConfig.GetProperty("lesson" + lesson.ToString(), 1) == 1;
				if (flag2 && sLessonTnsKeys.ContainsKey(lesson))
				{
					bool value = false;
					// A lesson flagged IgnoreGlobalCooldown skips only this check. The per-lesson
					// cooldown below still applies.
					if (sIgnoreGlobalCooldown.TryGetValue(lesson, out value) && !value && SimClock.ElapsedTime(TimeUnit.Minutes, sGlobalCoolDownTime) < (float)IntroTutorial.kGlobalCoolDownSimMinutes)
					{
						return false;
					}
					DateAndTime t;
					if (sLessonCoolDownTable.TryGetValue(lesson, out t))
					{
						// The check is strictly greater than. For example, with a 60-minute limit,
						// a lesson last shown exactly 60 sim minutes ago is still refused.
						if (SimClock.ElapsedTime(TimeUnit.Minutes, t) > (float)IntroTutorial.kCoolDownSimMinutes)
						{
							sGlobalCoolDownTime = SimClock.CurrentTime();
							sLessonCoolDownTable[lesson] = sGlobalCoolDownTime;
							return true;
						}
					}
					else
					{
						sGlobalCoolDownTime = SimClock.CurrentTime();
						sLessonCoolDownTable.Add(lesson, sGlobalCoolDownTime);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reports whether the lesson has fired since the last reset that cleared it. The answer
		/// comes from the in-memory table only.
		/// </summary>
		public static bool HasLessonBeenTriggered(Lessons lesson)
		{
			DateAndTime t;
			if (sLessonCoolDownTable.TryGetValue(lesson, out t))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Holds the last sim time each lesson was shown. It is cleared on reset and not saved.
		/// </summary>
		private static Dictionary<Lessons, DateAndTime> sLessonCoolDownTable = new Dictionary<Lessons, DateAndTime>();
	}
} // Sims3.Gameplay.Tutorial
