/*
 * Acts as the player's healing tool. Each frame it finds the nearest broken robot, plays that
 * robot's issue sound and narrows a post-effect visibility radius when the robot is panicking. On
 * a Fire1 release it fixes the robot if it is within healDistance. The radius eases toward its
 * target at panicRadiusSpeed per second and is written, together with the healer's viewport
 * position, to the material on the PostFXquad object.
 */
using UnityEngine;

public class Healer : MonoBehaviour
{
    public float healDistance;

    public float panicRadiusMin;
    public float panicRadiusMax;

    public float panicLightRadiusMin;
    public float panicLightRadiusMax;

    public float panicRadiusTarget;
    public float panicRadiusNow;
    public float panicRadiusSpeed;


    public BreakAfterTime closest;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, healDistance);
    }

    public void PlaySound(string title)
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag("soundplay");
        foreach (GameObject obj in objects)
        {
            // Looping sources that don't match are muted and the matching one is turned up. The
            // scan stops at the first matching source it starts, so later entries keep their
            // volume.
            if (!obj.name.Contains(title))
            {
                AudioSource oaud = obj.GetComponent<AudioSource>();
                if (oaud.loop)
                {
                    oaud.volume = 0.0f;
                }
                continue;
            }
            AudioSource aud = obj.GetComponent<AudioSource>();
            if (aud.loop)
            {
                aud.volume = 1.0f;
            }
            if (aud.isPlaying)
                continue;
            aud.Play();
            break;
        }
    }

    public void PlayMentalIssueSound(BreakAfterTime.MentalIssue issue)
    {
        // Only Anxiety has a sound here; any other issue leaves the audio unchanged.
        switch(issue)
        {
            case BreakAfterTime.MentalIssue.Anxiety:
                PlaySound("Anxiety");
                break;
        }
    }
    // Update is called once per frame
    void Update()
    {
        float closestDist = float.MaxValue;
        closest = null;
        BreakAfterTime[] robots = FindObjectsOfType<BreakAfterTime>();
        foreach (BreakAfterTime robot in robots)
        {
            if(robot.IsBroken())
            {
                float distance = (robot.transform.position - transform.position).magnitude;
                if (distance < closestDist)
                {
                    closestDist = distance;
                    closest = robot;
                }
            }
        }

        // 1.0 is the radius used when no panicking robot is near.
        panicRadiusTarget = 1.0f;
        if(closest)
        {
            switch (closest.currentIssue)
            {
                case BreakAfterTime.MentalIssue.Panic:
                    if (closestDist < panicRadiusMax)
                    {
                        // With panicRadiusMin 2, panicRadiusMax 10 and a distance of 6,
                        // normalValue is 0.5. That gives a radius midway between the two light
                        // limits, and nearer robots narrow it toward panicLightRadiusMin.
                        float normalValue = Mathf.Clamp01((closestDist - panicRadiusMin) / (panicRadiusMax - panicRadiusMin)); // 0 - 1
                        panicRadiusTarget = Mathf.Lerp(panicLightRadiusMin, panicLightRadiusMax, normalValue);
                    }
                    break;
            }

            PlayMentalIssueSound(closest.currentIssue);
        }


        panicRadiusNow = Mathf.MoveTowards(panicRadiusNow, panicRadiusTarget, Time.deltaTime * panicRadiusSpeed);

        if(Input.GetButtonUp("Fire1"))
        {
            Debug.Log("Try to fix");
            if (closest && closestDist < healDistance)
            {
                closest.Fix();
                PlaySound("Fix");
            }
        }
        
        Vector3 v = Camera.main.WorldToViewportPoint(transform.position);
        Renderer r = GameObject.FindWithTag("PostFXquad").GetComponent<Renderer>();
        r.material.SetVector("_VisiblePos", new Vector4(v.x, v.y, 0, 0));
        r.material.SetFloat("_VisibleRangeOuter", panicRadiusNow);
        // The inner edge stays at 65 percent of the outer one.
        r.material.SetFloat("_VisibleRangeInner", panicRadiusNow*0.65f);
    }
}
