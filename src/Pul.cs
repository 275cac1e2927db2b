/*
 * A draggable piece. tut grabs the top piece of its stack when play is allowed, and Update makes
 * it follow the pointer until the button is released. birak then maps the drop point to a board
 * index, picks a matching candidate Movement and replays its chain through Board. Once no dice
 * remain or no move is possible, birak builds the turn's moves into JSON, sends them and passes
 * the turn. When not held, the piece eases toward targetPos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pul : MonoBehaviour {
	public Vector2 targetPos;
	public bool tutulu;

	/// <summary>
	/// Candidate moves that tryToMove searches on drop; they are cleared after every drop.
	/// </summary>
	public List<Movement> haraketListesi;
	public int index;
	public bool isWhite;
	public bool isMoving;

    public bool isNotAvailable;

	// Use this for initialization
	void Start () {
		haraketListesi = new List<Movement> ();

	}
	
	// Update is called once per frame
	void Update () {
		if(tutulu) {
			isMoving = true;
			// While held, the piece trails the pointer 10 units above it and grows toward 1.3x
			// scale.
			transform.position = Vector2.Lerp (transform.position, Input.mousePosition + new Vector3(0 , 10 , 0) , Time.deltaTime * 30f);
			transform.localScale = Vector2.Lerp(transform.localScale , new Vector2 (1.3f, 1.3f) , Time.deltaTime*5f);
			// Releasing the mouse button while holding the piece drops it through birak.
			if (!Input.GetMouseButton (0)) {
				birak ();
			}
		} else {
			if (isMoving) {
				transform.localScale = Vector2.Lerp(transform.localScale , new Vector2 (1.3f, 1.3f) , Time.deltaTime*5f);
			}else{
				transform.localScale = Vector2.Lerp(transform.localScale , new Vector2 (1f, 1f) , Time.deltaTime*5f);
			}
			transform.position = Vector2.Lerp (transform.position, targetPos, Time.deltaTime * 5);
			// A piece more than 10 units from its target counts as moving, which keeps its scale
			// at 1.3 until it settles.
			if (Vector2.Distance (transform.position, targetPos) > 10f) {
				isMoving = true;
			} else {
				isMoving = false;
			}
		}
	}

	public void tut (){

		BoardStateInfo lastMove = Board.instance.gameRecord.Peek ().boardInfos.Peek ();

		// Four gates: the game has started, it is the player's turn, dice remain on the latest
		// board state, and the piece has the player's colour; Board must also be available.
		if (GameStateController.isGameStarted && GameStateController.instance.isPlayersTurn () && lastMove.zarlar.Count > 0 && GameStateController.isPlayerWhite == isWhite) {
			if (Board.instance.isAvailable ()) {
				Stack<Pul> aktifSiralar = Board.instance.pulSiralari [Board.instance.s2c (index)];
				// Only the top piece at a point can be held; clicking a lower one forwards the
				// grab to the top piece, which runs the same checks.
				if (aktifSiralar.Peek () == this) {
					tutulu = true;
					Board.instance.tutuluPul = this;
					Board.instance.checkMovement (index, isWhite, lastMove);
					transform.SetAsLastSibling ();
				} else {
					aktifSiralar.Peek ().tut ();
				}
			}
		}
	}

	public void birak (){
		if (tutulu) {
			// The held piece is read from the stack top because tut may have forwarded the grab to
			// it.
			Stack<Pul> aktifSiralar = Board.instance.pulSiralari [Board.instance.s2c (index)];
			Pul aktifPul = aktifSiralar.Peek ();
            aktifPul.tutulu = false;
			Board.instance.tutuluPul = null;
			int droppedIndex = findDroppedIndex ();

			// A drop on the same point does nothing. Otherwise the exact index is tried, then one
			// lower, then one higher: a drop at 8 with only 7 valid gives null for 8 and a match
			// for 7.
			if (droppedIndex != index) {
				Movement haraket = tryToMove (droppedIndex);
                if (haraket == null) {
                    haraket = tryToMove(droppedIndex - 1);
                }
                if (haraket == null) {
                    haraket = tryToMove(droppedIndex + 1);
                }
                if (haraket != null) {
                    // moveDirectly skips the waits between steps, so the whole chain is applied
                    // without pausing.
                    StartCoroutine (recursiveBoardYenile(haraket, true));
					
				}
			}

            aktifPul.haraketListesi.Clear();
            aktifPul.haraketListesi = new List<Movement>();
			// The turn ends when no dice are left or checkAllMovements finds no legal move.
			if (Board.instance.gameRecord.Peek ().boardInfos.Peek ().zarlar.Count == 0 || !Board.instance.checkAllMovements (GameStateController.isPlayerWhite)) {
				string hareketler = string.Empty;
				int i = 0;
				// The first entry is skipped and each later one is prepended as an object; with
				// entries A, B, C the result is "C,B". No enclosing brackets are added here.
				foreach(BoardStateInfo m in Board.instance.gameRecord.Peek().boardInfos){
                    if(i != 0) {
						if(i > 1){
							hareketler = "," + hareketler;
						}
						hareketler = "{\"id\":" + m.movedPul + ",\"pos\":"+m.targetIndex + ",\"zar\":[" + m.lastZar + "]}" + hareketler ;
					}
					i++;
				}
				SocketController.instance.sendMove (hareketler);
				Board.instance.endTurn (!GameStateController.isPlayerWhite, new List<int>());
			}
		}
	}

	/// <summary>
	/// Builds a list of the movement and its previousMovement chain, then takes items from the end,
	/// so the earliest step is applied first: the chain C→B→A is applied as A, B, C. isNotAvailable
	/// stays true until the replay ends.
	/// </summary>
	public IEnumerator recursiveBoardYenile(Movement movement , bool moveDirectly = false) {
        isNotAvailable = true;
        List<Movement> movementStack = new List<Movement>();
		movementStack.Add (movement);
		Movement prevMovement;
		for(prevMovement = movement.previousMovement ; prevMovement != null ; prevMovement = prevMovement.previousMovement){
			movementStack.Add (prevMovement);
		}
		while(movementStack.Count > 0) {
			Movement haraket = movementStack[movementStack.Count - 1];
			movementStack.RemoveAt(movementStack.Count - 1);

            Board.instance.boarduYenile(haraket);

            if (!moveDirectly) {
				while(Board.instance.isAPulMoving()){
					yield return false;
				}
				double dur = Time.time + 0.3f;
				while(dur > Time.time){
					yield return false;
				}
			}
		}
        isNotAvailable = false;
	}

	public Movement tryToMove(int targetIndex){
		// Accepts points 1–24 and the two edge targets 92 and 93 that findDroppedIndex returns;
		// the first candidate whose endingIndex matches wins.
		if ((targetIndex > 0 && targetIndex < 25) || targetIndex == 92 || targetIndex == 93) {
			foreach(Movement haraket in haraketListesi){
				if(haraket.endingIndex == targetIndex){
					return haraket;
				}

			}
			return null;
		}else{
			return null;
		}
	}

	public int findDroppedIndex(){
		int sol_sag = 0;
		int ust_alt = 0;
		int arr = -1;

		//UST ALT KONTROL
		if (Screen.height / 2 > Input.mousePosition.y) {
			ust_alt = -1;
		} else {
			ust_alt = 1;
		}

		//SOL SAG KONTROL

		float xIndex = Board.instance.offsets [0].x;

		// Two horizontal bands are checked; the second moves the column start by the gap
		// offsets[1].x - offsets[3].x. Outside both bands sol_sag stays 0 and no column is chosen.
		if (Input.mousePosition.x > Board.instance.offsets [0].x){
			if (Input.mousePosition.x < Board.instance.offsets [3].x){
				sol_sag = -1;
			}
		}

		if (Input.mousePosition.x > Board.instance.offsets [1].x){
			if (Input.mousePosition.x < Board.instance.offsets [2].x){
				xIndex += Board.instance.offsets [1].x - Board.instance.offsets [3].x;
				sol_sag = 1;
			}
		}

		if (sol_sag != 0) {
			// Columns are boardWidth/6 wide, and the first boundary past the pointer gives arr =
			// 13 - i; a pointer in the second column gives 11.
			for(int i = 1 ; i < 13 ; i++){
				xIndex += Board.instance.boardWidth/6f;
				if(Input.mousePosition.x < xIndex){
					arr = 13 - i;
					break;							
				}
			}
		}

		if (ust_alt == -1) {
			// The lower half mirrors the number, so 11 becomes 14.
			arr = 25 - arr;
		}

		// Right of offsets[2] the edge target is returned: 93 for a white piece, 92 otherwise.
		// Anything else is converted through c2s.
		if (Input.mousePosition.x > Board.instance.offsets [2].x) {
			if(isWhite) {
				return 93;
			}
			return 92;
		} else {
			return Board.instance.c2s (arr - 1);
		}
	}
}
