/*
 * An immutable pair of the tyre type used and the time recorded for one qualifying run.
 */
using QuaroLia;

namespace QuaroLia
{
    public struct QualifyingRun
    {
        public readonly ETyreType Tyres;
        public readonly float Time;

        public QualifyingRun(ETyreType tyres, float time)
        {
            Tyres = tyres;
            Time = time;
        }
    }
}
