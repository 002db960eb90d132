/*
 * World object that, on startup, starts sky visual effects when the cause-and-effect world state
 * is Rainbow and releases them when stopped or disposed. In that state it creates a second,
 * map-positioned effect as well as the main one named by kUtopiaSkyVFX; in any other state it
 * creates none.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Environment;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.TimeTravel
{
    public class SkyVFXholder : GameObject
    {
        [Tunable, TunableComment("Vfx name for the sky effect for Rainbow Wonderland. Empty string means no vfx in that world.")]
        public static string kUtopiaSkyVFX = "ep11Rainbow_main";

        private VisualEffect mSkyEffect;
        private VisualEffect mSkyEffect2;

        public SkyVFXholder()
        {
        }

        protected override string DefineToString()
        {
            return "Sky VFX";
        }

        public override bool HandToolAllowUserPickup()
        {
            return false;
        }

        public override void OnStartup()
        {
            // Stays null outside the Rainbow state, so no main effect is created.
            string vfxName = null;
            Vector3 pos;
            CauseEffectWorldState worldState = CauseEffectService.GetInstance().GetCurrentCauseEffectWorldState();
            if (worldState == CauseEffectWorldState.Rainbow)
            {
                vfxName = kUtopiaSkyVFX;
                mSkyEffect2 = VisualEffect.Create("ep11RainbowMap_main");
                // Placed at a fixed world position, unlike the main effect, which sits at the
                // origin.
                mSkyEffect2.SetPosAndOrient(new Vector3(668f, 44.5f, 701f), Vector3.UnitX, Vector3.UnitY);
                mSkyEffect2.Start();
            }
            // An empty tunable value skips only the main effect; the second effect has already
            // been started.
            if (!string.IsNullOrEmpty(vfxName))
            {
                mSkyEffect = VisualEffect.Create(vfxName);
                pos = new Vector3(0, 0, 0);
                mSkyEffect.SetPosAndOrient(pos, Vector3.UnitZ, Vector3.UnitY);
                mSkyEffect.Start();
            }
            OnCreation();
        }

        /// <summary>
        /// Each effect is hard-stopped, disposed and nulled, so a second call does nothing.
        /// </summary>
        public void StopVFX()
        {
            if (mSkyEffect != null)
            {
                mSkyEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mSkyEffect.Dispose();
                mSkyEffect = null;
            }
            if (mSkyEffect2 != null)
            {
                mSkyEffect2.Stop(VisualEffect.TransitionType.HardTransition);
                mSkyEffect2.Dispose();
                mSkyEffect2 = null;
            }
        }

        /// <summary>
        /// Stops the effects first so they are released before the object itself is disposed.
        /// </summary>
        public override void Dispose()
        {
            StopVFX();
            base.Dispose();
        }
    }
}
