/*
 * Gives a game object an Inventory, a UI model built over it, and a flag saying whether live drag
 * objects are accepted. The owner-taking constructors create the inventory and model together, and
 * OnLoadFixup rebuilds only the model when it is missing. Dispose and the finalizer release the
 * inventory through one shared routine. Import and export handle the inventory before the base
 * component.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.ObjectComponents
{
	[Version(2)]
	public class InventoryComponent : StaticObjectComponent
	{
		public Inventory Inventory;

		public InventoryModel InventoryUIModel;

		private bool mAcceptsLiveDragObjects;

		public override Type BaseType
		{
			get
			{
				return typeof(InventoryComponent);
			}
		}

		public bool AcceptsLiveDragObjects
		{
			get
			{
				return mAcceptsLiveDragObjects;
			}
		}

		/// <summary>
		/// Leaves Inventory and the UI model null and the drag flag false.
		/// </summary>
		public InventoryComponent()
		{
		}

		/// <summary>
		/// Overloads without the flag accept live drag objects. Overloads without a capacity leave
		/// the capacity to Inventory's own constructor.
		/// </summary>
		public InventoryComponent(GameObject owner)
			: base(owner)
		{
			Inventory = new Inventory(owner);
			InventoryUIModel = new InventoryModel(Inventory);
			mAcceptsLiveDragObjects = true;
		}

		public InventoryComponent(GameObject owner, bool bAcceptsLiveDragObjects)
			: base(owner)
		{
			Inventory = new Inventory(owner);
			InventoryUIModel = new InventoryModel(Inventory);
			mAcceptsLiveDragObjects = bAcceptsLiveDragObjects;
		}

		public InventoryComponent(GameObject owner, int capacity, bool bAcceptsLiveDragObjects)
			: base(owner)
		{
			Inventory = new Inventory(owner, capacity);
			InventoryUIModel = new InventoryModel(Inventory);
			mAcceptsLiveDragObjects = bAcceptsLiveDragObjects;
		}

		public InventoryComponent(GameObject owner, int capacity)
			: base(owner)
		{
			Inventory = new Inventory(owner, capacity);
			InventoryUIModel = new InventoryModel(Inventory);
			mAcceptsLiveDragObjects = true;
		}

		public void OnLoadFixup()
		{
			// The rebuilt model wraps whatever Inventory holds at this point, and that may be null
			// if the parameterless constructor was used.
			if (InventoryUIModel == null)
			{
				InventoryUIModel = new InventoryModel(Inventory);
			}
		}

		~InventoryComponent()
		{
			Dispose(true);
		}

		public override void Dispose()
		{
			base.Dispose();
			// Base disposal runs first. The false argument then also suppresses finalization, so
			// the finalizer does not run later.
			Dispose(false);
		}

		private void Dispose(bool bFromDtor)
		{
			if (Inventory != null)
			{
				Inventory.Dispose();
				// Clearing the field makes any repeated disposal skip the inventory, but the UI
				// model is left in place.
				Inventory = null;
			}
			if (!bFromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DEBUG_ViewInventory.Singleton);
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// The inventory's result is discarded and only the base component's result is
			// returned. Export writes in this same order.
			Inventory.ImportContent(resKeyTable, objIdTable, reader);
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			Inventory.ExportContent(resKeyTable, objIdTable, writer);
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}
	}
}
