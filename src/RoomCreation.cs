using UnityEngine;
using System.Collections.Generic;

//Crea les habitacions de la casa (sense aparells: els afegeix el jugador a la missió 3).
public class RoomCreation : MonoBehaviour {

	public List<Room> getRooms() {
		List<Room> rooms = new List<Room> ();
		rooms.Add (new Room ("Cuina", "Cuina", "CuinaFosc"));
		rooms.Add (new Room ("Menjador", "Menjador", "MenjadorFosc"));
		rooms.Add (new Room ("Sala d'estar", "Sala", "SalaFosc"));
		rooms.Add (new Room ("Habitació", "Habitacio", "HabitacioFosc"));
		rooms.Add (new Room ("Bany", "Bany", "BanyFosc"));
		return rooms;
	}
}
