#region Using Directives
using PieMenu = Sims3.Gameplay.UI.PieMenu;
using System;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;
#endregion

namespace Sims3.Gameplay.Tasks
{
	public class PickObjectTask : UiMouseClickProcessorTask
	{
		private static PickObjectTask sPickObjectTask;

		public static PickObjectTask Singleton
		{
			get
			{
				return sPickObjectTask;
			}
		}

		/// <summary>
		/// The single instance is created in Startup and released in Shutdown. Singleton is null
		/// outside that window.
		/// </summary>
		public PickObjectTask() : base(0u)
		{
		}

		public static void Startup()
		{
			sPickObjectTask = new PickObjectTask();
			Simulator.AddObject(sPickObjectTask);
		}

		public static void Shutdown()
		{
			// Shutdown must follow Startup. Otherwise the field is null and reading ObjectId
			// throws.
			Simulator.DestroyObject(sPickObjectTask.ObjectId);
			sPickObjectTask = null;
		}

		/// <summary>
		/// Clears any pie menu interactions before handling a fresh click, so stale options from an
		/// earlier pick are not shown.
		/// </summary>
		protected override void ProcessClick(ScenePickArgs eventArgs)
		{
			PieMenu.ClearInteractions();
			ProcessClick(eventArgs, false);
		}

		/// <summary>
		/// Returns the pick target that corresponds to the last mouse-down event that was
		/// read by this task. This can be used when processing click-type input without having
		/// to wait for OnTaskPick. Doing so allows the processing of the same event to complete
		/// processing on this tick, despite this method call occurring farther up the stack.
		/// </summary>
		/// <returns>The target object or null if there is none.</returns>
		public IGameObject GetLastMouseDownTarget()
		{
			// Returns null when no scene window exists, for example before the UI is up.
			SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow();
			if (sceneMgrWindow == null)
			{
				return null;
			}
			ScenePickArgs previousPickArgs = sceneMgrWindow.GetPreviousMouseDownPickArgs();
			return ProcessClick(previousPickArgs, true);
		}

		/// <summary>
		/// Returns the pick target that corresponds to the last mouse-move event that was
		/// read by this task. This can be used when processing hover-type input without having
		/// to wait for OnTaskPick. Doing so allows the processing of the same event to complete
		/// processing on this tick, despite this method call occurring farther up the stack.
		/// </summary>
		/// <returns>The target object or null if there is none.</returns>
		public IGameObject GetLastMouseMoveTarget()
		{
			SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow();
			if (sceneMgrWindow == null)
			{
				return null;
			}
			ScenePickArgs previousPickArgs = sceneMgrWindow.GetPreviousMouseMovePickArgs();
			return ProcessClick(previousPickArgs, true);
		}

		/// <summary>
		/// Returns the pick target that corresponds to the last mouse-up event that was
		/// read by this task. This can be used when processing click-type input without having
		/// to wait for OnTaskPick. Doing so allows the processing of the same event to complete
		/// processing on this tick, despite this method call occurring farther up the stack.
		/// </summary>
		/// <returns>The target object or null if there is none.</returns>
		public IGameObject GetLastMouseUpTarget()
		{
			SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow();
			if (sceneMgrWindow == null)
			{
				return null;
			}
			ScenePickArgs previousPickArgs = sceneMgrWindow.GetPreviousMouseUpPickArgs();
			return ProcessClick(previousPickArgs, true);
		}

		/// <summary>
		/// Returns the pick target that corresponds to the provided event arguments.
		/// </summary>
		/// <returns>The target object or null if there is none.</returns>
		public IGameObject GetPickTarget(ScenePickArgs eventArgs)
		{
			IGameObject currentPickTarget = ProcessClick(eventArgs, true);
			return currentPickTarget;
		}

