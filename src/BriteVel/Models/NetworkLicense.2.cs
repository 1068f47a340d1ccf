/*
 * Immutable pair of a display name and a URI, both set in the constructor and exposed read-only;
 * neither value is checked, so either may be null.
 */
using System;


namespace BriteVel.Models
{
    public class NetworkLicense
    {
        private readonly string _name;
        private readonly Uri _uri;

        public string Name
        {
            get { return _name; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public NetworkLicense(string name, Uri uri)
        {
            _name = name;
            _uri = uri;
        }
    }
}
