/*
 * Lets a rewound particle effect restart. Once its timeline has run backward and then forward
 * again outside a death rewind, the Timeline is released and removed, and the effect replays. The
 * object is destroyed when that replay stops.
 */
using Chronos;
using UnityEngine;

public class TimeParticleController : MonoBehaviour
{
    public bool hasBeenRewound;

    Timeline time;
    ParticleSystem pm;

    float timer;

    private void Awake()
    {
        time = GetComponent<Timeline>();

        pm = GetComponent<ParticleSystem>();
    }

    public void OnParticleSystemStopped()
    {
        if(hasBeenRewound)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (time.timeScale < 0)
        {
            hasBeenRewound = true;
        }

        if (hasBeenRewound && time.timeScale > 0)
        {
            if (TimeObjectManager.instance.isInDeathRewind)
                return;

            // A destroyed component reads as null from the next frame on, so this block runs only
            // once.
            if (time)
            {
                time.ReleaseFromAll();
                Destroy(time);

                GetComponent<ParticleSystem>().Play();
            }
        }
    }
}
