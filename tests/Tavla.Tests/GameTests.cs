/*
 * Drives the game scene through Harness commands (click, drag, key, set) for the in-process player
 * and through a Seat that sends and waits for JSON messages as the opponent. Every test first
 * calls Setup to reach a stage, which makes the table, scene 2 and the seat field. Steps works out
 * legal single moves on copies of Board's state. SeatTurn plays the opponent's turns greedily, and
 * ToPlayersDice, PlayerTurn and Drag play the player's. Top always reads the newest board state,
 * so tests can inspect it or change it in place between Harness calls.
 */
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tavla.Tests;

/// <summary>Scene 2, the game (JOBS.md G1 to G17): the in-process player at its own table in room 0 through the menu,
/// the other seat a <see cref="Seat"/> on the servers stand-in. Moves are chosen from Board's state and rules.</summary>
[Collection("game")]
public class GameTests : IDisposable
{
    /// <summary>
    /// Stages for Setup's upTo, compared with ==: Created and Seated stop early, and Started, or
    /// any other value, goes on to start the game.
    /// </summary>
    const int Created = 0, Seated = 1, Started = 2;
    /// <summary>
    /// Made in Setup once the table exists. Dispose frees it, and it stays null if Setup never got
    /// that far.
    /// </summary>
    Seat seat;
    /// <summary>
    /// The colour in the oyunsira reply. "b" means white moves first, and the player is white as
    /// the table's creator (see G1).
    /// </summary>
    string sira;

    /// <summary>
    /// xUnit makes a new instance for every test, so Init runs before each one; the shared
    /// collection keeps these tests from running in parallel.
    /// </summary>
    public GameTests() { Harness.Init(); }

    public void Dispose() { seat?.Dispose(); }

    static GameStateController Game => GameStateController.instance;
    static Board B => Board.instance;
    /// <summary>
    /// The last board state pushed on the newest record. Its zarlar list holds the dice still
    /// unused this turn.
    /// </summary>
    static BoardStateInfo Top => B.gameRecord.Peek().boardInfos.Peek();
    /// <summary>
    /// White's checker points on a fresh board. G12 and G17 compare with it to tell whether the
    /// board was reset.
    /// </summary>
    static readonly int[] WhiteStart = { 1, 1, 12, 12, 12, 12, 12, 17, 17, 17, 19, 19, 19, 19, 19 };
    /// <summary>
    /// Clears under the same lock object, so later Shows checks see only lines written after this
    /// call.
    /// </summary>
    static void Clear() { lock (Harness.Screen) Harness.Screen.Clear(); }
    /// <summary>
    /// Join request for the table the player just set up, identified by Board.startingOyunInfo's
    /// id.
    /// </summary>
    static JObject Katil => new JObject { ["tip"] = "oyunkatil", ["id"] = (string)Board.startingOyunInfo["id"] };
    /// <summary>
    /// The first name of the Seat's username, which is the form the game's name labels use.
    /// </summary>
    static string SeatName(Seat s) => ((string)s.User["username"]).GetFirstName();

