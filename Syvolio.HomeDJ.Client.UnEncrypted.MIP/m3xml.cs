using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	public class m3xml
	{
		public m3xml.Song[] _songs;

		private string _fileName = "default.m3xml";
		public m3xml(string fileName)
		{
			if (fileName != null)
				_fileName = fileName;
			 
			// Load the file
			_songs = m3xml.Song.Load(_fileName);
			

		}

		[XmlRoot("song")]
		public class Song
		{
			[XmlElement("id")]
			public int Id { get; set; }
			[XmlElement("puid")]
			public string PUID { get; set; }
			[XmlElement("file")]
			public string FilePath { get; set; }
			[XmlElement("data")]
			public string Data { get; set; }
			[XmlElement("print")]
			public string Print { get; set; }

			public static Song[] Load(string fileName)
			{
				List<m3xml.Song> songs = new List<Song>();
				using (var reader = File.OpenText(fileName))
				{
					var xmlReader = XmlReader.Create(reader);
					var serializer = new XmlSerializer(typeof(Song));
					xmlReader.ReadToDescendant("cache");
					// Moves the reader to the next descendant song element.    
					bool more = xmlReader.ReadToDescendant("song");

					while (more)
					{
						// Create a new instance of the song object.    
						using (var subReader = xmlReader.ReadSubtree())
						{
							var song = (Song)serializer.Deserialize(subReader);
							more = (song.Id != 0);
							if (more)
							{
								songs.Add(song);
								 
							}
						}
						// Forces XmlReader to Move past the current song element, to the next song element.    
						more = xmlReader.ReadToFollowing("song");
					}
					return songs.ToArray();
				}

			}
		}

	}
}
