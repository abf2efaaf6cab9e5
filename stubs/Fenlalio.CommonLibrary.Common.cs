// Stand-in for the Fenlalio common library's settings: the host's appSettings.
using System.Configuration;

namespace Fenlalio.CommonLibrary.Common
{
    public enum ApplicationNamesEnum
    {
        PortalBusinessLayer
    }

    public static class CommonSettings
    {
        public static string ApplicationName => ConfigurationManager.AppSettings["ApplicationName"];
        public static string SystemUserCode => ConfigurationManager.AppSettings["SystemUserCode"];
        public static string SystemCompanyCode => ConfigurationManager.AppSettings["SystemCompanyCode"];
    }
}
