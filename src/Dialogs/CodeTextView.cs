/*
 * Collects formatted code as rich text in a buffer and shows it in a read-only, non-wrapping text
 * box that fills the control. Styled writes refer to a color by its index in a color table, and a
 * new color is appended the first time it is asked for. Indentation is held back until the first
 * write after a line break. Start builds the full rich-text document through ToString and loads
 * it, and Reset empties the buffer and the box before a new document is written.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Ui;
using StringTable = Resources2.StringTable;

namespace Dialogs
{
	internal sealed class CodeTextView : Control, IProgressDialog, IFormatter
	{
		private ItemChangedHandler completedHandler;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void SetCompletedHandler(ItemChangedHandler value)
		{
			this.completedHandler += value;
		}

		private RichTextBox textBox = null;
		private bool newLine = false;
		private StringWriter buffer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
		private int indent = 0;
		private string indentText = String.Empty;
		/// <summary>
		/// Color table of packed integers; a color's position in this list is the index that styled
		/// text refers to.
		/// </summary>
		private ArrayList colors = new ArrayList();

		public CodeTextView()
		{
			Dock = DockStyle.Fill;
			TabStop = false;

			textBox = new RichTextBox();
			textBox.TabStop = true;
			textBox.Dock = DockStyle.Fill;
			textBox.Multiline = true;
			textBox.WordWrap = false;
			textBox.ReadOnly = true;
			textBox.BorderStyle = BorderStyle.None;
			textBox.BackColor = Color.FromArgb(255, 255, 225);
			textBox.ScrollBars = RichTextBoxScrollBars.Both;
			base.Controls.Add(textBox);

			// Entry 0 of the table is 0, so WriteDeclaration, which asks for color 0, always gets
			// index 0 without adding an entry.
			colors.Add(0);
		}

		public void Reset()
		{
			// The color table is not cleared, so indexes given out earlier stay valid and later
			// documents reuse them.
			buffer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			newLine = false;
			indent = 0;
			textBox.Rtf = String.Empty;
		}

		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
			{
				writer.Write(StringTable.GetString(52334));
				writer.Write(StringTable.GetString(52391));

				// Each color is split into bits 16–23, 8–15 and 0–7 and written in that order;
				// 0x800000 gives 128, 0 and 0.
				foreach (int color in colors)
				{
					writer.Write(StringTable.GetString(52408));
					writer.Write(((color >> 16) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.Write(StringTable.GetString(52417));
					writer.Write(((color >> 8) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.Write(StringTable.GetString(52426));
					writer.Write(((color) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.Write(StringTable.GetString(28237));
				}

				writer.Write(StringTable.GetString(1313));
				writer.Write(StringTable.GetString(52435));
				writer.Write(StringTable.GetString(52452));
				writer.Write(StringTable.GetString(186));
				writer.Write(buffer.ToString()); // output
				writer.Write(StringTable.GetString(52461));
				writer.Write(StringTable.GetString(1313));

				return writer.ToString();
			}
		}

		public void Write(string text)
		{
			WritePendingIndent();
			AppendText(text);
		}

		public void WriteDeclaration(string value)
		{
			buffer.Write(StringTable.GetString(52470));
			WriteStyledText(value, 0);
			buffer.Write(StringTable.GetString(52475));
		}

		public void WriteDeclaration(string value, object target)
		{
			WriteDeclaration(value);
		}

		public void WriteKeyword(string keyword)
		{
			WriteStyledText(keyword, 128);
		}

		public void WriteComment(string comment)
		{
			WriteStyledText(comment, 0x808080);
		}

		public void WriteLiteral(string literal)
		{
			WriteStyledText(literal, 0x800000);
		}

		public void WriteIndent()
		{
			// Indent and outdent only move the level, and nothing is written until the next line's
			// first text; below zero, the indent loop runs no times.
			indent++;
		}

		public void WriteLine()
		{
			// The next write, not this one, adds the indentation, so an empty line gets none.
			buffer.Write(StringTable.GetString(52435));
			newLine = true;
		}

		public void WriteOutdent()
		{
			indent--;
		}

		public void WriteReference(string text, string name, object target)
		{
			// Only the text is written, in green; name and target are ignored.
			WritePendingIndent();
			WriteStyledText(text, 0x008000);
		}

		public void WriteProperty(string name, string value)
		{
		}

		/// <summary>
		/// All text, indent text included, goes through these three replacements before it reaches
		/// the buffer; a null text throws at the first Replace.
		/// </summary>
		public void AppendText(string text)
		{
			text = text.Replace(StringTable.GetString(15227), StringTable.GetString(31659));
			text = text.Replace(StringTable.GetString(300), StringTable.GetString(52484));
			text = text.Replace(StringTable.GetString(1313), StringTable.GetString(52489));
			buffer.Write(text);
		}

		private void WriteStyledText(string text, int color)
		{
			WritePendingIndent();

			// Color
			int totalColors = colors.IndexOf(color);
			if (totalColors == -1)
			{
				totalColors = colors.Count;
				colors.Add(color);
			}
			buffer.Write(StringTable.GetString(52494) + totalColors.ToString() + StringTable.GetString(186));

			AppendText(text);
			buffer.Write(StringTable.GetString(52499));
		}

		private void WritePendingIndent()
		{
			if (newLine)
			{
				for (int i = 0; i < indent; i++) AppendText(indentText);
				newLine = false;
			}
		}

		/// <summary>
		/// The number of spaces written for each indent level.
		/// </summary>
		public void SetMaximum(int value)
		{
			// A value of 0 gives no indentation; a negative value makes the string constructor
			// throw.
			indentText = new string(' ', value);
		}

		/// <summary>
		/// Rich text shows no properties, so there is nothing to turn on.
		/// </summary>
		public void SetShowProgress(bool value)
		{
		}

		public void SetCancelable(bool value)
		{
			textBox.TabStop = value;
		}

		/// <summary>
		/// Rich text has no links, so an action can't be offered here.
		/// </summary>
		public void AddAction(string text, EventHandler handler)
		{
		}

		/// <summary>
		/// Shows what was written since Reset.
		/// </summary>
		public void Start()
		{
			textBox.Rtf = ToString();
		}
	}
}
