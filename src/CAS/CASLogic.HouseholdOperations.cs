/*
 * Undoable Create-a-Sim edits, each modelled as an Operation that queues Steps in Initialize and
 * reacts in OperationComplete, with each Step's Apply and Undo acting on the shared CASLogic
 * singleton. Randomize steps record the old state and the random result on their first Apply, so a
 * later Apply replays that exact result rather than rolling again. Household operations chain
 * steps in a fixed order: commit the current sim's edits, refresh its thumbnail, make the change,
 * then clear the undo stack. Some completion handlers push a follow-up thumbnail operation onto
 * CASOperationStack after the main work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.Core;
using ResourceKey = Sims3.SimIFace.ResourceKey;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		#region Nested Classes

		private partial class RandomizePetShapeStep : CASLogic.Operation.Step
		{
			/// <summary>
			/// Builds the before and after pet-shape state up front, so Apply and Undo only swap
			/// stored values. The random blend set comes from GetRandomPetBlendAmounts. A new eye
			/// part, a new ear part and an eye colour preset are also picked from the parts that
			/// are currently visible.
			/// </summary>
			public RandomizePetShapeStep()
			{
				mNewBlends = CASLogic.GetSingleton().GetRandomPetBlendAmounts();

				mOldBlends = new List<CASLogic.BlendAmount>();
				// Every current facial blend is recorded as an old blend so Undo can restore it.
				// Blends whose key type id equals the constant below are also copied into the new
				// set with their current amount, which keeps them through the ClearBlends in Apply
				// instead of being re-rolled.
				Hashtable hashtable = CASLogic.GetSingleton().mBuilder.GetFacialBlends();
				foreach (DictionaryEntry dictionaryEntry in hashtable)
				{
					FacialBlend blend = new FacialBlend((ResourceKey)dictionaryEntry.Key);
					mOldBlends.Add(new CASLogic.BlendAmount(blend, (float)dictionaryEntry.Value));
					if (blend.GetKey().TypeId == 0x93D84841u)
					{
						mNewBlends.Add(new CASLogic.BlendAmount(blend, (float)dictionaryEntry.Value));
					}
				}

				List<CASPart> list = CASLogic.GetSingleton().GetWornParts(BodyTypes.Eyes);
				// Assumes at least one eye part is worn. Only the first worn part is swapped.
				mOldEyePart = list[0];
				ArrayList visibleCASParts = CASLogic.GetSingleton().GetVisibleCASParts(BodyTypes.Eyes);
				mNewEyePart = (CASPart)visibleCASParts[RandomUtil.GetInt(visibleCASParts.Count - 1)];

				List<CASPart> list2 = CASLogic.GetSingleton().GetWornParts(BodyTypes.Ears);
				// Ears are optional. With no worn ear part the ear fields stay unset, and Apply
				// and Undo skip the ear swap by comparing keys against a freshly built CASPart.
				if (list2.Count > 0)
				{
					mOldEarPart = list2[0];
					visibleCASParts = CASLogic.GetSingleton().GetVisibleCASParts(BodyTypes.Ears);
					mNewEarPart = (CASPart)visibleCASParts[RandomUtil.GetInt(visibleCASParts.Count - 1)];
				}

				// The eye colour preset is picked from the new eye part's own presets. The old
				// preset string is read from the builder so Undo can reapply the exact previous
				// colour.
				uint num = CASUtils.PartDataNumPresets(mNewEyePart.Key);
				mNewEyeColorPreset = CASUtils.PartDataGetPreset(mNewEyePart.Key, (uint)RandomUtil.GetInt((int)num - 1));
				mOldEyeColorPreset = CASLogic.GetSingleton().mBuilder.GetDesignPresetString(mOldEyePart);
			}

			public override void Apply()
			{
				// Blends are cleared before the new set is written, so only blends in mNewBlends
				// remain afterwards. The order is remove, then add, then apply the preset, because
				// the preset targets the newly added eye part.
				CASLogic.GetSingleton().mBuilder.ClearBlends();
				CASLogic.GetSingleton().ClearCurrentCompoundBlend();
				foreach (CASLogic.BlendAmount current in mNewBlends)
				{
					CASLogic.GetSingleton().mBuilder.SetFacialBlend(((BaseBlend)current.blend).GetKey(), current.amount);
				}
				CASLogic.GetSingleton().ExecuteRemovePart(mOldEyePart);
				CASLogic.GetSingleton().ExecuteAddPart(mNewEyePart);
				CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(mNewEyePart, mNewEyeColorPreset);
				if (mOldEarPart.Key != new CASPart().Key)
				{
					CASLogic.GetSingleton().ExecuteRemovePart(mOldEarPart);
					CASLogic.GetSingleton().ExecuteAddPart(mNewEarPart);
				}
				if (CASLogic.GetSingleton().OnSimRandomized != null)
				{
					CASLogic.GetSingleton().OnSimRandomized();
				}
				// Only Apply marks the randomize state dirty. Undo restores the parts but leaves
				// this flag alone.
				CASLogic.GetSingleton().mbRandomizeDirty = true;
			}

			public override void Undo()
			{
				// Mirror of Apply. The old blends and parts are reinstated, and the new eye and
				// ear parts are removed first.
				CASLogic.GetSingleton().mBuilder.ClearBlends();
				CASLogic.GetSingleton().ClearCurrentCompoundBlend();
				foreach (CASLogic.BlendAmount current in mOldBlends)
				{
					CASLogic.GetSingleton().mBuilder.SetFacialBlend(((BaseBlend)current.blend).GetKey(), current.amount);
				}
				CASLogic.GetSingleton().ExecuteRemovePart(mNewEyePart);
				CASLogic.GetSingleton().ExecuteAddPart(mOldEyePart);
				CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(mOldEyePart, mOldEyeColorPreset);
				if (mOldEarPart.Key != new CASPart().Key)
				{
					CASLogic.GetSingleton().ExecuteRemovePart(mNewEarPart);
					CASLogic.GetSingleton().ExecuteAddPart(mOldEarPart);
				}
				if (CASLogic.GetSingleton().OnSimRandomized != null)
				{
					CASLogic.GetSingleton().OnSimRandomized();
				}
			}
		}

		private class RandomizePetCoatOperation : CASLogic.Operation
		{
			protected override void Initialize()
			{
				AddStep(new CASLogic.RandomizePetCoatStep());
			}
		}

		/// <summary>
		/// The first Apply reads the outfit, randomizes the coat with a fresh Random and reads the
		/// outfit again. Later Applies (redo) set the captured new outfit directly, so redo shows
		/// the same coat. Undo always restores the outfit captured before the first randomization.
		/// </summary>
		private class RandomizePetCoatStep : CASLogic.Operation.Step
		{
			private SimOutfit mOldOutfit;

			private SimOutfit mNewOutfit;

			private bool mFirstTime = true;

			public override void Apply()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				if (mFirstTime)
				{
					mFirstTime = false;
					mOldOutfit = singleton.GetCurrentOutfit();
					CASLogic.ExecuteRandomizeCoat(singleton.mBuilder, new Random());
					mNewOutfit = singleton.GetCurrentOutfit();
				}
				else
				{
					singleton.ExecuteSetOutfit(mNewOutfit);
				}
				if (singleton.OnSimRandomized != null)
				{
					singleton.OnSimRandomized();
				}
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetOutfit(mOldOutfit);
				if (CASLogic.GetSingleton().OnSimRandomized != null)
				{
					CASLogic.GetSingleton().OnSimRandomized();
				}
			}
		}

		private class RandomizeNameOperation : CASLogic.Operation
		{
			protected override void Initialize()
			{
				AddStep(new CASLogic.RandomizeNameStep());
			}
		}

		/// <summary>
		/// Works like the coat step. The first Apply records both names, calls RandomizeName and
		/// records the result. Redo writes the stored new names back instead of rolling again.
		/// </summary>
		private class RandomizeNameStep : CASLogic.Operation.Step
		{
			private string mOldFirstName;

			private string mOldLastName;

			private string mNewFirstName;

			private string mNewLastName;

			private bool mbFirstTime;

			public RandomizeNameStep()
			{
				mbFirstTime = true;
			}

			public override void Apply()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				if (mbFirstTime)
				{
					mOldFirstName = singleton.FirstName;
					mOldLastName = singleton.LastName;
					singleton.RandomizeName();
					mNewFirstName = singleton.FirstName;
					mNewLastName = singleton.LastName;
					mbFirstTime = false;
				}
				else
				{
					singleton.FirstName = mNewFirstName;
					singleton.LastName = mNewLastName;
				}
				// Both name-changed events get the first and last name together, plus age, gender
				// and zodiac text, so listeners can rebuild the full name display from either
				// event.
				if (CASController.Singleton.OnSimFirstNameChanged != null)
				{
					CASController.Singleton.OnSimFirstNameChanged(mNewFirstName, mNewLastName, singleton.Age, singleton.Gender, singleton.Zodiac.ToString());
				}
				if (CASController.Singleton.OnSimLastNameChanged != null)
				{
					CASController.Singleton.OnSimLastNameChanged(mNewFirstName,mNewLastName, singleton.Age, singleton.Gender, singleton.Zodiac.ToString());
				}
			}

			public override void Undo()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				singleton.FirstName = mOldFirstName;
				singleton.LastName = mOldLastName;
				if (CASController.Singleton.OnSimFirstNameChanged != null)
				{
					CASController.Singleton.OnSimFirstNameChanged(mOldFirstName, mOldLastName, singleton.Age, singleton.Gender, singleton.Zodiac.ToString());
				}
				if (CASController.Singleton.OnSimLastNameChanged != null)
				{
					CASController.Singleton.OnSimLastNameChanged(mOldFirstName, mOldLastName, singleton.Age, singleton.Gender, singleton.Zodiac.ToString());
				}
			}
		}

		/// <summary>
		/// Applies the first kColorsLength colours of a hair ColorInfo as a hair or facial hair
		/// preset.
		/// </summary>
		private class SetHairColorPresetOperation : CASLogic.Operation
		{
			protected const int kColorsLength = 4;

			private BodyTypes mBodyType;

			private ResourceKey mKey;

			private ColorInfo mNewHairColorInfo;

			public SetHairColorPresetOperation(BodyTypes bodyType, ResourceKey key)
			{
				mBodyType = bodyType;
				mKey = key;
			}

			protected override void Initialize()
			{
				ColorInfo colorInfo = ColorInfoAccess.GetColorInfo(mKey);
				// Presets need at least kColorsLength hair colours. A key that fails this adds
				// no step, so the operation does nothing to the sim. OperationComplete still
				// reports mNewHairColorInfo, which is null in that case.
				if (colorInfo != null && colorInfo.Usage == ColorInfo.PreferredUse.Hair && colorInfo.Colors.Length >= kColorsLength)
				{
					mNewHairColorInfo = colorInfo;
					// Only the first four colours are copied. For example, a ColorInfo with six
					// hair colours gives a four-entry array and ignores entries 4 and 5.
					Color[] array = new Color[kColorsLength];
					for (int i = 0; i < kColorsLength; i++)
					{
						array[i] = colorInfo.Colors[i];
					}
					AddStep(new CASLogic.SetHairColorPresetStep(mBodyType, array));
				}
			}

			protected override void OperationComplete()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				if (singleton.OnHairPresetApplied != null)
				{
					singleton.OnHairPresetApplied(mBodyType, mNewHairColorInfo);
				}
			}

			public override uint GetChangeReportFlags()
			{
				return 4U;
			}
		}

		/// <summary>
		/// Swaps the active hair or facial hair colour array on the current sim data. Body types
		/// other than Hair and FacialHair change no colour array, but the update call and the event
		/// still fire.
		/// </summary>
		private class SetHairColorPresetStep : CASLogic.Operation.Step
		{
			private BodyTypes mBodyType;

			private Color[] mOldHairColors;

			private Color[] mNewHairColors;

			private bool mbOldBeardUseHairColor;

			private bool mFirstTime;

			public SetHairColorPresetStep(BodyTypes bodyType, Color[] newHairColors)
			{
				mBodyType = bodyType;
				mNewHairColors = newHairColors;
				mFirstTime = true;
			}

			public override void Apply()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				// The beard flag is read on every Apply but restored only when undoing a
				// FacialHair change. It is read before the new colours are assigned.
				mbOldBeardUseHairColor = CASLogic.GetSingleton().mCurrentSimData.BeardUsesHairColor;
				// Old colours are captured only on the first Apply. Without this guard a redo
				// would record the new colours as the old ones, and Undo would then restore
				// nothing.
				if (mFirstTime)
				{
					switch (mBodyType)
					{
					case BodyTypes.Hair:
						mOldHairColors = singleton.mCurrentSimData.ActiveHairColors;
						break;
					case BodyTypes.FacialHair:
						mOldHairColors = singleton.mCurrentSimData.ActiveFacialHairColors;
						break;
					}
					mFirstTime = false;
				}
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mNewHairColors;
					break;
				case BodyTypes.FacialHair:
					singleton.mCurrentSimData.ActiveFacialHairColors = mNewHairColors;
					break;
				}
				// Assigning the colour arrays alone does not refresh the sim.
				// ExecuteUpdateHairColors pushes them to the model before listeners are notified.
				singleton.ExecuteUpdateHairColors(mBodyType);
				if (singleton.OnHairColorChanged != null)
				{
					singleton.OnHairColorChanged(mBodyType);
				}
			}

			public override void Undo()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				switch (mBodyType)
				{
				case BodyTypes.Hair:
					singleton.mCurrentSimData.ActiveHairColors = mOldHairColors;
					break;
				case BodyTypes.FacialHair:
					singleton.mCurrentSimData.ActiveFacialHairColors = mOldHairColors;
					singleton.mCurrentSimData.BeardUsesHairColor = mbOldBeardUseHairColor;
					break;
				}
				singleton.ExecuteUpdateHairColors(mBodyType);
				if (singleton.OnHairColorChanged != null)
				{
					singleton.OnHairColorChanged(mBodyType);
				}
			}
		}

		private class PropagateHairStyleOperation : CASLogic.Operation
		{
			private bool mToPropagate;

			private PropagateHairStyleOperation(bool toPropagate)
			{
				mToPropagate = toPropagate;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.PropagateHairStyleStep(mToPropagate));
			}
		}

		/// <summary>
		/// Toggles PropagateHairStyle on the current sim data. The singleton is captured when the
		/// step is built, and the previous value is recorded only on the first Apply, so redo keeps
		/// the original value for Undo.
		/// </summary>
		private class PropagateHairStyleStep : CASLogic.Operation.Step
		{
			private CASLogic mLogic;

			private bool mToPropagate;

			private bool mOldValue;

			private bool mFirstTime = true;

			public PropagateHairStyleStep(bool toPropagate)
			{
				mToPropagate = toPropagate;
				mLogic = CASLogic.GetSingleton();
			}

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOldValue = mLogic.mCurrentSimData.PropagateHairStyle;
					mFirstTime = false;
				}
				mLogic.mCurrentSimData.PropagateHairStyle = mToPropagate;
			}

			public override void Undo()
			{
				mLogic.mCurrentSimData.PropagateHairStyle = mOldValue;
			}
		}

		/// <summary>
		/// Picks a random wing type once, on the first Apply, and reapplies that same type on redo.
		/// Undo restores the type that was current before the first Apply.
		/// </summary>
		private class RandomizeFairyWingsStep : CASLogic.Operation.Step
		{
			private WingTypes mOriginalType;

			private WingTypes mRandomizedType;

			private bool mFirstTime = true;

			public override void Apply()
			{
				if (mFirstTime)
				{
					mOriginalType = CASLogic.Instance.CurrentWingType;
					mRandomizedType = (WingTypes)RandomUtil.GetInt(5);
					mFirstTime = false;
				}
				CASLogic.Instance.CurrentWingType = mRandomizedType;
			}

			public override void Undo()
			{
				CASLogic.Instance.CurrentWingType = mOriginalType;
			}
		}
		
		/// <summary>
		/// Refreshes the preview sim's robot face effect from the worn Hair part. Undo uses the
		/// part handed in at construction, so the caller must pass the part that was worn before
		/// the change.
		/// </summary>
		private class SetUpRobotFacialVFXStep : CASLogic.Operation.Step
 {
  private CASPart mOldPart;

  public SetUpRobotFacialVFXStep(CASPart oldHeadPart)
  {
   mOldPart = oldHeadPart;
  }

  public override void Apply()
  {
   List<CASPart> wornParts = CASLogic.Instance.GetWornParts(BodyTypes.Hair);
   // With no worn part the effect is left as it is. Undo, however, always sets an effect from
   // mOldPart.
   if (wornParts != null && wornParts.Count > 0)
   {
    string robotFacialVFXIdle = CASLogic.Instance.GetRobotFacialVFXIdle(wornParts[0]);
    CASLogic.Instance.PreviewSim.SetRobotFaceVFX(robotFacialVFXIdle);
   }
  }

  public override void Undo()
  {
   string robotFacialVFXIdle = CASLogic.Instance.GetRobotFacialVFXIdle(mOldPart);
   CASLogic.Instance.PreviewSim.SetRobotFaceVFX(robotFacialVFXIdle);
  }
 }

 /// <summary>
 /// Same pattern as the facial effect step, using the worn LowerBody part for the hover effect.
 /// Undo relies on the part passed at construction.
 /// </summary>
 private class SetUpRobotHoverVFXStep : CASLogic.Operation.Step
 {
  private CASPart mOldPart;

  public SetUpRobotHoverVFXStep(CASPart oldPart)
  {
   mOldPart = oldPart;
  }

  public override void Apply()
  {
   List<CASPart> wornParts = CASLogic.Instance.GetWornParts(BodyTypes.LowerBody);
   if (wornParts != null && wornParts.Count > 0)
   {
    string robotHoverVFX = CASLogic.Instance.GetRobotHoverVFX(wornParts[0]);
    CASLogic.Instance.PreviewSim.SetRobotHoverVFX(robotHoverVFX);
   }
  }

  public override void Undo()
  {
   string robotHoverVFX = CASLogic.Instance.GetRobotHoverVFX(mOldPart);
   CASLogic.Instance.PreviewSim.SetRobotHoverVFX(robotHoverVFX);
  }
 }

		/// <summary>
		/// Adds no steps. Pushing it only triggers OnRetrievedThumbnails when it completes, which
		/// the delete operation uses to refresh all thumbnails.
		/// </summary>
		private class UpdateThumbnailsOperation : CASLogic.Operation
		{
			protected override void Initialize()
			{
			}

			protected override void OperationComplete()
			{
				CASLogic.GetSingleton().OnRetrievedThumbnails();
			}
		}

		private class UpdateSingleThumbnailOperation : CASLogic.Operation
		{
			private int mIndex = -1;

			public UpdateSingleThumbnailOperation(int index)
			{
				mIndex = index;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateSingleThumbnailStep(mIndex));
			}

			protected override void OperationComplete()
			{
			}
		}

		/// <summary>
		/// Asks listeners to refresh one sim's thumbnail by index. It has nothing to revert, so
		/// Undo is empty.
		/// </summary>
		private class UpdateSingleThumbnailStep : CASLogic.Operation.Step
		{
			private int mIndex;

			public UpdateSingleThumbnailStep(int simIndex)
			{
				mIndex = simIndex;
			}

			public override void Apply()
			{
				CASLogic singleton = CASLogic.GetSingleton();
				if (singleton.OnUpdateSingleThumbnail != null)
				{
					CASLogic.GetSingleton().OnUpdateSingleThumbnail(mIndex);
				}
			}

			public override void Undo()
			{
			}
		}

		private class ClearStackOperation : CASLogic.Operation
		{
			protected override void Initialize()
			{
				AddStep(new CASLogic.ClearStackStep());
			}
		}

		/// <summary>
		/// Clears the operation stack. Operations add it as their last step, which drops undo
		/// history that no longer applies once the household changes. Undo does nothing.
		/// </summary>
		private class ClearStackStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().ClearOperationStack();
			}

			public override void Undo()
			{
			}
		}

		private class AddSimToHouseholdOperation : CASLogic.Operation
		{
			private bool mClearNameAndTraits;

			public AddSimToHouseholdOperation(bool clearNameAndTraits)
			{
				mClearNameAndTraits = clearNameAndTraits;
			}

			/// <summary>
			/// Step order matters. Name and traits are cleared before the sim is added, so the
			/// added copy is blank, and the stack is cleared last.
			/// </summary>
			protected override void Initialize()
			{
				if (mClearNameAndTraits)
				{
					AddStep(new CASLogic.ClearNameAndTraitsStep());
				}
				AddStep(new CASLogic.AddSimToHouseholdStep());
				AddStep(new CASLogic.ClearStackStep());
			}

			protected override void OperationComplete()
			{
				// The new sim is taken to be the last household entry. For example, after adding
				// to a household of two, NumInHousehold is 3 and the index used is 2.
				int simindex = CASLogic.GetSingleton().NumInHousehold - 1;
				CASLogic.GetSingleton().OnSimAddedToHousehold(simindex);
				CASLogic.CASOperationStack.Instance.Push(new CASLogic.UpdateSingleThumbnailOperation(simindex));
			}
		}

		private class AddSimToHouseholdStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().AddSimToHousehold();
				CASLogic.GetSingleton().ValidateCurrentSim();
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// First commits and re-thumbnails the sim being edited at the current preview index. It
		/// then randomizes a fresh sim, blanks its name and traits, adds it, and clears the undo
		/// stack.
		/// </summary>
		private class CreateNewSimOperation : CASLogic.Operation
		{
			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().PreviewSimIndex));
				AddStep(new CASLogic.ChooseRandomSimStep());
				AddStep(new CASLogic.ClearNameAndTraitsStep());
				AddStep(new CASLogic.AddSimToHouseholdStep());
				AddStep(new CASLogic.ClearStackStep());
			}

			protected override void OperationComplete()
			{
				// PreviewSimIndex is read at completion, after the steps have run, so it reflects
				// whatever index the add left selected.
				CASLogic.GetSingleton().OnSimAddedToHousehold(CASLogic.GetSingleton().PreviewSimIndex);
				CASLogic.CASOperationStack.Instance.Push(new CASLogic.UpdateSingleThumbnailOperation(CASLogic.GetSingleton().PreviewSimIndex));
			}
		}

		private class CreateNewPetOperation : CASLogic.Operation
		{
			private CASAgeGenderFlags mAgeGenderSpecies;

			public CreateNewPetOperation(CASAgeGenderFlags ageGenderSpecies)
			{
				mAgeGenderSpecies = ageGenderSpecies;
				// When the species bits are Dog, a coin flip swaps the Dog bit for LittleDog and
				// leaves the age and gender bits untouched. For example, a young adult male Dog
				// request becomes a young adult male LittleDog half the time.
				if ((mAgeGenderSpecies & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Dog && RandomUtil.CoinFlip())
				{
					mAgeGenderSpecies &= ~CASAgeGenderFlags.Dog;
					mAgeGenderSpecies |= CASAgeGenderFlags.LittleDog;
				}
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().PreviewSimIndex));
				AddStep(new CASLogic.ChooseRandomPetStep(mAgeGenderSpecies));
				AddStep(new CASLogic.ClearNameAndTraitsStep());
				AddStep(new CASLogic.AddSimToHouseholdStep());
				AddStep(new CASLogic.ClearStackStep());
			}

			protected override void OperationComplete()
			{
				CASLogic.GetSingleton().OnSimAddedToHousehold(CASLogic.GetSingleton().PreviewSimIndex);
				CASLogic.CASOperationStack.Instance.Push(new CASLogic.UpdateSingleThumbnailOperation(CASLogic.GetSingleton().PreviewSimIndex));
			}
		}

		/// <summary>
		/// Writes the given first and last names to the current sim.
		/// </summary>
		private class RenameSimStep : CASLogic.Operation.Step
		{
			private string mFirstName;

			private string mLastName;

			public RenameSimStep(string firstName, string lastName)
			{
				mFirstName = firstName;
				mLastName = lastName;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().FirstName = mFirstName;
				CASLogic.GetSingleton().LastName = mLastName;
			}
		}

		/// <summary>
		/// Commits and re-thumbnails the current sim, loads the sim at mIndex into the preview with
		/// the clone flag, and clears the stack. Completion then requests the add, passing false.
		/// </summary>
		private class CloneSimOperation : CASLogic.Operation
		{
			private int mIndex = -1;

			public CloneSimOperation(int index)
			{
				mIndex = index;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().PreviewSimIndex));
				AddStep(new CASLogic.SetPreviewSimStep(mIndex, true));
				AddStep(new CASLogic.ClearStackStep());
			}

			protected override void OperationComplete()
			{
				CASLogic.GetSingleton().RequestAddSimToHousehold(false);
			}
		}

		private class CloneSimStep : CASLogic.Operation.Step
		{
			private int mIndex = -1;

			public CloneSimStep(int index)
			{
				mIndex = index;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().AddSimToHousehold();
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// Commits the current sim's edits. The preview index is captured in Initialize, before any
		/// step runs, so the thumbnail refresh and the OnSimUpdated event target the sim as it was
		/// when the operation started.
		/// </summary>
		private class UpdateCurrentSimOperation : CASLogic.Operation
		{
			private int mSimIndex = -1;

			private bool mbAllCategories = true;

			public UpdateCurrentSimOperation(bool bAllCategories)
			{
				mbAllCategories = bAllCategories;
			}

			protected override void Initialize()
			{
				mSimIndex = CASLogic.GetSingleton().PreviewSimIndex;
				AddStep(new CASLogic.UpdateCurrentSimStep(mbAllCategories));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(mSimIndex));
			}

			protected override void OperationComplete()
			{
				if (CASLogic.GetSingleton().OnSimUpdated != null)
				{
					CASLogic.GetSingleton().OnSimUpdated(mSimIndex);
				}
			}
		}

		private class UpdateCurrentSimStep : CASLogic.Operation.Step
		{
			private bool mbAllCategories = true;

			public UpdateCurrentSimStep(bool allCategories)
			{
				mbAllCategories = allCategories;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().UpdateCurrentSim(mbAllCategories);
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// Captures the preview index before saving so that OnSimUpdated reports the sim that was
		/// saved.
		/// </summary>
		private class SaveSimToWorldOperation : CASLogic.Operation
		{
			private int mSimIndex = -1;

			protected override void Initialize()
			{
				mSimIndex = CASLogic.GetSingleton().PreviewSimIndex;
				AddStep(new CASLogic.SaveSimToWorldStep());
			}

			protected override void OperationComplete()
			{
				if (CASLogic.GetSingleton().OnSimUpdated != null)
				{
					CASLogic.GetSingleton().OnSimUpdated(mSimIndex);
				}
			}
		}

		private class SaveSimToWorldStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().SaveSimToWorld();
			}
		}

		/// <summary>
		/// The delete step finds out which sim to select next only when it runs. It writes that
		/// index back through NewSimToSelect into mSetNextPreviewStep, which is added after it and
		/// so runs later.
		/// </summary>
		private class DeleteSimFromHouseholdOperation : CASLogic.Operation
		{
			private CASLogic.SetPreviewSimStep mSetNextPreviewStep;

			private int mIndexToDelete = -1;

			private int mNewSimToSelect = -1;

			public int NewSimToSelect
			{
				// Requires Initialize to have created mSetNextPreviewStep first. The operation's
				// own delete step is the only caller shown, and it runs after Initialize.
				set
				{
					mNewSimToSelect = value;
					mSetNextPreviewStep.PreviewIndex = value;
				}
			}

			public DeleteSimFromHouseholdOperation(int index)
			{
				mIndexToDelete = index;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().PreviewSimIndex));
				AddStep(new CASLogic.DeleteSimFromHouseholdStep(mIndexToDelete, this));
				// Created with index -1, which SetPreviewSimStep treats as no-op, until the delete
				// step supplies the real index.
				mSetNextPreviewStep = new CASLogic.SetPreviewSimStep(-1, false);
				AddStep(mSetNextPreviewStep);
			}

			protected override void OperationComplete()
			{
				// The order is: report the deletion, select the new preview sim, announce the
				// preview change, then queue a refresh of all thumbnails, since deleting can shift
				// sim indices.
				CASLogic.GetSingleton().OnSimDeletedFromHousehold(mIndexToDelete);
				CASLogic.GetSingleton().PreviewSimIndex = mNewSimToSelect;
				CASLogic.GetSingleton().OnSimPreviewChanged(mNewSimToSelect);
				CASLogic.CASOperationStack.Instance.Push(new CASLogic.UpdateThumbnailsOperation());
			}
		}

		private class DeleteSimFromHouseholdStep : CASLogic.Operation.Step
		{
			private CASLogic.DeleteSimFromHouseholdOperation mOperation;

			private int mIndex = -1;

			public DeleteSimFromHouseholdStep(int index, CASLogic.DeleteSimFromHouseholdOperation op)
			{
				mIndex = index;
				mOperation = op;
			}

			public override void Apply()
			{
				// DeleteSimFromHousehold returns the index to select next, and it is handed
				// straight back to the owning operation.
				int newSimToSelect = CASLogic.GetSingleton().DeleteSimFromHousehold(mIndex);
				mOperation.NewSimToSelect = newSimToSelect;
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// Commits the current sim's edits, refreshes its thumbnail and then saves the sim.
		/// </summary>
		private class SaveSimOperation : CASLogic.Operation
		{
			private int mIndex;

			protected override void Initialize()
			{
				mIndex = CASLogic.GetSingleton().mEditSimIndex;
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().PreviewSimIndex));
				AddStep(new CASLogic.SaveSimStep());
			}

			protected override void OperationComplete()
			{
			}
		}

		private class SaveSimStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().SaveSim();
			}

			public override void Undo()
			{
			}
		}

		private class ReplaceSimOperation : CASLogic.Operation
		{
			private int mIndex;

			public ReplaceSimOperation(int index)
			{
				mIndex = index;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.ReplaceSimStep(mIndex));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(mIndex));
			}

			protected override void OperationComplete()
			{
				if (CASLogic.GetSingleton().OnSimReplaced != null)
				{
					CASLogic.GetSingleton().OnSimReplaced(mIndex);
				}
			}
		}

		/// <summary>
		/// Both descriptions are read in the constructor, so the step must be built while the sim
		/// being edited is the replacement and the household still holds the previous sim at
		/// mIndex. Apply and Undo then just swap the two at that slot.
		/// </summary>
		private class ReplaceSimStep : CASLogic.Operation.Step
		{
			protected int mIndex;

			protected SimDescription mNewSimDesc;

			protected SimDescription mPreviousSimDesc;

			public ReplaceSimStep(int index)
			{
				mIndex = index;
				// The 'as' cast gives null if the current description is not a SimDescription.
				mNewSimDesc = (CASLogic.GetSingleton().CurrentSimDescription as SimDescription);
				mPreviousSimDesc = CASLogic.GetSingleton().GetSimDescription(mIndex);
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ReplaceSim(mIndex, mNewSimDesc);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ReplaceSim(mIndex, mPreviousSimDesc);
			}
		}

		private class SetPreviewSimOperation : CASLogic.Operation
		{
			protected int mIndex;

			protected bool mToClone;

			public SetPreviewSimOperation(int index, bool toClone)
			{
				mIndex = index;
				mToClone = toClone;
			}

			/// <summary>
			/// Commits the sim being edited and refreshes the thumbnail at mEditSimIndex, the sim
			/// being left, before switching the preview to mIndex and clearing the stack.
			/// </summary>
			protected override void Initialize()
			{
				AddStep(new CASLogic.UpdateCurrentSimStep(true));
				AddStep(new CASLogic.UpdateSingleThumbnailStep(CASLogic.GetSingleton().mEditSimIndex));
				AddStep(new CASLogic.SetPreviewSimStep(mIndex, mToClone));
				AddStep(new CASLogic.ClearStackStep());
			}

			protected override void OperationComplete()
			{
				// PreviewSimIndex is set here, at completion, not by the step.
				CASLogic.GetSingleton().PreviewSimIndex = mIndex;
				CASLogic.GetSingleton().OnSimPreviewChanged(mIndex);
			}
		}

		/// <summary>
		/// Switches the preview only. It skips committing the current sim's edits, the thumbnail
		/// refresh and the stack clear, but keeps the base completion that sets PreviewSimIndex and
		/// raises the change event.
		/// </summary>
		private class SetPreviewSimOperationNoSave : CASLogic.SetPreviewSimOperation
		{
			public SetPreviewSimOperationNoSave(int index)
				: base(index, false)
			{
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.SetPreviewSimStep(mIndex, mToClone));
			}
		}

		private class SetPreviewSimStep : CASLogic.Operation.Step
		{
			private int mIndex;

			private bool mToClone;

			public SetPreviewSimStep(int index, bool toClone)
			{
				mIndex = index;
				mToClone = toClone;
			}

			public override void Apply()
			{
				// An index of -1 means no sim to select, for example while the delete operation
				// has not yet supplied one, and the step then does nothing.
				if (mIndex != -1)
				{
					CASLogic.GetSingleton().SetPreviewSim(mIndex, mToClone);
				}
			}

			public override void Undo()
			{
			}

			/// <summary>
			/// Lets the delete operation retarget this step after it has been queued.
			/// </summary>
			public int PreviewIndex
			{
				set
				{
					mIndex = value;
				}
			}
		}

		/// <summary>
		/// Saves the household. The name passed in is used only for the OnHouseholdSaved event and
		/// is not passed to SaveHousehold.
		/// </summary>
		private class SaveHouseholdOperation : CASLogic.Operation
		{
			private string mHouseholdName;

			public SaveHouseholdOperation(string householdName)
			{
				mHouseholdName = householdName;
			}

			protected override void Initialize()
			{
				AddStep(new CASLogic.SaveHouseholdStep());
			}

			protected override void OperationComplete()
			{
				if (CASLogic.GetSingleton().OnHouseholdSaved != null)
				{
					CASLogic.GetSingleton().OnHouseholdSaved(mHouseholdName);
				}
			}
		}

		private class SaveHouseholdStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().SaveHousehold();
			}

			public override void Undo()
			{
			}
		}

		private partial class SetSimDescOperation : CASLogic.Operation
		{
			/// <summary>
			/// Set by the two description constructors. The key constructor leaves it null and
			/// instead sets mNewSimDescKey.
			/// </summary>
			private SimDescription mNewSimDesc;

			private bool mIsRobotRestore;

			/// <summary>
			/// Stays kInvalidResourceKey unless the key constructor is used, so exactly one of the
			/// key and the description is supplied.
			/// </summary>
			private ResourceKey mNewSimDescKey = ResourceKey.kInvalidResourceKey;

			private bool mInHousehold = true;

			/// <summary>
			/// Loading by key always treats the sim as a household member and never as a robot
			/// restore.
			/// </summary>
			public SetSimDescOperation(ResourceKey newSimDescKey)
			{

				mNewSimDescKey = newSimDescKey;
				mInHousehold = true;
				mIsRobotRestore = false;
			}

			/// <summary>
			/// The two-argument form is the same as the three-argument form with isRobotRestore set
			/// to false.
			/// </summary>
			public SetSimDescOperation(SimDescription newSimDesc, bool inHousehold)
			{
				mNewSimDesc = newSimDesc;
				mInHousehold = inHousehold;
				mIsRobotRestore = false;
			}

			public SetSimDescOperation(SimDescription newSimDesc, bool inHousehold, bool isRobotRestore)
			{
				mNewSimDesc = newSimDesc;
				mInHousehold = inHousehold;
				mIsRobotRestore = isRobotRestore;
			}
		}
		#endregion
	}
}
