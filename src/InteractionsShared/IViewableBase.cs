/*
 * Persistable viewing contract. An object reports whether a Sim may view it, names the view
 * interaction, gives a route target and a minimum and maximum viewing distance, and runs OnView.
 * Its artistic-effects hook can replace the jazz state name passed by ref.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
    [Persistable]
    public interface IViewableBase
    {
        #region Methods

        bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState);
        string GetViewInteractionName(Sim actor);
        GameObject GetViewRouteTarget();
        bool IsViewable(Sim viewingSim);
        void OnView(Sim viewingSim);

        #endregion Methods

        #region Properties

        float MaxDistanceFromObjectToView { get; }
        float MinDistanceFromObjectToView { get; }

        #endregion Properties
    }
}
