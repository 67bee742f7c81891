/*
 * Supplies binary column values from a selected dictionary, whose entries are either literal
 * values or, for FileContent dictionaries, file paths. The ordered and random generation paths
 * both take raw entries from the base class and then convert them. FileContent paths are read and
 * hex-encoded, or handed to the reuse file storage. Other entries go through the reuse storage
 * only when its check says so. The size estimate uses real file lengths for FileContent and string
 * lengths otherwise, and the parent column view model then adjusts it for reused files.
 */
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DictionaryValue = DataGenerator.DataAccess.Models.DictionaryValue;

namespace DataGenerator.ViewModel.Generators.BinaryGen
{
	public class BinaryDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<BinaryViewModel>
	{
		/// <summary>
		/// Hex text emitted for a FileContent row whose file is missing (with reuse storage off) or
		/// whose read throws, so the output still has one value per requested row.
		/// </summary>
		private const string EMPTY_BINARY_VALUE = "0";

		/// <summary>
		/// A new list is built on every access, so a caller that changes the returned list doesn't
		/// change the allowed types.
		/// </summary>
		public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>
		{
			ColumnDataType.Bit,
			ColumnDataType.ByteArrayDataAsString,
			ColumnDataType.ByteArrayDataAsPath,
			ColumnDataType.FileContent
		};

		public BinaryDictionaryGeneratorViewModel(BinaryViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
		}

		#region Get Average Record Size

		/// <summary>
		/// Gets the average size of the inserted value
		/// </summary>
		/// <returns></returns>
		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			var averageSizeWithoutZip = GetAverageSizeOfFileInDictionary();
			return ParentVM.CalculateAverageBinaryRecordSizeIncludingReusedFiles(averageSizeWithoutZip, this);
		}
		#endregion

		#region Get Dictionary

		protected override DictionariesViewModel PrepareDictionariesVM()
		{
			var returnValue = base.PrepareDictionariesVM();
			// The dictionary view model receives the column's maximum length, as text, as its max
			// value.
			returnValue.ReturnDictionaryMaxValue = Column.MaxLength.ToString();
			return returnValue;
		}
		#endregion

		#region Generate Values
		protected override List<string> GenerateValuesForOrderImportant(int numberOfRows)
		{
			var values = TakeValuesFromDictionaryForOrderImportant(numberOfRows);
			// FileContent is tested before the reuse check, so path entries become file data or
			// stored files instead of being passed to SaveFileFromValue as raw path text.
			if (SelectedDictionary.DataType == ColumnDataType.FileContent)
			{
				return GetListOfFileValuesForPaths(values);
			}
			if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
			{
				return GetListOfValuesForReusedFiles(values);
			}
			return values;
		}

		public override List<string> GetErrorMessages()
		{
			var errors = base.GetErrorMessages();
			// Runs after the base checks, so file-path errors are appended to the same list the
			// base filled.
			ValidateDictionaryPath(errors);
			return errors;
		}

		#region Helper Methods

		protected override double CalculateAverageRecordSizeIncludingZipOption(double size)
		{
			if (!Settings.ZipScript)
			{
				return size;
			}
			// With zipping on, the size is multiplied by the shared binary compression ratio: with
			// ratio r, 1000 bytes becomes 1000·r.
			size *= BinaryViewModel.DEFAULT_BINARY_ZIP_COMPRESSION_RATIO;
			return size;
		}

		protected override List<string> GenerateValuesForRandom(int numberOfRows)
		{
			// Same conversion order as the ordered path: file paths first, then reuse storage for
			// literal values.
			var values = base.GenerateValuesForRandom(numberOfRows);
			if (SelectedDictionary.DataType == ColumnDataType.FileContent)
			{
				return GetListOfFileValuesForPaths(values);
			}
			if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
			{
				return GetListOfValuesForReusedFiles(values);
			}
			return values;
		}

		private long GetAverageSizeOfFileInDictionary()
		{
			if (SelectedDictionary == null)
			{
				return 0;
			}
			long averageSizeWithoutZip = 0;
			var existingFileCount = 0;
			// For FileContent, only files that exist count toward both the sum and the count. For
			// example, files of 100 and 301 bytes plus one missing path give 401 / 2 = 200 by
			// integer division. If no file exists, the result stays 0.
			if (SelectedDictionary.DataType == ColumnDataType.FileContent)
			{
				foreach (var dictionaryValue in SelectedDictionary.Values)
				{
					if (File.Exists(dictionaryValue.Value))
					{
						var fi = new FileInfo(dictionaryValue.Value);
						averageSizeWithoutZip += fi.Length;
						existingFileCount++;
					}
				}
				if (existingFileCount > 0)
				{
					averageSizeWithoutZip /= existingFileCount;
				}
			}
			else
			{
				// For literal dictionaries, the mean string length (null counts as 0) is truncated
				// by the int? cast. Lengths 3 and 4 give 3.5, which becomes 3.
				averageSizeWithoutZip = (int?)SelectedDictionary?.Values.Average(x => x.Value?.Length ?? 0) ?? 0;
			}
			return averageSizeWithoutZip;
		}

		private List<string> GetListOfValuesForReusedFiles(List<string> values)
		{
			var returnValues = new List<string>();
			for (int i = 0; i < values.Count; i++)
			{
				// Each value is saved together with its position in the batch, and the string
				// returned by the storage replaces the raw value one-for-one.
				var newValue = GlobalReuseFileStorage.SaveFileFromValue(ParentVM, values[i], i);
				returnValues.Add(newValue);
			}
			return returnValues;
		}

		private void ValidateDictionaryPath(List<string> errors)
		{
			if (SelectedDictionary.DataType != ColumnDataType.FileContent)
			{
				return;
			}

			foreach (var kvp in SelectedDictionary.Values)
			{
				if (!File.Exists(kvp.Value))
				{
					errors.Add(string.Format(Messages.ErrorFilePathFromDictionaryNotExist, kvp.Value, Column.Name));
					// Stops at the first missing path, so at most one such error is added per
					// column.
					break;
				}
			}
		}

		private List<string> GetListOfFileValuesForPaths(List<string> paths)
		{
			var returnValues = new List<string>();
			for (var i = 0; i < paths.Count; i++)
			{
				var newValue = EMPTY_BINARY_VALUE;
				try
				{
					// With reuse on, the path goes to the storage with no File.Exists pre-check.
					// Any exception from the storage or from the read falls back to
					// EMPTY_BINARY_VALUE.
					if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
					{
						newValue = GlobalReuseFileStorage.SaveFileFromPath(ParentVM, paths[i], i);
					}
					else if (File.Exists(paths[i]))
					{
						newValue = GetFileFromPathInHex(paths[i]);
					}
				}
				catch (Exception)
				{
					// ignore, use default EMPTY_BINARY_VALUE value set at the beginning
				}
				returnValues.Add(newValue);
			}
			return returnValues;
		}

		private string GetFileFromPathInHex(string path)
		{
			// Reads the whole file into memory and hex-encodes it with the shared helper.
			return CommonHelper.ByteArrayToHexViaLookup32(File.ReadAllBytes(path));
		}
		#endregion
		#endregion
	}
}
