/*
 * The host's part of the start: builds scene 0, the menu, and scene 1, the arena, in code, as the
 * Unity editor would have laid them out. Art is left blank; audio clips only have a length.
 */
using System.Collections.Generic;
using Chronos;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene(0, BuildMenu);
        Host.RegisterScene(1, BuildArena);
    }

    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static CanvasGroup Hidden(GameObject go)
    {
        CanvasGroup group = go.AddComponent<CanvasGroup>();
        group.alpha = 0;
        return group;
    }

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static T Timed<T>(GameObject go, string clockKey) where T : Component
    {
        go.AddComponent<Timeline>().globalClockKey = clockKey;
        return go.AddComponent<T>();
    }

    static GameObject Prefab(GameObject go)
    {
        Host.MakePrefab(go);
        return go;
    }

    static void BuildMenu()
    {
        Transform canvas = Make("Canvas").transform;
        GameStarter starter = Make("GameStarter").AddComponent<GameStarter>();
        starter.firstToWinText = Label("FirstToWinText", canvas, "First to 3 wins: ");
        starter.LivesText = Label("LivesText", canvas, "2 Starting Lives: ");

        GameObject title = new GameObject("Title", typeof(RectTransform));
        title.transform.SetParent(canvas);
        TitleTextFlipper flipper = title.AddComponent<TitleTextFlipper>();
        flipper.rectTransform = (RectTransform)title.transform;
        flipper.text = title.AddComponent<Text>();
        flipper.text.text = "TIME DUEL";
        flipper.text.color = Color.black;
        flipper.rotateSpeed = 1;
    }

    static void BuildArena()
    {
        Make("Main Camera", null, 0, 4, "MainCamera").AddComponent<Camera>();

        GlobalClock world = Make("WorldClock").AddComponent<GlobalClock>();
        world.key = "World";
        Clock[] playerClocks = new Clock[2];
        for (int i = 0; i < 2; i++)
        {
            GlobalClock clock = Make("Player" + (i + 1) + "Clock").AddComponent<GlobalClock>();
            clock.key = "Player" + (i + 1);
            clock.parentKey = "World";
            playerClocks[i] = clock;
        }

        // The stage: a floor, side walls and a ceiling that keep blasts in, two platforms, a low
        // ledge to crouch under, and a platform that bobs.
        Transform stage = Make("Stage").transform;
        Box(Make("Floor", stage, 0, -0.5f, "Stage"), 30, 1);
        Box(Make("LeftWall", stage, -15.5f, 7.5f, "Stage"), 1, 17);
        Box(Make("RightWall", stage, 15.5f, 7.5f, "Stage"), 1, 17);
        Box(Make("Ceiling", stage, 0, 15.5f, "Stage"), 32, 1);
        Box(Make("LeftPlatform", stage, -8, 3, "Stage"), 5, 0.5f);
        Box(Make("RightPlatform", stage, 8, 3, "Stage"), 5, 0.5f);
        Box(Make("Ledge", stage, -12.5f, 1.75f, "Stage"), 4, 0.5f);
        GameObject mover = Make("MovingPlatform", stage, 0, 5.5f, "Stage");
        Box(mover, 4, 0.5f);
        mover.AddComponent<StageMover>();

        // Prefabs.
        GameObject projectile = Make("Projectile");
        ProjectileController projectileController = projectile.AddComponent<ProjectileController>();
        GameObject trail = Make("Trail", projectile.transform, 0, 0, "Projectile");
        GameObject bullet = Make("Bullet", projectile.transform, 0, 0, "Projectile");
        TrailController trailController = Timed<TrailController>(trail, "World");
        trailController.projectileController = projectileController;
        LineRenderer line = trail.AddComponent<LineRenderer>();
        Box(trail, 0.1f, 0.1f, true);
        trail.AddComponent<Rigidbody2D>().gravityScale = 0;
        BulletController bulletController = Timed<BulletController>(bullet, "World");
        bulletController.projectileController = projectileController;
        bulletController.line = line;
        bulletController.stageHit = Clip("StageHit", 0.3f);
        bulletController.characterHit = Clip("CharacterHit", 0.3f);
        Box(bullet, 0.2f, 0.2f, true);
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        bullet.AddComponent<SpriteRenderer>();
        bullet.AddComponent<AudioSource>();
        projectileController.bullet = bullet;
        projectileController.trail = trail;
        Prefab(projectile);

        GameObject grenade = Make("Grenade", null, 0, 0, "Grenade");
        Timed<GrenadeController>(grenade, "World").projectilePrefab = projectile;
        grenade.AddComponent<Rigidbody2D>();
        Box(grenade, 0.3f, 0.3f);
        grenade.AddComponent<SpriteRenderer>();
        grenade.AddComponent<AudioSource>();
        grenade.AddComponent<ParticleSystem>();
        Prefab(grenade);

        GameObject blood = Make("Blood");
        Timed<TimeParticleController>(blood, "World");
        blood.AddComponent<ParticleSystem>().duration = 0.5f;
        GameObject impact = Make("BulletImpact");
        Timed<TimeParticleController>(impact, "World");
        impact.AddComponent<ParticleSystem>().duration = 0.5f;
        impact.AddComponent<AudioSource>();

        GameObject[] pickups = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            pickups[i] = Make(i == 0 ? "HealthPickup" : "GrenadePickup", null, 0, 0, "Pickup");
            PickupController pickup = pickups[i].AddComponent<PickupController>();
            pickup.resourceType = i == 0 ? PickupController.ResourceType.HEALTH : PickupController.ResourceType.GRENADE;
            pickup.value = 1;
            pickups[i].AddComponent<SpriteRenderer>();
            Box(pickups[i], 0.5f, 0.5f, true).enabled = false;
            Prefab(pickups[i]);
        }

        GameObject[] blocks = new GameObject[4];
        string[] blockNames = { "HealthBlock", "GrenadeBlock", "BulletBlock", "LifeBlock" };
        for (int i = 0; i < 4; i++)
        {
            blocks[i] = Make(blockNames[i]);
            blocks[i].AddComponent<Image>().color = i == 2 ? new Color(1, 0.8f, 0) : Color.white;
            Prefab(blocks[i]);
        }

        // The managers and the overlays.
        Transform canvas = Make("Canvas").transform;
        GameObject roundText = Make("RoundText", canvas);
        RoundTextManger round = roundText.AddComponent<RoundTextManger>();
        round.readySound = Clip("Ready", 0.5f);
        round.player1Name = Label("Player1Name", roundText.transform, "");
        round.player2Name = Label("Player2Name", roundText.transform, "");
        round.player1ReadyText = Label("Player1Ready", roundText.transform, "Ready");
        round.player2ReadyText = Label("Player2Ready", roundText.transform, "Ready");
        round.scoreText = Label("Score", roundText.transform, "");
        round.canvasGroup = Hidden(roundText);
        roundText.AddComponent<AudioSource>();

        GameObject managerObject = Make("GameManager");
        GameManager manager = managerObject.AddComponent<GameManager>();
        manager.bloodPrefab = Prefab(blood);
        manager.bulletImpactPrefab = Prefab(impact);
        manager.healthPickup = pickups[0];
        manager.grenadePickup = pickups[1];
        manager.healthBlockUIPrefab = blocks[0];
        manager.grenadeUIPrefab = blocks[1];
        manager.bulletUIPrefab = blocks[2];
        manager.livesUIPrefab = blocks[3];
        manager.roundText = roundText;
        manager.vacantPickupPositions = new List<Transform>();
        manager.pickUpSpawnTimerRange = new[] { 3, 6 };
        manager.stagePickupPositions = Make("PickupPositions", managerObject.transform).transform;
        float[,] spots = { { -8, 3.6f }, { 8, 3.6f }, { -1, 0.4f }, { 1, 0.4f } };
        for (int i = 0; i < 4; i++)
            Make("PickupPosition" + i, manager.stagePickupPositions, spots[i, 0], spots[i, 1]);

        GameObject timeManagerObject = Make("TimeObjectManager");
        TimeObjectManager timeManager = timeManagerObject.AddComponent<TimeObjectManager>();
        timeManager.globalClock = world;
        timeManager.playerClocks = playerClocks;
        GameObject deathSlider = Make("DeathRewindSlider", canvas);
        DeathRewindSliderController death = deathSlider.AddComponent<DeathRewindSliderController>();
        death.slider = deathSlider.AddComponent<Slider>();
        death.canvasGroup = Hidden(deathSlider);
        death.timerText = Label("Timer", deathSlider.transform, "");
        death.titleText = Label("RewindTitle", canvas, "REWIND");
        Hidden(death.titleText.gameObject);
        timeManager.deathRewindSliderController = death;

        for (int i = 0; i < 2; i++)
            BuildPlayer(i, projectile, grenade, canvas);
    }

    static void BuildPlayer(int dimension, GameObject projectile, GameObject grenade, Transform canvas)
    {
        string key = "Player" + (dimension + 1);
        GameObject player = Make(key, null, dimension == 0 ? -4 : 4, 1, "Character");
        PlayerController controller = Timed<PlayerController>(player, key);
        controller.isController = dimension == 1;
        controller.timeDimension = dimension;
        controller.hurtSound = Clip("Hurt", 0.3f);
        Rigidbody2D body = player.AddComponent<Rigidbody2D>();
        body.mass = 0.2f;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        Box(player, 1, 2);
        player.AddComponent<AudioSource>();

        GameObject look = Make("Body", player.transform);
        look.transform.localScale = new Vector3(1, 2, 1);
        look.AddComponent<SpriteRenderer>();
        look.AddComponent<TimelineChild>();
        look.AddComponent<TimelineObject>().timeDimension = dimension;

        controller.gunPivot = Make("GunPivot", player.transform, 0, 0.1f);
        controller.gunPivot.AddComponent<Timeline>().globalClockKey = key;
        controller.gun = Make("Gun", controller.gunPivot.transform);
        controller.gun.AddComponent<SpriteRenderer>();
        controller.gun.AddComponent<TimelineChild>();
        Box(controller.gun, 0.6f, 0.2f).enabled = false;
        controller.gun.AddComponent<Rigidbody2D>().simulated = false;
        if (dimension == 0)
            controller.gun.AddComponent<GunController>();
        controller.bulletSpawnLocation = Make("BulletSpawnLocation", controller.gunPivot.transform, 1, 0).transform;

        GameObject ground = Make("GroundCollider", player.transform, 0, -1);
        controller.groundCollider = Box(ground, 0.8f, 0.2f, true);
        ground.AddComponent<GroundColliderController>();

        controller.weapon = ScriptableObject.CreateInstance<Weapon>();
        controller.weapon.projectilePrefab = projectile;
        controller.weapon.weaponSound = Clip("Shot", 0.3f);
        controller.weapon.weaponOutOfAmmoSound = Clip("OutOfAmmo", 0.2f);
        controller.weapon.weaponReloadSound = Clip("Reload", 1);
        controller.weapon.magazineSize = 6;
        controller.weapon.shootDelay = 0.2f;
        controller.grenade = ScriptableObject.CreateInstance<Weapon>();
        controller.grenade.projectilePrefab = grenade;
        controller.grenade.weaponSound = Clip("Explosion", 1);
        controller.grenade.magazineSize = 2;

        GameObject ui = Make(key + "UI", canvas);
        PlayerUIManager manager = ui.AddComponent<PlayerUIManager>();
        manager.timeDimension = dimension;
        manager.healthUI = Make("Health", ui.transform);
        manager.grenadeUI = Make("Grenades", ui.transform);
        manager.weaponMagazineUI = Make("Magazine", ui.transform);
        manager.livesUI = Make("Lives", ui.transform);
        manager.rewindUI = SliderUI("RewindSlider", ui.transform, SliderController.SliderType.Rewind);
        manager.reloadUI = SliderUI("ReloadSlider", ui.transform, SliderController.SliderType.Reload);
    }

    static SliderController SliderUI(string name, Transform parent, SliderController.SliderType type)
    {
        GameObject go = Make(name, parent);
        SliderController slider = go.AddComponent<SliderController>();
        slider.slider = go.AddComponent<Slider>();
        slider.canvasGroup = Hidden(go);
        slider.sliderType = type;
        return slider;
    }
}
