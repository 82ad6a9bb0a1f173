using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is global state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts the program anew, with a data folder of its own.
    public abstract class Play : IDisposable
    {
        protected const string TITLE = "Resources/scene/title";
        protected const string NOVEL = "/gm(Clone)/ui02/novel/";
        protected const string MESSAGE = NOVEL + "message/text";
        protected const string CLICKLAYER = NOVEL + "clicklayer";
        protected const string CHOICE = NOVEL + "select/novel-select(Clone)";
        protected static readonly Color ORANGE = new Color(1, 0.4745098f, 0);
        protected readonly string sData = Path.Combine(Path.GetTempPath(), "novel-test-" + Guid.NewGuid().ToString("N"));

        protected Play()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", sData);
            Host.Reset();
        }

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(sData)) Directory.Delete(sData, true);
        }

        protected static UserData User { get { return Util.SingletonMonoBehaviour<UserData>.Instance; } }
        protected static Sound Sound { get { return Util.SingletonMonoBehaviour<Sound>.Instance; } }

        // The title, with its buttons faded in.
        protected static void Boot()
        {
            Host.Boot(TITLE);
            Host.Run(2.5f);
        }

        protected static void Click(string sPath, int n = 1, float fWait = 1.5f)
        {
            Assert.Null(Host.Click(sPath, n));
            Host.Run(fWait);
        }

        // Runs frames until f holds, for at most fMax seconds.
        protected static void Until(Func<bool> f, float fMax = 10)
        {
            for (int i = 0; i < fMax * 60 && !f(); i++) Host.Frame();
            Assert.True(f());
        }

        // Clicks the story on until f holds.
        protected static void ClickUntil(Func<bool> f)
        {
            for (int i = 0; i < 20 && !f(); i++)
            {
                Host.Click(CLICKLAYER);
                Host.Run(1.5f);
            }
            Assert.True(f());
        }

        protected static GameObject Find(string sPath) { return GameObject.Find(sPath); }
        protected static Text Label(string sPath) { return Find(sPath).GetComponent<Text>(); }
        protected static bool Shows(string s) { return Label(MESSAGE).text.Contains(s); }
        protected static float Alpha(string sPath) { return Find(sPath).GetComponent<CanvasGroup>().alpha; }

        // From the title through name entry into the story.
        protected static void NewGame()
        {
            Boot();
            Click("/ui/button/start");
            Assert.True(Host.Type("/ui/input-name/Text", "ユウ"));
            Click("/ui/button-ok");
            Assert.Equal("Resources/scene/main", Host.Scene);
        }

        // Quits and starts the program again on the same data folder.
        protected static void Restart()
        {
            Host.Quit();
            Host.Reset();
            Host.Boot(TITLE);
            Host.Frame();
        }
    }
}
