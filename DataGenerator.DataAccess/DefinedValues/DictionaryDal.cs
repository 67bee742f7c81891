/*
 * Queries dictionaries for display. It checks whether a group name is in use, loads one dictionary
 * together with its values, and lists dictionaries filtered by data type, group and name. Results
 * are returned as DictionaryInfoWpfEntity objects that carry Count, Min and Max for binding.
 */
using System.Collections.Generic;
using System.Linq;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;
using static System.String;
using System;
using DataGenerator.DataAccess.Helpers;
using System.Collections.ObjectModel;
using SharedComponents.DataContainers.Common;

namespace DataGenerator.DataAccess.DefinedValues
{
    public class DictionaryDal : CrudNameDal<Dictionary>
    {
        public bool ExistsGroup(string group)
        {
            // A null or empty group returns false without touching the database.
            if (string.IsNullOrEmpty(group))
            {
                return false;
            }

            using (var ctx = new DbModel())
            {
                return ctx.Dictionaries.Any(x => x.Group == group);
            }
        }

        public DictionaryInfoWpfEntity GetInfoById(int id)
        {
            using (var context = new DbModel())
            {
                // Include loads the Values collection so that Count and the observable copy are
                // filled. An unknown id yields null.
                var dict = context.Dictionaries
                    .Include(x => x.Values)
                    .Where(x => x.Id == id)
                    .FirstOrDefault();

                if (dict == null)
                    return null;

                var res = new DictionaryInfoWpfEntity()
                {
                    Count = dict.Values.Count,
                    DataType = dict.DataType,
                    Description = dict.Description,
                    Group = dict.Group,
                    Id = dict.Id,
                    Max = dict.Max,
                    Min = dict.Min,
                    Name = dict.Name,
                    Values = new ObservableCollection<DictionaryValue>(dict.Values)
                };

                return res;
            }
        }

        public List<DictionaryInfoWpfEntity> GetAll(DictionaryFilters filters)
        {
            using (var ctx = new DbModel())
            {
                var table = ctx.Dictionaries.AsQueryable();

                // The null-conditional makes a null Types list behave like an empty one, and in
                // both cases no type filter is applied.
                if (filters.Types?.Count > 0)
                {
                    table = table.Where(x => filters.Types.Contains(x.DataType));
                }

                if (!string.IsNullOrEmpty(filters.Group))
                {
                    // Upper-casing both sides makes the substring match case-insensitive: "ab"
                    // matches the group "xAbY". The upper-cased text is written back into the
                    // caller's filters object.
                    filters.Group = filters.Group.ToUpper();
                    table = table.Where(x => x.Group.ToUpper().Contains(filters.Group));
                }

                if (!string.IsNullOrEmpty(filters.Name))
                {
                    filters.Name = filters.Name.ToUpper();
                    // Name filtering works like the group filter, and the filters combine with
                    // AND.
                    table = table.Where(x => x.Name.ToUpper().Contains(filters.Name));
                }

                var values = table.ToList();

                // The projection fills Count from the related values, but Values stays null, so
                // list entries carry no value objects.
                var retVal = table.Select(x => new DictionaryInfoWpfEntity()
                {
                    Count = x.Values.Count,
                    DataType = x.DataType,
                    Description = x.Description,
                    Group = x.Group,
                    Id = x.Id,
                    Max = x.Max,
                    Min = x.Min,
                    Name = x.Name
                }).ToList();

                return retVal;
            }
        }
    }
}
