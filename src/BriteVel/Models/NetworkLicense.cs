/*
 * Immutable pairing of a display name with a URI, both set at construction.
 */
namespace BriteVel.Models
{
    using System;

    public class NetworkLicense
    {
        public string Name { get; }
        public Uri Uri { get; }

        public NetworkLicense(string name, Uri uri)
        {
            this.Name = name;
            this.Uri = uri;
        }
    }
}
