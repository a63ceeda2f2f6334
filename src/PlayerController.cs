/*
 * Runs one player character: each frame it reads gamepad or keyboard and mouse input and turns it
 * into movement, crouching, diving, jumping, aiming, shooting, reloading and grenade throws, and
 * it also handles damage, death and revival. Most changes go through the Chronos Timeline, by Do
 * or Plan, which pairs each forward action with a backward action that runs when time rewinds past
 * it. For example, a fired projectile is destroyed again and its round is refunded. Health, lives,
 * ammo and grenade counts are never set directly after Awake but are passed through the player's
 * PlayerUIManager, which redraws its icons and returns the new value. The UI manager's Start reads
 * the counts that Awake sets, and ResetTimeline listeners registered per time dimension reset
 * clocks and remove blood.
 */
using System.Collections.Generic;
using UnityEngine;
using Chronos;

public class PlayerController : MonoBehaviour
{
    [Header("Attributes")]
    public new string name;
    public bool isController;
    /// <summary>
    /// Index into TimeObjectManager.players and the channel on which ResetTimeline listeners are
    /// registered.
    /// </summary>
    public int timeDimension;
    public int lives = 1;
    public int maxHealth = 5;
    public float movementSpeed = 1f;
    /// <summary>
    /// Multiplier on movementSpeed while crouched, e.g. 1 * 0.3 gives an x velocity of 0.3.
    /// </summary>
    public float crouchSpeedModifer = 0.3f;
    public float crawlSpeedModifer = 0.1f;
    /// <summary>
    /// Fraction of x velocity removed every FixedUpdate; 0.01 keeps 99% per physics step.
    /// </summary>
    public float horizontalDrag = 0.01f;
    /// <summary>
    /// Doubled in Start when wtfMode is on.
    /// </summary>
    public float diveTorque = 50f;
    public float jumpForce = 100f;
    public AudioClip hurtSound;
    public Weapon weapon;
    /// <summary>
    /// Its magazineSize is the starting grenade count and its throwForce the throw impulse.
    /// </summary>
    public Weapon grenade;

    [Header("Refs")]
    public GameObject gunPivot;
    public GameObject gun;
    public Transform bulletSpawnLocation;
    /// <summary>
    /// Its GroundColliderController.isTouchingStage reports foot contact, unlike isTouchingStage
    /// below, which covers any body contact.
    /// </summary>
    public Collider2D groundCollider;
    public Collider2D headCollider;

    [Header("Debug Only")]
    public bool isDead;
    public bool isReadyForNextRound;
    [Space(5)]
    public bool isTouchingStage;
    public bool isCrouched;
    /// <summary>
    /// Set when standing up from a crouch was blocked overhead; Update then retries every frame
    /// until the way is clear.
    /// </summary>
    public bool isCrouchBlocked;
    public bool isCrawling;
    public bool isCrawlingBlocked;
    [Space(5)]
    public int currentHealth;
    public int currentLives;
    public int currentGrenadeCount;
    public int currentWeaponMagazineCount;
    [Space(5)]
    public float lastShotTimestamp;
    /// <summary>
    /// Magazine count at the start of a reload, used to restore it if the reload's completion is
    /// rewound.
    /// </summary>
    public int magazineCountAtRewind;
    /// <summary>
    /// Counts down in Timeline deltaTime from the reload sound's length.
    /// </summary>
    public float reloadTimer;
    [Space(5)]
    public int inverseKillingBlowDamage;

    private Timeline time;
    private Rigidbody2D rb;
    private Camera _camera;
    private AudioSource audioSource;
    private TimeObjectManager timeManager;
    private List<GameObject> inverseBloodInstances;

    /// <summary>
    /// Each Stage or Character contact is added on collision enter and removed on exit.
    /// </summary>
    private List<GameObject> touchingStageColliders = new List<GameObject>();
    private bool isYAxisInUse;

    /// <summary>
    /// Initialises counters from the weapon and GameStarter settings. lastShotTimestamp starts at
    /// -shootDelay, so the shot cooldown check passes as soon as Time.time is above zero: with
    /// shootDelay 0.5 the gate is -0.5 &lt; Time.time - 0.5.
    /// </summary>
    void Awake()
    {
        #region Init

        // Health
        currentHealth = maxHealth;

        // Lives
        currentLives = GameStarter.manager.startingLives;

        // Magazine Count
        currentWeaponMagazineCount = weapon.magazineSize;

        // Grenade Count
        currentGrenadeCount = grenade.magazineSize;

        // Shoot Delay
        lastShotTimestamp = -weapon.shootDelay;

        // Camera
        _camera = Camera.main;

        // Components 
        time = GetComponent<Timeline>();
        rb = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();

        #endregion

        #region List Init

        inverseBloodInstances = new List<GameObject>();

        #endregion
    }

