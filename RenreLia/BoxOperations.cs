using System;
using System.IO;
using System.Net;
using RestSharp;
using LanreviaLogHandler;

namespace RenreLia
{
    public class BoxOperations
    {
        #region Public Methods

        public BoxOperations()
        {

        }

        /// <summary>
        /// Uploads into folder id 0, the root folder. A Conflict gives what the retry under a new
        /// name gives; any status other than Created or Conflict, or a logged exception, returns
        /// false.
        /// </summary>
        public static bool AddFile(string accessToken, string fileName, byte[] fileContent)
        {
            bool result = false;
            try
            {
                var client = new RestClient(Properties.Settings.Default.BoxUploadUrl);
                var request = new RestRequest("/files", Method.POST);
                request.AddParameter("parent_id", 0);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddFile(fileName, fileContent, fileName);
                // Above 25,000,000 bytes both timeouts become 150000 ms (150 s).
                if (fileContent.Length > 25000000)
                {
                    client.Timeout = 150000;
                    request.Timeout = 150000;
                }
                var response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.Created)
                {
                    result = true;
                }
                else if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    // file name exists
                    fileName = Path.GetFileNameWithoutExtension(fileName) + "_repeatedFile" + Path.GetExtension(fileName);
                    // "report.pdf" is retried as "report_repeatedFile.pdf"; each further conflict
                    // appends the suffix again.
                    result = AddFile(accessToken, fileName, fileContent);
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return result;
        }
        #endregion
    }
}
