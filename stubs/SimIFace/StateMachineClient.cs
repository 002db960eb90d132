// Stand-in for the engine's StateMachineClient: one actor's handle on an animation state machine. It keeps the actors,
// parameters and current states it was given. It plays no animation, but a requested state takes as long as the engine
// plays a clip (kClipTicks) before its state-entered handlers, then the script events registered for it (those its clip
// fires, where the gameplay tells the clips apart), fire: a
// synchronous request sleeps the calling task that long and then returns, an asynchronous one returns at once and its
// events fire on a later tick; a state so asked for plays on, its persistent script events firing each time its clip comes
// round, until the client is asked for another state.
using System;
using System.Collections.Generic;
using Sims3.SimIFace.SACS;

namespace Sims3.SimIFace
{
    public class StateMachineClient : IDisposable
    {
        private sealed class ScriptEvent : IEvent
        {
            private readonly uint mId;
            private readonly uint mSubType;

            public ScriptEvent(uint id, uint subType)
            {
                mId = id;
                mSubType = subType;
            }

            public uint EventId { get { return mId; } }
            public uint EventSubType { get { return mSubType; } }
        }

        private sealed class Handler
        {
            public SacsEventHandler Function;
            public uint EventId;
            public uint SubType;
            public string State;
            public bool OneShot;
            public bool Synchronous;
        }

        public const uint kScriptEventSubType = 0u;
        public const uint kStateEnteredSubType = 1u;
        // A clip of the engine's lasts a couple of seconds (StopWatch.kTicksPerSecond ticks a second).
        public const uint kClipTicks = 2u * (uint)StopWatch.kTicksPerSecond;

        // A script event that only one clip of its machine fires, where the gameplay registers events for several clips and
        // the clip it plays decides which runs (machine:event, clip): the werewolf's Transformation fires 100 in its
        // HumanToWerewolf clip and 101 in WerewolfToHuman. Any other event fires in whatever clip plays.
        private static readonly Dictionary<string, string> sEventClips = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Transformation:100", "HumanToWerewolf" }, { "Transformation:101", "WerewolfToHuman" }
        };

        private static readonly Dictionary<string, StateMachineClient> sClients = new Dictionary<string, StateMachineClient>();

        private readonly string mName;
        private readonly ObjectGuid mOwner;
        private readonly Dictionary<string, IHasScriptProxy> mActors = new Dictionary<string, IHasScriptProxy>();
        private readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();
        private readonly Dictionary<string, string> mStates = new Dictionary<string, string>();
        private readonly List<Handler> mHandlers = new List<Handler>();
        private readonly List<Type> mInterests = new List<Type>();
        private readonly List<string> mRequestLog = new List<string>();
        private ProductVersion mProductVersion = ProductVersion.BaseGame;
        private bool mDisposed;

        public AnimationPriority DefaultPriority;
        public bool UseActorBridgeOrigins = true;
        public bool EnableSynchronousEventSupport;
        public bool AbortRequested;

        private StateMachineClient(ObjectGuid owner, string name, AnimationPriority priority)
        {
            mOwner = owner;
            mName = name;
            DefaultPriority = priority;
        }

        public static StateMachineClient Acquire(ObjectGuid owner, string name, AnimationPriority priority, bool shared)
        {
            string key = owner.Value + ":" + name;
            StateMachineClient client;
            if (!shared || !sClients.TryGetValue(key, out client) || client.mDisposed)
            {
                client = new StateMachineClient(owner, name, priority);
                if (shared)
                {
                    sClients[key] = client;
                }
            }
            return client;
        }

        public static StateMachineClient Acquire(ObjectGuid owner, string name)
        {
            return Acquire(owner, name, default(AnimationPriority), false);
        }

        public static StateMachineClient Acquire(ObjectGuid owner, string name, AnimationPriority priority)
        {
            return Acquire(owner, name, priority, false);
        }

        public static StateMachineClient Acquire(IHasScriptProxy owner, string name)
        {
            return Acquire(owner, name, default(AnimationPriority), false);
        }

