/*
 * Base for every screen. Subclasses return a scene path, call StartScene from Start and move
 * between scenes through ChangeScene, PushScene or PopScene. A path stack in UserData.aScene
 * records the screens. Each scene pushes its own path when it starts, so a transition first drops
 * the entries that the target will push back. Transitions fade through the /FadeCanvas Fade
 * component when it exists and load straight away when it does not.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Scene;

namespace Scene {
	[System.Serializable]
	public abstract class SceneBase : MonoBehaviour {
		/// <summary>
		/// Must return the same string that is passed to SceneManager.LoadScene for this scene,
		/// because PopScene reloads scenes from the stack by that string.
		/// </summary>
		public abstract string GetPath();
		
		//シーン変化
		public void ChangeScene(string sScene, float fDuration = -1.0f) {
			//今のシーン捨てる
			Util.SingletonMonoBehaviour<UserData>.Instance.aScene.RemoveAt(Util.SingletonMonoBehaviour<UserData>.Instance.aScene.Count -1 );
			
			_ChangeScene(sScene, fDuration);
		}
		
		//シーンを増やす
		public void PushScene(string sScene,  float fDuration = -1.0f) {
			// Keeps the current entry, so the stack grows: [main] becomes [main, X] once X starts.
			_ChangeScene(sScene, fDuration);
		}
		
		//増えたシーンを戻す
		public void PopScene( float fDuration = -1.0f) {
			// 消す
			Util.SingletonMonoBehaviour<UserData>.Instance.aScene.RemoveAt(Util.SingletonMonoBehaviour<UserData>.Instance.aScene.Count -1 );
			
			//戻るシーン
			string sScene = Util.SingletonMonoBehaviour<UserData>.Instance.aScene[Util.SingletonMonoBehaviour<UserData>.Instance.aScene.Count -1 ];
			
			//戻るシーンも消すぜ
			Util.SingletonMonoBehaviour<UserData>.Instance.aScene.RemoveAt(Util.SingletonMonoBehaviour<UserData>.Instance.aScene.Count -1 );
			
			// Trace from [main, X]: X is removed to give [main], "main" is read, then removed to
			// give [], and loading main pushes it back to [main].
			_ChangeScene(sScene, fDuration);
		}
		
		//純粋なシーン移動
		private void _ChangeScene(string sScene, float fDuration = -1.0f) {
			// Without a fader the scene is ended and the next one loaded at once, with no input
			// lock and no fade.
			GameObject goFader = GameObject.Find("/FadeCanvas");
			if( null == goFader  ) {//兼用のために作ったけど、タイトルからReflector実行すると引っかかるね
				//ゲーム止める
				EndScene();
				SceneManager.LoadScene(sScene);
				return;
			}
			
			//ゲーム止める
			UnityEngine.EventSystems.EventSystem oEventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
			// UI input stays off for the length of the fade so no button can start a second
			// transition; the completion callback turns it back on.
			oEventSystem.enabled = false;

			//フェードアウトさせて次のシーンに飛ぶ

			goFader.GetComponent<Fade>().FadeIn(
				fDuration < 0 ? Game.Param.TRANSITION_DURATION : fDuration
				, ()=>{
				//ゲーム再開
				oEventSystem.enabled = true;
				
				//ゲーム終了
				EndScene();
				
				SceneManager.LoadScene(sScene);
			});
		}
		
		//ゲーム開始
		protected void StartScene(float fDuration = -1.0f) {
			//シーンスタック増やす
			Util.SingletonMonoBehaviour<UserData>.Instance.aScene.Add(GetPath());
			
			Util.SingletonMonoBehaviour<UserData>.Instance.oScene = this;
			//フェードアウトさせて開始
			GameObject goFader = GameObject.Find("/FadeCanvas");
			if( null == goFader ) {
				// 兼用のために作った。
				// タイトルからReflector実行すると引っかかる。
				return;
			}
			Fade oFd = goFader.GetComponent<Fade>();
			// A cutout range of 1 fills the screen, and FadeOut then reveals the scene over the
			// given duration. A negative argument, such as the default -1, uses
			// Game.Param.TRANSITION_DURATION instead.
			oFd.cutoutRange = 1.0f;// 黒画面から始まる
			oFd.FadeOut(
				fDuration < 0 ? Game.Param.TRANSITION_DURATION : fDuration);
		}
		
		//ゲーム終了
		protected void EndScene() {
			Util.Timeline.ClearLink();
			Util.SingletonMonoBehaviour<Novel>.Instance.SkipCurrentScenario();
		}
	}
}
