/*
 * Shows footer messages in an observable collection and drives automatic hiding with a one-second
 * DispatcherTimer. ShowMessage adds an entity to Messages on the dispatcher and starts a counter
 * at 0 in _messageDuration. Each tick, IncreaseCountersAndGetOverdueMessages rebuilds the counter
 * dictionary and passes the overdue entries to RemoveMessages. The HideMessages overloads take the
 * same removal path. The timer is started by ShowMessage and stopped in RemoveMessages once no
 * tracked message has a positive DurationInSeconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataGenerator.Entities.Other;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class FooterMessageManager : BaseNotifyObject
    {
        /// <summary>
        /// A message with autoHide is removed on the tick where its counter first exceeds 12. That
        /// is the 13th tick after it is shown, about 13 seconds.
        /// </summary>
        private const int MESSAGE_DURATION = 12;

        private DispatcherTimer _footerTimer;
        /// <summary>
        /// Maps each shown message to the number of ticks it has been visible. Messages without a
        /// duration stay here until they are hidden explicitly.
        /// </summary>
        private Dictionary<FooterMessageEntity, int> _messageDuration = new Dictionary<FooterMessageEntity, int>();

        public ObservableCollectionExtended<FooterMessageEntity> Messages { get; set; } = new ObservableCollectionExtended<FooterMessageEntity>();

        public FooterMessageManager()
        {
            _footerTimer = new DispatcherTimer();
            _footerTimer.Interval = new TimeSpan(0, 0, 1);
            _footerTimer.Tick += FooterTimer_Tick;
        }

        /// <summary>
        /// A message shown with autoHide false keeps DurationInSeconds null, so it is never timed
        /// out and remains until HideMessages is called.
        /// </summary>
        public void ShowMessage(string message, FooterInfoType type, bool autoHide, bool canUserCancel = false, string details = null)
        {
            var messageEntity = new FooterMessageEntity
            {
                Message = message,
                InfoType = type,
                CanUserCancel = canUserCancel,
                Details = details
            };

            if (autoHide)
            {
                messageEntity.DurationInSeconds = MESSAGE_DURATION;
            }

            // Messages is changed through Application.Current.Dispatcher at background priority,
            // so the entry appears later than this call returns. _messageDuration is updated right
            // away.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Messages.Add(messageEntity);
            }));

            _messageDuration.Add(messageEntity, 0);

            // The timer also starts for a message without a duration. It is stopped again by the
            // next RemoveMessages call if no timed message is tracked.
            if (!_footerTimer.IsEnabled)
            {
                _footerTimer.Start();
            }
        }

        /// <summary>
        /// Sets the tooltip on every tracked message whose text matches exactly. Messages already
        /// dropped from _messageDuration are not found, even if they are still shown.
        /// </summary>
        public void SetTooltip(string message, string tooltip)
        {

            foreach (var messageEntity in _messageDuration.Keys.Where(x => x.Message == message).ToList())
            {
                messageEntity.Tooltip = tooltip;
            }
        }

        public void HideMessages(FooterMessageEntity message)
        {
            var toRemove = new List<FooterMessageEntity> { message };
            RemoveMessages(toRemove);
        }

        /// <summary>
        /// Hides all tracked messages with this exact text. If none match, the list is empty and
        /// only the timer stop check runs.
        /// </summary>
        public void HideMessages(string message)
        {
            var toRemove = _messageDuration.Keys.Where(x => x.Message == message).ToList();
            RemoveMessages(toRemove);
        }

        private void FooterTimer_Tick(object sender, EventArgs e)
        {
            var toRemove = IncreaseCountersAndGetOverdueMessages();
            RemoveMessages(toRemove);
        }

        /// <summary>
        /// Adds one to each counter and builds a new dictionary holding only the messages still
        /// within their duration. For a null DurationInSeconds the lifted comparison is false, so
        /// those messages always carry over.
        /// </summary>
        private List<FooterMessageEntity> IncreaseCountersAndGetOverdueMessages()
        {
            var notRemoved = new Dictionary<FooterMessageEntity, int>();
            var toRemove = new List<FooterMessageEntity>();

            foreach (var messageEntity in _messageDuration)
            {
                var numberOfSecondsVisible = messageEntity.Value + 1;

                if (numberOfSecondsVisible > messageEntity.Key.DurationInSeconds)
                {
                    toRemove.Add(messageEntity.Key);
                }
                else
                {
                    notRemoved.Add(messageEntity.Key, numberOfSecondsVisible);
                }
            }

            // Replacing the dictionary removes overdue entries before RemoveMessages runs, so the
            // queued Remove on _messageDuration finds nothing for them.
            _messageDuration = notRemoved;

            return toRemove;
        }

        /// <summary>
        /// The actual removal is queued on the dispatcher. For HideMessages calls, the entries are
        /// therefore still in _messageDuration when the stop check below runs.
        /// </summary>
        private void RemoveMessages(List<FooterMessageEntity> toRemove)
        {
            if (toRemove.Count > 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    foreach (var message in toRemove)
                    {
                        Messages.Remove(message);
                        _messageDuration.Remove(message);
                    }
                }));
            }

            // A null DurationInSeconds is not greater than 0, so the timer stops once only untimed
            // messages, or none at all, remain.
            if (_messageDuration.Count(m => m.Key.DurationInSeconds > 0) == 0)
            {
                _footerTimer.Stop();
            }
        }
    }
}
