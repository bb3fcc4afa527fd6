/*
 * Mission subclass that adds a part-one flag, a selected kind of day and a completion flag for
 * each kind of day, all starting at false or 0.
 */
using UnityEngine;

[System.Serializable]
public class Mission3 : Mission {
	
	///CARACTERÍSTIQUES PROPIES///
	private bool part1Completed;
	private int dayType; //Labor = 1 o festiu = 2
	private bool day1Completed;
	private bool day2Completed;

	//Constructor amb valors diferents (convenis de l'ut)
	public Mission3(string name, string back, string back2, string icon) {
		this.part1Completed = false;
		this.dayType = 0;
		this.day1Completed = false;
		this.day2Completed = false;
		this.missName = name;
		this.back1 = back;
		this.back2= back2;
		this.image = icon;
	}

	public void setPart1Completed(bool c) {
		part1Completed = c;
	}

	public bool isPart1Completed() {
		return part1Completed;
	}

	public void setDayType(int d) {
		dayType = d;
	}

	public int getDayType(){ 
		return dayType;
	}

	public void setDayCompleted(bool c) {
		// The flag is chosen by dayType, not by an argument: 1 sets the day-one flag and any other
		// value, including the initial 0, sets the day-two flag.
		if (dayType == 1) {
			day1Completed = c;
		} else {
			day2Completed = c;
		}
	}

	public bool getDayCompleted (int day) {
		if (day == 1) {
			return day1Completed;
		} else {
			return day2Completed;
		}
	}
}
