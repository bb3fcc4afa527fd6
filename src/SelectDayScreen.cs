/*
 * Runs a screen for choosing day 1 or day 2 of mission 3, and hosts a large talking Earth that
 * opens when the device is shaken or at once when both days are already complete. Start wires the
 * buttons, hides the Earth panels, marks completed days and counts them in done. Update logs
 * touches and watches the accelerometer while needCheckS is true. Once the Earth reports it is
 * opened, Update shows the chat controls, and when the Earth requests closing it starts a timed
 * close. Closing after a shake resumes shake watching; any other close runs finished, which
 * completes the mission only when the device is online. The Earth flags on game (opened, closing,
 * close) coordinate these steps between frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectDayScreen : MonoBehaviour {
    private Game game;
    /// <summary>
    /// Number of days shown as completed, incremented once per day by showCompleted; 2 means both
    /// days are done.
    /// </summary>
    private int done;
    /// <summary>
    /// Set true only by finished on its online path; with both days done, back leaves for the
    /// Dashboard only after that.
    /// </summary>
    private bool convFinished;
    private GameObject panelB;
    private GameObject panelQ;
    private GameObject blueP;
    private GameObject bigEarth;
    private GameObject bubble;
    private GameObject textEntry;
    private GameObject sendText;
    private GameObject exitEarth;
    private InputField userText;
    private Text earthText;
    private GameObject earthT;
    private Animator earthAnim;

    private string userTserver;

    /// <summary>
    /// Frames counted while watching for shakes; detection starts only after more than 40 frames
    /// and the count resets to 0 after a detected shake.
    /// </summary>
    int checkShake = 0;
    bool needCheckS = true;
    bool shaked = false;
    /// <summary>
    /// Sampling interval of 1/60 s and kernel width of 1 s give the low-pass factor; the threshold
    /// 2 is squared in Start.
    /// </summary>
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    private float shakeDetectionThreshold = 2.0f;

    /// <summary>
    /// (1/60) / 1 is about 0.0167, so each frame moves the smoothed reading about 1.7% toward the
    /// new one.
    /// </summary>
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;
    // Use this for initialization
    void Start () {
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();

        Button selectDay1 = GameObject.Find("Day1 button").GetComponent<Button>();
        Button selectDay2 = GameObject.Find("Day2 button").GetComponent<Button>();
        selectDay1.onClick.AddListener(() =>
        {
            next(1);
        });
        selectDay2.onClick.AddListener(() =>
        {
            next(2);
        });
        initButton(selectDay1);
        initButton(selectDay2);

        Button prevButton = GameObject.Find("Previous").GetComponent<Button>();
        prevButton.onClick.AddListener(() => { back(); });

        // Reset before the showCompleted calls below, which count completed days into it.
        done = 0;
        panelQ = GameObject.Find("Reflection");
        Button finishButton = GameObject.Find("End").GetComponent<Button>();
        finishButton.onClick.AddListener(() =>
        {
            finished(2);
        });
        panelQ.SetActive(false);

        panelB = GameObject.Find("Info badge");
        panelB.SetActive(false);

        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);

        // Components and references are taken while the objects are still active, because
        // GameObject.Find does not return inactive objects.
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

        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(() =>
        {
            updateBubble(0);
        });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);

        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(() =>
        {
            closeBigEarth(0);
        });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);

        ServerControl.Instance.updateEarthState(earthAnim);

        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // Squared once so Update can compare against sqrMagnitude without a square root: 2.0
        // becomes 4.0.
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeds the filter with the current reading so the first delta is not the whole
        // acceleration.
        lowPassValue = Input.acceleration;

        shaked = false;
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);

        if (((Mission3)game.getMission(3)).getDayCompleted(1))
        {
            showCompleted(selectDay1);
        }
        if (((Mission3)game.getMission(3)).getDayCompleted(2))
        {
            showCompleted(selectDay2);
        }

        // With both days complete the Earth opens immediately; convFinished is false so back
        // reopens it until finished succeeds.
        if (done == 2)
        {
            convFinished = false;
            toBigEarth();
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                // Coordinates use the invariant culture so the logged decimal separator does not
                // depend on device locale.
                ServerControl.Instance.captureTouch("SelectDayScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Now);
            }
        }

        if (needCheckS)
        {
            checkShake++;
            if (checkShake > 40)
            {
                // Shakes are ignored while the Earth is open or closing.
                if (!game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    Vector3 acceleration = Input.acceleration;
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    // Subtracting the smoothed value leaves only sudden change. Example: smoothed
                    // (0,0,-1), reading (2,0,-1) gives smoothed x 0.033, delta 1.967, squared
                    // 3.87, below 4, so no shake; a reading of 2.1 gives squared 4.26 and
                    // triggers.
                    Vector3 deltaAcceleration = acceleration - lowPassValue;

                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        checkShake = 0;
                        ServerControl.Instance.captureShake("SelectDayScreen", DateTime.Now);

                        shaked = true;
                        toBigEarth();
                    }
                }
            }
        }
        else
        {
            // Reached after toBigEarth cleared needCheckS; the chat controls appear once the Earth
            // reports it is opened and not closing.
            if (game.getEarth().isOpened() && !game.getEarth().isClosing())
            {
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }

        // The close request is consumed once: clearing it and setting closing stops both branches
        // above from acting again before the coroutine closes the Earth.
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

    void initButton(Button b)
    {
        // Hides the second Image found in the button's hierarchy, the completed mark that
        // showCompleted turns on; it needs at least two Images.
        b.gameObject.GetComponentsInChildren<Image>()[1].enabled = false;
    }

    void showCompleted(Button b)
    {
        b.gameObject.GetComponentsInChildren<Image>()[1].enabled = true;
        // Disabling the button keeps a completed day from being chosen again.
        b.enabled = false;
        done++;
    }

    public void back()
    {
        ServerControl.Instance.captureClick("SelectDayScreen", "Previous", DateTime.Now);
        // With both days done, leaving is allowed only after finished succeeded; otherwise the
        // Earth is shown again.
        if (done == 2)
        {
            if (convFinished)
            {
                SceneManager.LoadScene("Dashboard");
            }
            else
            {
                toBigEarth();
            }
        }
        else
        {
            SceneManager.LoadScene("Dashboard");
        }
    }

    public void next(int day)
    {
        // The switch only logs the click; any other day value is still stored below.
        switch (day)
        {
            case 1:
                ServerControl.Instance.captureClick("SelectDayScreen", "Day1 button", DateTime.Now);
                break;
            case 2:
                ServerControl.Instance.captureClick("SelectDayScreen", "Day2 button", DateTime.Now);
                break;
        }
        ((Mission3)game.getMission(3)).setDayType(day);
        SceneManager.LoadScene("Mission3Part2");
    }

    public void finished(int access)
    {
        // Offline, only the Earth view is hidden and its flags reset; the mission is not completed
        // and convFinished stays false.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            earthText.text = "";
            blueP.SetActive(false);
            bigEarth.SetActive(false);
            bubble.SetActive(false);
            earthT.SetActive(false);
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
            game.getEarth().setOpened(false);
            game.getEarth().setClosing(false);
        }
        else
        {
            // The online path records usage, marks mission 3 completed and stops the server task
            // before hiding the Earth view.
            BDControl.Instance.startPostUsage();
            game.getMission(3).setCompleted(true);
            ServerControl.Instance.cancelTask();
            ServerControl.Instance.updateMotivation("-10");
            earthText.text = "";
            blueP.SetActive(false);
            bigEarth.SetActive(false);
            bubble.SetActive(false);
            earthT.SetActive(false);
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
            game.getEarth().setOpened(false);
            game.getEarth().setClosing(false);
            // The badge at index 2 is granted and displayed only when mission 3 was finished on
            // time.
            if (game.getMission(3).isOnTime())
            {
                game.getMission(3).setBadge(true);
                panelB.SetActive(true);
                GameObject.Find("Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Badges/" + game.getBadgeAt(2).getImage());
                GameObject.Find("Label").GetComponent<Text>().text = game.getBadgeAt(2).getName();
            }

            BDControl.Instance.startUpdateMission(3);
            convFinished = true;
        }
    }

    public void toBigEarth()
    {
        // Stops shake watching so Update switches to waiting for the Earth to report it is opened.
        needCheckS = false;
        blueP.SetActive(true);
        bigEarth.SetActive(true);
        // Mood values 0, 1 and 2 pick an animation trigger; any other value sets none.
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
        // Access 1 marks an automatic call, so no SendText click is logged.
        updateBubble(1);
    }

    public void updateBubble(int access)
    {

        if (access == 0)
        {
            ServerControl.Instance.captureClick("SelectDayScreen", "SendText", DateTime.Now);
        }

        userTserver = userText.text;
        // Empty input is sent to the server as "NULL".
        if (userTserver.Equals(""))
        {
            userTserver = "NULL";
        }

        // A restart value of 1 cancels the running server task before the new text request.
        if (game.getEarth().getRestart() == 1)
        {
            ServerControl.Instance.cancelTask();
        }

        // The mode sent is 0 after a shake and 5 when the Earth opened automatically.
        if (shaked)
        {
            ServerControl.Instance.updateEarthText(userTserver, "SelectDayScreen", 0, earthText, earthAnim, null, DateTime.Now);
        }
        else
        {
            ServerControl.Instance.updateEarthText(userTserver, "SelectDayScreen", 5, earthText, earthAnim, null, DateTime.Now);
        }
        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;
    }

    public void closeBigEarth(int access)
    {
        // Access 0 is a press on ExitXat; the coroutine passes 1, which skips the click log and
        // tiredness update.
        if (access == 0)
        {
            ServerControl.Instance.captureClick("SelectDayScreen", "ExitXat", DateTime.Now);
            ServerControl.Instance.updateTirednessMax("-1");
        }
        ServerControl.Instance.cancelTask();
        ServerControl.Instance.updateMotivation("-10");
        // After a shake, the Earth is fully hidden, its flags reset and shake watching resumes.
        if (shaked)
        {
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
            shaked = false;
        }
        else
        {
            // An automatically opened Earth ends the mission instead, through finished.
            needCheckS = false;
            finished(1);
        }
    }

    IEnumerator waitAndClose()
    {
        // Waits 3.5 seconds after a close request before hiding the Earth.
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }
}
