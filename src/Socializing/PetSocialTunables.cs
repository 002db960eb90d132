/*
 * Holds the default tuning numbers and lists for pet socials: pounce commodity changes, grooming,
 * the responses picked when a pet is hissed at, feed-treat rejection, sniff-hand chances, unicorn
 * abilities and a few play interactions. The class has no methods, only public static fields, so
 * it supplies values that social code elsewhere reads. The trait-override tables come in pairs, a
 * TraitNames array and a float array of the same length, matched by position. Chances use two
 * scales: fractions from 0 to 1 for Let Sniff Hand, Bite At and Hug Horse, and integers from 0 to
 * 100 for Feed Treat.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Socializing
{
	/// <summary>
	/// Every field is public static and the array fields are reference types, so writing one
	/// element of any array here changes what every reader of that field sees, not just one
	/// interaction.
	/// </summary>
	[Persistable(false)]
	public static class PetSocialTunables
	{
		/// <summary>
		/// The six pounce changes share every constructor argument except the commodity kind and
		/// the fourth argument, which holds the amount: play gives Fun +50, Energy -50 and cat
		/// Hunting skill +100.
		/// </summary>
		[Tunable, TunableComment("Pounce (Play): Fun commodity change from the Pounce (play) social.  Fun commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPouncePlayFunCommodityUpdate = new CommodityChange(CommodityKind.Fun, 0f, false, 50f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		[Tunable, TunableComment("Pounce (Play): Energy commodity change from the Pounce (play) social.  Energy commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPouncePlayEnergyCommodityUpdate = new CommodityChange(CommodityKind.Energy, 0f, false, -50f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		[Tunable, TunableComment("Pounce (Play): Hunting skill commodity change from the Pounce (play) social.  Hunting skill commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPouncePlayHuntingSkillCommodityUpdate = new CommodityChange(CommodityKind.SkillCatHunting, 0f, false, 100f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		/// <summary>
		/// Mean pounce differs from play only in Fun, -50 instead of +50; its Energy -50 and
		/// Hunting skill +100 match the play values, so both variants carry the same Hunting
		/// amount.
		/// </summary>
		[Tunable, TunableComment("Pounce (Mean): Fun commodity change from the Pounce (play) social.  Fun commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPounceMeanFunCommodityUpdate = new CommodityChange(CommodityKind.Fun, 0f, false, -50f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		[Tunable, TunableComment("Pounce (Mean): Energy commodity change from the Pounce (play) social.  Energy commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPounceMeanEnergyCommodityUpdate = new CommodityChange(CommodityKind.Energy, 0f, false, -50f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		[Tunable, TunableComment("Pounce (Mean): Hunting skill commodity change from the Pounce (play) social.  Hunting skill commodity change from the Pounce (mean) social.")]
		public static CommodityChange kPounceMeanHuntingSkillCommodityUpdate = new CommodityChange(CommodityKind.SkillCatHunting, 0f, false, 100f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);
		/// <summary>
		/// Worked with the threshold below: a horse at hygiene 25 would reach 35 after one Clean
		/// Hooves and so sit above the Smelly-or-Stinky line.
		/// </summary>
		[Tunable, TunableComment("Clean Hooves: Positive float.  The amount of hygiene horse gain from the Clean Hooves social.")]
		public static float kCleanHoovesHygieneDelta = 10f;
		/// <summary>
		/// The tunable comment says "below", so a hygiene of exactly 30 does not count as Smelly or
		/// Stinky.
		/// </summary>
		[Tunable, TunableComment("Clean Hooves: Positive float.  The hygiene level below which a horse is considered Smelly or Stinky.")]
		public static float kCleanHoovesSmellyOrStinkyThreshold = 30f;
		/// <summary>
		/// First of the hiss response tables. Each response has a base weight of 1 and a pair of
		/// override arrays; a responder with none of the listed traits keeps the base, so with all
		/// six dog responses at 1 each is equally weighted.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by growling.")]
		public static float kDogGrowlBaseWeight = 1f;
		/// <summary>
		/// Every override trait array in this class lists the same four traits in the same order:
		/// AggressivePet, MeanPet, ShyPet, SkittishPet. The weight array that follows is read by
		/// that position, so reordering or resizing one without its partner moves weights onto the
		/// wrong traits.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by growling.")]
		public static TraitNames[] kDogGrowlOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Growl weights are Aggressive 2, Mean 3, Shy and Skittish 0. A dog with both
		/// AggressivePet and MeanPet takes the higher, 3. A 0 override gives a Shy or Skittish dog
		/// no growl weight at all instead of falling back to the base 1.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogGrowlOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogGrowlOverrideWeights = new float[]
		{
			2f,
			3f,
			0f,
			0f
		};
		/// <summary>
		/// Bark uses the same base 1 and the same override pattern as growl, so changing one table
		/// without the other makes the two responses diverge for aggressive and mean dogs.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by barking.")]
		public static float kDogBarkBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by barking.")]
		public static TraitNames[] kDogBarkOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogBarkOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogBarkOverrideWeights = new float[]
		{
			2f,
			3f,
			0f,
			0f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by cowering.")]
		public static float kDogCowerBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by cowering.")]
		public static TraitNames[] kDogCowerOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Cower reverses the aggressive pattern: 0 for Aggressive and Mean, 3 for Shy and
		/// Skittish. For a Skittish dog the six weights are growl 0, bark 0, cower 3, fight 0,
		/// ignore 3, chase 3, so if the weights are drawn proportionally, cower, ignore and chase
		/// each get a third.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogCowerOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogCowerOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by fighting.")]
		public static float kDogFightBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by fighting.")]
		public static TraitNames[] kDogFightOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Fight flips growl's order, Aggressive 3 and Mean 2. For a Mean dog the six dog weights
		/// are growl 3, bark 3, cower 0, fight 2, ignore 0, chase 0, which gives fight 2 out of a
		/// total of 8.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogFightOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogFightOverrideWeights = new float[]
		{
			3f,
			2f,
			0f,
			0f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by ignoring.")]
		public static float kDogIgnoreBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by ignoring.")]
		public static TraitNames[] kDogIgnoreOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Same (0, 0, 3, 3) pattern as cower, so shy and skittish dogs lean toward ignoring as
		/// strongly as toward cowering.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogIgnoreOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogIgnoreOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a dog will respond by chasing.")]
		public static float kDogChaseBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a dog responding by chasing.")]
		public static TraitNames[] kDogChaseOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Chase completes the dog set with the same pattern as cower and ignore; the dog set has
		/// six responses in all, each with its own base and override pair.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kDogChaseOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kDogChaseOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// The cat set has five responses (hiss, cower, fight, ignore, chase), each with base
		/// weight 1, so a cat with none of the four traits weights them equally.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a cat will respond by hissing.")]
		public static float kCatHissBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a cat responding by hissing.")]
		public static TraitNames[] kCatHissOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// Hiss copies the dog growl weights (2, 3, 0, 0). Cower, ignore and chase below use (0, 0,
		/// 3, 3).
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kCatHissOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kCatHissOverrideWeights = new float[]
		{
			2f,
			3f,
			0f,
			0f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a cat will respond by cowering.")]
		public static float kCatCowerBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a cat responding by cowering.")]
		public static TraitNames[] kCatCowerOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kCatCowerOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kCatCowerOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a cat will respond by fighting.")]
		public static float kCatFightBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a cat responding by fighting.")]
		public static TraitNames[] kCatFightOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		/// <summary>
		/// A cat with both Aggressive and Mean takes max(3, 2) = 3 for fight and max(2, 3) = 3 for
		/// hiss, while cower, ignore and chase stay at 0, so only hiss and fight keep any weight.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kCatFightOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kCatFightOverrideWeights = new float[]
		{
			3f,
			2f,
			0f,
			0f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a cat will respond by ignoring.")]
		public static float kCatIgnoreBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a cat responding by ignoring.")]
		public static TraitNames[] kCatIgnoreOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kCatIgnoreOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kCatIgnoreOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a cat will respond by chasing.")]
		public static float kCatChaseBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a cat responding by chasing.")]
		public static TraitNames[] kCatChaseOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kCatChaseOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kCatChaseOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// The three horse responses, flick tail, snort-stomp and chase, all use the (0, 0, 3, 3)
		/// override pattern, so a Shy or Skittish horse weights them equally at 3.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a horse will respond by flicking their tail.")]
		public static float kHorseFlickTailBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a horse responding by flicking their tail.")]
		public static TraitNames[] kHorseFlickTailOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHorseFlickTailOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHorseFlickTailOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// For an Aggressive or Mean horse the override is 0 here, just as for flick tail and
		/// chase.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a horse will respond by snorting and stomping.")]
		public static float kHorseSnortStompBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a horse responding by snorting and stomping.")]
		public static TraitNames[] kHorseSnortStompOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHorseSnortStompOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHorseSnortStompOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a horse will respond by chasing.")]
		public static float kHorseChaseBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a horse responding by chasing.")]
		public static TraitNames[] kHorseChaseOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHorseChaseOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHorseChaseOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// The human responses (ignore, recoil, laugh, shoo, scold, chase) are keyed on the same
		/// four pet traits and all use (0, 0, 3, 3); a human with none of those traits keeps the
		/// base 1 for each of the six.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by ignoring.")]
		public static float kHumanIgnoreBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by ignoring.")]
		public static TraitNames[] kHumanIgnoreOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanIgnoreOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanIgnoreOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by recoiling.")]
		public static float kHumanRecoilBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by recoiling.")]
		public static TraitNames[] kHumanRecoilOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanRecoilOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanRecoilOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// Laugh has the same base and overrides as the other human responses, so raising only this
		/// base makes laughing the most likely human response whenever no trait override applies.
		/// </summary>
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by laughing.")]
		public static float kHumanLaughBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by laughing.")]
		public static TraitNames[] kHumanLaughOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanLaughOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanLaughOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by shooing.")]
		public static float kHumanShooBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by shooing.")]
		public static TraitNames[] kHumanShooOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanShooOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanShooOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by scolding.")]
		public static float kHumanScoldBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by scolding.")]
		public static TraitNames[] kHumanScoldOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanScoldOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanScoldOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  The weighted chance that a human will respond by chasing.")]
		public static float kHumanChaseBaseWeight = 1f;
		[Tunable, TunableComment("Cat Hiss: Strings.  List of traits which will override the base weighted chance of a human responding by chasing.")]
		public static TraitNames[] kHumanChaseOverrideTraits = new TraitNames[]
		{
			TraitNames.AggressivePet,
			TraitNames.MeanPet,
			TraitNames.ShyPet,
			TraitNames.SkittishPet
		};
		[Tunable, TunableComment("Cat Hiss: Positive float.  List of weights corresponding to kHumanChaseOverrideTraits.  In the case where the target has more than one applicable trait, the highest value will be used.")]
		public static float[] kHumanChaseOverrideWeights = new float[]
		{
			0f,
			0f,
			3f,
			3f
		};
		/// <summary>
		/// The motive array and the score array are paired by index: at Hygiene -80 the multiplier
		/// is 2, at 0 it is 1. Both arrays need the same length, and the motive values must stay
		/// within -100 to 100.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Ints in range -100 to 100.  For adult to adult socials, the Hygiene motive score at which to apply corresponding scoring multiplier.")]
		public static int[] kPetGroomSocialMultiplierMotiveRangeHygiene = new int[]
		{
			-80,
			0
		};
		[Tunable, TunableComment("Pet Groom: Positive floats.  For adult to adult socials, the social score multiplier to apply at corresponding Hygiene motive levels.")]
		public static float[] kPetGroomSocialMultiplierScoreRangeHygiene = new float[]
		{
			2f,
			1f
		};
		/// <summary>
		/// The Social table uses the same numbers as the Hygiene one, -80 mapped to 2 and 0 to 1,
		/// but the two can be tuned apart.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Ints in range -100 to 100.  For adult to child socials, the Social motive score at which to apply corresponding scoring multiplier.")]
		public static int[] kPetGroomSocialMultiplierMotiveRangeSocial = new int[]
		{
			-80,
			0
		};
		[Tunable, TunableComment("Pet Groom: Positive floats.  For adult to child socials, the social score multiplier to apply at corresponding Social motive levels.")]
		public static float[] kPetGroomSocialMultiplierScoreRangeSocial = new float[]
		{
			2f,
			1f
		};
		/// <summary>
		/// Added per play of the groom animation, so three plays would give an adult target 15
		/// Hygiene.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Positive float.  The amount of Hygiene an adult target pet gains each time the groom animation plays.")]
		public static float kPetGroomHygieneDelta = 5f;
		/// <summary>
		/// With a delta of 1 every 5 sim minutes, a 30-minute child groom covers six intervals and
		/// adds 6 to the hairball count.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Positive int.  The amount the hairball count increases each kPetGroomHairballIncreaseFrequencySimMinutes.")]
		public static int kPetGroomHairballDelta = 1;
		/// <summary>
		/// Fixed length for child targets, three times the 10-minute minimum that applies when
		/// Hygiene is already maxed.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Positive float.  The number of sim minutes pets should continue grooming child pets.")]
		public static float kPetGroomChildPetGroomDurationSimMinutes = 30f;
		[Tunable, TunableComment("Pet Groom: Positive float.  The minimum number of sim minutes pets should groom.  If Hygiene if already maxed the social will last this long.")]
		public static float kPetGroomMinimumDurationSimMinutes = 10f;
		/// <summary>
		/// Shortening this interval raises the hairball rate: at 2.5 minutes the same 30-minute
		/// groom would add 12.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Positive float.  The number of sim minutes between hairball counter increases.")]
		public static float kPetGroomHairballIncreaseFrequencySimMinutes = 5f;
		/// <summary>
		/// The groom and nuzzle mate multipliers are both 3, so cat mates get the same scoring
		/// boost for either social.
		/// </summary>
		[Tunable, TunableComment("Pet Groom: Positive float.  Scoring Multiplier for cats that are mates to groom each other.")]
		public static float kPetGroomCatMateScoringMultiplier = 3f;
		[Tunable, TunableComment("Pet Groom: Positive float.  Scoring Multiplier for cats that are mates to nuzzle each other.")]
		public static float kNuzzleCatMateScoringMultiplier = 3f;
		/// <summary>
		/// A fraction, not a percent: 0.5 means half of the hugs, unlike the 0-100 integers used by
		/// Feed Treat.
		/// </summary>
		[Tunable, TunableComment("Hug Horse: Float [0,1]. Chance of thought balloons of each other.")]
		public static float kHugHorseChanceOfThoughtBalloons = 0.5f;
		/// <summary>
		/// Inclusive bound at 0: a non-aggressive pet with LTR toward the stray of exactly 0 or
		/// below gets the interaction, while LTR 1 does not.
		/// </summary>
		[Tunable, TunableComment("Bark/Hiss At Stray will be available on non-aggressive pets if their LTR with the stray is <= to this value.")]
		public static float kBarkHissAtStrayMaxLTR = 0f;
		/// <summary>
		/// Human and pet targets use separate lists; the pet list holds only NauseousPet, while the
		/// human one holds four buffs, including UnicornsIre.
		/// </summary>
		[Tunable, TunableComment("List of human buffs that will allow the Unicorn Cure interaction")]
		public static BuffNames[] kUnicornCureHumanBuffs = new BuffNames[]
		{
			BuffNames.Nauseous,
			BuffNames.Kicked,
			BuffNames.MummysCurse,
			BuffNames.UnicornsIre
		};
		[Tunable, TunableComment("List of pet buffs that will allow the Unicorn Cure interaction")]
		public static BuffNames[] kUnicornCurePetBuffs = new BuffNames[]
		{
			BuffNames.NauseousPet
		};
		/// <summary>
		/// Cure, Bless and Curse each cost 10 magic points, so by default the three abilities draw
		/// on magic equally.
		/// </summary>
		[Tunable, TunableComment("The amount of magic points the Unicorns Cure ability consumes.")]
		public static int kUnicornCureMagicCost = 10;
		/// <summary>
		/// Three floats in red, green, blue order, each from 0 to 1. Cure and Bless share the same
		/// triple, while Curse uses 0.1 on every channel.
		/// </summary>
		[Tunable, TunableComment("The RGB value of the Unicorn's glow effect for Unicorns Cure ability.")]
		public static float[] kUnicornCureVfxRgb = new float[]
		{
			1f,
			0f,
			1f
		};
		/// <summary>
		/// Cure and Bless play the same two reactions, Cheer and Excited; Curse plays Annoyed and
		/// Angry.
		/// </summary>
		[Tunable, TunableComment("The reactions a human should play after being cured.")]
		public static ReactionTypes[] kUnicornCureHumanReactions = new ReactionTypes[]
		{
			ReactionTypes.Cheer,
			ReactionTypes.Excited
		};
		/// <summary>
		/// A sim that already has UnicornsBlessing cannot be blessed again; the Curse list likewise
		/// holds UnicornsIre, which is also one of the human buffs that allow the Cure.
		/// </summary>
		[Tunable, TunableComment("Buffs that will disallow the Unicorns Blessing interaction on a sim.")]
		public static BuffNames[] kUnicornBlessDisallowBuffs = new BuffNames[]
		{
			BuffNames.UnicornsBlessing
		};
		[Tunable, TunableComment("The amount of magic points the Unicorns Blessing ability consumes.")]
		public static int kUnicornBlessMagicCost = 10;
		[Tunable, TunableComment("The RGB value of the Unicorn's glow effect for Unicorns Bless ability.")]
		public static float[] kUnicornBlessVfxRgb = new float[]
		{
			1f,
			0f,
			1f
		};
		[Tunable, TunableComment("The reactions a human should play after being blessed.")]
		public static ReactionTypes[] kUnicornBlessHumanReactions = new ReactionTypes[]
		{
			ReactionTypes.Cheer,
			ReactionTypes.Excited
		};
		[Tunable, TunableComment("Buffs that will disallow the Unicorns Curse interaction on a sim.")]
		public static BuffNames[] kUnicornCurseDisallowBuffs = new BuffNames[]
		{
			BuffNames.UnicornsIre
		};
		[Tunable, TunableComment("The amount of magic points the Unicorns Curse ability consumes.")]
		public static int kUnicornCurseMagicCost = 10;
		[Tunable, TunableComment("The RGB value of the Unicorn's glow effect for Unicorns Curse ability.")]
		public static float[] kUnicornCurseVfxRgb = new float[]
		{
			0.1f,
			0.1f,
			0.1f
		};
		[Tunable, TunableComment("The reactions a human should play after being cursed.")]
		public static ReactionTypes[] kUnicornCurseHumanReactions = new ReactionTypes[]
		{
			ReactionTypes.Annoyed,
			ReactionTypes.Angry
		};
		/// <summary>
		/// Both invite rules are minimums: LTR with the unicorn of at least 50, and at least 5 pets
		/// at Best Friend or higher. A Sim with LTR 60 but only 4 such pets fails the second rule.
		/// </summary>
		[Tunable, TunableComment("The minimum amount of LTR a player must have with a wild unicorn before it can invite it to the household.")]
		public static float kUnicornMinLtrForInvite = 50f;
		[Tunable, TunableComment("The minimum number of pets a Sim must have Best Friend or higher LTR with in order to successfully invite a unicorn in to the household.")]
		public static int kUnicornMinBfPetsForInvite = 5;
		/// <summary>
		/// The cooldown ends only once the motive drops below 20; at exactly 20 the horse cannot
		/// yet beg again.
		/// </summary>
		[Tunable, TunableComment("BegForHarvestable: Positive float.  When its HorseBegForHarvestable motive falls below this value the horse can beg again.")]
		public static float kBegForHarvestableCooldownThreshold = 20f;
		/// <summary>
		/// Hunger is on a -100 to 100 scale, so only a pet above 98 counts as full and faces the
		/// 40-in-100 rejection chance below.
		/// </summary>
		[Tunable, TunableComment("Feed Treat: Range -100 to 100, Hunger level above which pet is 'full' and has a chance of rejecting the treat.")]
		public static int kFeedTreatHungerLevelCanRejectIfFull = 98;
		[Tunable, TunableComment("Feed Treat: Range: 0-100, Chance of pet who's hunger is above tuned 'kFeedTreatHungerLevelCanReject' will reject feed treat social.")]
		public static int kFeedTreatChanceRejectIfFull = 40;
		/// <summary>
		/// Skittish pets have their own, much lower line: hunger below 0 always accepts, while
		/// hunger above 0 allows a 1-in-100 rejection.
		/// </summary>
		[Tunable, TunableComment("Feed Treat: Range -100 to 100, Hunger motive level below which skittish pet will always accept the treat.")]
		public static int kFeedTreatHungerLevelCanRejectSkittish = 0;
		[Tunable, TunableComment("Feed Treat: 0-100.  Chance of skittish pet rejecting treat if hunger is above tuned value 'kFeedTreatHungerLevelCanRejectSkittish'.")]
		public static int kFeedTreatChanceRejectSkittish = 1;
		/// <summary>
		/// A flat amount of hygiene lost per pee-on, tuned separately from the hygiene gains used
		/// by grooming and Clean Hooves.
		/// </summary>
		[Tunable, TunableComment("Pee On: The amount of hygiene the Sim will lose after being peed on.")]
		public static float kPeeOnSimHygieneLoss = 25f;
		/// <summary>
		/// A fraction from 0 to 1; at 0.5, a Friendly or Nervous horse is startled by half of the
		/// bite-ats.
		/// </summary>
		[Tunable, TunableComment("Bite At: The chance a Friendly or Nervous horse will be startled after being bit at.")]
		public static float kBiteAtStartleChance = 0.5f;
		/// <summary>
		/// Three reaction types are listed; changing this array changes which reactions a Coward or
		/// Hates Outdoors human can play.
		/// </summary>
		[Tunable, TunableComment("Bite At: Reactions a Coward or Hates Outdoors human will play after being bit at.")]
		public static ReactionTypes[] kBiteAtReactions = new ReactionTypes[]
		{
			ReactionTypes.FreakOut,
			ReactionTypes.Scared,
			ReactionTypes.Startled
		};
		/// <summary>
		/// The sniff thresholds depend on temperament: friendly pets qualify from LTR 0 at 0.75,
		/// others from 25 at 0.5, aggressive ones from 50 at 0.25. At LTR 30 a friendly pet has a
		/// 0.75 chance, a non-friendly, non-aggressive pet 0.5, and an aggressive pet none.
		/// </summary>
		[Tunable, TunableComment("Let Sniff Hand: The LTR threshold for non-friendly, non-aggressive pets to have a chance to push Sniff.")]
		public static float kLetSniffHandSniffLTR = 25f;
		[Tunable, TunableComment("Let Sniff Hand: The chance a non-friendly, non-aggressive pet will push Sniff if LTR >= kLetSniffHandSniffLTR.")]
		public static float kLetSniffHandSniffChance = 0.5f;
		[Tunable, TunableComment("Let Sniff Hand: The LTR threshold for friendly pets to have a chance to push Sniff.")]
		public static float kLetSniffHandSniffLTRFriendly = 0f;
		[Tunable, TunableComment("Let Sniff Hand: The chance a friendly pet will push Sniff if LTR >= kLetSniffHandSniffLTRFriendly.")]
		public static float kLetSniffHandSniffChanceFriendly = 0.75f;
		[Tunable, TunableComment("Let Sniff Hand: The LTR threshold for aggressive pets to have a chance to push Sniff.")]
		public static float kLetSniffHandSniffLTRAggressive = 50f;
		[Tunable, TunableComment("Let Sniff Hand: The chance an aggressive pet will push Sniff if LTR >= kLetSniffHandSniffLTRAggressive.")]
		public static float kLetSniffHandSniffChanceAggressive = 0.25f;
		/// <summary>
		/// This is an upper bound: an aggressive pet at LTR -50 or lower falls under the 0.5 chance
		/// below, while one at -49 does not.
		/// </summary>
		[Tunable, TunableComment("Let Sniff Hand: Aggressive LTR threshold for negative social.")]
		public static float kLetSniffHandAggroNegativeSocLTR = -50f;
		[Tunable, TunableComment("Let Sniff Hand: The chance an aggressive pet with an LTR <= kLetSniffHandAggroLTRNegativeSoc will follow Let Sniff Hand with a negative social.")]
		public static float kLetSniffHandAggroNegativeSocChance = 0.5f;
		/// <summary>
		/// Applies only when the human is the cat's BFF, doubling the Mark Sim score.
		/// </summary>
		[Tunable, TunableComment("MarkSim: Positive float.  The score multiplier for the Mark Sim social when the Human is the Cat's BFF.")]
		public static float kMarkSimSocialMultiplierForBFF = 2f;
		/// <summary>
		/// Liking rises by 5 after each successful Mark Sim.
		/// </summary>
		[Tunable, TunableComment("MarkSim: Positive float.  The amount to change the LTR Liking between Human and Cat after a successful Mark Sim.")]
		public static float kMarkSimLTRLikingDelta = 5f;
		/// <summary>
		/// A Fun change of 20 that the tunable comment limits to aggressive cats and kittens.
		/// </summary>
		[Tunable, TunableComment("Attack Shred: Fun change for Aggressive cats/kittens from the Attack Shred social.")]
		public static float kAttackShredFunUpdate = 20f;
		/// <summary>
		/// An integer mood floor that both parties must meet; a participant at -81 is below the -80
		/// minimum and the social fails.
		/// </summary>
		[Tunable, TunableComment("CatToyWallDancer: The minimum mood required for both parties of the PlayWith interaction for the social to succeed.")]
		public static int kCatToyWallDancerMiniumRequiredMood = -80;
		/// <summary>
		/// The Sim and the pet each gain 40 Fun from Tug of War; the two values are separate
		/// fields, so either side can be tuned alone.
		/// </summary>
		[Tunable, TunableComment("TugOfWar: fun gain from playing tug of war for Sim")]
		public static float kSimFunGainFromPlayingTugOfWar = 40f;
		[Tunable, TunableComment("TugOfWar: fun gain from playing tug of war for Pet")]
		public static float kPetFunGainFromPlayingTugOfWar = 40f;
	}
}
