/*
 * Runs the story screen: on start it resumes the novel at the save file and position held in
 * UserData, and returns to the title when the story ends. A repeating one-second sequence keeps
 * the skip button's highlight in step with the novel's skip state. The buttons toggle the note
 * panel, log, skip, auto, mute and fullscreen, with orange text meaning on and white meaning off.
 * The note panel lists every novel variable whose key begins with sFiWord-.
 */
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

using UnityEngine.UI;
using Scene;

using Gm;

namespace Scene {
	[System.Serializable]
	public class SceneMain : SceneBase {
	
		/// <summary>
		/// True while the note panel is slid in; flipped by OnClickNote.
		/// </summary>
		bool bNote = false;
		/// <summary>
		/// Set by OnClickTitle so that the story-end callback leaves the save fields alone and does
		/// not start its own transition.
		/// </summary>
		bool bAbort = false;
		

		private GameObject goNote;
		private Sequence oSPoll;
		
		public override string GetPath() {
			return "Resources/scene/main";
		}
		
		// Use this for initialization
		void Start () {

			GMSingleton.CreateIfNotExists();
			
			StartScene();

			goNote = GameObject.Find("/ui/note");
			
			RefreshMute();

			//あとで
			Sequence oS = DG.Tweening.DOTween.Sequence();
			oS.AppendInterval( 1.0f );
			oS.AppendCallback(()=>{
				//タイトルに戻ったりとか連続省略したとかを考慮
				if( !Util.SingletonMonoBehaviour<Novel>.Instance.IsSkip ) {
					Text oText = GameObject.Find("/ui/button-skip/Text").GetComponent<Text>();
					oText.color = new Color( 1 , 1 , 1 );
				}
					
				// Restarting from inside its own callback, delay included, makes the sequence run
				// every second until OnDestroy kills it.
				oS.Restart(true, -1.0f);
			});
			oS.Play();
			oSPoll = oS;
			
			// Reaching the end clears the save text and position, so the title's Continue button
			// then starts a new game instead.
			Util.SingletonMonoBehaviour<Novel>.Instance.Play(Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText, Util.SingletonMonoBehaviour<UserData>.Instance.nNovelSavePos, ()=>{
				//終わったらタイトルに戻る
				if( !bAbort ) {
				
					Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText = string.Empty;
					Util.SingletonMonoBehaviour<UserData>.Instance.nNovelSavePos = 0;

					ChangeScene("Resources/scene/title");
				}
			});

			
		}
		
		// Update is called once per frame
		void Update () {

		}
		
		//シーンを抜けたら見張りも止める
		void OnDestroy () {
			// Stops the polling sequence, whose callback looks up objects of this scene.
			oSPoll.Kill();
		}
		
		/// <summary>
		/// Key and text of one note entry, with the sFiWord- prefix already removed from the key.
		/// </summary>
		public class FiWord {
			public FiWord(string sK, string sV) {
				sKey = sK;
				sVal = sV;
			}
			public string		sKey;
			public string		sVal;
		}
		
		//ノート
		public void OnClickNote() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se003");
			
			Text oText = GameObject.Find("/ui/button-note/Text").GetComponent<Text>();
			
			if( bNote ) {
				bNote = false;
				
				// x 1010 is the hidden position and 486 the shown one; both slides take 0.5 s with
				// an exponential ease-out.
				goNote.transform.DOLocalMoveX( 1010.0f , 0.5f).SetEase(Ease.OutExpo);
				oText.text = "ノートを見る";
				oText.color = new Color( 1 , 1 , 1 );
			}
			else {
				bNote = true;
				// The list is rebuilt only when the panel opens, so it shows the variables as they
				// are at that moment.
				RefreshNote();
				
				goNote.transform.DOLocalMoveX( 486.0f , 0.5f).SetEase(Ease.OutExpo);
				oText.text = "ノートを隠す";
				oText.color = new Color( 1 , 0.4745098f , 0 );
			}
		}

		//ログ
		public void OnClickLog() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Text oText = GameObject.Find("/ui/button-log/Text").GetComponent<Text>();
			
