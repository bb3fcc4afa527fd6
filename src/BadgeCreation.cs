/*
 * Hands out a new list of five badges on each getBadges call, each built from a title and an image
 * name, always in the same order.
 */
using UnityEngine;
using System.Collections.Generic;

//Crea les insígnies: una per missió (0-3) i la final (4).
public class BadgeCreation : MonoBehaviour {

	public List<Badge> getBadges() {
		List<Badge> badges = new List<Badge> ();
		badges.Add (new Badge ("Psicòleg", "Badge1"));
		badges.Add (new Badge ("Detectiu", "Badge2"));
		badges.Add (new Badge ("Electricista", "Badge3"));
		badges.Add (new Badge ("Periodista", "Badge4"));
		badges.Add (new Badge ("Guardià de la Terra", "Badge5"));
		return badges;
	}
}
