/*
 * Runs the pet adoption features: adopting from the pools through a social worker, buying and
 * breeding horses, giving pets up, and a timed cycle that places a litter of newborn pets in a
 * neighbouring household. Three alarms drive that cycle: a daily pool refresh, an adding alarm
 * that creates a litter and starts a removal alarm, and a removal alarm that clears the litter and
 * restarts the adding alarm. The current litter lives in one static NeighborAdoption object, and
 * every helper checks it for null. While it exists, teen-or-older members of the litter's
 * household offer an adopt interaction, and the active household's older sims get a map tag
 * pointing at that lot.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;



namespace Sims3.Gameplay.PetSystems
{
	/// <summary>
	/// All state is static, so the static litter and the three alarm handles are shared by every
	/// caller. Startup must run before the alarms exist, and Shutdown tears them down again.
	/// </summary>
	public static class PetAdoption
	{
		/// <summary>
		/// Base key that the public constants and LocalizeString prefix, so each key reads as this
		/// base, a colon, then the entry name.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/PetSystems/PetAdoption";
		public const string kNoEnoughPetLocalizationKey = sLocalizationKey + ":NoEnoughPet";
		public const string kPetOnTheWayLocalizationKey = sLocalizationKey + ":PetOnTheWay";
		public const string kPutPetUpOnTheWayLocalizationKey = sLocalizationKey + ":PutPetUpOnTheWay";
		public const string kNoPetToPutUpLocalizationKey = sLocalizationKey + ":NoPetToPutUp";
		/// <summary>
		/// Appends the entry name to the base key and passes the sim's gender through, so gendered
		/// strings resolve for that sim.
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// A two-element range, read as index 0 to index 1, for how many pets each pool loses on
		/// every daily refresh. Each pool rolls its own count.
		/// </summary>
		[TunableComment("Range of Pets number need to be removed")]
		[Tunable]
		private static int[] kRefreshNumber = new int[] { 1, 3};
		/// <summary>
		/// Each adopt pool, for cats, dogs and horses, must hold at least this many pets for
		/// HasEnoughPetsToAdopt to return true.
		/// </summary>
		[Tunable]
		[TunableComment("Minimum number of pets in the pool available to adoption, same to every species")]
		private static int kMinPetNumberInPoolForAdoption = 3;
		/// <summary>
		/// A range for the litter size. CreatePetByMom further clamps the roll to the free pet
		/// slots in the mother's household.
		/// </summary>
		[Tunable]
		[TunableComment("Range of Pets number will be available in a household to adopt from")]
		private static int[] kNeighborLitterNumber = new int[] { 1, 3 };
		/// <summary>
		/// A range from which StartNeighborLitterAddingAlarm rolls the number of days to wait
		/// before creating the next litter.
		/// </summary>
		[TunableComment("How often to add a pet in the neighborhood, pick a day inside the range")]
		[Tunable]
		private static int[] kNeighborLitterAddDays = new int[] { 2, 5 };// in sim days
		/// <summary>
		/// Fixed number of days a litter stays before NeighborPetRemoveCallBack clears it, unless
		/// every pup is adopted first.
		/// </summary>
		[TunableComment("How long the litter will exist in the neighborhood")]
		[Tunable]
		private static int kNeighborLitterRemoveDays = 5;//in sim days
		/// <summary>
		/// A member of the litter household whose liking toward an at-home active sim reaches this
		/// value triggers the litter phone call.
		/// </summary>
		[Tunable]
		[TunableComment("If the litter household has someone has Threshold LTR with Active Household, they will call you")]
		private static int kLTRThreshold = 50;
		/// <summary>
		/// Timeout passed to PhoneService.PlaceCall for the litter call.
		/// </summary>
		[TunableComment("Time out in minutes when litter household make call")]
		[Tunable]
		private static float kLitterCallTimeOut = 30;//in minutes
		/// <summary>
		/// Read-only access to the trait-count range, so outside code can read it without being
		/// able to change the tunable.
		/// </summary>
		public static int[] PetTraitNum { get { return kPetTraitNum; } }
		[TunableComment("Number of trait will given to an adopt pet")]
		[Tunable]
		private static int[] kPetTraitNum = new int[] { 1, 3 };
		/// <summary>
		/// Amount added to the liking of each other household actor toward the new pet in
		/// PetAdoptionEndLTRUpdate.
		/// </summary>
		[TunableComment("When a pet is adopted to the household, give a LTR update")]
		[Tunable]
		public static float kLTRIncreaseAfterAdopted = 10f;

		/// <summary>
		/// Handles start invalid, and the Start helpers only add an alarm when the handle is
		/// invalid. Each callback and Shutdown must therefore reset its handle, or the alarm could
		/// never be started again.
		/// </summary>
		private static AlarmHandle sRefreshAlarm = AlarmHandle.kInvalidHandle;
		private static AlarmHandle sPetFromNeighborAddingAlarm = AlarmHandle.kInvalidHandle;
		private static AlarmHandle sPetFromNeighborRemovalAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Saved with the game, which is why Startup may find a litter already present and only
		/// needs to rebuild the interactions and the removal alarm.
		/// </summary>
		[PersistableStatic(false)]
		private static NeighborAdoption sNeighborAdoption = null;

		/// <summary>
		/// Social interaction, added to teen-or-older members of the litter household, that lets
		/// the actor pick and take home one pup from the current litter.
		/// </summary>
		private sealed class AdoptPetFromSim : SocialInteraction
		{
			public static readonly InteractionDefinition Singleton = new AdoptPetFromSim.Definition();

			private sealed class Definition : SocialInteraction.SocialInteractionDefinition < AdoptPetFromSim>
			{
				/// <summary>
				/// Greys out when the actor's household has no pet room. It also greys out, with a
				/// tooltip, when the litter is horses and the actor's home lot has virtual
				/// residential slots.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A null household also fails here, because CanAddPetInHouse returns false for
					// null.
					if (!CanAddPetInHouse(a.Household)) return false;

					Lot lot = a.LotHome;
					if (lot != null)
					{
						// Horses are refused on lots with virtual residential slots; AdoptPet and
						// CreatePetByHousehold apply the same rule to keep horses off such lots.
						if (lot.HasVirtualResidentialSlots && IsNeighborPetHorse())
						{
							greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "CannotAdoptHorse"));
							return false;
						}
					}

					return true;
				}
			}

			/// <summary>
			/// Sequence: a greet animation with both sims linked, then the litter picker, then the
			/// linked interaction is released. The adoption happens only after the sync completes,
			/// so a cancelled picker leaves both sims free and returns false.
			/// </summary>
			protected override bool Run()
			{
				// Bails out before creating the social jig if the two sims cannot be synchronised.
				if (!SafeToSync()) return false;

				SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;

				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, Localization.LocalizeString("Gameplay/Actors/Sim/AdoptPetFromSim:InteractionName"), false), true, false))
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("social_greet", "enter", "x", "y");
				SetParameter("GreetType", GreetType.Friendly);
				AnimateJoinSims("accept");

				// Shown while both sims are still in the greet state; it returns null when the
				// litter is empty or the player cancels.
				SimDescription pet = ShowPetInNeighborPicker();

				FinishLinkedInteraction(true);

				StandardExit();

				// Waits for the target's side to finish before the pet changes household, so the
				// target is not mid-interaction when FinishAdoption runs.
				WaitForSyncComplete();

				if (pet == null) return false;

				return FinishAdoption(pet);
			}

			/// <summary>
			/// Rechecks household room, because it can change between Test and the end of the
			/// picker. It moves the pup from the litter household into the actor's household, fires
			/// the adoption events and relationship boosts, and queues a trip home with the pet
			/// following.
			/// </summary>
			private bool FinishAdoption(SimDescription pet)
			{
				if (pet != null)
				{
					if (CanAddPetInHouse(Actor.Household))
					{

						// The pup was instantiated when the litter was made, so it is assumed to
						// have a created sim here.
						Sim petSim = pet.CreatedSim;

						//make sure the pet doesn't do anything very important preventing 
						//it from adding it to household
						petSim.InteractionQueue.CancelAllInteractions();
						petSim.SetObjectToReset();
						Simulator.Sleep(0);
						petSim.UpdateBlockTime();
						Actor.ShowTNSAndPlayStingIfSelectable("sting_pet_adopt", TNSNames.AdoptLitterTNS, Target, petSim, null, null, petSim.IsFemale, false, new object[] { petSim });

						// This removes the pup from both the litter list and its current
						// household, which must happen before Household.Add puts it into the
						// actor's household.
						PetAdoption.RemoveAdoptedPetFromNeighbor(pet);

						Actor.Household.Add(pet);

						// Adopting the last pup ends this litter early: the litter, tags and
						// removal alarm are cleared, and the adding alarm is restarted.
						if (!PetAdoption.HasNeighborLitterToAdopt())
						{
							PetAdoption.ResetNeighborAdoption();
						}

						Relationship.CheckAddHumanParentFlagOnAdoption(Actor, petSim);

						// Passes wasStray as false, so PetAdoptionEndEventHandle requires the pet
						// to already be in the actor's household, which the Add above ensures.
						PetAdoption.PetAdoptionEnd(petSim, Actor, false);

						// Builds a talk interaction for the pet, aimed at the actor. Its queue
						// result becomes the return value of Run.
						SocialInteractionA.Definition AdoptInteraction = new SocialInteractionA.Definition("Talk To Pet", new string[0], null, false);
						InteractionInstance instance = AdoptInteraction.CreateInstance(petSim, Actor, GetPriority(), false, false);

						List<Sim> pets = new List<Sim>();
						pets.Add(petSim);

						// The pet is listed as a follower, so it goes home together with the
						// actor.
						GoHome home = GoHome.Singleton.CreateInstance(Actor.LotHome, Actor, GetPriority(), false, false) as GoHome;
						home.SimFollowers = pets;

						// Both are put at the front of the actor's queue; the method reports
						// whether the second insertion succeeded.
						Actor.InteractionQueue.AddNext(home);
						return Actor.InteractionQueue.AddNext(instance);

					}
					else
					{
						Actor.ShowTNSIfSelectable(TNSNames.AdoptPetHouseholdFullFailTNS);
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Does nothing but shut the system down in the premade pet variant world, university
		/// worlds and future worlds. Elsewhere it resumes an existing litter or schedules a new
		/// one, and starts the daily pool refresh. The alarms are not persisted, so they are
		/// rebuilt on every call.
		/// </summary>
		public static void Startup()
		{
			// The else branch calls Shutdown, which also disposes any saved litter, so a loaded
			// litter does not survive into an excluded world.
			if (GameUtils.GetCurrentWorldType() != WorldType.PreMadePetVariant && !GameUtils.IsUniversityWorld() && !GameUtils.IsFutureWorld())
			{
				//load stray pet and adoption pet
				if (sNeighborAdoption != null)
				{
					//the rest of kNeighborLitterRemoveDays expired, but player was not in Edit Mode, so didn't get cleared
					sNeighborAdoption.AddInteractionToLotMember();

					//start removal timer
					StartNeighborLitterRemovalAlarm();
				}
				else
				{
					//start adding new litter timer
					StartNeighborLitterAddingAlarm();
				}

				//start refresh pool alarm
				if (sRefreshAlarm == AlarmHandle.kInvalidHandle)
				{
					// Fires once a day on every day of the week and trims the four pools through
					// RefreshCallBack.
					sRefreshAlarm = AlarmManager.Global.AddAlarmDay(0, DaysOfTheWeek.All, new AlarmTimerCallback(RefreshCallBack), //AlarmTimerCallback callback
						"PetAdoptionRefresh", AlarmType.NeverPersisted, Household.PetHousehold);	
				}
			}
			else
			{
				//turn off adoption system and other related things
				Shutdown();
			}
		}

		/// <summary>
		/// Removes all three alarms and resets their handles so a later Startup can add them again.
		/// It then disposes the current litter, along with a generated mother.
		/// </summary>
		public static void Shutdown()
		{
			AlarmManager.Global.RemoveAlarm(sPetFromNeighborAddingAlarm);
			sPetFromNeighborAddingAlarm = AlarmHandle.kInvalidHandle;

			AlarmManager.Global.RemoveAlarm(sPetFromNeighborRemovalAlarm);
			sPetFromNeighborRemovalAlarm = AlarmHandle.kInvalidHandle;

			AlarmManager.Global.RemoveAlarm(sRefreshAlarm);
			sRefreshAlarm = AlarmHandle.kInvalidHandle;

			// Clears the litter objects only; map tags are not touched here.
			RemoveNeighborAdoption();
		}

		/// <summary>
		/// True only for a cat, dog, little dog or horse whose household is the pet household and
		/// who is listed in the adopt pool for its species.
		/// </summary>
		public static bool IsAdoptablePet(SimDescription pet)
		{
			PetPoolType type = GetTypeBySpecies(pet.Species);

			//not an adoptable pet
			if (type == PetPoolType.None) return false;

			//don't show pets who are not in active household
			if (pet.Household == null || !pet.Household.IsPetHousehold) return false;

			//don't show pets who are not in the pet pool, this should never happen
			if (!PetPoolManager.IsPetInPoolType(pet, type)) return false;

			return true;
		}

		/// <summary>
		/// Same checks as IsAdoptablePet, but limited to horses and tested against the pool type
		/// the caller passes, so it also covers the buy and stallion pools.
		/// </summary>
		public static bool IsHorseInPetPool(SimDescription pet, PetPoolType type)
		{
			if (!pet.IsHorse)
			{
				return false;
			}

			//don't show pets who are not in active household
			if (pet.Household == null || !pet.Household.IsPetHousehold) return false;

			//don't show pets who are not in the pet pool, this should never happen
			if (!PetPoolManager.IsPetInPoolType(pet, type)) return false;

			return true;
		}

		/// <summary>
		/// Lets a selectable sim pick a pool pet, rename it and take the owner's last name, then
		/// asks the adoption social worker to deliver it. It returns true once the request is made,
		/// not when the pet arrives.
		/// </summary>
		public static bool AdoptPet(Sim owner, GameObject obj)
		{
			if (owner == null || !owner.IsSelectable)
			{
				return false;
			}

			Lot lot = owner.LotHome;
			if (lot == null) return false;

			// Horses are offered only when the home lot has no virtual residential slots.
			SimDescription petToAdopt = ShowAdoptPetPicker(!lot.HasVirtualResidentialSlots);
			if (petToAdopt == null) return false;

			if (owner.IsSelectable)
			{
				string title = Localization.LocalizeString (petToAdopt.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptStrayNameTitle");
				string description = Localization.LocalizeString (petToAdopt.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptStrayNameDescription");
				petToAdopt.FirstName = StringInputDialog.Show (title, description, petToAdopt.FirstName, CASBasics.GetMaxNameLength (), StringInputDialog.Validation.OnlyCharacters);
			}
			// Set outside the selectable check so the pet carries the owner's surname whether or
			// not the naming dialog ran.
			petToAdopt.LastName = owner.SimDescription.LastName;			

			// The confirmation notice depends on CanAdoptPets, but the service request below is
			// made either way.
			if (owner.SocialComponent.CanAdoptPets)
			{
				owner.ShowTNSIfSelectable(TNSNames.AdoptPetConfirmTNS, obj, null, new object[] { petToAdopt });
			}

			// Stores the pet on the service before the request; the social worker carries out the
			// actual transfer.
			CallPetAdoptionService(lot, owner, petToAdopt);

			return true;
		}

		/// <summary>
		/// Shows the buy-horse picker over the buy and sell pool and returns the chosen horse and
		/// the price reported by the dialog. On any failure both outputs are null and 0. Payment
		/// and the household move are not done here.
		/// </summary>
		public static bool BuyHorse(Sim owner, GameObject obj, out SimDescription horseToBuy, out int horseCost)
		{
			if (owner == null || !owner.IsSelectable)
			{
				horseToBuy = null;
				horseCost = 0;
				return false;
			}

			Lot lot = owner.LotHome;
			if (lot == null)
			{
				horseToBuy = null;
				horseCost = 0;
				return false;
			}

			int numbOfDong;
			// The dialog writes the cost through its out parameter, and the cost is copied to
			// horseCost only after a horse was picked.
			horseToBuy = ShowBuyHorsePicker(out numbOfDong);
			if (horseToBuy == null)
			{
				horseCost = 0;
				return false;
			}

			if (owner.IsSelectable)
			{
				string title = Localization.LocalizeString (horseToBuy.IsFemale, "Gameplay/Actors/Sim/BuyHorse:BuyHorseNameTitle");
				string description = Localization.LocalizeString (horseToBuy.IsFemale, "Gameplay/Actors/Sim/BuyHorse:BuyHorseNameDescription");
				horseToBuy.FirstName = StringInputDialog.Show (title, description, horseToBuy.FirstName, CASBasics.GetMaxNameLength (), StringInputDialog.Validation.OnlyCharacters);
                Audio.StartSound("sting_pet_adopt");
			}

			horseCost = numbOfDong;
			return true;
		}

		/// <summary>
		/// Same shape as BuyHorse, but it offers the stallion pool with the breeding flag and the
		/// mare's name. On success it returns the chosen stallion and its fee and plays the
		/// conception sting.
		/// </summary>
		public static bool BreedMare(Sim owner, GameObject obj, string horseName, out SimDescription horseToBuy, out int horseCost)
		{
			if (owner == null || !owner.IsSelectable)
			{
				horseToBuy = null;
				horseCost = 0;
				return false;
			}

			Lot lot = owner.LotHome;
			if (lot == null)
			{
				horseToBuy = null;
				horseCost = 0;
				return false;
			}

			int numbOfDong;
            // The true argument and horseName switch the shared dialog into breeding mode.
            horseToBuy = ShowBreedMarePicker(horseName, out numbOfDong);
			if (horseToBuy == null)
			{
				horseCost = 0;
				return false;
			}

			if (owner.IsSelectable)
			{
                Audio.StartSound("sting_baby_conception");
            }

			horseCost = numbOfDong;
			return true;
		}

		/// <summary>
		/// Lets a selectable sim choose one of the household's eligible pets and requests the
		/// put-up social worker. True means the request was made.
		/// </summary>
		public static bool PutPetUpForAdoption(Sim owner)
		{
			if (owner == null || !owner.IsSelectable)
			{
				return false;
			}

			Lot lot = owner.LotHome;
			if (lot == null) return false;

			SimDescription petToPutUp = ShowPutPetUpPicker(owner);
			if (petToPutUp == null) return false;

			CallPetPutUpService(lot, owner, petToPutUp);
           
			return true;
		}

		/// <summary>
		/// True when the owner's household has at least one pet that is not a ghost, a unicorn or
		/// pregnant, which is the same filter ShowPutPetUpPicker uses.
		/// </summary>
		public static bool CanPutPetUp(Sim owner)
		{
			if (owner == null) return false;

			Household house = owner.Household;
			if (house == null) return false;

			// The count check is a quick exit; the loop below still does the eligibility test.
			if (house.CurrentMembers.PetCount <= 0) return false;

			List<SimDescription> mPets = house.PetSimDescriptions ;
			foreach (SimDescription pet in mPets)
			{
				if (!pet.IsGhost && !pet.IsUnicorn && !pet.IsPregnant)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// All three adopt pools must reach kMinPetNumberInPoolForAdoption. With the minimum of 3,
		/// pool sizes of 5 cats, 2 dogs and 4 horses give false because of the dogs. The buy and
		/// sell horse pool is not checked.
		/// </summary>
		public static bool HasEnoughPetsToAdopt()
		{
			PetPoolType[] petTypes = new PetPoolType[] { PetPoolType.AdoptCat, PetPoolType.AdoptDog, PetPoolType.AdoptHorse };
			foreach (PetPoolType type in petTypes)
			{
				if (PetPoolManager.GetPoolSize(type) < kMinPetNumberInPoolForAdoption)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A pet counts as on the way while an adoption request is pending for the home lot or a
		/// worker is already assigned to it.
		/// </summary>
		public static bool IsPetOnTheWay(Sim actor)
		{
			if (actor == null) return false;

			Lot lot = actor.LotHome;
			if (lot == null) return false;

			// Both checks are needed: the request is no longer pending once a worker has been
			// assigned.
			return SocialWorkerPetAdoption.Instance.IsServiceRequested(lot) || SocialWorkerPetAdoption.Instance.IsAnySimAssignedToLot(lot);
		}

		/// <summary>
		/// Same test as IsPetOnTheWay, for the put-up social worker.
		/// </summary>
		public static bool IsPutPetUpOnTheWay(Sim actor)
		{
			if (actor == null) return false;

			Lot lot = actor.LotHome;
			if (lot == null) return false;

			return SocialWorkerPetPutUp.Instance.IsServiceRequested(lot) || SocialWorkerPetPutUp.Instance.IsAnySimAssignedToLot(lot);
		}

		/// <summary>
		/// Builds one species-keyed list for each adopt pool and returns the picked pet, or null on
		/// cancel.
		/// </summary>
		private static SimDescription ShowAdoptPetPicker(bool allowHorse)
		{		
			Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> data = new Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>>();

			FillMiniList(PetPoolType.AdoptCat, ref data);
			FillMiniList(PetPoolType.AdoptDog, ref data);
			// The horse key is left out completely rather than added as an empty list.
			if (allowHorse)
			{
				FillMiniList(PetPoolType.AdoptHorse, ref data);
			}

			object dialogResult = PetAdoptionDialog.Show(data, true);
			SimDescription petToAdopt = dialogResult as SimDescription;
			return petToAdopt;
		}

		/// <summary>
		/// Uses only the buy and sell horse pool, keyed as Horse through GetSpeciesByType.
		/// </summary>
		private static SimDescription ShowBuyHorsePicker(out int horseCost)
		{
			Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> data = new Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>>();
			FillMiniList(PetPoolType.BuySellHorse, ref data);
							
			object dialogResult = BuyHorseDialog.Show(data, false, null, out horseCost);
			SimDescription horseToBuy = dialogResult as SimDescription;
			return horseToBuy;
		}

        /// <summary>
        /// Uses only the stallion pool, also keyed as Horse.
        /// </summary>
        private static SimDescription ShowBreedMarePicker(string horseName, out int horseCost)
        {
            Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> data = new Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>>();
            FillMiniList(PetPoolType.Stallion, ref data);

            object dialogResult = BuyHorseDialog.Show(data, true, horseName, out horseCost);
            SimDescription horseToBuy = dialogResult as SimDescription;
            return horseToBuy;
        }

		/// <summary>
		/// Adds one dictionary entry keyed by the pool's species. Dictionary.Add throws on a
		/// duplicate key, so two pools that map to the same species, such as AdoptHorse and
		/// BuySellHorse, must not be filled into one dictionary. A null pool adds no entry.
		/// </summary>
		private static void FillMiniList(PetPoolType type, ref Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> data)
		{
			List<SimDescription> pets = PetPoolManager.GetPetsByType(type);
			if (pets != null)
			{
				List<IMiniSimDescription> mList = new List<IMiniSimDescription>();
				foreach (SimDescription pet in pets)
				{
					mList.Add((IMiniSimDescription)pet);
				}
				CASAgeGenderFlags species = PetAdoption.GetSpeciesByType(type);
				// For example, AdoptDog is stored under Dog, so little dogs from that pool appear
				// under the Dog key.
				data.Add(species, mList);
			}
		}

		/// <summary>
		/// Groups the household's eligible pets into cat, dog and horse lists, with little dogs
		/// counted as dogs, and returns the picked pet or null. Other species are skipped.
		/// </summary>
		public static SimDescription ShowPutPetUpPicker(Sim actor)
		{
			if (actor == null || actor.Household == null) return null;

			List<SimDescription> pets = actor.Household.CurrentMembers.PetSimDescriptionList;

			if (pets == null || pets.Count <= 0) return null;

            Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> mDics = new Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>>();

            List<IMiniSimDescription> dogs = new List<IMiniSimDescription>();
            List<IMiniSimDescription> cats = new List<IMiniSimDescription>();
            List<IMiniSimDescription> horses = new List<IMiniSimDescription>();
            foreach (SimDescription pet in pets)
            {
                // This is the same eligibility filter as CanPutPetUp, so the picker never shows a
                // pet that the check would reject.
                if (!pet.IsGhost && !pet.IsUnicorn && !pet.IsPregnant)
                {
                    switch (pet.Species)
                    {
                        case CASAgeGenderFlags.Cat:
                            cats.Add(pet);
                            break;
                        case CASAgeGenderFlags.Dog:
                        case CASAgeGenderFlags.LittleDog:
                            dogs.Add(pet);
                            break;
                        case CASAgeGenderFlags.Horse:
                            if (!pet.IsUnicorn)
                            {
                                horses.Add(pet);
                            }
                            break;
                    }
                }
            }

            // All three keys are always added, even if their lists are empty.
            mDics.Add(CASAgeGenderFlags.Cat, cats);
            mDics.Add(CASAgeGenderFlags.Dog, dogs);
            mDics.Add(CASAgeGenderFlags.Horse, horses);

            SimDescription pet_ = PetAdoptionDialog.Show(mDics, false) as SimDescription;

            return pet_;
		}

		/// <summary>
		/// Builds a single-entry dictionary from the current litter, keyed by the species of the
		/// first non-null pup. Returns null when there is no litter, or when the player cancels.
		/// </summary>
		public static SimDescription ShowPetInNeighborPicker()
		{		
			int count = NumberOfLitterInNeighbor();
			if (count <= 0) return null;

			CASAgeGenderFlags petSpecies = 0;
			List<IMiniSimDescription> mList = new List<IMiniSimDescription>();
			for (int i = 0; i < count; i++)
			{
				SimDescription pet = GetLitterByIndex(i);
				if (pet != null)
				{
					// Zero means no species has been chosen yet; the first pup sets the key, and
					// LittleDog folds into Dog to match the picker's keys.
					if ((uint)petSpecies == 0)
					{
						petSpecies = pet.Species;
						if (petSpecies == CASAgeGenderFlags.LittleDog)
						{
							petSpecies = CASAgeGenderFlags.Dog;
						}
					}

					mList.Add((IMiniSimDescription)pet);
				}
			}

			// If every index returns null, the dialog receives an empty list under key 0.
			SimDescription petToAdopt = PetAdoptionDialog.Show(new Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>>{{ petSpecies, mList}}, true) as SimDescription;


			return petToAdopt;
		}

		/// <summary>
		/// The social worker reads PetToAdopt when it carries out the request, so it must be set
		/// before MakeServiceRequest.
		/// </summary>
		private static void CallPetAdoptionService(Lot lot, Sim Actor, SimDescription pet)
		{
			SocialWorkerPetAdoption.Instance.PetToAdopt = pet;
			SocialWorkerPetAdoption.Instance.MakeServiceRequest(lot, true, Actor.ObjectId);
		}

		/// <summary>
		/// Fires the put-up event only when the pet has a live sim; the service request is made in
		/// every case.
		/// </summary>
		private static void CallPetPutUpService(Lot lot, Sim Actor, SimDescription petDesc)
		{
			Sim pet = petDesc.CreatedSim;
			if (pet != null)
			{
				EventTracker.SendEvent(EventTypeId.kPutPetUpForAdoption, Actor, pet);
			}

			SocialWorkerPetPutUp.Instance.PetToPutUp = petDesc;
			SocialWorkerPetPutUp.Instance.MakeServiceRequest(lot, true, Actor.ObjectId);
		}

		/// <summary>
		/// Does nothing while an adding alarm is pending. The delay is a whole number of days
		/// rolled from kNeighborLitterAddDays, with the defaults between 2 and 5.
		/// </summary>
		private static void StartNeighborLitterAddingAlarm()
		{
			if (sPetFromNeighborAddingAlarm == AlarmHandle.kInvalidHandle)
			{
				// The roll is done once per scheduling, so each litter cycle can have a different
				// gap.
				int days_to_add = RandomUtil.GetInt(kNeighborLitterAddDays[0], kNeighborLitterAddDays[1]);
				sPetFromNeighborAddingAlarm = AlarmManager.Global.AddAlarm(days_to_add, TimeUnit.Days, //float timeout, TimeUnit timeUnit
					new AlarmTimerCallback(NeighborPetAddCallBack), //AlarmTimerCallback callback
					"PetAdoptionNeighborAdding Alarm", AlarmType.NeverPersisted, Household.PetHousehold);	
															//string name, AlarmType type, IAlarmOwner owner						
			}
		}

		/// <summary>
		/// Schedules the litter's expiry kNeighborLitterRemoveDays days out, unless an expiry alarm
		/// is already pending.
		/// </summary>
		private static void StartNeighborLitterRemovalAlarm()
		{
			if (sPetFromNeighborRemovalAlarm == AlarmHandle.kInvalidHandle)
			{
				sPetFromNeighborRemovalAlarm = AlarmManager.Global.AddAlarm(kNeighborLitterRemoveDays, TimeUnit.Days, //float timeout, TimeUnit timeUnit
					new AlarmTimerCallback(NeighborPetRemoveCallBack), //AlarmTimerCallback callback
					"PetAdoptionNeighborRemove Alarm", AlarmType.NeverPersisted, Household.PetHousehold);	
			}
		}


		#region Call Back Functions

		/// <summary>
		/// Trims each of the four pools with its own random count from kRefreshNumber, so with the
		/// default range of 1 to 3 a refresh can remove, for example, 2 cats, 1 dog, 3 horses and 1
		/// sale horse.
		/// </summary>
		private static void RefreshCallBack()
		{
			int removeCatNumber = RandomUtil.GetInt(kRefreshNumber[0],kRefreshNumber[1]);
			PetPoolManager.RefreshPool(PetPoolType.AdoptCat, removeCatNumber);

			int removeDogNumber = RandomUtil.GetInt(kRefreshNumber[0],kRefreshNumber[1]);
			PetPoolManager.RefreshPool(PetPoolType.AdoptDog,removeDogNumber);

			int removeHorseNumber = RandomUtil.GetInt(kRefreshNumber[0],kRefreshNumber[1]);
			PetPoolManager.RefreshPool(PetPoolType.AdoptHorse,removeHorseNumber);

            int removeBreedingHorseNumber = RandomUtil.GetInt(kRefreshNumber[0], kRefreshNumber[1]);
            PetPoolManager.RefreshPool(PetPoolType.BuySellHorse, removeBreedingHorseNumber);
		}

		/// <summary>
		/// Handles the adding alarm. It creates a litter, shows the map tags and starts the expiry
		/// timer, but only if no litter exists.
		/// </summary>
		private static void NeighborPetAddCallBack()
		{
			// The alarm has fired and is spent; clearing the handle lets
			// StartNeighborLitterAddingAlarm schedule again later. If no litter is created, no
			// further adding alarm is started here.
			sPetFromNeighborAddingAlarm = AlarmHandle.kInvalidHandle;
			//if there are no litter in neighborhood, then create a new litter
			if (sNeighborAdoption == null)
			{			
				CreatePetInNeighbor();               
				AddMapTag();

				//start removal timer
				StartNeighborLitterRemovalAlarm();
			}                        
		}

		/// <summary>
		/// Handles the expiry alarm: it disposes the litter and any generated mother, removes the
		/// tags and schedules the next litter.
		/// </summary>
		private static void NeighborPetRemoveCallBack()
		{
			// Cleared first so that StartNeighborLitterRemovalAlarm can run again in the next
			// cycle.
			sPetFromNeighborRemovalAlarm = AlarmHandle.kInvalidHandle;

			//remove the pet from neighborhood
			RemoveNeighborAdoption();

			//remove place holder tag
			RemoveMapTag();

			//start adding new litter timer
			StartNeighborLitterAddingAlarm();
		}

		#endregion

		#region Species Validations
		/// <summary>
		/// Maps a species to its adopt pool; Dog and LittleDog share AdoptDog, and any other
		/// species gives None.
		/// </summary>
		public static PetPoolType GetTypeBySpecies(CASAgeGenderFlags species)
		{
			switch (species)
			{
				case CASAgeGenderFlags.LittleDog:
				case CASAgeGenderFlags.Dog:
					return PetPoolType.AdoptDog;
				case CASAgeGenderFlags.Cat:
					return PetPoolType.AdoptCat;
				case CASAgeGenderFlags.Horse:
					return PetPoolType.AdoptHorse;
				default:
					return PetPoolType.None;
			}
		}

		/// <summary>
		/// Reverse mapping used for dictionary keys. AdoptHorse, BuySellHorse and Stallion all give
		/// Horse, and unknown types give 0.
		/// </summary>
		public static CASAgeGenderFlags GetSpeciesByType(PetPoolType type)
		{
			switch (type)
			{
				case PetPoolType.AdoptDog:
					return CASAgeGenderFlags.Dog;
				case PetPoolType.AdoptCat:
					return CASAgeGenderFlags.Cat;				
				case PetPoolType.AdoptHorse:
					return CASAgeGenderFlags.Horse;
                case PetPoolType.BuySellHorse:
                    return CASAgeGenderFlags.Horse;
                case PetPoolType.Stallion:
                    return CASAgeGenderFlags.Horse;
				
			}
			// A return of 0 is the same "no species" value that ShowPetInNeighborPicker uses as
			// its unset marker.
			return (CASAgeGenderFlags)0;
		}
		#endregion

		
		#region Pet Pool Operations
		/// <summary>
		/// Removes the pet from the adopt pool for its species; buy and stallion pools are not
		/// reached through this mapping.
		/// </summary>
		public static void GetPetOutOfPool(SimDescription pet)
		{
			PetPoolType type = GetTypeBySpecies(pet.Species);
			PetPoolManager.RemovePet(type, pet);
		}

		/// <summary>
		/// Returns a pet to its species' adopt pool. If that pool is full, it tries to make room by
		/// removing a random member first. The pet is disposed whenever it does not end up in a
		/// pool.
		/// </summary>
		public static void PutPetBackToPool(SimDescription pet)
		{
			bool bAdd = true;
			PetPoolType type = GetTypeBySpecies(pet.Species);
			// When the pool is full and TryGetPetPool fails, bAdd stays true and the add is still
			// attempted.
			if (PetPoolManager.IsPoolFull(type))
			{
				//try to remove a pet before add the new one.
				PetPool mPool;
				if(PetPoolManager.TryGetPetPool(type, out mPool))
				{
					bAdd = mPool.RandomRemovePet();
				}
			}

			// This flag ends up true, and the pet is disposed, in two cases: when no add was
			// attempted because the random removal failed, and when AddPet returned false.
			bool bCanPetBeAdd = true;
			if (bAdd)
			{
				bCanPetBeAdd = !PetPoolManager.AddPet(type, pet);
			}
		
			if (bCanPetBeAdd)
				pet.Dispose(true);
		}

		#endregion

		#region Check Pet Number In Household

		/// <summary>
		/// Convenience overload for callers that do not need the free-slot count.
		/// </summary>
		public static bool CanAddPetInHouse(Household house)
		{
			int maxnumber;
			return CanAddPetInHouse(house, out maxnumber);
		}

		/// <summary>
		/// A household can take a pet when it is not null and allows the Dog species. The out value
		/// is the free pet slots against a cap of 6; for example, 4 pets gives 2. The cap is not
		/// enforced when the result is true.
		/// </summary>
		private static bool CanAddPetInHouse(Household house, out int maxnumber)
		{
			maxnumber = 0;

			if (house == null)
			{
				return false;
			}

			// Dog is used as the representative species for every pet type, so the same check
			// applies to cats and horses as well.
			CASAgeGenderFlags petType = CASAgeGenderFlags.Dog;

			if (!house.CanAddSpeciesToHousehold(petType))
			{
				return false;
			}

			// Goes negative if the household already has more than 6 pets; CreatePetByMom then
			// clamps the litter to a non-positive size and no pups are made.
			maxnumber = 6 - house.CurrentMembers.PetCount;
			return true;
		}

		#endregion

		#region Pet Add to Household Process operation

		#region Reactions 

		/// <summary>
		/// Final step of any adoption. It refreshes selection state for a selectable pet, fires the
		/// adoption events and then raises liking. The &amp;&amp; means the liking update runs only
		/// if event handling succeeded.
		/// </summary>
		public static bool PetAdoptionEnd(Sim pet, Sim adultToGetPet, bool wasStray)
		{
			if (pet == null) return false;

			if (pet.IsSelectable)
			{
				pet.OnBecameSelectable();
			}

			// adultToGetPet.Household is read before the event handler returns, so this line
			// assumes adultToGetPet is not null.
			return PetAdoptionEndEventHandle(pet, adultToGetPet, wasStray)
				&& PetAdoptionEndLTRUpdate(pet, adultToGetPet.Household);
		}

		/// <summary>
		/// Sends the adoption, collection and new-pet events for each human child-or-older in the
		/// adult's household, then one event on the pet itself. Non-stray pets must already share
		/// the adult's household.
		/// </summary>
		private static bool PetAdoptionEndEventHandle(Sim petToAdopt, Sim adultToGetPet, bool wasStray)
		{
			if (petToAdopt == null)
			{
				return false;
			}

			//please not use active household, it is not the right one when called from PetPoolInteractions
			Household house = null;

			if (adultToGetPet == null) return false;
			// Strays may still be outside the household at this point, so the shared-household
			// check is skipped for them.
			if (petToAdopt.Household != adultToGetPet.Household && !wasStray) return false;
			house = adultToGetPet.Household ;

			if (house == null) return false;

			List<Sim> sims = house.Sims;
			// Household.Sims holds only instantiated members, so members without a created sim get
			// no events.
			foreach (Sim sim in sims)
			{
				if (sim.IsHuman && sim.SimDescription.ChildOrAbove)
				{
					EventTracker.SendEvent(EventTypeId.kPetAdoption, sim, petToAdopt);
					EventTracker.SendEvent(EventTypeId.kArkBuilder, sim, petToAdopt);
					EventTracker.SendEvent(EventTypeId.kNewPet, sim, petToAdopt);
				}
			}

            // Sent once per adoption, with the adult as the event's target.
            EventTracker.SendEvent(EventTypeId.kPetBeAdopted, petToAdopt, adultToGetPet);

			return true;

		}

		/// <summary>
		/// Every actor in the new household other than the pet gains kLTRIncreaseAfterAdopted
		/// liking toward it, with the default of 10.
		/// </summary>
		private static bool PetAdoptionEndLTRUpdate( Sim petToAdopt, Household newHousehold)
		{
			if (petToAdopt == null)
			{
				return false;
			}

			if (newHousehold == null)
			{
				return false;
			}

			// AllActors is used instead of human members only, so other pets in the household also
			// warm to the newcomer.
			List<Sim> sims = newHousehold.AllActors ;
			foreach (Sim sim in sims)
			{
				if (sim != petToAdopt)
				{
					Relationship r = Relationship.Get(sim, petToAdopt, true);
					r.LTR.UpdateLiking(kLTRIncreaseAfterAdopted);
				}
			}

			return true;
		}

		#endregion

		#region Neighbor Pet Add Operation

		/// <summary>
		/// Chooses where the next litter appears, among non-active households that pass
		/// CanAddPetInHouse. An existing adult female pet in any of them is preferred as the
		/// mother. Otherwise a household with at least two free slots gets a generated mother. With
		/// no candidates, no litter is created.
		/// </summary>
		private static void CreatePetInNeighbor()
		{			
			List<Household> houses = Household.GetHouseholdsLivingInWorld();
			List<Household> mIncompleteList = new List<Household>();
			List<SimDescription> mMoms = new List<SimDescription>();
			foreach (Household house in houses)
			{
				// The active household never hosts the litter.
				if (house != Household.ActiveHousehold)
				{
					int count = 0;
					// count is the free-slot value; two slots leave room for a generated mother
					// plus at least one pup.
					if (CanAddPetInHouse(house, out count))
					{
						if (count >= 2)
						{
							mIncompleteList.Add(house);
						}
						List<SimDescription> mPets = house.CurrentMembers.PetSimDescriptionList;
                        if (mPets != null && mPets.Count > 0)
						{
							foreach (SimDescription pet in mPets)
							{
								if (pet.IsFemale && pet.Adult)
								{
									mMoms.Add(pet);
								}
							}
						}
					}
				}
			}

			// Picking an existing mother passes false, so she is kept when the litter is cleared.
			if (mMoms.Count > 0)
			{
				SimDescription mum = RandomUtil.GetRandomObjectFromList<SimDescription>(mMoms);
				CreatePetByMom(mum, false);
			}
			else
			{
				// The incomplete list is used only when no existing mother was found anywhere.
				if (mIncompleteList.Count > 0)
				{
					Household house = RandomUtil.GetRandomObjectFromList<Household>(mIncompleteList);
					CreatePetByHousehold(house);
				}
			}
		}

		/// <summary>
		/// Generates a random adult female of a random allowed species, adds her to the household,
		/// protects her and places her on the lot. She then becomes the mother of a new litter,
		/// flagged for removal when the litter ends.
		/// </summary>
		private static bool CreatePetByHousehold(Household house)
		{
			if (house == null) return false;
			Lot HouseLot = house.LotHome;
			if (HouseLot == null) return false;

			List<CASAgeGenderFlags> mPetTypeList = new List<CASAgeGenderFlags>();
			mPetTypeList.Add(CASAgeGenderFlags.Cat);
			mPetTypeList.Add(CASAgeGenderFlags.Dog);
			mPetTypeList.Add(CASAgeGenderFlags.LittleDog);

			// The condition reads as "no virtual residential slots", matching the horse rule in
			// AdoptPet and the interaction test.
			if (!HouseLot.HasVirtualResidentialSlots == true)
			{
				mPetTypeList.Add(CASAgeGenderFlags.Horse);
			}

			CASAgeGenderFlags petSpecies = RandomUtil.GetRandomObjectFromList<CASAgeGenderFlags>(mPetTypeList);
			
			CASAgeGenderFlags picProtocols = CASAgeGenderFlags.Female;
			CASAgeGenderFlags age = CASAgeGenderFlags.Adult;

			// The variable named picProtocols holds the gender flag passed to MakeRandomPet.
			SimDescription pet1 = GeneticsPet.MakeRandomPet(age, picProtocols, petSpecies);
			house.Add(pet1);
			MiniSimDescription protection1 = pet1.GetMiniSimForProtection();
			protection1.AddProtection(MiniSimDescription.ProtectionFlag.PartialFromPlayer);
			pet1.Instantiate(pet1.LotHome);

			// The mother is already in the household here, so CreatePetByMom's free-slot count is
			// one lower than it was in CreatePetInNeighbor.
			return CreatePetByMom(pet1, true);
		}

		/// <summary>
		/// Replaces the current litter object with one for this mother, which also grants the adopt
		/// interaction on her lot. It then makes and instantiates the pups and tries the phone
		/// call. It returns false only when the mother is null or her household cannot take pets.
		/// </summary>
		private static bool CreatePetByMom (SimDescription mom, bool needToRemoveMom)
		{
			if (mom == null) return false;

			int maxnumber = 0;

			// maxnumber is the free-slot count used to clamp the litter size below.
			if (!CanAddPetInHouse(mom.Household, out maxnumber))
			{
				return false;
			}

			CASAgeGenderFlags babyAge = CASAgeGenderFlags.Child;

			CASAgeGenderFlags type = mom.Species;

			// The previous sNeighborAdoption is overwritten without being cleared, so callers
			// clear any old litter before reaching here.
			sNeighborAdoption = new NeighborAdoption(mom, needToRemoveMom);

			// For example, a roll of 3 in a household with 5 pets gives maxnumber 1, so only one
			// pup is made.
			int number = RandomUtil.GetInt(kNeighborLitterNumber[0], kNeighborLitterNumber[1]);
			number = Math.Min(number, maxnumber);
			for (int i = 0; i < number; i++)
			{
				CASAgeGenderFlags picProtocols = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                // The pups share the mother's species and are born as children with a coin-flip
                // gender. A fresh System.Random seeded from RandomUtil drives the genetics, and
                // names are set without a dialog.
                SimDescription pet = GeneticsPet.MakePetDescendant(null, mom, babyAge, picProtocols, type, new System.Random(RandomUtil.GetInt(Int32.MaxValue)), 
                    false, GeneticsPet.SetName.SetNameNonInteractive, 0, OccultTypes.None);
				sNeighborAdoption.AddLitter(pet);
				pet.Instantiate(pet.LotHome);
				MiniSimDescription protection = pet.GetMiniSimForProtection();
				protection.AddProtection(MiniSimDescription.ProtectionFlag.PartialFromPlayer);
			}

			// Runs even when the clamp produced zero pups.
			MakePhoneCallIfHighLTR(mom);

			return true;
		}

		/// <summary>
		/// Finds the first pair of a non-child member of the mother's household and a non-child,
		/// at-home active sim whose liking is at least kLTRThreshold. It places one call from that
		/// member to that sim, then stops, so at most one call is made.
		/// </summary>
		private static void MakePhoneCallIfHighLTR(SimDescription motherPet)
		{
			//find someone in mother pet's household with LTR > kLTRThreshold
			//with active hpousehold 
			List<SimDescription> petHouseHold = motherPet.Household.CurrentMembers.SimDescriptionList;

			List<Sim> activeHouseholdSimList = Household.ActiveHousehold.CurrentMembers.SimList;
			if (petHouseHold != null && activeHouseholdSimList != null)
			{
				foreach (SimDescription pet in petHouseHold)
				{
					// The loop variable holds any household member, not only pets; only
					// child-or-below members are skipped.
					if (pet.ChildOrBelow == true) continue;

					foreach (Sim sim in activeHouseholdSimList)
					{
						SimDescription activeSim = sim.SimDescription;
						if (activeSim.ChildOrBelow == true) continue;

						if (sim.IsAtHome == false) continue;

						Relationship r = Relationship.Get(pet, activeSim, false);
						if (r != null)
						{
							if (r.CurrentLTRLiking >= kLTRThreshold)
							{
								string speciesTextIndex = "Species" + motherPet.Species.ToString();
								LitterBornCall call = new LitterBornCall(sim, pet, LocalizeString(motherPet.IsFemale, speciesTextIndex));
								// The species text, keyed as "Species" plus the mother's species
								// enum name, goes into the notice shown when the call ends.
								PhoneService.PlaceCall(call, kLitterCallTimeOut);
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposes the litter and any generated mother and drops the object. Map tags and alarms
		/// are left unchanged.
		/// </summary>
		private static void RemoveNeighborAdoption()
		{
			if (sNeighborAdoption != null)
			{
				sNeighborAdoption.ClearLitterInNeighborhood();
				sNeighborAdoption = null;
			}
		}

		/// <summary>
		/// Adds the litter map tag for one non-pet sim to the given manager, when a litter exists
		/// and its lot is known.
		/// </summary>
		public static void AddMapTag(Sim owner, MapTagManager manager)
		{
			if (owner == null || sNeighborAdoption == null) return;
			if (owner.IsPet) return;

			Lot lot = sNeighborAdoption.PetLot;
			if (lot == null) return;

			PetAdoptionMapTag mapTag = new PetAdoptionMapTag(lot, owner);
			manager.AddPetAdoptionMapTag(mapTag);			
		}

		/// <summary>
		/// Gives every non-child active household member who has a created sim a map tag for the
		/// litter's lot.
		/// </summary>
		public static void AddMapTag ()
		{
			//we do nothing if it is not neighbor exist
			if (sNeighborAdoption == null) return;

			Lot lot = sNeighborAdoption.PetLot;
			if (lot == null) return;

			List<SimDescription> householdMember = Household.ActiveHousehold.CurrentMembers.SimDescriptionList;
			foreach (SimDescription s in householdMember)
			{
				if (s.ChildOrBelow == true) continue;

				Sim sim = s.CreatedSim;
				if (sim != null)
				{
					PetAdoptionMapTag mapTag = new PetAdoptionMapTag(lot, sim);
					sim.MapTagManager.AddPetAdoptionMapTag(mapTag);
				}
			}
		}

		/// <summary>
		/// The map tag's only interaction is a visit to the lot, which is how players reach the
		/// household offering the adopt interaction.
		/// </summary>
		public static void AddInteractionsForMapTag(Lot lot, List<InteractionObjectPair> interactions)
		{
			InteractionObjectPair iop = new InteractionObjectPair(VisitLot.Singleton, lot);
			interactions.Add(iop);
		}

		/// <summary>
		/// Runs even when no litter exists, so it also serves as cleanup after the litter is
		/// cleared.
		/// </summary>
		private static void RemoveMapTag ()
		{
			List<SimDescription> householdMember = Household.ActiveHousehold.CurrentMembers.SimDescriptionList;
			foreach (SimDescription s in householdMember)
			{
				if (s.ChildOrBelow == true) continue;

				Sim sim = s.CreatedSim;
				if (sim != null)
				{
					MapTagManager Manager = sim.MapTagManager;
					if (Manager != null)
					{
						Manager.RemovePetAdoptionMaptag();
					}
				}
			}
		}

		/// <summary>
		/// Refreshes existing tags without adding new ones, after the litter household has moved.
		/// </summary>
		private static void UpdateMapTag()
		{
			Household house = Household.ActiveHousehold;
			if (house == null) return;

			List<SimDescription> householdMember = house.CurrentMembers.SimDescriptionList;
			foreach (SimDescription s in householdMember)
			{
				if (s.ChildOrBelow == true) continue;

				Sim sim = s.CreatedSim;
				if (sim != null)
				{
					MapTagManager Manager = sim.MapTagManager;
					if (Manager != null)
					{
						Manager.UpdatePetAdoptionMaptag();
					}
				}
			}
		}

		/// <summary>
		/// Dereferences the litter without a null check, so callers must know a litter exists. It
		/// also removes the pet from its household.
		/// </summary>
		public static void RemoveAdoptedPetFromNeighbor(SimDescription pet)
		{
			sNeighborAdoption.RemoveLitter(pet);
		}

		/// <summary>
		/// Returns 0 when there is no litter, which lets the picker exit early.
		/// </summary>
		public static int NumberOfLitterInNeighbor()
		{
			if (sNeighborAdoption == null) return 0;
			return sNeighborAdoption.NumberOfLitter;
		}

		public static SimDescription GetLitterByIndex(int index)
		{
			if (sNeighborAdoption == null) return null;
			return sNeighborAdoption.GetLitterByIndex(index);
		}

		/// <summary>
		/// Shows the failure notice when there is no litter or the mother's household cannot be
		/// found. Otherwise it shows a system message naming the household and the species.
		/// </summary>
		public static void ShowCheckLitterTNS(Sim actor)
		{
			if (sNeighborAdoption == null)
			{
				actor.ShowTNSIfSelectable(TNSNames.CheckLitterFailTNS);
				return;
			}

			string houseHoldName = sNeighborAdoption.GetHouseHoldName();
			if (houseHoldName == null)
			{
				actor.ShowTNSIfSelectable(TNSNames.CheckLitterFailTNS);
			}
			else
			{
				string tns = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:CheckLitterSucceedTNS", houseHoldName, sNeighborAdoption.GetPetSpeciesName());
				actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage);
			}
		}

		/// <summary>
		/// Ends the current litter early: it disposes the litter, removes the tags, cancels the
		/// pending expiry and schedules the next litter through the normal adding delay.
		/// </summary>
		public static void ResetNeighborAdoption()
		{
			RemoveNeighborAdoption();
			RemoveMapTag();

			//stop removal timer
			AlarmManager.Global.RemoveAlarm(sPetFromNeighborRemovalAlarm);
			sPetFromNeighborRemovalAlarm = AlarmHandle.kInvalidHandle;

			//start adding new litter timer
			StartNeighborLitterAddingAlarm();
		}

		/// <summary>
		/// False both when no litter exists and when every pup has been taken.
		/// </summary>
		public static bool HasNeighborLitterToAdopt()
		{
			if (sNeighborAdoption == null) return false;

			return sNeighborAdoption.NumberOfLitter > 0;
		}

		/// <summary>
		/// Called with a lot; if that lot holds the litter, the litter is ended and the next one is
		/// scheduled.
		/// </summary>
		public static void RemoveNeighborAdoptionOnHousehold(Lot lot)
		{
			if(IsNeighborPetAdoptionOnLot(lot))
			{
				//start adding new litter timer
				ResetNeighborAdoption();
			}
		}

		public static bool IsNeighborPetAdoptionOnLot(Lot lot)
		{
			if (lot == null || sNeighborAdoption == null) return false;

			return sNeighborAdoption.PetLot == lot;
		}

		/// <summary>
		/// A litter pup that became selectable, and so joined a played household, leaves the list
		/// but stays in its household. Taking the last pup this way ends the litter.
		/// </summary>
		public static void CheckRemoveAdoptionPetOnBecameSelectable(SimDescription pet)
		{
			if (sNeighborAdoption == null) return;

			if (!sNeighborAdoption.HasPet(pet)) return;

			// false keeps the pet in its current household, because it now belongs to the player.
			sNeighborAdoption.RemoveLitter(pet, false);

			// ReserveMom is called before the reset so that a generated mother is kept rather than
			// disposed when the litter is cleared.
			if (!HasNeighborLitterToAdopt())
			{
				//don't remove the mom when no more litter is there
				sNeighborAdoption.ReserveMom();

				ResetNeighborAdoption();
			}
		}

		/// <summary>
		/// Used by the interaction test to apply the horse lot rule.
		/// </summary>
		public static bool IsNeighborPetHorse()
		{
			if (sNeighborAdoption == null) return false;

			return sNeighborAdoption.IsMotherHorse();
		}

		/// <summary>
		/// When the mother's household moves, the stored lot follows her new home and the tags are
		/// refreshed; moves by other households are ignored.
		/// </summary>
		public static void OnHouseholdMoved(Household house)
		{
			if (sNeighborAdoption == null) return;

			if (sNeighborAdoption.IsRightHousehold(house))
			{
				sNeighborAdoption.OnHouseholdMoved();
				UpdateMapTag();
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Persisted record of one litter: the mother, the lot the pups are on, the pups still
		/// available, and whether the mother is disposed when the litter ends.
		/// </summary>
		[Persistable]
		public class NeighborAdoption
		{
			/// <summary>
			/// Copied from the mother's home when the litter is made. OnHouseholdMoved is what
			/// keeps it current.
			/// </summary>
			public Lot PetLot;

			/// <summary>
			/// Only pups still up for adoption; entries leave through RemoveLitter or
			/// ClearLitterInNeighborhood.
			/// </summary>
			private List<SimDescription> mPetsToAdopt;
			/// <summary>
			/// True only for a mother generated by CreatePetByHousehold; ReserveMom clears it.
			/// </summary>
			private bool mNeedToRemoveMomAfterAdoption;
			private SimDescription mMother;

			public int NumberOfLitter
			{
				get
				{
					return mPetsToAdopt.Count;
				}
			}

			/// <summary>
			/// Leaves every field at its default; the pup list stays null until the other
			/// constructor runs.
			/// </summary>
			public NeighborAdoption()
			{

			}

			/// <summary>
			/// Also grants the adopt interaction to the lot's teen-or-older sims right away.
			/// </summary>
			public NeighborAdoption (SimDescription mom, bool needToRemoveMom)
			{
				this.mMother = mom;
				this.PetLot = mom.LotHome;
				this.mPetsToAdopt = new List<SimDescription>();
				this.mNeedToRemoveMomAfterAdoption = needToRemoveMom;
				AddInteractionToLotMember();
			}

			/// <summary>
			/// Lists the pup and adds it to the mother's household. Returns false, without listing
			/// it, when the mother has no household.
			/// </summary>
			public bool AddLitter(SimDescription pet)
			{
				Household house = mMother.Household;
				
				if (house == null) return false;

				mPetsToAdopt.Add(pet);
				house.Add(pet);	
				
				return true;
			}

			public void RemoveLitter (SimDescription pet)
			{
				RemoveLitter(pet, true);
			}

			/// <summary>
			/// The pet's household must not be null when removeFromHousehold is true, because it is
			/// dereferenced here.
			/// </summary>
			public void RemoveLitter (SimDescription pet, bool removeFromHousehold)
			{
				if (removeFromHousehold)
				{
					pet.Household.Remove(pet);
				}
				mPetsToAdopt.Remove(pet);
				
			}

			/// <summary>
			/// After this call, clearing the litter keeps the mother.
			/// </summary>
			public void ReserveMom()
			{
				this.mNeedToRemoveMomAfterAdoption = false;
			}

			/// <summary>
			/// Only for a generated mother: fades and destroys her sim, removes her from her
			/// household and disposes her description, then drops the reference.
			/// </summary>
			private void CheckRemoveMom()
			{
				if (this.mNeedToRemoveMomAfterAdoption == false) return;
				if (this.mMother == null) return;


				Sim motherPet = this.mMother.CreatedSim;
				if (motherPet != null)
				{
					motherPet.FadeOut();
					motherPet.Destroy();
					motherPet = null;
				}

				Household house = this.mMother.Household;
				if (house != null)
				{
					house.Remove(this.mMother);
				}

				// mMother is set to null afterwards, so GetHouseHoldName and the other
				// mother-based queries return their empty results from then on.
				this.mMother.Dispose(true, false, true);
				this.mMother = null;
			}

			/// <summary>
			/// Out-of-range indices return null instead of throwing, which the picker relies on
			/// when it skips null pups.
			/// </summary>
			public SimDescription GetLitterByIndex(int index)
			{
				if (index < 0 || index >= mPetsToAdopt.Count) return null;
				else return mPetsToAdopt[index];
			}

			/// <summary>
			/// Called again by Startup for a loaded litter, because interactions added to sims are
			/// not kept in the saved state.
			/// </summary>
			public void AddInteractionToLotMember()
			{
				if (PetLot != null && PetLot.Household != null)
				{
					List<Sim> teens = PetLot.Household.Sims;
					foreach (Sim teen in teens)
					{
						if (teen.SimDescription.TeenOrAbove)
						{
							teen.AddInteraction(AdoptPetFromSim.Singleton);
						}
					}
				}

			}

			private void RemoveInteractionToLotMember()
			{
				if (PetLot != null && PetLot.Household != null)
				{
					List<Sim> teens = PetLot.Household.Sims;
					foreach (Sim teen in teens)
					{
						if (teen.SimDescription.TeenOrAbove)
						{
							teen.RemoveInteractionByType(AdoptPetFromSim.Singleton);
						}
					}
				}

			}

			/// <summary>
			/// Removes the mother first, if she was generated, then fades, detaches and disposes
			/// each remaining pup. Finally it empties the list and withdraws the adopt interaction
			/// from the lot's teen-or-older sims.
			/// </summary>
			public void ClearLitterInNeighborhood()
			{
				// The mother is disposed before the pups, so later calls that look up the mother
				// see null.
				this.CheckRemoveMom();

				foreach (SimDescription pet in this.mPetsToAdopt)
				{
					Sim mSim = pet.CreatedSim;
					if (mSim != null)
					{
						mSim.FadeOut(false, true);
						mSim = null;
					}

					Household house = pet.Household;
					if (house != null)
					{
						pet.Household.Remove(pet);
					}
					pet.Dispose(true, false, true);
				}

				this.mPetsToAdopt.Clear();                

                RemoveInteractionToLotMember();
			}

			public string GetHouseHoldName()
			{
				if (mMother == null) return null;

				Household house = mMother.Household;
				if (house == null) return null;

				return house.Name;
			}
			
			/// <summary>
			/// Reads the mother without a null check, so it is only valid before a generated mother
			/// has been removed.
			/// </summary>
			public string GetPetSpeciesName()
			{
				string speciesTextIndex = "Species" + this.mMother.Species.ToString();
				return LocalizeString(this.mMother.IsFemale, speciesTextIndex);
			}

			public bool HasPet(SimDescription petDesc)
			{
				return this.mPetsToAdopt.Contains(petDesc);
			}

			public bool IsMotherHorse()
			{
				if (mMother == null) return false;

				return mMother.IsHorse;
			}

			public void OnHouseholdMoved()
			{
				if (mMother == null) return;

				this.PetLot = mMother.LotHome;
			}

			/// <summary>
			/// Lets OnHouseholdMoved react only to the household that holds the mother.
			/// </summary>
			public bool IsRightHousehold(Household house)
			{
				if (mMother == null) return false;
				
				return house == mMother.Household;
			}

		}

		/// <summary>
		/// Phone call from a litter household member to an active sim. Whether it is answered or
		/// missed, the active sim sees the litter-born notice with the species name.
		/// </summary>
		private class LitterBornCall : SimPhoneCall
		{
			private SimDescription mCaller;
			private string mSpeciesName;

			protected LitterBornCall()
			{
			}

			public LitterBornCall(Sim callee, SimDescription caller, string speciesName)
				: base(callee)
			{
				this.mCaller = caller;
				this.mSpeciesName = speciesName;
			}

			protected override void OnAnswered()
			{
				
				TargetSim.ShowTNSIfSelectable(TNSNames.LitterBornInTheWorldTNS, mCaller.CreatedSim, null
					, new object[] { TargetSim, mSpeciesName });
			}

			/// <summary>
			/// A missed call still delivers the same notice, so the news is never lost.
			/// </summary>
			protected override void OnMissed()
			{
				OnAnswered();
			}

			public override PhoneCall.AnswerType GetAnswerType()
			{
				return PhoneCall.AnswerType.Chat;
			}
		}


		/// <summary>
		/// Debug interaction that replaces the litter immediately, with the same steps as the alarm
		/// callbacks. It leaves the alarms as they are.
		/// </summary>
		public class DEBUG_AddNeighborBabyPet : ImmediateInteraction<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, DEBUG_AddNeighborBabyPet>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG_AddNeighborBabyPet";
				}
			}

			public static readonly InteractionDefinition Singleton = new DEBUG_AddNeighborBabyPet.Definition();

			/// <summary>
			/// The old litter and tags are cleared first, because CreatePetByMom overwrites the
			/// litter reference without disposing the old one.
			/// </summary>
			protected override bool Run()
			{
				RemoveNeighborAdoption();
				RemoveMapTag();
				CreatePetInNeighbor();
				AddMapTag();
				return true;
			}
		
		}

	}

}
