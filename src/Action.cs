/*
 * Serializable pair of a sentence and a flag marking whether it is correct, set in the constructor
 * and replaceable through setters.
 */
using UnityEngine;

[System.Serializable]
public class Action {

	private string sentence;
	private bool correct;

	public Action(string sent, bool corr) {
		this.sentence = sent;
		this.correct = corr;
	}

	/////SETTERS/////

	public void setSentence(string sent) {
		this.sentence = sent;
	}

	public void setCorrect(bool c) {
		this.correct = c;
	}

	/////GETTERS/////

	public string getSentence() {
		return this.sentence;
	}

	public bool isCorrect() {
		return this.correct;
	}
}
