// Stand-in for the Unity player: loads the first scene, runs the frames, and takes the user's
// commands from standard input, one a line. After each it runs a second of frames and prints what
// the screen shows. Nothing is drawn or heard; see the README.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static void Main()
    {
        Host.Boot("Resources/scene/title");
        Host.Run(2);
        Show();
        string sLine;
        while ((sLine = Console.ReadLine()) != null)
        {
            string[] a = sLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            if (a[0] == "quit") break;
            if (a[0] == "click" && a.Length > 1)
            {
                string s = Host.Click(a[1], (a.Length > 2) ? int.Parse(a[2]) : 1);
                if (s != null) Console.WriteLine("(click dropped: " + s + ")");
            }
            else if (a[0] == "type" && a.Length > 1)
            {
                if (!Host.Type(a[1], (a.Length > 2) ? a[2] : string.Empty)) Console.WriteLine("(no text at " + a[1] + ")");
            }
            else if (a[0] == "wait" && a.Length > 1) Host.Run(float.Parse(a[1], CultureInfo.InvariantCulture) - 1);
            else
            {
                Console.WriteLine("commands: click PATH [N] | type PATH TEXT | wait SECONDS | quit");
                continue;
            }
            Host.Run(1);
            Show();
        }
        Host.Quit();
    }

    // The scene, each visible non-empty Text, each visible Image that holds a picture, the BGM,
    // the volume and the screen mode.
    static void Show()
    {
        Console.WriteLine("== " + Host.Scene);
        foreach (GameObject go in Host.Roots)
            foreach (Graphic o in go.GetComponentsInChildren<Graphic>(false))
            {
                if (!Visible(o)) continue;
                if (o is Text oText && oText.text.Trim().Length > 0)
                    Console.WriteLine(Path(o.transform) + ": " + oText.text.Replace("\n", "\\n")
                        + ((o.color.r < 1 || o.color.g < 1 || o.color.b < 1) ? "  (colour " + o.color + ")" : string.Empty));
                else if (o is Image oImage && oImage.sprite != null)
                    Console.WriteLine(Path(o.transform) + ": picture " + oImage.sprite.name);
            }
        Console.WriteLine("bgm: " + (Util.SingletonMonoBehaviour<Sound>.Instance?.GetBGM() ?? "none")
            + ", volume: " + AudioListener.volume + ", fullscreen: " + Screen.fullScreen + " " + Screen.width + "x" + Screen.height);
    }

    // On screen (within the canvas) and not faded out.
    static bool Visible(Graphic o)
    {
        float fAlpha = o.color.a;
        for (Transform t = o.transform; t != null; t = t.parent)
        {
            CanvasGroup oCG = t.GetComponent<CanvasGroup>();
            if (oCG != null) fAlpha *= oCG.alpha;
        }
        Vector3 v = o.transform.position;
        return o.enabled && fAlpha > 0.01f
            && Math.Abs(v.x) < Screen.width / 2 && Math.Abs(v.y) < Screen.height / 2;
    }

    static string Path(Transform t)
    {
        return (t.parent == null) ? "/" + t.name : Path(t.parent) + "/" + t.name;
    }
}
