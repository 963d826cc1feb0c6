using System;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;

namespace SampleAddin
{
	/// <summary>
	/// An add-in: a window, a menu with an item that shows the window, and a language. Unload
	/// takes them back.
	/// </summary>
	public sealed class SamplePackage : IPackage
	{
		private IWindowManager windowManager;
		private ICommandBar menuBar;
		private ICommandBarMenu menu;
		private ILanguageManager languageManager;
		private ILanguage language;

		public void Load(IServiceProvider serviceProvider)
		{
			this.windowManager = (IWindowManager)serviceProvider.GetService(typeof(IWindowManager));
			// The key "SampleAddin.Window" is how OnShowWindow finds the window and how Unload
			// removes it, so all three uses must stay the same.
			this.windowManager.Windows.Add("SampleAddin.Window", new TextBox(), "Sample Window");

			// The menu goes on the first command bar only, and the bar is kept so Unload removes
			// the menu from that same bar.
			this.menuBar = ((ICommandBarManager)serviceProvider.GetService(typeof(ICommandBarManager))).CommandBars[0];
			this.menu = this.menuBar.Items.AddMenu("SampleAddin.Menu", "Sample Add-in");
			this.menu.Items.AddButton("Show Sample Window", new EventHandler(this.OnShowWindow));

			this.languageManager = (ILanguageManager)serviceProvider.GetService(typeof(ILanguageManager));
			// Wraps the first registered language, so at least one language must be registered
			// before the add-in loads.
			this.language = new SampleLanguage(this.languageManager.Languages[0]);
			this.languageManager.RegisterLanguage(this.language);
		}

		public void Unload()
		{
			// Undoes Load in reverse order.
			this.languageManager.UnregisterLanguage(this.language);
			this.menuBar.Items.Remove(this.menu);
			this.windowManager.Windows.Remove("SampleAddin.Window");
		}

		private void OnShowWindow(object sender, EventArgs e)
		{
			this.windowManager.Windows["SampleAddin.Window"].Visible = true;
		}

		/// <summary>
		/// The program's first language under a name of its own.
		/// </summary>
		private sealed class SampleLanguage : ILanguage
		{
			private ILanguage inner;

			public SampleLanguage(ILanguage inner)
			{
				this.inner = inner;
			}

			public string Name
			{
				// Only the name differs; every other member is passed through to the wrapped
				// language.
				get { return "Sample"; }
			}

			public string FileExtension
			{
				get { return this.inner.FileExtension; }
			}

			public bool Translate
			{
				get { return this.inner.Translate; }
			}

			public ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				return this.inner.GetWriter(formatter, configuration);
			}
		}
	}
}
