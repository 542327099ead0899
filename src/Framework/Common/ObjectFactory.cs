using System;
using System.Xml;
using Jalnetor.Framework.Configuration;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Creates the implementations that the calling program's .config registers, as
    /// &lt;jalnetor&gt;&lt;objectFactory&gt;&lt;register type="..." mapTo="..." name="..."/&gt;.
    /// </summary>
    public static class ObjectFactory
    {
        /// <summary>
        /// Returns a new instance of the type registered for T without a name.
        /// </summary>
        public static T Resolve<T>()
        {
            return Resolve<T>(null);
        }

        /// <summary>
        /// Returns a new instance of the type registered for T under the name.
        /// </summary>
        public static T Resolve<T>(string name)
        {
            var registrations = ConfigurationFactory.ConfigurationManager.GetSection<XmlNode>("jalnetor/objectFactory");
            if (registrations != null)
            {
                foreach (XmlElement register in registrations.SelectNodes("register"))
                {
                    var registeredName = register.GetAttribute("name");
                    if (Type.GetType(register.GetAttribute("type")) == typeof(T)
                        && registeredName == (name ?? string.Empty))
                    {
                        return (T)Activator.CreateInstance(Type.GetType(register.GetAttribute("mapTo"), true));
                    }
                }
            }

            throw new InvalidOperationException($"No type is registered for {typeof(T).FullName} under the name '{name}'.");
        }
    }
}
