/*
 * The running program's name and identifier, read from the entry assembly: AppName is its product
 * name (for example "SQLPro Studio"), AppIdentifier that name followed by the version.
 */
using System.Reflection;

namespace Jalsanix.Core
{
    public static class AppHelper
    {
        public static string AppName
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                AssemblyProductAttribute product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
                return string.IsNullOrWhiteSpace(product?.Product) ? assembly.GetName().Name : product.Product;
            }
        }

        public static string AppIdentifier
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return string.Format("{0} {1}", AppName, assembly.GetName().Version);
            }
        }
    }
}
