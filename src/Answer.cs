/*
 * Serializable question with its answer; the constructor sets only the question, so getAnswer
 * returns null until setAnswer is called.
 */
using UnityEngine;

[System.Serializable]
public class Answer {
	
	private string question;
	private string answer;
	
	public Answer(string quest) {
		this.question = quest;
	}

	/////SETTERS/////
	
	public void setAnswer(string ans) {
		this.answer = ans;
	}
	
	/////GETTERS/////
	
	public string getAnswer() {
		return this.answer;
	}

	public void setQuestion(string quest) {
		this.question = quest;
	}
	
	public string getQuestion() {
		return this.question;
	}
}
