/*
 * Runs the main dashboard scene: it shows each of the four missions' state, the days left until
 * the game's end date, and a chat overlay around an Earth character. Awake looks up every widget
 * once, wires the buttons and hides the overlay; Update then polls flags on the game's Earth
 * object, makes the small Earth's outline blink, and opens the big Earth when the device is
 * shaken. The overlay always opens through toBigEarth and always closes through closeBigEarth.
 * Those two methods share needCheck, needCheckS, shaked and the Earth's opened/closing flags with
 * Update, so a change in one must be matched in the others. When all four missions are completed,
 * finishSeq walks taps through a sequence of farewell messages in next().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DashboardScreen : MonoBehaviour
{

    private Game game;
    private GameControl control;    

    private Text duration;
    private TimeSpan diff;
    private DateTime startDate;
    private DateTime endDate;
    private Button mission1;
    private Button mission2;
    private Button mission3;
    private Button mission4;
    private GameObject panelB;
    private int badgeCount;
    private int completedCount;
    private GameObject error;
    private GameObject smallEarth;
    private GameObject blueP;
    private GameObject bigEarth;
    private GameObject bubble;
    private GameObject textEntry;
    private GameObject sendText;
    private GameObject exitEarth;
    private InputField userText;
    private Text earthText;
    private GameObject earthT;
    /// <summary>
    /// Stays 0 during normal play. Awake sets it to 1 on the run that first sees all four missions
    /// completed, and next() moves it from 1 up to 5.
    /// </summary>
    private int finishSeq = 0;
    private Animator earthAnim;
    private Animator earthAnimS;
    /// <summary>
    /// Frame counter for polling. Once it passes 250, ServerControl.checkEarthNeed("ATTENTION") is
    /// called and the counter restarts, so the call happens about every 251 frames.
    /// </summary>
    private int checkTime = 0;
    /// <summary>
    /// True while Update polls for the Earth's need. It is cleared when a need is found or when the
    /// big Earth opens, and set again by closeBigEarth.
    /// </summary>
    private bool needCheck = true;
    /// <summary>
    /// Tracks whether the small Earth's outline is currently in its red, 7-pixel state;
    /// changeOutline flips it on each call.
    /// </summary>
    private bool red = false;
    private string userTserver;
    /// <summary>
    /// Alternates on every red phase, so Handheld.Vibrate fires on only every other red blink.
    /// </summary>
    private bool vibrate = true;

    /// <summary>
    /// Frames counted since the last shake. Shakes are sampled only once this passes 40. Start sets
    /// it to 35, so the first sample comes about six frames after the scene starts, and a detected
    /// shake resets it to 0.
    /// </summary>
    private int checkShake = 0;
    private bool needCheckS = true;
    /// <summary>
    /// Assumed sampling interval of 1/60 s; together with the kernel width below it sets the
    /// low-pass filter factor.
    /// </summary>
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    /// <summary>
    /// Squared in Start (2.0 becomes 4.0) so it can be compared with sqrMagnitude without taking a
    /// square root.
    /// </summary>
    private float shakeDetectionThreshold = 2.0f;
    private float lowPassFilterFactor;
    /// <summary>
    /// Running low-pass average of the accelerometer. Subtracting it from a new reading leaves only
    /// sudden changes.
    /// </summary>
    private Vector3 lowPassValue;
    /// <summary>
    /// Set when a shake opened the Earth and cleared by closeBigEarth.
    /// </summary>
    private bool shaked = false;

    //Called at the beginning
    void Awake()
    {

        // The Game model and the GameControl both come from the object tagged "game", so that
        // object must exist in this scene.
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();

        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();

        control.Save();
        
        //Initialization

        badgeCount = 0;
        // Both counters must be zero before the initButton calls below, because those calls
        // increment them.
        completedCount = 0;
        // Loads the sprite from Resources at "Images/Avatar/" plus the player's avatar name.
        GameObject.Find("Avatar image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Avatar/" + game.getPlayer().getAvatar());
        GameObject.Find("Avatar button").GetComponent<Button>().onClick.AddListener(delegate { Avatar(); });
        GameObject.Find("Badges button").GetComponent<Button>().onClick.AddListener(delegate { Badges(); });
        GameObject.Find("Out button").GetComponent<Button>().onClick.AddListener(delegate { GetOut(); });
        GameObject.Find("Ranking button").GetComponent<Button>().onClick.AddListener(delegate { Ranking(); });

        duration = GameObject.Find("Duration label").GetComponent<Text>();

        mission1 = GameObject.Find("Mission 1").GetComponent<Button>();
        mission2 = GameObject.Find("Mission 2").GetComponent<Button>();
        mission3 = GameObject.Find("Mission 3").GetComponent<Button>();
        mission4 = GameObject.Find("Mission 4").GetComponent<Button>();

        //Check if missions are locked/unlocked/completed/on time
        initButton(mission1, 1);
        initButton(mission2, 2);
        initButton(mission3, 3);
        initButton(mission4, 4);

        //Days remaining to the game's end
        endDate = game.getEndDate();
        // Whole days are taken from the end date minus the current time. Math.Round uses banker's
        // rounding by default: 2.6 days shows "3", 2.5 shows "2", and the value goes negative once
        // the end date has passed.
        diff = endDate.Subtract(System.DateTime.Now);
        duration.text = Math.Round(diff.TotalDays, 0).ToString();


        GameObject.Find("CloseBadge").GetComponent<Button>().onClick.AddListener(delegate { CloseBadge(); });
        panelB = GameObject.Find("Info badge");
        // The badge panel stays hidden until CloseFinish shows it.
        panelB.SetActive(false);

        error = GameObject.Find("Error");
        hideError();

        //Earth

        GameObject.Find("EarthSmall").GetComponent<Button>().onClick.AddListener(delegate { toBigEarth(0); });
        // The EarthSmall click listener passes access 0 to toBigEarth, which marks the opening as
        // a user tap.
        earthAnimS = GameObject.Find("EarthSmall").GetComponent<Animator>();
        smallEarth = GameObject.Find("EarthSmall");

        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);

        GameObject.Find("EarthBig").GetComponent<Button>().onClick.AddListener(delegate { next(); });
        earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();
        bigEarth = GameObject.Find("EarthBig");
        // The big Earth and every chat widget below start hidden; only toBigEarth and Update make
        // them visible.
        bigEarth.SetActive(false);

        bubble = GameObject.Find("BubbleE");
        bubble.SetActive(false);

        earthText = GameObject.Find("EarthText").GetComponent<Text>();
        earthT = GameObject.Find("EarthText");
        earthT.SetActive(false);

        textEntry = GameObject.Find("UserT");
        userText = GameObject.Find("UserT").GetComponent<InputField>();
        textEntry.SetActive(false);

        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(delegate { updateBubble(0); });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);

        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(delegate { closeBigEarth(0); });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);

        if (!game.isFinished())
        {
            // completedCount reaches 4 only when initButton found all four missions completed.
            // isFinished guards this block, so it runs on just one visit: it marks the game
            // finished, opens the big Earth with access 1 (red outline and no automatic close) and
            // sets finishSeq to 1 so taps step through next().
            if (completedCount == 4)
            {
                game.setFinished(true);
                game.setFinishedDate();
                toBigEarth(1);
                earthText.text = "La teva feina aquí ja ha acabat, has completat totes les missions!";
                textEntry.SetActive(false);
                sendText.SetActive(false);
                exitEarth.SetActive(false);
                finishSeq++;
            }
        }

    }

    void Start()
    {
        // Passes the small Earth's Animator to ServerControl and restarts its "ATTENTION" need.
        ServerControl.Instance.updateEarthState(earthAnimS);

        ServerControl.Instance.restartEarthNeed("ATTENTION");

        // With the values above, the factor is (1/60)/1, about 0.0167, so each sample moves the
        // average by under 2%.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeding the average with the current reading stops the first delta from showing up as a
        // false shake.
        lowPassValue = Input.acceleration;
        shaked = false;

        needCheckS = true;
        checkShake = 35;

        // Clears the Earth's opened, closing and close flags so an overlay left over from another
        // scene does not stay active here.
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);

        if (!game.isFinished())
        {
            // Requests the "END_GAME" need; Update reacts when the Earth reports getEndNeed.
            ServerControl.Instance.checkEarthNeed("END_GAME");
        }
    }

    void Update()
    {
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                // Each touch that begins is passed to ServerControl with its x and y formatted in
                // the invariant culture, so the decimal separator is always a dot.
                ServerControl.Instance.captureTouch("DashboardScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Now);
            }
        }

        // The end-game reminder takes priority over attention polling and shake detection for that
        // frame. Its flag is cleared at once, so the reminder is shown only once, and access 9
        // closes it after 5 s.
        if (game.getEarth().getEndNeed() && !game.getEarth().isOpened())
        {
            game.getEarth().setEndNeed(false);
            ServerControl.Instance.restartEarthNeed("END_GAME");
            toBigEarth(9);
            earthText.text = "Recorda que tens dos dies per completar les missions que hagis acceptat!";
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
        }
        else
        {
            if (needCheck)
            {
                checkTime++;
                if (checkTime > 250)
                {
                    ServerControl.Instance.checkEarthNeed("ATTENTION");
                    checkTime = 0;
                }
                // When a need appears, blinking starts after 0.5 s and polling stops.
                // changeOutline then reschedules itself for as long as the need lasts.
                if (game.getEarth().getNeed())
                {
                    Invoke("changeOutline", 0.5f);
                    Debug.Log("NEED ON");
                    needCheck = false;
                }
                else
                {
                    // If the need ended while the outline was red, a single call restores the
                    // normal outline; changeOutline does not reschedule because the need is false.
                    if (red)
                    {
                        changeOutline();
                    }
                }
            }
            if (needCheckS)
            {
                checkShake++;
                if (checkShake > 40)
                {
                    // Sampling is skipped while the Earth is open or closing. The average is not
                    // updated during that time.
                    if ((!game.getEarth().isOpened()) && (!game.getEarth().isClosing()))
                    {
                        Vector3 acceleration = Input.acceleration;
                        lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                        // A high-pass value: for example, a sudden jump of 2.1 along x from rest
                        // gives a delta of about 2.065. Its square, about 4.26, passes the
                        // threshold of 4.
                        Vector3 deltaAcceleration = acceleration - lowPassValue;

                        if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                        {
                            checkShake = 0;
                            ServerControl.Instance.captureShake("DashboardScreen", System.DateTime.Now);
                            shaked = true;
                            toBigEarth(2);
                        }
                    }
                }
            }
            else
            {
                // Runs while shake sampling is off, which means the big Earth was opened. The
                // input widgets appear only once the Earth reports opened and not closing.
                if (game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    textEntry.SetActive(true);
                    sendText.SetActive(true);
                    exitEarth.SetActive(true);
                }
            }
        }

        // A close request from the Earth hides the input at once, marks the Earth as closing, and
        // closes the overlay 5 s later through waitAndClose.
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

    //Check if missions are locked/unlocked/completed/on time
    void initButton(Button b, int idx)
    {

        //Checks
        b.gameObject.GetComponentsInChildren<Image>()[2].enabled = false;
        // The indexes follow the order of child Images in the button's hierarchy, so reordering
        // children changes which icon is toggled. Indexes 2 to 6 are cleared first, so a locked
        // mission shows none of them.
        b.gameObject.GetComponentsInChildren<Image>()[3].enabled = false;
        b.gameObject.GetComponentsInChildren<Image>()[4].enabled = false;
        b.gameObject.GetComponentsInChildren<Image>()[5].enabled = false;
        b.gameObject.GetComponentsInChildren<Image>()[6].enabled = false;

        //Missions button
        b.onClick.AddListener(delegate { Mission(idx); });

        //Check if mission is unlocked
        if (game.getMission(idx).isUnlocked())
        {
            //Check if mission is completed
            if (game.getMission(idx).isCompleted())
            {
                //Mission completed
                b.gameObject.GetComponentsInChildren<Image>()[3].enabled = true;

                // Counted toward the comparison with 4 in Awake.
                completedCount++;

                //Check if mission has badge
                if (game.getMission(idx).hasBadge())
                {
                    b.gameObject.GetComponentsInChildren<Image>()[6].enabled = true;
                    // Counted toward the comparison with 4 in CloseFinish.
                    badgeCount++;
                }
            }
            //Mission not completed
            else
            {
                // Not completed: index 2 is shown, and indexes 4 and 5 are added when the mission
                // is on time.
                b.gameObject.GetComponentsInChildren<Image>()[2].enabled = true;
                if (game.getMission(idx).isOnTime())
                {
                    b.gameObject.GetComponentsInChildren<Image>()[4].enabled = true;
                    b.gameObject.GetComponentsInChildren<Image>()[5].enabled = true;
                }
            }
        }
    }

    //Buttons

    public void Avatar()
    {
        ServerControl.Instance.captureClick("DashboardScreen", "Avatar button", System.DateTime.Now);
        // Gender 0 loads "Avatar_girl"; any other value loads "Avatar_boy".
        if (game.getPlayer().getGender() == 0)
        {
            SceneManager.LoadScene("Avatar_girl");
        }
        else
        {
            SceneManager.LoadScene("Avatar_boy");
        }
    }

    public void Badges()
    {
        ServerControl.Instance.captureClick("DashboardScreen", "Badges button", System.DateTime.Now);
        SceneManager.LoadScene("Badges");
    }

    public void Ranking()
    {
        ServerControl.Instance.captureClick("DashboardScreen", "Ranking button", System.DateTime.Now);

        //No internet connection
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // The error stays visible for 3 s, then hideError runs through Invoke.
            error.SetActive(true);
            Invoke("hideError", 3f);
        }
        //We have internet conection
        else
        {
            SceneManager.LoadScene("Ranking");
        }
    }

    public void GetOut()
    {
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    public void CloseFinish()
    {
        // The panel opens only when all four missions carried a badge; with fewer badges nothing
        // happens.
        if (badgeCount == 4)
        {
            panelB.SetActive(true);
        }
    }

    public void CloseBadge()
    {
        ServerControl.Instance.captureClick("DashboardScreen", "CloseBadge", System.DateTime.Now);
        // The panel is hidden whatever happens next; the Score scene loads only when checkTime is
        // true.
        panelB.SetActive(false);
        if (game.checkTime())
        {
            // 5 is used as the mission number for the final badge, worth 5 points, given only
            // when checkTime() is true.
            game.setCurrentMission(5);
            game.getPlayer().addPoints(5);
            ServerControl.Instance.recordPoints("Dashboard", System.DateTime.Now, game.getPlayer().getPoints(), game.getPlayer().getPointsToAdd());

            SceneManager.LoadScene("Score");
        }
    }

    //Scene's switch

    public void Mission(int idx)
    {
        // Each case works the same way. A completed mission opens the Earth with a message: access
        // 7 if the game is finished, otherwise a per-mission access from 3 to 6 that closes by
        // itself after 5 s. Any other mission becomes the current one, then loads its working
        // scene if unlocked or "AcceptMission" if not.
        switch (idx)
        {
            case 1:
                ServerControl.Instance.captureClick("DashboardScreen", "Mission 1", System.DateTime.Now);
                if (game.getMission(idx).isCompleted())
                {
                    if (game.isFinished())
                    {
                        toBigEarth(7);
                        earthText.text = "Ja has completat el joc!";
                    }
                    else
                    {
                        toBigEarth(3);
                        earthText.text = "Ja has completat la missió Psicòleg! Mira a veure què més et queda per fer.";
                    }
                }
                else
                {
                    game.setCurrentMission(1);
                    if (game.getMission(1).isUnlocked())
                    {
                        SceneManager.LoadScene("SelectPerson");
                    }
                    else
                    {
                        SceneManager.LoadScene("AcceptMission");
                    }
                }
                break;
            case 2:
                ServerControl.Instance.captureClick("DashboardScreen", "Mission 2", System.DateTime.Now);
                if (game.getMission(idx).isCompleted())
                {
                    if (game.isFinished())
                    {
                        toBigEarth(7);
                        earthText.text = "Ja has completat el joc!";
                    }
                    else
                    {
                        toBigEarth(4);
                        earthText.text = "Ja has completat la missió Detectiu! Mira a veure què més et queda per fer.";
                    }
                }
                else
                {
                    game.setCurrentMission(2);
                    if (game.getMission(2).isUnlocked())
                    {
                        SceneManager.LoadScene("SelectPerson");
                    }
                    else
                    {
                        SceneManager.LoadScene("AcceptMission");
                    }
                }
                break;
            case 3:
                ServerControl.Instance.captureClick("DashboardScreen", "Mission 3", System.DateTime.Now);
                if (game.getMission(idx).isCompleted())
                {
                    if (game.isFinished())
                    {
                        toBigEarth(7);
                        earthText.text = "Ja has completat el joc!";
                    }
                    else
                    {
                        toBigEarth(5);
                        earthText.text = "Ja has completat la missió Electricista! Mira a veure què més et queda per fer.";
                    }
                }
                else
                {

                    game.setCurrentMission(3);
                    if (game.getMission(3).isUnlocked())
                    {
                        // Mission 3 is cast to Mission3 and resumes at "SelectDay" once part 1 is
                        // done, otherwise at "SelectRoom".
                        if (((Mission3)game.getMission(3)).isPart1Completed())
                        {
                            SceneManager.LoadScene("SelectDay");
                        }
                        else
                        {
                            SceneManager.LoadScene("SelectRoom");
                        }
                    }
                    else
                    {
                        SceneManager.LoadScene("AcceptMission");
                    }
                }
                break;
            case 4:
                ServerControl.Instance.captureClick("DashboardScreen", "Mission 4", System.DateTime.Now);
                if (game.getMission(idx).isCompleted())
                {
                    if (game.isFinished())
                    {
                        toBigEarth(7);
                        earthText.text = "Ja has completat el joc!";
                    }
                    else
                    {
                        toBigEarth(6);
                        earthText.text = "Ja has completat la missió Periodista! Mira a veure què més et queda per fer.";
                    }
                }
                else
                {
                    game.setCurrentMission(4);
                    if (game.getMission(4).isUnlocked())
                    {
                        SceneManager.LoadScene("SelectPerson");
                    }
                    else
                    {
                        SceneManager.LoadScene("AcceptMission");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Access codes: 0 is a tap on the small Earth, 1 is game completion, 2 is a shake, 3 to 6 are
    /// completed-mission messages, 7 is a finished game, 8 is the follow-up 2 s after 7, and 9 is
    /// the end-game reminder.
    /// </summary>
    public void toBigEarth(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("DashboardScreen", "EarthSmall", System.DateTime.Now);
        }

        ServerControl.Instance.cancelTask();
        // Shake sampling stays off until closeBigEarth turns it back on.
        needCheckS = false;

        // If needCheck is already false, a need was found and blinking is running, so clearing the
        // need ends the changeOutline chain. Otherwise only polling stops.
        if (!needCheck)
        {
            game.getEarth().setNeed(false);
            Debug.Log("NEED OFF");
        }
        else
        {
            needCheck = false;
        }

        blueP.SetActive(true);

        bigEarth.SetActive(true);
        // Only the completion opening gets the red 7-pixel outline; closeBigEarth(1) restores it.
        if (access == 1)
        {
            bigEarth.GetComponent<Outline>().effectColor = Color.red;
            bigEarth.GetComponent<Outline>().effectDistance = new Vector2(7, 7);
        }
        // Moods 0, 1 and 2 each fire a trigger; any other mood leaves the animation unchanged.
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
        smallEarth.SetActive(false);
        // These openings ask for a reply at once through updateBubble(1), sending whatever text is
        // in the input field. Access 1 matches no branch and stays open until next() closes it.
        if ((access == 0) || (access == 2) || (access == 8))
        {    
            updateBubble(1);
        }
        else if ((access == 3) || (access == 4) || (access == 5) || (access == 6) || (access == 9))
        {
            // These openings show a fixed message, hide the input and close themselves 5 s later.
            game.getEarth().setClose(false);
            game.getEarth().setClosing(true);
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
            StartCoroutine(waitAndClose());
        }
        else if (access == 7)
        {
            StartCoroutine(waitAndTalk());
        }
    }

    IEnumerator waitAndTalk()
    {
        // After 2 s the Earth is opened again with access 8, which requests a reply.
        yield return new WaitForSeconds(2);
        toBigEarth(8);
    }

    public void closeBigEarth(int access)
    {
        // Access 0 is the ExitXat button, which also passes "-1" to updateTirednessMax. Access 1
        // is an automatic close, which restores the big Earth's outline to semi-transparent black,
        // 3 pixels.
        if (access == 0)
        {
            ServerControl.Instance.captureClick("DashboardScreen", "ExitXat", System.DateTime.Now);
            ServerControl.Instance.updateTirednessMax("-1");
        }
        else if (access == 1)
        {
            bigEarth.GetComponent<Outline>().effectColor = new Color32(0, 0, 0, 128);
            bigEarth.GetComponent<Outline>().effectDistance = new Vector2(3, 3);            
        }
        ServerControl.Instance.cancelTask();
        ServerControl.Instance.restartEarthNeed("ATTENTION");
        // Every close passes "-5" to updateMotivation, matching the "5" passed by updateBubble.
        ServerControl.Instance.updateMotivation("-5");

        blueP.SetActive(false);

        bigEarth.SetActive(false);
        bubble.SetActive(false);
        earthText.text = "";
        earthT.SetActive(false);
        textEntry.SetActive(false);
        sendText.SetActive(false);
        exitEarth.SetActive(false);
        smallEarth.SetActive(true);
        switch (game.getEarth().getMood())
        {
            case 0:
                earthAnimS.SetTrigger("SmallH");
                break;
            case 1:
                earthAnimS.SetTrigger("SmallN");
                break;
            case 2:
                earthAnimS.SetTrigger("SmallS");
                break;
        }
        // Attention polling restarts from zero and shake sampling resumes. checkShake is not reset
        // here, so after a shake it still needs 41 frames.
        checkTime = 0;
        needCheck = true;

        needCheckS = true;
        shaked = false;

        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);

        // Set after the clear, so the next time the bubble opens it shows this text until it is
        // replaced.
        earthText.text = "Un moment, si us plau.";
    }

    /// <summary>
    /// Access 0 is the send button; access 1 is an automatic request from toBigEarth.
    /// </summary>
    public void updateBubble(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("DashboardScreen", "SendText", System.DateTime.Now);
        }

        userTserver = userText.text;

        if (userTserver.Equals(""))
        {
            // An empty input is sent as the string "NULL".
            userTserver = "NULL";
        }

        if (game.getEarth().getRestart() == 1)
        {
            // When the Earth's restart value is 1, any pending ServerControl task is cancelled
            // before a new text is requested.
            ServerControl.Instance.cancelTask();
        }

        if (shaked)
        {
            // The bubble's Text and the big Earth's Animator are handed to ServerControl along
            // with the user's text.
            ServerControl.Instance.updateEarthText(userTserver, "Dashboard", 0, earthText, earthAnim, null, System.DateTime.Now);
        }
        else
        {
            ServerControl.Instance.updateEarthText(userTserver, "Dashboard", 0, earthText, earthAnim, null, System.DateTime.Now);
        }
        
        ServerControl.Instance.updateMotivation("5");
        // The field is cleared after its text was copied, so the same message is not sent twice.
        userText.text = string.Empty;
    }

    IEnumerator waitAndClose()
    {
        // Access 1 also restores the big Earth's outline, which matters after the red completion
        // opening.
        yield return new WaitForSeconds(5);
        closeBigEarth(1);
    }

    //In a case of an advice, loads the next text and button status until user close Earth
    private void next()
    {
        ServerControl.Instance.captureClick("DashboardScreen", "EarthBig", System.DateTime.Now);
        // When finishSeq is 0 or 5 a tap is only logged. Each farewell step moves it forward by
        // one, and the last step closes the Earth and may open the badge panel.
        switch (finishSeq)
        {
            case 1:
                // duration.text holds the rounded days left, computed in Awake.
                earthText.text = "Ara nomès has d'esperar " + duration.text + " dies per saber quin agent especial ha recuperat més energia i descobrir si ets tu el guanyador.";
                finishSeq++;
                break;
            case 2:
                earthText.text = "Pots entrar a fer un cop d'ull al rànking i a parlar amb mi sempre que vulguis.";
                finishSeq++;
                break;
            case 3:
                earthText.text = "Moltes gràcies i fins una altra!";
                finishSeq++;
                break;
            case 4:
                finishSeq++;
                closeBigEarth(1);
                CloseFinish();
                break;
        }
    }

    //Hide the error message
    private void hideError()
    {
        error.SetActive(false);
    }

    //change colour of the outline a few times
    private void changeOutline()
    {
        // Each call flips between red at 7 pixels and semi-transparent black at 3 pixels.
        if (red)
        {
            smallEarth.GetComponent<Outline>().effectColor = new Color32(0, 0, 0, 128);
            smallEarth.GetComponent<Outline>().effectDistance = new Vector2(3, 3);
            red = false;
        }
        else
        {
            smallEarth.GetComponent<Outline>().effectColor = Color.red;
            smallEarth.GetComponent<Outline>().effectDistance = new Vector2(7, 7);
            if (vibrate)
            {
                Handheld.Vibrate();
                vibrate = false;
            } else
            {
                vibrate = true;
            }
            red = true;
        }
        // The method re-invokes itself every 0.5 s while the need lasts, so one blink cycle takes
        // 1 s and vibration fires about every 2 s.
        if (game.getEarth().getNeed())
        {
            Invoke("changeOutline", 0.5f);
        }
    }
}
