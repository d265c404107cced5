/*
 * Keeps an in-memory list of COM class factories: each ComObjectFactory adds itself when
 * constructed, and ComServer walks the list to register and dispose them.
 */
using System.Collections.Generic;

namespace Syromex.AppFramework.COM
{
    class ComClassManager
    {
        public void AddObjectFactory(ComObjectFactory factory)
        {
            factoryList.Add(factory);
        }

        public void RemoveObjectFactory(ComObjectFactory factory)
        {
            factoryList.Remove(factory);
        }

        List<ComObjectFactory> factoryList = new List<ComObjectFactory>();

        public List<ComObjectFactory> FactoryList
        {
            get { return factoryList; }
        }
    }
}
