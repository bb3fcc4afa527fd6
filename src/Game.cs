/*
 * Serializable root of the saved game state: the player, the Earth, four missions, family members,
 * rooms and badges, plus dates and progress flags. The constructor builds each mission with a
 * name, two background names and an icon, and stamps the start date with an end date eight days
 * later. Missions are looked up by number 1 to 4, while family, rooms and badges are lists reached
 * by index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Game {

	private static Game game;

	private Player player;
	private Earth earth;
	private int currentMission; //0 no n'hi ha cap en procés
	private Mission1 mission1;
	private Mission2 mission2;
	private Mission3 mission3;
	private Mission4 mission4;
	//NO EL PODRA EDITAR MANUALMENT, SERAN FIXES PER A TOTS!!
	private System.DateTime startDate; //Data en que es va començar
	private System.DateTime endDate; //Data que ha d'acabar el joc (a contar d'aquell moment)
	private System.DateTime finishedDate; //Nomès si es completa

	private bool registering; //True si s'han acabat les preguntas inicials
	private bool playing; //Segueix jugant?
	private bool finished; //S'ha acabat el joc, ha sortit del joc
	private List <Member> family;
	private List <Room> rooms;
	private List <Badge> badges;

	public Game() {
		this.player = new Player ();
		this.earth = new Earth ();
		this.currentMission = 0;
		this.mission1 = new Mission1("Psicòleg", "Pink1", "Pink2", "icon1");
		this.mission2 = new Mission2("Detectiu", "Blue1", "Blue2", "icon2");
		this.mission3 = new Mission3("Electricista", "Orange1", "Orange2", "icon3");
		this.mission4 = new Mission4("Periodista", "Violet1", "Violet2", "icon4");
		//DATES//
		startDate = System.DateTime.Now;
		endDate = System.DateTime.Now.AddDays(8);
		//STORED//
		registering = false;
		playing = false;
		finished = false;
		//Family
		this.family = new List<Member>();
		//Room
		this.rooms = new List<Room>();
		//Badges
		this.badges = new List<Badge>();
	}

	/////SETTERS/////

	public void setRegistering(bool r) {
		this.registering = r;
	}

	public bool getRegistering() {
		return this.registering;
	}
	
	public void setPlaying(bool p) {
		this.playing = p;
	}

	public bool getPlaying() {
		return this.playing;
	}

	public void setFinished(bool f) {
		this.finished = f;
	}

	public bool isFinished() {
		return this.finished;
	}
	
	public void setCurrentMission(int mission) {
		this.currentMission = mission;
	}

	public int getCurrentMission() {
		return this.currentMission;
	}

	/// <summary>
	/// Overwrites the fourth entry of family, so at least four members must already be in the list
	/// or the indexer throws ArgumentOutOfRangeException.
	/// </summary>
	public void editUser(string name, string im) {
		this.family [3].setName (name);
		this.family [3].setImage (im);
	}

	public void addUserToFamily(Member user) {
		this.family.Add (user);
	}

	/// <summary>
	/// Appends the three members after any already present, so calling it twice leaves six entries.
	/// </summary>
	public void setFamily(Member memb1, Member memb2, Member memb3) {
		this.family.Add (memb1);
		this.family.Add (memb2);
		this.family.Add (memb3);
	}

	public void clearFamily() {
		family = new List<Member> ();
	}

	/////GETTERS/////

	public Member getFamilyMember(int idx) {
		return family [idx];
	}

	public System.DateTime getStartDate() {
		return this.startDate;
	}

	public System.DateTime getEndDate() {
		return this.endDate;
	}

	/// <summary>
	/// checkTime compares against this stamp, so it must be set first; until then finishedDate
	/// holds DateTime.MinValue.
	/// </summary>
	public void setFinishedDate() {
		this.finishedDate = System.DateTime.Now;
	}

	public System.DateTime getFinishedDate() {
		return this.finishedDate;
	}

	/// <summary>
	/// True when fewer than 48 hours lie between startDate and finishedDate; a start at 10:00 and a
	/// finish two days later at 09:59 gives about 47.98 hours and returns true.
	/// </summary>
	public bool checkTime() {
		if (finishedDate.Subtract (startDate).TotalHours < 48.0f) {
			return true;
		} else return false;
	}
	
	public Player getPlayer() {
		return this.player;
	}
	
	public Earth getEarth() {
		return this.earth;
	}
	
	/// <summary>
	/// Any number outside 1 to 4, including the 0 that currentMission uses, returns null, so
	/// callers must check before use.
	/// </summary>
	public Mission getMission(int miss) {
		switch(miss) {
		case 1:
			return this.mission1;
		case 2:
			return this.mission2;
		case 3:
			return this.mission3;
		case 4:
			return this.mission4;
		default:
			return null;
		}
	}

	public Room getRoomAt(int idx) {
		return this.rooms[idx];
	}

	public List<Room> getRooms () {
		return this.rooms;
	}

	public void addRoom(Room room) { //NO PODRA SER NUMEROSA AMB LA QUE ES VOL FER
		this.rooms.Add (room);
	}

	/// <summary>
	/// Stores the given list itself, so later changes the caller makes to it show up here.
	/// </summary>
	public void setRooms(List<Room> r) {
		this.rooms = r;
	}

	/// <summary>
	/// Removes the sixth room; the list must hold at least six rooms or RemoveAt throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public void deleteExtraRoom() {
		this.rooms.RemoveAt (5);
	}

	public Badge getBadgeAt(int idx) {
		return this.badges[idx];
	}

	public List<Badge> getBadges () {
		return this.badges;
	}

	public void setBadges(List<Badge> b) {
		this.badges = b;
	}

}
