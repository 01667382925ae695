using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace RUser
{
    /// <summary>
    /// Generates and verifies user keys based on a username string
    /// </summary>
    public static class User
    {
        #region Utilities

        /// <summary>
        /// Create a key from a string
        /// </summary>
        /// <param name="username">string</param>
        /// <returns>string</returns>
        public static string ToUserKey(string username)
        {
            // The name is trimmed but has no application prefix here, while VerifyUser hashes the
            // prefix plus the trimmed name, so a key only verifies if the prefix was part of the
            // string passed in.
            byte[] data = GetHash(username.Trim());
            StringBuilder sb = new StringBuilder();
            
            // MD5 yields 16 bytes and the loop stops 8 short, so only bytes 0-7 are encoded, as
            // two 7-character groups that make a 14-character key.
            for (int j = 0; j < data.Length - 8; j += 4)
            {
                string s = LongNum.GetCode(data[j], data[j + 1], data[j + 2], data[j + 3]);
                sb.Append(s);

            }
     
            return sb.ToString();
        }

        /// <summary>
        /// Return bool if key and username is valid
        /// </summary>
        /// <param name="username">string</param>
        /// <param name="key">string</param>
        /// <returns>bool</returns>
        public static bool VerifyIflowUser(string username, string key)
        {
            return VerifyUser("IF", username, key);
        }

        /// <summary>
        /// Return bool if key and username is valid
        /// </summary>
        /// <param name="username">string</param>
        /// <param name="key">string</param>
        /// <returns>bool</returns>
        public static bool VerifyUser(string username, string key)
        {
            return VerifyUser("D2N", username, key);
        }

        /// <summary>
        /// Return bool if key and username is valid
        /// </summary>
        /// <param name="username">string</param>
        /// <param name="key">string</param>
        /// <returns>bool</returns>
        static bool VerifyUser(string appname, string username, string key)
        {

            // Encoding.ASCII turns each non-ASCII character into '?', so names that differ only in
            // such characters give the same hash and key.
            byte[] hashkey = GetHash(appname+username.Trim());

            // Four bytes per 7 characters, rounded down: a 14-character key gives 8 bytes.
            byte[] inp_key = new byte[4 * key.Length / 7];

            int bytec = 0;

            // A trailing group shorter than 7 characters makes Substring throw, which is caught
            // below and reported as invalid.
            for (int t = 0; t < key.Length - 1; t += 7)
            {
                byte[] b;
                try
                {
                    b = LongNum.GetNumberFrom7Code(key.Substring(t, 7));
                }
                catch (Exception)
                {
                    return false;
                }

                inp_key[bytec] = b[0];
                inp_key[bytec + 1] = b[1];
                inp_key[bytec + 2] = b[2];
                inp_key[bytec + 3] = b[3];
                bytec += 4;

            }

            // Only a key that decodes to exactly 8 bytes, half the MD5 length, can match. An empty
            // key decodes to 0 bytes and fails here.
            if (hashkey.Length / 2 != inp_key.Length)
            {
                return false;
            }
            // Compares each decoded byte with the hash byte at the same index, so only the first 8
            // hash bytes are checked.
            bool ok = !inp_key.Where((t, i) => hashkey[i] != t).Any();

            return ok;
        }

        /// <summary>
        /// Return byte array from string
        /// </summary>
        /// <param name="username">string</param>
        /// <returns>hash</returns>
        static byte[] GetHash(string username)
        {
            var md5 = MD5.Create();
            byte[] unhashed_data = Encoding.ASCII.GetBytes(username);

            byte[] hashed_data = md5.ComputeHash(unhashed_data);
            return hashed_data;
        }
        #endregion
    }

    /// <summary>
    /// Generates encoded 7 character strings 
    /// </summary>
    static class LongNum
    {
        private const string enc = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        
        /// <summary>
        /// Writes the number in base 32, most significant digit first. For example, 40 is 1*32+8,
        /// which gives "3A".
        /// </summary>
        private static string GetCode(uint inpNumber)
        {
            if (inpNumber < 32)
            {
                return enc.Substring((int)inpNumber, 1);
            }
            long z;
            uint x = (uint)Math.DivRem(inpNumber, 32, out z);
            return GetCode(x) + GetCode((uint)z);

        }

        /// <summary>
        /// Returns the bytes of the number encoded in a code string
        /// </summary>
        /// <param name="inp">string</param>
        /// <returns>byte[]</returns>
        public static byte[] GetNumberFrom7Code(string inp)
        {
            //inverse of GetCode
            if (inp.Length > 7)
            {
                throw new Exception("Invalid code length");
            }
            // Reads the string right to left, weighting the j-th character from the end by 32^j.
            // For example, "222223A" gives 1*32+8 = 40.
            uint tot = 0;
            int k = inp.Length - 1;
            for (int j = 0; j < inp.Length; j++)
            {
                int x = LookupNumber(inp.Substring(k, 1));
                if (j == 0)
                {
                    tot += (uint)x;
                }
                else
                {
                    tot = (uint)(tot + x * Math.Pow(32, j));

                }
                k--;
            }  
            // BitConverter uses the same machine byte order as ToUInt32 in GetCode, so the four
            // bytes come back in their input order.
            return BitConverter.GetBytes(tot);
        }
        
        /// <summary>
        /// Return int for string character
        /// </summary>
        /// <param name="s">string</param>
        /// <returns>int</returns>
        static int LookupNumber(string s)
        {
           return enc.IndexOf(s, StringComparison.Ordinal);
        }

        /// <summary>
        /// Return encoded string of 7 characters for 4 input bytes
        /// </summary>
        /// <param name="inp1">byte</param>
        /// <param name="inp2">byte</param>
        /// <param name="inp3">byte</param>
        /// <param name="inp4">byte</param>
        /// <returns></returns>
        public static string GetCode(byte inp1, byte inp2, byte inp3, byte inp4)
        {
            // A uint is below 32^7, so it never needs more than 7 digits. Padding with '2', the
            // zero digit, keeps every group exactly 7 characters wide.
            return GetCode(BitConverter.ToUInt32(new[] { inp1, inp2, inp3, inp4 }, 0)).PadLeft(7, '2');
        }
    }
}
