using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.PetSystems.PetReactions;
using Sims3.SimIFace.CustomContent;


namespace Sims3.Gameplay.Objects
{
    public class FlamingBag : GameObject
    {
        private static readonly string sLocalizationKey =
            typeof(FlamingBag).Namespace.Substring("Sims3.".Length).Replace('.', '/') + "/" + typeof(FlamingBag).Name;
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        #region General Constructors/Destructors
        public FlamingBag()
        {
            
        }
        #endregion

        #region GameObject Overrides
        public override void Dispose()
        {
            RemoveAlarm(mFlamingBagAlarm);
            TurnOffFire();
            TurnOffBroadcaster();
            base.Dispose();
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            return false;
        }
        #endregion

        #region General Tuning
        /// <summary>
        /// Broadcaster for reacting to a Sim who is lighting the bag on fire.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for reacting to a Sim who is lighting the bag on fire.")]
        static ReactionBroadcasterParams kFlamingBagReactionBroadcasterParams = new ReactionBroadcasterParams();

        /// <summary>
        /// The number of Sim minutes the flaming bag will stay in world before destroying itself.  This time
        /// starts, after the bag is on fire and the Prankster starts 'giggling'.  This is meant as a last resort
        /// because the bag should be destroyed after the Prankee stomps on it.
        /// </summary>
        [Tunable, TunableComment("The number of Sim minutes the flaming bag will stay in world before destroying itself.  This time " + 
        "starts, after the bag is on fire and the Prankster starts 'giggling'.  This is meant as a last resort because the " +
        "bag should be destroyed after the Prankee stomps on it.")]
        static int kFlamingBagDuration = 30;

        /// <summary>
        /// The chance a rebellious Sim will get caught when a Sim enters the broadcaster (it always 
        /// happens for other Sims).
        /// </summary>
        [Tunable, TunableComment("The chance a rebellious Sim will get caught when a Sim enters the broadcaster (it always " +
        "happens for other Sims).")]
        static int kFlamingBagRebelliousCaughtChance = 30;
        #endregion


        #region Reaction Broadcasting
        ReactionBroadcaster mReactionBroadcaster;
        
        public void TurnOnBroadcaster()
        {
            if (mReactionBroadcaster == null)
            {
                mReactionBroadcaster = new ReactionBroadcaster(this, kFlamingBagReactionBroadcasterParams, OnEnterCallback);
            }
        }

        private void OnEnterCallback(Sim s, ReactionBroadcaster rb)
        {
            // Do not auto seek out and scold the Prankster.
            if (s == Prankster) return;

            if (s.IsPet)
            {
                s.InteractionQueue.Add(ReactNeutralPet.Singleton.CreateInstance(rb.BroadcastingObject, s,
                    new InteractionPriority(InteractionPriorityLevel.High), true, false));
            }
            else if (!Prankster.HasTrait(TraitNames.Rebellious) || ((Prankster.HasTrait(TraitNames.Rebellious) && RandomUtil.RandomChance(kFlamingBagRebelliousCaughtChance))))
            {
                Sim.ForceSocial(s, Prankster, "Yell At", InteractionPriorityLevel.High, false, false, false);

                // Sims who aren't friends with the Prankster call the police.
                Relationship r = Relationship.Get(s, Prankster, false);
                if (r == null || r.AreFriendsOrRomantic() == false)
                {
                    Police policeInstance = Services.Police.Instance;
                    if (policeInstance != null)
                    {
                        policeInstance.MakeServiceRequest(Prankster.LotCurrent, true, Prankster.ObjectId, true);
                    }
                }
            }
        }

        public void TurnOffBroadcaster()
        {
            if (mReactionBroadcaster != null)
            {
                mReactionBroadcaster.Dispose();
                mReactionBroadcaster = null;
            }
        }
        #endregion

        #region Fire Management
        VisualEffect mFireEffect;

        public void TurnOnFire()
        {
            if (mFireEffect == null)
            {
                mFireEffect = VisualEffect.Create("ep4prankpoopfire");

                mFireEffect.ParentTo(this, (Slot)(0x318A282C));

                mFireEffect.Start();
            }
        }

        public void TurnOffFire()
        {
            if (mFireEffect != null)
            {
                mFireEffect.Stop();

                mFireEffect.Dispose();
                mFireEffect = null;
            }
        }
        #endregion

        #region General Flaming Bag Management
        public Sim Prankster = null;

        public void StopFlamingBag()
        {
            TurnOffFire();
            TurnOffBroadcaster();

            FadeOut(false, true);
        }
        #endregion

        #region Flaming Bag Alarm
        AlarmHandle mFlamingBagAlarm = AlarmHandle.kInvalidHandle;

        public void StartFlamingBagAlarm()
        {
            mFlamingBagAlarm = AddAlarm(kFlamingBagDuration, TimeUnit.Minutes, FlamingBagAlarmCallback, "Flaming Bag Alarm", AlarmType.AlwaysPersisted);
        }

        private void FlamingBagAlarmCallback()
        {
            // Only stop the bag once no Sim is using it or routing to it; otherwise try again later.
            if (((UseCount == 0) && ((RoutingReferenceList == null) || (RoutingReferenceList.Count == 0))))
            {
                StopFlamingBag();
            }
            else
            {
                StartFlamingBagAlarm();
            }
        }
        #endregion
    }
}
