/*
 * Draws a shot's trail. Once ProjectileController sets followBullet, the object chases the bullet,
 * and just before rendering the line's second point is moved to it. Touching the collider stored
 * in hitObject deactivates the trail through its timeline, so a rewind past that moment brings it
 * back.
 */
using Chronos;
using UnityEngine;

public class TrailController : MonoBehaviour
{
    public ProjectileController projectileController;

    LineRenderer line;
    Timeline time;

    [HideInInspector]
    public Collider2D hitObject;
    [HideInInspector]
    public bool followBullet;

    bool isRewinding;
    private void Awake()
    {
        time = GetComponent<Timeline>();
        line = GetComponent<LineRenderer>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Until hitObject is set, no contact deactivates the trail; colliders tagged Camera are
        // ignored.
        if (hitObject == null) return;

        if (!other.CompareTag("Camera") && other == hitObject)
        {
            Deactivate();
        }
    }

    public void Deactivate()  //This is needed instead of a on destroy, because of rewind buggers up the mechanics.
    {
        // Chronos Do runs the first action now and records it; the second runs when the timeline
        // is rewound back over this moment.
        time.Do(false, () =>
        {
            time.rigidbody2D.velocity = new Vector2(0, 0);
            GetComponent<Collider2D>().enabled = false;
            GetComponent<LineRenderer>().enabled = false;
        },
        () =>
        {
            GetComponent<Collider2D>().enabled = true;
            GetComponent<LineRenderer>().enabled = true;
        });
    }


    public void Update()
    {
        if (followBullet)
        {
            // Moves at most launchForce units per second of its timeline's time toward the bullet.
            transform.position = Vector3.MoveTowards(transform.position, projectileController.bullet.transform.position, time.deltaTime * projectileController.weapon.launchForce);
        }
    }

    //Route debug
    private void OnEnable() //NOTES: Application.OnBeforeRender, these callbacks are hooked directly into the built-in rendering loop, independently of the scene's camera's
    {
        Application.onBeforeRender += UpdateRoute;
    }

    private void OnDisable()
    {
        // Unsubscribing keeps the static callback from reaching a disabled or destroyed trail.
        Application.onBeforeRender -= UpdateRoute;
    }

    public void UpdateRoute()
    {
        line.SetPosition(1, transform.position);
    }
}
