using System.Windows;

namespace DataGenerator.Views.Columns
{
    // Views of the column detail view models (found by name from the view model); all share ColumnDetailView

    public class IntView : ColumnDetailView { }

    public class NumericView : ColumnDetailView { }

    public class StringView : ColumnDetailView { }

    public class GuidView : ColumnDetailView { }

    public class BoolView : ColumnDetailView { }

    public class DateTimeView : ColumnDetailView
    {
        /// <summary>
        /// The base constructor has already run InitializeComponent, so the named elements exist
        /// here.
        /// </summary>
        public DateTimeView()
        {
            // Date and time columns add the precision setting and the offset option to the shared
            // layout.
            precisionPanel.Visibility = Visibility.Visible;
            showOffsetCheckBox.Visibility = Visibility.Visible;
        }
    }

    public class TimeView : ColumnDetailView
    {
        public TimeView()
        {
            // Precision only, without the offset option.
            precisionPanel.Visibility = Visibility.Visible;
        }
    }

    public class BinaryView : ColumnDetailView
    {
        public BinaryView()
        {
            // Only binary columns show the reuse-on-update option.
            reuseOnUpdateCheckBox.Visibility = Visibility.Visible;
        }
    }

    public class IdentityView : ColumnDetailView
    {
        public IdentityView()
        {
            // Identity columns add the reseed settings.
            reseedPanel.Visibility = Visibility.Visible;
        }
    }

    public class ForeignKeyView : ColumnDetailView
    {
        public ForeignKeyView()
        {
            // Foreign key columns add their own panel.
            foreignKeyPanel.Visibility = Visibility.Visible;
        }
    }

    public class NotSupportedView : ColumnDetailView
    {
        public NotSupportedView()
        {
            // Columns with no generator show only the explanatory text.
            noGeneratorText.Visibility = Visibility.Visible;
        }
    }

    // Columns whose values are not generated

    public class ComputedColumnDetailView : NotSupportedView { }

    public class RowVersionColumnDetailView : NotSupportedView { }

    public class SystemVersionedColumnDetailView : NotSupportedView { }
}
