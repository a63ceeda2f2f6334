/*
 * One short test for each job of shared/DESIGN.md, played from the menu as the start plays it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a fresh menu through the Game constructor, sends typed commands through
/// Play or Arena, then reads the players, their UI and the GameManager to check one job. Arena
/// applies the menu settings, starts the match and lets half a second pass, so every arena check
/// runs after that settle time. Player indices start at zero: P(0) does the shooting and P(1) is
/// the target. The expected counts follow from starting values that the tests show: 5 health, 6
/// bullets and 2 grenades.
/// </summary>
public class JobTests : Game
{
    [Fact]
    public void MatchOptionsUpdateTheirLabels()
    {
        // Each label puts the number first and ends with a colon and a space, so the exact strings
        // check both the value and the format.
        Play("wins 5", "lives 3");
        Assert.Equal("First to 5 wins: ", Label("FirstToWinText").text);
        Assert.Equal("3 Starting Lives: ", Label("LivesText").text);
    }

    [Fact]
    public void NamesShowOnTheRoundOverlay()
    {
        // The names are entered on the menu and still have to appear after the scene load that
        // Arena's start performs.
        Arena("name1 Ann", "name2 Bob");
        Assert.Equal("Ann", Label("Player1Name").text);
        Assert.Equal("Bob", Label("Player2Name").text);
    }

    [Fact]
    public void ModesAreCarriedIntoTheArena()
    {
        // After these commands healOnRewindedWounds reads false, and wtf mode shows in the first
        // player's diveTorque of 100.
        Arena("wtf", "heal");
        Assert.True(GameManager.manager.wtfMode);
        Assert.False(GameManager.manager.healOnRewindedWounds);
        Assert.Equal(100, P(0).diveTorque);
    }

    [Fact]
    public void StartLoadsTheArenaWithTheSettings()
    {
        Arena("wins 2", "lives 3");
        // Title exists only in the menu scene, so finding none shows that the arena replaced it.
        Assert.Null(GameObject.Find("Title"));
        Assert.Equal(2, GameManager.manager.firstToWinsCount);
        // The lives bar holds one block fewer than currentLives: 3 lives give 2 blocks here, and
        // the death test's 1 life gives 0.
        Assert.Equal(3, P(1).currentLives);
        Assert.Equal(2, Blocks(UI(1).livesUI));
    }

    [Fact]
    public void TitleFlipsAndSwapsColourEachFlip()
    {
        // The title is white at the 2-second mark and black at 6 seconds, so its colour changes
        // between flips.
        Play("wait 2");
        Assert.Equal(Color.white, Label("Title").color);
        Play("wait 4");
        Assert.Equal(Color.black, Label("Title").color);
        // At twice the speed a step can carry the turn past 90 degrees; it still turns back there.
        GameObject.Find("Title").GetComponent<TitleTextFlipper>().rotateSpeed = 2;
        // 300 steps of 0.02 seconds cover 6 seconds at double speed, and the y angle must read 0
        // after every single step.
        for (int i = 0; i < 300; i++)
        {
            Play("wait 0.02");
            Assert.Equal(0, Label("Title").transform.rotation.eulerAngles.y);
        }
    }

    [Fact]
    public void MoveWalksAndCrouchedIsSlower()
    {
        Arena();
        // The platform's height is kept so the test can show that the platform moved during the
        // walk.
        float platformY = GameObject.Find("MovingPlatform").transform.position.y;
        Play("down D", "wait 1", "up D");
        // One second of walking right brings the first player to about x = -3, within 0.1.
        Assert.InRange(P(0).transform.position.x, -3.1f, -2.9f);
        // Holding S for 0.3 seconds lets the crouch take hold before the timed walk to the left.
        Play("down S", "wait 0.3");
        float x = P(0).transform.position.x;
        Play("down A", "wait 1", "up A");
        // While crouched, a second of walking covers only 0.25 to 0.35 units.
        Assert.InRange(x - P(0).transform.position.x, 0.25f, 0.35f);
        Assert.NotEqual(platformY, GameObject.Find("MovingPlatform").transform.position.y);
    }

    [Fact]
    public void JumpCrouchAndDive()
    {
        Arena();
        Play("tap W", "wait 0.3");
        Assert.True(P(0).transform.position.y > 2.5f);
        Play("wait 2", "down S", "wait 0.2");
        Assert.True(P(0).isCrouched);
        Assert.Equal(1, P(0).transform.GetChild(0).localScale.y);
        // Releasing S at x = -12.5 still leaves the player crouched, while at x = -4 the crouch
        // ends, so whether the player may stand depends on where they are.
        P(0).transform.position = new Vector3(-12.5f, 0.5f);
        Play("up S", "wait 0.2");
        Assert.True(P(0).isCrouched);
        P(0).transform.position = new Vector3(-4, 0.5f);
        Play("wait 0.2");
        Assert.False(P(0).isCrouched);
        // Pressing LeftShift while walking right leads to crawling; a jump then ends the crawl and
        // sets the rotation back to identity.
        Play("down D", "wait 0.3", "tap LeftShift", "wait 1", "up D");
        Assert.True(P(0).isCrawling);
        Play("tap W", "wait 0.1");
        Assert.False(P(0).isCrawling);
        Assert.Equal(Quaternion.identity.eulerAngles, P(0).transform.rotation.eulerAngles);
        // Standing on two stage boxes and walking off one of them still lets the player crouch.
        GameObject.Find("Ledge").transform.position = new Vector3(P(0).transform.position.x - 1.5f, -0.25f);
        Play("wait 0.1", "down D", "wait 1.5", "up D", "down S", "wait 0.2");
        Assert.True(P(0).isCrouched);
    }

    [Fact]
    public void AimFollowsTheMouseAndTheRightStick()
    {
        Arena();
        // Aim is compared as exact unit directions: the mouse at (-4, 6) must turn both the first
        // player's pivot and gun to (0, 1), and the right stick held at -1 must turn the second
        // player's pivot to (-1, 0).
        Play("mouse -4 6", "axis RightAnalogHorizontal -1", "wait 0.1");
        Assert.Equal(new Vector3(0, 1), P(0).gunPivot.transform.right);
        Assert.Equal(new Vector3(0, 1), P(0).gun.transform.right);
        Assert.Equal(new Vector3(-1, 0), P(1).gunPivot.transform.right);
    }

    [Fact]
    public void ShotHitsKnocksBackBleedsAndUsesABullet()
    {
        Arena();
        // One hit takes health from 5 to 4, leaves the health bar at 4 blocks, greys one of the
        // shooter's bullets, pushes the target past x = 5 and leaves one blood splash.
        ShootP2();
        Assert.Equal(4, P(1).currentHealth);
        Assert.Equal(4, Blocks(UI(1).healthUI));
        Assert.Equal(1, GreyBullets(0));
        Assert.True(P(1).transform.position.x > 5);
        Assert.Equal(1, Count("Blood(Clone)"));
        // A shot straight down at (0, -5) must leave exactly one impact, placed at the position of
        // its parent.
        Play("mouse 0 -5", "tap Mouse0", "wait 0.2");
        Transform impact = Host.sceneObjects.Single(o => o.name == "BulletImpact(Clone)").transform;
        Assert.Equal(impact.parent.position, impact.position);
    }

    [Fact]
    public void ReloadFillsTheMagazineAfterTheSound()
    {
        Arena();
        // The reload overlay shows while the magazine still holds 5; by 1.1 seconds after R the
        // magazine holds 6, no bullet is grey and the overlay is hidden.
        Play("tap Mouse0", "wait 0.3", "tap R", "wait 0.5");
        Assert.True(UI(0).reloadUI.canvasGroup.alpha > 0);
        Assert.Equal(5, P(0).currentWeaponMagazineCount);
        Play("wait 0.6");
        Assert.Equal(6, P(0).currentWeaponMagazineCount);
        Assert.Equal(0, GreyBullets(0));
        Assert.Equal(0, UI(0).reloadUI.canvasGroup.alpha);
    }

    [Fact]
    public void GrenadeBurstsNearPlayer2()
    {
        Arena();
        // Throwing toward (4, 1) leaves 1 of the 2 grenade blocks; two seconds later the second
        // player has 3 health and 5 projectiles exist.
        Play("mouse 4 1", "tap Mouse1", "wait 0.1");
        Assert.Equal(1, Blocks(UI(0).grenadeUI));
        Play("wait 2");
        Assert.Equal(3, P(1).currentHealth);
        Assert.Equal(5, Count("Projectile(Clone)"));
        // The grenade hears only the first resume of its thrower.
        GrenadeController grenade = Object.FindObjectOfType<GrenadeController>();
        // Q starts a rewind and E resumes; the first resume sets hasBeenReset, and once the flag
        // is cleared a second Q and E leave it false.
        Play("wait 0.5", "tap Q", "wait 0.1", "tap E");
        Assert.True(grenade.hasBeenReset);
        grenade.hasBeenReset = false;
        Play("tap Q", "wait 0.1", "tap E");
        Assert.False(grenade.hasBeenReset);
    }

    [Fact]
    public void PickupAppearsFadesInAndGivesItsResource()
    {
        Arena();
        // Waits in 0.02-second steps until a pickup spawns, so the test runs for as long as the
        // spawn takes.
        while (!Object.FindObjectOfType<PickupController>())
            Play("wait 0.02");
        PickupController pickup = Object.FindObjectOfType<PickupController>();
        // With one pickup out 3 positions are vacant; taking it frees its position again, which
        // gives 4.
        Assert.Equal(3, GameManager.manager.vacantPickupPositions.Count);
        float y = pickup.transform.position.y;
        Play("wait 1.1");
        Assert.True(pickup.GetComponent<Collider2D>().enabled);
        // After 1.1 seconds the collider is already on while the alpha is still between 0.01 and
        // 0.9, partway through the fade.
        Assert.InRange(pickup.GetComponent<SpriteRenderer>().color.a, 0.01f, 0.9f);
        Assert.NotEqual(y, pickup.transform.position.y);
        // The type is read before the pickup is taken: a health pickup raises health from 5 to 6,
        // any other raises grenades from 2 to 3.
        bool health = pickup.resourceType == PickupController.ResourceType.HEALTH;
        P(0).transform.position = pickup.transform.position;
        Play("wait 0.1");
        // The pickup converts to false once it has been destroyed by being taken.
        Assert.False(pickup);
        Assert.Equal(health ? 6 : 5, P(0).currentHealth);
        Assert.Equal(health ? 2 : 3, P(0).currentGrenadeCount);
        Assert.Equal(4, GameManager.manager.vacantPickupPositions.Count);
    }

    [Fact]
    public void RewindSendsOnlyThatPlayerBackUntilResumed()
    {
        Arena();
        Play("down D", "wait 1", "up D", "wait 0.2");
        // Over 0.6 seconds of rewind the first player's clock must go back more than 0.5 seconds
        // and the player 0.3 to 0.6 units to the left, while the second player's clock keeps
        // running forward.
        float clock = ClockOf(0).time;
        float x = P(0).transform.position.x;
        Play("tap Q", "wait 0.6");
        Assert.InRange(P(0).transform.position.x, x - 0.6f, x - 0.3f);
        Assert.True(ClockOf(0).time < clock - 0.5f);
        Assert.True(ClockOf(1).time > clock);
        Assert.True(UI(0).rewindUI.canvasGroup.alpha > 0);
        x = P(0).transform.position.x;
        // After E the clock's localTimeScale is back at 1 and the player stays close to where the
        // rewind left them.
        Play("tap E", "wait 0.5");
        Assert.Equal(1, ClockOf(0).localTimeScale);
        Assert.InRange(P(0).transform.position.x, x - 0.05f, x + 0.2f);
        // Rewound from mid-jump to standing, the body resumes standing, not with the jump's speed.
        Play("tap W", "wait 0.1", "tap Q", "wait 0.3", "tap E", "wait 0.3");
        Assert.InRange(P(0).transform.position.y, 0.95f, 1.05f);
    }

    [Fact]
    public void RewindUndoesShotsThrowsAndWounds()
    {
        Arena();
        ShootP2();
        // Q and LTAxis at 1 are held together for 0.6 seconds, which must undo the shot and the
        // throw: 6 bullets, 2 grenades, no grenade or projectile, health back to 5 and no blood.
        Play("tap Mouse1", "wait 0.2", "tap Q", "axis LTAxis 1", "wait 0.6");
        Assert.Equal(6, P(0).currentWeaponMagazineCount);
        Assert.Equal(0, GreyBullets(0));
        Assert.Equal(2, Blocks(UI(0).grenadeUI));
        Assert.Equal(0, Count("Grenade(Clone)") + Count("Projectile(Clone)"));
        Assert.Equal(5, P(1).currentHealth);
        Assert.Equal(0, Count("Blood(Clone)"));
    }

    [Fact]
    public void DeathSlowsTheWorldTakesALifeAndRewindsTheDead()
    {
        Arena();
        // Four hits and a fifth shot take the second player from 5 health to 0.
        for (int i = 0; i < 4; i++)
            ShootP2();
        Play("tap Mouse0", "wait 0.2");
        Assert.True(P(1).isDead);
        // Death slows the global clock to 0.3 and leaves 1 life with no blocks; 2.5 seconds later
        // the dead player's clock runs at -1 under the death rewind slider, and 5 seconds after
        // that they are alive with 5 health.
        Assert.Equal(0.3f, TimeObjectManager.instance.globalClock.localTimeScale);
        Assert.Equal(1, P(1).currentLives);
        Assert.Equal(0, Blocks(UI(1).livesUI));
        Play("wait 2.5");
        Assert.Equal(-1, ClockOf(1).localTimeScale);
        Assert.True(TimeObjectManager.instance.deathRewindSliderController.canvasGroup.alpha > 0);
        Play("wait 5");
        Assert.False(P(1).isDead);
        Assert.False(TimeObjectManager.instance.isInDeathRewind);
        Assert.Equal(5, P(1).currentHealth);
    }

    [Fact]
    public void InverseDeathRevivesWithHealth()
    {
        Arena();
        // With LTAxis held at 1 from the 2-second mark, the five hits kill the second player; 8
        // seconds later all 5 splashes are gone and the player is alive with 1 health, not 5.
        Play("wait 2", "axis LTAxis 1", "wait 0.1");
        ShootP2FiveTimes();
        Assert.Equal(5, Count("Blood(Clone)"));
        Assert.True(P(1).isDead);
        Assert.Equal(1, P(1).currentLives);
        Play("wait 8");
        Assert.Equal(0, Count("Blood(Clone)"));
        Assert.False(P(1).isDead);
        Assert.Equal(1, P(1).currentHealth);
    }

    [Fact]
    public void RoundEndsAndBothReadyStartsTheNext()
    {
        // With 1 life a single death ends the round, and the score reads 1 and 0 with three spaces
        // on each side of the dash.
        Arena("lives 1");
        ShootP2FiveTimes();
        Assert.True(GameManager.manager.isRoundOver);
        Assert.Equal("1   -   0", Label("Score").text);
        // Return readies the first player, shown in green, and JoystickButton7 readies the second;
        // with both ready the next round starts with 5 health while winCounts keeps the 1 to 0.
        Play("wait 2", "tap Return", "wait 0.1");
        Assert.Equal(1, GameManager.manager.roundText.GetComponent<RoundTextManger>().canvasGroup.alpha);
        Assert.Equal(Color.green, Label("Player1Ready").color);
        Play("tap JoystickButton7", "wait 0.1");
        Assert.False(GameManager.manager.isRoundOver);
        Assert.Equal(5, P(1).currentHealth);
        Assert.Equal(new[] { 1, 0 }, GameStarter.manager.winCounts);
    }

    [Fact]
    public void MatchEndsWithTheWinnerAndReturnsToAFreshMenu()
    {
        // With first to 1 win, the same death ends the match and the score line names the winner.
        Arena("name1 Ann", "wins 1", "lives 1");
        ShootP2FiveTimes();
        Assert.Equal("Ann wins.", Label("Score").text);
        // Both ready keys load the menu again, where player1Name is back to Player1 and winCounts
        // is null, so nothing of the match carries over.
        Play("tap Return", "tap JoystickButton7", "wait 0.1");
        Assert.NotNull(GameObject.Find("Title"));
        Assert.Equal("Player1", GameStarter.manager.player1Name);
        Assert.Null(GameStarter.manager.winCounts);
    }
}
