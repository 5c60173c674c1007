/*
 * Holds a user's name, level and password, the password as a SecureString that
 * ConvertToSecureString builds from plain text one character at a time.
 */
using System.Security;

namespace BelroLia.Model.Users
{
    public class User
    {
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        /// <summary>
        /// One of the UserLevels values, or 0 for a guest.
        /// </summary>
        public int UserLevel { get; set; }

        public static SecureString ConvertToSecureString(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            // After this, any attempt to change the returned password throws.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
