using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ProjectHours.Security;
using ProjectHours.Services;
using ProjectHours.UIComponents;
using ProjectHoursApp.Model;
using ProjectHoursApp.UIComponents;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ProjectHours.Services.ProjectService;

namespace ProjectHours
{
    public class HourEntryPage: ContentPage
    {
        #region Fields


        private List<Services.Project> projects;
        private List<Services.Project> parentProjects;
        private List<Services.Activity> activities;
        private List<HoursEntry> hourEntriesForDate = new List<HoursEntry>();
           
        private List<HourlyRate> hourlyRates;
        private DatePicker datePicker;
        private Picker projectPicker;
        private Picker parentProjectPicker;
        private Picker activityPicker;
        private Picker hourlyRatePicker;
        private TimeSelector timeSelector;
        private Entry commentEntry;
        private Switch travelSwitch;
        private Button saveButton;
        private Button cancelButton;
        private Grid buttonGrid;
        private ScrollView dataEntryScrollView;
        private HoursEntry ItemToModify;
        private string userId;
        #endregion

        public HourEntryPage(string userId, List<HoursEntry> hourEntries)
        {
            this.userId = userId;
            hourEntriesForDate = hourEntries;
            LoginManager manager = new LoginManager();
            if (!manager.IsLoggedIn()) App.Current.MainPage = new ProjectHoursApp2.Views.MainPage();

            SetupPageUI();

            if (App.Organisation.HourlyRatesEnabled)
            {
                FillHourlyRateDropdownList();
                hourlyRatePicker.IsVisible = true;
            }
            else
            {
                hourlyRatePicker.IsVisible = false;
            }

            if (App.Organisation.SubprojectsEnabled)
            {
                FillParentProjectDropdownList();
                parentProjectPicker.IsVisible = true;
                projectPicker.Title = L10n.Localize("SelectSubProject");
                FillSubProjectsDropdownList(GetSelectedParentProjectId());
            }
            else
            {
                FillProjectDropdownList();
                parentProjectPicker.IsVisible = false;
            }
        }

        public HourEntryPage(string userId, DateTime date, List<HoursEntry> hourEntries)
        {
            this.userId = userId;
            hourEntriesForDate = hourEntries;
            LoginManager manager = new LoginManager();
            if (!manager.IsLoggedIn()) App.Current.MainPage = new ProjectHoursApp2.Views.MainPage();

            SetupPageUI();
            datePicker.Date = date;

            if (App.Organisation.HourlyRatesEnabled)
            {
                FillHourlyRateDropdownList();
                hourlyRatePicker.IsVisible = true;
            }
            else
            {
                hourlyRatePicker.IsVisible = false;
            }

            if (App.Organisation.SubprojectsEnabled)
            {
                FillParentProjectDropdownList();
                parentProjectPicker.IsVisible = true;
                projectPicker.Title = L10n.Localize("SelectSubProject");
                FillSubProjectsDropdownList(GetSelectedParentProjectId());
            }
            else
            {
                FillProjectDropdownList();
                parentProjectPicker.IsVisible = false;
            }
        }

        public HourEntryPage(HoursEntry hoursEntry, List<HoursEntry> hourEntries)
        {
            hourEntriesForDate = hourEntries;
            SetupPageUI();

            FillActivityDropdownList(hoursEntry.ProjectId);

            if (App.Organisation.HourlyRatesEnabled)
            {
                FillHourlyRateDropdownList();
                hourlyRatePicker.IsVisible = true;
            }
            else
            {
                hourlyRatePicker.IsVisible = false;
            }

            if (App.Organisation.SubprojectsEnabled)
            {
                FillParentProjectDropdownList();
                parentProjectPicker.IsVisible = true;

                projectPicker.Title = L10n.Localize("SelectSubProject");

                FillSubProjectsDropdownList(GetSelectedParentProjectId());
            }
            else
            {
                FillProjectDropdownList();
                parentProjectPicker.IsVisible = false;
            }


            SetItemToModify(hoursEntry);
        }

        #region Methods

        private void FillProjectDropdownList()
        {
            // Get projects
            var projectService = new ProjectService();
            projects = projectService.GetProjects();

            foreach(var project in projects)
            {
                project.Name = WebUtility.HtmlDecode(project.Name);
            }

            foreach (var project in projects)
            {
                projectPicker.Items.Add(project.Name);
            }
        }

