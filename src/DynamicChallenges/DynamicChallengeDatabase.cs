/*
 * A lazily created singleton that answers challenge and badge queries, mostly by forwarding to a
 * lazily created local statistics object. For badges the local data does not know, it falls back
 * to account or profile lookups. Icons, categories and points come from Accounts, and completion
 * data for other accounts comes from the profile's earned-badge list. Clear and
 * OnSignedOutOfCrossroads drop the singleton, so the next Instance access builds fresh state. The
 * three Update methods discard any exception raised by the statistics update.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using static Sims3.SimIFace.SocialFeatures;

namespace Sims3.Gameplay.DynamicChallenges;

public class DynamicChallengeDatabase
{
	private static DynamicChallengeDatabase sSingleton = null;

	/// <summary>
	/// These shift and mask pairs unpack the day, month and year fields from a packed earned-date
	/// value in GetCompletionData. Each field is masked first and then shifted down.
	/// </summary>
	private static int CRTIME_DAY_SHIFT = 11;

	private static uint CRTIME_DAY_MASK = 63488u;

	private static int CRTIME_MON_SHIFT = 16;

	private static uint CRTIME_MON_MASK = 983040u;

	private static int CRTIME_YEAR_SHIFT = 20;

	private static uint CRTIME_YEAR_MASK = 4293918720u;

	private DynamicChallengeLocalStatistics mStatistics = null;

	public static DynamicChallengeDatabase Instance
	{
		get
		{
			if (sSingleton == null)
			{
				sSingleton = new DynamicChallengeDatabase();
			}
			return sSingleton;
		}
	}

	/// <summary>
	/// Rebuilt on first use after Clear, so every forwarding method works without separate setup.
	/// </summary>
	private DynamicChallengeLocalStatistics Statistics
	{
		get
		{
			if (mStatistics == null)
			{
				mStatistics = new DynamicChallengeLocalStatistics();
			}
			return mStatistics;
		}
	}

	public List<Guid> ChallengesCompleted => Statistics.ChallengesCompleted;

	private DynamicChallengeDatabase()
	{
	}

	~DynamicChallengeDatabase()
	{
		mStatistics = null;
	}

	/// <summary>
	/// Only the static reference is cleared, so code still holding this instance keeps its
	/// statistics.
	/// </summary>
	public void OnSignedOutOfCrossroads()
	{
		sSingleton = null;
	}

	public void GetCategoryCompleteTotal(string currentCategory, out int categoryCompleted, out int categoryTotal)
	{
		Statistics.GetCategoryCompleteTotal(currentCategory, out categoryCompleted, out categoryTotal);
	}

	/// <summary>
	/// Local statistics are used only when nucleusID is the signed-in account's ID and the guid is
	/// in its completed list. Otherwise that account's earned badges are searched by index.
	/// </summary>
	public void GetCompletionData(long nucleusID, Guid id, out DateTime completionDate, out uint completionType, out string completersName, out uint XRPointValue, out uint medalType, out string description, out string name)
	{
		if (nucleusID == Accounts.GetID() && Statistics.CompletedContainsGuid(id))
		{
			Statistics.GetCompletionData(id, out completionDate, out completionType, out completersName, out XRPointValue, out medalType, out description, out name);
			return;
		}
		uint numberOfEarnedBadges = Profile.GetNumberOfEarnedBadges(nucleusID);
		int badgeIndex = -1;
		Guid badgeId = Guid.Empty;
		// The first matching index wins, and badgeId keeps the matched guid for the points, medal,
		// description and name lookups below.
		for (int i = 0; i < numberOfEarnedBadges; i++)
		{
			badgeId = new Guid(Profile.GetEarnedBadgeID(nucleusID, (uint)i));
			if (id == badgeId)
			{
				badgeIndex = i;
				break;
			}
		}
		if (badgeIndex != -1)
		{
			uint earnedBadgeEarnedDate = Profile.GetEarnedBadgeEarnedDate(nucleusID, (uint)badgeIndex);
			int day = (int)((earnedBadgeEarnedDate & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT);
			int month = (int)((earnedBadgeEarnedDate & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT);
			int year = (int)((earnedBadgeEarnedDate & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT);
			// DateTime throws ArgumentOutOfRangeException if an unpacked field is out of range,
			// for example a day of 0.
			completionDate = new DateTime(year, month, day);
			completersName = string.Empty;
			completionType = 0u;
			XRPointValue = Profile.GetEarnedBadgePoints(nucleusID, (uint)badgeIndex, badgeId);
			medalType = (uint)Profile.GetEarnedBadgeMedalType(nucleusID, (uint)badgeIndex, badgeId);
			description = Localization.LocalizeString(Profile.GetEarnedBadgeDescription(nucleusID, (uint)badgeIndex, badgeId));
			name = Localization.LocalizeString(Profile.GetEarnedBadgeName(nucleusID, (uint)badgeIndex, badgeId));
		}
		else
		{
			// When no badge matches, every out parameter still gets a value: a fixed date and
			// empty or zero outputs.
			completionDate = new DateTime(5, 5, 5);
			completersName = string.Empty;
			completionType = 0u;
			XRPointValue = 0u;
			medalType = 0u;
			description = string.Empty;
			name = string.Empty;
		}
	}

	public bool CompletedContainsGuid(Guid toCheck)
	{
		return Statistics.CompletedContainsGuid(toCheck);
	}

	public List<string> GetCrossCategoryList(string main)
	{
		return Statistics.GetCrossCategoryList(main);
	}

	public List<Guid> GetIDCrossList(string main, string subset)
	{
		return Statistics.GetIDCrossList(main, subset);
	}

	public List<string> GetCategoryList()
	{
		return Statistics.GetCategoryList();
	}

	public uint GetNumCompleted()
	{
		return Statistics.GetNumCompleted();
	}

	public uint GetNumDownloaded()
	{
		return Statistics.NumDownloaded;
	}

	public uint GetNumChallenges()
	{
		return Statistics.NumChallenges;
	}

	public uint GetNumPlatinumTotal()
	{
		return Statistics.NumPlatinumTotal;
	}

	public uint GetNumPlatinumCompleted()
	{
		return Statistics.NumPlatinumCompleted;
	}

	public uint GetNumGoldTotal()
	{
		return Statistics.NumGoldTotal;
	}

	public uint GetNumGoldCompleted()
	{
		return Statistics.NumGoldCompleted;
	}

	public uint GetNumSilverTotal()
	{
		return Statistics.NumSilverTotal;
	}

	public uint GetNumSilverCompleted()
	{
		return Statistics.NumSilverCompleted;
	}

	public uint GetNumBronzeTotal()
	{
		return Statistics.NumBronzeTotal;
	}

	public uint GetNumBronzeCompleted()
	{
		return Statistics.NumBronzeCompleted;
	}

	public uint GetTotalCrossroadsPointsEarned()
	{
		return Statistics.GetTotalCrossroadsPointsEarned();
	}

	/// <summary>
	/// Icons, categories and points prefer local data for guids it knows, then ask Accounts with
	/// the guid's string form.
	/// </summary>
	public ResourceKey GetCompleteIcon(Guid id)
	{
		if (Statistics.DataContainsGuid(id))
		{
			return Statistics.GetCompleteIcon(id);
		}
		return Accounts.GetBadgeImageKey(id.ToString());
	}

	public ResourceKey GetIncompleteIcon(Guid id)
	{
		if (Statistics.DataContainsGuid(id))
		{
			return Statistics.GetIncompleteIcon(id);
		}
		return Accounts.GetBadgeGrayImageKey(id.ToString());
	}

	public string GetCategoriesForID(Guid badgeID)
	{
		if (Statistics.DataContainsGuid(badgeID))
		{
			return Statistics.GetCategoriesForID(badgeID);
		}
		return Accounts.GetBadgeCategories(badgeID.ToString());
	}

	public string GetBadgeNameKeyForID(Guid badgeID)
	{
		// The name and description keys share this prefix and differ only in the suffix. The ForID
		// methods below localize the same keys.
		return "Gameplay/Challenges/" + badgeID.ToString() + ":Name";
	}

	public string GetBadgeDescriptionKeyForID(Guid badgeID)
	{
		return "Gameplay/Challenges/" + badgeID.ToString() + ":Description";
	}

	public string GetBadgeNameForID(Guid badgeID)
	{
		string key = "Gameplay/Challenges/" + badgeID.ToString() + ":Name";
		return Localization.LocalizeString(key);
	}

	public string GetBadgeDescriptionForID(Guid badgeID)
	{
		string key = "Gameplay/Challenges/" + badgeID.ToString() + ":Description";
		return Localization.LocalizeString(key);
	}

	public DynamicChallenge.DynamicChallengeMedalType GetMedalTypeForID(Guid badgeID)
	{
		if (Statistics.DataContainsGuid(badgeID))
		{
			return Statistics.GetMedalTypeForID(badgeID);
		}
		// No account fallback here, so guids absent from the local data give None.
		return DynamicChallenge.DynamicChallengeMedalType.None;
	}

	public uint GetXRPointsForID(Guid badgeID)
	{
		if (Statistics.DataContainsGuid(badgeID))
		{
			return Statistics.GetXRPointsForID(badgeID);
		}
		return Accounts.GetBadgePoints(badgeID.ToString());
	}

	public void GetCrossCategoryNumbers(string main, string subset, out int categoryCompleted, out int categoryTotal)
	{
		Statistics.GetCrossCategoryNumbers(main, subset, out categoryCompleted, out categoryTotal);
	}

	public bool LoadCompleted(XmlDocument doc)
	{
		return Statistics.LoadCompleted(doc);
	}

	public void SaveCompletedList(CustomXmlWriter writer)
	{
		Statistics.SaveCompletedList(writer);
	}

	public void SetNumDownloaded(uint numDownloaded)
	{
		Statistics.NumDownloaded = numDownloaded;
	}

	public void UpdateWithCompletedChallenge(DynamicChallenge challenge, string name)
	{
		// Exceptions are caught and discarded, so callers keep running and the statistics stay in
		// whatever state the update reached.
		try
		{
			Statistics.UpdateWithCompletedChallenge(challenge, name);
		}
		catch (Exception)
		{
		}
	}

	public void UpdateWithNewChallenge(DynamicChallenge challenge)
	{
		try
		{
			Statistics.UpdateWithNewChallenge(challenge);
		}
		catch (Exception)
		{
		}
	}

	public void UpdateWithOldChallenge(DynamicChallenge challenge)
	{
		try
		{
			Statistics.UpdateWithOldChallenge(challenge);
		}
		catch (Exception)
		{
		}
	}

	public void EnsureIsComplete(Guid id)
	{
		Statistics.EnsureIsComplete(id);
	}

	public void SyncData()
	{
		Statistics.SyncData();
	}

	public void SyncWithXR()
	{
		Statistics.SyncWithXR();
	}

	/// <summary>
	/// Unlike OnSignedOutOfCrossroads, this also drops this instance's statistics, so callers still
	/// holding it rebuild them on next use.
	/// </summary>
	public void Clear()
	{
		sSingleton = null;
		mStatistics = null;
	}
}
