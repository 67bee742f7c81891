/*
 * Restricts the base from-column generator to source columns of type Time; all other behaviour is
 * inherited.
 */
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.TimeGen
{
    public class TimeFromColumnGeneratorViewModel : Base.FromColumnGeneratorViewModel<Columns.TimeViewModel>
    {
        public override List<ColumnDataType> ValidMatchingTypes => new List<ColumnDataType>
        {
             ColumnDataType.Time
        };

        public TimeFromColumnGeneratorViewModel(Columns.TimeViewModel columnDetailContentVM) : base(columnDetailContentVM) { }
    }
}
