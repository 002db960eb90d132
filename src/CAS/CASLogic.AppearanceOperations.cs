/*
 * Defines the undoable edit operations that Create-a-Sim runs against the CASLogic singleton: hair
 * colour, body shape, fur, curls, facial blends, parts, pelt layers, age, gender, species, breed
 * and outfit. Each Operation's Initialize either registers Step objects through AddStep or calls
 * CASLogic directly. Several constructors read the current value from CASLogic so the step can
 * restore it later, which means the operation must be built before the value changes. The part and
 * pelt operations first check that the part fits the current age and gender. If it does not, they
 * ask the shared CASOperationStack to undo and clear redo instead of editing.
 * ShiftCasPartLayerStep and SetOutfitStep are steps whose Apply and Undo re-layer worn pelt parts
 * and swap whole outfits.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using OutfitCategories = Sims3.SimIFace.CAS.OutfitCategories;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.CAS {
    public partial class CASLogic : Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.SimIFace.IPersistable, Sims3.UI.CAS.ICASModel
{
    /// <summary>
    /// Carries one hair colour edit for a body type and index. The step is built from the field
    /// values current when Initialize runs, so a colour changed through Color before then is what
    /// the step receives.
    /// </summary>
    private class SetHairColorOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private bool mFinalize;
        private BodyTypes mBodyType;
        private int mIndex;
        private Color mColor;

        protected override void Initialize()
        {
            AddStep(new SetHairColorStep(mBodyType, mIndex, mColor));
        }

        public SetHairColorOperation(BodyTypes bodyType, int index, Color color)
        {
            mBodyType = bodyType;
            mColor = color;
            mIndex = index;
        }

        public BodyTypes BodyType
        {
            get { return mBodyType; }
        }

        public int Index
        {
            get { return mIndex; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }

        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public override uint GetChangeReportFlags()
        {
            // Returns a fixed flag value rather than deriving flags from a part, as the part
            // operations further down do.
            return 4u;
        }
    }

    /// <summary>
    /// Wraps one SetBeardUseHairColorStep carrying the new on or off status; the eyebrow and body
    /// hair operations below follow the same one-step pattern.
    /// </summary>
    private class SetBeardUseHairColorOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private bool mNewStatus;

        public SetBeardUseHairColorOperation(bool newStatus)
        {
            mNewStatus = newStatus;
        }

        protected override void Initialize()
        {
            AddStep(new SetBeardUseHairColorStep(mNewStatus));
        }
    }
    private class SetEyebrowsUseHairColorOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private bool mNewStatus;

        public SetEyebrowsUseHairColorOperation(bool newStatus)
        {
            mNewStatus = newStatus;
        }

        protected override void Initialize()
        {
            AddStep(new SetEyebrowsUseHairColorStep(mNewStatus));
        }
    }
    private class SetBodyHairUseHairColorOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private bool mNewStatus;

        public SetBodyHairUseHairColorOperation(bool newStatus)
        {
            mNewStatus = newStatus;
        }

        protected override void Initialize()
        {
            AddStep(new SetBodyHairUseHairColorStep(mNewStatus));
        }
    }
    /// <summary>
    /// Applies a skin tone preset, given as a resource key plus a float position, through a single
    /// SkinTonePresetStep.
    /// </summary>
    private class SkinTonePresetOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mIndex;
        private ResourceKey mSkinTone;

        protected override void Initialize()
        {
            AddStep(new SkinTonePresetStep(mSkinTone, mIndex));
        }

        public SkinTonePresetOperation(ResourceKey skinTone, float index, bool bUndoable)
        {
            mIndex = index;
            mSkinTone = skinTone;
            // mUndoable is inherited from Operation. This is the only operation here that sets it
            // from a constructor argument, so callers can make a skin tone change non-undoable.
            mUndoable = bUndoable;
        }
    }
    /// <summary>
    /// The fat, thin, thin-and-fat and fit operations each wrap one step built from the stored
    /// slider value, so a Value change made before Initialize reaches the step.
    /// </summary>
    private class FatOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mValue;

        protected override void Initialize()
        {
            AddStep(new FatStep(mValue));
        }

        public FatOperation(float value)
        {
            mValue = value;
        }

        public float Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }
    private class ThinOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mValue;

        protected override void Initialize()
        {
            AddStep(new ThinStep(mValue));
        }

        public ThinOperation(float value)
        {
            mValue = value;
        }

        public float Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }
    private class ThinFatOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mFat;
        private float mThin;

        protected override void Initialize()
        {
            // The step takes thin before fat, the same order as this class's constructor, so the
            // two floats must not be swapped when either signature changes.
            AddStep(new ThinFatStep(mThin, mFat));
        }

        public ThinFatOperation(float thin, float fat)
        {
            mThin = thin;
            mFat = fat;
        }

        public float Thin
        {
            get { return mThin; }
            set { mThin = value; }
        }

        public float Fat
        {
            get { return mFat; }
            set { mFat = value; }
        }
    }
    private class FitOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mValue;

        protected override void Initialize()
        {
            AddStep(new FitStep(mValue));
        }

        public FitOperation(float value)
        {
            mValue = value;
        }

        public float Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }
    /// <summary>
    /// Sets the fur map and keeps the previous one so the step can restore it.
    /// </summary>
    private class SetFurMapOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private ResourceKey mFurMap;
        private ResourceKey mOldFurMap;
        private bool mFinalize;

        protected override void Initialize()
        {
            AddStep(new SetFurMapStep(mFurMap, mOldFurMap));
        }

        public SetFurMapOperation(ResourceKey furMap, bool finalize)
        {
            mFurMap = furMap;
            // The old fur map is read from CASLogic at construction time, not in Initialize.
            // Building this operation after the fur map has already changed would record the new
            // map as the old one.
            mOldFurMap = CASLogic.GetSingleton().GetFurMap();
            mFinalize = finalize;
        }

        public ResourceKey FurMap
        {
            get { return mFurMap; }
            set { mFurMap = value; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }
    }
    private class SetNumCurlsOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mNumCurls;
        private float mOldNumCurls;
        private bool mFinalize;

        protected override void Initialize()
        {
            AddStep(new SetNumCurlsStep(mNumCurls, mOldNumCurls));
        }

        public SetNumCurlsOperation(float numCurls, bool finalize)
        {
            mNumCurls = numCurls;
            // As with the fur map, the previous curl count is captured when the operation is
            // constructed and handed to the step for undo.
            mOldNumCurls = CASLogic.GetSingleton().GetNumCurls();
            mFinalize = finalize;
        }

        public float NumCurls
        {
            get { return mNumCurls; }
            set { mNumCurls = value; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }
    }
    private class SetCurlSizeOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mSize;
        private float mOldSize;
        private bool mFinalize;

        protected override void Initialize()
        {
            AddStep(new SetCurlSizeStep(mSize, mOldSize));
        }

        public SetCurlSizeOperation(float size, bool finalize)
        {
            mSize = size;
            // Previous curl size is captured at construction, so the operation must be created
            // while the old size is still in effect.
            mOldSize = CASLogic.GetSingleton().GetCurlSize();
            mFinalize = finalize;
        }

        public float Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }
    }
    /// <summary>
    /// Sets several facial blends at once, pairing each new amount with the amount it had before
    /// the first time that blend was seen.
    /// </summary>
    private class SetBlendAmountsOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private bool mFinalize;

        protected override void Initialize()
        {
            AddStep(new SetBlendAmountsStep(mBlends, mOldBlends));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both dictionaries exist by the
        /// time the constructor assigns Blends and the setter adds to mOldBlends.
        /// </summary>
        private Dictionary<FacialBlend, float> mBlends = new Dictionary<FacialBlend, float>();
        private Dictionary<FacialBlend, float> mOldBlends = new Dictionary<FacialBlend, float>();

        public SetBlendAmountsOperation(Dictionary<FacialBlend, float> blends, bool finalize)
        {
            Blends = blends;
            mFinalize = finalize;
        }

        public Dictionary<FacialBlend, float> Blends
        {
            get { return mBlends; }
            set
            {
                // The caller's dictionary is stored as the same instance, not copied.
                mBlends = value;
                foreach (FacialBlend blend in mBlends.Keys)
                {
                    // Only blends not yet recorded get an old value. For example, setting {A: 0.5}
                    // while A is 0.2 records old A = 0.2; a later set of {A: 0.8} leaves old A at
                    // 0.2, so undo goes back to the original amount rather than an intermediate
                    // one.
                    if (!mOldBlends.ContainsKey(blend))
                    {
                        mOldBlends.Add(blend, CASLogic.GetSingleton().GetBlendAmount((BaseBlend)blend));
                    }
                }
            }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }
    }
    /// <summary>
    /// Randomizes a part's design directly in Initialize without adding any step of its own.
    /// </summary>
    private class RandomizeDesignOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mPart;

        protected override void Initialize()
        {
            CASLogic.GetSingleton().RandomizeDesign(mPart);
        }

        public RandomizeDesignOperation(CASPart part)
        {
            mPart = part;
        }

        public override uint GetChangeReportFlags()
        {
            // Passes true as the second argument, where the add and move part operations pass
            // false for the same lookup.
            return CASChangeReporter.GetChangeFlagsFromCASPart(mPart, true);
        }
    }
    /// <summary>
    /// Puts a part on the sim, optionally randomizing its design, applying a preset string, or
    /// setting a blend amount, depending on which constructor was used.
    /// </summary>
    private class AddCASPartOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mPart;
        private bool mRandomizeDesign;
        private string mPreset;
        private BaseBlend mBlend;
        private float mBlendAmount;

        protected override void Initialize()
        {
            CASLogic logic = CASLogic.GetSingleton();
            // Age and gender are bit flags. The part is accepted only if its age mask shares at
            // least one bit with the sim's age and its gender mask shares at least one bit with
            // the sim's gender; a part whose masks share no bit goes to the else branch.
            if (((uint)logic.Age & (uint)mPart.Age) != 0 && ((uint)logic.Gender & (uint)mPart.Gender) != 0)
            {
                CASLogic.GetSingleton().ReplacePart(mPart, mPreset);
                // Randomizing runs after ReplacePart so that it acts on the part just placed.
                if (mRandomizeDesign)
                {
                    CASLogic.GetSingleton().RandomizeDesign(mPart);
                }
                if (mBlend != null)
                {
                    // A compound blend also needs a TriggerCompoundBlendUpdateStep, registered
                    // before the blend amount is set.
                    if (mBlend is CompoundBlend)
                    {
                        AddStep(new TriggerCompoundBlendUpdateStep());
                    }
                    CASLogic.GetSingleton().SetBlendAmount(mBlend, mBlendAmount, false);
                }
            }
            else
            {
                // A part that does not fit asks the operation stack to undo and then drop the redo
                // history, so the rejected edit is not left available for redo.
                CASOperationStack.Instance.RequestUndo();
                CASOperationStack.Instance.RequestClearRedo();
            }
        }

        /// <summary>
        /// The random design variant: no preset and no blend.
        /// </summary>
        public AddCASPartOperation(CASPart part, bool randomizeDesign)
        {
            mPart = part;
            mRandomizeDesign = randomizeDesign;
            mPreset = null;
            mBlend = null;
        }

        /// <summary>
        /// The preset variant: design comes from the preset string and is never randomized.
        /// </summary>
        public AddCASPartOperation(CASPart part, string presetStr)
        {
            mPart = part;
            mRandomizeDesign = false;
            mPreset = presetStr;
            mBlend = null;
        }

        /// <summary>
        /// The blend variant: no preset or randomizing; the blend amount is applied after the part
        /// is replaced.
        /// </summary>
        public AddCASPartOperation(CASPart part, BaseBlend blend, float blendAmount)
        {
            mPart = part;
            mRandomizeDesign = false;
            mPreset = null;
            mBlend = blend;
            mBlendAmount = blendAmount;
        }

        public override uint GetChangeReportFlags()
        {
            return CASChangeReporter.GetChangeFlagsFromCASPart(mPart, false);
        }
    }
    /// <summary>
    /// Adds a new pelt layer part, first shifting the worn pelt layers at or above the new part's
    /// layer up by one.
    /// </summary>
    private class AddPeltLayerOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mPart;
        private string mPreset;

        protected override void Initialize()
        {
            CASLogic logic = CASLogic.GetSingleton();
            if (((uint)logic.Age & (uint)mPart.Age) != 0 && ((uint)logic.Gender & (uint)mPart.Gender) != 0)
            {
                // The step shifts from the new part's layer toward the constant, which serves as
                // the high end of the range. Worn pelt parts whose layers lie between the two move
                // up one layer, freeing the new part's layer.
                AddStep(new ShiftCasPartLayerStep(16777214u, OutfitUtils.GetCASPartLayer(mPart)));
                CASLogic.GetSingleton().RequestAddPart(mPart, mPreset);
                return;
            }
            CASOperationStack.Instance.RequestUndo();
            CASOperationStack.Instance.RequestClearRedo();
        }

        public AddPeltLayerOperation(CASPart part, string presetStr)
        {
            mPart = part;
            mPreset = presetStr;
        }

        public override uint GetChangeReportFlags()
        {
            return CASChangeReporter.GetChangeFlagsFromCASPart(mPart, false);
        }
    }
    /// <summary>
    /// Moves a pelt part to another layer by removing it, shifting the layers in between, and
    /// adding the replacement part.
    /// </summary>
    private class MovePeltLayerOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mPart;
        private CASPart mNewPart;

        protected override void Initialize()
        {
            CASLogic logic = CASLogic.GetSingleton();
            if (((uint)logic.Age & (uint)mNewPart.Age) != 0 && ((uint)logic.Gender & (uint)mNewPart.Gender) != 0)
            {
                // The design preset is read before the old part is removed, so it can be reapplied
                // to the new part.
                string preset = logic.mBuilder.GetDesignPresetString(mPart);
                logic.RequestRemovePart(mPart);
                // Apply here shifts toward the old layer from the new one. For example, old layer
                // 2 and new layer 5 decrement every worn pelt part on layers 2 through 5, lowest
                // first.
                AddStep(new ShiftCasPartLayerStep(OutfitUtils.GetCASPartLayer(mPart), OutfitUtils.GetCASPartLayer(mNewPart)));
                logic.RequestAddPart(mNewPart, preset);
                return;
            }
            CASOperationStack.Instance.RequestUndo();
            CASOperationStack.Instance.RequestClearRedo();
        }

        public MovePeltLayerOperation(CASPart part, CASPart newPart)
        {
            mPart = part;
            mNewPart = newPart;
        }

        public override uint GetChangeReportFlags()
        {
            // Flags come from the old part, while the age and gender check uses the new part.
            return CASChangeReporter.GetChangeFlagsFromCASPart(mPart, false);
        }
    }
    /// <summary>
    /// Renumbers worn pelt layer parts within a layer range by one, in either direction. Undo runs
    /// the same shift with the arguments swapped, which reverses the direction.
    /// </summary>
    private class ShiftCasPartLayerStep : Sims3.Gameplay.CAS.CASLogic.Operation.Step
    {
        private uint mToLayer;
        private uint mFromLayer;

        public override void Undo()
        {
            ShiftCasPartLayer(mFromLayer, mToLayer);
        }

        public override void Apply()
        {
            ShiftCasPartLayer(mToLayer, mFromLayer);
        }

        public ShiftCasPartLayerStep(uint toLayer, uint fromLayer)
        {
            mToLayer = toLayer;
            mFromLayer = fromLayer;
        }

        /// <summary>
        /// The range is inclusive at both ends and is computed with Min and Max, so it is the same
        /// whichever direction the shift goes. The direction comes only from comparing toLayer with
        /// fromLayer.
        /// </summary>
        private void ShiftCasPartLayer(uint toLayer, uint fromLayer)
        {
            uint lowLayer = Math.Min(toLayer, fromLayer);
            uint highLayer = Math.Max(toLayer, fromLayer);
            CASLogic logic = CASLogic.GetSingleton();
            List<CASPart> partsToShift = new List<CASPart>();
            foreach (CASPart part in logic.GetWornParts(BodyTypes.PeltLayer))
            {
                uint layer = OutfitUtils.LayerFromResourceKey(part.Key);
                if (layer <= highLayer && layer >= lowLayer)
                {
                    partsToShift.Add(part);
                }
            }

            // When shifting up, parts are processed from the highest layer down. For example,
            // layers 3, 4 and 5 become 6, then 5, then 4, so each part lands on a layer already
            // vacated by the part processed before it.
            if (toLayer > fromLayer)
            {
                partsToShift.Sort((x, y) =>
                {
                    uint xLayer = OutfitUtils.LayerFromResourceKey(x.Key);
                    uint yLayer = OutfitUtils.LayerFromResourceKey(y.Key);
                    if (xLayer == yLayer)
                    {
                        return 0;
                    }
                    if (xLayer >= yLayer)
                    {
                        return -1;
                    }
                    return 1;
                });
            }
            else
            {
                // When shifting down, the order is ascending for the same reason: each part moves
                // into the slot the previous one left. List.Sort is not stable, so parts sharing a
                // layer keep no defined order.
                partsToShift.Sort((x, y) =>
                {
                    uint xLayer = OutfitUtils.LayerFromResourceKey(x.Key);
                    uint yLayer = OutfitUtils.LayerFromResourceKey(y.Key);
                    if (xLayer == yLayer)
                    {
                        return 0;
                    }
                    if (xLayer <= yLayer)
                    {
                        return -1;
                    }
                    return 1;
                });
            }

            foreach (CASPart part in partsToShift)
            {
                // The preset must be read before removal, because the part is gone afterwards.
                string preset = logic.mBuilder.GetDesignPresetString(part);
                CASLogic.GetSingleton().ExecuteRemovePart(part);
                uint layer = OutfitUtils.LayerFromResourceKey(part.Key);
                // Only the layer portion changes. The base key is kept and combined with the new
                // layer into a new resource key, so the replacement part is the same design one
                // layer over.
                ResourceKey baseKey = OutfitUtils.BaseKeyFromResourceKey(part.Key);
                if (toLayer > fromLayer)
                {
                    layer++;
                }
                else
                {
                    layer--;
                }
                CASPart shiftedPart = new CASPart(OutfitUtils.ResourceKeyFromBaseKeyAndLayer(baseKey, layer));
                CASLogic.GetSingleton().ExecuteAddPart(shiftedPart);
                // The saved preset is reapplied after adding, so the shifted part keeps its
                // design.
                CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(shiftedPart, preset);
            }
        }
    }
    /// <summary>
    /// Replaces one pelt layer part with another without shifting any layers; the age and gender
    /// check and the change flags both use the new part.
    /// </summary>
    private class ChangePeltLayerPartOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mNewPart;
        private CASPart mOldPart;
        private string mPreset;

        protected override void Initialize()
        {
            CASLogic logic = CASLogic.GetSingleton();
            if (((uint)logic.Age & (uint)mNewPart.Age) != 0 && ((uint)logic.Gender & (uint)mNewPart.Gender) != 0)
            {
                CASLogic.GetSingleton().RequestRemovePart(mOldPart);
                CASLogic.GetSingleton().RequestAddPart(mNewPart, mPreset);
                return;
            }
            CASOperationStack.Instance.RequestUndo();
            CASOperationStack.Instance.RequestClearRedo();
        }

        public ChangePeltLayerPartOperation(CASPart newPart, CASPart oldPart, string newPreset)
        {
            mNewPart = newPart;
            mOldPart = oldPart;
            mPreset = newPreset;
        }

        public override uint GetChangeReportFlags()
        {
            return CASChangeReporter.GetChangeFlagsFromCASPart(mNewPart, false);
        }
    }
    /// <summary>
    /// Removes a single part with no age or gender check.
    /// </summary>
    private class RemoveCASPartOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart mPart;

        protected override void Initialize()
        {
            CASLogic.GetSingleton().RequestRemovePart(mPart);
        }

        public RemoveCASPartOperation(CASPart part)
        {
            mPart = part;
        }
    }
    /// <summary>
    /// Removes several parts in one request.
    /// </summary>
    private class RemoveCASPartsOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASPart[] mParts;

        protected override void Initialize()
        {
            CASLogic.GetSingleton().RequestRemoveParts(mParts);
        }

        public RemoveCASPartsOperation(CASPart[] parts)
        {
            mParts = parts;
        }
    }
    /// <summary>
    /// Sets one blend amount. An Amount change made before Initialize is the value that gets
    /// applied.
    /// </summary>
    private class SetBlendAmountOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mAmount;
        private BaseBlend mBlend;
        private bool mFinalize;

        protected override void Initialize()
        {
            // Compound blends need the update trigger step, registered before the amount is set,
            // as in AddCASPartOperation.
            if (mBlend is CompoundBlend)
            {
                AddStep(new TriggerCompoundBlendUpdateStep());
            }
            CASLogic.GetSingleton().SetBlendAmount(mBlend, mAmount, false);
        }

        public SetBlendAmountOperation(BaseBlend blend, float amount)
        {
            mBlend = blend;
            mAmount = amount;
        }

        public float Amount
        {
            get { return mAmount; }
            set { mAmount = value; }
        }

        public BaseBlend Blend
        {
            get { return mBlend; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }
    }
    /// <summary>
    /// Sets up to two blends at once and can optionally adjust one secondary normal map weight in
    /// the same operation.
    /// </summary>
    private class DualSetBlendAmountOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private float mAmount1;
        private BaseBlend mBlend1;
        private float mAmount2;
        private BaseBlend mBlend2;
        private bool mFinalize;
        private uint mNormalMapIndex;
        private float mNormalMapValue;

        protected override void Initialize()
        {
            if (mBlend1 is CompoundBlend || mBlend2 is CompoundBlend)
            {
                AddStep(new TriggerCompoundBlendUpdateStep());
            }
            // A negative weight means no normal map tweak; the constructor sets -1, so the step is
            // added only after SetupNormalMapTweak supplies a value of zero or more. For example,
            // SetupNormalMapTweak(2, 0.5f) adds a step for index 2 with weight 0.5.
            if (mNormalMapValue >= 0f)
            {
                AddStep(new SetSecondaryNormalMapWeightStep(mNormalMapIndex, mNormalMapValue));
            }
            // Either blend may be null, and a null blend is skipped, so the class also handles
            // single-blend edits.
            if (mBlend1 != null)
            {
                CASLogic.GetSingleton().SetBlendAmount(mBlend1, mAmount1, false);
            }
            if (mBlend2 != null)
            {
                CASLogic.GetSingleton().SetBlendAmount(mBlend2, mAmount2, false);
            }
        }

        public DualSetBlendAmountOperation(BaseBlend blend1, float amount1, BaseBlend blend2, float amount2)
        {
            mBlend1 = blend1;
            mAmount1 = amount1;
            mBlend2 = blend2;
            mAmount2 = amount2;
            mNormalMapValue = -1f;
            mNormalMapIndex = 0u;
        }

        public float Amount1
        {
            get { return mAmount1; }
            set { mAmount1 = value; }
        }

        public float Amount2
        {
            get { return mAmount2; }
            set { mAmount2 = value; }
        }

        public BaseBlend Blend1
        {
            get { return mBlend1; }
            set { mBlend1 = value; }
        }

        public BaseBlend Blend2
        {
            get { return mBlend2; }
            set { mBlend2 = value; }
        }

        public bool Finalize
        {
            get { return mFinalize; }
            set { mFinalize = value; }
        }

        /// <summary>
        /// Must be called before Initialize runs, because that is the only place the weight is
        /// read.
        /// </summary>
        public void SetupNormalMapTweak(uint index, float value)
        {
            mNormalMapIndex = index;
            mNormalMapValue = value;
        }
    }
    /// <summary>
    /// Changes age, then adds steps for the current occult type where needed; any other occult type
    /// gets only the age step.
    /// </summary>
    private class SetAgeOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASAgeGenderFlags mNewAge;

        public SetAgeOperation(CASAgeGenderFlags newAge)
        {
            mNewAge = newAge;
        }

        protected override void Initialize()
        {
            AddStep(new SetAgeStep(mNewAge));
            OccultTypes occultType = Responder.Instance.CASModel.CurrentOccultType;
            if (occultType != OccultTypes.None)
            {
                switch (occultType)
                {
                    case OccultTypes.Werewolf:
                        // Werewolf age is updated only if the sim already has at least one
                        // Supernatural outfit.
                        if (CASLogic.GetSingleton().mCurrentSimData.GetOutfitCount(OutfitCategories.Supernatural) > 0)
                        {
                            AddStep(new SetWerewolfAge(mNewAge));
                        }
                        break;
                    case OccultTypes.Vampire:
                        {
                            // Looks up the vampire outfit for the new age and the current gender.
                            // If the lookup returns a valid outfit, that outfit's teeth and
                            // fingernail parts are added, matching them to the new age.
                            SimOutfit outfit = OutfitUtils.GetOldOccultOutfitByAgeAndGender(OccultTypes.Vampire.ToString(), mNewAge, CASLogic.GetSingleton().Gender, ProductVersion.BaseGame);
                            if (outfit != null && outfit.IsValid)
                            {
                                List<BodyTypes> bodyTypes = new List<BodyTypes>();
                                bodyTypes.Add(BodyTypes.Teeth);
                                bodyTypes.Add(BodyTypes.Fingernail);
                                AddStep(new AddOccultSpecificParts(outfit, bodyTypes, false));
                            }
                            break;
                        }
                }
            }
        }
    }
    /// <summary>
    /// Changes gender, then adds occult-specific parts or outfits for vampires and genies.
    /// </summary>
    private class SetGenderOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASAgeGenderFlags mNewGender;

        public SetGenderOperation(CASAgeGenderFlags newGender)
        {
            mNewGender = newGender;
        }

        protected override void Initialize()
        {
            AddStep(new SetGenderStep(mNewGender));
            OccultTypes occultType = Responder.Instance.CASModel.CurrentOccultType;
            if (occultType != OccultTypes.None)
            {
                switch (occultType)
                {
                    case OccultTypes.Vampire:
                        {
                            // Uses the current age with the new gender, because only gender is
                            // changing.
                            SimOutfit outfit = OutfitUtils.GetOldOccultOutfitByAgeAndGender(OccultTypes.Vampire.ToString(), CASLogic.GetSingleton().Age, mNewGender, ProductVersion.BaseGame);
                            List<BodyTypes> bodyTypes = new List<BodyTypes>();
                            bodyTypes.Add(BodyTypes.Teeth);
                            bodyTypes.Add(BodyTypes.Fingernail);
                            AddStep(new AddOccultSpecificParts(outfit, bodyTypes, false));
                            break;
                        }
                    case OccultTypes.Genie:
                        // Compares age flags numerically, so any age whose flag value is at least
                        // YoungAdult's gets a genie outfit for the new gender.
                        if (CASLogic.GetSingleton().Age >= CASAgeGenderFlags.YoungAdult)
                        {
                            AddStep(new SetOutfitStep(OutfitUtils.GetGenieOutfitByAgeAndGender(OccultTypes.Genie.ToString(), CASLogic.GetSingleton().Age, mNewGender)));
                        }
                        break;
                }
            }
        }
    }
    private class SetSpeciesOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASAgeGenderFlags mNewSpecies;

        public SetSpeciesOperation(CASAgeGenderFlags newSpecies)
        {
            mNewSpecies = newSpecies;
        }

        protected override void Initialize()
        {
            AddStep(new SetSpeciesStep(mNewSpecies));
        }
    }
    /// <summary>
    /// Sets the species, then applies the breed outfit with existing pelt layers and hooves removed
    /// first.
    /// </summary>
    private class SetSpeciesAndBreedOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private CASAgeGenderFlags mNewSpecies;
        private SimOutfit mNewOutfit;

        public SetSpeciesAndBreedOperation(CASAgeGenderFlags newSpecies, SimOutfit newOutfit)
        {
            mNewSpecies = newSpecies;
            mNewOutfit = newOutfit;
        }

        protected override void Initialize()
        {
            AddStep(new SetSpeciesStep(mNewSpecies));
            // Listing PeltLayer and Hooves makes SetOutfitStep strip those parts from the builder
            // before the new outfit is set.
            AddStep(new SetOutfitStep(mNewOutfit, new BodyTypes[] { BodyTypes.PeltLayer, BodyTypes.Hooves }));
        }
    }
    private class SetBreedOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private SimOutfit mNewOutfit;

        public SetBreedOperation(SimOutfit outfit)
        {
            mNewOutfit = outfit;
        }

        protected override void Initialize()
        {
            // Breed changes keep the species but clear pelt layers and hooves the same way.
            AddStep(new SetOutfitStep(mNewOutfit, new BodyTypes[] { BodyTypes.PeltLayer, BodyTypes.Hooves }));
        }
    }
    private class SetOutfitOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private SimOutfit mNewOutfit;

        public SetOutfitOperation(SimOutfit outfit)
        {
            mNewOutfit = outfit;
        }

        protected override void Initialize()
        {
            AddStep(new SetOutfitStep(mNewOutfit));
        }
    }
    /// <summary>
    /// Swaps the whole current outfit for a new one, remembering the outfit it replaced for Undo.
    /// </summary>
    private class SetOutfitStep : Sims3.Gameplay.CAS.CASLogic.Operation.Step
    {
        private SimOutfit mOldOutfit;
        private SimOutfit mNewOutfit;
        private BodyTypes[] mBodyTypes;
        /// <summary>
        /// The old outfit is captured only on the first Apply. Later Apply calls, such as a redo,
        /// keep the outfit that was current before the first change.
        /// </summary>
        private bool mFirstTime = true;

        public SetOutfitStep(SimOutfit newOutfit)
        {
            mNewOutfit = newOutfit;
            mBodyTypes = null;
        }

        /// <summary>
        /// The params array lists the body types whose parts are removed from the builder before
        /// the new outfit is set; the one-argument constructor removes none.
        /// </summary>
        public SetOutfitStep(SimOutfit newOutfit, params BodyTypes[] typesToRemove)
        {
            mNewOutfit = newOutfit;
            mBodyTypes = typesToRemove;
        }

        public override void Apply()
        {
            CASLogic logic = CASLogic.GetSingleton();
            if (mFirstTime)
            {
                mFirstTime = false;
                mOldOutfit = CASLogic.GetSingleton().GetCurrentOutfit();
            }
            if (mBodyTypes != null)
            {
                logic.mBuilder.RemoveParts(mBodyTypes);
            }
            // For an elder sim, MakePetElder runs on the builder before the new outfit is set.
            if (logic.Age == CASAgeGenderFlags.Elder)
            {
                CASLogic.MakePetElder(logic.mBuilder);
            }
            logic.ExecuteSetOutfitWithEvent(mNewOutfit);
            SimDescription simDescription = logic.CurrentSimDescription as SimDescription;
            HorseManager horseManager = null;
            // Only a horse has its mane, hoof, tail and unicorn beard colours refreshed from the
            // newly built parts. The genetic keys are passed by ref so the extraction call can
            // update them.
            if (simDescription != null)
            {
                horseManager = simDescription.PetManager as HorseManager;
                if (horseManager != null)
                {
                    horseManager.ActiveManeHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Mane, ref horseManager.GeneticManeKey);
                    horseManager.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Hooves, ref horseManager.GeneticHoofKey);
                    horseManager.ActiveTailHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Tail, ref horseManager.GeneticTailKey);
                    horseManager.ActiveUnicornBeardHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.UnicornBeard);
                }
            }
            // The pet coat check runs after Apply only; Undo ends once the old outfit and horse
            // colours are restored.
            OutfitUtils.ValidatePetCoat(logic.mBuilder, "SetOutfitStep");
        }

        public override void Undo()
        {
            CASLogic logic = CASLogic.GetSingleton();
            // Restores the outfit captured on the first Apply and then refreshes horse colours the
            // same way Apply does.
            logic.ExecuteSetOutfitWithEvent(mOldOutfit);
            SimDescription simDescription = logic.CurrentSimDescription as SimDescription;
            HorseManager horseManager = null;
            if (simDescription != null)
            {
                horseManager = simDescription.PetManager as HorseManager;
                if (horseManager != null)
                {
                    horseManager.ActiveManeHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Mane, ref horseManager.GeneticManeKey);
                    horseManager.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Hooves, ref horseManager.GeneticHoofKey);
                    horseManager.ActiveTailHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.Tail, ref horseManager.GeneticTailKey);
                    horseManager.ActiveUnicornBeardHairColors = OutfitUtils.ExtractHairColor(logic.mBuilder, BodyTypes.UnicornBeard);
                }
            }
        }
    }
    private partial class SetStateOutfitOperation : Sims3.Gameplay.CAS.CASLogic.Operation
    {
        private SimOutfit mNewOutfit;
        private OutfitCategories mCategory;
        private int mIndex;
    }
}
}
