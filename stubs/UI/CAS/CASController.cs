// Stand-in for the engine UI's create-a-sim controller: the CAS screen state, its undo/redo buttons and name-change callbacks;
// loaded, it shows itself when the CAS logic says so and tells the logic its UI is up.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public class CASController
    {
        public delegate void SimNameChangedHandler(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string zodiac);

        public class BreedOutfit
        {
            public readonly string BreedOutfitName;
            public readonly string BreedLocKey;
            public readonly List<ResourceKey> CoatKeys = new List<ResourceKey>();

            public BreedOutfit(string breedOutfitName, string breedLocKey)
            {
                BreedOutfitName = breedOutfitName;
                BreedLocKey = breedLocKey;
            }
        }

        public struct State
        {
            public CASTopState mTopState;
        }

        private static CASController sSingleton;

        public SimNameChangedHandler OnSimFirstNameChanged;
        public SimNameChangedHandler OnSimLastNameChanged;
        public State CurrentState;
        public float SimRotationAngle;
        public bool UndoEnabled;
        public bool RedoEnabled;
        public bool UiBusy;
        public bool Visible;

        public static CASController Singleton
        {
            get { return sSingleton; }
        }

        public static void LoadFullCASMode()
        {
            sSingleton = new CASController();
            sSingleton.CurrentState.mTopState = CASTopState.Basics;
            // The screen, once loaded, listens for the CAS logic's show/hide and tells it the UI is up.
            ICASModel model = Responder.Instance.CASModel;
            if (model != null)
            {
                model.ShowUI += sSingleton.OnShowUI;
                model.SetUIInitialized(true);
            }
        }

        private void OnShowUI(bool show)
        {
            Visible = show;
        }

        public void Shutdown()
        {
            ICASModel model = Responder.Instance.CASModel;
            if (model != null)
            {
                model.ShowUI -= OnShowUI;
                model.SetUIInitialized(false);
            }
            if (sSingleton == this)
            {
                sSingleton = null;
            }
        }
    }
}