    /// <summary>A new player creates a table in room 0 through the menu (quick or not); a Seat logs in to the room and,
    /// up to <paramref name="upTo"/>, joins with oyunkatil and starts with the player (oyunbasla from both).</summary>
    void Setup(int upTo, bool quick = true, bool autoZar = false)
    {
        // Each click below waits with RunUntil for the menu to fill in, since the room and table
        // lists arrive over the network.
        Harness.Login();
        if (autoZar) Harness.Run("set PlayerPrefs.autoZar 1");
        Harness.Run("click odaSecButton");
        Assert.True(Harness.RunUntil(() => EngineHost.FindAll("odaSample(Clone)").Any(g => g.activeSelf)));
        Harness.Run("click odaSample(Clone)");
        Assert.True(Harness.RunUntil(() => MenuManager.instance.masaListesi.tables != null));
        Harness.Run("click oyunKurButton");
        // With quick false this extra click leads to the join-request flow of G13, where the owner
        // must accept the joiner.
        if (!quick) Harness.Run("click hemenOynaButton");
        Harness.Run("click kurButton");
        // Scene 2 must be loaded and its point stacks built before the Seat is made and before
        // Katil reads the table id.
        Assert.True(Harness.RunUntil(() => EngineHost.loadedLevel == 2 && B != null && B.pulSiralari != null));
        seat = new Seat();
        if (upTo == Created) return;
        seat.Send(Katil);
        seat.Wait("oyun");
        Assert.True(Harness.RunUntil(() => Game.hemenOynaPopup.gameObject.activeSelf));
        if (upTo == Seated) return;
        Harness.Run("click oyunBaslaButton");
        // The start needs both sides: the player clicks, and the Seat sends its own oyunbasla.
        seat.Send("oyunbasla");
        sira = (string)seat.Wait("oyunsira")["renk"];
        // Waits until the client agrees with the server on who moves first, so tests can branch on
        // sira right away.
        Assert.True(Harness.RunUntil(() => GameStateController.isGameStarted && B.gameRecord.Peek().isWhite == (sira == "b")));
        Harness.Frames(0.1f);
    }

    /// <summary>
    /// A single move of checker Id (0 to 14) from one point to another. Hit is true when it sent an
    /// opposing checker to the bar. After is the board once the move is made and its die removed.
    /// </summary>
    record Step(int Id, int From, int To, bool Hit, BoardStateInfo After);

    /// <summary>The single steps one side may take now by Board's own rules (bar first; no bearing off here).</summary>
    static IEnumerable<Step> Steps(BoardStateInfo bs, bool white)
    {
        // Points 1 to 24 are on the board, and 90 and 91 are the white and black bars. White moves
        // up and black moves down.
        int[] mine = white ? bs.pul_b : bs.pul_s;
        int bar = white ? 90 : 91, theirBar = white ? 91 : 90;
        // Distinct means doubles are tried once per die value; the remaining copies stay in After
        // for the next step.
        foreach (int z in bs.zarlar.Distinct())
            for (int id = 0; id < 15; id++)
            {
                int from = mine[id];
                // While any own checker is on the bar, only bar checkers may move. Otherwise
                // checkers past 24 (on a bar or borne off) are skipped.
                if (mine.Contains(bar) ? from != bar : from > 24) continue;
                // White on 12 with a 5 goes to 17, and black on 12 goes to 7. Entering from the
                // bar with a 5, white lands on 5 and black on 20.
                int to = from == bar ? (white ? z : 25 - z) : from + (white ? z : -z);
                // The move is tried on a copy, so pulOynat never touches the live game state.
                var m = new Movement { startingIndex = from, endingIndex = to, endingBoardState = B.boardKopyala(bs) };
                // A null from pulOynat means Board refuses the move. Targets outside 1 to 24 are
                // dropped, so bearing off never appears here.
                if (to < 1 || to > 24 || B.pulOynat(m, white, id) == null) continue;
                m.endingBoardState.zarlar.Remove(z);
                int[] theirs = white ? m.endingBoardState.pul_s : m.endingBoardState.pul_b;
                // A hit is detected by the opponent's bar count growing on the copy compared with
                // the state before the move.
                yield return new Step(id, from, to, theirs.Count(x => x == theirBar) > (white ? bs.pul_s : bs.pul_b).Count(x => x == theirBar), m.endingBoardState);
            }
    }

