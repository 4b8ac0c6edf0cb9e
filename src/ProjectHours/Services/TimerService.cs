/*
 * Drives the current user's server-side timer through blocking HTTP calls: start it, poll its
 * progress, pause it, continue it, stop it, cancel it, and fetch it. Each method builds an
 * authenticated client from ServiceBase and targets a route under App.ApiUrl/Timer. The methods
 * report failure in three ways. StartTimer returns false, GetProgress returns null, and the stop,
 * cancel, pause, continue and fetch calls throw an Exception that carries the response body.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using ProjectHours.Models;
using Xamarin.Forms;

namespace ProjectHours.Services
{
    public class TimerService : ServiceBase, ITimerService
    {
        public bool StartTimer(Timer timer)
        {
            // The whole Timer goes as the JSON request body.
            var timerJson = JsonConvert.SerializeObject(timer);
            var messageRequest = new HttpRequestMessage
            {
                Content = new StringContent(timerJson, Encoding.UTF8, "application/json")
            };


            messageRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var client = BuildHttpClient();
            var response = client.PostAsync(new Uri(App.ApiUrl+"/Timer/"), messageRequest.Content).Result;

            // A failed start returns false rather than throwing, unlike the other state-changing
            // calls.
            return response.IsSuccessStatusCode;
        }

        public string GetProgress(Guid timerId)
        {
            string responseJson = null;
            var client = BuildHttpClient();
            var response = client.GetAsync(new Uri(App.ApiUrl+"/Timer/GetProgress/" + timerId)).Result;
            if (response.IsSuccessStatusCode)
            {
                responseJson = response.Content.ReadAsStringAsync().Result;
                if (!String.IsNullOrEmpty(responseJson))
                {
                    // Strips every double quote, so a JSON string body "01:23" becomes 01:23.
                    responseJson = responseJson.Replace("\"", "");
                    // Any text that contains a hyphen yields null, for example -00:05.
                    if (responseJson.Contains("-"))
                    {
                        return null;
                    }
                }
                // An empty body is returned as it is, so callers can get an empty string as well
                // as null.
                return responseJson;
            }
            else
            {
                return null;
            }

        }


        public bool StopTimer(Timer timer)
        {
            var client = BuildHttpClient();
            var timerJson = JsonConvert.SerializeObject(timer);
            var messageRequest = new HttpRequestMessage
            {
                Content = new StringContent(timerJson, Encoding.UTF8, "application/json")
            };

            messageRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = client.PostAsync(new Uri(App.ApiUrl+"/Timer/Stop"), messageRequest.Content).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else {
                var content = response.Content.ReadAsStringAsync();
                // The exception message is the raw response body, which may be empty.
                throw new Exception(content.Result);
            }

        }

        public bool CancelTimer(Guid timerId)
        {
            var client = BuildHttpClient();
            // Posts with no content; the timer id travels only in the path.
            var response = client.PostAsync(new Uri(App.ApiUrl+"/Timer/Cancel/"+timerId), null).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else {
                var content = response.Content.ReadAsStringAsync();
                throw new Exception(content.Result);
            }


        }

        public bool PauseTimer(Guid timerId)
        {
            var client = BuildHttpClient();
            var response = client.PostAsync(new Uri(App.ApiUrl+"/Timer/Pause/" + timerId), null).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else {
                var content = response.Content.ReadAsStringAsync();
                throw new Exception(content.Result);
            }

        }

        public bool ContinueTimer(Guid timerId)
        {
            var client = BuildHttpClient();
            var response = client.PostAsync(new Uri(App.ApiUrl+"/Timer/Continue/"+timerId), null).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else {
                var content = response.Content.ReadAsStringAsync();
                throw new Exception(content.Result);
            }

        }

        public Timer GetTimer()
        {

            // Requires UserId to be stored as a string; a missing key or a value of another type
            // throws.
            var userId = (string)Application.Current.Properties["UserId"];

            Timer result;

            var client = BuildHttpClient();

            var responseMessage = client.GetAsync(new Uri(App.ApiUrl + "/Timer/" + userId)).Result;

            // The body is read before the status check so that it serves both as the timer JSON
            // and as the error message.
            var task = responseMessage.Content.ReadAsStringAsync();

            if (responseMessage.IsSuccessStatusCode)
            {
                // A body of "null" makes the returned Timer null.
                result = JsonConvert.DeserializeObject<Timer>(task.Result);

            }
            else {
                throw new Exception(task.Result);
            }

            return result;
        }


    }

}
