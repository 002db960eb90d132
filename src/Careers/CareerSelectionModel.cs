/*
 * Shared model behind the career selection dialog. Each Show method waits until no session is
 * open, stores the sim, the offered careers and the current camera, and then blocks in
 * CareerSelectionDialog.Show. While blocked, the dialog calls CareerSelected, SetLocation and
 * GetCurrentMapTags, which move between Details and Map views and aim the camera. Afterwards the
 * Show method applies the choice, sets the view back to Details, and clears mSim in a finally
 * block so the next session can start.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
namespace Sims3.Gameplay.Careers
{
	public class CareerSelectionModel : ICareerSelectionModel
	{
		/// <summary>
		/// Also acts as the busy flag: non-null only while a dialog session is open.
		/// </summary>
		private Sim mSim;
		private ObjectGuid mCurrentObject;
		private CareerSelectionStates mCurrentState;
		private CareerLocation mCurrentCareerLocation;
		private Lot mActiveCareerLot;
		private Dictionary<OccupationNames, CareerLocation> mAvailableCareersLocations;
		private List<IOccupationEntry> mCareerEntries;
		private HomeLotMapTag mHomeLotMapTag;
		/// <summary>
		/// The four camera values are saved at session start and lerped back to when leaving Map
		/// view.
		/// </summary>
		private float mPrevPitch;
		private float mPrevYaw;
		private Vector3 mPrevPosition;
		private float mPrevZoom;
		private static CareerSelectionModel sSingleton;
		public static CareerSelectionModel Singleton
		{
			get
			{
				if (sSingleton == null)
				{
					sSingleton = new CareerSelectionModel();
				}
				return sSingleton;
			}
		}
		public CareerSelectionModel()
		{
			mCareerEntries = new List<IOccupationEntry>();
		}
		/// <summary>
		/// Single-career variant: it does not acquire the occupation. It returns true when the
		/// dialog gave a choice and CareerSelected set a location.
		/// </summary>
		public bool ShowCareerSelection(Sim sim, Career career, CareerLocation location)
		{
			// Yields to the simulator until the previous session's finally block clears mSim.
			while (mSim != null)
			{
				Simulator.Sleep(0u);
			}
			mSim = sim;
			bool result = false;
			try
			{
				mHomeLotMapTag = new HomeLotMapTag(mSim.LotHome, mSim);
				mCurrentObject = location.Owner.ObjectId;
				mAvailableCareersLocations = new Dictionary<OccupationNames, CareerLocation>(1)
				{
					{ career.Guid, location }
				};
				mCurrentState = CareerSelectionStates.Details;
				// The object-viewer camera is switched to normal before its pitch, yaw, target and
				// zoom are saved.
				if (CameraController.GetControllerType() == CameraControllerType.ObjectViewer)
				{
					CameraController.SetControllerType(CameraControllerType.Normal);
				}
				mPrevPitch = CameraController.GetPitchDegrees();
				mPrevYaw = CameraController.GetYawDegrees();
				mPrevPosition = CameraController.GetTarget();
				mPrevZoom = CameraController.GetZoom();
				mCareerEntries.Clear();
				mCareerEntries.Add(career);
				IOccupationEntry careerChoice = CareerSelectionDialog.Show(sim.IsFemale);
				if (careerChoice != null && mCurrentState != CareerSelectionStates.Selected && mCurrentCareerLocation != null)
				{
					result = true;
				}
				// Closing in Map view goes back to Details, which restores the saved camera; index
				// 0 is the only entry.
				if (mCurrentState == CareerSelectionStates.Map)
				{
					SetLocation(seeLocation: false, 0);
				}
			}
			finally
			{
				mSim = null;
			}
			return result;
		}
		/// <summary>
		/// Expects Param1 to be the sim, Param2 the object GUID and Param3 the career dictionary;
		/// it shows nothing when the sim or the dictionary is missing.
		/// </summary>
		public void ShowCareerSelection(object param)
		{
			Sims3.UI.Tuple tuple = param as Sims3.UI.Tuple;
			if (tuple != null)
			{
				Sim sim = tuple.Param1 as Sim;
				ObjectGuid interactingObject = (ObjectGuid)tuple.Param2;
				Dictionary<OccupationNames, CareerLocation> careers = tuple.Param3 as Dictionary<OccupationNames, CareerLocation>;
				if (!(sim == null) && careers != null)
				{
					ShowCareerSelection(sim, interactingObject, careers);
				}
			}
		}
		public void ShowCareerSelection(Sim sim, ObjectGuid interactingObject, Dictionary<OccupationNames, CareerLocation> careers)
		{
			while (mSim != null)
			{
				Simulator.Sleep(0u);
			}
			mSim = sim;
			try
			{
				mHomeLotMapTag = new HomeLotMapTag(mSim.LotHome, mSim);
				mCurrentObject = interactingObject;
				mAvailableCareersLocations = careers;
				mCurrentState = CareerSelectionStates.Details;
				if (CameraController.GetControllerType() == CameraControllerType.ObjectViewer)
				{
					CameraController.SetControllerType(CameraControllerType.Normal);
				}
				mPrevPitch = CameraController.GetPitchDegrees();
				mPrevYaw = CameraController.GetYawDegrees();
				mPrevPosition = CameraController.GetTarget();
				mPrevZoom = CameraController.GetZoom();
				mCareerEntries.Clear();
				// Each offered career starts from the sim's earlier quit copy if there is one,
				// reset to a new starting level. With EP9 installed it is cloned again at its
				// boosted starting level with degree bonuses. In the future world, careers not
				// available there are left out.
				foreach (CareerLocation location in careers.Values)
				{
					Occupation occupation;
					if (mSim.CareerManager.QuitCareers.TryGetValue(location.Career.Guid, out occupation))
					{
						occupation = occupation.CloneCareerAtNewStartingLevel();
					}
					else
					{
						occupation = location.Career;
					}
					if (GameUtils.IsInstalled(ProductVersion.EP9))
					{
						if (occupation.OwnerDescription == null || !occupation.OwnerDescription.IsValidDescription)
						{
							occupation.OwnerDescription = sim.SimDescription;
						}
						occupation = (occupation as Career).CloneCareerAtNewStartingLevel(occupation.CalculateBoostedStartingLevel());
						(occupation as Career).UpdateCareerBonusesForDegree();
					}
					bool available = true;
					if (occupation != null && GameUtils.IsFutureWorld())
					{
						available = occupation.AvailableInFutureWorld;
					}
					if (available)
					{
						mCareerEntries.Add(occupation);
					}
				}
				IOccupationEntry careerChoice = CareerSelectionDialog.Show(sim.IsFemale);
				if (careerChoice != null && mCurrentState != CareerSelectionStates.Selected && mCurrentCareerLocation != null)
				{
					// The state is Selected during the acquisition, so CareerSelected calls in
					// that window leave the chosen location alone; the previous state is then
					// restored.
					CareerSelectionStates thinkingState = mCurrentState;
					mCurrentState = CareerSelectionStates.Selected;
					AcquireOccupationParameters parameters = new AcquireOccupationParameters(mCurrentCareerLocation, false, true);
					// For a boarding school graduate, the acquisition parameters are adjusted for
					// that school.
					if (BoardingSchool.DidSimGraduate(mSim.SimDescription, BoardingSchool.BoardingSchoolTypes.None, false))
					{
						BoardingSchool.UpdateAcquireOccupationParameters(mSim.SimDescription.BoardingSchool, mCurrentCareerLocation.Career.CareerGuid, ref parameters);
					}
					mSim.AcquireOccupation(parameters);
					mCurrentState = thinkingState;
				}
				if (mCurrentState == CareerSelectionStates.Map)
				{
					// Leaving Map view does not read the index, so -1 from a null choice is
					// harmless here.
					int currentIndex = mCareerEntries.IndexOf(careerChoice);
					SetLocation(seeLocation: false, currentIndex);
				}
			}
			finally
			{
				mSim = null;
			}
		}
		public void ShowActiveCareerSelection(Sim sim, ObjectGuid interactingObject, List<IOccupationEntry> careers)
		{
			while (mSim != null)
			{
				Simulator.Sleep(0u);
			}
			mSim = sim;
			try
			{
				mHomeLotMapTag = new HomeLotMapTag(mSim.LotHome, mSim);
				mCurrentObject = interactingObject;
				mCurrentCareerLocation = null;
				mCurrentState = CareerSelectionStates.Details;
				if (CameraController.GetControllerType() == CameraControllerType.ObjectViewer)
				{
					CameraController.SetControllerType(CameraControllerType.Normal);
				}
				mPrevPitch = CameraController.GetPitchDegrees();
				mPrevYaw = CameraController.GetYawDegrees();
				mPrevPosition = CameraController.GetTarget();
				mPrevZoom = CameraController.GetZoom();
				mCareerEntries.Clear();
				// The caller's list becomes the model's entry list, so a later session's Clear
				// empties that same list.
				mCareerEntries = careers;
				IOccupationEntry careerChoice = CareerSelectionDialog.Show(sim.IsFemale);
				if (careerChoice != null && mCurrentState != CareerSelectionStates.Selected)
				{
					Occupation quitCareer;
					// If the chosen career was quit before, the items of the sim's current
					// performance career are removed first.
					if (mSim.CareerManager.QuitCareers.TryGetValue((OccupationNames)careerChoice.CareerGuid, out quitCareer))
					{
						if (mSim.CareerManager.OccupationAsPerformanceCareer != null)
						{
							mSim.CareerManager.OccupationAsPerformanceCareer.RemoveCareerItems();
						}
						quitCareer = quitCareer.CloneCareerAtNewStartingLevel();
					}
					CareerSelectionStates thinkingState = mCurrentState;
					mCurrentState = CareerSelectionStates.Selected;
					AcquireOccupationParameters parameters = new AcquireOccupationParameters(careerChoice.CareerGuid, false, true);
					mSim.AcquireOccupation(parameters);
					mCurrentState = thinkingState;
				}
				if (mCurrentState == CareerSelectionStates.Map)
				{
					int currentIndex = mCareerEntries.IndexOf(careerChoice);
					SetLocation(seeLocation: false, currentIndex);
				}
			}
			finally
			{
				mSim = null;
			}
		}
		public string LocalizeCareerDetails(string jobDetails)
		{
			return Responder.Instance.LocalizationModel.LocalizeString(mSim.IsFemale, jobDetails, mSim);
		}
		public void CareerSelected(IOccupationEntry career)
		{
			ulong careerGuid = career.CareerGuid;
			// A failed TryGetValue writes null into mCurrentCareerLocation. Active careers skip
			// the lookup and keep the previous location.
			if ((!career.IsActive && mCurrentState != CareerSelectionStates.Selected && mAvailableCareersLocations.TryGetValue((OccupationNames)careerGuid, out mCurrentCareerLocation)) || career.IsActive)
			{
				// Only active careers with a nonzero lot ID have a lot to focus on.
				bool flag = career.IsActive && career.ActiveCareerLotID != 0;
				if (flag)
				{
					mActiveCareerLot = LotManager.GetLot(career.ActiveCareerLotID);
				}
				if (mCurrentState == CareerSelectionStates.Map)
				{
					if (flag)
					{
						UpdateCameraForActiveCareerLocation(career.ActiveCareerLotID);
					}
					else
					{
						UpdateCameraForCareerLocation();
					}
				}
			}
		}
		public bool SeeLocation
		{
			get
			{
				return mCurrentState != CareerSelectionStates.Details;
			}
		}
		/// <summary>
		/// Does nothing unless the view actually changes. Entering Map aims the camera at the
		/// active career lot or at the rabbit hole, depending on the entry at currentIndex.
		/// Entering Details unlocks the camera and lerps it back to the saved view.
		/// </summary>
		public void SetLocation(bool seeLocation, int currentIndex)
		{
			CareerSelectionStates careerSelectionStates = (seeLocation ? CareerSelectionStates.Map : CareerSelectionStates.Details);
			if (careerSelectionStates != mCurrentState)
			{
				mCurrentState = careerSelectionStates;
				RefreshMaptags();
				if (mCurrentState == CareerSelectionStates.Map)
				{
					if (mCareerEntries[currentIndex].IsActive)
					{
						UpdateCameraForActiveCareerLocation(mCareerEntries[currentIndex].ActiveCareerLotID);
						return;
					}
					UpdateCameraForCareerLocation();
					return;
				}
				CameraController.Unlock();
				CameraController.RequestLerpToTarget(mPrevPosition, 1f, true);
				CameraController.RequestLerpToZoomAndRotation(mPrevZoom, mPrevPitch, mPrevYaw, 1f);
			}
		}
		private void UpdateCameraForCareerLocation()
		{
			if (mCurrentCareerLocation != null && mCurrentState == CareerSelectionStates.Map)
			{
				RabbitHole rabbitHoleProxy = mCurrentCareerLocation.Owner.RabbitHoleProxy;
				Lot lotCurrent = rabbitHoleProxy.LotCurrent;
				// A lot ID of ulong.MaxValue gets no roof change.
				if (lotCurrent.LotId != ulong.MaxValue)
				{
					World.LotShowRoof(lotCurrent.LotId, false);
				}
				Camera.LerpParams lerpParams = new Camera.LerpParams(1f);
				Camera.LockOnObject(rabbitHoleProxy.ObjectId, Vector3.Zero, lerpParams, false);
				CameraController.EnableMapViewMode();
				RefreshMaptags();
			}
		}
		private void UpdateCameraForActiveCareerLocation(ulong targetObjectID)
		{
			if (targetObjectID != 0 && mCurrentState == CareerSelectionStates.Map)
			{
				Camera.FocusOnLot(targetObjectID, 2f);
				CameraController.EnableMapViewMode();
				RefreshMaptags();
			}
		}
		public string GetCareerIcon(ulong name)
		{
			Occupation occupation = CareerManager.GetStaticOccupation((OccupationNames)name);
			if (occupation != null)
			{
				return occupation.CareerIcon;
			}
			return string.Empty;
		}
		public ObjectGuid InteractionObjectGuid
		{
			get
			{
				return mCurrentObject;
			}
		}
		public ObjectGuid SimGuid
		{
			get
			{
				return mSim.ObjectId;
			}
		}
		public List<IOccupationEntry> CareerSelectionEntries
		{
			get
			{
				return mCareerEntries;
			}
		}
		public string RandomStageName
		{
			get
			{
				if (mSim != null && mSim.OccupationAsPerformanceCareer != null)
				{
					return mSim.OccupationAsPerformanceCareer.GetRandomStageName(mSim.IsFemale);
				}
				return string.Empty;
			}
		}
		public void RefreshMaptags()
		{
			MapTagsModel.Singleton.FireMapTagRefreshAll();
		}
		/// <summary>
		/// The rabbit hole of the selected career takes precedence over an active career lot; the
		/// home tag is added only with one of them, and the list is empty when neither is set.
		/// </summary>
		public List<Sims3.UI.IMapTag> GetCurrentMapTags()
		{
			List<Sims3.UI.IMapTag> list = new List<Sims3.UI.IMapTag>();
			if (mCurrentCareerLocation != null)
			{
				list.Add(mHomeLotMapTag);
				RabbitHole rabbithole = mCurrentCareerLocation.Owner.RabbitHoleProxy;
				list.Add(new CareerSelectionMaptagRabbitHole(rabbithole, Sims3.UI.MapTagType.CareerSelection));
			}
			else if (mActiveCareerLot != null)
			{
				list.Add(mHomeLotMapTag);
				list.Add(new CareerSelectionMaptagActiveCareer(mActiveCareerLot, Sims3.UI.MapTagType.SelectedLot));
			}
			return list;
		}
	}
}
