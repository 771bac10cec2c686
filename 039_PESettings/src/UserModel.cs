/*
 * Holds the user name, password and serial number. Setters pass a non-empty check to
 * SetPropertyIf, and the name and password setters then copy the property's current value into
 * static UserHelper, so a rejected empty value still re-sends the kept one. Both name and password
 * fields start from non-empty built-in defaults.
 */
using System;
using PECore;
using PEAccessService;

namespace PESettings
{
    [Serializable]
    public class UserModel : ModelBase
    {
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                this.SetPropertyIf(!string.IsNullOrEmpty(value), ref username, value, nameof(Username));
                UserHelper.Username = this.Username;
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialnumber;
            }
            set
            {
                this.SetPropertyIf(!string.IsNullOrEmpty(value), ref serialnumber, value, nameof(SerialNumber));
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                this.SetPropertyIf(!string.IsNullOrEmpty(value), ref password, value, nameof(Password));
                UserHelper.Password = this.Password;
            }
        }

        private string username = "public";
        private string password = "public";
        string serialnumber = string.Empty;

        /// <summary>
        /// Copies the name and password through the setters, which also pushes them into
        /// UserHelper.
        /// </summary>
        public override object Clone()
        {
            return new UserModel()
            {
                Username = this.Username,
                Password = this.Password,
            };
        }

        /// <summary>
        /// Typed wrapper over Clone so callers need no cast.
        /// </summary>
        public UserModel CloneThis()
        {
            return (UserModel)this.Clone();
        }
    }
}
