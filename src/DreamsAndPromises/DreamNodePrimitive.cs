/*
 * Holds the fixed definition of one wish primitive. That definition is its numeric id, the event
 * that triggers it, the kind of subject it takes, four delegate hooks (feedback, check, potential
 * start and count text), and display and availability data. Every value comes in through the
 * public constructor and is read back through getters. Only DnpVersion can be changed later. The
 * id is also the basis for the localization keys: the shared prefix, the id as eight lowercase hex
 * digits, and a suffix naming the text.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.DreamsAndPromises
{
	[Persistable (false)]
	public class DreamNodePrimitive
	{
		/// <summary>
		/// Prefix shared by all four localization key properties, so changing it moves every key
		/// this class builds.
		/// </summary>
		private const string localizationKey = "Gameplay/Dreams/";

		/// <summary>
		/// Numeric id of the primitive; IdAsHex and all the localization keys are derived from it.
		/// </summary>
		private uint mId;
		private InputSubjectType mSubjectType;
		private bool mAcceptsNumber;

		// From DB
		protected EventTypeId mTriggerEvent;			// EventTypeId enum value
		/// <summary>
		/// The four delegates are stored exactly as passed, with no null check, so callers of the
		/// matching properties may receive null.
		/// </summary>
		protected DreamsAndPromisesFeedbackFunctionDelegate mFeedbackFunction;
		protected DreamsAndPromisesCheckFunctionDelegate mCheckFunction;
		protected DreamsAndPromisesPotentialStartCheckFunctionDelegate mPotentialStartFunction;
		protected DreamsAndPromisesCountTextFunctionDelegate mCountTextFunction;
		
		// Other fields
		private string mName;		// Debug only (human readable name/ID)
		private string mCategory;
		private string mPrimaryIcon;
		private string mSecondaryIcon;
		private bool mIsSocialPrimitive;
		private bool mSatisfiableByThirdParty;
        private bool mIsValidInVacationWorld;
        private double mDnPversion;
		
        // Added for supporting tree-level availability
		private CASAGSAvailabilityFlags mAvailabilityFlags;
		/// <summary>
		/// Read back through RequiredProductVersions.
		/// </summary>
		private ProductVersion mRequiredProductVersions;

		/// <summary>
		/// Starts as an empty string so that an instance built by the private constructor does not
		/// return null from GroupName; the public constructor overwrites it with whatever groupname
		/// is passed, null included.
		/// </summary>
		private string mGroupName = string.Empty;

		/// <summary>
		/// Copies each argument into its field with no validation or defaults. Note that eventId,
		/// not the first argument, becomes the trigger event, and val becomes the id.
		/// </summary>
		public DreamNodePrimitive (uint val,
									EventTypeId eventId, InputSubjectType subjectType,
									bool acceptsNumber,
									DreamsAndPromisesFeedbackFunctionDelegate feedbackFunction,
									DreamsAndPromisesCheckFunctionDelegate checkFunction,
									DreamsAndPromisesPotentialStartCheckFunctionDelegate potentialStartFunction,
									DreamsAndPromisesCountTextFunctionDelegate countTextFunction,
									string name, string category, string primaryIcon, string secondaryIcon,
									bool isSocialPrimitive, bool satisfiableByThirdParty, bool isValidInVacationWorld,
									CASAGSAvailabilityFlags availabilityFlag, ProductVersion version,
                                    double dnpversion,
									string groupname)
		{
			mId							= val;
			mSubjectType				= subjectType;
			mAcceptsNumber				= acceptsNumber;

			mTriggerEvent				= eventId;
			mFeedbackFunction			= feedbackFunction;
			mCheckFunction				= checkFunction;
			mPotentialStartFunction		= potentialStartFunction;
			mCountTextFunction			= countTextFunction;

			mName = name;
			mCategory = category;
			mPrimaryIcon = primaryIcon;
			mSecondaryIcon = secondaryIcon;
			mIsSocialPrimitive = isSocialPrimitive;
			mSatisfiableByThirdParty = satisfiableByThirdParty;
            mIsValidInVacationWorld = isValidInVacationWorld;
			mAvailabilityFlags = availabilityFlag;
			mRequiredProductVersions = version;
            mDnPversion = dnpversion;
			mGroupName	= groupname;
		}

		/// <summary>
		/// Leaves every field at its default value except mGroupName, which keeps its initializer.
		/// </summary>
		private DreamNodePrimitive()
		{}

		#region Properties

		public uint Id
		{  get { return mId; }  }

		public EventTypeId TriggerEvent
		{  get { return mTriggerEvent;  }  }

		public DreamsAndPromisesFeedbackFunctionDelegate FeedbackFunction
		{  get { return mFeedbackFunction;  }  }

		public DreamsAndPromisesCheckFunctionDelegate CheckFunction
		{  get { return mCheckFunction;  }  }

		public DreamsAndPromisesPotentialStartCheckFunctionDelegate PotentialStartFunction
		{  get { return mPotentialStartFunction; }  }

		public DreamsAndPromisesCountTextFunctionDelegate CountTextFunction
		{  get { return mCountTextFunction;  }  }

		public InputSubjectType SubjectType
		{  get { return mSubjectType;  }  }

		public bool AcceptsNumber
		{  get { return mAcceptsNumber;  }  }

		// Human-readable name of this primitive
		public string IdAsHex
		{  get {  return string.Format("{0:x8}", Id);  }  }

		public string DescriptionKey
		{
			// For Id 0x1A2B, IdAsHex gives "00001a2b", so this returns
			// "Gameplay/Dreams/00001a2b:Description"; the name keys differ only in the suffix.
			get { return localizationKey + IdAsHex + ":Description"; }
		}

		public string MaleNameKey
		{
			get { return localizationKey + IdAsHex + ":MaleName"; }
		}

		public string FemaleNameKey
		{
			get { return localizationKey + IdAsHex + ":FemaleName"; }
		}

		public string GenericNameKey
		{
			get { return localizationKey + IdAsHex + ":GenericName"; }
		}

		public string Name
		{  get { return mName;  }  }

		public string CategoryType
		{  get { return mCategory; 	}  }

		public string PrimaryIcon
		{  get { return mPrimaryIcon;  }  }

		public string SecondaryIcon
		{  get { return mSecondaryIcon;  }  }

		public bool IsSocialPrimitive
		{  get { return mIsSocialPrimitive;  }  }

		public bool IsSatisfiableByThirdParty
		{  get { return mSatisfiableByThirdParty;  }  }

        public bool IsValidInVacationWorld
        { get { return mIsValidInVacationWorld; } }

		// the nominal availability of the dn&p in the given specie
		public CASAGSAvailabilityFlags AvailabilityFlags
		{  get { return mAvailabilityFlags;  }  }

        // the Sims3 product versions that this dream is available in
		public ProductVersion RequiredProductVersions
		{  get { return mRequiredProductVersions;  }  }

        /// <summary>
        /// The only property with a setter, so this version value can differ from the one passed to
        /// the constructor.
        /// </summary>
        public double DnpVersion
        { get { return mDnPversion; } set { mDnPversion = value; } }

		public string GroupName
		{
			get { return mGroupName; }
		}

		#endregion

		#region Types

		// The order of these enums is important

		public enum InputSubjectType : byte
		{
			/// <summary>
			/// Values after None are implicit, counting up by one: Career is 1 and DreamTheme is
			/// 27. Inserting a member anywhere but the end shifts the byte value of every member
			/// after it.
			/// </summary>
			None = 0,
			Career,
			Fish,
			Harvestable,
			Meal,
			Object,
			ObjectCategory,
			Plantable,
			Skill,
			Sim,
			PhotoSubject,
			Pet,
			SimOrPet,
			Trick,
			Song,
			JobType,
			AlchemyObject,
			MagicFateBallQuestion,
			OccultType,
			GemCutObject,
            Quality,
			ImprovedProtestType,
			Soda,
			CandyBar,
			OutOfWorldSim,	//sim-like subject that cannot exist in the tray.  Right now, that means they can only be Servos
			TraitChip,
			TimeStatue,
			DreamTheme
		};

		#endregion
	}

}
