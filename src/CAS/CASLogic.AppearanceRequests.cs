/*
 * Turns appearance edits into operations on the shared CASOperationStack and answers queries about
 * the current sim's blends, body shape, fur, skin tone and hair colours. Most Request methods
 * follow one pattern: look at the top operation on the stack, and if it is the same kind and still
 * open, overwrite its values and call RequestReapply; otherwise push a new operation. A run of
 * calls for the same change therefore collapses into one stack entry until something closes it. A
 * change is closed by a finalize argument, by RequestFinalizeBlendChanges, by forceNewOp, or by a
 * different operation reaching the top. Getters read from mBuilder, mCurrentSimData and cached
 * lists, and the household methods create and read a Household through mHouseholdScriptHandle.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.Gameplay.CAS
{
    public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
    {
        /// <summary>
        /// Returns true unless the value is one of the two rejected values, or its case needs a
        /// product version that GameUtils.IsInstalled reports missing. Any value not named in the
        /// switch, such as 1 to 6 or 25, keeps the default true.
        /// </summary>
        public bool IsMusicTypeInstalled(FavoriteMusicType music)
        {
            bool result = true;
            switch (music)
            {
                // These two values are reported as not installed whatever content is present.
                case (FavoriteMusicType)0:
                case (FavoriteMusicType)29:
                    result = false;
                    break;
                // Each group below is available only when the product version checked in its case
                // is installed.
                case (FavoriteMusicType)7:
                case (FavoriteMusicType)8:
                case (FavoriteMusicType)9:
                    result = GameUtils.IsInstalled(ProductVersion.EP1);
                    break;
                case (FavoriteMusicType)10:
                case (FavoriteMusicType)11:
                    result = GameUtils.IsInstalled(ProductVersion.EP3);
                    break;
                case (FavoriteMusicType)12:
                    result = GameUtils.IsInstalled(ProductVersion.SP1);
                    break;
                case (FavoriteMusicType)13:
                    result = GameUtils.IsInstalled(ProductVersion.EP4);
                    break;
                case (FavoriteMusicType)14:
                case (FavoriteMusicType)15:
                case (FavoriteMusicType)16:
                    result = GameUtils.IsInstalled(ProductVersion.EP6);
                    break;
                case (FavoriteMusicType)17:
                    result = GameUtils.IsInstalled((ProductVersion)16384L);
                    break;
                case (FavoriteMusicType)18:
                case (FavoriteMusicType)19:
                case (FavoriteMusicType)20:
                    result = GameUtils.IsInstalled((ProductVersion)65536L);
                    break;
                case (FavoriteMusicType)21:
                    result = GameUtils.IsInstalled((ProductVersion)131072L);
                    break;
                case (FavoriteMusicType)22:
                case (FavoriteMusicType)23:
                    result = GameUtils.IsInstalled((ProductVersion)262144L);
                    break;
                case (FavoriteMusicType)26:
                case (FavoriteMusicType)27:
                case (FavoriteMusicType)28:
                    result = GameUtils.IsInstalled((ProductVersion)524288L);
                    break;
                case (FavoriteMusicType)24:
                    result = GameUtils.IsInstalled((ProductVersion)1048576L);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Invokes the EditPart delegate only when something is attached; with no handler the call
        /// does nothing.
        /// </summary>
        public void EditCASPart()
        {
            if (EditPart != null)
            {
                EditPart();
            }
        }

        /// <summary>
        /// Facial blends are read live from mBuilder by key. Compound blends are not looked up
        /// here: only the one whose instance id equals mCurrentCompoundBlendInstance reports
        /// mCurrentCompoundBlendAmount. Any other blend type, or a compound blend that is not
        /// current, gives 0.
        /// </summary>
        public float GetBlendAmount(BaseBlend blend)
        {
            float result = 0f;
            FacialBlend facialBlend = blend as FacialBlend;

            if (facialBlend != null)
            {
                result = mBuilder.GetFacialBlend(facialBlend.GetKey());
            }
            else
            {
                CompoundBlend compoundBlend = blend as CompoundBlend;
                if (compoundBlend != null && compoundBlend.GetKey().InstanceId == mCurrentCompoundBlendInstance)
                {
                    result = mCurrentCompoundBlendAmount;
                }
            }
            return result;
        }

        /// <summary>
        /// Repeated calls for the same blend update one entry while the top SetBlendAmountOperation
        /// is open, instead of pushing one entry per call. For example, calls with 0.2, 0.4 and 0.6
        /// on blend X leave one operation holding 0.6. A call for blend Y, or any call after
        /// finalizing, pushes a new one.
        /// </summary>
        public void RequestSetBlendAmount(BaseBlend blend, float amount)
        {
            // Set before either branch, so both the merged change and the pushed change are
            // marked.
            mRequestModelDirty = true;
            Operation op = CASOperationStack.Instance.Top();
            SetBlendAmountOperation op1 = op as SetBlendAmountOperation;
            
            if (op1 != null && op1.Finalize == false)
            {
                // Blends are compared by resource instance id, not by object reference.
                if (op1.Blend.GetKey().InstanceId == blend.GetKey().InstanceId)
                {
                    op1.Amount = amount;
                    // The in-place edit does not go through Push, so the reapply has to be
                    // requested here for the new amount to take effect.
                    RequestReapply();
                    return;
                }
            }
            CASOperationStack.Instance.Push(new SetBlendAmountOperation(blend, amount));
        }

        /// <summary>
        /// Same merging as RequestSetBlendAmount, but for a pair of blends; a blend passed as null
        /// counts as instance id 0.
        /// </summary>
        public void RequestSetDualBlendAmount(BaseBlend blend1, BaseBlend blend2, float amount1, float amount2)
        {
            mRequestModelDirty = true;
            Operation op = CASOperationStack.Instance.Top();
            DualSetBlendAmountOperation op1 = op as DualSetBlendAmountOperation;
            
            bool flag = true;
            if (op1 != null && op1.Finalize == false)
            {
                ulong a = (blend1 == null) ? 0UL : blend1.GetKey().InstanceId;
                ulong a2 = (blend2 == null) ? 0UL : blend2.GetKey().InstanceId;
                ulong a3 = (op1.Blend1 == null) ? 0UL : op1.Blend1.GetKey().InstanceId;
                ulong a4 = (op1.Blend2 == null) ? 0UL : op1.Blend2.GetKey().InstanceId;
                // Any overlap between the two new ids and the two stored ids reuses the open
                // operation, which then takes both new blends and amounts. For example, new (A,B)
                // against stored (B,C) matches on B and the entry becomes (A,B). Because null maps
                // to 0, a null on both sides also counts as a match.
                if (a == a3 || a == a4 || a2 == a3 || a2 == a4)
                {
                    flag = false;
                }
            }
            // flag is false only after the overlap check passed, so op1 is non-null whenever this
            // branch runs.
            if (!flag)
            {
                op1.Blend1 = blend1;
                op1.Blend2 = blend2;
                op1.Amount1 = amount1;
                op1.Amount2 = amount2;
                RequestReapply();
                return;
            }
            CASOperationStack.Instance.Push(new DualSetBlendAmountOperation(blend1, amount1, blend2, amount2));
        }

        /// <summary>
        /// Closes the open blend operation on top of the stack, so the next blend change pushes a
        /// new entry. A null blend2 finalizes a SetBlendAmountOperation; otherwise a
        /// DualSetBlendAmountOperation is finalized. If the top is not of the expected type,
        /// nothing changes.
        /// </summary>
        public void RequestFinalizeBlendChanges(BaseBlend blend1, BaseBlend blend2)
        {
            Operation op = CASOperationStack.Instance.Top();
            if (blend2 == null)
            {
                SetBlendAmountOperation op1 = op as SetBlendAmountOperation;
                
                if (op1 != null)
                {
                    op1.Finalize = true;
                }
            }
            else
            {
                DualSetBlendAmountOperation op2 = op as DualSetBlendAmountOperation;
                
                if (op2 != null)
                {
                    op2.Finalize = true;
                }
            }
        }

        public ArrayList GetPresetBlendsForRegion(FacialBlend.PresetFacialRegions region, CASAgeGenderFlags species)
        {
            return OutfitUtils.GetPresetBlendsForRegion(region, species);
        }

        /// <summary>
        /// Builds the key from the 64-bit hash of the name, a fixed resource type and group 0, so a
        /// given name always maps to the same key.
        /// </summary>
        public ResourceKey MakeFacialBlendKey(string name)
        {
            ulong hash = ResourceUtils.HashString64(name);
            return new ResourceKey(hash, 56144010u, 0u);
        }

        /// <summary>
        /// Unlike MakeFacialBlendKey, the name is prefixed with FacialBlendData.localizationPrefix
        /// before hashing and a different resource type is used, so the same name yields a
        /// different key.
        /// </summary>
        public ResourceKey MakeCompoundBlendKey(string name)
        {
            ulong hash = ResourceUtils.HashString64(Sims3.Metadata.FacialBlendData.localizationPrefix + name);
            return new ResourceKey(hash, 85848797u, 0u);
        }

        /// <summary>
        /// An open FitOperation on top is updated in place unless forceNewOp asks for a separate
        /// entry. No Finalize flag is checked here, so a run ends only through forceNewOp or
        /// another operation reaching the top.
        /// </summary>
        public void RequestMorphFit(float value, bool forceNewOp)
        {
            Operation op = CASOperationStack.Instance.Top();
            FitOperation op1 = op as FitOperation;
            
            if (op1 != null && !forceNewOp)
            {
                op1.Value = value;
                RequestReapply();
            }
            else
            {
                CASOperationStack.Instance.Push(new FitOperation(value));
            }
        }

        /// <summary>
        /// Same update-or-push rule as RequestMorphFit, applied to ThinOperation.
        /// </summary>
        public void RequestMorphThin(float value, bool forceNewOp)
        {
            Operation op = CASOperationStack.Instance.Top();
            ThinOperation op1 = op as ThinOperation;
            
            if (op1 != null && !forceNewOp)
            {
                op1.Value = value;
                RequestReapply();
            }
            else
            {
                CASOperationStack.Instance.Push(new ThinOperation(value));
            }
        }

        /// <summary>
        /// Same update-or-push rule as RequestMorphFit, applied to FatOperation.
        /// </summary>
        public void RequestMorphFat(float value, bool forceNewOp)
        {
            Operation op = CASOperationStack.Instance.Top();
            FatOperation op1 = op as FatOperation;
            
            if (op1 != null && !forceNewOp)
            {
                op1.Value = value;
                RequestReapply();
            }
            else
            {
                CASOperationStack.Instance.Push(new FatOperation(value));
            }
        }

        /// <summary>
        /// Sets the thin and fat values together on one operation, so a combined change occupies a
        /// single stack entry.
        /// </summary>
        public void RequestMorphThinFat(float thin, float fat, bool forceNewOp)
        {
            Operation op = CASOperationStack.Instance.Top();
            ThinFatOperation op1 = op as ThinFatOperation;
            
            if (op1 != null && !forceNewOp)
            {
                op1.Thin = thin;
                op1.Fat = fat;
                RequestReapply();
            }
            else
            {
                CASOperationStack.Instance.Push(new ThinFatOperation(thin, fat));
            }
        }

        /// <summary>
        /// Here finalize is stored on the operation, so a call with finalize true updates the open
        /// entry and closes it. For example, calls (2,false), (3,false), (4,true), (5,false) leave
        /// two entries: one finalized at 4, then an open one at 5.
        /// </summary>
        public void RequestSetNumCurls(float numCurls, bool finalize)
        {
            SetNumCurlsOperation op = CASOperationStack.Instance.Top() as SetNumCurlsOperation;
            if (op != null && op.Finalize == false)
            {
                op.NumCurls = numCurls;
                op.Finalize = finalize;
                RequestReapply();
                return;
            }
            op = new SetNumCurlsOperation(numCurls, finalize);
            CASOperationStack.Instance.Push(op);
        }

        /// <summary>
        /// Reads from mBuilder, not from the operation stack.
        /// </summary>
        public float GetNumCurls()
        {
            return mBuilder.NumCurls;
        }

        /// <summary>
        /// Same update-or-push rule as RequestSetNumCurls, applied to the fur map key.
        /// </summary>
        public void RequestSetFurMap(ResourceKey furMap, bool finalize)
        {
            SetFurMapOperation op = CASOperationStack.Instance.Top() as SetFurMapOperation;
            if (op != null && op.Finalize == false)
            {
                op.FurMap = furMap;
                op.Finalize = finalize;
                RequestReapply();
                return;
            }
            op = new SetFurMapOperation(furMap, finalize);
            CASOperationStack.Instance.Push(op);
        }

        public ResourceKey GetFurMap()
        {
            return mBuilder.FurMap;
        }

        /// <summary>
        /// Same rule as RequestSetNumCurls for curl size; the matching getter below reads
        /// mBuilder.CurlPixelRadius.
        /// </summary>
        public void RequestSetCurlSize(float size, bool finalize)
        {
            SetCurlSizeOperation op = CASOperationStack.Instance.Top() as SetCurlSizeOperation;
            if (op != null && op.Finalize == false)
            {
                op.Size = size;
                op.Finalize = finalize;
                RequestReapply();
                return;
            }
            op = new SetCurlSizeOperation(size, finalize);
            CASOperationStack.Instance.Push(op);
        }

        public float GetCurlSize()
        {
            return mBuilder.CurlPixelRadius;
        }

        public ResourceKey GetSkinToneRamp()
        {
            return mBuilder.SkinToneRamp;
        }

        public ResourceKey GetSkinToneKey()
        {
            return mBuilder.SkinTone;
        }

        /// <summary>
        /// Returns the mSkinToneRamps field itself, so callers get the same list instance this
        /// object holds.
        /// </summary>
        public List<ResourceKey> GetSkinToneRamps()
        {
            return mSkinToneRamps;
        }

        /// <summary>
        /// Update-or-push on SkinToneOperation; as with the morph requests, a run ends only through
        /// forceNewOp or another operation on top.
        /// </summary>
        public void RequestSkinTone(float value, bool forceNewOp)
        {
            Operation op = CASOperationStack.Instance.Top();
            SkinToneOperation op1 = op as SkinToneOperation;
            
            if (op1 != null && !forceNewOp)
            {
                op1.Value = value;
                RequestReapply();
            }
            else
            {
                CASOperationStack.Instance.Push(new SkinToneOperation(value));
            }
        }

        /// <summary>
        /// With appendToFacialBlend, the weight is attached to the DualSetBlendAmountOperation on
        /// top through SetupNormalMapTweak. If the top holds something else, the value is dropped,
        /// nothing is pushed, and no reapply is requested in that branch.
        /// </summary>
        public void RequestSecondaryNormalMapWeight(uint index, float value, bool appendToFacialBlend)
        {
            Operation op = CASOperationStack.Instance.Top();
            if (appendToFacialBlend)
            {
                DualSetBlendAmountOperation op1 = op as DualSetBlendAmountOperation;
                if (op1 != null)
                {
                    op1.SetupNormalMapTweak(index, value);
                }
            }
            else
            {
                // Reuses the top SetSecondaryNormalMapWeightOperation only for the same index; a
                // different index, or no such operation on top, pushes a new one.
                SetSecondaryNormalMapWeightOperation op2 = op as SetSecondaryNormalMapWeightOperation;
                if (op2 != null && op2.Index == index)
                {
                    op2.Value = value;
                    RequestReapply();
                }
                else
                {
                    CASOperationStack.Instance.Push(new SetSecondaryNormalMapWeightOperation(index, value));
                }
            }
        }

        public ArrayList GetSkinTonePresets()
        {
            // Returns the cached mSkinTonePresets list itself rather than a copy.
            return mSkinTonePresets;
        }

        /// <summary>
        /// Always pushes, so choosing a preset is never merged with an earlier entry.
        /// </summary>
        public void RequestSetSkinTonePreset(Sims3.SimIFace.CAS.SkinTonePreset preset)
        {
            CASOperationStack.Instance.Push(new SkinTonePresetOperation(preset.skinToneResourceKey, preset.amount, true));
        }

        /// <summary>
        /// Differs from RequestSetSkinTonePreset only by passing false instead of true as the third
        /// constructor argument.
        /// </summary>
        public void RequestForceSetSkinTonePreset(Sims3.SimIFace.CAS.SkinTonePreset preset)
        {
            CASOperationStack.Instance.Push(new SkinTonePresetOperation(preset.skinToneResourceKey, preset.amount, false));
        }

        /// <summary>
        /// Filters by the current Species here; the helper also reads the current Age.
        /// </summary>
        public List<FacialBlend> GetFurBlends()
        {
            return GetFurBlends(Species);
        }

        /// <summary>
        /// Elder is mapped to Adult before the check, so elders are offered adult fur blends. One
        /// specific blend instance id is always excluded, and every other blend must support the
        /// combined species and age flags.
        /// </summary>
        private static bool FurBlendFitsSpecies(FacialBlend blend, CASAgeGenderFlags species, CASAgeGenderFlags age)
        {
            if (age == CASAgeGenderFlags.Elder)
            {
                age = CASAgeGenderFlags.Adult;
            }
            return blend.GetKey().InstanceId != 17297204532202769992UL && blend.SupportsAgeGenderSpecies(species | age);
        }

        /// <summary>
        /// Horses always get an empty list. Other species get the entries of mFurBlends that pass
        /// FurBlendFitsSpecies, kept in mFurBlends order.
        /// </summary>
        private List<FacialBlend> GetFurBlends(CASAgeGenderFlags species)
        {
            List<FacialBlend> list = new List<FacialBlend>();
            if (species != CASAgeGenderFlags.Horse)
            {
                foreach (FacialBlend facialBlend in mFurBlends)
                {
                    if (FurBlendFitsSpecies(facialBlend, species, Age))
                    {
                        list.Add(facialBlend);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same update-or-push rule as RequestSetNumCurls. A merged call replaces the stored
        /// dictionary with the caller's reference; it does not combine entries from both
        /// dictionaries.
        /// </summary>
        public void RequestSetBlendAmounts(Dictionary<FacialBlend, float> blends, bool finalize)
        {
            SetBlendAmountsOperation op = CASOperationStack.Instance.Top() as SetBlendAmountsOperation;
            if (op != null && op.Finalize == false)
            {
                op.Blends = blends;
                op.Finalize = finalize;
                RequestReapply();
                return;
            }
            op = new SetBlendAmountsOperation(blends, finalize);
            CASOperationStack.Instance.Push(op);
        }

        /// <summary>
        /// Lists every key of one resource type found by KeySearch, boxed as objects and in
        /// KeySearch order. FindCurrentHairColorPresetIndex searches the same type, so when it does
        /// not filter, its result indexes this list.
        /// </summary>
        public List<object> GetHairColorPresets()
        {
            List<object> list = new List<object>();
            KeySearch keySearch = new KeySearch(103965146u);
            foreach (ResourceKey val in keySearch)
            {
                list.Add(val);
            }
            return list;
        }

        /// <summary>
        /// Same enumeration as GetHairColorPresets for a different resource type, returned as typed
        /// keys.
        /// </summary>
        public List<ResourceKey> GetMakeupColorPresets()
        {
            List<ResourceKey> list = new List<ResourceKey>();
            KeySearch keySearch = new KeySearch(979742505u);
            foreach (ResourceKey item in keySearch)
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Collects the four active colours of the sim's hair, or of its facial hair for any body
        /// type other than Hair. It then returns the position of the first preset whose four stored
        /// colours all match, or -1 when none does.
        /// </summary>
        public int FindCurrentHairColorPresetIndex(BodyTypes bodyType, bool filterUserOnly)
        {
            Color[] array = new Color[4];
            for (var i = 0; i < 4; i++)
            {
                if (bodyType == BodyTypes.Hair)
                {
                    array[i] = mCurrentSimData.HairColors[i].ActiveColor;
                }
                else
                {
                    array[i] = mCurrentSimData.FacialHairColors[i].ActiveColor;
                }
            }
            // num counts only presets that pass the filter, so with filterUserOnly true the result
            // is a position among custom-content presets. For example, if the third key is the
            // first custom one and it matches, the result is 0, not 2.
            int num = 0;
            KeySearch keySearch = new KeySearch(103965146u);
            foreach (ResourceKey current in keySearch)
            {
                if (!filterUserOnly || (filterUserOnly && Sims3.SimIFace.CustomContent.DownloadContent.IsCustomContent(current)))
                {
                    Sims3.Metadata.ColorInfo colorInfo = Sims3.Gameplay.Core.ColorInfoAccess.GetColorInfo(current);

                    // All four slots must be equal; a single differing colour skips the preset.
                    if (colorInfo.Colors[0] == array[0] && colorInfo.Colors[1] == array[1]
                        && colorInfo.Colors[2] == array[2] && colorInfo.Colors[3] == array[3])
                    {
                        return num;
                    }
                    num++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Always pushes; preset choices are not merged with an earlier hair colour entry.
        /// </summary>
        public void RequestSetHairColorPreset(BodyTypes bodyType, ResourceKey key)
        {
            CASOperationStack.Instance.Push(new SetHairColorPresetOperation(bodyType, key));
        }

        /// <summary>
        /// Picks which GeneticColor to read by body type. index selects the slot for facial hair,
        /// hair and the horse manager's per-part lists; the eyebrow and body-hair cases hold one
        /// colour and do not use it. index must be within the chosen array.
        /// </summary>
        public Color GetHairColor(BodyTypes bodyType, int index)
        {
            GeneticColor toReturn;
            switch (bodyType)
            {
                case (BodyTypes)16:
                    toReturn = mCurrentSimData.FacialHairColors[index];
                    break;
                case (BodyTypes)22:
                    toReturn = mCurrentSimData.EyebrowColor;
                    break;
                case (BodyTypes)39:
                case (BodyTypes)40:
                case (BodyTypes)41:
                case (BodyTypes)42:
                case (BodyTypes)43:
                case (BodyTypes)44:
                case (BodyTypes)45:
                case (BodyTypes)46:
                    toReturn = mCurrentSimData.BodyHairColor;
                    break;
                // The cases below read the matching colour array from the sim's HorseManager. When
                // the data is not a SimDescription, or its PetManager is not a HorseManager, they
                // fall back to the main hair colours at the same index.
                case (BodyTypes)50:
                    {
                        SimDescription sim = mCurrentSimData as SimDescription;
                        if (sim != null)
                        {
                            Sims3.Gameplay.ActorSystems.HorseManager mane = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
                            if (mane != null)
                            {
                                toReturn = mane.ManeHairColors[index];
                                break;
                            }
                        }
                        toReturn = mCurrentSimData.HairColors[index];
                        break;
                    }
                case (BodyTypes)48:
                    {
                        SimDescription sim = mCurrentSimData as SimDescription;
                        if (sim != null)
                        {
                            Sims3.Gameplay.ActorSystems.HorseManager tail = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
                            if (tail != null)
                            {
                                toReturn = tail.TailHairColors[index];
                                break;
                            }
                        }
                        toReturn = mCurrentSimData.HairColors[index];
                        break;
                    }
                case (BodyTypes)55:
                    {
                        SimDescription sim = mCurrentSimData as SimDescription;
                        if (sim != null)
                        {
                            Sims3.Gameplay.ActorSystems.HorseManager hoof = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
                            if (hoof != null)
                            {
                                toReturn = hoof.HoofHairColors[index];
                                break;
                            }
                        }
                        toReturn = mCurrentSimData.HairColors[index];
                        break;
                    }
                case (BodyTypes)59:
                    {
                        SimDescription sim = mCurrentSimData as SimDescription;
                        if (sim != null)
                        {
                            Sims3.Gameplay.ActorSystems.HorseManager unicorn = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
                            if (unicorn != null)
                            {
                                toReturn = unicorn.UnicornBeardHairColors[index];
                                break;
                            }
                        }
                        toReturn = mCurrentSimData.HairColors[index];
                        break;
                    }
                // Hair and any body type not listed above read the main hair colours.
                case BodyTypes.Hair:
                default:
                    toReturn = mCurrentSimData.HairColors[index];
                    break;
            }
            return toReturn.ActiveColor;
        }

        /// <summary>
        /// Merges only when the open SetHairColorOperation on top targets the same body type and
        /// the same colour index; changing either pushes a new operation. The finalize argument is
        /// stored only on the merged path, because the constructor below does not take it.
        /// </summary>
        public void RequestSetHairColor(BodyTypes bodyType, int index, Color color, bool finalize)
        {
            mRequestModelDirty = true;
            Operation op = CASOperationStack.Instance.Top();
            SetHairColorOperation op1 = op as SetHairColorOperation;
            
            if (op1 != null && op1.BodyType == bodyType && index == op1.Index && op1.Finalize == false)
            {
                op1.Color = color;
                op1.Finalize = finalize;
                RequestReapply();
                return;
            }
            CASOperationStack.Instance.Push(new SetHairColorOperation(bodyType, index, color));
        }

        /// <summary>
        /// This toggle and the two after it each push their own operation on every call, with no
        /// merging.
        /// </summary>
        public void RequestBeardUsesHairColor(bool value)
        {
            CASOperationStack.Instance.Push(new SetBeardUseHairColorOperation(value));
        }

        public void RequestEyebrowsUseHairColor(bool value)
        {
            CASOperationStack.Instance.Push(new SetEyebrowsUseHairColorOperation(value));
        }

        public void RequestBodyHairUseHairColor(bool value)
        {
            CASOperationStack.Instance.Push(new SetBodyHairUseHairColorOperation(value));
        }

        /// <summary>
        /// Merges when the open operation on top has the same body type. On that path the colour
        /// list is copied into a new array, and the eyebrow colour and finalize flag are replaced.
        /// </summary>
        public void RequestSetAllHairColor(BodyTypes bodyType, List<Color> colors, bool includeEyeBrow, Color eyeBrowColor, bool finalize)
        {
            mRequestModelDirty = true;
            Operation op = CASOperationStack.Instance.Top();
            SetAllHairColorOperation op1 = op as SetAllHairColorOperation;
            
            if (op1 != null && op1.BodyType == bodyType && op1.Finalize == false)
            {
                op1.Colors = colors.ToArray();
                op1.Color = eyeBrowColor;
                op1.Finalize = finalize;
                RequestReapply();
                return;
            }
            CASOperationStack.Instance.Push(new SetAllHairColorOperation(bodyType, colors.ToArray(), includeEyeBrow, eyeBrowColor));
        }

        /// <summary>
        /// Creates the household at most once: after the first call the handle no longer equals
        /// kBadObjectGuid, so later calls keep the same household.
        /// </summary>
        public void CreateHousehold()
        {
            if (mHouseholdScriptHandle == Simulator.kBadObjectGuid)
            {
                mHouseholdScriptHandle = Household.Create().ObjectId;
            }
        }

        /// <summary>
        /// Requests large and extra-large thumbnails for the household, then returns a key for the
        /// extra-large one, using the household id as the instance. It reads the household through
        /// mHouseholdScriptHandle, so CreateHousehold is expected to have run first.
        /// </summary>
        public ThumbnailKey GetHouseholdThumbnailKey()
        {
            IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
            Household script = proxy.Target as Household;
            ThumbnailManager.GenerateHouseholdThumbnail(script.HouseholdId, script.HouseholdId,
                ThumbnailSizeMask.Large | ThumbnailSizeMask.ExtraLarge);
            ResourceKey targetKey = new ResourceKey(script.HouseholdId, 188367198u, 0u);
            return new ThumbnailKey(targetKey, ThumbnailSize.ExtraLarge);
        }

        /// <summary>
        /// Returns an empty list when the handle is not valid; otherwise returns the descriptions
        /// of CurrentMembers in member order.
        /// </summary>
        public List<ISimDescription> GetSimsInHousehold()
        {
            var list = new List<ISimDescription>();
            if (mHouseholdScriptHandle.IsValid)
            {
                IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
                Household household = proxy.Target as Household;

                for (int i = 0; i < household.CurrentMembers.Count; i++)
                {
                    list.Add(household.CurrentMembers[i].mSimDescription);
                }
            }
            return list;
        }

        /// <summary>
        /// Gathers the members' descriptions and sets family funds from GetHouseholdStartingFunds.
        /// Returns false, with nothing changed, when there is no valid household handle.
        /// </summary>
        public bool SetHouseholdStartingFunds()
        {
            if (mHouseholdScriptHandle.IsValid)
            {
                IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
                Household household = proxy.Target as Household;
                var list2 = new List<ISimDescription>();
                for (int i = 0; i < household.CurrentMembers.Count; i++)
                {
                    list2.Add(household.CurrentMembers[i].mSimDescription);
                }
                household.SetFamilyFunds(GetHouseholdStartingFunds(list2));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from kStartingFundsForFamily minus one adult share, so a lone adult gets exactly
        /// kStartingFundsForFamily. It then adds an amount per human by age and per other member by
        /// species. For example, one adult and one cat give kStartingFundsForFamily + kMoneyPerCat;
        /// an empty list gives kStartingFundsForFamily - kMoneyPerAdultElder.
        /// </summary>
        public static int GetHouseholdStartingFunds(List<ISimDescription> sims)
        {
            int num = (kStartingFundsForFamily - kMoneyPerAdultElder);
            foreach (ISimDescription current in sims)
            {
                if (current.IsHuman)
                {
                    var age = current.Age;
                    // The switch matches exact age values, so an age not listed here adds nothing.
                    switch (age)
                    {
                        case CASAgeGenderFlags.Baby:
                            num += kMoneyPerBaby;
                            break;
                        case CASAgeGenderFlags.Toddler:
                            num += kMoneyPerToddler;
                            break;
                        case CASAgeGenderFlags.Child:
                            num += kMoneyPerChild;
                            break;
                        case CASAgeGenderFlags.Teen:
                            num += kMoneyPerTeen;
                            break;
                        case CASAgeGenderFlags.YoungAdult:
                        case CASAgeGenderFlags.Adult:
                        case CASAgeGenderFlags.Elder:
                            num += kMoneyPerAdultElder;
                            break;
                    }
                }
                else
                {
                    // Species not listed here add nothing.
                    switch (current.Species)
                    {
                        case CASAgeGenderFlags.Dog:
                            num += kMoneyPerDog;
                            break;
                        case CASAgeGenderFlags.LittleDog:
                            num += kMoneyPerLittleDog;
                            break;
                        case CASAgeGenderFlags.Cat:
                            num += kMoneyPerCat;
                            break;
                        case CASAgeGenderFlags.Horse:
                            num += kMoneyPerHorse;
                            break;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Builds one text line per sim description, holding the key of its first Everyday outfit.
        /// </summary>
        public void DumpHousehold()
        {
            String dump = "";
            IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
            Household household = proxy.Target as Household;
            foreach (SimDescription sd in household.AllSimDescriptions)
            {
                var outfit = (sd.GetOutfits(OutfitCategories.Everyday)[0]) as SimOutfit;
                dump += sd.FirstName + " " + sd.FirstName + "Outfit.EveryDay[0] : " + outfit.Key.ToString() + "\n";
            }
        }

        /// <summary>
        /// Goes through RequestGenderChange with the gender the builder already has, rather than
        /// taking a separate reset path.
        /// </summary>
        public void ResetPreviewSim()
        {
            RequestGenderChange(mBuilder.Gender);
        }
    }
}
