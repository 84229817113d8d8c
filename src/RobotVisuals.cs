/*
 * Paints and animates a robot from its BreakAfterTime and RobotLogic state. The work particles
 * play only while it holds a station and is not broken, and the body colour pulses between an
 * issue colour and normalPaint.
 */
using UnityEngine;

public class RobotVisuals : MonoBehaviour
{
    public Color normalPaint;
    public Color panicPaint;
    public Color anxietyPaint;
    public Color maniaPaint;

    public Transform body;

    public ParticleSystem ps;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Color target = normalPaint;

        BreakAfterTime bAt = GetComponent<BreakAfterTime>();
        RobotLogic rl = GetComponent<RobotLogic>();

        if (bAt.IsBroken())
        {
            // Depression has no colour here, so a robot with it stays normalPaint.
            switch (bAt.currentIssue)
            {
                case BreakAfterTime.MentalIssue.Anxiety:
                    target = anxietyPaint;
                    break;
                case BreakAfterTime.MentalIssue.Mania:
                    target = maniaPaint;
                    break;
                case BreakAfterTime.MentalIssue.Panic:
                    target = panicPaint;
                    break;
            }
        }

        if (rl && bAt)
        {
            if(bAt.IsBroken() || !rl.station)
            {
                ps.Stop();
            }
            else
            {
                if(!ps.isPlaying)
                ps.Play();
            }

        }

        // PingPong of Time.time times 4 runs from 0 to 1 and back every half second. For unbroken
        // robots both ends are normalPaint.
        body.GetComponent<Renderer>().material.color = Color.Lerp(target, normalPaint, Mathf.PingPong(Time.time*4.0f, 1.0f));
    }
}
