/*
 * Parses an indented text DSL into a DialogueTree and runs it as an in-game mini dialogue.
 * DialogueParser turns each line into an Option ("=>"), an Action (":ident:") or a text paragraph
 * grouped into TextGroups, reads their [[flag]] conditions, and registers default flag values in a
 * shared dictionary. DialogueRenderer keeps the current node, the cursor and a back-stack in
 * static state. Each Draw call lays out the visible children, rebuilds the list of selectable rows
 * and their mouse rectangles, and records which node the cursor is on. The keyboard and mouse
 * handlers then move the cursor or call Select, which goes down into an Option, goes back, or
 * passes an Action's id to the callback. Draw must therefore run before any input is handled.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using StringSplitOptions = System.StringSplitOptions;
using Unity.Mathematics;

/// <summary>
/// Одна «текстовая» строка: TextId + набор флагов, на которые реагирует эта строка.
/// </summary>
public class TextParagraph
{
	/// <summary>ID строки перевода, например e.g. "sfly_46"</summary>
	public string TextId;

	/// <summary>
	/// Набор флагов, на которые реагирует эта строка. Если пусто — строка показывается всегда.
	/// Флаги без "!" требуют, чтобы флаг был установлен в state. Флаги с "!" — чтобы флаг был сброшен.
	/// Пример: [[!hidden_conv_part]]
	/// </summary>
	public List<string> Flags = new List<string>();

	public TextParagraph()
	{
	}
}

/// <summary>
/// Узел DialogueTree.
/// </summary>
public class DialogueNode
{
	/// <summary>
	/// Decides which fields are meaningful: Paragraphs for TextGroup, OptionLabelId for Option,
	/// ActionId and ActionLabelId for Action, and only Children for the synthetic Container.
	/// </summary>
	public DialogueNodeKind Kind;

	/// <summary>Для Action: Ident действия (между :...: в начале строки), например "!dialogTest@move_close".</summary>
	public string ActionId;

	/// <summary>Для Action: ID строки перевода отображаемой в кнопке ("trans_XXX").</summary>
	public string ActionLabelId;

	/// <summary>Для Option: ID строки перевода отображаемой в кнопке ("trans_XXX").</summary>
	public string OptionLabelId;

	/// <summary>
	/// Набор флагов, на которые реагирует этот узел (работает как для TextGroup, Option и Action).
	/// Если пусто — узел показывается всегда. Флаги без "!" требуют, чтобы флаг был установлен в state.
	/// Флаги с "!" — чтобы флаг был сброшен. Пример: =>[[!option_123]]:action:[[goto0:false]][[!trig_goto0]]#trans_opt1
	/// </summary>
	public List<string> NodeFlags = new List<string>();

	/// <summary>Для TextGroup — последовательные строки (есть TextId) с возможными флагами.</summary>
	public List<TextParagraph> Paragraphs = new List<TextParagraph>();

	/// <summary>Дочерние узлы (для Option и Action).</summary>
	public List<DialogueNode> Children = new List<DialogueNode>();

	/// <summary>
	/// Writes this node, then recurses into Children with indent + 1, which adds two spaces per
	/// level; a Container writes no line of its own, only its children.
	/// </summary>
	public void ToDebugString(StringBuilder sb, int indent)
	{
		string pad = new string(' ', indent * 2);
		switch (Kind)
		{
			case DialogueNodeKind.TextGroup:
				sb.Append(pad).Append("* TEXTGROUP"); 
                PrintFlagsInline(NodeFlags, sb);
                sb.Append('\n');
                for (int i = 0; i < Paragraphs.Count; i++)
				{
					TextParagraph tl = Paragraphs[i];
					sb.Append(pad).Append("  - #").Append(tl.TextId);
                    PrintFlagsInline(tl.Flags, sb);
                    sb.Append('\n');
                }
				break;

			case DialogueNodeKind.Option:
				sb.Append(pad).Append("> OPTION  #").Append(OptionLabelId);
                PrintFlagsInline(NodeFlags, sb);
                sb.Append('\n');
                break;

			case DialogueNodeKind.Action:
				sb.Append(pad).Append("& ACTION :").Append(ActionId).Append(":  #").Append(ActionLabelId);
                PrintFlagsInline(NodeFlags, sb);
                sb.Append('\n');
                break;
		}

		for (int i = 0; i < Children.Count; i++)
			Children[i].ToDebugString(sb, indent + 1);
	}

    static void PrintFlagsInline(List<string> flags, StringBuilder sb)
    {
        if (flags != null && flags.Count > 0)
        {
            sb.Append("  [flags: ");
            for (int i = 0; i < flags.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(flags[i]);
            }
            sb.Append(']');
        }
    }
}

/// <summary>
/// Корень диалога: пролог/корневая активность + дерево ответов.
/// </summary>
public class DialogueTree
{
	/// <summary>
	/// Синтетический корень-контейнер (Kind == Container):
	/// его Children — активности верхнего уровня (TextGroup / Option-корни).
	/// Рендерер всегда работает с этим контейнером как с «корнем», чтобы
	/// уметь показывать и обрабатывать кнопку «НАЗАД» для активностей
	/// верхнего уровня.
	/// </summary>
	public DialogueNode RootContainer;

	/// <summary>
	/// Верхнеуровневые активности (TextGroup, корневые Option’ы).
	/// Используется парсером; в рантайме удобнее работать через RootContainer.
	/// </summary>
	public List<DialogueNode> Roots = new List<DialogueNode>();

	/// <summary>
	/// Parse always fills RootContainer, so the Roots loop only runs for trees built some other
	/// way.
	/// </summary>
	public string ToDebugString()
	{
		var sb = new StringBuilder(4096);
		if (RootContainer != null)
		{
			RootContainer.ToDebugString(sb, 0);
		}
		else
		{
			for (int i = 0; i < Roots.Count; i++)
				Roots[i].ToDebugString(sb, 0);
		}
		return sb.ToString();
	}
}

/// <summary>
/// Компактный DSL-парсер с блоками TextGroup и Option.
/// </summary>
public static class DialogueParser
{
	private const int SpacesPerIndent = 4;

	/// <summary>
	/// Reads the source line by line and keeps a stack of open blocks, each with its indent level;
	/// a line's parent is the nearest open block with a smaller indent.
	/// </summary>
	public static DialogueTree Parse(string source, Dictionary<string, bool> flagStorage = null)
	{
		var tree = new DialogueTree();

		// stack and indentStack move together, entry for entry: the node and the indent level it
		// was opened at.
		var stack = new List<DialogueNode>();
		var indentStack = new List<int>();
		var byIndent = new Dictionary<int, DialogueNode>(); // последний TextGroup/Option на данном уровне

		// Line endings are normalised so that CRLF and lone CR sources split the same way as LF.
		string[] lines = source
			.Replace("\r\n", "\n")
			.Replace("\r", "\n")
			.Split('\n', StringSplitOptions.None);

		for (int li = 0; li < lines.Length; li++)
		{
			string rawLine = lines[li];
			if (string.IsNullOrWhiteSpace(rawLine))
				continue;

			int indentLevel;
			string line = TrimIndent(rawLine, out indentLevel);
			if (line.Length == 0)
				continue;

			// Закрыть все блоки, которые глубже или равны текущему отступу
			while (indentStack.Count > 0 && indentLevel <= indentStack[indentStack.Count - 1])
			{
				// A line at level 1 closes every open block at level 1 or deeper, so after "=>" at
				// 0 and text at 1, a new "=>" at 1 attaches to the level-0 Option.
				indentStack.RemoveAt(indentStack.Count - 1);
				stack.RemoveAt(stack.Count - 1);
			}

			// Убрать «осиротевшие» записи в byIndent, которые глубже текущего файлного отступа
			ClearDeeper(byIndent, indentLevel);

			// With no open block, the node becomes a top-level root.
			DialogueNode parent = stack.Count > 0 ? stack[stack.Count - 1] : null;

			// --- Option
			if (StartsWith(line, "=>"))
			{
				var opt = new DialogueNode { Kind = DialogueNodeKind.Option };
				string headOption, optTextId;
				// For "=>[[!option_123]]:action:[[goto0:false]]#trans_opt1" the label is
				// "trans_opt1", and the flags are "!option_123" and "goto0", with goto0 defaulting
				// to false.
				SplitHeadAndTextId(line, out headOption, out optTextId);
				ParseAndStoreFlags(headOption, opt.NodeFlags, flagStorage);
				opt.OptionLabelId = optTextId;

				AttachChild(tree, parent, opt);
				// Recording the Option at this level means a following text line at the same level
				// starts a new TextGroup instead of joining an older one.
				byIndent[indentLevel] = opt;
				stack.Add(opt);
				indentStack.Add(indentLevel);
				continue;
			}

			// --- Action
			if (StartsWith(line, ":"))
			{
				var act = new DialogueNode { Kind = DialogueNodeKind.Action };
				act.ActionId = ExtractActionIdent(line);
				string headAction, textIdAction;
				SplitHeadAndTextId(line, out headAction, out textIdAction);
				act.ActionLabelId = textIdAction;
				ParseAndStoreFlags(headAction, act.NodeFlags, flagStorage);

				AttachChild(tree, parent, act);
				byIndent[indentLevel] = act;
				stack.Add(act);
				indentStack.Add(indentLevel);
				continue;
			}

			// --- Активности (текстовые строки с переводом): "ID#TextId" ---
			string textId = ExtractTextId(line);
			DialogueNode current;
			// Consecutive text lines at one level are appended to the same TextGroup. Only the
			// line that creates the group pushes it on the stack, because the next line at that
			// level pops it again and finds it through byIndent.
			if (!byIndent.TryGetValue(indentLevel, out current) || current == null || current.Kind != DialogueNodeKind.TextGroup)
			{
				// Нет активного текущего TextGroup — создаём новый активность
				var section = new DialogueNode { Kind = DialogueNodeKind.TextGroup };
				AttachChild(tree, parent, section);
				byIndent[indentLevel] = section;
				stack.Add(section);
				indentStack.Add(indentLevel);
				current = section;
			}

			// Paragraph flags are read from the whole line, so a paragraph can be shown or hidden
			// on its own, apart from its group.
			var nodeFlags = new List<string>();
			ParseAndStoreFlags(line, nodeFlags, flagStorage);
			var paragraph = new TextParagraph { TextId = textId, Flags = nodeFlags };
			current.Paragraphs.Add(paragraph);
		}

		// Синтетический контейнер-корень для перестройки логики кнопки «НАЗАД».
		var screenRoot = new DialogueNode { Kind = DialogueNodeKind.Container };
		// The top-level nodes are also kept in Roots, and the container wraps them, so the
		// renderer can treat the top level like any other node.
		for (int i = 0; i < tree.Roots.Count; i++)
			screenRoot.Children.Add(tree.Roots[i]);

		tree.RootContainer = screenRoot;
		return tree;
	}

	private static void AttachChild(DialogueTree tree, DialogueNode parent, DialogueNode child)
	{
		if (parent == null)
			tree.Roots.Add(child);
		else
			parent.Children.Add(child);
	}

	/// <summary>
	/// Splits at the last '#': ":go:[[x]]#lbl_1" gives head ":go:[[x]]" and text id "lbl_1"; with
	/// no '#', the whole line is the head and the text id is empty.
	/// </summary>
	private static void SplitHeadAndTextId(string line, out string head, out string textId)
	{
		int sharpIdx = line.LastIndexOf('#');
		if (sharpIdx < 0)
		{
			head = line;
			textId = string.Empty;
			return;
		}
		head = line.Substring(0, sharpIdx);
		textId = line.Substring(sharpIdx + 1).Trim();
	}

	private static string ExtractTextId(string line)
	{
		int sharpIdx = line.LastIndexOf('#');
		if (sharpIdx < 0)
			return string.Empty;
		return line.Substring(sharpIdx + 1).Trim();
	}

	/// <summary>
	/// Returns the text between the first two colons: ":!dialogTest@move_close:#t" gives
	/// "!dialogTest@move_close", and a line with no second colon gives "".
	/// </summary>
	private static string ExtractActionIdent(string line)
	{
		if (!StartsWith(line, ":"))
			return string.Empty;
		int second = IndexOf(line, ":", 1);
		if (second < 0)
			return string.Empty;
		return line.Substring(1, second - 1).Trim();
	}

	/// <summary>
	/// Ищет [[flagname]] или [[!flagname]] в строке и добавляет флаг в outFlags как "name" или "!name".
	/// Формат: [[name]] или [[!name]] — в конце строки.
	/// </summary>
	private static void ParseAndStoreFlags(string line, List<string> outFlags, Dictionary<string, bool> flagStorage)
	{
		// Each [[...]] is read in this order: an optional "!" that inverts the test, then "+"
		// (reset on visit) or "++" (reset on completion), then the name, then an optional
		// ":value".
		int searchStart = 0;
		while (searchStart < line.Length)
		{
			int open = IndexOf(line, "[[", searchStart);
			if (open < 0)
				break;
			int close = IndexOf(line, "]]", open + 2);
			if (close < 0)
				break;
			string inside = line.Substring(open + 2, close - (open + 2)).Trim();
			if (inside.Length > 0)
			{
				bool inverted = false;
				if (inside[0] == '!')
				{
					inverted = true;
					inside = inside.Substring(1).Trim();
				}
				bool visitReset = false;
				bool completeReset = false;
				// For example, "[[!++seen:no]]" gives the inverted flag "!seen", a default of
				// false, and "seen" added to completeResetFlags.
				if (inside[0] == '+')
				{
					if (inside[1] == '+')
					{
						completeReset = true;
						inside = inside.Substring(1).Trim();
					} else
					{
						visitReset = true;
					}
					inside = inside.Substring(1).Trim();
				}
				string inner = inside;
				bool value = true;

				int colon = IndexOf(inner, ":", 0);
				if (colon >= 0)
				{
					inner = inside.Substring(0, colon).Trim();
					string valStr = inside.Substring(colon + 1).Trim();
					// Only "false", "0" and "no", in any case, mean false; any other value, or no
					// value at all, means true.
					if (EqualsIgnoreCase(valStr, "false") || EqualsIgnoreCase(valStr, "0") || EqualsIgnoreCase(valStr, "no"))
					{
						value = false;
					} else
                    {
						value = true;
					}
				}

				if (inner.Length > 0)
				{
					outFlags.Add(inverted ? "!" + inner : inner);
					// The first default met for a name wins; later lines that mention the same
					// flag do not overwrite it.
					if (flagStorage != null && !flagStorage.ContainsKey(inner))
						flagStorage[inner] = value;
					// Each reset list holds a name at most once.
					if (visitReset && Globals.visitResetFlags.IndexOf(inner) < 0)
						Globals.visitResetFlags.Add(inner);
					if (completeReset && Globals.completeResetFlags.IndexOf(inner) < 0)
						Globals.completeResetFlags.Add(inner);
				}
			}
			// Scanning resumes after "]]"; an unclosed "[[" ends the scan for this line.
			searchStart = close + 2;
		}
	}

	/// <summary>
	/// Case folding covers only the ASCII letters A–Z.
	/// </summary>
	private static bool EqualsIgnoreCase(string a, string b)
	{
		if (a == null || b == null)
			return a == b;
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
		{
			char ca = a[i], cb = b[i];
			if (ca >= 'A' && ca <= 'Z') ca = (char)(ca - 'A' + 'a');
			if (cb >= 'A' && cb <= 'Z') cb = (char)(cb - 'A' + 'a');
			if (ca != cb)
				return false;
		}
		return true;
	}

	/// <summary>
	/// A tab counts as 4 spaces, and the level is the whole-number quotient, so "\t  text" gives 6
	/// spaces and level 1, and 3 spaces give level 0.
	/// </summary>
	private static string TrimIndent(string s, out int indentLevel)
	{
		int i = 0;
		int spaces = 0;
		while (i < s.Length)
		{
			char ch = s[i];
			if (ch == ' ') { spaces++; i++; continue; }
			if (ch == '\t') { spaces += SpacesPerIndent; i++; continue; }
			break;
		}
		string rest = s.Substring(i).TrimEnd();
		indentLevel = spaces / SpacesPerIndent;
		return rest;
	}

	private static bool StartsWith(string s, string prefix)
	{
		if (s.Length < prefix.Length) return false;
		for (int i = 0; i < prefix.Length; i++)
			if (s[i] != prefix[i]) return false;
		return true;
	}

	/// <summary>
	/// Ordinal character match from startIndex; it returns -1 for an empty token or when no match
	/// fits in the rest of the string.
	/// </summary>
	private static int IndexOf(string s, string token, int startIndex)
	{
		if (token == null || token.Length == 0) return -1;
		for (int i = startIndex; i <= s.Length - token.Length; i++)
		{
			bool ok = true;
			for (int k = 0; k < token.Length; k++)
			{
				if (s[i + k] != token[k])
				{
					ok = false;
					break;
				}
			}
			if (ok) return i;
		}
		return -1;
	}

	/// <summary>
	/// Keys are collected first and removed afterwards, because the dictionary cannot be changed
	/// while foreach runs over it.
	/// </summary>
	private static void ClearDeeper(Dictionary<int, DialogueNode> map, int level)
	{
		var toRemove = new List<int>();
		foreach (var kv in map)
			if (kv.Key > level)
				toRemove.Add(kv.Key);
		for (int i = 0; i < toRemove.Count; i++)
			map.Remove(toRemove[i]);
	}

	/// <summary>
	/// Each resource is parsed once and cached by name. Its flags are registered in
	/// Globals.miniDialogFlags, which Draw later reads with a direct indexer, so a dialog must be
	/// loaded before it is drawn.
	/// </summary>
	public static void LoadMiniDialog(string resName)
	{
		if (Globals.miniDialogs.ContainsKey(resName))
			return;

		TextAsset txtAsset = Resources.Load<TextAsset> ("MiniDialogs/" + resName);

		Globals.miniDialogs[resName] = Parse(txtAsset.text, Globals.miniDialogFlags);
	}
}

/// <summary>
/// Рендерер DialogueTree.
/// </summary>
public static class DialogueRenderer
{
	/// <summary>
	/// Top-left anchor of the dialogue and the text wrap width, in character cells, as set by
	/// SetPos.
	/// </summary>
	public static float left;
	public static float top;
	public static int maxWidth;

	public static CallbackMiniDialog callback;
	/// <summary>
	/// An Action does nothing on Select until SetCallback has run.
	/// </summary>
	public static bool haveCallbackFlag = false;
	public static DialogueTree curTree;
	public static DialogueNode curNode;
	public static DialogueNode nodeUnderCursor = null;

	/// <summary>
	/// Index of the highlighted row among the selectable rows counted by the last Draw: Options and
	/// Actions in order, then the back button if it is shown.
	/// </summary>
	public static int cursorID = 0;
	public static int selLinesCount;
	public static bool backUnderCursorFlag;
	/// <summary>
	/// Parallel history: the node that was left and the cursor row it had, popped together by the
	/// back button.
	/// </summary>
	public static Stack<DialogueNode> stack = new Stack<DialogueNode>();
	public static Stack<int> stackCursorID = new Stack<int>();

	/// <summary>
	/// Each row is stored as (left x, top y, width, height), and the hit tests treat y as growing
	/// upward, so a row covers y from top − height to top.
	/// </summary>
	public static Vector4[] mouseRects = new Vector4[16];

	public static Color COLOR_TEXT = Globals.HEX2Color("006970");
	public static Color COLOR_TEXT_HIGH = Globals.HEX2Color("ff4400");
	public static Color COLOR_ACTION = Globals.HEX2Color("b0b0b0");
	public static Color COLOR_OPTION = Globals.HEX2Color("0044bb");
	public static Color COLOR_CURSOR = Globals.HEX2Color("ff8800");
	public static Color COLOR_ACTION_FRAME = Globals.HEX2Color("00508a");

	public static float typeTime;      // Время начала анимации печати.
	public static float typeOptTime;   // Время начала анимации печати Option-узла.

	public static void SetPos(float x, float y, int w)
    {
		left = x;
		top = y;
		maxWidth = w;
	}

	public static void SetCallback(CallbackMiniDialog cb)
    {
		callback = cb;
		haveCallbackFlag = true;
	}

	/// <summary>
	/// The dialog must already be in Globals.miniDialogs, and ReStart returns it to the top level.
	/// </summary>
	public static void StartDialog(string dlgName)
	{
		curTree = Globals.miniDialogs[dlgName];
		ReStart();
	}

	/// <summary>
	/// Resets to the top level and restarts both typing animations at the current frame time.
	/// </summary>
	public static void ReStart()
    {
		curNode = curTree.RootContainer;
		typeTime = Globals.frameStartTime;
		typeOptTime = Globals.frameStartTime;

		cursorID = 0;
		stack.Clear();
		stackCursorID.Clear();
	}

	/// <summary>
	/// Lays out the children of curNode top to bottom, moving mtop down by each item's height, and
	/// refreshes selLinesCount, nodeUnderCursor and backUnderCursorFlag for the input handlers.
	/// </summary>
	public static void Draw(float t, float dt)
    {
		float mag;
		float mtop = top;
		string s;
		selLinesCount = 0;
		nodeUnderCursor = null;
		backUnderCursorFlag = false;

		Globals.RenderString("+---", left - 1, top + 1, -0.95f, Globals.COLOR_CREY_1);
		Globals.RenderChr(124, left - 1, top, -0.95f, Globals.COLOR_CREY_1);

		// Показываем дочерние группы/варианты.
		for (int i = 0; i < curNode.Children.Count; i++)
		{
			var ch = curNode.Children[i];
			float mleft = left;
			mag = 1;

			// Проверка флагов
			bool passNode = false;
			// A node is skipped when any plain flag is false or any "!" flag is true, so every
			// listed condition must hold for it to show.
			for (int fi = 0; fi < ch.NodeFlags.Count; fi++)
			{
				string flag = ch.NodeFlags[fi];
				bool inverted = false;
				if (flag.Length > 0 && flag[0] == '!')
				{
					inverted = true;
					flag = flag.Substring(1);
				}
				bool val = Globals.miniDialogFlags[flag];
				if ((inverted ? val : !val))
				{
					passNode = true;
					break;
				}
			}
			if (passNode) continue;

			switch (ch.Kind)
			{
				case DialogueNodeKind.TextGroup:
					for (int pi = 0; pi < ch.Paragraphs.Count; pi++)
					{
						passNode = false;
						for (int fi = 0; fi < ch.Paragraphs[pi].Flags.Count; fi++)
						{
							string flag = ch.Paragraphs[pi].Flags[fi];
							bool inverted = false;
							if (flag.Length > 0 && flag[0] == '!')
							{
								inverted = true;
								flag = flag.Substring(1);
							}
							bool val = Globals.miniDialogFlags[flag];
							if ((inverted ? val : !val))
							{
								passNode = true;
								break;
							}
						}
						if (passNode) continue;

						// The render call returns the number of rows the paragraph took, and 2
						// more rows separate paragraphs.
						mtop -= Globals.RenderTypeStringColoredCR(
								Globals.S (ch.Paragraphs[pi].TextId),
								t - typeTime, mleft, mtop, -5,
								COLOR_TEXT, Globals.COLOR_CREY_F, COLOR_TEXT_HIGH,
								maxWidth, blinkPeriod: 0.4f, colorSpeed: 0.4f);
						mtop -= 2;
					}
					break;

				case DialogueNodeKind.Option:
					s = Globals.S(ch.OptionLabelId);
					// Item1 is used as the label's width and Item2 as its row count; the 2 columns
					// held back leave space for the cursor arrows.
					var optM = Globals.GetCrStringColsRows(s, maxWidth - 2);
					int mx = optM.Item1;
					int mcols = optM.Item2;

					if (cursorID == selLinesCount)
					{
						Globals.RenderString(">>>", mleft + Mathf.Sin(t * 10f) * 0.5f - 1.5f, mtop, -5, COLOR_CURSOR);
						Globals.RenderString("<<<", mleft + mx + Mathf.Sin(t * 10f + Mathf.PI) * 0.5f + 3.6f, mtop, -5, COLOR_CURSOR);
						mag = 2;
						nodeUnderCursor = ch;
					}

					// Options and Actions share one numbering with the back button, so
					// selLinesCount is also the index of this row.
					mouseRects[selLinesCount] = new Vector4(mleft, mtop + 0.5f, mx + 4, 2 + mcols);
					Globals.RenderTypeStringCR(s, t - typeOptTime, mleft + 2, mtop, -5, COLOR_OPTION * mag, Globals.COLOR_CREY_F, maxWidth - 2);
					mtop -= mcols + 2;
					selLinesCount++;
					continue;

				case DialogueNodeKind.Action:
					mtop -= 1;
					s = Globals.S(ch.ActionLabelId);
					var actM = Globals.GetCrStringColsRows(s, maxWidth - 5);
					mx = actM.Item1;
					mcols = actM.Item2;

					// Centres the framed label: with left 5, maxWidth 40 and a width of 10, mleft
					// = floor(5 + 15 − 2) = 18.
					mleft = Mathf.FloorToInt(mleft + 0.5f * (maxWidth - mx) - 2);

					if (cursorID == selLinesCount)
					{
						Globals.RenderString(">>>", mleft + Mathf.Sin(t * 10f) * 0.5f - 4.5f, mtop, -5, COLOR_CURSOR);
						Globals.RenderString("<<<", mleft + mx + Mathf.Sin(t * 10f + Mathf.PI) * 0.5f + 2.6f, mtop, -5, COLOR_CURSOR);
						mag = 2;
						nodeUnderCursor = ch;
					}

					Globals.RenderTypeStringCR(s, t - typeOptTime, mleft, mtop, -5, COLOR_ACTION * mag, Globals.COLOR_CREY_F, maxWidth - 5);
					mouseRects[selLinesCount] = new Vector4(mleft - 2, mtop + 1, mx + 4, 3 + mcols);
					Globals.RenderFrame('|', '-', '+', mleft - 1, mtop + 1, -4, mx + 3, 3 + mcols, COLOR_ACTION_FRAME, false, t);

					mtop -= mcols + 3;
					selLinesCount++;
					break;
			}
		}

		// Показываем кнопку «НАЗАД», если мы не на уровне корней. Элемент считается «выбранным», если его id равен cursorID
		if (curNode != curTree.RootContainer)
		{
			// The back button is always the last selectable row, so its index equals the number of
			// rows drawn before it.
			s = Globals.S("btnBack");
			mag = 1;
			if (cursorID == selLinesCount)
			{
				Globals.RenderString(">>>", left + Mathf.Sin(t * 10f) * 0.5f - 1.5f, mtop, -5, COLOR_CURSOR);
				Globals.RenderString("<<<", left + s.Length + Mathf.Sin(t * 10f + Mathf.PI) * 0.5f + 4.6f, mtop, -5, COLOR_CURSOR);
				mag = 2;
				backUnderCursorFlag = true;
			}
			mouseRects[selLinesCount] = new Vector4(left, mtop + 0.5f, s.Length + 4, 2);
			Globals.RenderChr(91, left + 2, mtop, -5, Globals.COLOR_CREY_2);
			Globals.RenderString(s, left + 3, mtop, -5, COLOR_OPTION * mag, true);
			Globals.RenderChr(93, left + 3 + s.Length, mtop, -5, Globals.COLOR_CREY_2);
			selLinesCount++;
		}
	}

	/// <summary>
	/// Acts on what the last Draw marked under the cursor, not on the current cursorID.
	/// </summary>
	static void Select()
	{
		if (nodeUnderCursor == null && !backUnderCursorFlag) return;

		if (backUnderCursorFlag)
		{
			// At the top level the stack is empty, so back only plays the click sound.
			if (stack.Count > 0)
			{
				curNode = stack.Pop();
				cursorID = stackCursorID.Pop();
				typeOptTime = Globals.frameStartTime;
				typeTime = Globals.frameStartTime;
			}

			Globals.sounds.Play("minidi_click");
			return;
		}

		// Going into an Option saves where we were, shows its children from row 0, and replays the
		// typing animation.
		if (nodeUnderCursor.Kind == DialogueNodeKind.Option)
		{
			stack.Push(curNode);
			stackCursorID.Push(cursorID);
			curNode = nodeUnderCursor;
			cursorID = 0;
			typeOptTime = Globals.frameStartTime;
			typeTime = Globals.frameStartTime;
			Globals.sounds.Play("minidi_click");
			return;
		}

		// An Action never changes the node; it only passes its ActionId to the callback, and
		// nothing happens when no callback is set.
		if (nodeUnderCursor.Kind == DialogueNodeKind.Action && haveCallbackFlag)
		{
			Globals.sounds.Play("minidi_give");
			callback(nodeUnderCursor.ActionId);
			nodeUnderCursor = null;
		}
	}

	/// <summary>
	/// dir 0 moves up and stops at 0; dir 1 moves down and stops at the last row counted by Draw.
	/// </summary>
	public static void ArrowPressScreen(int dir)
	{
		switch (dir)
		{
			case 0: if ((cursorID -= 1) < 0) cursorID = 0; break;
			case 1: cursorID += 1; if (cursorID >= selLinesCount) cursorID = selLinesCount - 1; break;
		}
	}

	public static void SelectPressScreen()
    {
		Select();
	}

	/// <summary>
	/// isPressed is true for as long as a key is held, so each call repeats the action while the
	/// key stays down.
	/// </summary>
	public static void KeyPressScreen()
	{
		if (Keyboard.current[Key.Enter].isPressed)
			Select();

		if (Keyboard.current[Key.W].isPressed)
			ArrowPressScreen(0);

		if (Keyboard.current[Key.S].isPressed)
			ArrowPressScreen(1);
	}

	/// <summary>
	/// Coordinates are shifted down one row to match the stored rectangles, and a hit selects the
	/// item the cursor was on at the last Draw, which hovering has already moved to the hovered
	/// row.
	/// </summary>
	public static void ClickScreen(float x, float y)
    {
		y -= 1;
		for (int i = 0; i < selLinesCount; i++)
		{
			if (x >= mouseRects[i].x && y <= mouseRects[i].y
				&& x <= mouseRects[i].x + mouseRects[i].z
					 && y >= mouseRects[i].y - mouseRects[i].w)
			{
				Select();
			}
		}
	}

	/// <summary>
	/// Moves the cursor to the first rectangle under the pointer, and leaves it where it is when
	/// the pointer is over none.
	/// </summary>
	public static void MouseMoveScreen(float x, float y)
	{
		y -= 1;

		for (int i = 0; i < selLinesCount; i++)
		{
			if (x >= mouseRects[i].x && y <= mouseRects[i].y
				&& x <= mouseRects[i].x + mouseRects[i].z
					 && y >= mouseRects[i].y - mouseRects[i].w)
			{
				cursorID = i;
				return;
			}
		}
	}
}
