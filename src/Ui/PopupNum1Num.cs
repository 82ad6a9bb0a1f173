/*
 * Exposes IsFinish, which turns true once OnAnimationFinish is called; nothing here resets it, so
 * callers can poll it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ui
{
    /// <summary>
    /// Popup.
    /// </summary>
    public class PopupNum1Num : MonoBehaviour
    {
        public bool IsFinish;

        // -----------------------------------
        public void OnAnimationFinish()
        {
            IsFinish = true;
        }
    }
}
