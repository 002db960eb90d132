/*
 * Holds the undoable steps and operations that CAS uses to edit a sim's or pet's appearance: face
 * blends, presets, outfits and coats, hair and body-hair colors, skin tone, body morphs, fur maps
 * and curls. Each Step keeps a before value and an after value; Apply writes the after value
 * through the CASLogic singleton's Execute* methods, and Undo writes the before value. Steps get
 * their before value in one of three ways: from the caller, read in the constructor, or read on
 * the first Apply, which an mFirstTime flag guards. The two Operations here only queue steps from
 * Initialize through AddStep. All steps share the singleton's mCurrentSimData and builder, and
 * several raise singleton events after they change something.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		/// <summary>
		/// Both blend maps come from the caller. Undo restores exactly the keys listed in
		/// mOldBlends, and Apply sets exactly the keys in mBlends.
		/// </summary>
		private class SetBlendAmountsStep : Operation.Step
		{
			private Dictionary<FacialBlend, float> mBlends;
			private Dictionary<FacialBlend, float> mOldBlends;

			public SetBlendAmountsStep(Dictionary<FacialBlend, float> blends, Dictionary<FacialBlend, float> oldBlends)
			{
				mBlends = blends;
				mOldBlends = oldBlends;
			}

			public override void Apply()
			{
				CASLogic singleton = GetSingleton();
				foreach (KeyValuePair<FacialBlend, float> mBlend in mBlends)
				{
					// Each blend goes through ExecuteSetBlendAmount one at a time. Listeners are
					// told only once, after the loop.
					GetSingleton().ExecuteSetBlendAmount(mBlend.Key, mBlend.Value);
				}
				// FacialBlendComponentsUpdate fires once for the whole batch instead of once per
				// blend. Undo follows the same pattern.
				if (singleton.FacialBlendComponentsUpdate != null)
				{
					singleton.FacialBlendComponentsUpdate();
				}
			}

			public override void Undo()
			{
				CASLogic singleton = GetSingleton();
				foreach (KeyValuePair<FacialBlend, float> mOldBlend in mOldBlends)
				{
					GetSingleton().ExecuteSetBlendAmount(mOldBlend.Key, mOldBlend.Value);
				}
				if (singleton.FacialBlendComponentsUpdate != null)
				{
					singleton.FacialBlendComponentsUpdate();
				}
			}
		}

		private partial class ReplacePresetEntryForPartStep : Operation.Step
		{
			/// <summary>
			/// The part that receives the preset in both directions.
			/// </summary>
			private CASPart mPart;

			/// <summary>
			/// The preset to apply: a name paired with a map of Complate values keyed by string.
			/// Apply passes this entry to ExecuteApplyPresetEntryToPart.
			/// </summary>
			private KeyValuePair<string, Dictionary<string, Complate>> mNewPreset;

			/// <summary>
			/// The part's earlier preset, kept only in string form. Undo therefore goes through
			/// ExecuteApplyPresetStringToPart rather than the entry-based method that Apply uses.
			/// </summary>
			private string mOldPreset;

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(mPart, mOldPreset);
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteApplyPresetEntryToPart(mPart, mNewPreset);
			}

			public ReplacePresetEntryForPartStep(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset, string oldPreset)
			{
				mPart = part;
				mNewPreset = preset;
				mOldPreset = oldPreset;
			}
		}

		private partial class SetStateOutfitOperation : Operation
		{
			/// <summary>
			/// Setting mUndoable to false marks this operation as not undoable, unlike the other
			/// operations here, which keep the base setting.
			/// </summary>
			public SetStateOutfitOperation(OutfitCategories category, int index, SimOutfit newOutfit)
			{
				mNewOutfit = newOutfit;
				mCategory = category;
				mIndex = index;
				mUndoable = false;
			}

			protected override void Initialize()
			{
				// The category and index step is queued before the outfit step. When newOutfit is
				// null, the operation only changes which outfit is selected.
				AddStep(new SetCategoryIndexStep(mCategory, mIndex));
				if (mNewOutfit != null)
				{
					AddStep(new SetOutfitStep(mNewOutfit));
				}
			}
		}

		/// <summary>
		/// Wraps one SetCoatStep, so all the coat logic, including the before and after snapshots,
		/// lives in that step.
		/// </summary>
		private class SetCoatOperation : Operation
		{
			private SimOutfit mNewCoat;

			private bool mColorationOnly;

			public SetCoatOperation(SimOutfit coat, bool colorationOnly)
			{
				mNewCoat = coat;
				mColorationOnly = colorationOnly;
			}

			protected override void Initialize()
			{
				AddStep(new SetCoatStep(mNewCoat, mColorationOnly));
			}
		}

		/// <summary>
		/// The first Apply builds the coat with ExecuteSetCoat and snapshots the whole outfit
		/// before and after. A redo reapplies the after snapshot instead of rebuilding the coat.
		/// Undo reapplies the before snapshot.
		/// </summary>
		private class SetCoatStep : Operation.Step
		{
			private bool mColorationOnly;

			private SimOutfit mOldOutfit;

			private SimOutfit mNewOutfit;

			private SimOutfit mNewCoat;

			/// <summary>
			/// Separates the first Apply, which runs the builder, from a redo, which only replays
			/// the stored outfit.
			/// </summary>
			private bool mFirstTime = true;

			public SetCoatStep(SimOutfit newCoat, bool colorationOnly)
			{
				mNewCoat = newCoat;
				mColorationOnly = colorationOnly;
			}

			public override void Apply()
			{
				CASLogic singleton = GetSingleton();
				if (mFirstTime)
				{
					mFirstTime = false;
					// The outfit is captured just before and just after ExecuteSetCoat. This lets
					// Undo and redo restore whole outfits without knowing what the coat changed.
					mOldOutfit = singleton.GetCurrentOutfit();
					ExecuteSetCoat(singleton.mBuilder, mNewCoat, mColorationOnly);
					mNewOutfit = singleton.GetCurrentOutfit();
					if (singleton.OnSimOutfitIndexChanged != null)
					{
						// Only the first Apply raises OnSimOutfitIndexChanged here; the redo branch goes
						// through ExecuteSetOutfitWithEvent instead.
						singleton.OnSimOutfitIndexChanged(0);
					}
				}
				else
				{
					// ExecuteSetOutfitWithEvent puts back the outfit captured on the first Apply.
					singleton.ExecuteSetOutfitWithEvent(mNewOutfit);
				}
				// Listeners get the first worn PetFur part, or the first PetBody part if no fur is
				// worn.
				List<CASPart> coatParts = singleton.GetWornParts(BodyTypes.PetFur);
				if (coatParts.Count == 0)
				{
					coatParts = singleton.GetWornParts(BodyTypes.PetBody);
				}
				// If neither body type is worn, OnCASPartAdded is not raised.
				if (coatParts.Count > 0 && singleton.OnCASPartAdded != null)
				{
					singleton.OnCASPartAdded(coatParts[0]);
				}
			}

			public override void Undo()
			{
				CASLogic singleton = GetSingleton();
				// Restores the outfit captured before the first Apply, then sends the same
				// fur-or-body notification as Apply.
				singleton.ExecuteSetOutfitWithEvent(mOldOutfit);
				List<CASPart> coatParts = singleton.GetWornParts(BodyTypes.PetFur);
				if (coatParts.Count == 0)
				{
					coatParts = singleton.GetWornParts(BodyTypes.PetBody);
				}
				if (coatParts.Count > 0 && singleton.OnCASPartAdded != null)
				{
					singleton.OnCASPartAdded(coatParts[0]);
				}
			}
		}

		/// <summary>
		/// Changes one hair color slot, or the single eyebrow or body-hair color, and restores it
		/// on Undo. Before values are read on the first Apply.
		/// </summary>
		private class SetHairColorStep : Operation.Step
		{
			private BodyTypes mBodyType;

			private Color[] mOldHairColors;

			private Color[] mNewHairColors;

			private Color mOldSingleColor;

			private int mIndex;

			private Color mColor;

			/// <summary>
			/// This flag and the next are captured on the first Apply. Only Undo writes them back,
			/// for the eyebrow and body-hair cases.
			/// </summary>
			private bool mOldEyebrowsUseHairColor;

			private bool mOldBodyHairUseHairColor;

			private bool mFirstTime;

			public SetHairColorStep(BodyTypes bodyType, int index, Color color)
			{
				mBodyType = bodyType;
				mIndex = index;
				mColor = color;
				mFirstTime = true;
			}

			public override void Apply()
			{
				CASLogic singleton = GetSingleton();
				if (mFirstTime)
				{
					mOldEyebrowsUseHairColor = GetSingleton().EyebrowsUseHairColor;
					mOldBodyHairUseHairColor = GetSingleton().BodyHairUseHairColor;
					switch (mBodyType)
					{
					case BodyTypes.Hair:
						mOldHairColors = GetSingleton().mCurrentSimData.ActiveHairColors;
						mNewHairColors = GetSingleton().mCurrentSimData.ActiveHairColors;
						// mIndex must be a valid index into the hair color array returned here.
						// The facial-hair branch has the same requirement.
						mNewHairColors[mIndex] = mColor;
						break;
					case BodyTypes.FacialHair:
						mOldHairColors = GetSingleton().mCurrentSimData.ActiveFacialHairColors;
						mNewHairColors = GetSingleton().mCurrentSimData.ActiveFacialHairColors;
						mNewHairColors[mIndex] = mColor;
						break;
					case BodyTypes.Eyebrows:
						// Plain eyebrows keep their own color. The eyebrow variants, eyelashes and
						// body hair below all share ActiveBodyHairColor.
						mOldSingleColor = GetSingleton().mCurrentSimData.ActiveEyebrowColor;
						break;
					case BodyTypes.EyebrowsHat:
					case BodyTypes.EyebrowsHalfHat:
					case BodyTypes.EyebrowsHalfHatAlt:
					case BodyTypes.EyebrowsSlicked:
					case BodyTypes.EyebrowsExtraSlicked:
					case BodyTypes.EyebrowsHalfSlicked:
					case BodyTypes.Eyelashes:
					case BodyTypes.BodyHair:
						mOldSingleColor = GetSingleton().mCurrentSimData.ActiveBodyHairColor;
						break;
					}
				}
				// Runs on every Apply, including a redo. Body types not listed leave the data
				// unchanged, but ExecuteUpdateHairColors is still called.
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mNewHairColors;
					break;
				case BodyTypes.FacialHair:
					singleton.mCurrentSimData.ActiveFacialHairColors = mNewHairColors;
					break;
				case BodyTypes.Eyebrows:
					singleton.mCurrentSimData.ActiveEyebrowColor = mColor;
					break;
				case BodyTypes.EyebrowsHat:
				case BodyTypes.EyebrowsHalfHat:
				case BodyTypes.EyebrowsHalfHatAlt:
				case BodyTypes.EyebrowsSlicked:
				case BodyTypes.EyebrowsExtraSlicked:
				case BodyTypes.EyebrowsHalfSlicked:
				case BodyTypes.Eyelashes:
				case BodyTypes.BodyHair:
					singleton.mCurrentSimData.ActiveBodyHairColor = mColor;
					break;
				}
				// Refreshes the colors for this body type only.
				singleton.ExecuteUpdateHairColors(mBodyType);
			}

			public override void Undo()
			{
				CASLogic singleton = GetSingleton();
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mOldHairColors;
					break;
				case BodyTypes.FacialHair:
					singleton.mCurrentSimData.ActiveFacialHairColors = mOldHairColors;
					break;
				case BodyTypes.Eyebrows:
					singleton.mCurrentSimData.ActiveEyebrowColor = mOldSingleColor;
					singleton.mCurrentSimData.EyebrowsUseHairColor = mOldEyebrowsUseHairColor;
					break;
				case BodyTypes.EyebrowsHat:
				case BodyTypes.EyebrowsHalfHat:
				case BodyTypes.EyebrowsHalfHatAlt:
				case BodyTypes.EyebrowsSlicked:
				case BodyTypes.EyebrowsExtraSlicked:
				case BodyTypes.EyebrowsHalfSlicked:
				case BodyTypes.Eyelashes:
				case BodyTypes.BodyHair:
					singleton.mCurrentSimData.ActiveBodyHairColor = mOldSingleColor;
					singleton.mCurrentSimData.BodyHairUsesHairColor = mOldBodyHairUseHairColor;
					break;
				}
				singleton.ExecuteUpdateHairColors(mBodyType);
			}
		}

		/// <summary>
		/// Replaces a whole color array, or one single color. It also covers horse mane, tail and
		/// hoof hair and the unicorn beard, whose colors live on the HorseManager rather than
		/// mCurrentSimData.
		/// </summary>
		private class SetAllHairColorStep : Operation.Step
		{
			private BodyTypes mBodyType;

			private Color[] mOldHairColors;

			private Color mOldSingleColor;

			private Color[] mColors;

			private Color mSingleColor;

			private bool mIncludeEyebrows;

			/// <summary>
			/// New and old beard flags come from the caller. Apply only ever sets the flag to true,
			/// and Undo restores the old one.
			/// </summary>
			private bool mbBeardUseHairColor;

			private bool mbOldBeardUseHairColor;

			private bool mFirstTime;

			public SetAllHairColorStep(BodyTypes bodyType, Color[] color, bool includeEyebrows, Color eyebrowColor, bool oldBeardUseHairColor, bool newBeardUseHairColor)
			{
				mBodyType = bodyType;
				mIncludeEyebrows = includeEyebrows;
				// The array is cloned, so later edits by the caller to its own array do not change
				// what this step applies.
				mColors = (Color[])color.Clone();
				mSingleColor = eyebrowColor;
				mbBeardUseHairColor = newBeardUseHairColor;
				mbOldBeardUseHairColor = oldBeardUseHairColor;
				mFirstTime = true;
			}

			public override void Apply()
			{
				CASLogic singleton = GetSingleton();
				SimDescription currentSimDescription = singleton.CurrentSimDescription as SimDescription;
				// Stays null when the current description is not a SimDescription or its
				// PetManager is not a HorseManager. The horse and unicorn cases then do nothing.
				HorseManager petManager = null;
				if (currentSimDescription != null)
				{
					petManager = currentSimDescription.PetManager as HorseManager;
				}
				if (mFirstTime)
				{
					switch (mBodyType)
					{
					case BodyTypes.Hair:
						mOldHairColors = GetSingleton().mCurrentSimData.ActiveHairColors;
						// The eyebrow color is saved only when eyebrows are recolored along with
						// the hair. With eyebrows excluded, mOldSingleColor is left untouched.
						if (mIncludeEyebrows)
						{
							mOldSingleColor = GetSingleton().mCurrentSimData.ActiveEyebrowColor;
						}
						break;
					case BodyTypes.FacialHair:
						mOldHairColors = GetSingleton().mCurrentSimData.ActiveFacialHairColors;
						break;
					case BodyTypes.Eyebrows:
						mOldSingleColor = GetSingleton().mCurrentSimData.ActiveEyebrowColor;
						break;
					case BodyTypes.EyebrowsHat:
					case BodyTypes.EyebrowsHalfHat:
					case BodyTypes.EyebrowsHalfHatAlt:
					case BodyTypes.EyebrowsSlicked:
					case BodyTypes.EyebrowsExtraSlicked:
					case BodyTypes.EyebrowsHalfSlicked:
					case BodyTypes.Eyelashes:
					case BodyTypes.BodyHair:
						mOldSingleColor = GetSingleton().mCurrentSimData.ActiveBodyHairColor;
						break;
					case BodyTypes.HorseFurnishingsManeHair:
						if (petManager != null)
						{
							mOldHairColors = petManager.ActiveManeHairColors;
						}
						break;
					case BodyTypes.HorseFurnishingsTailHair:
						if (petManager != null)
						{
							mOldHairColors = petManager.ActiveTailHairColors;
						}
						break;
					case BodyTypes.HorseFurnishingsHoofHair:
						if (petManager != null)
						{
							mOldHairColors = petManager.ActiveHoofHairColors;
						}
						break;
					case BodyTypes.UnicornFurnishingsBeardHair:
						// The unicorn beard is read and written only when IsUnicorn is true.
						// Otherwise mOldHairColors stays unset for this body type.
						if (petManager != null && singleton.IsUnicorn())
						{
							mOldHairColors = petManager.ActiveUnicornBeardHairColors;
						}
						break;
					}
					mFirstTime = false;
				}
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mColors;
					if (mIncludeEyebrows)
					{
						singleton.mCurrentSimData.ActiveEyebrowColor = mSingleColor;
					}
					break;
				case BodyTypes.FacialHair:
					// When the beard follows hair color, only the flag is set and mColors is not
					// applied. For example, with newBeardUseHairColor true, ActiveFacialHairColors
					// stays as it was and BeardUsesHairColor becomes true. Undo restores both the
					// colors and the flag.
					if (mbBeardUseHairColor)
					{
						singleton.mCurrentSimData.BeardUsesHairColor = true;
					}
					else
					{
						singleton.mCurrentSimData.ActiveFacialHairColors = mColors;
					}
					break;
				case BodyTypes.Eyebrows:
					singleton.mCurrentSimData.ActiveEyebrowColor = mSingleColor;
					break;
				case BodyTypes.EyebrowsHat:
				case BodyTypes.EyebrowsHalfHat:
				case BodyTypes.EyebrowsHalfHatAlt:
				case BodyTypes.EyebrowsSlicked:
				case BodyTypes.EyebrowsExtraSlicked:
				case BodyTypes.EyebrowsHalfSlicked:
				case BodyTypes.Eyelashes:
				case BodyTypes.BodyHair:
					singleton.mCurrentSimData.ActiveBodyHairColor = mSingleColor;
					break;
				case BodyTypes.HorseFurnishingsManeHair:
					if (petManager != null)
					{
						petManager.ActiveManeHairColors = mColors;
					}
					break;
				case BodyTypes.HorseFurnishingsTailHair:
					if (petManager != null)
					{
						petManager.ActiveTailHairColors = mColors;
					}
					break;
				case BodyTypes.HorseFurnishingsHoofHair:
					if (petManager != null)
					{
						petManager.ActiveHoofHairColors = mColors;
					}
					break;
				case BodyTypes.UnicornFurnishingsBeardHair:
					if (petManager != null && singleton.IsUnicorn())
					{
						petManager.ActiveUnicornBeardHairColors = mColors;
					}
					break;
				}
				// Refreshes the edited body type first, then eyebrows if they were recolored too,
				// and only then raises OnHairColorChanged with the main body type.
				singleton.ExecuteUpdateHairColors(mBodyType);
				if (mIncludeEyebrows)
				{
					singleton.ExecuteUpdateHairColors(BodyTypes.Eyebrows);
				}
				if (singleton.OnHairColorChanged != null)
				{
					singleton.OnHairColorChanged(mBodyType);
				}
			}

			public override void Undo()
			{
				CASLogic singleton = GetSingleton();
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mOldHairColors;
					if (mIncludeEyebrows)
					{
						singleton.mCurrentSimData.ActiveEyebrowColor = mOldSingleColor;
					}
					break;
				case BodyTypes.FacialHair:
					singleton.mCurrentSimData.ActiveFacialHairColors = mOldHairColors;
					singleton.mCurrentSimData.BeardUsesHairColor = mbOldBeardUseHairColor;
					break;
				case BodyTypes.Eyebrows:
					singleton.mCurrentSimData.ActiveEyebrowColor = mOldSingleColor;
					break;
				case BodyTypes.EyebrowsHat:
				case BodyTypes.EyebrowsHalfHat:
				case BodyTypes.EyebrowsHalfHatAlt:
				case BodyTypes.EyebrowsSlicked:
				case BodyTypes.EyebrowsExtraSlicked:
				case BodyTypes.EyebrowsHalfSlicked:
				case BodyTypes.Eyelashes:
				case BodyTypes.BodyHair:
					singleton.mCurrentSimData.ActiveBodyHairColor = mOldSingleColor;
					break;
				// Undo looks up the HorseManager again instead of using one from Apply, and does
				// nothing if either cast fails.
				case BodyTypes.HorseFurnishingsManeHair:
				{
					SimDescription currentSimDescription3 = singleton.CurrentSimDescription as SimDescription;
					if (currentSimDescription3 != null)
					{
						HorseManager petManager3 = currentSimDescription3.PetManager as HorseManager;
						if (petManager3 != null)
						{
							petManager3.ActiveManeHairColors = mOldHairColors;
						}
					}
					break;
				}
				case BodyTypes.HorseFurnishingsTailHair:
				{
					SimDescription currentSimDescription2 = singleton.CurrentSimDescription as SimDescription;
					if (currentSimDescription2 != null)
					{
						HorseManager petManager2 = currentSimDescription2.PetManager as HorseManager;
						if (petManager2 != null)
						{
							petManager2.ActiveTailHairColors = mOldHairColors;
						}
					}
					break;
				}
				case BodyTypes.HorseFurnishingsHoofHair:
				{
					SimDescription currentSimDescription4 = singleton.CurrentSimDescription as SimDescription;
					if (currentSimDescription4 != null)
					{
						HorseManager petManager4 = currentSimDescription4.PetManager as HorseManager;
						if (petManager4 != null)
						{
							petManager4.ActiveHoofHairColors = mOldHairColors;
						}
					}
					break;
				}
				case BodyTypes.UnicornFurnishingsBeardHair:
				{
					SimDescription currentSimDescription = singleton.CurrentSimDescription as SimDescription;
					if (currentSimDescription != null)
					{
						HorseManager petManager = currentSimDescription.PetManager as HorseManager;
						if (petManager != null)
						{
							petManager.ActiveUnicornBeardHairColors = mOldHairColors;
						}
					}
					break;
				}
				}
				singleton.ExecuteUpdateHairColors(mBodyType);
				if (mIncludeEyebrows)
				{
					singleton.ExecuteUpdateHairColors(BodyTypes.Eyebrows);
				}
				if (singleton.OnHairColorChanged != null)
				{
					singleton.OnHairColorChanged(mBodyType);
				}
			}
		}

		/// <summary>
		/// The old flag is read on the first Apply. When it already equals the new value, Apply and
		/// Undo do nothing, and ExecuteUpdateHairColors is skipped.
		/// </summary>
		private class SetBeardUseHairColorStep : Operation.Step
		{
			private bool mNewValue;

			private bool mOldValue;

			private bool mFirstTime = true;

			public SetBeardUseHairColorStep(bool value)
			{
				mNewValue = value;
			}

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOldValue = GetSingleton().mCurrentSimData.BeardUsesHairColor;
					mFirstTime = false;
				}
				// Example: if BeardUsesHairColor is already true and the step sets true, no write
				// or refresh happens in either direction.
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.BeardUsesHairColor = mNewValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.FacialHair);
				}
			}

			public override void Undo()
			{
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.BeardUsesHairColor = mOldValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.FacialHair);
				}
			}
		}

		/// <summary>
		/// Same pattern as the beard step, applied to EyebrowsUseHairColor, and refreshes eyebrows
		/// only when the value actually changes.
		/// </summary>
		private class SetEyebrowsUseHairColorStep : Operation.Step
		{
			private bool mNewValue;

			private bool mOldValue;

			private bool mFirstTime = true;

			public SetEyebrowsUseHairColorStep(bool value)
			{
				mNewValue = value;
			}

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOldValue = GetSingleton().mCurrentSimData.EyebrowsUseHairColor;
					mFirstTime = false;
				}
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.EyebrowsUseHairColor = mNewValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.Eyebrows);
				}
			}

			public override void Undo()
			{
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.EyebrowsUseHairColor = mOldValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.Eyebrows);
				}
			}
		}

		/// <summary>
		/// Same pattern again for BodyHairUsesHairColor, refreshing BodyHair only on a real change.
		/// </summary>
		private class SetBodyHairUseHairColorStep : Operation.Step
		{
			private bool mNewValue;

			private bool mOldValue;

			private bool mFirstTime = true;

			public SetBodyHairUseHairColorStep(bool value)
			{
				mNewValue = value;
			}

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOldValue = GetSingleton().mCurrentSimData.BodyHairUsesHairColor;
					mFirstTime = false;
				}
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.BodyHairUsesHairColor = mNewValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.BodyHair);
				}
			}

			public override void Undo()
			{
				if (mNewValue != mOldValue)
				{
					CASLogic singleton = GetSingleton();
					singleton.mCurrentSimData.BodyHairUsesHairColor = mOldValue;
					singleton.ExecuteUpdateHairColors(BodyTypes.BodyHair);
				}
			}
		}

		/// <summary>
		/// The old key and index are read in the constructor. The step must therefore be built
		/// before the skin tone changes, or Undo would restore the new tone.
		/// </summary>
		private class SkinTonePresetStep : Operation.Step
		{
			private float mNewIndex;

			private float mOldIndex;

			private ResourceKey mNewKey;

			private ResourceKey mOldKey;

			public SkinTonePresetStep(ResourceKey skinToneKey, float index)
			{
				mNewKey = skinToneKey;
				mNewIndex = index;
				mOldKey = GetSingleton().GetSkinToneResource();
				mOldIndex = GetSingleton().GetSkinTone();
			}

			public override void Apply()
			{
				// The index is set before the resource key, in both Apply and Undo.
				GetSingleton().ExecuteSetSkinToneIndex(mNewIndex);
				GetSingleton().ExecuteSetSkinTone(mNewKey);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetSkinToneIndex(mOldIndex);
				GetSingleton().ExecuteSetSkinTone(mOldKey);
			}
		}

		/// <summary>
		/// Changes only the skin tone index, not the resource key. The old index is read when the
		/// step is constructed.
		/// </summary>
		private class SkinToneStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public SkinToneStep(float value)
			{
				mNewValue = value;
				mOldValue = GetSingleton().GetSkinTone();
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetSkinToneIndex(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetSkinToneIndex(mOldValue);
			}
		}

		private class SetSecondaryNormalMapWeightStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			private uint mIndex;

			public SetSecondaryNormalMapWeightStep(uint index, float value)
			{
				mNewValue = value;
				// index must be within SecondaryNormalMapWeights. The old weight is read now, at
				// construction, not at Apply.
				mOldValue = GetSingleton().SecondaryNormalMapWeights[index];
				mIndex = index;
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetSecondaryNormalMapWeight(mIndex, mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetSecondaryNormalMapWeight(mIndex, mOldValue);
			}
		}

		/// <summary>
		/// The old thin value is read at construction, so the step must be created before the morph
		/// changes.
		/// </summary>
		private class ThinStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public ThinStep(float value)
			{
				mNewValue = value;
				mOldValue = GetSingleton().GetMorphThin();
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetMorphThin(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetMorphThin(mOldValue);
			}
		}

		/// <summary>
		/// Like ThinStep, but for the fat morph.
		/// </summary>
		private class FatStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public FatStep(float value)
			{
				mNewValue = value;
				mOldValue = GetSingleton().GetMorphFat();
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetMorphFat(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetMorphFat(mOldValue);
			}
		}

		/// <summary>
		/// Unlike ThinStep and FatStep, this reads both old values on the first Apply, so it can be
		/// built ahead of time. Thin is always written before fat.
		/// </summary>
		private class ThinFatStep : Operation.Step
		{
			private float mNewThinValue;

			private float mOldThinValue;

			private float mNewFatValue;

			private float mOldFatValue;

			private bool mFirstTime;

			public ThinFatStep(float thin, float fat)
			{
				mNewThinValue = thin;
				mNewFatValue = fat;
				mFirstTime = true;
			}

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOldThinValue = GetSingleton().GetMorphThin();
					mOldFatValue = GetSingleton().GetMorphFat();
					mFirstTime = false;
				}
				GetSingleton().ExecuteSetMorphThin(mNewThinValue);
				GetSingleton().ExecuteSetMorphFat(mNewFatValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetMorphThin(mOldThinValue);
				GetSingleton().ExecuteSetMorphFat(mOldFatValue);
			}
		}

		/// <summary>
		/// The old fit value is read at construction.
		/// </summary>
		private class FitStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public FitStep(float value)
			{
				mNewValue = value;
				mOldValue = GetSingleton().GetMorphFit();
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetMorphFit(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetMorphFit(mOldValue);
			}
		}

		/// <summary>
		/// Carries no values. Apply and Undo both call TriggerCompoundBlendChange to recompute
		/// compound blends, whichever direction the operation runs.
		/// </summary>
		private class TriggerCompoundBlendUpdateStep : Operation.Step
		{
			public override void Undo()
			{
				GetSingleton().TriggerCompoundBlendChange();
			}

			public override void Apply()
			{
				GetSingleton().TriggerCompoundBlendChange();
			}
		}

		/// <summary>
		/// Both fur map keys come from the caller. The step reads no state itself.
		/// </summary>
		private class SetFurMapStep : Operation.Step
		{
			private ResourceKey mNewValue;

			private ResourceKey mOldValue;

			public SetFurMapStep(ResourceKey value, ResourceKey oldValue)
			{
				mNewValue = value;
				mOldValue = oldValue;
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetFurMap(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetFurMap(mOldValue);
			}
		}

		/// <summary>
		/// The caller supplies the old curl count. Apply and Undo each make a single
		/// ExecuteSetNumCurls call.
		/// </summary>
		private class SetNumCurlsStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public SetNumCurlsStep(float value, float oldValue)
			{
				mNewValue = value;
				mOldValue = oldValue;
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetNumCurls(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetNumCurls(mOldValue);
			}
		}

		/// <summary>
		/// The caller supplies the old curl size. Apply and Undo each make a single
		/// ExecuteSetCurlSize call.
		/// </summary>
		private class SetCurlSizeStep : Operation.Step
		{
			private float mNewValue;

			private float mOldValue;

			public SetCurlSizeStep(float value, float oldValue)
			{
				mNewValue = value;
				mOldValue = oldValue;
			}

			public override void Apply()
			{
				GetSingleton().ExecuteSetCurlSize(mNewValue);
			}

			public override void Undo()
			{
				GetSingleton().ExecuteSetCurlSize(mOldValue);
			}
		}
	}
}
