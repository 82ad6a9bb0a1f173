// Stand-in for Unity's UI, events and event system (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): nothing is drawn; the player reads these components to show the
// screen and clicks a Button through Host.Click.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> aCall = new List<UnityAction>();
        public void AddListener(UnityAction call) { aCall.Add(call); }
        public void Invoke() { foreach (UnityAction call in aCall.ToArray()) call(); }
    }
}

namespace UnityEngine.EventSystems
{
    // While it is off, clicks are dropped.
    public class EventSystem : MonoBehaviour {}
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic {}

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Scrollbar : MonoBehaviour
    {
        public float value { get; set; }
    }
}
