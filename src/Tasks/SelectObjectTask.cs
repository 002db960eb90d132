/*
 * Handles clicks in the scene window as a simulator task: a click on a game object is first
 * offered to that object's UI handler, and a click the handler does not take moves the camera to
 * the clicked point. Startup creates the single instance and registers it with the simulator,
 * Singleton returns it, and Shutdown destroys it, so Shutdown expects Startup to have run. Drags
 * and one key combination are ignored.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Tasks
{
	public class SelectObjectTask : UiMouseClickProcessorTask
	{
		private static SelectObjectTask sSelectObjectTask;

		public static SelectObjectTask Singleton
		{
			get
			{
				return SelectObjectTask.sSelectObjectTask;
			}
		}

		public SelectObjectTask() : base(0)
		{
		}

		public static void Shutdown()
		{
			Simulator.DestroyObject(SelectObjectTask.sSelectObjectTask.ObjectId);
			SelectObjectTask.sSelectObjectTask = null;
		}

		public static void Startup()
		{
			SelectObjectTask.sSelectObjectTask = new SelectObjectTask();
			Simulator.AddObject(SelectObjectTask.sSelectObjectTask);
		}

		/// <summary>
		/// A drag is a cursor move past the squared drag distance since the last mouse-down,
		/// compared squared so no root is taken, or a mouse-down and click that picked different
		/// objects; no scene window or no recorded mouse-down gives false.
		/// </summary>
		private bool WasMouseDragged(ScenePickArgs eventArgs)
		{
			bool flag;
			if (UIManager.GetSceneWindow() == null)
			{
				return false;
			}
			ScenePickArgs previousMouseDownPickArgs = UIManager.GetSceneWindow().GetPreviousMouseDownPickArgs();
			if (previousMouseDownPickArgs.mMouseEvent == null)
			{
				return false;
			}
			if ((previousMouseDownPickArgs.mMouseEvent.MousePosition - UIManager.GetCursorPosition()).LengthSqr() > UIManager.kMouseDragDistanceSquared)
			{
				return true;
			}
			GameObjectHit gameObjectHit = previousMouseDownPickArgs.AsGameObjectHit();
			GameObjectHit gameObjectHit1 = eventArgs.AsGameObjectHit();
			if (gameObjectHit.mId != gameObjectHit1.mId)
			{
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		protected override void ProcessClick(ScenePickArgs eventArgs)
		{
			if (eventArgs.mObjectType != ScenePickObjectType.mNone)
			{
				if (this.WasMouseDragged(eventArgs))
				{
					return;
				}
				// A click with MouseKey 1002 while Alt is held is ignored.
				if ((int)eventArgs.mMouseEvent.MouseKey == 1002 && (eventArgs.mMouseEvent.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)
				{
					return;
				}
				// flag records whether OnSelect handled the click; only unhandled clicks,
				// including picks that are not game objects, move the camera to the click's
				// display position with 1.5 as the lerp argument.
				bool flag = false;
				if (eventArgs.mObjectType == ScenePickObjectType.mGameObject || eventArgs.mObjectType == ScenePickObjectType.mOpaqueGameObject)
				{
					IScriptProxy proxy = Simulator.GetProxy(new ObjectGuid(eventArgs.mObjectId));
					if (proxy != null)
					{
						IObjectUI target = proxy.Target as IObjectUI;
						if (target != null)
						{
							flag = target.OnSelect(eventArgs.mMouseEvent);
						}
					}
				}
				if (!flag)
				{
					CameraController.RequestLerpToTarget(eventArgs.mDisplayPos, 1.5f, false);
				}
			}
		}
	}
}
