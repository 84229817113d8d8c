/*
 * Drives the game's scenes frame by frame and checks what each job does: a test opens a scene
 * through the GameTest base, counts out frames with Engine.Run, feeds input with Input.SetAxis or
 * Input.Release, then asserts on positions, component fields, the active scene name or the
 * captured log. Objects are looked up by the names the scene builder gives, so renaming a scene
 * object breaks these lookups. A few tests build lone objects with Scenes.Make instead, so only
 * the components they add take part.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BreakAfterTime.MentalIssue;

/// <summary>One test for each job of the game (J1 to J16), through the scenes as the start builds them.</summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Reads the active page names from the player's status object so tests can compare them as
    /// plain arrays.
    /// </summary>
    static string[] Pages(WeloveAudioPlayer player) => player.WlaGetActivePages().active_pages;

    [Fact]
    public void J1_TheAxesWalkTheHealerAndAHeavyBodyStopsIt()
    {
        Open("SampleScene");
        Transform healer = Find("Healer").transform;
        // With the axis at 1, 50 frames are expected to carry the healer to x = 5 on the row z =
        // -2.
        Input.SetAxis("Horizontal", 1);
        Engine.Run(50);
        Near(new Vector3(5, 0, -2), healer.position);
        // The wall at x = 8 gets a box collider and a mass of 2000 so it blocks the healer, which
        // is expected to stop between x = 6.9 and 7 and to log HIT on contact.
        GameObject wall = Scenes.Make("Wall", new Vector3(8, 0, -2));
        wall.AddComponent<BoxCollider>();
        wall.AddComponent<Rigidbody>().mass = 2000;
        Engine.Run(50);
        Assert.InRange(healer.position.x, 6.9f, 7f);
        Assert.Contains("HIT", log.ToString());
        // A velocity set straight on the body is expected to be gone after one frame, so a push
        // does not keep moving the healer.
        healer.GetComponent<Rigidbody>().velocity = new Vector3(3, 0, 3);
        Engine.Run(1);
        Near(Vector3.zero, healer.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void J2_TheCountdownBreaksARobotAndFixUndoesIt()
    {
        Open("SampleScene");
        Find<FlowerScore>("Flower").tutorialRobot = null;
        var breaks = Find<BreakAfterTime>("Robot1");
        // Keeping only Depression entries makes the issue chosen at break time certain, whatever
        // the random seed gives.
        breaks.issues.RemoveAll(config => config.issue != Depression);
        // With 0.05 seconds left, six frames are expected to run the countdown out and break the
        // robot.
        breaks.remaining = 0.05f;
        Engine.Run(6);
        Assert.True(breaks.IsBroken());
        Assert.Equal(Depression, breaks.currentIssue);
        // Depression is expected to stop the robot (speed override 0) and make it very heavy (mass
        // 1000000); Fix must restore speed 1 and mass 1 and draw a new countdown between minTime
        // and maxTime.
        Assert.Equal(0, breaks.speedOverride);
        Assert.Equal(1000000, Find<Rigidbody>("Robot1").mass);
        Assert.True(Find<AudioSource>("BreakSound1").isPlaying);
        breaks.Fix();
        Assert.False(breaks.IsBroken());
        Assert.Equal(1, breaks.speedOverride);
        Assert.Equal(1, Find<Rigidbody>("Robot1").mass);
        Assert.InRange(breaks.remaining, breaks.minTime, breaks.maxTime);
        // Breaking again with makeHeavy set and fixing at once checks that Fix restores mass 1 on
        // the heavy path too.
        breaks.makeHeavy = true;
        breaks.Break();
        breaks.Fix();
        Assert.Equal(1, Find<Rigidbody>("Robot1").mass);
    }

    [Fact]
    public void J3_ReleasingFire1BesideTheBrokenRobotFixesIt()
    {
        Open("SampleScene");
        // One unit right of the tutorial robot, which starts broken, is within reach, so one
        // released click fixes it and plays the fix sound.
        Find("Healer").transform.position = Find("TutorialRobot").transform.position + new Vector3(1, 0, 0);
        Input.Release("Fire1");
        Engine.Run(1);
        Assert.False(Find<BreakAfterTime>("TutorialRobot").IsBroken());
        Assert.True(Find<AudioSource>("FixSound").isPlaying);
    }

    [Fact]
    public void J4_AFreeRobotWorksAtTheNearestStationUntilItLeavesTheBox()
    {
        Open("SampleScene");
        // After 150 frames Robot1 is expected to have settled at StationRight as its only worker.
        Engine.Run(150);
        var station = Find<Workstation>("StationRight");
        var robot = Find<RobotLogic>("Robot1");
        Assert.Equal(station, robot.station);
        Assert.Equal(new[] { robot }, station.workers);
        // At (4, 0, -4) the robot is outside the station's box; within two frames the station
        // drops it and the robot clears its station.
        robot.transform.position = new Vector3(4, 0, -4);
        Engine.Run(2);
        Assert.Empty(station.workers);
        Assert.Null(robot.station);
    }

    [Fact]
    public void J5_WorkingRobotsFeedTheFlowerAndABrokenOneRaisesThePenaltyMark()
    {
        Open("SampleScene");
        var flower = Find<FlowerScore>("Flower");
        var tutorial = Find<BreakAfterTime>("TutorialRobot");
        // The tutorial robot starts broken with no issue, and that one broken robot is expected to
        // put the penalty mark (negativeScore) at 1.
        Assert.True(tutorial.IsBroken());
        Assert.Equal(None, tutorial.currentIssue);
        Assert.Equal(1, flower.negativeScore);
        // 150 frames of working robots raise the score above 20; setting it to maxScore then
        // switches to WinGame on the next frame.
        Engine.Run(150);
        Assert.True(flower.currentScore > 20);
        flower.currentScore = flower.maxScore;
        Engine.Run(1);
        Assert.Equal("WinGame", Scene);
    }

    [Fact]
    public void J6_TheTextShowsTheScore()
    {
        Open("SampleScene");
        // The score is changed after the scene has started, so the text showing 33 one frame later
        // proves it follows currentScore each frame.
        Find<FlowerScore>("Flower").currentScore = 33;
        Engine.Run(1);
        Assert.Equal("33", Find<Text>("Score").text);
    }

    [Fact]
    public void J7_ADrunkRobotRoamsAndHeadsBackIntoTheTargetArea()
    {
        Open("SampleScene");
        // The drunk robot starts at x = 20, outside the target area, with direction times of 0.1
        // to 0.2 seconds so it picks new headings often.
        GameObject drunk = Scenes.Make("Drunk", new Vector3(20, 0, 0));
        var ai = drunk.AddComponent<DrunkAi>();
        ai.speed = 2;
        ai.timeMin = 0.1f;
        ai.timeMax = 0.2f;
        for (int i = 0; i < 10; i++)
        {
            Engine.Run(10);
            // Each of the ten checks over 100 frames finds a heading with negative x, so every
            // heading chosen outside the area points back toward it; the robot ends below x = 17.
            Assert.True(ai.currentDir.x < 0);
        }
        Assert.True(drunk.transform.position.x < 17);
        // Back at the origin and slowed to 0.1, the robot stays inside the area, where headings
        // over 200 frames are expected to include both signs of x, which shows free roaming.
        drunk.transform.position = Vector3.zero;
        ai.speed = 0.1f;
        var headings = new List<Vector2>();
        for (int i = 0; i < 20; i++)
        {
            Engine.Run(10);
            headings.Add(ai.currentDir);
        }
        Assert.Contains(headings, d => d.x > 0);
        Assert.Contains(headings, d => d.x < 0);
    }

    [Fact]
    public void J8_TheHeadFacesItsWayItsStationOrTheHealer()
    {
        // Before any scene is opened, a lone walker whose look node is itself moves 0.05 along +x
        // each frame; at a turn rate of 360, its forward must face +x after 30 frames.
        GameObject walker = Scenes.Make("Walker", Vector3.zero);
        var look = walker.AddComponent<LookAtControl>();
        look.lookAtMovementNode = walker.transform;
        look.rotationSpeed = 360;
        for (int i = 0; i < 30; i++)
        {
            walker.transform.position += new Vector3(0.05f, 0, 0);
            Engine.Run(1);
        }
        Near(new Vector3(1, 0, 0), walker.transform.rotation * Vector3.forward);

        Open("SampleScene");
        // The tutorial robot starts broken, so after 60 frames its head is expected to face the
        // healer; the height difference is dropped and the tolerance widened to 0.05.
        Transform robot = Find("TutorialRobot").transform, head = Find<LookAtControl>("TutorialRobot").lookAtMovementNode;
        Engine.Run(60);
        Vector3 toHealer = Find("Healer").transform.position - robot.position;
        Near(new Vector3(toHealer.x, 0, toHealer.z).normalized, head.rotation * Vector3.forward, 0.05f);
        // Once fixed, the robot heads for StationLeft, whose water target is moved 20 units along
        // +z, so the head must turn to face nearly +z.
        Find<BreakAfterTime>("TutorialRobot").Fix();
        Find<Workstation>("StationLeft").waterTarget.position = robot.position + new Vector3(0, 1, 20);
        Engine.Run(60);
        Assert.True((head.rotation * Vector3.forward).z > 0.95f);
    }

    [Fact]
    public void J9_ABrokenRobotPulsesItsIssueColourAndItsParticlesStop()
    {
        Open("SampleScene");
        // After 150 frames Robot1 is working: its particles play and its body is plain white.
        Engine.Run(150);
        var visuals = Find<RobotVisuals>("Robot1");
        Assert.True(visuals.ps.isPlaying);
        Assert.Equal(Color.white, visuals.body.GetComponent<Renderer>().material.color);
        // A Mania break stops the particles within one frame and tints the body: red stays at 1
        // while green drops below 0.99.
        Break("Robot1", Mania);
        Engine.Run(1);
        Assert.False(visuals.ps.isPlaying);
        Color paint = visuals.body.GetComponent<Renderer>().material.color;
        Assert.True(paint.r == 1 && paint.g < 0.99f, paint.ToString());
    }

    [Fact]
    public void J10_TheSpawnerCopiesThePrefabUntilItsLimit()
    {
        Open("SampleScene");
        var spawner = Find<Spawner>("Spawner");
        // With the first spawn due at once and short intervals, exactly two Robot(Clone) objects
        // after 30 frames are taken as the spawner's limit.
        spawner.tillSpawn = 0;
        spawner.timeInterval = 0.1f;
        Engine.Run(30);
        GameObject[] copies = Engine.Objects().Where(g => g.name == "Robot(Clone)").ToArray();
        Assert.Equal(2, copies.Length);
        Assert.All(copies, copy => Assert.True(copy.GetComponent<BreakAfterTime>().remaining < 10));
    }

    [Fact]
    public void J11_TheEndScreensLoadTheirScenesAndAClickPlaysAgain()
    {
        // On the lose screen, 60 frames let the click delay pass, so a Fire1 release then loads
        // SampleScene.
        Open("LoseGame");
        Engine.Run(60);
        Input.Release("Fire1");
        Engine.Run(1);
        Assert.Equal("SampleScene", Scene);
        Open("WinGame");
        // LoseGame and WinGame on the loader each switch the scene one frame after the call.
        Find<LevelLoader>("LevelLoader").LoseGame();
        Engine.Run(1);
        Assert.Equal("LoseGame", Scene);
        Find<LevelLoader>("LevelLoader").WinGame();
        Engine.Run(1);
        Assert.Equal("WinGame", Scene);
    }

    [Fact]
    public void J12_TheLogoHidesAfterItsTime()
    {
        Open("MainMenu");
        // The logo is still shown after 90 frames and hidden after 100, so its timer runs out
        // between those two counts.
        Engine.Run(90);
        Assert.True(Find("Logo").activeSelf);
        Engine.Run(10);
        Assert.False(Find("Logo").activeSelf);
    }

    [Fact]
    public void J13_ExactlyOneTipShows()
    {
        Open("WinGame");
        // Of the tip lines, exactly one is active once the win screen opens.
        Assert.Single(Find<RandomTips>("Tips").lines, line => line.activeSelf);
    }

    [Fact]
    public void J14_MusicPagesAndStingsFollowTheScene()
    {
        // The player and source found in MainMenu are used through every later scene, so they must
        // keep working across the scene changes.
        Open("MainMenu");
        var player = Find<WeloveAudioPlayer>("Music");
        var source = Find<AudioSource>("Music");
        Open("SampleScene");
        Assert.Equal(new[] { "STANDARD" }, Pages(player));
        Open("WinGame");
        // Ten frames after the win screen opens, GOOD is the only active page; the lose screen
        // likewise gives DEFEAT alone.
        Engine.Run(10);
        Assert.Equal(new[] { "GOOD" }, Pages(player));
        Open("SampleScene");
        Open("LoseGame");
        Engine.Run(10);
        Assert.Equal(new[] { "DEFEAT" }, Pages(player));
        // Across both end screens the source played exactly two one-shot clips, the win sting and
        // then the lose sting, in scene order.
        Assert.Equal(new[] { "WinSting", "LoseSting" }, source.oneShots.Select(clip => clip.name));
    }

    [Fact]
    public void J15_ThePlayerStartsTheEngineAndQuitShutsItDown()
    {
        // With no scene open, a lone music object with a source and a player set to project healer
        // starts the audio engine: after 5 frames the player is the static Instance, the startup
        // page is active and the source loops the player's output clip.
        GameObject music = Scenes.Make("Music", Vector3.zero);
        var source = music.AddComponent<AudioSource>();
        var player = music.AddComponent<WeloveAudioPlayer>();
        player.m_MusicProjectProductionCode = "healer";
        player.m_StartupMusicPage = "STANDARD";
        Engine.Run(5);
        Assert.Same(player, WeloveAudioPlayer.Instance);
        Assert.Equal(new[] { "STANDARD" }, Pages(player));
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("welove.audio Player Output", source.clip.name);
        // Setting a register succeeds while no patterns are active, and the log holds one
        // signature failure but no exception.
        Assert.True(player.WlaSetRegisterValue("tension", 0.5f));
        Assert.Empty(player.WlaGetActivePatterns().patterns);
        Assert.Equal(1, Count("Signature failed."));
        Assert.DoesNotContain("Exception", log.ToString());
        // Quitting clears Instance, after which page changes are refused.
        Engine.Quit();
        Assert.Null(WeloveAudioPlayer.Instance);
        Assert.False(player.WlaActivatePage("GOOD"));
    }

    [Fact]
    public void J16_TheFanTurnsNinetyDegreesASecond()
    {
        // Fifty frames are expected to turn the fan's forward from +z to +x, a quarter turn about
        // the vertical axis.
        GameObject fan = Scenes.Make("Fan", Vector3.zero);
        fan.AddComponent<turnaround>();
        Engine.Run(50);
        Near(new Vector3(1, 0, 0), fan.transform.rotation * Vector3.forward);
    }
}
