using UnityEngine;
	
// SAFileStream class, wrapper for the System.IO.FileStream types
// Will do all the dirty work needed to access the different file systems
// based on the platform or following the principle of abstraction I guess...
public static class SAFile {
	// Wrapper for FileStream.OpenRead. This will return:
	//	- File.OpenRead(path) if the file has not been located within Application.streamingDataDirectory
	//	- The streamingDataDirectory file path, else.
	

	public static System.IO.FileStream OpenRead (string path) {
		#if PLATFORM_ANDROID
		// Cool Hack to determine if file exists on the device, instantiates
		// A WWW Object (Http Action) instead of directly loading the file in JAR
			if (!path.ToLower().Contains(Application.streamingAssetsPath.ToLower())) {
				return System.IO.File.OpenRead(path);
			} else {
				WWW myFile = new WWW(path);
				while(!myFile.isDone){}

				if(myFile.bytes.Length == 0) {
					Debug.Log("SAFile: File not found or zero length");
					return null;
				} else {
					Debug.Log("SAFile: JAR file found of size " + myFile.bytes.Length);
					
					// Found file in JAR
					// Save this file under Jar:file:///... wherever to create a virtual streaming assets folder...
					// It does not like files with other extensions than png, d3 or jpg in the streaming assets folder
					// So I have to do this
					
					// Strip the first part of the path by one more character to not have a leading '/'
					// Now it is pretty clean and never under JAR/OBB
					string temp = path.Substring(Application.streamingAssetsPath.Length);
					string localPath = Application.persistentDataPath + "/VStreamingAssets" + temp;
					Debug.Log("SAFile: TruePath is " + localPath);

					if (!System.IO.File.Exists(localPath)) {
						Debug.Log("SAFile: File found in JAR but not in virtual streaming assets, copying over");
						
						Debug.Log ("Attempting to create file");
						try{

							string directoryPath = localPath.Substring(0, localPath.LastIndexOf('/')); 
						
						// Determine whether the directory exists.
						if (!System.IO.Directory.Exists(directoryPath))
						{
							// Try to create the directory.
							System.IO.Directory.CreateDirectory(directoryPath);
							Debug.Log ("The directory was created!");
							}
						else
						{
							Debug.Log("Directory already exists!");
						}
					}catch (System.IO.IOException ex){
							Debug.Log ("Failed to create or access directory");
							Debug.Log ("Exception: " + ex.ToString());
					}


						
						System.IO.File.WriteAllBytes (localPath, myFile.bytes);
		
					} else {
						Debug.Log("SAFile: File already exists in virtual streaming assets, size " + myFile.bytes.Length);
					}
					
					return System.IO.File.OpenRead(localPath);
				}
			}			
		#else
		return System.IO.File.OpenRead(path);
		#endif
    }
}
