using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    public partial class TagUserControl : INotifyPropertyChanged
    {
        /// <summary>
        /// The collection with all visible avaliable tag items
        /// </summary>
        private ObservableCollection<string> items = new ObservableCollection<string>();

        /// <summary>
        /// The hint text shown in the search box while it is empty
        /// </summary>
        public string TagSearchBoxText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dropdown button with all tag items should be enabled or only the search box with suggestions
        /// </summary>
        public bool IsDropDownButtonEnabled { get; set; }

        /// <summary>
        /// Gets all tags that fit with the current filter text that the user has typed in
        /// </summary>
        public ObservableCollection<string> FilteredItems =>
            new ObservableCollection<string>(Items.Where(tag => !SelectedItems.Contains(tag) && tag.ToLowerInvariant().Contains(SearchText.ToLowerInvariant())));

        private string searchText = string.Empty;

        /// <summary>
        /// The search text that the user has filled the textbox with
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged("FilteredItems");
            }
        }

        private ObservableCollection<string> selectedItems = new ObservableCollection<string>();

        /// <summary>
        /// The collection of all tags that has been selected by this control
        /// </summary>
        public ObservableCollection<string> SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// All tags that is avaliable for selection in this control
        /// </summary>
        public ObservableCollection<string> Items
        {
            get => items;
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event System.EventHandler SelectionChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TagUserControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        public TagUserControl(ObservableCollection<string> inputItems)
        {
            InitializeComponent();
            DataContext = this;
            items = inputItems;
        }

        /// <summary>
        /// Event on ListView > ListViewItem when mouse has been clicked (selected) on a tag in the dropdown tags list field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectTagByClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView listView && listView.SelectedItem != null)
            {
                //Click target TextBlock is used if dropdown So that the user
                //can select a tag in the list by clicking on the text of the tag
                if (e.OriginalSource.GetType() == typeof(TextBlock) || e.OriginalSource.GetType() == typeof(Border))
                {
                    AddTag(listView.SelectedItem as string);
                }
            }
        }

        /// <summary>
        /// Event on button close on tag in selected tags list with all selected tags
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveSelectedTag(object sender, RoutedEventArgs e)
        {
            //Remove the selected tag
            SelectedItems.Remove((((Button)sender).DataContext as string));

            //Update the changes in tagList
            OnPropertyChanged("FilteredItems");

            //Let any outside subsribers know that tag selection has changed
            SelectionChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private void TagSearchBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Check if the searchbox had focus and the combobox contain some tags. down is enough to check for have tags + focus .. because of xaml (event only on tag search box)
            if (e.Key == Key.Down && TagList.Items.Count != 0)
            {
                //Set focus to first item in combobox
                Keyboard.Focus(TagList.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem);
                TagList.SelectedItem = TagList.Items[0];
                e.Handled = true;
            }

            //Clear search on escape
            if (e.Key == Key.Escape)
            {
                TagSearchBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// When a tag is selected in this dropdown list view, add it to the collection of all selected tags and update our UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagList_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && TagList.SelectedItem != null)
            {
                AddTag((sender as ListView).SelectedItem as string);
            }

            //If key up while at the top of the list, set focus to search box
            if (e.Key == Key.Up && TagList.Items.Count != 0 && TagList.SelectedItem == TagList.Items[0])
            {
                //Unselect 
                TagList.SelectedItem = null;

                //Set focus to search box
                Keyboard.Focus(TagSearchBox);
            }

            //If key down is pressed while at the bottom of the list, set focus to first element
            if (e.Key == Key.Down && TagList.Items.Count != 0 && TagList.SelectedItem == TagList.Items[TagList.Items.Count - 1])
            {
                TagList.SelectedItem = TagList.Items[0];
                TagList.ScrollIntoView(TagList.SelectedItem);
                e.Handled = true;

                //Set focus to first item in listview
                Keyboard.Focus(TagList.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem);
            }

            //Return to the search box on escape
            if (e.Key == Key.Escape)
            {
                //Set focus to search box
                Keyboard.Focus(TagSearchBox);
            }
        }

        /// <summary>
        /// Attempt to add a tag to the list of all selected tags in this user control
        /// </summary>
        /// <param name="selectedTag"></param>
        private void AddTag(string selectedTag)
        {
            SelectedItems.Add(selectedTag);

            //Update changes in our UI
            OnPropertyChanged("FilteredItems");

            //Set focus to search box
            Keyboard.Focus(TagSearchBox);

            SelectionChanged?.Invoke(this, System.EventArgs.Empty);

            //Reset text box, also reset suggestion
            TagSearchBox.Text = string.Empty;

            DropDownButton.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
        }

        private void TagSearchMainGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            //Set focus in search box when document loads
            Keyboard.Focus(TagSearchBox);
        }
    }
}
