/*
 * Drives the mission acceptance screen. Start loads the current mission's backgrounds, image and
 * title, hides the Ok, Cancel and chat widgets, and shows the mission's first bubble line. Taps on
 * Earth or Bubble call next, which steps textAct through the mission's explanation and then
 * reveals Ok and Cancel. ok unlocks the mission and opens a mission-specific scene, while cancel
 * returns to the Dashboard. Separately, Update logs touches and watches the accelerometer: a shake
 * opens a big Earth chat overlay through toBigEarth, whose opened, closing and close flags live on
 * the shared game's Earth object and are polled every frame.
 */
using UnityEngine;

using System.Collections;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



public class AcceptMissionScreen: MonoBehaviour

{

   private Game game;

   private GameControl control;

   private Text infoPanel;  

   private GameObject okB;

	private GameObject cancelB;

   /// <summary>
   /// Step counter for the bubble text. It is 0 until Start recognises mission 1 to 4, then 1, 2
   /// and 3 as next shows each line, and 4 once Ok and Cancel are visible, after which next no
   /// longer changes the text.
   /// </summary>
   private int textAct = 0;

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

   private Animator earthAnimS;

   private string userTserver;

   /// <summary>
   /// Frame counter that gates shake tests: a shake is only tested once it exceeds 40, so Start's
   /// value of 35 lets the first test run after six frames.
   /// </summary>
   private int checkShake = 0;

   /// <summary>
   /// True while the chat overlay is closed. toBigEarth clears it and closeBigEarth sets it again,
   /// and Update picks between shake detection and showing the chat controls on this flag.
   /// </summary>
   private bool needCheckS = true;

   /// <summary>
   /// Assumed sample interval of one frame at 60 frames per second; divided by the kernel width it
   /// gives the low-pass blend factor.
   /// </summary>
   float accelerometerUpdateInterval = 1.0f / 60.0f;

    // The greater the value of LowPassKernelWidthInSeconds, the slower the

    // filtered value will converge towards current input sample (and vice versa).

    float lowPassKernelWidthInSeconds = 1.0f;



    // This next parameter is initialized to 2.0 per Apple's recommendation.

    float shakeDetectionThreshold = 2.0f;

    /// <summary>
    /// Set in Start to (1/60) / 1, about 0.0167, so each tested frame moves lowPassValue about 1.7%
    /// of the way toward the new reading.
    /// </summary>
    float lowPassFilterFactor;

    /// <summary>
    /// Running smoothed acceleration, seeded in Start from the current reading so the first
    /// difference is not measured against zero.
    /// </summary>
    Vector3 lowPassValue;



  void Start()

