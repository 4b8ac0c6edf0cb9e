/*
 * Shows one user's hour entries for a single day and lets the user add, edit, delete or time them.
 * The date picker drives everything: picking a date, swiping it or coming back from an entry page
 * reloads the list through GetHourEntries, and the approved-period check enables or disables the
 * editing buttons. The page opens either for the logged-in user or, through the UserListItem
 * constructor, for another user, which adds a name label and a back button and drops the timer.
 * The hourEntries and userId fields are shared by these paths. The list is refreshed when an
 * HourEntryPage or TimerSavePage sends "popped" through MessagingCenter.
 */
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;

namespace ProjectHours
{
    public class ListHoursPage : ContentPage
    {
        private MR.Gestures.DatePicker datePicker;
        private Label hoursTitle;
        private Label demoWarning;
        private Label userNameLabel;
        private Label inApprovedPeriodWarning;
        private ListView hourEntriesListView;
        private Button addHoursButton;
        private Button deleteHoursButton;
        private Button updateHoursButton;
        private Button timerButton;
        private Button backButton;
        private Grid buttonGrid;
        private HourListFooterGrid footerGrid;
        /// <summary>
        /// Empty until the UserListItem constructor sets it or GetHourEntries fills it with the
        /// logged-in user's id. After that it decides whose hours are loaded, checked and added.
        /// </summary>
        private string userId;
        private string userName;
        /// <summary>
        /// Read by SetupPageUI while the page is built, so it must be set before InitPage runs.
        /// </summary>
        private bool updateAnotherUser;
        /// <summary>
        /// Holds the last loaded list, so it is empty until the first load. It is passed to
        /// HourEntryPage when adding or editing.
        /// </summary>
        private List<HoursEntry> hourEntries = new List<HoursEntry>();

        public ListHoursPage()
        {
            InitPage();
            // This runs after InitPage, so it does not change the layout. The field was already
            // false while the page was built.
            updateAnotherUser = false;
        }

        private void InitPage()
        {
            // When the user is not logged in, the app's main page is replaced and nothing is set
            // up. The controls stay null and no messages are subscribed.
            if (DisplayLoginPageIfNotLoggedIn())
                return;

            SetupPageUI();

            // Runs before GetHourEntries, so with the default constructor userId is still empty
            // here.
            toggleApprovedPeriodWarning();

            GetHourEntries();

            // A returning HourEntryPage brings its own date back, and the list reloads for that
            // day.
            MessagingCenter.Subscribe<HourEntryPage>(this, "popped", (sender) => {
                SetDateRefreshList(sender);
            });

            // A returning TimerSavePage makes the list go back to today.
            MessagingCenter.Subscribe<TimerSavePage>(this, "popped", (sender) => {
                RefreshList(sender);
            });
        }

        public ListHoursPage(ProjectHours.Models.UserListItem user)
        {
            // userId and userName must be set before InitPage, because SetupPageUI reads userName
            // for the label and GetHourEntries keeps a non-empty userId.
            userId = user.Id.ToString();
            userName = user.UserName;
            updateAnotherUser = true;
            InitPage();
        }

        private void SetDateRefreshList(HourEntryPage sender)
        {
            datePicker.Date = sender.SelectedDate;
            GetHourEntries();

            // The rating prompt is only tried after an entry page returns, not after the timer
            // page.
            AskForRating();
        }

        /// <summary>
        /// On Android a review is requested at most once per rule period. If a ReviewQuestionDate
        /// is stored, more than 30 days must have passed since it. If not, more than 13 days must
        /// have passed since StartDate. For example, with StartDate 14 days ago and no stored
        /// question date, 14 &gt; 13 and the review is requested. On iOS it is requested every
        /// time, and other platforms do nothing.
        /// </summary>
        public async void AskForRating()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                bool askReviewQuestion = false;
                // The StartDate property must already be stored and hold a DateTime, or this line
                // throws.
                DateTime startDate = (DateTime)Application.Current.Properties["StartDate"];
                if (Application.Current.Properties.ContainsKey("ReviewQuestionDate"))
                {
                    DateTime reviewQuestionAsked = (DateTime)Application.Current.Properties["ReviewQuestionDate"];
                    if ((DateTime.Now - reviewQuestionAsked).TotalDays > 30)
                    {
                        askReviewQuestion = true;
                    }
                }
                else
                {
                    if ((DateTime.Now - startDate).TotalDays > 13)
                    {
                        askReviewQuestion = true;
                    }
                }

