/*
 * The rules and error paths that the jobs rest on, one case each.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Each case starts from a fresh menu, as JobTests does, and checks one rule: the limits of a
/// rewind, menu input, ammo and the fire delay, and what dead or rewinding players may still do.
/// </summary>
public class RuleTests : Game
{
    [Fact]
    public void RewindStopsAtTheLastResumeAndAStrayResumeKeepsTheLimit()
    {
        Arena();
        // A rewind and resume set rewindTimestamp past 1; a second E with no rewind running must
        // leave that value unchanged.
        Play("wait 1", "tap Q", "wait 0.3", "tap E", "wait 1");
        float limit = TimeObjectManager.players[0].rewindTimestamp;
        Assert.True(limit > 1);
        Play("tap E", "wait 0.1");
        Assert.Equal(limit, TimeObjectManager.players[0].rewindTimestamp);
        float start = ClockOf(0).time;
        // Q rewinds from start down to limit, which takes start - limit seconds, then the clock
        // runs forward for the rest of the 1.5 seconds; for example start = limit + 1 ends near
        // limit + 0.5.
        Play("tap Q", "wait 1.5");
        Assert.False(TimeObjectManager.players[0].isRewinding);
        Assert.InRange(ClockOf(0).time, limit + 1.5f - (start - limit) - 0.05f, limit + 1.5f - (start - limit) + 0.05f);
    }

    [Fact]
    public void EventsOfOneDimensionNeverReachTheOther()
    {
        Arena();
        int heard0 = 0, heard1 = 0;
        // Listeners are kept per index: the first player's rewind and resume must reach index 0
        // once and index 1 not at all, for either event.
        TimeObjectManager.StartListening("ResetTimeline", () => heard0++, 0);
        TimeObjectManager.StartListening("ResetTimeline", () => heard1++, 1);
        TimeObjectManager.StartListening("RewindTrigger", () => heard1++, 1);
        Play("tap Q", "wait 0.2", "tap E");
        Assert.Equal(1, heard0);
        Assert.Equal(0, heard1);
    }

    [Fact]
    public void MenuKeepsFirstToZeroAndIgnoresNonNumbers()
    {
        // First to 0 wins is accepted as a value, but start then does nothing and the title stays.
        Play("wins 0", "start");
        Assert.NotNull(GameObject.Find("Title"));
        // Input that is not a whole number, such as x or 1.5, is ignored, which keeps 0 wins and
        // the 2 starting lives.
        Play("wins x", "lives 1.5");
        Assert.Equal(0, GameStarter.manager.firstToWinsCount);
        Assert.Equal("First to 0 wins: ", Label("FirstToWinText").text);
        Assert.Equal(2, GameStarter.manager.startingLives);
        Assert.Equal("2 Starting Lives: ", Label("LivesText").text);
    }

    [Fact]
    public void ShotsNeedBulletsAndTheDelayAndAFullMagazineIsNotReloaded()
    {
        Arena();
        // A click 0.05 seconds after a shot makes no projectile, while gaps of 0.3 seconds are
        // long enough.
        Play("tap Mouse0", "wait 0.05", "tap Mouse0", "wait 0.3");
        Assert.Equal(1, Count("Projectile(Clone)"));
        // Six shots empty the magazine, so the seventh click adds no projectile and plays the
        // out-of-ammo sound.
        for (int i = 0; i < 5; i++)
            Play("tap Mouse0", "wait 0.3");
        Play("tap Mouse0", "wait 0.3");
        Assert.Equal(6, Count("Projectile(Clone)"));
        Assert.Equal(P(0).weapon.weaponOutOfAmmoSound, P(0).GetComponent<AudioSource>().lastPlayed);
        // R pressed with a full magazine after the finished reload must not start another reload.
        Play("tap R", "wait 1.1", "tap R", "wait 0.1");
        Assert.Equal(6, P(0).currentWeaponMagazineCount);
        Assert.False(TimeObjectManager.players[0].isReloading);
    }

    [Fact]
    public void ARewindCancelsAReload()
    {
        Arena();
        // A rewind 0.2 seconds into the reload ends it: 1.2 seconds later the magazine still holds
        // 5 and the overlay is hidden.
        Play("tap Mouse0", "wait 0.5", "tap R", "wait 0.2", "tap Q", "wait 0.1", "tap E", "wait 1.2");
        Assert.False(TimeObjectManager.players[0].isReloading);
        Assert.Equal(0, UI(0).reloadUI.canvasGroup.alpha);
        Assert.Equal(5, P(0).currentWeaponMagazineCount);
    }

    [Fact]
    public void ADeadPlayerTakesNoPickupAndBleedsNoMore()
    {
        Arena("lives 1");
        ShootP2FiveTimes();
        // A health pickup placed on the dead player stays for 1.2 seconds, and a direct Bleed call
        // adds no splash to the 5 left by the hits.
        GameObject pickup = Object.Instantiate(GameManager.manager.healthPickup, P(1).transform);
        Play("wait 1.2");
        P(1).Bleed(Vector2.up);
        Play("wait 0.1");
        Assert.True(pickup);
        Assert.Equal(0, P(1).currentHealth);
        Assert.Equal(5, Count("Blood(Clone)"));
    }

    [Fact]
    public void ABulletSetsOffAGrenade()
    {
        Arena();
        // The grenade is shot where it lies 0.6 seconds after the throw, well before the 2 seconds
        // the burst took in JobTests; its sprite goes off and the second player drops to 3 health.
        Play("mouse 4 1", "tap Mouse1", "wait 0.6");
        GrenadeController grenade = Object.FindObjectOfType<GrenadeController>();
        Vector3 at = grenade.transform.position;
        Play("mouse " + at.x + " " + at.y, "tap Mouse0", "wait 0.2");
        Assert.False(grenade.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(3, P(1).currentHealth);
    }

    [Fact]
    public void AGrenadeGoingOffAgainAfterARewindOverItsBlastPushesAwayAgain()
    {
        Arena();
        // The grenade is thrown to (-3.5, -2), near the first player; after a 0.3-second rewind
        // and resume past its blast, the player must end left of x = -5.
        Play("mouse -3.5 -2", "tap Mouse1", "wait 2.2", "tap Q", "wait 0.3", "tap E", "wait 0.6");
        Assert.True(P(0).transform.position.x < -5);
    }

    [Fact]
    public void ATrailIsSwitchedOffOnlyByItsOwnHitObject()
    {
        Arena();
        ShootP2();
        TrailController trail = Object.FindObjectOfType<TrailController>();
        // At (0, -0.2) the trail still draws; moved onto the second player, whom its shot hit, it
        // switches off.
        trail.transform.position = new Vector3(0, -0.2f);
        Play("wait 0.02");
        Assert.True(trail.GetComponent<LineRenderer>().enabled);
        trail.transform.position = P(1).transform.position;
        Play("wait 0.02");
        Assert.False(trail.GetComponent<LineRenderer>().enabled);
    }

    [Fact]
    public void ARewindDuringTheOthersDeathRewindIsIgnored()
    {
        Arena();
        ShootP2FiveTimes();
        // Q pressed 2.5 seconds after the kill, during the second player's death rewind, leaves
        // the first player's clock at 1.
        Play("wait 2.5", "tap Q", "wait 0.5");
        Assert.True(TimeObjectManager.instance.isInDeathRewind);
        Assert.Equal(1, ClockOf(0).localTimeScale);
    }

    [Fact]
    public void ALastLifeLostWhileRewindingEndsTheRound()
    {
        Arena("lives 1");
        // With LTAxis held, the last life is lost during the rewind; the round still ends, the
        // second player's clock is back at 1 and the first player's win is counted.
        Play("wait 2", "axis LTAxis 1", "wait 0.1");
        ShootP2FiveTimes();
        Assert.True(GameManager.manager.isRoundOver);
        Assert.Equal(1, ClockOf(1).localTimeScale);
        Assert.Equal(new[] { 1, 0 }, GameStarter.manager.winCounts);
    }
}
