/*
 * Loads settings from "drasaNia.xml" in the working directory and exposes each one as a property
 * that reads or writes a single node found by absolute XPath. Most setters change the node's text
 * and then save the whole document back to the file. The two database setters change only the
 * in-memory document, so their values reach the file only when a later setter saves. Getters parse
 * text on every read, so a missing node or malformed text fails at the moment of access, not at
 * load.
 */
using System.Xml;

namespace DrasaNia
{
	public class drasaNiaXml
	{
		XmlDocument myDocument;
		XmlElement myDocumentElement;
		string myDocumentName = "drasaNia.xml";
	
		public drasaNiaXml()
		{
			// Only XmlException is swallowed here, which leaves myDocumentElement null so that
			// every later property access throws NullReferenceException; other exceptions from
			// Load, such as a missing file, leave the constructor.
			try
			{
				myDocument = new XmlDocument();
				myDocument.Load(myDocumentName);
				myDocumentElement = myDocument.DocumentElement;
			}
			catch(XmlException)
			{
			}
		}
		
		public string DRASANIA_USER_NAME
		{
			get
			{
				// 11 chars, no more!
				string tmp = myDocumentElement.SelectSingleNode("/drasaNia/user/name").InnerText;
				// A 15-character name fails this test and yields its first 11 characters; the
				// setter stores the full length, so the limit applies only on reads.
				if( tmp.Length<12 )
					return tmp;
				return tmp.Substring(0, 11);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/name").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		
		public string DRASANIA_USER_PASSWORD
		{
			get
			{
				// 11 chars, no more!
				string tmp = myDocumentElement.SelectSingleNode("/drasaNia/user/password").InnerText;
				// Same rule as the name: the file may hold a longer password, but readers see at
				// most 11 characters.
				if( tmp.Length<12 )
					return tmp;
				return tmp.Substring(0, 11);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/password").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		
		public ushort DRASANIA_USER_PORT
		{
			get
			{
				// Values above 65535 throw OverflowException.
				return ushort.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/port").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/port").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}

		public int DRASANIA_USER_BUFFERSIZE
		{
			get
			{
				// Text that int.Parse rejects, such as an empty node, throws FormatException to
				// the caller.
				return int.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/buffersize").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/buffersize").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_EXTERNALIP
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/externalip").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/externalip").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public int DRASANIA_USER_UPDATERATE
		{
			get
			{
				// it cannot be < 500 ms
				int tmp = int.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/updaterate").InnerText);
				// A stored 200 reads as 500. drasaNiaServer then computes its keepalive count as
				// the rate divided by 1000, times 5, using integer division, so 500 becomes 0 and
				// 5000 becomes 25.
				if (tmp < 500)
					return 500;
				return tmp;
			}
			set
			{
				// The setter does not apply the 500 floor, so the file can hold a smaller value
				// that readers never see.
				myDocumentElement.SelectSingleNode("/drasaNia/user/updaterate").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_UPDATECLIENTSRC
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientsrc").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientsrc").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_UPDATECLIENTDST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientdst").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientdst").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_UPDATECLIENTHOST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclienthost").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclienthost").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_UPDATECLIENTINFO
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientinfo").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientinfo").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_UPDATECLIENTEXE
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientexe").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientexe").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		public string DRASANIA_USER_GAMEPATH
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/gamepath").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/gamepath").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public bool DRASANIA_USER_DEBUG
		{
			get
			{
				// bool.Parse ignores case and accepts "True" or "False", which is exactly what
				// value.ToString() writes.
				return bool.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/debug").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/debug").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}

		public string DRASANIA_DATABASE_HOST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/database/host").InnerText;
			}
			set
			{
				// Unlike the user settings, this setter does not call Save.
				myDocumentElement.SelectSingleNode("/drasaNia/database/host").InnerText = value;
			}
		}

		public ushort DRASANIA_DATABASE_PORT
		{
			get
			{
				return ushort.Parse(myDocumentElement.SelectSingleNode("/drasaNia/database/port").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/database/port").InnerText = value.ToString();
			}
		}
	}
}
