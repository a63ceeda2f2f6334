/*
 * A collectable that bobs in place and becomes active after a one-second delay with a fade-in.
 * When a living character touches it, its value is passed to that player's UI, which returns the
 * new health or grenade count for the player to store. It then destroys itself and hands its spawn
 * spot back to GameManager for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PickupController : MonoBehaviour
{
	public enum ResourceType
	{
		HEALTH, GRENADE
	}

    public ResourceType resourceType;
    public int value;
    PlayerController player;
	float spawnDelayTimer = 1;
	bool isSpawned;
	Vector3 startPosition;

	private void Start()
	{
		startPosition = transform.position;
	}

	private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.gameObject.CompareTag("Character"))
        {
			if (collision.gameObject.GetComponent<PlayerController>().isDead)
			{
				return;
			}

            UpdateResourceValue(collision.gameObject.GetComponent<PlayerController>());

            if(transform.childCount > 0)
            {
                // Any child is detached first so that it outlives the pickup.
                transform.GetChild(0).SetParent(null);
            }

            Destroy(gameObject);
			// Destroy takes effect at the end of the frame, so transform.parent is still readable
			// here.
			GameManager.manager.vacantPickupPositions.Add(transform.parent);
		}
    }

    public void UpdateResourceValue(PlayerController player)
    {
		switch (resourceType)
		{
			case ResourceType.HEALTH:
				player.currentHealth = TimeObjectManager.players[player.timeDimension].UI.ModifyHealth(value, player.currentHealth);
				return;
			case ResourceType.GRENADE:
				player.currentGrenadeCount = TimeObjectManager.players[player.timeDimension].UI.ModifyGrenadeCount(value, player.currentGrenadeCount);
				return;
		}

    }

	public IEnumerator FadeIn()
	{
		SpriteRenderer r = GetComponent<SpriteRenderer>();
		Color c = r.color;
		// The fade rises 0.05 per frame, reaching full opacity in about 21 frames.
		for (float i = 0; i <= 1; i += 0.05f)
		{
			c.a = i;
			r.color = c;
			yield return null;
		}

		c.a = 1;
		r.color = c;
	}

    public void Update()
	{
		spawnDelayTimer -= Time.deltaTime;

		if (spawnDelayTimer <= 0 && !isSpawned)
		{
			isSpawned = true;
			StartCoroutine("FadeIn");
			GetComponent<Collider2D>().enabled = true;
		}

		// The pickup bobs between 0 and 0.25 units above its start, following a sine of Time.time.
		transform.position = startPosition + new Vector3(0, (Mathf.Sin(Time.time) * 0.5f + 0.5f) * 0.25f, 0);
	}
}
