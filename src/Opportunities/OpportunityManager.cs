/*
 * Loads opportunity tuning from per-product XML tables into a shared static catalog, and keeps one
 * Sim's active opportunities in step with that Sim's OpportunityHistory. CreateOpportunityTable
 * picks the products to read, and ParseOpportunityData builds one Opportunity per setup row,
 * stores it in sDictionary and in at most one category list, then fills its shared data from the
 * Names and Requirements tables. After a load, PostLoadFixup runs Fixup on every Sim's manager and
 * then re-registers listeners and interactions. After travel, TravelFixup rebuilds opportunities
 * from the history and cancels any active one the history lacks. A static map from opportunity to
 * lot id drives the setup and teardown of map tags and lot opportunities.
 */
using System;
using System.Text;
using Sims3.UI.Hud;
using System.Reflection;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Opportunities
{
	public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
	{
		// Fields
		private const string sLocalizationKey = "Gameplay/Opportunities/OpportunityManager";
		/// <summary>
		/// Equal to the literal length given to mLastOpportunities, whose indexes Fixup casts to
		/// OpportunityCategory values.
		/// </summary>
		public const int kMaxNumOpportunities = 9;
		/// <summary>
		/// Used only as the initial capacity of mPending, so it is not an upper limit on its size.
		/// </summary>
		public const int kNumEventListenerInfo = 3;
		private const int kNumRequirements = 4;
		private const int kNumRewards = 4;
		private const int kNumModifiers = 4;
		private const string sLocalizationPath = "Gameplay/Excel/Opportunities/Names:";
		/// <summary>
		/// The Sim this manager serves; it stays null when the parameterless constructor is used,
		/// and then the OpportunityHistory property returns null.
		/// </summary>
		private Sim mActor;

		// Methods
		public static string LocalizeString(string name, params object[] parameters)
		{
			// The name is appended after a colon to the manager's key path, so
			// "LocationOpportunityLayout" is looked up as
			// "Gameplay/Opportunities/OpportunityManager:LocationOpportunityLayout".
			return Localization.LocalizeString("Gameplay/Opportunities/OpportunityManager:" + name, parameters);
		}

        public static List<Opportunity> GetLocationBasedOpportunityListCopy()
        {
            // Returns a new list over the dictionary's values, so a caller can change the list or
            // loop over it while the static dictionary changes; the Opportunity objects in it are
            // the shared catalog instances.
            return new List<Opportunity>(OpportunityManager.sLocationBasedOpportunityList.Values);
        }

        /// <summary>
        /// Keyed by opportunity guid. Fixup copies each key into the history as a never-repeatable
        /// completion and then sets this field to null, so the transfer happens once per manager.
        /// </summary>
        Dictionary<ulong, bool> mCompletedOpportunities = new Dictionary<ulong, bool>();
        /// <summary>
        /// Each index is cast to an OpportunityCategory by Fixup; the array is only moved into the
        /// history while mCompletedOpportunities is still non-null.
        /// </summary>
        OpportunityNames[] mLastOpportunities = new OpportunityNames[9];
		public Sim Actor
		{
			get
			{
				return mActor;
			}
		}

		public static int MinDaysToOpportunity
		{
			get
			{
				return kMinDaysToOpportunity;
			}
		}

		public static int MaxDaysToOpportunity
		{
			get
			{
				return kMaxDaysToOpportunity;
			}
		}

		public static float PhoneCallTimeout
		{
			get
			{
				return kPhoneCallTimeout;
			}
		}

		public static int[] MaxNumOpportunityCallsPerDay
		{
			get
			{
				return kMaxNumOpportunityCallsPerDay;
			}
		}

		List<Opportunity> mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget= new List<Opportunity>();
		
		Dictionary<OpportunityNames, Opportunity> mPending = new Dictionary<OpportunityNames, Opportunity>(kNumEventListenerInfo);
		private NotifyAcceptRejectPending mg;
		public OpportunityManager()
		{
        }

		public OpportunityManager(Sim actor)
		{
			this.mActor = actor;
        }

		/// <summary>
		/// Returns null without an actor or SimDescription; Fixup and TravelFixup use the result
		/// without checking it, so they need an actor whose SimDescription is set.
		/// </summary>
		OpportunityHistory OpportunityHistory
		{
			get
			{
				if (mActor != null && mActor.SimDescription != null)
				{
					return mActor.SimDescription.OpportunityHistory;
				}
				return null;
			}
		}

		/// <summary>
		/// Brings the active list and the per-Sim history into agreement: it transfers the
		/// manager's own completion and last-given records, records each active opportunity that
		/// has no history entry, and drops opportunities that lack shared data.
		/// </summary>
		private void Fixup()
		{
			// The history's own fixups run first, so the entries added below are checked against
			// repaired data.
			OpportunityHistory.FixupLastOpportunities();
			OpportunityHistory.FixupCurrentOpportunities();
			if (mCompletedOpportunities != null)
			{
				foreach (ulong guid in mCompletedOpportunities.Keys)
				{
					OpportunityHistory.AddCompletedOpportunity(mActor, Repeatability.Never, (OpportunityNames)guid, false);
				}
				mCompletedOpportunities = null;
				for (int i = 0; i < mLastOpportunities.Length; i++)
				{
					OpportunityHistory.SetLastOpportunityGiven(mLastOpportunities[i], (OpportunityCategory)i);
				}
			}
			if (List != null)
			{
				List<Opportunity> list = new List<Opportunity>();
				foreach (Opportunity opportunity in List)
				{
					// Opportunities without shared data are only gathered here and removed in a
					// second pass, so this loop does not change the collection it is walking.
					if (opportunity.SharedData != null)
					{
						opportunity.SetDestinationInventory();
						// A history entry is added only when the category slot is empty, so an
						// existing entry for that category stays even if it names a different
						// opportunity.
						OpportunityHistory.OpportunityExportInfo opportunity2 = OpportunityHistory.GetCurrentOpportunity(opportunity.OpportunityCategory);
						if (opportunity2 == null)
						{
							OpportunityHistory.AddCurrentOpportunity(opportunity.OpportunityCategory, opportunity.Guid, null, opportunity.TargetObject as Sim, new List<OpportunityNames>(), opportunity.TargetInteractionNumberItemsRequiredList(), opportunity.Name, opportunity.Description, opportunity.DeadlineString);
						}
					}
					else
					{
						list.Add(opportunity);
					}
				}
				foreach (Opportunity opportunity3 in list)
				{
					// ulong.MaxValue marks "not found". The key is found by a linear scan over
					// mValues comparing references, and an opportunity that is not in mValues is
					// left alone.
					ulong guid2 = ulong.MaxValue;
					foreach (KeyValuePair<ulong, Opportunity> keyValuePair in mValues)
					{
						if (keyValuePair.Value == opportunity3)
						{
							guid2 = keyValuePair.Key;
							break;
						}
					}
					if (guid2 != ulong.MaxValue)
					{
						RemoveElement(guid2);
						OpportunityHistory.RemoveCurrentOpportunity((OpportunityCategory)guid2);
					}
				}
			}
		}
		/// <summary>
		/// Rebuilds the actor's opportunities from the history entries carried across travel, then
		/// cancels every active opportunity that the history does not record for its category and
		/// guid.
		/// </summary>
		public void TravelFixup()
		{
			OpportunityHistory.OpportunityExportInfo[] currentOpportunities = OpportunityHistory.GetCurrentOpportunities();
			foreach (OpportunityHistory.OpportunityExportInfo opportunity in currentOpportunities)
			{
				if (opportunity != null)
				{
					OpportunityManager.OpportunityPropagateInfo source = null;
					// A source or target record is built only for a non-zero Sim id, so an id of 0
					// is passed on as a null source or target.
					if (opportunity.SourceSimDescriptionId != 0UL)
					{
						source = new OpportunityManager.OpportunityPropagateInfo(null, null, OpportunityTargetTypes.Sim, MiniSimDescription.Find(opportunity.SourceSimDescriptionId), opportunity.OriginalSource);
					}
					OpportunityManager.OpportunityPropagateInfo target = null;
					if (opportunity.TargetSimDescriptionId != 0UL)
					{
						target = new OpportunityManager.OpportunityPropagateInfo(null, null, OpportunityTargetTypes.Sim, MiniSimDescription.Find(opportunity.TargetSimDescriptionId), opportunity.OriginalTarget);
					}
					// The call goes through Actor.OpportunityManager instead of this instance,
					// with the chain kept in the history and false as the last argument.
					Actor.OpportunityManager.AddOpportunityFromTravel(opportunity, opportunity.Guid, source, target, opportunity.Chain, false);
				}
			}
			// The opportunities to cancel are collected first, so CancelOpportunity is never
			// called while List is being enumerated.
			List<Opportunity> list = new List<Opportunity>();
			foreach (Opportunity opportunity2 in List)
			{
				if (!OpportunityHistory.HasCurrentOpportunity(opportunity2.OpportunityCategory, opportunity2.Guid))
				{
					list.Add(opportunity2);
				}
			}
			foreach (Opportunity opp in list)
			{
				CancelOpportunity(opp);
			}
		}
		/// <summary>
		/// Runs after a load for every Sim in LotManager.Actors that has a manager.
		/// </summary>
		public static void PostLoadFixup()
		{
			foreach (Sim sim in LotManager.Actors)
			{
				if (sim.OpportunityManager != null)
				{
					// Fixup runs first, so opportunities it removes for lacking shared data never
					// get listeners, interactions or a setup component.
					sim.OpportunityManager.Fixup();
					if (sim.HasOpportunity())
					{
						foreach (Opportunity opp in sim.OpportunityManager.List)
						{
							opp.ReAddListeners();
							sim.OpportunityManager.SetupInteractions(opp);
							if (opp.SetupObject != null)
							{
								// The setup object's component is created with the opportunity
								// guid as its single constructor argument.
								opp.SetupObject.AddComponent<OpportunitySetupObjectComponent>(new object[]
								{
									opp.Guid
								});
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Assigning through the indexer replaces any earlier lot for the same opportunity, so each
		/// opportunity maps to one lot.
		/// </summary>
		public static void AddLocationBasedOpportunity(OpportunityNames op, ulong lotId)
		{
			OpportunityManager.sLocationBasedOpportunities[op] = lotId;
		}
		public static void RemoveLocationBasedOpportunity(OpportunityNames op)
		{
			// Removing an opportunity that is not in the map does nothing.
			OpportunityManager.sLocationBasedOpportunities.Remove(op);
		}
		public static int NumCurrentLocationBasedOpportunities
		{
			get
			{
				return OpportunityManager.sLocationBasedOpportunities.Count;
			}
		}
		/// <summary>
		/// Joins one localized block per location opportunity, with "\n\n" only between blocks: two
		/// valid entries give "A\n\nB", and one gives just "A". Entries whose opportunity or lot
		/// resolves to null are skipped.
		/// </summary>
		public static string GetLocationBasedOpportunitiesInfo()
		{
			string text = string.Empty;
			foreach (KeyValuePair<OpportunityNames, ulong> keyValuePair in OpportunityManager.sLocationBasedOpportunities)
			{
				OpportunityNames key = keyValuePair.Key;
				Opportunity opportunity = OpportunityManager.sDictionary[(ulong)key];
				Lot lot = LotManager.GetLot(keyValuePair.Value);
				if (opportunity != null && lot != null)
				{
					string str = (text != string.Empty) ? "\n\n" : string.Empty;
					text = text + str + LocalizeString("LocationOpportunityLayout", new object[] { opportunity.Name, opportunity.EventDayAndTime, lot.Name, opportunity.Description });
				}
			}
			return text;
		}
		public void SetupLocationBasedOpportunities()
		{
			// Lot ids that LotManager no longer resolves are skipped.
			foreach (ulong lotId in OpportunityManager.sLocationBasedOpportunities.Values)
			{
				Lot lot = LotManager.GetLot(lotId);
				if (lot != null)
				{
					SetupLocationBasedOpportunity(lot);
				}
			}
		}
		/// <summary>
		/// The map tag needs both an active location opportunity on the lot and a MapTagManager.
		/// The opportunity itself is offered only when the actor is standing on that lot.
		/// </summary>
		public void SetupLocationBasedOpportunity(Lot lot)
		{
			if (lot.HasActiveLocationOpportunity && mActor.MapTagManager != null)
			{
				mActor.MapTagManager.LocationOpportunityAdded(lot, lot.OpportunityType);
			}
			if (mActor.LotCurrent == lot)
			{
				lot.TryAddLocationOpportunity(mActor);
			}
		}
		public void TearDownLocationBasedOpportunities()
		{
			foreach (ulong lotId in OpportunityManager.sLocationBasedOpportunities.Values)
			{
				Lot lot = LotManager.GetLot(lotId);
				if (lot != null)
				{
					TearDownLocationBasedOpportunity(lot);
				}
			}
		}
		/// <summary>
		/// Without a MapTagManager this returns early, so the matching Special opportunity is not
		/// cancelled either.
		/// </summary>
		public void TearDownLocationBasedOpportunity(Lot lot)
		{
			if (mActor.MapTagManager == null)
			{
				return;
			}
			mActor.MapTagManager.LocationOpportunityRemoved(lot);
			// Only the Special category is cancelled, and only when its guid equals the lot's
			// opportunity type.
			if (HasOpportunity(OpportunityCategory.Special) && GetActiveOpportunity(OpportunityCategory.Special).Guid == lot.OpportunityType)
			{
				CancelOpportunityByCategory(OpportunityCategory.Special);
			}
		}
		public static void CreateOpportunityTable()
		{
			// The switch value is compared to "on" ignoring case, so "ON" also turns validation
			// on.
			string text = CommandLine.FindSwitch("opportunitiesvalidation");
			if (string.Compare(text, "on", true) == 0)
			{
				OpportunityManager.sDoValidation = true;
			}
			foreach (ProductVersion version in OpportunityManager.GetValidProductsToParseSocialAndOpportunityTuning())
			{
				// Each product reads the resource named after it, for example
				// "Opportunities_BaseGame"; a product with no such data returns null and is
				// skipped.
				string str = "Opportunities_" + version.ToString();
				XmlDbData xmlDbData = XmlDbData.ReadData(str, true);
				if (xmlDbData != null)
				{
					ParseOpportunityData(xmlDbData);
				}
			}
			if (OpportunityManager.sDoValidation)
			{
				foreach (Career.EventDaily eventDaily in CareerEventManager.sAllEvents.Values)
                {
                    Career.EventOpportunity eventOpportunity = eventDaily as Career.EventOpportunity;
					if (eventOpportunity != null)
					{
						OpportunityManager.sDictionary.ContainsKey((ulong)eventOpportunity.Opportunity);
					}
				}
			}
		}
		/// <summary>
		/// Lists the installed products whose tuning should be parsed, each once. The two
		/// combined-mask values and SP products are left out.
		/// </summary>
		public static List<ProductVersion> GetValidProductsToParseSocialAndOpportunityTuning()
		{
			List<ProductVersion> list = new List<ProductVersion>();
			foreach (ProductVersion productVersion in Enum.GetValues(typeof(ProductVersion)))
			{
				ProductVersion productVersion2 = productVersion;
				switch (productVersion2)
				{
				case (ProductVersion)2097151u:
                    continue;
				}
                // Enum.GetValues can return the same value more than once when members share a
                // value, so Contains keeps each product in the list only once.
                if (productVersion2 != (ProductVersion)uint.MaxValue && !GameUtils.IsSP(productVersion) && GameUtils.IsInstalled(productVersion) && !list.Contains(productVersion))
                {
                    list.Add(productVersion);
                }
			}
			return list;
		}
		/// <summary>
		/// Rebuilds the whole catalog. Every list and sDictionary are emptied before
		/// CreateOpportunityTable runs, because parsing stores entries with Add, which rejects a
		/// key that is already present.
		/// </summary>
		public static void ReparseOpportunitiesData()
		{
			OpportunityManager.sLocationBasedOpportunityList.Clear();
			OpportunityManager.sSkillOpportunityList.Clear();
			OpportunityManager.sAdventureChinaOpportunityList.Clear();
			OpportunityManager.sAdventureEgyptOpportunityList.Clear();
			OpportunityManager.sAdventureFranceOpportunityList.Clear();
			OpportunityManager.sCareerPhoneCallOpportunityList.Clear();
			OpportunityManager.sDayJobOpportunityList.Clear();
			OpportunityManager.sSocialGroupOpportunityList.Clear();
			OpportunityManager.sDareOpportunityList.Clear();
			if (OpportunityManager.sCelebritySystemOpportunityList != null)
			{
				OpportunityManager.sCelebritySystemOpportunityList.Clear();
				// Setting this list to null lets parsing create it again only when a
				// celebrity-system opportunity is actually found.
				OpportunityManager.sCelebritySystemOpportunityList = null;
			}
			OpportunityManager.sDictionary.Clear();
			OpportunityManager.sKeystonesThatComeFromAdventures.Clear();
			OpportunityManager.CreateOpportunityTable();
		}
		/// <summary>
		/// Builds every opportunity from the OpportunitiesSetup table, then fills in the Names,
		/// Requirements, setup and completion tables. Those later passes only touch guids already
		/// in sDictionary.
		/// </summary>
		public static void ParseOpportunityData(XmlDbData opportunitiesData)
		{
			XmlDbTable table = null;
			opportunitiesData.Tables.TryGetValue("OpportunitiesSetup", out table);
			foreach (XmlDbRow xmlDbRow in table.Rows)
			{
				Opportunity.OpportunitySharedData opportunitySharedData = new Opportunity.OpportunitySharedData();
				string text = xmlDbRow.GetString("ProductVersion");
				// A missing or unparsable ProductVersion counts as BaseGame.
				ParserFunctions.TryParseEnum<ProductVersion>(text, out opportunitySharedData.mProductVersion, ProductVersion.BaseGame);
				opportunitySharedData.mGuid = (OpportunityNames)OpportunityManager.ParseGuid(xmlDbRow["GUID"]);
				// Rows for uninstalled products create nothing, so their rows in the later tables
				// are ignored too.
				if (GameUtils.IsInstalled(opportunitySharedData.mProductVersion))
				{
					ProductVersion productVersion;
					// The row passes when the registration column is absent, names BaseGame, or
					// names a registered product.
					if (!xmlDbRow.TryGetEnum<ProductVersion>("ProductRegistrationRequired", out productVersion, ProductVersion.BaseGame) || productVersion == ProductVersion.BaseGame || GameUtils.IsProductRegistered(productVersion))
					{
						string @string = xmlDbRow.GetString("Icon");
						if (!string.IsNullOrEmpty(@string))
						{
							string[] array;
							// The icon is either "name" or "name,Product". With no product the
							// group id stays 0, and an unparsable product defaults to EP1.
							ParserFunctions.ParseCommaSeparatedString(@string, out array);
							uint num = 0u;
							if (array.Length > 1)
							{
								ProductVersion productVersion2;
								ParserFunctions.TryParseEnum<ProductVersion>(array[1], out productVersion2, ProductVersion.EP1);
								num = ResourceUtils.ProductVersionToGroupId(productVersion2);
							}
							opportunitySharedData.mIconKey = ResourceKey.CreatePNGKey(array[0], num);
						}
						ParserFunctions.TryParseEnum<OpportunityDialog.DescriptionBackgroundType>(xmlDbRow["AcceptDialogDescriptionBackground"], out opportunitySharedData.mAcceptDialogDescriptionBackground, OpportunityDialog.DescriptionBackgroundType.POSITIVE);
						ParserFunctions.TryParseEnum<Repeatability>(xmlDbRow["RepeatLevel"], out opportunitySharedData.mRepeatLevel, Repeatability.Reset);
						opportunitySharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.Ordered, xmlDbRow.GetBool("IsOrdered"));
						opportunitySharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.Counted, xmlDbRow.GetBool("IsCounted"));
						opportunitySharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.Totaled, xmlDbRow.GetBool("IsTotaled"));
						opportunitySharedData.mCountOrTotal = xmlDbRow.GetFloat("CountOrTotal", 0f);
						string string2 = xmlDbRow["Timeout"];
						// An empty Timeout leaves mTimeout at its initial value. For SimTime,
						// TimeoutData is read as a time; otherwise it is read as a float and
						// TimeoutEnd is parsed as well.
						if (string2 != string.Empty)
						{
							ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TimeoutCondition>(xmlDbRow["Timeout"], out opportunitySharedData.mTimeout, Opportunity.OpportunitySharedData.TimeoutCondition.None);
						}
						if (opportunitySharedData.mTimeout == Opportunity.OpportunitySharedData.TimeoutCondition.SimTime)
						{
							opportunitySharedData.mTimeoutData = ParserFunctions.ParseTime(xmlDbRow.GetString("TimeoutData"));
						}
						else
						{
							opportunitySharedData.mTimeoutData = xmlDbRow.GetFloat("TimeoutData");
							opportunitySharedData.mTimeoutEnd = ParserFunctions.ParseTime(xmlDbRow.GetString("TimeoutEnd"));
						}
						string string3 = xmlDbRow["Loss"];
						// Loss follows the same rule as Timeout but has no end time.
						if (string3 != string.Empty)
						{
							ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TimeoutCondition>(string3, out opportunitySharedData.mLoss, Opportunity.OpportunitySharedData.TimeoutCondition.None);
						}
						if (opportunitySharedData.mLoss == Opportunity.OpportunitySharedData.TimeoutCondition.SimTime)
						{
							opportunitySharedData.mLossData = ParserFunctions.ParseTime(xmlDbRow.GetString("LossData"));
						}
						else
						{
							opportunitySharedData.mLossData = xmlDbRow.GetFloat("LossData");
						}
						opportunitySharedData.mChanceToGetOnPhone = xmlDbRow.GetFloat("ChanceToGetOnPhone");
						xmlDbRow.TryGetEnum<OpportunityAvailability>("Availability", out opportunitySharedData.mOpportunityAvailability, OpportunityAvailability.Undefined);
						// Set to Undefined first, so a missing or invalid OpportunityType column
						// leaves it Undefined.
						opportunitySharedData.mOpportunityType = OpportunityType.Undefined;
						xmlDbRow.TryGetEnum<OpportunityType>("OpportunityType", out opportunitySharedData.mOpportunityType, OpportunityType.Undefined);
						opportunitySharedData.mEventList = OpportunityManager.ParseEvents(xmlDbRow, opportunitySharedData.mGuid);
						List<string> completionEventList = xmlDbRow.GetStringList("CompletionEvent", ',', false);
						// With no completion event the field is null. Otherwise the event's
						// delegate is chosen by opportunity type, and types not named below keep
						// the delegate ParseOneEvent gave.
						if (completionEventList.Count == 0)
						{
							opportunitySharedData.mCompletionEvent = null;
						}
						else
						{
							opportunitySharedData.mCompletionEvent = OpportunityManager.ParseOneEvent(completionEventList, xmlDbRow, opportunitySharedData.mGuid);
							if (opportunitySharedData.mOpportunityType == OpportunityType.Career)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateCareer);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.Skill)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateSkill);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.Location || opportunitySharedData.mOpportunityType == OpportunityType.Social)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateSpecial);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.AdventureChina)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateAdventureChina);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.AdventureEgypt)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateAdventureEgypt);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.AdventureFrance)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateAdventureFrance);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.SocialGroup)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateSocialGroup);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.DayJob)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateDayJob);
							}
							else if (opportunitySharedData.mOpportunityType == OpportunityType.Dare)
							{
								opportunitySharedData.mCompletionEvent.mEventDelegate = new ProcessEventDelegate(Opportunity.ProcessCompletionEventDelegateDare);
							}
						}
						opportunitySharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.AllowPhoneCompletion, xmlDbRow.GetBool("AllowPhoneCompletion"));
						string string4 = xmlDbRow.GetString("CompletionProceduralTestFunction");
						// The test function is looked up by name as a public static method on
						// sOpportunitiesTestClassType. If no method is found the delegate stays
						// unset; a method with the wrong signature makes CreateDelegate throw.
						if (!string.IsNullOrEmpty(string4) && OpportunityManager.sOpportunitiesTestClassType != null)
						{
							MethodInfo method = OpportunityManager.sOpportunitiesTestClassType.GetMethod(string4, BindingFlags.Static | BindingFlags.Public);
							if (method != null)
							{
								opportunitySharedData.mTargetProceduralTestDelegate = (Delegate.CreateDelegate(typeof(OpportunityTargetProceduralTestDelegate), method) as OpportunityTargetProceduralTestDelegate);
							}
						}
						Opportunity opportunity = null;
						// The class is chosen in priority order: custom class name, then Counted,
						// Totaled, Ordered, and otherwise plain. A row with both IsCounted and
						// IsOrdered set becomes a CountedOpportunity.
						string string5 = xmlDbRow.GetString("CustomOpportunityClass");
						if (string5.Length > 0)
						{
							Type type = Type.GetType(string5);
							// Type.GetType returns null for an unknown name, which leaves
							// opportunity null, so the row is not stored at all.
							if (type != null)
							{
								Type[] types = new Type[]
								{
									typeof(Opportunity.OpportunitySharedData)
								};
								ConstructorInfo constructor = type.GetConstructor(types);
								object[] parameters = new object[]
								{
									opportunitySharedData
								};
								object obj = constructor.Invoke(parameters);
								opportunity = (Opportunity)obj;
							}
						}
						else if (opportunitySharedData.HasFlags(Opportunity.OpportunitySharedData.FlagField.Counted))
						{
							opportunity = new CountedOpportunity(opportunitySharedData);
						}
						else if (opportunitySharedData.HasFlags(Opportunity.OpportunitySharedData.FlagField.Totaled))
						{
							opportunity = new TotaledOpportunity(opportunitySharedData);
						}
						else if (opportunitySharedData.HasFlags(Opportunity.OpportunitySharedData.FlagField.Ordered))
						{
							opportunity = new OrderedOpportunity(opportunitySharedData);
						}
						else
						{
							opportunity = new Opportunity(opportunitySharedData);
						}
						if (opportunity != null)
						{
							OpportunityNames guid = opportunity.Guid;
							OpportunityManager.sDictionary.Add((ulong)guid, opportunity);
							// Each opportunity goes into the first matching list.
							// Special_RestoreGhost skips the location lists and lands in the skill
							// list. EP4 and EP10 location opportunities fall through to the later
							// checks, and any that match nothing stay only in sDictionary.
							if (opportunity.IsLocationBased && guid != OpportunityNames.Special_RestoreGhost && !opportunity.IsEP4LocationBasedOpportunity && !opportunity.IsEP10LocationBasedOpportunity)
							{
								if (opportunity.IsCelebritySystemOpportunity)
								{
									if (OpportunityManager.sCelebritySystemOpportunityList == null)
									{
										OpportunityManager.sCelebritySystemOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
									}
									OpportunityManager.sCelebritySystemOpportunityList.Add(guid, opportunity);
								}
								else
								{
									OpportunityManager.sLocationBasedOpportunityList.Add(guid, opportunity);
								}
							}
                            else if (opportunity.IsSkill || guid == OpportunityNames.Special_RestoreGhost)
							{
								OpportunityManager.sSkillOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsAdventureChina)
							{
								OpportunityManager.sAdventureChinaOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsAdventureEgypt)
							{
								OpportunityManager.sAdventureEgyptOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsAdventureFrance)
							{
								OpportunityManager.sAdventureFranceOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsCareer && opportunity.ChanceToGetOnPhone > 0f)
							{
								OpportunityManager.sCareerPhoneCallOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsDare)
							{
								OpportunityManager.sDareOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsSocialGroup)
							{
								OpportunityManager.sSocialGroupOpportunityList.Add(guid, opportunity);
							}
							else if (opportunity.IsDayJob)
							{
								OpportunityManager.sDayJobOpportunityList.Add(guid, opportunity);
							}
						}
					}
				}
			}
			// These passes must follow the setup loop, because each one looks up and changes the
			// shared data of entries created there.
			ParseOpportunityNames(opportunitiesData);
			ParseOpportunityRequirements(opportunitiesData);
			ParseOpportunitySetup(opportunitiesData);
			ParseOpportunityCompletion(opportunitiesData);
		}
		/// <summary>
		/// Appends localization keys to each known opportunity's text lists, so several rows for
		/// one guid add several variants. Name and description are always prefixed with
		/// sLocalizationPath; empty optional texts are stored as empty strings without the prefix.
		/// </summary>
		private static void ParseOpportunityNames(XmlDbData opportunitiesData)
		{
			XmlDbTable table = null;
			opportunitiesData.Tables.TryGetValue("Names", out table);
			foreach (XmlDbRow xmlDbRow in table.Rows)
			{
				OpportunityNames opportunityNames = (OpportunityNames)OpportunityManager.ParseGuid(xmlDbRow["GUID"]);
				if (OpportunityManager.sDictionary.ContainsKey((ulong)opportunityNames))
				{
					Opportunity.OpportunitySharedData sharedData = OpportunityManager.sDictionary[(ulong)opportunityNames].SharedData;
					string @string = xmlDbRow.GetString("OpportunityName");
					sharedData.mName.Add(OpportunityManager.sLocalizationPath + @string);
					string string2 = xmlDbRow.GetString("OpportunityDescription");
					sharedData.mDescription.Add(OpportunityManager.sLocalizationPath + string2);
					string string3 = xmlDbRow.GetString("OpportunityHint");
					sharedData.mHint.Add(string.IsNullOrEmpty(string3) ? string.Empty : (OpportunityManager.sLocalizationPath + string3));
					string string4 = xmlDbRow.GetString("CompletionText");
					sharedData.mCompletionText.Add(string.IsNullOrEmpty(string4) ? string.Empty : (OpportunityManager.sLocalizationPath + string4));
					string string5 = xmlDbRow.GetString("SecondaryCompletionText");
					sharedData.mSecondaryCompletionText.Add(string.IsNullOrEmpty(string5) ? string.Empty : (OpportunityManager.sLocalizationPath + string5));
					string string6 = xmlDbRow.GetString("FailureText");
					sharedData.mFailureText.Add(string.IsNullOrEmpty(string6) ? string.Empty : (OpportunityManager.sLocalizationPath + string6));
					string string7 = xmlDbRow.GetString("ProgressText");
					sharedData.mProgressText.Add(string.IsNullOrEmpty(string7) ? string.Empty : (OpportunityManager.sLocalizationPath + string7));
				}
			}
		}
		/// <summary>
		/// Replaces the requirement list for each known guid, so when a guid appears in several
		/// rows the last one wins. A custom requirement function is parsed only when exactly two
		/// comma-separated parts are given.
		/// </summary>
		private static void ParseOpportunityRequirements(XmlDbData opportunitiesData)
		{
			XmlDbTable table = null;
			opportunitiesData.Tables.TryGetValue("OpportunitiesRequirements", out table);
			foreach (XmlDbRow xmlDbRow in table.Rows)
			{
				OpportunityNames opportunityNames = (OpportunityNames)OpportunityManager.ParseGuid(xmlDbRow["GUID"]);
				if (OpportunityManager.sDictionary.ContainsKey((ulong)opportunityNames))
				{
					Opportunity.OpportunitySharedData sharedData = OpportunityManager.sDictionary[(ulong)opportunityNames].SharedData;
					sharedData.mRequirementList = OpportunityManager.ParseRequirements(xmlDbRow, opportunityNames);
					List<string> stringList = xmlDbRow.GetStringList("CustomRequirementFunction", ',');
					if (stringList.Count > 0 && stringList.Count == 2)
					{
						sharedData.mRequirementDelegate = (OpportunityRequirementDelegate)ParseDelegatePair(stringList[0], stringList[1], typeof(OpportunityRequirementDelegate));
					}
				}
			}
		}
	}
}
