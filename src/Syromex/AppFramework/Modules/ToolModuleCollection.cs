/*
 * Holds the tool modules parsed from XML text, each built with the shared owner and loaded from
 * one child node of the root. Find and GetDict both match ids ignoring case.
 */
using System;
using System.Collections.Generic;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Modules
{
    /// <summary>
    /// The tool modules of one product, loaded from the module_info XML of a version: each child
    /// element of the root is one module.
    /// </summary>
    internal class ToolModuleCollection : List<ToolModule>
    {
        private ToolBoxManager owner;

        public ToolModuleCollection(ToolBoxManager owner)
        {
            this.owner = owner;
        }

        public ToolBoxManager Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Ids are matched ignoring case; null when none matches.
        /// </summary>
        public ToolModule Find(string id)
        {
            foreach (ToolModule module in this)
            {
                if (string.Equals(module.Id, id, StringComparison.OrdinalIgnoreCase))
                    return module;
            }
            return null;
        }

        public Dictionary<string, IToolModule> GetDict()
        {
            Dictionary<string, IToolModule> dict = new Dictionary<string, IToolModule>(StringComparer.OrdinalIgnoreCase);
            foreach (ToolModule module in this)
            {
                // Modules with a null or empty id are skipped; for a duplicate id the later module
                // wins here, while Find returns the earlier one.
                if (!string.IsNullOrEmpty(module.Id))
                    dict[module.Id] = module;
            }
            return dict;
        }

        public void LoadFromXmlText(string text)
        {
            // Clearing first means empty text leaves no modules and old modules never mix with
            // newly loaded ones.
            Clear();
            if (string.IsNullOrEmpty(text))
                return;

            try
            {
                XmlProductStore root = XmlProductStore.FromText(text);
                foreach (IProductionStoreNode node in root.Childrens)
                {
                    ToolModule module = new ToolModule(owner);
                    module.Load(node);
                    Add(module);
                }
            }
            catch (System.Xml.XmlException eX)
            {
                // Malformed XML is only logged; modules added before the exception stay in the
                // collection.
                Loger.Write(eX);
            }
        }
    }
}
