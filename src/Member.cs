/*
 * Serializable family member with a name, image, relation and integer value, three free-text green
 * fields, and lists of combinations, actions and answers. The constructor creates all three lists
 * empty, so the add methods work at once, and the getters return the lists themselves, so a caller
 * who changes one changes the member.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Member {

	private string image;
	private string membName;
	private string relation;
	private int value;
	private string green;
	private string realGreen;
	private string whyGreen;
	private List<Combination> combinations;
	private List<Action> actions;
	private List<Answer> answers;

	public Member(string name, string im, int val, string rel) {
		this.membName = name;
		this.image = im;
		this.value = val;
		this.relation = rel;
		this.combinations = new List<Combination> ();
		this.actions = new List<Action> ();
		this.answers = new List<Answer> ();
	}

	/////SETTERS/////

	public void setImage(string sprite) {
		this.image = sprite;
	}

	public void setName(string name) {
		this.membName = name;
	}

	public void setRelation(string rel) {
		this.relation = rel;
	}

	public void setValue(int val) {
		this.value = val;
	}

	/////GETTERS/////

	public string getImage() {
		return this.image;
	}

	public string getName() {
		return this.membName;
	}

	public string getRelation() {
		return this.relation;
	}

	public int getValue() {
		return this.value;
	}

	//COMBINACIONS//

	public void addCombination(Combination comb) {
		this.combinations.Add (comb);
	}

	public List<Combination> getCombinations() {
		return this.combinations;
	}

	/// <summary>
	/// Compares appliance names only and ignores the emotion, so a combination with the same
	/// appliance and a different emotion counts as existing; an empty list returns false.
	/// </summary>
	public bool combinationExists(Combination comb) {
		for (int i = 0; i < combinations.Count; ++i) {
			if (combinations[i].getApplianceName() == comb.getApplianceName()) {
				return true;
			}
		}
		return false;
	}

	//ACCIONS//

	public void addAction(Action act) {
		this.actions.Add (act);
	}

	public List<Action> getActions() {
		return this.actions;
	}

	//RESPOSTES//

	public void addAnswer(Answer ans) {
		this.answers.Add (ans);
	}

	public List<Answer> getAnswers() {
		return this.answers;
	}

	//GREEN//

	public void setGreen(string g) {
		this.green = g;
	}

	public void setRealGreen(string r) {
		this.realGreen = r;
	}

	public void setWhyGreen(string w) {
		this.whyGreen = w;
	}

	public string getGreen() {
		return this.green;
	}

	public string getRealGreen() {
		return this.realGreen;
	}

	public string getWhyGreen() {
		return this.whyGreen;
	}
}
