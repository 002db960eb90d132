/*
 * Abstract base for interaction definitions that fill the generic interaction slot with an empty
 * placeholder class and leave building instances to subclasses.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Interactions
{
  public abstract class NewInteractionDefinition : InteractionDefinition<IActor, IGameObject, NewInteractionDefinition.FakeInteraction>
  {
    public class FakeInteraction : Interaction<Sim, GameObject>
    {
    }

    /// <summary>
    /// Subclasses must build the real instance here, since FakeInteraction adds no members.
    /// </summary>
    protected abstract override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters);

    public virtual System.Type GetTargetType()
    {
      // Virtual default; subclasses may override to report a narrower type.
      return typeof (IGameObject);
    }
  }
}
