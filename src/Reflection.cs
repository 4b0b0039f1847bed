using System;
using System.Reflection;

namespace WelviTix
{
    public static class Reflection
    {
        /// <summary> The assembly's attribute of that type, or null. </summary>
        public static T GetAttribute<T>(Assembly assembly, bool inherit) where T : Attribute
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), inherit);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }
    }
}
