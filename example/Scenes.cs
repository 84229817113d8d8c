/*
 * Builds each scene by adding components to new objects and writing their public fields, as a
 * scene file would set them in the inspector. Register puts four builders into Engine.scenes, and
 * Engine.Open destroys the objects that are not kept before it calls the builder for a name. Every
 * object comes from Make, which sets the name, tag, parent and position in that order. MainMenu
 * also runs EndScreen, so the menu gets the loader and the tips. SampleScene assembles the play
 * field and uses Robot for three live robots and for one prefab that it hands to the spawner.
 */
using UnityEngine;
using UnityEngine.UI;
using Issue = BreakAfterTime.MentalIssue;

/// <summary>
/// The host's part that Unity's scene files play: the game's scenes, composed in code from the scripts
/// in src/ with the objects, tags, names and settings that the scripts look up. Art and sound are blank
/// placeholders. The start and the tests build the game through here.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // The keys are the names Engine.Open looks up. winLevel and loseLevel, set further down,
        // name two of them; a name with no entry makes Open log an error and keep the current
        // scene.
        Engine.scenes["MainMenu"] = MainMenu;
        Engine.scenes["SampleScene"] = SampleScene;
        // Both end scenes share one builder, so they differ only by the active scene's name.
        Engine.scenes["WinGame"] = EndScreen;
        Engine.scenes["LoseGame"] = EndScreen;
    }

    public static GameObject Make(string name, Vector3 at, Transform parent = null, string tag = "Untagged")
    {
        var made = new GameObject(name) { tag = tag };
        // position is assigned after SetParent, so at is a world point. The children below pass
        // their parent's position for that reason.
        made.transform.SetParent(parent);
        made.transform.position = at;
        return made;
    }

    /// <summary>
    /// 24000 samples at 48000 Hz on one channel make a clip 0.5 s long. That is 25 frames at the
    /// engine's fixed 0.02 s step. No reader is given, so Engine.Run never feeds these clips.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 24000, 1, 48000, false);

    static void MainMenu()
    {
        GameObject music = Make("Music", Vector3.zero);
        music.AddComponent<AudioSource>();
        var player = music.AddComponent<WeloveAudioPlayer>();
        player.m_MusicProjectProductionCode = "healer";
        player.m_StartupMusicPage = "STANDARD";
        var control = music.AddComponent<MusicCtrl>();
        control.win = Clip("WinSting");
        control.lose = Clip("LoseSting");

        var menu = Make("MainMenu", Vector3.zero).AddComponent<MainMenu>();
        menu.logo = Make("Logo", Vector3.zero, menu.transform);
        menu.logoDisplayTime = 2;
        // This puts the LevelLoader and Tips objects into the menu scene as well.
        EndScreen();
    }

    /// <summary>A click goes on to SampleScene; a tip shows meanwhile.</summary>
    static void EndScreen()
    {
        Make("LevelLoader", Vector3.zero).AddComponent<LevelLoader>().delayUntilnteract = 1;
        var tips = Make("Tips", Vector3.zero).AddComponent<RandomTips>();
        // ConvertAll makes one child of Tips per name, and lines keeps the array's order.
        tips.lines = System.Array.ConvertAll(new[] { "TipWalkToBrokenRobots", "TipClickToHeal", "TipWorkingRobotsFeedTheFlower" },
            line => Make(line, Vector3.zero, tips.transform));
    }

    static void SampleScene()
    {
        // The MainCamera tag is what Camera.main searches for. The camera sits 12 up and 10 back,
        // pitched 50 degrees down about x.
        Make("MainCamera", new Vector3(0, 12, -10), null, "MainCamera").AddComponent<Camera>().transform.rotation = Quaternion.Euler(50, 0, 0);
        Make("PostFX", Vector3.zero, null, "PostFXquad").AddComponent<Renderer>();
        foreach (string sound in new[] { "BreakSound1", "BreakSound2", "FixSound", "AnxietySound" })
        {
            var source = Make(sound, Vector3.zero, null, "soundplay").AddComponent<AudioSource>();
            source.clip = Clip(sound);
            // Only AnxietySound loops. With loop set, isPlaying stays true after Play. The others
            // report playing for 0.5 s, which is 25 frames.
            source.loop = sound == "AnxietySound";
        }

        GameObject healer = Make("Healer", new Vector3(0, 0, -2));
        healer.AddComponent<Rigidbody>();
        healer.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        healer.AddComponent<Movement>().speed = 5;
        var heal = healer.AddComponent<Healer>();
        heal.healDistance = 2;
        heal.panicRadiusMin = 1;
        heal.panicRadiusMax = 5;
        heal.panicLightRadiusMin = 0.2f;
        heal.panicLightRadiusMax = 1;
        heal.panicRadiusSpeed = 1;
        // The radius starts at panicRadiusMin.
        heal.panicRadiusNow = 1;
        healer.AddComponent<PhysicsTweaker>();

        // JitterArea has extents (7, 2, 6) and encloses TargetArea's (6, 2, 5), since both are
        // centred at the origin. The stations at x = ±4, z = 2 lie inside both.
        Make("JitterArea", Vector3.zero, null, "jitterArea").AddComponent<BoxCollider>().size = new Vector3(14, 4, 12);
        Make("TargetArea", Vector3.zero, null, "targetArea").AddComponent<BoxCollider>().size = new Vector3(12, 4, 10);
        foreach (float x in new[] { -4f, 4f })
        {
            var station = Make(x < 0 ? "StationLeft" : "StationRight", new Vector3(x, 0, 2)).AddComponent<Workstation>();
            station.capacity = 2;
            station.gameObject.AddComponent<BoxCollider>().size = new Vector3(3, 2, 3);
            // The water point is 1 up and 1.5 further along z than its station.
            station.waterTarget = Make("Water", new Vector3(x, 1, 3.5f), station.transform).transform;
        }

        var flower = Make("Flower", new Vector3(0, 0, 5)).AddComponent<FlowerScore>();
        flower.maxScore = 50;
        flower.scoreLoseSpeed = 1;
        flower.winLevel = "WinGame";
        flower.loseLevel = "LoseGame";
        flower.leavesHolder = Make("Leaves", flower.transform.position, flower.transform).transform;
        for (int i = 0; i < 8; i++)
        {
            // Each Blade sits two levels below Leaves, under its own Leaf0 to Leaf7 object.
            GameObject blade = Make("Blade", flower.transform.position, Make("Leaf" + i, flower.transform.position, flower.leavesHolder).transform);
            blade.AddComponent<Animator>();
            blade.AddComponent<Renderer>();
        }
        Make("Score", Vector3.zero).AddComponent<Text>().gameObject.AddComponent<DebugText>();

        // The tutorial robot starts at StationLeft's centre, inside that 3×2×3 box. Its remaining
        // of 6 is the smallest of the three robots.
        flower.tutorialRobot = Robot("TutorialRobot", new Vector3(-4, 0, 2), 6).GetComponent<RobotLogic>();
        Robot("Robot1", new Vector3(4, 0, -1), 8);
        Robot("Robot2", new Vector3(-2, 0, -4), 14);
        GameObject prefab = Robot("Robot", Vector3.zero, 10);
        // Make has already put the prefab into the scene, and MakePrefab takes it out again. This
        // must come after the build so the template is neither run nor found.
        Engine.MakePrefab(prefab);
        var spawner = Make("Spawner", new Vector3(0, 0, -5)).AddComponent<Spawner>();
        spawner.toSpawn = prefab;
        // tillSpawn starts equal to the interval rather than at zero.
        spawner.timeInterval = spawner.tillSpawn = 15;
        spawner.spawnLimit = 2;

        Make("Fan", new Vector3(6, 0, 6)).AddComponent<turnaround>();
        Make("Vision", Vector3.zero).AddComponent<VisionRestrict>();
    }

    /// <summary>A robot as the game's prefab has it; its countdown is armed through remaining.</summary>
    public static GameObject Robot(string name, Vector3 at, float remaining)
    {
        GameObject robot = Make(name, at);
        robot.AddComponent<Rigidbody>();
        robot.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var breaks = robot.AddComponent<BreakAfterTime>();
        breaks.originalMass = 1;
        breaks.minTime = 8;
        breaks.maxTime = 20;
        breaks.remaining = remaining;
        breaks.stopDrunk = true;
        // The six chances sum to 9, not to 1 or 100.
        foreach (var (issue, chance) in new[] { (Issue.Anxiety, 2f), (Issue.Mania, 2f), (Issue.Depression, 1f), (Issue.Panic, 2f), (Issue.Suicidal, 1f), (Issue.Delusion, 1f) })
            breaks.issues.Add(new BreakAfterTime.IssueConfig { issue = issue, chance = chance });
        // In both configurations, safeDistance is 2 more than minDistance.
        breaks.runFromPlayerConf = new BreakAfterTime.RunFrom { speed = 1.5f, minDistance = 4, safeDistance = 6 };
        breaks.runFromWorkConf = new BreakAfterTime.RunFrom { speed = 1, minDistance = 3, safeDistance = 5 };
        breaks.jitterLongInterval = 1.5f;
        breaks.jitterShortInterval = 0.4f;
        breaks.jitterLongDistance = 5;
        breaks.jitterShortDistance = 1;
        breaks.jittersCount = 4;

        var logic = robot.AddComponent<RobotLogic>();
        logic.scoreWhenWorking = 1;
        logic.scoreWhenBroken = -1;
        logic.scoreInterval = 1;
        robot.AddComponent<MoveAI>().speed = 2;
        var drunk = robot.AddComponent<DrunkAi>();
        drunk.speed = 0.3f;
        drunk.timeMin = 1;
        drunk.timeMax = 3;
        var look = robot.AddComponent<LookAtControl>();
        // The head is one unit above the robot's own world point.
        look.lookAtMovementNode = Make("Head", at + Vector3.up, robot.transform).transform;
        look.lookAtHealer = true;
        look.rotationSpeed = 180;
        var visuals = robot.AddComponent<RobotVisuals>();
        visuals.normalPaint = Color.white;
        visuals.panicPaint = new Color(0.6f, 0, 0.8f);
        visuals.anxietyPaint = new Color(1, 0.8f, 0);
        visuals.maniaPaint = new Color(1, 0, 0);
        visuals.body = Make("Body", at, robot.transform).transform;
        visuals.body.gameObject.AddComponent<Renderer>();
        visuals.ps = Make("Sparks", at, robot.transform).AddComponent<ParticleSystem>();
        robot.AddComponent<PhysicsTweaker>();
        return robot;
    }
}
