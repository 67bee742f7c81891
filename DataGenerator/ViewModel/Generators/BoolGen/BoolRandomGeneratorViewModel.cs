using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.BoolGen
{
	public class BoolRandomGeneratorViewModel : RandomGeneratorViewModel<BoolViewModel, BoolRandomEntity>
	{
		#region Public properties

		#region Template

		/// <summary>
		/// Shows the template generator details for the specific generator
		/// </summary>
		public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genBoolRandomDescription);

		#endregion

		#endregion

		#region Constructor

		public BoolRandomGeneratorViewModel(BoolViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
		}

		#endregion

		#region Public Methods

		#region Generating values

		/// <summary>
		/// Generates new values
		/// </summary>
		public override List<string> GenerateValues(int numberOfRows)
		{
			// The capacity is preset to numberOfRows, so a negative count throws here.
			var values = new List<string>(numberOfRows);
			var bools = new List<int>() { 0, 1 };
			// The row index is ignored, so each value is drawn independently.
			Func<int, ValueWithKey> generateValueFunc = (i) => new ValueWithKey(GenerateNewBool(bools));

			AddValues(values, numberOfRows, generateValueFunc);
			return values;
		}

		/// <summary>
		/// Should be used if _distinctValues is true. In other words, what is a total number of unique values available to generate
		/// </summary>
		public override int GetNumberOfUniqueValues()
		{
			// Only "0" and "1" can be produced, so distinct generation has at most two values.
			return 2;
		}

		/// <summary>
		/// Gets the average size of the inserted value
		/// </summary>
		/// <returns></returns>
		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			return CalculateAverageInsertSizeIncludingNullsAndDefaults(1);
		}

		#endregion

		#endregion

		#region Private methods

		#region Generating values

		/// <summary>
		/// Generates new value
		/// </summary>
		/// <returns></returns>
		private string GenerateNewBool(List<int> bools)
		{
			// Rand.Next(2) returns 0 or 1, which selects the "0" or "1" entry in the list.
			var randomBool = Rand.Next(2);
			return bools[randomBool].ToString();
		}
		#endregion

		#endregion
	}
}
