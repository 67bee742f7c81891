/*
 * Tracks progress for one table. Setting either the total or the done count recomputes a
 * percentage and a label, which have private setters and change only through that path.
 */
using System;

namespace SharedComponents.WpfEntities {
	public class TableProgressWpfEntity : Base.BaseWpfEntity {

		private string _ProgressLabel;
		public string ProgressLabel {
			get { return _ProgressLabel; }
			private set {
				_ProgressLabel = value;
				OnPropertyChanged("ProgressLabel");
			}
		}

		private string _TableName;
		public string TableName {
			get { return _TableName; }
			set {
				_TableName = value;
				OnPropertyChanged("TableName");
			}
		}

		private int _NumberOfOperations;
		public int NumberOfOperations {
			get { return _NumberOfOperations; }
			set {
				_NumberOfOperations = value;
				// The label is rebuilt with the current done count and the new total.
				ModifyProgressLabel(NumberOfOperationsDone, value);
			}
		}

		private int _NumberOfOperationsDone;
		public int NumberOfOperationsDone {
			get { return _NumberOfOperationsDone; }
			set {
				_NumberOfOperationsDone = value;
				ModifyProgressLabel(value, NumberOfOperations);
			}
		}

		private decimal _Progress;

		public decimal Progress {
			get { return _Progress; }
			private set {
				_Progress = value;
				OnPropertyChanged("Progress");
			}
		}




		/// <summary>
		/// Decimal division keeps the fraction: 1 done of 3 gives 33.333…, rounded to 33.3, and the
		/// label "Progress: 1 / 3 (33.3%)". A total of zero reports 100 instead of dividing by
		/// zero.
		/// </summary>
		private void ModifyProgressLabel(int done, int all) {
			if(all != 0) {
				Progress = Math.Round((decimal)done / (decimal)all * 100, 1);
			} else {
				Progress = 100;
			}

			ProgressLabel = $"Progress: {done} / {all} ({Progress}%)";
		}

	}
}
