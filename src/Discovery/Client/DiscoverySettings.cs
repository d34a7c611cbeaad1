/*
 * Base for discovery settings that travel as a Base64 string. Serialize runs a BinaryFormatter
 * over the object and encodes the bytes. Deserialize decodes them and reads them back through a
 * binder that rejects types outside an allowed set. Subclasses supply DiscoveryMethodName, write
 * their own fields by overriding GetObjectData and chaining to the base, and read them back in a
 * serialization constructor that chains to this class's constructor, which restores
 * ManagedUnitType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public abstract class DiscoverySettings : ISerializable
    {
        public abstract String DiscoveryMethodName { get; }

        /// <summary>
        /// Starts as typeof(MuiID). Field initializers run in every constructor here, so the
        /// serialization constructor also starts from this value before overwriting it.
        /// </summary>
        private Type mut = typeof(MuiID);
        public Type ManagedUnitType
        {
            get { return mut; }
            set
            {
                mut = value;
            }
        }

        /// <summary>
        /// Default Ctor
        /// </summary>
        protected DiscoverySettings()
        {}

        /// <summary>
        /// Serialization Ctor
        /// </summary>
        /// <param name="si"></param>
        /// <param name="context"></param>
        protected DiscoverySettings(SerializationInfo si, StreamingContext context)
        {
            // Reads the key that GetObjectData writes. DiscoveryMethodName is written too but
            // never read back, since each subclass supplies it itself.
            ManagedUnitType = (Type)si.GetValue("ManagedUnitType", ManagedUnitType.GetType());
        }

        protected DiscoverySettings(Type managedUnitType)
        {
            mut = managedUnitType;
        }

        public string Serialize()
        {
            BinaryFormatter bf = new BinaryFormatter();
            string data = null;
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, this);
                // ToArray copies the bytes out before the using block disposes the stream.
                data = Convert.ToBase64String(ms.ToArray());
            }
            return data;
        }

        static public DiscoverySettings Deserialize(string data)
        {
            MemoryStream ms = null;
            DiscoverySettings set = null;
            try
            {
                // A null string or text that is not Base64 throws here, before ms is assigned, so
                // the finally block has nothing to close and the exception reaches the caller.
                ms = new MemoryStream(Convert.FromBase64String(data));
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SettingsBinder();
                // The binder is consulted for the types in the stream, and a rejected type throws
                // SerializationException. A payload whose root object is not a DiscoverySettings
                // throws InvalidCastException.
                set = (DiscoverySettings)bf.Deserialize(ms);           
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return set;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DiscoveryMethodName", DiscoveryMethodName);
            info.AddValue("ManagedUnitType", ManagedUnitType);
        }

        /// <summary>
        /// Binds only the types that settings are made of: this library's types, enums, lists of
        /// them and the holder of a Type value. Any other type ends the read.
        /// </summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is true, so a type that cannot be resolved throws here instead of
                // yielding null.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsSettingsType(type))
                {
                    throw new SerializationException("Type not allowed in discovery settings: " + typeName);
                }
                return type;
            }

            private static bool IsSettingsType(Type type)
            {
                // Unwraps one List<T> level per call. Example: List<List<E>> of an enum E passes,
                // while List<string> fails because string is neither an enum nor from this
                // assembly.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSettingsType(type.GetGenericArguments()[0]);
                }
                return type.Assembly == typeof(DiscoverySettings).Assembly || type.IsEnum ||
                       (type.Assembly == typeof(object).Assembly && type.FullName == "System.UnitySerializationHolder");
            }
        }

    }
}
