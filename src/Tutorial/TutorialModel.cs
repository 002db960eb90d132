/*
 * Bridges the tutorial UI to the gameplay tutorial code. A lazily created singleton forwards
 * queries and commands to IntroTutorial and Tutorialette, maps each in-game trigger to the lessons
 * it starts, and re-raises lesson dialog actions as events. It also runs a mouse-over timer:
 * gaining mouse focus or hovering a grid cell that has a window starts a one-shot simulator task,
 * losing mouse focus cancels it, and when the task runs out the intro tutorial is told the
 * mouse-over finished. At most one timer task is pending at a time, held in mTimerTask.
 */
using System;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Tutorial
{

    [Persistable(false)]
    public class TutorialModel : ITutorialModel
    {
	/// <summary>
	/// Created on first access to Singleton and kept from then on.
	/// </summary>
	static private TutorialModel sSingleton;
	static public  TutorialModel Singleton
	    { get { return (sSingleton == null) ? sSingleton = new TutorialModel() : sSingleton; } }

	/// <summary>
	/// Some triggers start two lessons; for example, Roofs starts both roof lessons. Triggers not
	/// listed start nothing.
	/// </summary>
	public void TriggerTutorial(TutorialTriggers trigger)
	{
		switch (trigger)
		{
			case TutorialTriggers.InGameCreateAStyle:
				Tutorialette.TriggerLesson(Lessons.CreateAStyle, null);
				break;
			case TutorialTriggers.InGameEditCurrentSim:
				Tutorialette.TriggerLesson(Lessons.CreateASim, null);
				Tutorialette.TriggerLesson(Lessons.InGameStore, null);
				break;
			case TutorialTriggers.InGameColorTattoo:
				Tutorialette.TriggerLesson(Lessons.TattoosSystem, null);
				break;
			case TutorialTriggers.Inventory:
				Tutorialette.TriggerLesson(Lessons.Inventory, null);
				break;
			case TutorialTriggers.LifetimeHappiness:
				Tutorialette.TriggerLesson(Lessons.LifetimeHappiness, null);
				break;
			case TutorialTriggers.SkillTracker:
				Tutorialette.TriggerLesson(Lessons.SkillTracking, null);
				break;
			case TutorialTriggers.Roofs:
				Tutorialette.TriggerLesson(Lessons.Roofs, null);
				Tutorialette.TriggerLesson(Lessons.RoofSectionPitchControl, null);
				break;
			case TutorialTriggers.Terrain:
				Tutorialette.TriggerLesson(Lessons.TerrainTools, null);
				break;
			case TutorialTriggers.Sharing:
				Tutorialette.TriggerLesson(Lessons.Sharing, null);
				break;
			case TutorialTriggers.FindingYourSim:
				Tutorialette.TriggerLesson(Lessons.FindingYourSim, null);
				break;
			case TutorialTriggers.Traits:
				Tutorialette.TriggerLesson(Lessons.Traits, null);
				break;
			case TutorialTriggers.Motives:
				Tutorialette.TriggerLesson(Lessons.Motives, null);
				break;
			case TutorialTriggers.Vehicles:
				Tutorialette.TriggerLesson(Lessons.Vehicles, null);
				break;
			case TutorialTriggers.MultistoryColumns:
				Tutorialette.TriggerLesson(Lessons.MultiStoryColumns, null);
				break;
			case TutorialTriggers.WorldEditor:
				Tutorialette.TriggerLesson(Lessons.WorldEditor, null);
				break;
			case TutorialTriggers.CustomContentManager:
				Tutorialette.TriggerLesson(Lessons.CCMAdvanced, null);
				break;
            case TutorialTriggers.FBD:
                Tutorialette.TriggerLesson(Lessons.FBDAdvanced, null);
                break;
            case TutorialTriggers.MyWall:
                Tutorialette.TriggerLesson(Lessons.MyWall, null);
                break;
			case TutorialTriggers.DynamicChallenges:
				Tutorialette.TriggerLesson(Lessons.DynamicChallenges, null);
				break;
			case TutorialTriggers.SimPort:
				Tutorialette.TriggerLesson(Lessons.SimPort, null);
				break;
			case TutorialTriggers.CreateABot:
				Tutorialette.TriggerLesson(Lessons.CreateABot, null);
				break;
		}
	}
	public bool IsTutorialRunning()
	    { return Sims3.Gameplay.Tutorial.IntroTutorial.IsRunning; }
	public void WallModeClicked(bool open)
	    { Sims3.Gameplay.Tutorial.IntroTutorial.WallModeClicked(open); }

        public bool IsDoTutorial
            { get { return !Sims3.Gameplay.Tutorial.IntroTutorial.Completed; } }

 	public List<TutorialetteDialog.TutorialetteData> Tutorialettes
            { get { return Sims3.Gameplay.Tutorial.Tutorialette.Tutorialettes; } }

	public void ClearTutorial(int tutorial)
	    { Tutorialette.ClearLesson(tutorial); }

        public void QuitTutorial()
            { Sims3.Gameplay.Tutorial.IntroTutorial.ExitTutorial(); }

       /// <summary>
       /// Resets every tutorial tip's status and marks the intro tutorial as not completed, so
       /// IsDoTutorial reports true again.
       /// </summary>
       public void ResetTutorial()
        {
            Tutorialette.ResetAllTutorialTipStatus();
            IntroTutorial.Completed = false;
        }

	public void ForceExitTutorial()
	    { Sims3.Gameplay.Tutorial.IntroTutorial.ForceExitTutorial(); }

        /// <summary>
        /// Wraps the UI delegate in a gameplay Function so IntroTutorial can call it; a null
        /// callback is passed on as null.
        /// </summary>
        public void ExitTutorial(Sims3.UI.Function callIfExited) { IntroTutorial.ExitTutorial(callIfExited == null ? null : new Sims3.Gameplay.Function(callIfExited)); }
        public bool AreYouExitingTutorial() { return Sims3.Gameplay.Tutorial.IntroTutorial.AreYouExitingTutorial(); }


	/// <summary>
	/// Holds the pending one-shot mouse-over timer, or null when none is running.
	/// </summary>
	private OneShotFunctionTask mTimerTask;

	/// <summary>
	/// Clears the field before notifying, so a later KillTimerTask does not try to destroy this
	/// finished task.
	/// </summary>
	private void MouseOverTriggered()
	{
		mTimerTask = null;
		Sims3.Gameplay.Tutorial.IntroTutorial.MouseOverComplete();
	}

	/// <summary>
	/// Keyboard and other focus changes are ignored; only mouse focus starts or cancels the timer.
	/// </summary>
	public void FocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
	{
	    if (eventArgs.InputContext == InputContext.Mouse)
		AddTimerTask();
	}

	public void FocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
	{
	    if (eventArgs.InputContext == InputContext.Mouse)
		KillTimerTask();
	}

	/// <summary>
	/// Cancels any pending timer first, so repeated hovers restart the countdown of
	/// IntroTutorial.kMouseOverTime ticks instead of stacking tasks.
	/// </summary>
	private void AddTimerTask()
	{
		KillTimerTask();
		mTimerTask = new OneShotFunctionTask(MouseOverTriggered, StopWatch.TickStyles.Ticks, Sims3.Gameplay.Tutorial.IntroTutorial.kMouseOverTime);
		Simulator.AddObject(mTimerTask);
	}

	private void KillTimerTask()
	{
		if (mTimerTask != null)
		{
			Simulator.DestroyObject(mTimerTask.ObjectId);
			mTimerTask = null;
		}
	}

	/// <summary>
	/// Starts the timer only when the cursor is over a grid cell that TutorialController maps to a
	/// window.
	/// </summary>
	public void CellMouseOver(WindowBase sender, UIGridMouseEventArgs args)
	{
	    if ((args.CursorHitTestResult == Grid.CursorHitTestResult.Cell)
		&& (TutorialController.GetCellWindow(args.Column, args.Row) != null))
		AddTimerTask();
	}

	/// <summary>
	/// Each On method raises its event with this model as the sender and does nothing when no
	/// handler is subscribed.
	/// </summary>
	public event EventHandler LessonYes;
	public void OnLessonYes() { if (LessonYes != null) LessonYes(this, new EventArgs()); }

	public event EventHandler LessonClosed;
	public void OnLessonClosed() { if (LessonClosed != null) LessonClosed(this, new EventArgs()); }
		
	public event EventHandler LessonNever;
	public void OnLessonNever() { if (LessonNever != null) LessonNever(this, new EventArgs()); }

	public event PageUpdatedCallback PageUpdated;
	public void OnPageUpdated(string lessonName, int currentPage, int numberOfPages)
	    { if (PageUpdated != null) PageUpdated(lessonName, currentPage, numberOfPages); }
    }
}
