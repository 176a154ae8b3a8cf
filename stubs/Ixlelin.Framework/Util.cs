// Stand-in for the utilities of the Ixlelin framework (Ixlelin.Framework.Util).
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;

namespace Ixlelin.Framework.Util
{
    public static class ZZTrace
    {
        public static void Debug(string file, object message) { Trace.WriteLine(message, file); }
        public static void Error(string file, object message) { Trace.TraceError(file + ": " + message); }
    }

    public static class ZZGeneral
    {
        public static string XRequest(string name) { return HttpContext.Current.Request[name] ?? ""; }
        public static string XUID() { return Guid.NewGuid().ToString("N"); }
        public static string IPAddress() { return HttpContext.Current.Request.UserHostAddress; }
        public static StringBuilder ReadStream(string path) { return new StringBuilder(File.ReadAllText(path)); }
        public static string DbName() { return ConfigurationManager.AppSettings["DbName"]; }
        public static bool IsMobile() { return (HttpContext.Current.Request.UserAgent ?? "").Contains("Mobi"); }
        public static string XUrlEncode(string value) { return HttpUtility.UrlEncode(value); }
    }

    public static class Util
    {
        public static Assembly ReadAssembly(string path) { return Assembly.LoadFrom(path); }
    }
}
