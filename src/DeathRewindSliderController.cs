/*
 * Shows a countdown slider while a rewind runs. StartRewind sets the duration and fades the panel
 * in. Update then counts the timer down each frame, mirrors it in the slider and text, and hides
 * everything at zero. ShowGlobalTitle makes the title blink until a rewind starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chronos;

public class DeathRewindSliderController : MonoBehaviour
{
    public Slider slider;
    public CanvasGroup canvasGroup;
    public Text timerText;
    public Text titleText;

    private bool isRewinding;
    private bool isFlashingTitle;
    private float timer;

    public void ShowGlobalTitle()
    {
        isFlashingTitle = true;
    }

    public void StartRewind(float duration)
    {

        timer = duration;
        slider.value = timer;
        slider.maxValue = duration;
        isRewinding = true;
        SetSliderVisibility(true);
    }

    public void SetSliderVisibility(bool state)
    {
        if(state)
        {
            StartCoroutine(ShowSlider());
        }
        else
        {
            // Stopping coroutines cancels any fade-in still running before forcing the panel
            // invisible.
            StopAllCoroutines();
            canvasGroup.alpha = 0;
        }
    }

    public IEnumerator ShowSlider()
    {
        // The fade starts from the current alpha and steps 0.04 per frame, about 25 frames from
        // fully hidden.
        for (float i = canvasGroup.alpha; i < 1; i += 0.04f)
        {
            canvasGroup.alpha = i;
            yield return null;
        }

        canvasGroup.alpha = 1;
    }

    public void Update()
    {
        if (isRewinding)
        {
            isFlashingTitle = false;
            titleText.GetComponent<CanvasGroup>().alpha = 1;
            timer -= Time.deltaTime;
            slider.value = timer;
            // The value is rounded to two decimals, e.g. 1.2345 becomes "1.23s".
            timerText.text = (Mathf.Round(timer * 100) / 100) + "s";
            if (timer <= 0)
            {
                isRewinding = false;
                SetSliderVisibility(false);
                titleText.GetComponent<CanvasGroup>().alpha = 0;

            }
           
        }

        if(isFlashingTitle)
        {
            // The sine at 15 rad/s is mapped to 0..1 and rounded, so alpha snaps between 0 and 1
            // with a period of about 0.42s.
            titleText.GetComponent<CanvasGroup>().alpha = Mathf.Round(Mathf.Sin(Time.time * 15) * 0.5f + 0.5f);
        }

    }
}
