/*
 * Builds a list cell entirely in code: a ViewCell whose root grid holds a header row with bib
 * number, profile image, VPI value and a rounded position badge, and a lower row with the athlete
 * name. Every binding is relative, so the values come from whatever item the cell is bound to. The
 * two converters are looked up through FindResource before the cell is returned, so those resource
 * keys must be reachable when LoadDataTemplate runs, or building the cell throws.
 */
using System.Collections.Generic;
using Xamarin.Forms;


namespace DataEntryApp.Views
{
	public partial class PlayerDetailPage : ContentPage 
	{
		private sealed partial class PlayerCellTemplate
		{
			/// <summary>
			/// Elements whose resource dictionaries FindResource searches in array order; when
			/// null, only application resources are consulted.
			/// </summary>
			object[] parentValues;
			/// <summary>
			/// Creates a fresh cell and view tree on every call and returns it typed as object.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var cell = new ViewCell ();

				var rootGrid = new Grid ();
				rootGrid.RowSpacing = 0d;
				// Star heights 60 and 30 give the header 60/90, two thirds of the cell height, and
				// the name row one third.
				rootGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (60, GridUnitType.Star) });
				rootGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30, GridUnitType.Star) });

				var headerGrid = new Grid ();
				Grid.SetRow (headerGrid, 0);
				headerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				headerGrid.Padding = new Thickness (0, 0, 0, 0);
				// The three star widths sum to 10, so the bib, image and position columns take
				// 30%, 33% and 37% of the width.
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3.0, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3.3, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3.7, GridUnitType.Star) });

				var bibLabel = new Label ();
				Grid.SetColumn (bibLabel, 0);
				bibLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
				bibLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				bibLabel.SetBinding (Label.TextProperty, new Binding ("BIB"));
				bibLabel.SetBinding (Label.TextColorProperty, new Binding ("SelectedTextColor"));
				bibLabel.Margin = new Thickness (10, 0, 0, 0);
				bibLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("20"));
				// FontSize is assigned after the Font value, so the rendered size is the
				// platform's Medium named size rather than 20.
				bibLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, bibLabel);
				headerGrid.Children.Add (bibLabel);

				var profileImage = new Image ();
				Grid.SetColumn (profileImage, 1);
				profileImage.Source = ImageSource.FromFile ("Images/profile.png");
				profileImage.VerticalOptions = LayoutOptions.CenterAndExpand;
				headerGrid.Children.Add (profileImage);

				var positionGrid = new Grid ();
				Grid.SetColumn (positionGrid, 2);
				positionGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				positionGrid.Margin = new Thickness (0, 0, 0, 0);
				positionGrid.VerticalOptions = LayoutOptions.FillAndExpand;
				// Splits the right-hand column 65:35, putting the VPI label above the position
				// badge.
				positionGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (65, GridUnitType.Star) });
				positionGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (35, GridUnitType.Star) });

				var vpiLabel = new Label ();
				Grid.SetRow (vpiLabel, 0);
				vpiLabel.Margin = new Thickness (0, 0, 5, 0);
				vpiLabel.HorizontalOptions = LayoutOptions.End;
				vpiLabel.VerticalOptions = LayoutOptions.End;
				vpiLabel.SetBinding (Label.TextProperty, new Binding ("VPI"));
				vpiLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("20"));
				vpiLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, vpiLabel);
				vpiLabel.SetBinding (Label.TextColorProperty, new Binding ("SelectedTextColor"));
				positionGrid.Children.Add (vpiLabel);

				var positionFrame = new Frame ();
				positionFrame.Margin = new Thickness (0, 0, 4, 5);
				Grid.SetRow (positionFrame, 1);
				positionFrame.Padding = new Thickness (12, 6, 12, 6);
				positionFrame.HasShadow = false;
				positionFrame.OutlineColor = Color.FromRgb (222, 221, 221);
				// Visibility comes from passing the PositionName string through the resource keyed
				// BooleanToStringConverter, not from the badge's own text.
				positionFrame.SetBinding (VisualElement.IsVisibleProperty, new Binding ("PositionName", converter: (IValueConverter) FindResource ("BooleanToStringConverter")));
				positionFrame.VerticalOptions = LayoutOptions.Start;
				positionFrame.BackgroundColor = Color.White;
				positionFrame.CornerRadius = 12f;
				positionFrame.HorizontalOptions = LayoutOptions.EndAndExpand;

				var positionLabel = new Label ();
				positionLabel.SetBinding (Label.TextProperty, new Binding ("PositionName"));
				positionLabel.IsEnabled = false;
				positionLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("Bold,13"));
				positionLabel.TextColor = Color.FromRgb (199, 89, 118);
				positionFrame.Content = positionLabel;
				positionGrid.Children.Add (positionFrame);

				headerGrid.Children.Add (positionGrid);
				rootGrid.Children.Add (headerGrid);

				var separator = new BoxView ();
				// Shares row 0 with the header grid; EndAndExpand with a height of 1 draws it as a
				// thin line along that row's bottom edge.
				Grid.SetRow (separator, 0);
				separator.VerticalOptions = LayoutOptions.EndAndExpand;
				separator.Color = Color.FromRgb (226, 224, 224);
				separator.HorizontalOptions = LayoutOptions.FillAndExpand;
				separator.HeightRequest = 1d;
				rootGrid.Children.Add (separator);

				var nameGrid = new Grid ();
				Grid.SetRow (nameGrid, 1);
				nameGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				nameGrid.VerticalOptions = LayoutOptions.Center;
				nameGrid.Padding = new Thickness (0, 3, 0, 3);
				nameGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				var nameLabel = new Label ();
				Grid.SetColumn (nameLabel, 0);
				nameLabel.HorizontalOptions = LayoutOptions.Center;
				nameLabel.VerticalOptions = LayoutOptions.Center;
				nameLabel.SetBinding (Label.TextProperty, new Binding ("AthleteName"));
				// The name colour is SelectedTextColor passed through a converter, whereas the bib
				// and VPI labels bind that colour directly.
				nameLabel.SetBinding (Label.TextColorProperty, new Binding ("SelectedTextColor", converter: (IValueConverter) FindResource ("PlayerListViewNameColorConverter")));
				nameLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("25"));
				nameLabel.FontSize = Device.GetNamedSize (NamedSize.Large, nameLabel);
				nameGrid.Children.Add (nameLabel);
				rootGrid.Children.Add (nameGrid);

				var bottomLine = new BoxView ();
				// Same pattern as the separator, but three units tall and at the bottom of the
				// name row, marking the cell's lower edge.
				Grid.SetRow (bottomLine, 1);
				bottomLine.VerticalOptions = LayoutOptions.EndAndExpand;
				bottomLine.Color = Color.FromRgb (226, 224, 224);
				bottomLine.HorizontalOptions = LayoutOptions.FillAndExpand;
				bottomLine.HeightRequest = 3d;
				rootGrid.Children.Add (bottomLine);

				cell.View = rootGrid;
				return cell;
			}

			/// <summary>
			/// Resolves a resource by key: first match among parentValues wins, then application
			/// resources, else an exception.
			/// </summary>
			private object FindResource (string key)
			{
				object value;
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						// Entries that are not VisualElements, or have no resource dictionary, are
						// skipped rather than failing the lookup.
						var element = parent as VisualElement;
						if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out value))
							return value;
					}
				}
				// Falls back to application-level resources, guarding against a missing
				// application or dictionary.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
					return value;
				// A missing key aborts LoadDataTemplate, since FindResource is called while the
				// bindings are built.
				throw new KeyNotFoundException ("StaticResource not found for key " + key);
			}
		}
	}
}
