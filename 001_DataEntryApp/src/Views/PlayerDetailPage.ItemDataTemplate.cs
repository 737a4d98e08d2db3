/*
 * Builds in code the list cell for one player item on PlayerDetailPage: a two-row grid whose upper
 * band holds the bib, a profile image, the VPI and a position badge, and whose lower band holds
 * the athlete name, each band closed by a grey separator line. Every shown value comes from
 * bindings to the item's BIB, VPI, PositionName, AthleteName and SelectedTextColor properties, so
 * the cell follows the bound item rather than holding copies. Colour and visibility converters are
 * fetched by key through FindConverter, which looks in the page's resources before the
 * application's.
 */
using Xamarin.Forms;

using DataEntryApp.ViewModels;
using DataEntryApp.Views;
using DataEntryApp.Models;
using DLToolkit.Forms.Controls;


namespace DataEntryApp.Views
{
    public partial class PlayerDetailPage : ContentPage
    {
        /// <summary>
        /// One static colour shared by both separators of every cell built here.
        /// </summary>
        private static readonly Color SeparatorColor = Color.FromRgb(226, 224, 224);

        /// <summary>
        /// Each call builds and returns a new, independent view tree; nothing is cached or reused
        /// between cells.
        /// </summary>
        private ViewCell OnItemDataTemplate_Load()
        {
            var cellGrid = new Grid { RowSpacing = 0 };
            // Star heights split the cell 70 to 30, so a 100-unit-high cell gives 70 to the header
            // band and 30 to the name band.
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Star) });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Star) });

            var headerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 7, 0, 7)
            };
            Grid.SetRow(headerGrid, 0);
            // The header and name bands bind the same property through the same converter and
            // differ only in the parameter, "0" here and "1" below, which lets the converter
            // return a separate colour for each band. If the converter key is not found, the
            // binding has no converter.
            headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SelectedTextColor", converter: FindConverter("PlayerListViewBackGroundColorConverter"), converterParameter: "0"));
            // Three equal star columns hold, left to right, the bib label, the profile image and
            // the info grid.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var bibLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                Font = Font.SystemFontOfSize(20)
            };
            Grid.SetColumn(bibLabel, 0);
            bibLabel.SetBinding(Label.TextProperty, "BIB");
            bibLabel.SetBinding(Label.TextColorProperty, "SelectedTextColor");
            // FontSize is set after the Font initializer, so the named Medium size replaces the 20
            // given above.
            bibLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            headerGrid.Children.Add(bibLabel);

            var profileImage = new Image { Source = ImageSource.FromFile("Images/profile.png") };
            Grid.SetColumn(profileImage, 1);
            headerGrid.Children.Add(profileImage);

            var infoGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(infoGrid, 2);
            // Inside the third column, a 7 to 3 split puts the VPI above the position badge.
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            var vpiLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Font = Font.SystemFontOfSize(20)
            };
            Grid.SetRow(vpiLabel, 0);
            vpiLabel.SetBinding(Label.TextProperty, "VPI");
            vpiLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            vpiLabel.SetBinding(Label.TextColorProperty, "SelectedTextColor");
            infoGrid.Children.Add(vpiLabel);

            var positionFrame = new Frame
            {
                Margin = new Thickness(0, 0, 5, 0),
                Padding = new Thickness(10, 5, 10, 5),
                HasShadow = true,
                OutlineColor = Color.Gray
            };
            Grid.SetRow(positionFrame, 1);
            // The badge's visibility is whatever the converter returns for PositionName, so it can
            // be hidden for some names without removing it from the layout.
            positionFrame.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("PositionName", converter: FindConverter("BooleanToStringConverter")));
            positionFrame.VerticalOptions = LayoutOptions.Start;
            positionFrame.BackgroundColor = Color.White;
            positionFrame.CornerRadius = 10f;
            positionFrame.HorizontalOptions = LayoutOptions.End;

            var positionLabel = new Label();
            positionLabel.SetBinding(Label.TextProperty, "PositionName");
            positionLabel.IsEnabled = false;
            positionLabel.Font = Font.SystemFontOfSize(14, FontAttributes.Bold);
            positionLabel.TextColor = Color.FromRgb(199, 89, 118);
            positionFrame.Content = positionLabel;
            infoGrid.Children.Add(positionFrame);

            headerGrid.Children.Add(infoGrid);
            cellGrid.Children.Add(headerGrid);

            // Shares row 0 with headerGrid; EndAndExpand with a height of 1 draws it as a line
            // along the bottom of the header band, over the header.
            var headerSeparator = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Color = SeparatorColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
            Grid.SetRow(headerSeparator, 0);
            cellGrid.Children.Add(headerSeparator);

            var nameGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(nameGrid, 1);
            nameGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SelectedTextColor", converter: FindConverter("PlayerListViewBackGroundColorConverter"), converterParameter: "1"));
            nameGrid.Padding = new Thickness(0, 5, 0, 5);
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "AthleteName");
            nameLabel.SetBinding(Label.TextColorProperty,
                new Binding("SelectedTextColor", converter: FindConverter("PlayerListViewNameColorConverter")));
            nameLabel.Margin = new Thickness(0, 0, 0, 3);
            nameLabel.Font = Font.SystemFontOfSize(25);
            // As with the bib and VPI, the named Large size replaces the 25 set on the line above.
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            nameGrid.Children.Add(nameLabel);
            cellGrid.Children.Add(nameGrid);

            var nameSeparator = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Color = SeparatorColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 3
            };
            // A thicker 3-unit line at the bottom of the name band marks the end of the cell.
            Grid.SetRow(nameSeparator, 1);
            cellGrid.Children.Add(nameSeparator);

            return new ViewCell { View = cellGrid };
        }

        /// <summary>
        /// Page resources win over application resources. A key found on the page but holding
        /// something other than an IValueConverter yields null and stops the search there, without
        /// checking the application. A missing key in both places also yields null.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            // Guards against there being no current application or no application resource
            // dictionary, in which case the lookup falls through to null.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
