/*
 * Manages one prop object per cane for animations. CreatePropCane spawns it out of the world from
 * the subclass's PropCaneName only when none exists and fades it out instantly, and
 * DestroyPropCane unparents, destroys and forgets it, so posture and harass code can call either
 * repeatedly.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Cane
    {
        /// <summary>
        /// Prefix that Cane.LocalizeString puts before every short string name.
        /// </summary>
        private const String sLocalizationKey = "Gameplay/Objects/Miscellaneous/Cane";

        #region Cane Prop

        public static readonly string[] MedatorNames = new string[] { "canePlain", "caneLlama", "caneBall" };
        public abstract string PropCaneName { get; }

        public GameObject PropCane
        {
            get
            {
                return mPropCane;
            }
        }
        private GameObject mPropCane = null;

        public void CreatePropCane()
        {
            if (mPropCane == null)
            {
                mPropCane = GlobalFunctions.CreateObject(PropCaneName, ProductVersion.EP7, Vector3.OutOfWorld, 0, Vector3.UnitX, "Sims3.Gameplay.Objects.CaneProp", null) as GameObject;
                mPropCane.FadeOut(false, false, 0f);
            }
        }

        public void DestroyPropCane()
        {
            if (mPropCane != null)
            {
                mPropCane.UnParent();
                mPropCane.Destroy();
                mPropCane = null;
            }
        }

        #endregion
    }
}
