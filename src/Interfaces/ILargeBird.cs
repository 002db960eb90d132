using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface ILargeBird : IBird, IImplementsGameObjectRelationship, IGameObject, IScriptObject
    {
        /// <summary>
        /// Flying state and gender are read by shared bird logic.
        /// </summary>
        bool IsFlying
        {
            get;
        }

        CASAgeGenderFlags Gender
        {
            get;
        }

        void HeardDoorbell();

        /// <summary>
        /// Common availability test shared by bird interactions.
        /// </summary>
        bool SharedBirdTest();

        /// <summary>
        /// Needed to listen to the SpeechEvent to get the new interactions when a bird speaks.
        /// </summary>
        void SpeechEventHandler(StateMachineClient sender, IEvent evt);
    }
}
