/*
 * Xamarin.Forms page whose constructor loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace VelneLio
{

	public partial class HybridWebViewPage : ContentPage
	{
		public HybridWebViewPage ()
		{
			InitializeComponent ();
        }
	}
}
