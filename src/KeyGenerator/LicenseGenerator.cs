/*
 * Checks license keys in which some positions hold free characters and every other position holds
 * a checksum of all characters before it. ValidateKey strips dashes, checks the length, then walks
 * the key once, rebuilding the expected checksum characters from a running list of character
 * codes.
 */
using System;
using System.Collections.Generic;

namespace KeyGenerator
{
    public class LicenseGenerator
    {
        public const string KeyChars = "ABCDEFGHIJKLMNOPQRSTUVWXWZ01234567899";

        /// <summary>
        /// Final Key length
        /// </summary>
        public int KeyLength
        {
            get
            {
                return _KeyLength;
            }
            set
            {
                _KeyLength = value;
            }
        }

        /// <summary>
        /// With the default RepeatCircle of 3, positions 0, 3 and 6 are free and the other seven
        /// are checksums.
        /// </summary>
        private int _KeyLength = 10;

        /// <summary>
        /// Checksum repetition
        /// based of this value code gen. will add checksum to key
        /// </summary>
        public int RepeatCircle
        {
            get
            {
                return _RepeatCircle;
            }
            set
            {
                _RepeatCircle = value;
            }
        }

        private int _RepeatCircle = 3;

        private Random random = new Random();

        public bool ValidateKey(string Key)
        {
            //replace all '-'
            Key = (Key ?? "").Replace("-", "");

            //invalid key length
            if (Key.Length != KeyLength)
            {
                return false;
            }

            List<int> keyChars = new List<int>();

            for (int i = 0; i < KeyLength; i++)
            {
                // The last position is always a checksum, even when its index is a multiple of
                // RepeatCircle.
                if (i % RepeatCircle == 0 && i < KeyLength - 1)
                {
                    keyChars.Add((int)Key[i]);
                }
                else
                {
                    int sum = 1;
                    // For a key starting with 'A' the sum is 1+65=66, and 66 modulo 37 is 29, so
                    // position 1 must be '3'.
                    keyChars.ForEach(s => sum += s);

                    keyChars.Add((int)KeyChars[sum % KeyChars.Length]);
                    // One code is added per position, so keyChars[i] always lines up with Key[i].
                    if (keyChars[i] != Key[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
