/*
 * Runs a toddler reading a toddler book by itself. Run routes to within 0.75 of the book, moves
 * other sims out of that same radius and turns the book toward the reader. It then loops the
 * "ReadToddlerBook" state machine until one of the toddler reading exit reasons fires. Each loop
 * tick adds fun at a rate cached in mFunDelta, and that rate is fetched again the first time the
 * book becomes finished during the loop. The open footprint enabled in Run is turned off again in
 * Cleanup.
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
    internal sealed class BookToddler_Read : Sims3.Gameplay.Interactions.Interaction<Sim, BookToddler>
    {
        // Fields
        [TunableComment("The minimum distance a sim will move away from a reading toddler")]
        [Tunable]
        public static float kMinDistanceToMoveAwayFromReadingToddler = 0.75f; 
        [Tunable, TunableComment("The maximum distance a sim will move away from a reading toddler")]
        public static float kMaxDistanceToMoveAwayFromReadingToddler = 10f; 
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Fun rate per hour of reading, multiplied by each tick's delta in LoopDel; for example, a
        /// rate of 20 and a delta of 0.25 add 5.
        /// </summary>
        private float mFunDelta;
        /// <summary>
        /// Set before the loop, so a book the actor had already finished at the start never
        /// triggers the finished notification again.
        /// </summary>
        private bool mFinishedBook;

        // Methods
        protected override bool Run()
        {
            // Failing here returns before StandardEntry, so no state machine or commodity updates
            // have been started.
            if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 0.75f))
            {
                return false;
            }

            StandardEntry();
            Target.EnableOpenFootprint();
            // Uses the same 0.75 radius as the route, so sims standing where the toddler will read
            // are moved off.
            PushOtherSimsAwayFromBook();
            CacheFunDelta();
            mFinishedBook = ReadBookData.HasSimFinishedBook(Actor, Target.Data.ID);
            // Aims the book from its own position toward the actor, so the book faces the reader.
            Target.SetForward((Actor.Position - Target.Position).Normalize());

            EnterStateMachine("ReadToddlerBook", "Enter", "x");
            SetActor("book", Target);
            Actor.LookAtManager.DisableLookAts();
            BeginCommodityUpdates();
            AnimateSim("ReadLoop");
            bool result = false;
            // The loop and ReadPostLoop run only when ReadPreLoop agrees; otherwise result stays
            // false and the exit steps still run.
            if (Target.ReadPreLoop(Actor, this))
            {
                result = DoLoop(BookToddler.GetReadingExitReasons(Actor), new InsideLoopFunction(LoopDel), null);
                Target.ReadPostLoop(result, Actor, this);
            }
            EndCommodityUpdates(result);
            Actor.LookAtManager.EnableLookAts();
            AnimateSim("Exit");
            StandardExit();
            return result;
        }

        private void PushOtherSimsAwayFromBook()
        {
            Sim[] allSims = Queries.GetObjects<Sim>(Target.Position, 0.75f);
            foreach (Sim potentialSim in allSims)
            {
                if (potentialSim != Actor)
                {
                    // Each other sim routes to a spot between the tunable minimum and maximum
                    // distances, at zero priority.
                    potentialSim.RouteAway(kMinDistanceToMoveAwayFromReadingToddler, kMaxDistanceToMoveAwayFromReadingToddler, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true);
                }
            }
        }

        public override void Cleanup()
        {
            Target.DisableOpenFootprint();
            base.Cleanup();
        }

        private void CacheFunDelta()
        {
            mFunDelta = BookToddler.GetFunDeltaPerHour(Actor, Target, false);
        }

        public void LoopDel(StateMachineClient smc, LoopData loopData)
        {
            Target.LoopDelBase(smc, Actor, loopData.mDeltaTime, loopData.mDeltaTime);
            Target.LoopUpdateFun(Actor, mFunDelta * loopData.mDeltaTime);
            // Checked on every tick, so the rate refresh and the notification happen on the tick
            // the book becomes finished, and only once per run.
            if (!mFinishedBook && ReadBookData.HasSimFinishedBook(Actor, Target.Data.ID))
            {
                mFinishedBook = true;
                // Refetches the rate now that the book counts as finished for this actor.
                CacheFunDelta();
                BookToddler.ShowFinishedBookTNS(Actor, Target);
            }
        }

        // Nested Types
        private sealed class Definition : InteractionDefinition<Sim, BookToddler, BookToddler_Read>
        {
            protected override bool Test(Sim a, BookToddler target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only when the book has no parent object.
                return (target.Parent == null);
            }
        }
    }
}
