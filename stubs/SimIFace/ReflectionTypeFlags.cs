// Stand-in for the engine's ReflectionTypeFlags: how the engine classifies a script type, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum ReflectionTypeFlags : uint
    {
        Enum = 0x1,
        ElementArray = 0x2,
        isValueType = 0x4,
        isEnum = 0x8,
        IScriptProxy = 0x10,
        IGameObject = 0x20
    }
}
