/*
 * Drives a preview object's animation through the "cas" state machine. Callers store age and
 * species with the setters, then call SetIdle. SetIdle acquires the state machine client on first
 * use, maps the stored species flag to a Species value, and passes that and the age derived from
 * the age flags as parameters. It then requests the standing state at once. The client is kept in
 * a field, so later SetIdle calls only update parameters and re-request the state.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.CAS
{
    public class CASGeneticsPreviewSim : GameObject
    {
        public CASGeneticsPreviewSim()
        {
        }

        public void SetAge(CASAgeGenderFlags age)
        {
            mSimAge = age;
        }


        public void SetSpecies(CASAgeGenderFlags species)
        {
            mSimSpecies = species;
        }

        /// <summary>
        /// Acquiring the client, adding interests, binding the actor and entering "standing" happen
        /// only while smc is null; every later call reuses that client.
        /// </summary>
        public void SetIdle()
        {
            if (smc == null)
            {
                smc = StateMachineClient.Acquire(Proxy.ObjectId, "cas");
                smc.AddInterest<TraitNames>();
                smc.AddInterest<BuffNames>();
                smc.AddInterest<MoodFlavor>();
                smc.SetActor("x", this);
                smc.EnterState("x", "standing");
            }

            Species sim = Species.Human;
            // A flag that matches none of the cases falls to Human. For example, mSimSpecies = Cat
            // gives Species.Cat, and a combined or unlisted flag gives Species.Human.
            switch (mSimSpecies)
            {
                case CASAgeGenderFlags.Horse:
                    sim = Species.Horse;
                    break;
                case CASAgeGenderFlags.Dog:
                    sim = Species.Dog;
                    break;
                case CASAgeGenderFlags.Cat:
                    sim = Species.Cat;
                    break;
                case CASAgeGenderFlags.LittleDog:
                    sim = Species.LittleDog;
                    break;
                case CASAgeGenderFlags.Deer:
                    sim = Species.Deer;
                    break;
                case CASAgeGenderFlags.Raccoon:
                    sim = Species.Raccoon;
                    break;
                case CASAgeGenderFlags.Human:
                default:
                    sim = Species.Human;
                    break;
            }
            smc.SetParameter("x:Species", sim);
            smc.SetParameter("x:age", CASLogic.AgeFromFlags(mSimAge));
            smc.RequestState(false, "x", "standing", DriverRequestFlags.Immediate);
        }

        CASAgeGenderFlags mSimAge;
        CASAgeGenderFlags mSimSpecies;

        StateMachineClient smc;
    }
}
