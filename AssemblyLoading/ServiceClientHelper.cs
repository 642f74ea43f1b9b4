using System;
using System.Collections.Specialized;
using System.Net;

namespace AssemblyLoading
{
    /// <summary>
    /// Client of the local helper service that copies a file to a place the program may not write
    /// to itself. The request goes to the service's address as a form post of the two paths; the
    /// copy counts as made when the service answers with success.
    /// </summary>
    public class ServiceClientHelper
    {
        private readonly string _address;

        public ServiceClientHelper(string address)
        {
            _address = address;
        }

        public bool CopySourceFileToDestination(string source, string destination)
        {
            if (string.IsNullOrEmpty(_address))
                return false;
            try
            {
                using (var client = new WebClient())
                {
                    client.UploadValues(_address, new NameValueCollection { { "source", source }, { "destination", destination } });
                    return true;
                }
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return false;
            }
        }
    }
}
