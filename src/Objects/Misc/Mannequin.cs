/*
 * Drives a sim-shaped display object that wears outfits and holds poses. Its base outfit key is
 * read from the object when it is created and saved with it; the outfit and the animation client
 * are marked not persistable. A uniform is shown by layering it over the base outfit, caching the
 * result and assigning it to the proxy object. Poses run through one state machine client, which
 * is replaced on each new pose and released on dispose or reset. Its only interaction forwards to
 * the proxy interactions of a shopping pedestal it is parented to.
 */
using System.Collections;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects.Misc
{
	public class Mannequin : GameObject
	{
		private ResourceKey mBaseOutfitKey;
		[Persistable(false)]
		private SimOutfit mBaseOutfit;
		[Persistable(false)]
		private StateMachineClient smc;
		public ResourceKey BaseOutfitKey
		{
			get
			{
				return mBaseOutfitKey;
			}
		}
		public Mannequin()
		{
		}
		public override void OnCreation()
		{
			base.OnCreation();
			this.mBaseOutfitKey = CASUtils.GetOutfitInGameObject(base.ObjectId);
			this.mBaseOutfit = new SimOutfit(this.mBaseOutfitKey);
		}
		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(GetProxyInteraction.Singleton);
		}
		public override void OnLoad()
		{
			// Only the key is persisted, so the outfit object is recreated from it on each load.
			this.mBaseOutfit = new SimOutfit(this.mBaseOutfitKey);
		}
		public void ApplyUniform(SimOutfit uniform)
		{
			CASLogic cASLogic = CASLogic.GetSingleton();
			cASLogic.IsEditingMannequin = true;
			SimOutfit simOutfit = new SimOutfit(this.mBaseOutfit.Key);
			SimBuilder simBuilder = new SimBuilder();
			simBuilder.UseCompression = true;
			simBuilder.Age = uniform.AgeGenderSpecies;
			OutfitUtils.SetAutomaticModifiers(simBuilder);
			// The base outfit is applied first and the uniform second, so the uniform's parts are
			// laid over it. The skin tone is then set to fixed values regardless of either outfit.
			OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
			OutfitUtils.SetOutfit(simBuilder, uniform, null, ulong.MaxValue);
			ResourceKey skinToneGUID = new ResourceKey(5388694181538607522uL, 55867754u, 0u);
			simBuilder.SkinTone = skinToneGUID;
			simBuilder.SkinToneIndex = 0.28f;
			ResourceKey key = simBuilder.CacheOutfit(string.Format("RebuiltMannequin_{0}_{1}", simBuilder.SkinToneIndex, simBuilder.SkinToneIndex));
			CASUtils.SetOutfitInGameObject(key, Proxy.ObjectId);
			cASLogic.IsEditingMannequin = false;
		}
		public static Mannequin CreateMannequin(GameObject parent, ResourceKey outfitKey)
		{
			Hashtable overrides = new Hashtable(4);
			overrides["simOutfitKey"] = outfitKey;
			overrides["scriptClass"] = "Sims3.Gameplay.Objects.Misc.Mannequin";
			overrides["animationRunsInRealtime"] = 1u;
			overrides["enableSimPoseProcessing"] = 1u;
			// The as cast yields null if the created object is not a Mannequin.
			Mannequin result = GlobalFunctions.CreateObjectWithOverrides("mannequinSim", ProductVersion.BaseGame, Vector3.Zero, 0, Vector3.UnitZ, overrides, null) as Mannequin;
			return result;
		}
		public void PlayPose(string pose, ProductVersion pVer, CASAgeGenderFlags casFlags)
		{
			// Any earlier client is disposed first, so each new pose replaces the previous one.
			if (this.smc != null)
			{
				this.smc.Dispose();
				this.smc = null;
			}
			if (this.ObjectId.IsValid)
			{
				this.smc = StateMachineClient.Acquire(this.ObjectId, "solo_generic", unchecked((AnimationPriority)(-2)), false);
				this.smc.SetParameter("AnimationName", pose, pVer);
				// Only the listed age flags are passed, so any other bits set in casFlags are
				// dropped.
				this.smc.SetParameter("x:Age", (CASAgeGenderFlags)(casFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)));
				this.smc.SetActor("x", this);
				this.smc.EnterState("x", "Enter");
				this.smc.RequestState(false, "x", "Play Animation");
				this.smc.RequestState(false, "x", "Exit");
			}
		}
		/// <summary>
		/// Replays the last pose on the existing client. With no client, it plays nothing and
		/// returns false.
		/// </summary>
		public bool RefreshPose()
		{
			if (this.smc != null)
			{
				this.smc.SetActor("x", this);
				this.smc.EnterState("x", "Enter");
				this.smc.RequestState(false, "x", "Play Animation");
				this.smc.RequestState(false, "x", "Exit");
				return true;
			}
			return false;
		}
		public override void Dispose()
		{
			this.CleanUp();
			base.Dispose();
		}
		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			this.CleanUp();
			base.DoReset(resetInformation);
		}
		public void CleanUp()
		{
			if (this.smc != null)
			{
				this.smc.Dispose();
				this.smc = null;
			}
		}
		private class GetProxyInteraction : Interaction<Sim, Mannequin>
		{
			public static readonly InteractionDefinition Singleton = new Mannequin.GetProxyInteraction.Definition();
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Mannequin, Mannequin.GetProxyInteraction>
			{
				protected override bool Test(Sim actor, Mannequin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Mannequin target, List<InteractionObjectPair> results)
				{
					// Test always passes, but a mannequin not parented to a shopping pedestal adds
					// no proxy interactions.
					IShoppingPedestal shoppingPedestal = target.Parent as IShoppingPedestal;
					if (shoppingPedestal != null)
					{
						results.AddRange(shoppingPedestal.GetProxyInteractions(actor, shoppingPedestal));
					}
				}
			}
		}
	}
}
