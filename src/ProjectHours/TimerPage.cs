/*
 * Shows and drives one server-side work timer through project, activity and hourly-rate pickers,
 * an elapsed-time label and a row of tap images for start or continue, pause, cancel and stop. On
 * construction the project and hourly-rate pickers are filled from their services. The page then
 * reads the server's timer and restores the Finished, Paused or Running state. Each state rebuilds
 * the button grid and records itself in the shared GlobalTimerState, which the tap handlers,
 * validation and the tick callback all read. Start, pause and continue call TimerService under one
 * lock and switch the UI state only when the call succeeds, while stop hands the timer to a modal
 * TimerSavePage. The elapsed label is seeded from the server's progress string and then advanced
 * locally once a second by a Device.StartTimer callback, which runs only while its token matches
 * the ticker field and the state is Running.
 */
using Newtonsoft.Json;
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp;
using ProjectHoursApp.Model;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp2.Models;
using ProjectHoursApp2.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using ToolbarItem = Xamarin.Forms.ToolbarItem;

namespace ProjectHours
{

    /// <summary>
    /// Every control is created in SetupPageUI, which the constructor calls, and the
    /// SetButtonsTo*State methods then rearrange the button grid.
    /// </summary>
    public class TimerPage : ContentPage
    {
        /// <summary>
        /// Projects from ProjectService, with names HTML-decoded in place so that each Name equals
        /// the text shown in projectPicker; the name-based lookups in both directions depend on
        /// that match.
        /// </summary>
        private List<Project> projects;

        /// <summary>
        /// Activities of the currently selected project, reloaded on every project change; the
        /// field is null until the first project selection.
        /// </summary>
        private List<Activity> activities;

        private Picker projectPicker;

        /// <summary>
        /// Shows elapsed time as hours:minutes:seconds; StopAndSaveTimer sends this exact text as
        /// the timer's Progress.
        /// </summary>
        private Label progressLabel;

        private Picker activityPicker;

        /// <summary>
        /// Its items are the localized None label at index 0 followed by the rate names, so a
        /// rate's picker index is its list index plus one.
        /// </summary>
        private Picker hourlyRatePicker;

        /// <summary>
        /// Shows the localized Running or Paused text, or is empty when no timer is active.
        /// </summary>
        private Label stateLabel;

        /// <summary>
        /// Three equal columns by two rows; each SetButtonsTo*State call discards its children and
        /// recreates them.
        /// </summary>
        private Grid buttonGrid;

        /// <summary>
        /// Each field holds the image most recently created by its Initialize* method, and every
        /// such call replaces it with a new Image and tap recognizer.
        /// </summary>
        private Image imageStart;
        private Image imagePause;
        private Image imageStop;
        private Image imageCancel;

        /// <summary>
        /// Finished, Running or Paused, read by the tap handlers, Validate, SetActivityPickerTitle
        /// and every tick of GetProgress.
        /// </summary>
        private GlobalTimerState state = new GlobalTimerState();

        /// <summary>
        /// Held around the start, pause, continue, cancel and stop steps, so these steps and their
        /// TimerService calls never overlap one another.
        /// </summary>
        private readonly object timerServicesLock = new object();

        /// <summary>
        /// Id of the timer the page shows; pause, continue, cancel, progress and save all address
        /// the server by it.
        /// </summary>
        private Guid currentTimerId;

        /// <summary>
        /// Local elapsed count, seeded from the server's progress and advanced by one second on
        /// each tick in GetProgress.
        /// </summary>
        private TimeSpan TimerTimeElapsed;

        // The token of the one tick callback that may run; null while none runs.
        private object ticker;

        /// <summary>
        /// Created only on iOS, where it replaces the styled backButton at the bottom of the
        /// layout.
        /// </summary>
        private Button iOSBackButton;
        private Button backButton;

