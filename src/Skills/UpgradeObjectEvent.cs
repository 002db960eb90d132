/*
 * An event of type kUpgradedObject that records which Upgrade an actor applied to an object. The
 * upgrade is exposed read-only and added to the event's detailed debug text.
 */
namespace Sims3.Gameplay.Skills
{
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.EventSystem;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.ObjectComponents;
  using System.Text;
  
  public class UpgradeObjectEvent : Event
  {
    private Upgrade mUpgrade;
    
    protected UpgradeObjectEvent()
    {
    }
    
    public UpgradeObjectEvent(
      Actors.Sim actor,
      GameObject obj,
      Upgrade upgrade)
      : base(EventTypeId.kUpgradedObject, actor, obj)
    {
      this.mUpgrade = upgrade;
    }
    
    protected override void ToDetailedStringInternal(StringBuilder builder)
    {
      // With a null builder nothing is written, including the base details.
      if (builder != null)
      {
        base.ToDetailedStringInternal(builder);
        // The upgrade line is appended after the base event details.
        builder.AppendLine(string.Format("Upgrade: {0}", (object)((object)this.mUpgrade).ToString()));
      }
    }
    
    public Upgrade Upgrade
    {
      get
      {
        return this.mUpgrade;
      }
    }
  }
}
