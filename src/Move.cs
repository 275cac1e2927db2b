/*
 * Holds a piece id, target position and die value, set once by the constructor.
 */
using UnityEngine;

public class Move{
	public int id;
	public int pos;
	public int zar;

	public Move(int id, int pos, int zar){
		this.id = id;
		this.pos = pos;
		this.zar = zar;
	}
}
