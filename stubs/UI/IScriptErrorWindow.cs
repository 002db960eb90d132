// Stand-in for the engine UI's script error window contract: the window the engine hands a script's exception to.
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IScriptErrorWindow
    {
        bool DisplayScriptError(IScriptProxy proxy, Exception e);
        void SetDefaultAction(string arg);
    }
}
