namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    using Microsoft.Win32;
    using System;
    using System.Security.Cryptography;
    using System.Text;

    internal class UserId
    {
        private string regKey;

        public UserId(string registryKey)
        {
            this.regKey = registryKey;
        }

        /// <summary>
        /// The raw id stays in the registry and only its SHA-256 hex digest leaves this class,
        /// giving a stable pseudonymous id per Windows user.
        /// </summary>
        public string GetHashedUserId()
        {
            string userId;
            if (!this.ReadStringFromRegistry(this.regKey, RegistryConstants.UserId, out userId) || string.IsNullOrEmpty(userId))
            {
                // The generated GUID is read back rather than used directly, so the returned id
                // always matches what persisted. Only when nothing can be read back is it used as is.
                string newUserId = Guid.NewGuid().ToString();
                if (this.WriteStringToRegistry(regKey, RegistryConstants.UserId, newUserId))
                {
                    this.ReadStringFromRegistry(this.regKey, RegistryConstants.UserId, out userId);
                }
                userId = userId ?? newUserId;
            }

            return this.CreateHash(userId);
        }

        private string CreateHash(string source)
        {
            StringBuilder sBuilder = new StringBuilder();

            // Produces 64 lowercase hex characters, two per hash byte.
            byte[] hash;
            using (var sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(source));
            }
            foreach (var b in hash)
            {
                sBuilder.Append(b.ToString("x2"));
            }

            return sBuilder.ToString();
        }

        private bool ReadStringFromRegistry(string keyName, string valueName, out string value)
        {
            value = null;

            try
            {
                // A non-string value of the same name throws on the cast and is reported as not
                // found, which leads to it being replaced.
                var readRegistry = (string)Registry.GetValue(keyName, valueName, null);
                if (readRegistry != null)
                {
                    value = readRegistry;
                    return true;
                }
            }
            catch (Exception)
            {
                return false; //Registry read throws if there is no registry key, this value is then generated 
            }
            return false;
        }

        private bool WriteStringToRegistry(string keyName, string valueName, string value)
        {
            try
            {
                Registry.SetValue(keyName, valueName, value);
            }
            catch (Exception) //Registry write can throw
            {
                return false;
            }
            return true;
        }
    }
}
