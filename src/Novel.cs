/*
 * Plays scripted story scenes on a Unity UI. Script text is parsed into a flat list of units
 * (labels, text runs carrying the current speaker, and bracketed tags with key=value parameters).
 * ExecuteScenario runs that list one index at a time, and each handler calls it again for the next
 * index, either at once or from a DOTween completion, a click, a sound callback or an auto timer.
 * A non-null oScenario marks a scene as running. The end callback fires when play passes the last
 * unit, when the scene is skipped, or when the script fails to parse. Story variables and the
 * resume position live in the UserData singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;

public class Novel : Util.SingletonMonoBehaviour<Novel>
{
    /// <summary>
    /// Canvas group of the message window. After Init its alpha is changed only by ShowWindow,
    /// HideWindow and Clear, which keep it in step with bShow.
    /// </summary>
    private CanvasGroup oCG;
    private CanvasGroup oCGLog;
    /// <summary>
    /// Full-screen black overlay faded by the blackbg tag to the given alpha. The dialog helpers
    /// dim it to 0.8 behind their buttons and set it back to 0 afterwards.
    /// </summary>
    private RawImage oRIBBG;
    /// <summary>
    /// Click-catching layer. Its raycastTarget is switched on whenever the window opens and set
    /// from the clicklayer parameter when the window closes, so input can still be caught while the
    /// window is hidden.
    /// </summary>
    private RawImage oRIClickLayer;
    private CanvasGroup oCGNext;
    /// <summary>
    /// Endless fade-in, fade-out loop on the next-page marker. It is built once in Init and
    /// afterwards only paused and resumed, never rebuilt.
    /// </summary>
    private Sequence oSeqFllickerNext;
    private Text oText;
    private Text oTitle;
    private Text oLog;
    /// <summary>
    /// Backlog fragments, capped at Game.Param.NOVEL_LOG_MAX entries by AddLog. An entry is a piece
    /// such as a speaker line, a text run or bare line breaks, not a whole page.
    /// </summary>
    private List<string> aLog;

    /// <summary>
    /// True while the window is shown or fading in. ShowWindow and HideWindow check it so that
    /// repeated calls do not start the fade again.
    /// </summary>
    private bool bShow;
    private bool bShowLog;
    /// <summary>
    /// Number of characters of the page already revealed by the typewriter. Only cm and p reset it,
    /// so text appended to the buffer continues revealing from where the previous run stopped.
    /// </summary>
    private int nIndex;
    /// <summary>
    /// Continuation parked by an l or p tag until a click. OnClick or turning auto on consumes it,
    /// and null means no click is awaited.
    /// </summary>
    private Util.Delegate.NoArg cbClicked;
    private bool bAuto;
    /// <summary>
    /// Seconds before a simulated click in auto mode. With bAuto set, a value of exactly 0 means
    /// skip mode instead (see IsAuto and IsSkip).
    /// </summary>
    private float fAutoSpeed = 0.5f;
    private Sequence oSAuto;
    /// <summary>
    /// Text of the current page. Text units append to it, r adds a line break, and cm and p empty
    /// it.
    /// </summary>
    private string sTextBuf = string.Empty;

    /// <summary>
    /// Set by PlayInline and cleared by both Play overloads. While it is set, text units do not
    /// record a resume position in UserData.
    /// </summary>
    private bool bInline;//連続的に文章をplayするときは真

    /// <summary>
    /// Scenario being played. While it is non-null, every Play entry point returns true without
    /// starting anything.
    /// </summary>
    private Scenario oScenario;
    private Util.Delegate.NoArg cbScenarioEnd;

    /// <summary>
    /// Image object of the visible background, replaced by bg_mod and destroyed by bg_hide.
    /// </summary>
    private GameObject goBG;
    /// <summary>
    /// Characters registered by chara_new. Lookups use Name, and speaker titles also match JName.
    /// </summary>
    private List<Chara> aChara;
    /// <summary>
    /// Options queued by select_new until select_show displays them; the queue is cleared once one
    /// option is chosen.
    /// </summary>
    private List<SelectUnit> aSelectUnit;

    /// <summary>
    /// State of a single if block. bInIf marks being inside one, bIfExe whether the current branch
    /// runs, and bIfElse whether no branch has run yet. There is only one set of flags, so an if
    /// inside a branch overwrites the outer block's state.
    /// </summary>
    private bool bInIf;
    private bool bIfExe;
    private bool bIfElse;

    public void Init()
    {
        // Every UI part is found by a fixed child path. Find returns null for a missing path and
        // the GetComponent call on it then throws, so the hierarchy names must match exactly.
        this.oCG = base.gameObject.transform.Find("ui02/novel/message").GetComponent<CanvasGroup>();
        this.oCG.alpha = 0.0f;
        this.oCGLog = base.gameObject.transform.Find("ui02/novel/log").GetComponent<CanvasGroup>();
        this.oCGLog.alpha = 0.0f;
        this.oRIBBG = base.gameObject.transform.Find("ui01/novel/blackbg").GetComponent<RawImage>();
        this.oRIBBG.DOFade(0.0f, 0.0f);
        this.oRIClickLayer = base.gameObject.transform.Find("ui02/novel/clicklayer").GetComponent<RawImage>();
        this.oLog = base.gameObject.transform.Find("ui02/novel/log/text").GetComponent<Text>();
        this.aLog = new List<string>();
        this.oCGNext = base.gameObject.transform.Find("ui02/novel/message/next").GetComponent<CanvasGroup>();
        // The marker sequence is created paused and the marker starts at alpha 0, so it only
        // blinks between StartFlickerNext and StopFlickerNext.
        this.oSeqFllickerNext = DOTween.Sequence();
        this.oSeqFllickerNext.Append(this.oCGNext.DOFade(1.0f, 1.0f));
        this.oSeqFllickerNext.Append(this.oCGNext.DOFade(0.0f, 1.0f));
        this.oSeqFllickerNext.SetLoops(-1);
        this.oSeqFllickerNext.Pause();
        this.oCGNext.alpha = 0.0f;
        this.oTitle = base.gameObject.transform.Find("ui02/novel/message/title").GetComponent<Text>();
        this.oText = base.gameObject.transform.Find("ui02/novel/message/text").GetComponent<Text>();
        this.oTitle.text = string.Empty;
        this.oText.text = string.Empty;

        this.oScenario = null;
        this.aChara = new List<Chara>();
        this.aSelectUnit = new List<SelectUnit>();
    }

    //シナリオ（真を返したら実行する。偽を返したら何もしない）
    public bool Play(string sScenario, int nPos, Util.Delegate.NoArg cb)
    {
        // Resumes a script resource at unit index nPos, the value saved in nNovelSavePos. Returns
        // true without calling cb when another scenario is active. Returns true after calling cb
        // when the script fails to parse. Returns false once playback has started.
        if (this.oScenario != null) return true;

        // Resources.Load gives null for an unknown path, and reading .text on null then throws, so
        // the name must exist as a TextAsset.
        TextAsset oTa = Resources.Load(sScenario) as TextAsset;
        this.oScenario = new Scenario(oTa.text);

        this.cbScenarioEnd = cb;

        // An invalid script counts as finished: the end callback runs and the slot is freed for
        // the next Play.
        if (!this.oScenario.IsValid)
        {
            this.oScenario = null;
            this.cbScenarioEnd();
            return true;
        }

        this.bInline = false;

        // The script name is stored together with the text position that ExecuteScenario saves;
        // together they are the arguments this overload takes to resume.
        Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText = sScenario;

        // The first pass replays units 0 to nPos-1 in skip mode, with times forced to 0 and with
        // text, waits and choices passed over, to rebuild background, characters, music and
        // variables. It stops on reaching nPos. The second pass then plays normally from nPos. For
        // nPos 0 the first call returns at once, because nSkipTo <= n.
        ExecuteScenario(this.oScenario, 0, nPos);
        ExecuteScenario(this.oScenario, nPos);

        return false;
    }

    public bool Play(string sScenario, string sLabel, Util.Delegate.NoArg cb)
    {
        // Plays a script resource from the unit after the given label, or from the start when the
        // label is empty or not found. The return value has the same meaning as in _Play, and the
        // log line is written for every true result, including when another scenario was still
        // running.
        if (this.oScenario != null) return true;

        TextAsset oTa = Resources.Load(sScenario) as TextAsset;
        // Clearing bInline before _Play means this script's text positions get saved.
        this.bInline = false;

        Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText = sScenario;

        bool bRet = this._Play(oTa.text, sLabel, cb);
        if (bRet)
        {
            Debug.Log(sScenario + " is invalid.");
        }
        return bRet;
    }

    /// <summary>
    /// Plays script text passed in directly instead of a resource. Setting bInline means no resume
    /// position is written, and sNovelSaveText is left unchanged. The dialog helpers use this entry
    /// point.
    /// </summary>
    public bool PlayInline(string sText, string sLabel, Util.Delegate.NoArg cb)
    {
        this.bInline = true;
        return this._Play(sText, sLabel, cb);
    }


    private bool _Play(string sText, string sLabel, Util.Delegate.NoArg cb)
    {
        // Shared start for label-based play. Returns true when busy, or when the text fails to
        // parse (cb is called in that case only). Otherwise it starts after the label and returns
        // false.
        if (this.oScenario != null) return true;

        this.oScenario = new Scenario(sText);

        this.cbScenarioEnd = cb;

        if (!this.oScenario.IsValid)
        {
            this.oScenario = null;
            this.cbScenarioEnd();
            return true;
        }

        int nStart = 0;
        // The target is compared with each unit's Label after {name} expansion of the stored
        // label. "*intro" and "intro" both find the label intro, and play begins at the unit after
        // it; if no unit matches, play starts at 0.
        if ((sLabel != null) && (sLabel != string.Empty))
        {
            //*で始まっていたら消す
            if (sLabel.IndexOf("*") == 0) sLabel = sLabel.Substring(1);
            for (int i = 0; i < this.oScenario.SU.Count; i++)
            {
                ScenarioUnit oSU = this.oScenario.SU[i];
                if (oSU.Label == sLabel)
                {
                    nStart = i + 1;
                    break;
                }
            }
        }

        ExecuteScenario(this.oScenario, nStart);

        return false;
    }

    //現在のシナリオのスキップ
    public void SkipCurrentScenario()
    {
        // Sets ForceQuit so that tween callbacks already scheduled stop at their ForceQuit check
        // instead of going on. Then it frees the slot and calls the end callback.
        if (this.oScenario == null) return;

        this.oScenario.ForceQuit = true;
        this.oScenario = null;
        if (this.cbScenarioEnd != null) this.cbScenarioEnd();
    }

    //シナリオ実行（再起的に使う）
    private void ExecuteScenario(Scenario oScenario, int n, int nSkipTo = -1)
    {
        // Runs unit n, and its handler goes on to n+1. nSkipTo >= 0 means a replay up to that
        // index: the replay returns on reaching it, and the caller starts normal play there. After
        // a forced quit, every pending continuation returns here.
        if ((nSkipTo >= 0) && (nSkipTo <= n)) return;
        if (oScenario.ForceQuit) return;

        // Running past the last unit ends the scene. The slot is freed before the callback, so the
        // callback can start another scenario.
        if (oScenario.SU.Count <= n)
        {
            this.oScenario = null;
            if (this.cbScenarioEnd != null) this.cbScenarioEnd();
            return;
        }

        // Works on a copy because a replay rewrites the time parameter below. The stored unit must
        // stay unchanged for later jumps and resumes.
        ScenarioUnit oSU = oScenario.SU[n].Clone();

        //UserDataのセーブに大量に指定を減らすため、テキストはそのシナリオ毎に１度セーブすれば十分。
        if (nSkipTo < 0)
        {
            // Only a normal, non-inline pass records n, and only for text units that have text, so
            // a resume lands on a line that shows words. The nSkipTo < 0 check keeps a replay from
            // overwriting the saved position.
            if (!this.bInline)
            {
                if ((oSU.Type == "text") && (oSU.Text != string.Empty))
                {
                    Util.SingletonMonoBehaviour<UserData>.Instance.nNovelSavePos = n;
                }
            }
        }

        //スキップ中は時間を０にする
        if (nSkipTo >= 0)
        {
            // During a replay, units that only show text, wait for input, queue or show choices,
            // jump or play a sound effect are passed over entirely. Because of this, a replay
            // cannot stop at an l, s or select and cannot leave the current script.
            if (
                (oSU.Type == "text") ||
                (oSU.Type == "label") ||
                (oSU.Tag == "wait") ||
                (oSU.Tag == "l") ||
                (oSU.Tag == "r") ||
                (oSU.Tag == "cm") ||
                (oSU.Tag == "p") ||
                (oSU.Tag == "select_new") ||
                (oSU.Tag == "select_show") ||
                (oSU.Tag == "s") ||
                (oSU.Tag == "wait") ||
                (oSU.Tag == "jump") ||
                (oSU.Tag == "playse")
            )
            {
                ExecuteScenario(oScenario, n + 1, nSkipTo);
                return;
            }
        }
        if (nSkipTo >= 0)
        {
            // Every other unit run during a replay gets time=0, so fades and BGM changes finish
            // without delay and handlers that parse time read "0".
            oSU.SetTagParamVal("time", "0");
        }

        //if文実装
        if (oSU.Type == "tag")
        {
            // Worked example: [if value1={route} value2=a operator="=="] with route set to a sets
            // bIfExe and clears bIfElse. Any later elsif is then forced false, and else gets
            // bIfExe = bIfElse = false. The comparison is plain string equality after {name}
            // expansion, and the operator must be quoted because an unquoted = would end the
            // value.
            if ((oSU.Tag == "if") || (oSU.Tag == "elsif"))
            {
                if (oSU.Tag == "if")
                {
                    this.bInIf = true;
                    this.bIfElse = true;
                }
                else if (oSU.Tag == "elsif")
                {
                    //前段がTrueになったあと何があろうと実行しない
                    if (this.bIfElse == false)
                    {
                        this.bIfExe = false;
                        ExecuteScenario(oScenario, n + 1, nSkipTo);
                        return;
                    }
                }

                string v1 = oSU.GetTagParamVal("value1");
                string v2 = oSU.GetTagParamVal("value2");
                string op = oSU.GetTagParamVal("operator");
                if (op == "==")
                {
                    this.bIfExe = v1 == v2;
                }
                else if (op == "!=")
                {
                    this.bIfExe = v1 != v2;
                }
                else
                {
                    // Any operator other than == and != makes the branch false instead of failing
                    // the script.
                    Debug.Log("invalid operator : " + op);
                    this.bIfExe = false;
                }
                if (this.bIfExe) this.bIfElse = false;
                ExecuteScenario(oScenario, n + 1, nSkipTo);
                return;
            }
            else if (oSU.Tag == "else")
            {
                // else runs only if no if or elsif branch ran before it.
                this.bIfExe = this.bIfElse;
                ExecuteScenario(oScenario, n + 1, nSkipTo);
                return;
            }
            else if (oSU.Tag == "endif")
            {
                // endif only clears bInIf. bIfExe keeps its last value but is ignored until the
                // next if.
                this.bInIf = false;
                ExecuteScenario(oScenario, n + 1, nSkipTo);
                return;
            }
        }

        // The if, elsif, else and endif tags are handled above, before this check, so they are
        // still seen inside a skipped branch. Everything else in a false branch is passed over.
        if (this.bInIf && !this.bIfExe)
        {
            ExecuteScenario(oScenario, n + 1, nSkipTo);
            return;
        }

        //ラベルの場合は何もしない
        if (oSU.Type == "label")
        {
            ExecuteScenario(oScenario, n + 1, nSkipTo);
        }

        //テキストの場合はテキストを喋る
        else if (oSU.Type == "text")
        {
            // Text accumulates across units until cm or p, so the window shows the whole page so
            // far and not just this unit.
            sTextBuf = sTextBuf + oSU.Text;
            string sText = sTextBuf;
            string sLogText = string.Empty;


            //話者の処理
            if (oSU.Talker == string.Empty)
            {
                this.oTitle.text = string.Empty;
            }
            else
            {
                // With a speaker, a leading line break is added to the displayed text only. The
                // buffer and the log stay unchanged.
                sText = "\n" + sText;

                string jname = oSU.Talker;
                // The lookup takes a registered character's JName and colour when the speaker
                // equals its Name or JName. An unregistered speaker is shown as written, in light
                // grey (200/255 on each channel).
                Color jcolor = new Color(200f / 255f, 200f / 255f, 200f / 255f);
                foreach (Chara o in this.aChara)
                {
                    if ((o.Name == oSU.Talker) || (o.JName == oSU.Talker))
                    {
                        jname = o.JName;
                        jcolor = o.JColor;
                        break;
                    }
                }

                oTitle.color = jcolor;
                // Talker1st is set only on the unit the parser makes at a # line. As a result the
                // speaker's name enters the log once per # line, not before every text run.
                if (oSU.Talker1st)
                {
                    sLogText += jname + "\n";
                }
                oTitle.text = jname;
            }

            //ログの為
            if (oSU.Text != string.Empty)
            {
                sLogText += oSU.Text;
            }
            if (sLogText != string.Empty)
            {
                this.AddLog(sLogText);
            }


            //テキストが空の場合
            if (oSU.Text == string.Empty)
            {
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }
            else
            {
                // The next marker is hidden while typing; l and p start it again.
                this.StopFlickerNext();
                ShowWindow(delegate()
                {
                    //スキップ指定でテキストが全文表示したい時。
                    if (this.IsSkip)
                    {
                        this.oText.text = sText;
                        ExecuteScenario(oScenario, n + 1, nSkipTo);
                    }
                    else
                    {
                        Sequence oS = DOTween.Sequence();
                        oS.AppendInterval(0.005f);
                        oS.AppendCallback(delegate ()
                        {
                            // A skip during typing stops the loop here, so no further step and no
                            // continuation runs.
                            if (oScenario.ForceQuit) return;
                            string s = string.Empty;
                            for (int i = 0; i < sText.Length; i++)
                            {
                                string c = sText[i].ToString();
                                s += (c == "\n") ? "\n" : (i <= nIndex) ? c : "　";
                            }
                            this.oText.text = s;
                            nIndex++;
                            if (sText.Length <= nIndex)
                            {
                                ExecuteScenario(oScenario, n + 1, nSkipTo);
                            }
                            else
                            {
                                // Restart plays the same sequence again, which waits the interval
                                // once more before the next step.
                                oS.Restart(true);
                            }
                            return;
                        });
                        oS.Play();
                    }
                    return;
                });
            }
        }

        //タグの場合は
        else if (oSU.Type == "tag")
        {
            //さらに改行
            if (oSU.Tag == "r")
            {
                // r adds a line break to the page buffer and the log but does not redraw. The
                // break shows with the next text unit.
                this.sTextBuf += "\n";
                this.AddLog("\n");
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //クリック待ち
            else if (oSU.Tag == "l")
            {
                // l waits for a click without clearing the page. The continuation is parked in
                // cbClicked for OnClick.
                this.StartFlickerNext();
                this.cbClicked = () =>
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                };

                // In auto mode a click is simulated after fAutoSpeed seconds.
                if (this.bAuto)
                {
                    this.oSAuto = DOTween.Sequence();
                    this.oSAuto.AppendInterval(this.fAutoSpeed);
                    this.oSAuto.AppendCallback(delegate ()
                    {
                        OnClick();
                        return;
                    });
                    this.oSAuto.Play();
                }
            }

            //クリアしてクリック待ち
            else if (oSU.Tag == "cm")
            {
                // cm clears the page at once and goes on without waiting. Resetting nIndex makes
                // the next text type from its first character.
                this.sTextBuf = string.Empty;
                this.nIndex = 0;
                this.oTitle.text = string.Empty;
                this.oText.text = string.Empty;
                this.AddLog("\n\n");
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //改稿して、クリック待ち
            else if (oSU.Tag == "p")
            {
                // p waits for a click, then clears the page the same way as cm and continues.
                this.StartFlickerNext();
                this.cbClicked = () =>
                {
                    this.sTextBuf = string.Empty;
                    this.nIndex = 0;
                    this.oTitle.text = string.Empty;
                    this.oText.text = string.Empty;
                    this.AddLog("\n\n");
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                };
                if (this.bAuto)
                {
                    this.oSAuto = DOTween.Sequence();
                    this.oSAuto.AppendInterval(this.fAutoSpeed);
                    this.oSAuto.AppendCallback(delegate ()
                    {
                        OnClick();
                        return;
                    });
                    this.oSAuto.Play();
                }
            }

            //背景を切り替える
            else if (oSU.Tag == "bg_mod")
            {
                // bg_mod without storage does nothing and goes on. time defaults to 1 second, and
                // float.Parse throws on text that is not a number.
                if (oSU.GetTagParamVal("storage") != string.Empty)
                {
                    string sStorage = oSU.GetTagParamVal("storage");
                    float fTime = 1;
                    if (oSU.GetTagParamVal("time") != string.Empty)
                    {
                        fTime = float.Parse(oSU.GetTagParamVal("time"));
                    }
                    // The new image starts at alpha 0 under the bg node. The old background fades
                    // out while the new one fades in over the same time. Play waits until the
                    // fade-in completes, then the old object is destroyed and goBG switches to the
                    // new one.
                    GameObject oBase = base.gameObject.transform.Find("ui01/novel/bg").gameObject;
                    GameObject goNewBG = new GameObject("goNewBG");
                    goNewBG.transform.SetParent(oBase.transform);
                    Image oImageBG = goNewBG.AddComponent<Image>();
                    oImageBG.raycastTarget = false;
                    RectTransform oRectTransformBG = oImageBG.transform.GetComponent<RectTransform>();
                    oRectTransformBG.sizeDelta = new Vector2(Game.Param.SCREEN_WIDTH, Game.Param.SCREEN_HEIGHT);
                    oRectTransformBG.localPosition = new Vector3(Game.Param.SCREEN_WIDTH, 0.0f, 0.0f);
                    oImageBG.sprite = Resources.Load(sStorage, typeof(Sprite)) as Sprite;
                    oImageBG.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    oRectTransformBG.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

                    if (goBG != null)
                    {
                        goBG.GetComponent<Image>().DOFade(0.0f, fTime);
                    }
                    oImageBG.DOFade(1.0f, fTime).OnComplete(delegate ()
                    {
                        Destroy(goBG);
                        goBG = goNewBG;
                        ExecuteScenario(oScenario, n + 1, nSkipTo);
                        return;
                    });
                }
                else
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                }
            }

            //背景を消す
            else if (oSU.Tag == "bg_hide")
            {
                // bg_hide without a current background goes straight on. Otherwise it waits for
                // the fade-out (default 1 second) and the destroy.
                if (goBG != null)
                {
                    float fTime = 1;
                    if (oSU.GetTagParamVal("time") != string.Empty)
                    {
                        fTime = float.Parse(oSU.GetTagParamVal("time"));
                    }
                    goBG.GetComponent<Image>().DOFade(0.0f, fTime).OnComplete(delegate ()
                    {
                        Destroy(goBG);
                        goBG = null;
                        ExecuteScenario(oScenario, n + 1, nSkipTo);
                        return;
                    });

                }
                else
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                }
            }

            //キャラを新しく登録
            else if (oSU.Tag == "chara_new")
            {
                // Registering a name again replaces the earlier character, dropping its faces too.
                // The removal happens inside the foreach, so the loop must break right after it.
                // The numeric parameters and jcolor are required, since Chara parses them and
                // throws on empty or malformed values.
                foreach (Chara o in this.aChara)
                {
                    if (o.Name == oSU.GetTagParamVal("name"))
                    {
                        this.aChara.Remove(o);
                        break;
                    }
                }
                Chara oC = new Chara
                (
                    oSU.GetTagParamVal("name"),
                    oSU.GetTagParamVal("storage"),
                    oSU.GetTagParamVal("w"),
                    oSU.GetTagParamVal("h"),
                    oSU.GetTagParamVal("home_x"),
                    oSU.GetTagParamVal("home_y"),
                    oSU.GetTagParamVal("jname"),
                    oSU.GetTagParamVal("jcolor")
                );
                this.aChara.Add(oC);
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //キャラクターの顔を定義する
            else if (oSU.Tag == "chara_face")
            {
                // Faces attach to an already registered character; for an unknown name nothing is
                // stored and play goes on. Registering a face key again replaces the old face.
                foreach (Chara o in this.aChara)
                {
                    if (o.Name == oSU.GetTagParamVal("name"))
                    {
                        foreach (CharaFace oCF in o.CharaFace)
                        {
                            if (oCF.Face == oSU.GetTagParamVal("face"))
                            {
                                o.CharaFace.Remove(oCF);
                                break;
                            }
                        }
                        CharaFace oCChara = new CharaFace
                        (
                            oSU.GetTagParamVal("face"),
                            oSU.GetTagParamVal("storage"),
                            oSU.GetTagParamVal("w"),
                            oSU.GetTagParamVal("h"),
                            oSU.GetTagParamVal("x"),
                            oSU.GetTagParamVal("y")
                        );
                        o.CharaFace.Add(oCChara);
                        break;
                    }
                }
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //キャラクターの顔を出して、しゃべる位置に移動する
            else if (oSU.Tag == "chara_show")
            {
                // chara_show needs both the character and the face to be registered; otherwise it
                // goes on without showing anything.
                Chara oCharaTarget = null;
                CharaFace oCharaFaceTarget = null;
                foreach (Chara o in this.aChara)
                {
                    if (o.Name == oSU.GetTagParamVal("name"))
                    {
                        oCharaTarget = o;
                        foreach (CharaFace oCF in oCharaTarget.CharaFace)
                        {
                            if (oCF.Face == oSU.GetTagParamVal("face"))
                            {
                                oCharaFaceTarget = oCF;
                                break;
                            }
                        }
                        break;
                    }
                }

                if ((oCharaTarget != null) && (oCharaFaceTarget != null))
                {
                    // Each visible character is a child named after it under ui01/novel/chara,
                    // holding a base image and a face image. Find by that name decides whether to
                    // build a new one.
                    Transform oTransformChara = base.gameObject.transform.Find("ui01/novel/chara");
                    bool bAlreadyExist = true;
                    Transform oTransformCharaBase = base.gameObject.transform.Find("ui01/novel/chara/" + oCharaTarget.Name);
                    CanvasGroup oCanvasGroupCharaBase = null;
                    // On first appearance the character is built fully transparent at its home
                    // position; the face is made opaque and the whole group fades in.
                    if (oTransformCharaBase == null)
                    {
                        bAlreadyExist = false;
                        GameObject oChara = new GameObject(oCharaTarget.Name);
                        oChara.transform.SetParent(oTransformChara);
                        oChara.transform.localPosition = new Vector3(oCharaTarget.HomeX, oCharaTarget.HomeY, 0.0f);
                        oCanvasGroupCharaBase = oChara.AddComponent<CanvasGroup>();
                        oCanvasGroupCharaBase.alpha = 0.0f;
                        oCanvasGroupCharaBase.blocksRaycasts = false;
                        GameObject oCharaBase = new GameObject("base");
                        oCharaBase.transform.SetParent(oChara.transform);
                        Image oImageBase = oCharaBase.AddComponent<Image>();
                        oImageBase.raycastTarget = false;
                        RectTransform oRectTransformBase = oImageBase.transform.GetComponent<RectTransform>();
                        oRectTransformBase.sizeDelta = new Vector2(oCharaTarget.W, oCharaTarget.H);
                        oImageBase.sprite = Resources.Load(oCharaTarget.Storage, typeof(Sprite)) as Sprite;
                        oImageBase.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        oRectTransformBase.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        oTransformCharaBase = oChara.transform;
                    }

                    // The old face is renamed before the new one is added, so later lookups of
                    // "face" find the new one. The old face is destroyed only after the new face
                    // has faded in over it.
                    Transform oTransformOldFace = base.gameObject.transform.Find("ui01/novel/chara/" + oCharaTarget.Name + "/face");
                    if (oTransformOldFace != null)
                    {
                        oTransformOldFace.gameObject.name = "face-old";
                    }
                    GameObject oCharaFace = new GameObject("face");
                    oCharaFace.transform.SetParent(oTransformCharaBase);
                    Image oImageFace = oCharaFace.AddComponent<Image>();
                    oImageFace.raycastTarget = false;
                    RectTransform oRectTransformFace = oImageFace.transform.GetComponent<RectTransform>();
                    oRectTransformFace.sizeDelta = new Vector2(oCharaFaceTarget.W, oCharaFaceTarget.H);
                    oImageFace.sprite = Resources.Load(oCharaFaceTarget.Storage, typeof(Sprite)) as Sprite;
                    oImageFace.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    oRectTransformFace.localPosition = new Vector3(oCharaFaceTarget.X, oCharaFaceTarget.Y, 0.0f);

                    // time is required here, because an empty value makes float.Parse throw.
                    // During a replay it is 0.
                    float fTime = float.Parse(oSU.GetTagParamVal("time"));
                    if (bAlreadyExist)
                    {
                        oImageFace.DOFade(1.0f, fTime).OnComplete(delegate ()
                        {
                            if (oTransformOldFace != null)
                            {
                                Destroy(oTransformOldFace.gameObject);
                            }
                            ExecuteScenario(oScenario, n + 1, nSkipTo);
                            return;
                        });
                    }
                    else
                    {
                        oImageFace.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        oCanvasGroupCharaBase.DOFade(1.0f, fTime).OnComplete(delegate ()
                        {
                            ExecuteScenario(oScenario, n + 1, nSkipTo);
                            return;
                        });
                    }
                }
                else
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                }
            }

            //キャラクターを消す
            else if (oSU.Tag == "chara_hide")
            {
                // Renaming at once means a chara_show of the same name during the fade-out builds
                // a new object instead of reusing the one about to be destroyed. time is required.
                Transform oTransformChara = base.gameObject.transform.Find("ui01/novel/chara/" + oSU.GetTagParamVal("name"));
                if (oTransformChara != null)
                {
                    oTransformChara.gameObject.name = "chara_hide";
                    CanvasGroup oCGCharaBase = oTransformChara.GetComponent<CanvasGroup>();
                    float fTime = float.Parse(oSU.GetTagParamVal("time"));
                    oCGCharaBase.DOFade(0.0f, fTime).OnComplete(delegate ()
                    {
                        Destroy(oTransformChara.gameObject);
                        ExecuteScenario(oScenario, n + 1, nSkipTo);
                        return;
                    });
                }
                else
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                }
            }

            //選択肢（シナリオジャンプ）
            else if (oSU.Tag == "select_new")
            {
                // select_new only queues an option. A non-empty file selects another script;
                // otherwise target is a label in this one.
                string sFile = oSU.GetTagParamVal("file");
                string sTarget = oSU.GetTagParamVal("target");
                SelectUnit oC = new SelectUnit
                (
                    oSU.GetTagParamVal("text"),
                    sFile,
                    sTarget
                );
                this.aSelectUnit.Add(oC);

                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //選択肢一挙表示
            else if (oSU.Tag == "select_show")
            {
                GameObject goSelect = base.gameObject.transform.Find("ui02/novel/select").gameObject;
                // Options are stacked 100 units apart, centred on y=0. For three options the base
                // is 100, giving y = 100, 0 and -100.
                float fSelectBaseY = 50 * (this.aSelectUnit.Count - 1);
                float fTime = float.Parse(oSU.GetTagParamVal("time"));
                for (int n2 = 0; n2 < this.aSelectUnit.Count; n2++)
                {
                    GameObject oPref = (GameObject)Resources.Load("prefab/ui/novel-select");
                    GameObject oUnit = Instantiate(oPref, new Vector3(0, 0, 0), Quaternion.identity);
                    oUnit.transform.SetParent(goSelect.transform);
                    oUnit.transform.localPosition = new Vector3(0.0f, fSelectBaseY - (n2 * 100f), 0.0f);
                    CanvasGroup oUnitCG = oUnit.GetComponent<CanvasGroup>();
                    oUnitCG.alpha = 0.0f;
                    Ui.ClickableFlower oUCF = oUnit.GetComponent<Ui.ClickableFlower>();
                    SelectUnit oSelectUnit = this.aSelectUnit[n2];
                    oUCF.text = oSelectUnit.Text;
                    // Clicking an option disables every button under the select node, waits 0.3 s
                    // and fades all of them out. Util.Flow is created with the button count, and
                    // each finished fade destroys its button and calls Pass once; the Flow
                    // callback clears the queue and jumps.
                    oUCF.OnClick = delegate ()
                    {
                        PlaySoundClick();
                        for (int n3 = 0; n3 < goSelect.transform.childCount; n3++)
                        {
                            Ui.ClickableFlower oUCF2 = goSelect.transform.GetChild(n3).GetComponent<Ui.ClickableFlower>();
                            oUCF2.Enable = false;
                            oUCF2.SetTouchAction(false);
                        }
                        DG.Tweening.Sequence oS = DOTween.Sequence();
                        oS.AppendInterval(0.3f);
                        oS.AppendCallback(delegate ()
                        {
                            Util.Flow oFlow = new Util.Flow(goSelect.transform.childCount, (System.Collections.Hashtable hashtable) =>
                            {
                                aSelectUnit.Clear();
                                if (oSelectUnit.File != string.Empty)
                                {
                                    this.JumpGlobal(oSelectUnit.File, oSelectUnit.Target);
                                }
                                else
                                {
                                    this.JumpLocal(oScenario, oSelectUnit.Target);
                                }
                            });
                            for (int n4 = 0; n4 < goSelect.transform.childCount; n4++)
                            {
                                GameObject goUnit = goSelect.transform.GetChild(n4).gameObject;
                                CanvasGroup oCG = goSelect.transform.GetChild(n4).GetComponent<CanvasGroup>();
                                oCG.DOFade(0.0f, 0.3f).OnComplete(delegate ()
                                {
                                    Destroy(goUnit);
                                    oFlow.Pass(null, null);
                                });
                            }
                        });
                        oS.Play();
                    };
                    oUnitCG.DOFade(1.0f, fTime).OnComplete(delegate ()
                    {
                        return;
                    });
                }
                // Play goes on at once without waiting for a choice. A script normally follows
                // with [s], which halts until the chosen jump starts play again.
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //スキップ中に記述
            else if (oSU.Tag == "s")
            {
                // s does not call ExecuteScenario, so execution stops here; play resumes only
                // through a jump, such as a choice. In skip mode it also turns auto off, which
                // ends skip mode.
                if (IsSkip)
                {
                    SetAuto(false, 0.0f);
                }
            }

            //ジャンプ（現在のシナリオ）
            //ジャンプ（別のシナリオ）
            else if (oSU.Tag == "jump")
            {
                // A jump never continues at n+1. With file it plays that script from target;
                // otherwise it continues in this one after the target label.
                string sFile = oSU.GetTagParamVal("file");
                string sTarget = oSU.GetTagParamVal("target");
                if (sFile != string.Empty)
                {
                    JumpGlobal(sFile, sTarget);
                }
                else
                {
                    JumpLocal(oScenario, sTarget);
                }
            }

            //BGM再生
            else if (oSU.Tag == "playbgm")
            {
                // time defaults to 0. Play waits for the Sound callback before the next unit.
                string sTime = oSU.GetTagParamVal("time", "0");
                float fTime = float.Parse(sTime);
                Util.SingletonMonoBehaviour<Sound>.Instance.PlayBGMFadein(oSU.GetTagParamVal("storage"), fTime, delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                });
            }

            //BGM停止
            else if (oSU.Tag == "stopbgm")
            {
                string sTime = oSU.GetTagParamVal("time", "0");
                float fTime = float.Parse(sTime);
                Util.SingletonMonoBehaviour<Sound>.Instance.StopBGMFadeout(fTime, delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                });
            }

            //SE再生
            else if (oSU.Tag == "playse")
            {
                // Sound effects do not wait; play goes on at once.
                Util.SingletonMonoBehaviour<Sound>.Instance.Play(oSU.GetTagParamVal("storage"));
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //変数定義
            else if (oSU.Tag == "var")
            {
                // Values are stored as strings in UserData, so they outlive this scene. {name}
                // expansion and if tags read them back.
                string sName = oSU.GetTagParamVal("name");
                string sVaue = oSU.GetTagParamVal("value");
                Novel.SetNovelVal(sName, sVaue);
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //変数未定義時のみ値を設定
            else if (oSU.Tag == "varno")
            {
                string sName = oSU.GetTagParamVal("name");
                string s = Novel.GetNovelVal(sName);
                // varno sets the value only when the variable is absent or empty, so a variable
                // explicitly set to an empty string is treated as unset.
                if (s == string.Empty)
                {
                    string sVaue = oSU.GetTagParamVal("value");
                    Novel.SetNovelVal(sName, sVaue);
                }
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }

            //ウィンドウを表示する
            else if (oSU.Tag == "showmessage")
            {
                ShowWindow(delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                });
            }

            //ウィンドウを消す
            else if (oSU.Tag == "hidemessage")
            {
                // Any non-empty clicklayer value leaves the click layer catching input after
                // hiding. A bare clicklayer with no = has an empty value and counts as absent.
                string s = oSU.GetTagParamVal("clicklayer");
                HideWindow((s != string.Empty), delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                });
            }

            //待つ
            else if (oSU.Tag == "wait")
            {
                // time defaults to 0 seconds. The next unit runs from the sequence callback.
                string sTime = oSU.GetTagParamVal("time", "0");
                float fTime = float.Parse(sTime);
                Sequence oS = DOTween.Sequence();
                oS.AppendInterval(fTime);
                oS.AppendCallback(delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                });
                oS.Play();
            }

            //背景を真っ暗にする
            else if (oSU.Tag == "blackbg")
            {
                // alpha and time both default to 0, so a bare blackbg clears the overlay with no
                // fade time.
                string sAlpha = oSU.GetTagParamVal("alpha", "0");
                float fAlpha = float.Parse(sAlpha);
                string sTime = oSU.GetTagParamVal("time", "0");
                float fTime = float.Parse(sTime);
                oRIBBG.DOFade(fAlpha, fTime).OnComplete(delegate ()
                {
                    ExecuteScenario(oScenario, n + 1, nSkipTo);
                    return;
                });
            }

            //他のシナリオを読み込む（[import file=​"​scw_ka_0300"] ）とタグを記述したらその場にイレギュラーな挿入ができる
            else if (oSU.Tag == "import")
            {
                // import splices another script's units into this scenario's list right after n,
                // so they run next and stay in the list for later jumps in this scene. A parse
                // failure only logs, and play goes on. import is not passed over during a replay,
                // so resuming repeats any splice that lies before the saved index.
                string sFile = oSU.GetTagParamVal("file");
                TextAsset oTa = Resources.Load(sFile) as TextAsset;
                Scenario oScenarioImport = new Scenario(oTa.text);
                if (oScenarioImport.IsValid)
                {
                    oScenario.SU.InsertRange(n + 1, oScenarioImport.SU);
                }
                else
                {
                    Debug.Log("import error : " + sFile);
                }
                ExecuteScenario(oScenario, n + 1, nSkipTo);
            }
        }
    }

    //別のシナリオからシナリオジャンプ
    private void JumpGlobal(string sScenario, string sTarget)
    {
        // The slot is freed first because Play refuses to start while a scenario is active. The
        // same end callback is handed on, so the original caller is notified when the jumped-to
        // script ends.
        this.oScenario = null;
        Play(sScenario, sTarget, cbScenarioEnd);
    }

    //現在のシナリオからシナリオジャンプ
    private void JumpLocal(Scenario oScenario, string sTarget)
    {
        // Searches the same Scenario object, so units spliced in by import can be targets too. An
        // unknown or empty target restarts at unit 0.
        int nStart = 0;
        if ((sTarget != null) && (sTarget != string.Empty))
        {
            //*で始まっていたら消す
            if (sTarget.IndexOf("*") == 0) sTarget = sTarget.Substring(1);
            for (int i = 0; i < oScenario.SU.Count; i++)
            {
                ScenarioUnit oSU = oScenario.SU[i];
                if (oSU.Label == sTarget)
                {
                    nStart = i + 1;
                    break;
                }
            }
        }

        ExecuteScenario(oScenario, nStart);
    }

    //外部からのクリック処理
    public void OnClick()
    {
        if (this.cbClicked != null)
        {
            PlaySoundClick();
            Util.Delegate.NoArg cb = this.cbClicked;
            // The callback is cleared before it runs, so a click during it cannot run it twice.
            // When no click is awaited, nothing happens and no sound plays. A pending auto click
            // is for this wait, so it is dropped.
            this.cbClicked = null;
            if (this.oSAuto != null) this.oSAuto.Kill(false);
            cb();
        }
    }

    //オート系
    public void SetAuto(bool b, float f)
    {
        // Turning auto on while a click is awaited advances at once, without the click sound.
        // Turning it off cancels any pending simulated click. New auto timers are scheduled only
        // at the next l or p.
        this.bAuto = b;
        this.fAutoSpeed = f;
        if (this.bAuto && (this.cbClicked != null))
        {
            Util.Delegate.NoArg cb = this.cbClicked;
            this.cbClicked = null;
            cb();
        }
        if (!this.bAuto && (this.oSAuto != null))
        {
            this.oSAuto.Kill(false);
            this.oSAuto = null;
        }
    }
    public bool IsAuto
    {
        // With auto on, a speed of exactly 0 means skip and any other value means timed auto, so
        // IsAuto and IsSkip are never true together.
        get { return bAuto && (fAutoSpeed != 0.0f); }
    }
    public bool IsSkip
    {
        get { return bAuto && (fAutoSpeed == 0.0f); }
    }

    //クリック音
    public void PlaySoundClick()
    {
        Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
    }


    //ウィンドウを出す
    public void ShowWindow(Util.Delegate.NoArg cb)
    {
        // If the window is already shown, cb runs at once. Otherwise the flag is set before the
        // 0.2 s fade, so a second call during the fade runs its cb immediately instead of fading
        // again.
        if (this.bShow)
        {
            cb();
        }
        else
        {
            this.bShow = true;
            this.oRIClickLayer.raycastTarget = true;
            this.oCG.DOFade(1.0f, 0.2f).OnComplete(delegate ()
            {
                cb();
                return;
            });
        }
    }

    //ウィンドウを消す
    public void HideWindow(bool bClicklayer, Util.Delegate.NoArg cb)
    {
        // If the window is already hidden, only the click layer setting is applied. Otherwise it
        // is applied after the 0.2 s fade-out and before cb.
        if (!this.bShow)
        {
            this.oRIClickLayer.raycastTarget = bClicklayer;
            cb();
        }
        else
        {
            this.bShow = false;
            this.oCG.DOFade(0.0f, 0.2f).OnComplete(delegate ()
            {
                this.oRIClickLayer.raycastTarget = bClicklayer;
                cb();
                return;
            });
        }
    }


    //ログを表示しているか
    public bool IsShowLog()
    {
        return this.bShowLog;
    }

    //ログを表示する
    public void ShowLog(Util.Delegate.NoArg cb)
    {
        // Same pattern as the window: the flag flips before the 0.2 s fade, and a call made while
        // already in that state runs cb at once.
        if (bShowLog)
        {
            cb();
        }
        else
        {
            bShowLog = true;
            oCGLog.DOFade(1.0f, 0.2f).OnComplete(delegate ()
            {
                cb();
                return;
            });
        }
    }

    //ログを消す
    public void HideLog(Util.Delegate.NoArg cb)
    {
        if (!this.bShowLog)
        {
            cb();
        }
        else
        {
            this.bShowLog = false;
            this.oCGLog.DOFade(0.0f, 0.2f).OnComplete(delegate ()
            {
                cb();
                return;
            });
        }
    }

    //ログにテキストを追加する
    public void AddLog(string s)
    {
        // Keeps the newest NOVEL_LOG_MAX fragments by dropping the oldest one, then rebuilds the
        // whole log text from the list on every call.
        this.aLog.Add(s);
        if (this.aLog.Count > Game.Param.NOVEL_LOG_MAX) this.aLog.RemoveAt(0);
        string sLog = string.Empty;
        foreach (string l in this.aLog)
        {
            sLog += l;
        }
        this.oLog.text = sLog;
    }

    //ノベルを終了する場合はクリアする
    public void Clear()
    {
        // Resets the UI and per-scene state when leaving the novel. It hides the window and log at
        // once, destroys every background, character and option object, empties the registries and
        // sets auto back to off with 0.5 s. It does not touch oScenario, nIndex, the if flags or
        // UserData variables.
        this.bShow = false;
        this.oCG.DOFade(0.0f, 0.0f);
        this.oText.text = string.Empty;
        this.sTextBuf = string.Empty;
        this.oRIClickLayer.raycastTarget = false;
        string[] aDelName = new string[]{
            "ui01/novel/bg",
            "ui01/novel/chara",
            "ui02/novel/select"
        };
        foreach (string s in aDelName)
        {
            GameObject oC = base.gameObject.transform.Find(s).gameObject;
            Util.Common.DestroyChildren(oC);
        }
        this.oLog.text = string.Empty;
        this.aLog.Clear();
        this.bShowLog = false;
        this.oCGLog.DOFade(0.0f, 0.0f);
        this.aChara.Clear();
        this.aSelectUnit.Clear();
        this.bAuto = false;
        this.fAutoSpeed = 0.5f;
        this.oSAuto = null;
    }

    //点滅開始
    public void StartFlickerNext()
    {
        this.oSeqFllickerNext.Play();
    }

    //点滅終了
    public void StopFlickerNext()
    {
        // Pausing leaves the marker at whatever alpha the loop had reached, so it is set to 0
        // explicitly.
        this.oSeqFllickerNext.Pause();
        this.oCGNext.alpha = 0.0f;
    }

    //お知らせダイアログ（Yesと押したらcbYes指定のコールバックが呼ばれます）
    public static void ShowDialogYesNo(string sText, string sYes, string sNo, Util.Delegate.NoArg cbYes, Util.Delegate.NoArg cbNo = null)
    {
        //UserDataのセーブに値を無駄に残さないようにしておかないといけないのと
        //なんかexprが使えないのでハマるところがある
        string sSCWText =
            "[cm]\n" +
            "[showmessage]\n" +
            "[blackbg alpha=0.8 time=0.2]\n" +
            sText +
            "[select_new text=\"" + sYes + "\" target=*select_yes]\n" +
            "[select_new text=\"" + sNo + "\" target=*select_no]\n" +
            "[select_show time=0.2][s]\n" +
            "*select_yes\n" +
            "[var name=ShowDialogYesNo-A value=yes][jump target=*a_common]" +
            "*select_no\n" +
            "[var name=ShowDialogYesNo-A value=no][jump target=*a_common]" +
            "*a_common\n" +
            "[cm]\n" +
            "[blackbg alpha=0 time=0.2]\n" +
            "[hidemessage]\n" +
            "";
        // The script dims the screen, shows sText and offers two options that jump to labels
        // setting ShowDialogYesNo-A to yes or no, then clears and hides. The end callback reads
        // that variable from UserData, so it sees whatever value the variable last held. sText is
        // parsed as script, and a double quote in sYes or sNo closes the quoted option text. If
        // another scenario is running, PlayInline refuses and neither callback runs.
        Util.SingletonMonoBehaviour<Novel>.Instance.PlayInline(sSCWText, string.Empty, delegate ()
        {
            if (Novel.GetNovelVal("ShowDialogYesNo-A") == "yes")
            {
                if (cbYes != null) cbYes();
            }
            else
            {
                if (cbNo != null) cbNo();
            }
            return;
        });
    }

    //お知らせダイアログ（OKと押したらcbが呼ばれます）
    public static void ShowDialogOK(string sText, Util.Delegate.NoArg cb = null)
    {
        string sSCWText =
            "[cm]\n" +
            "[showmessage]\n" +
            "[blackbg alpha=0.8 time=0.2]\n" +
            sText +
            "[p]\n" +
            "[hidemessage]\n" +
            "[blackbg alpha=0 time=0.2]\n" +
            "[hidemessage]\n" +
            "";
        // Shows sText until a click ([p]), then undims and hides. cb runs when this script ends,
        // and never if another scenario is already running.
        Util.SingletonMonoBehaviour<Novel>.Instance.PlayInline(sSCWText, string.Empty, cb);
    }

    //UserDataに保存されたノベル変数を取得する
    public static string GetNovelVal(string sKey, string sDefault = "")
    {
        string s = null;
        // An absent key leaves s null, so sDefault is returned.
        Util.SingletonMonoBehaviour<UserData>.Instance.hNovelVal.h.TryGetValue(sKey, out s);
        if (s == null) s = sDefault;
        return s;
    }

    //UserDataにノベル変数を保存する
    public static void SetNovelVal(string sKey, string sVal)
    {
        // The indexer overwrites any earlier value and adds the key if it is new.
        Util.SingletonMonoBehaviour<UserData>.Instance.hNovelVal.h[sKey] = sVal;
    }

    /// <summary>
    /// Parses script text into a flat unit list. ; starts a comment to the end of the line, *name
    /// is a label, #name sets the speaker for the text that follows, and [tag key=value ...] is a
    /// tag. \[ and \] are literal brackets, everything else is text, and line breaks outside tags
    /// are dropped.
    /// </summary>
    public class Scenario
    {
        private List<ScenarioUnit> aSU;
        public Scenario(string sScenario)
        {
            // IsValid becomes true only at the very end. Every early return leaves a partial list
            // marked invalid, which Play treats as a finished scene.
            this.IsValid = false;
            this.ForceQuit = false;
            this.aSU = new List<ScenarioUnit>();

            string sNewLine = sScenario.Replace("\r\n", "\n");//改行文字にCR LFが含まれていたらLFに修正
            // Splits into tokens and keeps each delimiter as its own token: ;, #, *, line feed,
            // the escaped pairs \[ and \], and [ or ] not preceded by a backslash. Example:
            // "#Ann\nHi[l]" yields "#", "Ann", "\n", "Hi", "[", "l", "]". Split may also yield
            // empty strings, which add nothing wherever they land.
            string[] a = Regex.Split(sNewLine, @"((?<=\;)|(?=\;)|(?<=\#)|(?=\#)|(?<=\*)|(?=\*)|(?<=\n)|(?=\n)|(?<=\\\[)|(?=\\\[)|(?<=\\\])|(?=\\\])|(?<=(?<!\\)\[)|(?<!\\)(?=\[)|(?<=(?<!\\)\])|(?<!\\)(?=\]))");

            bool bInTag = false;
            string sText = string.Empty;
            string sTag = string.Empty;
            string sLabel = string.Empty;
            string sTalker = string.Empty;

            for (int i = 0; i < a.Length; i++)
            {
                //タグの中
                if (bInTag)
                {
                    //終了
                    if (a[i] == "]")
                    {
                        bInTag = false;
                        ScenarioUnit oSU = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                        // A malformed tag stops parsing and the scenario stays invalid.
                        if (!oSU.IsValid) return;
                        this.aSU.Add(oSU);
                        sText = string.Empty;
                        sTag = string.Empty;
                        sLabel = string.Empty;
                    }
                    //続き
                    else
                    {
                        sTag += a[i];
                    }
                }
                //コメント（以降改行まですべて無視）
                else if (a[i] == ";")
                {
                    // A comment runs up to the line feed, and that token is consumed too; line
                    // feeds are ignored here anyway.
                    i++;
                    for (; i < a.Length; i++)
                    {
                        if (a[i] == "\n") break;
                    }
                }
                //ラベル
                else if (a[i] == "*")
                {
                    //ラベルの直後にタグや文章を書きたい場合がある
                    if ((sText != string.Empty) || (sLabel != string.Empty))
                    {
                        ScenarioUnit oSU = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                        if (!oSU.IsValid) return;
                        this.aSU.Add(oSU);
                        sText = string.Empty;
                        sTag = string.Empty;
                        sLabel = string.Empty;
                    }
                    //ラベル
                    i++;
                    for (; i < a.Length; i++)
                    {
                        // Label reading stops at a line feed, or just before ;, *, #, [ or ],
                        // stepping back one token so the outer loop handles that delimiter. This
                        // is what lets a tag or text follow a label on the same line.
                        if ((a[i] == ";") || (a[i] == "*") || (a[i] == "#") || (a[i] == "[") || (a[i] == "]"))
                        {
                            i--;//また検索したいときは--する
                            break;
                        }
                        if (a[i] == "\n") break;
                        if (a[i] == "\\[")
                        {
                            sLabel += "[";
                        }
                        else if (a[i] == "\\]")
                        {
                            sLabel += "]";
                        }
                        else
                        {
                            sLabel += a[i];
                        }
                    }
                    ScenarioUnit oSUL = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                    if (!oSUL.IsValid) return;
                    this.aSU.Add(oSUL);
                    sText = string.Empty;
                    sTag = string.Empty;
                    sLabel = string.Empty;
                }
                //話者
                else if (a[i] == "#")
                {
                    // The speaker name stays in sTalker for every later text unit until the next #
                    // line, and a # with no name clears it.
                    if ((sText != string.Empty) || (sLabel != string.Empty))
                    {
                        ScenarioUnit oSU = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                        if (!oSU.IsValid) return;
                        this.aSU.Add(oSU);
                        sText = string.Empty;
                        sTag = string.Empty;
                        sLabel = string.Empty;
                    }

                    sTalker = string.Empty;
                    i++;
                    for (; i < a.Length; i++)
                    {
                        if ((a[i] == ";") || (a[i] == "*") || (a[i] == "#") || (a[i] == "[") || (a[i] == "]"))
                        {
                            i--;//また検索したいときは--する
                            break;
                        }
                        if (a[i] == "\n") break;
                        if (a[i] == "\\[")
                        {
                            sTalker += "[";
                        }
                        else if (a[i] == "\\]")
                        {
                            sTalker += "]";
                        }
                        else
                        {
                            sTalker += a[i];
                        }
                    }

                    //話者は２つに分ける
                    ScenarioUnit oSUT = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                    if (!oSUT.IsValid) return;
                    oSUT.Talker1st = true;
                    this.aSU.Add(oSUT);
                    sText = string.Empty;
                    sTag = string.Empty;
                    sLabel = string.Empty;
                }
                //タグ
                else if (a[i] == "[")
                {
                    bInTag = true;
                    // Before each tag the pending text is emitted as a text unit carrying the
                    // current speaker, even when it is empty. The tag unit itself is made at the
                    // closing ].
                    ScenarioUnit oSU = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                    if (!oSU.IsValid) return;
                    this.aSU.Add(oSU);
                    sText = string.Empty;
                    sTag = string.Empty;
                    sLabel = string.Empty;
                }
                //改行は無視する
                else if (a[i] == "\n")
                {
                    // Line breaks outside tags are dropped, so text on consecutive lines joins
                    // together; a visible break needs r.
                    continue;
                }
                //文章
                else{
                    if (a[i] == "\\[")
                    {
                        sText += "[";
                    }
                    else if (a[i] == "\\]")
                    {
                        sText += "]";
                    }
                    else
                    {
                        sText += a[i];
                    }
                }
            }
            // An unclosed tag at the end makes the whole script invalid.
            if (bInTag)
            {
                Debug.Log("bInTag is True and end");
                return;
            }
            // Trailing text with no tag after it still becomes a unit.
            if ((sText != string.Empty) || (sLabel != string.Empty))
            {
                ScenarioUnit oSU = new ScenarioUnit(sText, sLabel, sTalker, sTag);
                if (!oSU.IsValid) return;
                this.aSU.Add(oSU);
            }

            this.IsValid = true;
        }

        //強制的に終了する
        public bool ForceQuit { get; set; }

        //シナリオが有効か
        public bool IsValid { get; private set; }

        //シナリオユニット
        public List<ScenarioUnit> SU
        {
            get { return this.aSU; }
        }

    }

    //シナリオユニット
    public class ScenarioUnit
    {
        private string sText = string.Empty;
        private string sLabel = string.Empty;
        private string sTalker = string.Empty;
        /// <summary>
        /// The unit type is chosen in this order: label if sLabel is set, else tag if sTag is set,
        /// else text. The speaker is stored only on text units.
        /// </summary>
        public ScenarioUnit(string sText, string sLabel, string sTalker, string sTag)
        {
            this.IsValid = false;
            if (sLabel != string.Empty)
            {
                this.Label = sLabel;
                this.Type = "label";
            }
            else if (sTag != string.Empty)
            {
                this.Type = "tag";
                this.TagParam = new Dictionary<string, string>();
                // Tag contents are split on spaces, = and double quotes, each kept as its own
                // token, and empty tokens are then removed. Example: "bg_mod storage=bg/room
                // time=1" gives bg_mod, space, storage, =, bg/room, space, time, =, 1.
                string[] a = Regex.Split(sTag, "((?<= )|(?= )|(?<=\\=)|(?=\\=)|(?<=\\\")|(?=\\\")|(?<=\")|(?=\"))");
                bool bInDQ = false;
                bool bNextIsValue = false;
                string sValue = string.Empty;
                string sKey = string.Empty;
                var lst = new List<string>();
                foreach (string s in a)
                {
                    if (s != string.Empty) lst.Add(s);
                }
                a = lst.ToArray();

                // The name must come first and be followed by a space or by nothing. [l] and [jump
                // target=*a] pass, but [a=b] or a quote right after the name makes the unit
                // invalid.
                if ((a[0] == " ") || (a[0] == "=") || (a[0] == "\"") || ((1 < a.Length) && (a[1] != " ")))
                {
                    //タグはすぐに[となっていてその後ろはかならず空白
                    return;
                }
                this.Tag = a[0];

                // Parsing starts after the name and its space. A space closes the current
                // key/value pair, = switches from key to value, and text inside double quotes is
                // taken as is, spaces and = included. So operator="==" keeps both signs, while an
                // unquoted operator=== leaves the value empty.
                for (int i = 2; i < a.Length; i++)
                {
                    //DoubleQuote中
                    if (bInDQ)
                    {
                        //終了
                        if (a[i] == "\"")
                        {
                            bInDQ = false;
                        }
                        //引用符
                        else
                        {
                            if (a[i] == "\\\"") a[i] = "\"";
                            //通常のデータ
                            if (bNextIsValue)
                            {
                                sValue += a[i];
                            }
                            //パラメータ名
                            else
                            {
                                sKey += a[i];
                            }
                        }
                    }
                    //項目区切り
                    else if (a[i] == " ")
                    {
                        // Pairs are added with Dictionary.Add, so a repeated key throws
                        // ArgumentException. Two spaces in a row add an empty key, so a second
                        // such gap throws in the same way.
                        this.TagParam.Add(sKey, sValue);
                        sKey = string.Empty;
                        sValue = string.Empty;
                        bNextIsValue = false;
                    }
                    //等価
                    else if (a[i] == "=")
                    {
                        bNextIsValue = true;
                    }
                    //Double Quote
                    else if (a[i] == "\"")
                    {
                        bInDQ = true;
                    }
                    //通常データ
                    else
                    {
                        if (a[i] == "\\\"") a[i] = "\"";
                        //通常のデータ
                        if (bNextIsValue)
                        {
                            sValue += a[i];
                        }
                        //パラメータ名
                        else
                        {
                            sKey += a[i];
                        }
                    }
                }
                // An unclosed quote makes the unit invalid, which stops the whole scenario parse.
                if (bInDQ)
                {
                    Debug.Log("bInDQ is True and end");
                    return;
                }
                // The last pair has no trailing space, so it is added here. A key with no = gets
                // an empty value.
                if (sKey != string.Empty)
                {
                    this.TagParam.Add(sKey, sValue);
                }
            }
            else
            {
                this.Text = sText;
                this.Talker = sTalker;
                this.Type = "text";
            }
            this.IsValid = true;
        }

        //有効か
        public bool IsValid { get; private set; }

        //タイプ（label、text、tag）
        public string Type { get; private set; }

        //文章
        public string Text
        {
            // Text, Label, Talker and parameter values are expanded on every read, so a {name}
            // reference shows the variable's value at that moment and not at parse time.
            get { return GetStrSpreadVar(this.sText); }
            private set { this.sText = value; }
        }

        //ラベル
        public string Label
        {
            get { return GetStrSpreadVar(this.sLabel); }
            private set { this.sLabel = value; }
        }

        //タグ
        public string Tag { get; private set; }

        //話者
        public string Talker
        {
            get { return GetStrSpreadVar(this.sTalker); }
            private set { this.sTalker = value; }
        }
        //話者を1度しか出さない時に使う
        public bool Talker1st { get; set; }

        //タグのパラメータ
        private Dictionary<string, string> TagParam { get; set; }
        /// <summary>
        /// A missing key gives sDefaultValue, which is expanded too. Call this only on tag units,
        /// because TagParam stays null for text and label units.
        /// </summary>
        public string GetTagParamVal(string sKey, string sDefaultValue = "")
        {
            string s = null;
            this.TagParam.TryGetValue(sKey, out s);
            if (s == null) s = sDefaultValue;
            return GetStrSpreadVar(s);
        }
        public void SetTagParamVal(string sKey, string sVal)
        {
            // Stores the raw value; it is expanded when read.
            this.TagParam[sKey] = sVal;
        }

        //Clone
        public ScenarioUnit Clone()
        {
            ScenarioUnit o = (ScenarioUnit)this.MemberwiseClone();
            // パラメータも複製（スキップ中のtime=0を元のユニットに残さない）
            if (this.TagParam != null) o.TagParam = new Dictionary<string, string>(this.TagParam);
            return o;
        }

        //UserDataに保存された値を展開する
        //保存した値 hNovelVal に対して {キー}を返す
        private string GetStrSpreadVar(string s)
        {
            // Replaces each {name} with its stored variable, and an unset variable with the empty
            // string. Example: "HP {hp}" with hp = 10 gives "HP 10". A nested {, a stray } or an
            // unclosed { returns the input unchanged.
            if (s == string.Empty) return string.Empty;

            bool bInVar = false;
            string sValue = string.Empty;
            string sName = string.Empty;
            string[] a = Regex.Split(s, @"((?<=\{)|(?=\{)|(?<=\})|(?=\}))");
            for(int i=0; i<a.Length; i++) {
                // Regex.Split yields empty strings around adjacent delimiters, and these are
                // skipped.
                if (a[i] == string.Empty) continue;
                if (bInVar)
                {
                    if (a[i] == "{")
                    {
                        //{が２つ重なっているのは変なので;無視
                        return s;
                    }
                    if (a[i] == "}")
                    {
                        bInVar = false;
                        string v = Novel.GetNovelVal(sName);
                        sValue += v;
                    }
                    else
                    {
                        sName += a[i];
                    }
                }
                else
                {
                    if (a[i] == "{")
                    {
                        bInVar = true;
                        sName = string.Empty;
                    }
                    else if (a[i] == "}")
                    {
                        //対となる{がいない;
                        return s;
                    }
                    else
                    {
                        sValue += a[i];
                    }
                }
            }

            //}が対になっていない
            if (bInVar) return s;

            return sValue;
        }
    }

    //キャラクター
    public class Chara
    {
        /// <summary>
        /// Sizes and home position are parsed with int.Parse, so each must be an integer string,
        /// and jname falls back to name. jcolor is read as two hex digits each starting at
        /// positions 1, 3 and 5, so it needs at least seven characters: "#FF8000" gives 255, 128,
        /// 0.
        /// </summary>
        public Chara(string sName, string sStorage, string sW, string sH, string sHomeX, string sHomeY, string sJName, string sJColor)
        {
            this.Name = sName;
            this.Storage = sStorage;
            this.W = int.Parse(sW);
            this.H = int.Parse(sH);
            this.HomeX = int.Parse(sHomeX);
            this.HomeY = int.Parse(sHomeY);
            this.JName = (sJName == string.Empty) ? sName : sJName;
            float fR = System.Convert.ToInt32(sJColor.Substring(1, 2), 16);
            float fG = System.Convert.ToInt32(sJColor.Substring(3, 2), 16);
            float fB = System.Convert.ToInt32(sJColor.Substring(5, 2), 16);
            this.JColor = new Color(fR / 255.0f, fG / 255.0f, fB / 255.0f, 1.0f);
            this.CharaFace = new List<Novel.CharaFace>();
        }

        //キャラクター名
        public string Name { get; private set; }
        //キャラクター画像
        public string Storage { get; private set; }
        //キャラクター横
        public int W { get; private set; }
        //キャラクター縦
        public int H { get; private set; }
        //キャラクター位置（基本X）
        public int HomeX { get; private set; }
        //キャラクター位置（基本Y）
        public int HomeY { get; private set; }
        //日本名
        public string JName { get; private set; }
        //日本名の色
        public Color JColor { get; private set; }
        //キャラクターの顔情報
        public List<CharaFace> CharaFace { get; private set; }

    }

    //キャラクターの顔
    public class CharaFace
    {
        /// <summary>
        /// All four numbers are parsed with int.Parse and are required. x and y place the face
        /// relative to the character's object.
        /// </summary>
        public CharaFace(string sFace, string sStorage, string sW, string sH, string sX, string sY)
        {
            this.Face = sFace;
            this.Storage = sStorage;
            this.W = int.Parse(sW);
            this.H = int.Parse(sH);
            this.X = int.Parse(sX);
            this.Y = int.Parse(sY);
        }

        //顔のキー
        public string Face { get; private set; }
        //キャラクター画像
        public string Storage { get; private set; }
        //キャラクター横
        public int W { get; private set; }
        //キャラクター縦
        public int H { get; private set; }
        //キャラクター位置（X）
        public int X { get; private set; }
        //キャラクター位置（Y）
        public int Y { get; private set; }
    }

    //選択肢
    public class SelectUnit
    {
        /// <summary>
        /// An empty File means Target is a label in the current scenario; otherwise Target is a
        /// label in that script, and an empty Target starts it from the beginning.
        /// </summary>
        public SelectUnit(string sText, string sFile, string sTarget)
        {
            this.Text = sText;
            this.File = sFile;
            this.Target = sTarget;
        }
        //選択肢のテキスト
        public string Text { get; private set; }
        //移動予定シナリオ
        public string File { get; private set; }
        //移動予定ラベル
        public string Target { get; private set; }
    }
}
