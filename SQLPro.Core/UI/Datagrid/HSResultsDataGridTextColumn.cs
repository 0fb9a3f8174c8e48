/*
 * Defines a results grid column that displays each cell through a pilcrow-aware text block inside
 * a border, and edits it through a text box bound directly to the row item. On the display path,
 * the text block's Text is bound to the column's own Binding and its Foreground to the cell
 * through a converter. On the editing path, the existing binding's path and null text are copied
 * onto a new binding whose source is the row item. CloneBinding separately copies a Binding,
 * MultiBinding or PriorityBinding tree onto a new source, recursing into child bindings.
 */
using Jalsanix.Core.Business;
using Jalsanix.Core.Helpers;
using Jalsanix.Core.UI.Controls;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Search;
using SQLPro.Core.Business;
using System;
using System.Data.Common;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SQLPro.Core.UI.Datagrid
{
    public class HSResultsDataGridTextColumn : DataGridTextColumn
    {
        public int ColumnIndex { get; private set; }

        public bool IsPrimaryKey { get; set; }
        public string ColumnName { get; private set; }
        public SQLProResultsForeignKeyModel ForeignKey { get; set; }

        public HSResultsDataGridTextColumn(int columnIndex, string columnName)
        {
            this.ColumnIndex = columnIndex;
            this.ColumnName = columnName;

            // Auto width for each. It will be sized in the HSDataGrid
            Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

            // If the key is missing or its value isn't a Style, the cast yields null and the
            // editor keeps the default text box style.
            this.EditingElementStyle = System.Windows.Application.Current.Resources["DataGridTextEditorStyle"] as Style;
        }

        /// <summary>
        /// The base element is built first and returned unchanged when the cell's column isn't this
        /// column type; otherwise it is discarded and replaced by a Border wrapping an
        /// HSResultsDataGridTextBlock.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);

            // Note and validate that our cell Type is a HSResultsDataGridColumn
            if(!(cell.Column is HSResultsDataGridTextColumn))
                return element;

            // The custom text block draws pilcrow marks in gray; overflowing text is cut with an
            // ellipsis.
            var textBlock = new HSResultsDataGridTextBlock();
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlock.Padding = new System.Windows.Thickness(5, 0, 0, 0);

            // Set our text binding
            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, this.Binding);

            // Set our foreground binding
            var foregroundBinding = new Binding();
            // This binding has no Path, so the converter receives the DataGridCell itself and
            // picks the brush from it.
            foregroundBinding.Converter = new HSResultDataGridForegroundConverter();
            foregroundBinding.Source = cell;
            BindingOperations.SetBinding(textBlock, TextBlock.ForegroundProperty, foregroundBinding);

            // With zero thickness the border draws nothing; it stretches across the cell and
            // centres the text vertically.
            var border = new Border();
            border.BorderThickness = new System.Windows.Thickness(0);
            border.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            border.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            border.Child = textBlock;

            return border;
        }

        /// <summary>
        /// Restyles the base TextBox to fill the cell without a border. When the column is this
        /// type, it also replaces the text binding with one sourced on the row item.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateEditingElement(cell, dataItem);

            // Note and validate that our editing element Is a TextBox
            if (!(element is System.Windows.Controls.TextBox))
                return element;

            // The grid's own background is used so the text box blends with the grid behind it.
            var dataGrid = DataGridOwner;

            var textBox = element as System.Windows.Controls.TextBox;
            textBox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            textBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            // The row selection rectangle is drawn larger, so we no longer need/want the border thickness.
            textBox.BorderThickness = new System.Windows.Thickness(0);
            textBox.Padding = new System.Windows.Thickness(5, 0, 0, 0);
            // FindResource throws when the key is missing; a resource that isn't a Brush leaves
            // Foreground null.
            textBox.Foreground = Application.Current.FindResource("PrimaryTextBrush") as Brush;
            textBox.Background = dataGrid.Background;

            // Note and validate that our cell Type is a HSResultsDataGridColumn
            if (!(cell.Column is HSResultsDataGridTextColumn))
                return element;

            // Read from element, which is the same object as textBox; the base call has already
            // bound its Text with the column's Binding.
            var existingBinding = BindingOperations.GetBinding(element, TextBox.TextProperty);

            // Note: We've to do this because by default in WPF only Path expressions are supported where it fetches the 
            // actual cell value by object.cellValue. We've to bind textbox with the cell through path property binding.
            // When a foreign key exists, we want to edit the id's.
            var cellItemBinding = new Binding();
            // Only Path and TargetNullValue are carried over. Mode, update trigger and converter
            // therefore fall back to the defaults for TextBox.Text.
            cellItemBinding.Path = existingBinding.Path;
            cellItemBinding.TargetNullValue = existingBinding.TargetNullValue;
            // An explicit Source overrides the inherited DataContext, so the path resolves against
            // the row item passed to this method.
            cellItemBinding.Source = dataItem;

            // Now - set our binding to the new binding.
            BindingOperations.ClearBinding(textBox, TextBox.TextProperty);
            // Clearing first removes the base binding, so only the new binding drives Text.
            BindingOperations.SetBinding(textBox, TextBox.TextProperty, cellItemBinding);

            return element;
        }

        /// <summary>
        /// Returns a new binding of the same kind as bindingBase, with the listed settings copied
        /// and source placed on every leaf Binding. For example, a MultiBinding holding two
        /// Bindings yields a new MultiBinding whose two new child Bindings both use source.
        /// </summary>
        public static BindingBase CloneBinding(BindingBase bindingBase, object source)
        {
            Binding binding;
            MultiBinding multiBinding;
            PriorityBinding priorityBinding;

            // The branches are tried in order, Binding, MultiBinding, then PriorityBinding, and
            // each one returns.
            if ((binding = bindingBase as Binding) != null)
            {
                // RelativeSource and ElementName are not copied; a Binding accepts only one of
                // Source, RelativeSource and ElementName, and Source is the one set here.
                var result = new Binding()
                {
                    Source = source,
                    AsyncState = binding.AsyncState,
                    BindingGroupName = binding.BindingGroupName,
                    BindsDirectlyToSource = binding.BindsDirectlyToSource,
                    Converter = binding.Converter,
                    ConverterCulture = binding.ConverterCulture,
                    ConverterParameter = binding.ConverterParameter,
                    FallbackValue = binding.FallbackValue,
                    IsAsync = binding.IsAsync,
                    Mode = binding.Mode,
                    NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
                    NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
                    NotifyOnValidationError = binding.NotifyOnValidationError,
                    Path = binding.Path,
                    StringFormat = binding.StringFormat,
                    TargetNullValue = binding.TargetNullValue,
                    UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
                    UpdateSourceTrigger = binding.UpdateSourceTrigger,
                    ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                    ValidatesOnExceptions = binding.ValidatesOnExceptions,
                    XPath = binding.XPath
                };

                // Rules are added by reference, so the clone shares the same ValidationRule
                // instances as the original.
                foreach (var validationRule in binding.ValidationRules)
                {
                    result.ValidationRules.Add(validationRule);
                }

                return result;
            }

            if ((multiBinding = bindingBase as MultiBinding) != null)
            {
                // A MultiBinding has no Source or Path of its own; source reaches only its child
                // bindings through the recursive calls below.
                var result = new MultiBinding()
                {
                    BindingGroupName = multiBinding.BindingGroupName,
                    Converter = multiBinding.Converter,
                    ConverterCulture = multiBinding.ConverterCulture,
                    ConverterParameter = multiBinding.ConverterParameter,
                    FallbackValue = multiBinding.FallbackValue,
                    Mode = multiBinding.Mode,
                    NotifyOnSourceUpdated = multiBinding.NotifyOnSourceUpdated,
                    NotifyOnTargetUpdated = multiBinding.NotifyOnTargetUpdated,
                    NotifyOnValidationError = multiBinding.NotifyOnValidationError,
                    StringFormat = multiBinding.StringFormat,
                    TargetNullValue = multiBinding.TargetNullValue,
                    UpdateSourceExceptionFilter = multiBinding.UpdateSourceExceptionFilter,
                    UpdateSourceTrigger = multiBinding.UpdateSourceTrigger,
                    ValidatesOnDataErrors = multiBinding.ValidatesOnDataErrors,
                    ValidatesOnExceptions = multiBinding.ValidatesOnExceptions
                };

                foreach (var validationRule in multiBinding.ValidationRules)
                {
                    result.ValidationRules.Add(validationRule);
                }

                foreach (var childBinding in multiBinding.Bindings)
                {
                    result.Bindings.Add(CloneBinding(childBinding, source));
                }

                return result;
            }

            if ((priorityBinding = bindingBase as PriorityBinding) != null)
            {
                // Only these four settings are copied for a PriorityBinding.
                var result = new PriorityBinding()
                {
                    BindingGroupName = priorityBinding.BindingGroupName,
                    FallbackValue = priorityBinding.FallbackValue,
                    StringFormat = priorityBinding.StringFormat,
                    TargetNullValue = priorityBinding.TargetNullValue
                };

                // Children are cloned in their original order, which keeps their priority, because
                // earlier bindings in a PriorityBinding take precedence.
                foreach (var childBinding in priorityBinding.Bindings)
                {
                    result.Bindings.Add(CloneBinding(childBinding, source));
                }

                return result;
            }

            // A null bindingBase also ends here, because every as cast then yields null.
            throw new NotSupportedException("Failed to clone binding");
        }
    }
}
