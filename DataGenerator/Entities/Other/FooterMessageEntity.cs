/*
 * Represents one footer message with its text, type, tooltip, details, and flags for cancelling
 * and showing details. FooterMessageManager uses DurationInSeconds to decide when to hide it.
 */
using System.Diagnostics;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities.Other
{
    [DebuggerDisplay("{InfoType}|{Message}")]
    public class FooterMessageEntity : BaseNotifyObject
    {
        /// <summary>
        /// A null value means FooterMessageManager never times the message out. It is a plain
        /// auto-property and does not call OnPropertyChanged.
        /// </summary>
        public int? DurationInSeconds { get; set; }

        private string _Message;
        public string Message { get => _Message; set { _Message = value; OnPropertyChanged("Message"); } }

        private bool _CanUserCancel;
        public bool CanUserCancel { get => _CanUserCancel; set { _CanUserCancel = value; OnPropertyChanged("CanUserCancel"); } }

        /// <summary>
        /// Filled after creation by FooterMessageManager.SetTooltip for messages with matching
        /// text.
        /// </summary>
        private string _Tooltip;
        public string Tooltip { get => _Tooltip; set { _Tooltip = value; OnPropertyChanged("Tooltip"); } }

        private FooterInfoType _InfoType;
        public FooterInfoType InfoType { get => _InfoType; set { _InfoType = value; OnPropertyChanged("InfoType"); } }

        /// <summary>
        /// Set from the details argument of ShowMessage. ShowDetails is a separate flag kept
        /// alongside it.
        /// </summary>
        private string _Details;
        public string Details { get => _Details; set { _Details = value; OnPropertyChanged("Details"); } }

        private bool _ShowDetails;
        public bool ShowDetails { get => _ShowDetails; set { _ShowDetails = value; OnPropertyChanged("ShowDetails"); } }
    }
}
