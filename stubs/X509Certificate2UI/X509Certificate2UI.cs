// Stand-in for the Windows certificate picker (X509Certificate2UI of System.Security, the cryptui dialog).
// Mono's System.Security throws NotImplementedException there and no package serves that dialog, so off Windows
// this picks without asking what a user could pick: the first certificate offered for SingleSelection, all of them
// for MultiSelection, and an empty collection when none is offered.
namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag
    {
        SingleSelection = 0,
        MultiSelection = 1
    }

    public static class X509Certificate2UI
    {
        /// <summary>
        /// The title and message are ignored; the Windows dialog shows them to the user while it
        /// asks.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            var selected = new X509Certificate2Collection();
            if (selectionFlag == X509SelectionFlag.MultiSelection)
            {
                selected.AddRange(certificates);
            }
            else if (certificates.Count > 0)
            {
                selected.Add(certificates[0]);
            }
            return selected;
        }
    }
}
