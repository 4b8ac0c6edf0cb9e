/*
 * Fetches the hourly rates of the organisation stored under UserOrganisationId as a list, blocking
 * on the request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using ProjectHoursApp.Model;

namespace ProjectHours.Services
{
    public class HourlyRateService : ServiceBase
    {
        public List<HourlyRate> GetHourlyRates()
        {
            Guid organisationId = (Guid) Application.Current.Properties["UserOrganisationId"];

            HttpClient httpClient = BuildHttpClient();
            
            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/HourlyRates/" + organisationId))
                .Result;
            // The body is deserialised whatever the status, so an error body that isn't a JSON
            // array makes deserialisation throw, and a JSON null makes the List constructor throw.
            var messageText = message.Content.ReadAsStringAsync();
            var hourlyRates = JsonConvert.DeserializeObject<HourlyRate[]>(messageText.Result);
            return new List<HourlyRate>(hourlyRates);
        }
    }
}
