/*
 * Serializable link between an emotion and an appliance, each described by a name and an image
 * string; the constructor takes them in the order emotion name, emotion image, appliance name,
 * appliance image.
 */
using UnityEngine;

[System.Serializable]
public class Combination {
	
	private string emoImage;
	private string appImage;
	private string emoName;
	private string appName;
	
	public Combination(string emoL, string emoI, string appL, string appI) {
		this.emoName = emoL;
		this.emoImage = emoI;
		this.appName = appL;
		this.appImage = appI;
	}

	/////SETTERS/////
	
	public void setEmotionIm(string im) {
		this.emoImage = im;
	}

	public void setEmotionName(string name) {
		this.emoName = name;
	}
	
	public void setApplianceName(string name) {
		this.appName = name;
	}

	public void setApplianceIm(string im) {
		this.appImage = im;
	}
	
	/////GETTERS/////
	
	public string getEmotionIm() {
		return this.emoImage;
	}

	public string getEmotionName() {
		return this.emoName;
	}
	
	/// <summary>
	/// Member.combinationExists matches combinations by this value alone.
	/// </summary>
	public string getApplianceName() {
		return this.appName;
	}

	public string getApplianceIm() {
		return this.appImage;
	}
}
