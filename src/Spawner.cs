using UnityEngine;

/// <summary>
/// Spawns toSpawn at this transform every timeInterval seconds until spawnLimit objects exist.
/// </summary>
public class Spawner : MonoBehaviour
{
 
    public GameObject toSpawn;
    public float timeInterval;
    public float tillSpawn;
    public int spawnLimit;
    public int totalSpawned;
        
    // Start is called before the first frame update
    void Start()
    {
      
    }
    
    public void Spawn() {
        
        if(totalSpawned < spawnLimit) {

            Instantiate(toSpawn, transform.position, transform.rotation);
            
 
         totalSpawned++;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Starts counting from the inspector value, so the first spawn can be delayed
        // independently of the interval.
        tillSpawn -= Time.deltaTime;
        if(tillSpawn < 0) { 


            // The interval restarts from scratch, and any overshoot is dropped. Timer resets keep
            // running after the limit is reached.
            tillSpawn = timeInterval;
            Spawn();
        
        }
        
    }
}
