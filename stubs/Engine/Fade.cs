// Stand-in for the fade-canvas asset that the scenes hold on /FadeCanvas: nothing is drawn,
// cutoutRange says how much of the screen is covered (0 clear, 1 black).
using System;
using UnityEngine;

public class Fade : MonoBehaviour
{
    public float cutoutRange;

    float fFrom, fTo, fTime, fElapsed;
    Action cbDone;
    bool bRunning;

    // Covers the screen over time, then calls action.
    public void FadeIn(float time, Action action)
    {
        Begin(1, time, action);
    }

    // Uncovers the screen over time.
    public void FadeOut(float time)
    {
        Begin(0, time, null);
    }

    void Begin(float fGoal, float fSeconds, Action cb)
    {
        fFrom = cutoutRange;
        fTo = fGoal;
        fTime = fSeconds;
        fElapsed = 0;
        cbDone = cb;
        bRunning = true;
    }

    void Update()
    {
        if (!bRunning) return;
        fElapsed += Time.deltaTime;
        cutoutRange = Mathf.Lerp(fFrom, fTo, (fTime <= 0) ? 1 : fElapsed / fTime);
        if (fElapsed < fTime) return;
        bRunning = false;
        if (cbDone != null) cbDone();
    }
}
