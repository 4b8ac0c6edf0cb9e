/*
 * Keeps the signed-in user's account, OAuth tokens and user properties, and decides whether a
 * session counts as logged in. Login clears everything, saves the credentials and asks the login
 * service for the profile, which is then stored alongside the credentials. Tokens are fetched
 * lazily. Reading AccessTokenInfo reuses the stored access token until its expiry, counted from
 * the static AccessTokenCreated, has passed. After that it calls GetAccessToken, which trades the
 * refresh token for a new access token and falls back once to a password grant through
 * GetRefreshToken. Two-factor state comes from secure storage, so IsLoggedIn needs a stored token
 * whenever the account has two-factor on.
 */
using ProjectHours.Services;
using ProjectHours.Security;
using ProjectHoursApp.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using ProjectHoursApp.Model;
using System.Net.Http;
using Xamarin.Essentials;

namespace ProjectHours
{
    public class LoginManager
    {
        /// <summary>
        /// Time the current access token was requested. It is static, so every LoginManager
        /// instance shares it. It is not persisted, so after a restart it is DateTime.MinValue and
        /// the first AccessTokenInfo read treats the stored token as expired.
        /// </summary>
        public static DateTime AccessTokenCreated;

        public LoginManager()
        {
        }


        /// <summary>
        /// Any previous session is wiped first, so a failed attempt leaves no old account or tokens
        /// behind. The false argument skips the two-factor check in callLoginService.
        /// </summary>
        public bool Login(string username, string password)
        {
            RemoveUserDetailsAndTokens();
            return callLoginService(username, password, false);
        }

        /// <summary>
        /// Runs at startup. For a returning user it re-syncs the stored profile, which may log them
        /// off if two-factor fails. It then ends any session that belongs to a demo organisation,
        /// so demo logins do not survive a relaunch.
        /// </summary>
        public void AppInit()
        {
            if (IsLoggedIn())
            {
                RefreshUserDetailsExceptPasswordAndCheckIfTwoFactorAuthHasBeenEnabled();
            }
            // IsLoggedIn is checked again because the refresh above can call Logoff.
            if (IsLoggedIn() && App.Organisation != null && App.Organisation.DemoOrganisation )
            {
                Logoff();
            }
        }

        /// <summary>
        /// Clears the account, both token infos, the two-factor token, the four user properties
        /// written by callLoginService and the cached organisation. Login and Logoff both rely on
        /// this.
        /// </summary>
        private void RemoveUserDetailsAndTokens()
        {
            SecureStorageAccountStore.RemoveAccount();
            SecureStorageAccountStore.RemoveRefreshTokenInfo();
            SecureStorageAccountStore.RemoveAccessTokenInfo();
            SecureStorageAccountStore.RemoveTwoFactorToken();
            RemoveAppProperty("UserId");
            RemoveAppProperty("UserEmail");
            RemoveAppProperty("UserOrganisation");
            RemoveAppProperty("UserOrganisationId");
            App.MemoryCache.Remove("Organisation");

        }

        public void Logoff()
        {
            RemoveUserDetailsAndTokens();
        }

        public bool IsLoggedIn()
        {
            bool isLoggedIn = false;

            // The async read is waited on synchronously.
            var account = SecureStorageAccountStore.GetAccountAsync();

            // The account is tested first, so AccessTokenInfo is read only when an account exists.
            // That read can request a new token over the network when the stored one is missing or
            // expired.
            if (account.Result != null && !String.IsNullOrEmpty(AccessTokenInfo.AccessToken))
            {
                //check if 2FA addon has been activated
              if (account.Result.TwoFactorEnabled && String.IsNullOrEmpty(TwoFactorToken))
                {
                    // A two-factor account without a stored token is not logged in yet, even when
                    // it holds a valid access token.
                    isLoggedIn = false;
                }
                else
                {
                    isLoggedIn = true;
                }
            }
            return isLoggedIn;
        }
      
