/*
 * Drives the Create-a-Sim session from the script proxy's Simulate calls. When inactive, it sleeps
 * until Activate wakes it, then initializes, raises pending UI events, advances camera and
 * sim-offset lerps, drains the undo/redo stack and rebuilds the preview model when the builder is
 * dirty. Other methods only set flags such as mToLerpCamera, the dirty flags, mDoneMakingSims and
 * mToQuit, and Simulate acts on them in its next pass. The sim-offset methods move the preview sim
 * by a per-species, per-posture distance, lerped over time and rotated by the sim's facing angle.
 */
using System;

using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.World;
using static Sims3.SimIFace.Objects;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.CAS
{
	#region CASLogic
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		#region Main Loop
		/// <summary>
		/// While inactive, this blocks in Simulator.Sleep until Activate wakes it, then calls
		/// Initialize; the rest of the pass waits until the UI is marked initialized and the
		/// singleton exists.
		/// </summary>
		public void Simulate()
		{
			if (!mActive)
			{
				mSleep = true;
				// Activate sets mSleeplessActivate when it runs before this point, so the loop
				// skips a sleep whose wake call has already been made.
				if (!mSleeplessActivate)
					Simulator.Sleep(uint.MaxValue); //will break from sleep later, when asleep is false
				mSleep = false;
				mSleeplessActivate = false;

				if (mShuttingDown)
					return;

				// If Initialize fails, mActive stays false and the next call goes back to sleep.
				mActive = Initialize();
			}

			if (!mUIInitialized || CASLogic.sSingleton == null)
				return;

			this.ShowUI(true);

			if (mTraitUpdate)
			{
				// The flag is cleared before the event is raised, so a handler that sets it again
				// gets another raise on the next pass.
				mTraitUpdate = false;
				if (TraitsUpdated != null)
					TraitsUpdated();
			}

			if (mToLerpCamera)
			{
				// mToLerpCamera is not cleared in this method, so the camera pose is lerped again
				// on every pass while it is set.
				mZoomLevel = DoLerpCameraPose(mCameraBasePose, mCameraCloseUpPose, mCameraLerpFraction, mCameraLerpZoomDelta);
			}

			if (mbToLerpPositionOffset)
			{
				LerpSimPositionOffset();
			}

			// Sync returns a bit mask, and the loop ends when it returns 0; bit 1 takes priority,
			// so a value of 3 raises only UndoSelected.
			while (true)
			{
				uint type = CASOperationStack.Instance.Sync();
				if (type == 0)
					break; //nothing left to do

				if ((type & 1u) != 0)
				{
					if (this.UndoSelected != null)
						this.UndoSelected();
				}
				else if ((type & 2u) != 0)
				{
					if (this.RedoSelected != null)
						this.RedoSelected();
				}
			}

			if (this.mHighlightModeDirty)
			{
				mBuilder.HighlightMode = this.mHighlightMode;
				this.mHighlightModeDirty = false;
			}
			if (this.mHighlightIndexDirty)
			{
				mBuilder.HighlightIndex = this.mHighlightIndex;
				this.mHighlightIndexDirty = false;
			}

			if (mBuilder != null && mBuilder.IsDirty())
			{
				// Automatic modifiers are recomputed before BuildModel, so the build includes them
				// after a randomize or a rig change.
				if ((this.mbRandomizeDirty) || mBuilder.IsRigDirty())
				{
					OutfitUtils.SetAutomaticModifiers(mBuilder);
					this.mbRandomizeDirty = false;
				}

				// On the first build after initialization, the highlight mode is pushed before
				// building.
				if (this.mbFirstTimeAfterInit)
				{
					mBuilder.HighlightMode = this.mHighlightMode;
				}
				mBuilder.BuildModel(0);

				if (this.mbFirstTimeAfterInit)
				{
					// The preview sim is created only after the first build; later rig changes
					// reassign the rig on the existing sim, keyed by the combined age, gender and
					// species flags.
					MakePreviewSim();

					this.mbFirstTimeAfterInit = false;
				}
				else if (mBuilder.IsRigDirty())
				{
					AnimationUtil.SetRig(this.mPreviewSimScriptHandle, CASUtils.GetRigKeyForAgeGenderSpecies(this.Age | this.Gender | this.Species));
				}

				UpdateCASRoom();

				if (mBuilder.IsRigDirty())
				{
					// Polls ResetAnimation and yields with Sleep(0) between attempts, so this pass
					// does not continue until the reset succeeds.
					while (!mBuilder.ResetAnimation())
					{
						Simulator.Sleep(0);
					}
				}
				mBuilder.ApplyBoneDeltas();
				UpdateVisualsToCurrent();

				mRequestModelDirty = false; //do before calling UI callbacks

				if (OnSimPreviewLoadFinished != null)
				{
					OnSimPreviewLoadFinished();
				}

				if (this.mbSimAddedToHousehold == true)
				{
					if (this.OnSimAddedToHousehold != null)
					{
						// The new sim's index is the last household slot; with 3 members the
						// handler receives 2.
						this.OnSimAddedToHousehold(GetSingleton().NumInHousehold - 1);
					}
					this.mbSimAddedToHousehold = false;
				}

				// The previous cached outfit is released before the new one is cached, so only the
				// latest build stays cached under this name.
				if (mLastBuiltSimOutfit != null)
					mLastBuiltSimOutfit.Uncache();
				ResourceKey rk = mBuilder.CacheOutfit("mLastBuiltSimOutfit");
				mLastBuiltSimOutfit = new SimOutfit(rk);
			}
			else
			{
				// No rebuild was needed, so a pending model request is simply cleared.
				this.mRequestModelDirty = false;
			}

			if (mBlendComponentsUpdated)
			{
				mBlendComponentsUpdated = false;
				if (this.FacialBlendComponentsUpdate != null)
					this.FacialBlendComponentsUpdate();
			}

			// Robot data is set up before the ClosingDown handlers run, and the outfits are
			// cleared only after those handlers return.
			if (this.mDoneMakingSims == true)
			{
				this.mDoneMakingSims = false;

				if (this.CurrentOccultType == OccultTypes.Robot)
				{
					this.SetupRobotSupernaturalData();
				}

				if (this.ClosingDown != null)
					this.ClosingDown();

				this.mCurrentSimData.ClearOutfits(true);
				this.UseTempSimDesc = false;
			}

			// Quitting returns before the animation clock restart, leaving CAS through GameStates.
			if (mToQuit)
			{
				UnsetProgressVariables();
				mToQuit = false;
				GameStates.ReturnFromCAS();
				return;
			}

			// The clock restarts at the end of each full pass.
			this.mAnimationClock.Restart();
		}

		/// <summary>
		/// Does nothing while already active; if the loop is asleep its proxy is woken, otherwise
		/// the sleepless flag stops the next sleep.
		/// </summary>
		public void Activate()
		{
			if (!mActive)
			{
				if (mSleep)
					Simulator.Wake(Proxy.ObjectId);
				mSleeplessActivate = true;

				UIManager.NewContentInstalled += OnNewContentInstalled;

				CASChangeReporter.Instance.ClearChanges();
			}
		}

		/// <summary>
		/// Tears the session down by hiding the UI, unhooking content notifications, releasing the
		/// CAS camera and destroying the builder, household, preview sim and room, then restoring
		/// sim-room lighting.
		/// </summary>
		public void Deactivate()
		{
			mActive = false;
			mbFirstTimeAfterInit = false;
			if (this.ShowUI != null)
			{
				this.ShowUI(false);
			}
			UIManager.NewContentInstalled -= OnNewContentInstalled;

			CASUtils.CASCamera(false);
			CleanBuilder();
			DestroyHousehold();

			DestroyPreviewSim();
			DestroyCASRoom();
			World.SetLightingValues(LightTuning.SimRoom);
		}
		#endregion

		#region Save
		/// <summary>
		/// This persistence member and the next two read and write nothing for this logic.
		/// </summary>
		public void Read(FastStreamReader reader, IPersistReader persistReader)
		{
		}

		public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
		{
		}

		public void Traverse(IPersistWriter persistWriter)
		{
		}
		#endregion

		#region Events

		#region Misc Events
		public event ShowUIDelegate ShowUI;
		public event ClosingDownDelegate ClosingDown;
		public event FacialBlendComponentsUpdateDelegate FacialBlendComponentsUpdate;
		#endregion

		#region CAS UI Events
		public event SimOutfitCategoryChanged OnSimOutfitCategoryChanged;
		public event SimOutfitIndexChanged OnSimOutfitIndexChanged;
		public event SimOutfitRemoved OnSimOutfitRemoved;
		public event PresetAppliedToPart OnPresetAppliedToPart;
		public event FacialBlendApplied OnFacialBlendApplied;
		public event CASPartAdded OnCASPartAdded;
		public event CASPartRemoved OnCASPartRemoved;
		public event SimAgeGenderChanged OnSimAgeGenderChanged;
		public event SimSpeciesChanged OnSimSpeciesChanged;
        public event SimAddedToHouseholdDelegate OnSimAddedToHousehold;
		public event SimPreviewChangeDelegate OnSimPreviewChange;
		public event SimReplacedDelegate OnSimReplaced;
		public event SimDeletedDelegate OnSimDeleted;
		public event SimLoadedDelegate OnSimLoaded;
		public event SimSavedDelegate OnSimSaved;
		public event SimUpdatedDelegate OnSimUpdated;
		public event OutfitSavedDelegate OnOutfitSavedDeleted;
		public event SimRandomizedDelegate OnSimRandomized;
		public event SimRandomizedDelegate OnSimFaceRandomized;
		public event HouseholdSavedDelegate OnHouseholdSaved;
		public event NewCASContentInstalled OnCASContentAdded;
		public event SimPreviewLoadFinished OnSimPreviewLoadFinished;
		public event DynamicUpdateCurrentSimThumbnailDelegate OnDynamicUpdateCurrentSimThumbnail;
		public event UpdateThumbnailsDelegate OnUpdateThumbnails;
		public event UpdateSingleThumbnailDelegate OnUpdateSingleThumbnail;
		public event CASErrorDelegate OnCASError;
		public event HairPresetAppliedDelegate OnHairPresetApplied;

		public static event EditPartDelegate EditPart;
		public event UndoRedoSelected UndoSelected;
		public event UndoRedoSelected RedoSelected;
		public event UndoRedoStackChangedDelegate OnUndoRedoStackChanged;
		#endregion

		#region Trait Window Events
		public event TraitsUpdatedDelegate TraitsUpdated;
		#endregion

		#region Voice Window Events
		public event VoiceUpdatedDelegate VoiceUpdated;
		#endregion

		#region Favorite Window Events
		public event FavoritesUpdatedDelegate FavoritesUpdated;
		#endregion

		#region Sign Window Events
		public event SignUpdatedDelegate SignUpdated;
		#endregion

		#region Age Up/Down Window Events
		public event ValidateTraitsOnAgeChangeDelegate TraitsValidatedOnAgeChange;
		#endregion
		#endregion

		/// <summary>
		/// Simulate does nothing past its activation step until this is called with true.
		/// </summary>
		public void SetUIInitialized(bool initialized)
		{
			mUIInitialized = initialized;
		}

		/// <summary>
		/// Only stores the lerp request; Simulate applies it through DoLerpCameraPose on its next
		/// pass.
		/// </summary>
		public void RequestLerpCamera(string basePose, string closeUpPose, float zoom, float zoomDelta, CASCameraLerp lerp, bool bUseSitPosture)
		{
			mToLerpCamera = true;
			mLerp = lerp;
			mCameraBasePose = basePose;
			mCameraCloseUpPose = closeUpPose;
			mCameraLerpFraction = zoom;
			mCameraLerpZoomDelta = zoomDelta;
			this.mbUseSitPosture = bUseSitPosture;
		}

		public float ZoomLevel
		{
			get { return mZoomLevel; }
		}

		/// <summary>
		/// Rotates the preview sim to the angle, which the Math calls treat as radians, then
		/// re-places it on the rotated offset. With offset o the result is x = o·sin(angle), z =
		/// o·cos(angle), the same position LerpSimPositionOffset computes; angle 0 gives (0, 0, o).
		/// Returns false if the preview sim proxy is missing.
		/// </summary>
		public bool OrientSimToward(float angle)
		{
			IScriptProxy casSim = Simulator.GetProxy(mPreviewSimScriptHandle);
			if (casSim != null)
			{
				Sims3.SimIFace.Objects.SetRotation(casSim.ObjectId, angle);

				//adjust when rotating
                if (mCurrentSimOffset != 0.0f)
                {
                    Vector3 positionOffset = new Vector3(0.0f, 0.0f, mCurrentSimOffset);
                    Vector3 scaledOffset = positionOffset * -1.0f;
                    //rotation matrix math:
                    float dX_Offset = -(float)(scaledOffset.x * Math.Cos(angle) - scaledOffset.z * Math.Sin(angle));
                    float dZ_Offset = (float)(scaledOffset.x * Math.Sin(angle) + scaledOffset.z * Math.Cos(angle));
                    Vector3 posOffsetResult = new Vector3(dX_Offset, 0.0f, dZ_Offset);

                    //constant offset to apply as a final adjustment after a rotation or zoom on the object
                    Vector3 finalOffset = posOffsetResult + positionOffset;

                    SetSimPosition(positionOffset - finalOffset);
                }

				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts or retargets the offset lerp toward the offset for the current species and
		/// posture. A target equal to the current offset cancels any lerp, and an unchanged target
		/// leaves a running lerp alone. Delta is target minus current, for example 0.5 − 0.2 = 0.3.
		/// </summary>
		public void UpdateSimOffset(bool bSitPosture)
		{
			float newPositionOffset = this.GetSimModelOffsetPosition(bSitPosture);

            //Special Case: Our offset we want is our current offset, cancel the lerping
            if (newPositionOffset == mCurrentSimOffset)
            {
                mTargetSimOffset = newPositionOffset;
                CancelSimOffsetLerp();
                return;
            }

            if (newPositionOffset != mTargetSimOffset)
            {
                if (!mbToLerpPositionOffset)
                {
                    mbToLerpPositionOffset = true;
                    // The stopwatch starts only when a lerp begins, so retargeting mid-lerp keeps
                    // the timing.
                    mTargetSimOffsetStopWatch.Start();
                }

                mSimOffsetDelta = newPositionOffset - mCurrentSimOffset;
                mTargetSimOffset = newPositionOffset;
            }
		}

		/// <summary>
		/// Each call advances the offset by elapsed time times delta, with elapsed time clamped to
		/// 0.1, so one call moves at most a tenth of delta. For delta 0.5 and elapsed 0.05, the
		/// offset grows by 0.025, and a full trip takes one unit of accumulated elapsed time.
		/// </summary>
		public void LerpSimPositionOffset()
		{
            float elapsedTime = mTargetSimOffsetStopWatch.GetElapsedTimeFloat();
            mTargetSimOffsetStopWatch.Restart();

            //Clamp our elapsed time, in case there is some huge lag between the last frame
            elapsedTime = Math.Min(elapsedTime, 0.1f);

            float elapsedSimOffset = elapsedTime * mSimOffsetDelta;
            mCurrentSimOffset += elapsedSimOffset;
            // Snaps to the target once the offset reaches or passes it in the direction of delta,
            // and stops lerping.
            if ((mSimOffsetDelta > 0f) && (mCurrentSimOffset >= mTargetSimOffset)
                || (mSimOffsetDelta < 0f) && (mCurrentSimOffset <= mTargetSimOffset))
            {
                mCurrentSimOffset = mTargetSimOffset;
                CancelSimOffsetLerp();
            }

            Vector3 positionOffset = new Vector3(0.0f, 0.0f, mCurrentSimOffset);
            float rotationAngle = CASController.Singleton.SimRotationAngle;
            //rotation matrix math:
            float posX = -(float)(positionOffset.x * Math.Cos(rotationAngle) - positionOffset.z * Math.Sin(rotationAngle));
            float posZ = (float)(positionOffset.x * Math.Sin(rotationAngle) + positionOffset.z * Math.Cos(rotationAngle));

            Vector3 offsetResult = new Vector3(posX, 0.0f, posZ);

            SetSimPosition(offsetResult);
		}

		public bool SimOffsetLerpInProgress
		{
			get { return mbToLerpPositionOffset; }
		}

		/// <summary>
		/// Zeroing the delta and clearing the flag stops Simulate from calling
		/// LerpSimPositionOffset.
		/// </summary>
		public void CancelSimOffsetLerp()
		{
			mSimOffsetDelta = 0f;
			mbToLerpPositionOffset = false;
			mTargetSimOffsetStopWatch.Stop();
		}

		/// <summary>
		/// Replaces the sim's x and z with the offset and keeps its height, so the offset acts as
		/// an absolute position. Returns false when the preview sim proxy is missing.
		/// </summary>
		public bool SetSimPosition(Vector3 offset)
		{
			IScriptProxy casSim = Simulator.GetProxy(mPreviewSimScriptHandle);
			if (casSim != null)
			{
				Vector3 position = Sims3.SimIFace.Objects.GetPosition(casSim.ObjectId);
				position.x = offset.x;
				position.z = offset.z;
				Sims3.SimIFace.Objects.SetPosition(casSim.ObjectId, position);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Species other than dogs, little dogs, cats and horses get 0, so switching to them lerps
		/// the sim back to the origin.
		/// </summary>
		public float GetSimModelOffsetPosition(bool bSitPosture)
		{
			switch (this.Species)
			{
				case CASAgeGenderFlags.Dog:
					if (!bSitPosture)
						return kDogPositionOffsetBody;
					else
						return kDogPositionOffsetHead;

				case CASAgeGenderFlags.LittleDog:
					if (!bSitPosture)
						return kLittleDogPositionOffsetBody;
					else
						return kLittleDogPositionOffsetHead;

				case CASAgeGenderFlags.Cat:
					if (!bSitPosture)
						return kCatPositionOffsetBody;
					else
						return kCatPositionOffsetHead;

				case CASAgeGenderFlags.Horse:
					if (!bSitPosture)
						return kHorsePositionOffsetBody;
					else
						return kHorsePositionOffsetHead;

				default:
					break;
			}
			return 0f;
		}
	}
	#endregion
}
