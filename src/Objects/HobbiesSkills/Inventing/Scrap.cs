/*
 * Models a pile of inventing scrap whose unit count drives its geometry, tooltip and cost. A pile
 * created with ScrapInitParameters takes its count in OnCreation. When a pile is added to an
 * inventory, the add event credits the owning Sim's Inventing skill, unless the pile is already
 * counted, and splits a multi-unit pile into single units stacked in that inventory.
 * PostLoadWorldFixup removes piles that are stranded or held by owners that no longer exist.
 * Export and import carry the count, and Frankenstein Sims can eat scrap.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;

#endregion

namespace Sims3.Gameplay.Objects.HobbiesSkills.Inventing
{
	/// <summary>
	/// Carries a unit count from CreateObjectOutOfWorld into Scrap.OnCreation.
	/// </summary>
	public class ScrapInitParameters : Simulator.ObjectInitParameters
	{
		public int NumScraps;

		public ScrapInitParameters()
		{
		}

		public ScrapInitParameters(int numScraps)
		{
			NumScraps = numScraps;
		}
	}
}

namespace Sims3.Gameplay.Objects.HobbiesSkills.Inventing
{

	public class Scrap : GameObject, ISuctionable, IDestroyOnMagicalCleanup
	{
		/// <summary>
		/// Defaults to 1, so a pile created without ScrapInitParameters is one unit.
		/// </summary>
		private int mNumScraps = 1;
		/// <summary>
		/// Drops the first six characters of the full type name and turns dots into slashes, giving
		/// "Gameplay/Objects/HobbiesSkills/Inventing/Scrap" as the key prefix.
		/// </summary>
		private static readonly string sLocalizationKey = typeof(Scrap).FullName.Substring(6).Replace('.', '/');
		/// <summary>
		/// Indexed by UpdateGeoState: 0 below the medium threshold, 1 from the medium threshold, 2
		/// from the large threshold.
		/// </summary>
		private static readonly string[] kScrapGeoStates = new string[] { "pileSmall", "pileMedium", "pileLarge" };

		[TunableComment("How many Simoleons a single unit of scrap is worth")]
		[Tunable]
		public static int kScrapUnitValue = 10;

		[Tunable]
		[TunableComment("How many units of scrap to use the Medium sized scrap model")]
		public static int kNumScrapForMedModel = 3;

		[TunableComment("How many units of scrap to use the Large sized scrap model")]
		[Tunable]
		public static int kNumScrapForLargeModel = 5;

		private const uint kExportGuidNumScraps = 160161853;

		/// <summary>
		/// Whether this pile has already been credited to a Sim's Inventing skill. It is set true
		/// after every inventory add, and CreateAndAddToInventory presets it to skip the credit.
		/// </summary>
		public bool HasBeenCounted;

		/// <summary>
		/// The setter refreshes the geometry so the model follows the count. ImportContent writes
		/// the field directly and refreshes the geometry itself.
		/// </summary>
		public int NumScraps
		{
			set
			{
				mNumScraps = value;
				UpdateGeoState();
			}
			get
			{
				return mNumScraps;
			}
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public Scrap()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();

			if (Simulator.GetObjectInitParameters(ObjectId) is ScrapInitParameters)
			{
				NumScraps = (Simulator.GetObjectInitParameters(ObjectId) as ScrapInitParameters).NumScraps;
			}
		}

		public override void OnStartup()
		{
			// The inventory-add hook must be in place for the pile splitting and skill credit to
			// happen.
			AddComponent<ItemComponent>(new object[] { new List<Type> { typeof(Sim), typeof(IInventionWorkbench) } });
			ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(ItemComp_OnAddToInventoryEvent);

			AddInteraction(PickupScrap.PickupScrapSingleton);
			AddInteraction(EatScrap.Singleton);
			AddInventoryInteraction(EatScrap.Singleton);

			UpdateGeoState();
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(DEBUG_SetNumScraps.Singleton);
		}

		/// <summary>
		/// Piles outside any owned inventory are destroyed only if their position is invalid, out
		/// of world or zero. Piles in the shared family inventory are kept. When an owner's object
		/// id is no longer valid, the pile and that owner are marked; later piles of a marked owner
		/// are marked without rechecking. All piles are destroyed first, then the owners.
		/// </summary>
		public static void PostLoadWorldFixup()
		{
			List<Scrap> list = new List<Scrap>();
			List<IGameObject> list2 = new List<IGameObject>();
			List<Scrap> objects = new List<Scrap>(Queries.GetObjects<Scrap>());

			foreach (Scrap scrap in objects)
			{
				if ((scrap.ItemComp == null) || (scrap.ItemComp.InventoryParent == null) || (scrap.ItemComp.InventoryParent.Owner == null))
				{
					if ((scrap.Position == Vector3.Invalid) || (scrap.Position == Vector3.OutOfWorld) || (scrap.Position == Vector3.Zero))
					{
						list.Add(scrap);
					}
					continue;
				}
				IGameObject owner = scrap.ItemComp.InventoryParent.Owner;
				if (owner is SharedFamilyInventory) { continue; }
				if (list2.Contains(owner))
				{
					list.Add(scrap);
					continue;
				}
				if (!Sims3.SimIFace.Objects.IsValid(owner.ObjectId))
				{
					list.Add(scrap);
					list2.Add(owner);
				}
			}

			foreach (Scrap scrap2 in list)
			{
				scrap2.Destroy();
			}
			foreach (IGameObject gameObject in list2)
			{
				gameObject.Destroy();
			}
		}


		/// <summary>
		/// Example: a 4-unit pile added to a Sim credits the skill once, creates three single piles
		/// and stacks them, then drops the original to 1, leaving four single units. If the stack
		/// add fails, the three are destroyed and one unit remains. The shared family inventory
		/// keeps the pile whole.
		/// </summary>
		private void ItemComp_OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
		{
			Scrap scrap = objAdded as Scrap;
			Sim sim = inventory.Owner as Sim;

			// Add to skill progress.
			if (!scrap.HasBeenCounted && sim != null)
			{
				InventingSkill skill = sim.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
				if (skill != null)
				{
					skill.RegisterScrapCollected(1);
				}
			}

			if ((scrap.NumScraps > 1) && !(inventory.Owner is SharedFamilyInventory))
			{
				List<IGameObject> list = new List<IGameObject>();
				for (int i = 0; i < (scrap.NumScraps - 1); i++)
				{
					// New units copy the original's counted flag, which is read before it is set
					// true at the end.
					IGameObject item3 = GlobalFunctions.CreateObjectOutOfWorld("scrapPile", ProductVersion.EP2, null, null);
					(item3 as Scrap).HasBeenCounted = scrap.HasBeenCounted;
					list.Add(item3);
				}

				if (!inventory.TryToAddStack(list))
				{
					foreach (IGameObject item2 in list)
					{
						item2.Destroy();
					}
				}

				scrap.NumScraps = 1;
			}

			scrap.HasBeenCounted = true;
		}


		/// <summary>
		/// Example with the default thresholds of 3 and 5: 1 or 2 units show small, 3 or 4 show
		/// medium, and 5 or more show large.
		/// </summary>
		private void UpdateGeoState()
		{
			if (NumScraps >= kNumScrapForLargeModel)
			{
				SetGeometryState(kScrapGeoStates[2]);
			}
			else if (NumScraps >= kNumScrapForMedModel)
			{
				SetGeometryState(kScrapGeoStates[1]);
			}
			else
			{
				SetGeometryState(kScrapGeoStates[0]);
			}
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			string name = (NumScraps > 1) ? LocalizeString("ToolTipManyUnits", new object[] { NumScraps }) : LocalizeString("ToolTipOneUnit", new object[] { NumScraps });
			return new SimpleTextTooltip(name);
		}

		public override int Cost
		{
			get
			{
				// Example: 4 units at the default 10 each cost 40.
				return (NumScraps * kScrapUnitValue);
			}
		}

		public bool OnSuctioned(Sim actor, bool isOutOfControl)
		{
			return true;
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		/// <summary>
		/// Any scrap stacks with any other scrap, whatever their counts.
		/// </summary>
		public override bool StacksWith(IGameObject other)
		{
			return (other is Scrap);
		}

		/// <summary>
		/// Reuses PutInInventory's Run and Cleanup, but its Test skips the household and
		/// performance checks and keeps only the ItemComp location and hand-tool pickup rules.
		/// </summary>
		public class PickupScrap : PutInInventory
		{
			public PickupScrap() { }
			public static readonly PickupScrapDefinition PickupScrapSingleton = new PickupScrapDefinition();

			public class PickupScrapDefinition : InteractionDefinition<Sim, Scrap, PickupScrap>
			{
				protected override bool Test(Sim Actor, Scrap Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (Target.ItemComp != null)
					{
						if ((Target.ItemComp.InventoryParent == null) || (Target.ItemComp.InventoryParent.Owner == Actor))
						{
							return Target.HandToolAllowUserPickup();
						}
					}
					return false;
				}

				protected override string GetInteractionName(Sim actor, Scrap target, InteractionObjectPair iop)
				{
					// The label changes from collect to pick up once the pile has been counted.
					if (target.HasBeenCounted)
					{
						return LocalizeString("PickupScrap");
					}
					else
					{
						return LocalizeString("CollectScrap");
					}
				}
			}
		}

		private sealed class EatScrap : Interaction<Sim, Scrap>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			private bool mDestroyScrap;

			protected override bool Run()
			{
				// From the world, eating first runs a pickup and then pushes this interaction as a
				// continuation; the result is false if either step fails.
				InteractionInstance item = PickupScrap.PickupScrapSingleton.CreateInstance(Target, Actor, GetPriority(), false, CancellableByPlayer);
				return (item.RunInteraction() && Actor.InteractionQueue.PushAsContinuation(this, false));
			}

			protected override bool RunFromInventory()
			{
				// Fails when the scrap cannot be marked in use in the actor's inventory.
				bool returnValue = Actor.Inventory.SetInUse(Target);

				if (returnValue == false)
				{
					return false;
				}

				EnterStateMachine("FrankensteinEatScrap", "Enter", "x");
				BeginCommodityUpdates();
				AnimateSim("Eat");

				// Grants the Meal buff using the great-meal threshold and duration tuning, with an
				// origin of eating scrap.
				Actor.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.Meal, Sims3.Gameplay.Skills.Cooking.GreatMealBuffTuning.kBuffThreshold, Sims3.Gameplay.Skills.Cooking.GreatMealBuffTuning.kBuffDuration, Origin.FromEatingScrap);

				EndCommodityUpdates(true);
				AnimateSim("Exit");

				// Destruction waits for Cleanup, which runs base cleanup first.
				mDestroyScrap = true;

				return true;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				if (mDestroyScrap)
				{
					Target.Destroy();
				}
			}

			protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
			{
				// The only accepted inventory change is into the actor's own inventory.
				return (newInventory == Actor.Inventory);
			}

			private sealed class Definition : InteractionDefinition<Sim, Scrap, EatScrap>
			{
				protected override bool Test(Sim a, Scrap target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.SimDescription.IsFrankenstein;
				}
			}
		}

		/// <summary>
		/// Returns true only when a pile of amount units is created and added to obj's inventory;
		/// otherwise any created object is destroyed and false is returned. Passing false for
		/// countTowardsNumCollected presets HasBeenCounted, so the add event skips the skill
		/// credit.
		/// </summary>
		public static bool CreateAndAddToInventory(GameObject obj, int amount, bool countTowardsNumCollected)
		{
			if ((obj != null) && (obj.Inventory != null))
			{
				ScrapInitParameters initParams = new ScrapInitParameters(amount);
				IGameObject result = GlobalFunctions.CreateObjectOutOfWorld("scrapPile", ProductVersion.EP2, null, initParams);
				Scrap scrapPile = result as Scrap;
				if (scrapPile != null)
				{
					scrapPile.HasBeenCounted = !countTowardsNumCollected;
					if (obj.Inventory.TryToAdd(scrapPile))
					{
						return true;
					}

					scrapPile.Destroy();
				}
				else if (result != null)
				{
					result.Destroy();
				}
			}
			return false;
		}

		private sealed class DEBUG_SetNumScraps : ImmediateInteraction<Sim, Scrap>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Scrap, DEBUG_SetNumScraps>
			{
				protected override string GetInteractionName(Sim a, Scrap target, InteractionObjectPair interaction)
				{
					return LocalizeString("SetNumScraps");
				}

				protected override bool Test(Sim a, Scrap target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				string s = StringInputDialog.Show(LocalizeString("SetNumScraps"), LocalizeString("SetNumScraps"), "1", true, false);
				int num = 1;
				// A failed parse leaves num at 0, so the clamp below turns any bad input into 1.
				// For example, "abc" or "-5" both give 1.
				Int32.TryParse(s, out num);
				Target.NumScraps = Math.Max(num, 1);
				return true;
			}
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool flag = base.ExportContent(resKeyTable, objIdTable, writer);
			// Written under the same key that ImportContent reads.
			writer.WriteInt32(kExportGuidNumScraps, NumScraps);
			return flag;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
			reader.ReadInt32(kExportGuidNumScraps, out mNumScraps, 1);
			UpdateGeoState();
			return flag;
		}

	}


}
