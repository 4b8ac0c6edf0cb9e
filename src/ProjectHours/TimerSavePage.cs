/*
 * A modal page that finishes a running timer. It shows the project, the activity and the elapsed
 * progress, takes an optional comment and a travel flag, then stops the timer through the timer
 * service. SetupPageUI builds the whole layout from fields the constructor has set, so those
 * fields must be assigned before it runs. After a successful save the page pops itself, sets the
 * main page's detail to the hours list and sends a "popped" message. A validation error or a
 * failed save shows an alert and leaves the page open.
 */
using Xamarin.Forms;
using Microsoft.Extensions.Caching.Memory;
using System;
using ProjectHoursApp;
using ProjectHoursApp.Views;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp2.Views;
using System.Text;

namespace ProjectHours
{
    public class TimerSavePage : ContentPage
    {
        private string projectName, activityName, hourlyRateName;
        Label hourlyRateLabel;
        Label progressLabel;
        Entry commentEntry;
        Switch travelSwitch;
        Grid buttonGrid;
        Button saveButton, cancelButton;
        /// <summary>
        /// Null only when the parameterless constructor is used, in which case the progress label
        /// is blank.
        /// </summary>
        Timer timer;

        public TimerSavePage()
        {
            // When the session has ended, the app's main page is replaced with a new MainPage.
            // This page is still built afterwards.
            if (!new LoginManager().IsLoggedIn()) { 
                App.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }
            SetupPageUI();
        }
      

        /// <summary>
        /// This is the normal entry point. The timer must be non-null, because saving sends it.
        /// </summary>
        public TimerSavePage(Timer timer, string projectName, string activityName, string hourlyRateName)
        {
            this.projectName = projectName;
            this.activityName = activityName;
            this.hourlyRateName = hourlyRateName;
            this.timer = timer;
            SetupPageUI();
        }

         void SetupPageUI()
        {
            NavigationPage.SetTitleView(this, new PageTitle());
            if (App.Organisation.HourlyRatesEnabled)
            {
            }
            commentEntry = new Entry { TextColor = Color.Black };

            // The label is always built but shown only when the organisation has hourly rates
            // enabled. App.Organisation is read without a null check here and above.
            hourlyRateLabel = new Label() { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("HourlyRate") + " " + hourlyRateName, TextColor = Color.Black };
            if (App.Organisation.HourlyRatesEnabled)
            {
                hourlyRateLabel.IsVisible = true;
            }
            else
            {
                hourlyRateLabel.IsVisible = false;
            }
            travelSwitch = new Switch();



            // Scale 4 enlarges the progress text. timer?.Progress leaves the label empty when
            // there is no timer.
            progressLabel = new Label() { HorizontalTextAlignment = TextAlignment.Center, Scale = 4, Text = timer?.Progress, TextColor = Color.Black };

            var stackLayout = new StackLayout
            {
                Children = {
                                new Label() { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("Project")+ " " + projectName, TextColor = Color.Black },
                                new Label() { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("Activity")+ " " + activityName, TextColor = Color.Black },
                                new Frame() { Content =  progressLabel },
                                new Label() { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterComment"), TextColor = Color.Black, FontAttributes = FontAttributes.Bold },

                                commentEntry,
                                new Label() { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("TravelTime"), TextColor = Color.Black, FontAttributes = FontAttributes.Bold },
                                travelSwitch
                            },
            };

            saveButton = new Button() { Text = L10n.Localize("SaveButton"), TextColor = Color.White };
            cancelButton = new Button() { Text = L10n.Localize("CancelButton"), TextColor = Color.White };
            saveButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            cancelButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;


            // Two equal star columns of 50 each, so cancel (column 0) and save (column 1) each
            // take half the width.
            this.buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            buttonGrid.Children.Add(cancelButton, 0, 0);
            buttonGrid.Children.Add(saveButton, 1, 0);


            NavigationPage.SetTitleView(this, new PageTitle());
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 40, 10, 10),
                VerticalOptions = LayoutOptions.Start,
                Children = {
                                new BoxView{ Color = Color.Transparent,HeightRequest = 5},
                                new Label { HorizontalTextAlignment = TextAlignment.Center, Text = L10n.Localize("SaveTime"), Scale = 2, TextColor = Color.Black },
                                new BoxView{ Color = Color.Transparent,HeightRequest = 5},
                                stackLayout,
                                buttonGrid
                                }
            };
        }

        /// <summary>
        /// Returns an empty string when the input is valid; a null or empty comment passes. A
        /// comment over 140 characters yields the localized ValidateComment text formatted with its
        /// length, so a 150-character comment reports 150.
        /// </summary>
        String  Validate()
        {
            StringBuilder validationErrors = new StringBuilder();
            if (!String.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140)
            {
                validationErrors.Append(String.Format(L10n.Localize("ValidateComment"), commentEntry.Text.Length));
            }
            return validationErrors.ToString();
        }


        void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Closes the modal without calling the timer service.
            Navigation.PopModalAsync();
        }

        void SaveButton_Clicked(object sender, EventArgs e)
        {
            string errors = Validate();
            if (String.IsNullOrEmpty(errors))
            {
                // An empty comment leaves any comment already on the timer unchanged.
                if (!String.IsNullOrEmpty(commentEntry.Text))
                { 
                    timer.Comment = commentEntry.Text;
                }
                timer.Travel = travelSwitch.IsToggled;
                // The offset now, daylight saving included. A zone of +1h stores 36,000,000,000
                // ticks in winter and 72,000,000,000 in summer.
                timer.TimeZone = System.TimeZoneInfo.Local.Id;
                timer.UtcTimeOffSet = System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).Ticks;

                ITimerService timerService = new TimerService();
                // The timer is stopped and sent before any navigation starts. When that fails the
                // page stays open with the error, so the user can try again or cancel.
                try
                {
                    timerService.StopTimer(timer);
                }
                catch (Exception ex)
                {
                    DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    return;
                }
                // The pop is not awaited, so the detail swap below runs while the modal is
                // closing.
                Navigation.PopModalAsync();
                NavigateBackToAddHoursPage();

             
                // Sent after navigation, with this page as sender, so subscribers hear about it
                // once the save has gone through.
                MessagingCenter.Send<TimerSavePage>(this, "popped");
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), errors, "OK");
            }
           
        }
        /// <summary>
        /// Casts Application.Current.MainPage to MainPage, which throws if the app is showing
        /// another page type. It replaces the detail with a new NavigationPage rooted at
        /// ListHoursPage and passes AddHours to ResetMenu.
        /// </summary>
        void NavigateBackToAddHoursPage()
        {
            MainPage mainPage = (MainPage)Application.Current.MainPage;
            mainPage.Detail = new NavigationPage(new ListHoursPage());
            mainPage.ResetMenu(ProjectHoursApp2.Models.MenuItemType.AddHours);
        }

    }

}
