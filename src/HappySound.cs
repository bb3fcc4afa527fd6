using UnityEngine;

/// <summary>
/// Survives scene loads through DontDestroyOnLoad, so its AudioSource can keep playing during a
/// scene change.
/// </summary>
public class HappySound : MonoBehaviour {

	private static HappySound happy;
	public AudioClip HappyClip;
	public AudioSource HappySource;

	// Use this for initialization
	void Awake () {
		if (happy == null) {
			DontDestroyOnLoad (gameObject);
			happy = this;
		} else if (happy != this) {
			Destroy (gameObject);
		}
	}

	void Start() {
		// The clip is set only once here, so playSound called before Start plays whatever clip the
		// source already had.
		HappySource.clip = HappyClip;
	}

	// Update is called once per frame
	void Update () {
	
	}

	//GETTER//
	public HappySound getHappySound() {
		return happy;
	}

	public void playSound () {
		//Ja tenim el clip, només fer Play
		HappySource.volume = 0.2f;
		HappySource.Play ();
	}

}
