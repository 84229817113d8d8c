/*
 * Moves a robot between workstations and pays score for its state. Update first runs UpdateMove.
 * Then, every scoreInterval seconds, it applies scoreWhenBroken if the robot is broken,
 * scoreWhenWorking if it holds a station, and nothing when it is idle.
 */
using UnityEngine;

public class RobotLogic : MonoBehaviour
{
    
    public Workstation station;
    public Workstation nextStation;

    public float scoreWhenWorking;
    public float scoreWhenBroken;
    public float scoreInterval;
    public float timeTillScore;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMove();

        timeTillScore -= Time.deltaTime;
        if(timeTillScore <= 0)
        {
            timeTillScore = scoreInterval;
            FlowerScore score = FindObjectOfType<FlowerScore>();
            if (GetComponent<BreakAfterTime>().IsBroken())
            {
                score.ChangeScore(scoreWhenBroken);
            }
            else if (station)
            {
                score.ChangeScore(scoreWhenWorking);
            }
        }
    }

    public void ChooseStation()
    {

    }

    void UpdateMove()
    {
        BreakAfterTime breakTime = GetComponent<BreakAfterTime>();
        // Without a station the robot tries to claim the station it was heading to, and StartWork
        // decides whether it is accepted.
        if(!station)
        {
            if(nextStation)
            {
                if(!nextStation.HasSpace())
                {
                    nextStation = null;
                }
                if (nextStation && nextStation.StartWork(this))
                {
                    station = nextStation;
                    nextStation = null;
                }
            }

            if (breakTime.avoidWork)
            {
                nextStation = null;
            }
            else if (!nextStation || 1 == 1)
            {
                Workstation best = null;
                float bestSqrDist = float.MaxValue;
                Workstation[] stations = FindObjectsOfType<Workstation>();
                foreach (Workstation ws in stations)
                {
                    float sqrDist = (transform.position - ws.transform.position).sqrMagnitude;
                    if(!ws.HasSpace())
                    {
                        continue;
                    }
                    if(sqrDist < bestSqrDist)
                    {
                        best = ws;
                        bestSqrDist = sqrDist;
                    }
                }

                nextStation = best;

                if (nextStation)
                {
                    GetComponent<MoveAI>().SetTarget(nextStation.GetComponent<BoxCollider>().bounds);
                }
            }
        }
        else
        {
            // A held station is kept even when BreakAfterTime sets avoidWork. It is dropped only
            // once the station no longer reports this robot as a worker.
            nextStation = null;
            if(station.IsWorker(this))
            {
                GetComponent<MoveAI>().LoseTarget();
            }
            else
            {
                station = null;
            }
        }
    }

}
