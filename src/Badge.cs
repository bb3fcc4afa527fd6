/*
 * Serializable badge holding a name and an image string, both given to the constructor and
 * replaceable through setters.
 */
using UnityEngine;

[System.Serializable]
public class Badge {

	private string bName;
	private string image;

	public Badge(string name, string im) {
		this.bName = name;
		this.image = im;
	}

	/////SETTERS/////
	
	public void setName(string name) {
		this.bName = name;
	}

	public void setImage(string im) {
		this.image = im;
	}

	/////GETTERS/////

	public string getName() {
		return this.bName;
	}

	public string getImage() {
		return this.image;
	}

}
