/*
 * A wall mailbox with four doors for apartment lots. It hands doors to the resident household and
 * to virtual-slot households, and gives each household a floor/room unit shown in the get-mail
 * menu. Doors live either in mUnusedDoors or in mAssignedDoors, keyed by household id. MoveIn
 * moves a door from the free list to the assigned map, and MoveOut moves it back. Units are cached
 * per household in mHouseholdUnitMap and are built lazily from the lot's first buildable shell.
 * ResetUnitAssignment clears all three structures and runs AssignMailboxes again, so every
 * household gets a new random door and unit.
 */
namespace Sims3.Gameplay.Core
{
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Services;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.Utilities;
  using Sims3.SimIFace;
  using System;
  using System.Collections.Generic;

  public class MailboxWall : Mailbox
  {
    /// <summary>
    /// All four doors are built with suffixes, so each starts unused. OnCreation puts them into
    /// mUnusedDoors.
    /// </summary>
    private MailboxDoor[] mDoors = { new MailboxDoor(kSlotMailboxDoor1, "0"),
                          new MailboxDoor(kSlotMailboxDoor2, "1"),
                          new MailboxDoor(kSlotMailboxDoor3, "2"),
                          new MailboxDoor(kSlotMailboxDoor4, "3") };

    List<MailboxDoor> mUnusedDoors = new List<MailboxDoor>();
    /// <summary>
    /// Maps a household id to the door it currently owns. A household whose door was taken by
    /// MoveIn has no entry here.
    /// </summary>
    PairedListDictionary<ulong, MailboxDoor> mAssignedDoors = new PairedListDictionary<ulong, MailboxDoor>();

    [Persistable]
    private class Unit
    {
      public readonly bool IsPenthouse;
      public readonly int FloorNumber, RoomNumber;
      public readonly string Name;

      // Create penthouse.
      public Unit()
      {
        IsPenthouse = true;
        FloorNumber = -1;
        RoomNumber = -1;
        Name = "Penthouse";
      }

      public Unit(int floor, int room)
      {
        IsPenthouse = false;
        FloorNumber = floor;
        RoomNumber = room;
        // The name is floor times 100 plus room: floor 4, room 7 gives "407".
        Name = ((RoomNumber + (FloorNumber * 100))).ToString();
      }
    }

    /// <summary>
    /// Caches each household's unit so its name stays the same between menu builds. MoveOut and
    /// ResetUnitAssignment clear entries.
    /// </summary>
    private PairedListDictionary<ulong, Unit> mHouseholdUnitMap = new PairedListDictionary<ulong, Unit>();

    public override bool IsWallMailboxVariant
    {
      get { return true; }
    }

    public override void OnCreation()
    {
      mUnusedDoors.AddRange(mDoors);
    }

    public override MailboxDoor[] GetDoors()
    {
      return this.mDoors;
    }

    public override MailboxDoor GetDoorOfSim(Sim sim)
    {
      if (sim == null)
      {
        return null;
      }

      MailboxDoor door;
      // Households that already own a door return it at once.
      if (mAssignedDoors.TryGetValue(sim.Household.HouseholdId, out door))
        return door;

      // If the Sim has just moved in.
      if (LotCurrent == sim.LotHome)
      {
        // Registers the Sim's household as the non-virtual resident. If no door is free, this
        // takes a door from another household.
        MoveIn(sim.Household, false);
        if (mAssignedDoors.TryGetValue(sim.Household.HouseholdId, out door))
          return door;
      }
      return null;
    }

