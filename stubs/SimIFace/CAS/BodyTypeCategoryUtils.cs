// Stand-in for the engine's BodyTypeCategoryUtils: which family a body type belongs to (hair, body hair, clothing,
// accessory, makeup), read from the body type's name.
namespace Sims3.SimIFace.CAS
{
    public static class BodyTypeCategoryUtils
    {
        private static bool NameHas(BodyTypes type, params string[] words)
        {
            string name = type.ToString();
            foreach (string word in words)
            {
                if (name.IndexOf(word, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTypeBodyHair(BodyTypes type)
        {
            return NameHas(type, "BodyHair", "FacialHair", "Beard");
        }

        public static bool IsTypeHair(BodyTypes type)
        {
            return !IsTypeBodyHair(type) && NameHas(type, "Hair", "Mane", "Forelock");
        }

        public static bool IsTypeClothing(BodyTypes type)
        {
            return type == BodyTypes.UpperBody || type == BodyTypes.LowerBody || type == BodyTypes.FullBody || type == BodyTypes.Shoes
                || NameHas(type, "Socks", "Gloves", "Top", "Bottom", "Hat", "Apron");
        }

        public static bool IsTypeAccessory(BodyTypes type)
        {
            return NameHas(type, "Necklace", "Bracelet", "Ring", "Earring", "Choker", "Glasses", "Accessory", "Garter");
        }

        public static bool IsTypeMakeup(BodyTypes type)
        {
            return NameHas(type, "Makeup", "Eyeliner", "Eyeshadow", "Blush", "Lipstick", "Mascara", "FacePaint", "Facepaint", "Costume");
        }
    }
}
