/*
 * A list row with text, desc and type labels, an id and index stored for its owner, and an
 * optional flower decoration. Start caches the label and CanvasGroup, and only if a "flower" child
 * exists starts the endless sway loop. OnClick pulses that same child when present and then calls
 * cb. Each label property finds its child when its cached field is still null, so rows can be
 * filled before Start runs. SetTouchAction fades the row through the CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Ui
{
    /// <summary>
    /// ListViewItem.
    /// </summary>
    public class ListViewItem : MonoBehaviour
    {
        /// <summary>
        /// id and index are only stored here; nothing in this class reads them.
        /// </summary>
        public string    id { get; set; }
        public int       index { get; set; }
        /// <summary>
        /// The owner assigns cb directly; when it is null a click only animates.
        /// </summary>
        public Util.Delegate.NoArg cb;

        Text     oText;
        Text     oDesc;
        Text     oType;
        CanvasGroup oCG;
        DG.Tweening.Sequence oSequence;

        // -----------------------------------
        void Start ()
        {
            oText    = this.gameObject.transform.Find("text").GetComponent<Text>();
            oCG      = this.gameObject.GetComponent<CanvasGroup>();

            // Rows without a "flower" child get no sway, and oSequence stays null.
            if(this.gameObject.transform.Find("flower") != null) {
                oSequence = DG.Tweening.DOTween.Sequence();
                oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,+10), 0.3f) );
                oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,-10), 0.6f) );
                oSequence.Append( this.gameObject.transform.Find("flower/image-flower").transform.DORotate(new Vector3(0,0,  0), 0.3f) );
                oSequence.AppendInterval(3);
                // Each loop is 1.2 seconds of rotation plus a 3 second pause, repeated forever.
                oSequence.SetLoops(-1);
                oSequence.Play();
            }
        }
        // -----------------------------------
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
        public string desc
        {
            // The lookup runs only on first use, so a row lacking a "desc" or "type" child fails
            // only when that property is touched.
            get
            {
                // Start is not called
                if(oDesc == null) oDesc = this.gameObject.transform.Find("desc").GetComponent<Text>();

                return oDesc.text;
            }
            set
            {
                // Start is not called
                if(oDesc == null) oDesc = this.gameObject.transform.Find("desc").GetComponent<Text>();

                oDesc.text = value;
            }
        }
        public string type
        {
            get
            {
                // Start is not called
                if(oType == null) oType = this.gameObject.transform.Find("type").GetComponent<Text>();

                return oType.text;
            }
            set
            {
                // Start is not called
                if(oType == null) oType = this.gameObject.transform.Find("type").GetComponent<Text>();

                oType.text = value;
            }
        }

        // -----------------------------------
        void Update ()
        {
            
        }
        // -----------------------------------
        // clicked event
        public void OnClick()
        {
            // The same "flower" check as Start, so undecorated rows skip the pulse but still reach
            // cb.
            if(this.gameObject.transform.Find("flower") != null) {
                // play animation
                var soundAnim = DG.Tweening.DOTween.Sequence();
                soundAnim.Append( this.gameObject.transform.Find("flower/image-flower").transform.DOScale(1.2f, 0.2f) );
                soundAnim.Append( this.gameObject.transform.Find("flower/image-flower").transform.DOScale(1.0f, 0.4f) );
                soundAnim.Play();
            }

            // pass events to parent
            if(cb != null) cb.Invoke();
        }

        public void SetTouchAction(bool b)
        {
            float goalAlpha = b ? 1.0f : 0.4f;
            float intervalTime = 0.3f;

            // Needs oCG from Start. b true gives alpha 1.0 and false gives 0.4, over 0.3 seconds.
            oCG.DOFade(goalAlpha, intervalTime);
        }
    }
}
