/*
 * Marks a passport show on the map and holds the show's start time and the lot where it takes
 * place. The copy constructor rebuilds a show tag for another sim: it keeps the source's target,
 * time and lot and makes the new sim the owner. The hover text formats the stored time. A left
 * click with an owner offers Go To Lot for the stored lot, and a left click with no owner falls to
 * the base handler.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class PassportShow : MapTag
    {
        #region Constructors

        protected PassportShow()
        { }

        /// <summary>
        /// newTarget is passed as the owner argument, so that sim becomes the tag's owner. toCopy
        /// is dereferenced and must not be null.
        /// </summary>
        public PassportShow(PassportShow toCopy, Sim newTarget)
            : base(toCopy.Target, newTarget)
        {
            mType = MapTagType.PassportShow;
            mTimeOfShow = toCopy.mTimeOfShow;
            mLot = toCopy.mLot;
        }

        public PassportShow(GameObject target, Lot lot, Sim owner, DateAndTime timeOfShow)
            : base(target, owner)
        {
            mType = MapTagType.PassportShow;
            mTimeOfShow = timeOfShow;
            mLot = lot;
        }

        #endregion
        #region Properites
        
        public override String HoverText
        {
            get
            {
                if (Target!= null)
                {
                    // mTimeOfShow is the only format argument, so the hover text shows when the
                    // show starts.
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:PassportShow", new object[] { mTimeOfShow});
                }
                return String.Empty;
            }
        }

        #endregion
        #region Methods

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if ((Target != null) && (eventArgs.MouseKey == MouseKeys.kMouseLeft))
            {
                if (Owner != null)
                {
                    GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(Target.Position);

                    // Clear any existing interactions on the pie menu.
                    PieMenu.ClearInteractions();
                    // Add them to the pie menu and ask the Owner sim to evaluate
                    // with the new interactions.
                    List<InteractionObjectPair> pairs = new List<InteractionObjectPair>();

                    // Targets mLot rather than Target, so the sim is sent to the show's lot even
                    // when the tagged object stands elsewhere.
                    InteractionObjectPair pair = new InteractionObjectPair(GoToLot.Singleton, mLot);
                    pairs.Add(pair);

                    PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, pairs, InteractionMenuTypes.Normal);
                }
                else
                {
                    // With no owner there is no sim to run the interaction, so the base tag
                    // handles the click.
                    base.ClickedOn(eventArgs);
                }
            }
        }

        #endregion
        /// <summary>
        /// Set by both public constructors. The protected parameterless one leaves it at its
        /// default.
        /// </summary>
        private DateAndTime mTimeOfShow;
        /// <summary>
        /// The lot the Go To Lot interaction uses. The copy constructor carries it over from the
        /// source tag.
        /// </summary>
        private Lot mLot;
    }
}
