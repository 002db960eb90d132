/*
 * Part of the CASLogic class that turns editing requests into operations and holds the helpers
 * those edits rely on. Most public Request methods do no editing themselves: they wrap their
 * arguments in an operation object and push it onto the shared CASOperationStack instance, which
 * also handles undo, redo and undo blocks. SetBlendAmount mixes a compound blend into its
 * component facial blends, using base values cached per compound instance in fields of the class.
 * Other methods filter stored sim descriptions by age, gender, species and robot occult type to
 * load a random match, set relationships between sims, sync preview visuals, and build werewolf
 * bit masks that choose which outfit parts are kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		/// <summary>
		/// A FacialBlend is requested directly. Any other blend is handled as a compound blend,
		/// whose components are rewritten through recursive calls with fromCompound true. Each
		/// affected component ends at (1 - amount) * base + amount * component weight.
		/// </summary>
		private void SetBlendAmount(BaseBlend blend, float amount, bool fromCompound)
		{
			FacialBlend facialBlend = blend as FacialBlend;
			if (facialBlend != null)
			{
				if (!fromCompound)
				{
					// Clearing the cached compound instance on a direct edit makes the next
					// compound call recapture base values, so the direct edit is not later
					// overwritten with stale bases.
					mCurrentCompoundBlendInstance = 0uL;
				}
				RequestBlendChange(facialBlend, amount);
				return;
			}
			CompoundBlend compoundBlend = blend as CompoundBlend;
			CompoundBlend.BlendInfo[] blendInfos = compoundBlend.Blends;
			mCurrentCompoundBlendAmount = amount;
			// Base values are captured only when the compound differs from the last one used.
			// Repeated calls for the same compound reuse them, so each new amount is mixed from
			// the values before the compound was applied rather than stacking on its own earlier
			// result.
			if (compoundBlend.GetKey().InstanceId != mCurrentCompoundBlendInstance)
			{
				uint regions = GetCompoundBlendRegions(compoundBlend);
				mCurrentCompoundBlendInstance = compoundBlend.GetKey().InstanceId;
				mComponentBlendBaseValues.Clear();
				foreach (CompoundBlend.BlendInfo info in blendInfos)
				{
					FacialBlend component = new FacialBlend(info.key);
					mComponentBlendBaseValues[info.key.InstanceId] = GetBlendAmount(component);
				}
				// Other nonzero facial blends that share a region with the compound are recorded
				// as well, so they fade out by (1 - amount) as the compound fades in.
				foreach (object obj in mFacialBlends)
				{
					FacialBlend existing = obj as FacialBlend;
					if (existing != null && GetBlendAmount(existing) != 0.0 && (existing.GetRegionFlags() & regions) != 0u)
					{
						mComponentBlendBaseValues[existing.GetKey().InstanceId] = GetBlendAmount(existing);
					}
				}
			}
			Hashtable newValues = new Hashtable();
			foreach (DictionaryEntry entry in mComponentBlendBaseValues)
			{
				ulong instance = (ulong)entry.Key;
				// Every recorded blend starts from its scaled base. For example, base 0.4 with
				// amount 0.25 gives 0.3.
				newValues[instance] = (1f - amount) * (float)entry.Value;
			}
			foreach (CompoundBlend.BlendInfo info in blendInfos)
			{
				float contribution = amount * info.amount;
				// Each component key is already in newValues because the capture loop recorded all
				// of them. Continuing the example, component weight 0.8 adds 0.25 * 0.8 = 0.2,
				// giving 0.5. At amount 1 the bases drop out and each component equals its weight.
				newValues[info.key.InstanceId] = (float)newValues[info.key.InstanceId] + contribution;
			}
			// Only the instance id changes per entry in the loop below. Type and group stay fixed,
			// with the group taken from the compound's own key.
			ResourceKey key = new ResourceKey(0uL, 56144010u, blend.GetKey().GroupId);
			foreach (DictionaryEntry entry in mComponentBlendBaseValues)
			{
				key.InstanceId = (ulong)entry.Key;
				// Passing true keeps mCurrentCompoundBlendInstance intact, so these writes do not
				// reset the cache that the next call depends on.
				SetBlendAmount(new FacialBlend(key), (float)newValues[key.InstanceId], true);
			}
		}

		public void RequestRandomDesign(CASPart part)
		{
			CASOperationStack.Instance.Push(new RandomizeDesignOperation(part));
		}

		public void RequestRandomizeTraits()
		{
			CASOperationStack.Instance.Push(new RandomizeTraitsOperation());
		}

		public void RequestSetTraits(List<ulong> traits, bool playTraitAnimations)
		{
			// Each ulong id is cast directly to TraitNames, without any check that it names a
			// known trait.
			List<TraitNames> traitNames = new List<TraitNames>();
			foreach (ulong trait in traits)
			{
				traitNames.Add((TraitNames)trait);
			}
			CASOperationStack.Instance.Push(new SetTraitsOperation(traitNames, playTraitAnimations));
		}

		public void RequestSetTraits(List<ulong> traits)
		{
			// The short overload always plays trait animations.
			RequestSetTraits(traits, true);
		}

		public void RequestAddTrait(TraitNames traitGuid)
		{
			CASOperationStack.Instance.Push(new AddTraitOperation(traitGuid));
		}

		public void RequestRemoveTrait(TraitNames traitGuid)
		{
			CASOperationStack.Instance.Push(new RemoveTraitOperation(traitGuid));
		}

		public void RequestSetFavoriteFood(FavoriteFoodType favoriteFood)
		{
			CASOperationStack.Instance.Push(new SetFavoriteFoodOperation(favoriteFood));
		}

		public void RequestSetFavoriteMusic(FavoriteMusicType favoriteMusic)
		{
			CASOperationStack.Instance.Push(new SetFavoriteMusicOperation(favoriteMusic));
		}

		public void RequestSetFavoriteColor(Color favoriteColor)
		{
			CASOperationStack.Instance.Push(new SetFavoriteColorOperation(favoriteColor));
		}

		public void RequestSetSign(Zodiac zodiac)
		{
			CASOperationStack.Instance.Push(new SetSignOperation(zodiac));
		}

		public void RequestRandomFavorites(FavoriteFoodType food, FavoriteMusicType music, Color color)
		{
			CASOperationStack.Instance.Push(new RandomizeFavoriteOperation(food, music, color));
		}

		public void RequestSetVoiceVariation(VoiceVariationType voice)
		{
			CASOperationStack.Instance.Push(new SetVoiceVariationOperation(voice));
		}

		public void RequestSetPitch(float value)
		{
			CASOperationStack.Instance.Push(new SetPitchOperation(value));
		}

		public void RequestAddCASPart(CASPart part, bool randomizeDesign)
		{
			// This overload and the blend overload mark the model dirty before pushing. The preset
			// overload below does not.
			mRequestModelDirty = true;
			CASOperationStack.Instance.Push(new AddCASPartOperation(part, randomizeDesign));
		}

		public void RequestAddCASPart(CASPart part, string preset)
		{
			CASOperationStack.Instance.Push(new AddCASPartOperation(part, preset));
		}

		public void RequestAddCASPartAndApplyBlend(CASPart part, BaseBlend blend, float blendAmount)
		{
			mRequestModelDirty = true;
			CASOperationStack.Instance.Push(new AddCASPartOperation(part, blend, blendAmount));
		}

		public void RequestAddPeltLayer(CASPart part, string preset)
		{
			CASOperationStack.Instance.Push(new AddPeltLayerOperation(part, preset));
		}

		public void RequestMovePeltLayer(CASPart part, CASPart newLocationPart)
		{
			CASOperationStack.Instance.Push(new MovePeltLayerOperation(part, newLocationPart));
		}

		public void RequestChangePeltLayerPart(CASPart newPart, CASPart oldPart, string preset)
		{
			CASOperationStack.Instance.Push(new ChangePeltLayerPartOperation(newPart, oldPart, preset));
		}

		public void RequestRemoveCASPart(CASPart part)
		{
			CASOperationStack.Instance.Push(new RemoveCASPartOperation(part));
		}

		public void RequestRemoveCASParts(CASPart[] parts)
		{
			CASOperationStack.Instance.Push(new RemoveCASPartsOperation(parts));
		}

		public void RequestCreateNewSim()
		{
			CASOperationStack.Instance.Push(new CreateNewSimOperation());
		}

		public void RequestCreateNewPet(CASAgeGenderFlags ageGenderSpecies)
		{
			CASOperationStack.Instance.Push(new CreateNewPetOperation(ageGenderSpecies));
		}

		public void RequestCloneSim(int index)
		{
			CASOperationStack.Instance.Push(new CloneSimOperation(index));
		}

		public void RequestDeleteSimFromHousehold(int index)
		{
			CASOperationStack.Instance.Push(new DeleteSimFromHouseholdOperation(index));
		}

		public void RequestSetPreviewSim(int index)
		{
			// Pushes the saving variant with false as its second argument. The NoSave request
			// below uses a separate operation type.
			CASOperationStack.Instance.Push(new SetPreviewSimOperation(index, false));
		}

		public void RequestSetPreviewSimNoSave(int index)
		{
			CASOperationStack.Instance.Push(new SetPreviewSimOperationNoSave(index));
		}

		public void RequestLoadSim(ResourceKey key)
		{
			CASOperationStack.Instance.Push(new SetSimDescOperation(key));
		}

		/// <summary>
		/// Before pushing, a description whose favorite music is Random gets a concrete value from
		/// the installed list. The argument is cast to SimDescription, so the stored object itself
		/// is changed.
		/// </summary>
		public void RequestLoadSim(ISimDescription simDesc, bool inHousehold, bool isRobotRestore)
		{
			SimDescription desc = simDesc as SimDescription;
			if (desc.FavoriteMusic == FavoriteMusicType.Random)
			{
				Array types = CASCharacter.GetInstalledFavoriteMusicList();
				while (desc.mFavouriteMusicType == FavoriteMusicType.Random)
				{
					// The draw starts at index 1, so the list's first entry is never picked. The
					// loop repeats for as long as the picked value is still Random.
					desc.mFavouriteMusicType = (FavoriteMusicType)types.GetValue(RandomUtil.GetInt(1, types.Length - 1));
				}
			}
			CASOperationStack.Instance.Push(new SetSimDescOperation(desc, inHousehold, isRobotRestore));
		}

		public void RequestLoadSim(ISimDescription simDesc, bool inHousehold)
		{
			// Loads without the robot restore flag.
			RequestLoadSim(simDesc, inHousehold, false);
		}

		public void RequestUpdateCurrentSim(bool bAllCategories)
		{
			CASOperationStack.Instance.Push(new UpdateCurrentSimOperation(bAllCategories));
		}

		public void RequestSaveSimToWorld()
		{
			CASOperationStack.Instance.Push(new SaveSimToWorldOperation());
		}

		public void RequestAddSimToHousehold(bool clearNameAndTraits)
		{
			CASOperationStack.Instance.Push(new AddSimToHouseholdOperation(clearNameAndTraits));
		}

		public void RequestSaveSim()
		{
			CASOperationStack.Instance.Push(new SaveSimOperation());
		}

		public void RequestReplaceSim(int index)
		{
			CASOperationStack.Instance.Push(new ReplaceSimOperation(index));
		}

		public void RequestSaveHousehold()
		{
			// The household name is read when the operation is created, so later changes to
			// mHouseholdNameToSave do not affect an already pushed save.
			CASOperationStack.Instance.Push(new SaveHouseholdOperation(mHouseholdNameToSave));
		}

		public void RequestUndo()
		{
			CASOperationStack.Instance.RequestUndo();
		}

		public void RequestRedo()
		{
			CASOperationStack.Instance.RequestRedo();
		}

		public void RequestClearRedoOperations()
		{
			CASOperationStack.Instance.RequestClearRedo();
		}

		public void RequestSetUndoBlock()
		{
			CASOperationStack.Instance.RequestSetUndoBlock();
		}

		public void RequestClearUndoBlock()
		{
			CASOperationStack.Instance.RequestClearUndoBlock();
		}

		public void Done()
		{
			// Done and Quit only set flags. Nothing in this code acts on them.
			mDoneMakingSims = true;
		}

		public void Quit()
		{
			mToQuit = true;
		}

		public CASAgeGenderFlags GetSpecies(CASAgeGenderFlags flag)
		{
			// Keeps only the species bits. When none are set, the flags count as human; for
			// example, Adult | Female yields Human.
			CASAgeGenderFlags species = flag & CASAgeGenderFlags.SpeciesMask;
			if (species == CASAgeGenderFlags.None)
			{
				species = CASAgeGenderFlags.Human;
			}
			return species;
		}

		/// <summary>
		/// Loads every stored description and keeps its key when age bits overlap, gender bits
		/// overlap and species are equal. For example, Adult | Elder | Female without species bits
		/// matches adult or elder female humans. The result is null when SimDescriptions is null
		/// and an empty list when nothing matches.
		/// </summary>
		public ArrayList GetSimDescriptions(CASAgeGenderFlags ageGender)
		{
			if (SimDescriptions == null)
			{
				return null;
			}
			ArrayList keys = new ArrayList();
			for (int i = 0; i < SimDescriptions.Count; i++)
			{
				ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
				SimDescription desc = LoadSimDescription(SimDescriptions[i], ref category);
				if (desc != null
					&& (desc.Age & CASAgeGenderFlags.AgeMask & (ageGender & CASAgeGenderFlags.AgeMask)) != CASAgeGenderFlags.None
					&& (desc.Gender & CASAgeGenderFlags.GenderMask & (ageGender & CASAgeGenderFlags.GenderMask)) != CASAgeGenderFlags.None
					&& GetSpecies(desc.Species) == GetSpecies(ageGender))
				{
					keys.Add(SimDescriptions[i]);
				}
			}
			return keys;
		}

		private bool SetRandomSimDescription(CASAgeGenderFlags ageGender)
		{
			ArrayList keys = GetSimDescriptions(ageGender);
			if (keys == null || keys.Count == 0)
			{
				return false;
			}
			// The key is picked at random and loaded; false is returned only when there was
			// nothing to pick.
			ResourceKey key = (ResourceKey)keys[RandomUtil.GetInt(keys.Count - 1)];
			LoadSim(key);
			return true;
		}

		public ArrayList GetRobotSimDescriptions(CASAgeGenderFlags ageGender)
		{
			if (SimDescriptions == null)
			{
				return null;
			}
			ArrayList keys = new ArrayList();
			for (int i = 0; i < SimDescriptions.Count; i++)
			{
				ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
				SimDescription desc = LoadSimDescription(SimDescriptions[i], ref category);
				// Same filter as GetSimDescriptions, except that the occult type read from the key
				// must also be Robot.
				OccultTypes occultType = GetOccultTypeFromKey(SimDescriptions[i]);
				if (desc != null
					&& (desc.Age & CASAgeGenderFlags.AgeMask & (ageGender & CASAgeGenderFlags.AgeMask)) != CASAgeGenderFlags.None
					&& (desc.Gender & CASAgeGenderFlags.GenderMask & (ageGender & CASAgeGenderFlags.GenderMask)) != CASAgeGenderFlags.None
					&& GetSpecies(desc.Species) == GetSpecies(ageGender)
					&& occultType == OccultTypes.Robot)
				{
					keys.Add(SimDescriptions[i]);
				}
			}
			return keys;
		}

		private bool SetRandomRobotSimDescription(CASAgeGenderFlags ageGender)
		{
			ArrayList keys = GetRobotSimDescriptions(ageGender);
			if (keys == null || keys.Count == 0)
			{
				return false;
			}
			ResourceKey key = (ResourceKey)keys[RandomUtil.GetInt(keys.Count - 1)];
			LoadSim(key);
			return true;
		}

		private bool SetRandomPetDescription(CASAgeGenderFlags ageGenderSpecies)
		{
			ArrayList keys = GetSimDescriptions(ageGenderSpecies);
			// When no stored pet matches, a random pet is generated instead. The gender is drawn
			// from whichever of Female and Male are set, and the age from whichever of Adult,
			// Elder and Child are set.
			if (keys == null || keys.Count == 0)
			{
				List<CASAgeGenderFlags> choices = new List<CASAgeGenderFlags>();
				if ((ageGenderSpecies & CASAgeGenderFlags.Female) == CASAgeGenderFlags.Female)
				{
					choices.Add(CASAgeGenderFlags.Female);
				}
				if ((ageGenderSpecies & CASAgeGenderFlags.Male) == CASAgeGenderFlags.Male)
				{
					choices.Add(CASAgeGenderFlags.Male);
				}
				CASAgeGenderFlags gender = RandomUtil.GetRandomObjectFromList<CASAgeGenderFlags>(choices);
				choices.Clear();
				if ((ageGenderSpecies & CASAgeGenderFlags.Adult) == CASAgeGenderFlags.Adult)
				{
					choices.Add(CASAgeGenderFlags.Adult);
				}
				if ((ageGenderSpecies & CASAgeGenderFlags.Elder) == CASAgeGenderFlags.Elder)
				{
					choices.Add(CASAgeGenderFlags.Elder);
				}
				if ((ageGenderSpecies & CASAgeGenderFlags.Child) == CASAgeGenderFlags.Child)
				{
					choices.Add(CASAgeGenderFlags.Child);
				}
				CASAgeGenderFlags age = RandomUtil.GetRandomObjectFromList<CASAgeGenderFlags>(choices);
				SimDescription pet = GeneticsPet.MakeRandomPet(age, gender, ageGenderSpecies & CASAgeGenderFlags.SpeciesMask);
				SetSimDescription(pet);
				// The generated pet gets any missing parts for its Everyday and Outerwear outfits
				// before the method returns true.
				OutfitUtils.AddMissingParts(mBuilder, OutfitCategories.Everyday | OutfitCategories.Outerwear, pet);
				return true;
			}
			ResourceKey key = (ResourceKey)keys[RandomUtil.GetInt(keys.Count - 1)];
			LoadSim(key);
			return true;
		}

		public ArrayList PartDataGetPresets(CASPart part)
		{
			// Presets are fetched by index from 0 up to the count reported for the part's key, in
			// that order.
			uint presetCount = CASUtils.PartDataNumPresets(part.Key);
			ArrayList presets = new ArrayList();
			for (uint i = 0u; i < presetCount; i++)
			{
				presets.Add(CASUtils.PartDataGetPreset(part.Key, i));
			}
			return presets;
		}

		public bool IsProcessing()
		{
			// The result is true only when the stack reports UpToDate, a builder exists and the
			// builder is dirty. Any step that fails ends the method with false.
			bool processing = CASOperationStack.Instance.UpToDate();
			if (processing)
			{
				processing = mBuilder != null;
				if (processing)
				{
					processing = mBuilder.IsDirty();
				}
			}
			return processing;
		}

		public void LTRForceChangeState(ISimDescription simDesc1, ISimDescription simDesc2, LongTermRelationshipTypes relation)
		{
			Relationship relationship = Relationship.Get(simDesc1 as SimDescription, simDesc2 as SimDescription, true);
			// Does nothing when the relationship is already in the requested state, so the liking
			// is not rerolled.
			if (relationship.LTR.CurrentLTR == relation)
			{
				return;
			}
			if (relation == LongTermRelationshipTypes.Fiancee)
			{
				// For an engagement, the first sim is recorded as the proposer.
				relationship.ProposerDesc = simDesc1 as SimDescription;
			}
			LTRData data = LTRData.Get(relation);
			if (data.SetsPartner)
			{
				simDesc1.SetPartner(simDesc2);
			}
			if (data.IsRomantic)
			{
				relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.Kissed);
			}
			// Partner and romance bits are set before the state change. The liking is then drawn
			// between the relation's minimum and maximum CAS defaults.
			relationship.LTR.ForceChangeState(relation);
			float liking = RandomUtil.GetFloat(data.MinDefaultLikingFromCAS, data.MaxDefaultLikingFromCAS);
			relationship.LTR.SetLiking(liking);
		}

		public void LTRSetDefaultLiking(ISimDescription simDesc1, ISimDescription simDesc2)
		{
			// Makes the two sims acquaintances and sets liking to the initial value used for
			// roommates.
			Relationship relationship = Relationship.Get(simDesc1 as SimDescription, simDesc2 as SimDescription, true);
			relationship.MakeAcquaintances();
			relationship.LTR.SetLiking(Sim.InitialLikingValueForRoomies);
		}

		public void UpdateVisualsToCurrent()
		{
			// The alien look requires EP8 to be installed and an alien DNA percentage at or above
			// the SimDescription threshold.
			bool isAlien = GameUtils.IsInstalled(ProductVersion.EP8) && mCurrentSimData.AlienDNAPercentage >= SimDescription.kMinAlienDNAPercentToBeAlien;
			PreviewSim.SetVisualOverride(CurrentOccultType, isAlien);
			if (mCurrentSimData != null && mCurrentSimData.SupernaturalData != null)
			{
				CASFairyData fairyData = mCurrentSimData.SupernaturalData as CASFairyData;
				if (fairyData != null)
				{
					PreviewSim.SetWingType(fairyData.WingType);
					PreviewSim.SetWingColor(fairyData.WingColor);
				}
				CASRobotData robotData = mCurrentSimData.SupernaturalData as CASRobotData;
				if (robotData != null)
				{
					List<CASPart> headParts = Instance.GetWornParts(BodyTypes.Hair);
					if (headParts != null && headParts.Count > 0)
					{
						// The robot face effect comes from the first worn hair part, and the hover
						// effect from the first worn lower body part.
						string faceVfx = Instance.GetRobotFacialVFXIdle(headParts[0]);
						PreviewSim.SetRobotFaceVFX(faceVfx);
					}
					List<CASPart> legParts = Instance.GetWornParts(BodyTypes.LowerBody);
					if (legParts != null && legParts.Count > 0)
					{
						string hoverVfx = Instance.GetRobotHoverVFX(legParts[0]);
						PreviewSim.SetRobotHoverVFX(hoverVfx);
						// The robot form follows the legs: no hover effect means Humanoid, any
						// effect means Hovering.
						if (string.IsNullOrEmpty(hoverVfx))
						{
							robotData.Form = RobotForms.Humanoid;
						}
						else
						{
							robotData.Form = RobotForms.Hovering;
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the three hair-colour sharing flags and wraps each of the first four hair and
		/// facial hair colours in a new GeneticColor. The mHairColors and mFacialHairColors arrays
		/// in data must already exist with at least four entries.
		/// </summary>
		protected void CacheWerewolfData(ref CachedWerewolfData data, SimDescriptionCore core)
		{
			data.mBeardUsesHair = core.BeardUsesHairColor;
			data.mEyeUsesHair = core.EyebrowsUseHairColor;
			data.mBodyUsesHair = core.BodyHairUsesHairColor;
			for (int i = 0; i < 4; i++)
			{
				data.mHairColors[i] = new GeneticColor(core.HairColors[i]);
				data.mFacialHairColors[i] = new GeneticColor(core.FacialHairColors[i]);
			}
			data.mEyebrowColor = new GeneticColor(core.EyebrowColor);
			data.mBodyHairColor = new GeneticColor(core.BodyHairColor);
		}

		protected void RestoreCachedWerewolfData(CachedWerewolfData data, ref SimDescriptionCore core)
		{
			// Restoring assigns the cached arrays themselves to core, so core ends up holding the
			// arrays kept in data.
			core.HairColors = data.mHairColors;
			core.FacialHairColors = data.mFacialHairColors;
			core.EyebrowColor = data.mEyebrowColor;
			core.BodyHairColor = data.mBodyHairColor;
			core.BeardUsesHairColor = data.mBeardUsesHair;
			core.EyebrowsUseHairColor = data.mEyeUsesHair;
			core.BodyHairUsesHairColor = data.mBodyUsesHair;
		}

		public void RandomizeWerewolf()
		{
			// When editing the human form, both the human and occult part outfits are randomized
			// and the first supernatural outfit is dropped.
			if (!mIsEditingTransformedWerewolf)
			{
				RandomizeHumanOutfit();
				RandomizeOccultPartOutfits();
				mCurrentSimData.RemoveOutfit(OutfitCategories.Supernatural, 0, true);
				return;
			}
			SimOutfit outfit = OutfitUtils.GetNewOccultOutfitByAgeAndGender("Werewolf", Age, Gender, ProductVersion.EP7);
			ulong components = outfit.GetComponents();
			ulong werewolfBits = GetWerewolfBodyTypeFlagsAsUlong();
			// When editing the transformed form, the keep mask is the new werewolf outfit's
			// components limited to the werewolf body-type bits, plus the four component bits, and
			// it decides what SetOutfit keeps.
			ulong keepBits = components & werewolfBits;
			keepBits |= GetWerewolfComponentFlagsAsUlong();
			OutfitUtils.SetOutfit(mBuilder, outfit, mCurrentSimData, keepBits);
		}

		public bool CurrentlyEditingTransformedWerewolf()
		{
			return mIsEditingTransformedWerewolf;
		}

		public static ulong MakeFlagFromBodyTypes(BodyTypes type)
		{
			// Shifts 1 left by the enum value; for example, value 3 gives 8. C# uses only the low
			// six bits of a ulong shift count, so a value of 64 would wrap around to 1.
			int shift = (int)type;
			ulong flag = 1uL;
			flag <<= shift;
			return flag;
		}

		public static ulong GetWerewolfBodyTypeFlagsAsUlong()
		{
			// The mask covers the werewolf-specific body types and also shared ones such as Hair,
			// Face, makeup, body hair and Gloves.
			ulong flags = 0uL;
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfFur);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfEars);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfTail);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfHands);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfFeet);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfTeeth);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfEyes);
			flags |= MakeFlagFromBodyTypes(BodyTypes.WerewolfFace);
			flags |= MakeFlagFromBodyTypes(BodyTypes.BodyHairLegs);
			flags |= MakeFlagFromBodyTypes(BodyTypes.BodyHairBelly);
			flags |= MakeFlagFromBodyTypes(BodyTypes.BodyHairChest);
			flags |= MakeFlagFromBodyTypes(BodyTypes.BodyHairBack);
			flags |= MakeFlagFromBodyTypes(BodyTypes.BodyHairArms);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Eyeshadow);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Hair);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Scalp);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Face);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Fur);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Mascara);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Socks);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Claws);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Weathering);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Gloves);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Eyeliner);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Blush);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Makeup);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Eyebrows);
			flags |= MakeFlagFromBodyTypes(BodyTypes.Freckles);
			return flags;
		}

		public static ulong GetWerewolfComponentFlagsAsUlong()
		{
			// Sets the top four bits of the ulong, bits 60 through 63, in addition to whatever the
			// body-type mask holds.
			ulong flags = 0x1000000000000000uL;
			flags |= 0x8000000000000000uL;
			flags |= 0x4000000000000000uL;
			flags |= 0x2000000000000000uL;
			return flags;
		}

		public static ulong GetAllWerewolfFlagsAsUlong()
		{
			return GetWerewolfComponentFlagsAsUlong() | GetWerewolfBodyTypeFlagsAsUlong();
		}

		private void RemovePartsThatShouldNotBeDuplicated()
		{
			// For each part of the current outfit whose body type cannot repeat, every part of
			// that body type is removed from the builder.
			SimOutfit outfit = mCurrentSimData.GetOutfit(mCurrentOutfitCategory, mCurrentOutfitIndex);
			foreach (CASPart part in outfit.Parts)
			{
				if (!BodyTypeCanHaveMultiples(part.BodyType))
				{
					mBuilder.RemoveParts(new BodyTypes[] { part.BodyType });
				}
			}
		}

		private void RemoveWerewolfPartsThatCanBeDuplicated()
		{
			// Removes the five body hair types one call at a time.
			BodyTypes type = BodyTypes.BodyHairChest;
			mBuilder.RemoveParts(new BodyTypes[] { type });
			type = BodyTypes.BodyHairBack;
			mBuilder.RemoveParts(new BodyTypes[] { type });
			type = BodyTypes.BodyHairArms;
			mBuilder.RemoveParts(new BodyTypes[] { type });
			type = BodyTypes.BodyHairBelly;
			mBuilder.RemoveParts(new BodyTypes[] { type });
			type = BodyTypes.BodyHairLegs;
			mBuilder.RemoveParts(new BodyTypes[] { type });
		}

		public void SetupEditWerewolfMode()
		{
			// Pushes the transform only when the transformed form is not already being edited, so
			// repeated calls add no extra operations.
			if (mIsEditingTransformedWerewolf)
			{
				return;
			}
			CASOperationStack.Instance.Push(new TransformToWerewolfOperation());
		}
	}
}
