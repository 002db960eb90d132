/*
 * Gathers, tests and edits the interactions a game object offers to an actor, and copies script
 * data from originals to clones. The menu methods start from the object's stored pairs, or from
 * definitions supplied by overridable Add*Interactions hooks, and expand each pair for the actor
 * through BuildInteractions. They then append the actor's self-object interactions and any
 * opportunity interactions. The HasAny* checks walk the same kinds of sources but stop at the
 * first definition that passes its Test or supplies a greyed-out tooltip. Adding or removing a
 * pair keeps the stored list and the current commodity interaction map in step, and disabling is
 * delegated to an InteractionsDisabledComponent that is created on demand and removed once it
 * reports CanBeRemoved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
	{
		/// <summary>
		/// Copies script data from each original to the clone at the same index. Every original
		/// exports into its own child of one property stream, object ids are remapped from
		/// originals to clones, and each clone then imports from the matching child. Each clone
		/// reached by the import pass is added to exactly one of successfulClones or
		/// unsuccessfulClones. The result is false only when the counts differ or an exception
		/// escapes the outer try.
		/// </summary>
		private static bool CloneScriptDataList(List<IGameObject> originals, List<IGameObject> clones, List<IGameObject> successfulClones, List<IGameObject> unsuccessfulClones)
		{
			// Pairing is by index, so lists of different lengths are rejected before anything is
			// written.
			if (originals.Count != clones.Count)
			{
				return false;
			}
			ResKeyTable resKeyTable = new ResKeyTable();
			ObjectIdTable objectIdTable = new ObjectIdTable();
			MemoryStream memoryStream = new MemoryStream();
			PropertyStreamWriter propertyStreamWriter = new PropertyStreamWriter();
			PropertyStreamReader propertyStreamReader = new PropertyStreamReader();
			bool result = true;
			// Every original id is registered before any export, so data written for one original
			// can refer to another original in the same batch; those references are remapped to
			// clone ids further down.
			foreach (IGameObject current in originals)
			{
				objectIdTable.AddId(current.ObjectId);
			}
			try
			{
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				propertyStreamWriter.Open(binaryWriter);
				for (int i = 0; i < originals.Count; i++)
				{
					IGameObject gameObject = originals[i];
					// Child streams are keyed by list index, and the import pass looks up the data
					// for clones[k] by the same index.
					IPropertyStreamWriter child = propertyStreamWriter.CreateChild((uint)i);
					bool flag = false;
					try
					{
						// Objects marked IDoNotDuplicateOnClone count as exported without writing
						// anything; an exception from ExportContent is treated the same as
						// ExportContent returning false.
						flag = (gameObject is GameObject.IDoNotDuplicateOnClone || gameObject.ExportContent(resKeyTable, objectIdTable, child));
					}
					catch
					{
						flag = false;
					}
					if (flag)
					{
						// An export that succeeded but wrote no properties is cancelled like a
						// failure, but its id stays valid in the table.
						if (child.Count > 0)
						{
							propertyStreamWriter.CommitChild();
						}
						else
						{
							propertyStreamWriter.CancelChild((uint)i);
						}
					}
					else
					{
						propertyStreamWriter.CancelChild((uint)i);
						objectIdTable.InvalidateId(gameObject.ObjectId);
					}
				}
				propertyStreamWriter.Close();
				// Snapshot of the ids still in the table; every id not remapped to a clone below
				// is invalidated afterwards. For example, with originals A and B where only A
				// remaps, B's id remains in this list and is invalidated.
				List<ObjectGuid> list = new List<ObjectGuid>(objectIdTable.IdList);
				for (int j = 0; j < originals.Count; j++)
				{
					// An id leaves the list only when RemapId returns true; ids it rejects stay
					// and are invalidated.
					if (objectIdTable.RemapId(originals[j].ObjectId, clones[j].ObjectId))
					{
						list.Remove(originals[j].ObjectId);
					}
				}
				using (List<ObjectGuid>.Enumerator enumerator2 = list.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						ObjectGuid current2 = enumerator2.Current;
						objectIdTable.InvalidateId(current2);
					}
				}
				// The reader shares the writer's MemoryStream, so the position must be rewound to
				// 0 before the exported data can be read back.
				BinaryReader binaryReader = new BinaryReader(binaryWriter.BaseStream);
				binaryReader.BaseStream.Position = 0L;
				propertyStreamReader.Open(binaryReader);
				for (int k = 0; k < originals.Count; k++)
				{
					IPropertyStreamReader child2 = propertyStreamReader.GetChild((uint)k);
					bool flag2 = false;
					try
					{
						// A clone fails when it has no stored child or ImportContent returns false
						// or throws; clones marked IDoNotDuplicateOnClone pass regardless.
						flag2 = (clones[k] is GameObject.IDoNotDuplicateOnClone || (child2 != null && clones[k].ImportContent(resKeyTable, objectIdTable, child2)));
					}
					catch
					{
						flag2 = false;
					}
					if (flag2)
					{
						successfulClones.Add(clones[k]);
					}
					else
					{
						unsuccessfulClones.Add(clones[k]);
					}
				}
				// Post-import callbacks run once, after the loop has given every clone its chance
				// to import.
				objectIdTable.InvokePostImportCallbacks();
			}
			catch
			{
				result = false;
			}
			finally
			{
				// Both streams are closed on every path, including when an exception set the
				// result to false.
				propertyStreamWriter.Close();
				propertyStreamReader.Close();
			}
			return result;
		}
		/// <summary>
		/// Appends obj's full interaction list for actor s; a null obj adds nothing, so callers can
		/// pass an empty slot's result straight in.
		/// </summary>
		protected void AddInteractionsForObject(IActor s, IGameObject obj, ref List<InteractionObjectPair> outInteractions)
		{
			if (obj != null)
			{
				List<InteractionObjectPair> allInteractionsForActor = obj.GetAllInteractionsForActor(s);
				outInteractions.AddRange(allInteractionsForActor);
			}
		}
		/// <summary>
		/// Debug counterpart of AddInteractionsForObject, with the same handling of a null obj.
		/// </summary>
		protected void AddDebugInteractionsForObject(IActor s, IGameObject obj, ref List<InteractionObjectPair> outInteractions)
		{
			if (obj != null)
			{
				List<InteractionObjectPair> allDebugInteractionsForActor = obj.GetAllDebugInteractionsForActor(s);
				outInteractions.AddRange(allDebugInteractionsForActor);
			}
		}
		protected void AddInteractionsForContainedObject(IActor s, Slot containmentSlot, ref List<InteractionObjectPair> parentInteractions)
		{
			// Anything in the slot that is not a GameObject becomes null here and contributes no
			// interactions.
			GameObject gameObject = this.GetContainedObject(containmentSlot) as GameObject;
			this.AddInteractionsForObject(s, gameObject, ref parentInteractions);
		}
		protected void AddDebugInteractionsForContainedObject(IActor s, Slot containmentSlot, ref List<InteractionObjectPair> parentInteractions)
		{
			GameObject gameObject = this.GetContainedObject(containmentSlot) as GameObject;
			this.AddDebugInteractionsForObject(s, gameObject, ref parentInteractions);
		}
		/// <summary>
		/// Builds the menu for actor s: stored pairs expanded through BuildInteractions, then the
		/// actor's self-object interactions and opportunity interactions appended in that order.
		/// With no stored pairs the list holds only the actor-supplied entries; with a null actor
		/// only actorless definitions from the stored pairs are kept.
		/// </summary>
		public virtual List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			if (this.mInteractions == null)
			{
				List<InteractionObjectPair> list = new List<InteractionObjectPair>();
				if (s != null)
				{
					s.AddSelfObjectInteractions(this, list);
					Sim sim = s as Sim;
					if (sim.OpportunityManager != null)
					{
						sim.OpportunityManager.GetAllInteractionsForTargetAndActor(s as Sim, this, list);
					}
				}
				return list;
			}
			// A new list is built on every call, so callers may add to it without changing
			// mInteractions.
			List<InteractionObjectPair> list2 = this.BuildInteractions(s, this.mInteractions);
			if (s != null)
			{
				s.AddSelfObjectInteractions(this, list2);
				Sim sim2 = s as Sim;
				if (sim2.OpportunityManager != null)
				{
					sim2.OpportunityManager.GetAllInteractionsForTargetAndActor(s as Sim, this, list2);
				}
			}
			return list2;
		}
		/// <summary>
		/// Expands each pair into its concrete entries for actor s; when s is null only pairs whose
		/// definition is IActorlessDefinition are expanded.
		/// </summary>
		private List<InteractionObjectPair> BuildInteractions(IActor s, List<InteractionObjectPair> interactions)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			foreach (InteractionObjectPair current in interactions)
			{
				if (s != null || current.InteractionDefinition is IActorlessDefinition)
				{
					current.AddInteractions(s, list);
				}
			}
			return list;
		}
		/// <summary>
		/// Appends entries for the given definitions, each paired with this object, into the
		/// caller's list and returns that same list; the null-actor rule matches the private
		/// overload.
		/// </summary>
		protected List<InteractionObjectPair> BuildInteractions(IActor s, List<InteractionObjectPair> interactions, params InteractionDefinition[] definitions)
		{
			InteractionDefinition[] array = definitions;
			for (int i = 0; i < array.Length; i++)
			{
				InteractionDefinition interactionDefinition = array[i];
				if (s != null || interactionDefinition is IActorlessDefinition)
				{
					interactionDefinition.AddInteractions(new InteractionObjectPair(interactionDefinition, this), s, interactions);
				}
			}
			return interactions;
		}
		/// <summary>
		/// Checks sources in order and stops at the first that yields something: charred state,
		/// then opportunities, then stored pairs, then the actor's self-object interactions.
		/// </summary>
		public virtual bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			Sim sim;
			// A charred object only limits pets: non-Sim actors and non-pet Sims get true, and a
			// pet gets true only if the pet surface component allows it.
			if (this.Charred)
			{
				sim = (actor as Sim);
				return !(sim != null) || !sim.IsPet || (this.PetSurfaceComponent != null && this.PetSurfaceComponent.CanUsePetSurface(sim));
			}
			OpportunityManager opportunityManager = (actor as Sim).OpportunityManager;
			// Any opportunity interaction counts without running its Test; the scratch list is
			// discarded.
			if (opportunityManager != null && opportunityManager.GetAllInteractionsForTargetAndActor(actor as Sim, this, new List<InteractionObjectPair>()).Count != 0)
			{
				return true;
			}
			// With no stored pairs the self-object interactions are not tested either, so the
			// answer is false.
			if (this.mInteractions == null)
			{
				return false;
			}
			if (this.TestInteractions(actor, this.mInteractions, ref parameters))
			{
				return true;
			}
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			actor.AddSelfObjectInteractions(this, list);
			return this.TestInteractions(actor, list, ref parameters);
		}
		/// <summary>
		/// Tests the same list the inventory menu would show, using the pass-or-greyed-out rule of
		/// TestInteractions; a null list gives false.
		/// </summary>
		public virtual bool HasAnyInventoryInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			List<InteractionObjectPair> allInventoryInteractionsForActor = this.GetAllInventoryInteractionsForActor(actor);
			return allInventoryInteractionsForActor != null && this.TestInteractions(actor, allInventoryInteractionsForActor, ref parameters);
		}
		/// <summary>
		/// Creates the InteractionsDisabledComponent on first use and records the type on it;
		/// EnableInteractions and RemoveAccessControlRecord remove the component again once it
		/// reports CanBeRemoved.
		/// </summary>
		public virtual void DisableInteractions(InteractionsDisabledType type)
		{
			InteractionsDisabledComponent interactionsDisabledComponent = this.GetComponent<InteractionsDisabledComponent>();
			if (interactionsDisabledComponent == null && this.AddComponent<InteractionsDisabledComponent>(new object[0]))
			{
				interactionsDisabledComponent = this.GetComponent<InteractionsDisabledComponent>();
			}
			interactionsDisabledComponent.DisableInteractions(type);
		}
		public virtual void EnableInteractions(InteractionsDisabledType type)
		{
			// With no component present nothing is disabled, so enabling does nothing.
			InteractionsDisabledComponent component = this.GetComponent<InteractionsDisabledComponent>();
			if (component != null)
			{
				component.EnableInteractions(type);
				if (component.CanBeRemoved)
				{
					this.RemoveComponent<InteractionsDisabledComponent>();
				}
			}
		}
		/// <summary>
		/// Access records are stored on the same component used for disabled types, created here on
		/// demand.
		/// </summary>
		public void AddAccessControlRecord(AccessControlRecord acr)
		{
			InteractionsDisabledComponent interactionsDisabledComponent = this.GetComponent<InteractionsDisabledComponent>();
			if (interactionsDisabledComponent == null && this.AddComponent<InteractionsDisabledComponent>(new object[0]))
			{
				interactionsDisabledComponent = this.GetComponent<InteractionsDisabledComponent>();
			}
			interactionsDisabledComponent.AddAccessControlRecord(acr);
		}
		public void RemoveAccessControlRecord(AccessControlRecord acr)
		{
			InteractionsDisabledComponent component = this.GetComponent<InteractionsDisabledComponent>();
			if (component != null)
			{
				component.RemoveAccessControlRecord(acr);
				if (component.CanBeRemoved)
				{
					this.RemoveComponent<InteractionsDisabledComponent>();
				}
			}
		}
		/// <summary>
		/// These shorthands route through the virtual overloads, so subclass overrides apply to
		/// them as well.
		/// </summary>
		public void DisableInteractions()
		{
			this.DisableInteractions(InteractionsDisabledType.All);
		}
		public void EnableInteractions()
		{
			this.EnableInteractions(InteractionsDisabledType.All);
		}
		public void DisableAutonomousInteractions()
		{
			this.DisableInteractions(InteractionsDisabledType.Autonomous);
		}
		public void EnableAutonomousInteractions()
		{
			this.EnableInteractions(InteractionsDisabledType.Autonomous);
		}
		/// <summary>
		/// Expands the given definitions for actor into a scratch list, then tests that list.
		/// </summary>
		protected bool TestInteractions(IActor actor, ref InteractionInstanceParameters parameters, params InteractionDefinition[] definitions)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			this.BuildInteractions(actor, list, definitions);
			return this.TestInteractions(actor, list, ref parameters);
		}
		/// <summary>
		/// Each pair is expanded separately and its entries tested in order; the first entry that
		/// passes, or that supplies a greyed-out tooltip callback, ends the search with true.
		/// parameters is left holding the last pair tested.
		/// </summary>
		private bool TestInteractions(IActor actor, List<InteractionObjectPair> iops, ref InteractionInstanceParameters parameters)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			foreach (InteractionObjectPair current in iops)
			{
				if (actor != null || current.InteractionDefinition is IActorlessDefinition)
				{
					current.AddInteractions(actor, list);
					foreach (InteractionObjectPair current2 in list)
					{
						parameters.SetInteractionObjectPair(current2);
						GreyedOutTooltipCallback greyedOutTooltipCallback = null;
						if (current2.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback) == InteractionTestResult.Pass)
						{
							return true;
						}
						// A non-null greyed-out tooltip callback counts as available even though
						// Test did not pass.
						if (greyedOutTooltipCallback != null)
						{
							return true;
						}
					}
					// Cleared per pair so each pair's entries are tested only once.
					list.Clear();
				}
			}
			return false;
		}
		/// <summary>
		/// Wraps the definitions from the overridable AddDebugInteractions hook in pairs targeting
		/// this object and expands them for s; an empty hook yields a new empty list.
		/// </summary>
		public virtual List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
		{
			List<InteractionDefinition> list = new List<InteractionDefinition>();
			this.AddDebugInteractions(list);
			if (list.Count > 0)
			{
				List<InteractionObjectPair> list2 = new List<InteractionObjectPair>();
				foreach (InteractionDefinition current in list)
				{
					list2.Add(new InteractionObjectPair(current, this));
				}
				List<InteractionObjectPair> result = this.BuildInteractions(s, list2);
				return result;
			}
			return new List<InteractionObjectPair>();
		}
		/// <summary>
		/// Same pattern as the debug list, fed by AddCheatInteractions.
		/// </summary>
		public virtual List<InteractionObjectPair> GetAllCheatInteractionsForActor(Sim s)
		{
			List<InteractionDefinition> list = new List<InteractionDefinition>();
			this.AddCheatInteractions(list);
			if (list.Count > 0)
			{
				List<InteractionObjectPair> list2 = new List<InteractionObjectPair>();
				foreach (InteractionDefinition current in list)
				{
					list2.Add(new InteractionObjectPair(current, this));
				}
				List<InteractionObjectPair> result = this.BuildInteractions(s, list2);
				return result;
			}
			return new List<InteractionObjectPair>();
		}
		/// <summary>
		/// Entries come only while the object sits in an inventory whose owner is the actor or
		/// implements IHasObjectInventoryInteractions; in the second case only
		/// IObjectInventoryInteraction definitions are kept. The gift entry is checked separately,
		/// so it can appear even when the object is in no inventory.
		/// </summary>
		public virtual List<InteractionObjectPair> GetAllInventoryInteractionsForActor(IActor s)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			ItemComponent itemComp = this.ItemComp;
			if (itemComp != null)
			{
				Sim sim = s as Sim;
				Inventory inventoryParent = itemComp.InventoryParent;
				if (inventoryParent != null)
				{
					bool flag = inventoryParent.Owner is IHasObjectInventoryInteractions;
					if (flag || inventoryParent.Owner == s)
					{
						foreach (InteractionObjectPair current in itemComp.InteractionsInventory)
						{
							if (!flag || current.InteractionDefinition is IObjectInventoryInteraction)
							{
								current.AddInteractions(s, list);
							}
						}
						if (sim.OpportunityManager != null)
						{
							sim.OpportunityManager.GetAllInteractionsForTargetAndActor(sim, this, list);
						}
					}
				}
				// The gift pair is added without expansion or Test, only when GameUtils reports
				// ProductVersion.EP7 installed and CanObjectBeGivenAsGift accepts this object for
				// the sim.
				if (GameUtils.IsInstalled(ProductVersion.EP7) && Sim.GiveGift.CanObjectBeGivenAsGift(sim, null, this, true))
				{
					list.Add(new InteractionObjectPair(Sim.GiveGiftObjectVersion.Singleton, this));
				}
			}
			return list;
		}
		public virtual List<InteractionObjectPair> GetAllBuildBuyInteractionsForActor(IActor s)
		{
			List<InteractionDefinition> list = new List<InteractionDefinition>();
			this.AddBuildBuyInteractions(list);
			if (list.Count > 0)
			{
				List<InteractionObjectPair> list2 = new List<InteractionObjectPair>();
				foreach (InteractionDefinition current in list)
				{
					list2.Add(new InteractionObjectPair(current, this));
				}
				List<InteractionObjectPair> result = this.BuildInteractions(s, list2);
				return result;
			}
			return new List<InteractionObjectPair>();
		}
		/// <summary>
		/// Tests each build/buy definition and stops at the first that passes or supplies a
		/// greyed-out tooltip.
		/// </summary>
		public virtual bool HasAnyBuildBuyInteractions()
		{
			List<InteractionDefinition> list = new List<InteractionDefinition>();
			this.AddBuildBuyInteractions(list);
			foreach (InteractionDefinition current in list)
			{
				// The parameters carry a null actor, so each definition is tested without one.
				InteractionInstanceParameters interactionInstanceParameters = new InteractionInstanceParameters(new InteractionObjectPair(current, this), null, default(InteractionPriority), false, true);
				GreyedOutTooltipCallback greyedOutTooltipCallback = null;
				if (IUtil.IsPass(current.Test(ref interactionInstanceParameters, ref greyedOutTooltipCallback)) || greyedOutTooltipCallback != null)
				{
					return true;
				}
			}
			return false;
		}
		public void AddInteraction(InteractionDefinition interactionDefinition)
		{
			InteractionObjectPair iop = new InteractionObjectPair(interactionDefinition, this);
			this.AddInteraction(iop);
		}
		public void AddInteractionToFront(InteractionDefinition interactionDefinition)
		{
			InteractionObjectPair iop = new InteractionObjectPair(interactionDefinition, this);
			this.AddInteractionToFront(iop);
		}
		/// <summary>
		/// With checkForDuplicate set, an equal pair already in Interactions stops the add;
		/// equality is InteractionObjectPair.Equals.
		/// </summary>
		public void AddInteraction(InteractionDefinition interactionDefinition, bool checkForDuplicate)
		{
			InteractionObjectPair iop = new InteractionObjectPair(interactionDefinition, this);
			if (checkForDuplicate)
			{
				foreach (InteractionObjectPair current in this.Interactions)
				{
					if (current.Equals(iop))
					{
						return;
					}
				}
			}
			this.AddInteraction(iop);
		}
		protected virtual void AddCheatInteractions(List<InteractionDefinition> cheatInteractions)
		{
			Cheats.AddGameObjectCheatInteractions(cheatInteractions);
		}
		/// <summary>
		/// Base build/buy entries; the testing-cheat and edit-in-game entries depend on global
		/// switches read at call time, and each object component may append its own. Overrides that
		/// call the base keep all of these.
		/// </summary>
		protected virtual void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(GameObject.DEBUG_ThumbnailCameraGenerateView.Singleton);
			buildBuyInteractions.Add(GameObject.DEBUG_ThumbnailCameraCenterView.Singleton);
			buildBuyInteractions.Add(TombObjectData.AddTombObjectComponent.Singleton);
			buildBuyInteractions.Add(GameObject.DEBUG_Clone.Singleton);
			if (Cheats.sTestingCheatsEnabled)
			{
				buildBuyInteractions.Add(GameObject.DEBUG_Reset.Singleton);
				buildBuyInteractions.Add(Cheats.DeleteIt.Singleton);
			}
			if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				buildBuyInteractions.Add(GameObject.DEBUG_ToggleCharredState.Singleton);
			}
			if (this is IGivesTombObjectStatus)
			{
				buildBuyInteractions.Add(ShowTombObjectStatus.Singleton);
			}
			if (this.mObjComponents != null)
			{
				for (int i = 0; i < this.mObjComponents.Count; i++)
				{
					this.mObjComponents[i].AddBuildBuyInteractions(buildBuyInteractions);
				}
			}
		}
		/// <summary>
		/// Without an ItemComponent the definition is dropped silently; no validity or duplicate
		/// check is made.
		/// </summary>
		public void AddInventoryInteraction(InteractionDefinition def)
		{
			ItemComponent itemComp = this.ItemComp;
			if (itemComp == null)
			{
				return;
			}
			itemComp.InteractionsInventory.Add(new InteractionObjectPair(def, this));
		}
		public void RemoveAllInventoryInteractions()
		{
			ItemComponent itemComp = this.ItemComp;
			if (itemComp != null)
			{
				List<InteractionObjectPair> interactionsInventory = itemComp.InteractionsInventory;
				if (interactionsInventory != null)
				{
					// Removal iterates over a copy because removing from a List inside its own
					// foreach throws.
					List<InteractionObjectPair> list = new List<InteractionObjectPair>(interactionsInventory);
					foreach (InteractionObjectPair current in list)
					{
						interactionsInventory.Remove(current);
					}
				}
			}
		}
		public void RemoveInteractionByType(InteractionDefinition interactionDefinition)
		{
			if (interactionDefinition != null)
			{
				this.RemoveInteractionByType(interactionDefinition.GetType());
			}
		}
		/// <summary>
		/// Only the first pair whose definition type matches exactly is removed; subclasses of the
		/// type do not match, and later duplicates stay.
		/// </summary>
		public void RemoveInteractionByType(Type interactionDefinitionType)
		{
			if (this.mInteractions == null)
			{
				return;
			}
			InteractionObjectPair interactionObjectPair = null;
			foreach (InteractionObjectPair current in this.mInteractions)
			{
				if (current.InteractionDefinition.GetType() == interactionDefinitionType)
				{
					interactionObjectPair = current;
					break;
				}
			}
			if (interactionObjectPair != null)
			{
				this.RemoveInteraction(interactionObjectPair);
			}
		}
		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries still to be checked; s is not read.
		/// </summary>
		private static void ValidateInteractionList(Sim s, List<InteractionObjectPair> interactions)
		{
			if (interactions == null)
			{
				return;
			}
			for (int i = interactions.Count - 1; i >= 0; i--)
			{
				InteractionObjectPair interactionObjectPair = interactions[i];
				if (!interactionObjectPair.CheckIfInteractionValid())
				{
					interactions.RemoveAt(i);
				}
			}
		}
		/// <summary>
		/// Invalid pairs are dropped before either collection changes; valid ones also go into the
		/// commodity map when one exists, keeping it in step with Interactions.
		/// </summary>
		protected virtual void AddInteraction(InteractionObjectPair iop)
		{
			if (!iop.CheckIfInteractionValid())
			{
				return;
			}
			this.Interactions.Add(iop);
			if (this.mCurrentCommodityInteractionMap != null)
			{
				this.mCurrentCommodityInteractionMap.AddInteractionsForObject(iop);
			}
		}
		public void AddInteractionList(List<InteractionObjectPair> iopList)
		{
			foreach (InteractionObjectPair current in iopList)
			{
				this.AddInteraction(current);
			}
		}
		/// <summary>
		/// Inserts at index 0 and, unlike AddInteraction, skips the validity check.
		/// </summary>
		private void AddInteractionToFront(InteractionObjectPair iop)
		{
			this.Interactions.Insert(0, iop);
			if (this.mCurrentCommodityInteractionMap != null)
			{
				this.mCurrentCommodityInteractionMap.AddInteractionsForObject(iop);
			}
		}
		/// <summary>
		/// Does nothing when the stored list was never created; otherwise the pair leaves both the
		/// list and the commodity map.
		/// </summary>
		protected virtual void RemoveInteraction(InteractionObjectPair iop)
		{
			if (this.mInteractions != null)
			{
				this.mInteractions.Remove(iop);
				if (this.mCurrentCommodityInteractionMap != null)
				{
					this.mCurrentCommodityInteractionMap.RemoveInteractionForObject(iop);
				}
			}
		}
		public void RemoveAllInteractions()
		{
			if (this.mInteractions != null)
			{
				// Iterates over a copy because RemoveInteraction edits mInteractions, and going
				// through the virtual RemoveInteraction lets overrides see each removal.
				List<InteractionObjectPair> list = new List<InteractionObjectPair>(this.mInteractions);
				foreach (InteractionObjectPair current in list)
				{
					this.RemoveInteraction(current);
				}
				list.Clear();
				list = null;
			}
		}
		public virtual ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			ThumbnailKey thumbnailKey = this.GetThumbnailKey();
			thumbnailKey.mSize = ThumbnailSize.Large;
			return thumbnailKey;
		}
		public virtual ThumbnailKey GetThumbnailKey()
		{
			return this.BaseGetThumbnailKey();
		}
		/// <summary>
		/// Returns kInvalidThumbnailKey when the object has no valid resource key, otherwise a
		/// Medium thumbnail key for that resource.
		/// </summary>
		protected ThumbnailKey BaseGetThumbnailKey()
		{
			ResourceKey resourceKey = this.GetResourceKey();
			if (resourceKey == ResourceKey.kInvalidResourceKey)
			{
				return ThumbnailKey.kInvalidThumbnailKey;
			}
			ThumbnailKey thumbnailKey = new ThumbnailKey(resourceKey, ThumbnailSize.Medium);
			return thumbnailKey;
		}
		/// <summary>
		/// The owner lot's household decides first. Without one, a selectable sim on a community
		/// lot counts when the owner lot differs from the current lot; otherwise the current lot's
		/// household decides.
		/// </summary>
		public bool SimIsInOwnerHousehold(Sim sim)
		{
			Lot ownerLot = this.GetOwnerLot();
			if (ownerLot != null && ownerLot.Household != null)
			{
				return ownerLot.Household.Contains(sim.SimDescription);
			}
			if (sim.IsSelectable && this.LotCurrent.IsCommunityLot)
			{
				return ownerLot != this.LotCurrent;
			}
			return this.LotCurrent.Household != null && this.LotCurrent.Household.Contains(sim.SimDescription);
		}
	}
}
