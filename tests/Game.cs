/*
 * Drives the game as the start does: a fresh menu from example/'s scenes for each test, the start's
 * typed commands, and the engine stand-in's frames. The engine's state is static, so tests run one
 * at a time.
 */
using System.IO;
using System.Linq;
using Chronos;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Game
{
    protected Game() => Program.Start();

    protected static void Play(params string[] lines)
    {
        foreach (string line in lines)
            Program.Run(line, TextWriter.Null);
    }

    protected static void Arena(params string[] menu)
    {
        Play(menu);
        Play("start", "wait 0.5");
    }

    protected static PlayerController P(int i) => TimeObjectManager.players[i].playerController;
    protected static PlayerUIManager UI(int i) => TimeObjectManager.players[i].UI;
    protected static Clock ClockOf(int i) => TimeObjectManager.players[i].playerClock;
    protected static Text Label(string name) => GameObject.Find(name).GetComponent<Text>();
    protected static int Count(string name) => Host.sceneObjects.Count(o => o.name == name);
    protected static int Blocks(GameObject container) => container.transform.childCount;
    protected static int GreyBullets(int i) => UI(i).weaponMagazineUI.transform.Cast<Transform>().Count(t => t.GetComponent<Image>().color == Color.grey);

    // Player 1 shoots player 2 once; player 2 is knocked against the right wall.
    protected static void ShootP2()
    {
        Play("mouse " + P(1).transform.position.x + " 1", "tap Mouse0", "wait 0.3");
    }

    // Five hits take all of player 2's health; while player 2 rewinds, no hit knocks them back.
    protected static void ShootP2FiveTimes()
    {
        for (int i = 0; i < 5; i++)
            ShootP2();
    }
}
