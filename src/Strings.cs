/*
 * Loads localized text from tab-separated TextAsset resources into a table keyed by string ID and
 * then language code, and serves lookups from it. In each resource, the first line names the
 * languages in the columns from the third onward. Later lines hold an ID in the second column and
 * the texts in the language columns. Get returns marker strings for an unknown ID or language, and
 * CheckCharCodes logs characters of the current language that neither glyph map covers.
 */
using UnityEngine;
using System.Collections.Generic;


public class Strings
{

	/// <summary>
	/// Language codes, lowercased, in order of first appearance across all headers. Row columns are
	/// read against this order.
	/// </summary>
	public List<string> lids = new List<string>();
	public Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>(); // id, lng_id, text

	// load from sreesheet
	public Strings(string[] resNames)
	{
		TextAsset resTxt;
		string[] lines, columns;

		// A bad header ends the whole constructor through return, so later resources are not
		// loaded either.
		for (int n = 0; n < resNames.Length; n++) {
			resTxt = Resources.Load<TextAsset>(resNames[n]);
			lines = resTxt.text.Split('\n');
			if (lines.Length == 0) {
				return;
			}
			columns = lines[0].Split('\t');
			if (columns.Length < 3) { // where should be 3+ columns
				Debug.Log("Wrong Header Line! Should be 'Section ID [LNG1] [LNG2] ...'!");
				return;
			}
			string jid;
			for (int i = 2; i < columns.Length; i++) {
				// Trim also removes the '\r' that splitting CRLF text on '\n' leaves at the end of
				// each line.
				if (columns[i].Trim() == "") { // empty lng
					Debug.Log("Empty Language ID in Header!");
					return;
				} else if (System.Array.IndexOf(Globals.LANGUAGES, columns[i].Trim().ToLower()) < 0) { // неизвестный язык
					Debug.Log("Wrong Language ID in Header: '" + columns[i].Trim() + "'!");
					return;
				}
				if (lids.IndexOf(columns[i].Trim().ToLower()) < 0) {
					lids.Add(columns[i].Trim().ToLower());
				}
			}
			// Each row maps lids[j] to column j + 2. A missing or blank column is stored as an
			// empty string, so every loaded ID has an entry for every known language.
			for (int i = 1; i < lines.Length; i++) {
				columns = lines[i].Split('\t');
				if (columns.Length < 3) { // where should be 3+ columns
					continue;
				}
				if (columns[0].Trim() != "") { // comment
					continue;
				}
				jid = columns[1].Trim();
				if (jid == "") {  // no jid
					Debug.Log("Empty ID at line " + i.ToString());
					continue;
				}
				// The first occurrence of an ID wins; later duplicates are logged and skipped.
				if (data.ContainsKey(jid)) { // overwriting id
					Debug.Log("Duplicate ID: '" + jid + "' at Line " + i.ToString());
					continue;
				}
				data[jid] = new Dictionary<string, string>();
				for (int j = 0; j < lids.Count; j++) {
					if (j + 2 >= columns.Length || columns[j + 2].Trim() == "") {
						Debug.Log("No Text for Language " + lids[j] + " at Line " + i.ToString());
						data[jid][lids[j]] = "";
						continue;
					}
					data[jid][lids[j]] = columns[j + 2].Trim();
				}
			}
		}
	}

	public bool Exists(string id)
	{
		return data.ContainsKey(id);
	}

	// PUBLIC
	public string Get(string id, string lng)
	{
		// A missing ID or language is logged and returns a bracketed marker string instead of
		// throwing.
		if (!data.ContainsKey(id)) {
			Debug.Log("Strings.Get() - No such ID: '" + id + "'!");
			return "[ERROR_NO_ID]";
		}
		if (!data[id].ContainsKey(lng)) {
			Debug.Log("Strings.Get() - No such LNG: '" + lng + "' for ID '" + id + "'!");
			return "[ERROR_NO_LNG]";
		}
		return data[id][lng];
	}

	// DEBUG
	public void CheckCharCodes()
	{
		string res;
		string rep = "Report for languange: " + Globals.curLNG + "\n";
		foreach (string id in data.Keys) {
			if (!data[id].ContainsKey(Globals.curLNG)) {
				rep = rep + "ERROR: No String in LNG: '" + Globals.curLNG + "', for ID: '" + id + "'!\n";
				continue;
			}
			res = data[id][Globals.curLNG];
			for (int i = 0; i < res.Length; i++) {
				// A character counts as missing only when neither mapCHRtoUV nor mapCHRtoUV_ has
				// its code. For example, 'A' has code 65 and would be reported as Dec:65, HEX:41.
				if (!Globals.mapCHRtoUV.ContainsKey((int)res[i]) && !Globals.mapCHRtoUV_.ContainsKey((int)res[i])) {
					rep = rep + "ERROR: No char '" + res[i].ToString() + "', Dec:" + ((int)res[i]).ToString() + ", HEX:" + ((int)res[i]).ToString("X2") + "\n";
				}
			}

		}
		Debug.Log(rep);
	}

}
