/*
 * Lets a non-sim game object answer the IMiniSimDescription and INameProxy interfaces wherever a
 * sim description is expected. Nearly every answer is a constant describing an adult with no
 * traits, household, partner, occult type or species flag set. Only gender, names, thumbnail,
 * picking and home world consult the wrapped object or the game. Subclasses supply the object
 * through the constructor and may override Gender.
 */
using System;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public abstract class GameObjectDescription : IMiniSimDescription, INameProxy
    {
        /// <summary>
        /// Protected so subclasses and load hooks such as CarDescription's can set it; every member
        /// that reads it expects it to be non-null.
        /// </summary>
        protected IGameObject mGameObject;

        public IGameObject GameObject
        {
            get { return mGameObject; }
        }

        /// <summary>
        /// Leaves mGameObject null until something assigns it.
        /// </summary>
        protected GameObjectDescription()
        { }

        public GameObjectDescription(IGameObject gameObject)
        {
            mGameObject = gameObject;
        }

        /// <summary>
        /// Derived from object id parity: an id value of 10 gives Male and 7 gives Female. It is
        /// virtual, and BirdDescription overrides it.
        /// </summary>
        public virtual CASAgeGenderFlags Gender
        {
            get { return (((mGameObject as IScriptObject).ObjectId.mValue % 2) == 0) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female; }
        }

        /// <summary>
        /// IsMale and IsFemale both go through the virtual Gender, so an override changes them too.
        /// </summary>
        public bool IsMale
        {
            get { return Gender == CASAgeGenderFlags.Male; }
        }

        public bool IsFemale
        {
            get { return Gender == CASAgeGenderFlags.Female; }
        }

        /// <summary>
        /// Always 0; the object has no sim description id of its own.
        /// </summary>
        public ulong SimDescriptionId
        {
            get { return 0; }
        }

        /// <summary>
        /// Fixed at Adult. The age flags below agree: every "OrBelow" check up to teen is false,
        /// and AdultOrBelow plus every "OrAbove" check is true.
        /// </summary>
        public CASAgeGenderFlags Age
        {
            get { return CASAgeGenderFlags.Adult; }
        }

        /// <summary>
        /// Returns the whole SpeciesFilter mask, while every species check below, IsHuman included,
        /// returns false.
        /// </summary>
        public CASAgeGenderFlags Species
        {
            get { return CASAgeGenderFlags.SpeciesFilter; }
        }

        public bool Baby
        {
            get { return false; }
        }

        public bool Child
        {
            get { return false; }
        }

        public bool Teen
        {
            get { return false; }
        }

        public bool ToddlerOrBelow
        {
            get { return false; }
        }

        public bool ChildOrBelow
        {
            get { return false; }
        }

        public bool TeenOrBelow
        {
            get { return false; }
        }

        public bool AdultOrBelow
        {
            get { return true; }
        }

        public bool ChildOrAbove
        {
            get { return true; }
        }

        public bool TeenOrAbove
        {
            get { return true; }
        }

        public bool YoungAdultOrAbove
        {
            get { return true; }
        }

        public bool IsPregnant
        {
            get { return false; }
        }

        public bool IsMummy
        {
            get { return false; }
        }

        public float YearsSinceLastAgeTransition
        {
            get { return 0; }
        }

        /// <summary>
        /// Follows whichever world is current at the time of the call rather than a stored value.
        /// </summary>
        public WorldName HomeWorld
        {
            get { return GameUtils.GetCurrentWorld(); }
        }

        public ulong LotHomeId
        {
            get { return 0; }
        }

        public bool IsDead
        {
            get { return false; }
        }

        public bool IsContactable
        {
            get { return false; }
        }

        public bool IsPlayableGhost
        {
            get { return false; }
        }

        public bool IsMarried
        {
            get { return false; }
        }

        public bool IsServicePerson
        {
            get { return false; }
        }

        public bool IsCelebrity
        {
            get { return false; }
        }

        public uint CelebrityLevel
        {
            get { return 0; }
        }

        public bool IsFrankenstein
        {
            get { return false; }
        }

        public bool IsVampire
        {
            get { return false; }
        }

        public bool IsUnicorn
        {
            get { return false; }
        }

        public bool IsGenie
        {
            get { return false; }
        }

        public bool IsWerewolf
        {
            get { return false; }
        }

        public bool IsWitch
        {
            get { return false; }
        }

        public bool IsFairy
        {
            get { return false; }
        }

        public bool IsAlien
        {
            get { return false; }
        }

        public bool IsMermaid
        {
            get { return false; }
        }

        public bool IsEP11Bot
        {
            get { return false; }
        }

        public bool IsRobot
        {
            get { return false; }
        }

        public bool IsHuman
        {
            get { return false; }
        }

        public bool IsPet
        {
            get { return false; }
        }

        public bool IsStray
        {
            get { return false; }
        }

        public bool IsHorse
        {
            get { return false; }
        }

        public bool IsCat
        {
            get { return false; }
        }

        public bool IsFullSizeDog
        {
            get { return false; }
        }

        public bool IsLittleDog
        {
            get { return false; }
        }

        public bool IsADogSpecies
        {
            get { return false; }
        }

        public bool IsPuppy
        {
            get { return false; }
        }

        public bool IsKitten
        {
            get { return false; }
        }

        public bool IsFoal
        {
            get { return false; }
        }

        /// <summary>
        /// The getter always yields null, and the setter discards whatever is assigned.
        /// </summary>
        public IGenealogy CASGenealogy
        {
            get { return null; }
            set { }
        }

        public ulong PartnerId
        {
            get { return 0; }
        }

        public bool HasTrait(ulong guid)
        {
            return false;
        }

        public bool HasConflictingTrait(ulong guid)
        {
            return false;
        }

        public int CountVisibleTraits()
        {
            return 0;
        }

        /// <summary>
        /// Size and index are ignored; the result is always the object's own thumbnail key.
        /// </summary>
        public ThumbnailKey GetThumbnailKey(ThumbnailSize size, int thumbIndex)
        {
            return mGameObject.GetThumbnailKey();
        }

        public bool HasSameHomeLot(IMiniSimDescription desc)
        {
            return false;
        }

        public bool IsMemberOfMyHousehold(IMiniSimDescription desc)
        {
            return false;
        }

        public IMiniRelationship GetMiniRelationship(IMiniSimDescription otherSim)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Picking the entry from a panel is forwarded to the wrapped object's OnPick.
        /// </summary>
        public void OnPickFromPanel(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            mGameObject.OnPick(eventArgs, gameObjectHit);
        }

        public ThumbnailKey GetDeceasedThumbnailKey(ThumbnailSize size, int thumbIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// FirstName and FullName both return the object's localized name, and LastName is empty,
        /// so displays show a single name.
        /// </summary>
        public string FirstName
        {
            get { return mGameObject.GetLocalizedName(); }
        }

        public string LastName
        {
            get { return ""; }
        }

        public string FullName
        {
            get { return mGameObject.GetLocalizedName(); }
        }
    }
}
