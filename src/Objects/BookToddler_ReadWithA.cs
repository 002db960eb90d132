/*
 * Runs an older sim reading a toddler book to a toddler as a two-person social. Run needs the
 * toddler standing, places a hidden two-person jig beside the toddler, starts the toddler's side
 * through SocialInteractionB, and ends with a rejection when the toddler's mood is low. Otherwise
 * both sims loop the "ReadWith" state machine, each gaining fun at a cached rate while a
 * relationship update runs between them. One more completion of the book than at the start ends
 * the loop for both, and the book then goes back to the inventory or is put away. Book and
 * FromInventory are set by whoever creates the instance.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    internal sealed class BookToddler_ReadWithA : SocialInteraction
    {
        // Fields
        public bool FromInventory = true;
        public static readonly InteractionDefinition Singleton = new Definition();
        public BookToddler Book;

        /// <summary>
        /// Per-hour fun rates for the reader and the toddler, scaled by each tick's delta and
        /// refetched after each completion.
        /// </summary>
        private float mFunDeltaActor;
        private float mFunDeltaTarget;
        /// <summary>
        /// Number of times the toddler had finished this book when the run began; LoopDel compares
        /// against it to spot a new completion.
        /// </summary>
        private int mTimesFinished;
        /// <summary>
        /// Whether the reader is this toddler's daycare provider in a daycare situation; passed to
        /// the book's pre-loop and tick handlers.
        /// </summary>
        private bool mDaycareProviderReadingToDaycareChild;

        // Methods
        public override void Cleanup()
        {
            // Undoes the relationship update and destroys the jig if Run left early; Run sets
            // SocialJig to null after destroying it, so a normal finish does not destroy it twice.
            Target.SocialComponent.RemoveRelationshipUpdate(Actor);
            if (SocialJig != null)
            {
                SocialJig.Destroy();
                SocialJig = null;
            }
            base.Cleanup();
        }

        protected override bool Run()
        {
            // A toddler that is not standing cannot join the jig, so the held book goes into the
            // inventory and a route failure is shown before any setup.
            if (!Target.Posture.Satisfies(CommodityKind.Standing, null))
            {
                CarrySystem.PutInSimInventory(Actor);
                Actor.PlayRouteFailure(Target.GetThumbnailKey());
                return false;
            }
            // The jig is created out of the world and is added to it only once PlaceJig finds a
            // spot.
            SocialJig = GlobalFunctions.CreateObjectOutOfWorld("HelpWithHomeworkJig") as SocialJigTwoPerson;
            if (!PlaceJig())
            {
                return false;
            }
            // The toddler's side is named with the reader's gender and name, and no age check is
            // applied to it.
            if (!BeginSocialInteraction(new SocialInteractionB.NoAgeCheckDefinition( Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookToddler:ReadWithInteractionName", new object[] { Actor } ), false), true, false ))
            {
                return false;
            }
            StandardEntry();
            CacheFunDelta();
            // Counts the toddler's completions, not the reader's, because the toddler is the one
            // being read to.
            mTimesFinished = ReadBookData.TimesSimFinishedBook(Target, Book.Data.ID);

            EnterStateMachine("ReadWith", "Enter", "x", "y");
            SetActor("book", Book);
            SetActor("jig", SocialJig);

            AnimateJoinSims("Start");
            // Rejection comes after the joint "Start" animation but before commodity or
            // relationship updates begin, so only the exit, StandardExit and the book put-away are
            // needed.
            if (Target.MoodManager.MoodValue < BookToddler.ReadWithRejectionThreshold)
            {
                AnimateSim("Reject");
                AnimateExit();
                StandardExit();
                PutBookAway();
                return false;
            }

            SocialInteractionB interactionB = Target.CurrentInteraction as SocialInteractionB;
            if (interactionB != null)
            {
                interactionB.FunExit = true;
            }
            Actor.LookAtManager.DisableLookAts();
            Target.LookAtManager.DisableLookAts();
            AnimateSim("ReadWith");
            BeginCommodityUpdates();
            // The friendly relationship change lasts only as long as the read; it is removed right
            // after the loop and again in Cleanup.
            Target.SocialComponent.AddRelationshipUpdate(Actor, CommodityTypes.Friendly, BookToddler.ReadWithRelationshipDeltaSTC, BookToddler.ReadWithRelationshipDeltaLTR);
            bool result = false;

            mDaycareProviderReadingToDaycareChild = DaycareSituation.IsChildInDaycareSituationWithDaycareProvider(Target, this.Actor);
            if (Book.ToddlerReadWithPreLoop(Target, this, mDaycareProviderReadingToDaycareChild))
            {
                // The exit reasons are the toddler's, so the loop ends when the toddler must stop,
                // or when LoopDel adds Default to both sims.
                result = DoLoop(BookToddler.GetReadingExitReasons(Target), new InsideLoopFunction(LoopDel), null);
                Book.ReadPostLoop(result, Target, this);
            }
            PostLoop();
            Target.SocialComponent.RemoveRelationshipUpdate(Actor);
            EndCommodityUpdates(result);
            AnimateExit();
            if (SocialJig != null)
            {
                SocialJig.Destroy();
                SocialJig = null;
            }
            Actor.LookAtManager.EnableLookAts();
            Target.LookAtManager.EnableLookAts();
            StandardExit();
            PutBookAway();
            return result;
        }

        private void PutBookAway()
        {
            Book.RemoveFromUseList(Actor);
            CarrySystem.EnterWhileHolding(Actor, Book);
            // Clears any Canceled exit reason on the reader before the put-away steps run.
            Actor.RemoveExitReason(ExitReason.Canceled);
            if (!FromInventory || !CarrySystem.PutInSimInventory(Actor))
            {
                Book.PutBookAway(Actor, true);
            }
        }

        private bool PlaceJig()
        {
            SocialJig.RegisterParticipants(Actor, Target);
            // Distance between the jig's two routing slots, used as the offset from the toddler.
            float num = (SocialJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB) - SocialJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimA)).Length();
            Quaternion theRotation = Quaternion.MakeFromEulerAngles(0f, -1.5707964f, 0f);
            // Turns the toddler's forward by a quarter turn (-π/2 through the second Euler angle)
            // to get the jig's facing.
            Vector3 inForward = theRotation.ToMatrix().TransformVector(Target.ForwardVector);
            // Steps back from the toddler by one slot spacing along that facing; for example, a
            // spacing of 1 puts the jig origin 1 unit behind the toddler in the turned direction.
            Vector3 inPosition = Target.Position - (inForward * num);
            // This call may move and turn the jig to a nearby usable spot; the run fails if none
            // is found.
            if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref inPosition, ref inForward))
            {
                return false;
            }
            SocialJig.SetPosition(inPosition);
            SocialJig.SetForward(inForward);
            // Only the model is hidden, and the jig still supplies the routing slots and the "jig"
            // animation actor.
            SocialJig.SetHiddenFlags(HiddenFlags.Model);
            SocialJig.AddToWorld();
            return true;
        }

        private void CacheFunDelta()
        {
            mFunDeltaActor = BookToddler.GetFunDeltaPerHour(Actor, Book, true);
            mFunDeltaTarget = BookToddler.GetFunDeltaPerHour(Target, Book, true);
        }

        private void AnimateExit()
        {
            AnimateJoinSims("Finish");
            // The toddler's "y" actor is sent to "ExitToddler" without waiting, so the linked and
            // social contexts can finish and sync before the adult plays "ExitAdult".
            mCurrentStateMachine.RequestState(false, "y", new string[] { "ExitToddler" });
            FinishLinkedInteraction();
            FinishSocialContext();
            WaitForSyncComplete();
            AnimateSim("ExitAdult");
        }

        public void LoopDel(StateMachineClient smc, LoopData loopData)
        {
            Book.ToddlerReadWithLoopDel(smc, Target, loopData.mDeltaTime, loopData.mLifeTime, mDaycareProviderReadingToDaycareChild);
            Book.LoopUpdateFun(Actor, mFunDeltaActor * loopData.mDeltaTime);
            Book.LoopUpdateFun(Target, mFunDeltaTarget * loopData.mDeltaTime);

            int timesFinished = ReadBookData.TimesSimFinishedBook(Target, Book.Data.ID);
            // A rise in the toddler's completion count means the book was just finished; the
            // notification shows only for the very first completion, for example when the count
            // goes from 0 to 1 but not from 1 to 2.
            if (timesFinished > mTimesFinished)
            {
                if (timesFinished == 1)
                {
                    BookToddler.ShowFinishedBookTNS(Target, Book);
                }
                CacheFunDelta();
                // Adding Default to both sims ends the shared loop after one read-through.
                Actor.AddExitReason(ExitReason.Default);
                Target.AddExitReason(ExitReason.Default);
            }
        }

        // Nested Types
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, Sim, BookToddler_ReadWithA>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString( target.IsFemale, "Gameplay/Objects/BookToddler:ReadWithInteractionName", new object[] { target } ); 
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only on toddlers.
                return target.SimDescription.Toddler;
            }
        }
    }
}
