/*
 * Floating button: it bobs 10 units up and back down every two seconds while its Button is
 * enabled, and pauses otherwise. SetTouchAction switches the button on or off and fades it between
 * full alpha and 0.4 alpha.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

//このクラスはモードスイッチに関わらず通常の処理を行います。
//空中に浮くボタンのクラス
namespace Ui {
	public class ButtonFlower : MonoBehaviour {
		
		/// <summary>
		/// Looks up the Text child on first use, so the label can be read or set before Start runs.
		/// </summary>
		public string text {
			get {
				if( oText == null ) {
					oText = gameObject.transform.Find("Text").GetComponent<Text>();
				}
				return oText.text;
			}
			set {
				if( oText == null ) {
					oText = gameObject.transform.Find("Text").GetComponent<Text>();
				}
				oText.text = value;
			}
		}

		private Text oText;
		private Button oButton;
		private CanvasGroup oCG;
		private Sequence oSequence;
		// Use this for initialization
		void Start () {
			oText = gameObject.transform.Find("Text").GetComponent<Text>();
			oCG = gameObject.GetComponent<CanvasGroup>();
			oButton = gameObject.GetComponent<Button>();
			oButton.onClick.AddListener(Clicked);
			// 上下にふわふわ浮く（Updateで再生と一時停止を切り替える）
			oSequence = DOTween.Sequence();
			// Both targets use the position at Start, so the motion stays relative to where the
			// button was placed.
			oSequence.Append( gameObject.transform.DOLocalMoveY( gameObject.transform.localPosition.y + 10, 1.0f ) );
			oSequence.Append( gameObject.transform.DOLocalMoveY( gameObject.transform.localPosition.y, 1.0f ) );
			oSequence.SetLoops(-1);
		}
		
		// Update is called once per frame
		void Update () {
			if(oButton.enabled) {
				oSequence.Play();
			}
			else {
				oSequence.Pause();
			}
		}
		
		void Clicked() {
		}
		
		public void SetTouchAction(bool b) {
			oButton.enabled = b;
			float fAlpha=b?1.0f:0.4f;
			float fDuration=0.3f;
			oCG.DOFade( fAlpha, fDuration );
		}

	}
}
