using System;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Calls into an assembly that is loaded by name at run time.
    /// </summary>
    public static class DynamicInvoke
    {
        /// <summary>
        /// Loads the assembly from the working folder by name, or from the given path, and finds the
        /// class by its full name. Without a member name an instance is created with the arguments;
        /// a property is read, or set when a value is given; a method is called with the arguments,
        /// an object[] giving one argument per element. Members are static when no object is given.
        /// isProperty names the member a property, and isSetter sets a property even to null.
        /// </summary>
        public static object Invoke(string assembly, string className, string methodName = null, object arguments = null, object classObject = null, bool isProperty = false, bool isSetter = false)
        {
            string path = assembly.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? assembly : Path.Combine(Directory.GetCurrentDirectory(), assembly + ".dll");
            Type type = Assembly.LoadFrom(path).GetType(className, true);
            object[] args = arguments as object[] ?? (arguments == null ? new object[0] : new[] { arguments });
            if (methodName == null)
            {
                return Activator.CreateInstance(type, args);
            }

            BindingFlags flags = BindingFlags.Public | (classObject == null ? BindingFlags.Static : BindingFlags.Instance);
            PropertyInfo property = type.GetProperty(methodName, flags);
            if (isProperty || property != null)
            {
                if (isSetter || arguments != null)
                {
                    property.SetValue(classObject, arguments);
                    return null;
                }
                return property.GetValue(classObject);
            }
            return type.InvokeMember(methodName, BindingFlags.InvokeMethod | flags, null, classObject, args);
        }
    }
}
