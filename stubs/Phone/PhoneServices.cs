// Stand-in for the phone platform (the host), which doesn't run here: the services the phone
// registers with DependencyService — its system resources, the store behind
// Application.Properties (kept in memory for the process) and the app's ILocale.
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ProjectHours.Phone
{
    /// <summary>The phone's system styles: none.</summary>
    public sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Platform.OnApplicationCreating();
            return new ResourceDictionary();
        }
    }

    /// <summary>Application.Properties as the phone keeps them between launches; here, for the process.</summary>
    public sealed class PhonePropertiesStore : IDeserializer
    {
        private readonly object gate = new object();
        private Dictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (gate) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (gate) saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }

        /// <summary>What was saved last (a copy).</summary>
        public IDictionary<string, object> Saved
        {
            get { lock (gate) return new Dictionary<string, object>(saved); }
        }

        /// <summary>Forgets what was saved, as a fresh install would.</summary>
        public void Clear()
        {
            lock (gate) saved = new Dictionary<string, object>();
        }
    }

    /// <summary>The phone's locale: the machine's culture, en-US when it has none.</summary>
    public sealed class PhoneLocale : ILocale
    {
        public string GetCurrent()
        {
            var name = CultureInfo.CurrentCulture.Name;
            return string.IsNullOrEmpty(name) ? "en-US" : name;
        }

        // The phone sets the app's culture to its own; here the machine's culture already is it.
        public void SetLocale() { }

        // No platform string table here: the key is the text.
        public string GetLocalizedString(string key) => key;
    }
}
