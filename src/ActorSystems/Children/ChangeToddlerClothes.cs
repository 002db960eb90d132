/*
 * Changes a carried toddler's outfit, either to one the player picked or to one the game chooses
 * for a reason such as cold weather. The definition offers it on toddlers only. When autonomous,
 * it also requires cold weather outdoors with the toddler not already in outerwear. Run first
 * calls StartBuildingOutfit, which resolves an outfit key and starts a SwitchOutfitHelper before
 * any animation. Run then waits on that helper, ties it to the carrying posture's state machine
 * and plays the carried-child animation. Cleanup disposes the helper whether or not Run finished.
 */
using System.Collections.Generic;
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class ChangeToddlerClothes : SocialInteraction
	{
		[Tunable, TunableComment("Range: 0+ Description: The world weather temperature below which the ChangeToddlerClothes will start testing true if a toddler is outside.")]
		public static float kTemperatureToSwitchToddlerToOuterwear = 55f;
		private const string sLocalizationKey = "Gameplay/Objects/ShelvesStorage/Dresser/ChangeClothes";
		public static readonly InteractionDefinition Singleton = new ChangeToddlerClothesDefinition();
		private static string LocalizeString(string name, params object[] parameters)
		{
			// Builds the key as the dresser prefix plus ":" plus the given name, e.g.
			// "SingedTooltip".
			return Localization.LocalizeString("Gameplay/Objects/ShelvesStorage/Dresser/ChangeClothes:" + name, parameters);
		}
		protected override bool Run()
		{
			if (base.Autonomous)
			{
				// The autonomous test only passes when it is cold outside, so the cold-weather
				// reason is assumed for every autonomous run.
				Reason = Sim.ClothesChangeReason.TemperatureTooCold;
			}
			// True ends the run successfully with no animation, because no outfit change is
			// needed. False ends it as failed, because the player's pick was invalid. Continue
			// goes on to the animated change.
			switch (StartBuildingOutfit())
			{
			case ChildUtils.Return.True:
				return true;
			case ChildUtils.Return.False:
				return false;
			default:
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "ChangeClothes"))
				{
					return false;
				}
				base.BeginCommodityUpdates();
				// Blocks until the helper started in StartBuildingOutfit is ready, so the
				// animation never plays while the outfit is still being built.
				this.mSwitchOutfitHelper.Wait(true);
				// Hooks the helper to script events from the carrying posture's state machine,
				// which plays the animation on the next line.
				this.mSwitchOutfitHelper.AddScriptEventHandler(base.Actor.Posture.CurrentStateMachine);
				base.Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("ChangeDiaper");
				if (this.Reason == Sim.ClothesChangeReason.UserRequest)
				{
					// Only player-picked changes are marked. Autonomous and reason-driven changes
					// leave no such mark.
					base.Target.MarkUserDirectedClothingChange();
				}
				base.EndCommodityUpdates(true);
				this.NotifyHudSimChanged();
				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
		private void NotifyHudSimChanged()
		{
			// Uses an `as` cast, so the call below depends on the responder's HudModel really
			// being a HudModel.
			HudModel hudModel = Sims3.UI.Responder.Instance.HudModel as HudModel;
			hudModel.NotifySimChanged(base.Target.ObjectId);
		}
		public ChildUtils.Return StartBuildingOutfit()
		{
			// A helper that already exists means the outfit was resolved on an earlier call. It is
			// reused rather than rebuilt.
			if (this.mSwitchOutfitHelper != null)
			{
				return ChildUtils.Return.Continue;
			}
			ResourceKey key = ResourceKey.kInvalidResourceKey;
			if (this.Reason != Sim.ClothesChangeReason.UserRequest)
			{
				OutfitCategories categories;
				// False from the Sim means no change is needed for this reason. That maps to
				// Return.True, so Run succeeds without doing anything.
				if (!base.Target.GetOutfitForClothingChange(this.Reason, out categories))
				{
					return ChildUtils.Return.True;
				}
				int ourfitIndex;
				// May change `categories` and supplies the index. The pair then selects the outfit
				// from the toddler's SimDescription.
				base.Target.GetCategoryAndIndexToUse(this.Reason, ref categories, out ourfitIndex);
				SimOutfit outfit = base.Target.SimDescription.GetOutfit(categories, ourfitIndex);
				key = outfit.Key;
			}
			else
			{
				// A player-directed change needs exactly one picker selection. A null list, zero
				// picks or two or more picks all fail.
				if (base.SelectedObjects == null || base.SelectedObjects.Count != 1)
				{
					return ChildUtils.Return.False;
				}
				// The picker filled by PopulatePieMenuPicker supplies outfit ResourceKeys, so the
				// single selection is cast back to one.
				key = (ResourceKey)base.SelectedObjects[0];
			}
			this.mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(base.Target, key);
			// Starts building the outfit now, so the work overlaps the caregiver's approach before
			// Run waits on it.
			this.mSwitchOutfitHelper.Start();
			return ChildUtils.Return.Continue;
		}
		public override void Cleanup()
		{
			// Disposing and nulling here keeps StartBuildingOutfit from reusing a dead helper if
			// the instance is run again.
			if (this.mSwitchOutfitHelper != null)
			{
				this.mSwitchOutfitHelper.Dispose();
				this.mSwitchOutfitHelper = null;
			}
			base.Cleanup();
		}
		/// <summary>
		/// Set by callers before Run. Any value other than UserRequest makes the game choose the
		/// outfit, and UserRequest reads the picker selection.
		/// </summary>
		public Sim.ClothesChangeReason Reason;
		private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
		private sealed class ChangeToddlerClothesDefinition : InteractionDefinition<Sim, Sim, ChangeToddlerClothes>
		{
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return OutfitUtils.GetChangeClothesInteractionName(target);
			}
			private static string SingedCallback()
			{
				return LocalizeString("SingedTooltip", new object[0]);
			}
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!target.SimDescription.Toddler)
				{
					return false;
				}
				if (isAutonomous)
				{
					bool flag = false;
					// Autonomy needs every one of these: the Seasons system enabled, the toddler
					// outdoors, a temperature at or below the tunable, and a current outfit other
					// than Outerwear.
					if ((SeasonsManager.Enabled && target.IsOutside && SeasonsManager.Temperature <= ChangeToddlerClothes.kTemperatureToSwitchToddlerToOuterwear) && (target.CurrentOutfitCategory != OutfitCategories.Outerwear))
					{
						flag = true;
					}
					if (!flag)
					{
						return false;
					}
				}
				return true;
			}
			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
			{
				// Rebuilds the parameters with the target passed as a Sim, then lets OutfitUtils
				// fill the outfit picker for that toddler.
				InteractionInstanceParameters parameters2 = new InteractionInstanceParameters(parameters.InteractionObjectPair, parameters.Target as Sim, parameters.Priority, parameters.Autonomous, parameters.CancellableByPlayer);
				OutfitUtils.PopulatePieMenuPickerWithOutfits(ref parameters2, out listObjs, out headers, out NumSelectableRows);
			}
		}
	}
}
