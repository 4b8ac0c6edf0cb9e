/*
 * Builds a list cell that shows one hour entry by binding its labels to named properties of the
 * cell's binding context. The left column holds four lines: parent project and project, then
 * times, travel text and rate name, then activity, then comment. The right column holds the
 * formatted time amount. Optional labels bind their IsVisible through TextToBoolConverter to the
 * same property as their text, so whether each one shows follows that property's value.
 */
using Xamarin.Forms;

namespace ProjectHours
{
	public class HourEntryCell : ViewCell
	{
		public HourEntryCell()
		{
			var parentProject = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
			parentProject.SetBinding(Label.TextProperty, "ParentProjectName");
			// The visibility of the parent project name is driven by its own text through the
			// converter.
			parentProject.SetBinding(Label.IsVisibleProperty, "ParentProjectName", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());

			var hyphen = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = " - " };
			// The hyphen has fixed text, but its visibility is bound to ParentProjectName just
			// like parentProject, so the separator and the parent name appear or hide together and
			// no stray " - " is left before the project name.
			hyphen.SetBinding(Label.IsVisibleProperty, "ParentProjectName", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());

			// The project label has no visibility binding, so it stays in the first line whatever
			// ProjectName holds.
			var project = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
			project.SetBinding(Label.TextProperty, "ProjectName");

			var activity = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
			activity.SetBinding(Label.TextProperty, "ActivityName");
			activity.SetBinding(Label.IsVisibleProperty, "ActivityName", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());

			var comment = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontAttributes = FontAttributes.Italic };
			comment.SetBinding(Label.TextProperty, "Comment");
			comment.SetBinding(Label.IsVisibleProperty, "Comment", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());

			var formattedStartEndTime = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
			formattedStartEndTime.SetBinding(Label.TextProperty, "FormattedStartEndTime");
			formattedStartEndTime.SetBinding(Label.IsVisibleProperty, "FormattedStartEndTime", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());
			var travelTextDuration = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
			travelTextDuration.SetBinding(Label.TextProperty, "TravelText");
			travelTextDuration.SetBinding(Label.IsVisibleProperty, "TravelText", converter: new ProjectHoursApp.Utilities.TextToBoolConverter());
			
			// The time amount uses the larger Medium size and goes alone into the right-hand
			// column.
			var formattedTimeAmount = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
			formattedTimeAmount.SetBinding(Label.TextProperty, "FormattedTimeAmount");
			
			var hourlyRateName = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
			hourlyRateName.SetBinding(Label.TextProperty, "HourlyRateName");

			// Star widths 80 and 20 split the width 4:1; for example, a 300-unit-wide grid gives
			// 240 to the details and 60 to the amount. Padding (0, 5) adds 5 above and below only.
			var cellGrid = new Grid
			{
				Padding = new Thickness(0, 5),
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition(){ Height = GridLength.Auto},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{Width = new GridLength(80, GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(20, GridUnitType.Star)}
				}
			};
			// Column 0, row 0 holds a vertical stack with zero spacing, so the two horizontal rows
			// and the activity and comment lines sit flush against each other.
			cellGrid.Children.Add
			(
				new StackLayout
				{
					VerticalOptions = LayoutOptions.Start,
					Spacing = 0,
					Children =
					{
						new StackLayout()
						{
							Orientation = StackOrientation.Horizontal,
							Children = { parentProject, hyphen, project }
						},
						new StackLayout()
						{
							Orientation = StackOrientation.Horizontal,
							Children = { formattedStartEndTime,travelTextDuration, hourlyRateName }
						},
						activity,
						comment
					}
				}, 0, 0
			);
			cellGrid.Children.Add(formattedTimeAmount, 1, 0);
			// Assigning View is what makes the ViewCell render this grid.
			View = cellGrid;
		}
	}
}
