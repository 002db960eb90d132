using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.UI.Controller.SocialFeatures;

namespace Sims3.Gameplay.DynamicChallenges
{
	class DynamicChallengeLocalStatistics
	{
		class CrossCategoryData
		{
			public uint mTotalCount;
			public uint mCompletedCount;
		}
		class CategoryData
		{
			public uint mTotalCount;
			public uint mCompletedCount;
			public List<Guid> mGuidList = new List<Guid>();
			public Dictionary<string, CrossCategoryData> mCrossCategoryList = new Dictionary<string, CrossCategoryData>();
		}
		Dictionary<string, CategoryData> mCategoriesSeen = new Dictionary<string, CategoryData>();

		const string kLocalizationKey = "Systems/DynamicChallengeLocalStatistics/";
		static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(kLocalizationKey + ':' + name, parameters);
		}
		const UInt32 CRTIME_YEAR_MASK = 0xFFF00000;
		const UInt32 CRTIME_MON_MASK = 0x000F0000;
		const UInt32 CRTIME_DAY_MASK = 0x0000F800;

		static int CRTIME_DAY_SHIFT = 11;
		static int CRTIME_MON_SHIFT = 16;
		static int CRTIME_YEAR_SHIFT = 20;

		uint mNumChallenges = 0;
		uint mNumDownloaded = 0;
		uint mNumCompleted = 0;
		uint mNumPlatinumTotal = 0;
		uint mNumPlatinumCompleted = 0;
		uint mNumGoldTotal = 0;
		uint mNumGoldCompleted = 0;
		uint mNumSilverTotal = 0;
		uint mNumSilverCompleted = 0;
		uint mNumBronzeTotal = 0;
		uint mNumBronzeCompleted = 0;

		List<Guid> mChallengesCompleted = new List<Guid>();
		// Building this statistics table will make display a lot faster
		Dictionary<Guid, CompletedChallengeData> mChallengeCompletedData = new Dictionary<Guid, CompletedChallengeData>();
		public class CompletedChallengeData
		{
			public System.DateTime mCompletionDate;
			public ChallengeCompleterType mCompletionType;
			public string mCompletersName;

			public CompletedChallengeData() { }
		}

		Dictionary<Guid, ChallengeData> mChallengeData = new Dictionary<Guid, ChallengeData>();
		public class ChallengeData
		{
			public uint mXRPointValue;
			public DynamicChallenge.DynamicChallengeMedalType mMedalType;
			public string mDescription;
			public string mName;
			public string mCategories;
			public ResourceKey mCompletedIconKey;
			public ResourceKey mIncompleteIconKey;

			public ChallengeData() { }
		}

		public enum ChallengeCompleterType
		{
			Completer_Sim = 0,
			Completer_Household = 1,
			Completer_Player = 2
		}

		public List<Guid> ChallengesCompleted
		{
			get
			{
				return mChallengesCompleted;
			}
		}

		/// <summary>
		/// Reading this property runs SyncData, so a read can change the counters and throw when
		/// SyncData does.
		/// </summary>
		public uint NumChallenges
		{
			get
			{
				SyncData();
				return mNumChallenges;
			}
			set
			{
				mNumChallenges = value;
			}
		}
		public uint NumDownloaded
		{
			get
			{
				return mNumDownloaded;
			}
			set
			{
				mNumDownloaded = value;
			}
		}
		/// <summary>
		/// Reading this property also runs SyncData and may raise the returned count to match the
		/// online earned-badge count.
		/// </summary>
		public uint NumCompleted
		{
			get
			{
				SyncData();
				return mNumCompleted;
			}
		}
		public uint NumPlatinumTotal
		{
			get
			{
				return mNumPlatinumTotal;
			}
		}
		public uint NumPlatinumCompleted
		{
			get
			{
				return mNumPlatinumCompleted;
			}
		}
		public uint NumGoldTotal
		{
			get
			{
				return mNumGoldTotal;
			}
		}
		public uint NumGoldCompleted
		{
			get
			{
				return mNumGoldCompleted;
			}
		}
		public uint NumSilverTotal
		{
			get
			{
				return mNumSilverTotal;
			}
		}
		public uint NumSilverCompleted
		{
			get
			{
				return mNumSilverCompleted;
			}
		}
		public uint NumBronzeTotal
		{
			get
			{
				return mNumBronzeTotal;
			}
		}
		public uint NumBronzeCompleted
		{
			get
			{
				return mNumBronzeCompleted;
			}
		}

		/// <summary>
		/// Categories index 5 and 0 are created up front because later code indexes them in
		/// mCategoriesSeen directly. Category index 6 is only created on demand, by the new- and
		/// old-challenge updates.
		/// </summary>
		public DynamicChallengeLocalStatistics()
		{
			string kMyChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
			string kCompleted = ChallengesController.kFixedChallengeCategoryNames[0];

			// inject the default entries, so we don't crash when creating entries for them
			AddNewCategory(kMyChallenges, new List<string>());

			AddNewCategory(kCompleted, new List<string>());
		}

		public bool DataContainsGuid(Guid id)
		{
			return mChallengeData.ContainsKey(id);
		}

		public bool CompletedContainsGuid(Guid id)
		{
			return mChallengeCompletedData.ContainsKey(id);
		}

		/// <summary>
		/// Failures from the online lookup are swallowed. The completed count is always recomputed
		/// from the list afterwards, whether or not the lookup succeeded.
		/// </summary>
		public void EnsureIsComplete(Guid id)
		{
			if (!mChallengesCompleted.Contains(id))
			{
				try
				{
					UpdateWithCompletedOnlineChallenge(id);
				}
				catch (Exception)
				{ }
			}

			mNumCompleted = (uint)mChallengesCompleted.Count;
		}

