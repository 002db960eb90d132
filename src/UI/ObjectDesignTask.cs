/*
 * Runs once: on its first step it creates by reflection the task type named in the string and
 * registers it, unless an id is already held, then destroys itself, ignoring any exception.
 * Shutdown destroys that task and clears the id.
 */
using Sims3.SimIFace;
using System;

namespace Sims3.Gameplay.UI
{
	public sealed class ObjectDesignTask : Sims3.SimIFace.Task
	{
		private static ObjectGuid sObjectId = ObjectGuid.InvalidObjectGuid;

		public override void Simulate()
		{
			try
			{
				if (!ObjectDesignTask.sObjectId.IsValid)
				{
					ObjectDesignTask.sObjectId = Simulator.AddObject(Activator.CreateInstance(Type.GetType("TestObjects.DesignMode, TestObjects", true, true)) as Sims3.SimIFace.Task);
				}
			}
			catch (Exception)
			{
			}
			Simulator.DestroyObject(base.ObjectId);
		}

		public static void Shutdown()
		{
			if (ObjectDesignTask.sObjectId.IsValid)
			{
				Simulator.DestroyObject(ObjectDesignTask.sObjectId);
				ObjectDesignTask.sObjectId = ObjectGuid.InvalidObjectGuid;
			}
		}
	}
}
