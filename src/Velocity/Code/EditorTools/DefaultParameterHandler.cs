/*
 * Reads and writes single float values on a Unity component's public instance fields and
 * properties through reflection. A value is addressed by a path such as "member" or "member.x".
 * IsPropertySupported gates both GetValue and SetValue: it resolves the first path segment, field
 * before property, and accepts float, int, bool, enum, and the vector types with a matching
 * component letter. Reads go through GetMainValue, then through ConvertToFloat or
 * GetSubPropertyValue. Writes fetch the current value, replace one component or convert the float
 * back to the member's type, and store the whole value with SetMainValue. GetSupportedProperties
 * lists paths in the same format for discovery.
 */
using System.Linq;
using UnityEngine;

namespace Velocity.Code.EditorTools
{


    /// <summary>
    /// Default parameter handler that works with standard Unity components using reflection.
    /// </summary>
    public class DefaultParameterHandler : IParameterHandler
    {
        public bool CanHandle(Component component)
        {
            // A null component is refused before IsSpecializedComponent runs, because that method
            // dereferences it.
            return component != null && !IsSpecializedComponent(component);
        }

        private bool IsSpecializedComponent(Component component)
        {
            string typeName = component.GetType().Name;
            // The check compares only the simple type name, so any class named VisualEffect is
            // excluded whatever its namespace.
            return typeName == "VisualEffect";
        }

        public bool IsPropertySupported(Component component, string propertyPath)
        {
            if (component == null || string.IsNullOrEmpty(propertyPath))
                return false;

            try
            {
                // Only the first two segments count: "position.x.y" is checked as member
                // "position" with component "x", and any later segments are ignored.
                string[] parts = propertyPath.Split('.');
                string mainProperty = parts[0];
                
                var type = component.GetType();
                
                // Lookups are limited to public instance members, so private serialized fields and
                // static members can never be reached by path. A field and a property with the
                // same name resolve to the field, which matches GetMainValue and SetMainValue.
                var field = type.GetField(mainProperty, 
                    System.Reflection.BindingFlags.Public | 
                    System.Reflection.BindingFlags.Instance);
                
                // GetProperty throws AmbiguousMatchException when several public properties share
                // the name, and the catch below turns that into false.
                var property = type.GetProperty(mainProperty, 
                    System.Reflection.BindingFlags.Public | 
                    System.Reflection.BindingFlags.Instance);

                // Check field first
                if (field != null)
                    return IsAnimatableType(field.FieldType, parts.Length > 1 ? parts[1] : null);

                // Check property second  
                if (property != null)
                    return IsAnimatableType(property.PropertyType, parts.Length > 1 ? parts[1] : null);

                return false;
            }
            catch
            {
                return false;
            }
        }

        public float GetValue(Component component, string propertyPath)
        {
            // An unsupported path reads as 0, which is the same value a real zero gives, so
            // callers cannot tell the two apart from the result.
            if (!IsPropertySupported(component, propertyPath))
                return 0f;

            try
            {
                string[] parts = propertyPath.Split('.');
                string mainProperty = parts[0];
                string subProperty = parts.Length > 1 ? parts[1] : null;

                // GetMainValue returns null for a property without a getter, which
                // IsPropertySupported does not check; such members read as 0.
                object mainValue = GetMainValue(component, mainProperty);
                if (mainValue == null)
                    return 0f;

                // Without a component segment the whole value is converted, so a bool reads as 1
                // or 0 and an enum reads as its underlying number.
                if (string.IsNullOrEmpty(subProperty))
                    return ConvertToFloat(mainValue);

                // Example: a public Color member tint holding (1, 0.5, 0.25, 0.8), read with path
                // "tint.a", returns 0.8.
                return GetSubPropertyValue(mainValue, subProperty);
            }
            catch
            {
                return 0f;
            }
        }

        public void SetValue(Component component, string propertyPath, float value)
        {
            // An unsupported path is ignored, and the caller gets no signal.
            if (!IsPropertySupported(component, propertyPath))
                return;

            try
            {
                string[] parts = propertyPath.Split('.');
                string mainProperty = parts[0];
                string subProperty = parts.Length > 1 ? parts[1] : null;

                // The current value is read even when the whole member is written, because
                // ConvertFromFloat needs its runtime type to choose int, bool or enum conversion.
                // A member that cannot be read is therefore never written.
                object mainValue = GetMainValue(component, mainProperty);
                if (mainValue == null)
                    return;

                if (string.IsNullOrEmpty(subProperty))
                {
                    // Animating the entire property
                    SetMainValue(component, mainProperty, ConvertFromFloat(value, mainValue.GetType()));
                    return;
                }

                // Animating a sub-property
                object newValue = SetSubPropertyValue(mainValue, subProperty, value);
                // Vectors, Color and Quaternion are structs, so SetSubPropertyValue returns a
                // modified copy and the whole member has to be written back; changing the boxed
                // copy alone would leave the component untouched. Example: position (1, 2, 3) with
                // "position.y" and value 5 writes (1, 5, 3).
                SetMainValue(component, mainProperty, newValue);
            }
            catch
            {
                // Silently ignore errors
            }
        }

