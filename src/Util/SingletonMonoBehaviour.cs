using UnityEngine;

namespace Util
{
/// <summary>
/// The one live instance of T, found among the loaded objects when first asked for.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so it is looked up again.
            if(instance == null) {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
}
