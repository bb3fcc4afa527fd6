using System.Collections;
using System.Collections.Generic;
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

/*Clase que controla toda la selección del miembro de la familia a investigar*/

public class SelectPersonScreen : MonoBehaviour
{
    private Game game; //Instancia del juego actual
	private int currentMission; //Var que indica la misión actual
	private int done; //Entero que indica si ya se ha realizado la misión completa
	private GameObject panelB; //Panel de misión completa
	private GameObject error1; //Panel de error sin red para misión 1
	private GameObject error2; //Panel de error sin red para misión 2
	private GameObject error4; //Panel de error sin red para misión 4
	private GameObject blueP; //Objeto panel azul que sale al convocar a la tierra
	private GameObject bigEarth; //Objeto Prefab que contiene todo lo que sale al convocar a la tierra
	private GameObject bubble; //Objeto bubble
	private GameObject textEntry; //Objeto para entrada de texto
	private GameObject sendText; //Boton para enviar texto del bubble
	private GameObject exitEarth; //Boton para cerrar el Prefab gigante
	private InputField userText; //Componente para leer la entrada de texto por el usuario
	private Text earthText; //Componente texto de la bubble
	private GameObject earthT; //objeto de texto
	private Animator earthAnim; //Componente animator de la tierra grande
	
	private int checkShake = 0; //Var que controla cuanto tiempo preguntar por shake
	private bool needCheckS = true; //Var que controla si hay que buscar el shake
	
	private string userTserver; //Texto enviado por el usuario
	
	private float accelerometerUpdateInterval = 1.0f / 60.0f;//Intervalo para actualizar el accelerometro
	private float lowPassKernelWidthInSeconds = 1.0f;//Ancho del kernel para hacer un low-pass filter, suaviza los cambios bruscos.
	private float shakeDetectionThreshold = 2.0f;//Treshold para decidir si ha habido shake
	private float lowPassFilterFactor;//Factor del low pass filter
	private Vector3 lowPassValue;//Valor low pass
	
	
	/*Primera función que se ejecuta en Unity Monobehaviour, se utiliza para inicializar el lowpass filter y desactivar shakes anteriores*/
	void Start()
	{
		//Se inicializa el filtro
	   lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
	   // Squared once here because Update compares it against sqrMagnitude, so 2.0 becomes 4.0.
	   // Start runs only once, so the squaring is never repeated.
	   shakeDetectionThreshold *= shakeDetectionThreshold;
	   lowPassValue = Input.acceleration;
	   needCheckS = true;
	   // Update only samples the accelerometer once this counter passes 40, so starting at 35
	   // skips the first 5 frames after the scene loads.
	   checkShake = 35;
	   
	   //Se reinicia el estado de la Earth
	   game.getEarth().setOpened(false);
	   game.getEarth().setClosing(false);
	   game.getEarth().setClose(false);
	   
	}
	
	/*Función que se llama al entrar en la escena, es decir que inicializa toda la escena*/
	void Awake()
    {
		//Obtenemos la instancia del juego
		this.game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
	   	//Obtenemos la misión actual
		this.currentMission = this.game.getCurrentMission();
		
		//Seteamos el fondo según la misión
		gameObject.GetComponent<Image>().sprite=Resources.Load<Sprite>("Images/Backgrounds/"+this.game.getMission(this.currentMission).getBack());
		
		//Buscamos los botones del usuario y de los miembros de la familia
		Button userb = GameObject.Find("User button").GetComponent<Button>();
		Button memb1b = GameObject.Find("Member1 button").GetComponent<Button>();
		Button memb2b = GameObject.Find("Member2 button").GetComponent<Button>();
		Button memb3b = GameObject.Find("Member3 button").GetComponent<Button>();
		
		//Seteamos la funcionalidad de los botones
		memb1b.onClick.AddListener(() => { this.goToMember(0); });
		memb2b.onClick.AddListener(() => { this.goToMember(1); });
		memb3b.onClick.AddListener(() => { this.goToMember(2); });
		userb.onClick.AddListener(() => { this.goToMember(3); });
	   
		//Inicializamos los botones
		this.initButton(memb1b, 0);
		this.initButton(memb2b, 1);
		this.initButton(memb3b, 2);
		this.initButton(userb, 3);
		
		//Asignamos la función de la flechita para volver atrás
		GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { this.back(); });
		
