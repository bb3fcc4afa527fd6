/*
 * Shows player and wizard scores as two complementary fill bars. Awake draws them from the stored
 * points, then stores points plus pointsToAdd and sends the update to the database and the server.
 * On the object named "Score", Update then grows the player bar by pointsToAdd, one thousandth per
 * frame, while the wizard bar shrinks by the same amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    private Image wizardBar;
    private Image playerBar;
    private Text wizardScore;
    private Text playerScore;
    private Game game;
    private float pointsToAdd;
    private float points;
    private double timeCount;
    private float lapse;

    void Awake()
    {
        timeCount = 0;
        lapse = 0.001f;
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        wizardBar = GameObject.Find("Wizard bar").GetComponent<Image>();
        playerBar = GameObject.Find("Player bar").GetComponent<Image>();
        wizardScore = GameObject.Find("ScoreW").GetComponent<Text>();
        playerScore = GameObject.Find("ScoreP").GetComponent<Text>();
        pointsToAdd = game.getPlayer().getPointsToAdd();
        points = game.getPlayer().getPoints();
        // Points are on a 0–100 scale, so 40 points fills the player bar to 0.4 and the wizard bar
        // to 0.6. The scores show the same points times 10000.
        playerBar.fillAmount = points / 100;
        wizardBar.fillAmount = (100 - points) / 100;
        playerScore.text = (points * 10000).ToString();
        wizardScore.text = ((100 - points) * 10000).ToString();
        // The bars were drawn from the old total first, so the animation in Update starts from it
        // while the player already holds the sum.
        game.getPlayer().setPoints(pointsToAdd + points);
        BDControl.Instance.startUpdatePlayer();
        ServerControl.Instance.recordPoints("ProgressBar", System.DateTime.Now, game.getPlayer().getPoints(), game.getPlayer().getPointsToAdd());
    }

    // Update is called once per frame
    void Update()
    {
        if (gameObject.name == "Score")
        {
            pointsToAdd = game.getPlayer().getPointsToAdd();
            // Grows by 0.001 per frame up to pointsToAdd/100. For example, 5 points takes 51
            // frames (0 to 0.05 inclusive). Both sides are rounded to 4 places, so float drift
            // neither passes nor falls short of the limit.
            if (timeCount <= System.Math.Round(pointsToAdd / 100.0, 4))
            {
                playerBar.fillAmount += lapse;
                wizardBar.fillAmount -= lapse;
                // timeCount is a fill fraction, so multiplying it by 1000000 equals timeCount ×
                // 100 points × 10000. With 40 points and timeCount 0.02, the player shows 420000.
                playerScore.text = ((int)(points * 10000 + timeCount * 1000000)).ToString();
                wizardScore.text = ((int)((100 - points) * 10000 - timeCount * 1000000)).ToString();
                timeCount = System.Math.Round(timeCount + lapse, 4);
            }
        }
    }
}
