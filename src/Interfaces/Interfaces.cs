/*
 * Gathers shared enums and delegate types used across the gameplay interfaces. These cover stage
 * object kinds, show events, throw categories, resort data, watch reactions and register types,
 * along with callbacks for performances, photos and spawner searches.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	/// <summary>
	/// The values are single bits (1, 2, 4, 8) with None as 0, so they can be ORed together even
	/// without a Flags attribute; StageFxObject gets the value 2 implicitly.
	/// </summary>
	public enum kStageObjectType
	{
		None,
		StageProp = 1,
		StageFxObject,
		StageBackDrop = 4,
		CareerObject = 8
	}

	public delegate void PerformanceFinished(bool allowTip);

	public enum ShowEventType
	{
		kShowSetup,
		kShowStart,
		kShowSoundOn,
		kShowSoundOff,
		kPerformerInteractionEndEvent,
		kShowPerformanceHigh,
		kShowPerformanceMediumHigh,
		kShowPerformanceNormal,
		kShowPerformanceLow,
		kShowPositiveReaction,
		kShowMildPositiveReaction,
		kShowNegativeReaction,
		kShowEffect1,
		kShowEffect2,
		kShowEffect3,
		kShowEffect4,
		kShowEffect5,
		kShowEffect6,
		kShowEffectFailure,
		kShowEnd,
		kShowCleanup,
		kShowErrorReset,
		/// <summary>
		/// This is an alias, not a new value: counting from kShowSetup at 0, kShowPerformanceLow is
		/// 8, so AudienceReactionGood is also 8.
		/// </summary>
		AudienceReactionGood = kShowPerformanceLow
	}

	public enum ThrowObjectsCategory
	{
		/// <summary>
		/// Each value is one bit, from 65536 (bit 16) to 16777216 (bit 24), so even kNone is
		/// non-zero.
		/// </summary>
		kNone = 65536,
		kFlowers = 131072,
		kFish = 262144,
		kClutter = 524288,
		kFood = 1048576,
		kIngredients = 2097152,
		kFruits = 4194304,
		kVegetables = 8388608,
		kMisc = 16777216
	}

	public enum ResortObjectType
	{
		ResortBuffet_None,
		ResortBuffet_Breakfast,
		ResortBuffet_Lunch,
		ResortBuffet_Dinner,
		ResortBuffet_Sushi,
		ResortBuffet_DimSum,
		ResortBuffet_Vegetarian,
		ResortBuffet_Dessert,
		ResortBuffet_Kid,
		ResortFrontDesk,
		ResortTower,
		HotTub,
		Pool,
		PoolBar,
		FirewalkPit,
		ResortFoodStand,
		WeddingArch
	}

	public enum ResortReviewQuality
	{
		High,
		Medium,
		Low
	}

	public enum WatchReactions
	{
		WatchAndFeelPositive,
		WatchAndFeelNegative,
		WatchAndFeelGross,
		WatchAndFeelCute,
		WatchAndLaugh,
		WatchInTheAir,
		WatchNatural,
		GiveTip
	}

	public delegate void TakePhotoDelegate(IGameObject photoDestinationGameObject, JobId jobCompletedId);

	public enum RegisterType
	{
		/// <summary>
		/// None is 0, and General through Consignment run consecutively from 145372700.
		/// </summary>
		None = 0,
		General = 145372700,
		Books = 145372701,
		Food = 145372702,
		Relic = 145372703,
		Nectar = 145372704,
		Consignment = 145372705,
		Petstore = 203507756,
		ConcessionsStand = 224015026,
		HobbyShop = 243955192,
		ResortFoodStand = 254839352
	}

	public delegate void SetHelperSearchTypeDelegate(SpawnerBase.CollectionHelperSearchType type);
}
