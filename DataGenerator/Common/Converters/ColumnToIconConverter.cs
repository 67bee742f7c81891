/*
 * Picks an icon resource for a column entity from the application resources. A primary key takes
 * precedence over a foreign key, and any other column gets the plain column icon.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SharedComponents.WpfEntities;

namespace DataGenerator.Common.Converters
{
    public class ColumnToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entity = value as ColumnWpfEntity;
            if (entity.IsPrimaryKey)
            {
                // TryFindResource returns null instead of throwing when the key is missing, so a
                // missing icon simply shows nothing.
                return Application.Current.TryFindResource("PrimaryKeyIcon");
            }
            if (entity.IsForeignKey)
            {
                return Application.Current.TryFindResource("ForeignKeyIcon");
            }

            return Application.Current.TryFindResource("ColumnIcon");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
