/*
 * Notification account settings. Password holds the encrypted form made by GetPasswordEncrypted,
 * and GetPasswordDecrypted reverses it with the same fixed key constant. Changing that constant
 * makes stored passwords undecryptable.
 */
namespace AEPShared.Classes.Options
{
    public class OptionsNotifications
    {
        private const string cEncryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        public enum AccountTypes
        {
            Standard,
            Custom
        }

        public AccountTypes AccountType { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool EnableSSL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }


        public OptionsNotifications()
        {
            AccountType = AccountTypes.Standard;
            Host = "";
            // 25 is the standard SMTP port, and SSL starts off.
            Port = 25;
            EnableSSL = false;
            UserName = "";
            Password = "";
        }

        public static string GetPasswordEncrypted(string password)
        {
            return AESEncryption.Encrypt(password, cEncryptionPassword);
        }

        public string GetPasswordDecrypted()
        {
            // A null or empty stored password gives "" without calling Decrypt.
            if (string.IsNullOrEmpty(Password))
            {
                return "";
            }

            return AESEncryption.Decrypt(Password, cEncryptionPassword);
        }
    }
}
