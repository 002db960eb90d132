/*
 * Marks a hunting spot on the map for a cat and remembers which kind of prey the spot stands for.
 * The prey type is fixed at construction and drives two things: the icon returned by IconKey, and
 * what a left click does. On fish spots, a click opens a pie menu that offers only
 * Terrain.CatFishHere at the target's position. Every other prey type falls back to the base map
 * tag click, and clicks with other mouse buttons are ignored.
 */
using PieMenu = Sims3.Gameplay.UI.PieMenu;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class CatHuntingMapTag : MapTag, IIconOverrideMapTag
    {
        /// <summary>
        /// Set once in the constructor and read by ClickedOn and IconKey; it picks the icon and
        /// decides whether a click opens the fishing menu.
        /// </summary>
        private CatHuntingSkill.PreyType mPreyType;

        /// <summary>
        /// Protected parameterless constructor, reachable only from derived classes; it leaves
        /// mType and mPreyType at their defaults.
        /// </summary>
        protected CatHuntingMapTag() { }

        public CatHuntingMapTag(GameObject target, Sim owner, CatHuntingSkill.PreyType preyType)
            : base(target, owner)
        {
            mType = MapTagType.MapTagCatHunting;
            mPreyType = preyType;
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (mPreyType == CatHuntingSkill.PreyType.Fish)
                {
                    // A fake hit at the target's position lets the pie menu act as if the ground
                    // at that spot had been clicked.
                    GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(Target.Position);

                    List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();

                    // The interaction is paired with Terrain.Singleton, so it is offered against
                    // the terrain rather than against the tagged object.
                    InteractionObjectPair temp = new InteractionObjectPair(Terrain.CatFishHere.Singleton, Terrain.Singleton);
                    interactions.Add(temp);

                    PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
                }
                else
                {
                    base.ClickedOn(eventArgs);
                }
            }
        }

        public ResourceKey IconKey
        {
            get
            {
                // Any prey type without its own case below keeps this default icon name.
                string icon = "hud_mt_i_rodent";
                switch (mPreyType)
                {
                    case CatHuntingSkill.PreyType.Bird:
                        icon = "hud_mt_i_smallbird";
                        break;
                    case CatHuntingSkill.PreyType.Snake:
                        icon = "hud_mt_i_snake";
                        break;
                    case CatHuntingSkill.PreyType.Beetle:
                        icon = "hud_collection_insect";
                        break;
                    case CatHuntingSkill.PreyType.Fish:
                        icon = "hud_collection_fish";
                        break;
                    case CatHuntingSkill.PreyType.Lizard:
                        icon = "hud_mt_i_lizard";
                        break;
                    case CatHuntingSkill.PreyType.Turtle:
                        icon = "hud_mt_i_turtles";
                        break;
                }

                // The chosen name becomes a PNG resource key with group 0.
                return ResourceKey.CreatePNGKey(icon, 0);
            }
        }
    }
}
