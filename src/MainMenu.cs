using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public GameObject logo;

    public float logoDisplayTime = 5.0f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Keeps counting below zero; the logo is hidden every frame after the time passes.
        logoDisplayTime -= Time.deltaTime;
        if(logoDisplayTime < 0.0f)
        {
            logo.SetActive(false);
        }
    }
}
