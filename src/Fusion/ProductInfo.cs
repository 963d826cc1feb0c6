using System.Reflection;

namespace Fusion
{
	/// <summary>
	/// The product's name, from the program assembly's product attribute.
	/// </summary>
	internal sealed class ProductInfo
	{
		private ProductInfo()
		{
		}

		public static string atm()
		{
			Assembly assembly = typeof(ProductInfo).Assembly;
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			if (attributes.Length != 0)
			{
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
			return assembly.GetName().Name;
		}
	}
}
