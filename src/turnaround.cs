using UnityEngine;

public class turnaround : MonoBehaviour
{
    // Start is called before the first frame update

    private int speed=300;
    void Start()
    {

       
    }

    // Update is called once per frame
    void Update()
    {

        // The effective rate is 0.3*300 = 90 degrees per second about the local Y axis,
        // independent of frame rate.
        GetComponent<Transform>().Rotate(new Vector3(0f, 0.3f, 0f) * Time.deltaTime* speed);
    }
}
