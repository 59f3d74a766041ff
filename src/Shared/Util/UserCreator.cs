using System;

namespace Ghost.Shared.Util
{
    /// <summary>
    /// Makes six-character IDs of upper-case letters and digits.
    /// </summary>
    public class UserCreator
    {
        private static readonly string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Characters a user may type for an ID; lower case is accepted and upper-cased later.
        /// </summary>
        public static string AvailableChar()
        {
            return chars + "abcdefghijklmnopqrstuvwxyz";
        }

        public string Create()
        {
            Random random = new Random();
            char[] user = new char[6];
            for (int index = 0; index < user.Length; ++index)
            {
                user[index] = chars[random.Next(chars.Length)];
            }
            return new string(user);
        }
    }
}
