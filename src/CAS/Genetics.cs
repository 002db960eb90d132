using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS.Locale;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Color=Sims3.SimIFace.Color;

namespace Sims3.Gameplay.CAS
{
	/// <summary>
	/// Genetics
	/// </summary>
	public static class Genetics
	{
		#region Tuning

		#region Hair Tuning

		/// <summary>
		/// blonde
		/// </summary>
		public static Color[] BlondeLight = new Color[]
		{
			new Color(225, 210, 170),
			new Color(215, 205, 180),
			new Color(200, 185, 150),
			new Color(200, 190, 155),
			new Color(200, 185, 150),
			new Color(225, 210, 170),
			new Color(215, 205, 180),
			new Color(200, 185, 150),
			new Color(200, 190, 155),
			new Color(225, 210, 170)
		};

		/// <summary>
		/// blonde
		/// </summary>
		public static Color[] BlondeYellow = new Color[]
		{
			new Color(240, 214, 154),
			new Color(255, 229, 153),
			new Color(187, 161, 111),
			new Color(240, 233, 176),
			new Color(187, 161, 111),
			new Color(240, 214, 154),
			new Color(255, 229, 153),
			new Color(187, 161, 111),
			new Color(240, 233, 176),
			new Color(240, 214, 154)
		};

		/// <summary>
		/// blonde
		/// </summary>
		public static Color[] BlondeStraw = new Color[]
		{
			new Color(200, 190, 155),
			new Color(170, 150, 95),
			new Color(170, 150, 95),
			new Color(200, 190, 155),
			new Color(170, 150, 95),
			new Color(200, 190, 155),
			new Color(170, 150, 95),
			new Color(170, 150, 95),
			new Color(200, 190, 155),
			new Color(200, 190, 155)
		};

		/// <summary>
		/// reddish brown
		/// </summary>
		public static Color[] BrownReddish = new Color[]
		{
			new Color(150, 95, 50),
			new Color(150, 110, 75),
			new Color(150, 110, 75),
			new Color(150, 110, 75),
			new Color(150, 110, 75),
			new Color(150, 95, 50),
			new Color(150, 110, 75),
			new Color(150, 110, 75),
			new Color(150, 110, 75),
			new Color(150, 95, 50)
		};

		/// <summary>
		/// medium brown
		/// </summary>
		public static Color[] BrownMedium = new Color[]
		{
			new Color(120, 80, 30),
			new Color(140, 105, 20),
			new Color(120, 80, 30),
			new Color(140, 105, 20),
			new Color(120, 80, 30),
			new Color(120, 80, 30),
			new Color(140, 105, 20),
			new Color(120, 80, 30),
			new Color(140, 105, 20),
			new Color(120, 80, 30)
		};

		/// <summary>
		/// dark brown
		/// </summary>
		public static Color[] BrownDark = new Color[]
		{
			new Color(100, 80, 30),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(100, 80, 30),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(100, 80, 30),
			new Color(100, 80, 30)
		};

		/// <summary>
		/// very dark brown
		/// </summary>
		public static Color[] BrownVeryDark = new Color[]
		{
			new Color(75, 65, 10),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(75, 65, 10),
			new Color(100, 80, 30),
			new Color(100, 70, 20),
			new Color(100, 80, 30),
			new Color(75, 65, 10)
		};

		/// <summary>
		/// ultra dark brown
		/// </summary>
		public static Color[] BrownUltraDark = new Color[]
		{
			new Color(65, 55, 0),
			new Color(90, 75, 15),
			new Color(100, 80, 30),
			new Color(80, 65, 15),
			new Color(100, 80, 30),
			new Color(65, 55, 0),
			new Color(90, 75, 15),
			new Color(100, 80, 30),
			new Color(80, 65, 15),
			new Color(65, 55, 0)
		};

		/// <summary>
		/// black brown
		/// </summary>
		public static Color[] BlackBrown = new Color[]
		{
			new Color(70, 60, 40),
			new Color(50, 40, 20),
			new Color(60, 60, 60),
			new Color(50, 40, 20),
			new Color(60, 60, 60),
			new Color(70, 60, 40),
			new Color(50, 40, 20),
			new Color(60, 60, 60),
			new Color(50, 40, 20),
			new Color(70, 60, 40)
		};

		/// <summary>
		/// black gray
		/// </summary>
		public static Color[] BlackGray = new Color[]
		{
			new Color(70, 70, 70),
			new Color(40, 40, 40),
			new Color(40, 40, 40),
			new Color(40, 40, 40),
			new Color(40, 40, 40),
			new Color(70, 70, 70),
			new Color(40, 40, 40),
			new Color(40, 40, 40),
			new Color(40, 40, 40),
			new Color(70, 70, 70)
		};

		/// <summary>
		/// black
		/// </summary>
		public static Color[] Black1 = new Color[]
		{
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60)
		};

