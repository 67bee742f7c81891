using System.Windows;
using DataGenerator.Views.Columns;

namespace DataGenerator.Views.Details
{
    // Views of the column detail view models whose values are not generated; they share ColumnDetailView

    public class ComputedColumnDetailView : ColumnDetailView
    {
        public ComputedColumnDetailView()
        {
            noGeneratorText.Visibility = Visibility.Visible;
        }
    }

    public class RowVersionColumnDetailView : ColumnDetailView
    {
        public RowVersionColumnDetailView()
        {
            noGeneratorText.Visibility = Visibility.Visible;
        }
    }

    public class SystemVersionedColumnDetailView : ColumnDetailView
    {
        public SystemVersionedColumnDetailView()
        {
            noGeneratorText.Visibility = Visibility.Visible;
        }
    }
}
