/*
 * Fires one shot made of a bullet and a trail that both run on the shooter's clock, so rewinding
 * that player rewinds the shot. Init must run after Awake. It binds both timelines to the
 * shooter's clock key and registers their reset hooks in the shooter's time dimension. It plays
 * the shot sound and plans a reversed replay for rewinds, stops the pieces colliding with the
 * shooter or each other, and starts LaunchProjectile. That coroutine sets the bullet moving and,
 * after trailDelay, lets the trail chase it.
 */
using Chronos;
using System.Collections;
using UnityEngine;

public class ProjectileController : MonoBehaviour
{
    public GameObject bullet;
    public GameObject trail;
    public Weapon weapon;

    [HideInInspector]
    public GameObject user;
    private Rigidbody2D rb;
    private Timeline bulletTimeLine;
    private Timeline trailTimeLine;
    public float trailDelay = 0.1f;

    [Header("Debug")]
    public int timeDimension;
    public string clockKey;

    public void Awake()
    {
        trailTimeLine = trail.GetComponent<Timeline>();
        bulletTimeLine = bullet.GetComponent<Timeline>();
        rb = GetComponent<Rigidbody2D>();
    }

    public void Init(GameObject user, Vector3 bulletSpawnPosition, Vector3 direction, int timeDimension, Weapon weapon, bool mute = false)
    {
        this.user = user;
        this.weapon = weapon;
        this.timeDimension = timeDimension;
        Timeline userTimeline = user.GetComponent<Timeline>();
        clockKey = userTimeline.globalClockKey;

        // Setup timelines
        bulletTimeLine.globalClockKey = clockKey;
        TimeObjectManager.StartListening("ResetTimeline", (() =>
        {
            // A destroyed Timeline compares equal to null, so a reset fired after the bullet is
            // gone is skipped.
            if (bulletTimeLine)
            {
                bulletTimeLine.Reset();
            }
            
        }), timeDimension);

        trailTimeLine.globalClockKey = clockKey;
        TimeObjectManager.StartListening("ResetTimeline", (() =>
        {
            if (trailTimeLine)
            {
                trailTimeLine.Reset();
            }
            
        }), timeDimension);

        //Setup effects
        if (!mute)
        {
            var audioSource = bullet.GetComponent<AudioSource>();
            var randomPitch = Random.Range(1f, 1.5f);
            audioSource.pitch = randomPitch;
            audioSource.PlayOneShot(weapon.weaponSound);

            // Plans an occurrence on the shooter's timeline one clip length after the shot. Going
            // forward it does nothing. When a rewind passes back over it, the clip plays from 0.01
            // s before its end at the negated pitch, so the shot sounds backwards as time returns
            // to it.
            userTimeline.Plan(weapon.weaponSound.length, true, () =>
            {
            }, () =>
            {
                if(bullet)
                {
                    audioSource.clip = weapon.weaponSound;
                    audioSource.pitch = -randomPitch;
                    audioSource.time = weapon.weaponSound.length - 0.01f;
                    audioSource.Play();
                }
                
            });
        }

        
        // Ignore collision
        Physics2D.IgnoreCollision(user.GetComponent<Collider2D>(), bullet.GetComponent<Collider2D>());
        Physics2D.IgnoreCollision(user.GetComponent<Collider2D>(), trail.GetComponent<Collider2D>());
        Physics2D.IgnoreCollision(bullet.GetComponent<Collider2D>(), trail.GetComponent<Collider2D>());

        StartCoroutine(LaunchProjectile(bulletSpawnPosition, direction));
    }

    public IEnumerator LaunchProjectile(Vector3 bulletSpawnPosition, Vector3 direction)
    {
        bulletTimeLine.rigidbody2D.velocity = direction * weapon.launchForce;
        bullet.GetComponent<BulletController>().cachedVelocity = bulletTimeLine.rigidbody2D.velocity;
        bullet.GetComponent<BulletController>().bulletForce = weapon.hitForce;

        // Waiting on the bullet's timeline makes this delay follow that clock's scale, including
        // pauses and rewinds.
        yield return bulletTimeLine.WaitForSeconds(trailDelay);
        trail.GetComponent<TrailController>().followBullet = true;
    }
}