    /// <summary>The Seat rolls and plays its dice by Board's rules (hits first), then the player's board shows it.</summary>
    BoardStateInfo SeatTurn()
    {
        seat.Send("oyunzarat");
        // Starts from a copy of the shared board and swaps in the dice the server rolled for the
        // Seat.
        var bs = B.boardKopyala(Top);
        bs.zarlar = seat.Wait("oyunzar")["zarlar"].Select(z => (int)z).ToList();
        // Doubles count four times: [3,3] becomes [3,3,3,3].
        if (bs.zarlar[0] == bs.zarlar[1]) bs.zarlar.AddRange(bs.zarlar);
        var moves = new JArray();
        // Greedy play: each pass takes the first step that hits, if any, and otherwise the first
        // step in Steps' order. It goes on from that step's board until no legal step is left,
        // whether the dice are used up or the rest are blocked.
        for (Step s; (s = Steps(bs, !GameStateController.isPlayerWhite).OrderByDescending(x => x.Hit).FirstOrDefault()) != null; bs = s.After)
            moves.Add(new JObject { ["id"] = s.Id, ["pos"] = s.To });
        seat.Send(new JObject { ["tip"] = "oyunpul", ["pullar"] = moves });
        // Waits for the player's client to finish animating the Seat's moves and hand back the
        // turn. The predicted board is returned so G6 can compare it.
        Assert.True(Harness.RunUntil(() => Game.isPlayersTurn() && !B.isAPulMoving()));
        return bs;
    }

    /// <summary>Until the player holds dice: the Seat plays its turns, the player rolls with the roll button.</summary>
    void ToPlayersDice()
    {
        // Loops because a roll with no legal move passes the turn straight back to the Seat, as G3
        // checks.
        while (true)
        {
            if (!Game.isPlayersTurn()) SeatTurn();
            Assert.True(Harness.RunUntil(() => Game.zarButton.activeSelf));
            Harness.Run("click zarButton");
            seat.Wait("oyunzar");
            // Either dice appear on the player's board or the turn is lost, and the loop decides
            // which.
            Assert.True(Harness.RunUntil(() => Top.zarlar.Count > 0 || !Game.isPlayersTurn()));
            if (Game.isPlayersTurn()) return;
        }
    }

    /// <summary>The player's next legal step, dragged on the board: blots within the opponent's reach first.</summary>
    static void Drag()
    {
        int before = Top.zarlar.Count;
        bool w = GameStateController.isPlayerWhite;
        int[] mine = w ? Top.pul_b : Top.pul_s, theirs = w ? Top.pul_s : Top.pul_b;
        // Scores each legal step: 2 when the target holds none of the player's checkers, plus 1
        // when an opponent checker on the board is 1 to 6 pips away in its own direction. White
        // landing alone on 10 with a black checker on 14 scores 3, so lone blots in reach come
        // first to give the Seat hits.
        Step s = Steps(Top, w).OrderByDescending(x => (mine.Contains(x.To) ? 0 : 2) + (theirs.Any(p => p <= 24 && (p - x.To) * (w ? 1 : -1) is > 0 and <= 6) ? 1 : 0)).First();
        Harness.Run($"drag {s.From} {s.To}");
        // After a drag, either a die was used or the turn has already passed.
        Assert.True(!Game.isPlayersTurn() || Top.zarlar.Count < before);
    }

    static void PlayerTurn()
    {
        while (Game.isPlayersTurn() && Top.zarlar.Count > 0) Drag();
    }

