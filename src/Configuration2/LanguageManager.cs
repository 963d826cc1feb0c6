/*
 * Keeps a list of registered code languages and tracks one of them as active. It raises an event
 * after each registration, each unregistration and each assignment of the active language.
 * Unregistering the active language moves the active slot to the first language left in the list.
 * The list is exposed through Languages, and the register methods are the ones that raise events.
 */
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
				this.language=value;
				// Raised on every assignment, even when the same language or null is set again.
				this.OnActiveLanguageChanged(System.EventArgs.Empty);
			}
		}

		public void RegisterLanguage(ILanguage language)
		{
			this.languages.Add(language);
			this.OnLanguageRegistered(System.EventArgs.Empty);
		}

		public void UnregisterLanguage(ILanguage language)
		{
			this.languages.Remove(language);
			this.OnLanguageUnregistered(System.EventArgs.Empty);
			// Checked only after the removal and after the LanguageUnregistered handlers have run.
			// With no languages left, the removed language stays active and no change event fires.
			if(language==this.ActiveLanguage && this.languages.Count!=0) {
				this.ActiveLanguage=this.languages[0];
			}
		}

		public event System.EventHandler LanguageRegistered {
			add { this.languageRegistered+=value; }
			remove { this.languageRegistered-=value; }
		}

		public event System.EventHandler LanguageUnregistered {
			add { this.languageUnregistered+=value; }
			remove { this.languageUnregistered-=value; }
		}

		private void OnActiveLanguageChanged(System.EventArgs e)
		{
			if(this.ActiveLanguageChanged!=null) {
				this.ActiveLanguageChanged(this, e);
			}
		}

		private void OnLanguageRegistered(System.EventArgs e)
		{
			if(this.languageRegistered!=null) {
				this.languageRegistered(this, e);
			}
		}

		private void OnLanguageUnregistered(System.EventArgs e)
		{
			if(this.languageUnregistered!=null) {
				this.languageUnregistered(this, e);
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
				// CollectionBase rejects null here with ArgumentNullException, and duplicates are
				// accepted.
				this.List.Add(language);
			}

			public void Remove(Reflector.CodeModel.ILanguage language)
			{
				// CollectionBase throws ArgumentException when the language is not in the list, so
				// UnregisterLanguage then raises no event.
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
