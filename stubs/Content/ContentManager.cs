// Stand-in for XNA 3.1: ContentManager, a real loader. An asset is the UTF-8 text file <RootDirectory>/<asset>.txt
// (RootDirectory relative to the program's folder), read by ContentReader; each asset is loaded once until Unload().
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "")
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            // the game loads from several threads at once (the scene's loader, its UI and stage threads, AI data)
            lock (loadedAssets)
            {
                object asset;
                if (!loadedAssets.TryGetValue(assetName, out asset))
                {
                    string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName.Replace('\\', '/') + ".txt");
                    if (!File.Exists(path))
                    {
                        throw new ContentLoadException("Asset " + assetName + " not found: " + path);
                    }
                    asset = new ContentReader(this, assetName, File.ReadAllText(path)).ReadObject<T>();
                    loadedAssets.Add(assetName, asset);
                }
                return (T)asset;
            }
        }

        public virtual void Unload()
        {
            foreach (object asset in loadedAssets.Values)
            {
                IDisposable disposable = asset as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            loadedAssets.Clear();
        }

        public void Dispose()
        {
            Unload();
        }
    }

    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message)
        {
        }
    }
}
