namespace Brimeto.Technology.TrimBim.Tools
{
#pragma warning disable 1591
    /// <summary>
    ///Pseudo random number generator
    ///Usage:
    ///  XorShiftRandom randomGenerator = new XorShiftRandom (150);
    ///  loop {
    ///      double r = randomGenerator.NextDouble ();
    ///  }
    /// </summary>
    internal class XorShiftRandom
    {
        ulong x_;
        ulong y_;

        const double DOUBLE_UNIT = 0.000000000465661287307739257812500000; // 2 ^ -31

        /// <param name="seed">
        /// Refer : http://stackoverflow.com/questions/3049466/design-randomness-in-a-bottling-game
        /// </param>
        public XorShiftRandom(int seed)
        {
            // Use non zero seeds
            x_ = 0x12345678 ^ (ulong)seed;
            y_ = 0x9ABCDEF0 ^ (ulong)seed;
        }

        public double NextDouble()
        {
            double ret;
            ulong yCached = y_;

                // xorshift algo (Marsaglia) : http://en.wikipedia.org/wiki/Xorshift
                x_ = x_ ^ (x_ << 23); // a
                ulong u = x_ ^ y_ ^ (x_ >> 17) ^ (y_ >> 26); // b, c
                ulong rNew = u + y_; // Use a + when possible over | for mantain better randomness distribution.

                // Only the low 31 bits are kept, so the largest result is (2^31 - 1) * 2^-31, just
                // below 1.
                ret = DOUBLE_UNIT * (0x7fffffff & rNew); // Return value interval between [0, 1)

            // Twist the random values around so that (x, y) keep transforming.
            {
                // The pair shifts along: the old y becomes x and the new mix becomes y, so both
                // words feed the next call.
                x_ = yCached;
                y_ = u;
            }

            return ret;
        }

        public int Next(int low, int high)
        {
            // Yields values in [low, high) when high > low; equal bounds always return low.
            return low + (int)((this.NextDouble() * (high - low)));
        }
    }
#pragma warning restore 1591
}
