/*
 * Runs a Sim's in-game screen capture and hands the result back to the calling simulator task. The
 * public GrabScreen overloads fill in defaults and reach the full overload. That overload saves
 * the camera pose into the static sData, selects the capturer and sets up photograph mode and
 * tethering. It then sleeps while a one-shot task, GrabScreenTask, runs the capture controller,
 * records the grab in sData, restores the camera and wakes the caller. The static fields are
 * shared state for one capture at a time, and the UI-facing members read them while the capture
 * runs. Subject matching rescores a subject after dropping key objects the actor cannot see.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// Static helper; every member shares the static fields declared at the end, so only one
	/// capture can be in flight at a time.
	/// </summary>
	public static class ScreenGrabHelper
	{
		public static bool GrabScreen(out ScreenGrab grab, Sim capturer, PaintingStyle style, uint skillLevel, uint initialSize, ScreenGrabType type, bool tetherCamera)
		{
			// Bohemian acts as the "no forced style" value, because GrabScreenTask replaces the
			// chosen style only when mForceStyle differs from Bohemian.
			return ScreenGrabHelper.GrabScreen(out grab, capturer, style, skillLevel, initialSize, type, tetherCamera, false, PaintingStyle.Bohemian);
		}

		public static bool GrabScreen(out ScreenGrab grab, Sim capturer, PaintingStyle style, uint skillLevel, uint initialSize, ScreenGrabType type, bool tetherCamera, bool lockCamera, PaintingStyle forceStyle)
		{
			// Defaults to a picture capture rather than a memory capture, which also decides
			// whether visibility is forced during the grab.
			return ScreenGrabHelper.GrabScreen(out grab, capturer, style, skillLevel, initialSize, type, tetherCamera, lockCamera, forceStyle, false);
		}

		public static bool GrabScreen(out ScreenGrab grab, Sim capturer, PaintingStyle style, uint skillLevel, uint initialSize, ScreenGrabType type, bool tetherCamera, bool lockCamera, PaintingStyle forceStyle, bool bForMemory)
		{
			// Min and max equal the initial size, so the capture controller is offered one fixed
			// frame size.
			uint minSize = initialSize;
			uint maxSize = initialSize;
			return ScreenGrabHelper.GrabScreen(out grab, capturer, style, skillLevel, initialSize, minSize, maxSize, type, tetherCamera, lockCamera, forceStyle, bForMemory);
		}

		public static bool GrabScreen(out ScreenGrab grab, Sim capturer, PaintingStyle style, uint skillLevel, uint initialSize, uint minSize, uint maxSize, ScreenGrabType type, bool tetherCamera, bool lockCamera, PaintingStyle forceStyle, bool bForMemory)
		{
			bool result;
			try
			{
				// A non-null sData means a capture is still pending. The caller must also run on a
				// valid simulator task, since it later sleeps until the worker wakes it.
				if (ScreenGrabHelper.sData != null || !Simulator.CurrentTask.IsValid)
				{
					grab = null;
					result = false;
				}
				else if (CameraController.IsMapViewModeEnabled() || !capturer.IsSelectable)
				{
					grab = null;
					result = false;
				}
				else
				{
					// Quit stays disabled for the whole capture; the finally block re-enables it
					// on every path out of the try.
					GameStates.DisableQuit();
					// The current camera pose is saved so GrabScreenTask can lerp back to it after
					// the capture.
					Vector3 focusPosition = CameraController.GetTarget();
					float zoom = CameraController.GetZoom();
					float pitchDegrees = CameraController.GetPitchDegrees();
					float yawDegrees = CameraController.GetYawDegrees();
					ScreenGrabHelper.sData = new ScreenGrabHelper.ScreenGrabData();
					ScreenGrabHelper.sData.mType = type;
					ScreenGrabHelper.sData.mInitialFrame = initialSize;
					ScreenGrabHelper.sData.mMinFrame = minSize;
					ScreenGrabHelper.sData.mMaxFrame = maxSize;
					ScreenGrabHelper.sData.mInitialStyle = style;
					ScreenGrabHelper.sData.mForceStyle = forceStyle;
					ScreenGrabHelper.sData.mSkillLevel = skillLevel;
					ScreenGrabHelper.sData.mbForMemory = bForMemory;
					ScreenGrabHelper.sData.mCurrentTask = Simulator.CurrentTask;
					ScreenGrabHelper.sData.mTetherCamera = tetherCamera;
					// The lockCamera argument is stored as mUnlockCamera: when true the worker
					// calls CameraController.Unlock after capturing. GrabPortrait passes true
					// after locking the camera on its subject.
					ScreenGrabHelper.sData.mUnlockCamera = lockCamera;
					ScreenGrabHelper.sData.mCapturer = capturer;
					ScreenGrabHelper.sData.mSavedFocusPosition = focusPosition;
					ScreenGrabHelper.sData.mZoomDistance = zoom;
					ScreenGrabHelper.sData.mPitch = pitchDegrees;
					ScreenGrabHelper.sData.mYaw = yawDegrees;
					ScreenGrabHelper.sActor = capturer;
					// The previous selection is remembered only when it differs from the capturer.
					// It is nulled otherwise, so the finally block does not reselect the same Sim.
					ScreenGrabHelper.sOldActiveActor = PlumbBob.SelectedActor;
					if (ScreenGrabHelper.sOldActiveActor != capturer)
					{
						PlumbBob.SelectActor(capturer);
					}
					else
					{
						ScreenGrabHelper.sOldActiveActor = null;
					}
					// Photo-style captures need the target of the capturer's running interaction
					// to be an ICamera. If it is not, the method returns false here and the
					// finally block still restores state.
					if (type == ScreenGrabType.ScreenGrabType_Photography || type == ScreenGrabType.ScreenGrabType_SmartPhone)
					{
						ScreenGrabHelper.sSkill = capturer.SkillManager.GetSkill<Photography>(SkillNames.Photography);
						ScreenGrabHelper.sCamera = (capturer.InteractionQueue.RunningInteraction.Target as ICamera);
						if (ScreenGrabHelper.sCamera == null)
						{
							grab = null;
							return false;
						}
						// Zoom range and quality come from the camera's tuning, and the zoom also
						// depends on whether the skill has the zoom upgrade.
						Vector2 cameraZoomMinMax = ScreenGrabHelper.GetCameraZoomMinMax();
						CameraQuality cameraQuality = ScreenGrabHelper.CameraQuality;
						CameraController.ActivatePhotographMode(capturer.ObjectId, true, cameraZoomMinMax.x, cameraZoomMinMax.y, (uint)cameraQuality);
					}
					if (tetherCamera)
					{
						CameraController.TetherToObject(capturer.ObjectId);
					}
					// Screen coverage and forced visibility are switched on only for the capture
					// window; the finally block turns both off. Visibility is forced only for
					// pictures, not memories.
					World.EnableObjectScreenCoverage(1u);
					World.ForceVisibilityForPicture(!bForMemory);
					// Blocks until GrabScreenTask finishes and wakes this task.
					bool grabbed = ScreenGrabHelper.GrabScreen(out grab);
					if (grabbed)
					{
						// If UpdateCameraParameters ran during the capture, the visible objects
						// and effects it computed are copied over. Otherwise coverage data is
						// gathered now on the final grab.
						if (ScreenGrabHelper.sTempScreenGrab != null)
						{
							grab.VisibleObjects = ScreenGrabHelper.sTempScreenGrab.VisibleObjects;
							grab.VisibleEffects = ScreenGrabHelper.sTempScreenGrab.VisibleEffects;
						}
						else
						{
							grab.GetObjectScreenCoverageData();
						}
					}
					result = grabbed;
				}
			}
			catch (ResetException)
			{
				throw;
			}
			catch (Exception)
			{
				grab = null;
				result = false;
			}
			finally
			{
				World.ForceVisibilityForPicture(false);
				World.EnableObjectScreenCoverage(0u);
				ScreenGrabEntity.ClearCaches();
				// The earlier selection is restored only if that Sim can still be selected.
				if (ScreenGrabHelper.sOldActiveActor != null && ScreenGrabHelper.sOldActiveActor.IsSelectable)
				{
					PlumbBob.SelectActor(ScreenGrabHelper.sOldActiveActor);
					ScreenGrabHelper.sOldActiveActor = null;
				}
				ScreenGrabHelper.sActor = null;
				ScreenGrabHelper.sSkill = null;
				ScreenGrabHelper.sCamera = null;
				ScreenGrabHelper.sTempScreenGrab = null;
				// sData is cleared only when it belongs to this task. A call rejected because
				// another capture was pending leaves that capture's data alone.
				if (ScreenGrabHelper.sData != null && Simulator.CurrentTask.IsValid && ScreenGrabHelper.sData.mCurrentTask == Simulator.CurrentTask)
				{
					ScreenGrabHelper.sData = null;
				}
				GameStates.EnableQuit();
			}
			return result;
		}

		/// <summary>
		/// Schedules GrabScreenTask and sleeps for the maximum duration, so in practice the caller
		/// resumes only when the worker calls Simulator.Wake.
		/// </summary>
		private static bool GrabScreen(out ScreenGrab grab)
		{
			bool result = false;
			Simulator.AddObject(new OneShotFunctionTask(new Function(ScreenGrabHelper.GrabScreenTask)));
			try
			{
				Simulator.Sleep(uint.MaxValue);
			}
			catch
			{
				// The sleep threw, so the caller is going away. A still-valid mCurrentTask means
				// the worker has not finished, and marking it bad makes the worker clear sData
				// itself instead of waking a dead task. An already-invalid task means the worker
				// is done, so sData is cleared here.
				if (ScreenGrabHelper.sData != null)
				{
					if (ScreenGrabHelper.sData.mCurrentTask.IsValid)
					{
						ScreenGrabHelper.sData.mCurrentTask = Simulator.kBadObjectGuid;
					}
					else
					{
						ScreenGrabHelper.sData = null;
					}
				}
				// A capture still showing in the controller is cancelled before the exception
				// propagates.
				if (ScreenGrabController.InProgress)
				{
					ScreenGrabController.Cancel();
				}
				throw;
			}
			// On a normal wake the worker's outcome is read from sData, which is then cleared so a
			// new capture may start.
			grab = null;
			if (ScreenGrabHelper.sData != null)
			{
				grab = ScreenGrabHelper.sData.mGrab;
				result = ScreenGrabHelper.sData.mResult;
				ScreenGrabHelper.sData = null;
			}
			return result;
		}

		private static void GrabScreenTask()
		{
			// sData can already be null if the caller aborted and cleared it before this task ran.
			if (ScreenGrabHelper.sData == null)
			{
				return;
			}
			// Capture starts only if a modal dialog may open now. The type check passes whether
			// this is the TestInspget type, and Capture fills the rectangle, frame and style
			// fields through its ref parameters.
			if ((UIUtils.IsOkayToStartModalDialog(ScreenGrabHelper.sData.mType == ScreenGrabType.ScreenGrabType_TestInspget)) && (ScreenGrabController.Capture((uint)ScreenGrabHelper.sData.mType, ScreenGrabHelper.sData.mInitialFrame, ScreenGrabHelper.sData.mMinFrame, ScreenGrabHelper.sData.mMaxFrame, (uint)ScreenGrabHelper.sData.mInitialStyle, ref ScreenGrabHelper.sData.mX, ref ScreenGrabHelper.sData.mY, ref ScreenGrabHelper.sData.mW, ref ScreenGrabHelper.sData.mH, ref ScreenGrabHelper.sData.mFrame, ref ScreenGrabHelper.sData.mStyle)))
			{
				// A non-Bohemian forced style overrides whatever style the player picked in the
				// controller.
				if (ScreenGrabHelper.sData.mForceStyle != PaintingStyle.Bohemian)
				{
					ScreenGrabHelper.sData.mStyle = ScreenGrabHelper.sData.mForceStyle;
				}
				ResourceKey key = World.CaptureSceneForMemoryOrPicture(ScreenGrabHelper.sData.mStyle, ScreenGrabHelper.sData.mX, ScreenGrabHelper.sData.mY, ScreenGrabHelper.sData.mW, ScreenGrabHelper.sData.mH, ScreenGrabHelper.sData.mSkillLevel, ScreenGrabHelper.sData.mbForMemory);
				// An invalid resource key from the scene capture counts as failure, and no grab is
				// kept.
				if (key != ResourceKey.kInvalidResourceKey)
				{
					ScreenGrabHelper.sData.mGrab = new ScreenGrab(key, ScreenGrabHelper.sData.mW, ScreenGrabHelper.sData.mH, ScreenGrabHelper.sData.mFrame, ScreenGrabHelper.sData.mStyle);
					ScreenGrabHelper.sData.mResult = true;
				}
				else
				{
					ScreenGrabHelper.sData.mGrab = null;
					ScreenGrabHelper.sData.mResult = false;
				}
			}
			else
			{
				ScreenGrabHelper.sData.mGrab = null;
				ScreenGrabHelper.sData.mResult = false;
			}
			// Camera restoration runs whether or not the capture succeeded.
			if (ScreenGrabHelper.sData.mUnlockCamera)
			{
				CameraController.Unlock();
			}
			if (ScreenGrabHelper.sData.mTetherCamera)
			{
				CameraController.Untether();
			}
			if (ScreenGrabHelper.sData.mType == ScreenGrabType.ScreenGrabType_SmartPhone || ScreenGrabHelper.sData.mType == ScreenGrabType.ScreenGrabType_Photography)
			{
				CameraController.ActivatePhotographMode(ScreenGrabHelper.sData.mCapturer.ObjectId, false);
			}
			// Both lerps reuse the portrait camera's Time as their duration and return to the pose
			// saved before the capture.
			CameraController.RequestLerpToTarget(ScreenGrabHelper.sData.mSavedFocusPosition, ScreenGrabHelper.kPortraitCamera.Time, true);
			CameraController.RequestLerpToZoomAndRotation(ScreenGrabHelper.sData.mZoomDistance, ScreenGrabHelper.sData.mPitch, ScreenGrabHelper.sData.mYaw, ScreenGrabHelper.kPortraitCamera.Time);
			// Waking the caller and then marking the task bad tells the caller's catch path that
			// the worker has finished. With no live caller, the worker clears sData itself.
			if (ScreenGrabHelper.sData.mCurrentTask.IsValid)
			{
				Simulator.Wake(ScreenGrabHelper.sData.mCurrentTask);
				ScreenGrabHelper.sData.mCurrentTask = Simulator.kBadObjectGuid;
				return;
			}
			ScreenGrabHelper.sData = null;
		}

		/// <summary>
		/// Centers the camera on the subject with a height and width offset chosen by species and
		/// age, then takes a fixed-size portrait. It returns false when no offset applies, for
		/// example a human younger than a toddler.
		/// </summary>
		public static bool GrabPortrait(out ScreenGrab grab, Sim capturer, Sim subject, PaintingStyle style, uint skillLevel)
		{
			if (CameraController.IsMapViewModeEnabled() || !capturer.IsSelectable)
			{
				grab = null;
				return false;
			}
			GameStates.DisableQuit();
			// These getter results are discarded; the inner GrabScreen call saves the camera pose
			// itself.
			CameraController.GetTarget();
			CameraController.GetZoom();
			CameraController.GetPitchDegrees();
			CameraController.GetYawDegrees();
			float heightOffset = 0f;
			float widthOffset = 0f;
			SimDescription simDescription = subject.SimDescription;
			bool hasOffset = false;
			if (simDescription.IsHuman)
			{
				if (simDescription.YoungAdultOrAbove)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetAdult[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetAdult[1];
					hasOffset = true;
				}
				else if (simDescription.Teen)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetTeen[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetTeen[1];
					hasOffset = true;
				}
				else if (simDescription.Child)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetChild[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetChild[1];
					hasOffset = true;
				}
				else if (simDescription.Toddler)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetToddler[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetToddler[1];
					hasOffset = true;
				}
			}
			else if (simDescription.IsCat)
			{
				// For cats and both dog kinds, any age below young adult gets the young-animal
				// offsets.
				if (subject.SimDescription.YoungAdultOrAbove)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetCat[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetCat[1];
					hasOffset = true;
				}
				else
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetKitten[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetKitten[1];
					hasOffset = true;
				}
			}
			else if (simDescription.IsLittleDog)
			{
				if (subject.SimDescription.YoungAdultOrAbove)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetLittleDog[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetLittleDog[1];
					hasOffset = true;
				}
				else
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetLittleDogPuppy[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetLittleDogPuppy[1];
					hasOffset = true;
				}
			}
			else if (simDescription.IsFullSizeDog)
			{
				if (subject.SimDescription.YoungAdultOrAbove)
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetDog[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetDog[1];
					hasOffset = true;
				}
				else
				{
					heightOffset = ScreenGrabHelper.kPortraitOffsetDogPuppy[0];
					widthOffset = ScreenGrabHelper.kPortraitOffsetDogPuppy[1];
					hasOffset = true;
				}
			}
			// No matching species or age leaves hasOffset false, so quit is re-enabled and nothing
			// is captured.
			if (!hasOffset)
			{
				GameStates.EnableQuit();
				grab = null;
				return false;
			}
			// Shows the subject's floor of its lot so the subject is not hidden by display level.
			World.LotSetDisplayLevel(subject.LotCurrent.LotId, subject.Level);
			// heightOffset goes into y and widthOffset into z. For an adult human the delta is (0,
			// 1.722, -0.04).
			Vector3 focusDelta = new Vector3(0f, heightOffset, widthOffset);
			Camera.LockOnObject(subject.ObjectId, focusDelta, ScreenGrabHelper.kPortraitCamera, true);
			// Frame size 1 is fixed; FrameToSize maps it to PhotographSize value 2. No tether, and
			// lockCamera true makes the worker unlock the camera afterward.
			bool result = ScreenGrabHelper.GrabScreen(out grab, capturer, style, skillLevel, 1u, ScreenGrabType.ScreenGrabType_Portrait, false, true, PaintingStyle.Bohemian);
			GameStates.EnableQuit();
			return result;
		}

		/// <summary>
		/// Builds a temporary grab with an invalid key just to compute object coverage. The final
		/// grab reuses its lists, and the price and label properties read its frame and style.
		/// </summary>
		public static void UpdateCameraParameters(uint width, uint height, uint frameSize, PaintingStyle style)
		{
			ScreenGrabHelper.sTempScreenGrab = new ScreenGrab(ResourceKey.kInvalidResourceKey, width, height, frameSize, style);
			ScreenGrabHelper.sTempScreenGrab.GetObjectScreenCoverageData();
		}

		/// <summary>
		/// Steps through the 16 style values, wrapping from 15 to 0, skipping styles the skill has
		/// not unlocked. It returns currStyle when no other style is unlocked.
		/// </summary>
		public static PaintingStyle ToggleFilterType(PaintingStyle currStyle)
		{
			PaintingStyle result = currStyle;
			do
			{
				result = (PaintingStyle)(((int)result + 1) % 16);
			}
			while (result != currStyle && !Photography.StyleUnlocked(ScreenGrabHelper.sSkill, result));
			return result;
		}

		/// <summary>
		/// Sizes are frame + 1, stepped modulo 7, and any size outside [min, max] wraps to the
		/// minimum. Example: min frame 0 and max frame 3 give sizes 1 to 4. Frame 2 (size 3) steps
		/// to size 4, returning frame 3; frame 3 steps to size 5, which is above 4, so it wraps to
		/// size 1, returning frame 0.
		/// </summary>
		public static uint GetNextCameraSize(uint currSize, uint minSize, uint maxSize)
		{
			PhotographSize size = ScreenGrabHelper.FrameToSize(currSize);
			PhotographSize minimum = ScreenGrabHelper.FrameToSize(minSize);
			PhotographSize maximum = ScreenGrabHelper.FrameToSize(maxSize);
			do
			{
				size = (PhotographSize)(((int)size + 1) % 7);
				if (size > maximum || size < minimum)
				{
					size = minimum;
				}
			}
			while (size != ScreenGrabHelper.FrameToSize(currSize) && !Photography.SizeUnlocked(ScreenGrabHelper.sSkill, size));
			return ScreenGrabHelper.SizeToFrame(size);
		}

		public static string FilterTypeString
		{
			get
			{
				// Empty until UpdateCameraParameters has produced a temporary grab.
				if (ScreenGrabHelper.sTempScreenGrab != null)
				{
					return Photography.LocalizeStyleName(ScreenGrabHelper.sTempScreenGrab.Style);
				}
				return string.Empty;
			}
		}

		public static string PhotographSizeString
		{
			get
			{
				if (ScreenGrabHelper.sTempScreenGrab != null)
				{
					return Photography.LocalizeSizeName(ScreenGrabHelper.CurrentSize);
				}
				return string.Empty;
			}
		}

		public static string CurrentPhotographSubjectString
		{
			get
			{
				SubjectDefinition bestSubject = ScreenGrabHelper.GetBestSubjectMatchForScreenGrab(ScreenGrabHelper.sActor, ScreenGrabHelper.sTempScreenGrab);
				// A subject keyed "Nothing" counts as no subject and yields an empty string.
				if (bestSubject != null && !(bestSubject.Key == "Nothing"))
				{
					// The collection name is shown only when the collection exists, is not hidden
					// in the capture UI and is available for the current skill.
					if ((bestSubject.Collection == null) || (bestSubject.Collection.HideInCaptureUI) || (!bestSubject.Collection.AvailableForSkill(ScreenGrabHelper.sSkill)))
					{
						return Photography.LocalizeExcelString("Strings", "SubjectWithoutCollectionFormatForCameraUI", new object[]
						{
							bestSubject.Name
						});
					}
					return Photography.LocalizeExcelString("Strings", "SubjectWithCollectionFormatForCameraUI", new object[]
					{
						bestSubject.Name,
						bestSubject.Collection.Name
					});
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Convenience wrapper: returns null for a null actor and otherwise the chosen subject
		/// without yielding or logging.
		/// </summary>
		public static SubjectDefinition GetBestSubjectMatchForScreenGrab(Sim Actor, ScreenGrab grab)
		{
			SubjectDefinition result = null;
			if (Actor != null)
			{
				SubjectScoringFunctionResult scoreResult;
				ScreenGrabHelper.GetBestSubjectMatchForScreenGrab(Actor, grab, out result, out scoreResult, false, false);
			}
			return result;
		}

		/// <summary>
		/// Picks the highest-scoring non-hidden subject whose collection would accept the grab. If
		/// any of its key objects lie in another room or outside and cannot be seen by the actor,
		/// that subject is rescored on the remaining objects and the search runs again. The loop
		/// stops when a pick survives the check or no candidates remain.
		/// </summary>
		public static void GetBestSubjectMatchForScreenGrab(Sim Actor, ScreenGrab grab, out SubjectDefinition subject, out SubjectScoringFunctionResult scoreResult, bool @yield, bool log)
		{
			float bestScore = float.MinValue;
			List<KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult>> scoredSubjects = new List<KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult>>();
			foreach (KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> item in PhotographySubjects.ScoreScreenGrab(Actor, grab, @yield))
			{
				scoredSubjects.Add(item);
			}
			subject = null;
			scoreResult = null;
			do
			{
				// Iterates a copy, since the list is changed later in the same pass of the outer
				// loop.
				foreach (KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> pair in scoredSubjects.ToArray())
				{
					if ((((pair.Key.Collection.WouldAccept(grab)) && (!pair.Key.Hidden)) && pair.Value.Score > bestScore))
					{
						scoreResult = pair.Value;
						bestScore = pair.Value.Score;
						subject = pair.Key;
					}
				}
				if (scoreResult == null)
				{
					break;
				}
				if (scoreResult != null)
				{
					List<ScreenGrabEntity> unseenObjects = new List<ScreenGrabEntity>();
					foreach (ScreenGrabEntity screenGrabEntity in scoreResult.KeyObjects)
					{
						GameObject gameObject = screenGrabEntity.GetObject();
						// Only objects outside the actor's room, or outdoors, are tested; objects
						// in the same room always count as seen.
						if (gameObject.RoomId != Actor.RoomId || gameObject.IsOutside)
						{
							BoundingBox boundingBox = gameObject.BoundingBox;
							Vector3 topPoint = gameObject.Position;
							Vector3 middlePoint = gameObject.Position;
							// Two probe points above the object's position: the bounding-box
							// height plus 0.2, and half that height. For a height of 1.5 they sit
							// 1.7 and 0.75 above it.
							topPoint.y += boundingBox.max.y - boundingBox.min.y + 0.2f;
							middlePoint.y += (boundingBox.max.y - boundingBox.min.y) / 2f;
							// An object counts as unseen only if the direct check fails and
							// neither probe point is visible from the actor's glasses slot.
							if ((!Actor.CanSeeObject(gameObject))
							     && ((!World.CanSeePoint(Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), topPoint, gameObject.ObjectId))
							     && (!World.CanSeePoint(Actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses), middlePoint, gameObject.ObjectId))))
							{
								unseenObjects.Add(screenGrabEntity);
							}
						}
					}
					if (unseenObjects.Count > 0)
					{
						foreach (KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> scoredPair in scoredSubjects.ToArray())
						{
							// Reference equality removes the first entry for the picked subject
							// before its rescored entry is appended.
							if ((object)scoredPair.Key == (object)subject)
							{
								scoredSubjects.Remove(scoredPair);
								break;
							}
						}
						List<ScreenGrabEntity> remainingObjects = new List<ScreenGrabEntity>(scoreResult.KeyObjects);
						foreach (ScreenGrabEntity unseen in unseenObjects)
						{
							remainingObjects.Remove(unseen);
						}
						// The subject is rescored with only the objects the actor can see. The new
						// entry competes in the next pass, and resetting subject and bestScore
						// forces another pass.
						SubjectScoringHelper helper = new SubjectScoringHelper(Actor, remainingObjects);
						scoreResult = subject.Score(subject, helper);
						scoredSubjects.Add(new KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult>(subject, scoreResult));
						subject = null;
						bestScore = float.MinValue;
						scoreResult = null;
					}
				}
			} while (subject == null && scoredSubjects.Count > 0);
			if (log)
			{
				scoredSubjects.Sort(new Comparison<KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult>>(ScreenGrabHelper.ByScore));
				foreach (KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> loggedPair in scoredSubjects)
				{
					float score = loggedPair.Value.Score;
				}
			}
		}

		private static int ByName(KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> a, KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> b)
		{
			return a.Key.Key.CompareTo(b.Key.Key);
		}

		/// <summary>
		/// Orders pairs by ascending score.
		/// </summary>
		private static int ByScore(KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> a, KeyValuePair<SubjectDefinition, SubjectScoringFunctionResult> b)
		{
			return a.Value.Score.CompareTo(b.Value.Score);
		}

		public static int ShotsRemaining
		{
			get
			{
				// Unlimited when shots are free or no capture actor is set; otherwise whole shots
				// the family can afford. Example: funds 1000 at price 30 gives 33.
				int pricePerShot = ScreenGrabHelper.PricePerShot;
				if (ScreenGrabHelper.PricePerShot == 0 || ScreenGrabHelper.sActor == null)
				{
					return int.MaxValue;
				}
				return ScreenGrabHelper.sActor.FamilyFunds / pricePerShot;
			}
		}

		public static int PricePerShot
		{
			get
			{
				// Price depends on skill, camera, and the current size and style read from the
				// temporary grab.
				return Photography.GetCostToTakePhoto(ScreenGrabHelper.sSkill, ScreenGrabHelper.sCamera, ScreenGrabHelper.CurrentSize, ScreenGrabHelper.CurrentStyle);
			}
		}

		public static CameraQuality CameraQuality
		{
			get
			{
				// Reads sCamera without a null check, so it is only usable while a photo capture
				// has sCamera set.
				return ScreenGrabHelper.sCamera.CameraTuning.CameraQuality;
			}
		}

		public static Vector2 GetCameraZoomMinMax()
		{
			// With no camera the zoom stays None, which still selects a pair from the table.
			PhotographZoom zoom = PhotographZoom.None;
			if (ScreenGrabHelper.sCamera != null)
			{
				if (Photography.FeatureUnlocked(ScreenGrabHelper.sSkill, Photography.FeatureUnlock.ZoomUpgrade))
				{
					zoom = ScreenGrabHelper.sCamera.CameraTuning.MaximumZoomWithZoomUpgrade;
				}
				else
				{
					zoom = ScreenGrabHelper.sCamera.CameraTuning.MaximumZoom;
				}
			}
			// Each zoom value owns two entries, min then max; zoom value 1 reads entries 2 and 3.
			int index = (int)zoom * 2;
			return new Vector2(ScreenGrabHelper.kMinMaxZoomLevels[index], ScreenGrabHelper.kMinMaxZoomLevels[index + 1]);
		}

		private static PhotographSize CurrentSize
		{
			get
			{
				if (ScreenGrabHelper.sTempScreenGrab == null)
				{
					// Small is the fallback before any temporary grab exists.
					return PhotographSize.Small;
				}
				return ScreenGrabHelper.FrameToSize(ScreenGrabHelper.sTempScreenGrab.Frame);
			}
		}

		private static PaintingStyle CurrentStyle
		{
			get
			{
				if (ScreenGrabHelper.sTempScreenGrab == null)
				{
					// Academic is the fallback style before any temporary grab exists.
					return PaintingStyle.Academic;
				}
				return ScreenGrabHelper.sTempScreenGrab.Style;
			}
		}

		/// <summary>
		/// Size value is frame + 1, so frame 0 maps to size value 1; SizeToFrame is the inverse.
		/// </summary>
		private static PhotographSize FrameToSize(uint frame)
		{
			return (PhotographSize)(frame + 1u);
		}

		public static uint SizeToFrame(PhotographSize newSize)
		{
			// Unsigned arithmetic means a size whose value is 0 wraps to uint.MaxValue.
			return (uint)newSize - 1u;
		}

		public static Vector2 GetPhotographThumbnailAspectRatioFromSize(PhotographSize size)
		{
			// Pairs of width and height per size value; size value 4 reads entries 8 and 9, giving
			// 3 by 1.
			int index = (int)size * 2;
			return new Vector2(ScreenGrabHelper.kUIAspectRatio[index], ScreenGrabHelper.kUIAspectRatio[index + 1]);
		}

		/// <summary>
		/// Its Time is also the duration of the return lerps in GrabScreenTask; GrabPortrait passes
		/// the whole value to Camera.LockOnObject.
		/// </summary>
		[Tunable]
		public static Camera.LerpParams kPortraitCamera = new Camera.LerpParams(Camera.kDefaultLerpDuration, 6f, -45f, -100f, true);

		/// <summary>
		/// In each portrait offset array, element 0 becomes the y part and element 1 the z part of
		/// the focus delta in GrabPortrait.
		/// </summary>
		[Tunable]
		[TunableComment("Height and width Adult offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetAdult = new float[]
		{
			1.722f,
			-0.04f
		};

		[Tunable]
		[TunableComment("Height and width Teen offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetTeen = new float[]
		{
			1.601f,
			-0.0039f
		};

		[Tunable]
		[TunableComment("Height and width Child offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetChild = new float[]
		{
			1.174f,
			-0.028f
		};

		[Tunable]
		[TunableComment("Height and width Toddler offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetToddler = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Cat offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetCat = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Kitten offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetKitten = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Large Dog offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetDog = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Large Dog Puppy offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetDogPuppy = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Small Dog offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetLittleDog = new float[]
		{
			0.36f,
			0f
		};

		[Tunable]
		[TunableComment("Height and width Small Dog Puppy offset for where to center the screen grab square when painting a portrait.")]
		private static float[] kPortraitOffsetLittleDogPuppy = new float[]
		{
			0.36f,
			0f
		};

		/// <summary>
		/// 14 entries form seven width and height pairs indexed by PhotographSize value.
		/// </summary>
		[Tunable]
		[TunableComment("Aspect ratio and zoom to use in the photo inventory UI thumbnail for sizes Tiny, Small, Medium, Large, Panorama, SmartPhone and SmartPhoneHorizontal organized width(tiny), height(tiny), width(small), etc.")]
		private static float[] kUIAspectRatio = new float[]
		{
			1f,
			1.25f,
			1f,
			1.25f,
			1.25f,
			1f,
			1f,
			1.25f,
			3f,
			1f,
			1f,
			1.5f,
			1.5f,
			1f
		};

		/// <summary>
		/// Eight entries form four min and max pairs indexed by PhotographZoom value.
		/// </summary>
		[Tunable]
		[TunableComment("Min and max zoom levels mapped to Sims3.Gameplay.Skills.PhotographZoom enum.")]
		private static float[] kMinMaxZoomLevels = new float[]
		{
			3.125f,
			750f,
			3.125f,
			750f,
			3.125f,
			750f,
			3.125f,
			750f
		};

		/// <summary>
		/// Non-null while a capture is pending. It is owned by the task stored in mCurrentTask and
		/// cleared by whichever side finishes last.
		/// </summary>
		private static ScreenGrabHelper.ScreenGrabData sData = null;

		/// <summary>
		/// Set by UpdateCameraParameters during a capture and cleared in GrabScreen's finally
		/// block.
		/// </summary>
		private static ScreenGrab sTempScreenGrab = null;

		/// <summary>
		/// Capturing Sim, read by ShotsRemaining and CurrentPhotographSubjectString; null outside a
		/// capture.
		/// </summary>
		private static Sim sActor = null;

		/// <summary>
		/// Sim to reselect after the capture, or null when the capturer was already selected.
		/// </summary>
		private static Sim sOldActiveActor = null;

		/// <summary>
		/// Photography skill used for style, size, feature unlocks and pricing; set only for
		/// photo-style captures.
		/// </summary>
		private static Photography sSkill = null;

		private static ICamera sCamera = null;

		/// <summary>
		/// Handoff record between the sleeping caller and GrabScreenTask: inputs, saved camera pose
		/// and the capture's outputs.
		/// </summary>
		private class ScreenGrabData
		{
			public ScreenGrabType mType;

			public uint mInitialFrame;

			public uint mMinFrame;

			public uint mMaxFrame;

			public PaintingStyle mInitialStyle;

			public PaintingStyle mForceStyle;

			public uint mSkillLevel;

			public bool mbForMemory;

			/// <summary>
			/// Task to wake. The worker sets it to kBadObjectGuid once woken, and the caller does
			/// the same when it aborts first.
			/// </summary>
			public ObjectGuid mCurrentTask;

			/// <summary>
			/// mX, mY, mW, mH and mFrame are filled by ScreenGrabController.Capture.
			/// </summary>
			public uint mX;

			public uint mY;

			public uint mW;

			public uint mH;

			public uint mFrame;

			public bool mResult;

			public ScreenGrab mGrab;

			public bool mTetherCamera;

			/// <summary>
			/// Holds the lockCamera argument; when true the worker unlocks the camera after
			/// capturing.
			/// </summary>
			public bool mUnlockCamera;

			public Sim mCapturer;

			public Vector3 mSavedFocusPosition;

			public float mZoomDistance;

			public float mPitch;

			public float mYaw;

			/// <summary>
			/// Style chosen in the controller, replaced by mForceStyle unless that is Bohemian.
			/// </summary>
			public PaintingStyle mStyle;
		}
	}
}
