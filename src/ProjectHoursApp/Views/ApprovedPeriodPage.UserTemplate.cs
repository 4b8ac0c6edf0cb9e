/*
 * Builds in code the row template for the users list on the approved-period page. Each row is an
 * ExpandableViewCell showing a user name, contract hours, project total time and a read-only
 * approval checkbox. Tapping a row raises TapGestureRecognizer_Tapped. The row's IsSelected value
 * both tints its background through the "boolToColor" converter and shows or hides a detail grid.
 * That grid lists parent projects and projects, each with an item template built by
 * LoadParentProjectTemplate or LoadProjectTemplate.
 */
using ProjectHoursApp.UIComponents;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ProjectHoursApp.Views
{
    public partial class ApprovedPeriodPage : ContentPage
    {
        /// <summary>
        /// The factory lambda runs for each cell the list creates, so every control, name scope and
        /// event subscription below is new per row. Rows share only the page's tap handler and the
        /// converter looked up from resources.
        /// </summary>
        DataTemplate LoadDataTemplate() => new DataTemplate(() =>
        {
            var viewCell = new ExpandableViewCell();
            var stkMainLayout = new StackLayout();
            var grid = new Grid();
            var stackLayout = new StackLayout();
            var lblUserName = new Label();
            var lblContractHours = new Label();
            var lblProjectTotalTime = new Label();
            var chkApproved = new CheckBox();
            var gridHoursTotal = new Grid();

            // The names are registered in a scope attached to this cell, and each StyleId is set
            // to the same string. This lets a control be found by name within its own row, while
            // identical names in other rows do not clash.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(viewCell, nameScope);
            nameScope.RegisterName("LabelUserName", lblUserName);
            lblUserName.StyleId = "LabelUserName";
            nameScope.RegisterName("LabelContractHours", lblContractHours);
            lblContractHours.StyleId = "LabelContractHours";
            nameScope.RegisterName("LabelProjectTotalTime", lblProjectTotalTime);
            lblProjectTotalTime.StyleId = "LabelProjectTotalTime";
            nameScope.RegisterName("CheckboxApproved", chkApproved);
            chkApproved.StyleId = "CheckboxApproved";
            nameScope.RegisterName("GridHoursTotal", gridHoursTotal);
            gridHoursTotal.StyleId = "GridHoursTotal";

            // The handler is a page method, and it is subscribed once on each cell created.
            viewCell.Tapped += TapGestureRecognizer_Tapped;
            stkMainLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);

            // The page's own resources are searched first, and the application's resources only
            // when the key is missing there. If neither holds it, boolToColor stays null and the
            // binding below is built with no converter.
            object boolToColor;
            if (!Resources.TryGetValue("boolToColor", out boolToColor))
                Application.Current.Resources.TryGetValue("boolToColor", out boolToColor);

            stkMainLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)boolToColor));

            // Star widths of 56, 20 and 24 add up to 100, so the three columns take 56%, 20% and
            // 24% of the row's width.
            var columnDef = new ColumnDefinition();
            columnDef.SetValue(ColumnDefinition.WidthProperty, new GridLength(56, GridUnitType.Star));
            grid.ColumnDefinitions.Add(columnDef);
            var columnDef2 = new ColumnDefinition();
            columnDef2.SetValue(ColumnDefinition.WidthProperty, new GridLength(20, GridUnitType.Star));
            grid.ColumnDefinitions.Add(columnDef2);
            var columnDef3 = new ColumnDefinition();
            columnDef3.SetValue(ColumnDefinition.WidthProperty, new GridLength(24, GridUnitType.Star));
            grid.ColumnDefinitions.Add(columnDef3);

            // Column 0 holds a horizontal stack with the user name followed by the contract hours,
            // which use a smaller Micro font.
            stackLayout.SetValue(Grid.ColumnProperty, 0);
            stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

            lblUserName.SetBinding(Label.TextProperty, "UserName");

            lblUserName.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            lblUserName.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
            lblUserName.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            stackLayout.Children.Add(lblUserName);

            lblContractHours.SetBinding(Label.TextProperty, "ContractHours");
            lblContractHours.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
            lblContractHours.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
            lblContractHours.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);

            stackLayout.Children.Add(lblContractHours);
            grid.Children.Add(stackLayout);

            // NoWrap keeps the total on one line inside the narrow 20% column, and End pushes it
            // against that column's right edge.
            lblProjectTotalTime.SetValue(Grid.ColumnProperty, 1);
            lblProjectTotalTime.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
            lblProjectTotalTime.SetBinding(Label.TextProperty, "ProjectTotalTime");
            lblProjectTotalTime.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            lblProjectTotalTime.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.End);
            lblProjectTotalTime.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);

            grid.Children.Add(lblProjectTotalTime);

            chkApproved.SetValue(Grid.ColumnProperty, 2);
            chkApproved.SetBinding(CheckBox.IsCheckedProperty, "Approved");
            chkApproved.SetValue(CheckBox.ColorProperty, Color.Green);
            // Disabled so the box only reflects the bound Approved value and cannot be toggled
            // from the row.
            chkApproved.SetValue(VisualElement.IsEnabledProperty, false);
            chkApproved.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            grid.Children.Add(chkApproved);

            stkMainLayout.Children.Add(grid);

            // The detail grid is visible only while the row's IsSelected is true, so a collapsed
            // row shows just the summary grid above it.
            gridHoursTotal.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            gridHoursTotal.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);

            var colDef = new ColumnDefinition();
            // One column; the parent projects list takes row 0 and the projects list row 1, so a
            // user with both shows them one below the other. No row spacing, so an empty list adds
            // no gap.
            gridHoursTotal.ColumnDefinitions.Add(colDef);
            gridHoursTotal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHoursTotal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHoursTotal.RowSpacing = 0;

            var stkProjectHoursHorizOuter = new StackLayout();
            stkProjectHoursHorizOuter.SetValue(Grid.ColumnProperty, 0);
            stkProjectHoursHorizOuter.SetValue(Grid.RowProperty, 0);
            stkProjectHoursHorizOuter.SetValue(StackLayout.SpacingProperty, 0d);

            // BindableLayout adds one child per item in ParentProjects, each built from the
            // template below. Zero spacing stacks those children without gaps.
            stkProjectHoursHorizOuter.SetBinding(BindableLayout.ItemsSourceProperty, "ParentProjects");
            // The method group LoadParentProjectTemplate serves as the factory that builds each
            // item's view.
            var parentProjectTemplate = new DataTemplate(LoadParentProjectTemplate);

            stkProjectHoursHorizOuter.SetValue(BindableLayout.ItemTemplateProperty, parentProjectTemplate);
            gridHoursTotal.Children.Add(stkProjectHoursHorizOuter);

            var stkProjectHoursHoriz = new StackLayout();
            // Below the parent projects list, in row 1 of the same single-column grid.
            stkProjectHoursHoriz.SetValue(Grid.ColumnProperty, 0);
            stkProjectHoursHoriz.SetValue(Grid.RowProperty, 1);
            stkProjectHoursHoriz.SetValue(StackLayout.SpacingProperty, 0d);

            stkProjectHoursHoriz.SetBinding(BindableLayout.ItemsSourceProperty, "Projects");
            // Projects items use a separate factory, LoadProjectTemplate, so they can be laid out
            // differently from parent projects.
            var projectTemplate = new DataTemplate(LoadProjectTemplate);

            stkProjectHoursHoriz.SetValue(BindableLayout.ItemTemplateProperty, projectTemplate);
            gridHoursTotal.Children.Add(stkProjectHoursHoriz);

            stkMainLayout.Children.Add(gridHoursTotal);

            // The cell's content is the main stack, with the summary grid first and the detail
            // grid under it.
            viewCell.View = stkMainLayout;

            return viewCell;
        });
    }
}
