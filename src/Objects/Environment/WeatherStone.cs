using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Environment
{
	/// <summary>
	/// The town's weather stone. Live mode asks for it each time it starts (Responder.TrySpawnWeatherStone): it comes
	/// only with seasons, one to a town, and each sim's map shows it.
	/// </summary>
	public class WeatherStone : GameObject, IWeatherStone
	{
		public static void TrySpawnWeatherStone()
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP8) || !SeasonsManager.Enabled || Queries.CountObjects<WeatherStone>() > 0)
			{
				return;
			}
			Lot lot = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			if (lot == null)
			{
				return;
			}
			GlobalFunctions.CreateObject("WeatherStone", lot.Position);
			Sim sim = Sims3.Gameplay.Core.PlumbBob.SelectedActor;
			if (sim != null)
			{
				sim.ShowTNSIfSelectable(TNSNames.WeatherStoneAppearTNS, sim);
			}
		}

		public void AddMapTagToSim(Sim sim, MapTagManager manager)
		{
			manager.AddTag(this);
		}

		public MapTag CreateMapTag(Sim simOwner)
		{
			return new WeatherStoneMapTag(this, simOwner);
		}

		public class WeatherStoneMapTag : MapTag
		{
			protected WeatherStoneMapTag()
			{
			}

			public WeatherStoneMapTag(GameObject target, Sim owner) : base(target, owner)
			{
			}

			public override string HoverText
			{
				get { return Localization.LocalizeString("Gameplay/Objects/Environment/WeatherStone:WeatherStone"); }
			}
		}
	}
}
