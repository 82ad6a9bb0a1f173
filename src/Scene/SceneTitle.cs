/*
 * Title screen. On start it clears the novel, fades out any BGM, fills the credit label and sets
 * the trial flag, then after one second fades in the blurred background and the buttons. The
 * buttons lead to name entry, to the main scene when a save exists, to the CG gallery, or to a
 * two-step reset of the save data.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Scene;
using Ui;

using Gm;

namespace Scene {
	[System.Serializable]
	public class SceneTitle : SceneBase {
		
		private GameObject goBgBokasi;
		private CanvasGroup oCGBgBokasi;
		
		private GameObject goBgButton;
		private CanvasGroup oCGBgButton;
		
		public override string GetPath() {
			return "Resources/scene/title";
		}
		
		// Use this for initialization
		void Start () {

			GMSingleton.CreateIfNotExists();

			StartScene();
			
			//Novelカラ？
			Util.SingletonMonoBehaviour<Novel>.Instance.Clear();
			Util.SingletonMonoBehaviour<Sound>.Instance.StopBGMFadeout(0.5f,null);

			//背景のボカシファイル
			goBgBokasi = GameObject.Find("/ui/bg-bokasi");
			oCGBgBokasi = goBgBokasi.GetComponent<CanvasGroup>();
			
			//ボタン
			goBgButton = GameObject.Find("/ui/button");
			oCGBgButton = goBgButton.GetComponent<CanvasGroup>();
			
			//バージョン
			GameObject goCredit = GameObject.Find("/ui/button/label-credit");
			Text oText = goCredit.GetComponent<Text>();
			oText.text = "Created by welnolin, Version " + Game.Param.VERSION;
			
			//体験版対応
			if( Game.Param.TRIAL_VERSION ) {
				GameObject.Find("/ui/button/label-trial").SetActive(true);
				// The trial state is kept as a novel variable, "true" or empty, so novel scripts
				// can read it.
				Novel.SetNovelVal("bTrial","true");
			}
			else {
				GameObject.Find("/ui/button/label-trial").SetActive(false);
				Novel.SetNovelVal("bTrial",string.Empty);
			}
			
			Sequence oS = DOTween.Sequence();
			oS.AppendInterval( 1.0f );
			oS.AppendCallback(()=>{
				oCGBgBokasi.DOFade( 1.0f, 1.00f );
				oCGBgButton.DOFade( 1.0f, 1.20f );
				// Raycasts are switched on only here, one second in, so the buttons take clicks
				// from the moment they start to fade in.
				oCGBgButton.blocksRaycasts = true;
			});
			oS.Play();
		}
		
		// Update is called once per frame
		void Update () {
			
		}
		
		//ゲーム開始ボタン
		public void OnClickStart() {
			//se
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			ChangeScene("Resources/scene/name");
		}

		//コンティニューボタン
		public void OnClickContinue() {
			//se
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			//sNovelSaveTextは過去プレイ歴あり。
			if( Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText == string.Empty ) {
				// An empty save text means no game is in progress, so Continue behaves like Start.
				OnClickStart();
				return;
			}
			
			ChangeScene("Resources/scene/main");
		}
		
		//CGボタン
		public void OnClickCG() {
			//se
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			//CG画面へ
			ChangeScene("Resources/scene/cg");
		}
		
		//リセットボタン
		public void OnClickReset() {
			//se
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Novel.ShowDialogYesNo("データを初期化しますか？", "初期化する", "やめる", ()=>{
				// The data is deleted only after both dialogs are confirmed; DeleteSaveData also
				// re-runs UserData.Init.
				Novel.ShowDialogYesNo("最終確認です。[r]本当にデータを初期化しますか？", "初期化する", "やめる", ()=>{
					Util.SingletonMonoBehaviour<UserData>.Instance.DeleteSaveData();
					
					Novel.ShowDialogOK("データを初期化しました。", null);
				});
			});
		}
		
	}
}
