/*
 * Names a card by GUID string, with a level that defaults to 1.
 */
using System;

namespace QuaroLia
{
    [Serializable()]
    public class CardIdentifier
    {
        public string Guid;
        public int Level = 1;
    }
}
