/*
 * Builds a translator from a language name and a version, taking either one from a configuration
 * section when it is null or empty. The name decides one flag. A version equal to one given string
 * clears a single flag. Any other version sets that flag and then clears further flags for each
 * threshold it sorts before.
 */
using System;
using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	sealed class TranslatorManager : ITranslatorManager {
		public TranslatorManager(IConfigurationManager configurationManager)
		{
			this._configurationManager=configurationManager;
		}


	//ITranslatorManager Members
	public Reflector.ITranslator CreateDisassembler(string codeName,string codeVersion)
	{
		if(codeName==null || codeName.Length==0) {
			IConfiguration configuration=this._configurationManager[Resources2.StringTable.adu(10840)];
			codeName=configuration.GetProperty(Resources2.StringTable.adu(23909),Resources2.StringTable.adu(23930));
		}
		if(codeVersion==null || codeVersion.Length==0) {
			IConfiguration configuration=this._configurationManager[Resources2.StringTable.adu(10840)];
			codeVersion=configuration.GetProperty(Resources2.StringTable.adu(11379),Resources2.StringTable.adu(11396));
		}

		CodeTransforms.FeatureFlags c=new CodeTransforms.FeatureFlags();

		if(codeName==Resources2.StringTable.adu(23943)) {
			c.cuz(true);
		}else{
			c.cuz(false);
		}

		if(codeVersion==Resources2.StringTable.adu(21817)) {
			c.cvb(false);
		}else{
			c.cvb(true);

			// String.CompareTo compares the version as culture-sensitive text, not as a number.
			// The three thresholds are checked independently, so all of them can apply.
			if(codeVersion.CompareTo(Resources2.StringTable.adu(23953))==-1) {
				c.SetFlag13(false);
			}

			if(codeVersion.CompareTo(Resources2.StringTable.adu(23948))==-1) {
				c.cvf(false);
				c.cvj(false);
				c.cvl(false);
				c.cvn(false);
			}

			if(codeVersion.CompareTo(Resources2.StringTable.adu(11396))==-1) {
				c.SetInliningDynamicExpression(false);
				c.cvh(false);
			}
		}

		return new CodeModelTranslator(c);
	}
	private IConfigurationManager _configurationManager;
	}
}
