/*
 * Lets a student Sim study together with the rest of its grouping situation. StudyWithGroup's Test
 * allows it only when the actor and every participant have an academic career and the target is
 * one of them. Its Run seats the group at free dining tables, or else gathers them by route and
 * studies in place. Each participant gets a queued StudyWith holding a chair or null; StudyWith
 * sits on that chair if given, then picks a laptop, textbook or smartphone study interaction from
 * the Sim's inventory.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.InteractionsShared;


namespace Sims3.Gameplay.Objects.Academics
{
    public sealed class StudyWithGroup : Interaction<Sim, Sim>
    {
        private const string sLocalizationKey = "Gameplay/Objects/Academics/Study";

        /// <summary>
        /// Keys share one prefix, so the name StudyWithDate becomes
        /// Gameplay/Objects/Academics/Study:StudyWithDate.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public static readonly InteractionDefinition Singleton = new Definition();
        #region Definition

        private sealed class Definition : InteractionDefinition<Sim, Sim, StudyWithGroup>
        {

            /// <summary>
            /// IsInGroupOrPackSituation only fills isInPackSituation. The pack label is reachable
            /// only when IsInGroupOrDateSituation also returns true, and a date takes precedence
            /// over a pack.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                bool isInDateSituation = false;
                bool isInPackSituation = false;

                string localizationKey; // Localize string.

                actor.IsInGroupOrPackSituation(out isInPackSituation);
                if (actor.IsInGroupOrDateSituation(out isInDateSituation))
                {

                    if (isInDateSituation)
                    {
                        localizationKey = "StudyWithDate";
                    }
                    else if (isInPackSituation)
                    {
                        localizationKey = "StudyWithPack";
                    }
                    else
                    {
                        localizationKey = "StudyWithGroup";
                    }
                    return LocalizeString(actor.IsFemale, localizationKey);
                }

                localizationKey = "StudyWithGroup";
                return LocalizeString(actor.IsFemale, localizationKey);
            }

            /// <summary>
            /// A single participant without an academic career greys the interaction out for the
            /// whole group.
            /// </summary>
            protected override bool Test(Sim actor, Sim target, bool isAutonomous,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (actor.OccupationAsAcademicCareer == null)
                {
                    return false;
                }

                GroupingSituation groupSituation = actor.GetSituationOfType<GroupingSituation>();
                if (groupSituation == null)
                {
                    return false;
                }

                bool inGroupSituation = false;
                foreach (Sim s in groupSituation.Participants)
                {
                    if (s.OccupationAsAcademicCareer == null)
                    {
                        return false;
                    }
                    // The scan continues after the target is found, so every participant's career
                    // is still checked.
                    inGroupSituation |= (s == target);
                }

                return inGroupSituation;

            }
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Tables are tried first. Only when no free table is found does the actor route with the
        /// others following; then every participant, the actor included, gets a StudyWith with no
        /// chair.
        /// </summary>
        protected override bool Run()
        {
            GroupingSituation all = Actor.GetSituationOfType<GroupingSituation>();
            if (all == null || all.Participants == null) return false;
          
                if (!SitAndStudyAtTables(new List<Sim>(all.Participants)))
                {
                    List<Sim> others = new List<Sim>(all.Participants);
                    others.Remove(Actor);
                    Route followRoute = Actor.CreateRoute();
                    if (followRoute != null)
                    {
                        followRoute.PlanToPoint(Actor.Position);
                        Actor.DoRouteWithFollowers(followRoute, others);
                    }
                    if (all == null || all.Participants == null)
                    {
                        return false;
                    }
                    foreach (Sim sim in all.Participants)
                    {
                        SitAndStudyInChair(sim, null);
                    }
                }
            
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// numSims is not changed inside the loop, so the loop runs until every dining table on the
        /// lot has been drawn. The result is all unoccupied tables in random order, or none when
        /// numSims is zero.
        /// </summary>
        private List<ITableDining> GetTablesToStudyAt(int numSims)
        {
            List<ITableDining> tables = new List<ITableDining>();
            List<ITableDining> diningTables = new List<ITableDining>(Actor.LotCurrent.GetObjects<ITableDining>());

            while (numSims > 0 && diningTables.Count > 0)
            {
                ITableDining table = (ITableDining)RandomUtil.GetRandomObjectFromList<ITableDining>(diningTables);
                diningTables.Remove(table);
                if (table.NumOtherSimsAtSurface(null) == 0)
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        /// <summary>
        /// Fills chairs table by table in draw order, giving each unused ISittable in a table's
        /// containment slots to the next Sim. Example: three Sims, table A with two free chairs and
        /// table B with four put Sims 0 and 1 at A and Sim 2 at B's first free chair. Sims left
        /// over when chairs run out get no StudyWith, yet the method still returns true.
        /// </summary>
        private bool SitAndStudyAtTables(List<Sim> sims)
        {
            List<ITableDining> tables = GetTablesToStudyAt(sims.Count);
            if (tables.Count == 0 || sims.Count == 0)
            {
                return false;
            }
            int tableIndex = 0;
            int simIndex = 0;
            while (tableIndex < tables.Count)
            {
                ITableDining table = tables[tableIndex];
                Sim sim = sims[simIndex];
                foreach (Slot slot in table.GetContainmentSlots())
                {
                    ISittable sitObject = table.GetContainedObject(slot) as ISittable;
                    if (sitObject != null && (!sitObject.BeingUsed))
                    {
                        SitAndStudyInChair(sim, sitObject);

                        simIndex++;

                        // Stops at the last Sim so sims[simIndex] is never read past the end of
                        // the list.
                        if (simIndex >= sims.Count)
                        {
                            break;
                        }

                        sim = sims[simIndex];
                    }
                }
                if (simIndex >= sims.Count)
                {
                    break;
                }
                tableIndex++;
            }

            return true;
        }

        /// <summary>
        /// The instance goes on the participant's own queue, so the participant is its Actor and
        /// does the studying. A null sittable means studying without sitting.
        /// </summary>
        private void SitAndStudyInChair(Sim sim, ISittable sittable)
        {
            StudyWith studyWith = StudyWith.Singleton.CreateInstance(this.Actor, sim, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as StudyWith;
            studyWith.ObjectToSitAt = sittable;
            sim.InteractionQueue.AddNext(studyWith);
        }

        #endregion
    }
    public sealed class StudyWith : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Probabilities here use a 0 to 1 scale with RandomChance01, not the 0 to 100 percents of
        /// RandomChance.
        /// </summary>
        [Tunable, TunableComment("Range: 0.0 - 1.0  Description:  The chance the sim will use a laptop to study, if they have it in inventory.  The value is percent with 1 being 100% and 0 being 0%.")]
        static private float kChanceToStudyWithLaptop = 0.3f;

        [Tunable, TunableComment("Range: 0.0 - 1.0  Description:  The chance the sim will use a textbook to study, if they have it in inventory.  The value is percent with 1 being 100% and 0 being 0%.")]
        static private float kChanceToStudyWithTextBook = 0.8f;

        /// <summary>
        /// Set by StudyWithGroup before queuing. Null means no chair, which also rules out the
        /// laptop.
        /// </summary>
        private ISittable mObjectToSitAt;

        public ISittable ObjectToSitAt
        {
            get { return mObjectToSitAt; }
            set { mObjectToSitAt = value; }
        }

        /// <summary>
        /// The Sit continuation is pushed before the study item is chosen. The result of pushing it
        /// is not checked; only the study push decides the return value.
        /// </summary>
        protected override bool Run()
        {
            if (ObjectToSitAt != null)
            {
                InteractionInstance sitOn = Sims3.Gameplay.InteractionsShared.Sit.Singleton.CreateInstance(ObjectToSitAt as IGameObject, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                Actor.InteractionQueue.PushAsContinuation(sitOn, true);
            }

            return PushAppropreateStudyInteraction(Actor);
        }

        /// <summary>
        /// Items are tried in a fixed order, and each later one is reached only when the earlier
        /// one is missing or its roll fails. With defaults, a seated Sim holding all three studies
        /// by laptop 30% of the time, textbook 0.7 × 0.8 = 56%, and smartphone the remaining 14%,
        /// since the phone has no roll of its own.
        /// </summary>
        private bool PushAppropreateStudyInteraction(Sim target)
        {
            if (target.OccupationAsAcademicCareer == null)
            {
                return false;
            }

            InteractionInstance finalInteraction = null;
            IComputer laptop = null;
            bool hasItem = SimHasUsableLaptop(target, out laptop);
            if (hasItem && RandomUtil.RandomChance01(kChanceToStudyWithLaptop))
            {
                finalInteraction = laptop.CreateStudyInteractionInstance(target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
            }
            else
            {
                IAcademicTextBook textBook = null;
                hasItem = SimHasUsableTextBook(target, out textBook);
                if (hasItem && RandomUtil.RandomChance01(kChanceToStudyWithTextBook))
                {
                    finalInteraction = textBook.CreateStudyInteractionInstance(target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                }
                else
                {
                    Sims3.Gameplay.Controllers.IPhoneSmart smartPhone = target.Inventory.Find<Sims3.Gameplay.Controllers.IPhoneSmart>();
                    if (smartPhone != null)
                    {
                        finalInteraction = smartPhone.CreateStudyInteractionInstance(target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    }
                }
            }

            if (finalInteraction == null)
            {
                return false;
            }
            return target.InteractionQueue.PushAsContinuation(finalInteraction, true);
        }

        /// <summary>
        /// A laptop is only looked for when a chair was assigned; a Sim without one goes straight
        /// to the textbook.
        /// </summary>
        private bool SimHasUsableLaptop(Sim target, out IComputer laptop)
        {
            laptop = null;
            if (mObjectToSitAt != null)
            {
                laptop = target.Inventory.FindUsableLaptop();
                return laptop != null;
            }

            return false;
        }

        private bool SimHasUsableTextBook(Sim target, out IAcademicTextBook textBook)
        {
            textBook = target.Inventory.Find<IAcademicTextBook>();
            return textBook != null;
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, StudyWith>
        {

            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Academics/Study:StudyWith");
            }

            /// <summary>
            /// Always passes: the group checks live in StudyWithGroup's Test, which creates these
            /// instances itself.
            /// </summary>
            protected override bool Test(Sim actor, Sim target, bool isAutonomous,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();
    }
}
