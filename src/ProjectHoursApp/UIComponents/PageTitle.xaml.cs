/*
 * Code-behind for a XAML-defined content view with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.UIComponents
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageTitle : ContentView
    {
		public PageTitle()
		{
			InitializeComponent();
		}
	}
}
