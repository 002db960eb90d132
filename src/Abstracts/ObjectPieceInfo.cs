/*
 * Describes one piece of a multi-part object: the resource it is created from, its script class,
 * the slot it fills on the parent and, once created or imported, its object id. Ordering compares
 * slots only, which AddPiece relies on for its binary search and duplicate check. Because this is
 * a struct, a copy read from a list must be stored back after InstantiatedObjectId is set.
 */
using System;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;   
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Pools;


namespace Sims3.Gameplay.Abstracts
{
    [Persistable]
    public struct ObjectPieceInfo : IComparable<ObjectPieceInfo>
    {
        private string mInstanceName;
        private ProductVersion mProduct;
        private Slot mSlot;
        private string mScriptClass;
        private ObjectGuid mInstantiatedObjectId;

        public string InstanceName
        {
            get { return mInstanceName; }
        }
        public ProductVersion Product
        {
            get { return mProduct; }
        }
        public string ScriptClass
        {
            get { return mScriptClass; }
        }
        public Slot Slot
        {
            get { return mSlot; }
        }
        public ObjectGuid InstantiatedObjectId
        {
            get { return mInstantiatedObjectId; }
            set { mInstantiatedObjectId = value; }
        }

        /// <summary>
        /// The id starts invalid, which Dispose and ImportContent treat as no object to destroy.
        /// </summary>
        public ObjectPieceInfo(string instanceName, ProductVersion product, string scriptClass, Slot slot)
        {
            mInstanceName = instanceName;
            mProduct = product;
            mScriptClass = scriptClass;

            mSlot = slot;
            mInstantiatedObjectId = ObjectGuid.InvalidObjectGuid;
        }

        public int CompareTo(ObjectPieceInfo other)
        {
            return mSlot.CompareTo(other.mSlot);
        }
    }
}
