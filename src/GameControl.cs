/*
 * Unity component that keeps a single instance alive across scene loads, owns the Game and a
 * coroutine queue, and stores the Game in a binary file. Awake creates a new Game, swaps in the
 * saved one when the file exists, then replaces its rooms and badges with those built by child
 * components. Saving happens when the application quits, and loading restricts which types may be
 * deserialized through a nested binder.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using AssemblyCSharp;

public class GameControl : MonoBehaviour {

	//Per a que el singleton es mantingui
	private static GameControl control;
	//Guardarem el game aquí
	private Game game;
	//Adherim el qeue per a gestionar les crides a funcions!
	private CoroutineQueue queueServer;

	//FUNCIONS//
	void Awake () {
		if (control == null) {
			DontDestroyOnLoad (gameObject);
			control = this;
		} else if (control != this) {
			Destroy (gameObject);
		}
		//Creem el game i la queue
		this.game = new Game ();
		this.queueServer = new CoroutineQueue (1, StartCoroutine);

		// Load must run before the two setters below, or the loaded Game would replace the rooms
		// and badges they assign.
		Load ();
		this.game.setRooms(gameObject.GetComponentInChildren<RoomCreation>().getRooms());
		this.game.setBadges(gameObject.GetComponentInChildren<BadgeCreation>().getBadges());
	}

	//GETTER//
	public Game getGame() {
		return this.game;
	}

	public CoroutineQueue getCoroutineQ() {
		return this.queueServer;
	}

	//GUARDAR I CARREGAR DATOS//
	public void Save() {
		FileStream file = File.Create (Application.persistentDataPath + "/gameInfo.dat");
		BinaryFormatter bf = new BinaryFormatter ();
		bf.Serialize (file, game);
		file.Close ();
	}

	public void Load() {
		if (File.Exists (Application.persistentDataPath + "/gameInfo.dat")) {
			BinaryFormatter bf = new BinaryFormatter ();
			// The binder is set before Deserialize so each type named in the file is resolved
			// through SaveBinder.
			bf.Binder = new SaveBinder ();
			FileStream file = File.Open(Application.persistentDataPath + "/gameInfo.dat", FileMode.Open);
			Game g = (Game)bf.Deserialize(file);
			file.Close();
			game = g;
		}
	}

	void OnApplicationQuit() {
		Save ();
		Debug.Log ("DATA SAVED ON QUIT");
	}

	//Només deixa carregar els tipus del joc
	private class SaveBinder : SerializationBinder {
		public override Type BindToType(string assemblyName, string typeName) {
			Type t = Type.GetType (typeName + ", " + assemblyName);
			if (t != null && isAllowed (t)) {
				return t;
			}
			throw new SerializationException ("Type not allowed: " + typeName);
		}

		/// <summary>
		/// Arrays and List&lt;T&gt; pass only when their element type passes, checked recursively;
		/// any other type passes when it is declared in Game's assembly or is primitive, string or
		/// DateTime. So List&lt;Room&gt; passes and Dictionary&lt;string,int&gt; is rejected.
		/// </summary>
		private static bool isAllowed(Type t) {
			if (t.IsArray) {
				return isAllowed (t.GetElementType ());
			}
			if (t.IsGenericType) {
				return t.GetGenericTypeDefinition () == typeof(List<>) && isAllowed (t.GetGenericArguments () [0]);
			}
			return t.Assembly == typeof(Game).Assembly || t.IsPrimitive || t == typeof(string) || t == typeof(DateTime);
		}
	}

}