		/// <summary>
		/// black
		/// </summary>
		public static Color[] Black2 = new Color[]
		{
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60),
			new Color(60, 60, 60)
		};

		/// <summary>
		/// gray
		/// </summary>
		public static Color[] GrayLight = new Color[]
		{
			new Color(210, 210, 210),
			new Color(230, 230, 230),
			new Color(185, 185, 185),
			new Color(230, 230, 230),
			new Color(185, 185, 185),
			new Color(210, 210, 210),
			new Color(230, 230, 230),
			new Color(185, 185, 185),
			new Color(230, 230, 230),
			new Color(210, 210, 210)
		};

		/// <summary>
		/// gray
		/// </summary>
		public static Color[] GrayMedium = new Color[]
		{
			new Color(190, 190, 190),
			new Color(216, 216, 216),
			new Color(166, 166, 166),
			new Color(216, 216, 216),
			new Color(166, 166, 166),
			new Color(190, 190, 190),
			new Color(216, 216, 216),
			new Color(166, 166, 166),
			new Color(216, 216, 216),
			new Color(190, 190, 190)
		};

		/// <summary>
		/// gray
		/// </summary>
		public static Color[] GrayDark = new Color[]
		{
			new Color(140, 140, 140),
			new Color(170, 170, 170),
			new Color(150, 150, 150),
			new Color(170, 170, 170),
			new Color(150, 150, 150),
			new Color(140, 140, 140),
			new Color(170, 170, 170),
			new Color(150, 150, 150),
			new Color(170, 170, 170),
			new Color(140, 140, 140)
		};

		/// <summary>
		/// All Genetic Colors in an array
		/// </summary>
		public static object[] GeneticColors = new object[]
		{
			BlondeLight,BlondeYellow,BlondeStraw,BrownReddish,BrownMedium,BrownDark,BrownVeryDark,BrownUltraDark,
			BlackBrown,BlackGray,Black1,Black2
		};

		/// <summary>
		/// All Elder Genetic Colors in an array
		/// </summary>
		public static object[] GeneticColorsElder = new object[]
		{
			GrayLight, GrayMedium, GrayDark
		};

		#endregion

		#region Eyebrow Tuning

		/// <summary>
		/// This constant is necessary because there is currently not and api to load the default
		/// eye color.
		/// Original description: if there is some special parts or parents and nothing is specified, then the eyecolor defaults to: from the animating genetics code:
		/// share_amFaceEyeColor                      If no eye is specifed, this one will be used
		/// </summary>
		public static ResourceKey DefaultEyeColorKey = new ResourceKey(ResourceUtils.HashString64("amFaceEyeColor"), 55242443, 0);

		/// <summary>
		/// Probability of mutating eye color (ie, assigning random color rather than from parent)
		/// </summary>
		[Tunable]
		[TunableComment("Chance for mutation when inheriting eye color.  Valid range [0, 100].")]
		static float kMutateEyeColorChance = 10.0f;

		/// <summary>
		/// Probability of picking a grandparent SimDescription to get the parent/grandparent of for genetics.
		/// If false, we just use parent.
		/// </summary>
		[Tunable]
		[TunableComment("When choosing eye color, chance of selecting a grandparent.  Valid range [0, 100].")]
		static float kEyeColorChooseGrandparentChance = 40.0f;

		#endregion

		#region Hair Color Tunaing

		/// <summary>
		/// Probability of mutating hair color (ie, assigning random color rather than from parent)
		/// </summary>
		[Tunable]
		[TunableComment("Chance for mutation when inheriting hair color.  Valid range [0, 100].")]
		static float kMutateHairColorChance = 10.0f;

		/// <summary>
		/// Probability of mutating hair color (ie, assigning random color rather than from parent) for Wings
		/// </summary>
		[Tunable]
		[TunableComment("Chance for mutation when inheriting wing color.  Valid range [0, 100].")]
		static float kMutateWingChance = 10.0f;

		/// <summary>
		/// Probability of picking a grandparent SimDescription to get the parent/grandparent of for genetics.
		/// If false, we just use parent.
		/// </summary>
		[Tunable]
		[TunableComment("When choosing wing color, chance of selecting a grandparent.  Valid range [0, 100].")]
		static float kHairColorChooseGrandparentChance = 40.0f;

		/// <summary>
		/// Probability of picking a grandparent SimDescription to get the parent/grandparent of for wing shape genetics.
		/// If false, we just use parent.
		/// </summary>
		[Tunable]
		[TunableComment("When choosing hair color, chance of selecting a grandparent.  Valid range [0, 100].")]
		static float kWingShapeChooseGrandparentChance = 40.0f;

		/// <summary>
		/// Probability of picking a grandparent SimDescription to get the parent/grandparent of for wing color genetics.
		/// If false, we just use parent.
		/// </summary>
		[Tunable]
		[TunableComment("When choosing hair color, chance of selecting a grandparent.  Valid range [0, 100].")]
		static float kWingColorChooseGrandparentChance = 40.0f;

		#endregion

		#region Alien Tuning

		[Tunable]
		[TunableComment("Alien Facial Blend: HeadWide (First entry female, second male)")]
		static float[] kAlienHeadWide = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawChinSquare (First entry female, second male)")]
		static float[] kAlienJawChinSquare = new float[] { 0.46f, 0f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseScaleDown  (First entry female, second male)")]
		static float[] kAlienNoseScaleDown = new float[] { 0.25f, 0.57f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseDown  (First entry female, second male)")]
		static float[] kAlienNoseDown = new float[] { 0.01f, 0.01f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseThin  (First entry female, second male)")]
		static float[] kAlienNoseThin = new float[] { 0.5f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseBridgeRotate   (First entry female, second male)")]
		static float[] kAlienNoseBridgeRotate = new float[] { 0.33f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseBridgeOut (First entry female, second male)")]
		static float[] kAlienNoseBridgeOut = new float[] { 0.33f, 0.73f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseBridgeScaleUp (First entry female, second male)")]
		static float[] kAlienNoseBridgeScaleUp = new float[] { 0.5f, 0.5f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseNostrilsUp (First entry female, second male)")]
		static float[] kAlienNoseNostrilsUp = new float[] { 0.5f, 0.5f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseNostrilScale (First entry female, second male)")]
		static float[] kAlienNoseNostrilScale = new float[] { -1f, -1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseTipScaleDown (First entry female, second male)")]
		static float[] kAlienNoseTipScaleDown = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EyesBrowCurve (First entry female, second male)")]
		static float[] kAlienEyesBrowCurve = new float[] { 0.29f, 0.29f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EyesBrowRotate (First entry female, second male)")]
		static float[] kAlienEyesBrowRotate = new float[] { 0.75f, 0.75f };

		[Tunable]
		[TunableComment("Alien Facial Blend: MouthLipUpperDefinition (First entry female, second male)")]
		static float[] kAlienMouthLipUpperDefinition = new float[] { 0.25f, 0.25f };

		[Tunable]
		[TunableComment("Alien Facial Blend: MouthCurveDown (First entry female, second male)")]
		static float[] kAlienMouthCurveDown = new float[] { 0.5f, 0.5f };

		[Tunable]
		[TunableComment("Alien Facial Blend: MouthIn (First entry female, second male)")]
		static float[] kAlienMouthIn = new float[] { 0.5f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: TranslateMouthDown (First entry female, second male)")]
		static float[] kAlienTranslateMouthDown = new float[] { 0.75f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: MouthThin (First entry female, second male)")]
		static float[] kAlienMouthThin = new float[] { 0.5f, 0.5f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EyeAlienCorrector (First entry female, second male)")]
		static float[] kAlienEyeAlienCorrector = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EyeAlien (First entry female, second male)")]
		static float[] kAlienEyeAlien = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawChinDown (First entry female, second male)")]
		static float[] kAlienJawChinDown = new float[] { 0.5f, 0.75f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawChinScaleDown  (First entry female, second male)")]
		static float[] kAlienJawChinScaleDown = new float[] { 0.33f, 0.33f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawThin   (First entry female, second male)")]
		static float[] kAlienJawThin = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawCheeksIn    (First entry female, second male)")]
		static float[] kAlienJawCheeksIn = new float[] { 0.6f, 0.6f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawCheekSharpness (First entry female, second male)")]
		static float[] kAlienJawCheekSharpness = new float[] { 0.45f, 0.45f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EarsRotateY  (First entry female, second male)")]
		static float[] kAlienEarsRotateY = new float[] { 0.5f, 0.5f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EarPoint   (First entry female, second male)")]
		static float[] kAlienEarPoint = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: HeadProfileOut (First entry female, second male)")]
		static float[] kAlienHeadProfileOut = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: EyesLashesThin (First entry female, second male)")]
		static float[] kAlienEyesLashesThin = new float[] { 1f, 1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawCheeksBoneDown  (First entry female, second male)")]
		static float[] kAlienJawCheeksBoneDown = new float[] { 0.1f, 0.1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: JawChinRound (First entry female, second male)")]
		static float[] kAlienJawChinRound = new float[] { 0f, 0.1f };

		[Tunable]
		[TunableComment("Alien Facial Blend: NoseTipDepthIn (First entry female, second male)")]
		static float[] kAlienNoseTipDepthIn = new float[] { 0f, 0.45f };

		#endregion

		#region Skin Tuning

		/// <summary>
		/// When choosing baby's skin color, if the skin colors of its parents were not
		/// the same, this amount is used to control the amount they are allowed to deviate
		/// from eachother.  In no case will the baby's skin color ever travel beyond those of 
		/// the actual parents.
		/// </summary>
		[Tunable]
		[TunableComment("When choosing skin color, max pct change in parent skin tone.  Valid range [0, 100].")]
		static float kSkinColorMaxPercentTravel = 25;

		/// <summary>
		/// Get a random color from the list of elder colors 
		/// </summary>
		/// <returns></returns>
		public static Color[] GetRandomElderHairColor()
		{
			return Genetics.GeneticColorsElder[RandomUtil.GetInt(Genetics.GeneticColorsElder.Length - 1)] as Color[];
		}

		/// <summary>
		/// Per request from GAMEPLAY-5202:
		/// As the child picks the skintone value, can we give him a dominancy when the parents don't have the same skin tone value ? (for example an asian and a caucasian will generate a caucasian baby more frequently than their current relation)
		/// </summary>
		/// <param name="target"></param>
		/// <param name="parentSims"></param>
		/// <param name="rnd"></param>
		/// <param name="homeWorld"></param>
		public static void InheritSkinColor(SimBuilder target, SimDescription[] parentSims, Random rnd, WorldName homeWorld)
		{
			// first, make a list of all parents that have genetics
			var haveGenetics = new List<Genealogy>();
			foreach (SimDescription desc in parentSims)
			{
				// A parent is only counted if it has a genealogy and a valid skin key. Without a
				// key there would be nothing to inherit.
				if (desc.Genealogy != null && desc.SkinToneKey != ResourceKey.kInvalidResourceKey)
				{
					haveGenetics.Add(desc.Genealogy);
				}
			}

			// next, based on the number of parents with genetics, calculate the baby's skin tone
			float overrideSkinToneIndex;
			if (haveGenetics.Count == 0)
			{
				// The index starts at zero and is passed by ref. RandomSkin overwrites it with a
				// locale or random value.
				overrideSkinToneIndex = 0f; // parents had no genetics, random uniform skin color
				target.SkinTone = RandomSkin(true, homeWorld, ref overrideSkinToneIndex);
				target.SkinToneIndex = overrideSkinToneIndex;
			}
			else if (haveGenetics.Count == 1)
			{
				// With a single source the baby takes both that parent's key and its exact index,
				// with no variation.
				target.SkinTone = haveGenetics[0].SimDescription.SkinToneKey; // only one parent had genetics, no choice to be made
				target.SkinToneIndex = haveGenetics[0].SimDescription.SkinToneIndex;
			}
			else
			{
				// Get a list of all parent sim descriptions that had dominant skin colors (i.e., not all black)
				List<SimDescription> dominantParentSimDescriptions = new List<SimDescription>();
				// This loop walks every entry in parentSims, not just those with genealogy. A
				// parent skipped above can still supply a dominant skin here.
				foreach (SimDescription desc in parentSims)
				{
					if (CASUtils.GetSkinColorDominant(desc.SkinToneKey))
					{
						dominantParentSimDescriptions.Add(desc);
					}
				}

				// When any dominant parent exists, its key and index are copied unchanged and no
				// blending happens.
				if (dominantParentSimDescriptions.Count > 0)
				{
					// If one parent had a dominant skin color, that is selected for the baby's skin color
					int babyIndex = rnd.Next(0, dominantParentSimDescriptions.Count);
					target.SkinTone = dominantParentSimDescriptions[babyIndex].SkinToneKey;
					target.SkinToneIndex = dominantParentSimDescriptions[babyIndex].SkinToneIndex;
				}
				else // neither parent had a dominant skin color, so random
				{
					// haveGenetics.Count is at least 2 on this path, so indexing [1] is in range.
					if (haveGenetics[0].SimDescription.SkinToneKey != haveGenetics[1].SimDescription.SkinToneKey)
					{
						//picks one of the 2 parents
						int babyIndex = rnd.Next(0, haveGenetics.Count);
						target.SkinTone = haveGenetics[babyIndex].SimDescription.SkinToneKey;
					}
					else
					{
						//the parent share the same skin, no merging is possible
						target.SkinTone = haveGenetics[0].SimDescription.SkinToneKey;
					}
					// Only the first two entries of haveGenetics are mixed. Further parents affect
					// the key choice above but not the index.
					target.SkinToneIndex = GetChildSkinToneValue(rnd, haveGenetics[0].SimDescription.SkinToneIndex, haveGenetics[1].SimDescription.SkinToneIndex); // mixes the 2 parents genes

				}
			}
		}

		/// <summary>
		/// This function is used to determine what the Baby's skin tone value would be. 
		/// </summary>
		/// <param name="rnd"></param>
		/// <param name="parent1"></param>
		/// <param name="parent2"></param>
		/// <returns></returns>
		public static float GetChildSkinToneValue(Random rnd, float parent1, float parent2)
		{
			// make a local copy
			float localParent1 = parent1;
			float localParent2 = parent2;

			// sort the two values
			if (localParent1 > localParent2)
			{
				float tempParentValue = localParent2;

				localParent2 = localParent1;

				localParent1 = tempParentValue;
			}

			// percentBelowHigher lies in [0, kSkinColorMaxPercentTravel / 100). With the default
			// 25 that is [0, 0.25), so the child can move at most a quarter of the way from one
			// parent's index toward the other's.
			float percentBelowHigher = (float)(rnd.NextDouble() * (Genetics.kSkinColorMaxPercentTravel / 100.0f)); // amount of range to consider
			float parentRange = localParent2 - localParent1;
			if (rnd.NextDouble() < 0.5)
			{
				// Example: parents 0.2 and 0.6 give a range of 0.4, so this branch returns a value
				// in [0.2, 0.3). The other branch returns (0.5, 0.6]. Nothing between 0.3 and 0.5
				// can come out, and equal parents always give that shared value.
				return localParent1 + (parentRange * percentBelowHigher); // value closer to low parent
			}
			else
			{
				return localParent2 - (parentRange * percentBelowHigher); // value closer to high parent
			}
		}

		[Tunable]
		[TunableComment("Pregnancy mood level tuning.  Valid range [-100, 100].")]
		static float kMoodLevelNegative = -49.0f;

		[Tunable]
		[TunableComment("Pregnancy mood level tuning.  Valid range [-100, 100].")]
		static float kMoodLevelNeutral = 0.0f;

		[Tunable]
		[TunableComment("Pregnancy mood level tuning.  Valid range [-100, 100].")]
		static float kMoodLevelPositive = 31.0f;

		[Tunable]
		[TunableComment("Pregnancy mood level tuning.  Valid range [-100, 100].")]
		static float kMoodLevelVeryPositive = 66.0f;

		#endregion

		#endregion

		#region Eye color

		/// <summary>
		/// Set the eye color for the child.  For most pregos, it shares with one parent, and the 
		/// list of parents is searched at random.  But sometimes (tunable), it will mutate to a sim's
		/// parent.
		/// </summary>
		/// <param name="babySim"></param>
		/// <param name="target"></param>
		/// <param name="rnd"></param>
		public static void InheritEyeColor(SimBuilder target, SimDescription[] parentSims, Random rnd)
		{
			// first, make a list of all parents that have genetics
			var haveGenetics = new List<Genealogy>();
			foreach (SimDescription desc in parentSims)
			{
				if (desc.Genealogy != null)
				{
					haveGenetics.Add(desc.Genealogy);
				}
			}

			// guarantee that there are at least 2 parents
			if (haveGenetics.Count == 1)
			{
				// The lone parent is entered twice. Its parents are then added twice to
				// allGenetics below, which doubles their weight in the grandparent draw.
				haveGenetics.Add(haveGenetics[0]);
			}

			// Add grandparents to the list
			List<Genealogy> allGenetics = new List<Genealogy>();
			foreach (Genealogy genetics in haveGenetics)
			{
				// Every genealogy parent of each listed parent is added here, including entries
				// whose SimDescription may be null. A pick from this list can therefore give a
				// null geneticParent, which falls through to the default eye.
				allGenetics.AddRange(genetics.Parents);
			}

			// now, decide which parent's genes we will be using
			SimDescription geneticParent = null;
			// With the default 40, a roll in [0, 40) picks a grandparent. Any other roll, or an
			// empty grandparent list, falls back to a parent.
			if (allGenetics.Count > 0 && (float)rnd.NextDouble() * 100.0f < kEyeColorChooseGrandparentChance)
			{
				// Get a grandparent's genes
				int geneticIndex = rnd.Next(0, allGenetics.Count);
				geneticParent = allGenetics[geneticIndex].SimDescription;
			}
			else if (haveGenetics.Count > 0)
			{
				// Get a parent's genes
				int geneticIndex = rnd.Next(0, haveGenetics.Count);
				geneticParent = haveGenetics[geneticIndex].SimDescription;
			}

			// Assign gene based on genetic parent, unless there is a mutation (ie. a new random color)
			if (geneticParent != null && (float)rnd.NextDouble() * 100.0f >= kMutateEyeColorChance)
			{
				SimOutfit faceOutfit = geneticParent.GetOutfit(OutfitCategories.Naked, 0);
				if (faceOutfit != null)
				{
					CASPart[] adultFace = faceOutfit.Parts;
					foreach (CASPart adultPart in adultFace)
					{
						// we want a copy of the part, because the parent will use it too 
						// (otherwise you have two SimDescriptions sharing one CAS part)
						if ((adultPart.BodyType == BodyTypes.EyeColor) && target.AddPart(adultPart))
						{
							string preset = faceOutfit.GetPartPreset(adultPart.Key);
							if (preset != null && preset != string.Empty)
							{
								OutfitUtils.ApplyPresetStringToPart(target, adultPart, preset);
							}

							// Returning here is what stops the default eye part from also being
							// added below.
							return;
						}
					}
				}
			}

			// we didn't get a part yet, so make a default
			CASPart part = new CASPart(Genetics.DefaultEyeColorKey);

			// if we got a valid key
			if (part.Key.InstanceId != 0)
			{
				OutfitUtils.AddPartAndPreset(target, part, true);
			}
		}

		#endregion

		#region Hair Color

		/// <summary>
		/// Set the hair color for the child.  For most pregos, it mixes with one parent, and the 
		/// list of parents is searched at random.  But sometimes (tunable), it will mutate to a sim's
		/// parent.
		/// </summary>
		/// <param name="target"></param>
		public static Color[] InheritHairColor(SimBuilder target, SimDescription[] parentSims, Random rnd)
		{
			// first, make a list of all parents that have genetics
			var haveGenetics = new List<Genealogy>();
			foreach (SimDescription desc in parentSims)
			{
				if (desc.Genealogy != null)
				{
					haveGenetics.Add(desc.Genealogy);
				}
			}

			// handle the case where neither parent had genetics
			if (haveGenetics.Count == 0)
			{
				// Next(Length) can return any index, so every entry in GeneticColors can be
				// chosen.
				Color[] random = Genetics.GeneticColors[rnd.Next(Genetics.GeneticColors.Length)] as Color[];
				return random;
			}
			else if (haveGenetics.Count == 1)
			{
				// handle the case where we only have one parent with genetics, so assume it was 
				// a single parent adoption, and child gets recessive genes
				haveGenetics.Add(haveGenetics[0]);
			}

			// Add grandparents to the list
			List<Genealogy> allGenetics = new List<Genealogy>();
			foreach (Genealogy genetics in haveGenetics)
			{
				// loop through each parent's parent's so we can add all of the parent's grandparents to the list
				foreach (Genealogy grandGenetics in genetics.Parents)
				{
					// Grandparents without a loaded SimDescription are skipped, so every entry in
					// allGenetics has one.
					if (grandGenetics.SimDescription != null)
					{
						allGenetics.Add(grandGenetics);
					}
				}
			}

			// The mutation roll comes before the parent/grandparent choice. When it hits, no
			// genealogy is consulted and the result is one whole palette from GeneticColors.
			if ((float)rnd.NextDouble() * 100.0f < kMutateHairColorChance)
			{
				// mutate
				Color[] random = Genetics.GeneticColors[rnd.Next(Genetics.GeneticColors.Length)] as Color[];
				return random;
			}

			// now, decide which parent's genes we will be using
			SimDescription geneticParent;
			if (allGenetics.Count > 0 && (float)rnd.NextDouble() * 100.0f < kHairColorChooseGrandparentChance)
			{
				// Get a grandparent's genes
				int geneticIndex = rnd.Next(0, allGenetics.Count);
				geneticParent = allGenetics[geneticIndex].SimDescription;
			}
			else
			{
				// Get a parent's genes
				int geneticIndex = rnd.Next(0, haveGenetics.Count);
				geneticParent = haveGenetics[geneticIndex].SimDescription;
			}

			// Assign gene, making sure that the genetic code we choose is the one for dye colors
			Color[] newHairColor = new Color[10];
			for (int i = 0; i < 4; i++)
			{
				newHairColor[i] = geneticParent.HairColors[i].Genetic;
			}
			newHairColor[4] = geneticParent.EyebrowColor.Genetic;

			for (int i = 0; i < 4; i++)
			{
				newHairColor[i + 5] = geneticParent.FacialHairColors[i].Genetic;
			}

			newHairColor[9] = geneticParent.BodyHairColor.Genetic;

			return newHairColor;
		}

		#endregion

		#region Facial Blends

		/// <summary>
		/// Returns true if the value is exactly one of the facial regions.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static bool IsSingleRegion(uint value)
		{
			bool isSingleRegion = false;
			// This is true only when value equals a single enum member. A combined flag value
			// never matches.
			foreach (uint region in Enum.GetValues(typeof(FacialBlend.FacialRegions)))
			{
				if (value == region)
				{
					isSingleRegion = true;
					break;
				}
			}
			return isSingleRegion;
		}

		/// <summary>
		/// Change blends to new genetic values.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="parent"></param>
		/// <param name="rnd"></param>
		public static void InheritFacialBlends(SimBuilder target, SimDescription[] parentSims, Random rnd)
		{
			if ((parentSims == null) || (parentSims.Length == 0))
			{
				return;
			}

			if (parentSims.Length == 1)
			{
				// With one parent, that parent's everyday blends are copied one-for-one, with no
				// mixing.
				SimOutfit parentCurrentOutfit = parentSims[0].GetOutfit(OutfitCategories.Everyday, 0);
				if (parentCurrentOutfit == null)
				{
					return;
				}

				foreach (SimOutfit.BlendInfo blend in parentCurrentOutfit.Blends)
				{
					target.SetFacialBlend(blend.key, blend.amount);
				}
				return;
			}

			// MakeDescendant lists mom before dad, so parentSims[0] is mom whenever both are
			// present.
			SimOutfit dadCurrentOutfit = parentSims[0].GetOutfit(OutfitCategories.Everyday, 0);
			SimOutfit momCurrentOutfit = parentSims[1].GetOutfit(OutfitCategories.Everyday, 0);
			if ((dadCurrentOutfit == null) || (momCurrentOutfit == null))
			{
				return;
			}

			SimOutfit.BlendInfo[] dadBlends = dadCurrentOutfit.Blends;
			SimOutfit.BlendInfo[] momBlends = momCurrentOutfit.Blends;

			// Each facial region is taken from the first parent independently, with a random cutoff.
			// Head aspects follow the first parent only when the child shares that parent's gender.
			double localCutoff = rnd.NextDouble();

			List<uint> regionCache = new List<uint>();
			foreach (uint value in Enum.GetValues(typeof(FacialBlend.FacialRegions)))
			{
				// The head-aspects region is never random. It follows parentSims[0] only when that
				// parent's gender matches the child's.
				if (value == (uint)FacialBlend.FacialRegions.HeadAspects)
				{
					if (parentSims[0].Gender == target.Gender)
					{
						regionCache.Add(value);
					}
				}
				else
				{
					// The per-region draw comes from RandomGen rather than rnd, so fixing rnd does
					// not fix which regions are chosen.
					if (RandomGen.NextDouble() <= localCutoff)
					{
						regionCache.Add(value);
					}
				}
			}

			foreach (SimOutfit.BlendInfo blend in dadBlends)
			{
				FacialBlend fblend = new FacialBlend(blend.key);
				// A blend is taken from the first parent only when its region flags exactly equal
				// one cached region. Blends spanning several regions always come from the second
				// parent.
				if (regionCache.Contains(fblend.GetRegionFlags()))
				{
					target.SetFacialBlend(blend.key, blend.amount);
				}
			}

			foreach (SimOutfit.BlendInfo blend in momBlends)
			{
				FacialBlend fblend = new FacialBlend(blend.key);
				// This test is the complement of the one above, so every second-parent blend not
				// claimed by the first parent is set. When both parents carry the same key, the
				// first parent's value is overwritten.
				if (!regionCache.Contains(fblend.GetRegionFlags()))
				{
					target.SetFacialBlend(blend.key, blend.amount);
				}
			}
		}

		#endregion

		#region Hair Style

		[Tunable]
		[TunableComment("Chance of inheriting Dad's body hair.  Valid range [0, 100].")]
		static float kInheritDadBodyHairStyleChance = 40.0f;

		[Tunable]
		[TunableComment("Chance of inheriting Mom's hidden body hair.  Valid range [0, 100].")]
		static float kInheritMomHiddenBodyHairStyleChance = 40.0f;

		[Tunable]
		[TunableComment("Chance for mutation when inheriting hair style.  Valid range [0, 100].")]
		static float kMutateHairStyleChance = 50.0f;

		/// <summary>
		/// Assign child's hair style module.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="dad"></param>
		/// <param name="mom"></param>
		/// <param name="rnd"></param>

		public static ResourceKey InheritHairStyle(CASAgeGenderFlags gender, SimDescription dad, SimDescription mom, Random rnd, bool isAlien)
		{
			if (!isAlien && ((rnd.NextDouble() * 100.0) <= Genetics.kMutateHairStyleChance))
			{
				// Mutate
				gender = ((CASAgeGenderFlags)((uint)gender & ~127u)); // clear out the old age definition
				if (mom != null)
				{
					gender |= mom.Age; // age of parent whose womb we grew in
				}

				List<CASPart> parts = new List<CASPart>(OutfitUtils.GetCachedParts(gender, BodyTypes.Hair, 0x200001u, 50));
				// If no cached part is found, this falls through to normal inheritance rather than
				// returning an invalid key.
				if (parts != null && parts.Count > 0)
				{
					CASPart part = RandomUtil.GetRandomObjectFromList<CASPart>(parts);
					return part.Key;
				}
			}

			ResourceKey style = ResourceKey.kInvalidResourceKey;
			SimDescription parent = null;
			// Only a parent whose Gender equals the requested gender is used. The first matching
			// argument wins. If neither matches, the result is the invalid key.
			if (dad != null && gender == dad.Gender)
			{
				if (dad.GeneticHairstyleKey != ResourceKey.kInvalidResourceKey)
				{
					style = OutfitUtils.GetNakedKey(new CASPart(dad.GeneticHairstyleKey));
				}
				parent = dad;
			}
			else if (mom != null && gender == mom.Gender)
			{
				if (mom.GeneticHairstyleKey != ResourceKey.kInvalidResourceKey)
				{
					style = OutfitUtils.GetNakedKey(new CASPart(mom.GeneticHairstyleKey));
				}
				parent = mom;
			}

			// If the genetic key is missing or resolves to instance 0, the hair part of the
			// matching parent's naked outfit is used.
			if (style.InstanceId == 0 && parent != null)
			{
				SimOutfit outfit = parent.GetOutfit(OutfitCategories.Naked, 0);
				if (outfit != null)
				{
					foreach (CASPart part in outfit.Parts)
					{
						if (part.BodyType == BodyTypes.Hair)
						{
							style = part.Key;
							break;
						}
					}
				}
			}

			// This can still be kResourceKeyInvalid when no parent matched or the parent had no
			// hair part.
			return style;
		}

		/// <summary>
		/// Assign child's body hairstyle.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="parent"></param>
		/// <param name="rnd"></param>
		public static bool InheritBodyHairstyle(SimDescription babySim, SimDescription parent)
		{
			// Female babies never receive body hair from this method, whichever parent is passed.
			if ((parent == null) || babySim.IsFemale)
			{
				// We only inherit body hairstyle for dads.
				return false;
			}

			bool inheritedParentalBodyHair = false;
			SimOutfit outfit = parent.GetOutfit(OutfitCategories.Naked, 0);
			for (int i = 0; i < babySim.GeneticBodyhairStyleKeys.Length; i++)
			{
				// Every slot is overwritten with the parent's key, even when inheritance fails, so
				// any earlier value is lost.
				babySim.GeneticBodyhairStyleKeys[i] = parent.GeneticBodyhairStyleKeys[i];
				if ((babySim.GeneticBodyhairStyleKeys[i].InstanceId == 0) && (outfit != null))
				{
					// Dad's body hair style is hidden, so get the current hair style and use that.
					foreach (CASPart part in outfit.Parts)
					{
						// This relies on the body-hair body types being numbered consecutively
						// from HairChest, in the same order as GeneticBodyhairStyleKeys.
						if ((int)part.BodyType == ((int)BodyTypes.HairChest + i))
						{
							babySim.GeneticBodyhairStyleKeys[i] = part.Key;
							inheritedParentalBodyHair = true;
						}
					}
				}
				else
				{
					inheritedParentalBodyHair = true;
				}
			}

			// True when at least one slot ended up with a key from the parent, either genetic or
			// taken from the outfit.
			return inheritedParentalBodyHair;
		}

		#endregion

		#region Traits

		/// <summary>
		/// Records where each added trait came from. One entry is appended per trait added, in
		/// order.
		/// </summary>
		public enum InheritedTraitSource
		{
			LowMood,Grandparent,Parent,Random,PlayerSelected
		}

		[Tunable]
		[TunableComment("Chance to inherit traits from grandparent.  Valid range [0, 100].")]
		static float kInheritGrandparentTrait = 25.0f;

		[Tunable]
		[TunableComment("Chance to inherit traits from parent.  Valid range [0, 100].")]
		static float kInheritParentTrait = 50.0f;

		static bool SelectGeneticTrait(Random rnd, float traitSource, List<InheritedTraitSource> traitSources, ref bool foundNeg, SimDescription babySim, List<Trait> grandparentPosTraits, 
			List<Trait> grandparentNegTraits, List<Trait> parentPosTraits, List<Trait> parentNegTraits, List<Trait> remainingTraits, List<Trait> negativeTraits, 
			List<TraitNames> babyTraitNames)
		{
			bool didAddTrait = false;

			// traitSource is a roll in [0, 100). With the defaults, below 25 tries a grandparent
			// trait, 25 up to 50 tries a parent trait, and 50 or more goes straight to the random
			// pools. A failed grandparent or parent search also falls through to the random pools.
			if (traitSource < kInheritGrandparentTrait)
			{
				// Get a random grandparent's trait
				if (!foundNeg)
				{
					// Find a trait.
					for (int numTraits2 = (grandparentPosTraits.Count + grandparentNegTraits.Count); !didAddTrait && (numTraits2 > 0); numTraits2 = (grandparentPosTraits.Count + grandparentNegTraits.Count))
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, grandparentNegTraits);
						Genetics.AddWeights(weights, grandparentPosTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						if (traitIndex >= grandparentNegTraits.Count)
						{
							traitIndex -= grandparentNegTraits.Count;
							didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, grandparentPosTraits, traitIndex, traitSources, InheritedTraitSource.Grandparent);
						}
						else
						{
							didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, grandparentNegTraits, traitIndex, traitSources, InheritedTraitSource.Grandparent);

							if (didAddTrait)
							{
								foundNeg = true;
							}
						}
					}

					// Did add trait, so do not do more trait selection below.
					if (didAddTrait)
					{
						return didAddTrait;
					}
				}
				else
				{
					// Find a trait.
					for (int numTraits2 = grandparentPosTraits.Count; !didAddTrait && (numTraits2 > 0); numTraits2 = grandparentPosTraits.Count)
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, grandparentPosTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, grandparentPosTraits, traitIndex, traitSources, InheritedTraitSource.Grandparent);
					}

					// Did add trait, so do not do more trait selection below.
					if (didAddTrait)
					{
						return didAddTrait;
					}
				}
			}
			else if (traitSource < kInheritParentTrait)
			{
				// Get a random parent's trait.
				if (!foundNeg)
				{
					for (int numTraits2 = (parentPosTraits.Count + parentNegTraits.Count); !didAddTrait && (numTraits2 > 0); numTraits2 = (parentPosTraits.Count + parentNegTraits.Count))
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, parentNegTraits);
						Genetics.AddWeights(weights, parentPosTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						if (traitIndex >= parentNegTraits.Count)
						{
							traitIndex -= parentNegTraits.Count;
							didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, parentPosTraits, traitIndex, traitSources, InheritedTraitSource.Parent);
						}
						else
						{
							didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, parentNegTraits, traitIndex, traitSources, InheritedTraitSource.Parent);

							if (didAddTrait)
							{
								foundNeg = true;
							}
						}
					}

					// Did add trait, so do not do more trait selection below.
					if (didAddTrait)
					{
						return didAddTrait;
					}
				}
				else
				{
					// Find a trait.
					for (int numTraits2 = parentPosTraits.Count; !didAddTrait && (numTraits2 > 0); numTraits2 = parentPosTraits.Count)
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, parentPosTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, parentPosTraits, traitIndex, traitSources, InheritedTraitSource.Parent);
					}

					// Did add trait, so do not do more trait selection below.
					if (didAddTrait)
					{
						return didAddTrait;
					}
				}
			}

			// Use a rand selection for anything left over.
			if (!foundNeg)
			{
				for (int numTraits2 = (negativeTraits.Count + remainingTraits.Count); !didAddTrait && (numTraits2 > 0); numTraits2 = (negativeTraits.Count + remainingTraits.Count))
				{
					List<float> weights = new List<float>();
					Genetics.AddWeights(weights, negativeTraits);
					Genetics.AddWeights(weights, remainingTraits);

					// Note that the weighted random method will mutate the weights list.
					int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
					if (traitIndex >= negativeTraits.Count)
					{
						traitIndex -= negativeTraits.Count;
						didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, remainingTraits, traitIndex, traitSources, InheritedTraitSource.Random);
					}
					else
					{
						didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, negativeTraits, traitIndex, traitSources, InheritedTraitSource.Random);

						if (didAddTrait)
						{
							foundNeg = true;
						}
					}
				}

				// Did add trait, so do not do more trait selection below.
				if (didAddTrait)
				{
					return didAddTrait;
				}
			}
			else
			{
				// Find a trait.
				for (int numTraits2 = remainingTraits.Count; !didAddTrait && (numTraits2 > 0); numTraits2 = remainingTraits.Count)
				{
					List<float> weights = new List<float>();
					Genetics.AddWeights(weights, remainingTraits);

					// Note that the weighted random method will mutate the weights list.
					int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
					didAddTrait = Genetics.AddTraitToBaby(babyTraitNames, babySim, remainingTraits, traitIndex, traitSources, InheritedTraitSource.Random);
				}

				// Did add trait, so do not do more trait selection below.
				return didAddTrait;
			}

			return didAddTrait;
		}

		/// <summary>
		/// Traits scored below HorribleScore, reward traits and traits not valid for the baby's age
		/// and species are left out. Duplicates across several relatives are stored once, so a
		/// trait shared by both grandparents gets no extra weight.
		/// </summary>
		static void AddTraitsToList(IEnumerable<Trait> source, List<Trait> pos, List<Trait> neg, CASAgeGenderFlags ageSpecies)
		{
			CASAGSAvailabilityFlags ageSpeciesFlag = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(ageSpecies);

			foreach (Trait trait in source)
			{
				if ((trait.Score >= TraitManager.HorribleScore) && !trait.IsReward && trait.TraitValidForAgeSpecies(ageSpeciesFlag))
				{
					if (trait.Score < 0)
					{
						// Try to include parent's negative traitsin baby.
						if (!neg.Contains(trait))
						{
							neg.Add(trait);
						}
					}
					else
					{
						// Try to include parent's positive traits in baby.
						if (!pos.Contains(trait))
						{
							pos.Add(trait);
						}
					}
				}
			}
		}

		/// <summary>
		/// A forced trait bypasses the weighted pools and is not removed from them. It is logged as
		/// Random.
		/// </summary>
		static bool AddForcedTraitToBaby(List<TraitNames> babyTraitNames, SimDescription babySim, TraitNames forcedTrait, List<InheritedTraitSource> traitSources)
		{
			if (!babyTraitNames.Contains(forcedTrait))
			{
				// Add the trait, without ability to affect trait weights or remove it from traits to add.
				if (babySim.TraitManager.AddElement(forcedTrait))
				{
					babyTraitNames.Add(forcedTrait);

					traitSources.Add(Genetics.InheritedTraitSource.Random);
					return true;
				}
			}

			return false;
		}

		static bool AddTraitToBaby(List<TraitNames> babyTraitNames, SimDescription babySim, List<Trait> toAddFrom, int index, List<InheritedTraitSource> traitSources, InheritedTraitSource source)
		{
			bool addedTrait = false;

			// A trait the baby already has is not added twice.
			if (!babyTraitNames.Contains(toAddFrom[index].Guid))
			{
				// The second argument marks the trait hidden when it has no age/species
				// availability, matching how hidden traits are detected elsewhere.
				if (babySim.TraitManager.AddElement(toAddFrom[index].Guid, (toAddFrom[index].AgeSpeciesAvailabiltiyFlag == CASAGSAvailabilityFlags.None)))
				{
					babyTraitNames.Add(toAddFrom[index].Guid);
					addedTrait = true;
					traitSources.Add(source);
				}
			}

			// The candidate is removed even when the add failed. Every selection loop depends on
			// this to shrink its list and terminate.
			toAddFrom.RemoveAt(index);
			return addedTrait;
		}

		public enum TraitOutcome
		{
			Horrible,Bad,Average,Good,Excellent
		}

		/// <summary>
		/// Occult and special hidden traits that must not pass from parent to child through the
		/// hidden-trait copy in AssignTraits.
		/// </summary>
		public static TraitNames[] kHiddenTraitsToNotInherit = new TraitNames[] {
			TraitNames.FrankensteinHiddenTrait, 
			TraitNames.WitchHiddenTrait, 
			TraitNames.LycanthropyHuman, TraitNames.LycanthropyWerewolf,
			TraitNames.VampireHiddenTrait, 
			TraitNames.FairyHiddenTrait,
			TraitNames.ImaginaryFriendHiddenTrait, TraitNames.UnicornHiddenTrait, 
			TraitNames.MummyHiddenTrait, TraitNames.GhostHiddenTrait,
			TraitNames.GenieHiddenTrait, TraitNames.WerewolfAlphaDog,
			TraitNames.WitchMagicHands, TraitNames.FairyQueen, TraitNames.SuperVampire,
			TraitNames.PlantSim, TraitNames.MermaidHiddenTrait
		};

		/// <summary>
		/// Mood bands with the default tuning: below -49 Horrible, -49 up to 0 Bad, 0 up to 31
		/// Average, 31 up to 66 Good, 66 and above Excellent. Each band takes a different number
		/// and kind of inherited traits.
		/// </summary>
		static TraitOutcome InheritTraits(List<Trait> remainingTraits, List<Trait> negativeTraits, List<Trait> horribleTraits, float averageMood, Random rnd, 
			SimDescription mom, SimDescription dad, SimDescription babySim, List<TraitNames> babyTraitNames, List<InheritedTraitSource> traitSources, CASAgeGenderFlags age)
		{
			List<Trait> grandparentPosTraits = new List<Trait>();
			List<Trait> grandparentNegTraits = new List<Trait>();
			List<Trait> parentPosTraits = new List<Trait>();
			List<Trait> parentNegTraits = new List<Trait>();

			if (mom != null)
			{
				if (mom.Genealogy != null)
				{
					// Include Mom's parents' traits in the list of parent's traits for trait inheritance.
					foreach (Genealogy genealogy in mom.Genealogy.Parents)
					{
						if ((genealogy.SimDescription != null) && (genealogy.SimDescription.TraitManager != null))
						{
							IEnumerable<Trait> enumerable = genealogy.SimDescription.TraitManager.List;
							Genetics.AddTraitsToList(enumerable, grandparentPosTraits, grandparentNegTraits, age | babySim.Species);
						}
					}
				}

				if (mom.TraitManager != null)
				{
					// Include Mom's traits in the list of parent's traits for trait inheritance.

					// Non-hidden
					IEnumerable<Trait> enumerable = mom.TraitManager.List;
					Genetics.AddTraitsToList(enumerable, parentPosTraits, parentNegTraits, age | babySim.Species);
				}
			}

			if (dad != null)
			{
				if (dad.Genealogy != null)
				{
					// Include Dad's parents' traits in the list of parent's traits for trait inheritance.
					foreach (Genealogy genealogy in dad.Genealogy.Parents)
					{
						if ((genealogy.SimDescription != null) && (genealogy.SimDescription.TraitManager != null))
						{
							IEnumerable<Trait> enumerable = genealogy.SimDescription.TraitManager.List;
							Genetics.AddTraitsToList(enumerable, grandparentPosTraits, grandparentNegTraits, age | babySim.Species);
						}
					}
				}

				if (dad.TraitManager != null)
				{
					// Include Dad's traits in the list of parent's traits for trait inheritance.
					IEnumerable<Trait> enumerable = dad.TraitManager.List;
					Genetics.AddTraitsToList(enumerable, parentPosTraits, parentNegTraits, age | babySim.Species);
				}
			}

			// We assign the baby's traits here on both paths(interactive and scripted).
			// First check if average mood is low to decide baby traits.
			// When average mood is less than kMoodLevelNegative, 
			// assignment of baby's traits is based on Horrible and Negative genetic trait types and results in a Horrible Personality type trait set.
			bool foundForced = false;
			// A pregnancy's forced trait is applied in every band below very positive. In the Bad,
			// Average and Good bands it replaces the first pick.
			if ((averageMood < Genetics.kMoodLevelVeryPositive) && (mom != null) && (mom.Pregnancy != null) && (mom.Pregnancy.ForcedTrait != TraitNames.Unknown))
			{
				// Force it in if mom's mood is not positive enough.
				foundForced = AddForcedTraitToBaby(babyTraitNames, babySim, mom.Pregnancy.ForcedTrait, traitSources);
			}

			if (averageMood < Genetics.kMoodLevelNegative)
			{
				// This aims for two traits in total, including a forced one.
				while (babyTraitNames.Count < 2)
				{
					int numTraits = (horribleTraits.Count + negativeTraits.Count);
					// Stops when the pools cannot supply the remaining slots. Without this check
					// the while loop could spin on empty lists.
					if (numTraits < (2 - babyTraitNames.Count))
					{
						break; // avoid Sim improperly getting lots of (neg) trait points
					}

					List<float> weights = new List<float>();
					Genetics.AddWeights(weights, horribleTraits);
					Genetics.AddWeights(weights, negativeTraits);

					// Note that the weighted random method will mutate the weights list.
					int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
					if (traitIndex >= horribleTraits.Count)
					{
						traitIndex -= horribleTraits.Count;
						AddTraitToBaby(babyTraitNames, babySim, negativeTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
					}
					else
					{
						AddTraitToBaby(babyTraitNames, babySim, horribleTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
					}
				}

				return TraitOutcome.Horrible;
			}
			else if (averageMood < Genetics.kMoodLevelNeutral)
			{
				// When average mood is between kMoodLevelNegative & kMoodLevelNeutral, 
				// assignment of baby's traits is based on Horrible and Negative genetic trait types and results in a Bad Personality type trait set.

				// For this case, there are two genetic trait types that decide the baby's trait, they are negative and horrible.
				// We need to get a trait from negative and another from horrible.
				// we picked the first one here.
				{
					int numTraits = (horribleTraits.Count + negativeTraits.Count);
					bool addedTrait = false;

					// Remove a horrible trait and a negative trait.
					for (; !foundForced && !addedTrait && (numTraits > 0); numTraits = (horribleTraits.Count + negativeTraits.Count))
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, horribleTraits);
						Genetics.AddWeights(weights, negativeTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						if (traitIndex >= horribleTraits.Count)
						{
							traitIndex -= horribleTraits.Count;
							addedTrait = AddTraitToBaby(babyTraitNames, babySim, negativeTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
						}
						else
						{
							addedTrait = AddTraitToBaby(babyTraitNames, babySim, horribleTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
						}
					}
				}

				// we want a second trait from the negative or the remaining traits.
				{
					int numTraits = (negativeTraits.Count + remainingTraits.Count);
					bool addedTrait = false;

					// Remove a positive/remaining trait.
					for (; !addedTrait && (numTraits > 0); numTraits = (negativeTraits.Count + remainingTraits.Count))
					{
						List<float> weights = new List<float>();
						Genetics.AddWeights(weights, negativeTraits);
						Genetics.AddWeights(weights, remainingTraits);

						// Note that the weighted random method will mutate the weights list.
						int traitIndex = RandomUtil.GetWeightedIndex(weights, rnd);
						if (traitIndex >= negativeTraits.Count)
						{
							traitIndex -= negativeTraits.Count;
							addedTrait = AddTraitToBaby(babyTraitNames, babySim, remainingTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
						}
						else
						{
							addedTrait = AddTraitToBaby(babyTraitNames, babySim, negativeTraits, traitIndex, traitSources, InheritedTraitSource.LowMood);
						}
					}
				}

				return TraitOutcome.Bad;
			}
			else if (averageMood < Genetics.kMoodLevelPositive)
			{
				// If Moods is higher than Neutral and up to Positive,
				// 100% chance to get one of parent's or grandparent's trait, taken from total pool of parent/grandparent traits
				// 50% chance to also get rand trait (negative personality type), taken from total Negative/Rand trait pool

				// Just some random values to determine if should take a grandparent or parent trait.
				bool foundNeg = foundForced;
				// Example: a roll of 30 with the default tuning falls between 25 and 50 and draws
				// from the parents' traits.
				float traitSource = (float)rnd.NextDouble() * 100.0f;
				Genetics.SelectGeneticTrait(rnd, traitSource, traitSources, ref foundNeg,  babySim, grandparentPosTraits,grandparentNegTraits, parentPosTraits, parentNegTraits, remainingTraits, negativeTraits, babyTraitNames);

				// With a forced trait, foundNeg starts true and only one further genetic trait is
				// drawn. Without one, two are drawn, and at most one of them is negative.
				if (!foundForced)
				{
					traitSource = (float)rnd.NextDouble() * 100.0f;
					Genetics.SelectGeneticTrait(rnd, traitSource, traitSources, ref foundNeg, babySim, grandparentPosTraits, grandparentNegTraits, parentPosTraits, parentNegTraits, remainingTraits, negativeTraits, babyTraitNames);
				}

				return TraitOutcome.Average;
			}
			else if (averageMood < Genetics.kMoodLevelVeryPositive)
			{
				// If Moods is higher than Positive and up to Very Positive.
				// 100% chance (one chance only) to get one of parent's or grandparent's traits, taken from a pool of parent and grandparent's traits
				{
					// Get 1 parent trait
					bool foundNeg = false;
					if (!foundForced)
					{
						// Setting foundNeg to true limits this single draw to positive traits.
						foundNeg = true;
						float traitSource = (float)rnd.NextDouble() * 100.0f;
						Genetics.SelectGeneticTrait(rnd, traitSource, traitSources, ref foundNeg, babySim, grandparentPosTraits, grandparentNegTraits, parentPosTraits, parentNegTraits, remainingTraits, negativeTraits, babyTraitNames);
					}
				}
				return TraitOutcome.Good;
			}
			else
			{
				// If Mood is Very Positive and above give nothing special (Excellent personality type)
				return TraitOutcome.Excellent;
			}
		}

		/// <summary>
		/// Used to build a list of weights for a particular list of traits.
		/// </summary>
		/// <param name="weights">The list of weights.</param>
		/// <param name="traits">The list of traits.</param>
		static void AddWeights(List<float> weights, List<Trait> traits)
		{
			foreach (Trait trait in traits)
			{
				// Weights are appended in list order. The index returned by GetWeightedIndex
				// refers to the concatenation of the lists in the order they were added.
				weights.Add(trait.RandomWeight);
			}
		}

		/// <summary>
		/// Assigns traits to a sim without a pregnancy, using the sim's genealogy parents if there are any.
		/// </summary>
		/// <param name="desc"></param>
		public static void AssignRandomTraits(SimDescription desc)
		{
			SimDescription femaleParent = null;
			SimDescription maleParent = null;
			Random rnd = new Random(RandomUtil.GetInt(Int32.MaxValue));

			if (desc.Genealogy != null)
			{
				List<Genealogy> parents = desc.Genealogy.Parents;
				if (parents != null && parents.Count > 0)
				{
					// The first genealogy parent decides which slot each parent goes into, based
					// on its reported sex.
					if (parents[0].IMiniSimDescription.IsFemale)
					{
						femaleParent = parents[0].SimDescription;
						if (parents.Count > 1)
						{
							maleParent = parents[1].SimDescription;
						}
					}
					else
					{
						maleParent = parents[0].SimDescription;
						if (parents.Count > 1)
						{
							femaleParent = parents[1].SimDescription;
						}
					}
				}
			}

			// An average mood of 0 falls in the Average band, since it is not below 0 and is below
			// 31.
			Genetics.AssignTraits(desc, maleParent, femaleParent, false, 0f, rnd);
		}

		/// <summary>
		/// Whether a child of a fire immune parent becomes a pyromaniac instead.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		private static bool AssignPyroTrait(SimDescription parent)
		{
			// A firefighter parent never passes on pyromania in place of fire immunity.
			if (parent.Occupation != null && parent.Occupation.Guid == OccupationNames.Firefighter)
			{
				return false;
			}

			// For other parents this is a chance in [0, 1] from TraitTuning. On a miss, the
			// fire-immunity trait is inherited as itself.
			return RandomUtil.RandomChance01(TraitTuning.PyromaniacTraitChanceForInheritance);
		}

		/// <summary>
		/// Assign the traits of a new sim: inherited traits based on mood, hidden traits of the parents, and
		/// the remaining open trait slots, picked by the player when interactive or at random otherwise.
		/// </summary>
		/// <returns>The personality outcome of the inherited traits</returns>
		public static TraitOutcome AssignTraits(SimDescription newSim, SimDescription dad, SimDescription mom, bool interactive, float averageMood, Random pregoRandom)
		{
			List<Trait> horribleTraits = new List<Trait>();
			List<Trait> negativeTraits = new List<Trait>();
			List<Trait> remainingTraits = new List<Trait>();

			CASAGSAvailabilityFlags ageSpeciesFlag = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(newSim.Age | newSim.Species);
			foreach (Trait trait in TraitManager.GetDictionaryTraits)
			{
				// Only randomly learnable traits valid for this age and species, from installed
				// content, enter the pools.
				if (trait.CanBeLearnedRandomly && trait.TraitValidForAgeSpecies(ageSpeciesFlag) && GameUtils.IsInstalled(trait.ProductVersion))
				{
					// Traits at or below HorribleScore are horrible, other negative scores are
					// negative, and zero or above counts as remaining.
					if (trait.Score <= TraitManager.HorribleScore)
					{
						horribleTraits.Add(trait);
					}
					else if (trait.Score < 0)
					{
						negativeTraits.Add(trait);
					}
					else
					{
						remainingTraits.Add(trait);
					}
				}
			}

			List<TraitNames> babyTraitNames = new List<TraitNames>();
			List<InheritedTraitSource> traitSources = new List<InheritedTraitSource>();
			TraitOutcome outcome = Genetics.InheritTraits(remainingTraits, negativeTraits, horribleTraits, averageMood, pregoRandom, mom, dad, newSim, babyTraitNames, traitSources, newSim.Age);

			// Pass on mom's hidden traits.
			if (mom != null)
			{
				foreach (Trait trait in mom.TraitManager.List)
				{
					// Only hidden traits are copied here. Visible ones were already handled by
					// InheritTraits.
					bool isHidden = (trait.AgeSpeciesAvailabiltiyFlag == CASAGSAvailabilityFlags.None);
					if (!isHidden)
					{
						continue;
					}

					// Culture traits pass only on the tuned chance. All other hidden traits are
					// considered every time.
					if (!IsCultureSpecificTrait(trait.Guid) || RandomUtil.RandomChance01(TraitTuning.CultureTypeTraitChanceForInheritance))
					{
						if (trait.Guid == TraitNames.ImmuneToFire && AssignPyroTrait(mom))
						{
							newSim.TraitManager.AddElement(TraitManager.GetTraitFromDictionary(TraitNames.Pyromaniac).Guid, isHidden);
						}
						else if (!Array.Exists<TraitNames>(kHiddenTraitsToNotInherit, delegate(TraitNames traitName) { return trait.Guid == traitName; }))
						{
							newSim.TraitManager.AddElement(trait.Guid, isHidden);
						}

						// A Parent source is logged for every hidden trait that reaches this
						// point, including blocked ones that were not added.
						traitSources.Add(InheritedTraitSource.Parent);
					}
				}
			}

			// Pass on dad's hidden traits.
			if (dad != null)
			{
				foreach (Trait trait in dad.TraitManager.List)
				{
					bool isHidden = (trait.AgeSpeciesAvailabiltiyFlag == CASAGSAvailabilityFlags.None);
					if (!isHidden)
					{
						continue;
					}

					if (!IsCultureSpecificTrait(trait.Guid) || RandomUtil.RandomChance01(TraitTuning.CultureTypeTraitChanceForInheritance))
					{
						if (trait.Guid == TraitNames.ImmuneToFire && AssignPyroTrait(dad))
						{
							newSim.TraitManager.AddElement(TraitManager.GetTraitFromDictionary(TraitNames.Pyromaniac).Guid, isHidden);
						}
						else if (!Array.Exists<TraitNames>(kHiddenTraitsToNotInherit, delegate(TraitNames traitName) { return trait.Guid == traitName; }))
						{
							newSim.TraitManager.AddElement(trait.Guid, isHidden);
						}

						traitSources.Add(InheritedTraitSource.Parent);
					}
				}
			}

			if (interactive)
			{
				// Ask the player to name the baby.
				bool isFemale = newSim.IsFemale;
				string title = Localization.LocalizeString(isFemale, "Gameplay/CAS/Genetics:MakeBabyTitle");
				string description = null;
				string descriptionKey = null;
				switch (outcome)
				{
					case TraitOutcome.Horrible:
						descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsHorribleMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsHorrible";
						description = Localization.LocalizeString(isFemale, descriptionKey, mom, newSim.TraitManager.GetElement((ulong)babyTraitNames[0]).TraitName(isFemale), newSim.TraitManager.GetElement((ulong)babyTraitNames[1]).TraitName(isFemale));
						break;

					case TraitOutcome.Bad:
						descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsBadMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsBad";
						description = Localization.LocalizeString(isFemale, descriptionKey, mom, newSim.TraitManager.GetElement((ulong)babyTraitNames[0]).TraitName(isFemale), newSim.TraitManager.GetElement((ulong)babyTraitNames[1]).TraitName(isFemale));
						break;

					case TraitOutcome.Average:
						descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraits";
						description = Localization.LocalizeString(isFemale, descriptionKey, mom, newSim.TraitManager.GetElement((ulong)babyTraitNames[0]).TraitName(isFemale), newSim.TraitManager.GetElement((ulong)babyTraitNames[1]).TraitName(isFemale));
						break;

					case TraitOutcome.Good:
						descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescOneTraitsMale" : "Gameplay/CAS/Genetics:MakeBabyDescOneTraits";
						description = Localization.LocalizeString(isFemale, descriptionKey, mom, newSim.TraitManager.GetElement((ulong)babyTraitNames[0]).TraitName(isFemale));
						break;

					case TraitOutcome.Excellent:
						descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescMale" : "Gameplay/CAS/Genetics:MakeBabyDesc";
						description = Localization.LocalizeString(isFemale, descriptionKey, mom);
						break;
				}

				// The name prompt repeats until the player enters a non-empty first name.
				while (string.IsNullOrEmpty(newSim.FirstName))
				{
					newSim.FirstName = StringInputDialog.Show(title, description, "", CASBasics.GetMaxNameLength(), StringInputDialog.Validation.SimNameText);
				}
			}

			// Fill up the open trait slots.
			int visibleTraits = newSim.TraitManager.CountVisibleTraits();
			int traitsForAge = newSim.TraitManager.NumTraitsForAge();
			// Hidden traits do not count toward the slots. Example: 2 visible traits against 3
			// allowed leaves 1 to add.
			int traitsToAdd = (visibleTraits < traitsForAge) ? (traitsForAge - visibleTraits) : 0;

			if (traitsToAdd > 0)
			{
				List<Trait> choices = new List<Trait>();
				choices.AddRange(horribleTraits);
				choices.AddRange(negativeTraits);
				choices.AddRange(remainingTraits);

				if (interactive)
				{
					// Let the player pick the remaining traits.
					List<ITraitEntryInfo> entries = new List<ITraitEntryInfo>();
					foreach (Trait trait in choices)
					{
						entries.Add(trait);
					}

					// Traits already inherited are passed to the picker as pre-filled entries, so
					// the player only fills the rest.
					Dictionary<ulong, ITraitEntryInfo> currentTraits = new Dictionary<ulong, ITraitEntryInfo>();
					foreach (TraitNames traitName in babyTraitNames)
					{
						ulong traitGuid = (ulong)traitName;
						if (TraitManager.GetTraitFromDictionary(traitName).IsVisible)
						{
							currentTraits.Add(traitGuid, newSim.TraitManager.GetElement(traitGuid));
						}
					}

					// A null result leaves the open slots empty.
					List<ulong> pickedTraits = TraitsPickerDialog.Show(newSim, traitsForAge, currentTraits, entries, null, false, false, false, true);
					if (pickedTraits != null)
					{
						foreach (ulong pickedGuid in pickedTraits)
						{
							foreach (Trait trait in choices)
							{
								if (trait.TraitGuid == pickedGuid)
								{
									newSim.TraitManager.AddElement(trait.Guid, trait.AgeSpeciesAvailabiltiyFlag == CASAGSAvailabilityFlags.None);
									traitSources.Add(InheritedTraitSource.PlayerSelected);
									break;
								}
							}
						}
					}
				}
				else
				{
					// Pick the remaining traits at random, skipping conflicting ones.
					while (traitsToAdd > 0)
					{
						List<float> weights = new List<float>();
						List<Trait> validChoices = new List<Trait>();
						foreach (Trait trait in choices)
						{
							Trait conflictingTrait;
							// Traits conflicting with ones the sim already has are filtered out
							// before each draw, so later picks respect earlier ones.
							if (!newSim.TraitManager.IsConflictingTrait(trait.Guid, out conflictingTrait))
							{
								validChoices.Add(trait);
								weights.Add(trait.RandomWeight);
							}
						}

						// When nothing compatible is left, the slots stay partly empty instead of
						// looping forever.
						if (validChoices.Count == 0)
						{
							break;
						}

						choices = validChoices;

						float chosenWeight;
						Trait chosen = RandomUtil.GetWeightedRandomObjectFromList<Trait>(weights, choices, out chosenWeight);
						// The chosen trait is removed whether or not it was added. A failed add
						// does not use up a slot, so the loop tries again with a smaller list.
						choices.Remove(chosen);
						if (newSim.TraitManager.AddElement(chosen.Guid, chosen.AgeSpeciesAvailabiltiyFlag == CASAGSAvailabilityFlags.None))
						{
							traitSources.Add(InheritedTraitSource.Random);
							traitsToAdd--;
						}
					}
				}
			}

			return outcome;
		}
		#endregion

		#region Body Shape
		[Tunable]
		[TunableComment("Max amount to shift around inherited bodyshape.  Valid range [0, 1].")]
		static float kInheritBodyShapeShiftAmount = 0.2f;

		/// <summary>
		/// Inheriting bodyshape is pretty tough.  We need to inherit the morphs, and the normal map blends,
		/// but the kicker here is that we can't just inherit blends and shifts from a parent.
		/// 
		/// Morph values appear to span a plane, with (0.0, 0.0) as its origin at the center of that plane.
		/// We found that no combination of blends shift her more than +-20% (i.e. a value of 0.2).
		/// 
		/// Secondary normal blend weights are a bit easier to work with, since its a simple 1d line [0, 1].
		/// 
		/// So to achieve this, we randomize across the plane first, then move towards a parent by a small
		/// amount.
		/// </summary>
		/// <returns></returns>
		static void InheritBodyShape(SimBuilder builder, SimDescription[] parents, Random rnd)
		{
			// We need to inherit the morphs from one of our parents (one assumes not both), but
			// secondary normal blends can come from both.
			SimDescription parent = parents[rnd.Next(0, parents.Length)];

			// first, here is the starting position given to SimBuilder, based on teh parent
			Vector2 value = new Vector2(parent.Weight, parent.Fitness);

			// next, generate a set of possible plane positions that we can search from
			// morph values range from [-1.0, 1.0], if we want to search the entire plane
			Vector2[] directions = new Vector2[]
			{
				new Vector2(0, 0),
				new Vector2(-1, 0),
				new Vector2(1, 0),
				new Vector2(0, 1)
			};

			// notice here, we go ALL the way out from [0.0, 0.0] to a minimum value on the plane.
			Vector2 localOffset = directions[rnd.Next(0, directions.Length)];

			// Find the amount we would need to adjust 
			Vector2 delta = localOffset - value;

			// Randomize how far into range we move
			float percentTravel = (float)rnd.NextDouble() * Genetics.kInheritBodyShapeShiftAmount;

			// Move our position towards the local offset point
			value += delta * percentTravel;

			// normalize between 0.0 and 1.0, for fat/thin and fit/fat
			builder.MorphFit = value.y;
			// Example: parent (0.5, 0.2), offset (-1, 0) and travel 0.1 give delta (-1.5, -0.2)
			// and value (0.35, 0.18). That yields Fat 0.35, Thin 0 and Fit 0.18. Fat and thin are
			// never both non-zero.
			builder.MorphFat = value.x > 0 ? value.x : 0.0f;
			builder.MorphThin = value.x < 0 ? -value.x : 0.0f;

			// now, the secondary normal maps
			for (uint i = 0; i < 2u; i++)
			{
				// Retrieve the values from the genetic parents.
				float parentValue = 0.0f;
				foreach (SimDescription parent2 in parents)
				{
					// The secondary normal weights come from the first parent of the child's
					// gender. If none matches, they start from 0.
					if (parent2.Gender == builder.Gender)
					{
						parentValue = parent2.SecondaryNormalMapWeights[i];
						break;
					}
				}

				// The shift is symmetric in [-0.2, 0.2) by default, and the result is clamped to
				// [0, 1].
				percentTravel = (((float)rnd.NextDouble() * 2.0f) - 1.0f) * Genetics.kInheritBodyShapeShiftAmount;
				parentValue += percentTravel;
				parentValue = Math.Max(Math.Min(parentValue, 1.0f), 0.0f);
				builder.SetSecondaryNormalMapWeight(i, parentValue);
			}
		}
		#endregion

		#region Descendants

		/// <summary>
		/// Returns a baby plant sim born from a single parent.
		/// </summary>
		public static SimDescription MakePlantSimBaby(SimDescription mom, CASAgeGenderFlags gender, float averageMood, Random pregoRandom)
		{
			Pregnancy.BabyCustomizeData customizeData = default(Pregnancy.BabyCustomizeData);
			customizeData.IsBabyCustomized = false;
			// A plant-sim baby has no dad and is never interactive. The plantSimBaby flag forces
			// green skin and the PlantSim occult.
			return Genetics.MakeDescendant(null, mom, CASAgeGenderFlags.Baby, gender, averageMood, pregoRandom, false, true, true, GameUtils.GetCurrentWorld(), true, customizeData);
		}

		/// <summary>
		/// Returns a baby of the two parents.
		/// </summary>
		public static SimDescription MakeBaby(SimDescription dad, SimDescription mom, CASAgeGenderFlags gender, float averageMood, Random pregoRandom, bool interactive)
		{
			Pregnancy.BabyCustomizeData customizeData = default(Pregnancy.BabyCustomizeData);
			customizeData.IsBabyCustomized = false;
			return Genetics.MakeDescendant(dad, mom, CASAgeGenderFlags.Baby, gender, averageMood, pregoRandom, interactive, true, true, GameUtils.GetCurrentWorld(), false, customizeData);
		}

		/// <summary>
		/// Returns a baby of the two parents, using the player's customizations.
		/// </summary>
		public static SimDescription MakeCustomizedBaby(SimDescription dad, SimDescription mom, CASAgeGenderFlags gender, float averageMood, Random pregoRandom, bool interactive, Pregnancy.BabyCustomizeData customizeData)
		{
			// The customized gender overrides the gender argument.
			return Genetics.MakeDescendant(dad, mom, CASAgeGenderFlags.Baby, customizeData.Gender, averageMood, pregoRandom, interactive, true, true, GameUtils.GetCurrentWorld(), false, customizeData);
		}

		/// <summary>
		/// Returns a descendant of the two parents in the current world.
		/// </summary>
		public static SimDescription MakeDescendant(SimDescription dad, SimDescription mom, CASAgeGenderFlags age, CASAgeGenderFlags gender, float averageMood, Random pregoRandom, bool interactive, bool updateGenealogy, bool setName)
		{
			Pregnancy.BabyCustomizeData customizeData = default(Pregnancy.BabyCustomizeData);
			customizeData.IsBabyCustomized = false;
			return Genetics.MakeDescendant(dad, mom, age, gender, averageMood, pregoRandom, interactive, updateGenealogy, setName, GameUtils.GetCurrentWorld(), false, customizeData);
		}

		/// <summary>
		/// Returns a descendant of the two parents.
		/// </summary>
		public static SimDescription MakeDescendant(SimDescription dad, SimDescription mom, CASAgeGenderFlags age, CASAgeGenderFlags gender, float averageMood, Random pregoRandom, bool interactive, bool updateGenealogy, bool setName, WorldName homeWorld, bool plantSimBaby)
		{
			Pregnancy.BabyCustomizeData customizeData = default(Pregnancy.BabyCustomizeData);
			customizeData.IsBabyCustomized = false;
			return Genetics.MakeDescendant(dad, mom, age, gender, averageMood, pregoRandom, interactive, updateGenealogy, setName, homeWorld, plantSimBaby, customizeData);
		}

		/// <summary>
		/// Returns a descendant of the two parents: skin, eyes, face, hair, body shape, traits, celebrity
		/// level and occult type are inherited, unless the player customized them.
		/// </summary>
		public static SimDescription MakeDescendant(SimDescription dad, SimDescription mom, CASAgeGenderFlags age, CASAgeGenderFlags gender, float averageMood, Random pregoRandom, bool interactive, bool updateGenealogy, bool setName, WorldName homeWorld, bool plantSimBaby, Pregnancy.BabyCustomizeData customizeData)
		{
			SimBuilder builder = new SimBuilder();
			builder.Age = age;
			builder.Gender = gender;
			builder.Species = CASAgeGenderFlags.Human;
			builder.TextureSize = 1024;
			builder.UseCompression = true;

			// Mom is added before dad, so mom is parents[0] whenever she exists. Facial blends,
			// skin mixing and the last name all depend on this order.
			List<SimDescription> parentList = new List<SimDescription>();
			if (mom != null)
			{
				parentList.Add(mom);
			}

			if (dad != null)
			{
				parentList.Add(dad);
			}

			float alienDNAPercentage = SimDescription.GetAlienDNAPercentage(dad, mom, true);
			SimDescription[] parents = parentList.ToArray();
			// The alien decision uses the combined DNA of both parents. The baby keeps that exact
			// percentage below unless it gains an occult type.
			bool isAlien = alienDNAPercentage >= SimDescription.kMinAlienDNAPercentToBeAlien;

			// skin tone
			if (GameUtils.IsInstalled(ProductVersion.EP8) && isAlien)
			{
				ResourceKey alienSkinTone = new ResourceKey(10664257489148320948, 0x0354796A, 0);
				builder.SkinTone = alienSkinTone;
				// For aliens the DNA percentage is stored as the skin index, so more alien DNA
				// gives a different shade.
				builder.SkinToneIndex = alienDNAPercentage;
			}
			else if (plantSimBaby)
			{
				// The green index is drawn between kBaseGreenSkinIndex and 1, so a plant sim is
				// never below the base green.
				float greenSkinIndex = OccultPlantSim.kBaseGreenSkinIndex + RandomUtil.GetFloat(1f - OccultPlantSim.kBaseGreenSkinIndex);
				builder.SkinTone = new ResourceKey(2751605866008866797, 0x0354796A, 0);
				builder.SkinToneIndex = greenSkinIndex;
			}
			else
			{
				Genetics.InheritSkinColor(builder, parents, pregoRandom, homeWorld);
			}

			// eye color
			if (customizeData.IsBabyCustomized)
			{
				CASPart eyePart = customizeData.EyeColorPreset.mPart;
				if (builder.AddPart(eyePart))
				{
					string preset = customizeData.EyeColorPreset.mPresetString;
					if (preset != null && preset != string.Empty)
					{
						OutfitUtils.ApplyPresetStringToPart(builder, eyePart, preset);
					}
				}
			}
			else
			{
				Genetics.InheritEyeColor(builder, parents, pregoRandom);
			}

			Genetics.InheritFacialBlends(builder, parents, pregoRandom);
			// Alien babies skip the random hair-style mutation and always try to inherit.
			ResourceKey hairStyle = Genetics.InheritHairStyle(gender, dad, mom, pregoRandom, isAlien);
			Genetics.InheritBodyShape(builder, parents, pregoRandom);

			// These draws are taken at this point in the pregoRandom sequence. Moving them would
			// change the values every later draw returns.
			bool useMomsOccult = pregoRandom.Next(0, 2) == 0;
			float bodyHairRoll = (float)pregoRandom.NextDouble() * 100f;

			// hair colors
			Color[] hairColors;
			if (customizeData.IsBabyCustomized)
			{
				// Customized colors supply only four values. They are reused for facial hair, and
				// the first also becomes the eyebrow and body-hair color.
				hairColors = new Color[10];
				for (int i = 0; i < 4; i++)
				{
					hairColors[i] = customizeData.HairColor[i];
					hairColors[i + 5] = customizeData.HairColor[i];
				}
				hairColors[4] = customizeData.HairColor[0];
				hairColors[9] = customizeData.HairColor[0];
			}
			else if (age == CASAgeGenderFlags.Elder)
			{
				// Elders get one of the gray palettes instead of inherited color.
				hairColors = Genetics.GetRandomElderHairColor();
			}
			else
			{
				hairColors = Genetics.InheritHairColor(builder, parents, pregoRandom);
			}

			// This always builds a baby-age description. The builder's own Age was already set
			// from the age argument.
			SimDescription baby = Genetics.MakeSim(builder, CASAgeGenderFlags.Baby, gender, builder.SkinTone, builder.SkinToneIndex, hairColors, homeWorld, uint.MaxValue, false);
			if (baby == null)
			{
				return null;
			}

			baby.SetAlienDNAPercentage(alienDNAPercentage);
			baby.GeneticHairstyleKey = hairStyle;

			// body hair
			bool inheritedBodyHair = false;
			// With the defaults, a roll below 40 tries mom first. Dad is tried when nothing came
			// from mom or the roll is below 80, so a roll of 90 with no mom result still tries
			// dad.
			if (bodyHairRoll < kInheritMomHiddenBodyHairStyleChance)
			{
				inheritedBodyHair |= Genetics.InheritBodyHairstyle(baby, mom);
			}

			if (!inheritedBodyHair || bodyHairRoll < kInheritDadBodyHairStyleChance + kInheritMomHiddenBodyHairStyleChance)
			{
				Genetics.InheritBodyHairstyle(baby, dad);
			}

			// traits
			if (customizeData.IsBabyCustomized)
			{
				// Run non-interactively to get the mood outcome and hidden traits. The visible
				// traits are then replaced by the player's picks.
				TraitOutcome outcome = Genetics.AssignTraits(baby, dad, mom, false, averageMood, pregoRandom);

				List<TraitNames> visibleTraitNames = new List<TraitNames>();
				List<Trait> hiddenTraits = new List<Trait>();
				foreach (Trait trait in baby.TraitManager.List)
				{
					if (!trait.IsVisible)
					{
						hiddenTraits.Add(trait);
					}
				}

				// replace the traits with the player's choices, keeping the hidden ones
				baby.TraitManager.RemoveAllElements();
				if (customizeData.CurrentTraits != null)
				{
					foreach (ITraitEntryInfo traitEntry in customizeData.CurrentTraits)
					{
						baby.TraitManager.AddElement((TraitNames)traitEntry.TraitGuid);
					}

					// Tops the visible traits up to exactly two when the player picked fewer.
					if (customizeData.CurrentTraits.Count != 2)
					{
						baby.TraitManager.AddRandomTrait(2 - customizeData.CurrentTraits.Count);
					}
				}

				foreach (Trait trait in hiddenTraits)
				{
					baby.TraitManager.AddHiddenElement(trait.Guid);
				}

				foreach (Trait trait in baby.TraitManager.List)
				{
					if (trait.IsVisible)
					{
						visibleTraitNames.Add(trait.Guid);
					}
				}

				if (interactive)
				{
					// Ask the player to name the baby.
					bool isFemale = baby.IsFemale;
					string title = Localization.LocalizeString(isFemale, "Gameplay/CAS/Genetics:MakeBabyTitle");
					string description = null;
					string descriptionKey = null;
					switch (outcome)
					{
						case TraitOutcome.Horrible:
							descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsHorribleMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsHorrible";
							description = Localization.LocalizeString(isFemale, descriptionKey, mom, baby.TraitManager.GetElement((ulong)visibleTraitNames[0]).TraitName(isFemale), baby.TraitManager.GetElement((ulong)visibleTraitNames[1]).TraitName(isFemale));
							break;

						case TraitOutcome.Bad:
							descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsBadMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsBad";
							description = Localization.LocalizeString(isFemale, descriptionKey, mom, baby.TraitManager.GetElement((ulong)visibleTraitNames[0]).TraitName(isFemale), baby.TraitManager.GetElement((ulong)visibleTraitNames[1]).TraitName(isFemale));
							break;

						case TraitOutcome.Average:
							descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescTwoTraitsMale" : "Gameplay/CAS/Genetics:MakeBabyDescTwoTraits";
							description = Localization.LocalizeString(isFemale, descriptionKey, mom, baby.TraitManager.GetElement((ulong)visibleTraitNames[0]).TraitName(isFemale), baby.TraitManager.GetElement((ulong)visibleTraitNames[1]).TraitName(isFemale));
							break;

						case TraitOutcome.Good:
							descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescOneTraitsMale" : "Gameplay/CAS/Genetics:MakeBabyDescOneTraits";
							description = Localization.LocalizeString(isFemale, descriptionKey, mom, baby.TraitManager.GetElement((ulong)visibleTraitNames[0]).TraitName(isFemale));
							break;

						case TraitOutcome.Excellent:
							descriptionKey = mom.IsMale ? "Gameplay/CAS/Genetics:MakeBabyDescMale" : "Gameplay/CAS/Genetics:MakeBabyDesc";
							description = Localization.LocalizeString(isFemale, descriptionKey, mom);
							break;
					}

					while (string.IsNullOrEmpty(baby.FirstName))
					{
						baby.FirstName = StringInputDialog.Show(title, description, "", CASBasics.GetMaxNameLength(), StringInputDialog.Validation.SimNameText);
					}
				}
			}
			else
			{
				Genetics.AssignTraits(baby, dad, mom, interactive, averageMood, pregoRandom);
			}

			// name
			if (setName)
			{
				// parents[0] is mom when present, so the baby takes her last name.
				baby.LastName = parents[0].LastName;
				if (!interactive)
				{
					baby.FirstName = SimUtils.GetRandomGivenName(baby.IsMale, homeWorld);
				}
			}

			// The celebrity level is set for every descendant, whether or not the parents are
			// celebrities.
			baby.CelebrityManager.SetBabyLevel(Genetics.AssignBabyCelebrityLevel(dad, mom));

			if (updateGenealogy)
			{
				if (dad != null && dad.Genealogy != null)
				{
					dad.Genealogy.AddChild(baby.Genealogy);
				}

				if (mom != null && mom.Genealogy != null)
				{
					mom.Genealogy.AddChild(baby.Genealogy);
				}
			}

			// occult type, taken from one parent at random
			OccultTypes occultType = OccultTypes.None;
			// One parent, chosen by the earlier coin flip, decides the occult type. The other
			// parent's type is ignored.
			if (useMomsOccult)
			{
				if (mom != null)
				{
					CASSupernaturalData momData = mom.SupernaturalData;
					if (momData != null)
					{
						occultType = momData.OccultType;
					}
				}
			}
			else if (dad != null)
			{
				CASSupernaturalData dadData = dad.SupernaturalData;
				if (dadData != null)
				{
					occultType = dadData.OccultType;
				}
			}

			if (plantSimBaby)
			{
				occultType = OccultTypes.PlantSim;
			}

			// Occult types that do not pass to offspring are cleared before anything is applied.
			if (!OccultManager.DoesOccultTransferToOffspring(occultType))
			{
				occultType = OccultTypes.None;
			}

			// An alien baby gets its parent's occult only on a coin flip. A non-alien baby always
			// does.
			if (!isAlien || RandomUtil.CoinFlip())
			{
				if (occultType == OccultTypes.Fairy)
				{
					baby.AddSupernaturalData(OccultTypes.Fairy);
					CASFairyData fairyData = baby.SupernaturalData as CASFairyData;
					if (fairyData != null)
					{
						Vector3 wingColor;
						WingTypes wingShape;
						Genetics.InheritWings(baby, mom, dad, pregoRandom, out wingColor, out wingShape);
						fairyData.WingType = wingShape;
						fairyData.WingColor = wingColor;
					}
				}

				if (occultType != OccultTypes.None)
				{
					// An occult baby loses all alien DNA.
					baby.SetAlienDNAPercentage(0f);
					baby.OccultManager.AddOccultType(occultType, false, false, false);
				}
			}

			return baby;
		}
		#endregion

		#region Celebrity

		[Tunable]
		[TunableComment("Range: Percentage of the Max Celebrity level of the parents applied to the children.  Valid range [0, 1].")]
		static float[] kCelebrityLevelPercentage = new float[] { 0.4f, 0.6f };

		[Tunable]
		[TunableComment("Chance for getting celebrity level for two npc celebrity parents.  Valid range [0, 1].")]
		static float kHaveCelebrityKidChance = 0.5f;

		/// <summary>
		/// Assign Celebrity level to a baby, based on the higher celebrity level of the parents.
		/// </summary>
		private static uint AssignBabyCelebrityLevel(SimDescription dad, SimDescription mom)
		{
			uint parentLevel = 0;
			uint motherLevel = 0;
			// A parent with no instantiated sim counts as an NPC.
			bool dadIsNpc = true;
			bool momIsNpc = true;

			if (dad != null)
			{
				parentLevel = dad.CelebrityManager.Level;

				// Determine if Sim is played.
				Sim sim = dad.CreatedSim;
				if (sim != null)
				{
					dadIsNpc = sim.IsNPC;
				}
			}

			if (mom != null)
			{
				motherLevel = mom.CelebrityManager.Level;

				// Determine if Sim is played.
				Sim sim = mom.CreatedSim;
				if (sim != null)
				{
					momIsNpc = sim.IsNPC;
				}
			}

			// When both parents are NPCs, the baby has only a kHaveCelebrityKidChance (0.5) chance
			// of any level. A played parent makes inheritance certain.
			if (momIsNpc && dadIsNpc) // If both parents are NPCs, the baby only has a chance to inherit celebrity
			{
				// NPC - resolve the chance of being one
				if (dadIsNpc && !RandomUtil.RandomChance01(Genetics.kHaveCelebrityKidChance))
				{
					return 0;
				}
			}

			float percentLevel = RandomUtil.GetFloat(Genetics.kCelebrityLevelPercentage[0], Genetics.kCelebrityLevelPercentage[1]);
			// The result is truncated. Example: a higher parent level of 5 with a percentage in
			// [0.4, 0.6] gives 2.0 to 3.0, which truncates to 2, or 3 only at exactly 0.6.
			return (uint)(percentLevel * Math.Max(parentLevel, motherLevel));
		}
		#endregion

		#region Wings

		/// <summary>
		/// Generate wings for child and also determine their look via genetics.
		/// </summary>
		public static void InheritWings(SimDescription newSim, SimDescription mom, SimDescription dad, Random pregoRandom, out Vector3 wingcolor, out WingTypes wingshape)
		{
			// first, make a list of all parents that have genetics
			List<Genealogy> haveGenetics = new List<Genealogy>();

			// If the parent is a Fairy, consolidate into the list
			if (mom != null)
			{
				// A parent counts as a fairy either by the IsFairy flag or by having fairy
				// supernatural data.
				if (mom.IsFairy || (mom.SupernaturalData != null && mom.SupernaturalData.OccultType == OccultTypes.Fairy))
				{
					haveGenetics.Add(mom.Genealogy);
				}
			}

			// If the parent is a Fairy, consolidate into the list
			if (dad != null)
			{
				if (dad.IsFairy || (dad.SupernaturalData != null && dad.SupernaturalData.OccultType == OccultTypes.Fairy))
				{
					haveGenetics.Add(dad.Genealogy);
				}
			}

			// handle the case where neither parent had genetics
			if (haveGenetics.Count == 0 || (float)pregoRandom.NextDouble() * 100.0f < kMutateWingChance) // Including the mut chance
			{
				wingcolor = GenerateRandomWingColor(pregoRandom);
				wingshape = GenerateRandomWingShape(pregoRandom);
				return;
			}

			// Make a list with both the parents and the grandparents
			List<Genealogy> allChoices = new List<Genealogy>();

			// And the next lists to make it all happen
			bool haveAGrandparent;
			foreach (Genealogy genetics in haveGenetics)
			{
				// loop through each parent's parent's so we can add all of the parent's grandparents to the list
				foreach (Genealogy grandGenetics in genetics.Parents)
				{
					// Only grandparents that are loaded fairies are eligible.
					haveAGrandparent = (grandGenetics.SimDescription != null && grandGenetics.SimDescription.IsFairy);
					if (haveAGrandparent)
					{
						allChoices.Add(grandGenetics);
					}
				}
			}

			// now, decide which parent's genes we will be using
			SimDescription geneticParent;
			if (allChoices.Count > 0 && (float)pregoRandom.NextDouble() * 100.0f < kWingShapeChooseGrandparentChance)
			{
				// Get a grandparent's genes
				int geneticIndex = pregoRandom.Next(0, allChoices.Count);
				geneticParent = allChoices[geneticIndex].SimDescription;
			}
			else
			{
				// Get a parent's genes
				int geneticIndex = pregoRandom.Next(0, haveGenetics.Count);
				geneticParent = haveGenetics[geneticIndex].SimDescription;
			}

			// Assign gene, making sure that the genetic code we choose is the one for the wings
			CASFairyData fairydata = null;
			if (geneticParent != null && geneticParent.SupernaturalData != null)
			{
				fairydata = geneticParent.SupernaturalData as CASFairyData;
			}

			// Without fairy data on the chosen relative, the color is random.
			if (fairydata != null)
			{
				wingcolor = fairydata.WingColor;
			}
			else
			{
				wingcolor = GenerateRandomWingColor(pregoRandom);
			}

			if (allChoices.Count > 0 && (float)pregoRandom.NextDouble() * 100.0f < kWingColorChooseGrandparentChance)
			{
				// Get a grandparent's genes
				int geneticIndex = pregoRandom.Next(0, allChoices.Count);
				geneticParent = allChoices[geneticIndex].SimDescription;
			}
			else
			{
				// Get a parent's genes
				int geneticIndex = pregoRandom.Next(0, haveGenetics.Count);
				geneticParent = haveGenetics[geneticIndex].SimDescription;
			}

			fairydata = (geneticParent != null) ? geneticParent.SupernaturalData as CASFairyData : null;
			if (fairydata != null)
			{
				wingshape = fairydata.WingType;
			}
			else
			{
				wingshape = GenerateRandomWingShape(pregoRandom);
			}
		}

		/// <summary>
		/// Setup the child's wings via an RGB array
		/// </summary>
		public static Vector3 GenerateRandomWingColor(Random rand)
		{
			// first this way to avoid 'Unassigned local variable' compiler error for below
			float[] tempColor = new float[3];
			tempColor[0] = 0.0f;
			tempColor[1] = 0.0f;
			tempColor[2] = 0.0f;

			// One channel is always set to 1, and a coin flip may set a second distinct channel.
			// Example: channel 2 plus an offset of 1 gives (2 + 1 + 1) % 3 = 1, so (0, 1, 1). The
			// color is never black and never white.
			int minColors = rand.Next(3);
			int additionalColors = rand.Next(2);

			tempColor[minColors] = 1.0f;

			if (additionalColors > 0)
			{
				int addColors = (minColors + rand.Next(2) + 1) % 3;
				tempColor[addColors] = 1.0f;
			}

			Vector3 value = new Vector3(tempColor[0], tempColor[1], tempColor[2]);
			return value;
		}

		/// <summary>
		/// Setup the child's wings via the WingTypes Enum.
		/// </summary>
		public static WingTypes GenerateRandomWingShape(Random rand)
		{
			// Returns the WingTypes value 0 to 5.
			return (WingTypes)rand.Next(6);
		}
		#endregion

		#region InitialSim

		/// <summary>
		/// Returns an adult simdescription with everyday, formalwear, sleepwear, and swimwear, defined from the current locale (head shape, etc).  
		/// <p>NOTE: locale restrictions are acquired from the game path.  If game is currently loading, the game path could be improperly assigned.</p>
		/// </summary>
		/// <returns></returns>
		public static SimDescription MakeSim(CASAgeGenderFlags age)
		{
			// The gender is a fair coin flip, and all outfit categories are built.
			CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
			return Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue);
		}

		/// <summary>
		/// Returns an adult simdescription with everyday, formalwear, sleepwear, and swimwear, defined from the current locale (head shape, etc).  
		/// <p>NOTE: locale restrictions are acquired from the game path.  If game is currently loading, the game path could be improperly assigned.</p>
		/// </summary>
		/// <param name="age">The age of the sim to draw</param>
		/// <param name="gender">The gender of the sim to draw</param>
		/// <param name="homeWorld">The homeworld of the sim to draw</param>
		/// <param name="homeWorld">The outfitCategoriesToBuild of the sim to draw</param>
		/// <returns></returns>
		public static SimDescription MakeSim(CASAgeGenderFlags age, CASAgeGenderFlags gender, WorldName homeWorld, uint outfitCategoriesToBuild)
		{
			Color[] hairColors;
			if (age == CASAgeGenderFlags.Elder)
			{
				hairColors = Genetics.GetRandomElderHairColor();
			}
			else
			{
				hairColors = Genetics.GetGeneticHairColor(homeWorld);
			}

			float skinToneIndex = 0f;
			ResourceKey skinTone = Genetics.RandomSkin(false, homeWorld, ref skinToneIndex);
			return Genetics.MakeSim(null, age, gender, skinTone, skinToneIndex, hairColors, homeWorld, outfitCategoriesToBuild, false);
		}


		/// <summary>
		/// Returns an adult simdescription for an Alien with everyday, formalwear, sleepwear, and swimwear, defined from the current locale (head shape, etc).  
		/// <p>NOTE: locale restrictions are acquired from the game path.  If game is currently loading, the game path could be improperly assigned.</p>
		/// </summary>
		/// <param name="age">The age of the sim to draw</param>
		/// <param name="gender">The gender of the sim to draw</param>
		/// <param name="homeWorld">The homeworld of the sim to draw</param>
		/// <returns></returns>
		public static SimDescription MakeAlien(CASAgeGenderFlags age, CASAgeGenderFlags gender, WorldName homeWorld, float alienDNAPercentage, bool assignRandomTraits)
		{
			Color[] hairColors;
			if (age == CASAgeGenderFlags.Elder)
			{
				hairColors = new Color[]
				{
					new Color(174, 222, 181),
					new Color(186, 219, 202),
					new Color(144, 183, 151),
					new Color(207, 242, 214),
					new Color(144, 183, 151),
					new Color(174, 222, 181),
					new Color(186, 219, 202),
					new Color(144, 183, 151),
					new Color(207, 242, 214),
					new Color(144, 183, 151)
				};
			}
			else
			{
				hairColors = new Color[]
				{
					new Color(123, 157, 128),
					new Color(134, 158, 146),
					new Color(93, 118, 97),
					new Color(162, 189, 167),
					new Color(93, 118, 97),
					new Color(123, 157, 128),
					new Color(134, 158, 146),
					new Color(93, 118, 97),
					new Color(162, 189, 167),
					new Color(93, 118, 97)
				};
			}

			// Aliens use the top skin index on a fixed alien skin key.
			float skinToneIndex = 1;
			ResourceKey skinTone = new ResourceKey(10664257489148320948, 0x0354796A, 0);

			// This is our builder that we pass in to the function below
			SimBuilder builder = new SimBuilder();
			builder.Age = age;
			builder.Gender = gender;
			builder.Species = CASAgeGenderFlags.Human;
			builder.SkinTone = skinTone;
			builder.SkinToneIndex = skinToneIndex;
			builder.TextureSize = 1024;
			builder.UseCompression = true;

			bool isFemale = (gender == CASAgeGenderFlags.Female);

			// HeadWide
			float blendValue = isFemale ? kAlienHeadWide[0] : kAlienHeadWide[1];
			// A tuned value of exactly 0 skips the blend, so zeroing an entry removes that feature
			// rather than setting it to zero.
			if (blendValue != 0)
			{
				// Each blend key is the 64-bit hash of the blend name with a fixed type id. The
				// hashed name must match the facial blend resource name exactly.
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("HeadWide"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawChinSquare
			blendValue = isFemale ? kAlienJawChinSquare[0] : kAlienJawChinSquare[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawChinSquare"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseScaleDown
			blendValue = isFemale ? kAlienNoseScaleDown[0] : kAlienNoseScaleDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseScaleDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseDown
			blendValue = isFemale ? kAlienNoseDown[0] : kAlienNoseDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseThin
			blendValue = isFemale ? kAlienNoseThin[0] : kAlienNoseThin[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseThin"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseBridgeRotate
			blendValue = isFemale ? kAlienNoseBridgeRotate[0] : kAlienNoseBridgeRotate[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseBridgeRotate"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseBridgeOut
			blendValue = isFemale ? kAlienNoseBridgeOut[0] : kAlienNoseBridgeOut[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseBridgeOut"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseBridgeScaleUp
			blendValue = isFemale ? kAlienNoseBridgeScaleUp[0] : kAlienNoseBridgeScaleUp[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseBridgeScaleUp"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseNostrilsUp
			blendValue = isFemale ? kAlienNoseNostrilsUp[0] : kAlienNoseNostrilsUp[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseNostrilsUp"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseNostrilScale
			blendValue = isFemale ? kAlienNoseNostrilScale[0] : kAlienNoseNostrilScale[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseNostrilScale"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseTipScaleDown
			blendValue = isFemale ? kAlienNoseTipScaleDown[0] : kAlienNoseTipScaleDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseTipScaleDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EyesBrowCurve
			blendValue = isFemale ? kAlienEyesBrowCurve[0] : kAlienEyesBrowCurve[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EyesBrowCurve"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EyesBrowRotate
			blendValue = isFemale ? kAlienEyesBrowRotate[0] : kAlienEyesBrowRotate[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EyesBrowRotate"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// MouthLipUpperDefinition
			blendValue = isFemale ? kAlienMouthLipUpperDefinition[0] : kAlienMouthLipUpperDefinition[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("MouthLipUpperDefinition"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// MouthCurveDown
			blendValue = isFemale ? kAlienMouthCurveDown[0] : kAlienMouthCurveDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("MouthCurveDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// MouthIn
			blendValue = isFemale ? kAlienMouthIn[0] : kAlienMouthIn[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("MouthIn"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// TranslateMouthDown
			blendValue = isFemale ? kAlienTranslateMouthDown[0] : kAlienTranslateMouthDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("TranslateMouthDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// MouthThin
			blendValue = isFemale ? kAlienMouthThin[0] : kAlienMouthThin[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("MouthThin"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EyeAlienCorrector
			blendValue = isFemale ? kAlienEyeAlienCorrector[0] : kAlienEyeAlienCorrector[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EyeAlienCorrector"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EyeAlien
			blendValue = isFemale ? kAlienEyeAlien[0] : kAlienEyeAlien[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EyeAlien"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawChinDown
			blendValue = isFemale ? kAlienJawChinDown[0] : kAlienJawChinDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawChinDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawChinScaleDown
			blendValue = isFemale ? kAlienJawChinScaleDown[0] : kAlienJawChinScaleDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawChinScaleDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawThin
			blendValue = isFemale ? kAlienJawThin[0] : kAlienJawThin[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawThin"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawCheeksIn
			blendValue = isFemale ? kAlienJawCheeksIn[0] : kAlienJawCheeksIn[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawCheeksIn"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawCheekSharpness
			blendValue = isFemale ? kAlienJawCheekSharpness[0] : kAlienJawCheekSharpness[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawCheekSharpness"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EarsRotateY
			blendValue = isFemale ? kAlienEarsRotateY[0] : kAlienEarsRotateY[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EarsRotateY"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EarPoint
			blendValue = isFemale ? kAlienEarPoint[0] : kAlienEarPoint[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EarPoint"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// HeadProfileOut
			blendValue = isFemale ? kAlienHeadProfileOut[0] : kAlienHeadProfileOut[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("HeadProfileOut"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// EyesLashesThin
			blendValue = isFemale ? kAlienEyesLashesThin[0] : kAlienEyesLashesThin[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("EyesLashesThin"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawCheeksBoneDown
			blendValue = isFemale ? kAlienJawCheeksBoneDown[0] : kAlienJawCheeksBoneDown[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawCheeksBoneDown"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// JawChinRound
			blendValue = isFemale ? kAlienJawChinRound[0] : kAlienJawChinRound[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("JawChinRound"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			// NoseTipDepthIn
			blendValue = isFemale ? kAlienNoseTipDepthIn[0] : kAlienNoseTipDepthIn[1];
			if (blendValue != 0)
			{
				ResourceKey blend = new ResourceKey(ResourceUtils.HashString64("NoseTipDepthIn"), 0x0358B08A, 0);
				builder.SetFacialBlend(blend, blendValue);
			}

			SimDescription sim = Genetics.MakeSim(builder, age, gender, skinTone, skinToneIndex, hairColors, homeWorld, uint.MaxValue, true);

			if (sim != null)
			{
				sim.FirstName = SimUtils.GetRandomAlienGivenName(sim.IsMale);
				sim.LastName = SimUtils.GetRandomAlienFamilyName();
				sim.SetAlienDNAPercentage(alienDNAPercentage);

				// Deeper voice
				sim.VoicePitchModifier = RandomUtil.GetFloat(1.2f, 1.6f);
				sim.VoiceVariation = (VoiceVariationType)RandomUtil.GetInt(2);

				if (assignRandomTraits)
				{
					Genetics.AssignRandomTraits(sim);
				}

				// Give teens and older the alien outfit for everyday, formalwear and outerwear.
				if (sim.TeenOrAbove)
				{
					// The outfit name is built as age letter + gender letter + "_alienOutfit".
					// Adults use "a", teens "t" and elders "e".
					string agePrefix = "a";
					switch (sim.Age)
					{
						case CASAgeGenderFlags.Teen:
							agePrefix = "t";
							break;

						case CASAgeGenderFlags.Elder:
							agePrefix = "e";
							break;
					}

					string genderPrefix = sim.IsFemale ? "f" : "m";
					string outfitName = agePrefix + genderPrefix + "_alienOutfit";
					ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP8);

					// A missing outfit for a category leaves that category's generic outfit in
					// place.
					SimOutfit alienOutfit = OutfitUtils.CreateOutfitForSim(sim, outfitKey, OutfitCategories.Everyday, OutfitCategories.Everyday, false);
					if (alienOutfit != null)
					{
						sim.AddOutfit(alienOutfit, OutfitCategories.Everyday, true);
					}

					alienOutfit = OutfitUtils.CreateOutfitForSim(sim, outfitKey, OutfitCategories.Formalwear, OutfitCategories.Formalwear, false);
					if (alienOutfit != null)
					{
						sim.AddOutfit(alienOutfit, OutfitCategories.Formalwear, true);
					}

					alienOutfit = OutfitUtils.CreateOutfitForSim(sim, outfitKey, OutfitCategories.Outerwear, OutfitCategories.Outerwear, false);
					if (alienOutfit != null)
					{
						sim.AddOutfit(alienOutfit, OutfitCategories.Outerwear, true);
					}
				}
			}

			return sim;
		}

		/// <summary>
		/// Returns an adult simdescription, defined from the current locale (head shape, etc), the requested gender, and the requested categories.  
		/// <p>NOTE: locale restrictions are acquired from the game path.  If game is currently loading, the game path could be improperly assigned.</p>
		/// </summary>
		/// <param name="age">The age of the sim to draw</param>
		/// <param name="gender">The gender of the sim to draw</param>
		/// <param name="skinTone">The skin tone of the sim to draw</param>
		/// <param name="skinToneIndex">The skin tone index of the sim to draw</param>
		/// <param name="hairColors">The hair colors of the sim to draw</param>
		/// <param name="homeWorld">The homeworld of the sim to draw</param>
		/// <param name="outfitCategoriesToBuild">The outfitCategoriesToBuild of the sim to draw</param>
		/// <param name="isAlien">Is this sim description an alien</param>
		/// <returns></returns>
		public static SimDescription MakeSim(SimBuilder builder, CASAgeGenderFlags age, CASAgeGenderFlags gender, ResourceKey skinTone, float skinToneIndex, Color[] hairColors, WorldName homeWorld, uint outfitCategoriesToBuild, bool isAlien)
		{
			// With no age bits set there is nothing to build, so the method returns null.
			if ((uint)age == 0)
			{
				return null;
			}

			if (builder == null)
			{
				builder = new SimBuilder();
				builder.Age = age;
				builder.Gender = gender;
				builder.Species = CASAgeGenderFlags.Human;
				builder.SkinTone = skinTone;
				builder.SkinToneIndex = skinToneIndex;
				builder.TextureSize = 1024;
				builder.UseCompression = true;
			}

			// Nine-color arrays are padded to ten by reusing color 0 as the body-hair color at
			// index 9.
			if (hairColors.Length == 9)
			{
				Color[] convert = new Sims3.SimIFace.Color[10];
				hairColors.CopyTo(convert, 0);
				convert[9] = hairColors[0];
				hairColors = convert;
			}

			// Any other length cannot be mapped to the 10-slot layout and is replaced by the
			// Black1 palette.
			if (hairColors.Length != 10)
			{
				hairColors = Genetics.Black1;
			}

			// set up hair & facial hair colors
			Color[] facialHairColors = new Color[4];
			// Slots 5–8 become the four facial-hair colors, as laid out by InheritHairColor.
			Array.Copy(hairColors, 5, facialHairColors, 0, 4);

			// set up eyebrow color
			Color eyebrowsColor = hairColors[4];

			// This is just our simdescriptioncore structure to pass to the functions below
			SimDescriptionCore desc = new SimDescriptionCore();
			desc.HomeWorld = homeWorld;

			// this step passes a bit of information about whether our colors are our genetic color, or a dye color to use
			// elders get UseDyeColors on, everyone else gets UseGeneticColors on
			bool useDyeColor = (age == CASAgeGenderFlags.Elder);
			// The colors are written into a local array and then assigned back, so the
			// description's setter receives the change.
			GeneticColor[] tempHairColors = desc.HairColors;
			for (int i = 0; i < 4; i++)
			{
				tempHairColors[i].UseDyeColor = useDyeColor;
			}
			desc.HairColors = tempHairColors;
			desc.ActiveHairColors = hairColors;
			desc.EyebrowColor.UseDyeColor = useDyeColor;
			desc.ActiveEyebrowColor = eyebrowsColor;
			desc.BodyHairColor.UseDyeColor = useDyeColor;
			desc.ActiveBodyHairColor = hairColors[9];

			tempHairColors = desc.FacialHairColors;
			for (int i = 0; i < 4; i++)
			{
				tempHairColors[i].UseDyeColor = useDyeColor;
			}
			desc.FacialHairColors = tempHairColors;
			desc.ActiveFacialHairColors = facialHairColors;

			// Set up facial blends
			Dictionary<ResourceKey, float> blends = new Dictionary<ResourceKey, float>();
			if (LocaleConstraints.GetFacialShape(ref blends, homeWorld))
			{
				foreach (KeyValuePair<ResourceKey, float> blend in blends)
				{
					builder.SetFacialBlend(blend.Key, blend.Value);
				}
			}

			// Get Everyday Outfit from Constraints
			OutfitUtils.AddMissingParts(builder, OutfitCategories.Hair | OutfitCategories.Everyday, true, desc, isAlien);
			// Yields between the heavy part-assembly steps to give the simulator a chance to free
			// memory.
			Genetics.SleepIfPossible();

			// Required aspects of development
			OutfitUtils.AddMissingParts(builder, OutfitCategories.Everyday, true, desc, isAlien);
			Genetics.SleepIfPossible();

			// apply and cache our everyday outfit, which becomes the base for all our other outfits
			{
				// get the current skin constraint information (it might be arctic)
				{
					ResourceKey everydayConstraint = default(ResourceKey);
					if (LocaleConstraints.GetUniform(ref everydayConstraint, homeWorld, age, gender, OutfitCategories.Everyday))
					{
						OutfitUtils.SetOutfit(builder, new SimOutfit(everydayConstraint), desc);
					}
				}

				// set our automatic modifiers
				OutfitUtils.SetAutomaticModifiers(builder);

				// cache our everyday outfit
				ResourceKey everydayCachedOutfitKey = builder.CacheOutfit(string.Format("Genetics.MakeSim_{0}_{1}_{2}", builder.Age, Simulator.TicksElapsed(), OutfitCategories.Everyday));
				if (everydayCachedOutfitKey.InstanceId == 0)
				{
					// A failed everyday cache aborts the whole sim. Every other outfit derives
					// from it.
					builder.Dispose();
					return null;
				}

				// create naked, athletic, formalwear, sleepwear, swimwear and career (the outfit aging falls back to)
				OutfitCategories[] otherCategories = new OutfitCategories[] { OutfitCategories.Naked, OutfitCategories.Athletic, OutfitCategories.Formalwear, OutfitCategories.Sleepwear, OutfitCategories.Swimwear, OutfitCategories.Career };
				SimOutfit everydayOutfitGeneration = new SimOutfit(everydayCachedOutfitKey);

				SimDescription simDesc = new SimDescription(everydayOutfitGeneration);
				simDesc.HomeWorld = desc.HomeWorld;
				simDesc.HairColors = desc.HairColors;
				simDesc.FacialHairColors = desc.FacialHairColors;
				simDesc.EyebrowColor = desc.EyebrowColor;
				simDesc.BodyHairColor = desc.BodyHairColor;
				simDesc.AddOutfit(everydayOutfitGeneration, OutfitCategories.Everyday, true);

				// Build the requested extra outfits
				foreach (OutfitCategories category in otherCategories)
				{
					// outfitCategoriesToBuild is a bit mask. uint.MaxValue builds every category
					// in the list.
					if ((outfitCategoriesToBuild & (uint)category) != 0u)
					{
						// Check that we have necessary body parts for this category
						OutfitUtils.MakeCategoryAppropriate(builder, category, simDesc);

						// get the current skin constraint information (it might be arctic)
						{
							ResourceKey uniform = default(ResourceKey);
							if (LocaleConstraints.GetUniform(ref uniform, homeWorld, age, gender, category))
							{
								OutfitUtils.SetOutfit(builder, new SimOutfit(uniform), desc);
							}
						}

						// cache our this outfit
						ResourceKey cachedOutfitKey = builder.CacheOutfit(string.Format("Genetics.MakeSim_{0}_{1}_{2}", builder.Age, Simulator.TicksElapsed(), category));

						// add our category to our simdescription
						simDesc.AddOutfit(new SimOutfit(cachedOutfitKey), category);
						Genetics.SleepIfPossible();
					}
				}

				simDesc.RandomizePreferences();

				TraitNames cultureSpecificTrait = GetCultureSpecificTrait(homeWorld);
				if (cultureSpecificTrait == TraitNames.FutureSim)
				{
					simDesc.TraitManager.AddHiddenElement(cultureSpecificTrait);

					Skill skill = simDesc.SkillManager.AddElement(SkillNames.Future);
					if ((skill.AvailableAgeSpecies & simDesc.GetCASAGSAvailabilityFlags()) != CASAGSAvailabilityFlags.None)
					{
						// The Future skill is raised to its maximum one level at a time, and only
						// when valid for this age and species.
						while (simDesc.SkillManager.GetSkillLevel(SkillNames.Future) < skill.MaxSkillLevel)
						{
							simDesc.SkillManager.ForceGainPointsForLevelUp(SkillNames.Future);
						}
					}
				}
				else if (cultureSpecificTrait != TraitNames.Unknown)
				{
					simDesc.TraitManager.AddHiddenElement(cultureSpecificTrait);
				}

				// release the builder's memory
				builder.Dispose();
				builder = null;

				// return the simdescription
				return simDesc;
			}
		}

		/// <summary>
		/// Returns a designated sim description's instance and grants the instance a cell phone if the instance is a robot with a phone
		/// </summary>
		/// <param name="simDescription">The simdescription to instantiate and grant a cell phone to</param>
		/// <param name="pos">The position to place the instantiation</param>
		/// <returns></returns>
		public static Sim InstantiateRobotAndGrantPhone(SimDescription simDescription, Vector3 pos)
		{
			Sim newSim = simDescription.Instantiate(pos);
			if (newSim != null)
			{
				newSim.GrantCellPhone(true, true);
			}
			return newSim;
		}

		/// <summary>
		/// Give the simulator a chance to free up memory, and possibly
		/// deallocate "thread of execution" and invoke the Lua "collectGarbage" function to free up memory.
		/// Calling this every few tasks helps prevent Sim creation from running out of memory.
		/// </summary>
		static private void SleepIfPossible()
		{
			// Sleeps only when the current context is allowed to yield. Otherwise this does
			// nothing.
			if (Simulator.CheckYieldingContext(false))
			{
				Simulator.Sleep(0);
			}
		}

		public static TraitNames GetCultureSpecificTrait(WorldName worldName)
		{
			switch (worldName)
			{
				case (WorldName)140106572:
					return TraitNames.CultureChina;

				case (WorldName)140106568:
					return TraitNames.CultureEgypt;

				case (WorldName)140106576:
					return TraitNames.CultureFrance;

				case (WorldName)255197482:
					return TraitNames.FutureSim;

				// Worlds not listed here get no culture-specific trait.
				default:
					return TraitNames.Unknown;
			}
		}

		public static bool IsCultureSpecificTrait(TraitNames traitName)
		{
			// FutureSim is not in this set. AssignTraits therefore passes it on without the
			// culture chance.
			return (traitName == TraitNames.CultureChina) || (traitName == TraitNames.CultureFrance) || (traitName == TraitNames.CultureEgypt);
		}
		#endregion

		#region Random Clothing Assignment

		/// <summary>
		/// Assign a random outfit to the builder.  Search the parts in CASP. Remove old part.
		/// 
		/// Uses a top and a bottom, or a full body outfit if no top and bottom could be found.
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="age"></param>
		/// <returns></returns>
		public static bool MakeRandomOutfit(SimBuilder builder, OutfitCategories outfitCategory, bool preserveFaceAndHair)
		{
			// Replace face, scalp and hair.
			if (!preserveFaceAndHair)
			{
				builder.RemoveParts(BodyTypes.Face, BodyTypes.Scalp, BodyTypes.Hair);

				Genetics.AddRandomPart(builder, outfitCategory, BodyTypes.Face);
				Genetics.AddRandomPart(builder, outfitCategory, BodyTypes.Scalp);
				Genetics.AddRandomPart(builder, outfitCategory, BodyTypes.Hair);
			}

			// Replace the body and shoes.
			builder.RemoveParts(BodyTypes.FullBody, BodyTypes.UpperBody, BodyTypes.LowerBody, BodyTypes.Shoes);

			Genetics.AddRandomPart(builder, outfitCategory, BodyTypes.Shoes);
			// The && short-circuits, so the lower body is not tried when no upper body was found.
			bool foundTorso = true;

			foundTorso = foundTorso && AddRandomPart(builder, outfitCategory, BodyTypes.UpperBody);
			foundTorso = foundTorso && AddRandomPart(builder, outfitCategory, BodyTypes.LowerBody);

			// When the top/bottom pair fails, both halves are removed before a full-body part is
			// tried.
			if (!foundTorso)
			{
				// Didn't find both top and bottom, so use a full body outfit instead.
				builder.RemoveParts(BodyTypes.UpperBody, BodyTypes.LowerBody);
				foundTorso = AddRandomPart(builder, outfitCategory, BodyTypes.FullBody);
			}

			return foundTorso;
		}

		private static bool AddRandomPart(SimBuilder builder, OutfitCategories outfitCategory, BodyTypes bodyPart)
		{
			bool foundPart = false;

			List<CASPart> parts = new List<CASPart>(OutfitUtils.GetCachedParts(builder.Age | builder.Gender | builder.Species, bodyPart, (uint)outfitCategory | 0x200000u, 50));
			if (parts != null && parts.Count > 0)
			{
				CASPart part = RandomUtil.GetRandomObjectFromList<CASPart>(parts);
				builder.AddPart(part);
				foundPart = true;
			}

			return foundPart;
		}
		#endregion

		/// <summary>
		/// Returns the color array based off of the home world & the constraints
		/// </summary>
		/// <returns></returns>
		public static Color[] GetGeneticHairColor(WorldName homeWorld)
		{
			Color[] colors = new Color[10];
			if (LocaleConstraints.GetHairColor(ref colors, homeWorld))
			{
				return colors;
			}
			else
			{
				// This draws from GeneticColors only when the locale gives no hair constraint.
				return Genetics.GeneticColors[RandomUtil.GetInt(Genetics.GeneticColors.Length - 1)] as Color[];
			}
		}

		#region RandomSkin

		/// <summary>
		/// Method to retrieve a random skin color for a certain demographic. If there are constraints based on that demographic that will be used.
		/// </summary>
		public static ResourceKey RandomSkin(bool randomize, WorldName homeWorld, ref float skinToneIndex)
		{
			// A locale skin constraint wins. It fills the index and returns one fixed skin key.
			if (LocaleConstraints.GetSkinToneIndex(ref skinToneIndex, homeWorld))
			{
				return new ResourceKey(16764603368953075979, 0x0354796A, 0);
			}

			ResourceKey skinTone = new ResourceKey();
			// Without a constraint, the index is uniform in [0, 1).
			skinToneIndex = (float)RandomGen.NextDouble();

			KeySearch keySearch = new KeySearch(0x0354796A);
			foreach (ResourceKey key in keySearch)
			{
				skinTone = key;
				if (randomize)
				{
					// In random mode, each key ends the scan with a 30% chance. If none does, the
					// last key found is used, so earlier keys are more likely.
					if (RandomGen.NextDouble() > 0.7)
						break;
				}
				else if (skinTone.InstanceId == 16764603368953075979)
				{
					break;
				}
			}
			return skinTone;
		}
		#endregion
	}
}
