// Stand-in for Yarn Spinner (Yarn.Unity): variable storage. Names keep their leading `$`; values are float, string or bool.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Yarn.Unity
{
    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract bool TryGetValue<T>(string variableName, out T result);
        public abstract void SetValue(string variableName, string stringValue);
        public abstract void SetValue(string variableName, float floatValue);
        public abstract void SetValue(string variableName, bool boolValue);
        public abstract void Clear();
        public abstract (Dictionary<string, float> FloatVariables, Dictionary<string, string> StringVariables, Dictionary<string, bool> BoolVariables) GetAllVariables();
        public abstract void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true);
    }

    public class InMemoryVariableStorage : VariableStorageBehaviour
    {
        readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        // False when the variable is unset or of another type; a number may be read as any numeric type.
        public override bool TryGetValue<T>(string variableName, out T result)
        {
            result = default;
            if (!variables.TryGetValue(variableName, out var v)) return false;
            if (v is T t) { result = t; return true; }
            if (!(v is float f) || !typeof(T).IsPrimitive || typeof(T) == typeof(bool)) return false;
            result = (T)Convert.ChangeType(f, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
        /// <summary>
        /// Names are stored as given here, with no check for a leading $, whereas Yarn Spinner's
        /// in-memory storage throws an ArgumentException for a name that does not start with $.
        /// </summary>
        public override void SetValue(string variableName, string stringValue) => variables[variableName] = stringValue;
        public override void SetValue(string variableName, float floatValue) => variables[variableName] = floatValue;
        public override void SetValue(string variableName, bool boolValue) => variables[variableName] = boolValue;
        public override void Clear() => variables.Clear();

        public override (Dictionary<string, float> FloatVariables, Dictionary<string, string> StringVariables, Dictionary<string, bool> BoolVariables) GetAllVariables()
            => (Of<float>(), Of<string>(), Of<bool>());
        Dictionary<string, T> Of<T>() => variables.Where(p => p.Value is T).ToDictionary(p => p.Key, p => (T)p.Value);

        public override void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true)
        {
            if (clear) variables.Clear();
            foreach (var p in floats) variables[p.Key] = p.Value;
            foreach (var p in strings) variables[p.Key] = p.Value;
            foreach (var p in bools) variables[p.Key] = p.Value;
        }
    }
}
