/*
 * Drives the title scene and the screens reached from it on a booted host. Each test clicks paths
 * under /ui and steps simulated time with Host.Run, so fades can finish or be caught halfway. It
 * then checks the loaded scene, UI alphas, novel variables and the save fields on User.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class StartTests : Play
    {
        [Fact]
        public void TitleShowsItsCreditAndTrialLabelAndFadesItsButtonsIn()
        {
            Host.Boot(TITLE);
            // At 0.9 seconds the button group is still fully transparent, and a start click gets a
            // non-null result. After 1.5 more seconds the group and the blurred background are at
            // alpha 1, and the same click returns null.
            Host.Run(0.9f);

            Assert.Equal("Created by welnolin, Version " + Game.Param.VERSION, Label("/ui/button/label-credit").text);
            Assert.NotNull(Find("/ui/button/label-trial"));
            Assert.Equal("true", Novel.GetNovelVal("bTrial"));
            Assert.Equal(0, Alpha("/ui/button"));
            Assert.NotNull(Host.Click("/ui/button/start"));

            Host.Run(1.5f);
            Assert.Equal(1, Alpha("/ui/button"));
            Assert.Equal(1, Alpha("/ui/bg-bokasi"));
            Assert.Null(Host.Click("/ui/button/start"));
        }

        [Fact]
        public void StartFadesToNameEntryWithInputOffDuringTheFade()
        {
            Boot();
            Assert.Null(Host.Click("/ui/button/start"));
            Host.Run(0.2f);

            // 0.2 seconds into the fade to name entry the EventSystem is disabled, so a second
            // start click is not taken. One second later the name scene is loaded and input is
            // enabled again.
            Assert.False(Object.FindObjectOfType<EventSystem>().enabled);
            Assert.NotNull(Host.Click("/ui/button/start"));
            Host.Run(1);
            Assert.Equal("Resources/scene/name", Host.Scene);
            Assert.True(Object.FindObjectOfType<EventSystem>().enabled);
        }

        [Fact]
        public void NameEntryNeedsANameThenStartsTheStory()
        {
            Boot();
            Click("/ui/button/start");
            // The second audio source is stopped first, so its isPlaying afterwards can only come
            // from the OK click with an empty name, which stays on the name scene.
            AudioSource[] aSource = User.gameObject.GetComponentsInChildren<AudioSource>(true);
            aSource[1].Stop();
            Click("/ui/button-ok");
            Assert.Equal("Resources/scene/name", Host.Scene);
            Assert.True(aSource[1].isPlaying);

            // With a name typed, OK stores it as sPlayerName and points the save at the first
            // scenario, at position 0.
            Host.Type("/ui/input-name/Text", "ユウ");
            Click("/ui/button-ok");
            Assert.Equal("Resources/scene/main", Host.Scene);
            Assert.Equal("ユウ", Novel.GetNovelVal("sPlayerName"));
            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
            Assert.Equal(0, User.nNovelSavePos);
        }

        [Fact]
        public void NameEntryBackLeadsToTheTitle()
        {
            Boot();
            Click("/ui/button/start");
            Click("/ui/button-back");
            Assert.Equal(TITLE, Host.Scene);
        }

        [Fact]
        public void ContinueWithNoSaveLeadsToNameEntry()
        {
            Boot();
            // With no save data after boot, continue opens the same name entry screen that start
            // does.
            Assert.False(User.IsExistsSaveData());
            Click("/ui/button/continue");
            Assert.Equal("Resources/scene/name", Host.Scene);
        }

        [Fact]
        public void GalleryWithNoFlagsShowsLabelsOnlyAndBackLeadsToTheTitle()
        {
            Boot();
            Click("/ui/button/cg");

            Assert.Equal("Resources/scene/cg", Host.Scene);
            // With no bCg flags set, every listed slot has only its label and no image. The slot
            // names match the flag suffixes, as with bCg01-01 in the story tests.
            foreach (string sCg in new[] { "01-01", "01-02", "01-03", "02-01", "02-02", "03-01", "03-02", "04-01", "05-01", "05-02", "05-03" })
            {
                Assert.Null(Find("/ui/cg/" + sCg + "/bg/img"));
                Assert.NotNull(Find("/ui/cg/" + sCg + "/bg/label"));
            }
            Click("/ui/button-back");
            Assert.Equal(TITLE, Host.Scene);
        }
    }
}
