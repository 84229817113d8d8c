/*
 * Keeps the game score, shows it as falling and desaturated leaves, and switches scenes on a win,
 * a loss or a key press. Positive changes add to currentScore, while ChangeScore with a negative
 * amount raises negativeScore instead. Once currentScore is below that line, it drains at
 * scoreLoseSpeed per second.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FlowerScore : MonoBehaviour
{
    public float maxScore;
    public float currentScore = 20.0f;
    public float negativeScore;

    public float scoreLoseSpeed;

    public Transform leavesHolder;

    

    public RobotLogic tutorialRobot;
    public string winLevel;
    public string loseLevel;
    void Start()
    {
        // The tutorial robot starts broken with no issue and zero timings. After its Fix the
        // countdown stays at zero, so it never breaks again.
        if(tutorialRobot)
        {
            BreakAfterTime bat = tutorialRobot.GetComponent<BreakAfterTime>();
            bat.remaining = 0.0f;
            bat.maxTime = 0.0f;
            bat.minTime = 0.0f;
            bat.issues.Clear();
            bat.isBroken = true;
            bat.BeginMentalIssue();
        }
    }

    void Update()
    {
        if(currentScore < negativeScore)
        {
            currentScore -= scoreLoseSpeed * Time.deltaTime;
        }

        for(int i = 0;i < leavesHolder.childCount; i++)
        {
            // With 10 leaves, maxScore 100, currentScore 45 and negativeScore 20, leaves 5 to 9
            // fall and leaves 0 and 1 lose their saturation.
            float target = ((float)i / leavesHolder.childCount);
            bool shouldFall = target > (currentScore / maxScore);
            bool isNegative = target < (negativeScore / maxScore);
            Transform child = leavesHolder.GetChild(i).GetChild(0);
            child.GetComponent<Animator>().SetBool("Losing", shouldFall);
            child.GetComponent<Renderer>().material.SetFloat("_Saturation", (isNegative ? 0.0f : 1.0f));
        }

        CheckScore();
    }

    public void ChangeScore(float amount)
    {
        if (amount > 0)
            currentScore += amount;
        else if(currentScore >= negativeScore)
        {
            negativeScore += -amount;
        }
    }

    public void CheckScore()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            SceneManager.LoadScene(winLevel);
        }

        if (Input.GetKeyUp(KeyCode.R))
        {
            string scene = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene(scene);
        }

        if (currentScore >= maxScore)
        {
            SceneManager.LoadScene(winLevel);
        }

        if (currentScore <= 0)
        {
            SceneManager.LoadScene(loseLevel);
        }
    }
}
