/*
 * Jig that can be marked with SetToDeleteOnLoad; a marked jig, when loaded, registers itself for
 * deletion after the world finishes loading instead of staying.
 */
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.ActorSystems
{
    public class CatSurfaceJig : Sims3.Gameplay.Core.Jig
    {
        public CatSurfaceJig()
        {
        }

        public void SetToDeleteOnLoad()
        {
            mDeleteOnLoad = true;
        }

        public override void OnLoad()
        {
            base.OnLoad();

            if (mDeleteOnLoad)
            {
                GameObject.RegisterForDeletePostWorldLoad(this);
            }
        }

        private bool mDeleteOnLoad;
    }
}