    public override List<GetMailInteractionApartmentUnitData> GetUnitData()
    {
      if (!LotCurrent.HasVirtualResidentialSlots)
      {
        // A reinforced fallback for when our data structures don't yield any households.
        return base.GetUnitData();
      }

      string[] path = null;

      // When every visible item is a bill, the menu path reads "get bill(s) from", singular for
      // one bill. Otherwise it reads "get mail from".
      int billsCount = Inventory.AmountIn<Bill>();
      if (billsCount == VisibleMailboxContentCount)
      {
        path = new string[] { ((billsCount == 1) ? LocalizeString("GetBillFrom") : LocalizeString("GetBillsFrom")) };
      }
      else
      {
        path = new string[] { LocalizeString("GetMailFrom") };
      }

      Household currentHousehold = LotCurrent.Household;
      List<GetMailInteractionApartmentUnitData> units = new List<GetMailInteractionApartmentUnitData>();

      // The resident's entry goes first. If no unit can be made for it, for example when the lot
      // has no buildable shell, the whole list falls back to the base data.
      if (currentHousehold != null)
      {
        GetMailInteractionApartmentUnitData residentUnit = GetUnitDataFromHousehold(currentHousehold, path);
        if (residentUnit != null)
        {
          units.Add(residentUnit);
        }
        else
        {
          // A reinforced fallback for when our data structures don't yield any households.
          return base.GetUnitData();
        }
      }

      // Virtual households with no unit are left out instead of causing the fallback.
      foreach (Household virtualHousehold in LotCurrent.VirtualSlotHouseholds)
      {
        GetMailInteractionApartmentUnitData virtualUnit = GetUnitDataFromHousehold(virtualHousehold, path);
        if (virtualUnit != null)
        {
          units.Add(virtualUnit);
        }
      }
      return units;
    }

    private BuildableShell GetBuildableShellOnLot()
    {
      BuildableShell[] shell = this.LotCurrent.BuildableShells;
      if (shell.Length == 0)
      {
        return null;
      }
      return shell[0];
    }

    public override bool HandToolAllowPlacement(ref string errorStr)
    {
      MailboxWall[] mailboxes = this.mLotCurrent.GetObjects<MailboxWall>();
      
      // Placement is allowed while the lot holds at most one MailboxWall. Otherwise the localized
      // error is written to errorStr.
      bool allow = mailboxes.Length <= 1;
      if (!allow)
      {
        errorStr = LocalizeString("OnlyOneMailboxPerLotError");
      }
      
      return allow;
    }

    public override void OnHandToolPlacement()
    {
      base.OnHandToolPlacement();

      // Every other mailbox on the lot moves its data into this one and is destroyed, so the lot
      // keeps a single mailbox. Doors are then handed out.
      foreach (Mailbox m in LotCurrent.GetObjects<Mailbox>())
      {
        if (m == this)
          continue;

        m.TransferDataToNewMailbox(this);
        m.Destroy();
      }

      AssignMailboxes();
    }

    public override void OnHandToolDeleted()
    {
      Lot lotWhereDestroyed = this.LotCurrent;

      // Invisible objects and inventory items are copied out before Destroy, so they can be handed
      // to whatever mailbox the lot has afterwards.
      List<IGameObject> invisibleObjectsCopy;
      invisibleObjectsCopy = new List<IGameObject>(this.InvisibleObjectList);
      this.InvisibleObjectList.Clear();

      List<IGameObject> itemsCopy = this.Inventory.FindAll<IGameObject>(false);
      List<IGameObject> itemsArray = new List<IGameObject>(itemsCopy.Count);
      foreach (GameObject go in itemsCopy)
      {
        this.Inventory.RemoveByForce(go);
        itemsArray.Add(go);
      }

      this.Destroy();

      // For non-world lots, EnsureLotObjects runs before the lot is searched for a mailbox. If one
      // is found, it receives the saved invisible objects and items.
      if (lotWhereDestroyed != null && !lotWhereDestroyed.IsWorldLot)
        lotWhereDestroyed.EnsureLotObjects();

      Mailbox newMailboxOnLotWhereDestroyed = lotWhereDestroyed.FindMailbox();
      if (newMailboxOnLotWhereDestroyed != null)
      {
        newMailboxOnLotWhereDestroyed.InvisibleObjectList.AddRange(invisibleObjectsCopy);

        foreach (IGameObject go in itemsArray)
        {
          newMailboxOnLotWhereDestroyed.Inventory.TryToAdd(go);
        }
      }
    }

