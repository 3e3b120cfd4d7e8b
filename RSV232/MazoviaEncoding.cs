/*
 * Maps text to and from the single-byte Mazovia code page through two parallel tables: a
 * character's index in polskie selects the byte at the same index in kody, and decoding searches
 * the other way. One character always gives one byte, so every count equals its input length.
 */
using System.Text;

namespace RSV232
{
    /// <summary>
    /// Strona kodowa Mazovia, w której drukarki fiskalne przyjmują polskie litery. Znaki ASCII
    /// przechodzą bez zmian, pozostałe spoza tablicy zamieniane są na '?'.
    /// </summary>
    public class MazoviaEncoding : Encoding
    {
        const string polskie = "ąćĄĘęłĆŚŁśŹŻóÓńŃźż";
        /// <summary>
        /// Same length and order as polskie: 'ł' is at index 5, so it encodes as 0x92.
        /// </summary>
        static readonly byte[] kody = { 0x86, 0x8D, 0x8F, 0x90, 0x91, 0x92, 0x95, 0x98, 0x9C, 0x9E, 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7 };

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return count;
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            for (int i = 0; i < charCount; i++)
            {
                char c = chars[charIndex + i];
                int p = polskie.IndexOf(c);
                // The ASCII test runs first; any other unmapped char, each surrogate half
                // included, becomes one '?'.
                bytes[byteIndex + i] = c < 0x80 ? (byte)c : p >= 0 ? kody[p] : (byte)'?';
            }
            return charCount;
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return count;
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            for (int i = 0; i < byteCount; i++)
            {
                byte b = bytes[byteIndex + i];
                int p = System.Array.IndexOf(kody, b);
                // Unmapped bytes from 0x80 up decode to '?'.
                chars[charIndex + i] = b < 0x80 ? (char)b : p >= 0 ? polskie[p] : '?';
            }
            return byteCount;
        }

        public override int GetMaxByteCount(int charCount)
        {
            return charCount;
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return byteCount;
        }
    }
}
