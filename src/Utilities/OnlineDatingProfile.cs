/*
 * Builds a sim's online dating profile as a saved snapshot of its visible traits, favorite food,
 * music and color, and a body type derived from weight and fitness. A liar's profile then has some
 * of those values randomly replaced, with the chance of each lie rising after every category the
 * sim doesn't lie about. IsLyingEnoughForRejection compares the profile with the sim's live
 * description, weights each mismatched category and compares the total with a threshold. The sim
 * description is not saved, so FixUpSimDescription must be called after loading before the profile
 * is read or checked.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.OnlineDating;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Utilities
{
	[Persistable]
	public class OnlineDatingProfile : IDatingProfile
	{
		#region Attributes
		/// <summary>
		/// Indexed by LieType, as is kLiePointValue; both need one entry for each category before
		/// Count.
		/// </summary>
		[TunableComment("The base chance to lie about each thing, in this order: Body Type, Traits, Food, Music, Color. 0.0 - 1.0"),Tunable]
		private static float[] kChanceToLie = new float[] { 0.4f, 0.3f, 0.1f, 0.1f, 0.1f };

		enum LieType
		{
			BodyType,
			Traits,
			Food,
			Music,
			Color,
			Count
		}

		[TunableComment("The added chance to lie for each thing we fail the random test to lie about. Lies will be tried in this order: Body Type, Traits, Food, Music, Color"),Tunable]
		private static float kAddedChancePerFailedLie = 0.2f;

		[Tunable,TunableComment("The max number of things any one sim will lie about.")]
		private static int kMaxLiesPerSim = 3;

		[Tunable,TunableComment("The number of 'lie points' a lie is worth. In this order: Body Type, Traits, Food, Music, Color")]
		private static int[] kLiePointValue = new int[] { 3, 2, 1, 1, 1 };

		[TunableComment("The amount of 'lie points' required before a sim will get rejected from lying."),Tunable]
		private static int kLiePointsForRejection = 4;

		/// <summary>
		/// Not saved; most properties and every lying check read it, so it must be restored after
		/// loading.
		/// </summary>
		[Persistable(false)]
		private SimDescription mSimDescription;
		private ulong mOwnerId;
		private List<ITraitEntryInfo> mTraits;
		private FavoriteFoodType mFavoriteFood;
		private FavoriteMusicType mFavoriteMusic;
		private Color mFavoriteColor = Color.Preset.Brown;
		private DatingBodyTypes mBodyType;

		public ulong OwnerId
		{
			get
			{
				return mOwnerId;
			}
		}

		public string LocalizedName
		{
			get
			{
				return mSimDescription.FirstName;
			}
		}

		public ThumbnailKey ThumbKey
		{
			get
			{
				return mSimDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
			}
		}

		public Zodiac ZodiacSign
		{
			get
			{
				return mSimDescription.Zodiac;
			}
		}

		public List<ITraitEntryInfo> Traits
		{
			get
			{
				return mTraits;
			}
		}

		public bool IsFemale
		{
			get
			{
				return mSimDescription.IsFemale;
			}
		}

		public bool IsVegetarian
		{
			get
			{
				return mSimDescription.IsVegetarian;
			}
		}

		public CASAgeGenderFlags Age
		{
			get
			{
				return mSimDescription.Age;
			}
		}

		public FavoriteFoodType FavoriteFood
		{
			get
			{
				return mFavoriteFood;
			}

			set
			{
				mFavoriteFood = value;
			}
		}

		public FavoriteMusicType FavoriteMusic
		{
			get
			{
				return mFavoriteMusic;
			}

			set
			{
				mFavoriteMusic = value;
			}
		}

		public Color FavoriteColor
		{
			get
			{
				return mFavoriteColor;
			}

			set
			{
				mFavoriteColor = value;
			}
		}

		public DatingBodyTypes BodyType
		{
			get
			{
				return mBodyType;
			}

			set
			{
				mBodyType = value;
			}
		}
		#endregion

		private OnlineDatingProfile()
		{
		}

		public OnlineDatingProfile(ulong simDescId, bool isLiar)
		{
			mOwnerId = simDescId;
			mSimDescription = SimDescription.Find(mOwnerId);

			// The real values are copied first so that the lie methods below move them away from
			// the truth.
			SetDefaults();
			if (isLiar)
				SetLies();
		}

		private void SetDefaults()
		{
			mTraits = new List<ITraitEntryInfo>();
			// Hidden traits are left out of the profile, and IsLyingAboutTraits skips them as
			// well, so a hidden trait alone never counts as lying about traits.
			foreach (Trait trait in mSimDescription.TraitManager.List)
			{
				if (!trait.IsHidden)
					mTraits.Add(trait);
			}
			mFavoriteFood = mSimDescription.FavoriteFood;
			mFavoriteMusic = mSimDescription.FavoriteMusic;
			mFavoriteColor = mSimDescription.FavoriteColor;
			mBodyType = GetDefaultBodyType();
		}

		/// <summary>
		/// Weight is checked first, so a sim with weight 0.2 and fitness 0.9 is Large; Athletic
		/// needs a weight of 0 or less and a fitness above 0.5.
		/// </summary>
		private DatingBodyTypes GetDefaultBodyType()
		{
			if (mSimDescription.Weight > 0.0f)
				return DatingBodyTypes.Large;
			if (mSimDescription.Fitness > 0.5f)
				return DatingBodyTypes.Athletic;
			return DatingBodyTypes.Medium;
		}

		private void SetLies()
		{
			// Walks the categories in LieType order. Each failed roll adds
			// kAddedChancePerFailedLie to the next category's chance, and a success resets it.
			// With the defaults, body type is rolled at 0.4; if that fails, traits are rolled at
			// 0.5, and if that also fails, food is rolled at 0.1 + 0.4 = 0.5. If the first four
			// rolls all fail, a color lie is forced, so a liar always tells at least one lie.
			// Rolling stops once kMaxLiesPerSim lies are told.
			float chancePenalty = 0.0f;
			int numLies = 0;
			int liestTypes = (int)LieType.Count;
			for (int i = 0; i < liestTypes; i++)
			{
				if (((i == liestTypes - 1) && (numLies == 0)) || RandomUtil.RandomChance01(kChanceToLie[i] + chancePenalty))
				{
					numLies++;
					chancePenalty = 0.0f;
					LieType lieType = (LieType)i;
					switch (lieType)
					{
						case LieType.BodyType:
							LieAboutBodyType();
							break;
						case LieType.Traits:
							LieAboutTraits();
							break;
						case LieType.Food:
							LieAboutFood();
							break;
						case LieType.Music:
							LieAboutMusic();
							break;
						case LieType.Color:
							LieAboutColor();
							break;
						default:
							break;
					}

					if (numLies >= kMaxLiesPerSim)
						return;
				}
				else
				{
					chancePenalty = chancePenalty + kAddedChancePerFailedLie;
				}
			}
		}

		private void LieAboutBodyType()
		{
			// Treats the three body types as 0, 1 and 2: adding 1 or 2 and wrapping modulo 3
			// always gives one of the other two, for example 2 becomes 0 or 1.
			int newBody = (int)mBodyType;
			newBody += RandomUtil.CoinFlip() ? 1 : 2;
			newBody %= 3;
			mBodyType = (DatingBodyTypes)newBody;
		}

		private void LieAboutTraits()
		{
			CASAGSAvailabilityFlags casAgsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mSimDescription.Age | mSimDescription.Species);
			// Candidates are visible, non-reward traits valid for the sim's age and species that
			// the profile doesn't already show.
			List<Trait> traits = new List<Trait>();
			foreach (Trait trait in TraitManager.GetDictionaryTraits)
			{
				if (trait.IsVisible && !trait.IsReward && !mTraits.Contains(trait) && trait.TraitValidForAgeSpecies(casAgsFlags))
					traits.Add(trait);
			}
			int numTraits = 5;
			// Each drawn candidate is removed from the pool so none repeats, then overwrites a
			// random profile slot; the same slot can be drawn more than once, so fewer than five
			// shown traits may end up replaced.
			for (int i = 0; i < numTraits; i++)
			{
				int randIndex = RandomUtil.GetInt(traits.Count - 1);
				Trait trait = traits[randIndex];
				traits.RemoveAt(randIndex);
				randIndex = RandomUtil.GetInt(mTraits.Count - 1);
				mTraits[randIndex] = trait;
			}
		}

		private void LieAboutFood()
		{
			FavoriteFoodType oldFood = mFavoriteFood;
			Array foodList = CASCharacter.GetInstalledFavoriteFoodList();
			// Redraws until the shown food differs from the real one.
			while (mFavoriteFood == oldFood)
				mFavoriteFood = (FavoriteFoodType)foodList.GetValue(RandomUtil.GetInt(foodList.Length - 1));
		}

		private void LieAboutMusic()
		{
			FavoriteMusicType oldMusic = mFavoriteMusic;
			Array musicList = CASCharacter.GetInstalledFavoriteMusicList();
			// Also redraws when the draw is kNone or zero, so the false favorite is always an
			// actual music type.
			while (mFavoriteMusic == oldMusic || mFavoriteMusic == FavoriteMusicType.kNone || mFavoriteMusic == 0)
				mFavoriteMusic = (FavoriteMusicType)musicList.GetValue(RandomUtil.GetInt(musicList.Length - 1));
		}

		private void LieAboutColor()
		{
			Color oldColor = mFavoriteColor;
			// Redraws from the preset color table until the color differs from the real one.
			while (mFavoriteColor == oldColor)
				mFavoriteColor = CASCharacter.kColors[RandomUtil.GetInt(0, CASCharacter.kColors.Length - 1)].mColor;
		}

		private bool IsLyingAbout(LieType lieType)
		{
			switch (lieType)
			{
				case LieType.BodyType:
					return IsLyingAboutBodyType();
				case LieType.Traits:
					return IsLyingAboutTraits();
				case LieType.Food:
					return IsLyingAboutFood();
				case LieType.Music:
					return IsLyingAboutMusic();
				case LieType.Color:
					return IsLyingAboutColor();
				default:
					return false;
			}
		}

		private bool IsLyingAboutFood()
		{
			return mFavoriteFood != mSimDescription.FavoriteFood;
		}

		private bool IsLyingAboutMusic()
		{
			return mFavoriteMusic != mSimDescription.FavoriteMusic;
		}

		private bool IsLyingAboutColor()
		{
			return mFavoriteColor != mSimDescription.FavoriteColor;
		}

		private bool IsLyingAboutTraits()
		{
			// Reports a lie when any non-hidden trait the sim really has is missing from the
			// profile; because the trait lie overwrites existing slots, every swap removes a real
			// trait and is caught here.
			foreach (Trait trait in mSimDescription.TraitManager.List)
			{
				if (!trait.IsHidden && !mTraits.Contains(trait))
					return true;
			}
			return false;
		}

		public bool IsLyingAboutBodyType()
		{
			// Recomputes the body type from the sim's current weight and fitness, so a change in
			// body after the profile was made also counts as a lie.
			return mBodyType != GetDefaultBodyType();
		}

		public bool IsLyingEnoughForRejection()
		{
			// Sums the point values of the mismatched categories. With the defaults, a body type
			// lie alone (3) stays under the threshold of 4, while body type plus food (3 + 1) or
			// traits plus music plus color (2 + 1 + 1) reach it; food, music and color together
			// (3) do not.
			int lies = 0;
			for (int i = 0; i < (int)LieType.Count; i++)
				lies += IsLyingAbout((LieType)i) ? kLiePointValue[i] : 0;
			return (lies >= kLiePointsForRejection);
		}

		public void FixUpSimDescription(SimDescription simDesc)
		{
			// Must run after loading, before any property or lying check that reads the
			// description.
			mSimDescription = simDesc;
		}
	}
}
