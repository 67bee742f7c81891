/*
 * Declares an empty class with no members or behavior.
 */
using SharedComponents.WpfEntities;
using SharedComponents.DataContainers;
using System.Windows;

namespace DataGenerator.Processes
{
    class DeleteScriptGenerationProcess
    { }
}
