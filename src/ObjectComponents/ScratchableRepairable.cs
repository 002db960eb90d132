/*
 * A repairable component of the scratched kind: on startup it attaches werewolf scratch, regular
 * scratch and replace interactions to its owner. Breaking and repairing set the world's scratch
 * flag on the owner's object id (true, then false) before the base handling runs. Handyman repair
 * is excluded, and replacement is offered only while broken.
 */
namespace Sims3.Gameplay.ObjectComponents
{
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Actors;
  using static Sims3.Gameplay.ActorSystems.OccultWerewolf;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.InteractionsShared;
  using Sims3.SimIFace;
  
  public class ScratchableRepairable : RepairableComponent
  {
    /// <summary>
    /// Shared tuning used by the single-object constructor; the two-argument constructor takes its
    /// own tuning instead.
    /// </summary>
    [Tunable]
    private static RepairableComponent.Tuning kScratchableRepairableTuning = new RepairableComponent.Tuning();
    
    private ScratchableRepairable()
    {
    }
    
    public ScratchableRepairable(GameObject o)
      : base(o, RepairableComponent.RepairableType.Scratched, kScratchableRepairableTuning)
    {
    }
    
    public ScratchableRepairable(GameObject o, RepairableComponent.Tuning tuning)
      : base(o, RepairableComponent.RepairableType.Scratched, tuning)
    {
    }
    
    public override void OnStartup()
    {
      this.Owner.AddInteraction(WerewolfScratchObject.Singleton);
      this.Owner.AddInteraction(Sims3.Gameplay.InteractionsShared.ScratchObject.Singleton);
      this.Owner.AddInteraction(RepairableComponent.Replace.Singleton);
    }
    
    public override bool CanBeRepairedByHandyman()
    {
      return false;
    }
    
    protected override void OnBroken(Sim actor, bool startFx)
    {
      // The scratch flag is set before base.OnBroken, so the object is already marked when the
      // base handling runs.
      World.ScratchObject(this.Owner.ObjectId, true);
      base.OnBroken(actor, startFx);
    }
    
    protected override void OnRepaired(IActor actor)
    {
      World.ScratchObject(this.Owner.ObjectId, false);
      base.OnRepaired(actor);
    }
    
    public override bool TestReplace()
    {
      // Replace passes its test only once the object is broken.
      return this.Broken;
    }
  }
}
