/*
 * Abstract base for in-world sub-states; its constructor passes the id and name straight to the
 * base.
 */
using Sims3.UI;

namespace Sims3.Gameplay
{
    public abstract class BuildBuyModeStateBase : InWorldSubState
    {
        public BuildBuyModeStateBase(InWorldState.SubState id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Returns false for every trigger code.
        /// </summary>
        public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
        {
            switch (eventArgs.TriggerCode)
            {
            }
            return false;
        }
    }
}
