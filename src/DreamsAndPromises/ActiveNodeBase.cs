/*
 * Defines the abstract base for active dream and promise nodes and the NodeSubject value type that
 * says what a node is about: a Sim, an object, an enum value or a string key. NodeSubject
 * instances pass through a static table that returns one shared instance for each equal subject,
 * so equality and hashing depend on the subject type. Subjects can be written to and read from
 * property streams, and for Sims they keep a snapshot of the name so a name can be shown when no
 * description can be found. ActiveNodeBase keeps its boolean state in one byte of bit flags and
 * looks up its node instance through the manager by instance id and tree owner id. After loading,
 * PersistPostLoad rebinds that instance before other code uses it.
 */
using System;
using System.Collections.Generic;

using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.CAS;

using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.TimeTravel;


using DreamInternal = Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesManager;

namespace Sims3.Gameplay.DreamsAndPromises
{
	/// <summary>
	/// Persisted base for every active node. Derived classes supply the tree logic through the
	/// abstract members and use the protected flag helpers to store their state.
	/// </summary>
	[Persistable]
	public abstract class ActiveNodeBase : IPersistPostLoad
	{
		/// <summary>
		/// Bit values for debug completion. kStartNode and kGeneral use the same bits as
		/// DebugCompleteReasonsStartNode and DebugCompleteReasonsGeneral in FlagField.
		/// </summary>
		public enum DebugCompleteReasons : byte
		{
			kNone = 0,
			kStartNode = 1,
			kGeneral = 2,
			kNoDecay = 4
		}

		/// <summary>
		/// Shared by every node. It starts at 1, so a HistoryId of 0 always means "not yet
		/// assigned".
		/// </summary>
		public static uint sInstanceCounter = 1;
		/// <summary>
		/// Not saved, so after a load each node gets a new HistoryId the first time it is read.
		/// </summary>
		[Persistable(false)]
		uint mHistoryId;

		protected Sim mOwner;
		/// <summary>
		/// Together with mNodeInstanceTreeOwnerId, this is the key GetNodeInstance passes to the
		/// manager to find the node's instance.
		/// </summary>
		protected uint mNodeInstanceId;
		protected ulong mNodeInstanceTreeOwnerId;

		/// <summary>
		/// Holds IsOneOffNode, WasKilled and the other booleans in one byte. Read and write it only
		/// through the flag helpers below.
		/// </summary>
		private FlagField mFlags;

		/// <summary>
		/// Starts as the shared empty subject that the parameterless NodeSubject.Create returns, so
		/// Subject is never null for a new node.
		/// </summary>
		protected ActiveNodeBase.NodeSubject mNodeSubject = ActiveNodeBase.NodeSubject.Create();

		[Flags]
		protected enum FlagField : byte
		{
			None                                   = 0x00,
			DebugCompleteReasonsStartNode          = 0x01,
			DebugCompleteReasonsGeneral            = 0x02,
			/// <summary>
			/// Covers both debug completion bits (0x01 | 0x02) so they can be cleared or tested
			/// together.
			/// </summary>
			DebugCompleteReasonsMask               = 0x03,
			IsOneOffNode                           = 0x04,
			WasKilled                              = 0x08,
			HasTriggered                           = 0x10,
			WasPromisedAndBroken                   = 0x10,
			Promised                               = 0x20,
			IsHelperDream                          = 0x40
		}

		/// <summary>
		/// Handles the serialization and hashing/canonicalizing of the node subject. It also handles caching of different data
		/// so we can get names without actually loading the sim for example (although said name won't be up to date.)
		/// </summary>
		[Persistable]
		public class NodeSubject
		{
			/// <summary>
			/// Returns a canonicalized version of a dreamnodesubject. This avoids duplicating the same mindscapenodesubject object for
			/// every node subject.
			/// </summary>
			public static NodeSubject GetCanonicalNodeSubject(NodeSubject subject)
			{
				// The lookup uses operator== and GetHashCode, so an equal subject built elsewhere
				// finds the instance stored first.
				NodeSubject canonical;
				if (sNodeSubjects.TryGetValue(subject, out canonical))
				{
					return canonical;
				}
				else
				{
					// The first subject seen for a value becomes the canonical one. Later equal
					// subjects are dropped and callers get this one back.
					sNodeSubjects[subject] = subject;
					return subject;
				}
			}

			public static bool operator==(NodeSubject node1, NodeSubject node2)
			{
				// Same reference, or both null, counts as equal before any field is read.
				if (ReferenceEquals(node1, node2))
				{
					return true;
				}

				// Subjects of different types are never equal, even when their stored values
				// match.
				if (((object)node1 != null) && ((object)node2 != null) && (node1.mType == node2.mType))
				{
					// Each type compares only the field that carries its value. Two Skill subjects
					// with the same mEnumValue are equal even if other fields differ. Types not
					// listed here fall through to false.
					switch (node1.mType)
					{
						case DreamNodePrimitive.InputSubjectType.None:
							return true;

						case DreamNodePrimitive.InputSubjectType.Sim:
						case DreamNodePrimitive.InputSubjectType.Pet:
						case DreamNodePrimitive.InputSubjectType.SimOrPet:
						case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
							return node1.mSimDescriptionId == node2.mSimDescriptionId;

						case DreamNodePrimitive.InputSubjectType.Object:
							return node1.mObjectId == node2.mObjectId;

						case DreamNodePrimitive.InputSubjectType.Career:
						case DreamNodePrimitive.InputSubjectType.Fish:
						case DreamNodePrimitive.InputSubjectType.Skill:
						case DreamNodePrimitive.InputSubjectType.Trick:
						case DreamNodePrimitive.InputSubjectType.Song:
						case DreamNodePrimitive.InputSubjectType.JobType:
						case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
						case DreamNodePrimitive.InputSubjectType.OccultType:
						case DreamNodePrimitive.InputSubjectType.Quality:
						case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
						case DreamNodePrimitive.InputSubjectType.Soda:
						case DreamNodePrimitive.InputSubjectType.CandyBar:
						case DreamNodePrimitive.InputSubjectType.TraitChip:
						case DreamNodePrimitive.InputSubjectType.TimeStatue:
							return node1.mEnumValue == node2.mEnumValue;

						case DreamNodePrimitive.InputSubjectType.Harvestable:
						case DreamNodePrimitive.InputSubjectType.Meal:
						case DreamNodePrimitive.InputSubjectType.ObjectCategory:
						case DreamNodePrimitive.InputSubjectType.Plantable:
						case DreamNodePrimitive.InputSubjectType.AlchemyObject:
						case DreamNodePrimitive.InputSubjectType.GemCutObject:
						case DreamNodePrimitive.InputSubjectType.DreamTheme:
							return node1.mKeyValue == node2.mKeyValue;
					}
				}
				return false;
			}

