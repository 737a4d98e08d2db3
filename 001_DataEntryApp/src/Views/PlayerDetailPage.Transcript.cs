/*
 * Builds a player's detail page from an athlete: the constructor sets up list templates, page
 * styling and a view model, then starts loading the transcript without waiting for it.
 * ShowTranscript repeats its request until data comes back. It then builds a header for the term
 * list: a title bound to "Term" above a row of course and grade labels bound to the view model,
 * with the course-number label overwritten by the fetched course numbers. The benchmark list uses
 * a template built in code, whose five proportional columns bind to each item's score fields and
 * background colour.
 */
using DataEntryApp.Models;
using DataEntryApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

using Xfx;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using DataEntryApp.DataAccessLayer.HttpRequests;
using SQLite;

namespace DataEntryApp.Views
{
	public partial class PlayerDetailPage : ContentPage
	{
		PlayerDetailVeiwModel pdViewModel;
		StackLayout pdStack;
		Object pdlock = new Object ();
		public int ?selectedPos{ get; set; }

		public PlayerDetailPage (AthleteModel player)
		{
			InitializeComponent ();
			PlayerListView.ItemTemplate = new DataTemplate (loadDataTemplateWithConvertMethodFilterPlayer);
			BenchmarkListView.ItemTemplate = LoadDataTemplate ();
			this.BackgroundImage = "background.jpg";
			this.BackgroundColor = Color.FromRgb (55, 59, 61);
			this.Icon = "btn_back.png";
			this.Padding = new Thickness (20, 0, 20, 0);
			// The view model becomes the BindingContext before ShowTranscript is called, because
			// the header labels built there read this.BindingContext as their explicit binding
			// Source.
			this.pdViewModel = new PlayerDetailVeiwModel (player);
			BindingContext = pdViewModel;
			pdStack = new StackLayout ();
			pdStack.BackgroundColor = Color.FromRgb(17, 33, 45);
			pdStack.Padding = new Thickness (20, 20, 20, 0);

			// ShowTranscript is async void and not awaited, so the constructor returns at its
			// first await and the header appears only once data arrives; exceptions raised inside
			// it never reach this constructor.
			ShowTranscript ();

		}

		public async void ShowTranscript()
		{
			TranscriptHttpClient transcriptHttpClient = new TranscriptHttpClient ();
			TranscriptHttpReturn data = null;
			// A null result starts another request at once, with no delay or retry limit, so
			// execution only continues past here once the client returns data.
			while (data == null)
				data = await transcriptHttpClient.GetTranscriptDataAsync (pdViewModel.Player.GridId);
			var grid = new Grid () {
				RowSpacing = 0,
				Padding = new Thickness (2, 2, 2, 0),
				BackgroundColor = Color.Black
			};
			// A single 30-unit row; columnStack is added later without a row index, so it lands in
			// row 0.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });


			var termStack = new StackLayout () { Orientation = StackOrientation.Vertical };
			var termViewCell = new ViewCell () {
				Height = 59,
				View = new Grid () {
					ColumnSpacing = 0,
					Padding = new Thickness (0, 2, 0, 4),
					RowDefinitions = {
						new RowDefinition { Height = new GridLength(30)},
						new RowDefinition { Height = new GridLength(20)}
					}
				}
			};

			var termTitleLabel = new Label (){
				Margin = new Thickness(2,2,2,0),
				BackgroundColor = Color.FromRgb(55, 59, 61),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center
			};
			termTitleLabel.SetBinding (Label.TextProperty, "Term");
			termTitleLabel.FontSize = 18;
			termTitleLabel.TextColor = Color.FromRgb (199, 89, 118);
			termTitleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
			termTitleLabel.BackgroundColor = Color.FromRgb (17, 33, 45);
			termStack.Children.Add (termTitleLabel);
			var columnStack = new StackLayout () { 
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.FromRgb(17, 33, 45)
			};
			columnStack.Children.Add (termStack);

			var courseNoLabel = GetDisplayItem ();
			var courseTitleLabel = GetDisplayItem ();
			var priorGradeLabel = GetDisplayItem ();
			var gradeLabel = GetDisplayItem ();
			var finalGradeLabel = GetDisplayItem ();
			var completeLabel = GetDisplayItem ();

			// The Source is fixed to the view model captured here, so CourseNo and the other paths
			// resolve on it rather than on whatever context the header inherits from the list.
			courseNoLabel.SetBinding (Label.TextProperty, new Binding { Path = "CourseNo", Source = this.BindingContext });
			courseTitleLabel.SetBinding (Label.TextProperty, new Binding { Path = "CourseTitle", Source = this.BindingContext });
			priorGradeLabel.SetBinding (Label.TextProperty, new Binding { Path = "PriorGrade", Source = this.BindingContext });
			gradeLabel.SetBinding (Label.TextProperty, new Binding { Path = "Grade", Source = this.BindingContext });
			finalGradeLabel.SetBinding (Label.TextProperty, new Binding { Path = "FinalGrade", Source = this.BindingContext });
			completeLabel.SetBinding (Label.TextProperty, new Binding { Path = "Complete", Source = this.BindingContext });

			var templateStack = new StackLayout { 
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0,0,0,2)
			};

