/*
 * Runs a robot's breakdown cycle. After StartBreaking, a random countdown runs while no issue is
 * active, and when it expires Break picks a weighted-random MentalIssue and BeginMentalIssue
 * applies that issue's changes. Each frame UpdateMentalIssue steers Anxiety (a flee vector) and
 * Mania (jitter destinations), and other components read speedOverride, evasionVector, avoidWork,
 * destinationOverride and isHeavy. Fix clears the issue, restores the stored mass and restarts the
 * countdown. BeginMentalIssue must run after currentIssue is set, because it first resets every
 * override and then reapplies only the current issue's ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BreakAfterTime : MonoBehaviour
{

    [Serializable]
    public struct RunFrom
    {
        public Transform transform;
        public float speed;
        /// <summary>
        /// The Anxiety flee calculation ignores a source farther away than this.
        /// </summary>
        public float minDistance;
        public float safeDistance;
    }


    public enum MentalIssue { None, Anxiety, Mania, Depression, Panic, Suicidal, Delusion };

    [Serializable]
    public struct IssueConfig
    {
       public MentalIssue issue;
       public float chance;
    }

    public float speedOverride;
    public bool isHeavy = false;
    /// <summary>
    /// BeginMentalIssue restores this mass on every call, and Fix restores it when makeHeavy is
    /// set; the heavy issues save the mass here before raising it to 1000000.
    /// </summary>
    public float originalMass;
    public bool avoidWork = false;
    public Vector2 evasionVector;

    public List<RunFrom> runFromList;

    public float jitterLongInterval;
    public float jitterShortInterval;
    public float jitterTimeleft;
    public float jitterLongDistance;
    public float jitterShortDistance;
    public int jittersCount;
    public int jitterState;
    public Vector3 destinationOverride;

    public float minTime;
    public float maxTime;
    /// <summary>
    /// Seconds left before Break. The countdown only runs while this is above zero, so zero means
    /// no breakdown is pending.
    /// </summary>
    public float remaining = 0.0f;
    public bool isBroken = false;

    public bool stopDrunk;
    public bool makeHeavy;

    public MentalIssue currentIssue = MentalIssue.None;

    public List<IssueConfig> issues;

    public RunFrom runFromPlayerConf;
    public RunFrom runFromWorkConf;


    void Start()
    {
        BeginMentalIssue();
    }

    void Update()
    {
        UpdateMentalIssue();
        // The countdown pauses while an issue is active. A remaining of exactly zero, as after
        // StartBreaking with minTime and maxTime both zero, never triggers Break.
        if(currentIssue == MentalIssue.None && remaining > 0.0f)
        {
            remaining -= Time.deltaTime;
            if (remaining < 0)
                Break();
        }
    }

    public float GetSpeedOverride() { return speedOverride; }

    public Vector2 GetEvasionVector() { return evasionVector; }

    public void StartBreaking()
    {
        // IsBroken returns false for a disabled component, so the robot has to be re-enabled here.
        enabled = true;
        remaining = UnityEngine.Random.Range(minTime, maxTime);
    }

    public MentalIssue ChooseIssue()
    {
        float sum = 0;
        foreach (IssueConfig cfg in issues)
            sum += cfg.chance;
        // Draws a point along the summed weights. With chances 1 and 3 the sum is 4, and a draw of
        // 2.5 passes the first entry (running total 1) and stops at the second (running total 4).
        float chosen = UnityEngine.Random.Range(0.0f, sum);
        float current = 0.0f;
        foreach(IssueConfig cfg in issues)
        {
            current += cfg.chance;
            if (current > chosen)
                return cfg.issue;
        }

        // Reached when the draw equals the full sum, because the comparison above is strict.
        return issues[issues.Count-1].issue;
    }

    public void BeginMentalIssue()
    {
        // Every call first returns all overrides and the mass to a calm state, so switching issues
        // never stacks effects.
        speedOverride = 1.0f;
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.mass = originalMass;
        isHeavy = false;
        evasionVector = Vector2.zero;
        avoidWork = false;
        jitterState = 0;
        destinationOverride = Vector3.zero;
        jitterTimeleft = 0.0f;

        if (currentIssue != MentalIssue.None)
        {
            // The break sound is skipped whenever the scene's FlowerScore has any tutorial robot
            // assigned, not only for that robot.
            if (!FindObjectOfType<FlowerScore>().tutorialRobot)
            {
                GameObject[] objects = GameObject.FindGameObjectsWithTag("soundplay");
                foreach (GameObject obj in objects)
                {
                    // Plays the first Break-named sound object that is not already playing, so
                    // overlapping breakdowns use separate sources.
                    if (obj.name.Contains("Break"))
                    {
                        AudioSource aud = obj.GetComponent<AudioSource>();
                        if (aud.isPlaying)
                            continue;
                        aud.Play();
                        break;
                    }
                }
            }
        }
        switch (currentIssue)
        {
            case MentalIssue.Mania:
                jitterState = 1;
                destinationOverride = Vector3.zero;
                jitterTimeleft = 0.0f;
                avoidWork = true;
                break;
            case MentalIssue.Depression:
                speedOverride = 0.0f;
                originalMass = rb.mass;
                // Movement treats a body heavier than 1000 as a wall, so a robot with this mass
                // blocks the player.
                rb.mass = 1000000;
                isHeavy = true;
                break;
            case MentalIssue.Panic:
                speedOverride = 0.0f;
                originalMass = rb.mass;
                rb.mass = 1000000;
                isHeavy = true;
                break;
            case MentalIssue.Anxiety:
                avoidWork = true;
                // Rebuilds the flee sources from the healer and, if the robot holds one, its
                // workstation, using the two configured profiles.
                runFromList.Clear();
                Healer healer = FindObjectOfType<Healer>();
                runFromList.Add(new RunFrom { transform = healer.transform, minDistance = runFromPlayerConf.minDistance, safeDistance = runFromPlayerConf.safeDistance, speed = runFromPlayerConf.speed });
                Workstation station = GetComponent<RobotLogic>().station;
                if (station)
                    runFromList.Add(new RunFrom { transform = station.transform, minDistance = runFromWorkConf.minDistance, safeDistance = runFromWorkConf.safeDistance, speed = runFromWorkConf.speed });
                break;
        }
    }

    public void UpdateMentalIssue()
    {
        switch (currentIssue)
        {
            case MentalIssue.Anxiety:
                int count = 0;
                Vector2 force = new Vector2();
                foreach (RunFrom runFrom in runFromList)
                {
                    Vector3 diff = runFrom.transform.position - transform.position;
                    Vector2 force2d = new Vector2(diff.x, diff.z);
                    float distance = force2d.magnitude;
                    if (distance < runFrom.minDistance)
                    {
                        // Each close source adds a unit vector pointing away from it, scaled by
                        // its speed. A source due east at speed 2 and one due north at speed 4
                        // give (-2,0) and (0,-4).
                        force += -force2d.normalized * runFrom.speed;
                        count++;
                    }
                }
                if (count > 0)
                {
                    // In that example the average is (-1,-2). Lerping halfway from a zero
                    // evasionVector gives (-0.5,-1), so the flee eases in over several frames.
                    force /= count;
                    evasionVector = Vector2.Lerp(evasionVector, force, 0.5f);
                    avoidWork = true;
                }
                else
                {
                    // Once the robot is outside every minDistance it stops fleeing and may seek
                    // work again.
                    evasionVector = Vector2.zero;
                    avoidWork = false;
                }
                break;
            case MentalIssue.Mania:
                if (jitterTimeleft <= 0.0f)
                {
                    GameObject area = GameObject.FindWithTag("jitterArea");
                    Bounds b = area.GetComponent<BoxCollider>().bounds;

                    jitterState++;
                    // jitterState starts at 1 for Mania and is incremented before this test. With
                    // jittersCount 3, states 2 to 6 give short, long, short, short, long.
                    // jittersCount must be nonzero, because integer modulo by zero throws. Leaving
                    // the jitterArea box also forces a long jump back into it.
                    if (jitterState % jittersCount == 0 || !b.Contains(transform.position))
                    {
                        jitterTimeleft = jitterLongInterval;

                        Vector2 jump2d = new Vector2(b.center.x + b.extents.x * UnityEngine.Random.Range(-1.0f, 1.0f), b.center.z + b.extents.z * UnityEngine.Random.Range(-1.0f, 1.0f));
                        Debug.DrawLine(transform.position, destinationOverride, Color.cyan, 1.0f);
                        destinationOverride = new Vector3(jump2d.x, 0, jump2d.y);
                        speedOverride = 1.0f;
                    }
                    else
                    {
                        jitterTimeleft = jitterShortInterval;
                        // Normalizing makes every short hop exactly jitterShortDistance long in a
                        // random direction, taken at half speed.
                        Vector2 target2d = UnityEngine.Random.insideUnitCircle.normalized * jitterShortDistance;
                        destinationOverride = new Vector3(transform.position.x + target2d.x, 0, transform.position.z + target2d.y);
                        speedOverride = 0.5f;
                    }
                }

                jitterTimeleft -= Time.deltaTime;
                break;
        }
    }

    public void Break()
    {
        // currentIssue must be set before BeginMentalIssue, which applies the effects of whatever
        // issue is current.
        currentIssue = ChooseIssue();
        BeginMentalIssue();
        isBroken = true;

        DrunkAi drunk = GetComponent<DrunkAi>();
        if (drunk && stopDrunk) drunk.enabled = false;
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if(rigidbody && makeHeavy)
        {
            // Heavy issues have already saved the mass; with makeHeavy, Fix restores this value.
            if (!isHeavy) originalMass = rigidbody.mass;
            rigidbody.mass = 1000000;
        }
    }

    public bool IsBroken()
    {
        // A disabled component never counts as broken, even when isBroken is set.
        return (enabled && isBroken);
    }

    public void Fix()
    {
        if (!IsBroken()) return;
        currentIssue = MentalIssue.None;
        // Clearing the issue first lets BeginMentalIssue reset the overrides and mass without
        // applying any issue effect.
        BeginMentalIssue();
        isBroken = false;
        DrunkAi drunk = GetComponent<DrunkAi>();
        if (drunk && stopDrunk) drunk.enabled = true;
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody && makeHeavy)
        {
            rigidbody.mass = originalMass;
        }
        // Restarts the countdown, so a fixed robot breaks again after a new random delay.
        StartBreaking();
    }
}
