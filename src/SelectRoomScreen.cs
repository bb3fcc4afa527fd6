using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//Pantalla de selecció de l'habitació (missió 3, primera part): un botó per habitació.
public class SelectRoomScreen : MonoBehaviour {

	private Game game;
	private GameObject error;
	private int done; //Habitacions ja completades

	void Awake () {
		game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
		done = 0;
		//Els botons es diuen "Room1 button" ... "Room5 button", en l'ordre de les habitacions
		for (int i = 0; i < game.getRooms().Count; i++) {
			// The copy gives each listener its own index; capturing i would give every button the
			// index from the end of the loop.
			int idx = i;
			Button b = GameObject.Find("Room" + (i + 1) + " button").GetComponent<Button>();
			b.onClick.AddListener(() => { goToRoom(idx); });
			initButton(b, i);
		}
		GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(() => { next(); });
		GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
		error = GameObject.Find("Error");
		error.SetActive(false);
	}

	void Update () {
		for (int i = 0; i < Input.touchCount; i++) {
			if (Input.GetTouch(i).phase == TouchPhase.Began) {
				ServerControl.Instance.captureTouch("SelectRoomScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
			}
		}
	}

	//La imatge 1 del botó és la de l'habitació i la 2 el check de completada
	private void initButton (Button b, int r) {
		// Index 0 is the button's own Image, since GetComponentsInChildren includes the object
		// itself.
		b.gameObject.GetComponentsInChildren<Image>()[1].sprite = Resources.Load<Sprite>("Images/Rooms/" + game.getRoomAt(r).getImage());
		b.GetComponentInChildren<Text>().text = game.getRoomAt(r).getName();
		b.gameObject.GetComponentsInChildren<Image>()[2].enabled = game.getRoomAt(r).isCompleted();
		if (game.getRoomAt(r).isCompleted()) {
			//Una habitació completada no es pot tornar a seleccionar
			b.enabled = false;
			// done is counted only in Awake, so a room completed afterwards is not counted until
			// the scene loads again.
			done++;
		}
	}

	private void goToRoom (int idx) {
		ServerControl.Instance.captureClick("SelectRoomScreen", "Room" + (idx + 1) + " button", System.DateTime.Now);
		// The selection stored is the room's index in getRooms, and Mission3 reads it from here.
		game.getMission(3).setCurrentSelection(idx);
		SceneManager.LoadScene("Mission3");
	}

	private void next () {
		ServerControl.Instance.captureClick("SelectRoomScreen", "Next", System.DateTime.Now);
		// Next moves on only when every room is completed; otherwise it shows the message for 3
		// seconds.
		if (done == game.getRooms().Count) {
			((Mission3)game.getMission(3)).setPart1Completed(true);
			SceneManager.LoadScene("SelectDay");
		} else {
			error.SetActive(true);
			error.GetComponentInChildren<Text>().text = "Has d'indicar els aparells de totes les habitacions!";
			// This is invoked by name, so renaming hideError breaks it silently.
			Invoke("hideError", 3f);
		}
	}

	private void back () {
		ServerControl.Instance.captureClick("SelectRoomScreen", "Previous", System.DateTime.Now);
		SceneManager.LoadScene("Dashboard");
	}

	private void hideError () {
		error.SetActive(false);
	}
}
