using UnityEngine;

public class PhysicsTweaker : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void FixedUpdate()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        // Cancels horizontal physics velocity each step so collisions never push the body
        // sideways; gravity remains.
        rb.velocity = new Vector3(0, rb.velocity.y, 0);
        
    }
}