        /// <summary>
        /// Lists direct animatable members, and vector-type members as their "member.x"-style
        /// sub-members only. Write-only properties are skipped.
        /// </summary>
        public string[] GetSupportedProperties(Component component)
        {
            // A null component yields an empty array rather than null, so callers can iterate the
            // result without a check.
            if (component == null) return new string[0];

            var properties = new System.Collections.Generic.List<string>();
            var type = component.GetType();

            try
            {
                var fields = type.GetFields(System.Reflection.BindingFlags.Public | 
                    System.Reflection.BindingFlags.Instance);
                
                var properties_info = type.GetProperties(System.Reflection.BindingFlags.Public | 
                    System.Reflection.BindingFlags.Instance);

                // Add direct animatable properties
                foreach (var field in fields)
                {
                    // Entries follow reflection order, fields first and then properties, and no
                    // duplicate names are filtered out.
                    AddPropertiesForType(properties, field.Name, field.FieldType);
                }

                foreach (var prop in properties_info)
                {
                    // Read-only properties are still listed; SetValue leaves them unchanged
                    // because SetMainValue requires CanWrite.
                    if (prop.CanRead)
                        AddPropertiesForType(properties, prop.Name, prop.PropertyType);
                }
            }
            catch (System.Exception ex)
            {
                // On a reflection failure the entries gathered so far are kept, so the returned
                // list may be partial.
                Debug.LogWarning($"Failed to get properties for {type.Name}: {ex.Message}");
            }

            return properties.ToArray();
        }

        public string GetDisplayName(Component component, string propertyPath)
        {
            // For a Light component and path "intensity" this produces "Light.intensity". The
            // component must not be null, because its type is read directly.
            return $"{component.GetType().Name}.{propertyPath}";
        }

        private void AddPropertiesForType(System.Collections.Generic.List<string> properties, string propertyName, System.Type propertyType)
        {
            // IsAnimatableType is called here without a component name, so vector types pass it;
            // the second condition keeps their bare names out.
            if (IsAnimatableType(propertyType) && !IsVectorType(propertyType))
            {
                properties.Add(propertyName);
            }

            // Add sub-properties for vector types
            if (IsVectorType(propertyType))
            {
                // Vector members are listed only through their components; the plain member name
                // is left out above.
                var subProps = GetSubProperties(propertyType);
                foreach (string subProp in subProps)
                {
                    // A Quaternion member named rotation produces rotation.x through rotation.w,
                    // which are raw quaternion components, not Euler angles.
                    properties.Add($"{propertyName}.{subProp}");
                }
            }
        }

        private object GetMainValue(Component component, string propertyName)
        {
            var type = component.GetType();
            
            // Try field first
            var field = type.GetField(propertyName, 
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Instance);
            
            // A field wins over a property of the same name, in step with IsPropertySupported.
            if (field != null)
                return field.GetValue(component);

            // Try property second
            var property = type.GetProperty(propertyName, 
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Instance);
            
            // This returns null for a property with no getter. Property getters may also throw,
            // and the callers' catch blocks absorb that.
            if (property != null && property.CanRead)
                return property.GetValue(component);

            return null;
        }

        private void SetMainValue(Component component, string propertyName, object value)
        {
            var type = component.GetType();
            
            // Try field first
            var field = type.GetField(propertyName, 
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Instance);
            
            if (field != null)
            {
                field.SetValue(component, value);
                return;
            }

            // Try property second
            var property = type.GetProperty(propertyName, 
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Instance);
            
            // Read-only properties are skipped silently, so SetValue has no effect on them.
            if (property != null && property.CanWrite)
                property.SetValue(component, value);
        }

        /// <summary>
        /// subProperty matters only for vector types, and scalar types pass regardless of it.
        /// Example: a Color with "x" fails, because Color's components are r, g, b and a.
        /// </summary>
        private bool IsAnimatableType(System.Type type, string subProperty = null)
        {
            // Check if the main type is animatable
            if (type == typeof(float) || type == typeof(int) || 
                type == typeof(bool) || type.IsEnum)
                return true;

            if (IsVectorType(type))
            {
                // For vector types, check if we support the requested subProperty
                return string.IsNullOrEmpty(subProperty) || GetSubProperties(type).Contains(subProperty);
            }

            return false;
        }

