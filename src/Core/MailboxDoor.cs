/*
 * Persisted state for one door of a mailbox: its slot, an optional IK suffix, whether a household
 * uses it, and whether that household is virtual. MailboxWall creates its doors with suffixes and
 * switches them between used and unused. Before and after playing a door animation, callers use
 * SetAnimParams and the product-version methods to set up the state machine.
 */
namespace Sims3.Gameplay.Core
{
  using Sims3.SimIFace;
  using System;

  [Persistable]
  public class MailboxDoor
  {
    Slot mSlot;
    string mIkSuffix = string.Empty;
    bool mInUse;
    bool mIsVirtual;

    public Slot Slot
    {
      get
      {
        return this.mSlot;
      }
    }

    public string IkSuffix
    {
      get
      {
        return this.mIkSuffix;
      }
    }

    public bool HasIkSuffix
    {
      get
      {
        // Any suffix other than the empty string counts, so the "0" to "3" suffixes of wall doors
        // all qualify.
        return this.mIkSuffix != string.Empty;
      }
    }

    public bool IsDeliverable
    {
      // Reports the in-use flag. Doors made with the slot-only constructor start deliverable;
      // doors made with a suffix do not until SetInUse is called.
      get
      {
        return this.mInUse;
      }
    }

    public bool IsVirtual
    {
      get
      {
        return this.mIsVirtual;
      }
    }

    public MailboxDoor()
    {
    }

    /// <summary>
    /// Slot-only doors start in use and non-virtual.
    /// </summary>
    public MailboxDoor(Slot slot)
    {
      this.mSlot = slot;
      this.mInUse = true;
      this.mIsVirtual = false;
    }

    /// <summary>
    /// Leaves mInUse and mIsVirtual false. The door becomes deliverable only through SetInUse.
    /// </summary>
    public MailboxDoor(Slot slot, string iksuffix)
    {
      this.mSlot = slot;
      this.mIkSuffix = iksuffix;
    }

    public void SetAsUnused()
    {
      this.mInUse = false;
    }

    public void SetInUse(bool isVirtual)
    {
      this.mInUse = true;
      this.mIsVirtual = isVirtual;
    }

    /// <summary>
    /// Only doors with a suffix get an IK suffix and a slot-based animation suffix. Door slots 1 to
    /// 4 map to "", "2", "3" and "4", and any other slot maps to the empty string. Doors without a
    /// suffix always get an empty doorAnimationSuffix.
    /// </summary>
    public void SetAnimParams(StateMachineClient smc)
    {
      if (this.HasIkSuffix)
      {
        smc.SetParameter("IkSuffix", this.IkSuffix);
        string doorAnimationSuffix;
        if (Slot.Equals(Mailbox.kSlotMailboxDoor1))
          doorAnimationSuffix = "";
        else if (Slot.Equals(Mailbox.kSlotMailboxDoor2))
          doorAnimationSuffix = "2";
        else if (Slot.Equals(Mailbox.kSlotMailboxDoor3))
          doorAnimationSuffix = "3";
        else
          doorAnimationSuffix = !Slot.Equals(Mailbox.kSlotMailboxDoor4) ? string.Empty : "4";
        smc.SetParameter("doorAnimationSuffix", doorAnimationSuffix);
      }
      else
      {
        smc.SetParameter("doorAnimationSuffix", "");
      }
    }

    /// <summary>
    /// Suffixed doors play under EP5 and the rest under BaseGame. Afterwards,
    /// UnsetProductVersionForDoorAnim puts the state machine back to BaseGame.
    /// </summary>
    public void SetProductVersionForDoorAnim(StateMachineClient smc)
    {
      if (this.HasIkSuffix)
      {
        smc.SetProductVersion(ProductVersion.EP5);
      }
      else
      {
        smc.SetProductVersion(ProductVersion.BaseGame);
      }
    }

    public void UnsetProductVersionForDoorAnim(StateMachineClient smc)
    {
      smc.SetProductVersion(ProductVersion.BaseGame);
    }
  }
}