		/// <summary>
		/// Reconciles the fixed categories (indexes 0, 5 and 6 of kFixedChallengeCategoryNames).
		/// Each total is raised to the largest value seen among mNumChallenges and those three
		/// totals, then written back to all of them. Example: mNumChallenges 10 with category
		/// totals 12, 9 and 11 gives 12 everywhere. Totals only grow here.
		/// </summary>
		public void SyncData()
		{
			uint lowestCount;

			string kMyChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
			string kNotAttempted = ChallengesController.kFixedChallengeCategoryNames[6];
			string kCompleted = ChallengesController.kFixedChallengeCategoryNames[0];

			// Despite its name, lowestCount holds the maximum of the compared counts.
			lowestCount = mNumChallenges;
			if (mCategoriesSeen.ContainsKey(kMyChallenges) && mCategoriesSeen[kMyChallenges].mTotalCount > lowestCount)
				lowestCount = mCategoriesSeen[kMyChallenges].mTotalCount;

			if (mCategoriesSeen.ContainsKey(kNotAttempted) && mCategoriesSeen[kNotAttempted].mTotalCount > lowestCount)
				lowestCount = mCategoriesSeen[kNotAttempted].mTotalCount;

			if (mCategoriesSeen.ContainsKey(kCompleted) && mCategoriesSeen[kCompleted].mTotalCount > lowestCount)
				lowestCount = mCategoriesSeen[kCompleted].mTotalCount;

			mNumChallenges = lowestCount;

			if (mCategoriesSeen.ContainsKey(kCompleted))
				mCategoriesSeen[kCompleted].mTotalCount = lowestCount;

			if (mCategoriesSeen.ContainsKey(kNotAttempted))
				mCategoriesSeen[kNotAttempted].mTotalCount = lowestCount;

			if (mCategoriesSeen.ContainsKey(kMyChallenges))
				mCategoriesSeen[kMyChallenges].mTotalCount = lowestCount;

			foreach (KeyValuePair<string, CategoryData> j in mCategoriesSeen)
			{
				if (j.Value.mCrossCategoryList.ContainsKey(kMyChallenges))
					j.Value.mCrossCategoryList[kMyChallenges].mTotalCount = lowestCount;

				if (j.Value.mCrossCategoryList.ContainsKey(kNotAttempted))
					j.Value.mCrossCategoryList[kNotAttempted].mTotalCount = lowestCount;

				// Every category's cross entries for the three fixed categories get the same
				// reconciled total, so those pairs always agree with the fixed category totals
				// after a sync.
				if (j.Value.mCrossCategoryList.ContainsKey(kCompleted))
					j.Value.mCrossCategoryList[kCompleted].mTotalCount = lowestCount;
			}

			// The completed count is only ever raised here. It becomes the largest of the online
			// earned-badge count, the local count and the completed count of category index 5, and
			// is never lowered.
			lowestCount = SocialFeatures.Profile.GetNumberOfEarnedBadges(SocialFeatures.Accounts.GetID());
			if (mNumCompleted > lowestCount)
				lowestCount = mNumCompleted;

			if (mCategoriesSeen.ContainsKey(kMyChallenges) && mCategoriesSeen[kMyChallenges].mCompletedCount > lowestCount)
				lowestCount = mCategoriesSeen[kMyChallenges].mCompletedCount;

			mNumCompleted = lowestCount;

			if (mCategoriesSeen.ContainsKey(kMyChallenges))
				mCategoriesSeen[kMyChallenges].mCompletedCount = lowestCount;

			if (mCategoriesSeen.ContainsKey(kNotAttempted))
				mCategoriesSeen[kNotAttempted].mCompletedCount = mNumChallenges - mNumCompleted;

			// remove from the not attempted list all those that are completed
			if (mCategoriesSeen.ContainsKey(kMyChallenges) && mCategoriesSeen.ContainsKey(kNotAttempted))
			{
				List<Guid> toRemove = new List<Guid>();
				// for each entry in our completed challenge list
				foreach (Guid stuff in mCategoriesSeen[kMyChallenges].mGuidList)
				{
					// check for that challenge in the not attempted
					if (mCategoriesSeen[kNotAttempted].mGuidList.Contains(stuff))
					{
						// uh oh, that doesn't work, remove it
						toRemove.Add(stuff);
					}
				}

				// now remove them all, IN A SEPARATE LOOP
				foreach (Guid removeThisGuid in toRemove)
				{
					mCategoriesSeen[kNotAttempted].mGuidList.Remove(removeThisGuid);
				}
			}
		}

		public void GetCategoryCompleteTotal(string currentCategory, out int categoryCompleted, out int categoryTotal)
		{
			if (mCategoriesSeen.ContainsKey(currentCategory))
			{
				categoryCompleted = (int)mCategoriesSeen[currentCategory].mCompletedCount;
				categoryTotal = (int)mCategoriesSeen[currentCategory].mTotalCount;
			}
			else
			{
				categoryCompleted = 0;
				categoryTotal = 0;
			}
		}

		public List<string> GetCategoryList()
		{
			List<string> retVal = new List<string>();
			foreach (KeyValuePair<string, CategoryData> entry in mCategoriesSeen)
			{
				retVal.Add(entry.Key);
			}
			retVal.Sort();
			return retVal;
		}

		public List<string> GetCrossCategoryList(string main)
		{
			List<string> retVal = new List<string>();
			// Category index 0 is listed as a cross category of itself, in addition to its stored
			// cross entries.
			if (main == ChallengesController.kFixedChallengeCategoryNames[0])
				retVal.Add(main);

			if (mCategoriesSeen.ContainsKey(main))
			{
				foreach (KeyValuePair<string, CrossCategoryData> entry in mCategoriesSeen[main].mCrossCategoryList)
					retVal.Add(entry.Key);
			}

			retVal.Sort();
			// get the categories from the things that we have seen
			return retVal;
		}

		public void GetCompletionData(Guid id, out DateTime completionDate, out UInt32 completionType, out string completersName, out UInt32 XRPointValue, out UInt32 medalType, out string description, out string name)
		{

			if (mChallengeCompletedData.ContainsKey(id))
			{
				completionDate = mChallengeCompletedData[id].mCompletionDate;
				completionType = (UInt32)mChallengeCompletedData[id].mCompletionType;
				completersName = mChallengeCompletedData[id].mCompletersName;
				// This assumes every completed record has a matching mChallengeData entry. If one
				// is missing, this indexer throws KeyNotFoundException.
				XRPointValue = mChallengeData[id].mXRPointValue;
				medalType = (UInt32)mChallengeData[id].mMedalType;
				description = Localization.LocalizeString("Gameplay/Challenges/" + id + ":Description");
				name = Localization.LocalizeString("Gameplay/Challenges/" + id + ":Name");
			}
			else
			{
				completersName = String.Empty;
				// The year 3 date marks a challenge with no completion record. Callers can tell it
				// apart because no real completion date can be that early.
				completionDate = new System.DateTime(3, 3, 3);
				completionType = 0;
				XRPointValue = 0;
				medalType = 0;
				description = String.Empty;
				name = String.Empty;
			}
		}

		/// <summary>
		/// The key is looked up once and cached while it still equals kInvalidResourceKey. The id
		/// must be present in mChallengeData, or the indexer throws.
		/// </summary>
		public ResourceKey GetCompleteIcon(Guid id)
		{
			// look up the icon key once, then store it so we don't have to do it again
			if (mChallengeData[id].mCompletedIconKey == ResourceKey.kInvalidResourceKey)
				mChallengeData[id].mCompletedIconKey = SocialFeatures.Accounts.GetBadgeImageKey(id.ToString());

			return mChallengeData[id].mCompletedIconKey;
		}

		public ResourceKey GetIncompleteIcon(Guid id)
		{
			// look up the icon key once, then store it so we don't have to do it again
			if (mChallengeData[id].mIncompleteIconKey == ResourceKey.kInvalidResourceKey)
				mChallengeData[id].mIncompleteIconKey = SocialFeatures.Accounts.GetBadgeGrayImageKey(id.ToString());

			return mChallengeData[id].mIncompleteIconKey;
		}

