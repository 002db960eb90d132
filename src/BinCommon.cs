/*
 * Builds the entries the UI shows for households and lots. These come from lots already in the
 * world, from content stored in the game bin, or from export package text. The same helpers also
 * place, merge, share and delete that stored content. Placement follows a fixed order: pay for the
 * lot, create or reuse Sim actors and position them near the mailbox, restore inventories from
 * stored inventory ids, then move the household in and optionally select an active Sim. Export
 * items that were not loaded on entry are imported for the operation and flushed afterwards. The
 * all-ones 64-bit value stands for "no household" or "no lot", and difficulty ratings come from
 * the age-weight tunables below.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Static helper with no instance state; the only shared state is the difficulty tunables,
	/// which GetDifficulty reads.
	/// </summary>
	internal class BinCommon
	{
		/// <summary>
		/// GetDifficulty divides the weighted age sum by this value, so a sum at or near it reaches
		/// the top rating.
		/// </summary>
		[Tunable, TunableComment("Max difficulty (this score gets you 6 bubbles)")]
		private static float kMaxHouseholdDifficulty = 80f;
		/// <summary>
		/// Each weight is added once per Sim of that age; an age flag not listed in GetDifficulty's
		/// switch adds nothing.
		/// </summary>
		[Tunable, TunableComment("Relative Difficulty of a Baby")]
		private static float kDifficultyBaby = 15f;
		[Tunable, TunableComment("Relative Difficulty of a Toddler")]
		private static float kDifficultyToddler = 15f;
		[Tunable, TunableComment("Relative Difficulty of a Child")]
		private static float kDifficultyChild = 15f;
		[Tunable, TunableComment("Relative Difficulty of a Teen")]
		private static float kDifficultyTeen = 10f;
		[Tunable, TunableComment("Relative Difficulty of a Young Adult")]
		private static float kDifficultyYoungAdult = 5f;
		[Tunable, TunableComment("Relative Difficulty of an Adult")]
		private static float kDifficultyAdult = 5f;
		[Tunable, TunableComment("Relative Difficulty of an Elder")]
		private static float kDifficultyElder = 10f;
		/// <summary>
		/// Number of rating steps; not tunable. GetDifficulty caps at this count minus one and then
		/// adds one, so ratings run from 1 to 6.
		/// </summary>
		private static int kDifficultyRange = 6;

		/// <summary>
		/// Placement tiers tried by PlaceSim, in this order. The code compares them with &lt;=, so
		/// the numeric order is the fallback order and must be kept. PlaceSims carries the tier one
		/// Sim reached into the next Sim's search, so later Sims start at that tier.
		/// </summary>
		private enum SimPlacementType
		{
			MailBoxOutside = 0,
			MailBoxInside = 1,
			OnPort = 2,
			OnRoad = 3,
			OutsideLot = 4,
			Fail = 5,
		}
                         
		// -------------------------------------------------------------------------------------------
		// UI Common Functions
		// -------------------------------------------------------------------------------------------
   
		//add a player lot's worth of stuff to a bin info collection
		public static List<UIBinInfo> GetInWorldHouseholdBinInfoList()
		{
			// Produces one entry per lot that has a household, typed DeskTopHousehold and keyed by
			// household id; lots without a household are skipped.
			List<UIBinInfo> binInfos = new List<UIBinInfo>();

			List<UISimInfo> simInfos = new List<UISimInfo>();

			foreach (Lot lot in LotManager.AllLots)
			{
				Household household = lot.Household;
				if (household != null)
				{
					// The same list object is filled for every lot, so it is emptied before this
					// household's members are added.
					simInfos.Clear();

					foreach (SimDescription simDescription in household.AllSimDescriptions)
					{
						simInfos.Add(new UISimInfo(simDescription));
					}

					string localizationKeyLotName = null;
					string localizationKeyLotAddress = null;
					string localizationKeyLotDescription = null;

					// The keys stay null unless the lot-localization debug flag is on; see
					// GetLotLocalizationKeys.
					GetLotLocalizationKeys(lot, ref localizationKeyLotName, ref localizationKeyLotAddress, ref localizationKeyLotDescription);

					SimIFace.Vector2 v2 = GetLotDimensions(lot);
					UIBinInfo uiBinInfo = new UIBinInfo(household.HouseholdId, 0, 0, ExportBinType.DeskTopHousehold, 0,
						household.Name, household.HouseholdId, household.FamilyFunds, simInfos, GetHouseholdDifficulty(household), household.BioText,
						lot.LotId, lot.Name, localizationKeyLotName, lot.Address, localizationKeyLotAddress, lot.Description, localizationKeyLotDescription, lot.Value, v2.x, v2.y, lot.IsHouseboatLot());

					binInfos.Add(uiBinInfo);
				}
			}

			return binInfos;
		}

		//add a player lot's worth of stuff to a bin info collection (as a lot)
		public static List<UIBinInfo> GetInWorldLotBinInfoList()
		{
			// Only residential lots other than the world lot get an entry. The household fields
			// carry the "no household" id, zero funds and zero difficulty.
			List<UIBinInfo> binInfos = new List<UIBinInfo>();

			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.IsResidentialLot && !lot.IsWorldLot)
				{
					SimIFace.Vector2 v2 = GetLotDimensions(lot);

					string localizationKeyLotName = null;
					string localizationKeyLotAddress = null;
					string localizationKeyLotDescription = null;

					GetLotLocalizationKeys(lot, ref localizationKeyLotName, ref localizationKeyLotAddress, ref localizationKeyLotDescription);

					UIBinInfo uiBinInfo = new UIBinInfo(lot.LotId, 0, 0, ExportBinType.DeskTopLot, 0,
						null, 0xFFFFFFFFFFFFFFFF, 0, null, 0, null,
						lot.LotId, lot.Name, localizationKeyLotName, lot.Address, localizationKeyLotAddress, lot.Description, localizationKeyLotDescription, lot.Value, v2.x, v2.y, lot.IsHouseboatLot());

					// First check if the lot has a family owning it. If it does,
					// this lot should appear in the "My Save Files" filter.
					if (lot.Household != null)
					{
						uiBinInfo.LotTypeFilter = (uint)LotListItemIcon.MyLot;
					}
					else
					{
						// Next we are checking if the lot passed is a resi lot that
						// is completely empty. In this case "Empty Strangers' Lot" icon should be displayed
						// on the lot.
						if (World.LotIsEmpty(lot.LotId) && lot.IsLotEmptyFromObjects())
						{
							uiBinInfo.LotTypeFilter = (uint)LotListItemIcon.EmptyStrangersLot;
						}
						else if (lot.LotType == LotType.Commercial)
						{
							uiBinInfo.LotTypeFilter = (uint)LotListItemIcon.Commercial;
						}
						// If none of the above cases are satisfied, it means, that the lot is  a stranger's lot.
						else
						{
							uiBinInfo.LotTypeFilter = (uint)LotListItemIcon.StrangersLot;
						}
					}

					// Type and sub-types are copied so the UI can filter on them as well as on the
					// icon filter.
					uiBinInfo.LotType = lot.LotType;
					uiBinInfo.CommercialLotSubType = lot.CommercialLotSubType;
					uiBinInfo.ResidentialLotSubType = lot.ResidentialLotSubType;

					binInfos.Add(uiBinInfo);
				}
			}

			return binInfos;
		}

		// add a game bin's worth of stuff to a bin info collection
		public static List<UIBinInfo> GetGameBinInfoList()
		{
			// Builds entries for game-bin content: first one per stored household, then one per
			// stored lot, each group in the bin's own order.
			List<UIBinInfo> binInfos = new List<UIBinInfo>();

			List<UISimInfo> simInfos = new List<UISimInfo>();

			foreach (HouseholdContents contents in Bin.Singleton.Households)
			{
				Household household = contents.Household;

				simInfos.Clear();

				foreach (SimDescription simDescription in household.AllSimDescriptions)
				{
					simInfos.Add(new UISimInfo(simDescription));
				}

				// Creation and modified times are both set to the current moment, and the lot
				// fields hold the "no lot" id and empty values.
				UIBinInfo uiBinInfo = new UIBinInfo(contents.ContentId, DateTime.Now.ToBinary(), DateTime.Now.ToBinary(), ExportBinType.InGameHousehold, 0,
					household.Name, household.HouseholdId, household.FamilyFunds, simInfos, GetHouseholdDifficulty(household), household.BioText,
					0xFFFFFFFFFFFFFFFF, null, null, null, null, null, null, 0, 0.0f, 0.0f, false);

				binInfos.Add(uiBinInfo);
			}

			foreach (LotContents contents in Bin.Singleton.Lots)
			{
				UIBinInfo uiBinInfo = null;

				// A stored lot with a household shows that household's data, using NetWorth rather
				// than FamilyFunds and a fixed placeholder address. A lot without one becomes an
				// InGameEmptyLot entry with empty strings.
				if (contents.Household != null)
				{
					Household household = contents.Household.Household;

					simInfos.Clear();

					foreach (SimDescription simDescription in household.AllSimDescriptions)
					{
						simInfos.Add(new UISimInfo(simDescription));
					}

					string tmpAddr   = "Lot Address";

					uiBinInfo = new UIBinInfo(contents.ContentId, DateTime.Now.ToBinary(), DateTime.Now.ToBinary(), ExportBinType.InGameLot, 0,
						household.Name, household.HouseholdId, household.NetWorth(), simInfos, GetHouseholdDifficulty(household), household.BioText,
						contents.ContentId, contents.Name, null, tmpAddr, null, contents.Description, null, contents.LotWorth, contents.SizeX, contents.SizeY, contents.IsHouseboatLot);

				}
				else
				{
					uiBinInfo = new UIBinInfo(contents.ContentId, DateTime.Now.ToBinary(), DateTime.Now.ToBinary(), ExportBinType.InGameEmptyLot, 0,
						null, 0xFFFFFFFFFFFFFFFF, 0, null, 0, null,
						contents.ContentId, "", "", "", "", "", "", contents.LotWorth, contents.SizeX, contents.SizeY, contents.IsHouseboatLot);
				}

				binInfos.Add(uiBinInfo);
			}

			return binInfos;
		}


		//add a player lot's worth of stuff to a bin info collection
		public static List<UIBinInfo> GetInWorldCommunityLotBinInfoList()
		{
			// Mirrors the residential list for every non-residential lot except the world lot, and
			// tags each entry with the Commercial icon.
			List<UIBinInfo> binInfos = new List<UIBinInfo>();

			foreach (Lot lot in LotManager.AllLots)
			{
				if (!lot.IsResidentialLot && !lot.IsWorldLot)
				{
					SimIFace.Vector2 v2 = GetLotDimensions(lot);

					string localizationKeyLotName = null;
					string localizationKeyLotAddress = null;
					string localizationKeyLotDescription = null;

					GetLotLocalizationKeys(lot, ref localizationKeyLotName, ref localizationKeyLotAddress, ref localizationKeyLotDescription);

					UIBinInfo uiBinInfo = new UIBinInfo(lot.LotId, 0, 0, ExportBinType.DeskTopLot, 0,
						null, 0xFFFFFFFFFFFFFFFF, 0, null, 0, null,
						lot.LotId, lot.Name, localizationKeyLotName, lot.Address, localizationKeyLotAddress, lot.Description, localizationKeyLotDescription, lot.Value, v2.x, v2.y, lot.IsHouseboatLot());
					uiBinInfo.LotTypeFilter = (uint)LotListItemIcon.Commercial;
					uiBinInfo.LotType = lot.LotType;
					uiBinInfo.CommercialLotSubType = lot.CommercialLotSubType;
					uiBinInfo.ResidentialLotSubType = lot.ResidentialLotSubType;

					binInfos.Add(uiBinInfo);
				}
			}

			return binInfos;
		}

		public static UIBinInfo CreateInWorldBinInfo(ulong lotId)
		{
			// Returns null when no lot has this id. Otherwise the lot's current household, which
			// may be null, decides between a household entry and a lot entry.
			Lot lot = LotManager.GetLot(lotId);

			Household household = null;

			if (lot != null)
			{
				household = lot.Household;
			}

			return CreateInWorldBinInfo(household, lot);
		}

		public static UIBinInfo CreateInWorldBinInfo(Household household)
		{
			// Household-only entry with no lot data and the "no lot" id; a null household gives
			// null.
			UIBinInfo uiBinInfo = null;

			if (household != null)
			{
				List<UISimInfo> simInfos = new List<UISimInfo>();

				foreach (SimDescription simDescription in household.AllSimDescriptions)
				{
					simInfos.Add(new UISimInfo(simDescription));
				}

				uiBinInfo = new UIBinInfo(household.HouseholdId, 0, 0, ExportBinType.DeskTopHousehold, 0,
					household.Name, household.HouseholdId, household.FamilyFunds, simInfos, GetHouseholdDifficulty(household), household.BioText,
					0xFFFFFFFFFFFFFFFF, null, null, null, null, null, null, 0, 0.0f, 0.0f, false);
			}

			return uiBinInfo;
		}

		public static UIBinInfo CreateInWorldBinInfo(Household household, Lot lot)
		{
			// A lot is required, and null gives null; the household part is optional. Without a
			// household the id stays all-ones, and since the entry's first argument is that same
			// id, a lot-only entry is keyed by the "no household" id rather than the lot id.
			if (lot != null)
			{
				List<UISimInfo> simInfos = null;
				string lotHouseholdName = null;
				UInt64 lotHouseholdID = 0xFFFFFFFFFFFFFFFF;
				int lotFunds = 0;
				int lotDifficulty = 0;
				string lotBioText = null;

				if (household != null)
				{
					simInfos = new List<UISimInfo>();

					foreach (SimDescription simDescription in household.AllSimDescriptions)
					{
						simInfos.Add(new UISimInfo(simDescription));
					}

					lotHouseholdName = household.Name;
					lotHouseholdID = household.HouseholdId;
					lotFunds = household.FamilyFunds;
					lotDifficulty = GetHouseholdDifficulty(household);
					lotBioText = household.BioText;
				}

				ExportBinType binType = ExportBinType.DeskTopLot;

				if (household != null)
				{
					binType = ExportBinType.DeskTopHousehold;
				}

				SimIFace.Vector2 v2 = GetLotDimensions(lot);

				string localizationKeyLotName = null;
				string localizationKeyLotAddress = null;
				string localizationKeyLotDescription = null;

				GetLotLocalizationKeys(lot, ref localizationKeyLotName, ref localizationKeyLotAddress, ref localizationKeyLotDescription);

				UIBinInfo uiBinInfo = new UIBinInfo(lotHouseholdID, 0, 0, binType, 0,
					lotHouseholdName, lotHouseholdID, lotFunds, simInfos, lotDifficulty, lotBioText,
					lot.LotId, lot.Name, localizationKeyLotName, lot.Address, localizationKeyLotAddress, lot.Description, localizationKeyLotDescription, lot.Value, v2.x, v2.y, lot.IsHouseboatLot());

				uiBinInfo.LotType = lot.LotType;
				uiBinInfo.CommercialLotSubType = lot.CommercialLotSubType;
				uiBinInfo.ResidentialLotSubType = lot.ResidentialLotSubType;

				return uiBinInfo;
			}

			return null;
		}

		public static PlaceResult PlaceHouseholdFromGameBin(UInt64 contentId, Lot lot, PlaceAction action)
		{
			// Looks up a stored household by content id; an unknown id or missing household gives
			// WasUnableToLoadContents.
			HouseholdContents contents = Bin.Singleton.FindHousehold(contentId);

			if (contents != null)
			{
				Household household = contents.Household;
				if (household != null)
				{
					if ((action & PlaceAction.PayAndPlace) != 0)
					{
						// Payment, when requested, happens before any actor is made and always
						// charges the furnished cost. Running out of money therefore leaves both
						// the world and the bin unchanged.
						if (!PayForLot(household, lot, true))
						{
							return PlaceResult.RanOutOfMoney;
						}
					}

					// Actors are created and placed on the lot even when MoveIn is not requested.
					// Inventories are restored into those actors, so this order has to stay.
					CreateActors(household, lot, false);
					CreateInventories(contents);

					if ((action & PlaceAction.MoveIn) != 0)
					{
						MoveIn(household, lot);
					}

					// The entry leaves the bin only on success.
					Bin.Singleton.RemoveHouseholdFromGameBin(contents);

					return PlaceResult.IsSuccesfull;
				}
			}


			return PlaceResult.WasUnableToLoadContents;
		}

		public static PlaceResult PlaceHouseholdAndContentsFromGameBin(UInt64 contentId, Lot lot, PlaceAction action)
		{
			LotContents contents = Bin.Singleton.FindLot(contentId);

			if (contents != null)
			{
				// Same flow as PlaceHouseholdFromGameBin, but for a stored lot. The household
				// nested in the lot contents is placed and the whole lot entry is then removed
				// from the bin.
				Household household = contents.Household.Household;
				if (household != null)
				{
					if ((action & PlaceAction.PayAndPlace) != 0)
					{
						if (!PayForLot(household, lot, true))
						{
							return PlaceResult.RanOutOfMoney;
						}
					}

					CreateActors(household, lot, false);
					CreateInventories(contents.Household);

					if ((action & PlaceAction.MoveIn) != 0)
					{
						MoveIn(household, lot);
					}

					Bin.Singleton.RemoveLotFromGameBin(contents);

					return PlaceResult.IsSuccesfull;
				}
			}


			return PlaceResult.WasUnableToLoadContents;
		}

		// delete the specified bin item from the game bin
		public static bool DeleteGameBinItem(UInt64 contentId)
		{
			bool removed = false;

			// The all-ones id is rejected outright. Households are searched first and lots only
			// when no household matches, so an id present in both deletes just the household.
			if (contentId != 0xFFFFFFFFFFFFFFFF)
			{
				HouseholdContents householdContents = Bin.Singleton.FindHousehold(contentId);

				if (householdContents != null)
				{
					Bin.Singleton.DeleteHousehold(householdContents);
					removed = true;
				}
				else
				{
					LotContents lotContents = Bin.Singleton.FindLot(contentId);

					if (lotContents != null)
					{
						Bin.Singleton.DeleteLot(lotContents);
						removed = true;
					}
				}
			}

			return removed;
		}

		private static string GetString(string name, int downloadType)
		{
			// A null or empty name, or a category not listed below, comes back unchanged.
			if (!String.IsNullOrEmpty(name))
			{
				// The low three bits of the download type select the content category. Household
				// names always go through localization. Lot names are localized only when a string
				// exists for them; otherwise a valid lot name is kept as-is and an invalid one
				// becomes an empty string.
				ResourceKeyContentCategory contentCategory = (ResourceKeyContentCategory)(downloadType & 0x7);
				switch (contentCategory)
				{
					case ResourceKeyContentCategory.Household:
					case ResourceKeyContentCategory.HouseholdPC:
					case ResourceKeyContentCategory.HouseholdMAC:
						return Localization.LocalizeString(name, new object[] { });

					case ResourceKeyContentCategory.Lot:
					case ResourceKeyContentCategory.LotPC:
					{
						if (!Localization.HasLocalizationString(name))
						{
							if (!Lot.IsValidName(name))
							{
								return string.Empty;
							}
							return name;
						}
						else
						{
							return Localization.LocalizeString(name, new object[] { });
						}
					}
				}
			}
			return name;
		}

		public static ExportBinContents GetPackage(string info)
		{
			// The text has three sections joined by one separator character: package fields, lot
			// fields and household fields. Each section is split into fields by a second delimiter
			// character. Any other section count returns null.
			string[] separators = { "\x19" };
			string[] dilems = { "\x1d" };

			string[] sections = info.Split(separators, StringSplitOptions.None);

			if (sections != null && sections.Length == 3)
			{
				string[] packageFields = sections[0].Split(dilems, StringSplitOptions.None);
				string[] lotFields = sections[1].Split(dilems, StringSplitOptions.None); // lot
				string[] householdFields = sections[2].Split(dilems, StringSplitOptions.None); // household

				// Lot info counts as present when the first lot field is longer than one
				// character, and household info when that section splits into more than one field.
				// With neither, the method returns null.
				bool hasLotInfo = lotFields[0].Length > 1;
				bool isHousehold = householdFields.Length > 1;

				UInt64 lotID = 0xFFFFFFFFFFFFFFFF;
				long lotWealth = 0;
				string householdName = null;

				int lotDifficulty = -1;
				int identifyType = 0;
				string lotBio = null;

				List<UISimInfo> simInfos = new List<UISimInfo>();

				int numSimsInHousehold = 0;

				// Package fields are: 0 the file name, 1 the download type (InGameEmptyLot when it
				// cannot be parsed), 2 the modified date in hex.
				string fileName = packageFields[0];
				//downloadType (aka ExportBinType) is required for localizetion logic
				//since contents from the server are localized the string IDs are the same
				//string is localized only if packaged from an in-game save
				int downloadType = ParserFunctions.ParseInt(packageFields[1], (int)ExportBinType.InGameEmptyLot);
				long modifiedDate = (long)ParserFunctions.ParseHex(packageFields[2]);

				if (isHousehold)
				{
					// Household fields are: 0 the lot id and 1 the wealth, both hex; 2 the name; 3
					// the Sim count; 4 the stored difficulty (-1 when it cannot be parsed); 5 the
					// bio text; then four fields per Sim.
					lotID = ParserFunctions.ParseHex(householdFields[0]);
					lotWealth = (long)ParserFunctions.ParseHex(householdFields[1]);
					householdName = GetString(householdFields[2], downloadType);
					numSimsInHousehold = ParserFunctions.ParseInt(householdFields[3], 0);
					lotDifficulty = ParserFunctions.ParseInt(householdFields[4], -1);
					lotBio = GetString(householdFields[5].Trim(),downloadType);
					int numArguments;

					for (int i = 0; i < numSimsInHousehold; ++i)
					{
						// Sim i starts at field 4i+6, in the order first name, last name, age
						// flags, robot flag; for i = 2 that is fields 14 to 17. The count from
						// field 3 decides how many groups are read.
						numArguments = i * 4 + 6;
						string firstName = householdFields[numArguments];
						string lastName = householdFields[numArguments + 1];
						Sims3.SimIFace.CAS.CASAgeGenderFlags age = (CASAgeGenderFlags)ParserFunctions.ParseInt(householdFields[numArguments + 2], 0);
						int isRobot = ParserFunctions.ParseInt(householdFields[numArguments + 3], 0);
						UISimInfo simInfo = new UISimInfo(lotID, i, firstName, lastName, age, isRobot != 0);

						simInfos.Add(simInfo);
					}

					// identifyType is recomputed from the parsed ages and kept apart from the
					// difficulty stored in the package.
					identifyType = GetDifficulty(simInfos);
				}

				// A household without lot info yields a household-only item marked MyLot.
				if (isHousehold && !hasLotInfo)
				{
					ExportBinContents tmpBin = new ExportBinContents(fileName, lotID, lotWealth, modifiedDate,
						downloadType, householdName,
						lotDifficulty, identifyType, lotBio, simInfos);
					if (tmpBin != null)
					{
						tmpBin.UIBinInfo.LotTypeFilter = (uint)LotListItemIcon.MyLot;
					}
					return tmpBin;
				}
				else if (hasLotInfo)
				{
					// With lot info present, the lot section's id replaces any id read from the
					// household section. Lot fields are: 0 id and 4 wealth in hex, 1 name, 2
					// address, 3 location, 5 lot type, 6 and 7 size, 8 load type, 9 object count.
					lotID = ParserFunctions.ParseHex(lotFields[0]);
					string lotName = GetString(lotFields[1], downloadType);
					string address = GetString(lotFields[2], downloadType);
					string location = GetString(lotFields[3], downloadType);
					lotWealth = (long)ParserFunctions.ParseHex(lotFields[4]);
					LotType lotType = (LotType)ParserFunctions.ParseInt(lotFields[5], 0);
					// An empty name, including one GetString emptied as invalid, falls back to the
					// default name for the lot type.
					if (string.IsNullOrEmpty(lotName))
					{
						lotName = Lot.GetDefaultLotName(lotType);
					}
					int sizeX = ParserFunctions.ParseInt(lotFields[6], 0);
					int sizeY = ParserFunctions.ParseInt(lotFields[7], 0);
					int loadType = ParserFunctions.ParseInt(lotFields[8], 0);
					int numObjects = ParserFunctions.ParseInt(lotFields[9], 0);
					ResidentialLotSubType residentialSubType = (ResidentialLotSubType)0;
					CommercialLotSubType commercialSubType = (CommercialLotSubType)0;
					// Prior to this version, we did not have the sub-types
					if (lotFields.Length >= 12)
					{
						residentialSubType = (ResidentialLotSubType)ParserFunctions.ParseUInt(lotFields[10], 0);
						commercialSubType = (CommercialLotSubType)ParserFunctions.ParseUInt(lotFields[11], 0);
					}

					bool isHouseboatLot = false;
					// Prior to this version, we did not have this value
					if (lotFields.Length >= 13)
					{
						int isHouseboatInt = ParserFunctions.ParseInt(lotFields[12], 0);
						isHouseboatLot = (isHouseboatInt != 0);
					}

					ExportBinContents tmp = new ExportBinContents(fileName, lotID, lotWealth, modifiedDate,
						downloadType, lotName, address, location, loadType, sizeX, sizeY, isHouseboatLot, numSimsInHousehold, numObjects,
						lotType, residentialSubType, commercialSubType, householdName, lotDifficulty, identifyType,
						lotBio, simInfos
					);

					if (tmp != null)
					{
						// The icon is Commercial for a commercial lot, otherwise MyLot when the
						// package also carries a household, otherwise StrangersLot.
						LotListItemIcon tmpFilter = LotListItemIcon.StrangersLot;
						if (lotType == LotType.Commercial) // Community Lot
						{
							tmpFilter = LotListItemIcon.Commercial;
						}
						else if (isHousehold)
						{
							tmpFilter = LotListItemIcon.MyLot;
						}

						tmp.UIBinInfo.LotTypeFilter = (uint)tmpFilter;
					}

					return tmp;
				}
			}

			return null;
		}

		public static PlaceResult MergeHouseholdFromExportBin(ExportBinContents exportBinItem, Lot lot)
		{
			// Merges without the confirmation prompt.
			return MergeHouseholdFromExportBin(exportBinItem, lot, false);
		}

		public static PlaceResult MergeHouseholdFromExportBin(ExportBinContents exportBinItem, Lot lot, bool showConfirmDialog)
		{
			if (exportBinItem == null)
			{
				return PlaceResult.WasUnableToLoadContents;
			}

			// An item not loaded on entry is imported here and flushed at the end, which restores
			// the caller's load state.
			bool loaded = exportBinItem.IsLoaded();
			if (!loaded)
			{
				exportBinItem.Import(false);
			}

			// The result starts as HouseholdMerged and each failed check below overwrites it. The
			// last failure wins, so a missing lot outranks a missing household.
			PlaceResult result = PlaceResult.HouseholdMerged;

			Household fromHousehold = exportBinItem.Household;
			Household toHousehold = (lot != null) ? lot.Household : null;

			if (fromHousehold == null)
			{
				result = PlaceResult.WasUnableToLoadHousehold;
			}

			if (lot == null)
			{
				result = PlaceResult.WasUnableToLoadLot;
			}

			if (exportBinItem == null)
			{
				result = PlaceResult.WasUnableToLoadContents;
			}

			// The merge runs only when the incoming household loaded, the lot exists and the lot
			// already has a household.
			if (fromHousehold != null && result == PlaceResult.HouseholdMerged && toHousehold != null)
			{
				// can the merge take place?
				if (!fromHousehold.CanMergeWithHousehold(toHousehold, false))
				{
					SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning"),
											 Localization.LocalizeString("Ui/Caption/MovingDialog:TooManySims"));
				}
				else if (!fromHousehold.CanMergeWithHousehold(toHousehold, true))
				{
					// The second check passes true; when only it fails, the pregnancy-specific
					// too-many-Sims text is shown instead.
					SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning"),
											 Localization.LocalizeString("Ui/Caption/MovingDialog:TooManySims_Pregnant"));
				}
				else
				{
					// prompt the user if necessary
					if (!showConfirmDialog ||
						PlayFlowConfirmMergePetHousehold.Show(CreateInWorldBinInfo(lot.LotId), exportBinItem.BinInfo))
					{
						//  get the participants involved
						ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing"));

						// need to transfer funds from place being reset!
						toHousehold.ModifyFamilyFunds(fromHousehold.FamilyFunds);

						// The descriptions are copied into a separate list before fromHousehold is
						// post-imported and its members are added to toHousehold. The loops below
						// then work from this copy.
						List<SimDescription> SimDescs = new List<SimDescription>();
						foreach (SimDescription simDescription in fromHousehold.AllSimDescriptions)
						{
							SimDescs.Add(simDescription);
						}

						// create actors for the imported sims
						CreateActors(SimDescs, null, false);

						// create inventories for the incoming sims (the household's shared ones, as a household coming to a lot gets them)
						fromHousehold.UpdateSharedInventories(lot, false);
						// Shared inventories are first filled on the incoming household and then
						// moved into the lot's household.
						CreateFamilyInventories(fromHousehold, exportBinItem.HouseholdContents);

						// move inventories across
						MoveInventoryInto(fromHousehold, toHousehold);

						// remove the temporary household
						fromHousehold.PostImport();

						// collect the sims to place
						List<Sim> activeSims = new List<Sim> { };

						// move the fromHousehold into toHousehold
						foreach (SimDescription simDescription in SimDescs)
						{
							// CreatedSim was set by the CreateActors call above. That call ran
							// with no lot, so these Sims exist but stay unpositioned until
							// PlaceSims.
							toHousehold.AddSim(simDescription.CreatedSim);
							activeSims.Add(simDescription.CreatedSim);
						}

						// be mindful of any possible wardrobe collisions
						toHousehold.AddWardrobeToWardrobe(fromHousehold.Wardrobe);
						toHousehold.AddServiceUniforms(fromHousehold.ServiceUniforms);

						// position and activate the sims
						CreateSimInventories(SimDescs, exportBinItem.HouseholdContents, exportBinItem.IndexMap);

						// Placement happens only after the Sims' inventories are restored.
						PlaceSims(activeSims, lot);

						// update the household thumbnail
						ThumbnailManager.GenerateHouseholdThumbnail(toHousehold.HouseholdId, toHousehold.HouseholdId,
																	ThumbnailSizeMask.Medium | ThumbnailSizeMask.Large);

						// update save files
						EditTownModel model = Responder.Instance.EditTownModel as EditTownModel;
						// Marks the world bins dirty and raises the bin change event so save-file
						// lists refresh.
						model.DirtyWorldBins();
						Bin.Singleton.FireContentsChanged();

					}
				}
			}


			// Clears the old-to-new id map on every path out of the merge, including when no merge
			// took place.
			Household.CleanupOldIdToNewSimDescriptionMap();

			if (!loaded)
			{
				exportBinItem.Flush();
			}

			ProgressDialog.Close();

			return result;
		}

		public static PlaceResult PlaceFromExportBin(ExportBinContents exportBinItem, Lot lot, PlaceAction action, bool buyFurnished, ref Sim newActiveSim)
		{
			if (exportBinItem == null)
			{
				return PlaceResult.WasUnableToLoadContents;
			}

			// Wraps the main overload in the import and flush pair. The inner overload then sees
			// the item as loaded and does not flush it a second time.
			bool loaded = exportBinItem.IsLoaded();
			if (!loaded)
			{
				exportBinItem.Import(false);
			}

			PlaceResult result = PlaceFromExportBin(exportBinItem.Household, exportBinItem, lot, action, buyFurnished, ref newActiveSim);

			if (!loaded)
			{
				exportBinItem.Flush();
			}


			return result;
		}

		public static PlaceResult PlaceFromExportBin(Household household, ExportBinContents exportBinItem, Lot lot, PlaceAction action, bool buyFurnished, ref Sim newActiveSim)
		{
			// Each missing input returns its own failure before anything is imported.
			if (household == null)
			{
				return PlaceResult.WasUnableToLoadHousehold;
			}

			if (lot == null)
			{
				return PlaceResult.WasUnableToLoadLot;
			}

			if (exportBinItem == null)
			{
				return PlaceResult.WasUnableToLoadContents;
			}

			bool loaded = exportBinItem.IsLoaded();
			if (!loaded)
			{
				exportBinItem.Import(false);
			}

			PlaceResult result = PlaceResult.WasUnableToLoadContents;

			if (household != null)
			{
				if ((action & PlaceAction.PayAndPlace) != 0)
				{
					// On payment failure the item is flushed and the old-to-new id map cleared
					// before returning, so the household is left unplaced.
					if (!PayForLot(household, lot, buyFurnished))
					{
						if (!loaded)
						{
							exportBinItem.Flush();
						}

						Household.CleanupOldIdToNewSimDescriptionMap();

						return PlaceResult.RanOutOfMoney;
					}
				}

				// An unfurnished purchase strips the lot's contents, except on apartment lots. The
				// Sleep lets the simulator process the removal before the cached values are
				// refreshed.
				if (!buyFurnished && !lot.IsApartmentLot)
				{
					lot.MakeLotUnfurnished();
					Simulator.Sleep(0);
					lot.UpdateCachedValues();
				}

				CreateActors(household, lot, false);
				// Passing the item's index map lets each Sim find its stored inventory slot by
				// description id rather than by list position.
				CreateInventories(household, exportBinItem.HouseholdContents, exportBinItem.IndexMap);

				// For certain force syncs
				Simulator.Sleep(0);

				// Urnstones are re-linked after actors and inventories exist, and before
				// PostImport.
				UpdateImportedUrnstones(household, lot);
				household.PostImport();

				if ((action & PlaceAction.MoveIn) != 0)
				{
					MoveIn(household, lot);
				}

				if ((action & PlaceAction.Activate) != 0)
				{
					// Activation comes after moving in and hands the selected Sim back through
					// newActiveSim; when Activate is not requested, the ref value stays as passed.
					newActiveSim = ActivateSim(exportBinItem.Household, lot);
				}

				ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, household.HouseholdId, ThumbnailSizeMask.Medium | ThumbnailSizeMask.Large);

				result = PlaceResult.IsSuccesfull;
			}

			if (!loaded)
			{
				exportBinItem.Flush();
			}

			return result;
		}

		public static bool ShareFromExportBin(ExportBinContents exportBinContents, string shareName, string shareDescription)
		{
			// Only InGameHousehold, InGameLot and InGameEmptyLot items are shared; any other type
			// leaves the result false.
			bool isOK = false;

			if (exportBinContents != null)
			{
				Household tmpHousehold = null;

				bool loaded = exportBinContents.IsLoaded();
				if (!loaded)
				{
					exportBinContents.Import(false);

					// The household is captured only when this call did the import, so only a
					// household created here is destroyed afterwards.
					tmpHousehold = exportBinContents.Household;
				}

				switch (exportBinContents.Type)
				{
					case ExportBinType.InGameHousehold:
						isOK = Bin.Singleton.ShareFromExportBin(exportBinContents.HouseholdContents, exportBinContents.PackageName, shareName, shareDescription);
						break;

					case ExportBinType.InGameLot:
					case ExportBinType.InGameEmptyLot:
						isOK = Bin.Singleton.ShareFromExportBin(exportBinContents.LotContents, exportBinContents.PackageName, shareName, shareDescription);
						break;
				}

				// For certain force syncs
				Simulator.Sleep(0);

				if (!loaded)
				{
					// The temporary household's relationships are cleaned up before it is
					// destroyed, and then the item is flushed back to unloaded.
					if (tmpHousehold != null)
					{
						tmpHousehold.CleanupRelationships();
						tmpHousehold.Destroy();
					}

					exportBinContents.Flush();
				}
			}

			return isOK;
		}

		public static SimIFace.Vector2 GetLotDimensions(Lot lot)
		{
			// Measures the two edges leaving the origin corner, so a rotated lot still reports its
			// side lengths; x is the edge toward the XAxis corner.
			Corners corners = lot.Corners;

			SimIFace.Vector2 a = corners.GetVector2Corner(Corner.XAxis) - corners.GetVector2Corner(Corner.Origin);
			SimIFace.Vector2 b = corners.GetVector2Corner(Corner.YAxis) - corners.GetVector2Corner(Corner.Origin);

			float sizeX = a.Length();
			float sizeY = b.Length();

			return new SimIFace.Vector2(sizeX, sizeY);
		}

		private static void GetLotLocalizationKeys(Lot lot, ref string lotNameLocalizationKey, ref string lotAddressLocalizationKey, ref string lotDescriptionLocalizationKey)
		{
			// The keys are filled only when the lot-localization debug flag is set. Otherwise the
			// caller's values, null at every call site here, stay as they are.
			if (lot != null && LotManager.sDebugShowLotLocalizationKeys)
			{
				lotNameLocalizationKey = lot.NameLocalizationKey;
				lotAddressLocalizationKey = lot.AddressLocalizationKey;
				lotDescriptionLocalizationKey = lot.DescriptionLocalizationKey;
			}
		}

		public static bool ContentsFit(ExportBinContents contents, Lot lot)
		{
			bool fits = false;

			SimIFace.Vector2 blueprintDim = new SimIFace.Vector2(contents.LotContentsSizeX, contents.LotContentsSizeY);

			// only resi lots have edit in world capability
			if (lot.IsResidentialLot)
			{
				if (blueprintDim != SimIFace.Vector2.OutOfWorld)
				{
					SimIFace.Vector2 dim = BinCommon.GetLotDimensions(lot);

					// sorted in order to compensate for rotation
					int bpX = (int)(Math.Min(blueprintDim.x, blueprintDim.y) + 0.5f);
					int bpY = (int)(Math.Max(blueprintDim.x, blueprintDim.y) + 0.5f);

					int lotX = (int)(Math.Min(dim.x, dim.y) + 0.5f);
					int lotY = (int)(Math.Max(dim.x, dim.y) + 0.5f);

					fits = bpX <= lotX && bpY <= lotY;
				}
			}

			return fits;
		}

		public static void BulldozeLot(Lot lot, bool bAllowDestruction, bool bRestartLotRenderer)
		{
			// Emptiness is read before bulldozing. Only a lot that held something has its
			// description cleared and its large thumbnail, keyed by the lot id and a fixed
			// resource type, invalidated.
			bool empty = World.LotIsEmpty(lot.LotId);

			lot.Bulldoze(bAllowDestruction, bRestartLotRenderer);

			if (!empty)
			{
				lot.Description = "";
				ThumbnailKey lotKey = new ThumbnailKey(new ResourceKey(lot.LotId, 0x436FEE4C, 0), ThumbnailSize.Large);

				ThumbnailManager.InvalidateThumbnail(lotKey);
			}
		}

		public static List<Sim> KickSimsOffLot(Lot lot, bool bMoveToNearbyPos)
		{
			if (lot != null)
			{
				// Returns the Sims staged for moving, minus any destroyed during reset and any
				// child dropped as a stranded baby; a null lot gives null.
				List<Sim> insims = lot.GetAllActors();
				List<Sim> simsToMove = new List<Sim>();
				List<SimIFace.Vector3> simsOldPositions = new List<SimIFace.Vector3>();
				List<Sim> movedSims = new List<Sim>();
				List<Lot> affectedLots = new List<Lot>();

				uint leaveUniverseCount = 0;

				//destroy npcs and stage the rest for migration
				foreach (Sim sim in insims)
				{
					// NPCs with no household, or whose household has no lot, are reset and
					// destroyed outright. Every other Sim is reset and staged together with its
					// current position.
					if (sim.IsNPC && (sim.Household == null || sim.Household.LotId == ObjectGuid.InvalidObjectGuid.Value))
					{
						sim.SetObjectToReset();
						Simulator.Sleep(0);
						sim.Destroy();
					}
					else
					{
						simsToMove.Add(sim);
						simsOldPositions.Add(sim.Position);

						sim.SetObjectToReset();
					}
				}

				// need to run a few frames in order to clear out any routing to the about to be removed sims
				Simulator.Sleep(0);

				//double check that the actors weren't destroyed in the SetObjectToReset stage and targeted migration
				for (int i = 0; i < simsToMove.Count; i++)
				{
					Sim sim = simsToMove[i];

					// The Sim and position lists are kept in step: both lose the same index, and i
					// steps back so the next element is not skipped.
					if (sim.HasBeenDestroyed)
					{
						simsToMove.RemoveAt(i);
						simsOldPositions.RemoveAt(i);
						i--;

						continue;
					}

					//check for pregnant baby
					bool babyInPanicMode = false;
					// A child-or-below Sim whose household lives on another lot, with no older
					// member of that household among the staged Sims, is dropped from the returned
					// list. Its home lot is noted so a babysitter check runs at the end.
					if (sim.SimDescription.ChildOrBelow &&
						sim.Household.LotId != ObjectGuid.InvalidObjectGuid.Value && sim.Household.LotId != lot.LotId)
					{
						babyInPanicMode = true;
						foreach (Sim simX in simsToMove)
						{
							if (simX.Household == sim.Household && !simX.SimDescription.ChildOrBelow)
							{
								babyInPanicMode = false;
							}
						}

						if (babyInPanicMode)
						{
							affectedLots.Add(sim.LotHome);
							simsToMove.RemoveAt(i);
							simsOldPositions.RemoveAt(i);
							i--;
						}
					}

					//check for migration
					if (!bMoveToNearbyPos || babyInPanicMode)
					{
						// Only try to move the Sim if they are part of a household that is
						// moving. This will be false if the Sim is a CommunityLot citizen
						// who lives here.
						if (sim.Household.LotId != ObjectGuid.InvalidObjectGuid.Value &&
							sim.Household.LotId != lot.LotId &&
							(sim.AttemptToPutInSafeLocation(true) || babyInPanicMode))
						{
							// A Sim sent off this way is not added to movedSims and gets no road
							// position.
							Simulator.Sleep(0);
							continue;
						}
					}

					// Sims that stay nearby are reset to their default pose and gathered for road
					// placement.
					sim.ResetAllAnimation();
					sim.StartDefaultPose();
					movedSims.Add(sim);
				}

				if (movedSims.Count > 0)
				{
                    Vector3[] goodPositions;
                    Quaternion[] orientations;
                    // Road spots are searched near the first staged Sim's old position, one per
                    // moved Sim, and handed out in list order.
                    if (World.FindPlacesOnRoad(null, null, simsOldPositions[0], FindPlaceOnRoadOption.bImmediateWarp, (uint)movedSims.Count, 1f, out goodPositions, out orientations))
                    {
                        int index = 0;
                        foreach (Sim sim in movedSims)
                        {
                            sim.SetPosition(goodPositions[index++]);
                        }
                    }
                    else
                    {
                        // When no road spots are found, each Sim gets a place outside the lot
                        // instead. leaveUniverseCount is passed by reference so each call
                        // continues from the last one, and a Sim with no such place is put in a
                        // safe location.
                        foreach (Sim sim in movedSims)
                        {
                            // we have run out of road positions, just be sure to pick a random safe place
                            SimIFace.Vector3 leaveUniForcePosition = SimIFace.Vector3.Invalid;

                            // Be sure to get a "safe" setting in these cases.
                            if (LotManager.FindPlaceOutsideLot(lot, ref leaveUniverseCount, ref leaveUniForcePosition))
                            {
                                sim.SetPosition(leaveUniForcePosition);
                            }
                            else
                            {
                                sim.AttemptToPutInSafeLocation(true);
                            }

                            Simulator.Sleep(0);
                        }
                    }
				}

				// needed for the placement above to not overlap with any migration-related placements
				Simulator.Sleep(0);

				// incase the sim is a baby that needs to return home, but the parents have already left
				foreach (Lot affectedLot in affectedLots)
				{
					affectedLot.CheckIfLotNeedsBabysitter();
				}

				return simsToMove;
			}

			return null;
		}

		public static void PlaceSimOnLot(Sim sim, Lot lot, ref Vector3 offsetHint)
		{
			// Starts from a fresh placement tier and routability test, so the mailbox tiers are
			// tried again.
			BinCommon.PlaceSim(sim, lot, ref offsetHint);
		}

		//added logic here for whether to bulldoze aspiration lots
		public static bool PlaceLotContents(Lot lot, UInt64 lotContentsID, ref LotRotationAngle angle, ref LotPosition position, bool bShowProcessingDialog, bool forceBulldozeSpawners)
		{
			bool loaded = false;

			if (lot != null)
			{

				// The overlay covers the whole operation and is hidden at the end; the progress
				// dialog is optional.
				ScreenCaptureOverlay.Display(true, true);

				if (bShowProcessingDialog)
				{
					ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing"), false);
				}

				// Remove any Sims that are in the way!
				BinCommon.KickSimsOffLot(lot, true);

				// Bulldoze the lot
				lot.Bulldoze(false, false, forceBulldozeSpawners, false);

				// Now import the contents over the newly bulldozed lot
				loaded = DownloadContent.ImportLotContents(lotContentsID, lot, lot.LotId, ref angle, ref position);

				// Returns the import result, and false when the lot is null.
				ThumbnailManager.UpdateDirtyLotThumbnails();

				if (bShowProcessingDialog)
				{
					ProgressDialog.Close();
				}

				ScreenCaptureOverlay.Display(false, true);
			}

			return loaded;
		}

		public static void DeactivateLot(Lot lot)
		{
			// An inactive lot is left alone. The replacement is the first lot in AllLots that is
			// neither this lot, a community lot nor the world lot, and it may be null if none
			// exists; the selected actor is then cleared.
			if (lot.IsActive)
			{
				// Pick a new lot to activate
				Lot newActiveLot = null;
				foreach (Lot possClub in LotManager.AllLots)
				{
					if (possClub != lot && !possClub.IsCommunityLot && !possClub.IsWorldLot)
					{
						newActiveLot = possClub;
						break;
					}
				}
				LotManager.SetActiveLot(newActiveLot, false);

				PlumbBob.ForceSelectActor(null);
			}
		}

		public static void CreateAndMoveIn(Household household, Lot lot)
		{
			// Moves in first and then creates actors with initial objects, unlike the bin
			// placements, which create actors before moving in.
			lot.MoveIn(household);
			CreateActors(household, lot, true);

			// add our 'new-to-the-world' topic to all our current occupants
			foreach (Actors.Sim sim in household.AllActors)
			{
				Socializing.ActiveTopic.AddToSim(sim, "New House");
			}
		}

		public static void CreateActors(Household household, Lot lot, bool bAddInitialObjects)
		{
			// Only current members get actors.
			Household.Members members = household.CurrentMembers;
			CreateActors(members.AllSimDescriptionList, lot, bAddInitialObjects);
		}

		public static void CreateActors(List<SimDescription> SimDescs, Lot lot, bool bAddInitialObjects)
		{
			List<Sim> simActors = new List<Sim>();
			foreach (SimDescription simDescription in SimDescs)
			{
				// Every description is stamped with the current world, whether its actor is new or
				// reused.
				simDescription.HomeWorld = GameUtils.GetCurrentWorld();

				// An existing actor is reused. A new one is made in its Everyday outfit at the
				// zero vector and is moved only when a lot is given.
				if (simDescription.CreatedSim == null)
				{
					// A negative stored weight is passed as a positive third body-shape value with
					// weight zero. For example, -0.4 gives (0, fitness, 0.4), while 0.4 gives
					// (0.4, fitness, 0).
					if (simDescription.Weight < 0.0f)
					{
						simDescription.ChangeBodyShape(0.0f, simDescription.Fitness, -simDescription.Weight);
					}
					else
					{
						simDescription.ChangeBodyShape(simDescription.Weight, simDescription.Fitness, 0.0f);
					}

					SimOutfit outfit = simDescription.GetOutfit(OutfitCategories.Everyday, default(int));
					Sim sim = simDescription.Instantiate(new SimIFace.Vector3(), outfit.Key, bAddInitialObjects);

					if (sim.SimDescription.IsGhost)
					{
						Urnstone.SimToPlayableGhost(sim, true);
					}

					simActors.Add(sim);
				}
				else
				{
					simActors.Add(simDescription.CreatedSim);
				}

				// Protection is added to every description, including those that already had an
				// actor.
				simDescription.GetMiniSimForProtection().AddProtection(MiniSimDescription.ProtectionFlag.PartialFromPlayer);
			}

			// With no lot, actors stay where they were created or already stood.
			if (lot != null)
			{
				PlaceSims(simActors, lot);
			}
		}

		public static bool PayForLot(Household household, Lot lot, bool buyFurnished)
		{
			// Free real estate and starter homes skip payment and always succeed.
			if (BinModel.Singleton != null && BinModel.Singleton.FreeRealEstate)
			{
				return true;
			}

			// if it is a starter home, this is a free move in
			if (lot.ResidentialLotSubType == ResidentialLotSubType.kStarterHome)
			{
				return true;
			}

			// Charges the unfurnished cost unless buyFurnished is set. Example: with funds of
			// 20000, a cost of 20000 is paid and leaves 0, while a cost of 20001 returns false and
			// leaves funds unchanged.
			int cost = lot.GetUnfurnishedCost();
			if (buyFurnished)
			{
				cost = lot.Cost;
			}

			if (cost <= household.FamilyFunds)
			{
				household.ModifyFamilyFunds(-cost);
				return true;
			}

			return false;
		}

		public static void MoveIn(Household household, Lot lot)
		{
			// Apartment lots use MoveSelectableIntoRoommateLot instead of a normal move-in.
			if (lot.IsApartmentLot)
			{
				lot.MoveSelectableIntoRoommateLot(household);
			}
			else
			{
				lot.MoveIn(household);
			}
			// A household from the bin comes back into the world's list, once.
			if (!Household.sHouseholdList.Contains(household))
			{
				Household.sHouseholdList.Add(household);
			}

			// add our 'new-to-the-world' topic to all our current occupants
			foreach (Sim sim in household.AllActors)
			{
				Socializing.ActiveTopic.AddToSim(sim, "New House");

				// Recalculate sim aging status that may have been influenced by
				// common housing rules.
				sim.SimDescription.PushAgingEnabledToAgingManager();
			}
		}

		public static Sim ActivateSim(Household household, Lot lot)
		{
			// A paused game is set back to normal speed before a Sim is selected.
			if (Gameflow.CurrentGameSpeed == SimIFace.Gameflow.GameSpeed.Pause)
			{
				Gameflow.SetGameSpeed(SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
			}

			Sim activeSim = null;

			Household.Members members = household.CurrentMembers;

			// If coming from tutorial then the first residents should be the teen
			if (Tutorial.TutorialModel.Singleton.IsDoTutorial)
			{
				SimDescription tutorialSim = null;
				// this code will make sure if it is a tutorial, grab the youngest sim
				foreach (SimDescription currentSimDesc in members.SimDescriptionList)
				{
					if (!currentSimDesc.ChildOrBelow)
					{
						// The choice prefers a teen. An empty choice is filled, a teen replaces a
						// non-teen, and a lower age flag replaces the choice only while it is not
						// a teen, so the first selectable teen sticks. Children and below and
						// never-selectable Sims are skipped.
						if (tutorialSim == null || (currentSimDesc.Age == CASAgeGenderFlags.Teen && tutorialSim.Age != CASAgeGenderFlags.Teen) || (currentSimDesc.Age < tutorialSim.Age && tutorialSim.Age != CASAgeGenderFlags.Teen))
						{
							if (!currentSimDesc.IsNeverSelectable)
							{
								tutorialSim = currentSimDesc;
							}
						}
					}
				}

				activeSim = tutorialSim.CreatedSim;

			}
			// find the first simdescription that has CreatedSim
			else
			{
				// Outside the tutorial, the first current member that has an actor and can be
				// selected wins. When none qualifies the result is null and nothing is selected.
				foreach (SimDescription simDescription in members.SimDescriptionList)
				{
					if (simDescription.CreatedSim != null && !simDescription.IsNeverSelectable)
					{
						activeSim = simDescription.CreatedSim;
						break;
					}
				}
			}

			if (activeSim != null)
			{
				PlumbBob.ForceSelectActor(activeSim);
			}

			return activeSim;
		}

		public static int GetHouseholdDifficulty(Household household)
		{
			// Counts every Sim description in the household, not just current members.
			List<CASAgeGenderFlags> ageList = new List<CASAgeGenderFlags>();
			foreach (SimDescription desc in household.AllSimDescriptions)
			{
				ageList.Add(desc.Age);
			}

			return GetDifficulty(ageList);
		}

		public static void PlaceSims(List<Sim> sims, Lot lot)
		{
			// Falls back to the lot position when there is no mailbox.
			Vector3 mailboxPosition = lot.Position;

			Mailbox mailbox = lot.FindMailbox();

			if (mailbox != null)
			{
				mailboxPosition = mailbox.Position;
			}

			float closest = float.MaxValue;

			int closestSide = 4;

			Corners corners = lot.Corners;

			// For each edge from corner A to the next corner (3 wraps to 0), the cross product
			// length over the edge length is the mailbox's distance to that edge's line. The
			// nearest edge wins.
			for (int pointA = 0; pointA < 4; ++pointA)
			{
				int pointB = pointA + 1;
				if (pointB == 4)
				{
					pointB = 0;
				}

				SimIFace.Vector3 tmpFV = Vector3.CrossProduct(corners[pointB] - corners[pointA], corners[pointA] - mailboxPosition);

				float side = tmpFV.Length() / (corners[pointB] - corners[pointA]).Length();

				if (Math.Abs(side) < closest)
				{
					closest = side;
					closestSide = pointA;
				}
			}

			int sideA = closestSide;
			// The direction runs along the chosen edge, away from whichever end is nearer the
			// mailbox.
			int sideB = ((closestSide + 1) == 4 ? 0 : (closestSide + 1));
			SimIFace.Vector3 directionVec;

			if ((mailboxPosition - corners[sideA]).Length() < (mailboxPosition - corners[sideB]).Length())
			{
				SimIFace.Vector3 tmpFV1 = (corners[sideB] - corners[sideA]);
				directionVec = tmpFV1.Normalize();
			}
			else
			{
				directionVec = (corners[sideA] - corners[sideB]).Normalize();
			}

			SimIFace.Vector3 offsetHint = new SimIFace.Vector3();

			if (sims.Count > 0)
			{
				SimPlacementType mode = SimPlacementType.MailBoxOutside;
				// One routability test, limited to 40, is shared by all Sims. mode carries the
				// tier reached so far into the next Sim's search.
				Sim.IsPointSafelyRoutable isPointSafelyRoutable = new Sim.IsPointSafelyRoutable(lot, sims[0]);
				isPointSafelyRoutable.SetLimit(40);
				for (int i = 0; i < sims.Count; ++i)
				{
					Sim sim = sims[i];

					// The offset accumulates steps of -1, +2, -3, +4 and so on. Successive Sims
					// are therefore aimed at -1, +1, -2, +2 units from the mailbox along the edge.
					float num = (i % 2) == 0 ? -(i + 1) : (i + 1);

					offsetHint += (directionVec * num);

					PlaceSim(sim, lot, ref offsetHint, ref mode, ref isPointSafelyRoutable);

					// When the context can yield, the Sim is unhidden and a frame passes before
					// the next one is placed.
					if (Simulator.CheckYieldingContext(false))
					{
						sim.SetHiddenFlags(HiddenFlags.None);
						Simulator.Sleep(0);
					}
				}
			}
		}

		private static void PlaceSim(Sim sim, Lot lot, ref Vector3 offsetHint)
		{
			SimPlacementType mode = SimPlacementType.MailBoxOutside;
			Sim.IsPointSafelyRoutable isPointSafelyRoutable = new Sim.IsPointSafelyRoutable(lot, sim);
			PlaceSim(sim, lot, ref offsetHint, ref mode, ref isPointSafelyRoutable);
		}

		private static void PlaceSim(Sim sim, Lot lot, ref Vector3 offsetHint, ref SimPlacementType placeTypeFound, ref Sim.IsPointSafelyRoutable ipsr)
		{
			Vector3 position = Vector3.Invalid;
			Vector3 outFacing = Vector3.Invalid;
			Quaternion outOrientation = Quaternion.Identity;

			bool foundPlace = false;

			bool isHouseboatLot = lot.IsHouseboatLot();


			// The mailbox tiers run only while no later tier has been reached, and an invalid lot
			// id skips them.
			if (placeTypeFound <= SimPlacementType.MailBoxInside)
			{
				if (lot.LotId != ObjectGuid.InvalidObjectGuid.Value)
				{
					// Get Mailbox position
					Mailbox mailbox = lot.FindMailbox();
					Vector3 mailboxPosition;
					if (mailbox != null)
					{
						mailboxPosition = mailbox.Position;
					}
					else
					{
						// Use the lot's entry point if the lot doesn't have a mailbox
						mailboxPosition = lot.EntryPoint();
					}

					Vector3 hintPosition = mailboxPosition + offsetHint;

					Lot theLotAtThePoint = LotManager.GetLotAtPoint(hintPosition);

					// If the offset lands off this lot, the search starts at the mailbox itself.
					if (theLotAtThePoint != lot)
					{
						hintPosition = mailboxPosition;
					}

					World.FindGoodLocationParams fglPrams = new World.FindGoodLocationParams(hintPosition);

					ipsr.SetSim(sim);
					fglPrams.PlacementCheckFunc = new ValidatePlacementDelegate(ipsr.Test);

					// RequiredRoomID 0 is tried first and recorded as MailBoxOutside, with -1 as
					// the fallback recorded as MailBoxInside. Once the first try has failed, later
					// Sims skip it.
					if (placeTypeFound == SimPlacementType.MailBoxOutside)
					{
						fglPrams.RequiredRoomID = 0;

						foundPlace = GlobalFunctions.FindGoodLocation(sim, fglPrams, out position, out outFacing);

						if (foundPlace)
						{
							placeTypeFound = SimPlacementType.MailBoxOutside;
						}
					}

					if (!foundPlace)
					{
						fglPrams.RequiredRoomID = -1;

						foundPlace = GlobalFunctions.FindGoodLocation(sim, fglPrams, out position, out outFacing);

						if (foundPlace)
						{
							placeTypeFound = SimPlacementType.MailBoxInside;
						}
					}
				}
			}

			//if we couldnt find a good location near the mailbox... try the gangway (if this is a boat)
			if (isHouseboatLot)
			{
				// Houseboats next try near the port gangway, allowing spots in the sea, but only
				// when the gangway sits on a lot.
				if (placeTypeFound <= SimPlacementType.OnPort)
				{
					if (foundPlace == false)
					{
						Houseboat pHouseboat = lot.GetHouseboat();
						Gangway portGangway = (pHouseboat != null) ? pHouseboat.GetPortGangway() : null;
						Lot pLotGangway = (portGangway != null) ? portGangway.LotCurrent : null;
						if (pLotGangway != null)
						{
							World.FindGoodLocationParams fglPrams = new World.FindGoodLocationParams(portGangway.Position, FindGoodLocationBooleans.AllowInSea);
							foundPlace = GlobalFunctions.FindGoodLocation(sim, fglPrams, out position, out outFacing);
						}

						if (foundPlace)
						{
							placeTypeFound = SimPlacementType.OnPort;
						}
					}
				}
			}

			// The road search adds the same offset; houseboats search from their display position
			// instead of the mailbox.
			if (placeTypeFound <= SimPlacementType.OnRoad && foundPlace == false)
			{
				SimIFace.Vector3 mailboxPosition;

				if (isHouseboatLot)
				{
					mailboxPosition = lot.DisplayPosition;
				}
				else
				{
					// Get Mailbox position
					Mailbox mailbox = lot.FindMailbox();
					if (mailbox != null)
					{
						mailboxPosition = mailbox.Position;
					}
					else
					{
						mailboxPosition = lot.Position;
					}
				}

				foundPlace = World.FindPlaceOnRoad(sim.Proxy, mailboxPosition + offsetHint,
					(uint)FindPlaceOnRoadOption.bImmediateWarp, ref position, ref outOrientation);

				if (foundPlace)
				{
					placeTypeFound = SimPlacementType.OnRoad;
				}
			}

			// WE COULDN'T FIND GOOD PLACE IN THE ROAD, TRY SAFE LOCATION OUTSIDE THE LOT
			if (placeTypeFound <= SimPlacementType.OutsideLot && foundPlace == false)
			{
				// The outside-lot counter travels in offsetHint.x: it is read from there and
				// written back. After this tier runs, later Sims and callers see the counter in x
				// rather than a distance.
				uint leaveUniverseCount = (uint)offsetHint.x;

				// Be sure to get a "safe" setting in these cases.
				Lot safeLot = lot;
				if (isHouseboatLot)
				{
					Houseboat houseboat = lot.GetHouseboat();
					if (houseboat != null)
					{
						safeLot = houseboat.GetPortLot();
					}
				}
				foundPlace = LotManager.FindPlaceOutsideLot(safeLot, ref leaveUniverseCount, ref position);

				offsetHint.x = leaveUniverseCount;

				if (foundPlace)
				{
					placeTypeFound = SimPlacementType.OutsideLot;
				}
			}

			if (foundPlace)
			{
				// The dynamic footprint is switched off while the Sim moves, then re-enabled and
				// refreshed at the new spot.
				sim.UnParent();
				sim.SimRoutingComponent.DisableDynamicFootprint();
				sim.SetPosition(position);
				sim.SimRoutingComponent.EnableDynamicFootprint();
				sim.SimRoutingComponent.ForceUpdateDynamicFootprint();
			}
			else
			{
				// Fail ranks above every tier, so once a Sim fails, later Sims in the same
				// PlaceSims call skip all searches and fail as well.
				placeTypeFound = SimPlacementType.Fail;
			}
		}

		public static void CreateInventories(HouseholdContents contents)
		{
			// Uses the contents' own household with no index map, so inventory slots follow list
			// order.
			CreateInventories(contents.Household, contents, null);
		}

		public static void CreateInventories(Household household, HouseholdContents contents, List<ulong> indexMap) // used for export import of a household
		{
			if (contents != null && household != null)
			{
				List<SimDescription> sims = household.AllSimDescriptions;
				// Restores per-Sim inventories first, then the shared fridge and family ones.
				CreateSimInventories(sims, contents, indexMap);
				CreateFamilyInventories(household, contents);
			}
		}

		public static void CreateFamilyInventories(Household household, HouseholdContents contents)
		{
			// Slots hold one inventory per Sim in the stored household, then the fridge, then the
			// family inventory; with 3 Sims those last two are slots 3 and 4.
			List<SimDescription> sims = contents.Household.AllSimDescriptions;

			uint sharedFridgeVal = (uint)sims.Count;

			if (sharedFridgeVal < contents.Inventories.Length)
			{
				ulong sharedFridgeID = contents.Inventories[sharedFridgeVal];

				// A zero id means nothing was stored. Otherwise the existing items are destroyed
				// before import, and the stored inventory is deleted once read.
				if (sharedFridgeID != 0)
				{
					household.SharedFridgeInventory.Inventory.DestroyItems();
					household.SharedFridgeInventory.OnInventoryImportCallback();

					DownloadContent.ImportInventory(sharedFridgeID, household.SharedFridgeInventory.Inventory);
					DownloadContent.DeleteInventory(sharedFridgeID);
				}

				uint sharedFamilyVal = sharedFridgeVal + 1;

				ulong sharedFamilyID = contents.Inventories[sharedFamilyVal];

				if (sharedFamilyID != 0)
				{
					household.SharedFamilyInventory.Inventory.DestroyItems();

					DownloadContent.ImportInventory(sharedFamilyID, household.SharedFamilyInventory.Inventory);
					DownloadContent.DeleteInventory(sharedFamilyID);
				}
			}
		}

		public static void CreateSimInventories(List<SimDescription> sims, HouseholdContents contents, /* in/out */ List<ulong> indexMap)
		{
			List<Sim> toddlers = new List<Sim>();

			for (int i = 0; i < sims.Count; i++)
			{
				SimDescription desc = sims[i];

				if (desc != null)
				{
					if (desc.CreatedSim != null)
					{
						// The slot defaults to the Sim's list position; with an index map, the
						// position of the matching description id overrides it. Example: with map
						// [7, 9, 4], a Sim with id 4 at list position 0 reads slot 2.
						int destInvVal = i;

						if (indexMap != null)
						{
							for (int j = 0; j < indexMap.Count; j++)
							{
								if (indexMap[j] == desc.SimDescriptionId)
								{
									destInvVal = j;
									break;
								}
							}
						}

						ulong invId = contents.Inventories[destInvVal];

						// A zero id means there is no stored inventory for this Sim.
						if (invId != 0)
						{
							Diploma diploma = (Diploma)desc.CreatedSim.Inventory.Find<Diploma>();

							//Diplomas are not able to be managed in a household bin and should not be destroyed with load.
							if (diploma != null)
							{
								if (!desc.CreatedSim.Inventory.TryToRemove(diploma))
								{
									diploma = null;
								}
							}

							// The IPhoneSmart is set aside only when the product check passes.
							// After import, any IPhoneCell found is destroyed before the set-aside
							// item is added back.
							IPhoneSmart iPhoneSmart = null;

							if (GameUtils.IsInstalled(ProductVersion.EP9))
							{
								iPhoneSmart = (IPhoneSmart)desc.CreatedSim.Inventory.Find<IPhoneSmart>();

								if (iPhoneSmart != null)
								{
									if (!desc.CreatedSim.Inventory.TryToRemove(iPhoneSmart))
									{
										iPhoneSmart = null;
									}
								}
							}

							// The stored inventory is deleted right after import, so each slot is
							// consumed once.
							DownloadContent.ImportInventory(invId, desc.CreatedSim.Inventory);
							DownloadContent.DeleteInventory(invId);

							if (diploma != null)
							{
								desc.CreatedSim.Inventory.TryToAdd(diploma);
							}

							if (iPhoneSmart != null)
							{
								IPhoneCell iphoneCell = (IPhoneCell)desc.CreatedSim.Inventory.Find<IPhoneCell>();

								if (iphoneCell != null)
								{
									iphoneCell.Destroy();
								}

								desc.CreatedSim.Inventory.TryToAdd(iPhoneSmart);
							}
						}
						else
						{
							// it's a toddler and doesn't have an inventory
							if (desc.Toddler)
							{
								toddlers.Add(desc.CreatedSim);
							}

							// Sims with no stored inventory get their initial objects instead;
							// toddlers among them are collected for the doll delivery below.
							desc.CreatedSim.AddInitialObjects(false);
						}
					}
				}
			}

			//check for OID Babies
			OccultImaginaryFriend.DeliverDollToHousehold(toddlers, true);
		}

		public static void MoveInventoryInto(Household source, Household target)
		{
			// Moves the family inventory first, then the fridge inventory.
			source.SharedFamilyInventory.Inventory.MoveObjectsTo(target.SharedFamilyInventory.Inventory);
			source.SharedFridgeInventory.Inventory.MoveObjectsTo(target.SharedFridgeInventory.Inventory);
		}

		private static int GetDifficulty(List<UISimInfo> sims)
		{
			List<CASAgeGenderFlags> ageList = new List<CASAgeGenderFlags>();
			foreach (UISimInfo info in sims)
			{
				ageList.Add(info.Age);
			}

			return GetDifficulty(ageList);
		}

		private static int GetDifficulty(List<CASAgeGenderFlags> ageList)
		{
			float fracDifficulty = 0;
			foreach (SimIFace.CAS.CASAgeGenderFlags age in ageList)
			{
				switch (age)
				{
					case SimIFace.CAS.CASAgeGenderFlags.Baby:
						fracDifficulty += kDifficultyBaby;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.Toddler:
						fracDifficulty += kDifficultyToddler;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.Child:
						fracDifficulty += kDifficultyChild;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.Teen:
						fracDifficulty += kDifficultyTeen;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.YoungAdult:
						fracDifficulty += kDifficultyYoungAdult;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.Adult:
						fracDifficulty += kDifficultyAdult;
						break;
					case SimIFace.CAS.CASAgeGenderFlags.Elder:
						fracDifficulty += kDifficultyElder;
						break;
				}
			}
			// Default tunables give weighted sum times 6 over 80, truncated, capped at 5, plus
			// one. Example: two adults and a child sum to 25, and 25*6/80 = 1.875 truncates to 1,
			// giving a rating of 2. A sum of 67 or more gives 6, and an empty household rates 1.
			int difficulty =(int)((fracDifficulty * kDifficultyRange) / kMaxHouseholdDifficulty);

			// Max out at 5 difficulty stars
			difficulty = Math.Min(difficulty, kDifficultyRange-1);

			// Minimum of 1 star
			difficulty++;

			return difficulty;
		}

		private static void UpdateImportedUrnstones(Household household, Lot lot)
		{
			foreach (Sim sim in household.AllActors)
			{
				// For a dead Sim, an urnstone that refers to it by old or current id is pointed at
				// the Sim's current description. Any other urnstone, in a living or dead Sim's
				// inventory, gets a fresh id.
				if (sim.SimDescription.DeathStyle != SimDescription.DeathType.None)
				{
					foreach (Urnstone stone in sim.Inventory.FindAll<Urnstone>(false))
					{
						if (stone.DeadSimsDescription.SimDescriptionId == sim.SimDescription.OldSimDescriptionId ||
							stone.DeadSimsDescription.SimDescriptionId == sim.SimDescription.SimDescriptionId)
						{
							stone.DeadSimsDescription = sim.SimDescription;
						}
						else
						{
							// Give this sim a new, working id, change out urnstone to match new id
							MakeUniqueID(stone.DeadSimsDescription, household);
						}
					}
				}
				else
				{
					foreach (Urnstone stone in sim.Inventory.FindAll<Urnstone>(false))
					{
						MakeUniqueID(stone.DeadSimsDescription, household);
					}
				}
			}

			// Every urnstone found on the lot gets a fresh id, including ones not carried by this
			// household.
			foreach (Urnstone stone in lot.GetObjects<Urnstone>())
			{
				MakeUniqueID(stone.DeadSimsDescription, household);
			}
		}

		private static void MakeUniqueID(SimDescription desc, Household pad)
		{
			if (desc == null)
			{
				return;
			}

			// The old id is recorded against the description so lookups by old id still find it;
			// CleanupOldIdToNewSimDescriptionMap clears that map later.
			ulong oldID = desc.SimDescriptionId;

			desc.MakeUniqueId();

			Household.AddOldIdToDescription(oldID, desc);
		}
	}
}
