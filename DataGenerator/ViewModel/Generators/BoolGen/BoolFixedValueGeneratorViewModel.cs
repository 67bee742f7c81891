/*
 * Maps a pair of true/false radio-button properties onto the text "1" or "0" held in
 * Data.FixedValue. Each setter rewrites FixedValue from IsTrueChecked and raises its own change
 * notification. SetConfiguration maps a loaded value back onto the buttons.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Generators.BoolGen
{
	public class BoolFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<BoolViewModel>
	{
		#region Private properties

		#region Checkbox/RadioButton

		private bool _IsTrueChecked;
		private bool _IsFalseChecked;

		#endregion

		#endregion

		#region Public properties

		#region Checkbox/RadioButton

		public bool IsTrueChecked
		{
			get => _IsTrueChecked;
			set
			{
				_IsTrueChecked = value;
				FixedRadioButtonChanged();
				OnPropertyChanged("IsTrueChecked");
			}
		}

		public bool IsFalseChecked
		{
			get => _IsFalseChecked;
			set
			{
				_IsFalseChecked = value;
				FixedRadioButtonChanged();
				OnPropertyChanged("IsFalseChecked");
			}
		}

		#endregion

		#endregion

		#region Constructor

		public BoolFixedValueGeneratorViewModel(BoolViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
			// Starts as true, so a new generator produces "1" until the user changes it.
			IsTrueChecked = true;
		}

		#endregion

		#region Public methods

		public override void SetConfiguration(BaseGeneratorEntity entity)
		{
			base.SetConfiguration(entity);
			// Only the exact text "1" selects true; "0", null or any other text selects false.
			if (Data.FixedValue == "1")
			{
				IsTrueChecked = true;
			}
			else
			{
				IsFalseChecked = true;
			}
		}

		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			return CalculateAverageInsertSizeIncludingNullsAndDefaults(1);
		}

		#endregion

		#region Private methods
		#region Checkbox/RadioButton

		/// <summary>
		/// Check witch bool status to be set
		/// </summary>
		private void FixedRadioButtonChanged()
		{
			// FixedValue depends only on IsTrueChecked. Setting IsFalseChecked just reruns this
			// with IsTrueChecked's current value.
			Data.FixedValue = IsTrueChecked ? "1" : "0";
		}
		#endregion

		#endregion
	}
}
