using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.RealEstate;

namespace Sims3.Gameplay.Core
{
	public class Bin : IPersistGroupAffinity
	{
		const string sLocalizationKey = "Gameplay/CAS/Household";
		static string HouseholdString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#region Events
		public static event EventHandler ContentsChanged;
		public static event EventHandler ExportBinChanged;
		#endregion

		#region Static Calls
		private static Bin sSingleton;
		private static HouseholdContents sPlacementHousehold;
		private static LotContents sPlacementLot;

		///////////////////////////////////////////////////////////////////////////
		//
		// public Methods
		//
		///////////////////////////////////////////////////////////////////////////
		#region Public Static Properties
		public static Bin Singleton
		{
			get
			{
				return sSingleton;
			}
		}
		#endregion

		#region Public Static Functions
		public static void Create()
		{
			// Create keeps any existing instance, so calling it more than once is harmless.
			if (sSingleton == null)
			{
				sSingleton = new Bin();
			}
		}

		public static void Destroy()
		{
			if (sSingleton != null)
			{
				if (sSingleton.mHouseholds != null)
				{
					// Destroy disposes only household contents; lot contents are dropped with the
					// instance.
					foreach (HouseholdContents contents in sSingleton.mHouseholds)
					{
						contents.Dispose();
					}
				}

				sSingleton = null;
			}
		}
		#endregion
		#endregion

		public static void ExportHouseholdForTravel(Household household)
		{
			foreach (Sim sim in household.AllActors)
			{
				sim.SetObjectToReset();
			}

			// Yielding one frame after the resets lets the reset animations finish before the
			// household is captured.
			Simulator.Sleep(0U);
			{ // Sim's reset animations may have been stopped before getting a chance to complete
			  // we need this sleep so that the OneShotMirrorNotification is processed
				ulong guid = DownloadContent.GenerateGUID();
				if (DownloadContent.StoreHouseholdContents(new HouseholdContents(household) { ContentId = guid }, guid))
				{
					DownloadContent.ExportLotContentsToTravelBin(guid);
				}
			}
		}
		public static HouseholdContents ImportHouseholdForTravel()
		{
			ulong contentID = DownloadContent.ImportHouseholdContentsFromTravelBin();
			// A content id of zero means nothing was found in the travel bin.
			if (contentID != 0UL)
			{
				HouseholdContents contents = new HouseholdContents();

				if (DownloadContent.ImportHouseholdContents(contents, contentID))
				{
					contents.ContentId = contentID;
					return contents;
				}
			}
			return null;
		}

		public string ExportHousehold(Household household, bool includeLotContents)
		{
			return ExportHousehold(household, includeLotContents, false);
		}

		public string ExportHousehold(Household household, bool includeLotContents, bool isMovingPacked)
		{
			string package = null;

			if (GameUtils.IsInstalled(ProductVersion.EP7))
			{
				OccultImaginaryFriend.ForceHouseholdImaginaryFriendsBackToInventory(household);
			}

			foreach (Sim sim in household.AllActors)
			{
				sim.SetObjectToReset();
			}

			// Yielding one frame after the resets lets the reset animations finish before the
			// household is captured.
			Simulator.Sleep(0U);
			{ // Sim's reset animations may have been stopped before getting a chance to complete
			  // we need this sleep so that the OneShotMirrorNotification is processed

				if (includeLotContents)
				{
					Lot lot = household.LotHome;
					if (lot == null)
					{
						return package;
					}

					// Temporarily we add the the worth of the lot to the family's funds so when they move they have the appropriate
					// amount of money to purchase a house
					int currFunds = household.FamilyFunds;
					// The lot worth is added only for the length of the export, so the stored
					// family can afford a new home. The real funds are put back afterwards.
					int lotWorth = World.GetEmptyLotWorth(lot.LotId) + (int)World.GetLotAdditionalPropertyValue(lot.LotId);
					household.SetFamilyFunds(household.FamilyFunds + lotWorth, false);

					// Send any objects off the lot to their proper home (e.g. the owned apt where they live, or the shared town family)
					EditTownModel.SendObjectsToProperLot(lot);

					ulong contentID = DownloadContent.StoreLotContents(lot, lot.LotId);
					if (contentID != 0UL)
					{
						// Lot thumbnails
						ThumbnailHelper.GenerateLotThumbnailSet(lot.LotId, contentID, ThumbnailSizeMask.Large);
						ThumbnailHelper.GenerateLotThumbnail(lot.LotId, contentID, 0, ThumbnailSizeMask.MediumAndSmall);

						ThumbnailSizeMask sizeMask = ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small;
						ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);

						GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);

						// Household
						HouseholdContents householdContents = new HouseholdContents(household);
						if (DownloadContent.StoreHouseholdContents(householdContents, contentID))
						{
							package = DownloadContent.ExportLotContentsToExportBin(contentID);
						}

						// The generated thumbnails are needed only while the package is written,
						// so they are invalidated right after the export.
						ThumbnailManager.InvalidateLotThumbnails(lot.LotId, contentID, ThumbnailSizeMask.Large);
						ThumbnailManager.InvalidateLotThumbnailsForGroup(lot.LotId, contentID, ThumbnailSizeMask.Small, 0);
						ThumbnailManager.InvalidateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);

						InvalidateSimThumbnails(household, contentID);
					}

