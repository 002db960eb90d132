/*
 * Base class for script logic that a proxy hosts. Init asks for simulation by default, and each
 * derived class must supply Simulate. The other lifecycle and save/load hooks do nothing unless
 * overridden, and Proxy simply stores and returns the assigned proxy.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class ScriptTask : IScriptLogic, IHasScriptProxy
	{
		protected IScriptProxy mParent = null;

		public ScriptTask()
		{
		}

		public virtual ScriptExecuteType Init(bool postLoad)
		{
			return ScriptExecuteType.ScriptExecuteTypeSimulate;
		}

		public abstract void Simulate();

		public virtual void Dispose()
		{
		}

		public virtual void Load(System.IO.Stream stream) 
		{
		}

		public virtual void Save(System.IO.Stream stream)
		{
		}

		public virtual void Stop()
		{
		}

		public void OnReset()
		{
		}

		public IScriptProxy Proxy
		{
			get 
			{
				return mParent;
			}
			set 
			{
				mParent = value;
			}
		}
	}
}
