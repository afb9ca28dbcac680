/*
 * Holds a player's name, flag count and social ID; FakeUserName makes a six-digit guest name, such
 * as Guest000042, from a time-seeded random number.
 */
using System;

public class UserData
{
	public string	UserName;
	public int		FlagCount;

	public long		SocialID;

	public UserData()
	{
	}

	public static string FakeUserName()
	{
		int seed = (int)DateTime.UtcNow.Ticks;
		var rand = new Random( seed );
		int number = rand.Next( 999999 );
		return "Guest" + number.ToString( "000000" );
	}
}
