/*
 * Declares the public interfaces for an assembly browser and the application's command bars. A
 * browser exposes a settable active item with a change event. A command bar collection adds,
 * removes and finds bars, and their items range from plain entries to buttons, check boxes and
 * combo boxes, each raising property change notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using ZalriLio.Reflector.Tools;
using Reflector.CodeModel;

namespace Reflector
{
	public interface IAssemblyBrowser
	{
		event EventHandler ActiveItemChanged;

		object ActiveItem { get; set; }
	}

	public interface ICommandBar
	{
		string Identifier { get; set; }

		ICommandBarItemCollection Items { get; }
	}

	public interface ICommandBarButton : ICommandBarControl, ICommandBarItem, INotifyPropertyChanged
	{
		Keys KeyBinding { get; set; }
	}

	public interface ICommandBarCheckBox : ICommandBarButton, ICommandBarControl, ICommandBarItem, INotifyPropertyChanged
	{
		bool Checked { get; set; }
	}

	/// <summary>
	/// Offers two indexers, by position and by identifier, besides the ICollection members it
	/// inherits.
	/// </summary>
	public interface ICommandBarCollection : System.Collections.ICollection, System.Collections.IEnumerable
	{
		int Add(ICommandBar commandBar);

		ICommandBar AddMenuBar(string identifier);

		ICommandBar AddToolBar(string identifier);

		ICommandBar AddContextMenu(string identifier);

		void Remove(ICommandBar commandBar);

		void RemoveAt(int index);

		void Clear();

		int IndexOf(ICommandBar commandBar);

		bool Contains(ICommandBar commandBar);

		ICommandBar this[int index] { get; }

		ICommandBar this[string identifier] { get; }
	}

	public interface ICommandBarComboBox : ICommandBarControl, ICommandBarItem, INotifyPropertyChanged
	{
		ComboBox ComboBox { get; }
	}

	/// <summary>
	/// Control items add a Click event and a PerformClick method to the plain item properties.
	/// </summary>
	public interface ICommandBarControl : ICommandBarItem, INotifyPropertyChanged
	{
		event EventHandler Click;

		void PerformClick();
	}

	public interface ICommandBarItem : INotifyPropertyChanged
	{
		string Text { get; set; }

		Image Image { get; set; }

		object Value { get; set; }

		bool Visible { get; set; }

		bool Enabled { get; set; }
	}
}
