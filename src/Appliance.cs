/*
 * Serializable appliance record holding a name, image, id and two usage levels, one per kind of
 * day; both levels start at 0 and are read and written through a day number where 1 selects the
 * working-day value.
 */
using UnityEngine;

[System.Serializable]
public class Appliance {

	private string appName;
	private string image;
	private int usageLabor; //0 = sense informació, 1 = informat poc ús, 2 = informat molt ús
	private int usageWeekend;

	private string id;

	public Appliance (string name, string image, string id) {
		this.id = id;
		this.appName = name;
		this.image = image;
		this.usageLabor = 0;
		this.usageWeekend = 0;
	}

	//SETTERS//
	public void setName(string name) {
		this.appName = name;
	}

	public void setImage(string im) {
		this.image = im;
	}

	public void setId(string id) {
		this.id = id;
	}

	public void setUsage(int day, int use) {
		// Any day other than 1 or 2 leaves both usage values unchanged.
		if (day == 1) {
			this.usageLabor = use;
		} else if (day == 2) {
			this.usageWeekend = use;
		}
	}
	

	//GETTERS//
	public string getName() {
		return this.appName;
	}

	public string getImage() {
		return this.image;
	}

	public string getId() {
		return id;
	}

	public int getUsage(int day) {
		// Unlike setUsage, any day other than 1 reads the weekend value, so getUsage(0) returns
		// usageWeekend.
		if (day == 1) {
			return this.usageLabor;
		} else {
			return this.usageWeekend;
		}
	}
}
