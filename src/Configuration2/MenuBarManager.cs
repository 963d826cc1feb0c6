/*
 * Adapts Windows Forms menus to the ICommandBarManager family of interfaces, so callers can build
 * menus without touching MainMenu, ContextMenu or MenuItem directly. The manager wraps a Form in a
 * FormCommandBars collection, which creates context menus and at most one main menu and attaches
 * the main menu to the form. Each bar and each submenu owns a MenuItemCollection that keeps its
 * own list of command-bar items and copies every MenuItem among them into the wrapped Menu's
 * MenuItems. Every item is a CommandBarItemBase, a MenuItem that raises PropertyChanged when
 * Visible, Enabled, Image or Text change through the interface.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Reflector;

namespace Configuration2
{
	internal sealed partial class MenuBarManager : ICommandBarManager
	{
		#region MenuBarManager Implementation

		/// <summary>
		/// The collection is bound to this form for its whole life; the main menu bar is installed
		/// on it.
		/// </summary>
		public MenuBarManager(Form form)
		{
			m_commandBars = new FormCommandBars(form);
		}

		#endregion

		#region ICommandBarManager Members

		public ICommandBarCollection CommandBars
		{
			get { return m_commandBars; }
		}

		#endregion

		private readonly FormCommandBars m_commandBars;

		#region Private Class FormCommandBars

		/// <summary>
		/// Holds the bars in creation order and hands out new ContextMenuBar and MainMenuBar
		/// instances.
		/// </summary>
		private sealed class FormCommandBars : ICommandBarCollection
		{
			public FormCommandBars(Form form)
			{
				m_form = form;
			}

			#region ICommandBarCollection Members

			public IEnumerator GetEnumerator()
			{
				return m_commandBars.GetEnumerator();
			}

			public int Count
			{
				get { return m_commandBars.Count; }
			}

			public bool IsSynchronized
			{
				get { return false; }
			}

			public object SyncRoot
			{
				get { throw new NotSupportedException(); }
			}

			public void CopyTo(Array array, int index)
			{
				m_commandBars.CopyTo(array, index);
			}

			public int Add(ICommandBar commandBar)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// The new context menu is only recorded here; nothing attaches it to a control, so the
			/// caller must assign it where it should appear.
			/// </summary>
			public ICommandBar AddContextMenu(string identifier)
			{
				ICommandBar commandBar = null;
				commandBar = new ContextMenuBar();
				commandBar.Identifier = identifier;

				m_commandBars.Add(commandBar);
				return commandBar;
			}

			/// <summary>
			/// Only one main menu per form: the check runs before anything is created, so a call on
			/// a form whose Menu is already set, even by other code, throws and leaves the list
			/// unchanged.
			/// </summary>
			public ICommandBar AddMenuBar(string identifier)
			{
				ICommandBar commandBar = null;
				if (m_form.Menu != null) throw new InvalidOperationException();

				commandBar = new MainMenuBar();
				commandBar.Identifier = identifier;

				m_commandBars.Add(commandBar);
				m_form.Menu = (MainMenu)commandBar;
				return commandBar;
			}

			public ICommandBar AddToolBar(string identifier)
			{
				return null;
			}

			public void Clear()
			{

			}

			public bool Contains(ICommandBar commandBar)
			{
				throw new NotSupportedException();
			}

			public int IndexOf(ICommandBar commandBar)
			{
				throw new NotSupportedException();
			}

			public void Remove(ICommandBar commandBar)
			{

			}

			public void RemoveAt(int commandBar)
			{

			}

			/// <summary>
			/// Returns null when no bar or nested submenu has this identifier.
			/// </summary>
			public ICommandBar this[string identifier]
			{
				get { return GetCommandBar(this, identifier); }
			}

			public ICommandBar this[int index]
			{
				get { return (ICommandBar)m_commandBars[index]; }
			}

			#endregion

			/// <summary>
			/// Checks every bar at the current level before descending, so a shallow match wins
			/// over a deeper one. For bars A (holding submenu "x") and B with identifier "x", the
			/// result is B. Items that are not ICommandBar, such as buttons and separators, are
			/// skipped, while SubMenuItem is searched recursively through its Items. The comparison
			/// is ordinal and case-sensitive, and a null identifier matches the first bar whose
			/// Identifier was never set.
			/// </summary>
			private ICommandBar GetCommandBar(ICollection commandBars, string identifier)
			{
				foreach (object o in commandBars)
				{
					ICommandBar commandBar = o as ICommandBar;
					if (commandBar != null && commandBar.Identifier == identifier)
						return commandBar;
				}
				
				foreach (object o in commandBars)
				{
					ICommandBar commandBar = o as ICommandBar;
					if (commandBar != null)
					{
						ICommandBar subCommandBar = GetCommandBar(commandBar.Items, identifier);
						if (subCommandBar != null)
							return subCommandBar;
					}
				}

				return null;
			}

			private readonly Form m_form;
			private readonly ArrayList m_commandBars = new ArrayList(0);
		}

		#endregion

		#region Private Class ContextMenuBar

		/// <summary>
		/// A context menu whose Items collection writes into its own MenuItems.
		/// </summary>
		private sealed class ContextMenuBar : ContextMenu, ICommandBar
		{
			public ContextMenuBar()
			{
				m_items = new MenuBarManager.MenuItemCollection(this);
			}
			#region ICommandBar Members

			public string Identifier
			{
				get { return m_identifier; }
				set { m_identifier = value; }
			}

			public ICommandBarItemCollection Items
			{
				get { return m_items; }
			}

			#endregion

			private string m_identifier = null;
			private readonly ICommandBarItemCollection m_items;
		}

		#endregion

		#region Private Class MainMenuBar

		/// <summary>
		/// A main menu whose Items collection writes into its own MenuItems; AddMenuBar assigns it
		/// to Form.Menu.
		/// </summary>
		private sealed class MainMenuBar : MainMenu, ICommandBar
		{
			public MainMenuBar()
			{
				m_items = new MenuBarManager.MenuItemCollection(this);
			}

			#region ICommandBar Members

			public string Identifier
			{
				get { return m_identifier; }
				set { m_identifier = value; }
			}

			public ICommandBarItemCollection Items
			{
				get { return m_items; }
			}

			#endregion

			private string m_identifier = null;
			private readonly ICommandBarItemCollection m_items;
		}

		#endregion

		#region Private Class MenuItemCollection

		/// <summary>
		/// m_items holds every added item in order, but m_menu.MenuItems receives only the items
		/// that are MenuItem instances, so an index into one list need not match the other.
		/// </summary>
		private sealed class MenuItemCollection : ICommandBarItemCollection
		{
			#region MenuItemCollection Implementation

			internal MenuItemCollection(Menu menu)
			{
				m_menu = menu;
				m_items = new ArrayList(0);
			}

			#endregion

			#region ICommandBarItemCollection Members

			public IEnumerator GetEnumerator()
			{
				return m_items.GetEnumerator();
			}

			public int Count
			{
				get { return m_items.Count; }
			}

			/// <summary>
			/// Removing index 0 until empty sends each item through RemoveAt, so each one is also
			/// detached from the menu.
			/// </summary>
			public void Clear()
			{
				while (Count > 0)
					RemoveAt(0);
			}

			/// <summary>
			/// An item that is not a MenuItem is still counted and enumerated but never shown.
			/// </summary>
			public void Add(ICommandBarItem item)
			{
				m_items.Add(item);

				MenuItem menuItem = item as MenuItem;
				
				if (menuItem != null)
				{
					m_menu.MenuItems.Add(menuItem);
				}
			}

			/// <summary>
			/// The item text "-" makes Windows Forms draw it as a separator line.
			/// </summary>
			public ICommandBarSeparator AddSeparator()
			{
				ICommandBarSeparator separator = null;
				separator = new SeparatorItem();
				Add(separator);
				return separator;
			}

			/// <summary>
			/// The returned SubMenuItem is itself an ICommandBar; items added to its Items become
			/// its child menu items.
			/// </summary>
			public ICommandBarMenu AddMenu(string identifier, string text)
			{
				ICommandBarMenu menu = null;
				menu = new SubMenuItem();
				menu.Identifier = identifier;
				menu.Text = text;
				Add(menu);
				return menu;
			}

			public ICommandBarMenu AddMenu(string identifier, string text, Image image)
			{
				throw new NotSupportedException();
			}

			public ICommandBarButton AddButton(string text, EventHandler eventHandler)
			{
				return AddButton(text, eventHandler, 0);
			}

			/// <summary>
			/// Callers without a shortcut pass 0, which is Keys.None.
			/// </summary>
			public ICommandBarButton AddButton(string text, EventHandler eventHandler, Keys shortcut)
			{
				return AddButton(text, null, eventHandler, shortcut);
			}

			public ICommandBarButton AddButton(string text, Image image, EventHandler eventHandler)
			{
				return AddButton(text, image, eventHandler, 0);
			}

			public ICommandBarButton AddButton(string text, Image image, EventHandler eventHandler, Keys shortcut)
			{
				ICommandBarButton button = null;
				button = new ButtonItem();
				button.Text = text;
				button.Image = image;
				button.Click += eventHandler;
				button.KeyBinding = shortcut;
				Add(button);
				return button;
			}

			public ICommandBarCheckBox AddCheckBox(string text)
			{
				throw new NotSupportedException();
			}

			public ICommandBarCheckBox AddCheckBox(string text, Keys shortcut)
			{
				throw new NotSupportedException();
			}

			public ICommandBarCheckBox AddCheckBox(string text, Image image, Keys shortcut)
			{
				throw new NotSupportedException();
			}

			public ICommandBarCheckBox AddCheckBox(string text, Image image)
			{
				throw new NotSupportedException();
			}

			public ICommandBarComboBox AddComboBox(string text, ComboBox comboBox)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Each element is cast to CommandBarItemBase, so an element of any other type throws
			/// InvalidCastException partway through, leaving earlier elements added.
			/// </summary>
			public void AddRange(ICollection range)
			{
				foreach (CommandBarItemBase item in range)
				{
					Add(item);
				}
			}

			/// <summary>
			/// The menu position is found by counting the earlier entries that are MenuItems
			/// already in the menu. For m_items = [buttonA, a non-MenuItem object, buttonB],
			/// Insert(2, separator) counts buttonA only, so the separator lands at menu index 1,
			/// between buttonA and buttonB.
			/// </summary>
			public void Insert(int index, ICommandBarItem item)
			{
				m_items.Insert(index, item);

				MenuItem menuItem = item as MenuItem;

				if (menuItem != null)
				{
					int menuIndex = 0;
					// Only slots before index are read, and those are unchanged by the insert
					// above.
					for (int i = 0; i < index; i++)
					{
						MenuItem previous = m_items[i] as MenuItem;
						if (previous != null && m_menu.MenuItems.Contains(previous))
							menuIndex++;
					}
					m_menu.MenuItems.Add(menuIndex, menuItem);
				}
			}

			public ICommandBarSeparator InsertSeparator(int index)
			{
				ICommandBarSeparator separator = null;
				separator = new SeparatorItem();
				Insert(index, separator);
				return separator;
			}

			/// <summary>
			/// Sets only text and handler; the overloads below add KeyBinding and Image after the
			/// item is already in the menu.
			/// </summary>
			public ICommandBarButton InsertButton(int index, string command, EventHandler eventHandler)
			{
				ICommandBarButton button = null;
				button = new ButtonItem();
				button.Text = command;
				button.Click += eventHandler;
				Insert(index, button);
				return button;
			}

			public ICommandBarButton InsertButton(int index, string command, EventHandler eventHandler, Keys hotkey)
			{
				ICommandBarButton button = null;
				button = InsertButton(index, command, eventHandler);
				button.KeyBinding = hotkey;
				return button;
			}

			public ICommandBarButton InsertButton(int index, string command, Image image, EventHandler eventHandler)
			{
				ICommandBarButton button = null;
				button = InsertButton(index, command, eventHandler);
				button.Image = image;
				return button;
			}

			public ICommandBarButton InsertButton(int index, string command, Image image, EventHandler eventHandler, Keys hotkey)
			{
				ICommandBarButton button = null;
				button = InsertButton(index, command, eventHandler, hotkey);
				button.Image = image;
				return button;
			}

			public ICommandBarCheckBox InsertCheckBox(int index, string command)
			{
				return null;
			}

			public ICommandBarMenu InsertMenu(int index, string command, string text)
			{
				return null;
			}

			/// <summary>
			/// The item is read before removal so it can also be detached from the menu.
			/// </summary>
			public void RemoveAt(int index)
			{
				MenuItem menuItem = m_items[index] as MenuItem;
				m_items.RemoveAt(index);

				if (menuItem != null)
				{
					m_menu.MenuItems.Remove(menuItem);
				}
			}

			public void Remove(ICommandBarItem item)
			{
				m_items.Remove(item);

				MenuItem menuItem = item as MenuItem;
				
				if (menuItem != null)
				{
					m_menu.MenuItems.Remove(menuItem);
				}
			}

			public bool Contains(ICommandBarItem item)
			{
				return m_items.Contains(item);
			}
			
			public int IndexOf(ICommandBarItem item)
			{
				return m_items.IndexOf(item);
			}

			public ICommandBarItem this[int index]
			{
				get { return (ICommandBarItem)m_items[index]; }
			}

			public object SyncRoot
			{
				get { throw new NotSupportedException(); }
			}

			public bool IsSynchronized
			{
				get { return false; }
			}

			public void CopyTo(Array array, int index)
			{
				m_items.CopyTo(array, index);
			}

			#endregion

			private readonly Menu m_menu;
			private readonly ArrayList m_items = new ArrayList();
		}

		#endregion

		#region Private Class CommandBarItemBase

		private partial class CommandBarItemBase : MenuItem, ICommandBarItem
		{
			/// <summary>
			/// The parameterless form leaves Text empty; subclasses call the text overload when
			/// they need a fixed caption.
			/// </summary>
			protected CommandBarItemBase()
			{
			}

			protected CommandBarItemBase(string text) : base(text)
			{
			}

			#region ICommandBarItem Members

			/// <summary>
			/// An arbitrary caller value that the menu itself never reads.
			/// </summary>
			object ICommandBarItem.Value
			{
				get { return m_value; }
				set { m_value = value; }
			}

			/// <summary>
			/// PropertyChanged fires only on a real change and only through this interface; setting
			/// MenuItem.Visible directly raises nothing.
			/// </summary>
			bool ICommandBarItem.Visible
			{
				get { return base.Visible; }
				set
				{
					if (value != base.Visible)
					{
						base.Visible = value;
						NotifyPropertyChanged(new PropertyChangedEventArgs("Visible"));
					}
				}
			}

			bool ICommandBarItem.Enabled
			{
				get { return base.Enabled; }
				set
				{
					if (base.Enabled != value)
					{
						base.Enabled = value;
						NotifyPropertyChanged(new PropertyChangedEventArgs("Enabled"));
					}
				}
			}

			/// <summary>
			/// The image is only stored and announced; MenuItem does not draw it here.
			/// </summary>
			Image ICommandBarItem.Image
			{
				get { return m_image; }
				set
				{
					if (value != m_image)
					{
						m_image = value;
						NotifyPropertyChanged(new PropertyChangedEventArgs("Image"));
					}
				}
			}

			string ICommandBarItem.Text
			{
				get { return base.Text; }
				set
				{
					if (value != base.Text)
					{
						base.Text = value;
						NotifyPropertyChanged(new PropertyChangedEventArgs("Text"));
					}
				}
			}

			#endregion

			#region INotifyPropertyChanged Members

			public event PropertyChangedEventHandler PropertyChanged;

			#endregion

			/// <summary>
			/// Raises PropertyChanged with this item as sender, or does nothing when no handler is
			/// attached.
			/// </summary>
			protected void NotifyPropertyChanged(PropertyChangedEventArgs e)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, e);
			}

			private object m_value = null;
			private Image m_image = null;
		}

		#endregion

		#region Private Class SeparatorItem

		/// <summary>
		/// A plain item whose "-" text makes it a separator.
		/// </summary>
		private sealed class SeparatorItem : CommandBarItemBase, ICommandBarSeparator
		{
			public SeparatorItem() : base("-")
			{
			}
		}

		#endregion

		#region Private Class SubMenuItem

		/// <summary>
		/// Both an item in a parent collection and a bar of its own: its MenuItemCollection wraps
		/// this MenuItem, so children become its MenuItems and it opens as a submenu.
		/// </summary>
		private sealed class SubMenuItem : CommandBarItemBase, ICommandBarMenu, ICommandBar
		{
			#region ICommandBarMenu Members

			public event EventHandler DropDown
			{
				add { m_dropDown += value; }
				remove { m_dropDown -= value; }
			}

			#endregion

			#region ICommandBar Members

			public string Identifier
			{
				get { return m_identifier; }
				set { m_identifier = value; }
			}

			public ICommandBarItemCollection Items
			{
				get { return m_items; }
			}

			#endregion


			#region SubMenuItem Implementation

			public SubMenuItem()
			{
				m_items = new MenuBarManager.MenuItemCollection(this);
			}

			/// <summary>
			/// DropDown is raised each time the submenu opens, after the base Popup handlers have
			/// run.
			/// </summary>
			protected override void OnPopup(EventArgs e)
			{
				base.OnPopup(e);
				OnDropDown(e);
			}

			protected void OnDropDown(EventArgs e)
			{
				if (m_dropDown != null)
					m_dropDown(this, e);
			}

			#endregion
			
			private string m_identifier = null;
			private event EventHandler m_dropDown;
			private readonly ICommandBarItemCollection m_items;
		}

		#endregion

		#region Private Class ButtonItem

		private sealed class ButtonItem : CommandBarControlBase, ICommandBarButton, ICommandBarControl
		{
			#region ICommandBarButton Members

			/// <summary>
			/// Shortcut values are Keys combinations, so the value is cast across.
			/// Keys.Control|Keys.S equals Shortcut.CtrlS and is applied, and Keys.None equals
			/// Shortcut.None and clears the shortcut. A combination with no named Shortcut value
			/// leaves the previous shortcut in place without error.
			/// </summary>
			public Keys KeyBinding
			{
				get { return (Keys)Shortcut; }
				set
				{
					int shortcut = (int)value;
					if (Enum.IsDefined(typeof(Shortcut), shortcut))
					{
						Shortcut = (Shortcut)shortcut;
					}
				}
			}

			#endregion

			#region ICommandBarControl Members

			/// <summary>
			/// Maps the interface event onto MenuItem.Click.
			/// </summary>
			event EventHandler ICommandBarControl.Click
			{
				add { Click += value; }
				remove { Click -= value; }
			}

			#endregion
		}

		#endregion

		#region Private Class CommandBarControlBase

		/// <summary>
		/// Adds click support to an item: the interface's PerformClick calls MenuItem.PerformClick,
		/// which raises Click.
		/// </summary>
		private class CommandBarControlBase : CommandBarItemBase, ICommandBarControl
		{
			#region ICommandBarControl Members

			event EventHandler ICommandBarControl.Click
			{
				add { Click += value; }
				remove { Click -= value; }
			}

			void ICommandBarControl.PerformClick()
			{
				base.PerformClick();
			}

			#endregion
		}

		#endregion
	}
}
