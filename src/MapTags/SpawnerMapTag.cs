/*
 * Tags a collectible spawner on the map and makes the tag's text and icon follow the mode chosen
 * in the collection helper. HoverText and IconKey both call
 * SpawnerBase.CollectionHelper.GetSearchType on every read, so a tag changes look when the mode
 * changes, without being rebuilt. Hover text has a string for every mode, with None and any
 * unlisted mode sharing one. Only seven modes have their own icon, and the rest return an invalid
 * key. A left click moves the camera to the target and toggles map view.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.MapTags
{
    public class SpawnerMapTag : MapTag, IIconOverrideMapTag 
    {
        protected SpawnerMapTag(){}

        public SpawnerMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagSpawner;
        }

        public override string HoverText
        {
            get
            {
                // Most mode strings are this prefix plus a suffix; for kFish, the key becomes the
                // prefix followed by Fish.
                string kHoverTextLocKeyBase = "Gameplay/Objects/Rewards/CollectionHelper/SetMode:";

                switch (SpawnerBase.CollectionHelper.GetSearchType())
                {
                    case SpawnerBase.CollectionHelperSearchType.kRocksAndGems:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "RocksAndGems");

                    case SpawnerBase.CollectionHelperSearchType.kFish:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Fish");

                    case SpawnerBase.CollectionHelperSearchType.kSeeds:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Seeds");

                    case SpawnerBase.CollectionHelperSearchType.kInsects:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Insects");

                    case SpawnerBase.CollectionHelperSearchType.kNanites:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Nanites");

                    case SpawnerBase.CollectionHelperSearchType.kDigSitesAndRelics:
                        // Dig sites and relics use a key from a different string table, so the
                        // prefix is not used here.
                        return Localization.LocalizeString("Gameplay/Objects/TombObjects/AdventureRewards/TearOfHorus:DigSitesAndRelics");

                    case SpawnerBase.CollectionHelperSearchType.kBirds:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Birds");

                    case SpawnerBase.CollectionHelperSearchType.kLizards:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Lizards");

                    case SpawnerBase.CollectionHelperSearchType.kRodents:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Rodents");

                    case SpawnerBase.CollectionHelperSearchType.kSnakes:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Snakes");

                    case SpawnerBase.CollectionHelperSearchType.kTurtles:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Turtles");

                    case SpawnerBase.CollectionHelperSearchType.kSeashells:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "Seashells");

                    case SpawnerBase.CollectionHelperSearchType.kSeaLife:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "SeaLife");

                    case SpawnerBase.CollectionHelperSearchType.kCrystalPlant:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "CrystalPlants");

                    // kNone and any value without its own case both give the None string, so the
                    // getter never returns an empty string.
                    case SpawnerBase.CollectionHelperSearchType.kNone:
                    default:
                        return Localization.LocalizeString(kHoverTextLocKeyBase + "None");

                }

            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            // Left click
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                // Target must be set here, because its position is read with no null check. The
                // camera focuses on that position with 1f as the second argument, and then map
                // view is toggled.
                Camera.FocusOnGivenPosition(Target.Position, 1f);
                Camera.ToggleMapView();
            }
        }
        public ResourceKey IconKey
        {
            get
            {
                // Modes without a case below, such as kFish or kSeeds, return
                // ResourceKey.kInvalidResourceKey.
                SpawnerBase.CollectionHelperSearchType collectionType = SpawnerBase.CollectionHelper.GetSearchType();
                switch (collectionType)
                {
                    case SpawnerBase.CollectionHelperSearchType.kBirds:
                        // Every icon key here uses the group id derived from
                        // ProductVersion.BaseGame.
                        return ResourceKey.CreatePNGKey("hud_mt_i_smallbird", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kLizards:
                        return ResourceKey.CreatePNGKey("hud_mt_i_lizard", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kRodents:
                        return ResourceKey.CreatePNGKey("hud_mt_i_rodent", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kSnakes:
                        return ResourceKey.CreatePNGKey("hud_mt_i_snake", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kTurtles:
                        return ResourceKey.CreatePNGKey("hud_mt_i_turtles", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kSeashells:
                        return ResourceKey.CreatePNGKey("hud_mt_i_shell_collecting", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    case SpawnerBase.CollectionHelperSearchType.kSeaLife:
                        return ResourceKey.CreatePNGKey("hud_mt_i_sealife_collector", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                    default:
                        return ResourceKey.kInvalidResourceKey;
                }
            }
        }
    }
}