    void Start()
    {
        timeManager = TimeObjectManager.instance;

        #region Subscriptions

        // Instantaneous Timeline TimeObject clock reset
        TimeObjectManager.StartListening("ResetTimeline", delegate
        {
            time.Reset();
        }, timeDimension);

        // Instantaneous Gun Pivot Timeline TimeObject clock reset
        TimeObjectManager.StartListening("ResetTimeline", delegate
        {
            gunPivot.GetComponent<Timeline>().Reset();
        }, timeDimension);

        // Instantaneous Gun Timeline Child clock reset
        TimeObjectManager.StartListening("ResetTimeline", delegate
        {
            gun.GetComponent<TimelineChild>().Reset();
        }, timeDimension);

        #endregion

        #region Collider Setup

        // Keeps the body from colliding with its own gun, which gets physics on death, and with
        // its own foot sensor.
        Physics2D.IgnoreCollision(GetComponent<Collider2D>(), gun.GetComponent<Collider2D>());
        Physics2D.IgnoreCollision(GetComponent<Collider2D>(), groundCollider);

        #endregion

        if (GameManager.manager.wtfMode)
        {
            diveTorque *= 2;
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Other characters count as ground as well, so a player standing on another player can
        // still jump.
        if (other.gameObject.CompareTag("Stage") || other.gameObject.CompareTag("Character"))
        {
            touchingStageColliders.Add(other.gameObject);

            isTouchingStage = true;
        }
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Stage") || other.gameObject.CompareTag("Character"))
        {
            touchingStageColliders.Remove(other.gameObject);

            // The flag clears only when the last tracked contact has ended.
            if (touchingStageColliders.Count < 1)
            {
                isTouchingStage = false;
            }
        }
    }

    /// <summary>
    /// Plays the clip forward at a random pitch between 1 and 1.5. It then plans a backward-only
    /// action one clip length later: when the timeline rewinds through that point, the clip replays
    /// from its end at the same pitch negated, so it sounds reversed. _time lets a different
    /// Timeline own the planned event.
    /// </summary>
    public void PlayRewindableSound(AudioClip clip, Timeline _time = null)
    {
        var t = time;

        if (_time != null)
        {
            t = _time;
        }

        float randomPitch = Random.Range(1f, 1.5f);
        audioSource.pitch = randomPitch;
        audioSource.PlayOneShot(clip);

        t.Plan(clip.length, true, () => { }, () =>
        {
            audioSource.clip = clip;
            audioSource.pitch = -randomPitch;
            audioSource.time = clip.length - 0.01f;
            audioSource.Play();
        });
    }

    /// <summary>
    /// Applies damage at once, without a Timeline.Do, so rewinding does not undo it. The blood
    /// follows the shooter's clock and is destroyed by a ResetTimeline listener for this dimension.
    /// ModifyHealth may start a death as a side effect.
    /// </summary>
    public void InverseBleed(Vector2 force, string shooterClockKey, int shooterTimeDimension, int damage = -1)
    {
        if (isDead)
        {
            return;
        }

        PlayRewindableSound(hurtSound);

        currentHealth = TimeObjectManager.players[timeDimension].UI.ModifyHealth(damage, currentHealth);

        if (currentHealth <= 0)
        {
            inverseKillingBlowDamage = damage;
        }

        GameObject inverseBloodInstance = InstantiateBlood(force, shooterClockKey, shooterTimeDimension);
        TimeObjectManager.StartListening("ResetTimeline", delegate
        {
            Destroy(inverseBloodInstance);
        }, timeDimension);
    }

    /// <summary>
    /// The first Do lowers health and spawns blood, and the blood instance is handed to the
    /// backward action, which only destroys it. Health comes back on rewind only through the second
    /// Do: with damage -1, health goes from 5 to 4, and rewinding past the hit runs ModifyHealth(1)
    /// back to 5.
    /// </summary>
    public void Bleed(Vector2 force, int damage = -1)
    {
        if (isDead)
        {
            return;
        }

        time.Do(true, () =>
        {
            PlayRewindableSound(hurtSound);

            currentHealth = TimeObjectManager.players[timeDimension].UI.ModifyHealth(damage, currentHealth);

            return InstantiateBlood(force, time.globalClockKey, timeDimension);
        }, (GameObject bloodInstance) =>
        {
            Destroy(bloodInstance);
        });

        if (time.timeScale > 0f && GameManager.manager.healOnRewindedWounds)
        {
            time.Do(true, () => { }, () => { currentHealth = TimeObjectManager.players[timeDimension].UI.ModifyHealth(-damage, currentHealth); });
        }
    }

    public GameObject InstantiateBlood(Vector2 force, string clockKey, int timeDimension)
    {
        // Rotates the blood along the force, e.g. force (1, 1) gives atan2 45°.
        GameObject bloodInstance = Instantiate(GameManager.manager.bloodPrefab, transform.position, Quaternion.Euler(new Vector3(0, 0, Mathf.Atan2(force.y, force.x) * Mathf.Rad2Deg)));
        Timeline bloodInstanceTime = bloodInstance.GetComponent<Timeline>();

        // Set clock to shooter's clock
        bloodInstanceTime.globalClockKey = clockKey;

        // Awake particle system
        bloodInstanceTime.particleSystem.Play(true);

        TimeObjectManager.StartListening("ResetTimeline", delegate
        {
            // The blood may already have been destroyed, for example by Bleed's backward action,
            // so Unity's destroyed-object check guards it. Blood that has been rewound is kept.
            if (bloodInstance && !bloodInstance.GetComponent<TimeParticleController>().hasBeenRewound)
            {
                Destroy(bloodInstance);
            }
        }, timeDimension);

        return bloodInstance;
    }

    /// <summary>
    /// Sets x velocity directly and keeps y. The crouch speed takes priority over the crawl speed.
    /// A crawl on the ground uses crawlSpeedModifer (0.1 gives 0.1 at speed 1), an airborne dive
    /// keeps 90%, and wtfMode skips the crawl slowdown.
    /// </summary>
    public void HorizontalMove(int direction)
    {
        float movementModifier = movementSpeed;

        if (isCrouched)
        {
            movementModifier = movementSpeed * crouchSpeedModifer;
        }
        else if (isCrawling && !GameManager.manager.wtfMode)
        {
            if (isTouchingStage)
            {
                movementModifier = movementSpeed * crawlSpeedModifer;
            } 
            else
            {
                movementModifier = movementSpeed * 0.9f;
            }
        }

        time.rigidbody2D.velocity = new Vector2(direction * movementModifier, time.rigidbody2D.velocity.y);
    }

    public void ResetGunPosition()
    {
        gun.transform.localPosition = new Vector3(0, 0, 0);
        gunPivot.transform.localPosition = new Vector3(0, 0.1f, 0);
    }

    /// <summary>
    /// With state true, starts a dive. With false, tries to stand up from a crawl.
    /// </summary>
    public void Dive(bool state)
    {
        if (state)
        {
            if (isCrawling && !GameManager.manager.wtfMode)
            {
                return;
            }

            // Standing still with time running forward cancels the dive instead of starting one.
            if (time.rigidbody2D.velocity == Vector2.zero && time.timeScale > 0)
            {
                isCrawling = false;
                return;
            }

            time.Plan(0.15f, () =>
            {
                Crouch(false);
            });

            // Unlocking rotation also sets isCrawling, so crawl state follows the timeline;
            // rewinding restores the upright pose.
            time.Do(true, () =>
            {
                DisableRotationConstraints();
            }, () => 
            {
                ResetRotation();
            });

            // Hops at half jumpForce only when the feet are on the ground.
            if (groundCollider.GetComponent<GroundColliderController>().isTouchingStage)
            {
                time.rigidbody2D.AddForce(Vector2.up * jumpForce * 0.50f);
            }

            // Torque opposes the sign of x velocity: moving right gives -diveTorque, a clockwise
            // roll in Unity 2D.
            time.rigidbody2D.AddTorque(-Mathf.Sign(time.rigidbody2D.velocity.x) * diveTorque);
        }
        else
        {
            // DiveBlockTest sets isCrawlingBlocked when something is overhead, and Update keeps
            // retrying.
            if (isCrawling && DiveBlockTest())
            {
                // If the body touches something but the feet do not, the body is lifted 0.5 before
                // it is turned upright.
                if (!groundCollider.GetComponent<GroundColliderController>().isTouchingStage && isTouchingStage)
                {
                    transform.position += new Vector3(0, 0.50f);
                }

                // Mirror of the dive's Do: rewinding the stand-up returns to crawling.
                time.Do(true, () =>
                {
                    ResetRotation();
                }, () =>
                {
                    DisableRotationConstraints();
                });

                ResetGunPosition();
            }
        }
    }

    public bool DiveBlockTest()
    {
        if (isCrawling)
        { 
            // Casts in world up rather than transform.up, because the body may be rotated while
            // crawling. Only hits tagged Stage count, so hits on the player's own colliders are
            // ignored.
            RaycastHit2D[] raycastData = Physics2D.RaycastAll(transform.position, Vector2.up, 1.5f);

            foreach (RaycastHit2D obj in raycastData)
            { 
                if (obj.collider.CompareTag("Stage"))
                {
                    isCrawlingBlocked = true;
                    return false;
                }
            }
        }

        return true; 
    }

    public void DisableRotationConstraints()
    {
        // isCrawling is set here and in ResetRotation, so every crawl state change goes through
        // these two methods.
        isCrawling = true;
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
    }

    public void ResetRotation()
    {
        isCrawling = false;
        transform.rotation = Quaternion.identity;
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    public void Jump()
    {
        // Any tracked contact allows a jump, including contact with another character.
        if (!isTouchingStage)
        {
            return;
        }

        // Outside wtfMode, jumping while crawling means standing up.
        if (isCrawling && !GameManager.manager.wtfMode)
        {
            Dive(false);
            return;
        }

        // Cuts existing velocity to 20% before the impulse, e.g. (3, -2) becomes (0.6, -0.4).
        time.rigidbody2D.velocity *= 0.2f;
        time.rigidbody2D.AddForce(Vector2.up * jumpForce);

        time.Plan(0.1f, () =>
        {
            Crouch(false);
        });
    }

    public void Crouch(bool state)
    {
        // Crouching needs the feet on the ground and the player neither crouched nor crawling.
        if (state)
        {
            if (groundCollider.GetComponent<GroundColliderController>().isTouchingStage && !isCrouched && !isCrawling)
            {
                time.Do(true, () =>
                {
                    Shrink(true);
                }, () =>
                {
                    Shrink(false);
                });

                // Height drops from 2 to 1, so the bottom edge of the centred box moves up by 0.5;
                // lowering by 0.5 keeps the feet where they were. This shift happens outside the
                // Do.
                transform.position -= new Vector3(0, 0.5f);
            }
        }
        else
        {
            // Rises by 0.5 before growing back, and only when CrouchBlockTest finds no Stage
            // overhead.
            if (isCrouched && CrouchBlockTest())
            {
                transform.position += new Vector3(0, 0.5f);
                time.Do(true, () =>
                {
                    Shrink(false);
                }, () =>
                {
                    Shrink(true);
                });
            }
        }
    }

    private void Shrink(bool state)
    {
        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        // Only the y scale of the first child changes; its x scale is kept.
        Transform flipObj = transform.GetChild(0);

        if (state)
        {
            collider.size = new Vector2(collider.size.x, 1);
            flipObj.localScale = new Vector3(flipObj.localScale.x, 1, 1);
            ResetGunPosition();
            // isCrouched is set only here, so it follows the Crouch Do pairs through rewinds.
            isCrouched = state;
        }
        else
        {
            collider.size = new Vector2(collider.size.x, 2);
            flipObj.localScale = new Vector3(flipObj.localScale.x, 2, 1);
            ResetGunPosition();
            isCrouched = state;
        }
    }

    private bool CrouchBlockTest()
    {
        if (isCrouched)
        {
            // Casts along transform.up, the body's own up direction.
            RaycastHit2D[] raycastData = Physics2D.RaycastAll(transform.position, transform.up, 1.5f);

            foreach (RaycastHit2D obj in raycastData)
            {
                if (obj.collider.CompareTag("Stage"))
                {
                    isCrouchBlocked = true;
                    return false;
                }
            }
        }

        return true;
    }

    public void Shoot()
    {
        // The reloading flag sits on the shared players entry, so a running reload blocks firing.
        if (TimeObjectManager.players[timeDimension].isReloading)
        {
            return;
        }

        if (currentWeaponMagazineCount < 1)
        {
            // An empty magazine gives only a rewindable click and does not start a reload.
            PlayRewindableSound(weapon.weaponOutOfAmmoSound);
            return;
        }

        // The timestamp is set outside the Do, so rewinding a shot does not reset the cooldown.
        lastShotTimestamp = Time.time;
        // The projectile is returned to the backward action, which refunds the round through the
        // UI and destroys the projectile.
        time.Do(true, () =>
        {
            currentWeaponMagazineCount = TimeObjectManager.players[timeDimension].UI.ModifyMagazineCount(-1, currentWeaponMagazineCount);

            GameObject projectileInstance = Instantiate(weapon.projectilePrefab, bulletSpawnLocation.position, Quaternion.identity);
            projectileInstance.GetComponent<ProjectileController>().Init(gameObject, gameObject.transform.position, gunPivot.transform.right, timeDimension, weapon);

            return projectileInstance;
        }, (GameObject projectileInstance) =>
        {
            currentWeaponMagazineCount = TimeObjectManager.players[timeDimension].UI.ModifyMagazineCount(1, currentWeaponMagazineCount);

            Destroy(projectileInstance);
        });
    }

    public void Reload()
    {
        // Skipped while already reloading or when the magazine is full.
        if (TimeObjectManager.players[timeDimension].isReloading || currentWeaponMagazineCount == weapon.magazineSize)
        {
            return;
        }

        TimeObjectManager.players[timeDimension].UI.reloadUI.SliderStart();
        magazineCountAtRewind = currentWeaponMagazineCount;
        // Resets the pitch, which PlayRewindableSound may have randomised.
        audioSource.pitch = 1f;
        audioSource.PlayOneShot(weapon.weaponReloadSound);
        // Update finishes the reload when this timer runs out.
        reloadTimer = weapon.weaponReloadSound.length;
        TimeObjectManager.players[timeDimension].isReloading = true;
    }

    public void ThrowGrenade()
    {
        // Grenades have no cooldown or reload; the count alone limits them.
        if (currentGrenadeCount < 1)
        {
            return;
        }

        time.Do(true, () =>
        {
            currentGrenadeCount = TimeObjectManager.players[timeDimension].UI.ModifyGrenadeCount(-1, currentGrenadeCount);

            GameObject grenadeInstance = Instantiate(grenade.projectilePrefab, bulletSpawnLocation.position, Quaternion.identity);
            // Impulse along the aim direction, scaled by throwForce.
            grenadeInstance.GetComponent<Timeline>().rigidbody2D.AddForce(gunPivot.transform.right * grenade.throwForce, ForceMode2D.Impulse);
            grenadeInstance.GetComponent<GrenadeController>().Init(this);

            return grenadeInstance;
        }, (GameObject grenadeInstance) =>
        {
            currentGrenadeCount = TimeObjectManager.players[timeDimension].UI.ModifyGrenadeCount(1, currentGrenadeCount);
            
            Destroy(grenadeInstance);
        });
    }

    /// <summary>
    /// Called by ModifyHealth when health reaches zero while the player's clock is not running
    /// forward. It is not wrapped in a Do, so a rewind does not undo it. With lives left it starts
    /// the inverse-death revive; otherwise it resumes this dimension's timeline and ends the round.
    /// </summary>
    public void InverseDie()
    {
        DieRoutine();

        currentLives = TimeObjectManager.players[timeDimension].UI.ModifyLives(-1, currentLives);

        if (currentLives > 0)
        {
            TimeObjectManager.instance.StartPlayerInverseDeathRevive(timeDimension);
        } 
        else
        {
            TimeObjectManager.ResumeTimeline(timeDimension);
            GameManager.manager.EndRound(timeDimension);
        }
    }

    public void DieInTimeline()
    {
        // Passes false for repeatable, unlike the other Do calls. Its backward action is Revive,
        // so the death rewind started here brings the player back when it passes this point.
        time.Do(false, () =>
        {
            DieRoutine();

            currentLives = TimeObjectManager.players[timeDimension].UI.ModifyLives(-1, currentLives);

            if (currentLives > 0)
            {
                TimeObjectManager.instance.StartPlayerDeathRewind(timeDimension);
            }
            else
            {
                GameManager.manager.EndRound(timeDimension);
            }
            
        }, () =>
        {
            Revive();
        });
    }

    public void Revive()
    {
        // When healOnRewindedWounds is on, the rewound Bleed actions restore health instead.
        // Otherwise health is refilled here, e.g. ModifyHealth(5 - 0, 0) returns 5.
        if (!GameManager.manager.healOnRewindedWounds)
        {
            currentHealth = TimeObjectManager.players[timeDimension].UI.ModifyHealth(maxHealth - currentHealth, currentHealth);
        }

        isDead = false;
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        time.rigidbody2D.angularDrag = 2;
        // Reattaches the gun and turns its physics off so it follows the player again; angularDrag
        // returns from the death value of 0.01 to 2.
        gunPivot.transform.SetParent(transform);
        ResetGunPosition();
        gun.GetComponent<Collider2D>().enabled = false;
        gun.GetComponent<Rigidbody2D>().simulated = false;
    }

    public void DieRoutine()
    {
        TimeObjectManager.instance.StartDeathSlowmo();
        // Tries to stand up before the body is set loose.
        Crouch(false);
        gunPivot.transform.SetParent(null);
        isDead = true;
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        gun.GetComponent<Rigidbody2D>().simulated = true;
        gun.GetComponent<Collider2D>().enabled = true;
        time.rigidbody2D.angularDrag = 0.01f;
        // Spin is proportional to x velocity: moving right at 2 gives a torque of -140.
        time.rigidbody2D.AddTorque(-time.rigidbody2D.velocity.x * 70f);
    }

    // Update is called once per frame
    void Update()
    {
        // During a death rewind the frame skips all input and cancels any reload.
        if (timeManager.isInDeathRewind)
        {
            TimeObjectManager.players[timeDimension].isReloading = false;
            return;
        }

        // The ready check does not return, so the rest of Update still runs after a round ends.
        if (GameManager.manager.isRoundOver)
        {
            if (isController)
            {
                if (Input.GetKeyDown("joystick button 7"))
                {
                    GameManager.manager.roundText.GetComponent<RoundTextManger>().PlayerReady(timeDimension);
                }
            } 
            else
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    GameManager.manager.roundText.GetComponent<RoundTextManger>().PlayerReady(timeDimension);
                }
            }
        }

        if (TimeObjectManager.players[timeDimension].isReloading)
        {
            // Uses Timeline deltaTime, so slowed time also slows the reload.
            reloadTimer -= time.deltaTime;
            if (reloadTimer <= 0f)
            {
                time.Do(true, () =>
                {
                    // Fills up to magazineSize: with size 10 and 3 left, this adds 7. Rewinding
                    // plays the reload sound backward and adds 3 - 10 = -7, back to 3.
                    currentWeaponMagazineCount = TimeObjectManager.players[timeDimension].UI.ModifyMagazineCount(weapon.magazineSize - currentWeaponMagazineCount, currentWeaponMagazineCount);

                    TimeObjectManager.players[timeDimension].isReloading = false;
                    TimeObjectManager.players[timeDimension].UI.reloadUI.SliderStop();
                }, () =>
                {
                    audioSource.clip = weapon.weaponReloadSound;
                    audioSource.pitch = -1f;
                    audioSource.time = weapon.weaponReloadSound.length - 0.01f;
                    audioSource.Play();

                    currentWeaponMagazineCount = TimeObjectManager.players[timeDimension].UI.ModifyMagazineCount((magazineCountAtRewind - weapon.magazineSize), currentWeaponMagazineCount);
                });
            }
        }

        // While rewinding or dead, an unfinished reload is cancelled and no movement or input is
        // handled.
        if (time.timeScale < 0f || isDead)
        {
            if (TimeObjectManager.players[timeDimension].isReloading)
            {
                TimeObjectManager.players[timeDimension].isReloading = false;
                TimeObjectManager.players[timeDimension].UI.reloadUI.SliderStop();
            }
            return;
        }

        // Retries each blocked stand-up once the space overhead is clear.
        if (isCrouchBlocked && CrouchBlockTest())
        {
            isCrouchBlocked = false;
            Crouch(false);
        }

        if (isCrawlingBlocked && DiveBlockTest())
        {
            isCrawlingBlocked = false;
            Dive(false);
        }

        // Mirrors the gun about x when the aim points more than 90° away from the body's right.
        if (Vector3.Angle(transform.right, gunPivot.transform.right) < 90f)
        {
            gun.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        } 
        else
        {
            gun.transform.localRotation = Quaternion.Euler(new Vector3(180f, 0f, 0f));
        }

        if (isController)
        {
            #region Right Analog Gun Aiming

            float verticalMag = Input.GetAxis("RightAnalogVertical");
            float horizontalMag = Input.GetAxis("RightAnalogHorizontal");

            // Dead zone: the stick must pass 0.4 on either axis before the aim changes.
            if (horizontalMag >= 0.4 || verticalMag >= 0.4 || horizontalMag <= -0.4 || verticalMag <= -0.4)
            {
                // Atan2(x, y) measures from the vertical axis. Stick (1, 0) gives 90, minus 90 is
                // 0°, along +x; stick (0, 1) gives -90°.
                var t = Mathf.Atan2(horizontalMag, verticalMag) * Mathf.Rad2Deg;

                // The Lerp factor 60 * deltaTime is clamped to 1, so at 60 fps or slower the pivot
                // snaps straight to the target.
                gunPivot.transform.rotation = Quaternion.Lerp(gunPivot.transform.rotation, Quaternion.Euler(new Vector3(0, 0, (t - 90))), 60 * time.deltaTime);
            }

            #endregion

            #region D-Pad Movement

            float horizontal = Input.GetAxis("dPadX");

            if (horizontal < 0)
            {
                HorizontalMove(-1);
            }
            if (horizontal > 0)
            {
                HorizontalMove(1);
            }

            if (Input.GetKeyDown("joystick button 1"))
            {
                Dive(true);
            }

            float vertical = Input.GetAxis("dPadY");

            if (vertical < 0)
            {
                Crouch(true);
            }

            // The gamepad crouch ends only when the d-pad y axis is exactly zero.
            if (vertical == 0 && isCrouched)
            {
                Crouch(false);
            }

            if (Input.GetKeyDown("joystick button 0"))
            {
                Jump();
            }

            #endregion

            #region Controls 
            // A shot fires only when more than shootDelay seconds of Time.time have passed since
            // the last one.
            if (Input.GetKeyDown("joystick button 5") && lastShotTimestamp < Time.time - weapon.shootDelay)
            {
                Shoot();
            }

            if (Input.GetKeyDown("joystick button 2"))
            {
                Reload();
            }

            if (Input.GetKeyDown("joystick button 4"))
            {
                ThrowGrenade();
            }
            #endregion
        }
        else
        {
            #region Mouse Gun Aiming

            Vector2 aimDirection = _camera.ScreenToWorldPoint(Input.mousePosition);
            // The vector points from the cursor to the player, so adding 180° turns it toward the
            // cursor: a cursor straight to the right gives 180 + 180, which points along +x.
            aimDirection = (Vector2)transform.position - aimDirection;
            float angle = Mathf.Atan2(aimDirection.y, aimDirection.x) * Mathf.Rad2Deg;
            gunPivot.transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle + 180));

