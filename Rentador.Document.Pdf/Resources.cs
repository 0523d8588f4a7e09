/*
 * Holds the error messages used by the PDF conversion. A ResourceManager for
 * "Rentador.Document.Pdf.Resources" in this assembly is created on first use and then reused. Each
 * property looks up one message by key in the current UI culture, and ResourceManager.GetString
 * returns null when a key is missing.
 */
namespace Rentador.Document.Pdf
{
    /// <summary>
    /// The messages of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on the first property read and the same instance is
                // reused afterwards.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Rentador.Document.Pdf.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string UnknownItemInProcessGd
        {
            get { return ResourceManager.GetString("UnknownItemInProcessGd"); }
        }

        internal static string UnknownItemInProcessGdTable
        {
            get { return ResourceManager.GetString("UnknownItemInProcessGdTable"); }
        }

        internal static string NumberFormatError
        {
            get { return ResourceManager.GetString("NumberFormatError"); }
        }

        internal static string ImportResourceNotFound
        {
            get { return ResourceManager.GetString("ImportResourceNotFound"); }
        }

        internal static string ImportFileNotFound
        {
            get { return ResourceManager.GetString("ImportFileNotFound"); }
        }
    }
}
