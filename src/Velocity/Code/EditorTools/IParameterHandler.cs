/*
 * Editor-tools contract for driving a component's float values by property path. CanHandle says
 * whether a handler fits a component; the handler then lists supported paths and display names,
 * and gets or sets values.
 */
using UnityEngine;

namespace Velocity.Code.EditorTools
{
    public interface IParameterHandler
    {
        bool CanHandle(Component component);
        bool IsPropertySupported(Component component, string propertyPath);
        float GetValue(Component component, string propertyPath);
        void SetValue(Component component, string propertyPath, float value);
        string[] GetSupportedProperties(Component component);
        string GetDisplayName(Component component, string propertyPath);
    }
}
