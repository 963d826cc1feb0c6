namespace CodeTransforms
{
	internal sealed class FeatureFlags
	{
		/// <summary>
		/// Defaults to true until SetFlag13 is called.
		/// </summary>
		public bool GetFlag13()
		{
			return flag13;
		}

		public void SetFlag13(bool value)
		{
			flag13 = value;
		}

		private bool flag13 = true;

		// The copier options are handed to ModelCopier as includeAssemblyDefinitions,
		// includeAssemblyReferences, includeModuleResources, includeModuleReferences and
		// includeDocumentation, with the same defaults as its field initializers.
		public bool CopierArgument1()
		{
			return copierArgument1;
		}

		public void cur(bool value)
		{
			copierArgument1 = value;
		}

		public bool CopierArgument2()
		{
			return copierArgument2;
		}

		public void cut(bool value)
		{
			copierArgument2 = value;
		}

		public bool CopierArgument3()
		{
			return copierArgument3;
		}

		public void cuv(bool value)
		{
			copierArgument3 = value;
		}

		public bool CopierArgument4()
		{
			return copierArgument4;
		}

		public void cux(bool value)
		{
			copierArgument4 = value;
		}

		public bool CopierArgument5()
		{
			return copierArgument5;
		}

		public void cuz(bool value)
		{
			copierArgument5 = value;
		}

		/// <summary>
		/// Off only for the one optimization setting that asks for the plain translation; the
		/// passes of ControlFlowSimplifier then do not run.
		/// </summary>
		public bool SimplifyControlFlow()
		{
			return simplifyControlFlow;
		}

		public void cvb(bool value)
		{
			simplifyControlFlow = value;
		}

		/// <summary>
		/// The calls to compiler-made call-site caches are rebuilt as dynamic expressions.
		/// </summary>
		public bool InliningDynamicExpression()
		{
			return inliningDynamicExpression;
		}

		public void SetInliningDynamicExpression(bool value)
		{
			inliningDynamicExpression = value;
		}

		public void cvh(bool value)
		{
			simplifyOptionalArguments = value;
		}

		public bool SimplifyLambdas()
		{
			return simplifyLambdas;
		}

		public void cvf(bool value)
		{
			simplifyLambdas = value;
		}

		public bool SimplifyQueries()
		{
			return simplifyQueries;
		}

		public void cvj(bool value)
		{
			simplifyQueries = value;
		}

		public bool SimplifyAutoProperties()
		{
			return simplifyAutoProperties;
		}

		public void cvl(bool value)
		{
			simplifyAutoProperties = value;
		}

		public bool SimplifyObjectInitializers()
		{
			return simplifyObjectInitializers;
		}

		public void cvn(bool value)
		{
			simplifyObjectInitializers = value;
		}

		private bool copierArgument1 = true;
		private bool copierArgument2 = true;
		private bool copierArgument3 = true;
		private bool copierArgument4 = true;
		private bool copierArgument5 = false;
		private bool simplifyControlFlow = true;
		private bool inliningDynamicExpression = true;
		private bool simplifyOptionalArguments = true;
		private bool simplifyLambdas = true;
		private bool simplifyQueries = true;
		private bool simplifyAutoProperties = true;
		private bool simplifyObjectInitializers = true;
	}

}
