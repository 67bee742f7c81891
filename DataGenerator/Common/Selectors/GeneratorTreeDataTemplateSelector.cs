/*
 * Picks the tree-view data template for each explorer node by the node's exact runtime type. The
 * static constructor fills a type-to-resource-key table once, and SelectTemplate uses the key to
 * search the container's resources with TryFindResource. The base selector's result is returned
 * when the container is not a FrameworkElement, the item is null, the type has no entry, or the
 * key does not resolve to a DataTemplate.
 */
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DataGenerator.Common.Selectors
{
    public class GeneratorTreeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Shared by every instance and filled only in the static constructor. Lookups use exact
        /// types, so a subclass of a mapped type finds no entry.
        /// </summary>
        private static Dictionary<Type, object> typeToKey;

        static GeneratorTreeDataTemplateSelector()
        {
            typeToKey = new Dictionary<Type, object>();
            typeToKey[typeof(TableWpfEntity)] = "TreeViewTableDataTemplate";
            typeToKey[typeof(ViewWpfEntity)] = "TreeViewViewDataTemplate";
            typeToKey[typeof(ViewTableWpfEntity)] = "TreeViewTableFromViewDataTemplate";
            typeToKey[typeof(ColumnWpfEntity)] = "TreeViewColumnDataTemplate";
            typeToKey[typeof(ViewColumnWpfEntity)] = "TreeViewColumnFromViewDataTemplate";
            typeToKey[typeof(CustomGeneratorsListWpfEntity)] = "TreeViewCustomGeneratorsDataTemplate";
            typeToKey[typeof(CustomGeneratorInfoWpfEntity)] = "TreeViewCustomGeneratorDataTemplate";
            typeToKey[typeof(TriggersListWpfEntity)] = "TreeViewTriggersDataTemplate";
            typeToKey[typeof(TriggerWpfEntity)] = "TreeViewTriggerDataTemplate";
            typeToKey[typeof(GlobalWpfEntity)] = "TreeViewGlobalDataTemplate";
            typeToKey[typeof(SchemaWpfEntity)] = "TreeViewSchemaDataTemplate";
            typeToKey[typeof(ListOfTablesWpfEntity)] = "TreeViewGroupTablesDataTemplate";
            typeToKey[typeof(ListOfViewsWpfEntity)] = "TreeViewGroupViewsDataTemplate";
            typeToKey[typeof(ProfilingResultWpfEntity)] = "TreeViewProfilingResultsDataTemplate";
            typeToKey[typeof(ProfilingGrouppedQueryWpfEntity)] = "TreeViewProfilingGrouppedQueryDataTemplate";
            typeToKey[typeof(ProfilingTableWpfEntity)] = "TreeViewProfilingTableDataTemplate";
            typeToKey[typeof(ProfilingColumnWpfEntity)] = "TreeViewProfilingColumnDataTemplate";
            typeToKey[typeof(TableActionNodeWpfEntity)] = "TreeViewTableActionsDataTemplate";
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement && item != null)
            {
                // GetType returns the runtime type. A derived node type therefore needs its own
                // entry in the table.
                Type type = item.GetType();

                if (typeToKey.TryGetValue(type, out object dataTemplateKey))
                {
                    // TryFindResource returns null instead of throwing when the key is not found.
                    // The "as" cast also gives null if the resource is not a DataTemplate, and
                    // both cases fall through to the base selector.
                    DataTemplate template = (container as FrameworkElement).TryFindResource(dataTemplateKey) as DataTemplate;

                    if (template != null)
                    {
                        return template;
                    }
                }
            }
            return base.SelectTemplate(item, container);
        }

    }
}
