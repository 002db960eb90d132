// Stand-in for the engine UI's CAS character panel helpers: the favourite colour palette, the installed favourite foods and
// music, their icon names and their text (the stand-in has no string tables, so text is the localization key).
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public static class CASCharacter
    {
        public struct FavoriteColorEntry
        {
            public Color mColor;
            public string mName;
        }

        public const string kLocalizationKey = "Ui/Caption/CAS/Favorites:";

        public static readonly FavoriteColorEntry[] kColors = BuildColors();

        public static readonly Dictionary<CASAgeGenderFlags, int> NumVoiceTypes = new Dictionary<CASAgeGenderFlags, int>();

        public static int DefaultNumVoiceTypes = 3;

        private static FavoriteColorEntry[] BuildColors()
        {
            List<FavoriteColorEntry> colors = new List<FavoriteColorEntry>();
            foreach (Color.Preset preset in Enum.GetValues(typeof(Color.Preset)))
            {
                if (preset != Color.Preset.None)
                {
                    FavoriteColorEntry entry = new FavoriteColorEntry();
                    entry.mColor = preset;
                    entry.mName = preset.ToString();
                    colors.Add(entry);
                }
            }
            return colors.ToArray();
        }

        private static string ColorName(Color color)
        {
            foreach (FavoriteColorEntry entry in kColors)
            {
                if (entry.mColor == color)
                {
                    return entry.mName;
                }
            }
            return color.ARGB.ToString("X8");
        }

        private static bool IsPlaceholder(string name)
        {
            string lower = name.ToLowerInvariant();
            return lower == "none" || lower == "knone" || lower == "undefined" || lower == "count";
        }

        public static int GetNumVoiceTypes(CASAgeGenderFlags age)
        {
            int count;
            return NumVoiceTypes.TryGetValue(age & CASAgeGenderFlags.AgeMask, out count) ? count : DefaultNumVoiceTypes;
        }

        public static Array GetInstalledFavoriteFoodList()
        {
            List<FavoriteFoodType> foods = new List<FavoriteFoodType>();
            foreach (FavoriteFoodType food in Enum.GetValues(typeof(FavoriteFoodType)))
            {
                if (!IsPlaceholder(food.ToString()))
                {
                    foods.Add(food);
                }
            }
            return foods.ToArray();
        }

        public static Array GetInstalledFavoriteMusicList()
        {
            List<FavoriteMusicType> music = new List<FavoriteMusicType>();
            foreach (FavoriteMusicType type in Enum.GetValues(typeof(FavoriteMusicType)))
            {
                if (!IsPlaceholder(type.ToString()))
                {
                    music.Add(type);
                }
            }
            return music.ToArray();
        }

        public static string GetFavoriteColor(Color color)
        {
            return kLocalizationKey + "Color" + ColorName(color);
        }

        public static string GetFavoriteFood(FavoriteFoodType food)
        {
            return kLocalizationKey + "Food" + food;
        }

        public static string GetFavoriteMusic(FavoriteMusicType music)
        {
            return kLocalizationKey + "Music" + music;
        }

        public static string GetFavoriteColorPngName(Color color)
        {
            return "cas_favorite_color_" + ColorName(color).ToLowerInvariant();
        }

        public static string GetFavoriteFoodPngName(FavoriteFoodType food)
        {
            return "cas_favorite_food_" + food.ToString().ToLowerInvariant();
        }

        public static string GetFavoriteMusicPngName(FavoriteMusicType music)
        {
            return "cas_favorite_music_" + music.ToString().ToLowerInvariant();
        }
    }
}
