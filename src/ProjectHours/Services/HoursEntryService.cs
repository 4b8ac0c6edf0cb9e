/*
 * Sends and reads hours entries through the web API, each method getting a client from
 * BuildHttpClient and blocking on .Result. Writes serialise a HoursEntry to JSON, or to a
 * multipart form when image files go with it, and report only whether the status was a success.
 * Reads put dates into the path as month-day-year and turn an error status into an Exception
 * carrying the response body, as DeleteHoursEntry does. A null or empty result array gives an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using System.Net.Http.Headers;
using System.Text;
using ProjectHours.Services.Input;

namespace ProjectHours.Services
{
    public class HoursEntryService : ServiceBase
    {

        public bool PostHoursEntry(HoursEntry hoursEntry)
        {
            var dataModelAsString = JsonConvert.SerializeObject(hoursEntry);
            var message = new HttpRequestMessage
            {
                Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
            };

            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var httpClient = BuildHttpClient();
            var response = httpClient.PostAsync(new Uri(App.ApiUrl + "/HoursEntry/"), message.Content).Result;

            return response.IsSuccessStatusCode;
        }

        public bool PostHoursEntryWithFiles(HoursEntry hoursEntry, List<ImageFile> files)
        {
            var dataModelAsString = JsonConvert.SerializeObject(hoursEntry);

            // The form holds one part named hoursEntry with the JSON as plain StringContent, then
            // one part named file per image, each with its own FileName and an octet-stream type;
            // an empty list sends only the hoursEntry part.
            MultipartFormDataContent form = new MultipartFormDataContent();
            
            form.Add(new StringContent(dataModelAsString), "hoursEntry");
            
            foreach (ImageFile image in files)
            {
                // StreamContent reads image.Image from its current position when the request is
                // sent, so the stream must still be open and positioned at its start at that
                // point.
                HttpContent imageContent = new StreamContent(image.Image);
                imageContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                {
                    Name = "file",
                    FileName=     image.FileName
                };
                imageContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                form.Add(imageContent);
            }

            var httpClient = BuildHttpClient();
            var response = httpClient.PostAsync(new Uri(App.ApiUrl + "/HoursEntryWithFiles/"), form).Result;

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Uses the same JSON body and route as PostHoursEntry, sent with PUT instead of POST.
        /// </summary>
        public bool PutHoursEntry(HoursEntry hoursEntry)
        {
            var dataModelAsString = JsonConvert.SerializeObject(hoursEntry);
            var message = new HttpRequestMessage
            {
                Content = new StringContent(dataModelAsString, Encoding.UTF8, "application/json")
            };

            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var httpClient = BuildHttpClient();
            var response = httpClient.PutAsync(new Uri(App.ApiUrl + "/HoursEntry/"), message.Content).Result;

            return response.IsSuccessStatusCode;
        }

        public List<HoursEntry> GetHoursEntries(string userId, DateTime date)
        {
            List<HoursEntry> hoursEntryList = new List<HoursEntry>();


            
            var httpClient = BuildHttpClient();

            // The date goes in unpadded month-day-year form, so month 3, day 5 becomes 3-5
            // followed by the year; the time of day is dropped.
            Uri uri = new Uri(App.ApiUrl + "/HoursEntry/" + userId + "/" + date.Month.ToString() + "-" + date.Day.ToString() + "-" + date.Year.ToString());
            var message = httpClient.GetAsync(uri).Result;
            // The body is read before the status check so that its text can become the exception
            // message on failure.
            var messageText = message.Content.ReadAsStringAsync();
            if (message.IsSuccessStatusCode)
            {
                var hourEntryArray = JsonConvert.DeserializeObject<HoursEntry[]>(messageText.Result);
                // A JSON null body or an empty array both leave the empty list created at the top.
                if (hourEntryArray != null)
                {
                    if (hourEntryArray.Count() > 0)
                    {
                        hoursEntryList = hourEntryArray.ToList();
                    }
                }
            }
            else
            {
                throw new Exception(messageText.Result);
            }

            return hoursEntryList;
        }


        public List<HoursEntry> GetHoursEntriesForPeriod(string userId, DateTime startDate, DateTime endDate)
        {
            List<HoursEntry> hoursEntryList = new List<HoursEntry>();



            var httpClient = BuildHttpClient();

            // Both ends of the period use the same unpadded month-day-year form, separated by a
            // slash in the path.
            Uri uri = new Uri(App.ApiUrl + "/GetHoursEntriesForPeriod/" + userId + "/" + startDate.Month.ToString() + "-" + startDate.Day.ToString() + "-" + startDate.Year.ToString() + "/" + endDate.Month.ToString() + "-" + endDate.Day.ToString() + "-" + endDate.Year.ToString());
            var message = httpClient.GetAsync(uri).Result;
            var messageText = message.Content.ReadAsStringAsync();
            if (message.IsSuccessStatusCode)
            {
                var hourEntryArray = JsonConvert.DeserializeObject<HoursEntry[]>(messageText.Result);
                if (hourEntryArray != null)
                {
                    if (hourEntryArray.Count() > 0)
                    {
                        hoursEntryList = hourEntryArray.ToList();
                    }
                }
            }
            else
            {
                throw new Exception(messageText.Result);
            }

            return hoursEntryList;
        }

        public bool IsInApprovedPeriod(DateTime date, string userId)
        {
           
            var httpClient = BuildHttpClient();

            Uri uri = new Uri(App.ApiUrl + "/HoursEntry/isinapprovedperiod/" + userId + "/" + date.Month.ToString() + "-" + date.Day.ToString() + "-" + date.Year.ToString());
            var message = httpClient.GetAsync(uri).Result;
            var messageText = message.Content.ReadAsStringAsync();
            bool returnMessage;
            if (message.IsSuccessStatusCode)
            {
                // The success body is expected to be a bare JSON true or false.
                returnMessage = JsonConvert.DeserializeObject<bool>(messageText.Result);
            }
            else
            {
                throw new Exception(messageText.Result);
            }

            return returnMessage;
        }

        public void DeleteHoursEntry(Guid guid)
        {
           List<HoursEntry> hoursEntryList = new List<HoursEntry>();

            var httpClient = BuildHttpClient();

            Uri uri = new Uri(App.ApiUrl + "/HoursEntry/" + guid.ToString());
            // Returns nothing on success; only a non-success status is reported, as an Exception
            // with the body text.
            var message = httpClient.DeleteAsync(uri).Result;
            var messageText = message.Content.ReadAsStringAsync();

            if (!message.IsSuccessStatusCode)
            {


               
                throw new Exception(messageText.Result);
              
            }
        }

      

    }
}
