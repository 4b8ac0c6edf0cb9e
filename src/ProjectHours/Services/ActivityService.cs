/*
 * Wraps the activity endpoints of the web API as synchronous calls, each method getting a client
 * from BuildHttpClient, appending a route to App.ApiUrl and blocking on .Result. The three readers
 * deserialise a JSON array into a list and give an empty list on an error status. PostActivity
 * reports only whether the status was a success, and DeleteActivity returns a ServiceReturnMessage
 * built from the server body or from the HTTP reason phrase.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Net.Http.Headers;
using System.Text;
using ProjectHours.Models;
using ProjectHoursApp.Services;

namespace ProjectHours.Services
{
    /// <summary>
    /// Shape of each element in the JSON arrays that GetActivities and GetActivitiesSubProject
    /// deserialise.
    /// </summary>
    public class Activity
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string Name { get; set; }
    }
    public class Project
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
    public class ActivityService : ServiceBase
    {
        /// <summary>
        /// Blocks on .Result. A null body makes the List constructor throw ArgumentNullException.
        /// An error status gives an empty list.
        /// </summary>
        public List<Activity> GetActivities(string projectId)
        {
            HttpClient httpClient = BuildHttpClient();
            
            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/Activities/" + projectId)).Result;
            if (!message.IsSuccessStatusCode) return new List<Activity>();
            var messageText = message.Content.ReadAsStringAsync();
            var activities = JsonConvert.DeserializeObject<Activity[]>(messageText.Result);
            return new List<Activity>(activities);
        }

		/// <summary>
		/// Same flow as GetActivities, on the Activities2 route and typed as Activity2.
		/// </summary>
		public List<Activity2> GetActivities2(string projectId)
		{
			HttpClient httpClient = BuildHttpClient();

			var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/Activities2/" + projectId)).Result;
			if (!message.IsSuccessStatusCode) return new List<Activity2>();
			var messageText = message.Content.ReadAsStringAsync();
			var activities = JsonConvert.DeserializeObject<Activity2[]>(messageText.Result);
			return new List<Activity2>(activities);
		}

		public List<Activity> GetActivitiesSubProject(string projectId)
        {
            HttpClient httpClient = BuildHttpClient();

            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/ActivitiesSubProject/" + projectId)).Result;
            if (!message.IsSuccessStatusCode) return new List<Activity>();
            var messageText = message.Content.ReadAsStringAsync();
            var activities = JsonConvert.DeserializeObject<Activity[]>(messageText.Result);
            return new List<Activity>(activities);
        }

        public bool PostActivity(Activity2 activity)
        {
          
            // Sends the Activity2 as a UTF-8 JSON body and never reads the response body; a failed
            // connection comes out of .Result as an AggregateException rather than as false.
            var dataModelAsString = JsonConvert.SerializeObject(activity);
            var message = new HttpRequestMessage
            {
                Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
            };

            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var httpClient = BuildHttpClient();
            var response = httpClient.PostAsync(new Uri(App.ApiUrl + "/Activities2/Save/"), message.Content).Result;

            return response.IsSuccessStatusCode;
        }

        public ServiceReturnMessage DeleteActivity(Guid activityId)
        {

            // Takes the first two characters of the locale, so nl-NL yields nl; a locale shorter
            // than two characters makes Substring throw.
            string language = L10n.Locale().Substring(0, 2);
            string culture = "en";
            // Only Dutch is passed through and any other language falls back to en, so de-DE gives
            // Activities2/Delete/en/ followed by the id.
            if (language == "nl")
            {
                culture = "nl";
            }

            string url = $"{App.ApiUrl}/Activities2/Delete/{culture}/{activityId}";

            ServiceReturnMessage serviceReturnMessage = new ServiceReturnMessage();

            var httpClient = BuildHttpClient();
            var response = httpClient.DeleteAsync(url).Result;

            // On success the deserialised body replaces the default object, so Success and Message
            // are whatever the server sent.
            if (response.IsSuccessStatusCode)
            {
                var messageText = response.Content.ReadAsStringAsync();
                serviceReturnMessage = JsonConvert.DeserializeObject<ServiceReturnMessage>(messageText.Result);
            }
            else
            {
                serviceReturnMessage.Success = false;
                serviceReturnMessage.Message = response.ReasonPhrase;
            }

            return serviceReturnMessage;
        }
    }
}
