/*
 * Interaction menu kinds numbered 0 to 3; Normal is the default value.
 */
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Core
{
	public enum InteractionMenuTypes
	{
		Normal,
		Debug,
		Inventory,
		ObjectSelect
	}
}
