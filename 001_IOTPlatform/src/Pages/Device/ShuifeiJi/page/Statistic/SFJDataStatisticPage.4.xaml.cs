/*
 * Builds a new list cell on each call, whose only view is a centered black label bound to Name and
 * registered under a name inside that cell alone.
 */
namespace IOTPlatform.Pages.Device.@set
{
	using IOTPlatform.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;

	public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
	{
		private sealed class NameCellTemplate
		{
			internal object[] parentValues;
			internal SFJDataStatisticPage root;

			internal object LoadDataTemplate()
			{
				Label label = new Label();
				ViewCell viewCell = new ViewCell();
				// A separate scope per cell lets every row register "lbl_name" without a
				// duplicate-name clash.
				NameScope namescope = new NameScope();
				NameScope.SetNameScope(viewCell, namescope);
				((INameScope)namescope).RegisterName("lbl_name", label);
				// Any StyleId already set is kept; otherwise the registered name is reused.
				if (label.StyleId == null)
				{
					label.StyleId = "lbl_name";
				}
				label.SetBinding(Label.TextProperty, "Name");
				label.SetValue(Label.FontSizeProperty, 14.0);
				label.SetValue(Label.TextColorProperty, Color.Black);
				label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
				label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				viewCell.View = label;
				return viewCell;
			}
		}
	}
}
