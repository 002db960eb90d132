/*
 * Holds the fixed definition of one trait chip: its localized name and description keys, model and
 * icon names, build level, install and sell values, up to three crafting components, and the
 * skills and motives it gives a robot. The constructor parses each component string into one of
 * three slots. It then looks the chip up in two static tables, which are filled on the first
 * construction and shared by all instances. Every component method walks the same three slots in
 * order: some build thumbnails and localized names for display, one checks a Sim's own and shared
 * household inventories for enough free items, and one takes those items out. The static
 * GetThumbnailKey fetches an instance from TraitChipManager by chip name.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable(false)]
	public class TraitChipStaticData : IHasGuid<TraitChipName>
	{
		protected TraitChipName mTraitChipName;
		protected TraitChipType mTraitChipType;
		protected TraitNames mHiddenTraitName;
		/// <summary>
		/// Full string-table keys: the constructor prefixes the short keys it receives with the
		/// trait chip table path.
		/// </summary>
		protected string mTraitChipNameKey;
		protected string mTraitChipDescKey;
		protected string mMedatorName;
		protected string mIconName;
		protected int mLevelToCreate;

		protected int mInstalledValue;

		/// <summary>
		/// Three component slots, always indexed 0 to 2. A slot left Undefined is skipped by the
		/// display and removal methods and reported as unavailable.
		/// </summary>
		protected TraitChipCompnent[] mComponents = new TraitChipCompnent[3];

		/// <summary>
		/// Shared tables keyed by chip name, filled once by SetupRobotSkills and SetupRobotMotives.
		/// Chips not listed have no entry.
		/// </summary>
		private static Dictionary<TraitChipName, SkillNames[]> sRobotSkills = new Dictionary<TraitChipName, SkillNames[]>();
		private static Dictionary<TraitChipName, CommodityKind[]> sRobotMotives = new Dictionary<TraitChipName, CommodityKind[]>();
		/// <summary>
		/// Per-instance references to the arrays in the shared tables, or null when the chip has no
		/// entry.
		/// </summary>
		protected SkillNames[] mRobotSkills;
		protected CommodityKind[] mRobotMotives;

		protected int mSellValue;

		#region Accessors
		public TraitChipName TraitChipName
		{
			get { return mTraitChipName; }
		}
		public TraitChipType TraitChipType
		{
			get { return mTraitChipType; }
		}
		public string TraitChipNameKey
		{
			get { return mTraitChipNameKey; }
		}
		public string TraitChipDescKey
		{
			get { return mTraitChipDescKey; }
		}
		public int LevelToCreate
		{
			get { return mLevelToCreate; }
		}
		public string MedatorName
		{
			get { return mMedatorName; }
		}
		public string IconName
		{
			get { return mIconName; }
		}
		public TraitNames HiddenTraitName
		{
			get { return mHiddenTraitName; }
		}
		public int InstalledValue
		{
			get { return mInstalledValue; }
		}
		public int SellValue
		{
			get { return mSellValue; }
		}
		public SkillNames[] RobotSkills
		{
			get { return mRobotSkills; }
		}
		public CommodityKind[] RobotMotives
		{
			get { return mRobotMotives; }
		}
		#endregion

		/// <summary>
		/// Component strings use the form Type:Name:Count, and the literal "none" leaves a slot
		/// empty.
		/// </summary>
		public TraitChipStaticData(TraitChipName traitChipName, TraitChipType traitChipType, TraitNames hiddenTraitName, string traitChipNameKey, string traitChipDescKey, string medatorName, string iconName, int levelToCreate, string componentString1, string componentString2, string componentString3, int installedValue, int sellValue)
		{
			mTraitChipName = traitChipName;
			mTraitChipType = traitChipType;
			mHiddenTraitName = hiddenTraitName;
			mTraitChipNameKey = "Gameplay/Excel/EP11/TraitChips/TraitChips:" + traitChipNameKey;
			mTraitChipDescKey = "Gameplay/Excel/EP11/TraitChips/TraitChips:" + traitChipDescKey;
			mMedatorName = medatorName;
			mIconName = iconName;
			mLevelToCreate = levelToCreate;

			// Every slot starts Undefined, so a "none" slot, or one whose string cannot be split,
			// is ignored by the switch statements later.
			mComponents[0].mType = TraitChipComponentType.Undefined;
			mComponents[1].mType = TraitChipComponentType.Undefined;
			mComponents[2].mType = TraitChipComponentType.Undefined;
			if (componentString1 != "none")
			{
				ParseTraitComponent(0, componentString1);
			}
			if (componentString2 != "none")
			{
				ParseTraitComponent(1, componentString2);
			}
			if (componentString3 != "none")
			{
				ParseTraitComponent(2, componentString3);
			}
			mInstalledValue = installedValue;
			mSellValue = sellValue;

			// The table is filled before the lookup, so even the first chip built sees every
			// entry. TryGetValue leaves mRobotSkills null for chips without skills, such as
			// Cleaner.
			SetupRobotSkills();
			sRobotSkills.TryGetValue(mTraitChipName, out mRobotSkills);

			// Motives follow the same pattern; for example, Friendly gets two motives, Social and
			// its own bot motive.
			SetupRobotMotives();
			sRobotMotives.TryGetValue(mTraitChipName, out mRobotMotives);
		}

		/// <summary>
		/// Fills the skill table only while it is empty, so it runs once however many chips are
		/// built. Musician maps to five instrument skills, and each other listed chip maps to one.
		/// </summary>
		private static void SetupRobotSkills()
		{
			if (sRobotSkills.Count == 0)
			{
				sRobotSkills[TraitChipName.ArtisticAlgorithms] = new SkillNames[] {SkillNames.Painting};
				sRobotSkills[TraitChipName.Chef] = new SkillNames[] {SkillNames.Cooking};
				sRobotSkills[TraitChipName.Gardener] = new SkillNames[] {SkillNames.Gardening};
				sRobotSkills[TraitChipName.HandiBot] = new SkillNames[] {SkillNames.Handiness};
				sRobotSkills[TraitChipName.Musician] = new SkillNames[] { SkillNames.LaserHarp, SkillNames.Guitar, SkillNames.BassGuitar, SkillNames.Drums, SkillNames.Piano};
				sRobotSkills[TraitChipName.FisherBot] = new SkillNames[] {SkillNames.Fishing};
			} 
		}

		/// <summary>
		/// Fills the motive table once, under the same empty check. Several personality chips pair
		/// their own bot motive with Social, and Sentience also adds Fun.
		/// </summary>
		private static void SetupRobotMotives()
		{
			if (sRobotMotives.Count == 0)
			{
				sRobotMotives[TraitChipName.Gardener] = new CommodityKind[] { CommodityKind.ServoBotGardner };
				sRobotMotives[TraitChipName.HandiBot] = new CommodityKind[] { CommodityKind.ServoBotHandiBot };
				sRobotMotives[TraitChipName.Musician] = new CommodityKind[] { CommodityKind.ServoBotMusician };
				sRobotMotives[TraitChipName.FisherBot] = new CommodityKind[] { CommodityKind.ServoBotFisher };
				sRobotMotives[TraitChipName.Cleaner] = new CommodityKind[] { CommodityKind.ServoBotCleaner };
				sRobotMotives[TraitChipName.Friendly] = new CommodityKind[] { CommodityKind.Social, CommodityKind.ServoBotFriendly };
				sRobotMotives[TraitChipName.RoboNanny] = new CommodityKind[] { CommodityKind.ServoBotNanny };
				sRobotMotives[TraitChipName.Sentience] = new CommodityKind[] { CommodityKind.ServoBotSentience, CommodityKind.Social, CommodityKind.Fun };
				sRobotMotives[TraitChipName.HumanEmotion] = new CommodityKind[] { CommodityKind.Social, CommodityKind.ServoBotEmotion };
				sRobotMotives[TraitChipName.Evil] = new CommodityKind[] { CommodityKind.ServoBotEvil, CommodityKind.Social };
				sRobotMotives[TraitChipName.CapacityToLove] = new CommodityKind[] { CommodityKind.Social, CommodityKind.ServoBotLove };
				sRobotMotives[TraitChipName.MoodAdjuster] = new CommodityKind[] { CommodityKind.Social, CommodityKind.ServoBotMoodAdjuster };
				sRobotMotives[TraitChipName.Humor] = new CommodityKind[] { CommodityKind.Social, CommodityKind.ServoBotHumor };
				sRobotMotives[TraitChipName.FearOfHumans] = new CommodityKind[] { CommodityKind.ServobotAfraidOfHumans };
				sRobotMotives[TraitChipName.Chef] = new CommodityKind[] { CommodityKind.ServoBotChef };
				sRobotMotives[TraitChipName.ArtisticAlgorithms] = new CommodityKind[] { CommodityKind.ServoBotPainter };
				sRobotMotives[TraitChipName.AbilityToLearn] = new CommodityKind[] { CommodityKind.ServobotAbilityToLearn };
			}
		}
		
		/// <summary>
		/// Parses one Type:Name:Count string into the slot at index. For example, "Metal:Iron:2"
		/// gives type Metal, name Iron and count 2, while "Gem" alone gives type Gem, name "Any"
		/// and count 1. A type that does not parse becomes Undefined.
		/// </summary>
		private void ParseTraitComponent(int index, string componentString)
		{
			string[] elements;
			if (ParserFunctions.ParseDelimitedString(componentString, ':', out elements, true) && elements.Length > 0)
			{
				ParserFunctions.TryParseEnum<TraitChipComponentType>(elements[0], out mComponents[index].mType, TraitChipComponentType.Undefined);
				if (elements.Length > 1)
				{
					mComponents[index].mName = elements[1];
					// Crystal slots also store a charge type. "Any" maps to Neutral, and Neutral
					// is also the default passed when the name does not parse as a charge type.
					if (mComponents[index].mType == TraitChipComponentType.Crystal)
					{
						if (mComponents[index].mName == "Any")
						{
							mComponents[index].mCrystalChargeType = CrystalPlant.ChargeTypes.Neutral;
						}
						else
						{
							ParserFunctions.TryParseEnum<CrystalPlant.ChargeTypes>(elements[1], out mComponents[index].mCrystalChargeType, CrystalPlant.ChargeTypes.Neutral);
						}
					}
				}
				else 
				{
					mComponents[index].mName = "Any";
				}
				if (elements.Length > 2)
				{
					// The default of 1 is passed here for a count that does not parse.
					mComponents[index].mCount = ParserFunctions.ParseUInt(elements[2], 1);
				}
				else
				{
					mComponents[index].mCount = 1;
				}
			}
		}

		/// <summary>
		/// Looks the chip up by name and asks it for a medium thumbnail. It assumes the manager
		/// returns an element for type.
		/// </summary>
		public static ThumbnailKey GetThumbnailKey(TraitChipName type)
		{
			TraitChipStaticData traitChipStaticData = TraitChipManager.GetStaticElement(type);
			return traitChipStaticData.GetThumbnailKey(ThumbnailSize.Medium);
		}

		/// <summary>
		/// Builds the key from the chip's model name under the EP11 product, at medium size.
		/// </summary>
		public ThumbnailKey GetThumbnailKey(Sims3.SimIFace.ThumbnailSize size)
		{
			return new ThumbnailKey(UIUtils.GetModelResourceKey(mMedatorName, ProductVersion.EP11), ThumbnailSize.Medium);
		}

		/// <summary>
		/// Returns one thumbnail per slot of a handled type, in slot order; Undefined slots add
		/// nothing. For "Any", a fixed item is shown: Iron for metal, Diamond for gem,
		/// TribbleNanite for nanite and the small blank chip for chips.
		/// </summary>
		public List<ThumbnailKey> GetComponentThumbnailKeys(ThumbnailSize size)
		{
			List<ThumbnailKey> keys = new List<ThumbnailKey>(); ;
			for (int i = 0; i < 3; i++)
			{
				switch (mComponents[i].mType)
				{
					case TraitChipComponentType.Metal:
						{
							MetalData metalData = null;
							if (mComponents[i].mName == "Any")
							{
								metalData = RockGemMetalBase.GetRockGemMetalData("Iron") as MetalData;
							}
							else
							{
								metalData = RockGemMetalBase.GetRockGemMetalData(mComponents[i].mName) as MetalData;
							}
							// A name with no matching data still adds the invalid key, so the slot
							// keeps its place in the list.
							if (metalData != null)
							{
								keys.Add(metalData.GetThumbnailKey(size, true, false));
							}
							else
							{
								keys.Add(ThumbnailKey.kInvalidThumbnailKey);
							}
							break;
						}
					case TraitChipComponentType.Gem:
						{
							GemData gemData = null;
							if (mComponents[i].mName == "Any")
							{
								gemData = RockGemMetalBase.GetRockGemMetalData("Diamond") as GemData;
							}
							else
							{
								gemData = RockGemMetalBase.GetRockGemMetalData(mComponents[i].mName) as GemData;
							}
							if (gemData != null)
							{
								keys.Add(gemData.GetThumbnailKey(size, string.Empty, string.Empty));
							}
							else
							{
								keys.Add(ThumbnailKey.kInvalidThumbnailKey);
							}
							break;
						}
					case TraitChipComponentType.Nanite:
						{
							NaniteData naniteData = null;
							if (mComponents[i].mName == "Any")
							{
								naniteData = NaniteData.GetNaniteData("TribbleNanite");
							}
							else
							{
								naniteData = NaniteData.GetNaniteData(mComponents[i].mName);
							}
							if (naniteData != null)
							{
								keys.Add(naniteData.GetThumbnailKey(size));
							}
							else
							{
								keys.Add(ThumbnailKey.kInvalidThumbnailKey);
							}
							break;
						}
					case TraitChipComponentType.Crystal:
						{
							// Every crystal slot uses the same crystal flower model, whatever its
							// name or charge.
							keys.Add(new ThumbnailKey(UIUtils.GetModelResourceKey("crystalFlower", ProductVersion.EP11), ThumbnailSize.Medium));
							break;
						}
					case TraitChipComponentType.Chip:
						{
							if (mComponents[i].mName == "Any")
							{
								keys.Add(new ThumbnailKey(UIUtils.GetModelResourceKey("chipBlankSmall", ProductVersion.EP11), ThumbnailSize.Medium));
							}
							else
							{
								// A specific chip name is used directly as the model name.
								keys.Add(new ThumbnailKey(UIUtils.GetModelResourceKey(mComponents[i].mName, ProductVersion.EP11), ThumbnailSize.Medium));
							}
							break;
						}
				}
			}
			return keys;
		}

		/// <summary>
		/// Returns localized names for handled slots in slot order. Unlike the thumbnails, a metal,
		/// gem or nanite whose data cannot be found adds no entry, so this list can be shorter than
		/// the thumbnail list.
		/// </summary>
		public List<string> GetComponentLocalizedNames()
		{
			List<string> names = new List<string>(); ;
			for (int i = 0; i < 3; i++)
			{
				switch (mComponents[i].mType)
				{
					case TraitChipComponentType.Metal:
						{
							if (mComponents[i].mName == "Any")
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:AnyMetal"));
							}
							else
							{
								MetalData metalData = RockGemMetalBase.GetRockGemMetalData(mComponents[i].mName) as MetalData;
								if (metalData != null)
								{
									names.Add(metalData.GetLocalizedName(false, false));
								}
							}
							break;
						}
					case TraitChipComponentType.Gem:
						{
							if (mComponents[i].mName == "Any")
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:AnyGemOrGemPowder"));
							}
							else
							{
								GemData gemData = RockGemMetalBase.GetRockGemMetalData(mComponents[i].mName) as GemData;
								if (gemData != null)
								{
									names.Add(gemData.GetLocalizedName(string.Empty, false));
								}
							}
							break;
						}
					case TraitChipComponentType.Nanite:
						{
							if (mComponents[i].mName == "Any")
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:AnyNanite"));
							}
							else
							{
								InsectData insectData = NaniteData.GetNaniteData(mComponents[i].mName);
								if (insectData != null)
								{
									// The insect's own localized name is inserted into the nanite
									// format string.
									string naniteString = Localization.LocalizeString("Gameplay/Excel/Insects/Nanites:NaniteString", insectData.GetLocalizedName());
									names.Add(naniteString);
									
								}
							} 
							break;
						}
					case TraitChipComponentType.Crystal:
						{
							if (mComponents[i].mName == "Any")
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:AnyCrystal"));
							}
							else
							{
								// A named crystal is looked up as a key in the component string
								// table, for example Components: followed by its name.
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:" + mComponents[i].mName));
							}
							break;
						}
					case TraitChipComponentType.Chip:
						{
							if (mComponents[i].mName == "Any")
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:AnyBlankChip"));
							}
							else
							{
								names.Add(Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/Components:" + mComponents[i].mName));
							}
							break;
						}
				}
			}
			return names;
		}

		/// <summary>
		/// Returns one flag per slot, always three entries in slot order, with Undefined and Totem
		/// slots false. A flag is true when the Sim's own inventory and the household's shared
		/// inventory together hold at least the slot's count of items not in use.
		/// </summary>
		public List<bool> GetComponentAvailablity(Sim sim)
		{
			List<bool> availablity = new List<bool>();
			for (int i = 0; i < 3; i++)
			{
				switch (mComponents[i].mType) 
				{
					case TraitChipComponentType.Metal:
						{
							availablity.Add(HasComponent(sim, AlchemyRecipe.AlchemyIngredientType.Metal, mComponents[i].mName, mComponents[i].mCount, typeof(RockGemMetalBase)));
							break;
						}
					case TraitChipComponentType.Gem:
						{
							availablity.Add(HasComponent(sim, AlchemyRecipe.AlchemyIngredientType.Gem, mComponents[i].mName, mComponents[i].mCount, typeof(RockGemMetalBase)));
							break;
						}
					case TraitChipComponentType.Nanite:
						{
							availablity.Add(HasComponent(sim, AlchemyRecipe.AlchemyIngredientType.Insect, mComponents[i].mName, mComponents[i].mCount, typeof(ITerrarium)));
							break;
						}
					case TraitChipComponentType.Crystal:
						{
							// For "Any" crystals the charge is ignored and every crystal flower
							// counts.
							if (mComponents[i].mName == "Any")
							{
								// This overload returns a raw count, so the comparison with the
								// slot count is made here.
								uint count = HasComponent(sim, mComponents[i].mCount, typeof(CrystalFlower));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
								}
								else
								{
									availablity.Add(false);
								}
							}
							else
							{
								availablity.Add(HasComponent(sim, mComponents[i].mCount, mComponents[i].mCrystalChargeType));
							}
							break;
						}
					case TraitChipComponentType.Chip:
						{
							// An "Any" chip slot accepts blank chips of every size. Counts add up
							// small, then medium, then large, stopping once the total reaches the
							// slot count. With a count of 3, one small and two medium chips give 1
							// and then 3, so the slot is available.
							if (mComponents[i].mName == "Any")
							{
								uint count = HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankSmall));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
									break;
								}

								count += HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankMedium));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
									break;
								}

								count += HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankLarge));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
									break;
								}

								availablity.Add(false);
							}
							else if (mComponents[i].mName == "chipBlankSmall")
							{
								uint count = HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankSmall));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
								}
								else
								{
									availablity.Add(false);
								}
							}
							else if (mComponents[i].mName == "chipBlankMedium")
							{
								uint count = HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankMedium));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
								}
								else
								{
									availablity.Add(false);
								}
							}
							else
							{
								// Any chip name other than the two small and medium names is
								// checked as a large blank chip.
								uint count = HasComponent(sim, mComponents[i].mCount, typeof(ChipBlankLarge));
								if (count >= mComponents[i].mCount)
								{
									availablity.Add(true);
								}
								else
								{
									availablity.Add(false);
								}
							}
							break;
						}
					case TraitChipComponentType.Totem:
						{
							availablity.Add(false);
							break;
						}
					default:
						{
							availablity.Add(false);
							break;
						}
				}
					
			}
			return availablity;
		}

		/// <summary>
		/// Counts of defined slots only, in slot order. For example, slots Metal:Iron:2, none and
		/// Chip give [2, 1].
		/// </summary>
		public List<uint> GetComponentCounts()
		{
			List<uint> counts = new List<uint>();
			for (int i = 0; i < 3; i++)
			{
				if (mComponents[i].mType != TraitChipComponentType.Undefined)
				{
					counts.Add(mComponents[i].mCount);
				}
			}
			return counts;
		}

		/// <summary>
		/// Takes each slot's items from the Sim's inventory first, then from the shared household
		/// inventory. It does not check availability itself, so when items run short it removes
		/// what it finds.
		/// </summary>
		public void RemoveComponentsFromInventory(Sim sim)
		{
			for (int i = 0; i < 3; i++)
			{
				switch (mComponents[i].mType) 
				{
					case TraitChipComponentType.Metal:
						{
							RemoveComponent(sim, AlchemyRecipe.AlchemyIngredientType.Metal, mComponents[i].mName, mComponents[i].mCount, typeof(RockGemMetalBase));
							break;
						}
					case TraitChipComponentType.Gem:
						{
							RemoveComponent(sim, AlchemyRecipe.AlchemyIngredientType.Gem, mComponents[i].mName, mComponents[i].mCount, typeof(RockGemMetalBase));
							break;
						}
					case TraitChipComponentType.Nanite:
						{
							RemoveComponent(sim, AlchemyRecipe.AlchemyIngredientType.Insect, mComponents[i].mName, mComponents[i].mCount, typeof(ITerrarium));
							break;
						}
					case TraitChipComponentType.Crystal:
						{
							if (mComponents[i].mName == "Any")
							{
								RemoveComponent(sim, mComponents[i].mCount, typeof(CrystalFlower));
							}
							else
							{
								RemoveComponent(sim, mComponents[i].mCount, mComponents[i].mCrystalChargeType);
							}
							break;
						}
					case TraitChipComponentType.Chip:
						{
							// For "Any" chips the smaller sizes go first: small chips up to the
							// count, then medium chips for the remainder, then large. With a count
							// of 3 and one small chip, it removes 1 small chip and then asks for 2
							// medium.
							if (mComponents[i].mName == "Any")
							{
								uint count = RemoveComponent(sim, mComponents[i].mCount, typeof(ChipBlankSmall));
								if (count < mComponents[i].mCount)
								{
									// Requesting count minus the number already removed keeps the
									// total across sizes at the slot's count.
									count += RemoveComponent(sim, mComponents[i].mCount - count, typeof(ChipBlankMedium));
									if (count < mComponents[i].mCount)
									{
										RemoveComponent(sim, mComponents[i].mCount - count, typeof(ChipBlankLarge));
									}
								}
							}
							else if (mComponents[i].mName == "chipBlankSmall")
							{
								RemoveComponent(sim, mComponents[i].mCount, typeof(ChipBlankSmall));
							}
							else if (mComponents[i].mName == "chipBlankMedium")
							{
								RemoveComponent(sim, mComponents[i].mCount, typeof(ChipBlankMedium));
							}
							else
							{
								// Any chip name other than the two small and medium names is
								// removed as a large blank chip.
								RemoveComponent(sim, mComponents[i].mCount, typeof(ChipBlankLarge));
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Counts matching alchemy ingredients not in use, first in the Sim's inventory and then in
		/// the shared inventory, and returns true as soon as the running total reaches count. An
		/// item must match the ingredient type and, unless name is "Any", the ingredient type name.
		/// The shared inventory is skipped when the household or its inventory is null.
		/// </summary>
		private bool HasComponent(Sim sim, AlchemyRecipe.AlchemyIngredientType type, string name, uint count, Type componentType)
		{
			uint ingredientAmount = 0;
			bool any = false;
			if (name == "Any")
			{
				any = true;
			}

			// componentType narrows the search to an object class, RockGemMetalBase for metals and
			// gems or ITerrarium for nanites. The ingredient type check then tells metal from gem.
			List<InventoryItem> list = sim.Inventory.FindItemListNotInUse(componentType, null, null);
			for (int i = 0; i < list.Count; i++)
			{
				IAlchemyIngredient testItem = list[i].Object as IAlchemyIngredient;
				if (testItem != null)
				{
					if (testItem.AlchemyIngredientType == type)
					{
						if (any || testItem.IngredientTypeName == name)
						{
							ingredientAmount++;
							if (ingredientAmount >= count)
							{
								return true;
							}
						}
					}
				}
			}

			if (sim.Household != null && sim.Household.SharedFamilyInventory != null && sim.Household.SharedFamilyInventory.Inventory != null)
			{
				list = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(componentType, null, null);
				for (int i = 0; i < list.Count; i++)
				{
					IAlchemyIngredient testItem = list[i].Object as IAlchemyIngredient;
					if (testItem != null)
					{
						if (testItem.AlchemyIngredientType == type)
						{
							if (any || testItem.IngredientTypeName == name)
							{
								ingredientAmount++;
								if (ingredientAmount >= count)
								{
									return true;
								}
							}
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Returns how many items of componentType are free across both inventories. The shared
		/// inventory is skipped once the Sim's own already reaches count. The result can exceed
		/// count, so callers compare it with count themselves.
		/// </summary>
		private uint HasComponent(Sim sim, uint count, Type componentType)
		{
			uint total = 0;
			List<InventoryItem> list = sim.Inventory.FindItemListNotInUse(componentType, null, null);
			total += (uint)list.Count;
			if (total >= count)
			{
				return total;
			}
			list = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(componentType, null, null);
			total += (uint)list.Count;
				
			return total;
		}

		/// <summary>
		/// Works like the ingredient check, but matches crystal flowers by charge type and returns
		/// true once count is reached.
		/// </summary>
		private bool HasComponent(Sim sim, uint count, CrystalPlant.ChargeTypes chargeType)
		{
			uint crystalAmount = 0;
			List<InventoryItem> list = sim.Inventory.FindItemListNotInUse(typeof(CrystalFlower), null, null);
			for (int i = 0; i < list.Count; i++)
			{
				CrystalFlower flower = list[i].Object as CrystalFlower;
				if (flower != null)
				{
					if (flower.ChargeType == chargeType)
					{
						crystalAmount++;
						if (crystalAmount >= count)
						{
							return true;
						}
					}
				}
			}

			list = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(typeof(CrystalFlower), null, null);
			for (int i = 0; i < list.Count; i++)
			{
				CrystalFlower flower = list[i].Object as CrystalFlower;
				if (flower != null)
				{
					if (flower.ChargeType == chargeType)
					{
						crystalAmount++;
						if (crystalAmount >= count)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Removes count matching ingredients. With "Any", each unit gets its own search: it takes
		/// the lowest-cost matching item from the Sim's inventory, and looks in the shared
		/// inventory only when the Sim has none.
		/// </summary>
		private void RemoveComponent(Sim sim, AlchemyRecipe.AlchemyIngredientType type, string name, uint count, Type componentType)
		{
			if (name == "Any")
			{
				for (int counter = 0; counter < count; counter++)
				{
					InventoryItem itemToRemove = null;
					// Starting cost ceiling: any matching item cheaper than this replaces the
					// current pick.
					int itemCost = 9999999;
					List<InventoryItem> list = sim.Inventory.FindItemListNotInUse(componentType, null, null);
					for (int i = 0; i < list.Count; i++)
					{
						IAlchemyIngredient testItem = list[i].Object as IAlchemyIngredient;
						if (testItem != null)
						{
							if (testItem.AlchemyIngredientType == type)
							{
								if (testItem.Cost < itemCost)
								{
									itemToRemove = list[i];
									itemCost = testItem.Cost;
								}
							}
						}
					}

					if (itemToRemove != null)
					{
						// Only one item is removed per pass of the outer loop, so each unit
						// re-reads the inventory list.
						sim.Inventory.TryToRemove(itemToRemove.Object);
					}
					else
					{
						// Here itemToRemove is null and itemCost is still the ceiling, so the
						// shared search picks its own lowest-cost matching item.
						if (sim.Household != null && sim.Household.SharedFamilyInventory != null && sim.Household.SharedFamilyInventory.Inventory != null)
						{
							list = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(componentType, null, null);
							for (int i = 0; i < list.Count; i++)
							{
								IAlchemyIngredient testItem = list[i].Object as IAlchemyIngredient;
								if (testItem != null)
								{
									if (testItem.AlchemyIngredientType == type)
									{
										if (testItem.Cost < itemCost)
										{
											itemToRemove = list[i];
											itemCost = testItem.Cost;
										}
									}
								}
							}
						}
						if (itemToRemove != null)
						{
							sim.Household.SharedFamilyInventory.Inventory.TryToRemove(itemToRemove.Object);
						}
					}
				}
				return;
			}

			// A named ingredient is taken in list order from the Sim's inventory, then from the
			// shared inventory, until count items have been handled.
			uint ingredientAmount = 0;
			List<InventoryItem> inventoryList = sim.Inventory.FindItemListNotInUse(componentType, null, null);
			for (int i = 0; i < inventoryList.Count; i++)
			{
				IAlchemyIngredient testItem = inventoryList[i].Object as IAlchemyIngredient;
				if (testItem != null)
				{
					if (testItem.AlchemyIngredientType == type)
					{
						if (testItem.IngredientTypeName == name)
						{
							sim.Inventory.TryToRemove(inventoryList[i].Object);
							ingredientAmount++;
							if (ingredientAmount >= count)
							{
								return;
							}
						}
					}
				}
			}

			if (sim.Household != null && sim.Household.SharedFamilyInventory != null && sim.Household.SharedFamilyInventory.Inventory != null)
			{
				inventoryList = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(componentType, null, null);
				for (int i = 0; i < inventoryList.Count; i++)
				{
					IAlchemyIngredient testItem = inventoryList[i].Object as IAlchemyIngredient;
					if (testItem != null)
					{
						if (testItem.AlchemyIngredientType == type)
						{
							if (testItem.IngredientTypeName == name)
							{
								sim.Household.SharedFamilyInventory.Inventory.TryToRemove(inventoryList[i].Object);
								ingredientAmount++;
								if (ingredientAmount >= count)
								{
									return;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes up to count items of componentType, the Sim's inventory first, and returns how
		/// many removals succeeded. That return value lets the chip code ask the next size for only
		/// the remainder. It returns as soon as count is reached.
		/// </summary>
		private uint RemoveComponent(Sim sim, uint count, Type componentType)
		{
			uint total = 0;
			List<InventoryItem> list = sim.Inventory.FindItemListNotInUse(componentType, null, null);
			for (int i = 0; i < list.Count; i++)
			{
				if (sim.Inventory.TryToRemove(list[i].Object))
				{
					total++;
					if (total >= count)
					{
						return total;
					}
				}
			}

			list = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(componentType, null, null);
			for (int i = 0; i < list.Count; i++)
			{
				if (sim.Household.SharedFamilyInventory.Inventory.TryToRemove(list[i].Object))
				{
					total++;
					if (total >= count)
					{
						return total;
					}
				}
			}

			return total;
		}

		/// <summary>
		/// Removes up to count crystal flowers of the given charge, the Sim's inventory first. Only
		/// successful removals count toward the total.
		/// </summary>
		private void RemoveComponent(Sim sim, uint count, CrystalPlant.ChargeTypes chargeType)
		{
			uint crystalAmount = 0;
			List<InventoryItem> inventoryList = sim.Inventory.FindItemListNotInUse(typeof(CrystalFlower), null, null);
			for (int i = 0; i < inventoryList.Count; i++)
			{
				CrystalFlower flower = inventoryList[i].Object as CrystalFlower;
				if (flower != null)
				{
					if (flower.ChargeType == chargeType)
					{
						if (sim.Inventory.TryToRemove(inventoryList[i].Object))
						{
							crystalAmount++;
							if (crystalAmount >= count)
							{
								return;
							}
						}
					}
				}
			}

			inventoryList = sim.Household.SharedFamilyInventory.Inventory.FindItemListNotInUse(typeof(CrystalFlower), null, null);
			for (int i = 0; i < inventoryList.Count; i++)
			{
				CrystalFlower flower = inventoryList[i].Object as CrystalFlower;
				if (flower != null)
				{
					if (flower.ChargeType == chargeType)
					{
						if (sim.Household.SharedFamilyInventory.Inventory.TryToRemove(inventoryList[i].Object))
						{
							crystalAmount++;
							if (crystalAmount >= count)
							{
								return;
							}
						}
					}
				}
			}
		}
		#region IHasGuid<TraitChipName> Members

		/// <summary>
		/// Identity used through IHasGuid. Setting it changes the chip name, but not the skills and
		/// motives looked up in the constructor.
		/// </summary>
		public TraitChipName Guid
		{
			get
			{ 
				return mTraitChipName;
			}
			set
			{
				mTraitChipName = value;
			}
		}

		#endregion

	}
}
