/*
 * Holds the built-in custom generators and creates new, initialized instances of a given type. The
 * static constructor runs once: it builds one instance of each built-in generator and indexes
 * their types by full type name. CreateAndInitializeCustomGenerator builds a fresh instance of the
 * given type. It then initializes that instance with a table and the data generator information
 * from the main window's insert view model.
 */
using DataGenerator.ViewModel.CustomGenerators;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.Helpers
{
    public static class CustomGeneratorsLoader
    {
        public static List<ICustomGenerator> CustomGenerators { get; private set; }
        public static Dictionary<string, Type> CustomGeneratorsTypes { get; private set; }

        static CustomGeneratorsLoader()
        {
            List<ICustomGenerator> builtInCg = GetBuiltInCustomGenerators();
            CustomGeneratorsTypes = new Dictionary<string, Type>();
            foreach (ICustomGenerator cg in builtInCg)
            {
                Type type = cg.GetType();
                // Dictionary.Add throws on a repeated full name, and that would make the static
                // constructor fail.
                CustomGeneratorsTypes.Add(type.FullName, type);
            }
            CustomGenerators = builtInCg;
        }

        private static List<ICustomGenerator> GetBuiltInCustomGenerators()
        {
            return new List<ICustomGenerator>()
            {
                new DateRangeCustomGeneratorViewModel(),
                new NumericRangeCustomGeneratorViewModel()
            };
        }


        public static ICustomGenerator CreateAndInitializeCustomGenerator(Type typfOfCg, TableWpfEntity table)
        {
            ICustomGenerator cg = null;
            try
            {
                // Needs a parameterless constructor. Any exception from creation or initialization
                // reaches the caller unchanged.
                cg = Activator.CreateInstance(typfOfCg) as ICustomGenerator;
                SharedComponents.WpfEntities.DataGeneratorWpfEntity dataGenInfo = ViewModel.StartUp.MainWindowViewModel.Instance.InsertVM.GetDataGeneratorInfo();
                cg.InitializeGenerator(table, dataGenInfo);
            }
            catch (Exception)
            {
                throw;
            }

            return cg;
        }
    }

}