		/// <summary>
		/// Shared by the click path and the pick-target queries. With the flag set it only resolves
		/// and returns a target and never acts on the click. With the flag clear it performs the
		/// pick action and always returns null.
		/// </summary>
		private IGameObject ProcessClick(ScenePickArgs eventArgs, bool returnPickTargetInsteadOfProcessingClick)
		{
			if (eventArgs.mObjectType != ScenePickObjectType.None)
			{
				// Ground-like hits (mesh, terrain, instances, surfaces, lot info, coldplaced
				// meshes) all resolve to the terrain. They do not resolve to the object that was
				// hit.
				if (eventArgs.mObjectType == ScenePickObjectType.Mesh || eventArgs.mObjectType == ScenePickObjectType.Terrain ||
					eventArgs.mObjectType == ScenePickObjectType.Instance || eventArgs.mObjectType == ScenePickObjectType.RecoloredInstance ||
					eventArgs.mObjectType == ScenePickObjectType.Surface || eventArgs.mObjectType == ScenePickObjectType.RecoloredSurface ||
					eventArgs.mObjectType == ScenePickObjectType.Instanceless || eventArgs.mObjectType == ScenePickObjectType.LotInfo ||
					eventArgs.mObjectType == ScenePickObjectType.ColdplacedMesh)
				{
					if (returnPickTargetInsteadOfProcessingClick)
					{
						return Terrain.Singleton;
					}
					// A pending household placement takes priority over a pending lot placement.
					// Only when neither is pending does the click go to the terrain. If the picked
					// id names no lot, a placement click does nothing.
					if (Bin.PlacementHousehold != null)
					{
						Lot lot = LotManager.GetLot(eventArgs.mObjectId);
						if (lot != null)
						{
							Bin.Singleton.PlaceHousehold(Bin.PlacementHousehold, lot, eventArgs.mWorldPos);
						}
					}
					else if (Bin.PlacementLot != null)
					{
						Lot lot = LotManager.GetLot(eventArgs.mObjectId);
						if (lot != null)
						{
							Bin.Singleton.PlaceLot(Bin.PlacementLot, lot, eventArgs.mWorldPos);
						}
					}
					else
					{
						Terrain.Singleton.OnPick(eventArgs.mMouseEvent, eventArgs.AsGameObjectHit());
					}
					return null;
				}
				else
				{
					// Any pick type not listed here keeps the invalid guid. The proxy lookup below
					// is then expected to find nothing.
					ObjectGuid guid = ObjectGuid.InvalidObjectGuid;
					if (eventArgs.mObjectType == ScenePickObjectType.Object || eventArgs.mObjectType == ScenePickObjectType.Soul)
					{
						guid = new ObjectGuid(eventArgs.mObjectId);
					}
					else if (eventArgs.mObjectType == ScenePickObjectType.Lot)
					{
						// A lot pick carries a lot id rather than an object guid, so it has to be
						// mapped to the lot's own object guid first.
						guid = LotManager.GetLotObjectGuid(eventArgs.mObjectId);
					}
					IScriptProxy proxy = Simulator.GetProxy(guid);
					if (proxy != null)
					{
						if (returnPickTargetInsteadOfProcessingClick)
						{
							return proxy.Target as IGameObject;
						}
						// A target that resolves but does not implement IObjectUI silently ignores
						// the click.
						IObjectUI objectUi = proxy.Target as IObjectUI;
						if (objectUi != null)
						{
							objectUi.OnPick(eventArgs.mMouseEvent, eventArgs.AsGameObjectHit());
						}
					}
					else if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
					{
						// This branch is reached only in edit-in-game mode when no script proxy
						// exists for the guid. A dummy stands in so the pick still has something
						// to act on.
						ObjectRefreshDummy dummy = new ObjectRefreshDummy(guid);
						if (returnPickTargetInsteadOfProcessingClick)
						{
							return dummy;
						}
						dummy.OnPick(eventArgs.mMouseEvent, eventArgs.AsGameObjectHit());
					}
				}
			}
			return null;
		}
	}
}