			public static bool operator!=(NodeSubject node1, NodeSubject node2)
			{
				return !(node1 == node2);
			}

			public override bool Equals(object obj)
			{
				return (this == (obj as NodeSubject));
			}

			/// <summary>
			/// Hashes the same single field per type that operator== compares, so equal subjects
			/// land in the same Dictionary bucket.
			/// </summary>
			public override int GetHashCode()
			{
				switch (mType)
				{
					case DreamNodePrimitive.InputSubjectType.None:
						return 0;

					case DreamNodePrimitive.InputSubjectType.Sim:
					case DreamNodePrimitive.InputSubjectType.Pet:
					case DreamNodePrimitive.InputSubjectType.SimOrPet:
					case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						return mSimDescriptionId.GetHashCode();

					case DreamNodePrimitive.InputSubjectType.Object:
						return mObjectId.GetHashCode();

					case DreamNodePrimitive.InputSubjectType.Career:
					case DreamNodePrimitive.InputSubjectType.Fish:
					case DreamNodePrimitive.InputSubjectType.Skill:
					case DreamNodePrimitive.InputSubjectType.Trick:
					case DreamNodePrimitive.InputSubjectType.Song:
					case DreamNodePrimitive.InputSubjectType.JobType:
					case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
					case DreamNodePrimitive.InputSubjectType.OccultType:
					case DreamNodePrimitive.InputSubjectType.Quality:
					case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
					case DreamNodePrimitive.InputSubjectType.Soda:
					case DreamNodePrimitive.InputSubjectType.CandyBar:
					case DreamNodePrimitive.InputSubjectType.TraitChip:
					case DreamNodePrimitive.InputSubjectType.TimeStatue:
						return mEnumValue.GetHashCode();

					case DreamNodePrimitive.InputSubjectType.Harvestable:
					case DreamNodePrimitive.InputSubjectType.Meal:
					case DreamNodePrimitive.InputSubjectType.ObjectCategory:
					case DreamNodePrimitive.InputSubjectType.Plantable:
					case DreamNodePrimitive.InputSubjectType.AlchemyObject:
					case DreamNodePrimitive.InputSubjectType.GemCutObject:
					case DreamNodePrimitive.InputSubjectType.DreamTheme:
						return mKeyValue.GetHashCode();
				}
				// Types without a value field use the reference hash, which matches operator==
				// treating such subjects as equal only when they are the same instance.
				return base.GetHashCode();
			}

			/// <summary>
			/// Property keys used to tag each value in the export stream. ImportContent must read
			/// with the same keys.
			/// </summary>
			const uint kSubjectTypeVersion = 0x087F716A;
			const uint kSubjectTypeKey     = 0x087F716B;
			const uint kEnumValueKey       = 0x087F76AD;
			const uint kStringValueKey     = 0x087F795F;
			const uint kSimValueKey        = 0x087F7963;
			const uint kObjectValueKey     = 0x087F7966;

			/// <summary>
			/// Written as the stream version. ImportContent treats version 0 as the older layout
			/// where the type was stored as a 32-bit value.
			/// </summary>
			const uint kCurrentVersion     = 1;

			/// <summary>
			/// Canonical table, keyed and valued by the same instance. PruneCache removes Sim and
			/// object entries from it.
			/// </summary>
			private static Dictionary<NodeSubject, NodeSubject> sNodeSubjects = new Dictionary<NodeSubject, NodeSubject>();

			public DreamNodePrimitive.InputSubjectType mType;
			public ObjectGuid mObjectId = ObjectGuid.InvalidObjectGuid;
			public ulong mSimDescriptionId;

			/// <summary>
			/// Not saved. It is filled lazily by the SimDescription getter.
			/// </summary>
			[Persistable(false)]
			private IMiniSimDescription mMiniSimDescriptionCache;

			// instances will go away, we need a name even if the node is at a state we cant load the sim description at the time.
			private NodeSubjectNameProxy mNameProxyCache;

			/// <summary>
			/// Carries the value for string-keyed types such as Meal, Plantable or DreamTheme.
			/// </summary>
			private string mKeyValue;

			/// <summary>
			/// Carries the value for enum-backed types such as Skill, Career or Fish.
			/// </summary>
			private ulong mEnumValue;

			/// <summary>
			/// Shared subject of type None. The parameterless Create returns it, and the static
			/// constructor places it in the canonical table.
			/// </summary>
			private static NodeSubject NoSubject;

