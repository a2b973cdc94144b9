/*
 * Carries a login result read from JSON (user name, access token, lifetime in seconds) and stores
 * it in application settings. Setting ExpiresIn also fixes an absolute expiry time measured from
 * the local clock at the moment of assignment. Save writes the name, a Base64 form of the token
 * and the expiry, then commits. Load reverses this and sets Token to null when no key is stored,
 * but it leaves expiresIn untouched, so after Load only ExpiredDateTime reflects the stored
 * expiry.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace SeltaDex
{
    public class User
    {
        DateTime expiresDateTime;
        int expiresIn;

        [JsonProperty(PropertyName = "username")]
        internal string UserName { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        internal int ExpiresIn
        {
            get
            {
                return expiresIn;
            }
            set
            {
                expiresIn = value;
                // For example, an expires_in of 3600 read at 10:00 gives an expiry of 11:00 that
                // day.
                expiresDateTime = DateTime.Now.AddSeconds(expiresIn);
            }
        }

        [JsonIgnore]
        public DateTime ExpiredDateTime
        {
            get
            {
                return expiresDateTime;
            }
        }

        internal void Save()
        {
            Properties.Settings.Default.username= UserName;
            // Save needs a non-null Token, because GetBytes throws on null; ASCII encoding turns
            // non-ASCII characters into '?', so such characters do not come back through Load.
            string encodedToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(Token));
            Properties.Settings.Default.key = encodedToken;
            Properties.Settings.Default.expired = this.ExpiredDateTime;
            Properties.Settings.Default.Save();
        }

        public void Load()
        {
            UserName = Properties.Settings.Default.username;
            if (string.IsNullOrEmpty(Properties.Settings.Default.key))
            {
                Token = null;
            }
            else
            {
                byte[] base64EncodedBytes = Convert.FromBase64String(Properties.Settings.Default.key);
                Token = Encoding.ASCII.GetString(base64EncodedBytes);
            }
            expiresDateTime = Properties.Settings.Default.expired;
        }
    }
}
