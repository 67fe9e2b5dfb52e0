using System.Text;

namespace Beldevo.Year_2021_Rep.Unity
{
    /// <summary>
    /// Derives an 8-character key from a sign: a generator seeded with the sign picks its
    /// characters, so whoever has the sign rebuilds the same key.
    /// </summary>
    public class RandomUtils
    {
        private static readonly RandomUtils instance = new RandomUtils();

        public static RandomUtils getInstance()
        {
            return instance;
        }

        public string getPassword(string sign)
        {
            int seed = 0;
            foreach (char c in sign)
            {
                seed = (seed * 31 + c) & 0x7FFFFFFF;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 8; i++)
            {
                seed = (seed * 1103515245 + 12345) & 0x7FFFFFFF;
                sb.Append(sign[seed % sign.Length]);
            }
            return sb.ToString();
        }
    }
}
