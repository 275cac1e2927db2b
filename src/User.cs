/*
 * Mutable player record whose properties wrap private fields, filled from a positional string
 * array by ParseWithParams. The parser sets only part of the record: JoinDate, Level, GamesLeft,
 * TopScore, TotalGames, WinPercentage and Fuid keep their default values unless assigned
 * elsewhere.
 */
using System;

public class User
{
	public int WonGameCount
	{
		get{return wonGameCount;}
		set{wonGameCount = value;}
	}
	public int LostGameCount
	{
		get{return lostGameCount;}
		set{lostGameCount = value;}
	}
	public String SocketId
	{
		get{return socketId;}
		set{socketId = value;}
	}
	public String LobbyName
	{
		get{return lobbyName;}
		set{lobbyName = value;}
	}
	public bool IsSoundOn
	{
		get{return isSoundOn;}
		set{isSoundOn = value;}
	}
	public bool IsInviteOn
	{
		get{return isInviteOn;}
		set{isInviteOn = value;}
	}
	public int DailyGift
	{
		get{return dailyGift;}
		set{dailyGift = value;}
	}
	public bool MadeTransaction
	{
		get{return madeTransaction;}
		set{madeTransaction = value;}
	}
	public bool HaveGift
	{
		get{return haveGift;}
		set{haveGift = value;}
	}
	public string Name
	{
		get { return name; }
		set { name = value; }
	}
	public string Fuid
	{
		get { return fuid; }
		set { fuid = value; }	
	}
	public String Money
	{
		get{return money;}
		set{money = value;}
	}
	public String Experience
	{
		get{return experience;}
		set{experience = value;}
	}
	public bool IsVip
	{
		get{return isVip;}
		set{isVip = value;}
	}
	public String JoinDate
	{
		get{return joinDate;}
		set{joinDate = value;}
	}
	public String Level
	{
		get{return level;}
		set{level = value;}
	}
	public int GamesLeft
	{
		get{return gamesLeft;}
		set{gamesLeft = value;}
	}
	
	public String TopScore
	{
		get{return topScore;}
		set{topScore = value;}
	}
	
	public int TotalGames
	{
		get{return totalGames;}
		set{totalGames = value;}
	}	
	
	public float WinPercentage
	{
		get{return winPercentage;}
		set{winPercentage = value;}
	}
	
	private int wonGameCount;
	private int lostGameCount;
	private string socketId;
	private string lobbyName;
	private bool isSoundOn;
	private bool isInviteOn;
	private int dailyGift;
	private bool madeTransaction;
	private bool haveGift;
	private string name;
	private string fuid;
	private string joinDate;
	private String money;
	private String experience;
	private bool isVip;
	private String level;
	private int gamesLeft;
	private string topScore;
	private int totalGames;
	private float winPercentage;


	
	/// <summary>
	/// With fewer than 17 items, returns a User with all defaults: null strings, zeros and false.
	/// Items 2, 3, 8 and 10 are not read. Flags count as true only for the integer 1, so "0" or "2"
	/// gives false. int.Parse throws FormatException on non-numeric text.
	/// </summary>
	public static User ParseWithParams(string[] parameters)
	{
		User player = new User();
		
		if(parameters.Length >= 17)
		{
			// The name is the first two items joined by a space after decoding. For example,
			// "Ay]s[e" and "Y" give "Ayşe Y".
			player.Name = Utils.FixTurkishCharacters(parameters[0]);
		    player.Name += " " + Utils.FixTurkishCharacters(parameters[1]);
			player.Money = parameters[4];
			player.Experience = parameters[5];
			// Assigns the backing fields directly, with the same effect as the properties because
			// the setters only store the value.
			player.wonGameCount = int.Parse(parameters[6]);
			player.lostGameCount = int.Parse(parameters[7]);
			player.socketId = parameters[9];
			player.lobbyName = parameters[11];
			player.isSoundOn = (int.Parse(parameters[12]) == 1);
			player.isInviteOn = (int.Parse(parameters[13]) == 1);
			player.dailyGift = int.Parse(parameters[14]);
			player.madeTransaction = (int.Parse(parameters[15]) == 1);
			player.isVip = (int.Parse(parameters[16]) == 1);
			// The length test short-circuits, so an array of exactly 17 items leaves haveGift
			// false instead of indexing past the end.
			player.haveGift =  parameters.Length > 17 && (int.Parse(parameters[17]) == 1);
		}
		
		return player;
	}
}