    [Fact]
    public void G1_Table_set_up_waits_for_the_opponent_then_fills_names_and_counts_down()
    {
        Setup(Created);
        // The creator of the table plays white and moves first in the record before anyone joins.
        Assert.True(GameStateController.isPlayerWhite);
        Assert.True(B.gameRecord.Peek().isWhite);
        // The opening stacks show on the board: 2 on point 1, 5 on 12 and 5 on 6, and point 6 is
        // all black.
        Assert.Equal((2, 5, 5), (B.pulSiralari[B.s2c(1)].Count, B.pulSiralari[B.s2c(12)].Count, B.pulSiralari[B.s2c(6)].Count));
        Assert.True(B.pulSiralari[B.s2c(6)].All(p => !p.isWhite));
        Assert.True(Game.rakipBekleniyor.gameObject.activeSelf);
        Assert.Equal("Acemi Salonu", Game.topRoomName.text);
        seat.Send(Katil);
        Assert.True(Harness.RunUntil(() => Game.hemenOynaPopup.gameObject.activeSelf));
        // Gives the waiting notice time to close once the join has been handled.
        Harness.Frames(0.6f);
        Assert.False(Game.rakipBekleniyor.gameObject.activeSelf);
        Assert.Equal(GameSettings.myUser.Name.GetFirstName(), Game.playerName.text);
        Assert.Equal(SeatName(seat), Game.opponentName.text);
        Assert.Same(HTTPController.instance.guestImg, Game.opponentImage.sprite);
        // The table starts at 10 points, shown as "10" and "10 ML".
        Assert.Equal(("10", "10 ML"), (Game.score.text, Game.topScore.text));
        Assert.Equal(30, B.pulObjeleri.Count);
        Text countDown = Harness.Find<Text>("geriSayim");
        // The start countdown begins at 10 and drops by one after a second of frames.
        Assert.EndsWith("(10)", countDown.text);
        Harness.Frames(1f);
        Assert.EndsWith("(9)", countDown.text);
    }

    [Fact]
    public void G2_Start_closes_the_popup_and_gives_the_roll_button_to_the_side_to_move()
    {
        Setup(Started);
        Assert.True(Harness.RunUntil(() => !Game.hemenOynaPopup.gameObject.activeSelf));
        // The roll button goes only to the side named by sira.
        Assert.Equal(sira == "b", Game.zarButton.activeSelf);
    }

    [Fact]
    public void G3_Roll_with_autoZar_shows_both_the_dice_and_makes_them_the_moves()
    {
        Setup(Started, autoZar: true);
        // When black starts, the Seat plays first, so the next oyunzar is the player's own
        // automatic roll.
        if (sira == "s") SeatTurn();
        JArray zar = (JArray)seat.Wait("oyunzar")["zarlar"];
        Assert.True(Harness.RunUntil(() => Top.zarlar.Count > 0 || !Game.isPlayersTurn()));
        int a = (int)zar[0], b = (int)zar[1];
        // Each die face shows the number the server rolled.
        Assert.Equal((a.ToString(), b.ToString()), (Game.dice.images[0].GetComponentInChildren<Text>().text, Game.dice.images[1].GetComponentInChildren<Text>().text));
        Assert.True(Harness.Shows("[sound] zar"));
        // With autoZar on, the roll happens without the roll button ever being shown.
        Assert.False(Harness.Shows("[show] Canvas/GameStateController/zarButton"));
        // The dice only become moves if the roll left a legal move and the turn is still the
        // player's.
        if (Game.isPlayersTurn()) Assert.Equal(a == b ? new[] { a, b, a, b } : new[] { a, b }, Top.zarlar);
    }

    [Fact]
    public void G3_A_roll_with_no_legal_move_passes_the_turn()
    {
        Setup(Started);
        if (!Game.isPlayersTurn()) SeatTurn();
        Assert.True(Harness.RunUntil(() => Game.zarButton.activeSelf));
        // All 15 white checkers are put on the bar, and black takes points 1 to 6 with two
        // checkers each. White enters on the die's own value, so every entry point is blocked.
        Top.pul_b = Enumerable.Repeat(90, 15).ToArray();
        Top.pul_s = new[] { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 24, 24, 24 };
        Harness.Run("click zarButton");
        // The server gets a turn change with an empty move list.
        Assert.Empty((JArray)seat.Wait("oyunsira")["pullar"]);
        Assert.False(Game.isPlayersTurn());
    }

