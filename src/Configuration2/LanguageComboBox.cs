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
			listener.LanguageChanging += new EventHandler( this.OnLanguageChanging );
			listener.LanguageChanged += new EventHandler( this.OnLanguageChanged );
			this.UpdateLanguageBox();
		}

        /// <summary>
        /// The combo box items are assumed to be in the same order as listener.Languages, so
        /// SelectedIndex maps straight to a language; -1 would throw here.
        /// </summary>
        protected override void OnSelectedIndexChanged( EventArgs args )
        {
			Reflector.CodeModel.ILanguage language = listener.Languages[ this.SelectedIndex ];
			// Only assigns on a real change, so that setting the selection from
			// OnActiveLanguageChanged does not set the same language again.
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
    }
}