					// Restore the original family funds value
					household.SetFamilyFunds(currFunds, false);
				}
				else
				{
					int currFunds = household.FamilyFunds;

					// We generate the funds based on the worth of the lot. This is for the case when we
					// sneak in underfunded family
					int totalRealEstateValue = 0;
					RealEstateManager realEstateManager = household.RealEstateManager;
					if (realEstateManager != null)
					{
						foreach (PropertyData propertyData in household.RealEstateManager.AllProperties)
						{
							totalRealEstateValue += propertyData.TotalValue;
						}
					}
					if (household.LotHome != null)
					{
						// A packed move counts the lot unfurnished, presumably because the
						// furnishings travel with them. Otherwise the full lot worth is used.
						if (isMovingPacked)
						{
							int lotWorth = World.GetUnfurnishedLotWorth(household.LotHome.LotId) + totalRealEstateValue;
							household.SetFamilyFunds(household.FamilyFunds + lotWorth, false);
						}
						else
						{
							int lotWorth = World.GetLotWorth(household.LotHome.LotId) + totalRealEstateValue;
							household.SetFamilyFunds(household.FamilyFunds + lotWorth, false);
						}
					}
					// Exported families get at least 20000. For example, 5000 in funds plus 12000
					// of lot worth comes to 17000, which is raised to 20000.
					if (household.FamilyFunds < 20000)
					{
						household.SetFamilyFunds(20000, false);
					}

					// Household only
					ulong contentID = DownloadContent.GenerateGUID();

					// Household
					HouseholdContents householdContents = new HouseholdContents(household);
					householdContents.ContentId = contentID;
					ThumbnailSizeMask sizeMask = ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small;
					ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);

					GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);

					if (DownloadContent.StoreHouseholdContents(householdContents, contentID))
					{
						package = DownloadContent.ExportLotContentsToExportBin(contentID);
					}

					ThumbnailManager.InvalidateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);
					InvalidateSimThumbnails(household, contentID);

					household.SetFamilyFunds(currFunds, false);
				}
			}

			return package;
		}

		/// <summary>
		/// Export something to the ExportBin for sharing via the web.
		/// </summary>
		/// <param name="originalHouseholdContents"></param>
		/// <returns>A string represention the file path to the content if successful, null otherwise</returns>
		public string ExportHousehold(HouseholdContents originalHouseholdContents)
		{
			string package = null;

			// This bin should belong to the game bin so we copy all the individual contents over to the game bin.
			// This will ensure the original bin is preserved.
			Household household = originalHouseholdContents.Household;
			ulong contentID = DownloadContent.GenerateGUID();

			HouseholdContents householdContents = new HouseholdContents(household);
			householdContents.ContentId = contentID;
			householdContents.CopyInventory(originalHouseholdContents.Inventories);

			ThumbnailSizeMask sizeMask = ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small;
			ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);

			// Sim thumbnails
			GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);

			if (DownloadContent.StoreHouseholdContents(householdContents, contentID))
			{
				package = DownloadContent.ExportLotContentsToExportBin(contentID);
			}

			ThumbnailManager.InvalidateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);
			InvalidateSimThumbnails(household, contentID);
			return package;
		}

		public string ExportLot(Lot lot)
		{
			string package = null;

			ulong contentID = DownloadContent.StoreLotContents(lot, lot.LotId);
			if (contentID != 0UL)
			{
				ThumbnailHelper.GenerateLotThumbnailSet(lot.LotId, contentID, ThumbnailSizeMask.Large);
				ThumbnailHelper.GenerateLotThumbnail(lot.LotId, contentID, 0, ThumbnailSizeMask.MediumAndSmall);

				package = DownloadContent.ExportLotContentsToExportBin(contentID);

				ThumbnailManager.InvalidateLotThumbnails(lot.LotId, contentID, ThumbnailSizeMask.Large);
				ThumbnailManager.InvalidateLotThumbnailsForGroup(lot.LotId, contentID, ThumbnailSizeMask.Small, 0);
			}

			return package;
		}

		/// <summary>
		/// Export something to the ExportBin for sharing via the web.
		/// </summary>
		/// <param name="lotContents"></param>
		/// <returns>A string represention the file path to the content if successful, null otherwise</returns>
		public string ExportLot(LotContents lotContents)
		{
			return DownloadContent.ExportLotContentsToExportBin(lotContents.ContentId);
		}

		/// <summary>
		/// Copies the household to the game bin. It will also remove the
		/// household from the world.
		/// </summary>
		public bool StoreHousehold(Household household)
		{
			ulong contentID = DownloadContent.GenerateGUID();

			// Add the lot worth to the family funds
			Lot lot = household.LotHome;
			// Lot worth is credited only when this household owns the lot. Unlike in export, it is
			// never taken back, since the household is leaving the world.
			if ((lot != null) && (lot.Household == household))
			{
				int lotWorth = World.GetLotWorth(lot.LotId);
				household.ModifyFamilyFunds(lotWorth);
			}

			HouseholdContents householdContents = new HouseholdContents(household);
			householdContents.ContentId = contentID;

			mHouseholds.Add(householdContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			// Thumbnails
			ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, ThumbnailSizeMask.MediumAndSmall);

			GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Medium);

			// This must run after the thumbnails are generated, because it destroys the Sims they
			// are rendered from.
			RemoveHouseholdFromWorld(household);

			return true;
		}

		public void DeleteHousehold(HouseholdContents household)
		{
			// The household's relationships are cleared before it is exterminated and destroyed.
			household.Household.CleanupRelationships();

			// Before we destroy the household, clear the relationship data that belongs to this sim
			household.Household.ExterminateHousehold();
			household.Household.Destroy();

			// Remove it from DownloadContent
			DownloadContent.DeleteHouseholdContents(household.ContentId);

			// Remove the household from the list
			mHouseholds.Remove(household);
		}

		public void DeleteLot(LotContents gameBinLotContents)
		{
			if (gameBinLotContents.Household != null)
			{
				gameBinLotContents.Household.Household.CleanupRelationships();
				gameBinLotContents.Household.Household.Destroy();
			}

			DownloadContent.DeleteLotContents(gameBinLotContents.ContentId);

			mLots.Remove(gameBinLotContents);
		}

		public void RemoveHouseholdFromGameBin(HouseholdContents householdContents)
		{
			mHouseholds.Remove(householdContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}
		}

		/// <summary>
		/// The household is searched for among standalone households first, then among lots that
		/// carry a household. Only the first match is removed.
		/// </summary>
		public void RemoveHouseholdFromGameBin(Household household)
		{
			foreach (HouseholdContents householdContents in mHouseholds)
			{
				if (householdContents.Household.HouseholdId == household.HouseholdId)
				{
					RemoveHouseholdFromGameBin(householdContents);
					return;
				}
			}
			foreach (LotContents lotContents in mLots)
			{
				if ((lotContents.Household != null) && (lotContents.Household.Household != null) && (lotContents.Household.Household.HouseholdId == household.HouseholdId))
				{
					RemoveLotFromGameBin(lotContents);
					return;
				}
			}
		}

		public void RemoveLotFromGameBin(LotContents lotContents)
		{
			mLots.Remove(lotContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}
		}

		public HouseholdContents FindHousehold(ulong contentId)
		{
			foreach (HouseholdContents householdContents in mHouseholds)
			{
				if (householdContents.ContentId == contentId)
				{
					return householdContents;
				}
			}

			return null;
		}

		public void FireContentsChanged()
		{
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}
		}

		public void UpdateOutOfWorldHousehold(Household household)
		{
			// Our household is a descendent of the world, so if our household got thumbnails from a prior
			// load, they are associated with the prior world, and we get those thumbnail instead of the
			// ones that are currently up-to-date
			foreach (HouseholdContents householdContents in mHouseholds)
			{
				if (householdContents.Household.HouseholdId == household.HouseholdId)
				{
					ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, householdContents.ContentId, ThumbnailSizeMask.MediumAndSmall);
					GenerateSimThumbnails(household, householdContents.ContentId, ThumbnailSizeMask.Medium);

					RemoveHouseholdFromWorld(household);

					householdContents.RefreshInventory();

					return;
				}
			}
			foreach (LotContents lotContents in mLots)
			{
				if ((lotContents.Household != null) && (lotContents.Household.Household != null) && (lotContents.Household.Household.HouseholdId == household.HouseholdId))
				{
					ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, lotContents.ContentId, ThumbnailSizeMask.MediumAndSmall);
					GenerateSimThumbnails(household, lotContents.ContentId, ThumbnailSizeMask.Medium);

					RemoveHouseholdFromWorld(household);

					lotContents.Household.RefreshInventory();

					return;
				}
			}
		}

		public LotContents FindLot(ulong contentId)
		{
			foreach (LotContents lotContents in mLots)
			{
				if (lotContents.ContentId == contentId)
				{
					return lotContents;
				}
			}

			return null;
		}

		public void GenerateSimThumbnails(Household household, ulong contentId, ThumbnailSizeMask sizeMask)
		{
			// simIndex advances even for Sims without an everyday outfit, so each Sim's index
			// stays tied to its slot in the household.
			uint simIndex = 0;
			foreach (SimDescription sim in household.AllSimDescriptions)
			{
				SimOutfit outfit = sim.GetOutfit(OutfitCategories.Everyday, 0);
				if (outfit != null)
				{
					ThumbnailManager.GenerateHouseholdSimThumbnail(outfit.Key, outfit.Key.InstanceId, simIndex, sizeMask, ThumbnailTechnique.Default, true, true, sim.AgeGenderSpecies);
				}

				simIndex++;
			}
		}

		public void InvalidateSimThumbnails(Household household, ulong contentId)
		{
			uint simIndex = 0;
			foreach (SimDescription sim in household.AllSimDescriptions)
			{
				SimOutfit outfit = sim.GetOutfit(OutfitCategories.Everyday, 0);
				if (outfit != null)
				{
					// Only Large and Medium are invalidated, matching the masks the exports
					// generate. Thumbnails made with Medium only are covered too.
					ThumbnailManager.InvalidateHouseholdSimThumbnail(outfit.Key, outfit.Key.InstanceId, simIndex, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);
				}

				simIndex++;
			}
		}

		/// <summary>
		/// Export something to the ExportBin for sharing via the web.
		/// </summary>
		/// <param name="household"></param>
		/// <returns>A string represention the file path to the content if successful, null otherwise</returns>
		public string StoreCASHouseholdToExportBin(Household household)
		{
			string package = null;

			// This bin should belong to the game bin so we copy all the individual contents over to the game bin.
			// This will ensure the original bin is preserved.
			ulong contentID = DownloadContent.GenerateGUID();

			HouseholdContents householdContents = new HouseholdContents(household);
			householdContents.ContentId = contentID;

			// Thumbnails
			ThumbnailSizeMask sizeMask = ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small;
			// Sim atlases are cached first so that the household thumbnail generated next can use
			// them.
			ThumbnailHelper.CacheSimAtlasesForHousehold(household);
			ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask, true);
			GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);

			if (DownloadContent.StoreHouseholdContents(householdContents, householdContents.ContentId))
			{
				package = DownloadContent.ExportLotContentsToExportBin(householdContents.ContentId);
				if (ExportBinChanged != null)
				{
					ExportBinChanged(this, null);
				}
			}

			ThumbnailManager.InvalidateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);
			InvalidateSimThumbnails(household, contentID);
			Household.sHouseholdList.Remove(household);

			return package;
		}

		public bool PlaceHousehold(HouseholdContents contents, Lot lot, Vector3 pos)
		{
			// The world lot cannot hold a household. On rejection nothing has been changed yet.
			if ((lot == null) || (lot == LotManager.GetWorldLot()))
			{
				string error = HouseholdString("InvalidHouseholdPlacementLocation");
				StyledNotification.Show(new StyledNotification.Format(error, StyledNotification.NotificationStyle.kSystemMessage));
				return false;
			}

			Household newHousehold = contents.Household;


			// If we are merging into an existing household, in the sim mover the first household would be the newly
			// sneaked in family and the second would be the existing family
			Household htUpSim = newHousehold;
			Household htStayAtHome = newHousehold;
			// An occupied lot needs the player's consent and a valid merge. Any refusal returns
			// false before any Sim is moved.
			if (lot.Household != null)
			{
				if (!AcceptCancelDialog.Show(HouseholdString("HouseholdExistsText", lot.Household.Name)))
				{
					return false;
				}

				if (!lot.Household.CanMergeWithHousehold(newHousehold, true))
				{
					string error = HouseholdString("HouseholdMergeText", lot.Household.Name);
					StyledNotification.Show(new StyledNotification.Format(error, StyledNotification.NotificationStyle.kSystemMessage));
					return false;
				}

				htStayAtHome = lot.Household;
			}
			else
			{
				lot.MoveIn(newHousehold);
			}

			// We call this to invalidate placment household
			if (contents == PlacementHousehold)
			{
				PlacementHousehold = null;
			}

			Sim selectable = null;
			float offset = 0.0f;

			List<SimDescription> simDescList;
			if (newHousehold != htStayAtHome)
			{
				simDescList = new List<SimDescription>();
				// Members move one at a time from the front until the incoming household is empty.
				// Removing from the list while taking index 0 keeps the loop valid as the list
				// shrinks.
				while (newHousehold.CurrentMembers.AllSimDescriptionList.Count > 0)
				{
					SimDescription simDesc = newHousehold.CurrentMembers.AllSimDescriptionList[0];
					newHousehold.Remove(simDesc);
					htStayAtHome.Add(simDesc);
					simDescList.Add(simDesc);
				}
			}
			else
			{
				simDescList = newHousehold.AllSimDescriptions;
			}

			for (int i = 0; i < simDescList.Count; i++)
			{
				SimDescription desc = simDescList[i];
				if (desc != null)
				{
					// Instantiate the sim
					Vector3 simPos = new Vector3(pos.x + offset, pos.y, pos.z);
					// Inventories is indexed by the position in simDescList, so this order must
					// match the order the contents were captured in. After a merge the list holds
					// only the moved Sims, in the order they were taken from the front of the
					// incoming household.
					ulong inventoryIndex = contents.Inventories[i];
					ImportSim(desc, simPos, inventoryIndex);

					// Alternate the next Sim to be placed on the left or right
					offset = ((offset >= 0) ? (-offset - 1f) : -offset);

					selectable = desc.CreatedSim;
				}
			}

			// Restore household inventory. We just take the froldge and general family inventory.
			uint count = (uint)simDescList.Count;
			ImportHouseholdInventories(contents, newHousehold, count);

			// if we have at least one Sim, focus on them when returning to the Live Mode
			if (selectable != null)
			{
				// Exceptions from selection and camera focus are swallowed, so a failure here
				// cannot undo a placement that has already happened.
				try
				{
					// Show the PlumbBob so it's not hidden behind the CAS Splash Screen.
					if (!PlumbBob.IsInWorld())
					{
						PlumbBob.ShowPlumbBob();
					}

					PlumbBob.ForceSelectActor(selectable);
					Camera.FocusOnSelectedSim();
				}
				catch (Exception)
				{
				}
			}

			// remove the household from the library
			if (mHouseholds.Contains(contents))
			{
				mHouseholds.Remove(contents);
				if (Bin.ContentsChanged != null)
				{
					ContentsChanged(this, null);
				}
			}

			// After a merge the incoming household has no members left. Its object is destroyed so
			// it cannot linger as an empty household.
			if (htUpSim != htStayAtHome)
			{
				htUpSim.CurrentMembers.AllSimDescriptionList.Clear();
				Simulator.DestroyObject(htUpSim.ObjectId);
			}

			// On a merge the existing household is already listed; a new move-in may not be.
			// Either way it ends up in the list exactly once.
			if (!Household.sHouseholdList.Contains(htStayAtHome))
			{
				Household.sHouseholdList.Add(htStayAtHome);
			}

			return true;
		}
		
		internal static void ImportSim(SimDescription desc, Vector3 simPos, ulong inventoryIndex)
		{
			if (desc.Weight < 0f)
			{
				desc.ChangeBodyShape(0, desc.Fitness, -desc.Weight);
			}
			else
			{
				desc.ChangeBodyShape(desc.Weight, desc.Fitness, 0);
			}

			// Aging settings are pushed before the Sim is instantiated.
			desc.PushAgingEnabledToAgingManager();

			// Insane sims are placed in their sleepwear outfit
			OutfitCategories category = OutfitCategories.Everyday;
			// Insane Sims are placed in their sleepwear outfit.
			if (desc.TraitManager.HasElement(TraitNames.Insane))
			{
				category = OutfitCategories.Sleepwear;
			}

			// Create the Sim
			SimOutfit outfit = desc.GetOutfit(category, 0);
			// A Sim that already exists in the world is reused rather than instantiated a second
			// time.
			Sim selectable = desc.CreatedSim;
			if (selectable == null)
			{
				selectable = desc.Instantiate(simPos, outfit.Key, false);
			}

			// Restore Sim inventory
			ImportInventory(inventoryIndex, selectable.Inventory);

			// this creates the pregnancy interactions for pregnant sims
			selectable.GrantSpecialObjects(false, false);
		}

		internal static void ImportHouseholdInventories(HouseholdContents contents, Household household, uint fridgeIdx)
		{
			ImportHouseholdInventories(contents, household, fridgeIdx, true);
		}

		/// <summary>
		/// fridgeIdx is the number of Sims, so the fridge slot sits directly after the per-Sim
		/// slots. When bImportFridgeInventory is false, only the general inventory is restored.
		/// </summary>
		internal static void ImportHouseholdInventories(HouseholdContents contents, Household household, uint fridgeIdx, bool bImportFridgeInventory)
		{
			// The check covers only fridgeIdx, yet giIdx is one past it. If the array ends at
			// fridgeIdx, reading contents.Inventories[giIdx] goes out of range.
			if (fridgeIdx < (uint)contents.Inventories.Length)
			{
				// A household imported into another world holds no shared inventories of that world yet.
				household.UpdateSharedInventories(household.LotHome, false);
				//Import the fridge inventory only when the fridge does not handle it itself
				if(bImportFridgeInventory == true) {
					ulong inventoryIndex = contents.Inventories[fridgeIdx];
					ImportInventory(inventoryIndex, household.SharedFridgeInventory.Inventory);
				}
				//next inventory
				uint giIdx = fridgeIdx + 1;
				ulong generalInventoryIndex = contents.Inventories[giIdx];
				ImportInventory(generalInventoryIndex, household.SharedFamilyInventory.Inventory);
			}

			if (GameStates.IsTravelling)
			{
				GameStates.ApplyInventoryUrnstoneMerging();
			}
		}

		private static void ImportInventory(ulong inventoryIndex, Inventory inventory)
		{
			// An index of zero means nothing was stored for this slot, and the target inventory is
			// left untouched.
			if (inventoryIndex != 0UL)
			{
				// While travelling, the urnstone state is recorded before and after the import.
				// ImportHouseholdInventories then merges it once, after every inventory has been
				// loaded.
				if (GameStates.IsTravelling)
				{
					GameStates.AddUrnstonePendingRemovals(inventory);
					ImportInventoryInternal(inventoryIndex, inventory);
					GameStates.AddUrnstonePendingAdditions(inventory);
				}
				else
				{
					ImportInventoryInternal(inventoryIndex, inventory);
				}
			}
		}

		private static void ImportInventoryInternal(ulong inventoryIndex, Inventory inventory)
		{
			// Any current items are destroyed first, so the stored inventory replaces them rather
			// than adding to them. Each stored inventory is then deleted, so it can be imported
			// only once.
			inventory.DestroyItems();

			DownloadContent.ImportInventory(inventoryIndex, inventory);
			DownloadContent.DeleteInventory(inventoryIndex);
		}

		/// <summary>
		/// Remove a household from the world
		/// </summary>
		/// <remarks>
		/// We destroy all the households sims.
		/// </remarks>
		private void RemoveHouseholdFromWorld(Household household)
		{
			// If the household has a home, we are storing the household back to the library but keeping
			// them as family members of the lot home.
			if ((household.LotHome != null))
			{
				household.MoveOut();
			}
			Household.sHouseholdList.Remove(household);

			// Here we check if who selected is our stored Sim so we can move to the next Sim
			if (PlumbBob.SelectedActor != null)
			{
				if (PlumbBob.SelectedActor.Household == household)
				{
					try
					{
						Camera.FocusOnSelectedSimLotCurrent();
						PlumbBob.ForceSelectActor(null);
					}
					catch (Exception)
					{
					}
				}
			}

			foreach (Sim sim in household.AllActors)
			{
				if (sim != null)
				{
					if (sim.SimDescription != null)
					{
						// Aging state is saved before each Sim is destroyed, so the stored
						// description keeps its aging setting.
						sim.SimDescription.PushAgingEnabledToAgingManager();
					}
					sim.Destroy();
				}
			}

			// The next Sim is selected before the plumbbob check below, so the plumbbob hides only
			// if no one can be selected.
			if (household == Household.ActiveHousehold)
			{
				LotManager.SelectNextSim(true);
			}

			// If there are zero actors now, hide the plumbbob
			if (PlumbBob.SelectedActor == null)
			{
				PlumbBob.HidePlumbBob();
			}
		}

		#region Package Importing and Exporting
		public bool ImportHouseholdFromExportBin(string package)
		{
			// Try to import from the libraries export bin
			ulong contentId = DownloadContent.ImportHouseholdContentsFromExportBin(package);
			if (contentId == 0UL)
			{
				return false;
			}

			// Try to create the household from the content ID now
			HouseholdContents householdContents = new HouseholdContents();
			if (!DownloadContent.ImportHouseholdContents(householdContents, contentId))
			{
				return false;
			}

			householdContents.ContentId = contentId;
			mHouseholds.Add(householdContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			return true;
		}

		public void FixupHouseholdContents()
		{
			List<HouseholdContents> removeList = new List<HouseholdContents>();
			foreach (HouseholdContents householdContents in mHouseholds)
			{
				// Households with no current members are destroyed and removed. They are gathered
				// first because the list cannot change while it is being iterated.
				if (householdContents.Household.CurrentMembers.Count == 0)
				{
					removeList.Add(householdContents);
				}
				else if (householdContents.ContentId == 0UL)
				{
					// These householdContents do not have a content id from the hive yet. This can be
					// caused by the fact that we saved to the hive at some point and received an ID for it.
					// We now load them from the hive and when we resave them, a content ID is created
					// but the game has no knowledge of it. Set it here.
					householdContents.ContentId = householdContents.Household.HouseholdId;
				}
			}

			foreach (HouseholdContents householdContents in removeList)
			{
				householdContents.Household.Destroy();

				mHouseholds.Remove(householdContents);
			}
			removeList.Clear();
		}
		#endregion

		/// <summary>
		/// Share Household
		/// </summary>
		/// <remarks>
		/// Exporting something to the ExportBin for sharing via the web does the following:
		/// 1. Stores the householdcontents
		/// 2. Exports the contents to a package file in the ExportBin
		/// 3. Exports the householdcontents to that package
		/// </remarks>
		/// <param name="contents"></param>
		/// <param name="name">name of the share</param>
		/// <param name="description">description of the share</param>
		/// <returns>bool</returns>
		public bool ShareHousehold(HouseholdContents contents, string name, string description)
		{
			// Store the household 
			if (contents.ContentId != 0UL)
			{
				if (!DownloadContent.StoreHouseholdContents(contents, contents.ContentId))
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			// Export the package
			string packagePath = DownloadContent.ExportLotContentsToExportBin(contents.ContentId);
			// A null or empty path means the export failed, and the household stays in the
			// library.
			if ((packagePath == null) || (packagePath.Length == 0))
			{
				return false;
			}

			// Schedule for upload
			contents.Description = description;
			contents.Name = name;
			if (DownloadContent.ExportHousehold(packagePath, contents))
			{
				// The local package is deleted only when the export succeeded. Either way, the
				// household then leaves the library.
				ExportBin.DeleteExportBinPackage(packagePath);
			}
			// Relationships are cleared before the household is destroyed.
			contents.Household.CleanupRelationships();
			contents.Household.Destroy();
			mHouseholds.Remove(contents);

			//raise contents changed event, we removed the share from the gamebin now 
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			return true;
		}

		/// <summary>
		/// ShareFromExportBin
		/// </summary>
		/// <remarks>
		/// Sets the share name and description on the householdcontents and exports them to the given package file.
		/// </remarks>
		/// <param name="householdContents"></param>
		/// <param name="packageName">the path to the exported package file</param>
		/// <param name="shareName">name of the share</param>
		/// <param name="shareDescription">description of the share</param>
		/// <returns>bool</returns>
		public bool ShareFromExportBin(HouseholdContents householdContents, string packageName, string shareName, string shareDescription)
		{
			bool bSuccess = false;

			// Set the content Bin's values to the share values
			householdContents.Name = shareName;
			householdContents.Description = shareDescription;


			// Export the contents to the exported package file
			bSuccess = DownloadContent.ExportHousehold(packageName, householdContents);

			return bSuccess;
		}

		/// <summary>
		/// ShareFromExportBin
		/// </summary>
		/// <remarks>
		/// Sets the share name and description on the lotcontents (and its household) and exports them to the given package file.
		/// </remarks>
		/// <param name="lotContents"></param>
		/// <param name="packageName">the path to the exported package file</param>
		/// <param name="shareName">name of the share</param>
		/// <param name="shareDescription">description of the share</param>
		/// <returns>bool</returns>
		public bool ShareFromExportBin(LotContents lotContents, string packageName, string shareName, string shareDescription)
		{
			bool bSuccess = false;

			// Set the content Bin's values to the share values
			lotContents.ContentName = shareName;
			lotContents.Description = shareDescription;

			if (lotContents.Household != null)
			{
				lotContents.Household.Name = shareName;
				lotContents.Household.Description = shareDescription;
			}

			// Export the contents to the exported package file
			bSuccess = DownloadContent.ExportLot(packageName, lotContents);

			return bSuccess;
		}

		public void CreateSimInventoryFromHousehold(SimDescription simDesc, Household household)
		{
			foreach (HouseholdContents householdContents in mHouseholds)
			{
				if (householdContents.Household.HouseholdId == household.HouseholdId)
				{
					Household.Members members = household.CurrentMembers;
					int i = 0;
					foreach (SimDescription tempSimDesc in members.AllSimDescriptionList)
					{
						// Only a Sim that exists in the world can receive its stored inventory.
						// The slot is then deleted and its index removed, so it cannot be restored
						// twice.
						if ((tempSimDesc.CreatedSim != null) && (tempSimDesc.SimDescriptionId == simDesc.SimDescriptionId))
						{
							// Get the inventory
							ulong inventoryIndex = householdContents.Inventories[i];
							if (inventoryIndex != 0UL)
							{
								// Restore Sim inventory
								DownloadContent.ImportInventory(inventoryIndex, tempSimDesc.CreatedSim.Inventory);
								DownloadContent.DeleteInventory(inventoryIndex);
								householdContents.RemoveInventoryIndex(i);

								break;
							}
						}

						i++;
					}
				}
			}
		}

		#region Lot
		public bool StoreLot(Lot lot)
		{
			// This bin should belong to the game bin so we copy all the individual contents over to the game bin.
			// This will ensure the original bin is preserved.
			ulong contentID = DownloadContent.StoreLotContents(lot, lot.LotId);
			if (contentID == 0UL)
			{
				return false;
			}

			// The price is read before the household is removed, and it is stored with the lot
			// contents.
			int price = World.GetLotWorth(lot.LotId);

			// Associate any household with this lot
			HouseholdContents householdContents = null;
			Household household = lot.Household;
			if (household != null)
			{
				// The household is paid its lot's empty worth plus its additional property value
				// before being stored with the lot.
				household.ModifyFamilyFunds(World.GetEmptyLotWorth(lot.LotId) + (int)World.GetLotAdditionalPropertyValue(lot.LotId));

				householdContents = new HouseholdContents(household);
				householdContents.ContentId = contentID;
				ThumbnailSizeMask sizeMask = ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small;
				ThumbnailManager.GenerateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);
				GenerateSimThumbnails(household, contentID, ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium);

				DownloadContent.StoreHouseholdContents(householdContents, contentID);
				ThumbnailManager.InvalidateHouseholdThumbnail(household.HouseholdId, contentID, sizeMask);
				InvalidateSimThumbnails(household, contentID);

				RemoveHouseholdFromWorld(household);

				// We have a household that is using the lot.  Do not reset the household inventory thumbnail since it is in use by the sims which will
				// cause stale thumbnails to appear after they have been invalidated.
			}

			// Create lot thumbnails
			ThumbnailHelper.GenerateLotThumbnailSet(lot.LotId, contentID, ThumbnailSizeMask.Large);
			ThumbnailHelper.GenerateLotThumbnail(lot.LotId, contentID, 0, ThumbnailSizeMask.MediumAndSmall);

			LotContents lotContents = new LotContents(lot, contentID, householdContents, price);
			mLots.Add(lotContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			return true;
		}

		/// <summary>
		/// Export something to the ExportBin for sharing via the web.
		/// </summary>
		/// <param name="lotContents"></param>
		/// <returns>True if export was successful, false otherwise</returns>
		public bool ShareLotContents(LotContents lotContents, string name, string description)
		{
			// Export
			if (lotContents.Household != null)
			{
				// If storing the household fails, the method returns before anything has been
				// exported.
				if (!DownloadContent.StoreHouseholdContents(lotContents.Household, lotContents.ContentId))
				{
					return false;
				}

				lotContents.Household.Name = name;
				lotContents.Household.Description = description;
			}

			string packagePath = DownloadContent.ExportLotContentsToExportBin(lotContents.ContentId);
			if ((packagePath == null) || (packagePath.Length == 0))
			{
				return false;
			}

			lotContents.Description = description;
			lotContents.ContentName = name;
			if (DownloadContent.ExportLot(packagePath, lotContents))
			{
				ExportBin.DeleteExportBinPackage(packagePath);
			}

			if (lotContents.Household != null)
			{
				lotContents.Household.Household.CleanupRelationships();
				lotContents.Household.Household.Destroy();
			}

			// Remove it from our list and alert the contents have altered
			mLots.Remove(lotContents);
			if (ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			return true;
		}

		public bool PlaceLot(LotContents contents, Lot lot, Vector3 pos)
		{
			// Don't place it anywhere
			LotRotationAngle lotAngle = LotRotationAngle.Default;
			LotPosition lotPos = LotPosition.Default;
			// The stored lot data is deleted whether or not the import succeeded, so a failed
			// placement cannot be tried again.
			bool importSuccess = DownloadContent.ImportLotContents(contents.ContentId, lot, lot.LotId, ref lotAngle, ref lotPos);
			DownloadContent.DeleteLotContents(contents.ContentId);

			//Note that it is correct that if the lot is not a lot contents containing a household the sims are never returned to the inventory here.
			//If the lot is a lot contents containing a household the sims are returned to the inventory in the PlaceHousehold method further in this method.
			//They are never actually being destroyed, they are simply placed.

			if (contents.Household != null)
			{
				// PlaceHousehold's result is ignored. The lot leaves the library even if the
				// household was not placed.
				PlaceHousehold(contents.Household, lot, pos);
			}

			PlacementLot = null;

			mLots.Remove(contents);
			if (Bin.ContentsChanged != null)
			{
				ContentsChanged(this, null);
			}

			if (importSuccess)
			{
				// The active lot changes only when the lot import succeeded.
				LotManager.ActiveLot = lot;
			}

			return importSuccess;
		}
		#endregion

		public List<HouseholdContents> Households
		{
			get { return mHouseholds; }
		}

		public List<LotContents> Lots
		{
			get { return mLots; }
		}

		public static HouseholdContents PlacementHousehold
		{
			get { return sPlacementHousehold; }
			set { sPlacementHousehold = value; }
		}

		public static LotContents PlacementLot
		{
			get { return sPlacementLot; }
			set { sPlacementLot = value; }
		}

		#region IPersistGroupAffinity Members

		public object PersistGroup
		{
			// The bin belongs to the global object group, so it is saved with the game rather than
			// with any one lot.
			get { return LoadSaveManager.GetGlobalObjectGroup(); }
		}

		#endregion

		#region Private Members
		///////////////////////////////////////////////////////////////////////////
		//
		// Private Methods & Properties
		//
		///////////////////////////////////////////////////////////////////////////
		#region Constructor
		/// <summary>
		/// The Constructor for this class, it is hidden to force use of the singleton
		/// </summary>
		Bin() { }
		#endregion
		#endregion

		#region Members
		///////////////////////////////////////////////////////////////////////////
		//
		// Private Members
		//
		///////////////////////////////////////////////////////////////////////////
		List<HouseholdContents> mHouseholds = new List<HouseholdContents>();
		List<LotContents> mLots = new List<LotContents>();
		#endregion
	}
}
