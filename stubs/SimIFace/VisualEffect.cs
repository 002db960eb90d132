// Stand-in for the engine's VisualEffect: a named effect the engine would render. It is a script object with an id, and
// keeps what it was told (parent, position, state, colours, overrides, started or stopped); nothing is drawn.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public class VisualEffect : IScriptLogic
    {
        public enum TransitionType
        {
            NONE,
            Normal,
            Instant,
            SoftTransition,
            HardTransition,
            SequentialFireAndForget,
            Detach,
            JustPlayPosAndStop,
            FadeIn,
            SpawnAtTarget
        }

        public class EffectFinishedEventArgs : EventArgs
        {
            public readonly ObjectGuid ObjectId;

            public EffectFinishedEventArgs(ObjectGuid objectId)
            {
                ObjectId = objectId;
            }
        }

        public static event EventHandler OnEffectFinishedEventHandler;

        private static readonly List<VisualEffect> sLive = new List<VisualEffect>();

        private readonly string mName;
        private IScriptProxy mProxy;
        private bool mStarted;
        private bool mDisposed;
        private ObjectGuid mParent = ObjectGuid.InvalidObjectGuid;
        private Slot mParentSlot;
        private ObjectGuid mTarget = ObjectGuid.InvalidObjectGuid;
        private Slot mTargetSlot;
        private readonly Dictionary<string, object> mSettings = new Dictionary<string, object>();

        private VisualEffect(string name)
        {
            mName = name;
        }

        public static VisualEffect Create(string name)
        {
            VisualEffect effect = new VisualEffect(name);
            ScriptProxy.Attach(effect, ResourceKey.kInvalidResourceKey, ObjectGuid.InvalidObjectGuid, false);
            sLive.Add(effect);
            return effect;
        }

        public static VisualEffect FireOneShotEffect(string name, IHasScriptProxy parent, Slot slot)
        {
            return FireOneShotEffect(name, parent, slot, TransitionType.Normal);
        }

        public static VisualEffect FireOneShotEffect(string name, IHasScriptProxy parent, Slot slot, TransitionType transition)
        {
            VisualEffect effect = Create(name);
            effect.ParentTo(parent, slot);
            effect.SubmitOneShotEffect(transition);
            return effect;
        }

        public static IList<VisualEffect> Live
        {
            get { return sLive.AsReadOnly(); }
        }

        public string EffectName
        {
            get { return mName; }
        }

        public IScriptProxy Proxy
        {
            get { return mProxy; }
            set { mProxy = value; }
        }

        public ObjectGuid ObjectId
        {
            get { return mProxy != null ? mProxy.ObjectId : ObjectGuid.InvalidObjectGuid; }
        }

        public ObjectGuid ParentId
        {
            get { return mParent; }
        }

        public bool IsStarted
        {
            get { return mStarted; }
        }

        public ScriptExecuteType Init(bool postLoad)
        {
            return ScriptExecuteType.None;
        }

        public void Simulate()
        {
        }

        public void OnReset()
        {
            mStarted = false;
        }

        public bool Start()
        {
            mStarted = !mDisposed;
            return mStarted;
        }

        /// <summary>
        /// The transition is ignored in this stub, and every overload here starts the effect in the
        /// same way, so no start can be told apart from another by how it comes in.
        /// </summary>
        public void Start(TransitionType transition)
        {
            Start();
        }

        public void Start(TransitionType transition, bool immediate)
        {
            Start();
        }

        public bool HasEffectStarted()
        {
            return mStarted;
        }

        public bool Stop()
        {
            return Stop(TransitionType.Normal);
        }

        void IScriptLogic.Stop()
        {
            Stop();
        }

        public bool Stop(TransitionType transition)
        {
            if (!mStarted)
            {
                return false;
            }
            mStarted = false;
            if (OnEffectFinishedEventHandler != null)
            {
                OnEffectFinishedEventHandler(this, new EffectFinishedEventArgs(ObjectId));
            }
            return true;
        }

        // A one-shot effect plays and finishes at once: it starts, stops and frees itself.
        public void SubmitOneShotEffect()
        {
            SubmitOneShotEffect(TransitionType.Normal);
        }

        public void SubmitOneShotEffect(TransitionType transition)
        {
            Start();
            Stop(transition);
            Dispose();
        }

        /// <summary>
        /// The attach flag is not read in this stub. This overload behaves exactly like the one
        /// without it.
        /// </summary>
        public void SubmitOneShotEffect(TransitionType transition, bool attach)
        {
            SubmitOneShotEffect(transition);
        }

        public bool ParentTo(IHasScriptProxy parent, Slot slot)
        {
            return ParentTo(parent, slot, false);
        }

        public bool ParentTo(IHasScriptProxy parent, uint slot)
        {
            return ParentTo(parent, (Slot)slot, false);
        }

        public bool ParentTo(IHasScriptProxy parent, Slot slot, ref Vector3 offset)
        {
            bool parented = ParentTo(parent, slot, false);
            if (parented && ObjectId.IsValid)
            {
                Objects.SetPosition(ObjectId, Slots.GetPositionOfSlot(mParent, slot) + offset);
            }
            return parented;
        }

        /// <summary>
        /// useBone is not read in this stub: the effect's position is always taken from the slot's
        /// position on the parent. The parent slot is stored but nothing reads it again.
        /// </summary>
        public bool ParentTo(IHasScriptProxy parent, Slot slot, bool useBone)
        {
            mParent = parent != null && parent.Proxy != null ? parent.Proxy.ObjectId : ObjectGuid.InvalidObjectGuid;
            mParentSlot = slot;
            if (mParent.IsValid && ObjectId.IsValid)
            {
                Objects.SetPosition(ObjectId, Slots.GetPositionOfSlot(mParent, slot));
            }
            return mParent.IsValid;
        }

        public void SetParentObjectId(ObjectGuid parent)
        {
            mParent = parent;
        }

        public void SetTargetObjectAndSlotOrBone(IHasScriptProxy target, Slot slot, bool useBone)
        {
            mTarget = target != null && target.Proxy != null ? target.Proxy.ObjectId : ObjectGuid.InvalidObjectGuid;
            mTargetSlot = slot;
        }

        /// <summary>
        /// The up vector is not read in this stub: only the position and the forward direction
        /// reach the object, so any roll the caller asks for is lost.
        /// </summary>
        public void SetPosAndOrient(Vector3 position, Vector3 forward, Vector3 up)
        {
            if (ObjectId.IsValid)
            {
                Objects.SetPosition(ObjectId, position);
                Objects.SetForward(ObjectId, forward);
            }
        }

        public object GetSetting(string name)
        {
            object value;
            return mSettings.TryGetValue(name, out value) ? value : null;
        }

        public void SetEffectColorScale(Vector3 color) { mSettings["ColorScale"] = color; }
        public void SetEffectColorScale(float red, float green, float blue) { mSettings["ColorScale"] = new Vector3(red, green, blue); }
        /// <summary>
        /// Only the location is kept in this stub; the strength argument is dropped, so
        /// GetSetting("Attractor") gives back the point and nothing more.
        /// </summary>
        public void SetAttractorLocation(Vector3 location, float strength) { mSettings["Attractor"] = location; }
        public void SetEffectHeadlineTextureOverride(string text) { mSettings["HeadlineText"] = text; }
        public void SetEffectThumbnailTextureOverride(ThumbnailKey key, int index) { mSettings["Thumbnail:" + index] = key; }
        public void SetEffectTextureOverride(ulong texture, int index, uint group) { mSettings["Texture:" + index] = texture; }
        public void SetEffectDoubleTextureOverride(ulong texture, int index, uint group, ulong texture2, int index2, uint group2)
        {
            mSettings["Texture:" + index] = texture;
            mSettings["Texture:" + index2] = texture2;
        }
        public void SetFloatParams(int index, float[] values) { mSettings["Floats:" + index] = values; }
        public void SetNeverHide(bool neverHide) { mSettings["NeverHide"] = neverHide; }
        public void SetUseBoneParenting(bool useBone) { mSettings["BoneParenting"] = useBone; }
        public void SetAutoDestroy(bool autoDestroy) { mSettings["AutoDestroy"] = autoDestroy; }
        public void SetPickOverriderId(ObjectGuid id) { mSettings["PickOverrider"] = id; }
        public void SetState(int state) { mSettings["State"] = state; }

        public void Dispose()
        {
            if (mDisposed)
            {
                return;
            }
            mDisposed = true;
            Stop();
            sLive.Remove(this);
            if (mProxy != null)
            {
                ScriptProxy.Remove(mProxy.ObjectId);
            }
        }
    }
}
