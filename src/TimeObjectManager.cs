/*
 * Holds per-player time state indexed by time dimension, each player with its own Chronos clock,
 * plus a named event bus per dimension through which bullets, trails and other objects register
 * reset callbacks. Each frame Update handles global slow motion, then rewind input (Q and E for
 * player 0, trigger axes for player 1), and stops rewinds that reach their limit. Rewinding sets a
 * clock to -1. Resuming records the limit, resets every timeline in that dimension and sets the
 * clock back to 1. The death coroutines take over while isInDeathRewind is set, which blocks
 * input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Chronos;
using UnityEngine.Events;
using System;

[System.Serializable]
public struct Player
{
    public PlayerController playerController;
    public Clock playerClock;

    public Dictionary<string, UnityEvent> eventDictionary;

    public bool isRewinding;
    public bool isReloading;
    /// <summary>
    /// Clock time at the last manual resume; a running rewind is stopped when the clock gets back
    /// down to it.
    /// </summary>
    public float rewindTimestamp;

    public PlayerUIManager UI;

    public Player(PlayerController playerController, Clock playerClock, Dictionary<string, UnityEvent> eventDictionary)
    {
        this.playerController = playerController;
        this.playerClock = playerClock;
        this.eventDictionary = eventDictionary;

        isRewinding = false;
        isReloading = false;
        rewindTimestamp = 0;

        // UI starts null and must be assigned before any rewind starts or resumes, since both call
        // its rewind slider.
        this.UI = null;
    }
}

public class TimeObjectManager : MonoBehaviour
{
    public Clock globalClock;
    public int playerCount = 2;

    public float playerDeathSlowmoDuration = 1.5f;
    public float deathRewindDelay = 1f;
    public float forceDeathRewindDuration = 5f;

    /// <summary>
    /// Static so other scripts reach a player's state by dimension; it exists only after this
    /// manager's Awake has run.
    /// </summary>
    public static Player[] players;

    [Header("Refs")]
    public DeathRewindSliderController deathRewindSliderController;

    public Clock[] playerClocks;

    [Header("Debug Only")]
    public bool isSlowMo;
    public float playerDeathSlowmoTimer;

    public bool isInDeathRewind;
    bool isLTAxisInUse;
    bool isRTAxisInUse;

    Dictionary<string, UnityEvent>[] eventDictionaries;
    static TimeObjectManager manager;

    private void Awake()
    {
        players = new Player[playerCount];
        eventDictionaries = new Dictionary<string, UnityEvent>[playerCount];

        for(int i = 0; i < playerCount; i++)
        {
            eventDictionaries[i] = new Dictionary<string, UnityEvent>();

            // Needs scene objects named Player1, Player2 and so on, and at least playerCount
            // entries in playerClocks; either missing throws here.
            players[i] = new Player(GameObject.Find("Player" + (i + 1)).GetComponent<PlayerController>(), playerClocks[i], eventDictionaries[i]);
        }

        playerDeathSlowmoTimer = playerDeathSlowmoDuration;
    }

    public static TimeObjectManager instance
    {
        get
        {
            // Finds the scene's manager on first use and caches it; if none exists it logs an
            // error and returns null.
            if (!manager)
            {
                manager = FindObjectOfType(typeof(TimeObjectManager)) as TimeObjectManager;

                if (!manager)
                {
                    Debug.LogError("There needs to be one active EventManger script on a GameObject in your scene.");
                }
            }

            return manager;
        }
    }

    public static void StartListening(string eventName, UnityAction listener, int timeDimension)
    {
        Dictionary<string, UnityEvent> map = instance.eventDictionaries[timeDimension];

        UnityEvent thisEvent = null;
        // The first listener for a name creates its event; later listeners join that same event.
        if (map.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.AddListener(listener);
        }

        else
        {
            thisEvent = new UnityEvent();
            thisEvent.AddListener(listener);

            map.Add(eventName, thisEvent);
        }
    }

    public static void StopListening(string eventName, UnityAction listener, int timeDimension)
    {
        Dictionary<string, UnityEvent> map = instance.eventDictionaries[timeDimension];

        if (manager == null) return;

        UnityEvent thisEvent = null;
        if (map.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName, int timeDimension)
    {
        Dictionary<string, UnityEvent> map = instance.eventDictionaries[timeDimension];

        UnityEvent thisEvent = null;
        // Names nobody listens to are ignored, and events in one dimension never reach another
        // dimension's listeners.
        if (map.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke();
        }
    }

    public static void ResetAllTimelinesInDimension(int timeDimension)
    {
        TriggerEvent("ResetTimeline", timeDimension);
    }

    public static void RewindTrigger(int timeDimension)
    {
        TriggerEvent("RewindTrigger", timeDimension);
    }

    public static void RewindTimeline(int timeDimension)
    {
        // Listeners hear RewindTrigger before the clock flips to -1. Calling this while already
        // rewinding fires the trigger again and moves the slider's top to the current time.
        RewindTrigger(timeDimension);

        players[timeDimension].isRewinding = true;

        players[timeDimension].playerClock.localTimeScale = -1;

        players[timeDimension].UI.rewindUI.SliderStart();
    }

    public static void ForceResumeTimeline(int timeDimension)
    {
        players[timeDimension].isRewinding = false;

        // Fires ResetTimeline on every object registered in this dimension, such as the bullets
        // and trails this player fired.
        ResetAllTimelinesInDimension(timeDimension);

        players[timeDimension].playerClock.localTimeScale = 1;

        if(!players[timeDimension].playerController.isDead)
            players[timeDimension].playerController.Crouch(false);
    }

    /// <summary>
    /// Example: a resume at clock time 12 sets the limit to 12; a later rewind from 20 is stopped
    /// automatically when the clock falls to 12, and the limit stays 12.
    /// </summary>
    public static void RewindLimitCheck(int timeDimension)
    {
        if (players[timeDimension].isRewinding)
            if (players[timeDimension].playerClock.time <= players[timeDimension].rewindTimestamp)
                ForceResumeTimeline(timeDimension);
    }

    public static void ResumeTimeline(int timeDimension)
    {
        // A clock already at normal speed means no rewind is running, so a stray resume leaves the
        // limit where it was.
        if (players[timeDimension].playerClock.localTimeScale == 1)
            return;

        players[timeDimension].rewindTimestamp = players[timeDimension].playerClock.time;

        players[timeDimension].UI.rewindUI.SliderStop();

        ForceResumeTimeline(timeDimension);
    }

    public void StartPlayerDeathRewind(int timeDimension)
    {
        StartCoroutine(PlayerDeathRewind(timeDimension));
    }

    public IEnumerator PlayerDeathRewind(int timeDimension)
    {
        // Blocks rewind input in Update and keeps rewound particles from restarting while the
        // sequence runs.
        isInDeathRewind = true;

        // Other players are pulled out of any rewind so only the dead player's timeline goes back.
        for (int i = 0; i < playerCount; i++)
            if (i != timeDimension)
                ResumeTimeline(i);

        // WaitForSeconds counts Unity time, so Chronos clock scales do not stretch these waits.
        yield return new WaitForSeconds(playerDeathSlowmoDuration);

        players[timeDimension].playerClock.localTimeScale = 1;
        deathRewindSliderController.ShowGlobalTitle();

        yield return new WaitForSeconds(deathRewindDelay);

        float calculatedforceDeathRewindDuration = forceDeathRewindDuration;
        float rewindDuration = Mathf.Abs(players[timeDimension].rewindTimestamp - players[timeDimension].playerClock.time);

        if(forceDeathRewindDuration > rewindDuration)
        {
            calculatedforceDeathRewindDuration = rewindDuration;
        }

        // With defaults the sequence takes 1.5 s, then 1 s after the title, then a rewind at -1
        // back to the last resume, of at most 5 s: at most about 7.5 s in all.
        players[timeDimension].playerClock.localTimeScale = -1;
        deathRewindSliderController.StartRewind(calculatedforceDeathRewindDuration);
        yield return new WaitForSeconds(calculatedforceDeathRewindDuration);

        ResetAllTimelinesInDimension(timeDimension);
        players[timeDimension].playerClock.localTimeScale = 1;

        isInDeathRewind = false;
    }

    public void StartPlayerInverseDeathRevive(int timeDimension)
    {
        StartCoroutine(PlayerInverseDeathRevive(timeDimension));
    }

    public IEnumerator PlayerInverseDeathRevive(int timeDimension)
    {
        isInDeathRewind = true;

        for (int i = 0; i < playerCount; i++)
            if (i != timeDimension)
                ResumeTimeline(i);

        // Unlike the death rewind, the dying player's own rewind is cancelled here and their clock
        // runs forward during the opening wait.
        players[timeDimension].isRewinding = false;
        players[timeDimension].playerClock.localTimeScale = 1;

        yield return new WaitForSeconds(playerDeathSlowmoDuration);
        deathRewindSliderController.ShowGlobalTitle();

        yield return new WaitForSeconds(deathRewindDelay);

        players[timeDimension].playerClock.localTimeScale = -1;

        float calculatedforceDeathRewindDuration = forceDeathRewindDuration;
        float rewindDuration = Mathf.Abs(players[timeDimension].rewindTimestamp - players[timeDimension].playerClock.time);

        if (forceDeathRewindDuration > rewindDuration)
        {
            calculatedforceDeathRewindDuration = rewindDuration;
        }

        deathRewindSliderController.StartRewind(calculatedforceDeathRewindDuration);
        // The heal lands playerDeathSlowmoDuration into the backward run, and the later wait
        // covers the rest: with defaults and a full 5 s rewind, 1.5 s plus max(0, 5 − 1.5) = 3.5 s,
        // so the rewind still lasts 5 s.
        yield return new WaitForSeconds(playerDeathSlowmoDuration);

        if (GameManager.manager.healOnRewindedWounds)
        {
            PlayerController player = players[timeDimension].playerController;
            // ModifyHealth receives the negated inverseKillingBlowDamage, and its return value
            // becomes the player's health.
            player.currentHealth = players[timeDimension].UI.ModifyHealth(-player.inverseKillingBlowDamage, player.currentHealth);
        }

        yield return new WaitForSeconds(Mathf.Max(0, calculatedforceDeathRewindDuration - playerDeathSlowmoDuration));

        ResetAllTimelinesInDimension(timeDimension);
        players[timeDimension].playerClock.localTimeScale = 1;

        players[timeDimension].playerController.Revive();
        isInDeathRewind = false;
    }

    public void StartDeathSlowmo()
    {
        isSlowMo = true;
        // Update restores the global clock after playerDeathSlowmoDuration of Unity time, about
        // 1.5 s by default.
        globalClock.localTimeScale = 0.3f;
    }

    private void Update()
    {
        // While slow motion runs, the frame ends here, so no rewind input or limit checks happen.
        if (isSlowMo)
        {
            playerDeathSlowmoTimer -= Time.deltaTime;
            if(playerDeathSlowmoTimer <=0)
            {
                isSlowMo = false;
                globalClock.localTimeScale = 1;
                playerDeathSlowmoTimer = playerDeathSlowmoDuration;
            }

            return;
        }

        if (isInDeathRewind) return;

        if (Input.GetKeyDown(KeyCode.Q))
        {
            RewindTimeline(0);
        }

        // Checked every frame so a running rewind stops at its limit even without input.
        RewindLimitCheck(0);

        if (Input.GetKeyDown(KeyCode.E))
        {
            ResumeTimeline(0);
        }

        // isLTAxisInUse latches the LTAxis press so a held trigger rewinds only once; it clears
        // only when the axis reads exactly zero. The RTAxis resume below works the same way.
        if(Input.GetAxis("LTAxis") > 0.1f && !isLTAxisInUse)
        {
            RewindTimeline(1);
            isLTAxisInUse = true;
        }

        if(Input.GetAxis("LTAxis") == 0)
        {
            isLTAxisInUse = false;
        }

        RewindLimitCheck(1);


        if(Input.GetAxis("RTAxis") > 0.1f && !isRTAxisInUse)
        {
            ResumeTimeline(1);
            isRTAxisInUse = true;
        }

        if (Input.GetAxis("RTAxis") == 0)
        {
            isRTAxisInUse = false;
        }
    }
}