    [Fact]
    public void G4_Drag_glows_the_targets_puts_back_a_bad_drop_and_one_checker_uses_both_dice()
    {
        Setup(Started);
        ToPlayersDice();
        int[] before = (int[])Top.pul_b.Clone();
        // The most crowded white point is chosen, so a checker is there to drag. Moving 3 points
        // down is backwards for white and must be refused.
        int from = Top.pul_b.GroupBy(p => p).OrderByDescending(g => g.Count()).First().Key;
        Clear();
        Harness.Run($"drag {from} {from - 3}");
        // Every die that gives a legal step from that point must glow its target point.
        foreach (int z in Top.zarlar.Distinct().Where(z => Steps(Top, true).Any(s => s.From == from && s.To == from + z)))
            Assert.True(Harness.Shows($"/sira{B.s2c(from + z)}/glow"), "no glow on " + (from + z));
        Assert.Equal(before, Top.pul_b);
        // A refused drop pushes no new board state and leaves the board as it was.
        Assert.Single(B.gameRecord.Peek().boardInfos);
        Pul back = B.pulSiralari[B.s2c(from)].Peek();
        // The dropped checker goes back to its slot, allowing a small tolerance for its position.
        Assert.True(Vector2.Distance(back.transform.position, back.targetPos) < 11f);

        (Step s, Step t) Two() => Steps(Top, true).SelectMany(s => Steps(s.After, true).Where(t => t.Id == s.Id).Select(t => (s, t))).FirstOrDefault();
        var two = Two();
        // Up to five more turns are played until the dice allow such a pair.
        for (int turn = 0; two.t == null && turn < 5; turn++)   // dice that let no checker go on: another turn
        {
            PlayerTurn();
            seat.Wait("oyunsira");
            ToPlayersDice();
            before = (int[])Top.pul_b.Clone();
            two = Two();
        }
        Assert.NotNull(two.t);
        Harness.Run($"drag {two.s.From} {two.t.To}");
        // One drag across both dice counts as two moves: the start point loses a checker, the
        // middle point is unchanged and the end point gains one.
        Assert.Equal(new[] { -1, 0, 1 }, new[] { two.s.From, two.s.To, two.t.To }.Select(p => Top.pul_b.Count(x => x == p) - before.Count(x => x == p)));
        PlayerTurn();
        JArray pullar = (JArray)seat.Wait("oyunsira")["pullar"];
        // The server gets the middle point and then the end point as the first two moves.
        Assert.Equal(new[] { two.s.To, two.t.To }, pullar.Take(2).Select(p => (int)p["pos"]));
        Assert.False(Game.isPlayersTurn());
        Assert.False(Game.zarButton.activeSelf);
    }

    [Fact]
    public void G5_Revert_takes_back_the_last_move_and_only_the_kept_moves_are_sent()
    {
        Setup(Started);
        ToPlayersDice();
        int[] before = (int[])Top.pul_b.Clone();
        int dice = Top.zarlar.Count;
        Drag();
        Assert.True(B.revertButton.activeSelf);
        Harness.Run("click revertButton");
        Assert.Equal(before, Top.pul_b);
        // Revert gives back both the checker and the die it used.
        Assert.Equal(dice, Top.zarlar.Count);
        Assert.False(B.revertButton.activeSelf);
        PlayerTurn();
        // The move list has one entry per die, so the reverted move is not sent in addition to the
        // kept ones.
        Assert.Equal(dice, ((JArray)seat.Wait("oyunsira")["pullar"]).Count);
    }

    [Fact]
    public void G6_The_opponents_moves_and_hits_are_played_on_the_board_then_the_roll_button_comes()
    {
        Setup(Started);   // turns until the Seat (hits first) finds one of the player's blots
        // Round by round, the board predicted for the Seat's greedy turn must match what the
        // player's client shows. The test stops once a white checker reaches bar 90.
        for (int turn = 0; turn < 8; turn++)
        {
            ToPlayersDice();
            PlayerTurn();
            seat.Wait("oyunsira");
            BoardStateInfo after = SeatTurn();
            Assert.Equal(after.pul_b, Top.pul_b);
            Assert.Equal(after.pul_s, Top.pul_s);
            Assert.True(Game.zarButton.activeSelf);
            if (Top.pul_b.Contains(90))
            {
                // The bar's display stack holds as many white checkers as the board state has on
                // 90.
                Assert.Equal(Top.pul_b.Count(p => p == 90), B.pulSiralari[B.s2c(90)].Count(p => p.isWhite));
                return;
            }
        }
        Assert.Fail("the Seat never hit in eight turns");
    }

