/*
 * Produces one constant binary value typed by the user. When the reuse storage check says so, the
 * value is saved through the reuse file storage; otherwise the base fixed-value generator supplies
 * it. The size estimate uses the text length of FixedValue with no zip scaling, and FixedValue
 * gets binary-format validation.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Generators.BinaryGen
{
	public class BinaryFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<BinaryViewModel>
	{
		#region Public properties
		/// <summary>
		/// Shows the template generator details for the specific generator
		/// </summary>
		public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genFixedValueDescription);

		#endregion

		#region Constructor

		public BinaryFixedValueGeneratorViewModel(BinaryViewModel columnDetailVM) : base(columnDetailVM)
		{
		}

		#endregion

		#region Get Average Record Size

		/// <summary>
		/// Gets the average size of the inserted value
		/// </summary>
		/// <returns></returns>
		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			return ParentVM.CalculateAverageBinaryRecordSizeIncludingReusedFiles(Data.FixedValue.Length, this);
		}

		/// <summary>
		/// Returns the size unchanged, unlike the dictionary and fixed-path binary generators,
		/// which scale it by the zip ratio.
		/// </summary>
		protected override double CalculateAverageRecordSizeIncludingZipOption(double size)
		{
			return size;
		}

		#endregion

		protected override string GetNewValue(int batchIndex)
		{
			if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
			{
				// The batch index goes with each save, so every row gets its own result from the
				// storage.
				return GlobalReuseFileStorage.SaveFileFromValue(ParentVM, Data.FixedValue, batchIndex);
			}
			return base.GetNewValue(batchIndex);
		}

		#region Validation

		public override string this[string columnName]
		{
			get
			{
				if (columnName == "FixedValue")
				{
					return Check(columnName, true)
						.Binary();
				}

				return base[columnName];
			}
		}

		#endregion
	}
}
