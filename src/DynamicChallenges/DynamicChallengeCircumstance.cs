/*
 * Abstract base for challenge circumstances, plus two factories that build the right concrete
 * subclass either from an XML node or from compiled CircumstanceData. Subclasses supply setup,
 * listener registration, fulfillment checks, reset, saving and disposal. The base holds the shared
 * input number, required completion count, id, scope, parent challenge and listener. Each factory
 * picks a subclass and then calls the matching SetupCircumstance overload. The data path also
 * assigns mParent after setup.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Xml;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.DynamicChallenges
{
    public abstract class DynamicChallengeCircumstance
    {
        /// <summary>
        /// Format string with four slots: {0} challenge name, {1} what attempted the creation, {2}
        /// the delegate name, {3} the circumstance id.
        /// </summary>
        protected const string kDelegateFailureAssertString =
            "Dynamic Challenge Construction failed:\n\n" +
            "\tThe challenge \"{0}\" contains one or more unimplemented delegates.\n" +
            "{1} attempted to create delegate {2} \n" +
            "\tCircumstanceID: {3}\n\n" +
            "Please include a screenshot of this information in the bug report.";

        protected uint mInputNumber;
        /// <summary>
        /// Defaults to 1, so one fulfillment completes the circumstance unless a subclass changes
        /// it.
        /// </summary>
        protected uint mNecessaryCompletions = 1;

        protected uint mCircumstanceId;
        protected DynamicChallenge.DynamicChallengeScope mChallengeScope;
        protected DynamicChallenge mParent;

        protected EventListener mEventListener;
        protected XmlNode mXmlNodeFromSaveData;

        public uint InputNumber
        {
            get
            {
                return mInputNumber;
            }
        }

        public abstract void DisposeInGameParts();
        public abstract void DisposeNodes();
        public abstract bool HasBeenFulfilled(ulong simId);
        public abstract void PlayerLeftGame();
        public abstract void Reset (ulong simID);
        public abstract void Save(CustomXmlWriter xmlWriter);
        public abstract void SetupCircumstance(CircumstanceData data, DynamicChallenge parent);
        // Generates circumstance with all its data from xml-file (load from ressources)
        public abstract void SetupCircumstance(XmlNode xmlNode, DynamicChallenge parent);
        public abstract void SetupListener();
       
        #region Properties

        public uint NecessaryCompletions
        {
            get { return mNecessaryCompletions; }
        }

        /// <summary>
        /// The base reports kEventNone; subclasses that react to an event override this to name it.
        /// </summary>
        public virtual EventTypeId TriggerEvent
        {
            get { return EventTypeId.kEventNone; }
        }

        public uint CircumstanceId
        {
            get { return mCircumstanceId; }
        }

        #endregion

        /// <summary>
        /// Only drops the parent reference; an override that skips the base call leaves mParent
        /// set.
        /// </summary>
        public virtual void Dispose()
        {
            mParent = null;
        }

        public virtual void CreateNodes(List<Sim> sims)
        { }

        public virtual void CreateNodes(XmlNode xmlNode)
        { }

        /// <summary>
        /// The base has no completer and returns an empty string; subclasses override it to name
        /// one.
        /// </summary>
        public virtual string GetCompleterName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Static, so it is shared by every circumstance and starts out empty.
        /// </summary>
        public static string sCompiledDelegateFailures = string.Empty;

        protected DynamicChallengeCircumstance()
        {
        }

        // Instanciating a Circumstance-Object by its real type (!=abstract circumstanceclass)
        public static DynamicChallengeCircumstance CreateCircumstanceFromXml(XmlNode xmlNode, DynamicChallenge parent)
        {   
            // A null node yields null before any type lookup or setup runs.
            if (xmlNode == null)
                return null;

            string circumstanceType; 
            DynamicChallengeCircumstance newCircumstance = null;
            
            // Get the circumstance type from xml-file
            circumstanceType = xmlNode["CircumstanceType"].InnerText;
            // Type names are matched exactly and case-sensitively. "Tree" builds an internal node,
            // while any unrecognized name, such as "Lot", leaves newCircumstance null and the
            // method returns null without setup.
            if ( circumstanceType.Equals("Tree") )
            {
                newCircumstance = new DynamicChallengeInternalTreeCircumstance();
            }
            else if ( circumstanceType.Equals("Sim") )
            {
                newCircumstance = new DynamicChallengeSimCircumstance();
            }
            else if ( circumstanceType.Equals("Household") )
            {
                newCircumstance = new DynamicChallengeHouseholdCircumstance();
            }
            else if ( circumstanceType.Equals("Player") )
            {
                newCircumstance = new DynamicChallengePlayerCircumstance();
            }

            // Setup runs only for a recognized type, using the XML overload; this path does not
            // assign mParent here.
            if ( newCircumstance != null )
            {
                newCircumstance.SetupCircumstance(xmlNode, parent);
            }

            return newCircumstance;
        }

        // Generate circumstance of correct type from Circumstance-data (compiled from the circumstance-GUI)
        public static DynamicChallengeCircumstance CreateCircumstanceFromData(CircumstanceData data, DynamicChallenge parent)
        {
            DynamicChallengeCircumstance newCircumstance;
                                                                                        
            // Is this a circumstance tree leaf (circumstance) or node ( down to 2 sub-circumstances)?
            if (data.Right == null && data.Left == null)
            {   // is a leaf: instantiate the correct circumstance class:
                // For a leaf, the class comes from the owner's challenge scope, not from the data
                // itself. For example, Household scope gives
                // DynamicChallengeHouseholdCircumstance. Any other scope returns null before setup
                // or parent assignment.
                switch (data.Owner.ChallengeScope)
                {
                    case DynamicChallenge.DynamicChallengeScope.Sim:
                        newCircumstance = new DynamicChallengeSimCircumstance();
                        break;

                    case DynamicChallenge.DynamicChallengeScope.Household:
                        newCircumstance = new DynamicChallengeHouseholdCircumstance();
                        break;
                       
                    case DynamicChallenge.DynamicChallengeScope.Player:
                        newCircumstance = new DynamicChallengePlayerCircumstance();
                        break;

                    default:
                        return null;
                }
                newCircumstance.SetupCircumstance(data, parent);
            }
            else
            {   // it is a circumstance node (with 2 sub-circumstances to OR): instantiate internal-node circumstance class 
                // Any data with at least one child, even with the other child null, becomes an
                // internal tree node.
                newCircumstance = new DynamicChallengeInternalTreeCircumstance();
                newCircumstance.SetupCircumstance(data, parent);
            }

            // Assigned after SetupCircumstance, so during setup mParent holds only what the
            // subclass stored itself; setup must use the parent argument.
            newCircumstance.mParent = parent;
            return newCircumstance;
        }

        /// <summary>
        /// The default does nothing; subclasses override it to react to household changes.
        /// </summary>
        public virtual void HouseholdChanged()
        { }
    }
}
