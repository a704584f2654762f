/*
 * Builds, entirely in code, the visual row used for each device in this page's list, and returns
 * it as a ViewCell. Every value shown comes from a binding path rather than an assignment, so the
 * cell shows whichever item becomes its binding context. Taps are handed to two handlers defined
 * elsewhere in the partial class. A tap on the switch area goes to Switch_Toggled, and a tap on
 * the parameter row goes to Modify_TapGestureRecognizer_Tapped.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DingliangDingshiControlPage : ContentPage {

		/// <summary>
		/// A fresh tree of views is built on each call, so every cell owns its own controls. The
		/// object return type fits the factory form that Xamarin's DataTemplate constructor
		/// accepts.
		/// </summary>
		private object LoadDataTemplate() {
			// The rows are 50, 20 and 50 units high. Column 0 is a fixed 60 units wide, and the
			// two star columns split the remaining width equally.
			var rootGrid = new Grid () {Padding=new Thickness(10, 0),RowSpacing=0,RowDefinitions={new RowDefinition () {Height=new GridLength (50)},new RowDefinition () {Height=new GridLength (20)},new RowDefinition () {Height=new GridLength (50)}},ColumnDefinitions={new ColumnDefinition () {Width=new GridLength (60)},new ColumnDefinition () {Width=GridLength.Star},new ColumnDefinition () {Width=GridLength.Star}}};

			var imageLayout = new AbsoluteLayout () {VerticalOptions=LayoutOptions.Center};
			Grid.SetRow (imageLayout, 0);
			Grid.SetColumn (imageLayout, 0);
			// Spanning rows 0 and 1 gives the picture 70 units beside the name and status rows,
			// and leaves row 2 of this column empty.
			Grid.SetRowSpan (imageLayout, 2);
			var devImage = new Image () {HeightRequest=60,Scale=0.8,Aspect=Aspect.AspectFill};
			AbsoluteLayout.SetLayoutBounds (devImage, new Rectangle (0, 0, 1, 1));
			// With All flags, the rectangle (0, 0, 1, 1) is read as proportions, so the picture
			// fills the whole layout.
			AbsoluteLayout.SetLayoutFlags (devImage, AbsoluteLayoutFlags.All);
			devImage.SetBinding (Image.SourceProperty, "DevImage");
			imageLayout.Children.Add (devImage);
			var onlineDot = new BoxView () {BackgroundColor=Color.Green,Color=Color.FromHex ("#76ee00"),WidthRequest=10,HeightRequest=10,CornerRadius=new CornerRadius (5),VerticalOptions=LayoutOptions.Center};
			// With the flags set to None, these are absolute units: a 10 by 10 dot placed 39 units
			// from the left at the top. It is added after the picture, so it draws on top of it,
			// and a corner radius of 5 (half its width) makes it round.
			AbsoluteLayout.SetLayoutBounds (onlineDot, new Rectangle (39, 0, 10, 10));
			AbsoluteLayout.SetLayoutFlags (onlineDot, AbsoluteLayoutFlags.None);
			onlineDot.SetBinding (VisualElement.IsVisibleProperty, "IsOnline");
			imageLayout.Children.Add (onlineDot);
			rootGrid.Children.Add (imageLayout);

			var nameGrid = new Grid () {RowSpacing=0,RowDefinitions={new RowDefinition () {Height=new GridLength (30)},new RowDefinition () {Height=new GridLength (15)}},ColumnDefinitions={new ColumnDefinition () {Width=GridLength.Star}}};
			Grid.SetRow (nameGrid, 0);
			Grid.SetColumn (nameGrid, 1);
			var nameLabel = new Label () {IsEnabled=false,LineBreakMode=LineBreakMode.TailTruncation,FontSize=16,TextColor=Color.Black,VerticalOptions=LayoutOptions.Center};
			Grid.SetRow (nameLabel, 0);
			Grid.SetColumn (nameLabel, 0);
			nameLabel.SetBinding (Label.TextProperty, "Name");
			nameGrid.Children.Add (nameLabel);
			var codeLabel = new Label () {FontSize=13};
			Grid.SetRow (codeLabel, 1);
			Grid.SetColumn (codeLabel, 0);
			codeLabel.SetBinding (Label.TextProperty, "Code");
			nameGrid.Children.Add (codeLabel);
			rootGrid.Children.Add (nameGrid);

			var switchLayout = new AbsoluteLayout () {VerticalOptions=LayoutOptions.Center};
			Grid.SetRow (switchLayout, 0);
			Grid.SetColumn (switchLayout, 2);
			// The recognizer sits on the container rather than on the switch, because the switch
			// itself is disabled.
			var switchTap = new TapGestureRecognizer () {NumberOfTapsRequired=1};
			switchTap.Tapped += Switch_Toggled;
			switchLayout.GestureRecognizers.Add (switchTap);
			// The switch is disabled, so its state only follows BooleanValue. It is scaled by 1.4
			// on Android, 1.2 on iOS and 1 elsewhere.
			var deviceSwitch = new Switch () {IsEnabled=false,HorizontalOptions=LayoutOptions.End,ThumbColor=Color.FromHex ("#b0c4de"),OnColor=Color.FromHex ("#23ac38"),Scale=Device.RuntimePlatform == Device.Android ? 1.4 : Device.RuntimePlatform == Device.iOS ? 1.2 : 1};
			AbsoluteLayout.SetLayoutBounds (deviceSwitch, new Rectangle (1, 1, 1, 1));
			AbsoluteLayout.SetLayoutFlags (deviceSwitch, AbsoluteLayoutFlags.All);
			deviceSwitch.SetBinding (Switch.IsToggledProperty, "BooleanValue");
			switchLayout.Children.Add (deviceSwitch);
			// The indicator uses the same bounds as the switch and is added after it, so it draws
			// over the switch. The 80-unit left margin pushes it to the right, and its background
			// is fully transparent.
			var busyIndicator = new ActivityIndicator () {Margin=new Thickness(80, 0, 0, 0),BackgroundColor=Color.FromHex ("#00000000"),Color=Color.FromHex ("#23ac38"),Scale=1.2};
			AbsoluteLayout.SetLayoutBounds (busyIndicator, new Rectangle (1, 1, 1, 1));
			AbsoluteLayout.SetLayoutFlags (busyIndicator, AbsoluteLayoutFlags.All);
			// Binding both visibility and running state to SwitchDianCi means the indicator spins
			// only while it is shown.
			busyIndicator.SetBinding (VisualElement.IsVisibleProperty, "SwitchDianCi");
			busyIndicator.SetBinding (ActivityIndicator.IsRunningProperty, "SwitchDianCi");
			switchLayout.Children.Add (busyIndicator);
			rootGrid.Children.Add (switchLayout);

			// This label shares row 0, column 2 with the switch. The 55-unit right margin keeps
			// its centred text clear of the switch at the end of the cell.
			var valueLabel = new Label () {FontSize=13,FontAttributes=FontAttributes.Bold,TextColor=Color.FromHex ("#23ac38"),HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center,Margin=new Thickness(0, 0, 55, 0)};
			Grid.SetRow (valueLabel, 0);
			Grid.SetColumn (valueLabel, 2);
			valueLabel.SetBinding (Label.TextProperty, "FullValue2");
			rootGrid.Children.Add (valueLabel);

			var updateTimeLabel = new Label () {FontSize=13,HorizontalOptions=LayoutOptions.End,VerticalOptions=LayoutOptions.End};
			Grid.SetRow (updateTimeLabel, 1);
			Grid.SetColumn (updateTimeLabel, 2);
			updateTimeLabel.SetBinding (Label.TextProperty, "UpdateTime");
			rootGrid.Children.Add (updateTimeLabel);

			// The grid has a single column, so all four children overlap in it. They are separated
			// only by alignment, padding and margins.
			var statusGrid = new Grid () {VerticalOptions=LayoutOptions.Center,ColumnDefinitions={new ColumnDefinition () {Width=GridLength.Star}}};
			Grid.SetRow (statusGrid, 1);
			Grid.SetColumn (statusGrid, 1);
			var powerImage = new Image () {Scale=0.5,Margin=new Thickness(-5, 0),HorizontalOptions=LayoutOptions.Start,VerticalOptions=LayoutOptions.Center};
			Grid.SetRow (powerImage, 0);
			Grid.SetColumn (powerImage, 0);
			powerImage.SetBinding (Image.SourceProperty, "PowerString");
			statusGrid.Children.Add (powerImage);
			// No row is set, so the label stays in row 0. The 25-unit padding moves its text to
			// the right of the power icon.
			var powerLabel = new Label () {FontSize=12,TextColor=Color.Black,VerticalOptions=LayoutOptions.Center,Padding=new Thickness(25, 0)};
			Grid.SetColumn (powerLabel, 0);
			powerLabel.SetBinding (Label.TextProperty, "PowerTest");
			statusGrid.Children.Add (powerLabel);
			// The icon is centred and then pulled left by its 30-unit right margin, so its label
			// can sit centred beside it.
			var signalImage = new Image () {HorizontalOptions=LayoutOptions.Center,Scale=0.7,Margin=new Thickness(0, 0, 30, 0),VerticalOptions=LayoutOptions.Center};
			Grid.SetRow (signalImage, 0);
			Grid.SetColumn (signalImage, 0);
			signalImage.SetBinding (Image.SourceProperty, "SignalString");
			statusGrid.Children.Add (signalImage);
			var signalLabel = new Label () {TextColor=Color.Black,FontSize=12,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.Center,Margin=new Thickness(10, 0)};
			Grid.SetColumn (signalLabel, 0);
			signalLabel.SetBinding (Label.TextProperty, "SignalTest");
			statusGrid.Children.Add (signalLabel);
			rootGrid.Children.Add (statusGrid);

			// The auto columns size to the fixed caption texts, and the three bound values share
			// the remaining width equally.
			var paramGrid = new Grid () {ColumnSpacing=10,RowSpacing=0,ColumnDefinitions={new ColumnDefinition () {Width=GridLength.Star},new ColumnDefinition () {Width=GridLength.Auto},new ColumnDefinition () {Width=GridLength.Star},new ColumnDefinition () {Width=GridLength.Auto},new ColumnDefinition () {Width=GridLength.Star}}};
			Grid.SetRow (paramGrid, 2);
			Grid.SetColumn (paramGrid, 1);
			// The grid spans columns 1 and 2 of row 2, leaving the space under the device picture
			// empty.
			Grid.SetColumnSpan (paramGrid, 2);
			var modifyTap = new TapGestureRecognizer () {NumberOfTapsRequired=1};
			modifyTap.Tapped += Modify_TapGestureRecognizer_Tapped;
			// A tap anywhere on the parameter row, whether on a caption or a value, runs the
			// modify handler.
			paramGrid.GestureRecognizers.Add (modifyTap);
			var param1Label = new Label () {FontSize=13,FontAttributes=FontAttributes.Bold,TextColor=Color.FromHex ("#23ac38"),VerticalTextAlignment=TextAlignment.Center};
			Grid.SetColumn (param1Label, 0);
			param1Label.SetBinding (Label.TextProperty, "Param1");
			paramGrid.Children.Add (param1Label);
			var quantityLabel = new Label () {Text="定量",FontSize=13,TextColor=Color.Black,VerticalTextAlignment=TextAlignment.Center};
			Grid.SetColumn (quantityLabel, 1);
			paramGrid.Children.Add (quantityLabel);
			var param2Label = new Label () {FontSize=13,FontAttributes=FontAttributes.Bold,TextColor=Color.FromHex ("#23ac38"),VerticalTextAlignment=TextAlignment.Center};
			Grid.SetColumn (param2Label, 2);
			param2Label.SetBinding (Label.TextProperty, "Param2");
			paramGrid.Children.Add (param2Label);
			var timingLabel = new Label () {Text="定时",TextColor=Color.Black,FontSize=13,VerticalTextAlignment=TextAlignment.Center};
			Grid.SetColumn (timingLabel, 3);
			paramGrid.Children.Add (timingLabel);
			var param3Label = new Label () {FontSize=13,FontAttributes=FontAttributes.Bold,TextColor=Color.FromHex ("#23ac38"),VerticalTextAlignment=TextAlignment.Center};
			Grid.SetColumn (param3Label, 4);
			param3Label.SetBinding (Label.TextProperty, "Param3");
			paramGrid.Children.Add (param3Label);
			rootGrid.Children.Add (paramGrid);

			// The bindings above resolve against the cell's BindingContext, and the views inherit
			// it from the ViewCell.
			return new ViewCell {View = rootGrid};
		}
	}
}
