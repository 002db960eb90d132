/*
 * Runs a child or teen sleepover as a kind of house party. When the party starts, the host gets
 * pajamas and a persisted alarm is set for bedtime; each arriving guest may stay over and gets
 * pajamas if they share the host's age group. At bedtime the host is routed around the lot, or is
 * already asleep, and SendChildrenToBed gives each eligible guest who is still awake a place to
 * sleep. It tries, in order, the treehouse the host sleeps in, a sleeping bag, and then free beds,
 * tent spots and treehouse spots through a shared cursor. Guests left without a place go home and
 * the party score drops, otherwise it rises. An age-transition listener and the base class's
 * host-died flag let CheckIfGuestsNeedToGoHome end visits early, and CleanUp removes the listener
 * and the alarm.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.EventSystem;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Situations
{
    public class SlumberParty : HouseParty
    {
        #region Tunable Settings

        [Tunable, TunableComment( "Tunable party parameters" )]
        private static PartyParams kSlumberPartyParams = new PartyParams();

        /// <summary>
        /// Used in OnHappening to work out how many minutes remain until bedtime on the current
        /// day.
        /// </summary>
        [TunableComment( "Hour:  0 - 24  Description: Hour for sleep" )]
        [Tunable]
        private static int kHourForSleep = 22;

        /// <summary>
        /// Compared with the hour in CheckIfGuestsNeedToGoHome, but only once the day of the week
        /// differs from the day the party started.
        /// </summary>
        [TunableComment( "Range:  0 - 24  Description:  Hour to go Home" )]
        [Tunable]
        private static int kHourToGoHome = 7;

        /// <summary>
        /// Upper bound passed to RandomUtil.GetInt when a pajama variation number is picked for the
        /// outfit key.
        /// </summary>
        [Tunable, TunableComment( "Range:  1 - x  Amount of Variations for pajama outfits" )]
        private static int kPajamaOutfitCount = 3;

        /// <summary>
        /// Added once in SendChildrenToBed when no guest had to be sent home for lack of a place to
        /// sleep.
        /// </summary>
        [Tunable, TunableComment( "Range: 0 - x. Mood points to add to the party scoring at the end of the party" )]
        private static float kMoodPointsToAddForStayingTheNight = 5;

        /// <summary>
        /// Subtracted once in SendChildrenToBed, however many guests lacked a place to sleep.
        /// </summary>
        [Tunable, TunableComment( "Range: 0 - x. Mood points to remove from the party scoring if any sim could not find bed" )]
        private static float kMoodPointsToRemoveForNotEnoughBeds = 2;

        #endregion

        public override PartyParams GetParams()
        { return kSlumberPartyParams; }

        public static PartyParams SlumberPartyParams
        { get { return kSlumberPartyParams; } }


        private const string kSpecialOutfitName = "Slumber Party Outfit";
        /// <summary>
        /// Hash of the special outfit name, used to test whether a sim already has the pajamas and
        /// to find their outfit index.
        /// </summary>
        private static readonly uint kSpecialOutfitNameHash = ResourceUtils.HashString32( kSpecialOutfitName );
        private AlarmHandle kBedTimeAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Host age captured at construction, so eligibility in IsSlumberPartyGuest does not change
        /// if the host later ages.
        /// </summary>
        private CASAgeGenderFlags mHostAge;
        /// <summary>
        /// Set by the age-transition listener and read in CheckIfGuestsNeedToGoHome to send guests
        /// home.
        /// </summary>
        private bool mHostAgedUp = false;

        private EventListener mOnSlumberPartyHostAgedUpListener = null;

        public SlumberParty()
        { }

        public SlumberParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
            : base( lot, host, guests, clothingStyle, startTime )
        {
            // Only the age groups Child and Teen let guests qualify in IsSlumberPartyGuest, so a
            // host of any other age leaves no qualifying guests.
            mHostAge = host.SimDescription.Age;

            // The listener hears every age transition; the delegate filters for the host.
            mOnSlumberPartyHostAgedUpListener = EventTracker.AddListener( EventTypeId.kSimAgeTransition, new ProcessEventDelegate( mOnSlumberPartyHostDiedOrAgedUpDelegate ) );
        }

        /// <summary>
        /// Events that are not SimDescriptionEvents, or belong to another sim, keep the listener;
        /// the host's own transition sets the flag and removes it, so it fires at most once.
        /// </summary>
        private ListenerAction mOnSlumberPartyHostDiedOrAgedUpDelegate( Event e )
        {
            SimDescriptionEvent sEvent = e as SimDescriptionEvent;

            if ( sEvent == null )
            { return ListenerAction.Keep; }

            if ( Host.SimDescription == sEvent.SimDescription )
            {
                mHostAgedUp = true;
                return ListenerAction.Remove;
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Loads a saved value stored under the field name mHostDiedOrAgedUp and applies it to both
        /// the aged-up and the host-died flags; the host-died listener is cleared when the value is
        /// true and set up again otherwise.
        /// </summary>
        [LoadField( "mHostDiedOrAgedUp" )]
        public void LoadOldDiedOrAgedUpBool( bool hostDiedOrAgedUp )
        {
            mHostAgedUp = mbHostHasDied = hostDiedOrAgedUp;
            if ( hostDiedOrAgedUp )
            {
                ClearHostDiedListener();
            }
            else
            {
                SetUpHostDiedListener();
            }
        }

        protected override void CleanUp()
        {
            // The listener is null when it has already been removed here, so CleanUp can run more
            // than once without removing it twice.
            if ( mOnSlumberPartyHostAgedUpListener != null )
            {
                EventTracker.RemoveListener( mOnSlumberPartyHostAgedUpListener );
                mOnSlumberPartyHostAgedUpListener = null;
            }
            // The host changes out of the pajamas here; guests change when they leave, in
            // OnSimGoingHome.
            Host.PushSwitchFromSpecialOutfitInteraction( OutfitCategories.Everyday, kSpecialOutfitName );
            if ( kBedTimeAlarm != AlarmHandle.kInvalidHandle )
            {
                AlarmManager.RemoveAlarm( kBedTimeAlarm );
                kBedTimeAlarm = AlarmHandle.kInvalidHandle;
            }

            base.CleanUp();
        }


        public override void OnGuestHasArrived( Sim sim )
        {
            // Base handling runs first; the guest's visit situation is then allowed to stay
            // overnight.
            base.OnGuestHasArrived( sim );

            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest( sim );
            visitSituation.AllowedToStayOver = true;

            // CreatePajama checks eligibility itself, so a guest outside the host's age group or
            // off the lot gets no pajamas.
            CreatePajama( sim );
        }

        public override void OnHappening()
        {
            base.OnHappening();

            CreatePajama( Host );

            // Minutes until kHourForSleep, clamped to between 0 and one day. At 20:30 with the
            // default 22 this gives (22 - 20) * 60 - 30 = 90; at 23:15 it gives -75, which is
            // clamped to 0, so the alarm fires straight away.
            float deltaMinutesForBedTimeAlarm = MathUtils.Clamp( ( kHourForSleep - SimClock.Hours24 ) * 60 - (float)SimClock.Minutes60, 0.0f, (float)(24 * 60) );
            // Persisted alarm that is owned by the party and is removed in CleanUp.
            kBedTimeAlarm = AlarmManager.AddAlarm( deltaMinutesForBedTimeAlarm, TimeUnit.Minutes, new AlarmTimerCallback( MakeHostStartSleeping ), "Send children to bed", AlarmType.AlwaysPersisted, this );
        }

        public override void OnSimGoingHome( Sim sim )
        {
            // Switches the departing sim back to everyday wear before the base class sends them
            // home.
            sim.PushSwitchFromSpecialOutfitInteraction( OutfitCategories.Everyday, kSpecialOutfitName );
            base.OnSimGoingHome( sim );
        }

        protected override void CheckIfGuestsNeedToGoHome()
        {
            List<Sim> simsToGoHome = new List<Sim>();
            // Guests who meet a condition are collected first and sent home after the loop, so the
            // Guests enumeration completes before anyone is made to leave.
            foreach ( Sim sim in Guests )
            {
                // Only sims that are not selectable are sent home automatically.
                if ( !sim.IsSelectable )
                {
                    if ( mHostAgedUp || mbHostHasDied )
                    {
                        AddSimToGoHome( sim, simsToGoHome );
                    }
                    else if ( sim.MoodManager.IsInStrongNegativeMood )
                    {
                        AddSimToGoHome( sim, simsToGoHome );
                    }
                    else
                    {
                        DateAndTime now = SimClock.CurrentTime();
                        // A party that starts on Saturday sends guests home on Sunday from 8:00
                        // with the default 7, because hour 8 > 7; at 7:59 the hour is still 7, so
                        // guests stay.
                        if ( now.DayOfWeek != StartTime.DayOfWeek && now.Hour > kHourToGoHome )
                        {
                            AddSimToGoHome( sim, simsToGoHome );
                        }
                    }
                }
            }

            foreach ( Sim simToGoHome in simsToGoHome )
            {
                MakeGuestGoHome( simToGoHome );
            }
        }

        public override string GetPrepareForHousePartyMessage()
        {
            // The host's gender selects the text variant, and the host's description is passed as
            // the text parameter.
            return Localization.LocalizeString(Host.IsFemale, "Gameplay/Situations/SlumberParty:GoPrepare", new object[] { Host.SimDescription } );
        }

        public override Party.PartyType TypeOfParty
        {
            get { return Party.PartyType.SlumberParty; }
        }

        #region Pajamas and Sleeping
        private void CreatePajama( Sim sim )
        {
            // Only the host or a guest who qualifies, and who does not already have the pajamas,
            // gets a new outfit, so calling this more than once does not replace the pajamas.
            if ( sim == Host || IsSlumberPartyGuest( sim ) )
            {
                SimDescription simDesc = sim.SimDescription;
                if ( simDesc.HasSpecialOutfit( kSpecialOutfitNameHash ) == false )
                {
                    int pajamaType = RandomUtil.GetInt( 1, kPajamaOutfitCount );
                    // The outfit key is the age prefix, then the gender prefix, then "Pajamas_"
                    // and the variation number, and it is resolved as an EP5 outfit resource.
                    string outfitKey = string.Format( "{0}{1}Pajamas_{2}", OutfitUtils.GetAgePrefix( sim.SimDescription.Age, true ), OutfitUtils.GetGenderPrefix( sim.SimDescription.Gender ), pajamaType );
                    ResourceKey key = ResourceKey.CreateOutfitKeyFromProductVersion( outfitKey, ProductVersion.EP5 );
                    sim.PushSwitchToSpecialOutfitInteraction( GetClothingStyle(), 0, key, kSpecialOutfitName );
                }
            }
        }

        /// <summary>
        /// Static lookup for code outside the party. It returns false with index 0 when the sim is
        /// null, is not in a slumber party, or has no pajamas yet.
        /// </summary>
        public static bool ShouldWearSlumberPartyPajama( Sim sim, out int index )
        {
            if ( sim == null )
            {
                index = 0;
                return false;
            }

            SlumberParty slumberParty = sim.GetSituationOfType<SlumberParty>();
            if ( slumberParty != null )
            {
                int outIndex = -1;
                if ( slumberParty.ShouldWearPajama( sim, out outIndex ) )
                {
                    index = outIndex;
                    return true;
                }
            }

            index = 0;
            return false;
        }

        /// <summary>
        /// Finds the pajama outfit index for the host or a qualifying guest who already has the
        /// slumber party outfit.
        /// </summary>
        private bool ShouldWearPajama( Sim sim, out int index )
        {
            if ( sim == Host || IsSlumberPartyGuest( sim ) )
            {
                SimDescription simDesc = sim.SimDescription;
                if ( simDesc.HasSpecialOutfit( kSpecialOutfitNameHash ) )
                {
                    index = simDesc.GetSpecialOutfitIndexFromKey( kSpecialOutfitNameHash );

                    return true;
                }
            }

            index = 0;
            return false;
        }

        /// <summary>
        /// Run by the bedtime alarm. A host who is already asleep triggers bed assignment directly;
        /// otherwise the high-priority SlumberPartySleep interaction routes the host first and then
        /// assigns beds.
        /// </summary>
        private void MakeHostStartSleeping()
        {
            if ( Host.IsSleeping )
            {
                SendChildrenToBed();
            }
            else
            {
                ForceSituationSpecificInteraction( Host, SlumberPartySleep.Singleton.CreateInstance( Host, Host, new InteractionPriority( InteractionPriorityLevel.High ), false, false ) );
            }
        }

        /// <summary>
        /// Solo interaction that is only available while its target is in a slumber party. Run
        /// routes the actor to a point on the lot and then calls SendChildrenToBed on that party.
        /// </summary>
        private sealed class SlumberPartySleep : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<SlumberPartySleep>
            {
                protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    return target.GetSituationOfType<SlumberParty>() != null;
                }
            }

            protected override bool Run()
            {
                SlumberParty situation = Actor.GetSituationOfType<SlumberParty>();
                if ( situation != null )
                {
                    Lot currentLot = situation.Lot;
                    // Falls back from a random position, to a random position with the second
                    // option set, to the lot centre, so the route always has a valid target.
                    Vector3 pos = currentLot.GetRandomPosition( true, false );
                    if ( pos == Vector3.Invalid )
                    { pos = currentLot.GetRandomPosition( true, true ); }
                    if ( pos == Vector3.Invalid )
                    { pos = currentLot.GetCenterPosition(); }

                    Actor.RouteToPoint( pos );

                    situation.SendChildrenToBed();

                    return true;
                }
                // Returns true even when the actor is no longer in a slumber party, so the
                // interaction does not fail.
                return true;
            }
        }

        /// <summary>
        /// Returns null when no bed qualifies. A tent appears once for each free spot
        /// (NumberOfSpots minus UseCount), so a three-spot tent with one user is listed twice; any
        /// other bed appears once, and only if it is not in use.
        /// </summary>
        private List<IBed> GetAvailableBedsOrTents()
        {
            List<IBed> availableBeds = null;

            foreach ( IBed bed in Lot.GetObjects<IBed>() )
            {
                int numberOfSpots = bed.NumberOfSpots() - bed.UseCount;
                List<Sim> bedOwners = bed.BedOwners();
                // Beds with no owners count as available; one owner who is a young adult or older
                // excludes the bed.
                bool isOwnerChildOrTeen = true;
                if ( bedOwners != null && bedOwners.Count > 0 )
                {
                    foreach ( Sim owner in bedOwners )
                    {
                        if ( owner.SimDescription.YoungAdultOrAbove )
                        {
                            isOwnerChildOrTeen = false;
                            break;
                        }
                    }
                }

                if ( isOwnerChildOrTeen )
                {
                    // Tents can have multiple people using it.
                    if ( bed.IsTent )
                    {
                        for ( int i = 0; i < numberOfSpots; i++ )
                        {
                            if ( availableBeds == null )
                            {
                                availableBeds = new List<IBed>();
                            }
                            availableBeds.Add( bed );
                        }
                    }
                    else if ( !bed.InUse )
                    {
                        if ( availableBeds == null )
                        {
                            availableBeds = new List<IBed>();
                        }
                        availableBeds.Add( bed );
                    }
                }
            }

            return availableBeds;
        }

        /// <summary>
        /// Returns a list, which may be empty, with each treehouse that is not used by adults
        /// appearing once for each available sleeping spot.
        /// </summary>
        private List<ITreehouse> GetAvailableTreehouses()
        {
            List<ITreehouse> availableTreehouses = new List<ITreehouse>();

            foreach ( ITreehouse treehouse in Lot.GetObjects<ITreehouse>() )
            {
                if ( !treehouse.IsInUseByAdults() )
                {
                    int numberOfSpots = treehouse.NumberOfAvailableSleepingSpots();

                    for ( int i = 0; i < numberOfSpots; i++ )
                    {
                        if ( availableTreehouses == null )
                        {
                            availableTreehouses = new List<ITreehouse>();
                        }
                        availableTreehouses.Add( treehouse );
                    }
                }
            }

            return availableTreehouses;
        }



        /// <summary>
        /// A guest qualifies only with a valid description, while on the party lot, and when in the
        /// same age group (Child or Teen) that the host had when the party was created.
        /// </summary>
        private bool IsSlumberPartyGuest( Sim guest )
        {
            SimDescription guestDesc = guest.SimDescription;
            if ( guestDesc == null || !guestDesc.IsValid || guest.LotCurrent != Lot )
                return false;
            else if ( ( mHostAge == CASAgeGenderFlags.Child && guestDesc.Child ) ||
                     ( mHostAge == CASAgeGenderFlags.Teen && guestDesc.Teen ) )
                return true;

            return false;
        }

        /// <summary>
        /// Tries each way of sleeping in turn: the preferred treehouse, then a found or created
        /// sleeping bag, then (for the host only) the host's own bed on this lot, then the next
        /// free bed, tent or treehouse entry. bedUsed is a shared cursor over the beds followed by
        /// the treehouses; with 2 bed entries and 3 treehouse entries, bedUsed 3 picks treehouse
        /// index 1. It returns false only when every option has run out.
        /// </summary>
        private bool MakeSimSleep( Sim sim, ref Vector3 initialPosition, bool isHost, List<IBed> validBeds, List<ITreehouse> validTreeHouses, ITreehouse preferedTreehouse, ref int bedUsed )
        {
            if ( preferedTreehouse != null && !preferedTreehouse.InUse )
            {
                preferedTreehouse.AddAllowedSim( sim );
                ForceSituationSpecificInteraction( preferedTreehouse, sim, preferedTreehouse.GetSleepSingleton(), null, null, null );
                return true;
            }

            bool sleepingBagFromInventory = false;
            ISleepingBag sleepingBag;
            if ( FindOrCreateSleepingBag( sim, out sleepingBag, out sleepingBagFromInventory ) )
            {//check if the sim has or can find a sleeping bag to sleep in
                if ( sleepingBag.MakeSimSleep( sim, new InteractionPriority( InteractionPriorityLevel.UserDirected ), false, true, sleepingBagFromInventory, true, initialPosition ) )
                {
                    return true;
                }
            }

            IBed bed;
            // The host's own bed is taken out of validBeds so a guest is not sent to it.
            // SendChildrenToBed processes the host before any guest, so bedUsed is still 0 when
            // the removal happens.
            if ( isHost && ( ( bed = sim.Bed as IBed ) != null ) && !bed.InUse && bed.LotCurrent == Lot )
            {
                ForceSituationSpecificInteraction( bed, sim, bed.GetSleepSingleton(), null, null, null );
                if ( validBeds != null && validBeds.Contains( bed ) )
                {
                    validBeds.Remove( bed );
                }
                return true;
            }

            int numberTotalBeds = validBeds != null ? validBeds.Count : 0;
            int numberTotalTreehouses = validTreeHouses != null ? validTreeHouses.Count : 0;

            if ( bedUsed < numberTotalBeds )
            {
                ForceSituationSpecificInteraction( validBeds[bedUsed], sim, validBeds[bedUsed].GetSleepSingleton(), null, null, null );
                bedUsed++;
                return true;
            }
            else if ( bedUsed < ( numberTotalBeds + numberTotalTreehouses ) )
            {
                int treehouseIndex = bedUsed - numberTotalBeds;
                // The sim is added as an allowed sim before the sleep interaction is forced, as is
                // done for the preferred treehouse.
                validTreeHouses[treehouseIndex].AddAllowedSim( sim );
                ForceSituationSpecificInteraction( validTreeHouses[treehouseIndex], sim, validTreeHouses[treehouseIndex].GetSleepSingleton(), null, null, null );
                bedUsed++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the host's running interaction is a sleeping interaction whose
        /// target is a treehouse, so guests can join the host there.
        /// </summary>
        private bool FindHostTreehouse( Sim host, out ITreehouse preferedTreehouse )
        {
            InteractionInstance runningInteraction = host.InteractionQueue.RunningInteraction;

            preferedTreehouse = null;

            if ( runningInteraction == null || !( runningInteraction is ISleeping ) )
            {
                return false;
            }

            ITreehouse treehouse;
            if ( ( treehouse = runningInteraction.Target as ITreehouse ) != null )
            {
                preferedTreehouse = treehouse;
                return true;
            }

            return false;
        }

        public void SendChildrenToBed()
        {
            Host.ShowTNSIfSelectable( TNSNames.SlumberPartyTimeForBed );

            // Disturbing electronics on the lot are switched off before anyone is put to bed.
            foreach ( IDisturbingElectronicObject obj in Lot.GetObjects<IDisturbingElectronicObject>() )
                obj.TurnOff();

            List<IBed> validBeds = GetAvailableBedsOrTents();
            List<ITreehouse> validTreeHouses = GetAvailableTreehouses();

            // Cursor shared by every MakeSimSleep call in this pass, so no two sims are given the
            // same bed or treehouse entry.
            int bedUsed = 0;

            Vector3 hostPos = Host.PositionOnFloor;
            Vector3 simStartLocation = hostPos;

            ITreehouse preferedTreehouse = null;
            int numberHostTreeHouseSleepSlotsRemaining = 0;

            // A host already asleep in a treehouse offers its free spots to the first guests; a
            // host who is awake is put to sleep first.
            if ( Host.IsSleeping )
            {
                if ( FindHostTreehouse( Host, out preferedTreehouse ) )
                {
                    numberHostTreeHouseSleepSlotsRemaining = preferedTreehouse.NumberOfAvailableSleepingSpots();
                }
            }
            else
            {
                MakeSimSleep( Host, ref hostPos, true, validBeds, validTreeHouses, null, ref bedUsed );
            }

            List<Sim> simsToGoHome = new List<Sim>();
            foreach ( Sim guest in Guests )
            {
                SimDescription guestDesc = guest.SimDescription;
                // Skips guests who are invalid, off the lot, outside the host's age group, or
                // already asleep.
                if ( ( guestDesc == null ) || !guestDesc.IsValid || guest.LotCurrent != Lot || !IsSlumberPartyGuest( guest ) || guest.IsSleeping )
                {
                    // If the guest has left the lot, can't be in this party, or is sleeping, then skip this process
                    continue;
                }

                if ( guest.IsNPC )
                {
                    // Energy is set to -100 for NPC guests only.
                    guest.Motives.SetValue( CommodityKind.Energy, -100.0f );
                }

                // Each guest uses one of the host treehouse's spots; once the count reaches zero,
                // the preferred treehouse is dropped for the remaining guests.
                if ( numberHostTreeHouseSleepSlotsRemaining <= 0 )
                {
                    preferedTreehouse = null;
                }
                else
                {
                    numberHostTreeHouseSleepSlotsRemaining--;
                }

                Vector3 initialPosition = simStartLocation;
                // Each guest starts from simStartLocation, which begins at the host's floor
                // position and takes the value initialPosition holds after each successful call.
                if ( MakeSimSleep( guest, ref initialPosition, false, validBeds, validTreeHouses, preferedTreehouse, ref bedUsed ) )
                {
                    simStartLocation = initialPosition;
                }
                else
                {
                    // Host has no spare bed to clear for our friends!
                    Host.ShowTNSIfSelectable( TNSNames.SlumberPartyCantFindPlaceToSleep, guest, Host, Host );
                    AddSimToGoHome( guest, simsToGoHome );
                }
            }

            // Update party score based on home environment limitations
            if ( simsToGoHome.Count > 0 )
            {
                AddBonusPointsToPartyScore( -kMoodPointsToRemoveForNotEnoughBeds );
            }
            else
            {
                AddBonusPointsToPartyScore( kMoodPointsToAddForStayingTheNight );
            }

            // Send people home who can't find beds
            foreach ( Sim simToGoHome in simsToGoHome )
            {
                MakeGuestGoHome( simToGoHome );
            }
        }


        /// <summary>
        /// Returns false only when a new bag is needed but cannot be created. runFromInventory is
        /// true whenever the bag ends up in the guest's inventory, and false when an owned bag
        /// already lies in the world on this lot.
        /// </summary>
        private bool FindOrCreateSleepingBag( Sim guest, out ISleepingBag sleepingBag, out bool runFromInventory )
        {
            ulong simDescriptionId = guest.SimDescription.SimDescriptionId;

            sleepingBag = null;
            runFromInventory = false;

            if ( SleepingBagUtil.TryGetOwnedSleepingBag( simDescriptionId, out sleepingBag ) )
            {//if the sim has one bring it to the inventory (only one)
                GameObject sleepingBagAsGameObject = sleepingBag as GameObject;
                // An owned bag that is in use, or that still has routing references, is replaced
                // by a new bag, which goes straight into the inventory.
                if ( sleepingBag.InUse || ( ( sleepingBagAsGameObject != null ) && ( sleepingBagAsGameObject.RoutingReferenceList != null && sleepingBagAsGameObject.RoutingReferenceList.Count > 0 ) ) )
                {//if this one is in use make a new one
                    sleepingBag = CreateSleepingBag( simDescriptionId );
                    if ( sleepingBag == null )
                    {
                        return false;//don't know what to do anymore
                    }
                    else
                    {//bring it to insventory right from the create (to avoid botch)
                        guest.Inventory.ForceAdd( sleepingBag );
                        runFromInventory = true;
                    }
                }

                //okay now the sleeping bag is for sure owned by the sim and not in use
                if ( guest.Inventory.Contains( sleepingBag ) )
                {//found the sleeping bag in the inventory don't need to do anything
                    runFromInventory = true;
                }
                else if ( !sleepingBag.InWorld || sleepingBag.LotCurrent != Lot )
                {//not in world (may be in purgatory) or in the incorrect lot, so bring it to the inventory (it will teleport there)
                    runFromInventory = true;
                    guest.Inventory.ForceAdd( sleepingBag );
                }
            }
            else
            {//doesn't have one create a new on and use it from the inventory
                sleepingBag = CreateSleepingBag( simDescriptionId );
                if ( sleepingBag == null )
                {
                    return false; //don't know what to do at this point
                }
                else
                {
                    runFromInventory = true;
                    guest.Inventory.ForceAdd( sleepingBag );
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when the created object is not a sleeping bag. Otherwise it gives the new
        /// bag one randomly chosen pattern entry, applies it, and records the sim as the bag's
        /// owner, so later lookups in FindOrCreateSleepingBag find it.
        /// </summary>
        private ISleepingBag CreateSleepingBag( ulong simDescriptionId )
        {
            ISleepingBag sleepingBag = GlobalFunctions.CreateObjectOutOfWorld( "SleepingBagClassicRoll", ProductVersion.EP5 ) as ISleepingBag;
            if ( sleepingBag == null )
            {
                return null;
            }

            //isLocked is filled by ExtractPatterns
            SortedList<string, bool> isLocked = new SortedList<string, bool>();

            //===================================ColorConfig and PatternKeys========================================
            ObjectGuid objectGuid = sleepingBag.ObjectId;
            SortedList<string, Complate> randomSwatches = Complate.ExtractPatterns( sleepingBag.ObjectId, isLocked );

            SortedList<string, Complate> desiredSwatches = new SortedList<string, Complate>();

            //just get a random swatch for all the mesh groups
            if ( randomSwatches.Keys.Count > 0 )
            {
                string randomKey = RandomUtil.GetRandomObjectFromList<string>( randomSwatches.Keys );
                desiredSwatches.Add( randomKey, randomSwatches[randomKey] );
            }

            DesignModeSwap designSwap = Complate.SetupDesignSwap( objectGuid, desiredSwatches, false, isLocked );
            if ( designSwap != null )
            {
                designSwap.ApplyToObject();
            }

            SleepingBagUtil.UpdateOwnership( simDescriptionId, objectGuid );

            return sleepingBag;
        }
        #endregion


    }
}
