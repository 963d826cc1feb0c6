/*
 * Searches the types and members of every loaded assembly on a background thread and shows the
 * matches in a list view. The search box raises PropertyChanged when its text, scope or
 * exact-match state changes; the panel then copies all three settings, cancels the running search
 * and builds a name or code matcher over a query parsed into lower-case terms. The worker walks
 * the enumerator, keeps visible declarations the matcher accepts, wraps them as list items and
 * hands them to the UI thread in batches of up to 100 through BeginInvoke. The worker runs only
 * while searchVersion equals cancelVersion, so incrementing cancelVersion stops it. Activating a
 * result makes it the browser's active item, and the arrow keys move focus between the box and the
 * list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Resources2;

namespace Dialogs
{
	internal sealed partial class SearchPanel : System.Windows.Forms.Control
	{
		/// <summary>
		/// Runs RunSearch through the delegate's BeginInvoke, so the walk happens off the UI
		/// thread.
		/// </summary>
		private delegate void SimpleCallback();
		/// <summary>
		/// Carries one batch, the enumerator's count and the done flag to AddResults on the UI
		/// thread.
		/// </summary>
		private delegate void ProgressCallback(System.Windows.Forms.ListViewItem[] value, int percentComplete, bool done);
		/// <summary>
		/// Carries an exception from the worker to ThrowError on the UI thread.
		/// </summary>
		private delegate void ErrorCallback(System.Exception exception);

		/// <summary>
		/// The test Compare applies to each visible type or member; NameSearchQuery and
		/// CodeSearchQuery implement it.
		/// </summary>
		private interface IQueryMatcher
		{
			bool Matches(object value);
		}

		/// <summary>
		/// Parses the search text once into lower-case terms and gives subclasses term and number
		/// matching. Null terms mean no filter: MatchesTerms then returns true and MatchesNumber
		/// false.
		/// </summary>
		private class SearchQuery
		{
			/// <summary>
			/// Null when the text is null or the replacements in the constructor leave nothing;
			/// otherwise one entry per token, or one for an exact match.
			/// </summary>
			private string[] terms;
			/// <summary>
			/// Numeric form of each term, filled on the first numeric check; a slot stays null
			/// where the term does not parse.
			/// </summary>
			private object[] numbers;

			public SearchQuery(string text, bool exactMatch)
			{
				this.terms = null;
				// Text that is empty once string-table entries 1318 and 186 are replaced by entry
				// 2163 leaves terms null.
				if (text == null || text.Replace(StringTable.GetString(1318), StringTable.GetString(2163)).Replace(StringTable.GetString(186), StringTable.GetString(2163)).Length == 0)
				{
					return;
				}
				// Lower-cased with the invariant culture; MatchesTerm lower-cases values the same
				// way, so matching ignores case.
				text = text.ToLower(CultureInfo.InvariantCulture);
				if (exactMatch)
				{
					// Exact match wraps the whole text in entry 1318 at both ends as a single
					// term; MatchesTerm sees that wrapping and switches to whole-word comparison.
					if (!text.StartsWith(StringTable.GetString(1318)))
					{
						text = StringTable.GetString(1318) + text;
					}
					if (!text.EndsWith(StringTable.GetString(1318)))
					{
						text += StringTable.GetString(1318);
					}
					this.terms = new string[]
					{
						text
					};
					return;
				}
				// Otherwise the text is split at spaces, with a run that opens with a double quote
				// kept as one term.
				ArrayList list = new ArrayList(0);
				// A single character skips the scanner and becomes the only term.
				if (text.Length > 1)
				{
					// start is the index of the current token's first character, or -1 between
					// tokens; quoted says the current token opened with a double quote.
					int start = -1;
					bool quoted = false;
					for (int i = 0; i < text.Length; i++)
					{
						if (start == -1)
						{
							// A non-space character opens a token. If it is also the last
							// character it is added at once, because the loop ends before any
							// other branch could close it: for "ab c", the c at index 3 is added
							// here.
							if (text[i] != ' ')
							{
								start = i;
								// A token opening with a double quote switches the scanner into
								// the quoted branch until the next double quote.
								if (text[i] == '"')
								{
									quoted = !quoted;
								}
								if (i == text.Length - 1 && text[i] != '"')
								{
									list.Add(text.Substring(i));
								}
							}
						}
						else if (quoted)
						{
							// A quoted phrase ends at the next double quote or at the end of the
							// text, and keeps both ends. For "a b" x the quote at index 4 closes
							// the phrase (start 0, length 5), and x at index 6 is added as the
							// last character.
							if (text[i] == '"' || i == text.Length - 1)
							{
								string phrase = text.Substring(start, i - start + 1);
								// A phrase that does not end with entry 1318, such as one cut off
								// by the end of the text, gets a double quote appended.
								if (!phrase.EndsWith(StringTable.GetString(1318)))
								{
									phrase += '"';
								}
								list.Add(phrase);
								quoted = !quoted;
								start = -1;
							}
						}
						else if (text[i] == ' ')
						{
							// An unquoted word ends at a space, which is left out of it.
							string word = text.Substring(start, i - start);
							list.Add(word);
							start = -1;
						}
						else if (i == text.Length - 1)
						{
							// The last character closes an unquoted word and is kept in it: for
							// "ab", i = 1 yields "ab".
							string lastWord = text.Substring(start, i - start + 1);
							list.Add(lastWord);
							start = -1;
						}
					}
				}
				else
				{
					list.Add(text);
				}
				// If the scanner finds no token, terms is an empty array, and MatchesTerms then
				// returns true for every value.
				this.terms = new string[list.Count];
				list.CopyTo(this.terms, 0);
			}

			/// <summary>
			/// Every term must match at least one of the values: AND across terms, OR across
			/// values. For terms {"foo","bar"} and values {"Foo","Bar.Baz"} the result is true.
			/// Null values are replaced by empty strings in the caller's own array.
			/// </summary>
			protected bool MatchesTerms(string[] values)
			{
				if (this.terms != null)
				{
					for (int i = 0; i < values.Length; i++)
					{
						if (values[i] == null)
						{
							values[i] = string.Empty;
						}
					}
					for (int i = 0; i < this.terms.Length; i++)
					{
						if (!this.MatchesTerm(this.terms[i], values))
						{
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// A term wrapped in entry 1318 loses its first and last characters and must equal a
			/// whole lower-cased value or one of its pieces split at space, dot or plus. Any other
			/// term is a substring test. For example, "list" wrapped matches
			/// "System.Collections.List" through the piece "list", but does not match "ListView".
			/// </summary>
			private bool MatchesTerm(string term, string[] values)
			{
				if (term.StartsWith(StringTable.GetString(1318)) && term.EndsWith(StringTable.GetString(1318)))
				{
					term = term.Substring(1, term.Length - 2);
					for (int i = 0; i < values.Length; i++)
					{
						string value = values[i].ToLower(CultureInfo.InvariantCulture);
						string[] parts = value.Split(new char[]
						{
							' ', '.', '+'
						});
						for (int j = 0; j < parts.Length; j++)
						{
							if (parts[j] == term)
							{
								return true;
							}
						}
						// The whole-value test catches wrapped terms that contain a separator
						// themselves, such as "a.b", which no single piece can equal.
						if (value == term)
						{
							return true;
						}
					}
				}
				else
				{
					// The term is already lower-case, so only the value needs lowering.
					for (int i = 0; i < values.Length; i++)
					{
						if (values[i].ToLower(CultureInfo.InvariantCulture).IndexOf(term) != -1)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Only int, long, float and double values are checked. Boxed Equals also compares the
			/// type, so the term "10", which parses to int 10, matches an int 10 but not a long 10.
			/// </summary>
			protected bool MatchesNumber(object value)
			{
				if (this.terms != null)
				{
					if (value is int || value is long || value is float || value is double)
					{
						// Parsed once per query; the query object lasts for one search.
						if (this.numbers == null)
						{
							this.numbers = new object[this.terms.Length];
							for (int i = 0; i < this.terms.Length; i++)
							{
								// Reset for each term; only a successful parse is stored, so a
								// failing term leaves its slot null.
								object number = 0;
								if (this.TryParseNumber(this.terms[i], ref number))
								{
									this.numbers[i] = number;
								}
							}
						}
						for (int i = 0; i < this.numbers.Length; i++)
						{
							if (this.numbers[i] != null && this.numbers[i].Equals(value))
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// With the entry 29647 prefix, the text after the first two characters is read as
			/// hexadecimal int. Otherwise int, float and double are tried in that order, and the
			/// first that parses wins. So "1.5" fails as int and becomes the float 1.5, which
			/// matches only float-typed values.
			/// </summary>
			private bool TryParseNumber(string text, ref object value)
			{
				if (text.StartsWith(StringTable.GetString(29647)))
				{
					try
					{
						// With HexNumber, eight digits above 7fffffff come out negative (ffffffff
						// gives -1); more digits overflow and the method returns false.
						value = int.Parse(text.Substring(2), NumberStyles.HexNumber);
						return true;
					}
					catch (FormatException)
					{
						return false;
					}
					catch (OverflowException)
					{
						return false;
					}
				}
				try
				{
					// int.Parse, float.Parse and double.Parse without a provider use the current
					// culture's number format.
					value = int.Parse(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
				try
				{
					value = float.Parse(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
				try
				{
					value = double.Parse(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
				return false;
			}
		}

		/// <summary>
		/// Matches a declaration by its name strings, building one array per kind; any other kind
		/// of object throws NotSupportedException.
		/// </summary>
		private sealed class NameSearchQuery : SearchPanel.SearchQuery, SearchPanel.IQueryMatcher
		{
			public NameSearchQuery(string text, bool exactMatch) : base(text, exactMatch)
			{
			}

			public bool Matches(object value)
			{
				ITypeDeclaration typeDeclaration = value as ITypeDeclaration;
				if (typeDeclaration != null)
				{
					// Each term may hit a different form, so "collections list" can match a type
					// whose namespace holds one term and whose name holds the other.
					string[] typeNames = new string[4];
					typeNames[0] = typeDeclaration.Name;
					typeNames[1] = MemberNameFormatter.GetDisplayName(typeDeclaration);
					typeNames[2] = MemberNameFormatter.GetNamespace(typeDeclaration);
					typeNames[3] = MemberNameFormatter.GetFullName(typeDeclaration);
					if (this.MatchesTerms(typeNames))
					{
						return true;
					}
					if (this.MatchesTerms(new string[]
					{
						MemberNameFormatter.GetFullName(typeDeclaration)
					}))
					{
						return true;
					}
					return false;
				}
				IFieldDeclaration fieldDeclaration = value as IFieldDeclaration;
				if (fieldDeclaration != null)
				{
					// The declaring type's full name is included, so a term naming the containing
					// type also matches its fields.
					string[] fieldNames = new string[2];
					fieldNames[0] = fieldDeclaration.Name;
					fieldNames[1] = MemberNameFormatter.GetFullName(fieldDeclaration.DeclaringType as ITypeReference);
					if (this.MatchesTerms(fieldNames))
					{
						return true;
					}
					return false;
				}
				IMethodDeclaration methodDeclaration = value as IMethodDeclaration;
				if (methodDeclaration != null)
				{
					// Sized for the name, the declaring type and one slot per parameter name; a
					// method with three parameters gives five values.
					string[] methodNames = new string[2 + methodDeclaration.Parameters.Count];
					methodNames[0] = methodDeclaration.Name;
					methodNames[1] = MemberNameFormatter.GetFullName(methodDeclaration.DeclaringType as ITypeReference);
					for (int i = 0; i < methodDeclaration.Parameters.Count; i++)
					{
						methodNames[i + 2] = methodDeclaration.Parameters[i].Name;
					}
					if (this.MatchesTerms(methodNames))
					{
						return true;
					}
					return false;
				}
				IPropertyDeclaration propertyDeclaration = value as IPropertyDeclaration;
				if (propertyDeclaration != null)
				{
					string[] propertyNames = new string[2];
					propertyNames[0] = propertyDeclaration.Name;
					propertyNames[1] = MemberNameFormatter.GetFullName(propertyDeclaration.DeclaringType as ITypeReference);
					if (this.MatchesTerms(propertyNames))
					{
						return true;
					}
					return false;
				}
				IEventDeclaration eventDeclaration = value as IEventDeclaration;
				if (eventDeclaration != null)
				{
					string[] eventNames = new string[2];
					eventNames[0] = eventDeclaration.Name;
					eventNames[1] = MemberNameFormatter.GetFullName(eventDeclaration.DeclaringType as ITypeReference);
					if (this.MatchesTerms(eventNames))
					{
						return true;
					}
					return false;
				}
				// Compare passes only the five kinds handled above, so this throws only if it is
				// called with something else.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Matches literal values: the constant arguments of custom attributes on every kind,
		/// constant field initializers, and operands of selected instructions in method bodies.
		/// </summary>
		private sealed class CodeSearchQuery : SearchPanel.SearchQuery, SearchPanel.IQueryMatcher
		{
			public CodeSearchQuery(string text, bool exactMatch) : base(text, exactMatch)
			{
			}

			public bool Matches(object value)
			{
				ITypeDeclaration typeDeclaration = value as ITypeDeclaration;
				// A failed test falls through to the next cast. Since each object is only one
				// kind, the later casts yield null and false is returned.
				if (typeDeclaration != null && this.MatchesAttributes(typeDeclaration))
				{
					return true;
				}
				IFieldDeclaration fieldDeclaration = value as IFieldDeclaration;
				if (fieldDeclaration != null)
				{
					if (this.MatchesAttributes(fieldDeclaration))
					{
						return true;
					}
					// Only a literal initializer is tested; any other initializer expression is
					// ignored.
					ILiteralExpression literal = fieldDeclaration.Initializer as ILiteralExpression;
					if (literal != null && this.MatchesValue(literal.Value))
					{
						return true;
					}
				}
				IMethodDeclaration methodDeclaration = value as IMethodDeclaration;
				if (methodDeclaration != null)
				{
					if (this.MatchesAttributes(methodDeclaration))
					{
						return true;
					}
					// Methods whose Body is not an IMethodBody skip the instruction scan.
					IMethodBody body = methodDeclaration.Body as IMethodBody;
					if (body != null)
					{
						foreach (IInstruction instruction in body.Instructions)
						{
							int code = instruction.Code;
							// Only instructions whose code is one of these six values have their
							// operand tested; all others are skipped.
							if (code == 31 || code == 32 || code == 33 || code == 34 || code == 35 || code == 114)
							{
								if (this.MatchesValue(instruction.Value))
								{
									return true;
								}
							}
						}
					}
				}
				IPropertyDeclaration propertyDeclaration = value as IPropertyDeclaration;
				if (propertyDeclaration != null && this.MatchesAttributes(propertyDeclaration))
				{
					return true;
				}
				IEventDeclaration eventDeclaration = value as IEventDeclaration;
				if (eventDeclaration != null && this.MatchesAttributes(eventDeclaration))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Tests every argument of every custom attribute. For a member initializer argument
			/// its Value is tested instead, and only when that is a literal.
			/// </summary>
			private bool MatchesAttributes(ICustomAttributeProvider provider)
			{
				foreach (ICustomAttribute attribute in provider.Attributes)
				{
					foreach (IExpression argument in attribute.Arguments)
					{
						ILiteralExpression literal = argument as ILiteralExpression;
						IMemberInitializerExpression initializer = argument as IMemberInitializerExpression;
						if (initializer != null)
						{
							literal = (initializer.Value as ILiteralExpression);
						}
						if (literal != null && this.MatchesValue(literal.Value))
						{
							return true;
						}
					}
				}
				return false;
			}

			private bool MatchesValue(object value)
			{
				// The short form of a 32-bit constant (code 31) holds its operand as a signed
				// byte; it is compared as the number it stands for.
				if (value is sbyte)
				{
					value = (int)(sbyte)value;
				}
				// A string goes through term matching as a one-element array, so the literal
				// "Hello World" matches the term "world". Numbers go to MatchesNumber.
				if (value is string)
				{
					string[] values = new string[]
					{
						(string)value
					};
					if (this.MatchesTerms(values))
					{
						return true;
					}
				}
				if (value is int || value is long || value is float || value is double)
				{
					if (this.MatchesNumber(value))
					{
						return true;
					}
				}
				return false;
			}
		}

		private sealed partial class SearchBox : System.Windows.Forms.Control
		{
			/// <summary>
			/// Raised on text, scope or exact-match changes; the panel ignores the property name
			/// and reads back all three settings.
			/// </summary>
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
			/// <summary>
			/// Handlers run when Down is pressed in the text box; the panel uses this to move into
			/// the result list.
			/// </summary>
			private System.EventHandler navigateDown;
			/// <summary>
			/// Mirrors the checked scope button; starts as Names to match the checked name button.
			/// </summary>
			private SearchPanel.SearchScope scope;
			private System.Windows.Forms.ImageList images;
			private System.Windows.Forms.TextBox textBox;
			private SearchPanel.FilterButton nameButton;
			private SearchPanel.FilterButton signatureButton;
			private SearchPanel.FilterButton codeButton;
			private SearchPanel.FilterButton exactMatchButton;

			/// <summary>
			/// Builds the text box, filling the control, and four 22-pixel buttons docked right.
			/// UpdateHeight runs after each add, so the control stays as tall as its text box.
			/// </summary>
			public SearchBox()
			{
				this.scope = SearchPanel.SearchScope.Names;
				this.images = StaticHelper.GetImageList();
				this.textBox = new System.Windows.Forms.TextBox();
				this.textBox.TabIndex = 1;
				this.textBox.Dock = DockStyle.Fill;
				this.textBox.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
				this.textBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
				this.textBox.SizeChanged += new System.EventHandler(this.OnTextBoxSizeChanged);
				base.Controls.Add(this.textBox);
				this.UpdateHeight();
				this.nameButton = new SearchPanel.FilterButton();
				this.nameButton.Text = StringTable.GetString(52559);
				this.nameButton.SetShortcut(Keys.Control | Keys.T);
				// Only the name button starts checked, matching the initial scope;
				// OnScopeButtonClick keeps exactly one scope button checked from then on.
				this.nameButton.Checked = true;
				this.nameButton.Width = 22;
				this.nameButton.Dock = DockStyle.Right;
				this.nameButton.Image = this.images.Images[7];
				this.nameButton.Click += new System.EventHandler(this.OnScopeButtonClick);
				base.Controls.Add(this.nameButton);
				this.UpdateHeight();
				this.signatureButton = new SearchPanel.FilterButton();
				this.signatureButton.Text = StringTable.GetString(52576);
				this.signatureButton.SetShortcut(Keys.Control | Keys.M);
				this.signatureButton.Checked = false;
				this.signatureButton.Width = 22;
				this.signatureButton.Dock = DockStyle.Right;
				this.signatureButton.Image = this.images.Images[103];
				this.signatureButton.Click += new System.EventHandler(this.OnScopeButtonClick);
				base.Controls.Add(this.signatureButton);
				this.UpdateHeight();
				this.codeButton = new SearchPanel.FilterButton();
				this.codeButton.SetShortcut(Keys.Control | Keys.S);
				this.codeButton.Text = StringTable.GetString(52597);
				this.codeButton.Checked = false;
				this.codeButton.Width = 22;
				this.codeButton.Dock = DockStyle.Right;
				this.codeButton.Image = this.images.Images[37];
				this.codeButton.Click += new System.EventHandler(this.OnScopeButtonClick);
				base.Controls.Add(this.codeButton);
				this.UpdateHeight();
				// No shortcut is set here, so GetShortcut returns Keys.None and ProcessShortcut
				// never picks this button.
				this.exactMatchButton = new SearchPanel.FilterButton();
				this.exactMatchButton.Text = StringTable.GetString(52634);
				this.exactMatchButton.Checked = false;
				this.exactMatchButton.Width = 22;
				this.exactMatchButton.Dock = DockStyle.Right;
				this.exactMatchButton.Image = this.images.Images[168];
				this.exactMatchButton.Click += new System.EventHandler(this.OnExactMatchButtonClick);
				base.Controls.Add(this.exactMatchButton);
				this.UpdateHeight();
			}

			public string GetSearchText()
			{
				return this.textBox.Text;
			}

			public SearchPanel.SearchScope GetScope()
			{
				return this.scope;
			}

			public bool GetExactMatch()
			{
				return this.exactMatchButton.Checked;
			}

			public void SelectText()
			{
				this.textBox.SelectAll();
			}

			public void AddNavigateDownHandler(System.EventHandler handler)
			{
				this.navigateDown += handler;
			}

			/// <summary>
			/// A filter button's shortcut clicks it; true when a button took the key.
			/// </summary>
			public bool ProcessShortcut(System.Windows.Forms.Keys keys)
			{
				foreach (SearchPanel.FilterButton button in new SearchPanel.FilterButton[] { this.nameButton, this.signatureButton, this.codeButton, this.exactMatchButton })
				{
					if ((keys != Keys.None) && (button.GetShortcut() == keys))
					{
						// For a scope button, OnScopeButtonClick then checks it whatever the
						// toggle gave, so a shortcut selects that scope rather than turning it
						// off.
						button.Checked = !button.Checked;
						if (button == this.exactMatchButton)
						{
							this.OnExactMatchButtonClick(button, System.EventArgs.Empty);
						}
						else
						{
							this.OnScopeButtonClick(button, System.EventArgs.Empty);
						}
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// The box is as high as its text box.
			/// </summary>
			private void UpdateHeight()
			{
				base.Height = this.textBox.Height;
			}

			private void OnTextBoxSizeChanged(object sender, System.EventArgs e)
			{
				this.UpdateHeight();
			}

			/// <summary>
			/// The scope buttons work as one choice: the one clicked is on and the others off.
			/// </summary>
			private void OnScopeButtonClick(object sender, System.EventArgs e)
			{
				this.nameButton.Checked = (sender == this.nameButton);
				this.signatureButton.Checked = (sender == this.signatureButton);
				this.codeButton.Checked = (sender == this.codeButton);
				// Any sender other than the code or signature button gives Names.
				this.scope = (sender == this.codeButton) ? SearchPanel.SearchScope.Code : ((sender == this.signatureButton) ? SearchPanel.SearchScope.Signatures : SearchPanel.SearchScope.Names);
				this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Scope"));
			}

			private void OnExactMatchButtonClick(object sender, System.EventArgs e)
			{
				// PerformClick has already toggled the button, and GetExactMatch reads it from
				// there, so only the notification is needed.
				this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ExactMatch"));
			}

			private void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, e);
				}
			}

			private void OnNavigateDown(System.EventArgs e)
			{
				if (this.navigateDown != null)
				{
					this.navigateDown(this, e);
				}
			}

			/// <summary>
			/// Re-syncs the height once the handle exists and the text box has its real size.
			/// </summary>
			protected override void OnHandleCreated(System.EventArgs e)
			{
				base.OnHandleCreated(e);
				this.OnTextBoxSizeChanged(this, System.EventArgs.Empty);
			}

			protected override void OnGotFocus(System.EventArgs e)
			{
				// Focus is forwarded to the text box, so typing goes there.
				this.textBox.Focus();
				base.OnGotFocus(e);
			}

			private void OnTextBoxTextChanged(object sender, System.EventArgs e)
			{
				// Fires on every keystroke, and the panel restarts the search for each one.
				this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(StringTable.GetString(52685)));
			}

			private void OnTextBoxKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Down)
				{
					this.OnNavigateDown(System.EventArgs.Empty);
					// Handled keeps the text box from acting on the Down key itself.
					e.Handled = true;
				}
			}
		}

		private sealed partial class FilterButton : System.Windows.Forms.Control
		{
			private System.EventHandler checkedChanged;
			/// <summary>
			/// Defaults to true; SearchBox sets each button's state explicitly.
			/// </summary>
			private bool checkedValue = true;
			/// <summary>
			/// hovering and pressed choose the background drawn in OnPaintBackground.
			/// </summary>
			private bool hovering;
			private bool pressed;
			private System.Drawing.Image image;
			private System.Windows.Forms.ToolTip toolTip;
			private System.Windows.Forms.Keys shortcut;

			public FilterButton()
			{
				// Buttons are left out of the Tab order; they are reached by mouse or shortcut.
				base.TabStop = false;
			}

			public System.Windows.Forms.Keys GetShortcut()
			{
				return this.shortcut;
			}

			/// <summary>
			/// The tool tip names the shortcut once it is set.
			/// </summary>
			public void SetShortcut(System.Windows.Forms.Keys value)
			{
				this.shortcut = value;
				// Reassigning Text runs its setter, which rebuilds the tool tip with the new
				// shortcut.
				this.Text = this.Text;
			}

			/// <summary>
			/// Raised on every Checked assignment, even when the value does not change.
			/// </summary>
			private void OnCheckedChanged(System.EventArgs e)
			{
				if (this.checkedChanged != null)
				{
					this.checkedChanged(this, e);
				}
			}

			public System.Drawing.Image Image
			{
				set
				{
					this.image = value;
					base.Invalidate();
				}
			}

			public bool Checked
			{
				get
				{
					return this.checkedValue;
				}
				set
				{
					// Setting repaints the button and raises checkedChanged whether or not the
					// value changed.
					this.Text = this.Text;
					this.checkedValue = value;
					base.Invalidate();
					this.OnCheckedChanged(System.EventArgs.Empty);
				}
			}

			public override string Text
			{
				get
				{
					return base.Text;
				}
				set
				{
					// The old tool tip is removed and disposed before a new one is made, so each
					// button has one tool tip.
					if (this.toolTip != null)
					{
						this.toolTip.RemoveAll();
						this.toolTip.Dispose();
					}
					base.Text = value;
					string toolTipText = this.Text;
					if (this.GetShortcut() != Keys.None)
					{
						// The shortcut, formatted by ExceptionSink.GetKeysText, goes between
						// string-table entries 3098 and 3103.
						toolTipText = toolTipText + StringTable.GetString(3098) + ExceptionSink.GetKeysText(this.GetShortcut()) + StringTable.GetString(3103);
					}
					this.toolTip = new System.Windows.Forms.ToolTip();
					// Zero delay with ShowAlways shows the tip at once, even when the form is not
					// active.
					this.toolTip.InitialDelay = 0;
					this.toolTip.ShowAlways = true;
					this.toolTip.SetToolTip(this, toolTipText);
				}
			}

			protected override void OnMouseEnter(System.EventArgs e)
			{
				this.hovering = true;
				base.Invalidate();
				// Update repaints immediately instead of waiting for the next paint message.
				base.Update();
				base.OnMouseEnter(e);
			}

			protected override void OnMouseLeave(System.EventArgs e)
			{
				this.hovering = false;
				base.Invalidate();
				base.Update();
				base.OnMouseLeave(e);
			}

			protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
			{
				// Only a single left click presses the button; the second press of a double click
				// has Clicks of 2 and is ignored.
				if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
				{
					this.pressed = true;
					base.Invalidate();
					base.Update();
				}
				base.OnMouseDown(e);
			}

			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
				{
					// A click fires only on a release that follows a single left press.
					if (this.pressed)
					{
						this.pressed = false;
						base.Invalidate();
						base.Update();
						this.PerformClick();
					}
				}
				base.OnMouseUp(e);
			}

			protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
			{
				// Precedence is pressed, then checked, then hovering, then the plain background.
				if (this.pressed)
				{
					// Width - 1 and Height - 1 keep the one-pixel border inside the client area.
					e.Graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(170, 190, 220)), 0, 0, base.Width - 1, base.Height - 1);
					e.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(127, 157, 185), 1f), 0, 0, base.Width - 1, base.Height - 1);
				}
				else
				{
					if (this.Checked)
					{
						e.Graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(220, 220, 250)), 0, 0, base.Width - 1, base.Height - 1);
						e.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(127, 157, 185), 1f), 0, 0, base.Width - 1, base.Height - 1);
					}
					else
					{
						if (this.hovering)
						{
							base.OnPaintBackground(e);
							e.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(127, 157, 185), 1f), 0, 0, base.Width - 1, base.Height - 1);
						}
						else
						{
							base.OnPaintBackground(e);
						}
					}
				}
			}

			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				if (this.image != null)
				{
					System.Drawing.Size size = this.image.Size;
					// Centred with integer division: a 16-pixel image in a 22-pixel button starts
					// at x = 3.
					System.Drawing.Point location = new System.Drawing.Point((base.Width - size.Width) / 2, (base.Height - size.Height) / 2);
					e.Graphics.DrawImage(this.image, location.X, location.Y);
				}
			}

			private void PerformClick()
			{
				// Toggles before raising Click, so Click handlers already see the new state.
				this.Checked = !this.Checked;
				base.OnClick(System.EventArgs.Empty);
			}
		}

		private sealed partial class ResultList : System.Windows.Forms.ListView
		{
			/// <summary>
			/// Sorts rows by the text of one column, using the culture-sensitive string.CompareTo.
			/// </summary>
			internal sealed class ItemComparer : System.Collections.IComparer
			{
				private int column;

				public ItemComparer(int column)
				{
					this.column = column;
				}

				public int Compare(object x, object y)
				{
					// Every item has a text and two subitems, so each of the three column indexes
					// is valid.
					string text = (x as System.Windows.Forms.ListViewItem).SubItems[this.column].Text;
					string text2 = (y as System.Windows.Forms.ListViewItem).SubItems[this.column].Text;
					return text.CompareTo(text2);
				}
			}

			/// <summary>
			/// Must be set before an item is activated; ActivateSelection uses it without a null
			/// check.
			/// </summary>
			private Reflector.IAssemblyBrowser assemblyBrowser;
			private Reflector.IWindowManager windowManager;

			public void SetAssemblyBrowser(Reflector.IAssemblyBrowser value)
			{
				this.assemblyBrowser = value;
			}

			public void SetWindowManager(Reflector.IWindowManager value)
			{
				this.windowManager = value;
			}

			public ResultList()
			{
				base.View = System.Windows.Forms.View.Details;
				base.MultiSelect = true;
				base.AllowColumnReorder = true;
				base.FullRowSelect = true;
				base.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
				base.HideSelection = false;
				base.SmallImageList = StaticHelper.GetImageList();
			}

			/// <summary>
			/// Each header click installs a new comparer for that column and always sorts
			/// ascending.
			/// </summary>
			protected override void OnColumnClick(System.Windows.Forms.ColumnClickEventArgs e)
			{
				base.OnColumnClick(e);
				base.ListViewItemSorter = new SearchPanel.ResultList.ItemComparer(e.Column);
				base.Sorting = System.Windows.Forms.SortOrder.Ascending;
			}

			protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
			{
				// Space activates the selection like Enter and is consumed.
				if (keyData == Keys.Space)
				{
					this.ActivateSelection();
					return true;
				}
				return base.ProcessDialogKey(keyData);
			}

			protected override void OnItemActivate(System.EventArgs e)
			{
				base.OnItemActivate(e);
				this.ActivateSelection();
			}

			private void ActivateSelection()
			{
				// Only a single selection is activated; with several items selected nothing
				// happens. The cast holds because CreateItem builds every item as a ResultItem
				// subclass.
				if (base.SelectedItems.Count == 1)
				{
					SearchPanel.ResultItem item = (SearchPanel.ResultItem)base.SelectedItems[0];
					object value = item.Value;
					if (value != null)
					{
						this.assemblyBrowser.ActiveItem = value;
					}
				}
			}
		}

		private class ResultItem : System.Windows.Forms.ListViewItem
		{
			/// <summary>
			/// The declaration is kept in Tag.
			/// </summary>
			public object Value
			{
				get
				{
					return base.Tag;
				}
				set
				{
					base.Tag = value;
				}
			}
		}

		private sealed class PropertyResultItem : SearchPanel.ResultItem
		{
			/// <summary>
			/// Fills the row: icon and colour from the visibility, the name, then the declaring
			/// type's full name and its module. The members' LoadDeclaration methods follow the
			/// same order, which keeps the columns aligned.
			/// </summary>
			public void LoadDeclaration(IPropertyDeclaration value)
			{
				base.Value = value;
				base.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				base.ForeColor = System.Drawing.Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
				base.Text = value.Name;
				base.SubItems.Add(MemberNameFormatter.GetFullName(value.DeclaringType as ITypeReference));
				base.SubItems.Add(MemberNameFormatter.GetModule(value.DeclaringType as ITypeReference).ToString());
			}

			public IPropertyDeclaration GetDeclaration()
			{
				return (IPropertyDeclaration)base.Value;
			}

			/// <summary>
			/// OnCopyClick copies this text; members copy their signature, and types copy their
			/// full name.
			/// </summary>
			public override string ToString()
			{
				return MemberNameFormatter.GetSignature(this.GetDeclaration());
			}
		}

		private sealed class MethodResultItem : SearchPanel.ResultItem
		{
			public void LoadDeclaration(IMethodDeclaration value)
			{
				base.Value = value;
				base.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				base.ForeColor = System.Drawing.Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
				base.Text = MemberNameFormatter.GetDisplayName(value);
				base.SubItems.Add(MemberNameFormatter.GetFullName(value.DeclaringType as ITypeReference));
				base.SubItems.Add(MemberNameFormatter.GetModule(value.DeclaringType as ITypeReference).ToString());
			}

			public IMethodDeclaration GetDeclaration()
			{
				return (IMethodDeclaration)base.Value;
			}

			public override string ToString()
			{
				return MemberNameFormatter.GetSignature(this.GetDeclaration());
			}
		}

		private sealed class FieldResultItem : SearchPanel.ResultItem
		{
			public void LoadDeclaration(IFieldDeclaration value)
			{
				base.Value = value;
				base.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				base.ForeColor = System.Drawing.Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
				base.Text = value.Name;
				base.SubItems.Add(MemberNameFormatter.GetFullName(value.DeclaringType as ITypeReference));
				base.SubItems.Add(MemberNameFormatter.GetModule(value.DeclaringType as ITypeReference).ToString());
			}

			public IFieldDeclaration GetDeclaration()
			{
				return (IFieldDeclaration)base.Value;
			}

			public override string ToString()
			{
				return MemberNameFormatter.GetSignature(this.GetDeclaration());
			}
		}

		private sealed partial class EventResultItem : SearchPanel.ResultItem
		{
			public void LoadDeclaration(IEventDeclaration value)
			{
				base.Value = value;
				base.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				base.ForeColor = System.Drawing.Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
				base.Text = value.Name;
				base.SubItems.Add(MemberNameFormatter.GetFullName(value.DeclaringType as ITypeReference));
				base.SubItems.Add(MemberNameFormatter.GetModule(value.DeclaringType as ITypeReference).ToString());
			}

			public IEventDeclaration GetDeclaration()
			{
				return (IEventDeclaration)base.Value;
			}

			public override string ToString()
			{
				return MemberNameFormatter.GetSignature(this.GetDeclaration());
			}
		}

		private sealed partial class TypeResultItem : SearchPanel.ResultItem
		{
			/// <summary>
			/// For a type, the second column holds its namespace rather than a declaring type.
			/// </summary>
			public void LoadDeclaration(ITypeDeclaration value)
			{
				base.Value = value;
				base.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				base.ForeColor = System.Drawing.Color.FromArgb(VisibilityColorizer.GetTypeVisibilityColor(value));
				base.Text = MemberNameFormatter.GetDisplayName(value);
				base.SubItems.Add(MemberNameFormatter.GetNamespace(value));
				base.SubItems.Add(MemberNameFormatter.GetModule(value).ToString());
			}

			public ITypeDeclaration GetDeclaration()
			{
				return (ITypeDeclaration)base.Value;
			}

			public override string ToString()
			{
				return MemberNameFormatter.GetFullName(this.GetDeclaration());
			}
		}

		/// <summary>
		/// Names and Signatures both use NameSearchQuery; they differ only in the column headings
		/// set by ResetColumns.
		/// </summary>
		private enum SearchScope
		{
			Names,
			Signatures,
			Code
		}

		private Reflector.IWindowManager windowManager;
		private IAssemblyManager assemblyManager;
		private IVisibilityConfiguration visibility;
		/// <summary>
		/// Created anew for each search; the worker walks it, and PostResults reads its count for
		/// the progress bar.
		/// </summary>
		private TypeMemberEnumerator enumerator;
		private System.Windows.Forms.ProgressBar progressBar;
		private SearchPanel.SearchBox searchBox;
		private SearchPanel.ResultList resultList;
		/// <summary>
		/// searchText, searchScope and exactMatch are copied from the box before each search and
		/// used to build the matcher.
		/// </summary>
		private string searchText = string.Empty;
		private SearchPanel.SearchScope searchScope;
		private bool exactMatch;
		/// <summary>
		/// Replaced in Search only after the previous worker has ended, so a worker never sees
		/// another search's matcher.
		/// </summary>
		private SearchPanel.IQueryMatcher matcher;
		/// <summary>
		/// Handle of the running worker; Search pumps messages until it completes.
		/// </summary>
		private System.IAsyncResult searchResult;
		/// <summary>
		/// Handle of the last batch posted to AddResults; PostResults waits on it.
		/// </summary>
		private System.IAsyncResult updateResult;
		/// <summary>
		/// The worker runs while searchVersion equals cancelVersion. If both are 3, Cancel raises
		/// cancelVersion to 4 and the worker stops; the next Search sets searchVersion to 4.
		/// </summary>
		private int searchVersion;
		private int cancelVersion;

		/// <summary>
		/// The list fills the panel; a one-pixel separator and the search box dock above it. The
		/// list gets a context menu whose Copy item is bound to Ctrl+C.
		/// </summary>
		public SearchPanel(IAssemblyManager assemblyManager, Reflector.IAssemblyBrowser assemblyBrowser, Reflector.IWindowManager windowManager, Reflector.ICommandBarManager commandBarManager, IVisibilityConfiguration visibility)
		{
			this.assemblyManager = assemblyManager;
			this.windowManager = windowManager;
			this.visibility = visibility;
			base.TabStop = false;
			this.Dock = DockStyle.Fill;
			this.resultList = new SearchPanel.ResultList();
			this.resultList.TabIndex = 2;
			this.resultList.Dock = DockStyle.Fill;
			this.resultList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnResultListKeyDown);
			base.Controls.Add(this.resultList);
			System.Windows.Forms.Label separator = new System.Windows.Forms.Label();
			separator.Dock = DockStyle.Top;
			separator.Height = 1;
			base.Controls.Add(separator);
			this.searchBox = new SearchPanel.SearchBox();
			this.searchBox.TabIndex = 1;
			this.searchBox.Dock = DockStyle.Top;
			this.searchBox.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnSearchBoxPropertyChanged);
			this.searchBox.AddNavigateDownHandler(new System.EventHandler(this.OnSearchBoxNavigateDown));
			base.Controls.Add(this.searchBox);
			Reflector.ICommandBar contextMenu = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(52508));
			contextMenu.Items.AddButton(StringTable.GetString(9458), ImageStrip.GetIcon4(), new System.EventHandler(this.OnCopyClick), Keys.Control | Keys.C);
			this.resultList.ContextMenu = (ContextMenu)contextMenu;
			this.resultList.SetAssemblyBrowser(assemblyBrowser);
			this.resultList.SetWindowManager(windowManager);
		}

		public void Activate()
		{
			this.searchBox.Focus();
			// Selecting all lets new typing replace the previous text.
			this.searchBox.SelectText();
		}

		protected override void OnEnter(System.EventArgs e)
		{
			base.OnEnter(e);
			this.searchBox.Focus();
		}

		protected override void OnParentChanged(System.EventArgs e)
		{
			base.OnParentChanged(e);
			// Joining a parent starts a search. Leaving one cancels it, and DoEvents lets batches
			// already posted run before the list is cleared, so none of them lands afterwards.
			if (this.Parent != null)
			{
				this.Search();
			}
			else
			{
				this.Cancel();
				this.HideProgress();
				Application.DoEvents();
				this.resultList.Items.Clear();
			}
		}

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			// Filter-button shortcuts are handled anywhere in the panel before normal command
			// keys.
			if (this.searchBox.ProcessShortcut(keyData))
			{
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Copies the selected results, one line each.
		/// </summary>
		private void OnCopyClick(object sender, System.EventArgs e)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (System.Windows.Forms.ListViewItem item in this.resultList.SelectedItems)
			{
				// ToString comes from the ResultItem subclasses, giving signatures or full names.
				text.Append(item.ToString() + System.Environment.NewLine);
			}
			if (text.Length > 0)
			{
				// Passing true keeps the text on the clipboard after the application exits.
				Clipboard.SetDataObject(text.ToString(), true);
			}
		}

		/// <summary>
		/// Searches the loaded assemblies with the current text and scope in the background,
		/// after the search under way stops: code searches the literals, the other scopes the
		/// names. A key handled while it waits starts a newer search, which is left running in
		/// its place.
		/// </summary>
		private void Search()
		{
			this.Cancel();
			// The message pump lets posted batches run while the old worker notices the cancel and
			// ends.
			System.IAsyncResult cancelled = this.searchResult;
			while ((cancelled != null) && !cancelled.IsCompleted)
			{
				Application.DoEvents();
			}
			if (this.searchResult != cancelled)
			{
				return;
			}
			this.ResetColumns();
			// ResetColumns pumps messages too, so a nested search may have started there as well.
			if (this.searchResult != cancelled)
			{
				return;
			}
			this.matcher = (this.searchScope == SearchPanel.SearchScope.Code) ? (SearchPanel.IQueryMatcher)new SearchPanel.CodeSearchQuery(this.searchText, this.exactMatch) : new SearchPanel.NameSearchQuery(this.searchText, this.exactMatch);
			// The assemblies are copied into an array, so the walk uses a snapshot of the list.
			IAssembly[] assemblies = new IAssembly[this.assemblyManager.Assemblies.Count];
			this.assemblyManager.Assemblies.CopyTo(assemblies, 0);
			this.enumerator = new TypeMemberEnumerator(assemblies);
			// The versions must be equal before the worker starts, or it would stop at once.
			this.searchVersion = this.cancelVersion;
			// The delegate's BeginInvoke runs RunSearch on a thread-pool thread.
			this.searchResult = new SearchPanel.SimpleCallback(this.RunSearch).BeginInvoke(null, null);
		}

		/// <summary>
		/// Posts the matches in batches until the walk ends or the search is cancelled; an error
		/// is thrown again on the panel's thread.
		/// </summary>
		private void RunSearch()
		{
			ArrayList items = new ArrayList();
			try
			{
				// The version is checked before each item, so a cancel takes effect between items.
				while ((this.searchVersion == this.cancelVersion) && this.enumerator.MoveNext())
				{
					object value = this.enumerator.Current;
					if (this.Compare(value))
					{
						items.Add(this.CreateItem(value));
						// PostResults clears the list, so the count starts again from zero after
						// each batch of 100.
						if (items.Count == 100)
						{
							this.PostResults(items, false);
						}
					}
				}
				// The last batch, possibly empty, carries done = true so that AddResults hides the
				// progress bar; a cancelled walk posts nothing.
				if (this.searchVersion == this.cancelVersion)
				{
					this.PostResults(items, true);
				}
			}
			catch (System.Exception exception)
			{
				// Control.BeginInvoke hands the exception to ThrowError on the UI thread.
				base.BeginInvoke(new SearchPanel.ErrorCallback(this.ThrowError), new object[] { exception });
			}
		}

		private void Cancel()
		{
			// An atomic increment on the UI thread; the worker reads the counter without a lock.
			Interlocked.Increment(ref this.cancelVersion);
		}

		private void ShowProgress()
		{
			// Any earlier bar is removed first, so the status bar holds one bar, starting at 0 of
			// 100.
			this.HideProgress();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.progressBar.Minimum = 0;
			this.progressBar.Maximum = 100;
			this.progressBar.Value = 0;
			if (!this.windowManager.StatusBar.Controls.Contains(this.progressBar))
			{
				this.windowManager.StatusBar.Controls.Add(this.progressBar);
			}
		}

		private void HideProgress()
		{
			// Acts only when the bar is in the status bar; otherwise the field is left as it is.
			if (this.progressBar != null && this.windowManager.StatusBar.Controls.Contains(this.progressBar))
			{
				this.windowManager.StatusBar.Controls.Remove(this.progressBar);
				this.progressBar.Dispose();
				this.progressBar = null;
			}
		}

		private void PostResults(ArrayList items, bool done)
		{
			// Waits until the previous batch has been applied on the UI thread before posting
			// another, so that batches arrive in order and at most one is queued. This runs on the
			// search thread; calling it on the UI thread would spin for ever, because the pending
			// BeginInvoke could never run. A cancelled search stops waiting and posts nothing: the
			// next search, started from that batch's own DoEvents, waits for this one to end.
			while (this.updateResult != null && !this.updateResult.IsCompleted && (this.searchVersion == this.cancelVersion))
			{
				Thread.Sleep(1);
			}
			if (this.searchVersion != this.cancelVersion)
			{
				return;
			}
			System.Windows.Forms.ListViewItem[] values = new System.Windows.Forms.ListViewItem[items.Count];
			items.CopyTo(values, 0);
			// Cleared after the copy, so the worker fills the same list for the next batch.
			items.Clear();
			int percentComplete = 0;
			IItemCounter counter = this.enumerator;
			if (counter != null)
			{
				percentComplete = counter.GetCount();
			}
			this.updateResult = base.BeginInvoke(new SearchPanel.ProgressCallback(this.AddResults), new object[]
			{
				values, percentComplete, done
			});
		}

		private void ResetColumns()
		{
			// Shows a fresh progress bar, then rebuilds the three columns; Clear drops both the
			// items and the old columns.
			this.ShowProgress();
			System.Windows.Forms.ColumnHeader firstColumn = new System.Windows.Forms.ColumnHeader();
			firstColumn.Width = 200;
			System.Windows.Forms.ColumnHeader secondColumn = new System.Windows.Forms.ColumnHeader();
			secondColumn.Width = 300;
			System.Windows.Forms.ColumnHeader thirdColumn = new System.Windows.Forms.ColumnHeader();
			thirdColumn.Text = StringTable.GetString(1454);
			thirdColumn.Width = 600;
			// The third heading is fixed; the first two depend on the scope.
			switch (this.searchScope)
			{
				case SearchPanel.SearchScope.Names:
					firstColumn.Text = StringTable.GetString(30651);
					secondColumn.Text = StringTable.GetString(40562);
					break;
				case SearchPanel.SearchScope.Signatures:
					firstColumn.Text = StringTable.GetString(52541);
					secondColumn.Text = StringTable.GetString(30113);
					break;
				case SearchPanel.SearchScope.Code:
					firstColumn.Text = StringTable.GetString(30168);
					secondColumn.Text = StringTable.GetString(52550);
					break;
			}
			this.resultList.BeginUpdate();
			this.resultList.Clear();
			this.resultList.Columns.Add(firstColumn);
			this.resultList.Columns.Add(secondColumn);
			this.resultList.Columns.Add(thirdColumn);
			this.resultList.EndUpdate();
			// Repaints before the worker starts, and may run queued input that starts a nested
			// search, which is why Search checks its handle again afterwards.
			Application.DoEvents();
		}

		/// <summary>
		/// Runs on the UI thread for each batch: it updates progress, hides the bar when done,
		/// appends items and selects the first one if the list was empty.
		/// </summary>
		private void AddResults(System.Windows.Forms.ListViewItem[] value, int percentComplete, bool done)
		{
			if (this.progressBar != null)
			{
				this.progressBar.Value = percentComplete;
			}
			if (done)
			{
				this.HideProgress();
			}
			if (value.Length > 0)
			{
				try
				{
					bool wasEmpty = (this.resultList.Items.Count == 0);
					this.resultList.BeginUpdate();
					this.resultList.Items.AddRange(value);
					if (wasEmpty)
					{
						this.resultList.Items[0].Selected = true;
					}
				}
				finally
				{
					this.resultList.EndUpdate();
				}
				// Past 2500 items the running search is cancelled. The batch that crosses the
				// limit is kept whole, so the list can hold up to 2600 items.
				if (this.resultList.Items.Count > 2500)
				{
					this.Cancel();
				}
				// Lets input such as keystrokes run between batches, which may start a nested
				// search.
				Application.DoEvents();
			}
		}

		private void ThrowError(System.Exception exception)
		{
			// Rethrown on the UI thread, where the application's handling of unhandled exceptions
			// sees it.
			throw exception;
		}

		/// <summary>
		/// Chooses the item class by kind, in the same order as Compare.
		/// </summary>
		private System.Windows.Forms.ListViewItem CreateItem(object value)
		{
			ITypeDeclaration typeDeclaration = value as ITypeDeclaration;
			if (typeDeclaration != null)
			{
				SearchPanel.TypeResultItem typeItem = new SearchPanel.TypeResultItem();
				typeItem.LoadDeclaration(typeDeclaration);
				return typeItem;
			}
			IFieldDeclaration fieldDeclaration = value as IFieldDeclaration;
			if (fieldDeclaration != null)
			{
				SearchPanel.FieldResultItem fieldItem = new SearchPanel.FieldResultItem();
				fieldItem.LoadDeclaration(fieldDeclaration);
				return fieldItem;
			}
			IMethodDeclaration methodDeclaration = value as IMethodDeclaration;
			if (methodDeclaration != null)
			{
				SearchPanel.MethodResultItem methodItem = new SearchPanel.MethodResultItem();
				methodItem.LoadDeclaration(methodDeclaration);
				return methodItem;
			}
			IPropertyDeclaration propertyDeclaration = value as IPropertyDeclaration;
			if (propertyDeclaration != null)
			{
				SearchPanel.PropertyResultItem propertyItem = new SearchPanel.PropertyResultItem();
				propertyItem.LoadDeclaration(propertyDeclaration);
				return propertyItem;
			}
			IEventDeclaration eventDeclaration = value as IEventDeclaration;
			if (eventDeclaration != null)
			{
				SearchPanel.EventResultItem eventItem = new SearchPanel.EventResultItem();
				eventItem.LoadDeclaration(eventDeclaration);
				return eventItem;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each kind passes the visibility configuration first; hidden declarations and other kinds
		/// return false without reaching the matcher.
		/// </summary>
		private bool Compare(object value)
		{
			ITypeDeclaration typeDeclaration = value as ITypeDeclaration;
			// The cast to IType selects the IsVisible overload for types.
			if (typeDeclaration != null && MemberNameFormatter.IsVisible((IType)typeDeclaration, this.visibility))
			{
				return this.matcher.Matches(value);
			}
			IFieldDeclaration fieldDeclaration = value as IFieldDeclaration;
			if (fieldDeclaration != null && MemberNameFormatter.IsVisible(fieldDeclaration, this.visibility))
			{
				return this.matcher.Matches(value);
			}
			IMethodDeclaration methodDeclaration = value as IMethodDeclaration;
			if (methodDeclaration != null && MemberNameFormatter.IsVisible(methodDeclaration, this.visibility))
			{
				return this.matcher.Matches(value);
			}
			IPropertyDeclaration propertyDeclaration = value as IPropertyDeclaration;
			if (propertyDeclaration != null && MemberNameFormatter.IsVisible(propertyDeclaration, this.visibility))
			{
				return this.matcher.Matches(value);
			}
			IEventDeclaration eventDeclaration = value as IEventDeclaration;
			if (eventDeclaration != null && MemberNameFormatter.IsVisible(eventDeclaration, this.visibility))
			{
				return this.matcher.Matches(value);
			}
			return false;
		}

		private void OnSearchBoxPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Every change copies all three settings and restarts the search.
			this.searchText = this.searchBox.GetSearchText();
			this.searchScope = this.searchBox.GetScope();
			this.exactMatch = this.searchBox.GetExactMatch();
			this.Search();
		}

		private void OnSearchBoxNavigateDown(object sender, System.EventArgs e)
		{
			// Down moves focus to the first result and makes it the only selected item.
			if (this.resultList.Items.Count > 0)
			{
				this.resultList.Focus();
				this.resultList.SelectedItems.Clear();
				this.resultList.Items[0].Selected = true;
				this.resultList.Items[0].Focused = true;
			}
		}

		private void OnResultListKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Up on the first item, when it is the only one selected, returns focus to the search
			// box and is consumed.
			if (e.KeyCode == Keys.Up && this.resultList.SelectedItems.Count == 1 && this.resultList.SelectedItems[0] == this.resultList.Items[0])
			{
				this.searchBox.Focus();
				e.Handled = true;
			}
		}
	}
}
