/*
 * Declares a movie-set contract that supplies two arrays for watching a movie: a list of buffs and
 * a list of integer weights.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMovieSet : IGameObject, IScriptObject
    {
        BuffNames[] GetWatchMovieBuffList();

        int[] GetWatchMovieBuffWeightList();
    }
}
