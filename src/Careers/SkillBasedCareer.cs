/*
 * Runs careers that are driven by skill earnings. Money a Sim earns from the career's matching
 * skill is turned into career XP, and a weekly alarm pays the current stipend. At load time,
 * ParseSkillBasedCareers reads two spreadsheet tabs and groups level rows by career. For each
 * career it registers a SkillBasedCareerStaticData in the shared Occupation static map and adds a
 * template instance to CareerManager. Instances read that static data for icons, the matching
 * skill and the money-to-XP multiplier, so parsing must run first or those lookups fall back to
 * empty or zero results. A debug interaction lets the player pick one of the listed careers to
 * add.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Metadata;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Careers
{
	public class SkillBasedCareer : XpBasedCareer
	{
		/// <summary>
		/// Used to count how many whole thousands of earnings were crossed in one
		/// UpdateXpForEarningMoneyFromSkill call.
		/// </summary>
		const int kOneThousand = 1000;
		/// <summary>
		/// Property key under which mMoneyEarned is written by ExportContent and read back by
		/// ImportContent.
		/// </summary>
		const uint kMoneyEarned = 0x9C8770Fu;
		const string kSkillBasedCareerSpreadsheet = "SkillBasedCareers";
		/// <summary>
		/// These prefixes are prepended to the raw spreadsheet strings to build full localization
		/// keys for careers and for career levels.
		/// </summary>
		const string kLocalizationPathSkillBasedCareers = "Gameplay/Excel/SkillBasedCareers/SkillBasedCareers:";
		const string kLocalizationPathSkillBasedCareerLevels = "Gameplay/Excel/SkillBasedCareers/CareerLevels:";
		const string kSkillBasedCareerProductVersion = "ProductVersion";
		const string kSkillBasedCareerTabName = "SkillBasedCareers";
		const string kSkillBasedCareerColumnName = "SkilledProfession";
		const string kSkillBasedCareerSkillName = "Skill_Name";
		const string kSkillBasedCareerMinSkillLevel = "Minimum_Skill_Level";
		const string kSkillBasedCareerXPGainMultipler = "XP_Gain_Multiplier";
		const string kSkillBasedCareerHighestLevel = "Highest_Level";
		const string kSkillBasedCareerSpeechBalloon = "Speech_Balloon_Image";
		const string kSkillBasedCareerHUDIcon = "HUD_Icon";
		const string kSkillBasedCareerDreamsAndPromisesIcon = "Wishes_Icon";
		const string kSkillBasedCareerTextDescription = "Description_Text";
		const string kSkillBasedCareerTextOffer = "Offer_Text";
		/// <summary>
		/// Each kind of responsibility entry (text, short text, icon) is read for slots 1 through
		/// this count.
		/// </summary>
		const int kSkillBasedCareerNumberOfResponsibilities = 3;
		const string kCareerLevelTabName = "CareerLevels";
		const string kCareerLevel = "Level";
		const string kCareerLevelTitle = "Title";
		const string kCareerLevelStipend = "Stipend";
		const string kCareerLevelGoalXp = "Goal_XP";
		const string kCareerLevelReward = "Reward";
		const string kCareerLevelRewardText = "Reward_Text";
		const string kCareerLevelDescription = "Description";

		/// <summary>
		/// Money earned from the matching skill, held between 0 and 99999999; it is what
		/// TotalCareerMoneyEarned reports and what export writes.
		/// </summary>
		int mMoneyEarned;
		/// <summary>
		/// Sum of payments whose pay type is listed in ActiveCareer's pension pay types, counted
		/// only while this instance is the owner's current occupation.
		/// </summary>
		int mLifetimeEarningsForPensionCalculation;

		/// <summary>
		/// Not saved; SetAttributesForNewJob rebuilds it through SetupWeeklyStipendAlarm, and the
		/// alarm itself is registered as never persisted.
		/// </summary>
		[Persistable(false)]
		AlarmHandle mWeeklyStipendAlarm = AlarmHandle.kInvalidHandle;

		public SkillBasedCareer()
		{
		}

		/// <summary>
		/// ParseSkillBasedCareers calls this constructor through reflection to build the template
		/// instance for each career.
		/// </summary>
		public SkillBasedCareer(OccupationNames guid)
			: base(guid)
		{
		}

		public override Occupation Clone()
		{
			// MemberwiseClone makes a shallow copy, so reference-typed fields are shared with the
			// source while value fields, including the alarm handle, are copied.
			SkillBasedCareer skillBasedCareer = (SkillBasedCareer)MemberwiseClone();
			skillBasedCareer.AvailableInFutureWorld = true;

			return skillBasedCareer;
		}

		public override string CareerIcon
		{
			get
			{
				// Falls back to an empty icon name when no static data is registered for this
				// career.
				SkillBasedCareerStaticData occupationStaticDataForSkillBasedCareer = this.GetOccupationStaticDataForSkillBasedCareer();
				if (occupationStaticDataForSkillBasedCareer != null)
				{
					return occupationStaticDataForSkillBasedCareer.HUDIcon;
				}

				return String.Empty;
			}
		}

		/// <summary>
		/// Runs the base job setup, trims extra outfits and then arms the stipend alarm for the new
		/// job.
		/// </summary>
		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			base.RemoveAllExcessOccupationOutfits();
			this.SetupWeeklyStipendAlarm();
		}

		void SetupWeeklyStipendAlarm()
		{
			// Dropping the old handle before adding a new one keeps repeated setup calls from
			// leaving two stipend alarms for the same career.
			AlarmManager.Global.RemoveAlarm(mWeeklyStipendAlarm);

				// Scheduled for the stipend hour and day of the week defined on ActiveCareer, and
				// owned by the Sim's description.
				mWeeklyStipendAlarm = AlarmManager.Global.AddAlarmDay(ActiveCareer.ActiveCareer.kWeeklyStipendHour, ActiveCareer.ActiveCareer.kWeeklyStipendDayOfTheWeek,
					WeeklyStipendAlarmCallback, "Active Career: Weekly stipend.", AlarmType.NeverPersisted, (IAlarmOwner)OwnerDescription);
		}

		/// <summary>
		/// Checks run in this order: no pay in a vacation world, none within 24 game hours of
		/// hiring, and none when the stipend is not positive. For example, a Sim hired 10 hours
		/// before the alarm is skipped until the next one. Payment also needs an active household
		/// and ShouldShowNotification to be true, so the pay is tied to the notification being
		/// shown.
		/// </summary>
		void WeeklyStipendAlarmCallback()
		{
			if (GameUtils.GetCurrentWorldType() == WorldType.Vacation)
			{
				return;
			}

			if (SimClock.ElapsedTime(TimeUnit.Hours, mDateHired) < 24f)
			{
				return;
			}

			if (PayPerHourOrStipend <= 0.0)
			{
				return;
			}

			CAS.Household activeHousehold = CAS.Household.ActiveHousehold;
			if (activeHousehold != null)
			{
				if (ShouldShowNotification())
				{

					// The cast drops the fraction, so a stipend of 250.9 pays 250.
					int weeklyStipendPay = (int)PayPerHourOrStipend;

					// Pay the weekly stipend
					PayOwnerSim(weeklyStipendPay, GotPaidEvent.PayType.kCareerNormalPay);

					// Display the weekly stipend notification
					OwnerSim.ShowTNSIfSelectable(TNSNames.PayWeeklyStipendForActiveCareer, null, null, null, OwnerDescription.IsFemale,
					OwnerDescription.IsFemale, new object[] 
				{
					OwnerDescription,
					weeklyStipendPay
				});

					// Create and display the weekly stipend headline effect
					ShowWeeklyStipendEffect(OwnerSim, Guid, weeklyStipendPay);
				}
			}
		}

		/// <summary>
		/// Pays through the base class, then adds the amount to MoneyEarnedDuringWorkDay and, when
		/// there is an owner, sends a self-employment earnings event. The pension total grows only
		/// when this instance is the owner's occupation and the pay type is in the pension list.
		/// The break stops the loop after the first match, so a type listed twice is still counted
		/// once.
		/// </summary>
		public override void PayOwnerSim(int amount, GotPaidEvent.PayType payType)
		{
			base.PayOwnerSim(amount, payType);
			MoneyEarnedDuringWorkDay += amount;

			if (OwnerSim != null)
			{
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedMoneyFromSelfEployment, OwnerSim, null, amount));

				if (OwnerSim.Occupation == this)
				{
					foreach (GotPaidEvent.PayType payTypeThatCountsTowardsPensionEarnings in ActiveCareer.ActiveCareer.kPayTypesThatCountTowardsPensionEarnings)
					{
						if (payType == payTypeThatCountsTowardsPensionEarnings)
						{
							mLifetimeEarningsForPensionCalculation += amount;
							break;
						}
					}
				}
			}
		}

		protected override string GetOccupationJoiningTnsTextPrefix()
		{
			SkillBasedCareerStaticData occupationStaticDataForSkillBasedCareer = this.GetOccupationStaticDataForSkillBasedCareer();
			// Uses the gendered offer text from static data, or an empty prefix when none is
			// registered.
			return (occupationStaticDataForSkillBasedCareer != null) ? Localization.LocalizeString(OwnerDescription.IsFemale, occupationStaticDataForSkillBasedCareer.CareerOfferLocalizationKey, new object[0]) : String.Empty;
		}

		protected override bool AppendLevelDescriptionInTns
		{
			get
			{
				// A joining notice at level 1 leaves out the level description; higher levels
				// append it.
				return mLevel > 1;
			}
		}

		/// <summary>
		/// These careers have no schedule, so the wake-up time is never reached, the Sim is never
		/// expected at work and never counts as missing work.
		/// </summary>
		public override float HoursUntilWakeupTime
		{
			get
			{
				return float.MaxValue;
			}
		}

		public override bool ShouldBeAtWork()
		{
			return false;
		}

		/// <summary>
		/// No pension is paid: there are no pension days and the amount is zero.
		/// </summary>
		public override DaysOfTheWeek PensionPayDays
		{
			get
			{
				return DaysOfTheWeek.None;
			}
		}

		public override int PensionAmount()
		{
			return 0;
		}

		public override int TotalCareerMoneyEarned()
		{
			return mMoneyEarned;
		}

		/// <summary>
		/// Converts the XP still needed into money by dividing by the money-to-XP multiplier. For
		/// example, a goal of 5000 XP with mXp 3800 and a multiplier of 2 gives 600. The int cast
		/// truncates, and the result is 0 when no static data exists.
		/// </summary>
		public override int MoneyTargetToNextCareerLevel()
		{
			SkillBasedCareerStaticData occupationStaticDataForSkillBasedCareer = this.GetOccupationStaticDataForSkillBasedCareer();

			if (occupationStaticDataForSkillBasedCareer != null)
			{
				float moneyTargetToNextLevel = (this.GetCurrentLevelGoalXp() - mXp);
				moneyTargetToNextLevel /= occupationStaticDataForSkillBasedCareer.MoneyToXPMultiplier;

				return (int)moneyTargetToNextLevel;
			}

			return 0;
		}

		public override bool IsSkillBased
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The base leave logic runs first, then LeaveJobNow finishes the departure for the same
		/// reason.
		/// </summary>
		public override void LeaveJob(bool showTNS, Career.LeaveJobReason reason)
		{
			base.LeaveJob(showTNS, reason);

			LeaveJobNow(reason);
		}

		public override bool MissingWork
		{
			get
			{
				return false;
			}
		}

		public override bool IsEligibleForUnpaidTimeOff
		{
			get
			{
				return false;
			}
		}

		public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// If base export fails, mMoneyEarned is not written and false is returned.
			if (!base.ExportContent(resKeyTable, objIdTable, writer))
			{
				return false;
			}

			return writer.WriteInt32(kMoneyEarned, mMoneyEarned);
		}

		public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			if (!base.ImportContent(resKeyTable, objIdTable, reader))
			{
				return false;
			}

			// Reads the money total after the base data, passing the current value as the last
			// argument.
			return reader.ReadInt32(kMoneyEarned, out mMoneyEarned, mMoneyEarned);
		}

		/// <summary>
		/// Only earnings from this career's own skill count. The total is updated and clamped, then
		/// the raw amount times the multiplier becomes XP. For example, with 1800 already earned,
		/// 1500 more makes 3300. With a multiplier of 0.5 that gives 750 XP. Grands are 3300/1000 -
		/// 1800/1000 = 3 - 1 = 2, so two made-a-grand events are sent. Negative amounts give a
		/// negative count, so no events are sent.
		/// </summary>
		public void UpdateXpForEarningMoneyFromSkill(SkillNames skill, float simoleons)
		{
			SkillBasedCareerStaticData occupationStaticDataForSkillBasedCareer = this.GetOccupationStaticDataForSkillBasedCareer();
			if (occupationStaticDataForSkillBasedCareer != null && skill == occupationStaticDataForSkillBasedCareer.CorrespondingSkillName)
			{
				int oldMoneyEarned = mMoneyEarned;
				// The int cast drops any fraction of a simoleon from the stored total, while the
				// XP below uses the unrounded amount.
				mMoneyEarned += (int)simoleons;
				mMoneyEarned = Math.Min(Math.Max(mMoneyEarned, 0), 99999999);
				simoleons *= occupationStaticDataForSkillBasedCareer.MoneyToXPMultiplier;

				UpdateXp(simoleons);

				int grandsEarned = (mMoneyEarned / kOneThousand) - (oldMoneyEarned / kOneThousand);
				for (int i = 0; i < grandsEarned; i++)
				{
					EventTracker.SendEvent(EventTypeId.kSkilledCareerMadeAGrand, OwnerSim);
				}
			}
		}

		public SkillNames GetCareerCorrispondingSkill()
		{
			// Returns the skill whose earnings feed UpdateXpForEarningMoneyFromSkill for this
			// career.
			return GetOccupationStaticDataForSkillBasedCareer().CorrespondingSkillName;
		}

		/// <summary>
		/// One picker entry: SkillLevelMet is false when the Sim has the skill but is below
		/// MinimumSkillLevel.
		/// </summary>
		public struct ValidSkillBasedCareerEntry
		{
			public OccupationNames Occupation;
			public bool SkillLevelMet;
			public int MinimumSkillLevel;
		}

		// Get a list of available skill based careers.
		public static List<ValidSkillBasedCareerEntry> GetSkillBasedCareerList(Sim sim)
		{
			// A career is listed when the Sim has its skill above level 0 and is not already in
			// it. For example, skill level 3 against a minimum of 5 is listed with SkillLevelMet
			// false. Careers with no static data are skipped, and a Sim without a skill manager
			// gets an empty list.
			List<ValidSkillBasedCareerEntry> validCareers = new List<ValidSkillBasedCareerEntry>();

			SkillManager manager = sim.SkillManager;
			if(manager != null)
			{
				foreach(OccupationNames sbc in kSkillBasedCareers)
				{
					SkillBasedCareerStaticData staticSkillBasedCareer = Occupation.GetOccupationStaticData(sbc) as SkillBasedCareerStaticData;

					if(staticSkillBasedCareer != null)
					{
						int skillLevel = manager.GetSkillLevel(staticSkillBasedCareer.CorrespondingSkillName);
						SkillBasedCareer occupationAsSkillBasedCareer = sim.OccupationAsSkillBasedCareer;

						if(skillLevel > 0 && (occupationAsSkillBasedCareer == null || occupationAsSkillBasedCareer.CareerGuid != (ulong)sbc))
						{
							ValidSkillBasedCareerEntry entry = new ValidSkillBasedCareerEntry();
							entry.Occupation = sbc;
							entry.SkillLevelMet = skillLevel >= staticSkillBasedCareer.MinimumSkillLevel;
							entry.MinimumSkillLevel = staticSkillBasedCareer.MinimumSkillLevel;

							validCareers.Add(entry);
						}
					}
				}
			}

			return validCareers;
		}

		public static void ShowWeeklyStipendEffect(Sim sim, OccupationNames occupation, int amount)
		{
			// No effect is shown for an occupation without skill-based static data.
			SkillBasedCareerStaticData staticSkillBasedCareer = Occupation.GetOccupationStaticData(occupation) as SkillBasedCareerStaticData;

			if (staticSkillBasedCareer == null)
			{
				return;
			}

			// The caption is the localized stipend text with the amount inserted.
			ShowHeadlineEffect(sim, staticSkillBasedCareer.HeadlineIcon, Localization.LocalizeString("WeeklyStipendHeadlineEffectCaption", new object[]{ amount }));
		}

		public static void ShowHeadlineEffect(Sim sim, string icon, string caption)
		{
			// When the headline-effects cheat hides effects, nothing is created.
			if (Cheats.sHeadlineEffectsHidden)
			{
				return;
			}

			// Builds a one-shot effect whose texture is the icon name hashed to a 64-bit resource
			// key and whose headline text is the caption, attached above the Sim.
			VisualEffect effect = VisualEffect.Create("ep2ActiveCareerJobStipend");
			effect.SetEffectTextureOverride(ResourceUtils.HashString64(icon), 3, 0u);
			effect.SetEffectHeadlineTextureOverride(caption);
			sim.ParentHeadlineFx(effect);
			effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
		}

		/// <summary>
		/// Debug interaction: the picker lists every entry in kSkillBasedCareers. Run needs exactly
		/// one choice, casts it back to OccupationNames and checks ActiveCareer.CanAddActiveCareer
		/// before acquiring the occupation.
		/// </summary>
		public sealed class AddSkillBasedCareer : ImmediateInteraction<Sim, Sim>
		{
			protected override bool Run()
			{
				if (this.SelectedObjects == null || this.SelectedObjects.Count != 1)
				{
					return false;
				}

				// The picker rows store the enum value as their object, which is what makes this
				// cast valid.
				OccupationNames jobGuid = (OccupationNames)this.SelectedObjects[0];
				if (ActiveCareer.ActiveCareer.CanAddActiveCareer(base.Actor.SimDescription, jobGuid) == false)
				{
					return false;
				}
				AcquireOccupationParameters parms = new AcquireOccupationParameters(jobGuid, true, true);
				return base.Actor.AcquireOccupation(parms);
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, AddSkillBasedCareer>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:AddSkillBasedCareer", new object[0]);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:AddActiveCareerPath", new object[0])
					};
				}

				/// <summary>
				/// The test always passes, so the interaction is offered to every Sim without a
				/// greyed-out reason.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Builds one tab named all, with one selectable row. Each row shows the actor's
				/// own thumbnail and the career name from the XpBasedCareer localization table.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					headers = new List<ObjectPicker.HeaderInfo>();
					listObjs = new List<ObjectPicker.TabInfo>();

					headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));
					ThumbnailKey thumbnail = parameters.Actor.GetThumbnailKey();

					ObjectPicker.TabInfo allTabInfo = new ObjectPicker.TabInfo("all", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<ObjectPicker.RowInfo>());
					foreach (OccupationNames sbc in kSkillBasedCareers)
					{
						ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(sbc, new List<ObjectPicker.ColumnInfo>());
						row.ColumnInfo.Add(new ObjectPicker.ThumbAndTextColumn(thumbnail, Localization.LocalizeString("Gameplay/Occupation/XpBasedCareer:" + sbc.ToString(), new object[0])));
						allTabInfo.RowInfo.Add(row);
					}
					listObjs.Add(allTabInfo);
				}
			}
		}

		/// <summary>
		/// Careers offered by the debug picker and scanned by GetSkillBasedCareerList; parsing
		/// instead registers whatever the spreadsheet lists.
		/// </summary>
		public static OccupationNames[] kSkillBasedCareers = new OccupationNames[]
		{
			OccupationNames.Writer,
			OccupationNames.Painter,
			OccupationNames.Gardener,
			OccupationNames.Fisher,
			OccupationNames.Inventor,
			OccupationNames.Sculptor,
			OccupationNames.Photographer,
			OccupationNames.NectarMaker,
			OccupationNames.RockBand,
			OccupationNames.Rider,
			OccupationNames.SpellCrafter,
			OccupationNames.ScubaDiver,
			OccupationNames.BotBuilder
		};


		#region Init

		// Loads the skill based careers from the spreadsheet data.
		public static void ParseSkillBasedCareers()
		{
			// Returns without registering anything if the data, its tables, or either of the two
			// tabs is missing.
			XmlDbData xmlDbData = XmlDbData.ReadData(kSkillBasedCareerSpreadsheet);
			if (xmlDbData == null || xmlDbData.Tables == null)
			{
				return;
			}

			XmlDbTable skillBasedCareerTable;
			if (!xmlDbData.Tables.TryGetValue(kSkillBasedCareerTabName, out skillBasedCareerTable))
			{
				return;
			}

			XmlDbTable xpCareerLevelsTable;
			if (!xmlDbData.Tables.TryGetValue(kCareerLevelTabName, out xpCareerLevelsTable))
			{
				return;
			}

			// Load in Skill Based Career Levels
			Dictionary<ulong, List<XmlDbRow>> careerToCareerLevelMap = GenerateCareerToCareerLevelXmlDataMap(xpCareerLevelsTable, kSkillBasedCareerColumnName, kSkillBasedCareerTabName);

			// Load in Skill Based Career
			foreach (var row in skillBasedCareerTable.Rows)
			{
				ProductVersion productVersion;
				// Rows whose product version cannot be read, or whose product is not installed,
				// are skipped.
				if (!row.TryGetEnum<ProductVersion>(kSkillBasedCareerProductVersion, out productVersion, ProductVersion.Undefined) || !GameUtils.IsInstalled(productVersion))
				{
					continue;
				}

				OccupationNames occupationName;
				if (!row.TryGetEnum<OccupationNames>(kSkillBasedCareerColumnName, out occupationName, OccupationNames.Undefined))
				{
					continue;
				}

				// Careers already in the static map are skipped, which keeps a second parse from
				// adding a duplicate key to the map.
				if (Occupation.sOccupationStaticDataMap != null &&
					Occupation.sOccupationStaticDataMap.ContainsKey((ulong)occupationName))
				{
					continue;
				}

				// --------------------------------------------------------------------- Skill Based Career Data (from Database) --------------------------------------------------------------------- //
				string skillName = row.GetString(kSkillBasedCareerSkillName);
				SkillNames correspSkill = SkillManager.sSkillEnumValues.ParseEnumValue(skillName);
				// Missing cells fall back to -1 for the minimum skill level, 0 for the multiplier
				// and 0 for the highest level.
				int skillLevel = row.GetInt(kSkillBasedCareerMinSkillLevel, -1);
				float moneyToXPMultiplier = row.GetFloat(kSkillBasedCareerXPGainMultipler, 0.0f);
				int highestLevel = row.GetInt(kSkillBasedCareerHighestLevel, 0);
				string speechBalloonIcon = row.GetString(kSkillBasedCareerSpeechBalloon);
				string hudIcon = row.GetString(kSkillBasedCareerHUDIcon);
				string dreamAndPromisesIcon = row.GetString(kSkillBasedCareerDreamsAndPromisesIcon);
				string textDescription = kLocalizationPathSkillBasedCareers + row.GetString(kSkillBasedCareerTextDescription);
				string textOffer = kLocalizationPathSkillBasedCareers + row.GetString(kSkillBasedCareerTextOffer);

				List<string> responsibilityLocalizationKeyList = new List<string>();
				// Each of these loops stops at the first empty slot, so a blank slot 2 drops slot
				// 3 even when slot 3 is filled.
				for (int i = 1; i <= kSkillBasedCareerNumberOfResponsibilities; i++)
				{
					string localizationKeyKey = "Career_Responsibility_" + i;
					string localizationKey = row.GetString(localizationKeyKey);
					if (string.IsNullOrEmpty(localizationKey))
					{
						break;
					}

					responsibilityLocalizationKeyList.Add(kLocalizationPathSkillBasedCareers + localizationKey);
				}

				List<string> responsibilityShortLocalizationKeyList = new List<string>();
				for (int i = 1; i <= kSkillBasedCareerNumberOfResponsibilities; i++)
				{
					string localizationKeyKey = "Career_Responsibility_Short_" + i;
					string localizationKey = row.GetString(localizationKeyKey);
					if (string.IsNullOrEmpty(localizationKey))
					{
						break;
					}

					responsibilityShortLocalizationKeyList.Add(kLocalizationPathSkillBasedCareers + localizationKey);
				}

				List<string> responsibilityIconList = new List<string>();
				for (int i = 1; i <= kSkillBasedCareerNumberOfResponsibilities; i++)
				{
					string icon = row.GetString("Career_Responsibility_Icon_" + i);
					if (string.IsNullOrEmpty(icon))
					{
						break;
					}

					responsibilityIconList.Add(icon);
				}

				// --------------------------------------------------------------------- Career Level Data (from Database) --------------------------------------------------------------------- //
				List<XmlDbRow> careerLevelRows;
				// A career with no rows in the level tab is neither given static data nor added to
				// CareerManager.
				if (careerToCareerLevelMap.TryGetValue((ulong)occupationName, out careerLevelRows))
				{
					Dictionary<int, OccupationLevelStaticData> levelStaticDataMap = GenerateCareerLevelToStaticLevelDataMap(occupationName, careerLevelRows);

					// Looks up this class by name in the Sims3GameplaySystems assembly and invokes
					// its OccupationNames constructor.
					Type t = Type.GetType("Sims3.Gameplay.Careers.SkillBasedCareer, Sims3GameplaySystems");
					Type[] types = { typeof(OccupationNames) };
					ConstructorInfo ci = t.GetConstructor(types);

					SkillBasedCareer skillBasedCareer = (SkillBasedCareer)ci.Invoke(new object[] { occupationName });

					if (skillBasedCareer != null)
					{
						// Skill-based careers get empty job, task and tracked-as maps; only the
						// level map holds data.
						Dictionary<uint, JobStaticData> jobStaticDataMap = new Dictionary<uint, JobStaticData>();
						Dictionary<uint, TaskStaticData> taskStaticDataMap = new Dictionary<uint, TaskStaticData>();
						Dictionary<string, TrackedAsStaticData> trackedAsMappingsStaticDataMap = new Dictionary<string, TrackedAsStaticData>();

						// --------------------------------------------------------------------- Create StaticData --------------------------------------------------------------------- //
						SkillBasedCareerStaticData skillBasedCareerStaticData = new SkillBasedCareerStaticData(
							correspSkill, skillLevel, moneyToXPMultiplier, highestLevel, speechBalloonIcon, hudIcon, dreamAndPromisesIcon, textDescription, textOffer,
							responsibilityLocalizationKeyList, responsibilityShortLocalizationKeyList, responsibilityIconList,
							levelStaticDataMap, jobStaticDataMap, taskStaticDataMap, trackedAsMappingsStaticDataMap);

						// --------------------------------------------------------------------- Add Career --------------------------------------------------------------------- //
						if (Occupation.sOccupationStaticDataMap == null)
						{
							Occupation.sOccupationStaticDataMap = new Dictionary<ulong, OccupationStaticData>();
						}
						// Registered under the enum value cast to ulong, the same key the
						// duplicate check above tests.
						Occupation.sOccupationStaticDataMap.Add((ulong)occupationName, skillBasedCareerStaticData);

						// The template instance joins CareerManager after its static data is in
						// place.
						CareerManager.AddStaticOccupation(skillBasedCareer);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Groups level rows by the career named in the given column, keeping the sheet order
		/// within each career. Rows whose column does not parse to an OccupationNames are dropped.
		/// The spreadsheetName argument is not read here.
		/// </summary>
		static Dictionary<ulong, List<XmlDbRow>> GenerateCareerToCareerLevelXmlDataMap(XmlDbTable careerLevelTable, string columnName, string spreadsheetName)
		{
			Dictionary<ulong, List<XmlDbRow>> careerToLevelMap = new Dictionary<ulong, List<XmlDbRow>>();

			foreach (var row in careerLevelTable.Rows)
			{
				OccupationNames occupationName;
				if (row.TryGetEnum<OccupationNames>(columnName, out occupationName, OccupationNames.Undefined))
				{
					List<XmlDbRow> rows;
					if (careerToLevelMap.TryGetValue((ulong)occupationName, out rows))
					{
						rows.Add(row);
					}
					else
					{
						List<XmlDbRow> rowsInsert = new List<XmlDbRow>();
						rowsInsert.Add(row);

						careerToLevelMap.Add((ulong)occupationName, rowsInsert);
					}
				}
			}

			return careerToLevelMap;
		}

		static Dictionary<int, OccupationLevelStaticData> GenerateCareerLevelToStaticLevelDataMap(OccupationNames career, List<XmlDbRow> careerLevelRows)
		{
			Dictionary<int, OccupationLevelStaticData> occupationLevelToStaticLevelDataMap = new Dictionary<int, OccupationLevelStaticData>();

			foreach (var row in careerLevelRows)
			{
				int level = row.GetInt(kCareerLevel, -1);

				// Levels of zero or below are skipped, and for a repeated level only the first row
				// is kept.
				if (level <= 0 || occupationLevelToStaticLevelDataMap.ContainsKey(level))
				{
					continue;
				}

				string levelName = kLocalizationPathSkillBasedCareerLevels + row.GetString(kCareerLevelTitle);
				string levelDescription = kLocalizationPathSkillBasedCareerLevels + row.GetString(kCareerLevelDescription);
				int stipend = row.GetInt(kCareerLevelStipend, -1);
				int goalXp = row.GetInt(kCareerLevelGoalXp, -1);

				// Rewards are comma-separated Type:Value pairs. A piece without exactly one colon
				// is ignored, and a pair whose type fails to parse is dropped. For example,
				// "SimPoints:500,Bad" gives one reward.
				List<string> rawRewards = row.GetStringList(kCareerLevelReward, ',');
				List<XpBasedCareerReward> rewards = null;
				foreach (string reward in rawRewards)
				{
					string[] pair = reward.Split(':');
					if (pair != null && pair.Length == 2)
					{
						if (rewards == null)
						{
							rewards = new List<XpBasedCareerReward>();
						}

						XpBasedCareerRewardType rewardType;
						if (ParserFunctions.TryParseEnum<XpBasedCareerRewardType>(pair[0], out rewardType, XpBasedCareerRewardType.SimPoints))
						{
							XpBasedCareerReward r = new XpBasedCareerReward(rewardType, pair[1]);
							rewards.Add(r);
						}
					}
				}
				// The array stays null when no piece split into a pair; it can be empty when pairs
				// existed but none parsed.
				XpBasedCareerReward[] rewardsArray = rewards != null ? rewards.ToArray() : null;

				string rewardText = row.GetString(kCareerLevelRewardText);
				// An empty reward text gives an empty key instead of the bare path prefix.
				string rewardTextKey = string.IsNullOrEmpty(rewardText) ? string.Empty : kLocalizationPathSkillBasedCareerLevels + rewardText;

				// Only goal XP, stipend, title, description and rewards come from the sheet; the
				// other arguments are null or zero.
				XpBasedCareerLevelStaticData levelStaticData = new XpBasedCareerLevelStaticData(goalXp, stipend, levelName, levelDescription, rewardsArray, rewardTextKey, null, null, null, null, 0f, 0f, 0f);

				occupationLevelToStaticLevelDataMap.Add(level, levelStaticData);
			}

			return occupationLevelToStaticLevelDataMap;
		}

	}

	/// <summary>
	/// Adds the matching skill, minimum skill level, money-to-XP multiplier and HUD icon to the XP
	/// career data. The base constructor receives an empty string for its third icon and 0 for its
	/// numeric argument.
	/// </summary>
	public class SkillBasedCareerStaticData : XpBasedCareerStaticData
	{
		internal readonly SkillNames CorrespondingSkillName;
		internal readonly int MinimumSkillLevel;
		internal readonly float MoneyToXPMultiplier;
		internal readonly string HUDIcon;

		public SkillBasedCareerStaticData(SkillNames skillName, int minimumSkillLevel, float moneyToXPMultiplier, int highestLevel,
			string speechBalloonIcon, string hudIcon, string dreamsAndPromisesIcon, string careerDescriptionLocalizationKey, string careerOfferLocalizationKey,
			List<string> careerResponsibilityLocalizationKeys, List<string> careerResponsibilityShortLocalizationKeys, List<string> careerResponsibilityIcons,
			Dictionary<int, OccupationLevelStaticData> levelStaticDataMap,
			Dictionary<uint, JobStaticData> jobStaticDataMap, Dictionary<uint, TaskStaticData> taskStaticDataMap,
			Dictionary<string, TrackedAsStaticData> trackedAsMappingsStaticDataMap) :
			base(highestLevel, speechBalloonIcon, "", dreamsAndPromisesIcon, careerDescriptionLocalizationKey, careerOfferLocalizationKey,
			careerResponsibilityLocalizationKeys, careerResponsibilityShortLocalizationKeys, careerResponsibilityIcons, 0.0f,
			levelStaticDataMap, jobStaticDataMap, taskStaticDataMap, trackedAsMappingsStaticDataMap)
		{
			CorrespondingSkillName = skillName;
			MinimumSkillLevel = minimumSkillLevel;
			MoneyToXPMultiplier = moneyToXPMultiplier;
			HUDIcon = hudIcon;
		}
	}

}
