// Stand-in for the Unity engine (UnityEngine): Resources, scenes and prefabs. Scenes and prefabs
// are not Unity files here but plain lists under Resources/ (see Blueprint below).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // <path>.txt gives a TextAsset, <path>.prefab a prefab, <path>.png a Sprite named by the path;
    // anything else (sound, missing art) gives null.
    public static class Resources
    {
        public static Object Load(string path)
        {
            string s = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(s + ".txt")) return new TextAsset(File.ReadAllText(s + ".txt"));
            if (File.Exists(s + ".prefab")) return new GameObject(Path.GetFileName(path), new Blueprint(s + ".prefab"));
            if (File.Exists(s + ".png")) return new Sprite { name = path };
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
    }

    /// <summary>
    /// A prefab or scene as a plain list, one object a line: its path ("ui/button/start"), then the
    /// type name of each component, each followed by the settings that the code relies on
    /// (field=value; a Button's onClick=Method calls Method on the nearest component up the
    /// hierarchy that has it, as Unity's inspector wiring does; an Image's sprite=PATH is the
    /// picture that Resources.Load gives for PATH). Lines starting with ';' are notes.
    /// </summary>
    internal class Blueprint
    {
        readonly string[] asLine;

        internal Blueprint(string sFile)
        {
            asLine = File.ReadAllLines(sFile);
        }

        // Builds the objects into the current scene and returns its root objects.
        internal List<GameObject> Build()
        {
            var aRoot = new List<GameObject>();
            var hMade = new Dictionary<string, GameObject>();
            var aAwake = Host.aAwake = new List<Component>();
            foreach (string sLine in asLine)
            {
                string[] a = sLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0 || a[0].StartsWith(";")) continue;
                GameObject go = Make(a[0].TrimStart('/'), hMade, aRoot);
                object oTarget = go.transform;
                for (int i = 1; i < a.Length; i++)
                {
                    int n = a[i].IndexOf('=');
                    if (n < 0)
                    {
                        Type t = Host.FindType(a[i]);
                        oTarget = go.GetComponent(t) ?? go.AddComponent(t);
                    }
                    else Set(go, oTarget, a[i].Substring(0, n), a[i].Substring(n + 1));
                }
            }
            Host.aAwake = null;
            foreach (Component c in aAwake) Host.Send(c, "Awake");
            return aRoot;
        }

        static GameObject Make(string sPath, Dictionary<string, GameObject> hMade, List<GameObject> aRoot)
        {
            GameObject go;
            if (hMade.TryGetValue(sPath, out go)) return go;
            int n = sPath.LastIndexOf('/');
            go = new GameObject(sPath.Substring(n + 1));
            if (n < 0) aRoot.Add(go);
            else go.transform.SetParent(Make(sPath.Substring(0, n), hMade, aRoot).transform, false);
            hMade[sPath] = go;
            return go;
        }

        static void Set(GameObject go, object o, string sKey, string sValue)
        {
            FieldInfo f = o.GetType().GetField(sKey);
            PropertyInfo p = o.GetType().GetProperty(sKey);
            Type t = (f != null) ? f.FieldType : p.PropertyType;
            if (t == typeof(UnityEvent))
            {
                ((UnityEvent)p.GetValue(o)).AddListener(() => Host.SendUp(go, sValue));
                return;
            }
            object v;
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color))
            {
                float[] a = Array.ConvertAll(sValue.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
                v = (t == typeof(Vector2)) ? new Vector2(a[0], a[1]) : (t == typeof(Vector3)) ? new Vector3(a[0], a[1], a[2]) : (object)new Color(a[0], a[1], a[2], a[3]);
            }
            else if (t == typeof(Sprite)) v = Resources.Load(sValue, t);
            else v = Convert.ChangeType(sValue, t, CultureInfo.InvariantCulture);
            if (f != null) f.SetValue(o, v);
            else p.SetValue(o, v);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int nHandle;

        public GameObject[] GetRootGameObjects()
        {
            int n = nHandle;
            return Host.aRoot.FindAll(go => go.nScene == n).ToArray();
        }
    }

    public static class SceneManager
    {
        // At the end of the frame the current scene's objects go (not those kept by
        // DontDestroyOnLoad) and the scene's list, <path>.scene, is built.
        public static void LoadScene(string sceneName)
        {
            Host.sPending = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { nHandle = Host.nScene };
        }
    }
}
