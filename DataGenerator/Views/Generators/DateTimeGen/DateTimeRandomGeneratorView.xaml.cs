using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.DateTimeGen;

namespace DataGenerator.Views.Generators.DateTimeGen
{
    public partial class DateTimeRandomGeneratorView : UserControl
    {
        public DateTimeRandomGeneratorViewModel ViewModel => DataContext as DateTimeRandomGeneratorViewModel;

        public DateTimeRandomGeneratorView()
        {
            InitializeComponent();
            var min = new DateTimeOffsetPickers(minDatePicker, minDateTimePicker, value => ViewModel.Data.MinValue = value);
            var max = new DateTimeOffsetPickers(maxDatePicker, maxDateTimePicker, value => ViewModel.Data.MaxValue = value);
            // Both bounds are refreshed on every DataContext change; each Show suppresses its own
            // write-back, so loading never overwrites MinValue or MaxValue.
            DataContextChanged += (s, e) =>
            {
                min.Show(ViewModel?.Data.MinValue);
                max.Show(ViewModel?.Data.MaxValue);
            };
        }
    }
}
