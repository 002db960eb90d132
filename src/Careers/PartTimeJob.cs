/*
 * Defines part-time jobs as Career subclasses that skip coworker and boss setup, never allow
 * retirement and save no extra data. PartTimeJob holds these shared overrides. Most job classes
 * below only pass their XML row and tables through to it. PTFilm and PTAlienTestSubject change who
 * qualifies, and PTAlienTestSubject can add a buff when a shift ends. PTMausoleum repeats the same
 * overrides directly on Career.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using StringTable = Sims3.Gameplay.Core.StringTable;

namespace Sims3.Gameplay.Careers
{
    public abstract class PartTimeJob : Career
    {
        #region Inherited Methods

        #region Constructors
        protected PartTimeJob()
        {
        }

        /// <summary>
        /// The row and the level and event tables go to Career unchanged, and every subclass
        /// constructor forwards the same three arguments here.
        /// </summary>
        protected PartTimeJob(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors

        /// <summary>
        /// Leaving this empty without calling base means Career's own coworker and boss assignment
        /// never runs for part-time jobs.
        /// </summary>
        protected override void SetCoworkersAndBoss()
        {
            //No coworkers && no boss
        }
        #region CanRetire? & AgeTest
        public override bool CanRetire()
        {
            return false;
        }

        public override bool CareerAgeTest(SimDescription sim)
        {
            // Subclasses that call base.CareerAgeTest, such as PTAlienTestSubject, inherit this
            // TeenOrAbove requirement.
            return sim.TeenOrAbove;
        }
        #endregion //CanRetire? & AgeTest

        #region Export/Import
        /// <summary>
        /// Nothing is written and success is reported. ImportContent reads nothing in the same way,
        /// so saved and loaded data stay in step.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            //null op
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            //null op
            return true;
        }
        #endregion
        #endregion //Inherited Methods
    }

    public class PTBookstoreClerk : PartTimeJob
    {
        #region Constructors
        public PTBookstoreClerk()
        {}

        public PTBookstoreClerk(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors
    }

    public class PTGroceryStoreClerk : PartTimeJob
    {
        #region Constructors
        public PTGroceryStoreClerk()
        {}

        public PTGroceryStoreClerk(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors
    }

    public class PTFilm : PartTimeJob
    {
        #region Constructors
        public PTFilm()
        {}

        public PTFilm(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors

        public override bool CareerAgeTest(SimDescription sim)
        {
                // The base test is replaced, not extended. The Sim must be a teen and have a
                // celebrity level at or above LowestVisibleLevel. For example, a teen below that
                // level fails, and a famous young adult also fails because Teen is false.
                return ((sim.CelebrityLevel >= CelebritySystem.CelebrityManager.LowestVisibleLevel) && sim.Teen);
        }
    }

    public class PTClothingStoreClerk : PartTimeJob
    {
        #region Constructors
        public PTClothingStoreClerk()
        {}

        public PTClothingStoreClerk(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors
    }

    public class PTDaySpaReceptionist : PartTimeJob
    {
        #region Constructors
        public PTDaySpaReceptionist()
        {}

        public PTDaySpaReceptionist(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors
    }

    public class PTDaySpaSpecialist : PartTimeJob
    {
        #region Constructors
        public PTDaySpaSpecialist()
        {}

        public PTDaySpaSpecialist(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors
    }

    public class PTAlienTestSubject : PartTimeJob
    {
        #region Variables
        /// <summary>
        /// This is the probability handed to RandomChance01 at the end of each shift, so the
        /// default 0.5 gives the buff on roughly one shift in two.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  The chance an alien will receive the 'Nauseous' buff when they they finish work.")]
        static float kNauseousChance = 0.5f;
        #endregion
        #region Constructors
        public PTAlienTestSubject()
        {}

        public PTAlienTestSubject(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors

        public override bool CareerAgeTest(SimDescription sim)
        {
            // Both checks must hold, so an evolved alien still has to pass the inherited
            // TeenOrAbove test.
            return (sim.IsAlienEvolved && base.CareerAgeTest(sim));
        }

        public override void FinishWorking()
        {
            Sim sim = OwnerDescription.CreatedSim;

            // When the owner has no created Sim, the random roll is skipped and only the base
            // finishing logic runs.
            if (sim != null && RandomUtil.RandomChance01(kNauseousChance))
            {
                sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromBeingTestSubject);
            }

            // This runs after the buff roll, so normal end-of-work handling happens whether or not
            // the buff was added.
            base.FinishWorking();
        }
    }

    /// <summary>
    /// This class derives from Career, not PartTimeJob, so it repeats the part-time overrides
    /// itself, and changes made to PartTimeJob do not reach it.
    /// </summary>
    public class PTMausoleum : Career
    {
        #region Constructors
        public PTMausoleum()
        {}

        public PTMausoleum(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {}
        #endregion //Constructors

        protected override void SetCoworkersAndBoss()
        {
            //No coworkers && no boss
        }
        #region CanRetire? & AgeTest
        public override bool CanRetire()
        {
            return false;
        }

        public override bool CareerAgeTest(SimDescription sim)
        {
            return sim.TeenOrAbove;
        }
        #endregion //CanRetire? & AgeTest

        #region Export/Import
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            //null op
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            //null op
            return true;
        }
        #endregion
    }
}