    public static int GetFloorNumberFromObject(GameObject obj)
    {
      // Levels at or below zero are returned unchanged. Higher levels are worked out from the
      // object's floor position.
      int objLevel = obj.Level;

      if (objLevel <= 0)
      {
        return obj.Level;
      }

      Vector3 pos = obj.PositionOnFloor;
      return GetFloorNumberFromPos(pos);
    }

    public static int GetFloorNumberFromPos(Vector3 pos)
    {
      float low = World.GetLevelHeight(pos.x, pos.z, 0);
      // Example: a height of 7.5 above level 0 gives 7.5 / 3.0 = 2.5, the ceiling gives 3, and the
      // offset makes it 4. A height of 36 gives 12, which takes offset 2 and returns 14.
      float floorNumber = (pos.y - low) / 3.0f;
      floorNumber = (float)System.Math.Ceiling(floorNumber);

      int floorOffset = 1;
      if (floorNumber >= 12)
      {
        floorOffset = 2;
      }

      return (int)floorNumber + floorOffset; // Don't count the ground floor which has level = 0
    }

    /// <summary>
    /// The unit map is cleared too, so every household gets a new random unit. Doors are freed
    /// and assigned again at random.
    /// </summary>
    public void ResetUnitAssignment()
    {
      // All doors are now free.
      foreach (MailboxDoor door in mDoors)
      {
        door.SetAsUnused();
      }
      mUnusedDoors.Clear();
      mUnusedDoors.AddRange(mDoors);
      // Clearing the assigned map is needed so MoveIn does not skip households that still appear
      // to own a door.
      mAssignedDoors.Clear();

      // Redo the assignments, this will create new random assignments.
      mHouseholdUnitMap.Clear();
      AssignMailboxes();
    }

    private void AssignMailboxes()
    {
      Lot lotCurrent = this.LotCurrent;

      // Does nothing when the mailbox is not on a lot or is on the world lot.
      if (lotCurrent == null || lotCurrent.IsWorldLot)
      {
        return;
      }

      Household home = lotCurrent.Household;

      // The resident household is handled first and as non-virtual, so it takes a free door before
      // any virtual household does. Virtual households later get a door only if one is still free,
      // because MoveIn never lets them take one.
      if (home != null && !mAssignedDoors.ContainsKey(home.HouseholdId))
      {
        MoveIn(home, false);
      }

      foreach (Household virtualHousehold in lotCurrent.VirtualSlotHouseholds)
      {
        if (!mAssignedDoors.ContainsKey(virtualHousehold.HouseholdId))
        {
          MoveIn(virtualHousehold, true);
        }
      }
    }

    private GetMailInteractionApartmentUnitData GetUnitDataFromHousehold(Household household, string[] path)
    {
      // Returns null when no unit can be made, and the callers treat that as "no entry".
      Unit unit = GetUnitForHousehold(household);
      if (unit == null)
      {
        return null;
      }

      string householdData;
      if (unit.IsPenthouse)
      {
        householdData = LocalizeString("Penthouse", household.Name);
      }
      else
      {
        householdData = LocalizeString("Unit", household.Name, unit.Name);
      }

      // A household is virtual when it is not the lot's own household. That flag is passed into
      // the menu data.
      bool isVirtual = LotCurrent.Household != household;
      return new GetMailInteractionApartmentUnitData(householdData, path, isVirtual);
    }

