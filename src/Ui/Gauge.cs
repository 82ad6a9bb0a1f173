/*
 * A horizontal bar of five stacked segments, front01 to front05, each holding a ratio of the
 * "back" child's width. Awake must run before any setter. SetStackValue stores one ratio and
 * retweens every segment to the running total, so each segment ends where the sum so far ends.
 * SetValue and SetColor act on segment 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Ui
{
/// <summary>
/// Gauge.
/// </summary>
public class Gauge : MonoBehaviour
{
	public class 	Front
	{
		public Image		oImage;
    	public RectTransform 	oRTF;
		public float			fRatio;
	}

    /// <summary>
    /// Index i holds the child named front0{i+1}, so index 0 is front01.
    /// </summary>
    private Front[] 		aFront =new Front[5];
	private float			fWidth;
	private Text			oText;

	void Awake ()
    {
		for(int i=1; i<=5; i++) {

			aFront[i-1]			 =new Front();
        	aFront[i-1].oRTF     =transform.Find(string.Format("front0{0}",i)).gameObject.GetComponent<RectTransform>();
			aFront[i-1].fRatio	 =0;
			aFront[i-1].oImage	 =transform.Find(string.Format("front0{0}",i)).gameObject.GetComponent<Image>();
		}

		RectTransform oBackRT =transform.Find("back").gameObject.GetComponent<RectTransform>();
		// The width is read once, so later resizing of "back" is not reflected in segment widths.
		fWidth		  =oBackRT.rect.width;

		oText	  =transform.Find("text").gameObject.GetComponent<Text>();
	}

	public void SetText(string s)
	{
		oText.text =s;
	}
	public void SetTextColor(int red, int green, int blue)
	{
		oText.color =new Color(red/255.0f, green/255.0f, blue/255.0f);
	}

	public void SetValue(float ratio)
	{
		SetStackValue(0, ratio);
	}

	public void SetColor(int red, int green, int blue)
	{
		SetStackColor(0, red, green, blue);
	}

	public void SetStackValue(int i, float ratio)
	{
		// An index outside 0 to 4 is ignored without error.
		if(i<0 || i>4) return;

    	aFront[i].fRatio  =ratio;

		float sum =0;
		for(int ii=0; ii<5; ii++)
		{
			sum +=aFront[ii].fRatio;

    		// With width 200 and ratios 0.3 and 0.2, segment 0 tweens to 60 and segment 1 to 100.
    		// Lerp clamps sum to 1, so no segment exceeds fWidth.
    		float fW  =Mathf.Lerp(0, fWidth, sum);
			aFront[ii].oRTF.DOSizeDelta(new Vector2(fW, aFront[ii].oRTF.sizeDelta.y), 0.2f);
		}
	}

	public void SetStackColor(int i, int red, int green, int blue)
	{
		if(i<0 || i>4) return;

		aFront[i].oImage.color =new Color(red/255.0f, green/255.0f, blue/255.0f);
	}
}
}
