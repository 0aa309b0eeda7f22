using UnityEngine;
	
// SADirectory class, wrapper for the System.IO.Directory checks
// Will do all the dirty work needed to access the different file systems
// based on the platform or following the principle of abstraction I guess...

public static class SADirectory {
	// Wrapper for Directory.Exists. This will return:
	//	- Directory.Exists(path) if the path is not located within Application.streamingAssetsPath
	//	- Whether the streaming assets file could be loaded with content, else.
	public static bool Exists (string path) {
		
		#if PLATFORM_ANDROID
			// Cool Hack to determine if file exists on the device, instantiates
			// A WWW Object (Http Action) instead of directly loading the file in JAR
			// "Why is it so complicated?"
			// http://answers.unity3d.com/questions/50777/streaming-assets-path.html
		if (!path.ToLower().Contains(Application.streamingAssetsPath.ToLower())) {
			return System.IO.Directory.Exists(path);
		} else {

			WWW myFile = new WWW(path);
			while(!myFile.isDone){}

			if(myFile.bytes.Length == 0) {
				Debug.Log("SADirectory::Exists File not found or zero length");
				return false;
			} else {
				Debug.Log("SADirectory::Exists File found: " + path);
				return true;
			}
		} 	
		#else
			string localPath = path;

			return System.IO.Directory.Exists(localPath);
		#endif

	}
}
