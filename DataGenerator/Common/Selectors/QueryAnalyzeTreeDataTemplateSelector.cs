/*
 * Maps query-analysis tree nodes to data templates by exact runtime type. TableReference and
 * ColumnReference are mapped to resource keys looked up on the container. Any other type, a null
 * item, a non-FrameworkElement container or a missing resource falls back to the base selector.
 */
using SharedComponents.DataContainers.SqlContainers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DataGenerator.Common.Selectors
{
    public class QueryAnalyzeTreeDataTemplateSelector : DataTemplateSelector
    {
        private static Dictionary<Type, object> typeToKey;

        static QueryAnalyzeTreeDataTemplateSelector()
        {
            typeToKey = new Dictionary<Type, object>();
            typeToKey[typeof(TableReference)] = "QueryAnalyzeTreeViewTableDataTemplate";
            typeToKey[typeof(ColumnReference)] = "QueryAnalyzeTreeViewColumnDataTemplate";
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement && item != null)
            {
                Type type = item.GetType();

                if (typeToKey.TryGetValue(type, out object dataTemplateKey))
                {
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
