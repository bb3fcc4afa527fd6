using UnityEngine;
using System;

[System.Serializable]
public class Player {

	private string avatar;
	private string imageName;
	private int gender; //0 == dona, 1 == home
	private string username;
	private string mail;
	private string id;
	private float points; //S'actualitzaran al reward
	private float pointsToAdd; //Només es guarda l'actualització en concret que es farà i se suma diferit. Per a evitar col·lisions en el moment de suat, del joc.
	private string diffUsage; //Dificultat en saber com usar l'electrodomèstic
	private string whyUsage; //Raons per les que no sap com usar l'electrodomèstic

	/// <summary>
	/// Both totals start at 0.
	/// </summary>
	public Player() {
		this.points = System.Single.Parse ("0");
		this.pointsToAdd = System.Single.Parse ("0");
	}

	/// <summary>
	/// id is the part of mail before the first '@', or the whole string if it has none. A null mail
	/// throws.
	/// </summary>
	public void setUserConf(string mail, int gender) {
		this.mail = mail;
		this.id = mail.Split ('@') [0];
		this.gender = gender;
	}

	public void setAvatarConf(string name, string im, string nameAv) {
		this.username = name;
		this.avatar = im;
		this.imageName = nameAv;
		Debug.Log (imageName);
	}

	/////GETTERS/////

	public string getAvatar() {
		return this.avatar;
	}

	public string getImageName() {
		return this.imageName;
	}

	public int getGender() {
		return this.gender;
	}

	public string getUsername() {
		return this.username;
	}

	public string getMail() {
		return this.mail;
	}

	public string getId() {
		return this.id;
	}

	/// <summary>
	/// Keeps only the latest pending amount, so a second call before it is applied replaces the
	/// first. points stays unchanged here.
	/// </summary>
	public void addPoints(float p) {//Local
		this.pointsToAdd = p;
	}

	public float getPointsToAdd() {//Local
		return this.pointsToAdd;
	}

	public float getPoints() {//Persistent
		return this.points;
	}
	//Per a modificar-ho manualment
	public void setPoints(float p) {
		this.points = p;
	}

	public void setDiffUsage(string u) {
		this.diffUsage = u;
	}

	public void setWhyUsage(string w) {
		this.whyUsage = w;
	}

	public string getDiffUsage() {
		return this.diffUsage;
	}

	public string getWhyUsage() {
		return this.whyUsage;
	}
}
