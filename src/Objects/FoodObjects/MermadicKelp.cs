/*
 * Implements kelp that sims eat, with a good or bad variant chosen at creation through init
 * parameters and switchable by a debug interaction. The variant sets both the object's material
 * and a looping visual effect. The effect runs while the kelp is outside an inventory and is torn
 * down when it enters one or is disposed. Eating first puts the kelp into the sim's inventory,
 * then takes it back out and plays an animation whose outcome depends on the variant and the sim.
 * Bad kelp causes nausea, occult and similar sims lose negative buffs, and other sims become
 * mermaids once their outfits are built.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class MermadicKelp : GameObject
	{
		/// <summary>
		/// Carries the variant from MakeMermadicKelp to OnCreation, which reads it back by object
		/// id.
		/// </summary>
		public class MermadicKelpInitParameters : Simulator.ObjectInitParameters
		{
			public bool IsBadKelp;

			private MermadicKelpInitParameters()
			{
			}

			public MermadicKelpInitParameters(bool isBadKelp)
			{
				this.IsBadKelp = isBadKelp;
			}
		}

		private class MermadicKelpItemComponent : ItemComponent
		{
			public MermadicKelpItemComponent()
			{
			}

			public MermadicKelpItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories)
			{
			}

			/// <summary>
			/// Stored kelp shows no effect. The effect is restarted on removal unless the removal
			/// comes from disposal, where Dispose has already stopped it.
			/// </summary>
			protected override void OnAddToInventory(Inventory inventory)
			{
				base.OnAddToInventory(inventory);
				MermadicKelp mermadicKelp = this.Owner as MermadicKelp;
				if (mermadicKelp != null)
				{
					mermadicKelp.TurnOffEffects();
				}
			}

			public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
			{
				if (!bFromDispose)
				{
					MermadicKelp mermadicKelp = this.Owner as MermadicKelp;
					if (mermadicKelp != null)
					{
						mermadicKelp.TurnOnEffects();
					}
				}
				base.OnRemoveFromInventory(inventory, bFromDispose);
			}
		}

		private sealed class EatMermadicKelp : Interaction<Sim, MermadicKelp>
		{
			private sealed class Definition : InteractionDefinition<Sim, MermadicKelp, MermadicKelp.EatMermadicKelp>
			{
				protected override bool Test(Sim a, MermadicKelp target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Mermaids get a greyed-out tooltip, pregnant sims see nothing, and scuba
					// divers are greyed out with an underwater tooltip.
					if (a.SimDescription.IsMermaid)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(MermadicKelp.LocalizeString("MermaidCantEat", new object[0]));
						return false;
					}
					if (a.SimDescription.IsPregnant)
					{
						return false;
					}
					if (a.Posture is ScubaDiving)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltip/MermadicKelp:Underwater", new object[0]));
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Upper bound on the loop lifetime spent waiting for mermaid outfits before the loop
			/// is cancelled by script.
			/// </summary>
			private const float kAddOutfitTimeOut = 360f;

			public static readonly InteractionDefinition Singleton = new MermadicKelp.EatMermadicKelp.Definition();

			private bool mOutfitIsReady;

			protected override bool Run()
			{
				// Eating from the world goes through the inventory: the kelp is put away first,
				// and RunFromInventory takes it back out.
				if (base.Target.InUse)
				{
					return false;
				}
				InteractionInstance interactionInstance = InteractionUtil.CreateInstance(base.GetInteractionParameters(), PutInInventory.Singleton, base.Target);
				return interactionInstance.RunInteraction() && this.RunFromInventory();
			}

			protected override bool RunFromInventory()
			{
				// A failed removal ends the interaction before StandardEntry, so Cleanup won't
				// destroy the kelp.
				if (!this.Actor.Inventory.TryToRemove(base.Target))
				{
					this.Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
					return false;
				}
				base.StandardEntry();
				this.Actor.LookAtManager.DisableLookAts();
				base.EnterStateMachine("MermadicKelp", "Enter", new string[]
				{
					"x"
				});
				base.SetActor("kelp", base.Target);
				// Events 200 and 201 show and hide the kelp model during the animation; each
				// handler fires once.
				base.AddOneShotScriptEventHandler(200u, new SacsEventHandler(this.AnimationCallback));
				base.AddOneShotScriptEventHandler(201u, new SacsEventHandler(this.AnimationCallback));
				this.BeginCommodityUpdates();
				this.EatKelp();
				base.AnimateSim("Exit");
				this.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}

			private void EatKelp()
			{
				SimDescription simDescription = this.Actor.SimDescription;
				// The checks run in order and the first match wins, so bad kelp nauseates any
				// eater, even an occult one.
				if (base.Target.mIsBadKelp)
				{
					base.AnimateSim("Eat Bad");
					this.Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromMermadicKelp);
					return;
				}
				// Sims with an occult type, ghosts, aliens, zombies, Bonehilda, transformed sims
				// and BotFan sims don't transform. Instead they lose negative buffs and get a
				// notification.
				if (simDescription.OccultManager.HasAnyOccultType() || this.Actor.IsGhostOrHasGhostBuff || simDescription.IsAlien || simDescription.IsZombie || simDescription.IsBonehilda || this.Actor.DoesSimHaveTransformationBuff() || this.Actor.TraitManager.HasElement(TraitNames.BotFan))
				{
					base.AnimateSim("Eat Good");
					this.Actor.BuffManager.RemoveNegativeBuffs(true);
					this.Actor.ShowTNSIfSelectable(TNSNames.OccultEatMermaidicKelp, this.Actor, null, new object[]
					{
						this.Actor
					});
					return;
				}
				// On the transformation path the kelp is made visible, event 100 hides it again,
				// and the player can no longer cancel.
				base.Target.FadeIn(false, 0f);
				base.Target.SetHiddenFlags(HiddenFlags.Nothing);
				base.Target.AddToWorld();
				base.AddOneShotScriptEventHandler(100u, new SacsEventHandler(this.AnimationCallback));
				base.AnimateSim("Loop Transform");
				this.CancellableByPlayer = false;
				this.mOutfitIsReady = false;
				// If adding the occult type fails, the outfit wait and outfit switch are skipped,
				// and the interaction still exits normally.
				bool flag = simDescription.OccultManager.AddOccultType(OccultTypes.Mermaid, false, false, false);
				if (flag)
				{
					OccultMermaid.AddOutfits(simDescription, new CASUtils.SwapReadyCallback(this.OnAddOutfitComplete));
					// Waits until OnAddOutfitComplete sets mOutfitIsReady or the 360 limit cancels
					// by script; the outfit switch then runs in either case.
					base.DoLoop(ExitReason.Finished | ExitReason.CanceledByScript, new InteractionInstance.InsideLoopFunction(this.LoopForOutfit), this.mCurrentStateMachine);
					this.Actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, this.Actor.CurrentOutfitCategory, true);
				}
			}

			private void LoopForOutfit(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// Checked on each loop pass; both exit reasons may be added on the same pass.
				if (loopData.mLifeTime > 360f)
				{
					this.Actor.AddExitReason(ExitReason.CanceledByScript);
				}
				if (this.mOutfitIsReady)
				{
					this.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			private void OnAddOutfitComplete()
			{
				// Called when outfit creation finishes. It adds the exit reason directly and also
				// sets the flag that LoopForOutfit polls.
				this.Actor.AddExitReason(ExitReason.Finished);
				this.mOutfitIsReady = true;
			}

			public void AnimationCallback(StateMachineClient sender, IEvent evt)
			{
				switch (evt.EventId)
				{
				case 100u:
				case 201u:
					base.Target.FadeOut(false, false, 0f);
					base.Target.SetHiddenFlags(HiddenFlags.Model);
					return;
				case 200u:
					base.Target.FadeIn(false, 0f);
					base.Target.SetHiddenFlags(HiddenFlags.Nothing);
					base.Target.AddToWorld();
					return;
				default:
					return;
				}
			}

			public override void Cleanup()
			{
				// The kelp is destroyed only if eating actually began; otherwise it stays where it
				// was, such as in the inventory.
				if (base.StandardEntryCalled)
				{
					base.DestroyObject(base.Target);
					this.Actor.LookAtManager.EnableLookAts();
				}
				base.Cleanup();
			}
		}

		private sealed class DEBUGToggleKelpType : ImmediateInteraction<Sim, MermadicKelp>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, MermadicKelp, MermadicKelp.DEBUGToggleKelpType>
			{
				protected override string GetInteractionName(Sim a, MermadicKelp target, InteractionObjectPair interaction)
				{
					return MermadicKelp.LocalizeString(target.mIsBadKelp ? "DebugMakeGoodKelp" : "DebugMakeBadKelp", new object[0]);
				}

				protected override bool Test(Sim a, MermadicKelp target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new MermadicKelp.DEBUGToggleKelpType.Definition();

			protected override bool Run()
			{
				// SetKelpType ignores the request while the kelp is in use, so this toggle can do
				// nothing.
				base.Target.SetKelpType(!base.Target.mIsBadKelp);
				return true;
			}
		}

		private static readonly string sLocalizationKey = "Gameplay/Objects/FoodObjects/MermadicKelp:";

		private static readonly string kGoodKelpFXName = "ep10KelpMagical";

		private static readonly string kBadKelpFXName = "ep10KelpRotten";

		private static readonly string kGoodKelpMaterialName = "kelpMermadic";

		private static readonly string kBadKelpMaterialNName = "kelpSpoiled";

		private bool mIsBadKelp;

		private VisualEffect mVfx;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(MermadicKelp.sLocalizationKey + name, parameters);
		}

		public override void OnCreation()
		{
			base.OnCreation();
			// Objects created without these parameters keep the good variant, and no material is
			// set here.
			MermadicKelp.MermadicKelpInitParameters mermadicKelpInitParameters = Simulator.GetObjectInitParameters(base.ObjectId) as MermadicKelp.MermadicKelpInitParameters;
			if (mermadicKelpInitParameters != null)
			{
				this.mIsBadKelp = mermadicKelpInitParameters.IsBadKelp;
				this.SetMaterial(this.mIsBadKelp ? MermadicKelp.kBadKelpMaterialNName : MermadicKelp.kGoodKelpMaterialName);
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			base.AddComponent<MermadicKelp.MermadicKelpItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			base.AddInteraction(PutInInventory.Singleton);
			base.AddInteraction(MermadicKelp.EatMermadicKelp.Singleton);
			base.AddInventoryInteraction(MermadicKelp.EatMermadicKelp.Singleton);
			// Effects start here; TurnOnEffects does nothing if one already exists.
			this.TurnOnEffects();
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(MermadicKelp.DEBUGToggleKelpType.Singleton);
		}

		public override void Dispose()
		{
			this.TurnOffEffects();
			base.Dispose();
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// Stopping and then restarting rebuilds the effect from the current mIsBadKelp value.
			this.TurnOffEffects();
			this.TurnOnEffects();
			return result;
		}

		public static IGameObject MakeMermadicKelp(bool isBadKelp)
		{
			MermadicKelp.MermadicKelpInitParameters mermadicKelpInitParameters = new MermadicKelp.MermadicKelpInitParameters(isBadKelp);
			// Created out of the world, with the variant passed through init parameters.
			IGameObject result = GlobalFunctions.CreateObjectOutOfWorld("MermaidicKelp", ProductVersion.EP10, null, mermadicKelpInitParameters);
			return result;
		}

		private void TurnOnEffects()
		{
			// The null check keeps at most one effect per kelp. The effect is chosen by variant
			// and attached to a fixed slot.
			if (this.mVfx == null)
			{
				this.mVfx = VisualEffect.Create(this.mIsBadKelp ? MermadicKelp.kBadKelpFXName : MermadicKelp.kGoodKelpFXName);
				this.mVfx.ParentTo(this, (Slot)831137836u);
				this.mVfx.Start();
			}
		}

		public void TurnOffEffects()
		{
			if (this.mVfx != null)
			{
				this.mVfx.Stop();
				this.mVfx.Dispose();
				this.mVfx = null;
			}
		}

		/// <summary>
		/// Effects are stopped before the flag changes and restarted after it, so the running
		/// effect matches the new variant.
		/// </summary>
		private void SetKelpType(bool isBadKelp)
		{
			if (!this.InUse)
			{
				this.TurnOffEffects();
				this.mIsBadKelp = isBadKelp;
				this.SetMaterial(this.mIsBadKelp ? MermadicKelp.kBadKelpMaterialNName : MermadicKelp.kGoodKelpMaterialName);
				this.TurnOnEffects();
			}
		}
	}
}
