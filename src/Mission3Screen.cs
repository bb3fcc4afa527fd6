/*
 * Runs the first screen of mission 3 for a single room, where the player places appliance images
 * and then confirms the list. Confirming needs at least two appliances and a connection. It then
 * creates and posts one Appliance per placed image, marks the room completed, and either returns
 * to room selection or first opens the Earth chat. Like the second screen, it watches for a shake
 * that opens the same chat, and it closes the chat after a delay once the shared Earth object
 * raises its close flag. The apps array is filled by next() and read by ok(), so the confirm panel
 * has to come after next().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Mission3Screen : MonoBehaviour
{
    private Game game;
    private GameControl control;
    /// <summary>
    /// The room being edited is picked by mission 3's current selection index when the screen
    /// starts.
    /// </summary>
    private Room room;
    private GameObject panel, error;
    /// <summary>
    /// The objects tagged "image" are the appliances the player has placed; it is refreshed at each
    /// point where the count matters.
    /// </summary>
    private GameObject[] apps;
    private GameObject blueP, bigEarth, bubble, textEntry, sendText, exitEarth;
    private Text earthText;
    private GameObject earthT;
    private Animator earthAnim;
    private InputField userText;
    private int checkShake = 0;
    private bool needCheckS = true;
    /// <summary>
    /// savedC is true when ok() has already saved the room and opened the chat, so closing the chat
    /// has to move on to room selection.
    /// </summary>
    private bool shaked = false, savedC=false;
    private string userTserver;
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    private float shakeDetectionThreshold = 2.0f;
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;

    void Start()
    {
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        game = control.getGame();
        room = game.getRoomAt(game.getMission(3).getCurrentSelection());
        // The room picture is loaded from Resources under Images/Rooms with the room's image name;
        // if the name does not match, the sprite is null.
        GameObject.Find("Room image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Rooms/" + room.getImage());
        GameObject.Find("Label room").GetComponent<Text>().text = room.getName();
        GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(() => { next(); });
        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
        GameObject.Find("Ok").GetComponent<Button>().onClick.AddListener(() => { ok(); });
        GameObject.Find("Cancel").GetComponent<Button>().onClick.AddListener(() => { cancel(); });
        error = GameObject.Find("Error");
        panel = GameObject.Find("Message");
        error.SetActive(false);
        // As on the second screen, each object is found while still active and hidden afterwards,
        // because Find does not return inactive objects.
        panel.SetActive(false);
        blueP = GameObject.Find("BluePanel");
        blueP.SetActive(false);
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
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(() => { updateBubble(0); });
        sendText = GameObject.Find("SendText");
        sendText.SetActive(false);
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(() => { closeBigEarth(0); });
        exitEarth = GameObject.Find("ExitXat");
        exitEarth.SetActive(false);
        ServerControl.Instance.updateEarthState(earthAnim);
        ServerControl.Instance.checkMotivation();
        // The filter factor is about 1/60 and the squared threshold is 4, the same as on the
        // second screen; the squaring must happen only once.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        shakeDetectionThreshold *= shakeDetectionThreshold;
        lowPassValue = Input.acceleration;
        shaked = false;
        savedC = false;
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);
    }

    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                ServerControl.Instance.captureTouch("Mission3Screen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Now);
            }
        }

        if (needCheckS)
        {
            checkShake++;
            // Shakes count only after more than 40 frames, and again 40 frames after each detected
            // shake.
            if (checkShake > 40)
            {
                if (!game.getEarth().isOpened() && !game.getEarth().isClosing())
                {
                    Vector3 acceleration = Input.acceleration;
                    lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                    // A shake is a one-frame change of at least 2 in the reading, measured against
                    // the slow average.
                    Vector3 deltaAcceleration = acceleration - lowPassValue;
                    if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                    {
                        checkShake = 0;
                        ServerControl.Instance.captureShake("Mission3Screen", DateTime.Now);
                        shaked = true;
                        toBigEarth();
                    }
                }
            }
        }
        else
        {
            if (game.getEarth().isOpened() && !game.getEarth().isClosing())
            {
                textEntry.SetActive(true);
                sendText.SetActive(true);
                exitEarth.SetActive(true);
            }
        }

        // The close request is consumed once and becomes closing, so only one timed close starts.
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

    public void back()
    {
        ServerControl.Instance.captureClick("Mission3Screen", "Previous", DateTime.Now);
        SceneManager.LoadScene("SelectRoom");
    }

    public void next()
    {
        ServerControl.Instance.captureClick("Mission3Screen", "Next", DateTime.Now);
        apps = GameObject.FindGameObjectsWithTag("image");
        // Fewer than two placed appliances, for example one, shows this error for 3 seconds
        // instead of the confirm panel.
        if (apps.Length < 2)
        {
            error.SetActive(true);
            error.GetComponentInChildren<Text>().text = "Has d'indicar almenys 2 aparells elèctrics!";
            Invoke("hidePanel", 3f);
        }
        else
        {
            panel.SetActive(true);
        }
    }

    public void cancel()
    {
        ServerControl.Instance.captureClick("Mission3Screen", "Cancel", DateTime.Now);
        panel.SetActive(false);
    }

    public void hidePanel()
    {
        error.SetActive(false);
    }

    /// <summary>
    /// Saves every placed appliance for the current room. It reads the apps array set in next(),
    /// which runs just before the confirm panel appears.
    /// </summary>
    public void ok()
    {
        ServerControl.Instance.captureClick("Mission3Screen", "Ok", DateTime.Now);
        // Offline, the confirm panel closes and nothing is created, so the player has to press
        // Next again.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            panel.SetActive(false);
            error.SetActive(true);
            error.GetComponentInChildren<Text>().text = "Comprova la connexió a Internet!";
            Invoke("hidePanel", 3f);
        }
        else
        {
            for (int i = 0; i < apps.Length; i++)
            {
                // The id is the selection index followed by the appliance's position, written as
                // text. For selection 2 with four appliances, it gives "20", "21", "22" and "23".
                string id = game.getMission(3).getCurrentSelection().ToString() + i.ToString();
                // Each appliance takes its name from its child Text and its image from the sprite
                // name.
                Appliance ni = new Appliance(apps[i].GetComponentInChildren<Text>().text, apps[i].GetComponent<Image>().sprite.name, id);
                game.getRoomAt(game.getMission(3).getCurrentSelection()).addAppliance(ni);
                BDControl.Instance.startPostAppliance(id, ni.getName(), game.getRoomAt(game.getMission(3).getCurrentSelection()).getName());
            }
            // The room is marked completed before the chat can open, so it counts as done even if
            // the player leaves during the chat.
            game.getRoomAt(game.getMission(3).getCurrentSelection()).setCompleted(true);
            apps = GameObject.FindGameObjectsWithTag("image");
            // The chat can open only with five or more appliances. It needs a roll from 1 to 99
            // below 20 plus the Earth's motivation, so 19 of 99 rolls pass at zero motivation.
            if ((UnityEngine.Random.Range(1, 100) < (20 + game.getEarth().getUMotivation())) && apps.Length>4)
            {
                savedC = true;
                toBigEarth();
            }
            else
            {
                SceneManager.LoadScene("SelectRoom");
            }
        }
    }

    public void toBigEarth()
    {
        // Shake checks stop while the chat is open; moods 0, 1 and 2 pick the SmallH, SmallN and
        // SmallS triggers.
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
        // Passing 1 sends the opening message without logging a click.
        updateBubble(1);
    }

    /// <summary>
    /// Access 0 is the exit button: it is logged and lowers tiredness max. A timed close passes 1,
    /// and both kinds cost 10 motivation.
    /// </summary>
    public void closeBigEarth(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission3Screen", "ExitXat", DateTime.Now);
            ServerControl.Instance.updateTirednessMax("-1");
        }
        ServerControl.Instance.cancelTask();
        ServerControl.Instance.updateMotivation("-10");
        // A chat opened by a shake just hides its UI and the player stays on the screen. After a
        // saved room, the scene changes to room selection, so the chat UI is not hidden first.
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
        }
        else
        {
            if (savedC)
            {
                SceneManager.LoadScene("SelectRoom");
            }
        }
        // Checking resumes at once, with the 40-frame pause only if a shake had reset checkShake.
        needCheckS = true;
        shaked = false;
    }

    public void updateBubble(int access)
    {
        if (access == 0)
        {
            ServerControl.Instance.captureClick("Mission3Screen", "SendText", DateTime.Now);
        }
        // An empty input is sent as the text "NULL".
        userTserver = userText.text;
        if (userTserver.Equals(""))
        {
            userTserver = "NULL";
        }
        if (game.getEarth().getRestart() == 1)
        {
            ServerControl.Instance.cancelTask();
        }
        // A shake-opened chat uses mode 0 with no context. A chat after saving uses mode 3, with
        // the room name and a hint about the appliance count.
        if (shaked)
        {
            ServerControl.Instance.updateEarthText(userTserver, "Mission3Screen", 0, earthText, earthAnim, null, DateTime.Now);
        }
        else
        {
            ArrayList x = new ArrayList();
            string aux = "";
            x.Add(room.getName());
            apps = GameObject.FindGameObjectsWithTag("image");
            // The hint is "0" for fewer than three appliances, "1" for more than four, and empty
            // for three or four. After ok() the count is always above four, so it is "1".
            if(apps.Length<3)
            {
                aux = "0";
            }
            else if (apps.Length>4)
            {
                aux = "1";
            }
            x.Add(aux);
            ServerControl.Instance.updateEarthText(userTserver, "Mission3Screen", 3, earthText, earthAnim, x, DateTime.Now);
        }
        // Each message adds 5 motivation, which the close later lowers by 10.
        ServerControl.Instance.updateMotivation("5");
        userText.text = string.Empty;
    }

    private IEnumerator waitAndClose()
    {
        // Waits 3.5 seconds so the last reply can be read, then closes without the exit-button
        // effects.
        yield return new WaitForSeconds(3.5f);
        closeBigEarth(1);
    }
}
