using UnityEngine;

[System.Serializable]
public class Mission1 : Mission {

	///CARACTERÍSTIQUES PROPIES///
	int membersDone; //Quants membres s'han fet
	int combinationsDone; //Quantes combinacions hi ha a la llista

	/// <summary>
	/// Fills only the shared fields; the base constructor supplies the default flags.
	/// </summary>
	public Mission1(string name, string back, string back2, string icon) {
		this.missName = name;
		this.back1 = back;
		this.back2 = back2;
		this.image = icon;
	}
}
