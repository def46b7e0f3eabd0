/*
 * Builds a tabbed startup screen whose tabs are Home and About Us.
 */
using Xamarin.Forms;

namespace MiviVio
{
	public partial class StartupTabbedPage : TabbedPage
	{
		public StartupTabbedPage (string value)
		{
			InitializeComponent ();

			// Tabs appear in insertion order, so Home comes first.
			this.Children.Add(new HomePage(null) { Title = "Home" });
			this.Children.Add(new AboutUsPage() { Title = "About Us" });
		}
	}
}
