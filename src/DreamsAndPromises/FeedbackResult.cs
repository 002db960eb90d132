/*
 * Result of a feedback check: a pass flag paired with the subject that satisfied it. Each
 * constructor stores the flag and builds Subject only when the flag is true, using the
 * NodeSubject.Create overload that matches its argument type. When the flag is false, Subject
 * stays null and the argument is never read. The four empty attributes below carry no data, and
 * AttributeUsage restricts them to methods.
 */
using System;

using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.DreamsAndPromises
{
    public class FeedbackResult
    {
        public bool Result;
        public ActiveNodeBase.NodeSubject Subject;

        /// <summary>
        /// No subject data is available here, so a passing result gets a subject from the
        /// argument-less Create.
        /// </summary>
        public FeedbackResult(bool b)
        {
            Result = b;
            if (b)
            {
                Subject = ActiveNodeBase.NodeSubject.Create();
            }
        }

        public FeedbackResult(bool b, string s, DreamNodePrimitive.InputSubjectType type)
        {
            Result = b;
            if (b)
            {
                Subject = ActiveNodeBase.NodeSubject.Create(type, s);
            }
        }

        public FeedbackResult(bool b, ulong enumVal, DreamNodePrimitive.InputSubjectType type)
        {
            Result = b;
            if (b)
            {
                Subject = ActiveNodeBase.NodeSubject.Create(type, enumVal);
            }
        }

        public FeedbackResult(bool b, GameObject obj, DreamNodePrimitive.InputSubjectType type)
        {
            Result = b;
            if (b)
            {
                Subject = ActiveNodeBase.NodeSubject.Create(type, obj);
            }
        }

        /// <summary>
        /// Passes s.SimDescription rather than the Sim, so a null Sim with b true throws
        /// NullReferenceException; with b false the Sim is never touched.
        /// </summary>
        public FeedbackResult(bool b, Sim s, DreamNodePrimitive.InputSubjectType type)
        {
            Result = b;
            if (b)
            {
                Subject = ActiveNodeBase.NodeSubject.Create(type, s.SimDescription);
            }
        }

        public FeedbackResult(bool b, IMiniSimDescription s, DreamNodePrimitive.InputSubjectType type)
        {
			Result = b;
			if (b)
			{
				Subject = ActiveNodeBase.NodeSubject.Create(type, s);
			}
        }

		/// <summary>
		/// The given subject is stored unchanged, even if null, and only when b is true.
		/// </summary>
		public FeedbackResult(bool b, ActiveNodeBase.NodeSubject subject)
		{
			Result = b;
			if (b)
			{
				Subject = subject;
			}
		}
	}

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DreamsAndPromisesCheckFunctionAttribute : Attribute
    {
        public DreamsAndPromisesCheckFunctionAttribute()
            : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DreamsAndPromisesFeedbackFunctionAttribute : Attribute
    {
        public DreamsAndPromisesFeedbackFunctionAttribute()
            : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DreamsAndPromisesPotentialStartFunctionAttribute : Attribute
    {
        public DreamsAndPromisesPotentialStartFunctionAttribute()
            : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DreamsAndPromisesCountFunctionAttribute : Attribute
    {
        public DreamsAndPromisesCountFunctionAttribute()
            : base()
        {
        }
    }
}
