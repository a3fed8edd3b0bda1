/*
 * Saves a player dictionary to a single file under Unity's persistent data path and loads it back.
 * Saving turns the dictionary into JSON and then into Base64 text from its UTF-8 bytes. It wraps
 * that text with a version and a save count in an EncodedPlayerData object and writes it out as
 * XML, and loading runs the same steps in reverse. Both calls share a static save counter: each
 * save raises it and stores it, and each load replaces it with the stored value. Failures are
 * logged and kept for getLastException rather than thrown.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using library.data;
using library.io;

/// <summary>
/// XML wrapper that goes to disk: encodedData holds the Base64 text, version is set to 1 on every
/// save and saveCounter is the count at that save.
/// </summary>
[Serializable]
public class EncodedPlayerData {
    public string encodedData = null;
    public int version = 0;
    public int saveCounter = 0;
}

public class DataStorer {

    /// <summary>
    /// Holds the exception from the latest failed save or load; a later success does not clear it.
    /// </summary>
    private static Exception lastException = null;
    static string FILEPATH = Application.persistentDataPath + "/" + "playerInfo.dat";

    public static Exception getLastException() {
        return lastException;
    }

	private static int saveCounter = 0;
	public static int SaveCounter {
		get {
			return saveCounter;
		}
		set {
			saveCounter = value;
		}
	}

    public static bool SaveEncodedXML(Dictionary<string, object> playerDict)
    {
        Debug.Log("~~~~~~~~~~ SAVING TO FILE ~~~~~~~~~~~");
        try
        {
            JsonSerialiser serializer = new JsonSerialiser();
            // If the serialiser yields {} its UTF-8 bytes 7B 7D become the Base64 text e30= stored
            // in encodedData.
            string fileData = serializer.serialise(playerDict);
            // Encode the json string to byte array
            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(fileData);
            // Encode as a base 64 encoded string
            string base64Info = Convert.ToBase64String(byteData);
            // data structure store byte info
            EncodedPlayerData data = new EncodedPlayerData();
            data.encodedData = base64Info; data.version = 1;
            // The counter rises before the file is written, so after loading a file with count 4
            // the next save writes 5.
            saveCounter++;
            Debug.Log("SAVECOUNTER: " + saveCounter);
            data.saveCounter = saveCounter;
			// xml serialize data object and store in file system
            XmlSerializer xs = new XmlSerializer(typeof(EncodedPlayerData));
            // File.Create truncates any existing file, so each save fully replaces the previous
            // one.
            using (FileStream fs = File.Create(FILEPATH))
            {
                xs.Serialize(fs, data);
                fs.Close();
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            lastException = e;
        }
        return false;
    }

    public static Dictionary<string, object> LoadEncodedXML()
    {
        try
        {

            Debug.Log("Loading From: " + FILEPATH);
            // test if file exists in file system
            if (File.Exists(FILEPATH))
            {
                // use data structure
                Dictionary<string, object> playerInfo;
                using (FileStream fs = File.Open(FILEPATH, FileMode.Open))
                {
                    // parse the file into an EncodedPlayerData object
                    XmlSerializer xs = new XmlSerializer(typeof(EncodedPlayerData));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are refused and no resolver is set, so parsing fetches no external
                    // entities.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    EncodedPlayerData data = xs.Deserialize(XmlReader.Create(fs, settings)) as EncodedPlayerData;
                    JsonSerialiser parser = new JsonSerialiser();
                    // convert base64 string into a byte array
                    byte[] base64Decode = Convert.FromBase64String(data.encodedData);
                    // parse would normally expect a string so convert byte array
                    string strBytes = System.Text.Encoding.UTF8.GetString(base64Decode, 0, base64Decode.Length);
                    // parse the json data from string
                    playerInfo = parser.deserialise(strBytes);
					// Resyncing the shared counter lets the next save continue from the stored
					// count.
					saveCounter = data.saveCounter;
                    string msg = "****Loaded****  Version: " + data.version + " ***** Save Counter: "+saveCounter ;
                    msg += "\n{ " + playerInfo.Keys + ", " + playerInfo.Values + " } ";
                    Debug.Log(msg);
                }
                return playerInfo;
            }
            // A missing file and a failed load both return an empty dictionary; only lastException
            // tells them apart.
            Debug.Log("MISSING SAVE FILE!");
            return new Dictionary<string, object>();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            lastException = e;
        }
        return new Dictionary<string, object>();
    }

}
