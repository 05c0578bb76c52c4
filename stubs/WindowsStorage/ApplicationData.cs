// Stand-in for the WinRT Windows.Storage settings container (ApplicationData.Current.LocalSettings),
// which is not served for .NET Framework 4.8. It keeps the values the callers set in memory,
// with named child containers, as the packaged app's local settings do for a process.
using System.Collections.Generic;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing,
    }

    public sealed class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers => _containers;

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            if (!_containers.TryGetValue(name, out var container))
            {
                if (disposition == ApplicationDataCreateDisposition.Existing)
                {
                    return null;
                }
                container = new ApplicationDataContainer();
                _containers[name] = container;
            }
            return container;
        }

        public void DeleteContainer(string name)
        {
            _containers.Remove(name);
        }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }
}