    [Fact]
    public void G7_Doubling_offer_accepted_doubles_the_score_rejected_ends_the_game()
    {
        Setup(Started);
        seat.Send("ikiyekatla");
        Assert.True(Harness.RunUntil(() => Game.ikiyeKatlaGeldi.gameObject.activeSelf));
        Harness.Run("click ikiyeKatlaKabulButton");
        seat.Wait("ikiyekatlakabul");
        // An accepted double takes the stake from 10 to 20.
        Assert.Equal(("20", "20 ML"), (Game.score.text, Game.topScore.text));
        Harness.Run("click ikiyeKatlaButton");
        seat.Wait("ikiyekatlat");
        // The Seat refuses the player's double with c "r", so white, the player, wins at the
        // doubled stake.
        seat.Send(new JObject { ["tip"] = "ikiyekatlac", ["c"] = "r" });
        JObject end = seat.Wait("oyunbitti");
        Assert.Equal(("b", "20"), ((string)end["kazanan"], (string)end["puan"]));
        Assert.True(Harness.RunUntil(() => Game.oyunBitti.gameObject.activeSelf));
        Assert.Equal("Oyunu kazandınız! 20 puan kazandınız.", Game.oyunBitti.text.text);
    }

    [Fact]
    public void G8_Oyun_olsun_offers_popups_refusal_and_acceptance_text()
    {
        Setup(Started);
        seat.Send("oyunolsun");
        Assert.True(Harness.RunUntil(() => Game.oyunOlsunMu.gameObject.activeSelf));
        Harness.Run("click oyunOlsunRedButton");
        seat.Wait("oyunolsunred");
        Harness.Run("click oyunOlsunButton");
        seat.Wait("oyunolsunt");
        // A "h" answer to the player's offer shows the refusal popup, and a "k" answer ends the
        // game with black, the Seat, winning.
        seat.Send(new JObject { ["tip"] = "oyunolsunc", ["c"] = "h" });
        Assert.True(Harness.RunUntil(() => Game.oyunOlsunRedPop.gameObject.activeSelf));
        Harness.Run("click oyunOlsunButton");
        seat.Wait("oyunolsunt");
        seat.Send(new JObject { ["tip"] = "oyunolsunc", ["c"] = "k" });
        Assert.Equal("s", (string)seat.Wait("oyunbitti")["kazanan"]);
        Assert.True(Harness.RunUntil(() => Game.oyunBitti.gameObject.activeSelf));
        Assert.Equal("Rakibiniz oyun olsun teklifinizi kabul etti. 10 puan kaybettiniz.", Game.oyunBitti.text.text);
    }

    [Fact]
    public void G9_Escape_after_the_start_opens_the_exit_popup_and_mars_olsun_ends_the_game_for_both()
    {
        Setup(Started);
        // Escape after the start opens the exit popup but stays in scene 2.
        Harness.Run("key Escape");
        Assert.True(Game.cikisPopup.gameObject.activeSelf);
        Assert.Equal(2, EngineHost.loadedLevel);
        Harness.Run("click marsOlsunButton");
        JObject end = seat.Wait("oyunbitti");
        // Mars olsun makes the player lose at twice the 10-point stake.
        Assert.Equal(("s", "20"), ((string)end["kazanan"], (string)end["puan"]));
        Assert.True(Harness.RunUntil(() => Game.oyunBitti.gameObject.activeSelf));
        Assert.Equal("Oyunu kaybettiniz. 20 puan kaybettiniz.", Game.oyunBitti.text.text);
    }

