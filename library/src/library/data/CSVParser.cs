/*
 * Turns UTF-8 CSV bytes into a list of row dictionaries keyed by the header line's field names.
 * parseNew splits on newlines and then on commas, with no handling of quoted commas. It passes
 * each header name and cell through trim, which strips one pair of matching outer quotes and maps
 * '~' to an apostrophe and '^' to a comma.
 */
namespace library.data
{
	using System;
	using System.Linq;
	using System.Text;
	using System.Collections.Generic;

	public class CSVParser
	{
		public CSVParser ()
		{

		}

		public string trim (string str)
		{
			if (str == null)
			{
				return (null);
			}

			int n = str.Length;			
			if (n > 0)
			{
				// For example "ab" in double quotes becomes ab; a one-character string is left as
				// it is.
				if (n > 1 && str.Substring(0,1) == "\"" && str.Substring(n-1, 1) == "\"")
				{
					str = str.Substring(1, n - 2);
				}
				else if (n > 1 && str.Substring(0, 1) == "'" && str.Substring(n - 1, 1) == "'")
				{
					str = str.Substring(1, n - 2);
				}
				
				while (str.IndexOf('~') != -1)
				{
					str = str.Replace('~', '\'');
				}
				while (str.IndexOf('^') != -1)
				{
					str = str.Replace('^', ',');
				}
			}
			
			return (str);
		}

		public List<Dictionary<string, object >> parseNew (byte[] data, bool trimBlank=true)
		{
			// First we encode the bytes to a string
			string dataAsString = UTF8Encoding.UTF8.GetString(data);
			
			string[] sourceData = dataAsString.Split ('\n');
			for (int i=0; i<sourceData.Length; i++) {
				sourceData [i] = sourceData [i].Trim (new char[]{ '\r' });
			}
			
			string[] fields = sourceData [0].Split (',');
			
			List<Dictionary<string, object >> theData = new List<Dictionary<string, object >>();

			int l = 0;
			for (int i=1; i<sourceData.Length; i++)
			{
				Dictionary<string, object > entry = new Dictionary<string, object >();
				
				List<string> values = sourceData[i].Split(',').ToList();

				// Short rows are padded with empty strings so every header gets a value; cells
				// past the header count are never read.
				while (values.Count < fields.Length)
				{
					values.Add(string.Empty);
				}
				
				bool dataToKeep = true; 
				if (trimBlank)
				{
					// We check for blank lines to see if they can be ignored
					dataToKeep = false; l = 0;
					// With trimBlank, a row is kept only if some cell is non-empty after trim,
					// which drops the empty line after a trailing newline.
					while (l < values.Count)
					{if ((trim(values[l]) != string.Empty)){dataToKeep = true; break; }; l++;};
				}
				
				if (dataToKeep)
				{
					l =0;
					while (l < fields.Length)
					{entry [trim(fields [l])] = trim(values [l]); l++;};
					theData.Add (entry);
				}
			}
			return(theData);
		}
	}
}
