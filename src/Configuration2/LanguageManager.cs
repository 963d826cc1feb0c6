using System;
using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	sealed partial class LanguageManager : ILanguageManager {
		public LanguageManager()
		{
		}

		//ILanguageManager Members
		public event System.EventHandler ActiveLanguageChanged;
		private System.EventHandler languageRegistered;
		private System.EventHandler languageUnregistered;
		private ILanguage language=null;

		public ILanguage ActiveLanguage {
			get {
				return this.language;
			}
			set {
				// Raised on every assignment, even when the same language or null is set again.
				this.language=value;
				this.__n4725a3f77be14b6a22342bd6(System.EventArgs.Empty);
			}
		}

		public void RegisterLanguage(ILanguage language)
		{
			this.languages.Add(language);
			this.__nb0af3f1b4ede624e89e3690b(System.EventArgs.Empty);
		}

		public void UnregisterLanguage(ILanguage language)
		{
			// Removing a language that is not registered changes nothing but still raises the
			// unregistered event.
			this.languages.Remove(language);
			this.__nabc4aa08734c9e022a60e6d8(System.EventArgs.Empty);
			// Falls back to the first remaining language; if the list is now empty, the removed
			// language stays active.
			if(language==this.ActiveLanguage && this.languages.Count!=0) {
				this.ActiveLanguage=this.languages[0];
			}
		}

		public ILanguageCollection Languages {
			get {
				return this.languages;
			}
		}

		//Classes
		private sealed class LanguageCollection : System.Collections.CollectionBase, ILanguageCollection {
			public void Add(Reflector.CodeModel.ILanguage language)
			{
				this.List.Add(language);
			}

			public void Remove(Reflector.CodeModel.ILanguage language)
			{
				this.List.Remove(language);
			}

			public Reflector.CodeModel.ILanguage this[int index] {
				get {
					return (Reflector.CodeModel.ILanguage)this.List[index];
				}
			}
		}

		private LanguageCollection languages=new LanguageManager.LanguageCollection();
	}
}