  {

        // The GameControl object tagged game holds the shared Game, whose missions and Earth state
        // this screen reads and writes.
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();

        game = control.getGame();

        int miss = game.getCurrentMission();

        GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Backgrounds/"+game.getMission(miss).getBack());

        GameObject.Find("Info panel").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Backgrounds/"+game.getMission(miss).getBack2());

        Image m = GameObject.Find("Mission image").GetComponent<Image>();

        m.sprite = Resources.Load<Sprite>("Images/Missions/"+game.getMission(miss).getImage());

        Text title = GameObject.Find("Title").GetComponent<Text>();       

        title.text = "Bogeria Energètica - Missió "+game.getMission(miss).getName();

        GameObject.Find("Ok").GetComponent<Button>().onClick.AddListener(()=>{ok();});

        GameObject.Find("Cancel").GetComponent<Button>().onClick.AddListener(()=>{cancel();});

        GameObject.Find("Earth").GetComponent<Button>().onClick.AddListener(()=>{next(miss, 0);}); // el 0 es za poder distinguir desde la funció next de quin lloc s'ha enviat l'acció

	    // The small Earth's Animator is handed to ServerControl.updateEarthState near the end of
	    // Start.
	    earthAnimS = GameObject.Find("Earth").GetComponent<Animator>();

	    GameObject.Find("Bubble").GetComponent<Button>().onClick.AddListener(()=>{next(miss, 1);});



	    // Each widget is looked up before it is deactivated because GameObject.Find does not
	    // return inactive objects; reversing this order would make the lookups fail.
	    okB = GameObject.Find("Ok");

	    okB.SetActive(false);

	    cancelB = GameObject.Find("Cancel");

	    cancelB.SetActive(false);

	    blueP = GameObject.Find("BluePanel");

	    blueP.SetActive(false);

	    // The Animator is taken while EarthBig is still active, since EarthBig is hidden just
	    // below and toBigEarth later fires triggers on it.
	    earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();

	    bigEarth = GameObject.Find("EarthBig");

	    bigEarth.SetActive(false);

	    bubble = GameObject.Find("BubbleE");

	    bubble.SetActive(false);

	    earthText = GameObject.Find("EarthText").GetComponent<Text>();

	    earthT = GameObject.Find("EarthText");

	    earthT.SetActive(false);

	    textEntry = GameObject.Find ("UserT");

	    userText = GameObject.Find("UserT").GetComponent<InputField>();

	    textEntry.SetActive (false);

	    // The send button calls updateBubble with 0 so that path logs a SendText click; toBigEarth
	    // calls it with 1 and skips the log.
	    GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(()=>{updateBubble(0);});

	    sendText = GameObject.Find ("SendText");

	    sendText.SetActive (false);

	    // ExitXat passes 0, so a manual close is logged and lowers maximum tiredness, unlike the
	    // timed close in waitAndClose.
	    GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(()=>{closeBigEarth(0);});

	    exitEarth = GameObject.Find ("ExitXat");

       exitEarth.SetActive (false);



      

        // Tints the background and sets the first bubble line for each mission. For example,
        // mission 1 gets RGB 170, 76, 125 scaled to the 0 to 1 range that Color expects. Each case
        // moves textAct to 1 so next can continue; any other mission number leaves it at 0 and
        // next changes nothing.
        switch(miss)

	    {

		  case 1:

            GetComponent<Image>().color = new Color(170.0f/255.0f,76.0f/255.0f,125.0f/255.0f);

            GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Infiltra't com a psicòleg/a i analitza la teva família.";

			textAct++;

			break;

		  case 2:

            GetComponent<Image>().color = new Color(76.0f/255.0f,146.0f/255.0f,170.0f/255.0f);

            GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Infiltra't com a detectiu i investiga la teva família.";

			textAct++;

			break;

	 	

		  case 3:

            GetComponent<Image>().color = new Color(198.0f/255.0f,173.0f/255.0f,135.0f/255.0f);

            GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Infiltra't com a electricista i fes un plànol de casa teva.";

			textAct++;
            

			break;

		  case 4:

            GetComponent<Image>().color = new Color(130.0f/255.0f,76.0f/255.0f,170.0f/255.0f);

            GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Infiltra't com a periodista i entrevista la teva família.";

			textAct++;

			break;

	  }

      

       ServerControl.Instance.updateEarthState(earthAnimS);

      

       lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;

       // The threshold is squared because Update compares it with sqrMagnitude, which avoids a
       // square root: 2.0 becomes 4.0.
       shakeDetectionThreshold *= shakeDetectionThreshold;

       lowPassValue = Input.acceleration;



          

       needCheckS = true;

       checkShake = 35;



       // The Earth flags are reset so an overlay state left by an earlier screen cannot make
       // Update show the chat controls or start a close here.
       game.getEarth().setOpened(false);

       game.getEarth().setClosing(false);

       game.getEarth().setClose(false);



       

  }





  void Update()

