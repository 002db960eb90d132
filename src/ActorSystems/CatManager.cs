/*
 * Adds cat-only state to the pet manager: a hairball count and a lazily created out-of-world
 * surface jig. SetHairballCount adds the Hairball buff once the count reaches the buff's
 * threshold. The jig is created on the first read of TestPetSurfaceJigGuid. It is destroyed both
 * when the manager is disposed and when its sim is disposed, so whichever path runs first releases
 * it and the other finds the field already null.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class CatManager : PetManager
    {
        /// <summary>
        /// Raw hairball count; it changes only through SetHairballCount, which also applies the
        /// buff.
        /// </summary>
        private int mHairballCount;

          public override void Dispose()
        {
            CleanupPetSurfacePlacementJig();
            base.Dispose();
        }

        public int HairballCount
        {
            get
            {
                return mHairballCount;
            }
        }

        public DateAndTime LastAutonomousWakeUpSimTime = new DateAndTime(0);
         
        [Tunable, TunableComment("Range:  Int  Description:  Min amount of hairball count before brush will be available autonomously")]
        public static int kMinAmountHairballForBrush = 4;
        [PersistableStatic(false)]
        private CatSurfaceJig mPetSurfacePlacementJig;

        private CatManager()
        {}

        public CatManager(SimDescription desc) :
            base(desc)
        { }
     
        public void SetHairballCount(int newCount)
        {
            mHairballCount = newCount;

            // The buff is added only at or above BuffHairball.kCountToAddBuff while a sim exists,
            // and it is never removed here, so lowering the count leaves an existing buff in
            // place.
            if ((mHairballCount >= BuffHairball.kCountToAddBuff) && (OwnerSim != null))
            {
                BuffManager manager = OwnerSim.BuffManager;
                // The HasElement check keeps repeated calls above the threshold from adding the
                // buff twice.
                if (!manager.HasElement(BuffNames.Hairball))
                {
                    manager.AddElement(BuffNames.Hairball, Origin.FromGrooming);
                }                
            }
        }

        public void ChangeHairballCount(int delta)
        {
            // Routes through SetHairballCount so the threshold check runs on every change; for
            // example, a count of 3 plus a delta of 1 stores 4.
            SetHairballCount(mHairballCount + delta);
        }

        public ObjectGuid TestPetSurfaceJigGuid
        {
            get
            {
                if (mPetSurfacePlacementJig == null)
                {
                    mPetSurfacePlacementJig = GlobalFunctions.CreateObjectOutOfWorld("genericCatSurfaceJig", ProductVersion.EP5) as CatSurfaceJig;
                    mPetSurfacePlacementJig.SetToDeleteOnLoad();
                }

                return mPetSurfacePlacementJig.ObjectId;
            }
        }

        public override void OnSimDisposed()
        {
            CleanupPetSurfacePlacementJig();
            base.OnSimDisposed();
        }

        private void CleanupPetSurfacePlacementJig()
        {
            if (mPetSurfacePlacementJig != null)
            {
                mPetSurfacePlacementJig.Destroy();
                // Nulling the field makes a second cleanup a no-op and lets a later read of
                // TestPetSurfaceJigGuid create a fresh jig.
                mPetSurfacePlacementJig = null;
            }
        }
    }
}
