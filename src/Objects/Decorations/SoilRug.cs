/*
 * A placeable decoration that adds its interaction proxy at startup and sets what the hand tool
 * may do with it. It rejects every intersection test. It lets only flora, or soil that already
 * holds a plant definition, into its slots, and for those it waives the slot placement flags. It
 * always reports that it can be packed for moving.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Decorations
{
	public class SoilRug : GameObject, ITerrainMimic, INotHauntable, ISoilRug, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		public SoilRug()
		{
		}
		public override void OnStartup()
		{
			AddInteraction(SoilRugInteractionProxy.Singleton);
		}
		public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			return false;
		}
		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			if (objectToPlaceInSlot is IFlora)
			{
				checks.IgnoreSlotPlacementFlags = true;
				return true;
			}
			bool result;
			// Soil is accepted only once something is planted in it; empty soil falls through to a
			// refusal like any other object.
			if (objectToPlaceInSlot is Soil)
			{
				Soil s = objectToPlaceInSlot as Soil;
				if (s.GetPlantDef() != null)
				{
					checks.IgnoreSlotPlacementFlags = true;
					result = true;
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}
		public override bool PackForMovingOverride()
		{
			return true;
		}
	}
}
