/*
 * Defines a buff with no behavior beyond the base buff. Its one tunable is a public static
 * duration, so code elsewhere can read it when it applies the buff.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.UI;
namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAntiTV : Buff
	{
		[Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of minutes this buff lasts for when an Anti-TV Sim walks by a TV that is on.")]
		public static float kDurationWhenWalkingBy = 45.0f;

        public BuffAntiTV(Buff.BuffData info)
            : base(info)
        {
        }
	}
}
