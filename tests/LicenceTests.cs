/*
 * Tests activation end to end against a local server, and the licence rules underneath it that
 * need no network. These rules cover the freshness and ownership policy, key normalisation, how
 * activation and validation replies update a saved record, the record's text form, how HTTP
 * replies are classified, and the machine fingerprint. Most facts call the policy and record
 * functions directly with a fixed clock, so results do not depend on the real time. Only the first
 * fact goes through Licence and the network, pointing it at a loopback address through an
 * environment variable that it clears afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Eel.Core.Licensing;
using Eel.Gh.Licensing;
using LicenceStandIn;
using Xunit;

namespace Eel.Tests
{
    /// <summary>Activation against the refusing stand-in, and the rules the licence rests on.</summary>
    public class LicenceTests
    {
        /// <summary>
        /// The answer arrives asynchronously, so messages are pumped until the callback has run and
        /// Licence is idle; if 20 seconds pass first, the assert reports that there was no answer.
        /// </summary>
        static string Activate(string key)
        {
            string message = null;
            bool done = false;
            Licence.Activate(key, m => { message = m; done = true; });
            Host.Until(() => done && !Licence.Busy);
            Assert.True(done, "activation never answered");
            return message;
        }

        [Fact]
        public void ActivationShowsTheServersRefusalOrThatItCannotBeReached()
        {
            var editor = Host.Editor;
            // Binding to port 0 takes a free port from the OS, and stopping the listener leaves
            // nothing on it, so the address answers only while the refusing server listens there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "http://127.0.0.1:" + port + "/v1/licenses/";
            // Licence takes its server address from this variable for the duration of the fact.
            Environment.SetEnvironmentVariable("EEL_LICENCE_SERVER", address);
            try
            {
                // A blank key is turned away before any request is made.
                Assert.StartsWith("That doesn't look like a licence key", Activate("  "));
                // While the refusing server runs, its error is shown capitalised with a full stop;
                // once it is disposed, the same key cannot connect.
                using (new RefusingLicenceServer(address))
                    Assert.Equal("License_key not found.", Activate("ABCD-1234-EFGH-5678"));
                Assert.StartsWith("Couldn't reach the licence server.", Activate("ABCD-1234-EFGH-5678"));
                // Neither failure leaves a licence that allows use or an activation.
                Assert.False(Licence.Allows);
                Assert.False(Licence.HasActivation);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EEL_LICENCE_SERVER", null);
            }
        }

        static readonly DateTime Now = new DateTime(2026, 6, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds a record for store 7, product 9 and machine m, last validated the given number of
        /// days before Now; a negative count puts validation in the future.
        /// </summary>
        static LicenceRecord Activated(double daysAgo) => new LicenceRecord
        {
            Key = "KEY-12345678", InstanceId = "i1", Email = "a@b.example", StoreId = 7, ProductId = 9,
            Machine = "m", ActivatedUtc = Now.AddDays(-40), ValidatedUtc = Now.AddDays(-daysAgo),
        };

        [Fact]
        public void PolicyAllowsOnlyAFreshLicenceForThisProductAndMachine()
        {
            Assert.False(LicencePolicy.Evaluate(null, "m", Now, 7, 9).Allows);

            // At 2 days no check is needed; at 10 days use is allowed but a check is due; at 31
            // days the licence is overdue and refused; and a validation 3 days ahead of the clock
            // is allowed but marked due.
            var fresh = LicencePolicy.Evaluate(Activated(2), "m", Now, 7, 9);
            Assert.True(fresh.Allows && !fresh.NeedsCheck);
            Assert.Equal("Licensed to a@b.example", fresh.Summary);
            var due = LicencePolicy.Evaluate(Activated(10), "m", Now, 7, 9);
            Assert.True(due.Allows && due.NeedsCheck);
            var overdue = LicencePolicy.Evaluate(Activated(31), "m", Now, 7, 9);
            Assert.Equal(LicenceKind.CheckOverdue, overdue.Kind);
            Assert.False(overdue.Allows);
            var clockBack = LicencePolicy.Evaluate(Activated(-3), "m", Now, 7, 9);
            Assert.True(clockBack.Allows && clockBack.NeedsCheck);

            // A record from another machine or for another product gets its own note explaining
            // the refusal.
            Assert.Equal("This licence was activated on a different computer.", LicencePolicy.Evaluate(Activated(2), "other", Now, 7, 9).Note);
            Assert.StartsWith("The saved licence is for a different product.", LicencePolicy.Evaluate(Activated(2), "m", Now, 7, 8).Note);
            // Without either timestamp, the record is refused.
            var stampless = Activated(2);
            stampless.ActivatedUtc = stampless.ValidatedUtc = null;
            Assert.False(LicencePolicy.Evaluate(stampless, "m", Now, 7, 9).Allows);
        }

        [Fact]
        public void KeysAreNormalisedOrRefused()
        {
            // Quotes, spaces and the line break are stripped; an underscore, a non-ASCII letter,
            // the shorter ABC-123, 129 characters and null are all refused.
            Assert.Equal("ABCD-1234", LicencePolicy.NormaliseKey(" \"ABCD -\n1234' "));
            Assert.Null(LicencePolicy.NormaliseKey("ABCD_1234"));
            Assert.Null(LicencePolicy.NormaliseKey("ÄBCD-1234"));
            Assert.Null(LicencePolicy.NormaliseKey("ABC-123"));
            Assert.Null(LicencePolicy.NormaliseKey(new string('A', 129)));
            Assert.Null(LicencePolicy.NormaliseKey(null));
        }

        [Fact]
        public void ActivationKeepsOnlyAnAcceptedKeyForThisProduct()
        {
            var empty = new LicenceRecord();
            // A refusal's error is capitalised and given a full stop, a refusal without an error
            // gets a generic message, and a null reply reads as no connection.
            LicencePolicy.AfterActivation(empty, new LicenceReply { Kind = LicenceReplyKind.Refused, Error = "license key disabled" }, "K", "m", Now, 7, 9, out string message);
            Assert.Equal("License key disabled.", message);
            LicencePolicy.AfterActivation(empty, new LicenceReply { Kind = LicenceReplyKind.Refused }, "K", "m", Now, 7, 9, out message);
            Assert.Equal("That key wasn't accepted.", message);
            LicencePolicy.AfterActivation(empty, null, "K", "m", Now, 7, 9, out message);
            Assert.StartsWith("Couldn't reach", message);

            var accepted = new LicenceReply { Kind = LicenceReplyKind.Accepted, InstanceId = "i", StoreId = 7, ProductId = 9, Email = "e@x.example" };
            // Store 0 and product 0 do not match the reply's 7 and 9, so the key is not kept.
            LicencePolicy.AfterActivation(empty, accepted, "K", "m", Now, 0, 0, out message);
            Assert.Equal("That key is for a different product.", message);
            // Acceptance clears the earlier revocation and stamps validation with Now, while the
            // failed calls leave the empty record without an activation.
            var record = LicencePolicy.AfterActivation(new LicenceRecord { Revoked = "old" }, accepted, "K", "m", Now, 7, 9, out message);
            Assert.Null(message);
            Assert.True(record.HasActivation);
            Assert.Null(record.Revoked);
            Assert.Equal(Now, record.ValidatedUtc);
            Assert.False(empty.HasActivation);
        }

        [Fact]
        public void ValidationClearsARefusedKeyAndWaitsOutAnOutage()
        {
            var record = Activated(10);
            // An unreachable server leaves the validation time unchanged, a refusal removes the
            // activation with a revoked note, acceptance restamps it and keeps the email, and a
            // store mismatch drops the activation.
            Assert.Equal(record.ValidatedUtc, LicencePolicy.AfterValidation(record, LicenceReply.Unreachable(), Now, 7, 9).ValidatedUtc);
            var refused = LicencePolicy.AfterValidation(record, new LicenceReply { Kind = LicenceReplyKind.Refused }, Now, 7, 9);
            Assert.False(refused.HasActivation);
            Assert.Equal("Your licence is no longer valid.", refused.Revoked);
            var confirmed = LicencePolicy.AfterValidation(record, new LicenceReply { Kind = LicenceReplyKind.Accepted, StoreId = 7, ProductId = 9 }, Now, 7, 9);
            Assert.Equal(Now, confirmed.ValidatedUtc);
            Assert.Equal("a@b.example", confirmed.Email);
            Assert.False(LicencePolicy.AfterValidation(record, new LicenceReply { Kind = LicenceReplyKind.Accepted, StoreId = 1, ProductId = 9 }, Now, 7, 9).HasActivation);
        }

        [Fact]
        public void RecordRoundTripsAndRejectsForeignText()
        {
            var record = Activated(1);
            // A line break and a backslash in the name must survive the escaping in Write.
            record.CustomerName = "Ann\nLee \\ Co";
            var back = LicenceRecord.Parse(record.Write());
            Assert.Equal(record.Write(), back.Write());
            Assert.Equal("Ann\nLee \\ Co", back.CustomerName);
            Assert.Equal(record.ValidatedUtc, back.ValidatedUtc);

            // Text without the header gives no activation; with it, unreadable dates or numbers
            // leave the defaults and a line with an empty name is skipped.
            Assert.False(LicenceRecord.Parse("key=K\ninstance=i").HasActivation);
            var odd = LicenceRecord.Parse(LicenceRecord.Header + "\r\nkey=K\r\ninstance=i\r\nvalidated=soon\r\nstore=x\r\n=skipped");
            Assert.Equal("i", odd.InstanceId);
            Assert.Null(odd.ValidatedUtc);
            Assert.Equal(0, odd.StoreId);
        }

        [Fact]
        public void RepliesAreReadAsAcceptedRefusedOrUnreachable()
        {
            // An activation body is read as accepted and carries its instance id, store and
            // activation limit.
            var accepted = LemonSqueezy.Read(200, "{\"activated\":true,\"license_key\":{\"status\":\"active\",\"activation_limit\":3},\"instance\":{\"id\":\"i9\"},\"meta\":{\"store_id\":7,\"product_id\":9,\"customer_email\":\"e@x.example\"}}", LemonSqueezy.ActivateField);
            Assert.Equal(LicenceReplyKind.Accepted, accepted.Kind);
            Assert.Equal("i9", accepted.InstanceId);
            Assert.Equal(7, accepted.StoreId);
            Assert.Equal(3, accepted.ActivationLimit);

            // The error text is trimmed, and a valid reply whose key status is expired is still
            // refused, with a message of its own.
            var refused = LemonSqueezy.Read(404, "{\"activated\":false,\"error\":\" license_key not found \"}", LemonSqueezy.ActivateField);
            Assert.Equal(LicenceReplyKind.Refused, refused.Kind);
            Assert.Equal("license_key not found", refused.Error);
            var expired = LemonSqueezy.Read(200, "{\"valid\":true,\"license_key\":{\"status\":\"expired\"}}", LemonSqueezy.ValidateField);
            Assert.Equal(LicenceReplyKind.Refused, expired.Kind);
            Assert.Equal("this licence key is expired", expired.Error);

            // A server error, a non-JSON body, a 422 on deactivation and an unknown field name all
            // read as unreachable rather than refused, which the validation rules above treat as
            // an outage that keeps the record.
            Assert.Equal(LicenceReplyKind.Unreachable, LemonSqueezy.Read(500, "{\"valid\":false}", LemonSqueezy.ValidateField).Kind);
            Assert.Equal(LicenceReplyKind.Unreachable, LemonSqueezy.Read(200, "<html>", LemonSqueezy.ValidateField).Kind);
            Assert.Equal(LicenceReplyKind.Unreachable, LemonSqueezy.Read(422, "{}", LemonSqueezy.DeactivateField).Kind);
            Assert.Equal(LicenceReplyKind.Unreachable, LemonSqueezy.Read(200, "{\"activated\":true}", "other").Kind);
        }

        [Fact]
        public void FingerprintIgnoresCaseAndSpaceButNotWhereThePartsSplit()
        {
            // Each part is trimmed and lower-cased before being hashed into 32 hex digits; where
            // the parts split changes the result, and null counts the same as an empty part.
            string print = MachineFingerprint.From(" Host ", "ID");
            Assert.Equal(print, MachineFingerprint.From("host", "id"));
            Assert.Matches("^[0-9a-f]{32}$", print);
            Assert.NotEqual(MachineFingerprint.From("ab", "c"), MachineFingerprint.From("a", "bc"));
            Assert.Equal(MachineFingerprint.From(null, "x"), MachineFingerprint.From("", "x"));
        }
    }
}
