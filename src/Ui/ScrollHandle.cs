/*
 * Lets the mouse wheel drive the Scrollbar on this same GameObject. Every frame with wheel input
 * nudges its value up or down.
 */
using UnityEngine;

namespace Ui
{
    /// <summary>
    /// Scroll handle.
    /// </summary>
    public class ScrollHandle : MonoBehaviour
    {
        // ---------------
        void changeScrollBarValue(GameObject work, bool isUp)
        {
            if (work) {
                float v = work.GetComponent<UnityEngine.UI.Scrollbar>().value;
                // Only the sign of the wheel axis matters: any frame with movement shifts value by
                // exactly 0.02.
                if (isUp){ v += 0.02f; }
                else       { v -= 0.02f; }
                work.GetComponent<UnityEngine.UI.Scrollbar>().value = v;
            }
        }

        // ---------------
        void Update ()
        {
            float scroll = Input.GetAxis ("Mouse ScrollWheel");
            if (scroll > 0f) {
                changeScrollBarValue(this.gameObject, true);
            }
            else if (scroll < 0f) {
                changeScrollBarValue(this.gameObject, false);
            }
            else {
            }
        }
    };
}
