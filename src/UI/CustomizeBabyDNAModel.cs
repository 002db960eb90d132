/*
 * Holds the baby customization choices for one pregnant Sim. SetUpSim stores the Sim's id, and
 * every lookup finds the Sim again through SimDescription.Find, while mCurrentBabyCustomizeData
 * collects the gender, hair colors, eye preset and traits chosen in the UI. After
 * SetUpAdvancedHairColor, mIsAdvancedHairColorSet makes both setters keep those four colors and
 * ignore the hair colors passed in, until RefreshSelection clears the flag. SetCustomizedBabyData
 * marks the working data as customized and hands all of it to the Sim's pregnancy. Hair color
 * presets are found by index, by walking kHairColorTypeID resources in search order and comparing
 * all four colors.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.ActorSystems.Pregnancy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.UI
{
	public class CustomizeBabyDNAModel : ICustomizeBabyDNAModel
	{
		/// <summary>
		/// Resource type that each of the three preset index searches enumerates with KeySearch;
		/// every hit is read as a ColorInfo.
		/// </summary>
		private const uint kHairColorTypeID = 103965146u;

		/// <summary>
		/// Filled only by the Instance getter; the constructor and the static Show methods do not
		/// set it.
		/// </summary>
		private static CustomizeBabyDNAModel sSingleton;

		/// <summary>
		/// Set by SetUpSim; it must be set before any method that calls SimDescription.Find.
		/// </summary>
		private ulong mSimID;

		/// <summary>
		/// Cleared only by RefreshSelection; while it is false, FindCurrentAdvancedColorPresetIndex
		/// returns -1.
		/// </summary>
		private bool mIsAdvancedHairColorSet;

		/// <summary>
		/// Working copy of the UI choices; the Get methods return its fields as last stored, not
		/// values read back from the pregnancy.
		/// </summary>
		private BabyCustomizeData mCurrentBabyCustomizeData;

		/// <summary>
		/// Created on first read and reused by every later read.
		/// </summary>
		public static CustomizeBabyDNAModel Instance
		{
			get
			{
				if (CustomizeBabyDNAModel.sSingleton == null)
				{
					CustomizeBabyDNAModel.sSingleton = new CustomizeBabyDNAModel();
				}
				return CustomizeBabyDNAModel.sSingleton;
			}
		}

		public CustomizeBabyDNAModel()
		{
		}

		/// <summary>
		/// Reads the preset from the Sim's pregnancy, not from the working data, so unsaved UI
		/// choices do not affect it.
		/// </summary>
		public CASPartPreset GetEyeColorPreset()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			return simDescription.Pregnancy.GetCustomizedBabyEyeColorPartPreset();
		}

		public void SetUpSim(ulong simID)
		{
			mSimID = simID;
		}

		/// <summary>
		/// Copies exactly the first four entries, so a list with fewer than four throws and extra
		/// entries are ignored; the flag is set before the copy.
		/// </summary>
		public void SetUpAdvancedHairColor(List<Color> advancedHairColors)
		{
			mIsAdvancedHairColorSet = true;
			mCurrentBabyCustomizeData.HairColor = new Color[4];
			for (int i = 0; i < 4; i++)
			{
				mCurrentBabyCustomizeData.HairColor[i] = advancedHairColors[i];
			}
		}

		/// <summary>
		/// Once the flag is cleared, the next SetCurrnetCustomizedBabyUIData or
		/// SetCustomizedBabyData can overwrite HairColor again.
		/// </summary>
		public void RefreshSelection()
		{
			mIsAdvancedHairColorSet = false;
		}

		public bool HasCustomizedColorBeenSet()
		{
			return mIsAdvancedHairColorSet;
		}

		/// <summary>
		/// Updates only the working data; nothing reaches the pregnancy until SetCustomizedBabyData
		/// runs.
		/// </summary>
		public void SetCurrnetCustomizedBabyUIData(CASAgeGenderFlags gender, Color[] hairColor, CASPartPreset eyeColorPartPreset, List<ITraitEntryInfo> currentTraits)
		{
			mCurrentBabyCustomizeData.Gender = gender;
			mCurrentBabyCustomizeData.EyeColorPreset = eyeColorPartPreset;
			mCurrentBabyCustomizeData.CurrentTraits = currentTraits;
			if (!mIsAdvancedHairColorSet)
			{
				mCurrentBabyCustomizeData.HairColor = hairColor;
			}
		}

		public CASAgeGenderFlags GetBabyGender()
		{
			return mCurrentBabyCustomizeData.Gender;
		}

		public Color[] GetBabyHairColor()
		{
			return mCurrentBabyCustomizeData.HairColor;
		}

		public CASPartPreset GetBabyEyeColor()
		{
			return mCurrentBabyCustomizeData.EyeColorPreset;
		}

		public List<ITraitEntryInfo> GetBabyTraits()
		{
			return mCurrentBabyCustomizeData.CurrentTraits;
		}

		public BabyCustomizeData GetCurrentBabyCustomizeUIData()
		{
			return mCurrentBabyCustomizeData;
		}

		/// <summary>
		/// Returns the first Eye part of the Sim's first Everyday outfit, or default(CASPart) when
		/// there is no outfit or no eye part.
		/// </summary>
		public CASPart GetEyePart()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			CASPart result = default(CASPart);
			SimOutfit outfit = simDescription.GetOutfit(OutfitCategories.Everyday, 0);
			if (outfit != null)
			{
				CASPart[] parts = outfit.Parts;
				foreach (CASPart cASPart in parts)
				{
					if (cASPart.BodyType == BodyTypes.Eye)
					{
						result = cASPart;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Copies the pregnancy's customized traits into a new list, so callers can edit the result
		/// without changing the pregnancy's collection; returns null when the Sim is not found.
		/// </summary>
		public List<ITraitEntryInfo> GetCurrentTraits()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			List<ITraitEntryInfo> list = null;
			if (simDescription != null)
			{
				list = new List<ITraitEntryInfo>(simDescription.Pregnancy.GetCustomizedBabyTraits().Count);
				foreach (ITraitEntryInfo customizedBabyTrait in simDescription.Pregnancy.GetCustomizedBabyTraits())
				{
					list.Add(customizedBabyTrait);
				}
			}
			return list;
		}

		/// <summary>
		/// The list is created inside the loop, so an empty dictionary yields null instead of an
		/// empty list; a trait is kept only if it is valid for the given availability flags and its
		/// product is installed.
		/// </summary>
		public IEnumerable<ITraitEntryInfo> GetDictionaryTraits()
		{
			List<ITraitEntryInfo> list = null;
			CASAGSAvailabilityFlags cASAGSAvailabilityFlags = (CASAGSAvailabilityFlags)1L;
			foreach (Trait dictionaryTrait in TraitManager.GetDictionaryTraits)
			{
				if (list == null)
				{
					list = new List<ITraitEntryInfo>();
				}
				if (dictionaryTrait.TraitValidForAgeSpecies(cASAGSAvailabilityFlags) && GameUtils.IsInstalled(dictionaryTrait.ProductVersion))
				{
					list.Add(dictionaryTrait);
				}
			}
			return list;
		}

		/// <summary>
		/// Draws random traits and removes each one so it is never drawn twice; a trait counts only
		/// if it is visible, valid for a human baby and accepted by AddElement, which can refuse
		/// it; the loop stops at two accepted or when candidates run out, so the result can hold
		/// fewer than two.
		/// </summary>
		public List<ITraitEntryInfo> GetRandomTraits()
		{
			int num = 2;
			TraitManager traitManager = new TraitManager();
			List<Trait> list = new List<Trait>();
			foreach (Trait dictionaryTrait in TraitManager.GetDictionaryTraits)
			{
				list.Add(dictionaryTrait);
			}
			CASAGSAvailabilityFlags currentSimTraitAgeGenderFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(CASAgeGenderFlags.Baby | CASAgeGenderFlags.Human);
			int i = 0;
			while (i < num && list.Count > 0)
			{
				Trait randomObjectFromList = RandomUtil.GetRandomObjectFromList(list);
				if (randomObjectFromList.IsVisible && randomObjectFromList.TraitValidForAgeSpecies(currentSimTraitAgeGenderFlags) && traitManager.AddElement((TraitNames)randomObjectFromList.TraitGuid))
				{
					i++;
				}
				list.Remove(randomObjectFromList);
			}
			List<ITraitEntryInfo> list2 = new List<ITraitEntryInfo>();
			ICollection<Trait> list3 = traitManager.List;
			foreach(var listForeach in list3)
			{
				list2.Add(listForeach);
			}
			return list2;
		}

		/// <summary>
		/// Any gender other than Male, including an unset value, counts as female.
		/// </summary>
		public bool IsFemale()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			if (simDescription.Pregnancy.GetCustomizedBabyGender() == CASAgeGenderFlags.Male)
			{
				return false;
			}
			return true;
		}

		public ISimDescription GetSimDescription()
		{
			return SimDescription.Find(mSimID);
		}

		/// <summary>
		/// Returns the index, in KeySearch order, of the first preset whose four colors all equal
		/// the pregnancy's saved hair colors, for example 2 when the third resource matches;
		/// returns -1 when the baby is not customized or nothing matches.
		/// </summary>
		public int FindCurrentHairColorPresetIndex()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			Color[] array = new Color[4];
			if (!simDescription.Pregnancy.IsBabyCustomized())
			{
				return -1;
			}
			simDescription.Pregnancy.GetCustomizedBabyHairColor(ref array);
			int num = 0;
			foreach(var resourceKey in new KeySearch(kHairColorTypeID))
			{
				ColorInfo colorInfo = ColorInfoAccess.GetColorInfo(resourceKey);
				if (colorInfo.Colors[0] == array[0] && colorInfo.Colors[1] == array[1] && colorInfo.Colors[2] == array[2] && colorInfo.Colors[3] == array[3])
				{
					return num;
				}
				num++;
			}
			return -1;
		}

		/// <summary>
		/// Runs the same search against the working HairColor, and only while advanced hair colors
		/// are set.
		/// </summary>
		public int FindCurrentAdvancedColorPresetIndex()
		{
			if (!mIsAdvancedHairColorSet)
			{
				return -1;
			}
			if (mCurrentBabyCustomizeData.HairColor != null)
			{
				int num = 0;
				foreach(var resourceKey in new KeySearch(kHairColorTypeID))
				{
					ColorInfo colorInfo = ColorInfoAccess.GetColorInfo(resourceKey);
					if (colorInfo.Colors[0] == mCurrentBabyCustomizeData.HairColor[0] && colorInfo.Colors[1] == mCurrentBabyCustomizeData.HairColor[1] && colorInfo.Colors[2] == mCurrentBabyCustomizeData.HairColor[2] && colorInfo.Colors[3] == mCurrentBabyCustomizeData.HairColor[3])
					{
						return num;
					}
					num++;
				}
			}
			return -1;
		}

		/// <summary>
		/// A non-null list must hold at least four colors; null returns -1.
		/// </summary>
		public int FindCurrentHairColorPresetIndex(List<Color> colors)
		{
			if (colors != null)
			{
				int num = 0;
				foreach(var resourceKey in new KeySearch(kHairColorTypeID))
				{
					ColorInfo colorInfo = ColorInfoAccess.GetColorInfo(resourceKey);
					if (colorInfo.Colors[0] == colors[0] && colorInfo.Colors[1] == colors[1] && colorInfo.Colors[2] == colors[2] && colorInfo.Colors[3] == colors[3])
					{
						return num;
					}
					num++;
				}
			}
			return -1;
		}

		/// <summary>
		/// The working data is updated and flagged as customized first, and then the whole data is
		/// passed to the pregnancy; while advanced colors are set, the hairColor argument is
		/// ignored.
		/// </summary>
		public void SetCustomizedBabyData(CASAgeGenderFlags gender, Color[] hairColor, CASPartPreset eyeColorPartPreset, List<ITraitEntryInfo> currentTraits)
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			mCurrentBabyCustomizeData.IsBabyCustomized = true;
			mCurrentBabyCustomizeData.Gender = gender;
			mCurrentBabyCustomizeData.EyeColorPreset = eyeColorPartPreset;
			mCurrentBabyCustomizeData.CurrentTraits = currentTraits;
			if (!mIsAdvancedHairColorSet)
			{
				mCurrentBabyCustomizeData.HairColor = hairColor;
			}
			simDescription.Pregnancy.SetCustomizedBabydata(mCurrentBabyCustomizeData);
		}

		/// <summary>
		/// Clears the output list and then adds each id's dictionary trait in input order, with no
		/// check on the lookup result.
		/// </summary>
		public void GetTraitsFromTraitID(List<ulong> inTraitID, ref List<ITraitEntryInfo> outCurrentTraits)
		{
			outCurrentTraits.Clear();
			foreach(var traitId in inTraitID)
			{
				Trait traitFromDictionary = TraitManager.GetTraitFromDictionary((TraitNames)traitId);
				outCurrentTraits.Add(traitFromDictionary);
			}
		}

		public bool IsBabyAlreadyCustomized()
		{
			SimDescription simDescription = SimDescription.Find(mSimID);
			return simDescription.Pregnancy.IsBabyCustomized();
		}

		/// <summary>
		/// Opens the dialog with true as its second argument and ignores the result.
		/// </summary>
		public static void ShowCustomizeBabyDNAUIDialog(Sim actor)
		{
			new CustomizeBabyDNAModel();
			CustomizeBabyDNAUI.Show(actor.SimDescription.SimDescriptionId, true);
		}

		/// <summary>
		/// Same as above but passes false and returns whatever Show returns.
		/// </summary>
		public static bool ShowCreateCustomizeBabyDNAUIDialog(Sim actor)
		{
			new CustomizeBabyDNAModel();
			return CustomizeBabyDNAUI.Show(actor.SimDescription.SimDescriptionId, false);
		}
	}
}
