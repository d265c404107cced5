/*
 * Holds the production passed at construction and a ToolModuleCollection created with this manager
 * as its owner; both stay fixed for the manager's lifetime and are exposed read-only.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Modules
{
    internal class ToolBoxManager
    {
        private IProduction production;
        private ToolModuleCollection modules;

        public ToolBoxManager(IProduction production)
        {
            this.production = production;
            this.modules = new ToolModuleCollection(this);
        }

        public IProduction Production
        {
            get { return production; }
        }

        public ToolModuleCollection Modules
        {
            get { return modules; }
        }
    }
}
