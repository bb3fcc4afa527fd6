/*
 * Lets the player pair the family member selected for mission 1 with an emotion and an electrical
 * appliance, and save that pair as a combination. Next checks that both labels are filled, then a
 * confirmation panel appears. Ok rejects duplicates and offline saves, and otherwise stores the
 * combination locally, posts it through BDControl and by chance opens a chat with a large Earth.
 * Shaking the device opens the same chat. The chat sends the user's text through ServerControl and
 * closes either from its exit button or 3.5 seconds after the shared Earth object raises its close
 * flag. The opened, closing and close flags on game.getEarth() tie Update, the chat and
 * ServerControl together.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System;

public class Mission1Screen : MonoBehaviour {

    Game game;
    GameControl control;

    GameObject panel, error, blueP, bigEarth, bubble, textEntry, sendText, exitEarth, earthT;
    Image slotEmotion, slotAppliance;
    Text labelEmotion, labelAppliance, earthText;
    InputField userText;
    Animator earthAnim;
    string userTserver;
    /// <summary>
    /// Starts at 0, so no shake is tested during the first 40 frames after the scene opens.
    /// </summary>
    private int checkShake = 0;
    /// <summary>
    /// needCheckS enables shake polling and is switched off while the chat is open. shaked marks a
    /// chat opened by a shake, and savedC one opened after a save, which decides what closing does.
    /// </summary>
    private bool needCheckS = true, shaked = false, savedC = false;

    /// <summary>
    /// Shake filter settings, matching the introduction screen: a factor of (1/60)/1 and a
    /// threshold of 2 that Start squares to 4.
    /// </summary>
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    private float shakeDetectionThreshold = 2.0f;

    private float lowPassFilterFactor;
    private Vector3 lowPassValue;

    void Awake()
    {
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        game = control.getGame();
        GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(() => { next(); });
        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
        GameObject.Find("Ok").GetComponent<Button>().onClick.AddListener(() => { ok(); });
        GameObject.Find("Cancel").GetComponent<Button>().onClick.AddListener(() => { cancel(); });
        error = GameObject.Find("Error");
        panel = GameObject.Find("Message");
        error.SetActive(false);
        panel.SetActive(false);

        Image memberI = GameObject.Find("Member image").GetComponent<Image>();
        // The member is picked by mission 1's current selection, and its image is loaded from
        // Resources under Images/Avatar.
        memberI.sprite = Resources.Load<Sprite>("Images/Avatar/" + game.getFamilyMember(game.getMission(1).getCurrentSelection()).getImage());

        Text label = GameObject.Find("Label member").GetComponent<Text>();
        label.text = game.getFamilyMember(game.getMission(1).getCurrentSelection()).getName();

        slotEmotion = GameObject.Find("Slot1").GetComponent<Image>();
        slotAppliance = GameObject.Find("Slot2").GetComponent<Image>();
        labelEmotion = GameObject.Find("Label emotion").GetComponent<Text>();
        labelAppliance = GameObject.Find("Label appliance").GetComponent<Text>();

        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);

        // The animator is fetched before EarthBig is deactivated, because GameObject.Find cannot
        // locate inactive objects. The same order is kept for the other chat widgets below.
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
        // Code 0 marks a user press and is logged. toBigEarth passes 1 for the automatic first
        // message.
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(() => { updateBubble(0); });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);

        // Code 0 is the user's exit press. The delayed close in waitAndClose passes 1.
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(() => { closeBigEarth(0); });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);
    }

    private void Start()
    {
        ServerControl.Instance.updateEarthState(earthAnim);

        ServerControl.Instance.checkMotivation();

        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;

        shakeDetectionThreshold *= shakeDetectionThreshold;
        lowPassValue = Input.acceleration;

        shaked = false;
        savedC = false;

        // Clears the Earth flags so that values left over in the shared game object do not block
        // shake detection or start a close right away.
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);
    }

    //En les updates comprova si s'ha sacsejat el móbil en el temps oportú.
    private void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                ServerControl.Instance.captureTouch("Mission1Screen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
            }
        }

        if (needCheckS == true)
        {
            checkShake++;
            // checkShake starts at 0 here, so the first shake test happens on the 41st frame after
            // the scene opens.
            if(checkShake > 40)
            {
                // No test while the chat is open or closing. The filter is also frozen during that
                // time.
                if(!game.getEarth().isOpened() && !game.getEarth().isClosing()) {
                    Vector3 acceleration = Input.acceleration;
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    Vector3 deltaAcceleration = acceleration - lowPassValue;

                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        checkShake = 0;
                        ServerControl.Instance.captureShake("Mission1Screen", System.DateTime.Now);

                        shaked = true;
                        toBigEarth();
                    }
                }
            }
        }
        else
        {
            // While polling is off, the input, send and exit controls appear only once the shared
            // Earth reports opened and not closing. Nothing in this class sets opened to true.
            if (game.getEarth().isOpened() && !game.getEarth().isClosing())
            {
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }
        //Quan s'indica que la terra s'ha de tancar, la tanca després d'uns segons.
        if(game.getEarth().getClose() == true)
        {
            // The close flag is cleared at once so that the coroutine starts only one time.
            // closing then keeps the controls hidden and the shake test off until closeBigEarth
            // runs.
            game.getEarth().setClose(false);
            game.getEarth().setClosing(true);
            textEntry.SetActive(false);
            sendText.SetActive(false);
            exitEarth.SetActive(false);
            StartCoroutine(waitAndClose());
        }
    }

    //Carrega la pantalla anterior
    public void back()
    {
        ServerControl.Instance.captureClick("Mission1Screen", "Back", System.DateTime.Now);
        UnityEngine.SceneManagement.SceneManager.LoadScene("CombinationList");
    }

    //En el cas de que falti seleccionar algun text de les pastilles demanara que el faci, en cas contrari
    //Carregara la pantalla de confirmació.
    public void next()
    {
        ServerControl.Instance.captureClick("Mission1Screen", "Next", System.DateTime.Now);
        // Both labels have to hold text. A null or empty label shows the error for three seconds
        // instead of the confirmation panel.
        if (labelAppliance.text == null || labelAppliance.text == "" || labelEmotion.text == null || labelEmotion.text == "") { 
            error.SetActive(true);
            error.GetComponentInChildren<Text>().text = "Has d'indicar un estat d'ànim i un aparell elèctric!";
            Invoke("hidePanel", 3f);
        }
        else
        {
            panel.SetActive(true);
        }
    }

    //A la pantalla de confirmació amaga la pantalla, quan s'apreta el cancel.
    public void cancel()
    {
        ServerControl.Instance.captureClick("Mission1Screen", "Cancel", System.DateTime.Now);
        panel.SetActive(false);
    }

    public void hidePanel()
    {
        error.SetActive(false);
    }

    //A la pantalla de confirmació, quan s'apreta el ok, guarda la combinació i carrega la següent pantall.
    public void ok()
    {
        ServerControl.Instance.captureClick("Mission1Screen", "Ok", System.DateTime.Now);
        // Both slot images must have sprites, since the combination stores their sprite names next
        // to the label texts.
        Combination newComb = new Combination(labelEmotion.text, slotEmotion.sprite.name, labelAppliance.text, slotAppliance.sprite.name);
        if (game.getFamilyMember(game.getMission(1).getCurrentSelection()).combinationExists(newComb))
        {
            panel.SetActive(false);
            error.SetActive(true);
            error.GetComponentInChildren<Text>().text = "Ja has relacionat aquest membre amb aquest aparell anteriorment!";
            Invoke("hidePanel", 3f);
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                panel.SetActive(false);
                error.SetActive(true);
                error.GetComponentInChildren<Text>().text = "Comprova la connexió a Internet!";
                Invoke("hidePanel", 3f);
            }
            else
            {
                game.getFamilyMember(game.getMission(1).getCurrentSelection()).addCombination(newComb);
                BDControl.Instance.startPostCombination(labelAppliance.text, labelEmotion.text, game.getMission(1).getCurrentSelection());
                // The integer Random.Range(1, 100) returns 1 to 99. With motivation 10 the limit
                // is 30, so values 1 to 29 open the chat, about 29%. Any motivation of 80 or more
                // opens it every time.
                if (UnityEngine.Random.Range(1, 100) < (20f + game.getEarth().getUMotivation()))
                {
                    savedC = true;
                    toBigEarth();
                }
                else
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("CombinationList");
                }
            }
        }

    }

    public void toBigEarth()
    {
        // Shake polling stops while the chat is shown, and Update's else branch then handles the
        // chat controls.
        needCheckS = false;

        blueP.SetActive(true);
        bigEarth.SetActive(true);
        // Mood 0, 1 or 2 picks the small-Earth animation trigger. Any other value leaves the
        // animator alone.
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
        // Sends the opening message right away. The input field is normally empty then, so "NULL"
        // is sent as the user text.
        updateBubble(1);
    }

    //Gestiona la tasca de tancar la terra
    public void closeBigEarth(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission1Screen", "ExitXat", System.DateTime.Now);
            //En cas de cancel·lar prematurament s'actualitzen les estadistiques corresponents per relacionar-ho en la motivacio.
            ServerControl.Instance.updateTirednessMax("-1");
        }
        //Cancel·la la tasca en curs.
        ServerControl.Instance.cancelTask();
        // Every close, whether by the user or by the timer, lowers motivation by 10, and only a
        // user exit also lowers the tiredness maximum.
        ServerControl.Instance.updateMotivation("-10");
        // A chat opened by shaking closes in place and leaves the user on this screen. One opened
        // after a save goes back to CombinationList. If neither flag is set, nothing is hidden.
        if (shaked) {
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
        }else {
            if (savedC) {
                UnityEngine.SceneManagement.SceneManager.LoadScene("CombinationList");
            }
        }
        // Polling starts again. After a shake checkShake was reset to 0, so the 40-frame pause
        // applies before the next detection.
        needCheckS = true;
        shaked = false;
    }

    //Envia el text de l'usuari i actualitza el text de la bombolla.
    public void updateBubble(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission1Screen", "SendText", System.DateTime.Now);
        }
        userTserver = userText.text;
        // An empty entry is sent as the literal "NULL".
        if (userTserver.Equals(""))
        {
            userTserver = "NULL";
        }
        // A restart value of 1 on the Earth cancels the running server task before the new text is
        // sent.
        if (game.getEarth().getRestart() == 1)
        {
            ServerControl.Instance.cancelTask();
        }
        // A shake-opened chat sends mode 0 with no context. After a save it sends mode 2 with the
        // member's name, relation, emotion and appliance, in that order.
        if (shaked) {
            ServerControl.Instance.updateEarthText(userTserver, "Mission1Screen", 0, earthText, earthAnim, null, DateTime.Now);
        }
        else
        {
            System.Collections.ArrayList lookup = new System.Collections.ArrayList();
            lookup.Add(game.getFamilyMember(game.getMission(1).getCurrentSelection()).getName());
            lookup.Add(game.getFamilyMember(game.getMission(1).getCurrentSelection()).getRelation());
            lookup.Add(labelEmotion.text);
            lookup.Add(labelAppliance.text);
            ServerControl.Instance.updateEarthText(userTserver, "Mission1Screen", 2, earthText, earthAnim, lookup, DateTime.Now);
        }

        // Each message sent raises motivation by 5, and the input is then cleared for the next
        // message.
        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;
    }

    /// <summary>
    /// Gives the Earth's last text 3.5 seconds on screen before the chat closes without a user
    /// press.
    /// </summary>
    IEnumerator waitAndClose(){
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }
}
