using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.DynamicChallenges
{
    #region Attributes

    /// <summary>
    /// The specified function is a check function and is expected to be a 
    /// <see cref="ChallengeCheckFunction"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ChallengeCheckFunctionAttribute : System.Attribute { }
    /// <summary>
    /// The specified function is a feedback function and is expected to be a 
    /// <see cref="ChallengeFeedbackFunction"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ChallengeFeedbackFunctionAttribute : System.Attribute { }
    /// <summary>
    /// The specified function is a potential start function and is expected to be a
    /// <see cref="ChallengePotentialStartFunction"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ChallengePotentialStartFunctionAttribute : System.Attribute { }
    /// <summary>
    /// The specified function is a count funtion and is expected to be a
    /// <see cref="ChallengeCountFunction"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ChallengeCountFunctionAttribute : System.Attribute { }

    #endregion

	#region Feedback Result

    /// <summary>
    /// This is used to generate the feedback into the dynamic challenge that a specific activity
    /// has just been counted or if the challenge as succeeded.
    /// </summary>
    public class ChallengeFeedbackResult
    {
        /// <summary>
        /// This should be true if the game should add 1 to the count of the node that is being matched to.
        /// </summary>
        public bool Result;
        /// <summary>
        /// This is used if more information is needed to find the specific challenge node that needs the Count incremented on.
        /// </summary>
        public ChallengeNodeSubject Subject;

        /// <summary>
        /// Subject is set only when the result is true; on a false result it stays null whatever
        /// subject data is passed in.
        /// </summary>
        public ChallengeFeedbackResult(bool b)
        {
            Result = b;
            if (b)
                Subject = ChallengeNodeSubject.Create();
        }
        public ChallengeFeedbackResult(bool b, string s, ChallengeSubjectType type)
        {
            Result = b;
            if (b)
                Subject = ChallengeNodeSubject.Create(type, s);
        }
        public ChallengeFeedbackResult(bool b, ulong enumVal, ChallengeSubjectType type)
        {
            Result = b;
            if (b)
                Subject = ChallengeNodeSubject.Create(type, enumVal);
        }
        public ChallengeFeedbackResult(bool b, GameObject obj, ChallengeSubjectType type)
        {
            Result = b;
            if (b)
                Subject = ChallengeNodeSubject.Create(type, obj);
        }
        public ChallengeFeedbackResult(bool b, Sim s, ChallengeSubjectType type)
        {
            Result = b;
            // The sim is reduced to its description, so the subject refers to the sim's
            // description rather than the live sim.
            if (b)
                Subject = ChallengeNodeSubject.Create(type, s.SimDescription as IMiniSimDescription);
        }
        public ChallengeFeedbackResult(bool b, IMiniSimDescription s, ChallengeSubjectType type)
        {
            Result = b;
            if (b)
                Subject = ChallengeNodeSubject.Create(type, s);
        }
        /// <summary>
        /// A false result discards the given subject, so a false result always carries a null
        /// Subject.
        /// </summary>
        public ChallengeFeedbackResult(bool b, ChallengeNodeSubject subject)
        {
            Result = b;
            if (b)
                Subject = subject;
        }
	}
    #endregion
}
