/*
 * Carries a chosen CandyBar.CandyBarType into object creation as a Simulator.ObjectInitParameters
 * subclass and exposes it read-only through CandyType.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Metadata;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Interfaces;


namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class CandyBarInitParameters : Simulator.ObjectInitParameters
    {
        public CandyBar.CandyBarType CandyType
        {
            get { return mCandyType; }
        }

        /// <summary>
        /// Starts as BallardBites, so parameters built by the protected parameterless constructor
        /// report that type.
        /// </summary>
        protected CandyBar.CandyBarType mCandyType = CandyBar.CandyBarType.BallardBites;

        /// <summary>
        /// Protected, so outside code must name a candy type through the public constructor, while
        /// subclasses can still rely on the BallardBites initializer.
        /// </summary>
        protected CandyBarInitParameters()
            : base()
        {
        }

        public CandyBarInitParameters(CandyBar.CandyBarType candyType)
            : base()
        {
            // Overwrites the BallardBites initializer with whatever type the caller passes.
            mCandyType = candyType;
        }
    }
}
