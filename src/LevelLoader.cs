/*
 * Loads scenes by fixed name. In Update a Fire1 release is remembered, and once more than
 * delayUntilnteract seconds have passed since the component began updating, it reloads
 * SampleScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
    public float delayUntilnteract;

    public float t;
    public bool wannaLeave;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        t += Time.deltaTime;
        if (Input.GetButtonUp("Fire1"))
        {
            // A click made during the delay still takes effect once the delay expires.
            wannaLeave = true;
        }

        if (t > delayUntilnteract && wannaLeave)
        {
            Restart();
        }
    }

    public void Restart()
    {
        SceneManager.LoadScene("SampleScene");
    }

    public void WinGame()
    {
        SceneManager.LoadScene("WinGame");
    }

    public void LoseGame()
    {
        SceneManager.LoadScene("LoseGame");
    }
}