        private void FillParentProjectDropdownList()
        {
            // Get projects
            var projectService = new ProjectService();
            parentProjects = projectService.GetParentProjects();

            foreach (var project in parentProjects)
            {
                project.Name = WebUtility.HtmlDecode(project.Name);
            }

            foreach (var project in parentProjects)
            {
                parentProjectPicker.Items.Add(project.Name);
            }
        }

        private void FillHourlyRateDropdownList()
        {
            var hourlyRateService = new HourlyRateService();
            hourlyRates = hourlyRateService.GetHourlyRates();

            foreach (var hourlyRate in hourlyRates)
            {
                hourlyRate.Name = WebUtility.HtmlDecode(hourlyRate.Name);
            }

            hourlyRatePicker.Items.Clear();
            var noneHourlyRate = L10n.Localize("None");
            hourlyRatePicker.Items.Add(noneHourlyRate);

            foreach (var hourlyRate in hourlyRates)
            {
                hourlyRatePicker.Items.Add(hourlyRate.Name);
            }
        }

        private void SetItemToModify(HoursEntry hoursEntry)
        {
            // Set stuff from data item
            this.ItemToModify = hoursEntry;

            // Set date
            datePicker.Date = ItemToModify.Date;

            if (App.Organisation.SubprojectsEnabled)
            {
                SetParentAndSubProjectPickerSelectedItems();
            }
            else
            {
                SetProjectPickerSelectedItem();
            }

            SetActivityPickerSelectedItem();

            SetHourlyRatePickerSelectedItem();

            if (timeSelector.BeginTimeEndTimeMode && hoursEntry.StartTime.HasValue && hoursEntry.EndTime.HasValue)
            {
                timeSelector.SelectStartEndTime(hoursEntry.StartTime.Value, hoursEntry.EndTime.Value);
            }
            else
            {
                timeSelector.SelectHoursMinutes(hoursEntry.Hours, hoursEntry.Minutes);
            }

            commentEntry.Text = ItemToModify.Comment;
            travelSwitch.IsToggled = ItemToModify.Travel;
        }
        private void SetProjectPickerSelectedItem()
        {
            int index = 0;
            foreach (var item in projectPicker.Items)
            {
                if (item == ItemToModify.ProjectName)
                {
                    projectPicker.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        private void SetParentAndSubProjectPickerSelectedItems()
        {
            int index = 0;
            foreach (var item in parentProjectPicker.Items)
            {
                if (item == ItemToModify.ParentProjectName)
                {
                    parentProjectPicker.SelectedIndex = index;
                    break;
                }
                index++;
            }

            index = 0;
            foreach (var item in projectPicker.Items)
            {
                if (item == ItemToModify.ProjectName)
                {
                    projectPicker.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        private void SetActivityPickerSelectedItem()
        {
            if (!ItemToModify.ActivityId.HasValue || activityPicker.Items == null || activityPicker.Items.Count == 0) return;
            int index = 0;
            foreach (var item in activityPicker.Items)
            {
                if (item == ItemToModify.ActivityName)
                {
                    activityPicker.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        private void SetHourlyRatePickerSelectedItem()
        {
            if (ItemToModify == null || hourlyRatePicker.Items == null || hourlyRatePicker.Items.Count == 0) return;
            int index = 0;
            foreach (var item in hourlyRatePicker.Items)
            {
                if (item == ItemToModify.HourlyRateName)
                {
                    hourlyRatePicker.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        private void SetupPageUI()
        {
            #region Top Menus

            projectPicker = new Picker
            {
                Title = L10n.Localize("SelectProject"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            parentProjectPicker = new Picker
            {
                Title = L10n.Localize("SelectProject"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            activityPicker = new Picker
            {
                Title = L10n.Localize("SelectActivity"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            activityPicker.Items.Add(L10n.Localize("None"));

            datePicker = new DatePicker
            {
                Format = "D"
            };

            timeSelector = new TimeSelector();

            hourlyRatePicker = new Picker
            {
                Title = L10n.Localize("SelectHourlyRate"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            commentEntry = new Entry() {
                TextColor = Xamarin.Forms.Color.Black
            };

            travelSwitch = new Switch()
            {
                #if __IOS__
                HorizontalOptions = LayoutOptions.Center,
                #endif
                Style = (Style)Application.Current.Resources["SwitchStyle"]
            };

            #endregion

            #region Scroll View
            dataEntryScrollView = new ScrollView();
            StackLayout stackLayoutForScroll = new StackLayout();
            stackLayoutForScroll.Children.Add(new Label()
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Select Date"
            });
            stackLayoutForScroll.Children.Add(datePicker);
            stackLayoutForScroll.Children.Add(parentProjectPicker);
            stackLayoutForScroll.Children.Add(projectPicker);
            stackLayoutForScroll.Children.Add(activityPicker);
            stackLayoutForScroll.Children.Add(hourlyRatePicker);
            stackLayoutForScroll.Children.Add(timeSelector);
            stackLayoutForScroll.Children.Add(new Label()
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Enter Comment",
                TextColor = Xamarin.Forms.Color.Black
            });
            stackLayoutForScroll.Children.Add(commentEntry);
            stackLayoutForScroll.Children.Add(new Label()
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Travel Time",
                TextColor = Xamarin.Forms.Color.Black
            });
            stackLayoutForScroll.Children.Add(travelSwitch);

            dataEntryScrollView.Content = stackLayoutForScroll;
            #endregion

            #region Button Grid

            saveButton = new Button
            {
                #if __IOS__
                BackgroundColor = (Color)Application.Current.Resources["DiamondColor"],
                #endif
                Text = "Save",
                Style = (Style)Application.Current.Resources["ButtonStyle"],

            };

            cancelButton = new Button
            {
                #if __IOS__
                BackgroundColor = (Color)Application.Current.Resources["DiamondColor"],
                #endif
                Text = "Cancel",
                Style = (Style)Application.Current.Resources["ButtonStyle"],
            };

            buttonGrid = new Grid()
            {
                Padding = new Thickness(5), 
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

            buttonGrid.Children.Add(cancelButton, 0, 0);
            buttonGrid.Children.Add(saveButton, 1, 0);
            #endregion

            #region Event Handling
            projectPicker.SelectedIndexChanged += ProjectPicker_SelectedIndexChanged;
            parentProjectPicker.SelectedIndexChanged += ParentProjectPicker_SelectedIndexChanged;
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;
            #endregion

            // Set up content page.
            Content = new StackLayout
            {
                Padding = new Thickness(0),
                Children =
                    {
                       new PageTitleModal() {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        new StackLayout
                        {
                             BackgroundColor = Color.White,
                             Padding = new Thickness(10, 40, 10, 10),
                             VerticalOptions= LayoutOptions.Start,
                             Children =
                            {
                                dataEntryScrollView,
                                buttonGrid
                            }
                        }
                    }
            };
        }

        #endregion Methods

        private void ParentProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Guid? parentProjectId = GetSelectedParentProjectId();
            FillSubProjectsDropdownList(parentProjectId);
        }

        private void FillSubProjectsDropdownList(Guid? parentProjectId)
        {
            // Get Subprojects
            if (parentProjectId.HasValue)
            {
                projectPicker.Items.Clear();
                var projectService = new ProjectService();

                projects = projectService.GetSubProjects(parentProjectId.Value);

                foreach (var project in projects)
                {
                    project.Name = WebUtility.HtmlDecode(project.Name);
                }

                foreach (var project in projects)
                {
                    projectPicker.Items.Add(project.Name);
                }
            }
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void SaveButton_Clicked(object sender, EventArgs e)
        {
            Guid projectId = GetSelectedProjectId();
            Guid? parentProjectId = GetSelectedParentProjectId();
            Guid? activityId = GetSelectedActivityId();

            if (timeSelector.BeginTimeEndTimeMode)
            {
                SaveTimeStartTimeEndTime(projectId, parentProjectId, activityId);
            }
            else
            {
                SaveTimeHoursMinutes(projectId, parentProjectId, activityId);
            }
        }

        private void SaveTimeHoursMinutes(Guid projectId, Guid? parentProjectId, Guid? activityId)
        {
            string hours = timeSelector.GetSelectedHours();
            string minutes = timeSelector.GetSelectedMinutes();

            string error = Validate(hours, minutes, projectId, parentProjectId, activityId);
            if (string.IsNullOrEmpty(error))
            {
                SaveHourEntry(hours, minutes, projectId);
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), error, "OK");
            }
        }

        private void SaveTimeStartTimeEndTime(Guid projectId, Guid? parentProjectId, Guid? activityId)
        {
            TimeSpan startTime = timeSelector.GetSelectedStartTime();
            TimeSpan endTime = timeSelector.GetSelectedEndTime();

            string error = Validate(startTime, endTime, projectId, parentProjectId, activityId);
            if (string.IsNullOrEmpty(error))
            {
                SaveHourEntry(startTime, endTime, projectId);
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), error, "OK");
            }
        }

        private bool SaveHourEntry(string hoursText, string minutesText, Guid projectId)
        {
            HoursEntryService hoursEntryService = new HoursEntryService();
            bool saveHoursEntrySucess;
            if (ItemToModify == null) // Create new item
            {
                HoursEntry newHourEntry = CreateNewHourEntry(hoursText, minutesText, projectId);
                saveHoursEntrySucess = hoursEntryService.PostHoursEntry(newHourEntry);
            }
            else // Update existing item
            {
                UpdateModifiedHourEntry(hoursText, minutesText, projectId);

                saveHoursEntrySucess = hoursEntryService.PutHoursEntry(ItemToModify);
            }

            if (saveHoursEntrySucess)
            {
                Navigation.PopModalAsync();
                MessagingCenter.Send(this, "popped");
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), L10n.Localize("ErrorSavingHours"), "OK");
            }

            return saveHoursEntrySucess;
        }

        private bool SaveHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId)
        {
            HoursEntryService hoursEntryService = new HoursEntryService();
            bool saveHoursEntrySucess;
            if (ItemToModify == null) // Create new item
            {
                HoursEntry newHourEntry = CreateNewHourEntry(startTime, endTime, projectId);
                saveHoursEntrySucess = hoursEntryService.PostHoursEntry(newHourEntry);
            }
            else // Update existing item
            {
                UpdateModifiedHourEntry(startTime, endTime, projectId);
                saveHoursEntrySucess = hoursEntryService.PutHoursEntry(ItemToModify);
            }

            if (saveHoursEntrySucess)
            {
                Navigation.PopModalAsync();
                MessagingCenter.Send(this, "popped");
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), L10n.Localize("ErrorSavingHours"), "OK");
            }

            return saveHoursEntrySucess;
        }

        private bool HourlyRatesEnabled()
        {
            Task<AccountInfo> accountInfoTask = SecureStorageAccountStore.GetAccountAsync();
            AccountInfo accountInfo = accountInfoTask.Result;

            return accountInfo.HourlyRatesEnabled;
        }

        private void UpdateModifiedHourEntry(string hoursText, string minutesText, Guid projectId)
        {
            ItemToModify.Hours = Convert.ToInt32(hoursText);
            ItemToModify.Minutes = Convert.ToInt32(minutesText);
            ItemToModify.Date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, 0, 0, 0, 0);
            ItemToModify.StartTime = null;
            ItemToModify.EndTime = null;
            ItemToModify.ProjectId = projectId;
            ItemToModify.ParentProjectId = GetSelectedParentProjectId();
            ItemToModify.ActivityId = GetSelectedActivityId();
            if(App.Organisation.HourlyRatesEnabled)
                ItemToModify.HourlyRateId = GetSelectedHourlyRateId();
            ItemToModify.Travel = travelSwitch.IsToggled;
            ItemToModify.Comment = commentEntry.Text;
            ItemToModify.EntryCreated = DateTime.Now;
            ItemToModify.TimeZone = TimeZoneInfo.Local.Id;
            ItemToModify.UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks;
        }

        private HoursEntry CreateNewHourEntry(string hoursText, string minutesText, Guid projectId)
        {
            // Create new time entry
            HoursEntry newHourEntry = new HoursEntry
            {
                Hours = Convert.ToInt32(hoursText),
                Minutes = Convert.ToInt32(minutesText),
                Date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, 0,0,0,0),
                ProjectId = projectId,
                ParentProjectId = GetSelectedParentProjectId(),
                ActivityId = GetSelectedActivityId(),
                HourlyRateId = GetSelectedHourlyRateId(),
                Travel = travelSwitch.IsToggled,
                Comment = commentEntry.Text,
                EntryCreated = DateTime.Now,
                ApplicationUserId = userId,
                Id = Guid.NewGuid(),
                TimeZone = TimeZoneInfo.Local.Id,
                UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks,
            };


            return newHourEntry;
        }

        private void UpdateModifiedHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId)
        {
            TimeSpan hoursWorked = endTime - startTime;

            ItemToModify.Date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day,0,0,0,0);
            ItemToModify.StartTime = ItemToModify.Date.Add(startTime);
            ItemToModify.EndTime = ItemToModify.Date.Add(endTime);
            ItemToModify.Hours = hoursWorked.Hours;
            ItemToModify.Minutes = hoursWorked.Minutes;
            ItemToModify.ProjectId = projectId;
            ItemToModify.ParentProjectId = GetSelectedParentProjectId();
            ItemToModify.ActivityId = GetSelectedActivityId();
            if (App.Organisation.HourlyRatesEnabled)
                ItemToModify.HourlyRateId = GetSelectedHourlyRateId();
            ItemToModify.Travel = travelSwitch.IsToggled;
            ItemToModify.Comment = commentEntry.Text;
            ItemToModify.EntryCreated = DateTime.Now;
            ItemToModify.TimeZone = TimeZoneInfo.Local.Id;
            ItemToModify.UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks;
        }

        private HoursEntry CreateNewHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId)
        {
            // Create new time entry
            DateTime date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day,0,0,0,0);
            TimeSpan hoursWorked = endTime - startTime;

            HoursEntry newHourEntry = new HoursEntry
            {
                Date = date,
                StartTime = date.Add(startTime),
                EndTime = date.Add(endTime),
                Hours = hoursWorked.Hours,
                Minutes = hoursWorked.Minutes,
                ProjectId = projectId,
                ParentProjectId = GetSelectedParentProjectId(),
                ActivityId = GetSelectedActivityId(),
                HourlyRateId = GetSelectedHourlyRateId(),
                Travel = travelSwitch.IsToggled,
                Comment = commentEntry.Text,
                EntryCreated = DateTime.Now,
                ApplicationUserId = userId,
                TimeZone = TimeZoneInfo.Local.Id,
                UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks,
                Id = Guid.NewGuid()
            };

            return newHourEntry;
        }

        private string Validate(TimeSpan startTime, TimeSpan endTime, Guid projectId, Guid? parentProjectId, Guid? activityId)
        {
            StringBuilder errors = new StringBuilder();

            if (endTime <= startTime)
            {
                errors.Append(L10n.Localize("ValidateStartEndTime") + Environment.NewLine);
            }

            if(App.Organisation.OverlappingTimeEntriesNotAllowed)
            {
                if(hourEntriesForDate != null && hourEntriesForDate.Any())
                {
                    foreach(HoursEntry entry in hourEntriesForDate)
                    {
                        if(entry.StartTime != null && entry.EndTime != null && (ItemToModify == null || entry.Id != ItemToModify.Id))
                        {
                            DateTime midnight = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day,0,0,0,0);
                            DateTime newEntryStartTime = midnight.Add(startTime);
                            DateTime newEntryEndTime = midnight.Add(endTime);
                            if(newEntryStartTime < entry.EndTime && newEntryEndTime > entry.StartTime)
                            {
                                errors.Append(L10n.Localize("ValidateStartEndTimeCannotOverlap") + Environment.NewLine);
                                break; //if there's one error you're done.               
                            }
                        }
                    }
                }
            }

            ValidateProjectActivityAndComments(projectId, parentProjectId, activityId, errors);

            return errors.ToString();
        }

        private string Validate(string hoursText, string minutesText, Guid projectId, Guid? parentProjectId, Guid? activityId)
        {
            StringBuilder errors = new StringBuilder();

            if(string.IsNullOrEmpty(hoursText) && string.IsNullOrEmpty(minutesText))
            {
                errors.Append(L10n.Localize("ValidateTime") + Environment.NewLine);
            }
            else
            {
                if (!string.IsNullOrEmpty(hoursText))
                {
                    if (!int.TryParse(hoursText, out int hours))
                    {
                        errors.Append(L10n.Localize("ValidateHours") + Environment.NewLine);
                    }
                    else
                    {
                        if (hours < 0)
                        {
                            errors.Append(L10n.Localize("ValidatePositiveHours") + Environment.NewLine);
                        }
                    }

                }

                if (!string.IsNullOrEmpty(minutesText))
                {
                    if (!int.TryParse(minutesText, out int minutes))
                    {
                        errors.Append(L10n.Localize("ValidateMinutes") + Environment.NewLine);
                    }
                    else
                    {
                        if (minutes > 59)
                        {
                            errors.Append(L10n.Localize("ValidateMinutesMaxValue") + Environment.NewLine);
                        }
                        if (minutes < 0)
                        {
                            errors.Append(L10n.Localize("ValidatePositiveMinutes") + Environment.NewLine);
                        }

                    }

                }
            }

            ValidateProjectActivityAndComments(projectId, parentProjectId, activityId, errors);

            return errors.ToString();
        }

        private void ValidateProjectActivityAndComments(Guid projectId, Guid? parentProjectId, Guid? activityId, StringBuilder errors)
        {
            
            if (App.Organisation.SubprojectsEnabled && (!parentProjectId.HasValue ||parentProjectId == Guid.Empty))
            {
                errors.Append(L10n.Localize("ValidateSelectProject"));
                errors.Append(Environment.NewLine);
            }

            if (projectId == Guid.Empty)
            {
                if (App.Organisation.SubprojectsEnabled)
                {
                    errors.Append(L10n.Localize("ValidateSelectSubProject"));
                }
                else
                {
                    errors.Append(L10n.Localize("ValidateSelectProject"));
                }
                errors.Append(Environment.NewLine);
            }

            if (App.Organisation.ActivityEntryRequired && (!activityId.HasValue || activityId == Guid.Empty))
            {
                errors.Append(L10n.Localize("ValidateSelectActivity"));
                errors.Append(Environment.NewLine);
            }
            

            if (!string.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140)
            {
                errors.Append(string.Format(L10n.Localize("ValidateComment"), commentEntry.Text.Length));
            }
        }

        private Guid GetSelectedProjectId()
        {
            if(projectPicker.SelectedIndex == -1)
            {
                return Guid.Empty;
            }
            else
            {
                string projectName = projectPicker.Items[projectPicker.SelectedIndex];

                Guid projectId = projects.Where(p => p.Name == projectName).FirstOrDefault().Id;

                return projectId;
            }
           
        }

        private Guid? GetSelectedParentProjectId()
        {
            if(parentProjectPicker.SelectedIndex == -1)
            {
                return null;
            }
            else
            {
                string projectName = parentProjectPicker.Items[parentProjectPicker.SelectedIndex];

                Guid projectId = parentProjects.Where(p => p.Name == projectName).FirstOrDefault().Id;

                return projectId;
            }
           
        }

        private Guid? GetSelectedActivityId()
        {
            if(activityPicker.SelectedIndex == -1)
            {
                return null;
            }
            else
            {
                string activityName = activityPicker.Items[activityPicker.SelectedIndex];

                Guid? activityId = null;
                if (activityName != L10n.Localize("None"))
                {
                    activityId = activities.Where(a => a.Name == activityName).FirstOrDefault().Id;
                }

                return activityId;
            }
          
        }

        private Guid? GetSelectedHourlyRateId()
        {
            if (hourlyRatePicker.SelectedIndex == -1)
            {
                return null;
            }
            else
            {
                string hourlyRateName = hourlyRatePicker.Items[hourlyRatePicker.SelectedIndex];

                Guid? hourlyRateId = null;
                if (hourlyRateName != L10n.Localize("None"))
                {
                    hourlyRateId = hourlyRates.Where(a => a.Name == hourlyRateName).FirstOrDefault().Id;
                }

                return hourlyRateId;
            }
        }

        private void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Guid projectId = GetSelectedProjectId();
            if (projectId != Guid.Empty)
            {
                FillActivityDropdownList(projectId);
            }
        }

        private void FillActivityDropdownList(Guid projectId)
        {
            // Get activities
            var activityService = new ActivityService();
            if (App.Organisation.SubprojectsEnabled)
            {
                activities = activityService.GetActivitiesSubProject(projectId.ToString());
            }
            else
            {
                activities = activityService.GetActivities(projectId.ToString());
            }
            
            foreach (var activity in activities)
            {
                activity.Name = WebUtility.HtmlDecode(activity.Name);
            }

            activityPicker.Items.Clear();
            foreach (var activity in activities)
            {
                activityPicker.Items.Add(activity.Name);
            }

            var noneActivity = L10n.Localize("None");
            
            if (!App.Organisation.DisplayFirstActivityAsDefault && !App.Organisation.ActivityEntryRequired)
            {
                activityPicker.Items.Insert(0, noneActivity);
            }
            else
            {
                if (App.Organisation.DisplayFirstActivityAsDefault && activityPicker.Items != null && activityPicker.Items.Count > 0)
                {
                    activityPicker.SelectedIndex = 0;
                }

                if (!App.Organisation.ActivityEntryRequired)
                {
                    activityPicker.Items.Add(noneActivity);
                }
            }
        }

        #region Properties

        public DateTime SelectedDate
        {
            get
            {
                return datePicker.Date;
            }
        }

        #endregion Properties
    }
}
