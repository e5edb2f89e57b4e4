/*
 * Builds a web path and a local cache file name for one JSON title, both keyed by version and
 * language, and fetches or stores its text through Fetcher and Cacher. Callers typically download
 * first, fall back to the cache, and save a successful download with TrySaveInCache.
 */
using UnityEngine;
using System.Text;

using System;

namespace RalsaVik.DataRetrieving
{
	public class JSONFetcher
	{
		private string title;
		private string language = "en";

		public static string JSON_VERSION = "10";

		public JSONFetcher (string title)
		{
			this.title = title;
		}

		/// <summary>
		/// Strips any ".json" from the title because the format adds it; title "SKUlist" ends the
		/// path in 10/en/SKUlist.json.
		/// </summary>
		private string JSON_WEB {
			get {
				return string.Format ("http://assets.example/api/{0}/{1}/{2}.json", 
				                       JSON_VERSION, language, title.Replace (".json", string.Empty));
			}
		}

		/// <summary>
		/// Keeps the title unchanged, so "SKUlist" becomes "10_en_SKUlist.json".
		/// </summary>
		private string JSON_LOCAL {
			get {
				return string.Format ("{0}_{1}_{2}.json", 
				                     JSON_VERSION, language, title);
			}
		}

		/// <summary>
		/// Without a connection, onFailure runs at once and no request is made.
		/// </summary>
		public void DownloadJSON (Action<string> onSuccess, Action onFailure)
		{
			if (Fetcher.CanConnect) {
				Fetcher.Fetch (JSON_WEB, (r) => {
					onSuccess (r.downloadHandler.text);
					r.Dispose ();
				}, 
					(r) => { onFailure (); }, 
					Fetcher.URIType.Web, Fetcher.ContentType.Generic
				);
			} else {
				onFailure ();	
			}
		}
		
		public void RetrieveJSONFromCache (Action<string> onSuccess, Action onFailure)
		{
			Fetcher.Fetch (JSON_LOCAL, (r) => {
				onSuccess (r.downloadHandler.text);
				r.Dispose ();
			}, 
				(r) => { onFailure (); }, 
				Fetcher.URIType.LocalCache, Fetcher.ContentType.Generic
			);
		}

		public void TrySaveInCache (string data)
		{
			Cacher.WriteInCache (JSON_LOCAL, Encoding.UTF8.GetBytes (data), true);
		}
	} // class
} // namespace
