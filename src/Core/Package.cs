/*
 * A game object that sets its "mailPackage" geometry state before running the base creation.
 */
namespace Sims3.Gameplay.Core
{
  public class Package : Sims3.Gameplay.Abstracts.GameObject
  {
    public Package()
    {
    }

    public override void OnCreation()
    {
      this.SetGeometryState("mailPackage");
      base.OnCreation();
    }
  }
}
