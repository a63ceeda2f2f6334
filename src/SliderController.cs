/*
 * Shows one player's rewind or reload progress, chosen by sliderType. SliderStart sets the top of
 * the range and fades the slider in. Update then follows the clock time or reload timer, and hides
 * the slider as soon as the player's rewinding or reloading flag is off. SliderStop records where
 * a rewind ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SliderController : MonoBehaviour
{
    public Slider slider; 
    public CanvasGroup canvasGroup;
    public SliderType sliderType;

    public enum SliderType
    {
        Rewind,
        Reload
    }

    [Header("Debug Only")]
    public int timeDimension;

    public void SliderStart()
    {
        if(sliderType == SliderType.Rewind)
        {
            // A rewind starts at the current clock time, so that becomes the top and the value
            // falls from it as the clock runs backward.
            slider.maxValue = TimeObjectManager.players[timeDimension].playerClock.time;
        }
        else if(sliderType == SliderType.Reload)
        {
            slider.maxValue = TimeObjectManager.players[timeDimension].playerController.weapon.weaponReloadSound.length;
        }

        SetSliderVisibility(true);
    }

    public void SliderStop()
    {
        if(sliderType == SliderType.Rewind)
        {
            // ResumeTimeline stores this same time as the player's rewind limit, so the next
            // rewind's slider bottoms out where that rewind will be stopped.
            slider.minValue = TimeObjectManager.players[timeDimension].playerClock.time;
        }
        
        SetSliderVisibility(false);
    }

    public void SetSliderVisibility(bool state)
    {
        if(state)
        {
            StartCoroutine(ShowSlider());
        }
        else
        {
            StopAllCoroutines();
            canvasGroup.alpha = 0;
        }
    }

    public IEnumerator ShowSlider()
    {
        // Starting from the current alpha continues a partial fade; from zero, 0.04 per frame
        // reaches full in 25 frames.
        for (float i = canvasGroup.alpha; i < 1f; i += 0.04f)
        {
            canvasGroup.alpha = i;

            yield return null;
        }

        canvasGroup.alpha = 1;
    }

    public void Update()
    {
        if(sliderType == SliderType.Rewind)
        {
            if (TimeObjectManager.players[timeDimension].isRewinding)
            {
                slider.value = TimeObjectManager.players[timeDimension].playerClock.time;
            }
            else
            {
                SetSliderVisibility(false);
            }
        }

        else if(sliderType == SliderType.Reload)
        {
            if (TimeObjectManager.players[timeDimension].isReloading)
            {
                slider.value = TimeObjectManager.players[timeDimension].playerController.reloadTimer;
            }
            else
            {
                SetSliderVisibility(false);
            }
        }
    }
}