            #endregion

            #region WASD Movement

            if (Input.GetKey(KeyCode.A))
            {
                HorizontalMove(-1);
            }

            // With A and D both held, D's call runs last and its velocity wins.
            if (Input.GetKey(KeyCode.D))
            {
                HorizontalMove(1);
            }

            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                Dive(true);
            }

            if (Input.GetKey(KeyCode.S))
            {
                Crouch(true);
            }

            // Keyboard crouch ends on key release rather than when S stops being held.
            if (Input.GetKeyUp(KeyCode.S))
            {
                Crouch(false);
            }

            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.Space))
            {
                Jump();
            }

            #endregion

            #region Controls

            if (Input.GetMouseButtonDown(0) && lastShotTimestamp < Time.time - weapon.shootDelay)
            {
                Shoot();
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                Reload();
            }

            if (Input.GetMouseButtonDown(1))
            {
                ThrowGrenade();
            }

            #endregion
        }
    }

    /// <summary>
    /// Applied every physics step, even when dead or rewinding. With horizontalDrag 0.01, x
    /// velocity falls to about 0.99^100 ≈ 0.37 of its value after 100 steps.
    /// </summary>
    private void FixedUpdate()
    {
        var velocity = time.rigidbody2D.velocity;
        velocity.x *= 1.0f - horizontalDrag;
        time.rigidbody2D.velocity = velocity;
    }
}
