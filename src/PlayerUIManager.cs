/*
 * Draws one player's health, grenade, ammo and lives icons and carries every change
 * PlayerController makes to those counts. In Start it registers itself as
 * TimeObjectManager.players[timeDimension].UI and builds each icon row from the player's current
 * values. Each Modify method redraws its row from the given current value plus a delta and returns
 * the new total, and ModifyHealth also starts a death when health reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerUIManager : MonoBehaviour
{
    public int timeDimension;

    [Header("Refs")]
    public GameObject healthUI;
    public SliderController rewindUI;
    public SliderController reloadUI;
    public GameObject grenadeUI;
    public GameObject weaponMagazineUI;
    public GameObject livesUI;

    private Color bulletUIColor;

    private void Start()
    {
        // The prefab's colour is kept so that refilled magazine slots can return to it.
        bulletUIColor = GameManager.manager.bulletUIPrefab.GetComponent<Image>().color;

        TimeObjectManager.players[timeDimension].UI = this;
        rewindUI.timeDimension = timeDimension;
        reloadUI.timeDimension = timeDimension;

        var playerController = TimeObjectManager.players[timeDimension].playerController;

        for (int i = 0; i < playerController.maxHealth; i++)
        {
            Instantiate(GameManager.manager.healthBlockUIPrefab, healthUI.transform);
        }

        for (int i = 0; i < playerController.currentGrenadeCount; i++)
        {
            Instantiate(GameManager.manager.grenadeUIPrefab, grenadeUI.transform);
        }

        // Magazine icons are made only here; ModifyMagazineCount only recolours them.
        for (int i = 0; i < playerController.currentWeaponMagazineCount; i++)
        {
            Instantiate(GameManager.manager.bulletUIPrefab, weaponMagazineUI.transform);
        }

        // The current life has no icon: 3 starting lives show 2.
        for (int i = 0; i < GameStarter.manager.startingLives - 1; i++)
        {
            Instantiate(GameManager.manager.livesUIPrefab, livesUI.transform);
        }
    }

    public int ModifyHealth(int value, int currentHealth)
    {
        foreach (Transform obj in healthUI.transform)
        {
            // Unity's Destroy is deferred until the end of the frame, so the loop can safely
            // remove children while iterating.
            Destroy(obj.gameObject);
        }

        for (int i = 0; i < currentHealth + value; i++)
        {
            Instantiate(GameManager.manager.healthBlockUIPrefab, healthUI.transform);
        }

        PlayerController playerController = TimeObjectManager.players[timeDimension].playerController;

        // The isDead guard keeps repeated hits from starting more deaths. The death routines run
        // before the new value is returned.
        if ((currentHealth + value) <= 0 && !playerController.isDead)
        {
            if (TimeObjectManager.players[timeDimension].playerClock.timeScale > 0f)
            {
                playerController.DieInTimeline();
            }
            else
            {
                playerController.InverseDie();
            }
        }

        return currentHealth + value;
    }

    public int ModifyLives(int value, int currentLives)
    {
        foreach (Transform obj in livesUI.transform)
        {
            Destroy(obj.gameObject);
        }

        // Keeps the minus-one rule from Start.
        for (int i = 0; i < currentLives + value - 1; i++)
        {
            Instantiate(GameManager.manager.livesUIPrefab, livesUI.transform);
        }

        return currentLives + value;
    }

    public int ModifyGrenadeCount(int value, int currentCount)
    {
        foreach (Transform obj in grenadeUI.transform)
        {
            Destroy(obj.gameObject);
        }

        for (int i = 0; i < currentCount + value; i++)
        {
            Instantiate(GameManager.manager.grenadeUIPrefab, grenadeUI.transform);
        }

        return currentCount + value;
    }

    public int ModifyMagazineCount(int value, int currentCount)
    {
        // Slots are numbered from 1. Slots above the new total turn grey: with 10 slots and
        // ModifyMagazineCount(-1, 10), slot 10 turns grey.
        int counter = 1;

        foreach (Transform obj in weaponMagazineUI.transform)
        {
            if (counter > currentCount + value)
            {
                obj.GetComponent<Image>().color = Color.grey;
            }
            else
            {
                obj.GetComponent<Image>().color = bulletUIColor;
            }

            counter++;
        }

        return currentCount + value;
    }
}
