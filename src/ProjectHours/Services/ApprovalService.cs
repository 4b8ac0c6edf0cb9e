/*
 * Calls the approval endpoints of the web API synchronously, each call getting a client from
 * BuildHttpClient and blocking on .Result. Identity comes from Application.Current.Properties:
 * IsInApprovalGroup reads UserId and GetApprovedPeriods reads UserOrganisationId, so those entries
 * must be stored before these calls. The list readers come back empty on an error status,
 * IsInApprovalGroup throws instead, and Approve and UnApprove return just the success flag.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ProjectHours.Services.Input;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using ProjectHoursApp.Model;

namespace ProjectHours.Services
{
    public class ApprovalService : ServiceBase
    {
        public bool IsInApprovalGroup()
        {
            HttpClient httpClient = BuildHttpClient();

            // The indexer throws if no UserId entry has been stored, and the cast fails unless the
            // stored value is a string.
            string userId = (string)Xamarin.Forms.Application.Current.Properties["UserId"];
            
            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/CanApprove/" + userId)).Result;
            var messageText = message.Content.ReadAsStringAsync();
            bool isInApprovalGroup = false;
            // Unlike the list readers, an error status here throws an Exception whose message is
            // the response body.
            if (message.IsSuccessStatusCode)
            {
                isInApprovalGroup = JsonConvert.DeserializeObject<bool>(messageText.Result);
            }
            else
            {
                throw new Exception(messageText.Result);
            }

            return isInApprovalGroup;
        }

        public List<ApprovedPeriod> GetApprovedPeriods()
        {
            // This is an unboxing cast, so the stored value must be a Guid and not its string
            // form.
            Guid organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];


            HttpClient httpClient = BuildHttpClient();

            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/ApprovedPeriods/" + organisationId)).Result;
            // A failure status gives an empty list. A null body makes the List constructor throw.
            if (!message.IsSuccessStatusCode) return new List<ApprovedPeriod>();
            var messageText = message.Content.ReadAsStringAsync();
            var approvedPeriods = JsonConvert.DeserializeObject<ApprovedPeriod[]>(messageText.Result);
            return new List<ApprovedPeriod>(approvedPeriods);
        }


        public List<User> GetUsersForApproval(Guid approvalPeriodId)
        {

            HttpClient httpClient = BuildHttpClient();

            var message = httpClient.GetAsync(new Uri(App.ApiUrl + "/GetUsersForApproval/" + approvalPeriodId)).Result;
            if (!message.IsSuccessStatusCode) return new List<User>();
            var messageText = message.Content.ReadAsStringAsync();
            var users = JsonConvert.DeserializeObject<User[]>(messageText.Result);
            return new List<User>(users);
        }

        public bool Approve(Guid approvalPeriodId, Guid userId)
        {
            HttpClient httpClient = BuildHttpClient();

            // Both ids go into the path in Guid's default hyphenated form, and the POST carries no
            // body.
            string url = App.ApiUrl + "/Approve/" + approvalPeriodId + "/" + userId;
            var message = httpClient.PostAsync(new Uri(url), null).Result;
            return message.IsSuccessStatusCode;
        }

        public bool UnApprove(Guid approvalPeriodId, Guid userId)
        {
            HttpClient httpClient = BuildHttpClient();

            string url = App.ApiUrl + "/UnApprove/" + approvalPeriodId + "/" + userId;
            var message = httpClient.PostAsync(new Uri(url), null).Result;
            return message.IsSuccessStatusCode;
        }

    }
}
