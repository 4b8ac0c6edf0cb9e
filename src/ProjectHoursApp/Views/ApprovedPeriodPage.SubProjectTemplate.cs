/*
 * Builds the view for one sub-project inside the approved-period page's nested templates. It shows
 * a horizontal row with a dash, the name bound to DecodedName and the total bound to
 * ProjectTotalTime, with a vertical list bound to Activities underneath. Each activity item comes
 * from ActivityTemplate, which receives the page root and an extended chain of parentValues so
 * inner levels can reach the views of outer ones.
 */
using System.Linq;
using Xamarin.Forms;

namespace ProjectHoursApp.Views
{
    public partial class ApprovedPeriodPage : ContentPage
    {
        private sealed partial class ApprovalTemplate
        {
            internal sealed partial class GroupTemplate
            {
                internal sealed partial class SubProjectTemplate
                {
                    /// <summary>
                    /// Views and templates of the enclosing levels, innermost first; must be set
                    /// before LoadDataTemplate runs, since Concat throws on null.
                    /// </summary>
                    internal object[] parentValues;
                    internal ApprovedPeriodPage root;

                    /// <summary>
                    /// Runs as a DataTemplate factory, so every sub-project item gets its own fresh
                    /// view tree, bound through that item's BindingContext.
                    /// </summary>
                    internal object LoadDataTemplate()
                    {
                        var projectLayout = new StackLayout();
                        projectLayout.Orientation = StackOrientation.Vertical;

                        var projectRow = new StackLayout();
                        projectRow.Orientation = StackOrientation.Horizontal;

                        var dashLabel = new Label();
                        dashLabel.HorizontalOptions = LayoutOptions.Start;
                        Grid.SetColumn(dashLabel, 0);
                        dashLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        dashLabel.Text = " - ";
                        projectRow.Children.Add(dashLabel);

                        var nameLabel = new Label();
                        nameLabel.HorizontalOptions = LayoutOptions.Start;
                        Grid.SetColumn(nameLabel, 1);
                        nameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        nameLabel.SetBinding(Label.TextProperty, "DecodedName");
                        projectRow.Children.Add(nameLabel);

                        var totalLabel = new Label();
                        // EndAndExpand pushes the total to the row's right edge, and the fixed
                        // width of 50 lines totals up across rows.
                        totalLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                        totalLabel.HorizontalTextAlignment = TextAlignment.End;
                        totalLabel.WidthRequest = 50;
                        totalLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        totalLabel.SetBinding(Label.TextProperty, "ProjectTotalTime");
                        projectRow.Children.Add(totalLabel);

                        projectLayout.Children.Add(projectRow);

                        var activitiesLayout = new StackLayout();
                        activitiesLayout.Orientation = StackOrientation.Vertical;
                        // One child view is created per entry of the sub-project's Activities
                        // collection.
                        activitiesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Activities");

                        var activity = new ActivityTemplate();
                        activity.root = root;
                        var activityTemplate = new DataTemplate(activity.LoadDataTemplate);
                        // If parentValues is [a, b], the activity receives [activityTemplate,
                        // activitiesLayout, projectLayout, a, b]; it is assigned before the
                        // template is attached so it is in place when items are built.
                        activity.parentValues = new object[] { activityTemplate, activitiesLayout, projectLayout }
                            .Concat(parentValues)
                            .ToArray();
                        BindableLayout.SetItemTemplate(activitiesLayout, activityTemplate);

                        projectLayout.Children.Add(activitiesLayout);
                        return projectLayout;
                    }

                    internal sealed partial class ActivityTemplate
                    {
                        internal object[] parentValues;
                        internal ApprovedPeriodPage root;

                        /// <summary>
                        /// Every activity item is built by delegating to CreatePeriodActivityView.
                        /// </summary>
                        internal object LoadDataTemplate() => CreatePeriodActivityView();
                    }
                }
            }
        }
    }
}
