/*
 * Turns the gun to face the mouse cursor each frame, but only while its parent timeline runs
 * forward.
 */
using UnityEngine;
using Chronos;

public class GunController : MonoBehaviour
{
    public float rotationSpeed = 0.5f;
    private Camera _camera;
    TimelineChild time;


    void Start()
    {
        time = GetComponent<TimelineChild>();
        _camera = Camera.main;
    }

    void Update()
    {
        // Aiming freezes while the parent clock is paused or rewinding.
        if(time.parent.clock.localTimeScale > 0)
        {
            Vector2 target = _camera.ScreenToWorldPoint(Input.mousePosition);

            // This vector points from the cursor to the gun, so adding 180° below turns the gun to
            // face the cursor.
            Vector2 direction = (Vector2)transform.position - target;


            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle + 180));
        }
       
    }
}
