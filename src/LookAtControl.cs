/*
 * Turns a robot's look node toward one of three aims, checked in rising priority. The first is its
 * direction of travel. The second is a jittered point near its station's water target while it
 * works unbroken. The third is the healer, when lookAtHealer is set and this robot is the healer's
 * nearest broken one. FixedUpdate derives the horizontal travel direction from the change in
 * position, and Update eases toward the chosen rotation at rotationSpeed degrees per second.
 */
using UnityEngine;

public class LookAtControl : MonoBehaviour
{
    public Transform lookAtMovementNode;

    public Vector3 lastPos;
    public Vector3 moveDir;
    public Vector3 lookCorrectionAngles;

    public bool lookAtHealer = false;
    

    public Quaternion wantedRotation;
    public float rotationSpeed;

    void Start()
    {
        
    }


    // Update is called once per frame
    void Update()
    {
        // When the robot stands still moveDir is zero, so the previous wanted rotation is kept.
        if (moveDir.magnitude > Mathf.Epsilon)
            wantedRotation = Quaternion.LookRotation(moveDir, Vector3.up) * Quaternion.Euler(lookCorrectionAngles);

        RobotLogic rl = GetComponent<RobotLogic>();
        BreakAfterTime breakTime = GetComponent<BreakAfterTime>();
        if (rl && breakTime)
        {
            if(rl.station && !breakTime.IsBroken())
            {
                Vector3 position = rl.station.waterTarget.transform.position;
                Vector2 jitter2d =  UnityEngine.Random.insideUnitCircle.normalized;
                // Using the robot's own height keeps the look direction level.
                Vector3 position2 = new Vector3(position.x + jitter2d.x, transform.position.y, position.z + jitter2d.y);
                Vector3 lookAt = position2 - transform.position;

                wantedRotation = Quaternion.LookRotation(lookAt, Vector3.up) * Quaternion.Euler(lookCorrectionAngles);
            }
        }

        if(lookAtHealer)
        {
            Healer healer = FindObjectOfType<Healer>();
            if (healer.closest && healer.closest == GetComponent<BreakAfterTime>())
            {
                Vector3 lookAt = healer.transform.position - transform.position;
                wantedRotation = Quaternion.LookRotation(lookAt, Vector3.up) * Quaternion.Euler(lookCorrectionAngles);
            }
        }
        lookAtMovementNode.rotation = Quaternion.RotateTowards(lookAtMovementNode.rotation, wantedRotation, Time.deltaTime * rotationSpeed);
    }

    void FixedUpdate()
    {
        Vector3 moveSpd = transform.position - lastPos;
        moveDir = new Vector3(moveSpd.x, 0, moveSpd.z).normalized;
        lastPos = transform.position;
    }
}
