/*
 * Tracks one Sim's mood as signed per-axis target totals that effects raise and lower through
 * AddEffect and RemoveEffect. UpdateMoodLerp moves the displayed axis values toward those targets
 * at a capped rate per Sim minute. It then sums axes 0 to 4 into a clamped mood value. UpdateMood
 * runs that lerp unless told to delay, picks a mood flavor from the value and the most negative
 * axis, and pushes the results into lifetime happiness, the skill modifier, animation parameters,
 * a mood motive and change callbacks. The color methods turn the same mood value into mood bar,
 * portrait and plumbbob colors by interpolating the tunable range tables.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using System;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Actors;
using Sims3.Metadata;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Instance state shared by the update and color methods is mTargetMoodAxis, mUIMoodAxis,
	/// mMoodValue and mMoodFlavor; every read of the current mood goes through mMoodValue, which
	/// only UpdateMoodLerp and SetMoodValue write.
	/// </summary>
	[Persistable]
	public class MoodManager
	{
		[Persistable(false)]
		public delegate void MoodChangedCallback();

		[Persistable(false)]
		public delegate void MoodFlavorChangedCallback(Sim actor);

		private const int kNumMoodAxis = 6;

		/// <summary>
		/// The four flavors that StressInteractionTest treats as failing; GetDistressIdlePriority
		/// keys on the same four.
		/// </summary>
		public static MoodFlavor[] MoodExitFlavors = new MoodFlavor[]
		{
			MoodFlavor.Furious,
			MoodFlavor.Depressed,
			MoodFlavor.Miserable,
			MoodFlavor.Stressed
		};

		/// <summary>
		/// Thirteen names, one per entry of kLookAtInterestingnessForMood, which is indexed by the
		/// flavor's integer value.
		/// </summary>
		public static string[] MoodString = new string[]
		{
			"Fair",
			"Sad",
			"Depressed",
			"Tense",
			"Stressed",
			"Uncomfortable",
			"Miserable",
			"Angry",
			"Furious",
			"Happy",
			"VeryHappy",
			"Elated",
			"Fulfilled"
		};

		/// <summary>
		/// With the defaults below, UpdateMood's flavor bands are: below -50 strong negative, below
		/// -10 weak negative, below 10 Fair, below 40 Happy, below 75 VeryHappy, below 100 Elated,
		/// otherwise Fulfilled. UpdateMoodLerp clamps the value to the range from this minimum to
		/// kMoodSuperBarEnd.
		/// </summary>
		[Tunable]
		public static int kMoodMinValue = -100;

		[Tunable]
		private static int kMoodStrongNegativeValue = -50;

		[Tunable]
		public static int kMoodWeakNegativeValue = -10;

		[Tunable]
		private static int kMoodFairValue = 10;

		[Tunable]
		private static int kMoodHappyValue = 40;

		[Tunable]
		private static int kMoodVeryHappyValue = 75;

		[TunableComment("Range:  Mood value.  Description:  Mood value at which the super mood bar starts.")]
		[Tunable]
		public static int kMoodSuperBarStart = 100;

		[TunableComment("Range:  Mood value.  Description:  Mood value at which the super mood bar ends. This is the maximum Mood value.")]
		[Tunable]
		public static int kMoodSuperBarEnd = 200;

		[TunableComment("Range: Positive float values.  Description:  Percentage skill gain rate increase for each mood point in the super mood bar.  If mood is currently 50, then super mood = 50 - 25 == 25.  That means if you tune this to 0.1, 25 * 0.1 = 2.5 which translates to 250% increase skill gain.")]
		[Tunable]
		private static float kMoodSkillModifierInSuperMood = 0.05f;

		[TunableComment("Range: Positive float values.  Description:  Percentage skill gain rate decrease for each mood point below 0.  If mood is currently -50 and this tunable is 0.01 then 0.01 * -50 = -.5 which means a 50% reduction in skill gain rate.")]
		[Tunable]
		private static float kMoodSkillModifierInNegativeMood = 0.01f;

		[Tunable]
		[TunableComment("Base amount lifetime happiness increases per Sim minute when mood is >= kMoodMaxValue")]
		private static float kBaseLifetimeHappinessIncrement = 1f;

		[TunableComment("Extra amount lifetime happiness increases per Sim minute per mood unit above kMoodMaxValue")]
		[Tunable]
		private static float kExtraLifetimeHappinessIncrement = 0.1f;

		[Tunable]
		[TunableComment("Range:  RGB value.  Description:  RGB color for when the Sim is in the worst possible mood.  Keep in mind that color interpolation will be done in HSV space.")]
		private static Vector3 kColorForWorstMood = new Vector3(1f, 0f, 0f);

		/// <summary>
		/// Each color table holds one HSV triplet per entry of its matching mood range table, so
		/// RHS has 3 triplets for 3 breakpoints and LHS has 2 for 2. Each alpha value table has one
		/// value per alpha range entry. ComputeMoodColor indexes the tables on that assumption.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes for the right-hand side of the mood bar.")]
		private static float[] kRHSMoodRanges = new float[] { -100f, -25f, 0f };

		[Tunable]
		[TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
		private static float[] kRHSMoodColorRanges = new float[] { 0f, 1f, 1f, 0.169f, 1f, 1f, 0.169f, 1f, 0.15f };

		[TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes for the background fill of the mood bar.")]
		[Tunable]
		private static float[] kRHSAlphaRanges = new float[] { 10f, 100f };

		[TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes for the background fill of the mood bar.")]
		[Tunable]
		private static float[] kRHSAlphaValueRanges = new float[] { 1f, 0.25f };

		[TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes for the left-hand side of the mood bar.")]
		[Tunable]
		private static float[] kLHSMoodRanges = new float[] { -25f, 150f };

		[Tunable]
		[TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
		private static float[] kLHSMoodColorRanges = new float[] { 0.3889f, 1f, 0.3f, 0.3333f, 1f, 1f };

		[TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes for the foreground fill of the mood bar.")]
		[Tunable]
		private static float[] kLHSAlphaRanges = new float[] { 50f, 100f };

		[TunableComment("Range:  Mood alpha values.  Description:  [Fill] Alpha values that correspond with alpha linear interpolation changes for the foreground fill of the mood bar.")]
		[Tunable]
		private static float[] kLHSAlphaValueRanges = new float[] { 1f, 0.25f };

		[Tunable]
		[TunableComment("Range:  Mood value.  Description:  Mood value at which we start using the background color instead of the fill color.")]
		private static float kBackOrFillMoodValue = -35f;

		[TunableComment("Range:  Mood value.  Description:  Maximal amount of mood change that can happen per Sim minute.  This is so buffs cause the mood bar to lerp up and down.")]
		[Tunable]
		private static float kMoodBarLerpPerSimMinute = 10f;

		[TunableComment("Range:  RGB value.  Description:  RGB color for the Sim skewer portrait when the Sim is in motive distress (exhausted, starving, really has to pee).")]
		[Tunable]
		private static float[] kSkewerColorForMotiveDistress = new float[] { 1f, 0f, 0f };

		[Tunable]
		[TunableComment("Range:  Alpha value.  Description:  Alpha value for the Sim skewer portrait when the Sim is in motive distress (exhausted, starving, really has to pee).")]
		private static float kSkewerAlphaForMotiveDistress = 1f;

		[TunableComment("Range:  RGB value.  Description:  RGB color for the Sim skewer portrait when the Sim is in motive problems (tired, very hungry, has to pee).")]
		[Tunable]
		private static float[] kSkewerColorForMotiveProblems = new float[] { 0.7f, 0f, 0f };

		[Tunable]
		[TunableComment("Range:  Alpha value.  Description:  Alpha value for the Sim skewer portrait when the Sim is in motive problems (tired, very hungry, has to pee).")]
		private static float kSkewerAlphaForMotiveProblems = 1f;

		[TunableComment("Range:  RGB value.  Description:  RGB color for the Sim skewer portrait when the Sim is Ensorcelled")]
		[Tunable]
		private static float[] kSkewerColorForEnsorcelled = new float[] { 0.9f, 0.7f, 1f };

		/// <summary>
		/// FindPlumbbobColorIndex maps a mood to 0 through 3 against these three breakpoints. For
		/// that reason kPlumbbobColorRanges must hold one more RGB triplet than this table has
		/// entries, which is 4 triplets or 12 floats.
		/// </summary>
		[TunableComment("Range:  Mood ranges.  Description:  Plumbbob mood value ranges which will correspond with distinct colors.")]
		[Tunable]
		private static float[] kPlumbbobMoodRanges = new float[] { -70f, -50f, -30f };

		[Tunable]
		[TunableComment("Range:  RGB values.  Description:  Plumbbob RGB color values for the ranges specified.")]
		private static float[] kPlumbbobColorRanges = new float[] { 1f, 0f, 0f, 1f, 0.64f, 0f, 1f, 1f, 0.88f, 0f, 1f, 0f };

		[TunableComment("Range:  Real-time seconds.  Description:  Number of real-time seconds it takes for the plumbbob to change color.  Tuning to 0.5f = 500ms.")]
		[Tunable]
		private static float kPlumbbobColorChangeTime = 0.5f;

		[Tunable]
		[TunableComment("Range:  RGB value.  Description: Plumbbob RGB color for an Ensorcelled Sim")]
		private static float[] kPlumbbobEnsorcelledColor = new float[] { 0.666f, 0f, 1f };

		/// <summary>
		/// Indexed directly by (int)MoodFlavor, so the array needs an entry for every flavor value.
		/// A value past the end throws IndexOutOfRangeException.
		/// </summary>
		[Tunable]
		private static float[] kLookAtInterestingnessForMood = new float[] { 0f, 5f, 20f, 5f, 20f, 5f, 20f, 20f, 40f, 0f, 0f, 0f, 0f };

		/// <summary>
		/// Every commodity listed here is set to 100 on each UpdateMood call, unless it is the one
		/// currently tanked for the mood.
		/// </summary>
		private static CommodityKind[] kMotiveMoods = new CommodityKind[] { CommodityKind.MoodAngry };

		private static IdleAnimationPriority DistressIdlePriorityForReallyBadMoodFlavors = IdleAnimationPriority.LowestDistressPriority;

		/// <summary>
		/// Running signed totals per axis, built up by AddEffect and RemoveEffect. The attribute
		/// excludes this array from persistence. Only indexes 0 to 4 feed the mood sum.
		/// </summary>
		[Persistable(false)]
		private int[] mTargetMoodAxis = new int[0x6];

		/// <summary>
		/// Smoothed per-axis values that trail mTargetMoodAxis. They feed both the mood sum and
		/// UpdateMood's choice of the most negative axis.
		/// </summary>
		private float[] mUIMoodAxis = new float[0x6];

		private int mMoodValue;

		private MoodFlavor mMoodFlavor;

		public Sim Actor;

		/// <summary>
		/// Records the commodity last forced to -100, so UpdateMood tanks it once on entering a
		/// negative angry mood instead of on every tick.
		/// </summary>
		private CommodityKind mPreviousMotiveToTank;

		private MoodChangedCallback mMoodChanged;

		private MoodFlavorChangedCallback mMoodFlavorChanged;

		private MoodChangedCallback mRobotMoodChanged;

		/// <summary>
		/// The add and remove accessors are synchronized on the instance. Raising is not
		/// synchronized: the update methods read the delegate field directly.
		/// </summary>
		public event MoodChangedCallback MoodChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.mMoodChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.mMoodChanged -= value;
			}
		}

		public event MoodFlavorChangedCallback MoodFlavorChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.mMoodFlavorChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.mMoodFlavorChanged -= value;
			}
		}

		/// <summary>
		/// Unlike MoodChanged, this fires on every UpdateMoodLerp call that has a positive dt, even
		/// when the value did not change.
		/// </summary>
		[Persistable(false)]
		public event MoodChangedCallback RobotMoodChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.mRobotMoodChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.mRobotMoodChanged -= value;
			}
		}

		/// <summary>
		/// Plain table lookup. A flavor whose integer value is outside the 13 entries throws rather
		/// than returning a default.
		/// </summary>
		public static float LookAtInterestingnessForMood(MoodFlavor mood)
		{
			return MoodManager.kLookAtInterestingnessForMood[(int)mood];
		}

		/// <summary>
		/// Returns the shared distress priority for the four worst negative flavors, and Undefined
		/// for all others.
		/// </summary>
		public static IdleAnimationPriority GetDistressIdlePriority(MoodFlavor mf)
		{
			switch (mf)
			{
			case MoodFlavor.Depressed:
			case MoodFlavor.Stressed:
			case MoodFlavor.Miserable:
			case MoodFlavor.Furious:
				return MoodManager.DistressIdlePriorityForReallyBadMoodFlavors;
			}

			return IdleAnimationPriority.Undefined;
		}

		public int MoodValue
		{
			get
			{
				return this.mMoodValue;
			}
		}

		public MoodFlavor MoodFlavor
		{
			get
			{
				return this.mMoodFlavor;
			}
		}

		/// <summary>
		/// Maps each flavor to one of three facial idle names. Any other flavor value yields an
		/// empty string.
		/// </summary>
		public string FacialIdleForMood
		{
			get
			{
				switch (this.mMoodFlavor)
				{
				case MoodFlavor.Fair:
				case MoodFlavor.Happy:
				case MoodFlavor.VeryHappy:
				case MoodFlavor.Elated:
				case MoodFlavor.Fulfilled:
					return "FacialHappy";
				case MoodFlavor.Sad:
				case MoodFlavor.Depressed:
				case MoodFlavor.Uncomfortable:
				case MoodFlavor.Miserable:
					return "FacialSad";
				case MoodFlavor.Tense:
				case MoodFlavor.Stressed:
				case MoodFlavor.Angry:
				case MoodFlavor.Furious:
					return "FacialAnger";
				}

				return "";
			}
		}

		public MoodAxis GetMoodAxis
		{
			get
			{
				switch (this.mMoodFlavor)
				{
				case MoodFlavor.Fair:
				case MoodFlavor.Sad:
				case MoodFlavor.Depressed:
				case MoodFlavor.Happy:
				case MoodFlavor.VeryHappy:
				case MoodFlavor.Elated:
					return MoodAxis.Happy;
				case MoodFlavor.Tense:
				case MoodFlavor.Stressed:
					return MoodAxis.Stressed;
				case MoodFlavor.Uncomfortable:
				case MoodFlavor.Miserable:
					return MoodAxis.Uncomfortable;
				case MoodFlavor.Angry:
				case MoodFlavor.Furious:
					return MoodAxis.Angry;
				case MoodFlavor.Fulfilled:
					return MoodAxis.Fulfilled;
				}

				return MoodAxis.Happy;
			}
		}

		/// <summary>
		/// This test uses &lt;= while UpdateMood's band test uses &lt;. At exactly -10 the flavor
		/// is Fair, yet this returns true, so the angry-motive logic in UpdateMood still runs.
		/// </summary>
		public bool IsInNegativeMood
		{
			get
			{
				return this.mMoodValue <= MoodManager.kMoodWeakNegativeValue;
			}
		}

		public bool IsInStrongNegativeMood
		{
			get
			{
				return this.mMoodValue <= MoodManager.kMoodStrongNegativeValue;
			}
		}

		public static float MoodStrongNegativeValue
		{
			get
			{
				return (float)MoodManager.kMoodStrongNegativeValue;
			}
		}

		/// <summary>
		/// Leaves Actor null. Every update and color method dereferences Actor, so an instance
		/// built this way needs Actor assigned before use.
		/// </summary>
		private MoodManager()
		{

		}

		public MoodManager(Sim actor)
		{
			this.Actor = actor;

		}

		/// <summary>
		/// Indexes by the enum's integer value, so the axis must be 0 to 5. Effects on axis 5 are
		/// stored but never summed into the mood. The returned amount is the input, which lets a
		/// caller keep it for the matching RemoveEffect.
		/// </summary>
		public int AddEffect(MoodAxis moodAxis, int value)
		{
			this.mTargetMoodAxis[(int)moodAxis] += value;
			return value;
		}

		/// <summary>
		/// Exact inverse of AddEffect. Removing a different amount than was added leaves a
		/// permanent offset in the target total.
		/// </summary>
		public void RemoveEffect(MoodAxis moodAxis, int value)
		{
			this.mTargetMoodAxis[(int)moodAxis] -= value;
		}

		/// <summary>
		/// Builds one portrait color with a priority order. The mood color comes first, then the
		/// motive color if its first component is larger, then toddler crying colors under the same
		/// comparison. Ensorcelled always wins last.
		/// </summary>
		public Vector3 GetMoodSingleColor(ref float alpha)
		{
			Vector3 result = Vector3.Zero;
			Vector3 moodBackColor = Vector3.Zero;
			Vector3 singleColor = Vector3.Zero;
			float alpha1 = 0.0f;
			float alpha2 = 0.0f;
			// At or below -35 the portrait uses the right-hand (background) palette, above it the
			// left-hand (fill) palette. With the defaults, a mood of -40 takes the RHS color and a
			// mood of -30 takes the LHS color.
			if ((double)this.mMoodValue <= (double)MoodManager.kBackOrFillMoodValue)
				result = this.GetMoodBackColor(ref alpha1);
			else
				result = this.GetMoodFillColor(ref alpha1);
			alpha = alpha1;
			singleColor = result;
			// Only the first component is compared. Whichever candidate has the larger value there
			// replaces the current color together with its alpha.
			if (this.GetMotiveSingleColor(ref moodBackColor, ref alpha2) && (double)moodBackColor.x > (double)singleColor.x)
			{
				alpha = alpha2;
				singleColor = moodBackColor;
			}
			// Both crying checks need a non-null IdleManager. The lot check runs after the room
			// check, so when both hold, the distress color can replace the problems color.
			if (this.Actor.SimDescription.ToddlerOrBelow && (Actor.IdleManager != null))
			{
				if (this.Actor.IdleManager.IsCryingOnRoom && (double)MoodManager.kSkewerColorForMotiveProblems[0] > (double)singleColor.x)
				{
					alpha = MoodManager.kSkewerAlphaForMotiveProblems;
					singleColor = new Vector3(MoodManager.kSkewerColorForMotiveProblems[0], MoodManager.kSkewerColorForMotiveProblems[1], MoodManager.kSkewerColorForMotiveProblems[2]);
				}
				if (this.Actor.IdleManager.IsCryingOnLot && (double)MoodManager.kSkewerColorForMotiveDistress[0] > (double)singleColor.x)
				{
					alpha = MoodManager.kSkewerAlphaForMotiveDistress;
					singleColor = new Vector3(MoodManager.kSkewerColorForMotiveDistress[0], MoodManager.kSkewerColorForMotiveDistress[1], MoodManager.kSkewerColorForMotiveDistress[2]);
				}
			}
			// Ensorcelled overrides every earlier choice and forces alpha to 1.
			if (this.Actor.BuffManager.HasElement(BuffNames.Ensorcelled))
			{
				alpha = 1f;
				singleColor = new Vector3(MoodManager.kSkewerColorForEnsorcelled[0], MoodManager.kSkewerColorForEnsorcelled[1], MoodManager.kSkewerColorForEnsorcelled[2]);
			}
			return singleColor;
		}

		/// <summary>
		/// Returns true and fills both refs with the distress color when any exhausted or starving
		/// buff is present. Otherwise it does the same with the problems color when any tired,
		/// has-to-pee or very-hungry buff is present. Distress is checked first, so it wins when
		/// buffs from both groups are present.
		/// </summary>
		private bool GetMotiveSingleColor(ref Vector3 motiveColor, ref float motiveAlpha)
		{
			if (this.Actor.BuffManager.HasAnyElement(new BuffNames[4]
			{ 
				BuffNames.Exhausted, 
				BuffNames.ExhaustedPet, 
				BuffNames.Starving, 
				BuffNames.StarvingPet 
			}))
			{
				motiveColor = new Vector3(MoodManager.kSkewerColorForMotiveDistress[0], MoodManager.kSkewerColorForMotiveDistress[1], MoodManager.kSkewerColorForMotiveDistress[2]);
				motiveAlpha = MoodManager.kSkewerAlphaForMotiveDistress;
				return true;
			}
			if (this.Actor.BuffManager.HasAnyElement(new BuffNames[6]{
                BuffNames.Tired, 
                BuffNames.TiredPet, 
                BuffNames.ReallyHasToPee, 
                BuffNames.ReallyHasToPeePet, 
                BuffNames.VeryHungry, 
                BuffNames.VeryHungryPet
            }))
			{
				motiveColor = new Vector3(
                    MoodManager.kSkewerColorForMotiveProblems[0], 
                    MoodManager.kSkewerColorForMotiveProblems[1], 
                    MoodManager.kSkewerColorForMotiveProblems[2]
                );
				motiveAlpha = MoodManager.kSkewerAlphaForMotiveProblems;
				return true;
			}
			// On false neither ref is written, and the caller keeps its own values.
			return false;
		}

		/// <summary>
		/// Gets the current left hand side RGB color for the mood meter. Also returns the alpha.
		/// </summary>
		/// <param name="alpha">The alpha</param>
		public Vector3 GetMoodFillColor(ref float alpha)
		{
            // A Sim with a TraitChipManager whose HUD robot mood is switched off gets a fixed
            // color triple with alpha 1 instead of the interpolated palette. UpdateMoodLerp
            // likewise pins its mood at 0.
            if (Actor.SimDescription.TraitChipManager != null && Responder.Instance.HudModel.IsRobotMoodEnabled(Actor.SimDescription.SimDescriptionId) == false)
            {
                alpha = 1;
                return new Vector3(139, 137, 137);
            }
            else
            {
                return ComputeMoodColor(MoodManager.kLHSMoodColorRanges, MoodManager.kLHSMoodRanges, MoodManager.kLHSAlphaRanges, MoodManager.kLHSAlphaValueRanges, ref alpha);
            }
        }

		/// <summary>
		/// Gets the current right hand side RGB color for the mood meter. Also returns the alpha.
		/// </summary>
		/// <param name="alpha">The alpha</param>
		public Vector3 GetMoodBackColor(ref float alpha)
		{
            if (Actor.SimDescription.TraitChipManager != null && Responder.Instance.HudModel.IsRobotMoodEnabled(Actor.SimDescription.SimDescriptionId) == false)
            {
                alpha = 1;
                return new Vector3(139, 137, 137);
            }
            else
            {
                return ComputeMoodColor(MoodManager.kRHSMoodColorRanges, MoodManager.kRHSMoodRanges, MoodManager.kRHSAlphaRanges, MoodManager.kRHSAlphaValueRanges, ref alpha);
            }
		}


		/// <summary>
		/// Piecewise-linear lookup in HSV. The mood at or below the first breakpoint takes the
		/// first triplet, a mood between two breakpoints blends them, and a mood above the last
		/// takes the last triplet. Alpha follows the same rule on its own tables. Example with the
		/// LHS defaults and a mood of 62.5: weight (62.5+25)/175 = 0.5 gives H 0.3611, S 1, V 0.65.
		/// Alpha falls between 50 and 100 with weight 0.25, giving 1 + (0.25-1)*0.25 = 0.8125.
		/// </summary>
		private Vector3 ComputeMoodColor(float[] colorRange, float[] moodRange, float[] alphaRange, float[] alphaValues, ref float alpha)
		{
			// Vector3.Invalid serves as a marker meaning no breakpoint matched. It stays in place
			// only when the mood is above every entry of moodRange.
			Vector3 moodColor = Vector3.Invalid;
			int moodRangeCount = (int)moodRange.Length;
			for (int i = 0; i < moodRangeCount; i++)
			{
				if ((float)this.mMoodValue <= moodRange[i])
				{
					if (i == 0)
					{
						moodColor.x = colorRange[0];
						moodColor.y = colorRange[1];
						moodColor.z = colorRange[2];
						break;
					}
					else
					{
						// The weight is the fraction of the way from breakpoint i-1 to breakpoint
						// i. Because mood <= moodRange[i] and mood > moodRange[i-1] here, it lies
						// in (0, 1]. Equal adjacent breakpoints would divide by zero.
						float weightPrevious = ((float)this.mMoodValue - moodRange[i - 1]) / (moodRange[i] - moodRange[i - 1]);
						float prevValueH = colorRange[(i - 1) * 3];
						float prevValueS = colorRange[(i - 1) * 3 + 1];
						float prevValueV = colorRange[(i - 1) * 3 + 2];
						float nextValueH = colorRange[i * 3];
						float nextValueS = colorRange[i * 3 + 1];
						float nextValueV = colorRange[i * 3 + 2];
						moodColor.x = prevValueH + (nextValueH - prevValueH) * weightPrevious;
						moodColor.y = prevValueS + (nextValueS - prevValueS) * weightPrevious;
						moodColor.z = prevValueV + (nextValueV - prevValueV) * weightPrevious;
						break;
					}
				}
			}
			// Above the top breakpoint the last triplet is used. This needs colorRange to hold
			// exactly three floats per moodRange entry.
			if (moodColor == Vector3.Invalid)
			{
				moodColor.x = colorRange[(moodRangeCount - 1) * 3];
				moodColor.y = colorRange[(moodRangeCount - 1) * 3 + 1];
				moodColor.z = colorRange[(moodRangeCount - 1) * 3 + 2];
			}
			int alphaRangeCount = (int)alphaRange.Length;
			for (int i = 0; i < alphaRangeCount; i++)
			{
				if ((float)this.mMoodValue <= alphaRange[i])
				{
					if (i == 0)
					{
						alpha = alphaValues[0];
						break;
					}
					else
					{
						float weightPrevious = ((float)this.mMoodValue - alphaRange[i - 1]) / (alphaRange[i] - alphaRange[i - 1]);
						float previousValue = alphaValues[i - 1];
						float nextValue = alphaValues[i];
						alpha = previousValue + (nextValue - previousValue) * weightPrevious;
						break;
					}
				}
			}
			// Covers a mood above every alpha breakpoint. If the mood is at or below any
			// breakpoint, the loop above has already set alpha.
			if ((float)this.mMoodValue > alphaRange[(int)alphaRange.Length - 1])
			{
				alpha = alphaValues[(int)alphaValues.Length - 1];
			}
			// The tables are HSV triplets, and the conversion to RGB happens only at the end,
			// after interpolation.
			return Pattern.HsvToColor(moodColor);
		}

		/// <summary>
		/// Moves every axis's UI value toward its target and recomputes mMoodValue. A non-positive
		/// dt returns before any state or callback changes.
		/// </summary>
		public void UpdateMoodLerp(float dt, bool shouldUpdateUI)
		{
			if (dt <= 0)
			{
				return;
			}
			// Example with the default rate of 10 and dt 0.5: maxChange is 5 mood points for this
			// call, shared across all axes.
			float maxChange = MoodManager.kMoodBarLerpPerSimMinute * dt;
			float totalDifference = 0f;
			float moodSum = 0f;
			int previousMoodValue = this.mMoodValue;
			// The mean-spirited penalty is added to target axis 4 only for this computation and is
			// subtracted again further down. The penalty therefore never accumulates across calls.
			int traitMoodPenalty = (Actor.HasTrait(TraitNames.MeanSpirited)) ? (int)TraitFunctions.MeanTraitMoodPenaltyForEnemies(Actor) : 0;
			this.mTargetMoodAxis[4] += traitMoodPenalty;
			for (int i = 0; i < 5; i++)
			{
				totalDifference += (float)Math.Abs(this.mTargetMoodAxis[i] - this.mUIMoodAxis[i]);
			}
			// Axes move in proportion to their share of the total gap. Example: gaps of +20 and
			// -10 give a total of 30. With maxChange 5 the first axis moves 20/30*5 = 3.33 and the
			// second moves -1.67. When the total gap fits within maxChange, all axes snap to their
			// targets.
			for (int i = 0; i < 5; i++)
			{
				if (totalDifference > 0f)
				{
					if (totalDifference <= maxChange)
					{
						this.mUIMoodAxis[i] = (float)this.mTargetMoodAxis[i];
					}
					else
					{
						this.mUIMoodAxis[i] += ((float)this.mTargetMoodAxis[i] - this.mUIMoodAxis[i]) / totalDifference * maxChange;
					}
				}
				moodSum += this.mUIMoodAxis[i];
			}
            // For a chip-managed Sim with robot mood switched off, the sum is discarded and the
            // value is pinned at 0. The axes still lerp, so switching robot mood back on resumes
            // from the smoothed state.
            if (Actor.SimDescription.TraitChipManager != null && Responder.Instance.HudModel.IsRobotMoodEnabled(Actor.SimDescription.SimDescriptionId) == false)
            {
                this.mMoodValue = 0;
            }
            else
            {
                this.mMoodValue = (int)moodSum;
            }
			// Clamped to [kMoodMinValue, kMoodSuperBarEnd], which is [-100, 200] with the
			// defaults. The axes themselves are not clamped, so their sum can sit outside this
			// range.
			if (this.mMoodValue > MoodManager.kMoodSuperBarEnd)
			{
				this.mMoodValue = MoodManager.kMoodSuperBarEnd;
			}
			if (this.mMoodValue < MoodManager.kMoodMinValue)
			{
				this.mMoodValue = MoodManager.kMoodMinValue;
			}

			// Restores axis 4's target total before any callback runs, so listeners never observe
			// the temporary penalty.
			this.mTargetMoodAxis[4] -= traitMoodPenalty;

			// UpdateMood passes false here and raises MoodChanged itself, and only when the value
			// or flavor actually changed.
			if (shouldUpdateUI && this.mMoodChanged != null)
			{
				this.mMoodChanged.Invoke();
			}
			if (this.mRobotMoodChanged != null)
			{
				this.mRobotMoodChanged.Invoke();
			}
			// While the mood stays below the feral threshold and the Sim lacks the
			// WhatJustHappened buff, every call sends the event and forces the transformation. The
			// buff check is what separates repeated ticks.
			if (this.mMoodValue < TraitTuning.LycanWerewolfFeralMoodMin && this.Actor.BuffManager != null && !this.Actor.BuffManager.HasElement(BuffNames.WhatJustHappened))
			{
				EventTracker.SendEvent(EventTypeId.kMoodTransformation, this.Actor);
				OccultWerewolf.ForceTransformation(this.Actor);
			}
			// Only the selected Sim drives the plumbbob. The previous and new band indexes decide
			// between an instant tint and a timed fade.
			if (PlumbBob.SelectedActor == this.Actor)
			{
				this.UpdatePlumbbobColorTransition(this.FindPlumbbobColorIndex(previousMoodValue), this.FindPlumbbobColorIndex(this.mMoodValue));
			}
		}

		/// <summary>
		/// Per-tick mood pass. It clears the old flavor's animation parameter, lerps unless
		/// delayUpdate is set, picks the new flavor, and applies the downstream effects. The old
		/// flavor and value are captured first, so the change checks below compare against the
		/// state before this call.
		/// </summary>
		public void UpdateMood(float dt, bool delayUpdate)
		{
			int previousMoodValue = this.mMoodValue;
			MoodFlavor moodFlavor = this.mMoodFlavor;
			// Skipped for the zero-valued flavor and for Fulfilled, matching the later line that
			// sets the new flavor's parameter to yes under the same conditions.
			if ((int)this.mMoodFlavor != 0 && this.mMoodFlavor != MoodFlavor.Fulfilled && this.Actor.Standing != null && this.Actor.Standing.CurrentStateMachine != null)
			{
				this.Actor.Standing.CurrentStateMachine.SetParameter("x", typeof(MoodFlavor), (ulong)((long)this.mMoodFlavor), YesOrNo.no);
			}
			// With delayUpdate set, the flavor is chosen from the mood value and axes left by an
			// earlier UpdateMoodLerp call.
			if (!delayUpdate)
			{
				this.UpdateMoodLerp(dt, false);
			}
			// Scans axes 1 to 4 for the most negative UI value, starting from 0. If none is below
			// zero, the axis stays at MoodAxis.Happy. Axis 0 is never compared.
			float lowestAxisValue = 0f;
			MoodAxis moodAxis = MoodAxis.Happy;
			for (int i = 1; i < 5; i++)
			{
				if (this.mUIMoodAxis[i] < lowestAxisValue)
				{
					lowestAxisValue = this.mUIMoodAxis[i];
					moodAxis = (MoodAxis)i;
				}
			}
			// In super mood, lifetime happiness grows by dt times (base + extra per point above
			// the start). With the defaults, a mood of 150 and dt 1 give 1 + 50*0.1 = 6.
			if (this.mMoodValue >= MoodManager.kMoodSuperBarStart) // Super mood!
			{
				float superMood = (float)(this.mMoodValue - MoodManager.kMoodSuperBarStart);
				float happinessIncrement = dt * (MoodManager.kBaseLifetimeHappinessIncrement + superMood * MoodManager.kExtraLifetimeHappinessIncrement);
				this.Actor.SimDescription.IncrementLifetimeHappiness(happinessIncrement);
			}
			MoodFlavor lastMoodFlavor = this.mMoodFlavor;
			// In the two negative bands the flavor comes from the lowest axis. For example, mood
			// -30 with Stressed lowest gives Tense, and -60 gives Stressed. An axis not named in
			// the switch leaves the previous flavor unchanged.
			if (this.mMoodValue < MoodManager.kMoodStrongNegativeValue)
			{
				switch (moodAxis)
				{
				case MoodAxis.Happy:
					this.mMoodFlavor = MoodFlavor.Depressed;
					break;
				case MoodAxis.Stressed:
					this.mMoodFlavor = MoodFlavor.Stressed;
					break;
				case MoodAxis.Uncomfortable:
					this.mMoodFlavor = MoodFlavor.Miserable;
					break;
				case MoodAxis.Angry:
					this.mMoodFlavor = MoodFlavor.Furious;
					break;
				}
			}
			else if (this.mMoodValue < MoodManager.kMoodWeakNegativeValue)
			{
				switch (moodAxis)
				{
				case MoodAxis.Happy:
					this.mMoodFlavor = MoodFlavor.Sad;
					break;
				case MoodAxis.Stressed:
					this.mMoodFlavor = MoodFlavor.Tense;
					break;
				case MoodAxis.Uncomfortable:
					this.mMoodFlavor = MoodFlavor.Uncomfortable;
					break;
				case MoodAxis.Angry:
					this.mMoodFlavor = MoodFlavor.Angry;
					break;
				}
			}
			else if (this.mMoodValue < MoodManager.kMoodFairValue)
			{
				this.mMoodFlavor = MoodFlavor.Fair;
			}
			else if (this.mMoodValue < MoodManager.kMoodHappyValue)
			{
				this.mMoodFlavor = MoodFlavor.Happy;
			}
			else if (this.mMoodValue < MoodManager.kMoodVeryHappyValue)
			{
				this.mMoodFlavor = MoodFlavor.VeryHappy;
			}
			else if (this.mMoodValue < MoodManager.kMoodSuperBarStart)
			{
				this.mMoodFlavor = MoodFlavor.Elated;
			}
			else
			{
				this.mMoodFlavor = MoodFlavor.Fulfilled;
			}
			// Listeners receive the Actor and fire only on an actual flavor change.
			if (lastMoodFlavor != this.mMoodFlavor && this.mMoodFlavorChanged != null)
			{
				this.mMoodFlavorChanged.Invoke(this.Actor);
			}
			// The IdleManager is notified only for flavors that also get a state machine
			// parameter, so the zero-valued flavor and Fulfilled are excluded.
			if (lastMoodFlavor != this.mMoodFlavor && (int)this.mMoodFlavor != 0 && this.mMoodFlavor != MoodFlavor.Fulfilled && this.Actor != null && this.Actor.IdleManager != null)
			{
				this.Actor.IdleManager.NotifyMoodFlavorChanged(lastMoodFlavor, this.mMoodFlavor);
			}
			if (this.mMoodFlavor == MoodFlavor.Angry && this.Actor.HasTrait(TraitNames.HotHeaded))
				TraitTipsManager.ShowTraitTip(
                    13271263770231522256ul, 
                    Actor, 
                    TraitTipsManager.TraitTipCounterIndex.HotHeaded, 
                    TraitTipsManager.kHotHeadedCountOfAngryMoodflavorTransition
                );
			// The mood commodity is tanked to -100 only when the mood is negative and the lowest
			// axis is Angry. The stored previous kind makes this happen once per transition
			// instead of every call.
			CommodityKind commodityKind = CommodityKind.None;
			if (this.IsInNegativeMood)
			{
				switch (moodAxis)
				{
                    case MoodAxis.Angry:
                        commodityKind = CommodityKind.MoodAngry;
                        break;
                    default:
                        commodityKind = CommodityKind.None;
                        break;
				}
				if (commodityKind != this.mPreviousMotiveToTank)
				{
					this.mPreviousMotiveToTank = commodityKind;
					Actor.Motives.SetValue(commodityKind, -100f);
				}
			}
			else
			{
				this.mPreviousMotiveToTank = CommodityKind.None;
			}
			
            // Every listed mood commodity except the one just chosen is set to 100. Outside a
            // negative angry mood, MoodAngry is therefore refilled on each call.
            for (int i = 0; i < MoodManager.kMotiveMoods.Length; i++)
			{
				CommodityKind motiveMood = MoodManager.kMotiveMoods[i];
				if (commodityKind != motiveMood)
				{
					Actor.Motives.SetValue(motiveMood, 100f);
				}
			}
			// Raised only when the value or flavor differs from the state captured at entry,
			// unlike the unconditional robot callback.
			if (this.mMoodChanged != null)
			{
				if (this.mMoodValue != previousMoodValue || this.mMoodFlavor != moodFlavor)
				{
					this.mMoodChanged.Invoke();
				}
			}
			// Skill modifier: negative moods scale linearly, so -50 gives -0.5. Above the super
			// start, 150 gives (150-100)*0.05 = 2.5. Anything from 0 to 100 inclusive gives 0.
			if (this.mMoodValue < 0)
			{
				this.Actor.SkillManager.MoodModifier = (float)this.mMoodValue * MoodManager.kMoodSkillModifierInNegativeMood;
			}
			else if (this.mMoodValue > MoodManager.kMoodSuperBarStart)
			{
				this.Actor.SkillManager.MoodModifier = (float)(this.mMoodValue - MoodManager.kMoodSuperBarStart) * MoodManager.kMoodSkillModifierInSuperMood;
			}
			else
			{
				this.Actor.SkillManager.MoodModifier = 0f;
			}
			// Sets the new flavor's parameter to yes, and always updates a second hashed parameter
			// that selects between two hashed values by IsInNegativeMood.
			if (this.Actor.Standing != null && this.Actor.Standing.CurrentStateMachine != null)
			{
				if ((int)this.mMoodFlavor != 0 && this.mMoodFlavor != MoodFlavor.Fulfilled)
				{
					this.Actor.Standing.CurrentStateMachine.SetParameter("x", typeof(MoodFlavor), (ulong)((long)this.mMoodFlavor), YesOrNo.yes);
				}
				this.Actor.Standing.CurrentStateMachine.SetParameter(3485968198u, this.IsInNegativeMood ? 979470758u : 1668749452u);
			}
		}

		/// <summary>
		/// Returns the first band whose upper bound is at or above the mood, or the table length
		/// when the mood is above all of them. With the defaults, -60 gives 1, -70 gives 0, and 10
		/// gives 3.
		/// </summary>
		private int FindPlumbbobColorIndex(int moodValue)
		{
			for (int i = 0; i < MoodManager.kPlumbbobMoodRanges.Length; i++)
			{
				if ((float)moodValue <= MoodManager.kPlumbbobMoodRanges[i])
					return i;
			}
			return MoodManager.kPlumbbobMoodRanges.Length;
		}

		/// <summary>
		/// Ensorcelled Sims keep their own tint, so no mood color is applied. The world mood state
		/// is reported on every call that passes the check, before the tint is chosen.
		/// </summary>
		private void UpdatePlumbbobColorTransition(int curIndex, int targetIndex)
		{
			if (this.Actor.BuffManager.HasElement(BuffNames.Ensorcelled))
				return;
			Vector3 kPlumbbobColorforTarget = new Vector3(
                MoodManager.kPlumbbobColorRanges[3 * targetIndex], 
                MoodManager.kPlumbbobColorRanges[3 * targetIndex + 1], 
                MoodManager.kPlumbbobColorRanges[3 * targetIndex + 2]
            );
            World.UpdateMoodState(0u, PlumbBob.IsInWorld(), kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z, this.mMoodValue);
			// When the band is unchanged the tint is set with zero duration. A band change fades
			// over kPlumbbobColorChangeTime real-time seconds.
			if (curIndex == targetIndex)
			{
				PlumbBob.Vfx.SetEffectColorScale(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z);
				PlumbBob.Singleton.SetColorTint(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z, 0.0f);
			}
			else
			{
                PlumbBob.Vfx.SetEffectColorScale(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z);
				PlumbBob.Singleton.SetColorTint(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z, MoodManager.kPlumbbobColorChangeTime);
			}
		}

		/// <summary>
		/// Applies the plumbbob color immediately with no fade, for example when the color must be
		/// set outright. The Ensorcelled branch does not report the world mood state.
		/// </summary>
		public void UpdatePlumbbobColor()
		{
			if (this.Actor.BuffManager.HasElement(BuffNames.Ensorcelled))
			{
				PlumbBob.Vfx.SetEffectColorScale(MoodManager.kPlumbbobEnsorcelledColor[0], MoodManager.kPlumbbobEnsorcelledColor[1], MoodManager.kPlumbbobEnsorcelledColor[2]);
				PlumbBob.Singleton.SetColorTint(
                    MoodManager.kPlumbbobEnsorcelledColor[0], 
                    MoodManager.kPlumbbobEnsorcelledColor[1], 
                    MoodManager.kPlumbbobEnsorcelledColor[2], 
                    0.0f
                );
			}
			else
			{
				int plumbbobColorIndex = this.FindPlumbbobColorIndex(this.mMoodValue);
                Vector3 kPlumbbobColorforTarget = new Vector3(
                    MoodManager.kPlumbbobColorRanges[3 * plumbbobColorIndex], 
                    MoodManager.kPlumbbobColorRanges[3 * plumbbobColorIndex + 1], 
                    MoodManager.kPlumbbobColorRanges[3 * plumbbobColorIndex + 2]
                );
			    PlumbBob.Vfx.SetEffectColorScale(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z);
				PlumbBob.Singleton.SetColorTint(kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z, 0.0f);
				World.UpdateMoodState(0u, PlumbBob.IsInWorld(), kPlumbbobColorforTarget.x, kPlumbbobColorforTarget.y, kPlumbbobColorforTarget.z, this.mMoodValue);
			}
		}

		/// <summary>
		/// Raises MoodChanged unconditionally, without checking whether the value or flavor
		/// changed.
		/// </summary>
		public void TriggerMoodChanged()
		{
			if (this.mMoodChanged != null)
			{
				this.mMoodChanged();
			}
		}

		/// <summary>
		/// Writes the value directly without clamping, and the flavor is not recomputed. The next
		/// UpdateMoodLerp with a positive dt overwrites it from the axis sum.
		/// </summary>
		public void SetMoodValue(int value)
		{
			this.mMoodValue = value;
		}

		public bool StressInteractionTest()
		{
			return this.StressInteractionTestPrivate();
		}

		/// <summary>
		/// The tooltip delegate is assigned only when the test fails the interaction (returns
		/// true). It localizes lazily, using the Actor's gender at the moment it is invoked.
		/// </summary>
		public bool StressInteractionTest(ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (this.StressInteractionTestPrivate())
			{
                greyedOutTooltipCallback = delegate()
                {
                    return Localization.LocalizeString(this.Actor.IsFemale, "Gameplay/Actors/Sim:StressFailure", new object[0]);
                };
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the current flavor is one of MoodExitFlavors.
		/// </summary>
		private bool StressInteractionTestPrivate()
		{
			MoodFlavor[] moodExitFlavors = MoodExitFlavors;
			for (int i = 0; i < moodExitFlavors.Length; i++)
			{
				MoodFlavor moodFlavor = moodExitFlavors[i];
				if (moodFlavor == this.MoodFlavor)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes a Mood element whose children are the axis derived from the flavor, the flavor
		/// and the value, each as its ToString text.
		/// </summary>
		public void DnPExport(CustomXmlWriter writer)
		{
			writer.WriteStartElement("Mood");
			writer.WriteElementString("MoodAxis", this.GetMoodAxis.ToString());
			writer.WriteElementString("MoodFlavor", this.MoodFlavor.ToString());
			writer.WriteElementString("MoodValue", this.MoodValue.ToString());
			writer.WriteEndElement();
		}
	}
}
