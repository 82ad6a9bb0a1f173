/*
 * Builds the prefab/gm object once, keeps it across scene loads and initialises UserData, Sound,
 * then Novel; later calls return early while it survives.
 */
using UnityEngine;

namespace Gm {
	//ゲームマネージャー（Novel、Sound、UserData）をシーンをまたいで１つだけ持つ
	public static class GMSingleton {
		private static GameObject goGM;
		
		public static void CreateIfNotExists() {
			if( goGM != null ) return;
			
			goGM = (GameObject)Object.Instantiate(Resources.Load("prefab/gm"));
			Object.DontDestroyOnLoad(goGM);
			
			Util.SingletonMonoBehaviour<UserData>.Instance.Init();
			Util.SingletonMonoBehaviour<Sound>.Instance.Init();
			Util.SingletonMonoBehaviour<Novel>.Instance.Init();
		}
	}
}
