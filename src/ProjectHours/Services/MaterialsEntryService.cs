/*
 * Creates, updates, reads and deletes materials entries through the web API, each call getting a
 * client from BuildHttpClient and blocking on .Result. Post and Put send the same JSON body to the
 * same route with different verbs and return the success flag. Reads and deletes throw an
 * Exception holding the response body on an error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using ProjectHoursApp.Model;

namespace ProjectHours.Services
{
	public class MaterialsEntryService: ServiceBase
	{
        public bool PostMaterialsEntry(MaterialsEntry materialsEntry)
		{
			var dataModelAsString = JsonConvert.SerializeObject(materialsEntry);
			var message = new HttpRequestMessage
			{
				Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
			};

			message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			var httpClient = BuildHttpClient();
			var response = httpClient.PostAsync(new Uri(App.ApiUrl + "/MaterialsEntry/"), message.Content).Result;

			return response.IsSuccessStatusCode;
		}

        public bool PutMaterialsEntry(MaterialsEntry materialsEntry)
		{
			var dataModelAsString = JsonConvert.SerializeObject(materialsEntry);
			var message = new HttpRequestMessage
			{
				Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
			};

			message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			var httpClient = BuildHttpClient();
			var response = httpClient.PutAsync(new Uri(App.ApiUrl + "/MaterialsEntry/"), message.Content).Result;

			return response.IsSuccessStatusCode;
		}

        public List<MaterialsEntry> GetMaterialEntries(string userId, string projectId)
		{
            var materialsEntryList = new List<MaterialsEntry>();

			var httpClient = BuildHttpClient();

            // Both ids are joined into the path as given, user id first.
            var uri = new Uri(App.ApiUrl + "/MaterialsEntry/" + userId + "/" + projectId);
            var message = httpClient.GetAsync(uri).Result;
			var messageText = message.Content.ReadAsStringAsync();
			if (message.IsSuccessStatusCode)
			{
                var materialsEntryArray = JsonConvert.DeserializeObject<MaterialsEntry[]>(messageText.Result);
                // A JSON null or an empty array leaves the empty list, which still goes through
                // the sort below.
                if (materialsEntryArray != null)
				{
                    if (materialsEntryArray.Count() > 0)
					{
                        materialsEntryList = materialsEntryArray.ToList();
					}
				}
			}
			else
			{
				throw new Exception(messageText.Result);
			}

            // Newest Date comes first, and entries on the same Date are ordered by EntryCreated,
            // newest first.
            return materialsEntryList.OrderByDescending(m => m.Date).ThenByDescending(m=>m.EntryCreated).ToList();
		}

        public bool DeleteMaterialsEntry(Guid guid)
        {
            var httpClient = BuildHttpClient();

            var uri = new Uri(App.ApiUrl + "/MaterialsEntry/" + guid.ToString());
            var message = httpClient.DeleteAsync(uri).Result;
            var messageText = message.Content.ReadAsStringAsync();
            // An error status throws, so the method only ever returns true.
            if (!message.IsSuccessStatusCode)
            {
                throw new Exception(messageText.Result);
            }

			return message.IsSuccessStatusCode;

        }


	}
}