    private Unit GetUnitForHousehold(Household household)
    {
      Unit unit = null;
      // A cache miss builds a unit only when the lot has a buildable shell. With no shell, nothing
      // is cached and null is returned, so a later call tries again.
      if (!mHouseholdUnitMap.TryGetValue(household.HouseholdId, out unit))
      {
        // Did not find unit. Calculate or generate it.
        BuildableShell became = GetBuildableShellOnLot();
        if (became != null)
        {
          BuildableShell.BuildableShellTuning bst = became.Tuning;
          bool virtualResident = LotCurrent.Household != household;

          // Only the resident of a penthouse shell gets the penthouse unit. Virtual households on
          // such a lot still get a numbered unit.
          if (became.Tuning.kIsPenthouse && !virtualResident)
          {
            unit = new Unit();
          }
          else
          {
            int floor;
            if (virtualResident)
            {
              // A virtual household's floor comes from its associated NPC door when one exists.
              // Otherwise it is a random number between 1 and the tuned floor count.
              Door door = LotCurrent.GetAssociatedNPCDoor(household);
              if (door == null)
              {
                // No actual knowledge. Just get random number.
                floor = RandomUtil.GetInt(1, bst.kNumberOfFloors);
              }
              else
              {
                floor = GetFloorNumberFromObject(door);
              }
            }
            else
            {
              // The resident's floor is worked out from the shell's position, lifted to the height
              // of level 1.
              Vector3 pos = became.Position;
              pos.y = World.GetLevelHeight(pos.x, pos.z, 1);

              floor = GetFloorNumberFromPos(pos);
            }

            // Collects the room numbers already used on this floor, so two non-penthouse units on
            // one floor do not share a room.
            List<int> roomsInFloor = new List<int>();
            foreach (Unit u in mHouseholdUnitMap.Values)
            {
              if (!u.IsPenthouse)
              {
                if (u.FloorNumber == floor)
                {
                  roomsInFloor.Add(u.RoomNumber);
                }
              }
            }

            int room = RandomUtil.GetInt(1, bst.kNumberOfRoomsPerFloor);
            // Probes upward from the random room, wrapping modulo 100. For example, if rooms 3 and
            // 4 are taken and 3 is drawn, 5 is chosen.
            while (roomsInFloor.Contains(room))
              room = ((room + 1) % 100);

            unit = new Unit(floor, room);
          }

          // Caches the new unit so later menus and names stay stable.
          mHouseholdUnitMap[household.HouseholdId] = unit;
        }
      }
      return unit;
    }

    public override void PutMailPreTasks()
    {
      // Makes sure the resident household owns a door before the base mail tasks run.
      Household homeHousehold = LotCurrent.Household;
      if (homeHousehold != null)
      {
        MoveIn(homeHousehold, false);
      }
      base.PutMailPreTasks();
    }

    public override void MoveIn(Household household, bool isVirtual)
    {
      MailboxDoor door;
      if (mAssignedDoors.TryGetValue(household.HouseholdId, out door))
      {
        return;
      }

      // With all four doors taken, a virtual household gets none. A non-virtual household takes
      // the door of a randomly chosen household, which is left without one.
      if (mUnusedDoors.Count == 0)
      {
        if (isVirtual)
        {
          // Don't possess a mailbox.
          return;
        }

        // Steal a random door from currently assigned door.
        List<ulong> list = new List<ulong>(mAssignedDoors.Keys);
        ulong householdid = RandomUtil.GetRandomObjectFromList(list);

        door = mAssignedDoors[householdid];
        mAssignedDoors.Remove(householdid);
      }
      else
      {
        // Takes a random free door and removes it from the free list, so a door is never in both
        // collections.
        int index = RandomUtil.GetInt((mUnusedDoors.Count - 1));
        door = mUnusedDoors[index];
        mUnusedDoors.RemoveAt(index);
      }

      door.SetInUse(isVirtual);
      mAssignedDoors[household.HouseholdId] = door;
    }

    public override void MoveOut(Household household)
    {
      // The unit is dropped even when the household owns no door, so a household that moves back
      // in gets a new unit.
      mHouseholdUnitMap.Remove(household.HouseholdId);

      MailboxDoor door;
      if (!mAssignedDoors.TryGetValue(household.HouseholdId, out door))
      {
        return;
      }

      door.SetAsUnused();
      mUnusedDoors.Add(door);
      mAssignedDoors.Remove(household.HouseholdId);
    }
  }
}
