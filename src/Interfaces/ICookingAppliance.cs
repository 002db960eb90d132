/*
 * Read-only tuning for an appliance used in cooking. It gives failure and fire chances, bonus food
 * points, food and skill multipliers, whether it can burn or catch fire, and the minutes until
 * each happens. It also has a call to stop cooking.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICookingAppliance : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		float ChanceOfRandomFireAfterFailure
		{
			get;
		}

		float ChanceOfRandomFailureMultiplier
		{
			get;
		}

		int ApplianceBonusFoodPoints
		{
			get;
		}

		float ApplianceFoodPointMultiplier
		{
			get;
		}

		float ApplianceCookingSkillMultiplier
		{
			get;
		}

		bool CanCatchFire
		{
			get;
		}

		bool CanBurn
		{
			get;
		}

		float MinutesUntilBurning
		{
			get;
		}

		float MinutesUntilFire
		{
			get;
		}

		void StopCooking();
	}
}
