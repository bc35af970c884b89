/*
 * Owns a built resource hierarchy, exposing its Map and Root manager, and tears it down on
 * Dispose. Root is detached from its parent before being disposed, then the optional callback
 * runs.
 */
using System;
using System.Collections.Generic;

using Monosyne.Content;


namespace SYDENOR.Common.Resources
{
    public class ResourceHierarchyHolder : IDisposable
    {
        private readonly Action _onDispose;

        public readonly Dictionary<string, IHierarchicContentManager> Map;
        public readonly IHierarchicContentManager Root;

        public ResourceHierarchyHolder(Dictionary<string, IHierarchicContentManager> map, IHierarchicContentManager root, Action onDispose)
        {
            _onDispose = onDispose;

            Map = map;
            Root = root;
        }

        public void Dispose()
        {
            // Detaching first keeps the parent from still pointing at a disposed root.
            Root.Parent = null;
            Root.Dispose();

            if(_onDispose != null)
                _onDispose();
        }
    }
}
