// Stand-in for the Unity player's loop: it loads scenes, runs frames and hands on the user's
// clicks and typing. The player program (stubs/Player) and the tests drive the game through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> aRoot = new List<GameObject>();
        internal static readonly List<Object> aDestroy = new List<Object>();
        internal static readonly Dictionary<string, float> hAxis = new Dictionary<string, float>();
        static readonly Dictionary<string, Type> hType = new Dictionary<string, Type>();
        internal static List<Component> aAwake;
        internal static int nScene;
        internal static string sScene, sPending;

        // The path of the scene on show.
        public static string Scene { get { return sScene; } }

        // The root objects, the scene's and those kept across scenes.
        public static GameObject[] Roots { get { return aRoot.ToArray(); } }

        public static void Boot(string sFirstScene)
        {
            LoadNow(sFirstScene);
        }

        // Ends everything, as a new start of the program would.
        public static void Reset()
        {
            foreach (GameObject go in aRoot.ToArray()) Kill(go);
            aDestroy.Clear();
            hAxis.Clear();
            sPending = sScene = null;
            nScene = 0;
            DG.Tweening.DOTween.aTween.Clear();
            AudioListener.volume = 1;
            Screen.SetResolution(1280, 720, false, 60);
        }

        // One frame: pending Starts, Updates, the tweens, then the destroys and a scene load.
        public static void Frame()
        {
            List<MonoBehaviour> a = Behaviours();
            foreach (MonoBehaviour b in a) if (!b.bStarted && Live(b)) { b.bStarted = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in a) if (b.bStarted && Live(b)) Send(b, "Update");
            DG.Tweening.DOTween.Update(Time.deltaTime);
            Object[] ao = aDestroy.ToArray();
            aDestroy.Clear();
            foreach (Object o in ao) Kill(o);
            if (sPending != null)
            {
                string s = sPending;
                sPending = null;
                LoadNow(s);
            }
        }

        public static void Run(float fSeconds)
        {
            for (int i = (int)Math.Round(fSeconds / Time.deltaTime); i > 0; i--) Frame();
        }

        /// <summary>
        /// Clicks the n-th object on this path (1 for the first, as among several same-named
        /// choices), as a pointer would. Returns null, or why the click was dropped.
        /// </summary>
        public static string Click(string sPath, int n = 1)
        {
            List<GameObject> a = Find(sPath);
            if (a.Count < n || !a[n - 1].activeInHierarchy) return "nothing to click at " + sPath;
            GameObject go = a[n - 1];
            EventSystem oES = Object.FindObjectOfType<EventSystem>();
            if (oES == null || !oES.enabled) return "the EventSystem is off";
            Graphic oG = go.GetComponent<Graphic>();
            if (oG == null || !oG.enabled || !oG.raycastTarget) return "not a raycast target";
            for (Transform t = go.transform; t is not null; t = t.parent)
            {
                CanvasGroup oCG = t.GetComponent<CanvasGroup>();
                if (oCG != null && !oCG.blocksRaycasts) return "a CanvasGroup takes no clicks";
            }
            Button oB = go.GetComponent<Button>();
            if (oB == null || !oB.enabled) return "not a button";
            try { oB.onClick.Invoke(); }
            catch (Exception e) { Debug.Log(e); }
            return null;
        }

        // Types a text into the Text at this path (the name entry).
        public static bool Type(string sPath, string sText)
        {
            GameObject go = GameObject.Find(sPath);
            Text oText = (go == null) ? null : go.GetComponent<Text>();
            if (oText == null) return false;
            oText.text = sText;
            return true;
        }

        // The mouse wheel and other axes that Input.GetAxis reads.
        public static void SetAxis(string sName, float f)
        {
            hAxis[sName] = f;
        }

        // Sends OnApplicationQuit to every object.
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationQuit");
        }

        // The scripts on the active objects.
        static List<MonoBehaviour> Behaviours()
        {
            var a = new List<MonoBehaviour>();
            foreach (GameObject go in Objects()) a.AddRange(go.GetComponentsInChildren<MonoBehaviour>(false));
            return a;
        }

        // The active root objects.
        internal static List<GameObject> Objects()
        {
            return aRoot.FindAll(go => go.activeSelf);
        }

        // Every object on this path, from a root object down.
        internal static List<GameObject> Find(string sPath)
        {
            string[] a = sPath.TrimStart('/').Split('/');
            var at = new List<Transform>();
            foreach (GameObject go in aRoot) if (go.name == a[0]) at.Add(go.transform);
            for (int i = 1; i < a.Length; i++)
            {
                var atNext = new List<Transform>();
                foreach (Transform t in at) atNext.AddRange(t.aChild.FindAll(c => c.name == a[i]));
                at = atNext;
            }
            return at.ConvertAll(t => t.gameObject);
        }

        // A component type by its name, in this program or the game's scripts that it references.
        internal static Type FindType(string sName)
        {
            Type t;
            if (hType.TryGetValue(sName, out t)) return t;
            foreach (Assembly oA in AppDomain.CurrentDomain.GetAssemblies())
                foreach (AssemblyName oN in oA.GetReferencedAssemblies())
                    try { Assembly.Load(oN); } catch (IOException) {}
            foreach (Assembly oA in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type o in oA.GetExportedTypes())
                    if (typeof(Component).IsAssignableFrom(o)) hType[o.Name] = o;
            return hType[sName];
        }

        // Calls a message method by name, as Unity does; an exception is logged, not thrown.
        internal static void Send(Component c, string sMethod)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(sMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
                return;
            }
        }

        // Calls a public method on the nearest component up the hierarchy that has it.
        internal static void SendUp(GameObject go, string sMethod)
        {
            for (Transform t = go.transform; t is not null; t = t.parent)
                foreach (Component c in t.gameObject.aComponent)
                {
                    MethodInfo m = c.GetType().GetMethod(sMethod, System.Type.EmptyTypes);
                    if (m == null) continue;
                    m.Invoke(c, null);
                    return;
                }
        }

        static bool Live(MonoBehaviour b)
        {
            return !b.bDestroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        static void LoadNow(string sPath)
        {
            foreach (GameObject go in aRoot.ToArray()) if (go.nScene == nScene) Kill(go);
            nScene++;
            sScene = sPath;
            new Blueprint(Path.Combine(AppContext.BaseDirectory, sPath + ".scene")).Build();
        }

        static void Kill(Object o)
        {
            if (o.bDestroyed) return;
            o.bDestroyed = true;
            if (o is GameObject go)
            {
                Transform t = go.transform;
                if (t.parent is null) aRoot.Remove(go);
                else t.parent.aChild.Remove(t);
                foreach (Transform child in t.aChild.ToArray()) Kill(child.gameObject);
                foreach (Component c in go.aComponent)
                {
                    if (c is MonoBehaviour b && b.bStarted) Send(b, "OnDestroy");
                    c.bDestroyed = true;
                }
            }
            else ((Component)o).gameObject.aComponent.Remove((Component)o);
        }
    }
}
