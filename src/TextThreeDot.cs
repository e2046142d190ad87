/*
 * Cycles the text through Message followed by zero to three dots, changing every 0.3 seconds by
 * having each Blink start the next.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TextThreeDot : MonoBehaviour
{
    public Text text;
    public string Message;

    private int step;

    private void OnEnable()
    {
        StartCoroutine(Blink());
    }

    IEnumerator Blink()
    {
        // Only the very first run waits zero; when the count wraps, step is still 4 here, so the
        // wait stays 0.3 s.
        yield return new WaitForSeconds(step == 0 ? 0f : 0.3f);
        if (step > 3)
            step = 0;
        text.text = Message;
        for (int i = 0; i < step; i++)
            text.text += ".";
        step++;
        StartCoroutine(Blink());
    }
}
