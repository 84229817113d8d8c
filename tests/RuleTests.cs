/*
 * Checks the rules, branches and failure paths under the jobs, one test class per game script,
 * each test starting from the reset engine, fixed random seed and captured log that GameTest sets
 * up. Most tests open SampleScene and change one field or position before counting frames, so the
 * expected values depend on the scene builder's layout; the rest build a lone object so that only
 * the script under test runs. Log text is checked with Count or Contains, which also pins how
 * often a message appears.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BreakAfterTime.MentalIssue;

/// <summary>The rules, branches and error paths that the jobs rest on, grouped by script.</summary>
public class BreakAfterTimeRules : GameTest
{
    [Fact]
    public void ChooseIssueWalksTheWeightsAndFallsBackToTheLastEntry()
    {
        Open("SampleScene");
        var breaks = Find<BreakAfterTime>("Robot1");
        breaks.issues.Clear();
        foreach (var (issue, chance) in new[] { (Anxiety, 2f), (Mania, 1f), (Panic, 1f) })
            breaks.issues.Add(new BreakAfterTime.IssueConfig { issue = issue, chance = chance });
        // The seed is picked so the first Range(0f, 4f) roll lies between 2 and 3; with weights 2,
        // 1 and 1 (total 4) that roll passes Anxiety's band 0 to 2 and lands in Mania's band 2 to
        // 3, which the assertion expects.
        int seed = Enumerable.Range(0, 100).First(s =>
        {
            UnityEngine.Random.InitState(s);
            return UnityEngine.Random.Range(0f, 4f) is > 2f and < 3f;
        });
        // Reseeding replays that same roll for ChooseIssue.
        UnityEngine.Random.InitState(seed);
        Assert.Equal(Mania, breaks.ChooseIssue());
        // With every weight zero no band can hold the roll, so the choice must fall back to the
        // last entry, Panic.
        for (int i = 0; i < breaks.issues.Count; i++)
            breaks.issues[i] = new BreakAfterTime.IssueConfig { issue = breaks.issues[i].issue, chance = 0 };
        Assert.Equal(Panic, breaks.ChooseIssue());
    }

    [Fact]
    public void FixOnAHealthyRobotChangesNothing()
    {
        Open("SampleScene");
        var breaks = Find<BreakAfterTime>("Robot1");
        // A robot that is not broken must keep its countdown of 5, whereas J2 shows that a real
        // repair draws a new one.
        breaks.remaining = 5;
        breaks.Fix();
        Assert.Equal(5, breaks.remaining);
    }

    [Fact]
    public void AnIssueWithNoCaseOnlyMarksBrokenAndFixUndoesMakeHeavyAndStopDrunk()
    {
        Open("SampleScene");
        // makeHeavy is set before the break because Suicidal has no case of its own: the robot is
        // only marked broken, keeps speed 1 and works on, yet the flag makes it heavy and the
        // break disables its DrunkAi; Fix restores mass 1 and DrunkAi.
        Find<BreakAfterTime>("Robot1").makeHeavy = true;
        BreakAfterTime breaks = Break("Robot1", Suicidal);
        var body = Find<Rigidbody>("Robot1");
        var drunk = Find<DrunkAi>("Robot1");
        Assert.True(breaks.IsBroken());
        Assert.Equal(1, breaks.speedOverride);
        Assert.False(breaks.avoidWork);
        Assert.Equal(1000000, body.mass);
        Assert.False(drunk.enabled);
        breaks.Fix();
        Assert.Equal(1, body.mass);
        Assert.True(drunk.enabled);
    }

    [Fact]
    public void AnxietyRunsFromTheHealerOnlyWhileItIsNear()
    {
        Open("SampleScene");
        BreakAfterTime breaks = Break("Robot1", Anxiety);
        Transform healer = Find("Healer").transform;
        // The healer two units to the robot's left makes it avoid work and flee along +x, with an
        // evasion y within 0.05 of zero.
        healer.position = breaks.transform.position - new Vector3(2, 0, 0);
        Engine.Run(1);
        Assert.True(breaks.avoidWork);
        Assert.True(breaks.evasionVector.x > 0 && Mathf.Abs(breaks.evasionVector.y) < 0.05f, breaks.evasionVector.ToString());
        // At 20 units the healer is out of range, so avoidance ends and the evasion vector returns
        // to zero.
        healer.position = breaks.transform.position + new Vector3(20, 0, 0);
        Engine.Run(1);
        Assert.False(breaks.avoidWork);
        Assert.Equal(Vector2.zero, breaks.evasionVector);
    }

    [Fact]
    public void AManicRobotOutsideTheJitterAreaJumpsBackInside()
    {
        Open("SampleScene");
        BreakAfterTime breaks = Break("Robot1", Mania);
        // At x = 30 the robot is outside the jitter area, so within one frame its destination
        // override must lie inside the JitterArea box while its speed override stays 1.
        breaks.transform.position = new Vector3(30, 0, 0);
        Engine.Run(1);
        Assert.True(Find<BoxCollider>("JitterArea").bounds.Contains(breaks.destinationOverride), breaks.destinationOverride.ToString());
        Assert.Equal(1, breaks.speedOverride);
    }
}

public class HealerRules : GameTest
{
    [Fact]
    public void AClickFixesOnlyTheNearestBrokenRobotWithinHealDistance()
    {
        Open("SampleScene");
        var tutorial = Find<BreakAfterTime>("TutorialRobot");
        BreakAfterTime other = Break("Robot1", Suicidal);
        Transform healer = Find("Healer").transform;
        // At 3 units the healer is out of heal range, so the click leaves the tutorial robot
        // broken.
        healer.position = tutorial.transform.position + new Vector3(3, 0, 0);
        Input.Release("Fire1");
        Engine.Run(1);
        Assert.True(tutorial.IsBroken());
        // The healer now sits 1 unit from the tutorial robot and 1.5 from the other broken robot,
        // so one click fixes only the nearer one.
        healer.position = tutorial.transform.position + new Vector3(1, 0, 0);
        other.transform.position = tutorial.transform.position + new Vector3(2.5f, 0, 0);
        Input.Release("Fire1");
        Engine.Run(1);
        Assert.False(tutorial.IsBroken());
        Assert.True(other.IsBroken());
    }

    [Fact]
    public void AnAnxiousRobotRaisesItsLoopAndAPanickingOneShrinksTheVisibleRing()
    {
        Open("SampleScene");
        BreakAfterTime robot = Break("Robot1", Anxiety);
        // An anxious robot 1.5 units from the healer must start the anxiety loop at full volume
        // within one frame.
        robot.transform.position = Find("Healer").transform.position + new Vector3(1.5f, 0, 0);
        Engine.Run(1);
        var loop = Find<AudioSource>("AnxietySound");
        Assert.True(loop.isPlaying);
        Assert.Equal(1, loop.volume);
        Break("Robot1", Panic);
        // The position is set again since an anxious robot flees a near healer; after 50 frames as
        // Panic, the PostFX ring must settle at outer 0.3 and inner 0.195, to three places.
        robot.transform.position = Find("Healer").transform.position + new Vector3(1.5f, 0, 0);
        Engine.Run(50);
        Material ring = Find<Renderer>("PostFX").material;
        Assert.Equal(0.3f, ring.floats["_VisibleRangeOuter"], 3);
        Assert.Equal(0.195f, ring.floats["_VisibleRangeInner"], 3);
    }
}

public class StationRules : GameTest
{
    [Fact]
    public void StartWorkRefusesOutsideTheBoxAndAtCapacity()
    {
        Open("SampleScene");
        var station = Find<Workstation>("StationRight");
        var robot = Find<RobotLogic>("Robot1");
        // Robot1 is refused first because it stands outside the station's box.
        Assert.False(station.StartWork(robot));
        robot.transform.position = station.transform.position;
        // On the station it is still refused while two other workers fill it and accepted once one
        // leaves, so the capacity is two.
        station.workers.Add(Find<RobotLogic>("Robot2"));
        station.workers.Add(Find<RobotLogic>("TutorialRobot"));
        Assert.False(station.StartWork(robot));
        station.workers.RemoveAt(0);
        Assert.True(station.StartWork(robot));
    }

    [Fact]
    public void ARobotThatAvoidsWorkSeeksNoStation()
    {
        Open("SampleScene");
        // Over 150 frames, the time in which J4's robot reached its station, a robot flagged to
        // avoid work picks neither a current nor a next station.
        Find<BreakAfterTime>("Robot1").avoidWork = true;
        Engine.Run(150);
        Assert.Null(Find<RobotLogic>("Robot1").station);
        Assert.Null(Find<RobotLogic>("Robot1").nextStation);
    }

    [Fact]
    public void IssueOverridesSteerMoveAIButNothingSteersWhileFalling()
    {
        GameObject robot = Scenes.Make("Walker", Vector3.zero);
        var body = robot.AddComponent<Rigidbody>();
        var breaks = robot.AddComponent<BreakAfterTime>();
        robot.AddComponent<MoveAI>().speed = 1;
        Engine.Run(1);
        // With a far destination along +x, an evasion vector (0, 1) and half speed, 50 frames must
        // leave the walker at (0.5, 0, 0.5).
        breaks.destinationOverride = new Vector3(1000, 0, 0);
        breaks.evasionVector = new Vector2(0, 1);
        breaks.speedOverride = 0.5f;
        Engine.Run(50);
        Near(new Vector3(0.5f, 0, 0.5f), robot.transform.position);
        // A downward velocity marks the walker as falling: over 10 more frames it drops 0.2 while
        // x and z stay at 0.5, so nothing steers it.
        body.velocity = new Vector3(0, -1, 0);
        Engine.Run(10);
        Near(new Vector3(0.5f, -0.2f, 0.5f), robot.transform.position);
    }
}

public class FlowerScoreRules : GameTest
{
    [Fact]
    public void BelowThePenaltyMarkALossChangesNothingAndTheScoreDrains()
    {
        // A lone flower whose leaves holder is its own transform has no leaf children, so only the
        // score logic runs.
        var flower = Scenes.Make("Flower", Vector3.zero).AddComponent<FlowerScore>();
        flower.leavesHolder = flower.transform;
        flower.maxScore = 50;
        flower.currentScore = 5;
        flower.negativeScore = 10;
        flower.scoreLoseSpeed = 1;
        // A loss of 3 while the score of 5 is below the penalty mark of 10 changes neither value.
        flower.ChangeScore(-3);
        Assert.Equal(10, flower.negativeScore);
        Assert.Equal(5, flower.currentScore);
        // With a loss speed of 1, the score drains from 5 to 4 over 50 frames, within two places.
        Engine.Run(50);
        Assert.Equal(4, flower.currentScore, 2);
    }

    [Fact]
    public void LeavesAboveTheScoreFallAndThoseBelowTheMarkGrey()
    {
        Open("SampleScene");
        var flower = Find<FlowerScore>("Flower");
        // With score 20 and mark 10, the first eight leaf blades must show the last four losing
        // and the first two greyed at saturation 0 while the rest keep full colour.
        flower.currentScore = 20;
        flower.negativeScore = 10;
        Engine.Run(1);
        Transform[] blades = Enumerable.Range(0, 8).Select(i => flower.leavesHolder.GetChild(i).GetChild(0)).ToArray();
        Assert.Equal(new[] { false, false, false, false, true, true, true, true }, blades.Select(b => b.GetComponent<Animator>().bools["Losing"]));
        Assert.Equal(new[] { 0f, 0, 1, 1, 1, 1, 1, 1 }, blades.Select(b => b.GetComponent<Renderer>().material.floats["_Saturation"]));
    }

    [Theory]
    [InlineData(0f, null, "LoseGame")]
    [InlineData(20f, "Escape", "WinGame")]
    [InlineData(20f, "R", "SampleScene")]
    public void AnEmptyScoreLosesEscapeWinsAndRReloads(float score, string key, string scene)
    {
        Open("SampleScene");
        var flower = Find<FlowerScore>("Flower");
        flower.currentScore = score;
        if (key != null) Input.Release(key);
        Engine.Run(1);
        Assert.Equal(scene, Scene);
        Assert.False(flower);
    }
}

public class LevelLoaderRules : GameTest
{
    [Fact]
    public void AClickBeforeTheDelayActsOnceTheDelayHasPassed()
    {
        Open("WinGame");
        // A click released at once does nothing for 40 frames and takes effect by frame 55, so it
        // is kept until the delay ends rather than dropped.
        Input.Release("Fire1");
        Engine.Run(40);
        Assert.Equal("WinGame", Scene);
        Engine.Run(15);
        Assert.Equal("SampleScene", Scene);
    }
}

public class MusicCtrlRules : GameTest
{
    [Fact]
    public void TheBadPageComesOnlyOnceThePenaltyMarkPassesEightyPercent()
    {
        Open("MainMenu");
        var player = Find<WeloveAudioPlayer>("Music");
        Open("SampleScene");
        var flower = Find<FlowerScore>("Flower");
        // A mark of 16 keeps BAD off and 16.5 brings it on within one frame, so the switch lies
        // between those two values.
        flower.negativeScore = 16;
        Engine.Run(1);
        Assert.DoesNotContain("BAD", player.WlaGetActivePages().active_pages);
        flower.negativeScore = 16.5f;
        Engine.Run(1);
        Assert.Contains("BAD", player.WlaGetActivePages().active_pages);
    }
}

public class WeloveAudioPlayerRules : GameTest
{
    [Theory]
    [InlineData("source", "must also contain an Audio Source component")]
    [InlineData("folder", "[wla] The directory")]
    [InlineData("project", "[wla] File")]
    public void StartWithoutItsPartsLogsAndLeavesTheEngineDown(string missing, string error)
    {
        GameObject music = Scenes.Make("Music", Vector3.zero);
        if (missing != "source") music.AddComponent<AudioSource>();
        var player = music.AddComponent<WeloveAudioPlayer>();
        player.m_MusicDataSubdirectory = missing == "folder" ? "Missing" : "Music";
        player.m_MusicProjectProductionCode = missing == "project" ? "missing" : "healer";
        Engine.Run(1);
        Assert.Contains(error, log.ToString());
        Assert.False(player.WlaActivatePage("STANDARD"));
    }

    [Fact]
    public void ASecondInstanceIsRefusedAndEachChangeOfTheFlagsIsLoggedOnce()
    {
        // MainMenu starts the scene's player, which logs the signature failure once.
        Open("MainMenu");
        Engine.Run(10);
        Assert.Equal(1, Count("Signature failed."));
        // The second player is refused once and its source never receives the output clip, while
        // the signature failure is not logged a second time.
        GameObject second = Scenes.Make("Music2", Vector3.zero);
        second.AddComponent<AudioSource>();
        second.AddComponent<WeloveAudioPlayer>().m_MusicProjectProductionCode = "healer";
        Engine.Run(10);
        Assert.Equal(1, Count("Another instance was running."));
        Assert.Null(second.GetComponent<AudioSource>().clip);
        // The refused instance shut the engine down: each player logs the new flags once.
        Assert.Equal(2, Count("No project associated with this WLA Player."));
        Assert.Equal(1, Count("Signature failed."));
    }
}
