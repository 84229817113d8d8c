/*
 * Chooses audio from the active scene's name each frame. Lose and Win scenes play their clip once
 * and activate the DEFEAT or GOOD page on WeloveAudioPlayer. SampleScene resets the once-flag and
 * keeps STANDARD active, and any other scene turns STANDARD and BAD off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicCtrl : MonoBehaviour
{
    bool played;
    public AudioClip win;
    public AudioClip lose;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        string scene = SceneManager.GetActiveScene().name;
        if (scene.Contains("Lose"))
        {
            if(!played)
            {
                GetComponent<AudioSource>().PlayOneShot(lose);
                played = true;
            }
            WeloveAudioPlayer.Instance.WlaActivatePage("DEFEAT");
        }

        if (scene.Contains("Win"))
        {
            if(!played)
            {
                GetComponent<AudioSource>().PlayOneShot(win);
                played = true;
            }
            WeloveAudioPlayer.Instance.WlaActivatePage("GOOD");
        }

        if (scene.Contains("SampleScene"))
        {
            played = false;
            WeloveAudioPlayer.Instance.WlaDeactivatePage("GOOD");
            WeloveAudioPlayer.Instance.WlaDeactivatePage("DEFEAT");
            WeloveAudioPlayer.Instance.WlaActivatePage("STANDARD");

            FlowerScore score = FindObjectOfType<FlowerScore>();
            // BAD is active while the negative line is above 80 percent of the score. With
            // currentScore 50, a negativeScore of 45 exceeds 40 and turns BAD on.
            if(score.negativeScore > (score.currentScore*0.8))
            {
                WeloveAudioPlayer.Instance.WlaActivatePage("BAD");
            }
            else
            {
                WeloveAudioPlayer.Instance.WlaDeactivatePage("BAD");
            }
        }
        else
        {
            WeloveAudioPlayer.Instance.WlaDeactivatePage("STANDARD");
            WeloveAudioPlayer.Instance.WlaDeactivatePage("BAD");
        }
    }
}
