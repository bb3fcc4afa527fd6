/*
 * Runs the introduction as a chain of speech bubbles: bubble1 starts visible, and every click on
 * Next, the big Earth or any bubble reveals the next one. Each click is first logged under its own
 * name through ServerControl and then moves the shared currentBubble step forward. After bubble 11
 * the prompt bubble appears, Next is hidden and Update watches the accelerometer for a shake. A
 * shake rewrites the prompt, brings Next back and sets the step so that the next click loads
 * Registration. Previous undoes one step, or leaves for MainScene from the first step.
 */
using UnityEngine;
using UnityEngine.UI;
//Pantalla d'introducció.

public class IntroductionScreen : MonoBehaviour {

    /// <summary>
    /// bubble1 is never deactivated and stays as the base text, while bubble11E is the bubble that
    /// asks for a shake and later shows the result.
    /// </summary>
    GameObject bubble1, bubble2, bubble3, bubble4, bubble5, bubble6, bubble7, bubble8, bubble9, bubble10, bubble11, bubble11E, nextB; //Diversos burbuixes.
    /// <summary>
    /// currentBubble is the step: 1 to 11 is the number of bubbles shown, 12 means waiting for a
    /// shake and 13 means the shake was detected. checkShake counts frames since the last shake
    /// test fired.
    /// </summary>
    private int currentBubble, checkShake = 40;
    private Animator earthAnim;
    /// <summary>
    /// Shake polling in Update runs only while this is true, which is only during step 12.
    /// </summary>
    private bool needCheckS = false;

    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    private float lowPassKernelWidthInSeconds = 1.0f;
    private float shakeDetectionThreshold = 2.0f;

    /// <summary>
    /// Derived in Awake as update interval over kernel width: (1/60) / 1.0 ≈ 0.0167, the weight
    /// each new sample gets in the running average.
    /// </summary>
    private float lowPassFilterFactor;
    /// <summary>
    /// Running average of acceleration, which works as an estimate of gravity so that sudden
    /// changes stand out against it.
    /// </summary>
    private Vector3 lowPassValue;

    void Awake()
    {
        nextB = GameObject.Find("Next");
        //Establim el button next, el previous i el del click al gif de la terra gran.
        nextB.GetComponent<Button>().onClick.AddListener(() => { next(0); });
        GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
        // The big Earth is wired to the same next method, so tapping it advances the bubbles just
        // like Next, besides its chance of playing an animation.
        GameObject.Find("EarthBig").GetComponent<Button>().onClick.AddListener(() => {next(1);});
        earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();

        // Step 1 means only bubble1 is showing.
        currentBubble = 1;

        bubble2 = GameObject.Find("Bubble2");
        bubble2.GetComponent<Button>().onClick.AddListener(() => { next(2); });
        
        bubble3 = GameObject.Find("Bubble3");
        bubble3.GetComponent<Button>().onClick.AddListener(() => { next(3); });
        

        bubble4 = GameObject.Find("Bubble4");
        bubble4.GetComponent<Button>().onClick.AddListener(() => { next(4); });
         
        
        bubble5 = GameObject.Find("Bubble5");
        bubble5.GetComponent<Button>().onClick.AddListener(() => { next(5); });
        

        bubble6 = GameObject.Find("Bubble6");
        bubble6.GetComponent<Button>().onClick.AddListener(() => { next(6); });

        bubble7 = GameObject.Find("Bubble7");
        bubble7.GetComponent<Button>().onClick.AddListener(() => { next(7); });

        bubble8 = GameObject.Find("Bubble8");
        bubble8.GetComponent<Button>().onClick.AddListener(() => { next(8); });

        bubble9 = GameObject.Find("Bubble9");
        bubble9.GetComponent<Button>().onClick.AddListener(() => { next(9); });

        bubble10 = GameObject.Find("Bubble10");
        bubble10.GetComponent<Button>().onClick.AddListener(() => { next(10); });

        bubble11 = GameObject.Find("Bubble11");
        bubble11.GetComponent<Button>().onClick.AddListener(() => { next(11); });

        bubble11E = GameObject.Find("Bubble11E");
        // The codes passed by bubble11E (13) and bubble1 (12) only choose the logged name in next.
        // They do not pick which bubble is shown.
        bubble11E.GetComponent<Button>().onClick.AddListener(() => { next(13); });
        bubble1 = GameObject.Find("Bubble1");
        bubble1.GetComponent<Button>().onClick.AddListener(() => { next(12); });

        // GameObject.Find does not return inactive objects, so every bubble has to be found and
        // wired before it is hidden here.
        bubble2.SetActive(false);
        bubble3.SetActive(false);
        bubble4.SetActive(false);
        bubble5.SetActive(false);
        bubble6.SetActive(false);
        bubble7.SetActive(false);
        bubble8.SetActive(false);
        bubble9.SetActive(false);
        bubble10.SetActive(false);
        bubble11.SetActive(false);
        bubble11E.SetActive(false);

        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // Squared so that it can be compared with sqrMagnitude without a square root: 2.0 becomes
        // 4.0, and a delta of length 2 or more counts as a shake.
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeds the filter with the current reading, so the first delta is not the whole gravity
        // vector.
        lowPassValue = Input.acceleration;
    }

