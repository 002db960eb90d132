// Stand-in for the engine UI's create-a-sim controller: the CAS screen state, its undo/redo buttons and name-change callbacks.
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

        public static CASController Singleton
        {
            get { return sSingleton; }
        }

        public static void LoadFullCASMode()
        {
            sSingleton = new CASController();
            sSingleton.CurrentState.mTopState = CASTopState.Basics;
        }

        public void Shutdown()
        {
            if (sSingleton == this)
            {
                sSingleton = null;
            }
        }
    }
}
