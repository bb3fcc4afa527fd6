/*
 * Serializable room with a name, a normal and a dark image, a completion flag and a list of
 * appliances that starts empty. Completion is either the stored flag or is worked out per day from
 * the appliances' usage values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Room {

	private string roomName;
	private string image;
	private string darkImage;
	private List<Appliance> appliances; //Potser és millor una llista, per a gestionar el número d'elecs en una habitació de forma dinàmica?
	private bool completed;
	private string id;

	public Room(string name, string im, string darkIm) {
		this.roomName = name;
		this.image = im;
		this.darkImage = darkIm;
		this.appliances = new List<Appliance> ();
		this.completed = false;
	}

	//SETTERS//
	public void setName(string name) {
		this.roomName = name;
	}
	
	public void setImage(string im) {
		this.image = im;
	}

	public void setDarkImage(string im) {
		this.darkImage = im;
	}

	public void addAppliance(Appliance app) {
		this.appliances.Add (app);
	}

	//GETTERS//
	public string getName() {
		return this.roomName;
	}

	public string getImage() {
		return this.image;
	}

	public string getDarkImage() {
		return this.darkImage;
	}

	public List<Appliance> getAppliances() {
		return this.appliances;
	}

	public Appliance getAppliance(int idx) {
		return this.appliances [idx];
	}

	public void setCompleted(bool c) {
		this.completed = c;
	}

	public bool isCompleted () {
		return this.completed;
	}

	public bool isCompleted(int day) {
		// Counts appliances whose usage for the day is above 0 and returns true only when that
		// count equals the number of appliances; three appliances at usage 1, 0 and 2 give a count
		// of 2 and false. A room with no appliances returns true.
		int habExp = 0;
		for (int i = 0; i < appliances.Count; ++i) {
			if (appliances[i].getUsage(day) > 0) {
				habExp = habExp + 1;
			}
		}

		if (habExp == appliances.Count) {
			return true;
		} else {
			return false;
		}
	}



}
