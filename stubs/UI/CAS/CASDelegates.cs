// Stand-in for the engine UI's CAS callbacks: what the create-a-sim screens listen to on the gameplay's CAS model.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;

namespace Sims3.UI.CAS
{
    public enum CASErrorCode
    {
        None,
        Unknown,
        OutOfMemory,
        InvalidSim,
        InvalidPart,
        SaveFailed,
        LoadFailed
    }

    public delegate void SimRandomizedDelegate();

    public delegate void UndoRedoSelected();

    public delegate void ShowUIDelegate(bool show);

    public delegate void ClosingDownDelegate();

    public delegate void FacialBlendComponentsUpdateDelegate();

    public delegate void SimOutfitCategoryChanged(OutfitCategories category);

    public delegate void SimOutfitIndexChanged(int index);

    public delegate void SimOutfitRemoved(int index);

    public delegate void PresetAppliedToPart(CASPart part);

    public delegate void FacialBlendApplied();

    public delegate void CASPartAdded(CASPart part);

    public delegate void CASPartRemoved(CASPart part);

    public delegate void SimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender);

    public delegate void SimSpeciesChanged(CASAgeGenderFlags species);

    public delegate void SimAddedToHouseholdDelegate(int simIndex);

    public delegate void SimPreviewChangeDelegate(int simIndex);

    public delegate void SimReplacedDelegate(int simIndex);

    public delegate void SimDeletedDelegate(int simIndex);

    public delegate void SimLoadedDelegate(ResourceKey simDescKey);

    public delegate void SimSavedDelegate(string simName);

    public delegate void SimUpdatedDelegate(int simIndex);

    public delegate void OutfitSavedDelegate();

    public delegate void HouseholdSavedDelegate(string householdName);

    public delegate void NewCASContentInstalled();

    public delegate void SimPreviewLoadFinished();

    public delegate void DynamicUpdateCurrentSimThumbnailDelegate();

    public delegate void UpdateThumbnailsDelegate();

    public delegate void UpdateSingleThumbnailDelegate(int simIndex);

    public delegate void CASErrorDelegate(CASErrorCode errorCode);

    public delegate void HairPresetAppliedDelegate(BodyTypes bodyType, ColorInfo colorInfo);

    public delegate void SetHairColorDelegate(BodyTypes bodyType, int index, Color color);

    public delegate void UndoRedoStackChangedDelegate(int currentIndex, int count);

    public delegate void TraitsUpdatedDelegate();

    public delegate void VoiceUpdatedDelegate();

    public delegate void FavoritesUpdatedDelegate();

    public delegate void SignUpdatedDelegate();

    public delegate void ValidateTraitsOnAgeChangeDelegate(List<ITraitEntryInfo> removedTraits, int traitsOverLimit, int numInvalidTraits);
}
