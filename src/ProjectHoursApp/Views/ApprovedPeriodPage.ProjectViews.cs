/*
 * Builds, in code, the view for one project row: a header with the bold project name and its total
 * time, followed by a nested list of activity rows. None of the bindings set a source, so each one
 * resolves against the BindingContext the row inherits. That is the project item for the header
 * and the activity list, and each element of its Activities collection for the activity rows.
 */
using Xamarin.Forms;
using ProjectHoursApp.Services;
using ProjectHoursApp.Utilities;

namespace ProjectHoursApp.Views
{
    public partial class ApprovedPeriodPage : ContentPage
    {
        #region Templates

        /// <summary>
        /// Builds one activity row as a horizontal stack holding an indent marker, the italic
        /// activity name and its time. Each call returns a new view, so a template can call it once
        /// per item.
        /// </summary>
        private static View CreatePeriodActivityView()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var bulletLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = "   - "
            };
            Grid.SetColumn(bulletLabel, 0);
            layout.Children.Add(bulletLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("DecodedName"));
            layout.Children.Add(nameLabel);

            // EndAndExpand gives this label the leftover width and pushes it to the right edge,
            // and the fixed width keeps times lined up across rows whatever the length of the
            // name.
            var timeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                WidthRequest = 50d
            };
            timeLabel.SetBinding(Label.TextProperty, new Binding("TotalTime"));
            layout.Children.Add(timeLabel);

            return layout;
        }

        private View CreateProjectView()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("DecodedName"));
            headerLayout.Children.Add(nameLabel);

            // Uses the same right-aligned, fixed-width pattern as the activity time label, with a
            // narrower width of 42 instead of 50.
            var totalLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 42d
            };
            totalLabel.SetBinding(Label.TextProperty, new Binding("ProjectTotalTime"));
            headerLayout.Children.Add(totalLabel);

            layout.Children.Add(headerLayout);

            var activitiesLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            // BindableLayout builds one child per element of Activities and gives each child that
            // element as its BindingContext. That element is what DecodedName and TotalTime in the
            // activity row bind to.
            activitiesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Activities"));
            BindableLayout.SetItemTemplate(activitiesLayout, new DataTemplate(CreateProjectActivityView));
            layout.Children.Add(activitiesLayout);

            return layout;
        }

        // Project rows and their activity rows: the builders above.
        private object LoadProjectTemplate() => CreateProjectView();

        /// <summary>
        /// Activity rows under a project reuse the period activity builder unchanged, so editing
        /// that builder changes these rows too.
        /// </summary>
        private static View CreateProjectActivityView() => CreatePeriodActivityView();

        #endregion
    }
}
