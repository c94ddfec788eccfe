/*
 * Turns a licence service's HTTP status and JSON body into a LicenceReply. Read screens the
 * status, Parse deserializes the body into the private contract classes, and okField picks which
 * boolean flag counts as success. A disabled or expired key turns an apparent success into a
 * refusal, and anything not clearly yes or no becomes LicenceReply.Unreachable.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Eel.Core.Licensing
{
    /// <summary>
    /// Reads the licence service's answers: one JSON object per exchange. A reply
    /// is either accepted, refused by the server, or treated as unreachable, so that
    /// an outage is never mistaken for a refusal of the licence.
    /// </summary>
    public static class LemonSqueezy
    {
        /// <summary>
        /// These constants serve both as the okField values for Read and as the JSON member names
        /// on Body, so renaming one changes both.
        /// </summary>
        public const string ActivateField = "activated";
        public const string ValidateField = "valid";
        public const string DeactivateField = "deactivated";

        /// <summary>
        /// One exchange's answer. Statuses 200, 400, 404 and 422 are read from their
        /// body; every other status counts as unreachable.
        /// </summary>
        public static LicenceReply Read(int status, string body, string okField)
        {
            switch (status)
            {
                case 200:
                case 400:
                case 404:
                case 422:
                    // A null from Parse (blank, non-object or malformed body) makes even a 400 or
                    // 404 count as unreachable.
                    Body body_ = Parse(body);
                    if (body_ == null) return LicenceReply.Unreachable();

                    // An okField matching none of the three constants leaves ok null, so the reply
                    // can never be Accepted and is Refused only through an error or a dead key.
                    bool? ok = okField == ActivateField ? body_.Activated
                             : okField == ValidateField ? body_.Valid
                             : okField == DeactivateField ? body_.Deactivated
                             : (bool?)null;

                    var reply = new LicenceReply
                    {
                        Error = string.IsNullOrWhiteSpace(body_.Error) ? null : body_.Error.Trim(),
                        Status = body_.LicenseKey?.Status,
                        InstanceId = body_.Instance?.Id
                    };
                    reply.StoreId = body_.Meta?.StoreId ?? 0;
                    reply.ProductId = body_.Meta?.ProductId ?? 0;
                    reply.Email = body_.Meta?.CustomerEmail;
                    reply.CustomerName = body_.Meta?.CustomerName;
                    reply.ActivationLimit = body_.LicenseKey?.ActivationLimit;
                    reply.ActivationUsage = body_.LicenseKey?.ActivationUsage;

                    // A disabled or expired key is refused.
                    bool dead = reply.Status == "disabled" || reply.Status == "expired";

                    // Example: status 400 with activated true fails this test; with no error and a
                    // live key it falls through to Unreachable.
                    if (status == 200 && ok == true && !dead)
                    {
                        reply.Kind = LicenceReplyKind.Accepted;
                        return reply;
                    }
                    if (ok == false || reply.Error != null || dead)
                    {
                        reply.Kind = LicenceReplyKind.Refused;
                        // A dead key without a server error still gets a message, e.g. status
                        // "expired" gives "this licence key is expired".
                        if (reply.Error == null && dead) reply.Error = "this licence key is " + reply.Status;
                        return reply;
                    }
                    // Reached when the body parses but says neither yes nor no, e.g. status 422
                    // with no flag and no error.
                    return LicenceReply.Unreachable();

                default:
                    // Any other status is not a rejection of the key.
                    return LicenceReply.Unreachable();
            }
        }

        static Body Parse(string json)
        {
            // The '{' check keeps non-object text such as HTML pages away from the serializer; the
            // untrimmed string is what gets deserialized.
            if (string.IsNullOrWhiteSpace(json)) return null;
            string text = json.TrimStart();
            if (text.Length == 0 || text[0] != '{') return null;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(Body));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                    return serializer.ReadObject(stream) as Body;
            }
            catch
            {
                // Any deserialization failure becomes null and so an unreachable reply.
                return null;
            }
        }

        /// <summary>
        /// Nullable members keep an absent field distinct from false or zero.
        /// </summary>
        [DataContract]
        sealed class Body
        {
            [DataMember(Name = ActivateField)] public bool? Activated;
            [DataMember(Name = ValidateField)] public bool? Valid;
            [DataMember(Name = DeactivateField)] public bool? Deactivated;
            [DataMember(Name = "error")] public string Error;
            [DataMember(Name = "license_key")] public Key LicenseKey;
            [DataMember(Name = "instance")] public Instance Instance;
            [DataMember(Name = "meta")] public Meta Meta;
        }

        [DataContract]
        sealed class Key
        {
            [DataMember(Name = "status")] public string Status;
            [DataMember(Name = "activation_limit")] public int? ActivationLimit;
            [DataMember(Name = "activation_usage")] public int? ActivationUsage;
        }

        [DataContract]
        sealed class Instance
        {
            [DataMember(Name = "id")] public string Id;
        }

        [DataContract]
        sealed class Meta
        {
            [DataMember(Name = "store_id")] public long? StoreId;
            [DataMember(Name = "product_id")] public long? ProductId;
            [DataMember(Name = "customer_name")] public string CustomerName;
            [DataMember(Name = "customer_email")] public string CustomerEmail;
        }
    }
}
