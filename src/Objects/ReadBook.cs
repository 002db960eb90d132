/*
 * Runs the actual reading of a book by a Sim. ConfigureInteraction copies the from-inventory flag
 * from the Definition and, for skill books, records the starting skill level and builds progress
 * stages. Run and RunFromInventory both go through DoReadBook. It moves a standing Sim to a free
 * spot and sets up the posture's read state machine. It then drives ReadLoop with the book's
 * pre-loop, per-tick and post-loop hooks, and decides whether the book goes to the inventory
 * before StopUsingBook. Failure paths queue PutInInventory or PutBookDown, and Cleanup undoes the
 * skill registration marked by RegisteredSkillEvent.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects
{
    public class ReadBook : Interaction<Sim, Book>, IPushAsContinuationCanFail
    {
        private const string sLocalizationKey = "Gameplay/Objects/ReadBook";

        /// <summary>
        /// One shared definition per value of the Definition's FromInventory flag.
        /// </summary>
        public static readonly InteractionDefinition FromSimInventorySingleton = new Definition(true);
        public static readonly InteractionDefinition NotFromInventorySingleton = new Definition(false);

        /// <summary>
        /// Copied from the Definition, then forced true by RunFromInventory; it decides whether a
        /// standing Sim first wanders and where the book ends up.
        /// </summary>
        protected bool FromInventory;
        /// <summary>
        /// Skill level for the book's skill at configuration time; SkillCompletion compares against
        /// it.
        /// </summary>
        private int mStartingSkillLevel;
        /// <summary>
        /// When true, Cleanup stops skill gain and removes the book's level-up callback from the
        /// skill.
        /// </summary>
        public bool RegisteredSkillEvent;
        /// <summary>
        /// Bookworm trait result cached when the loop starts and passed to the book on each tick.
        /// </summary>
        protected bool isBookWorm;
        public bool mHasSentEventThisInteraction = false;
        /// <summary>
        /// Passed to the book's loop hook on every tick.
        /// </summary>
        public bool ExitAfterFinishingBookForFirstTimeOrMaxingSkill = true;

        protected static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Objects/ReadBook:" + name, parameters);
        }

        [ScoringFunction]
        public static float ReadBookScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
        {
            // Example: a night owl past bedtime scores 1 + NightOwlFunModifier; any other Sim
            // scores 1.
            float result = 1f;
            if (actor.TraitManager.HasElement(TraitNames.NightOwlTrait) &&
			    actor.BuffManager.HasElement(BuffNames.PastBedTime))
            {
                result += TuningValues.TraitTuning.NightOwlFunModifier;
            }

            return result;
        }

        /// <summary>
        /// Factory passed to GetPostureStateMachine in DoReadBook; the sitting and relaxing
        /// parameters are judged against the book.
        /// </summary>
        private StateMachineClient GetDefaultStateMachine()
        {
            StateMachineClient client = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "ReadBook");
            client.SetActor("x", Actor);
            client.SetParameter("isSitting", Actor.Posture.Satisfies(CommodityKind.Sitting, Target));
            client.SetParameter("isRelaxing", Actor.Posture.Satisfies(CommodityKind.Relaxing, Target));
            client.EnterState("x", "Enter");
            return client;
        }

        public override void ConfigureInteraction()
        {
            Definition definition = InteractionDefinition as Definition;
            FromInventory = definition.FromInventory;

            // Only skill books get stages; other books keep the default stages.
            BookSkill target = Target as BookSkill;
            if (target != null)
            {
                BookSkillData data = Target.Data as BookSkillData;
                SkillNames skillGuid = data.SkillGuid;
                mStartingSkillLevel = Actor.SkillManager.GetSkillLevel(skillGuid);
                List<Stage> list = new List<Stage>();

                // The simple stage uses float.MaxValue as its length and a progress test that
                // always returns 0.
                list.Add(new SimpleStage(LocalizeString("SimpleStage", new object[]
						{
							data.Title
						}), float.MaxValue, DummyTest, false, true, false));

                // The skill stage target is PagesMinNorm * SkillPointsPerPage * 60; for example,
                // 10 pages at 2 points each gives 1200.
                list.Add(new SkillStage(LocalizeString("SkillStage", new object[]
						{
							Skill.GetLocalizedSkillName(skillGuid, Actor.SimDescription),
							data.Title
						}), skillGuid, Actor, (data.PagesMinNorm * data.SkillPointsPerPage) * 60, true, true));
                Stages = list;
            }
        }

        private float DummyTest(InteractionInstance instance)
        {
            return 0f;
        }

        /// <summary>
        /// Returns 1 once the skill has gained a level since ConfigureInteraction, otherwise the
        /// skill's own points progress.
        /// </summary>
        private float SkillCompletion(InteractionInstance instance)
        {
            SkillNames skillGuid = ((BookSkillData) Target.Data).SkillGuid;

            // Skill leveled up, so we're complete.
            if (Actor.SkillManager.GetSkillLevel(skillGuid) > mStartingSkillLevel)
            {
                return 1f;
            }
            else
            {
                return Actor.SkillManager.GetSkill<Skill>(skillGuid).GetSkillPointsProgress();
            }
        }

        protected override bool Run()
        {
            // World books are not added to the use list at entry.
            return DoReadBook(false);
        }

        protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
        {
            base.AddExcludedDreams(excludedDreams);
            if (Target is BookSkill)
            {
                excludedDreams.Add(DreamNames.read_a_book_about_var_skill);
            }
        }

        protected override bool RunFromInventory()
        {
            // The book must leave the Sim's inventory before it can be read; on failure the exit
            // reason is recorded and nothing runs.
            if (!Actor.Inventory.TryToRemove(Target))
            {
                Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
                return false;
            }

            // Set here as well, so the inventory path counts as from-inventory whatever the
            // Definition said.
            FromInventory = true;
            return DoReadBook(true);
        }

        private bool DoReadBook(bool addToUseList)
        {
            // Only a standing Sim moves. A Sim reading a world book first wanders within its room.
            // Any standing reader that is still the current interaction wanders again when its
            // spot is not clear to idle in, with the Sim itself excluded as a blocker.
            if (Actor.Posture is Sim.StandingPosture)
            {
                if (!FromInventory)
                {
                    Actor.Wander(Book.kReadStandingWanderDistanceMin, Book.kReadStandingWanderDistanceMax,
					             RouteDistancePreference.PreferCloseToLongDistance, new int[]
						{
							Actor.RoomId
						}, false);
                }

                ulong[] blockingSimIds = new ulong[]
					{
						Actor.ObjectId.mValue
					};

                if (((Actor.CurrentInteraction == this) &&
				     (Route.IsOkToIdleAtCurrentLocation(Actor.ObjectId, blockingSimIds,
				                                        Sim.kPortalIntersectRadius, Actor.SimDescription.AgeGenderSpecies) !=
				      RouteIsOkToIdleFlags.Clear)))
                {
                    Actor.Wander(Book.kReadStandingWanderDistanceMin, Book.kReadStandingWanderDistanceMax,
					             RouteDistancePreference.PreferCloseToLongDistance, new int[]
						{
							Actor.RoomId
						}, false);
                }
            }

            // A state machine already set is reused without repeating this setup.
            if (mCurrentStateMachine == null)
            {
                mCurrentStateMachine = Actor.Posture.GetPostureStateMachine(PostureInteractions.ReadBook,
				                                                            GetDefaultStateMachine);
                SetActor("book", Target);
                SetParameter("inInventory", false);

                // On a beach towel, the book is placed into the towel's container when animation
                // event 200 fires.
                if (Actor.Posture.Satisfies(CommodityKind.BeachTowelPosture, null))
                {
                    AddOneShotScriptEventHandler(200U, AnimationCallback);
                }
            }

            ActiveTopic.AddToSim(Actor, "Respond to Book", null);
            // Entry precedes commodity updates and the loop; addToUseList is true here only on the
            // inventory path.
            StandardEntry(addToUseList);
            BeginCommodityUpdates();

            if (Actor.TraitManager.HasElement(TraitNames.NightOwlTrait) &&
			    Actor.BuffManager.HasElement(BuffNames.PastBedTime))
            {
                // Night owls past bedtime get extra fun, matching the bonus in the scoring
                // function.
                AlterMotiveMultiplier(CommodityKind.Fun, TuningValues.TraitTuning.NightOwlFunModifier);
            }
            // Look-ats stay off for the whole loop and are turned back on before the post-loop
            // hook.
            Actor.LookAtManager.DisableLookAts();

            bool loopResult = ReadLoop();

            Actor.LookAtManager.EnableLookAts();
            // The post-loop hook gets the loop's result; the interaction's own result comes from
            // StopUsingBook below.
            Target.ReadPostLoop(loopResult, Actor, this);

            if (Actor.HasTrait(TraitNames.BookWorm) &&
			    (Actor.ReadBookDataList != null) &&
			    (Actor.ReadBookDataList.Count >= TraitTipsManager.kBooksReadCountToShowBookwormTraitTip))
            {
                TraitTipsManager.ShowTraitTip(13271263770231521680ul, Actor);
            }

            bool shouldPutInInventory = ShouldPutInInventory();

            // A book headed for the inventory always exits with true as the first StandardExit
            // argument, even on the world path.
            if (!addToUseList)
            {
                if (shouldPutInInventory)
                {
                    addToUseList = true;
                }
            }

            EndCommodityUpdates(true);

            // putBackOk becomes the return value of Run or RunFromInventory.
            bool putBackOk = Target.StopUsingBook(Actor, mCurrentStateMachine, shouldPutInInventory);

            // One-shot-delete books exit with both flags false whatever shouldPutInInventory says.
            if (Target.IsOneShotDelete)
            {
                StandardExit(false, false);
            }
            else
            {
                StandardExit(addToUseList, shouldPutInInventory);
            }

            return putBackOk;
        }

        /// <summary>
        /// Books read from inventory go back there. A world book goes to the inventory only on the
        /// home lot. There it is kept out only when the read was cancelled by posture and the Sim
        /// is not relaxing, since the relaxing check comes first.
        /// </summary>
        private bool ShouldPutInInventory()
        {
            bool putInInvetory = FromInventory;
            if (!FromInventory && (Actor.LotCurrent == Actor.LotHome))
            {
                if (Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
                {
                    putInInvetory = true;
                }
                else if (Actor.HasExitReason(ExitReason.CancelledByPosture))
                {
                    putInInvetory = false;
                }
                else
                {
                    putInInvetory = true;
                }
            }
            return putInInvetory;
        }

        public void AnimationCallback(StateMachineClient sender, IEvent evt)
        {
            // Only event 200 is handled, and only while the Sim is on a beach towel with a
            // container.
            switch (evt.EventId)
            {
                case 200U:
                    {
                        BeachTowelPosture posture = Actor.Posture as BeachTowelPosture;
                        if ((posture != null) && (posture.Container != null))
                        {
                            // The book is made fully transparent before it is added, parented and
                            // faded in, so it does not pop into view.
                            Target.SetOpacity(0f, 0f);
                            Target.AddToWorld();

                            Target.ParentToSlot(posture.Container, (Slot) 2820733102u);

                            Target.FadeIn(false);
                        }
                        return;
                    }
            }
        }

        private bool ReadLoop()
        {
            AnimateSim("ReadBook");
            bool result = false;

            // When the pre-loop hook fails, the loop and its commodity updates are skipped and the
            // result stays false.
            if (Target.ReadPreLoop(Actor, this))
            {
                BeginCommodityUpdates();
                isBookWorm = Actor.TraitManager.HasElement(TraitNames.BookWorm);
                // All three branches run the same loop, ending on max skill points or the default
                // exit reasons.
                if (ExitAfterFinishingBookForFirstTimeOrMaxingSkill)
                {
                    if ((Target is BookSkill) || (Target is BookRecipe))
                    {
                        result = DoLoop(ExitReason.MaxSkillPointsReached | ExitReason.Default,
							                new InsideLoopFunction(LoopDel), null);
                    }
                    else
                    {
                        result = DoLoop(ExitReason.MaxSkillPointsReached | ExitReason.Default,
							                new InsideLoopFunction(LoopDel), null);
                    }
                }
                else
                {
                    result = DoLoop(ExitReason.MaxSkillPointsReached | ExitReason.Default,
						                new InsideLoopFunction(LoopDel), null);
                }

                EndCommodityUpdates(result);
            }
            
			// Give comic skill progress.
            if (Target.Data.MyType == BookData.BookType.Comic)
            {
                // Granted after the loop whether it succeeded, failed or never ran; the points go
                // to the element AddElement returns.
                Actor.SkillManager.AddElement(SkillNames.InfluenceNerd).AddPoints(
				                 BookComic.kNerdInfluenceFromReadingComic);
            }

            return result;
        }

        public void LoopDel(StateMachineClient smc, LoopData loopData)
        {
            // Forwards each tick's delta and total loop time to the book along with the cached
            // flags.
            Target.LoopDel(smc, Actor, isBookWorm, loopData.mDeltaTime, loopData.mLifeTime,
                           ExitAfterFinishingBookForFirstTimeOrMaxingSkill);
        }

        public override void PostureTransitionFailed(bool transitionExitReason)
        {
            // Acts only when the book is not back in the Sim's inventory. A from-inventory read
            // tries to put it back, with PutBookDown as the failure fallback. A world read puts it
            // down.
            if (Actor.Inventory.Contains(Target) == false)
            {
                if (FromInventory)
                {
                    InteractionInstance affordance =
					    PutInInventory.Singleton.CreateInstanceWithCallbacks(
						    Target, Actor, GetPriority(), false, CancellableByPlayer, null, null,
						    PutInInvetoryFailureCallback);
                    Actor.InteractionQueue.PushAsContinuation(affordance, true);
                }
                else
                {
                    InteractionInstance instance2 = PutBookDown.Singleton.CreateInstance(Target, Actor,
					                                                                     GetPriority(), Autonomous,
					                                                                     CancellableByPlayer);
                    Actor.InteractionQueue.PushAsContinuation(instance2, true);
                }
            }
        }

        private void PutInInvetoryFailureCallback(Sim s, float f)
        {
            InteractionInstance affordance =
			    PutBookDown.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
            Actor.InteractionQueue.PushAsContinuation(affordance, true);
        }

        protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
        {
            // Accepts only a move into the Sim's own inventory by a relaxing Sim, and only when
            // the book was in no inventory at creation; every other change is refused.
            if (((mTargetInventoryWhenCreated == null) && (newInventory == Actor.Inventory)) &&
			    Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
            {
                return true;
            }

            return false;
        }

        public override bool OnLoadFixup()
        {
            // Loaded interactions whose book or book data is gone are discarded.
            if ((Target == null) || (Target.Data == null))
            {
                return false;
            }

            return base.OnLoadFixup();
        }

        public override void Cleanup()
        {
            if (RegisteredSkillEvent)
            {
                // The casts here are unchecked, so RegisteredSkillEvent must only be true for a
                // skill book target.
                BookSkill target = Target as BookSkill;
                BookSkillData data = target.Data as BookSkillData;
                Skill element = Actor.SkillManager.GetElement(data.SkillGuid);
                Actor.SkillManager.StopSkillGain(element.Guid);
                element.UnRegisterForSkillLevelUpEvent(target.SkillLevelUpCallback, target);
            }
            base.Cleanup();
        }

        public sealed class Definition : InteractionDefinition<Sim, Book, ReadBook>
        {
            /// <summary>
            /// Defaults to true, so the parameterless constructor yields the inventory variant.
            /// </summary>
            public bool FromInventory = true;

            public Definition()
            {
            }

            public Definition(bool fromInventory)
            {
                FromInventory = fromInventory;
            }

            protected override string GetInteractionName(Sim a, Book target, InteractionObjectPair interaction)
            {
                if ((target.Data == null))
                {
                    return string.Empty;
                }
                else
                {
                    // Comics always show Read, even when finished.
                    if (ReadBookData.HasSimFinishedBook(a, target.Data.ID) && (target is BookComic == false))
                    {
                        return LocalizeString("Reread", new object[]
								{
									target.Title
								});
                    }
                    return LocalizeString("Read", new object[]
							{
								target.Title
							});
                }
            }

            protected override bool Test(Sim a, Book target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // When TestRockAndRead returns true, this definition is unavailable.
                if (target.TestRockAndRead(a, isAutonomous, ref greyedOutTooltipCallback))
                {
                    return false;
                }

                // If sim is standing we cannot read, need a posture.
                if (a.Inventory.Contains(target) && (a.Posture as Sim.StandingPosture == null))
                {
                    return target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback);
                }

                // Otherwise the Sim must already hold the book in the right hand.
                return ((a.GetObjectInRightHand() == target) &&
				        target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback));
            }
        }
    }
}
