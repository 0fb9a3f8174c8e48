/*
 * Creates an object from a type name given as a string, passing one constructor argument when a
 * parameter is supplied and using the parameterless constructor otherwise.
 */
using System;

namespace Jalsanix.Core.Helpers
{
    public static class ActivatorHelper
    {
        public static object GetInstance(string strFullyQualifiedName, object parameter = null)
        {
            Type type = Type.GetType(strFullyQualifiedName);
            if (type != null)
            {
                if (parameter != null)
                    return Activator.CreateInstance(type, new[] { parameter });
                return Activator.CreateInstance(type);
            }
            // Type.GetType only finds types in the calling assembly and mscorlib unless the name
            // is assembly-qualified, so each loaded assembly is searched in turn; null means no
            // loaded assembly has the type.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(strFullyQualifiedName);
                if (type != null)
                {
                    if (parameter != null)
                        return Activator.CreateInstance(type, new[] { parameter });
                    return Activator.CreateInstance(type);
                }

            }
            return null;
        }
    }
}
