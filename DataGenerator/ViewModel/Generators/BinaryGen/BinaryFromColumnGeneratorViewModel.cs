using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.BinaryGen
{
	public class BinaryFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<BinaryViewModel>
	{
		/// <summary>
		/// Should only contain the same Column DataType. If any others required, need to override <see cref="CheckIfMatchingTypesAreTheSame"/>
		/// and <see cref="AddMatchingTypeIdsIntoMatchingTypes"/>
		/// </summary>
		public override List<ColumnDataType> ValidMatchingTypes => new List<ColumnDataType>();

		public BinaryFromColumnGeneratorViewModel(BinaryViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
		}

		protected override void SetQuantityRestrictions()
		{
			// Each value is duplicated 4 times by default, and the limit is 10.
			DefaultNumberOfDuplicates = 4;
			MaxNumberOfDuplicates = 10;
		}
	}
}
