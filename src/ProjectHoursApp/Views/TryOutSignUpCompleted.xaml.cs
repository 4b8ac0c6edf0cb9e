/*
 * Confirmation page that adjusts its layout to the device size; its next button replaces the
 * detail of the app's master-detail main page with the hours list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TryOutSignUpCompleted : ContentPage
    {
        public TryOutSignUpCompleted()
        {
            InitializeComponent();
            if (Utilities.Utilities.IsASmallDevice())
            {
                HeaderImage.IsVisible = false;
            }

            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
            {
                // The extra bottom margin applies only on iOS devices that are not small.
                ButtonNext.Margin = new Thickness(6,6,6,30);
            }
        }


        void NextButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // The application's main page must be the ProjectHoursApp2 MainPage, or this cast
            // throws.
            var mainPage = ((ProjectHoursApp2.Views.MainPage)Application.Current.MainPage);
            mainPage.Detail = new NavigationPage(new ProjectHours.ListHoursPage());
            mainPage.ResetMenu(ProjectHoursApp2.Models.MenuItemType.AddHours);
        }
    }
}
