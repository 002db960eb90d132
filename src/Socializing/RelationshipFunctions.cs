using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Socializing
{
    // Helpers the relationship panels and known-info rows use to show a long-term relationship.
    public static class RelationshipFunctions
    {
        // Prefix of the image names for relationship states; the pet-to-pet variant adds kPetSuffix.
        public const string kLTRImagePrefix = "rel_ltr_";
        public const string kPetSuffix = "_pet";

        // The image key for a long-term relationship state. The name is built from the state's
        // name (lower case), with the pet suffix when both sides are pets. None, Invalid and
        // Undefined have no image and give the invalid key.
        public static ResourceKey GetLTRRelationshipImageKey(LongTermRelationshipTypes ltr, bool isPetToPet)
        {
            switch (ltr)
            {
                case LongTermRelationshipTypes.None:
                case LongTermRelationshipTypes.Invalid:
                case LongTermRelationshipTypes.Undefined:
                    return ResourceKey.kInvalidResourceKey;
            }
            return ResourceKey.CreatePNGKey(GetLTRRelationshipImageName(ltr, isPetToPet), 0u);
        }

        public static string GetLTRRelationshipImageName(LongTermRelationshipTypes ltr, bool isPetToPet)
        {
            string name = kLTRImagePrefix + ltr.ToString().ToLowerInvariant();
            if (isPetToPet)
            {
                name += kPetSuffix;
            }
            return name;
        }
    }
}
