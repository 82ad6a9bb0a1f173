/*
 * A plain holder for one touch or pointer gesture: screen position, position and time deltas, drag
 * distance, touch id, and down, up and drag flags. It computes none of these itself.
 */
using UnityEngine;

namespace Util
{
// ------------------------------------
public class GestureInfo
{
    public Vector3  ScreenPosition { get; set; }
    public Vector3  DeltaPosition { get; set; }
    public double   DeltaTime { get; set; }
    public Vector3  DragDistance { get; set; }
    public int      TouchId { get; set; }

    public bool     IsDown { get; set; }
    public bool     IsUp { get; set; }
    public bool     IsDrag { get; set; }
}
}
