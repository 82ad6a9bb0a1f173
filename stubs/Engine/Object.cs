// Stand-in for the Unity engine (UnityEngine): the object model that the game's scripts use.
// It is not Unity; it keeps just enough of its rules for the scripts to run (see the README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string sName = string.Empty;
        internal bool bDestroyed;

        public string name
        {
            get { return (this is Component c) ? c.gameObject.name : sName; }
            set { if (this is Component c) c.gameObject.name = value; else sName = value; }
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool bX = x is null || x.bDestroyed;
            bool bY = y is null || y.bDestroyed;
            if (bX || bY) return bX && bY;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return (o is Object x) ? this == x : (o is null && bDestroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }

        // Only prefabs loaded from Resources are instantiated: they are built anew from their list.
        public static T Instantiate<T>(T original) where T : Object
        {
            // A component passed as original fails this cast and a scene object has no blueprint,
            // so both throw here, where Unity clones either.
            GameObject oPrefab = (GameObject)(Object)original;
            GameObject go = oPrefab.oBlueprint.Build()[0];
            go.name = oPrefab.name + "(Clone)";
            return (T)(Object)go;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T o = Instantiate(original);
            GameObject go = (GameObject)(Object)o;
            go.transform.position = position;
            go.transform.localRotation = rotation;
            return o;
        }

        // Done at the end of the frame.
        public static void Destroy(Object o)
        {
            if (o != null) Host.aDestroy.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            Transform t = (o as GameObject)?.transform ?? ((Component)o).transform;
            while (t.parent is not null) t = t.parent;
            t.gameObject.nScene = -1;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type t)
        {
            foreach (GameObject go in Host.Objects())
                foreach (Component c in go.GetComponentsInChildren<Component>(false))
                    if (t.IsInstanceOfType(c)) return c;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> aComponent = new List<Component>();
        internal int nScene;
        internal Blueprint oBlueprint;
        bool bActive = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform, where Unity gives a new GameObject a plain
            // Transform, so GetComponent<RectTransform>() finds one here but null in Unity.
            aComponent.Add(new RectTransform { oGameObject = this });
            nScene = Host.nScene;
            Host.aRoot.Add(this);
        }

        // A prefab asset: not in any scene, only instantiated.
        internal GameObject(string name, Blueprint oBlueprint)
        {
            this.name = name;
            this.oBlueprint = oBlueprint;
        }

        public Transform transform { get { return (Transform)aComponent[0]; } }
        public int layer { get; set; }
        public bool activeSelf { get { return bActive; } }
        public bool activeInHierarchy
        {
            get { return bActive && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, which Unity sends on this
        /// change.
        /// </summary>
        public void SetActive(bool value) { bActive = value; }

        public T GetComponent<T>()
        {
            foreach (Component c in aComponent) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type t)
        {
            return aComponent.Find(c => t.IsInstanceOfType(c));
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Outside a build, Awake is sent at once even on an inactive object, where Unity holds it
        /// until the object is first active.
        /// </summary>
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.oGameObject = this;
            aComponent.Add(c);
            JsonUtility.InitFields(c);
            // While a prefab or scene is built, Awake waits until all of it is there.
            if (Host.aAwake != null) Host.aAwake.Add(c);
            else Host.Send(c, "Awake");
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var a = new List<T>();
            if (!includeInactive && !activeInHierarchy) return a.ToArray();
            foreach (Component c in aComponent) if (c is T t) a.Add(t);
            foreach (Transform child in transform.aChild) a.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return a.ToArray();
        }

        // By path from a root object, as "/ui/cg/01-01/bg/img"; only an active object is found.
        public static GameObject Find(string name)
        {
            // A name with no slash finds only a root object here, while Unity searches all active
            // objects for that name.
            return Host.Find(name).Find(go => go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject oGameObject;

        public GameObject gameObject { get { return oGameObject; } }
        public Transform transform { get { return oGameObject.transform; } }
        public T GetComponent<T>() { return oGameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    // Awake, Start, Update, OnDestroy and OnApplicationQuit are called by name, as Unity does.
    public class MonoBehaviour : Behaviour
    {
        internal bool bStarted;
    }

    // World positions add up the local positions (no rotation or scale of the parents).
    public class Transform : Component
    {
        internal readonly List<Transform> aChild = new List<Transform>();
        Transform oParent;
        internal Vector3 vEuler;

        public Transform parent
        {
            get { return oParent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 v = position;
            if (oParent is null) Host.aRoot.Remove(gameObject);
            else oParent.aChild.Remove(this);
            oParent = p;
            if (p is null)
            {
                gameObject.nScene = Host.nScene;
                Host.aRoot.Add(gameObject);
            }
            else p.aChild.Add(this);
            if (worldPositionStays) position = v;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string s in n.Split('/'))
            {
                t = t.aChild.Find(c => c.name == s);
                if (t is null) return null;
            }
            return t;
        }

        public int childCount { get { return aChild.Count; } }
        public Transform GetChild(int index) { return aChild[index]; }

        public Vector3 localPosition { get; set; }
        public Vector3 position
        {
            get { return (oParent is null) ? localPosition : oParent.position + localPosition; }
            set { localPosition = (oParent is null) ? value : value - oParent.position; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(vEuler.x, vEuler.y, vEuler.z); }
            set { vEuler = value.eulerAngles; }
        }

        public Vector3 localEulerAngles
        {
            get { return new Vector3(Angle(vEuler.x), Angle(vEuler.y), Angle(vEuler.z)); }
            set { vEuler = value; }
        }

        public Vector3 localScale { get; set; } = Vector3.one;

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            vEuler = vEuler + new Vector3(xAngle, yAngle, zAngle);
        }

        static float Angle(float f)
        {
            f %= 360;
            return (f < 0) ? f + 360 : f;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// The rect is centred on the pivot and sized by sizeDelta alone, as in Unity only for a
        /// centred pivot with anchors together: (200, 100) gives x -100, y -50.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}
