using SharedComponents.WpfEntities;
using SharedComponents.ScriptGenerators;
using SharedComponents.DataContainers;
using SharedComponents.UiModels;
using System.Windows;

namespace DataGenerator.Processes
{
    class DeleteScriptGenerationProcess
    { }
}
