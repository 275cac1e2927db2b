/*
 * An empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using SimpleJSON;

public class Piece : MonoBehaviour {

}