			templateStack.Children.Add (
				new StackLayout {
					Orientation = StackOrientation.Vertical,
					Padding = new Thickness(8,0,8,0),
					Children = {courseNoLabel,courseTitleLabel}
				}
			);
			// This empty stack and the one at the third gap hold no labels, leaving blank entries
			// between the course, grade and prior-grade columns.
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical
			});
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical,
				Children = { gradeLabel }
			});
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical
			});
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical,
				Children = { priorGradeLabel }
			});
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical,
				Children = { finalGradeLabel }
			});
			templateStack.Children.Add (new StackLayout () {
				Orientation = StackOrientation.Vertical,
				Children = { completeLabel }
			});
			List<Transcript> transcriptList = data.Transcript.Transcripts.ToList ();
			// Text is cleared so the first course number gets no leading newline; after "A" is
			// appended, Text is no longer null, so "B" becomes "A\nB".
			courseNoLabel.Text = null;
			// GroupBy keeps terms in first-seen order and courses in their original order within
			// each term, so courses of one term end up next to each other. For example, terms F,
			// S, F with courses A, B, C produce "A\nC\nB".
			var tcs = transcriptList.GroupBy (t => t.Term);
			foreach (var tcGrouping in tcs) {
				foreach (Transcript tc in tcGrouping) {
					courseNoLabel.Text += (courseNoLabel.Text == null ? "" : "\n") + tc.Course.CourseNo;
				}
			}

			columnStack.Children.Add (templateStack);
			grid.Children.Add (columnStack);
			 // The header tree is grid → columnStack → term title stack, then the row of course
			 // and grade columns.
			 termListView.Header = grid;
		}

		/// <summary>
		/// Gives every header label the same font, colour and centring; it sets no binding, so
		/// callers attach their own.
		/// </summary>
		Label GetDisplayItem(){
			var label = new Label () {
				FontSize = 16,
				TextColor = Color.FromRgb (199, 89, 118),
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			return label;
		}

		DataTemplate LoadDataTemplate ()
		{
			return new DataTemplate (() => {
				var nameLabel = GetScoreLabel ("TestName");
				nameLabel.TextColor = Color.FromRgb (199, 89, 118);

				// The star widths sum to 1, so each is a fraction of the row: on a 300-unit row
				// the columns get 60, 45, 45, 60 and 90 units.
				var grid = new Grid () {
					VerticalOptions = LayoutOptions.FillAndExpand,
					ColumnSpacing = 0,
					RowDefinitions = { new RowDefinition () },
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (.2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (.15, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (.15, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (.2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (.3, GridUnitType.Star) }
					}
				};

				grid.Children.Add (GetScoreColumn (nameLabel, 0, new Thickness (0)));
				// Columns after the first get a 2-unit left margin, leaving a gap between adjacent
				// column backgrounds.
				grid.Children.Add (GetScoreColumn (GetScoreLabel ("Score"), 1, new Thickness (2, 0, 0, 0)));
				grid.Children.Add (GetScoreColumn (GetScoreLabel ("Rank"), 2, new Thickness (2, 0, 0, 0)));
				grid.Children.Add (GetScoreColumn (GetScoreLabel ("CollegeAvg"), 3, new Thickness (2, 0, 0, 0)));
				grid.Children.Add (GetScoreColumn (GetScoreLabel ("PerccentileCollege"), 4, new Thickness (2, 0, 0, 0)));

				return new ViewCell () {
					Height = 59,
					View = grid
				};
			});
		}

		Label GetScoreLabel (string path)
		{
			var label = new Label () {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The string overload binds relative to the label's own BindingContext, which in a
			// list cell is that row's item.
			label.SetBinding (Label.TextProperty, path);
			return label;
		}

		StackLayout GetScoreColumn (Label label, int column, Thickness margin)
		{
			var stack = new StackLayout () {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = margin,
				Children = { label }
			};
			// Each column's background comes from the row item's StackBackgroundColor, so all five
			// columns of a row share one colour that the item controls.
			stack.SetBinding (VisualElement.BackgroundColorProperty, "StackBackgroundColor");
			Grid.SetColumn (stack, column);
			return stack;
		}

	}
}
