/*
 * Submits a try-out sign-up as JSON with PUT to App.ApiUrl/TryOut. BuildHttpClient(false) leaves
 * out every credential header. The result is a ServiceReturnMessage: Success is true on a 2xx
 * status, and otherwise false with the HTTP reason phrase as Message. The response body is never
 * read.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using ProjectHoursApp.Model;
using ProjectHoursApp.Services;
using Xamarin.Forms;

namespace ProjectHours.Services
{
    public class TryOutSignUpService : ServiceBase
    {

        public ServiceReturnMessage SignUp(TryOutInfo tryOutInfo)
        {

            var tryOutJson = JsonConvert.SerializeObject(tryOutInfo);
            var messageRequest = new HttpRequestMessage
            {
                Content = new StringContent(tryOutJson, Encoding.UTF8, "application/json")
            };

            messageRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var client = BuildHttpClient(false);
            var response = client.PutAsync(new Uri(App.ApiUrl + "/TryOut/"), messageRequest.Content).Result;

           var returnMessage = new ServiceReturnMessage();
            if (response.IsSuccessStatusCode)
            {
                returnMessage.Success = true;
            }
            else {
                returnMessage.Success = false;
                returnMessage.Message = response.ReasonPhrase;
            
            }

           return returnMessage;
        }


    }
}
