/*
 * Sends the user's credentials to the account service in two POST calls, one for user details and
 * one for this machine's licence, and turns each reply into a model. Both methods return null for
 * empty or default "public" credentials before any request is made. Otherwise they return a model
 * that stays empty when the reply yields nothing usable. Whether each request failed at the
 * network level is left in RequestService.LastRequestFailed for the caller to read.
 */
using System;
using System.Collections.Specialized;
using PECore;

namespace PEAccessService
{
    public class AccessService
    {
        private static string UserInfoUrl =>
            RequestService.ServerBaseUrl + "queries/get_user.php";
        private static string UserLicenseUrl =>
            RequestService.ServerBaseUrl + "queries/get_license.php";

        public UserModel GetUser(string username, string password)
        {
            UserModel parsedUserModel = new UserModel();

            // Бързо се прекратява при липсващи/служебни данни.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return null;
            if (username == "public" || password == "public")
                return null;

            TryExecute.ThisCode(() =>
            {
                string[] userInfo = RequestService.PostRespond(UserInfoUrl,
                    new NameValueCollection()
                    {
                        { "type", "info-for-parse" },
                        { "user", username },
                        { "pass", password }
                    })
                    .Split('|');

                // The reply is split on pipes and Group reads index 6, so more than six parts are
                // needed; for example "a|b|c|d|e|f|g" has seven parts and Group becomes "g". With
                // fewer parts the model keeps its empty fields.
                if (userInfo.Length > 6)
                {
                    parsedUserModel.Id = userInfo[(int)UserIdValues.Id];
                    parsedUserModel.FirstName = userInfo[(int)UserIdValues.FirstName];
                    parsedUserModel.LastName = userInfo[(int)UserIdValues.LastName];
                    parsedUserModel.Group = userInfo[(int)UserIdValues.Group];
                }
            }, "GetUser");

            return parsedUserModel;
        }

        public LicenseModel GetLicenseModel(string username, string password, string program, string id)
        {
            LicenseModel license = new LicenseModel();

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return null;
            if (username == "public" || password == "public")
                return null;

            TryExecute.ThisCode(() =>
            {
                string licenseString = RequestService.PostRespond(UserLicenseUrl,
                    new NameValueCollection()
                    {
                        { "type", "get_lic" },
                        { "user", username },
                        { "pass", password },
                        { "program", program ?? string.Empty},
                        { "serial", id ?? string.Empty},
                    });
                // Any non-null reply, even an empty string, is stored still encrypted; UserHelper
                // treats an empty value as no answer.
                if (licenseString != null)
                {
                    license.CryptedHardDiskId = licenseString;
                }
            }, "GetLicenseModel");

            return license;
        }
    }
}
