/*
 * Runs CommHandler against a local HttpListener to check request signing, response checks, error
 * states and retries. The constructor takes a free port, starts the listener on it and serves in
 * the background. Serve records each request's query and body in arrival order and replies with
 * whatever answer gives for that request's index. Client exposes the protected send with this url
 * and a fixed session id. Replies are signed like requests: the JSON followed by a SHA-1 hex of
 * JSON, session id and salt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using library.io;
using UnityEngine;
using Xunit;

public class CommTests : EngineTest
{
    private const string Salt = "YOUR_SALT_HERE";
    private const string Sid = "s1";
    private static readonly Dictionary<string, object> Request = new Dictionary<string, object> { { "cmd", "load" } };

    private readonly HttpListener listener = new HttpListener();
    private readonly List<string> requests = new List<string>();
    private readonly string url;
    /// <summary>
    /// Maps the zero-based request index to a status and body; tests replace it to script failures
    /// before a success.
    /// </summary>
    private Func<int, (int, string)> answer;

    private class Client : CommHandler
    {
        public Client(string url) { connectUrl = url; sid = Sid; }

        public void Send(Dictionary<string, object> param) { send(param); }
    }

    public CommTests()
    {
        // Port 0 makes the system pick a free port, which is read and released for the
        // HttpListener.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/api";
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // Closing the listener in Dispose makes the pending wait throw, which ends the loop.
            try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            int n;
            // Locked because the test thread reads the list while this loop adds to it; n is the
            // index given to answer.
            lock (requests) { n = requests.Count; requests.Add(ctx.Request.Url.Query + " " + body); }
            (int status, string text) = answer(n);
            ctx.Response.StatusCode = status;
            ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(text));
            ctx.Response.Close();
        }
    }

    public override void Dispose()
    {
        listener.Close();
        base.Dispose();
    }

    private static string Sha1(string s) { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }

    /// <summary>
    /// Appends the hash of json, sid and salt; passing another sid yields a signature the client
    /// must reject.
    /// </summary>
    private static string Signed(string json, string sid = Sid) { return json + Sha1(json + sid + Salt); }

    private Client Call(string reply)
    {
        answer = n => (200, reply);
        Client client = new Client(url);
        client.Send(Request);
        Assert.True(EngineHost.RunUntil(() => !client.working()));
        return client;
    }

    [Fact]
    public void SignedRequestGetsDecodedResponse()
    {
        Client client = Call(Signed("{\"ok\":1,\"coins\":5}"));

        Assert.Null(client.getError());
        Assert.Equal(5L, client.getResponse()["coins"]);
        string body = "{\"cmd\":\"load\"}";
        // The query carries two hashes, hval of the body alone and ehval of body, sid and salt,
        // followed here by the body.
        Assert.Equal("?hval=" + Sha1(body) + "&ehval=" + Sha1(body + Sid + Salt) + " " + body, requests.Single());
    }

    [Fact]
    public void BadHashServerErrorsAndEmptyReplyBecomeErrors()
    {
        // In order: a success signed with the wrong sid, a signed server error, an error whose
        // message is not a string, a wrong-sid error whose message is still reported, and an empty
        // body.
        string[] replies = { Signed("{\"ok\":1}", "other"), Signed("{\"err\":3,\"message\":\"banned\"}"),
            Signed("{\"err\":\"0\",\"message\":{\"err\":2}}"), Signed("{\"err\":4,\"message\":\"closed\"}", "other"), "" };
        string[] messages = { "Parser Error", "banned", "Unknown Error", "closed", "data length is zero" };

        for (int i = 0; i < replies.Length; i++)
        {
            Client client = Call(replies[i]);
            Assert.Null(client.getResponse());
            Assert.Equal(messages[i], client.getError().Message);
        }

        Client failed = Call(replies[1]);
        failed.getResponse();
        failed.Send(Request);
        // A client left in error refuses to send; the request count shows nothing reached the
        // server until clearError.
        Assert.Equal("sending in error state", failed.getError().Message);
        Assert.Equal(replies.Length + 1, requests.Count);
        failed.clearError();
        answer = n => (200, Signed("{\"ok\":2}"));
        failed.Send(Request);
        Assert.True(EngineHost.RunUntil(() => !failed.working()));
        Assert.Equal(2L, failed.getResponse()["ok"]);
    }

    [Fact]
    public void FailedStatusCountsRetriesDownAndResends()
    {
        // The first two requests get 503 and the third succeeds.
        answer = n => n < 2 ? (503, "") : (200, Signed("{\"ok\":1}"));
        Client client = new Client(url);
        client.Send(Request);

        foreach (int left in new[] { 7, 6 })
        {
            // working() is polled because polling drives the client; each 503 leaves an error and
            // one retry fewer, counting 7 then 6.
            Assert.True(EngineHost.RunUntil(() => { client.working(); return client.getError() != null; }, 0.1f));
            Assert.StartsWith("503", client.getError().Message);
            Assert.Equal(left, client.getRetriesLeft());
            client.clearError();
        }

        Assert.True(EngineHost.RunUntil(() => !client.working() && requests.Count == 3, 0.1f));
        Assert.Equal(1L, client.getResponse()["ok"]);
        // The successful third request leaves the count at 6.
        Assert.Equal(6, client.getRetriesLeft());

        // A retry that fails before the first error is cleared counts as a failure too.
        answer = n => n < 5 ? (503, "") : (200, Signed("{\"ok\":2}"));
        Client again = new Client(url);
        again.Send(Request);
        // Waits, without clearing the first error, until a second failure has brought retries down
        // to 6.
        Assert.True(EngineHost.RunUntil(() => { again.working(); return again.getRetriesLeft() == 6; }, 0.1f));
        // Offline while the retry waits: polling does not use up more retries.
        EngineHost.Reachable = false;
        for (int i = 0; i < 5; i++) { again.working(); EngineHost.Step(0.01f); }
        Assert.Equal(6, again.getRetriesLeft());
        // Polling goes on until the sixth request, the success, is served; clearing the error then
        // lets the client finish with that reply.
        Assert.True(EngineHost.RunUntil(() => { again.working(); return requests.Count == 6; }, 0.1f));
        again.clearError();
        Assert.True(EngineHost.RunUntil(() => !again.working(), 0.1f));
        Assert.Equal(2L, again.getResponse()["ok"]);
    }
}
