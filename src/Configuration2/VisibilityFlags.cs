/*
 * Reports six visibility settings for the code model through read-only properties backed by fields
 * that start as true. No member here assigns them after construction, so each property returns
 * true.
 */
using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	sealed class VisibilityFlags : Reflector.CodeModel.IVisibilityConfiguration {
		public bool Public {
			get{return this.isPublic;}
		}

		public bool Private {
			get{return this.isPrivate;}
		}

		public bool Family {
			get{return this.isFamily;}
		}

		public bool Assembly {
			get{return this.isAssembly;}
		}

		public bool FamilyAndAssembly {
			get{return this.isFamilyAndAssembly;}
		}

		public bool FamilyOrAssembly {
			get{return this.isFamilyOrAssembly;}
		}

		/// <summary>
		/// Leaves all six flags at true, and LoadConfiguration may attach a section afterwards.
		/// </summary>
		public VisibilityFlags()
		{
		}

		/// <summary>
		/// Keeps the section the flags belong to.
		/// </summary>
		public void LoadConfiguration(Reflector.IConfiguration configuration)
		{
			this._configuration = configuration;
		}

		//Reflector.CodeModel.IVisibilityConfiguration Members
		private bool isPublic=true;
		private bool isPrivate=true;
		private bool isFamily=true;
		private bool isAssembly=true;
		private bool isFamilyAndAssembly=true;
		private bool isFamilyOrAssembly=true;

		private Reflector.IConfiguration _configuration;
	}
}
