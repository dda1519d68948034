/*
 * Static XmlSerializer helpers. Export writes an object to a file, replacing any existing content.
 * Load first creates the file from default(T) if it is missing, then deserializes it.
 * Deserialization parses an XML string instead. Parse failures in both readers are only logged,
 * and the caller receives default(T).
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class XMLIO
{
	
	/// <summary>
	/// The value written and returned is default(T), which is null for reference types.
	/// </summary>
	public static T CreateNewFile <T> (string path)
	{
		T target = default(T);
		Export(target, path);
		
		return target;
	}
	


	public static void Export <T> (T obj, string path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		
		// FileMode.Create truncates an existing file before writing.
		using (var stream = new FileStream(path, FileMode.Create)) {
			serializer.Serialize(stream, obj);
			stream.Close();
			stream.Dispose();
		}
	}	
	
	public static T Load <T> (string path)
	{
		T target = default(T);
		
		FileInfo info;
		// Creating the file first means the FileMode.Open below finds a file to open.
		if (!(info = new FileInfo(path)).Exists ) {
			CreateNewFile<T>(path);
		}
		
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		
		using (var stream = new FileStream(path, FileMode.Open)) {
		try {
			target = (T)serializer.Deserialize(stream);
		} catch (InvalidOperationException) {
			Debug.Log("Try creating a new save");
		}
		try {
			// When target is a null reference, calling Equals throws NullReferenceException, which
			// the catch below logs.
			if (target.Equals(default(T))) {
				Debug.Log("Load nothing from file");
			}
		} catch (NullReferenceException e) {
			Debug.LogException(e);
		}
		
		stream.Close();
		stream.Dispose();
		}
		
		return target;
	}
	

	public static T Deserialization <T> (string assetContent)
	{
		T target = default(T);

		XmlSerializer serializer = new XmlSerializer(typeof(T));
		// Null or empty content returns default(T) before any parsing is attempted.
		if (string.IsNullOrEmpty(assetContent)) {
			Debug.LogError("The assetcontent is not readable");
			return default(T);
		}
		var reader = new StringReader(assetContent.ToString());		
		using (reader) {	
		try {
			target = (T)serializer.Deserialize(reader);
		} catch (InvalidOperationException e ) {
			Debug.Log("Failed to load file. Try creating a new save " + e);
		} catch (Exception e) {
			Debug.LogException(e);
		}
		// The null test comes first so that Equals is never called on a null target.
		if (target == null || target.Equals(default(T))) {
			Debug.LogError("Load nothing from file");
		}		
		reader.Close();
		reader.Dispose();
		}		
		return target;
	}


	public static void Delete (string path)
	{
		
	}
}
