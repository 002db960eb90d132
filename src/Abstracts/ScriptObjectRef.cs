/*
 * Refers to a game object by its ObjectGuid, by its IGameObject, or by both, and fills in
 * whichever half is missing the first time it is read. ObjectId copies the id from the object
 * while the stored id is kBadObjectGuid. ScriptObject looks the object up through
 * Simulator.GetProxy while only the id is known. If the lookup finds nothing, ScriptObject returns
 * null and tries again on the next read.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public class ScriptObjectRef
	{
		private ObjectGuid mObjectId;

		private IGameObject mScriptObject;

		public ObjectGuid ObjectId
		{
			get
			{
				// After the id is copied it is cached, so this branch stops running once the id is
				// valid.
				if (mObjectId == Simulator.kBadObjectGuid && mScriptObject != null)
				{
					mObjectId = mScriptObject.ObjectId;
				}
				return mObjectId;
			}
		}

		public IGameObject ScriptObject
		{
			get
			{
				if (mScriptObject == null && mObjectId != Simulator.kBadObjectGuid && Simulator.GetProxy(mObjectId) != null)
				{
					mScriptObject = Simulator.GetProxy(mObjectId).Target as IGameObject;
				}
				return mScriptObject;
			}
		}

		public ScriptObjectRef()
		{
			mObjectId = Simulator.kBadObjectGuid;
			mScriptObject = null;
		}

		public ScriptObjectRef(ObjectGuid objectId)
			:
			this()
		{
			mObjectId = objectId;
			if (objectId != Simulator.kBadObjectGuid && Simulator.GetProxy(objectId) != null)
			{
				mScriptObject = Simulator.GetProxy(objectId).Target as IGameObject;
			}
		}

		public ScriptObjectRef(IGameObject scriptObject)
			:
			this()
		{
			mScriptObject = scriptObject;
			if (scriptObject != null)
			{
				mObjectId = scriptObject.ObjectId;
			}
		}

		/// <summary>
		/// Both values are stored as given, and nothing checks that the id belongs to the object.
		/// </summary>
		public ScriptObjectRef(ObjectGuid objectId, IGameObject scriptObject)
		{
			mObjectId = objectId;
			mScriptObject = scriptObject;
		}
	}
}
