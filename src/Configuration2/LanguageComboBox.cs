/*
 * Drop-down list that mirrors a LanguageManager's languages and keeps its selection and the
 * manager's active language in step both ways. Registration changes rebuild the items,
 * active-language changes only move the selection, and choosing an item sets the active language.
 * Items map to the manager's Languages by index, so both must stay in the same order.
 */
using System;
using System.Windows.Forms;

namespace Configuration2
{
    internal sealed partial class LanguageComboBox : ComboBox
    {
        private LanguageManager listener;

        public LanguageComboBox( LanguageManager listener )
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Width = 90;
            this.listener = listener;
			listener.ActiveLanguageChanged += new EventHandler( this.OnActiveLanguageChanged );
			listener.LanguageRegistered += new EventHandler( this.OnLanguagesChanged );
			listener.LanguageUnregistered += new EventHandler( this.OnLanguagesChanged );
			this.UpdateLanguageBox();
		}

        protected override void OnSelectedIndexChanged( EventArgs args )
        {
			Reflector.CodeModel.ILanguage language = listener.Languages[ this.SelectedIndex ];
			// Skips the write when the selection moved because the active language changed, so
			// SelectActiveLanguage does not set the same language back.
			if ( language != listener.ActiveLanguage )
			{
				listener.ActiveLanguage = language;
			}
			base.OnSelectedIndexChanged( args );
		}

		private void OnActiveLanguageChanged( object sender, EventArgs e )
		{
			this.SelectActiveLanguage();
		}

		private void OnLanguagesChanged( object sender, EventArgs e )
		{
			this.UpdateLanguageBox();
		}

		private void UpdateLanguageBox()
		{
			this.Items.Clear();
			foreach ( Reflector.CodeModel.ILanguage language in listener.Languages )
			{
				this.Items.Add( language.Name );
			}
			this.SelectActiveLanguage();
		}

		private void SelectActiveLanguage()
		{
			for ( int i = 0; i < listener.Languages.Count; i++ )
			{
				if ( listener.Languages[ i ] == listener.ActiveLanguage )
				{
					this.SelectedIndex = i;
				}
			}
		}
    }
}
