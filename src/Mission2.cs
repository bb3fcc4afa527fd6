using UnityEngine;

[System.Serializable]
public class Mission2 : Mission {

	
	///CARACTERÍSTIQUES PROPIES///
	int membersDone; //Quants membres s'han fet

	/// <summary>
	/// Fills only the shared fields; the base constructor supplies the default flags.
	/// </summary>
	public Mission2(string name, string back, string back2, string icon) {
		this.missName = name;
		this.back1 = back;
		this.back2 = back2;
		this.image = icon;
	}
}
