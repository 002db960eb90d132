/*
 * Supplies the smartphone's social group screen with data for three influence groups, Nerd, Rebel
 * and Socialite, chosen by a group name string. Most getters resolve a Sim from a guid or a
 * description id, pick that group's influence skill, and hand back its title, stats, unlock count
 * or level; an unknown name gives an empty or zero result. The shared instance caches three
 * description ids per group as sample members to show. ShowSocialGroupUIDialog decides when that
 * cache is stale, has UpdateSimsToShow redraw it from every Sim living in the world, stamps the
 * time, and then opens the dialog.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay
{
	public class SmartphoneModel : SmartPhoneBaseModel, ISmartphoneModel, ISmartPhoneBaseModel
	{
		/// <summary>
		/// Slots per group; the arrays and loops below write the literal 3, so this value must be
		/// kept in step with them by hand.
		/// </summary>
		public const int kNumSimThumbnails = 3;

		private static SmartphoneModel sSingleton;

		/// <summary>
		/// Game clock ticks of the last cache refresh made in ShowSocialGroupUIDialog. It is
		/// static, and every constructor call resets it to 0, so the next dialog opens as stale
		/// once the clock is past the wait period.
		/// </summary>
		private static long mLastTicks_MeetOtherMembers_GotNewSims;

		/// <summary>
		/// Description ids of the sampled Nerds; a slot with no Sim holds
		/// ObjectGuid.InvalidObjectGuid.Value. The Rebel and Socialite arrays below use the same
		/// three-slot layout.
		/// </summary>
		private ulong[] mNerdsToShowInSocialGroupUI;

		private ulong[] mRebelsToShowInSocialGroupUI;

		private ulong[] mSocialitesToShowInSocialGroupUI;

		/// <summary>
		/// Creates the shared model on first read and returns the same object afterwards; the
		/// constructor stays public, so a directly built instance keeps its own arrays.
		/// </summary>
		public static SmartphoneModel Instance
		{
			get
			{
				if (SmartphoneModel.sSingleton == null)
				{
					SmartphoneModel.sSingleton = new SmartphoneModel();
				}
				return SmartphoneModel.sSingleton;
			}
		}

		/// <summary>
		/// Sizes each group array to three and fills every slot with the invalid guid value in
		/// place of the array default of 0.
		/// </summary>
		public SmartphoneModel()
		{
			SmartphoneModel.mLastTicks_MeetOtherMembers_GotNewSims = 0L;
			this.mNerdsToShowInSocialGroupUI = new ulong[3];
			this.mRebelsToShowInSocialGroupUI = new ulong[3];
			this.mSocialitesToShowInSocialGroupUI = new ulong[3];
			for (int i = 0; i < 3; i++)
			{
				ulong[] value = this.mNerdsToShowInSocialGroupUI;
				int num = i;
				ObjectGuid invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				value[num] = invalidObjectGuid.Value;
				ulong[] nums = this.mRebelsToShowInSocialGroupUI;
				int num1 = i;
				invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				nums[num1] = invalidObjectGuid.Value;
				ulong[] value1 = this.mSocialitesToShowInSocialGroupUI;
				int num2 = i;
				invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				value1[num2] = invalidObjectGuid.Value;
			}
		}

		/// <summary>
		/// Casts the skin of the first IPhoneSmart in the Sim's inventory to int, or returns -1
		/// when the Sim carries none; simGuid must name a live Sim, because its Inventory is read
		/// directly.
		/// </summary>
		public int GetPhoneSkin(ObjectGuid simGuid)
		{
			Sim objectFromGuid = GameObject.GetObject(simGuid) as Sim;
			IPhoneSmart pType = objectFromGuid.Inventory.Find<IPhoneSmart>();
			if (pType != null)
			{
				return (int)pType.GetPhoneSkin();
			}
			return -1;
		}

		/// <summary>
		/// Takes the group's skill from SkillManager's static skills, not from the Sim's own
		/// elements, and asks it for the title matching the Sim's description; an unknown group
		/// name returns an empty string.
		/// </summary>
		public string GetSocialGroupTitle(string groupName, ObjectGuid simGuid)
		{
			string levelTitleForSim = string.Empty;
			Sim simUse = GameObject.GetObject(simGuid) as Sim;
			InfluenceSkill staticSkill = null;
			switch (groupName)
			{
				case "Nerd":
					staticSkill = SkillManager.GetStaticSkill(SkillNames.InfluenceNerd) as InfluenceSkill;
					break;
				case "Rebel":
					staticSkill = SkillManager.GetStaticSkill(SkillNames.InfluenceRebel) as InfluenceSkill;
					break;
				case "Socialite":
					staticSkill = SkillManager.GetStaticSkill(SkillNames.InfluenceSocialite) as InfluenceSkill;
					break;
			}
			if (staticSkill != null)
			{
				levelTitleForSim = staticSkill.GetLevelTitleForSim(simUse.SimDescription);
			}
			return levelTitleForSim;
		}

		/// <summary>
		/// Fills stats from the Sim's own influence skill for the group; when the Sim lacks that
		/// skill or the name is unknown, stats is left exactly as passed in.
		/// </summary>
		public void GetStatsAndValues(string groupName, ObjectGuid simGuid, ref string[] stats)
		{
			Sim objectFromGuid = GameObject.GetObject(simGuid) as Sim;
			InfluenceSkill element = null;
			switch (groupName)
			{
				case "Nerd":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkill;
					break;
				case "Rebel":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkill;
					break;
				case "Socialite":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkill;
					break;
			}
			if (element != null)
			{
				element.GetStatsAndValues(objectFromGuid, ref stats);
			}
		}

		/// <summary>
		/// Builds a fresh three-slot array by looking up each cached id with SimDescription.Find;
		/// for an unknown group name every slot stays null.
		/// </summary>
		public IMiniSimDescription[] GetSimsToShow(string groupName)
		{
			IMiniSimDescription[] miniSimDescriptionArray1 = new IMiniSimDescription[3];
			ulong[] value = null;
			switch (groupName)
			{
				case "Nerd":
					value = this.mNerdsToShowInSocialGroupUI;
					break;
				case "Rebel":
					value = this.mRebelsToShowInSocialGroupUI;
					break;
				case "Socialite":
					value = this.mSocialitesToShowInSocialGroupUI;
					break;
			}
			if (value != null)
			{
				for (int num = 0; num < 3; num++)
				{
					miniSimDescriptionArray1[num] = SimDescription.Find(value[num]);
				}
			}
			return miniSimDescriptionArray1;
		}

		/// <summary>
		/// numUnlocks is zeroed first, so the caller gets 0 when the Sim lacks the skill or the
		/// group name is unknown.
		/// </summary>
		public void GetUnlockData(string groupName, ObjectGuid simGuid, ref int numUnlocks)
		{
			numUnlocks = 0;
			Sim objectFromGuid = GameObject.GetObject(simGuid) as Sim;
			InfluenceSkill element = null;
			switch (groupName)
			{
				case "Nerd":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkill;
					break;
				case "Rebel":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkill;
					break;
				case "Socialite":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkill;
					break;
			}
			if (element != null)
			{
				element.GetUnlockData(ref numUnlocks);
			}
		}

		/// <summary>
		/// Adds the fractional Progress to the whole SkillLevel, e.g. level 4 with Progress 0.25
		/// gives 4.25; a missing skill or unknown name gives 0.
		/// </summary>
		public float GetCurrentInfluenceGroupLevel(string groupName, ObjectGuid simGuid)
		{
			float single = 0f;
			Sim objectFromGuid = GameObject.GetObject(simGuid) as Sim;
			InfluenceSkill element = null;
			switch (groupName)
			{
				case "Nerd":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkill;
					break;
				case "Rebel":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkill;
					break;
				case "Socialite":
					element = objectFromGuid.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkill;
					break;
			}
			if (element != null)
			{
				single = element.SkillLevel;
				single = single + element.Progress;
			}
			return single;
		}

		/// <summary>
		/// Unlike the guid overload, this resolves by description id, returns 0 for an id Find
		/// cannot resolve, and reports only SkillLevel, with no Progress added.
		/// </summary>
		public float GetCurrentInfluenceGroupLevel(string groupName, ulong simDescID)
		{
			float single = 0f;
			SimDescription simDescription = SimDescription.Find(simDescID);
			if (simDescription != null)
			{
				InfluenceSkill element = null;
				switch (groupName)
				{
					case "Nerd":
						element = simDescription.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkill;
						break;
					case "Rebel":
						element = simDescription.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkill;
						break;
					case "Socialite":
						element = simDescription.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkill;
						break;
				}
				if (element != null)
				{
					single = element.SkillLevel;
				}
			}
			return single;
		}

		/// <summary>
		/// Returns the description's celebrity level, or 0 when the id matches no description.
		/// </summary>
		public uint GetCelebrityLevel(ulong simDescID)
		{
			SimDescription simDescription = SimDescription.Find(simDescID);
			if (simDescription != null)
			{
				return simDescription.CelebrityLevel;
			}
			return 0u;
		}

		/// <summary>
		/// Rebuilds all three caches. The first pass collects, per group, the ids of every living
		/// Sim whose skill for that group is above level 0, skipping toExclude, which
		/// ShowSocialGroupUIDialog passes as the viewing actor.
		/// </summary>
		public void UpdateSimsToShow(Sim toExclude)
		{
			List<ulong> nums = new List<ulong>();
			List<ulong> nums1 = new List<ulong>();
			List<ulong> nums2 = new List<ulong>();
			List<SimDescription> simDescriptions = Household.AllSimsLivingInWorld();
			foreach (SimDescription simDescription in simDescriptions)
			{
				if (simDescription.SkillManager.HasElement(SkillNames.InfluenceNerd) && simDescription.SimDescriptionId != toExclude.SimDescription.SimDescriptionId)
				{
					InfluenceSkillNerd element = simDescription.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkillNerd;
					if (element.SkillLevel > 0)
					{
						nums.Add(simDescription.SimDescriptionId);
					}
				}
				if (simDescription.SkillManager.HasElement(SkillNames.InfluenceRebel) && simDescription.SimDescriptionId != toExclude.SimDescription.SimDescriptionId)
				{
					InfluenceSkillRebel influenceSkillRebel = simDescription.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkillRebel;
					if (influenceSkillRebel.SkillLevel > 0)
					{
						nums1.Add(simDescription.SimDescriptionId);
					}
				}
				// Inverted test with continue: the Socialite branch selects Sims the same way as
				// the two groups above.
				if (!simDescription.SkillManager.HasElement(SkillNames.InfluenceSocialite) || simDescription.SimDescriptionId == toExclude.SimDescription.SimDescriptionId)
				{
					continue;
				}
				InfluenceSkillSocialite element1 = simDescription.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkillSocialite;
				if (element1.SkillLevel <= 0)
				{
					continue;
				}
				nums2.Add(simDescription.SimDescriptionId);
			}
			// Each slot is reset to the invalid value and then, while candidates remain, filled
			// with a random pick that is removed from its list unless it is 0. With two Nerd
			// candidates, for example, slots 0 and 1 get both of them in random order and slot 2
			// stays invalid.
			for (int i = 0; i < 3; i++)
			{
				ulong[] value = this.mNerdsToShowInSocialGroupUI;
				int num = i;
				ObjectGuid invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				value[num] = invalidObjectGuid.Value;
				ulong[] nums3 = this.mRebelsToShowInSocialGroupUI;
				int num1 = i;
				invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				nums3[num1] = invalidObjectGuid.Value;
				ulong[] value1 = this.mSocialitesToShowInSocialGroupUI;
				int num2 = i;
				invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
				value1[num2] = invalidObjectGuid.Value;
				if (nums.Count > 0)
				{
					this.mNerdsToShowInSocialGroupUI[i] = RandomUtil.GetRandomObjectFromList<ulong>(nums);
					if (this.mNerdsToShowInSocialGroupUI[i] != 0UL)
					{
						nums.Remove(this.mNerdsToShowInSocialGroupUI[i]);
					}
				}
				if (nums1.Count > 0)
				{
					this.mRebelsToShowInSocialGroupUI[i] = RandomUtil.GetRandomObjectFromList<ulong>(nums1);
					if (this.mRebelsToShowInSocialGroupUI[i] != 0UL)
					{
						nums1.Remove(this.mRebelsToShowInSocialGroupUI[i]);
					}
				}
				if (nums2.Count <= 0)
				{
					continue;
				}
				this.mSocialitesToShowInSocialGroupUI[i] = RandomUtil.GetRandomObjectFromList<ulong>(nums2);
				if (this.mSocialitesToShowInSocialGroupUI[i] != 0UL)
				{
					nums2.Remove(this.mSocialitesToShowInSocialGroupUI[i]);
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any slot in any group fails to resolve through
		/// SimDescription.Find; ShowSocialGroupUIDialog treats that as a reason to refresh.
		/// </summary>
		public bool HaveInvalidSimCached()
		{
			for (int i = 0; i < 3; i++)
			{
				if (SimDescription.Find(this.mNerdsToShowInSocialGroupUI[i]) == null)
				{
					return true;
				}
				if (SimDescription.Find(this.mRebelsToShowInSocialGroupUI[i]) == null)
				{
					return true;
				}
				if (SimDescription.Find(this.mSocialitesToShowInSocialGroupUI[i]) == null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the Sim's description id sits in any slot of any group, which makes
		/// ShowSocialGroupUIDialog rebuild the cache without that Sim.
		/// </summary>
		public bool PhoneUserIsCached(Sim toCheck)
		{
			for (int i = 0; i < 3; i++)
			{
				if (this.mNerdsToShowInSocialGroupUI[i] == toCheck.SimDescription.SimDescriptionId)
				{
					return true;
				}
				if (this.mRebelsToShowInSocialGroupUI[i] == toCheck.SimDescription.SimDescriptionId)
				{
					return true;
				}
				if (this.mSocialitesToShowInSocialGroupUI[i] == toCheck.SimDescription.SimDescriptionId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Maps the group to its localization key prefix; an unknown name passes an empty prefix
		/// through.
		/// </summary>
		public string[] GetLocalizedActivityStringFromRandomCountAndKey(string groupName)
		{
			string str = string.Empty;
			switch (groupName)
			{
				case "Nerd":
					str = "Gameplay/Blog/Nerd/Activities:Name";
					break;
				case "Rebel":
					str = "Gameplay/Blog/Rebel/Activities:Name";
					break;
				case "Socialite":
					str = "Gameplay/Blog/Socialite/Activities:Name";
					break;
			}
			return this.GenerateLocalizedActivityStringFromRandomCountAndKey(str);
		}

		/// <summary>
		/// Localizes one string per index from 0 to NumberOfHALActivities - 1, forming each key as
		/// the prefix followed by the index, e.g. prefix + "0", prefix + "1", and returns them in
		/// index order.
		/// </summary>
		private string[] GenerateLocalizedActivityStringFromRandomCountAndKey(string keyHAL)
		{
			string[] numberOfHALActivities = new string[InfluenceSkill.NumberOfHALActivities];
			for (int i = 0; i < InfluenceSkill.NumberOfHALActivities; i++)
			{
				numberOfHALActivities[i] = Localization.LocalizeString(string.Concat(keyHAL, i), new object[0]);
			}
			return numberOfHALActivities;
		}

		/// <summary>
		/// Refreshes the shared sample cache for the actor if needed and then opens the dialog for
		/// the actor's object id, with desc passed by reference to SocialGroupsUI.Show.
		/// </summary>
		public static void ShowSocialGroupUIDialog(Sim actor, ref IMiniSimDescription desc)
		{
			DateAndTime dateAndTime = SimClock.CurrentTime();
			// Refresh when the cache is older than kDaysToWaitToUpdateSims days, holds an
			// unresolved Sim, or shows the phone user. The timestamp is updated on each refresh.
			if (dateAndTime.Ticks - SmartphoneModel.mLastTicks_MeetOtherMembers_GotNewSims > SimClock.ConvertToTicks((float)SocialGroupsUI.kDaysToWaitToUpdateSims, TimeUnit.Days) || Instance.HaveInvalidSimCached() || Instance.PhoneUserIsCached(actor))
			{
				Instance.UpdateSimsToShow(actor);
				SmartphoneModel.mLastTicks_MeetOtherMembers_GotNewSims = dateAndTime.Ticks;
			}
			SocialGroupsUI.Show(actor.ObjectId, ref desc);
		}
	}
}
