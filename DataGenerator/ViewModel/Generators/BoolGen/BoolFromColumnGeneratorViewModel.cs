/*
 * Configures the from-column generator for boolean columns: only Bit columns count as matching
 * types, and the duplicate quantity limits are set.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.BoolGen
{
	public class BoolFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<BoolViewModel>
	{
		public override List<ColumnDataType> ValidMatchingTypes => new List<ColumnDataType> { ColumnDataType.Bit };

		public BoolFromColumnGeneratorViewModel(BoolViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
		}

		protected override void SetQuantityRestrictions()
		{
			// The default is 50 duplicates, with an upper limit of 1000.
			DefaultNumberOfDuplicates = 50;
			MaxNumberOfDuplicates = 1000;
		}
	}
}
