/*
 * Code-behind for a Xamarin.Forms page that lists a combine's athletes with benchmark, filter and
 * user panels, and passes data work to a PlayerDetailVeiwModel that the two-argument constructor
 * sets as BindingContext. List taps and focus events cast BindingContext to that view model and
 * run its commands, so these handlers expect that constructor to have been used. A benchmark panel
 * slides on and off screen with TranslateTo. Tapping one of eight measurement stacks tints it and
 * whitens the rest unless the combine is locked. Popup scroll padding grows while an entry has
 * focus and returns to zero on unfocus or a cross tap.
 */
using System;
using System.Collections.Generic;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DataEntryApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlayerDetailPage : ContentPage
	{
		/// <summary>
		/// True only when the combine passed to the constructor has a non-null DateLocked; while
		/// set, the eight measurement tap handlers leave every color unchanged.
		/// </summary>
		private bool isViewOnly;
		public PlayerDetailPage()
		{
			InitializeComponent();

			// Device.OnPlatform(20, 0, 0) gives 20 units of top padding on iOS and 0 on Android
			// and Windows Phone; the navigation bar is hidden, and back navigation goes through
			// OnActionbarBackButton instead.
			this.Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
			NavigationPage.SetHasNavigationBar(this, false);
		}

		public PlayerDetailPage(List<AthleteModel> selectedCombinePlayerList, CombineModel selectedCombine)
		{
			try
			{
				InitializeComponent();
				// Both item templates are assigned in code before the view model is bound.
				PlayerListView.ItemTemplate = new DataTemplate(loadDataTemplateWithConvertMethodFilterPlayer);
				BenchmarkListView.ItemTemplate = LoadDataTemplate();
				// The panel starts 1000 units to the right, the same offset
				// OnCloseBenchmarkClicked returns it to, so it is hidden until OnBenchMarkClicked
				// slides it to 0.
				BenchmarkView.TranslationX = 1000;
				NoAthleteStack.HeightRequest = App.ScreenHeight;
				// Sixty percent of the screen height, e.g. 800 gives a 480 request.
				FilterList.HeightRequest = App.ScreenHeight * 0.6;
				this.Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
				NavigationPage.SetHasNavigationBar(this, false);
				// Clearing the selection right after a tap leaves no row highlighted and lets the
				// same row fire ItemTapped again.
				MissingFilterListView.ItemTapped += delegate (object sender, ItemTappedEventArgs e)
				{
					if (e.Item == null)
						return;
					((ListView)sender).SelectedItem = null;
				};

				// A non-null lock date switches the page into view-only mode for the measurement
				// highlights.
				if (selectedCombine.DateLocked != null)
				{
					isViewOnly = true;
				}
				// The view model gets the athletes, this page's Navigation and the combine, so it
				// can push or pop pages itself.
				BindingContext = new PlayerDetailVeiwModel(selectedCombinePlayerList, Navigation,selectedCombine);
			}
			catch (Exception e)
			{
				// A bare throw rethrows with the original stack trace, so constructor failures
				// still reach the caller.
				throw;
			}

		}

		/// <summary>
		/// A tapped item that is not an AthleteModel reaches the command as null; afterwards the
		/// benchmark panel is slid shut, with the ItemTappedEventArgs passed as plain EventArgs.
		/// </summary>
		private void OnPlayerDetailTapped(object sender, ItemTappedEventArgs e)
		{
			((PlayerDetailVeiwModel)BindingContext).GetPlayerDetailsCommand.Execute(e.Item as AthleteModel);
			OnCloseBenchmarkClicked(sender, e);
		}
		private void OnFilterItemtapped(object sender, ItemTappedEventArgs e)
		{
			((PlayerDetailVeiwModel)BindingContext).OnFilterItemClicked.Execute(e.Item as FilterModel);
		}

		private void OnLogOutTapped(object sender, EventArgs args)
		{
			// All three texts come from the resource file, so the alert changes with the resource
			// strings, not here.
			DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
		}

		/// <summary>
		/// Called when [user profile tapped].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnUserProfileTapped(object sender, EventArgs args)
		{
			// Each tap flips userPanel between shown and hidden.
			if (!userPanel.IsVisible)
			{
				userPanel.IsVisible = true;
			}
			else
			{
				userPanel.IsVisible = false;
			}
		}

		/// <summary>
		/// async void: runs on every appearance, including when the page is shown again after a
		/// page above it is popped, and any exception from OnPlayerDetailLoaded surfaces on the UI
		/// thread instead of to a caller.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			await ((PlayerDetailVeiwModel)BindingContext).OnPlayerDetailLoaded(MainPanel);
		}

		private async void OnBenchMarkClicked(object sender, EventArgs args)
		{
			// Slides the panel in to X 0 over 500 ms with the default easing.
			await BenchmarkView.TranslateTo(0, 0, 500, null);
		}
		private async void OnCloseBenchmarkClicked(object sender, EventArgs args)
		{
			// Slides the panel back to X 1000 over 500 ms, the same off-screen position the
			// constructor sets.
			await BenchmarkView.TranslateTo(1000, 0, 500, null);
		}
		/// <summary>
		/// The eight measurement handlers share one pattern: the tapped stack gets the RGB 252,
		/// 246, 248 tint and the other seven are set to 255, 255, 255; adding a stack means editing
		/// every handler and OnCrossTapped.
		/// </summary>
		private void OnHeightTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				HeightStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with AttackStack as the tinted stack.
		/// </summary>
		private void OnAttackTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				AttackStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with AgilityStack tinted.
		/// </summary>
		private void OnAgilityTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				AgilityStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with VerticleStack tinted.
		/// </summary>
		private void OnVerticleTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				VerticleStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with ReachStack tinted.
		/// </summary>
		private void OnReachTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				ReachStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with SwingStack tinted.
		/// </summary>
		private void OnSwingTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				SwingStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with AccelerationStack tinted.
		/// </summary>
		private void OnAccelerationTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				AccelerationStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				BlockStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Same highlight pattern, with BlockStack tinted.
		/// </summary>
		private void OnBlockTapped(object sender, EventArgs args)
		{
			if (!isViewOnly)
			{
				BlockStack.BackgroundColor = Color.FromRgb(252, 246, 248);
				AgilityStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AttackStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				HeightStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				VerticleStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				ReachStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				AccelerationStack.BackgroundColor = Color.FromRgb(255, 255, 255);
				SwingStack.BackgroundColor = Color.FromRgb(255, 255, 255);
			}
		}
		/// <summary>
		/// Clears all eight highlights even when isViewOnly is true, then zeroes popup padding.
		/// </summary>
		private void OnCrossTapped(object sender, EventArgs args)
		{

			BlockStack.BackgroundColor = Color.White;
			AccelerationStack.BackgroundColor = Color.White;
			SwingStack.BackgroundColor = Color.White;
			ReachStack.BackgroundColor = Color.White;
			VerticleStack.BackgroundColor = Color.White;
			HeightStack.BackgroundColor = Color.White;
			AgilityStack.BackgroundColor = Color.White;
			AttackStack.BackgroundColor = Color.White;
			// The iOS and Android branches are identical; on any other platform the padding is
			// left as it is.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					PopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					PopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					break;
				case Device.Android:
					PopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					PopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					break;
			}
		}
		private void OnBenchmarkListtapped(object sender, ItemTappedEventArgs e)
		{
			// Only the event args are checked for null, not e.Item, before the selection is
			// cleared.
			if (e == null)
				return;
			((ListView)sender).SelectedItem = null;
		}
		private async void OnActionbarBackButton(object sender, EventArgs args)
		{
			// The flag is set before PopAsync, so it is already true when the page below becomes
			// visible again.
			App.fromPlayerDetailPage = true;
			await Navigation.PopAsync();
		}
		private void OnSearchbarFocused(object sender, EventArgs args)
		{
			((PlayerDetailVeiwModel)BindingContext).CloseUserPopupCommand.Execute(null);
		}

		private void OnEntryFocused(object sender, EventArgs args)
		{
			// Both branches apply the same padding, e.g. PopUpScroll gets 110 on top and 300
			// below, and the other three get 170 and 370; other platforms are unchanged until
			// OnEntryUnFocused.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:

					PopUpScroll.Padding = new Thickness(0, 110, 0, 300);
					AddPopUpScroll.Padding = new Thickness(0, 170, 0, 370);
					PopUpScrollAndroid.Padding = new Thickness(0, 170, 0, 370);
					AddPopUpScrollAndroid.Padding = new Thickness(0, 170, 0, 370);
					break;
				case Device.Android:

					PopUpScroll.Padding = new Thickness(0, 110, 0, 300);
					AddPopUpScroll.Padding = new Thickness(0, 170, 0, 370);
					PopUpScrollAndroid.Padding = new Thickness(0, 170, 0, 370);
					AddPopUpScrollAndroid.Padding = new Thickness(0, 170, 0, 370);
					break;
			}
		}

		private void OnEntryUnFocused(object sender, EventArgs args)
		{
			// Puts all four popup scroll paddings back to zero on iOS and Android, undoing
			// OnEntryFocused.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:

					PopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					PopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					break;
				case Device.Android:
					PopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScroll.Padding = new Thickness(0, 0, 0, 0);
					PopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					AddPopUpScrollAndroid.Padding = new Thickness(0, 0, 0, 0);
					break;
			}
		}
	}
}
