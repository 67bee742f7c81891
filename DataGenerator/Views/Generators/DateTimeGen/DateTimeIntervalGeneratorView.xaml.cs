using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.DateTimeGen;

namespace DataGenerator.Views.Generators.DateTimeGen
{
    public partial class DateTimeIntervalGeneratorView : UserControl
    {
        public DateTimeIntervalGeneratorViewModel ViewModel => DataContext as DateTimeIntervalGeneratorViewModel;

        public DateTimeIntervalGeneratorView()
        {
            InitializeComponent();
            // Only Data.StartFrom goes through the pickers; the callback reads ViewModel at call
            // time, so it follows DataContext changes.
            var startFrom = new DateTimeOffsetPickers(datePicker, timePicker, value => ViewModel.Data.StartFrom = value);
            DataContextChanged += (s, e) => startFrom.Show(ViewModel?.Data.StartFrom);
        }
    }
}
