namespace Sims3.Gameplay.Core
{
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.Autonomy;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Interactions;
  using Sims3.Gameplay.Interfaces;
  using Sims3.SimIFace;
  using Sims3.SimIFace.CAS;
  using Sims3.SimIFace.CustomContent;
  using Sims3.UI;
  using System.Collections.Generic;

  public class Forwarder : GameObject
  {
    public Forwarder()
    {
    }

    /// <summary>
    /// Virtual so derived forwarders can point at an object other than the parent. Every override
    /// below reads it and uses a null result to choose the base behaviour.
    /// </summary>
    public virtual GameObject Target
    {
      get
      {
        return this.Parent as GameObject;
      }
    }

    /// <summary>
    /// Reports whether the actor has any interaction on the parent rather than on this object. The
    /// ref parameters are passed straight through, so whatever the target writes into them reaches
    /// the caller.
    /// </summary>
    public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
    {
      GameObject target = this.Target;
      if (target == null)
        return base.HasAnyInteraction(actor, ref parameters);
      else
        return target.HasAnyInteraction(actor, ref parameters);
    }

    /// <summary>
    /// Build/buy availability is the parent's, so selecting the forwarder in build mode behaves
    /// like selecting the parent.
    /// </summary>
    public override bool HasAnyBuildBuyInteractions()
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.HasAnyBuildBuyInteractions();
      }
      else
      {
        return target.HasAnyBuildBuyInteractions();
      }
    }

    public override bool HasAnyInventoryInteraction(IActor actor, ref InteractionInstanceParameters parameters)
    {
      GameObject target = this.Target;
      if (target == null)
        return base.HasAnyInventoryInteraction(actor, ref parameters);
      else
        return target.HasAnyInventoryInteraction(actor, ref parameters);
    }

    /// <summary>
    /// The returned list is the one the target builds. With a parent, none of the forwarder's own
    /// interactions are included.
    /// </summary>
    public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetAllInteractionsForActor(s);
      }
      List<InteractionObjectPair> result = new List<InteractionObjectPair>();
      result = target.GetAllInteractionsForActor(s);
      return result;
    }

    public override List<InteractionObjectPair> GetAllBuildBuyInteractionsForActor(IActor s)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetAllBuildBuyInteractionsForActor(s);
      }
      List<InteractionObjectPair> result = new List<InteractionObjectPair>();
      result = target.GetAllBuildBuyInteractionsForActor(s);
      return result;
    }

    /// <summary>
    /// Takes a Sim rather than an IActor, matching the overridden signature. It forwards the same
    /// way as the other interaction lists.
    /// </summary>
    public override List<InteractionObjectPair> GetAllCheatInteractionsForActor(Sim s)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetAllCheatInteractionsForActor(s);
      }
      List<InteractionObjectPair> result = new List<InteractionObjectPair>();
      result = target.GetAllCheatInteractionsForActor(s);
      return result;
    }

    public override List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetAllDebugInteractionsForActor(s);
      }
      List<InteractionObjectPair> result = new List<InteractionObjectPair>();
      result = target.GetAllDebugInteractionsForActor(s);
      return result;
    }

    public override List<InteractionObjectPair> GetAllInventoryInteractionsForActor(IActor s)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetAllInventoryInteractionsForActor(s);
      }
      List<InteractionObjectPair> result = new List<InteractionObjectPair>();
      result = target.GetAllInventoryInteractionsForActor(s);
      return result;
    }

    /// <summary>
    /// Whether the hand tool may pick this object up follows the parent's rule when there is a
    /// parent.
    /// </summary>
    public override bool HandToolAllowUserPickup()
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.HandToolAllowUserPickup();
      }
      return target.HandToolAllowUserPickup();
    }

    /// <summary>
    /// The tooltip is built by the parent, which receives the same mouse data and may move
    /// tooltipPosition through the ref argument.
    /// </summary>
    public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
      }
      return target.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
    }

    /// <summary>
    /// The forwarder shows the parent's localized name, so UI text names the real object.
    /// </summary>
    public override string GetLocalizedName()
    {
      GameObject target = this.Target;
      if (target == null)
      {
        return base.GetLocalizedName();
      }
      return target.GetLocalizedName();
    }
  }
}
