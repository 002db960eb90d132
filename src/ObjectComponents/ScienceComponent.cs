/*
 * Attaches randomly chosen "science" outcomes to game objects, driven by tables read once from the
 * ScienceComponent XML data at Startup. ChooseAndApplyOutcome runs every registered outcome method
 * through reflection in test mode, then draws weighted picks until one succeeds in apply mode. The
 * chosen outcome's Apply method builds the runtime state: visual effects, moodlet or sound
 * handlers fed by use-list and broadcaster events, and the mUndoOutcome delegate. The outcome key
 * and context are exported with the object, and on import Apply runs again to rebuild that state.
 * The component stays on the object only while an undoable outcome is active.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using static Sims3.Gameplay.ActorSystems.TraitFunctions;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// ChooseAndApplyOutcome adds this component on demand. It and UndoScience remove it again
	/// whenever no undo delegate is left, so an attached component normally means an outcome that
	/// can still be reverted.
	/// </summary>
	public class ScienceComponent : DynamicObjectComponent
	{
		#region Types

		/// <summary>
		/// Signature of the four events raised when a sim starts or stops using the owner, or
		/// enters or leaves the broadcaster's area.
		/// </summary>
		public delegate void ScienceComponentCallback(Sim sim);
		/// <summary>
		/// Reverts the active outcome and reports whether it did. UndoScience removes the component
		/// only when this returns true.
		/// </summary>
		private delegate bool UndoOutcome(ScienceComponent component);

		/// <summary>
		/// Base for outcome contexts. ImportContent creates the concrete type through its
		/// parameterless constructor, so every subclass needs one.
		/// </summary>
		[Persistable]
		public abstract class PersistableExportableContent : IExportableContent
		{
			public abstract bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer);

			public abstract bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader);
		}

		/// <summary>
		/// Returned by every outcome method in both modes. In test mode only Success is read. Tns
		/// is the notification text, and a Thumbnail of kInvalidResourceKey selects the plain
		/// notification path.
		/// </summary>
		public class OutcomeResult
		{
			public bool Success;
			public string Tns;
			public PersistableExportableContent Context;
			public ResourceKey Thumbnail;

			public OutcomeResult(bool success)
			{
				Success = success;
				Thumbnail = ResourceKey.kInvalidResourceKey;
			}
			public OutcomeResult(string tns, PersistableExportableContent context)
			{
				Success = true;
				Tns = tns;
				Context = context;
				Thumbnail = ResourceKey.kInvalidResourceKey;
			}
			public OutcomeResult(string tns, PersistableExportableContent context, ResourceKey key)
			{
				Success = true;
				Tns = tns;
				Context = context;
				Thumbnail = key;
			}
			public OutcomeResult(bool success, string tns, PersistableExportableContent context)
			{
				Success = success;
				Tns = tns;
				Context = context;
				Thumbnail = ResourceKey.kInvalidResourceKey;
			}
		}

		/// <summary>
		/// Holds one table key and one 64-bit argument. Moodlet and sound outcomes store their row
		/// Key and a mode flag, the upgrade outcome stores the previous upgrade, and the
		/// environment boost stores the boost amount with DataKey 0.
		/// </summary>
		public class SimpleContext : PersistableExportableContent
		{
			private const uint kOutcomeDataKey = 0x07AE5E34U;

			private const uint kOutcomeArg0Key = 0x07AE5E35U;

			public uint DataKey;
			public ulong Arg0;

			public bool Arg0Bool { get { return Arg0 != 0UL; } }
			/// <summary>
			/// The int constructor sign-extends, so -5 is stored as 0xFFFFFFFFFFFFFFFB, and
			/// truncating back to int here yields -5 again.
			/// </summary>
			public int Arg0Int { get { return (int)Arg0; } }

			public SimpleContext()
			{ }

			public SimpleContext(uint dataKey, ulong arg0)
			{
				this.DataKey = dataKey;
				this.Arg0 = arg0;
			}

			public SimpleContext(uint dataKey, int arg0)
			{
				this.DataKey = dataKey;
				this.Arg0 = (ulong)arg0;
			}

			public SimpleContext(uint dataKey, bool arg0)
			{
				this.DataKey = dataKey;
				this.Arg0 = (ulong)(arg0 ? 1UL : 0UL);
			}

			public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteUint32(kOutcomeDataKey, this.DataKey);
				writer.WriteUint64(kOutcomeArg0Key, this.Arg0);
				return true;
			}

			/// <summary>
			/// Missing properties fall back to 0, so a stream without them yields DataKey 0 and
			/// Arg0 0.
			/// </summary>
			public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				reader.ReadUint32(kOutcomeDataKey, out this.DataKey, 0U);
				reader.ReadUint64(kOutcomeArg0Key, out this.Arg0, 0UL);
				return true;
			}
		}

		/// <summary>
		/// One loaded row of the Outcomes table. Outcome takes (Sim, GameObject, ScienceComponent,
		/// InteractionInstance, bool testOnly). Apply takes (GameObject, ScienceComponent, context)
		/// and runs both after selection and after import, so it must rebuild all runtime state
		/// from the context alone.
		/// </summary>
		public class OutcomeData
		{
			public uint Key;
			public MethodInfo Outcome;
			public MethodInfo Apply;
			public Type ContextType;

			public OutcomeData()
			{ }
		}

		/// <summary>
		/// Per-class slot lists and effect sizes. The Aoe pair is used for area effects and the Use
		/// pair for in-use effects.
		/// </summary>
		public class ObjectData
		{
			public Slot[] AoeSlots;
			public Size AoeSize;
			public Slot[] UseSlots;
			public Size UseSize;

			public ObjectData()
			{ }
		}

		#region Size (16)

		/// <summary>
		/// Index 0..15 into the size part of an effect key. LoadSizeData maps the names in the
		/// Sizes table onto these values and skips any index outside that range.
		/// </summary>
		[DebuggerDisplay("{ScienceComponent.DEBUG_Size_ToString(this)}")]
		public enum Size : int
		{
			Small = 0,
			Medium = 1,
			Large = 2,
			D = 3,
			E = 4,
			F = 5,
			G = 6,
			H = 7,
			I = 8,
			J = 9,
			K = 10,
			L = 11,
			M = 12,
			N = 13,
			O = 14,
			P = 15,
		}

		/// <summary>
		/// Scans sSizeNames for the first name mapped to the value. A size registered as "Medium"
		/// prints "Medium:Medium", and one with no registered name prints "&lt;size&gt;:INVALID".
		/// </summary>
		private static string DEBUG_Size_ToString(Size size)
		{
			foreach (KeyValuePair<string, Size> kv in sSizeNames)
			{
				if (kv.Value == size)
					return (size + ":" + kv.Key);
			}
			return (size + ":INVALID");
		}

		#endregion

		#region EffectKey (64)

		/// <summary>
		/// Index into sEffectNames. GetEffectKey stores the size as a number shifted left by two
		/// rather than as one flag, so size D (3) sets both Size0 and Size1. NumEffectKeys is the
		/// table length and covers the largest key, 15&lt;&lt;2|3 = 63.
		/// </summary>
		[Flags(), DebuggerDisplay("{ScienceComponent.DEBUG_EffectKey_ToString(this)}")]
		public enum EffectKey : int
		{
			IsPositive = 1 << 0, // -, or +
			IsAoe = 1 << 1, // InUse, or Aoe
			Size0 = 1 << 2, // Small
			Size1 = 1 << 3, // Medium
			Size2 = 1 << 4, // Large
			Size3 = 1 << 5, // D
			NumEffectKeys = 1 << 6, /* = 64 */
		}

		/// <summary>
		/// Builds a new table on every read, listing only the effect slots that a row filled in.
		/// </summary>
		private static Dictionary<EffectKey, string> DEBUG_EffectNameTable
		{
			get
			{
				Dictionary<EffectKey, string> table = new Dictionary<EffectKey, string>();
				for (int i = 0; i < sEffectNames.Length; i++)
				{
					if (sEffectNames[i] != null)
					{
						table[(EffectKey)i] = sEffectNames[i];
					}
				}
				return table;
			}
		}

		/// <summary>
		/// Reverses GetEffectKey bit by bit. Key 7 gives bit 0 = 1 ("+"), then 3 gives bit 0 = 1
		/// ("aoe"), then 1 gives Medium.
		/// </summary>
		private static string DEBUG_EffectKey_ToString(EffectKey effectKey)
		{
			int value = (int)effectKey;
			bool isPositive = (0 != (0x01 & value));
			value >>= 1;
			bool isAoe = (0 != (0x01 & value));
			value >>= 1;
			Size size = (Size)(value);
			return string.Format("{0}:{1}:{2}", isPositive ? "+" : "-", isAoe ? "aoe" : "use", DEBUG_Size_ToString(size));
		}

		#endregion

		/// <summary>
		/// Aoe and Use say which modes may grant the buff. A timeout of -1 adds the buff with
		/// duration -1 and tracks the sim in mBuffedSims so it is removed later. Any other timeout
		/// is passed as the duration, and the sim is not tracked.
		/// </summary>
		public class MoodletData
		{
			public uint Key;
			public BuffNames BuffName;
			public bool IsPositive;
			public bool Aoe;
			public int AoeTimeout;
			public bool Use;
			public int UseTimeout;

			public MoodletData()
			{ }
		}

		/// <summary>
		/// Random rows play on an alarm every IntervalMin..IntervalMax minutes. TriggerOnUse and
		/// LoopWhileUsing rows react to sims using the object. Loop lengths are in minutes.
		/// </summary>
		public class SoundData
		{
			public uint Key;
			public string Name;
			public bool IsPositive;
			public int LoopMin;
			public int LoopMax;
			public bool TriggerOnUse;
			public bool LoopWhileUsing;
			public bool Random;
			public int IntervalMin;
			public int IntervalMax;

			public bool OneShot { get { return LoopMin == 0 && LoopMax == 0; } }

			public SoundData()
			{ }
		}

		#endregion

		/// <summary>
		/// RouteToTarget places the sim on a ring between this radius and
		/// kRadiusFromWhichToDoScienceMax around the object.
		/// </summary>
		[Tunable]
		public static float kRadiusFromWhichToDoScienceMin = 2.0f;
		[Tunable]
		public static float kRadiusFromWhichToDoScienceMax = 3.0f;
		[Tunable]
		public static float kTimeToSpendDoingScienceInMinutes = 5.0f;
		/// <summary>
		/// Parameters for the area broadcaster created by ActivateBroadcaster for AoE moodlets.
		/// </summary>
		[Tunable]
		public static ReactionBroadcasterParams kMoodletBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Keyed by exact class. GetObjectData walks up base types to find the nearest registered
		/// entry.
		/// </summary>
		public static Dictionary<Type, ObjectData> sObjectData = new Dictionary<Type, ObjectData>();

		public static Dictionary<string, Size> sSizeNames = new Dictionary<string, Size>();

		/// <summary>
		/// Parallel lists: the chance at index i weights the outcome at index i. Every filter must
		/// remove from both lists at the same index.
		/// </summary>
		public static List<float> sOutcomeChances = new List<float>();
		public static List<OutcomeData> sOutcomes = new List<OutcomeData>();

		/// <summary>
		/// Moodlet and sound tables are split by their IsPositive column into the same kind of
		/// aligned chance/data pairs.
		/// </summary>
		public static List<float> sPositiveMoodletChances = new List<float>();
		public static List<MoodletData> sPositiveMoodletData = new List<MoodletData>();

		public static List<float> sPositiveSoundChances = new List<float>();
		public static List<SoundData> sPositiveSoundData = new List<SoundData>();

		public static List<float> sNegativeMoodletChances = new List<float>();
		public static List<MoodletData> sNegativeMoodletData = new List<MoodletData>();

		public static List<float> sNegativeSoundChances = new List<float>();
		public static List<SoundData> sNegativeSoundData = new List<SoundData>();

		/// <summary>
		/// Filled by LoadEffectData. Slots with no row stay null, and GetEffectName then returns
		/// null.
		/// </summary>
		public static string[] sEffectNames = new string[(int)EffectKey.NumEffectKeys];

		/// <summary>
		/// {0} is the worksheet and {1} the key, so LocalizeOutcomeString(actor, "FailureBreak")
		/// looks up "Gameplay/Excel/ScienceComponent/Outcomes:FailureBreakMessage".
		/// </summary>
		public static readonly string kLocalizationKey = "Gameplay/Excel/ScienceComponent/{0}:{1}";

		private const uint kOutcomeKeyKey = 0x07AE5E33U;

		private const uint kOutcomeContextKey = 0x07AE5E34U;

		/// <summary>
		/// Taken from the Min and Max columns of the row whose method is SuccessEnvironmentBoost.
		/// </summary>
		public static int sSuccessEnvironmentBoostMin;
		public static int sSuccessEnvironmentBoostMax;

		/// <summary>
		/// The applied outcome as exported: its table key and its context. ImportContent uses them
		/// to re-run Apply.
		/// </summary>
		private uint mOutcomeKey;
		private PersistableExportableContent mOutcomeContext;

		/// <summary>
		/// Set by Apply methods. While it is non-null the component stays attached, and a new
		/// outcome first undoes the old one.
		/// </summary>
		private UndoOutcome mUndoOutcome;

		private Dictionary<Slot, VisualEffect> mVisualEffects;

		/// <summary>
		/// These keys persist, unlike the cached references below, so ActiveMoodletData and
		/// ActiveSoundData can re-resolve the objects after a load. 0 means none.
		/// </summary>
		private uint mActiveMoodletDataKey;
		private uint mActiveSoundDataKey;

		[Persistable(false)]
		private MoodletData mActiveMoodletData;
		[Persistable(false)]
		private SoundData mActiveSoundData;

		private ReactionBroadcaster mMoodletBroadcaster;
		private AlarmHandle mSoundAlarm;
		private ObjectSound mSound;

		public int EnvironmentScoreBoost;

		/// <summary>
		/// Only sims given a buff with no timeout. The stop and leave handlers and
		/// ActivateMoodletUndo remove them and their buff.
		/// </summary>
		private List<Sim> mBuffedSims = new List<Sim>();

		public ScienceComponent()
		{ }
		public ScienceComponent(GameObject o)
			: base(o)
		{ }

		public override Type BaseType
		{
			get { return typeof(ScienceComponent); }
		}

		/// <summary>
		/// When the cache is empty but the key is set, searches the positive list and then the
		/// negative list and caches the first match. An unknown key returns null. The setter keeps
		/// the key in step, and null resets it to 0.
		/// </summary>
		private MoodletData ActiveMoodletData
		{
			get
			{
				if (mActiveMoodletData == null && mActiveMoodletDataKey != 0U)
				{
					foreach (MoodletData data in sPositiveMoodletData)
					{
						if (data.Key == mActiveMoodletDataKey)
						{
							mActiveMoodletData = data;
							return data;
						}
					}
					foreach (MoodletData data in sNegativeMoodletData)
					{
						if (data.Key == mActiveMoodletDataKey)
						{
							mActiveMoodletData = data;
							return data;
						}
					}
				}
				return mActiveMoodletData;
			}
			set
			{
				mActiveMoodletData = value;
				if (mActiveMoodletData == null)
				{
					mActiveMoodletDataKey = 0U;
					return;
				}
				mActiveMoodletDataKey = mActiveMoodletData.Key;
			}
		}

		/// <summary>
		/// Same lazy key lookup and key syncing as ActiveMoodletData, over the sound lists.
		/// </summary>
		private SoundData ActiveSoundData
		{
			get
			{
				if (mActiveSoundData == null && mActiveSoundDataKey != 0U)
				{
					foreach (SoundData data in sPositiveSoundData)
					{
						if (data.Key == mActiveSoundDataKey)
						{
							mActiveSoundData = data;
							return data;
						}
					}
					foreach (SoundData data in sNegativeSoundData)
					{
						if (data.Key == mActiveSoundDataKey)
						{
							mActiveSoundData = data;
							return data;
						}
					}
				}
				return mActiveSoundData;
			}
			set
			{
				mActiveSoundData = value;
				if (mActiveSoundData == null)
				{
					mActiveSoundDataKey = 0U;
					return;
				}
				mActiveSoundDataKey = mActiveSoundData.Key;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			StopVisualEffects();
			StopSounds();
			if (mMoodletBroadcaster != null)
			{
				mMoodletBroadcaster.Dispose();
				mMoodletBroadcaster = null;
			}
		}
		/// <summary>
		/// Clearing ActiveSoundData also resets the persisted sound key to 0.
		/// </summary>
		private void StopSounds()
		{
			AlarmManager.Global.RemoveAlarm(mSoundAlarm);
			if (mSound != null)
			{
				mSound.Stop();
				mSound.Dispose();
				mSound = null;
			}
			ActiveSoundData = null;
		}

		#region Localization and Outcomes

		/// <summary>
		/// Picks gendered text from actor.IsFemale.
		/// </summary>
		public static string LocalizeString(Sim actor, string worksheet, string key, params object[] args)
		{
			return Localization.LocalizeString(actor.IsFemale, string.Format(kLocalizationKey, worksheet, key), args);
		}

		public static string LocalizeOutcomeString(Sim actor, string key, params object[] args)
		{
			return LocalizeString(actor, "Outcomes", key + "Message", args);
		}

		#endregion

		#region Proxy

		/// <summary>
		/// Works on copies of the outcome tables. Every outcome is first invoked with testOnly
		/// true, and those reporting failure are dropped. Weighted draws then run the remaining
		/// ones for real, each removed once drawn, until one succeeds or none remain. For example,
		/// with chances [3,1,1] for A, B, C where all pass the test, A is tried first with
		/// probability 3/5. If A fails in apply mode, B and C are then equally likely.
		/// </summary>
		public static bool ChooseAndApplyOutcome(InteractionInstance ii)
		{
			Sim actor = ii.InstanceActor;
			GameObject target = (ii.Target as GameObject);
			ScienceComponent component = target.ScienceComponent;
			if (component == null)
			{
				target.AddComponent<ScienceComponent>();
				component = target.ScienceComponent;
			}
			if (component == null)
				return false;

			// Copies keep the static tables intact while entries are removed.
			List<float> outcomeChances = new List<float>(sOutcomeChances);
			List<OutcomeData> outcomes = new List<OutcomeData>(sOutcomes);
			for (int i = 0; i < outcomes.Count;)
			{
				MethodInfo testMethod = outcomes[i].Outcome;
				OutcomeResult result = (OutcomeResult)testMethod.Invoke(null, new object[] { actor, target, component, ii, true });
				if (!result.Success)
				{
					outcomeChances.RemoveAt(i);
					outcomes.RemoveAt(i);
				}
				else
					i++;
			}

			// The previous undo is held aside so that a new outcome's Apply can set its own
			// delegate, and it is restored if nothing succeeds.
			UndoOutcome undoOutcome = component.mUndoOutcome;
			component.mUndoOutcome = null;

			bool success = false;
			OutcomeData outcomeData = null;
			OutcomeResult outcomeResult = null;

			do
			{
				int index = RandomUtil.GetWeightedIndex(outcomeChances.ToArray());
				outcomeData = outcomes[index];
				MethodInfo outcomeMethod = outcomeData.Outcome;
				outcomeChances.RemoveAt(index);
				outcomes.RemoveAt(index);

				// In apply mode an outcome may act at once, for example starting a fire, breaking,
				// hiding or changing the upgrade, and it returns the context to keep.
				outcomeResult = (OutcomeResult)outcomeMethod.Invoke(null, new object[] { actor, target, component, ii, false });
				success = outcomeResult.Success;
			} while (!success && outcomes.Count > 0);

			if (success)
			{
				// The old outcome is undone only after a new one succeeded. The new outcome method
				// has already run, but its Apply has not yet set the new mUndoOutcome.
				if (undoOutcome != null)
				{
					undoOutcome(component);
				}
				component.mOutcomeKey = outcomeData.Key;
				component.mOutcomeContext = outcomeResult.Context;
				// Outcomes without an Apply leave mUndoOutcome null, so the component is removed
				// below.
				if (outcomeData.Apply != null)
				{
					outcomeData.Apply.Invoke(null, new object[] { target, component, component.mOutcomeContext });
				}
				// Of the outcomes here, only FailureVanish sets a thumbnail. That branch shows the
				// object's image and is not limited to selectable actors.
				if (outcomeResult.Thumbnail == ResourceKey.kInvalidResourceKey)
				{
					actor.ShowTNSIfSelectable(outcomeResult.Tns, StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
				}
				else
				{
					StyledNotification.Show(new StyledNotification.Format(outcomeResult.Tns, StyledNotification.NotificationStyle.kSystemMessage)
					{
						mObject1Key = new ThumbnailKey(outcomeResult.Thumbnail, ThumbnailSize.Medium)
					});
				}
			}
			else
			{
				actor.ShowTNSIfSelectable(LocalizeOutcomeString(actor, "FailedCompletely"), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
				// The earlier outcome stays in force and can still be undone.
				component.mUndoOutcome = undoOutcome;
			}

			if (component.mUndoOutcome == null)
			{
				target.RemoveComponent<ScienceComponent>();
			}

			return success;
		}

		/// <summary>
		/// Returns false when there is no component or nothing to undo. The delegate is not cleared
		/// when it reports false.
		/// </summary>
		public static bool UndoScience(InteractionInstance ii)
		{
			Sim actor = ii.InstanceActor;
			GameObject target = (ii.Target as GameObject);
			ScienceComponent component = target.ScienceComponent;
			if (component == null)
				return false;

			if (component.mUndoOutcome == null)
				return false;

			bool success = component.mUndoOutcome(component);
			if (success)
				target.RemoveComponent<ScienceComponent>();

			return success;
		}

		public static ObjectData GetObjectData(GameObject target)
		{
			return GetObjectData(target.GetType());
		}
		/// <summary>
		/// The nearest registered ancestor wins. If only a base class has a row, all of its
		/// subclasses use that row. Returns null when no type in the chain is registered.
		/// </summary>
		public static ObjectData GetObjectData(Type type)
		{
			ObjectData data = null;
			while (type != null)
			{
				if (sObjectData.TryGetValue(type, out data))
					return data;

				type = type.BaseType;
			}
			return null;
		}

		/// <summary>
		/// Linear search that returns the first match when keys repeat.
		/// </summary>
		public static OutcomeData GetOutcomeData(uint key)
		{
			foreach (OutcomeData data in sOutcomes)
			{
				if (data.Key == key)
					return data;
			}
			return null;
		}

		/// <summary>
		/// The positive list is searched first, so a key present in both lists resolves to the
		/// positive entry.
		/// </summary>
		public static MoodletData GetMoodletData(uint key)
		{
			foreach (MoodletData data in sPositiveMoodletData)
			{
				if (data.Key == key)
					return data;
			}
			foreach (MoodletData data in sNegativeMoodletData)
			{
				if (data.Key == key)
					return data;
			}
			return null;
		}

		public static SoundData GetSoundData(uint key)
		{
			foreach (SoundData data in sPositiveSoundData)
			{
				if (data.Key == key)
					return data;
			}
			foreach (SoundData data in sNegativeSoundData)
			{
				if (data.Key == key)
					return data;
			}
			return null;
		}

		/// <summary>
		/// Bit 0 holds the polarity, bit 1 the AoE flag, and the size index fills the bits above.
		/// Large (2), negative, in-use gives 2&lt;&lt;2 = 8, and Medium (1), positive, AoE gives
		/// 4|1|2 = 7.
		/// </summary>
		private static EffectKey GetEffectKey(Size size, bool isPositive, bool isAoe)
		{
			EffectKey key = (EffectKey)0;
			if (isPositive)
				key |= EffectKey.IsPositive;
			if (isAoe)
				key |= EffectKey.IsAoe;
			int sizeValue = (((int)(size)) << 2);
			key |= (EffectKey)sizeValue;
			return key;
		}

		private static string GetEffectName(Size size, bool isPositive, bool isAoe)
		{
			EffectKey key = GetEffectKey(size, isPositive, isAoe);
			return sEffectNames[(int)key];
		}

		/// <summary>
		/// Uses the AoE or in-use slots of the owner's class and does nothing when that list is
		/// empty.
		/// </summary>
		private void StartVisualEffects(bool isPositive, bool isAoe)
		{
			ObjectData owner;
			Slot[] slots;
			Size size;
			GetVisualEffectSlots(isAoe, out owner, out slots, out size);

			if (slots.Length > 0)
			{
				StartVisualEffects(size, isPositive, isAoe, slots);
			}
		}
		private void GetVisualEffectSlots(bool isAoe, out ObjectData owner, out Slot[] slots, out Size size)
		{
			owner = GetObjectData(this.Owner);

			if (isAoe)
			{
				slots = owner.AoeSlots;
				size = owner.AoeSize;
			}
			else
			{
				slots = owner.UseSlots;
				size = owner.UseSize;
			}
		}
		/// <summary>
		/// Starts one effect of the same name on each slot, parented to the owner, and records it
		/// by slot in a new dictionary.
		/// </summary>
		private void StartVisualEffects(Size size, bool isPositive, bool isAoe, Slot[] slots)
		{
			string effectName = GetEffectName(size, isPositive, isAoe);
			mVisualEffects = new Dictionary<Slot, VisualEffect>();
			foreach (Slot slot in slots)
			{
				VisualEffect effect = VisualEffect.Create(effectName);
				effect.ParentTo(this.Owner, slot);
				effect.Start();
				mVisualEffects[slot] = effect;
			}
		}

		/// <summary>
		/// Does nothing when no effects are recorded, so repeated calls are harmless.
		/// </summary>
		private void StopVisualEffects()
		{
			if (mVisualEffects != null)
			{
				foreach (VisualEffect effect in mVisualEffects.Values)
				{
					effect.Stop();
					effect.Dispose();
				}
				mVisualEffects = null;
			}
		}

		/// <summary>
		/// The broadcaster reports through OnEntered and OnExited, which raise SimEnteredArea and
		/// SimLeftArea.
		/// </summary>
		private void ActivateBroadcaster()
		{
			mMoodletBroadcaster = new ReactionBroadcaster(this.Owner, kMoodletBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(this.OnEntered), new ReactionBroadcaster.BroadcastCallback(this.OnExited));
		}

		/// <summary>
		/// broadcast true gives area mode, where a broadcaster grants the buff. false gives in-use
		/// mode, driven by use-list events. Effects use the slots of the same mode.
		/// </summary>
		private void ActivateMoodlet(MoodletData data, bool broadcast)
		{
			ActiveMoodletData = data;

			if (broadcast)
			{
				SimEnteredArea += new ScienceComponentCallback(UseMoodlet_SimEnteredArea);
				SimLeftArea += new ScienceComponentCallback(UseMoodlet_SimLeftArea);
				ActivateBroadcaster();
			}
			else
			{
				SimStartedUsingObject += new ScienceComponentCallback(UseMoodlet_SimStartedUsingObject);
				SimStoppedUsingObject += new ScienceComponentCallback(UseMoodlet_SimStoppedUsingObject);
			}

			mUndoOutcome = ActivateMoodletUndo;

			ObjectData owner;
			Slot[] slots;
			Size size;
			GetVisualEffectSlots(broadcast, out owner, out slots, out size);

			StartVisualEffects(size, data.IsPositive, broadcast, slots);
		}

		/// <summary>
		/// Infers the mode from whether a broadcaster exists.
		/// </summary>
		private static bool ActivateMoodletUndo(ScienceComponent component)
		{
			if (component.mMoodletBroadcaster == null)
			{
				while (component.mBuffedSims.Count > 0)
				{
					// Raises SimStoppedUsingObject while the moodlet handler is still subscribed.
					// That handler removes the last sim from mBuffedSims, which is what shrinks
					// the list, so the unsubscription must come after this loop.
					component.OnRemoveFromUseList(component.mBuffedSims[component.mBuffedSims.Count - 1]);
				}
				component.SimStartedUsingObject -= (component.UseMoodlet_SimStartedUsingObject);
				component.SimStoppedUsingObject -= (component.UseMoodlet_SimStoppedUsingObject);
			}
			else
			{
				component.mMoodletBroadcaster.Dispose();
				component.mMoodletBroadcaster = null;
				component.SimEnteredArea -= (component.UseMoodlet_SimEnteredArea);
				component.SimLeftArea -= (component.UseMoodlet_SimLeftArea);
			}
			component.ActiveMoodletData = null;
			component.StopVisualEffects();
			return true;
		}

		#endregion

		#region Sim activities

		#region Outcomes

		/// <summary>
		/// Always available. Apply mode draws a Gaussian value between the Min and Max columns and
		/// truncates it to int. DataKey is left 0.
		/// </summary>
		private static OutcomeResult SuccessEnvironmentBoost(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			bool success = true;

			if (testOnly || !success)
				return new OutcomeResult(success);

			SimpleContext context = new SimpleContext(0U, (int)RandomUtil.RandomFloatGaussianDistribution(sSuccessEnvironmentBoostMin, sSuccessEnvironmentBoostMax));
			return new OutcomeResult(LocalizeOutcomeString(actor, "SuccessEnvironmentBoost"), context);
		}

		/// <summary>
		/// Sets the boost and starts positive area effects. It runs again on import, which restores
		/// the boost from the context.
		/// </summary>
		private static void ImportEnvironmentBoost(GameObject target, ScienceComponent component, SimpleContext context)
		{
			component.EnvironmentScoreBoost = (int)context.Arg0;
			component.StartVisualEffects(true, true);
			component.mUndoOutcome = SuccessEnvironmentBoostUndo;
		}

		private static bool SuccessEnvironmentBoostUndo(ScienceComponent component)
		{
			component.EnvironmentScoreBoost = 0;
			component.StopVisualEffects();
			return true;
		}

		/// <summary>
		/// Available only when the upgradable component offers at least one upgrade other than the
		/// current one. The current upgrade is saved as a byte for undo before a random pick from
		/// the rest. With possible [A,B,C] and current B, the context holds B and the new upgrade
		/// is A or C.
		/// </summary>
		private static OutcomeResult SuccessRandomUpgrade(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			UpgradableComponent c = target.UpgradableComponent;
			List<Upgrade> upgrades = null;
			bool success = false;
			if (c != null)
			{
				if (c.PossibleUpgrades != null)
				{
					upgrades = new List<Upgrade>(c.PossibleUpgrades);
					foreach (Upgrade up in upgrades)
					{
						if (c.CurrentUpgrade != up)
						{
							success = true;
							break;
						}
					}
				}
			}

			if (testOnly || !success)
				return new OutcomeResult(success);

			SimpleContext context = new SimpleContext(0U, (ulong)(byte)c.CurrentUpgrade);

			upgrades.Remove(c.CurrentUpgrade);
			c.CurrentUpgrade = RandomUtil.GetRandomObjectFromList(upgrades);

			return new OutcomeResult(LocalizeOutcomeString(actor, "SuccessRandomUpgrade"), context);
		}

		/// <summary>
		/// Only installs the undo delegate. The upgrade itself was already changed by
		/// SuccessRandomUpgrade, so nothing is reapplied here.
		/// </summary>
		private static void ImportUpgrade(GameObject target, ScienceComponent component, SimpleContext context)
		{
			component.mUndoOutcome = SuccessRandomUpgradeUndo;
		}

		/// <summary>
		/// Restores the saved upgrade from the low byte of Arg0.
		/// </summary>
		private static bool SuccessRandomUpgradeUndo(ScienceComponent component)
		{
			component.Owner.UpgradableComponent.CurrentUpgrade = (Upgrade)(byte)((component.mOutcomeContext as SimpleContext).Arg0);
			return true;
		}

		private static OutcomeResult SuccessPerpetualFire(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return new OutcomeResult(false);
		}

		/// <summary>
		/// Available only when the owner's class has slots for the mode and at least one moodlet
		/// row is enabled for it. The context stores the moodlet key and the AoE flag, which
		/// ImportMoodlet passes on as the broadcast choice. A positive AoE pick uses the
		/// "SuccessUseMoodletAoe" message.
		/// </summary>
		private static OutcomeResult UseMoodlet(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly, bool isPositive, bool isAoe)
		{
			ObjectData owner;
			Slot[] slots;
			Size size;
			component.GetVisualEffectSlots(isAoe, out owner, out slots, out size);

			bool success = (slots.Length > 0);

			if (!success)
				return new OutcomeResult(success);

			List<MoodletData> data = new List<MoodletData>(isPositive ? sPositiveMoodletData : sNegativeMoodletData);
			List<float> chances = new List<float>(isPositive ? sPositiveMoodletChances : sNegativeMoodletChances);
			// Keep only moodlets enabled for this mode (the AoE column for area-of-effect, the
			// InUse column for use), removing each entry's chance too so the two lists stay
			// aligned. If this filter empties the list, the outcome is not available.
			for (int i = 0; i < data.Count;)
			{
				if (data[i].Aoe && isAoe || data[i].Use && !isAoe)
				{
					i++;
				}
				else
				{
					data.RemoveAt(i);
					chances.RemoveAt(i);
				}
			}

			if (testOnly || data.Count == 0)
				return new OutcomeResult(data.Count > 0);

			float chance;
			MoodletData moodletData = RandomUtil.GetWeightedRandomObjectFromList<MoodletData>(chances, data, out chance);

			SimpleContext context = new SimpleContext(moodletData.Key, isAoe);

			string key = (isPositive ? "Success" : "Failure") + "UseMoodlet" + (isAoe ? "Aoe" : "InUse");
			string tns = LocalizeOutcomeString(actor, key);

			return new OutcomeResult(tns, context);
		}

		/// <summary>
		/// Arg0Bool true restores area mode with a broadcaster, and false restores in-use mode.
		/// </summary>
		private static void ImportMoodlet(GameObject target, ScienceComponent component, SimpleContext context)
		{
			MoodletData data = GetMoodletData(context.DataKey);
			component.ActivateMoodlet(data, context.Arg0Bool);
		}

		/// <summary>
		/// These four wrappers fix polarity and mode so each has the exact parameter list
		/// LoadOutcomeData looks up by reflection.
		/// </summary>
		private static OutcomeResult SuccessUseMoodletInUse(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseMoodlet(actor, target, component, ii, testOnly, true, false);
		}

		private static OutcomeResult SuccessUseMoodletAoe(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseMoodlet(actor, target, component, ii, testOnly, true, true);
		}

		private static OutcomeResult FailureUseMoodletInUse(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseMoodlet(actor, target, component, ii, testOnly, false, false);
		}

		private static OutcomeResult FailureUseMoodletAoe(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseMoodlet(actor, target, component, ii, testOnly, false, true);
		}

		#endregion

		#region Sounds

		/// <summary>
		/// Random mode keeps only Random rows. In-use mode keeps rows with LoopWhileUsing or
		/// TriggerOnUse. A row with both Random and TriggerOnUse set survives either filter. The
		/// outcome is unavailable when nothing is left.
		/// </summary>
		private static OutcomeResult UseSound(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly, bool isPositive, bool isRandom)
		{
			bool success = true;

			List<float> chances;
			List<SoundData> data;
			if (isPositive)
			{
				chances = new List<float>(sPositiveSoundChances);
				data = new List<SoundData>(sPositiveSoundData);
			}
			else
			{
				chances = new List<float>(sNegativeSoundChances);
				data = new List<SoundData>(sNegativeSoundData);
			}
			for (int i = 0; i < data.Count; )
			{
				if (isRandom && data[i].Random)
				{
					// Keep it
					i++;
				}
				else
				{
					if (!isRandom)
					{
						if (data[i].LoopWhileUsing || data[i].TriggerOnUse)
						{
							// Keep it
							i++;
							continue;
						}
					}
					// Discard it
					chances.RemoveAt(i);
					data.RemoveAt(i);
				}
			}

			success = (chances.Count > 0);

			if (testOnly || !success)
				return new OutcomeResult(success);

			float chance;
			SoundData soundData = RandomUtil.GetWeightedRandomObjectFromList<SoundData>(chances, data, out chance);

			// Arg0 carries the random flag that ActivateSound uses to choose its mode.
			SimpleContext context = new SimpleContext(soundData.Key, isRandom);

			string key = (isPositive ? "Success" : "Failure") + "UseSound" + (isRandom ? "Random" : "InUse");
			string tns = LocalizeOutcomeString(actor, key);

			return new OutcomeResult(tns, context);
		}

		private static void ImportSound(GameObject target, ScienceComponent component, SimpleContext context)
		{
			SoundData data = GetSoundData(context.DataKey);
			component.ActivateSound(data, context.Arg0Bool);
		}

		/// <summary>
		/// Random mode starts the alarm cycle at once and leaves area effects running. In-use mode
		/// subscribes to use-list events and starts in-use effects. Either way mUndoOutcome is set
		/// first.
		/// </summary>
		private void ActivateSound(SoundData data, bool isRandom)
		{
			ActiveSoundData = data;
			mSound = new ObjectSound(this.Owner.ObjectId, ActiveSoundData.Name);
			mUndoOutcome = ActivateSoundUndo;

			if (isRandom)
			{
				SoundAlarmCallback();
				StopVisualEffects();
				StartVisualEffects(data.IsPositive, true);
			}
			else
			{
				SimStartedUsingObject += UseSound_SimStartedUsingObject;
				SimStoppedUsingObject += UseSound_SimStoppedUsingObject;
				StartVisualEffects(data.IsPositive, false);
			}
		}

		/// <summary>
		/// The parameter is the same component. Removing handlers that were never added, as in
		/// random mode, has no effect in C#.
		/// </summary>
		private bool ActivateSoundUndo(ScienceComponent ignored)
		{
			SimStartedUsingObject -= UseSound_SimStartedUsingObject;
			SimStoppedUsingObject -= UseSound_SimStoppedUsingObject;
			AlarmManager.Global.RemoveAlarm(mSoundAlarm);
			mSoundAlarm = AlarmHandle.kInvalidHandle;
			mSound.Stop();
			mSound.Dispose();
			mSound = null;
			ignored.StopVisualEffects();
			return true;
		}

		/// <summary>
		/// Waits a random IntervalMin..IntervalMax game minutes and then calls SoundAlarmCallback
		/// again.
		/// </summary>
		private void SoundAlarmStart()
		{
			float time = RandomUtil.GetFloat((float)this.ActiveSoundData.IntervalMin, (float)this.ActiveSoundData.IntervalMax);
			mSoundAlarm = AlarmManager.Global.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(SoundAlarmCallback), "SoundAlarmCallback", AlarmType.DeleteOnReset, this.Owner);
		}
		/// <summary>
		/// A one-shot sound plays once with area effects, which stop after 7 minutes before the
		/// next interval is scheduled. A looping sound plays for LoopMin..LoopMax minutes, then the
		/// sound and effects stop and the next interval starts. With interval 30..60 and loop 2..5,
		/// the cycle is 30 to 60 minutes of silence, then 2 to 5 minutes of sound.
		/// </summary>
		private void SoundAlarmCallback()
		{
			StartVisualEffects(ActiveSoundData.IsPositive, true);
			if (this.ActiveSoundData.OneShot)
			{
				mSound.Start();
				mSoundAlarm = AlarmManager.Global.AddAlarm(7.0f, TimeUnit.Minutes, new AlarmTimerCallback(SoundAlarmStopVisualEffectsAndRestartAlarm), "SoundAlarmStopLoop", AlarmType.DeleteOnReset, this.Owner);
			}
			else
			{
				SoundAlarmStartLoop(new AlarmTimerCallback(SoundAlarmStopLoopStopVisualEffectsAndAndRestartAlarm));
			}
		}
		private void SoundAlarmStopVisualEffectsAndRestartAlarm()
		{
			StopVisualEffects();
			SoundAlarmStart();
		}
		/// <summary>
		/// The handle is kept in mSoundAlarm so undo can cancel the pending stop.
		/// </summary>
		private void SoundAlarmStartLoop(AlarmTimerCallback next)
		{
			mSound.StartLoop();
			float time = RandomUtil.GetFloat((float)this.ActiveSoundData.LoopMin, (float)this.ActiveSoundData.LoopMax);
			mSoundAlarm = AlarmManager.Global.AddAlarm(time, TimeUnit.Minutes, next, "SoundAlarmStopLoop", AlarmType.DeleteOnReset, this.Owner);
		}
		/// <summary>
		/// Used in in-use mode. Resetting the handle lets the next user start another timed loop.
		/// </summary>
		private void SoundAlarmStopLoop()
		{
			mSound.Stop();
			mSoundAlarm = AlarmHandle.kInvalidHandle;
		}
		private void SoundAlarmStopLoopStopVisualEffectsAndAndRestartAlarm()
		{
			mSound.Stop();
			SoundAlarmStopVisualEffectsAndRestartAlarm();
		}

		private static OutcomeResult SuccessUseSoundInUse(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseSound(actor, target, component, ii, testOnly, true, false);
		}

		private static OutcomeResult SuccessUseSoundRandom(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseSound(actor, target, component, ii, testOnly, true, true);
		}

		private static OutcomeResult FailureUseSoundInUse(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseSound(actor, target, component, ii, testOnly, false, false);
		}

		private static OutcomeResult FailureUseSoundRandom(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			return UseSound(actor, target, component, ii, testOnly, false, true);
		}

		#endregion

		/// <summary>
		/// Available only when the object is on the actor's home lot. The AddFire result becomes
		/// Success, so if no fire starts the selection loop tries another outcome.
		/// </summary>
		private static OutcomeResult FailureCatchOnFire(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			bool success = true;
			if (target.LotCurrent != actor.LotHome)
			{
				success = false;
			}

			if (testOnly || !success)
				return new OutcomeResult(success);

			bool success2 = FireManager.AddFire(target);

			return new OutcomeResult(success2, LocalizeOutcomeString(actor, "FailureCatchOnFire"), null);
		}

		/// <summary>
		/// The actor is taken off the use list for the IsSafeToDelete check and put back, so its
		/// own interaction does not block the test. On the home lot the object is destroyed.
		/// Elsewhere it is hidden, and an alarm restores it through StolenObject into its recorded
		/// parent slot. The delay is the hours until the kleptomaniac reset time plus
		/// KleptoRespawnTimeDays×24, so 5 hours and 1 day give 29 hours.
		/// </summary>
		private static OutcomeResult FailureVanish(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			bool success = false;
			target.RemoveFromUseList(actor);
			success = target.IsSafeToDelete();
			target.AddToUseList(actor);

			if (testOnly || !success)
				return new OutcomeResult(success);
			// Taken before the object is destroyed or hidden, for the notification thumbnail.
			ResourceKey thumbnailKey = target.GetResourceKey();
			if (target.LotCurrent == actor.LotHome)
			{
				target.RemoveFromWorld();
				target.Destroy();
			}
			else
			{
				// Used when the object has no parent or is not found in any of its parent's slots.
				Slot slot = (Slot)0x4BE763D3U;
				GameObject container = (target.Parent) as GameObject;
				if (target.Parent != null)
				{
					foreach (Slot parentSlot in target.Parent.GetContainmentSlots())
					{
						if (target.Parent.GetContainedObject(parentSlot) == target)
						{
							slot = parentSlot;
							break;
						}
					}
					target.UnParent();
				}
				target.RemoveFromWorld();
				StolenObject stolenObject = new StolenObject(container, target, slot, SimClock.CurrentTime());
				target.AddAlarm(SimClock.HoursUntil(TraitTuning.KleptomaniacTraitResetObjectTime) + target.KleptoRespawnTimeDays * 24f, TimeUnit.Hours, stolenObject.ReplenishObject, "Kleptomaniac Trait: Replace Object", AlarmType.DeleteOnReset);
			}
			return new OutcomeResult(LocalizeOutcomeString(actor, "FailureVanish"), null, thumbnailKey);
		}

		/// <summary>
		/// Available only for a repairable object that is not broken and can break.
		/// </summary>
		private static OutcomeResult FailureBreak(Sim actor, GameObject target, ScienceComponent component, InteractionInstance ii, bool testOnly)
		{
			RepairableComponent repairable = target.Repairable;
			bool success = false;
			if (repairable != null && !repairable.Broken && repairable.CanBreak())
			{
				success = true;
			}

			if (testOnly || !success)
				return new OutcomeResult(success);

			repairable.DEBUGForceBreak(actor);

			return new OutcomeResult(LocalizeOutcomeString(actor, "FailureBreak"), null);
		}

		#endregion

		#region Events

		public event ScienceComponentCallback SimStartedUsingObject;
		public event ScienceComponentCallback SimEnteredArea;

		public event ScienceComponentCallback SimStoppedUsingObject;
		public event ScienceComponentCallback SimLeftArea;

		/// <summary>
		/// The actor is cast to Sim.
		/// </summary>
		internal void OnAddToUseList(IActor a)
		{
			if (this.SimStartedUsingObject != null)
				this.SimStartedUsingObject((Sim)a);
		}
		private void OnEntered(Sim a, ReactionBroadcaster broadcaster)
		{
			if (this.SimEnteredArea != null)
				this.SimEnteredArea(a);
		}

		internal void OnRemoveFromUseList(IActor a)
		{
			if (this.SimStoppedUsingObject != null)
				this.SimStoppedUsingObject((Sim)a);
		}
		private void OnExited(Sim a, ReactionBroadcaster broadcaster)
		{
			if (this.SimLeftArea != null)
				this.SimLeftArea(a);
		}

		/// <summary>
		/// Acts only in in-use mode (no broadcaster) and only for sims without the buff. Only
		/// no-timeout buffs are tracked for later removal.
		/// </summary>
		private void UseMoodlet_SimStartedUsingObject(Sim sim)
		{
			if (this.ActiveMoodletData != null && mMoodletBroadcaster == null)
			{
				if (!sim.BuffManager.HasElement(this.ActiveMoodletData.BuffName))
				{
					if (this.ActiveMoodletData.UseTimeout == -1)
					{
						mBuffedSims.Add(sim);
						sim.BuffManager.AddElement(this.ActiveMoodletData.BuffName, -1.0f, Origin.FromScienceComponent);
					}
					else
					{
						sim.BuffManager.AddElement(this.ActiveMoodletData.BuffName, (float)this.ActiveMoodletData.UseTimeout, Origin.FromScienceComponent);
					}
				}
			}
		}

		/// <summary>
		/// Area counterpart of the in-use handler, using the AoE timeout.
		/// </summary>
		private void UseMoodlet_SimEnteredArea(Sim sim)
		{
			if (this.ActiveMoodletData != null && mMoodletBroadcaster != null)
			{
				if (!sim.BuffManager.HasElement(this.ActiveMoodletData.BuffName))
				{
					if (this.ActiveMoodletData.AoeTimeout == -1)
					{
						mBuffedSims.Add(sim);
						sim.BuffManager.AddElement(this.ActiveMoodletData.BuffName, -1.0f, Origin.FromScienceComponent);
					}
					else
					{
						sim.BuffManager.AddElement(this.ActiveMoodletData.BuffName, (float)this.ActiveMoodletData.AoeTimeout, Origin.FromScienceComponent);
					}
				}
			}
		}
		/// <summary>
		/// Only tracked sims lose the buff here. Timed buffs expire on their own.
		/// </summary>
		private void UseMoodlet_SimStoppedUsingObject(Sim sim)
		{
			if (!mBuffedSims.Remove(sim))
				return;
			if (this.ActiveMoodletData != null && mMoodletBroadcaster == null)
			{
				sim.BuffManager.RemoveElement(this.ActiveMoodletData.BuffName);
			}
		}

		private void UseMoodlet_SimLeftArea(Sim sim)
		{
			if (!mBuffedSims.Remove(sim))
				return;
			if (this.ActiveMoodletData != null && mMoodletBroadcaster != null)
			{
				sim.BuffManager.RemoveElement(this.ActiveMoodletData.BuffName);
			}
		}

		/// <summary>
		/// A LoopWhileUsing sound loops until use stops, and a one-shot plays once. Otherwise a
		/// timed loop starts only if no alarm is pending, so several users do not stack alarms.
		/// </summary>
		private void UseSound_SimStartedUsingObject(Sim sim)
		{
			if (this.ActiveSoundData == null)
				return;
			if (this.ActiveSoundData.LoopWhileUsing)
			{
				mSound.StartLoop();
			}
			else if (this.ActiveSoundData.OneShot)
			{
				mSound.Start();
			}
			else if (mSoundAlarm == AlarmHandle.kInvalidHandle)
			{
				SoundAlarmStartLoop(new AlarmTimerCallback(SoundAlarmStopLoop));
			}
		}

		/// <summary>
		/// Only LoopWhileUsing sounds stop here. Timed loops end on their alarm.
		/// </summary>
		private void UseSound_SimStoppedUsingObject(Sim sim)
		{
			if (this.ActiveSoundData != null && this.ActiveSoundData.LoopWhileUsing)
			{
				mSound.Stop();
			}
		}

		#endregion

		#region Routing

		/// <summary>
		/// Routes to the topmost parent, to a point between the min and max radius, facing it,
		/// within its room. If planning fails, it replans once with DesireIgnoreSubset off. The
		/// DoRoute result is returned whatever the plan result was.
		/// </summary>
		public static bool RouteToTarget(Sim Actor, IGameObject Target)
		{
			IGameObject destinationTarget = Target;
			while (destinationTarget.Parent != null)
			{
				destinationTarget = destinationTarget.Parent;
			}
			Route route = Actor.CreateRoute();
			RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
			destination.mCenterPoint = destinationTarget.Position;
			destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
			destination.mfMaxRadius = kRadiusFromWhichToDoScienceMax;
			destination.mfMinRadius = kRadiusFromWhichToDoScienceMin;
			destination.mfPreferredSpacing = 0.1f;
			destination.mTargetObject = destinationTarget;
			route.AddDestination(destination);
			route.SetValidRooms(destinationTarget.LotCurrent.LotId, new int[] { destinationTarget.RoomId });
			RoutePlanResult planResult = route.Plan();
			if (!planResult.Succeeded())
			{
				route.SetOption(Route.RouteOption.DesireIgnoreSubset, false);
				planResult = route.Plan();
			}
			return Actor.DoRoute(route);
		}

		#endregion

		#region CustomContent

		/// <summary>
		/// The key is always written. The context goes into a child only when one exists, and a
		/// context export failure fails the whole export.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			if (!base.ExportContent(resKeyTable, objIdTable, writer))
				return false;

			writer.WriteUint32(kOutcomeKeyKey, mOutcomeKey);
			if (mOutcomeContext != null)
			{
				IPropertyStreamWriter context = writer.CreateChild(kOutcomeContextKey);
				if (!mOutcomeContext.ExportContent(resKeyTable, objIdTable, context))
					return false;
				context.CommitChild();
			}

			return true;
		}

		/// <summary>
		/// An unknown outcome key fails the import. Apply re-runs only when a context child exists.
		/// Without one, mUndoOutcome stays null.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			if (!base.ImportContent(resKeyTable, objIdTable, reader))
				return false;

			reader.ReadUint32(kOutcomeKeyKey, out this.mOutcomeKey, 0U);
			OutcomeData data = GetOutcomeData(mOutcomeKey);
			if (data == null)
				return false;

			IPropertyStreamReader context = reader.GetChild(kOutcomeContextKey);
			if (context != null)
			{
				mOutcomeContext = data.ContextType.GetConstructor(new Type[] { }).Invoke(null) as PersistableExportableContent;
				mOutcomeContext.ImportContent(resKeyTable, objIdTable, context);

				if (data.Apply != null)
				{
					data.Apply.Invoke(null, new object[] { Owner, this, mOutcomeContext });
				}
			}
			else
			{
				mOutcomeContext = null;
			}
			
			return true;
		}

		#endregion

		#region Startup

		/// <summary>
		/// Sizes must load before Objects and Effects, which resolve size names through sSizeNames.
		/// Missing tables are skipped. Rows are appended, so each call adds entries again.
		/// </summary>
		public static void Startup()
		{
			XmlDbData data = XmlDbData.ReadData("ScienceComponent");
			if (data == null)
				return;

			XmlDbTable outcomeTable = null;
			data.Tables.TryGetValue("Outcomes", out outcomeTable);
			LoadOutcomeData(outcomeTable);

			XmlDbTable sizeTable = null;
			data.Tables.TryGetValue("Sizes", out sizeTable);
			LoadSizeData(sizeTable);

			XmlDbTable objectTable = null;
			data.Tables.TryGetValue("Objects", out objectTable);
			LoadObjectData(objectTable);

			XmlDbTable moodletTable = null;
			data.Tables.TryGetValue("Moodlets", out moodletTable);
			LoadMoodletData(moodletTable);

			XmlDbTable soundTable = null;
			data.Tables.TryGetValue("Sounds", out soundTable);
			LoadSoundData(soundTable);

			XmlDbTable effectTable = null;
			data.Tables.TryGetValue("Effects", out effectTable);
			LoadEffectData(effectTable);
		}

		/// <summary>
		/// A row is skipped when its class, outcome method or context type cannot be resolved, when
		/// the context type does not derive from PersistableExportableContent, or when a named
		/// Apply method is not found. Only complete rows are added.
		/// </summary>
		private static void LoadOutcomeData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				string classAssembler = row.GetString("Outcome_Class");
				Type classType = Type.GetType(classAssembler, false);
				if (classType == null)
					continue;

				OutcomeData data = new OutcomeData();
				data.Key = (uint)row.GetHex("Key");
				string methodName = row.GetString("Outcome_Method");
				data.Outcome = classType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Sim), typeof(GameObject), typeof(ScienceComponent), typeof(InteractionInstance), typeof(bool) }, null);
				if (data.Outcome == null)
					continue;
				// The boost range is captured from this row even if a later check skips the row.
				if (methodName == "SuccessEnvironmentBoost")
				{
					sSuccessEnvironmentBoostMin = row.GetInt("Min");
					sSuccessEnvironmentBoostMax = row.GetInt("Max");
				}

				string contextNamer = row.GetString("Outcome_Export_Class");
				data.ContextType = Type.GetType(classAssembler + "+" + contextNamer, false);
				if (data.ContextType == null || !typeof(PersistableExportableContent).IsAssignableFrom(data.ContextType))
					continue;

				string exportMethodName = row.GetString("Outcome_Import");
				if (!string.IsNullOrEmpty(exportMethodName))
				{
					data.Apply = classType.GetMethod(exportMethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(GameObject), typeof(ScienceComponent), data.ContextType }, null);
					if (data.Apply == null)
						continue;
				}

				// The chance and the data are appended together, which keeps the parallel lists
				// aligned.
				float chance = row.GetFloat("Chance");

				sOutcomeChances.Add(chance);
				sOutcomes.Add(data);
			}
		}

		/// <summary>
		/// A later row with the same name overwrites the earlier one.
		/// </summary>
		private static void LoadSizeData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				int size = row.GetInt("Index");
				string name = row.GetString("Name");
				if (size < 0 || size > 15)
					continue;
				sSizeNames[name] = (Size)size;
			}
		}

		/// <summary>
		/// A row is skipped when its type is unknown, a slot list is absent, or a size name is not
		/// in sSizeNames. Slot names are hashed into Slot values.
		/// </summary>
		private static void LoadObjectData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				string dllName = row.GetString("Assembly");
				string className = row.GetString("ClassName");
				Type type = Type.GetType(className + "," + dllName, false);
				if (type == null)
					continue;

				ObjectData data = new ObjectData();
				List<string> slotNames;

				slotNames = row.GetStringList("AOE_Slots", ',');
				if (slotNames == null)
					continue;
				data.AoeSlots = new Slot[slotNames.Count];
				for (int i = 0; i < slotNames.Count; i++)
				{
					data.AoeSlots[i] = Slots.Hash(slotNames[i]);
				}

				string sizeName = row.GetString("AOE_Size");
				if (!sSizeNames.TryGetValue(sizeName, out data.AoeSize))
					continue;

				slotNames = row.GetStringList("InUse_Slots", ',');
				if (slotNames == null)
					continue;
				data.UseSlots = new Slot[slotNames.Count];
				for (int i = 0; i < slotNames.Count; i++)
				{
					data.UseSlots[i] = Slots.Hash(slotNames[i]);
				}

				sizeName = row.GetString("InUse_Size");
				if (!sSizeNames.TryGetValue(sizeName, out data.UseSize))
					continue;

				sObjectData[type] = data;
			}
		}

		/// <summary>
		/// Rows whose Moodlet name does not parse into BuffNames are skipped.
		/// </summary>
		private static void LoadMoodletData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				bool isPositive = row.GetBool("IsPositive");
				float chance = row.GetFloat("Chance");
				MoodletData data = new MoodletData();
				if (!row.TryGetEnum<BuffNames>("Moodlet", out data.BuffName, BuffNames.Undefined))
					continue;
				data.Key = (uint)row.GetHex("Key");
				data.IsPositive = row.GetBool("IsPositive");
				data.Aoe = row.GetBool("AoE");
				data.AoeTimeout = row.GetInt("AoE_Timeout");
				data.Use = row.GetBool("InUse");
				data.UseTimeout = row.GetInt("InUse_Timeout");

				if (isPositive)
				{
					sPositiveMoodletChances.Add(chance);
					sPositiveMoodletData.Add(data);
				}
				else
				{
					sNegativeMoodletChances.Add(chance);
					sNegativeMoodletData.Add(data);
				}
			}
		}

		/// <summary>
		/// Every row is added. Its IsPositive column decides the list.
		/// </summary>
		private static void LoadSoundData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				float chance = row.GetFloat("Chance");
				SoundData data = new SoundData();
				data.Key = (uint)row.GetHex("Key");
				data.Name = row.GetString("SoundName");

				data.IsPositive = row.GetBool("IsPositive");
				data.LoopMin = row.GetInt("LoopMin");
				data.LoopMax = row.GetInt("LoopMax");
				data.TriggerOnUse = row.GetBool("TriggerOnUse");
				data.LoopWhileUsing = row.GetBool("LoopWhileUsing");
				data.Random = row.GetBool("Random");
				data.IntervalMin = row.GetInt("IntervalMin");
				data.IntervalMax = row.GetInt("IntervalMax");

				if (data.IsPositive)
				{
					sPositiveSoundChances.Add(chance);
					sPositiveSoundData.Add(data);
				}
				else
				{
					sNegativeSoundChances.Add(chance);
					sNegativeSoundData.Add(data);
				}
			}
		}

		/// <summary>
		/// Rows with an unknown size name are skipped. A later row with the same size, polarity and
		/// mode overwrites the earlier effect name.
		/// </summary>
		private static void LoadEffectData(XmlDbTable table)
		{
			if (table == null)
				return;

			foreach (XmlDbRow row in table.Rows)
			{
				string sizeName = row.GetString("Size");
				bool isPositive = row.GetBool("IsPositive");
				bool isAoe = row.GetBool("IsAoe");
				string effectName = row.GetString("EffectName");
				Size size;
				if (!sSizeNames.TryGetValue(sizeName, out size))
					continue;

				EffectKey key = GetEffectKey(size, isPositive, isAoe);
				sEffectNames[(int)key] = effectName;
			}
		}

		#endregion
	}
}
