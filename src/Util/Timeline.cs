using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Util
{
/// <summary>
/// The tweens linked to the scene's objects.
/// </summary>
public static class Timeline
{
    /// <summary>
    /// Kills the tweens that act on the objects of the scene being left. Objects kept across
    /// scenes keep theirs.
    /// </summary>
    public static void ClearLink()
    {
        foreach(GameObject go in SceneManager.GetActiveScene().GetRootGameObjects()) {
            foreach(Component o in go.GetComponentsInChildren<Component>(true)) {
                DOTween.Kill(o);
            }
        }
    }
}
}
