/*
 * Screen that stays behind a loading panel until hideLoadingP is called, with a Previous button
 * back to the Dashboard and the same shake-triggered big Earth chat as the questionnaire screen.
 * Awake wires the buttons, shows the loading panel and hides the chat objects. Update logs
 * touches, checks the accelerometer for a shake and follows the open and close flags on the shared
 * Earth object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;

public class RankingScreen : MonoBehaviour {
    private Game game;

    private GameObject blueP;
    private GameObject bigEarth, bubble, textEntry, sendText, exitEarth;
    private InputField userText;
    private Text earthText;
    private GameObject earthT, loadingP;
    private Animator earthAnim;
    private string userTserver;
    /// <summary>
    /// Set by the first instance to run Awake and not replaced by later instances; Instance exposes
    /// it so other code can call hideLoadingP.
    /// </summary>
    private static RankingScreen instanceR;

    //Shake
    private int checkShake = 0;
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    /// <summary>
    /// Squared in Start to 4.0 and compared with sqrMagnitude, so a departure of at least 2 units
    /// counts as a shake.
    /// </summary>
    private float shakeDetectionThreshold = 2.0f;
    /// <summary>
    /// Set in Start to (1/60)/1 ≈ 0.0167, the share of each new reading blended into the average.
    /// </summary>
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;
    private bool needCheckS = true;

    public static RankingScreen Instance { get { return instanceR; } }

    void Awake() {
        if (instanceR == null) instanceR = this;

        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(delegate {
            back();
        });

        loadingP = GameObject.Find("LoadingP");
        // The loading panel is shown from the start and stays until hideLoadingP runs.
        loadingP.SetActive(true);

        //Earth big
        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);
        // Components are fetched before their objects are deactivated, because GameObject.Find
        // does not return inactive objects.
        earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();
        bigEarth = GameObject.Find("EarthBig");
        bigEarth.SetActive(false);
        bubble = GameObject.Find("BubbleE");
        bubble.SetActive(false);
        earthText = GameObject.Find("EarthText").GetComponent<Text>();
        earthT = GameObject.Find("EarthText");
        earthT.SetActive(false);
        textEntry = GameObject.Find("UserT");
        userText = GameObject.Find("UserT").GetComponent<InputField>();
        textEntry.SetActive(false);
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(delegate {
            updateBubble(0);
        });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(delegate {
            closeBigEarth(0);
        });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);

    }


    // Use this for initialization
    void Start () {
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeding with the current reading stops resting gravity from counting as a shake on the
        // first check.
        lowPassValue = Input.acceleration;

        needCheckS = true;
        checkShake = 35;
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);
    }
	
	// Update is called once per frame
	void Update () {
        //capture touch
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    // Positions use the invariant culture so the decimal separator is always a
                    // dot.
                    ServerControl.Instance.captureTouch("RankingScreen", Input.GetTouch(i).position.x.ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position.y.ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
                }
            }
        }

        if (needCheckS)
        {
            checkShake++;
            //Catch shake
            if (checkShake > 40)
            {
                // Checking pauses while the Earth is open or closing; the filter only updates in
                // frames that check.
                if (!game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    Vector3 acceleration = Input.acceleration;
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    Vector3 deltaAcceleration = acceleration - lowPassValue;

                    // Example: a reading that differs from the average by (1.5, 1.5, 0) gives 4.5,
                    // which is at least 4, so the Earth opens.
                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        checkShake = 0;
                        ServerControl.Instance.captureShake("RankingScreen", System.DateTime.Now);
                        toBigEarth();
                    }

                }
            }
        }
        else
        {
            //Wait for open the big earth
            if (game.getEarth().isOpened() && !game.getEarth().isClosing())
            {
                // The input controls appear only once the Earth's opened flag turns true, and this
                // class only clears that flag.
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }



        // A close request hides the input at once and marks the Earth as closing, then waits 3.5
        // seconds before closeBigEarth(1).
        if (game.getEarth().getClose())
        {
            game.getEarth().setClose(false);
            game.getEarth().setClosing(true);
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
            StartCoroutine(waitAndClose());
        }
    }
    void back() {
        ServerControl.Instance.captureClick("RankingScreen", "Previous", DateTime.Now);
        SceneManager.LoadScene("Dashboard");
    }
    IEnumerator waitAndClose()
    {
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }

    public void toBigEarth()
    {
        // Stops shake checking and plays the small animation for mood 0, 1 or 2; other moods
        // trigger none.
        needCheckS = false;
        blueP.SetActive(true);
        bigEarth.SetActive(true);
        switch (game.getEarth().getMood())
        {
            case 0:
                earthAnim.SetTrigger("SmallH");
                break;
            case 1:
                earthAnim.SetTrigger("SmallN");
                break;
            case 2:
                earthAnim.SetTrigger("SmallS");
                break;
        }
        bubble.SetActive(true);
        earthT.SetActive(true);

        updateBubble(1);
    }

    public void closeBigEarth(int access)
    {
        // Only the button path (0) logs the click and lowers the maximum tiredness; both paths
        // cancel the task, lower motivation by 10, reset the flags and resume checking.
        if (access == 0)
        {
            ServerControl.Instance.captureClick("RankingScreen", "ExitXat", DateTime.Now);
            ServerControl.Instance.updateTirednessMax("-1");
        }

        ServerControl.Instance.cancelTask();
        ServerControl.Instance.updateMotivation("-10");
        blueP.SetActive(false);
        bigEarth.SetActive(false);
        bubble.SetActive(false);
        earthText.text = "";
        earthT.SetActive(false);
        textEntry.SetActive(false);
        sendText.SetActive(false);
        exitEarth.SetActive(false);
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        needCheckS = true;
    }
    public void updateBubble(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("RankingScreen", "SendText", DateTime.Now);
        }
        // Empty input is sent as "NULL". Motivation rises by 5 and the field is cleared after
        // sending.
        userTserver = userText.text;
        if (userTserver.Equals(""))
            userTserver = "NULL";

        // A restart value of 1 cancels the running server task before the new text is sent.
        if (game.getEarth().getRestart() == 1)
            ServerControl.Instance.cancelTask();
        ServerControl.Instance.updateEarthText(userTserver, "RankingScreen", 0, earthText, earthAnim, null, DateTime.Now);

        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;

    }

    public void hideLoadingP() {
        // Only hides the panel; nothing in this class calls it.
        loadingP.SetActive(false);
    }
}
