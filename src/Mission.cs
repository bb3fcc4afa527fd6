/*
 * Serializable base for the missions, holding shared lock, completion, badge and timing flags, the
 * index of the member being handled, two background names, an icon and a name. The constructor
 * starts a mission locked, not completed, without badge and on time, and subclasses fill in the
 * name, backgrounds and icon. Start and end dates are set together by setDate, and the finish date
 * is stamped by setCompleted.
 */
using UnityEngine;

[System.Serializable]
//D'aqui s'heretarà tot
public class Mission {

	//SETTERS PER A TOTS!
	
	///ATRIBUTS EN COMÚ///
	protected bool onTime;
	protected bool unlocked;
	protected bool badge;
	protected bool completed;
	protected int currentSelection; //Quin membre esta ara sent tractat (numèric)
	protected string back1;
	protected string back2;
	protected string image;
	
	protected string missName;

	protected System.DateTime startDate; //Data en que es va començar
	protected System.DateTime endDate; //Data que ha d'acabar (a contar d'aquell moment)
	protected System.DateTime finishedDate; //Nomès si es completa

	public Mission() {
		this.unlocked = false;
		this.completed = false;
		this.badge = false;
		this.onTime = true;
	}

	/// <summary>
	/// Stamps finishedDate on every call, even when c is false, so a later call replaces the
	/// earlier time.
	/// </summary>
	public void setCompleted(bool c) {
		this.completed = c;
		finishedDate = System.DateTime.Now;
	}
	
	public bool isCompleted() {
		return this.completed;
	}
	
	public void setUnlocked(bool u) {
		this.unlocked = u;
	}
	
	public bool isUnlocked() {
		return this.unlocked;
	}
	
	public void setOnTime(bool t) {
		this.onTime = t;
	}
	
	public bool isOnTime() {
		return this.onTime;
	}
	
	public void setBadge(bool b) {
		this.badge = b;
	}
	
	public bool hasBadge() {
		return badge;
	}
	
	public void setCurrentSelection(int sel) {
		this.currentSelection = sel;
	}
	
	public int getCurrentSelection() {
		return this.currentSelection;
	}
	
	public string getImage() {
		return this.image;
	}

	public string getBack() {
		return this.back1;
	}

	public string getBack2() {
		return this.back2;
	}
	
	public void setName(string name) {
		this.missName = name;
	}
	
	public string getName() {
		return this.missName;
	}

	public void setDate() {
		this.startDate = System.DateTime.Now;
		// The end falls two days after the start, so a start on a Monday at 10:00 ends on
		// Wednesday at 10:00.
		this.endDate = System.DateTime.Now.AddDays (2);
	}

	public System.DateTime getStartDate() {
		return this.startDate;
	}
	
	public System.DateTime getEndDate() {
		return this.endDate;
	}

	public System.DateTime getFinishedDate() {
		return this.finishedDate;
	}
}
