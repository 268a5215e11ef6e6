/*
 * Holds one pending score tally that Hud pays out into the game score over time, scaled by its
 * multiplier.
 */
namespace DoomCottage
{
    class Counter
    {
        public long score;
        public long multiplier;
        public int timer;

        public Counter(long sc, long m)
        {
            score = sc;
            multiplier = m;
        }
    }
}
