/*
 * Builds small GameObject hierarchies by hand or from prefabs, adds one control or helper to them
 * and steps simulated time to check motion, fades, callbacks and values. Make and Flower give the
 * shapes that the flower controls animate. The Gauge test traces stacked widths, the Common test
 * traces distances, turns and clamps with worked numbers, and the Sound test traces volumes
 * through fade-ins and fade-outs. The last test boots the game to check that pushing and popping
 * scenes keeps User.aScene in step with the loaded scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Util;
using Xunit;

namespace Tests
{
    // The controls and utilities of src/Ui and src/Util, on objects built as a scene would hold them.
    public class UiTests : Play
    {
        /// <summary>
        /// Creates an object with the given name, under goParent when one is given and otherwise at
        /// the scene root.
        /// </summary>
        static GameObject Make(string sName, GameObject goParent = null)
        {
            var go = new GameObject(sName);
            if (goParent != null) go.transform.SetParent(goParent.transform);
            return go;
        }

        /// <summary>
        /// Adds a flower object with an image-flower child under go and returns the inner one. Its
        /// scale and rotation are what the flower tests read.
        /// </summary>
        static GameObject Flower(GameObject go)
        {
            return Make("image-flower", Make("flower", go));
        }

        [Fact]
        public void ButtonFlowerFloatsWhileEnabledAndDimsWhenNot()
        {
            GameObject go = Make("button");
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Button>();
            Make("Text", go).AddComponent<Text>();
            var o = go.AddComponent<Ui.ButtonFlower>();
            Host.Run(0.5f);
            // Half a second after it starts, the button has floated above its starting y of 0.
            Assert.True(go.transform.localPosition.y > 0);

            // Turning touch off stops the float: the y read at 0.4 seconds is the same 0.4 seconds
            // later. The Button is disabled, and the group dims to alpha 0.4.
            o.SetTouchAction(false);
            Host.Run(0.4f);
            float fY = go.transform.localPosition.y;
            Host.Run(0.4f);
            Assert.Equal(fY, go.transform.localPosition.y);
            Assert.False(go.GetComponent<Button>().enabled);
            Assert.Equal(0.4f, go.GetComponent<CanvasGroup>().alpha, 3);

            // Turning touch on again resumes the motion and brings the group back to alpha 1.
            o.SetTouchAction(true);
            Host.Run(0.4f);
            Assert.NotEqual(fY, go.transform.localPosition.y);
            Assert.Equal(1, go.GetComponent<CanvasGroup>().alpha, 3);
        }

        [Fact]
        public void ClickableFlowerBouncesAndCallsOnClickWhileEnabled()
        {
            Make("EventSystem").AddComponent<EventSystem>();
            GameObject go = Object.Instantiate(Resources.Load("prefab/ui/novel-select")) as GameObject;
            var o = go.GetComponent<Ui.ClickableFlower>();
            int n = 0;
            o.OnClick = () => n++;
            Host.Run(0.1f);
            Transform oFlower = go.transform.Find("flower/image-flower");

            // A click calls OnClick once and bounces the flower past 1.1 scale, and it is back to
            // 1 half a second later.
            Assert.Null(Host.Click("/novel-select(Clone)"));
            Host.Run(0.2f);
            Assert.Equal(1, n);
            Assert.True(oFlower.localScale.x > 1.1f);
            Host.Run(0.5f);
            Assert.Equal(1, oFlower.localScale.x, 3);

            // With Enable false a click neither calls OnClick nor bounces the flower.
            // SetTouchAction(false) dims the CanvasGroup to 0.4 on its own.
            o.Enable = false;
            Host.Click("/novel-select(Clone)");
            Host.Run(0.2f);
            Assert.Equal(1, n);
            Assert.Equal(1, oFlower.localScale.x, 3);
            o.SetTouchAction(false);
            Host.Run(0.4f);
            Assert.Equal(0.4f, go.GetComponent<CanvasGroup>().alpha, 3);
        }

        [Fact]
        public void ListViewItemCallsBackAndSwaysOnlyWithAFlower()
        {
            var aRow = new List<Ui.ListViewItem>();
            int n = 0;
            // Two rows are built, the first with a flower and the second without, and both count
            // into n.
            foreach (bool bFlower in new[] { true, false })
            {
                GameObject go = Make("row");
                go.AddComponent<CanvasGroup>();
                Make("text", go).AddComponent<Text>();
                if (bFlower) Flower(go);
                var o = go.AddComponent<Ui.ListViewItem>();
                o.cb = () => n++;
                aRow.Add(o);
            }
            Host.Run(0.2f);
            Transform oFlower = aRow[0].transform.Find("flower/image-flower");
            // The row with a flower sways, and after 0.2 seconds its flower is tilted between 1
            // and 10 degrees.
            Assert.InRange(oFlower.localEulerAngles.z, 1, 10);

            // Both rows call back, n reaching 2, and the flower row bounces past 1.1 scale. The
            // row without a flower takes the click as well.
            aRow[0].OnClick();
            aRow[1].OnClick();
            Host.Run(0.2f);
            Assert.Equal(2, n);
            Assert.True(oFlower.localScale.x > 1.1f);
        }

        [Fact]
        public void GaugeStacksWidthsClampedToTheBack()
        {
            GameObject go = Make("gauge");
            // Five front bars, front01 to front05, lie over a back 200 wide, and each width is a
            // fraction of that back width.
            for (int i = 1; i <= 5; i++) Make("front0" + i, go).AddComponent<Image>();
            ((RectTransform)Make("back", go).transform).sizeDelta = new Vector2(200, 10);
            Make("text", go).AddComponent<Text>();
            var o = go.AddComponent<Ui.Gauge>();

            // The widths stack, so each bar is the running sum up to its index. Index 0 at 0.2
            // gives 40, and index 1 at 0.3 gives (0.2 + 0.3) × 200 = 100, which front05 also
            // holds. Indexes 5 and -1 lie outside the five bars and change none of them.
            o.SetStackValue(0, 0.2f);
            o.SetStackValue(1, 0.3f);
            o.SetStackValue(5, 0.5f);
            o.SetStackValue(-1, 0.5f);
            Host.Run(0.3f);
            Assert.Equal(40, ((RectTransform)go.transform.Find("front01")).sizeDelta.x, 3);
            Assert.Equal(100, ((RectTransform)go.transform.Find("front02")).sizeDelta.x, 3);
            Assert.Equal(100, ((RectTransform)go.transform.Find("front05")).sizeDelta.x, 3);

            // Index 2 at 0.9 brings the sum to 1.4, which is clamped to the full back width of
            // 200.
            o.SetStackValue(2, 0.9f);
            Host.Run(0.3f);
            Assert.Equal(200, ((RectTransform)go.transform.Find("front03")).sizeDelta.x, 3);
        }

        [Fact]
        public void ScrollHandleMovesItsScrollbarByTheWheel()
        {
            GameObject go = Make("scroll");
            go.AddComponent<Scrollbar>().value = 0.5f;
            go.AddComponent<Ui.ScrollHandle>();
            // A wheel axis of 0.1 in one frame raises the value from 0.5 to 0.52, a fifth of the
            // axis, and -0.1 brings it back.
            Host.SetAxis("Mouse ScrollWheel", 0.1f);
            Host.Frame();
            Assert.Equal(0.52f, go.GetComponent<Scrollbar>().value, 4);
            Host.SetAxis("Mouse ScrollWheel", -0.1f);
            Host.Frame();
            Assert.Equal(0.5f, go.GetComponent<Scrollbar>().value, 4);
        }

        [Fact]
        public void CommonMeasuresTurnsClampsAndMakesObjects()
        {
            GameObject goMe = Make("me");
            GameObject goTarget = Make("target");
            goTarget.transform.position = new Vector3(3, 9, 4);
            // The distance leaves out y: (3, 9, 4) from the origin gives sqrt(3² + 4²) = 5. A
            // target at (1, 0, 0) then lies at 90 degrees.
            Assert.Equal(5, Common.CalcDistance(goMe, goTarget), 5);
            goTarget.transform.position = new Vector3(1, 0, 0);
            Assert.Equal(90, Common.CalcDegree(goMe, goTarget), 5);

            // Rotate turns y toward 10 by at most 5 across the 0/360 wrap. 350 becomes 355 instead
            // of turning the long way, and 8 stops at 10 without overshooting.
            goMe.transform.localEulerAngles = new Vector3(0, 350, 0);
            Common.Rotate(goMe, 10, 5);
            Assert.Equal(355, goMe.transform.localEulerAngles.y, 3);
            goMe.transform.localEulerAngles = new Vector3(0, 8, 0);
            Common.Rotate(goMe, 10, 5);
            Assert.Equal(10, goMe.transform.localEulerAngles.y, 3);

            goMe.transform.position = new Vector3(300, 5, -400);
            // Clamp4Field limits x and z to ±250 and leaves y, so (300, 5, -400) becomes (250, 5,
            // -250).
            Common.Clamp4Field(goMe);
            Assert.Equal(new Vector3(250, 5, -250), goMe.transform.position);

            // CreatePrefab loads the prefab under goTarget with the given local position and euler
            // angles.
            GameObject go = Common.CreatePrefab("prefab/ui/listviewitem-note", goTarget, new Vector3(1, 2, 3), new Vector3(0, 0, 30));
            Assert.Same(goTarget.transform, go.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
            Assert.Equal(30, go.transform.localEulerAngles.z, 3);
            Assert.NotNull(go.transform.Find("key"));
            // The child count is read after one Host.Frame.
            Common.DestroyChildren(goTarget);
            Host.Frame();
            Assert.Equal(0, goTarget.transform.childCount);
        }

        [Fact]
        public void SafeSetParentResetsTheChildToTheParent()
        {
            GameObject goParent = Make("parent");
            goParent.layer = 5;
            goParent.transform.position = new Vector3(10, 0, 0);
            GameObject goA = Make("a");
            GameObject goB = Make("b");
            foreach (GameObject go in new[] { goA, goB })
            {
                go.transform.position = new Vector3(1, 2, 3);
                go.transform.localEulerAngles = new Vector3(0, 45, 0);
                go.transform.localScale = new Vector3(2, 2, 2);
            }
            // Both overloads reparent the child and reset it to zero local position and rotation,
            // unit scale and the parent's layer 5, whatever its world transform was.
            goA.SafeSetParent(goParent);
            goB.transform.SafeSetParent(goParent.transform);

            foreach (GameObject go in new[] { goA, goB })
            {
                Assert.Same(goParent.transform, go.transform.parent);
                Assert.Equal(Vector3.zero, go.transform.localPosition);
                Assert.Equal(Vector3.zero, go.transform.localEulerAngles);
                Assert.Equal(Vector3.one, go.transform.localScale);
                Assert.Equal(5, go.layer);
            }
        }

        [Fact]
        public void FlowCallsBackOnceWhenAllHavePassed()
        {
            var a = new List<Hashtable>();
            // Flow is built with a count of 2, and the key and value from the first pass reach the
            // Hashtable handed to the callback. After three passes, one more than the count, the
            // callback has run exactly once.
            var o = new Flow(2, h => a.Add(h));
            o.Pass("k", "v");
            Assert.Empty(a);
            o.Pass();
            o.Pass();
            Assert.Single(a);
            Assert.Equal("v", a[0]["k"]);
        }

        [Fact]
        public void SoundPlaysByIdOrPathAndFadesTheBGM()
        {
            var o = Make("sound").AddComponent<Sound>();
            o.Init();
            AudioSource[] a = o.gameObject.GetComponentsInChildren<AudioSource>(true);
            // After an id, a resource path and an unknown name, sources 0 and 2 play and source 1
            // stays silent. The unknown name raises nothing.
            o.Play("se001");
            o.Play("sound/se/04010");
            o.Play("nothing");
            Assert.True(a[0].isPlaying && a[2].isPlaying && !a[1].isPlaying);

            // Asking for the track that is already set does not restart it: after a manual Stop,
            // the second PlayBGM leaves source 3 silent.
            o.PlayBGM("bgm001");
            a[3].Stop();
            o.PlayBGM("bgm001");
            Assert.False(a[3].isPlaying);
            o.StopBGM();

            int n = 0;
            // An unknown track runs the callback at once.
            o.PlayBGMFadein("nothing", 1, () => n++);
            Assert.Equal(1, n);
            // In a 1-second fade-in the volume is between 0.01 and 0.049 at 0.5 seconds. It
            // reaches 0.05 by 1.1 seconds, and the callback has run by then.
            o.PlayBGMFadein("bgm001", 1, () => n++);
            Host.Run(0.5f);
            Assert.InRange(a[3].volume, 0.01f, 0.049f);
            Host.Run(0.6f);
            Assert.Equal(0.05f, a[3].volume, 4);
            Assert.Equal(2, n);

            // A fade-out keeps the track named while the volume drops. After 0.6 seconds of a
            // 0.5-second fade the name is null, the source is stopped and the callback has run.
            o.StopBGMFadeout(0.5f, () => n++);
            Host.Run(0.3f);
            Assert.Equal("bgm001", o.GetBGM());
            Assert.True(a[3].volume < 0.05f);
            Host.Run(0.3f);
            Assert.Null(o.GetBGM());
            Assert.False(a[3].isPlaying);
            Assert.Equal(3, n);

            // A second fade-out, and a new track, while a fade-out runs.
            o.PlayBGM("bgm001");
            // A second fade-out started halfway through a first still lets both callbacks run,
            // taking n from 3 to 5.
            o.StopBGMFadeout(1, () => n++);
            Host.Run(0.5f);
            o.StopBGMFadeout(0.7f, () => n++);
            Host.Run(0.7f);
            Assert.Equal(5, n);
            // A new track set during a fade-out is not stopped when that fade's time passes: se003
            // stays named and source 2 plays.
            o.PlayBGM("bgm001");
            o.StopBGMFadeout(0.5f, null);
            o.PlayBGM("se003");
            Host.Run(0.6f);
            Assert.Equal("se003", o.GetBGM());
            Assert.True(a[2].isPlaying);
        }

        [Fact]
        public void PushAndPopSceneKeepTheSceneStackInStep()
        {
            Boot();
            // PushScene appends the new scene to User.aScene and loads it after its fade. PopScene
            // removes it and returns to the title.
            Object.FindObjectOfType<Scene.SceneTitle>().PushScene("Resources/scene/cg");
            Host.Run(1.5f);
            Assert.Equal("Resources/scene/cg", Host.Scene);
            Assert.Equal(new List<string> { TITLE, "Resources/scene/cg" }, User.aScene);

            Object.FindObjectOfType<Scene.SceneCg>().PopScene();
            Host.Run(1.5f);
            Assert.Equal(TITLE, Host.Scene);
            Assert.Equal(new List<string> { TITLE }, User.aScene);
        }
    }
}
