/*
 * Sends the game's HTTP requests to a chatbot server and applies the replies to the game state
 * reached through GameControl. Each public method wraps one coroutine and hands it to
 * GameControl's coroutine queue, passing false when the player id is null and true otherwise. Each
 * coroutine puts the player id and its other fields in a WWWForm, posts it, and polls once per
 * frame until the request is done or its timer passes a limit. It then logs the error, or logs
 * success and in some cases parses the reply. Several parsers read the reply at fixed character
 * positions or by ':' separators, so they depend on the exact reply layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using System.Globalization;

/// <summary>
/// Awake looks up objects tagged "game", "happyAudio" and "sadAudio", so the scene must contain
/// them before this component wakes.
/// </summary>
public class ServerControl : MonoBehaviour
{
    public ServerControl()
    {
    }

    //Singleton to persist
    private static ServerControl server;
    /// <summary>
    /// Returns the instance kept by the first Awake, and null before any Awake has run.
    /// </summary>
    public static ServerControl Instance { get { return server; } }

    /// <summary>
    /// Set in Awake. Every public method and coroutine reaches the player, the earth state and the
    /// coroutine queue through it, so calling them before Awake runs dereferences null.
    /// </summary>
    private GameControl control;

    /// <summary>
    /// Holds the body of the most recent reply that a coroutine reads. Each such coroutine
    /// overwrites it and parses it right away.
    /// </summary>
    private string serverAnswer;

    //Server URLS
    private static string serverURL;
    /// <summary>
    /// The endpoint fields stay null until initializeURLs builds them from a base URL.
    /// </summary>
    private string newEarthURL;
    private string updateEarthStateURL;
    private string restartEarthNeedURL;
    private string checkEarthNeedURL;
    private string cancelTaskURL;
    private string updateMotivationURL;
    private string updateTirednessMaxURL;
    private string checkMotivationURL;
    private string updateEarthTextURL;
    private string captureDevInterURL;
    private string pointsRecURL;

    //Local Server URLs
    private string localURL = "http://127.0.0.1:8000/chatbot/";
    private string venvURL = "http://127.0.0.1:8000/chatbot/";

    //Ubuntu Server URL
    private string ubURL = "http://203.0.113.10:8060/chatbot/";

    //Timeouts
    private float timeout = 5f;

    /// <summary>
    /// longTimeout is used only when creating a new agent; every other request uses the 5-second
    /// timeout. Both are compared against summed Time.deltaTime, so they measure frame time rather
    /// than wall-clock time.
    /// </summary>
    private float longTimeout = 15f;

    //Sounds
    private HappySound happy;
    /// <summary>
    /// Both sounds are played only from serverCall, and only when that call receives a non-null
    /// animator.
    /// </summary>
    private SadSound sad;

    /// <summary>
    /// The singleton check runs first. A duplicate destroys itself and returns before it can
    /// rebuild the URLs or repeat the tag lookups.
    /// </summary>
    private void Awake()
    {
        if (server == null)
            server = this;
        else if (server != this)
        {
            Destroy(gameObject);
            return;
        }

        // Awake always points every endpoint at ubURL. A later call to initializeURLs switches all
        // of them to a different base.
        initializeURLs(ubURL);

        // If no active object carries a tag, FindGameObjectWithTag returns null and the
        // GetComponent call that follows throws.
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        happy = GameObject.FindGameObjectWithTag("happyAudio").GetComponent<HappySound>();
        sad = GameObject.FindGameObjectWithTag("sadAudio").GetComponent<SadSound>();
    }

    //Method to get all the server URLs from its base URL
    public void initializeURLs(string baseURL)
    {
        // Endpoints are built by plain concatenation, so the base must end with '/'. For example,
        // ".../chatbot/" + "new_ca" gives ".../chatbot/new_ca". serverURL is static, but the
        // endpoint fields belong to each instance.
        serverURL = baseURL;
        newEarthURL = serverURL + "new_ca";
        updateEarthStateURL = serverURL + "ca_state";
        restartEarthNeedURL = serverURL + "ca_restart";
        checkEarthNeedURL = serverURL + "ca_check";
        cancelTaskURL = serverURL + "ca_cancel";
        updateMotivationURL = serverURL + "ca_update_e";
        updateTirednessMaxURL = serverURL + "ca_update_emax";
        checkMotivationURL = serverURL + "ca_check_e";
        updateEarthTextURL = serverURL + "ca_inter";
        captureDevInterURL = serverURL + "ca_dev_inter";
        pointsRecURL = serverURL + "ca_points_rec";
    }

    //Method to send request to new conversational agent
    public void newEarth()
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // The same coroutine runs on both branches. Only the queue flag differs: false for a
            // null player id, true otherwise. Every wrapper below follows this pattern.
            control.getCoroutineQ().Run(serverCallNewEarth(), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallNewEarth(), true);
        }
    }

    //Method to send request to update body state
    public void updateEarthState(Animator earthAnim)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // The animator is passed through so the reply can trigger a mood animation. A null
            // animator still updates the stored mood.
            control.getCoroutineQ().Run(serverCallUpdateState(earthAnim), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallUpdateState(earthAnim), true);
        }
    }

    //Method to send request to restart need
    public void restartEarthNeed(string need)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // need is sent as need_id, and the reply body is not read.
            control.getCoroutineQ().Run(serverCallNeedR(need), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallNeedR(need), true);
        }
    }

    //Method to send request to check need
    public void checkEarthNeed(string need)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // The reply sets either the need flag or the end-need flag, depending on whether need
            // equals "ATTENTION".
            control.getCoroutineQ().Run(serverCallNeedC(need), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallNeedC(need), true);
        }
    }

    //Method to process resquest to cancel task
    public void cancelTask()
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            control.getCoroutineQ().Run(serverCallCancelTask(), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallCancelTask(), true);
        }
    }

    //Method to process request to update motivation
    public void updateMotivation(string change)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // The local motivation changes only after the server request succeeds.
            control.getCoroutineQ().Run(serverCallUpdateM(change), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallUpdateM(change), true);
        }
    }

    //Method to process request to update tiredness
    public void updateTirednessMax(string change)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            control.getCoroutineQ().Run(serverCallUpdateTMax(change), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallUpdateTMax(change), true);
        }
    }

    //Method to process request to check motivation
    public void checkMotivation()
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            control.getCoroutineQ().Run(serverCallCheckMotivation(), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallCheckMotivation(), true);
        }
    }

    //Method to update text from dialogue
    public void updateEarthText(string userTserver, string screenID, int aPoint, Text earthText, Animator earthAnim, ArrayList parameters, DateTime timestamp)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // The arguments go unchanged into serverCall. The contents of parameters must match
            // aPoint in the way serverCall expects.
            control.getCoroutineQ().Run(serverCall(userTserver, screenID, aPoint, earthText, earthAnim, parameters, timestamp), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCall(userTserver, screenID, aPoint, earthText, earthAnim, parameters, timestamp), true);
        }
    }

    public void captureClick(string screenID, string buttonID, DateTime timestamp)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // Clicks, touches and shakes all post to the same endpoint and differ only in the
            // numeric type field.
            control.getCoroutineQ().Run(serverCallCaptureClick(screenID, buttonID, timestamp), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallCaptureClick(screenID, buttonID, timestamp), true);
        }
    }

    public void captureTouch(string screenID, string x, string y, DateTime timestamp)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            control.getCoroutineQ().Run(serverCallCaptureTouch(screenID, x, y, timestamp), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallCaptureTouch(screenID, x, y, timestamp), true);
        }
    }

    public void captureShake(string screenID, DateTime timestamp)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            control.getCoroutineQ().Run(serverCallCaptureShake(screenID, timestamp), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallCaptureShake(screenID, timestamp), true);
        }
    }

    public void recordPoints(string screenID, DateTime timestamp, float points, float pToAdd)
    {
        //check if player is test player
        if (control.getGame().getPlayer().getId() == null)
        {
            // points and pToAdd are sent as invariant-culture strings.
            control.getCoroutineQ().Run(serverCallRecordPoints(screenID, timestamp, points, pToAdd), false);
        }
        else
        {
            control.getCoroutineQ().Run(serverCallRecordPoints(screenID, timestamp, points, pToAdd), true);
        }
    }

    //COROUTINE FOR INTERLOCUTOR CREATION -NEW EARTH-

    IEnumerator serverCallNewEarth()
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        // user_id is the only field. On success only a log line is written; the reply is not read.
        form.AddField("user_id", control.getGame().getPlayer().getId());

        UnityWebRequest www = UnityWebRequest.Post(newEarthURL, form);
        www.Send();

        // The timer adds each frame's deltaTime. Once it reaches longTimeout, Abort is called on
        // that frame and again on every later frame while isDone stays false.
        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= longTimeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        // A network error, an HTTP error status or an unfinished request all share this branch.
        // isDone decides which message is logged.
        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {
            Debug.Log("ServerControl: NEW EARTH");
        }
    }

    //COROUTINE FOR MOOD STATE -LEVER EXERCISE FOR BODY DOOR-

    IEnumerator serverCallUpdateState(Animator earthAnim)
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());

        UnityWebRequest www = UnityWebRequest.Post(updateEarthStateURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: EARTH STATE UPDATED");

            // setMood runs before any animator check, so the stored mood changes even when no
            // animation plays.
            serverAnswer = www.downloadHandler.text;

            //Get server help and update the mood in control
            int mood = moodParser(serverAnswer);
            control.getGame().getEarth().setMood(mood);

            //Animations to only play when not in Dialogue Screen
            if (earthAnim != null)
            {
                //animation condition
                if (earthAnim.gameObject.activeSelf)
                {
                    // Only moods 0, 1 and 2 fire a trigger. Any other parsed value is stored
                    // without animating, and a null or inactive animator skips the triggers
                    // entirely.
                    switch (mood)
                    {
                        //happy
                        case 0:
                            earthAnim.SetTrigger("SmallH");
                            break;
                        //neutral
                        case 1:
                            earthAnim.SetTrigger("SmallN");
                            break;
                        //sad
                        case 2:
                            earthAnim.SetTrigger("SmallS");
                            break;
                    }
                }
            }
        }
    }

    //Method to finish parsing the body mood
    public int moodParser(string text)
    {
        // Splits on ':' and keeps the third piece, then parses only its first character. A reply
        // split into "x", "y" and "2}" gives mood 2. Fewer than two colons throws
        // IndexOutOfRangeException, and a non-digit first character throws FormatException. Only
        // one digit is read, so "12" yields 1.
        Debug.Log(text);
        //Last part of the string
        text = text.Split(':')[2];
        Debug.Log(text);
        //mood number = text
        return int.Parse(text.Substring(0, 1));
    }

    //COROUTINE TIME NEED STATE - RESTART-
    IEnumerator serverCallNeedR(string needT)
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        // need_id carries the caller's string unchanged. The reply is not read, so the local earth
        // state is left as it is.
        form.AddField("need_id", needT);

        UnityWebRequest www = UnityWebRequest.Post(restartEarthNeedURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: NEED RESTARTED");
        }
    }

    //COROUTINE TIME NEED STATE - CHECK-
    IEnumerator serverCallNeedC(string needT)
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        form.AddField("need_id", needT);

        UnityWebRequest www = UnityWebRequest.Post(checkEarthNeedURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: NEED CHECKED");
            serverAnswer = www.downloadHandler.text;
            // The comparison with "ATTENTION" is exact and case-sensitive. Any other need id,
            // including "attention", goes to setEndNeed.
            bool need = needParser(serverAnswer);
            if (needT == "ATTENTION")
            {
                control.getGame().getEarth().setNeed(need);
            }
            else
            {
                Debug.Log("End neeeed");
                Debug.Log(need);
                control.getGame().getEarth().setEndNeed(need);
            }

        }
    }

    //Method to parse need state
    public bool needParser(string text)
    {
        //Text between brackets = text
        // The value comes from the reply minus its first 8 characters and its last one. For example, a
        // 13-character reply leaves 4 characters such as "true". Boolean.Parse accepts "true" or
        // "false" in any letter case and throws on anything else.
        return System.Boolean.Parse(text.Substring(8, text.Length - 9));
    }

    //COROUTINE FOR CANCELLING TASK

    IEnumerator serverCallCancelTask()
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        // Only the player id is sent, and success changes no local state.
        UnityWebRequest www = UnityWebRequest.Post(cancelTaskURL, form);
        www.Send();


        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {
            Debug.Log("ServerControl: TASK CANCELLED");
        }
    }

    //COROUTINE FOR UPDATE MOTIVATION

    IEnumerator serverCallUpdateM(string change)
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        // empathyC is fixed to USER_MOTIVATION, and change is forwarded as the caller's string.
        form.AddField("empathyC", "USER_MOTIVATION");
        form.AddField("change", change);

        UnityWebRequest www = UnityWebRequest.Post(updateMotivationURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: MOTIVATION UPDATED");
            // Applied only after the server accepts the change. On failure or timeout the local
            // motivation is left unchanged.
            control.getGame().getEarth().updateUMotivation(change);
        }
    }


    //COROUTINE FOR UPDATE TIREDNESS

    IEnumerator serverCallUpdateTMax(string change)
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        // Same form as the motivation update but tagged USER_TIREDNESS. Success changes no local
        // state.
        form.AddField("empathyC", "USER_TIREDNESS");
        form.AddField("change", change);

        UnityWebRequest www = UnityWebRequest.Post(updateTirednessMaxURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: TIREDNESS MAX UPDATED");
        }
    }

    //COROUTINE FOR CHECKING MOTIVATION

    IEnumerator serverCallCheckMotivation()
    {
        //User ID (name + cohort year)
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        // No change field is sent. The reply is parsed into a float and stored with
        // setUMotivation.
        form.AddField("empathyC", "USER_MOTIVATION");

        UnityWebRequest www = UnityWebRequest.Post(checkMotivationURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }
        }
        else
        {

            Debug.Log("ServerControl: MOTIVATION VALUE CHECKED");

            serverAnswer = www.downloadHandler.text;

            control.getGame().getEarth().setUMotivation(motivationParser(serverAnswer));

            Debug.Log("User Motivation float:");
            Debug.Log(control.getGame().getEarth().getUMotivation());

        }

    }

    //Method to parse Motivation value
    public float motivationParser(string text)
    {
        Debug.Log(text);
        //Right side of :
        text = text.Split(':')[1];
        Debug.Log(text);
        text = text.Replace("}", "");
        Debug.Log("Motivation " + text);
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    //COROUTINE FOR EARTH STATE UPDATE 
    IEnumerator serverCall(string userTserver, string screenID, int aPoint, Text earthText, Animator earthAnim, ArrayList parameters, DateTime timestamp)
    {
        // These four fields are always sent. The switch below adds fields that depend on aPoint,
        // and the time field is added after that.
        WWWForm form = new WWWForm();
        form.AddField("user_id", control.getGame().getPlayer().getId());
        form.AddField("screen_id", screenID);
        form.AddField("user_sentence", userTserver);
        form.AddField("access_point", aPoint);

        //Parameter assignation
        switch (aPoint)
        {
            // parameters must hold strings in the order read here. A non-string element throws
            // InvalidCastException, and a list that is too short throws
            // ArgumentOutOfRangeException; either one ends the coroutine before the request is
            // sent. aPoint values other than 1 to 4 add no extra fields.
            case 1:
                form.AddField("person_name", (string)parameters[0]);
                form.AddField("person_relation", (string)parameters[1]);
                form.AddField("end_sentence", (string)parameters[2]);
                break;
            case 2:
                form.AddField("person_name", (string)parameters[0]);
                form.AddField("person_relation", (string)parameters[1]);
                form.AddField("emotion", (string)parameters[2]);
                form.AddField("object", (string)parameters[3]);
                break;
            case 3:
                form.AddField("room", (string)parameters[0]);
                form.AddField("quantity_tag", (string)parameters[1]);
                break;
            case 4:
                form.AddField("device", (string)parameters[0]);
                form.AddField("time_tag", (string)parameters[1]);
                form.AddField("room", (string)parameters[2]);
                break;

        }

        // The invariant culture keeps '/' and ':' whatever the device locale is. HH is the 24-hour
        // clock.
        form.AddField("time", timestamp.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

        // Uses the short timeout even though this request waits for a generated reply.
        UnityWebRequest www = UnityWebRequest.Post(updateEarthTextURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        // On failure the user sees a Catalan message instead of a reply, and the earth is flagged
        // to restart and close.
        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }

            // The message depends on the device's reachability flag: no network at all gets one
            // text, and any other failure gets the other.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                earthText.text =
                "Si us plau, comprova la connexió a internet.";
            }
            else
            {
                earthText.text = "Si us plau, parla amb mi d'aquí uns moments.";
            }

            // setRestart(1) here pairs with setRestart(0) on success, so the flag reflects the
            // outcome of the latest dialogue request.
            control.getGame().getEarth().setRestart(1);
            control.getGame().getEarth().setClose(true);
        }
        else
        {

            // If the earth is already closing, the coroutine ends here, before the dialogue text,
            // mood, tags or end flag are touched.
            if (control.getGame().getEarth().isClosing())
                yield break;
            else
            {
                control.getGame().getEarth().setRestart(0);
                control.getGame().getEarth().setOpened(true);
            }

            Debug.Log("ServerControl: EARTH MESSAGE UPDATED");

            // The reply is read once and then parsed by respParser, moodParser2, emotionParser2,
            // endParser and, for aPoint 1 or 5, tagParser.
            serverAnswer = www.downloadHandler.text;

            //Update dialogue
            earthText.text = respParser(serverAnswer);

            //Check change in mood
            int mood = moodParser2(serverAnswer);
            int emotion = emotionParser2(serverAnswer);

            // The stored mood is compared and read before setMood at the end of this branch, so
            // the old value is still available for the animator parameter.
            if (mood != control.getGame().getEarth().getMood())
            {
                if (earthAnim != null)
                {
                    // Encodes the old mood, the new mood and the emotion as three decimal digits.
                    // Old 2, new 0, emotion 0 gives 200; old 1, new 2, emotion 2 gives 122. The
                    // single-character parsers keep each value between 0 and 9, so the digits
                    // never overlap.
                    earthAnim.SetInteger("Update", (control.getGame().getEarth().getMood() * 100 + mood * 10 + emotion));
                
                    // Sounds play only inside the null-animator check. Emotion 1 is silent, and
                    // values other than 0, 1 and 2 do nothing.
                    switch (emotion)
                    {
                        //happy
                        case 0:
                            happy.playSound();
                            break;
                        //neutral
                        case 1:
                            break;
                        //sad
                        case 2:
                            sad.playSound();
                            break;

                    }
                }

                control.getGame().getEarth().setMood(mood);
            }
            else
            {

                //animation for smile  

                if (earthAnim != null)
                {
                    // With the mood unchanged, the emotion alone picks a one-off trigger. Happy
                    // and sad also play their sound.
                    switch (emotion)
                    {
                        //happy
                        case 0:
                            earthAnim.SetTrigger("Smile");
                            happy.playSound();
                            break;
                        //neutral
                        case 1:
                            // Random.Range with integer bounds returns 0 to 4, so Click fires on 0
                            // or 1, about 2 replies in 5.
                            if (UnityEngine.Random.Range(0, 5) < 2)
                                earthAnim.SetTrigger("Click");
                            break;
                        //sad
                        case 2:
                            earthAnim.SetTrigger("Cry");
                            sad.playSound();
                            break;

                    }
                }

            }

            // Tags are read only for access points 1 and 5. Any other access point ignores the tag
            // characters.
            if (aPoint == 1)
            {
                //End Experiment
                string tag = tagParser(serverAnswer);
                // "001" and "010" record "Sí", and "002" and "020" record "No". A non-zero middle
                // digit also stores the user's sentence as the reason, and "000" stores only the
                // reason. Any other tag changes nothing. The target is the family member at
                // mission 2's current selection.
                switch (tag)
                {
                    case "001":
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setGreen("Sí");
                        break;
                    case "010":
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setGreen("Sí");
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setWhyGreen(userTserver);
                        break;
                    case "002":
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setGreen("No");
                        break;
                    case "020":
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setGreen("No");
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setWhyGreen(userTserver);
                        break;
                    case "000":
                        control.getGame().getFamilyMember(control.getGame().getMission(2).getCurrentSelection()).setWhyGreen(userTserver);
                        break;

                }
            }
            else if (aPoint == 5)
            {
                //Parse tag for clue
                string tag = tagParser(serverAnswer);
                // Same tag codes as access point 1, but the answer and reason are stored on the
                // player.
                switch (tag)
                {
                    case "001":
                        control.getGame().getPlayer().setDiffUsage("Sí");
                        break;
                    case "010":
                        control.getGame().getPlayer().setDiffUsage("Sí");
                        control.getGame().getPlayer().setWhyUsage(userTserver);
                        break;
                    case "002":
                        control.getGame().getPlayer().setDiffUsage("No");
                        break;
                    case "020":
                        control.getGame().getPlayer().setDiffUsage("No");
                        control.getGame().getPlayer().setWhyUsage(userTserver);
                        break;
                    case "000":
                        control.getGame().getPlayer().setWhyUsage(userTserver);
                        break;
                }
            }

            //Parse end -> SHUT DOWN TABLET IF YES
            int end = endParser(serverAnswer);
            // Only a 1 flags closing. Any other digit leaves the close flag as it is.
            if (end == 1)
            {
                control.getGame().getEarth().setClose(true);
            }
        }
    }

    //FULL MESSAGE
    public string respParser(string text)
    {
        // Drops the first 13 and the last 43 characters, because Substring(13, Length - 56) keeps
        // Length - 56 characters. A 100-character reply keeps indices 13 to 56. A reply shorter
        // than 56 characters throws ArgumentOutOfRangeException.
        Debug.Log(text);

        //From ( to ; only
        text = text.Substring(13, text.Length - 56);


        // The last ';' becomes a blank line and every other ';' becomes a single newline, so
        // "a;b;c" becomes "a\nb\n\nc". The last one must be handled first, because after Replace
        // no ';' would be left to find.
        int index = text.LastIndexOf(";");
        if (index >= 0)
        {
            text = text.Remove(index, 1).Insert(index, "\n\n");
        }

        return text.Replace(";", "\n");
    }

    //MOOD

    public int moodParser2(string text)
    {
        // This parser and the three below count from the end of the reply, so the reply's tail
        // must keep a fixed length. In a 100-character reply the mood digit is at index 66. A
        // non-digit there throws FormatException.
        return int.Parse(text.Substring(text.Length - 34, 1));
    }

    //EMOTION

    public int emotionParser2(string text)
    {
        // Reads the single digit 22 characters from the end; in a 100-character reply that is
        // index 78.
        return int.Parse(text.Substring(text.Length - 22, 1));
    }

    //END 

    public int endParser(string text)
    {
        // Reads the single digit 14 characters from the end; in a 100-character reply that is
        // index 86.
        return int.Parse(text.Substring(text.Length - 14, 1));
    }

    //TAG

    public string tagParser(string text)
    {
        // Takes three characters starting 5 from the end and skips the last two; in a
        // 100-character reply that is indices 95 to 97.
        return text.Substring(text.Length - 5, 3);
    }

    //COROUTINE FOR DEVELOPER CLICK TESTER

    IEnumerator serverCallCaptureClick(string screenID, string buttonID, DateTime timestamp)
    {
        //User ID (name + cohort year)
        var playerId = control.getGame().getPlayer().getId();

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("screen_id", screenID);
        //Type of interaction:
        //0 == touch
        //1 == click
        //2 == shake
        form.AddField("type", 1);
        form.AddField("button_id", buttonID);
        // Uses the same invariant yyyy/MM/dd HH:mm:ss format as the dialogue request.
        form.AddField("time", timestamp.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

        UnityWebRequest www = UnityWebRequest.Post(captureDevInterURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }

        }
        else
        {
            Debug.Log("ServerControl: CLICK CAPTURED");
        }
    }

    //COROUTINE FOR DEVELOPER TOUCH TESTER

    IEnumerator serverCallCaptureTouch(string screenID, string x, string y, DateTime timestamp)
    {
        //User ID (name + cohort year)
        var playerId = control.getGame().getPlayer().getId();

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("screen_id", screenID);
        //Type of interaction:
        //0 == touch
        //1 == click
        //2 == shake
        form.AddField("type", 0);
        // The coordinates are sent as the caller's strings, with no formatting or validation here.
        form.AddField("x_pos", x);
        form.AddField("y_pos", y);
        form.AddField("time", timestamp.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

        UnityWebRequest www = UnityWebRequest.Post(captureDevInterURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }

        }
        else
        {
            Debug.Log("ServerControl: TOUCH CAPTURED");
        }
    }

    //COROUTINE FOR DEVELOPER SHAKE TESTER

    IEnumerator serverCallCaptureShake(string screenID, DateTime timestamp)
    {
        //User ID (name + cohort year)
        var playerId = control.getGame().getPlayer().getId();

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("screen_id", screenID);
        //Type of interaction:
        //0 == touch
        //1 == click
        //2 == shake
        form.AddField("type", 2);
        form.AddField("time", timestamp.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

        UnityWebRequest www = UnityWebRequest.Post(captureDevInterURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }

        }
        else
        {
            Debug.Log("ServerControl: SHAKE CAPTURED");
        }
    }

    //COROUTINE FOR POINTS RECORD

    IEnumerator serverCallRecordPoints(string screenID, DateTime timestamp, float points, float pToAdd)
    {
        //User ID (name + cohort year)
        var playerId = control.getGame().getPlayer().getId();

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("screen_id", screenID);
        // The invariant culture keeps '.' as the decimal separator, so 1.5 is sent as "1.5".
        form.AddField("points", points.ToString(CultureInfo.InvariantCulture));
        form.AddField("points_to_add", pToAdd.ToString(CultureInfo.InvariantCulture));
        form.AddField("time", timestamp.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

        UnityWebRequest www = UnityWebRequest.Post(pointsRecURL, form);
        www.Send();

        float timer = 0;
        while (!www.isDone)
        {
            timer += Time.deltaTime;
            if (timer >= timeout)
                www.Abort();
            yield return new WaitForEndOfFrame();
        }

        if (www.isNetworkError || www.isHttpError || !www.isDone)
        {
            if (www.isDone)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Timeout");
            }

        }
        else
        {
            Debug.Log("ServerControl: POINTS RECORDED");
        }
    }

}
