using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Seating;

namespace Sims3.Gameplay.Objects.DreamsAndPromises
{
    /// <summary>
    /// The check and feedback functions a wish's primitive names (DreamsAndPromisesNodes, columns CheckFunction and
    /// FeedbackFunction); a primitive that names none takes the default or social pair. A wish's listener already
    /// filters the event by its trigger and owner; the feedback function says whether the event fulfils the wish and
    /// with which subject, and the wrapper holds a wish with a subject to that subject.
    /// </summary>
    public class DreamsAndPromisesDelegateFunctions
    {
        public static bool FeedBackFunctionWrapper(Event e, ActiveDreamNode n, DreamsAndPromisesFeedbackFunctionDelegate d)
        {
            FeedbackResult result = d(e, n);
            if (result == null || !result.Result)
            {
                return false;
            }
            if (result.Subject == null || result.Subject.mType == DreamNodePrimitive.InputSubjectType.None)
            {
                return true;
            }
            if (n.Subject == null || n.Subject.mType == DreamNodePrimitive.InputSubjectType.None)
            {
                n.SetSubject(result.Subject);
                return true;
            }
            return n.Subject.IsEquivalent(result.Subject);
        }

        [DreamsAndPromisesCheckFunction]
        public static ActiveNodeBase.CheckResult DefaultCheckFunction(ActiveDreamNode n)
        {
            return ActiveNodeBase.CheckResult.kPass;
        }

        [DreamsAndPromisesCheckFunction]
        public static ActiveNodeBase.CheckResult SocialCheckFunction(ActiveDreamNode n)
        {
            return ActiveNodeBase.CheckResult.kPass;
        }

        // The event's object is the wish's subject when the wish is about an object.
        [DreamsAndPromisesFeedbackFunction]
        public static FeedbackResult DefaultFeedbackFunction(Event e, ActiveDreamNode n)
        {
            GameObject target = e.TargetObject as GameObject;
            if (target != null && n.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Object)
            {
                return new FeedbackResult(true, target, DreamNodePrimitive.InputSubjectType.Object);
            }
            return new FeedbackResult(true);
        }

        // A social wish is fulfilled by the social its primitive is named after, given or received and accepted or
        // rejected as the wish's role and success ask; the other sim is its subject.
        [DreamsAndPromisesFeedbackFunction]
        public static FeedbackResult SocialFeedBackFunction(Event e, ActiveDreamNode n)
        {
            SocialEvent social = e as SocialEvent;
            SocialNodeInstance instance = n.NodeInstance as SocialNodeInstance;
            if (social == null || instance == null || social.SocialName != n.NodeInstance.Primitive.Name)
            {
                return new FeedbackResult(false);
            }
            if ((instance.RoleRequirement == SocialNodeInstance.RoleRequirementFlags.MustGiveSocial && social.WasRecipient)
                || (instance.RoleRequirement == SocialNodeInstance.RoleRequirementFlags.MustRecieveSocial && !social.WasRecipient)
                || (instance.SuccessReqirement == SocialNodeInstance.SuccessRequirementFlags.MustSucceed && !social.WasAccepted)
                || (instance.SuccessReqirement == SocialNodeInstance.SuccessRequirementFlags.MustFail && social.WasAccepted))
            {
                return new FeedbackResult(false);
            }
            return new FeedbackResult(true, social.TargetSimDescription, DreamNodePrimitive.InputSubjectType.Sim);
        }

        // The tutorial's wishes: a couch bought, a couch sat on.
        [DreamsAndPromisesFeedbackFunction]
        public static FeedbackResult CouchFeedbackFunction(Event e, ActiveDreamNode n)
        {
            return new FeedbackResult(e.TargetObject is Couch);
        }
    }
}