    private void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                // Logs every new touch with its x and y screen coordinates, formatted with the
                // invariant culture so the decimal separator is always a point.
                ServerControl.Instance.captureTouch("IntroductionScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
            }
        }

        if (needCheckS == true)
        {
            checkShake++;
            // checkShake is set to 40 when step 12 begins, so the first frame increments it to 41
            // and tests at once. After a detection it restarts at 0, which skips the next 40
            // frames.
            if (checkShake > 40)
            {
                Vector3 acceleration = Input.acceleration;
                // The filter only moves while testing. Each test shifts it about 1/60 of the way
                // toward the current reading, so the delta mainly picks up quick jolts.
                lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
                Vector3 deltaAcceleration = acceleration - lowPassValue;

                // Example: a delta of (1.5, 1.5, 0) has sqrMagnitude 4.5, which is at least 4, so
                // it counts as a shake. A delta of (1, 1, 0) gives 2 and does not.
                if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
                {
                    checkShake = 0;
                    ServerControl.Instance.captureShake("IntroductionScreen", System.DateTime.Now);

                    bubble11E.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Molt bé! Molta sort en l'operació!";
                    nextB.SetActive(true);
                    needCheckS = false;
                    // Step 13 makes the next click of any wired button load Registration. Setting
                    // needCheckS to false above stops further detections.
                    currentBubble = 13;
                }
            }
        }
    }

    //Segons el parametre:
    //0: Fa passar a la seguent pagina.
    //1: Reprodueix una animació quan s'apreta la Terra gran.
    //2: Es carrega quan s'apreta el bobo número 2
    //3: Es carrega quan s'apreta el bobo número 3
    //Així succesivament fins al 11.
    //12: Es carrega quan s'apreta el bobo número 1
    //13: Es carrega quan s'apreta el bobo 11E
    private void next(int access)
    {
        // The first switch only logs which control was pressed. Moving forward happens in the
        // second switch, whatever the button.
        switch (access)
        {
            case 0:
                ServerControl.Instance.captureClick("IntroductionScreen", "Next", System.DateTime.Now);
                break;
                
            case 1:
                ServerControl.Instance.captureClick("IntroductionScreen", "EarthBig", System.DateTime.Now);
                // Random.Range with integers excludes the upper bound and returns 0 to 4, so only
                // 0 and 1 fire the trigger: a 2 in 5 chance.
                if (Random.Range(0, 5) < 2)
                {
                    earthAnim.SetTrigger("Click");
                }
                break;
            case 2:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble2", System.DateTime.Now);
                break;

            case 3:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble3", System.DateTime.Now);
                break;

            case 4:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble4", System.DateTime.Now);
                break;

            case 5:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble5", System.DateTime.Now);
                break;

            case 6:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble6", System.DateTime.Now);
                break;

            case 7:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble7", System.DateTime.Now);
                break;

            case 8:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble8", System.DateTime.Now);
                break;

            case 9:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble9", System.DateTime.Now);
                break;

            case 10:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble10", System.DateTime.Now);
                break;

            case 11:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble11", System.DateTime.Now);
                break;

            case 12:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble1", System.DateTime.Now);
                break;

            case 13:
                ServerControl.Instance.captureClick("IntroductionScreen", "Bubble11E", System.DateTime.Now);
                break;
            default:
                break;
        }

        // Moves forward one step from the current state. Step 12 has no case, so clicks during the
        // shake wait are logged but change nothing.
        switch (currentBubble)
        {
            case 1:
                bubble2.SetActive(true);
                currentBubble = 2;
                break;
            case 2:
                bubble3.SetActive(true);
                currentBubble = 3;
                break;

            case 3:
                bubble4.SetActive(true);
                currentBubble = 4;
                break;

            case 4:
                bubble5.SetActive(true);
                currentBubble = 5;
                break;

            case 5:
                bubble6.SetActive(true);
                currentBubble = 6;
                break;

            case 6:
                bubble7.SetActive(true);
                currentBubble = 7;
                break;

            case 7:
                bubble8.SetActive(true);
                currentBubble = 8;
                break;

            case 8:
                bubble9.SetActive(true);
                currentBubble = 9;
                break;

            case 9:
                bubble10.SetActive(true);
                currentBubble = 10;
                break;

            case 10:
                bubble11.SetActive(true);
                currentBubble = 11;
                break;

            case 11:
                bubble11E.SetActive(true);
                // Replaces the text every time, which also overwrites the success message if the
                // user went back from step 13 and forward again.
                bubble11E.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Prova a moure la tablet o el mòbil que estiguis utilitzant!";
                // Hiding Next makes the user shake the device, although the bubbles and the Earth
                // can still be clicked without effect.
                nextB.SetActive(false);
                // Set to 40 so that the shake test runs on the very first polling frame.
                checkShake = 40;
                needCheckS = true;
                currentBubble = 12;
                break;

            case 13:
                // currentBubble is left at 13, so any further click before the scene changes asks
                // for Registration again.
                UnityEngine.SceneManagement.SceneManager.LoadScene("Registration");
                break;

            default:
                break;
                
        }
    }

    //Indica que el boto del back s'ha presionat, i l'acció a realitza (Oculta l'última bombolla o torna a la pantalla principal)
    private void back()
    {
        // Every press is logged before its effect is decided.
        ServerControl.Instance.captureClick("IntroductionScreen", "Previous", System.DateTime.Now);
        switch (currentBubble)
        {
            case 1:
                // From the first step, Previous leaves the introduction.
                UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
                break;

            case 2:
                bubble2.SetActive(false);
                currentBubble = 1;
                break;
            case 3:
                bubble3.SetActive(false);
                currentBubble = 2;
                break;

            case 4:
                bubble4.SetActive(false);
                currentBubble = 3;
                break;

            case 5:
                bubble5.SetActive(false);
                currentBubble = 4;
                break;

            case 6:
                bubble6.SetActive(false);
                currentBubble = 5;
                break;

            case 7:
                bubble7.SetActive(false);
                currentBubble = 6;
                break;

            case 8:
                bubble8.SetActive(false);
                currentBubble = 7;
                break;

            case 9:
                bubble9.SetActive(false);
                currentBubble = 8;
                break;

            case 10:
                bubble10.SetActive(false);
                currentBubble = 9;
                break;

            case 11:
                bubble11.SetActive(false);
                currentBubble = 10;
                break;

            // Both the waiting and the shaken state go back to step 11: the prompt is hidden, Next
            // is restored and polling stops, so pressing Next again repeats the shake prompt.
            case 12:
                bubble11E.SetActive(false);
                nextB.SetActive(true);
                needCheckS = false;
                currentBubble = 11;
                break;
            case 13:
                bubble11E.SetActive(false);
                nextB.SetActive(true);
                needCheckS = false;
                currentBubble = 11;
                break;

            default:
                break;

        }
    }
}
