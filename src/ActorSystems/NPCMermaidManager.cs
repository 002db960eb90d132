/*
 * Keeps a special mermaid household topped up once a day and sends its members who are not yet in
 * the world to dive lots on request. Requests are stored per lot id in a shared dictionary whose
 * value is the number of mermaids sent, with 0 meaning "pending". A one-minute alarm batches those
 * requests into HandleNPCMermaidRequests, which calls BringMermaidTowniesToDiveLot to spawn
 * mermaids outside the lot and queue a dive toward its centre. ClearNPCMermaidToDiveLotRequest
 * counts them back down. Shutdown nulls the dictionary, so every request method does nothing until
 * Startup rebuilds it, and nested debug interactions expose these actions under a "Mermaids..."
 * menu.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActorSystems
{
	public class NPCMermaidManager
	{
		/// <summary>
		/// Target count of mature mermaid townies on a dive lot; BringMermaidTowniesToDiveLot
		/// spawns only the shortfall, so with 2 and one already present it spawns one.
		/// </summary>
		[TunableComment("Desired Number of NPC Mermaids on a Dive Lot when the do appear")]
		[Tunable]
		private static int kNumNPCMeramidsOnDiveLot = 2;

        /// <summary>
        /// Rolled with RandomUtil.RandomChance only when a lot has no request entry yet; a lot that
        /// already has an entry is not rolled again.
        /// </summary>
        [Tunable]
        [TunableComment("Percent Chance 0-100 for an NPC Mermaid to be brought to a Dive Lot")]
        private static float kPercentChanceOfMermaidOnDiveLot = 80f;

		/// <summary>
		/// RefreshMermaidHousehold uses index 0 in IslandParadise and index 1 elsewhere, adding at
		/// most one Sim per call, so an empty household reaches 4 only after four refreshes.
		/// </summary>
		[Tunable]
		[TunableComment("Number of NPC Mermaids in the Special NPC Mermaid Household. 0th index: EP10 world. 1st index: every other world.")]
		private static int[] kMermaidHouseholdMembers = { 4, 1 };

		/// <summary>
		/// One of these ages is picked at random for each Sim that RefreshMermaidHousehold creates.
		/// </summary>
		[Tunable]
		[TunableComment("List of valid ages for members of the Special NPC Mermaid Household")]
		public static CASAgeGenderFlags[] kMermaidHouseholdValidAges = { CASAgeGenderFlags.Teen, CASAgeGenderFlags.YoungAdult, CASAgeGenderFlags.Adult };

        /// <summary>
        /// Passed to AddAlarmDay with DaysOfTheWeek.All, so the refresh runs once on each day at
        /// this time.
        /// </summary>
        [Tunable]
        [TunableComment("The time of day when the Special NPC Mermaid Household gets refreshed and create and add new NPC mermaids to the household")]
        private static float kTimeOfDayToRefreshMermaidHousehold = 17.00f;

        [Tunable]
        [TunableComment("The social motive delta applied to NPC Mermaids when the Dive underwater. A float value less than 0 will promote more socials")]
        public static float kNPCMermaidDiveSocialDelta = -50f;

        /// <summary>
        /// Key is a lot id; value 0 marks a request waiting to be served, and a positive value is
        /// how many mermaids were sent there.
        /// </summary>
        private static Dictionary<ulong, int> sNPCMermaidDiveLotRequests = new Dictionary<ulong, int>();
        /// <summary>
        /// kInvalidHandle means no daily alarm is scheduled; Startup checks it so that calling
        /// Startup twice adds only one alarm.
        /// </summary>
        private static AlarmHandle sMermaidHouseholdRefreshAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Set when a request schedules the one-minute alarm and reset by HandleNPCMermaidRequests,
        /// so all requests made within that minute share one processing pass.
        /// </summary>
        private static AlarmHandle sMermaidServiceRequestsAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Does nothing in worlds without dive lots, which leaves the dictionary null there after a
		/// Shutdown.
		/// </summary>
		public static void Startup()
		{
			if (LotManager.sWorldHasDiveLots)
			{
				// Rebuilds the dictionary that Shutdown set to null.
				if (sNPCMermaidDiveLotRequests == null)
				{
					sNPCMermaidDiveLotRequests = new Dictionary<ulong, int>();
				}

				// This will need to be re-initialized when we import from a savegame so I'm not
				// concerned about persistence at this time.
				if (sMermaidHouseholdRefreshAlarm == AlarmHandle.kInvalidHandle)
				{
					sMermaidHouseholdRefreshAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfDayToRefreshMermaidHousehold,
												DaysOfTheWeek.All, RefreshMermaidHousehold, "NPC Mermaid Household Refresh Alarm",
										        AlarmType.NeverPersisted, Household.MermaidHousehold);
				}

			}
		}

		/// <summary>
		/// Removes both alarms and resets their handles, so a later Startup or request can schedule
		/// them again.
		/// </summary>
		public static void Shutdown()
		{
            AlarmManager.Global.RemoveAlarm(sMermaidServiceRequestsAlarm);
            AlarmManager.Global.RemoveAlarm(sMermaidHouseholdRefreshAlarm);
			sMermaidServiceRequestsAlarm = AlarmHandle.kInvalidHandle;
			sMermaidHouseholdRefreshAlarm = AlarmHandle.kInvalidHandle;
			// While this is null, every request, clear and handling method returns at once.
			sNPCMermaidDiveLotRequests = null;
		}

		/// <summary>
		/// Uses the tuned chance; the debug interaction calls the overload directly with 100.
		/// </summary>
		public static void RequestNPCMermaidToDiveLot(Lot lot)
		{
			RequestNPCMermaidToDiveLot(lot, kPercentChanceOfMermaidOnDiveLot);
		}

        /// <summary>
        /// The lot must not be null because LotId is read from it directly. A lot with no entry
        /// gets a 0 entry only if the chance roll succeeds. An entry already at 0 stays pending. A
        /// positive entry is checked against how many household mermaids still have a terrain
        /// interaction aimed at this lot.
        /// </summary>
        public static void RequestNPCMermaidToDiveLot(Lot lot, float percentChanceOfMermaidOnDiveLot)
        {
            if (Household.MermaidHousehold == null || sNPCMermaidDiveLotRequests == null)
            {
                return;
            }

            ulong lotId = lot.LotId;
            int numMermaids = 0;

            // If an entry isn't found, create one by chance to save on another 4x for loop and
            // another lookup
            if (!sNPCMermaidDiveLotRequests.TryGetValue(lotId, out numMermaids))
            {
                if (RandomUtil.RandomChance(percentChanceOfMermaidOnDiveLot))
                {
                    sNPCMermaidDiveLotRequests.Add(lotId, 0);
                }
            }
            else if (numMermaids != 0)
            {
                // Each Sim adds at most one to this count, because the inner loop breaks on its
                // first matching interaction.
                int numMatches = 0;

                foreach (SimDescription simDesc in Household.MermaidHousehold.SimDescriptions)
                {
                    Sim sim = simDesc.CreatedSim;
                    if (sim != null)
                    {
                        foreach (InteractionInstance interaction in sim.InteractionQueue.InteractionList)
                        {
                            TerrainInteraction terrainInteraction = interaction as TerrainInteraction;
                            if (terrainInteraction != null)
                            {
                                Lot targetLot = terrainInteraction.GetTargetLot();
                                if (targetLot == lot)
                                {
                                    ++numMatches;
                                    break;
                                }
                            }
                        }
                    }
                }
                // If we counted a different number of mermaids than what was on record,
                // we need to update our record.
                if (numMatches != numMermaids)
                {
                    // Resetting to 0 rather than to numMatches marks the lot as pending again. For
                    // example, with a record of 2 and only 1 mermaid still heading there, the next
                    // pass tops the lot up to kNumNPCMeramidsOnDiveLot.
                    sNPCMermaidDiveLotRequests[lotId] = 0;
                }
            }

            // The alarm is scheduled even when the chance roll added no entry; the handler then
            // finds nothing for this lot.
            if (sMermaidServiceRequestsAlarm == AlarmHandle.kInvalidHandle)
            {
                sMermaidServiceRequestsAlarm = AlarmManager.Global.AddAlarm(1, TimeUnit.Minutes, HandleNPCMermaidRequests,
                                                                            "NPC Mermaid Requests Alarm",
                                                                            AlarmType.NeverPersisted, Household.MermaidHousehold);
            }
        }

		/// <summary>
		/// Decrements the lot's count and removes the entry once it reaches 0 or below. A count of
		/// 2 becomes 1 and is kept, while 1 drops to 0 and is removed. A pending entry of 0 is
		/// removed at once, which cancels the request.
		/// </summary>
		public static void ClearNPCMermaidToDiveLotRequest(Lot lot)
		{
			if (Household.MermaidHousehold == null || sNPCMermaidDiveLotRequests == null)
			{
				return;
			}

			int totalMatches = 0;
			ulong lotId = lot.LotId;
			if (sNPCMermaidDiveLotRequests.TryGetValue(lotId, out totalMatches))
			{
				if (totalMatches > 0)
				{
					sNPCMermaidDiveLotRequests[lotId] = --totalMatches;
				}
				// Don't remove from the list if we aren't done because we still have mermaids to work toward.
				if (totalMatches <= 0)
				{
					sNPCMermaidDiveLotRequests.Remove(lotId);
				}
			}
		}

        /// <summary>
        /// Runs from the one-minute alarm. It first collects lot ids and only afterwards changes
        /// the dictionary, because a Dictionary cannot be modified while it is being enumerated.
        /// </summary>
        public static void HandleNPCMermaidRequests()
        {
            if (Household.MermaidHousehold == null || sNPCMermaidDiveLotRequests == null)
            {
                return;
            }

            // Get dive lots with no NPC Mermaids on them
            List<ulong> dirtyDiveLots = new List<ulong>();
            List<ulong> invalidDiveLots = new List<ulong>();
            foreach (KeyValuePair<ulong, int> keyValue in sNPCMermaidDiveLotRequests)
            {
                ulong lotId = keyValue.Key;
                Lot lot = LotManager.GetLot(lotId);
                if (lot != null)
                {
                    // Only pending lots are served; lots that already have mermaids recorded are
                    // left alone.
                    if (keyValue.Value == 0)
                    {
                        dirtyDiveLots.Add(lotId);
                    }
                }
                else
                {
                    // Ids whose lot can no longer be found are dropped below rather than kept
                    // forever.
                    invalidDiveLots.Add(lotId);
                }

            }

            if (dirtyDiveLots.Count > 0)
            {
                // Entries are written here after the enumeration has finished, so assigning values
                // and removing keys is allowed.
                foreach (ulong lotId in dirtyDiveLots.ToArray())
                {
                    int population = BringMermaidTowniesToDiveLot(lotId);
                    if (population > 0)
                    {
                        sNPCMermaidDiveLotRequests[lotId] = population;
                    }
                    else
                    {
                        // A result of 0 means the lot was already at its target, had no mermaids
                        // available, or no dive could be queued, and in each case the request is
                        // dropped instead of being retried.
                        sNPCMermaidDiveLotRequests.Remove(lotId);
                    }
                }
            }

            // Remove any invalid dive lots
            foreach (ulong lotId in invalidDiveLots)
            {
                sNPCMermaidDiveLotRequests.Remove(lotId);
            }

            // Clearing the handle lets the next request schedule a fresh alarm.
            sMermaidServiceRequestsAlarm = AlarmHandle.kInvalidHandle;
        }

		/// <summary>
		/// FindPlaceOutsideLot moves mermaidDest from the lot's entry point to a spot outside the
		/// lot. genealogyOwnerId is passed in as 0, and whatever comes back is ignored.
		/// </summary>
		private static Sim InstantiateMermaidOutsideLot(Lot lot, SimDescription simDesc, ResourceKey outfitResourceKey)
		{
			uint genealogyOwnerId = 0;
			Vector3 mermaidDest = lot.EntryPoint();
			LotManager.FindPlaceOutsideLot(lot, ref genealogyOwnerId, ref mermaidDest);
			return simDesc.Instantiate(mermaidDest, outfitResourceKey);
		}

		/// <summary>
		/// Returns how many mermaids had a dive successfully queued. It returns 0 when there is no
		/// mermaid household, the lot is missing, or the lot already holds enough mature mermaid
		/// townies.
		/// </summary>
		public static int BringMermaidTowniesToDiveLot(ulong lotId)
		{
			if (Household.MermaidHousehold == null)
			{
				return 0;
			}

			Lot diveLot = LotManager.GetLot(lotId);
			if (diveLot == null)
			{
				return 0;
			}

            List<Sim> matureMermaidTownies = diveLot.GetSims(IsMatureMermaidTownie);
            // For example, a target of 2 with 1 already on the lot gives 1; a target of 2 with 3
            // present gives -1, which returns 0 below.
            int numMatureSimsToInstantiate = kNumNPCMeramidsOnDiveLot - matureMermaidTownies.Count;

			if (numMatureSimsToInstantiate <= 0)
			{
				return 0;
			}

			int numMatureSimsInstantiated = 0;
			for (int j = 0; j < numMatureSimsToInstantiate; ++j)
			{
				// The list is rebuilt on each pass because a description that was just
				// instantiated now has a CreatedSim and drops out. When the list is empty, that
				// pass spawns nobody.
				List<SimDescription> mermaidVisitors = GetValidMermaidVisitors();

				if (mermaidVisitors.Count > 0)
				{
					SimDescription randomMatureMermaidTownie = RandomUtil.GetRandomObjectFromList(mermaidVisitors);
					// The mermaid is spawned in their first swimwear outfit.
					SimOutfit outfit = randomMatureMermaidTownie.GetOutfit(OutfitCategories.Swimwear, 0);
					ResourceKey outfitResourceKey = outfit.Key;
					Sim mermaid = InstantiateMermaidOutsideLot(diveLot, randomMatureMermaidTownie, outfitResourceKey);

					if (mermaid != null)
					{
						// RequiredNPCBehavior priority is used when creating the dive, which
						// targets the terrain singleton.
						GoHereAndScubaDive diveInteraction = GoHereAndScubaDive.Singleton.CreateInstance(Terrain.Singleton, mermaid, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false) as GoHereAndScubaDive;

						// Push destination interaction to underwater part of dive lot, using GoHereAndScubaDive
						Vector3 mermaidDest = diveLot.GetCenterPosition();
						// Only the height is replaced, using World.GetLevelHeight at level 1 for
						// the centre's x and z.
						mermaidDest.y = World.GetLevelHeight(mermaidDest.x, mermaidDest.z, 1);

						diveInteraction.SetDestination(mermaidDest);

						// The hit is typed as both terrain and ocean, and its point matches the
						// destination.
						diveInteraction.Hit = new GameObjectHit(GameObjectHitType.Terrain | GameObjectHitType.Ocean);
						diveInteraction.Hit.mPoint = mermaidDest;

						// Only accepted interactions are counted; a Sim whose dive the queue
						// rejects stays instantiated but does not add to the total.
						if (mermaid.InteractionQueue.Add(diveInteraction))
						{
							++numMatureSimsInstantiated;
						}
					}
				}
			}

			return numMatureSimsInstantiated;
		}

		/// <summary>
		/// Returns household members who are mermaids and not yet instantiated. The list is empty
		/// when the household is missing.
		/// </summary>
		public static List<SimDescription> GetValidMermaidVisitors()
		{
			List<SimDescription> validToInstantiate = new List<SimDescription>();

			Household mermaidTowns = Household.MermaidHousehold;

			if (mermaidTowns != null)
			{
				foreach (SimDescription simDesc in mermaidTowns.SimDescriptions)
				{
					if ((simDesc.CreatedSim == null) && simDesc.IsMermaid)
					{
						validToInstantiate.Add(simDesc);
					}
				}
			}

			return validToInstantiate;
		}

		/// <summary>
		/// Called by the daily alarm and by the debug refresh. Each call adds at most one Sim, so
		/// in IslandParadise a household of 3 with a target of 4 gains one member, and at 4 or more
		/// nothing happens.
		/// </summary>
		public static void RefreshMermaidHousehold()
		{
			// If there isn't the special NPC mermaid household, we shouldn't add any Sims to it.
			if ( Household.MermaidHousehold == null )
			{
				return;
			}

			int numMembers = (GameUtils.GetCurrentWorld() == WorldName.IslandParadise)
								? kMermaidHouseholdMembers[0] 
								: kMermaidHouseholdMembers[1];

			if ( Household.MermaidHousehold.NumMembers < numMembers )
			{
				CASAgeGenderFlags newSimAge = RandomUtil.GetRandomObjectFromList( kMermaidHouseholdValidAges );
				CASAgeGenderFlags newSimGender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;

				WorldName currWorld = GameUtils.GetCurrentWorld();

                SimDescription simDesc = Genetics.MakeSim( newSimAge, newSimGender, currWorld, 0xFFFFFFFF );
                // The new Sim is made a mermaid before being named and added, so
                // GetValidMermaidVisitors will accept them.
                simDesc.OccultManager.AddOccultType(OccultTypes.Mermaid, true, false, false);
				simDesc.FirstName = SimUtils.GetRandomGivenName( simDesc.IsMale, currWorld );
				simDesc.LastName = SimUtils.GetRandomFamilyName( currWorld );

				// Adding silently and then calling OnHouseholdChanged links the description to the
				// household.
				Household.MermaidHousehold.AddSilent( simDesc );
				simDesc.OnHouseholdChanged( Household.MermaidHousehold, false );
			}
		}

		/// <summary>
		/// Filter used with diveLot.GetSims to count mermaids already on a lot; a Sim must be both
		/// a mature mermaid and a townie.
		/// </summary>
		public static bool IsMatureMermaidTownie(Sim sim)
		{
			SimDescription simDesc = sim.SimDescription;
			return simDesc.IsMatureMermaid && simDesc.IsTownie;
		}

		/// <summary>
		/// Builds one notification that reports mermaid counts for the mermaid household, townie
		/// households, households living in the world, and the service NPC household.
		/// </summary>
		public sealed class DEBUG_HowManyMermaidsInWorld : ImmediateInteraction<Sim, Sim>
		{
			protected override bool Run()
			{
				List<Household> households = new List<Household>();
				string str = string.Empty;

				// The single household is wrapped in a list so it can reuse
				// GetMermaidPopulationString; the list is cleared before it is reused for
				// NpcHousehold.
				households.Add(Household.MermaidHousehold);
				str += "Mermaid Household:\n";
				str += GetMermaidPopulationString(households);
				households.Clear();

				str += "Mermaid Townies:\n";
				str += GetMermaidPopulationString(Household.GetTownieHouseholds());
				str += "Mermaid Residents:\n";
				str += GetMermaidPopulationString(Household.GetHouseholdsLivingInWorld());
				
				households.Add(Household.NpcHousehold);
				str += "Mermaid Service NPCs:\n";
				str += GetMermaidPopulationString(households);
				households.Clear();

                StyledNotification.Format format = new StyledNotification.Format(str,
                                                    StyledNotification.NotificationStyle.kGameMessageNegative );
                StyledNotification.Show( format );
				return true;
			}

			/// <summary>
			/// Puts each mermaid into exactly one group, checking ghost first, then teen or above,
			/// then young. Each mermaid gets a name line tagged with their lot, or with "[Not In
			/// World]" if they have no created Sim. A created Sim with no current lot gets no
			/// bracket at all.
			/// </summary>
			private string GetMermaidPopulationString(List<Household> townieHouseholds)
			{
				List<Household> mermaidHouseholds = new List<Household>();
				List<SimDescription> youngMermaids = new List<SimDescription>();
				List<SimDescription> matureMermaids = new List<SimDescription>();
				List<SimDescription> ghostMermaids = new List<SimDescription>();
				string townieNamesString = string.Empty;

				foreach (Household household in townieHouseholds)
				{
					bool containsMermaid = false;

					foreach (SimDescription simDesc in household.AllSimDescriptions)
					{
						if (simDesc.IsMermaid)
						{
							containsMermaid = true;

							if (IsGhost(simDesc))
							{
								ghostMermaids.Add(simDesc);
								townieNamesString += simDesc.FullName + " (Ghost)";
							}
							else if (simDesc.TeenOrAbove)
							{
								matureMermaids.Add(simDesc);
								townieNamesString += simDesc.FullName + " (Mature)";
							}
							else
							{
								youngMermaids.Add(simDesc);
								townieNamesString += simDesc.FullName + " (Young)";
							}

							Sim targetMermaid = simDesc.CreatedSim;

							if (targetMermaid != null)
							{
								Lot curLot = targetMermaid.LotCurrent;

								if (curLot != null)
								{
									string lotName = curLot.Name;
									// The lot id is used instead when the lot has no name.
									if (string.IsNullOrEmpty(lotName))
									{
										lotName = curLot.LotId.ToString();
									}
									townieNamesString += "[Lot:" + lotName + "]";
								}
							}
							else
							{
								townieNamesString += "[Not In World]";
							}

							townieNamesString += "\n";
						}
					}

					if ( containsMermaid )
					{
						mermaidHouseholds.Add(household);
					}
				}

				string str = string.Empty;
				// The count lines come before the list of names.
				str += "Households with Mermaids: " + mermaidHouseholds.Count + "\n ";
				str += "Young Mermaids: " + youngMermaids.Count + "\n ";
				str += "Mature Mermaids: " + matureMermaids.Count + "\n ";
				str += "Ghost Mermaids: " + ghostMermaids.Count + "\n ";

				str += townieNamesString;
				return str;
			}

			/// <summary>
			/// Any one of three conditions counts, so a dead mermaid is reported in the ghost group
			/// even without the ghost occult type.
			/// </summary>
			private bool IsGhost(SimDescription simDesc)
			{
				if ((simDesc.OccultManager != null) && (simDesc.OccultManager.HasOccultType(OccultTypes.Ghost)))
				{
					return true;
				}

				if (simDesc.IsGhost)
				{
					return true;
				}

				if (simDesc.IsDead)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Test always passes, and GetPath places this under the "Mermaids..." submenu.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_HowManyMermaidsInWorld>, IScubaDivingInteractionDefinition
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "How Many Mermaids In World";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Mermaids..." };
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}

		public sealed class DEBUG_BringMermaidTownieToDiveLot : ImmediateInteraction<Sim, Sim>
		{
			protected override bool Run()
			{
				// This only acts on a community lot of the kEP10_MerPeninsula subtype. The 100
				// chance makes sure a missing entry is always created.
				if (Actor.LotCurrent.IsCommunityLotOfType(CommercialLotSubType.kEP10_MerPeninsula))
				{
					NPCMermaidManager.RequestNPCMermaidToDiveLot(Actor.LotCurrent, 100f);
				}

				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_BringMermaidTownieToDiveLot>, IScubaDivingInteractionDefinition
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Request a Mermaid Townie To Dive Lot";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Mermaids..." };
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}

		public sealed class DEBUG_PushHiddenCaySocialCallback : ImmediateInteraction<Sim, Sim>
		{
			protected override bool Run()
			{
				// The water version of the callback is used when the target is scuba diving, and
				// the land version otherwise.
				if ( Target.Posture is ScubaDiving )
				{
					SocialCallback.OnMermaidWaterAskAboutSecret(Actor, Target, string.Empty, null, this);					
				}
				else
				{
					SocialCallback.OnMermaidLandAskAboutSecret(Actor, Target, string.Empty, null, this);
				}

				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_PushHiddenCaySocialCallback>, IScubaDivingInteractionDefinition
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Push Show Hidden Cay Social Callback";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// This debug action is offered only on targets that are mermaids.
					if ( !target.SimDescription.IsMermaid )
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Mermaids..." };
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}

		public sealed class DEBUG_RefreshMermaidHousehold : ImmediateInteraction<Sim, Sim>
		{
			protected override bool Run()
			{
				// This is the same method the daily alarm calls, so each use adds at most one
				// household member.
				RefreshMermaidHousehold();
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_RefreshMermaidHousehold>, IScubaDivingInteractionDefinition
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Refresh Mermaid Household";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Mermaids..." };
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();
		}
	}
}