			if( Novel.Instance.IsShowLog() ) {//シーンに戻るのだと、既にノベル画面使ってた判定になっちゃう
				Util.SingletonMonoBehaviour<Novel>.Instance.ShowWindow(()=>{});
				Util.SingletonMonoBehaviour<Novel>.Instance.HideLog(()=>{});
				oText.color = new Color( 1 , 1 , 1 );
			}
			else {
				// The message window is hidden while the log is open and shown again when the log
				// closes.
				Util.SingletonMonoBehaviour<Novel>.Instance.HideWindow(false, ()=>{});
				Util.SingletonMonoBehaviour<Novel>.Instance.ShowLog(()=>{});
				oText.color = new Color( 1 , 0.4745098f , 0 );
			}
		}
		
		//ミュート
		public void OnClickMute() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Util.SingletonMonoBehaviour<UserData>.Instance.bMute = !Util.SingletonMonoBehaviour<UserData>.Instance.bMute;
			
			RefreshMute();
		}
		
		/// <summary>
		/// Applies the mute flag to the global AudioListener volume. Start also calls it, so a
		/// saved mute takes effect on entry.
		/// </summary>
		private void RefreshMute() {
			Text oText = GameObject.Find("/ui/button-mute/Text").GetComponent<Text>();
			
			if( !Util.SingletonMonoBehaviour<UserData>.Instance.bMute ) {
				AudioListener.volume = 1.0f;
				oText.color = new Color( 1 , 1 , 1 );
			}
			else {
				AudioListener.volume = 0.0f;
				oText.color = new Color( 1 , 0.4745098f , 0 );
			}
		}
		
		//スキップ
		public void OnClickSkip() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			//連続じゃない場合スキップを実行
			Text oT1 = GameObject.Find("/ui/button-skip/Text").GetComponent<Text>();
			Text oT2 = GameObject.Find("/ui/button-auto/Text").GetComponent<Text>();
			if( !Util.SingletonMonoBehaviour<Novel>.Instance.IsSkip ) {
				// Skip is auto mode with a zero wait. Skip and auto share SetAuto, so turning
				// either on clears the other button's highlight.
				Util.SingletonMonoBehaviour<Novel>.Instance.SetAuto(true,0.0f);
				oT1.color = new Color(1,0.4745098f,0);
			}
			else {
				Util.SingletonMonoBehaviour<Novel>.Instance.SetAuto(false,0.0f);
				oT1.color = new Color(1,1,1);
			}
			oT2.color = new Color(1,1,1);
		}
		
		//オート（Ctrl）
		public void OnClickAuto() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Text oT1 = GameObject.Find("/ui/button-auto/Text").GetComponent<Text>();
			Text oT2 = GameObject.Find("/ui/button-skip/Text").GetComponent<Text>();
			if( !Util.SingletonMonoBehaviour<Novel>.Instance.IsAuto ) {
				Util.SingletonMonoBehaviour<Novel>.Instance.SetAuto(true, Game.Param.NOVEL_AUTO_SPEED);
				oT1.color = new Color(1,0.4745098f,0);
			}
			else {
				Util.SingletonMonoBehaviour<Novel>.Instance.SetAuto(false, Game.Param.NOVEL_AUTO_SPEED);
				oT1.color = new Color(1,1,1);
			}
			oT2.color = new Color(1,1,1);
		}

		//フルスクリーン
		public void OnClickFullscreen() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Text oText = GameObject.Find("/ui/button-fullscreen/Text").GetComponent<Text>();
			if(Screen.fullScreen) {
				// Both branches keep Game.Param's fixed resolution and 60 Hz, and flip only the
				// fullscreen flag.
				Screen.SetResolution(Game.Param.SCREEN_WIDTH,Game.Param.SCREEN_HEIGHT,false,60);
				oText.color = new Color( 1 , 1 , 1 );
			}
			else {
				Screen.SetResolution(Game.Param.SCREEN_WIDTH,Game.Param.SCREEN_HEIGHT,true,60);
				oText.color = new Color( 1 , 0.4745098f , 0 );
			}
		}

		//タイトルへ
		public void OnClickTitle() {
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			//途中でやめたら現在の読み込み状態は消しとく
			bAbort = true;

			//タイトルに戻る
			ChangeScene("Resources/scene/title");
		}
		
		public void RefreshNote() {
			GameObject goList = GameObject.Find("/ui/note/scrollview/Viewport/Content");

			// Destroy takes effect at the end of the frame, so childCount stays fixed during this
			// loop and the old rows disappear only after the new ones are added.
			for( int i = 0 ; i < goList.transform.childCount ; i++ ) {
				//すでに追加されているリスト消す
				Destroy(goList.transform.GetChild(i).gameObject);
			}

			//リスト追加
			List<FiWord> aFi = new List<FiWord>();
			foreach( KeyValuePair<string, string> item in Util.SingletonMonoBehaviour<UserData>.Instance.hNovelVal.h ) {
				const string STR_FIWORD = "sFiWord-";
				// Keeps keys that start with the prefix; for example, sFiWord-apple gives the key
				// apple. Replace removes every occurrence of the prefix, not only the leading one.
				if( item.Key.IndexOf(STR_FIWORD) != 0 ) continue;
				string sKey = item.Key.Replace(STR_FIWORD, string.Empty);
				aFi.Add(new FiWord(sKey, item.Value));
			}
			
			//ソート
			aFi.Sort((FiWord x, FiWord y) => {
				// Orders by key with string.CompareTo, which compares using the current culture.
				return x.sKey.CompareTo(y.sKey);
			});
			
			for( int i = 0 ; i < aFi.Count ; i++ ) {
				
				GameObject goItem = (GameObject)Resources.Load("prefab/ui/listviewitem-note");
				GameObject goNew = GameObject.Instantiate(goItem);
				goNew.transform.SetParent(goList.transform, false);

				Transform oFrame = goNew.transform.Find("key");
				oFrame.GetComponent<Text>().text = aFi[i].sKey;
				
				oFrame = goNew.transform.Find("val");
				oFrame.GetComponent<Text>().text = aFi[i].sVal;
			}
		}

	}
}