        public static StateMachineClient Acquire(IHasScriptProxy owner, string name, AnimationPriority priority)
        {
            return Acquire(owner, name, priority, false);
        }

        public static StateMachineClient Acquire(IHasScriptProxy owner, string name, AnimationPriority priority, bool shared)
        {
            ObjectGuid id = owner != null && owner.Proxy != null ? owner.Proxy.ObjectId : ObjectGuid.InvalidObjectGuid;
            return Acquire(id, name, priority, shared);
        }

        public string Name
        {
            get { return mName; }
        }

        public ObjectGuid Owner
        {
            get { return mOwner; }
        }

        public bool IsValid
        {
            get { return !mDisposed; }
        }

        public IList<string> RequestLog
        {
            get { return mRequestLog.AsReadOnly(); }
        }

        public void SetProductVersion(ProductVersion version)
        {
            mProductVersion = version;
        }

        public void SetActor(string name, IHasScriptProxy actor)
        {
            mActors[name] = actor;
        }

        public void SetEffectActor(string name, IHasScriptProxy effect)
        {
            mActors[name] = effect;
        }

        public void SetPropActor(string name, IHasScriptProxy prop)
        {
            mActors[name] = prop;
        }

        public void SetActor(string name, ObjectGuid id)
        {
            mActors[name] = ProxyOwner(id);
        }

        public void SetPropActor(string name, ObjectGuid id)
        {
            mActors[name] = ProxyOwner(id);
        }

        public void SetEffectActor(string name, ObjectGuid id)
        {
            mActors[name] = ProxyOwner(id);
        }

        private static IHasScriptProxy ProxyOwner(ObjectGuid id)
        {
            IScriptProxy proxy = ScriptProxy.Find(id);
            return proxy != null ? proxy.Target : null;
        }

        public IHasScriptProxy GetActor(string name)
        {
            IHasScriptProxy actor;
            return mActors.TryGetValue(name, out actor) ? actor : null;
        }

        public bool HasActorDefinition(string name)
        {
            return mActors.ContainsKey(name);
        }

        public void RemoveActor(IHasScriptProxy actor)
        {
            foreach (KeyValuePair<string, IHasScriptProxy> entry in new List<KeyValuePair<string, IHasScriptProxy>>(mActors))
            {
                if (entry.Value == actor)
                {
                    RemoveActor(entry.Key);
                }
            }
        }

        public void SetPropActor(string name, ulong id)
        {
            SetPropActor(name, new ObjectGuid(id));
        }

        public void SetParameter(string name, object value)
        {
            mParameters[name] = value;
        }

        public void RemoveActor(string name)
        {
            mActors.Remove(name);
            mStates.Remove(name);
        }

        public void SetParameter(string name, string value) { mParameters[name] = value; }
        public void SetParameter(string name, bool value) { mParameters[name] = value; }
        public void SetParameter(string name, float value) { mParameters[name] = value; }
        public void SetParameter(string name, int value) { mParameters[name] = value; }
        public void SetParameter(string name, uint value) { mParameters[name] = value; }
        public void SetParameter(string name, ulong value) { mParameters[name] = value; }
        public void SetParameter(string name, Enum value) { mParameters[name] = value; }
        public void SetParameter(uint nameHash, uint valueHash) { mParameters[nameHash.ToString("X8")] = valueHash; }

        public void SetParameter(string name, string value, ProductVersion version)
        {
            mParameters[name] = value;
            mProductVersion = version;
        }

        public void SetParameter(string name, Type enumType, ulong value, Enum fallback)
        {
            mParameters[name] = Enum.IsDefined(enumType, Enum.ToObject(enumType, value)) ? (object)Enum.ToObject(enumType, value) : fallback;
        }

        public object GetParameterValue(string name)
        {
            object value;
            return mParameters.TryGetValue(name, out value) ? value : null;
        }

        // A parameter as the engine compares it: strings by their name hash, booleans as yes/no hashes, numbers as is.
        public uint GetParameter(string name)
        {
            object value = GetParameterValue(name);
            if (value is string)
            {
                return ResourceUtils.HashString32((string)value);
            }
            if (value is bool)
            {
                return ResourceUtils.HashString32((bool)value ? "yes" : "no");
            }
            if (value is Enum)
            {
                return ResourceUtils.HashString32(value.ToString());
            }
            return value != null ? Convert.ToUInt32(value) : 0u;
        }