    [Fact]
    public void G10_Escape_closes_the_chat_first_then_leaves_an_unstarted_table_for_the_menu()
    {
        Setup(Seated);
        Harness.Run("click chatButton");
        Assert.True(Game.chat.isOpen);
        // The first Escape only closes the chat. The second one leaves the unstarted table, and
        // the Seat is told rakipayrildi.
        Harness.Run("key Escape");
        Assert.False(Game.chat.isOpen);
        Assert.Equal(2, EngineHost.loadedLevel);
        Harness.Run("key Escape");
        seat.Wait("rakipayrildi");
        Assert.True(Harness.RunUntil(() => EngineHost.loadedLevel == 1 && MenuManager.instance != null));
    }

    [Fact]
    public void G11_Game_over_shows_the_win_text_and_the_new_points_reach_the_menu()
    {
        Setup(Started);
        // The expected total is read before the game: the player's current points plus the 10 won.
        string points = (long.Parse(GameSettings.myUser.Money) + 10).ToString();
        seat.Send("oyunolsun");
        Assert.True(Harness.RunUntil(() => Game.oyunOlsunMu.gameObject.activeSelf));
        Harness.Run("click oyunOlsunKabulButton");
        Assert.True(Harness.RunUntil(() => GameSettings.myUser.Money == points));
        Assert.Equal("Oyunu kazandınız! 10 puan kazandınız.", Game.oyunBitti.text.text);
        Harness.Run("click masadanAyrilButton");
        Assert.True(Harness.RunUntil(() => EngineHost.loadedLevel == 1 && MenuManager.instance != null));
        Harness.Frames(0.1f);
        // The menu shows the new total in numberFormat form after returning to scene 1.
        Assert.Equal(long.Parse(points).numberFormat(), MenuManager.instance.mainMlText.text);
    }

    [Fact]
    public void G12_Play_again_once_both_ask_gives_a_fresh_board_and_a_new_start()
    {
        Setup(Started);
        ToPlayersDice();
        PlayerTurn();
        Harness.Run("click oyunOlsunButton");
        seat.Wait("oyunolsunt");
        seat.Send(new JObject { ["tip"] = "oyunolsunc", ["c"] = "k" });
        Assert.True(Harness.RunUntil(() => Game.oyunBitti.gameObject.activeSelf));
        Harness.Run("click tekrarOynaButton");
        // The player waits, and the board is not reset until the Seat also asks.
        Assert.True(Game.rakipBekleniyor.gameObject.activeSelf);
        seat.Wait("tekraroynat");
        // The player has already moved once, so the board still differs from a fresh one at this
        // point.
        Assert.NotEqual(WhiteStart, Top.pul_b);
        seat.Send("tekraroyna");
        // Once both sides ask, a fresh board and a new start popup appear.
        Assert.True(Harness.RunUntil(() => Game.hemenOynaPopup.gameObject.activeSelf && Top.pul_b.SequenceEqual(WhiteStart)));
        Assert.Equal((2, 5), (B.pulSiralari[B.s2c(1)].Count, B.pulSiralari[B.s2c(6)].Count));
        Harness.Run("click oyunBaslaButton");
        seat.Send("oyunbasla");
        seat.Wait("oyunbaslat");
        Assert.True(Harness.RunUntil(() => GameStateController.isGameStarted));
    }

    [Fact]
    public void G13_Join_request_while_waiting_rejected_then_accepted()
    {
        // Not quick, so a join needs the owner's answer and the Seat first gets katilmaok.
        Setup(Created, quick: false);
        seat.Send(Katil);
        seat.Wait("katilmaok");
        Assert.True(Harness.RunUntil(() => Game.girisIstekPop.gameObject.activeSelf));
        // the Seat's points include the day's first-login gift of 500 that its login reply leaves out
        Assert.Equal(SeatName(seat) + " oyununuza girmek istiyor. Puanı: " + (long.Parse((string)seat.User["puan"]) + 500).numberFormat(), Game.girisIstekPop.text.text);
        // A refusal closes the request popup and the table keeps waiting. A second request is then
        // accepted, and the joiner plays black.
        Harness.Run("click reddetButton");
        Assert.True(Harness.RunUntil(() => !Game.girisIstekPop.gameObject.activeSelf));
        Assert.True(Game.rakipBekleniyor.gameObject.activeSelf);
        seat.Send(Katil);
        Assert.True(Harness.RunUntil(() => Game.girisIstekPop.gameObject.activeSelf));
        Harness.Run("click kabulEtButton");
        Assert.Equal("s", (string)seat.Wait("oyun")["renk"]);
        Assert.True(Harness.RunUntil(() => Game.hemenOynaPopup.gameObject.activeSelf));
        Assert.Equal(SeatName(seat), Game.opponentName.text);
    }