        /// <summary>
        /// Whitespace is stripped, so a code typed as "123 456" is sent as "123456". The login
        /// service decides whether it is valid.
        /// </summary>
        public async Task<bool> ValidateTwoFactorCode(string code)
        {
            //remove any whitepspace
            string codeClean = ProjectHoursApp.Utilities.Utilities.RemoveWhitespace(code);
            ILoginService loginService = new LoginService();
            return await loginService.VerifyTwoFactorCode(codeClean);

        }

        private void RemoveAppProperty(string name)
        {
            if (Application.Current.Properties.ContainsKey(name))
            {
                Application.Current.Properties.Remove(name);
            }
        }

        /// <summary>
        /// Needs a stored account. With none, account.Result is null and the property access
        /// throws. The Password property below behaves the same way.
        /// </summary>
        public string UserName
        {
            get
            {
                var account = SecureStorageAccountStore.GetAccountAsync();
                return account.Result.UserName;
                
            }
        }

        public string Password
        {
            get
            {
                var account = SecureStorageAccountStore.GetAccountAsync();
                return account.Result.Password;  
            }
        }

        /// <summary>
        /// Unlike UserName, this falls back to false when no account is stored.
        /// </summary>
        public bool TwoFactorEnabled
        {
            get
            {
                if (SecureStorageAccountStore.GetAccountAsync().Result != null)
                    return SecureStorageAccountStore.GetAccountAsync().Result.TwoFactorEnabled;
                else
                    return false;

            }
        }

        /// <summary>
        /// Returns null without an account, which IsLoggedIn and the profile refresh treat as a
        /// missing token.
        /// </summary>
        public string TwoFactorToken
        {
            get
            {
                if (SecureStorageAccountStore.GetAccountAsync().Result != null)
                    return SecureStorageAccountStore.GetTwoFactorToken().Result;
                else
                    return null;

            }
        }


        /// <summary>
        /// Reuses the stored refresh info until App.RefreshTokenLifeTime minutes after its saved
        /// date. For example, with a lifetime of 60 and a save at 09:00, a read at 10:01 runs a new
        /// password grant and restarts the clock. GetAccessToken also overwrites this info and its
        /// date on each successful fetch.
        /// </summary>
        public TokenInfo RefreshTokenInfo
        {
            get
            {
                var refreshToken = ProjectHours.Security.SecureStorageAccountStore.GetRefreshTokenInfoAsync().Result;
                var refreshTokenDate = ProjectHours.Security.SecureStorageAccountStore.GetRefreshTokensCreateDateTime().Result;
                if (refreshToken == null || refreshTokenDate.AddMinutes(App.RefreshTokenLifeTime) < DateTime.Now)
                {
                    refreshToken = GetRefreshToken();
                    ProjectHours.Security.SecureStorageAccountStore.SaveRefreshTokensCreateDateTime(DateTime.Now);
                    ProjectHours.Security.SecureStorageAccountStore.SaveRefreshTokensAsync(refreshToken);
                    return refreshToken;
                }
                else
                {
                    return refreshToken;
                }
            }
        }

        /// <summary>
        /// The stored token counts as valid for AccessTokenExpiresIn seconds after
        /// AccessTokenCreated. For example, a token created at 09:00:00 with a value of 3600 is
        /// reused until 10:00:00. After that, GetAccessToken(true) runs and its result is saved.
        /// </summary>
        public TokenInfo AccessTokenInfo
        {
            get
            {
                //Get from Essentials SecureStorage
                var accessToken = ProjectHours.Security.SecureStorageAccountStore.GetAccessTokenInfoAsync().Result;

                if (accessToken == null || AccessTokenCreated.AddSeconds(accessToken.AccessTokenExpiresIn) < DateTime.Now)
                {
                    accessToken = GetAccessToken(true);
                    ProjectHours.Security.SecureStorageAccountStore.SaveAccessTokensAsync(accessToken);
                    return accessToken;
                }
                else
                {
                    return accessToken;
                }
            }
        }

