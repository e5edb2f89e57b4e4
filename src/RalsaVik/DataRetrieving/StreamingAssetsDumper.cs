/*
 * Copies each file named in the streamingAssetsList text resource from streaming assets into the
 * cache, one file at a time. CloneStreamingAssets splits the list into names and starts
 * CloneRecursively, which skips blank or already cached names and fetches the rest with a WWW
 * request run as a coroutine on CoroutineRunner. Successes are written to the cache, and the next
 * index starts from the callback, so onComplete runs after the last name.
 */
using UnityEngine;
using System.Collections;

namespace RalsaVik.DataRetrieving
{
	public class StreamingAssetsDumper
	{
		public StreamingAssetsDumper ()
		{
		}

		private delegate void WWWDelegate (WWW www);

		#region variables

		static readonly string STREAMINGASSETS_LISTFILE_NAME = "streamingAssetsList";
		static readonly string STREAMINGASSETS_LISTFILE_PATH = Application.dataPath + "/Resources/" + STREAMINGASSETS_LISTFILE_NAME + ".txt";
		static readonly string STREAMINGASSETS_FOLDER = Application.dataPath + "/StreamingAssets/";

		#endregion

		public void CloneStreamingAssets (System.Action onComplete)
		{
			TextAsset listfile = Resources.Load<TextAsset> (STREAMINGASSETS_LISTFILE_NAME);

			// split listfile into files
			string[] filenames = listfile.text.Replace ("\r", string.Empty).Split ('\n');

			// Split returns at least one element, so a trailing newline yields an empty name that
			// CloneRecursively skips.
			if (filenames != null && filenames.Length > 0)
				CloneRecursively (filenames, 0, null, onComplete);
			else if (onComplete != null)
				onComplete ();
		}

		private void CloneRecursively (string[] filenames, int index, System.Action onProgressUpdate, System.Action onComplete)
		{
			if (index >= filenames.Length) {
				// done

				if (onComplete != null)
					onComplete ();
			} else {

				if (filenames [index].Length > 0 && !Cacher.IsCached (filenames [index])) {
					// requested file is not yet cached, so go get it
					Fetch (filenames [index], (r) => {
						// success
						Cacher.WriteInCache (filenames [index], r.bytes, true);
						if (onProgressUpdate != null)
							onProgressUpdate ();
						// Advancing only from inside the callback keeps requests sequential; a
						// failure is logged and the run continues.
						CloneRecursively (filenames, index + 1, onProgressUpdate, onComplete);
					}, (r) => {
						// failure
						HUD.LogError (filenames [index] + " not found in streaming assets", false);
						if (onProgressUpdate != null)
							onProgressUpdate ();
						CloneRecursively (filenames, index + 1, onProgressUpdate, onComplete);
					}); 
				} else {
					// file was already cached, or path is blank
					CloneRecursively (filenames, index + 1, onProgressUpdate, onComplete);
				}
			}
		}

		private void Fetch (string url, WWWDelegate success, WWWDelegate failure)
		{
			// Turns the bare file name into a streaming assets URI.
			url = Fetcher.FormatURI (url, Fetcher.URIType.LocalStreamingAssets);

			HUD.Log ("StreamingAssetsDumper:Fetch looking for " + url, false);

			CoroutineRunner.Instance.StartCoroutine (AsyncFetch (url, success, failure));
		} // Fetch

		private IEnumerator AsyncFetch (string url, WWWDelegate success, WWWDelegate failure)
		{
			WWW request = new WWW (url);

			// Resumes after the request finishes; an empty or null error means success.
			yield return request;

			if (string.IsNullOrEmpty (request.error)) {
				if (success != null)
					success (request);
			} else {
				if (failure != null)
					failure (request);
			}
		} // AsyncFetch
	} // class StreamingAssetsDumper
} // namespace
