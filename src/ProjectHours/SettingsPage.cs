/*
 * Builds a settings screen that first checks the login, then shows the stored account's
 * organisation and user name, a switch for how time entries are typed, an admin note, an optional
 * end-subscription button and the app version. The constructor reads the account from secure
 * storage synchronously, builds labels and two grids, and stacks them vertically; later items
 * depend on the account's role and organisation. The switch reads and writes the "TimeEntryMode"
 * key in the application properties. Ending a subscription asks for confirmation, calls the
 * organisation service, logs off and sends the app back to the landing page.
 */
using System;
using Xamarin.Forms;
using ProjectHours.Security;
using System.Threading.Tasks;
using ProjectHours.Services;

namespace ProjectHours
{
    public class SettingsPage : ContentPage
    {

        Xamarin.Forms.Switch selectTimeEntryMode;
        Label LabelOrganisationCaption;
        Label LabelOrganisationValue;
        Label LabelUserCaption;
        Label LabelUserValue;
        Label LabelTimeSettings;
        Label LabelAdminInfo;
        Label LabelVersion;
        Grid GridUserDetails;
        Grid GridSettingDetails;
        Button ButtonEndSubscription;
        Label LabelEndSubscriptionInfo;

        public SettingsPage()
        {
            // check login
            LoginManager loginManager = new LoginManager();
            // When not logged in, the main page is replaced and the constructor returns before any
            // field or Content is set, so every control field stays null on this instance.
            if (!loginManager.IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
                return;
            }
            // Caption column weighted 33.33 and value column 66.66, a 1:2 split of the width; both
            // rows size to their content.
            GridUserDetails = new Grid
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(66.66, GridUnitType.Star) }
                }
            };
            // Mirror of the user grid: wide label column on the left, narrow switch column on the
            // right.
            GridSettingDetails = new Grid
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(66.66, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) }
                }
            };

            // read data
            Task<AccountInfo> t = SecureStorageAccountStore.GetAccountAsync();
            // Reading Result blocks the constructor until the storage read finishes; the account
            // is used without a null check, so a missing account fails on the property reads
            // below.
            AccountInfo account = t.Result;
            LabelOrganisationCaption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("Organisation"),
                TextColor = Color.Black,
            };
            LabelOrganisationValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = account.Organisation,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            LabelUserCaption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("User"),
                TextColor = Color.Black,
            };
            LabelUserValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = account.UserName,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            LabelTimeSettings = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("SelectTimes"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            };
            LabelAdminInfo = new Label
            {
                Margin = 10,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("AdminInfo"),
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start
            };
            LabelEndSubscriptionInfo = new Label
            {
                Margin = 10,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("EndSubscriptionInfo"),
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start
            };
            // Text is the localized caption, one space, then App.Version.
            LabelVersion = new Label
            {
                Margin = 10,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("AppVersion") + " " + App.Version,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start
            };

            ButtonEndSubscription = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5),
                Text = L10n.Localize("EndSubscription"),
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };
            ButtonEndSubscription.Clicked += ButtonEndSubscription_ClickedAsync;

            selectTimeEntryMode = new Switch();
            // The handler is attached before SetTimeEntryMode runs, so when the stored mode turns
            // the switch on, Toggled fires and writes the same value back and saves.
            selectTimeEntryMode.Toggled += SelectTimeEntryMode_Toggled;
            selectTimeEntryMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
            selectTimeEntryMode.VerticalOptions = LayoutOptions.Start;
            // Must run after the switch exists, since it sets IsToggled on it.
            SetTimeEntryMode();

            GridUserDetails.Children.Clear();
            // Children.Add takes column first, then row: captions go to column 0 and values to
            // column 1, with organisation in row 0 and user in row 1.
            GridUserDetails.Children.Add(LabelOrganisationCaption, 0, 0);
            GridUserDetails.Children.Add(LabelOrganisationValue, 1, 0);
            GridUserDetails.Children.Add(LabelUserCaption, 0, 1);
            GridUserDetails.Children.Add(LabelUserValue, 1, 1);
            GridUserDetails.VerticalOptions = LayoutOptions.Start;

            GridSettingDetails.Children.Clear();
            GridSettingDetails.Children.Add(LabelTimeSettings, 0, 0);
            GridSettingDetails.Children.Add(selectTimeEntryMode, 1, 0);
            GridSettingDetails.VerticalOptions = LayoutOptions.Start;

            // content
            NavigationPage.SetTitleView(this, new ProjectHoursApp.UIComponents.PageTitle());
            // Fixed order is title, user grid, setting grid, admin note; the optional button and
            // its note are appended below, and the version label is added last so it always ends
            // the stack.
            Content = new StackLayout
            {
                Children = {
                    new Label {
                        FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
                        Text = @L10n.Localize("Settings"),
						HorizontalTextAlignment = TextAlignment.Center
					},
                    GridUserDetails,
                    GridSettingDetails,
                    LabelAdminInfo
                }
            };
            // UserIsAdmin reads secure storage again on each call, so the account is fetched twice
            // more here.
            if (!UserIsAdmin())
            {
                LabelAdminInfo.IsVisible = false;
            }
            // Only admins of an organisation not marked as demo get the end-subscription button
            // and its explanation.
            if (UserIsAdmin() && !App.Organisation.DemoOrganisation)
            {
                ButtonEndSubscription.Text = L10n.Localize("EndSubscription");
                ((StackLayout)Content).Children.Add(ButtonEndSubscription);
                ((StackLayout)Content).Children.Add(LabelEndSubscriptionInfo);
            }
            ((StackLayout)Content).Children.Add(LabelVersion);
        }


        /// <summary>
        /// Runs as an async void event handler, so exceptions after an await are not returned to
        /// the button.
        /// </summary>
        private async void ButtonEndSubscription_ClickedAsync(object sender, EventArgs e)
        {

            // DisplayAlert returns true when the accept text, the localized "Yes", is chosen; "No"
            // or dismissal leaves everything unchanged.
            bool endSubscription = await DisplayAlert(L10n.Localize("EndSubscription"), L10n.Localize("EndSubscriptionConfirm"), L10n.Localize("Yes"), L10n.Localize("No"));
            if (endSubscription)
            {
                OrganisationService organisationService = new OrganisationService();
                organisationService.EndSubscription();
                // The completion message is shown once EndSubscription returns, before logging
                // off.
                await DisplayAlert(L10n.Localize("EndSubscription"), L10n.Localize("EndSubscriptionCompleted"), L10n.Localize("Ok"));
                LoginManager loginManager = new LoginManager();
                loginManager.Logoff();
                // The modal pop is not awaited, and "popped" is sent with this page as sender for
                // any subscribers.
                Navigation.PopModalAsync();
                MessagingCenter.Send(this, "popped");
                // The cast needs the current main page to be this MainPage type; the detail is
                // then replaced by a landing page and the menu reset to Home.
                ProjectHoursApp2.Views.MainPage mainpage = (ProjectHoursApp2.Views.MainPage)Application.Current.MainPage;
                mainpage.Detail = new NavigationPage(new ProjectHoursApp2.Views.LandingPage());
                mainpage.ResetMenu(ProjectHoursApp2.Models.MenuItemType.Home);
            }
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // Pops this page from the navigation stack without awaiting.
            Navigation.PopAsync();
        }

        private bool UserIsAdmin()
        {
            // read account data
            Task<AccountInfo> t = SecureStorageAccountStore.GetAccountAsync();
            AccountInfo account = t.Result;
            // Exact, case-sensitive comparison: only a role of "Admin" returns true; any other
            // value, including null, returns false.
            if (account.Role == "Admin")
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// On maps to "EnterBeginTimeEndTime" and off to "EnterHoursMinutes", matching the strings
        /// SetTimeEntryMode reads back.
        /// </summary>
        private void SelectTimeEntryMode_Toggled(object sender, ToggledEventArgs e)
        {
            if (selectTimeEntryMode.IsToggled)
            {
                App.Current.Properties["TimeEntryMode"] = "EnterBeginTimeEndTime";
            }
            else
            {
                App.Current.Properties["TimeEntryMode"] = "EnterHoursMinutes";
            }
            // The save is started but not awaited, so the handler returns before properties are
            // persisted.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Sets the switch from the stored mode; only "EnterBeginTimeEndTime" turns it on, any
        /// other stored string leaves it off.
        /// </summary>
        private void SetTimeEntryMode()
        {
            if (Application.Current.Properties.ContainsKey("TimeEntryMode"))
            {
                // The stored value is cast to string, so a non-string entry under this key throws
                // here.
                string timeEntryMode = (string)Application.Current.Properties["TimeEntryMode"];
                if (timeEntryMode == "EnterBeginTimeEndTime")
                {
                    selectTimeEntryMode.IsToggled = true;
                }
                else
                {
                    selectTimeEntryMode.IsToggled = false;
                }
            }
            else
            {
                selectTimeEntryMode.IsToggled = false;
                // With no stored key the default "EnterHoursMinutes" is added, matching the
                // switch's off state; Add is safe because the key was just found missing, but
                // nothing is saved in this method.
                Application.Current.Properties.Add("TimeEntryMode", "EnterHoursMinutes");
            }
        }
    }
}
