/*
 * Holds match settings and scores across scene loads. The first instance persists and later
 * duplicates destroy themselves. Menu UI callbacks set the options and StartGame resets the
 * scores. GameManager reads the settings at round start and reports each round's winner to
 * IncrementWinCount, which either declares the match winner or shows the updated score.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameStarter : MonoBehaviour
{
    public static GameStarter manager;
    public bool isGameOver;

    public bool wtfMode;
    public bool healOnRewindedWounds = true;
    public int firstToWinsCount = 3;
    public int startingLives = 2;
    public string player1Name = "Player1";
    public string player2Name = "Player2";

    [Header("Refs")]
    public Text firstToWinText;
    public Text LivesText;
    
    public int[] winCounts;

    void Awake()
    {
        if (!manager)
        {
            DontDestroyOnLoad(gameObject);
            manager = this;
        }
        else
        {
            // A duplicate created by reloading the menu removes itself, so the persisting
            // instance's settings survive.
            Destroy(gameObject);
        }
    }

    public void StartGame()
    {
        isGameOver = false;
        // There are two score slots, indexed by the players' time dimension.
        winCounts = new int[2];
        // A target of zero or less leaves the menu without starting a match.
        if(firstToWinsCount > 0)
            SceneManager.LoadScene(1);
    }

    public void IncrementWinCount(int timeDimension)
    {
        winCounts[timeDimension]++;

        // The match ends exactly when a count reaches the target: with a target of 3, the third
        // win shows the winner.
        if (winCounts[timeDimension] == firstToWinsCount)
        {
            GameManager.manager.roundText.GetComponent<RoundTextManger>().DisplayWinner(TimeObjectManager.players[timeDimension].playerController.name);
            isGameOver = true;
        }
        else
        {
            GameManager.manager.roundText.GetComponent<RoundTextManger>().UpdateAndShowScoreTexts();
        }
    }

    public void ToggleWTFMode()
    {
        wtfMode = !wtfMode;
    }

    public void ToggleHealOnRewindedWounds()
    {
        healOnRewindedWounds = !healOnRewindedWounds;
    }

    public void SetWinRoundCount(string count)
    {
        int intCount;

        // Non-numeric input is ignored, leaving both the value and its label unchanged.
        if(int.TryParse(count, out intCount))
        {
            firstToWinsCount = intCount;
            firstToWinText.text = "First to " + intCount + " wins: ";
        }
    }

    public void SetStartingLivesCount(string count)
    {
        int intCount;

        if (int.TryParse(count, out intCount))
        {
            startingLives = intCount;
            LivesText.text = intCount + " Starting Lives: ";
        }
    }

    public void SetName1(string name)
    {
        player1Name = name;
    }
    public void SetName2(string name)
    {
        player2Name = name;
    }
}
