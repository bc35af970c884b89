/*
 * Contract that hands out content managers by path and reports a coordinate-system height.
 */
using System;
using Monosyne.Content;

namespace SYDENOR.Common.Resources
{
    public interface IResourceManager : IDisposable
    {
        IHierarchicContentManager GetContentManager(string path);
        int CoordinateSystemHeight { get; }
    }
}
