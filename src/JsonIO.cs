using System;
using UnityEngine;
using System.IO;

public class JsonIO
{
	/// <summary>
	/// FileMode.Create truncates any existing file at the path.
	/// </summary>
	public static void ExportObjectToJsonFile(object obj, string path, bool prettyFormat = true)
	{
		string json = JsonUtility.ToJson(obj, prettyFormat);
		using (var fileStream = new FileStream(path, FileMode.Create))
		using (StreamWriter sw = new StreamWriter(fileStream))
		{
			sw.Write(json);
			sw.Close();
		}
	}

	/// <summary>
	/// Nothing is caught here: a missing or unreadable file throws to the caller, including through
	/// LoadAndDeserialization.
	/// </summary>
	public static string ImportJsonFromFile(string path)
	{
		StreamReader Reader = File.OpenText(path);
		string json = Reader.ReadToEnd();
		Reader.Close();

		return json;
	}

	/// <summary>
	/// Load data from the file of “path”, and deserialization. 
	/// </summary>
	/// <returns>Generated data. Can be null if the procedure failed.</returns>
	public static T LoadAndDeserialization<T>(string path)
	{
		string json = ImportJsonFromFile(path);
		return Deserialization<T>(json);
	}

	/// <summary>
	/// Deserialization the json to object.
	/// </summary>
	/// <returns>Generated data. Can be null if the procedure failed.</returns>
	public static T Deserialization<T>(string assetContent)
	{
		// On a parse failure the exception is logged and default(T) is returned, which is null for
		// reference types.
		T data = default(T);
		try
		{
			data = JsonUtility.FromJson<T>(assetContent);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
		return data;
	}

	/// <summary>
	/// Override existing object.
	/// </summary>
	public static void DeserializationAndOverride(object obj, string json)
	{
		try
		{
			JsonUtility.FromJsonOverwrite(json, obj);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Only IOException is caught and logged. Other exceptions, such as access denial, propagate.
	/// </summary>
	public static void DeleteJsonFile(string path)
	{
		try
		{
			File.Delete(path);
		}
		catch (IOException)
		{
			Debug.LogError("Failed to delete file at " + path);
		}
	}
}
