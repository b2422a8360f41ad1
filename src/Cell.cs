/*
 * Marks whether a cell exists; lastT starts at a large negative value.
 */
using UnityEngine;

public class Cell {
	public bool exists;
	public float lastT;

	public Cell (bool exists) {
		this.exists = exists;
		lastT = -9999999f;
	}
}
