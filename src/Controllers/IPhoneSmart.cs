/*
 * Smartphone contract layered on IPhoneCell. It adds a broken flag, a hand-held object, unlockable
 * skins, phone videos, a resume upload, self-portrait photo posing, and texting and interaction
 * effect names. It also lets sims study from the object through ICanStudyFromObject. The enums
 * below supply the skin, video and photo kinds that these members use.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Controllers
{
    using System.Collections;
    using Sims3.Gameplay.Academics;
    using Sims3.Gameplay.Interfaces;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CustomContent;

    public interface IPhoneSmart : IPhoneCell, IPhone, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICanStudyFromObject
    {
        bool IsBroken { get; set; }
        int PhotoPoseIndex { get; set; }
        SmartphoneSelfPortraitPhotoTypes PhotoType { get; set; }

        /// <summary>
        /// CreateHandObject returns the object it makes, while RemoveHandObject takes no argument,
        /// so implementers must keep track of what they created.
        /// </summary>
        Interfaces.IGameObject CreateHandObject();

        void RemoveHandObject();
        /// <summary>
        /// Unlocking and selecting a skin are separate calls, and both take a PhoneSkins value.
        /// </summary>
        void UnlockPhoneSkin(PhoneSkins skin);
        void SetPhoneSkin(PhoneSkins skin);
        PhoneSkins GetPhoneSkin();
        void OverrideRandomVideo(bool flag);
        void SetPhoneVideoType(PhoneVideoTypes videoType);
        /// <summary>
        /// bLoop selects whether the video repeats; the call returns a uint.
        /// </summary>
        uint PlayPhoneVideo(bool bLoop);
        void StopPhoneVideo();
        PhoneVideoTypes GetPhoneVideoType();
        void PushUploadResumeInteraction(Sim actor);
        void MakeSelfPhoto(Sim actor, Sim otherSim);

        /// <summary>
        /// handSet is passed by ref, so the method can hand a handset object back to the caller.
        /// </summary>
        void StartUsingSmartPhone(Sim Actor, ref IGameObject handSet, InteractionInstance smartPhoneInteraction);

        InteractionDefinition StreamVideoInteraction { get; }

        void SetPosesForSolo(Hashtable poses, SimDescription sim1);
        void SetPosesForCouple(Hashtable poses, SimDescription sim1, SimDescription sim2);
        void SetBackdrop();
        int GetPoseIndexForPoseType();
        void ResetPhotoData();
        /// <summary>
        /// Returns up to two pose names through ref parameters rather than through a return value.
        /// </summary>
        void GetPoseName(int index, bool jazzState, ref string pose1, ref string pose2);
        bool CanSimTakeSmartPhonePhoto(Sim owner);
        void TakeSmartPhonePhoto(Sim owner);
        string GetTextingEffect();
        string GetInteractionEffect();
    }

    /// <summary>
    /// Invalid is -1, so SkinDefault gets 0, the enum default.
    /// </summary>
    public enum PhoneSkins
    {
        Invalid = -1,
        SkinDefault,
        FrostyWhite,
        CherryRed,
        SkyBlue,
        JungleGreen,
        CuteKittyPink,
        Zebra,
        GoldenBling,
        PlumbBob,
        Gnome,
        LaserShow,
        SpaceOpera,
        Dragon,
        UnderWater,
        Mahogany,
        Rebel
    }

    /// <summary>
    /// NumVideoTypes follows the three real types, so its value, 3, equals their count.
    /// </summary>
    public enum PhoneVideoTypes
    {
        Invalid = -1,
        Funny,
        Gross,
        Cute,
        NumVideoTypes
    }

    /// <summary>
    /// Invalid is 0, the default, and the photo kinds are numbered from 1.
    /// </summary>
    public enum SmartphoneSelfPortraitPhotoTypes
    {
        Invalid,
        Solo,
        NormalDuo,
        Romantic,
        FailSolo,
        FailDuo,
        Awkward,
        Surprise
    }
}