		/// <summary>
		/// Returns null, not an empty list, when either category is unknown. The result keeps the
		/// order of main's list.
		/// </summary>
		public List<Guid> GetIDCrossList(string main, string subset)
		{
			// get the categories from the things that we have seen
			if (mCategoriesSeen == null)
				return null;

			if (!mCategoriesSeen.ContainsKey(main) || !mCategoriesSeen.ContainsKey(subset))
				return null;

			List<Guid> all = mCategoriesSeen[main].mGuidList;
			List<Guid> cross = mCategoriesSeen[subset].mGuidList;
			List<Guid> retVal = new List<Guid>();
			foreach (Guid id in all)
			{
				if (cross.Contains(id))
					retVal.Add(id);
			}

			return retVal;
		}

		public uint GetNumCompleted()
		{
			string challengeCategory = ChallengesController.kFixedChallengeCategoryNames[5];
			if (mCategoriesSeen.ContainsKey(challengeCategory) && mNumCompleted < mCategoriesSeen[challengeCategory].mCompletedCount)
				mNumCompleted = mCategoriesSeen[challengeCategory].mCompletedCount;

			return mNumCompleted;
		}

		/// <summary>
		/// Completed challenges without a ChallengeData entry contribute no points. Adding the uint
		/// values can wrap around if the sum overflows.
		/// </summary>
		public uint GetTotalCrossroadsPointsEarned()
		{
			UInt32 total = 0;
			foreach (KeyValuePair<Guid, CompletedChallengeData> curChallenge in mChallengeCompletedData)
			{
				if (mChallengeData.ContainsKey(curChallenge.Key))
				{
					total += mChallengeData[curChallenge.Key].mXRPointValue;
				}
			}
			return total; 
		}

		public string GetCategoriesForID(Guid badgeID)
		{
			return mChallengeData[badgeID].mCategories;
		}

		public string GetBadgeNameForID(Guid badgeID)
		{
			return Localization.LocalizeString(mChallengeData[badgeID].mName);
		}

		public string GetBadgeDescriptionForID(Guid badgeID)
		{
			return Localization.LocalizeString(mChallengeData[badgeID].mDescription);
		}

		public uint GetXRPointsForID(Guid badgeID)
		{
			return mChallengeData[badgeID].mXRPointValue;
		}

		public DynamicChallenge.DynamicChallengeMedalType GetMedalTypeForID(Guid badgeID)
		{
			return mChallengeData[badgeID].mMedalType;
		}

		public void GetCrossCategoryNumbers(string main, string subset, out int categoryCompleted, out int categoryTotal)
		{
			// get the categories from the things that we have seen
			categoryCompleted = 0;
			// The default total is 1 rather than 0, so a caller that divides completed by total
			// does not divide by zero for an unknown pair.
			categoryTotal = 1;

			if (mCategoriesSeen.ContainsKey(main)
				&& mCategoriesSeen[main].mCrossCategoryList != null
				&& mCategoriesSeen[main].mCrossCategoryList.ContainsKey(subset))
			{
				categoryCompleted = (int)mCategoriesSeen[main].mCrossCategoryList[subset].mCompletedCount;
				categoryTotal = (int)mCategoriesSeen[main].mCrossCategoryList[subset].mTotalCount;
			}
		}

		/// <summary>
		/// Blocks with 8 or fewer child nodes are ignored. Fields are read by position: 0 id, 1
		/// date "M,D,Y", 2 completer type, 3 name, 4 points, 5 medal, 6 description, 7 name key, 8
		/// categories. This order must match SaveCompletedList.
		/// </summary>
		public bool LoadCompleted(XmlDocument doc)
		{
			System.Xml.XmlNodeList baseList = doc.GetElementsByTagName("CompletedChallengeBlock");
			// The completed list is reset but the medal totals are not, so loading twice counts
			// the medals twice.
			mChallengesCompleted.Clear();
			mNumCompleted = 0;
			foreach (System.Xml.XmlNode curNode in baseList)
			{
				System.Xml.XmlNodeList nodeList = curNode.ChildNodes;
				if (nodeList.Count > 8)
				{				
					XmlNode tempNode = null;

					tempNode = nodeList.Item(0);
					// The Guid parse sits outside every try, so one malformed id throws and ends
					// the whole load.
					Guid id = new Guid(tempNode.InnerText);

					//catches all errors caused by malformed infromation in the stream
					CompletedChallengeData newCompletedChallengeData = new CompletedChallengeData();
					ChallengeData newChallengeData = new ChallengeData();
					try
					{
						// if could already be here, don't try to add twice or we get crashes
						try
						{
							// List.Add does not reject duplicates, so a repeated block puts the id
							// in the list twice.
							mChallengesCompleted.Add(id);
						}
						catch (Exception)
						{ }

						// if this problem, just skip it, since we won't have valid tags
						try
						{
							tempNode = nodeList.Item(1);
							string[] b = tempNode.InnerText.Split(',');
							// The stored order is month, day, year, while DateTime takes year,
							// month, day, so the parts are reordered here. Example: "4,15,2009"
							// becomes April 15 2009.
							newCompletedChallengeData.mCompletionDate = new System.DateTime(Int32.Parse(b[2]), Int32.Parse(b[0]), Int32.Parse(b[1]));
						}
						catch (Exception)
						{ }

						tempNode = nodeList.Item(2);
						newCompletedChallengeData.mCompletionType = (ChallengeCompleterType)(Enum.Parse(typeof(ChallengeCompleterType), tempNode.InnerText));

						tempNode = nodeList.Item(3);
						// "NULL_STRING" in the file stands for an empty completer name.
						if (tempNode.InnerText != "NULL_STRING")
						{
							newCompletedChallengeData.mCompletersName = tempNode.InnerText;
						}
						else
						{
							newCompletedChallengeData.mCompletersName = String.Empty;
						}
						// if this problem, just skip it, since we won't have valid tags
						try
						{
							tempNode = nodeList.Item(4);
							newChallengeData.mXRPointValue = UInt32.Parse(tempNode.InnerText);
						}
						catch (Exception)
						{ }

						// if this problem, just skip it, since we won't have valid tags
						try
						{
							tempNode = nodeList.Item(5);
							newChallengeData.mMedalType = (DynamicChallenge.DynamicChallengeMedalType)Enum.Parse(typeof(DynamicChallenge.DynamicChallengeMedalType), tempNode.InnerText);
						}
						catch (Exception)
						{ }
						tempNode = nodeList.Item(6);
						newChallengeData.mDescription = tempNode.InnerText;
						tempNode = nodeList.Item(7);
						newChallengeData.mName = tempNode.InnerText;
						try
						{
							tempNode = nodeList.Item(8);
							newChallengeData.mCategories = tempNode.InnerText;

							// NOTE: An item should never be saved to the database as not being complete, but just to make sure that challenges complete in the database are marked complete
							if (!newChallengeData.mCategories.Contains("Complete"))
								newChallengeData.mCategories += ",Complete";

						}
						catch (Exception)
						{ }

						// only do this if we know about the challenge
						// otherwise we will get the info from the XR stream later
						try
						{
							// A record is registered only if it is new and the manifest knows its
							// id. Otherwise its data is dropped, although its id stays in
							// mChallengesCompleted.
							if (!mChallengeData.ContainsKey(id))
							{
								if (DynamicChallengeManager.Instance.ManifestHasChallengeGuid(id))
								{
									// add them, so we know what's in the list
									try
									{
										mChallengeData.Add(id, newChallengeData);
							            mChallengeCompletedData.Add(id, newCompletedChallengeData);

										DynamicChallengeManager.Instance.ForceEnqueueOfGuid(id);
										mNumCompleted++;

										string allCategories = newChallengeData.mCategories;
										if (allCategories != null)
										{
											string[] split = allCategories.Split(',');

											AddToCategories(id, split, true);
											AddToCrossCategories(split, true);
										}
									}
									catch (Exception)
									{ }
								}
							}
						}
						catch (Exception)
						{ }						
					}
					catch (Exception)
					{ }

					// if this problem, just skip it, since we won't have valid tags
					try
					{
						// This runs even for records that were skipped above. A non-empty
						// completer name counts the medal as completed.
						switch (newChallengeData.mMedalType)
						{
							case DynamicChallenge.DynamicChallengeMedalType.Bronze:
								mNumBronzeTotal++;
								if (newCompletedChallengeData.mCompletersName != String.Empty)
									mNumBronzeCompleted++;
								break;
							case DynamicChallenge.DynamicChallengeMedalType.Silver:
								mNumSilverTotal++;
								if (newCompletedChallengeData.mCompletersName != String.Empty)
									mNumSilverCompleted++;
								break;
							case DynamicChallenge.DynamicChallengeMedalType.Gold:
								mNumGoldTotal++;
								if (newCompletedChallengeData.mCompletersName != String.Empty)
									mNumGoldCompleted++;
								break;
							case DynamicChallenge.DynamicChallengeMedalType.Platinum:
								mNumPlatinumTotal++;
								if (newCompletedChallengeData.mCompletersName != String.Empty)
									mNumPlatinumCompleted++;
								break;
							default:
								// An unknown medal type, including None, throws here, but the
								// surrounding catch swallows it, so nothing is counted for that
								// record.
								throw new NotImplementedException();
						}
					}
					catch (Exception)
					{ }
				}
			}
			return true;
		}

