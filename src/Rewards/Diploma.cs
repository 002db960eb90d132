/*
 * Defines a viewable, unsellable inventory item that records a sim's name, sex, school and grade,
 * and shows them in a notification when a sim views it. A caller supplies a DiplomaInitParameters
 * when the object is created. OnCreation copies those values into the diploma's fields, and
 * OnStartup makes it a non-stacking sim inventory item with the view interaction. ExportContent
 * and ImportContent write and read the same four fields, so the values survive export and reload.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using static Sims3.Gameplay.Careers.School;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Rewards
{
    public class DiplomaInitParameters : Simulator.ObjectInitParameters
    {
        public string SchoolName;
        public Grade Grade;
        public string Name;
        public bool IsFemale;

        protected DiplomaInitParameters()
        { }

        public DiplomaInitParameters(string schoolName, Grade grade, Sim sim)
        {
            SchoolName = schoolName;
            Grade = grade;
            // The name is copied once here, so a later rename of the sim is not reflected unless
            // UpdateName is called.
            Name = sim.FullName;
            IsFemale = sim.SimDescription.IsFemale;
        }
    }

    public class Diploma : GameObject, IViewable, INonPurgeableFromNPCInventory
    {
        [Tunable, TunableComment("Minimum Distance at which the sim would perform View Object interaction. Positive float.")]
        static float kMinDistanceToView = 1f;

        [Tunable, TunableComment("Maximum Distance at which the sim would perform View Object interaction. Positive float.")]
        static float kMaxDistanceToView = 4f;

        protected string mSchoolName = null;
        protected Grade mGrade;
        protected string mSimName = null;
        protected bool mIsFemale = false;

        /// <summary>
        /// These property keys pair ExportContent with ImportContent; changing one without the
        /// other leaves saved diplomas reading back as defaults.
        /// </summary>
        private const uint kSimName = 0x0ae0e5ff;
        private const uint kSchoolName = 0x0ae0e603;
        private const uint kIsFemale = 0x0ae0e606;
        private const uint kGrade = 0x0ae0e60c;

        #region Overrides

        public Diploma()
        { }

        public override void OnCreation()
        {
            DiplomaInitParameters parameters = Simulator.GetObjectInitParameters(this.ObjectId) as DiplomaInitParameters;
            // If the object was created without a DiplomaInitParameters, the fields keep their
            // defaults: null strings, false and the default grade.
            if (parameters != null)
            {
                mSchoolName = parameters.SchoolName;
                mGrade = parameters.Grade;
                mSimName = parameters.Name;
                mIsFemale = parameters.IsFemale;
            }
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Without the inventory component and the view interaction, the diploma could not be
            // carried or viewed.
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddInteraction(ViewObjects.Singleton);
            AddFlags(GameObject.FlagField.DoesNotStack);
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kSimName, mSimName);
            writer.WriteString(kSchoolName, mSchoolName);
            writer.WriteBool(kIsFemale, mIsFemale);
            writer.WriteInt32(kGrade, (int)mGrade);
            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Any entry missing from the stream falls back to an empty string, false or grade 0
            // instead of failing.
            reader.ReadString(kSimName, out mSimName, "");
            reader.ReadString(kSchoolName, out mSchoolName, "");
            reader.ReadBool(kIsFemale, out mIsFemale, false);
            int gradeInt;
            reader.ReadInt32(kGrade, out gradeInt, 0);
            // An integer that matches no named Grade member still casts without error and is kept
            // as that raw value.
            mGrade = (Grade)gradeInt;
            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        public override bool CanBeSold()
        {
            return false;
        }

        #endregion

        #region IArtisticObjects Members

        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        #endregion

        #region IViewableBase Members

        public string GetViewInteractionName(Sim actor)
        {
            return ViewObjects.DefaultInteractionName;
        }

        public float MinDistanceFromObjectToView
        {
            get { return kMinDistanceToView; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return kMaxDistanceToView; }
        }

        #endregion

        #region IViewable Members
        public bool IsViewable(Sim viewingSim)
        {
            return true;
        }

        public virtual void OnView(Sim viewingSim)
        {
            // Only a player-controlled sim that is not acting autonomously gets the notification;
            // other viewers see nothing.
            if (viewingSim.IsSelectable && !viewingSim.IsInAutonomousInteraction())
            {
                // The localization key is built from the enum member's name, so a grade member
                // named A looks up "Gameplay/Careers/School:GradeA". A value with no name yields
                // its digits instead.
                string gradeString = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Careers/School:Grade" + mGrade.ToString());
                viewingSim.ShowTNSIfSelectable(Sims3.Gameplay.Actors.TNSNames.DiplomaView, this, null, null , mIsFemale, false, mSimName, mSchoolName, gradeString);
            }
        }

        public GameObject GetViewRouteTarget()
        {
            return this;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only the printed name changes; school, grade and sex stay as first recorded.
        /// </summary>
        public void UpdateName(string newName)
        {
            mSimName = newName;
        }

        #endregion
    }
}
