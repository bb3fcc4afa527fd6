/*
 * Runs the second-mission screen, where the player marks a chosen family member's actions and then
 * chats with an on-screen Earth. Awake looks up the UI, hides most of it and wires the buttons.
 * Next and Previous step through a four-state panel sequence, and Ok stores the ticked actions
 * both locally and through BDControl before opening the Earth view. Update logs touches, watches
 * the accelerometer for a shake that also opens the Earth, and turns the Earth's close flag into a
 * delayed call to finished. The shaked, savedC and needCheckS flags, together with the Earth's
 * opened, closing and close flags, decide whether finished awards points and loads Score or only
 * hides the Earth view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Mission2Screen : MonoBehaviour {

	Game game;
	GameControl control;

	GameObject panel;
	GameObject greenP;

	GameObject[] actionsCorr;
	GameObject[] actionsInc;

	GameObject panelAdult2; 
	GameObject panelChildren2;

	GameObject error;

	/// <summary>
	/// Panel state used by next and back: 1 and 2 are the first and second children panels, 3 and 4
	/// the first and second adult panels.
	/// </summary>
	int currentPanel;

	GameObject blueP;
	GameObject bigEarth;
	GameObject bubble;
	GameObject textEntry;
	GameObject sendText;
	GameObject exitEarth;
	InputField userText;
	Text earthText;
	GameObject earthT;
	Animator earthAnim;

	/// <summary>
	/// Counts frames while shake checking is on. A shake resets it to 0, so after finished turns
	/// checking back on, the next shake can only register from frame 41 onward.
	/// </summary>
	int checkShake=0;
	/// <summary>
	/// True while a shake may open the Earth view. toBigEarth clears it and finished sets it again.
	/// </summary>
	bool needCheckS = true;
	/// <summary>
	/// Set when the Earth view was opened by a shake rather than by Ok. It switches toBigEarth,
	/// updateBubble and finished to their chat-only paths.
	/// </summary>
	bool shaked = false;
	/// <summary>
	/// Set once Ok has stored the actions. finished only awards points and loads Score when this is
	/// true.
	/// </summary>
	bool savedC = false;

	private string userTserver;

	/// <summary>
	/// Start divides this by the kernel width to get the low-pass blend factor: (1/60) / 1.0 ≈
	/// 0.0167 per frame.
	/// </summary>
	float accelerometerUpdateInterval = 1.0f / 60.0f;
	float lowPassKernelWidthInSeconds = 1.0f;

	/// <summary>
	/// Start squares this once (2 becomes 4) so it can be compared with sqrMagnitude. A shake
	/// therefore means the deviation from the smoothed value has a length of at least 2.
	/// </summary>
	float shakeDetectionThreshold = 2.0f;
	private float lowPassFilterFactor;
	private Vector3 lowPassValue;

	/// <summary>
	/// Every lookup by name runs before its object is deactivated, because GameObject.Find does not
	/// return inactive objects. That is also why the Animator on EarthBig is fetched before
	/// EarthBig is hidden.
	/// </summary>
	void Awake () {
		control = GameObject.FindGameObjectWithTag ("game").GetComponent<GameControl>();
		game = control.getGame ();

		//Canviar imatge de la familia
		Image image = GameObject.Find ("Member image").GetComponent<Image>();
		// The currently selected family member drives the avatar, the name label, the question
		// text and which action panel opens.
		image.sprite = Resources.Load<Sprite>("Images/Avatar/" + game.getFamilyMember(game.getMission(2).getCurrentSelection()).getImage());
	
		//Canviar nom de la familia
		Text nameMember = GameObject.Find ("Label member").GetComponent<Text> ();
		nameMember.text = game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName();

		//Panels de seleccio d'accions
		GameObject panelAdult = GameObject.Find ("Adult actions");
		GameObject panelChildren = GameObject.Find ("Children actions");

		panelAdult2 = GameObject.Find ("Adult actions 2");
		panelChildren2 = GameObject.Find ("Children actions 2");

		panelAdult.SetActive (false);
		panelChildren.SetActive (false);
		panelAdult2.SetActive (false);
		panelChildren2.SetActive (false);

		//Events per a botons Next i Previous
		Button bNext = GameObject.Find("Next").GetComponent<Button>();
		// The End button calls finished(2). The ExitXat button calls finished(0), and the timed
		// close calls finished(1). Only 0 gets extra logging.
		bNext.onClick.AddListener(() => next());
		Button bBack = GameObject.Find("Previous").GetComponent<Button>();
		bBack.onClick.AddListener(() => back());

		Button bOk = GameObject.Find ("Ok").GetComponent<Button> ();
		bOk.onClick.AddListener (() => ok ());
		Button bCancel = GameObject.Find ("Cancel").GetComponent<Button> ();
		bCancel.onClick.AddListener (() => cancel ());

		//Posar pregunta de green person
		greenP = GameObject.Find ("GreenB");
		Text q = GameObject.Find ("QuestionG").GetComponent<Text> ();
		q.text = "Creus que el comportament de " + game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName () + "\n" + "és respectuós amb el medi ambient, és a dir, té un comportament verd?";

		Button end = GameObject.Find ("End").GetComponent<Button> ();
		end.onClick.AddListener (() => finished(2));

		greenP.SetActive (false);

		error = GameObject.Find ("Error");
		panel = GameObject.Find ("Message");
		error.SetActive (false);
		panel.SetActive (false);

		//Cridar panel en funcio de l'edat de la familia seleccionada
		int selected = game.getFamilyMember(game.getMission(2).getCurrentSelection()).getValue();
		// A value of -1, 2 or 3 opens the children panels starting at state 1. Any other value
		// opens the adult panels at state 3.
		if (selected == -1 || selected == 2 || selected == 3) {
			panelChildren.SetActive (true);
			currentPanel = 1;
		} else {
			panelAdult.SetActive (true);
			currentPanel = 3;
		}

		//Panel blue planet
		blueP = GameObject.Find ("BluePanel");
		blueP.SetActive (false);

		earthAnim = GameObject.Find ("EarthBig").GetComponent<Animator>();

		bigEarth = GameObject.Find ("EarthBig");
		bigEarth.SetActive (false);

		bubble = GameObject.Find ("BubbleE");
		bubble.SetActive (false);

		earthText = GameObject.Find ("EarthText").GetComponent<Text> ();
		earthT = GameObject.Find ("EarthText");
		earthT.SetActive (false);

		textEntry = GameObject.Find ("UserT");
		userText = GameObject.Find ("UserT").GetComponent<InputField>();
		textEntry.SetActive(false);

		//Posar event per a butons sendText i exitXat
		Button sText = GameObject.Find ("SendText").GetComponent<Button>();
		sText.onClick.AddListener(() => updateBubble(0));
		sendText = GameObject.Find ("SendText");
		sendText.SetActive(false);

		Button eXat = GameObject.Find ("ExitXat").GetComponent<Button>();
		eXat.onClick.AddListener(() => finished(0));
		exitEarth = GameObject.Find ("ExitXat");
		exitEarth.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		//Ver el estado de la Earth
		ServerControl.Instance.updateEarthState(earthAnim);
		//Accelerometer
		lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
		// The threshold is squared here, so Start must run only once per scene load, or the
		// threshold would be squared again.
		shakeDetectionThreshold *= shakeDetectionThreshold;
		lowPassValue = Input.acceleration;
		shaked = false;

		savedC = false;

		//Si torna a carregar l'escena posar-ho a false
		game.getEarth().setOpened(false);
		game.getEarth().setClosing(false);
		game.getEarth().setClose(false);
	}

	void Update () {
		for (int i = 0; i < Input.touchCount; ++i) {
			if (Input.GetTouch(i).phase == TouchPhase.Began) {
				// Every new touch is logged with its x and y position formatted in the invariant
				// culture, so the decimal separator does not depend on the device locale.
				ServerControl.Instance.captureTouch ("Mission2Screen", Input.GetTouch (i).position [0].ToString (System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch (i).position [1].ToString (System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
			}
		}

		//Si encara no ha entrat el red view
		if (needCheckS) {
			//Control del shake
			checkShake++;
			// The smoothed value is only updated after the first 40 frames of checking and while
			// the Earth is neither open nor closing. This means lowPassValue can still hold an old
			// reading when checking resumes.
			if (checkShake > 40) {
				if ( ! game.getEarth().isOpened() && ! game.getEarth().isClosing()) {
					Vector3 acceleration = Input.acceleration;
					lowPassValue = Vector3.Lerp (lowPassValue, acceleration, lowPassFilterFactor);
					Vector3 deltaAcceleration = acceleration - lowPassValue;
					// Example: with smoothed acceleration (0,0,-1) and a reading of (0,2,-1), the
					// delta is (0,2,0). Its sqrMagnitude is 4, which meets the squared threshold
					// and counts as a shake.
					if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold) {
						checkShake = 0;
						ServerControl.Instance.captureShake ("Mission2Screen", System.DateTime.Now);
						shaked = true;
						toBigEarth ();
					}
				}
			}
		} else {
			// The chat controls appear only once the Earth reports it is open and not closing, not
			// as soon as toBigEarth runs.
			if (game.getEarth().isOpened() && !game.getEarth().isClosing()) {
				//Mostrar panell xat
				textEntry.SetActive(true);
				sendText.SetActive(true);
				exitEarth.SetActive(true);
			}
		}

		// The Earth's close flag is consumed here and turned into closing, which blocks new
		// shakes. After 3.5 seconds, waitAndClose calls finished(1).
		if (game.getEarth().getClose()) {
			game.getEarth().setClose(false);
			game.getEarth().setClosing(true);

			textEntry.SetActive(false);
			sendText.SetActive(false);
			exitEarth.SetActive(false);

			//Esborrar el missatge passats x segons
			StartCoroutine (waitAndClose());
		}
	}

	public void back() {
		ServerControl.Instance.captureClick("Mission2Screen", "Previous", System.DateTime.Now);
		// States 1 and 3 leave the scene. States 2 and 4 only hide the second panel, which lies on
		// top of the first.
		switch(currentPanel) {
		case 1:
			//Canviar escena
			SceneManager.LoadScene ("SelectPerson");
			break;
		case 2:
			panelChildren2.SetActive(false);
			currentPanel = 1;
			break;
		case 3:
			//Canviar escena
			SceneManager.LoadScene ("SelectPerson");
			break;
		case 4:
			panelAdult2.SetActive(false);
			currentPanel = 3;
			break;
		}
	}

	public void next() {
		ServerControl.Instance.captureClick("Mission2Screen", "Next", System.DateTime.Now);
		// In states 2 and 4, Next opens the confirmation message instead of moving on. Its Ok and
		// Cancel buttons continue the flow.
		switch (currentPanel) {
		//Passar de panel 1 a panel 2
		case 1:
			panelChildren2.SetActive (true);
			currentPanel = 2;
			break;
		//Pasar de panel 2 a panell de error
		case 2:
			panel.SetActive(true);
			break;
		case 3:
			panelAdult2.SetActive (true);
			currentPanel = 4;
			break;
		case 4:
			panel.SetActive (true);
			break;
		}
	}

	public void cancel(){
		ServerControl.Instance.captureClick("Mission2Screen", "Cancel", System.DateTime.Now);
		//Ocultar panell d'error
		panel.SetActive(false);
	}

	public void ok() {
		ServerControl.Instance.captureClick("Mission2Screen", "Ok", System.DateTime.Now);
		// Offline, nothing is stored: the message is swapped for the error panel, which hidePanel
		// hides again after 3 seconds.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			panel.SetActive (false);
			error.SetActive (true);
			Invoke("hidePanel", 3f);
		}else{
			//Comprovar els checkbox de la primera cantonada
			int contC = 0;
			// FindGameObjectsWithTag only returns active objects, so only the ticked entries that
			// are currently shown are collected. These arrays are kept for toBigEarth and
			// updateBubble.
			actionsCorr = GameObject.FindGameObjectsWithTag ("selectedC");
			for (int i = 0; i < actionsCorr.Length; i++) {
				//Afegir accio a l'objecte local
				Action action = new Action (actionsCorr [i].GetComponent<Text> ().text, true);
				game.getFamilyMember (game.getMission(2).getCurrentSelection()).addAction(action);
				//Afegir accio a la BD
				BDControl.Instance.startPostAction(actionsCorr [i].GetComponent<Text> ().text, true, game.getMission(2).getCurrentSelection());

				contC++;
			}

			//Comprovar els checkbox de la segona cantonada
			actionsInc = GameObject.FindGameObjectsWithTag ("selectedI");
			for (int i = 0; i < actionsInc.Length; i++) {
				//Afegir accio a l'objecte local
				Action action = new Action (actionsInc[i].GetComponent<Text> ().text, false);
				game.getFamilyMember(game.getMission(2).getCurrentSelection()).addAction(action);
				//Afegir accio a la BD
				BDControl.Instance.startPostAction(actionsInc [i].GetComponent<Text> ().text, false, game.getMission(2).getCurrentSelection());
			}

			savedC = true;
			toBigEarth ();
		}
	}

	public void finished(int access) {
		if (access == 0) {
			ServerControl.Instance.captureClick ("Mission2Screen", "ExitXat", System.DateTime.Now);
			// Only the chat exit button lowers tiredness. Every call to finished then cancels the
			// server task and lowers motivation by 10.
			ServerControl.Instance.updateTirednessMax ("-1");
		}

		ServerControl.Instance.cancelTask ();
		ServerControl.Instance.updateMotivation ("-10");

		// After a shake, closing only hides the Earth view. Shake checking then restarts through
		// the flags reset at the end of this method.
		if (shaked) {
			//Ocultar tot el panell blau
			blueP.SetActive (false);
			bigEarth.SetActive (false);
			bubble.SetActive (false);
			earthText.text = "";
			earthT.SetActive (false);
			textEntry.SetActive (false);
			sendText.SetActive (false);
			exitEarth.SetActive (false);
			//Indicar que es surt de la Big Earth
			game.getEarth ().setOpened (false);
			game.getEarth ().setClosing (false);
		} else {
			if(Application.internetReachability == NetworkReachability.NotReachable){
				//Si s'ha entrat al modul red view, ocultar planell i continuar amb el shake
				if (game.getEarth ().isOpened ()) {
					//Ocultar tot el panell blau
					blueP.SetActive (false);
					bigEarth.SetActive (false);
					bubble.SetActive (false);
					earthText.text = "";
					earthT.SetActive (false);
					textEntry.SetActive (false);
					sendText.SetActive (false);
					exitEarth.SetActive (false);
					//Indicar que es surt de la Big Earth
					game.getEarth ().setOpened (false);
					game.getEarth ().setClosing (false);
				} else {
					panel.SetActive(false);
					error.SetActive (true);
					Invoke("hidePanel", 3f);
				}
			}else{
				// Reached online and without a shake. Points are granted only after Ok has stored
				// actions: 6.0 when the mission is on time, otherwise 3.6. The score is then
				// recorded and the Score scene loaded.
				if (savedC) {
					BDControl.Instance.startPostBehavior (game.getMission (2).getCurrentSelection ());

					if (game.getMission (2).isOnTime ()) {
						game.getPlayer ().addPoints (6.0f);
					} else {
						game.getPlayer ().addPoints (3.6f);
					}

					ServerControl.Instance.recordPoints ("Mission2Screen", System.DateTime.Now, game.getPlayer ().getPoints (), game.getPlayer ().getPointsToAdd ());

					//Canviar escena
					SceneManager.LoadScene ("Score");
				}
			}
		}
		// Re-enables shake detection and clears the shake mode for every path that does not leave
		// the scene.
		needCheckS = true;
		shaked = false;
	}

	public void toBigEarth(){
		needCheckS = false;

		// This relies on actionsCorr and actionsInc having been filled by ok(), since only the
		// shake path skips this step. For example, 3 positive and 1 negative action gives "Sí",
		// and equal counts, including 0 and 0, give "Mig".
		if (!shaked) {
			//Comprovar greenness del member (dependra dels checkbox triats)
			if (actionsCorr.Length > actionsInc.Length) {
				//El seu comportament es respectuos amb el medi ambient
				game.getFamilyMember (game.getMission (2).getCurrentSelection ()).setRealGreen ("Sí");
			} else if (actionsCorr.Length < actionsInc.Length) {
				//El seu comportament no es respectuos amb el medi ambient
				game.getFamilyMember (game.getMission (2).getCurrentSelection ()).setRealGreen ("No");
			} else {
				game.getFamilyMember (game.getMission (2).getCurrentSelection ()).setRealGreen ("Mig");
			}
		}

		//Mostrar element i panell blaus
		blueP.SetActive(true);
		bigEarth.SetActive (true);

		// A mood of 0, 1 or 2 picks the matching animation trigger. Any other mood leaves the
		// animator unchanged.
		switch (game.getEarth().getMood()) {
		case 0:
			earthAnim.SetTrigger ("SmallH");
			break;
		case 1:
			earthAnim.SetTrigger ("SmallN");
			break;
		case 2:
			earthAnim.SetTrigger ("SmallS");
			break;
		}

		bubble.SetActive (true);
		earthT.SetActive (true);
		// The opening call uses access 1, so no SendText click is logged and the input box is
		// normally empty, which is sent as "NULL".
		updateBubble (1);
	}

	public void updateBubble(int access) {
		if (access == 0) {
			ServerControl.Instance.captureClick ("Mission2Screen", "SendText", System.DateTime.Now);
		}

		userTserver = userText.text;
		if (userTserver.Equals ("")) {
			userTserver = "NULL";
		}

		// When the Earth's restart value is 1, the running server task is cancelled before the new
		// text is sent.
		if (game.getEarth ().getRestart () == 1) {
			ServerControl.Instance.cancelTask ();
		}
		if (shaked) {
			// Shake mode sends mode 0 with no extra info. Otherwise mode 1 sends the list built
			// below: name, relation, and a sentence based on the same count comparison used in
			// toBigEarth.
			ServerControl.Instance.updateEarthText (userTserver, "Mission2Screen", 0, earthText, earthAnim, null, System.DateTime.Now);
		} else {
			ArrayList infoNotGreen = new ArrayList ();

			string desc = "";

			infoNotGreen.Add (game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName ());
			infoNotGreen.Add (game.getFamilyMember (game.getMission(2).getCurrentSelection()).getRelation ());

			if (actionsCorr.Length > actionsInc.Length) {
				desc = "El comportament de " + game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName () + " és força responsable";
			} else if (actionsCorr.Length < actionsInc.Length) {
				desc = "El comportament de " + game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName () + " no és gaire responsable";
			} else {
				desc = "El comportament de " + game.getFamilyMember (game.getMission(2).getCurrentSelection()).getName () + " és bastant equilibrat";
			}

			infoNotGreen.Add (desc);

			//Actualitzar al servidor
			ServerControl.Instance.updateEarthText (userTserver, "Mission2Screen", 1, earthText, earthAnim, infoNotGreen, System.DateTime.Now);
		}

		//Actualitzar la motivacio
		ServerControl.Instance.updateMotivation ("5");

		//Posar la variable userT buida
		userText.text = string.Empty;
	}

	private IEnumerator waitAndClose() {
		yield return new WaitForSeconds (3.5f);

		// Access 1 skips the chat-exit logging but otherwise follows the same exit path as the
		// buttons.
		finished (1);
	}

	/// <summary>
	/// Called by name through Invoke after the 3-second delay set in ok and finished.
	/// </summary>
	public void hidePanel() {
		error.SetActive (false);
	}
}
