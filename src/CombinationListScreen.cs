using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

//Llista de combinacions de la missió 1: el membre seleccionat i les seves combinacions d'estat d'ànim i aparell.
public class CombinationListScreen : MonoBehaviour {

	private Game game;
	private Member member;

	void Awake () {
		game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
		member = game.getFamilyMember(game.getMission(1).getCurrentSelection());

		GameObject.Find("Member image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Avatar/" + member.getImage());
		GameObject.Find("Label member").GetComponent<Text>().text = member.getName();

		//Cada fila (Combination1 a Combination5) té dues imatges amb el seu text: l'estat d'ànim i l'aparell.
		List<Combination> combinations = member.getCombinations();
		for (int i = 0; i < 5; i++) {
			GameObject row = GameObject.Find("Combination" + (i + 1));
			if (i < combinations.Count) {
				Image[] images = row.GetComponentsInChildren<Image>();
				Text[] labels = row.GetComponentsInChildren<Text>();
				images[0].sprite = Resources.Load<Sprite>("Images/Emotions/" + combinations[i].getEmotionIm());
				labels[0].text = combinations[i].getEmotionName();
				images[1].sprite = Resources.Load<Sprite>("Images/Appliances/" + combinations[i].getApplianceIm());
				labels[1].text = combinations[i].getApplianceName();
			} else {
				row.SetActive(false);
			}
		}

		GameObject.Find("Next").GetComponent<Button>().onClick.AddListener(() => { next(); });
		GameObject.Find("Previous").GetComponent<Button>().onClick.AddListener(() => { back(); });
	}

	void Update () {
		for (int i = 0; i < Input.touchCount; i++) {
			if (Input.GetTouch(i).phase == TouchPhase.Began) {
				ServerControl.Instance.captureTouch("CombinationListScreen", Input.GetTouch(i).position[0].ToString(System.Globalization.CultureInfo.InvariantCulture), Input.GetTouch(i).position[1].ToString(System.Globalization.CultureInfo.InvariantCulture), System.DateTime.Now);
			}
		}
	}

	//Amb menys de 5 combinacions se'n pot afegir una altra; amb 5 el membre està acabat.
	private void next () {
		ServerControl.Instance.captureClick("CombinationListScreen", "Next", System.DateTime.Now);
		if (member.getCombinations().Count < 5) {
			SceneManager.LoadScene("Mission1");
		} else {
			SceneManager.LoadScene("SelectPerson");
		}
	}

	private void back () {
		ServerControl.Instance.captureClick("CombinationListScreen", "Previous", System.DateTime.Now);
		SceneManager.LoadScene("SelectPerson");
	}
}
