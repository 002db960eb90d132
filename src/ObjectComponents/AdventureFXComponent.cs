/*
 * Attaches a visual effect to a game object and manages the effect's lifetime. ParseData fills a
 * static table from the "AdventureFXComponent" XML data, mapping object types to a slot and an
 * effect name. When a component is built for adventure use, it looks up the owner's type, walking
 * up through base classes, and parents the effect to that slot. Otherwise it attaches a fixed
 * effect to a bone. Dispose and OnReset stop and release the effect, and OnReset then schedules
 * SetupEffects again. ParseData must run before components are constructed, or every lookup finds
 * nothing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay;

namespace Sims3.Gameplay.ObjectComponents
{
    public class AdventureFXComponent : DynamicObjectComponent
    {
        class ObjectData
        {
            public Slot Slot;
            public string EffectName;
        }
        /// <summary>
        /// This table is shared by all instances and keyed by exact type; ParseData clears it and
        /// refills it.
        /// </summary>
        static Dictionary<Type, ObjectData> sObjectData = new Dictionary<Type, ObjectData>();
        VisualEffect mEffects;
        public override Type BaseType
        {
            get
            {
                return typeof(AdventureFXComponent);
            }
        }
        /// <summary>
        /// This stays true unless the two-argument constructor passes false.
        /// </summary>
        bool mIsForAdventure = true;
        AdventureFXComponent()
        {
        }
        public AdventureFXComponent(GameObject o)
            : this(o, true)
        {
        }
        public AdventureFXComponent(GameObject o, bool forAdventure)
            : base(o)
        {
            mIsForAdventure = forAdventure;
            this.SetupEffects();
        }
        void SetupEffects()
        {
            if (mIsForAdventure)
            {
                ObjectData ObjData = AdventureFXComponent.GetObjectData(Owner);
                // If neither the owner's type nor any of its base types has an entry, no effect is
                // created, mEffects stays null, and Start is never reached.
                if (ObjData == null)
                {
                    return;
                }
                this.mEffects = VisualEffect.Create(ObjData.EffectName);
                this.mEffects.ParentTo(Owner, ObjData.Slot);
            }
            else
            {
                this.mEffects = VisualEffect.Create("ep2CluableObject");
                Vector3 v1, v2;
                v1 = new Vector3();
                v2 = new Vector3();
                // The effect is attached to the bone whose name hashes from "transformBone", with
                // both offset vectors left at zero.
                Slots.AttachToBone(this.mEffects.ObjectId, Owner.ObjectId, ResourceUtils.HashString32("transformBone"), false, ref v1, ref v2, 0f);
            }
            this.mEffects.Start();
        }
        public override void Dispose()
        {
            base.Dispose();
            if (this.mEffects != null)
            {
                this.mEffects.Stop(VisualEffect.TransitionType.SoftTransition);
                this.mEffects.Dispose();
                this.mEffects = null;
            }
        }
        public static void ParseData()
        {
            sObjectData.Clear();
            XmlDbData data = XmlDbData.ReadData("AdventureFXComponent");
            if (data == null)
            {
                return;
            }
            XmlDbTable table = null;
            data.Tables.TryGetValue("Objects", out table);
            if (table == null)
            {
                return;
            }
            foreach (XmlDbRow row in table.Rows)
            {
                string assemblyName = row.GetString("Assembly");
                string s1 = row.GetString("ClassName");
                // Because throwOnError is false, an unknown class or assembly name yields null,
                // and that row is skipped silently.
                Type objectType = Type.GetType(s1 + "," + assemblyName, false);
                if (objectType != null)
                {

                    ObjectData data2 = new ObjectData();
                    string s2 = row.GetString("Slot");
                    data2.Slot = Slots.Hash(s2);
                    string s3 = row.GetString("FX");

                    data2.EffectName = s3;

                    // When several rows name the same type, the first one wins and later
                    // duplicates are ignored.
                    if (!sObjectData.ContainsKey(objectType))
                    {
                        sObjectData[objectType] = data2;
                    }
                }
            }
        }
        static ObjectData GetObjectData(GameObject gameObject)
        {
            return GetObjectData(gameObject.GetType());
        }
        /// <summary>
        /// Lookup climbs the BaseType chain and stops when it reaches null after object. For
        /// example, a subclass with no row of its own gets its parent's entry, and the closest
        /// ancestor with an entry takes precedence.
        /// </summary>
        static ObjectData GetObjectData(Type type)
        {
            ObjectData objectData = null;
            while (type != null)
            {
                if (sObjectData.TryGetValue(type, out objectData))
                {
                    return objectData;
                }
                type = type.BaseType;
            }
            return null;
        }
        public static bool CanObjectGetAdventureFXComponent(GameObject gameObject)
        {
            return GetObjectData(gameObject) != null;
        }
        public void PauseEffects()
        {
            mEffects.Stop(VisualEffect.TransitionType.SoftTransition);
        }
        public void ReStartEffects()
        {
            mEffects.Start();
        }
        public override void OnReset()
        {
            if (this.mEffects != null)
            {
                this.mEffects.Stop(VisualEffect.TransitionType.SoftTransition);
                this.mEffects.Dispose();
                this.mEffects = null;
            }
            // Setup is rebuilt as a one-shot simulator task instead of being called directly, so
            // the effect is recreated later from current table data.
            Simulator.AddObject(new OneShotFunctionTask(SetupEffects));
        }
        public static void PauseEffectsOnObject(IGameObject target)
        {
            if ((target != null) && (target.AdventureFXComponent != null))
            {
                target.AdventureFXComponent.PauseEffects();
            }
        }
        public static void ReStartEffectsOnObject(IGameObject target, bool doRestart)
        {
            // Callers pass doRestart to choose whether effects resume; when it is false, nothing
            // happens.
            if (doRestart && (target != null) && (target.AdventureFXComponent != null))
            {
                target.AdventureFXComponent.ReStartEffects();
            }
        }
    }
}