        public bool GetParameterBool(string name)
        {
            object value = GetParameterValue(name);
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is Enum || value is string)
            {
                return string.Equals(value.ToString(), "yes", StringComparison.OrdinalIgnoreCase);
            }
            return value != null && Convert.ToDouble(value) != 0.0;
        }

        public void AddInterest<T>()
        {
            if (!mInterests.Contains(typeof(T)))
            {
                mInterests.Add(typeof(T));
            }
        }

        public void AddInterest<T>(T value)
        {
            AddInterest<T>();
        }

        public void AddInterests<T>(params T[] values)
        {
            AddInterest<T>();
        }

        public string GetCurrentState(string actor)
        {
            string state;
            return mStates.TryGetValue(actor, out state) ? state : null;
        }

        public void EnterState(string actor, string state)
        {
            mStates[actor] = state;
            FireStateEntered(state);
        }

        public void EnterState(string[] actorAndState)
        {
            for (int i = 0; i + 1 < actorAndState.Length; i += 2)
            {
                EnterState(actorAndState[i], actorAndState[i + 1]);
            }
        }

        public bool RequestState(string actor, string state)
        {
            return RequestState(true, actor, state, DriverRequestFlags.None, -1);
        }

        public bool RequestState(bool synchronous, string actor, string state)
        {
            return RequestState(synchronous, actor, state, DriverRequestFlags.None, -1);
        }

        public bool RequestState(bool synchronous, string actor, string[] states)
        {
            bool result = true;
            foreach (string state in states)
            {
                result &= RequestState(synchronous, actor, state, DriverRequestFlags.None, -1);
            }
            return result;
        }

        public bool RequestState(bool synchronous, string actor, string state, DriverRequestFlags flags)
        {
            return RequestState(synchronous, actor, state, flags, -1);
        }

        public bool RequestState(bool synchronous, string actor, string state, DriverRequestFlags flags, int timeout)
        {
            if (mDisposed || AbortRequested)
            {
                return false;
            }
            mRequestLog.Add(actor + ":" + state);
            // A request with no actor asks the state of all the machine's actors.
            foreach (string name in actor == null ? new List<string>(mActors.Keys) : new List<string> { actor })
            {
                mStates[name] = state;
            }
            if (synchronous && Simulator.CheckYieldingContext(false))
            {
                Simulator.Sleep(kClipTicks);
                if (mDisposed || AbortRequested)
                {
                    return false;
                }
            }
            else if (!synchronous)
            {
                Simulator.AddObject(new LaterEvents(this, state));
                return true;
            }
            PlayOut(state);
            return true;
        }

        private void PlayOut(string state)
        {
            FireStateEntered(state);
            FireScriptEvents(state);
        }

        // An asynchronous request returns at once; the clip, and so its state-entered and script events, play out
        // kClipTicks later.
        private sealed class LaterEvents : Task
        {
            private readonly StateMachineClient mClient;
            private readonly string mState;

            private readonly List<IHasScriptProxy> mActors = new List<IHasScriptProxy>();
            private readonly int mRequests;

            public LaterEvents(StateMachineClient client, string state)
            {
                mClient = client;
                mState = state;
                mRequests = client.mRequestLog.Count;
                foreach (IHasScriptProxy actor in client.mActors.Values)
                {
                    if (actor != null && actor.Proxy != null)
                    {
                        mActors.Add(actor);
                    }
                }
            }

            public override void Simulate()
            {
                // The state last asked for plays on, its clip looping and its persistent script events firing each time
                // round, until the client is asked for another state or disposed.
                bool first = true;
                do
                {
                    Simulator.Sleep(kClipTicks);
                    // A clip stops with an actor that was destroyed while it played.
                    if (mClient.mDisposed || !mActors.TrueForAll(delegate(IHasScriptProxy actor) { return actor.Proxy != null; }))
                    {
                        break;
                    }
                    if (first)
                    {
                        mClient.PlayOut(mState);
                    }
                    else
                    {
                        mClient.FireScriptEvents(mState);
                    }
                    first = false;
                }
                while (mRequests == mClient.mRequestLog.Count && mClient.mHandlers.Exists(delegate(Handler h) { return h.State == null; }));
                Simulator.DestroyObject(ObjectId);
            }
        }

        private void FireStateEntered(string state)
        {
            foreach (Handler handler in Matching(delegate(Handler h) { return h.State != null && string.Equals(h.State, state, StringComparison.OrdinalIgnoreCase); }))
            {
                handler.Function(this, new ScriptEvent(ResourceUtils.HashString32(state), kStateEnteredSubType));
            }
        }

        private void FireScriptEvents(string state)
        {
            string clip;
            List<Handler> handlers = Matching(delegate(Handler h) { return h.State == null && (!sEventClips.TryGetValue(mName + ":" + h.EventId, out clip) || string.Equals(clip, state, StringComparison.OrdinalIgnoreCase)); });
            handlers.Sort(delegate(Handler a, Handler b) { return a.EventId.CompareTo(b.EventId); });
            foreach (Handler handler in handlers)
            {
                if (!mDisposed)
                {
                    handler.Function(this, new ScriptEvent(handler.EventId, handler.SubType));
                }
            }
        }

        private List<Handler> Matching(Predicate<Handler> match)
        {
            List<Handler> found = mHandlers.FindAll(match);
            mHandlers.RemoveAll(delegate(Handler h) { return h.OneShot && found.Contains(h); });
            return found;
        }

        private void Add(SacsEventHandler function, uint eventId, uint subType, string state, bool oneShot, bool synchronous)
        {
            if (function == null)
            {
                return;
            }
            Handler handler = new Handler();
            handler.Function = function;
            handler.EventId = eventId;
            handler.SubType = subType;
            handler.State = state;
            handler.OneShot = oneShot;
            handler.Synchronous = synchronous;
            mHandlers.Add(handler);
        }

        public void AddOneShotScriptEventHandler(uint eventId, SacsEventHandler handler) { Add(handler, eventId, kScriptEventSubType, null, true, false); }
        public void AddPersistentScriptEventHandler(uint eventId, SacsEventHandler handler) { Add(handler, eventId, kScriptEventSubType, null, false, false); }
        public void AddSynchronousOneShotScriptEventHandler(uint eventId, SacsEventHandler handler) { Add(handler, eventId, kScriptEventSubType, null, true, true); }
        public void AddPersistentSynchronousScriptEventHandler(uint eventId, SacsEventHandler handler) { Add(handler, eventId, kScriptEventSubType, null, false, true); }
        public void AddOneShotStateEnteredEventHandler(string state, SacsEventHandler handler) { Add(handler, 0u, kStateEnteredSubType, state, true, false); }
        public void AddPersistentStateEnteredEventHandler(string state, SacsEventHandler handler) { Add(handler, 0u, kStateEnteredSubType, state, false, false); }
        public void AddPersistentSacsEventHandler(SacsEventSubTypes subType, SacsEventHandler handler) { Add(handler, 0u, (uint)subType, null, false, false); }

        public void AddSynchronousSacsEventHandler(uint subType, uint eventId, SacsEventHandler handler, bool oneShot)
        {
            Add(handler, eventId, subType, null, oneShot, true);
        }

        public void RemoveEventHandler(SacsEventHandler handler)
        {
            mHandlers.RemoveAll(delegate(Handler h) { return h.Function == handler; });
        }

        public void RemoveSynchronousEventHandler(SacsEventHandler handler)
        {
            mHandlers.RemoveAll(delegate(Handler h) { return h.Synchronous && h.Function == handler; });
        }

        public void RemoveAllEventHandlers()
        {
            mHandlers.Clear();
        }

        public void Reset()
        {
            mStates.Clear();
            AbortRequested = false;
        }

        public void Dispose()
        {
            mDisposed = true;
            mHandlers.Clear();
            mActors.Clear();
            sClients.Remove(mOwner.Value + ":" + mName);
        }
    }
}
