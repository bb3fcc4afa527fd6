/*
 * Runs the second screen of mission 3, where the player sets how long each appliance is in use on
 * the chosen kind of day, moves through three room packs, and finishes the day. Awake caches the
 * scene objects and hides the extra packs, error panels and chat UI, and Start sets up the shake
 * filter and clears the Earth flags. Update logs touches, watches for a shake that opens the Earth
 * chat, and closes the chat after a delay once the Earth object signals it. Confirming a usage
 * either saves it at once or first opens the chat, and saveInfo then runs when the chat closes.
 * The Earth object's opened, closing and close flags are shared with ServerControl, which drives
 * the chat from the other side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Mission3P2Screen : MonoBehaviour
{
    private Game game;
    private GameControl control;
    /// <summary>
    /// rooms2 and rooms3 are stacked over the first pack: moving forward shows the next pack on
    /// top, and moving back hides only the top one.
    /// </summary>
    private GameObject rooms2, rooms3, usagePanel;
    private ToggleGroup usageG;
    /// <summary>
    /// Day type read from mission 3; 1 selects the working-day prompt and any other value the
    /// holiday prompt. It is passed to setUsage and isCompleted as the day key.
    /// </summary>
    private int dayT;
    private Button nextB;
    /// <summary>
    /// Which room pack is on top, from 1 to 3; back and next move it by one step.
    /// </summary>
    private int currentPanel;
    private GameObject error, error2, blueP, bigEarth, bubble, textEntry, sendText, exitEarth;
    private InputField userText;
    private Text earthText;
    private GameObject earthT;
    private Animator earthAnim;
    /// <summary>
    /// Counts frames while shake checking is on; a shake resets it, which gives another 40-frame
    /// pause before the next shake can be detected.
    /// </summary>
    private int checkShake = 0;
    /// <summary>
    /// False while the chat is open, so a shake cannot open it a second time.
    /// </summary>
    private bool needCheckS = true;
    /// <summary>
    /// True when the open chat came from a shake rather than from ok(). It picks the server message
    /// mode and stops closeBigEarth from saving usage.
    /// </summary>
    private bool shaked = false;
    private string userTserver;
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    private float shakeDetectionThreshold = 2.0f;
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;

    void Awake()
    {
        // Both the setup and all later game state come from the GameControl on the object tagged
        // "game"; if that object is missing, this throws and nothing else gets wired.
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        game = control.getGame();
        rooms2 = GameObject.Find("RoomPack2");
        rooms3 = GameObject.Find("RoomPack3");
        currentPanel = 1;
        // Every GameObject.Find for objects inside the packs and panels has to run while they are
        // still active, because Find does not return inactive objects. That is why each object is
        // looked up before it is hidden.
        rooms2.SetActive(false);
        rooms3.SetActive(false);
        dayT = ((Mission3)game.getMission(3)).getDayType();
        if (dayT == 1)
        {
            GameObject.Find("Mission label").GetComponent<Text>().text = "Selecciona un aparell per indicar-ne l'ús en qualsevol dia feiner";
        }
        else
        {
            GameObject.Find("Mission label").GetComponent<Text>().text = "Selecciona un aparell per indicar-ne l'ús en qualsevol dia festiu";
        }
        usagePanel = GameObject.Find("Usage");
        usageG = usagePanel.GetComponentInChildren<ToggleGroup>();
        // The usage panel's first Button is its confirm button, and it routes to ok().
        usagePanel.GetComponentInChildren<Button>().onClick.AddListener(() => { ok(); });
        usagePanel.SetActive(false);
        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
        nextB = GameObject.Find("Next").GetComponent<Button>();
        nextB.onClick.AddListener(() => { next(); });
        error = GameObject.Find("Error");
        error.SetActive(false);
        error2 = GameObject.Find("Error2");
        error2.SetActive(false);
        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);
        // The Animator is fetched here, while EarthBig is still active, and is kept for later
        // trigger calls after the object is hidden.
        earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();
        bigEarth = GameObject.Find("EarthBig");
        bigEarth.SetActive(false);
        bubble = GameObject.Find("BubbleE");
        bubble.SetActive(false);
        earthText = GameObject.Find("EarthText").GetComponent<Text>();
        earthT = GameObject.Find("EarthText");
        earthT.SetActive(false);
        textEntry = GameObject.Find("UserT");
        // The InputField is taken before UserT is deactivated two lines later, for the same Find
        // reason.
        userText = GameObject.Find("UserT").GetComponent<InputField>();
        textEntry.SetActive(false);
        // updateBubble(0) marks a press of the send button, which gets logged; toBigEarth passes 1
        // for the opening message, which is not logged as a click.
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(() => { updateBubble(0); });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);
        // closeBigEarth(0) is the user's exit, which also lowers tiredness max. The timed close
        // from waitAndClose passes 1 and skips both of these.
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(() => { closeBigEarth(0); });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);
    }

    void Start()
    {
        ServerControl.Instance.updateEarthState(earthAnim);
        ServerControl.Instance.checkMotivation();
        // The factor is (1/60) / 1 = about 0.0167, so each check moves the running average about
        // 1.7% of the way toward the current reading.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // The threshold is squared (2 becomes 4) so it can be compared with sqrMagnitude without a
        // square root. This has to run only once, or the threshold would keep growing.
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // The filter starts from the current reading, so the first check does not see a jump from
        // zero.
        lowPassValue = Input.acceleration;
        shaked = false;
        // All three Earth flags are cleared here, so a chat state left over from an earlier scene
        // cannot block shake detection or start a close.
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);
    }

    void Update()
    {
        // Only touches that begin this frame are logged, with x and y formatted in invariant
        // culture so the decimal separator does not depend on the device locale.
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                ServerControl.Instance.captureTouch("Mission3P2Screen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Now);
            }
        }

        if (needCheckS)
        {
            checkShake++;
            // Shake checking starts only after more than 40 frames, for example the 41st frame
            // after load or after a shake.
            if (checkShake > 40)
            {
                if (!game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    Vector3 acceleration = Input.acceleration;
                    // The average is only updated while checks run, so during the 40-frame pause
                    // it still holds the older reading.
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    Vector3 deltaAcceleration = acceleration - lowPassValue;
                    // A shake is a sudden change: the reading's distance from the slow average has
                    // to reach 2 (squared value 4) in one frame.
                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        checkShake = 0;
                        ServerControl.Instance.captureShake("Mission3P2Screen", DateTime.Now);
                        shaked = true;
                        toBigEarth();
                    }
                }
            }
        }
        else
        {
            // While the chat is open, the input, send and exit controls appear only once
            // ServerControl marks the Earth as opened and not closing. They are set again on every
            // frame.
            if (game.getEarth().isOpened() && !game.getEarth().isClosing())
            {
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }

        // Close is a one-shot request. It is cleared and turned into closing at once, so the
        // coroutine starts a single time, and closing keeps the controls hidden during the
        // 3.5-second wait.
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

    /// <summary>
    /// With no connection nothing is saved, and the usage panel stays open so the user can confirm
    /// again.
    /// </summary>
    private void ok()
    {
        ServerControl.Instance.captureClick("Mission3P2Screen", "Usage", DateTime.Now);
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            error.SetActive(true);
            Invoke("hidePanel", 3f);
        }
        else
        {
            // Integer Random.Range excludes 100, giving 1..99, so with zero motivation 19 of 99
            // values pass. Only toggles 3 and 4 can open the chat (never with the group hidden,
            // whose toggles are not found), and in that case saving waits until the chat closes.
            if ((UnityEngine.Random.Range(1, 100) < (20 + game.getEarth().getUMotivation())) && usageG.gameObject.activeSelf && ((usageG.GetComponentsInChildren<Toggle>()[3].isOn) || (usageG.GetComponentsInChildren<Toggle>()[4].isOn)))
            {
                toBigEarth();
            }
            else
            {
                saveInfo();
            }
        }
    }

    /// <summary>
    /// Saves the selected usage into the appliance on the object tagged "appliance" and then resets
    /// the shared usage panel for the next appliance. It depends on that tag still being in place,
    /// so updateBubble's lookups have to run before this method.
    /// </summary>
    public void saveInfo()
    {
        Appliance ap = GameObject.FindGameObjectWithTag("appliance").GetComponent<UsagePanel>().getApp();
        // Toggle index i is stored as usage i + 1, so the first toggle is 1 and the fifth is 5. If
        // more than one were on, the last one in the list would win.
        for (int i = 0; i < usageG.GetComponentsInChildren<Toggle>().Length; i++)
        {
            Toggle tog = usageG.GetComponentsInChildren<Toggle>()[i];
            if (tog.isOn)
            {
                ap.setUsage(dayT, i + 1);
            }
        }

        // With the toggle group hidden, no toggle is found, and usage is stored as 6.
        if (!usageG.gameObject.activeSelf)
        {
            ap.setUsage(dayT, 6);
        }

        // This enables the second Image found under the appliance object and makes the appliance
        // unclickable, so each appliance is set only once per visit.
        GameObject.FindGameObjectWithTag("appliance").GetComponentsInChildren<Image>()[1].enabled = true;
        GameObject.FindGameObjectWithTag("appliance").GetComponent<Button>().interactable = false;
        // Puts the panel back to its default state (toggles visible, standard question), because
        // some other code may have hidden the toggles or changed the prompt.
        usageG.gameObject.SetActive(true);
        usagePanel.GetComponentInChildren<Text>().text = "Quant temps està en ús (o en marxa) aquest aparell?";
        usagePanel.SetActive(false);
        // Untagging comes last, after every lookup by tag, so the next appliance that gets tagged
        // is the only one found.
        GameObject.FindGameObjectWithTag("appliance").tag = "Untagged";

        BDControl.Instance.startUpdateAppliance(ap);
    }

    /// <summary>
    /// On the first pack, Previous either finishes the day or returns to day selection. On packs 2
    /// and 3 it only steps back one pack.
    /// </summary>
    public void back()
    {
        ServerControl.Instance.captureClick("Mission3P2Screen", "Previous", DateTime.Now);
        switch (currentPanel)
        {
            case 1:
                var count = 0;
                // Counts rooms whose usage is complete for this day type. With an empty room list,
                // 0 equals 0, so the day counts as finished.
                for (int i = 0; i < game.getRooms().Count; i++)
                {
                    if (game.getRoomAt(i).isCompleted(dayT))
                    {
                        count++;
                    }
                }
                if (count == game.getRooms().Count)
                {
                    // Finishing the day needs a connection; offline, error2 shows for 3 seconds
                    // and nothing is recorded.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        error2.SetActive(true);
                        Invoke("hidePanel2", 3f);
                    }
                    else
                    {
                        ((Mission3)game.getMission(3)).setDayCompleted(true);
                        if (game.getMission(3).isOnTime())
                        {
                            // An on-time day gives 8 points and a late one gives 4.8, which is 60%
                            // of that.
                            game.getPlayer().addPoints(8f);
                        }
                        else
                        {
                            game.getPlayer().addPoints(4.8f);
                        }
                        ServerControl.Instance.recordPoints("Mission3P2Screen", DateTime.Now, game.getPlayer().getPoints(), game.getPlayer().getPointsToAdd());
                        SceneManager.LoadScene("Score");
                    }
                }
                else
                {
                    SceneManager.LoadScene("SelectDay");
                }
                break;
            case 2:
                rooms2.SetActive(false);
                currentPanel = 1;
                break;
            case 3:
                // Next was hidden on the last pack, so it is shown again when stepping back from
                // pack 3.
                nextB.gameObject.SetActive(true);
                rooms3.SetActive(false);
                currentPanel = 2;
                break;
        }
    }

    /// <summary>
    /// There is no case for pack 3, but Next is hidden there anyway.
    /// </summary>
    public void next()
    {
        ServerControl.Instance.captureClick("Mission3P2Screen", "Next", DateTime.Now);
        switch (currentPanel)
        {
            case 1:
                rooms2.SetActive(true);
                currentPanel = 2;
                break;
            case 2:
                rooms3.SetActive(true);
                nextB.gameObject.SetActive(false);
                currentPanel = 3;
                break;
        }
    }

    /// <summary>
    /// Opens the Earth chat: it stops shake checks, shows the overlay, plays the animation for the
    /// current mood and sends the first message through updateBubble(1).
    /// </summary>
    public void toBigEarth()
    {
        needCheckS = false;
        blueP.SetActive(true);
        bigEarth.SetActive(true);
        // Moods 0, 1 and 2 map to the triggers SmallH, SmallN and SmallS; any other mood fires no
        // trigger.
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

    /// <summary>
    /// Hides the chat and resets the Earth flags. A chat opened from ok() then saves the pending
    /// usage, if there is a connection.
    /// </summary>
    public void closeBigEarth(int access)
    {
        if (access==0)
        {
            ServerControl.Instance.captureClick("Mission3P2Screen", "ExitXat", DateTime.Now);
            ServerControl.Instance.updateTirednessMax("-1");
        }
        ServerControl.Instance.cancelTask();
        // Closing always takes 10 motivation away, which cancels out the 5 gained when the chat
        // opened plus one further message.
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

        if (!shaked)
        {
            // Offline, the usage is not saved and the usage panel stays open, so the user can
            // confirm again later.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
            }
            else
            {
                saveInfo();
            }
        }
        // Checking resumes right away. checkShake was only reset if a shake opened the chat, so
        // the 40-frame pause applies only in that case.
        needCheckS = true;
        shaked = false;
    }

    public void updateBubble(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission3P2Screen", "SendText", DateTime.Now);
        }
        // An empty input is sent as "NULL". The opening call from toBigEarth reads the input field
        // too, and that field is normally empty at that point.
        userTserver = userText.text;
        if (userTserver.Equals(""))
        {
            userTserver = "NULL";
        }
        if (game.getEarth().getRestart() == 1)
        {
            ServerControl.Instance.cancelTask();
        }
        // A chat opened by a shake is sent in mode 0 with no context. A chat opened from ok() is
        // sent in mode 4, with the device name, a usage hint and the room name.
        if (shaked)
        {
            ServerControl.Instance.updateEarthText(userTserver, "Mission3P2Screen", 0, earthText, earthAnim, null, DateTime.Now);
        }
        else
        {
            ArrayList x = new ArrayList();
            string aux = "";
            Debug.Log(GameObject.FindGameObjectWithTag("deviceName").GetComponent<Text>().text);
            x.Add(GameObject.FindGameObjectWithTag("deviceName").GetComponent<Text>().text);
            // The hint is "0" when toggle 0 or 1 is on, "1" when toggle 3 or 4 is on, and empty
            // for any other choice. Only toggles 3 and 4 open the chat from ok(), so in that case
            // it is "1".
            if ((usageG.GetComponentsInChildren<Toggle>()[0].isOn) || (usageG.GetComponentsInChildren<Toggle>()[1].isOn))
            {
                aux = "0";
            }
            else if ((usageG.GetComponentsInChildren<Toggle>()[3].isOn) || (usageG.GetComponentsInChildren<Toggle>()[4].isOn)) 
            {
                aux = "1";
            }
            x.Add(aux);
            x.Add(GameObject.FindGameObjectWithTag("appliance").GetComponent<UsagePanel>().getRoomName());
            ServerControl.Instance.updateEarthText(userTserver, "Mission3P2Screen", 4, earthText, earthAnim, x, DateTime.Now);
        }
        // Each message, including the opening one, adds 5 motivation; this raises the chance that
        // the next ok() opens the chat.
        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;
    }

    /// <summary>
    /// The 3.5-second wait lets the Earth's last reply stay visible before closeBigEarth(1) hides
    /// it.
    /// </summary>
    private IEnumerator waitAndClose()
    {
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }

    /// <summary>
    /// hidePanel and hidePanel2 are called through Invoke by their names, so renaming them stops
    /// the error panels from hiding.
    /// </summary>
    public void hidePanel()
    {
        error.SetActive(false);
    }

    public void hidePanel2()
    {
        error2.SetActive(false);
    }
}
