/*
 * Runs an on-screen countdown: SetCounter stores the remaining time and starts a coroutine that
 * restarts itself each second, showing a number with a horn sound and animation, then "GO!" and
 * the finish event, then hiding the object through its Visibility component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{

    public Text counterText;

    [HideInInspector]
    public int _tTime=-1;//remaining time

    /// <summary>
    /// The first tick runs on the given runner with no delay; every later tick is started on this
    /// component with the default one-second delay.
    /// </summary>
    public void SetCounter(int seconds, MonoBehaviour runner)
    {
        _tTime = seconds;
        runner.StartCoroutine(UpdateText(0));
    }

    public UnityEvent counterFinish;

    public Animator animator;
    public AudioSource horn;
    private IEnumerator UpdateText(float delay=1)
    {
        yield return new WaitForSeconds(delay);
        _tTime--;

        // For seconds = 4 the ticks show 2, 1, then "GO!", then hide, because the -1 set at "GO!"
        // is decremented to -2.
        if (_tTime <= 0) {
            GetComponent<Visibility>().Open(false);
        } else if (_tTime <= 1)
        {
            counterText.text = "GO!";

            if (animator != null)
            {
                animator.Play("Boing");
            }
            
            _tTime = -1;
            if (counterFinish != null)
            {
                counterFinish.Invoke();
            }

            StartCoroutine(UpdateText());
        }
        else
        {
            counterText.text = (_tTime-1).ToString();

            horn.volume = SoundManager.CurrentSoundVolume;
            horn.Play();
            if (animator != null)
            {
                animator.Play("Boing");
            }

            StartCoroutine(UpdateText());
        }
    }
}
