/*
 * Saves and loads an array of name-and-number pairs as XML under a TestCollection root.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class TestEntity {

	public string name;
	public int number;

	/// <summary>
	/// XmlSerializer needs a parameterless constructor, and the fields start as "default" and 0.
	/// </summary>
	public TestEntity(){
		name = "default"; number = 0;
	}
}

[XmlRoot("TestCollection")]
public class TestContainer
{
	[XmlArray("TestEntities"),XmlArrayItem("testEntity")]
	// XmlArray to Keep your XML human readable
	// XmlArrayItem is the name of the entity in each element of the array
	
	public TestEntity[] testEntities;
	
	public TestContainer(){}
	
	public TestContainer(TestEntity[] arch)
	{
		testEntities = arch;
	}
	
	public void Save(string path)
	{
		var serializer = new XmlSerializer(typeof(TestContainer));
		// FileMode.Create overwrites any existing file.
		using(var stream = new FileStream(path, FileMode.Create))
		{
			serializer.Serialize(stream, this);
			
		}
	}
	
	public static TestContainer Load(string path)
	{
		var serializer = new XmlSerializer(typeof(TestContainer));
		// FileMode.Open throws if the file is missing.
		using(var stream = new FileStream(path, FileMode.Open))
		{
			// DTDs are refused, and no external resolver is used while reading.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using(var reader = XmlReader.Create(stream, settings))
			{
				return serializer.Deserialize(reader) as TestContainer;
			}
		}
	}
	
}
