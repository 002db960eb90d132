using System;
using System.IO;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Elevator;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Metadata;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
        public bool IsPoliceOnLot()
        {
            return (GetPoliceOnLot() != null);
        }

        public void ArmAllBurglarAlarms()
        {
            foreach (BurglarAlarm obj in GetObjects<BurglarAlarm>())
            {
                obj.Arm();
            }
        }

        public void DisarmAllBurglarAlarms()
        {
            foreach (BurglarAlarm obj in GetObjects<BurglarAlarm>())
            {
                obj.Disarm();
            }
        }

		public static bool AreInSameRoom(IGameObject obj1, IGameObject obj2)
		{
			return (obj1.LotCurrent != null) && (obj2.LotCurrent != null) && (obj1.RoomId == obj2.RoomId) && (obj1.LotCurrent == obj2.LotCurrent);
		}
		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			List<InteractionObjectPair> getAllInteractionsForActor = base.GetAllInteractionsForActor(s);
		    if (this == s.LotHome) 
		    {
		        getAllInteractionsForActor.Add(new InteractionObjectPair(GoHome.Singleton, this));
		    }
		    return getAllInteractionsForActor;
		}
		public override bool IsInPublicResidentialRoom 
		{
			get 
			{
				return false;
			}
		}
        public override bool IsInHiddenResidentialRoom
        {
            get
            {
                return false;
            }
        }

        public void Enchant()
        {
            mIsEnchanted = true;

            // Re-enchanting removes the running alarm first so only one end-check alarm exists and
            // the duration restarts from now.
            if (mEnchantmentAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mEnchantmentAlarmHandle);
                mEnchantmentAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            mEnchantmentAlarmHandle = AlarmManager.Global.AddAlarmRepeating(kCheckEnchantmentInterval, TimeUnit.Minutes, 
                CheckToEndEnchantment, kCheckEnchantmentInterval, TimeUnit.Minutes, "End Enchantment", 
                AlarmType.AlwaysPersisted, this);

            mEnchantmentStartTime = SimClock.CurrentTicks;
        }

        public void CheckToEndEnchantment()
        {
            // While the enchantment lasts each check spawns a burst of sparkle effects; once
            // kEnchantmentDuration minutes have passed since the start the lot is disenchanted and
            // the repeating alarm removed.
            if (SimClock.ConvertFromTicks(SimClock.CurrentTicks - mEnchantmentStartTime, TimeUnit.Minutes) < kEnchantmentDuration)
            {
                for (int i = 0; i < kNumEnchantmentEffectsToSpawn; ++i)
                {
                    // Spawn the VFX randomly around the house.
                    Vector3 pos = GetRandomPosition(true, false);
                    VisualEffect vfx = VisualEffect.Create("ep6GenieLotSparks_main");
                    vfx.SetPosAndOrient(pos, Vector3.UnitX, Vector3.UnitZ);
                    vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                }
            }
            else
            {
                mIsEnchanted = false;
                AlarmManager.Global.RemoveAlarm(mEnchantmentAlarmHandle);
                mEnchantmentAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        public override float GetEnvironmentScore(Sim mSim)
        {
            if (mIsEnchanted)
            {
                return kEnchantmentEnvironmentBoost;
            }
            else
            {
                return 0.0f;
            }
        }

		//Returns false if this gig's day of week is already taken
		public bool ScheduleGig(Gig gig)
		{
			bool success = true;
			foreach (Gig g in mScheduledGigs)
			{
				if (g.StartTime.DayOfWeek == gig.StartTime.DayOfWeek)
				{
					success = false;
					break;
				}
			}
			if (success)
			{
				mScheduledGigs.Add(gig);
			}
			return success;
		}
		//Returns false if there are no more slots to schedule open gigs
		public bool CanScheduleAnotherGigOnLot()
		{
			// At most six gigs can be held at once on a lot.
			return mScheduledGigs.Count < 6;
		}
		//Gets the Gig with the DayOfWeek set to today's date.
		public Gig GetScheduledGigForToday()
		{
			return GetScheduledGigOnSpecificDay(SimClock.CurrentDayOfWeek);
		}
		//Get the Gig with the dayOfWeek given, if any
		public Gig GetScheduledGigOnSpecificDay(DaysOfTheWeek dayOfWeek)
		{
			Gig result = null;
			// Big-show venues share one schedule across all venues of that type, so the first gig
			// found on any such venue for that day is returned.
			if (GetMetaAutonomyType == MetaAutonomyType.BigShow)
			{
				//Open gigs, so get a set, and look for the gig across all the venues.
				List<Lot> venueLots = LotManager.FindAllLotsOfType(MetaAutonomyType.BigShow);
				foreach (Lot venue in venueLots)
				{
					foreach (Gig gig in venue.mScheduledGigs)
					{
            DateAndTime startTime = gig.StartTime;
            if (startTime.DayOfWeek == dayOfWeek)
						{
							result = gig;
							break;
						}
					}
					if (result != null)
					{
						break;
					}
				}
			}
			else
			{
				//Just a local lot.
				foreach (Gig gig in mScheduledGigs)
				{
					if (gig.StartTime.DayOfWeek == dayOfWeek)
					{
						result = gig;
						break;
					}
				}
			}
			return result;
		}
		public void UnscheduleGig(Gig gig)
		{
			if (mScheduledGigs.Contains(gig))
			{
				mScheduledGigs.Remove(gig);
			}
		}
		public void StartLotVfx(string effectName, Vector3 position, Vector3 forward, float duration)
		{
			// Any previous lot-wide effect is stopped and its stop alarm replaced, so at most one
			// lot-wide effect runs and the newest duration wins.
			StopLotVfx();
			mLotwideVfx = VisualEffect.Create(effectName);
			mLotwideVfx.SetPosAndOrient(position, forward, Vector3.UnitY);
			mLotwideVfx.Start();

			if (mVfxAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(mVfxAlarmHandle);
				mVfxAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			mVfxAlarmHandle = AlarmManager.Global.AddAlarm(duration, TimeUnit.Minutes, StopLotVfx, "Stop Vfx", AlarmType.AlwaysPersisted, this);
		}
		public void StopLotVfx()
		{
			if (mLotwideVfx != null)
			{
				mLotwideVfx.Stop();
				mLotwideVfx.Dispose();
				mLotwideVfx = null;
			}
		}

		public override void OnStartup()
		{
			//set my randomchance of inviting
			SetRandomChanceThatChangesOnceADay();

			CreateNeighborActivityTimers();

			// Failsafe for Egg Hunt, clean up Controller on startup when EP is not installed.
			if (CurrEggHuntController != null && !GameUtils.IsInstalled(ProductVersion.EP8))
			{
				CurrEggHuntController.StopAndCleanEggHunt();
				CurrEggHuntController = null;
			}
		}

		public override bool AddToLot()
		{
			return false;
		}

		public override ScriptExecuteType GetScriptExecuteType()
		{
			return ScriptExecuteType.ParentSpaceThatRequiresSimulation;
		}

		public override void SetOwnerLot(Lot lot)
		{
			//ignore
		}

		/// <summary>
		/// true iff is the Player's main household lot
		/// </summary>
		public bool IsPlayerHomeLot
		{
			get
			{
				return (Sim.ActiveActor != null) && (this == Sim.ActiveActor.LotHome);
			}
		}

		/// <summary>
		/// Returns the Player's main household lot if one exists
		/// </summary>
		/// <returns>Null if there is no player.</returns>
		public static Lot PlayerHomeLot
		{
			get
			{
				if (Sim.ActiveActor != null)
				{
					return Sim.ActiveActor.LotHome;
				}
				return null;
			}
		}

		/// <summary>
		/// true if this is the active lot.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return (LotManager.ActiveLot == this);
			}
		}

		/// <summary>
		/// Do we need to simulate this lot?
		/// </summary>
		public bool ShouldSimulate
		{
			get
			{
				// The active lot, world lots and the lot the active sim is standing on are always
				// simulated; other lots only if residential.
				if (LotManager.ActiveLot != this)
				{
					if (!IsWorldLot)
					{
						if (Sim.ActiveActor == null || this != Sim.ActiveActor.LotCurrent)
						{
							return (LotType == LotType.Residential);
						}
					}
				}
				return true;
			}
		}

		public override void Simulate()
		{
			while (true)
			{
				mSavedData.mAlarmManager.Simulate();

				UpdateDoorPrivacy();
				UpdateDetailPriority();
				if (DisplayLevelChanged == true)
				{
					UpdateDisplayLevelInfo();
					DisplayLevelChanged = false;
				}
                
				//if its the active lot we don't need to to change the sleep status
				//updating of sleeping/fast sleeping isn't onsimulateactive so it messes up the simulation.
				if (ShouldSimulate)
				{
					// A zero mLastTime means the timer has not started; the first pass only
					// records the time so the next pass measures a real interval.
					if (this.mLastTime == 0)
					{
						this.mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);
					}
					else
					{
						//find out how much time has passed since the last time lot simulated
						float timePassed = SimClock.ElapsedTimeInMinutes(ref this.mLastTime);

						UpdateReactions(timePassed, true);

						if (GameUtils.IsInstalled(ProductVersion.EP7))
						{
							UpdateNumZombiesOnLot(timePassed);
						}
					}
					
				}
				//Simulate broadcasters even if the lot is off.
				else if (this.mSavedData.mBroadcastersWithSims.Count > 0)
				{
					if (this.mLastTime == 0)
					{
						this.mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);
					}
					else
					{
						//find out how much time has passed since the last time lot simulated
						float timePassed = SimClock.ElapsedTimeInMinutes(ref this.mLastTime);
						UpdateReactions(timePassed, false);
					}
				}
				else
				{
					// A lot with nothing to update sleeps for longer so idle lots cost little.
					Simulator.Sleep(kInactiveLotSleepTicks);
				}

				// Don't allow the lot thread to actually hog the CPU.
				Simulator.Sleep(0);
			}
		}

		private void UpdateDetailPriority()
		{
			World.LotSetDetailPriority(LotId, CalculateDetailPriority());
		}

		private LotDetailPriority CalculateDetailPriority()
		{
			Household household = Household.ActiveHousehold;

			if (household != null)
			{
				if (household.LotHome == this)
				{
					return LotDetailPriority.High;
				}
				else
				{
					// A lot where an active-household sim is present, outside a rabbit hole, gets
					// medium detail; the home lot always gets high.
					foreach (Sim sim in Household.ActiveHousehold.AllActors)
					{
						if (sim.LotCurrent == this
							&& sim.RabbitHoleCurrent == null)
						{
							return LotDetailPriority.Medium;
						}
					}
				}				
			}

			return LotDetailPriority.Low;
		}

		/// <summary>
		/// Adds a reaction broadcaster to the list of broadcasters
		/// owned by this lot with sims near it.
		/// </summary>
		public void AddActiveBroadcaster(ReactionBroadcaster rb)
		{
			if(!mSavedData.mBroadcastersWithSims.Contains(rb))
			{
				this.mSavedData.mBroadcastersWithSims.Add(rb);
			}
		}

		/// <summary>
		/// Removes a reaction broadcaster from the list of broadcasters
		/// owned by this lot with sims near it.
		/// </summary>
		public void RemoveActiveBroadcaster(ReactionBroadcaster rb)
		{
			this.mSavedData.mBroadcastersWithSims.Remove(rb);
		}

		/// <summary>
		/// Adds a reaction broadcaster to the lost of broadcasters
		/// owned by this lot.  A reaction broadcaster is an object
		/// that has sims near it and can afford them a buff or 
		/// influence their mood.
		/// </summary>
		/// <param name="ReactionBroadcaster">The object that is influencing the sims</param>
		internal void AddReaction(ReactionBroadcaster ReactionBroadcaster)
		{
			mSavedData.mReactions.Add(ReactionBroadcaster);
		}

		/// <summary>
		/// Removes an object that was influencing sims on the lot.  
		/// </summary>
		/// <param name="ReactionBroadcaster">The object that was influencing the sims.</param>
		internal void RemoveReaction(ReactionBroadcaster ReactionBroadcaster)
		{
			mSavedData.mReactions.Remove(ReactionBroadcaster);
			RemoveActiveBroadcaster(ReactionBroadcaster);
		}

		internal void UpdateNumZombiesOnLot(float timePassed) 
		{
			mSearchForZombieInterval -= timePassed;
			// The dance timeout only runs while no dance stereo is on the lot; the zombie count is
			// checked only when the search interval runs out, and a stereo is added only when the
			// count reaches kNumZombiesToDance and the lot's timeout has expired.
			bool addStereo = !HasZombieDanceStereo && ZombieDanceTimeOut.Instance() != null;		

			if(mSearchForZombieInterval <= 0)
			{
				if (NumZombiesOnLot() >= kNumZombiesToDance && addStereo)
				{
					if(ZombieDanceTimeOut.Instance().GetTimeOutOnTheLot(this.LotId) <= 0)
					{
						AddZombieDanceStereo();
					}
				}
				mSearchForZombieInterval = kSearchForZombieInterval;
			}
				
			if(addStereo)
			{
				ZombieDanceTimeOut.Instance().UpdateTimeOutOnTheLots(this.LotId, timePassed);			
			}		
		}

		/// <summary>
		/// Updates the lots, controlling when sims are bored of a reaction broadcaster.
		/// </summary>
		internal void UpdateReactions(float timePassed, bool simulateFullLot)
		{	
			List<ReactionBroadcaster> reactions;
			if(simulateFullLot)
			{
				reactions = this.mSavedData.mReactions;
			}
			//If we are on an inactive lot, there are still some broadcasters we need to simulate.
			//There should only be ones where a sims is around and there shouldn't be many.
			else
			{
				reactions = this.mSavedData.mBroadcastersWithSims;
			}

			if (reactions.Count == 0)
			{
				return;
			}
			List<ReactionBroadcaster> broadcasterToRemoveList = null;
			//This gets two activate side affect events going, so instead of calling the sim thread,
			//  we will just make a copy in order to avoid the exception
			foreach (ReactionBroadcaster broadcasterToRemove in reactions.ToArray())
			{
				if (broadcasterToRemove.CheckEndCondition() == true ||
					broadcasterToRemove.BroadcastingObject == null ||
					broadcasterToRemove.BroadcastingObject.HasBeenDestroyed ||
					broadcasterToRemove.BroadcastingObject.LotCurrent == null)
				{
					if (broadcasterToRemoveList == null)
					{
						broadcasterToRemoveList = new List<ReactionBroadcaster>();
					}
					broadcasterToRemoveList.Add(broadcasterToRemove);
				}
				else if (broadcasterToRemove.BroadcastingObject != null)
				{
					//simulate the broadcaster
					broadcasterToRemove.Simulate(timePassed, simulateFullLot);
				}
			}

			if (broadcasterToRemoveList != null)
			{
				foreach (ReactionBroadcaster rb in broadcasterToRemoveList)
				{
					RemoveReaction(rb);
					rb.Dispose();
				}
			}
		}

		public void MoveReactions(IGameObject gameObject, Lot newLot)
		{
			List<ReactionBroadcaster> broadcastersToRemove = new List<ReactionBroadcaster>();
			foreach (ReactionBroadcaster rb in this.mSavedData.mReactions)
			{
				// A broadcaster is moved only to a different, non-null lot, keeping its near-sims
				// status; removals from this lot's list wait until after the loop.
				if ((this != newLot) && (newLot != null) && (rb.BroadcastingObject == gameObject))
				{
					newLot.mSavedData.mReactions.Add(rb);
					broadcastersToRemove.Add(rb);

					if (this.mSavedData.mBroadcastersWithSims.Contains(rb))
					{
						newLot.mSavedData.mBroadcastersWithSims.Add(rb);
						this.mSavedData.mBroadcastersWithSims.Remove(rb);
					}
				}
			}
			if (broadcastersToRemove.Count > 0)
			{
				foreach (ReactionBroadcaster rb in broadcastersToRemove)
				{
					this.mSavedData.mReactions.Remove(rb);
				}
			}
		}

		/// <summary>
		/// Removes the reaction for an object that has been disposed, if any.
		/// </summary>
		/// <param name="obj"></param>
		public void OnDisposeReaction(GameObject obj)
		{
			bool tryAgain;
			do
			{
				// The scan restarts after each hit and ends only when no broadcaster for the
				// object is left; this relies on Dispose taking the broadcaster out of mReactions.
				tryAgain = false;
				foreach (ReactionBroadcaster rb in mSavedData.mReactions)
				{
					if (rb.BroadcastingObject == obj)
					{
						if (this.mSavedData.mBroadcastersWithSims.Contains(rb))
						{
							this.mSavedData.mBroadcastersWithSims.Remove(rb);
						}
						rb.Dispose();
						tryAgain = true;
						break;
					}
				}
			} while (tryAgain == true);
		}

		public bool IsLotEmptyFromObjects()
		{
			IGameObject[] objs = this.GetObjects<IGameObject>();
			foreach (IGameObject obj in objs)
			{
				// The lot counts as empty while it holds only objects that belong to every lot or
				// survive a bulldoze, such as trash cans, mailboxes, sims and persistent spawners.
				if (((obj is Trashcan) == false) &&
					((obj is Mailbox) == false) &&
					((obj is FishingSpot) == false) &&
					((obj is ObjectSpawner == false) || ((obj as ObjectSpawner).CountsAsLotObject)) &&
					((obj is PlumbBob) == false) &&
					((obj is Sim) == false) &&
					((!(obj is SpawnerBase) || (!(obj as SpawnerBase).StaysAfterBulldoze))) &&
					(!(obj is SeasonalLotMarker)) &&
					((obj is IResortFrontDesk) == false) &&
					((obj is Helm) == false) &&
					((obj is HouseboatJig) == false))
				{
					return false;
				}
			}
			return true;
		}

		// This is just a wrapper function that makes things more readable
		public bool DoesFoundationExistOnLot()
		{
			return Sims3.SimIFace.World.DoesFoundationExistOnLot(this.LotId);
		}

		#region IExportableContent Members
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
            // The tomb-room pre-export and bookcase unfogging are undone by the matching
            // post-export and fog steps at the end of this method, so an early return between them
            // would leave the lot in its export state.
            if (TombRoomManager != null)
            {
                TombRoomManager.OnPreExport();
            }

            // Unfog the rooms behind sliding bookcases before exporting
            ISlidingBookcase[] sbs = this.GetObjects<ISlidingBookcase>();
            foreach (ISlidingBookcase sb in sbs)
            {
                sb.UnfogThisRoom();
            }

            // Sims, plumb bobs and objects already in an inventory are not given ids here;
            // inventories are added through their owner, except fridge inventories, which are
            // skipped.
            IGameObject[] objs = this.GetObjects<IGameObject>();
			foreach (IGameObject obj in objs)
			{
				if ((!(obj is Sim)) && (!(obj is PlumbBob)) && (!obj.InInventory))
				{
					objIdTable.AddId(obj.ObjectId);
                    if (obj.Inventory != null && !(obj is IFridge))
					 {
                        obj.Inventory.AddToObjectIdTable(objIdTable);
					 }
				}
			}

			// Save off mLatestNewspaper (if any)
			if (mLatestNewspaper != null)
			{
                int objIndex = objIdTable.GetIndex(mLatestNewspaper.ObjectId);
				writer.WriteInt32(kLatestNewspaper, objIndex);
			}

			// Save the door ids from any FrontDoors as they exist on the lot.
			Door frontDoor = GetFrontDoor(eFrontDoorType.User);
			if (frontDoor != null)
			{
				int objIndex = objIdTable.GetIndex(frontDoor.ObjectId);
				writer.WriteInt32(kOverrideFrontDoor, objIndex);
			}

            object virtualResident;
            // The three lists are written in parallel: entry i of each describes the same door,
            // its resident id, and whether that id is a household or a sim description. Residents
            // of any other type are skipped in all three so the indexes stay aligned.
            if (mSavedData.mDoorsToVirtualResidentDictionary != null && mSavedData.mDoorsToVirtualResidentDictionary.Count > 0)
            {
                List<bool> tempIsHouseholdList = new List<bool>();

                // Arrays to track doorIds and Resident Id matches
                List<uint> tempDoorList = new List<uint>();
                List<ulong> tempResidentList = new List<ulong>();

                foreach (KeyValuePair<ObjectGuid, object> entry in mSavedData.mDoorsToVirtualResidentDictionary)
                {
                    virtualResident = entry.Value;
                    Household visitingHouseholdVirtualResident = virtualResident as Household;
                    if (visitingHouseholdVirtualResident != null)
                    {
                        // Remember that this is a household
                        tempIsHouseholdList.Add(true);

                        // Track the visiting household's HouseholdId
                        tempResidentList.Add(visitingHouseholdVirtualResident.HouseholdId);

                        // Now Track the incoming DoorId which both of these are paired with.
                        tempDoorList.Add((uint)objIdTable.GetIndex(entry.Key));
                    }
                    else
                    {
                        SimDescription sdVirtualResident = virtualResident as SimDescription;
                        if (sdVirtualResident != null)
                        {
                            tempIsHouseholdList.Add(false);
                            tempResidentList.Add(sdVirtualResident.SimDescriptionId);
                            tempDoorList.Add((uint)objIdTable.GetIndex(entry.Key));
                        }
                    }
                }

                if (tempDoorList.Count > 0)
                {
                    // Write out the arrays
                    writer.WriteBool(kDoorIsHouseholdList, tempIsHouseholdList.ToArray());
                    writer.WriteUint32(kDoorList, tempDoorList.ToArray());
                    writer.WriteUint64(kResidentList, tempResidentList.ToArray());
                }
            }


			int objIdIndex;
			uint objIndexInterest;
			IPropertyStreamWriter childWriter;
			bool success;
			foreach (IGameObject obj in objs)
			{
				if ((!(obj is Sim)) && (!obj.InInventory) && (!(obj is PlumbBob)))
				{
					objIdIndex = objIdTable.GetIndex(obj.ObjectId);
                    if (objIdIndex != -1)
					{
						objIndexInterest = (uint)objIdIndex;
                        childWriter = writer.CreateChild(objIndexInterest);
						try
						{
							success = obj.ExportContent(resKeyTable, objIdTable, childWriter);
						}
						catch (Exception)
						{
							// An exception during an object's export is treated like a failed
							// export: its child block is cancelled and its id invalidated, so it
							// is left out of the saved object index list.
							success = false;
						}
                        if (!success)
                        {
                            writer.CancelChild(objIndexInterest);
                            objIdTable.InvalidateId(obj.ObjectId);
                        }
                        else
                        {
                            // A child writer that wrote nothing is cancelled rather than
                            // committed, so empty objects leave no child block; their ids stay
                            // valid and are still listed under kHashObjects.
                            if (childWriter.Count > 0)
                            {
                                writer.CommitChild();
                            }
                            else
                            {
                                writer.CancelChild(objIndexInterest);
                            }
                        }
					}
				}
			}

			// Only ids still valid in the table are listed, so objects invalidated by a failed
			// export above are not restored on import.
			List<uint> objectIndexes = new List<uint>(objs.Length);
			int objIdTablecount = objIdTable.Count;
			for (int i=0; i<objIdTablecount; i++)
			{
				if (objIdTable[i] != ObjectGuid.InvalidObjectGuid)
				{
					objectIndexes.Add((uint)i);
				}
			}

            if (TombRoomManager != null)
            {
                TombRoomManager.OnPostExport();
            }
            
            foreach (ISlidingBookcase sb in sbs)
            {
                sb.FogIfUnexplored();
            }

            return writer.WriteUint32(kHashObjects, objectIndexes.ToArray());
		}

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Do script stuff from mLatestNewspaper
			int snapshotIndex;
			reader.ReadInt32(kLatestNewspaper, out snapshotIndex, -1);
			if (snapshotIndex != -1)
			{
				mLatestNewspaper = GameObject.GetObject<INewspaper>(objIdTable[snapshotIndex]);
			}

            // Cleared first so a lot imported without door lists does not keep lists from an
            // earlier import.
            mImportedDoorIsHouseholdList = null;
		    mImportedDoorList = null;
            mImportedResidentList = null;

            // Now try to load from the doorLists
            uint[] dList = null;
            // All three parallel lists must read successfully; if any one is missing, all are
            // discarded so no partial door-to-resident mapping is kept.
            if (!reader.ReadBool(kDoorIsHouseholdList, out mImportedDoorIsHouseholdList) ||
                !reader.ReadUint32(kDoorList, out dList) ||
                !reader.ReadUint64(kResidentList, out mImportedResidentList))
            {
                mImportedDoorIsHouseholdList = null;
                mImportedDoorList = null;
                mImportedResidentList = null;
            }
            else
            {
                // We have lists, transform these list into objectGuids
                mImportedDoorList = new List<ObjectGuid>();
                foreach (uint guidIndex in dList)
                {
                    mImportedDoorList.Add(objIdTable[(int)guidIndex]);
                }
            }

            // PutObjects Back
            uint[] objectIndexes;
            // Without the object index list nothing can be restored, so the import fails here
            // before any object is touched.
            if (!reader.ReadUint32(kHashObjects, out objectIndexes))
            {
                return false;
            }

			foreach (uint objectIndex in objectIndexes)
			{
                IGameObject obj = GameObject.GetObject <IGameObject> (objIdTable[(int)objectIndex]);
				if (obj != null)
				{
					IPropertyStreamReader childReader = reader.GetChild(objectIndex);
					if (childReader != null)
					{
						bool success;
						try
						{
							success = obj.ImportContent(resKeyTable, objIdTable, childReader);
						}
						catch (Exception)
						{
							success = false;
						}
						if (!success)
						{
							obj.Destroy();
						}
					}
				}
			}

			// Yields once so the destroys above are processed before EnsureLotObjects runs and
			// recreates any required lot objects that went missing.
			Simulator.Sleep(0); // flush out destroys before calling EnsureLotObjects

            EnsureLotObjects(true, true);

            RefreshObjectCaches();

            // Invalidating the cached front door and route forces them to be recalculated against
            // the objects just restored.
            FrontDoorCalculatedValidated = false;
            BestRouteIntoLotLocationValidated = false;
            GetFrontDoor(eFrontDoorType.UserIfPossible);
			
            // Load the door ids from any FrontDoors that were on the lot.
			reader.ReadInt32(kOverrideFrontDoor, out snapshotIndex, -1);
			if (snapshotIndex != -1)
			{
				Door door = GameObject.GetObject<Door>(objIdTable[snapshotIndex]);
				if (door != null)
				{
					SetFrontDoor(door, eFrontDoorType.User, true);
				}
			}
			objIdTable.InvokePostImportCallbacks();

            if (TombRoomManager.CreateOrRemoveTombRoomManagerFromLotAsNecessary(this))
            {
                TombRoomManager.OnPostImport();
            }

            UpdateRoomMarkers();

            // Fog if unexplored.
            ISlidingBookcase[] sbs = this.GetObjects<ISlidingBookcase>();
            foreach (ISlidingBookcase sb in sbs)
            {
                sb.FogIfUnexplored();
            }

            ElevatorInterior.ElevatorPortalComponent.UpdateAllElevatorPortalsOnLot(this);

            if (mOnPortalPathPlanHandler != null)
            {
                Route.SetPortalLockStatus(this.LotId, true);
                mbNeedPrivacyUpdate = true;
            }

            return true;
		}
		
		#endregion

		private void CreateNeighborActivityTimers()
		{
			// We only want to do neighborhood activities in the live game.
			if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch == true)
			{
				return;
			}

			UpdateCheckMailTimer(false);

			UpdateEmptyTrashTimer(false);

			UpdateGardenOutsideTimer(false);
		}

		/// <summary>
		/// Checks to see if there is a sim at home, if they don't a new check mail alarm is created to try again later.
		/// </summary>
		private void CheckMail()
		{
			// See if autonomy is off, abort if so
			if (AutonomyRestrictions.IsTotallyOffForAllSims == true)
			{ return; }

			// Cycle through all the sims on the lot, find one thats at home
			foreach (Sim sim in GetSims())
			{
				if ((sim.IsAtHome == true) && (sim.SimDescription.TeenOrAbove == true) && (sim.IsSelectable == false) && 
					(sim.InteractionQueue.IsInteractionQueueEmpty() == true))
				{
					// If the sim is a teen+, not selectable and has an empty interaction queue... we will have them check your mail
					MakeSimCheckMail(sim);
					// Then we reset our alarm for tomorrow
					UpdateCheckMailTimer(true);
					return;
				}
			}

			// If there is still time left today we just create a new mail timer to try again later...
			float currentTime = SimClock.Hours24;
			// If another retry would fall past kMailCheckEndTime, the next attempt moves to a
			// random time tomorrow; otherwise it retries after kMailCheckTimerIncrease hours.
			if ((currentTime + kMailCheckTimerIncrease) > kMailCheckEndTime)
			{
				// But if it is too late we need to create a new alarm for tomorrow
				UpdateCheckMailTimer(true);
			}
			else
			{
				mCheckMailTimer = AlarmManager.AddAlarm(kMailCheckTimerIncrease, TimeUnit.Hours, CheckMail, "Neighbor activity: checking mail", 
					AlarmType.NeverPersisted, this);
			}
		}

		/// <summary>
		/// Called from CheckMail to set up the mail checking alarm.
		/// </summary>
		/// <param name="add24">true if we want it to be set for tommorrow, false if it should use normal times</param>
		private void UpdateCheckMailTimer(bool add24)
		{
			// Get the exact time and find how much time we need to add to time it for the morning time
			DateAndTime currentTime = SimClock.CurrentTime();
			float randomTime = RandomUtil.GetFloat(kMailCheckBeginTime, kMailCheckEndTime);
			float currentHours = currentTime.Hour;
			// The delay is relative to the current hour; for example at hour 10 with a random time
			// of 8.5 it is -1.5, or 22.5 hours when add24 is set.
			float timeIncrease = randomTime - currentHours;

			// If add24 is true we need to make this timer for tommorow instead
			if (add24 == true)
			{
				timeIncrease += 24f;
			}

			// Our new mail check timer is set for the next day at the designated morning time
			mCheckMailTimer = AlarmManager.AddAlarm(timeIncrease, TimeUnit.Hours, CheckMail, "Neighbor activity: checking mail", 
				AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Called from CheckMail to make the sims do the dirty work of checking the mail.
		/// </summary>
		/// <param name="sim">The sim to check the mail.</param>
		private void MakeSimCheckMail(Sim sim)
		{
			// Community lots have no neighbors checking mail.
			if (LotType == LotType.Community)
			{
				return;
			}

			Mailbox mailbox = this.FindMailbox();
			if (mailbox != null)
			{
				InteractionInstance checkMailManually = Mailbox.GetMail.FakeSingleton.CreateInstance(mailbox, sim,
					new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, false);

				// Duplicate checking keeps repeated checks from queueing the same mail interaction
				// twice.
				sim.InteractionQueue.AddAfterCheckingForDuplicates(checkMailManually);
			}
		}
	}
}
