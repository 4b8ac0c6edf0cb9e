/*
 * Code-behind for another XAML-defined content view, which also adds no logic beyond loading
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.UIComponents
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageTitleModal : ContentView
    {
		public PageTitleModal()
		{
			InitializeComponent();
		}
	}
}
