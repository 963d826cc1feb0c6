/*
 * Declares Windows Forms user interface and service interfaces: command bars, configuration,
 * languages, option pages, the status bar, translators and windows, plus IPackage, whose Load
 * receives an IServiceProvider. Command bar items are built through the collection's Add and
 * Insert methods, and windows are keyed by a string identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Windows.Forms;

namespace Reflector
{
	/// <summary>
	/// The indexer is get-only, so items are not assigned; each Add or Insert overload builds an
	/// item from a caption plus an optional Image, click handler or Keys binding and returns it
	/// typed as a button, check box, combo box, menu or separator. Insert forms take the position
	/// first.
	/// </summary>
	public interface ICommandBarItemCollection : ICollection, IEnumerable
	{
		void Add(ICommandBarItem value);

		void AddRange(ICollection values);

		void Insert(int index, ICommandBarItem value);

		void Remove(ICommandBarItem item);

		void RemoveAt(int index);

		void Clear();

		bool Contains(ICommandBarItem item);

		int IndexOf(ICommandBarItem item);

		ICommandBarItem this[int index] { get; }

		ICommandBarSeparator AddSeparator();

		ICommandBarButton AddButton(string caption, EventHandler clickHandler);

		ICommandBarButton AddButton(string caption, EventHandler clickHandler, Keys keyBinding);

		ICommandBarButton AddButton(string caption, Image image, EventHandler clickHandler);

		ICommandBarButton AddButton(string caption, Image image, EventHandler clickHandler, Keys keyBinding);

		ICommandBarCheckBox AddCheckBox(string caption);

		ICommandBarCheckBox AddCheckBox(string caption, Keys keyBinding);

		ICommandBarCheckBox AddCheckBox(string caption, Image image);

		ICommandBarCheckBox AddCheckBox(string caption, Image image, Keys keyBinding);

		ICommandBarComboBox AddComboBox(string caption, ComboBox comboBox);

		ICommandBarMenu AddMenu(string identifier, string caption);

		ICommandBarMenu AddMenu(string identifier, string caption, Image image);

		ICommandBarButton InsertButton(int index, string caption, EventHandler clickHandler);

		ICommandBarButton InsertButton(int index, string caption, EventHandler clickHandler, Keys keyBinding);

		ICommandBarButton InsertButton(int index, string caption, Image image, EventHandler clickHandler);

		ICommandBarButton InsertButton(int index, string caption, Image image, EventHandler clickHandler, Keys keyBinding);

		ICommandBarCheckBox InsertCheckBox(int index, string caption);

		ICommandBarMenu InsertMenu(int index, string identifier, string caption);

		ICommandBarSeparator InsertSeparator(int index);
	}

	public interface ICommandBarManager
	{
		ICommandBarCollection CommandBars { get; }
	}

	/// <summary>
	/// Is both an ICommandBarItem and an ICommandBar; DropDown is a plain EventHandler event.
	/// </summary>
	public interface ICommandBarMenu : ICommandBarItem, INotifyPropertyChanged, ICommandBar
	{
		event EventHandler DropDown;
	}

	public interface ICommandBarSeparator : ICommandBarItem, INotifyPropertyChanged
	{
	}

	/// <summary>
	/// Values are strings keyed by string names; GetProperty and SetProperty each have a further
	/// overload with a defaultValue string.
	/// </summary>
	public interface IConfiguration : INotifyPropertyChanged
	{
		void Clear();

		bool HasProperty(string name);

		string GetProperty(string name);

		string GetProperty(string name, string defaultValue);

		void ClearProperty(string name);

		void SetProperty(string name, string value);

		void SetProperty(string name, string value, string defaultValue);
	}

	public interface IConfigurationManager
	{
		IConfiguration this[string name] { get; }
	}

	public interface IControlCollection : ICollection, IEnumerable
	{
		void Add(Control value);

		void Remove(Control value);

		bool Contains(Control value);

		Control this[int index] { get; }
	}

	public interface ILanguageCollection : ICollection, IEnumerable
	{
		Reflector.CodeModel.ILanguage this[int index] { get; }
	}

	/// <summary>
	/// Languages has no Add or Remove, leaving RegisterLanguage and UnregisterLanguage as the
	/// members here that take a language in.
	/// </summary>
	public interface ILanguageManager
	{
		event EventHandler ActiveLanguageChanged;

		Reflector.CodeModel.ILanguage ActiveLanguage { get; set; }

		ILanguageCollection Languages { get; }

		void RegisterLanguage(Reflector.CodeModel.ILanguage language);

		void UnregisterLanguage(Reflector.CodeModel.ILanguage language);
	}

	/// <summary>
	/// Raised by command bar items and configurations when one of their properties changes.
	/// </summary>
	public interface INotifyPropertyChanged
	{
		/// <summary>
		/// Inside namespace Reflector the unqualified name INotifyPropertyChanged binds to this
		/// interface rather than System.ComponentModel's, because members of the enclosing
		/// namespace are found before types imported by using directives.
		/// </summary>
		event PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>
	/// Load is handed a System.IServiceProvider, from which services are requested with GetService;
	/// Unload takes no arguments.
	/// </summary>
	public interface IPackage
	{
		void Load(IServiceProvider serviceProvider);

		void Unload();
	}

	public interface IPropertyPage
	{
		string Title { get; }

		void Commit();

		void Cancel();
	}

	public interface IPropertyPageCollection : ICollection, IEnumerable
	{
		void Add(IPropertyPage value);

		void Insert(int index, IPropertyPage value);

		void Remove(IPropertyPage value);

		void RemoveAt(int index);

		IPropertyPage this[int index] { get; }
	}

	public interface IPropertyPageManager
	{
		IPropertyPageCollection OptionsPages { get; }
	}

	public interface IStatusBar
	{
		string Text { get; set; }

		IControlCollection Controls { get; }
	}

	/// <summary>
	/// Each method takes a code model object and returns the same interface type; the bool
	/// arguments are named after the child lists or bodies at that level, and
	/// TranslateTypeDeclaration alone takes two.
	/// </summary>
	public interface ITranslator
	{
		Reflector.CodeModel.IAssembly TranslateAssembly(Reflector.CodeModel.IAssembly value, bool moduleList);

		Reflector.CodeModel.IModule TranslateModule(Reflector.CodeModel.IModule value, bool typeDeclarationList);

		Reflector.CodeModel.IAssemblyReference TranslateAssemblyReference(Reflector.CodeModel.IAssemblyReference value);

		Reflector.CodeModel.IModuleReference TranslateModuleReference(Reflector.CodeModel.IModuleReference value);

		Reflector.CodeModel.INamespace TranslateNamespace(Reflector.CodeModel.INamespace value, bool memberDeclarationList);

		Reflector.CodeModel.ITypeDeclaration TranslateTypeDeclaration(Reflector.CodeModel.ITypeDeclaration value, bool memberDeclarationList, bool methodDeclarationBody);

		Reflector.CodeModel.IFieldDeclaration TranslateFieldDeclaration(Reflector.CodeModel.IFieldDeclaration value);

		Reflector.CodeModel.IMethodDeclaration TranslateMethodDeclaration(Reflector.CodeModel.IMethodDeclaration value);

		Reflector.CodeModel.IPropertyDeclaration TranslatePropertyDeclaration(Reflector.CodeModel.IPropertyDeclaration value);

		Reflector.CodeModel.IEventDeclaration TranslateEventDeclaration(Reflector.CodeModel.IEventDeclaration value);
	}

	public interface ITranslatorManager
	{
		ITranslator CreateDisassembler(string documentation, string optimization);
	}

	public interface IWindow
	{
		string Caption { get; }

		Control Content { get; }

		bool Visible { get; set; }

		void Focus();
	}

	/// <summary>
	/// Add takes the identifier, content Control and caption and returns the IWindow; Remove and
	/// the indexer find windows by the same identifier.
	/// </summary>
	public interface IWindowCollection : ICollection, IEnumerable
	{
		Reflector.IWindow Add(string identifier, Control content, string caption);

		void Remove(string identifier);

		IWindow this[string identifier] { get; }
	}

	/// <summary>
	/// CommandBarManager is typed as Control, not ICommandBarManager; Load and Closed are plain
	/// EventHandler events.
	/// </summary>
	public interface IWindowManager
	{
		event EventHandler Load;

		event EventHandler Closed;

		void Activate();

		void Close();

		void ShowMessage(string message);

		IWindowCollection Windows { get; }

		IStatusBar StatusBar { get; }

		Control CommandBarManager { get; set; }

		Control Content { get; set; }

		bool Visible { get; set; }
	}
}
