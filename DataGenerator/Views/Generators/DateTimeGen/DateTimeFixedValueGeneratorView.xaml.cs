using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.DateTimeGen;

namespace DataGenerator.Views.Generators.DateTimeGen
{
    public partial class DateTimeFixedValueGeneratorView : UserControl
    {
        public DateTimeFixedValueGeneratorViewModel ViewModel => DataContext as DateTimeFixedValueGeneratorViewModel;

        public DateTimeFixedValueGeneratorView()
        {
            InitializeComponent();
            // Pickers write back only on user edits; Show on a DataContext change fills them
            // without triggering a write.
            var fixedValue = new DateTimeOffsetPickers(datePicker, timePicker, value => ViewModel.DateFixedValue = value);
            DataContextChanged += (s, e) => fixedValue.Show(ViewModel?.DateFixedValue);
        }
    }
}