        public TimerPage()
        {
            var loginManager = new LoginManager();

            // When the user is not logged in, the main page is swapped for MainPage, but this page
            // is still built afterwards, so the service calls in SetupPageUI still run.
            if (!loginManager.IsLoggedIn())
            {
                Application.Current.MainPage = new MainPage();
            }

            SetupPageUI();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resumes the counter stopped when the page disappeared, from the server's progress.
            if (ticker == null)
            {
                // StartUpdatingProgressLabel does nothing unless the state is Running, so a paused
                // or finished page shows a still counter.
                StartUpdatingProgressLabel(false);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Ends the tick callback, so it does not keep a page that is gone alive.
            ticker = null;
        }

        private List<HourlyRate> hourlyRates;

        /// <summary>
        /// Reloads hourlyRates from the service and rebuilds the picker. It can run again from
        /// SetHourlyRatePickerSelectedItem, which is why the items are cleared first.
        /// </summary>
        private void FillHourlyRateDropdownList()
        {
            hourlyRates = new HourlyRateService().GetHourlyRates();

            foreach (var item in hourlyRates)
            {
                // Decoding in place keeps each rate's Name equal to the picker text, which
                // GetSelectedHourlyRateId and SetHourlyRatePickerSelectedItem compare against.
                item.Name = System.Net.WebUtility.HtmlDecode(item.Name);
            }

            hourlyRatePicker.Items.Clear();

            string noneLabel = L10n.Localize("None");

            // With rates [A, B] the items become [None, A, B].
            hourlyRatePicker.Items.Add(noneLabel);

            foreach (var hourlyRate in hourlyRates)
            {
                hourlyRatePicker.Items.Add(hourlyRate.Name);
            }
        }

        /// <summary>
        /// Builds every control, fills the project and rate lists, lays out the page for the
        /// current platform and finally restores the timer state from the server.
        /// </summary>
        private void SetupPageUI()
        {
            NavigationPage.SetTitleView(this, new PageTitle());
            
            projectPicker = new Picker
            {
                Title = L10n.Localize("SelectProject"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            activityPicker = new Picker
            {
                Title = "",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // populate necessary for setting selected item later
            activityPicker.Items.Add(L10n.Localize("None"));

            hourlyRatePicker = new Picker
            {
                Title = L10n.Localize("SelectHourlyRate"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The rate picker stays in the layout either way; the organisation flag only decides
            // whether it is visible.
            if (App.Organisation.HourlyRatesEnabled)
            {
                hourlyRatePicker.IsVisible = true;
            }
            else
            {
                hourlyRatePicker.IsVisible = false;
            }

            this.progressLabel = new Label
            {
                Text = "00.00.00",
                HorizontalTextAlignment = TextAlignment.Center
            };
            progressLabel.Scale = 4;

            this.stateLabel = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            stateLabel.Scale = 1;

            // The projects are filled before the SelectedIndexChanged handler is attached. From
            // then on, every change of project selection, including ones made in code, reloads the
            // activity list.
            FillProjectDropdownList();

            FillHourlyRateDropdownList();

            projectPicker.SelectedIndexChanged += ProjectPicker_SelectedIndexChanged;

            // These calls create all four image fields up front. The *Enable methods called by
            // SetButtonsToInitialState need imagePause to exist even though that state puts no
            // pause image in the grid.
            InitializeStartImage();
            InitializeCancelImage();
            InitializeStopImage();
            InitializePauseImage();
            
            buttonGrid = new Grid
            {
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // image with icon
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // image label

            // Three equal star weights give each image and its caption a third of the width.
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });


            // Styled from the application's ButtonStyle resource, and placed only in the non-iOS
            // layout.
            backButton = new Button
            {
                Text = L10n.Localize("Back")
            };
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            backButton.Margin = 10;

            // The iOS layout leaves out the large Timer heading, uses smaller footnotes and its
            // own unstyled back button; the two layouts otherwise hold the same controls in the
            // same order.
            if (Device.RuntimePlatform == Device.iOS)
            {
                iOSBackButton = new Button();
                iOSBackButton.Text = L10n.Localize("Back");
                iOSBackButton.Clicked += IOSBackButton_Clicked;
                                
                this.Content = new StackLayout
                {
                    Children = {
                        new StackLayout {
                            Children =
                            {
                                new StackLayout
                                {
                                    Children = { projectPicker, activityPicker, hourlyRatePicker }
                                }
                            }
                        },
                        new Frame { Content = progressLabel },
                        stateLabel,
                        buttonGrid,
                        new Label { Text =  L10n.Localize("TimerRunsOnServer"), Scale = 0.6, TextColor = Color.Gray },
                        new Label { Text =  L10n.Localize("TimersOlderThanOneWeekWillBeRemoved"), Scale = 0.6, TextColor = Color.Gray },
                        iOSBackButton
                    }
                };

            }
            else
            {
                this.Content = new StackLayout
                {
                    Children = {
                        new Frame { 
                            Content = new Label { Text = L10n.Localize("Timer"), Scale = 4, HorizontalTextAlignment = TextAlignment.Center }  
                        },
                        new StackLayout {
                            Children =
                            {
                                new StackLayout
                                {
                                    Children = { projectPicker, activityPicker, hourlyRatePicker }
                                }
                            }
                        },
                        new Frame { Content = progressLabel },
                        stateLabel,
                        buttonGrid,
                        new Label { Text =  L10n.Localize("TimerRunsOnServer"), Scale = 0.8, TextColor = Color.Gray  },
                        new Label { Text =  L10n.Localize("TimersOlderThanOneWeekWillBeRemoved"), Scale = 0.8, TextColor = Color.Gray },
                        backButton
                    }
                };

            }

            // Runs last because it needs the pickers, the project and rate lists and the button
            // grid already in place.
            SetTimerPageStateOnPageInit();
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            NavigateBackToAddHoursPage();
        }

        private void IOSBackButton_Clicked(object sender, EventArgs e)
        {
            NavigateBackToAddHoursPage();
        }

        /// <summary>
        /// Builds the page from the single timer returned by the server. An empty Id means there is
        /// no timer. A paused timer restores the selections without ticking. A running timer also
        /// restores the selections and starts the live counter. A timer whose project is no longer
        /// in the project list (inactive) is cancelled, whether paused or running.
        /// </summary>
        private void SetTimerPageStateOnPageInit()
        {
            // The server returns at most this one timer, and an empty Id stands for none.
            var timer = new TimerService().GetTimer();

            // no timer
            if (timer.Id == Guid.Empty)
            {
                SetButtonsToInitialState();
            }
            else if (timer.State == TimerState.Paused && projects.Any(p => p.Id == timer.ProjectId))
            {
                // The project must be set first: changing projectPicker.SelectedIndex fires
                // ProjectPicker_SelectedIndexChanged, which loads the activities that
                // SetActivityPickerSelectedItem searches.
                SetProjectPickerSelectedItem(timer.ProjectId);
                SetActivityPickerSelectedItem(timer.ActivityId);
                SetHourlyRatePickerSelectedItem(timer.HourlyRateId);
                currentTimerId = timer.Id;
                SetButtonsToPausedState();
            }
            else if (timer.State == TimerState.Running || timer.State == TimerState.Paused)
            {
                var projectService = new ProjectService();

                List<Project2> allProjects = projectService.GetProjects2();

                // The full list from GetProjects2 is searched here rather than the projects field,
                // and its Active flag decides between cancelling and restoring.
                Project2 myproject = allProjects.Where(
                    p => p.Id == timer.ProjectId).First();

                // A running or paused timer on an inactive project is cancelled on the server.
                // The detail page is left to the caller that is opening this page, and the
                // recursive call then builds this page again from the server's state.
                if (!myproject.Active)
                {
                    // cancel the timer of an inactive project
                    currentTimerId = timer.Id;
                    new TimerService().CancelTimer(currentTimerId);

                    // recall 
                    SetTimerPageStateOnPageInit();

                }
                else
                {
                    // Same order as in the paused branch: project first, so that its activities
                    // are loaded before the activity lookup.
                    SetProjectPickerSelectedItem(timer.ProjectId);
                    SetActivityPickerSelectedItem(timer.ActivityId);
                    SetHourlyRatePickerSelectedItem(timer.HourlyRateId);
                    currentTimerId = timer.Id;
                    SetButtonsToRunningState();

                    // Passing false makes the counter start from the server's progress rather than
                    // from zero.
                    StartUpdatingProgressLabel(false);
                }
            }
        }

        /// <summary>
        /// Maps the id to a name through projects, then selects the first picker item with that
        /// name; when no item matches, the selection stays as it was.
        /// </summary>
        private void SetProjectPickerSelectedItem(Guid projectId)
        {
            var currentProjectName = projects.Where(p => p.Id == projectId).
                FirstOrDefault().Name;
            int index = 0;
            foreach (var item in projectPicker.Items)
            {
                if (item == currentProjectName)
                {
                    projectPicker.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// A null or Guid.Empty id means no activity, and the picker is left untouched; otherwise
        /// the name is looked up in the activities just loaded for the selected project.
        /// </summary>
        private void SetActivityPickerSelectedItem(Guid? activityId)
        {
            if (activityId.HasValue &&
                activityId != Guid.Empty)
            {
                var currentActivityName = activities.Where(a => a.Id == activityId).
                    FirstOrDefault().Name;
                int index = 0;
                foreach (var item in activityPicker.Items)
                {
                    if (item == currentActivityName)
                    {
                        activityPicker.SelectedIndex = index;
                        break;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Loads the rates if they are missing, then selects by name. Because index 0 is None, the
        /// rate at list position 0 lands on picker index 1.
        /// </summary>
        private void SetHourlyRatePickerSelectedItem(Guid? hourlyRateId)
        {
            if (hourlyRateId.HasValue &&
               hourlyRateId != Guid.Empty)
            {
                if (hourlyRates == null)
                {
                    FillHourlyRateDropdownList();
                }

                var currentHourlyRateName = hourlyRates.Where(a => a.Id == hourlyRateId).
                    FirstOrDefault().Name;
                int index = 0;
                foreach (var item in hourlyRatePicker.Items)
                {
                    if (item == currentHourlyRateName)
                    {
                        hourlyRatePicker.SelectedIndex = index;
                        break;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Each Initialize* method builds a new image with its own tap recognizer, stores it in its
        /// field and returns it so that the grid can place it.
        /// </summary>
        private Image InitializeStartImage()
        {
            imageStart = new Image { Source = "play.png" };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageStart_Tapped;
            imageStart.GestureRecognizers.Add(tapGestureRecognizer);

            return imageStart;
        }

        private Image InitializeStopImage()
        {
            imageStop = new Image { Source = "stop.png" };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageStop_Tapped;
            imageStop.GestureRecognizers.Add(tapGestureRecognizer);

            return imageStop;
        }

        private Image InitializePauseImage()
        {
            imagePause = new Image { Source = "pause.png" };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImagePause_Tapped;
            imagePause.GestureRecognizers.Add(tapGestureRecognizer);

            return imagePause;
        }

        private Image InitializeCancelImage()
        {
            imageCancel = new Image { Source = "delete.png" };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageCancel_Tapped;
            imageCancel.GestureRecognizers.Add(tapGestureRecognizer);

            return imageCancel;
        }

        /// <summary>
        /// The title is blank when nothing is selected in the Finished or Paused state, and
        /// otherwise it shows the localized SelectActivity prompt. Callers update the state first,
        /// so this method sees the new state.
        /// </summary>
        private void SetActivityPickerTitle()
        {
            if (activityPicker.SelectedIndex == -1 &&
                (state.GetState() == TimerState.Finished || state.GetState() == TimerState.Paused))
            {
                activityPicker.Title = "";
            }
            else
            {
                activityPicker.Title = L10n.Localize("SelectActivity");
            }
        }

        /// <summary>
        /// Resets the page for a new timer: Finished state, cleared selections, a zero counter,
        /// Start, Cancel and Stop images with only Start usable, and editable pickers.
        /// </summary>
        private void SetButtonsToInitialState()
        {
            state.UpdateState(TimerState.Finished);
            SetActivityPickerTitle();

            projectPicker.SelectedIndex = -1;
            activityPicker.SelectedIndex = -1;
            hourlyRatePicker.SelectedIndex = -1;
            stateLabel.Text = "";
            progressLabel.Text = "00:00:00";
            buttonGrid.Children.Clear();
            // Column 0 holds Start, column 1 Cancel and column 2 Stop, each with its caption in
            // row 1 below it.
            buttonGrid.Children.Add(InitializeStartImage(), 0, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Start"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Children.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Children.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);

            imageStartEnable(true);
            imageCancelEnable(false);
            imageStopEnable(false);
            imagePauseEnable(false);

            projectPicker.IsEnabled = true;
            activityPicker.IsEnabled = true;
            hourlyRatePicker.IsEnabled = true;

        }

        /// <summary>
        /// On UWP, enabling builds a fresh image with its own tap handler in the field, and
        /// disabling removes the tap recognizers from the image the field holds; on other platforms
        /// IsEnabled is toggled. The three methods below follow the same pattern.
        /// </summary>
        private void imageStartEnable(bool enable)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (enable)
                {
                    InitializeStartImage();
                }
                else
                {
                    imageStart.GestureRecognizers.Clear();
                }
            }
            else
            {
                imageStart.IsEnabled = enable;
            }
        }

        private void imagePauseEnable(bool enable)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (enable)
                {
                    InitializePauseImage();
                }
                else
                {
                    imagePause.GestureRecognizers.Clear();
                }
            }
            else
            {
                imagePause.IsEnabled = enable;
            }
        }

        private void imageCancelEnable(bool enable)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (enable)
                {
                    InitializeCancelImage();
                }
                else
                {
                    imageCancel.GestureRecognizers.Clear();
                }
            }
            else
            {
                this.imageCancel.IsEnabled = enable;
            }
        }

        private void imageStopEnable(bool enable)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (enable)
                {
                    InitializeStopImage();
                }
                else
                {
                    imageStop.GestureRecognizers.Clear();
                }
            }
            else
            {
                this.imageStop.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Running puts Pause in column 0 in place of Start, enables Pause, Cancel and Stop, and
        /// locks all three pickers so the selection cannot change mid-timer.
        /// </summary>
        private void SetButtonsToRunningState()
        {
            state.UpdateState(TimerState.Running);
            SetActivityPickerTitle();
            stateLabel.Text = L10n.Localize("Running");

            // SetActivityPickerTitle blanks the title only in Finished or Paused, so Running
            // blanks it here when no activity was chosen.
            if (activityPicker.SelectedIndex == -1)
            {
                activityPicker.Title = "";
            }

            buttonGrid.Children.Clear();
            buttonGrid.Children.Add(InitializePauseImage(), 0, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Pause"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Children.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Children.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);


            imageStartEnable(false);
            imageCancelEnable(true);
            imageStopEnable(true);
            imagePauseEnable(true);

            projectPicker.IsEnabled = false;
            activityPicker.IsEnabled = false;
            hourlyRatePicker.IsEnabled = false;
        }

        /// <summary>
        /// Paused shows the Start image captioned Continue in column 0; there is no pause image in
        /// the grid, and the pickers stay locked.
        /// </summary>
        private void SetButtonsToPausedState()
        {
            state.UpdateState(TimerState.Paused);
            SetActivityPickerTitle();
            stateLabel.Text = L10n.Localize("Paused");
            buttonGrid.Children.Clear();
            buttonGrid.Children.Add(InitializeStartImage(), 0, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Continue"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Children.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Children.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Children.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);


            imageStartEnable(true);
            imageCancelEnable(true);
            imageStopEnable(true);
            imagePauseEnable(false);

            projectPicker.IsEnabled = false;
            activityPicker.IsEnabled = false;
            hourlyRatePicker.IsEnabled = false;

        }

        #region

        /// <summary>
        /// Called once from SetupPageUI, so the picker is not cleared before the project names are
        /// added.
        /// </summary>
        private void FillProjectDropdownList()
        {
            var service = new ProjectService();
            projects = service.GetProjects();

            foreach (var item in projects)
            {
                item.Name = System.Net.WebUtility.HtmlDecode(item.Name);
            }

            foreach (var item in projects)
            {
                projectPicker.Items.Add(item.Name);
            }
        }

        /// <summary>
        /// Loads and decodes the activities of one project and rebuilds the picker. Where the None
        /// entry goes, and whether the first activity is preselected, depends on the organisation's
        /// settings.
        /// </summary>
        private void FillActivityDropdownList(Guid projectId)
        {
            var service = new ActivityService();
            // When no project is selected, the id passed is Guid.Empty's text.
            activities = service.GetActivities(projectId.ToString());

            foreach (var item in activities)
            {
                item.Name = System.Net.WebUtility.HtmlDecode(item.Name);
            }

            activityPicker.Items.Clear();
            
            foreach (var activity in activities)
            {
                activityPicker.Items.Add(activity.Name);
            }

            // Example with activities [A, B]: with neither flag set, the items are [None, A, B]
            // and nothing is selected. With DisplayFirstActivityAsDefault on and entry not
            // required, the items are [A, B, None] and A is selected. With entry required, the
            // items are [A, B].
            string activityNoneLabel = L10n.Localize("None");

            // if true then user can start a timer with activity None
            if (!App.Organisation.DisplayFirstActivityAsDefault &&
                !App.Organisation.ActivityEntryRequired)
            {
                activityPicker.Items.Insert(0, activityNoneLabel);
            }
            else
            {
                if (App.Organisation.DisplayFirstActivityAsDefault &&
                    activityPicker.Items != null &&
                    activityPicker.Items.Count > 0)
                {
                    // The first activity is selected before any None label is appended, so index 0
                    // is always a real activity.
                    activityPicker.SelectedIndex = 0;
                }

                if (!App.Organisation.ActivityEntryRequired)
                {                    
                    activityPicker.Items.Add(activityNoneLabel);
                }
            }
        }

        private void ImagePause_Tapped(object sender, EventArgs eventArgs)
        {
            PauseTimer();
        }

        private void ImageStop_Tapped(object sender, EventArgs eventArgs)
        {
            StopAndSaveTimer();
        }

        /// <summary>
        /// Asks for confirmation first, and on No nothing happens. Errors from CancelTimer,
        /// including the server call, are shown in an alert and the page stays where it is.
        /// </summary>
        private async void ImageCancel_Tapped(object sender, EventArgs eventArgs)
        {
            var cancelTimer = await this.DisplayAlert(
                L10n.Localize("CancelTimer"),
                L10n.Localize("CancelTimerConfirm"),
                L10n.Localize("Yes"),
                L10n.Localize("No"));

            if (cancelTimer)
            {
                try
                {
                    CancelTimer();
                }
                catch (Exception ex)
                {
                    await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                }
            }
        }

        /// <summary>
        /// The start image starts a new timer in Finished, continues in Paused, and does nothing in
        /// Running.
        /// </summary>
        private void ImageStart_Tapped(object sender, EventArgs eventArgs)
        {
            if (state.GetState() == TimerState.Finished)
            {
                StartNewTimer();
            }
            else if (state.GetState() == TimerState.Paused)
            {
                ContinueTimer();
            }
        }

        /// <summary>
        /// Builds the stop request and opens TimerSavePage with it; this method itself sends
        /// nothing to the server.
        /// </summary>
        private void StopAndSaveTimer()
        {
            lock (timerServicesLock)
            {
                try
                {
                    // Only the id, the UTC stop time and the displayed progress are set here; the
                    // chosen names travel to TimerSavePage as separate arguments.
                    var timer = new Timer
                    {
                        Id = currentTimerId,
                        StopDateTime = DateTime.UtcNow,
                        Progress = progressLabel.Text
                    };

                    // The mode is stored only once the hour-entry or settings page has been
                    // opened; until then it is hours-and-minutes, as those pages read it.
                    Xamarin.Forms.Application.Current.Properties.TryGetValue("TimeEntryMode", out object timeEntryMode);
                    // A missing key leaves timeEntryMode null, which the cast and the comparison
                    // accept, so StoreStartEndTime stays at its default.
                    if ((string)timeEntryMode == "EnterBeginTimeEndTime")
                    {
                        timer.StoreStartEndTime = true;
                    }

                    string activityName = null;
                    if (activityPicker.SelectedIndex >= 0)
                    {
                        activityName = activityPicker.Items[activityPicker.SelectedIndex];
                    }

                    string hourlyRateName = null;
                    if (hourlyRatePicker.SelectedIndex >= 0)
                    {
                        hourlyRateName = hourlyRatePicker.Items[hourlyRatePicker.SelectedIndex];
                    }

                    // With no project selected, the -1 index makes the indexer throw, and the
                    // catch below shows that as an error.
                    string projectName = projectPicker.Items[projectPicker.SelectedIndex];

                    this.Navigation.PushModalAsync(
                        new TimerSavePage(timer, projectName, activityName, hourlyRateName));
                }
                catch (Exception ex)
                {
                    DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                }
            }
        }

        /// <summary>
        /// Returns null for no selection or for the None label. For example, with items [None, A,
        /// B] and index 2, it returns the id of rate B.
        /// </summary>
        private Guid? GetSelectedHourlyRateId()
        {
            if (hourlyRatePicker.SelectedIndex == -1)
            {
                return null;
            }

            var hourlyRateName = hourlyRatePicker.Items[hourlyRatePicker.SelectedIndex];

            Guid? hourlyRateId = null;

            if (hourlyRateName != L10n.Localize("None"))
            {
                hourlyRateId = hourlyRates.Where(a => a.Name == hourlyRateName).FirstOrDefault().Id;
            }

            return hourlyRateId;
        }

        /// <summary>
        /// Replaces the main page's detail with a new ListHoursPage in a NavigationPage and resets
        /// the menu to its AddHours item; the cast assumes the application's main page is a
        /// MainPage.
        /// </summary>
        private void NavigateBackToAddHoursPage()
        {
            var page = (MainPage)Xamarin.Forms.Application.Current.MainPage;

            page.Detail = new NavigationPage(new ListHoursPage());

            page.ResetMenu(MenuItemType.AddHours);
        }

        /// <summary>
        /// If the server call fails, an alert is shown and the UI stays Running.
        /// </summary>
        private void PauseTimer()
        {
            lock (timerServicesLock)
            {
                try
                {
                    var timerService = new TimerService();
                    timerService.PauseTimer(currentTimerId);
                }
                catch (Exception ex)
                {
                    DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    return;
                }

                // Once the state is Paused, the next tick's GetProgress returns false and the
                // repeating callback ends.
                SetButtonsToPausedState();
            }
        }

        /// <summary>
        /// If the server call fails, the UI stays Paused. On success the page goes to Running and
        /// restarts the counter.
        /// </summary>
        private void ContinueTimer()
        {
            lock (timerServicesLock)
            {
                try
                {
                    var timerService = new TimerService();
                    timerService.ContinueTimer(currentTimerId);
                }
                catch (Exception ex)
                {
                    DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    return;
                }

                SetButtonsToRunningState();
                // The counter is reseeded from the server's progress, not continued from
                // TimerTimeElapsed.
                StartUpdatingProgressLabel(false);
            }
        }

        /// <summary>
        /// Exceptions are not caught here; they reach ImageCancel_Tapped, and the page navigates
        /// away only after the server call succeeds.
        /// </summary>
        private void CancelTimer()
        {
            lock (timerServicesLock)
            {
                var timerService = new TimerService();
                timerService.CancelTimer(currentTimerId);

                NavigateBackToAddHoursPage();
            }
        }

        /// <summary>
        /// Validates the selection, builds a running timer with a new id and one open interval,
        /// sends it to the server and, on success, switches to Running with the counter at zero.
        /// </summary>
        private void StartNewTimer()
        {
            lock (timerServicesLock)
            {
                var projectId = GetSelectedProjectId();
                var activityId = GetSelectedActivityId();

                var validation = Validate(projectId, activityId);
                if (!string.IsNullOrEmpty(validation))
                {
                    DisplayAlert(L10n.Localize("Timer"), validation, "OK");
                    return;
                }

                var timer = new Timer
                {
                    ActivityId = GetSelectedActivityId(),
                    ProjectId = projectId,
                    HourlyRateId = GetSelectedHourlyRateId(),
                    State = TimerState.Running,
                    Created = DateTime.UtcNow,
                    ApplicationUserId = (string)Xamarin.Forms.Application.Current.Properties["UserId"],
                    Id = Guid.NewGuid(),
                    TimerIntervals = new List<TimerInterval>()
                };

                // The first interval starts now in local time, with EndTime set to
                // DateTime.MaxValue rather than a real end time.
                timer.TimerIntervals.Add(new TimerInterval
                {
                    StartTime = DateTime.Now,
                    EndTime = DateTime.MaxValue,
                    Id = Guid.NewGuid(),
                    TimerId = timer.Id
                });

                // The id is set before the server call, so it stays in place even when StartTimer
                // throws. The UI then stays Finished, so the user can start again.
                currentTimerId = timer.Id;
                
                try
                {

                    var timerService = new TimerService();
                    timerService.StartTimer(timer);
                }
                catch (Exception ex)
                {
                    DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    return;
                }

                SetButtonsToRunningState();
                // Passing true starts the counter at 00:00:00 without asking the server for
                // progress.
                StartUpdatingProgressLabel(true);
            }
        }

        /// <summary>
        /// Gathers every failed check into one message, one line each, and an empty result means
        /// the timer may start. For example, with no project and a required activity missing, it
        /// returns two lines.
        /// </summary>
        private string Validate(Guid projectId, Guid? activityId)
        {
            StringBuilder sb = new StringBuilder();

            if (projectId == Guid.Empty)
            {
                sb.Append(L10n.Localize("ValidateSelectProject"));
                sb.Append(Environment.NewLine);
            }

            if (App.Organisation.ActivityEntryRequired &&
                (activityId == null || activityId == Guid.Empty))
            {
                sb.Append(L10n.Localize("ValidateSelectActivity"));
                sb.Append(Environment.NewLine);
            }

            // Running and Paused both count as already started.
            if (this.state.GetState() != TimerState.Finished)
            {
                sb.Append(L10n.Localize("TimerIsStartedAlready"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns Guid.Empty for no selection, which Validate reports; otherwise it returns the id
        /// of the first project whose decoded name equals the shown text.
        /// </summary>
        private Guid GetSelectedProjectId()
        {
            if (this.projectPicker.SelectedIndex == -1)
            {
                return Guid.Empty;
            }

            var projectName = this.projectPicker.Items[this.projectPicker.SelectedIndex];
            var project = this.projects.Where(p => p.Name == projectName).FirstOrDefault();
            return project.Id;
        }

        /// <summary>
        /// Returns null both for no selection and for the localized None label; otherwise it
        /// returns the id of the first activity with the shown name.
        /// </summary>
        private Guid? GetSelectedActivityId()
        {
            if (this.activityPicker.SelectedIndex == -1)
            {
                return null;
            }

            var activityName = this.activityPicker.Items[this.activityPicker.SelectedIndex];
            Guid? activityId = null;
            if (activityName != L10n.Localize("None"))
            {
                var activity = this.activities.Where(p => p.Name == activityName).FirstOrDefault();
                activityId = activity.Id;
            }
            return activityId;
        }

        /// <summary>
        /// Runs on every change of project selection, including ones made in code, and reloads the
        /// activity picker for the new project.
        /// </summary>
        private void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var projectId = GetSelectedProjectId();
            FillActivityDropdownList(projectId);
        }

        /// <summary>
        /// Acts only in the Running state. An existing timer is seeded from the server's progress
        /// string, while a new one starts at zero, and either path then starts a one-second tick
        /// callback.
        /// </summary>
        private void StartUpdatingProgressLabel(bool isNewTimer)
        {
            var currentState = this.state.GetState();
            if (currentState == TimerState.Running)
            {
                if (!isNewTimer)
                {
                    var timerService = new TimerService();
                    string offlineTime = timerService.GetProgress(currentTimerId);

                    // An empty progress string leaves the label as it was and starts no tick
                    // callback.
                    if (!string.IsNullOrEmpty(offlineTime))
                    {
                        progressLabel.Text = offlineTime;
                        var timeParts = offlineTime.Split(new char[] { ':' });
                        // For example, "01:02:03" becomes 1 h 2 min 3 s. A value of "25:00:00"
                        // becomes 1 day 1 hour, because the TimeSpan constructor carries whole
                        // days.
                        TimerTimeElapsed = new TimeSpan(Convert.ToInt32(timeParts[0]), Convert.ToInt32(timeParts[1]), Convert.ToInt32(timeParts[2]));
                        // Each call to Device.StartTimer registers one more one-second callback.
                        // A new token ends the earlier one, so only one writes TimerTimeElapsed.
                        var token = ticker = new object();
                        Device.StartTimer(new TimeSpan(0, 0, 1), () => token == ticker && this.GetProgress());
                    }
                }
                else
                {
                    progressLabel.Text = "00:00:00";

                    // Same token handover as the resume path, so a fresh start also ends any older
                    // callback.
                    var token = ticker = new object();
                    Device.StartTimer(new TimeSpan(0, 0, 1), () => token == ticker && this.GetProgress());
                }
            }

        }

        /// <summary>
        /// Tick callback for Device.StartTimer. Returning false ends the repeating timer, so once
        /// the state leaves Running the timer stops itself. The callback around it also stops once
        /// its token is no longer the page's ticker (a newer one started, or the page disappeared).
        /// </summary>
        private bool GetProgress()
        {
            var currentState = this.state.GetState();
            if (currentState == TimerState.Running)
            {
                // Each tick adds exactly one second, so between server fetches the label is a
                // local count.
                TimerTimeElapsed = TimerTimeElapsed.Add(new TimeSpan(0, 0, 1));
                // Days are folded into hours, so 1 day 2 h 3 min 4 s displays as "26:03:04".
                var progress = String.Format("{0:D2}:{1:D2}:{2:D2}", TimerTimeElapsed.Hours + TimerTimeElapsed.Days * 24, TimerTimeElapsed.Minutes, TimerTimeElapsed.Seconds);
                progressLabel.Text = progress;
                return true;
            }
            return false;
        }


        #endregion

    }
}