    [Fact]
    public void G14_Table_chat_shows_own_lines_and_the_others_with_the_notice()
    {
        Setup(Seated);
        Harness.Run("click chatButton");
        Harness.Run("set chatInput Merhaba");
        Harness.Run("click chatSendButton");
        Assert.Equal("Merhaba", (string)seat.Wait("odaoyunmesaj")["mesaj"]);
        seat.Send(new JObject { ["tip"] = "odaoyunmesaj", ["mesaj"] = "Selam" });
        Assert.True(Harness.RunUntil(() => Game.chatNotif.gameObject.activeSelf));
        Assert.Equal("Selam", Game.chatNotifText.text);
        // The player's own line is prefixed with "Ben: ", and the other's line is shown as sent.
        Assert.Equal(new[] { "Ben: Merhaba", "Selam" }, EngineHost.FindAll("chatLine(Clone)").Select(g => g.GetComponent<Text>().text));
    }

    [Fact]
    public void G15_The_announcement_at_the_start_shows_in_its_popup()
    {
        Setup(Started);
        Assert.True(Game.duyuru.gameObject.activeSelf);
        // After the start, the duyuru popup is active and shows the announcement text.
        Assert.Equal("Duyuru metni", ((DuyuruPopup)Game.duyuru).text.text);
    }

    [Fact]
    public void G16_A_dropped_connection_shows_its_popup_and_returns_to_the_menu()
    {
        Setup(Started);
        // A second connection to the room port logs in with the player's own id and uhash. The
        // player's client then shows its baglanti popup.
        using (var again = new TcpClient("127.0.0.1", Harness.RoomPort))
        {
            var login = new JObject { ["tip"] = "login", ["id"] = GameSettings.myUser.Fuid, ["uhash"] = GameSettings.hashSecret };
            new StreamWriter(again.GetStream()) { AutoFlush = true }.WriteLine(login.ToString(Newtonsoft.Json.Formatting.None));
            Assert.True(Harness.RunUntil(() => Game.baglanti.gameObject.activeSelf));
        }
        // The popup's button takes the player back to the menu scene.
        Harness.Run("click baglantiButton");
        Assert.True(Harness.RunUntil(() => EngineHost.loadedLevel == 1 && MenuManager.instance != null));
    }

    [Fact]
    public void G17_A_move_the_server_refuses_brings_hatalipul_then_wakeup_restores_the_game()
    {
        // The opponent drops in the middle of the player's turn: the game ends on the server, and the player's
        // finished move is refused there (hatalipul); the client asks wakeup and gets the server's board back.
        Setup(Started);
        ToPlayersDice();
        Drag();
        seat.Dispose();
        // The Seat's disconnect ends the game on the player's screen before the player's turn is
        // over.
        Assert.True(Harness.RunUntil(() => Game.oyunBitti.gameObject.activeSelf));
        PlayerTurn();
        // The client sends wakeup and gets the server's opening board back.
        Assert.True(Harness.RunUntil(() => Harness.Shows("\"tip\":\"wakeup\"") && Top.pul_b.SequenceEqual(WhiteStart)));
        Assert.True(Harness.Shows("\"tip\":\"hatalipul\""));
        // The restored board replaces the local move history, leaving one state and the opening
        // stacks.
        Assert.Single(B.gameRecord.Peek().boardInfos);
        Assert.Equal(2, B.pulSiralari[B.s2c(1)].Count);
    }
}
