/*
 * Runs a round inside the match scene. It registers itself as the static manager, copies match
 * settings from the persistent GameStarter at Start, and names the players and sets their lives.
 * EndRound credits the surviving player through GameStarter. Update then waits until both players
 * are ready, and reloads scene 1 or returns to scene 0 once the match is over. Independently,
 * Update spawns health or grenade pickups at random intervals on free stage spots, and collected
 * pickups return their spot to vacantPickupPositions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager manager;

    [Header("Asset Ref")]
    public GameObject bloodPrefab;
    public GameObject bulletImpactPrefab;
    public GameObject healthPickup;
	public GameObject grenadePickup;
    [Header("UI Asset Ref")]
    public GameObject healthBlockUIPrefab;
	public GameObject grenadeUIPrefab;
	public GameObject bulletUIPrefab;
	public GameObject livesUIPrefab;
    public GameObject roundText;
    
    [Header("Debug Only")]
    public bool isRoundOver;
	public int pickUpCount;
	public List<Transform> vacantPickupPositions;
    

    public bool wtfMode;
    public bool healOnRewindedWounds;
    public int firstToWinsCount = 3;


    [Space(10)]
    public int[] pickUpSpawnTimerRange = new int[2];
    private float pickUpSpawnTimer;
    public Transform stagePickupPositions;

    void Awake()
    {
        // The first instance keeps the static slot; a later one does not replace it.
        if (!manager)
        {
            manager = this;
        }

        // Int Random.Range excludes its max, so +1 makes the upper bound inclusive: range {3,6}
        // yields 3 to 6 seconds.
        pickUpSpawnTimer = Random.Range(pickUpSpawnTimerRange[0], pickUpSpawnTimerRange[1] + 1);

        // Enumerating a Transform visits its direct children, and each child is one spawn spot.
        foreach (Transform pos in stagePickupPositions)
        {
			vacantPickupPositions.Add(pos);
        }
    }
    void Start()
    {
        wtfMode = GameStarter.manager.wtfMode;
        healOnRewindedWounds = GameStarter.manager.healOnRewindedWounds;
        firstToWinsCount = GameStarter.manager.firstToWinsCount;
        roundText.GetComponent<RoundTextManger>().player1Name.text = GameStarter.manager.player1Name;
        roundText.GetComponent<RoundTextManger>().player2Name.text = GameStarter.manager.player2Name;
        TimeObjectManager.players[0].playerController.name = GameStarter.manager.player1Name;
        TimeObjectManager.players[1].playerController.name = GameStarter.manager.player2Name;

        for (int i = 0; i < TimeObjectManager.players.Length; i++)
        {
            TimeObjectManager.players[i].playerController.lives = GameStarter.manager.startingLives;
        }
    }    

    public void EndRound(int loserTimeDimension)
    {
        PlayerController winner = null;
        // The winner is the first index that is not the loser; with two players, that is the other
        // one.
        for (int i = 0; i < TimeObjectManager.instance.playerCount; i++)
        {
            if (i != loserTimeDimension)
            {
                winner = TimeObjectManager.players[i].playerController;
                break;
            }
        }

     
        GameStarter.manager.IncrementWinCount(winner.timeDimension);
        isRoundOver = true;
    }

    void Update()
    {
        if (isRoundOver)
        {
            // Only players 0 and 1 are checked for readiness.
            if (TimeObjectManager.players[0].playerController.isReadyForNextRound && TimeObjectManager.players[1].playerController.isReadyForNextRound)
            {
                // Destroying GameStarter before loading the menu lets the menu's new instance take
                // the static slot.
                if (!GameStarter.manager.isGameOver)
                    SceneManager.LoadScene(1);
                else
                {
                    Destroy(GameStarter.manager.gameObject);
                    SceneManager.LoadScene(0);
                }
            }
        }

        // The spawn timer keeps running even after the round has ended.
        pickUpSpawnTimer -= Time.deltaTime;
        if (pickUpSpawnTimer <= 0)
        {
			if (vacantPickupPositions.Count > 0)
			{
				int position = Random.Range(0, vacantPickupPositions.Count);
				GameObject pickUp;
                // Range(0,3) returns 0, 1 or 2, so a grenade spawns one time in three and health
                // otherwise.
                if (UnityEngine.Random.Range(0, 3) == 0)
                {
                    pickUp = grenadePickup;
                }
                else
                {
                    pickUp = healthPickup;
                }
                    

				// The pickup is parented to its spot, and that parent is what it adds back to the
				// list when collected.
				Instantiate(pickUp, vacantPickupPositions[position]);
				vacantPickupPositions.RemoveAt(position);
            }

            // The timer is re-rolled even when no spot was free, so the next attempt waits a full
            // new interval.
            pickUpSpawnTimer = Random.Range(pickUpSpawnTimerRange[0], pickUpSpawnTimerRange[1] + 1);
        }
    }
}
