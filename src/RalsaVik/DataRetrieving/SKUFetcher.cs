/*
 * Defines the SKU record and loads the SKU list once per SKUFetcher instance, trying the download,
 * then the cache, and keeping the parsed list for later calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RalsaVik.DataRetrieving;

namespace RalsaVik.DataRetrieving
{
	[System.Serializable]
	public class SKU
	{
		public string
			sku,
			name,
			desc,
			filename;
	}
}

public class SKUFetcher
{
	List<SKU> skus;

	public SKUFetcher ()
	{
	}

	public void LoadSKUs (Action<List<SKU>> OnComplete)
	{
		// Later calls return the stored list without fetching again.
		if (skus != null) {
			if (OnComplete != null)
				OnComplete (skus);
			return;
		}

		JSONFetcher jsonProvider = new JSONFetcher ("SKUlist");
		
		Action<string> jsonRetrieved = (text) => {
			// cache the json
			jsonProvider.TrySaveInCache (text);
			
			// load json into SKUs
			text = "{ \"Items\" : " + text + " } ";
			// The raw JSON is an array, so it is wrapped in an Items object before parsing.
			skus = new List<SKU> (JsonHelper.FromJson<SKU> (text));
			
			if (OnComplete != null)
				OnComplete (skus);
		};

		jsonProvider.DownloadJSON (jsonRetrieved, () => {
			jsonProvider.RetrieveJSONFromCache (jsonRetrieved, 
				() => {
					// Download and cache both failed, so OnComplete receives null.
					if (OnComplete != null)
						OnComplete (null);
				}
			);
		});
	}
}
