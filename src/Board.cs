/*
 * Keeps a backgammon-style board for a Unity UI. The position is stored as arrays of server-side
 * point numbers, one array per colour, while the on-screen pieces live in 28 client-side row
 * stacks; s2c and c2s translate between the two numberings using the player's colour and the
 * isReverse flag. gameRecord is a stack of turns, each holding a stack of board states, and the
 * top state of the top turn is the current position. masayiKur seeds that record, boarduYenile
 * pushes or pops states and moves the matching piece objects, and pullariDiz rebuilds every piece
 * from the current state. checkMovement and pulOynat work on copied states to find legal moves,
 * including chains that use several dice, and give pieces a targetPos instead of placing them
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using SimpleJSON;

public class Board : MonoBehaviour{
    //Tüm pulların bulunacağı yerler (winnerline, loserline ve 24 satır)
    public List<int> oynanacakZarlar;
    /// <summary>
    /// Indexed by client row as returned by s2c: 0–23 are points, 24–25 are bars and 26–27 are
    /// borne-off areas. Any row reached as a move target needs a Line component for the glow.
    /// </summary>
    public GameObject[] siraKonumObjeleri;

    //Sıralara sıra sıra pul koymak için bir array
    public Stack<Pul>[] pulSiralari;
    //Beyaz ve Siyah Pullar için prefablar.
    public Pul beyazPulPrefabi, siyahPulPrefabi;

    //Instantiate edilen pulların concept oluşturulmadan parent yapılabilmesi için
    //obje
    public GameObject pulContainer;

    //Tablonun boyutuna göre pullar küçülecekse scale'i
    public float scale;
    
    //Mouse ile tutulacak olan pul
    public Pul tutuluPul;

    //Singleton Board objesi
    public static Board instance;
    /*
    Tabloyu çizerken tablonun atabactan koordinatını almak için 
    kalanı kullanmayacağımız dış tablo objeleri 
    */
    public GameObject[] offsetObjects;
    /// <summary>
    /// Filled by setOffsets from the four offsetObjects, which are destroyed afterwards.
    /// </summary>
    public Vector2[] offsets;
    public float boardWidth;
    public int movingPulCount;

    //Instantiate edilmiş tüm pull objelerinin olduğu bir liste
    public List<Pul> pulObjeleri;
    /// <summary>
    /// Holds one Turn per side's turn. Within the top Turn the bottom state is the position at the
    /// start of the turn and each move pushes one more, so reverting can only step back within the
    /// current turn.
    /// </summary>
    public Stack<Turn> gameRecord;

    /// <summary>
    /// Read once in Start; when it is non-null the board is built from it.
    /// </summary>
    public static JSONClass startingOyunInfo;
    public GameObject revertButton;

    /// <summary>
    /// Sets the singleton in Awake, which Unity runs before any Start, so other components can
    /// reach instance from their own Start.
    /// </summary>
    void Awake() {
        instance = this;
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Backspace)) {
        }
    }

    void Start() {
        // The parent element's x scale is used in siraPulKonumuGuncelle to scale every stacking
        // distance.
        scale = transform.parent.GetComponent<RectTransform>().localScale.x;
        setOffsets();
        if (startingOyunInfo != null)
            masayiKur(startingOyunInfo);
    }
    //Oyun başlayınca pulların dizilmesi için kullanılır.
    /*                0   1  2  3  4  5   6  7  8  9  10 11 12 13 14 15 16 17 18 19 20 21 22 23 winnerline loserline
                   24 23 22 21 20 19 18 17 16 15 14 13 12 11 10 9  8  7  6  5  4  3  2  1  0        25
        pul_b/s         1  2  3  4  5  6  7  8  9  10 11 12 13 14 15 16 17 18 19 20 21 22 23 24 25
    */
    public void masayiKur(JSONClass oyunInfo = null) {
        // Makes both dice images fully transparent, then starts a fresh record so no earlier turn
        // can be reverted to.
        ThrowableDice.instance.images[0].color = new Color(1f, 1f, 1f, 0f);
        ThrowableDice.instance.images[1].color = new Color(1f, 1f, 1f, 0f);
        gameRecord = new Stack<Turn>();
        BoardStateInfo boardStart = new BoardStateInfo();
        boardStart.zarlar = new List<int>();
        if (oyunInfo != null) {
            
            // A double is stored as four dice: zarlar [4,4] from the server gives the list
            // 4,4,4,4, while [2,5] gives 2,5.
            if (oyunInfo["zarlar"] != null) {
                Dice.roll(Int32.Parse(oyunInfo["zarlar"].AsArray[0]), int.Parse(oyunInfo["zarlar"].AsArray[1]));
                if (Dice.isDouble) {
                    boardStart.zarlar.Add(Dice.first);
                    boardStart.zarlar.Add(Dice.second);
                }
                boardStart.zarlar.Add(Dice.first);
                boardStart.zarlar.Add(Dice.second);
            }
            

            // Positions are server indices, and each piece keeps its array position as its
            // identity in every later state.
            JSONArray beyazlar = (JSONArray)oyunInfo["pul_b"];
            boardStart.pul_b = new int[beyazlar.Count];
            for (int i = 0; i < beyazlar.Count; i++) {
                boardStart.pul_b[i] = beyazlar[i].AsInt;
            }

            JSONArray siyahlar = (JSONArray)oyunInfo["pul_s"];
            boardStart.pul_s = new int[siyahlar.Count];
            for (int i = 0; i < siyahlar.Count; i++) {
                boardStart.pul_s[i] = siyahlar[i].AsInt;
            }
            // "renk" gives the local player's colour and "sira" gives whose turn it is; only the
            // exact string "b" counts as white.
            GameStateController.isPlayerWhite = string.Compare(oyunInfo["renk"], "b", StringComparison.Ordinal) == 0;
            bool isNowWhite = string.Compare(oyunInfo["sira"], "b", StringComparison.Ordinal) == 0;
            gameRecord.Push(new Turn(isNowWhite));
        } else {
            // Without server data a fixed layout of 15 pieces per colour is used, the local player
            // is white and white moves first. The dice list stays empty, so checkMovement finds no
            // move until endTurn supplies dice.
            boardStart.pul_b = new int[15] { 1, 1, 12, 12, 12, 12, 12, 17, 17, 17, 19, 19, 19, 19, 19 };
            boardStart.pul_s = new int[15] { 6, 6, 6, 6, 6, 8, 8, 8, 13, 13, 13, 13, 13, 24, 24 };
            GameStateController.isPlayerWhite = true;
            gameRecord.Push(new Turn(true));
        }
        // A copy is stored so that later edits to boardStart cannot change the recorded state.
        gameRecord.Peek().boardInfos.Push(boardKopyala(boardStart));
        pullariDiz();
    }

    /// <summary>
    /// Reads the world positions of four marker objects and then destroys them, so at least four
    /// must be assigned. boardWidth is the horizontal distance between the first and fourth
    /// markers.
    /// </summary>
    private void setOffsets() {
        offsets = new Vector2[4];

        for (int i = 0; i < 4; i++) {
            offsets[i] = offsetObjects[i].transform.position;
            Destroy(offsetObjects[i]);
        }
        boardWidth = offsets[3].x - offsets[0].x;
    }

    //Client index listesinden kendi index listesine çevirir.
    public int c2s(int index) {
        // Inverse of s2c for rows 0–25. Bar rows map back to 90 or 91 by player colour; for points
        // the mirror and the colour flip are undone before adding 1. Example with a black player
        // and isReverse on: row 16 becomes 35-16=19, then 23-19=4, then server 5, and s2c(5) gives
        // 16 again.
        if (index == 24) {
            if (!GameStateController.isPlayerWhite) {
                index = 91;
            } else {
                index = 90;
            }
        } else if (index == 25) {
            if (!GameStateController.isPlayerWhite) {
                index = 90;
            } else {
                index = 91;
            }
        } else {

            // The mirror reverses each half of the board, swapping 0↔11 and 12↔23. It commutes
            // with the 23-index colour flip, so applying the two in either order gives the same
            // row.
            if (GameStateController.isReverse) {
                if (index < 12) {
                    index = 11 - index;
                } else if (index < 24) {
                    index = 35 - index;
                }
            }
            if (!GameStateController.isPlayerWhite) {
                index = 23 - index;
            }
            index++;
        } 
        return index;
    }

    // PlayersAllMoves dana gelen zar sayısını listeye ekliyor...
    public void endTurn(bool isWhite, List<int> zarlar) {
        // The new turn starts from a copy of the previous turn's last position. The given dice
        // list is stored as is, not copied, and lastZar is cleared.
        BoardStateInfo bs = boardKopyala(gameRecord.Peek().boardInfos.Peek());
        bs.zarlar = zarlar;
        bs.lastZar = 0;
        gameRecord.Push(new Turn(isWhite));
        gameRecord.Peek().boardInfos.Push(bs);
    }


    //Server index listesinden kendi index listesine çevirir.
    public int s2c(int index) {
        // Server numbering is 1–24 for points, 90 and 91 for the white and black bars (pulOynat
        // sends a hit white piece to 90 and a hit black one to 91), and 92 and 93 for black and
        // white pieces borne off. The local player's own bar becomes row 24 and the opponent's
        // becomes row 25.
        if (index == 90) {
            if (!GameStateController.isPlayerWhite) {
                index = 25;
            } else {
                index = 24;
            }
        } else if (index == 91) {
            if (!GameStateController.isPlayerWhite) {
                index = 24;
            } else {
                index = 25;
            }
        } else if (index == 93 || index == 92) {
            //Toplanan pullar renge göre: oyuncununki r1-r2, rakibinki r2-r1
            index = (index == 93) == GameStateController.isPlayerWhite ? 26 : 27;
        } else if (index < 0 || index > 24) {
            // Any other out-of-range index goes to a borne-off row chosen by whose turn it is, not
            // by the piece's colour.
            if (GameStateController.instance.isPlayersTurn()) {
                //r1-r2
                index = 26;
            } else {
                //r2-r1
                index = 27;
            }
        } else {
            // Example for a white player without reverse: server 1 becomes row 0 and server 24
            // becomes row 23. For a black player, server 1 becomes 23-0, which is row 23.
            index--;
            if (GameStateController.isReverse) {
                if (index < 12) {
                    index = 11 - index;
                } else if (index < 24) {
                    index = 35 - index;
                }
            }
            if (!GameStateController.isPlayerWhite) {
                index = 23 - index;
            }
        }
        return index;
    }
    /*
    Client tarafından her hamle sonunda bu fonksiyonun çağırılıp pul oyuncu tarafından oynatıldıktan sonra(ya da reset atılıp mevcut konumundan oynatılması lazım)
    */
    public void pullariDiz() {
        // Pieces are rebuilt from scratch: every existing object is destroyed and new ones are
        // instantiated, so any reference to an old Pul is stale after this call.
        BoardStateInfo bs = gameRecord.Peek().boardInfos.Peek();
        for (int i = 0; i < pulObjeleri.Count; i++) {
            Destroy(pulObjeleri[i].gameObject);
        }
        pulObjeleri = new List<Pul>();
        // 28 rows: 24 points, two bars and two borne-off areas, indexed by s2c.
        pulSiralari = new Stack<Pul>[28];
        for (int i = 0; i < pulSiralari.Length; i++)
            pulSiralari[i] = new Stack<Pul>();

        foreach (int index in bs.pul_b) {
            Pul pul = Instantiate(beyazPulPrefabi);
            pul.transform.SetParent(pulContainer.transform);
            pul.transform.localScale = Vector3.one;
            pul.transform.position = beyazPulPrefabi.transform.position;
            pul.index = index;
            pul.isWhite = true;
            // pul.index keeps the server index, while the stack slot uses the client row.
            pulSiralari[s2c(index)].Push(pul);
            pulObjeleri.Add(pul);
        }

        foreach (int index in bs.pul_s) {
            Pul pul = Instantiate(siyahPulPrefabi);
            pul.transform.SetParent(pulContainer.transform);
            pul.transform.localScale = Vector3.one;
            pul.transform.position = siyahPulPrefabi.transform.position;
            pul.index = index;
            pul.isWhite = false;
            pulSiralari[s2c(index)].Push(pul);
            pulObjeleri.Add(pul);
        }

        // Positions are refreshed by server index; 90–93 cover both bars and both borne-off rows.
        for (int i = 1; i < 25; i++) {
            siraPulKonumuGuncelle(i);
        }
        siraPulKonumuGuncelle(90);
        siraPulKonumuGuncelle(91);
        siraPulKonumuGuncelle(92);
        siraPulKonumuGuncelle(93);


    }

    public bool checkAllMovements(bool isWhite) {
        // Returns true as soon as one piece of the colour has a legal move with the current dice;
        // with an empty dice list it returns false.
        BoardStateInfo bs = gameRecord.Peek().boardInfos.Peek();
        if (isWhite) {
            foreach (int index in bs.pul_b) {
                if (checkMovement(index, isWhite, bs)) {
                    return true;
                }
            }
        } else { 
            foreach (int index in bs.pul_s) {
                if (checkMovement(index, isWhite, bs)) {
                    return true;
                }
            }
        }
        return false;
    }

    public void endTurn() {     
        // Sends an empty move string through the socket controller; the board record is not
        // changed here.
        SocketController.getInstance().sendMove(string.Empty);
    }

    public void boarduYenile(Movement move, bool revert = false) {
        // bsBfM is the position currently shown, so piece objects are taken from rows computed
        // from it.
        BoardStateInfo bsBfM = gameRecord.Peek().boardInfos.Peek();
        BoardStateInfo bsAfM = move.endingBoardState;
        // When reverting, the current state is popped, and the state beneath it is popped and
        // pushed back, so the stack ends one entry shorter with the earlier position on top.
        if (revert) {
            gameRecord.Peek().boardInfos.Pop();
            bsAfM = gameRecord.Peek().boardInfos.Pop();
        } 

        gameRecord.Peek().boardInfos.Push(bsAfM);
        List<DelayedMoveInfo> delayedMoves = new List<DelayedMoveInfo>();

        // Pieces are matched by array position, so pul_s must be at least as long as pul_b in both
        // states. For each changed entry one piece is popped from its old row, and it can be any
        // piece on that row, not a specific object.
        for (int i = 0; i < bsAfM.pul_b.Length; i++) {
            if (bsAfM.pul_b[i] != bsBfM.pul_b[i]) {
                Pul pul = pulSiralari[s2c(bsBfM.pul_b[i])].Pop();
                pul.index = bsAfM.pul_b[i];
                siraPulKonumuGuncelle(bsBfM.pul_b[i]);
                // Pushes wait until every pop is done. If white moves 5→8 and hits black on 8,
                // black's piece must be popped from row 8 before the white piece arrives, or the
                // white piece could be popped instead.
                delayedMoves.Add(new DelayedMoveInfo(pul, s2c(bsAfM.pul_b[i])));
                // Only the side whose turn it is records movedPul, targetIndex and lastZar, on the
                // state the move was made from.
                if (gameRecord.Peek().isWhite) {
                    bsBfM.movedPul = i;
                    bsBfM.targetIndex = move.endingIndex;
                    bsBfM.lastZar = move.zar;
                }
            }
                

            if (bsAfM.pul_s[i] != bsBfM.pul_s[i]) {
                Pul pul = pulSiralari[s2c(bsBfM.pul_s[i])].Pop();
                pul.index = bsAfM.pul_s[i];
                siraPulKonumuGuncelle(bsBfM.pul_s[i]);
                delayedMoves.Add(new DelayedMoveInfo(pul, s2c(bsAfM.pul_s[i])));
                if (!gameRecord.Peek().isWhite) {
                    bsBfM.movedPul = i;
                    bsBfM.targetIndex = move.endingIndex;
                    bsBfM.lastZar = move.zar;
                }
            }
                
        }

        foreach (DelayedMoveInfo dmove in delayedMoves) {
            pulSiralari[dmove.targetSira].Push(dmove.pul);
            // The row is converted back to server numbering because siraPulKonumuGuncelle applies
            // s2c itself.
            siraPulKonumuGuncelle(c2s(dmove.targetSira));
        }
        GameStateController.instance.dice.updateAlpha();

        // Undo is offered only on the local player's turn, when the turn already has a move, and
        // when the state before this update held more than one die.
        if (GameStateController.instance.isPlayersTurn() && gameRecord.Peek().boardInfos.Count > 1 && bsBfM.zarlar.Count > 1)
            revertButton.SetActive(true);
        else
            revertButton.SetActive(false);
    }

    //Pulların konumunu güncelleyen fonksiyon
    public void siraPulKonumuGuncelle(int index) {
        // Takes a server index. Pieces on rows 0–11 and on row 24 stack downward (polarity -1);
        // pieces on every other row stack upward.
        index = s2c(index);

        int k = pulSiralari[index].Count;
        // Enumerating a Stack starts at the top. The last piece pushed therefore gets k = Count-1,
        // the largest offset from the row's anchor, and the first piece pushed gets k = 0.
        foreach (Pul pul in pulSiralari[index]) {
            k--;
            int polarity = -1;
            if (index > 11)
                polarity = 1;
            float distanceAdjustment = 28f;
            if (index < 24) {
                // Up to five pieces sit 56 scaled units apart. Above five the spacing shrinks so
                // the stack stays under 280 units: with seven pieces the spacing is 126/7 = 18,
                // and the top piece sits at 28 + 18·12 = 244.
                if (pulSiralari[index].Count > 5) {
                    distanceAdjustment = 126f / pulSiralari[index].Count;
                }
            } else {
                // Bars and borne-off rows pack tighter: 16 units apart, or 72/Count apart above
                // five pieces.
                distanceAdjustment = 8f;
                if (pulSiralari[index].Count > 5) {
                    distanceAdjustment = 36f / pulSiralari[index].Count;
                }
                if (index == 24)
                    polarity = -1;
            }
            // Each piece is moved to the end of its parent's children in enumeration order, so the
            // stack's bottom piece ends up last.
            pul.transform.SetAsLastSibling();
            pul.targetPos = siraKonumObjeleri[index].transform.position + polarity * new Vector3(0, 28f*scale + distanceAdjustment * scale * (k*2));
        }
    }

    public bool checkMovement(int index, bool isWhite, BoardStateInfo boardState, Movement movement = null) {
        // Every entry of the dice list is tried, so a double is tried four times. A piece on 1–24
        // may not move while its colour has a piece on the bar, and that check returns false for
        // the whole call.
        List<int> zarlar = boardState.zarlar;
        bool anyPossibleMoves = false;
        foreach(int zar in zarlar) {
            Movement tempMove = new Movement();
            tempMove.previousMovement = movement;
            tempMove.startingBoardState = boardKopyala(boardState);
            tempMove.endingBoardState = boardKopyala(boardState);
            tempMove.startingIndex = index;
            Movement oynat = null;

            if (index > 0 && index < 25) {
                if (kirikTasVarmi(tempMove.endingBoardState, isWhite)) return false;
                if (isWhite) {
                    // White moves toward higher points and black toward lower ones. Entering from
                    // a bar lands on zar for white and on 25-zar for black, so black rolling 3
                    // enters on 22.
                    tempMove.endingIndex = tempMove.startingIndex + zar;
                } else {
                    tempMove.endingIndex = tempMove.startingIndex - zar;
                }
                oynat = pulOynat(tempMove, isWhite);
            } else if (index == 90 || index == 91) {
                if (isWhite) {
                    tempMove.endingIndex = zar;
                } else {
                    tempMove.endingIndex = 25 - zar;
                }
                oynat = pulOynat(tempMove, isWhite);
            }

            if (oynat != null) {
                anyPossibleMoves = true;
                // While a piece is held, each legal move is added to its list and its target row
                // glows. The search then continues from the target with that die removed, linking
                // the moves through previousMovement. Example: white on 3 with dice 2 and 5 gets
                // moves to 5 and 8, then from 5 with the 5 to 10, and from 8 with the 2 to 10. The
                // search stops when no dice remain or when the target is 92 or 93, which neither
                // branch handles.
                if (tutuluPul != null) {
                    tutuluPul.haraketListesi.Add(oynat);
                    siraKonumObjeleri[s2c(oynat.endingIndex)].GetComponent<Line>().StartCoroutine("startGlow");
                    tempMove.endingBoardState.zarlar = new List<int>();
                    tempMove.startingBoardState.zarlar = new List<int>();
                    foreach (int tempZar in zarlar) {
                        tempMove.endingBoardState.zarlar.Add(tempZar);
                        tempMove.startingBoardState.zarlar.Add(tempZar);
                    }
                    // List.Remove removes only the first matching value, so with 4,4,4,4 three
                    // fours remain.
                    tempMove.endingBoardState.zarlar.Remove(zar);
                    tempMove.zar = zar;
                    checkMovement(tempMove.endingIndex, isWhite, tempMove.endingBoardState, tempMove);
                }
            }
        }
        return anyPossibleMoves;
    }

    /// <summary>
    /// White's bar is 90 and black's bar is 91.
    /// </summary>
    public bool kirikTasVarmi(BoardStateInfo boardInfo, bool isWhite) {
        if (isWhite) {
            for (int i = 0; i < boardInfo.pul_b.Length; i++) {
                if (boardInfo.pul_b[i] == 90) {
                    return true;
                }
            }
        } else {
            for (int i = 0; i < boardInfo.pul_s.Length; i++) {
                if (boardInfo.pul_s[i] == 91) {
                    return true;
                }
            }
        }
        return false;
    }

    public void moveOpponentsPul(int pulId, int targetIndex, bool isWhite) {
        
        // Applies a move for a known piece slot. The dice list is left unchanged, and the board is
        // updated only if pulOynat accepts the move.
        BoardStateInfo bs = gameRecord.Peek().boardInfos.Peek();

        Movement move = new Movement();
        move.startingBoardState = boardKopyala(bs);
        move.endingBoardState = boardKopyala(bs);
        if (isWhite) {
            move.startingIndex = bs.pul_b[pulId];
        } else {
            move.startingIndex = bs.pul_s[pulId];
        }
        move.endingIndex = targetIndex;
        Movement x = null;
        x = pulOynat(move, isWhite, pulId);
        if (x != null) {
            boarduYenile(x);
        }
    }

    /// <summary>
    /// Checks the first 15 entries. Black may bear off only with no piece on 7–24 or on a bar;
    /// white may bear off only when no entry is below 19.
    /// </summary>
    public bool topluyorMu(int[] pulArrayi, bool isWhite) {
        for (int i = 0; i < 15; i++) {
            if (!isWhite) {
                if ((pulArrayi[i] > 6 && pulArrayi[i] < 25) || pulArrayi[i] == 90 || pulArrayi[i] == 91)
                {
                    return false;
                }
            } else {
                if (pulArrayi[i] < 19)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Changes move.endingBoardState in place and returns the same move, or returns null when the
    /// move is illegal. Without oyuncuIndex, the last own piece found on startingIndex is the one
    /// moved.
    /// </summary>
    public Movement pulOynat(Movement move, bool isWhite, int oyuncuIndex = -1) {
        int[] rivalPieces, ownPieces;
        if (isWhite) {
            rivalPieces = move.endingBoardState.pul_s;
            ownPieces = move.endingBoardState.pul_b;
        } else {
            rivalPieces = move.endingBoardState.pul_b;
            ownPieces = move.endingBoardState.pul_s;
        }
        if (oyuncuIndex == -1) {
            for (int i = 0; i < ownPieces.Length; i++) {
                if (ownPieces[i] == move.startingIndex) {
                    oyuncuIndex = i;
                }
            }
        }

        // For a move onto a point, two or more rival pieces block it. A single rival is hit and
        // sent to its own bar: 91 for black and 90 for white.
        if (move.endingIndex > 0 && move.endingIndex < 25) {
            int rivalPul = -1;
            int sayac = 0;
            for (int i = 0; i < rivalPieces.Length; i++) {
                if (move.endingIndex == rivalPieces[i]) {
                    sayac++;
                    rivalPul = i;
                    if (sayac > 1) {
                        return null;
                    }
                }
            }
            if (sayac == 0) {
                ownPieces[oyuncuIndex] = move.endingIndex;
            } else if (rivalPul != -1) {
                ownPieces[oyuncuIndex] = move.endingIndex;
                if (isWhite) {
                    rivalPieces[rivalPul] = 91;
                } else {
                    rivalPieces[rivalPul] = 90;
                }
            } else {
                return null;
            }
            return move;
        }
        else if (topluyorMu(ownPieces, isWhite)) {
            //beyaz bitirmek icin
            if (move.endingIndex == 25 || move.endingIndex == 93) {
                // Bearing off needs all own pieces home. A roll reaching exactly 25 for white or 0
                // for black sends the piece to 93 or 92.
                if (isWhite) {
                    move.endingIndex = 93;
                    ownPieces[oyuncuIndex] = move.endingIndex;
                    return move;
                }
            }
            if (move.endingIndex == 0 || move.endingIndex == 92) {
                if (!isWhite) {
                    move.endingIndex = 92;
                    ownPieces[oyuncuIndex] = move.endingIndex;
                    return move;
                }
            }

            // An overshooting roll bears off only the rearmost piece. With white on 20 and 22, a 6
            // from 22 reaches 28, but 20 is behind it, so the result is null; a 6 from 20 bears
            // that piece off.
            if (isWhite) {
                if (move.endingIndex > 25 || move.endingIndex == 93)
                {
                    for (int i = 0; i < ownPieces.Length; i++) {
                        if (ownPieces[i] != 93 && ownPieces[i] < move.startingIndex)
                        {
                            return null;
                        }
                    }
                    move.endingIndex = 93;
                    ownPieces[oyuncuIndex] = move.endingIndex;
                    return move;
                }

            } else if (!isWhite) {
                // Black follows the same rule mirrored: no remaining piece may be above
                // startingIndex.
                if (move.endingIndex < 0 || move.endingIndex == 92) {
                    for (int i = 0; i < ownPieces.Length; i++) {
                        if (ownPieces[i] != 92 && ownPieces[i] > move.startingIndex)
                        {
                            return null;
                        }
                    }
                    move.endingIndex = 92;
                    ownPieces[oyuncuIndex] = move.endingIndex;
                    return move;
                }
            }
        }
        // Any other target, such as white reaching 0 or a bear-off before all pieces are home, is
        // illegal.
        return null;
    }

    /// <summary>
    /// Deep-copies positions and dice so that checks on the copy leave the source untouched.
    /// movedPul, targetIndex and lastZar are not copied and start at zero. board.zarlar must not be
    /// null.
    /// </summary>
    public BoardStateInfo boardKopyala(BoardStateInfo board) {
        BoardStateInfo boardCopy = new BoardStateInfo();
        boardCopy.pul_b = new int[board.pul_b.Length];
        boardCopy.pul_s = new int[board.pul_s.Length];
        board.pul_b.CopyTo(boardCopy.pul_b, 0);
        board.pul_s.CopyTo(boardCopy.pul_s, 0);
        boardCopy.zarlar = new List<int>();
        foreach (int zar in board.zarlar) {
            boardCopy.zarlar.Add(zar);
        }
        return boardCopy;
    }
    /// <summary>
    /// Returns true if any piece has isMoving set.
    /// </summary>
    public bool isAPulMoving() {
        foreach (Pul pul in pulObjeleri) {
            if (pul.isMoving)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false while any piece is moving or flagged isNotAvailable.
    /// </summary>
    public bool isAvailable() {
        foreach (Pul pul in pulObjeleri) {
            if (pul.isNotAvailable || pul.isMoving == true) {
                return false;
            }
        }
        return true;
    }

    public void revertLastMove() {
        // Uses the same guard as the undo button but without the dice condition. An empty Movement
        // is passed because boarduYenile takes the target state from the record when reverting.
        if(GameStateController.instance.isPlayersTurn() && gameRecord.Peek().boardInfos.Count > 1)
            boarduYenile(new Movement(), true);
    }

}
/// <summary>
/// Holds each piece's position in server numbering, the remaining dice, and the move last made from
/// this state.
/// </summary>
public class BoardStateInfo {
    public int[] pul_b, pul_s;
    public List<int> zarlar;
    /// <summary>
    /// Set by boarduYenile on the state a move started from.
    /// </summary>
    public int movedPul, targetIndex, lastZar;
}

/// <summary>
/// A candidate or applied move between two board states; previousMovement chains the moves
/// checkMovement finds within one turn.
/// </summary>
public class Movement {
    public BoardStateInfo startingBoardState, endingBoardState;
    public int startingIndex;
    public int endingIndex;
    public Movement previousMovement;
    public int zar;
}

/// <summary>
/// targetSira is a client row index, the result of s2c.
/// </summary>
public class DelayedMoveInfo {
    public Pul pul;
    public int targetSira;
    public DelayedMoveInfo(Pul pul, int targetSira) {
        this.pul = pul;
        this.targetSira = targetSira;
    }
}

/// <summary>
/// isWhite is the side to move. boardInfos starts empty, and masayiKur or endTurn pushes its first
/// state.
/// </summary>
public class Turn {
    public bool isWhite;
    public Stack<BoardStateInfo> boardInfos;
    public Turn(bool isWhite) {
        this.isWhite = isWhite;
        boardInfos = new Stack<BoardStateInfo>();
    }
}

/// <summary>
/// Static holder for the last roll; roll sets isDouble when both values match.
/// </summary>
public class Dice {
    public static void roll(int dice1, int dice2) {
        first = dice1;
        second = dice2;
        if (first == second) {
            isDouble = true;
        } else {
            isDouble = false;
        }
    }
    public static int first, second;
    public static bool isDouble;
}
