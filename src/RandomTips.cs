using UnityEngine;
using UnityEngine.SceneManagement;

public class RandomTips : MonoBehaviour
{
    public GameObject[] lines;

    int index = 0;
    // Start is called before the first frame update
    void Start()
    {
        foreach (GameObject o in lines)
        {
            o.SetActive(false);
        }
        // Shows one tip at random; an empty lines array throws here.
        index = Random.Range(0, lines.Length);
        lines[index].SetActive(true);
    }
}
