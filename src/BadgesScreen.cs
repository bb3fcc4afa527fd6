/*
 * Shows the badges earned for missions 1 to 4, plus a fifth badge only when all four are earned,
 * and returns to the Dashboard on Previous. It also logs every touch and detects shakes from the
 * accelerometer. A shake opens a big Earth chat overlay whose opened, closing and close flags live
 * on the shared game's Earth object and are polled in Update.
 */
using UnityEngine;

using System.Collections;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



public class BadgesScreen : MonoBehaviour

{

   private Game game;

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

   private int checkShake = 0;

   private bool needCheckS = true;

   float accelerometerUpdateInterval = 1.0f / 60.0f;

    // The greater the value of LowPassKernelWidthInSeconds, the slower the

    // filtered value will converge towards current input sample (and vice versa).

    float lowPassKernelWidthInSeconds = 1.0f;



    // This next parameter is initialized to 2.0 per Apple's recommendation.

    float shakeDetectionThreshold = 2.0f;

    float lowPassFilterFactor;

    Vector3 lowPassValue;



    void Start()

    {

        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();

        // All five badges are found before any is hidden, because GameObject.Find cannot return
        // inactive objects.
        GameObject badge1 = GameObject.Find("Badge1");
        GameObject badge2 = GameObject.Find("Badge2");
        GameObject badge3 = GameObject.Find("Badge3");
        GameObject badge4 = GameObject.Find("Badge4");
        GameObject badge5 = GameObject.Find("Badge5");

        badge1.SetActive(false);
        badge2.SetActive(false);
        badge3.SetActive(false);
        badge4.SetActive(false);
        badge5.SetActive(false);

        // Counts earned mission badges: with three earned, count ends at 3 and badge5 stays
        // hidden; with all four earned, it is shown.
        int count = 0;

        if(game.getMission(1).hasBadge())
        {
            badge1.SetActive(true);
            count++;
        }

        if(game.getMission(2).hasBadge())
        {
            badge2.SetActive(true);
            count++;
        }

        if(game.getMission(3).hasBadge())
        {
            badge3.SetActive(true);
            count++;
        }

        if(game.getMission(4).hasBadge())
        {
            badge4.SetActive(true);
            count++;
        }

        if(count == 4)
        {
            badge5.SetActive(true);
        }

        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(()=>{back();});

        // Overlay widgets are each found and then hidden, and earthAnim is taken while EarthBig is
        // still active so toBigEarth can trigger it later.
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
        textEntry = GameObject.Find ("UserT");
        userText = GameObject.Find("UserT").GetComponent<InputField>();
        textEntry.SetActive (false);
        GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(()=>{updateBubble(0);});
        sendText = GameObject.Find ("SendText");
        sendText.SetActive (false);
        GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(()=>{closeBigEarth(0);});
        exitEarth = GameObject.Find ("ExitXat");
        exitEarth.SetActive (false);

        // The blend factor is (1/60) / 1, about 0.0167. The threshold becomes 4.0 so it can be
        // compared with sqrMagnitude without a square root. checkShake at 35 lets the first test
        // run after six frames.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        shakeDetectionThreshold *= shakeDetectionThreshold;
        lowPassValue = Input.acceleration;
        needCheckS = true;
        checkShake = 35;
   
        // Resetting the Earth flags stops state left by an earlier screen from opening or closing
        // the overlay here.
        game.getEarth().setOpened(false);
        game.getEarth().setClosing(false);
        game.getEarth().setClose(false);        

    }



     void Update()

  {

  // Touch positions are sent as invariant-culture strings so the decimal separator does not depend
  // on the device locale.
  for (var i = 0; i < Input.touchCount; ++i) {

                if (Input.GetTouch(i).phase == TouchPhase.Began) {

                    ServerControl.Instance.captureTouch("BadgesScreen",Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture),Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture),System.DateTime.Now);                   

                }

            }

      if(needCheckS)

      {

			  checkShake++;

        if(checkShake > 40)

        {

        // Shake tests pause while the Earth is open or closing.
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

				// With the counter back at 0, testing resumes 41 frames after the overlay closes.
				checkShake = 0;
                ServerControl.Instance.captureShake("BadgesScreen",System.DateTime.Now);

                toBigEarth();

        }

       	}

        }

      }else{

      	// Chat controls appear only once the Earth reports opened and not closing.
      	if(game.getEarth().isOpened() && !game.getEarth().isClosing())

      	{

      		textEntry.SetActive (true);

			 sendText.SetActive(true);

			exitEarth.SetActive (true);

      	}

      }

      // A close request is consumed and marked as closing, so neither branch above acts;
      // waitAndClose finishes the close after 3.5 seconds.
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



  private void back()

	{

	ServerControl.Instance.captureClick("BadgesScreen","Previous",System.DateTime.Now);

	SceneManager.LoadScene("Dashboard");

	}

  

  /// <summary>
  /// Stops shake tests and shows the overlay. It plays SmallH, SmallN or SmallS for mood 0, 1 or 2,
  /// then sends the input through updateBubble without logging a click.
  /// </summary>
  public void toBigEarth()

  {

	needCheckS = false;

    blueP.SetActive(true);

    bigEarth.SetActive(true);      

    int glob = game.getEarth().getMood(); 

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

	    updateBubble(1);

  }



  /// <summary>
  /// access 0 is the ExitXat button, which also logs the click and lowers maximum tiredness. Every
  /// close cancels the server task, lowers motivation by 10, hides the widgets and re-enables shake
  /// checks.
  /// </summary>
  public void closeBigEarth(int access)

  {

    if(access == 0)

    {

    ServerControl.Instance.captureClick("BadgesScreen","ExitXat",System.DateTime.Now);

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

    game.getEarth().setOpened(false);

    game.getEarth().setClosing(false);

    needCheckS = true;

  }



  /// <summary>
  /// Empty input is sent as NULL, and a restart value of 1 cancels the running task first. Each
  /// send raises motivation by 5 and clears the field.
  /// </summary>
  public void updateBubble(int access)

  {

    if(access == 0)

    {

        ServerControl.Instance.captureClick("BadgesScreen","SendText",System.DateTime.Now);

    }

    userTserver = userText.text;

    if(userTserver.Equals(""))

    {

    userTserver = "NULL";

    }

    if(game.getEarth().getRestart() == 1)

    {

        ServerControl.Instance.cancelTask();

    }

    ServerControl.Instance.updateEarthText(userTserver,"BadgesScreen",0,earthText,earthAnim,null,System.DateTime.Now);

    ServerControl.Instance.updateMotivation("5");

    userText.text = string.Empty;//clear input text

  }





      /// <summary>
      /// Closes with access 1, so the timed close skips the click log and the tiredness change.
      /// </summary>
      IEnumerator waitAndClose()

     {

	      yield return new WaitForSeconds(3.5f);

       closeBigEarth(1);

     }



}
