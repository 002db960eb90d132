/*
 * A game object subclass whose only override returns a fixed name string.
 */
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Core
{
    public class Blank : GameObject
    {
        protected override string DefineToString()
        {
            return "Blank Object";
        }
    }
}
