/*
 * Flips a title about its X axis. It turns from 0 to 90 degrees, swaps the text between white and
 * black at 90, turns back to 0, then holds for pauseTimeDuration seconds before the next flip.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleTextFlipper : MonoBehaviour
{
    public RectTransform rectTransform;
    public Text text;

    public float rotateSpeed;

    float pauseTimeDuration = 1;
    float pauseTimer;
    bool isPauseTimer;

    float adjustedRotateSpeed;

    bool reverseRotate;

    private void Awake()
    {
        pauseTimer = pauseTimeDuration;
    }

    private void Update()
    {
        // Speed grows with the angle, from rotateSpeed at 0 to 1.5 times it at 90. With
        // rotateSpeed 2, a frame at 45 degrees turns 2.5 degrees. Turning is per frame, not per
        // second.
        adjustedRotateSpeed = Mathf.Lerp(rotateSpeed, rotateSpeed * 1.5f , rectTransform.rotation.eulerAngles.x / 90);

        if (rectTransform.rotation.eulerAngles.x <= 90 && rectTransform.rotation.eulerAngles.x >= 0 && !reverseRotate)
        {
            rectTransform.Rotate(new Vector3(adjustedRotateSpeed, 0, 0));

            // A turn past 90 reads as under 90, turned 180 about Y and Z.
            if(rectTransform.rotation.eulerAngles.x >= 90 || rectTransform.rotation.eulerAngles.y > 90)
            {
                if(text.color != Color.white)
                {
                    text.color = Color.white;
                }
                else
                {
                    text.color = Color.black;
                }

                reverseRotate = true;
                // Snapping to exactly 90 removes overshoot, and because reverseRotate is now set,
                // the block below starts turning back in this same frame.
                rectTransform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
            }
        }
   
        if(rectTransform.rotation.eulerAngles.x <= 90 && rectTransform.rotation.eulerAngles.x >= 0 && reverseRotate)
        {
            rectTransform.Rotate(new Vector3(-adjustedRotateSpeed, 0, 0));

            // A turn past 0 wraps the angle to just under 360.
            if (rectTransform.rotation.eulerAngles.x <= .1f || rectTransform.rotation.eulerAngles.x > 90)
            {
                isPauseTimer = true;
            }
        }

        if(isPauseTimer)
        {
            pauseTimer -= Time.deltaTime;

            if(pauseTimer <= 0)
            {
                isPauseTimer = false;
                pauseTimer = pauseTimeDuration;

                // Resetting to exactly zero clears any leftover angle before the next flip.
                rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
                reverseRotate = false;
            }
            
        }
    }
}
