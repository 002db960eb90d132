/*
 * Runs a group greeting-card photo session for an object implementing ITakesGreetingCardPhoto.
 * GetPhotoTaken and GetPhotoTakenWith queue the owner's TakePhotoInteraction on the sims taking
 * part and attach a new helper to the target's PhotoSession; GetPhotoTakenWith also pairs babies
 * and toddlers with sims who carry them. Each participant's TakePhoto call polls with simulator
 * sleeps until the owner's SimsForPhoto count equals the expected count; the first caller that
 * finds ReadyForPhoto then runs a one-shot simulator object that builds a thumbnail and hands
 * greeting cards to non-NPC sims. State moves from WaitingForSims to ReadyForPhoto, TakingPhoto
 * and DoneTakingPhoto, and SimDoneWithPhoto removes finished sims, resetting the helper when none
 * remain.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.UI.ObjectPicker;
using Math = System.Math;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// Marked persistable, so the session fields carry the Persistable attribute; only
    /// mTakePhotoOneShot opts out below.
    /// </summary>
    [Persistable]
    public class GreetingCardTakePhotoHelper
    {

        /// <summary>
        /// Links a carrying sim to the baby or toddler it holds for the photo; FindAdultBabyPair
        /// matches on the Adult reference only.
        /// </summary>
        [Persistable]
        public class AdultBabyPair
        {
            /// <summary>
            /// Leaves both fields null.
            /// </summary>
            public AdultBabyPair()
            {
            }

            public AdultBabyPair(Sim adult, Sim baby)
            {
                Adult = adult;
                Baby = baby;
            }

            public Sim Adult;
            public Sim Baby;
        }

        /// <summary>
        /// Progress of one session; the zero value WaitingForSims is also what a
        /// default-constructed helper holds.
        /// </summary>
        private enum State : byte
        {
            /// <summary>
            /// Set on construction and by Reset; CanSimExit lets a sim leave in this state.
            /// </summary>
            WaitingForSims,
            /// <summary>
            /// Set by SimMadeItInside once the owner's photo list has exactly as many sims as
            /// mSimsExpected.
            /// </summary>
            ReadyForPhoto,
            /// <summary>
            /// Held while the one-shot runs; CanSimExit refuses exit in this state and in
            /// ReadyForPhoto.
            /// </summary>
            TakingPhoto,
            /// <summary>
            /// Set after the one-shot finishes; TakePhoto then returns true and SimDoneWithPhoto
            /// accepts removals.
            /// </summary>
            DoneTakingPhoto
        }

        /// <summary>
        /// Joined with an entry name in LocalizeString, so "ShareTns" is looked up as this prefix
        /// followed by ShareTns.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Utilities/GreetingCardTakePhotoHelper:";

        public const int kMaxSimsForPhoto = 8;

        /// <summary>
        /// The photo-taking object; Reset sets it to null, after which Owner returns null too.
        /// </summary>
        private ITakesGreetingCardPhoto mOwner;
        private State mCurrentState;
        /// <summary>
        /// Descriptions of sims the photo waits for; its count is compared with SimsForPhoto, and
        /// SimDoneWithPhoto shrinks it.
        /// </summary>
        private List<SimDescription> mSimsExpected;
        /// <summary>
        /// May be null when no babies were paired; FindAdultBabyPair handles that case.
        /// </summary>
        private List<AdultBabyPair> mAdultBabyPairs;

        /// <summary>
        /// Not persisted; TakePhotoOneShot clears it in its finally block, which is the signal
        /// TryToTakePhoto waits on.
        /// </summary>
        [Persistable(false)]
        private OneShotFunction mTakePhotoOneShot;

        #region Properties

        public ITakesGreetingCardPhoto Owner => mOwner;

        #endregion Properties

        /// <summary>
        /// Leaves every field at its default, with the state at WaitingForSims.
        /// </summary>
        private GreetingCardTakePhotoHelper()
        {
        }

        /// <summary>
        /// Keeps the passed lists themselves, so removals made later by SimDoneWithPhoto change the
        /// caller's list as well.
        /// </summary>
        public GreetingCardTakePhotoHelper(ITakesGreetingCardPhoto owner, List<SimDescription> simsExpected,
            List<AdultBabyPair> adultBabyPairs)
        {
            mOwner = owner;
            mAdultBabyPairs = adultBabyPairs;
            GetReadyForPhoto(simsExpected);
        }

        /// <summary>
        /// Session for one expected sim with no baby pairs, so FindAdultBabyPair always returns
        /// null here.
        /// </summary>
        public GreetingCardTakePhotoHelper(ITakesGreetingCardPhoto owner, SimDescription simExpected)
        {
            mOwner = owner;
            List<SimDescription> simsExpected = new List<SimDescription>();
            simsExpected.Add(simExpected);
            GetReadyForPhoto(simsExpected);
        }

        /// <summary>
        /// Returns whether the actor's carrying matches its pairing. A carrying actor passes only
        /// if it has a pair whose Baby is the child it holds, and baby is then set. An actor not
        /// carrying but paired fails, with baby set to the child it should hold. An unpaired actor
        /// not carrying passes and baby is left unchanged.
        /// </summary>
        public static bool DoBabyCheck(GreetingCardTakePhotoHelper photoSession, Sim actor, ref Sim baby)
        {
            AdultBabyPair adultBabyPair = photoSession.FindAdultBabyPair(actor);
            if (actor.Posture is CarryingChildPosture cp)
            {
                if (adultBabyPair == null)
                {
                    return false;
                }

                if (adultBabyPair.Baby == cp.Child)
                {
                    baby = adultBabyPair.Baby;
                    return true;
                }

                return false;
            }

            if (adultBabyPair != null)
            {
                baby = adultBabyPair.Baby;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the list itself and starts the wait; counting happens later in SimMadeItInside.
        /// </summary>
        private void GetReadyForPhoto(List<SimDescription> simsExpected)
        {
            mSimsExpected = simsExpected;

            mCurrentState = State.WaitingForSims;
        }

        /// <summary>
        /// Resolves an entry under this class's key prefix, passing parameters through to
        /// Localization.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        // called from the photo flash sim
        public bool TakePhoto(Sim actor)
        {
            // Promotion to ReadyForPhoto is checked only once, here, so it happens on the call
            // made when the owner's count already equals the expected count, typically the last
            // sim to arrive.
            SimMadeItInside();
            DateAndTime startTime = SimClock.CurrentTime();
            float timeout = Owner.TimeOutInMinutes;
            // Bounded by the owner's timeout in sim minutes; each pass sleeps 10 ticks, and
            // running out of time returns false.
            while (SimClock.ElapsedTime(TimeUnit.Minutes, startTime) < timeout)
            {
                // An exit request is honored only in WaitingForSims or DoneTakingPhoto, so no sim
                // leaves while the photo is pending or being taken.
                if (actor.HasExitReason() && CanSimExit())
                {
                    return false;
                }

                // Every waiting sim calls this; the caller that finds ReadyForPhoto runs the
                // shoot, and the others keep looping until DoneWithPhoto turns true.
                TryToTakePhoto();

                if (DoneWithPhoto())
                {
                    return true;
                }

                Simulator.Sleep(10u);
            }

            return false;
        }

        // called from the takePhoto interaction
        public bool SimDoneWithPhoto(SimDescription simDesc)
        {
            // Removal happens only in WaitingForSims or DoneTakingPhoto; in the other states the
            // list is untouched and false is returned. Removing a description not in the list
            // changes nothing.
            switch (mCurrentState)
            {
                case State.WaitingForSims:
                case State.DoneTakingPhoto:
                    mSimsExpected.Remove(simDesc);
                    if (mSimsExpected.Count == 0)
                    {
                        // Only the call that empties the list gets true; with three expected sims,
                        // the third removal resets the helper and returns true.
                        Reset();
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Drops the owner and both lists and returns the state to WaitingForSims.
        /// </summary>
        private void Reset()
        {
            mOwner = null;
            mCurrentState = State.WaitingForSims;
            mSimsExpected = null;
            mAdultBabyPairs = null;
            mTakePhotoOneShot = null;
        }

        /// <summary>
        /// Linear search returning the first pair whose Adult is this exact sim, or null when there
        /// are no pairs.
        /// </summary>
        public AdultBabyPair FindAdultBabyPair(Sim adult)
        {
            if (mAdultBabyPairs != null)
            {
                foreach (AdultBabyPair adp in mAdultBabyPairs)
                {
                    if (adp.Adult == adult)
                    {
                        return adp;
                    }
                }
            }

            return null;
        }

        private void TryToTakePhoto()
        {
            // Runs the shoot only from ReadyForPhoto, so callers arriving in TakingPhoto or
            // DoneTakingPhoto do nothing.
            if (mCurrentState == State.ReadyForPhoto && mCurrentState != State.TakingPhoto)
            {
                // Rechecks the owner's current count; if a sim has left or joined since readiness,
                // this pass returns and the next poll tries again.
                if (mSimsExpected.Count != Owner.SimsForPhoto().Count)
                {
                    return;
                }

                // Set before starting the one-shot so other polling callers stop at the state
                // check above.
                mCurrentState = State.TakingPhoto;

                mTakePhotoOneShot = new OneShotFunction(TakePhotoOneShot);
                mTakePhotoOneShot.Dispose();
                // Runs TakePhotoOneShot as its own simulator object; the calling sim's task waits
                // below.
                Simulator.AddObject(mTakePhotoOneShot);

                // Sleeps in 10-tick steps until TakePhotoOneShot's finally block sets the field to
                // null.
                while (mTakePhotoOneShot != null)
                {
                    Simulator.Sleep(10u);
                }

                // Marks completion, which lets every polling TakePhoto return true and lets sims
                // exit.
                mCurrentState = State.DoneTakingPhoto;
            }
        }

        private void SimMadeItInside()
        {
            if (mCurrentState != State.WaitingForSims)
            {
                return;
            }

            if (Owner.SimsForPhoto().Count == mSimsExpected.Count)
            {
                mCurrentState = State.ReadyForPhoto;
            }
        }

        private bool DoneWithPhoto()
        {
            return mCurrentState == State.DoneTakingPhoto;
        }

        private bool CanSimExit()
        {
            switch (mCurrentState)
            {
                case State.WaitingForSims:
                case State.DoneTakingPhoto:
                    return true;
            }

            return false;
        }

        [TaskSaveSafe(false)]
        private void TakePhotoOneShot()
        {
            // Captured first so the finally block can destroy this one-shot object after the field
            // is cleared.
            ObjectGuid thisObject = mTakePhotoOneShot.ObjectId;

            List<Sim> simsForPhoto = Owner.SimsForPhoto();
            // The event is always the holiday greeting-card one; only the tutorial lesson changes
            // to the portrait lesson for owners that are not photo booths.
            EventTypeId kTookPhotoEventType = EventTypeId.kTookHolidayGreetingCardPhoto;
            Lessons tutorialLesson = Lessons.HolidayPhoto;
            // if Photobooth, do flash sound
            if (Owner is IGreetingCardPhotoBooth)
            {
                // Only a photo booth plays the flash sound, on the owner object.
                Audio.StartObjectSound(((IScriptObject)Owner).ObjectId, "greet_card_flash", false);
            }
            else
            {
                tutorialLesson = Lessons.PortraitPhoto;
            }

            // The lesson is triggered for the first selectable sim in the list only.
            foreach (Sim sim in simsForPhoto)
            {
                if (sim.IsSelectable)
                {
                    Tutorialette.TriggerLesson(tutorialLesson, sim);
                    break;
                }
            }

            ResourceKey imageKey;
            // One extra-large thumbnail is made of the sims through the owner object, and its key
            // is shared by every card created below.
            ThumbnailManager.GenerateThumbnailForSimsUsingObject(((IScriptObject)Owner).ObjectId.mValue,
                ThumbnailSizeMask.ExtraLarge, out imageKey);
            try
            {
                // Ensures the share notification appears once, for the first card made.
                bool first = false;
                foreach (Sim sim in simsForPhoto)
                {
                    // Null entries and NPC sims get no card and no event.
                    if (sim != null && !sim.IsNPC)
                    {
                        PictureFrameInitParameters initParams = new PictureFrameInitParameters(sim, imageKey);
                        IGreetingCard greetingCard = GlobalFunctions.CreateObjectOutOfWorld("frameGreetingCard",
                            ProductVersion.BaseGame, "Sims3.Gameplay.Objects.Miscellaneous.GreetingCard",
                            initParams) as IGreetingCard;
                        // These sims take the household's name for the card instead of their own
                        // last name.
                        if (sim.IsEP11Bot)
                        {
                            greetingCard.OwnerLastName = sim.Household.Name;
                        }
                        else
                        {
                            greetingCard.OwnerLastName = sim.LastName;
                        }
                        // Each card receives the owner's ThumbnailName as well as the shared image
                        // key.
                        greetingCard.ThumbnailName = Owner.ThumbnailName;
                        sim.Inventory.TryToAdd(greetingCard as IGameObject);
                        EventTracker.SendEvent(kTookPhotoEventType, sim);
                        if (!first)
                        {
                            first = true;
                            ShowTns(greetingCard);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if card creation throws, so the object is destroyed and
                // TryToTakePhoto's wait loop always sees null.
                Simulator.DestroyObject(thisObject);
                mTakePhotoOneShot = null;
            }
        }

        /// <summary>
        /// Shows a closeable system notice with the card's picture; its button opens the share
        /// dialog through ShareGreetingCardHelper and closes the notice when pressed.
        /// </summary>
        private static void ShowTns(IGreetingCard greetingCard)
        {
            ShareGreetingCardHelper sharer = new ShareGreetingCardHelper(greetingCard);
            StyledNotification.Show(new StyledNotification.Format
            {
                mStyle = StyledNotification.NotificationStyle.kSystemMessage,
                mConnectionType = StyledNotification.ConnectionType.kNonGeneric,
                mObject1Key = new ThumbnailKey(greetingCard.PictureKey, ThumbnailSize.Medium),
                mText = LocalizeString("ShareTns"),
                mButtonText = LocalizeString("ShareTnsButton"),
                mButtonPressed = sharer.ShowShareCardDialog,
                mCloseable = true,
                mCloseOnCallback = true
            });
        }

        // This is the interaction that runs on the sim who owns the photobooth, who waits for sims in the booth.
        public sealed class GetPhotoTaken : ImmediateInteraction<Sim, ITakesGreetingCardPhoto>
        {
            /// <summary>
            /// Greys the interaction out with a booth-in-use tooltip whenever the target already
            /// has a session.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, ITakesGreetingCardPhoto, GetPhotoTaken>
            {
                protected override bool Test(Sim a, ITakesGreetingCardPhoto target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.PhotoSession != null)
                    {
                        greyedOutTooltipCallback =
                            InteractionInstance.CreateTooltipCallback(
                                Localization.LocalizeString(a.IsFemale,
                                    "Gameplay/Objects/Misc/GreetingCardPhotoBooth:BoothInUse"));
                        return false;
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Checks the session again at run time, since another interaction may have created one
            /// after the test passed.
            /// </summary>
            protected override bool Run()
            {
                if (Target.PhotoSession != null)
                {
                    return false;
                }

                RaisePriority();
                Sim me = Actor;
                // A teen or older sim holding a child first queues PutDownChild; if that cannot be
                // queued, Run fails before any session exists.
                if (me.SimDescription.TeenOrAbove)
                {
                    if (me.Posture is CarryingChildPosture cp)
                    {
                        if (!me.InteractionQueue.Add(
                            PutDownChild.Singleton.CreateInstance(cp.Child, me, GetPriority(), Autonomous,
                                CancellableByPlayer)))
                        {
                            return false;
                        }
                    }
                }

                // The session is created only after the take-photo interaction is queued,
                // expecting just this actor.
                if (Actor.InteractionQueue.Add(
                    Target.TakePhotoInteraction.CreateInstance(Target, Actor, GetPriority(), Autonomous,
                        CancellableByPlayer)))
                {
                    Target.PhotoSession = new GreetingCardTakePhotoHelper(Target, Actor.SimDescription);
                    return true;
                }

                return false;
            }
        }

        // This interaction runs on anybody who wants to get in the picture and gets the owner's interaction.
        // The interaction the others run is TakePhotoInteraction
        public sealed class GetPhotoTakenWith : ImmediateInteraction<Sim, ITakesGreetingCardPhoto>
        {
            /// <summary>
            /// Picker choices plus the actor, pruned by HandleBabiesAndToddlers; it becomes the
            /// session's expected list.
            /// </summary>
            private List<SimDescription> mSelectedSims;
            /// <summary>
            /// Built while pairing babies and handed to the session; null when no pairs remain.
            /// </summary>
            private List<AdultBabyPair> mAdultBabyPairs;

            /// <summary>
            /// Splits selections into babies or toddlers and teen-or-older sims; children fit
            /// neither list and stay selected untouched. It pairs babies already held by selected
            /// sims, drops babies held by unselected sims, has adults put down unselected children,
            /// then matches leftover babies to leftover adults for pickup.
            /// </summary>
            private void HandleBabiesAndToddlers()
            {
                bool notEnoughCarrier = false;
                List<SimDescription> babies = new List<SimDescription>();
                List<SimDescription> adults = new List<SimDescription>();
                foreach (SimDescription selectedSim in mSelectedSims)
                {
                    switch (selectedSim.Age)
                    {
                        // babies and toddlers
                        case CASAgeGenderFlags.Baby:
                        case CASAgeGenderFlags.Toddler:
                            babies.Add(selectedSim);
                            break;
                        case CASAgeGenderFlags.Teen:
                        case CASAgeGenderFlags.YoungAdult:
                        case CASAgeGenderFlags.Adult:
                        case CASAgeGenderFlags.Elder:
                            adults.Add(selectedSim);
                            break;
                    }
                }

                // Walks backward because babies are removed from the list inside the loop.
                for (int i = babies.Count - 1; i >= 0; i--)
                {
                    SimDescription babyDesc = babies[i];
                    Sim baby = babyDesc.CreatedSim;
                    // A selection with no instantiated sim is dropped from both lists.
                    if (baby == null)
                    {
                        babies.Remove(babyDesc);
                        mSelectedSims.Remove(babyDesc);
                        continue;
                    }

                    // Babies not being carried stay in the list for pairing further down.
                    if (baby.Posture is BeingCarriedPosture bcp)
                    {
                        Sim carrier = bcp.Parent;
                        SimDescription carrierDesc = carrier.SimDescription;
                        // Both leave the free lists so no pickup is queued for them, and they are
                        // paired as they stand.
                        if (adults.Contains(carrierDesc))
                        {
                            // The carrier as well as the baby should be with us.
                            adults.Remove(carrierDesc);
                            babies.Remove(babyDesc);
                            AddAdultBabyPair(carrier, baby);
                        }
                        else
                        {
                            // The baby is being carried by someone not with us, so remove the baby from our list.
                            mSelectedSims.Remove(babyDesc);
                            babies.Remove(babyDesc);

                            // The notice is shown once per run, however many babies are dropped.
                            if (!notEnoughCarrier)
                            {
                                StyledNotification.Format format =
                                    new StyledNotification.Format(
                                        LocalizeString("BabyHeldBySimNotInPhoto"),
                                        StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(format);
                                notEnoughCarrier = true;
                            }
                        }
                    }
                }

                // Walks backward for the same removal reason; adults with no instantiated sim are
                // dropped.
                for (int i = adults.Count - 1; i >= 0; i--)
                {
                    SimDescription adultDesc = adults[i];
                    Sim adult = adultDesc.CreatedSim;
                    if (adult == null)
                    {
                        adults.Remove(adultDesc);
                        mSelectedSims.Remove(adultDesc);
                        continue;
                    }

                    if (adult.Posture is CarryingChildPosture ccp)
                    {
                        // An adult holding a child that is not part of the photo is told to put it
                        // down, not autonomously and cancellable by the player.
                        if (mSelectedSims.Contains(ccp.Child.SimDescription) == false)
                        {
                            InteractionInstance putDown =
                                PutDownChild.Singleton.CreateInstance(ccp.Child, adult,
                                    ActiveCareer.ActiveCareers.Daycare.kDaycareInteractionPriority, false, true);
                            if (adult.InteractionQueue.Add(putDown) == false)
                            {
                                // The adult is removed from the selection, so it gets no
                                // take-photo interaction later.
                                FailedToPutDownBaby(adult);
                            }
                        }
                    }
                }

                // For three babies and one adult, diff is 2, the notice shows, and the loop
                // removes babies[1] then babies[0], keeping the last baby. For one baby and three
                // adults, diff is -2 and the first two adults leave only the free list, not the
                // selection.
                int diff = babies.Count - adults.Count;
                if (diff > 0)
                {
                    StyledNotification.Format format =
                        new StyledNotification.Format(LocalizeString("NotEnoughCarriers"),
                            StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(format);
                    // Remove babies since there are not enough adults to carry them
                    for (int i = diff - 1; i >= 0; i--)
                    {
                        SimDescription desc = babies[i];
                        babies.Remove(desc);
                        mSelectedSims.Remove(desc);
                    }
                }
                else if (diff < 0)
                {
                    adults.RemoveRange(0, Math.Abs(diff));
                }

                // The counts now match, so adults[i] carries babies[i]; the pair is recorded
                // before the pickup is queued so a failure can find and undo it.
                int adultCount = adults.Count;
                for (int i = 0; i < adultCount; i++)
                {
                    Sim adult = adults[i].CreatedSim;
                    Sim baby = babies[i].CreatedSim;
                    AddAdultBabyPair(adult, baby);
                    InteractionInstance pickUp =
                        PickUpChild.Singleton.CreateInstance(baby, adult,
                            ActiveCareer.ActiveCareers.Daycare.kDaycareInteractionPriority, false, true);
                    if (adult.InteractionQueue.Add(pickUp) == false)
                    {
                        FailedToPickUpBaby(adult);
                    }
                }
            }

            private void AddAdultBabyPair(Sim adult, Sim baby)
            {
                // Created on first use, so the list stays null when nothing is paired.
                if (mAdultBabyPairs == null)
                {
                    mAdultBabyPairs = new List<AdultBabyPair>();
                }

                AdultBabyPair adp = new AdultBabyPair(adult, baby);
                if (mAdultBabyPairs.Contains(adp))
                {
                    return;
                }

                mAdultBabyPairs.Add(adp);
            }

            /// <summary>
            /// Sets the list back to null once empty, so the session then receives no pairs.
            /// </summary>
            private void RemoveAdultBabyPair(AdultBabyPair adp)
            {
                if (mAdultBabyPairs == null)
                {
                    return;
                }

                mAdultBabyPairs.Remove(adp);
                if (mAdultBabyPairs.Count == 0)
                {
                    mAdultBabyPairs = null;
                }
            }

            private AdultBabyPair FindAdultBabyPair(Sim adult)
            {
                if (mAdultBabyPairs != null)
                {
                    foreach (AdultBabyPair adp in mAdultBabyPairs)
                    {
                        if (adp.Adult == adult)
                        {
                            return adp;
                        }
                    }
                }

                return null;
            }

            private void FailedToPutDownBaby(Sim s)
            {
                SimDescription adultDesc = s.SimDescription;
                mSelectedSims.Remove(adultDesc);
            }

            /// <summary>
            /// Drops the adult, its baby and their pair, so neither is expected in the photo.
            /// </summary>
            private void FailedToPickUpBaby(Sim s)
            {
                AdultBabyPair adp = FindAdultBabyPair(s);
                if (adp == null)
                {
                    return;
                }

                mSelectedSims.Remove(adp.Adult.SimDescription);
                mSelectedSims.Remove(adp.Baby.SimDescription);
                RemoveAdultBabyPair(adp);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ITakesGreetingCardPhoto, GetPhotoTakenWith>
            {
                protected override bool Test(Sim a, ITakesGreetingCardPhoto target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.PhotoSession != null)
                    {
                        greyedOutTooltipCallback =
                            InteractionInstance.CreateTooltipCallback(
                                Localization.LocalizeString(a.IsFemale,
                                    "Gameplay/Objects/Misc/GreetingCardPhotoBooth:BoothInUse"));
                        return false;
                    }

                    // Needs at least one related sim on the relevant lots, otherwise it greys out
                    // with a needs-sims tooltip.
                    List<Sim> simsOnLot = ValidSims(a, target);
                    if (simsOnLot == null || simsOnLot.Count == 0)
                    {
                        greyedOutTooltipCallback =
                            InteractionInstance.CreateTooltipCallback(
                                Localization.LocalizeString(a.IsFemale,
                                    "Gameplay/Objects/Misc/GreetingCardPhotoBooth:NeedSimsOnLot"));
                        return false;
                    }

                    return true;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
                    out List<TabInfo> listObjs,
                    out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Seven picks plus the actor added in Run gives eight, the value of
                    // kMaxSimsForPhoto.
                    NumSelectableRows = 7;
                    PopulateSimPicker(ref parameters, out listObjs, out headers,
                        ValidSims(parameters.Actor as Sim, parameters.Target as ITakesGreetingCardPhoto), false);
                }

                /// <summary>
                /// Collects sims from the target's lot and, when the actor stands on a different
                /// lot that is not the world lot, from the actor's lot too. It returns null if none
                /// qualify, since Lazy.Add is the only thing that assigns the list.
                /// </summary>
                private List<Sim> ValidSims(Sim actor, ITakesGreetingCardPhoto target)
                {
                    List<Sim> simsOnLot = null;
                    Lot targetLot = ((IGameObject)target).LotCurrent;
                    Lot actorLot = actor.LotCurrent;
                    foreach (Sim sim in targetLot.GetSims())
                    {
                        if (IsValidSim(actor, sim))
                        {
                            Lazy.Add(ref simsOnLot, sim);
                        }
                    }

                    if (!actorLot.IsWorldLot && actorLot != targetLot)
                    {
                        foreach (Sim sim in actorLot.GetSims())
                        {
                            if (IsValidSim(actor, sim))
                            {
                                Lazy.Add(ref simsOnLot, sim);
                            }
                        }
                    }

                    return simsOnLot;
                }

                /// <summary>
                /// Accepts any other sim for which Relationship.Get returns a relationship with the
                /// actor.
                /// </summary>
                private bool IsValidSim(Sim actor, Sim target)
                {
                    if (actor == target)
                    {
                        return false;
                    }

                    Relationship relationship = Relationship.Get(actor, target, false);
                    return relationship != null;
                }
            }

            protected override bool Run()
            {
                RaisePriority();

                // A null selection ends Run with no interactions queued and no session.
                mSelectedSims = GetSelectedObjectsAsSimDescriptions();
                if (mSelectedSims == null)
                {
                    return false;
                }

                // The actor joins its own photo, and its carrying is handled like any other
                // selection.
                mSelectedSims.Add(Actor.SimDescription);
                HandleBabiesAndToddlers();
                if (mSelectedSims != null && mSelectedSims.Count > 0)
                {
                    bool actuallyAdded = false;
                    foreach (SimDescription desc in mSelectedSims)
                    {
                        // Only child-or-older sims get TakePhotoInteraction; babies and toddlers
                        // remain expected and arrive carried by their paired adults.
                        if (desc.ChildOrAbove)
                        {
                            Sim sim = desc.CreatedSim;
                            if (sim.InteractionQueue.Add(
                                Target.TakePhotoInteraction.CreateInstance(Target, sim, GetPriority(), Autonomous,
                                    CancellableByPlayer)))
                            {
                                actuallyAdded = true;
                            }
                        }
                    }

                    // A session is made only if at least one interaction was queued and none
                    // exists yet; it receives mSelectedSims and the pair list themselves.
                    if (actuallyAdded && Target.PhotoSession == null)
                    {
                        Target.PhotoSession = new GreetingCardTakePhotoHelper(Target, mSelectedSims, mAdultBabyPairs);
                    }
                }

                return true;
            }
        }
    }
}
