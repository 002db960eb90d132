/*
 * Delegate listener for photo events that filters on photo subject and on which sims the photo
 * shows before calling its delegate.
 */
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.EventSystem
{
    public class PhotoListener : DelegateListener
    {
        #region Members

        string mPhotoSubject;
        ulong mSourceSimDescriptionID;
        ulong mTargetSimDescriptionID;

        #endregion

        #region Constructors

        private PhotoListener()
        { }

        public PhotoListener(EventTypeId id,ProcessEventDelegate d, ScriptObject s, GameObject target, string photoSubject, ulong sourceSimDescriptionID, ulong targetSimDescriptionID)
            : base(id, d, s, target)
        {
            mPhotoSubject = photoSubject;
            mSourceSimDescriptionID = sourceSimDescriptionID;
            mTargetSimDescriptionID = targetSimDescriptionID;
        }

        #endregion

        #region EventListener override

        public override ListenerAction ProcessEvent(Event e)
        {

            PhotoEvent PhotoEvt = e as PhotoEvent;

            if (PhotoEvt != null)
            {
                // A null or empty subject and a zero sim id each act as wildcards. With subject
                // null, source 5 and target 0, any photo for which IsPhotoOfSim(5) holds fires.
                // Both ids use the same IsPhotoOfSim test, so neither is tied to a role in the
                // photo. Non-photo events keep the listener.
                bool subjectMatch = (string.IsNullOrEmpty(mPhotoSubject) || PhotoEvt.Photo.Subject == mPhotoSubject);
                bool sourceMatch = (mSourceSimDescriptionID == 0) || (PhotoEvt.Photo.IsPhotoOfSim(mSourceSimDescriptionID));
                bool targetMatch = (mTargetSimDescriptionID == 0) || (PhotoEvt.Photo.IsPhotoOfSim(mTargetSimDescriptionID));
                if (subjectMatch && sourceMatch && targetMatch)
                {
                    return mProcessEvent(e);
                }
            }

            return ListenerAction.Keep;
        }

        public override string ToString()
        {

            // Adds the subject to the base description; a null subject appends nothing after the
            // label.
            return base.ToString() + " with photo subject " + mPhotoSubject;

        }

        #endregion


    }
}
