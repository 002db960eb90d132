/*
 * Tags a dive lot on the map for a Sim, supplies the lot's name and address, and decides whether
 * the tag glows. The glow reads the static Household.sHighlightedDiveLots table, keyed by the
 * owner's SimDescriptionId. It lights only while the stored lot matches this tag's lot and no more
 * than kGlowTimeout Sim hours have passed since the stored start time. A left click outside the
 * intro tutorial builds a pie menu of diving and travel interactions aimed at ground level under
 * the lot; otherwise the base click handling runs.
 */
using PieMenu = Sims3.Gameplay.UI.PieMenu;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Objects.Island.Helm;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.MapTags
{
    public class DivingLotMapTag : MapTag
    {
        [TunableComment("Range int > 0, Description: Num Sim Hours Glow should stay active on a dive lot map tag after its added Via the Ask About Diving Spots social")]
        [Tunable]
        public static int kGlowTimeout = 6;

        /// <summary>
        /// Entry stored per Sim in Household.sHighlightedDiveLots, holding which lot should glow
        /// and when the glow began.
        /// </summary>
        [Persistable]
        public class DiveLotMapTagData
        {
            public ulong LotID;
            /// <summary>
            /// Stays DateAndTime.Invalid when the parameterless constructor is used.
            /// </summary>
            public DateAndTime StartTime = DateAndTime.Invalid;

            public DiveLotMapTagData()
            {
            }
            public DiveLotMapTagData(ulong lotID, DateAndTime startTime)
            {
                this.LotID = lotID;
                this.StartTime = startTime;
            }
        }
        protected DivingLotMapTag()
        {
        }

        public DivingLotMapTag(Lot targetLot, Sim owner)
            : base(targetLot, owner)
        {
            mType = MapTagType.MapTagDiveLot;
        }


        public override string LotName
        {
            get
            {
                Lot lot = Target as Lot;
                if (lot != null)
                {
                    return lot.Name;
                }
                return string.Empty;
            }
        }

        public override string LotAddress
        {
            get
            {
                Lot lot = Target as Lot;
                if (lot != null)
                {
                    return lot.Address;
                }
                return string.Empty;
            }
        }

        // This is in the dive lot tag so we can do something 
        // special for them
        public override bool ShowDiveLotGlow
        {
            get
            {
                if (Household.sHighlightedDiveLots != null)
                {
                    DiveLotMapTagData data = null;

                    // The table holds one entry per key, so for a given owner only one stored lot
                    // can glow at a time.
                    if (Household.sHighlightedDiveLots.TryGetValue(Owner.SimDescription.SimDescriptionId, out data))
                    {
                        Lot lot = Target as Lot;
                        if (data.LotID == lot.LotId)
                        {
                            // Elapsed time is in Sim hours, and the check is inclusive. With
                            // kGlowTimeout at 6, a glow starting at 2:00 still shows at 8:00 and
                            // stops after that.
                            float elapsedTime = SimClock.ElapsedTime(TimeUnit.Hours, data.StartTime, SimClock.CurrentTime());
                            if ((elapsedTime <= kGlowTimeout))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if ((Target != null) && (IntroTutorial.IsRunning == false))
                {
                    Vector3 newpos = Target.Position;
                    // The y coordinate is replaced by World.GetLevelHeight at the same x and z, so
                    // the fake hit sits at that height instead of the target's own.
                    newpos.y = World.GetLevelHeight(newpos.x, newpos.z, 1);

                    GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(newpos);
                    List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();

                    // Go here and dive.
                    InteractionObjectPair temp = new InteractionObjectPair(GoHereAndScubaDive.Singleton, Terrain.Singleton);
                    // Unlike the other entries, this pair is not added directly;
                    // GoHereAndScubaDive.Singleton.AddInteractions gets the pair and the owner and
                    // fills the list itself.
                    GoHereAndScubaDive.Singleton.AddInteractions(temp, Owner, interactions);

                    // Go here and invite.
                    temp = new InteractionObjectPair(GoHereAndScubaDiveWith.Singleton, Terrain.Singleton);
                    interactions.Add(temp);

                    // Go there with helm
                    temp = new InteractionObjectPair(GoToScubaLot.Singleton, Terrain.Singleton);
                    // Both this entry and the one before are paired with the terrain, so they act
                    // on the clicked ground position.
                    interactions.Add(temp);
                    
                    // Travel there
                    temp = new InteractionObjectPair(VisitDiveLot.DiveLotSingleton, Target.LotCurrent);
                    // The travel pair built above targets Target.LotCurrent instead of the
                    // terrain, so it is offered against the lot itself.
                    interactions.Add(temp);

                    PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
                }
                else
                {
                    // base click will cancel tooltips and so-forth
                    base.ClickedOn(eventArgs);
                }
            }
        }
    }
}
