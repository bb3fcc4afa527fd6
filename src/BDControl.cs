/*
 * Sends the player's game data to a remote server as form POSTs, and reads back high scores and an
 * email check. Each public start method hands its coroutine to the queue held by GameControl,
 * except startCheckMail, which runs its coroutine directly. Every coroutine builds a WWWForm from
 * the current game state, posts it, and polls once per frame until the request finishes or is
 * aborted after the timeout. On failure, each upload or score coroutine queues a fresh copy of
 * itself through Instance, with no retry limit. Awake must run before any start method, because it
 * sets the URLs and control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton component; Awake needs a GameObject tagged "game" that carries a GameControl, or the
/// GetComponent call throws a NullReferenceException.
/// </summary>
public class BDControl : MonoBehaviour{

	//variable that will find only 1 instance
    private static BDControl instance6;

    /// <summary>
    /// Set in Awake and used by every start method and coroutine, so calling any of them before
    /// Awake throws a NullReferenceException.
    /// </summary>
    private GameControl control;

	//server answer
	private string serverAnswer;

	//base url
	private static string serverURL;
	//URLs to access the different files in the server
    private string checkMailURL;
	/// <summary>
	/// These URLs stay null until initializeURLs runs; each one is the shared base followed by one
	/// endpoint name.
	/// </summary>
	private string addPlayerURL;
	private string addMemberURL;
	private string addMissionURL;
    private string updateMissionURL;
    private string updatePlayerURL;
    private string getScoresURL;
    private string addCombinationURL;
    private string addActionURL;
    private string addBehaviorURL;
    private string addApplianceURL;
    private string updateApplianceURL;
    private string addAnswerURL;
    private string addUsageURL;

    //player's score
	public string[] onlineHighscore;

	//maximum connection time before entering again the function
	private float timeout = 5;

    /// <summary>
    /// localURL and venvURL are other bases that can be passed to initializeURLs; Awake passes
    /// ubURL.
    /// </summary>
    private string localURL = "http://127.0.0.1:8000/chatbot/";
    private string venvURL = "http://127.0.0.1:8000/chatbot/";
    private string ubURL = "http://203.0.113.50:8060/chatbot/";

    /// <summary>
    /// Returns null until the first BDControl has run Awake.
    /// </summary>
    public static BDControl Instance{
        get{
            return instance6;
        }
    }

	/******************
     * START FUNCTIONS
     ******************/

    // Use this for initialization
    void Awake () {
        //only 1 BDControl element
        if (instance6 == null)
            instance6 = this;
        else if (instance6 != this){
            // The return skips URL and control setup, so only the surviving instance is ever
            // configured.
            Destroy(gameObject);
            return;
        }

        //initialize all the URLS
        initializeURLs(ubURL);

		//get the game control
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
    }

	/// <summary>
	/// Appends each endpoint name straight onto baseURL, so the base must end with a slash. For
	/// example, a base ending in "/chatbot/" gives a check-mail URL ending in
	/// "/chatbot/db_check_mail". It can be called again at runtime to point every request at
	/// another server.
	/// </summary>
	public void initializeURLs(string baseURL){

		// serverURL is static, but the endpoint fields are per instance, so only the instance this
		// is called on gets the new URLs.
		serverURL = baseURL;

        checkMailURL = serverURL + "db_check_mail";
		addPlayerURL = serverURL + "db_add_player";
		addMemberURL = serverURL + "db_add_member";
		addMissionURL = serverURL + "db_add_mission";
		updateMissionURL = serverURL + "db_update_mission";
		updatePlayerURL = serverURL + "db_update_player";
		getScoresURL = serverURL + "db_get_scores";
		addCombinationURL = serverURL + "db_add_combination";
		addActionURL = serverURL + "db_add_action";
		addBehaviorURL = serverURL + "db_add_behavior";
		addApplianceURL = serverURL + "db_add_appliance";
		updateApplianceURL = serverURL + "db_update_appliance";
        addAnswerURL = serverURL + "db_add_answer";
        addUsageURL = serverURL + "db_add_usage";
	}

    /// <summary>
    /// Each start method queues a new coroutine object on GameControl's queue; the retries call
    /// these same methods, so a retry joins the same queue.
    /// </summary>
    public void startPostInit(){
        control.getCoroutineQ().Run(PostInit(), true);
    }

    public void startGetScores(){
        control.getCoroutineQ().Run(GetScores(), true);
    }

	public void startUpdatePlayer(){
		control.getCoroutineQ().Run(UpdatePlayer(), true);
	}

	public void startPostMember(int id){
		control.getCoroutineQ().Run(PostMember(id), true);
	}

	public void startPostCombination(string app, string emo, int idM){
		control.getCoroutineQ().Run(PostCombination(app, emo, idM), true);
	}

	public void startPostAction(string sent, bool corr, int idM){
		control.getCoroutineQ().Run(PostAction(sent, corr, idM), true);
	}

	public void startPostBehavior(int idM){
		control.getCoroutineQ().Run(PostBehavior(idM), true);
	}

	public void startPostAnswer(string quest, string ans, int idM)
    {
		control.getCoroutineQ().Run(PostAnswer(quest, ans, idM), true);
	}

	public void startPostAppliance(string id, string name, string room){
		control.getCoroutineQ().Run(PostAppliance(id, name, room), true);
	}

	public void startUpdateAppliance(Appliance app){
		control.getCoroutineQ().Run(UpdateAppliance(app), true);
	}

	public void startPostMission(int idx){
		control.getCoroutineQ().Run(PostMission(idx), true);
	}

	public void startUpdateMission(int idx){
		control.getCoroutineQ().Run(UpdateMission(idx), true);
	}

	public void startPostUsage(){
		control.getCoroutineQ().Run(PostUsage(), true);
	}
	/// <summary>
	/// Unlike the other start methods, this runs the coroutine on this component with
	/// StartCoroutine, bypassing the queue, and a failed check is not retried.
	/// </summary>
	public void startCheckMail(string email, int gender)
    {
        StartCoroutine(CheckMail(email, gender));
	}



    /// <summary>
    /// Uploads the player row, then queues the member and mission uploads that belong to it. Values
    /// are read when the coroutine runs, not when it was queued, so a retry sends the state current
    /// at that time.
    /// </summary>
    IEnumerator PostInit(){

        string userID = control.getGame().getPlayer().getId();
        string userMail = control.getGame().getPlayer().getMail();
        string userName = control.getGame().getPlayer().getUsername();
        // Scaling and rounding come before the cast, so 12.7 points is sent as 127000.
        int userPoints = (int) System.Math.Round(control.getGame().getPlayer().getPoints() * 10000);
        string userAvatar = control.getGame().getPlayer().getAvatar();
        // The invariant culture keeps '/' and ':' whatever the device locale is.
        string startDate = control.getGame().getStartDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        string finishDate = control.getGame().getFinishedDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        // Field names here (user_id, user_score and so on) differ from the ones UpdatePlayer uses
        // for the same data, so each endpoint expects its own names.
        WWWForm newPlayerForm = new WWWForm();
        newPlayerForm.AddField("user_id", userID);
        newPlayerForm.AddField("user_mail", userMail);
        newPlayerForm.AddField("user_name", userName);
        newPlayerForm.AddField("user_score", userPoints); 
        newPlayerForm.AddField("user_avatar", userAvatar);
        newPlayerForm.AddField("game_start", startDate);
        newPlayerForm.AddField("game_end", finishDate);

        UnityWebRequest newPlayerRequest = UnityWebRequest.Post(addPlayerURL, newPlayerForm);
        // Send only starts the request; the loop below waits for it without blocking the frame.
        newPlayerRequest.Send();

        // rtimer adds Time.deltaTime, which is scaled by Time.timeScale, so the 5-second timeout
        // counts game time and does not advance while timeScale is 0.
        float rtimer = 0;
        while(!newPlayerRequest.isDone){
            rtimer += Time.deltaTime;

            // Once the timeout is reached, Abort is called on every frame until isDone turns true.
            if(rtimer >= timeout){
                newPlayerRequest.Abort();
            }

            yield return new WaitForEndOfFrame();
        }

        // Any network or HTTP error, or a request that did not finish, counts as failure.
        if(newPlayerRequest.isNetworkError || newPlayerRequest.isHttpError || !newPlayerRequest.isDone){
            //if connection failed, restart corrutine
            if(newPlayerRequest.isDone)
                Debug.Log(newPlayerRequest.error);
            else
                Debug.Log("Timeout");

            // Queues a fresh PostInit, which re-reads the player data and posts it again.
            BDControl.Instance.startPostInit();
        }else{
            //if post done, add all the players               
            BDControl.Instance.startPostMember(0);
            // Each member index from 0 to 3 becomes its own request, with its own retry.
            BDControl.Instance.startPostMember(1);
            BDControl.Instance.startPostMember(2);
            BDControl.Instance.startPostMember(3);

			//and all the missions
            BDControl.Instance.startPostMission(1);
            BDControl.Instance.startPostMission(2);
            BDControl.Instance.startPostMission(3);
            BDControl.Instance.startPostMission(4);

            // These calls run as soon as the player post succeeds, without waiting for the member
            // and mission uploads queued above.
            ServerControl.Instance.newEarth();
			ServerControl.Instance.restartEarthNeed("END_GAME");
            // Records the current local time together with the player's points and points to add.
            ServerControl.Instance.recordPoints("DBPointsUpdated", System.DateTime.Now,
                control.getGame().getPlayer().getPoints(),
                control.getGame().getPlayer().getPointsToAdd());

            yield break;
        }

    }

    /// <summary>
    /// Posts only the fields that change after registration; mail and start date are not resent.
    /// The row is matched by id_player.
    /// </summary>
    IEnumerator UpdatePlayer(){

        string userID = control.getGame().getPlayer().getId();
        string userName = control.getGame().getPlayer().getUsername();
        // Uses the same ×10000 scaling as PostInit, so both endpoints store points on one scale.
        int userPoints = (int)System.Math.Round(control.getGame().getPlayer().getPoints() * 10000);
        string userAvatar = control.getGame().getPlayer().getAvatar();
        string finishDate = control.getGame().getFinishedDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        WWWForm updatePlayerForm = new WWWForm();
        updatePlayerForm.AddField("id_player", userID);
        updatePlayerForm.AddField("player_name", userName);
        updatePlayerForm.AddField("player_score", userPoints);
        updatePlayerForm.AddField("player_avatar", userAvatar);
        updatePlayerForm.AddField("end_date", finishDate);

        UnityWebRequest updatePlayerRequest = UnityWebRequest.Post(updatePlayerURL, updatePlayerForm);
        updatePlayerRequest.Send();

        float rtimer = 0;
        while(!updatePlayerRequest.isDone){
            rtimer += Time.deltaTime;

            if(rtimer >= timeout){
                updatePlayerRequest.Abort();
            }

            yield return new WaitForEndOfFrame();
        }

        if(updatePlayerRequest.isNetworkError || updatePlayerRequest.isHttpError || !updatePlayerRequest.isDone){
            //if connection failed, restart corrutine
            if(updatePlayerRequest.isDone)
                Debug.Log(updatePlayerRequest.error);
            else
                Debug.Log("Timeout");

            // Retries read the player state again, so a retry sends the newest points.
            BDControl.Instance.startUpdatePlayer();
        }else{
            // Saving happens only after the server accepted the update, and before the points are
            // recorded.
            control.Save();
            ServerControl.Instance.recordPoints("DBPointsUpdated", System.DateTime.Now,
                control.getGame().getPlayer().getPoints(),
                control.getGame().getPlayer().getPointsToAdd());
            yield break;
        }

    }

    /// <summary>
    /// Fetches the score list for this player and stores it in onlineHighscore, then has Scroll
    /// rebuild its entries. Failures retry through the queue like the uploads.
    /// </summary>
    IEnumerator GetScores(){

        string userID = control.getGame().getPlayer().getId();

        WWWForm form = new WWWForm();
        form.AddField("id_player", userID);

        // A POST is used even though this only reads, because the player id travels in the form
        // body.
        UnityWebRequest getRequest = UnityWebRequest.Post(getScoresURL, form);
        getRequest.Send();

        float timer = 0;
        while (!getRequest.isDone)
        {
            timer += Time.deltaTime;

            if (timer >= timeout)
            {
                getRequest.Abort();
            }

            yield return new WaitForEndOfFrame();
        }

        if (getRequest.isNetworkError || getRequest.isHttpError || !getRequest.isDone)
        {
            //if connection failed, restart corrutine
            if (getRequest.isDone)
                Debug.Log(getRequest.error);
            else
                Debug.Log("Timeout");

            BDControl.Instance.startGetScores();
        }
        else
        {
            serverAnswer = getRequest.downloadHandler.text;
            // Every double quote is removed, not just the outer pair, before splitting.
            serverAnswer = serverAnswer.Replace("\"", "");
            Debug.Log(serverAnswer);
            // Splits on the semicolon character; a body of "a;10;b;5" becomes four entries, and an
            // empty body becomes a single empty string.
            onlineHighscore = serverAnswer.Split(";"[0]);
            // Called only after onlineHighscore has been replaced with the new array.
            Scroll.Instance.getScrollEntries();
        }
    }

    /// <summary>
    /// Uploads one family member, looked up by index in the game. The index is also used to build
    /// the member's server id.
    /// </summary>
    IEnumerator PostMember(int id){

        string userID = control.getGame().getPlayer().getId();
        string memberName = control.getGame().getFamilyMember(id).getName();
        string memberRelation = control.getGame().getFamilyMember(id).getRelation();
        // String concatenation, not addition: player id "u7" with index 2 gives "u72".
        // PostCombination, PostAction, PostBehavior and PostAnswer build the same id to refer to
        // this member.
        string memberID = userID + id;

        //post form that will be received in the form 
        WWWForm postMemberForm = new WWWForm();
        postMemberForm.AddField("member_id", memberID);
        postMemberForm.AddField("member_name", memberName);
        postMemberForm.AddField("member_relation", memberRelation);
        postMemberForm.AddField("user_id", userID);

        UnityWebRequest postMemberRequest = UnityWebRequest.Post(addMemberURL, postMemberForm);
        postMemberRequest.Send();

        float rtimer = 0;
        while(!postMemberRequest.isDone){
            rtimer += Time.deltaTime;

            if(rtimer >= timeout){
                postMemberRequest.Abort();
            }

            yield return new WaitForEndOfFrame();
        }

        if(postMemberRequest.isNetworkError || postMemberRequest.isHttpError || !postMemberRequest.isDone){
            //if connection failed, restart corrutine
            if(postMemberRequest.isDone)
                Debug.Log(postMemberRequest.error);
            else
                Debug.Log("Timeout");

            // Retries with the same index, so the member's name and relation are re-read on the
            // retry.
            BDControl.Instance.startPostMember(id);
        }else{
            // Local saving follows each accepted upload; GetScores and PostInit are the only
            // coroutines here that do not save.
            control.Save();
            yield break;
        }

    }

	/// <summary>
	/// Posts an appliance and emotion pair for one member; id_member is the member index, turned
	/// into the same concatenated id PostMember sends.
	/// </summary>
	IEnumerator PostCombination(string appliance, string emotion, int id_member){

		string userID = control.getGame().getPlayer().getId();
		string memberID = userID + id_member;

		//post form that will be received in the form 
		WWWForm postCombinationForm = new WWWForm();
		postCombinationForm.AddField("id_member", memberID);
		postCombinationForm.AddField("appliance", appliance);
		postCombinationForm.AddField("emotion", emotion);

		UnityWebRequest postCombinationRequest = UnityWebRequest.Post(addCombinationURL, postCombinationForm);
		postCombinationRequest.Send();

		float rtimer = 0;
		while(!postCombinationRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postCombinationRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postCombinationRequest.isNetworkError || postCombinationRequest.isHttpError || !postCombinationRequest.isDone){
			//if connection failed, restart corrutine
			if(postCombinationRequest.isDone)
				Debug.Log(postCombinationRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostCombination(appliance, emotion, id_member);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// Records one sentence for a member and whether it was correct.
	/// </summary>
	IEnumerator PostAction(string sentence, bool correct, int id_member){

		string userID = control.getGame().getPlayer().getId();
		string memberID = userID + id_member;

		//post form that will be received in the form 
		WWWForm postActionForm = new WWWForm();
		postActionForm.AddField("id_member", memberID);
		postActionForm.AddField("sentence", sentence);
		// bool.ToString gives "True" or "False", so the server receives those exact strings.
		postActionForm.AddField("correct", correct.ToString());

		UnityWebRequest postActionRequest = UnityWebRequest.Post(addActionURL, postActionForm);
		postActionRequest.Send();

		float rtimer = 0;
		while(!postActionRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postActionRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postActionRequest.isNetworkError || postActionRequest.isHttpError || !postActionRequest.isDone){
			//if connection failed, restart corrutine
			if(postActionRequest.isDone)
				Debug.Log(postActionRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostAction(sentence, correct, id_member);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// Posts the member's green, real green and why-green values, read from the family member at
	/// run time.
	/// </summary>
	IEnumerator PostBehavior(int id_member){

		string userID = control.getGame().getPlayer().getId();
		string green = control.getGame().getFamilyMember(id_member).getGreen();
		string realGreen = control.getGame().getFamilyMember(id_member).getRealGreen();
		string whyGreen = control.getGame().getFamilyMember(id_member).getWhyGreen();
		string memberID = userID + id_member;

		//post form that will be received in the form 
		WWWForm postBehaviorForm = new WWWForm();
		postBehaviorForm.AddField("id_member", memberID);
		// A null green value is sent as an empty string so the field is always present.
		if (green == null)
		{
			postBehaviorForm.AddField("green", "");
		}
		else
		{
			postBehaviorForm.AddField("green", green);
		}
		// real_green is passed as returned, without the null substitution used for the other two
		// fields.
		postBehaviorForm.AddField("real_green", realGreen);
		if (whyGreen == null)
		{
			postBehaviorForm.AddField("why_green", "");
		}
		else
		{
			postBehaviorForm.AddField("why_green", whyGreen);
		}

		UnityWebRequest postBehaviorRequest = UnityWebRequest.Post(addBehaviorURL, postBehaviorForm);
		postBehaviorRequest.Send();

		float rtimer = 0;
		while(!postBehaviorRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postBehaviorRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postBehaviorRequest.isNetworkError || postBehaviorRequest.isHttpError || !postBehaviorRequest.isDone){
			//if connection failed, restart corrutine
			if(postBehaviorRequest.isDone)
				Debug.Log(postBehaviorRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostBehavior(id_member);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// Stores a question and its response for one member, keyed by the concatenated member id.
	/// </summary>
	IEnumerator PostAnswer(string question, string answer, int id_member){

		string userID = control.getGame().getPlayer().getId();
		string memberID = userID + id_member;

		//post form that will be received in the form 
		WWWForm postAnswerForm = new WWWForm();
		postAnswerForm.AddField("question", question);
		postAnswerForm.AddField("response", answer);
		postAnswerForm.AddField("id_member", memberID);

		UnityWebRequest postAnswerRequest = UnityWebRequest.Post(addAnswerURL, postAnswerForm);
		postAnswerRequest.Send();

		float rtimer = 0;
		while(!postAnswerRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postAnswerRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postAnswerRequest.isNetworkError || postAnswerRequest.isHttpError || !postAnswerRequest.isDone){
			//if connection failed, restart corrutine
			if(postAnswerRequest.isDone)
				Debug.Log(postAnswerRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostAnswer(question, answer, id_member);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// The appliance id is a string and is appended to the player id, so "u7" with "12" gives
	/// "u712"; UpdateAppliance builds the same id from app.getId().
	/// </summary>
	IEnumerator PostAppliance(string id, string nameA, string room){

		string userID = control.getGame().getPlayer().getId();
		string id_A = userID + id;

		//post form that will be received in the form 
		WWWForm postApplianceForm = new WWWForm();
		postApplianceForm.AddField("id_appliance", id_A);
		postApplianceForm.AddField("appliance_name", nameA);
		postApplianceForm.AddField("appliance_room", room);
		postApplianceForm.AddField("id_player", userID);

		UnityWebRequest postApplianceRequest = UnityWebRequest.Post(addApplianceURL, postApplianceForm);
		postApplianceRequest.Send();

		float rtimer = 0;
		while(!postApplianceRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postApplianceRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postApplianceRequest.isNetworkError || postApplianceRequest.isHttpError || !postApplianceRequest.isDone){
			//if connection failed, restart corrutine
			if(postApplianceRequest.isDone)
				Debug.Log(postApplianceRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostAppliance(id, nameA, room);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// The retry passes the same Appliance object, so a retried update sends the usage values that
	/// object holds when the retry runs.
	/// </summary>
	IEnumerator UpdateAppliance(Appliance app){

		string userID = control.getGame().getPlayer().getId();
		// getUsage(1) is sent as usage_labor and getUsage(2) as usage_weekend.
		int labor = app.getUsage(1);
		int weekend = app.getUsage(2);
		string id_appliance = userID + app.getId();

		//post form that will be received in the form 
		WWWForm updateApplianceForm = new WWWForm();
		updateApplianceForm.AddField("id_appliance", id_appliance);
		updateApplianceForm.AddField("usage_labor", labor);
		updateApplianceForm.AddField("usage_weekend", weekend);
		updateApplianceForm.AddField("id_player", userID);

		UnityWebRequest updateApplianceRequest = UnityWebRequest.Post(updateApplianceURL, updateApplianceForm);
		updateApplianceRequest.Send();

		float rtimer = 0;
		while(!updateApplianceRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				updateApplianceRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(updateApplianceRequest.isNetworkError || updateApplianceRequest.isHttpError || !updateApplianceRequest.isDone){
			//if connection failed, restart corrutine
			if(updateApplianceRequest.isDone)
				Debug.Log(updateApplianceRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startUpdateAppliance(app);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// Posts the full record of one mission. PostInit calls it with indexes 1 to 4, while members
	/// use 0 to 3.
	/// </summary>
	IEnumerator PostMission(int id){

		string userID = control.getGame().getPlayer().getId();
		string mission = control.getGame().getMission(id).getName();
		// Each flag is sent as "True" or "False" through bool.ToString.
		string unlocked = control.getGame().getMission(id).isUnlocked().ToString();
		string onTime = control.getGame().getMission(id).isOnTime().ToString();
		string completed = control.getGame().getMission(id).isCompleted().ToString();
		string badge = control.getGame().getMission(id).hasBadge().ToString();
		string startDate = control.getGame().getMission(id).getStartDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string finishDate = control.getGame().getMission(id).getFinishedDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		// Player id "u7" with mission 3 gives "u73", which UpdateMission rebuilds to target the
		// same row.
		string missionID = userID + id;

		//post form that will be received in the form 
		WWWForm postMissionForm = new WWWForm();
		postMissionForm.AddField("id_mission", missionID);
		postMissionForm.AddField("mission_name", mission);
		postMissionForm.AddField("mission_unlocked", unlocked);
		postMissionForm.AddField("mission_on_time", onTime);
		postMissionForm.AddField("mission_completed", completed);
		postMissionForm.AddField("mission_badge", badge);
		postMissionForm.AddField("start_date", startDate);
		postMissionForm.AddField("end_date", finishDate);
		postMissionForm.AddField("id_player", userID);

		UnityWebRequest postMissionRequest = UnityWebRequest.Post(addMissionURL, postMissionForm);
		postMissionRequest.Send();

		float rtimer = 0;
		while(!postMissionRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				postMissionRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(postMissionRequest.isNetworkError || postMissionRequest.isHttpError || !postMissionRequest.isDone){
			//if connection failed, restart corrutine
			if(postMissionRequest.isDone)
				Debug.Log(postMissionRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostMission(id);
		}else{
			control.Save();
			yield break;
		}

	}

	/// <summary>
	/// Sends the same flags and dates as PostMission, without the name, to the update endpoint.
	/// </summary>
	IEnumerator UpdateMission(int id){

		string userID = control.getGame().getPlayer().getId();
		string unlocked = control.getGame().getMission(id).isUnlocked().ToString();
		string onTime = control.getGame().getMission(id).isOnTime().ToString();
		string completed = control.getGame().getMission(id).isCompleted().ToString();
		string badge = control.getGame().getMission(id).hasBadge().ToString();
		string startDate = control.getGame().getMission(id).getStartDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string finishDate = control.getGame().getMission(id).getFinishedDate().ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string missionID = userID + id;

		//post form that will be received in the form 
		WWWForm updateMissionForm = new WWWForm();
		updateMissionForm.AddField("id_mission", missionID);
		updateMissionForm.AddField("mission_unlocked", unlocked);
		updateMissionForm.AddField("mission_on_time", onTime);
		updateMissionForm.AddField("mission_completed", completed);
		updateMissionForm.AddField("mission_badge", badge);
		updateMissionForm.AddField("start_date", startDate);
		updateMissionForm.AddField("end_date", finishDate);
		updateMissionForm.AddField("id_player", userID);

		UnityWebRequest updateMissionRequest = UnityWebRequest.Post(updateMissionURL, updateMissionForm);
		updateMissionRequest.Send();

		float rtimer = 0;
		while(!updateMissionRequest.isDone){
			rtimer += Time.deltaTime;

			if(rtimer >= timeout){
				updateMissionRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if(updateMissionRequest.isNetworkError || updateMissionRequest.isHttpError || !updateMissionRequest.isDone){
			//if connection failed, restart corrutine
			if(updateMissionRequest.isDone)
				Debug.Log(updateMissionRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startUpdateMission(id);
		}else{
			control.Save();
			yield break;
		}
	}

	/// <summary>
	/// Posts the player's different-use and why-use answers, replacing nulls with empty strings.
	/// </summary>
	IEnumerator PostUsage(){

		string userID = control.getGame().getPlayer().getId();
		string use = control.getGame().getPlayer().getDiffUsage();
		string why = control.getGame().getPlayer().getWhyUsage();

		//post form that will be received in the form 
		WWWForm postUsageForm = new WWWForm();
		if (use == null)
		{
			postUsageForm.AddField("different_use", "");
		}
		else
		{
			postUsageForm.AddField("different_use", use);
		}
		if (why == null)
		{
			postUsageForm.AddField("why_use", "");
		}
		else
		{
			postUsageForm.AddField("why_use", why);
		}
		postUsageForm.AddField("id_player", userID);

		UnityWebRequest postUsageRequest = UnityWebRequest.Post(addUsageURL, postUsageForm);
		postUsageRequest.Send();

		float rtimer = 0;
		while (!postUsageRequest.isDone)
		{
			rtimer += Time.deltaTime;

			if (rtimer >= timeout)
			{
				postUsageRequest.Abort();
			}

			yield return new WaitForEndOfFrame();
		}

		if (postUsageRequest.isNetworkError || postUsageRequest.isHttpError || !postUsageRequest.isDone)
		{
			//if connection failed, restart corrutine
			if (postUsageRequest.isDone)
				Debug.Log(postUsageRequest.error);
			else
				Debug.Log("Timeout");

			BDControl.Instance.startPostUsage();
		}
		else
		{
			control.Save();
			yield break;
		}
	}

    /// <summary>
    /// Asks the server whether the email can be used. On acceptance, stores the email and gender
    /// and loads the avatar scene matching the gender.
    /// </summary>
    IEnumerator CheckMail(string email, int gender)
    {
        WWWForm checkMailForm = new WWWForm();
        checkMailForm.AddField("user_mail", email);

        UnityWebRequest checkMailRequest = UnityWebRequest.Post(checkMailURL, checkMailForm);
        checkMailRequest.Send();

        float rtimer = 0;
        while (!checkMailRequest.isDone)
        {
            rtimer += Time.deltaTime;

            if (rtimer >= timeout)
            {
                checkMailRequest.Abort();
            }

            yield return new WaitForEndOfFrame();
        }

        // A failed check is not retried; the registration screen shows an error instead.
        if (checkMailRequest.isNetworkError || checkMailRequest.isHttpError || !checkMailRequest.isDone)
        {
            if (checkMailRequest.isDone)
                Debug.Log(checkMailRequest.error);
            else
                Debug.Log("Timeout");

            RegistrationScreen.Instance.showError();
        }
        else
        {
            serverAnswer = checkMailRequest.downloadHandler.text;

            Debug.Log(serverAnswer);
            // The body is compared with the exact JSON string "FALSE", quotes included; any other
            // successful body is treated as acceptance.
            if (serverAnswer == "\"FALSE\"")
            {
                RegistrationScreen.Instance.showWrongMail();
            }
            else
            {
                // The player's email and gender are stored before the scene load, so the avatar
                // scene can read them.
                control.getGame().getPlayer().setUserConf(email, gender);

                // Only 0 selects the girl scene; every other value loads the boy scene.
                if (gender == 0)
                {
                    SceneManager.LoadScene("Avatar_girl");
                }
                else
                {
                    SceneManager.LoadScene("Avatar_boy");
                }
            }
        }
    }
}
