/*
 * Drives the between-rounds overlay: it fades a canvas group in to show either the running score
 * or the final winner, and turns a player's ready label green once they are marked ready for the
 * next round.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoundTextManger : MonoBehaviour
{
    public AudioClip readySound;

    public Text player1Name;
    public Text player2Name;

    public Text player1ReadyText;
    public Text player2ReadyText;

    public Text scoreText;

    public CanvasGroup canvasGroup;

    public void UpdateAndShowScoreTexts()
    {
        scoreText.text = GameStarter.manager.winCounts[0] + "   -   " + GameStarter.manager.winCounts[1];
        StartCoroutine("FadeIn");
    }

    public void DisplayWinner(string winnerName)
    {
        player1Name.text = "";
        player2Name.text = "";

        scoreText.text = winnerName + " wins.";
        StartCoroutine("FadeIn");
    }

    public void PlayerReady(int timeDimension)
    {
        TimeObjectManager.players[timeDimension].playerController.isReadyForNextRound = true;
        GetComponent<AudioSource>().PlayOneShot(readySound);

        // Dimension 0 is player one; any other index lights player two's label.
        if(timeDimension == 0)
        {
            player1ReadyText.color = Color.green;
        }

        else 
        {
            player2ReadyText.color = Color.green;
        }
    }

    IEnumerator FadeIn()
    {
        // Alpha rises by 0.01 per frame, so the fade takes about 100 frames and its length in
        // seconds depends on frame rate.
        for (float i = 0f; i < 1f; i += 0.01f)
        {
            canvasGroup.alpha = i;

            yield return null;
        }

        canvasGroup.alpha = 1;
    }
}
