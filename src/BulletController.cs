/*
 * Resolves what a projectile's bullet does when it overlaps another collider, using Chronos
 * timelines so each effect can be undone by rewinding. Pickups are ignored. Any other hit except
 * cameras and projectiles hides and stops the bullet, and stage hits also spawn an impact effect.
 * Grenades are detonated, and characters are pushed and made to bleed. Each effect is registered
 * through Timeline.Do with a matching undo, so rewinding past the hit restores the bullet and
 * removes the impact. Update notes when the bullet's time has run backwards. When time runs
 * forward again, it either destroys the whole projectile or restores the cached velocity.
 */
using UnityEngine;
using System;
using Chronos;
using Random = UnityEngine.Random;

public class BulletController : MonoBehaviour
{
    public ProjectileController projectileController;
    public LineRenderer line;

    [Header("Debug Only")]
    public Vector3 cachedVelocity;
    public float bulletForce;

    public AudioClip stageHit;
    public AudioClip characterHit;
    private float maxVolume = 0.1f;
    Timeline time;
    float trailDelay;

    bool hasBeenRewound;

    void Awake()
    {
		time = GetComponent<Timeline>();
        trailDelay = GetComponentInParent<ProjectileController>().trailDelay;
	}

	void OnTriggerEnter2D(Collider2D other)
    {
        // Pickups get no effect at all: no hiding, no force and no grenade check.
        if (other.CompareTag("Pickup")) return;

        if (!other.CompareTag("Camera") && !other.CompareTag("Projectile"))
        {
            // The trail is told what it struck before the bullet is hidden.
            line.GetComponent<TrailController>().hitObject = other;

            if (!other.CompareTag("Character"))
            {
                // The effect is created inside Do, so the undo below destroys this exact instance
                // when time rewinds past the hit.
                time.Do(true, () =>
                {
                    // The effect faces against the bullet's travel: velocity (1,0) gives
                    // atan2(-0,-1) = 180°, pointing back toward where the bullet came from.
                    Quaternion normalRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Atan2(-time.rigidbody2D.velocity.y, -time.rigidbody2D.velocity.x) * Mathf.Rad2Deg));
                    GameObject bulletImpactInstance = Instantiate(GameManager.manager.bulletImpactPrefab, transform.position, normalRotation);
                    bulletImpactInstance.transform.SetParent(transform, true);

                    Timeline impactTime = bulletImpactInstance.GetComponent<Timeline>();
                    // The impact shares the bullet's clock key, so it slows or rewinds together
                    // with the bullet.
                    impactTime.globalClockKey = time.globalClockKey;

                    impactTime.particleSystem.Play();

                    AudioSource impactAudioSource = bulletImpactInstance.GetComponent<AudioSource>();
                    impactAudioSource.pitch = 1;
                    impactAudioSource.PlayOneShot(stageHit);
                    // The forward action is empty; the undo plays the clip backwards from 0.01s
                    // before its end, so rewinding past the sound's end replays it in reverse.
                    impactTime.Plan(stageHit.length, true, () =>
                    {

                    }, () =>
                    {
                        impactAudioSource.clip = stageHit;
                        impactAudioSource.pitch = -1;
                        impactAudioSource.time = stageHit.length - 0.01f;
                        impactAudioSource.Play();
                    });
                    return bulletImpactInstance;
                }, (bulletImpactInstance) =>
                {
                    Destroy(bulletImpactInstance);
                });
            }

            // This also runs for characters, so a bullet that hits a player is hidden too.
            WaitForTrailAndHide();
        }

        if (other.gameObject.CompareTag("Grenade"))
            other.GetComponent<GrenadeController>().Explode();

        // bullet does damage
        if (other.CompareTag("Character"))
        {
            // The impulse follows the cached velocity, and it is flipped while the bullet's clock
            // runs backwards. For example, cachedVelocity (0,5) with bulletForce 3 gives (0,3), or
            // (0,-3) in reverse.
            Vector2 bulletHitForce = cachedVelocity.normalized * bulletForce;
            if (time.timeScale < 0)
            {
               
                bulletHitForce = cachedVelocity.normalized * -bulletForce;
            }
            
		    other.GetComponent<Timeline>().rigidbody2D.AddForce(bulletHitForce, ForceMode2D.Impulse);
            // A target whose own time is reversed gets InverseBleed with the projectile's clock
            // and dimension and returns early, skipping the normal Bleed.
            if (other.GetComponent<Timeline>().timeScale < 0)
            {
                other.GetComponent<PlayerController>().InverseBleed(bulletHitForce, projectileController.clockKey, projectileController.timeDimension, -1);
                return;
            }
            other.GetComponent<PlayerController>().Bleed(bulletHitForce, -1);
        }
	}

    public void WaitForTrailAndHide()
    {
		// The undo makes the bullet visible and collidable again once time rewinds past the hit.
		time.Do(true, () =>
		{
			// Stop bullet from moving
			time.rigidbody2D.velocity = Vector2.zero;

            // Hide bullet immediately
            GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
            GetComponent<Collider2D>().enabled = false;
        }, () => 
        {
            GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            GetComponent<Collider2D>().enabled = true;
        });
    }

    void OnEnable()
    {
        // Subscribing only while enabled means a disabled or destroyed bullet stops receiving
        // callbacks.
        Application.onBeforeRender += UpdateRoute;
    }

    void OnDisable()
    {
        Application.onBeforeRender -= UpdateRoute;
    }

    public void UpdateRoute()
    {
        // Point 0 of the line is pinned to the bullet just before each frame is drawn.
        line.SetPosition(0, transform.position);
    }

    void Update()
    {
        if(time.timeScale < 0)
        {
            // Once set, this flag is never cleared.
            hasBeenRewound = true;
        }
        if(hasBeenRewound && time.timeScale > 0)
        {
            // A still-disabled collider means the hide action is in effect, so the whole
            // projectile (the parent) is removed. Otherwise the bullet resumes its cached
            // velocity.
            if (!GetComponent<Collider2D>().enabled)
            {
                Destroy(transform.parent.gameObject);
                return;
            }
            time.rigidbody2D.velocity = cachedVelocity;
        }
    }
}
