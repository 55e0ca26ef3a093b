/*
 * Turns one hotspot's JSON entry into a native view config keyed by its type, and shows it when
 * the hotspot is tapped. Movie configs go to the full-screen movie player, and any other config
 * goes to ShowNativeView.
 */
using UnityEngine;
using uninterop;
using SimpleJSON;

public class TrophyHotspotInfo : MonoBehaviour {

	public string id;
	
	private JSONNode mConfig;
	private bool isVideo = false;

	public void LoadTrophyHotspotConfig(JSONNode root)
	{
		// Reset first so a reload with a non-movie or invalid entry cannot keep showing the former
		// content.
		isVideo = false;
		mConfig = null;

		if(root == null) {
			return;
		}
		
		string type = root["type"];
		// Without a type, mConfig stays null and ShowContent does nothing.
		if(type == null) {
			return;
		}
		
		// The config id is the type itself. A type other than the four below still gets a config,
		// with empty content.
		mConfig = new JSONClass();
		JSONClass content = new JSONClass();
		mConfig.Add("id", type);

		if(type == "movie") {
			isVideo = true;
			// uri is the folder-relative path and url the full address, both built from the
			// entry's uri. For example, "a.mp4" gives the video folder plus "/a.mp4" and
			// baseVideoUrl plus "a.mp4".
			string uri = UnityNativeInterop.videoFolderInS3Bucket + "/" + (string)root["uri"];
			string url = UnityNativeInterop.baseVideoUrl + (string)root["uri"];
			
			content.Add ("fullurl", (url != null) ? url : string.Empty);
			content.Add ("uri", (uri != null) ? uri : string.Empty);
			content.Add ("bucket", UnityNativeInterop.S3Bucket);
		}
		else if(type == "picture") {
			string uri = UnityNativeInterop.pictureFolderInS3Bucket + "/" + (string)root["uri"];
			string url = UnityNativeInterop.basePicUrl + (string)root["uri"];
			// Pictures also carry a title and orientation, each empty when absent.
			string title = root["title"];
			string orientation = root["orientation"];
			
			content.Add ("fullurl", (url != null) ? url : string.Empty);
			content.Add ("uri", (uri != null) ? uri : string.Empty);
			content.Add ("bucket", UnityNativeInterop.S3Bucket);
			
			content.Add ("title", (title != null) ? title : string.Empty);
			content.Add ("orientation", (orientation != null) ? orientation : string.Empty);
		}
		else if(type == "audio") {
			string uri = UnityNativeInterop.audioFolderInS3Bucket + "/" + (string)root["uri"];
			string url = UnityNativeInterop.baseAudioUrl + (string)root["uri"];
			// Audio carries a header and body beside the file paths.
			string header = root["header"];
			string body = root["body"];
			
			content.Add ("fullurl", (url != null) ? url : string.Empty);
			content.Add ("uri", (uri != null) ? uri : string.Empty);
			content.Add ("bucket", UnityNativeInterop.S3Bucket);
			
			content.Add ("header", (header != null) ? header : string.Empty);
			content.Add ("body", (body != null) ? body : string.Empty);
		}
		else if(type == "fulltext") {
			string header = root["header"];
			string body = root["body"];
			
			// For fulltext, the picture path fields are added only when the entry has a uri.
			if(root["uri"] != null) {
				string uri = UnityNativeInterop.pictureFolderInS3Bucket + "/" + (string)root["uri"];
				string url = UnityNativeInterop.basePicUrl + (string)root["uri"];
				content.Add ("fullurl", (url != null) ? url : string.Empty);
				content.Add ("uri", (uri != null) ? uri : string.Empty);
				content.Add ("bucket", UnityNativeInterop.S3Bucket);
			}
			
			content.Add ("header", (header != null) ? header : string.Empty);
			content.Add ("body", (body != null) ? body : string.Empty);
		}
		
		mConfig.Add("content", content);
	}

	public JSONNode GetNativeConfig()
	{
		return mConfig;
	}

	public void ShowContent()
	{
		// isVideo is true only after a movie config was built, so mConfig is set whenever this
		// branch runs.
		if(isVideo) {
			UnityNativeInterop.Instance.PlayFullScreenMovie(mConfig);
		}
		else if(mConfig != null) {
			UnityNativeInterop.Instance.ShowNativeView(mConfig);
		}
	}
}
