/*
 * Reads or ends the subscription of the organisation whose Guid is stored under
 * UserOrganisationId, returning null or false without any request when that key is absent.
 */
using System;
using System.Net.Http;
using ProjectHoursApp.Model;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace ProjectHours.Services
{
	public class OrganisationService: ServiceBase
	{
		/// <summary>
		/// Returns null when no organisation id is stored or the request fails.
		/// </summary>
		public Organisation GetOrganisation()
		{
            if (Application.Current.Properties.ContainsKey("UserOrganisationId"))
            {
                // This is an unboxing cast, so the stored value must be a Guid; a string form
                // would throw InvalidCastException.
                Guid organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];

                HttpClient httpClient = BuildHttpClient();

                var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/Organisation/" + organisationId)).Result;
                var messageText = message.Content.ReadAsStringAsync();
                Organisation organisation = message.IsSuccessStatusCode ? JsonConvert.DeserializeObject<Organisation>(messageText.Result) : null;
                return organisation;
            }
            else
            {
                return null;
            }
		}

        public bool EndSubscription()
        {
            if (Application.Current.Properties.ContainsKey("UserOrganisationId"))
            {


                Guid organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];

                HttpClient httpClient = BuildHttpClient();

                // The subscription is ended with a GET on the EndSubscription route, and the
                // result is only whether the status was a success.
                var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/Organisation/EndSubscription/" + organisationId)).Result;

                return message.IsSuccessStatusCode;
            }
            else return false;
            
        }
	}
}
