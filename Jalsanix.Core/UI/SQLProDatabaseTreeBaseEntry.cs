/*
 * An abstract view model for one node of the database tree. Subclasses supply the identity, image
 * path, template style name, context menu and whether the node can have children. The base keeps
 * the expanded, selected and loading flags and raises change notifications for them. Setting
 * IsExpanded to true calls BeginLoadChildEntries, which does nothing here and which subclasses
 * override to fill Children. DictionaryRepresentation walks Children recursively to build a nested
 * key/value snapshot of the tree's visible state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Jalsanix.Core.UI
{
    public abstract class SQLProDatabaseTreeBaseEntry : BaseViewModel
    {
        private string _image;

        /// <summary>
        /// Uses the Jalsanix.Core Assets/Images pack URI as the prefix. For example,
        /// "DatabaseTree-Table.png" becomes that prefix followed by "DatabaseTree-Table.png".
        /// </summary>
        protected string PathForImageName(string imageName)
        {
            return PathForImageName(imageName, "pack://application:,,,/Jalsanix.Core;component/Assets/Images/");
        }

        /// <summary>
        /// Joins the prefix and the name as they are, with no separator added. "DatabaseTree-PK"
        /// gains ".png", while "Icon.PNG" is left unchanged because the extension test ignores
        /// case.
        /// </summary>
        protected string PathForImageName(string imageName, string packPath)
        {
            var imagePath = packPath + imageName;

            // PngBitmapDecoder requires the file itself contain a .png extension
            if (!imagePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                imagePath += ".png";

            return imagePath;
        }

        #region Initialization
        public SQLProDatabaseTreeBaseEntry()
        {
            // Children starts empty and non-null. It can still become null later through its
            // public setter.
            Children = new ObservableCollection<SQLProDatabaseTreeBaseEntry>();
        }
        #endregion Initialization

        #region Display
        /// <summary>
        /// The expander is hidden exactly when the subclass reports that it can have no children.
        /// </summary>
        public bool HideDatabaseTreeExpander { get { return !CanHaveChildren; } }

        public bool DatabaseTreeCanBeSelected { get { return true; } }

        private bool _IsItemExpanded;
        public bool IsExpanded
        {
            get
            {
                return _IsItemExpanded;
            }
            set
            {
                // The change notification is raised only when the value actually changes.
                if (_IsItemExpanded != value)
                {
                    _IsItemExpanded = value;
                    NotifyPropertyChanged(() => IsExpanded);
                }

                // This runs on every set that leaves the entry expanded, including setting true
                // when it is already true. A subclass override can therefore be called repeatedly,
                // always with forceReload false.
                if (_IsItemExpanded)
                    this.BeginLoadChildEntries();
            }
        }

        private bool _IsItemSelected;
        public bool IsSelected
        {
            get { return _IsItemSelected; }
            set
            {
                if (_IsItemSelected != value)
                {
                    _IsItemSelected = value;
                    this.NotifyPropertyChanged(() => IsSelected);
                }
            }
        }

        private bool isLoadingChildEntries;
        /// <summary>
        /// Only subclasses can set this, usually around their child loading. A notification is
        /// raised only when the value changes.
        /// </summary>
        public bool IsLoadingChildEntires
        {
            get { return isLoadingChildEntries; }
            protected set
            {
                if (value != isLoadingChildEntries)
                {
                    isLoadingChildEntries = value;
                    this.NotifyPropertyChanged(() => IsLoadingChildEntires);
                }
            }
        }

        /// <summary>
        /// A path string, normally built with PathForImageName. DatabaseTreeImageConverter hands it
        /// to the view.
        /// </summary>
        public abstract string Image { get; }

        /// <summary>
        /// Called from the IsExpanded setter. The default does nothing, so entries that do not
        /// override it keep whatever Children already holds.
        /// </summary>
        public virtual void BeginLoadChildEntries(bool forceReload = false) { }
        #endregion Display

        #region Children
        /// <summary>
        /// Replacing the collection through this setter raises no change notification.
        /// </summary>
        public ObservableCollection<SQLProDatabaseTreeBaseEntry> Children { get; set; }
        #endregion Children

        #region Identity
        public abstract string Identifier { get; }

        public abstract string DisplayName { get; }
        #endregion Identity

        #region DictionaryRepresentation
        /// <summary>
        /// Keys of the dictionary representation of this entry. Includes only values
        /// needed to fully describe the entry's appearance.
        /// </summary>
        private const string kDatabaseTreeEntryClass = "entryClass";
        private const string kDatabaseTreeEntryDisplayName = "displayName";
        private const string kDatabaseTreeEntryDetails = "details";

        // The entry's state, used to fully reconstruct the appearance of the tree entry
        private const string kDatabaseTreeEntryChildren = "children";
        /// <summary>
        /// The "index" key is written into each child's dictionary and records the child's position
        /// in Children.
        /// </summary>
        private const string kDatabaseTreeEntryChildIndex = "index";
        private const string kDatabaseTreeEntryExpanded = "expanded";
        private const string kDatabaseTreeEntrySelected = "selected";
        private const string kDatabaseTreeEntrySearchHighlightRange = "searchHighlightRange";

        // Additional details needed for the database tree view controller to provide
        // a full workspace state
        private const string kAllDatabaseNames = "allDatabaseNames";

        /// <summary>
        /// Builds a new dictionary on each read. It holds the entry's full type name, its
        /// DisplayName, its IsExpanded and IsSelected flags, and a list of its children's
        /// dictionaries, each child read recursively. For example, an expanded table entry with two
        /// column children gives a "children" list of two dictionaries, whose "index" values are 0
        /// and 1.
        /// </summary>
        public virtual IDictionary<string, object> DictionaryRepresentation
        {
            get
            {
                var dictionaryRepresentation = new Dictionary<string, object>();

                dictionaryRepresentation[kDatabaseTreeEntryClass] = this.GetType().ToString();
                dictionaryRepresentation[kDatabaseTreeEntryDisplayName] = DisplayName;
                dictionaryRepresentation[kDatabaseTreeEntryExpanded] = IsExpanded;
                dictionaryRepresentation[kDatabaseTreeEntrySelected] = IsSelected;

                var childrenDictionaryRepresentations = new List<IDictionary<string, object>>();
                // The null test is part of the loop condition, so a null Children skips the loop
                // instead of throwing.
                for (var childIndex = 0; Children != null && childIndex < Children.Count; ++childIndex)
                {
                    var childDictionaryRepresentation = Children[childIndex].DictionaryRepresentation;
                    // Writing into the child's result does not touch the child itself, because the
                    // base getter returns a fresh dictionary each time.
                    childDictionaryRepresentation[kDatabaseTreeEntryChildIndex] = childIndex;
                    childrenDictionaryRepresentations.Add(childDictionaryRepresentation);
                }
                // The list is stored even when it is empty. Only a null Children removes the key,
                // in the step that follows.
                dictionaryRepresentation[kDatabaseTreeEntryChildren] = childrenDictionaryRepresentations;

                // Remove keys with empty values as plists don't store NULLs
                if (Children == null)
                    dictionaryRepresentation.Remove(kDatabaseTreeEntryChildren);

                return dictionaryRepresentation;
            }
        }
        #endregion DictionaryRepresentation

        #region Context menu
        public abstract ContextMenu ContextMenu { get; }
        #endregion Context Menu

        #region Styling
        /// <summary>
        /// Can have children?
        /// </summary>
        public abstract bool CanHaveChildren { get; }

        /// <summary>
        /// Style
        /// Name identifying which template to use to display this item
        /// </summary>
        public abstract string StyleName { get; }
        #endregion Style
    }
}
