/*
 * Parses a small subset of XML text into a tree of markup elements. Load creates a one-use parser
 * whose position field is the single cursor shared by every method, and each reader starts at the
 * current character and leaves the cursor just past what it consumed. ParseElement reads a start
 * tag and its attributes, then either recurses through ParseChildren for nested elements or reads
 * text, and finally checks the matching end tag. Anything outside this subset throws
 * NotSupportedException.
 */
using System;

namespace App.Metadata
{
	internal sealed partial class MarkupParser
	{
		private string text = null;
		private int position = 0;

		private MarkupParser(string text)
		{
			this.text = text;
		}

		private MarkupElement ParseElement()
		{
			while (this.position < this.text.Length)
			{
				this.SkipWhitespace();
				// Only a '<' can start an element; any other character ends the loop and reaches
				// the throw below.
				if (this.gvi() == '<')
				{
					this.gvh();
					char c = this.gvi();
					switch (c)
					{
					// Markup beginning '<!' or '<?' is rejected rather than skipped.
					case '!':
						throw new NotSupportedException();
					case '?':
						throw new NotSupportedException();
					default:
						MarkupElement result = new MarkupElement();
						result.Name = this.ReadName();
						this.ParseAttributes(result);
						c = this.gvi();
						if (c != '/')
						{
							if (c == '>')
							{
								this.gvh();
								this.SkipWhitespace();
								// An element holds either child elements or text, never both:
								// after leading whitespace, a '<' not followed by '/' means
								// children. For '<a> x </a>' the value is 'x ', because the
								// leading space was skipped but the trailing one is kept. For
								// '<a></a>' it is an empty string.
								if (this.gvi() == '<' && this.gvi(1) != '/')
								{
									this.ParseChildren(result);
								}
								else
								{
									result.Value = this.gvf();
								}
								this.ReadEndTag(result.Name);
							}
						}
						else
						{
							this.gvh();
							this.SkipWhitespace();
							if (this.gvi() != '>')
							{
								throw new NotSupportedException();
							}
							this.gvh();
						}
						return result;
					}
				}
				else
				{
					break;
				}
			}
			throw new NotSupportedException();
		}

		private string ReadName()
		{
			int start = this.position;
			while (true)
			{
				switch (this.gvi())
				{
				// gvi returns '\0' past the end, so a name running to the end of the text stops
				// there, and a delimiter at the start gives an empty name.
				case '\0':
				case '\t':
				case '\n':
				case '\r':
				case ' ':
				case '/':
				case '<':
				case '=':
				case '>':
					return this.text.Substring(start, this.position - start);
				}
				this.gvh();
			}
		}

		private void ReadEndTag(string name)
		{
			this.SkipWhitespace();
			if (this.gvi() != '<')
			{
				throw new NotSupportedException();
			}
			this.gvh();
			if (this.gvi() != '/')
			{
				throw new NotSupportedException();
			}
			this.gvh();
			if (name != this.ReadName())
			{
				throw new NotSupportedException();
			}
			// No whitespace is allowed between the end tag's name and '>', so '</a >' throws.
			if (this.gvi() != '>')
			{
				throw new NotSupportedException();
			}
			this.gvh();
		}

		private void ParseChildren(MarkupElement parent)
		{
			while (this.position < this.text.Length)
			{
				this.SkipWhitespace();
				if (this.gvi() == '<' && this.gvi(1) == '/')
				{
					return;
				}
				MarkupElement child = this.ParseElement();
				parent.GetChildren().Add(child);
			}
		}

		private void ParseAttributes(MarkupElement element)
		{
			while (true)
			{
				this.SkipWhitespace();
				char c = this.gvi();
				if (c == '/' || c == '\0' || c == '>')
				{
					return;
				}
				MarkupAttribute attribute = new MarkupAttribute();
				attribute.Name = this.ReadName();
				this.SkipWhitespace();
				if (this.gvi() != '=')
				{
					throw new NotSupportedException();
				}
				this.gvh();
				this.SkipWhitespace();
				// Only double-quoted values are read; single quotes or a missing opening quote
				// give null.
				attribute.Value = this.ReadQuotedValue();
				element.Attributes.Add(attribute);
			}
		}

		private void SkipWhitespace()
		{
			while (true)
			{
				switch (this.gvi())
				{
				case '\t':
				case '\n':
				case '\r':
				case ' ':
					this.gvh();
					break;
				default:
					return;
				}
			}
		}

		private string ReadQuotedValue()
		{
			char c;
			if (this.gvi() != '"')
			{
				return null;
			}
			this.gvh();
			int start = this.position;
			while ((c = this.gvi()) != '"')
			{
				if (c == '\0')
				{
					return null;
				}
				this.gvh();
			}
			int end = this.position;
			this.gvh();
			// The value is taken raw, with no entity decoding, so "&amp;" stays as written.
			return this.text.Substring(start, end - start);
		}

		/// <summary>
		/// The current character, or '\0' past the end of the text.
		/// </summary>
		private char gvi()
		{
			return this.gvi(0);
		}

		/// <summary>
		/// The character this far ahead of the current one, or '\0' past the end of the text.
		/// </summary>
		private char gvi(int offset)
		{
			int index = this.position + offset;
			return (index < this.text.Length) ? this.text[index] : '\0';
		}

		private void gvh()
		{
			this.position++;
		}

		/// <summary>
		/// The text from the current character up to the next '&lt;', taken raw.
		/// </summary>
		private string gvf()
		{
			int start = this.position;
			while (this.gvi() != '<' && this.gvi() != '\0')
			{
				this.gvh();
			}
			return this.text.Substring(start, this.position - start);
		}

		public static MarkupElement Load(string text)
		{
			MarkupParser parser = new MarkupParser(text);
			return parser.ParseElement();
		}
	}
}