			static NodeSubject()
			{
				NoSubject = new NodeSubject();
				NoSubject.Reset();
				sNodeSubjects[NoSubject] = NoSubject;
			}
			/// <summary>
			/// Purges sim and object specific cached data (only applicable for some Sims and objects)
			/// </summary>
			public static void PruneCache()
			{
				// Copies the keys first, because removing entries from a Dictionary while
				// enumerating it would throw.
				List<NodeSubject> allKeys = new List<NodeSubject>(sNodeSubjects.Keys);
				foreach (NodeSubject subject in allKeys) {
					switch (subject.mType) {
						case DreamNodePrimitive.InputSubjectType.Sim:
						case DreamNodePrimitive.InputSubjectType.Pet:
						case DreamNodePrimitive.InputSubjectType.SimOrPet:
						case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						case DreamNodePrimitive.InputSubjectType.Object:
							// Only Sim, pet and object subjects are dropped. Enum and string
							// subjects stay canonical. Nodes that already hold a dropped instance
							// keep it, but a later Create makes a new canonical one.
							sNodeSubjects.Remove(subject);
							break;
					}
				}
			}

			private NodeSubject()
			{
			}

			public static NodeSubject Create()
			{
				// Returns the shared None subject, not a new instance. Callers must not change it.
				return NoSubject;
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, Sim s)
			{
				return Create( type, s.SimDescription );
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, Sims3.SimIFace.Enums.ImprovedProtestSituationType situation) {

				// This overload returns the new subject as is, without passing it through
				// GetCanonicalNodeSubject.
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				newSubject.mType = type;
				newSubject.EnumValue = (ulong)situation;
				return newSubject;
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, IMiniSimDescription s)
			{
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				newSubject.mType = type;
				newSubject.mSimDescriptionId = s.SimDescriptionId;
				// Takes the name snapshot right away, while the description can still be resolved,
				// so NameProxy has something to fall back on later.
				newSubject.mNameProxyCache = new NodeSubjectNameProxy(newSubject.SimDescription);
				return GetCanonicalNodeSubject(newSubject);
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, GameObject obj)
			{
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				newSubject.mType = type;
				// Through the mObject setter, only the ObjectId is kept. A null object leaves the
				// invalid id set by Reset.
				newSubject.mObject = obj;
				return GetCanonicalNodeSubject(newSubject);
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, ulong val)
			{
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				newSubject.mType = type;
				// Sim-like types read val as a SimDescriptionId and take a name snapshot. Every
				// other type, including string-keyed ones, stores val in EnumValue.
				switch (type)
				{
					case DreamNodePrimitive.InputSubjectType.Sim:
					case DreamNodePrimitive.InputSubjectType.Pet:
					case DreamNodePrimitive.InputSubjectType.SimOrPet:
					case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						newSubject.mSimDescriptionId = val;
						newSubject.mNameProxyCache = new NodeSubjectNameProxy(newSubject.SimDescription);
						break;
					default:
						newSubject.EnumValue = val;
						break;
				}
				return GetCanonicalNodeSubject(newSubject);
			}

			public static NodeSubject Create(DreamNodePrimitive.InputSubjectType type, string keyVal)
			{
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				newSubject.mType = type;
				newSubject.KeyValue = keyVal;
				return GetCanonicalNodeSubject(newSubject);
			}

			public GameObject mObject
			{
				get
				{
					// Resolves the stored id each time it is read, so it returns null once the
					// object no longer exists.
					return ((mObjectId != ObjectGuid.InvalidObjectGuid) ? GameObject.GetObject(mObjectId) : null);
				}
				set {
					mObjectId = (value != null) ? value.ObjectId : ObjectGuid.InvalidObjectGuid;
				}
			}

			/// <summary>
			/// Load hook for saves that stored a whole SimDescription. Only its id is kept.
			/// </summary>
			[LoadField("mSimDescription")]
			private void LoadFieldmSimDescription(Sims3.Gameplay.CAS.SimDescription oldSimDescription)
			{
				if (oldSimDescription != null)
				{
					mSimDescriptionId = oldSimDescription.SimDescriptionId;
				}
			}

			public IMiniSimDescription SimDescription
			{
				get
				{
					// Only a found description is cached. A failed lookup leaves the cache null,
					// so the next read searches again.
					if (mMiniSimDescriptionCache != null) return mMiniSimDescriptionCache;

					// Tries the full description first and falls back to the mini description. For
					// example, a Sim that only has a mini description resolves on the second Find.
					mMiniSimDescriptionCache = Sims3.Gameplay.CAS.SimDescription.Find(mSimDescriptionId);

					if (mMiniSimDescriptionCache == null)
					{
						mMiniSimDescriptionCache = MiniSimDescription.Find(mSimDescriptionId);
					}
					return mMiniSimDescriptionCache;
				}
			}

			public INameProxy NameProxy
			{
				get
				{
					// Uses the live description when one resolves and falls back to the saved name
					// snapshot otherwise. It can still be null if no snapshot was ever taken.
					INameProxy nameProxy = SimDescription;
					if (nameProxy == null)
					{
						// Return cached version instead.
						nameProxy = mNameProxyCache;
					}
					return nameProxy;
				}
			}

			public Sim mSim
			{
				get
				{
					// A Sim-typed subject yields the Sim created from the full description, which
					// may be null if none is instantiated. Otherwise it falls back to treating the
					// object id as a Sim.
					SimDescription simDesc = (SimDescription as SimDescription);
					if (simDesc != null)
					{
						return simDesc.CreatedSim;
					}
					else
					{
						return mObject as Sim;
					}
				}
			}

			public string KeyValue
			{
				get
				{
					return mKeyValue;
				}
				set
				{
					mKeyValue = value;
				}
			}

			public ulong EnumValue
			{
				get
				{
					return mEnumValue;
				}
				set
				{
					mEnumValue = value;
				}
			}

			public void Reset()
			{
				mType = DreamNodePrimitive.InputSubjectType.None;
				// The mObject setter sets mObjectId, which is then set to invalid again
				// explicitly. mNameProxyCache is not cleared here.
				mObject = null;
				mKeyValue = null;
				mEnumValue = 0;
				mMiniSimDescriptionCache = null;
				mSimDescriptionId = 0;
				mObjectId = ObjectGuid.InvalidObjectGuid;
			}

