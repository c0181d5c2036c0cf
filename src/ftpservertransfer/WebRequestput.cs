using System;
using System.IO;
using System.Net;

namespace ftpservertransfer
{
    // The maker's upload to the database server's transfer area: a PUT through .NET's WebRequest of a local file
    // under the name the server is to see. With no server given, the area is BENTOCLIENT_TRANSFER (an ftp:// or
    // file:// address), by default the folder bentoclient-transfer under the system temp folder of this machine.
    public static class WebRequestput
    {
        public static void Serverfileupload(string tcServer, string tcLocalfile, string tcRemotefile, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                string lcServer = string.IsNullOrEmpty(tcServer) ? Environment.GetEnvironmentVariable("BENTOCLIENT_TRANSFER") ?? Path.Combine(Path.GetTempPath(), "bentoclient-transfer") : tcServer;
                Uri loArea = new Uri(lcServer.TrimEnd('/') + "/");
                if (loArea.IsFile)
                {
                    Directory.CreateDirectory(loArea.LocalPath);
                }
#pragma warning disable SYSLIB0014
                WebRequest loRequest = WebRequest.Create(new Uri(loArea, tcRemotefile));
#pragma warning restore SYSLIB0014
                loRequest.Method = "PUT";
                using (FileStream loFile = File.OpenRead(tcLocalfile))
                using (Stream loStream = loRequest.GetRequestStream())
                {
                    loFile.CopyTo(loStream);
                }
                loRequest.GetResponse().Close();
                loLdcommon.gcErrormessage = "OK " + tcRemotefile + " uploaded";
            }
            catch (Exception loException)
            {
                loLdcommon.gcErrormessage = "Upload of " + tcLocalfile + " failed: " + loException.Message;
            }
        }
    }
}
