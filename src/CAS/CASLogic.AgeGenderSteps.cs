/*
 * Holds undoable steps for character-editor operations. Each step stores old and new state and
 * calls back into the CASLogic singleton's Execute methods on Apply and Undo. The pelt-layer steps
 * read a part's compositor patterns, edit named Complate variables (Opacity, Rotation,
 * Translation, ScaleX, ScaleY), call Process, and reapply the rebuilt preset string to the part.
 * The gender, age and species steps do the full outfit rebuild on the first Apply and keep the
 * resulting outfit. Later Applies only set the attribute and that stored outfit, and Undo restores
 * the outfit captured before the change. Each of these three steps raises OnSimAgeGenderChanged or
 * OnSimSpeciesChanged when a handler is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3;
using Sims3.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.CAS
{
    public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, Sims3.UI.CAS.ICASModel
    {
        #region Operations
        private partial class ReplacePresetEntryForPartStep : CASLogic.Operation.Step
        {
            /// <summary>
            /// Replaces the key and pattern-dictionary pair held as the new preset, so the same
            /// step can be pointed at a different preset without building a new one.
            /// </summary>
            public void SetPreset(KeyValuePair<string, Dictionary<string, Complate>> preset)
            {
                this.mNewPreset = preset;
            }
        }
        /// <summary>
        /// The caller supplies both strings, so Undo and Apply just reapply one or the other.
        /// Nothing is read back from the builder, unlike ApplyPresetStringToPartStep.
        /// </summary>
        private class ReplacePresetStringForPartStep : CASLogic.Operation.Step
        {
            private CASPart mPart;
            private string mNewPreset;
            private string mOldPreset;

            public override void Undo()
            {
                GetSingleton().ExecuteApplyPresetStringToPart(this.mPart, this.mOldPreset);
            }
            public override void Apply()
            {
                GetSingleton().ExecuteApplyPresetStringToPart(this.mPart, this.mNewPreset);
            }

            /// <summary>
            /// The old preset must be the part's string before the change, because Undo writes it
            /// back unchanged.
            /// </summary>
            public ReplacePresetStringForPartStep(CASPart part, string preset, string oldPreset)
            {
                this.mPart = part;
                this.mNewPreset = preset;
                this.mOldPreset = oldPreset;
            }
            /// <summary>
            /// Only the new string changes. The old string stays as constructed, so Undo still
            /// returns to the state before the first edit even after repeated updates.
            /// </summary>
            public void SetPreset(string preset)
            {
                this.mNewPreset = preset;
            }
        }

        /// <summary>
        /// Takes only the new preset string and reads the old one from the builder at Apply time,
        /// so the step can be built before the part's current state is known.
        /// </summary>
        private class ApplyPresetStringToPartStep : CASLogic.Operation.Step
        {
            private CASPart mPart;
            private string mNewPreset;
            private string mOldPreset;
            private bool mFirstTime;

            public override void Undo()
            {
                // When the new preset is null or empty, Undo does nothing and the part keeps
                // whatever Apply left on it.
                if (!string.IsNullOrEmpty(this.mNewPreset))
                {
                    GetSingleton().ExecuteApplyPresetStringToPart(this.mPart, this.mOldPreset);
                }
            }
            public override void Apply()
            {
                if (this.mFirstTime)
                {
                    // The builder's current preset string for the part is read before the new
                    // string is written, which gives Undo its target.
                    this.mOldPreset = CASLogic.GetSingleton().mBuilder.GetDesignPresetString(this.mPart);
                }
                GetSingleton().ExecuteApplyPresetStringToPart(this.mPart, this.mNewPreset);
            }

            public ApplyPresetStringToPartStep(CASPart part, string preset)
            {
                this.mPart = part;
                this.mNewPreset = preset;
                this.mFirstTime = true;
            }
        }

        /// <summary>
        /// Apply and Undo pass the same source HSV table and base part to ExecuteApplyHueShiftPelt.
        /// They differ only in the shift vector: target on Apply, the initial shift on Undo.
        /// </summary>
        private class HueShiftPeltStep : CASLogic.Operation.Step
        {
            private CASPart mBasePart;
            private Vector3 mTargetHSV;
            private Vector3 mInitialHSVShift;
            /// <summary>
            /// Source HSV values keyed by resource, shared unchanged by Apply and Undo. Each one is
            /// shifted by either the target or the initial shift.
            /// </summary>
            private Dictionary<ResourceKey, Vector3[]> mSourceHSVs;

            public override void Undo()
            {
                GetSingleton().ExecuteApplyHueShiftPelt(this.mSourceHSVs, this.mBasePart, this.mInitialHSVShift);
            }

            public override void Apply()
            {
                GetSingleton().ExecuteApplyHueShiftPelt(this.mSourceHSVs, this.mBasePart, this.mTargetHSV);
            }

            public HueShiftPeltStep(Vector3 targetHSV, CASPart basePart, Dictionary<ResourceKey, Vector3[]> sourceHSVs, Vector3 initialHSVShift)
            {
                this.mTargetHSV = targetHSV;
                this.mSourceHSVs = sourceHSVs;
                this.mInitialHSVShift = initialHSVShift;
                this.mBasePart = basePart;
            }
        }

        /// <summary>
        /// Changes one layer's opacity and moves every linked layer by the same amount, so their
        /// relative opacities stay fixed.
        /// </summary>
        private class SetPeltLayersOpacityStep : CASLogic.Operation.Step
        {
            private CASPart mPart;
            /// <summary>
            /// Opacity of each linked layer when the step was built. Undo writes these back
            /// directly, and Apply adds the offset to them. Null means only the main part is
            /// changed.
            /// </summary>
            private Dictionary<CASPart, float> mLinkedPartOpacities;
            private float mOldOpacity;
            private float mNewOpacity;

            public override void Undo()
            {
                SetPartOpacity(mPart, mOldOpacity);
                if (mLinkedPartOpacities != null)
                {
                    foreach (KeyValuePair<CASPart, float> entry in mLinkedPartOpacities)
                    {
                        SetPartOpacity(entry.Key, entry.Value);
                    }
                }
            }
            public override void Apply()
            {
                SetPartOpacity(mPart, mNewOpacity);
                if (mLinkedPartOpacities != null)
                {
                    // The offset is taken from the stored original values, so repeated Applies
                    // don't add up. Example: old 0.5, new 0.8 gives offset 0.3, and a linked layer
                    // stored at 0.3 becomes 0.6. No clamping happens here, so a linked value of
                    // 0.9 would become 1.2.
                    float offset = mNewOpacity - mOldOpacity;
                    foreach (KeyValuePair<CASPart, float> entry in mLinkedPartOpacities)
                    {
                        SetPartOpacity(entry.Key, entry.Value + offset);
                    }
                }
            }

            public SetPeltLayersOpacityStep(CASPart part, Dictionary<CASPart, float> linkedPartOpacities, float oldOpacity, float newOpacity)
            {
                mPart = part;
                mLinkedPartOpacities = linkedPartOpacities;
                mOldOpacity = oldOpacity;
                mNewOpacity = newOpacity;
            }
            /// <summary>
            /// Looks up the part's own pattern Complate by the preset key. It returns without
            /// change when that entry or its Opacity variable is missing. Otherwise it writes the
            /// value, processes, rebuilds the preset string from the same pair and applies it to
            /// the part at once.
            /// </summary>
            private void SetPartOpacity(CASPart part, float opacity)
            {
                KeyValuePair<string, Dictionary<string, Complate>> preset = CompositorUtil.GetPatternsFromCASPart(part);
                Complate c = null;
                if (preset.Value.TryGetValue(preset.Key, out c))
                {
                    Complate.Variable var = c.FindVariable("Opacity");
                    if (var == null)
                    {
                        return;
                    }
                    var.Value = MakeRenderSafeFloatString(opacity);
                    // Process runs on the edited Complate before the preset string is built from
                    // the pair that holds it.
                    c.Process();
                    string presetString = CompositorUtil.GetPresetString(preset);
                    GetSingleton().ExecuteApplyPresetStringToPart(part, presetString);
                }
            }
        }

        /// <summary>
        /// Rotates one layer and its linked layers together about a shared center, turning each
        /// layer's angle and swinging its position around the center by the same delta.
        /// </summary>
        private class SetPeltLayersRotationStep : CASLogic.Operation.Step
        {
            private CASPart mPart;
            /// <summary>
            /// Per linked part: x and y are its translation and z its rotation in degrees, all
            /// taken before the change. Every Apply and Undo starts from these values.
            /// </summary>
            private Dictionary<CASPart, Vector3> mLinkedPartRotations;
            /// <summary>
            /// Main part's translation in x and y and its starting angle in z, in the same layout
            /// as the linked entries.
            /// </summary>
            private Vector3 mOldRotation;
            /// <summary>
            /// Absolute target angle for the main part in degrees. The linked parts get the same
            /// delta, not this angle.
            /// </summary>
            private float mNewRotation;
            private Vector2 mCenterPoint;

            public override void Undo()
            {
                // Undo passes a delta of 0, which writes back each stored angle and leaves the
                // stored translation unrotated. That restores the exact original values.
                SetPartRotation(mPart, mOldRotation, 0);
                if (mLinkedPartRotations != null)
                {
                    foreach (KeyValuePair<CASPart, Vector3> entry in mLinkedPartRotations)
                    {
                        SetPartRotation(entry.Key, entry.Value, 0);
                    }
                }
            }
            public override void Apply()
            {
                // Example: main z of 30 and new rotation 100 give offset 70. A linked layer at z
                // 300 becomes 370, which wraps to 10.
                float offset = mNewRotation - mOldRotation.z;
                SetPartRotation(mPart, mOldRotation, offset);
                if (mLinkedPartRotations != null)
                {
                    foreach (KeyValuePair<CASPart, Vector3> entry in mLinkedPartRotations)
                    {
                        SetPartRotation(entry.Key, entry.Value, offset);
                    }
                }
            }

            public SetPeltLayersRotationStep(CASPart part, Dictionary<CASPart, Vector3> linkedPartRotations, Vector2 centerPoint, Vector3 oldRotation, float newRotation)
            {
                mPart = part;
                mLinkedPartRotations = linkedPartRotations;
                mOldRotation = oldRotation;
                mNewRotation = newRotation;
                mCenterPoint = centerPoint;
            }
            /// <summary>
            /// Returns early if the pattern entry or its Rotation variable is missing. Otherwise
            /// the angle is written first and Translation second, and Process and the preset
            /// reapply run only after both are set.
            /// </summary>
            private void SetPartRotation(CASPart part, Vector3 initRotationInfo, float delta)
            {
                KeyValuePair<string, Dictionary<string, Complate>> preset = CompositorUtil.GetPatternsFromCASPart(part);
                Complate c = null;
                if (preset.Value.TryGetValue(preset.Key, out c))
                {
                    Complate.Variable var = c.FindVariable("Rotation");
                    if (var == null)
                    {
                        return;
                    }
                    float newRot = initRotationInfo.z + delta;
                    // One wrap step brings z + delta into [0, 360) only when the sum lies in
                    // [-360, 720).
                    if (newRot >= 360)
                    {
                        newRot -= 360;
                    }
                    if (newRot < 0)
                    {
                        newRot += 360;
                    }
                    var.Value = MakeRenderSafeFloatString(newRot);

                    var = c.FindVariable("Translation");
                    if (var == null)
                    {
                        return;
                    }
                    Vector2 newPoint = new Vector2(initRotationInfo.x, initRotationInfo.y);
                    // The degree delta becomes radians (90 becomes π/2), and the stored position
                    // turns about mCenterPoint by that angle. This keeps the layer's place
                    // relative to the center matching its new angle.
                    newPoint = CASLogic.RotatePoint(newPoint, mCenterPoint, (delta / 360) * 2 * Math.PI);
                    // Translation is stored as a single "x,y" string.
                    var.Value = MakeRenderSafeFloatString(newPoint.x) + "," + MakeRenderSafeFloatString(newPoint.y);

                    c.Process();
                    string presetString = CompositorUtil.GetPresetString(preset);
                    GetSingleton().ExecuteApplyPresetStringToPart(part, presetString);
                }
            }
        }

        /// <summary>
        /// Scales and moves the main layer and its companion layers as one group, in the frame of
        /// the group's rotation. Undo replays the same math with factors 1 and the old center,
        /// which gives back each layer's stored scale and position exactly.
        /// </summary>
        private class SetPeltLayersTranslationScaleStep : CASLogic.Operation.Step
        {
            private SetPeltLayersTranslationScaleOperation.TranslationScaleInfo mMainTranslation;
            /// <summary>
            /// Companion layers that get the same scale factors and center move as the main one.
            /// Null means only the main layer is changed.
            /// </summary>
            private List<SetPeltLayersTranslationScaleOperation.TranslationScaleInfo> mTranslationScaleInfos;
            /// <summary>
            /// Factors applied to each layer's stored scale, not to its current scale.
            /// </summary>
            private float mScaleScaleX;
            private float mScaleScaleY;
            private Vector2 mNewCenterPoint;
            private Vector2 mOldCenterPoint;
            /// <summary>
            /// Group rotation in degrees, used to undo and redo the rotation around the scaling.
            /// </summary>
            private float mRotation;

            public override void Undo()
            {
                DoTranslationScale(mMainTranslation, 1, 1, mOldCenterPoint);
                if (mTranslationScaleInfos != null)
                {
                    foreach (SetPeltLayersTranslationScaleOperation.TranslationScaleInfo info in mTranslationScaleInfos)
                    {
                        DoTranslationScale(info, 1, 1, mOldCenterPoint);
                    }
                }
            }
            public override void Apply()
            {
                DoTranslationScale(mMainTranslation, mScaleScaleX, mScaleScaleY, mNewCenterPoint);
                if (mTranslationScaleInfos != null)
                {
                    foreach (SetPeltLayersTranslationScaleOperation.TranslationScaleInfo info in mTranslationScaleInfos)
                    {
                        DoTranslationScale(info, mScaleScaleX, mScaleScaleY, mNewCenterPoint);
                    }
                }
            }

            public SetPeltLayersTranslationScaleStep(SetPeltLayersTranslationScaleOperation.TranslationScaleInfo mainTranslationInfo ,List<SetPeltLayersTranslationScaleOperation.TranslationScaleInfo> TranslationScaleInfos, float scaleScaleX, float scaleScaleY, Vector2 newCenterPoint, Vector2 oldCenterPoint, float rotation)
            {
                mMainTranslation = mainTranslationInfo;
                mTranslationScaleInfos = TranslationScaleInfos;
                mScaleScaleX = scaleScaleX;
                mScaleScaleY = scaleScaleY;
                mNewCenterPoint = newCenterPoint;
                mOldCenterPoint = oldCenterPoint;
                mRotation = rotation;
            }
            /// <summary>
            /// Writes ScaleX, ScaleY and Translation on the part's pattern Complate, returning
            /// early if the entry or any of these variables is missing. It then processes and
            /// reapplies the preset string. The Rotation variable is read first, but only mRotation
            /// is used in the math.
            /// </summary>
            private void DoTranslationScale(SetPeltLayersTranslationScaleOperation.TranslationScaleInfo info, float scaleScaleX, float scaleScaleY, Vector2 centerPoint)
            {
                KeyValuePair<string, Dictionary<string, Complate>> preset = CompositorUtil.GetPatternsFromCASPart(info.Part);
                Complate c = null;
                if (preset.Value.TryGetValue(preset.Key, out c))
                {
                    Complate.Variable var = null;
                    var = c.FindVariable("Rotation");
                    float rotation = 0;
                    if (var != null)
                    {
                        rotation = float.Parse(var.Value);
                    }

                    var = c.FindVariable("ScaleX");
                    if (var == null)
                    {
                        return;
                    }
                    // Uses the scale stored in the info rather than the live value, so Applies
                    // don't compound. Example: stored 0.5 with factor 2 gives 1.0, and Undo's
                    // factor 1 gives 0.5 again.
                    float finalValue = info.ScaleX * scaleScaleX;
                    var.Value = MakeRenderSafeFloatString(finalValue);

                    var = c.FindVariable("ScaleY");
                    if (var == null)
                    {
                        return;
                    }
                    finalValue = info.ScaleY * scaleScaleY;
                    var.Value = MakeRenderSafeFloatString(finalValue);

                    var = c.FindVariable("Translation");
                    if (var == null)
                    {
                        return;
                    }

                    double theta = Sims3.SimIFace.MathUtils.Degree2Radian(mRotation);
                    // The position turns by -θ about the old center into the unrotated frame. Its
                    // offset from the old center is scaled per axis and placed at the new center,
                    // then turned back by θ. Example with θ 0: position (3,4), old center (1,1),
                    // factors 2 and 2, new center (5,5) gives offset (2,3), scaled to (4,6), final
                    // (9,11).
                    Vector2 newVector = CASLogic.RotatePoint(info.Position, mOldCenterPoint, -theta);
                    float x2 = newVector.x - mOldCenterPoint.x;
                    float y2 = newVector.y - mOldCenterPoint.y;
                    float xFinal = x2 * scaleScaleX + centerPoint.x;
                    float yFinal = y2 * scaleScaleY + centerPoint.y;
                    newVector = new Vector2(xFinal, yFinal);
                    newVector = CASLogic.RotatePoint(newVector, centerPoint, theta);
                    var.Value = MakeRenderSafeFloatString(newVector.x) + "," + MakeRenderSafeFloatString(newVector.y);

                    c.Process();
                    string presetString = CompositorUtil.GetPresetString(preset);
                    GetSingleton().ExecuteApplyPresetStringToPart(info.Part, presetString);
                }
            }
        }

        /// <summary>
        /// Changes gender and rebuilds the outfit to suit it. Old gender and outfit are read on the
        /// first Apply, not in the constructor, so they reflect the state when the step first runs.
        /// </summary>
        private class SetGenderStep : CASLogic.Operation.Step
        {
            private SimOutfit mNewOutfit;
            private SimOutfit mOldOutfit;
            private CASAgeGenderFlags mOldGender;
            private CASAgeGenderFlags mNewGender;
            private bool mFirstTime = true;

            public SetGenderStep(CASAgeGenderFlags newGender)
            {
                this.mNewGender = newGender;
            }

            /// <summary>
            /// Gender is restored before the outfit, then the sim is refreshed and listeners get
            /// the current age with the old gender.
            /// </summary>
            public override void Undo()
            {
                CASLogic sCAS = GetSingleton();
                sCAS.ExecuteSetGender(mOldGender);
                sCAS.ExecuteSetOutfit(mOldOutfit);
                sCAS.UpdateCurrentSim(false);
                if (sCAS.OnSimAgeGenderChanged != null)
                {
                    sCAS.OnSimAgeGenderChanged(sCAS.Age, mOldGender);
                }
            }
            public override void Apply()
            {
                CASLogic sCAS = GetSingleton();
                // The first Apply does the full rebuild and keeps the result in mNewOutfit. Redo
                // only sets gender and that outfit, so the rebuild is never run twice.
                if (mFirstTime)
                {
                    mFirstTime = false;
                    mOldOutfit = CASLogic.GetSingleton().GetCurrentOutfit();
                    mOldGender = CASLogic.GetSingleton().Gender;

                    SimBuilder builder = CASLogic.GetSingleton().mBuilder;

                    // Records the preserved components of the current outfit under the old gender,
                    // before the clothing parts below are stripped.
                    OutfitUtils.PreserveUniform(sCAS.mBuilder, CASLogic.sDefaultPreserveComponents, sCAS.mCurrentOutfitCategory, mOldGender, sCAS.Age, sCAS.Species);

                    sCAS.ExecuteSetGender(mNewGender);

                    // These 15 body types are removed one at a time. Parts of any other body type
                    // stay on the builder through the gender change.
                    ArrayList bodyTypes = new ArrayList(new BodyTypes[]{
                                                            BodyTypes.Hat, 
                                                            BodyTypes.FullBody, 
                                                            BodyTypes.Top, 
                                                            BodyTypes.Bottom, 
                                                            BodyTypes.Shoes,
                                                            BodyTypes.UpperBody,
                                                            BodyTypes.Shoulders,
                                                            BodyTypes.FormalHat,
                                                            BodyTypes.Glasses,
                                                            BodyTypes.FormalGlasses,
                                                            BodyTypes.CompleteBody,
                                                            BodyTypes.CookingApron,
                                                            BodyTypes.Pelt,
                                                            BodyTypes.SkinDetailOpacity,
                                                            BodyTypes.Gloves
                                                        });

                    foreach (BodyTypes type in bodyTypes)
                    {
                        builder.RemoveParts(new BodyTypes[] { type });
                    }

                    // Puts the preserved components back under the new gender, onto the stripped
                    // builder.
                    OutfitUtils.ApplyPreservedUniform(sCAS.mBuilder, sCAS.mCurrentSimData, sCAS.mCurrentOutfitCategory, mNewGender, sCAS.Age, sCAS.Species);

                    // In SliderEdit mode, MakeGenderAppropriate is also given the
                    // WerewolfTransform category. Other modes use the default overload.
                    if (sCAS.CASMode == CASMode.SliderEdit)
                    {
                        CASLogic.GetSingleton().MakeGenderAppropriate(CASLogic.GetSingleton().mCurrentSimData, OutfitCategories.WerewolfTransform);
                    }
                    else
                    {
                        CASLogic.GetSingleton().MakeGenderAppropriate(CASLogic.GetSingleton().mCurrentSimData);
                    }

                    // A snapshot of the finished outfit is taken. The builder is then cleared and
                    // reloaded from that snapshot, so it holds exactly what a redo will set.
                    mNewOutfit = CASLogic.GetSingleton().GetCurrentOutfit();
                    builder.Clear(false);
                    OutfitUtils.SetOutfit(builder, mNewOutfit, sCAS.mCurrentSimData);
                }
                else
                {
                    sCAS.ExecuteSetGender(mNewGender);
                    sCAS.ExecuteSetOutfit(mNewOutfit);
                }

                // Both paths refresh the sim and report the new gender with the current age.
                sCAS.UpdateCurrentSim(false);

                if (sCAS.OnSimAgeGenderChanged != null)
                {
                    sCAS.OnSimAgeGenderChanged(sCAS.Age, mNewGender);
                }
            }
        }

        /// <summary>
        /// Re-ages only the WerewolfTransform outfit at index 0. It does nothing when the sim has
        /// no such outfit.
        /// </summary>
        private class SetWerewolfAge : CASLogic.Operation.Step
        {
            private SimDescriptionCore mSimDescCore;
            private SimBuilder mSimBuilder;
            private bool mFirstTime = true;
            /// <summary>
            /// Transformed outfit from the first Apply. Every Apply rebuilds from this same source,
            /// and Undo puts it back.
            /// </summary>
            private SimOutfit mOldTransformedOutfit;
            private CASAgeGenderFlags mNewAge;

            public SetWerewolfAge(CASAgeGenderFlags newAge)
            {
                this.mNewAge = newAge;
            }

            public override void Apply()
            {
                CASLogic sCAS = CASLogic.GetSingleton();
                if (mFirstTime)
                {
                    mFirstTime = false;
                    mOldTransformedOutfit = sCAS.mCurrentSimData.GetOutfit(OutfitCategories.WerewolfTransform, 0);
                }
                if (mOldTransformedOutfit != null)
                {
                    // A separate builder and a descriptor made from the current sim data do the
                    // work, so sCAS.mBuilder is not used. The builder is disposed after each
                    // Apply.
                    this.mSimBuilder = new SimBuilder();
                    this.mSimDescCore = new SimDescriptionCore(sCAS.mCurrentSimData);
                    
                    CachedWerewolfData cachedData = new CachedWerewolfData();
                    // Whatever CacheWerewolfData records is taken before the age change and
                    // written back to mCurrentSimData after it.
                    sCAS.CacheWerewolfData(ref cachedData, sCAS.mCurrentSimData);
                    
                    // now age change
                    AgeChangeWerewolfOutfit(mOldTransformedOutfit);
                    
                    // restore cached data
                    sCAS.RestoreCachedWerewolfData(cachedData, ref sCAS.mCurrentSimData);
                    
                    mSimBuilder.Dispose();
                    mSimDescCore = null;              
                }
            }

            public override void Undo()
            {
                // we can simply undo by restoring the transformed outfit
                CASLogic sCAS = CASLogic.GetSingleton();
                // The current transformed outfit at index 0 is dropped, and the snapshot is added
                // back in its place.
                sCAS.mCurrentSimData.RemoveOutfit(OutfitCategories.WerewolfTransform, 0, true);
                sCAS.mCurrentSimData.AddOutfit(mOldTransformedOutfit, OutfitCategories.WerewolfTransform, 0);
            }

            /// <summary>
            /// Updates the transformed outfit for the age change
            /// </summary>
            private void AgeChangeWerewolfOutfit(SimOutfit sourceOutfit)
            {
                try
                {

                    // Patterns are taken from the source outfit before any part changes and
                    // injected again at the end, onto whatever parts remain.
                    Dictionary<BodyTypes, ColorInfo> patterns = OutfitUtils.ExtractPatterns(sourceOutfit);

                    mSimDescCore.InitHairColors(sourceOutfit);
                    OutfitUtils.SetOutfit(this.mSimBuilder, sourceOutfit, this.mSimDescCore);

                    this.mSimBuilder.Age = this.mNewAge;

                    ResourceKey nakedKey = ResourceKey.kInvalidResourceKey;
                    // nakedKey comes from the first worn Head part and stays kInvalidResourceKey
                    // when none is worn.
                    List<CASPart> existingFullBody = this.mSimBuilder.GetWornParts(BodyTypes.Head);
                    if (existingFullBody.Count > 0)
                    {
                        nakedKey = OutfitUtils.GetNakedKey(existingFullBody[0]);
                    }

                    CASLogic sCAS = CASLogic.GetSingleton();
                    // The old age is taken from the outfit's own flags, masked with AgeMask, not
                    // from the live sim.
                    CASAgeGenderFlags oldAge = (CASAgeGenderFlags)(sourceOutfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask);

                    // Preserved components are recorded under the old age, the builder is made age
                    // appropriate, and they are applied back under the new age. The Head parts are
                    // read between these calls so the old and new head can be compared.
                    OutfitUtils.PreserveUniform(this.mSimBuilder, sWerewolfPreserveComponents, OutfitCategories.WerewolfTransform, sCAS.Gender, oldAge, sCAS.Species);
                    OutfitUtils.MakeAgeAppropriate(this.mSimBuilder, sCAS.OutfitCategory, nakedKey, this.mSimDescCore );

                    // remember existing shapes and current parts
                    List<CASPart> parts = this.mSimBuilder.GetWornParts(BodyTypes.Head);

                    OutfitUtils.ApplyPreservedUniformSpecific(this.mSimBuilder, this.mSimDescCore, OutfitCategories.WerewolfTransform, sCAS.Gender, this.mNewAge, sCAS.Species);

                    if (parts.Count > 0)
                    {
                        List<CASPart> newParts = this.mSimBuilder.GetWornParts(BodyTypes.Head);
                        if (newParts.Count > 0)
                        {
                            // The comparison is on the numeric flag values. When the old value is
                            // lower, the new head is the source and the old head is the one
                            // checked. Otherwise the roles are reversed.
                            bool sameShapeSizeDefault = oldAge < this.mSimBuilder.Age;
                            CASPart sourcePart = sameShapeSizeDefault ? newParts[0] : parts[0];
                            CASPart swapPart = sameShapeSizeDefault ? parts[0] : newParts[0];

                            // if no ancestor shape available, then swap parts
                            if (!OutfitUtils.IsAncestorPart(swapPart, sourcePart))
                            {
                                // When the checked part is not an ancestor of the source, the new
                                // head is removed and the earlier head is put back.
                                this.mSimBuilder.RemovePart(newParts[0]);
                                this.mSimBuilder.AddPart(parts[0]);
                            }
                        }
                    }

                    OutfitUtils.InjectPatterns(this.mSimBuilder, patterns);

                    // The rebuilt builder is stored as the werewolf outfit, then hair color is
                    // synced to the current outfit.
                    sCAS.StoreWerewolfOutfitToSupernaturalData(this.mSimBuilder);
                    sCAS.SynchronizeSimAndBuilderHairColorToOutfit(sCAS.GetCurrentOutfit());
                }
                catch (Exception ex)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Changes age and rebuilds the outfit. Trait checks run in the constructor, so they use
        /// the traits and species present when the step is created.
        /// </summary>
        private class SetAgeStep : CASLogic.Operation.Step
        {
            private CASAgeGenderFlags mNewAge;
            private CASAgeGenderFlags mOldAge;
            private SimOutfit mNewOutfit;
            private SimOutfit mOldOutfit;
            private List<Trait> mOldTraits;
            private List<ITraitEntryInfo> mRemovedTraits;
            private int mNumInvalidTraits;
            private int mTraitsOverLimit;
            private bool mFirstTime = true;

            public SetAgeStep(CASAgeGenderFlags newAge)
            {
                this.mNewAge = newAge;
                // Fills the trait lists and counts before any Apply, so Undo and Apply always have
                // them.
                ValidateTraitsForAge(newAge);
            }

            /// <summary>
            /// Marks for removal every trait invalid for the new age and species. It also marks
            /// valid visible traits past the new limit, keeping the first ones in list order.
            /// </summary>
            private void ValidateTraitsForAge(CASAgeGenderFlags newAge)
            {
                CASLogic sCAS = GetSingleton();

                // get all traits
                mOldTraits = sCAS.GetTraits();
                mRemovedTraits = new List<ITraitEntryInfo>();

                // check max traits
                int maxTraits = sCAS.GetMaxTraitsFor(newAge);
                // Availability flags are built from the new age combined with the current species.
                CASAGSAvailabilityFlags flags = (CASAGSAvailabilityFlags)CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags((CASAgeGenderFlags)((uint)newAge | (uint)sCAS.Species));

                mNumInvalidTraits = 0;
                int numVisibleTraits = 0;
                foreach (Trait t in mOldTraits)
                {
                    if (!t.TraitValidForAgeSpecies(flags))
                    {
                        mNumInvalidTraits++;
                    }
                    if (t.IsVisible)
                    {
                        numVisibleTraits++;
                    }
                }

                // Over-limit count: visible minus the limit minus the invalid ones. Example: 5
                // visible, limit 3, 1 invalid gives 1.
                mTraitsOverLimit = numVisibleTraits - maxTraits - mNumInvalidTraits;

                // remove invalid-age+species ones
                int visibleIndex = 0;
                foreach (ITraitEntryInfo t in mOldTraits)
                {
                    if (!t.TraitValidForAgeSpecies(flags))
                    {
                        mRemovedTraits.Add(t);
                    }
                    else
                    {
                        // Visibility is read from the trait dictionary entry for this GUID.
                        Trait trait = TraitManager.GetTraitFromDictionary((TraitNames)t.TraitGuid);

                        if (trait.IsVisible)
                        {
                            // The threshold simplifies to maxTraits, so exactly the first
                            // maxTraits valid visible traits are kept. Example: 5 visible, limit
                            // 3, 1 invalid leaves 4 valid visible; indices 0 to 2 stay and index 3
                            // is removed.
                            if (visibleIndex >= numVisibleTraits - mNumInvalidTraits - mTraitsOverLimit)
                            {
                                mRemovedTraits.Add(t);
                            }
                            visibleIndex++;
                        }
                    }
                }
            }

            /// <summary>
            /// Re-binds the trait manager to the current description after an age change. It only
            /// does so when the sim data is a SimDescription with a non-null TraitManager.
            /// </summary>
            private void UpdateTraitManager()
            {
                SimDescription simDesc = GetSingleton().mCurrentSimData as SimDescription;
                if (simDesc != null)
                {
                    if (simDesc.TraitManager != null)
                    {
                        simDesc.TraitManager.SetSimDescription(simDesc);
                    }
                }
            }

            /// <summary>
            /// Restores age and outfit, refreshes the sim and re-binds traits before notifying. It
            /// then sets back every trait held when the step was built.
            /// </summary>
            public override void Undo()
            {
                CASLogic sCAS = GetSingleton();
                sCAS.ExecuteSetAge(mOldAge);
                sCAS.ExecuteSetOutfit(mOldOutfit);
                sCAS.UpdateCurrentSim(false);
                this.UpdateTraitManager();
                if (sCAS.OnSimAgeGenderChanged != null)
                {
                    sCAS.OnSimAgeGenderChanged(mOldAge, sCAS.Gender);
                }

                #region Update traits

                // add back traits    
                List<TraitNames> traitsToAdd = new List<TraitNames>();
                foreach (Trait t in mOldTraits)
                {
                    traitsToAdd.Add((TraitNames)t.TraitGuid);
                }
                CASLogic.GetSingleton().ExecuteSetTraits(traitsToAdd, false, true);
                #endregion
            }

            public override void Apply()
            {
                CASLogic sCAS = GetSingleton();
                if (mFirstTime)
                {
                    mFirstTime = false;
                    SimBuilder builder = sCAS.mBuilder;

                    mOldAge = sCAS.Age;
                    mOldOutfit = sCAS.GetCurrentOutfit();
                    CASAgeGenderFlags oldSpecies = sCAS.Species;

                    OutfitUtils.PreserveUniform(builder, sDefaultPreserveComponents, sCAS.mCurrentOutfitCategory, sCAS.Gender, mOldAge, oldSpecies);

                    sCAS.ExecuteSetAge(mNewAge);

                    // Elder pets get MakePetElder on the builder before the head is captured and
                    // the uniform is applied.
                    if (mNewAge == CASAgeGenderFlags.Elder)
                    {
                        MakePetElder(builder);
                    }

                    // remember current body shape
                    List<CASPart> oldHeadPart = builder.GetWornParts(BodyTypes.Head);

                    // apply uniform
                    OutfitUtils.ApplyPreservedUniform(builder, sCAS.mCurrentSimData, sCAS.mCurrentOutfitCategory, sCAS.Gender, mNewAge, oldSpecies);

                    // make parts appropriate else CAS exception
                    if (oldHeadPart.Count > 0)
                    {
                        List<CASPart> newHeadPart = builder.GetWornParts(BodyTypes.Head);
                        if (newHeadPart.Count > 0)
                        {
                            // The same head check as the werewolf step, comparing the numeric flag
                            // values of the old and new ages.
                            bool sameShape = mOldAge < builder.Age;
                            CASPart sourcePart = sameShape ? newHeadPart[0] : oldHeadPart[0];
                            CASPart oldPart = sameShape ? oldHeadPart[0] : newHeadPart[0];

                            // if no ancestor shape available, then swap parts
                            if (!OutfitUtils.IsAncestorPart(oldPart, sourcePart))
                            {
                                builder.RemovePart(newHeadPart[0]);
                                builder.AddPart(oldHeadPart[0]);
                            }
                        }
                    }

                    // MakeAgeAppropriate runs after the head is settled, and mNewOutfit is read
                    // after both.
                    sCAS.MakeAgeAppropriate();

                    mNewOutfit = sCAS.GetCurrentOutfit();

                    // Clearing and reloading from mNewOutfit leaves the builder matching what a
                    // redo will set.
                    builder.Clear(false);
                    OutfitUtils.SetOutfit(builder, mNewOutfit, sCAS.mCurrentSimData);
                }
                else
                {
                    sCAS.ExecuteSetAge(mNewAge);
                    sCAS.ExecuteSetOutfit(mNewOutfit);
                }

                sCAS.UpdateCurrentSim(false);
                this.UpdateTraitManager();

                if (sCAS.OnSimAgeGenderChanged != null)
                {
                    sCAS.OnSimAgeGenderChanged(mNewAge, sCAS.Gender);
                }

                #region Update traits
                // Removals run on every Apply, including redo, after the age and outfit are in
                // place.
                foreach (Trait t in mRemovedTraits)
                {
                    CASLogic.GetSingleton().ExecuteRemoveTrait((TraitNames)t.TraitGuid);
                }

                // Listeners are told about the removals only when at least one trait was removed,
                // with the over-limit and invalid counts from the constructor.
                if (mRemovedTraits.Count > 0)
                {
                    if (sCAS.TraitsValidatedOnAgeChange != null)
                    {
                        sCAS.TraitsValidatedOnAgeChange(mRemovedTraits, mTraitsOverLimit, mNumInvalidTraits);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Same first-Apply pattern as the gender step, but no body types are stripped and the
        /// builder is not reloaded after the new outfit is read.
        /// </summary>
        private class SetSpeciesStep : CASLogic.Operation.Step
        {
            private SimOutfit mNewOutfit;
            private SimOutfit mOldOutfit;
            private CASAgeGenderFlags mOldSpecies;
            private CASAgeGenderFlags mNewSpecies;
            private bool mFirstTime = true;

            public SetSpeciesStep(CASAgeGenderFlags newSpecies)
            {
                this.mNewSpecies = newSpecies;
            }

            public override void Undo()
            {
                CASLogic sCAS = GetSingleton();
                sCAS.ExecuteSetSpecies(mOldSpecies);
                sCAS.ExecuteSetOutfit(mOldOutfit);
                sCAS.UpdateCurrentSim(false);
                if (sCAS.OnSimSpeciesChanged != null)
                {
                    sCAS.OnSimSpeciesChanged(mOldSpecies);
                }
            }
            public override void Apply()
            {
                CASLogic sCAS = GetSingleton();
                if (mFirstTime)
                {
                    mFirstTime = false;
                    SimBuilder builder = sCAS.mBuilder;
                    mOldOutfit = sCAS.GetCurrentOutfit();
                    mOldSpecies = sCAS.Species;

                    // Preserved components are recorded under the old species before
                    // ExecuteSetSpecies, then applied under the new species.
                    OutfitUtils.PreserveUniform(builder, sDefaultPreserveComponents, sCAS.mCurrentOutfitCategory, sCAS.Gender, sCAS.Age, mOldSpecies);

                    sCAS.ExecuteSetSpecies(mNewSpecies);

                    OutfitUtils.ApplyPreservedUniform(builder, sCAS.mCurrentSimData, sCAS.mCurrentOutfitCategory, sCAS.Gender, sCAS.Age, mNewSpecies);

                    // The outfit snapshot is taken after MakeSpeciesAppropriate, so a redo sets
                    // the adjusted outfit.
                    sCAS.MakeSpeciesAppropriate(CASLogic.GetSingleton().mCurrentSimData);

                    mNewOutfit = sCAS.GetCurrentOutfit();
                }
                else
                {
                    sCAS.ExecuteSetSpecies(mNewSpecies);
                    sCAS.ExecuteSetOutfit(mNewOutfit);
                }
                sCAS.UpdateCurrentSim(false);
                if (sCAS.OnSimSpeciesChanged != null)
                {
                    sCAS.OnSimSpeciesChanged(mNewSpecies);
                }
            }
        }

        /// <summary>
        /// Apply adds the part and Undo removes the same part through the singleton.
        /// </summary>
        private class AddCASPartStep : CASLogic.Operation.Step
        {
            CASPart mPart;
            public override void Undo()
            {
                CASLogic.GetSingleton().ExecuteRemovePart(mPart);
            }
            public override void Apply()
            {
                CASLogic.GetSingleton().ExecuteAddPart(mPart);
            }

            public AddCASPartStep(CASPart part)
            {
                this.mPart = part;
            }
        }

        private partial class BlendChangeStep : CASLogic.Operation.Step
        {
            /// <summary>
            /// Blend whose amount this step changes. Undo sets it back to mOldAmount.
            /// </summary>
            private FacialBlend mBlend;
            private float mNewAmount;
            private float mOldAmount;

            /// <summary>
            /// After the blend amount is restored, a FacialBlendComponentsUpdate handler, if one is
            /// attached, is called so blend-dependent displays refresh.
            /// </summary>
            public override void Undo()
            {
                CASLogic sCAS = GetSingleton();
                sCAS.ExecuteSetBlendAmount(mBlend, mOldAmount);
                if (sCAS.FacialBlendComponentsUpdate != null)
                {
                    sCAS.FacialBlendComponentsUpdate();
                }
            }
        }
        #endregion
    }
}
