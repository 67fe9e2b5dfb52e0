/*
 * Turns bytes into upper-case hex text, two characters per byte: {0x0A, 0xFF} becomes "0AFF", and
 * an empty array gives an empty string.
 */
using System.Text;

namespace Beldevo.Year_2021_Rep.Unity
{
    public class base16Encoder
    {
        /// <summary>
        /// Upper-case hex, two characters a byte.
        /// </summary>
        public string encodeBuffer(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder(buffer.Length * 2);
            foreach (byte b in buffer)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