		/// <summary>
		/// Writes one block per completed id. Detail elements are written only when completed data
		/// exists, and the loader needs more than 8 children, so an id-only block is skipped on
		/// reload. The field order must stay aligned with LoadCompleted.
		/// </summary>
		public void SaveCompletedList(CustomXmlWriter writer)
		{
			foreach (Guid id in mChallengesCompleted)
			{
				writer.WriteStartElement("CompletedChallengeBlock");

				writer.WriteElementString("CompletedChallenge", id.ToString());

				if (mChallengeCompletedData.ContainsKey(id))
				{
					CompletedChallengeData compData = mChallengeCompletedData[id];
					// This throws if there is completed data for an id that has no ChallengeData
					// entry.
					ChallengeData chalData = mChallengeData[id];
					if (chalData != null)
					{
						// Month, day, year order is what LoadCompleted expects.
						string date = compData.mCompletionDate.Month + "," + compData.mCompletionDate.Day + "," + compData.mCompletionDate.Year;
						writer.WriteElementString("CompletionDate", date);
						writer.WriteElementString("CompletionType", ((ChallengeCompleterType)compData.mCompletionType).ToString());
						writer.WriteElementString("CompleterName", compData.mCompletersName);
						writer.WriteElementString("XRPointValue", chalData.mXRPointValue.ToString());
						writer.WriteElementString("MedalType", ((DynamicChallenge.DynamicChallengeMedalType)chalData.mMedalType).ToString());
						writer.WriteElementString("Description", chalData.mDescription);
						writer.WriteElementString("Name", chalData.mName);
						writer.WriteElementString("Categories", chalData.mCategories);
					}
				}

				writer.WriteEndElement();
			}
		}

		public void UpdateWithCompletedChallenge(DynamicChallenge challenge, string name)
		{
			UpdateWithCompletedChallenge(challenge.ChallengeGuid, challenge.Themes, challenge.MedalType, challenge.ChallengeScope, name);
		}

		/// <summary>
		/// Moves a challenge from category index 6 to index 5 and bumps the category, cross and
		/// medal counters. Every theme must already exist in mCategoriesSeen, or the second loop
		/// throws. It ends with SyncData.
		/// </summary>
		public void UpdateWithCompletedChallenge(Guid challengeGuid, string[] themes, DynamicChallenge.DynamicChallengeMedalType medalType, DynamicChallenge.DynamicChallengeScope scope, string name)
		{
			string kMyChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
			string kNotAttempted = ChallengesController.kFixedChallengeCategoryNames[6];

			// remove it from the not attempted, because we're doing it (which required the involvement of "kMyChallenges"
			if (mCategoriesSeen.ContainsKey(kNotAttempted))
			{
				// This is a uint decrement, so at 0 it wraps to the maximum value. The next
				// SyncData overwrites this total.
				mCategoriesSeen[kNotAttempted].mTotalCount--;
				mCategoriesSeen[kNotAttempted].mGuidList.Remove(challengeGuid);
			}

			if (!mCategoriesSeen.ContainsKey(kMyChallenges))
				AddNewCategory(kMyChallenges, new List<string>(themes));

			if (!mCategoriesSeen[kMyChallenges].mGuidList.Contains(challengeGuid))
				mCategoriesSeen[kMyChallenges].mGuidList.Add(challengeGuid);

			foreach (string curTheme in themes)
			{
				if (curTheme != kMyChallenges && mCategoriesSeen.ContainsKey(curTheme))
				{
					if (!mCategoriesSeen[curTheme].mCrossCategoryList.ContainsKey(kMyChallenges))
					{
						// cross categories don't know about the main completed count
						CrossCategoryData curCrossCategory = new CrossCategoryData();

						// add the new categories to the old categories
						mCategoriesSeen[curTheme].mCrossCategoryList.Add(kMyChallenges, curCrossCategory);
						mCategoriesSeen[curTheme].mCrossCategoryList[kMyChallenges].mTotalCount = 1;
					}

					// if this is a challenge that we thought we had, not completed, adjust for it
					if (mCategoriesSeen[curTheme].mCrossCategoryList.ContainsKey(kNotAttempted))
						mCategoriesSeen[curTheme].mCrossCategoryList[kNotAttempted].mCompletedCount--;
				}
			}

			// now update that it's complete
			foreach (string curTheme in themes)
			{
				// just for computing completion, not cross cat
				CategoryData curCategory = mCategoriesSeen[curTheme];
				curCategory.mCompletedCount++;

				foreach (string cross in themes)
				{
					// if this cross category already has this category, add to it
					if (curCategory.mCrossCategoryList.ContainsKey(cross) && cross != kNotAttempted)
					{
						curCategory.mCrossCategoryList[cross].mCompletedCount++;
					}
				}
			}


			// now for the main "completed" set
			foreach (string curTheme in themes)
			{
				if (curTheme != kMyChallenges)
				{
					if (!mCategoriesSeen[kMyChallenges].mCrossCategoryList.ContainsKey(curTheme))
					{
						// cross categories don't know about the main completed count
						CrossCategoryData curCrossCategory = new CrossCategoryData();

						// add the new categories to the old categories
						mCategoriesSeen[kMyChallenges].mCrossCategoryList.Add(curTheme, curCrossCategory);
					}

					mCategoriesSeen[kMyChallenges].mCrossCategoryList[curTheme].mCompletedCount++;
					mCategoriesSeen[kMyChallenges].mCrossCategoryList[curTheme].mTotalCount++;
				}
			}
			switch (medalType)
			{
				case DynamicChallenge.DynamicChallengeMedalType.Bronze:
					mNumBronzeCompleted++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Silver:
					mNumSilverCompleted++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Gold:
					mNumGoldCompleted++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Platinum:
					mNumPlatinumCompleted++;
					break;
				default:
					// A challenge with medal None throws here, after the category counters have
					// already been changed.
					throw new NotImplementedException();
			}
			// now add it to the complete data
			// we store data in 3 different ways here
			// 1. I put it in to the chalengeCompletedData list, which knows who completed it, and how
			CreateNewChallengeCompletedData(challengeGuid, scope, name);

			// 2. I put the guid in to the mChallengesCompleted which is the glorified list of who knows this guy
			mChallengesCompleted.Contains(challengeGuid); // don't know why we need this here...
			// The id is added even if it is already present, so repeated completions inflate
			// mNumCompleted.
			mChallengesCompleted.Add(challengeGuid);

			// 3. I need to count it for the "completed" column.
			
			mNumCompleted = (uint)mChallengesCompleted.Count;
			// Total for category index 5 is kept at least as large as the completed count.
			if (mNumCompleted > mCategoriesSeen[kMyChallenges].mTotalCount)
				mCategoriesSeen[kMyChallenges].mTotalCount = mNumCompleted;

			// hack to fix the above problem
			if (mCategoriesSeen[kMyChallenges].mGuidList.Count > mCategoriesSeen[kMyChallenges].mTotalCount)
			{
				mCategoriesSeen[kMyChallenges].mTotalCount = (uint)mCategoriesSeen[kMyChallenges].mGuidList.Count;
				mCategoriesSeen[kMyChallenges].mCompletedCount = (uint)mCategoriesSeen[kMyChallenges].mGuidList.Count;
			}

			// finally, update that we have "Completed" anything. this will cover challenges also
			ChallengeData data = mChallengeData[challengeGuid];

			if (data.mCategories.Contains(kNotAttempted))
				data.mCategories = data.mCategories.Replace(kNotAttempted, kMyChallenges);

			SyncData();
		}

