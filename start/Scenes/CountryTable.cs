// Scene data: the inspector list CountryData.countryInfo, read from start/Data/countries.csv.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Reads the country table (header "code,name,continent,lat,lng"; names with commas are quoted).
/// </summary>
public static class CountryTable
{
	public static List<CountryInfo> Load(string path)
	{
		List<CountryInfo> table = new List<CountryInfo>();
		// The whole file is read at once as UTF-8, so the table is built in one pass.
		string[] lines = File.ReadAllLines(path, Encoding.UTF8);
		// An empty file yields an empty table without checking for a header.
		if (lines.Length == 0)
		{
			return table;
		}

		List<string> header = Split(lines[0]);
		// Columns are found by header name, so their order in the file is free; a repeated name
		// uses its first column.
		int code = header.IndexOf("code"), name = header.IndexOf("name"), continent = header.IndexOf("continent");
		int lat = header.IndexOf("lat"), lng = header.IndexOf("lng");
		if (code < 0 || name < 0 || continent < 0 || lat < 0 || lng < 0)
		{
			throw new FormatException(path + ": header must name code, name, continent, lat, lng");
		}

		// Row 0 is the header; whitespace-only lines are skipped.
		for (int i = 1; i < lines.Length; i++)
		{
			if (lines[i].Trim() == "")
			{
				continue;
			}
			List<string> f = Split(lines[i]);
			if (f.Count != header.Count)
			{
				// The reported line is 1-based (i + 1), matching the file's own numbering.
				throw new FormatException(path + ":" + (i + 1) + ": expected " + header.Count + " fields, found " + f.Count);
			}
			table.Add(new CountryInfo(f[code], f[name], f[continent], Number(f[lng], path, i), Number(f[lat], path, i)));
		}
		return table;
	}

	static float Number(string s, string path, int i)
	{
		float v;
		// The invariant culture reads "1.5" the same whatever the machine's locale.
		if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
		{
			throw new FormatException(path + ":" + (i + 1) + ": not a number: " + s);
		}
		return v;
	}

	// One CSV line: fields split on commas, a quoted field may hold commas and "" for a quote.
	static List<string> Split(string line)
	{
		List<string> fields = new List<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (quoted)
			{
				// Inside quotes, "" gives one quote: "a ""b"", c" yields a "b", c.
				if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
				{
					sb.Append('"');
					i++;
				}
				else if (c == '"')
				{
					quoted = false;
				}
				else
				{
					sb.Append(c);
				}
			}
			else if (c == '"')
			{
				quoted = true;
			}
			else if (c == ',')
			{
				fields.Add(sb.ToString());
				sb.Clear();
			}
			else
			{
				sb.Append(c);
			}
		}
		// The last field is always added, so "a," yields two fields, the second empty.
		fields.Add(sb.ToString());
		return fields;
	}
}
