/*
 * Function-based integer generator. The base function generator produces doubles, and this class
 * rounds each one to a whole number and clamps it into the parent's min and max. It also estimates
 * the record size and warns when the column uses random generator order.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using DataGenerator.Resources.Messages;
using SharedComponents.Common.Enums;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntFunctionGeneratorViewModel : FunctionGeneratorViewModel<IntViewModel, IntFunctionEntity>
    {
        #region Properties

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genIntFunctionDescription);

        #endregion

        #region Methods

        public IntFunctionGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            long minValue = 0;
            // The length is estimated from half of the parent's maximum, with the minimum taken as
            // 0. Example: a maximum of 32767 gives 16383, a length of 5.
            int length = (((ParentVM.GetMaxValue() - minValue) / 2).ToString()).Length;

            return CalculateAverageInsertSizeIncludingNullsAndDefaults(length);
        }

        protected override double FormatValueByRounding(double newValue)
        {
            long minValue = ParentVM.GetMinValue();
            long maxValue = ParentVM.GetMaxValue();

            // Math.Round defaults to rounding half to even, so 2.5 becomes 2 and 3.5 becomes 4
            // before clamping. Example: with bounds 0 and 255, 300.4 gives 255 and -1.6 gives 0.
            long asLong = (long)Math.Round(newValue, 0);

            if (asLong > maxValue)
            { return maxValue; }
            if (asLong < minValue)
            { return minValue; }

            return asLong;
        }

        public override List<string> GetWarningMessages()
        {
            List<string> messages = base.GetWarningMessages();

            // Added only when the parent's generator manager has Random order selected. The
            // message is formatted with the column name and the generator name.
            if (ParentVM.GeneratorManager.SelectedOrder == GeneratorOrder.Random)
            {
                messages.Add(
                    string.Format(
                        Messages.WarningSequentialGeneratorInRandomOrder, 
                        Column.Name, 
                        GeneratorName));
            }

            return messages;

        }
        #endregion
    }
}
