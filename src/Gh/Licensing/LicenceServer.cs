using System;
using System.IO;
using System.Net;
using System.Text;
using Eel.Core.Licensing;

namespace Eel.Gh.Licensing
{
  /// <summary>
  /// Lemon Squeezy's public licence API. No SDK: three form-encoded POSTs, answered as JSON.
  /// </summary>
  /// <remarks>
  /// Nothing in here says what to tell the user or whether activation should be kept.
  /// <see cref="LemonSqueezy.Read"/> does that once, for every caller.
  /// </remarks>
  internal static class LicenceServer
  {
    // EEL_LICENCE_SERVER points the calls at another server, read each time one is made.
    static string Base => Environment.GetEnvironmentVariable("EEL_LICENCE_SERVER") ?? "https://api.lemonsqueezy.com/v1/licenses/";
    const int TimeoutMs = 15000;

    public static LicenceReply Activate(string key, string instanceName) =>
      Post("activate", "activated", "license_key", key, "instance_name", instanceName);

    public static LicenceReply Validate(string key, string instanceId) =>
      Post("validate", "valid", "license_key", key, "instance_id", instanceId);

    public static LicenceReply Deactivate(string key, string instanceId) =>
      Post("deactivate", "deactivated", "license_key", key, "instance_id", instanceId);

    static LicenceReply Post(string endpoint, string okField, params string[] fields)
    {
      try
      {
        var form = new StringBuilder();
        // Fields come as name, value pairs; a trailing name without a value is dropped by the i +
        // 1 bound.
        for (int i = 0; i + 1 < fields.Length; i += 2)
        {
          if (form.Length > 0) form.Append('&');
          // A null value is sent as an empty field rather than omitted, so the server still sees
          // the name.
          form.Append(Uri.EscapeDataString(fields[i])).Append('=').Append(Uri.EscapeDataString(fields[i + 1] ?? string.Empty));
        }
        var body = Encoding.UTF8.GetBytes(form.ToString());

        var request = (HttpWebRequest)WebRequest.Create(Base + endpoint);
        request.Method = "POST";
        request.Accept = "application/json";
        request.ContentType = "application/x-www-form-urlencoded";
        request.UserAgent = "Eel for Grasshopper";
        // Timeout covers connecting and the response; ReadWriteTimeout covers the streams. Each
        // waits at most 15 seconds.
        request.Timeout = TimeoutMs;
        request.ReadWriteTimeout = TimeoutMs;
        request.ContentLength = body.Length;

        using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);

        using (var response = (HttpWebResponse)request.GetResponse())
          return LemonSqueezy.Read((int)response.StatusCode, Read(response), okField);
      }
      catch (WebException failed) when (failed.Response is HttpWebResponse rejected)
      {
        // The API answers licensing outcomes with a 4xx whose body is the whole story.
        using (rejected) return LemonSqueezy.Read((int)rejected.StatusCode, Read(rejected), okField);
      }
      catch
      {
        // Any other failure, including DNS, TLS or a timeout, is reported as the server being
        // unreachable rather than as a rejected key.
        return LicenceReply.Unreachable();
      }
    }

    static string Read(HttpWebResponse response)
    {
      try
      {
        using (var stream = response.GetResponseStream())
        {
          // A null body is passed on to LemonSqueezy.Read, which then decides the outcome from the
          // status code alone.
          if (stream == null) return null;
          using (var reader = new StreamReader(stream, Encoding.UTF8)) return reader.ReadToEnd();
        }
      }
      catch
      {
        return null;
      }
    }
  }
}
