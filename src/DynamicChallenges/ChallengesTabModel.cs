/*
 * Gives the challenges tab of the UI one object through which it reads dynamic challenge data and
 * signs out of Crossroads. Most methods forward straight to the DynamicChallengeDatabase singleton
 * and pass their arguments and out parameters through unchanged. The new-challenge list, the
 * recently completed list, data validation and half of sign-out go to the DynamicChallengeManager
 * singleton instead. The model keeps no state of its own beyond its singleton reference, so
 * everything it returns is whatever the two singletons hold at the moment of the call.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActiveCareer;

namespace Sims3.Gameplay.DynamicChallenges
{
	public class ChallengesTabModel : IChallengesTabModel
	{
		/// <summary>
		/// Private, so the only instance is the one created by Instance.
		/// </summary>
		private ChallengesTabModel()
		{
		}

		public List<string> GetCategoryList()
		{
			return DynamicChallengeDatabase.Instance.GetCategoryList();
		}

		/// <summary>
		/// New challenges come from the manager, not the database, unlike the counts and lookups
		/// below.
		/// </summary>
		public List<Guid> GetNewChallenges()
		{
			return DynamicChallengeManager.Instance.GetNewChallenges();
		}

		/// <summary>
		/// All seven out values are filled by the database call, and the model adds no defaults of
		/// its own.
		/// </summary>
		public void GetCompletionData(long nucleusID, Guid id, out DateTime completionDate, out uint completionType, out string completersName, out uint XRPointValue, out uint medalType, out string description, out string name)
		{
			DynamicChallengeDatabase.Instance.GetCompletionData(nucleusID, id, out completionDate, out completionType, out completersName, out XRPointValue, out medalType, out description, out name);
		}

		public int GetNumDownloaded()
		{
			// The database count is converted to int with an explicit cast, while the other counts
			// below are returned as uint unchanged.
			return (int)DynamicChallengeDatabase.Instance.GetNumDownloaded();
		}

		public int GetNumChallenges()
		{
			return (int)DynamicChallengeDatabase.Instance.GetNumChallenges();
		}

		public uint GetNumCompleted()
		{
			return DynamicChallengeDatabase.Instance.GetNumCompleted();
		}

		public uint GetNumPlatinumTotal()
		{
			return DynamicChallengeDatabase.Instance.GetNumPlatinumTotal();
		}

		public uint GetNumPlatinumCompleted()
		{
			return DynamicChallengeDatabase.Instance.GetNumPlatinumCompleted();
		}

		public uint GetNumGoldTotal()
		{
			return DynamicChallengeDatabase.Instance.GetNumGoldTotal();
		}

		public uint GetNumGoldCompleted()
		{
			return DynamicChallengeDatabase.Instance.GetNumGoldCompleted();
		}

		public uint GetNumSilverTotal()
		{
			return DynamicChallengeDatabase.Instance.GetNumSilverTotal();
		}

		public uint GetNumSilverCompleted()
		{
			return DynamicChallengeDatabase.Instance.GetNumSilverCompleted();
		}

		public uint GetNumBronzeTotal()
		{
			return DynamicChallengeDatabase.Instance.GetNumBronzeTotal();
		}

		public uint GetNumBronzeCompleted()
		{
			return DynamicChallengeDatabase.Instance.GetNumBronzeCompleted();
		}

		public void GetCategoryCompleteTotal(string currentCategory, out int categoryCompleted, out int categoryTotal)
		{
			DynamicChallengeDatabase.Instance.GetCategoryCompleteTotal(currentCategory, out categoryCompleted, out categoryTotal);
		}

		public List<Guid> GetIDCrossList(string main, string subset)
		{
			return DynamicChallengeDatabase.Instance.GetIDCrossList(main, subset);
		}

		public List<string> GetCrossCategoryList(string main)
		{
			return DynamicChallengeDatabase.Instance.GetCrossCategoryList(main);
		}

		public uint GetTotalCrossroadsPointsEarned()
		{
			return DynamicChallengeDatabase.Instance.GetTotalCrossroadsPointsEarned();
		}

		public Guid[] GetRecentlyCompletedChallenges()
		{
			return DynamicChallengeManager.Instance.GetRecentlyCompletedChallenges();
		}

		/// <summary>
		/// Sign-out goes to the manager first and then to the database. Nothing here catches a
		/// failure in the first call, so an exception there would leave the database call unmade.
		/// </summary>
		public void SignOut()
		{
			DynamicChallengeManager.Instance.OnSignedOutOfCrossroads();
			DynamicChallengeDatabase.Instance.OnSignedOutOfCrossroads();
		}

		public string GetCategoriesForID(Guid badgeID)
		{
			return DynamicChallengeDatabase.Instance.GetCategoriesForID(badgeID);
		}

		public string GetBadgeNameForID(Guid badgeID)
		{
			return DynamicChallengeDatabase.Instance.GetBadgeNameForID(badgeID);
		}

		public string GetBadgeDescriptionForID(Guid badgeID)
		{
			return DynamicChallengeDatabase.Instance.GetBadgeDescriptionForID(badgeID);
		}

		public int GetMedalTypeForID(Guid badgeID)
		{
			// The medal type is cast to int for the caller, in the same way as GetNumDownloaded
			// and GetNumChallenges.
			return (int)DynamicChallengeDatabase.Instance.GetMedalTypeForID(badgeID);
		}

		public uint GetXRPointsForID(Guid badgeID)
		{
			return DynamicChallengeDatabase.Instance.GetXRPointsForID(badgeID);
		}

		public ResourceKey GetCompleteIcon(Guid id)
		{
			return DynamicChallengeDatabase.Instance.GetCompleteIcon(id);
		}

		public ResourceKey GetIncompleteIcon(Guid id)
		{
			return DynamicChallengeDatabase.Instance.GetIncompleteIcon(id);
		}

		public void GetCrossCategoryNumbers(string main, string subset, out int categoryCompleted, out int categoryTotal)
		{
			DynamicChallengeDatabase.Instance.GetCrossCategoryNumbers(main, subset, out categoryCompleted, out categoryTotal);
		}

		public void ValidateCurrentData()
		{
			DynamicChallengeManager.Instance.ValidateCurrentData();
		}

		/// <summary>
		/// Created lazily on first read and then reused. There is no lock around the null check.
		/// </summary>
		public static ChallengesTabModel Instance
		{
			get
			{
				if (ChallengesTabModel.sSingleton == null)
				{
					ChallengesTabModel.sSingleton = new ChallengesTabModel();
				}
				return ChallengesTabModel.sSingleton;
			}
		}

		private static ChallengesTabModel sSingleton;
	}
}
