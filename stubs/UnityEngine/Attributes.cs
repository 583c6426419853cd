// Stands in for the Unity engine's script attributes (editor hints have no effect off the engine;
// RequireComponent makes AddComponent add the required components first).
using System;

namespace UnityEngine
{
    public class PropertyAttribute : Attribute { }

    /// <summary>
    /// Unlike Unity, which keeps header, height and tooltip in public fields, these stubs ignore
    /// their arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.All)]
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.All)]
    public class InspectorNameAttribute : PropertyAttribute { public InspectorNameAttribute(string displayName) { } }

    [AttributeUsage(AttributeTargets.All)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Unity's public m_Type0 to m_Type2 fields have no counterpart here.
        /// </summary>
        private readonly Type first;
        private readonly Type second;

        public RequireComponent(Type requiredComponent) { first = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { first = requiredComponent; second = requiredComponent2; }

        internal Type[] Types() { return new[] { first, second }; }
    }
}
