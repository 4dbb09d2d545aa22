using System;

namespace UnityEngine.Evnotec.UnitySDK.Components
{
    /// <summary>
    /// Name/value properties of an object, sent to and read back from the processing engine's
    /// metadata component by SceneConverter.
    /// </summary>
    [DisallowMultipleComponent]
    public class Metadata : MonoBehaviour
    {
        /// <summary>
        /// Two parallel arrays: names[i] goes with values[i].
        /// </summary>
        [Serializable]
        public class Properties
        {
            public string[] names;
            public string[] values;

            public Properties(string[] names, string[] values)
            {
                this.names = names ?? Array.Empty<string>();
                this.values = values ?? Array.Empty<string>();
            }
        }

        [SerializeField]
        private Properties _properties = new Properties(null, null);

        /// <summary>
        /// A copy of the stored properties, so the caller cannot change them by accident.
        /// </summary>
        public Properties getPropertiesNative()
        {
            return new Properties((string[])_properties.names.Clone(), (string[])_properties.values.Clone());
        }

        /// <summary>
        /// Replaces every property; null clears them.
        /// </summary>
        public void setProperties(Properties properties)
        {
            _properties = properties == null
                ? new Properties(null, null)
                : new Properties((string[])properties.names.Clone(), (string[])properties.values.Clone());
        }
    }
}
