// Stand-in for the engine UI's view of a map tag shown in the game-entry (town) map.
using System;
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public interface IGameEntryMaptag
    {
    }
}
