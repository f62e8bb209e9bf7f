/*
 * Keeps a six-by-five grid of flags and round-trips it through an XML file, by default
 * CPMonitor.xml; Load copies back only COPPData.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CPMonitor
{
	public class CPSettings
	{
		public bool[][] COPPData = new bool[6][];

		public CPSettings()
		{
			// Every row is filled, so a new instance is a full grid of false values.
			for(int i = 0; i < COPPData.Length; i++)
				COPPData[i] = new bool[5];
		}

		public void Save()
		{
			Save("CPMonitor.xml");
		}

		public void Save(string filename)
		{
			StreamWriter swWriter = null;
			// Errors in this block are swallowed, giving callers no sign of a failed save.
			try 
			{
				XmlSerializer xsSaver = new XmlSerializer(typeof(CPSettings));
				
				swWriter = new StreamWriter(filename);
				xsSaver.Serialize(swWriter, this);
			} 
			catch(Exception) {}

			if(swWriter != null) {
				swWriter.Flush();
				swWriter.Close();
			}
		}

		public void Load()
		{
			Load("CPMonitor.xml");
		}

		public void Load(string filename)
		{
			// A missing file keeps the current values, while deserialization errors still
			// propagate after the reader is closed.
			if(!File.Exists(filename)) return;
			XmlSerializer xsSaver = new XmlSerializer(typeof(CPSettings));
			StreamReader srReader = new StreamReader(filename);
			try
			{
				CPSettings settings = (CPSettings)xsSaver.Deserialize(srReader);
				this.COPPData = settings.COPPData;
			}
			finally
			{
				srReader.Close();
			}
		}
	}
}
