/*
 * Names each trait chip by a 64-bit value, with several aliases that share an existing chip's
 * number.
 */
namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Define the uint64 values for the trait chips.
	/// </summary>
	public enum TraitChipName : ulong
	{
		Undefined = 0,
		ArtisticAlgorithms,
		Chef,
		Gardener, 
		HandiBot,
		Musician,
		FisherBot,
		AbilityToLearn,
		Cleaner,
		Friendly,
		RoboNanny,
		Sentience,
		Professional,
		HumanEmotion,
		Evil,
		SolarPowered,
		CapacityToLove,
		MoodAdjuster,
		Efficient,
		HoloProjector,
		Humor,
		FearOfHumans,
		/// <summary>
		/// MaxTraitChipName works out to 22, one past FearOfHumans at 21, counting up from
		/// Undefined at 0.
		/// </summary>
		MaxTraitChipName,
		LearningEnhancement = AbilityToLearn,
		SentientRobot = Sentience,
		ServoMood = MoodAdjuster,
		ExtraEfficient = Efficient,
		MimicHumanSocial = HumanEmotion,
		SuperSocial = Friendly,
		/// <summary>
		/// Values 23 to 26 are set explicitly and lie above MaxTraitChipName.
		/// </summary>
		OverheatChip = 23,
		Overheat = OverheatChip,
		ServobotDitzy = 24,
		ServobotUnstable = 25,
		SoftAheartome = 26
	}//TraitChipName
}
