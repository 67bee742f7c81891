/*
 * Column detail for RowVersion columns, which offers no generator templates and no default, so no
 * generator is selected for it.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Details
{
	/// <summary>
	/// Binding data for panel about RowVersion columns
	/// </summary>
	public class RowVersionColumnDetailViewModel : ColumnDetailViewModel
	{
		/// <summary>
		/// A new empty list, which the base caches on first read.
		/// </summary>
		protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal
		{
			get
			{
				return new List<GeneratorTemplate>();
			}
		}

		public override GeneratorTemplate DefaultGeneratorTemplate => null;

		public RowVersionColumnDetailViewModel(ColumnWpfEntity column) : base(column) { }
	}
}
