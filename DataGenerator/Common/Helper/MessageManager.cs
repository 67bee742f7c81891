/*
 * Collects messages, each tagged with a type and the object it concerns, and presents them as
 * message boxes or text. Callers add messages with Add and check HasErrors. They then either show
 * errors with ShowErrors, fetch them with GetFormattedErrors, or ask the user whether to continue
 * past warnings with ShowConfirmationForWarnings. Formatting sorts messages under dashed headings
 * derived from the kind of object each concerns, such as general, settings, a view, a table or a
 * custom generator.
 */
using DataGenerator.Entities;
using SharedComponents.Common.Enums;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Flyouts;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.Common.Helper
{
    public class MessageManager
    {
        /// <summary>
        /// True as soon as any collected message is an error; warnings do not count.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return Messages.Any(x => x.Type == MessageType.Error);
            }
        }

        /// <summary>
        /// Nothing in this class removes entries, so messages accumulate for the lifetime of the
        /// instance unless a caller replaces or clears the list.
        /// </summary>
        public List<MessageEntity> Messages { get; set; } = new List<MessageEntity>();

        /// <summary>
        /// Shows a Yes/No box and returns true only for Yes (or OK); any other way of closing it
        /// returns false.
        /// </summary>
        public static bool ShowConfirmation(string message, string title)
        {
            var result = MessageBox.Show(message, title, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The return value tells the caller whether errors were shown, so it can stop on true;
        /// warnings are ignored here.
        /// </summary>
        public bool ShowErrors()
        {
            var messages = Messages.Where(x => x.Type == MessageType.Error).ToList();
            if (messages.Count == 0)
            {
                return false;
            }

            MessageBox.Show(GetFormattedMessage(messages));
            return true;
        }

        /// <summary>
        /// The message is a composite format string filled from the parameters, so literal braces
        /// in it must be doubled or string.Format throws.
        /// </summary>
        public void Add(object objectWithError, string message, MessageType type, params object[] parameters)
        {
            MessageEntity msg = new MessageEntity();
            msg.Message = string.Format(message, parameters);
            msg.ObjectWithError = objectWithError;
            msg.Type = type;
            Messages.Add(msg);
        }

        /// <summary>
        /// With no warnings it returns true without asking; otherwise the user's Yes/No answer
        /// decides.
        /// </summary>
        public bool ShowConfirmationForWarnings()
        {
            var messages = Messages.Where(x => x.Type == MessageType.Warning).ToList();
            if (messages.Count == 0)
            {
                return true;
            }

            return ShowConfirmation(GetFormattedMessage(messages), Resources.Messages.Messages.QuestionThereAreWarningsContinue);
        }

        /// <summary>
        /// Same text that ShowErrors displays, returned instead; an empty string means there were
        /// no errors.
        /// </summary>
        public string GetFormattedErrors()
        {
            var messages = Messages.Where(x => x.Type == MessageType.Error).ToList();
            if (messages.Count == 0)
            {
                return string.Empty;
            }

            return GetFormattedMessage(messages);
        }

        /// <summary>
        /// Each group prints its name between two runs of thirteen dashes, then one "- " line per
        /// message in the order the messages were added.
        /// </summary>
        private string GetFormattedMessage(List<MessageEntity> messages)
        {
            var groupedMessages = GroupMessages(messages);

            StringBuilder sb = new StringBuilder();

            foreach (var group in groupedMessages)
            {
                sb.AppendLine($"-------------{group.Key}-------------");

                foreach (var message in group.Value)
                {
                    sb.AppendLine($"- {message.Message}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The type tests run in order and the first match wins. Columns, column detail view models
        /// and column generator view models all map to their table's heading. Their messages
        /// therefore merge into a single group per table.
        /// </summary>
        private Dictionary<string, List<MessageEntity>> GroupMessages(List<MessageEntity> messages)
        {
            Dictionary<string, List<MessageEntity>> groups = new Dictionary<string, List<MessageEntity>>();

            foreach (var message in messages)
            {
                string groupName = string.Empty;

                if (message.ObjectWithError is InsertViewModel)
                {
                    groupName = Resources.Languages.Languages.errorGroupGeneral;
                }
                else if (message.ObjectWithError is SettingsViewModel)
                {
                    groupName = Resources.Languages.Languages.errorGroupSettings;
                }
                else if (message.ObjectWithError is ViewWpfEntity view)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupView} - {view.FullName}";
                }
                else if (message.ObjectWithError is TableWpfEntity table)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {table.FullName}";
                }
                else if (message.ObjectWithError is ColumnWpfEntity column)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {column.Table.FullName}";
                }
                else if (message.ObjectWithError is ColumnDetailViewModel columnDetailVm)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {columnDetailVm.Column.Table.FullName}";
                }
                else if (message.ObjectWithError is BaseColumnGeneratorViewModel columnGeneratorVm)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {columnGeneratorVm.Column.Table.FullName}";
                }
                else if (message.ObjectWithError is ICustomGenerator customGenerator)
                {
                    // A custom generator with no outputs gets an empty table name, leaving nothing
                    // between the heading's two separators.
                    string tableFullName = customGenerator.Outputs.FirstOrDefault()?.Table.FullName ?? string.Empty;
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {tableFullName} - {customGenerator.GeneratorName}";
                }
                else if (message.ObjectWithError is CustomGeneratorInfoWpfEntity customGeneratorWpfEntity)
                {
                    groupName = $"{Resources.Languages.Languages.errorGroupTable} - {customGeneratorWpfEntity.Table.FullName} = {customGeneratorWpfEntity.Name}";
                }
                else
                {
                    // Any other object, null included, fails every pattern above and falls into
                    // the general errors group.
                    groupName = Resources.Languages.Languages.errorGroupErrors ?? "";
                }

                // Messages whose computed heading is equal share one list, whichever object they
                // came from.
                if (groups.ContainsKey(groupName))
                {
                    groups[groupName].Add(message);
                }
                else
                {
                    groups.Add(groupName, new List<MessageEntity>() { message });
                }
            }

            return groups;
        }
    }
}
