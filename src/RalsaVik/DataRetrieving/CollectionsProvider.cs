using System;
using System.Collections.Generic;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Provider that contains all the collections.
    /// This allows to cache the tutorial in the parlor.
    /// </summary>
    public class CollectionsProvider
    {
        /// <summary>
        /// Keys under which LoadCollection stores the two tutorial collections.
        /// </summary>
        public const string TUTORIAL_KEY_GAZE = "tutorial";
        public const string TUTORIAL_KEY_CONT = "cont_tutorial";

        public CardsCollection selectedCollection;

        static CollectionsProvider _instance;
        /// <summary>
        /// Created lazily on first access; not thread-safe, which holds as long as it is used on
        /// Unity's main thread.
        /// </summary>
        public static CollectionsProvider Instance
        {
            get { if (_instance == null) _instance = new CollectionsProvider();
                return _instance; }
        }

        Dictionary<String, CardsCollection> collections = new Dictionary<string, CardsCollection>();

        /// <summary>
        /// The constructor is public, so another instance has its own separate dictionary.
        /// </summary>
        public CollectionsProvider() { }

        /// <summary>
        /// Gets or sets a collection whose name matches keys.
        /// </summary>
        /// <param name="name">Short SKU name with underscores.</param>
        /// <returns></returns>
        public CardsCollection this [string name]
        {
            get { return collections.ContainsKey(name) ? collections[name] : null; }
            set { if (collections.ContainsKey(name)) collections[name] = value; // override previous one
                 else collections.Add(name, value); }                           // first instanciation
        }

        /// <summary>
        /// Discards the loaded collections.
        /// </summary>
        public void Clear() 
        {
            // release previous collections
            foreach (KeyValuePair<string, CardsCollection> col in collections)
                col.Value.UnloadAll();

            // Collections are unloaded before the dictionary is emptied, so their images are
            // freed.
            collections.Clear();
        }
    }
}
