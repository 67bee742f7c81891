/*
 * Dictionary generator for boolean columns. It accepts only Bit dictionaries and estimates one
 * byte per value.
 */
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.BoolGen
{
	/// <summary>
	/// Default dictionary is filtered on bool type
	/// </summary>
	public class BoolDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<BoolViewModel>
	{
		public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDictionaryDescription);

		public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType> { ColumnDataType.Bit };

		public BoolDictionaryGeneratorViewModel(BoolViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
		}

		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			// The fixed 1-byte size goes to the base helper, which accounts for rows that get null
			// or default values.
			return CalculateAverageInsertSizeIncludingNullsAndDefaults(1);
		}
	}
}
