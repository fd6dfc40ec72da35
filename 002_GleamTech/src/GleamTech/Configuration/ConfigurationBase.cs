using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;

namespace GleamTech.Configuration
{
    /// <summary>
    /// Base of a component's configuration. Every instance is numbered in creation order (InstanceId)
    /// and can be found again by that number; Current is created on first use and initialised by
    /// InitCurrent.
    /// </summary>
    public abstract class ConfigurationBase<T> where T : ConfigurationBase<T>, new()
    {
        private static readonly List<T> InstanceList = new List<T>();
        private static readonly Lazy<T> LazyCurrent = new Lazy<T>(() =>
        {
            var current = new T();
            current.InitCurrent();
            return current;
        });

        protected ConfigurationBase()
        {
            lock (InstanceList)
            {
                InstanceId = InstanceList.Count;
                InstanceList.Add((T)this);
            }
        }

        protected int InstanceId { get; }

        protected static T CurrentInternal => LazyCurrent.Value;

        protected static IReadOnlyList<T> Instances => InstanceList;

        protected virtual void InitCurrent()
        {
        }

        /// <summary>
        /// Sets properties from the application's appSettings, whose keys are the class name without
        /// "Configuration", a colon and the property name (e.g. <c>DocumentUltimate:LicenseKey</c>).
        /// </summary>
        public void Load(bool ignoreErrors = false)
        {
            var name = typeof(T).Name;
            var prefix = (name.EndsWith("Configuration") ? name.Substring(0, name.Length - "Configuration".Length) : name) + ":";

            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                if (!key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                try
                {
                    var property = typeof(T).GetProperty(key.Substring(prefix.Length), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || !property.CanWrite)
                        throw new ConfigurationErrorsException("\"" + key + "\" does not name a setting.");

                    property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(ConfigurationManager.AppSettings[key]));
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }
        }
    }
}
