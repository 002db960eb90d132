/*
 * A game object that sets its material to a state name picked at random from a fixed list of six
 * names.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Skills
{
    public class InkBlotCard : GameObject
    {
        private static string[] sMaterialStateNames = new string[]
    {
        "test1", "test2", "test3", "test4", "test5", "test6"
    };
        public void RandomizeState()
        {
            // The index comes from RandomUtil.GetInt with the list length minus one, here 5.
            this.SetMaterial(sMaterialStateNames[RandomUtil.GetInt(sMaterialStateNames.Length - 1)]);
        }
    }
}
