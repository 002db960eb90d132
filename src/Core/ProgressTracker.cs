/*
 * Tracks how much of a timed task remains across interrupted runs. Start scales the full duration
 * by the fraction still remaining and shows the meter, and Stop folds the elapsed game minutes
 * back into that fraction. A nonzero mTotalTime marks a run in progress, so Start and Stop each
 * act once per run.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core;

[Persistable]
public class ProgressTracker
{
	private float mTotalTime;

	private DateAndTime mStartTime;

	private float mProgressPercentageRemaining = 1f;

	public float ProgressPercentageRemaining
	{
		get
		{
			return mProgressPercentageRemaining;
		}
		set
		{
			mProgressPercentageRemaining = value;
		}
	}

	public void Start(InteractionInstance inst, float totalTime, ProgressMeter.GlowType glowType)
	{
		if (!(mTotalTime != 0f))
		{
			// With totalTime 60 and half remaining, the run lasts 30 minutes and the meter opens
			// half full.
			mTotalTime = totalTime * mProgressPercentageRemaining;
			mStartTime = SimClock.CurrentTime();
			inst.StartStages();
			ProgressMeter.ShowProgressMeter(inst.InstanceActor, 1f - mProgressPercentageRemaining, glowType, mTotalTime);
		}
	}

	public void Stop(Sim sim)
	{
		if (mTotalTime != 0f)
		{
			float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mStartTime);
			// With mTotalTime 30 and 10 minutes elapsed, (30 - 10) / 30 keeps 2/3 of the prior
			// remainder, so 0.5 becomes about 0.333. Overrunning gives a negative fraction, which
			// is clamped below.
			float remainingFraction = (mTotalTime - elapsedTime) / mTotalTime;
			mProgressPercentageRemaining *= remainingFraction;
			if (mProgressPercentageRemaining < 0f)
			{
				mProgressPercentageRemaining = 0f;
			}
			ProgressMeter.HideProgressMeter(sim, IsComplete());
			// Resetting to zero lets the next Start begin a new run.
			mTotalTime = 0f;
		}
	}

	public bool IsComplete()
	{
		return mProgressPercentageRemaining == 0f;
	}

	public void ClearProgress()
	{
		mProgressPercentageRemaining = 1f;
	}

	public void ConfigureStages(InteractionInstance inst, float totalTime)
	{
		TimedStage item = new TimedStage(inst.GetInteractionName(), totalTime * mProgressPercentageRemaining);
		inst.Stages = new List<Stage>(new Stage[1] { item });
	}

	public int PercentComplete()
	{
		return (int)MathUtils.Floor(100f - mProgressPercentageRemaining * 100f);
	}
}