        /// <summary>
        /// Sends a refresh_token grant to App.Url + "/oauth/token". Reading RefreshTokenInfo first
        /// can itself trigger a password grant when the refresh info is missing or stale.
        /// </summary>
        public TokenInfo GetAccessToken(bool retryIfRefreshTokenIsInvalid)
        {
            var refreshToken = RefreshTokenInfo.RefreshToken;

            var data = new Dictionary<string, string>
            {
                    {"grant_type","refresh_token" },
                    {"refresh_token",refreshToken }
            };
            // The Basic credentials are the base64 of the UTF-8 client name and App.cS joined by a
            // colon, built the same way as in GetRefreshToken.
            var combined = string.Format("{0}:{1}", "Project Hours", App.cS);
            var svcCredentials = System.Convert.ToBase64String(
                System.Text.Encoding.UTF8.GetBytes(combined));
            var clientApp = new HttpClient();
            clientApp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", svcCredentials);
            // Stamped before the request is sent, so the expiry window counts from the request
            // rather than from the response.
            AccessTokenCreated = DateTime.Now;
            var response = clientApp.PostAsync(App.Url + "/oauth/token", new FormUrlEncodedContent(data)).Result;

            var responseText = response.Content.ReadAsStringAsync();
            // An empty AccessToken after deserializing is taken to mean the refresh token was
            // rejected.
            var tokenInfo = (TokenInfo)JsonConvert.DeserializeObject(responseText.Result, typeof(TokenInfo));
            //if response invalid refresh token is probably invalid so clear storage and show login page
            if (string.IsNullOrEmpty(tokenInfo.AccessToken))
            {
                //If RefreshToken is stale then get a new one.  This has a retry
                //so it cannot lead to an endless loop
                if (retryIfRefreshTokenIsInvalid)
                {
                    // Gets a fresh refresh token using the stored username and password, then
                    // retries once with retry disabled, so a second failure cannot recurse.
                    ProjectHours.Security.SecureStorageAccountStore.SaveRefreshTokensAsync(GetRefreshToken());
                    tokenInfo = GetAccessToken(false);
                    //The response should now have the AccessToken so if it has not there must be
                    //something wrong so logoff user.  Should not happen as user has already been
                    //authenticated to get to this point
                    if (tokenInfo == null || string.IsNullOrEmpty(tokenInfo.AccessToken)) 
                    {
                        // Logoff clears storage, but the token info without an access token is
                        // still returned to the caller.
                        Logoff();
                    }
                }
            }
            // The whole token response is stored as the refresh info, and its creation time is
            // reset, only when it holds an access token.
            if (!string.IsNullOrEmpty(tokenInfo.AccessToken))
            {
                ProjectHours.Security.SecureStorageAccountStore.SaveRefreshTokensCreateDateTime(DateTime.Now);
                ProjectHours.Security.SecureStorageAccountStore.SaveRefreshTokensAsync(tokenInfo);
            }
            //Return the AccessToken.
            return tokenInfo;
        }


        /// <summary>
        /// Performs a password grant with the stored username and password and does not check the
        /// response. Callers get whatever TokenInfo the body deserializes to, and storing it is
        /// left to them: RefreshTokenInfo and GetAccessToken both save it.
        /// </summary>
        public TokenInfo GetRefreshToken()
        {
            //Get new tokens
            var data = new Dictionary<string, string>
            {
                {"grant_type","password" },
                {"username", UserName },
                {"password", Password }
            };
            var combined = string.Format("{0}:{1}", "Project Hours", App.cS);
            var svcCredentials = System.Convert.ToBase64String(
                System.Text.Encoding.UTF8.GetBytes(combined));
            var clientApp = new HttpClient();
            clientApp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", svcCredentials);
            var response = clientApp.PostAsync(App.Url + "/oauth/token", new FormUrlEncodedContent(data)).Result;

            var responseText = response.Content.ReadAsStringAsync();
            var tokenInfo = (TokenInfo)JsonConvert.DeserializeObject(responseText.Result, typeof(TokenInfo));

            return tokenInfo;
        }

