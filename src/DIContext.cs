using System;
using System.Configuration;

namespace Encore.DI
{
    /// <summary>
    /// Creates objects by name: the appSettings key is the name, its value the
    /// assembly-qualified type name of the object to create
    /// </summary>
    public static class DIContext
    {
        /// <summary>
        /// Creates the object that the configuration names
        /// </summary>
        /// <exception cref="ArgumentException">The configuration holds no type for the name</exception>
        public static object GetObject(string name)
        {
            string typeName = ConfigurationManager.AppSettings.Get(name);
            if (String.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("No type is configured for " + name, "name");
            }
            return Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }
}
