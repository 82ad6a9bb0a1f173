/*
 * Plays the story scene of a new game by clicking and stepping simulated time. Each test checks
 * message text, speaker names and colours, pictures, music, novel variables, and the scenario and
 * position saved on User. Several tests leave through the title button and compare the saved
 * position afterwards, so continue and title are checked against the same save fields. The later
 * tests cover the note, log, mute, skip, auto, fullscreen and gallery controls that sit beside the
 * message window.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StoryTests : Play
    {
        /// <summary>
        /// Speaker colour expected for フィ, with each byte channel divided by 255 into Unity's 0 to
        /// 1 range.
        /// </summary>
        static readonly Color FI = new Color(0xFF / 255f, 0x8F / 255f, 0xB1 / 255f);

        [Fact]
        public void StoryPlaysTheFirstScenarioToItsEndAndBackToTheTitle()
        {
            NewGame();
            Until(() => Shows("　"));
            Until(() => Shows("部屋にいた。"));
            // The background holds its picture as a single child Image, and the sprite name gives
            // the resource path of the background loaded by the script.
            Assert.Equal("img/bg/bg-cushionroom", Find("/gm(Clone)/ui01/novel/bg").transform.GetChild(0).GetComponent<Image>().sprite.name);
            Assert.Equal("bgm001", Sound.GetBGM());
            Host.Run(1);
            // After one second the next marker is more than half visible, yet the following line
            // has not appeared, so the story waits for a click here instead of advancing by time.
            Assert.True(Alpha(NOVEL + "message/next") > 0.5f);
            Assert.False(Shows("あ、起きた？"));

            // One click on the click layer brings the next line with its speaker name, that
            // speaker's colour and a face object under chara/fi.
            Click(CLICKLAYER, 1, 2);
            Assert.Equal("フィ", Label(NOVEL + "message/title").text);
            Assert.Equal(FI, Label(NOVEL + "message/title").color);
            Assert.NotNull(Find("/gm(Clone)/ui01/novel/chara/fi/face"));
            ClickUntil(() => Shows("……君は？"));
            // The earlier line of the previous speaker is no longer on the window once the speaker
            // changes. The log test shows lines of one speaker joined, so a new speaker starts a
            // fresh message.
            Assert.False(Shows("おはよう、ユウ。"));
            Assert.Equal("ユウ", Label(NOVEL + "message/title").text);

            ClickUntil(() => Find(CHOICE) != null);
            // The choice menu holds two entries, and child index 1 is the second one.
            Assert.Equal(2, Find(NOVEL + "select").transform.childCount);
            Assert.Equal("まだわからない", Find(NOVEL + "select").transform.GetChild(1).Find("text").GetComponent<Text>().text);
            Host.Run(2);
            Click(CHOICE, 2);
            Until(() => Shows("そのうち好きになるよ。"));
            // The choice taken sets bRoomUnsure to "true", while the other choice's variable reads
            // back as an empty string.
            Assert.Equal("true", Novel.GetNovelVal("bRoomUnsure"));
            Assert.Equal(string.Empty, Novel.GetNovelVal("bRoomLike"));

            // Reaching the end returns to the title, sets the flag for the first gallery picture
            // and clears the save to an empty scenario at position 0.
            ClickUntil(() => Host.Scene == TITLE);
            Assert.Equal("true", Novel.GetNovelVal("bCg01-01"));
            Assert.Equal(string.Empty, User.sNovelSaveText);
            Assert.Equal(0, User.nNovelSavePos);
        }

        [Fact]
        public void ContinueResumesTheSavedLineWithItsSceneRebuilt()
        {
            NewGame();
            ClickUntil(() => Shows("……君は？"));
            // The position saved while this line is shown is kept, so it can be compared after
            // title and continue.
            int nPos = User.nNovelSavePos;
            Click("/ui/button-title", 1, 2);
            Click("/ui/button/continue", 1, 2);

            Assert.Equal("Resources/scene/main", Host.Scene);
            // After continuing, the same line shows again with the scene rebuilt from the save:
            // one background child, the character and the same music.
            Until(() => Shows("……君は？"));
            Assert.Equal("ユウ", Label(NOVEL + "message/title").text);
            Assert.Equal(1, Find("/gm(Clone)/ui01/novel/bg").transform.childCount);
            Assert.NotNull(Find("/gm(Clone)/ui01/novel/chara/fi"));
            Assert.Equal("bgm001", Sound.GetBGM());
            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
            Assert.Equal(nPos, User.nNovelSavePos);
        }

        [Fact]
        public void TitleButtonLeavesTheStoryKeepingTheSaveAndFadingTheMusicOut()
        {
            NewGame();
            ClickUntil(() => Shows("……君は？"));
            // Console.Error is sent to a StringWriter, so errors written while the story scene is
            // torn down are captured. It is restored before the final check that nothing was
            // written.
            var oLog = new System.IO.StringWriter();
            System.IO.TextWriter oErr = System.Console.Error;
            System.Console.SetError(oLog);
            Assert.Null(Host.Click("/ui/button-title"));
            // At 0.7 seconds the title is loaded, but the music is still named because its
            // fade-out runs on. After 0.5 more seconds GetBGM is null.
            Host.Run(0.7f);
            Assert.Equal(TITLE, Host.Scene);
            Assert.Equal("bgm001", Sound.GetBGM());
            Host.Run(0.5f);

            Assert.Null(Sound.GetBGM());
            // Leaving by the title button keeps the save: the scenario stays set and the position
            // is past the start.
            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
            Assert.True(User.nNovelSavePos > 0);

            // The story's skip button poll ends with its scene.
            Host.Run(2);
            System.Console.SetError(oErr);
            Assert.Equal(string.Empty, oLog.ToString());
        }

        [Fact]
        public void NoteListsTheWordsSortedAndCloses()
        {
            NewGame();
            // The two words are set in reverse key order, so the list order shows that the note
            // sorts by key. Each row shows the part after the sFiWord- prefix as its key.
            Novel.SetNovelVal("sFiWord-b", "2");
            Novel.SetNovelVal("sFiWord-a", "1");
            Click("/ui/button-note");

            Transform oList = Find("/ui/note/scrollview/Viewport/Content").transform;
            Assert.Equal(2, oList.childCount);
            Assert.Equal("a", oList.GetChild(0).Find("key").GetComponent<Text>().text);
            Assert.Equal("1", oList.GetChild(0).Find("val").GetComponent<Text>().text);
            Assert.Equal("b", oList.GetChild(1).Find("key").GetComponent<Text>().text);
            // The open note sits at x 486 and the closed one at 1010, each checked to one decimal
            // place. The button label and colour switch with it.
            Assert.Equal(486, Find("/ui/note").transform.localPosition.x, 1);
            Assert.Equal("ノートを隠す", Label("/ui/button-note/Text").text);
            Assert.Equal(ORANGE, Label("/ui/button-note/Text").color);

            Click("/ui/button-note");
            Assert.Equal(1010, Find("/ui/note").transform.localPosition.x, 1);
            Assert.Equal("ノートを見る", Label("/ui/button-note/Text").text);
            Assert.Equal(Color.white, Label("/ui/button-note/Text").color);
        }

        [Fact]
        public void LogTakesThePlaceOfTheMessageWindowAndBack()
        {
            NewGame();
            ClickUntil(() => Shows("……君は？"));
            Click("/ui/button-log");

            // The log replaces the message window by alpha, 1 against 0, and the second click
            // swaps them back. In the log each speaker's name sits on its own line, the lines of
            // one speaker are joined, and a blank line separates speakers.
            Assert.Equal(1, Alpha(NOVEL + "log"));
            Assert.Equal(0, Alpha(NOVEL + "message"));
            Assert.Contains("部屋にいた。\nフィ\nあ、起きた？おはよう、ユウ。\n\nユウ\n……君は？", Label(NOVEL + "log/text").text);
            Click("/ui/button-log");
            Assert.Equal(0, Alpha(NOVEL + "log"));
            Assert.Equal(1, Alpha(NOVEL + "message"));
        }

        [Fact]
        public void MuteSilencesAndBack()
        {
            NewGame();
            Click("/ui/button-mute");
            // Mute sets the global AudioListener volume to 0 and User.bMute and turns the button
            // orange. The second click restores volume 1.
            Assert.Equal(0, AudioListener.volume);
            Assert.True(User.bMute);
            Assert.Equal(ORANGE, Label("/ui/button-mute/Text").color);

            Click("/ui/button-mute");
            Assert.Equal(1, AudioListener.volume);
            Assert.False(User.bMute);
        }

        [Fact]
        public void SkipRunsToTheChoiceAndAutoWaitsAtEachClick()
        {
            NewGame();
            Click("/ui/button-skip", 1, 0.1f);
            // Skip is on once the button is clicked, and the button turns orange.
            Assert.True(Novel.Instance.IsSkip);
            Assert.Equal(ORANGE, Label("/ui/button-skip/Text").color);
            Until(() => Find(CHOICE) != null, 5);
            // The question before the choice is shown and the blank line is gone, so skip went
            // through the clicks in between. Skip turns itself off at the choice, and the button
            // goes back to white a second later.
            Assert.True(Shows("気に入った？") && !Shows("　"));
            Assert.False(Novel.Instance.IsSkip);
            Host.Run(1);
            Assert.Equal(Color.white, Label("/ui/button-skip/Text").color);

            Click(CHOICE, 1, 1);
            Until(() => Shows("ゆっくりしていってね。"));
            Click("/ui/button-auto", 1, 0.1f);
            Assert.True(Novel.Instance.IsAuto);
            Assert.Equal(ORANGE, Label("/ui/button-auto/Text").color);
            Until(() => Shows("覚えた言葉を書いておくね。"));
            // Auto advances once about Game.Param.NOVEL_AUTO_SPEED seconds have passed on a line.
            // 0.2 seconds short of that the next line is absent, and 1.5 seconds later it is
            // shown.
            Host.Run(Game.Param.NOVEL_AUTO_SPEED - 0.2f);
            Assert.False(Shows("いつでも読めるよ。"));
            Host.Run(1.5f);
            Assert.True(Shows("いつでも読めるよ。"));

            Click("/ui/button-auto", 1, 0.1f);
            Assert.False(Novel.Instance.IsAuto);
            // With auto off, waiting a second past the auto delay leaves the same line on the
            // window.
            Host.Run(Game.Param.NOVEL_AUTO_SPEED + 1);
            Assert.True(Shows("いつでも読めるよ。"));
        }

        [Fact]
        public void FullscreenToggles()
        {
            NewGame();
            Click("/ui/button-fullscreen");
            // Fullscreen switches to 1280 by 720, and a second click turns it off.
            Assert.True(Screen.fullScreen);
            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
            Click("/ui/button-fullscreen");
            Assert.False(Screen.fullScreen);
        }

        [Fact]
        public void GalleryShowsAnUnlockedPictureUntilAClick()
        {
            Boot();
            // Setting the flag before opening the gallery unlocks slot 01-01, which then shows its
            // image and not its label.
            Novel.SetNovelVal("bCg01-01", "true");
            Click("/ui/button/cg");
            Assert.NotNull(Find("/ui/cg/01-01/bg/img"));
            Assert.Null(Find("/ui/cg/01-01/bg/label"));

            // Slot 01-02 is still locked, so clicking it shows no character.
            Click("/ui/cg/01-02");
            Assert.Null(Find("/gm(Clone)/ui01/novel/chara/fi"));
            // An unlocked slot shows its picture as the character face over one background, with
            // the message window hidden. One click on the click layer removes both.
            Click("/ui/cg/01-01");
            Assert.Equal("img/cg/01-01", Find("/gm(Clone)/ui01/novel/chara/fi/face").GetComponent<Image>().sprite.name);
            Assert.Equal(1, Find("/gm(Clone)/ui01/novel/bg").transform.childCount);
            Assert.Equal(0, Alpha(NOVEL + "message"));

            Click(CLICKLAYER);
            Assert.Null(Find("/gm(Clone)/ui01/novel/chara/fi"));
            Assert.Equal(0, Find("/gm(Clone)/ui01/novel/bg").transform.childCount);
        }
    }
}
