/*
 * Gives a game object its inventory behaviour: which inventory owner types may hold it, the buffs
 * and reaction it carries, and the interactions it offers while inside an inventory. Every
 * constructor builds mValidInventories as the given types followed by three display types, the
 * display case, treasure chest and terrarium. Only the bool constructor can drop those three.
 * TriggerOnAddToInventoryEvent and TriggerOnRemoveFromInventoryEvent register or unregister
 * InteractionsInventory with the inventory's CommodityInteractionMap, run the virtual hook, then
 * call the subscribed callbacks. OnLoad registers again with the saved InventoryParent.
 * ValidateComponent checks a new list of allowed types against the current array and destroys the
 * object if its current holder is no longer allowed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents;

[Version(2)]
public class ItemComponent : StaticObjectComponent
{
    /// <summary>
    /// Predicate stored in CanAddToInventoryDelegate. When set, it takes the place of the default
    /// true in CanAddToInventory.
    /// </summary>
    [Persistable(false)]
    public delegate bool CanAddToInventoryCallback(Inventory inventory);

    [Persistable(false)]
    public delegate void OnAddToInventoryCallback(IGameObject objAdded, Inventory inventory);

    [Persistable(false)]
    public delegate void OnRemoveFromInventoryCallback(IGameObject objAdded, Inventory inventory);

    public const int DefaultItemState = 0;

    /// <summary>
    /// Layout is the caller's types first, then the appended display types. ValidateComponent and
    /// RemoveTypeFromValidInventories replace the whole array instead of editing it.
    /// </summary>
    protected Type[] mValidInventories;

    public ReactionTypes Reaction;

    public Inventory InventoryParent;

    public BuffNames[] InventoryBuffs;

    [Persistable(false)]
    public List<InteractionObjectPair> InteractionsInventory = new List<InteractionObjectPair>();

    /// <summary>
    /// Backing delegate for OnAddToInventoryEvent. The Synchronized accessors lock on this instance
    /// while subscribers are added or removed.
    /// </summary>
    private OnAddToInventoryCallback? mOnAddToInventory;

    private OnRemoveFromInventoryCallback? mOnRemoveFromInventory;

    public CanAddToInventoryCallback? CanAddToInventoryDelegate;

    /// <summary>
    /// Shared type lists for passing as validInventories. FamilyInventoryItem stays empty, so a
    /// component built from it gets only the three appended display types.
    /// </summary>
    public static List<Type> FamilyInventoryItem;

    public static List<Type> SimInventoryItem;

    public static List<Type> SimAndMailboxInventoryItem;

    public event OnAddToInventoryCallback? OnAddToInventoryEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            mOnAddToInventory += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            mOnAddToInventory -= value;
        }
    }

    public event OnRemoveFromInventoryCallback? OnRemoveFromInventoryEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            mOnRemoveFromInventory += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            mOnRemoveFromInventory -= value;
        }
    }

    public override Type BaseType => typeof(ItemComponent);

    /// <summary>
    /// Returns the array itself, not a copy, so writing into it changes this component.
    /// </summary>
    public Type[] ValidInventories => mValidInventories;

    // Whether the owner stacks with another object in an inventory. Here: when both have the
    // same resource key. Components of seeds and plantables override this with their own rules.
    // It does not call back into the owner's StacksWith, so the owner can ask its component.
    public virtual bool StacksWith(IGameObject other)
    {
        GameObject owner = Owner;
        if ((owner == null) || (other == null))
        {
            return false;
        }
        return other.GetResourceKey() == owner.GetResourceKey();
    }

    /// <summary>
    /// Fills the shared lists. SimInventoryItem allows Sims, and SimAndMailboxInventoryItem allows
    /// Sims and mailboxes.
    /// </summary>
    static ItemComponent()
    {
        FamilyInventoryItem = new List<Type>(0);
        SimInventoryItem = new List<Type>(1);
        SimAndMailboxInventoryItem = new List<Type>(2);
        SimInventoryItem.Add(typeof(Sim));
        SimAndMailboxInventoryItem.Add(typeof(Sim));
        SimAndMailboxInventoryItem.Add(typeof(Mailbox));
    }

    public ItemComponent()
    {
    }

    /// <summary>
    /// No buffs (null) and ReactionTypes.None.
    /// </summary>
    public ItemComponent(GameObject o, List<Type> validInventories)
        : this(o, null, ReactionTypes.None, validInventories)
    {
    }

    // The inventories are given one by one. With displayCasesToo the object also goes into the
    // display case, treasure chest and terrarium, as with the other constructors; without it only
    // into the inventories given.
    public ItemComponent(GameObject o, bool displayCasesToo, params Type[] validInventories)
        : this(o, null, ReactionTypes.None, new List<Type>(validInventories ?? new Type[0]))
    {
        // The chained constructor has already appended the three display types, so here they are
        // replaced by a copy of the given array alone. A null array gives an empty one. Clone
        // keeps later changes to the caller's params array from reaching this component. For
        // example, (o, false, typeof(Sim)) gives [Sim].
        if (!displayCasesToo)
        {
            mValidInventories = (Type[])(validInventories ?? new Type[0]).Clone();
        }
    }

    /// <summary>
    /// Wraps the single buff in a one-element array.
    /// </summary>
    public ItemComponent(GameObject o, BuffNames inventoryBuff, ReactionTypes reaction, List<Type> validInventories)
        : this(o, new BuffNames[1] { inventoryBuff }, reaction, validInventories)
    {
    }

    public ItemComponent(GameObject o, BuffNames[] inventoryBuffs, ReactionTypes reaction, List<Type> validInventories)
        : base(o)
    {
        // validInventories must not be null. Two given types give an array of five, with the
        // display types at indexes 2, 3 and 4. Duplicates in the input are kept.
        mValidInventories = new Type[validInventories.Count + 3];
        validInventories.CopyTo(mValidInventories, 0);
        mValidInventories[mValidInventories.Length - 3] = typeof(IMetalMineralPotionDisplayCase);
        mValidInventories[mValidInventories.Length - 2] = typeof(ITreasureChest);
        mValidInventories[mValidInventories.Length - 1] = typeof(ITerrariumDisplayCase);
        InventoryBuffs = inventoryBuffs;
        Reaction = reaction;
        // Cleared so that CanAddToInventory allows any inventory until a predicate is set.
        CanAddToInventoryDelegate = null;
    }

    public override void OnLoad()
    {
        // InventoryParent is saved with the component but the interaction map registration is not,
        // so it is rebuilt here from the current InteractionsInventory.
        if (InventoryParent != null && InventoryParent.Owner != null)
        {
            AddInteractionsToCommodityInteractionMap(InventoryParent);
        }
        base.OnLoad();
    }

    public override void Dispose()
    {
        if (mScriptObject != null)
        {
            // Objects in a SharedFamilyInventory stay listed there. Any other holder drops the
            // object by force before the script object reference is cleared.
            if (InventoryParent != null && !(InventoryParent.Owner is SharedFamilyInventory))
            {
                InventoryParent.RemoveByForce(mScriptObject, true);
            }
            // Cleared so a repeated Dispose skips the removal.
            mScriptObject = null;
        }
        base.Dispose();
    }

    public override void ValidateComponent(List<object> args)
    {
        // The last argument is expected to be the new allowed-type list. If it is anything else,
        // an object inside an inventory is removed and destroyed, and mValidInventories stays
        // unchanged.
        List<Type> list = args[args.Count - 1] as List<Type>;
        if (list == null)
        {
            if (InventoryParent != null)
            {
                RemoveFromInventory();
            }
            return;
        }
        List<Type> list2 = new List<Type>(list);
        list2.Add(typeof(IMetalMineralPotionDisplayCase));
        list2.Add(typeof(ITreasureChest));
        list2.Add(typeof(ITerrariumDisplayCase));
        // Collects the types that were allowed before but are missing from the new list.
        List<Type> list3 = new List<Type>();
        for (int i = 0; i < mValidInventories.Length; i++)
        {
            if (!list2.Contains(mValidInventories[i]))
            {
                list3.Add(mValidInventories[i]);
            }
        }
        if (list3.Count > 0 && InventoryParent != null && InventoryParent.Owner != null)
        {
            // Compares the holder's exact runtime type, so an interface or base type in the
            // removed list does not match here. Example: old [Sim, Mailbox, three display types]
            // and new [Sim] give removed [Mailbox], so an object inside a Mailbox's inventory is
            // destroyed.
            Type type = InventoryParent.Owner.GetType();
            if (list3.Contains(type))
            {
                RemoveFromInventory();
                // Returns before the update, so a destroyed object keeps its old array.
                return;
            }
        }
        mValidInventories = list2.ToArray();
    }

    /// <summary>
    /// Requires InventoryParent and mScriptObject to be non-null. Callers check InventoryParent
    /// first.
    /// </summary>
    private void RemoveFromInventory()
    {
        InventoryParent.RemoveByForce(mScriptObject, false);
        mScriptObject.Destroy();
    }

    private void AddInteractionsToCommodityInteractionMap(Inventory inventory)
    {
        // An inventory without a map is skipped silently. The same holds for the removal below.
        if (inventory.CommodityInteractionMap != null)
        {
            foreach (InteractionObjectPair interactionsInventory in InteractionsInventory)
            {
                inventory.CommodityInteractionMap.AddInteractionsForObject(interactionsInventory);
            }
        }
    }

    private void RemoveInteractionsFromCommodityInteractionMap(Inventory inventory)
    {
        if (inventory.CommodityInteractionMap != null)
        {
            foreach (InteractionObjectPair interactionsInventory in InteractionsInventory)
            {
                inventory.CommodityInteractionMap.RemoveInteractionForObject(interactionsInventory);
            }
        }
    }

    public virtual bool ShouldAddChildren(UserToolUtils.UnparentingStyle unparentingStyle)
    {
        return true;
    }

    /// <summary>
    /// IngredientItemComponent makes its own owner-type checks before reaching this default.
    /// </summary>
    public virtual bool CanAddToInventory(Inventory inventory)
    {
        if (CanAddToInventoryDelegate != null)
        {
            return CanAddToInventoryDelegate(inventory);
        }
        return true;
    }

    protected virtual void OnAddToInventory(Inventory inventory)
    {
    }

    public virtual void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
    {
    }

    /// <summary>
    /// Order: interactions are registered first, then the subclass hook runs, then subscribers get
    /// Owner and the inventory.
    /// </summary>
    public void TriggerOnAddToInventoryEvent(Inventory inventory)
    {
        AddInteractionsToCommodityInteractionMap(inventory);
        OnAddToInventory(inventory);
        if (this.mOnAddToInventory != null)
        {
            this.mOnAddToInventory(Owner, inventory);
        }
    }

    /// <summary>
    /// Mirrors the add path: unregister, run the hook with bFromDispose, then notify subscribers.
    /// </summary>
    public void TriggerOnRemoveFromInventoryEvent(Inventory inventory, bool bFromDispose)
    {
        RemoveInteractionsFromCommodityInteractionMap(inventory);
        OnRemoveFromInventory(inventory, bFromDispose);
        if (this.mOnRemoveFromInventory != null)
        {
            this.mOnRemoveFromInventory(Owner, inventory);
        }
    }

    public void RemoveTypeFromValidInventories(Type type)
    {
        // This early return matters: without it a type that is not present would make the loop
        // write every entry into an array one slot too short. Example: removing Mailbox from [Sim,
        // Mailbox, A, B, C] gives [Sim, A, B, C].
        if (Array.IndexOf(mValidInventories, type) < 0)
        {
            return;
        }
        bool flag = false;
        Type[] array = new Type[mValidInventories.Length - 1];
        int num = 0;
        for (int i = 0; i < mValidInventories.Length; i++)
        {
            if (mValidInventories[i] == type)
            {
                flag = true;
                continue;
            }
            array[num] = mValidInventories[i];
            num++;
        }
        if (flag)
        {
            mValidInventories = array;
        }
    }
}
