/*
 * Asset holding one weapon's settings: projectile prefab, sounds, magazine size, shot delay, and
 * launch, hit and throw forces.
 */
using UnityEngine;
[CreateAssetMenu(menuName ="Weapon")]
public class Weapon : ScriptableObject
{
    public GameObject projectilePrefab;
    public AudioClip weaponSound;
    public AudioClip weaponOutOfAmmoSound;
    public AudioClip weaponReloadSound;

    public int magazineSize;

    public float shootDelay;

    public float launchForce = 100f;
    public float hitForce = 10f;
    public float throwForce = 20f;
}
