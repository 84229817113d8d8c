/*
 * Moves the player from the Horizontal and Vertical axes on each physics step. A rigidbody sweep
 * along the move stops it short of heavy bodies.
 */
using System;
using UnityEngine;

public class Movement : MonoBehaviour
{
    public float speed;
    // Start is called before the first frame update
    void Start()
    {
       
    }

    void FixedUpdate()
    {

        Vector2 dir = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        dir *= speed * Time.fixedDeltaTime;
        
        Vector3 dir3d = new Vector3(dir.x, 0, dir.y);
        float speedNow = dir3d.magnitude;

        foreach (RaycastHit hit in GetComponent<Rigidbody>().SweepTestAll(dir3d, speedNow))
        {
            if (hit.rigidbody && hit.rigidbody.mass > 1000)
            {
                Debug.Log("HIT");
                Debug.DrawLine(transform.position, transform.position + dir3d);
                // Mass above 1000 marks the broken heavy robots. A step of 0.2 with such a hit at
                // 0.1 is cut to 0.09.
                speedNow = Math.Min(speedNow, hit.distance * 0.9f);
            }
        }

        if (speedNow > 0.0f)
        {
            transform.position += dir3d.normalized * speedNow;
        }

        

    }

    // Update is called once per frame
    void Update()
    {

    }
}
