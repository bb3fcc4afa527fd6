using UnityEngine;

/// <summary>
/// Survives scene loads through DontDestroyOnLoad, so its AudioSource can keep playing during a
/// scene change.
/// </summary>
public class SadSound : MonoBehaviour {

	private static SadSound sad;
	public AudioClip SadClip;
	public AudioSource SadSource;

	// Use this for initialization
	void Awake () {
		if (sad == null) {
			DontDestroyOnLoad (gameObject);
			sad = this;
		} else if (sad != this) {
			Destroy (gameObject);
		}
	}

	void Start() {
		// The clip is set only once here, so playSound called before Start plays whatever clip the
		// source already had.
		SadSource.clip = SadClip;
	}

	// Update is called once per frame
	void Update () {

	}

	//GETTER//
	public SadSound getSadSound() {
		return sad;
	}

	public void playSound () {
		//Ja tenim el clip, només fer Play
		SadSource.volume = 0.2f;
		SadSource.Play ();
	}
}