  {

  // Each touch that begins this frame is logged with its x and y as invariant-culture strings, so
  // the decimal separator is a dot whatever the device locale.
  for (var i = 0; i < Input.touchCount; ++i) {

                if (Input.GetTouch(i).phase == TouchPhase.Began) {

                    ServerControl.Instance.captureTouch("AcceptMissionScreen",Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture),Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture),System.DateTime.Now);                   

                }

            }

      // While the overlay is closed, this branch counts frames and tests for shakes. Once the
      // overlay is open, it only waits for the Earth to report opened before showing the input
      // controls.
      if(needCheckS)

      {

			  checkShake++;

        if(checkShake > 40)

        {

        // No test runs while the Earth is opened or still closing, so a shake cannot reopen an
        // overlay that is on its way out.
        if(!game.getEarth().isOpened() && !game.getEarth().isClosing() )

        {

        Vector3 acceleration = Input.acceleration;

          lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);



        // Compute the difference between the unfiltered acceleration and

        // the filtered acceleration. This value represents a "high-pass"

        // filter effect.

        Vector3 deltaAcceleration = acceleration - lowPassValue;



        // If the computed "high-pass" filter effect value has a squared magnitude

        // greater than the threshold, then the device was being shaken.

        if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)

        {

				// Resetting the counter to 0 means the next shake test waits 41 frames after the
				// overlay closes and needCheckS is set again.
				checkShake = 0;
                ServerControl.Instance.captureShake("AcceptMissionScreen",System.DateTime.Now);

            toBigEarth();



        }

       	}

        }

      }else{

      	// The input, send and exit controls appear only once the Earth reports opened and not
      	// closing.
      	if(game.getEarth().isOpened() && !game.getEarth().isClosing())

      	{

      		textEntry.SetActive (true);

			 sendText.SetActive(true);

			exitEarth.SetActive (true);

      	}

      }

      // A close request is consumed at once and turned into the closing state. That state blocks
      // both the branch above and shake tests until waitAndClose finishes 3.5 seconds later.
      if(game.getEarth().getClose())

      {

     	game.getEarth().setClose(false);

		game.getEarth().setClosing(true);

        textEntry.SetActive (false);

	    sendText.SetActive(false);

	    exitEarth.SetActive (false);

      	StartCoroutine(waitAndClose());

      }

  }



  /// <summary>
  /// access says which widget was tapped: 0 is the small Earth and 1 the bubble. Both then advance
  /// the same text sequence for miss, which Start captured when it wired the buttons.
  /// </summary>
  private void next(int miss, int access)

  {

        switch(access)

        {

            case 0:

                ServerControl.Instance.captureClick("AcceptMissionScreen","Earth",System.DateTime.Now);

                // Random.Range with ints excludes the upper bound, giving 0 to 4, so ran below 2
                // plays the Click animation on about two taps in five.
                int ran = Random.Range(0,5);

                if(ran < 2)

                {

                    GameObject.Find("Earth").GetComponent<Animator>().SetTrigger("Click");

                }

                break;

            case 1:

                ServerControl.Instance.captureClick("AcceptMissionScreen","Bubble",System.DateTime.Now);
                break;

        }

    // Each mission shows its task at textAct 1, the completion rule at 2, and the acceptance
    // question with Ok and Cancel at 3. textAct 4 matches no case, so later taps only log clicks.
    switch(miss)

    {

        case 1:

		  switch(textAct)

		  {

		  case 1:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "La teva missió és preguntar als membres de la teva família quins aparells elèctrics són els que més utilitzen i com se senten en fer-ho.";

			textAct++;
            

			break;

		  case 2:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Per completar la missió has d'indicar 5 combinacions d'aparell i estat d'ànim per cada membre (tu mateix inclòs).";

			textAct++;

			break;

	

		  case 3:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Acceptes la missió?\n";

			okB.SetActive(true);

			cancelB.SetActive(true);

			textAct++;

			break;

		   

		 }

			break;

		case 2:

		  switch(textAct)

		  {

		  case 1:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "La teva missió és observar als membres de la teva família en el seu dia a dia i indicar quins comportaments realitzen, i com de bons són.";

			textAct++;

			break;

		  

		  case 2:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Per completar la missió has d'indicar els comportaments de cada membre (tu mateix inclòs/a).";

			textAct++;

			break;

		

		  case 3:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Acceptes la missió?\n";

			okB.SetActive(true);

			cancelB.SetActive(true);

			textAct++;

			break;

		

		 }

			break;

	  

			

		case 3:

		  switch(textAct)

		  {

		  case 1:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "La teva missió és indicar els aparells elèctrics que hi ha en cada habitació de casa teva i, després, indicar la seva freqüència d'ús en dies feiners i festius.";

			textAct++;

			break;

		  case 2:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Per completar la missió has d'omplir totes les habitacions i indicar totes les freqüències d'ús.";

			textAct++;

			break;

		

		  case 3:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Acceptes la missió?\n";

			okB.SetActive(true);

			cancelB.SetActive(true);

			textAct++;

			break;

		

		 }

		break;

		case 4:

		  switch(textAct)

		  {

		  case 1:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "La teva missió és fer una sèrie de preguntes sobre temes relacionats amb l'energia als membres de la teva família i marcar les seves respostes.";

			textAct++;

			break;

		  case 2:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Per completar la missió has d'entrevistar a cada membre (tu mateix inclòs/a).";

			textAct++;

			break;

		

		  case 3:

			GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Acceptes la missió?\n";

			okB.SetActive(true);

			cancelB.SetActive(true);

			textAct++;

			break;

		

		 }

		break;

	  }

  }



  /// <summary>
  /// Declining logs the click and returns to the Dashboard without changing the mission.
  /// </summary>
  public void cancel()

  {

  ServerControl.Instance.captureClick("AcceptMissionScreen","Cancel",System.DateTime.Now);

  SceneManager.LoadScene("Dashboard");

  }



  public void ok()

  {

    ServerControl.Instance.captureClick("AcceptMissionScreen","Ok",System.DateTime.Now);

    // Without a connection nothing is saved; the bubble asks again and Ok and Cancel stay visible.
    if(Application.internetReachability == NetworkReachability.NotReachable)

    {

        GameObject.Find("Bubble").GetComponentInChildren<Text>().text = "Si us plau, comprova la connexió a Internet i després digue'm, acceptes la missió?\n";

    }else{  

            int miss = game.getCurrentMission();        

            // The mission is unlocked and dated on the shared Game before BDControl is asked to
            // update it.
            game.getMission(miss).setUnlocked(true);

            game.getMission(miss).setDate();

            BDControl.Instance.startUpdateMission(miss);



            // Missions 1, 2 and 4 continue in SelectPerson and mission 3 in SelectRoom; any other
            // number loads no scene and the screen stays.
            switch(miss)

	        {

		        case 1:

			        SceneManager.LoadScene("SelectPerson");

			        break;

		        case 2:

			        SceneManager.LoadScene("SelectPerson");

			        break;

		        case 3:

			        SceneManager.LoadScene("SelectRoom");

			        break;

		        case 4:

			        SceneManager.LoadScene("SelectPerson");

			        break;

	        }

    }

  }



  /// <summary>
  /// Opens the big Earth overlay: it stops shake tests, shows the panel and Earth, plays the
  /// animation that matches the Earth's mood, and sends text through updateBubble.
  /// </summary>
  public void toBigEarth()

  {

	  needCheckS = false;

    blueP.SetActive(true);

    bigEarth.SetActive(true);      

    int glob = game.getEarth().getMood(); 

        // Mood 0, 1 and 2 select the SmallH, SmallN and SmallS triggers; any other value leaves
        // the Animator unchanged.
        switch(glob)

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

	    // With access 1 no SendText click is logged; whatever the input holds, or NULL if it is
	    // empty, goes to ServerControl.updateEarthText.
	    updateBubble(1);



  }



  /// <summary>
  /// Both the exit button (access 0) and the timed close (access 1) cancel the server task, lower
  /// motivation by 10 and hide every overlay widget. Only access 0 logs the click and lowers
  /// maximum tiredness.
  /// </summary>
  public void closeBigEarth(int access)

  {

    if(access == 0)

    {

    ServerControl.Instance.captureClick("AcceptMissionScreen","ExitXat",System.DateTime.Now);

    ServerControl.Instance.updateTirednessMax("-1");

    }

    ServerControl.Instance.cancelTask();

    ServerControl.Instance.updateMotivation("-10");

    blueP.SetActive(false);

    bigEarth.SetActive(false);

    bubble.SetActive(false);

    earthText.text = "";

    earthT.SetActive(false);

    textEntry.SetActive (false);

    sendText.SetActive(false);

    exitEarth.SetActive (false);

    // Clearing opened and closing and setting needCheckS lets Update resume counting frames toward
    // the next shake test.
    game.getEarth().setOpened(false);

    game.getEarth().setClosing(false);

    needCheckS = true;

  }



  /// <summary>
  /// Sends the player's typed line to ServerControl.updateEarthText, passing earthText and
  /// earthAnim as well; an empty line is sent as the word NULL.
  /// </summary>
  public void updateBubble(int access)

  {

    if(access == 0)

    {

        ServerControl.Instance.captureClick("AcceptMissionScreen","SendText",System.DateTime.Now);

    }

    userTserver = userText.text;

    if(userTserver.Equals(""))

    {

    userTserver = "NULL";

    }

    // A restart value of 1 cancels the running server task before the new text is sent.
    if(game.getEarth().getRestart() == 1)

    {

        ServerControl.Instance.cancelTask();

    }

    ServerControl.Instance.updateEarthText(userTserver,"AcceptMissionScreen",0,earthText,earthAnim,null,System.DateTime.Now);

    // Each send raises motivation by 5, which offsets part of the 10 taken on each close.
    ServerControl.Instance.updateMotivation("5");

    userText.text = string.Empty;//clear input text

  }





      /// <summary>
      /// Delays the actual close by 3.5 seconds after Update has hidden the controls, then closes
      /// with access 1 so no click is logged.
      /// </summary>
      IEnumerator waitAndClose()

     {

	      yield return new WaitForSeconds(3.5f);

       closeBigEarth(1);

     }



}
