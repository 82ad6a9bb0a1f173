/*
 * Static helpers for objects on the XZ plane: distance and bearing between two objects, a per-call
 * turn toward a target yaw, clamping to a square field, loading and placing prefabs, and clearing
 * children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util
{
// ------------------------------------------------------------------
public static class Common
{
    public static double CalcDistance(GameObject goMe, GameObject goTarget)
    {
        // Negating both points leaves their difference's size unchanged, so the result is the
        // plain XZ distance; y is ignored.
        double playerX = -(goTarget.transform.position.x);
        double playerZ = -(goTarget.transform.position.z);
        double petX    = -(goMe.transform.position.x);
        double petZ    = -(goMe.transform.position.z);

        return System.Math.Sqrt((petZ-playerZ)*(petZ-playerZ)+(petX-playerX)*(petX-playerX));
    }

    public static double CalcDegree(GameObject goMe, GameObject goTarget)
    {
        double playerX = -(goTarget.transform.position.x);
        double playerZ = -(goTarget.transform.position.z);
        double petX    = -(goMe.transform.position.x);
        double petZ    = -(goMe.transform.position.z);

        // The vector runs from goMe to goTarget, and Atan2(x, z) measures from +Z toward +X. A
        // target straight ahead on +Z gives 0, one on +X gives 90, and negatives are shifted into
        // 0 to 360.
        double radian = System.Math.Atan2(petX-playerX, petZ-playerZ);
        double degree = radian*180/System.Math.PI;
        if(degree < 0) degree +=360;
        return degree;
    }

    public static void Rotate(GameObject go, float goalY, float speed)
    {
        // goalY is moved by 360 so the turn takes the short way. With current 10 and goal 350,
        // goal becomes -10 and the object turns by -speed. With current 350 and goal 10, goal
        // becomes 370 and it turns by +speed.
        if(go.transform.localEulerAngles.y+180 < goalY) {
            goalY-=360;
        }
        else if(go.transform.localEulerAngles.y-180 > goalY && 0 <=goalY) {
            goalY+=360;
        }
        // Once within one step of the goal, the yaw snaps to it; otherwise each call turns by
        // exactly speed degrees.
        if(System.Math.Abs(go.transform.localEulerAngles.y-goalY) < speed) {
            go.transform.localEulerAngles = new Vector3(0, goalY, 0);
        }
        else if(go.transform.localEulerAngles.y < goalY) {
            go.transform.Rotate(0, speed, 0);
        }
        else if(go.transform.localEulerAngles.y > goalY) {
            go.transform.Rotate(0, -speed, 0);
        }
    }

    public static void Clamp4Field(GameObject go)
    {
        // The field is the square from -250 to 250 on x and z; y is kept.
        float x = Mathf.Clamp(go.transform.position.x, -250.0f, 250.0f);
        float z = Mathf.Clamp(go.transform.position.z, -250.0f, 250.0f);

        go.transform.position = new Vector3(x, go.transform.position.y, z);
    }

    public static GameObject CreatePrefab(string path, GameObject goParent, Vector3 vPos, Vector3 vRot)
    {
        var obj = (GameObject)Resources.Load(path);
        var go = GameObject.Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity);
        go.transform.SetParent(goParent.transform);
        // Local position and rotation are set after SetParent, so they are relative to goParent.
        go.transform.localPosition = vPos;
        go.transform.localRotation = Quaternion.Euler(vRot.x, vRot.y, vRot.z);
        return go;
    }

    public static void DestroyChildren(GameObject goParent)
    {
        // Walking from the last child down keeps the remaining indices valid while iterating.
        for(int i=goParent.transform.childCount-1; i>=0; i--) {
            var go = goParent.transform.GetChild(i).gameObject;
            GameObject.Destroy(go);
        }
    }
}
}
