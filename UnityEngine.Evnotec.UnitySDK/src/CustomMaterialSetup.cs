/*
 * Holds a ScriptableObject's table of shader conversions, keyed by custom shader name, and keeps
 * each entry's ShaderName equal to its key when entries are added, renamed or cloned. Unity cannot
 * serialize a Dictionary, so OnBeforeSerialize copies it into two parallel arrays and calls
 * Serialize on each value. OnAfterDeserialize then rebuilds it from those arrays and calls
 * Deserialize on each value.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Evnotec.UnitySDK
{
    public class CustomMaterialSetup : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField]
        string[] _shaderConversionBindingsKeys;
        [SerializeField]
        ShaderConversion[] _shaderConversionBindingsValues;

        /// <summary>
        /// Working copy of the bindings; the two arrays above only mirror it at save and load time.
        /// </summary>
        Dictionary<string, ShaderConversion> _shaderConversionBindings;
        public IReadOnlyDictionary<string,ShaderConversion> ShaderConversionBindings => _shaderConversionBindings;

        /// <summary>
        /// Gives a newly created asset an empty table; OnAfterDeserialize replaces it with one
        /// rebuilt from saved data.
        /// </summary>
        public CustomMaterialSetup()
        {
            _shaderConversionBindings = new Dictionary<string, ShaderConversion>();
        }

        /// <summary>
        /// Does not overwrite an existing key: it returns the stored binding, and unityShader is
        /// then ignored.
        /// </summary>
        public ShaderConversion AddCustomShaderBinding(string customShaderName, string unityShader)
        {
            if(_shaderConversionBindings.ContainsKey(customShaderName))
            {
                return _shaderConversionBindings[customShaderName];
            }
            var binding = new ShaderConversion(customShaderName, unityShader);
            _shaderConversionBindings.Add(customShaderName, binding);
            return binding;
        }

        /// <summary>
        /// A binding whose ShaderName differs from customShaderName is treated as a rename. It is
        /// removed under its old name, added under the new one and renamed in place; Dictionary.Add
        /// throws if the new name is already taken.
        /// </summary>
        public void SetShaderBinding(string customShaderName, ShaderConversion bindings)
        {
            if (customShaderName != bindings.ShaderName)
            {
                _shaderConversionBindings.Remove(bindings.ShaderName);
                _shaderConversionBindings.Add(customShaderName, bindings);
                bindings.ShaderName = customShaderName;
                return;
            }
            // The name already matches, so the binding is stored under it, replacing any entry
            // with that key.
            if (_shaderConversionBindings.ContainsKey(customShaderName))
            {
                _shaderConversionBindings[customShaderName] = bindings;
                return;
            }
            _shaderConversionBindings[customShaderName] = bindings;
        }

        public void RemoveCustomShaderBinding(string customShaderName)
        {
            if (_shaderConversionBindings.ContainsKey(customShaderName) == false)
            {
                Debug.LogError("Shader binding with name " + customShaderName + " does not exist !");
                return;
            }
            _shaderConversionBindings.Remove(customShaderName);
        }

        /// <summary>
        /// Returns null if the source name is missing or the new name already exists. Otherwise the
        /// clone gets both new names and is added.
        /// </summary>
        public ShaderConversion CloneBinding(string customShader, string newCustomShader, string newUnityShader)
        {
            if (_shaderConversionBindings.ContainsKey(customShader) == false)
            {
                return null;
            }
            if(_shaderConversionBindings.ContainsKey(newCustomShader))
            {
                return null;
            }
            var bindingsClone = _shaderConversionBindings[customShader].Clone();
            bindingsClone.ShaderName = newCustomShader;
            bindingsClone.TargetShaderName = newUnityShader;
            _shaderConversionBindings.Add(newCustomShader, bindingsClone);
            return bindingsClone;
        }

        public void OnBeforeSerialize()
        {
            if (_shaderConversionBindings == null)
            {
                return;
            }
            // Dictionary.Keys and Values enumerate in matching order, so index i pairs a key with
            // its value in the two arrays.
            _shaderConversionBindingsKeys = _shaderConversionBindings.Keys.ToArray();
            _shaderConversionBindingsValues = _shaderConversionBindings.Values.ToArray();

            foreach (var conversion in _shaderConversionBindingsValues)
            {
                conversion.Serialize();
            }
        }

        public void OnAfterDeserialize()
        {
            _shaderConversionBindings = new Dictionary<string, ShaderConversion>();
            // The arrays are read as parallel, so entry i of the keys goes with entry i of the
            // values.
            for(int i = 0; i <_shaderConversionBindingsKeys.Length; i++)
            {
                _shaderConversionBindings.Add(_shaderConversionBindingsKeys[i], _shaderConversionBindingsValues[i]);
                _shaderConversionBindingsValues[i].Deserialize();
            }
        }
    }
}
