/*
 * Column detail for computed columns, which offers no generator templates and no default one, so
 * its generator list starts empty.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Details
{
	/// <summary>
	/// Binding data for panel about computed columns
	/// </summary>
	public class ComputedColumnDetailViewModel : ColumnDetailViewModel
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

		public override GeneratorTemplate DefaultGeneratorTemplate
		{
			get
			{
				return null;
			}
		}

		public ComputedColumnDetailViewModel(ColumnWpfEntity column) : base(column) { }
	}
}
