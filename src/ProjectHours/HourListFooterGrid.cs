/*
 * Builds a footer grid that uses the same 80:20 two-column split as HourEntryCell, with a fixed
 * "Total (hh:mm)" caption on the left and a total label on the right. The total shows "00:00"
 * until SetTime replaces it.
 */
using Xamarin.Forms;

namespace ProjectHours
{
	public class HourListFooterGrid: Grid
	{
		Label hourLabel;
		public HourListFooterGrid()
		{
			var label = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = "Total (hh:mm)" };
			hourLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
			hourLabel.Text = "00:00";

			Padding = new Thickness(0,5);
			VerticalOptions = LayoutOptions.FillAndExpand;
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition(){ Height = GridLength.Auto},
			};
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition{Width = new GridLength(80, GridUnitType.Star)},
				new ColumnDefinition{Width = new GridLength(20, GridUnitType.Star)}
			};

			Children.Add
			(
				new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Spacing = 0,
					Children =
					{
					   label,
					}
				}, 0, 0
			);

			Children.Add(hourLabel, 1, 0);	
		}
		/// <summary>
		/// Pads hours and minutes to at least two digits. Hours 7 and minutes 5 give "07:05", while
		/// hours 125 stays "125", so totals above 99 hours make the text wider.
		/// </summary>
		public void SetTime(ProjectHoursApp.Utilities.TimeCalculation.TimeAmount time)
		{
			hourLabel.Text = time.Hours.ToString().PadLeft(2,'0') + ":" + time.Minutes.ToString().PadLeft(2, '0');
		}
	}
}
