// Stand-in for the engine's Reflection helpers: type tests and the classification the engine gives a script type.
using System;

namespace Sims3.SimIFace
{
    public static class Reflection
    {
        public static bool IsTypeAssignableFrom(Type baseType, Type type)
        {
            return baseType != null && type != null && baseType.IsAssignableFrom(type);
        }

        public static ReflectionTypeFlags GetTypeClassification(Type type)
        {
            ReflectionTypeFlags flags = 0;
            if (type == null)
            {
                return flags;
            }
            if (type.IsEnum)
            {
                flags |= ReflectionTypeFlags.Enum | ReflectionTypeFlags.isEnum;
            }
            if (type.IsValueType)
            {
                flags |= ReflectionTypeFlags.isValueType;
            }
            if (type.IsArray)
            {
                flags |= ReflectionTypeFlags.ElementArray;
            }
            if (typeof(IScriptProxy).IsAssignableFrom(type))
            {
                flags |= ReflectionTypeFlags.IScriptProxy;
            }
            if (type.GetInterface("IGameObject") != null)
            {
                flags |= ReflectionTypeFlags.IGameObject;
            }
            return flags;
        }
    }
}
