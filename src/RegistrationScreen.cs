/*
 * Collects a mail address, a gender and three family members from scene widgets found by name in
 * Awake. On Next it checks them, stores the family in the shared Game and passes the mail to
 * BDControl.Instance.startCheckMail. Every click and touch is first reported to ServerControl.
 * Messages appear in the Error panel, which hides again three seconds later; the public instance
 * and show methods let code outside this screen raise them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//Pantalla de registre: el correu, el gènere i tres membres de la família.
public class RegistrationScreen : MonoBehaviour {

	/// <summary>
	/// Set on each Awake, so it refers to the screen that woke most recently; nothing here clears
	/// it again.
	/// </summary>
	private static RegistrationScreen instance2;
	public static RegistrationScreen Instance { get { return instance2; } }

	//L'índex de la relació és el valor del membre (2 i 3 són fills)
	private static readonly string[] relations = { "Pare", "Mare", "Germà", "Germana", "Avi", "Àvia" };

	private Game game;
	private GameObject error;
	private InputField mail;
	private Toggle girl, boy;
	private InputField[] names;
	private Dropdown[] relationsD;

	void Awake () {
		instance2 = this;
		game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
		mail = GameObject.Find("Mail").GetComponent<InputField>();
		girl = GameObject.Find("Girl").GetComponent<Toggle>();
		boy = GameObject.Find("Boy").GetComponent<Toggle>();
		names = new InputField[3];
		relationsD = new Dropdown[3];
		for (int i = 0; i < 3; i++) {
			names[i] = GameObject.Find("Name" + (i + 1)).GetComponent<InputField>();
			relationsD[i] = GameObject.Find("Relation" + (i + 1)).GetComponent<Dropdown>();
		}
		GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(() => { next(); });
		GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
		error = GameObject.Find("Error");
		// Looked up before it is hidden, because GameObject.Find does not return inactive objects.
		error.SetActive(false);
	}

	void Update () {
		for (int i = 0; i < Input.touchCount; i++) {
			if (Input.GetTouch(i).phase == TouchPhase.Began) {
				ServerControl.Instance.captureTouch("RegistrationScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
			}
		}
	}

	private void next () {
		ServerControl.Instance.captureClick("RegistrationScreen", "Next", System.DateTime.Now);
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			showError();
		} else if (mail.text == "" || (!girl.isOn && !boy.isOn) || names[0].text == "" || names[1].text == "" || names[2].text == "") {
			showMessage("Omple tots els camps per continuar!");
		} else {
			Member[] family = new Member[3];
			for (int i = 0; i < 3; i++) {
				// The dropdown's index picks the relation text, so each dropdown must offer at
				// most these six options in this order; an index of 6 or more would throw here.
				string relation = relations[relationsD[i].value];
				family[i] = new Member(names[i].text, relation, relationsD[i].value, relation);
			}
			game.clearFamily();
			game.setFamily(family[0], family[1], family[2]);
			game.setRegistering(true);
			// Gender goes as 0 when Girl is on and as 1 otherwise; if both toggles are on, 0 is
			// sent.
			BDControl.Instance.startCheckMail(mail.text, girl.isOn ? 0 : 1);
		}
	}

	private void back () {
		ServerControl.Instance.captureClick("RegistrationScreen", "Previous", System.DateTime.Now);
		SceneManager.LoadScene("Introduction");
	}

	public void showError () {
		showMessage("Si us plau, comprova la connexió a Internet.");
	}

	public void showWrongMail () {
		showMessage("Aquest correu no és vàlid o ja està registrat!");
	}

	private void showMessage (string message) {
		error.SetActive(true);
		error.GetComponentInChildren<Text>().text = message;
		// Invoke finds hideError by its name, so renaming that method stops the panel from hiding.
		Invoke("hideError", 3f);
	}

	private void hideError () {
		error.SetActive(false);
	}
}
