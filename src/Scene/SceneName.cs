/*
 * Name entry screen. OK stores the typed name as the novel variable sPlayerName, points the save
 * at the start of data/novel/01-01 and replaces this scene with the main scene. Back returns to
 * the title.
 */
using UnityEngine;

using UnityEngine.Events;

using UnityEngine.UI;
using Scene;

using Gm;

namespace Scene {
	[System.Serializable]
	public class SceneName : SceneBase {

		private GameObject goName;
		
		public override string GetPath() {
			return "Resources/scene/name";
		}
		
		// Use this for initialization
		void Start () {

			GMSingleton.CreateIfNotExists();

			StartScene();

			goName = GameObject.Find("/ui/input-name/Text");
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		//ゲーム開始ボタン
		public void OnClickOK() {
			string sName = goName.GetComponent<Text>().text;
			// An empty name plays se002 and keeps the player on this screen.
			if( 0 == sName.Length ) {
				Util.SingletonMonoBehaviour<Sound>.Instance.Play("se002");
				return;
			}
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");
			
			Novel.SetNovelVal("sPlayerName",sName);
			
			//セーブデータの場所に飛ばす
			Util.SingletonMonoBehaviour<UserData>.Instance.sNovelSaveText = "data/novel/01-01";
			// Position 0 makes the main scene start that file from its beginning.
			Util.SingletonMonoBehaviour<UserData>.Instance.nNovelSavePos = 0;
			ChangeScene("Resources/scene/main");
		}
		
		//戻るボタン
		public void OnClickBack() {
			//se
			Util.SingletonMonoBehaviour<Sound>.Instance.Play("se001");

			//タイトルに戻る
			ChangeScene("Resources/scene/title");
		}
	}
}
