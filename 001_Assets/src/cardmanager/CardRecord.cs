using System;

/// <summary>
/// What the player owns of one card: its level and how many copies are held towards the next level.
/// </summary>
[Serializable]
public class CardRecord
{
    public CardRecord(string guid, int level, int amount)
    {
        GUID = guid;
        Level = level;
        Amount = amount;
    }

    public string GUID { get; set; }
    public int Level { get; set; }
    public int Amount { get; set; }
}
