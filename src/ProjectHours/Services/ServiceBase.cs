/*
 * Builds an HttpClient for the API services and can attach credentials read from a new
 * LoginManager. With authentication on, App.UseBasicAuthentication chooses between a Basic header
 * of base64 user:password and a Bearer access token. The Bearer branch also adds an otpAuth header
 * when two-factor is enabled. Each call returns a fresh client that carries these default headers
 * on all of its requests.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;

namespace ProjectHours.Services
{
    public abstract class ServiceBase
    {

        protected HttpClient BuildHttpClient()
        {
            return BuildHttpClient(true);
        }


        /// <summary>
        /// Creates a HttpClient and adds the authentication header
        /// </summary>
        protected HttpClient BuildHttpClient(bool includeAuthentication)
        {
            var loginManager = new LoginManager();
            var client = new HttpClient();

            
            if (includeAuthentication)
            {
                if (App.UseBasicAuthentication)
                {
                    string userName = loginManager.UserName;
                    string password = loginManager.Password;

                    // For example, user and pw give user:pw, which is UTF-8 encoded and
                    // base64-encoded to dXNlcjpwdw==.
                    var authInfoByte = String.Format("{0}:{1}", userName, password);
                    var authInfo64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfoByte));

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authInfo64);
                }
                else
                {
                    var accessToken = loginManager.AccessTokenInfo.AccessToken;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    if (loginManager.TwoFactorEnabled)
                    {
                        var twoFactorToken = loginManager.TwoFactorToken;
                        // otpAuth is a custom header added through Add, so it is sent alongside
                        // the Bearer token on every request from this client.
                        client.DefaultRequestHeaders.Add("otpAuth", twoFactorToken);
                    }

                }
                return client;
            }

            return client;


        }

    }



}
