/*
 * Holds the tunable numbers used when scoring a Sim's surroundings: the scores for dirty objects,
 * the penalties for broken or charred ones, the outdoor search range, the constants that scale how
 * much each object counts in small rooms, large rooms and outdoors, and the penalties for puddles
 * and burnt tiles. Each value sits in a static field marked [Tunable] and is read through a
 * get-only property, so code outside the class cannot assign it. The one exception is the burnt
 * tile penalty at the end, which is a public field and has no property.
 */
using System;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Abstracts
{
	public static class EnvironmentScore
	{
		/// <summary>
		/// With the defaults, 2 times the lightly dirty score of -20 gives -40, the same as the
		/// default very dirty score.
		/// </summary>
		[Tunable, TunableComment("Range: Float values above 1.0f.  Description:  Sims possessing the 'Neat' Trait are affected more by dirty objects.  This tunable defines a multiplier that intensities the dirty environment score (usually negative) of the dirty object.")]
		static float kNeatTraitDirtyPenaltyScalar = 2f;

		public static float NeatTraitDirtyPenaltyScalar
		{
			get
			{
				return kNeatTraitDirtyPenaltyScalar;
			}
		}

		[Tunable, TunableComment("Range: Negative floats.  Description:  Game objects that are dirty will advertise a negative environment score instead of its usual environment score.  This tunable defines the environment score of objects that are lightly dirty.")]
		static float kDirtyEnvironmentScore = -20f;

		public static float DirtyEnvironmentScore
		{
			get
			{
				return kDirtyEnvironmentScore;
			}
		}

		[Tunable, TunableComment("Range: Negative floats.  Description:  Should be more negative than DirtyEnvironmentScore.  Game objects that are very dirty will advertise a negative environment score instead of its usual environment score.  This tunable defines the environment score of objects that are very dirty.")]
		static float kVeryDirtyEnvironmentScore = -40f;

		public static float VeryDirtyEnvironmentScore
		{
			get
			{
				return kVeryDirtyEnvironmentScore;
			}
		}

		/// <summary>
		/// The default of -10 is negative like the dirty scores, and no range is given for it.
		/// </summary>
		[Tunable()]
		static float kBrokenPenalty = -10f;

		public static float BrokenPenalty
		{
			get
			{
				return kBrokenPenalty;
			}
		}

		/// <summary>
		/// The default of -15 is further below zero than the broken penalty of -10.
		/// </summary>
		[Tunable()]
		static float kCharredPenalty = -15f;

		public static float CharredPenalty
		{
			get
			{
				return kCharredPenalty;
			}
		}

		/// <summary>
		/// The default is 10 tiles, measured from the Sim.
		/// </summary>
		[Tunable, TunableComment("Range: Positive floats.  Description:  When outdoors, this value is the distance in tiles from the Sim at which environment objects are included in the area of effect calculation.")]
		static float kOutdoorEnvironmentRange = 10f;

		public static float OutdoorEnvironmentRange
		{
			get
			{
				return kOutdoorEnvironmentRange;
			}
		}

		// Contribution Area Constants

		[Tunable, TunableComment("Range:  Tile parts.  Description:  Square root of the room size that is counted as the smallest room for purposes of contributions.")]
		static float kTilePartsOfSmallRoom = 5;

		/// <summary>
		/// These hold square roots of room size, so the default small room is 5 × 5 = 25 tile parts
		/// and the default large room is 20 × 20 = 400.
		/// </summary>
		public static float TilePartsOfSmallRoom
		{
			get
			{
				return kTilePartsOfSmallRoom;
			}
		}

		[Tunable, TunableComment("Range:  Tile parts.  Description:  Square root of the room size that is counted as the largest room for purposes of contributions.")]
		static float kTilePartsOfLargeRoom = 20;	

		public static float TilePartsOfLargeRoom
		{
			get
			{
				return kTilePartsOfLargeRoom;
			}
		}

		/// <summary>
		/// With the defaults, the best object counts fully (1) in the smallest room, at half (0.5)
		/// in the largest room, and fully (1) outdoors.
		/// </summary>
		[Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Contribution percentage of the best object in the smallest room.")]
		static float kContributionPercentageSmallRoom = 1;

		public static float ContributionPercentageSmallRoom
		{
			get
			{
				return kContributionPercentageSmallRoom;
			}
		}

		[Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Contribution percentage of the best object in the largest room.")]
		static float kContributionPercentageLargeRoom = .5f;

		public static float ContributionPercentageLargeRoom
		{
			get
			{
				return kContributionPercentageLargeRoom;
			}
		}

		[Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Contribution percentage of the best object while outside.")]
		static float kContributionPercentageOutside = 1;

		public static float ContributionPercentageOutside
		{
			get
			{
				return kContributionPercentageOutside;
			}
		}

		/// <summary>
		/// The defaults are 5 objects for the smallest room, 15 for the largest and 10 outdoors.
		/// </summary>
		[Tunable, TunableComment("Range:  Number of objects.  Description:  Number of objects in a room before the lowest contributing one would contribute minimally in the smallest room.")]
		static int kNumberOfObjectsSmallRoom = 5;

		public static int NumberOfObjectsSmallRoom
		{
			get
			{
				return kNumberOfObjectsSmallRoom;
			}
		}

		[Tunable, TunableComment("Range:  Number of objects.  Description:  Number of objects in a room before the lowest contributing one would contribute minimally in the largest room.")]
		static int kNumberOfObjectsLargeRoom = 15;

		public static int NumberOfObjectsLargeRoom
		{
			get
			{
				return kNumberOfObjectsLargeRoom;
			}
		}

		[Tunable, TunableComment("Range:  Number of objects.  Description:  Number of objects in a room before the lowest contributing one would contribute minimally in the outside.")]
		static int kNumberOfObjectsOutside = 10;

		public static int NumberOfObjectsOutside
		{
			get
			{
				return kNumberOfObjectsOutside;
			}
		}

		/// <summary>
		/// At the default of 0, an object's contribution can drop all the way to nothing.
		/// </summary>
		[Tunable, TunableComment("Range:  Percentage under 1.0f.  Description:  Minimum percent that any object can ever contribute of its full score.")]
		static float kMinimumContributionPercentage = .0f;

		public static float MinimumContributionPercentage
		{
			get
			{
				return kMinimumContributionPercentage;
			}
		}

		/// <summary>
		/// For example, 4 puddles at the default give 4 × -2.5 = -10, the same as the default
		/// broken penalty.
		/// </summary>
		[Tunable, TunableComment("Score decrement per puddle in the Sim's current room.")]
		static float kPenaltyPerPuddleInRoom = -2.5f;

		public static float PenaltyPerPuddleInRoom
		{
			get
			{
				return kPenaltyPerPuddleInRoom;
			}
		}

		/// <summary>
		/// This is a public static field with no property, so any code can read or assign it
		/// directly.
		/// </summary>
		[Tunable, TunableComment("Score decrement per burnt tile in the Sim's current room.")]
		public static float PenaltyPerBurntTileInRoom = -2.5f;


	}
}
