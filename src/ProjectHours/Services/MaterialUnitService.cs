/*
 * Fetches material units from the back end's REST API as JSON and waits on each HTTP call through
 * Result. Both methods build a client through ServiceBase and send a GET under App.ApiUrl. When
 * the status is not a success, they throw the response body as the exception message; otherwise
 * they deserialize the body with Json.NET. The list call reads the organisation id from the
 * application properties, so that value must be stored before it runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using Xamarin.Forms;
using App = ProjectHours.App;

namespace MaterialUnitHours.Services
{
    public class MaterialUnitService : ServiceBase
    {
        /// <summary>
        /// The active material units of the stored organisation.
        /// </summary>
        public List<MaterialUnit> GetMaterialUnits()
        {
            // A missing UserOrganisationId key throws KeyNotFoundException, and a value that is
            // not a Guid fails the cast.
            Guid organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];

            HttpClient httpClient = BuildHttpClient();

            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/MaterialUnits/" + organisationId)).Result;
            var messageText = message.Content.ReadAsStringAsync();
            if (!message.IsSuccessStatusCode)
            {
                throw new Exception(messageText.Result);
            }
            return new List<MaterialUnit>(JsonConvert.DeserializeObject<MaterialUnit[]>(messageText.Result));
        }

        /// <summary>
        /// One material unit, active or not.
        /// </summary>
        public MaterialUnit GetMaterialUnit(Guid id)
        {
            HttpClient httpClient = BuildHttpClient();

            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/MaterialUnit/" + id)).Result;
            var messageText = message.Content.ReadAsStringAsync();
            if (!message.IsSuccessStatusCode)
            {
                throw new Exception(messageText.Result);
            }
            return JsonConvert.DeserializeObject<MaterialUnit>(messageText.Result);
        }
    }
}
