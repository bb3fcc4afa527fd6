using UnityEngine;

[System.Serializable]
public class Mission4 : Mission {

	//Constructor amb valors diferents (convenis de l'ut)
	public Mission4(string name, string back, string back2, string icon) {
		// Fills only the shared fields; the base constructor supplies the default flags.
		this.missName = name;
		this.back1 = back;
		this.back2= back2;
		this.image = icon;
	}
}
