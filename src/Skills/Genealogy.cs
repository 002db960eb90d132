/*
 * Declares data carriers for inventions: InventionInitParameters bundles a master-invention flag,
 * the inventor's description and the invention type for object creation. CreatedInventionEvent
 * adds the type made and an improved-widget flag to an event built from an id, actor and object.
 * DetonatorObj is a GameObject with only an empty constructor.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Skills
{
    public class InventionInitParameters : Simulator.ObjectInitParameters
    {
        public bool IsMasterInvention;

        public SimDescription Inventor;

        public InventionType InventionType;

        /// <summary>
        /// Leaves every field at its default, so IsMasterInvention is false and Inventor is null.
        /// </summary>
        protected InventionInitParameters() { }

        public InventionInitParameters(bool isMasterInvention, SimDescription inventor, InventionType inventionType)
        {
            IsMasterInvention = isMasterInvention;
            Inventor = inventor;
            InventionType = inventionType;
        }
    }


    public class CreatedInventionEvent : Sims3.Gameplay.EventSystem.Event
    {
        public InventionType InventionTypeMade;
        public bool IsImprovedWidget;
        public CreatedInventionEvent() { }
        /// <summary>
        /// Id, actor and invention go to the base Event; only this overload sets the two added
        /// fields.
        /// </summary>
        public CreatedInventionEvent(EventTypeId id, Sim actor, GameObject invention, InventionType inventionTypeMade, bool isImprovedWidget)
            : base(id, actor, invention)
        {
            InventionTypeMade = inventionTypeMade;
            IsImprovedWidget = isImprovedWidget;
        }
    }
    public class DetonatorObj : GameObject
    {
        public DetonatorObj() { }
    }
}
