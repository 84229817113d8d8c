using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Looks up the score object every frame; it must exist in the scene.
        GetComponent<Text>().text = FindObjectOfType<FlowerScore>().currentScore.ToString() ;
    }
}
