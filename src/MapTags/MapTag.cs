/*
 * Map tags pin a game object and an owning sim to the world map and answer the IMapTag queries
 * about them. MapTag supplies defaults and reads filter type and shade color from
 * MapTagController.sSpreadsheetData, keyed by tag type. OnAddedToManager subscribes to the
 * disposal events of the target and the owner, and OnRemovedFromManager undoes that. If either
 * object is disposed, the tag takes itself out of the owner's MapTagManager and drops both
 * references. Update counts down the always-show time. ActiveCareerMapTag stores no target; it
 * takes its target, text, icon, color, visibility and click menu from a career Job.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    [Persistable]
    public abstract class MapTag : IMapTag
    {
        #region Member Data
        /// <summary>
        /// LocalizeString adds a colon and the entry name to this prefix, so the name "X" becomes
        /// "Gameplay/MapTags/MapTag:X". ActiveCareerMapTag builds its GigStartTime key the same
        /// way.
        /// </summary>
        protected const string sLocalizationKey = "Gameplay/MapTags/MapTag";

        protected MapTagType mType;

        /// <summary>
        /// Exposed read-only through MapTagsAlwaysShowTimeout. Nothing in this class copies it into
        /// mAlwaysShowTime.
        /// </summary>
        [TunableComment("How long to always show new maptags regardless of camera culling such as new jobs, opportunities from when they first appear.")]
        [Tunable]
        private static float kMapTagsAlwaysShowTimeout = 0.25f;

        /// <summary>
        /// Both are set only by the protected constructor and are reset to null by ObjectDestroyed
        /// when either object is disposed.
        /// </summary>
        private Sims3.Gameplay.Abstracts.GameObject mTargetObject;
        private Sims3.Gameplay.Actors.Sim mOwner;

        /// <summary>
        /// Time left in forced display. Update lowers it by the sim hours passed and stops at zero,
        /// and AlwaysShow stays true only while it is above zero.
        /// </summary>
        protected float mAlwaysShowTime;
        #endregion

        public static float MapTagsAlwaysShowTimeout {
            get { return kMapTagsAlwaysShowTimeout; }
        }

        #region Methods
        protected static string LocalizeString(string name, params object[] parameters) 
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Prebuilt IMapTag Properties

        public virtual MapTagType TagType { get { return mType; } }

        public virtual MapTagFilterType FilterType { 
            get 
            {
                // Uses the indexer rather than TryGetValue, so a TagType missing from the
                // spreadsheet data throws here. GetShadeColor quietly falls back to 0 in that
                // case.
                MapTagController.MapTagData data = MapTagController.sSpreadsheetData[this.TagType];
                return (data.FilterType);
            } 
        }
        public virtual string HoverText { get { return ""; } }

        public virtual float RelationshipLevel { get { return 0.0f; } }

        /// <summary>
        /// Returns InvalidObjectGuid when there is no target, which includes every tag whose target
        /// was cleared after disposal.
        /// </summary>
        public virtual ObjectGuid ObjectGuid 
        { 
            get 
            {
                return ((Target != null) 
                    ? Target.ObjectId
                    : ObjectGuid.InvalidObjectGuid);
            } 
        }

        /// <summary>
        /// Only lot targets have a lot id, and every other target reports 0.
        /// </summary>
        public virtual ulong LotId 
        { 
            get 
            {
                if (Target is Lot) {
                    return (Target as Lot).LotId;
                }
                else {
                    return 0;
                }
            } 
        }

        public virtual Color ShadeColor { get { return GetShadeColor(TagType); } }

        /// <summary>
        /// Goes with Position: only stellar observatory targets give their own map position, and
        /// all others report Vector3.Invalid.
        /// </summary>
        public virtual bool UsesCustomPosition
        {
            get
            {
                return Target is IStellarObservatory;
            }
        }

        public virtual Vector3 Position
        {
            get
            {
                IStellarObservatory observatory = Target as IStellarObservatory;
                if (observatory != null) {
                    return observatory.GetMapTagPosition();
                }
                return Vector3.Invalid;
            }
        }

        public virtual bool AlwaysShow
        {
            get
            {
                return (AlwaysShowTime > 0.0f);
            }
        }

        public virtual bool IsSimInContainer { get { return false; } }
        
        public virtual bool IsSimInRabbithole { get { return false; } }

        public virtual List<ObjectGuid> SimsAtHomeOnLot { get { return null; } }

        public virtual string HouseholdName { get { return string.Empty; } }
        
        public virtual string LotName { get { return string.Empty; } }
        
        public virtual string LotAddress { get { return string.Empty; } }
        
        public virtual string Hours { get { return string.Empty; } }

        public virtual bool ShouldShowActiveSimPlumbob { get { return false; } }
        
        public virtual bool ShowHotSpotGlow { get { return false; } }
        
        public virtual bool ShowDiveLotGlow { get { return false; } }

        public virtual bool ContainsNonActiveHouseholdSims { get { return false; } }
        #endregion

        /// <summary>
        /// Does nothing when there is no target or while the intro tutorial runs. For a community
        /// lot, the lesson is triggered on any mouse button before the left-button check. A left
        /// click clears the pie menu, sends residential lots to OnHouseholdPick, and sends any
        /// other target to its OnPick.
        /// </summary>
        public virtual void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (this.Target != null && !IntroTutorial.IsRunning)
            {
                Lot lot = this.Target as Lot;
                if ((lot != null) && lot.IsCommunityLot)
                {
                    Tutorialette.TriggerLesson(Lessons.CommunityLocations, null);
                }

                if (eventArgs.MouseKey == InputKey.LeftButton)
                {
                    PieMenu.ClearInteractions();

                    GameObjectHit gameObjectHit = new GameObjectHit(GameObjectHitType.ObjectShape);
                    Lot residentialLot = lot;
                    if ((residentialLot != null) && residentialLot.IsResidentialLot)
                    {
                        residentialLot.OnHouseholdPick(eventArgs, gameObjectHit);
                    }
                    else
                    {
                        this.Target.OnPick(eventArgs, gameObjectHit);
                    }
                }
            }
        }

        public virtual void MouseFocusChanged(bool hasFocus)
        {
        }

        public virtual List<ObjectGuid> SimsInside { get { return null; } }

        public Sims3.Gameplay.Actors.Sim Owner {
            get { return mOwner; }
        }

        public virtual Sims3.Gameplay.Abstracts.GameObject Target {
            get { return mTargetObject; }
        }

        public virtual bool IsActive {
            get { return true; }
        }

        public virtual float AlwaysShowTime {
            get { return mAlwaysShowTime; }
            set { mAlwaysShowTime = value; }
        }

        #region Construction/Destruction
        protected MapTag()
        { }

        protected MapTag(Sims3.Gameplay.Abstracts.GameObject obj, Sims3.Gameplay.Actors.Sim owner)
        {
            // Set our target object and owner data.
            mTargetObject = obj;
            mOwner = owner;
        }

        /// <summary>
        /// Hooks both disposal events so a dead target or owner removes the tag. Pair each call
        /// with OnRemovedFromManager so no handler keeps pointing at a tag that is gone.
        /// </summary>
        public void OnAddedToManager()
        {
            if (mTargetObject != null)
            {
                mTargetObject.ObjectDisposed += OnObjectDestroy;
            }
            if (mOwner != null)
            {
                mOwner.ObjectDisposed += OnOwnerDestroy;
            }
        }

        public void OnRemovedFromManager()
        {
            if (mTargetObject != null)
            {
                mTargetObject.ObjectDisposed -= OnObjectDestroy;
            }
            if (mOwner != null)
            {
                mOwner.ObjectDisposed -= OnOwnerDestroy;
            }
        }

        /// <summary>
        /// Runs on either disposal. It unhooks both handlers before dropping the references, so
        /// neither can fire again. The tag is removed from a manager only through the owner, so a
        /// tag with no owner just lets go of its target.
        /// </summary>
        private void ObjectDestroyed()
        {
            if (mOwner != null)
            {
                mOwner.ObjectDisposed -= OnOwnerDestroy;
                if (mOwner.MapTagManager != null)
                {
                    mOwner.MapTagManager.RemoveTag(this);
                }
                mOwner = null;
            }
            if (mTargetObject != null)
            {
                mTargetObject.ObjectDisposed -= OnObjectDestroy;
                mTargetObject = null;
            }
        }

        private void OnOwnerDestroy(GameObject ownerToDispose)
        {
            ObjectDestroyed();
        }

        private void OnObjectDestroy(GameObject objectToDispose)
        {
            ObjectDestroyed();
        }
        #endregion

        #region Public Helper Methods
        /// <summary>
        /// Negative elapsed time is ignored, and the method always returns true. Example: with 0.25
        /// left, a step of 0.1 leaves 0.15, and a further step of 0.2 would reach -0.05, which is
        /// clamped to 0, so AlwaysShow turns false.
        /// </summary>
        public virtual bool Update(float simHoursPassed)
        {
            if (simHoursPassed < 0)
            {
                return true;
            }

            mAlwaysShowTime -= simHoursPassed;

            if (mAlwaysShowTime < 0)
            {
                mAlwaysShowTime = 0;
            }


            return true;
        }


        /// <summary>
        /// The spreadsheet value is used as a packed color, and a type with no entry gives new
        /// Color(0).
        /// </summary>
        static public Color GetShadeColor(MapTagType type)
        {
            uint colorValue = 0;
            MapTagController.MapTagData data;
            if (MapTagController.sSpreadsheetData.TryGetValue(type, out data))
            {
                colorValue = data.ShadeColor;
            }
            return new Color(
                (uint)(colorValue ));
        }

        #endregion
    }

    /// <summary>
    /// The base constructor gets a null target, so Target comes from the job's destination.
    /// OnAddedToManager then hooks only the owner's disposal.
    /// </summary>
    public class ActiveCareerMapTag : MapTag, IIconOverrideMapTag
    {
        #region Member Data
        protected Sims3.Gameplay.Careers.Job mJob;
        #endregion

        /// <summary>
        /// Packed in ShadeColor as A&lt;&lt;24 | R&lt;&lt;16 | G&lt;&lt;8 | B. The defaults 0xFF,
        /// 0x1E, 0x79, 0xEA give 0xFF1E79EA. Values above 255 would spill into the next channel's
        /// bits.
        /// </summary>
        [TunableComment("ARGB values for the map tag when it has been accepted. Four positive integers. Range [0, 255].")]
        [Tunable]
        private static uint[] kArgbAcceptedJobMapTagColor = new uint[] { 0xFF, 0x1E, 0x79, 0xEA };


        #region Construction/Destruction
        protected ActiveCareerMapTag()
            : base()
        { }
        public ActiveCareerMapTag(Sims3.Gameplay.Actors.Sim owner, Sims3.Gameplay.Careers.Job activeCareerJob)
            : base(null, owner)
        {
            mType = MapTagType.ActiveCareer;
            mJob = activeCareerJob;
        }

        #endregion

        /// <summary>
        /// Adds the bits of MapTagFilterType.None - 1 to the spreadsheet filter, only while the
        /// selected sim is on the tagged lot and the camera is in map view.
        /// </summary>
        public override MapTagFilterType FilterType
        {
            get
            {
                MapTagFilterType filter = base.FilterType;
                if (ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled()) {
                    filter |= MapTagFilterType.None - 1;
                }
                return filter;
            }
        }

        /// <summary>
        /// Shows the job's localized map tag text, or the base empty string when there is no job or
        /// no static data.
        /// </summary>
        public override string HoverText
        {
            get
            {
                if (mJob != null)
                {
                    Sims3.Gameplay.Careers.JobStaticData jobStaticData = GetJobStaticData();
                    if (jobStaticData != null)
                    {
                        return jobStaticData.LocalizedMapTagText;
                    }
                }

                return base.HoverText;
            }
        }

        /// <summary>
        /// Lot-based destinations give the job's lot and a rabbit hole destination gives the rabbit
        /// hole. Other destination types, or a missing job, fall back to the stored target.
        /// </summary>
        public override GameObject Target
        {
            get
            {
                if (mJob != null)
                {
                    switch (mJob.JobDestinationType)
                    {
                        case Careers.JobDestinaitonType.Residential:
                        case Careers.JobDestinaitonType.Commercial:
                        case Careers.JobDestinaitonType.ResidentialAndCommercial:
                        case Careers.JobDestinaitonType.RabbitHoleLot:
                            return mJob.Lot;
                        case Careers.JobDestinaitonType.RabbitHole:
                            return mJob.RabbitHole;
                        default:
                            return base.Target;
                    }
                }
                else
                {
                    return base.Target;
                }
            }
        }

        /// <summary>
        /// With a job, the tag is active only while the job has its map tag turned on.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                if (mJob != null)
                {
                    return mJob.MapTagEnabled;
                }
                return base.IsActive;
            }
        }
        /// <summary>
        /// True only for lot targets where the selected sim is currently present. Rabbit hole
        /// targets and the case with no selected sim give false.
        /// </summary>
        public override bool ShouldShowActiveSimPlumbob
        {
            get
            {
                Lot lot = Target as Lot;
                Sim selectedActor = PlumbBob.SelectedActor;

                return lot != null
                    && selectedActor != null
                    && lot.DoesActorExistOnLot(selectedActor);
            }
        }

        /// <summary>
        /// Only left clicks on a tag with a target are handled. With a job, the menu is built on
        /// the sim created from the occupation owner's description, and nothing happens if that sim
        /// does not exist. A gig more than kHoursBeforeGigToPullAudience hours away shows a greyed
        /// tooltip with its start time and returns without a menu. Otherwise the occupation fills
        /// the interaction list and a pie menu opens on the host.
        /// </summary>
        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if ((Target != null) && (eventArgs.MouseKey == InputKey.LeftButton))
            {
                if (mJob != null)
                {
                 // Let's open the pie menu related to the career.

                    Sims3.Gameplay.Actors.Sim host = mJob.Occupation.OwnerDescription.CreatedSim;

                    if (host != null)
                    {
                        PieMenu.ClearInteractions();

                        if (mJob is Sims3.Gameplay.Careers.Gig)
                        {
                            Sims3.Gameplay.Careers.Gig gig = mJob as Sims3.Gameplay.Careers.Gig;
                            if (gig != null && SimClock.HoursUntil(gig.StartTime) > Sims3.Gameplay.Careers.Gig.kHoursBeforeGigToPullAudience)
                            {
                                Vector2 mouseScreen;

                                // The tooltip needs screen coordinates. When the event came from a
                                // window, the mouse position is mapped out of that window's space
                                // first.
                                if (eventArgs.DestinationWindow != null)
                                {
                                    mouseScreen = eventArgs.DestinationWindow.WindowToScreen(eventArgs.MousePosition);
                                }
                                else
                                {
                                    mouseScreen = eventArgs.MousePosition;
                                }

                                PieMenu.ShowGreyedOutTooltip(Localization.LocalizeString(sLocalizationKey + ":GigStartTime", gig.StartTime), mouseScreen);
                                return;
                            }
                        }

                        List<InteractionObjectPair> interactions = new List<Sims3.Gameplay.Autonomy.InteractionObjectPair>();
                        mJob.Occupation.AddInteractionsForJobMapTag(mJob, interactions);
                        GameObjectHit hit = new GameObjectHit(GameObjectHitType.ObjectShape);
                        PieMenu.TestAndBringUpPieMenu(host, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
                    }
                }
                else
                {
                    base.ClickedOn(eventArgs);
                }
            }
        }

        /// <summary>
        /// Uses the tunable accepted color when the job asks for its secondary color, and the
        /// spreadsheet color for this tag type otherwise.
        /// </summary>
        public override Color ShadeColor
        {
            get
            {
                if ((mJob != null) && mJob.UseSecondayMapTagColor)
                {
                    return new Color((kArgbAcceptedJobMapTagColor[0] << 24)
                        | (kArgbAcceptedJobMapTagColor[1] << 16)
                        | (kArgbAcceptedJobMapTagColor[2] << 8)
                        | (kArgbAcceptedJobMapTagColor[3] << 0));
                }
                return base.ShadeColor;
            }
        }
        /// <summary>
        /// Builds a PNG resource key from the job's MapTagIcon, or returns the invalid key when
        /// there is no static data.
        /// </summary>
        public virtual ResourceKey IconKey
        {
            get
            {
                Sims3.Gameplay.Careers.JobStaticData jobStaticData = GetJobStaticData();
                if (jobStaticData != null)
                {
                    return ResourceKey.CreatePNGKey(jobStaticData.MapTagIcon, 0);
                }
                return ResourceKey.kInvalidResourceKey;
            }
        }

        /// <summary>
        /// Looks up static data by the occupation's Guid and the job's Id, and returns null when
        /// the job has no occupation. mJob itself must already be set.
        /// </summary>
        private Sims3.Gameplay.Careers.JobStaticData GetJobStaticData()
        {
            Sims3.Gameplay.Careers.Occupation occupation = mJob.Occupation;
            if (occupation != null)
            {
                return Sims3.Gameplay.Careers.Occupation.GetJobStaticData(occupation.Guid, mJob.Id);
            }
            return null;
        }

        /// <summary>
        /// While the job's map tag is enabled, the job alone decides visibility. Otherwise the base
        /// countdown of always-show time applies.
        /// </summary>
        public override bool AlwaysShow
        {
            get
            {
                if (mJob != null && mJob.MapTagEnabled)
                {
                    return mJob.AlwaysShowMapTag();
                }

                return base.AlwaysShow;
            }
        }
    }
}
