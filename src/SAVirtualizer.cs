using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Ionic.Zip;

/// <summary>
/// Unpacks the APK's assets folder once into persistent storage so the files can be opened through
/// ordinary file paths.
/// </summary>
public class SAVirtualizer : MonoBehaviour 
{
    public static string vStreamingAssetsPath;

    void Awake()
    {
        // Virtual Streaming Assets now relative to application persistent data path
        vStreamingAssetsPath = Application.persistentDataPath + "/VStreamingAssets";

        Debug.Log("APK File is: " + Application.dataPath);
        // A mark of the app version, written once unpacking is complete, marks setup as done; an
        // unpack cut short or an earlier version's assets are unpacked again.
        string unpackedMark = vStreamingAssetsPath + "/Unpacked_" + Application.version;
        if (File.Exists (unpackedMark)) 
        {
            Debug.Log("Virtual Streaming Assets exists, skipping unpack.");
            return;
        }
        
        Debug.Log("Virtual Streaming Assets does not exist, unpacking and setting up");
        // On Android, dataPath is the APK file itself, which is a zip archive.
        using(ZipFile zip = ZipFile.Read(Application.dataPath))
        {
            // Only ZipException is caught; file system errors from extracting or copying propagate
            // out of Awake.
            try
            {
                ICollection<ZipEntry> collection = zip.Entries;
                foreach (ZipEntry e in collection)
                {
                    //Only extract assets folder into apkUnpack (later used to populate Virtual Streaming Assets)
                    if(e.FileName.StartsWith("assets/"))
                    {
                        //don't unpacked anything in bin or QCAR (Qualcomm AR)
                        if(!e.FileName.StartsWith("assets/bin"))
                        {
                            // Entries under assets/bin and assets/QCAR stay in the archive.
                            if(!e.FileName.StartsWith("assets/QCAR"))
                            {
                                // Extract keeps the entry's path, so files land under
                                // apkunpack/assets/; files left by an earlier run are overwritten.
                                e.Extract(Application.persistentDataPath+"/apkunpack", ExtractExistingFileAction.OverwriteSilently);
                            }
                        }
                    }
                }
                Debug.Log("Unzipped APK to: "+Application.persistentDataPath+"/apkunpack");
                string apkUnpack = Application.persistentDataPath+"/apkunpack/assets";
                Directory.CreateDirectory(vStreamingAssetsPath);
                Copy(apkUnpack, vStreamingAssetsPath);
                File.WriteAllText(unpackedMark, string.Empty);

                Debug.Log("Virtual Streaming Assets set up at: "+vStreamingAssetsPath);
            }
            catch(ZipException)
            {
                Debug.Log ("Caught exception!");
            }
        }
    }


    public static void Copy(string sourceDirectory, string targetDirectory)
    {
        DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);

        DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

        CopyAll(diSource, diTarget);
    }

    /// <summary>
    /// Recursively copies files and subdirectories. Existing files of the same name are
    /// overwritten, and the source is left in place.
    /// </summary>
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
    {
        // Check if the target directory exists, if not, create it.
        if (Directory.Exists(target.FullName) == false)
        {
            Directory.CreateDirectory(target.FullName);
        }

        // Copy each file into it’s new directory.
        foreach (FileInfo fi in source.GetFiles())
        {
            fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
        }

        // Copy each subdirectory using recursion.
        foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
        {
            // CreateSubdirectory also succeeds when the subdirectory already exists.
            DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
            CopyAll(diSourceSubDir, nextTargetSubDir);
        }
    }

}
