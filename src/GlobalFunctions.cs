namespace Sims3.Gameplay
{
    #region Using Directives
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.Metadata.Tuning;
    using Sims3.SimIFace;
    using Sims3.SimIFace.BuildBuy;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using FindGoodLocationParams = Sims3.SimIFace.World.FindGoodLocationParams;
    using ObjectInitParameters = Sims3.SimIFace.Simulator.ObjectInitParameters;

    #endregion

    /// <summary>
    /// Global Functions
    /// </summary>
    public static partial class GlobalFunctions
    {
        /// <summary>
        /// Multiplies the score of candidates on another level. Values below 1 make them count as
        /// farther away.
        /// </summary>
        [Tunable]
        [TunableComment("For GetClosestObject. The score applied to an object that is on a different level.")]
        public static float kDifferentLevelScore = 0.25f;

        // Default version of the object to create.
        public const ProductVersion DefaultProductVersion = ProductVersion.BaseGame;

        // Default script which will be used to create an object
        public const string DefaultScriptClass = null;

        /// <summary>
        /// The failure object's name hash is computed once and reused for every fallback.
        /// </summary>
        private static ulong sFailureObjectHash = ResourceUtils.HashString64("FailureObject");

        /// <summary>
        /// A null default makes the creation paths build their own init data.
        /// </summary>
        public const ObjectInitParameters DefaultInitData = null;

        // Use this to prevent game-state from causing objects to be created in odd places.
        private static bool sCreatingObjectsAllowed = false;

        /// <summary>
        /// An empty type array selects parameterless overloads in reflection lookups.
        /// </summary>
        public static readonly Type[] ZeroLengthTypeArray = new Type[0];

        /// <summary>
        /// Matches instance members of any visibility, ignoring name case.
        /// </summary>
        public static readonly BindingFlags NormalBindingFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static bool PlaceWithHandTool(IGameObject obj)
        {
            SimIFace.World.eEditTypeHandTool editEndedType;
            // Deletion by the hand tool is allowed in this overload.
            return LiveDragHelperModel.Singleton.PlaceWithHandTool(obj, true, out editEndedType);
        }

        public static bool PlaceWithHandTool(IGameObject obj, out SimIFace.World.eEditTypeHandTool editEndedType)
        {
            return LiveDragHelperModel.Singleton.PlaceWithHandTool(obj, true, out editEndedType);
        }

        public static bool PlaceWithHandTool(IGameObject obj, bool allowDelete, out SimIFace.World.eEditTypeHandTool editEndedType)
        {
            return LiveDragHelperModel.Singleton.PlaceWithHandTool(obj, allowDelete, out editEndedType);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(string instanceName)
        {
            return CreateObjectOutOfWorld(instanceName, DefaultProductVersion, DefaultScriptClass, DefaultInitData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="key">The resource key for the desired object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(ResourceKey key)
        {
            return CreateObjectOutOfWorld(key, null, DefaultInitData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="productVersion">The product that the instance should come from.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(string instanceName, ProductVersion productVersion)
        {
            return CreateObjectOutOfWorld(instanceName, productVersion, DefaultScriptClass, DefaultInitData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="scriptClass">The class which defines the script code that should control this object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>     
        public static IGameObject CreateObjectOutOfWorld(string instanceName, Type scriptClass)
        {
            // The class is passed by its full name, so a null type throws before anything is
            // created.
            return CreateObjectOutOfWorld(instanceName, DefaultProductVersion, scriptClass.FullName, DefaultInitData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="scriptClass">The name and namespace of the class which defines the script code that should
        /// control this object.  If this is NULL, the default script class of the mediator is used.</param>
        /// <param name="initData">Any construction-time parameters needed for creating this object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(string instanceName, string scriptClass, ObjectInitParameters initData = null)
        {
            return CreateObjectOutOfWorld(instanceName, DefaultProductVersion, scriptClass, initData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <param name="scriptClass">The name and namespace of the class which defines the script code that should
        /// control this object.  If this is NULL, the default script class of the mediator is used.</param>
        /// <param name="initData">Any construction-time parameters needed for creating this object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(string instanceName, ProductVersion version, string scriptClass, ObjectInitParameters initData = null)
        {
            ResourceKey key = CreateProductKey(instanceName, version);

            return CreateObjectOutOfWorld(key, scriptClass, initData);
        }

        /// <summary>
        /// Creates an invisible, non-colliding object that is out of the world.
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="scriptClass">The name and namespace of the class which defines the script code that should
        /// control this object.  If this is NULL, the default script class of the mediator is used.</param>
        /// <param name="initData">Any construction-time parameters needed for creating this object.</param>
        /// <returns>A reference to the created object, or in the failure case the "Failure Object".</returns>
        public static IGameObject CreateObjectOutOfWorld(ResourceKey key, string scriptClass, ObjectInitParameters initData)
        {
            if (initData == null)
            {
                initData = new ObjectInitParameters(true);
            }
            // OR-ing in the complement of HiddenFlags.Nothing turns on every hidden-flag bit that
            // Nothing leaves clear, so the object starts hidden in every respect the flags cover.
            // Any hidden flags the caller already set are kept.
            initData.HiddenFlags |= ~HiddenFlags.Nothing;
            IScriptObjectGroup group = LoadSaveManager.GetGlobalObjectGroup();
            // The object is created in the global object group, not in a lot's group. This applies
            // even when the caller supplied its own initData, whose CreateGroupId is overwritten
            // here.
            initData.CreateGroupId = group.Id;

            Hashtable overrides = new Hashtable(1);
            if (scriptClass != null)
            {
                overrides["ScriptClass"] = scriptClass;
            }

            IGameObject obj = CreateObjectInternal(key, overrides, initData);
            // Whatever comes back is taken out of the world, including the failure object, so a
            // missing resource never leaves a visible placeholder behind.
            obj.RemoveFromWorld();

            // The failure check runs after removal, so the failure object still records which key
            // was missing even though it is out of the world.
            CheckForFailure(obj, "Missing object resource instance " + key + "\n");

            return obj;
        }

        /// <summary>
        /// Creates an object and snaps it to the supplied slot.  If the object cannot be placed in the slot,
        /// it is destroyed and an exception is thrown.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="objectWithSlot">The parent to which this created object must be attached.</param>
        /// <param name="slotName">The slot to parent to on the parent object.</param>
        /// <returns>A reference to the created object, or an exception if the object name was invalid or the object was unable to attach to the slot.</returns>
        public static IGameObject CreateObjectParentedToSlot(string instanceName, IGameObject objectWithSlot, Slot slotName)
        {
            return CreateObjectParentedToSlot(instanceName, objectWithSlot, slotName, null, DefaultInitData);
        }

        /// <summary>
        /// Creates an object and snaps it to the supplied slot.  If the object cannot be placed in the slot,
        /// it is destroyed and an exception is thrown.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="objectWithSlot">The parent to which this created object must be attached.</param>
        /// <param name="slotName">The slot to parent to on the parent object.</param>
        /// <param name="scriptClass">The name and namespace of the class which defines the script code that should
        /// control this object.  If this is NULL, the default script class of the mediator is used.</param>
        /// <param name="initData">Any construction-time parameters needed for creating this object.</param>
        /// <returns>A reference to the created object, or an exception if the object name was invalid or the object was unable to attach to the slot.</returns>
        public static IGameObject CreateObjectParentedToSlot(string instanceName, IGameObject objectWithSlot, Slot slotName, string scriptClass, ObjectInitParameters initData)
        {
            return CreateObjectParentedToSlot(instanceName, DefaultProductVersion, objectWithSlot, slotName, scriptClass, initData);
        }

        /// <summary>
        /// Creates an object and snaps it to the supplied slot.  If the object cannot be placed in the slot,
        /// it is destroyed and an exception is thrown.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <param name="objectWithSlot">The parent to which this created object must be attached.</param>
        /// <param name="slotName">The slot to parent to on the parent object.</param>
        /// <param name="scriptClass">The name and namespace of the class which defines the script code that should
        /// control this object.  If this is NULL, the default script class of the mediator is used.</param>
        /// <param name="initData">Any construction-time parameters needed for creating this object.</param>
        /// <returns>A reference to the created object, or an exception if the object name was invalid or the object was unable to attach to the slot.</returns>
        public static IGameObject CreateObjectParentedToSlot(string instanceName, ProductVersion version, IGameObject objectWithSlot, Slot slotName, string scriptClass, ObjectInitParameters initData)
        {
            // The parent is checked before creation, so a null parent never leaves an orphan
            // object behind.
            if (objectWithSlot == null)
            {
                throw new ArgumentNullException("objectWithSlot");
            }

            IGameObject p = CreateObjectOutOfWorld(instanceName, version, scriptClass, initData);
            if (p != null)
            {
                bool success = p.ParentToSlot(objectWithSlot, slotName);
                if (success)
                {
                    return p;
                }

                // An object that cannot attach is destroyed before the exception, so nothing
                // remains out of the world.
                p.Destroy();
                throw new ApplicationException("Could not parent object " + p + " instance " + instanceName + " to object " + objectWithSlot);
            }

            throw new ApplicationException("Could not create object of type " + instanceName + " to parent to " + objectWithSlot);
        }

        /// <summary>
        /// Returns the resource key for the product that a mediator-instance is stored in.
        /// </summary>
        /// <param name="instanceName">The instance of the mediator that we should return the key for.</param>
        /// <returns>The resource key for the product that the mediator-instance is stored in.</returns>
        public static ResourceKey CreateProductKey(string instanceName)
        {
            return CreateProductKey(instanceName, DefaultProductVersion);
        }

        /// <summary>
        /// Returns the resource key for the product that a mediator-instance is stored in.
        /// </summary>
        /// <param name="instanceName">The instance of the mediator that we should return the key for.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <returns>The resource key for the product that the mediator-instance is stored in.</returns>
        public static ResourceKey CreateProductKey(string instanceName, ProductVersion version)
        {
            // The key's group comes from the product version, so the same name can resolve to
            // different resources per product.
            return new ResourceKey(NameGuidMap.GetGuidByName(instanceName), 0x319E4F1D, ResourceUtils.ProductVersionToGroupId(version));
        }

        /// <summary>
        /// Returns the resource key for the product that a mediator-instance is stored in.
        /// </summary>
        /// <param name="instanceNameHash">The hash of the instance name of the mediator that we should return the key for.</param>
        /// <returns>The resource key for the product that the mediator-instance is stored in.</returns>
        public static ResourceKey CreateProductKey(ulong instanceNameHash)
        {
            return CreateProductKey(instanceNameHash, DefaultProductVersion);
        }

        /// <summary>
        /// Returns the resource key for the product that a mediator-instance is stored in.
        /// </summary>
        /// <param name="instanceNameHash">The hash of the instance name of the mediator that we should return the key for.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <returns>The resource key for the product that the mediator-instance is stored in.</returns>
        public static ResourceKey CreateProductKey(ulong instanceNameHash, ProductVersion version)
        {
            return new ResourceKey(NameGuidMap.GetGuidByNameHash(instanceNameHash), 0x319E4F1D,
                ResourceUtils.ProductVersionToGroupId(version));
        }

        public static ObjectGuid CreateProp(string instanceName, Vector3 initPos, int level, Vector3 initFwd)
        {
            return CreateProp(instanceName, DefaultProductVersion, initPos, level, initFwd);
        }

        public static ObjectGuid CreateProp(string instanceName, ProductVersion version, Vector3 initPos, int level, Vector3 initFwd)
        {
            // This path bypasses the creation guard and the failure-object fallback, and it
            // returns only the guid.
            ObjectInitParameters initData = new ObjectInitParameters(0ul, initPos, 0, initFwd, HiddenFlags.Nothing);
            initData.SafeToRefresh = true;
            return Simulator.CreateObject(CreateProductKey(instanceName, version), null, initData);
        }

        public static IGameObject CreateObject(string instanceName, Vector3 initPos)
        {
            return CreateObject(instanceName, initPos, 0, Vector3.UnitZ);
        }

        public static IGameObject CreateObject(string instanceName, ProductVersion version)
        {
            return CreateObject(instanceName, version, Vector3.OutOfWorld);
        }

        public static IGameObject CreateObject(string instanceName, ProductVersion version, Vector3 initPos)
        {
            return CreateObject(instanceName, version, initPos, 0, Vector3.UnitZ, null, DefaultInitData);
        }

        public static IGameObject CreateObject(string instanceName, ProductVersion version, Vector3 initPos, int level, Vector3 initFwd)
        {
            return CreateObject(instanceName, version, initPos, level, initFwd, null, DefaultInitData);
        }

        public static IGameObject CreateObject(string instanceName, Vector3 initPos, int level, Vector3 initFwd)
        {
            return CreateObject(instanceName, initPos, level, initFwd, null, DefaultInitData);
        }

        /// <summary>
        /// Creates an instance of an object.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="initPos">Position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">Orientation the object should point at.</param>
        /// <returns>A reference to the created object, or the failure object is one could not be created.</returns>
        public static IGameObject CreateObject(string instanceName, Vector3 initPos, int level, Vector3 initFwd, string scriptClass, ObjectInitParameters initData)
        {
            return CreateObject(instanceName, DefaultProductVersion, initPos, level, initFwd, scriptClass, initData);
        }

        /// <summary>
        /// Creates an instance of an object.
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <param name="initPos">Position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">Orientation the object should point at.</param>
        /// <param name="scriptClass">If null, a default script for the noun is loaded.</param>
        /// <param name="initData">Either the object initialization parameters, or null if the object does not need to be parented
        /// or otherwise customized at creation time.</param>
        /// <returns>A reference to the created object, or the failure object is one could not be created.</returns>
        public static IGameObject CreateObject(string instanceName, ProductVersion version, Vector3 initPos, int level, Vector3 initFwd,
            string scriptClass, ObjectInitParameters initData = null)
        {
            Hashtable overrides = new Hashtable(1);
            if (scriptClass != null)
            {
                overrides["ScriptClass"] = scriptClass;
            }

            IGameObject obj = null;
            try
            {
                obj = CreateObjectWithOverrides(instanceName, version, initPos, level, initFwd, overrides, initData);
            }
            catch (NullReferenceException ex)
            {
                string error = "Instance name was " + instanceName + "\n";
                // The rethrown exception keeps the type NullReferenceException and appends the
                // instance name to the message, so handlers that filter on the type still catch
                // it.
                throw new NullReferenceException(ex.Message + error);
            }
            return obj;
        }

        /// <summary>
        /// Creates an object.
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="initPos">The position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">The orientation the object should point at.</param>
        /// <returns>The created game object, or the failure object if the game was unable to create the intended object.</returns>
        public static IGameObject CreateObject(ResourceKey key, Vector3 initPos, int level, Vector3 initFwd)
        {
            return CreateObject(key, initPos, level, initFwd, null, DefaultInitData);
        }

        /// <summary>
        /// Creates an object.
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="initPos">The position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">The orientation the object should point at.</param>
        /// <param name="scriptClass">If null, a default script for the noun is loaded.</param>
        /// <param name="initData">The object initialization parameters, or null if the object does not need to be parented
        /// or otherwise customized at creation time.</param>
        /// <returns>The created game object, or the failure object if the game was unable to create the intended object.</returns>
        private static IGameObject CreateObject(ResourceKey key, Vector3 initPos, int level, Vector3 initFwd, string scriptClass, ObjectInitParameters initData)
        {
            Hashtable overrides = new Hashtable(1);
            if (scriptClass != null)
            {
                overrides["ScriptClass"] = scriptClass;
            }

            IGameObject obj = CreateObjectWithOverrides(key, initPos, level, initFwd, overrides, initData);

            return obj;
        }

        /// <summary>
        /// Creates an object.
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="initPos">The position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">The orientation the object should point at.</param>
        /// <param name="overrides">A list of variables to load into the created object upon construction.</param>
        /// <returns>The created game object, or the failure object if the game was unable to create the intended object.</returns>
        public static IGameObject CreateObjectWithOverrides(ResourceKey key, Vector3 initPos, int level, Vector3 initFwd, Hashtable overrides, ObjectInitParameters initData)
        {
            FillInInitData(initPos, level, initFwd, ref initData);

            IGameObject obj = CreateObjectInternal(key, overrides, initData);

            CheckForFailure(obj, "Missing object resource instance " + key + "\n");

            return obj;
        }

        /// <summary>
        /// Creates an object. 
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="initPos">The position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">The orientation the object should point at.</param>
        /// <param name="overrides">A list of variables to load into the created object upon construction.</param>
        /// <returns>The created game object, or the failure object if the game was unable to
        /// create the intended object.</returns>
        public static IGameObject CreateObjectWithOverrides(string instanceName, Vector3 initPos, int level, Vector3 initFwd, Hashtable overrides, ObjectInitParameters initData)
        {
            return CreateObjectWithOverrides(instanceName, DefaultProductVersion, initPos, level, initFwd, overrides, initData);
        }

        /// <summary>
        /// Creates an object. 
        /// </summary>
        /// <param name="instanceName">The name of the mediator that will create the object.</param>
        /// <param name="version">The product that the instance should come from.</param>
        /// <param name="initPos">Position for the object to be located at.</param>
        /// <param name="level">The level that the object will start at.</param>
        /// <param name="initFwd">The orientation the object should point at.</param>
        /// <param name="overrides">A list of variables to load into the created object upon construction.</param>
        /// <returns>The created game object, or the failure object if the game was unable to create the intended object.</returns>
        public static IGameObject CreateObjectWithOverrides(string instanceName, ProductVersion version, Vector3 initPos, int level, Vector3 initFwd, Hashtable overrides, ObjectInitParameters initData)
        {
            FillInInitData(initPos, level, initFwd, ref initData);

            IGameObject obj = CreateObjectInternal(instanceName, version, overrides, initData);

            CheckForFailure(obj, "Missing object resource instance " + instanceName + "\n");

            return obj;
        }

        /// <summary>
        /// When the caller supplies init data, only position and facing are overwritten, and the
        /// level argument is ignored. The caller's ObjectInitParameters instance is changed in
        /// place, so reusing it for a second object carries these values over.
        /// </summary>
        private static void FillInInitData(Vector3 initPos, int level, Vector3 initFwd, ref ObjectInitParameters initData)
        {
            if (initData == null)
            {
                // With no init data, a fresh set is built from the arguments with nothing hidden,
                // and SafeToRefresh is turned on.
                initData = new ObjectInitParameters(0ul, initPos, level, initFwd, HiddenFlags.Nothing);
                initData.SafeToRefresh = true;
            }
            else
            {
                initData.CreateAtPosition = initPos;
                initData.CreateFacing = initFwd;
            }
        }

        private static IGameObject CreateObjectInternal(string instanceName, ProductVersion version, Hashtable data, ObjectInitParameters initData)
        {
            ResourceKey key = CreateProductKey(instanceName, version);
            return CreateObjectInternal(key, data, initData);
        }

        private static IGameObject CreateObjectInternal(ResourceKey key, Hashtable data, ObjectInitParameters initData)
        {
            ObjectGuid obj = CreateFromKeyAndData(key, data, initData);
            IGameObject gameObj = GetInitializedScriptObject(obj, initData, key);

            return gameObj;
        }

        private static ObjectGuid CreateFromKeyAndData(ResourceKey key, Hashtable data, ObjectInitParameters initData)
        {
            // Creation through the key or name paths is refused until EnableCreatingObjects has
            // run, because the flag starts false. The refusal is an exception, not a null return,
            // so callers that run before enabling must not swallow it.
            if (!sCreatingObjectsAllowed)
            {
                throw new ApplicationException("Attempting to create an object (" + key + ") when object creation is not allowed");
            }

            ObjectGuid obj = Simulator.CreateObject(key, data, initData);
            // An invalid guid has two meanings. If the resource was not found, the failure object
            // is created in its place. Any other creation error passes the invalid guid back to
            // the caller unchanged.
            if (obj == ObjectGuid.InvalidObjectGuid)
            {
                // Check to see if the object simply failed to create, or if the object was really
                // not found.  If the object really wasn't found, create the failure object instead.
                if (Simulator.sCreateObjectError != Simulator.CreateObjectError.ObjectNotFound)
                {
                    return ObjectGuid.InvalidObjectGuid;
                }

                // The failure object gets the same overrides and init data as the requested
                // object, so it lands where the real one would have gone.
                ObjectGuid failure = CreateFailureObject(data, initData);
                return failure;
            }

            return obj;
        }

        public static ObjectGuid CreateFailureObject(Hashtable data, ObjectInitParameters initData)
        {
            // The failure object is always looked up in group 0, whatever product version the
            // original request named.
            ResourceKey key = new ResourceKey(NameGuidMap.GetGuidByNameHash(sFailureObjectHash), 0x319E4F1D, 0);

            ObjectGuid obj = Simulator.CreateObject(key, data, initData);

            if (obj == ObjectGuid.InvalidObjectGuid)
            {
                // This is the end of the fallback chain: if even the failure object cannot be
                // created, creation stops with an exception.
                throw new NullReferenceException("Fatal error - cannot find FailureObject instance \n");
            }

            return obj;
        }

        public static IGameObject GetInitializedScriptObject(ObjectGuid objectHandle, ObjectInitParameters initData, ResourceKey key)
        {
            IScriptProxy proxy = Simulator.GetProxy(objectHandle);
            if (proxy == null)
            {
                // A valid guid whose proxy cannot be resolved is reported here with the key and
                // guid in the message. No object is returned for it.
                throw new NullReferenceException("GlobalFunctions.CreateObject: Object was created but unable to get proxy.  Possibly the medator instance is specifiying a script that does not exist.  Resource key for created object was " + key.ToString() + ", guid was " + objectHandle.ToString() + "\n");
            }

            IGameObject obj = proxy.Target as IGameObject;
            if (obj == null)
            {
                throw new NullReferenceException("GlobalFunctions.CreateObject: Object was created but unable to cast proxy to IScriptObject.  Resource key for created object was " + key.ToString() + ", guid was " + objectHandle.ToString() + "\n");
            }

            if (initData != null)
            {
                // The position from the init data is applied again after the proxy is resolved.
                // Callers that pass init data therefore end with the object at CreateAtPosition,
                // even when that is the default set by the init-data constructor.
                obj.SetPosition(initData.CreateAtPosition);
            }

            return obj;
        }

        /// <summary>
        /// Check to see if the object is the failure object and sets its error text if it is.
        /// </summary>
        /// <param name="createdObject"></param>
        /// <param name="errorText"></param>
        private static void CheckForFailure(IGameObject createdObject, string errorText)
        {
            FailureObject failureObject = createdObject as FailureObject;
            if (failureObject != null)
            {
                failureObject.SetErrorText(errorText);
            }
        }

        /// <summary>
        /// Calls to CreateObject will be allowed.
        /// </summary>
        public static void EnableCreatingObjects()
        {
            sCreatingObjectsAllowed = true;
        }

        /// <summary>
        /// Calls to CreateObject will not be allowed.
        /// </summary>
        public static void DisableCreatingObjects()
        {
            sCreatingObjectsAllowed = false;
        }

        /// <summary>
        /// Return the game-object that corresponds to the guid passed in. Returns null if the guid doesn't point to an object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static T ConvertGuidToObject<T>(ObjectGuid guid) where T : class
        {
            T value = null;
            IScriptProxy proxy = Simulator.GetProxy(guid);

            if (proxy != null)
            {
                value = proxy.Target as T;
            }

            return value;
        }

        /// <summary>
        /// Return the game-objects corresponding to the guids passed in (entries that don't point to the object are not returned in the list).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guids"></param>
        /// <returns></returns>
        public static List<T> ConvertGuidsToObjects<T>(ObjectGuid[] guids) where T : class
        {
            List<T> value = new List<T>();

            // A null array yields an empty list. Guids that do not resolve to T are dropped, and
            // the rest keep their order.
            if (guids == null)
            {
                return value;
            }

            for (int i = 0; i < guids.Length; i++)
            {
                T foundObject = ConvertGuidToObject<T>(guids[i]);

                if (foundObject != null)
                {
                    value.Add(foundObject);
                }
            }

            return value;
        }

        /// <summary>
        /// Finds and deletes every instance of the type from the game (use very sparingly).
        /// </summary>
        /// <param name="instanceName">String representation of type. Must include namespace.</param>
        /// <returns>Number of instances found and deleted. -1 if the string type matched nothing.</returns>
        public static int DeleteAllObjects(string instanceName)
        {
            return DeleteAllObjects(instanceName, null);
        }

        /// <summary>
        /// Finds and deletes every instance of the type from the game (use very sparingly).
        /// </summary>
        /// <param name="instanceName">String representation of type. Must include namespace.</param>
        /// <param name="lot">If you want only objects from a particular lot.</param>
        /// <returns>Number of instances found and deleted. -1 if the string type matched nothing.</returns>
        public static int DeleteAllObjects(string instanceName, Lot lot)
        {
            // The name lookup ignores case and does not throw. An unknown type gives -1, while a
            // known type with no instances gives 0.
            Type type = Type.GetType(instanceName, false, true);
            if (type != null)
            {
                int deleted = 0;

                IGameObject[] objs;
                if (lot == null)
                {
                    objs = Queries.GetObjects<IGameObject>();
                }
                else
                {
                    objs = Queries.GetObjects<IGameObject>(lot);
                }

                foreach (IGameObject obj in objs)
                {
                    // Lots are searched recursively with their own count, and are then tested
                    // against the type like any other object.
                    if (obj is Lot)
                    {
                        deleted += DeleteAllObjects(instanceName, (obj as Lot));
                    }

                    Type objType = obj.GetType();

                    bool success = false;
                    if (type.IsInterface)
                    {
                        // GetInterfaces includes inherited interfaces, so implementers are matched
                        // through their base types as well.
                        ICollection<Type> ifaces = objType.GetInterfaces();
                        foreach (Type iface in ifaces)
                        {
                            if (iface == type)
                            {
                                success = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Class matching includes subclasses.
                        success = (objType == type || objType.IsSubclassOf(type));
                    }

                    if (success)
                    {
                        obj.Destroy();
                        obj.RemoveFromWorld();
                        deleted++;
                    }
                }

                return deleted;
            }

            return -1;
        }

        /// <summary>
        /// This method will attempt to find a good location for an object to be put down, first trying to use the exact position
        /// given, then in the same room.
        /// </summary>
        /// <param name="obj">The object to place.</param>
        /// <param name="position">In: position for position-searching. Out: a good position for the object to be.</param>
        /// <param name="forward">In: a direction/orientation the object should want to face. Out: a direction/orientation the object should face.</param>
        /// <returns>True if a good location was found, false otherwise.</returns>
        public static bool FindGoodLocationInSameRoom(IGameObject obj, ref Vector3 position, ref Vector3 forward)
        {
            return FindGoodLocationNearby(obj, ref position, ref forward, FindGoodLocationStrategies.SamePosition
                | FindGoodLocationStrategies.SameRoom, false);
        }

        public static bool FindGoodLocationInSameRoom(IGameObject obj, ref Vector3 position, ref Vector3 forward, bool tempPlacement)
        {
            return FindGoodLocationNearby(obj, ref position, ref forward, FindGoodLocationStrategies.SamePosition
                | FindGoodLocationStrategies.SameRoom, tempPlacement);
        }

        public static bool FindGoodLocationAlongRoute(IGameObject obj, Route route, ObjectGuid[] objIdsToIgnore, ref Vector3 position,
            ref Vector3 forward, bool startingWithOrigin, bool forceDirection, float searchRadius)
        {
            return FindGoodLocationAlongRoute(obj, route, objIdsToIgnore, ref position, ref forward, startingWithOrigin, forceDirection, searchRadius, false);
        }

        public static bool FindGoodLocationAlongRoute(IGameObject obj, Route route, ObjectGuid[] objIdsToIgnore, ref Vector3 position,
            ref Vector3 forward, bool startingWithOrigin, bool forceDirection, float searchRadius, bool outdoorsOnly)
        {
            FindGoodLocationBooleans opts = FindGoodLocationBooleans.ConstrainToSearchSpace;
            opts |= FindGoodLocationBooleans.ConstrainToSearchSpace | FindGoodLocationBooleans.CheckLos;
            if (forceDirection)
            {
                opts |= FindGoodLocationBooleans.UseAngleEvaluator;
            }

            return FindGoodLocationAlongRoute(obj, route, objIdsToIgnore, ref position, ref forward, startingWithOrigin, searchRadius, 2f, opts, outdoorsOnly);
        }

        public static bool FindGoodLocationAlongRoute(IGameObject obj, Route route, ObjectGuid[] objIdsToIgnore, ref Vector3 position,
            ref Vector3 forward, bool startingWithOrigin, float searchRadius, float step, FindGoodLocationBooleans fglBools)
        {
            return FindGoodLocationAlongRoute(obj, route, objIdsToIgnore, ref position, ref forward, startingWithOrigin, searchRadius, step, fglBools, false);
        }

        public static bool FindGoodLocationAlongRoute(IGameObject obj, Route route, ObjectGuid[] objIdsToIgnore, ref Vector3 position,
            ref Vector3 forward, bool startingWithOrigin, float searchRadius, float step, FindGoodLocationBooleans fglBools, bool outdoorsOnly)
        {
            bool foundGoodPosition = false;

            // this is used to traverse the route
            float traverse = 0f;
            // When the search starts at the origin, the route is walked forward from 0 in steps of
            // the given size until the route length is reached or a spot is found.
            float routeLength = route.GetRouteLength();

            // When not starting at the origin, the walk begins at the remaining distance and steps
            // backward.
            if (!startingWithOrigin)
            {
                // Start the search at the remaining distance
                traverse = route.GetDistanceRemaining();
                // Reverse the step
                step = -step;
            }

            int pathIndex = 0;
            Vector3 start = route.GetPointAtDistanceOnRoute(0, ref forward, ref pathIndex);
            // The reference room is always taken at distance 0 on the route, whichever direction
            // the walk goes.
            short startRoomId = World.GetRoomId(start, eRoomDefinition.IncludePlatformAndStaircase);

            LotLocation newLot = LotLocation.Invalid;

            do
            {
                Vector3 pointOnRoute = route.GetPointAtDistanceOnRoute(traverse, ref forward, ref pathIndex);

                // See if we should consider this location.
                bool consider = true;

                // For outdoors-only searches, a point is considered only if it lies in room 0 on
                // level 0, which is ground-floor outdoor space.
                if (outdoorsOnly)
                {
                    World.GetLotLocation(pointOnRoute, ref newLot);
                    if (newLot.mRoom != 0 || newLot.mLevel != 0)
                    {
                        consider = false;
                    }
                }

                // When the IncludePlatformAndStaircase constraint is set, it also limits
                // candidates to the room the route starts in.
                if ((fglBools & FindGoodLocationBooleans.IncludePlatformAndStaircase) != 0
                    && World.GetRoomId(pointOnRoute, eRoomDefinition.IncludePlatformAndStaircase) != startRoomId)
                {
                    consider = false;
                }

                if (consider && FindGoodLocationNearby(obj, objIdsToIgnore, ref pointOnRoute, ref forward, searchRadius,
                    FindGoodLocationStrategies.SamePosition, fglBools))
                {
                    position = pointOnRoute;

                    foundGoodPosition = true;
                    break;
                }

                traverse += step;

                // The simulation yields only when the truncated distance is a multiple of 20. With
                // step 2 that happens at 0, 20, 40 and so on, so once every ten candidates.
                if ((int)traverse % 20 == 0)
                {
                    Simulator.Sleep(0);
                }
            }
            while (traverse < routeLength);

            return foundGoodPosition;
        }

        public static bool FindGoodTurnAroundLocationAlongBoatRoute(Jig jig, Route route, ref Vector3 position, ref Vector3 forward)
        {
            bool foundGoodPosition = false;

            // this is used to traverse the route
            float traverse = 0f;
            float routeLength = route.GetRouteLength();

            // Boat turn-around spots are sampled every 5 units along the route, and the simulation
            // yields after every sample.
            const float Step = 5f;

            int pathIndex = 0;
            do
            {
                Vector3 pointOnRoute = route.GetPointAtDistanceOnRoute(traverse, ref forward, ref pathIndex);

                FindGoodLocationParams fglParams = new FindGoodLocationParams(pointOnRoute);
                // Only the current orientation is allowed, so a found spot never changes the
                // boat's heading beyond what the search returns.
                fglParams.FacingMask = World.FacingMaskUseCurrentOrientationOnly;
                fglParams.MaximumSearchRadius = 5f;
                fglParams.OffsetScale = 5;
                fglParams.BooleanConstraints |= FindGoodLocationBooleans.ConstrainToSearchSpace
                    | FindGoodLocationBooleans.CoarseSearch
                    | FindGoodLocationBooleans.Deep
                    | FindGoodLocationBooleans.UseRouteGoalConstraint;

                Vector3 foundPosition;
                Vector3 foundForward;
                // Water depth must lie between 2 and 999. The depth check is enforced because the
                // depth helper adds MustCareAboutSimpleDepth.
                if (FindGoodLocationOnWorldAtCustomDepth(jig, fglParams, 2f, 999f, out foundPosition, out foundForward))
                {
                    position = foundPosition;
                    forward = foundForward;
                    foundGoodPosition = true;
                    break;
                }

                traverse += Step;

                Simulator.Sleep(0);
            }
            while (traverse < routeLength);

            return foundGoodPosition;
        }

        /// <summary>
        /// Gets a good location for an object on a specific level of the lot/building.
        /// </summary>
        /// <param name="obj">The object to get a position for.</param>
        /// <param name="level">The level to get a position for.</param>
        /// <param name="position">An initial position for the object.  The Y value of this position is overwritten.</param>
        /// <param name="forward">An initial forward direction for the object.  This may be modified by the game if an
        /// alternate forward direction was necessary.</param>
        /// <returns>True if the object could be put in a good place, false otherwise.</returns>
        public static bool FindGoodLocationNearbyOnLevel(IGameObject obj, int level, ref Vector3 position, ref Vector3 forward, FindGoodLocationBooleans fglBools)
        {
            // The caller's Y value is discarded and replaced by the floor height of the requested
            // level at that X and Z.
            position.y = World.GetLevelHeight(position.x, position.z, level);

            return FindGoodLocationNearby(obj, ref position, ref forward, 0, FindGoodLocationStrategies.All, fglBools);
        }

        public static bool FindGoodLocationNearby(IGameObject obj, ref Vector3 position, ref Vector3 forward)
        {
            return FindGoodLocationNearby(obj, ref position, ref forward, FindGoodLocationStrategies.All, false);
        }

        public static bool FindGoodLocationNearby(IGameObject obj, ref Vector3 position, ref Vector3 forward, bool tempPlacement)
        {
            return FindGoodLocationNearby(obj, ref position, ref forward, FindGoodLocationStrategies.All, tempPlacement);
        }

        public static bool FindGoodLocationNearby(IGameObject obj, ref Vector3 position, ref Vector3 forward, FindGoodLocationStrategies searches, bool tempPlacement)
        {
            // A temporary placement keeps the try-to-place flag set, so the object can still be
            // moved or cancelled afterwards.
            FindGoodLocationBooleans opts = (tempPlacement ? FindGoodLocationBooleans.DoNotClearTryToPlaceFlag : 0);
            opts |= FindGoodLocationBooleans.ConstrainToSearchSpace;
            opts |= FindGoodLocationBooleans.ConstrainToSearchSpace | FindGoodLocationBooleans.CheckLos;
            return FindGoodLocationNearby(obj, ref position, ref forward, 0, searches, opts);
        }

        /// <summary>
        /// This method will attempt to find a good location for an object to be put down given the set of candidate search
        /// methods to use.
        /// </summary>
        /// <param name="obj">The object to place.</param>
        /// <param name="position">In: position for position-searching. Out: a good position for the object to be.</param>
        /// <param name="forward">In: a direction/orientation the object should want to face. Out: a direction/orientation the object should face.</param>
        /// <param name="offset">The distance away from the position passed in that a trial should be done.</param>
        /// <param name="searches">The searches that will be used to determine where the object being placed
        /// should want to be.</param>
        /// <param name="fglBools">Boolean constraints to consider in FGL.</param>
        /// <returns>True if a good location was found, false otherwise.</returns>
        public static bool FindGoodLocationNearby(IGameObject obj, ref Vector3 position, ref Vector3 forward, float offset, FindGoodLocationStrategies searches, FindGoodLocationBooleans fglBools)
        {
            return FindGoodLocationNearby(obj, null, ref position, ref forward, offset, searches, fglBools);
        }

        public static bool FindGoodLocationNearby(IGameObject obj, ObjectGuid[] objectsToIgnore, ref Vector3 position, ref Vector3 forward, float offset, FindGoodLocationStrategies searches, FindGoodLocationBooleans fglBools)
        {
            if (obj == null || searches == 0)
            {
                return false;
            }
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position + forward * offset, fglBools);
            if ((searches & ~(FindGoodLocationStrategies.SamePosition | FindGoodLocationStrategies.SameRoom)) == 0)
            {
                fglParams.RequiredRoomID = obj.RoomId;
            }
            Vector3 foundPosition;
            Vector3 foundForward;
            if (!World.FindGoodLocation(obj.ObjectId, fglParams, objectsToIgnore, out foundPosition, out foundForward))
            {
                return false;
            }
            position = foundPosition;
            return true;
        }

        /// <summary>
        /// sets position and forward according to floorPosition, originalForward, offset, and angle (radians).
        /// position is floorPosition + forward*offset
        /// forward is originalForward rotated by angle around the (0.0f, 1.0f, 0.0f) vector.
        /// </summary>
        /// <param name="position">OUT: position to be computed</param>
        /// <param name="forward">OUT: orientation to be computed</param>
        /// <param name="offset">offset amount for position</param>
        /// <param name="originalForward">the orientation to use for rotation and offset calculations</param>
        /// <param name="floorPosition">used for offset calculations</param>
        /// <param name="angle">angle to rotate forward by</param>
        private static void FGLN_ApplyRotationAndOffset(ref Vector3 position, ref Vector3 forward, float offset, ref Vector3 originalForward, ref Vector3 floorPosition, float angle)
        {
            // The rotation is about the vertical axis only. The position is then pushed along the
            // rotated forward. For example, forward (0,0,1), angle 0 and offset 0.5 give
            // floorPosition + (0,0,0.5).
            Quaternion q = Quaternion.MakeFromEulerAngles(0, angle, 0);
            forward = q.ToMatrix().TransformVector(originalForward);
            position = floorPosition + (forward * offset);
        }

        /// <summary>
        /// helper function for FindGoodLocationNearby
        /// </summary>
        /// <returns>true if (position, forward) are good locations for the given object.</returns>
        private static bool FGLN_TestLocation(ObjectGuid[] objIdsToIgnore, ref Vector3 position, ref Vector3 forward, float offset, TestObjectPlacementBooleans topBools,
            ref ObjectGuid objectGuid, ref LotLocation location, ulong lotId, short roomId, short platformRoomId, ref Vector3 floorPosition, ref LotLocation originalLocation)
        {
            bool ret = true;

            // With a zero offset the candidate is the start point itself, so the wall and room
            // checks are skipped and only the placement test runs.
            if (offset != 0f)
            {
                // test if going in the direction of forward causes us to get into another room
                World.GetLotLocation(position, ref location);

                // see if we would go past a wall
                ret = ret && !World.WallExistsBetween(lotId, originalLocation, location);

                // check that we would not pass into another room
                ret = ret && roomId == World.GetRoomId(lotId, position, eRoomDefinition.ExcludePlatformAndStaircase);

                // check that we would not pass into another room platform or staircase
                ret = ret && platformRoomId == World.GetRoomId(lotId, position, eRoomDefinition.IncludePlatformAndStaircase);
            }

            // This method is not supposed to rotate the object:
            topBools &= ~TestObjectPlacementBooleans.RotateToFaceTestPosition;

            // Do the actual placement test
            if (ret && World.TestObjectPlacement(objectGuid, topBools, objIdsToIgnore, position, forward))
            {
                // we have a validated position for the object to be placed at!
                return true;
            }

            // looks like our position was bad
            return false;
        }

        /// <summary>
        /// helper function for FindGoodLocationNearby
        /// this version snaps one position component to the floor position of the location
        /// </summary>
        private static bool FGLN_TestLocationSnapped(ObjectGuid[] objIdsToIgnore, ref Vector3 position, ref Vector3 forward, float offset, TestObjectPlacementBooleans topBools,
            ref ObjectGuid objectGuid, ref LotLocation location, ulong lotId, short roomId, short platformRoomId, ref Vector3 floorPosition, ref LotLocation originalLocation)
        {
            Vector3 original = position;
            Vector3 objectFloorPosition = Vector3.Zero;
            World.GetWorldPosition(lotId, location, ref objectFloorPosition);
            float dx = Math.Abs(position.x - objectFloorPosition.x);
            float dz = Math.Abs(position.z - objectFloorPosition.z);
            // The axis closer to the tile's floor position is snapped first. For example, with
            // position x 10.3, z 5.9 and floor x 10, z 5, dx is 0.3 and dz is 0.9, so x becomes 10
            // first. If that fails, z becomes 5 on the second try. A zero dz forces x to be
            // snapped first.
            if (dx < dz || dz == 0)
            {
                // set position component to object position component
                position.x = objectFloorPosition.x;
            }
            else
            {
                position.z = objectFloorPosition.z;
            }

            // A snap that leaves the position unchanged is not tested again, because an unchanged
            // position would repeat a test already done.
            if (position != original && FGLN_TestLocation(objIdsToIgnore, ref position, ref forward, offset, topBools, ref objectGuid, ref location, lotId, roomId, platformRoomId, ref floorPosition, ref originalLocation))
            {
                // we have a validated position for the object to be placed at!
                return true;
            }

            // The second attempt starts over from the unsnapped position, so only one component
            // differs from the original in each try.
            position = original;
            if (dx >= dz || dx == 0)
            {
                // set position component to object position component
                position.x = objectFloorPosition.x;
            }
            else
            {
                position.z = objectFloorPosition.z;
            }

            if (position != original && FGLN_TestLocation(objIdsToIgnore, ref position, ref forward, offset, topBools, ref objectGuid, ref location, lotId, roomId, platformRoomId, ref floorPosition, ref originalLocation))
            {
                // we have a validated position for the object to be placed at!
                return true;
            }

            // this test failed, too
            return false;
        }

        #region Spiral Search Functions

        /// <summary>
        /// returns the next vector in the spiral.
        /// </summary>
        /// <param name="currentSpiralVector">current vector in the spiral.</param>
        /// <returns>next value in the spiral</returns>
        private static Vector2 GetNextSpiralVector(Vector2 currentSpiralVector)
        {
            // The vectors cycle +X, +Y, -X, -Y and back to +X. A zero vector falls through to +X.
            if (currentSpiralVector.x > 0)
            {
                return Vector2.UnitY;
            }
            else if (currentSpiralVector.y > 0)
            {
                return -Vector2.UnitX;
            }
            else if (currentSpiralVector.x < 0)
            {
                return -Vector2.UnitY;
            }
            else
            {
                return Vector2.UnitX;
            }
        }

        /// <summary>
        /// gets a random vector to start the spiral search with.
        /// </summary>
        /// <returns></returns>
        private static Vector2 GetRandomSpiralVector()
        {
            // Case 3 shares the default branch, so any value outside 0 to 2 yields -Y.
            switch (RandomUtil.GetInt(0, 3))
            {
                case 0:
                    return Vector2.UnitX;
                case 1:
                    return Vector2.UnitY;
                case 2:
                    return -Vector2.UnitX;
                case 3:
                default:
                    return -Vector2.UnitY;
            }
        }

        /// <summary>
        /// gets a good Y rotation amount for our object based on its new heading.
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        private static float GetAbsoluteYRotationAngleFromVector(Vector3 vec)
        {
            // Yaw is measured from +Z toward +X. Forward (0,0,1) gives 0, and forward (1,0,0)
            // gives PI/2.
            return (float)Math.Atan2(vec.x, vec.z);
        }

        /// <summary>
        /// Creates an out-of-world object used to probe placement positions.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static IGameObject GetBestProbeJigForObject(GameObject obj)
        {
            // The probe is a fixed mediator instance created out of the world. The argument is not
            // consulted.
            GameObject result = CreateObjectOutOfWorld("SculptureVenus") as GameObject;

            return result;
        }

        #endregion

        /// <summary>
        /// Finds a nearby location for an object such that another object (objToFace) is facing it. This will sweep a spiral
        /// around the original position of the object until something succeeds. 
        /// 
        /// A method can be given to determine if a location is actually valid for a given angle.
        /// </summary>
        /// <param name="objToPlace">Object we are trying to place.</param>
        /// <param name="objToFace">The object that must be faced by objToPlace.</param>
        /// <param name="fMaxDistance">The Distance that objectToPlace must be away from objectToFace.</param>
        /// <param name="fViewAngle">The angle within which the facing direction may vary.</param>
        /// <param name="validationFunc">Additional validation function - (xPos, yPos, zPos, yaw)</param>
        /// <param name="position">Position to put the object.</param>
        /// <param name="forward">Orientation to put the object.</param>
        /// <returns>Returns true if an acceptible spot was found.  The value of position and forward will tell you where to put things.</returns>
        public static bool FindGoodLocationNearbyAndFacingObject(GameObject objToPlace, IGameObject objToFace, float fMaxDistance, float fViewAngle, ValidatePlacementDelegate validationFunc, ref Vector3 position, ref Vector3 forward)
        {
            ObjectGuid placeId = objToPlace.ObjectId;
            Vector3 originalPosition = objToPlace.Position;
            Vector3 originalForward = objToPlace.ForwardVector;

            // Searching starts from the floor under the object's current position, not from the
            // position passed in by reference, which is overwritten here.
            position = World.SnapToFloor(originalPosition);

            // we want a smooth-ish spiral starting at the original position
            float count = 0;
            Vector2 spiralVector = GetRandomSpiralVector();
            Vector2 offsetVector = Vector2.Zero;

            TestObjectPlacementBooleans topBools = TestObjectPlacementBooleans.TestPositionAndOrientation | TestObjectPlacementBooleans.CheckLos;

            // This gets a prop for us to test positions against.
            IGameObject probeJig = null;

            try
            {
                probeJig = GetBestProbeJigForObject(objToPlace);

                float cos1 = fViewAngle / 2.0f;

                Vector3 originalToFaceObj = originalPosition - objToFace.Position;

                // Both candidates are squared lengths. One is the current distance from objToFace;
                // the other is the distance to a point fMaxDistance ahead of objToFace. The larger
                // of the two bounds the spiral, and the comparison against it uses the squared
                // length of the spiral offset.
                float maxDistanceCheck = Math.Max(originalToFaceObj.LengthSqr(), ((originalPosition - (objToFace.Position + (objToFace.ForwardVector * fMaxDistance))).LengthSqr()));

                // tryLot counts only the outer passes that start beyond maxDistanceCheck. The
                // search ends after four such passes, or earlier when a placement test succeeds.
                for (int tryLot = 0; tryLot <= 3; )
                {
                    // each pass outside of the prescribed distance counts as a try.
                    Vector3 tempVector = position - originalPosition;
                    if (tempVector.LengthSqr() > maxDistanceCheck)
                    {
                        tryLot++;
                    }

                    // Step out in 60cm steps.
                    float range = count / 0.6f;

                    int iMaxSteps = (int)Math.Ceiling(range);

                    Vector3 baseVector = Vector3.CreateWorldVector3FromVector2(offsetVector);

                    if (range > 0f)
                    {
                        baseVector /= (float)range;
                    }
                    else
                    {
                        // On the first pass count is 0, so no division happens. A single step with
                        // a zero offset tests the snapped start position itself.
                        iMaxSteps = 1;
                    }

                    bool hasValidationFunc = (null != validationFunc);

                    for (int steps = 0; steps < iMaxSteps; steps++)
                    {
                        // build the position incrementally
                        position = position + baseVector;

                        // look towards objToFace
                        forward = (objToFace.Position - position).Normalize();

                        // The probe jig and the optional validation function act as a cheap filter
                        // before the real object is tested. Without a probe jig every position
                        // passes this gate.
                        bool bMarkerCorrect = (null == probeJig || (((!hasValidationFunc) || (validationFunc.Invoke(position.x, position.y, position.z, GetAbsoluteYRotationAngleFromVector(forward))))
                            && World.TestObjectPlacement(probeJig.ObjectId, topBools, position, forward)));

                        if (bMarkerCorrect)
                        {
                            // Loop try radians left and right
                            for (float offReqFacing = 0f; offReqFacing <= cos1; offReqFacing += (float)(Math.PI / 10))
                            {
                                // pitch is 0, forward is towards objToFace
                                forward = (objToFace.Position - position).Normalize();
                                Quaternion q = Quaternion.MakeFromEulerAngles(0, offReqFacing, 0);
                                forward = q.ToMatrix().TransformVector(forward);

                                if (!hasValidationFunc || validationFunc.Invoke(position.x, position.y, position.z, GetAbsoluteYRotationAngleFromVector(forward)))
                                {
                                    if (World.TestObjectPlacement(placeId, topBools, position, forward))
                                    {
                                        return true;
                                    }
                                }

                                // if off-axis is not 0 or Pi - check the other direction, flip the angle around the other way.
                                if ((offReqFacing != 0) && (offReqFacing != (float)Math.PI))
                                {
                                    // The mirrored trial rotates the object's original forward
                                    // vector, not the direction toward objToFace that the positive
                                    // trial used.
                                    forward = originalForward;
                                    q = Quaternion.MakeFromEulerAngles(0, -offReqFacing, 0);
                                    forward = q.ToMatrix().TransformVector(forward);

                                    if (!hasValidationFunc || validationFunc.Invoke(position.x, position.y, position.z, GetAbsoluteYRotationAngleFromVector(forward)))
                                    {
                                        if (World.TestObjectPlacement(placeId, topBools, position, forward))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Get the next spiral vector
                    spiralVector = GetNextSpiralVector(spiralVector);
                    // count grows only after turning onto a leg along Y. Leg lengths therefore go
                    // 1, 1, 2, 2, 3, 3 units of 0.6, which traces a square spiral outward.
                    if (spiralVector.x == 0)
                    {
                        count++;
                    }

                    offsetVector = spiralVector * 0.6f * count;
                }
            }
            finally
            {
                // The probe jig is destroyed in a finally block, so a throwing validation function
                // or placement test does not leave a probe behind.
                if (probeJig != null)
                {
                    probeJig.Destroy();
                    probeJig = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if a given x,y,z position is inside a room.
        /// </summary>
        /// <param name="posX">X value of the position.</param>
        /// <param name="posY">Y value of the position.</param>
        /// <param name="posZ">Z value of the position.</param>
        /// <param name="absAngle">This is absolute, between -PI and +PI.</param>
        /// <returns>True if inside.</returns>
        public static bool IsInside(float posX, float posY, float posZ, float absAngle = 0f)
        {
            // A positive room id means inside. Zero means outside, so a negative id counts as
            // neither here nor in IsOutside.
            LotLocation location = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(new Vector3(posX, posY, posZ), ref location);

            // If room ID is greater than 0, then we are inside a room
            int roomId = World.GetRoomId(lotId, location, eRoomDefinition.ExcludePlatformAndStaircase);

            return (roomId > 0);
        }

        /// <summary>
        /// Determines if a given x,y,z position is outside.
        /// </summary>
        /// <param name="posX">X value of the position.</param>
        /// <param name="posY">Y value of the position.</param>
        /// <param name="posZ">Z value of the position.</param>
        /// <param name="absAngle">This is absolute, between -PI and +PI.</param>
        /// <returns>True if outside.</returns>
        public static bool IsOutside(float posX, float posY, float posZ, float absAngle)
        {
            LotLocation location = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(new Vector3(posX, posY, posZ), ref location);

            // If room ID is 0, we are outside
            int roomId = World.GetRoomId(lotId, location, eRoomDefinition.ExcludePlatformAndStaircase);
            return (roomId == 0);
        }

        /// <summary>
        /// Determines if a given x,y,z position is outside, also on a world lot.
        /// </summary>
        /// <param name="posX">X value of the position.</param>
        /// <param name="posY">Y value of the position.</param>
        /// <param name="posZ">Z value of the position.</param>
        /// <param name="absAngle">This is absolute, between -PI and +PI.</param>
        /// <returns>True if outside.</returns>
        public static bool IsOutsideEvenOnWorldLot(float posX, float posY, float posZ, float absAngle)
        {
            LotLocation location = LotLocation.Invalid;
            // This reads the room straight from the lot location without a lot id, and treats any
            // value at or below zero as outside.
            World.GetLotLocation(new Vector3(posX, posY, posZ), ref location);

            // If room ID is less than or equal to 0, we are outside, even if on a world lot rather than a private lot
            return (location.mRoom <= 0);
        }

        /// <summary>
        /// Attempts to find a (nearby) good location for an object to be put down.
        /// </summary>
        /// <param name="obj">The object for which to find a good location.</param>
        /// <param name="fglParams">The object's FindGoodLocationParams settings.</param>
        /// <param name="pos">The found position (out parameter)</param>
        /// <param name="fwd">The found orientation (out parameter)</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool FindGoodLocation(IGameObject obj, FindGoodLocationParams fglParams, out Vector3 pos,
            out Vector3 fwd)
        {
            return World.FindGoodLocation(obj.ObjectId, fglParams, out pos, out fwd);
        }

        /// <summary>
        /// Attempts to find a location in the world where the provided object may be placed.
        /// </summary>
        /// <param name="obj">The object for which to get a position.</param>
        /// <param name="fglParams">The search parameters to use.</param>
        /// <param name="pos">[out parameter] </param>
        /// <param name="fwd">[out parameter] </param>
        /// <returns></returns>
        public static bool FindGoodLocationOnWorld(IGameObject obj, FindGoodLocationParams fglParams, out Vector3 pos, out Vector3 fwd)
        {
            // Sims are placed by their primary interaction location. The flag is added to the
            // parameters the caller passed in.
            if (obj is Sim)
            {
                fglParams.BooleanConstraints |= FindGoodLocationBooleans.UsePrimaryInteractionLocation;
            }
            return World.FindGoodLocationOnWorld(obj.ObjectId, fglParams, out pos, out fwd);
        }

        /// <summary>
        /// Attempts to get a position in the world within a custom depth range.
        /// </summary>
        /// <param name="obj">The object for which to get a position.</param>
        /// <param name="fglParams">The search parameters to use.</param>
        /// <param name="minDepth"></param>
        /// <param name="maxDepth"></param>
        /// <param name="pos">[out parameter] </param>
        /// <param name="fwd">[out parameter] </param>
        /// <returns></returns>
        public static bool FindGoodLocationOnWorldAtCustomDepth(IGameObject obj, FindGoodLocationParams fglParams, float minDepth, float maxDepth, out Vector3 pos, out Vector3 fwd)
        {
            // Depth limits take effect only with MustCareAboutSimpleDepth, so it is always added
            // here.
            fglParams.BooleanConstraints |= FindGoodLocationBooleans.MustCareAboutSimpleDepth;
            return World.FindGoodLocationOnWorldAtCustomDepth(obj.ObjectId, fglParams, null, minDepth, maxDepth, out pos, out fwd);
        }

        /// <summary>
        /// Attempts to get a position in the world within a custom depth range.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="objsToIgnore"></param>
        /// <param name="fglParams"></param>
        /// <param name="minDepth"></param>
        /// <param name="maxDepth"></param>
        /// <param name="pos"></param>
        /// <param name="fwd"></param>
        /// <returns></returns>
        public static bool FindGoodLocationOnWorldAtCustomDepth(IGameObject obj, ObjectGuid[] objsToIgnore, FindGoodLocationParams fglParams, float minDepth, float maxDepth, out Vector3 pos, out Vector3 fwd)
        {
            fglParams.BooleanConstraints |= FindGoodLocationBooleans.MustCareAboutSimpleDepth;
            return World.FindGoodLocationOnWorldAtCustomDepth(obj.ObjectId, fglParams, objsToIgnore, minDepth, maxDepth, out pos, out fwd);
        }

        /// <summary>
        /// A convenience method to attempt to put down an object at a (presumably) good location, 
        /// deleting it if none can be found.
        /// </summary>
        /// <param name="obj">The object for which to determine a location.</param>
        /// <param name="fglParams">The FindGoodLocationParams settings to use.</param>
        /// <param name="deleteOnFailure">Flag that specifies whether the object should be deleted 
        /// if a good location cannot be determined.</param>
        /// <returns>True if the object has been placed, false otherwise.</returns>
        public static bool PlaceAtGoodLocation(IGameObject obj, FindGoodLocationParams fglParams, bool deleteOnFailure = false)
        {
            Vector3 newPosition;
            Vector3 newFwd;

            // Position is set before forward. When no spot is found, the object is left where it
            // was unless deleteOnFailure is set.
            if (World.FindGoodLocation(obj.ObjectId, fglParams, out newPosition, out newFwd))
            {
                obj.SetPosition(newPosition);
                obj.SetForward(newFwd);
                return true;
            }

            if (deleteOnFailure)
            {
                obj.Destroy();
            }

            return false;
        }

        /// <summary>
        /// A convenience method to create an object at a (presumably) good position, 
        /// and delete it if none can be found.
        /// </summary>
        /// <param name="instanceName">The instanceName to use.</param>
        /// <param name="initParams">The ObjectInitParameters to use.</param>
        /// <param name="fglParams">The FindGoodLocationParams settings to use.</param>
        /// <returns>Returns the newly created object, if one can be created successfully,
        /// otherwise, null.</returns>
        public static IGameObject CreateAtGoodLocation(string instanceName, ObjectInitParameters initParams, FindGoodLocationParams fglParams)
        {
            // The object is created out of the world facing +Z, so it is never visible at a bad
            // spot before placement succeeds.
            IGameObject obj = CreateObject(instanceName, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, initParams);

            if (PlaceAtGoodLocation(obj, fglParams, true))
            {
                return obj;
            }

            // A failed placement has already destroyed the object, so null is the only result to
            // return.
            return null;
        }

        /// <summary>
        /// This static method will find the nearest surface object of a specified type to the object in the check list to the object provided.
        /// </summary>
        public static ISurface FindNearestSurfaceOfType(IGameObject fromObject, SurfaceType sType, IGameObject objectToPutDown, List<ISurface> surfaceList, bool requireAvailableChair, bool bAllowCharredObjects, float maxDistance)
        {
            float distance = 0;
            float shortestDistance = float.MaxValue;
            ISurface nearestSurface = null;

            foreach (ISurface current in surfaceList)
            {
                SurfacePair surface = current.Surface;
                if (surface.HasFreeSurfaceSlot(sType, objectToPutDown))
                {
                    if (requireAvailableChair)
                    {
                        if (!current.Surface.HasFreeSurfaceSlotWithAvailableChair(sType, objectToPutDown))
                        {
                            continue;
                        }
                    }

                    if (!bAllowCharredObjects && current.Charred)
                    {
                        continue;
                    }

                    distance = current.GetDistanceToObject(fromObject);
                    // The distance limit is inclusive: a surface exactly at maxDistance is still
                    // accepted.
                    if (distance > maxDistance)
                    {
                        continue;
                    }

                    // The comparison is strict, so when two surfaces are equally near, the first
                    // one in the list wins. An empty or fully filtered list returns null.
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        nearestSurface = current;
                    }
                }
            }
            return nearestSurface;
        }

        /// <summary>
        /// This static method will find the nearest surface object of a specified type to the object in the check list to the object provided.
        /// </summary>
        public static ISurface FindNearestSurfaceOfType(IGameObject fromObject, SurfaceType sType, IGameObject objectToPutDown, List<ISurface> surfaceList, bool requireAvailableChair)
        {
            return FindNearestSurfaceOfType(fromObject, sType, objectToPutDown, surfaceList, requireAvailableChair, true, float.MaxValue);
        }

        /// <summary>
        /// This static method will find the nearest surface object of a specified type to the object in the check list to the object provided.
        /// </summary>
        public static ISurface FindNearestSurfaceOfType(IGameObject fromObject, SurfaceType sType, IGameObject objectToPutDown, List<ISurface> surfaceList, bool requireAvailableChair, float maxDistance)
        {
            return FindNearestSurfaceOfType(fromObject, sType, objectToPutDown, surfaceList, requireAvailableChair, true, maxDistance);
        }

        /// <summary>
        /// This static method will find the nearest surface object of a specified type to the object in the check list to the object provided.
        /// </summary>
        public static ISurface FindNearestSurfaceOfType(IGameObject fromObject, SurfaceType sType, IGameObject objectToPutDown)
        {
            // This overload needs fromObject to be on a lot, because it reads that lot's surfaces.
            return FindNearestSurfaceOfType(fromObject, sType, objectToPutDown, new List<ISurface>(fromObject.LotCurrent.GetObjects<ISurface>()), false, true, float.MaxValue);
        }

        #region GetClosestObject Overloads
        /// <summary>
        /// Finds the closest object in the list of objects.
        /// </summary>
        /// <typeparam name="T">Can either by "IGameObject" or a specific sub-type.</typeparam>
        /// <param name="listOfObjects">The list of objects.</param>
        /// <param name="objectToCompareTo">The object to compare against.</param>
        public static T GetClosestObject<T>(IEnumerable<T> listOfObjects, IGameObject objectToCompareTo) where T : IGameObject
        {
            return GetClosestObject<T>(listOfObjects, objectToCompareTo, false, null);
        }

        /// <summary>
        /// Finds the closest object based on a predicate condition.
        /// </summary>
        /// <typeparam name="T">Can either by "IGameObject" or a specific sub-type.</typeparam>
        /// <param name="listOfObjects"></param>
        /// <param name="objectToCompareTo"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static T GetClosestObject<T>(IEnumerable<T> listOfObjects, IGameObject objectToCompareTo, Predicate<T> predicate) where T : IGameObject
        {
            return GetClosestObject<T>(listOfObjects, objectToCompareTo, false, predicate);
        }

        /// <summary>
        /// Finds the closest object based on a provided condition.
        /// </summary>
        /// <typeparam name="T">Can either by "IGameObject" or a specific sub-type.</typeparam>
        /// <param name="listOfObjects"></param>
        /// <param name="objectToCompareTo"></param>
        /// <param name="bAllowCharredObjects"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static T GetClosestObject<T>(IEnumerable<T> listOfObjects, IGameObject objectToCompareTo, bool bAllowCharredObjects, Predicate<T> predicate) where T : IGameObject
        {
            float distance = 0;
            float shortestDistance = float.MaxValue;
            T closestObject = default(T);

            foreach (T current in listOfObjects)
            {
                distance = current.GetDistanceToObject(objectToCompareTo);

                // The predicate and the charred test run only for objects nearer than the best so
                // far, so the predicate is not called for every element. With no match, default(T)
                // is returned.
                if (distance < shortestDistance)
                {
                    // if the predicate is valid and it passes our condition or
                    // there's no predicate delegate assigned
                    if ((null != predicate && predicate(current)) || null == predicate)
                    {
                        if (!current.Charred || bAllowCharredObjects)
                        {
                            shortestDistance = distance;
                            closestObject = current;
                        }
                    }
                }
            }
            return closestObject;
        }

        /// <summary>
        /// Finds the closest object to relativeObject on its lot.  Favors objects on the current level, as opposed to other levels.
        /// </summary>
        public static T GetClosestObject<T>(IGameObject relativeObject, bool skipObjectsInUse, bool searchAllRooms, List<T> objectsToIgnore = null, FindObjectValidityTest testMethod = null) where T : class, IGameObject
        {
            return GetClosestObject<T>(relativeObject, skipObjectsInUse, searchAllRooms, false, relativeObject.RoomId, objectsToIgnore, testMethod);
        }

        /// <summary>
        /// Finds the closest object to relativeObject on its lot.  Favors objects on the current level, as opposed to other levels.
        /// </summary>
        public static T GetClosestObject<T>(IGameObject relativeObject, bool skipObjectsInUse, bool searchAllRooms, int roomId, List<T> objectsToIgnore, FindObjectValidityTest testMethod) where T : class, IGameObject
        {
            return GetClosestObject<T>(relativeObject, skipObjectsInUse, searchAllRooms, false, roomId, objectsToIgnore, testMethod);
        }

        /// <summary>
        /// Finds the closest object to relativeObject on its lot.  Favors objects on the current level, as opposed to other levels.
        /// </summary>
        public static T GetClosestObject<T>(IGameObject relativeObject, bool skipObjectsInUse, bool searchAllRooms, bool bAllowCharredObjects, int roomId, List<T> objectsToIgnore, FindObjectValidityTest testMethod) where T : class, IGameObject
        {
            return GetClosestObject<T>(relativeObject.LotCurrent.GetObjects<T>(), relativeObject, skipObjectsInUse, searchAllRooms, bAllowCharredObjects, roomId, objectsToIgnore, testMethod);
        }

        /// <summary>
        /// Finds the closest object to relativeObject in the list.  Favors objects on the current level, as opposed to other levels.
        /// </summary>
        public static T GetClosestObject<T>(IEnumerable<T> listOfObjects, IGameObject relativeObject, bool skipObjectsInUse, bool searchAllRooms, bool bAllowCharredObjects, int roomId, List<T> objectsToIgnore, FindObjectValidityTest testMethod) where T : class, IGameObject
        {
            // our lot is gone!
            if (relativeObject.LotCurrent == null)
            {
                return null;
            }

            IEnumerable<T> matches = listOfObjects;
            T bestFit = null;
            float shortestDistance = float.MaxValue;
            float distance = 0;

            // An empty ignore list is treated as no list, which skips a Contains call per
            // candidate.
            if ((objectsToIgnore != null)
                && (objectsToIgnore.Count == 0))
            {
                objectsToIgnore = null;
            }

            foreach (T current in matches)
            {
                // Each filter in this chain is cheap and rejects before the distance is computed.
                if (!skipObjectsInUse || !current.InUse)
                {
                    if (!current.Charred || bAllowCharredObjects)
                    {
                        if (searchAllRooms || (roomId == current.RoomId))
                        {
                            // When searching all rooms, once the best fit lies in roomId,
                            // candidates from other rooms are no longer considered. Only same-room
                            // candidates can replace it, which favours the given room over nearer
                            // objects elsewhere.
                            if (!searchAllRooms || (null == bestFit) || (bestFit.RoomId != roomId) || (current.RoomId == roomId))
                            {
                                float score = 1.0f;
                                // The score starts at 1 and the test may change it. The test runs
                                // before the ignore list is checked.
                                if ((null == testMethod) || testMethod(current, ref score))
                                {
                                    if ((null == objectsToIgnore) || !objectsToIgnore.Contains(current))
                                    {
                                        distance = current.GetDistanceToObject(relativeObject);

                                        // A score of 0 pushes the distance to float.MaxValue.
                                        // Because the comparison is strict against a starting
                                        // value of MaxValue, such a candidate is never chosen.
                                        if (score == 0f)
                                        {
                                            distance = float.MaxValue;
                                        }
                                        else
                                        {
                                            // favor objects on the same level.
                                            if (current.Level != relativeObject.Level)
                                            {
                                                // Worked numbers: with the default 0.25, an object 4
                                                // units away on another level counts as 16, so a
                                                // same-level object up to 16 units away is preferred
                                                // over it.
                                                score *= kDifferentLevelScore;
                                            }

                                            distance /= score;
                                        }

                                        if (distance < shortestDistance)
                                        {
                                            shortestDistance = distance;
                                            bestFit = current;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bestFit;
        }
        #endregion

        /// <summary>
        /// Checks to see if other Sims are in range when outside, or in the same room when inside.
        /// </summary>
        /// <param name="actor">The actor checking for others nearby.</param>
        /// <param name="range">The range in which to check for other sims.</param>
        /// <returns>True if other Sims in range, false otherwise.</returns>
        public static bool AreOtherSimsNearby(Sim actor, float range)
        {
            // Outdoors, the range applies and only other Sims who are also outside count. Indoors
            // the range is ignored, and any other Sim on the lot in the same room counts.
            if (actor.IsOutside)
            {
                // fetch objects in the provided range
                foreach (Sim current in Queries.GetObjects<Sim>(actor.Position, range))
                {
                    if (current != actor && (current.IsOutside))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (Sim current in actor.LotCurrent.GetSims())
                {
                    if (actor != current && actor.RoomId == current.RoomId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool ObjectsWithinRadiusOfEachOther(GameObject obj1, GameObject obj2, float radius)
        {
            // Squared lengths avoid a square root, and the test is strict. For example, radius 2
            // requires a squared distance below 4.
            return (obj1.Position - obj2.Position).LengthSqr() < (radius * radius);
        }

        public static bool IsObjectValidForRandom(GameObject obj, bool allowItems, bool allowIFlora)
        {
            // Flora is accepted before any other check when allowIFlora is set, so items, terrain
            // and product filters do not apply to it.
            if (allowIFlora && (obj is IFlora))
            {
                return true;
            }

            // We want to exclude fences and floors (etc.) from random placement.
            BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, obj.GetResourceKey());
            if (product != null)
            {
                // Only products whose build-category flags are either zero or this one value may
                // be picked. A missing product record skips this filter.
                if ((product.BuildCategoryFlags != 0) && (product.BuildCategoryFlags != 0x80000000))
                {
                    // This is not a valid product.
                    return false;
                }
            }

            if (obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Terrain))
            {
                // exclude terrain kits
                return false;
            }

            if (obj.IsItem && !allowItems)
            {
                return false;
            }

            if (obj is PlumbBob)
            {
                // don't want plumbbobs placed
                return false;
            }

            if (obj is Sim)
            {
                return false;
            }

            return true;
        }

        public delegate float AssignWeight(GameObject obj);

        public static GameObject GetWeightedRandomObject(Lot lot, bool allowItems, bool allowIFlora, AssignWeight func)
        {
            List<WeightableObject> weights = new List<WeightableObject>();
            LotLocation newLot = LotLocation.Invalid;
            foreach (GameObject current in Queries.GetObjects<GameObject>(lot))
            {
                if (IsObjectValidForRandom(current, allowItems, allowIFlora))
                {
                    World.GetLotLocation(current.Position, ref newLot);
                    // Objects that do not resolve to a lot location are skipped.
                    if (newLot != LotLocation.Invalid)
                    {
                        float desirability = 1.0f;
                        if (func != null)
                        {
                            desirability = func(current);
                        }
                        // Only strictly positive weights enter the draw. An object weighted 0 or
                        // below can never be picked, and a lot with no such objects yields null.
                        if (desirability > 0)
                            weights.Add(new WeightableObject(current, desirability));
                    }
                }
            }

            if (weights.Count > 0)
            {
                return (RandomUtil.GetWeightedRandomObjectFromList(weights.ToArray()) as WeightableObject).Object;
            }
            else
            {
                return null;
            }
        }

        public static GameObject GetWeightedRandomDecorativeSlot(IGameObject objToPlace, Lot lot, out Slot outSlot, AssignWeight func)
        {
            // The out slot is 0 whenever null is returned.
            outSlot = (Slot)0;
            List<WeightableObject> weights = new List<WeightableObject>();

            foreach (GameObject current in Queries.GetObjects<GameObject>(lot))
            {
                if (IsObjectValidForRandom(current, false, false))
                {
                    LotLocation newLot = LotLocation.Invalid;
                    World.GetLotLocation(current.Position, ref newLot);

                    if (newLot != LotLocation.Invalid)
                    {
                        Slot[] containmentSlots = current.GetContainmentSlots();
                        if (containmentSlots != null)
                        {
                            float desirability = 1.0f;
                            if (func != null)
                            {
                                desirability = func(current);
                            }

                            if (desirability > 0)
                            {
                                // One entry is added per slot that accepts objToPlace, each
                                // carrying the full weight of its object. An object with three
                                // usable slots is therefore three times as likely to be drawn as
                                // one with a single slot.
                                foreach (Slot slot in containmentSlots)
                                {
                                    if (Slots.CanAttachToSlot(objToPlace.ObjectId, current.ObjectId, (uint)slot, true) == TransformParentingReturnCode.Success)
                                    {
                                        weights.Add(new WeightableObject(current, slot, desirability));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (weights.Count > 0)
            {
                WeightableObject newObjectAndSlot = RandomUtil.GetWeightedRandomObjectFromList(weights.ToArray()) as WeightableObject;
                outSlot = newObjectAndSlot.Slot;
                return newObjectAndSlot.Object;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the tuning data stored in the world for the object into its tunable properties.
        /// </summary>
        public static void PopulateWorldBuilderTunables(GameObject o)
        {
            TunablePropertiesCollection tunables = new TunablePropertiesCollection();
            // Tuning data is read only for types that declare tunable properties, and missing data
            // leaves the object unchanged.
            if (TunablePropertiesCollection.HasTunableProperties(o.GetType()))
            {
                byte[] data = World.GetGameObjTuningData(o.ObjectId.Value);
                if (data != null)
                {
                    tunables.UnpackObject(o, data);
                }
            }
        }

        /// <summary>
        /// Stores the tunable properties of the object as its tuning data in the world.
        /// </summary>
        public static void SaveWorldBuilderTunables(GameObject o)
        {
            // A null object is ignored so callers can pass lookups straight through.
            if (o == null)
            {
                return;
            }

            if (TunablePropertiesCollection.HasTunableProperties(o.GetType()))
            {
                TunablePropertiesCollection tunables = new TunablePropertiesCollection(o.GetType());
                byte[] data = tunables.PackObject(o);
                World.SetGameObjTuningData(o.ObjectId, data);
            }
        }

        /// <summary>
        /// Creates an invisible jig out of world from the given mediator instance.
        /// </summary>
        public static IGameObject CreateJigFromObject(string medatorName)
        {
            // A jig is always created out of the world with the Jig script class, then made fully
            // transparent so it can be placed without being seen.
            IGameObject jig = CreateObjectOutOfWorld(medatorName, Jig.ScriptClass, null);
            jig.SetOpacity(0f, 0f);
            return jig;
        }

        /// <summary>
        /// Creates an invisible jig out of world using the resource key of the given object.
        /// </summary>
        public static IGameObject CreateJigFromObject(IGameObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            IGameObject jig = CreateObjectOutOfWorld(obj.GetResourceKey(), Jig.ScriptClass, null);
            jig.SetOpacity(0f, 0f);
            return jig;
        }

        /// <summary>
        /// Tries to place the object at a random position on the lot.
        /// </summary>
        public static bool PlaceObjectOnLot(IGameObject obj, Lot lot, RandomObjectPlacementParams ropParams)
        {
            if (obj != null && lot != null)
            {
                // The forward direction is randomized once, before all tries, so every try uses
                // the same heading.
                obj.SetForward(RandomUtil.GetRandomDirXZ());
                for (int i = 0; i < ropParams.MaxTries; i++)
                {
                    Vector3 randomPosition = lot.GetRandomPosition(ropParams.InsideValid, ropParams.OutsideValid, ropParams.ValidTypes, ropParams.ValidFloors);
                    if (randomPosition != Vector3.Invalid)
                    {
                        // The caller's FindGoodLocationParams keeps the last start position tried.
                        // With MaxTries at 0 nothing is tried and false is returned.
                        ropParams.FglParams.StartPosition = randomPosition;
                        if (PlaceAtGoodLocation(obj, ropParams.FglParams, false))
                        {
                            return true;
                        }
                    }

                    if (ropParams.Yield)
                    {
                        Simulator.Sleep(0);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to place the object at a random position on the lot within a square around the initial position.
        /// </summary>
        public static bool PlaceObjectOnLot(IGameObject obj, Lot lot, RandomObjectPlacementParams ropParams, Vector3 initialPos, float squareSize)
        {
            if (obj != null && lot != null)
            {
                obj.SetForward(RandomUtil.GetRandomDirXZ());
                for (int i = 0; i < ropParams.MaxTries; i++)
                {
                    Vector3 randomPosition = lot.GetRandomPosition(ropParams.InsideValid, ropParams.OutsideValid, ropParams.ValidTypes, initialPos, squareSize, ropParams.ValidFloors);
                    if (randomPosition != Vector3.Invalid)
                    {
                        ropParams.FglParams.StartPosition = randomPosition;
                        if (PlaceAtGoodLocation(obj, ropParams.FglParams, false))
                        {
                            return true;
                        }
                    }

                    if (ropParams.Yield)
                    {
                        Simulator.Sleep(0);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates an object and tries to place it at a random position on the lot.  If placement fails, the object is either
        /// destroyed or left out of world.
        /// </summary>
        public static IGameObject CreateObjectOnLot(string instanceName, ProductVersion product, ObjectInitParameters initParams, Lot lot, RandomObjectPlacementParams ropParams, bool deleteOnFailedPlacement)
        {
            IGameObject obj = CreateObject(instanceName, product, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, initParams);
            if (PlaceObjectOnLot(obj, lot, ropParams))
            {
                return obj;
            }

            if (deleteOnFailedPlacement)
            {
                obj.Destroy();
                return null;
            }

            // A kept object whose placement failed is taken out of the world, and its position is
            // reset to zero.
            obj.RemoveFromWorld();
            obj.SetPosition(Vector3.Zero);
            return obj;
        }

        /// <summary>
        /// Returns the first door that the route passes through, or null if there is none.
        /// </summary>
        public static Door GetFirstDoorOfRoute(Route route)
        {
            if (route == null)
            {
                return null;
            }

            const int DoorPathType = 0x50660D52;

            Door door = null;
            // A door-type path whose object is not a Door does not stop the search; later paths
            // are still checked.
            for (uint i = 0; i < route.GetNumPaths(); i++)
            {
                PathData pathData = route.GetPathData(i);
                if ((int)pathData.PathType == DoorPathType)
                {
                    door = GameObject.GetObject(pathData.ObjectId) as Door;
                    if (door != null)
                    {
                        break;
                    }
                }
            }

            return door;
        }

        /// <summary>
        /// Invokes a parameterless instance method of the target by name.
        /// </summary>
        public static void InvokeMethod<T>(T target, string methodName)
        {
            // For value types T this check never fires.
            if (target == null)
            {
                throw new ArgumentException("target cannot be null", "target");
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("methodName cannot be null or empty", "methodName");
            }

            // The lookup uses the static type T, not the runtime type, so a method declared only
            // on a subclass is not found. Name matching ignores case, and the empty type array
            // selects the parameterless overload.
            MethodInfo method = typeof(T).GetMethod(methodName, NormalBindingFlags, null, ZeroLengthTypeArray, null);
            if (method == null)
            {
                throw new ArgumentException("instance method not found: " + typeof(T) + "." + methodName + "()");
            }

            method.Invoke(target, null);
        }

        /// <summary>
        /// Samples the terrain around the position and returns true if the height differs noticeably.
        /// </summary>
        public static bool IsPointOnHill(Vector3 pos)
        {
            float offset = 0.1f;
            float tolerance = 0.05f;

            // Three samples are taken 0.1 from the point in a triangle, and any pair differing by
            // more than 0.05 counts as a hill. For example, a slope of 0.25 along X gives exactly
            // 0.05 between the first two samples, which is not a hill because the test is strict.
            Vector3 first = new Vector3(pos.x + offset, 0f, pos.z);
            first.y = World.GetTerrainHeight(first.x, first.z);

            Vector3 second = new Vector3(pos.x - offset, 0f, pos.z + offset);
            second.y = World.GetTerrainHeight(second.x, second.z);

            Vector3 third = new Vector3(pos.x - offset, 0f, pos.z - offset);
            third.y = World.GetTerrainHeight(third.x, third.z);

            if (Math.Abs(first.y - second.y) > tolerance)
            {
                return true;
            }

            if (Math.Abs(second.y - third.y) > tolerance)
            {
                return true;
            }

            if (Math.Abs(third.y - first.y) > tolerance)
            {
                return true;
            }

            return false;
        }

        public static Directions GetOppositeDirection(Directions direction)
        {
            switch (direction)
            {
                case Directions.North:
                    return Directions.South;
                case Directions.Northeast:
                    return Directions.Southwest;
                case Directions.East:
                    return Directions.West;
                case Directions.Southeast:
                    return Directions.Northwest;
                case Directions.South:
                    return Directions.North;
                case Directions.Southwest:
                    return Directions.Northeast;
                case Directions.West:
                    return Directions.East;
                case Directions.Northwest:
                    return Directions.Southeast;
                default:
                    // Values other than the eight compass directions map to Invalid.
                    return Directions.Invalid;
            }
        }

        class WeightableObject : IWeightable, IComparable<WeightableObject>
        {
            GameObject mObject;
            Slot mSlot;
            float mWeight;

            public GameObject Object
            {
                get { return mObject; }
            }

            public Slot Slot
            {
                get { return mSlot; }
            }

            public float Weight
            {
                get { return mWeight; }
            }

            /// <summary>
            /// Entries built without a slot keep the default slot value.
            /// </summary>
            public WeightableObject(Sims3.Gameplay.Abstracts.GameObject newObject, float desirability)
            {
                mObject = newObject;
                mWeight = desirability;
            }

            public WeightableObject(Sims3.Gameplay.Abstracts.GameObject newObject, Slot slot, float desirability)
            {
                mObject = newObject;
                mWeight = desirability;
                mSlot = slot;
            }

            public int CompareTo(WeightableObject other)
            {
                // Ordering is by weight alone, so two entries of equal weight compare equal even
                // when they hold different objects or slots.
                float diff = Weight - other.Weight;
                if (diff > 0)
                {
                    return 1;
                }
                else if (diff < 0)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Used by <see cref="FindGoodLocationNearby"/> to perform different sets of searches.
        /// </summary>
        [Flags]
        public enum FindGoodLocationStrategies : int
        {
            SamePosition = 1 << 0,
            SameRoom = 1 << 1,
            AdjacentRooms = 1 << 2,
            Indoors = 1 << 3,
            SameLot = 1 << 4,
            Anywhere = 1 << 5,
            Outdoors = 1 << 6,
            All = SamePosition | SameRoom | AdjacentRooms | Indoors | SameLot | Anywhere | Outdoors
        }

        /// <summary>
        /// Callback that decides whether a candidate object is acceptable and may scale its score.  The distance to a
        /// candidate is divided by its score; a score of 0 rules the candidate out.
        /// </summary>
        public delegate bool FindObjectValidityTest(IGameObject candidate, ref float score);
    }
}
