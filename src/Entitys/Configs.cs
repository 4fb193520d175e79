/*
 * Looks up config entries by key. The indexer gets or sets the Value of the single AppConfig with
 * that key, and throws if none or several match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AViewer.Entitys
{
    class Configs
    {
        private List<AppConfig> entities;
        public List<AppConfig> Items { get { return this.entities; } }
        public object this[string key] 
        { get => entities.Single(c => c.Key == key).Value; 
            set => entities.Single(c => c.Key == key).Value = value; }

        public Configs(List<AppConfig> entities)
        {
            this.entities = entities;
        }


    }
}
