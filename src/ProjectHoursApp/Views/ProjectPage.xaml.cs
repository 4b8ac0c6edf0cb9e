/*
 * A modal page that edits an existing project or adds a new one. The list-item constructor copies
 * the item into a Project2 and fills the form, while the parameterless one leaves Project null and
 * switches both toggles on. On save, the input is validated and a new project gets a fresh Id and
 * the organisation id from application properties. Form values are then copied in and the project
 * is posted. Only a successful post pops the page and sends "popped" through MessagingCenter.
 */
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using System;
using Microsoft.Extensions.Caching.Memory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectPage : ContentPage
    {
        /// <summary>
        /// Stays null in add mode until save, and that null is how ButtonSave_Clicked tells adding
        /// from updating.
        /// </summary>
        private Project2 Project;

        public ProjectPage(ProjectListItem project)
        {
            InitializeComponent();

            // When not logged in, the main page is replaced but construction still runs to the
            // end.
            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            Project = new Project2
            {
                Id = project.Id,
                Active = project.Active,
                DisplayInReports = project.DisplayInReports,
                Name = project.Name,
                OrganisationId = project.OrganisationId,
                Description = project.Description
            };

            LabelTitle.Text = L10n.Localize("UpdateProject");

            ProjectName.Text = Project.Name;
            ProjectDescription.Text = Project.Description;
            SwitchActive.IsToggled = Project.Active;
            SwitchDisplayInReports.IsToggled = Project.DisplayInReports;
        }

        public ProjectPage()
        {
            InitializeComponent();

            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            LabelTitle.Text = L10n.Localize("AddProject");

            SwitchActive.IsToggled = true;
            SwitchDisplayInReports.IsToggled = true;
        }

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            if (ValidateInput())
            {
                // Add mode: the Id is created only on the first successful validation, and the
                // cast needs the stored property to hold a Guid.
                if (Project == null)
                {
                    Project = new Project2();
                    Project.Id = Guid.NewGuid();
                    Project.OrganisationId = (Guid)Application.Current.Properties["UserOrganisationId"];
                }
                Project.Name = ProjectName.Text;
                Project.Description = ProjectDescription.Text;
                Project.Active = SwitchActive.IsToggled;
                Project.DisplayInReports = SwitchDisplayInReports.IsToggled;

                // If the post fails, the page stays open showing the error, and the edited values
                // stay in Project.
                if (SaveProject())
                {
                    Navigation.PopModalAsync();
                    MessagingCenter.Send<ProjectPage>(this, "popped");
                }
            }
        }

        private bool SaveProject()
        {
            var saved = new ProjectService().PostProject(Project);

            if (!saved)
            {
                ValidationErrors.Text = L10n.Localize("ErrorSavingProject");
            }
            return saved;
        }

        private bool ValidateInput()
        {
            var valid = true;

            // Only the name is required; an empty description is accepted.
            if(string.IsNullOrEmpty(ProjectName.Text))
            {
                ValidationErrors.Text = L10n.Localize("ValidateName");
                valid = false;
            }

            return valid;
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Closes without sending "popped", so listeners get no notice of a cancel.
            Navigation.PopModalAsync();
        }
    }
}
