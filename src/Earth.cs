/*
 * Serializable state of the Earth character: mood and emotion codes, need and closing flags, a
 * motivation value and a restart counter. The constructor starts mood and emotion at 1, motivation
 * at 50, restart at 0 and need, endNeed and close at false, while closing and opened keep the bool
 * default of false. Motivation can be set outright or shifted by a delta given as text.
 */
using UnityEngine;
using System;
using System.Globalization;

[System.Serializable]
public class Earth {

	private int mood; // 0 = contenta, 1 = neutral, 2 = trista
	private int emotion;
	private bool need; // Informat sobre és necessari i no, actualment
	private bool endNeed;	// Si era necessari o no
	private bool close;
	private bool closing;
	private bool opened;
	private float uMotivation; //Necessitat no implica tenir motivació
	private int restart;


	public Earth() {
		this.mood = 1;
		this.emotion = 1;
		this.need = false;
		this.endNeed = false;
		this.close = false;
		this.uMotivation = 50.0f;
		this.restart = 0;
	}
	//SETTERS//

	public void setRestart(int res) {
		this.restart = res;
	}

	public int getRestart() {
		return this.restart;
	}

	public int getMood() {
		return this.mood;
	}

	public int getEmotion() {
		return this.emotion;
	}

	public bool getNeed() {
		return this.need;
	}

	public bool getEndNeed() {
		return this.endNeed;
	}

	public bool getClose() {
		return this.close;
	}

	public bool isClosing() {
		return closing;
	}

	public void setClosing(bool closing) {
		this.closing = closing;
	}

	public bool isOpened() {
		return opened;
	}

	public void setOpened(bool opened) {
		this.opened = opened;
	}

	public float getUMotivation() {
		return this.uMotivation;
	}

	public void setMood(int nMood) {
		this.mood = nMood;
	}

	public void setEmotion(int nEmotion) {
		this.emotion = nEmotion;
	}

	public void setNeed(bool nNeed) {
		this.need = nNeed;
	}

	public void setEndNeed(bool nNeed) {
		this.endNeed = nNeed;
	}

	public void setClose(bool nClose) {
		this.close = nClose;
	}

	public void setUMotivation(float nUMotivation) {
		this.uMotivation = nUMotivation;
	}

	/// <summary>
	/// The delta is parsed with the invariant culture, so "2.5" adds 2.5 whatever the device
	/// locale, and "-10" takes 50 down to 40. Text that is not a number makes float.Parse throw
	/// FormatException before the value changes.
	/// </summary>
	public void updateUMotivation(string change) {
		this.uMotivation += float.Parse(change, System.Globalization.CultureInfo.InvariantCulture);
	}
}
