/*
 * Wraps the login-related endpoints: new user requests, two-factor checks and a second login call,
 * each getting a client from BuildHttpClient and blocking on the HTTP request. A verified
 * two-factor code is the only path that stores anything, handing the returned token to
 * SecureStorageAccountStore.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProjectHours.Models;
using ProjectHours.Security;

namespace ProjectHours.Services
{
    public class LoginService : ServiceBase, ILoginService
    {
        public bool NewUserRequest(NewUserRequest  newUserRequest)
        {
            var dataModelAsString = JsonConvert.SerializeObject(newUserRequest);
            var message = new HttpRequestMessage
            {
                Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
            };

            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var httpClient = BuildHttpClient();
            // The request is posted as UTF-8 JSON; the response body is ignored and only the
            // status decides the result.
            var response = httpClient.PostAsync(new Uri(App.ApiUrl + "/Login/NewUserRequest"), message.Content).Result;

            
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The token is deserialised only after a success status, so an error body of any form
        /// returns false.
        /// </summary>
        public async Task<bool> VerifyTwoFactorCode(string code)
        {


            var httpClient = BuildHttpClient();


            // The code goes into the path followed by a trailing slash; the HTTP call itself
            // blocks, and only the token save is awaited.
            Uri uri = new Uri(App.ApiUrl + "/Login/VerifyTwoAuthCode/" + code + "/");
            var message = httpClient.GetAsync(uri).Result;
            var messageText = message.Content.ReadAsStringAsync();

            if (message.IsSuccessStatusCode)
            {
                // The success body is a JSON string, so deserialising strips its quotes before the
                // token is saved.
                string token = JsonConvert.DeserializeObject<string>(messageText.Result);
                await SecureStorageAccountStore.SaveTwoFactorToken(token);
                return true;
            }
            
            return false;
        }

		public bool VerifyTwoFactorCredential(string credential)
		{

			var httpClient = BuildHttpClient();
			
			Uri uri = new Uri(App.ApiUrl + "/Login/VerifyTwoAuthCredential/" + credential + "/");
			var message = httpClient.GetAsync(uri).Result;
			
			if (message.IsSuccessStatusCode)
			{
			
				return true;
			}

			return false;
		}

        /// <summary>
        /// Returns the status flag together with the raw body text, which is read whatever the
        /// status, so callers also get the server's message on failure.
        /// </summary>
        public Tuple<bool, string>  Login2()
        {


            var httpClient = BuildHttpClient();


            Uri uri = new Uri(App.ApiUrl + "/Login2/");
            var message = httpClient.GetAsync(uri).Result;

            var isSuccess = message.IsSuccessStatusCode;
            var messageText = message.Content.ReadAsStringAsync().Result; ;


            return Tuple.Create<bool, string>(isSuccess, messageText);
        }
    }
}
