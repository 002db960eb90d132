/*
 * On load, an object of this type destroys itself through the simulator, so it does not survive a
 * load.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class NpcDriver : GameObject
  {
    public override void OnLoad()
    {
      Simulator.DestroyObject(this.ObjectId);
    }
  }
}