        /// <summary>
        /// The bare credentials are saved before the argument-less Login2 call. On success the
        /// account is saved again with the profile fields; on failure it is removed.
        /// </summary>
        private bool callLoginService(string username, string password, bool checkTwoFactor)
        {
            SecureStorageAccountStore.SaveAccountAsync(new AccountInfo
            {
                UserName = username,
                Password = password
            });
            ILoginService loginService = new LoginService();
            Tuple<bool, string> loggedIn = loginService.Login2();

            if (loggedIn.Item1)
            {

                var userInfoAsJson = loggedIn.Item2;
                // With checkTwoFactor true, a two-factor user without a token gets false before
                // anything more is saved, leaving only the bare credentials stored.
                var userInfo = JsonConvert.DeserializeObject<UserInfo>(userInfoAsJson);
                //Check if this is the second call
                if (checkTwoFactor && userInfo.TwoFactorEnabled && string.IsNullOrEmpty(TwoFactorToken)) return false;

                //Save the account in secure store
                SecureStorageAccountStore.SaveAccountAsync(new AccountInfo
                {
                    UserName = username,
                    Password = password,
                    Role = userInfo.Role,
                    Organisation = userInfo.Organisation,
                    HourlyRatesEnabled = userInfo.HourlyRatesEnabled,
                    TwoFactorEnabled = userInfo.TwoFactorEnabled
                });

                // These are the four properties that RemoveUserDetailsAndTokens clears.
                Application.Current.Properties["UserId"] = userInfo.Id;
                Application.Current.Properties["UserEmail"] = userInfo.Email;
                Application.Current.Properties["UserOrganisation"] = userInfo.Organisation;
                Application.Current.Properties["UserOrganisationId"] = userInfo.OrganisationId;
            }
            else
            {
                SecureStorageAccountStore.RemoveAccount();
            }
            return loggedIn.Item1;
        }

        /// <summary>
        /// Fetches the profile again and overwrites the stored account, keeping its password. Logs
        /// off when two-factor is on and the token is missing or rejected.
        /// </summary>
        public void RefreshUserDetailsExceptPasswordAndCheckIfTwoFactorAuthHasBeenEnabled()
        {
            ILoginService loginService = new LoginService();
            Tuple<bool, string> loggedIn = loginService.Login2();
            if (loggedIn.Item1)
            {

                var userInfoAsJson = loggedIn.Item2;
                // The password is read back from the stored account, since the profile does not
                // carry one. The user name is replaced by the profile's email.
                var userInfo = JsonConvert.DeserializeObject<UserInfo>(userInfoAsJson);



                //Save the account in secure store
                SecureStorageAccountStore.SaveAccountAsync(new AccountInfo
                {
                    UserName = userInfo.Email,
                    Password = Password,
                    Role = userInfo.Role,
                    Organisation = userInfo.Organisation,
                    HourlyRatesEnabled = userInfo.HourlyRatesEnabled,
                    TwoFactorEnabled = userInfo.TwoFactorEnabled

                });

                Application.Current.Properties["UserId"] = userInfo.Id;
                Application.Current.Properties["UserEmail"] = userInfo.Email;
                Application.Current.Properties["UserOrganisation"] = userInfo.Organisation;
                Application.Current.Properties["UserOrganisationId"] = userInfo.OrganisationId;

                if (userInfo.TwoFactorEnabled)
                {
                    // A missing token and a token the service rejects both lead to a logoff. When
                    // two-factor is off, no token check is made.
                    if (string.IsNullOrEmpty(TwoFactorToken) || !loginService.VerifyTwoFactorCredential(TwoFactorToken))
                    {
                        Logoff();
                    }

                }
            }
        }


        /// <summary>
        /// Shape of the profile JSON returned by Login2, matched to the JSON by property name.
        /// </summary>
        private class UserInfo
        {
            public String Id { get; set; }
            public String Name { get; set; }
            public String Email { get; set; }
            public String Organisation { get; set; }
            public Guid OrganisationId { get; set; }
            public String Role { get; set; }
            public Boolean HourlyRatesEnabled { get; set; }
            public Boolean TwoFactorEnabled { get; set; }
        }
    }
}
