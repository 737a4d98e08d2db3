/*
 * Builds, in code, a list cell that shows one player and returns it as a ViewCell. A root grid
 * splits the cell into a top row holding the player's number, a profile image, the VPI value and a
 * position badge, and a lower row showing the athlete name. Colours follow the bound
 * SelectedTextColor value, passed through converters that FindResource looks up by key. Each call
 * builds a new set of views, so no view is shared between cells.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DataEntryApp.Views
{
	public partial class PlayerDetailPage : ContentPage
	{
		/// <summary>
		/// Looks in the page's own resource dictionary first and falls back to the application's
		/// dictionary, so a page-level entry hides an application-level entry with the same key.
		/// </summary>
		object FindResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			return Application.Current.Resources[key];
		}

		object loadDataTemplateWithConvertMethodFilterPlayer(){

			//Grid Container

			Grid rootGrid = new Grid ();
			rootGrid.RowSpacing = 0;


			RowDefinition cellContentRowDefinition = new RowDefinition();
			// The two star heights share the cell: with "70*" here and "30*" below, the player row
			// gets 70% of the height and the name row gets 30%.
			cellContentRowDefinition.Height = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString ("70*");
			rootGrid.RowDefinitions.Add (cellContentRowDefinition);

			RowDefinition filterLabelRowDefinition = new RowDefinition();
			filterLabelRowDefinition.Height = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString ("30*");
			rootGrid.RowDefinitions.Add (filterLabelRowDefinition);


			/* View Cell -----------------------  */
			Grid viewCellParentGrid = new Grid();
			viewCellParentGrid.SetValue (Grid.RowProperty, 0);
			viewCellParentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			viewCellParentGrid.Padding = new Thickness (0, 7, 0, 7);
			// This grid and the filter grid bind the same SelectedTextColor path through the same
			// converter. Here the parameter is "0" and there it is "1", which lets the converter
			// pick a different background for each row from the one value.
			viewCellParentGrid.SetBinding (Grid.BackgroundColorProperty,new Binding {
				Converter = (Xamarin.Forms.IValueConverter)FindResource ("PlayerListViewBackGroundColorConverter"),
				ConverterParameter="0",
				Path="SelectedTextColor",
			});
			// The three columns have no width set, so each is an equal star column and takes a
			// third of the row: number, image, then the VPI stack.
			viewCellParentGrid.ColumnDefinitions.Add(new ColumnDefinition());
			viewCellParentGrid.ColumnDefinitions.Add(new  ColumnDefinition());
			viewCellParentGrid.ColumnDefinitions.Add(new  ColumnDefinition());


			// Object initializers assign in written order, so the Medium named size replaces the
			// 20 that came from Font.
			Label playerNoLabel = new Label {
				Font = Font.SystemFontOfSize (20),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Label)),
			};
			playerNoLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			playerNoLabel.VerticalOptions  = LayoutOptions.CenterAndExpand;
			playerNoLabel.SetBinding (Label.TextProperty, new Binding{Path="BIB"});
			playerNoLabel.SetBinding (Label.TextColorProperty, new Binding{Path="SelectedTextColor"});
			playerNoLabel.Margin = new Thickness (10, 0, 0, 0);
			playerNoLabel.SetValue (Grid.ColumnProperty, 0);

			Image imgViewCellAthleteProfile = new Image {
				Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("Images/profile.png")
			};
			imgViewCellAthleteProfile.SetValue (Grid.ColumnProperty, 1);

			//ViewCell Grid2

			Grid viewCellGrid2 = new Grid();
			viewCellGrid2.SetValue (Grid.ColumnProperty, 2);
			viewCellGrid2.HorizontalOptions = LayoutOptions.FillAndExpand;
			viewCellGrid2.Margin = new Thickness (0, 0, 0, 0);
			viewCellGrid2.VerticalOptions = LayoutOptions.FillAndExpand;

			// Inside the third column the VPI label gets 70% of the height ("7*") and the position
			// badge gets 30% ("3*").
			viewCellGrid2.RowDefinitions.Add(new RowDefinition(){ Height = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString ("7*")});
			viewCellGrid2.RowDefinitions.Add(new RowDefinition(){ Height = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString ("3*")});

			Label lblVPI = new Label () {
				Font = Font.SystemFontOfSize (20),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Label)),
			};
			lblVPI.SetValue (Grid.RowProperty, 0);
			lblVPI.Margin = new Thickness { Right = 5 };
			lblVPI.HorizontalOptions = LayoutOptions.End;
			lblVPI.VerticalOptions = LayoutOptions.End;
			lblVPI.SetBinding (Label.TextProperty, new Binding{ Path="VPI"});
			lblVPI.SetBinding (Label.TextColorProperty, new Binding{Path="SelectedTextColor"});
			viewCellGrid2.Children.Add (lblVPI);

			Frame lblViewCellPositionFrameCont = new Frame();
			lblViewCellPositionFrameCont.Margin = new Thickness { Right = 5 };
			lblViewCellPositionFrameCont.SetValue (Grid.RowProperty, 1);
			lblViewCellPositionFrameCont.Padding = new Thickness (5);
			lblViewCellPositionFrameCont.HasShadow = false;
			lblViewCellPositionFrameCont.OutlineColor = Color.FromRgb (222, 221, 221);
			// Whether the badge shows comes from PositionName passed through
			// BooleanToStringConverter, so the frame and its label show or hide as one unit.
			lblViewCellPositionFrameCont.SetBinding(Frame.IsVisibleProperty, new Binding{ Path="PositionName", Converter= (Xamarin.Forms.IValueConverter) FindResource ("BooleanToStringConverter") });
			lblViewCellPositionFrameCont.VerticalOptions = LayoutOptions.Start;
			lblViewCellPositionFrameCont.BackgroundColor = Color.White;
			lblViewCellPositionFrameCont.CornerRadius = 10;
			lblViewCellPositionFrameCont.HorizontalOptions = LayoutOptions.End;

			Label playerPositionName = new Label{
				TextColor = Color.FromRgb (199, 89, 118)
			};

			playerPositionName.SetBinding (Label.TextProperty, new Binding{Path="PositionName"});
			playerPositionName.IsEnabled = false;
			playerPositionName.Font = Font.SystemFontOfSize (12, FontAttributes.Bold);
			lblViewCellPositionFrameCont.Content = playerPositionName;
			viewCellGrid2.Children.Add (lblViewCellPositionFrameCont);

			viewCellParentGrid.Children.Add (playerNoLabel);
			viewCellParentGrid.Children.Add (imgViewCellAthleteProfile);
			viewCellParentGrid.Children.Add (viewCellGrid2);
			/* View Cell -----------------------  */
			var bottomBorder = new BoxView
			{
				Color = Color.FromRgb(226, 224, 224),
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1
			};
			// The separator sits in row 0 and uses EndAndExpand, so it lies along the bottom of
			// the player row. It is added after that row's grid, so it draws on top of it.
			bottomBorder.SetValue(Grid.RowProperty, 0);

			//Filter Grid
			Grid filterGrid = new Grid();
			filterGrid.SetValue(Grid.RowProperty, 1);
			filterGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			filterGrid.SetBinding(Grid.BackgroundColorProperty,new Binding {
				Converter = (Xamarin.Forms.IValueConverter)FindResource ("PlayerListViewBackGroundColorConverter"),
				ConverterParameter="1",
				Path="SelectedTextColor",
			});
			filterGrid.Padding = new Thickness (0, 5, 0, 5);

			filterGrid.ColumnDefinitions.Add(new ColumnDefinition());

			// The size that ends up on screen comes from the assignments further down. FontSize is
			// assigned last there, so the label uses the Large named size.
			Label filterLabel = new Label {
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof (Label)),
				Font = Font.SystemFontOfSize (25)
			};
			filterLabel.SetValue(Grid.ColumnProperty, 0);
			filterLabel.HorizontalOptions = LayoutOptions.Center;
			filterLabel.VerticalOptions = LayoutOptions.Center;


			filterLabel.SetBinding(Label.TextProperty, new Binding{ Path="AthleteName"});
			// The name colour comes from SelectedTextColor through a separate converter that takes
			// no parameter, unlike the two background bindings.
			filterLabel.SetBinding(Label.TextColorProperty, new Binding{ Converter = (Xamarin.Forms.IValueConverter)FindResource ("PlayerListViewNameColorConverter"), Path="SelectedTextColor"});

			filterLabel.Margin= new Thickness { Bottom = 3};
				
			filterLabel.Font=Font.SystemFontOfSize (25);
			filterLabel.FontSize= Device.GetNamedSize(NamedSize.Large, typeof (Label));
			filterGrid.Children.Add(filterLabel);

			var formBorder = new BoxView
			{
				Color = Color.FromRgb(226, 224, 224),
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 3
			};
			// This 3-unit line sits at the bottom of row 1 and marks the lower edge of the whole
			// cell.
			formBorder.SetValue(Grid.RowProperty, 1);


			// Children that share a grid cell draw in the order they are added, so each border
			// goes in after the row content it overlays.
			rootGrid.Children.Add(viewCellParentGrid);
			rootGrid.Children.Add(bottomBorder);
			rootGrid.Children.Add(filterGrid);
			rootGrid.Children.Add(formBorder);

			// The finished grid becomes the cell's view. The cell is returned typed as object.
			var viewCell = new ViewCell ();
			viewCell.View = rootGrid;
			return viewCell;
		}
	}
}
