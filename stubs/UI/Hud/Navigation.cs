// Stand-in for the engine UI's HUD navigation panel: the screen positions of its info-state tabs, as the host lays them out.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class Navigation
    {
        private static readonly Navigation sInstance = new Navigation();
        private readonly Dictionary<InfoState, Vector2> mTabPositions = new Dictionary<InfoState, Vector2>();

        public static Navigation Instance
        {
            get { return sInstance; }
        }

        public void SetTabPosition(InfoState tab, Vector2 position)
        {
            mTabPositions[tab] = position;
        }

        public Vector2 GetGlobalPositionForInfoStateTab(InfoState tab)
        {
            Vector2 position;
            return mTabPositions.TryGetValue(tab, out position) ? position : new Vector2(0f, 0f);
        }
    }
}
