/*
 * Checks that progress survives a restart and that the title's reset deletes it only after two
 * confirmations, by playing through the title and story, then reading user data, variables and the
 * screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveTests : Play
    {
        [Fact]
        public void QuitSavesAndTheNextStartLoadsAndResumes()
        {
            NewGame();
            ClickUntil(() => Shows("……君は？"));
            Novel.SetNovelVal("bCg01-01", "true");
            Click("/ui/button-mute");
            // Restart quits, which is expected to save, and boots the title on the same data
            // folder.
            int nPos = User.nNovelSavePos;

            Restart();
            Assert.Equal(0, AudioListener.volume);
            Assert.Equal(new List<string> { TITLE }, User.aScene);
            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
            Assert.Equal(nPos, User.nNovelSavePos);
            Assert.Equal("ユウ", Novel.GetNovelVal("sPlayerName"));
            Assert.True(User.bMute);

            // Waits for the title buttons to fade in before clicking.
            Host.Run(2.5f);
            Click("/ui/button/cg");
            // Expected to appear because bCg01-01 was set before quitting.
            Assert.NotNull(Find("/ui/cg/01-01/bg/img"));
            Click("/ui/button-back", 1, 2.5f);
            Click("/ui/button/continue");
            // Continue is expected to resume at the saved position, showing the same line.
            Until(() => Shows("……君は？"));
        }

        [Fact]
        public void ResetAsksTwiceThenDeletesTheSave()
        {
            Boot();
            User.sNovelSaveText = "data/novel/01-01";
            User.nNovelSavePos = 9;
            User.Save();

            Click("/ui/button/reset");
            Until(() => Shows("データを初期化しますか？") && Find(CHOICE) != null);
            Assert.Equal("初期化する", Label(CHOICE + "/text").text);
            Click(CHOICE, 1, 2);
            Until(() => Shows("最終確認です。\n本当にデータを初期化しますか？") && Find(CHOICE) != null);
            Click(CHOICE, 1, 2);
            Until(() => Shows("データを初期化しました。"));

            Assert.False(User.IsExistsSaveData());
            Assert.Empty(User.hNovelVal.h);
            Assert.Equal(string.Empty, User.sNovelSaveText);
            Assert.Equal(0, User.nNovelSavePos);
            Host.Run(3);
            // The closing message stays until the story is clicked on, then hides.
            Assert.Equal(1, Alpha(NOVEL + "message"));
            Click(CLICKLAYER);
            Assert.Equal(0, Alpha(NOVEL + "message"));
        }

        [Fact]
        public void ResetCancelledAtEitherQuestionKeepsTheSave()
        {
            Boot();
            User.nNovelSavePos = 9;
            User.Save();

            Click("/ui/button/reset");
            Until(() => Find(CHOICE) != null);
            // Picking the second choice cancels, here and at the final question below.
            Click(CHOICE, 2, 2);
            Until(() => Alpha(NOVEL + "message") == 0);
            Click("/ui/button/reset");
            Until(() => Find(CHOICE) != null);
            Click(CHOICE, 1, 2);
            Until(() => Shows("最終確認です。") && Find(CHOICE) != null);
            Click(CHOICE, 2, 2);
            Until(() => Alpha(NOVEL + "message") == 0);

            Assert.True(User.IsExistsSaveData());
            Assert.Equal(9, User.nNovelSavePos);
            // bTrial is still set, so the variables were kept too.
            Assert.Equal("true", Novel.GetNovelVal("bTrial"));
        }
    }
}
