using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.WCFClient;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// Callback sessions per user, the service asking a client whether it is still active,
    /// the DTM session and the DTM navigation refresh pushed to a client. (Mono answers a two-way
    /// callback only on the channel of the running call, so each client here is asked during its
    /// own call.)
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void SessionsAreRegisteredAskedAndReleased()
        {
            using (TestService service = TestService.Start())
            {
                WcfNetworkService client = new WcfNetworkService();
                WcfNetworkService dtm = new WcfNetworkService();
                List<string> asked = new List<string>();
                // Records each text the service sends; returning true answers that the client is
                // still active.
                client.OnClientActiveNotification += info => { asked.Add(info); return true; };
                try
                {
                    client.RegisterCallback("alice");
                    Assert.Empty(asked);
                    // A registered user with no device answers false, while an unknown user
                    // answers null.
                    Assert.Equal(false, client.IsDeviceAvailable("alice"));
                    Assert.Null(client.IsDeviceAvailable("bob"));
                    Assert.False(client.CheckCallbackRequired());

                    // Registering a known user again first asks its client whether it is active.
                    client.RegisterCallback("alice");
                    // The first activity question carries an empty text.
                    Assert.Equal(new[] { "" }, asked.ToArray());

                    // With a DTM session, a plain check of a user pushes the DTM navigation
                    // refresh to that user's client.
                    dtm.RegisterCallback(Constants.DTM, true);
                    // CheckCallbackRequired turns true only once a DTM session exists.
                    Assert.True(client.CheckCallbackRequired());
                    Assert.Equal(false, client.IsDeviceAvailable("alice", null));
                    Assert.Equal(new[] { "", Constants.REFRESHDTMNAVIGATATION }, asked.ToArray());

                    // The user leaves: the session is gone and the proxy is released.
                    client.DisconnectClient("alice");
                    // Disconnecting releases this client's proxy, so it then reports the service
                    // as not running.
                    Assert.False(client.IsServiceRunning);
                    Assert.Null(dtm.IsDeviceAvailable("alice"));
                }
                finally
                {
                    client.Dispose();
                    dtm.Dispose();
                }
            }
        }
    }
}
