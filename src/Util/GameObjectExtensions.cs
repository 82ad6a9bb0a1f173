/*
 * Extension methods that parent a GameObject under another object. They reset its local position,
 * rotation and scale, and give it the parent's layer; the Component overload uses that component's
 * GameObject.
 */
using UnityEngine;

namespace Util
{
public static class GameObjectExtensions
{
    public static void SafeSetParent(this GameObject self, GameObject parent)
    {
        Transform transform = self.transform;
        transform.parent        = parent.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale    = Vector3.one;
        self.layer              = parent.layer;
    }

    public static void SafeSetParent(this GameObject self, Component parent)
    {
        self.SafeSetParent(parent.gameObject);
    }
}
}