		/// <summary>
		/// Looks for the challenge among the player's earned online badges. The index i of the
		/// match is reused for the category, medal and date calls. If the badge is not found or has
		/// no categories, nothing changes before the final SyncData.
		/// </summary>
		public void UpdateWithCompletedOnlineChallenge(Guid challenge)
		{
			long userid = SocialFeatures.Accounts.GetID();
			uint num_badges = SocialFeatures.Profile.GetNumberOfEarnedBadges(userid);
			bool found = false;
			string kMyChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
			string kNotAttempted = ChallengesController.kFixedChallengeCategoryNames[6];

			// look through all the earned badges for this challenge
			Guid guid = Guid.Empty;
			found = false;
			uint i;
			for (i = 0; i < num_badges; i++)
			{
				guid = new Guid(SocialFeatures.Profile.GetEarnedBadgeID(userid, i));
				if (guid == challenge)
				{
					found = true;
					break;
				}
			}

			if (found)
			{
				string categories = SocialFeatures.Profile.GetEarnedBadgeCategories(userid, i, challenge);

				CR_BADGE_MEDAL_TYPE type = SocialFeatures.Profile.GetEarnedBadgeMedalType(userid, i, challenge);
				DynamicChallenge.DynamicChallengeMedalType medalType = DynamicChallenge.DynamicChallengeMedalType.None;
				switch (type)
				{
					case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_BRONZE:
						medalType = DynamicChallenge.DynamicChallengeMedalType.Bronze;
						break;
					case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_SILVER:
						medalType = DynamicChallenge.DynamicChallengeMedalType.Silver;
						break;
					case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_GOLD:
						medalType = DynamicChallenge.DynamicChallengeMedalType.Gold;
						break;
					case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_PLATINUM:
						medalType = DynamicChallenge.DynamicChallengeMedalType.Platinum;
						break;
					case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_NONE:
						medalType = DynamicChallenge.DynamicChallengeMedalType.None;
						break;
				}

				// categories are in commans sparated format, so split by commas first
				if (categories == null)
					return;

				// The challenge was known locally as not attempted: move it to index 5 and count
				// it completed.
				if (mCategoriesSeen.ContainsKey(kNotAttempted) && mCategoriesSeen[kNotAttempted].mGuidList.Contains(guid))
				{
					string[] split = categories.Split(',');

					ChallengeData data = mChallengeData[guid];
					if (data.mCategories.Contains(kNotAttempted))
						data.mCategories = data.mCategories.Replace(kNotAttempted, kMyChallenges);

					mCategoriesSeen[kNotAttempted].mTotalCount--;
					mCategoriesSeen[kNotAttempted].mGuidList.Remove(challenge);
					if (!mCategoriesSeen[kMyChallenges].mGuidList.Contains(challenge))
						mCategoriesSeen[kMyChallenges].mGuidList.Add(challenge);

					foreach (string str in split)
					{
						if (str != kMyChallenges && mCategoriesSeen.ContainsKey(str))
						{
							if (!mCategoriesSeen[str].mCrossCategoryList.ContainsKey(kMyChallenges))
							{
								// cross categories don't know about the main completed count
								CrossCategoryData curCrossCategory = new CrossCategoryData();

								// add the new categories to the old categories
								mCategoriesSeen[str].mCrossCategoryList.Add(kMyChallenges, curCrossCategory);
								mCategoriesSeen[str].mCrossCategoryList[kMyChallenges].mTotalCount = 1;
							}

							// if this is a challenge that we thought we had, not completed, adjust for it
							if (mCategoriesSeen[str].mCrossCategoryList.ContainsKey(kNotAttempted))
								mCategoriesSeen[str].mCrossCategoryList[kNotAttempted].mCompletedCount--;
						}
					}

					// now update that it's complete
					foreach (string str in split)
					{
						if (!mCategoriesSeen.ContainsKey(str))
						{
							List<string> our_split = new List<string>(split);
							our_split.Remove(str);

							AddNewCategory(str, our_split);
						}
						// just for computing completion, not cross cat
						CategoryData curCategory = mCategoriesSeen[str];
						curCategory.mCompletedCount++;

						foreach (string cross in split)
						{
							// if this cross category already has this category, add to it
							if (curCategory.mCrossCategoryList.ContainsKey(cross) && cross != kNotAttempted)
							{
								curCategory.mCrossCategoryList[cross].mCompletedCount++;
							}
						}
					}

					// now for the main "completed" set
					foreach (string str in split)
					{
						if (str != kMyChallenges)
						{
							if (!mCategoriesSeen[kMyChallenges].mCrossCategoryList.ContainsKey(str))
							{
								// cross categories don't know about the main completed count
								CrossCategoryData curCrossCategory = new CrossCategoryData();

								// add the new categories to the old categories
								mCategoriesSeen[kMyChallenges].mCrossCategoryList.Add(str, curCrossCategory);
							}

							mCategoriesSeen[kMyChallenges].mCrossCategoryList[str].mCompletedCount++;
							mCategoriesSeen[kMyChallenges].mCrossCategoryList[str].mTotalCount++;
						}
					}
					switch (medalType)
					{
						case DynamicChallenge.DynamicChallengeMedalType.Bronze:
							mNumBronzeCompleted++;
							break;
						case DynamicChallenge.DynamicChallengeMedalType.Silver:
							mNumSilverCompleted++;
							break;
						case DynamicChallenge.DynamicChallengeMedalType.Gold:
							mNumGoldCompleted++;
							break;
						case DynamicChallenge.DynamicChallengeMedalType.Platinum:
							mNumPlatinumCompleted++;
							break;
						default:
							throw new NotImplementedException();
					}
					// now add it to the complete data
					mChallengesCompleted.Contains(challenge); // don't know why we need this here...
					mChallengesCompleted.Add(challenge);

					mNumCompleted = (uint)mChallengesCompleted.Count;
					if (mNumCompleted > mCategoriesSeen[kMyChallenges].mTotalCount)
						mCategoriesSeen[kMyChallenges].mTotalCount = mNumCompleted;

					// hack to fix the above problem
					if (mCategoriesSeen[kMyChallenges].mGuidList.Count > mCategoriesSeen[kMyChallenges].mTotalCount)
					{
						mCategoriesSeen[kMyChallenges].mTotalCount = (uint)mCategoriesSeen[kMyChallenges].mGuidList.Count;
						mCategoriesSeen[kMyChallenges].mCompletedCount = (uint)mCategoriesSeen[kMyChallenges].mGuidList.Count;
					}

					CompletedChallengeData newData = new CompletedChallengeData();
					uint CRTime = SocialFeatures.Profile.GetEarnedBadgeEarnedDate(SocialFeatures.Accounts.GetID(), i); 
					// The earned date is packed into one uint: the year sits in bits 20 to 31, the
					// month in bits 16 to 19 and the day in bits 11 to 15. Example: year 2009,
					// month 6, day 15 gives (2009 << 20) | (6 << 16) | (15 << 11).
					UInt32 day = (CRTime & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT;
					UInt32 mon = (CRTime & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT;
					UInt32 year = (CRTime & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT;
					// This is not guarded, so a zero month or day makes DateTime throw out of the
					// method.
					newData.mCompletionDate = new System.DateTime((int)year, (int)mon, (int)day);
					newData.mCompletersName = SocialFeatures.Profile.GetProfilePersona(SocialFeatures.Accounts.GetID());
					newData.mCompletionType = ChallengeCompleterType.Completer_Player;
					// Dictionary.Add throws if completed data for this id already exists.
					mChallengeCompletedData.Add(challenge, newData);
				}
				else
				{
					if (categories != null)
					{
						if (!categories.Contains(kMyChallenges))
							categories = String.Concat(categories, ",", kMyChallenges);
						
						string[] split = categories.Split(',');

						foreach (string str in split)
						{
							if (!mCategoriesSeen.ContainsKey(str))
							{
								List<string> our_split = new List<string>(split);
								our_split.Remove(str);

								AddNewCategory(str, our_split);

								AddToCrossCategories(split, false);
							}

							mCategoriesSeen[str].mTotalCount++;
							mCategoriesSeen[str].mCompletedCount++;

							foreach (string cross in split)
							{
								//for cross categories, add 1 to the totaled and the completed
								if (mCategoriesSeen[str].mCrossCategoryList.ContainsKey(cross))
								{
									mCategoriesSeen[str].mCrossCategoryList[cross].mTotalCount++;
									mCategoriesSeen[str].mCrossCategoryList[cross].mCompletedCount++;
								}

								// just add it to the list....
								if (!mCategoriesSeen[str].mGuidList.Contains(challenge))
									mCategoriesSeen[str].mGuidList.Add(challenge);
							}
						}
					}

					// don't remove it from the not attempted because we only did online challenges that were already completed

					switch (type)
					{
						case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_BRONZE:
							mNumBronzeCompleted++;
							break;
						case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_SILVER:
							mNumSilverCompleted++;
							break;
						case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_GOLD:
							mNumGoldCompleted++;
							break;
						case CR_BADGE_MEDAL_TYPE.CR_BADGE_MEDAL_PLATINUM:
							mNumPlatinumCompleted++;
							break;
					}
					// now add it to the complete data
					CompletedChallengeData newData = new CompletedChallengeData();
					try
					{
						uint CRTime = SocialFeatures.Profile.GetEarnedBadgeEarnedDate(SocialFeatures.Accounts.GetID(), i);
						UInt32 day = (CRTime & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT;
						UInt32 mon = (CRTime & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT;
						UInt32 year = (CRTime & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT;
						newData.mCompletionDate = new System.DateTime((int)year, (int)mon, (int)day);
					}
					catch (Exception)
					{ }
					// hopefully it was an online challenge, so do this, since the persona isn't valid anymore
					newData.mCompletersName = SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID());
					newData.mCompletionType = ChallengeCompleterType.Completer_Player;
					mChallengeCompletedData.Add(challenge, newData);

					// create this, since we have the data we need
					ChallengeData chalData = new ChallengeData();
					chalData.mCategories = categories;
					try
					{
						chalData.mName = DynamicChallengeDatabase.Instance.GetBadgeNameKeyForID(challenge);

						// This is a direct cast from the online medal enum to the local one,
						// unlike the switch above, so it relies on their numeric values matching.
						chalData.mMedalType = (DynamicChallenge.DynamicChallengeMedalType)SocialFeatures.Profile.GetEarnedBadgeMedalType(SocialFeatures.Accounts.GetID(), i, challenge);
						chalData.mXRPointValue = DynamicChallengeDatabase.Instance.GetXRPointsForID(challenge);
						chalData.mCompletedIconKey = DynamicChallengeDatabase.Instance.GetCompleteIcon(challenge);
						chalData.mIncompleteIconKey = DynamicChallengeDatabase.Instance.GetIncompleteIcon(challenge);
						chalData.mDescription = DynamicChallengeDatabase.Instance.GetBadgeDescriptionKeyForID(challenge);

						if (!mChallengeData.ContainsKey(challenge))
						{
							mChallengeData.Add(challenge, chalData);
						}

						mChallengesCompleted.Contains(challenge); // don't know why we need this here...
						mChallengesCompleted.Add(challenge);
						mNumCompleted = (uint)mChallengesCompleted.Count;

						// The literal "Complete" key must exist in mCategoriesSeen, or this throws
						// and is swallowed. That also skips the rest of this try block.
						if (mNumCompleted > mCategoriesSeen["Complete"].mTotalCount)
							mCategoriesSeen["Complete"].mTotalCount = mNumCompleted;
					}
					catch (Exception)
					{ }
				}
			}

			SyncData();
		}

		/// <summary>
		/// Records a newly available challenge, counting it under its themes and its medal total.
		/// </summary>
		public void UpdateWithNewChallenge(DynamicChallenge challenge)
		{
			try
			{
				CreateNewChallengeData(challenge);
			}
			catch (Exception)
			{ }

			try
			{
				AddToCategories(challenge.ChallengeGuid, challenge.Themes, false);

				AddToCrossCategories(challenge.Themes, false);
			}
			catch (Exception)
			{ }

			// 2. add it to the current medal entries thing
			switch (challenge.MedalType)
			{
				case DynamicChallenge.DynamicChallengeMedalType.Bronze:
					mNumBronzeTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Silver:
					mNumSilverTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Gold:
					mNumGoldTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Platinum:
					mNumPlatinumTotal++;
					break;
				default:
					// Medal None throws after the category data has already been added.
					throw new NotImplementedException();
			}


			string allChallenges = ChallengesController.kFixedChallengeCategoryNames[0];
			if (mNumChallenges < mCategoriesSeen[allChallenges].mTotalCount)
				mNumChallenges = mCategoriesSeen[allChallenges].mTotalCount;


			string notAttempted = ChallengesController.kFixedChallengeCategoryNames[6];
			if (!mCategoriesSeen.ContainsKey(notAttempted))
				AddNewCategory(notAttempted, new List<string>(challenge.Themes));

			// For category index 6 the completed counter is used as a count of not-attempted
			// challenges, and SyncData later sets it to total minus completed.
			mCategoriesSeen[notAttempted].mCompletedCount++;

			SyncData();
		}

		/// <summary>
		/// This has the same effect as UpdateWithNewChallenge, but each step is guarded separately,
		/// so a failure in one does not skip the others.
		/// </summary>
		public void UpdateWithOldChallenge(DynamicChallenge challenge)
		{
			try
			{
				CreateNewChallengeData(challenge);
			}
			catch (Exception)
			{ }

			try
			{
				AddToCategories(challenge.ChallengeGuid, challenge.Themes, false);
			}
			catch (Exception)
			{ }
			
			try
			{
				AddToCrossCategories(challenge.Themes, false);
			}
			catch (Exception)
			{ }


			// 2. add it to the current medal entries thing
			switch (challenge.MedalType)
			{
				case DynamicChallenge.DynamicChallengeMedalType.Bronze:
					mNumBronzeTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Silver:
					mNumSilverTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Gold:
					mNumGoldTotal++;
					break;
				case DynamicChallenge.DynamicChallengeMedalType.Platinum:
					mNumPlatinumTotal++;
					break;
				default:
					throw new NotImplementedException();
			}


			string allChallenges = ChallengesController.kFixedChallengeCategoryNames[0];
			if (mNumChallenges < mCategoriesSeen[allChallenges].mTotalCount)
				mNumChallenges = mCategoriesSeen[allChallenges].mTotalCount;


			string notAttempted = ChallengesController.kFixedChallengeCategoryNames[6];
			if (!mCategoriesSeen.ContainsKey(notAttempted))
				AddNewCategory(notAttempted, new List<string>(challenge.Themes));

			mCategoriesSeen[notAttempted].mCompletedCount++;

			SyncData();
		}

		void AddNewCrossCategoryData(Dictionary<string, CrossCategoryData> toAddTo, string key)
		{
			// check and make sure we don't already have it
			if (toAddTo.ContainsKey(key))
				return;

			// one for each category in the list
			CrossCategoryData curCrossCat = new CrossCategoryData();
			toAddTo.Add(key, curCrossCat);
			toAddTo[key].mTotalCount = 0;
			toAddTo[key].mCompletedCount = 0;
		}

		void AddNewCategory(string newCategory, List<string> crossCategories)
		{
			// new category
			CategoryData cat = new CategoryData();
			// the category objecta
			cat.mCompletedCount = 0;
			cat.mTotalCount = 0;

			// for each cross category
			foreach (string curCross in crossCategories)
			{
				// one for each category in the list
				AddNewCrossCategoryData(cat.mCrossCategoryList, curCross);
			}

			// The indexer assignment replaces an existing category and resets its counts.
			mCategoriesSeen[newCategory] = cat;
		}

		/// <summary>
		/// For every ordered pair of distinct categories, it increments the cross entry of the
		/// second category under the first. Categories not yet seen are skipped, so AddToCategories
		/// must run first.
		/// </summary>
		void AddToCrossCategories(string[] categories, bool completed)
		{
			// for each one of them
			foreach (string curCat in categories)
			{
				// get a copy, so we have all the other entries
				List<string> copy = new List<string>();
				foreach (string cats in categories)
				{
					if (cats != curCat)
						copy.Add(cats);
				}


				// make sure we can add to it
				foreach (string curCross in copy)
				{
					// make sure we can add to it in the first place
					if (mCategoriesSeen.ContainsKey(curCross))
					{
						// add this entry now, for each entry, so we can do future updates
						if (!mCategoriesSeen[curCross].mCrossCategoryList.ContainsKey(curCat))
						{
							// one for each category in the list
							try
							{
								CrossCategoryData curCrossCat = new CrossCategoryData();
								mCategoriesSeen[curCross].mCrossCategoryList.Add(curCat, curCrossCat);

								mCategoriesSeen[curCross].mCrossCategoryList[curCat].mTotalCount = 1;
								// if we are adding for an already completed challenge
								if (completed)
									mCategoriesSeen[curCross].mCrossCategoryList[curCat].mCompletedCount = 1;
								else
									mCategoriesSeen[curCross].mCrossCategoryList[curCat].mCompletedCount = 0;
							}
							catch (Exception)
							{ }
						}
						else
						{
							// hopefully this add more if we don't crash
							try
							{
                                mCategoriesSeen[curCross].mCrossCategoryList[curCat].mTotalCount++;
								if (completed)
									mCategoriesSeen[curCross].mCrossCategoryList[curCat].mCompletedCount++;
							}
							catch (Exception)
							{ }
						}
					}
				}
			}
		}

		/// <summary>
		/// Adding a guid already present in a category changes nothing, so repeated calls do not
		/// inflate totals. Afterwards the totals of categories index 5 and 6 are raised to at least
		/// mNumDownloaded.
		/// </summary>
		void AddToCategories(Guid challengeGuid, string[] categories, bool completed)
		{
			string kMyChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
			string kNotAttempted = ChallengesController.kFixedChallengeCategoryNames[6];

			// put the challenge into the individual categories
			try
			{
				// for each category now
				foreach (string category in categories)
				{
					//add the not categories to a list for adding into the new category
					List<string> notCategories = new List<string>();
					foreach (string notCategory in categories)
					{
						if (notCategory != category)
							notCategories.Add(notCategory);
					}

					// if the category doesn't already exist, make it now
					if (!mCategoriesSeen.ContainsKey(category))
					{
						AddNewCategory(category, notCategories);
					}
					try
					{
						// if we don't already have this guid in the guid list, add it, and increase the count
						if (!mCategoriesSeen[category].mGuidList.Contains(challengeGuid))
						{
							mCategoriesSeen[category].mGuidList.Add(challengeGuid);

							// all set counts these
							mCategoriesSeen[category].mTotalCount++;

							// completed the count is ok too, if we are adding it, but we are the "complete" category, so don't do that
							if (completed && !category.Equals(kMyChallenges) && !category.Equals(kNotAttempted))
								mCategoriesSeen[category].mCompletedCount++;
						}
					}
					catch (Exception)
					{ }
				}
			}
			catch (Exception)
			{ }

			// at the end of this, sync the count of the number of downloaded challenges and the number aggregate
			if (mCategoriesSeen != null)
			{
				string allChallenges = ChallengesController.kFixedChallengeCategoryNames[5];
				string notAttempted = ChallengesController.kFixedChallengeCategoryNames[6];

				if (mCategoriesSeen.ContainsKey(allChallenges) && mCategoriesSeen[allChallenges].mTotalCount < mNumDownloaded)
					mCategoriesSeen[allChallenges].mTotalCount = mNumDownloaded;

				if (mCategoriesSeen.ContainsKey(notAttempted) && mCategoriesSeen[notAttempted].mTotalCount < mNumDownloaded)
					mCategoriesSeen[notAttempted].mTotalCount = mNumDownloaded;
			}
		}

		void CreateNewChallengeData(DynamicChallenge challenge)
		{
			ChallengeData curChalData = new ChallengeData();
			// Themes must be non-empty, or this throws IndexOutOfRangeException. The callers catch
			// it.
			curChalData.mCategories = challenge.Themes[0];
			for (int i = 1; i < challenge.Themes.Length; i++)
				curChalData.mCategories += "," + challenge.Themes[i];
			curChalData.mName = challenge.NameKey;
			curChalData.mDescription = challenge.DescriptionKey;
			curChalData.mMedalType = challenge.MedalType;

			try
			{
				curChalData.mXRPointValue = DynamicChallengeDatabase.Instance.GetXRPointsForID(challenge.ChallengeGuid);
				curChalData.mCompletedIconKey = DynamicChallengeDatabase.Instance.GetCompleteIcon(challenge.ChallengeGuid);
				curChalData.mIncompleteIconKey = DynamicChallengeDatabase.Instance.GetIncompleteIcon(challenge.ChallengeGuid);
			}
			catch (Exception)
			{ }

			// Existing data is kept. The first registration wins.
			if (!mChallengeData.ContainsKey(challenge.ChallengeGuid))
			{
				mChallengeData.Add(challenge.ChallengeGuid, curChalData);
			}
		}

		void CreateNewChallengeCompletedData(DynamicChallenge challenge, string name)
		{
			CreateNewChallengeCompletedData(challenge.ChallengeGuid, challenge.ChallengeScope, name);
		}

		/// <summary>
		/// The timestamp is the local time. An existing completed record is not overwritten, and
		/// any unknown scope counts as a sim.
		/// </summary>
		void CreateNewChallengeCompletedData(Guid challengeGuid, DynamicChallenge.DynamicChallengeScope scope, string name)
		{
			CompletedChallengeData next = new CompletedChallengeData();
			next.mCompletionDate = DateTime.Now;
			next.mCompletersName = name;
			switch (scope)
			{
				case DynamicChallenge.DynamicChallengeScope.Player:
					next.mCompletionType = ChallengeCompleterType.Completer_Player;
					break;
				case DynamicChallenge.DynamicChallengeScope.Household:
					next.mCompletionType = ChallengeCompleterType.Completer_Household;
					break;
				case DynamicChallenge.DynamicChallengeScope.Sim:
				default:
					next.mCompletionType = ChallengeCompleterType.Completer_Sim;
					break;
			}
			if (!mChallengeCompletedData.ContainsKey(challengeGuid))
			{
				mChallengeCompletedData.Add(challengeGuid, next);
			}
		}

		/// <summary>
		/// Reposts every locally completed challenge that is missing from the online earned list.
		/// This is O(completed × badges) calls.
		/// </summary>
		public void SyncWithXR()
		{
			long userid = SocialFeatures.Accounts.GetID();
			uint num_badges = SocialFeatures.Profile.GetNumberOfEarnedBadges(userid);
			bool found = false;

			// for each element in our list of guids
			foreach (Guid id in mChallengesCompleted)
			{
				found = false;
				uint i;
				// check for it in the XR list
				for (i = 0; i < num_badges; i++)
				{
					Guid guid = new Guid(SocialFeatures.Profile.GetEarnedBadgeID(userid, i));
					if (guid == id)
					{
						found = true;
						break;
					}
				}
				
				// if we didn't find the guid we have completed in the XR list, let someone know
				if (!found)
				{
					DynamicChallengeManager.Instance.PostChallengeCompletionToCrossroads(id);
				}
			}
		}

		/// <summary>
		/// Empty entries from consecutive commas are dropped. New cross entries start at zero,
		/// while existing ones are incremented.
		/// </summary>
		private void UpdateCategoriesForGUID(Guid id, string commaSeparatedList)
		{
			if (commaSeparatedList == null)
				return;

			// get them as an array split by commas
			string[] theCategories = commaSeparatedList.Split(',');
			List<string> categories = new List<string>();
			foreach (string str in theCategories)
			{
				if (str != string.Empty && str.Length >= 1)
					categories.Add(str);
			}
			// for all cats, make sure we know about them
			foreach (string cat in categories)
			{
				// make up a list of the cats that are different
				List<string> other = new List<string>();
				foreach (string otherCat in categories)
				{
					if (otherCat != cat)
						other.Add(otherCat);
				}

				// for each category now
				if (!mCategoriesSeen.ContainsKey(cat))
				{
					AddNewCategory(cat, other);
				}

				// if we don't already have this guid in the guid list, add it, and increase the count
				if (!mCategoriesSeen[cat].mGuidList.Contains(id))
				{
					mCategoriesSeen[cat].mGuidList.Add(id);
				}
			}

			// now add up the number of instances of each category in the cross comparison table
			foreach (string cat in categories)
			{
				// make up a list of the cats that are different
				List<string> other = new List<string>();
				foreach (string otherCat in categories)
				{
					if (otherCat != cat)
						other.Add(otherCat);
				}

				// for each cat in notCats, add 1 to the table
				foreach (string otherCat in other)
				{
					if (mCategoriesSeen.ContainsKey(otherCat))
					{
						// if we already have it, add to it
						if (mCategoriesSeen[otherCat].mCrossCategoryList.ContainsKey(cat))
						{
							mCategoriesSeen[otherCat].mCrossCategoryList[cat].mTotalCount++;
						}
						// do we have a key there? if not make it
						else
						{
							try
							{
								CrossCategoryData curCrossCat = new CrossCategoryData();
								mCategoriesSeen[otherCat].mCrossCategoryList.Add(cat, curCrossCat);
								mCategoriesSeen[otherCat].mCrossCategoryList[cat].mTotalCount = 0;
								mCategoriesSeen[otherCat].mCrossCategoryList[cat].mCompletedCount = 0;
							}
							catch (Exception)
							{ }
						}
					}
				}
			}
		}
	}
}
