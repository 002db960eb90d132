/*
 * Runs one interaction as a simulator task: Simulate tests it, runs it without cleanup if the test
 * passes, then cleans it up and destroys the task's own simulator object.
 */
namespace Sims3.Gameplay
{
	using System;
	using Sims3.SimIFace;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;

	public class ImmediateInteractionTask : Task
	{
		Sim mActor;
		InteractionInstance mInteractionInstance;

		public ImmediateInteractionTask(Sim actor, InteractionInstance interactionInstance) : base()
		{
			mActor = actor; 
			mInteractionInstance = interactionInstance;
		}

		public override void Simulate()
		{
			try
			{
				// A failed test still reaches the finally block, so cleanup and destruction happen
				// either way.
				if (mInteractionInstance.Test())
				{
					mInteractionInstance.RunInteractionWithoutCleanup();
				}
			}
			catch (Sims3.SimIFace.ResetException)
			{
			}
			catch (Exception exec1)
			{
				// Other errors go to a script error window stored in the app domain data; if none
				// is registered or it declines the error, the exception is rethrown.
				UI.ScriptErrorWindow scriptErrorWindow = AppDomain.CurrentDomain.GetData("ScriptErrorWindow") as UI.ScriptErrorWindow;
				if (scriptErrorWindow == null || !scriptErrorWindow.DisplayScriptError(null, exec1))
				{
					throw;
				}
			}
			finally
			{
				mInteractionInstance.Cleanup();
				Sims3.SimIFace.Simulator.DestroyObject(this.ObjectId);
			}
		}
	}
}
