// Stand-in for the engine UI's CAS model: what the create-a-sim screens ask the gameplay's CAS logic.
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    public interface ICASModel
    {
        bool Active { get; }
        OccultTypes CurrentOccultType { get; }
        IRecipe GetRecipe(FavoriteFoodType food);
        event ShowUIDelegate ShowUI;
        void SetUIInitialized(bool initialized);
    }
}
