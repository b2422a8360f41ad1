/*
 * Value type pairing an Axis with a boolean sign.
 */
using UnityEngine;

public struct CellDirection {
	public Axis axis;
	public bool sign;

	public CellDirection (Axis axis, bool sign) {
		this.axis = axis;
		this.sign = sign;
	}
}
