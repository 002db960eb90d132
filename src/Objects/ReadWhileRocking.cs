/*
 * Reads a book from the inventory while in a rocking chair, borrowing the posture's state machine
 * instead of starting its own. Only the inventory entry point reads; Run always fails. For skill
 * books, ConfigureInteraction sets up two progress stages: one open-ended and one that targets a
 * skill gain. DoReadBook wraps the read in the RockingOut buff, which Cleanup removes. It then
 * runs the loop, the post-loop book hook, an event and a possible bookworm tip before releasing
 * the book through StopUsingBook.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects
{
    public class ReadWhileRocking : ReadBook
    {
        // Fields
        public static readonly InteractionDefinition Singleton = new Definition();

        public override void ConfigureInteraction()
        {
            FromInventory = true;

            // Other book kinds keep whatever stages the base class sets.
            if (Target is BookSkill)
            {
                BookSkillData mData = Target.Data as BookSkillData;
                SkillNames mSkillGuid = mData.SkillGuid;

                List<Stage> list = new List<Stage>();
                // float.MaxValue paired with a test that always returns 0 keeps this stage from
                // ever counting as done.
                list.Add(new SimpleStage(LocalizeString("SimpleStage", new object[] { mData.Title }), float.MaxValue, new SimpleStage.CompletionTest(DummyTest), false, true, false));
                // The skill target is pages per minute times points per page times 60; for
                // example, 2 pages a minute at 5 points a page gives 600.
                list.Add(new SkillStage(LocalizeString("SkillStage", new object[] { Sims3.Gameplay.Skills.Skill.GetLocalizedSkillName(mSkillGuid, Actor.SimDescription), mData.Title }), mSkillGuid, Actor, (mData.PagesMinNorm * mData.SkillPointsPerPage) * 60f, true, true));
                Stages = list;
            }
        }

        protected override bool Run()
        {
            // The world entry point is never used for rocking; only RunFromInventory reads.
            return false;
        }

        protected override bool RunFromInventory()
        {
            // The book must leave the inventory first; otherwise a FailedToRemoveFromInventory
            // exit reason is added and the run fails.
            if (!Actor.Inventory.TryToRemove(this.Target))
            {
                Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
                return false;
            }
            return this.DoReadBook();
        }

        public override void Cleanup()
        {
            Actor.BuffManager.RemoveElement(BuffNames.RockingOut);
            base.Cleanup();
        }

        private float DummyTest(InteractionInstance instance)
        {
            return 0;
        }

        private bool DoReadBook()
        {
            // In the chair, the sim's posture already owns a state machine, so it is borrowed and
            // the book is bound to it as "book".
            if (mCurrentStateMachine == null)
            {
                mCurrentStateMachine = Actor.Posture.CurrentStateMachine;
                SetActor("book", Target);
            }
            ActiveTopic.AddToSim(Actor, "Respond to Book");

            //start
            StandardEntry(true);
            // Removed again in Cleanup, so the buff ends however the run ends.
            Actor.BuffManager.AddElement(BuffNames.RockingOut, Origin.None);
            BeginCommodityUpdates();
            Actor.LookAtManager.DisableLookAts();

            bool wasSuccessful = ReadLoop();

            Actor.LookAtManager.EnableLookAts();
            Target.ReadPostLoop(wasSuccessful, Actor, this);

            EventTracker.SendEvent(EventTypeId.kReadInRockingChair, Actor);
            // The tip needs the bookworm trait and a read-book list at least as long as the tip
            // threshold; a null list skips the tip.
            if (isBookWorm && Actor.ReadBookDataList != null && Actor.ReadBookDataList.Count >= TraitTipsManager.kBooksReadCountToShowBookwormTraitTip )
            {
                TraitTipsManager.ShowTraitTip(13271263770231521680ul, Actor);
            }

            //cleanup
            EndCommodityUpdates(true);
            // The return value of StopUsingBook becomes the run's result.
            bool putBookAway = Target.StopUsingBook(Actor, mCurrentStateMachine, true);
            // One-shot-delete books exit through StandardExit(false, false).
            if (Target.IsOneShotDelete)
            {
                StandardExit(false, false);
            }
            else 
            {
                StandardExit();
            }
            return (putBookAway);
        }

        private bool ReadLoop()
        {
            AnimateSim("Read Loop");

            bool isSuccessful = false;
            if (Target.ReadPreLoop(Actor, this))
            {
                BeginCommodityUpdates();
                // Read on each run, so the loop ticks and the tip check see the actor's current
                // trait.
                isBookWorm = Actor.TraitManager.HasElement(TraitNames.BookWorm);
                if (ExitAfterFinishingBookForFirstTimeOrMaxingSkill && (Target is BookSkill || Target is BookRecipe))
                {
                    // The loop ends on max skill points or on a Default exit reason.
                    isSuccessful = DoLoop((ExitReason.MaxSkillPointsReached | ExitReason.Default), new InsideLoopFunction(LoopDel), null);
                }
                else
                {
                    isSuccessful = DoLoop((ExitReason.MaxSkillPointsReached | ExitReason.Default), new InsideLoopFunction(LoopDel), null);
                }
                EndCommodityUpdates(isSuccessful);
            }
            // Comics give nerd influence even when the pre-loop failed and no reading took place.
            if (Target.Data.MyType == BookData.BookType.Comic)
            {
                Actor.SkillManager.AddElement(SkillNames.InfluenceNerd).AddPoints(BookComic.kNerdInfluenceFromReadingComic);
            }
            return (isSuccessful);
        }

        public void LoopDel(StateMachineClient smc, LoopData loopData)
        {
            // The book does all per-tick work; this call passes it the bookworm flag, both time
            // values and the exit-after-finishing setting.
            Target.LoopDel(smc, Actor, isBookWorm, loopData.mDeltaTime, loopData.mLifeTime, ExitAfterFinishingBookForFirstTimeOrMaxingSkill);
        }

        public sealed class Definition : InteractionDefinition<Sim, Book, ReadWhileRocking>
        {
            protected override bool Test(Sim actor, Book target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Both the rocking test and the normal read test must pass, and the rocking test
                // runs first.
                if (!target.TestRockAndRead(actor, isAutonomous, ref greyedOutTooltipCallback))
                {
                    return (false);
                }
                return (target.TestReadBook(actor, isAutonomous, ref greyedOutTooltipCallback));
            }
            protected override string GetInteractionName(Sim actor, Book target, InteractionObjectPair interaction)
            {
                // A book this actor has already finished gets the "Reread" name.
                if (ReadBookData.HasSimFinishedBook(actor, target.Data.ID))
                {
                    return LocalizeString("RereadWhileRocking", new object[] { target.Title });
                }
                return LocalizeString("ReadWhileRocking", new object[] { target.Title });
            }
        }
    }
}
