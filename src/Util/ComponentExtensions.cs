/*
 * Extension methods that parent a component's GameObject under another object. They reset local
 * position, rotation and scale, and copy the parent's layer; the Component overload forwards to
 * the GameObject one.
 */
using UnityEngine;

namespace Util
{
public static class ComponentExtensions
{
    public static void SafeSetParent(this Component self, GameObject parent)
    {
        Transform transform = self.transform;
        transform.parent        = parent.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale    = Vector3.one;
        self.gameObject.layer   = parent.layer;
    }

    public static void SafeSetParent(this Component self, Component parent)
    {
        self.SafeSetParent(parent.gameObject);
    }
}
}
