/*
 * Queues, times and displays the thought, speech and scream balloon effects shown above one game
 * object, usually a Sim, and builds the static table that balloons are picked from by key. At
 * load, CreateBalloonTable reads the Balloons XML tables into sBalloons, a map from key to
 * weighted list, and GetBalloonData draws a weighted entry and turns it into a BalloonData or
 * DoubleBalloonData. ShowBalloon filters a balloon by the Sim's state, cooldowns and queue size,
 * inserts it into mPendingBalloons ordered by priority then age, and at once tries to display the
 * head. Update, called with a time delta, ages out expired balloons and cooldowns and lets
 * ActiveBalloonUpdate swap in the next balloon, while blockers hold back display until all are
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ThoughtBalloons
{
	[Persistable]
	public class ThoughtBalloonManager
	{
		/// <summary>
		/// Cooldown entry. time counts down by the delta passed to Update, and key is the icon
		/// string, ObjectGuid, ResourceKey or ThumbnailKey chosen in AddToQueue.
		/// </summary>
		public class CoolDownInfo
		{
			public float time;
			public object key;
		}

		/// <summary>
		/// One weighted option for a balloon key in sBalloons; Weight feeds the weighted random
		/// pick in GetBalloonData.
		/// </summary>
		public class WeightedBalloon : IWeightable
		{
			public string mBalloonName;

			/// <summary>
			/// Set only when the name refers to a method on Conversation; GetBalloonData invokes it
			/// statically with the actor as its single argument to get an icon name.
			/// </summary>
			public readonly MethodInfo mBalloonFunction;

			public ThoughtBalloonAxis mBalloonAxis;

			public string mDoubleBalloonName;

			public ThoughtBalloonAxis mDoubleBalloonAxis;

			public float mWeight;

			public float Weight
			{
				get
				{
					return mWeight;
				}
			}

			private WeightedBalloon()
			{
			}

			public WeightedBalloon(string balloonName, ThoughtBalloonAxis balloonAxis, string doubleBalloonName, ThoughtBalloonAxis doubleBalloonAxis, float weight)
			{
				// A name containing "GetSpeechBalloon" is treated as a method name, and
				// mBalloonName is left empty so GetBalloonData knows the icon comes from the
				// method's result. If no public method of that name exists, GetMethod yields null
				// and the balloon name still stays empty.
				if (balloonName.Contains("GetSpeechBalloon"))
				{
					Type typeFromHandle = typeof(Conversation);
					mBalloonFunction = typeFromHandle.GetMethod(balloonName);
					mBalloonName = "";
				}
				else
				{
					mBalloonName = balloonName;
				}
				mBalloonAxis = balloonAxis;
				mDoubleBalloonName = doubleBalloonName;
				mDoubleBalloonAxis = doubleBalloonAxis;
				mWeight = weight;
			}
		}

		/// <summary>
		/// One balloon to show. Validity, priority, duration and cooldown are fixed at
		/// construction, and the effect name is recomputed whenever the type or an axis changes.
		/// </summary>
		[Persistable]
		public class BalloonData : IComparable
		{
			public Vector3 mOffset = Vector3.Zero;

			public ThoughtBalloonCooldown mCoolDown = ThoughtBalloonCooldown.Short;

			private ThoughtBalloonTypes mBalloonType;

			private string mIcon = "";

			public string mEffectName;

			/// <summary>
			/// Set from the sim clock at construction. Waiting time and display time both count
			/// from here, so with the default tuning a Short balloon is gone 5 sim minutes after
			/// creation, however long it waited.
			/// </summary>
			public DateAndTime mEnqueueTime;

			/// <summary>
			/// Minutes of sim time, taken from GetDuration.
			/// </summary>
			public float mDuration;

			public ThoughtBalloonPriority mPriority;

			public ThoughtBallonNumBubbles mNumBubbles;

			protected bool mValidBalloon = true;

			private ThoughtBalloonAxis mAxis;

			public bool mUseThumbnailKey;

			public ThumbnailKey mThumbnailKey;

			public ThoughtBalloonFlags mFlags;

			public bool IsValid
			{
				get
				{
					return mValidBalloon;
				}
				set
				{
					mValidBalloon = value;
				}
			}

			public string Icon
			{
				get
				{
					return mIcon;
				}
			}

			public ThoughtBalloonTypes BalloonType
			{
				get
				{
					return mBalloonType;
				}
				set
				{
					mBalloonType = value;
					mEffectName = GetEffectName(this);
				}
			}

			/// <summary>
			/// Write-only; converts the duration enum to minutes using the tunables.
			/// </summary>
			public ThoughtBalloonDuration Duration
			{
				set
				{
					mDuration = GetDuration(value);
				}
			}

			public virtual string LowIcon
			{
				get
				{
					return mIcon;
				}
				set
				{
					mIcon = value;
				}
			}

			public virtual ThoughtBalloonAxis LowAxis
			{
				get
				{
					return mAxis;
				}
				set
				{
					mAxis = value;
					mEffectName = GetEffectName(this);
				}
			}

			public virtual ThumbnailKey HighThumbKey
			{
				get
				{
					return default(ThumbnailKey);
				}
			}

			public virtual bool UseHighThumbKey
			{
				get
				{
					return false;
				}
			}

			public virtual string HighIcon
			{
				get
				{
					return "";
				}
			}

			/// <summary>
			/// Single balloons report no high bubble, and kInternalCodeDoNotUse makes GetAxisString
			/// add nothing to the effect name.
			/// </summary>
			public virtual ThoughtBalloonAxis HighAxis
			{
				get
				{
					return ThoughtBalloonAxis.kInternalCodeDoNotUse;
				}
				set
				{
				}
			}

			/// <summary>
			/// Placeholder returned by GetBalloonData when nothing usable was found. It is always
			/// invalid, so ShowBalloon ignores it.
			/// </summary>
			public BalloonData()
			{
				mValidBalloon = false;
			}

			/// <summary>
			/// Medium priority, short duration and cooldown, neutral axis; invalid when the icon is
			/// null or empty.
			/// </summary>
			public BalloonData(string icon)
				: this(ThoughtBalloonTypes.kThoughtBalloon, ThoughtBalloonPriority.Medium, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.Short, ThoughtBalloonAxis.kNeutral, icon, ThumbnailKey.kInvalidThumbnailKey, useThumbnailKey: false, ThoughtBalloonFlags.None, Vector3.Zero)
			{
			}

			public BalloonData(ThumbnailKey thumbnailKey)
				: this(ThoughtBalloonTypes.kThoughtBalloon, ThoughtBalloonPriority.Medium, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.Short, ThoughtBalloonAxis.kNeutral, "", thumbnailKey, useThumbnailKey: true, ThoughtBalloonFlags.None, Vector3.Zero)
			{
			}

			/// <summary>
			/// The type is assigned before mAxis, so the name built by the BalloonType setter uses
			/// the default axis; the explicit GetEffectName call below rebuilds it once all fields
			/// are set. A balloon is invalid when it relies on an icon string that is empty, or on
			/// a thumbnail key that has neither a valid desc key nor a valid template object.
			/// </summary>
			protected BalloonData(ThoughtBalloonTypes type, ThoughtBalloonPriority priority, ThoughtBalloonDuration duration, ThoughtBalloonCooldown coolDown, ThoughtBalloonAxis axis, string icon, ThumbnailKey thumbnailKey, bool useThumbnailKey, ThoughtBalloonFlags thoughtBalloonFlags, Vector3 offSet)
			{
				mEnqueueTime = SimClock.CurrentTime();
				mIcon = icon;
				mDuration = GetDuration(duration);
				mPriority = priority;
				mNumBubbles = ThoughtBallonNumBubbles.kSingleBalloon;
				BalloonType = type;
				mAxis = axis;
				mThumbnailKey = thumbnailKey;
				mUseThumbnailKey = useThumbnailKey;
				mFlags = thoughtBalloonFlags;
				mCoolDown = coolDown;
				mEffectName = GetEffectName(this);
				mOffset = offSet;
				if (!mUseThumbnailKey && string.IsNullOrEmpty(mIcon))
				{
					mValidBalloon = false;
				}
				if (mUseThumbnailKey && mThumbnailKey.mDescKey == ResourceKey.kInvalidResourceKey && !mThumbnailKey.mTemplateObjectId.IsValid)
				{
					mValidBalloon = false;
				}
			}

			/// <summary>
			/// Sorts larger priority values first. Equal priorities never compare equal: the
			/// earlier enqueue time goes first, and a tie in time returns -1. Example: this Medium
			/// at t5 against another Medium at t3 gives 1, so this one goes after.
			/// </summary>
			public int CompareTo(object o)
			{
				BalloonData balloonData = (BalloonData)o;
				int priorityOrder = balloonData.mPriority.CompareTo(mPriority);
				if (priorityOrder == 0)
				{
					return (!(mEnqueueTime > balloonData.mEnqueueTime)) ? (-1) : 1;
				}
				return priorityOrder;
			}
		}

		/// <summary>
		/// Two-bubble balloon. The base fields describe the low bubble and the fields here describe
		/// the high one; the balloon is invalid if either bubble lacks a usable icon or thumbnail.
		/// </summary>
		public class DoubleBalloonData : BalloonData
		{
			private ThoughtBalloonAxis mHighBallonAxis;

			private bool mHighUseThumbKey;

			private ThumbnailKey mHighBallonThumbKey = default(ThumbnailKey);

			private string mHighBallonIcon = "";

			public override ThumbnailKey HighThumbKey
			{
				get
				{
					return mHighBallonThumbKey;
				}
			}

			public override bool UseHighThumbKey
			{
				get
				{
					return mHighUseThumbKey;
				}
			}

			public override string HighIcon
			{
				get
				{
					return mHighBallonIcon;
				}
			}

			public override ThoughtBalloonAxis HighAxis
			{
				get
				{
					return mHighBallonAxis;
				}
				set
				{
					mHighBallonAxis = value;
					mEffectName = GetEffectName(this);
				}
			}

			/// <summary>
			/// Leaves mValidBalloon false through the base default constructor.
			/// </summary>
			public DoubleBalloonData()
			{
			}

			public DoubleBalloonData(string lowBallonIcon, string highBalloonIcon)
				: this(lowBallonIcon, ThumbnailKey.kInvalidThumbnailKey, useLowKey: false, highBalloonIcon, ThumbnailKey.kInvalidThumbnailKey, useHighKey: false)
			{
			}

			public DoubleBalloonData(ThumbnailKey lowThumbnailKey, string highBalloonIcon)
				: this("", lowThumbnailKey, useLowKey: true, highBalloonIcon, ThumbnailKey.kInvalidThumbnailKey, useHighKey: false)
			{
			}

			public DoubleBalloonData(string lowBallonIcon, ThumbnailKey highThumbnailKey)
				: this(lowBallonIcon, ThumbnailKey.kInvalidThumbnailKey, useLowKey: false, "", highThumbnailKey, useHighKey: true)
			{
			}

			public DoubleBalloonData(ThumbnailKey lowThumbnailKey, ThumbnailKey highThumbnailKey)
				: this("", lowThumbnailKey, useLowKey: true, "", highThumbnailKey, useHighKey: true)
			{
			}

			protected DoubleBalloonData(string lowBalloonIcon, ThumbnailKey lowThumbKey, bool useLowKey, string highBalloonIcon, ThumbnailKey highThumbKey, bool useHighKey)
				: this(ThoughtBalloonTypes.kThoughtBalloon, ThoughtBalloonPriority.Medium, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.Short, ThoughtBalloonAxis.kNeutral, lowBalloonIcon, lowThumbKey, useLowKey, ThoughtBalloonAxis.kNeutral, highBalloonIcon, highThumbKey, useHighKey, ThoughtBalloonFlags.None)
			{
			}

			protected DoubleBalloonData(ThoughtBalloonTypes type, ThoughtBalloonPriority priority, ThoughtBalloonDuration duration, ThoughtBalloonCooldown coolDown, ThoughtBalloonAxis lowBalloonAxis, string lowBallonIcon, ThumbnailKey lowThumbKey, bool lowUseThumbKey, ThoughtBalloonAxis highBalloonAxis, string highBallonIcon, ThumbnailKey highThumbKey, bool highUseThumbKey, ThoughtBalloonFlags thoughtBalloonFlags)
				: base(type, priority, duration, coolDown, lowBalloonAxis, lowBallonIcon, lowThumbKey, lowUseThumbKey, thoughtBalloonFlags, Vector3.Zero)
			{
				mHighBallonIcon = highBallonIcon;
				mNumBubbles = ThoughtBallonNumBubbles.kDoubleBalloon;
				mHighBallonAxis = highBalloonAxis;
				mHighUseThumbKey = highUseThumbKey;
				mHighBallonThumbKey = highThumbKey;
				// The base constructor built the name while mHighBallonAxis still had its default
				// value, so it is rebuilt now that the high axis is known.
				mEffectName = GetEffectName(this);
				if (!mHighUseThumbKey && string.IsNullOrEmpty(mHighBallonIcon))
				{
					mValidBalloon = false;
				}
				if (mHighUseThumbKey && mHighBallonThumbKey.mDescKey == ResourceKey.kInvalidResourceKey && !mHighBallonThumbKey.mTemplateObjectId.IsValid)
				{
					mValidBalloon = false;
				}
			}
		}

		/// <summary>
		/// Receives the icon name, the Sim's id, and whether to show (true) or hide (false) the
		/// balloon in the skewer.
		/// </summary>
		public delegate void SkewerBalloonEventDelegte(string thumbnailName, ObjectGuid sim, bool show);

		/// <summary>
		/// Texture override slots in the balloon effect, one for the low bubble and one for the
		/// high bubble.
		/// </summary>
		private const int kLowOverrideIndex = 2;

		private const int kHighOverrideIndex = 4;

		/// <summary>
		/// Queue cap. AddToQueue still admits High and Extreme_ShowInSkewer balloons beyond it.
		/// </summary>
		private const int kMaxNumberOfBalloonsToQueue = 20;

		private static SkewerBalloonEventDelegte sShowSkewerBalloonHandlers;

		[Tunable]
		[TunableComment("Duration of short thought balloons")]
		private static float kDurationShort = 5f;

		[Tunable]
		[TunableComment("Duration of short thought balloons")]
		private static float kDurationMedium = 10f;

		[TunableComment("Duration of short thought balloons")]
		[Tunable]
		private static float kDurationLong = 30f;

		[TunableComment("None cooldown of thought balloons")]
		[Tunable]
		private static float kCooldownNone = 0f;

		[Tunable]
		[TunableComment("Short cooldown of thought balloons")]
		private static float kCooldownShort = 10f;

		[TunableComment("Medium cooldown of thought balloons")]
		[Tunable]
		private static float kCooldownMedium = 30f;

		[Tunable]
		[TunableComment("Long cooldown of thought balloons")]
		private static float kCooldownLong = 100f;

		/// <summary>
		/// The effect now on screen. Null means nothing is shown, which ActiveBalloonUpdate
		/// requires before it activates the next balloon.
		/// </summary>
		[Persistable(false)]
		private VisualEffect mEffect;

		/// <summary>
		/// Kept sorted by InsertToQueue using BalloonData.CompareTo, so index 0 is always the next
		/// candidate.
		/// </summary>
		[Persistable(false)]
		private List<BalloonData> mPendingBalloons = new List<BalloonData>();

		[Persistable(false)]
		private BalloonData mCurrentBalloon;

		[Persistable(false)]
		private List<CoolDownInfo> mCoolDownList = new List<CoolDownInfo>();

		private GameObject mParent;

		/// <summary>
		/// ObjectId values of objects now blocking display; balloons are shown only while this list
		/// is empty.
		/// </summary>
		private List<ulong> mBalloonBlockers = new List<ulong>();

		/// <summary>
		/// Maps each balloon key to its weighted options; filled by ParseBalloonData and read by
		/// GetBalloonData.
		/// </summary>
		public static Dictionary<string, List<WeightedBalloon>> sBalloons = new Dictionary<string, List<WeightedBalloon>>();

		/// <summary>
		/// Keys whose rows name a ReferencedKey instead of a balloon; UpdateReferences copies the
		/// referenced lists into sBalloons under these keys.
		/// </summary>
		private static Dictionary<string, ThoughtBalloonReferenceKey> mReferencedKeys = new Dictionary<string, ThoughtBalloonReferenceKey>();

		public BalloonData CurrentBalloon
		{
			get
			{
				return mCurrentBalloon;
			}
		}

		public bool AllowBalloons
		{
			get
			{
				return mBalloonBlockers.Count == 0;
			}
		}

		/// <summary>
		/// True while a balloon is shown or waiting.
		/// </summary>
		public bool HasBallon
		{
			get
			{
				if (mCurrentBalloon == null)
				{
					return mPendingBalloons.Count > 0;
				}
				return true;
			}
		}

		/// <summary>
		/// Lets the caller skip Update when idle. It stays true while cooldowns remain, because
		/// cooldowns only count down inside Update.
		/// </summary>
		public bool NeedsToUpdate
		{
			get
			{
				if (mCoolDownList.Count <= 0)
				{
					return HasBallon;
				}
				return true;
			}
		}

		/// <summary>
		/// The handler list is static, so it is shared by all managers; RemoveActiveBalloon and
		/// MakeBalloonActive raise it only for Sim parents.
		/// </summary>
		public static event SkewerBalloonEventDelegte sShowSkewerBalloon
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sShowSkewerBalloonHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sShowSkewerBalloonHandlers -= value;
			}
		}

		public ThoughtBalloonManager()
		{
		}

		public ThoughtBalloonManager(GameObject parent)
		{
			mParent = parent;
		}

		/// <summary>
		/// Stops any shown effect at once; pending balloons and cooldowns are left in place.
		/// </summary>
		public void Dispose()
		{
			RemoveActiveBalloon(softTransition: false);
		}

		/// <summary>
		/// The current balloon fades out, and the next one is picked on the following Update.
		/// Returns false when the balloon is neither current nor pending.
		/// </summary>
		public bool KillBalloon(BalloonData balloon)
		{
			if (mCurrentBalloon == balloon)
			{
				RemoveActiveBalloon(softTransition: true);
				mCurrentBalloon = null;
				return true;
			}
			if (mPendingBalloons.Remove(balloon))
			{
				return true;
			}
			return false;
		}

		public static void CreateBalloonTable()
		{
			XmlDbData data = XmlDbData.ReadData("Balloons");
			ParseBalloonData(data);
		}

		/// <summary>
		/// Each table uses its own key column. References are resolved only after all four tables
		/// are read, so a reference may point to a key from any of them.
		/// </summary>
		public static void ParseBalloonData(XmlDbData data)
		{
			ParseBalloonListData(data, "Idle", "IdleKey", sBalloons);
			ParseBalloonListData(data, "Topic", "Key", sBalloons);
			ParseBalloonListData(data, "Social", "ActionKey", sBalloons);
			ParseBalloonListData(data, "Random", "Key", sBalloons);
			UpdateReferences();
		}

		/// <summary>
		/// A row with a key starts a group, and later rows with an empty key add more weighted
		/// options to that group, tracked by lastKey. Example: a row keyed "Idle1" followed by two
		/// blank-keyed rows yields a three-entry list. A key already in the dictionary keeps its
		/// list, but blank-keyed rows after it still append to it.
		/// </summary>
		public static void ParseBalloonListData(XmlDbData data, string tableName, string keyName, Dictionary<string, List<WeightedBalloon>> balloonDictionary)
		{
			data.Tables.TryGetValue(tableName, out var table);
			string lastKey = string.Empty;
			foreach (XmlDbRow row in table.Rows)
			{
				string key = row.GetString(keyName);
				if (key != string.Empty)
				{
					string referencedKey = row.GetString("ReferencedKey");
					if (referencedKey != string.Empty)
					{
						string referenceAxisText = row.GetString("BalloonAxis");
						ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(referenceAxisText, out var referenceAxis, ThoughtBalloonAxis.kNeutral);
						mReferencedKeys.Add(key, new ThoughtBalloonReferenceKey(referencedKey, referenceAxis));
					}
					else if (!balloonDictionary.ContainsKey(key))
					{
						string balloonName = row.GetString("BalloonName");
						string balloonAxisText = row.GetString("BalloonAxis");
						ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(balloonAxisText, out var balloonAxis, ThoughtBalloonAxis.kNeutral);
						string doubleBalloonName = row.GetString("DoubleBalloonName");
						string doubleBalloonAxisText = row.GetString("DoubleBalloonAxis");
						ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(doubleBalloonAxisText, out var doubleBalloonAxis, ThoughtBalloonAxis.kNeutral);
						float weight = row.GetFloat("Weight");
						List<WeightedBalloon> list = new List<WeightedBalloon>();
						list.Add(new WeightedBalloon(balloonName, balloonAxis, doubleBalloonName, doubleBalloonAxis, weight));
						balloonDictionary.Add(key, list);
					}
					lastKey = key;
					continue;
				}
				// Blank-keyed rows are skipped when no open group exists, which includes rows
				// after a reference row whose key is not in the dictionary.
				if (!(lastKey != string.Empty) || !balloonDictionary.ContainsKey(lastKey))
				{
					continue;
				}
				balloonDictionary.TryGetValue(lastKey, out var existingList);
				string extraBalloonName = row.GetString("BalloonName");
				string extraAxisText = row.GetString("BalloonAxis");
				ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(extraAxisText, out var extraAxis, ThoughtBalloonAxis.kNeutral);
				string extraDoubleBalloonName = row.GetString("DoubleBalloonName");
				string extraDoubleAxisText = row.GetString("DoubleBalloonAxis");
				ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(extraDoubleAxisText, out var extraDoubleAxis, ThoughtBalloonAxis.kNeutral);
				float extraWeight = row.GetFloat("Weight");
				existingList.Add(new WeightedBalloon(extraBalloonName, extraAxis, extraDoubleBalloonName, extraDoubleAxis, extraWeight));
			}
		}

		/// <summary>
		/// A non-neutral axis on the reference row becomes the low axis of every copied entry; a
		/// neutral one reuses the referenced entries themselves. References to keys missing from
		/// sBalloons are dropped.
		/// </summary>
		private static void UpdateReferences()
		{
			foreach (string key in mReferencedKeys.Keys)
			{
				ThoughtBalloonReferenceKey thoughtBalloonReferenceKey = mReferencedKeys[key];
				if (!sBalloons.TryGetValue(thoughtBalloonReferenceKey.ReferenceKey, out var referencedList))
				{
					continue;
				}
				List<WeightedBalloon> list = new List<WeightedBalloon>();
				if (thoughtBalloonReferenceKey.Axis != ThoughtBalloonAxis.kNeutral)
				{
					foreach (WeightedBalloon item in referencedList)
					{
						list.Add(new WeightedBalloon(item.mBalloonName, thoughtBalloonReferenceKey.Axis, item.mDoubleBalloonName, item.mDoubleBalloonAxis, item.mWeight));
					}
				}
				else
				{
					list.AddRange(referencedList);
				}
				sBalloons.Add(key, list);
			}
		}

		/// <summary>
		/// Never returns null. An unknown or null key, or a method that yields no icon, gives an
		/// invalid BalloonData that ShowBalloon rejects.
		/// </summary>
		public static BalloonData GetBalloonData(string actionKey, Sim actor)
		{
			if (actionKey != null && sBalloons.ContainsKey(actionKey))
			{
				BalloonData balloonData = null;
				List<WeightedBalloon> list = sBalloons[actionKey];
				WeightedBalloon weightedBalloon = RandomUtil.GetWeightedRandomObjectFromList(list.ToArray()) as WeightedBalloon;
				if (weightedBalloon.mBalloonFunction != null)
				{
					object[] parameters = new object[1] { actor };
					string icon = (string)weightedBalloon.mBalloonFunction.Invoke(null, parameters);
					if (!string.IsNullOrEmpty(icon))
					{
						// The icon name is stripped of its known prefixes and split on
						// underscores. The first part that parses as a FavoriteMusicType picks the
						// product version, whose group id locates the PNG; if no part parses,
						// kDefault is used.
						if (actionKey == "Favorite Music")
						{
							FavoriteMusicType musicType = FavoriteMusicType.kNone;
							string musicName = icon.Replace("cas_favorites_music_i_", string.Empty);
							musicName = musicName.Replace("cas_favs_music_i_", string.Empty);
							string[] nameParts = musicName.Split('_');
							foreach (string value in nameParts)
							{
								if (ParserFunctions.TryParseEnum<FavoriteMusicType>(value, out musicType, FavoriteMusicType.kNone))
								{
									break;
								}
							}
							if (musicType == FavoriteMusicType.kNone)
							{
								musicType = FavoriteMusicType.kDefault;
							}
							ProductVersion version = Responder.Instance.GetProductVersionForStereoStation(musicType);
							uint groupId = ResourceUtils.ProductVersionToGroupId(version);
							ResourceKey key = ResourceKey.CreatePNGKey(icon, groupId);
							balloonData = new BalloonData(new ThumbnailKey(key, ThumbnailSize.Medium));
						}
						else
						{
							balloonData = new BalloonData(icon);
						}
						// An icon that is itself a balloon key is resolved one more level. A
						// second weighted pick replaces LowIcon, and weightedBalloon now refers to
						// that pick, so its double name and axes decide the steps below.
						if (balloonData != null && balloonData.IsValid && sBalloons.ContainsKey(balloonData.LowIcon))
						{
							List<WeightedBalloon> list2 = sBalloons[balloonData.LowIcon];
							weightedBalloon = (RandomUtil.GetWeightedRandomObjectFromList(list2.ToArray()) as WeightedBalloon);
							balloonData.LowIcon = weightedBalloon.mBalloonName;
						}
					}
					else
					{
						return new BalloonData();
					}
				}
				// When the chosen entry has no plain name, as with a method-driven entry, the low
				// bubble reuses the icon built above.
				if (weightedBalloon.mDoubleBalloonName != "")
				{
					if (weightedBalloon.mBalloonName == "")
					{
						balloonData = new DoubleBalloonData(balloonData.LowIcon, weightedBalloon.mDoubleBalloonName);
					}
					else
					{
						balloonData = new DoubleBalloonData(weightedBalloon.mBalloonName, weightedBalloon.mDoubleBalloonName);
					}
					balloonData.LowAxis = weightedBalloon.mBalloonAxis;
					balloonData.HighAxis = weightedBalloon.mDoubleBalloonAxis;
				}
				else
				{
					// A method-driven entry keeps the balloon built from the method's icon, and
					// only a valid balloon gets the entry's axis.
					if (weightedBalloon.mBalloonName != "")
					{
						balloonData = new BalloonData(weightedBalloon.mBalloonName);
					}
					if (balloonData != null && balloonData.IsValid)
					{
						balloonData.LowAxis = weightedBalloon.mBalloonAxis;
					}
					else
					{
						balloonData = new BalloonData();
					}
				}
				return balloonData;
			}
			return new BalloonData();
		}

		public static BalloonData GetRandomBalloon(Sim actor)
		{
			return GetBalloonData("Random", actor);
		}

		/// <summary>
		/// Works in two phases. First it retires the current balloon if that balloon expired or a
		/// pending one has a strictly higher priority; then, when nothing is blocked or shown, it
		/// takes the head of the queue. A pre-empted balloon is re-queued with Ignore so its own
		/// cooldown does not reject it, and it keeps its enqueue time, so it still expires on
		/// schedule.
		/// </summary>
		private void ActiveBalloonUpdate()
		{
			if (mCurrentBalloon != null)
			{
				bool expired = SimClock.ElapsedTime(TimeUnit.Minutes, mCurrentBalloon.mEnqueueTime) >= mCurrentBalloon.mDuration;
				if (expired || (mPendingBalloons.Count > 0 && mPendingBalloons[0].mPriority > mCurrentBalloon.mPriority))
				{
					RemoveActiveBalloon(softTransition: true);
					if (!expired)
					{
						mCurrentBalloon.mCoolDown = ThoughtBalloonCooldown.Ignore;
						AddToQueue(mCurrentBalloon);
					}
					mCurrentBalloon = null;
				}
			}
			// When the current balloon was just removed above, mEffect is null here, so the next
			// balloon can start in the same call.
			if (!AllowBalloons || !(mEffect == null) || mPendingBalloons.Count <= 0)
			{
				return;
			}
			// A head balloon that expired or fails CheckIfAddOrShow is dropped and the method
			// recurses, so one call consumes stale entries until one is shown or the queue is
			// empty. The Sim's state is checked again because it may have changed since
			// ShowBalloon.
			if (SimClock.ElapsedTime(TimeUnit.Minutes, mPendingBalloons[0].mEnqueueTime) < mPendingBalloons[0].mDuration)
			{
				BalloonData balloonData = mPendingBalloons[0];
				mPendingBalloons.Remove(balloonData);
				if (CheckIfAddOrShow(balloonData))
				{
					MakeBalloonActive(balloonData);
				}
				else if (mPendingBalloons.Count > 0)
				{
					ActiveBalloonUpdate();
				}
			}
			else
			{
				mPendingBalloons.Remove(mPendingBalloons[0]);
				if (mPendingBalloons.Count > 0)
				{
					ActiveBalloonUpdate();
				}
			}
		}

		/// <summary>
		/// delta drives only the cooldowns, in whatever unit the caller uses; balloon lifetimes are
		/// measured on the sim clock. Expired items are gathered first and removed afterwards
		/// because a List cannot change while it is being enumerated.
		/// </summary>
		public void Update(float delta)
		{
			ArrayList arrayList = new ArrayList();
			foreach (BalloonData pendingBalloon in mPendingBalloons)
			{
				if (SimClock.ElapsedTime(TimeUnit.Minutes, pendingBalloon.mEnqueueTime) >= pendingBalloon.mDuration)
				{
					arrayList.Add(pendingBalloon);
				}
			}
			foreach (BalloonData item in arrayList)
			{
				mPendingBalloons.Remove(item);
			}
			arrayList.Clear();
			foreach (CoolDownInfo coolDown in mCoolDownList)
			{
				coolDown.time -= delta;
				// A cooldown of None (0) expires on the first Update after it is added.
				if (coolDown.time <= 0f || coolDown.key == null)
				{
					arrayList.Add(coolDown);
				}
			}
			foreach (CoolDownInfo expiredCoolDown in arrayList)
			{
				mCoolDownList.Remove(expiredCoolDown);
			}
			ActiveBalloonUpdate();
		}

		/// <summary>
		/// For a Sim parent, skewer handlers are always told to hide, even if nothing was shown
		/// there.
		/// </summary>
		private void RemoveActiveBalloon(bool softTransition)
		{
			if (mEffect != null)
			{
				VisualEffect.TransitionType transitionType = ((!softTransition) ? VisualEffect.TransitionType.HardTransition : VisualEffect.TransitionType.SoftTransition);
				mEffect.Stop(transitionType);
				mEffect.Dispose();
				mEffect = null;
			}
			if (sShowSkewerBalloonHandlers != null)
			{
				Sim sim = mParent as Sim;
				if (sim != null)
				{
					sShowSkewerBalloonHandlers(string.Empty, sim.ObjectId, false);
				}
			}
		}

		/// <summary>
		/// Each bubble's icon comes from its thumbnail key when that key's desc key has the type id
		/// checked below, using its instance and group ids; otherwise it comes from the 64-bit hash
		/// of the icon string with group 0. When both bubbles resolve, one double override sets
		/// them together; otherwise each bubble is set on its own, falling back to the thumbnail
		/// key when no hash was found.
		/// </summary>
		private void MakeBalloonActive(BalloonData bData)
		{
			mCurrentBalloon = bData;
			mEffect = VisualEffect.Create(bData.mEffectName);
			ParentEffectToSim();
			bool hasLowIcon = false;
			bool hasHighIcon = false;
			ulong iconHash = 0uL;
			ulong highIconHash = 0uL;
			uint groupId = 0u;
			uint highGroupId = 0u;
			if (bData.mUseThumbnailKey && bData.mThumbnailKey.mDescKey.TypeId == 796721156u)
			{
				hasLowIcon = true;
				iconHash = bData.mThumbnailKey.mDescKey.InstanceId;
				groupId = bData.mThumbnailKey.mDescKey.GroupId;
			}
			else if (bData.LowIcon != "")
			{
				hasLowIcon = true;
				iconHash = ResourceUtils.HashString64(bData.LowIcon);
			}
			if (bData.mNumBubbles == ThoughtBallonNumBubbles.kDoubleBalloon)
			{
				if (bData.UseHighThumbKey && bData.HighThumbKey.mDescKey.TypeId == 796721156u)
				{
					hasHighIcon = true;
					highIconHash = bData.HighThumbKey.mDescKey.InstanceId;
					highGroupId = bData.HighThumbKey.mDescKey.GroupId;
				}
				else if (bData.HighIcon != "")
				{
					hasHighIcon = true;
					highIconHash = ResourceUtils.HashString64(bData.HighIcon);
				}
			}
			if (hasLowIcon && hasHighIcon)
			{
				mEffect.SetEffectDoubleTextureOverride(iconHash, kLowOverrideIndex, groupId, highIconHash, kHighOverrideIndex, highGroupId);
			}
			else
			{
				// Extreme_ShowInSkewer balloons are also announced to skewer handlers, but only
				// when the Sim is off screen.
				if (bData.mPriority == ThoughtBalloonPriority.Extreme_ShowInSkewer && sShowSkewerBalloonHandlers != null)
				{
					Sim sim = mParent as Sim;
					if (sim != null && !World.IsObjectOnScreen(sim.ObjectId))
					{
						sShowSkewerBalloonHandlers(bData.LowIcon, sim.ObjectId, true);
					}
				}
				SetBalloonEffects(!hasLowIcon, bData.mThumbnailKey, iconHash, isHighBalloon: false, groupId);
				if (bData.mNumBubbles == ThoughtBallonNumBubbles.kDoubleBalloon)
				{
					SetBalloonEffects(!hasHighIcon, bData.HighThumbKey, highIconHash, isHighBalloon: true, highGroupId);
				}
			}
			mEffect.Start();
		}

		/// <summary>
		/// Public so callers can re-attach the current effect. A Sim uses its headline attachment,
		/// at the hat joint when an offset is set. Other objects use the hat joint if they have it
		/// and a fixed default slot otherwise; with an offset, the effect is placed once at the
		/// slot position plus the offset instead of being parented.
		/// </summary>
		public void ParentEffectToSim()
		{
			if (mEffect == null)
			{
				return;
			}
			BalloonData bData = mCurrentBalloon;
			if (mParent is Sim)
			{
				Sim sim = mParent as Sim;
				if (bData.mOffset != Vector3.Zero)
				{
					sim.ParentHeadlineFx(mEffect, Sim.FXJoints.HatGrip, bData.mOffset);
				}
				else
				{
					sim.ParentHeadlineFx(mEffect);
				}
				return;
			}
			Slot slot = (Slot)831137837u;
			if (mParent.GetSlotPosition(Sim.FXJoints.HatGrip) != Vector3.Empty)
			{
				slot = Sim.FXJoints.HatGrip;
			}
			if (bData.mOffset != Vector3.Zero)
			{
				Vector3 positionOfSlot = mParent.GetPositionOfSlot(slot);
				Vector3 position = positionOfSlot + bData.mOffset;
				mEffect.SetPosAndOrient(position, mParent.ForwardVector, mParent.UpVector);
			}
			else
			{
				mEffect.ParentTo(mParent, slot);
			}
		}

		/// <summary>
		/// Chooses override slot 2 or 4 from isHighBalloon. If there is no thumbnail to use and no
		/// nonzero hash, the effect is disposed and cleared, and false is returned.
		/// </summary>
		private bool SetBalloonEffects(bool useThumbnailKey, ThumbnailKey key, ulong iconHash, bool isHighBalloon, uint groupId)
		{
			if (mEffect == null)
			{
				return false;
			}
			int override_index = ((!isHighBalloon) ? kLowOverrideIndex : kHighOverrideIndex);
			if (useThumbnailKey)
			{
				// Thumbnail overrides are always requested at medium size.
				key.mSize = ThumbnailSize.Medium;
				mEffect.SetEffectThumbnailTextureOverride(key, override_index);
			}
			else if (iconHash != 0)
			{
				mEffect.SetEffectTextureOverride(iconHash, override_index, groupId);
			}
			else
			{
				mEffect.Dispose();
				mEffect = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each blocker is stored once, by its ObjectId value. Adding one hides the current balloon
		/// at once; if that balloon has not expired, it is re-queued with Ignore cooldown so it can
		/// reappear after the last blocker is removed.
		/// </summary>
		public void AddBlocker(GameObject blocker)
		{
			if (!mBalloonBlockers.Contains(blocker.ObjectId.Value))
			{
				mBalloonBlockers.Add(blocker.ObjectId.Value);
			}
			if (mCurrentBalloon != null)
			{
				bool expired = SimClock.ElapsedTime(TimeUnit.Minutes, mCurrentBalloon.mEnqueueTime) >= mCurrentBalloon.mDuration;
				RemoveActiveBalloon(softTransition: true);
				if (!expired)
				{
					mCurrentBalloon.mCoolDown = ThoughtBalloonCooldown.Ignore;
					AddToQueue(mCurrentBalloon);
				}
				mCurrentBalloon = null;
			}
		}

		/// <summary>
		/// Nothing is shown here; the next Update resumes display once the list is empty.
		/// </summary>
		public void RemoveBlocker(GameObject blocker)
		{
			mBalloonBlockers.Remove(blocker.ObjectId.Value);
		}

		/// <summary>
		/// Validity is checked after CheckIfAddOrShow, and AddToQueue may still drop the balloon.
		/// An accepted balloon may be shown at once if nothing is on screen and nothing blocks.
		/// </summary>
		public void ShowBalloon(BalloonData bd)
		{
			if (CheckIfAddOrShow(bd) && bd.IsValid)
			{
				AddToQueue(bd);
				ActiveBalloonUpdate();
			}
		}

		/// <summary>
		/// Non-Sim parents accept every balloon. For a Sim, sleeping rejects balloons without
		/// ShowIfSleeping, and a posture that disallows non-scream balloons rejects all but scream
		/// balloons.
		/// </summary>
		private bool CheckIfAddOrShow(BalloonData balloonData)
		{
			GameObject parent = mParent;
			if (parent is Sim)
			{
				Sim sim = parent as Sim;
				if ((balloonData.mFlags & ThoughtBalloonFlags.ShowIfSleeping) == 0 && sim.IsSleeping)
				{
					return false;
				}
				if (balloonData.BalloonType != ThoughtBalloonTypes.kScreamBalloon && !sim.Posture.AllowNonScreamThoughBalloons)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Drops the balloon silently when headline effects are hidden by cheat, when a Sim is not
		/// in high-LOD simulation, or when a Sim has a death type set, unless it is a ghost not
		/// currently being killed by Urnstone.KillSim.
		/// </summary>
		private void AddToQueue(BalloonData bData)
		{
			if (Cheats.sHeadlineEffectsHidden)
			{
				return;
			}
			GameObject parent = mParent;
			if (parent is Sim)
			{
				Sim sim = parent as Sim;
				if (!sim.Autonomy.IsRunningHighLODSimulation)
				{
					return;
				}
				if (!sim.SimDescription.IsGhost || sim.InteractionQueue.GetCurrentInteraction() is Urnstone.KillSim)
				{
					Sims3.Gameplay.CAS.SimDescription.DeathType deathStyle = sim.SimDescription.DeathStyle;
					if (deathStyle != Sims3.Gameplay.CAS.SimDescription.DeathType.None)
					{
						return;
					}
				}
			}
			// Example: with 20 pending, a Medium balloon is dropped while a High one is inserted,
			// giving 21.
			if (mPendingBalloons.Count >= kMaxNumberOfBalloonsToQueue && bData.mPriority != ThoughtBalloonPriority.Extreme_ShowInSkewer && bData.mPriority != ThoughtBalloonPriority.High)
			{
				return;
			}
			// The cooldown key is picked in order: icon string, then template object, then a
			// valid desc key, then any other valid thumbnail. A balloon matching none of these
			// is not queued at all. The cooldown entry is added before the balloon is inserted, so
			// a repeat of the same icon within kCooldownShort (10) is rejected.
			if (bData.mCoolDown != ThoughtBalloonCooldown.Ignore)
			{
				object coolDownKey;
				if (!string.IsNullOrEmpty(bData.LowIcon))
				{
					if (IsInCoolDownList(bData.LowIcon))
					{
						return;
					}
					coolDownKey = bData.LowIcon;
				}
				else if (bData.mThumbnailKey.mTemplateObjectId != ObjectGuid.InvalidObjectGuid)
				{
					if (IsInCoolDownList(bData.mThumbnailKey.mTemplateObjectId))
					{
						return;
					}
					// The key is stored as the ObjectGuid, matching the lookup above.
					// IsInCoolDownList matches by exact key type.
					coolDownKey = bData.mThumbnailKey.mTemplateObjectId;
				}
				else if (bData.mUseThumbnailKey && bData.mThumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
				{
					if (IsInCoolDownList(bData.mThumbnailKey.mDescKey))
					{
						return;
					}
					coolDownKey = bData.mThumbnailKey.mDescKey;
				}
				else
				{
					if (!bData.mUseThumbnailKey || !(bData.mThumbnailKey != ThumbnailKey.kInvalidThumbnailKey))
					{
						return;
					}
					coolDownKey = bData.mThumbnailKey;
				}
				CoolDownInfo item = new CoolDownInfo
				{
					key = coolDownKey,
					time = GetCooldown(bData.mCoolDown)
				};
				mCoolDownList.Add(item);
			}
			InsertToQueue(bData);
		}

		/// <summary>
		/// Linear insert before the first entry that bData sorts ahead of, which keeps the list
		/// ordered; at equal priority, a newer balloon goes behind older ones.
		/// </summary>
		private void InsertToQueue(BalloonData bData)
		{
			int i = 0;
			while (true)
			{
				if (i == mPendingBalloons.Count || bData.CompareTo(mPendingBalloons[i]) < 0)
				{
					mPendingBalloons.Insert(i, bData);
					break;
				}
				i++;
			}
		}

		/// <summary>
		/// Unknown values fall back to the short duration.
		/// </summary>
		private static float GetDuration(ThoughtBalloonDuration duration)
		{
			return duration switch
			{
				ThoughtBalloonDuration.Short => kDurationShort, 
				ThoughtBalloonDuration.Medium => kDurationMedium, 
				ThoughtBalloonDuration.Long => kDurationLong, 
				_ => kDurationShort, 
			};
		}

		/// <summary>
		/// Unknown values, including Ignore, map to kCooldownNone, although AddToQueue never asks
		/// for Ignore.
		/// </summary>
		private static float GetCooldown(ThoughtBalloonCooldown cooldown)
		{
			return cooldown switch
			{
				ThoughtBalloonCooldown.None => kCooldownNone, 
				ThoughtBalloonCooldown.Short => kCooldownShort, 
				ThoughtBalloonCooldown.Medium => kCooldownMedium, 
				ThoughtBalloonCooldown.Long => kCooldownLong, 
				_ => kCooldownNone, 
			};
		}

		/// <summary>
		/// Each overload matches only keys of its exact runtime type, so equal-looking keys of
		/// other types never collide.
		/// </summary>
		private bool IsInCoolDownList(ObjectGuid guid)
		{
			foreach (CoolDownInfo coolDown in mCoolDownList)
			{
				if (coolDown.key != null && coolDown.key.GetType() == typeof(ObjectGuid) && (ObjectGuid)coolDown.key == guid)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsInCoolDownList(string icon)
		{
			foreach (CoolDownInfo coolDown in mCoolDownList)
			{
				if (coolDown.key != null && coolDown.key.GetType() == typeof(string) && (string)coolDown.key == icon)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsInCoolDownList(ResourceKey resourceKey)
		{
			foreach (CoolDownInfo coolDown in mCoolDownList)
			{
				if (coolDown.key != null && coolDown.key.GetType() == typeof(ResourceKey) && (ResourceKey)coolDown.key == resourceKey)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the type, then "BalloonThumbnail", the low axis, the high axis and "Fx". Example:
		/// a thought balloon with low axis kLike and no high bubble gives
		/// "thoughtBalloonThumbnailLikeFx"; a double speech balloon with kNeutral and kDislike
		/// gives "speechBalloonThumbnailNeutralDislikeFx". Unknown types give "".
		/// </summary>
		private static string GetEffectName(BalloonData bData)
		{
			StringBuilder stringBuilder = new StringBuilder();
			switch (bData.BalloonType)
			{
			case ThoughtBalloonTypes.kSpeechBalloon:
				stringBuilder.Append("speech");
				break;
			case ThoughtBalloonTypes.kThoughtBalloon:
				stringBuilder.Append("thought");
				break;
			case ThoughtBalloonTypes.kScreamBalloon:
				stringBuilder.Append("scream");
				break;
			default:
				return "";
			}
			stringBuilder.Append("BalloonThumbnail");
			stringBuilder.Append(GetAxisString(bData.LowAxis));
			stringBuilder.Append(GetAxisString(bData.HighAxis));
			stringBuilder.Append("Fx");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// kNeutral breaks out of the switch to reach "Neutral"; any axis other than Like, Dislike
		/// and Neutral gives "".
		/// </summary>
		private static string GetAxisString(ThoughtBalloonAxis axis)
		{
			string result = "";
			switch (axis)
			{
			default:
				return result;
			case ThoughtBalloonAxis.kLike:
				return "Like";
			case ThoughtBalloonAxis.kDislike:
				return "Dislike";
			case ThoughtBalloonAxis.kNeutral:
				break;
			}
			return "Neutral";
		}

		/// <summary>
		/// Clears all blockers without touching the queue or the current balloon.
		/// </summary>
		public void DoReset()
		{
			mBalloonBlockers.Clear();
		}
	}
}
