/*
 * Fetches, saves and deletes projects over the HTTP API, blocking on every call through .Result.
 * Each method builds an authenticated client from ServiceBase and forms a URL from App.ApiUrl plus
 * a route, and deserializes the JSON body with Json.NET. The list calls except GetSubProjects
 * append the organisation id kept in Application.Current.Properties. Delete picks a two-letter
 * culture from the current locale and returns either the server's own message or the HTTP reason
 * phrase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using ProjectHours.Models;
using ProjectHoursApp.Services;
using Xamarin.Forms;

namespace ProjectHours.Services
{
    public class ProjectService : ServiceBase
    {

        public List<Project> GetProjects()
        {
            // The cast needs login to have stored a Guid under UserOrganisationId; a missing key
            // or a value of another type throws.
            var organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];
            var client = BuildHttpClient();


            var uri = App.ApiUrl + "/Projects/" + organisationId;

            // Blocks the calling thread until the response arrives; a faulted request surfaces as
            // an AggregateException.
            var response = client.GetAsync(new Uri(uri)).Result;
            var task = response.Content.ReadAsStringAsync();
            var responseJason = task.Result;
            // A body of "null" deserializes to null, which gives an empty list.
            var projectArray = JsonConvert.DeserializeObject<Project[]>(responseJason);
             
            return new List<Project>(projectArray ?? new Project[0]);
        }

        public List<ProjectHours.Models.Project2> GetProjects2()
        {
            var organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];
            var client = BuildHttpClient();


            var uri = App.ApiUrl + "/Projects2/" + organisationId;

            var response = client.GetAsync(new Uri(uri)).Result;
            var task = response.Content.ReadAsStringAsync();
            var responseJason = task.Result;
            var projectArray = JsonConvert.DeserializeObject<ProjectHours.Models.Project2[]>(responseJason);
            // As in GetProjects, a null array becomes an empty list rather than an exception.
            var projects = new List<ProjectHours.Models.Project2>(projectArray ?? new ProjectHours.Models.Project2[0]);


            if(projectArray != null){
                foreach(var project in projects){
                    if(project.Activities != null && project.Activities.Count > 1){
                        // OrderBy builds a new list, which then replaces Activities; it compares
                        // names with the default, culture-sensitive string comparer, and lists of
                        // zero or one activity are left alone.
                        var sortedActivities = project.Activities.OrderBy(a => a.ActivityName).ToList();
                        project.Activities = sortedActivities;
                    }
                }
            }

            return projects;
        }



        public List<Project> GetParentProjects()
        {
            var organisationId = (Guid)Application.Current.Properties["UserOrganisationId"];
            var client = BuildHttpClient();


            var uri = App.ApiUrl + "/ParentProjects/" + organisationId;

            var response = client.GetAsync(new Uri(uri)).Result;
            var task = response.Content.ReadAsStringAsync();
            var responseJson = task.Result;
            var projectArray = JsonConvert.DeserializeObject<Project[]>(responseJson);
            // A body of "null" gives a null array here, and the List constructor then throws
            // ArgumentNullException.
            var projects = new List<Project>(projectArray);
            return projects;
        }


        public List<Project> GetSubProjects(Guid projectId)
        {
            var client = BuildHttpClient();

            // This route takes the parent project's id, not the organisation id.
            var uri = App.ApiUrl+"/SubProjects/" + projectId;

            var response = client.GetAsync(new Uri(uri)).Result;
            var task = response.Content.ReadAsStringAsync();
            var responseJson = task.Result;
            var projectArray = JsonConvert.DeserializeObject<Project[]>(responseJson);
            var projects = new List<Project>(projectArray);
            return projects;
        }


        public bool PostProject(ProjectHours.Models.Project2 project)
        {
            var project2Json = JsonConvert.SerializeObject(project);

            var messageRequest = new HttpRequestMessage
            {
                Content = new StringContent(project2Json, Encoding.UTF8, "application/json")
            };

            messageRequest.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var client = BuildHttpClient();
            var response = client.PostAsync(new Uri(App.ApiUrl+"/Projects2/Save/"), messageRequest.Content).Result;
            // Returns only whether the status code was 2xx; the response body is not read.
            return response.IsSuccessStatusCode;
        }

        public ServiceReturnMessage DeleteProject(Guid projectId)
        {
            // Substring(0, 2) needs a locale of at least two characters, otherwise it throws
            // ArgumentOutOfRangeException. Only nl maps to nl; any other language, such as fr-FR,
            // falls back to en.
            var language = L10n.Locale().Substring(0, 2);
            var culture = "en";
            if (language == "nl")
            {
                culture = "nl";
            }


            // For culture nl this gives {ApiUrl}/Projects2/Delete/nl/{projectId}.
            var uri = string.Format("{0}/Projects2/Delete/{1}/{2}", App.ApiUrl,  culture, projectId);

            ServiceReturnMessage returnMessage = new ServiceReturnMessage();
            var client = BuildHttpClient();
            var response = client.DeleteAsync(uri).Result;
            if (response.IsSuccessStatusCode)
            {
                var responseJson = response.Content.ReadAsStringAsync().Result;
                // On success the body must be a JSON ServiceReturnMessage; a body of "null" makes
                // the returned value null.
                returnMessage = JsonConvert.DeserializeObject<ServiceReturnMessage>(responseJson);
            }
            else
            {
                // Failures come back in the message instead of being thrown, using the HTTP reason
                // phrase.
                returnMessage.Success = false;
                returnMessage.Message = response.ReasonPhrase;

            }
            return returnMessage;
        }
    }
}
