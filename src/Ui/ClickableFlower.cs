/*
 * A clickable flower button. On Start it caches its "text" label and CanvasGroup, then starts an
 * endless sway on "flower/image-flower". While Enable is true, each Clicked call plays a short
 * scale pulse on that image and then invokes OnClick. The text property finds its label on first
 * use, so it can be set before Start runs. SetTouchAction fades the whole group.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Ui
{
    public class ClickableFlower : MonoBehaviour
    {
        public Util.Delegate.NoArg OnClick { get; set; }

        Text     oText;
        CanvasGroup oCG;
        DG.Tweening.Sequence oSequence;

        public bool Enable { get; set; }

        void Start()
        {
            oText    = this.gameObject.transform.Find("text").GetComponent<Text>();
            oCG      = this.gameObject.GetComponent<CanvasGroup>();
            // ----------
            Enable = true;
            // One cycle rotates to +10 degrees, swings to -10 and returns to 0 over 1.2 seconds,
            // then waits 3 seconds; SetLoops(-1) repeats it with no end.
            oSequence = DG.Tweening.DOTween.Sequence();
            oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,+10), 0.3f) );
            oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,-10), 0.6f) );
            oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,  0), 0.3f) );
            oSequence.AppendInterval(3);
            oSequence.SetLoops(-1);
            oSequence.Play();
        }

        public string text
        {
            get
            {
                // Start is not called
                if(oText == null) oText = this.gameObject.transform.Find("text").GetComponent<Text>();

                return oText.text;
            }
            set
            {
                // Start is not called
                if(oText == null) oText = this.gameObject.transform.Find("text").GetComponent<Text>();

                oText.text = value;
            }
        }

        void Update()
        {
            
        }

        public void Clicked()
        {
            // With Enable false a click does nothing at all: no pulse and no OnClick call.
            if(Enable==false) { return; }

            // play animation
            var soundAnim = DG.Tweening.DOTween.Sequence();
            soundAnim.Append( this.gameObject.transform.Find("flower/image-flower").transform.DOScale(1.2f, 0.2f) );
            soundAnim.Append( this.gameObject.transform.Find("flower/image-flower").transform.DOScale(1.0f, 0.4f) );
            soundAnim.Play();

            // pass events to parent
            if(OnClick != null) OnClick.Invoke();
        }

        public void SetTouchAction(bool b)
        {
            float goalAlpha = b ? 1.0f : 0.4f;
            float intervalTime = 0.3f;

            // oCG is assigned only in Start, so this must be called after Start. b true fades to
            // full opacity and false to 0.4, over 0.3 seconds.
            oCG.DOFade(goalAlpha, intervalTime);
        }
    }
}