			/// <summary>
			/// Refreshes the name snapshot from the current description for Sim-like subjects. If
			/// the description cannot be found, Update keeps the previous names.
			/// </summary>
			public void Update()
			{
				if (((mType == DreamNodePrimitive.InputSubjectType.Sim) ||
					(mType == DreamNodePrimitive.InputSubjectType.Pet) ||
					(mType == DreamNodePrimitive.InputSubjectType.SimOrPet) ||
					(mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)))
				{
					if (mNameProxyCache == null)
					{
						mNameProxyCache = new NodeSubjectNameProxy();
					}

					mNameProxyCache.Update(SimDescription);
				}
			}
			/// <summary>
			/// Builds a readable label for debugging and for DnPExport. When a value cannot be
			/// resolved, it falls through to "Invalid" plus the type name, for example
			/// "InvalidObject" for a deleted object with an invalid id.
			/// </summary>
			public override string ToString()
			{
				switch (mType)
				{
					case DreamNodePrimitive.InputSubjectType.None:
						return "None";

					case DreamNodePrimitive.InputSubjectType.Sim:
					case DreamNodePrimitive.InputSubjectType.Pet:
					case DreamNodePrimitive.InputSubjectType.SimOrPet:
					case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						// Tries the live full name, then the snapshot name, then the raw id in
						// hex, for example 0x1A2B printed as "1a2b".
						if (SimDescription != null)
						{
							return SimDescription.FullName;
						}
						else if (NameProxy != null)
						{
							return NameProxy.FullName;
						}
						else if (mSimDescriptionId != 0)
						{
							return mSimDescriptionId.ToString("x");
						}
						break;

					case DreamNodePrimitive.InputSubjectType.Object:
						if (mObject != null)
						{
							return mObject.ToString();
						}
						else if (mObjectId.IsValid)
						{
							return mObjectId.ToString("x");
						}
						break;

					case DreamNodePrimitive.InputSubjectType.Career:
						return ((OccupationNames)(mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.Skill:
						// Appends "Skill" to the enum name, so a skill value named Cooking prints
						// as "CookingSkill".
						return ((SkillNames)(mEnumValue)).ToString() + "Skill";

					case DreamNodePrimitive.InputSubjectType.Fish:
						return ((FishType)(mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.Trick:
						return ((PerformanceTricks)((int)mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.Song:
						return ((SingerSongType)(mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.JobType:
						return ((JobId)((uint)mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
						return ((FateBallQuestion)((int)mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.OccultType:
						// The value is narrowed to 32 bits before the cast to the enum.
						return ((OccultTypesAll)((int)(uint)mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.Quality:
						return QualityHelper.GetQualityFromUlong(mEnumValue).ToString();

					case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
						return ((ImprovedProtestSituationType)((int)mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.TraitChip:
						return ((TraitChipName)(mEnumValue)).ToString();

					case DreamNodePrimitive.InputSubjectType.TimeStatue:
						return ((TimeStatueType)((int)(mEnumValue))).ToString();

					case DreamNodePrimitive.InputSubjectType.Soda:
						return ((Soda.SodaType)((int)(mEnumValue))).ToString();

					case DreamNodePrimitive.InputSubjectType.CandyBar:
						return ((CandyBar.CandyBarType)((byte)(mEnumValue))).ToString();

					case DreamNodePrimitive.InputSubjectType.Harvestable:
					case DreamNodePrimitive.InputSubjectType.Meal:
					case DreamNodePrimitive.InputSubjectType.ObjectCategory:
					case DreamNodePrimitive.InputSubjectType.Plantable:
					case DreamNodePrimitive.InputSubjectType.AlchemyObject:
					case DreamNodePrimitive.InputSubjectType.GemCutObject:
					case DreamNodePrimitive.InputSubjectType.DreamTheme:
						if (!string.IsNullOrEmpty(mKeyValue))
						{
							return KeyValue;
						}
						break;
				}

				return "Invalid" + mType;
			}

			/// <summary>
			/// Stricter than operator==: it compares every field whatever the type. The resolved
			/// objects are compared by reference, and each one is looked up again through mObject.
			/// Null returns false.
			/// </summary>
			public bool IsEquivalent(NodeSubject subject)
			{
				if (subject == null)
				{
					return false;
				}
				return((mType == subject.mType)
					&& ((object)mObject == (object)subject.mObject)
					&& (KeyValue == subject.KeyValue)
					&& (mEnumValue == subject.mEnumValue)
					&& (mSimDescriptionId == subject.mSimDescriptionId));

			}
			/// <summary>
			/// Writes the version and the type as one byte, then only the field that the type uses.
			/// The key groups must stay in step with ImportContent.
			/// </summary>
			public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteUint32(kSubjectTypeVersion, kCurrentVersion);
				writer.WriteByte(kSubjectTypeKey, (byte)mType);

				switch (mType)
				{
					case DreamNodePrimitive.InputSubjectType.Career:
					case DreamNodePrimitive.InputSubjectType.Fish:
					case DreamNodePrimitive.InputSubjectType.Skill:
					case DreamNodePrimitive.InputSubjectType.Trick:
					case DreamNodePrimitive.InputSubjectType.Song:
					case DreamNodePrimitive.InputSubjectType.JobType:
					case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
					case DreamNodePrimitive.InputSubjectType.OccultType:
					case DreamNodePrimitive.InputSubjectType.Quality:
					case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
					case DreamNodePrimitive.InputSubjectType.Soda:
					case DreamNodePrimitive.InputSubjectType.CandyBar:
					case DreamNodePrimitive.InputSubjectType.TraitChip:
					case DreamNodePrimitive.InputSubjectType.TimeStatue:
						writer.WriteUint64(kEnumValueKey, mEnumValue);
						break;

					case DreamNodePrimitive.InputSubjectType.Harvestable:
					case DreamNodePrimitive.InputSubjectType.Meal:
					case DreamNodePrimitive.InputSubjectType.ObjectCategory:
					case DreamNodePrimitive.InputSubjectType.Plantable:
					case DreamNodePrimitive.InputSubjectType.PhotoSubject:
					case DreamNodePrimitive.InputSubjectType.AlchemyObject:
					case DreamNodePrimitive.InputSubjectType.GemCutObject:
					case DreamNodePrimitive.InputSubjectType.DreamTheme:
						// PhotoSubject is written here as a string key, although operator== and
						// GetHashCode do not list it.
						writer.WriteString(kStringValueKey, mKeyValue);
						break;

					case DreamNodePrimitive.InputSubjectType.Sim:
					case DreamNodePrimitive.InputSubjectType.Pet:
					case DreamNodePrimitive.InputSubjectType.SimOrPet:
					case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						writer.WriteUint64(kSimValueKey, mSimDescriptionId);
						// For Sim-like types the name snapshot follows the id in the same stream,
						// so the name can still be shown after loading without the Sim.
						if (mNameProxyCache != null)
						{
							mNameProxyCache.ExportContent(resKeyTable, objIdTable, writer);
						}
						break;

					case DreamNodePrimitive.InputSubjectType.Object:
						writer.WriteUint64(kObjectValueKey, mObjectId.mValue);
						break;
					case DreamNodePrimitive.InputSubjectType.None:
						break;
				}

				return true;
			}

			public static NodeSubject ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				// Starts from a reset subject, so fields the stream does not carry keep their
				// empty defaults.
				NodeSubject newSubject = new NodeSubject();
				newSubject.Reset();
				uint version;
				// A stream without the version key reads as 0 and so takes the older 32-bit type
				// path.
				reader.ReadUint32(kSubjectTypeVersion, out version, 0);

				byte type;
				if (version == 0)
				{
					uint type32;
					reader.ReadUint32(kSubjectTypeKey, out type32, 0);
					// Older streams stored the type as 32 bits. It is narrowed to a byte to match
					// the newer layout.
					type = (byte)type32;
				}
				else
				{
					reader.ReadByte(kSubjectTypeKey, out type, 0);
				}
				newSubject.mType = (DreamNodePrimitive.InputSubjectType)type;

				switch (newSubject.mType)
				{
					case DreamNodePrimitive.InputSubjectType.Career:
					case DreamNodePrimitive.InputSubjectType.Fish:
					case DreamNodePrimitive.InputSubjectType.Skill:
					case DreamNodePrimitive.InputSubjectType.Trick:
					case DreamNodePrimitive.InputSubjectType.Song:
					case DreamNodePrimitive.InputSubjectType.JobType:
					case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
					case DreamNodePrimitive.InputSubjectType.OccultType:
					case DreamNodePrimitive.InputSubjectType.Quality:
					case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
					case DreamNodePrimitive.InputSubjectType.Soda:
					case DreamNodePrimitive.InputSubjectType.CandyBar:
					case DreamNodePrimitive.InputSubjectType.TraitChip:
					case DreamNodePrimitive.InputSubjectType.TimeStatue:
						reader.ReadUint64(kEnumValueKey, out newSubject.mEnumValue, 0);
						break;

					case DreamNodePrimitive.InputSubjectType.Harvestable:
					case DreamNodePrimitive.InputSubjectType.Meal:
					case DreamNodePrimitive.InputSubjectType.ObjectCategory:
					case DreamNodePrimitive.InputSubjectType.Plantable:
					case DreamNodePrimitive.InputSubjectType.PhotoSubject:
					case DreamNodePrimitive.InputSubjectType.AlchemyObject:
					case DreamNodePrimitive.InputSubjectType.GemCutObject:
					case DreamNodePrimitive.InputSubjectType.DreamTheme:
						reader.ReadString(kStringValueKey, out newSubject.mKeyValue, null);
						break;

					case DreamNodePrimitive.InputSubjectType.Sim:
					case DreamNodePrimitive.InputSubjectType.Pet:
					case DreamNodePrimitive.InputSubjectType.SimOrPet:
					case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
						{
							reader.ReadUint64(kSimValueKey, out newSubject.mSimDescriptionId, 0);
							// A name proxy is always created for Sim-like types. If the stream has
							// no name keys, it gets empty names and false.
							newSubject.mNameProxyCache = new NodeSubjectNameProxy();
							newSubject.mNameProxyCache.ImportContent(resKeyTable, objIdTable, reader);
						}
						break;

					case DreamNodePrimitive.InputSubjectType.Object:
						{
							ulong objVal;
							reader.ReadUint64(kObjectValueKey, out objVal, 0);
							newSubject.mObjectId = new ObjectGuid(objVal);
						}
						break;

					case DreamNodePrimitive.InputSubjectType.None:
						break;
				}

				// The imported subject is made canonical, so the caller may get back an instance
				// that already existed rather than the one built here.
				return GetCanonicalNodeSubject(newSubject);
			}

			/// <summary>
			/// The EP or GP that the data is associated with need to be installed for the Subject to be supported.
			/// </summary>
			public bool IsSupportedWithCurrentInstall
			{
				get
				{
					// Decides per type whether the data the subject refers to is present. Enum and
					// string subjects are checked against game lookup tables or installed
					// products. Types without a case, such as Object's peers not listed here,
					// return false.
					switch( mType )
					{
						case DreamNodePrimitive.InputSubjectType.Fish:
							return Fish.sFishData.ContainsKey( (FishType)EnumValue );

						case DreamNodePrimitive.InputSubjectType.Skill:
							{
								Skill skill = SkillManager.GetStaticSkill( (SkillNames)EnumValue );
								return (skill != null);
							}

						case DreamNodePrimitive.InputSubjectType.Career:
							{
								// This exact Career value is always reported as unsupported,
								// before any occupation lookup.
								if ( EnumValue == 8593712847083822016ul )
								{
									return false;
								}
								Occupation occupation = CareerManager.GetStaticOccupation( (OccupationNames)EnumValue );
								return (occupation != null);
							}

						case DreamNodePrimitive.InputSubjectType.ObjectCategory:
							return (ObjectCategoryInfo.GetObjectCategoryInfo(KeyValue) != null);

						case DreamNodePrimitive.InputSubjectType.Meal:
							return Recipe.NameToRecipeHash.ContainsKey(KeyValue);

						case DreamNodePrimitive.InputSubjectType.Plantable:
							return PlantDefinition.mDictionary.ContainsKey(KeyValue);

						case DreamNodePrimitive.InputSubjectType.Harvestable:
							return PlantableNonIngredientData.NameToDataMap.ContainsKey(KeyValue) || IngredientData.NameToDataMap.ContainsKey(KeyValue);

						case DreamNodePrimitive.InputSubjectType.PhotoSubject:
							return PhotographySubjects.GetDefinition(KeyValue) != null;

						case DreamNodePrimitive.InputSubjectType.Pet:
							// A pet subject needs both a resolvable description and
							// ProductVersion.EP5 installed.
							return ((SimDescription != null) && GameUtils.IsInstalled(ProductVersion.EP5));

						case DreamNodePrimitive.InputSubjectType.Sim:
						case DreamNodePrimitive.InputSubjectType.SimOrPet:
						case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
							// Sim subjects are supported only while the description can be found
							// in the full or mini tables.
							return (SimDescription != null);

						case DreamNodePrimitive.InputSubjectType.None:
						case DreamNodePrimitive.InputSubjectType.Object:
						case DreamNodePrimitive.InputSubjectType.Quality:
							return true;

						case DreamNodePrimitive.InputSubjectType.Trick:
						case DreamNodePrimitive.InputSubjectType.Song:
						case DreamNodePrimitive.InputSubjectType.JobType:
							return GameUtils.IsInstalled(ProductVersion.EP6);

						case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
							return GameUtils.IsInstalled(ProductVersion.EP7);

						case DreamNodePrimitive.InputSubjectType.AlchemyObject:
							return Sims3.Gameplay.Objects.Alchemy.AlchemyRecipe.NameToRecipeMap.ContainsKey(KeyValue);

						case DreamNodePrimitive.InputSubjectType.OccultType:
							OccultTypesAll cat = (OccultTypesAll)((int)(uint)EnumValue);
							return OccultManager.IsOccultTypeSupportedWithCurrentInstall(cat);

						case DreamNodePrimitive.InputSubjectType.GemCutObject:
							RockGemMetalBase.CutData data = RockGemMetalBase.GetGemCutData(KeyValue);
							return (data != null);

						case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
							return GameUtils.IsInstalled(ProductVersion.EP9);

						case DreamNodePrimitive.InputSubjectType.Soda:
							return GameUtils.IsInstalled(ProductVersion.EP9);

						case DreamNodePrimitive.InputSubjectType.CandyBar:
							return GameUtils.IsInstalled( ProductVersion.EP9 );

						case DreamNodePrimitive.InputSubjectType.TraitChip:
							return GameUtils.IsInstalled( ProductVersion.EP11 );

						case DreamNodePrimitive.InputSubjectType.TimeStatue:
							return GameUtils.IsInstalled( ProductVersion.EP11 );

						case DreamNodePrimitive.InputSubjectType.DreamTheme:
							return DreamThemeMap.ContainsKey(KeyValue);
					}

					return false;
				}
			}

			/// <summary>
			/// Checks a description against a subject type. SimOrPet accepts any description, Sim
			/// and OutOfWorldSim accept only humans, and Pet accepts only pets. A null description
			/// is always invalid.
			/// </summary>
			public static bool IsSimValidForGivenSubjectType(DreamNodePrimitive.InputSubjectType type, IMiniSimDescription s)
			{
				if (s != null)
				{
					if (type == DreamNodePrimitive.InputSubjectType.SimOrPet)
					{
						return true;
					}
					else if ((type == DreamNodePrimitive.InputSubjectType.Sim) && (s.IsHuman))
					{
						return true;
					}
					else if ((type == DreamNodePrimitive.InputSubjectType.Pet) && (s.IsPet))
					{
						return true;
					}
					else
					{
						if ((type == DreamNodePrimitive.InputSubjectType.OutOfWorldSim) && (s.IsHuman))
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Equal types always match. Otherwise SimOrPet pairs with Sim or Pet, and
			/// OutOfWorldSim pairs only with Sim, in either order. For example, OutOfWorldSim
			/// against SimOrPet reaches the second branch and returns false, because OutOfWorldSim
			/// is neither Sim nor Pet.
			/// </summary>
			public bool IsSubjectTypeCompatible(DreamNodePrimitive.InputSubjectType otherType)
			{
				if ((mType != otherType))
				{
					if (mType == DreamNodePrimitive.InputSubjectType.SimOrPet)
					{
						return (otherType == DreamNodePrimitive.InputSubjectType.Sim) || (otherType == DreamNodePrimitive.InputSubjectType.Pet);
					}
					else if (otherType == DreamNodePrimitive.InputSubjectType.SimOrPet)
					{
						return (mType == DreamNodePrimitive.InputSubjectType.Sim) || (mType == DreamNodePrimitive.InputSubjectType.Pet);
					}
					else if (mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
					{
						return (otherType == DreamNodePrimitive.InputSubjectType.Sim);
					}
					else if (otherType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
					{
						return (mType == DreamNodePrimitive.InputSubjectType.Sim);
					}
				}
				else
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Keeps first name, last name and gender from a name source, so the subject can show a
			/// Sim's name after its description can no longer be found.
			/// </summary>
			[Persistable]
			class NodeSubjectNameProxy : INameProxy, IExportableContent
			{
				private string mFirstName;
				private string mLastName;
				private bool mIsFemale;

				/// <summary>
				/// Property keys for the name fields in the export stream. They must match between
				/// ExportContent and ImportContent.
				/// </summary>
				private uint kHashFirstName = 0xEB2D74A0;
				private uint kHashLastName  = 0x70434F14;
				private uint kHashIsFemale  = 0x762AFF99;

				public NodeSubjectNameProxy()
				{
				}

				public NodeSubjectNameProxy(INameProxy nameProxy)
				{
					Update(nameProxy);
				}

				public string FirstName
				{
					get
					{
						return mFirstName;
					}
				}

				public string LastName
				{
					get
					{
						return mLastName;
					}
				}

				public string FullName
				{
					get
					{
						// Builds the displayed name through the game's localized formatting rather
						// than joining the two strings directly.
						return Sims3.Gameplay.CAS.SimDescription.GetLocalizedFullName(mFirstName, mLastName);
					}
				}

				public bool IsFemale
				{
					get
					{
						return mIsFemale;
					}
				}

				public void Update(INameProxy nameProxy)
				{
					// A null source leaves the previous values in place, so a snapshot is never
					// wiped by a failed lookup.
					if (nameProxy != null)
					{
						mFirstName = nameProxy.FirstName;
						mLastName = nameProxy.LastName;
						mIsFemale = nameProxy.IsFemale;
					}
				}

				public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
				{
					writer.WriteString(kHashFirstName, mFirstName);
					writer.WriteString(kHashLastName, mLastName);
					writer.WriteBool(kHashIsFemale, mIsFemale);

					return true;
				}

				public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
				{
					// Missing keys read as empty names and false, so an older stream without names
					// still loads.
					reader.ReadString(kHashFirstName, out mFirstName, string.Empty);
					reader.ReadString(kHashLastName, out mLastName, string.Empty);
					reader.ReadBool(kHashIsFemale, out mIsFemale, false);

					return true;
				}
			}
		}

		#region not persistable fields

		/// <summary>
		/// Not saved. It is set at run time to the dream node this node is linked to as a promise.
		/// </summary>
		public ActiveDreamNode PromiseParent;

		#endregion

		#region virtual methods

		public abstract ICollection<DreamNodeInstanceBase> Children { get; }

		public enum UpdateStatus
		{
			NoNews,
			TimedOut,
			Completed
		}

		public abstract ActiveNodeBase.UpdateStatus Update(float simMinutesPassed);

		public enum CheckResult
		{
			kBecomeActive,
			kBecomeActiveButNonVisible,
			kAutoSatisfy,
			kThrowAway,
			kMajorDreamComplete,
			kNotSupported,
			// A check that passes: the node becomes active.
			kPass = kBecomeActive
		}

		public abstract bool IsComplete { get; }

		public abstract bool IsVisible { get; }

		public abstract bool IsRepeatable { get; }

		public abstract bool IsPromised { get; }

		public abstract bool IsNullNode { get; }

		public abstract bool IsTimerNode { get; }

		public abstract ActiveNodeBase.CheckResult Test();

		public abstract ActiveDreamNode.DebugCompleteReasons DebugCompleteFlags { get; set; }

		public abstract float CalculateAdvertisement(ActiveNodeBase parentNode, out float weight, out float lifeTimeWeight, out ActiveDreamNode.WeightData weightData);

		public abstract void Reset(bool addListener);
		public abstract void ActivateListener();
		public abstract void RemoveListenerFromTracker();

		public abstract void SetupNodeInstance();

		public abstract void SetupNodeInstance(DreamNodeInstanceBase instance);

		public abstract void UpdateLink(Sim sim);

		public abstract Event CompletionEvent { get; }

		public abstract uint PrimitiveId { get; }

		public abstract ulong OwnerTreeId { get; }
		public abstract uint InstanceId { get; }
		#endregion

		#region persistance

		// Constructor used by derived classes
		protected ActiveNodeBase()
		{
		}

		/// <summary>
		/// Assigned the first time it is read, not at construction, so nodes that are never
		/// exported or listed take no number from the counter.
		/// </summary>
		public uint HistoryId
		{
			get
			{
				if (mHistoryId == 0)
				{
					// Post-increment: the node takes the current counter value, and the next node
					// gets the value after it.
					mHistoryId = sInstanceCounter++;
				}

				return mHistoryId;
			}
		}

		public abstract DreamExport CreateExportFromNode();

		public abstract void SetupFromExport(DreamExport d);

		/// <summary>
		/// Load hook for saves that stored the subject under the old field name. The loaded subject
		/// is made canonical so it shares the table's instance.
		/// </summary>
		[LoadField("mSubject")]
		private void LoadFieldSubject(ActiveNodeBase.NodeSubject value)
		{
			if (value != null)
			{
				mNodeSubject = NodeSubject.GetCanonicalNodeSubject(value);
			}
		}

		public bool IsOneOffNode
		{
			get
			{
				return HasFlags(FlagField.IsOneOffNode);
			}
			set
			{
				SetFlags(FlagField.IsOneOffNode, value);
			}
		}

		/// <summary>
		/// Load hook that maps the old standalone boolean into the flag byte.
		/// </summary>
		[LoadField("IsOneOffNode")]
		private void LoadFieldIsOneOffNode(bool value)
		{
			IsOneOffNode = value;
		}

		public bool WasKilled
		{
			get
			{
				return HasFlags(FlagField.WasKilled);
			}
			set
			{
				SetFlags(FlagField.WasKilled, value);
			}
		}

		/// <summary>
		/// Load hook that maps the old standalone boolean into the flag byte.
		/// </summary>
		[LoadField("WasKilled")]
		private void LoadFieldWasKilled(bool value)
		{
			WasKilled = value;
		}

		public DreamNodeInstanceBase GetNodeInstance()
		{
			// Returns whatever the manager holds for this id pair, which may be null when there is
			// no matching instance, as IsSupportedWithCurrentInstall allows.
			return DreamInternal.GetNodeInstance(this.mNodeInstanceId, this.mNodeInstanceTreeOwnerId);
		}

		public ActiveNodeBase.NodeSubject Subject
		{
			get
			{
				return mNodeSubject;
			}
		}

		public virtual void SetSubject(ActiveNodeBase.NodeSubject subject)
		{
			// Stores the subject as given. Unlike LoadFieldSubject, it does not make it canonical.
			mNodeSubject = subject;
		}

		public Sim Owner
		{
			get
			{
				return mOwner;
			}
		}

		#region IPersistLoadFixup
		public virtual void OnLoadFixup()
		{
			// Debug completion reasons are cleared on every load, so they only describe what
			// happened during the current session.
			DebugCompleteFlags = ActiveDreamNode.DebugCompleteReasons.kNone;
		}

		public virtual void KillNode()
		{
			// Only sets the flag. Derived classes that override this and need the flag set must
			// call the base.
			WasKilled = true;
		}

		protected FlagField GetFlags(ActiveNodeBase.FlagField flags)
		{
			// Returns only the requested bits, so a caller can read a group such as
			// DebugCompleteReasonsMask as one value.
			return (mFlags & flags);
		}

		protected bool HasFlags(ActiveNodeBase.FlagField test)
		{
			// True only when every bit in test is set. For example,
			// HasFlags(DebugCompleteReasonsMask) needs both 0x01 and 0x02, and HasFlags(None) is
			// always true.
			return ((mFlags & test) == test);
		}

		/// <summary>
		/// Add a flag to the current set.
		/// </summary>
		protected void AddFlags(ActiveNodeBase.FlagField add)
		{
			mFlags |= add;
		}

		/// <summary>
		/// Remove a flag from the current set.
		/// </summary>
		protected void RemoveFlags(ActiveNodeBase.FlagField remove)
		{
			mFlags &= ~remove;
		}

		/// <summary>
		/// Add or remove a given set of flags.
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="add"></param>
		protected void SetFlags(ActiveNodeBase.FlagField flags, bool add)
		{
			if (add)
			{
				mFlags |= flags;
			}
			else
			{
				mFlags &= ~flags;
			}
		}

		/// <summary>
		/// Macro setting of flags by clearing specified flags then setting values on them
		/// </summary>
		/// <param name="flags">flags to clear</param>
		/// <param name="values">values to set</param>
		protected void SetFlags(ActiveNodeBase.FlagField flags, ActiveNodeBase.FlagField values)
		{
			// Clears first, then sets. For example, with mFlags 0x05,
			// SetFlags(DebugCompleteReasonsMask, DebugCompleteReasonsGeneral) gives 0x04 and then
			// 0x06. Bits in values outside flags are set too.
			mFlags &= ~flags;
			mFlags |= values;
		}

		/// <summary>
		/// Collects all the node's children that do not have a promise link.
		/// </summary>
		/// <returns>List of child instances that are not promise links</returns>
		public List<DreamNodeInstanceBase> GetNonPromiseLinkChildren()
		{
			List<DreamNodeInstanceBase> instances = new List<DreamNodeInstanceBase>();
			// Filters the abstract Children collection. Together with GetPromiseLinkChildren, it
			// puts each child into exactly one of the two lists.
			foreach (DreamNodeInstanceBase child in Children)
			{
				if (!child.HasPromiseLink)
				{
					instances.Add( child );
				}
			}
			return instances;
		}

		/// <summary>
		/// Collects all the node's children that are promise links.
		/// </summary>
		/// <returns>List of child instances that are promise links</returns>
		public List<DreamNodeInstanceBase> GetPromiseLinkChildren()
		{
			List<DreamNodeInstanceBase> instances = new List<DreamNodeInstanceBase>();
			foreach (DreamNodeInstanceBase child in Children)
			{
				if (child.HasPromiseLink)
				{
					instances.Add( child );
				}
			}
			return instances;
		}

		public virtual void DnPExport( CustomXmlWriter writer )
		{
			// The instance writes its own elements first. UniqueID then reads HistoryId, which
			// gives the node a number if it has none yet.
			DreamNodeInstanceBase instance = GetNodeInstance();
			instance.DnPExport( writer );

			writer.WriteElementString( "UniqueID", this.HistoryId.ToString() );
			writer.WriteElementString( "Subject", this.Subject.ToString() );
		}

		/// <summary>
		/// Sets up the nodes instance
		/// </summary>
		public virtual void PersistPostLoad()
		{
			// Rebinds the node instance after a load, before other code calls GetNodeInstance or
			// PrimitiveName.
			SetupNodeInstance();
		}

		#endregion

		/// <summary>
		/// Returns the name of this nodes primitive
		/// </summary>
		public string PrimitiveName
		{
			get
			{
				// Goes through the node instance, so it needs an instance to be found for this
				// node.
				return GetNodeInstance().Primitive.Name;
			}
		}

		public virtual bool IsSupportedWithCurrentInstall {
			get
			{
				// The subject is checked first. If the subject's data is not present, the node is
				// unsupported whatever its primitive says.
				if (Subject.IsSupportedWithCurrentInstall)
				{
					DreamNodeInstanceBase nodeInstance = GetNodeInstance();
					if ( nodeInstance == null )
					{
						DreamNodePrimitive primitive;
						// With no instance, the primitive is looked up by PrimitiveId. If no
						// primitive is registered under that id, the node counts as supported.
						if (DreamsAndPromisesManager.sNodePrimitves.TryGetValue(PrimitiveId, out primitive))
						{
							return GameUtils.IsInstalled( primitive.RequiredProductVersions );
						}
						else
						{
							return true;
						}
					}
					else
					{
						// With an instance, its primitive's required product versions decide the
						// result.
						return GameUtils.IsInstalled( nodeInstance.Primitive.RequiredProductVersions );
					}
				}
				return false;
			}
		}
		#endregion
	}
}