		//Seteamos las imágenes y los textos en pantalla de la zona central de la familia
		Image mImage = GameObject.Find("Mission image").GetComponent<Image>();
		mImage.sprite=Resources.Load<Sprite>("Images/Missions/"+this.game.getMission(this.game.getCurrentMission()).getImage()); 
		Text mLabel = GameObject.Find("Mission label").GetComponent<Text>();
		Text mTitle = GameObject.Find("Title").GetComponent<Text>();
		
		mTitle.text = "Bogeria Energètica - Missió "+this.game.getMission(this.game.getCurrentMission()).getName();
		
		//Inicializamos el contador de misiones realizadas
		this.done = 0;
		
		//Obtenemos los paneles
		this.panelB = GameObject.Find("Info badge");
		this.panelB.SetActive(false);
		this.error1 = GameObject.Find("Error1");
		this.error2 = GameObject.Find("Error2");
		this.error4 = GameObject.Find("Error4");
		this.error1.SetActive(false);
		this.error2.SetActive(false);
		this.error4.SetActive(false);
		
		//Obtenemos el panel azul y todo el prefab de la tierra
		this.blueP = GameObject.Find("BluePanel");
		this.blueP.SetActive(false);
		this.earthAnim = GameObject.Find("EarthBig").GetComponent<Animator>();
		// GameObject.Find only returns active objects, so each lookup must come before that object
		// is deactivated. Keep this order.
		this.bigEarth = GameObject.Find("EarthBig");
		this.bigEarth.SetActive(false);
		this.bubble = GameObject.Find("BubbleE");
		this.bubble.SetActive(false);
		this.earthText = GameObject.Find("EarthText").GetComponent<Text>();
		this.earthT = GameObject.Find("EarthText");
		this.earthT.SetActive(false);
		this.textEntry = GameObject.Find("UserT");
		this.userText = GameObject.Find("UserT").GetComponent<InputField>();
		this.textEntry.SetActive(false);
		GameObject.Find("SendText").GetComponent<Button>().onClick.AddListener(() => { this.updateBubble(0); });
		this.sendText = GameObject.Find("SendText");
		this.sendText.SetActive(false);
		GameObject.Find("ExitXat").GetComponent<Button>().onClick.AddListener(() => { this.closeBigEarth(0); });
		this.exitEarth = GameObject.Find("ExitXat");
		this.exitEarth.SetActive(false); 
	   	
