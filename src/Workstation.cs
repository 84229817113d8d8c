/*
 * Tracks which robots are working at a station up to a capacity, where the station's area is its
 * BoxCollider bounds. A robot joins through StartWork only when there is free space and its
 * position is inside the bounds. Every frame, Update drops each worker that has left the bounds,
 * freeing space for others.
 */
using System.Collections.Generic;
using UnityEngine;

public class Workstation : MonoBehaviour
{

    public int capacity;
    public List<RobotLogic> workers;
    

    public float scorePerWorker;
    public float scoreInterval;
    public float timeTillScore;


    public Transform waterTarget;


	// Start is called before the first frame update
	void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

        Bounds myBounds = GetComponent<BoxCollider>().bounds;

        
        // Removals are gathered first and applied after the loop, because removing from a List
        // while a foreach is iterating over it throws an exception.
        List<RobotLogic> toAbandon = new List<RobotLogic>();
        foreach(RobotLogic logic in workers) {

            if (!myBounds.Contains(logic.transform.position))
            {
                toAbandon.Add(logic);
               

            }
            else 
            {
            }

        }

        foreach(RobotLogic l in toAbandon) {
            workers.Remove(l);
        }


    }

    public bool HasSpace() {
        
        return (workers.Count < capacity);
    
    }
    /// <summary>
    /// Both checks must pass before the robot is added; the same robot can be added more than once,
    /// because the list is not checked for duplicates.
    /// </summary>
    public bool StartWork(RobotLogic robot) {

        if (!HasSpace())
            return false;

        else if (!GetComponent<BoxCollider>().bounds.Contains(robot.transform.position))
        {
            return false;
        }
        else {

            workers.Add(robot);
            return true;
        }
    
    
    }

    public bool IsWorker(RobotLogic robot) { 
    
        return workers.Contains(robot);
    }

}
