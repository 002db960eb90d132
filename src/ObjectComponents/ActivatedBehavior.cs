/*
 * Lists the behaviors that tomb object components bind callbacks to, stored as uint, together with
 * the bool callback type that handles a behavior for a Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.ObjectComponents
{
	public enum ActivatedBehavior : uint
	{
		None = 0u,
		Open = 1u,
		Close = 2u,
		Lock = 3u,
		Unlock = 4u,
		Hide = 5u,
		Unhide = 6u,
		Appear = 7u,
		Deactivate = 8u,
		/// <summary>
		/// Arm has a large explicit value, so Disarm is still 9, following Deactivate at 8.
		/// </summary>
		Arm = 146170676u,
		Disarm = 9u,
		SetToFire = 10u,
		ReleaseTombMummy = 11u,
		Disappear = 12u,
		UnfogRoom = 145381143u,
		SetToDormant = 145383345u,
		FireOnce = 145388899u,
		LightTurnOff = 145446884u,
		LightTurnOn = 145446888u,
		LightSetColorWhite = 145446893u,
		LightSetColorRed = 145446896u,
		LightSetColorGreen = 145446900u,
		LightSetColorBlue = 145446904u,
		LightSetColorMagenta = 145446908u,
		LightSetColorYellow = 145446916u,
		LightSetColorOrange = 145446912u,
		LightSetColorCyan = 145446919u,
		LightSetColorPurple = 145446925u,
		Reset = 146053545u,
		Toggle = 163341325u,
		/// <summary>
		/// In1 to In7 count up implicitly, so In3 is 146171255; each InN_Reset below is InN plus
		/// 32.
		/// </summary>
		In0 = 146171252u,
		In1,
		In2,
		In3,
		In4,
		In5,
		In6,
		In7,
		In0_Reset = 146171284u,
		In1_Reset,
		In2_Reset,
		In3_Reset,
		In4_Reset,
		In5_Reset,
		In6_Reset,
		In7_Reset,
		Tick = 146171540u
	}

	public delegate bool ActivatedBehaviorCallback(Sim sim);
}
