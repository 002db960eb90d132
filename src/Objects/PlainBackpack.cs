/*
 * A Backpack whose only override is the prop backpack name it reports.
 */
namespace Sims3.Gameplay.Objects
{
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.UI;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.RouteDestinations;

	public class PlainBackpack : Backpack
	{
		/// <summary>
		/// Fixed value, so every instance reports the same name.
		/// </summary>
		public override string PropBackpackName
		{
			get
			{
				return "backpackCollege";
			}
		}
	}
}
