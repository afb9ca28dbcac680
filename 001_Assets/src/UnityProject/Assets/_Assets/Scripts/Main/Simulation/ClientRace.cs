/*
 * Declares an empty ClientRaceEvents class in the QuaroLia namespace.
 */
using QuaroLia.Messages;

namespace QuaroLia
{
    public class ClientRaceEvents
    {
    }

}
