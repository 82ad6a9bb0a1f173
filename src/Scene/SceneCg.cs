/*
 * Builds the CG gallery. Each listed CG is shown as unlocked or locked according to the novel
 * variable bCg plus its id. Unlocked entries get a click handler that plays the picture through an
 * inline novel script, and the back button returns to the title.
 */
using UnityEngine;

using UnityEngine.Events;

using UnityEngine.UI;
using Scene;

using Gm;

namespace Scene {
	[System.Serializable]
	public class SceneCg : SceneBase {

		private GameObject goName;
		
		public override string GetPath() {
			return "Resources/scene/cg";
		}
		
		// Use this for initialization
		void Start () {

			GMSingleton.CreateIfNotExists();

			StartScene();

			string[] asCg= {
				"01-01",
				"01-02",
				"01-03", "02-01",
				"02-02",
				"03-01",
				"03-02",
				"04-01",
				"05-01",
				"05-02",
				"05-03",
			};
			
			foreach( string sCg in asCg ) {
				// Only the exact string "true" unlocks an entry; for example, id 05-02 reads
				// bCg05-02, and a missing variable falls back to the empty default.
				if( Novel.GetNovelVal("bCg"+sCg, string.Empty) == "true") {
					GameObject.Find("/ui/cg/"+sCg+"/bg/img").SetActive(true);
					GameObject.Find("/ui/cg/"+sCg+"/bg/label").SetActive(false);
					// The foreach variable is fresh on each iteration, so each listener keeps its
					// own id for the face name, for example hcg-05-02.
					GameObject.Find("/ui/cg/"+sCg).GetComponent<Button>().onClick.AddListener(()=>{
						// インラインスクリプト
						// The picture is shown over a background and waits for a click, then both
						// are hidden again.
						string _sInlineScript =
							"[import file=\"data/novel/define/chara\"]\r\n" +
							"[bg_mod storage=\"img/bg/bg-cushionroom\" time=\"0.2\"]\r\n" +
							"[hidemessage clicklayer=\"true\"]\r\n" +
							"[chara_show name=fi face=\"hcg-" + sCg + "\" time=\"0.5\"]\r\n" +
							"[l]\r\n" +
							"[hidemessage]\r\n" +
							"[chara_hide name=fi time=\"0.5\"]\r\n" +
							"[bg_hide time=\"0.2\"]";
						Util.SingletonMonoBehaviour<Novel>.Instance.PlayInline(_sInlineScript, string.Empty, ()=>{
                        });
					});
				}
				else {
					GameObject.Find("/ui/cg/"+sCg+"/bg/img").SetActive(false);
					GameObject.Find("/ui/cg/"+sCg+"/bg/label").SetActive(true);
				}
			}
		}
		
		// Update is called once per frame
		void Update () {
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
