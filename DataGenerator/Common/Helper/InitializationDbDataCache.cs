/*
 * Loads character sets and regular expressions through their data-access objects on the first
 * request and keeps each result in a static field. Each call after that is served from the cache,
 * and the caller gets a new list of new item objects whose properties are copied from the cached
 * ones. Callers can therefore edit the returned items without changing what later callers receive.
 * CleanCache drops both lists, so the next request goes back to the data layer.
 */
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using System.Collections.Generic;

namespace DataGenerator.Common.Helper
{
    public static class InitializationDbDataCache
    {
        static CharacterSetDal _characterSetDal = new CharacterSetDal();
        static RegularExpressionDal _regExpDal = new RegularExpressionDal();

        /// <summary>
        /// Null means "not loaded yet". An empty list returned by GetAll is a loaded value, and it
        /// stays cached until CleanCache runs.
        /// </summary>
        static List<CharacterSet> _cachedCharacterSets;
        static List<RegularExpression> _cachedRegExps;

        public static void CleanCache()
        {
            // Clearing both fields at once means the next GetAllCharacterSets or GetAllRegExps
            // call queries the data layer again.
            _cachedCharacterSets = null;
            _cachedRegExps = null;
        }

        public static List<CharacterSet> GetAllCharacterSets()
        {
            if (_cachedCharacterSets == null)
            {
                _cachedCharacterSets = _characterSetDal.GetAll();
            }

            // The cached list itself is never handed out. Only a copy made by the overload below
            // leaves this class.
            return CreateCopy(_cachedCharacterSets);
        }

        public static List<RegularExpression> GetAllRegExps()
        {
            if (_cachedRegExps == null)
            {
                _cachedRegExps = _regExpDal.GetAll();
            }

            return CreateCopy(_cachedRegExps);
        }

        /// <summary>
        /// Copies field by field into new objects. A property added to RegularExpression must also
        /// be added here, or the copies will carry its default value.
        /// </summary>
        private static List<RegularExpression> CreateCopy(List<RegularExpression> list)
        {
            List<RegularExpression> copy = new List<RegularExpression>();

            foreach (var item in list)
            {
                RegularExpression newItem = new RegularExpression();
                newItem.Definition = item.Definition;
                newItem.Description = item.Description;
                newItem.Id = item.Id;
                newItem.Name = item.Name;

                copy.Add(newItem);
            }

            return copy;
        }

        /// <summary>
        /// Same copy pattern as the overload above, with AllowedCharacters in place of Definition.
        /// New CharacterSet properties have to be copied here as well.
        /// </summary>
        private static List<CharacterSet> CreateCopy(List<CharacterSet> list)
        {
            List<CharacterSet> copy = new List<CharacterSet>();

            foreach (var item in list)
            {
                CharacterSet newItem = new CharacterSet();
                newItem.AllowedCharacters = item.AllowedCharacters;
                newItem.Description = item.Description;
                newItem.Id = item.Id;
                newItem.Name = item.Name;

                copy.Add(newItem);
            }

            return copy;
        }
    }
}
