/*
 * Plain data holder for one car's player: id, nickname, kills, rank with time, XP, level and bot
 * or client flags.
 */
using UnityEngine;

public class CarInfo : MonoBehaviour {

	public int actorID;
	public string nickname = "";
	
	public int killsWon;

	public int rankWon;
	public double rankWonElapsedTime;

	public int xpEarned;
	public int curXP;
	public int curLevel;

	public bool isBot;
	public bool isClient;
}
