/*
 * Covers the login paths: SendLogin with an email or a mobile number, directly or through
 * Instance, a wrong password, the certification server route, SendLoginWEB, and the account, user
 * and link info calls. UserInfo tells which identity the current session belongs to, so each login
 * is checked by what the next call sees. The static settings IsUseCertification and HOST are
 * changed only inside try/finally, so later tests see their usual values.
 */
using System.Diagnostics;
using System.Net;
using System.Threading;
using ServerHelper.Enum;
using Xunit;

namespace ServerHelper.Tests
{
    public class LoginTests : StandInTestBase
    {
        /// <summary>
        /// Unlike the folder tests, nothing logs in here; each test logs in with the identity it
        /// needs.
        /// </summary>
        public LoginTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void SendLoginTakesAnEmailOrAMobileNumberAndTheSessionServesTheNextCall()
        {
            Login(StandInFixture.Email);
            Assert.Contains("email:" + StandInFixture.Email, UserInfo());

            Login(StandInFixture.Mobile);
            // The second login replaces the first session: the next call answers for the mobile
            // number.
            Assert.Contains("mobile:" + StandInFixture.Mobile, UserInfo());

            // Through Instance, as the add-in does: each read is the object the handler is on.
            var instance = Raise(h => LDServerApi.Instance.BeginGetLoginCompleteEvent += h, () => LDServerApi.Instance.SendLogin(StandInFixture.Email, StandInFixture.Password, PageCode.ThisAddIn));
            Assert.Equal(ErrorCode.Success, instance.Data);

            var wrong = Raise(h => Api.BeginGetLoginCompleteEvent += h, () => Api.SendLogin(StandInFixture.Email, "wrong", PageCode.ThisAddIn));
            Assert.Equal(ErrorCode.ProtocolError, wrong.Data);
            // On a refused login UserState still carries the PageCode, and AppData carries the
            // server's body as a string.
            Assert.Equal(PageCode.ThisAddIn, wrong.UserState);
            Assert.Contains("invalid_credentials", (string)wrong.AppData);
        }

        [Fact]
        public void SendLoginGoesThroughTheCertificationServerWhenAsked()
        {
            // IsUseCertification is static and affects every call, so the finally block resets it
            // even when an assertion fails.
            LDServerApi.IsUseCertification = true;
            try
            {
                var right = Raise(h => Api.BeginGetLoginCompleteEvent += h, () => Api.SendLogin(StandInFixture.Mobile, StandInFixture.Password, PageCode.ThisAddIn));
                Assert.Equal(ErrorCode.Success, right.Data);
                Assert.Contains("mobile:" + StandInFixture.Mobile, UserInfo());

                var wrong = Raise(h => Api.BeginGetLoginCompleteEvent += h, () => Api.SendLogin(StandInFixture.Email, "wrong", PageCode.ThisAddIn));
                // Through the certification server, wrong credentials end in
                // CertificationErrorJsonFail rather than ProtocolError.
                Assert.Equal(ErrorCode.CertificationErrorJsonFail, wrong.Data);
            }
            finally
            {
                LDServerApi.IsUseCertification = false;
            }
        }

        [Fact]
        public void SendLoginWEBLogsInWithTheSessionTheNextCallUses()
        {
            // Logging in by mobile number first makes the later switch to the email identity
            // visible.
            Login(StandInFixture.Mobile);
            // LoginWEB raises no event. After the login it opens the web console with
            // Process.Start: this machine has no program that opens URLs, so Mono throws there,
            // after the session is stored, and the worker ends in its catch blocks.
            Api.SendLoginWEB(StandInFixture.Email, StandInFixture.Password, PageCode.EvritraConfigureForm);
            // With no event to wait on, the test polls UserInfo every 100 ms and fails once
            // WaitMilliseconds has passed without the email session.
            var watch = Stopwatch.StartNew();
            while (!UserInfo().Contains("email:" + StandInFixture.Email))
            {
                Assert.True(watch.ElapsedMilliseconds < WaitMilliseconds, "the web login's session is not in use");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void SendGetAccountInfoCountsTheUploadedBytesAndNeedsASession()
        {
            // The expected "used":3000 is exactly this one 3000-byte upload, so the Counted
            // account must hold no other data.
            Login(StandInFixture.Counted);
            var upload = UploadOne(NewFolder(), "counted.bin", Bytes(3000, 4));
            Assert.Equal(ErrorCode.Success, upload.Event.Data);

            var info = Raise(h => Api.BeginGetAccountInfoCompleteEvent += h, () => Api.SendGetAccountInfo(PageCode.EvritraConfigureForm));
            Assert.Equal(ErrorCode.Success, info.Data);
            Assert.Contains("\"used\":3000", (string)info.AppData);
            Assert.Equal(PageCode.EvritraConfigureForm, info.UserState);

            // A new server knows no session: the library's cookie is refused.
            using (var fresh = StandInFixture.StartServer())
            {
                // HOST is static; pointing it at the fresh server sends the session cookie from
                // the first server to one that never issued it.
                LDServerApi.HOST = fresh.BaseUrl;
                try
                {
                    var refused = Raise(h => Api.BeginGetAccountInfoCompleteEvent += h, () => Api.SendGetAccountInfo(PageCode.EvritraConfigureForm));
                    Assert.Equal(ErrorCode.ProtocolError, refused.Data);
                    Assert.Contains("unauthorized", (string)refused.AppData);
                }
                finally
                {
                    // HOST is restored inside finally, before the using block disposes the fresh
                    // server.
                    LDServerApi.HOST = Server.BaseUrl;
                }
            }
        }

        [Fact]
        public void SendGetUserInfoAndSendGetLinkInfoHandBackTheServersAnswers()
        {
            Login(StandInFixture.Email);
            var user = Raise(h => Api.BeginGetUserInfoCompleteEvent += h, () => Api.SendGetUserInfo(PageCode.EvritraConfigureForm));
            Assert.Equal(ErrorCode.Success, user.Data);
            // AppData is the server's JSON text, checked here by the email field it contains.
            Assert.Contains("\"email\":\"" + StandInFixture.Email + "\"", (string)user.AppData);

            var link = Raise(h => Api.BeginGetLinkInfoCompleteEvent += h, () => Api.SendGetLinkInfo(PageCode.EvritraConfigureForm));
            Assert.Equal(ErrorCode.Success, link.Data);
            Assert.Contains("\"config_type\":\"1\"", (string)link.AppData);
        }
    }
}
