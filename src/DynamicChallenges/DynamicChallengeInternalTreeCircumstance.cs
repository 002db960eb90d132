/*
 * Combines two child circumstances into one condition with And, Or or Then, so that challenge
 * conditions form a binary expression tree. Each lifecycle call (node creation, listener setup,
 * household change, reset, save, dispose) goes to both children before this node does its own
 * work. For Then, a map records per id whether the left side has been met, and an event listener
 * resets the right child the first time the left side completes, so only right-side progress made
 * after that counts. One of the SetupCircumstance overloads must run before any other call,
 * because the other methods use the children and parent without null checks.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.DynamicChallenges
{
    public class DynamicChallengeInternalTreeCircumstance : DynamicChallengeCircumstance
    {
        #region Types
        /// <summary>
        /// Only the first three values are evaluated; any other value, OPCount included, makes
        /// HasBeenFulfilled throw NotImplementedException.
        /// </summary>
        public enum OperationType { AndOP, OrOP, ThenOP, OPCount }

        /// <summary>
        /// Flags lets SearchBoth (value 3) carry both bits, which TreeContainsCircumstance tests
        /// separately.
        /// </summary>
        [System.Flags]
        public enum TreeSearchOptions
        {
            SearchLeft = 1,
            SearchRight = 2,

            SearchBoth = SearchLeft | SearchRight
        }

        #endregion

        public DynamicChallengeCircumstance LeftChild { get { return mLeftChildCircumstance; } }
        public DynamicChallengeCircumstance RightChild { get { return mRightChildCircumstance; } }
        public OperationType Operation { get { return mOperation; } }

        public DynamicChallengeInternalTreeCircumstance()
        {
            // Tree nodes carry the Expression scope; how the Then map is keyed depends on the
            // owning challenge's scope, read through mParent.
            mChallengeScope = DynamicChallenge.DynamicChallengeScope.Expression;
        }

        #region DynamicChallengeCircumstance Overrides
        /// <summary>
        /// Child nodes are torn down before DisposeMembers drops the child references; the listener
        /// that SetupListener added for Then is removed last.
        /// </summary>
        public override void Dispose()
        {
            DisposeNodes();
            DisposeMembers();

            if ((EventTracker.Instance != null) && (mEventListener != null))
            {
                EventTracker.RemoveListener(mEventListener);
            }
        }

        /// <summary>
        /// Disposes both children and breaks the links to them, to the Then map and to the parent,
        /// so the node cannot be used afterwards.
        /// </summary>
        protected void DisposeMembers()
        {
            mLeftChildCircumstance.Dispose();
            mRightChildCircumstance.Dispose();
            mLeftChildCircumstance = null;
            mRightChildCircumstance = null;

            if (mLhsFulfillment != null)
            {
                mLhsFulfillment.Clear();
                mLhsFulfillment = null;
            }

            mParent = null;
        }

        public override void DisposeNodes()
        {
            mLeftChildCircumstance.DisposeNodes();
            mRightChildCircumstance.DisposeNodes();
        }

        /// <summary>
        /// Unlike Dispose, this keeps the children and parent and only drops the Then map and
        /// listener, which CreateNodes and SetupListener can build again.
        /// </summary>
        public override void DisposeInGameParts()
        {
            mLeftChildCircumstance.DisposeInGameParts();
            mRightChildCircumstance.DisposeInGameParts();
            if (mLhsFulfillment != null)
            {
                mLhsFulfillment.Clear();
                mLhsFulfillment = null;
            }

            if ((EventTracker.Instance != null) && (mEventListener != null))
            {
                EventTracker.RemoveListener(mEventListener);
            }
        }

        /// <summary>
        /// Then is evaluated exactly like And; order is enforced only by ResetRhsIfNeeded clearing
        /// the right child when the left side first completes. Example: left true, right false
        /// gives false under Then and true under Or.
        /// </summary>
        public override bool HasBeenFulfilled(ulong simId)
        {
            if ((mLeftChildCircumstance == null) || (mRightChildCircumstance == null))
            {
                throw new NullReferenceException("single challenge circumstance child found during HasBeenFulfilled");
            }

            bool fulfilled = false;

            switch (mOperation)
            {
                case OperationType.AndOP:
                case OperationType.ThenOP:
                    fulfilled = mLeftChildCircumstance.HasBeenFulfilled(simId) && mRightChildCircumstance.HasBeenFulfilled(simId);
                    break;

                case OperationType.OrOP:
                    fulfilled = mLeftChildCircumstance.HasBeenFulfilled(simId) || mRightChildCircumstance.HasBeenFulfilled(simId);
                    break;

                default:
                    throw new NotImplementedException("operation in challenge circumstance not implemented");
            }

            return fulfilled;
        }

        public override void HouseholdChanged()
        {
            mLeftChildCircumstance.HouseholdChanged();
            mRightChildCircumstance.HouseholdChanged();

            // The map is only rebuilt for Then nodes that already have one, and only while a
            // selected sim with a household exists.
            if ((mOperation == OperationType.ThenOP) && (mLhsFulfillment != null) && (PlumbBob.SelectedActor != null) && (PlumbBob.SelectedActor.Household != null))
            {
                Dictionary<ulong, bool> lhsOldFulfillment = mLhsFulfillment;
                mLhsFulfillment = new Dictionary<ulong, bool>();
                // In Sim scope, sims still in the active household keep their flag, new sims start
                // false, and ids of sims no longer present are dropped.
                if (mParent.ChallengeScope == DynamicChallenge.DynamicChallengeScope.Sim)
                {
                    if (Household.ActiveHousehold.Sims != null)
                    {
                        foreach (Sim sim in Household.ActiveHousehold.Sims)
                        {
                            ulong simId = sim.SimDescription.SimDescriptionId;
                            if (lhsOldFulfillment.ContainsKey(simId))
                            {
                                mLhsFulfillment[simId] = lhsOldFulfillment[simId];
                            }
                            else
                            {
                                mLhsFulfillment[simId] = false;
                            }
                        }
                    }
                }
                else if (mParent.ChallengeScope == DynamicChallenge.DynamicChallengeScope.Household)
                {
                    // In Household scope the map ends up with a single false entry keyed by the
                    // new active household's id.
                    mLhsFulfillment[Household.ActiveHousehold.HouseholdId] = false;
                }
            }
        }

        public override void PlayerLeftGame()
        {
            mLeftChildCircumstance.PlayerLeftGame();
            mRightChildCircumstance.PlayerLeftGame();
        }

        public override void Reset(ulong simID)
        {
            mLeftChildCircumstance.Reset(simID);
            mRightChildCircumstance.Reset(simID);

            // An id of 0 clears every entry, which also covers Player scope since its only key is
            // 0. Any other id is set false, and is added if it was not in the map.
            if (mOperation == OperationType.ThenOP)
            {
                if (simID == 0)
                {
                    // Keys are copied first because assigning through the indexer while
                    // enumerating the dictionary's own key collection would break the enumeration.
                    List<ulong> keys = new List<ulong>(mLhsFulfillment.Keys);
                    foreach (ulong simKey in keys)
                    {
                        mLhsFulfillment[simKey] = false;
                    }
                }
                else
                {
                    mLhsFulfillment[simID] = false;
                }
            }
        }

        public override void CreateNodes(List<Sim> sims)
        {
            // Children are created first so that CheckLhsFulfillment below queries left children
            // that are already initialized.
            mLeftChildCircumstance.CreateNodes(sims);
            mRightChildCircumstance.CreateNodes(sims);

            if (mOperation == OperationType.ThenOP)
            {
                mLhsFulfillment = new Dictionary<ulong, bool>();
                switch (mParent.ChallengeScope)
                {
                    case DynamicChallenge.DynamicChallengeScope.Household:
                        // Household scope leaves the map empty here; HouseholdChanged later adds
                        // the active household's id.
                        break;

                    case DynamicChallenge.DynamicChallengeScope.Player:
                        // use simid zero because there is no active household or simid
                        mLhsFulfillment[0] = false;
                        CheckLhsFulfillment();
                        break;

                    case DynamicChallenge.DynamicChallengeScope.Sim:
                        foreach (Sim sim in sims)
                        {
                            mLhsFulfillment[sim.SimDescription.SimDescriptionId] = false;
                        }
                        // Each entry is then set from the left child's current state, so left-side
                        // progress already met when the nodes are created counts at once.
                        CheckLhsFulfillment();
                        break;
                }
            }
        }

        public override void Save(CustomXmlWriter xmlWriter)
        {
            // Writes the type tag and operation name, then nests each child's own output inside
            // LeftChild and RightChild elements, which the XML overload of SetupCircumstance reads
            // back.
            xmlWriter.WriteElementString("CircumstanceType", "Tree");
            xmlWriter.WriteElementString("Operation", mOperation.ToString());
            xmlWriter.WriteStartElement("LeftChild");
            mLeftChildCircumstance.Save(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("RightChild");
            mRightChildCircumstance.Save(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override void SetupCircumstance(CircumstanceData data, DynamicChallenge parent)
        {
            mOperation = data.Operation;
            // Both children are built against the same owning challenge as this node.
            mLeftChildCircumstance = DynamicChallengeCircumstance.CreateCircumstanceFromData(data.Left, parent);
            mRightChildCircumstance = DynamicChallengeCircumstance.CreateCircumstanceFromData(data.Right, parent);
            mParent = parent;
        }

        public override void SetupCircumstance(System.Xml.XmlNode xmlNode, DynamicChallenge parent)
        {
            System.Xml.XmlElement opNode = xmlNode["Operation"];
            if (opNode != null)
            {
                // Enum.Parse throws if the text is not a member name. A missing Operation element
                // leaves mOperation at its default, AndOP.
                mOperation = (OperationType)Enum.Parse(typeof(OperationType), opNode.InnerText);
            }

            mLeftChildCircumstance = DynamicChallengeCircumstance.CreateCircumstanceFromXml(xmlNode["LeftChild"], parent);
            mRightChildCircumstance = DynamicChallengeCircumstance.CreateCircumstanceFromXml(xmlNode["RightChild"], parent);

            mParent = parent;
        }

        public override void SetupListener()
        {
            mLeftChildCircumstance.SetupListener();
            mRightChildCircumstance.SetupListener();
            // Only Then nodes listen for events; And and Or just pass setup on to their children.
            if (mOperation == OperationType.ThenOP)
            {
                mEventListener = EventTracker.AddListener(EventTypeId.kLhsCheckRequested,
                                                          new ProcessEventDelegate(ResetRhsIfNeeded));
            }
        }

        #endregion
        #region Private/Protected Methods
        /// <summary>
        /// For each id already in the map, records whether the left child is currently fulfilled;
        /// it never adds ids. It does nothing unless the node is Then and the map exists.
        /// </summary>
        protected void CheckLhsFulfillment()
        {
            if ((mOperation == OperationType.ThenOP) && (mLhsFulfillment != null))
            {
                List<ulong> simKeys = new List<ulong>(mLhsFulfillment.Keys);
                foreach (ulong simId in simKeys)
                {
                    mLhsFulfillment[simId] = mLeftChildCircumstance.HasBeenFulfilled(simId);
                }
            }
        }

        /// <summary>
        /// Handles fulfillment events. TryGetValue leaves the flag false for an unknown id. Only
        /// when the reported circumstance lies in the left subtree, the flag is still false, and
        /// the whole left side is now fulfilled is the right child reset and the flag set. Example
        /// for Then(A, B), id 5: B completes first, nothing happens; A completes, B is reset and
        /// the flag is set; B completes again, so HasBeenFulfilled(5) is true. Returning Keep
        /// leaves the listener registered.
        /// </summary>
        protected ListenerAction ResetRhsIfNeeded(Event e)
        {
            ListenerAction returnValue = ListenerAction.Keep;
            CircumstanceFulfilledEvent cfEvent = e as CircumstanceFulfilledEvent;
            bool lhsAlreadyFulfilled = false;
            mLhsFulfillment.TryGetValue(cfEvent.SimOrHouseholdId, out lhsAlreadyFulfilled);

            if ((cfEvent != null) && (!lhsAlreadyFulfilled) && TreeContainsCircumstance(cfEvent.Circumstance, TreeSearchOptions.SearchLeft))
            {
                if (mLeftChildCircumstance.HasBeenFulfilled(cfEvent.SimOrHouseholdId))
                {
                    mRightChildCircumstance.Reset(cfEvent.SimOrHouseholdId);
                    mLhsFulfillment[cfEvent.SimOrHouseholdId] = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Compares by reference. The options limit only which children of this node are searched;
        /// nested tree children are always searched on both sides, and leaf children are matched
        /// only directly.
        /// </summary>
        protected bool TreeContainsCircumstance(DynamicChallengeCircumstance toFind, TreeSearchOptions options)
        {
            bool containsCircumstance = false;
            bool searchLeft = (options & TreeSearchOptions.SearchLeft) != 0;
            bool searchRight = (options & TreeSearchOptions.SearchRight) != 0;

            if (this == toFind)
            {
                containsCircumstance = true;
            }

            if (!containsCircumstance)
            {
                if (searchLeft && (mLeftChildCircumstance != null))
                {
                    if (mLeftChildCircumstance == toFind)
                    {
                        containsCircumstance = true;
                    }
                    else if (mLeftChildCircumstance is DynamicChallengeInternalTreeCircumstance)
                    {
                        DynamicChallengeInternalTreeCircumstance leftTree = mLeftChildCircumstance as DynamicChallengeInternalTreeCircumstance;
                        containsCircumstance = leftTree.TreeContainsCircumstance(toFind, TreeSearchOptions.SearchBoth);
                    }
                }
            }

            if (!containsCircumstance)
            {
                if (searchRight && (mRightChildCircumstance != null))
                {
                    if (mRightChildCircumstance == toFind)
                    {
                        containsCircumstance = true;
                    }
                    else if (mRightChildCircumstance is DynamicChallengeInternalTreeCircumstance)
                    {
                        DynamicChallengeInternalTreeCircumstance rightTree = mRightChildCircumstance as DynamicChallengeInternalTreeCircumstance;
                        containsCircumstance = rightTree.TreeContainsCircumstance(toFind, TreeSearchOptions.SearchBoth);
                    }
                }
            }

            return containsCircumstance;
        }
        #endregion

        #region Private Constants, Data Members
        protected DynamicChallengeCircumstance mLeftChildCircumstance = null;
        protected DynamicChallengeCircumstance mRightChildCircumstance = null;
        protected OperationType mOperation;

        /// <summary>
        /// Maps a sim id, a household id, or 0 in Player scope to whether the left side has been
        /// met. Only Then nodes use it, and it stays null until CreateNodes runs.
        /// </summary>
        protected Dictionary<ulong, bool> mLhsFulfillment;
        #endregion
    }
}
