/*
 * Builds the cell for one list item in code: a white vertical stack of two black 14-point labels,
 * bound to the item's Name and ComCode, inside a ViewCell. The labels are registered by name in a
 * name scope owned by the cell.
 */
namespace IOTPlatform.Pages
{
	public partial class HomeRegionPage : Xamarin.Forms.ContentPage
	{
		private sealed partial class RegionItemTemplate
		{
			/// <summary>
			/// Each call creates new controls and a new name scope, so no two cells share views.
			/// </summary>
			internal object LoadDataTemplate()
			{
				Xamarin.Forms.Label nameLabel = new Xamarin.Forms.Label();
				Xamarin.Forms.Label codeLabel = new Xamarin.Forms.Label();
				Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();
				Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();

				Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				// The scope is attached to this cell, so lookups of these names from one cell
				// reach only that cell's labels.
				Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lbl_name", nameLabel);
				// A StyleId that is already set is kept.
				if (nameLabel.StyleId == null)
				{
					nameLabel.StyleId = "lbl_name";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lbl_code", codeLabel);
				if (codeLabel.StyleId == null)
				{
					codeLabel.StyleId = "lbl_code";
				}

				stackLayout.Orientation = Xamarin.Forms.StackOrientation.Vertical;
				stackLayout.BackgroundColor = Xamarin.Forms.Color.White;

				// The path is resolved against the cell's binding context, which is the list item.
				nameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Name");
				nameLabel.FontSize = 14;
				nameLabel.TextColor = Xamarin.Forms.Color.Black;
				nameLabel.HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
				nameLabel.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
				stackLayout.Children.Add(nameLabel);

				codeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "ComCode");
				codeLabel.FontSize = 14;
				codeLabel.TextColor = Xamarin.Forms.Color.Black;
				// A 5-unit top margin separates the code from the name above it.
				codeLabel.Margin = new Xamarin.Forms.Thickness(0.0, 5.0, 0.0, 0.0);
				codeLabel.HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
				codeLabel.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
				stackLayout.Children.Add(codeLabel);

				viewCell.View = stackLayout;
				return viewCell;
			}
		}
	}
}
