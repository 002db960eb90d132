/*
 * Partial CASLogic members that the Create-a-Sim UI reads and writes: pinning windows to the
 * preview Sim, naming the household, and getting or setting outfit category, highlight, selection,
 * age, gender and species. Most setters compare against the current value and then either set a
 * dirty flag, write straight to the shared mBuilder, or hand the change to a Request* method. Long
 * jobs (fixing Sims and saved outfits, batch face-thumbnail generation) are queued as one-shot
 * simulator tasks, so the public call returns before the work runs. The file also handles import
 * and export of Sims, picks random traits and randomizes outfits by occult type and species,
 * setting the hair and makeup propagation flags that the rest of the class reads.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using Sims3;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		/// <summary>
		/// Does nothing unless the preview Sim handle is valid. The target point is the Sim's world
		/// position raised by height on Y and shifted by horizontalOffset on X. For example, a Sim
		/// at (2, 0, 5) with height 1.5 and offset 0.3 gives (2.3, 1.5, 5). Passing TopLeft minus
		/// Center as the offset centres the window on that point.
		/// </summary>
		public void AttachWindowToSimRelativePosition(WindowBase win, float horizontalOffset, float height)
		{
			if (mPreviewSimScriptHandle.IsValid)
			{
				IScriptProxy proxy = Simulator.GetProxy(mPreviewSimScriptHandle);

				Vector3 pos = Sims3.SimIFace.Objects.GetPosition(proxy.ObjectId);
				Vector3 middlePos = pos + (Vector3.UnitY * height);
				Vector3 newPos = middlePos + (Vector3.UnitX * horizontalOffset);

				// The window is attached twice, with the fifth argument false and then true, which
				// pairs with the two detach calls in DetachWindowFromSim.
				UIManager.WinAttachToWorldPosition(win, newPos, win.Area.TopLeft - win.Area.Center(), false, false, false);
				UIManager.WinAttachToWorldPosition(win, newPos, win.Area.TopLeft - win.Area.Center(), false, true, false);
			}
		}

		public void DetachWindowFromSim(WindowBase win)
		{
			// Detaches with the first flag true and then false, undoing both attachments made in
			// AttachWindowToSimRelativePosition.
			UIManager.WinDetachFromWorldPosition(win, true, false);
			UIManager.WinDetachFromWorldPosition(win, false, false);
		}

		//household
		public string HouseholdName
		{
			get
			{
				// Without a valid household handle the getter returns an empty string and the
				// setter does nothing, so mHouseholdNameToSave keeps its earlier value.
				if(mHouseholdScriptHandle.IsValid)
				{
					IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
					Household household = proxy.Target as Household;
					return household.Name;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				if(mHouseholdScriptHandle.IsValid)
				{
					IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
					Household household = proxy.Target as Household;
					// Writes the live household name and the saved copy in one step;
					// IsValidHouseholdName checks only the saved copy.
					mHouseholdNameToSave = household.Name = value;
				}
			}
		}

		public bool IsValidHouseholdName()
		{
			// Whitespace is removed before the test, so a name such as "   " is rejected just like
			// an empty or null one.
			string s = RemoveWhitespace(mHouseholdNameToSave);

			if(string.IsNullOrEmpty(s))
				return false;

			return true;
		}

		public void UpdateHouseholdName()
		{
			// Goes through the HouseholdName setter, so the last name also becomes
			// mHouseholdNameToSave.
			HouseholdName = LastName;
		}

		/**
		 * Get or set the outfit category
		**/
		public OutfitCategories OutfitCategory
		{
			get
			{
				return mCurrentOutfitCategory;
			}
			set
			{
				// This setter always issues a request, even for the current category; the flag
				// lets RequestSetCategory tell a reselect apart from a real change.
				bool fromSameCategory = mCurrentOutfitCategory == value;
				this.RequestSetCategory(value, fromSameCategory);
			}
		}

		public CASHighlightModes HighlightMode
		{
			get
			{
				return mHighlightMode;
			}
			set
			{
				// The dirty flag is set only on a real change, so assigning the current mode again
				// does not mark it dirty.
				if(mHighlightMode != value)
				{
					mHighlightMode = value;
					mHighlightModeDirty = true;
				}
			}
		}

		public uint HighlightIndex
		{
			get
			{
				return mHighlightIndex;
			}
			set
			{
				if(mHighlightIndex != value)
				{
					mHighlightIndex = value;
					mHighlightIndexDirty = true;
				}
			}
		}

		public uint SelectionIndex
		{
			get
			{
				return mSelectionIndex;
			}
			set
			{
				// The selection goes straight to the builder instead of through a dirty flag, and
				// only when the value changes.
				if (mSelectionIndex != value)
				{
					mSelectionIndex = value;

					mBuilder.SelectionIndex = value;
				}
			}
		}

		/**
		 * Fixes all Sims.
		 * 
		 * @param outfitSources Which Sims outfits should be fixed (Saved Outfits, local households or both).
		 * @param simFixes Which fixes should be applied (combas).	
		 */
		private void FixSimsFunction(OutfitSources outfitSources, SimFixes simFixes)
		{
			// A scratch builder used only to rebuild and resave the saved outfits below.
			SimBuilder builder = new SimBuilder();

			if ((outfitSources & OutfitSources.LocalHouseholds) != 0)
			{
				// All Sims are collected first and fixed afterwards, so FixData never runs while
				// the household collections are being enumerated.
				List<SimDescription> localSims = new List<SimDescription>();

				foreach (Household household in Household.sHouseholdList)
				{
					foreach (SimDescription sim in household.AllSimDescriptions)
					{

						localSims.Add(sim);
					}
				}

				foreach (SimDescription sim in localSims)
				{
					sim.FixData(simFixes);
				}
			}

			if ((outfitSources & OutfitSources.SavedOutfits) != 0)
			{
				KeySearch ks = new KeySearch(0x025ED6F4);
				foreach (ResourceKey key in ks)
				{
					string s = key.ToString();
					SimOutfit outfit = new SimOutfit(key);

					// Outfits with an invalid key, or whose component mask is ulong.MaxValue, are
					// skipped.
					if ((outfit.Key != ResourceKey.kInvalidResourceKey) && (outfit.GetComponents() != ulong.MaxValue))
					{
						// Only outfits that FixOutfit reports as changed are rebuilt and saved
						// again.
						if (OutfitUtils.FixOutfit(outfit, simFixes))
						{
							OutfitUtils.TestOutfit(builder, outfit, s);
							builder.Clear();

							// After Clear, the builder gets one of two fixed skin-tone keys,
							// chosen by whether it is human, before the outfit is applied.
							if (builder.Species == CASAgeGenderFlags.Human)
							{
								builder.SkinTone = new ResourceKey(16764603368953075979, 0x0354796A, 0);
							}
							else
							{
								builder.SkinTone = new ResourceKey(3067435768076268991, 0x0354796A, 0);
							}

							OutfitUtils.SetOutfit(builder, outfit, null);

							// Saves under the outfit's own key string and original component mask,
							// replacing the stored outfit rather than adding a new one.
							builder.SaveOutfit(s, outfit.GetComponents());
						}
					}
				}
			}

			// Shown once, after whichever of the two passes ran.
			SimpleMessageDialog.Show("Fix Sims", "Complete!", ModalDialog.PauseMode.PauseSimulator);
		}

		public void FixSims(OutfitSources outfitSources, SimFixes simFixes)
		{
			// Only queues the work, so the caller returns before any Sim or outfit has been fixed.
			Simulator.AddObject(new OneShotFunctionTask(() => FixSimsFunction(outfitSources, simFixes)));
		}

		private string GetFaceThumbnailDataXmlString(List<FacialBlendData> facialBlendData, string thumbName)
		{
			// Builds <blendData thumbName="..."> with one <blend> child per entry. Each child
			// carries a blend1 name, an optional blend2 name and the entry's current value.
			XmlDocument document = new XmlDocument();

			XmlElement blendsElement = document.CreateElement("blendData");
			blendsElement.SetAttribute("thumbName", thumbName);

			foreach (FacialBlendData data in facialBlendData)
			{
				XmlElement blendElement = document.CreateElement("blend");

				if (data.mBlend1 is FacialBlend)
				{
					string blendName1 = (data.mBlend1 as FacialBlend).Name;
					blendElement.SetAttribute("blend1", blendName1);
				}

				if (data.mBlend2 != null && data.mBlend2 is FacialBlend)
				{
					string blendName2 = (data.mBlend2 as FacialBlend).Name;
					blendElement.SetAttribute("blend2", blendName2);
				}

				blendElement.SetAttribute(kValueAttribute, data.Value.ToString());

				blendsElement.AppendChild(blendElement);
			}

			document.AppendChild(blendsElement);

			StringBuilder sb = new StringBuilder();
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				// Indented output with no XML declaration, so the string can be stored directly
				// with the thumbnail.
				settings.OmitXmlDeclaration = true;

				XmlWriter writer = XmlWriter.Create(sb, settings);
				if (writer != null)
				{
					document.WriteContentTo(writer);
					writer.Flush();
					return sb.ToString();
				}

				// Returns an empty string when XmlWriter.Create gives back null.
				return string.Empty;
			}
		}

		/// <summary>
		/// Starts every pass from all-zero blend values. Inside each try, blends are randomized one
		/// after another and are not reset, so each thumbnail shows its own blend on top of the
		/// values already set for earlier blends in that try.
		/// </summary>
		private void GenerateFaceThumbnails(List<FacialBlendData> facialBlendData, int tryCount, string dataDirName)
		{
			//reset blend data so that everything is 'default'
			foreach (FacialBlendData data in facialBlendData)
			{
				data.Value = 0.0f;
			}

			for (int i = 0; i < tryCount; i++)
			{
				foreach (FacialBlendData data in facialBlendData)
				{
					// Fallback name used when the first blend is not a FacialBlend.
					string thumbName = "<null>";

					if (data.mBlend1 is FacialBlend)
					{
						thumbName = (data.mBlend1 as FacialBlend).Name;
					}

					if (data.mBlend2 != null)
					{
						if (data.mBlend2 is FacialBlend)
						{
							thumbName += "_" + (data.mBlend2 as FacialBlend).Name;
						}

						// A two-sided blend gets a value between -0.5 and 0.5; a one-sided blend
						// uses the single-bound overload instead.
						data.Value = RandomUtil.GetFloat(-0.5f, 0.5f);
					}
					else
					{
						data.Value = RandomUtil.GetFloat(0.5f);
					}

					// The blend must be finalized and the blender given time to finish before the
					// Sim is snapshotted; otherwise the thumbnail could show the previous face.
					data.FinalizeBlendChanges();

					//we have to wait until the facial blender has finished its work
					while (IsProcessing())
					{
						Simulator.Sleep(0);
					}

					// Captures the current CAS state as a description, so the thumbnail reflects
					// the blends just applied.
					SimDescription sim = CreateSimDescription(true);

					if (sim != null)
					{
						SimOutfit outfit = sim.GetOutfit(OutfitCategories.Everyday, 0);

						if (outfit != null)
						{
							// The save-face switch wraps generation and saving, and is turned off
							// afterwards whether or not generation succeeded.
							ThumbnailManager.SetCheatSaveSimFace(true);

							ulong guid = DownloadContent.GenerateGUID();
							bool result = ThumbnailManager.GenerateHouseholdSimThumbnail(outfit.Key, guid, 0, ThumbnailSizeMask.ExtraLarge,
							                                                             ThumbnailTechnique.Default, true, true, sim.AgeGenderSpecies);

							if (result)
							{
								// The name is made of the first letters of age and gender, the
								// blend name(s) and the try number. For example, a Teen Male with
								// blend "blendA" on try 2 gives "tm_blendA_2".
								string age = sim.Age.ToString().ToLower().Substring(0, 1);
								string gender = sim.Gender.ToString().ToLower().Substring(0, 1);
								string name = string.Format("{0}{1}_{2}_{3}", age, gender, thumbName, i);

								// The XML records every blend's value at this moment, not only the
								// blend this thumbnail is named after.
								string facialBlendDataXml = GetFaceThumbnailDataXmlString(facialBlendData, name);

								ThumbnailManager.SaveSimFaceThumbnail(outfit.Key, 0, ThumbnailSize.ExtraLarge, dataDirName,
								                                      name, facialBlendDataXml);

								// The thumbnail is invalidated once its face has been saved to the
								// data directory.
								ThumbnailManager.InvalidateHouseholdSimThumbnail(outfit.Key, guid, 0, ThumbnailSizeMask.ExtraLarge);
							}

							ThumbnailManager.SetCheatSaveSimFace(false);
						}
					}
				}
			}
		}

		private void SaveSimFacesDataFunction(List<BlendUnit> blendUnits, int tryCount, string dataDirName)
		{
			List<FacialBlendData> facialBlendData = new List<FacialBlendData>();

			foreach(BlendUnit blendUnit in blendUnits)
			{
				// Each blend unit is wrapped so its value can be driven directly.
				FacialBlendData data = new FacialBlendData(blendUnit);

				if(data != null)
				{
					facialBlendData.Add(data);
				}
			}

			// Runs eight passes, male then female, each through teen, young adult, adult and
			// elder, using the Gender and Age setters. That gives up to 8 × tryCount × blend-count
			// thumbnails; for example, 3 units with tryCount 2 give 48.
			Gender = CASAgeGenderFlags.Male;
			Age = CASAgeGenderFlags.Teen;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.YoungAdult;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.Adult;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.Elder;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Gender = CASAgeGenderFlags.Female;
			Age = CASAgeGenderFlags.Teen;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.YoungAdult;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.Adult;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);

			Age = CASAgeGenderFlags.Elder;
			GenerateFaceThumbnails(facialBlendData, tryCount, dataDirName);
		}

		public void SaveSimFacesData(List<BlendUnit> blendUnits, int tryCount, string dataDirName)
		{
			// Queued as a one-shot task; GenerateFaceThumbnails sleeps the simulator while
			// waiting, so it runs there rather than on the caller.
			Simulator.AddObject(new OneShotFunctionTask(() => SaveSimFacesDataFunction(blendUnits, tryCount, dataDirName)));
		}


		public bool PropagateHairStyles
		{
			get
			{
				return mCurrentSimData.PropagateHairStyle;
			}
			set
			{
				// Setting false leaves mbHairNeedsPropagation as it was, while the makeup setter
				// below copies its value into its flag.
				mCurrentSimData.PropagateHairStyle = value;

				if(value)
					mbHairNeedsPropagation = true;
			}
		}

		public bool PropagateMakeUpStyles
		{
			get
			{
				return mCurrentSimData.PropagateMakeupStyle;
			}
			set
			{
				mCurrentSimData.PropagateMakeupStyle = value;
				mbMakeUpNeedsPropagation = value;
			}
		}


		public void LinkMaterials(BodyTypes bodyType, int flag)
		{
		}


		/**
		 * Called by the UI when the user selects a different outfit.
		 *  
		 * @param outfitIndex    Index of the outfit that should be applied.
		 */
		public int OutfitIndex
		{
			get
			{
				return mCurrentOutfitIndex;
			}
			set
			{
				// Only a changed index starts a request; selecting the current outfit again does
				// nothing.
				if (mCurrentOutfitIndex != value)
				{
					RequestSetOutfitIndex(value);
				}
			}
		}

		/**
		 * Called by the UI when the user toggles the "Hide in CAS" check box.
		 * 
		 * @param playerSelection If true "Hide Sim to never play" is set to true, otherwise to false.
		 */
		public bool HiddenInCAS
		{
			get
			{
				return mbHiddenInCAS;
			}
			set
			{
				mbHiddenInCAS = value;
			}
		}

		// returns true if this part is usable in the current wardrobe.
		public bool ActiveWardrobeContains(CASPart part)
		{
			// True only when the part has that category bit set, an existing Sim is being edited,
			// it belongs to a household, and that household's wardrobe holds the part; a new Sim
			// always gets false.
			if (((part.CategoryFlags & 0x01000000u) != 0) &&
				(mSimDescEditExisting != null) &&
				(mSimDescEditExisting.Household != null) &&
				mSimDescEditExisting.Household.WardrobeHasPart(part)
				)
			{
				return true;
			} // end if

			return false;
		} // end method.

		public void GetBodyTypeAndRegionFromPickData(int casId, ref int bodyType, ref int partRegion)
		{
			// With no builder the ref arguments are left exactly as the caller passed them.
			if (mBuilder != null)
			{
				mBuilder.GetBodyTypeAndRegionFromPickData(casId, ref bodyType, ref partRegion);
			}
		}

		// get the secondary PickData for a body type / region
		public uint GetPickDataFromBodyTypeAndRegion(int bodyType, int partRegion)
		{
			if (mBuilder != null)
			{
				return mBuilder.GetPickDataFromBodyTypeAndRegion(bodyType, partRegion);
			}

			// Returns 0 when there is no builder.
			return 0;
		}

		public CASAgeGenderFlags Gender
		{
			get
			{
				return mBuilder.Gender;
			}
			set
			{
				if (mBuilder.Gender != value)
				{
					// A change of gender, like age and species below, is handed to a request
					// instead of being written to the builder here.
					RequestGenderChange(value);
				}
			}
		}


		public CASAgeGenderFlags Age
		{
			get
			{
				// Returns no age flags (0) when no builder exists.
				if (mBuilder != null)
				{
					return mBuilder.Age;
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if (mBuilder.Age != value)
				{
					RequestAgeChange(value);
				}
			}
		}

		public CASAgeGenderFlags Species
		{
			get
			{
				return mBuilder.Species;
			}
			set
			{
				if (mBuilder.Species != value)
				{
					RequestSpeciesChange(value);
				}
			}
		}

		public ResKeyTable SimDescriptions
		{
			get
			{
				// Queried afresh on each read, so newly imported Sims appear without any caching
				// here.
				ResKeyTable resourceKeys = DownloadContent.GetImportedSimResourceKeys(false);

				return resourceKeys;
			}
		}

		public bool ExportSim(string name, string description)
		{
			// Export context stays -1 unless the Sim has ghost data. A ghost uses its death style
			// value plus 5; for example, a death style of 2 gives 7.
			int context = -1;
			SimDescription simDesc = CreateSimDescription(true);
			if (simDesc == null)
			{
				return false;
			}
			simDesc.Description = description;
			
			// Reward traits are removed from the exported copy before it is written out.
			RemoveRewardTraits(simDesc);

			if (simDesc != null && simDesc.SupernaturalData != null)
			{
				CASGhostData ghost = simDesc.SupernaturalData as CASGhostData;

				if (ghost != null)
				{
					context = (int)ghost.DeathStyle + 6 - 1;
				}
			}

			return DownloadContent.ExportContent(ExportContentType.SimPickerTool, name, 0, simDesc, simDesc, context);
		}

		public bool DeleteSimFromContent(ResourceKey key)
		{
			return DownloadContent.DeleteCustomSim(key);
		}

		public ISimDescription GetSimDescription(ResourceKey key, ref ResourceKeyContentCategory category)
		{
			return LoadSimDescription(key, ref category);
		}

		public OccultTypes GetOccultTypeFromKey(ResourceKey key)
		{
			// The category filled in by the load is not used here; only the occult type matters.
			ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
			SimDescription result = LoadSimDescription(key, ref category);

			if ((result != null) && (result.SupernaturalData != null))
			{
				return result.SupernaturalData.OccultType;
			}

			return OccultTypes.None;
		}

		public SimOutfit GetSimOutfitFromSimDescriptionKey(ResourceKey key, OutfitCategories outfitCategory)
		{
			ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
			SimDescription result = LoadSimDescription(key, ref category);

			if (result != null)
			{
				// Returns the first outfit (index 0) of the category, or null when the description
				// fails to load.
				return result.GetOutfit(outfitCategory, 0);
			}

			return null;
		}

		public SimOutfit GetSimOutfitFromTitle(string title)
		{
			return Career.GetOutfitForTitle(title, Age, Gender);
		}

		public void RequestSaveUniform(string title, ulong components)
		{
			// The uniform and export requests are pushed onto the CAS operation stack rather than
			// run immediately.
			CASOperationStack.Instance.Push(new CASLogic.SaveUniformOperation(title, components));
		}

		public void RequestSaveUserUniform(ulong components)
		{
			CASOperationStack.Instance.Push(new CASLogic.SaveUserUniformOperation(components));
		}

		public void RequestDeleteUserUniform(ResourceKey key)
		{
			CASOperationStack.Instance.Push(new CASLogic.DeleteUserUniformOperation(key));
		}

		public void RequestExportSupernaturalData(int simSpreadsheetID)
		{
			CASOperationStack.Instance.Push(new CASLogic.ExportSupernaturalDataToXMLOperation(simSpreadsheetID));
		}

		public void ChooseRandomSim()
		{
			// Random Sims combine the default age, the default gender and the default species.
			SetRandomSimDescription(mDefaultAge | mDefaultSimBinGender | mDefaultSpecies);
		}

		public void ChooseRandomPet(CASAgeGenderFlags ageGenderSpecies)
		{
			// Pets are always generated as adults, using the default gender and the species flags
			// passed in.
			SetRandomPetDescription(CASAgeGenderFlags.Adult | mDefaultSimBinGender | ageGenderSpecies);
		}

		void ChooseRandomRobot(CASAgeGenderFlags ageGenderSpecies)
		{
			// Robots are generated as adults using only the flags passed in, with no default
			// gender added.
			SetRandomRobotSimDescription(CASAgeGenderFlags.Adult | ageGenderSpecies);
		}

		public List<TraitNames> GetRandomTraits()
		{
			TraitManager traitManager = new TraitManager();
			List<Trait> list = new List<Trait>();

			foreach (Trait trait in TraitManager.GetDictionaryTraits)
			{
				list.Add(trait);
			}

			CASAGSAvailabilityFlags casagsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(Age | Species);

			int numTraits = CASLogic.GetSingleton().MaxTraits;
			// Draws traits without replacement. Each drawn trait is removed whether it is accepted
			// or not, so the loop always ends. The counter advances only when a visible, age- and
			// species-valid trait is accepted by AddElement, so fewer than MaxTraits may be
			// returned if the list runs out.
			for (int i = 0; i < numTraits && list.Count > 0; )
			{
				Trait trait = RandomUtil.GetRandomObjectFromList(list);

				if (trait.IsVisible && trait.TraitValidForAgeSpecies(casagsFlags))
				{
					if (traitManager.AddElement(trait.Guid))
					{
						++i;
					}
				}

				list.Remove(trait);
			}

			List<TraitNames> traitNameList = new List<TraitNames>();
			foreach (Trait trait in traitManager.List)
			{
				traitNameList.Add(trait.Guid);
			}

			return traitNameList;
		}

		/** 
		 * Randomizes the primary outfit for different occult types.
		 */
		public void RandomizeOutfit()
		{
			// Occult types not listed here leave the outfit unchanged.
			switch (CurrentOccultType)
			{
				case OccultTypes.None:
				case OccultTypes.Witch:
					RandomizeHumanOutfit();

					break;

				case OccultTypes.PlantSim:
					RandomizeHumanOutfit();
					RandomizeGhostShader();

					break;

				case OccultTypes.Werewolf:
					RandomizeWerewolf();
					
					break;

				case OccultTypes.Robot:
					RandomizeRobot();

					break;

				case OccultTypes.Genie:
				case OccultTypes.Fairy:
				case OccultTypes.Vampire:
					RandomizeOccultOutfit();

					break;
			}
		}

		/** 
		 * Randomizes the outfit of a human.
		 */
		public void RandomizeHumanOutfit()
		{
			// Every body type and blend is cleared first, so AddMissingParts refills all slots
			// from scratch instead of keeping old parts.
			mBuilder.RemoveParts((BodyTypes[])Enum.GetValues(typeof(BodyTypes)));
			mBuilder.ClearBlends();

			OutfitUtils.AddMissingParts(mBuilder, mCurrentOutfitCategory, true, mCurrentSimData, false);
			// The skin tone index is a random value in [0, 1).
			this.ExecuteSetSkinToneIndex((float)RandomGen.NextDouble());

			RandomizeBodyShape();
			RandomizeFace();

			// Both flags are set so the newly picked hair and makeup are copied to the other
			// outfits.
			mbHairNeedsPropagation = true;
			mbMakeUpNeedsPropagation = true;
		}

		/** 
		 * Randomizes the outfit of an occult.
		 */
		public void RandomizeOccultOutfit()
		{
			switch (CurrentOccultType)
			{
				case OccultTypes.Genie:
				case OccultTypes.Vampire:
				case OccultTypes.PlantSim:
					RandomizeHumanOutfit();
					RandomizeOccultPartOutfits();

					break;

				case OccultTypes.Fairy:
					RandomizeHumanOutfit();
					RandomizeOccultPartOutfits();

					// One Random instance feeds both the wing shape and the wing color.
					Random random = new Random();
					RequestSetFairyWings(Genetics.GenerateRandomWingShape(random), Genetics.GenerateRandomWingColor(random));

					break;
			}
		}



		/** 
		 * Randomizes the outfit of a pet.
		 */
		public void RandomizePet()
		{
			// Each call uses a fresh Random and then marks hair and makeup for propagation, as the
			// human path does.
			RandomizePet(mBuilder, mCurrentSimData, new Random());

			mbHairNeedsPropagation = true;
			mbMakeUpNeedsPropagation = true;
		}

		public static void MakePetElder(SimBuilder builder)
		{
			string elderPartBaseKey = string.Empty;

			// Only horses, cats and both dog species get an elder part; any other species leaves
			// the key empty and the builder untouched.
			switch ((CASAgeGenderFlags)builder.Species)
			{
				case CASAgeGenderFlags.Horse:
					elderPartBaseKey = "ehRegionsAll_oldAge";
					break;

				case CASAgeGenderFlags.Cat:
					elderPartBaseKey = "ecRegionsAll_oldAge";
					break;

				case CASAgeGenderFlags.Dog:
				case CASAgeGenderFlags.LittleDog:
					elderPartBaseKey = "edRegionsAll_oldAge";
					break;
			}

			if (!string.IsNullOrEmpty(elderPartBaseKey))
			{
				// The part key is the 64-bit hash of the name with a fixed type and a
				// product-version group. The layer value uint.MaxValue is combined in, and the
				// part's design preset is applied after it is added.
				ResourceKey baseKey = new ResourceKey(ResourceUtils.HashString64(elderPartBaseKey), 0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
				CASPart part = new CASPart(OutfitUtils.ResourceKeyFromBaseKeyAndLayer(baseKey, uint.MaxValue));
				builder.AddPart(part);
				OutfitUtils.ApplyPresetStringToPart(builder, part, builder.GetDesignPresetString(part));
			}
		}

		public static string RandomizePet(SimBuilder builder, SimDescriptionCore simDescription, Random random)
		{
			// Uses the class default kPureBreedChance.
			return RandomizePet(builder, simDescription, random, kPureBreedChance);
		}
	}
}
