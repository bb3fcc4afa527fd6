/*
 * Runs a paged questionnaire about the family member chosen for mission 4, plus a chat with a
 * large Earth character that opens when the device is shaken. Awake finds every scene object by
 * name, wires the buttons and toggles, and hides every panel except the first. next and back move
 * currentPanel through panels 1–5, then into adult panels 6–8 or the single child panel, ending at
 * 9, where a confirmation panel opens. ok saves the chosen answers, awards points and loads the
 * Score scene. Update logs touches, checks the accelerometer for a shake, and reacts to the open
 * and close flags on the shared Earth object from game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;

public class Mission4Screen : MonoBehaviour {

    /// <summary>
    /// Frame counter that gates shake detection, which runs only once the counter exceeds 40. Start
    /// sets it to 35, so the first check happens on the sixth frame; after a shake it resets to 0,
    /// giving a 41-frame delay.
    /// </summary>
    private int checkShake = 0;
    private GameObject panel, warning;
    /// <summary>
    /// adult chooses the branch after panel 5. needCheckS is true while shake checking runs and
    /// false while the big Earth is shown.
    /// </summary>
    bool adult, needCheckS = true;
    private Button nextB, backB;
    private GameObject changingQ1, changingQ2, changingQ3, changingQ4, quest1, quest2, quest3, quest4, quest5, questA1, questA2, questA3, questC1;
    /// <summary>
    /// Index of the top visible panel: 1–5 for the shared panels, 6–8 for the adult panels (6 is
    /// the child panel otherwise), and 9 once the last panel has passed check.
    /// </summary>
    private int currentPanel;
    private Game game;
    private GameControl control;

    //Earth big
    private GameObject blueP;
    private GameObject bigEarth, bubble, textEntry, sendText, exitEarth;
    private InputField userText;
    private Text earthText;
    private GameObject earthT;
    private Animator earthAnim;
    private string userTserver;

    //Shake
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    /// <summary>
    /// Squared in Start so it can be compared with sqrMagnitude without a square root: 2.0 becomes
    /// 4.0, so a departure of at least 2 units from the average counts as a shake.
    /// </summary>
    private float shakeDetectionThreshold = 2.0f;
    /// <summary>
    /// Set in Start to (1/60)/1 ≈ 0.0167, so each frame the running average moves about 1.7% toward
    /// the new reading.
    /// </summary>
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;

    void Awake() {
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        game = control.getGame();
        Image im = GameObject.Find("Member image").GetComponent<Image>();
        im.sprite = Resources.Load<Sprite>("Images/Avatar/" + game.getFamilyMember(game.getMission(4).getCurrentSelection()).getImage());
        Text t = GameObject.Find("Label member").GetComponent<Text>();
        t.text = game.getFamilyMember(game.getMission(4).getCurrentSelection()).getName();

        // Values -1, 2 and 3 select the child branch; any other value selects the adult panels.
        int age = game.getFamilyMember(game.getMission(4).getCurrentSelection()).getValue();
        if (age == -1 || age == 2 || age == 3)
            adult = false;
        else
            adult = true;

        //Loading questions
        quest1 = GameObject.Find("Both questions 1");
        // These lookups run while both follow-up groups are still active, so index 0 is the main
        // question and indexes 1 and 2 are the follow-ups. Once one is hidden,
        // GetComponentsInChildren skips it, so index 1 later means whichever follow-up is showing.
        changingQ1 = quest1.GetComponentsInChildren<ToggleGroup>()[1].gameObject;
        changingQ2 = quest1.GetComponentsInChildren<ToggleGroup>()[2].gameObject;
        // Choosing the first answer shows the first follow-up and hides the second. The listener
        // ignores the toggle's new value, so it runs on both on and off changes.
        quest1.GetComponentsInChildren<ToggleGroup>()[0].GetComponentsInChildren<Toggle>()[0].onValueChanged.AddListener((a) => {
            changeQ(changingQ1, changingQ2);
        });
        quest1.GetComponentsInChildren<ToggleGroup>()[0].GetComponentsInChildren<Toggle>()[1].onValueChanged.AddListener((a) => {
            changeQ(changingQ2, changingQ1);
        });
        changingQ1.SetActive(false);
        changingQ2.SetActive(false);

        quest2 = GameObject.Find("Both questions 2");
        changingQ3 = quest2.GetComponentsInChildren<ToggleGroup>()[1].gameObject;
        changingQ4 = quest2.GetComponentsInChildren<ToggleGroup>()[2].gameObject;
        quest2.GetComponentsInChildren<ToggleGroup>()[0].GetComponentsInChildren<Toggle>()[0].onValueChanged.AddListener((a) => {
            changeQ(changingQ3, changingQ4);
        });
        quest2.GetComponentsInChildren<ToggleGroup>()[0].GetComponentsInChildren<Toggle>()[1].onValueChanged.AddListener((a) => {
            changeQ(changingQ4, changingQ3);
        });
        changingQ3.SetActive(false);
        changingQ4.SetActive(false);

        quest3 = GameObject.Find("Both questions 3");
        quest4 = GameObject.Find("Both questions 4");
        quest5 = GameObject.Find("Both questions 5");
        questA1 = GameObject.Find("Adult questions 1");
        questA2 = GameObject.Find("Adult questions 2");
        questA3 = GameObject.Find("Adult questions 3");
        questC1 = GameObject.Find("Children questions 1");
        // Only panel 1 stays visible. check activates each later panel on top of the ones before
        // it, and back hides it again.
        currentPanel = 1;
        quest2.SetActive(false);
        quest3.SetActive(false);
        quest4.SetActive(false);
        quest5.SetActive(false);
        questA1.SetActive(false);
        questA2.SetActive(false);
        questA3.SetActive(false);
        questC1.SetActive(false);


        nextB = GameObject.Find("Next").GetComponent<Button>();
        nextB.onClick.AddListener(delegate {
            next();
        });
        backB = GameObject.Find("Previous").GetComponent<Button>();
        backB.onClick.AddListener(delegate {
            back();
        });
        GameObject.Find("Ok").GetComponent<Button>().onClick.AddListener(delegate {
            ok();
        });
        GameObject.Find("Cancel").GetComponent<Button>().onClick.AddListener(delegate {
            cancel();
        });
        panel = GameObject.Find("Message");
        warning = GameObject.Find("Warning");
        panel.SetActive(false);
        warning.SetActive(false);

        //Earth big
        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);
        // The Animator, Text and InputField are fetched before their objects are deactivated,
        // because GameObject.Find does not return inactive objects.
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
        // The send button passes 0 so the click is logged; toBigEarth passes 1 to skip logging.
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(delegate {
            updateBubble(0);
        });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);
        // The exit button passes 0 so the click and the tiredness change are recorded; the timed
        // close passes 1.
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(delegate {
            closeBigEarth(0);
        });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);
    }
    
    // Use this for initialization
    void Start () {
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // Squaring here depends on Start running only once, or the threshold would keep growing.
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeding the filter with the current reading stops the resting acceleration (gravity)
        // from counting as a shake on the first check.
        lowPassValue = Input.acceleration;

        needCheckS = true;
        checkShake = 35;
        // Clears the shared Earth flags so the shake check, which needs opened and closing to be
        // false, can start.
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);
    }
	
	// Update is called once per frame
	void Update () {
        //capture touch
        if (Input.touchCount > 0)
        {
            // Logs each touch that began this frame, formatting its position with the invariant
            // culture so the decimal separator is always a dot.
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    ServerControl.Instance.captureTouch("Mission4Screen", Input.GetTouch(i).position.x.ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position.y.ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
                }
            }
        }

        if (needCheckS)
        {
            checkShake++;
            //Catch shake
            if (checkShake > 40)
            {
                // Shake checking pauses while the Earth is open or closing, and the filter is only
                // updated in frames that check.
                if (!game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    Vector3 acceleration = Input.acceleration;
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    Vector3 deltaAcceleration = acceleration - lowPassValue;

                    // Example: a reading equal to the average gives 0 and nothing happens. A jolt
                    // that differs from the average by (1.5, 1.5, 0) gives 4.5, which is at least
                    // 4, so the Earth opens.
                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        // The counter stays at 0 while the chat is open, so checking resumes 41
                        // frames after closeBigEarth.
                        checkShake = 0;
                        ServerControl.Instance.captureShake("Mission4Screen", System.DateTime.Now);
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
                // The input controls appear only after the Earth's opened flag turns true, and
                // this class only ever clears that flag.
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }

 

        // A close request hides the input at once and marks the Earth as closing, so neither
        // branch above reacts. The Earth stays visible for 3.5 seconds before closeBigEarth(1)
        // runs.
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

    IEnumerator waitAndClose()
    {
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }


    void changeQ(GameObject q, GameObject q2)
    {
        q.SetActive(true);
        q2.SetActive(false);
    }
    /// <summary>
    /// Moves on only when the first two active toggle groups of q1 each have a selection; because
    /// inactive groups are skipped, these are the main question and the follow-up it opened. The
    /// panel q2 is shown without hiding q1, so panels stack.
    /// </summary>
    void check(int p, GameObject q1, GameObject q2)
    {
        // With no main answer yet, only one group may be active, and the && stops before index 1
        // is read.
        if (q1.GetComponentsInChildren<ToggleGroup>()[0].AnyTogglesOn() && q1.GetComponentsInChildren<ToggleGroup>()[1].AnyTogglesOn())
        {
            currentPanel = p;
            // At 9 the confirmation panel opens instead of a new page, which is why the final
            // calls pass the same panel twice.
            if (p == 9)
                finish();
            else
                q2.SetActive(true);
        }
        else
        {
            warning.SetActive(true);
            warning.GetComponentInChildren<Text>().text = "Has de marcar una resposta en totes les preguntes!";
            // A failed check keeps currentPanel unchanged. Invoke finds hideWarning by its name,
            // so renaming that method stops the warning from hiding.
            Invoke("hideWarning", 2f);
        }
    }
    void hideWarning()
    {
        warning.SetActive(false);
    }
    public void next() {
        ServerControl.Instance.captureClick("Mission4Screen", "Next", DateTime.Now);
        // After panel 5, adult chooses questA1 or questC1, and the child path jumps from 6
        // straight to 9.
        switch (currentPanel) {
            case 1:
                check(2, quest1, quest2);
                break;
            case 2:
                check(3, quest2, quest3);
                break;
            case 3:
                check(4, quest3, quest4);
                break;
            case 4:
                check(5, quest4, quest5);
                break;
            case 5:
                if (adult)
                    check(6, quest5, questA1);
                else
                    check(6, quest5, questC1);
                break;
            case 6:
                if (adult)
                    check(7, questA1, questA2);
                else
                    check(9, questC1, questC1);
                break;
            case 7:
                if (adult)
                    check(8, questA2, questA3);
                break;
            case 8:
                if (adult)
                    check(9, questA3, questA3);
                break;
            case 9:
                // At 9, Next runs the last check again, which reopens the confirmation panel if it
                // was cancelled.
                if (adult)
                    check(9, questA3, questA3);
                else
                    check(9, questC1, questC1);
                break;
        }
    }
    public void back() {
        ServerControl.Instance.captureClick("Mission4Screen", "Previous", DateTime.Now);
        // Each case hides the top panel and lowers currentPanel; the panel beneath is already
        // active because next never hid it. Pressing it on panel 1 leaves for SelectPerson.
        switch (currentPanel) {
            case 1:
                getout();
                break;
            case 2:
                currentPanel = 1;
                quest2.SetActive(false);
                break;
            case 3:
                currentPanel = 2;
                quest3.SetActive(false);
                break;
            case 4:
                currentPanel = 3;
                quest4.SetActive(false);
                break;
            case 5:
                currentPanel = 4;
                quest5.SetActive(false);
                break;
            case 6:
                currentPanel = 5;
                if (adult)
                    questA1.SetActive(false);
                else
                    questC1.SetActive(false);
                break;
            case 7:
                if (adult) {
                    currentPanel = 6;
                    questA2.SetActive(false);
                }
                break;
            case 8:
                if (adult) {
                    currentPanel = 7;
                    questA3.SetActive(false);
                }
                break;
            // From 9 no extra page was shown, so only the last real panel is hidden: questA3 lands
            // on 7, questC1 lands on 5.
            case 9:
                if (adult) {
                    currentPanel = 7;
                    questA3.SetActive(false);
                }
                else {
                    currentPanel = 5;
                    questC1.SetActive(false);
                }
                break;
        }
    }
    public void finish() {
        panel.SetActive(true);
    }

    public void cancel() {
        ServerControl.Instance.captureClick("Mission4Screen", "Cancel", DateTime.Now);
        panel.SetActive(false);
    }
    public void ok() {
        ServerControl.Instance.captureClick("Mission4Screen", "Ok", DateTime.Now);
        // With no connection, the confirmation panel closes and a 3-second warning shows. Nothing
        // is saved, so Ok can be pressed again.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            panel.SetActive(false);
            warning.SetActive(true);
            warning.GetComponentInChildren<Text>().text = "Comprova la connexió a Internet!";
            Invoke("hideWarning", 3f);
        }
        else {
            // Saves the five shared panels, then only the branch this member went through.
            saveAnswers(quest1);
            saveAnswers(quest2);
            saveAnswers(quest3);
            saveAnswers(quest4);
            saveAnswers(quest5);
            if (adult) {
                saveAnswers(questA1);
                saveAnswers(questA2);
                saveAnswers(questA3);
            }
            else
                saveAnswers(questC1);

            // On time gives 9 points; late gives 5.4, which is 60% of 9.
            if (game.getMission(4).isOnTime()) {
                game.getPlayer().addPoints(9);
            }
            else {
                game.getPlayer().addPoints(5.4f);
            }
            ServerControl.Instance.recordPoints("Mission4Screen", System.DateTime.Now, game.getPlayer().getPoints(), game.getPlayer().getPointsToAdd());
            SceneManager.LoadScene("Score");

        }
    }
    /// <summary>
    /// Reads the question from a Text on each of the first two active toggle groups, so the
    /// follow-up saved is the one that was shown. Each toggle that is on is stored in an Answer and
    /// posted through BDControl with the current member. Both Answers are then added to that
    /// member.
    /// </summary>
    public void saveAnswers(GameObject q) {
        string question = q.GetComponentsInChildren<ToggleGroup>()[0].GetComponent<Text>().text;
        Toggle[] toggs1 = q.GetComponentsInChildren<ToggleGroup>()[0].GetComponentsInChildren<Toggle>();
        Answer a1 = new Answer(question);
        for (int i = 0; i < toggs1.Length; i++) {
            if (toggs1[i].isOn)
            {
                a1.setAnswer(toggs1[i].GetComponentInChildren<Text>().text);
                BDControl.Instance.startPostAnswer(question, toggs1[i].GetComponentInChildren<Text>().text, game.getMission(4).getCurrentSelection());
            }


        }
        string question2 = q.GetComponentsInChildren<ToggleGroup>()[1].GetComponent<Text>().text;
        Toggle[] toggs2 = q.GetComponentsInChildren<ToggleGroup>()[1].GetComponentsInChildren<Toggle>();
        Answer a2 = new Answer(question2);
        for (int i = 0; i < toggs2.Length; i++) {
            if (toggs2[i].isOn)
            {
                a2.setAnswer(toggs2[i].GetComponentInChildren<Text>().text);
                BDControl.Instance.startPostAnswer(question2, toggs2[i].GetComponentInChildren<Text>().text, game.getMission(4).getCurrentSelection());
            }
        }
        game.getFamilyMember(game.getMission(4).getCurrentSelection()).addAnswer(a1);
        game.getFamilyMember(game.getMission(4).getCurrentSelection()).addAnswer(a2);
    }

    public void getout()
    {
        SceneManager.LoadScene("SelectPerson");
    }

    //EARTH BIG
    public void toBigEarth()
    {
        // Stops shake checking and plays the small animation for mood 0, 1 or 2; any other mood
        // triggers none.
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

        // An empty input field at this point is sent as "NULL".
        updateBubble(1);
    }

    public void closeBigEarth(int access)
    {
        // Both paths cancel the server task, lower motivation by 10, hide and clear the chat,
        // reset the Earth flags and resume shake checking. Only the button path (0) logs the click
        // and lowers the maximum tiredness.
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission4Screen", "ExitXat", DateTime.Now);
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
            ServerControl.Instance.captureClick("Mission4Screen", "SendText", DateTime.Now);
        }
        // Sends the typed text, or "NULL" when the field is empty, with the text field and
        // animator, then raises motivation by 5 and clears the input.
        userTserver = userText.text;
        if (userTserver.Equals(""))
            userTserver = "NULL";

        // A restart value of 1 cancels the running server task before the new text is sent.
        if (game.getEarth().getRestart() == 1)
            ServerControl.Instance.cancelTask();
        ServerControl.Instance.updateEarthText(userTserver, "Mission4Screen", 0, earthText, earthAnim, null, DateTime.Now);
        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;

    }
}
