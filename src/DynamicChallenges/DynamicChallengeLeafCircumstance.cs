/*
 * Builds a challenge condition that watches a single game event. It is set up from XML or from a
 * CircumstanceData record: the setup binds named static methods as check, feedback, count-text and
 * start delegates, then builds up to four node subjects. SetupCircumstance fills the fields and
 * calls SetDelegates, then calls CreateSubject once per subject. SetupListener then registers
 * EnqueueEventInfoInParent with the EventTracker, so each matching event is queued on the parent
 * challenge. Save writes the per-subject XML shape that the XML SetupCircumstance reads back, and
 * the dispose methods remove the listener.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Telemetry;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.UI;

namespace Sims3.Gameplay.DynamicChallenges
{
    /// <summary>
    /// Subclasses supply the event-specific feedback through RunFeedbackFunction. This base keeps
    /// the configuration, the delegates and the subject array that the parent challenge reads.
    /// </summary>
    public abstract class DynamicChallengeLeafCircumstance : DynamicChallengeCircumstance
    {
        public const int kMaxExceptionLogsPerCircumstance = 3;
        /// <summary>
        /// Capacity of mNodeSubjects. CreateSubject silently ignores any subject beyond this count,
        /// and the XML loader sizes its index table with it, so a saved Index must lie in 0..3.
        /// </summary>
        public const int kMaxNodeSubjects = 4;

        /// <summary>
        /// The EventTracker event this circumstance listens for. SetupListener registers on it, so
        /// it must be set before that call.
        /// </summary>
        protected EventTypeId mTriggerEvent;

        /// <summary>
        /// Fixed array of kMaxNodeSubjects slots filled from the front; only the first
        /// mNodeSubjectCount entries are meaningful and the rest stay null.
        /// </summary>
        protected ChallengeNodeSubject[] mNodeSubjects;
        /// <summary>
        /// Number of filled slots in mNodeSubjects. CreateSubject advances it and Save iterates up
        /// to it.
        /// </summary>
        protected int mNodeSubjectCount;

        /// <summary>
        /// These three flags and mSocialName are read from setup data and written by Save. Beyond
        /// that, only mSatisfiableByThirdParty is exposed by a property here.
        /// </summary>
        protected bool mSatisfiableByThirdParty;
        protected bool mIsSocialPrimitive;
        protected bool mCallCheckFunctionOnTarget;

        protected string mSocialName;


        protected int mExceptionCounter;

        /// <summary>
        /// Delegates bound by SetDelegates to static methods looked up by name. A delegate stays
        /// null when its name is empty or cannot be bound.
        /// </summary>
        protected ChallengeFeedbackFunctionDelegate mFeedbackFunction;
        protected ChallengeCheckFunctionDelegate mCheckFunction;
        protected ChallengePotentialStartCheckFunctionDelegate mPotentialStartFunction;
        protected ChallengeCountTextFunctionDelegate mCountTextFunction;

        public override EventTypeId TriggerEvent
        {
            get { return mTriggerEvent; }
        }
        public bool IsSatisfiableByThirdParty
        {
            get { return mSatisfiableByThirdParty; }
        }
        public ChallengeNodeSubject[] NodeSubjectArray
        {
            get { return mNodeSubjects; }
        }
        public string SocialName
        {
            get { return mSocialName; }
        }
        public ChallengeFeedbackFunctionDelegate FeedbackFunction
        {
            get { return mFeedbackFunction; }
            set { mFeedbackFunction = value; }
        }
        public ChallengeCheckFunctionDelegate CheckFunction
        {
            get { return mCheckFunction; }
            set { mCheckFunction = value; }
        }
        public ChallengePotentialStartCheckFunctionDelegate StartFunction
        {
            get { return mPotentialStartFunction; }
            set { mPotentialStartFunction = value; }
        }
        public ChallengeCountTextFunctionDelegate CountTextFunction
        {
            get { return mCountTextFunction; }
            set { mCountTextFunction = value; }
        }

        /// <summary>
        /// First subject only; it is null if no subject has been created yet.
        /// </summary>
        public ChallengeNodeSubject NodeSubject
        {
            get { return mNodeSubjects[0]; }
        }


        /// <summary>
        /// Writes the circumstance as flat child elements, followed by one ChallengeNodeSubject
        /// element per filled subject. The XML SetupCircumstance reads this back through its
        /// per-subject branch.
        /// </summary>
        public override void Save(CustomXmlWriter xmlWriter)
        {
            // SocialName is always written here, but on load it is read back only when
            // IsSocialPrimitive is true.
            xmlWriter.WriteElementString("InputNumber", mInputNumber.ToString());
            xmlWriter.WriteElementString("NecessaryCompletions", mNecessaryCompletions.ToString());
            xmlWriter.WriteElementString("TriggerEvent", mTriggerEvent.ToString());
            xmlWriter.WriteElementString("SatisfiableByThirdParty", mSatisfiableByThirdParty.ToString());
            xmlWriter.WriteElementString("IsSocialPrimitive", mIsSocialPrimitive.ToString());
            xmlWriter.WriteElementString("CallCheckFunctionOnTarget", mCallCheckFunctionOnTarget.ToString());
            xmlWriter.WriteElementString("SocialName", mSocialName);
            // Written as CircumstanceID. The loader checks Id first and then CircumstanceID, so
            // this element wins on reload.
            xmlWriter.WriteElementString("CircumstanceID", mCircumstanceId.ToString());

            // Only the bound method names are stored, and reload rebinds them by name through
            // SetDelegates. The count-text delegate is not written, and the XML loader passes an
            // empty count name.
            if (mFeedbackFunction != null)
            {
                xmlWriter.WriteElementString("FeedbackFunctionName", mFeedbackFunction.Method.Name);
            }
            // Unlike the feedback and start delegates, the check delegate is written without a
            // null test, so a saved circumstance is expected to have one.
            xmlWriter.WriteElementString("CheckFunctionName", mCheckFunction.Method.Name);
            if (mPotentialStartFunction != null)
            {
                xmlWriter.WriteElementString("StartFunctionName", mPotentialStartFunction.Method.Name);
            }


            // Every subject gets its own wrapper holding Index, SubjectType and three list
            // elements. The list elements are written even when empty, which lets
            // ParseSubjectPairData find them on load.
            if (mNodeSubjects != null)
            {
                for (int i = 0; i < mNodeSubjectCount; ++i)
                {
                    ChallengeNodeSubject cns = mNodeSubjects[i];

                    xmlWriter.WriteStartElement("ChallengeNodeSubject");

                    // Index records the slot position. On load, subjects are ordered by this value
                    // rather than by document order.
                    xmlWriter.WriteElementString("Index", i.ToString());

                    xmlWriter.WriteElementString("SubjectType", cns.SubjectType.ToString());

                    xmlWriter.WriteStartElement("EnumNames");

                    if (cns.EnumNames != null)
                    {
                        foreach (string name in cns.EnumNames)
                        {
                            xmlWriter.WriteElementString("EnumName", name);
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("EnumValues");

                    // Enum values are written only when there are no enum names. A saved subject
                    // therefore never carries both lists, which matches the loader preferring
                    // names over values.
                    if (cns.EnumValues != null && cns.EnumNames == null)
                    {
                        foreach (ulong value in cns.EnumValues)
                        {
                            xmlWriter.WriteElementString("EnumValue", value.ToString());
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("KeyValues");

                    if (cns.KeyValues != null)
                    {
                        foreach (string value in cns.KeyValues)
                        {
                            xmlWriter.WriteElementString("KeyValue", value);
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Starts with no delegates bound and an empty four-slot subject array; SetupCircumstance
        /// supplies the rest.
        /// </summary>
        public DynamicChallengeLeafCircumstance()
        {
            FeedbackFunction = null;
            CheckFunction = null;
            StartFunction = null;
            CountTextFunction = null;
            mNodeSubjects = new ChallengeNodeSubject[kMaxNodeSubjects];
        }

        /// <summary>
        /// Reports whether the check delegate gave a usable result. It returns false when there is
        /// no delegate or no node, or when the delegate answers kThrowAway or kNotSupported. Every
        /// other ChallengeCheckResult returns true, so the caller must inspect the node itself to
        /// tell success from failure.
        /// </summary>
        public bool RunCheckFunction(ChallengeNode node, Sim sim)
        {
            if (mCheckFunction == null || node == null)
            {
                return false;
            }

            ChallengeCheckResult result = mCheckFunction(node, sim);

            switch (result)
            {
                case ChallengeCheckResult.kThrowAway:
                case ChallengeCheckResult.kNotSupported:
                    return false;
                default:
                    break;
            }

            return true;
        }
        /// <summary>
        /// Base version does nothing and returns false; subclasses override it to react to an
        /// event.
        /// </summary>
        internal virtual bool RunFeedbackFunction(Event e)
        {
            return false;
        }

        /// <summary>
        /// Callback handed to EventTracker by SetupListener. It runs for each event of
        /// mTriggerEvent and forwards the event to the parent challenge's queue.
        /// </summary>
        protected ListenerAction EnqueueEventInfoInParent(Event e)
        {
            if (mParent != null)
            {
                // Once the parent challenge is Complete, returning Remove makes the tracker drop
                // this listener, so no further events are queued.
                if (mParent.ChallengeState == DynamicChallenge.DynamicChallengeState.Complete)
                {
                    return ListenerAction.Remove;
                }
                // With no parent the event is ignored, but the listener is still kept.
                mParent.EnqueueTriggerInfoForCircumstance(this, e);
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Binds each non-empty name to a static method of the delegate library type, using
        /// Delegate.CreateDelegate. A failed binding is caught, leaves that field unchanged, and
        /// appends a line to sCompiledDelegateFailures. For example, if the check and feedback
        /// names both fail, two lines are added, then one "In challenge:" trailer.
        /// </summary>
        public void SetDelegates(string check, string feedback, string count,  string start)
        {
            string error = string.Empty;
            string challengeName = string.Empty;
            // mParent must be set before this call for failures to name the challenge; both
            // SetupCircumstance overloads assign it first.
            if (mParent != null)
            {
                challengeName = Localization.LocalizeString(mParent.DebugName);
            }
                // The false argument makes Type.GetType return null instead of throwing when the
                // type cannot be found. CreateDelegate then throws for every name, and each
                // failure is logged below.
                Type type = Type.GetType("Sims3.Gameplay.Objects.ChallengeDelegates.ChallengeDelegateFunctions,Sims3GameplayObjects", false);
            if (check != string.Empty)
            {
                try
                {
                    mCheckFunction = Delegate.CreateDelegate(typeof(ChallengeCheckFunctionDelegate), type, check)
                                     as ChallengeCheckFunctionDelegate;
                }
                catch (Exception)
                {
                    // Only this branch appends to error; the later branches overwrite it. error is
                    // only tested for emptiness at the end, so that difference changes whether the
                    // trailer is written, not which lines are logged.
                    error += (string.Format(kDelegateFailureAssertString, new object[] { challengeName, "mCheckFunction", check, mCircumstanceId.ToString() }));
                    sCompiledDelegateFailures += "CheckFunction = " + check + "\n";
                }
            }

            if (feedback != string.Empty)
            {
                try
                {
                    mFeedbackFunction = Delegate.CreateDelegate(typeof(ChallengeFeedbackFunctionDelegate), type, feedback)
                                        as ChallengeFeedbackFunctionDelegate;
                }
                catch (Exception)
                {
                    error = string.Format(kDelegateFailureAssertString, new object[] { challengeName, "mFeedbackFunction", feedback, mCircumstanceId.ToString() });
                    sCompiledDelegateFailures += "FeedbackFunction = " + feedback + "\n";
                }
            }

            if (count != string.Empty)
            {
                try
                {
                    mCountTextFunction = Delegate.CreateDelegate(typeof(ChallengeCountTextFunctionDelegate), type, count)
                                         as ChallengeCountTextFunctionDelegate;
                }
                catch (Exception)
                {
                    error = string.Format(kDelegateFailureAssertString, new object[] { challengeName, "mCountTextFunction", count, mCircumstanceId.ToString() });
                    sCompiledDelegateFailures += "CountTextFunction = " + count + "\n";
                }
            }

            // Only the start name is also tested against null, because StartFunctionName is
            // optional in both setup sources.
            if (start != (string)null && start != string.Empty)
            {
                try
                {
                    mPotentialStartFunction = Delegate.CreateDelegate(typeof(ChallengePotentialStartCheckFunctionDelegate), type, start)
                                              as ChallengePotentialStartCheckFunctionDelegate;
                }
                catch (Exception)
                {
                    error = string.Format(kDelegateFailureAssertString, new object[] { challengeName, "mPotentialStartFunction", start, mCircumstanceId.ToString() });
                    sCompiledDelegateFailures += "PotentialStartFunction = " + start + "\n";
                }
            }

            // Adds one trailer naming the challenge after that challenge's failure lines, but only
            // if at least one binding failed.
            if (error != string.Empty)
            {
                sCompiledDelegateFailures += "In challenge: " + challengeName + "\n\n";
            }
        }

        /// <summary>
        /// Removes the event listener before base disposal, so the tracker no longer calls back
        /// into a disposed object.
        /// </summary>
        public override void Dispose()
        {
            DisposeListener();
            base.Dispose();
        }
        /// <summary>
        /// Drops the live game state (the listener and the nodes) without the full Dispose.
        /// </summary>
        public override void DisposeInGameParts()
        {
            DisposeListener();
            DisposeNodes();
        }
        /// <summary>
        /// Does nothing if the tracker no longer exists or no listener was registered.
        /// mEventListener is not cleared, so a second call passes the same listener again.
        /// </summary>
        public void DisposeListener()
        {
            if (EventTracker.Instance != null && mEventListener != null)
            {
                EventTracker.RemoveListener(mEventListener);
            }
        }

        protected void CreateSubjects(ChallengeSubjectType[] subjectTypes, object inputsubject)
        {
        }
        /// <summary>
        /// Appends one subject at mNodeSubjectCount. The input object's runtime type must match the
        /// subject type: Wish takes a ulong[], the listed types take a string[], and any other type
        /// ignores the input.
        /// </summary>
        protected void CreateSubject(ChallengeSubjectType subjectType, object inputSubject)
        {
            // A fifth subject is dropped without error; for example, after four calls the count is
            // 4 and any further call returns here.
            if (mNodeSubjectCount >= kMaxNodeSubjects)
            {
                return;
            }

            // When a start delegate is bound, every subject is created from its type alone and the
            // input values are ignored.
            if (mPotentialStartFunction == null)
            {
                // A missing input with a real type produces an unconstrained subject of that type
                // instead of attempting a cast of null.
                if (inputSubject == null && subjectType != ChallengeSubjectType.None)
                {
                    mNodeSubjects[mNodeSubjectCount++] = ChallengeNodeSubject.Create(subjectType);
                    return;
                }

                switch (subjectType)
                {
                    case ChallengeSubjectType.Wish:
                        mNodeSubjects[mNodeSubjectCount++] = ChallengeNodeSubject.Create(subjectType, (ulong[])inputSubject);
                        break;
                    case ChallengeSubjectType.Career:
                    case ChallengeSubjectType.Service:
                    case ChallengeSubjectType.SocialFeature:
                    case ChallengeSubjectType.World:
                    case ChallengeSubjectType.RabbitHole:
                    case ChallengeSubjectType.Fish:
                    case ChallengeSubjectType.Ingredient:
                    case ChallengeSubjectType.Harvestable:
                    case ChallengeSubjectType.Meal:
                    case ChallengeSubjectType.ObjectCategory:
                    case ChallengeSubjectType.Plantable:
                    case ChallengeSubjectType.Skill:
                    case ChallengeSubjectType.Buff:
                    case ChallengeSubjectType.Trait:
                    case ChallengeSubjectType.PhotoSubject:
                    case ChallengeSubjectType.ChallengeId:
                    case ChallengeSubjectType.Trick:
                    case ChallengeSubjectType.Song:
                    case ChallengeSubjectType.BookGenre:
                    case ChallengeSubjectType.JobType:
                    case ChallengeSubjectType.Branch:
                    case ChallengeSubjectType.Lot:
                    case ChallengeSubjectType.GigQuality:
                    case ChallengeSubjectType.Occult:
                    case ChallengeSubjectType.AlchemyObject:
                    case ChallengeSubjectType.Interaction:
                    case ChallengeSubjectType.GemCut:
                    case ChallengeSubjectType.GemName:
                    case ChallengeSubjectType.MetalName:
                    case ChallengeSubjectType.Opportunity:
                    case ChallengeSubjectType.Quality:
                    case ChallengeSubjectType.Age:
                    case ChallengeSubjectType.AcademicDegreeName:
                    case ChallengeSubjectType.OpportunityType:
                    case ChallengeSubjectType.SeashellType:
                    case ChallengeSubjectType.SeashellRarity:
                        // The hard cast throws InvalidCastException if the input is not a
                        // string[].
                        mNodeSubjects[mNodeSubjectCount++] = ChallengeNodeSubject.Create(subjectType, (string[])inputSubject);
                        break;
                    default:
                        mNodeSubjects[mNodeSubjectCount++] = ChallengeNodeSubject.Create(subjectType);
                        break;
                }
            }
            else
            {
                mNodeSubjects[mNodeSubjectCount++] = ChallengeNodeSubject.Create(subjectType);
            }
        }

        /// <summary>
        /// Downgrades a subject type in the same list that CreateSubject casts to string[] to None
        /// when no input is given. Wish is not in that list, so it is left unchanged.
        /// </summary>
        protected void ResetSubjectTypeIfNullSubject(ref ChallengeSubjectType subjectType, object inputSubject)
        {
            switch (subjectType)
            {
                case ChallengeSubjectType.Career:
                case ChallengeSubjectType.Service:
                case ChallengeSubjectType.SocialFeature:
                case ChallengeSubjectType.World:
                case ChallengeSubjectType.RabbitHole:
                case ChallengeSubjectType.Fish:
                case ChallengeSubjectType.Ingredient:
                case ChallengeSubjectType.Harvestable:
                case ChallengeSubjectType.Meal:
                case ChallengeSubjectType.ObjectCategory:
                case ChallengeSubjectType.Plantable:
                case ChallengeSubjectType.Skill:
                case ChallengeSubjectType.Buff:
                case ChallengeSubjectType.Trait:
                case ChallengeSubjectType.PhotoSubject:
                case ChallengeSubjectType.ChallengeId:
                case ChallengeSubjectType.Trick:
                case ChallengeSubjectType.Song:
                case ChallengeSubjectType.BookGenre:
                case ChallengeSubjectType.JobType:
                case ChallengeSubjectType.Branch:
                case ChallengeSubjectType.Lot:
                case ChallengeSubjectType.GigQuality:
                case ChallengeSubjectType.Occult:
                case ChallengeSubjectType.AlchemyObject:
                case ChallengeSubjectType.Interaction:
                case ChallengeSubjectType.GemCut:
                case ChallengeSubjectType.GemName:
                case ChallengeSubjectType.MetalName:
                case ChallengeSubjectType.Opportunity:
                case ChallengeSubjectType.Quality:
                case ChallengeSubjectType.Age:
                case ChallengeSubjectType.AcademicDegreeName:
                case ChallengeSubjectType.OpportunityType:
                case ChallengeSubjectType.SeashellType:
                case ChallengeSubjectType.SeashellRarity:
                    if (inputSubject == null)
                    {
                        subjectType = ChallengeSubjectType.None;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads from an XML element. InputNumber, TriggerEvent, the three booleans and
        /// CheckFunctionName must be present, because their indexers are dereferenced directly.
        /// NecessaryCompletions, Id, CircumstanceID, SocialName, FeedbackFunctionName and
        /// StartFunctionName are optional.
        /// </summary>
        public override void SetupCircumstance(XmlNode xmlNode, DynamicChallenge parent)
        {
            mInputNumber = UInt32.Parse(xmlNode["InputNumber"].InnerText);
            if (xmlNode["NecessaryCompletions"] != null)
            {
                mNecessaryCompletions = UInt32.Parse(xmlNode["NecessaryCompletions"].InnerText);
            }
            if (xmlNode["Id"] != null)
            {
                mCircumstanceId = UInt32.Parse(xmlNode["Id"].InnerText);
            }
            // Enum.Parse takes the enum member name, which is the form Save writes through
            // ToString.
            mTriggerEvent = (EventTypeId)Enum.Parse(typeof(EventTypeId), xmlNode["TriggerEvent"].InnerText);
            mSatisfiableByThirdParty = Boolean.Parse(xmlNode["SatisfiableByThirdParty"].InnerText);
            mIsSocialPrimitive = Boolean.Parse(xmlNode["IsSocialPrimitive"].InnerText);
            mCallCheckFunctionOnTarget = Boolean.Parse(xmlNode["CallCheckFunctionOnTarget"].InnerText);

            if (mIsSocialPrimitive && xmlNode["SocialName"] != null)
            {
                mSocialName = xmlNode["SocialName"].InnerText;
            }

            // Read after Id so that, when both elements exist, CircumstanceID overrides it.
            if (xmlNode["CircumstanceID"] != null)
            {
                mCircumstanceId = UInt32.Parse(xmlNode["CircumstanceID"].InnerText);
            }

            XmlNode feedbackNode = xmlNode["FeedbackFunctionName"];
            string feedback = string.Empty;
            if (feedbackNode != null)
            {
                feedback = feedbackNode.InnerText;
            }
            string check = xmlNode["CheckFunctionName"].InnerText;
            XmlNode startNode = xmlNode["StartFunctionName"];
            string start = string.Empty;
            if (startNode != null)
            {
                start = startNode.InnerText;
            }

            // The parent is set before SetDelegates so that delegate failure messages can include
            // the parent's name.
            mParent = parent;
            // The count-text name is passed as empty because the XML carries none, so
            // mCountTextFunction remains null on this path.
            SetDelegates(check, feedback, "", start);

            List<XmlNode> nodeSubjects = new List<XmlNode>();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name.Equals("ChallengeNodeSubject"))
                {
                    nodeSubjects.Add(node);
                }
            }

            // When no ChallengeNodeSubject children exist, a single subject is built from
            // top-level elements. In that case SubjectType, EnumNames, EnumValues, KeyValues and
            // InputSubject must all be present.
            if (nodeSubjects.Count == 0)
            {
                ChallengeSubjectType subjectType = (ChallengeSubjectType)Enum.Parse(typeof(ChallengeSubjectType), xmlNode["SubjectType"].InnerText);

                XmlNode enumNames = xmlNode["EnumNames"];
                XmlNode enumValues = xmlNode["EnumValues"];
                XmlNode keyValues = xmlNode["KeyValues"];
                string inputSubject = xmlNode["InputSubject"].InnerText;

                // Priority runs from enum names to enum values to key values to InputSubject. Only
                // the first non-empty source is used.
                if (enumNames.ChildNodes.Count > 0)
                {
                    List<string> names = new List<string>();

                    foreach (XmlNode aName in enumNames.ChildNodes)
                    {
                        names.Add(aName.InnerText);
                    }

                    CreateSubject(subjectType, names.ToArray());
                }
                else if (enumValues.ChildNodes.Count > 0)
                {
                    List<ulong> values = new List<ulong>();

                    foreach (XmlNode aValue in enumValues.ChildNodes)
                    {
                        values.Add(UInt64.Parse(aValue.InnerText));
                    }

                    CreateSubject(subjectType, values.ToArray());
                }
                else if (keyValues.ChildNodes.Count > 0)
                {
                    List<string> values = new List<string>();

                    foreach (XmlNode aValue in keyValues.ChildNodes)
                    {
                        values.Add(aValue.InnerText);
                    }

                    CreateSubject(subjectType, values.ToArray());
                }
                else if (string.IsNullOrEmpty(inputSubject) || inputSubject.Equals("0"))
                {
                    CreateSubject(subjectType, null);
                }
                else
                {
                    // Here the input is a plain string. For a string-list subject type,
                    // CreateSubject's cast to string[] throws.
                    CreateSubject(subjectType, inputSubject);
                }
                // The source element is stored in mXmlNodeFromSaveData on both paths before
                // returning.
                mXmlNodeFromSaveData = xmlNode;
                return;
            }

            // Temporary table indexed by each subject's saved Index. It restores the saved order
            // regardless of document order, and a later duplicate index replaces an earlier one.
            SubjectValuePair[] tempnodes = new SubjectValuePair[kMaxNodeSubjects];

            foreach (XmlNode node in nodeSubjects)
            {
                int index;
                SubjectValuePair pair = ParseSubjectPairData(node, out index);
                // An Index outside 0..3 throws IndexOutOfRangeException here.
                tempnodes[index] = pair;
            }

            // Walks the table in index order and skips empty slots. Because CreateSubject appends,
            // gaps are closed up: saved indexes 0 and 2 end up in slots 0 and 1.
            for (int i = 0; i < tempnodes.Length; ++i)
            {
                if (tempnodes[i] != null)
                {
                    SubjectValuePair pair = tempnodes[i];
                    // Same priority as the single-subject path: names, then ulong values, then key
                    // strings, then no input. ParseSubjectPairData never returns null arrays, so
                    // these Length checks are safe to evaluate.
                    if (pair.EnumNames.Length > 0)
                    {
                        CreateSubject(pair.SubjectType, pair.EnumNames);
                    }
                    else if (pair.UlongValues.Length > 0)
                    {
                        CreateSubject(pair.SubjectType, pair.UlongValues);
                    }
                    else if (pair.StringValues.Length > 0)
                    {
                        CreateSubject(pair.SubjectType, pair.StringValues);
                    }
                    else
                    {
                        CreateSubject(pair.SubjectType, (object)null);
                    }
                }
            }

            mXmlNodeFromSaveData = xmlNode;
        }

        /// <summary>
        /// Loads from a CircumstanceData record. Unlike the XML path, this path supplies a
        /// count-text function name and maps CompletionConditionId to mCircumstanceId.
        /// </summary>
        public override void SetupCircumstance(CircumstanceData data, DynamicChallenge parent)
        {

            mInputNumber = (UInt32)data.InputNumber;
            mNecessaryCompletions = (UInt32)data.NecessaryCompletions;
            mCallCheckFunctionOnTarget = data.CallCheckFunctionOnTarget;
            mIsSocialPrimitive = data.IsSocialPrimitive;
            mSocialName = data.SocialName;
            mSatisfiableByThirdParty = data.IsSatisfiableByThirdParty;
            mTriggerEvent = data.TriggerEvent;
            mCircumstanceId = data.CompletionConditionId;
            mParent = parent;

            SetDelegates(data.CheckFunctionName, data.FeedbackFunctionName, data.CountFunctionName, data.StartFunctionName);

            for (int i = 0; i < data.ChallengeSubjects.Length; ++i)
            {
                SubjectValuePair pair = data.ChallengeSubjects[i];
                // A None subject is created without input even if the record carries values.
                if (pair.SubjectType == ChallengeSubjectType.None)
                {
                    CreateSubject(pair.SubjectType, (object)null);
                }
                else if (pair.EnumNames.Length > 0)
                {
                    CreateSubject(pair.SubjectType, pair.EnumNames);
                }
                else if (pair.UlongValues.Length > 0)
                {
                    CreateSubject(pair.SubjectType, pair.UlongValues);
                }
                else if (pair.StringValues.Length > 0)
                {
                    CreateSubject(pair.SubjectType, pair.StringValues);
                }
                else
                {
                    CreateSubject(pair.SubjectType, (object)null);
                }
            }

            mTriggerEvent = data.TriggerEvent;
        }

        /// <summary>
        /// Parses one saved ChallengeNodeSubject element. SubjectType and Index are required, and
        /// each missing or empty list becomes an empty array. For example, an element holding only
        /// EnumNames yields empty value and key arrays alongside the names.
        /// </summary>
        private SubjectValuePair ParseSubjectPairData(XmlNode subjectNode, out int index)
        {
            ChallengeSubjectType subjectType = (ChallengeSubjectType)Enum.Parse(typeof(ChallengeSubjectType), subjectNode["SubjectType"].InnerText);
            index = Int32.Parse(subjectNode["Index"].InnerText);

            List<ulong> values = new List<ulong>();
            List<string> akv = new List<string>();
            List<string> names = new List<string>();

            XmlNode enumValues = subjectNode["EnumValues"];

            if (enumValues != null && enumValues.ChildNodes != null)
            {
                foreach (XmlNode aValue in enumValues.ChildNodes)
                {
                    values.Add(ulong.Parse(aValue.InnerText));
                }
            }

            XmlNode enumNames = subjectNode["EnumNames"];

            if (enumNames != null && enumNames.ChildNodes != null)
            {
                foreach (XmlNode aValue in enumNames.ChildNodes)
                {
                    names.Add(aValue.InnerText);
                }
            }

            XmlNode keyValues = subjectNode["KeyValues"];

            if (keyValues != null && keyValues.ChildNodes != null)
            {
                foreach (XmlNode aName in keyValues.ChildNodes)
                {
                    akv.Add(aName.InnerText);
                }
            }

            // The arguments are passed as values, key strings, names, which is a different order
            // from the element order Save writes.
            return new SubjectValuePair(subjectType, values.ToArray(), akv.ToArray(), names.ToArray());
        }

        /// <summary>
        /// Call this after SetupCircumstance, because the listener is registered for whatever
        /// mTriggerEvent holds at this moment. The returned listener is kept for DisposeListener.
        /// </summary>
        public override void SetupListener()
        {
            mEventListener = EventTracker.AddListener(mTriggerEvent, EnqueueEventInfoInParent);
        }

        /// <summary>
        /// Prefixes the base description with the class name for debug output.
        /// </summary>
        public override string ToString()
        {
            return "DynamicChallengeLeafCircumstance" + base.ToString();
        }
    }
}
