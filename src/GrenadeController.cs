/*
 * A fused grenade whose explosion can be undone by rewinding. Init ties it to the thrower's clock
 * and subscribes to that thrower's ResetTimeline event. Update burns the fuse on the grenade's
 * timeline and calls Explode once. Explode runs through Timeline.Do: going forward it pushes
 * nearby bodies away, plays effects and sound, hides and freezes the grenade, and spawns fragment
 * projectiles. Its undo pulls the bodies back, shows the grenade again and destroys the fragments.
 * ResetTimeline moves the grenade onto the World clock and starts a countdown that finally
 * destroys it.
 */
using UnityEngine;
using Chronos;

public class GrenadeController : MonoBehaviour
{
	public float fuseTime = 2f;
	public int projectileCount = 5;
	public int explosionRadius = 2;
	public float explosionForce = 100;
	public GameObject projectilePrefab;

	[Header("Debug Only")]
	public bool hasBeenReset;
    public bool hasBeenRewound;
    [HideInInspector]
    public PlayerController user;
    Timeline time;
    float timer;
    bool hasExploded;

    float destroyObjectTimer;


    void Awake()
	{
		time = GetComponent<Timeline>();
		timer = fuseTime;
        // This countdown only runs after a reset, e.g. with a fuse of 2 the grenade is removed 5
        // seconds after reset.
        destroyObjectTimer = fuseTime + 3;
	}

    public void Init(PlayerController user)
    {
        this.user = user;
        // Init must run before the grenade depends on its clock, because the clock key comes from
        // the thrower.
        time.globalClockKey = user.GetComponent<Timeline>().globalClockKey;

        TimeObjectManager.StartListening("ResetTimeline", ResetTimeline, user.timeDimension);
    }

    public void ResetTimeline()
    {
        // Unsubscribing first ensures the handler runs only once per grenade.
        TimeObjectManager.StopListening("ResetTimeline", ResetTimeline, user.timeDimension);
        
		time.Reset();
        time.ReleaseFromAll();
        hasBeenReset = true;
		time.globalClockKey = "World";
        // If fuse time remains, the grenade may explode again later on the World clock.
        if(timer > 0)
            hasExploded = false;
    }

	public void Explode()
	{
		time.Do(true, () =>
		{
            hasExploded = true;
            ExplosionRadiusCheck(false);


            time.particleSystem.playbackSpeed = 7;
            time.particleSystem.Play();
            
            GetComponent<SpriteRenderer>().enabled = false;

            GetComponent<Rigidbody2D>().simulated = false;

            float randomPitch = UnityEngine.Random.Range(1.0f, 1.5f);
            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.pitch = randomPitch;
            audioSource.PlayOneShot(user.grenade.weaponSound);
            // Reverse audio is only scheduled while the grenade is still on a player's clock, not
            // after a reset onto World.
            if (time.globalClockKey != "World")
            {
                
                time.Plan(user.grenade.weaponSound.length, true, () =>
                {

                }, () =>
                {
                    audioSource.clip = user.grenade.weaponSound;
                    audioSource.pitch = -randomPitch;
                    audioSource.time = user.grenade.weaponSound.length - 0.01f;
                    audioSource.Play();
                });
            }

            GameObject[] projectileInstances = new GameObject[projectileCount];
            for (int i = 0; i < projectileCount; i++)
            {
                Vector2 randCircle = UnityEngine.Random.insideUnitCircle.normalized;
                GameObject projectileInstance = Instantiate(projectilePrefab, gameObject.transform.position, Quaternion.identity);
                projectileInstance.transform.SetParent(transform);
                ProjectileController projectileController = projectileInstance.GetComponent<ProjectileController>();

                // Fragments ignore the grenade's own collider, so they don't collide with it as
                // they spawn.
                Physics2D.IgnoreCollision(GetComponent<Collider2D>(), projectileController.bullet.GetComponent<Collider2D>(), true);
                Physics2D.IgnoreCollision(GetComponent<Collider2D>(), projectileController.trail.GetComponent<Collider2D>(), true);

                projectileController.Init(gameObject, gameObject.transform.position, randCircle.normalized, user.timeDimension, user.grenade, true);
                projectileInstances[i] = projectileInstance;
            }
            // The returned array becomes the undo's argument.
            return projectileInstances;
		}, (projectileInstances) =>
		{
            ExplosionRadiusCheck(true);
            GetComponent<Rigidbody2D>().simulated = true;
           
            GetComponent<SpriteRenderer>().enabled = true;

            if (projectileInstances == null)
                return;

            for (int i = 0; i < projectileCount; i++)
            {
                // Fragments that are already destroyed test false and are skipped.
                if(projectileInstances[i])
                    Destroy(projectileInstances[i]);
            }
		});
	}

    public void ExplosionRadiusCheck(bool isInversed)
    {
        Collider2D[] overlapingObjects = Physics2D.OverlapCircleAll(transform.position, explosionRadius);
        foreach (Collider2D obj in overlapingObjects)
        {
            Rigidbody2D rb = obj.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // When pulling back, the thrower is left where it is.
                if (isInversed && rb.gameObject == user.gameObject)
                    continue;
                if (rb.CompareTag("Stage"))
                    continue;
                if (rb == GetComponent<Rigidbody2D>())
                    continue;

                
                Vector2 direction = (Vector2)rb.transform.position - (Vector2)transform.position;
                float distance = direction.magnitude;

                // Any Stage-tagged collider along the ray blocks the impulse for that body.
                RaycastHit2D[] raycasts = Physics2D.RaycastAll(transform.position, direction, distance);

                bool isOccluded = false;
                for (int i = 0; i < raycasts.Length; i++)
                {
                    if (raycasts[i].collider.CompareTag("Stage"))
                    {
                        isOccluded = true;
                        break;
                    }
                }

                if (isOccluded)
                    continue;
                
                // The direction is not normalized, so the magnitude is distance × (1 -
                // distance/radius) × force. With radius 2, distance 1 and force 100, that gives 1
                // × 0.5 × 100 = 50, and at the edge it gives 0.
                rb.AddForce(direction * (isInversed ? -explosionForce : explosionForce) * Mathf.Lerp(1, 0, distance / explosionRadius), ForceMode2D.Impulse);
                
                // Characters bleed on both the forward call and the undo call.
                if (rb.CompareTag("Character"))
                    rb.GetComponent<PlayerController>().Bleed(direction, -2);
            }
        }
    }

    void Update()
	{
        // The fuse burns on the grenade's own timeline delta, so it follows that clock's speed.
        timer -= time.deltaTime;
        if(timer <= 0 && !hasExploded)
		{
			Explode();
		}

        if(hasBeenReset)
        {
            // Unlike the fuse, the destroy countdown uses plain frame time.
            destroyObjectTimer -= Time.deltaTime;
            if(destroyObjectTimer <= 0)
            {
                Destroy(gameObject);
            }
        }

	}
}
