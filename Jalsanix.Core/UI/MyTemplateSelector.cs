/*
 * Chooses the DataTemplate for each database tree item. Items that are not
 * SQLProDatabaseTreeBaseEntry get BaseTemplate. An entry gets the template named by its StyleName
 * string: "labelTemplate", "imageAndLabelTemplate" or "detailsTemplate". The templates are set as
 * properties, typically from XAML, and a template that was never assigned comes back as null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalsanix.Core.UI
{
    public class MyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BaseTemplate { get; set; }
        public DataTemplate DetailsTemplate { get; set; }
        public DataTemplate ImageAndLabelTemplate { get; set; }
        public DataTemplate LabelTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is SQLProDatabaseTreeBaseEntry)
            {
                SQLProDatabaseTreeBaseEntry treeEntry = item as SQLProDatabaseTreeBaseEntry;

                // The match is exact and case-sensitive, so "LabelTemplate" would fall through to
                // the exception.
                if (treeEntry.StyleName.Equals("labelTemplate"))
                {
                    return LabelTemplate;
                }
                if (treeEntry.StyleName.Equals("imageAndLabelTemplate"))
                {
                    return ImageAndLabelTemplate;
                }
                if (treeEntry.StyleName.Equals("detailsTemplate"))
                {
                    return DetailsTemplate;
                }

                // Any StyleName other than the three known names ends here, so a new entry
                // subclass needs its style added above.
                throw new ArgumentOutOfRangeException("treeEntry.styleName", string.Format("Style {0} is invalid.", treeEntry.StyleName ?? "<NULL>"));
            }
            else
            {
                return BaseTemplate;
            }
        }
    }
}
