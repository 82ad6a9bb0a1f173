using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CoreTests : Play
    {
        [Fact]
        public void UserDataSavesAndLoadsItsFieldsAndNovelVariables()
        {
            Boot();
            User.sNovelSaveText = "data/novel/01-01";
            User.nNovelSavePos = 7;
            User.bMute = true;
            Novel.SetNovelVal("sFiWord-a", "1");
            User.Save();
            Assert.True(User.IsExistsSaveData());

            User.sNovelSaveText = string.Empty;
            User.nNovelSavePos = 0;
            User.bMute = false;
            Novel.SetNovelVal("sFiWord-a", "2");
            Novel.SetNovelVal("sFiWord-b", "3");
            // Every value was changed after saving, so the asserts show that Load brings back the
            // saved ones and replaces the whole variable set: sFiWord-b goes and sFiWord-a returns
            // to 1.
            Assert.True(User.Load());

            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
            Assert.Equal(7, User.nNovelSavePos);
            Assert.True(User.bMute);
            Assert.Equal(new Dictionary<string, string> { { "bTrial", "true" }, { "sFiWord-a", "1" } }, User.hNovelVal.h);
        }

        [Fact]
        public void GameManagerIsMadeOnceAndInitialised()
        {
            Boot();
            Click("/ui/button/start");
            Click("/ui/button-back");
            // Asking for the manager again after leaving and returning to the title must not make
            // a second one.
            Gm.GMSingleton.CreateIfNotExists();
            Host.Frame();

            Assert.Equal(TITLE, Host.Scene);
            Assert.Single(System.Array.FindAll(Host.Roots, go => go.name == "gm(Clone)"));
            Assert.Same(Novel.Instance.gameObject, User.gameObject);
            Assert.Same(Sound.gameObject, User.gameObject);
            Assert.Equal(4, User.gameObject.GetComponentsInChildren<AudioSource>(true).Length);
            Assert.Equal(0, Alpha(NOVEL + "message"));
            Assert.Equal(new List<string> { TITLE }, User.aScene);
        }

        [Fact]
        public void LeavingASceneKillsItsTweensButNotThoseOfTheGameManager()
        {
            Host.Boot(TITLE);
            Host.Run(1.2f);
            CanvasGroup oBokasi = Find("/ui/bg-bokasi").GetComponent<CanvasGroup>();
            CanvasGroup oNext = Find(NOVEL + "message/next").GetComponent<CanvasGroup>();
            Novel.Instance.StartFlickerNext();
            Sound.PlayBGMFadein("bgm001", 3, null);
            // Relies on the BGM's source being the fourth of the four.
            AudioSource oBGM = User.gameObject.GetComponentsInChildren<AudioSource>(true)[3];

            Click("/ui/button/start", 1, 1.5f);

            Assert.Equal("Resources/scene/name", Host.Scene);
            // The old scene's fade is expected to stop part-way, while the manager's flicker and
            // BGM fade go on below.
            Assert.InRange(oBokasi.alpha, 0.1f, 0.99f);
            float fNext = oNext.alpha;
            float fVolume = oBGM.volume;
            Host.Run(0.3f);
            Assert.NotEqual(fNext, oNext.alpha);
            Assert.True(oBGM.volume > fVolume);
            Host.Run(1);
            Assert.Equal(0.05f, oBGM.volume, 3);
        }

        [Fact]
        public void DerivePRPicksRowsByTheMd5OfTheSeed()
        {
            Row[] aRow = { new Row { percent = 20 }, new Row { percent = 30 }, new Row { percent = 50 } };

            // With seed abc the roll in 0 to 99 is 29, past the first row's 20 but under 20+30=50,
            // which matches the second row being picked.
            Assert.Equal(29, Util.DerivePR<Row>.Derive("abc", 0, 99));
            Assert.Same(aRow[1], Util.DerivePR<Row>.Table("abc", aRow));
            Row[] aWeighed = { new Row { percent = 0 }, new Row { percent = 100 } };
            // A row weighted 0 never comes up, so all five picks are the other row.
            Assert.All(Util.DerivePR<Row>.TableMulti("abc", aWeighed, 5), o => Assert.Same(aWeighed[1], o));
            List<Row> aUniq = Util.DerivePR<Row>.TableMultiUniq("abc", aRow, 3);
            Assert.Equal(3, new HashSet<Row>(aUniq).Count);
        }

        /// <summary>
        /// A concrete row type for the generic helpers; percent comes from Util.PercentRow.
        /// </summary>
        class Row : Util.PercentRow {}
    }
}