		//En función de la misión actual se setean los colores, comprobando que se ha completado la otra parte, etc.
		switch(this.currentMission){
			// Only missions 1, 2 and 4 are handled. For any other mission nothing is coloured or
			// checked, done stays 0, and goToMember only logs the click.
			case 1:
				GameObject.Find("Previous").GetComponent<Image>().color = new Color32(253, 181, 220, 255);
					
				userb.GetComponent<Image>().color = new Color32(253, 181, 220, 255);
				memb1b.GetComponent<Image>().color = new Color32(253, 181, 220, 255);
				memb2b.GetComponent<Image>().color = new Color32(253, 181, 220, 255);
				memb3b.GetComponent<Image>().color = new Color32(253, 181, 220, 255);
				gameObject.GetComponent<Image>().color = new Color32(170, 76, 125, 255);
				mLabel.text="Selecciona el membre de la família a qui vols analitzar";
				// Mission 1 counts a member as finished only with exactly 5 combinations. Missions
				// 2 and 4 need just one entry.
				if(this.game.getFamilyMember(0).getCombinations().Count == 5){
					this.showCompleted(memb1b);
				}
				if(this.game.getFamilyMember(1).getCombinations().Count == 5){
					this.showCompleted(memb2b);
				}
				if(this.game.getFamilyMember(2).getCombinations().Count == 5){
					this.showCompleted(memb3b);
				}
				if(this.game.getFamilyMember(3).getCombinations().Count == 5){
					this.showCompleted(userb);
				}
				this.checkDone();
				break;
			case 2:
				GameObject.Find("Previous").GetComponent<Image>().color = new Color32(116, 215, 255, 255);
			
				userb.GetComponent<Image>().color = new Color32(116, 215, 255, 255);
				memb1b.GetComponent<Image>().color = new Color32(116, 215, 255, 255);
				memb2b.GetComponent<Image>().color = new Color32(116, 215, 255, 255);
				memb3b.GetComponent<Image>().color = new Color32(116, 215, 255, 255);
				gameObject.GetComponent<Image>().color = new Color32(76, 146, 170, 255);
				mLabel.text="Selecciona el membre de la família a qui has investigat";
				if(this.game.getFamilyMember(0).getActions().Count > 0){
					this.showCompleted(memb1b);
				}
				if(this.game.getFamilyMember(1).getActions().Count > 0){
					this.showCompleted(memb2b);
				}
				if(this.game.getFamilyMember(2).getActions().Count > 0){
					this.showCompleted(memb3b);
				}
				if(this.game.getFamilyMember(3).getActions().Count > 0){
					this.showCompleted(userb);
				}
				this.checkDone();
				break;
			case 4:
				GameObject.Find("Previous").GetComponent<Image>().color = new Color32(224, 115, 255, 255);

				userb.GetComponent<Image>().color = new Color32(224, 115, 255, 255);
				memb1b.GetComponent<Image>().color = new Color32(224, 115, 255, 255);
				memb2b.GetComponent<Image>().color = new Color32(224, 115, 255, 255);
				memb3b.GetComponent<Image>().color = new Color32(224, 115, 255, 255);
				gameObject.GetComponent<Image>().color = new Color32(130, 76, 170, 255);
				mLabel.text="Selecciona el membre de la família a qui vols entrevistar";
				if(this.game.getFamilyMember(0).getAnswers().Count > 0){
					this.showCompleted(memb1b);
				}
				if(this.game.getFamilyMember(1).getAnswers().Count > 0){
					this.showCompleted(memb2b);
				}
				if(this.game.getFamilyMember(2).getAnswers().Count > 0){
					this.showCompleted(memb3b);
				}
				if(this.game.getFamilyMember(3).getAnswers().Count > 0){
					this.showCompleted(userb);
				}
				this.checkDone();
				break;
		}
	}
	
	/*Función de ciclo de actualización de la clase, siempre checkeando el input tactil y el shake*/
	void Update ()
    {
		//Mientras hayan touch los guardamos
		 for (int i = 0; i < Input.touchCount; ++i) {
			if (Input.GetTouch(i).phase == TouchPhase.Began) {
				// Only the Began phase is logged, so each touch is recorded once.
				ServerControl.Instance.captureTouch("SelectPersonScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
			}
		}
		
		if(this.needCheckS){
			this.checkShake ++;
			// After a detected shake the counter is reset to 0. Once the Earth closes, 41 more
			// frames must pass before another shake can be detected.
			if(this.checkShake > 40){ //Prevención de errores
				if(!this.game.getEarth().isOpened() && !this.game.getEarth().isClosing()){
					Vector3 acceleration = Input.acceleration;
					// A factor of about 0.0167 moves the filtered value 1/60 of the way toward
					// each new sample. The difference left over is the sudden movement that counts
					// as a shake.
					this.lowPassValue = Vector3.Lerp(this.lowPassValue, acceleration, this.lowPassFilterFactor);
					Vector3 deltaAcceleration = acceleration - this.lowPassValue;
				
					if(deltaAcceleration.sqrMagnitude >= this.shakeDetectionThreshold){
						this.checkShake = 0;
						ServerControl.Instance.captureShake("SelectPersonScreen", System.DateTime.Now);
						this.toBigEarth();
					}
				}
			}
		}else{//Si la Earth esta abierta se muestra el input de texto
			// Runs every frame while the Earth is open, which shows the text controls once the
			// open state becomes true.
			if(this.game.getEarth().isOpened() && !this.game.getEarth().isClosing()){
				this.textEntry.SetActive(true);
				this.sendText.SetActive(true);
				this.exitEarth.SetActive(true);
			}
		}
		
		// The close flag is consumed once. Closing is set to true so shake detection and the else
		// branch stop during the 3.5 second wait before closeBigEarth runs.
		if(this.game.getEarth().getClose()){//Si se ha pasado mucho tiempo sin interaccion el Earth se cierra
			this.game.getEarth().setClose(false);
			this.game.getEarth().setClosing(true);
			this.textEntry.SetActive(false);
			this.sendText.SetActive(false);
			this.exitEarth.SetActive(false);
			StartCoroutine(this.waitAndClose());
		}
	}
	
	/*Funcion para inicializar un botó del menu de personas de la misión*/
	private void initButton(Button b, int m){
		b.gameObject.GetComponentsInChildren<Image>()[1].sprite=Resources.Load<Sprite>("Images/Avatar/"+this.game.getFamilyMember(m).getImage());
		b.GetComponentInChildren<Text>().text = this.game.getFamilyMember(m).getName();
		b.gameObject.GetComponentsInChildren<Image>()[2].enabled = false;
	}
	
	/*Función para mostrar el check cuando se ha realizado proceso*/
	private void showCompleted(Button b){
		// GetComponentsInChildren includes the button's own Image at index 0. Index 2 is the check
		// mark, so this depends on the order of the child images.
		b.gameObject.GetComponentsInChildren<Image>()[2].enabled = true;  
		// A completed member's button stops responding to clicks.
		b.enabled = false;
		// checkDone treats exactly 4 as every member finished. The counter is reset in Awake
		// before the switch, and all showCompleted calls must run before checkDone.
		this.done ++;
	}
	
	/*Función Check misión completa*/
	private void checkDone(){
		if(this.done == 4){
			// The mission is marked completed even when late. The badge and its panel are given
			// only when it is on time.
			this.game.getMission(this.currentMission).setCompleted(true);
			if(this.game.getMission(this.currentMission).isOnTime()){
				this.game.getMission(this.currentMission).setBadge(true);
				this.panelB.SetActive(true);
				this.panelB.GetComponent<Image>().sprite=Resources.Load<Sprite>("Images/Backgrounds/"+this.game.getMission(this.currentMission).getBack2());
				// Badge index is mission number minus 1, so mission 4 uses badge 3.
				GameObject.Find("Icon").GetComponent<Image>().sprite=Resources.Load<Sprite>("Images/Badges/"+this.game.getBadgeAt(this.currentMission - 1).getImage());
				GameObject.Find("Label").GetComponent<Text>().text = this.game.getBadgeAt(this.currentMission - 1).getName();
			}
		}
	}
	
	/*Función que controla la navegación al miembro clickado*/
	private void goToMember(int idMemb){
		switch (idMemb){
			case 0:
				ServerControl.Instance.captureClick("SelectPersonScreen", "Member1 button", System.DateTime.Now);
				break;
			case 1:
				ServerControl.Instance.captureClick("SelectPersonScreen", "Member2 button", System.DateTime.Now);
				break;
			case 2:
				ServerControl.Instance.captureClick("SelectPersonScreen", "Member3 button", System.DateTime.Now);
				break;
			case 3:
				ServerControl.Instance.captureClick("SelectPersonScreen", "User button", System.DateTime.Now);
				break;
		}
		
		switch(this.currentMission){
			case 1:
				//Antes de navegar guardamos el miembro seleccionado
				this.game.getMission(1).setCurrentSelection(idMemb);
				SceneManager.LoadScene("CombinationList");
				break;
			case 2:
				//Antes de navegar guardamos el miembro seleccionado
				this.game.getMission(2).setCurrentSelection(idMemb);
				SceneManager.LoadScene("Mission2");
				break;
			case 4:
				//Antes de navegar guardamos el miembro seleccionado
				this.game.getMission(4).setCurrentSelection(idMemb);
				SceneManager.LoadScene("Mission4");
				break;
		}
	}
	
	/*Función para volver al menú principal de la misión*/
	public void back(){
		ServerControl.Instance.captureClick("SelectPersonScreen", "Previous", System.DateTime.Now);
		// A completed mission must be saved before leaving. Without network the player stays on
		// this screen and nothing is saved.
		if(this.done == 4){//Se ha completado la misión
			//Comprobamos que hay red
			if(Application.internetReachability == NetworkReachability.NotReachable){
				switch(this.currentMission){
					case 1:
						this.error1.SetActive(true);
						break;
					case 2:
						this.error2.SetActive(true);
						break;
					case 4:
						this.error4.SetActive(true);
						break;
				}
	    		// hidePanel is invoked by name, so renaming that method silently stops the panel
	    		// from hiding.
	    		Invoke ("hidePanel", 3f);
			}else{
				//Se salva el progreso en el motor de base de datos
				BDControl.Instance.startUpdateMission(this.currentMission);
				//Volvemos al dashboard
				SceneManager.LoadScene("Dashboard");
			}
		}else{
			SceneManager.LoadScene("Dashboard");
		}
	}
	
	/*Función oculta panel error*/
	public void hidePanel(){
		switch(this.currentMission){
			case 1:
				this.error1.SetActive(false);
				break;
			case 2:
				this.error2.SetActive(false);
				break;
			case 4:
				this.error4.SetActive(false);
				break;
		}
	}
	
	/*Función que controla el trigger del shake*/
	public void toBigEarth(){
		// Stops shake detection while the Earth is shown. closeBigEarth turns it back on.
		this.needCheckS = false;
		//Se muestra todo el prefab de la tierra
		this.blueP.SetActive(true);
		this.bigEarth.SetActive(true);
		//Según el humor de la tierra se muestra la animación de la tierra
		switch(this.game.getEarth().getMood()){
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
		this.bubble.SetActive(true);
		this.earthT.SetActive(true);
		
		//Se actualiza la bubble de la tierra
		this.updateBubble(1);
	}
	
	/*Función que cierra el prefab gigante de la Earth*/
	public void closeBigEarth(int access){
		//Si se clicka manualmente se muestra en el server control, pero no cuando el Earth se cierra por tiempo
		if (access == 0){
			ServerControl.Instance.captureClick("SelectPersonScreen", "ExitXat", System.DateTime.Now);
			ServerControl.Instance.updateTirednessMax("-1");
		}
		ServerControl.Instance.cancelTask(); 
		ServerControl.Instance.updateMotivation("-10");
		this.blueP.SetActive(false);
		this.bigEarth.SetActive(false);
		this.bubble.SetActive(false);
		this.earthText.text = "";
		this.earthT.SetActive(false);
		this.textEntry.SetActive(false);
		this.sendText.SetActive(false);
		this.exitEarth.SetActive(false);
		// Clearing both flags lets Update start looking for shakes again.
		this.game.getEarth().setOpened(false);
		this.game.getEarth().setClosing(false);
		this.needCheckS = true;
	}
	
	/*Función para actualizar la bubble de la earth según el texto que ha mandado el usuario*/
	public void updateBubble(int access){
		if (access == 0){
			ServerControl.Instance.captureClick("SelectPersonScreen", "SendText", System.DateTime.Now);
		}
		this.userTserver = this.userText.text;
		// An empty message is sent as "NULL".
		if(this.userTserver.Equals("")){
			this.userTserver = "NULL";
		}
		if(this.game.getEarth().getRestart() == 1){
			ServerControl.Instance.cancelTask();
		}
		ServerControl.Instance.updateEarthText(this.userTserver, "SelectPersonScreen", 0, this.earthText, this.earthAnim, null, System.DateTime.Now);
		ServerControl.Instance.updateMotivation("5");
		// Clearing the field here keeps the next send from repeating this text.
		this.userText.text =  string.Empty;
	}
	
	/*Coroutine necesaria para simular espera*/
	IEnumerator waitAndClose()
    {
		yield return new WaitForSeconds(3.5f);
		this.closeBigEarth(1);
    }
	
}
