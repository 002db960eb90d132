/*
 * Runs a film career whose acting branch rotates generated costumes, whose promotions queue awards
 * for later pickup, and whose Sims can write screenplays, along with the interactions and tones
 * its jobs use. ParseStaticData fills shared static tables of rabbit-hole notification info and
 * per-level costume lists, and costume generation reads those lists later. Costume rotation uses
 * two counters: the workday-end alarm raises the days worn, and GetWorkOutfitForToday draws a new
 * costume once that count reaches the drawn limit. Screenplays go through CreateNewScreenplay,
 * UpdateScreenplayProgress and FinalizeScreenplay in that order, sharing CurrentScreenplay. The
 * counters and pending awards persist through ExportContent and ImportContent.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
	/// <summary>
	/// Each career instance holds its own costume counters, screenplay in progress and pending
	/// awards, while the costume and rabbit-hole tables are static and shared by all instances.
	/// </summary>
	public class Film : Career
	{
		#region Metrics
		/// <summary>
		/// Performance metric whose value is the owner's current celebrity level, read from the
		/// celebrity manager each time the metric is evaluated.
		/// </summary>
		public class MetricCelebrityLevel : PerfMetric
		{
			public MetricCelebrityLevel(Gameplay.Utilities.XmlDbRow row, int metricNumber)
				: base(row, metricNumber)
			{
			}

			protected override float FindMetricValue(Career career)
			{
				return career.OwnerDescription.CelebrityManager.Level;
			}

			/// <summary>
			/// Title and description both localize a fixed key using the owner's gender, with no
			/// format arguments.
			/// </summary>
			public override string MetricTitle(Career career)
			{
				return Gameplay.Utilities.Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleCelebrityLevel", new object[0x0]);
			}

			public override string MetricDescription(Career career)
			{
				return Gameplay.Utilities.Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionCelebrityLevel", new object[0x0]);
			}
		}
		
		
		#endregion

		#region Work Day Driver

		private const string sLocalizationKey = "Gameplay/Career/FilmCareer";

		/// <summary>
		/// Property keys under which ExportContent and ImportContent store the costume counters and
		/// pending award names; if a key changes, ImportContent no longer finds values written
		/// under the old one.
		/// </summary>
		private const uint kDaysInCostume = 0xa0ce74f;
		private const uint kDaysToWearCostume = 0xa0ce753;
		private const uint kAwardStrings = 0xa0ce754;
		
		/// <summary>
		/// Working days worn in the current costume; it rises at each workday end and resets to 0
		/// when a new costume is applied.
		/// </summary>
		private int mDaysInCostume = 0;
		/// <summary>
		/// Days the current costume should last, drawn from kCostumeChangeDayRange when a costume
		/// is applied. Both counters start at 0, so the first acting-branch outfit request (0 &gt;=
		/// 0) always generates a costume.
		/// </summary>
		private int mDaysToWearCostume = 0;

		/// <summary>
		/// Screenplay being written; CreateNewScreenplay sets it, and FinalizeScreenplay and
		/// LeaveJob clear it.
		/// </summary>
		public WrittenBookData CurrentScreenplay;
		/// <summary>
		/// Every screenplay title started by this Sim, keyed by title and created on first use;
		/// CreateNewScreenplay uses it to reject a title already started, even one that was
		/// finished.
		/// </summary>
		public Dictionary<string, WrittenBookData> ScreenplaysWritten;
		/// <summary>
		/// Award names earned at promotion and not yet picked up; null when none are pending, and
		/// set back to null once the last one is picked up.
		/// </summary>
		public List<string> mAwardsToCollect = null; // A list of awards the Sim can claim!
		
		/// <summary>
		/// Index 0 is the minimum and index 1 the maximum passed to RandomUtil.GetInt when a new
		/// costume is applied, so both entries must exist.
		/// </summary>
		[Tunable]
		[TunableComment("Time in working days between costume changes when the sim is on the acting branch.")]
		private static int[] kCostumeChangeDayRange = { 1, 5 };

		/// <summary>
		/// Indexes 0 and 1 bound the random page count of a new screenplay; the page count divides
		/// the progress increment, so a longer screenplay takes proportionally longer to write.
		/// </summary>
		[Tunable]
		[TunableComment("Min and max number of pages a screenplay is.")]
		private static int[] kScreenplayPageRange = { 50, 150 };

		[TunableComment("Range of rabbithole careers that the research acting job will randomly choose from when researching a role at a rabbithole.")]
		[Tunable]
		public static int[] kIconicRabbitHoleCareerLevelOutfitRange = new int[] {8, 10};

		[TunableComment("When sims reach this career level or higher, they will have a celebrity level increase of kVelvetRopeCelebrityLevelBoost when trying to get past velvet ropes.")]
		[Tunable]
		public static int kVelvetRopeBonusCareerLevel = 6;

		[TunableComment("When trying to get past velvet ropes, film career sims level kVelvetRopeBonusCareerLevel or higher will have their celebrity level boosted by this amount.")]
		[Tunable]
		public static int kVelvetRopeCelebrityLevelBoost = 1;

		[Tunable]
		[TunableComment("Minimum writing skill needed to write {ActionScreenplay, DramaScreenplay, IndieScreenplay, RomanticComedyScreenplay, SciFiScreenplay} in that order.")]
		public static int[] kWritingSkillLevelPerScreenplay = new int[5];

		[Tunable]
		[TunableComment("Minimum film career level to start writing screenplays.")]
		public static int kScreenplayFilmCareerLevel = 8;
		#endregion

		#region Cc Costumes

		/// <summary>
		/// Maps a career level to every installed costume whose MinimumLevel to MaximumLevel range
		/// covers it; stays null until ParseCostumeData finds the Film table.
		/// </summary>
		private static PairedListDictionary<int, List<CostumeData>> sCostumeDictionary = null;
		#endregion

		/// <summary>
		/// Rabbit-hole job notification info keyed by each row's RabbitHoleToString value;
		/// ParseRabbitholeJobTnsInfo fills it.
		/// </summary>
		public static Dictionary<string, RabbitholeTnsInfo> sRabbitholeJobTnsInfo = new Dictionary<string, RabbitholeTnsInfo>();
		/// <summary>
		/// Performance bonus per hour that StartWorking added, so FinishWorking can subtract
		/// exactly that amount; 0 when the owner is not Rebellious.
		/// </summary>
		private float mPerformanceModifier;

		/// <summary>
		/// Prefixes the name with the film career's localization table, e.g.
		/// ActorsSimmyAwardAvailable becomes Gameplay/Career/FilmCareer:ActorsSimmyAwardAvailable.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Career/FilmCareer:" + name, parameters);
		}



		/// <summary>
		/// Values of a career level's PromotionRewardData that this class recognizes; the same
		/// strings are queued as pending awards and get Available or PickedUp appended to form
		/// notification keys.
		/// </summary>
		const string kDirectorSimmyAward = "DirectorsSimmyAward";
		const string kActorSimmyAward = "ActorsSimmyAward";

		const string kSimsChoiceAward = "SimsChoiceAward";
		const string kGreenOrbAward = "GreenOrbAward";

		#region Static Data Parsing

		/// <summary>
		/// Loads both static tables; it must run before any costume is generated, because
		/// GenerateNewWorkCostume reads the costume table without loading it.
		/// </summary>
		public static void ParseStaticData()
		{
			ParseRabbitholeJobTnsInfo();
			ParseCostumeData();
		}
		const string kExcelTnsKey = "Gameplay/Excel/Film/RabbitholeTNS:";
		const string kExcelXmlKey = "Film";

		/// <summary>
		/// Returns quietly when the Film data or its RabbitholeJob table is missing. Dictionary.Add
		/// throws on a repeated RabbitHoleToString, so each row needs a distinct value and the
		/// table can be filled only once.
		/// </summary>
		private static void ParseRabbitholeJobTnsInfo()
		{
			XmlDbData data = XmlDbData.ReadData(kExcelXmlKey);
			if (data == null)
			{
				return;
			}
			XmlDbTable table = null;
			if (data.Tables.TryGetValue("RabbitholeJob", out table))
			{
				string startTnsLocKey = "Gameplay/Excel/Film/RabbitholeJob:";
				foreach (XmlDbRow row in table.Rows)
				{
					sRabbitholeJobTnsInfo.Add(row["RabbitHoleToString"], GetRabbithHoleTnsInfo(row, startTnsLocKey));
				}
			}
		}
		/// <summary>
		/// Builds the start key from the RabbitholeJob prefix and the update key from the
		/// RabbitholeTNS prefix; the number of update notifications is taken as-is from
		/// NumUpdateTns.
		/// </summary>
		private static RabbitholeTnsInfo GetRabbithHoleTnsInfo(XmlDbRow row, string startTnsLocKey)
		{
			string startTns = startTnsLocKey + row["StartTns"];
			string updateTnsKey = kExcelTnsKey + row["UpdateTnsKey"];
			int numUpdateTns = row.GetInt("NumUpdateTns");
			return new RabbitholeTnsInfo(startTns, updateTnsKey, numUpdateTns);
		}

		/// <summary>
		/// Adds each installed row's costume to every level from MinimumLevel to MaximumLevel
		/// inclusive, e.g. 3 to 5 appends it to the lists for levels 3, 4 and 5. Rows that need a
		/// product that isn't installed are skipped. A row missing both levels lands on level 0
		/// only, and a minimum above the maximum adds nothing.
		/// </summary>
		private static void ParseCostumeData()
		{
			XmlDbData data = XmlDbData.ReadData("CareerCostumes");
			if (data == null)
			{
				return;
			}
			XmlDbTable table = null;
			if (data.Tables.TryGetValue("Film", out table))
			{
				if (Film.sCostumeDictionary == null)
				{
					Film.sCostumeDictionary = new PairedListDictionary<int, List<CostumeData>>(11);
				}
				foreach (XmlDbRow row in table.Rows)
				{
					int minLevel = row.GetInt("MinimumLevel", 0);
					int maxLevel = row.GetInt("MaximumLevel", 0);
					ProductVersion reqProductVersion;
					// A row with no ProductVersion defaults to BaseGame, which is then checked
					// like any other version.
					row.TryGetEnum<ProductVersion>("ProductVersion", out reqProductVersion, ProductVersion.BaseGame);
					if (GameUtils.IsInstalled(reqProductVersion))
					{
						CostumeData item = new CostumeData(reqProductVersion, row.GetString("CostumeMale"), row.GetString("CostumeFemale"), row.GetString("CostumeMaleElder"), row.GetString("CostumeFemaleElder"), row.GetString("CostumeTNSText"));
						for (int i = minLevel; i <= maxLevel; i++)
						{
							List<CostumeData> stack;
							if (sCostumeDictionary.TryGetValue(i, out stack))
							{
								stack.Add(item);
							}
							else
							{
								stack = new List<CostumeData>();
								stack.Add(item);
								Film.sCostumeDictionary.Add(i, stack);
							}
						}
					}
				}
			}
		}

		#endregion

		public Film()
		{
		}
		

		public Film(Gameplay.Utilities.XmlDbRow myRow, Gameplay.Utilities.XmlDbTable levelTable, Gameplay.Utilities.XmlDbTable eventDataTable)
			: base(myRow, levelTable, eventDataTable)
		{
		}

		/// <summary>
		/// Every job of this career is a FilmJob, and ShootBRoll relies on that when it casts
		/// CurrentJob.
		/// </summary>
		protected override Job CreateJob(JobCreationSpec spec)
		{
			return new FilmJob(spec);
		}

		/// <summary>
		/// Refuses jobs on world lots, then applies the base checks, then ties the research-acting
		/// job to the Acting branch and the B-roll shoot to the Directing branch; other jobs pass
		/// on any branch.
		/// </summary>
		protected override bool IsJobValidForCreation(JobId jobId, Lot lot)
		{
			if (lot.IsWorldLot)
			{
				return false;
			}
			if (!base.IsJobValidForCreation(jobId, lot))
			{
				return false;
			}
			if ((jobId == JobId.ResearchActingRole) && (CurLevelBranchName != "Acting"))
			{
				return false;
			}
			if ((jobId == JobId.ShootBRollFootage) && (CurLevelBranchName != "Directing"))
			{
				return false;
			}
			return true;
		}

		public override void AddUnforgettableActiveTopics()
		{
		}

		public override bool UsesJobTracker
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Dropping the current screenplay makes IsScreenplayComplete report false after leaving;
		/// its entry stays in ScreenplaysWritten, so its title still can't be reused.
		/// </summary>
		public override void LeaveJob(bool showTNS, Career.LeaveJobReason reason)
		{
			base.LeaveJob(showTNS, reason);
			this.CurrentScreenplay = null;
		}

		/// <summary>
		/// Days in costume therefore advance only on days when the regular workday-end alarm fires.
		/// </summary>
		protected override void RegularWorkDayEndAlarmHandler()
		{
			base.RegularWorkDayEndAlarmHandler();

			// Every day should be a new day
			mDaysInCostume++;
		}

		/// <summary>
		/// Always writes both counters and writes the award list only when awards are pending; the
		/// result is false if any write fails.
		/// </summary>
		protected override bool ExportContent(IPropertyStreamWriter writer)
		{
			bool result = writer.WriteInt32(kDaysInCostume, mDaysInCostume);
			result &= writer.WriteInt32(kDaysToWearCostume, mDaysToWearCostume);
			if (mAwardsToCollect != null)
				result &= writer.WriteString(kAwardStrings, mAwardsToCollect.ToArray());
			return result;
		}

		/// <summary>
		/// Missing counters default to 0, which makes the next acting outfit request draw a fresh
		/// costume. A missing award entry leaves mAwardsToCollect as it was, and the award read
		/// does not affect the returned result.
		/// </summary>
		protected override bool ImportContent(IPropertyStreamReader reader)
		{
			bool result = reader.ReadInt32(kDaysInCostume, out mDaysInCostume, 0);
			result &= reader.ReadInt32(kDaysToWearCostume, out mDaysToWearCostume, 0);
			string[] temp;
			if (reader.ReadString(kAwardStrings, out temp))
			{
				if (mAwardsToCollect == null)
					mAwardsToCollect = new List<string>(temp);
				else
				{
					mAwardsToCollect.Clear();
					mAwardsToCollect.AddRange(temp);
				}
			}
			return result;
		}

		/// <summary>
		/// On the acting branch, replaces the costume once its days are used up, then returns the
		/// first career outfit. For example, a drawn limit of 3 means the costume is worn while the
		/// counter is 0, 1 and 2, and it is replaced when the counter reaches 3. Falls back to the
		/// base outfit on other branches or when no career outfit exists.
		/// </summary>
		public override ResourceKey GetWorkOutfitForToday(CASAgeGenderFlags age, CASAgeGenderFlags gender)
		{
			if (CurLevelBranchName == "Acting")
			{
				if (mDaysInCostume >= mDaysToWearCostume)
				{
					GenerateNewWorkCostume(age, gender);
				}
				SimOutfit outfit = OwnerSim.SimDescription.GetOutfit(OutfitCategories.Career, 0);
				if (outfit != null)
				{
					return outfit.Key;
				}
			}
			return base.GetWorkOutfitForToday(age, gender);
		}

		/// <summary>
		/// The modifier is reset before the trait check so that, on a day without the Rebellious
		/// trait, FinishWorking doesn't subtract a previous day's bonus.
		/// </summary>
		public override void StartWorking()
		{
			mPerformanceModifier = 0;

			if (this.OwnerDescription.TraitManager.HasElement(TraitNames.Rebellious))
			{
				mPerformanceModifier = TraitTuning.RebelliousSimPerformanceBonus;
				PerformanceBonusPerHour += mPerformanceModifier;
			}
			base.StartWorking();
		}

		/// <summary>
		/// Must pair with StartWorking, because it subtracts whatever modifier StartWorking stored.
		/// </summary>
		public override void FinishWorking()
		{
			PerformanceBonusPerHour -= mPerformanceModifier;
			base.FinishWorking();
		}

		/// <summary>
		/// Actor and director Simmy awards grant an object right away, and the other two known
		/// awards grant nothing at promotion. Any non-empty reward string, known or not, is also
		/// queued as a pending award and announced with its Available text.
		/// </summary>
		protected override void GivePromotionRewardObjects(CareerLevel newLevel)
		{
			switch (newLevel.PromotionRewardData)
			{
				case kSimsChoiceAward:
				case kGreenOrbAward:
					break;

				case kActorSimmyAward:
					CreateRewardObjectAndAddToOwnerInventory("trailerCelebrity", ProductVersion.EP3);
					break;
				
				case kDirectorSimmyAward:
					CreateRewardObjectAndAddToOwnerInventory("barstoolDirector", ProductVersion.EP3);
					break;

			}

			if (!string.IsNullOrEmpty(newLevel.PromotionRewardData))
			{
				if (mAwardsToCollect == null)
				{
					mAwardsToCollect = new List<string>();
				}
				mAwardsToCollect.Add(newLevel.PromotionRewardData);
				OwnerSim.ShowTNSIfSelectable(TNSNames.FilmCareerAward, OwnerSim, null, LocalizeString(OwnerSim.IsFemale, newLevel.PromotionRewardData + "Available", new object[] { OwnerSim }));
			}
		}

		/// <summary>
		/// Creates the object out of world and tries the owner's inventory, then the household's
		/// shared inventory; if neither takes it, the object is destroyed so it isn't left out of
		/// world.
		/// </summary>
		private void CreateRewardObjectAndAddToOwnerInventory(string medatorName, ProductVersion version)
		{
			Sim ownerSim = OwnerSim;

			GameObject obj2 = GlobalFunctions.CreateObjectOutOfWorld(medatorName, version, null, null) as GameObject;

			if (!ownerSim.Inventory.TryToAdd(obj2))
			{
				if (ownerSim.Household == null || !ownerSim.Household.SharedFamilyInventory.Inventory.TryToAdd(obj2))
				{
					obj2.Destroy();
				}
			}
		}

		/// <summary>
		/// True only when the list exists and has entries; PickupFilmAward reads the list without a
		/// null check, so this must be true before it is called.
		/// </summary>
		public bool HasAwardWaitingForPickup()
		{
			if (mAwardsToCollect == null)
				return false;
			return mAwardsToCollect.Count > 0;
		}

		/// <summary>
		/// Picks one pending award at random, grants its sculpture, announces it, then removes it;
		/// with two pending awards, one call leaves the other, and a second call empties the list
		/// and sets it to null. Remove drops only the first matching entry, so a name queued twice
		/// stays pending once more.
		/// </summary>
		public void PickupFilmAward()
		{
			string award = RandomUtil.GetRandomStringFromList(mAwardsToCollect.ToArray());

			switch (award)
			{
				// Simmy Awards
				case kActorSimmyAward:
				case kDirectorSimmyAward:
					// Actor and Director use the same reward
					CreateRewardObjectAndAddToOwnerInventory("sculptureRewardSimmy", ProductVersion.EP3);
					break;

				case kSimsChoiceAward:
					CreateRewardObjectAndAddToOwnerInventory("sculptureRewardSimsChoice", ProductVersion.EP3);
					break;

				case kGreenOrbAward:
					CreateRewardObjectAndAddToOwnerInventory("sculptureRewardGreenOrb", ProductVersion.EP3);
					break;
				
			}

			OwnerSim.ShowTNSAndPlayStingIfSelectable("sting_career_positive", TNSNames.FilmCareerAward, OwnerSim,
			   null, null, null, false, false, LocalizeString(OwnerSim.IsFemale, award + "PickedUp", new object[] { OwnerSim }));
			mAwardsToCollect.Remove(award);
			if (mAwardsToCollect.Count == 0)
			{
				mAwardsToCollect = null;
			}
		}

		private void GenerateNewWorkCostume(CASAgeGenderFlags age, CASAgeGenderFlags gender)
		{
			Sim ownerSim = OwnerSim;

			// Removing all career outfits first makes the loop condition hold until a costume
			// generates successfully.
			ownerSim.SimDescription.RemoveOutfits(OutfitCategories.Career, true);
			// Draws random costumes, each at most once, until one produces a career outfit. It leaves with no
			// outfit when no costume list exists for the current level.
			List<CostumeData> untried = null;
			while (ownerSim.SimDescription.GetOutfitCount(OutfitCategories.Career) == 0)
			{
				List<CostumeData> stack2;
				// The level's list is looked up again on each pass; a missing table, a missing
				// level or an empty list ends the loop without an outfit.
				if (sCostumeDictionary != null && sCostumeDictionary.TryGetValue(CurLevel.Level, out stack2) && (stack2.Count > 0))
				{
					if (untried == null)
					{
						// Working on a copy leaves the shared static list intact while tried
						// costumes are removed.
						untried = new List<CostumeData>(stack2);
					}
					if (untried.Count == 0)
					{
						break;
					}
					CostumeData data = RandomUtil.GetRandomObjectFromList<CostumeData>(untried);
					untried.Remove(data);
					ResourceKey careerCostumeKey = data.GetCareerCostumeKey(age, gender);
					SimOutfit outfit;
					string header = string.Empty;

					// The notification text is fetched before generation but shown only when the
					// outfit was generated and text exists.
					bool flag = data.GetLocalizedCostumeTNSText(ownerSim, out header);

					if (OutfitUtils.TryGenerateSimOutfit(careerCostumeKey, out outfit))
					{
						data = null;
						stack2 = null;
						// The loop ends once this leaves a career outfit on the Sim; otherwise the
						// next untried costume is drawn.
						ApplyOccupationUniform(outfit);

						// A new costume resets the worn count and draws how many working days it
						// will last.
						mDaysToWearCostume = RandomUtil.GetInt(kCostumeChangeDayRange[0], kCostumeChangeDayRange[1]);
						mDaysInCostume = 0;

						if (flag)
						{
							ownerSim.ShowTNSIfSelectable(header, StyledNotification.NotificationStyle.kGameMessageNegative);
						}
					}
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Applies a given outfit as the work uniform without touching the costume counters, so the
		/// rotation schedule stays the same.
		/// </summary>
		public void UpdateWorkCostume(SimOutfit outfit)
		{
			ApplyOccupationUniform(outfit);
		}

		/// <summary>
		/// UpdateScreenplayProgress clamps progress to 100, so reaching exactly 100 is the usual
		/// way to complete.
		/// </summary>
		public bool IsScreenplayComplete()
		{
			if (CurrentScreenplay == null)
			{
				return false;
			}
			return (CurrentScreenplay.PercentComplete >= 100f);
		}

		/// <summary>
		/// Adds the writing rate times elapsed time, scaled by pages: if rate times deltaTime is 3
		/// and the screenplay has 150 pages, progress rises by 3*100/150 = 2 percent. Clamps at
		/// 100, updates the progress meter and returns whether the screenplay is complete. Returns
		/// false without progress when there is no screenplay or no writing skill.
		/// </summary>
		public bool UpdateScreenplayProgress(float deltaTime)
		{
			if (CurrentScreenplay != null)
			{
				Sim ownerSim = OwnerSim;
				Gameplay.Skills.Writing skill = ownerSim.SkillManager.GetSkill<Gameplay.Skills.Writing>(SkillNames.Writing);
				if (skill != null)
				{
					float writingRate = skill.GetWritingRate();
					writingRate *= deltaTime;
					CurrentScreenplay.PercentComplete += (writingRate * 100) / CurrentScreenplay.NumPages;
					if (CurrentScreenplay.PercentComplete > 100f)
					{
						CurrentScreenplay.PercentComplete = 100f;
					}
					ProgressMeter.UpdateProgressMeter(ownerSim, (CurrentScreenplay.PercentComplete / 100f), ProgressMeter.GlowType.Weak);
					return this.IsScreenplayComplete();
				}
			}
			return false;
		}

		/// <summary>
		/// Fails when the title was used before and leaves CurrentScreenplay unchanged. Otherwise
		/// the new screenplay starts at 0 percent with a random page count and becomes current,
		/// replacing any unfinished one.
		/// </summary>
		public bool CreateNewScreenplay(string title, BookData.BookGenres genre)
		{
			if (ScreenplaysWritten == null)
			{
				ScreenplaysWritten = new Dictionary<string, WrittenBookData>();
			}
			WrittenBookData data;
			if (ScreenplaysWritten.TryGetValue(title, out data))
			{
				return false;
			}
			data = new WrittenBookData();
			data.Title = title;
			data.NumPages = RandomUtil.GetInt(kScreenplayPageRange[0], kScreenplayPageRange[1]);
			data.Genre = genre;
			data.PercentComplete = 0f;
			CurrentScreenplay = data;
			ScreenplaysWritten.Add(title, data);
			return true;
		}

		/// <summary>
		/// Requires CurrentScreenplay to be set, since every step reads it, and its genre must have
		/// an entry in WrittenBookMaterials.
		/// </summary>
		public void FinalizeScreenplay()
		{
			CurrentScreenplay.GeoState = "BookMediumThin";

			List<string> bookMaterials = BookData.WrittenBookMaterials[CurrentScreenplay.Genre];
			CurrentScreenplay.MaterialState = RandomUtil.GetRandomStringFromList(bookMaterials.ToArray());

			// Random script value from 0 to 1500
			CurrentScreenplay.Value = RandomUtil.GetIntMultiple(0, 1500, 100);

			// Builds the screenplay object and sends the wrote-screenplay event before the
			// inventory add. It destroys the object if the owner's inventory refuses it, and the
			// current screenplay is cleared either way.
			BookWrittenData newWrittenBookData = new BookWrittenData(CurrentScreenplay, true);
			BookScreenplay newScreenplay = BookScreenplay.CreateScreenplayOutOfWorld(newWrittenBookData);

			// Attach screenplay to Sim
			Sim ownerSim = OwnerSim;
			EventTracker.SendEvent(EventTypeId.kWroteScreenplay, ownerSim, newScreenplay);

			if (!ownerSim.Inventory.TryToAdd(newScreenplay))
			{
				newScreenplay.Destroy();
			}

			CurrentScreenplay = null;
		}
		#region Work Tones

		/// <summary>
		/// Directing-job interaction: the Sim repeatedly picks a spot on the target lot, routes to
		/// a hidden camera jig and films for a few minutes, until the timed stage or another exit
		/// reason ends it. Remaining job time is kept on the FilmJob, so a restarted interaction
		/// resumes its stage where it left off.
		/// </summary>
		public class ShootBRoll : InteractionGameObjectHit<Actors.Sim, GameObject>
		{
			/// <summary>
			/// Minutes to film at the current spot; LoopUpdate ends the shot when the loop lifetime
			/// passes it.
			/// </summary>
			private float mTargetShotTime;
			private SocialJig mJig;
			private Lot mTargetLot;
			private FilmJob mJob;

			[TunableComment("min time (in minutes) for shot in one place")]
			[Tunable]
			private static float kMinTimePerShot = 5f;
			[Tunable]
			[TunableComment("max time (in minutes) for shot in one place")]
			private static float kMaxTimePerShot = 10f;
			[TunableComment("min time (in minutes) for total shooting")]
			[Tunable]
			private static float kMinTimeTotalShooting = 60f;
			[Tunable]
			[TunableComment("max time (in minutes) for total shooting")]
			private static float kMaxTimeTotalShooting = 120f;

			/// <summary>
			/// Also sets the GetInWay destination radii and the RouteAway distances.
			/// </summary>
			[Tunable]
			[TunableComment("maximum distance a sim can be in way of shot")]
			public static float kInShotMaxDistance = 15f;
			[Tunable]
			[TunableComment("Chance of a sim intentionally getting in the way 0-1")]
			private static float kGetInWayChance = 0.5f;

			[TunableComment("max size of square in which start looking for good position to shoot, centered in current position")]
			[Tunable]
			private static float kMaxSquareSize = 15f;

			public override ThumbnailKey GetIconKey()
			{
				Film careerInstance = Actor.Occupation as Film;
				if (careerInstance != null)
				{
					ResourceKey thumbKeyFromGroupAndInstance = ResourceKey.CreatePNGKey(careerInstance.CareerIconColored, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
					return new ThumbnailKey(thumbKeyFromGroupAndInstance, ThumbnailSize.Medium);
				}
				return base.GetIconKey();
			}

			/// <summary>
			/// Draws the total shooting time once per job, while JobDuration is 0, and builds a
			/// single timed stage that starts at the elapsed fraction; e.g. 90 minutes with 30 left
			/// starts at (90-30)/90, two thirds done.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Film careerInstance = Actor.Occupation as Film;
				if (careerInstance != null)
				{
					mJob = careerInstance.CurrentJob as FilmJob;

					if (mJob != null)
					{
						if (mJob.JobDuration == 0)
						{
							mJob.JobDuration = RandomUtil.GetFloat(kMinTimeTotalShooting, kMaxTimeTotalShooting);
							mJob.JobTimeLeft = mJob.JobDuration;
						}

						float jobDuration = mJob.JobDuration;
						TimedStage stage = new TimedStage(GetInteractionName(), jobDuration, (jobDuration - mJob.JobTimeLeft) / jobDuration, false, true, true);
						Stages = new List<Stage>(new Stage[] { stage });
					}
				}
			}

			/// <summary>
			/// Accepts a lot or a terrain click; a terrain hit also supplies the first search
			/// point, otherwise the lot centre is used. Fails before any entry when no lot or no
			/// FilmJob is found.
			/// </summary>
			protected override bool Run()
			{
				InteractionInstanceParameters parameters = GetInteractionParameters();
				mTargetLot = parameters.Target as Lot;
				Vector3 targetPoint = Vector3.Invalid;
				if (mTargetLot == null && parameters.Target is Terrain)
				{
					targetPoint = parameters.Hit.mPoint;
					mTargetLot = LotManager.GetLotAtPoint(targetPoint);
				}
				
				if (mTargetLot == null)
					return false;
				if (targetPoint == Vector3.Invalid)
					targetPoint = mTargetLot.GetCenterPosition();

				if (mStages == null)
					ConfigureInteraction();
				if (mJob == null)
					return false;

				StartStages();
				StandardEntry();
				BeginCommodityUpdates();

				mJig = GlobalFunctions.CreateObjectOutOfWorld("cameraVideoMediumJig", ProductVersion.EP3) as SocialJig;

				mJig.AddToWorld();
				mJig.SetHiddenFlags(HiddenFlags.Model);

				Vector3 position = targetPoint;
				Vector3 forward = Vector3.Invalid;

				// Each pass subtracts the minutes it took from JobTimeLeft, including passes where
				// no location or route was found.
				while (!Actor.HasExitReason())
				{
					DateAndTime startTime = SimClock.CurrentTime();

					// Each spot is searched within kMaxSquareSize of the previous one, so shots
					// move gradually across the lot.
					position = mTargetLot.GetRandomPosition(true, true, TerrainType.All, position, kMaxSquareSize, null);
					position.y = World.GetTerrainHeight(position.x, position.z);
					forward = RandomUtil.GetRandomDirXZ().Normalize();

					// find good position for spot
					World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
					fglParams.BooleanConstraints = FindGoodLocationBooleans.FaceAwayFromWall;

					Actors.Sim actorToPushAway;
					if (GlobalFunctions.FindGoodLocation(mJig, fglParams, out position, out forward))
					{
						mJig.SetPosition(position);
						mJig.SetForward(forward);

						if (Actor.DoRoute(mJig.RouteToJigA(Actor)))
						{
							// With the default 0.5, about half of the shots pick a random
							// non-selectable Sim, teen or older, from the lot and replace its
							// queue with GetInWay toward the jig.
							if (RandomUtil.RandomChance01(kGetInWayChance))
							{
								actorToPushAway = GetRandomValidSim();
								if (actorToPushAway != null)
								{
									actorToPushAway.InteractionQueue.CancelAllInteractions();
									actorToPushAway.InteractionQueue.Add(Film.GetInWay.Singleton.CreateInstance(mJig, actorToPushAway, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), true, false));
								}
							}

							EnterStateMachine("ActingCareer", "Enter", "x");
							AnimateSim("ShootFootage");

							mTargetShotTime = RandomUtil.GetFloat(kMinTimePerShot, kMaxTimePerShot);

							DoLoop(ExitReason.Default, new InsideLoopFunction(LoopUpdate), mCurrentStateMachine);

							// The Finished reason set by LoopUpdate ends only this shot; removing
							// it keeps the outer loop going until a different exit reason appears.
							Actor.RemoveExitReason(ExitReason.Finished);

							AnimateSim("Exit");
						}
					}
					mJob.JobTimeLeft -= SimClock.ElapsedTime(TimeUnit.Minutes, startTime);
				}

				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}
				EndCommodityUpdates(true);
				StandardExit();

				// The task is credited only when the timed stage completed, not when the player or
				// another reason stopped the interaction.
				if (Actor.HasExitReason(ExitReason.StageComplete))
				{
					Occupation.SimCompletedTask(Actor, TaskId.ShootBRoll, null);
				}

				return Actor.HasNoExitReason();
			}

			/// <summary>
			/// Ends the shot once its time has passed. Each update also sends away every other Sim
			/// on the same floor and in the same room that is within kInShotMaxDistance and inside
			/// the actor's vision cone. Sims already routing away are skipped so they aren't queued
			/// again on every update.
			/// </summary>
			private void LoopUpdate(StateMachineClient smc, LoopData data)
			{
				if (data.mLifeTime > mTargetShotTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				Actors.Sim[] sims = Queries.GetObjects<Actors.Sim>(Actor.Position, kInShotMaxDistance);

				List<Actors.Sim> simsToAskToLeave = new List<Actors.Sim>();

				foreach (Actors.Sim actor in sims)
				{
					// Count anyone from the same level in my way
					if (actor.Level == Actor.Level && actor != Actor &&
						actor.RoomId == Actor.RoomId &&
						Actor.PointIsInVisionCone(actor.Position) && !actor.InteractionQueue.HasInteractionOfType(Terrain.RouteAway.Singleton))
					{
						simsToAskToLeave.Add(actor);
					}
				}

				if (simsToAskToLeave.Count > 0)
				{
					// The yell plays once per update that finds anyone in the shot.
					AnimateSim("Yell");
					foreach (Actors.Sim actor in simsToAskToLeave)
					{
						Terrain.RouteAway routeAway = Terrain.RouteAway.Singleton.CreateInstance(Terrain.Singleton, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false) as Terrain.RouteAway;
						routeAway.DistancePreference = RouteDistancePreference.ForceRunTowards;
						routeAway.Hidden = true;
						routeAway.PlayRouteFail = false;
						routeAway.MinDistance = kInShotMaxDistance;
						// Sends them between one and two times the in-shot distance away, e.g. 15
						// to 30 with the default.
						routeAway.MaxDistance = kInShotMaxDistance * 2;
						routeAway.LimitOutdoors = false;

						actor.InteractionQueue.CancelAllInteractions();
						actor.InteractionQueue.Add(routeAway);
					}
				}
			}

			/// <summary>
			/// Destroys the jig if Run didn't, e.g. when it is interrupted; Run clears the field
			/// after destroying it, so the jig isn't destroyed twice.
			/// </summary>
			public override void Cleanup()
			{
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}
				base.Cleanup();
			}

			private Actors.Sim GetRandomValidSim()
			{
				List<Actors.Sim> validSims = mTargetLot.GetSims(ValidSimTest);
				if (validSims.Count > 0)
				{
					return RandomUtil.GetRandomObjectFromList<Actors.Sim>(validSims);
				}
				return null;
			}

			private bool ValidSimTest(Actors.Sim s)
			{
				return !s.IsSelectable && s.SimDescription.TeenOrAbove;
			}

			private sealed class Definition : InteractionDefinition<Actors.Sim, GameObject, ShootBRoll>
			{
				protected override bool Test(Actors.Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Offered only to Film career Sims whose current job is the B-roll shoot, and only
				/// on that job's lot, whether the lot itself or terrain on it was clicked.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Actors.Sim sim = parameters.Actor as Actors.Sim;
					if (sim.CareerManager.Occupation is Film)
					{
						Job job = sim.CareerManager.Occupation.CurrentJob;
						if (job != null && job.Id == JobId.ShootBRollFootage)
						{
							Lot lot = parameters.Target as Lot;

							if (lot == null && (parameters.Target is Terrain))
								lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);

							if (lot != null && lot == job.Lot)
								return base.Test(ref parameters, ref greyedOutTooltipCallback);
						}
					}

					return InteractionDefinitionUtilities.FromBool(false);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}

		/// <summary>
		/// Directing-branch tone that raises writing skill while active, at
		/// kWritingSkillGainPerSimMinute; the gain starts in BeginCareerTone and stops in
		/// EndCareerTone.
		/// </summary>
		public class WorkOnScriptTone : CareerTone
		{
			[TunableComment("Fun per sim minute while a Sim has this tone on.  The value completely replaces the delta from the career.")]
			[Tunable]
			private static float kWritingSkillGainPerSimMinute = 5f;

			public override bool ShouldAddTone(Career career)
			{
				return career.CurLevelBranchName == "Directing";
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;
				return true;
			}

			protected override void BeginCareerTone(InteractionInstance interactionInstance)
			{
				interactionInstance.InstanceActor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Writing, kWritingSkillGainPerSimMinute);
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
			}

			protected override void EndCareerTone(InteractionInstance interactionInstance)
			{
				interactionInstance.InstanceActor.SkillManager.StopSkillGain(SkillNames.Writing);
			}

			public class Definition : CareerToneDefinition
			{
				public Definition(string toneName)
					: base(toneName)
				{
				}

				protected override CareerTone CreateToneOverride()
				{
					return new WorkOnScriptTone();
				}
			}
		}

		/// <summary>
		/// This tone will generate Celebrity Level points for the acting branch.
		/// </summary>
		public class TakeHeadShotsTone : CareerTone
		{
			[TunableComment("Amount of celebrity points that should be distributed per sim minute while doing the Take Head Shots Tone.")]
			[Tunable]
			private static uint kCelebrityPointsPerSimMinute = 1;

			public override bool ShouldAddTone(Career career)
			{
				return career.CurLevelBranchName == "Acting";
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;
				return true;
			}

			/// <summary>
			/// Points are truncated to a whole number on each tick, so at 1 point per minute a
			/// 0.5-minute tick adds 0.
			/// </summary>
			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
				interactionInstance.InstanceActor.CelebrityManager.AddPoints((uint)(kCelebrityPointsPerSimMinute * deltaTime));
			}

			public class Definition : CareerToneDefinition
			{
				public Definition(string toneName) : base(toneName)
				{
				}

				protected override CareerTone CreateToneOverride()
				{
					return new TakeHeadShotsTone();
				}
			}
		}

		#endregion
		#region Custom Interactions

		/// <summary>
		/// The actor auditions the target: the audition animation plays, the success is counted on
		/// the actor's audition situation, thought balloons may appear, then the actor steps aside
		/// and the target is sent home.
		/// </summary>
		public sealed class HoldAudition : Sims3.Gameplay.Socializing.SocialInteraction
		{
			private sealed class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<HoldAudition>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:HoldAudition", new object[0]); // auditioning for a part
				}
			}

			#region Globals


			/// <summary>
			/// Rolled separately for the actor and the target, so either, both or neither may show
			/// a balloon.
			/// </summary>
			[TunableComment("Chance a random audition related thought balloon will pop up for each sim.")]
			[Tunable]
			private static float kChanceToShowThoughtBalloon = 25.00f;

			public static readonly InteractionDefinition Singleton = new Definition();
			#endregion

			protected override bool Run()
			{
				if (!SafeToSync())
				{
					return false;
				}

				SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPersonElboWest", ProductVersion.EP3) as SocialJigTwoPerson);
				
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, Gameplay.Utilities.Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/Socializing/Action:Audition", new object[0]), false) /* Audition */, true, true))
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("ActingCareer", "Enter", "x", "y");
				AnimateJoinSims("HoldAudition");

				// The count and ignore list change only when the actor has an audition situation.
				Situations.HoldAuditionSituation holdAdudition = Situations.HoldAuditionSituation.GetHoldAuditionSituation(Actor);
				if (holdAdudition != null)
				{
					holdAdudition.NumSucessfulInteractions += 1;
					holdAdudition.AddToIgnoreList(Target);
				}

				// Random chance of showing the thought balloon!
				if (RandomUtil.RandomChance(kChanceToShowThoughtBalloon))
				{
					ThoughtBalloonManager.BalloonData data = ThoughtBalloonManager.GetBalloonData("Audition", Actor);
					Actor.ThoughtBalloonManager.ShowBalloon(data);
				}

				// Random chance of showing the thought balloon!
				if (RandomUtil.RandomChance(kChanceToShowThoughtBalloon))
				{
					ThoughtBalloonManager.BalloonData data = ThoughtBalloonManager.GetBalloonData("Audition", Target);
					Target.ThoughtBalloonManager.ShowBalloon(data);
				}

				Actor.RouteAway(1f, 3f, false, GetPriority(), Autonomous, CancellableByPlayer, true, RouteDistancePreference.NoPreference);

				// Make Audition Target go home!
				Actors.Sim.MakeSimGoHome(Target, false);
				StandardExit();
				return true;
			}
		}

		/// <summary>
		/// Sends a Sim into the shot: it routes to a point in front of the camera jig, then idles
		/// for kTimeToLurkInWay before finishing.
		/// </summary>
		private sealed class GetInWay : ImmediateInteraction<Actors.Sim, GameObject>
		{
			[Tunable]
			[TunableComment("Amount of time a sim will lurk in the way")]
			private static float kTimeToLurkInWay = 5f;

			protected override bool Run()
			{
				// Builds two destinations. One is a low-weight ring around the jig. The other is a
				// heavily weighted cone of angle pi/3, centred behind the jig along its forward
				// direction and facing its centre. Both lie between half and all of the in-shot
				// distance, and the route is limited to the jig's room.
				Route route = Actor.CreateRoute();

				RouteDestinations.RadialRangeDestination radialDest = new RouteDestinations.RadialRangeDestination();
				radialDest.mCenterPoint = Target.Position;
				radialDest.mConeVector = Target.ForwardVector;
				radialDest.mFacingPreference = RouteOrientationPreference.None;
				radialDest.mfMinRadius = ShootBRoll.kInShotMaxDistance / 2;
				radialDest.mfMaxRadius = ShootBRoll.kInShotMaxDistance;
				radialDest.mfPreferredSpacing = 0.2f;
				radialDest.Weight = 1;
				route.AddDestination(radialDest);

				radialDest = new RouteDestinations.RadialRangeDestination();
				radialDest.mCenterPoint = Target.Position - (Target.ForwardVector * 2);
				radialDest.mConeVector = Target.ForwardVector;
				radialDest.mFacingPreference = RouteOrientationPreference.KeepCenterInFront;
				radialDest.mfConeAngle = (float)System.Math.PI / 3;
				radialDest.mfMinRadius = ShootBRoll.kInShotMaxDistance / 2;
				radialDest.mfMaxRadius = ShootBRoll.kInShotMaxDistance;
				radialDest.mfPreferredSpacing = 0.2f;
				radialDest.ScoreFunctionWeights[6] = 1;
				radialDest.ScoreFunctionWeights[0] = 3;
				radialDest.ScoreFunctionWeights[3] = 2;
				radialDest.Weight = 100;
				route.AddDestination(radialDest);

				route.SetOption(Route.RouteOption.AllowNeighborConnectionIfTargetRoomIsForSale, true);

				route.SetValidRooms(Target.LotCurrent.LotId, new int[] { Target.RoomId });
				route.Plan();

				// Fails without lurking when the route can't be followed.
				if (!Actor.DoRoute(route))
				{
					return false;
				}
				Actor.LoopIdle();
				DoTimedLoop(kTimeToLurkInWay);
				return true;
			}



			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Actors.Sim, GameObject, GetInWay>
			{
				protected override string GetInteractionName(Actors.Sim actor, GameObject target, InteractionObjectPair iop)
				{
					// Returns a fixed, unlocalized name.
					return "GetInWay";
				}

				protected override bool Test(Actors.Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}
		#endregion
	}
}
