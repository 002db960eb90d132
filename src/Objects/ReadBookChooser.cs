/*
 * Entry-point read interaction that chooses how a Sim gets to ReadBook. When the book is in the
 * Sim's inventory and the Sim is not standing, it queues the from-inventory ReadBook directly so
 * the Sim keeps its posture. Otherwise it queues GetBook, which picks the book up and then queues
 * ReadBook. The Definition's Test also records whether the book is a Private Eye career
 * opportunity target, and GetVisualType reads that flag.
 */
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.Objects
{
    internal class ReadBookChooser : Interaction<Sim, Book>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Shared by Run and AllowPostureIcon, so the posture icon appears exactly when the read
        /// will happen in place.
        /// </summary>
        public static bool ShouldStayInPosture(Sim actor, IGameObject target)
        {
            return actor.Inventory.Contains(target) &&
			       (actor.Posture as Sim.StandingPosture == null);
        }

        protected override bool Run()
        {
            bool flag = false;
            // Cane and backpack postures are dropped before either continuation is queued.
            Actor.PopCanePostureIfNecessary();
            Actor.PopBackpackPostureIfNecessary();
            BeginCommodityUpdates();

            if (ShouldStayInPosture(Actor, Target))
            {
                InteractionDefinition definition2 = new ReadBook.Definition(true);
                InteractionInstance affordance = definition2.CreateInstance(Target, Actor, GetPriority(), Autonomous, true);
                // flag records whether the continuation was queued; it ends commodity updates and
                // is returned.
                flag = Actor.InteractionQueue.PushAsContinuation(affordance, false);
            }
            else
            {
                InteractionDefinition definition = new GetBook.Definition();
                InteractionInstance instance2 = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, true);
                flag = Actor.InteractionQueue.PushAsContinuation(instance2, false);
            }

            EndCommodityUpdates(flag);
            return flag;
        }

        protected override bool RunFromInventory()
        {
            // Both entry points take the same path, since ShouldStayInPosture checks the inventory
            // itself.
            return Run();
        }

        public sealed class Definition : InteractionDefinition<Sim, Book, ReadBookChooser>, IOverridesPostureIcon,
		IOverridesVisualType
        {
            /// <summary>
            /// Set by Test and read by GetVisualType, so a shared Definition shows the result of
            /// its most recent Test.
            /// </summary>
            private bool mForOpp;

            protected override string GetInteractionName(Sim a, Book target, InteractionObjectPair interaction)
            {
                // ReRead is used only for finished books that are neither skill books nor comics.
                if (ReadBookData.HasSimFinishedBook(a, target.Data.ID) &&
				    (target is BookSkill == false) &&
				    (target is BookComic == false))
                {
                    return Localization.LocalizeString("Gameplay/Objects/ReadBook:ReRead", new object[]
						{
							target.Title
						});
                }

                return Localization.LocalizeString("Gameplay/Objects/ReadBook:Read", new object[]
					{
						target.Title
					});
            }

            protected override bool Test(Sim a, Book target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (target.TestRockAndRead(a, isAutonomous, ref greyedOutTooltipCallback))
                {
                    return false;
                }

                mForOpp = false;
                // Marks the action as an opportunity when the Sim is a Private Eye with a career
                // opportunity on this book's read event.
                if ((a.OpportunityManager != null) &&
				    ((a.Occupation is PrivateEye) &&
				     a.OpportunityManager.TestOppOfTargetAndEvent(target, EventTypeId.kReadBook,
				                                                  OpportunityCategory.Career)))
                {
                    mForOpp = true;
                }

                // Autonomous reads are refused on world lots; the opportunity flag is already set
                // by this point.
                if (isAutonomous && a.LotCurrent.IsWorldLot)
                {
                    return false;
                }

                // The last gate is the book's own read test, and the book must not be in use.
                return (target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback) && (target.InUse == false));
            }

            public bool AllowPostureIcon(Sim actor, IGameObject target)
            {
                return ReadBookChooser.ShouldStayInPosture(actor, target);
            }

            public InteractionVisualTypes GetVisualType
            {
                get
                {
                    if (mForOpp)
                    {
                        return InteractionVisualTypes.Opportunity;
                    }
                    else
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }
            }
        }
    }
}
