/*
 * Lets the user edit the saved favorite queries in a dialog. The constructor reloads favorites
 * through the manager and copies them into an observable working list bound to the list view.
 * Selecting an item fills the name box and query editor. Edits in those controls are written
 * straight back to the selected favorite object, guarded by a flag so that filling the controls in
 * code is not treated as a user edit. Accept checks every name and, only if all pass, gives the
 * whole list to the manager to save and closes with a true dialog result; Cancel closes with false
 * and saves nothing.
 */
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SQLPro.Core.Favorites
{
	/// <summary>
	/// Interaction logic for FavoritesWindow.xaml
	/// </summary>
	public partial class FavoritesWindow : HSCustomWindow
	{
		/// <summary>
		/// Bound through DataContext = this; this working list, not the manager's, is what Accept
		/// validates and saves, so additions and removals take effect only on Accept.
		/// </summary>
		public ObservableCollection<SQLProFavoriteQuery> FavoriteQueries { get; } = new ObservableCollection<SQLProFavoriteQuery>();

		public FavoritesWindow(SQLProDBC dbc)
		{
			// Reloads before reading so the window starts from the saved state; if Favorites is
			// null the window simply opens empty.
			SQLProFavoriteQueryManager.Instance.LoadFavorites();
			IList<SQLProFavoriteQuery> favoriteQueries = SQLProFavoriteQueryManager.Instance.Favorites;
			if (favoriteQueries != null)
			{
				foreach (SQLProFavoriteQuery favoriteQuery in favoriteQueries)
				{
					FavoriteQueries.Add(favoriteQuery);
				}

			}

			InitializeComponent();

			DataContext = this;

			// Called once here because no selection change fires at start; with nothing selected
			// it disables the editors and shows the prompt text.
			UpdateSelection();
			// dbc is dereferenced here, so a null connection throws during construction.
			FavoriteQueryTextEditor.SetHighlighter(dbc.HighlighterName);
		}

		/// <summary>
		/// Selecting the added item raises SelectionChanged, which loads it into the editors
		/// through UpdateSelection; a null argument is ignored.
		/// </summary>
		public void AddAndSelectFavorite(SQLProFavoriteQuery favoriteQuery)
		{
			if (favoriteQuery == null)
			{
				return;
			}
			FavoriteQueries.Add(favoriteQuery);

			FavoritesListView.SelectedItem = favoriteQuery;
		}

		/// <summary>
		/// Checks run over the favorites in list order and stop at the first failure with a
		/// message, leaving the window open and nothing saved.
		/// </summary>
		private void AcceptButton_Click(object sender, RoutedEventArgs e)
		{
			for (int index = 0; index < FavoriteQueries.Count; index++)
			{
				SQLProFavoriteQuery currentFavorite = FavoriteQueries[index];
				// Check for invalid characters 
				if (!currentFavorite.Name.All(c => Char.IsWhiteSpace(c)
					  || Char.IsLetterOrDigit(c)))
				{
					// Only letters, digits and whitespace pass, so "Daily report 2" is accepted
					// while "daily-report" is rejected.
					MessageBox.Show(Window.GetWindow(this), "`" + currentFavorite.Name + "` contains invalid characters. Favorite names must be alpha numeric.",
						 "Unable to apply", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				// Names longer than 64 characters are rejected.
				if (currentFavorite.Name.Length > 64)
				{
					MessageBox.Show(Window.GetWindow(this), "`" + currentFavorite.Name + "` is invalid. Name must be less than 64 characters.",
						 "Unable to apply", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				// Check for dups
				for (int otherIndex = index + 1; otherIndex < FavoriteQueries.Count; otherIndex++)
				{
					// Each name is compared only with later ones, so every pair is checked once;
					// "Sales" and "SALES" count as duplicates because case is ignored.
					SQLProFavoriteQuery otherFavorite = FavoriteQueries[otherIndex];
					if (currentFavorite.Name.Equals(otherFavorite.Name, StringComparison.OrdinalIgnoreCase))
					{
						MessageBox.Show(Window.GetWindow(this), "Two or more favorites cannot share the same name. Favorite names are not case specific.",
							 "Unable to apply", MessageBoxButton.OK, MessageBoxImage.Hand);

						return;
					}

				}
			}

			// Reached only when every favorite passed all three checks.
			SQLProFavoriteQueryManager.Instance.SaveFavorites(FavoriteQueries);

			DialogResult = true;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is saved, but edits already written into favorite objects by the TextChanged
			// handlers are not undone here.
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Removes the selected favorite and reselects the item now at the same position, or the
		/// last one if the end was removed: with three items and index 2 removed, the count drops
		/// to 2 and index 1 is selected. When the list becomes empty the loop is skipped and
		/// nothing is selected.
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			var index = FavoritesListView.SelectedIndex;

			FavoriteQueries.Remove(FavoritesListView.SelectedItem as SQLProFavoriteQuery);

			while (FavoriteQueries.Count > 0)
			{
				if (index < FavoriteQueries.Count)
				{
					FavoritesListView.SelectedIndex = index;
					break;
				}

				index--;
			}
		}

		/// <summary>
		/// The placeholder name passes validation, but adding a second one without renaming the
		/// first gives two equal names, which Accept rejects.
		/// </summary>
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			var newFavorite = new SQLProFavoriteQuery();
			newFavorite.Name = "New favorite query";
			newFavorite.Query = string.Empty;

			FavoriteQueries.Add(newFavorite);

			FavoritesListView.SelectedItem = newFavorite;
		}

		/// <summary>
		/// The flag stops both TextChanged handlers from writing the assigned text back into the
		/// favorite, which would, for example, turn a null Query into an empty string and refresh
		/// the list binding on every selection change.
		/// </summary>
		private void UpdateSelection()
		{
			isUIUpdating = true;
			if (-1 == FavoritesListView.SelectedIndex)
			{
				FavoriteNameTextBox.Text = "Select a favorite to make changes";
				FavoriteNameTextBox.IsEnabled = false;

				RemoveButton.IsEnabled = false;

				FavoriteQueryTextEditor.IsEnabled = false;
				FavoriteQueryTextEditor.Text = string.Empty;
			}
			else
			{
				var favoriteQuery = FavoritesListView.SelectedItem as SQLProFavoriteQuery;
				FavoriteNameTextBox.Text = favoriteQuery.Name ?? string.Empty;
				FavoriteNameTextBox.IsEnabled = true;

				RemoveButton.IsEnabled = true;

				FavoriteQueryTextEditor.IsEnabled = true;
				FavoriteQueryTextEditor.Text = favoriteQuery.Query ?? string.Empty;
			}
			isUIUpdating = false;
		}

		private void FavoritesListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			UpdateSelection();
		}

		/// <summary>
		/// True only while UpdateSelection is filling the controls.
		/// </summary>
		bool isUIUpdating = false;
		private void FavoriteQueryTextEditor_TextChanged(object sender, EventArgs e)
		{
			if (isUIUpdating || -1 == FavoritesListView.SelectedIndex)
			{
				return;
			}
			var favoriteQuery = FavoritesListView.SelectedItem as SQLProFavoriteQuery;
			// The model changes on every keystroke, not only on Accept.
			favoriteQuery.Query = FavoriteQueryTextEditor.Text;
		}

		private void FavoriteNameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (isUIUpdating || -1 == FavoritesListView.SelectedIndex)
			{
				return;
			}
			var favoriteQuery = FavoritesListView.SelectedItem as SQLProFavoriteQuery;
			favoriteQuery.Name = FavoriteNameTextBox.Text;

			// Refreshes the list view from its ItemsSource so the renamed item shows its new name
			// while the user types.
			var bindingExpression = FavoritesListView.GetBindingExpression(System.Windows.Controls.ItemsControl.ItemsSourceProperty);
			bindingExpression.UpdateTarget();
		}
	}
}