        private bool IsVectorType(System.Type type)
        {
            // These are the types whose members are addressed by component letters in
            // GetSubProperties, GetSubPropertyValue and SetSubPropertyValue, so all of those lists
            // must stay in step with this one.
            return type == typeof(Vector2) || type == typeof(Vector3) || 
                   type == typeof(Vector4) || type == typeof(Color) || 
                   type == typeof(Quaternion);
        }

        private string[] GetSubProperties(System.Type type)
        {
            if (type == typeof(Vector2)) return new[] { "x", "y" };
            if (type == typeof(Vector3)) return new[] { "x", "y", "z" };
            if (type == typeof(Vector4)) return new[] { "x", "y", "z", "w" };
            if (type == typeof(Color)) return new[] { "r", "g", "b", "a" };
            if (type == typeof(Quaternion)) return new[] { "x", "y", "z", "w" };
            return new string[0];
        }

        private float GetSubPropertyValue(object mainValue, string subProp)
        {
            // An unknown component name reads as 0. For paths that arrive through GetValue,
            // IsPropertySupported has already filtered such names out.
            if (mainValue is Vector2 v2) return subProp switch { "x" => v2.x, "y" => v2.y, _ => 0f };
            if (mainValue is Vector3 v3) return subProp switch { "x" => v3.x, "y" => v3.y, "z" => v3.z, _ => 0f };
            if (mainValue is Vector4 v4) return subProp switch { "x" => v4.x, "y" => v4.y, "z" => v4.z, "w" => v4.w, _ => 0f };
            if (mainValue is Color c) return subProp switch { "r" => c.r, "g" => c.g, "b" => c.b, "a" => c.a, _ => 0f };
            if (mainValue is Quaternion q) return subProp switch { "x" => q.x, "y" => q.y, "z" => q.z, "w" => q.w, _ => 0f };
            return 0f;
        }

        private object SetSubPropertyValue(object mainValue, string subProp, float value)
        {
            // Each case builds a new struct with one component replaced, and an unknown component
            // name returns the value unchanged. Quaternion components are set directly without
            // renormalising, so the written rotation may not be unit length.
            if (mainValue is Vector2 v2) return subProp switch { "x" => new Vector2(value, v2.y), "y" => new Vector2(v2.x, value), _ => v2 };
            if (mainValue is Vector3 v3) return subProp switch { "x" => new Vector3(value, v3.y, v3.z), "y" => new Vector3(v3.x, value, v3.z), "z" => new Vector3(v3.x, v3.y, value), _ => v3 };
            if (mainValue is Vector4 v4) return subProp switch { "x" => new Vector4(value, v4.y, v4.z, v4.w), "y" => new Vector4(v4.x, value, v4.z, v4.w), "z" => new Vector4(v4.x, v4.y, value, v4.w), "w" => new Vector4(v4.x, v4.y, v4.z, value), _ => v4 };
            if (mainValue is Color c) return subProp switch { "r" => new Color(value, c.g, c.b, c.a), "g" => new Color(c.r, value, c.b, c.a), "b" => new Color(c.r, c.g, value, c.a), "a" => new Color(c.r, c.g, c.b, value), _ => c };
            if (mainValue is Quaternion q) return subProp switch { "x" => new Quaternion(value, q.y, q.z, q.w), "y" => new Quaternion(q.x, value, q.z, q.w), "z" => new Quaternion(q.x, q.y, value, q.w), "w" => new Quaternion(q.x, q.y, q.z, value), _ => q };
            // Any other type passes through unchanged, so SetMainValue writes back the same value
            // it read.
            return mainValue;
        }

        private float ConvertToFloat(object value)
        {
            if (value is float f) return f;
            if (value is int i) return i;
            if (value is double d) return (float)d;
            if (value is bool b) return b ? 1f : 0f;
            // An enum reads as its number.
            if (value is System.Enum e) return System.Convert.ToSingle(e);
            return 0f;
        }

        private object ConvertFromFloat(float value, System.Type targetType)
        {
            if (targetType == typeof(float)) return value;
            // Mathf.RoundToInt rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5
            // becomes 4.
            if (targetType == typeof(int)) return Mathf.RoundToInt(value);
            if (targetType == typeof(double)) return (double)value;
            // The threshold is strict: 0.5 gives false and anything above it gives true, so
            // ConvertToFloat's 1 and 0 round-trip.
            if (targetType == typeof(bool)) return value > 0.5f;
            // An enum gets the member of the rounded number.
            if (targetType.IsEnum) return System.Enum.ToObject(targetType, Mathf.RoundToInt(value));
            // Other unmatched targets receive a boxed float, and field.SetValue is expected to
            // reject that. The outer catch swallows the rejection.
            return value;
        }
    }
}
