/*
 * Lets the player choose a name and avatar, either on first registration or when editing an
 * existing profile. Awake gathers references and wires the Next and Previous buttons. Start then
 * prefills or preselects depending on whether the game is already being played, and setImage
 * records the chosen avatar. next checks the connection and name, saves the choice and goes to the
 * Dashboard.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



public class AvatarScreen : MonoBehaviour{



	private Image image;

	private string avatarName;

	private InputField input;

	private Game game;

    private GameControl control;

	private Player player;

	private GameObject error;

	private Button backB;

	private PanelControl panel;



	/// <summary>
	/// Runs after Awake, so the fields it uses are already set. An existing player gets their name,
	/// avatar and matching Avatar button preselected, and the back button is hidden.
	/// </summary>
	void Start () 

	{



		if(game.getPlaying())

		{

			input.text = player.getUsername();

			image.sprite = Resources.Load<Sprite>("Images/Avatar/"+player.getAvatar());

			backB.gameObject.SetActive(false);

			string aux = "Avatar"+player.getImageName();

			Debug.Log(aux);

			panel.setSelected(GameObject.Find(aux).GetComponent<Button>());

		}else{

			panel.setSelected(GameObject.Find("Avatar1").GetComponent<Button>());

		}

	}



    void Update()

    {



    for (var i = 0; i < Input.touchCount; ++i) {

                if (Input.GetTouch(i).phase == TouchPhase.Began) {

                    ServerControl.Instance.captureTouch("AvatarScreen",Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture),Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture),System.DateTime.Now);                   

                }

            }        



    }



	void Awake()

	{

		image = GameObject.FindGameObjectWithTag("image").GetComponent<Image>();

	    input = GameObject.FindGameObjectWithTag("name").GetComponent<InputField>();

        control = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>();

        game = control.getGame();

        player = game.getPlayer();

        error = GameObject.Find("Error");

        // The error box starts hidden; next shows it for three seconds at a time.
        hideError();

        GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(()=>{next();}); 

		backB = GameObject.Find("Previous").GetComponent<Button>();

		backB.onClick.AddListener(()=>{back();}); 

		panel = GameObject.Find("Choose avatar").GetComponent<PanelControl>();

	}



	/// <summary>
	/// Stores the chosen sprite and its name; next later strips the first six characters of that
	/// name.
	/// </summary>
	public void setImage(Image im, string imName)

	{

		image.sprite = im.sprite;

		avatarName = imName;

	}



	private void hideError()

	{

		error.SetActive(false);

	}



	public void next()

	{

		ServerControl.Instance.captureClick("AvatarScreen","Next",System.DateTime.Now);

    	if(Application.internetReachability == NetworkReachability.NotReachable)

    	{

        	error.SetActive(true);

    	    error.GetComponentInChildren<Text>().text = "Si us plau, comprova la connexió a Internet.";

			// Invoke finds the method by its name string, so renaming hideError would stop this
			// delayed hide.
			Invoke("hideError", 3.0f);

    	}else{ 

			if(input.text == null || input.text == "")

			{

				error.SetActive(true);

		         error.GetComponentInChildren<Text>().text = "Introdueix el teu nom per continuar!";

				Invoke("hideError", 3.0f);		

			}else{ 

                // avatarName loses its first six characters, so Avatar3 gives 3, the same suffix
                // Start joins back onto Avatar to find the button.
                player.setAvatarConf(input.text,image.sprite.name,avatarName.Substring(6,avatarName.Length - 6));

				// An existing player is edited in place. A new one is added to the family as a
				// Member with -1 and role Usuari, the game is marked as playing, and
				// BDControl.startPostInit runs.
				if(game.getPlaying())

				{

					game.editUser(input.text,image.sprite.name);

					BDControl.Instance.startUpdatePlayer();

                    ServerControl.Instance.recordPoints("AvatarScreen",System.DateTime.Now,player.getPoints(),player.getPointsToAdd());

				}else{

					Member member = new Member(input.text,image.sprite.name,-1,"Usuari");

					game.addUserToFamily(member);

					game.setPlaying(true);	

					BDControl.Instance.startPostInit();

                    ServerControl.Instance.recordPoints("AvatarScreen",System.DateTime.Now,player.getPoints(),player.getPointsToAdd());

				}

                SceneManager.LoadScene("Dashboard");

			}

		}

	}



	public void back()

	{

	ServerControl.Instance.captureClick("AvatarScreen","Previous",System.DateTime.Now);

	SceneManager.LoadScene("Registration");

	}



}
