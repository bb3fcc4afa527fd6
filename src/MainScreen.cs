/*
 * Runs the start screen: Login checks network reachability and either shows the error panel for
 * three seconds or loads the saved game through GameControl. It then opens Dashboard when the
 * loaded game is marked as playing and Introduction otherwise. Logout quits the application, and
 * every new touch is logged through ServerControl.
 */
using UnityEngine;
using UnityEngine.UI;

//Pantalla principal.
public class MainScreen : MonoBehaviour {

    /// <summary>
    /// Static handle set by the first MainScreen to wake. Later instances do not replace it, and
    /// nothing in this class clears it.
    /// </summary>
    private static MainScreen instance1;
    public static MainScreen Instance { get { return instance1; } }

    GameObject error;
    GameControl control;

    void Awake()
    {
        if (instance1 == null) instance1 = this;
        // Needs an object tagged "game" that carries a GameControl, or Awake fails here.
        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();
        //Establim el button del login i el del logout.
        GameObject.Find("Login button").GetComponent<Button>().onClick.AddListener(() => { next(); });
        GameObject.Find("Logout button").GetComponent<Button>().onClick.AddListener(() => { logout(); });
        error = GameObject.Find("Error");
        // Found before it is hidden, because GameObject.Find cannot reach inactive objects.
        error.SetActive(false);
    }

    private void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                ServerControl.Instance.captureTouch("MainScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
            }
        }
    }

    //Indica que el boto del login s'ha presionat: si no hi ha connexió mostra l'error, en cas contrari fa el login.
    private void next() {
        ServerControl.Instance.captureClick("MainScreen", "Login button", System.DateTime.Now);
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showError();
        }
        else
        {
            login();
        }
    }

    //Tanca l'aplicació
    private void logout()
    {
        Application.Quit();
    }

    public void hidePanel()
    {
        error.SetActive(false);
    }

    public void showError()
    {
        error.SetActive(true);
        // Invoke looks up the method by its name string, so renaming hidePanel would quietly leave
        // the error panel showing.
        Invoke("hidePanel", 3f);
    }

    public void login()
    {
        // Load has to run before getGame is read, because the playing flag from the loaded data
        // chooses the next scene.
        control.Load();
        if (control.getGame().getPlaying())
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Dashboard");
        }
        else{
            UnityEngine.SceneManagement.SceneManager.LoadScene("Introduction");
        }
    }
    
}
