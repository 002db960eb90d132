/*
 * Holds the figures recorded for one candidate interaction during scoring, as plain public fields.
 * The first constructor fills in a scored candidate: the overall, output, input and bubbled-up
 * scores with their text, marked valid, with the blocked flag turned into a test result by
 * IUtil.FromIsBlocked. The second records a candidate with no score: the overall score is
 * float.MinValue, the sub-scores are zero, the text is empty, it is marked invalid, and it keeps
 * the given test result.
 */
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Only used for debugging output. Class to hold debug information on scored interactions.
	/// </summary>
	public class ScoreDebugInfo
	{
		public float mOverallScore;
		public string mInteractionName;
		public string mObjectName;
		public float mTotalOutputScore;
		public string mOutputs;
		public float mTotalInputScore;
		public string mInputs;
		public bool mIsValid;
		/// <summary>
		/// Neither constructor sets mProbability, mChosen, mCheckScore, mMultiplier,
		/// mActionMemoryMultiplier or mMostValuedCommodity. They start at their type's default
		/// until assigned elsewhere.
		/// </summary>
		public float mProbability;
		public bool mChosen;
		public float mCheckScore;
		public float mMultiplier;
		public float mActionMemoryMultiplier;
		public float mBubbledUpScore;
		public InteractionTestResult mTestResult;
		public CommodityKind mMostValuedCommodity;

		public ScoreDebugInfo(float score, string name, string objectName, 
			float outputScore, string outputs, float inputScore, string inputs, 
			float bubbledUpScore, bool isBlocked)
		{
			mOverallScore = score;
			mInteractionName = name;
			mObjectName = objectName;
			mTotalOutputScore = outputScore;
			mOutputs = outputs;
			mTotalInputScore = inputScore;
			mInputs = inputs;
			mIsValid = true;
			mBubbledUpScore = bubbledUpScore;
			mTestResult = IUtil.FromIsBlocked(isBlocked);
		}

		public ScoreDebugInfo(string name, string objectName, InteractionTestResult isBlocked)
		{
			// float.MinValue is below any finite score the first constructor can store.
			mOverallScore = float.MinValue;
			mInteractionName = name;
			mObjectName = objectName;
			mTotalOutputScore = 0.0f;
			mOutputs = "";
			mTotalInputScore = 0.0f;
			mInputs = "";
			mIsValid = false;
			mBubbledUpScore = 0.0f;
			mTestResult = isBlocked;
		}
	}
}
