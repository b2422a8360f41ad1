/*
 * Holds whether a wall is passable; meshIndex always starts at zero.
 */
using UnityEngine;

public class Wall {
	public bool passable;
	public int meshIndex;

	public Wall (bool passable) {
		this.passable = passable;
		this.meshIndex = 0;
	}
}
