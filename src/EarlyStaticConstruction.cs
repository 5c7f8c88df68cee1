using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
    {
    public class EarlyStaticConstruction
        {
        /// <summary>
        /// This method, which is called from a Configurables assembly, 
        /// will create an instance of each class in the calling assembly
        /// that derives from this type.
        /// 
        /// The point of this is to force the static constructor of each class
        /// that derives from this type to be executed as early in the process as
        /// possible.  This is important for preserving, in loadtime, the proper
        /// order of construction among static configurable declarations.
        /// </summary>
        public static void ConstructThem()
            {
            try
                {
                // This is the assembly of the method that calls ConstructThem, so it must be
                // called directly from the configurables assembly.
                Type[] types = Assembly.GetCallingAssembly().GetTypes();
                foreach (Type type in types)
                    {
                    if (typeof(EarlyStaticConstruction).IsAssignableFrom(type))
                        {
                        // Each derived type needs a public parameterless constructor. Otherwise
                        // info is null and Invoke fails. Construction follows GetTypes order.
                        ConstructorInfo info = type.GetConstructor(Type.EmptyTypes);
                        info.Invoke(null);
                        }
                    }
                }
            catch (ReflectionTypeLoadException e)
                {
                // The loader exceptions are folded into the message because the original
                // exception's message leaves them out.
                throw new InvalidOperationException(
                    e.LoaderExceptions.Aggregate("RTLE exceptions: ", (result, next) =>
                                                                          result + " " + next.ToString()));
                }
            }
        }
    }