                if (askReviewQuestion)
                {
                    await Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                    // Stores today, so the next request waits for the 30-day rule.
                    Application.Current.Properties["ReviewQuestionDate"] = DateTime.Today;
                }
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                await Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
            }
        }

        private void RefreshList(Page sender)
        {
            datePicker.Date = DateTime.Today;
            GetHourEntries();
        }

        /// <summary>
        /// Shows the approved-period warning and turns off add, update, delete and timer for the
        /// selected date when it lies in an approved period. The back button is left alone.
        /// </summary>
        private void toggleApprovedPeriodWarning()
        {
            // The approved-period check is for the user whose hours are shown: the userId field,
            // or the logged-in user before GetHourEntries has filled it in.
            string userId = String.IsNullOrEmpty(this.userId) ? (string)Application.Current.Properties["UserId"] : this.userId;
            HoursEntryService hoursEntryService = new HoursEntryService();

            bool isInApprovedPeriod = hoursEntryService.IsInApprovedPeriod(datePicker.Date, userId);
            if (isInApprovedPeriod)
            {
                inApprovedPeriodWarning.IsVisible = true;
                addHoursButton.IsEnabled = false;
                updateHoursButton.IsEnabled = false;
                deleteHoursButton.IsEnabled = false;
                timerButton.IsEnabled = false;
            }
            else
            {
                inApprovedPeriodWarning.IsVisible = false;
                addHoursButton.IsEnabled = true;
                updateHoursButton.IsEnabled = true;
                deleteHoursButton.IsEnabled = true;
                timerButton.IsEnabled = true;
            }
        }

        private void SetupPageUI()
        {
            NavigationPage.SetTitleView(this, new ProjectHoursApp.UIComponents.PageTitle());

            hoursTitle = new Label
            {
                Padding = 0,
                Margin = 0,
                Text = L10n.Localize("Hours"),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            demoWarning = new Label
            {
                Padding = 0,
                Margin = 0,
                Text = L10n.Localize("DemoWarning"),
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            userNameLabel = new Label
            {
                Padding = 0,
                Margin = 0,
                Text = userName,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            inApprovedPeriodWarning = new Label
            {
                Padding = 0,
                Margin = 0,
                Text = L10n.Localize("SelectedDateInApprovedPeriod"),
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Format "D" is the long date pattern of the current culture.
            datePicker = new MR.Gestures.DatePicker()
            {
                Format = "D",
                Date = DateTime.Today
            };
            datePicker.DateSelected += DatePicker_DateSelected;
            datePicker.Swiped += DatePicker_Swiped;

            hourEntriesListView = new ListView()
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Gray,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => new HourEntryCell())
            };

            hourEntriesListView.ItemTapped += HourEntriesListView_ItemTapped;

            footerGrid = new HourListFooterGrid();

            addHoursButton = new Button()
            {
                Text = L10n.Localize("AddButton"),
                Font = Font.SystemFontOfSize(NamedSize.Medium)
            };
            addHoursButton.Clicked += AddHoursButton_Clicked;
            addHoursButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            deleteHoursButton = new Button()
            {
                Text = L10n.Localize("DeleteButton"),
                Font = Font.SystemFontOfSize(NamedSize.Medium)
            };
            deleteHoursButton.Clicked += DeleteHoursButton_Clicked;
            deleteHoursButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            updateHoursButton = new Button()
            {
                Text = L10n.Localize("UpdateButton"),
                Font = Font.SystemFontOfSize(NamedSize.Medium)
            };
            updateHoursButton.Clicked += UpdateHoursButton_Clicked;
            updateHoursButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            timerButton = new Button()
            {
                Text = L10n.Localize("Timer"),
            };
            timerButton.Clicked += TimerButton_Clicked;
            timerButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            backButton = new Button()
            {
                Text = L10n.Localize("Back"),
            };
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            // Only iOS devices that are not small get the 30-unit bottom margin on the timer
            // button.
            if (Device.RuntimePlatform == Device.iOS && !Utilities.IsASmallDevice())
            {
                timerButton.Margin = new Thickness(6, 6, 6, 30);
            }


            // Three equal star columns, with delete, update and add placed left to right in the
            // single row.
            buttonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) }
                }
            };

            buttonGrid.Children.Add(deleteHoursButton, 0, 0);
            buttonGrid.Children.Add(updateHoursButton, 1, 0);
            buttonGrid.Children.Add(addHoursButton, 2, 0);

            // This is the base order. Optional rows are appended or inserted at the top below.
            var layout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.Start,
                Children = {
                    hoursTitle,
                    datePicker,
                    inApprovedPeriodWarning,
                    hourEntriesListView,
                    footerGrid,
                    buttonGrid                    
                }
            };
            
            if (updateAnotherUser)
            {
                layout.Children.Add(backButton);
            }

            // The timer is only offered for the user's own hours when the organisation enables it.
            // In every other case a 5-unit BoxView takes its place at the bottom.
            if (App.Organisation.TimerEnabled && !updateAnotherUser)
            {
                layout.Children.Add(timerButton);
            } else
            {
                layout.Children.Add(new BoxView { MinimumHeightRequest = 5 });
            }            

            if (App.Organisation.DemoOrganisation)
            {
                // The two inserts at index 0 run in this order, so with both present the top
                // reads: user name, demo warning, then the title.
                layout.Children.Insert(0, demoWarning);
            }

            if(updateAnotherUser)
            {
                layout.Children.Insert(0, userNameLabel);
            }

            Content = layout;
        }

        /// <summary>
        /// Closes this modal page and sends "popped" with this page as sender, for any
        /// MessagingCenter subscriber to ListHoursPage. The pop is not awaited, so the message goes
        /// out right after the pop starts.
        /// </summary>
        void BackButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();

            MessagingCenter.Send(this, "popped");
        }

        #region Event handling
        private void HourEntriesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private void DatePicker_Swiped(object sender, MR.Gestures.SwipeEventArgs e)
        {
            ChangeSelectedDate(e);
        }

        /// <summary>
        /// Swiping right goes back one day and swiping left goes forward one day. Any other
        /// direction does nothing.
        /// </summary>
        private void ChangeSelectedDate(MR.Gestures.SwipeEventArgs e)
        {
            if (e.Direction == MR.Gestures.Direction.Right)
            {
                datePicker.Date = datePicker.Date.AddDays(-1);
                GetHourEntries();
            }
            else if (e.Direction == MR.Gestures.Direction.Left)
            {
                datePicker.Date = datePicker.Date.AddDays(1);
                GetHourEntries();
            }
        }

        private void TimerButton_Clicked(object sender, EventArgs e)
        {
            // The check uses the logged-in user and the current time, not the selected date or the
            // user being shown.
            string userId = (string)Application.Current.Properties["UserId"];
            HoursEntryService hoursEntryService = new HoursEntryService();

            bool isInApprovedPeriod = hoursEntryService.IsInApprovedPeriod(DateTime.Now, userId);
            if (!isInApprovedPeriod)
            {
                // Assumes the app's main page is a MainPage. The timer opens as its detail page
                // instead of being pushed on this page.
                ProjectHoursApp2.Views.MainPage mainPage = (ProjectHoursApp2.Views.MainPage) Application.Current.MainPage;
                mainPage.Detail = new NavigationPage(new TimerPage());
                mainPage.ResetMenu(ProjectHoursApp2.Models.MenuItemType.Timer);
            }
            else
            {
                DisplayAlert("Project Hours", L10n.Localize("CannotStartTimerTodayIsInApprovedPeriod"), "Ok");
            }
        }

        void UpdateHoursButton_Clicked(object sender, EventArgs e)
        {
            EditTimeEntry();
        }

        /// <summary>
        /// Opens the selected entry together with the whole loaded list. The selection is cleared
        /// only after the modal push has finished.
        /// </summary>
        async void EditTimeEntry()
        {
            if (hourEntriesListView.SelectedItem != null)
            {
                await Navigation.PushModalAsync(new HourEntryPage((HoursEntry)hourEntriesListView.SelectedItem, hourEntries));
                hourEntriesListView.SelectedItem = null;
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("ValidateUpdate"), "OK");
            }
        }

        /// <summary>
        /// Deletes only after a yes on the confirmation. It then clears the selection and reloads,
        /// so the removed row and the footer total update.
        /// </summary>
        async void DeleteHoursButton_Clicked(object sender, EventArgs e)
        {
            if (hourEntriesListView.SelectedItem != null)
            {
                bool deleteItem = await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("DeleteConfirm"), L10n.Localize("Yes"), L10n.Localize("No"));
                if (deleteItem)
                {
                    HoursEntry hour = (HoursEntry)hourEntriesListView.SelectedItem;
                    HoursEntryService hoursEntryService = new HoursEntryService();

                    hoursEntryService.DeleteHoursEntry(hour.Id);
                    hourEntriesListView.SelectedItem = null;
                    GetHourEntries();
                }
            }
            else
            {
                await DisplayAlert("Delete", L10n.Localize("ValidateDelete"), "OK");
            }
        }

        void AddHoursButton_Clicked(object sender, EventArgs e)
        {
            // Passes userId, so when viewing another user the new entry is for that user on the
            // shown date.
            Navigation.PushModalAsync(new HourEntryPage(userId, datePicker.Date, hourEntries));
        }
        #endregion

        /// <summary>
        /// Loads the entries for userId and the picker's date, newest start time first. Entries
        /// with equal start times are ordered by the newer creation time first. The result replaces
        /// the shared hourEntries list and the list source, and its summed time goes to the footer.
        /// </summary>
        private void GetHourEntries()
        {
            // The first load for one's own hours stores the logged-in id, and later loads and
            // checks reuse it.
            if (String.IsNullOrEmpty(userId))
            {
                userId = (string)Application.Current.Properties["UserId"];
            }

            HoursEntryService hoursEntryService = new HoursEntryService();

            List<HoursEntry> hoursEntries = hoursEntryService.GetHoursEntries(userId, datePicker.Date)
                                    .OrderByDescending(h => h.StartTime)
                                    .ThenByDescending(h => h.EntryCreated).ToList();

            // Names may arrive HTML-encoded, for example "&amp;", so they are decoded once, in
            // place, before display. Empty and null names are left as they are.
            foreach (HoursEntry hoursEntry in hoursEntries)
            {
                if (!String.IsNullOrEmpty(hoursEntry.ProjectName))
                    hoursEntry.ProjectName = WebUtility.HtmlDecode(hoursEntry.ProjectName);

                if (!String.IsNullOrEmpty(hoursEntry.ActivityName))
                    hoursEntry.ActivityName = WebUtility.HtmlDecode(hoursEntry.ActivityName);

                if (!String.IsNullOrEmpty(hoursEntry.HourlyRateName))
                    hoursEntry.HourlyRateName = WebUtility.HtmlDecode(hoursEntry.HourlyRateName);

                if (!String.IsNullOrEmpty(hoursEntry.ParentProjectName))
                    hoursEntry.ParentProjectName = WebUtility.HtmlDecode(hoursEntry.ParentProjectName);
            }

            hourEntries = hoursEntries;
            hourEntriesListView.ItemsSource = hoursEntries;

            footerGrid.SetTime(TimeCalculation.SumHourEntries(hoursEntries));
        }

        /// <summary>
        /// Returns true when no one is logged in, after making a new MainPage the app's main page
        /// with the Home menu selected.
        /// </summary>
        private bool DisplayLoginPageIfNotLoggedIn()
        {
            LoginManager loginManager = new LoginManager();
            bool isLoggedIn = loginManager.IsLoggedIn();
            if (!isLoggedIn)
            {
                ProjectHoursApp2.Views.MainPage mainPage = new ProjectHoursApp2.Views.MainPage();

                Application.Current.MainPage = mainPage;
                mainPage.ResetMenu(ProjectHoursApp2.Models.MenuItemType.Home);
                return true;
            }


            return false;
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The warning is refreshed first, so the buttons match the new date when the list
            // appears.
            toggleApprovedPeriodWarning();
            GetHourEntries();
        }
    }
}
