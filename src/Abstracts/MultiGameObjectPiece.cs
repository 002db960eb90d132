/*
 * Makes a child piece answer interaction queries on behalf of its parent. When the piece is
 * parented to a MultiGameObjectBase, each query override forwards to the parent. The parent
 * gathers the whole object's interactions by calling the helpers here, which run GameObject's own
 * versions so the parent's call does not loop back. A piece with no such parent answers for
 * itself. At startup the piece gets an ItemComponent and hides its stack whenever it is added to
 * an inventory.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class MultiGameObjectPiece : GameObject
    {
        public override void OnStartup()
        {
            base.OnStartup();

            AddComponent<ItemComponent>(OnStartupGetInventoryTypes());
            SubscribeToInventoryEvents();
        }

        protected virtual List<Type> OnStartupGetInventoryTypes()
        {
            return ItemComponent.FamilyInventoryItem;
        }

        protected virtual void SubscribeToInventoryEvents()
        {
            // Removing then adding leaves exactly one handler.
            ItemComp.OnAddToInventoryEvent -= new ItemComponent.OnAddToInventoryCallback(OnObjectAddedToInventory);
            ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(OnObjectAddedToInventory);
        }

        /// <summary>
        /// Hides the stack holding this piece, so it does not show as a separate inventory item.
        /// </summary>
        protected virtual void OnObjectAddedToInventory(IGameObject obj, Inventory inventory)
        {
            uint stackNumber = inventory.GetStackNumber(obj);
            inventory.SetStackHidden(stackNumber, true);
        }

        public override List<Autonomy.InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            MultiGameObjectBase mgoParent = Parent as MultiGameObjectBase;
            if (mgoParent != null)
            {
                // Always get object interactions via our parent
                return mgoParent.GetAllInteractionsForActor(s);
            }
            else
            {
                return GetAllInteractionsForActorHelper(s);
            }
        }

        public override List<Autonomy.InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
        {
            MultiGameObjectBase mgoParent = Parent as MultiGameObjectBase;
            if (mgoParent != null)
            {
                return mgoParent.GetAllDebugInteractionsForActor(s);
            }
            else
            {
                return GetAllDebugInteractionsHelper(s);
            }
        }

        /// <summary>
        /// Bypasses the forwarding override; used by the parent and by the unparented case.
        /// </summary>
        public List<Autonomy.InteractionObjectPair> GetAllInteractionsForActorHelper(IActor s)
        {
            List<Autonomy.InteractionObjectPair> actorInteractions = base.GetAllInteractionsForActor(s);
            return actorInteractions;
        }

        public List<Autonomy.InteractionObjectPair> GetAllDebugInteractionsHelper(IActor s)
        {
            List<Autonomy.InteractionObjectPair> actorInteractions = base.GetAllDebugInteractionsForActor(s);
            return actorInteractions;
        }

        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            MultiGameObjectBase mgoParent = Parent as MultiGameObjectBase;
            if (mgoParent != null)
            {
                // Always the interactions via our parent
                return mgoParent.HasAnyInteraction(actor, ref parameters);
            }
            else
            {
                return HasAnyInteractionHelper(actor, ref parameters);
            }
        }

        public bool HasAnyInteractionHelper(IActor actor, ref InteractionInstanceParameters parameters)
        {
            return base.HasAnyInteraction(actor, ref parameters);
        }
    }
}
