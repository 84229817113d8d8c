/*
 * Wanders an object about on its own. At random intervals it picks a new horizontal heading, and
 * it moves the transform directly at speed units per second on each physics step.
 */
using UnityEngine;

public class DrunkAi : MonoBehaviour
{
    public float speed;
    public float timeMin;
    public float timeMax;
    public BoxCollider targetArea;
    public Vector2 currentDir;
    public float timeLeft;
    // Start is called before the first frame update
    void Start()
    {
        targetArea = GameObject.FindWithTag("targetArea").GetComponent<BoxCollider>();
    }

    void FixedUpdate()
    {
        timeLeft -= Time.deltaTime;
        if(timeLeft < 0)
        {
            timeLeft = UnityEngine.Random.Range(timeMin, timeMax);
            // Outside the targetArea box it heads toward a random point inside it. Inside the box,
            // or with no area, it picks a random unit direction.
            if (targetArea && !targetArea.bounds.Contains(transform.position))
            {
                Vector2 target2d = new Vector2(targetArea.bounds.center.x + targetArea.bounds.extents.x * UnityEngine.Random.Range(-1.0f, 1.0f), targetArea.bounds.center.z + targetArea.bounds.extents.z * UnityEngine.Random.Range(-1.0f, 1.0f));
                currentDir = (target2d - new Vector2(transform.position.x, transform.position.z)).normalized;
            }
            else
            {
                currentDir = UnityEngine.Random.insideUnitCircle.normalized;
            }
        }

        Vector2 force = currentDir * speed * Time.fixedDeltaTime;

        transform.position += new Vector3(force.x, 0, force.y);
    }
}
