/*
 * Resets this object's Timeline, or its TimelineChild when it has no Timeline, whenever
 * ResetTimeline fires for its time dimension.
 */
using UnityEngine;
using Chronos;

public class TimelineObject : MonoBehaviour
{
    public int timeDimension;

    Timeline time;
    TimelineChild timeChild;

    private void Start()
    {
        time = GetComponent<Timeline>();

        if(time == null)
        {
            timeChild = GetComponent<TimelineChild>();
        }

        // Registered in Start, so timeDimension must be set before the first frame, and one of the
        // two components must exist.
        TimeObjectManager.StartListening("ResetTimeline", ResetTimeLine, timeDimension);
    }

    public void ResetTimeLine()
    {
        Debug.Log(gameObject.name + " time Reset");
        if (time)
        {
            time.Reset();
        }
        else
        {
            timeChild.Reset();
        }
    }
}
