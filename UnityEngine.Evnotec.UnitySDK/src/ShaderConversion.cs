/*
 * Maps one shader name to a target shader name plus a property-name binding. The binding lives in
 * a dictionary at runtime and in two parallel string arrays for Unity serialization, which does
 * not store dictionaries. Serialize must run before saving to refresh the arrays, and Deserialize
 * after loading to rebuild the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Evnotec.UnitySDK
{
    [Serializable]
    public class ShaderConversion
    {
        /// <summary>
        /// This is the live dictionary; edits reach the serialized arrays only when Serialize runs.
        /// </summary>
        public Dictionary<string, string> PropertyBinding => _propertyBinding;
        public string ShaderName { get => _shaderName; internal set => _shaderName = value; }
        public string TargetShaderName { get => _targetShader; set => _targetShader = value; }

        [SerializeField] string _shaderName = "";
        [SerializeField] string _targetShader = "";
        [SerializeField] string[] _propertyBindingKeys;
        [SerializeField] string[] _propertyBindingValues;

        Dictionary<string, string> _propertyBinding;
        
        public ShaderConversion(string shaderName, string targetShaderName)
        {
            _shaderName = shaderName;
            _targetShader = targetShaderName;
            _propertyBinding = new Dictionary<string, string>();
        }

        /// <summary>
        /// The clone gets its own dictionary, so editing its bindings leaves this one unchanged.
        /// </summary>
        public ShaderConversion Clone()
        {
            return new ShaderConversion(_shaderName, _targetShader)
                     { _propertyBinding = new Dictionary<string, string>(_propertyBinding) };
        }

        internal void Serialize()
        {
            // A null dictionary leaves the arrays as they were.
            if (_propertyBinding is null) return;
            // Keys and Values enumerate in matching order, so index i of both arrays forms one
            // pair.
            _propertyBindingKeys = _propertyBinding.Keys.ToArray();
            _propertyBindingValues = _propertyBinding.Values.ToArray();
        }

        internal void Deserialize()
        {
            _propertyBinding = new Dictionary<string, string>();
            // A duplicate key makes Add throw, and so does a values array shorter than the keys
            // array.
            for (int i = 0; i < _propertyBindingKeys.Length; i++)
            {
                _propertyBinding.Add(_propertyBindingKeys[i], _propertyBindingValues[i]);
            }
        }
    }
}
