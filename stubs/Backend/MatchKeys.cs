// Stands in for the game backend: the secrets that it and the dedicated race server both derive from one match key.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalnovia.Backend
{
    public static class MatchKeys
    {
        public const string k_matchKeyVariable = "ZALNOVIA_MATCH_KEY";
        public const string k_serverIdVariable = "ZALNOVIA_SERVER_ID";
        public const string k_defaultServerId = "LOCALSRV";

        // The proof-of-identity secret of a player slot (0 or 1) in the race instance sessionId: a GUID, 32 hex digits once '-' is removed.
        public static string PlayerSecret(string matchKey, int sessionId, int playerId)
        {
            return Derive(matchKey, "player:" + sessionId + ":" + playerId);
        }

        // The token the race instance sessionId sends as "Authorization: Bearer" to /service/api/game/startmatch and endmatch.
        public static string ServiceToken(string matchKey, int sessionId)
        {
            return Derive(matchKey, "service:" + sessionId);
        }

        private static string Derive(string matchKey, string label)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(matchKey)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(label));
                return new Guid(hash.AsSpan(0, 16)).ToString();
            }
        }
    }
}
