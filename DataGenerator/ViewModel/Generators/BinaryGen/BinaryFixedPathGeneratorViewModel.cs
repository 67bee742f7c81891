/*
 * Fills a binary column with the contents of one file chosen through Browse. GenerateValues lets
 * the base class place null and default markers and fills the remaining rows from GetNewValue.
 * GetNewValue either stores the file through the reuse file storage or emits its hex text. The hex
 * text is read once and cached in _newValue until ClearGeneratedData resets it. The size estimate
 * comes from the file length, adjusted by the parent column view model.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using Microsoft.Win32;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;

namespace DataGenerator.ViewModel.Generators.BinaryGen
{
	public class BinaryFixedPathGeneratorViewModel : NullAndDefaultGeneratorViewModel<BinaryViewModel, BinaryFixedPathEntity>
	{
		#region Private Field members

		/// <summary>
		/// Last value produced for a row. GetFileFromPathInHex also reads it as a cache, so later
		/// rows reuse it instead of reading the file again.
		/// </summary>
		private string _newValue;
		#endregion

		#region Properties

		/// <summary>
		/// Shows the template generator details for the specific generator
		/// </summary>
		public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genBinaryFixedPathDescription);

		public override string GeneratorName => Languages.genFixedPath;

		#endregion

		#region Constructor

		public BinaryFixedPathGeneratorViewModel(BinaryViewModel columnDetailVM) : base(columnDetailVM)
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
			// A missing or empty path gives an empty size entity instead of letting FileInfo fail.
			if (!File.Exists(Data.FixedPath))
				return new AverageRecordSizeWpfEntity();
			var fi = new FileInfo(Data.FixedPath);
			return ParentVM.CalculateAverageBinaryRecordSizeIncludingReusedFiles(fi.Length, this);
		}

		#endregion

		public void Browse()
		{
			var openFileDialog = new OpenFileDialog();
			// Cancelling the dialog leaves FixedPath unchanged.
			if (openFileDialog.ShowDialog() == false)
			{
				return;
			}
			Data.FixedPath = openFileDialog.FileName;
		}

		/// <summary>
		/// Should be used if _distinctValues is true. In other words, what is a total number of unique values available to generate
		/// </summary>
		public override int GetNumberOfUniqueValues()
		{
			// One fixed file means exactly one distinct value.
			return 1;
		}

		#region Generating Data

		/// <summary>
		/// Generates new values
		/// </summary>
		public override List<string> GenerateValues(int numberOfRows)
		{
			var values = new List<string>(numberOfRows);
			// Must run before the loop so that TryAddNullAndDefaultValues knows which indexes get
			// null or default.
			PrepareNullAndDefaultIndexes(numberOfRows);
			for (var i = 0; i < numberOfRows; i++)
			{
				if (!TryAddNullAndDefaultValues(values, i))
				{
					// Stored before the next row runs, so GetFileFromPathInHex returns this same
					// string instead of reading the file again.
					_newValue = GetNewValue(i);
					values.Add(_newValue);
				}
			}
			return values;
		}

		public override void ClearGeneratedData()
		{
			base.ClearGeneratedData();
			// Clearing the cache makes the next generation read the file again, which picks up a
			// changed file or FixedPath.
			_newValue = null;
		}

		#endregion

		#region Helper Methods

		protected override double CalculateAverageRecordSizeIncludingZipOption(double size)
		{
			if (!Settings.ZipScript)
			{
				return size;
			}
			size *= BinaryViewModel.DEFAULT_BINARY_ZIP_COMPRESSION_RATIO;
			return size;
		}

		private string GetNewValue(int batchIndex)
		{
			if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
			{
				return GlobalReuseFileStorage.SaveFileFromPath(ParentVM, Data.FixedPath, batchIndex);
			}
			return GetFileFromPathInHex();
		}

		private string GetFileFromPathInHex()
		{
			// A null or empty cache means nothing has been produced yet, so the whole file is read
			// and hex-encoded.
			if (string.IsNullOrEmpty(_newValue))
			{
				return CommonHelper.ByteArrayToHexViaLookup32(File.ReadAllBytes(Data.FixedPath));
			}
			return _newValue;
		}
		#endregion

		#region Validation

		public override string this[string columnName]
		{
			get
			{
				if (columnName == "FixedPath")
				{
					return Check(columnName, true)
						.Path();
				}
				return base[columnName];
			}
		}
		#endregion
	}
}
