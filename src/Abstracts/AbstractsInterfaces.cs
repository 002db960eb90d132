using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Abstracts
{
    [Persistable()]
    public interface IGlobuleLight : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        LightGameObject.GlobuleColor CurrentGlobuleColor { get; }

        void UpdateGlobuleColor(LightGameObject.GlobuleColor color);
        int CustomGlobuleColorRed { get; set; }
        int CustomGlobuleColorGreen { get; set; }
        int CustomGlobuleColorBlue { get; set; }
    }

    public interface IHologrphicPlantController : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        LightGameObject.LightColor LightColor { get; set; }
        void SetUserControl(bool userControl);
        bool CurrentlyBeingControlled();
        void DisplayHoloPlant(bool turnOn, bool setUserControlled);
    }

    public delegate ObjectGuid CreateObjectCallback(object customData, ref Simulator.ObjectInitParameters initData, Quality quality);

    [Persistable()]
    public interface ILight : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        LightGameObject.LightColor Color { get; set; }
        float CustomColorRed { get; set; }
        float CustomColorGreen { get; set; }
        float CustomColorBlue { get; set; }
        bool IsBlackLight { get; }
        bool ICanUpdateOtherLights { get; }

        String LightLocalizeString(string name, params object[] parameters);
    }
    
    [Persistable()]
    public interface IPlaceableObject : IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, Interfaces.IObjectUI, IExportableContent
    {
        bool CanBeStowedInWorld { get; }
        bool BeingPlaced { get; set; }
        bool Placed { get; set; }
        bool CanBePutInInventory { get; }
        bool CanBePlacedOnOtherResidentialLots { get; }

        void PostPlacedBehavior(Sim actor);
    }

    /// <summary>
    /// A fallen rock that can be collected; it remembers the household that discovered it.
    /// </summary>
    public interface IFallenRock : MapTags.ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        void RockCollected();
        Household DiscoveringHousehold { get; }
    }

    /// <summary>
    /// This interface allows us to create Restaurant interactions which take holes that derive
    /// from different base classes into account.
    /// </summary>
    [Persistable]
    public interface IRestaurantInteraction : RabbitHole.IRabbitHoleFollowers
    {
        bool DoneEating
        {
            get;
        }

        bool IsFree
        {
            get;
            set;
        }
    }

    /// <summary>
    /// An object that spawns unique objects and is told when one of them is claimed or destroyed.
    /// </summary>
    [Persistable()]
    public interface IUniqueObjectSpawner : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        void OnClaimed(UniqueObject obj);
        void OnDestroyed(UniqueObject obj);
    }


    /// <summary>
    /// There are times when we want to go through each one of our ISequencedGameObjects, because
    /// their transitions need to be updated in some combination of ways.  Rather than
    /// implement these on every single sequenced object derrived directly or indirectly out of ISequencedGameObject,
    /// we just implement this method on the object layer, and SequencedCoordinator takes objects of this
    /// form.
    /// </summary>
    [Persistable()]
    public interface ISequencedGameObject
    {
        void OnSequenceComplete();

        void OnSequenceEnter();

        void OnSequenceLeave();

        void OnSequenceStart();

    }
    
    /// <summary>
    /// This represents all user-controllable lights, in other words, lights that a normal sim could turn off or on.
    /// Since this is so behavior-specific, we've enforced this contract to get some sanity, since it's much easier
    /// to ensure that classes have certain methods this way.  Any light that the user can affect should go in here
    /// since it allows us to implement management features easily by relying on this with the various participant
    /// parties, such as the AutoLights component.
    /// </summary>
    [Persistable()]
    public interface IUserControlledLight : ILight, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Return true if the light is currently on, false otherwise.
        /// </summary>
        /// <returns>true if the light is on, false otherwise</returns>
        bool IsLightOn();

        /// <summary>
        /// If a Sim has turned off lights in this room, we can't turn them back on...
        /// </summary>
        bool CurrentlyBeingControlled();

        /// <summary>
        /// Either turn on or off this light.
        /// </summary>
        /// <param name="turnOn">Either turn on or off.</param>
        void SwitchLight(bool turnOn, bool setUserControlled);

        /// <summary>
        /// Turns all lights in a room on or off.
        /// </summary>
        void SwitchLightsInRoom(bool turnOn, bool setUserControlled);

        /// <summary>
        /// Turns all lights in a house on or off.
        /// </summary>
        void SwitchLightsInHouse(bool turnOn, bool setUserControlled);

        /// <summary>
        /// Manages which lights that are permitted to be on.
        /// </summary>
        void SetAutoLights(LightGameObject.LightsToChange lightsToSet);
    }
}


namespace Sims3.Gameplay.Abstracts
{
    public delegate void ProcessObjectCallback(object customData, IGameObject item);
}
